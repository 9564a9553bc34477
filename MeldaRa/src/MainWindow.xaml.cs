/*
 * Maps physical game controllers onto emulated gamepads and runs the main window that edits those
 * mappings. GrabJoysticks fills the joysticks array, with jst_comboBox items in the same order,
 * and ApplyConfigToConnectedDevices copies saved per-device configurations from deviceInfoList
 * onto them by device type. The window has two modes, and IsSuspended, guarded by lockObj, is the
 * flag both threads read: in settings mode settings_timer shows live axis, POV and button
 * readouts, and in playing mode a BackgroundWorker calls Simulator.EmulateXInput in a loop paced
 * by workerInterval. Mappings are saved to and loaded from XML files, app preferences go to
 * settings.xml, and notSaved tracks edits that SaveOnExit asks about. Device events reach the UI
 * through Dispatcher.BeginInvoke.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using CommonClassNS;
using H.NotifyIcon;

namespace MeldaRa
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Runs the emulation loop. SwitchToGameMode and ReconnectAll start it only when it is not
        /// busy, and only ShutdownApp cancels it, so in settings mode it keeps looping and simply
        /// skips emulation.
        /// </summary>
        private BackgroundWorker backgroundWorker1;
        /// <summary>
        /// One entry per controller found by GrabJoysticks, in the same order as jst_comboBox
        /// items, so jst_comboBox.SelectedIndex indexes it directly. It is null when no controller
        /// was found and after ReleaseDirectInputDevices, which is why most handlers test it first.
        /// </summary>
        private EmbJoystick[] joysticks;

        /// <summary>
        /// Per-device configurations parsed from the loaded XML file. ApplyConfigToConnectedDevices
        /// hands entries to connected devices by type name, and SaveChangesBeforeReconnect writes
        /// live edits back into the slot recorded in each device's ConfigIndex.
        /// </summary>
        private List<MelraRenDeviceInfo> deviceInfoList;
        /// <summary>
        /// Static lock shared by the IsSuspended getter and setter, because the worker thread reads
        /// the mode while UI handlers change it.
        /// </summary>
        private static readonly object lockObj = new object();
        private bool m_isSuspended;
        private bool notSaved;
        /// <summary>
        /// Axis names reported by the selected device. A null value disables the deadzone controls
        /// and makes SetAxis return without touching the labels.
        /// </summary>
        private List<String> axes;
        /// <summary>
        /// Axis names kept out of deadzone_comboBox; each use here checks it for null before
        /// reading it.
        /// </summary>
        private readonly List<string> axesToRemove;
        /// <summary>
        /// Axis name, without the "Axis " prefix, that the selected device's grid maps to the left
        /// trigger. DrawGridItems fills it, and it stays empty when no trigger axis is mapped.
        /// SetDeadzoneFrom, SetDeadzoneTo and Deadzone_comboBox_SelectionChanged give this axis a
        /// one-sided range instead of a band around the centre.
        /// </summary>
        private string m_leftTriggerAxis = "";
        /// <summary>
        /// Same as m_leftTriggerAxis for the right trigger. DrawGridItems also puts here any
        /// trigger axis whose XboxGamepad text lacks " Left".
        /// </summary>
        private string m_rightTriggerAxis = "";
        /// <summary>
        /// Reads and changes the startup registration. The constructor uses it to set the Autostart
        /// check mark, and Autostart_menuItem_Click toggles it.
        /// </summary>
        private static readonly ModifyRegistry myRegistry = new ModifyRegistry();
        
        /// <summary>
        /// Set by LoadAppSettings when settings.xml has a Mode other than "Mapping".
        /// OnRenderingDone uses it once: it clears the flag and switches to playing mode, but only
        /// if devices connected and a configuration path is known.
        /// </summary>
        private bool runOnStart;
        /// <summary>
        /// Non-null only while the assignment wizard dialog is open. Settings_timer_Tick and
        /// SetAxis push live readouts to it while it is set.
        /// </summary>
        private Wizard wizardForm;
        /// <summary>
        /// 100 ms poll for the selected device's readouts. It runs only in settings mode:
        /// SwitchToGameMode stops it, and SwitchToSettingsMode and ReconnectAll start it again.
        /// </summary>
        private DispatcherTimer settings_timer;
        /// <summary>
        /// 3 s retry for connecting controllers. GrabJoysticks starts it when no device is found
        /// and autoconnect is on, and stops it as soon as any device is found.
        /// </summary>
        private DispatcherTimer autoConnect_timer;
        /// <summary>
        /// Native window handle, taken in OnRenderingDone because it exists only after the window
        /// is shown. Theme_menuItem_Click passes it to GetColor as the colour dialog's owner.
        /// </summary>
        private IntPtr Handle;
        private TaskbarIcon notifyIcon;
        /// <summary>
        /// Limits the spoken low-battery warning to once each time the level falls to 10% or below.
        /// It resets when a report above 10% arrives.
        /// </summary>
        private bool isBatteryLowSpoken;
        /// <summary>
        /// One-shot delay before reconnecting after a menu change. Each StartReconnectFromMenuTimer
        /// call replaces it with a fresh timer.
        /// </summary>
        private DispatcherTimer ReconnectFromMenu_timer;

        // Load parameters from XML
        private string fileName = "";
        /// <summary>
        /// Controller names joined with " - ", rebuilt by GrabJoysticks. It serves as the default
        /// configuration file name while no file is loaded.
        /// </summary>
        private string jstStr = "";
        /// <summary>
        /// Full path of the current configuration file, or empty when none is loaded.
        /// SaveAppSettings stores it as "Path", and NewConfig, Layers_Button_Click and
        /// OnRenderingDone test it for emptiness.
        /// </summary>
        private string filePath = "";
        /// <summary>
        /// Milliseconds the worker sleeps between emulation passes. It follows
        /// pollingRate_numericUpDown, and ResetConfig sets it back to 1.
        /// </summary>
        private int workerInterval = 1;
        /// <summary>
        /// Mirrors the CheckForUpdates_menuItem check mark and is saved as "Yes" or "No".
        /// </summary>
        private bool IsCheckForUpdates;
        /// <summary>
        /// When true, GrabJoysticks, LoadAppSettings and the power resume handler start
        /// autoConnect_timer whenever no device is connected.
        /// </summary>
        private bool IsAutoconnect;
        /// <summary>
        /// Configuration path from the first command-line argument. LoadAppSettings loads it in
        /// place of the saved Path, then empties it so it applies only once.
        /// </summary>
        private string cmdConfig = "";
        /// <summary>
        /// Mode from the second command-line argument. "Mapping" starts in settings mode and any
        /// other value starts playing at once; LoadAppSettings empties it after use.
        /// </summary>
        private string cmdMode = "";
        private string userEmail = "";
        private string userFullname = "";
        /// <summary>
        /// Last folder used by the load or save dialogs. An empty value makes both dialogs fall
        /// back to the Config folder under LocalApplicationData.
        /// </summary>
        private string openFileDialogInitialDirectory = "";

        /// <summary>
        /// Sets up the window without connecting devices: connecting and loading settings wait for
        /// OnRenderingDone, after the first render.
        /// </summary>
        public MainWindow()
        {
            // When Utils.PriorProcess reports another instance, a warning is shown and shutdown
            // requested. The return stops the constructor before InitializeComponent, so none of
            // the controls used below are touched.
            if (Utils.PriorProcess("") != null)
            {
                new CustomMsgBox(null, "MelraRen XInput Emulator Adaptive is already running", "GarvaZa",
                    MessageBoxButton.OK, MessageBoxImage.Warning).ShowDialog();
                Application.Current.Shutdown();
                return;
            }

            InitializeComponent();

            // The arguments are only stored here; LoadAppSettings acts on them once settings.xml
            // has been read.
            if (App.args.Args.Length > 0)
            {
                cmdConfig = App.args.Args[0];
            }

            if (App.args.Args.Length > 1)
            {
                cmdMode = App.args.Args[1];
            }

            // Power and logoff notifications let the app release controllers before sleep and save
            // settings before the session ends.
            SystemEvents.PowerModeChanged += OnPowerModeChange;
            SystemEvents.SessionEnding += OnSessionEnding;

            // ChangeCheckMarkFrom takes the item's current state and flips it, so passing true
            // leaves the item unchecked with no icon.
            ChangeCheckMarkFrom(true, "Integration_menuItem");

            // Registry state goes into IsChecked first; flipping from the opposite value then sets
            // the same state again and adds the matching icon. For example, registered gives
            // IsChecked true, then ChangeCheckMarkFrom(false) keeps it checked and shows chk.png.
            MenuItem item = GetMenuItemByName("Autostart_menuItem");
            item.IsChecked = myRegistry.IsRegisteredInStartup();
            ChangeCheckMarkFrom(!item.IsChecked, "Autostart_menuItem");

            notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            // An icon kept in resources is shown only once created; efficiency mode would
            // throttle the emulation, so it stays off.
            notifyIcon.ForceCreate(false);

            // Cancellation support lets ShutdownApp's CancelAsync end the otherwise endless DoWork
            // loop.
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.DoWork += BackgroundWorker1_DoWork;
            backgroundWorker1.WorkerSupportsCancellation = true;

            settings_timer = new DispatcherTimer();
            settings_timer.Tick += new EventHandler(Settings_timer_Tick);
            settings_timer.Interval = new TimeSpan(0, 0, 0, 0, 100);

            autoConnect_timer = new DispatcherTimer();
            autoConnect_timer.Tick += new EventHandler(AutoConnect_timer_Tick);
            autoConnect_timer.Interval = new TimeSpan(0, 0, 0, 0, 3000);

            // The theme brushes are placed in application resources before TranslateAll, so the
            // window is drawn with them from the start.
            ApplyTheme("Red");
            TranslateAll();
            CommonClass.wojlog("MainWindow End");
        }

        /// <summary>
        /// Runs on the worker thread until cancelled. Each pass checks cancellation, emulates only
        /// in playing mode, and then sleeps workerInterval ms. In settings mode the loop keeps
        /// running without emulating, so switching modes never has to restart the worker.
        /// </summary>
        private void BackgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (true)
            {
                // Cancellation is seen only at the top of a pass, so after CancelAsync the loop
                // can still finish one emulation and one sleep.
                if (worker.CancellationPending == true)
                {
                    e.Cancel = true;
                    break;
                }
                else
                {
                    if (!IsSuspended)
                    {
                        // The joysticks field is read again on every pass, so a reconnect that
                        // replaces the array is picked up on the next pass.
                        Simulator.EmulateXInput(joysticks);
                    }
                    Thread.Sleep(workerInterval);
                }
            }
        }

        /// <summary>
        /// Clicks on a NumericUpDown, ComboBox or Button, matched by the ToString text of the event
        /// source, are left to those controls. A left press anywhere else drags the borderless
        /// window, and a right press opens the context menu.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.Source).ToString() == "MeldaRa.NumericUpDown" || (e.Source).ToString() == "ComboBox" || (e.Source).ToString() == "Button")
            {
                return;
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
                return;
            }

            if (e.ChangedButton == MouseButton.Right)
            {
                (this.FindResource("contextualMenu") as ContextMenu).IsOpen = true;
            }
        }

        /// <summary>
        /// True means settings mode. The worker skips emulation, OnUpdateStatus sends no output,
        /// and Settings_timer_Tick refreshes the axis labels.
        /// </summary>
        private bool IsSuspended
        {
            get
            {
                lock (lockObj)
                {
                    return m_isSuspended;
                }
            }
            set
            {
                lock (lockObj)
                {
                    m_isSuspended = value;
                }
            }
        }

        /// <summary>
        /// Polls the selected device for the live readout in settings mode. A POV value from 0 to 7
        /// is shown in axis8_label, and any other value clears it. Among the first (button count −
        /// 8) buttons, the lowest pressed one overwrites that label. ConnectAll and ReconnectAll
        /// also call this directly in playing mode, where IsSuspended is false and SetAxis is
        /// skipped.
        /// </summary>
        private void Settings_timer_Tick(object sender, EventArgs e)
        {
            if (joysticks == null)
            {
                return;
            }
            if (jst_comboBox.SelectedIndex < 0)
            {
                return;
            }

            int selectedIndex = jst_comboBox.SelectedIndex;

            // Only values 0 to 7 are turned into text by Utils.PovValueToString; any other value,
            // such as a centred hat, blanks the label.
            int ret = joysticks[selectedIndex].GetPov();
            if (ret >= 0 && ret < 8)
            {
                if (wizardForm != null)
                {
                    wizardForm.SetJstCtrlText(Utils.PovValueToString(ret));
                }
                axis8_label.Content = Utils.PovValueToString(ret);
            }
            else
            {
                axis8_label.Content = "";
            }

            int numOfButtons = joysticks[selectedIndex].GetNumOfButtons();
            // The scan covers count − 8 buttons starting at index 0. For example, a device
            // reporting 12 buttons has indices 0 to 3 checked, and one reporting 8 or fewer has
            // none checked.
            numOfButtons -= 8;
            if (numOfButtons > 0)
            {
                byte[] buttons = joysticks[selectedIndex].GetButtons();
                for (int i = 0; i < numOfButtons; i++)
                {
                    if (buttons[i] > 0)
                    {
                        if (wizardForm != null)
                        {
                            wizardForm.SetJstCtrlText("Button " + i);
                        }
                        axis8_label.Content = "Button " + i;
                        break;
                    }
                }
            }
            // Axis labels change only in settings mode, so direct calls made during playing mode
            // update just the POV and button readout.
            if (IsSuspended)
            {
                SetAxis(selectedIndex);
            }
        }

        /// <summary>
        /// Writes str into the first empty label among axis1_label to axis8_label, in that order.
        /// Once all eight hold text, further values are dropped. Because axis8_label may already
        /// hold the POV or button readout, often only seven slots are free.
        /// </summary>
        private void SetNextLabel(string str)
        {
            if (axis1_label.Content.ToString().Length == 0)
            {
                axis1_label.Content = str;
            }
            else if (axis2_label.Content.ToString().Length == 0)
            {
                axis2_label.Content = str;
            }
            else if (axis3_label.Content.ToString().Length == 0)
            {
                axis3_label.Content = str;
            }
            else if (axis4_label.Content.ToString().Length == 0)
            {
                axis4_label.Content = str;
            }
            else if (axis5_label.Content.ToString().Length == 0)
            {
                axis5_label.Content = str;
            }
            else if (axis6_label.Content.ToString().Length == 0)
            {
                axis6_label.Content = str;
            }
            else if (axis7_label.Content.ToString().Length == 0)
            {
                axis7_label.Content = str;
            }
            else if (axis8_label.Content.ToString().Length == 0)
            {
                axis8_label.Content = str;
            }
        }

        /// <summary>
        /// Adds an "Axis &lt;name&gt;" entry for each name not already listed and not in
        /// axesToRemove, so calling it twice adds no duplicates. It then selects the first entry if
        /// nothing is selected. A null list changes nothing.
        /// </summary>
        private void AddAxisToList(List<string> axes)
        {
            if (axes == null)
            {
                return;
            }
            foreach (string axeName in axes)
            {
                if (!deadzone_comboBox.Items.Contains("Axis " + axeName))
                {
                    if (axesToRemove == null)
                    {
                        deadzone_comboBox.Items.Add("Axis " + axeName);
                    }
                    else if (!axesToRemove.Contains(axeName))
                    {
                        deadzone_comboBox.Items.Add("Axis " + axeName);
                    }
                }
            }

            if ((deadzone_comboBox.Items.Count > 0) && (deadzone_comboBox.SelectedIndex == -1))
            {
                deadzone_comboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Rebuilds the axis labels from the selected device's current state. The fixed order of
        /// the checks below, not the order of axes, decides which label each axis gets. For
        /// example, axes {"Rz","Y","X"} fill labels 1 to 3 with X, Y and Rz. Disconnected devices
        /// and a null axis list leave the labels as they are.
        /// </summary>
        private void SetAxis(int jstIndex)
        {
            if (!joysticks[jstIndex].IsConnected)
            {
                return;
            }
            if (axes == null)
            {
                return;
            }

            // ResetAxesLabels clears labels 1 to 7 but leaves axis8_label, which
            // Settings_timer_Tick has just set to the POV or button readout.
            ResetAxesLabels();

            if (axes.Contains("X"))
            {
                SetNextLabel("X: " + joysticks[jstIndex]._InputDeviceState.X);
            }

            if (axes.Contains("Y"))
            {
                SetNextLabel("Y: " + joysticks[jstIndex]._InputDeviceState.Y);
            }

            if (axes.Contains("Z"))
            {
                SetNextLabel("Z: " + joysticks[jstIndex]._InputDeviceState.Z);
            }

            if (axes.Contains("ARx"))
            {
                SetNextLabel("ARx: " + joysticks[jstIndex]._InputDeviceState.ARx);
            }

            if (axes.Contains("ARy"))
            {
                SetNextLabel("ARy: " + joysticks[jstIndex]._InputDeviceState.ARy);
            }

            if (axes.Contains("ARz"))
            {
                SetNextLabel("ARz: " + joysticks[jstIndex]._InputDeviceState.ARz);
            }

            if (axes.Contains("AX"))
            {
                SetNextLabel("AX: " + joysticks[jstIndex]._InputDeviceState.AX);
            }

            if (axes.Contains("AY"))
            {
                SetNextLabel("AY: " + joysticks[jstIndex]._InputDeviceState.AY);
            }

            if (axes.Contains("AZ"))
            {
                SetNextLabel("AZ: " + joysticks[jstIndex]._InputDeviceState.AZ);
            }

            if (axes.Contains("FRx"))
            {
                SetNextLabel("FRx: " + joysticks[jstIndex]._InputDeviceState.FRx);
            }

            if (axes.Contains("FRy"))
            {
                SetNextLabel("FRy: " + joysticks[jstIndex]._InputDeviceState.FRy);
            }

            if (axes.Contains("FRz"))
            {
                SetNextLabel("FRz: " + joysticks[jstIndex]._InputDeviceState.FRz);
            }

            if (axes.Contains("FX"))
            {
                SetNextLabel("FX: " + joysticks[jstIndex]._InputDeviceState.FX);
            }

            if (axes.Contains("FY"))
            {
                SetNextLabel("FY: " + joysticks[jstIndex]._InputDeviceState.FY);
            }

            if (axes.Contains("FZ"))
            {
                SetNextLabel("FZ: " + joysticks[jstIndex]._InputDeviceState.FZ);
            }

            if (axes.Contains("Rx"))
            {
                SetNextLabel("Rx: " + joysticks[jstIndex]._InputDeviceState.Rx);
            }

            if (axes.Contains("Ry"))
            {
                SetNextLabel("Ry: " + joysticks[jstIndex]._InputDeviceState.Ry);
            }

            if (axes.Contains("Rz"))
            {
                SetNextLabel("Rz: " + joysticks[jstIndex]._InputDeviceState.Rz);
            }

            if (axes.Contains("VRx"))
            {
                SetNextLabel("VRx: " + joysticks[jstIndex]._InputDeviceState.VRx);
            }

            if (axes.Contains("VRy"))
            {
                SetNextLabel("VRy: " + joysticks[jstIndex]._InputDeviceState.VRy);
            }

            if (axes.Contains("VRz"))
            {
                SetNextLabel("VRz: " + joysticks[jstIndex]._InputDeviceState.VRz);
            }

            if (axes.Contains("VX"))
            {
                SetNextLabel("VX: " + joysticks[jstIndex]._InputDeviceState.VX);
            }

            if (axes.Contains("VY"))
            {
                SetNextLabel("VY: " + joysticks[jstIndex]._InputDeviceState.VY);
            }

            if (axes.Contains("VZ"))
            {
                SetNextLabel("VZ: " + joysticks[jstIndex]._InputDeviceState.VZ);
            }

            if (axes.Contains("U"))
            {
                SetNextLabel("U: " + joysticks[jstIndex]._InputDeviceState.U);
            }

            if (axes.Contains("V"))
            {
                SetNextLabel("V: " + joysticks[jstIndex]._InputDeviceState.V);
            }

            if (axes.Contains("VU"))
            {
                SetNextLabel("VU: " + joysticks[jstIndex]._InputDeviceState.VU);
            }

            if (axes.Contains("VV"))
            {
                SetNextLabel("VV: " + joysticks[jstIndex]._InputDeviceState.VV);
            }

            if (axes.Contains("AU"))
            {
                SetNextLabel("AU: " + joysticks[jstIndex]._InputDeviceState.AU);
            }

            if (axes.Contains("AV"))
            {
                SetNextLabel("AV: " + joysticks[jstIndex]._InputDeviceState.AV);
            }

            if (axes.Contains("FU"))
            {
                SetNextLabel("FU: " + joysticks[jstIndex]._InputDeviceState.FU);
            }

            if (axes.Contains("FV"))
            {
                SetNextLabel("FV: " + joysticks[jstIndex]._InputDeviceState.FV);
            }

            // The open wizard receives all eight label texts at once, including axis8_label with
            // the POV or button readout.
            if (wizardForm != null)
            {
                string[] axesValues = new string[] { axis1_label.Content.ToString(), axis2_label.Content.ToString(),
                axis3_label.Content.ToString(), axis4_label.Content.ToString(),axis5_label.Content.ToString(),
                axis6_label.Content.ToString(), axis7_label.Content.ToString(), axis8_label.Content.ToString() };
                wizardForm.UpdateAxes(axesValues);
            }
        }

        /// <summary>
        /// Puts the app back to an empty configuration in settings mode. Simulator settings and
        /// field values go back to defaults, every connected device gets a blank
        /// MelraRenDeviceInfo, and the current file path is dropped so the name falls back to
        /// jstStr. With saveSettings true, settings.xml is rewritten, so the empty Path also
        /// applies on the next start. notSaved is cleared last, after the redraw.
        /// </summary>
        public void ResetConfig(bool saveSettings)
        {
            SwitchToSettingsMode();
            ChangeCheckMarkFrom(true, "Mouse_menuItem");

            Simulator.ResetDS4Settings(joysticks);
            // Default polling of 1 ms, and From and To both at 32767, the stick centre that
            // DrawGridItems also treats as "no deadzone".
            pollingRate_numericUpDown.CurrentValue = 1;
            from_numericUpDown.CurrentValue = 32767;
            to_numericUpDown.CurrentValue = 32767;

            Simulator.ResetDeadzones(joysticks);
            Simulator.ResetSoftener(joysticks);

            // An empty list makes ApplyConfigToConnectedDevices return early until a configuration
            // file is loaded again.
            deviceInfoList = new List<MelraRenDeviceInfo>();

            if(joysticks != null)
            {
                foreach (EmbJoystick joystick in joysticks)
                {
                    // Each blank configuration is built from the device's own name, type and
                    // index, so later saves still identify the device.
                    joystick.MelrarenDeviceInfo = new MelraRenDeviceInfo(joystick.DeviceName, joystick.DeviceTypeName, "", joystick.Index);
                }
            }
            DrawGridItems();
            UpdateMainFormUI();

            filePath = "";
            fileName = jstStr;
            status_label.Content = filePath;
            ChangeCheckMarkFrom(true, "Integration_menuItem");
            ChangeCheckMarkFrom(true, "EmulateSingleGamepad_menuItem");
            Simulator.EmulateSingleDevice = false;

            vibration_checkBox.IsChecked = false;
            // Axes hidden from the deadzone list are allowed back, and the list is rebuilt from
            // the selected device's axes.
            if (axesToRemove != null)
            {
                axesToRemove.Clear();
                AddAxisToList(axes);
            }
            if (saveSettings)
            {
                SaveAppSettings();
            }

            notSaved = false;
        }

        /// <summary>
        /// Once autoconnect is off the timer stops itself, but this tick still tries to reconnect
        /// if nothing is connected. ReconnectAll reaches GrabJoysticks, which starts the timer
        /// again when no device is found and autoconnect is on, and stops it when one is found.
        /// </summary>
        private void AutoConnect_timer_Tick(object sender, EventArgs e)
        {
            if (!IsAutoconnect)
            {
                CommonClass.wojlog("Stop autoconnect timer after Sleep mode.");
                autoConnect_timer.Stop();
            }
            if (joysticks == null)
            {
                ReconnectAll(true); //Auto connect gamepad when emulation runs
            }
        }

        private void OnTrayDblClick(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A hidden window, for example after Close_Button_Click or a minimized start, is shown
        /// again. A minimized one is restored to normal size.
        /// </summary>
        private void OnTrayLeftMouseDown(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.WindowState != WindowState.Minimized)
            {
                this.Show();
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
            this.Focus();
        }

        /// <summary>
        /// The worker reads workerInterval on its next pass, so the new rate applies without a
        /// restart. Only changes made while the control has keyboard focus count as user edits, so
        /// values set by LoadXml or ResetConfig do not mark the configuration as unsaved.
        /// </summary>
        private void OnPollingRateValueChanged(object sender, EventArgs e)
        {
            workerInterval = pollingRate_numericUpDown.CurrentValue;
            if (pollingRate_numericUpDown.IsKeyboardFocusWithin)
            {
                notSaved = true;
            }
        }

        /// <summary>
        /// Refreshes the controls that depend on the selected device: battery indicator, deadzone
        /// axis list and vibration state. It also runs from ActionsOnJoystickInitialized when a
        /// device reports its axes.
        /// </summary>
        public void On_jst_comboBox_SelectionChangeCommitted()
        {
            if (joysticks == null)
            {
                return;
            }
            if (jst_comboBox.SelectedIndex == -1)
            {
                return;
            }
            // A level of −1 makes SetBatteryVisibility keep the indicator hidden until
            // EnableControlsOnConnect shows it again and OnUpdateBatteryStatus supplies a level.
            joysticks[jst_comboBox.SelectedIndex].BatteryLevel = -1;
            SetBatteryVisibility(Visibility.Visible);

            // The list is rebuilt from scratch so axes of the previously selected device do not
            // remain.
            deadzone_comboBox.Items.Clear();
            axes = joysticks[jst_comboBox.SelectedIndex].GetAxesNames();
            if (axes == null)
            {
                deadzone_comboBox.IsEnabled = false;
                from_numericUpDown.IsEnabled = false;
                to_numericUpDown.IsEnabled = false;
            }
            else
            {
                AddAxisToList(axes);
                deadzone_comboBox.IsEnabled = true;
                from_numericUpDown.IsEnabled = true;
                to_numericUpDown.IsEnabled = true;
            }
            if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo != null)
            {
                vibration_checkBox.IsChecked = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled;
            }

            // Focus goes to the grid, matching Deadzone_comboBox_SelectionChanged, so keyboard
            // shortcuts keep working after a selection.
            dataGrid.Focus();
        }

        /// <summary>
        /// The order matters: DrawGridItems sets the trigger axis fields that UpdateMainFormUI then
        /// uses, through Deadzone_comboBox_SelectionChanged, to choose the deadzone ranges.
        /// </summary>
        private void Jst_comboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            DrawGridItems();
            UpdateMainFormUI();
            ResetAxesLabels();

            On_jst_comboBox_SelectionChangeCommitted();
        }

        /// <summary>
        /// Only a user click marks the configuration unsaved. Checked and Unchecked also fire when
        /// code sets IsChecked, so they only copy the value.
        /// </summary>
        private void Vibration_checkBox_Click(object sender, RoutedEventArgs e)
        {
            notSaved = true;
        }

        private void Vibration_checkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (jst_comboBox.SelectedIndex != -1)
            {
                joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled = (bool)vibration_checkBox.IsChecked;
            }
        }

        /// <summary>
        /// With no device selected the value goes to the first device.
        /// </summary>
        private void Vibration_checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (joysticks == null)
            {
                return;
            }

            if (jst_comboBox.SelectedIndex == -1)
            {
                joysticks[0].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled = false;
            }
            else
            {
                joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled = false;
            }
        }

        /// <summary>
        /// The remove image is enabled only in settings mode, so rows loaded while playing cannot
        /// be deleted.
        /// </summary>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if (IsSuspended)
            {
                remove_Image.IsEnabled = true;
            }
        }

        private void DataGrid_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            if (dataGrid.Items.Count == 0)
            {
                remove_Image.IsEnabled = false;
            }
        }

        /// <summary>
        /// Closing goes ahead only when SaveOnExit leaves nothing unsaved; then ShutdownApp saves
        /// settings and releases devices.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (notSaved)
            {
                e.Cancel = true;
            }

            // SaveOnExit returns true only when the user chose to save and the save dialog did not
            // write a file. In that case the window stays open. Answering No clears notSaved and
            // lets it close.
            e.Cancel = SaveOnExit();
            if (!e.Cancel)
            {
                ShutdownApp();
            }
        }

        /// <summary>
        /// Asks about unsaved edits and returns true when they are still unsaved, which callers
        /// treat as "stop". Yes runs Save_Button_Click, and a completed save clears notSaved
        /// through SaveAsXml. No discards the edits by clearing the flag.
        /// </summary>
        public bool SaveOnExit()
        {
            if (notSaved)
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(46, "Configuration is not saved, save it?"),
                    "GarvaZa", MessageBoxButton.YesNo, MessageBoxImage.Question);
                cmb.ShowDialog();
                if (cmb.result == MessageBoxResult.Yes)
                {
                    Save_Button_Click(null, null);
                }
                else
                {
                    notSaved = false;
                }
            }
            return notSaved;
        }

        /// <summary>
        /// On suspend, the autoconnect timer is stopped and both physical and emulated devices are
        /// released, which leaves joysticks null. So on resume with autoconnect on, the timer
        /// always restarts, and its tick reconnects through ReconnectAll.
        /// </summary>
        private void OnPowerModeChange(object s, PowerModeChangedEventArgs e)
        {
            //StatusChange, Suspend, Resume
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    if (IsAutoconnect && (joysticks == null))
                    {
                        Utils.Append_line_to_error_log("Resume: Ok");
                        autoConnect_timer.Start();//Autoconnect Gamepad on Resume
                    }
                    break;

                case PowerModes.Suspend:
                    if (IsAutoconnect)
                    {
                        Utils.Append_line_to_error_log("Suspend: Ok");
                        autoConnect_timer.Stop();
                    }
                    ReleaseDirectInputDevices();
                    Simulator.DestroyAllEmulatedDevices();
                    break;

                case PowerModes.StatusChange:
                    Utils.Append_line_to_error_log("StatusChange");
                    break;
            }
        }

        /// <summary>
        /// Cancel is held true while ShutdownApp saves and releases devices, then set false so the
        /// session can end.
        /// </summary>
        public void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            
            e.Cancel = true;

            ShutdownApp();

            e.Cancel = false;
        }

        /// <summary>
        /// Stops emulation, saves app settings, and releases physical and emulated devices. The
        /// worker only sees the cancellation at the top of its next pass.
        /// </summary>
        private void ShutdownApp()
        {
            if (backgroundWorker1.IsBusy)
            {
                backgroundWorker1.CancelAsync();
            }
            SaveAppSettings();
            ReleaseDirectInputDevices();            
            Simulator.DestroyAllEmulatedDevices();
            try
            {
                // Removes a driver file next to the executable. Any failure, such as a missing or
                // locked file, is ignored so shutdown continues.
                System.IO.File.Delete(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + @"\OpenHardwareMonitorLib.sys");
            }
            catch { }
            Thread.Sleep(500);

        }

        /// <summary>
        /// Runs the modal assignment wizard for the selected device. A confirmed result is saved to
        /// a file chosen by the user, reloaded and reapplied, and then the next device is offered.
        /// For example, with three devices and device 0 selected, answering Yes twice runs the
        /// wizard for devices 1 and 2. No prompt appears after device 2 because it is the last
        /// item.
        /// </summary>
        private void Wizard_button_Click(object sender = null, RoutedEventArgs e = null)
        {
            if (joysticks == null)
            {
                new CustomMsgBox(this, Translations.GetTextById(98, "Joysticks are not connected!"),
                    "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Warning).ShowDialog();
                return;
            }

            // The trigger prompt appears once per device object; the flag is set right after it is
            // shown.
            if (joysticks[jst_comboBox.SelectedIndex].isTriggersInitialized == false)
            {
                new CustomMsgBox(this, Translations.GetTextById(240, "Push Left and Right Triggers of your gamepad to initialize them. " +
                    "See the changes on the Axes panel below."),
                    "GarvaZa Wizard", MessageBoxButton.OK, MessageBoxImage.Information).ShowDialog();
                joysticks[jst_comboBox.SelectedIndex].isTriggersInitialized = true;
            }

            // The main window is dimmed while a dialog is open and restored to full opacity
            // afterwards.
            Opacity = 0.4;

            wizardForm = new Wizard(this, joysticks[jst_comboBox.SelectedIndex], jst_comboBox.SelectedItem.ToString()) { Owner = this };
            wizardForm.ShowDialog();
            if (Wizard.Save == true)
            {
                Save_Button_Click(null, null);
                // Save_Button_Click has updated filePath if a file was written. Reloading it
                // rebuilds deviceInfoList, which ApplyConfigToConnectedDevices then copies onto
                // the devices.
                LoadXml(filePath);
                ApplyConfigToConnectedDevices();
                DrawGridItems();

                if (deadzone_comboBox.SelectedIndex >= 0)
                {
                    deadzone_comboBox.SelectedIndex = 0;
                }
            }

            wizardForm = null;
            Opacity = 1.0;
            if (jst_comboBox.SelectedIndex < (jst_comboBox.Items.Count - 1))
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(446, "Multiple joysticks connected. Run Wizard for the Next device?"),
                    "GarvaZa", MessageBoxButton.YesNo, MessageBoxImage.Question);
                cmb.ShowDialog();
                if (cmb.result == MessageBoxResult.Yes)
                {
                    jst_comboBox.SelectedIndex = jst_comboBox.SelectedIndex + 1;
                    // The recursive call repeats the whole flow for the newly selected device.
                    Wizard_button_Click();
                }

            }
        }

        /// <summary>
        /// Gives the wizard the current text of all eight axis labels as a starting reading.
        /// </summary>
        public string[] GetInitialAxes()
        {
            return new string[] { axis1_label.Content.ToString(), axis2_label.Content.ToString(),
            axis3_label.Content.ToString(), axis4_label.Content.ToString(),axis5_label.Content.ToString(),
            axis6_label.Content.ToString(), axis7_label.Content.ToString(), axis8_label.Content.ToString() };
        }

        private void Refresh_Button_Click(object sender, RoutedEventArgs e)
        {
            ReconnectAll(true);
        }

        private void Minimize_Image_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Closing hides the window to the tray instead of exiting. Because SaveAppSettings runs
        /// after Hide, it records StartMinimized as True.
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            SaveAppSettings();
        }

        /// <summary>
        /// Toggles between playing and settings mode; without devices it only warns.
        /// </summary>
        private void Switch_Button_Click(object sender, RoutedEventArgs e)
        {
            if (joysticks == null)
            {
                new CustomMsgBox(this, Translations.GetTextById(98, "Joysticks are not connected!"),
                    "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Warning).ShowDialog();
                return;
            }
            if (IsSuspended)
            {
                SwitchToGameMode();
            }
            else
            {
                SwitchToSettingsMode();
            }
        }

        /// <summary>
        /// Writes an edited comment cell back into its GridItem, found through the text box's
        /// ContentPresenter parent, so the text goes to the saved configuration.
        /// </summary>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            var cp = VisualTreeHelper.GetParent(tb) as ContentPresenter;
            GridItem item = cp.Content as GridItem;
            if (item != null)
            {
                item.Comment = tb.Text;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            OnRenderingDone();
        }

        /// <summary>
        /// Startup work that needs a rendered window: the native handle, tray events,
        /// Simulator.Init, app settings and connecting devices. LoadAppSettings runs before
        /// ConnectAll, so the loaded configuration and mode are known when devices are matched. Any
        /// exception is logged and shown instead of ending the app.
        /// </summary>
        void OnRenderingDone()
        {
            
            Handle = new WindowInteropHelper(App.Current.MainWindow).Handle;
            
            dataGrid.Background = ThemesManager.GetHoverBrush();
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            try
            {

                notifyIcon.TrayMouseDoubleClick += new RoutedEventHandler(OnTrayDblClick);
                notifyIcon.TrayLeftMouseDown += new RoutedEventHandler(OnTrayLeftMouseDown);

                Simulator.Init(this);

                if (!Utils.IsUserAdministrator())
                    new CustomMsgBox(this, Translations.GetTextById(184, "This application needs Administrator privileges to run properly!"),
                        "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Warning).ShowDialog();

                // Cleared before settings load; DrawGridItems may set it again if it fills in
                // default trigger deadzones.
                notSaved = false;
                
                bool isHideOnStart = LoadAppSettings();

                CheckForUpdates();

                if (isHideOnStart)
                {
                    this.Hide();
                }

                // Every running process with this name is killed, and each is waited for before
                // ConnectAll grabs the controllers.
                foreach (var process in Process.GetProcessesByName("MelraRenDeviceGrabber"))
                {
                    process.Kill();
                    process.WaitForExit();
                }
                ConnectAll();
                // Used once: playing mode starts automatically only with devices present and a
                // configuration path known.
                if (runOnStart && (joysticks != null) && (filePath.Length > 0))
                {
                    runOnStart = false;
                    SwitchToGameMode();
                }
            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);

                new CustomMsgBox(this, ex.Message, "GarvaZa",
                    MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
            }
        }

        /// <summary>
        /// In playing mode, keyboard focus is moved away from text boxes so key presses do not go
        /// into them.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //enable shortcut keys
            if (!IsSuspended)
            {
                vibration_checkBox.Focus();
            }
        }

        /// <summary>
        /// Clears the suspended flag first so the worker starts emulating, stops the settings poll,
        /// loads the mapping into Simulator, and locks the editing controls. The worker is started
        /// only if it is not already looping.
        /// </summary>
        public void SwitchToGameMode()
        {
            Suspend(false);
            settings_timer.Stop();

            mode_label.Content = Translations.GetTextById(128, "Playing");
            Simulator.ReadMapping(joysticks);
            ResetAxesLabels();
            remove_Image.IsEnabled = false;
            wizard_button.IsEnabled = false;
            remove_Button.IsEnabled = false;
            if (!backgroundWorker1.IsBusy)
            {
                backgroundWorker1.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only sets the suspended flag; the worker keeps looping without emulating. The poll and
        /// editing buttons are turned on only when devices are connected.
        /// </summary>
        public void SwitchToSettingsMode()
        {
            Suspend(true);
            mode_label.Content = Translations.GetTextById(169, "Setting");

            if (joysticks != null)
            {
                settings_timer.Start();
                wizard_button.IsEnabled = true;
                remove_Button.IsEnabled = true;
            }

            if (dataGrid.Items.Count == 0)
            {
                remove_Image.IsEnabled = false;
            }
            else
            {
                remove_Image.IsEnabled = true;
            }
        }

        /// <summary>
        /// Flips a menu item: value is the current state, and the item ends with the opposite state
        /// and matching icon. For example, CheckForUpdates_menuItem_Click passes false while
        /// updates are off, the item becomes checked with chk.png, and IsCheckForUpdates is read
        /// back as true. It returns null when no item has that name.
        /// </summary>
        private MenuItem ChangeCheckMarkFrom(bool value, string name)
        {
            MenuItem item = GetMenuItemByName(name);
            if (item == null)
            {
                return null;
            }
            if (value)
            {
                item.IsChecked = false;
                item.Icon = null;
            }
            else
            {
                item.IsChecked = true;
                item.Icon = "images/chk.png";
            }
            return item;
        }

        /// <summary>
        /// Unlike ChangeCheckMarkFrom, sets the item directly to value, with the check icon shown
        /// only when true.
        /// </summary>
        private MenuItem SetCheckMark(bool value, string name)
        {
            MenuItem item = GetMenuItemByName(name);
            if (item == null)
            {
                return null;
            }
            if (value)
            {
                item.IsChecked = true;
                item.Icon = "images/chk.png";
            }
            else
            {
                item.IsChecked = false;
                item.Icon = null;
            }
            return item;
        }

        /// <summary>
        /// axis8_label is not cleared here because Settings_timer_Tick keeps it for the POV or
        /// button readout.
        /// </summary>
        private void ResetAxesLabels()
        {
            axis1_label.Content = "";
            axis2_label.Content = "";
            axis3_label.Content = "";
            axis4_label.Content = "";
            axis5_label.Content = "";
            axis6_label.Content = "";
            axis7_label.Content = "";
        }

        /// <summary>
        /// The switch image shows the new mode. Everything else that depends on the mode reads
        /// IsSuspended.
        /// </summary>
        private void Suspend(bool flag)
        {
            IsSuspended = flag;
            switch_Image.Source = IsSuspended ? new BitmapImage(new Uri("images/switch_setting.png", UriKind.Relative)) : new BitmapImage(new Uri("images/switch_playing.png", UriKind.Relative));
        }

        /// <summary>
        /// Refills the grid from the selected device's GridItems and works out the trigger axes. A
        /// row counts as a trigger when its Joystick text contains "Axis " and its XboxGamepad text
        /// contains "Trigger". A trigger axis still at the default 32767/32767 is given a one-sided
        /// default. For example, "Axis Z" on a non-inverted trigger sets Z_From and Z_To to 65535,
        /// and on an inverted trigger (" Inverted" in the text) sets both to 0. Either case marks
        /// the configuration unsaved.
        /// </summary>
        private void DrawGridItems()
        {
            //Fill dataGrid with items
            dataGrid.Items.Clear();
            if (joysticks == null)
            {
                // An empty grid, or no device, gets the hover brush as background.
                dataGrid.Background = ThemesManager.GetHoverBrush();
                return;
            }
            if (jst_comboBox.SelectedIndex < 0)
            {
                dataGrid.Background = ThemesManager.GetHoverBrush();
                return;
            }
            EmbJoystick joystick = joysticks[jst_comboBox.SelectedIndex];
            if (joystick.MelrarenDeviceInfo != null)
            {
                dataGrid.Background = joystick.MelrarenDeviceInfo.ConfigInfo.GridItems.Count > 0 ? System.Windows.Media.Brushes.Transparent : ThemesManager.GetHoverBrush();
                                
                // Cleared before the scan so a trigger mapping removed from the grid no longer
                // gets trigger deadzone handling.
                m_leftTriggerAxis = "";
                m_rightTriggerAxis = "";
                foreach (var item in joystick.MelrarenDeviceInfo.ConfigInfo.GridItems)
                {
                    dataGrid.Items.Add(item);
                    if (item.Joystick.IndexOf("Axis ") != -1 && (item.XboxGamepad.IndexOf("Trigger") != -1))
                    {
                        string joystickValue = item.Joystick.Replace("Axis ", "");
                        bool IsInvertedTrigger = item.XboxGamepad.IndexOf(" Inverted") != -1;
                        if ((joystick.MelrarenDeviceInfo.ConfigInfo.Deadzones[joystickValue + "_From"] == 32767) && (joystick.MelrarenDeviceInfo.ConfigInfo.Deadzones[joystickValue + "_To"] == 32767))
                        {
                            if (IsInvertedTrigger)
                            {
                                joystick.MelrarenDeviceInfo.ConfigInfo.Deadzones[joystickValue + "_From"] = 0;
                                joystick.MelrarenDeviceInfo.ConfigInfo.Deadzones[joystickValue + "_To"] = 0;
                            }
                            else
                            {
                                joystick.MelrarenDeviceInfo.ConfigInfo.Deadzones[joystickValue + "_From"] = 65535;
                                joystick.MelrarenDeviceInfo.ConfigInfo.Deadzones[joystickValue + "_To"] = 65535;
                            }
                            notSaved = true;
                        }

                        // Only a text containing " Left" goes to the left trigger; every other
                        // trigger row goes to the right.
                        if (item.XboxGamepad.IndexOf(" Left") != -1)
                        {
                            m_leftTriggerAxis = joystickValue;
                            joystick.MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted = IsInvertedTrigger;
                        }
                        else
                        {
                            m_rightTriggerAxis = joystickValue;
                            joystick.MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted = IsInvertedTrigger;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the vibration box and the deadzone fields for the selected device. Vibration can
        /// be enabled only on devices that report force feedback; others are forced off.
        /// </summary>
        private void UpdateMainFormUI()
        {
            if ((joysticks == null) || (jst_comboBox.SelectedIndex == -1) || (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo == null))
            {
                return;
            }

            DeviceConfigData cfg = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo;

            if (joysticks[jst_comboBox.SelectedIndex].IsForceFeedback())
            {
                vibration_checkBox.IsChecked = cfg.VibrationEnabled;
                vibration_checkBox.IsEnabled = true;
            }
            else
            {
                vibration_checkBox.IsChecked = false;
                vibration_checkBox.IsEnabled = false;
            }

            // Called with null arguments only to reload the From and To fields for the current
            // axis.
            Deadzone_comboBox_SelectionChanged(null, null);
        }

        /// <summary>
        /// Looks up a context menu item by its Name, searching submenus too, because the menu is a
        /// resource and not a named field.
        /// </summary>
        private MenuItem GetMenuItemByName(string name)
        {
            ContextMenu cm = (ContextMenu)this.TryFindResource("contextualMenu");
            return GetMenuItemByName(cm.Items, name);
        }

        /// <summary>
        /// Depth-first search: the first item whose Name matches wins, even when it is nested in a
        /// submenu. It returns null when nothing matches.
        /// </summary>
        private MenuItem GetMenuItemByName(ItemCollection items, string name)
        {
            foreach (var item in items)
            {
                if ((item as MenuItem).Name == name)
                {
                    return item as MenuItem;
                }
                else
                {
                    if ((item as MenuItem).Items != null && (item as MenuItem).Items.Count > 0)
                    {
                        MenuItem child = GetMenuItemByName((item as MenuItem).Items, name);
                        if (child != null)
                            return child;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The brushes go into application resources under ThemeBgColor and ThemeHoverColor, so
        /// elements that use them follow the new theme.
        /// </summary>
        private void ApplyTheme(string name)
        {
            ThemesManager.currentThemeName = name;
            Application.Current.Resources["ThemeBgColor"] = ThemesManager.GetBgBrush();
            Application.Current.Resources["ThemeHoverColor"] = ThemesManager.GetHoverBrush();
        }

        /// <summary>
        /// Copies the selected device's sensitivity settings into a SensitivityStruct and opens the
        /// modal Sensitivity dialog. The values returned by GetUpdatedValues are written back
        /// however the dialog was closed. The switch button shown is the Joystick text of the first
        /// grid row mapped to "Sensitivity Mode", or empty if there is none.
        /// </summary>
        private void Sensitivity_button_Click(object sender, RoutedEventArgs e)
        {
            if (jst_comboBox.SelectedIndex < 0)
            {
                return;
            }
            SensitivityStruct data;
            data.left_X1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X1_Sensitivity;
            data.left_X2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X2_Sensitivity;
            data.left_Y1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y1_Sensitivity;
            data.left_Y2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity;
            data.right_X1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X1_Sensitivity;
            data.right_X2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X2_Sensitivity;
            data.right_Y1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y1_Sensitivity;
            data.right_Y2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y2_Sensitivity;
            data.left_T1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_T1_Sensitivity;
            data.left_T2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_T2_Sensitivity;
            data.right_T1 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_T1_Sensitivity;
            data.right_T2 = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_T2_Sensitivity;

            data.sensitivitySwitchType = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchType;
            data.sensitivitySwitchStick = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchStick;
            data.sensitivitySwitchTrigger = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchTrigger;
            data.sensitivitySwitchBehavior = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchBehavior;
            data.switchButton = "";
            foreach (GridItem item in joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.GridItems)
            {
                if (item.XboxGamepad == "Sensitivity Mode")
                {
                    data.switchButton = item.Joystick;
                    break;
                }
            }

            Sensitivity sensitivity = new Sensitivity(ref data, jst_comboBox.SelectedItem.ToString()) { Owner = this };
            Opacity = 0.4;
            sensitivity.ShowDialog();
            data = sensitivity.GetUpdatedValues();
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X1_Sensitivity = (byte)data.left_X1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_X2_Sensitivity = (byte)data.left_X2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y1_Sensitivity = (byte)data.left_Y1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity = (byte)data.left_Y2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X1_Sensitivity = (byte)data.right_X1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_X2_Sensitivity = (byte)data.right_X2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y1_Sensitivity = (byte)data.right_Y1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_Y2_Sensitivity = (byte)data.right_Y2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_T1_Sensitivity = (byte)data.left_T1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Left_T2_Sensitivity = (byte)data.left_T2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_T1_Sensitivity = (byte)data.right_T1;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Right_T2_Sensitivity = (byte)data.right_T2;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchStick = data.sensitivitySwitchStick;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchTrigger = data.sensitivitySwitchTrigger;
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchBehavior = data.sensitivitySwitchBehavior;

            // After editing, the device starts again on the first sensitivity set, and the
            // configuration is marked unsaved.
            joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity = DeviceConfigData.SEL_SENS.One;
            notSaved = true;
            Opacity = 1;
        }

        //Axes Deadzone menu
        private void Dz_No_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // The deadzone menu items pass SetDeadzoneFrom and SetDeadzoneTo a band of the given
            // size centred on 32767. Here the size is 0, so sticks get From = To = 32767,
            // non-inverted triggers get From = 65535, and inverted triggers get To = 0. The field
            // reload shows the new values.
            SetDeadzoneFrom(32767, 0);
            SetDeadzoneTo(32767, 0);
            notSaved = true;
            Deadzone_comboBox_SelectionChanged(null, null);
        }
        private void Dz_2000_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // Band of 2000: sticks get From 31767 and To 33767, non-inverted triggers get From
            // 63535, and inverted triggers get To 2000.
            SetDeadzoneFrom(32767 - 1000, 2000);
            SetDeadzoneTo(32767 + 1000, 2000);
            notSaved = true;
            Deadzone_comboBox_SelectionChanged(null, null);
        }

        private void Dz_4000_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // Band of 4000: sticks get From 30767 and To 34767, non-inverted triggers get From
            // 61535, and inverted triggers get To 4000.
            SetDeadzoneFrom(32767 - 2000, 4000);
            SetDeadzoneTo(32767 + 2000, 4000);
            notSaved = true;
            Deadzone_comboBox_SelectionChanged(null, null);
        }
        private void Dz_6000_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // Band of 6000: sticks get From 29767 and To 35767, non-inverted triggers get From
            // 59535, and inverted triggers get To 6000.
            SetDeadzoneFrom(32767 - 3000, 6000);
            SetDeadzoneTo(32767 + 3000, 6000);
            notSaved = true;
            Deadzone_comboBox_SelectionChanged(null, null);
        }

        private void Dz_8000_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // Band of 8000: sticks get From 28767 and To 36767, non-inverted triggers get From
            // 57535, and inverted triggers get To 8000.
            SetDeadzoneFrom(32767 - 4000, 8000);
            SetDeadzoneTo(32767 + 4000, 8000);
            notSaved = true;
            Deadzone_comboBox_SelectionChanged(null, null);
        }
        private void Dz_10000_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // Band of 10000: sticks get From 27767 and To 37767, non-inverted triggers get From
            // 55535, and inverted triggers get To 10000.
            SetDeadzoneFrom(32767 - 5000, 10000);
            SetDeadzoneTo(32767 + 5000, 10000);
            notSaved = true;
            Deadzone_comboBox_SelectionChanged(null, null);
        }

        /// <summary>
        /// Sets the lower deadzone limit for every name in DeviceConfigData.directInputAxes, not
        /// only the axes the device has. Stick axes get value. A non-inverted trigger gets 65535 −
        /// size, so its range runs up from the top of the scale. An inverted trigger's From is left
        /// alone, because SetDeadzoneTo sets its limit.
        /// </summary>
        private void SetDeadzoneFrom(int value, int size)
        {
            if (jst_comboBox.SelectedIndex == -1)
            {
                return;
            }

            foreach (string axeName in DeviceConfigData.directInputAxes)
            {
                if (m_leftTriggerAxis == axeName)
                {
                    if (!joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[axeName + "_From"] = 65535 - size;
                    }
                }
                else if (m_rightTriggerAxis == axeName)
                {
                    if (!joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[axeName + "_From"] = 65535 - size;
                    }
                }
                else
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[axeName + "_From"] = value;
                }
            }
        }

        /// <summary>
        /// Counterpart of SetDeadzoneFrom for the upper limit. Stick axes get value, and an
        /// inverted trigger gets size, so its range starts at 0. A non-inverted trigger's To is
        /// left alone. For example, size 4000 on an inverted trigger sets To to 4000.
        /// </summary>
        private void SetDeadzoneTo(int value, int size)
        {
            if (jst_comboBox.SelectedIndex == -1)
            {
                return;
            }

            foreach (string axeName in DeviceConfigData.directInputAxes)
            {
                if (m_leftTriggerAxis == axeName)
                {
                    if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[axeName + "_To"] = size;
                    }
                }
                else if (m_rightTriggerAxis == axeName)
                {
                    if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted)
                    {
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[axeName + "_To"] = size;
                    }
                }
                else
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[axeName + "_To"] = value;
                }
            }
        }

        /// <summary>
        /// Stores the new From value for the axis selected in deadzone_comboBox, found by matching
        /// "Axis " plus each axis name. In playing mode the mapping is reloaded so the change takes
        /// effect at once. Only edits made with keyboard focus mark the configuration unsaved.
        /// </summary>
        private void From_numericUpDown_TextChanged(object sender, EventArgs e)
        {
            if ((deadzone_comboBox.Items.Count == 0) || (deadzone_comboBox.SelectedIndex < 0) ||
               (jst_comboBox.SelectedIndex < 0))
            {
                return;
            }

            foreach (string axeName in DeviceConfigData.directInputAxes)
            {
                if (deadzone_comboBox.SelectedItem.ToString() == "Axis " + axeName)
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[axeName + "_From"] = from_numericUpDown.CurrentValue;
                    break;
                }
            }
            if (!IsSuspended)
            {
                Simulator.ReadMapping(joysticks);
            }
            if (from_numericUpDown.IsKeyboardFocusWithin)
            {
                notSaved = true;
            }
        }

        /// <summary>
        /// Same as From_numericUpDown_TextChanged for the upper limit, stored under the axis name
        /// plus "_To".
        /// </summary>
        private void To_numericUpDown_TextChanged(object sender, EventArgs e)
        {
            if ((deadzone_comboBox.Items.Count == 0) || (deadzone_comboBox.SelectedIndex < 0) ||
               (jst_comboBox.SelectedIndex < 0))
            {
                return;
            }

            foreach (string axeName in DeviceConfigData.directInputAxes)
            {
                if (deadzone_comboBox.SelectedItem.ToString() == "Axis " + axeName)
                {
                    joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones[axeName + "_To"] = to_numericUpDown.CurrentValue;
                    break;
                }
            }
            if (!IsSuspended)
            {
                Simulator.ReadMapping(joysticks);
            }
            if (to_numericUpDown.IsKeyboardFocusWithin)
            {
                notSaved = true;
            }
        }

        /// <summary>
        /// Sets the range and tooltips of the From and To fields for the selected axis, then loads
        /// its stored limits. A stick axis splits the scale at the centre: From 0–32767 and To
        /// 32767–65535. A non-inverted trigger edits only From, up to 65535. An inverted trigger
        /// edits only To, down to 0. It runs with null arguments from other methods and does not
        /// use them.
        /// </summary>
        private void Deadzone_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (deadzone_comboBox.Items.Count == 0)
            {
                return;
            }
            if ((deadzone_comboBox.SelectedItem == null) || (jst_comboBox.SelectedIndex < 0))
            {
                return;
            }
            for (int i = 0; i < DeviceConfigData.directInputAxes.Length; i++)
            {
                if (deadzone_comboBox.SelectedItem.ToString() == "Axis " + DeviceConfigData.directInputAxes[i])
                {
                    if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo != null)
                    {
                        from_numericUpDown.IsEnabled = true;
                        to_numericUpDown.IsEnabled = true;
                        if (m_leftTriggerAxis == DeviceConfigData.directInputAxes[i])
                        {
                            if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsLeftTriggerInverted)
                            {
                                to_numericUpDown.ChangeMinValue(0);
                                to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") +" (0-65535)";
                                from_numericUpDown.IsEnabled = false;
                            }
                            else
                            {
                                from_numericUpDown.ChangeMaxValue(65535);
                                from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-65535)";
                                to_numericUpDown.IsEnabled = false;
                            }

                        }
                        else if (m_rightTriggerAxis == DeviceConfigData.directInputAxes[i])
                        {
                            if (joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.IsRightTriggerInverted)
                            {
                                to_numericUpDown.ChangeMinValue(0);
                                to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (0-65535)";
                                from_numericUpDown.IsEnabled = false;
                            }
                            else
                            {
                                from_numericUpDown.ChangeMaxValue(65535);
                                from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-65535)";
                                to_numericUpDown.IsEnabled = false;
                            }

                        }
                        else
                        {
                            from_numericUpDown.ChangeMaxValue(32767);
                            to_numericUpDown.ChangeMinValue(32767);
                            from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-32767)";
                            to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (32767-65535)";
                        }

                        int from;
                        // When a key is missing, TryGetValue sets the output to 0, so the field
                        // shows 0.
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones.TryGetValue(DeviceConfigData.directInputAxes[i] + "_From", out from);
                        from_numericUpDown.CurrentValue = from;
                        int to;
                        joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones.TryGetValue(DeviceConfigData.directInputAxes[i] + "_To", out to);
                        to_numericUpDown.CurrentValue = to;
                        break;
                    }
                }
            }
            dataGrid.Focus();//This is to enable shortcuts
        }

        /// <summary>
        /// First connection at startup. Unlike ReconnectAll, it neither releases devices nor saves
        /// edits, and it never starts the worker; SwitchToGameMode does that. On failure the
        /// editing controls are disabled and autoconnect, if on, keeps retrying through
        /// GrabJoysticks.
        /// </summary>
        private void ConnectAll()
        {
            if (!GrabJoysticks())
            {
                CommonClass.wojlog("GrabJoysticks Failed");
                DisableControlsOnDisconnect();
                return;
            }

            ApplyConfigToConnectedDevices();
            DrawGridItems();
            CommonClass.wojlog("UpdateMainFormUI");
            UpdateMainFormUI();
            EnableControlsOnConnect();

            if (IsSuspended)
            {
                settings_timer.Start();
            }
            else
            {
                Simulator.ReadMapping(joysticks);
                // Refreshes the POV and button readout once. In playing mode the axis labels are
                // not updated.
                Settings_timer_Tick(null, null);
                Suspend(false);
            }
        }

        private void OnDisconnected()
        {
            ReconnectAll(true);
        }

        /// <summary>
        /// Copies each device's current configuration into the deviceInfoList slot given by its
        /// ConfigIndex, so ApplyConfigToConnectedDevices restores the edits after devices are
        /// grabbed again. Devices with ConfigIndex −1, which matched no saved entry, lose their
        /// edits on reconnect.
        /// </summary>
        private void SaveChangesBeforeReconnect()
        {
            if (joysticks == null || deviceInfoList == null)
            {
                return;
            }
            for (int i = 0; i < joysticks.Length; ++i)
            {
                if ((joysticks[i].ConfigIndex >= 0) && (joysticks[i].ConfigIndex < deviceInfoList.Count))
                {
                    deviceInfoList[joysticks[i].ConfigIndex] = new MelraRenDeviceInfo(joysticks[i].MelrarenDeviceInfo);
                }
            }
        }

        /// <summary>
        /// Drops and grabs all devices again while keeping the current mode. Emulation is paused
        /// first, or the settings poll stopped, so nothing reads the devices while they are
        /// released. After a 500 ms pause on the UI thread the devices are grabbed again. If none
        /// are found, the method returns with the controls disabled and the app left in settings
        /// mode. Otherwise the configurations are reapplied and the previous mode restored,
        /// including starting the worker if it is not running.
        /// </summary>
        private void ReconnectAll(bool isSaveChanges)
        {
            var prevSuspended = IsSuspended;
            if (!IsSuspended)
            {
                Suspend(true);
            }
            else
            {
                settings_timer.Stop();       
            }
            // Callers pass false right after loading a file; otherwise this would copy the
            // devices' reset configurations over the newly parsed deviceInfoList.
            if (isSaveChanges)
            {
                SaveChangesBeforeReconnect();
            }
            Simulator.DestroyAllEmulatedDevices();
            ReleaseDirectInputDevices();
            Thread.Sleep(500);
            if (!GrabJoysticks())
            {                
                DisableControlsOnDisconnect();
                model_label.Content = Translations.GetTextById(124, "One or more joysticks are not connected!");
                return;
            }

            ApplyConfigToConnectedDevices();
            DrawGridItems();
            UpdateMainFormUI();
            if (prevSuspended)
            {
                settings_timer.Start();
            }
            else
            {
                Simulator.ReadMapping(joysticks);
                Suspend(false);
                Settings_timer_Tick(null, null);
                ResetAxesLabels();
                if (!backgroundWorker1.IsBusy)
                {
                    backgroundWorker1.RunWorkerAsync();
                }
            }

            EnableControlsOnConnect();
        }

        /// <summary>
        /// Pairs saved configurations with connected devices. Every ConfigIndex is first reset to
        /// −1. Then each saved entry, in order, goes to the first unassigned device whose type name
        /// matches. For example, saved entries [A, A] and devices [A, B, A] give entry 0 to device
        /// 0 and entry 1 to device 2. Device 1 keeps ConfigIndex −1 and its current configuration.
        /// An empty list changes nothing.
        /// </summary>
        private void ApplyConfigToConnectedDevices()
        {
            if (deviceInfoList == null || joysticks == null || deviceInfoList.Count == 0)
            {
                return;
            }
            for (int i = 0; i < joysticks.Length; ++i)
            {
                if (joysticks[i] != null)
                {
                    joysticks[i].ConfigIndex = -1;
                }
            }
            for (int j = 0; j < deviceInfoList.Count; ++j)
            {
                for (int i = 0; i < joysticks.Length; ++i)
                {
                    if (Utils.IsEqualTypeNames(deviceInfoList[j].GetTypeName(), joysticks[i].DeviceTypeName) && joysticks[i].ConfigIndex == -1)
                    {
                        joysticks[i].ConfigIndex = j;
                        joysticks[i].MelrarenDeviceInfo = new MelraRenDeviceInfo(deviceInfoList[j]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds controllers, creates an EmbJoystick for each and hooks its events. It fills
        /// jst_comboBox, the model label and jstStr, and creates the emulated devices. It returns
        /// false and sets joysticks to null when none are found. Selecting index 0 fires the
        /// selection handlers before any configuration is applied, so callers reapply the
        /// configuration and redraw afterwards.
        /// </summary>
        private bool GrabJoysticks()
        {
            // The "not connected" text is set first and replaced only when at least one name was
            // found.
            model_label.Content = Translations.GetTextById(124, "One or more joysticks are not connected!");
            byte n = EmbJoystick.GetControllers();

            if (jst_comboBox.Items.Count > 0)
            {
                jst_comboBox.Items.Clear();
            }
            // With no file loaded, the default name is cleared here and rebuilt from the new
            // device names below.
            if (filePath.Length == 0)
            {
                fileName = "";
            }
            jstStr = "";
            string model_str = "";
            if (n == 0)
            {
                if (IsAutoconnect)
                {
                    autoConnect_timer.Start();
                }         
                joysticks = null;
                return false;
            }
            autoConnect_timer.Stop();
            joysticks = new EmbJoystick[n];
            int j = 0;
            for (byte i = 0; i < n; i++)
            {
                joysticks[i] = new EmbJoystick();

                joysticks[i].UpdateAxes += OnUpdateAxes;
                joysticks[i].Disconnected += OnDisconnected;
                joysticks[i].UpdateStatus += OnUpdateStatus;
                joysticks[i].UpdateBatteryStatus += OnUpdateBatteryStatus;

                // SetDevice binds the object to controller i and returns its name.
                string joystickName = joysticks[i].SetDevice(i);

                if (jstStr.Length > 0)
                {
                    jstStr += " - ";
                    model_str += "   ";
                }
                // Invalid XML characters are removed from the name because it ends up in saved
                // XML. For example, devices "Pad" and "Wheel" give jstStr "Pad - Wheel", model
                // text "0.Pad   1.Wheel", and items "0. Pad" and "1. Wheel".
                string joyNameClean = Utils.CleanInvalidXmlChars(joystickName);
                jstStr += joyNameClean;
                model_str = model_str + j + "." + joyNameClean;
                jst_comboBox.Items.Add(j + ". " + joyNameClean);
                j++;
            }
            if (filePath.Length == 0)
            {
                fileName = jstStr;
            }
            if (jst_comboBox.Items.Count > 0)
            {
                jst_comboBox.SelectedIndex = 0;
            }
            if (model_str.Length > 0 && !DesignerProperties.GetIsInDesignMode(this))
            {
                model_label.Content = model_str;
            }
            // One emulated device per controller, or a single shared one when EmulateSingleDevice
            // is on.
            if (!Simulator.EmulateSingleDevice)
            {
                Simulator.CreateAllEmulatedDevices(n);
            }
            else
            {
                Simulator.CreateAllEmulatedDevices(1);
            }

            return true;
        }

        /// <summary>
        /// Releases each device and sets joysticks to null, which the rest of the window reads as
        /// "nothing connected".
        /// </summary>
        private void ReleaseDirectInputDevices(bool isOnExit = false)
        {
            //Release Joysticks
            if (joysticks != null)
            {
                for (int i = 0; i < joysticks.Length; i++)
                {
                    if (joysticks[i] != null)
                    {
                        joysticks[i].ReleaseJoystick(isOnExit);
                    }
                }
                joysticks = null;
            }
        }

        /// <summary>
        /// Moves the work onto the UI thread through the dispatcher, because the handler changes
        /// controls.
        /// </summary>
        public void OnUpdateAxes(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ActionsOnJoystickInitialized();
            }));
        }

        /// <summary>
        /// Runs on the thread that raised the event and sends output only in playing mode. Each
        /// controller drives the emulated device with its own index; in single-device mode all
        /// controllers drive device 0.
        /// </summary>
        public void OnUpdateStatus(object sender, EventArgs e)
        {
            EmbJoystick jst = sender as EmbJoystick;
            if (!IsSuspended)
            {
                if (!Simulator.EmulateSingleDevice)
                {
                    Simulator.SetOutputPerDevice(joysticks, jst.Index, jst.Index);
                }
                else
                {
                    Simulator.SetOutputPerDevice(joysticks, jst.Index, 0);
                }
            }
        }

        public void OnUpdateBatteryStatus(object sender, EventArgs e)
        {
            EmbJoystick jst = sender as EmbJoystick;
            // The values are read before BeginInvoke, so the UI shows the state at the time of the
            // event.
            bool isCharging = jst.IsCharging;
            int batteryLevel = jst.BatteryLevel;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (jst.Index == jst_comboBox.SelectedIndex)
                {
                    battery_Image.ToolTip = batteryLevel.ToString() + " %";
                    // Picks an icon by level: above 98 is level5, above 79 level4, above 59
                    // level3, above 39 level2, and anything else level1. For example, 80 gives
                    // level4, 40 gives level2 and 39 gives level1.
                    battery_Image.Source = batteryLevel > 98 ?
                        new BitmapImage(new Uri("images/battery_level5.png", UriKind.Relative)) :
                        batteryLevel > 79 ?
                        new BitmapImage(new Uri("images/battery_level4.png", UriKind.Relative)) :
                        batteryLevel > 59 ?
                        new BitmapImage(new Uri("images/battery_level3.png", UriKind.Relative)) :
                        batteryLevel > 39 ?
                        new BitmapImage(new Uri("images/battery_level2.png", UriKind.Relative)) :
                        new BitmapImage(new Uri("images/battery_level1.png", UriKind.Relative));

                    // Speaks once when the level reaches 10% or lower. The flag resets only after
                    // a report above 10%.
                    if (!isBatteryLowSpoken && batteryLevel <= 10)
                    {
                        Utils.SpeakText(Translations.GetTextById(468, "Battery Low"));
                        isBatteryLowSpoken = true;
                    }
                    else if (batteryLevel > 10)
                    {
                        isBatteryLowSpoken = false;
                    }
                }
            }));
        }

        /// <summary>
        /// Hides all three battery elements first. A Visible request shows them only when a device
        /// is selected and has reported a level other than −1; a Hidden request leaves them hidden.
        /// </summary>
        private void SetBatteryVisibility(Visibility flag)
        {
            battery_BigBorder.Visibility = System.Windows.Visibility.Hidden;
            battery_SmallBorder.Visibility = System.Windows.Visibility.Hidden;
            battery_Image.Visibility = System.Windows.Visibility.Hidden;
            if (flag == Visibility.Visible)
            {
                if (jst_comboBox.SelectedIndex < 0 || joysticks == null || joysticks.Length < 1 ||
                    joysticks[jst_comboBox.SelectedIndex].BatteryLevel == -1)
                {
                    return;
                }
            }
            battery_BigBorder.Visibility = flag;
            battery_SmallBorder.Visibility = flag;
            battery_Image.Visibility = flag;
        }

        /// <summary>
        /// Runs when a device reports its axes: refreshes the device-dependent controls, then
        /// reloads the mapping.
        /// </summary>
        private void ActionsOnJoystickInitialized()
        {
            On_jst_comboBox_SelectionChangeCommitted();
            Simulator.ReadMapping(joysticks);
        }

        /// <summary>
        /// When the device's IsOnRelease flag is set, the event is not treated as a loss: the flag
        /// is cleared and nothing else happens. Otherwise ReconnectAll runs on the UI thread,
        /// keeping unsaved edits.
        /// </summary>
        public void OnDisconnected(object sender, EventArgs e)
        {
            EmbJoystick jst = sender as EmbJoystick;
            if (!jst.IsOnRelease)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnDisconnected();
                }));
            }
            else
            {
                jst.IsOnRelease = false;
            }
        }

        /// <summary>
        /// Needs a selected device in joysticks; its callers run it only after GrabJoysticks
        /// succeeded and selected index 0. The wizard stays disabled in playing mode.
        /// </summary>
        private void EnableControlsOnConnect()
        {
            SetBatteryVisibility(Visibility.Visible);
            switch_Button.IsEnabled = true;
            axesDeadzone_groupBox.IsEnabled = true;
            if (joysticks[jst_comboBox.SelectedIndex].IsForceFeedback())
            {
                vibration_checkBox.IsEnabled = true;
            }
            if (IsSuspended)
            {
                wizard_button.IsEnabled = true;
                switch_Image.Source = new BitmapImage(new Uri("images/switch_setting.png", UriKind.Relative));
            }
            sensitivity_button.IsEnabled = true;
            jst_comboBox.IsEnabled = true;
            GetMenuItemByName("AxesDeadzone_menuItem").IsEnabled = true;
            GetMenuItemByName("Connectivity_menuItem").IsEnabled = true;
        }

        private void DisableControlsOnDisconnect()
        {
            SetBatteryVisibility(Visibility.Hidden);
            deadzone_comboBox.Items.Clear();
            axesDeadzone_groupBox.IsEnabled = false;
            switch_Button.IsEnabled = false;
            sensitivity_button.IsEnabled = false;
            jst_comboBox.IsEnabled = false;
            remove_Image.IsEnabled = false;
            wizard_button.IsEnabled = false;
            vibration_checkBox.IsEnabled = false;
            // Menu items are checked for null here because this also runs when no device was
            // found.
            MenuItem mi = GetMenuItemByName("AxesDeadzone_menuItem");
            if (mi != null)
            {
                mi.IsEnabled = false;
            }
            mi = GetMenuItemByName("Connectivity_menuItem");
            if (mi != null)
            {
                mi.IsEnabled = false;
            }
        }

        /// <summary>
        /// Flips the single-gamepad option and marks the configuration unsaved. The number of
        /// emulated devices is fixed when GrabJoysticks runs, so a reconnect is scheduled one
        /// second later to apply it.
        /// </summary>
        private void EmulateSingleGamepad_menuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = GetMenuItemByName("EmulateSingleGamepad_menuItem");
            ChangeCheckMarkFrom(mi.IsChecked, "EmulateSingleGamepad_menuItem");
            Simulator.EmulateSingleDevice = mi.IsChecked;
            notSaved = true;
            StartReconnectFromMenuTimer();
        }

        private void OnMenuItemClicked_timer_Tick(object sender, EventArgs e)
        {
            ReconnectFromMenu_timer.Stop();
            ReconnectAll(true);
        }

        /// <summary>
        /// A new one-second timer is created on each call; its tick stops it, so it reconnects
        /// once.
        /// </summary>
        private void StartReconnectFromMenuTimer()
        {
            ReconnectFromMenu_timer = new DispatcherTimer();
            ReconnectFromMenu_timer.Tick += new EventHandler(OnMenuItemClicked_timer_Tick);
            ReconnectFromMenu_timer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            ReconnectFromMenu_timer.Start();
        }

        private void Community_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the community page in the default browser through the shell.
            Process.Start(new ProcessStartInfo("https://www.facebook.com/groups/MelraRenUsers") { UseShellExecute = true });
        }

        private void CheckForUpdates_menuItem_Click(object sender, RoutedEventArgs e)
        {
            // Flips the check mark and reads the new state back from the item. The setting is
            // saved before checking, so it persists even if the check finds nothing.
            MenuItem mi = ChangeCheckMarkFrom(IsCheckForUpdates, "CheckForUpdates_menuItem");
            IsCheckForUpdates = mi.IsChecked;
            SaveAppSettings();
            CheckForUpdates();
        }

        /// <summary>
        /// Runs the check on a pool thread so the UI does not wait. When
        /// Updates.GetCurrentAppVersion returns true it has filled newVersionPath, and the question
        /// is asked on the UI thread. Yes opens that path through the shell.
        /// </summary>
        private void CheckForUpdates()
        {
            Task.Run(() =>
            {
                if (IsCheckForUpdates)
                {
                    string newVersionPath = "";
                    if (Updates.GetCurrentAppVersion(ref newVersionPath))
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            CustomMsgBox cmb = new CustomMsgBox(null, Translations.GetTextById(443, "New version is available, download it now?"),
                                "GarvaZa", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            cmb.ShowDialog();
                            if (cmb.result == MessageBoxResult.Yes)
                            {
                                Process.Start(new ProcessStartInfo(newVersionPath) { UseShellExecute = true });
                            }
                        }));
                    }
                }
            });
        }

        private void WebSite_menuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowHelp();
        }

        /// <summary>
        /// Builds a donation page address from fixed query parameters and opens it in the default
        /// browser.
        /// </summary>
        private void donate()
        {
            string url = "";
            string business = "garvaza@outlook.com"; // Your paypal address
            string itemName = "MelraRenEmulator%20Premium";
            string itemCode = "USD";
            string itemPrice = "5";

            url += "https://www.paypal.com/cgi-bin/webscr?cmd=_donations";
            url += "&business=" + business;
            url += "&item_name=" + itemName;
            url += "&currency_code=" + itemCode;
            url += "&amount=" + itemPrice;
            url += "&bn=PP%2dDonationsBF";

            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        private void Donate_menuItem_Click(object sender, RoutedEventArgs e)
        {
            donate();
        }

        /// <summary>
        /// Shows a fixed version and credits dialog.
        /// </summary>
        private void About_menuItem_Click(object sender, RoutedEventArgs e)
        {
            new CustomMsgBox(this, "MelraRen XInput Emulator Adaptive\nVersion 1.0\n" +
                "Copyright © 2014-2024\n" +
                "by John Sample\n" +
                "German by Karl Muster\n" +
                "Spanish by Pedro Ejemplo\n" +
                "Indonesian by Budi Contoh\n" +
                "Romanian by Ion Exemplu\n" +
                "Italian by Mario Esempio\n" +
                "Polish by Jan Przyklad\n" +
                "Portuguese by PlayerOne\n" +
                "All rights reserved.\n\n" +
                "support@garvaza.com",
                "GarvaZa",
                MessageBoxButton.OK, MessageBoxImage.Information).ShowDialog();
        }

        /// <summary>
        /// Users with Russian selected get the Russian help page; every other language gets the
        /// main page.
        /// </summary>
        public void ShowHelp()
        {
            if (Translations.curLangIndex != (int)TranslateUILanguage.Russian)
            {
                Process.Start(new ProcessStartInfo("https://www.garvaza.com") { UseShellExecute = true });
            }
            else
            {
                Process.Start(new ProcessStartInfo("https://www.garvaza.com/ru.html") { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Each language item follows this pattern: set the index, relabel the UI (TranslateAll
        /// also moves the check mark to that language), and save settings so the choice persists.
        /// </summary>
        private void English_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.English;
            TranslateAll();
            SaveAppSettings();
        }

        private void Russian_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.Russian;
            TranslateAll();
            SaveAppSettings();
        }

        private void German_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.German;
            TranslateAll();
            SaveAppSettings();
        }

        private void Spanish_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.Spanish;
            TranslateAll();
            SaveAppSettings();
        }

        private void Indonesian_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.Indonesian;
            TranslateAll();
            SaveAppSettings();
        }

        private void Romanian_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.Romanian;
            TranslateAll();
            SaveAppSettings();
        }

        private void Portuguese_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.Portuguese;
            TranslateAll();
            SaveAppSettings();
        }

        private void Italian_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.Italian;
            TranslateAll();
            SaveAppSettings();
        }

        private void Polish_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.Polish;
            TranslateAll();
            SaveAppSettings();
        }
        private void French_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.French;
            TranslateAll();
            SaveAppSettings();
        }
        private void Japanese_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.Japanese;
            TranslateAll();
            SaveAppSettings();
        }

        private void Korean_menuItem_Click(object sender, RoutedEventArgs e)
        {
            Translations.curLangIndex = (int)TranslateUILanguage.Korean;
            TranslateAll();
            SaveAppSettings();
        }

        private void Show_menuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState != WindowState.Minimized)
            {
                this.Show();
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
            this.Focus();
        }

        /// <summary>
        /// Returns another running process with the given name, or with this process's own name
        /// when name is empty. The current process is skipped by Id. It returns null when there is
        /// none.
        /// </summary>
        private static Process PriorProcess(string name = "")
        {
            Process me = Process.GetCurrentProcess();
            if (name == "")
            {
                name = me.ProcessName;
            }
            Process[] processes = Process.GetProcessesByName(name);
            foreach (Process p in processes)
            {
                if (p.Id != me.Id)
                {
                    if (p.ProcessName == name)
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        private void HidHide_menuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowHidHide();
        }

        /// <summary>
        /// Starts the external device-hiding client from its fixed install path. If it is already
        /// running, only a warning is shown; if the file is missing, an info message says so.
        /// </summary>
        public void ShowHidHide()
        {            
            string hidHidePath = @"c:\Program Files\Nefarius Software Solutions\HidHide\x64\HidHideClient.exe";
            if (File.Exists(hidHidePath))
            {
                if (PriorProcess("HidHideClient") != null)
                {
                    new CustomMsgBox(null, Translations.GetTextById(473, "HidHide utility is already running"),
                        "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Warning).ShowDialog();
                    return;
                }
                Process.Start(hidHidePath);
            }
            else
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(472, "HidHide utility is not installed to its default location"),
                    "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Information);
                cmb.ShowDialog();
            }
        }

        /// <summary>
        /// Flips the Autostart item, updates the registry startup entry, and runs
        /// MelraRenTaskMaker.exe from the app folder with "add" or "remove", waiting for it to
        /// finish. It then ends any MelraRenDeviceGrabber processes. Any exception is only logged,
        /// and the check mark stays flipped.
        /// </summary>
        private void Autostart_menuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = GetMenuItemByName("Autostart_menuItem");
            ChangeCheckMarkFrom(mi.IsChecked, "Autostart_menuItem");
            try
            {
                myRegistry.RegisterInStartup(mi.IsChecked);
                Process runProcess = new Process();
                runProcess.StartInfo.FileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\MelraRenTaskMaker.exe";
                runProcess.StartInfo.Arguments = mi.IsChecked ? "add" : "remove";
                runProcess.Start();
                runProcess.WaitForExit();

                foreach (var process in Process.GetProcessesByName("MelraRenDeviceGrabber"))
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                Utils.Append_line_to_error_log(ex.Message);
            }
        }

        /// <summary>
        /// Flips autoconnect and starts retrying at once if nothing is connected, or stops the
        /// retries otherwise. The choice is saved immediately.
        /// </summary>
        private void Autoconnect_menuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = ChangeCheckMarkFrom(IsAutoconnect, "Autoconnect_menuItem");
            IsAutoconnect = mi.IsChecked;
            if (IsAutoconnect && (joysticks == null))
            {
                autoConnect_timer.Start();//Autoconnect gamepad on start
            }
            else
            {
                autoConnect_timer.Stop();
            }

            SaveAppSettings();
        }

        /// <summary>
        /// Opens the native colour picker from melrarenHelper.dll, seeded with the current accent
        /// colour, and applies the result as the new theme. The title is passed as UTF-16 bytes
        /// with a trailing "\0" to end the string. ColorTranslator.FromWin32 yields an opaque
        /// colour, so the accent alpha becomes 255 after picking.
        /// </summary>
        private void Theme_menuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Media.Color bgColor = ThemesManager.GetBgBrush().Color;
            System.Drawing.Color accentColor = System.Drawing.Color.FromArgb(bgColor.A, bgColor.R, bgColor.G, bgColor.B);
            string name = Translations.GetTextById(449, "Select Accent Color");
            UnicodeEncoding uniEncoding = new UnicodeEncoding();
            byte[] nameBytes = uniEncoding.GetBytes(name + "\0");
            System.Drawing.Color color = System.Drawing.ColorTranslator.FromWin32(GetColor(Handle, System.Drawing.ColorTranslator.ToWin32(accentColor), nameBytes));
            ThemesManager.Refresh(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            dataGrid.Background = ThemesManager.GetHoverBrush();

        }

        /// <summary>
        /// Native colour dialog: takes the owner window handle, the starting colour as a Win32
        /// colour value and the title bytes, and returns the chosen colour in the same form.
        /// </summary>
        [DllImport("melrarenHelper.dll")]
        public static extern int GetColor(IntPtr hwnd, int color, byte[] title);

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close(); // This will call the Window's OnClosing method
        }

        /// <summary>
        /// Reads a configuration file into the Settings values and deviceInfoList without applying
        /// it to the devices; callers follow with ApplyConfigToConnectedDevices. A missing file
        /// resets to defaults, saves settings and returns false. An empty file changes nothing but
        /// still returns true. Any exception, for example from Convert on non-numeric text, is
        /// logged and shown, and the method returns false.
        /// </summary>
        private bool LoadXml(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    ResetConfig(true);
                    return false;
                }
                string xmlStr = "";
                using (TextReader reader = new StreamReader(path, Encoding.UTF8))
                {
                    xmlStr = reader.ReadToEnd();
                }
                if (xmlStr.Length > 0)
                {
                    string element_str = XMLmanager.GetElementByName(xmlStr, "NumOfDevices");
                    // NumOfDevices tells ParseConfig how many device entries to read.
                    Int32 numOfDevices = Convert.ToInt32(element_str);
                    element_str = XMLmanager.GetElementByName(xmlStr, "RefreshRate");
                    pollingRate_numericUpDown.CurrentValue = Convert.ToInt32(element_str);
                    element_str = XMLmanager.GetElementByName(xmlStr, "EmulateSingleDevice");
                    if (element_str.Length > 0)
                    {
                        // Passing the negated flag makes the item end up checked exactly when the
                        // file's value is true. A missing value means off.
                        ChangeCheckMarkFrom(!(Convert.ToBoolean(element_str)), "EmulateSingleGamepad_menuItem");
                        Simulator.EmulateSingleDevice = Convert.ToBoolean(element_str);
                    }
                    else
                    {
                        ChangeCheckMarkFrom(true, "EmulateSingleGamepad_menuItem");
                        Simulator.EmulateSingleDevice = false;
                    }

                    deviceInfoList = LoadDeviceConfig.ParseConfig(xmlStr, numOfDevices);
                }
                notSaved = false;
                return true;
            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
                new CustomMsgBox(this, ex.Message, "GarvaZa",
                    MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Writes the Settings element (device count, polling rate, single-device flag) followed by
        /// each device's configuration. Nothing is written without devices. notSaved is cleared
        /// only when the whole write succeeds; errors are logged and shown.
        /// </summary>
        private void SaveAsXml(string path)
        {
            try
            {
                if (joysticks == null)
                {
                    return;
                }
                XMLmanager xmlManager = new XMLmanager();

                xmlManager.StartFileDoc(path, "Joystick settings and mapping", "Configuration");

                xmlManager.WriteStartElement("", "Settings", "");
                xmlManager.WriteElement("NumOfDevices", joysticks.Length.ToString());
                xmlManager.WriteElement("RefreshRate", pollingRate_numericUpDown.CurrentValue.ToString());
                xmlManager.WriteElement("EmulateSingleDevice", GetMenuItemByName("EmulateSingleGamepad_menuItem").IsChecked.ToString());

                SaveDeviceConfig.SaveConfig(xmlManager, joysticks);

                xmlManager.WriteEndElement();

                xmlManager.EndFileDoc();
                notSaved = false;
            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
                new CustomMsgBox(this, ex.Message, "GarvaZa",
                    MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
            }
        }

        /// <summary>
        /// Restores preferences from settings.xml and returns whether to start hidden. The
        /// configuration comes from the command-line path if one was given, else from the saved
        /// Path, else a reset without saving. Mode "Mapping" starts in settings mode; any other
        /// value sets runOnStart for OnRenderingDone. Any exception is logged and shown, and
        /// settings read before it stay in effect.
        /// </summary>
        private bool LoadAppSettings()
        {
            bool isHideOnStart = false;
            try
            {
                CommonClass.wojlog("Before LoadAppSettings");
                string path = CommonClass.getRootFolder() + "/settings.xml";
                if (!File.Exists(path))
                {
                    CommonClass.wojlog("File not exists: "+ path);
                    return isHideOnStart;
                }

                CommonClass.wojlog("File exists: " + path);

                string xmlStr = "";
                using (TextReader reader = new StreamReader(path, Encoding.UTF8))
                {
                    xmlStr = reader.ReadToEnd();
                }

                if (xmlStr.Length > 0)
                {
                    string element_str = "";

                    if (cmdConfig.Length == 0)
                    {
                        element_str = XMLmanager.GetElementByName(xmlStr, "Path");
                        if (element_str.Length > 0)
                        {
                            openFileDialogInitialDirectory = Path.GetDirectoryName(element_str);
                            fileName = Path.GetFileNameWithoutExtension(element_str);
                            filePath = element_str;
                            status_label.Content = filePath;
                            LoadXml(element_str);
                        }
                        else
                        {
                            // A reset without saving, because settings.xml is being read at this
                            // moment.
                            ResetConfig(false);
                        }
                    }
                    else
                    {
                        fileName = Path.GetFileNameWithoutExtension(cmdConfig);
                        filePath = cmdConfig;
                        status_label.Content = filePath;
                        LoadXml(cmdConfig);
                        cmdConfig = "";
                    }

                    element_str = XMLmanager.GetElementByName(xmlStr, "Language");
                    // The language index is used directly; non-numeric text throws and goes to the
                    // catch.
                    Translations.curLangIndex = Convert.ToInt32(element_str);
                    TranslateAll();

                    element_str = XMLmanager.GetElementByName(xmlStr, "StartMinimized");
                    if (element_str.Length > 0)
                    {
                        isHideOnStart = Convert.ToBoolean(element_str);
                    }

                    if (cmdMode.Length == 0)
                    {
                        element_str = XMLmanager.GetElementByName(xmlStr, "Mode");
                        if (element_str == "Mapping")
                        {
                            Suspend(true);
                            mode_label.Content = Translations.GetTextById(169, "Setting");
                        }
                        else
                        {
                            runOnStart = true;
                        }
                    }
                    else
                    {
                        if (cmdMode == "Mapping")
                        {
                            Suspend(true);
                        }
                        else
                        {
                            // Switches to playing mode right away, before ConnectAll has grabbed
                            // any devices.
                            SwitchToGameMode();
                        }
                        cmdMode = "";
                    }

                    element_str = XMLmanager.GetElementByName(xmlStr, "Autoconnect");
                    if (element_str.Length > 0)
                    {
                        IsAutoconnect = Convert.ToBoolean(element_str);
                        SetCheckMark(IsAutoconnect, "Autoconnect_menuItem");
                    }
                    // This runs before ConnectAll, so with autoconnect on and joysticks still null
                    // the timer starts here. GrabJoysticks then stops it as soon as it finds
                    // devices.
                    if (IsAutoconnect && (joysticks == null))
                    {
                        autoConnect_timer.Start();
                    }
                    else
                    {
                        autoConnect_timer.Stop();
                    }

                    element_str = XMLmanager.GetElementByName(xmlStr, "CheckForUpdates");
                    // "Yes" means on. Flipping from false checks the item, and IsCheckForUpdates
                    // is then read from it.
                    if (element_str == "Yes")
                    {
                        ChangeCheckMarkFrom(false, "CheckForUpdates_menuItem");
                    }
                    else
                    {
                        ChangeCheckMarkFrom(true, "CheckForUpdates_menuItem");
                    }
                    MenuItem mi = GetMenuItemByName("CheckForUpdates_menuItem");
                    IsCheckForUpdates = mi.IsChecked;

                    element_str = XMLmanager.GetElementByName(xmlStr, "AccentColorRGBA");
                    if (element_str.Length > 0)
                    {                       
                        // Expects four comma-separated bytes in R,G,B,A order, for example
                        // "200,30,30,255". Any other count is ignored. A part above 255 throws in
                        // Convert.ToByte and ends loading in the catch, skipping the overlay
                        // colour.
                        string[] colors = element_str.Split(',');
                        if (colors != null && colors.Length == 4)
                        {
                            ThemesManager.Refresh(new System.Windows.Media.Color()
                            {
                                R = Convert.ToByte(colors[0]),
                                G = Convert.ToByte(colors[1]),
                                B = Convert.ToByte(colors[2]),
                                A = Convert.ToByte(colors[3])
                            });
                            dataGrid.Background = ThemesManager.GetHoverBrush();
                        }
                    }

                    element_str = XMLmanager.GetElementByName(xmlStr, "OverlayTextColor");
                    // The overlay text colour defaults to white (255,255,255) when the element is
                    // missing.
                    Overlay.TextColorRGB = element_str.Length > 0 ? new RgbColor(element_str) : new RgbColor(255, 255, 255);
                }
                else
                {
                    Suspend(true);
                }
            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
                new CustomMsgBox(this, ex.Message, "GarvaZa",
                    MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
            }
            return isHideOnStart;
        }

        /// <summary>
        /// Writes every preference LoadAppSettings reads back, creating the folder first if needed.
        /// Mode is "Mapping" in settings mode and "Work" otherwise; on the next start "Work" sets
        /// runOnStart. StartMinimized comes from the window's visibility at the moment of saving.
        /// Errors are logged and shown.
        /// </summary>
        public void SaveAppSettings()
        {
            try
            {
                string melrarenFolderName = CommonClass.getRootFolder();
                if (!Directory.Exists(melrarenFolderName))
                {
                    Directory.CreateDirectory(melrarenFolderName);
                }
                string path = melrarenFolderName + "/settings.xml";

                XMLmanager xmlManager = new XMLmanager();

                xmlManager.StartFileDoc(path, "Application settings", "Settings");

                xmlManager.WriteStartElement("", "MainSettings", "");

                xmlManager.WriteElement("Path", filePath);
                xmlManager.WriteElement("Language", Translations.curLangIndex.ToString());
                if (IsSuspended)
                {
                    xmlManager.WriteElement("Mode", "Mapping");
                }
                else
                {
                    xmlManager.WriteElement("Mode", "Work");
                }
                if (this.Visibility == Visibility.Visible)
                {
                    xmlManager.WriteElement("StartMinimized", "False");
                }
                else
                {
                    xmlManager.WriteElement("StartMinimized", "True");
                }

                xmlManager.WriteElement("Autoconnect", IsAutoconnect.ToString());

                if (IsCheckForUpdates)
                {
                    xmlManager.WriteElement("CheckForUpdates", "Yes");
                }
                else
                {
                    xmlManager.WriteElement("CheckForUpdates", "No");
                }

                System.Windows.Media.SolidColorBrush accentColor = ThemesManager.GetBgBrush();
                xmlManager.WriteElement("AccentColorRGBA", accentColor.Color.R.ToString() + "," +
                    accentColor.Color.G.ToString() + "," +
                    accentColor.Color.B.ToString() + "," +
                    accentColor.Color.A.ToString());
                xmlManager.WriteElement("OverlayTextColor", Overlay.TextColorRGB.AsString());

                xmlManager.WriteEndElement();

                xmlManager.EndFileDoc();
            }
            catch (Exception ex)
            {
                Utils.Error_log(ex);
                new CustomMsgBox(this, ex.Message, "GarvaZa",
                    MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
            }
        }

        private void New_Button_Click(object sender, RoutedEventArgs e)
        {
            NewConfig();
        }

        /// <summary>
        /// With a file loaded, asks for confirmation and offers to save unsaved edits before
        /// resetting. It stays on the current configuration when a requested save is not completed.
        /// Confirming always ends in settings mode. With no file loaded, it resets at once.
        /// ResetConfig(true) saves an empty Path, so the old file is not reloaded on the next
        /// start.
        /// </summary>
        private void NewConfig()
        {
            if (filePath.Length > 0)
            {
                CustomMsgBox cmb = new CustomMsgBox(this, Translations.GetTextById(29, "Cancel current configuration?"),
                    "GarvaZa", MessageBoxButton.YesNo, MessageBoxImage.Question);
                cmb.ShowDialog();
                if (cmb.result == MessageBoxResult.Yes)
                {
                    if (!SaveOnExit()) //Save configuration if need
                    {
                        ResetConfig(true);
                        openFileDialogInitialDirectory = "";
                        Simulator.ReadMapping(joysticks);
                    }
                    Suspend(true);
                }
            }
            else
            {
                ResetConfig(true);
                Simulator.ReadMapping(joysticks);
                Suspend(true);
            }
        }

        /// <summary>
        /// Aborts if unsaved edits remain after the save prompt. Otherwise the chosen file is
        /// loaded and applied in order: reset to defaults, parse the file, reconnect all devices,
        /// reapply the configuration and redraw, and save settings so the new Path persists. In
        /// playing mode the mapping is reloaded at the end.
        /// </summary>
        private void Load_Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (SaveOnExit()) //Save configuration if need
            {
                return;
            }

            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.FileName = fileName + ".xml";
            dlg.Filter = "XML documents (.xml)|*.xml";
            dlg.InitialDirectory = openFileDialogInitialDirectory == "" ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MelraRen XInput Emulator Adaptive\\Config\\"
                       : openFileDialogInitialDirectory;
            CommonClass.wojlog(dlg.InitialDirectory);
            // The name is cleared after being set, so the dialog opens without a preset file name.
            dlg.FileName = "";
            if (dlg.ShowDialog(MainWnd) == true)
            {
                try
                {
                    
                    dlg.InitialDirectory = Path.GetDirectoryName(dlg.FileName);
                    openFileDialogInitialDirectory = dlg.InitialDirectory;
                    ResetConfig(true);
                    if (LoadXml(dlg.FileName))
                    {
                        if (axesToRemove != null)
                        {
                            foreach (string axeName in axesToRemove)
                            {
                                deadzone_comboBox.Items.Remove("Axis " + axeName);
                            }
                        }
                        if (deadzone_comboBox.Items.Count > 0)
                        {
                            deadzone_comboBox.SelectedIndex = 0;
                            Deadzone_comboBox_SelectionChanged(null, null);
                        }
                        fileName = Path.GetFileNameWithoutExtension(dlg.FileName);
                        filePath = dlg.FileName;
                        status_label.Content = filePath;
                        // false stops SaveChangesBeforeReconnect from copying the devices' reset
                        // configurations over the deviceInfoList just parsed by LoadXml.
                        ReconnectAll(false);
                        ApplyConfigToConnectedDevices();
                        DrawGridItems();
                        UpdateMainFormUI();
                        SaveAppSettings();
                        if (!IsSuspended)
                        {
                            Simulator.ReadMapping(joysticks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.Error_log(ex);
                    new CustomMsgBox(this, ex.Message, "GarvaZa",
                        MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                }
            }
        }

        /// <summary>
        /// Saves through a file dialog and records the chosen path as current. Callers such as
        /// SaveOnExit and the wizard pass a null sender, so they never trigger the reload below.
        /// The file is read back only when the sender is something other than a Button.
        /// </summary>
        private void Save_Button_Click(object sender, RoutedEventArgs e = null)
        {
            if (joysticks == null)
            {
                new CustomMsgBox(this, Translations.GetTextById(30, "Cannot save configuration, no devices connected!"),
                    "GarvaZa", MessageBoxButton.OK, MessageBoxImage.Warning).ShowDialog();
                return;
            }
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.FileName = fileName + ".xml";
            dlg.Filter = "XML documents (.xml)|*.xml";
            dlg.InitialDirectory = openFileDialogInitialDirectory == "" ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MelraRen XInput Emulator Adaptive\\Config\\"
                       : openFileDialogInitialDirectory;
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(dlg.FileName);
                    openFileDialogInitialDirectory = dlg.InitialDirectory;
                    SaveAsXml(dlg.FileName);
                    fileName = Path.GetFileNameWithoutExtension(dlg.FileName);
                    filePath = dlg.FileName;
                    status_label.Content = filePath;
                    SaveAppSettings();
                    if (sender != null)
                    {
                        if (sender.GetType().FullName != "System.Windows.Controls.Button")
                        {
                            LoadXml(filePath);
                        }
                    }

                }
                catch (Exception ex)
                {
                    Utils.Error_log(ex);
                    new CustomMsgBox(this, ex.Message, "GarvaZa",
                        MessageBoxButton.OK, MessageBoxImage.Error).ShowDialog();
                }
            }
        }

        /// <summary>
        /// Removes the selected rows from the device's GridItems. The selection is copied to a list
        /// first. The redraw that follows also works out the trigger axes again, and in playing
        /// mode the mapping is reloaded so removed assignments stop taking effect.
        /// </summary>
        private void Remove_Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (GridItem item in dataGrid.SelectedItems.Cast<GridItem>().ToList())
            {
                joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo.ConfigInfo.GridItems.Remove(item);
                notSaved = true;
            }
            
            DrawGridItems();
            UpdateMainFormUI();

            if (!IsSuspended)
            {
                Simulator.ReadMapping(joysticks);
            }
        }

        /// <summary>
        /// Opens the overlay editor, telling it whether a device and a configuration file are
        /// present. The result is OR-ed into notSaved, so closing the editor without changes keeps
        /// any earlier unsaved state.
        /// </summary>
        private void Layers_Button_Click(object sender, RoutedEventArgs e)
        {
            MelraRenDeviceInfo melraRenDeviceInfo = null;
            if (joysticks != null)
            {
                melraRenDeviceInfo = joysticks[jst_comboBox.SelectedIndex].MelrarenDeviceInfo;
            }
            Overlay overlay = new Overlay(joysticks != null && filePath != "",  melraRenDeviceInfo, openFileDialogInitialDirectory) { Owner = this };
            Opacity = 0.4;
            overlay.ShowDialog();
            notSaved |= overlay.IsChanged;
            Opacity = 1;
        }

        /// <summary>
        /// Relabels the context menu and window controls in the current language. A fresh
        /// MyTooltips object is set as DataContext on the menu items whose tooltips it fills. The
        /// language submenu shows the check icon only on the item matching
        /// Translations.curLangIndex.
        /// </summary>
        public void TranslateAll()
        {
            MyTooltips tooltips = new MyTooltips();
            foreach (var item in ((ContextMenu)this.TryFindResource("contextualMenu")).Items)
            {
                if ((item as MenuItem).Name == "Show_menuItem")
                {
                    ((MenuItem)item).Header = Translations.GetTextById(171, "Show");
                    ((MenuItem)item).DataContext = tooltips;
                    // Tooltip texts are set on the shared MyTooltips object, which the menu items
                    // read through their DataContext.
                    tooltips.Show_menuItem_Text = Translations.GetTextById(153, "Restores main window");
                }
                else if ((item as MenuItem).Name == "Language_menuItem")
                {
                    ((MenuItem)item).Header = Translations.GetTextById(101, "Language");
                    foreach (var menuitem in ((MenuItem)item).Items)
                    {
                        if ((menuitem as MenuItem).Name == "English_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.English ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "Russian_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.Russian ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "German_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.German ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "Spanish_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.Spanish ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "Indonesian_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.Indonesian ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "Romanian_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.Romanian ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "Portuguese_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.Portuguese ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "Italian_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.Italian ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "Polish_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.Polish ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "French_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.French ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "Japanese_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.Japanese ? "images/chk.png" : null;
                        }
                        else if ((menuitem as MenuItem).Name == "Korean_menuItem")
                        {
                            (menuitem as MenuItem).Icon = Translations.curLangIndex == (int)TranslateUILanguage.Korean ? "images/chk.png" : null;
                        }
                    }
                }
                else if ((item as MenuItem).Name == "AxesDeadzone_menuItem")
                {
                    ((MenuItem)item).Header = Translations.GetTextById(18, "Axes Deadzone");
                    foreach (var menuitem in ((MenuItem)item).Items)
                    {
                        if ((menuitem as MenuItem).Name == "Dz_No_menuItem")
                        {
                            ((MenuItem)menuitem).Header = Translations.GetTextById(385, "No");
                        }
                        ((MenuItem)item).DataContext = tooltips;
                        tooltips.AxesDeadzone_menuItem_Text = Translations.GetTextById(400, "Sets selected deadzone to all the sticks axes");
                    }
                }
                else if ((item as MenuItem).Name == "Autostart_menuItem")
                {
                    ((MenuItem)item).Header = Translations.GetTextById(17, "Autostart");
                    ((MenuItem)item).DataContext = tooltips;
                    tooltips.Autostart_menuItem_Text = Translations.GetTextById(102, "Launch automatically on system startup");
                }
                else if ((item as MenuItem).Name == "Autoconnect_menuItem")
                {
                    ((MenuItem)item).Header = Translations.GetTextById(15, "Autoconnect");
                    ((MenuItem)item).DataContext = tooltips;
                    tooltips.Autoconnect_menuItem_Text = Translations.GetTextById(16, "Automatically connects first gaming controller to\nemulator when you connect it to USB-port");
                }
                else if ((item as MenuItem).Name == "Connectivity_menuItem")
                {
                    ((MenuItem)item).Header = Translations.GetTextById(259, "Connectivity");
                    foreach (var menuItem in ((MenuItem)item).Items)
                    {
                        if ((menuItem as MenuItem).Name == "EmulateSingleGamepad_menuItem")
                        {
                            ((MenuItem)menuItem).Header = Translations.GetTextById(353, "Emulate Single Gamepad");
                            ((MenuItem)item).DataContext = tooltips;
                            tooltips.EmulateSingleGamepad_menuItem_Text = Translations.GetTextById(404, "Use it for VR Rings");
                        }
                        else if ((menuItem as MenuItem).Name == "NoLeftStick_menuItem")
                        {
                            ((MenuItem)menuItem).Header = Translations.GetTextById(484, "No Left Stick");
                        }
                    }
                }                
                else if ((item as MenuItem).Name == "Theme_menuItem")
                {
                    ((MenuItem)item).Header = Translations.GetTextById(448, "Theme");
                }               
                else if ((item as MenuItem).Name == "Help_menuItem")
                {
                    ((MenuItem)item).Header = Translations.GetTextById(89, "Help");
                    foreach (var menuitem in ((MenuItem)item).Items)
                    {
                        if ((menuitem as MenuItem).Name == "CheckForUpdates_menuItem")
                        {
                            ((MenuItem)menuitem).Header = Translations.GetTextById(444, "Check for Updates");
                        }
                        else if ((menuitem as MenuItem).Name == "ResetOverlayPositions_menuItem")
                        {
                            ((MenuItem)menuitem).Header = Translations.GetTextById(478, "Reset Overlay Positions");
                        }
                        else if ((menuitem as MenuItem).Name == "Community_menuItem")
                        {
                            ((MenuItem)menuitem).Header = Translations.GetTextById(298, "Community");
                        }
                        else if ((menuitem as MenuItem).Name == "WebSite_menuItem")
                        {
                            ((MenuItem)menuitem).Header = Translations.GetTextById(206, "Web-Site");
                        }
                        else if ((menuitem as MenuItem).Name == "Donate_menuItem")
                        {
                            ((MenuItem)menuitem).Header = Translations.GetTextById(305, "Donate");
                        }
                        else if ((menuitem as MenuItem).Name == "About_menuItem")
                        {
                            ((MenuItem)menuitem).Header = Translations.GetTextById(4, "About");
                        }
                    }
                }
                else if ((item as MenuItem).Name == "HidHide_menuItem")
                {
                    ((MenuItem)item).DataContext = tooltips;
                    tooltips.HidHide_menuItem_Text = Translations.GetTextById(471, "HidHide utility hides your physical \ndevices from other software");
                }
                else if ((item as MenuItem).Name == "Exit_menuItem")
                {
                    ((MenuItem)item).Header = Translations.GetTextById(78, "Exit");
                }
            }

            // Window labels, buttons and tooltips are translated below.
            wizard_button.Content = Translations.GetTextById(14, "Assignment Wizard");
            assignedControls_groupBox_text.Text = Translations.GetTextById(13, "Assigned Controls");
            emulation_groupBox_text.Text = Translations.GetTextById(470, "Emulation");
            axesDeadzone_groupBox_text.Text = Translations.GetTextById(18, "Axes Deadzone");
            mode_label.Content = IsSuspended ? Translations.GetTextById(169, "Setting") : Translations.GetTextById(128, "Playing");
            from_label.Content = Translations.GetTextById(82, "From:");
            to_label.Content = Translations.GetTextById(186, "To:");
            pollingRate_label.Content = Translations.GetTextById(130, "Polling rate (ms)");
            axis_label.Content = Translations.GetTextById(250, "Axis");
            sensitivity_button.Content = Translations.GetTextById(467, "Sensitivity");
            Xbox_Gamepad_Label.Content = Translations.GetTextById(247, "Xbox Gamepad");
            // The grid column headers copy the translated label texts.
            dataGrid.Columns[0].Header = Xbox_Gamepad_Label.Content;
            Joystick_Label.Content = Translations.GetTextById(96, "Joystick");
            dataGrid.Columns[1].Header = Joystick_Label.Content;
            Comment_Label.Content = Translations.GetTextById(248, "Comment");
            dataGrid.Columns[2].Header = Comment_Label.Content;
            vibration_checkBox.Content = Translations.GetTextById(366, "Vibration");
            if (joysticks == null)
            {
                model_label.Content = Translations.GetTextById(124, "Joysticks are not connected!");
            }
            load_Image.ToolTip = Translations.GetTextById(107, "Load configuration file.");
            save_Image.ToolTip = Translations.GetTextById(157, "Save as configuration file.");
            if (from_numericUpDown.ToolTip == null)
            {
                from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + " (0-32767)";
            }
            else
            {
                // Keeps the range suffix set by Deadzone_comboBox_SelectionChanged. The text from
                // " (" on, for example " (0-65535)", is joined to the translated "Left limit".
                string s = from_numericUpDown.ToolTip.ToString().Substring(from_numericUpDown.ToolTip.ToString().IndexOf(" ("));
                from_numericUpDown.ToolTip = Translations.GetTextById(103, "Left limit") + s;
            }
            if (to_numericUpDown.ToolTip == null)
            {
                to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + " (32767-65535)";
            }
            else
            {
                // Same as for the From field, keeping the To range, for example " (32767-65535)".
                string s = to_numericUpDown.ToolTip.ToString().Substring(to_numericUpDown.ToolTip.ToString().IndexOf(" ("));
                to_numericUpDown.ToolTip = Translations.GetTextById(154, "Right limit") + s;
            }
            pollingRate_numericUpDown.ToolTip = Translations.GetTextById(131, "Polling rate of joystick in milliseconds.");
            refresh_Button.ToolTip = Translations.GetTextById(49, "Connect joystick");
            new_Image.ToolTip = Translations.GetTextById(52, "Create new configuration file.");
            minimize_Button.ToolTip = Translations.GetTextById(110, "Minimize window");
            close_Button.ToolTip = Translations.GetTextById(90, "Hide to Tray");
            remove_Button.ToolTip = Translations.GetTextById(151, "Remove Selected Assignments");
            jst_comboBox.ToolTip = Translations.GetTextById(163, "Select Device");
            vibration_checkBox.ToolTip = Translations.GetTextById(367, "Switch vibration ON or OFF");
            deadzone_comboBox.ToolTip = Translations.GetTextById(386, "Axes of Sticks for selected joystick");
            wizard_button.ToolTip = Translations.GetTextById(399, "Create and Edit your configurations using this Wizard");
            layers_Button.ToolTip = Translations.GetTextById(450, "Overlay, does not support \nFullScreen mode in the game! ");
        }
    }
}
