/*
 * Shows a dialog with a title, message text, an icon chosen from MessageBoxImage, and either one
 * centre button or a left/right pair. Each button handler stores its MessageBoxResult in the
 * public result field and then closes the window, so callers read result once the window has
 * closed. On load it applies the "Red" theme and grows the layout when the text is taller than
 * 110. A left mouse press on the window drags it.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MeldaRa
{
    /// <summary>
    /// CustomMsgBox.xaml の相互作用ロジック
    /// </summary>
    public partial class CustomMsgBox : Window
    {
        /// <summary>
        /// Stays OK when the window closes without any of the three button handlers running.
        /// </summary>
        public MessageBoxResult result = MessageBoxResult.OK;
        public CustomMsgBox(Window owner, string text, string title, MessageBoxButton btn, MessageBoxImage img)
        {
            InitializeComponent();

            // A null owner leaves the window unowned.
            if (owner != null)
            {
                this.Owner = owner;
            }

            converter_groupBox_text.Text = title;
            msgBox_Text.Text = text;

            //ボタン
            if (btn == MessageBoxButton.OK)
            {
                // Only MessageBoxButton.OK shows the centre button; any other value shows the left
                // and right buttons, which report Yes and No.
                left_button.Visibility = Visibility.Hidden;
                right_button.Visibility = Visibility.Hidden;
            }
            else
            {
                center_button.Visibility = Visibility.Hidden;
            }

            //画像
            switch (img)
            {
                case MessageBoxImage.Information:
                    msgBox_Image.Source = new BitmapImage(new Uri("images/info.png", UriKind.Relative));
                    break;
                case MessageBoxImage.Question:
                    msgBox_Image.Source = new BitmapImage(new Uri("images/question.png", UriKind.Relative));
                    break;
                case MessageBoxImage.Warning:
                    msgBox_Image.Source = new BitmapImage(new Uri("images/warning.png", UriKind.Relative));
                    break;
                case MessageBoxImage.Error:
                    msgBox_Image.Source = new BitmapImage(new Uri("images/error.png", UriKind.Relative));
                    break;
                // Hand, Stop, Exclamation and Asterisk share values with Error, Warning and
                // Information, so they take those cases; None falls through to here.
                default:
                    msgBox_Image.Source = new BitmapImage(new Uri("images/info.png", UriKind.Relative));
                    break;
            }
        }

        private void Left_button_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.Yes;
            this.Close();
        }

        private void Center_button_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.OK;
            this.Close();
        }

        private void Right_button_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.No;
            this.Close();
        }

        /// <summary>
        /// Writes the shared static ThemesManager.currentThemeName, so the change is not limited to
        /// this window, then stores the two brushes under the ThemeBgColor and ThemeHoverColor
        /// resource keys.
        /// </summary>
        private void ApplyTheme(string name)
        {
            ThemesManager.currentThemeName = name;
            this.Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            this.Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        /// <summary>
        /// Runs after layout so that textLabel.ActualHeight is measured. For example, 150 gives
        /// overHeight 150 - 110 + 20 = 60, so the window and group box each grow by 60 and each
        /// button's margin becomes a 60 top offset, replacing its previous margin.
        /// </summary>
        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTheme("Red");
            //テキストオーバーの処理
            double textLabel_maxHeight = 110;
            double limitHeight = textLabel.ActualHeight;
            if (limitHeight > textLabel_maxHeight)
            {
                double overHeight = limitHeight - textLabel_maxHeight + 20;//＋20はフォントサイズによる調整
                this.Height += overHeight;
                msgBox_groupBox.Height += overHeight;
                center_button.Margin = new Thickness(0, overHeight, 0, 0);
                left_button.Margin = new Thickness(0, overHeight, 0, 0);
                right_button.Margin = new Thickness(0, overHeight, 0, 0);
            }
            else
            {
                textLabel.Height = 110;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Source.ToString() == "Button")
            {
                return;
            }

            // DragMove throws InvalidOperationException unless the left button is down, hence the
            // check.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }

}
