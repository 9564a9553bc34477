/*
 * Edits one device's sensitivity record in a dialog window. The constructor keeps a working copy
 * in m_SensitivityStruct. From that record it sets the switch-mode and behavior radio buttons and
 * the switch label, then translates the captions. Each numeric control fills itself from the same
 * record when its FullyLoaded event fires. Radio-button handlers write their choice into the
 * record at once and enable or disable the second-sensitivity controls, while the twelve numeric
 * values are written back only by the close button; GetUpdatedValues hands the record out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MeldaRa
{
    /// <summary>
    /// Interaction logic for Sensitivity.xaml
    /// </summary>
    public partial class Sensitivity : Window
    {
        /// <summary>
        /// Working record for this window; radio handlers update it as choices change and
        /// Close_Button_Click copies the numeric values into it.
        /// </summary>
        SensitivityStruct m_SensitivityStruct;

        /// <summary>
        /// The ref parameter is only read, never assigned back, so edits reach the caller through
        /// GetUpdatedValues. joyName is only used for the heading text in TranslateAll.
        /// </summary>
        public Sensitivity(ref SensitivityStruct sensitivityStruct, string joyName)
        {
            InitializeComponent();

            m_SensitivityStruct = sensitivityStruct;

            // Update sensitivity Swich Modes
            if (m_SensitivityStruct.sensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Left)
            {
                leftStick_radioButton.IsChecked = true;
            }
            else if (m_SensitivityStruct.sensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Right)
            {
                rightStick_radioButton.IsChecked = true;
            }
            else
            {
                // Any stick mode other than Left or Right, such as Both, selects the Both button.
                bothSticks_radioButton.IsChecked = true;
            }
            if (m_SensitivityStruct.sensitivitySwitchTrigger == DeviceConfigData.SENS_SW_MODE.Left)
            {
                leftTrigger_radioButton.IsChecked = true;
            }
            else if (m_SensitivityStruct.sensitivitySwitchTrigger == DeviceConfigData.SENS_SW_MODE.Right)
            {
                rightTrigger_radioButton.IsChecked = true;
            }
            else
            {
                bothTriggers_radioButton.IsChecked = true;
            }
            if (m_SensitivityStruct.sensitivitySwitchBehavior == DeviceConfigData.SENS_SW_BEHABIOR.Toggle)
            {
                toggle_radioButton.IsChecked = true;
            }
            else
            {
                // Any behavior other than Toggle is shown as Hold.
                hold_radioButton.IsChecked = true;
            }

            // A switch type of Skip shows the skipped message whatever switchButton holds.
            if (m_SensitivityStruct.sensitivitySwitchType != DeviceConfigData.SENS_SW_TYPE.Skip)
            {
                // An empty switchButton means no switch is assigned; otherwise its name follows
                // the label, e.g. with the default text a switch named A shows "Assigned Switch:
                // A".
                if (m_SensitivityStruct.switchButton != "")
                {
                    this.switch_label.Content = Translations.GetTextById(481, "Assigned Switch") + ":  " + m_SensitivityStruct.switchButton;
                }
                else
                {
                    this.switch_label.Content = Translations.GetTextById(482, "Switch is not assigned, see last step in the assignment Wizard");
                }
            }
            else
            {
                this.switch_label.Content = Translations.GetTextById(483, "Switch is skipped, see last step in the assignment Wizard");
            }

            TranslateAll(joyName);
        }

        /// <summary>
        /// Returns the working record, including radio choices made so far; numeric values are in
        /// it only once Close_Button_Click has copied them.
        /// </summary>
        public SensitivityStruct GetUpdatedValues()
        {
            return m_SensitivityStruct;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks whose source's string form matches one of these three names are left to that
            // control, so pressing on it does not start a window drag.
            if (e.Source.ToString() == "MeldaRa.NumericUpDown" || e.Source.ToString() == "ComboBox" || e.Source.ToString() == "Button")
                return;
                   
            if (e.ChangedButton == MouseButton.Left)
            {
                // Any other left press moves the window; DragMove is only called while the left
                // button is down, as WPF requires.
                this.DragMove();
            }
        }

        private void Canvas_Loaded(object sender, RoutedEventArgs e)
        {
            // The theme is fixed to Red each time the canvas loads.
            ApplyTheme("Red");
        }

        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            // Numeric edits are read only here, so until this button is clicked the record still
            // holds the values the controls were loaded with; all twelve fields are copied before
            // Close.
            m_SensitivityStruct.left_X1 = this.left_X1_numericUpDown.CurrentValue;
            m_SensitivityStruct.left_Y1 = this.left_Y1_numericUpDown.CurrentValue;
            m_SensitivityStruct.left_X2 = this.left_X2_numericUpDown.CurrentValue;
            m_SensitivityStruct.left_Y2 = this.left_Y2_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_X1 = this.right_X1_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_Y1 = this.right_Y1_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_X2 = this.right_X2_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_Y2 = this.right_Y2_numericUpDown.CurrentValue;
            m_SensitivityStruct.left_T1 = this.left_T1_numericUpDown.CurrentValue;
            m_SensitivityStruct.left_T2 = this.left_T2_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_T1 = this.right_T1_numericUpDown.CurrentValue;
            m_SensitivityStruct.right_T2 = this.right_T2_numericUpDown.CurrentValue;
            this.Close();
        }

        private void ApplyTheme(string name)
        {
            // The shared theme name must be set first, because the brush getters below take no
            // name and read it from ThemesManager; this also changes the current theme for any
            // other code reading it.
            ThemesManager.currentThemeName = name;

            // Storing the brushes under these resource keys lets XAML that looks up these keys
            // pick up the theme colors.
            this.Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            this.Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        private void TranslateAll(string joyName)
        {             
            // Change the Text into translated tab.
            this.sensitivity_groupBox_text.Text = joyName + " - " + Translations.GetTextById(467, "Sensitivity");
            this.leftStick_groupBox_text.Text = Translations.GetTextById(378, "Left Stick ( % )");
            this.rightStick_groupBox_text.Text = Translations.GetTextById(384, "Right Stick ( % )");
            this.leftTrigger_groupBox_text.Text = Translations.GetTextById(426, "Left Trigger or Pedal ( % )");
            this.rightTrigger_groupBox_text.Text = Translations.GetTextById(427, "Right Trigger or Pedal ( % )");
            // Chained assignment gives the trigger and stick radio buttons the same caption.
            this.leftTrigger_radioButton.Content = this.leftStick_radioButton.Content = Translations.GetTextById(388, "Left");
            this.bothTriggers_radioButton.Content = this.bothSticks_radioButton.Content = Translations.GetTextById(390, "Both");
            this.rightTrigger_radioButton.Content = this.rightStick_radioButton.Content = Translations.GetTextById(389, "Right");
            this.behavior_groupBox_text.Text = Translations.GetTextById(391, "Behavior");
            this.toggle_radioButton.Content = Translations.GetTextById(392, "Toggle");
            this.hold_radioButton.Content = Translations.GetTextById(393, "Hold");
            this.stick_groupBox_text.Text = Translations.GetTextById(387, "Stick");
            this.trigger_groupBox_text.Text = Translations.GetTextById(480, "Trigger");
            this.toggle_radioButton.ToolTip = Translations.GetTextById(394, "Press and release to switch sensitivity");
            this.hold_radioButton.ToolTip = Translations.GetTextById(395, "Press and hold to switch sensitivity until you release it");
            
            // Sensitivities
            string sensitivitiesText = Translations.GetTextById(467, "Sensitivity");
            // The digit is appended with no space, e.g. "Sensitivity" gives "Sensitivity1" and
            // "Sensitivity2", shared by the left and right trigger labels.
            this.left_T1_label.Content = this.right_T1_label.Content = sensitivitiesText + "1";
            this.left_T2_label.Content = this.right_T2_label.Content = sensitivitiesText + "2";
        }

        /// <summary>
        /// Each FullyLoaded handler pushes one field of the record into its control from that
        /// control's own event, so the value is set once the control reports it is ready rather
        /// than in the constructor.
        /// </summary>
        private void Left_X1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            left_X1_numericUpDown.CurrentValue = m_SensitivityStruct.left_X1;
        }

        private void Left_Y1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            left_Y1_numericUpDown.CurrentValue = m_SensitivityStruct.left_Y1;
        }

        private void Left_X2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            left_X2_numericUpDown.CurrentValue = m_SensitivityStruct.left_X2;
            // A left-stick second value is editable unless the stick switch mode is Right, e.g.
            // Left or Both enable it and Right disables it; the stick radio handlers apply the
            // same rule when the mode changes.
            if (m_SensitivityStruct.sensitivitySwitchStick != DeviceConfigData.SENS_SW_MODE.Right) { left_X2_numericUpDown.IsEnabled = true; }
            else
            {
                left_X2_numericUpDown.IsEnabled = false;
            }
        }

        private void Left_Y2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            left_Y2_numericUpDown.CurrentValue = m_SensitivityStruct.left_Y2;
            if (m_SensitivityStruct.sensitivitySwitchStick != DeviceConfigData.SENS_SW_MODE.Right) { left_Y2_numericUpDown.IsEnabled = true; }
            else
            {
                left_Y2_numericUpDown.IsEnabled = false;
            }
        }

        private void Right_X1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            right_X1_numericUpDown.CurrentValue = m_SensitivityStruct.right_X1;
        }

        private void Right_Y1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            right_Y1_numericUpDown.CurrentValue = m_SensitivityStruct.right_Y1;
        }

        private void Right_X2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            right_X2_numericUpDown.CurrentValue = m_SensitivityStruct.right_X2;
            // Mirror of the left rule: right-stick second values are disabled only when the stick
            // mode is Left.
            if (m_SensitivityStruct.sensitivitySwitchStick != DeviceConfigData.SENS_SW_MODE.Left) { right_X2_numericUpDown.IsEnabled = true; }
            else
            {
                right_X2_numericUpDown.IsEnabled = false;
            }
        }

        private void Right_Y2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            right_Y2_numericUpDown.CurrentValue = m_SensitivityStruct.right_Y2;
            if (m_SensitivityStruct.sensitivitySwitchStick != DeviceConfigData.SENS_SW_MODE.Left) { right_Y2_numericUpDown.IsEnabled = true; }
            else
            {
                right_Y2_numericUpDown.IsEnabled = false;
            }
        }

        private void Left_T1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            left_T1_numericUpDown.CurrentValue = m_SensitivityStruct.left_T1;
        }

        private void Left_T2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            left_T2_numericUpDown.CurrentValue = m_SensitivityStruct.left_T2;
            // Triggers follow the stick rule using sensitivitySwitchTrigger: the left second
            // trigger value is disabled only for Right.
            if (m_SensitivityStruct.sensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Right) { left_T2_numericUpDown.IsEnabled = true; }
            else
            {
                left_T2_numericUpDown.IsEnabled = false;
            }
        }

        private void Right_T1_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            right_T1_numericUpDown.CurrentValue = m_SensitivityStruct.right_T1;
        }

        private void Right_T2_numericUpDown_FullyLoaded(object sender, EventArgs e)
        {
            right_T2_numericUpDown.CurrentValue = m_SensitivityStruct.right_T2;
            // Disabled only when the trigger switch mode is Left.
            if (m_SensitivityStruct.sensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Left) { right_T2_numericUpDown.IsEnabled = true; }
            else
            {
                right_T2_numericUpDown.IsEnabled = false;
            }
        }
        /// <summary>
        /// Stick handlers store the mode in the record at once and set all four second-value
        /// controls, so the enabled pair always matches the chosen side.
        /// </summary>
        private void LeftStick_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            m_SensitivityStruct.sensitivitySwitchStick = DeviceConfigData.SENS_SW_MODE.Left;
            left_X2_numericUpDown.IsEnabled = true;
            left_Y2_numericUpDown.IsEnabled = true;
            right_X2_numericUpDown.IsEnabled = false;
            right_Y2_numericUpDown.IsEnabled = false;
        }

        private void RightStick_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            m_SensitivityStruct.sensitivitySwitchStick = DeviceConfigData.SENS_SW_MODE.Right;
            left_X2_numericUpDown.IsEnabled = false;
            left_Y2_numericUpDown.IsEnabled = false;
            right_X2_numericUpDown.IsEnabled = true;
            right_Y2_numericUpDown.IsEnabled = true;
        }

        private void BothSticks_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Both enables the second values for both sticks.
            m_SensitivityStruct.sensitivitySwitchStick = DeviceConfigData.SENS_SW_MODE.Both;
            left_X2_numericUpDown.IsEnabled = true;
            left_Y2_numericUpDown.IsEnabled = true;
            right_X2_numericUpDown.IsEnabled = true;
            right_Y2_numericUpDown.IsEnabled = true;
        }

        /// <summary>
        /// Trigger handlers do the same for the two second trigger values.
        /// </summary>
        private void LeftTrigger_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            m_SensitivityStruct.sensitivitySwitchTrigger = DeviceConfigData.SENS_SW_MODE.Left;
            left_T2_numericUpDown.IsEnabled = true;
            right_T2_numericUpDown.IsEnabled = false;
        }

        private void RightTrigger_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            m_SensitivityStruct.sensitivitySwitchTrigger = DeviceConfigData.SENS_SW_MODE.Right;
            left_T2_numericUpDown.IsEnabled = false;
            right_T2_numericUpDown.IsEnabled = true;
        }

        private void BothTriggers_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            m_SensitivityStruct.sensitivitySwitchTrigger = DeviceConfigData.SENS_SW_MODE.Both;
            left_T2_numericUpDown.IsEnabled = true;
            right_T2_numericUpDown.IsEnabled = true;
        }

        private void Toggle_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Behavior handlers only record the choice; no control's enabled state depends on it.
            m_SensitivityStruct.sensitivitySwitchBehavior = DeviceConfigData.SENS_SW_BEHABIOR.Toggle;
        }

        private void Hold_radioButton_Checked(object sender, RoutedEventArgs e)
        {
            m_SensitivityStruct.sensitivitySwitchBehavior = DeviceConfigData.SENS_SW_BEHABIOR.Hold;
        }
    }
}
