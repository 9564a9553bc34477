/*
 * Implements an integer spin box: a text box plus up and down buttons that keep the value within a
 * minimum and maximum. Width, bounds and the starting value arrive as one comma-separated Params
 * string, which is parsed only when the text box loads. After that, CurrentValue becomes settable
 * and FullyLoaded fires. The buttons and arrow keys only change the text. The text-changed handler
 * is the single place that clamps the value, stores it and raises TextChanged.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MeldaRa
{
	/// <summary>
	/// Interaction logic for NumericUpDown.xaml
	/// </summary>
	public partial class NumericUpDown : UserControl
	{
		public event EventHandler TextChanged;
		public event EventHandler FullyLoaded;

        /// <summary>
        /// Expected form is width,min,max,current as four integers. Fewer items, or an item that is
        /// not an integer, makes loading throw.
        /// </summary>
        public static readonly DependencyProperty ParamsProperty = DependencyProperty.Register("Params", typeof(string), typeof(NumericUpDown));

        public string Params
        {
            get { return (string)GetValue(ParamsProperty); }
            set { SetValue(ParamsProperty, value); }
		}

        #region Variables
        bool isLoaded;
		private int minValue;
		private int maxValue;
		private int curValue;

        #region Properties
        public int CurrentValue
        {
            get
            {
                return curValue;
            }
            set
            {
                // Assignments made before the text box has loaded are silently dropped, and the
                // value from Params is used instead.
                if (isLoaded)
                {
                    curValue = value;
                    NUDTextBox.Text = curValue.ToString();
                }
            }
        }
        #endregion
        #endregion
        #region Constructors

        public NumericUpDown()
		{
			InitializeComponent();
			this.DataContext = this;
		}
		#endregion

		private void NUDButtonUP_Click(object sender, RoutedEventArgs e)
		{
			// Empty text counts as 0. Setting Text fires the text-changed handler, which updates
			// curValue.
			int value = (NUDTextBox.Text != "" ? Convert.ToInt32(NUDTextBox.Text) : 0);
			if (value < maxValue)
			{
				NUDTextBox.Text = Convert.ToString(value + 1);
			}
		}

		private void NUDButtonDown_Click(object sender, RoutedEventArgs e)
		{
			int value = (NUDTextBox.Text != "" ? Convert.ToInt32(NUDTextBox.Text) : 0);
			if (value > minValue)
			{
				NUDTextBox.Text = Convert.ToString(value - 1);
			}
		}

		private void NUDTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Up)
			{
				NUDButtonUP.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				// Button.IsPressed has no public setter, so it is set through reflection to show
				// the button held down while the arrow key is pressed. PreviewKeyUp clears it
				// again.
				typeof(Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NUDButtonUP, new object[]
				{
					true
				});
			}
			if (e.Key == Key.Down)
			{
				NUDButtonDown.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				typeof(Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NUDButtonDown, new object[]
				{
					true
				});
			}
		}

		private void NUDTextBox_Loaded(object sender, RoutedEventArgs e)
		{
			
			string[] array = Params.Split(',');
			NUDTextBox.Width = Convert.ToInt32(array[0]);
			MyGrid.ColumnDefinitions[0].Width = new GridLength(NUDTextBox.Width);
			minValue = Convert.ToInt32(array[1]);
			maxValue = Convert.ToInt32(array[2]);
			curValue = Convert.ToInt32(array[3]);

			NUDTextBox.Text = curValue.ToString();
            // isLoaded is set before FullyLoaded is raised, so its handlers can already assign
            // CurrentValue.
            isLoaded = true;
            FullyLoaded?.Invoke(this, EventArgs.Empty);
            
        }

		private void NUDTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Up)
			{
				typeof(Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NUDButtonUP, new object[]
				{
					false
				});
			}
			if (e.Key == Key.Down)
			{
				typeof(Button).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(NUDButtonDown, new object[]
				{
					false
				});
			}
		}

		private void NUDTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			int newValue;
            if (NUDTextBox.Text != "")
            {
				int typedValue;
				if (!int.TryParse(NUDTextBox.Text, out typedValue))
                {
                    // Assigning Text here re-enters this handler with the corrected text. Example
                    // with min 0 and max 10: typing 25 sets Text to 10. The nested call stores 10
                    // and raises TextChanged, then this outer call also stores 10 and raises it a
                    // second time.
                    NUDTextBox.Text = curValue.ToString();
                }
                else
                {
                    if (typedValue > maxValue)
                    {
                        NUDTextBox.Text = maxValue.ToString();
                    }
                    if (typedValue < minValue)
                    {
                        NUDTextBox.Text = minValue.ToString();
                    }
                }
            }
            else
            {
                // Clearing the box puts minValue back rather than leaving the box empty.
                NUDTextBox.Text = minValue.ToString();
            }
            // Moves the caret to the end after any rewrite of the text.
            NUDTextBox.SelectionStart = NUDTextBox.Text.Length;
            newValue = Convert.ToInt32(NUDTextBox.Text);
			if (newValue >= minValue && newValue <= maxValue)
			{
				curValue = newValue;
			}
			if (this.TextChanged != null)
				this.TextChanged(this, EventArgs.Empty);
        }

		/// <summary>
		/// New bounds are not applied to the value already shown; they take effect on the next edit
		/// or button press.
		/// </summary>
		public void ChangeMaxValue(int value) { maxValue = value ; }
		public void ChangeMinValue(int value) { minValue = value; }
    }

}
