/*
 * Runs a step-by-step wizard that maps a game controller's buttons, POV switches and axes onto the
 * 26 Xbox gamepad controls listed in XboxControls, one control per step. All navigation goes
 * through the step combo box: Next, Back and direct picks change its SelectedIndex, and its
 * SelectionChanged handler stores the text box into Steps for the step being left, calls
 * SetupStepByIndex and restores the new step's stored text. Incoming input arrives through the
 * public SetJstCtrlText, for buttons and POVs, and UpdateAxes, for axis readings compared against
 * baselines that InitAxes takes on step 0. Each capture is held as a string such as "Axis X [+]".
 * LoadStepsFromConfig turns existing GridItems into these strings, and SaveStepsToConfig turns
 * them back, moving the bracketed direction into an " Inverted" suffix on the control name.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MeldaRa
{
    public partial class Wizard : Window
    {
        /// <summary>
        /// This must equal the number of XboxControls members. The step index is cast to that enum,
        /// and its last member, Sensitivity_Mode, is the sensitivity step.
        /// </summary>
        const byte numOfSteps = 26;

        /// <summary>
        /// Holds the device whose ConfigInfo is read at start and rewritten on save; the
        /// constructor creates one on the joystick when it has none.
        /// </summary>
        readonly MelraRenDeviceInfo deviceInfo;
        /// <summary>
        /// Axis names taken from the first token of each baseline entry, with that token's last
        /// character removed; the index matches the entry's position in the array passed to
        /// InitAxes and UpdateAxes.
        /// </summary>
        readonly string[] axesNames;
        /// <summary>
        /// Baseline readings captured by InitAxes on step 0; UpdateAxes measures each axis's
        /// movement against these.
        /// </summary>
        string[] axesValues;
        readonly MainWindow parentForm;
        /// <summary>
        /// Stays -1 until SetupStepByIndex runs; handlers guard on the range 0 to Steps.Length
        /// before indexing with it.
        /// </summary>
        private int currentStep = -1;

        /// <summary>
        /// Each array is indexed by XboxControls value. They are static, so every Wizard instance
        /// shares them, and the constructor resets all of them to empty strings.
        /// </summary>
        static string[] Steps { get; set; }
        static string[] Comments { get; set; }
        static string[] OverlayLines { get; set; }
        static string[] OverlayRects { get; set; }

        static string[] DpadComments { get; set; }
        static string[] DpadOverlayLines { get; set; }
        static string[] DpadOverlayRects { get; set; }

        /// <summary>
        /// Set to true only by a save through Next on the last step or a Yes in the close dialog;
        /// every constructor resets it to false.
        /// </summary>
        public static bool Save { get; private set; }
        static DeviceConfigData.SENS_SW_TYPE SensitivitySwitchType { get; set; }

        public Wizard(MainWindow frm, EmbJoystick jst, string joyName)
        {
            // The step combo is filled before any step is set up, so that combo index and
            // XboxControls value stay equal.
            InitializeComponent();

            parentForm = frm;
            wizard_groupBox_text.Text = joyName;

            AddStepsToCombo();

            axesNames = new string[8];
            axesValues = new string[8];
            Steps = new string[numOfSteps];
            Comments = new string[numOfSteps];
            OverlayLines = new string[numOfSteps];
            OverlayRects = new string[numOfSteps];

            for(byte i = 0; i < numOfSteps; i ++)
            {
                Steps[i] = "";
                Comments[i] = "";
                OverlayLines[i] = "";
                OverlayRects[i] = "";
            }

            DpadComments = new string[8];
            for (int i = 0; i < 8; i++)
                 DpadComments[i] = "";

            DpadOverlayLines = new string[8];
            for (int i = 0; i < 8; i++)
                 DpadOverlayLines[i] = "";

            DpadOverlayRects = new string[8];
            for (int i = 0; i < 8; i++)
                 DpadOverlayRects[i] = "";

            // With no device info there is no stored mapping, so every step starts empty and only
            // the sensitivity type is taken from the new info's defaults.
            deviceInfo = jst.MelrarenDeviceInfo;

            if (deviceInfo == null)
            {
                jst.MelrarenDeviceInfo = new MelraRenDeviceInfo(jst.DeviceName, jst.DeviceTypeName, "", jst.Index);
                deviceInfo = jst.MelrarenDeviceInfo;
                SensitivitySwitchType = deviceInfo.ConfigInfo.SensitivitySwitchType;
            }
            else
            {
                LoadStepsFromConfig();
            }

            Save = false;

            // Places the wizard 50 units above the parent and centres it horizontally; with a
            // parent Left of 100 and Width of 800 and a wizard Width of 400, Left = 100 + 400 -
            // 200 = 300.
            Top = frm.Top - 50;
            Left = frm.Left + frm.Width / 2 - Width / 2;

            // Overwrites the plain joystick name set earlier with the name plus the translated
            // wizard title.
            TranslateAll(joyName);

            // Called directly because the combo is not laid out yet, so its ActualHeight is 0 and
            // the SelectionChanged handler fired by the next line returns early; step 0 also takes
            // the axis baselines.
            SetupStepByIndex(0);
            step_comboBox.SelectedIndex = 0;

            // Setting IsChecked in code does not raise Click, so Skip_radioButton_Click does not
            // clear the input here. Any type other than Skip or ExtraBtn selects ReplaceBtn.
            switch (SensitivitySwitchType)
            {
                case DeviceConfigData.SENS_SW_TYPE.Skip:
                    skip_radioButton.IsChecked = true;
                    break;
                case DeviceConfigData.SENS_SW_TYPE.ExtraBtn:
                    extraBtn_radioButton.IsChecked = true;
                    break;
                default:
                    replaceBtn_radioButton.IsChecked = true;
                    break;
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks whose source's ToString matches one of these strings are left to that
            // control, so they do not start a window drag.
            if (e.Source.ToString() == "MeldaRa.NumericUpDown" ||
                e.Source.ToString() == "ComboBox" || e.Source.ToString() == "Button")
                return;

            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private bool IsButton(string str)
        {
            // Matches "Button" anywhere in the string, not only as a prefix.
            return str.IndexOf("Button") != -1;
        }

        private bool IsPov(string str)
        {
            return str.IndexOf("Pov") != -1;
        }

        private void TranslateAll(string joyName)
        {
            wizard_groupBox_text.Text = joyName + " - " + Translations.GetTextById(14, "Assignment Wizard");
            buttonAsPedal_checkBox.Content = Translations.GetTextById(447, "As Pedal");

            back_button.Content = Translations.GetTextById(22, "Back");
            next_button.Content = Translations.GetTextById(122, "Next");

            triggerAs_groupBox_text.Text = Translations.GetTextById(249, "Trigger As");
            triggerAsAxis_radioButton.Content = Translations.GetTextById(250, "Axis");
            triggerAsButton_radioButton.Content = Translations.GetTextById(251, "Button");
            triggerAsPedal_radioButton.Content = Translations.GetTextById(252, "Pedal");
            triggerAsAxis_radioButton.ToolTip = Translations.GetTextById(253, "Triggers as two separate one-direction Axes.");
            triggerAsButton_radioButton.ToolTip = Translations.GetTextById(254, "Triggers as two buttons.");
            triggerAsPedal_radioButton.ToolTip = Translations.GetTextById(255, "Triggers as single two-direction Axis.");

            sniper_groupBox_text.Text = Translations.GetTextById(358, "Assign Sensitivity-Switch Button As");
            skip_radioButton.Content = Translations.GetTextById(359, "Skip this step (do not assign)");
            extraBtn_radioButton.Content = Translations.GetTextById(360, "My gamepad has an additional \nbutton, just use it");
            replaceBtn_radioButton.Content = Translations.GetTextById(361, "My gamepad does not have additional buttons, \nreplace existing one (Stick Press is recommended)");

            buttonAsPedal_checkBox.ToolTip = Translations.GetTextById(405, "Axis Dead-zone is mandatory!");
        }

        private void SelectButtonType(int index)
        {
            // Checks As Pedal only for a stored pedal capture: "Pedal X [+]" gives true, while
            // "Button 3" and "" give false. A null entry, which only a skipped sensitivity step
            // leaves, keeps the box's current state.
            if (Steps[index] != null)
                buttonAsPedal_checkBox.IsChecked = (Steps[index].IndexOf("Button") == -1 &&
                                                    Steps[index].IndexOf("Pedal") != -1);
        }

        private void SelectTriggerType(int index)
        {
            // Picks the radio that will reproduce the stored string. Any change of radio state
            // clears the input box through the Checked and Unchecked handlers, so the caller
            // restores the text afterwards. An empty string selects Axis.
            if (Steps[index] != null)
            {
                if (Steps[index].IndexOf("Button") != -1)
                {
                    triggerAsButton_radioButton.IsChecked = true;
                }
                else if (Steps[index].IndexOf("Pedal") != -1)
                {
                    triggerAsPedal_radioButton.IsChecked = true;
                }
                else if (Steps[index].IndexOf("Pov ") != -1)
                {
                    triggerAsButton_radioButton.IsChecked = true;
                }
                else
                {
                    triggerAsAxis_radioButton.IsChecked = true;
                }
            }
        }

        private void ReadRadioButtonsValues()
        {
            if (skip_radioButton.IsChecked == true)
            {
                // Nulling the step makes SaveStep drop it, so a skipped sensitivity switch writes
                // no GridItem.
                Steps[(int)XboxControls.Sensitivity_Mode] = null;
                SensitivitySwitchType = DeviceConfigData.SENS_SW_TYPE.Skip;
            }
            else
            {
                // ReplaceBtn is the fallback whenever Skip and ExtraBtn are both unchecked.
                SensitivitySwitchType = (extraBtn_radioButton.IsChecked == true) ?
                    DeviceConfigData.SENS_SW_TYPE.ExtraBtn : DeviceConfigData.SENS_SW_TYPE.ReplaceBtn;
            }
        }

        private int GetAxisDirection(string val)
        {
            //[0] - Negative direction
            //[1] - Positive direction
            //[2] - Uncknown

            string[] arrOfStr = val.Split(' ');

            // Only strings of exactly three space-separated tokens carry a direction: "Axis X [+]"
            // gives 1, "Pedal Z [-]" gives 0, and "Button 3", with two tokens, gives 2.
            if (arrOfStr != null && arrOfStr.Length == 3)
            {
                if (arrOfStr[2] == "[-]")
                    return 0;
                else if (arrOfStr[2] == "[+]")
                    return 1;
            }

            return 2;
        }

        private string NoBraces(string str)
        {
            // Strips the direction suffix wherever it appears, so "Axis X [+]" becomes "Axis X".
            return str.Replace(" [-]", "").Replace(" [+]", "");
        }

        private void InitAxes(string[] values)
        {
            // The incoming array itself becomes the baseline and is overwritten in place with the
            // bare readings, so the caller's array ends up changed.
            axesValues = values;

            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Length > 0)
                {
                    // Each non-empty entry needs at least two space-separated tokens; for an entry
                    // such as "Z: 500" the name becomes "Z" and the baseline becomes "500".
                    string[] arrOfStr = values[i].Split(' ');

                    axesNames[i] = arrOfStr[0];

                    if (axesNames[i].Length > 1)
                        axesNames[i] = axesNames[i][0..^1];

                    axesValues[i] = arrOfStr[1];
                }
                else
                {
                    axesNames[i] = "";
                    axesValues[i] = "";
                }
            }
        }

        private void Next_button_Click(object sender, RoutedEventArgs e)
        {
            // Moving forward only changes the combo index; the SelectionChanged handler saves this
            // step and sets up the next one.
            if (currentStep < numOfSteps - 1)
            {
                step_comboBox.SelectedIndex = currentStep + 1;
            }
            else
            {
                // On the last step there is no selection change to store the text, so it is copied
                // into Steps here before saving.
                Steps[currentStep] = input_textBox.Text;
                Save = true;
                SaveStepsToConfig();
                Close();
            }
        }

        private void Back_button_Click(object sender, RoutedEventArgs e)
        {
            // The Back button is disabled on step 0 by HideAll and enabled again only from
            // Button_B onward.
            if (currentStep >= 0)
            {
                step_comboBox.SelectedIndex = currentStep - 1;                
            }
        }

        private void Input_textBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Cancels any selection while the mouse moves, so the captured text cannot be
            // drag-selected.
            input_textBox.SelectionLength = 0;
        }

        private void TriggerAsAxis_radioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Any change of trigger mode clears the capture, so a value taken in one mode is not
            // kept under another. Switching radios raises one Unchecked and one Checked, which
            // clears twice.
            input_textBox.Text = ""; input_textBox.Focus();
        }

        private void TriggerAsAxis_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = ""; input_textBox.Focus();
        }

        private void TriggerAsButton_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = ""; input_textBox.Focus();
        }

        private void TriggerAsButton_radioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = ""; input_textBox.Focus();
        }

        private void TriggerAsPedal_radioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = ""; input_textBox.Focus();
        }

        private void TriggerAsPedal_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            input_textBox.Text = ""; input_textBox.Focus();
        }

        private void Skip_radioButton_Click(object sender, RoutedEventArgs e)
        {
            // Click rather than Checked, so only a user choice of Skip clears the capture.
            input_textBox.Text = "";
        }

        public void SetJstCtrlText(string str)
        {
            // This branch covers Button_A to StickBtn_Right except the two bumpers. With As Pedal
            // checked, POV and button input is ignored so that only axis movement, handled in
            // UpdateAxes, can fill the step.
            if (currentStep < (int)XboxControls.Dpad_Up &&
                currentStep != (int)XboxControls.Bumper_Left && currentStep != (int)XboxControls.Bumper_Right)
            {
                if ((str.IndexOf("Pov ") == 0 ||
                    str.IndexOf("Button ") == 0) &&
                    buttonAsPedal_checkBox.IsChecked == true)
                    return;

                input_textBox.Text = str;
            }
            else
            {
                // This branch covers the bumpers and every step from Dpad_Up on. Input is accepted
                // only in the cases below; stick steps, and triggers in Axis or Pedal mode, are
                // never filled from here.
                if ((currentStep == (int)XboxControls.Trigger_Left ||
                    currentStep == (int)XboxControls.Trigger_Right) &&
                    triggerAsButton_radioButton.IsChecked == true)
                {
                    input_textBox.Text = str; return;
                }

                if ((currentStep == (int)XboxControls.Bumper_Left ||
                    currentStep == (int)XboxControls.Bumper_Right) &&
                    buttonAsPedal_checkBox.IsChecked == false)
                {
                    input_textBox.Text = str; return;
                }

                if (currentStep == (int)XboxControls.Sensitivity_Mode)
                {
                    input_textBox.Text = str; return;
                }

                // D-pad steps accept a POV or button only while As Pedal is unchecked.
                if (currentStep >= (int)XboxControls.Dpad_Up && currentStep <= (int)XboxControls.Dpad_DownRight &&
                    buttonAsPedal_checkBox.IsChecked == false)
                {
                    input_textBox.Text = str;
                }
            }
        }

        public void UpdateAxes(string[] values)
        {
            int maxIndex = -1;
            int maxValue = 0;
            string direction = "";
            string[] arrOfStr;
            int val;

            // Fixed at eight entries, so the loops below assume values has no more than eight
            // elements.
            var currentValues = new string[8];

            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].Length > 0)
                {
                    arrOfStr = values[i].Split(' ');
                    currentValues[i] = arrOfStr[1];
                }
                else
                {
                    currentValues[i] = "";
                }
            }

            for (int i = 0; i < values.Length; i++)
            {
                // An axis is compared only when both the baseline and the current reading are
                // present and numeric.
                if (axesValues[i] == null ||
                    currentValues[i].Length == 0 ||
                    axesValues[i].Length == 0 ||
                    int.TryParse(currentValues[i], out _) == false) continue;

                int currentValue = Convert.ToInt32(currentValues[i]);

                // Current readings from 25000 to 40000 inclusive are never taken as movement.
                if (currentValue >= 25000 && currentValue <= 40000) continue;
                if (int.TryParse(axesValues[i], out _) == false) continue;

                val = currentValue - Convert.ToInt32(axesValues[i]);

                int abs = Math.Abs(val);

                // The largest absolute change wins, and ties keep the earlier axis; a change of 0
                // can never win because maxValue starts at 0. With a baseline of 100 and a reading
                // of 50000 the change is 49900, which gives " [+]".
                if (abs <= maxValue) continue;

                maxValue = abs;
                maxIndex = i;
                direction = val < 0 ? " [-]" : " [+]";
            }

            // On steps 0 to Dpad_DownRight with As Pedal checked, the moved axis is captured as a
            // pedal instead of the button.
            if (maxIndex > -1 && currentStep >= 0 && currentStep <= (int)XboxControls.Dpad_DownRight &&
                buttonAsPedal_checkBox.IsChecked == true)
            {
                input_textBox.Text = "Pedal " + axesNames[maxIndex] + direction;
            }

            // Stick steps also go by the Trigger As radio buttons, whose state is kept while their
            // group is hidden. If Button is checked, no axis text is written for a stick step.
            if (maxIndex > -1 && currentStep >= (int)XboxControls.Stick_Left_X)
            {
                if ((currentStep == (int)XboxControls.Trigger_Left ||
                    currentStep == (int)XboxControls.Trigger_Right) &&
                    triggerAsButton_radioButton.IsChecked == true) return;

                if (currentStep == (int)XboxControls.Sensitivity_Mode) return;

                if (triggerAsAxis_radioButton.IsChecked == true)
                {
                    input_textBox.Text = "Axis " + axesNames[maxIndex] + direction;
                }
                else if (triggerAsPedal_radioButton.IsChecked == true)
                {
                    input_textBox.Text = "Pedal " + axesNames[maxIndex] + direction;
                }
            }
        }

        private void ApplyTheme(string name)
        {
            // Sets the theme name on ThemesManager for the whole program, then copies its two
            // brushes into this window's resources.
            ThemesManager.currentThemeName = name;
            this.Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            this.Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTheme("Red");
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            CustomMsgBox msg = new CustomMsgBox(this,
               Translations.GetTextById(47, "Save configuration?"),
               "Input Mapper"
               , MessageBoxButton.YesNo, MessageBoxImage.Question);

            msg.ShowDialog();

            if (msg.result == MessageBoxResult.Yes)
            {
                // Stores the text of the step being viewed, because it has not passed through the
                // combo's save-on-change yet.
                if (currentStep >= 0 && currentStep < Steps.Length)
                    Steps[currentStep] = input_textBox.Text;

                Save = true;
                SaveStepsToConfig();
            }
            else
            {
                Save = false;
            }

            Close();
        }

        private void Clear_Button_Click(object sender, RoutedEventArgs e)
        {
            // Also unchecks As Pedal, so the step goes back to accepting button and POV input.
            input_textBox.Text = ""; buttonAsPedal_checkBox.IsChecked = false;
        }

        private void ButtonAsPedal_checkBox_Click(object sender, RoutedEventArgs e)
        {
            // A capture of the old kind, button or pedal, would not match the new choice, so it is
            // discarded.
            input_textBox.Clear(); input_textBox.Focus();
        }

        private void Step_comboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBox cb = sender as System.Windows.Controls.ComboBox;
            // Returns while the combo has no layout height yet, which is the case for the
            // selection set in the constructor.
            if (cb.ActualHeight == 0) return;

            // Saves what was typed or captured for the step being left before currentStep changes.
            if (currentStep >= 0 && currentStep < Steps.Length)
                Steps[currentStep] = input_textBox.Text;

            // Setting up a trigger step may toggle radio buttons, and their handlers clear the
            // input box, so the stored text is restored only after this call.
            SetupStepByIndex(cb.SelectedIndex);

            if (currentStep <= (int)XboxControls.Sensitivity_Mode)
            {
                input_textBox.Focus();
                input_textBox.Text = Steps[currentStep];
                comment_textBox.Text = Comments[currentStep];

                // Entering the sensitivity step with Skip checked nulls its stored capture,
                // although the text just restored stays on screen.
                if (currentStep == (int)XboxControls.Sensitivity_Mode)
                    ReadRadioButtonsValues();
            }
        }

        private void Comment_textBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Runs on every edit and also when code sets the comment box, so Comments always
            // tracks the current step's box.
            Comments[currentStep] = comment_textBox.Text;
        }

        private void AddStepsToCombo()
        {
            // Enum.GetNames returns names in value order, so each combo index equals its
            // XboxControls value, which all the index comparisons rely on.
            var stepStrings = Enum.GetNames(typeof(XboxControls));

            foreach (string step in stepStrings)
            {
                step_comboBox.Items.Add(step.Replace('_', ' '));
            }
        }

        private void LoadStep(GridItem item)
        {
            bool inv = false;

            if (item.XboxGamepad.IndexOf(" Inverted") != -1)
                inv = true;

            // Turns a saved name back into an enum name: "Stick Left X Inverted" gives inv = true
            // and "Stick_Left_X". Enum.Parse throws for a name that matches no member.
            string indexStr = item.XboxGamepad.Replace(" Inverted", "").Replace(" ", "_");

            XboxControls ctrlStep = (XboxControls)Enum.Parse(typeof(XboxControls), indexStr);

            // Button and POV entries are stored as they are; every other entry gets a direction
            // suffix rebuilt from the Inverted flag.
            if (IsButton(item.Joystick) || IsPov(item.Joystick))
            {
                Steps[(int)ctrlStep] = item.Joystick;
            }
            else
            {
                // The X sticks undo the reversal made in SaveStep. "Stick Left X" with "Axis X"
                // loads as "Axis X [+]", while "Stick Left Y Inverted" with "Axis Y" loads as
                // "Axis Y [+]".
                if (ctrlStep == XboxControls.Stick_Left_X || ctrlStep == XboxControls.Stick_Right_X) inv = !inv;

                if (inv == true)
                    Steps[(int)ctrlStep] = item.Joystick + " [+]";
                else
                    Steps[(int)ctrlStep] = item.Joystick + " [-]";
            }

            OverlayLines[(int)ctrlStep] = item.OverlayLine;
            OverlayRects[(int)ctrlStep] = item.OverlayRect;
            Comments[(int)ctrlStep] = item.Comment;
        }

        private void LoadStepsFromConfig()
        {
            // Loads the sensitivity type here because the constructor's else branch does not set
            // it.
            SensitivitySwitchType = deviceInfo.ConfigInfo.SensitivitySwitchType;

            // Items are loaded in list order, so a second item for the same control overwrites the
            // first.
            foreach (var item in deviceInfo.ConfigInfo.GridItems)
            {
                LoadStep(item);
            }
        }

        private void SetupStepByIndex(int index)
        {
            currentStep = index;

            // HideAll resets the optional controls first, and each step below shows only what it
            // needs.
            HideAll();
            if (index >= (int)XboxControls.Button_B) back_button.IsEnabled = true;
            // As Pedal appears only on the button and D-pad steps, Button_A through
            // Dpad_DownRight.
            if (index < (int)XboxControls.Stick_Left_X) buttonAsPedal_checkBox.Visibility = Visibility.Visible;

            if (index == (int)XboxControls.Button_A)
            {
                // The axis baselines are taken again whenever step 0 is entered, so UpdateAxes
                // measures movement from the parent's readings at that moment.
                InitAxes(parentForm.GetInitialAxes());
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_A.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button A");
                next_button.Content = Translations.GetTextById(122, "Next");
                input_textBox.Visibility = Visibility.Visible;
                // Step 0 sets its own text and comment, because at construction no
                // SelectionChanged handler run restores them.
                input_textBox.Text = Steps[currentStep];
                comment_textBox.Text = Comments[currentStep];
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_B)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_B.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button B");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_X)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_X.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button X");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_Y)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_Y.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button Y");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_Start)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_Start.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button Start");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Button_Back)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_Back.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button Back");
                // Back, Guide and the D-pad steps do not call SelectButtonType, so the As Pedal
                // state carries over from the previous step.
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Button_Guide)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_Guide.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Button Guide");
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Bumper_Left)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_front_BumperLeft.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Bumper Left");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.Bumper_Right)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_front_BumperRight.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Bumper Right");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.StickBtn_Left)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_StickBtnLeft.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Stick Button Left");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index == (int)XboxControls.StickBtn_Right)
            {
                buttonAsPedal_checkBox.Visibility = Visibility.Visible;
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_StickBtnRight.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(135, "Press the button of your gamepad\nthat corresponds Xbox %").Replace("%", "Stick Button Right");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectButtonType(index);
            }
            else if (index >= (int)XboxControls.Dpad_Up && index <= (int)XboxControls.Dpad_DownRight)
            {
                XboxControls direction = (XboxControls)index;
                string directionStr = direction.ToString();
                next_button.Content = Translations.GetTextById(122, "Next");
                // The image name comes from the enum name, so Dpad_UpLeft loads
                // images/xbox_top_Dpad_UpLeft.jpg.
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_" + directionStr + ".jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(136, "Press the POV switch of your gamepad\nthat corresponds Xbox D-pad direction.");
            }
            else if (index == (int)XboxControls.Stick_Left_X)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_StickLeftX.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(143, "Push Right the Left Stick of your gamepad \nthat corresponds Xbox Stick Left X [+]");
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Stick_Left_Y)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_StickLeftY.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(141,"Push Down the Left Stick of your gamepad \nthat corresponds Xbox Stick Left Y [+]");
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Stick_Right_X)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_StickRightX.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(144,"Push Right the Right Stick of your gamepad \nthat corresponds Xbox Stick Right X [+]");
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Stick_Right_Y)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_top_StickRightY.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(142,"Push Down the Right Stick of your gamepad \nthat corresponds Xbox Stick Right Y [+]");
                next_button.Content = Translations.GetTextById(122, "Next");
            }
            else if (index == (int)XboxControls.Trigger_Left)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_front_TriggerLeft.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(145, "Push the Left Trigger/Button of your gamepad \nthat corresponds Xbox Trigger Left");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectTriggerType(index);
                triggerAs_groupBox.Visibility = Visibility.Visible;
            }
            else if (index == (int)XboxControls.Trigger_Right)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_front_TriggerRight.jpg", UriKind.Relative));
                text_label.Content = Translations.GetTextById(146, "Push the Right Trigger/Button of your gamepad \nthat corresponds Xbox Trigger Right");
                next_button.Content = Translations.GetTextById(122, "Next");
                SelectTriggerType(index);
                triggerAs_groupBox.Visibility = Visibility.Visible;
            }
            else if (index == (int)XboxControls.Sensitivity_Mode)
            {
                img_panel.Source = new BitmapImage(new Uri(@"images/xbox_sniper.png", UriKind.Relative));
                // This margin is undone by HideAll on the next step change.
                img_panel.Margin = new Thickness(0, -14, 0, 60);
                text_label.Content = Translations.GetTextById(362, "Press the Button of your gamepad \nfor switching Sticks Sensitivity");
                next_button.Content = Translations.GetTextById(54, "Done");
                sniper_groupBox.Visibility = Visibility.Visible;
            }

            // Shows one-based progress: index 0 gives "Step 1 from 26", using the translated
            // pattern.
            step_label.Content = Translations.GetTextById(176, "Step % from").Replace("%", Convert.ToString(currentStep + 1)) + " " + numOfSteps;            
        }

        private void HideAll()
        {
            triggerAs_groupBox.Visibility = Visibility.Hidden;
            sniper_groupBox.Visibility = Visibility.Hidden;
            buttonAsPedal_checkBox.Visibility = Visibility.Hidden;
            back_button.IsEnabled = false;
            img_panel.Margin = new Thickness(0, 36, 0, 10);
        }

        private void SaveStep(int index)
        {
            // Empty and null steps are left out of the config, which is how unassigned and skipped
            // controls are dropped.
            if (string.IsNullOrEmpty(Steps[index])) return;

            XboxControls ctrlStep = (XboxControls)index;
            string ctrlStepStr = ctrlStep.ToString().Replace("_", " ");
            int direction = GetAxisDirection(Steps[index]);

            // The X sticks store the opposite direction, so that their load path, which flips it
            // back, reproduces the same string.
            if(index == (int)XboxControls.Stick_Left_X || index == (int)XboxControls.Stick_Right_X)
            {
                // Reverse
                if (direction == 1) direction = 0;
                else if (direction == 0) direction = 1;
            }

            // Inverted and plain entries lose their suffix; direction 2 entries, such as buttons
            // and POVs, are stored unchanged.
            if (direction == 1)
            {
                deviceInfo.ConfigInfo.GridItems.Add(new GridItem(ctrlStepStr + " Inverted", NoBraces(Steps[index]), Comments[index], OverlayLines[index], OverlayRects[index]));
            }
            else
            if (direction == 0)
            {
                deviceInfo.ConfigInfo.GridItems.Add(new GridItem(ctrlStepStr, NoBraces(Steps[index]), Comments[index], OverlayLines[index], OverlayRects[index]));
            }
            else
            {
                deviceInfo.ConfigInfo.GridItems.Add(new GridItem(ctrlStepStr, Steps[index], Comments[index], OverlayLines[index], OverlayRects[index]));
            }
        }

        private void SaveStepsToConfig()
        {
            // This runs after the final capture has been copied into Steps. A Skip choice
            // therefore still nulls the Sensitivity_Mode step, and SaveStep drops that step.
            ReadRadioButtonsValues();

            // GridItems is cleared and rebuilt in step order, so the saved list holds at most one
            // item per control.
            deviceInfo.ConfigInfo.SensitivitySwitchType = SensitivitySwitchType;
            deviceInfo.ConfigInfo.GridItems.Clear();

            for(byte i = 0; i < numOfSteps; i ++)
            {
                SaveStep(i);
            }
        }

        /// <summary>
        /// The declaration order defines the step order, the combo order and every range check
        /// above, such as Dpad_Up to Dpad_DownRight and the indexes below Stick_Left_X. Members
        /// must stay contiguous in this order, and their count must equal numOfSteps.
        /// </summary>
        private enum XboxControls
        {
            Button_A,
            Button_B,
            Button_X,
            Button_Y,
            Button_Start,
            Button_Back,
            Button_Guide,
            Bumper_Left,
            Bumper_Right,
            StickBtn_Left,
            StickBtn_Right,
            Dpad_Up,
            Dpad_Down,
            Dpad_Left,
            Dpad_Right,
            Dpad_UpLeft,
            Dpad_UpRight,
            Dpad_DownLeft,
            Dpad_DownRight,
            Stick_Left_X,
            Stick_Left_Y,
            Stick_Right_X,
            Stick_Right_Y,
            Trigger_Left,
            Trigger_Right,
            Sensitivity_Mode
        }
    }
}
