/*
 * Turns physical joystick input into the state of up to four emulated XInput gamepads and passes
 * game vibration back to the joysticks. Init fills the emulator array and must run before
 * CreateAllEmulatedDevices opens and plugs in the first slots; DestroyAllEmulatedDevices later
 * unplugs them in reverse order. ReadMapping converts each device's configured grid rows into
 * MappingItem lists, where the source is a button id or a reflected state property and the target
 * is a parsed gamepad control. On each pass SetOutputPerDevice reads a source device through its
 * mappings and writes into the shared inputControls entry of an output slot. EmulateXInput then
 * reports changed slots to the emulators and forwards any new vibration. Along the way, the
 * sensitivity level, deadzones and per-axis sensitivity percentages in each device's ConfigInfo
 * scale the analog values.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Security.Principal;
using System.Collections.Generic;

using Microsoft.Win32;
using CommonClassNS;
using XInputEmulator_;

namespace MeldaRa
{
    /// <summary>
    /// Every member is static, so all callers share one set of output slots and one set of per-slot
    /// state arrays.
    /// </summary>
    public static class Simulator
    {
        #region Variables
        /// <summary>
        /// Fixed number of output slots. Every per-slot array below is sized by it, and
        /// CreateAllEmulatedDevices cuts its request down to it.
        /// </summary>
        const byte MAX_NUM_OF_EMUL_DEVICES = 4;
        /// <summary>
        /// Window handed to Init and kept for the class's lifetime.
        /// </summary>
        static MainWindow m_frm = null;
        static readonly object lockObj = new object();
        static bool m_emulateSingleDevice = false;
        /// <summary>
        /// Reads and writes of this flag go through lockObj; the other static fields are read and
        /// written without taking it.
        /// </summary>
        public static bool EmulateSingleDevice
        {
            get { lock (lockObj) { return m_emulateSingleDevice; } }
            set { lock (lockObj) { m_emulateSingleDevice = value; } }
        }
        /// <summary>
        /// The array holds nulls until Init creates an emulator for each slot, so Init must run
        /// before any create, destroy or report call touches emul[n].
        /// </summary>
        static XInputEmulator[] emul = new XInputEmulator[MAX_NUM_OF_EMUL_DEVICES];
        /// <summary>
        /// Gamepad state being built for each slot. The press/release handlers and
        /// SetOutputPerDevice write into it, and EmulateXInput reads it.
        /// </summary>
        static XInput_Contorls_Status[] inputControls = new XInput_Contorls_Status[MAX_NUM_OF_EMUL_DEVICES];
        /// <summary>
        /// Last state sent to each emulator; EmulateXInput compares against it so that unchanged
        /// slots are not reported again.
        /// </summary>
        static XInput_Contorls_Status[] prevInputControls = new XInput_Contorls_Status[MAX_NUM_OF_EMUL_DEVICES];
        /// <summary>
        /// Last left and right vibration values forwarded per slot, so that a repeated pair is not
        /// sent to the joystick again.
        /// </summary>
        static byte[] prevLeftVibr = new byte[MAX_NUM_OF_EMUL_DEVICES];
        static byte[] prevRightVibr = new byte[MAX_NUM_OF_EMUL_DEVICES];
        /// <summary>
        /// Number of slots opened by CreateAllEmulatedDevices. DestroyAllEmulatedDevices walks back
        /// from it and resets it to 0.
        /// </summary>
        static byte m_numOfEmulatedDevices = 0;
        #endregion

        #region Init
        /// <summary>
        /// Stores the window and creates one emulator object per slot, four in all. Nothing is
        /// opened or plugged in here.
        /// </summary>
        public static void Init(MainWindow form)
        {
            m_frm = form;

            for (int n = 0; n < MAX_NUM_OF_EMUL_DEVICES; n++)
            {
                emul[n] = new XInputEmulator();
            }
        }

        /// <summary>
        /// Opens and plugs in slots 0 through count-1, in order. A request above the maximum is cut
        /// down, so 6 gives 4, and 0 opens nothing.
        /// </summary>
        public static void CreateAllEmulatedDevices(byte newNumOfDevices)
        {
            m_numOfEmulatedDevices = (byte)Math.Min(newNumOfDevices, MAX_NUM_OF_EMUL_DEVICES);
            CommonClass.wojlog("CreateAllEmulatedDevices Begin");
            for (int n = 0; n < m_numOfEmulatedDevices; n++)
            {
                // For each slot, Open is called before Plugin.
                emul[n].Open();
                emul[n].Plugin();
                CommonClass.wojlog("CreateAllEmulatedDevices: " + n.ToString());
            }
        }

        /// <summary>
        /// Unplugs and then stops each opened slot, highest index first, skipping null entries. The
        /// count is set to 0 even when nothing was open.
        /// </summary>
        public static void DestroyAllEmulatedDevices()
        {
            if (emul != null)
            {
                // Walks only the opened count, so slots that CreateAllEmulatedDevices never opened
                // are not unplugged.
                for (int n = m_numOfEmulatedDevices - 1; n >= 0; n--)
                {
                    if (emul[n] != null)
                    {
                        emul[n].Unplug();
                        emul[n].Stop();
                    }
                }
            }
            m_numOfEmulatedDevices = 0;
        }

        /// <summary>
        /// Unplugs and stops one slot and lowers the opened count by one. The index is used as
        /// given and must lie inside the emul array.
        /// </summary>
        public static void DestroyEmulatedDeviceByIndex(int index)
        {
            emul[index].Unplug();
            emul[index].Stop();
            m_numOfEmulatedDevices--;
        }

        #endregion

        #region Read Mapping
        /// <summary>
        /// Rebuilds the MappingList of each connected joystick from its configured GridItems. The
        /// prefix of each row's Joystick text ('Button ', 'Pov ', 'Axis ', 'Pedal ') picks the
        /// source kind, and SetDest then parses the XboxGamepad text into the destination. A null
        /// array returns at once. An exception is logged through Utils.Error_log and ends the pass,
        /// so later joysticks keep their previous lists.
        /// </summary>
        public static void ReadMapping(EmbJoystick[] joysticks)
        {
            try
            {
                if (joysticks == null) return;
                // Entries with no MelrarenDeviceInfo are skipped before their list is replaced, so
                // they keep their old MappingList.
                for (int i = 0; i < joysticks.Length; i++)
                {
                    if (joysticks[i].MelrarenDeviceInfo == null) continue; //JST is not connected.
                    joysticks[i].MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity = DeviceConfigData.SEL_SENS.One;  //Always reset to 1 on start
                    // A fresh list replaces the old one, so repeated calls do not pile up
                    // duplicate rows.
                    joysticks[i].MappingList = new List<MappingItem>();
                    foreach (GridItem item in joysticks[i].MelrarenDeviceInfo.ConfigInfo.GridItems)
                    {
                        if (joysticks[i].GetButtons() == null) continue; //JST is not connected.
                        MappingItem mp = new MappingItem();
                        // The row's Comment becomes Action. For a sensitivity switch,
                        // ChangeSensitivity later splits it on a comma into two spoken texts.
                        mp.Action = item.Comment;
                        string joyText;
                        if (item.Joystick.IndexOf("Button ") != -1)
                        {
                            // For 'Button 5' the source is the remaining text '5'. It is kept as a
                            // string and handed to GetBtnState on each output pass.
                            joyText = item.Joystick.Replace("Button ", "");
                            mp.SrcType = MappingItem.Types.JoystickBtn;
                            mp.Source = joyText;
                        }
                        else if (item.Joystick.IndexOf("Pov ") != -1)
                        {
                            joyText = item.Joystick.Replace("Pov ", "");
                            mp.SrcType = MappingItem.Types.JoystickBtn;
                            // POV directions are addressed as button numbers: the base is eight
                            // below the device's button count, and the direction's POV value is
                            // added to it. With 20 buttons, for example, a direction reads button
                            // 12 plus that value. Text that matches no direction leaves Source
                            // unset.
                            if (joyText == "Up") mp.Source = (EmbJoystick.POV)((joysticks[i].GetNumOfButtons() - 8) + (int)EmbJoystick.POV.Up);
                            else if (joyText == "Down") mp.Source = (EmbJoystick.POV)((joysticks[i].GetNumOfButtons() - 8) + (int)EmbJoystick.POV.Down);
                            else if (joyText == "Left") mp.Source = (EmbJoystick.POV)((joysticks[i].GetNumOfButtons() - 8) + (int)EmbJoystick.POV.Left);
                            else if (joyText == "Right") mp.Source = (EmbJoystick.POV)((joysticks[i].GetNumOfButtons() - 8) + (int)EmbJoystick.POV.Right);
                            else if (joyText == "UpLeft") mp.Source = (EmbJoystick.POV)((joysticks[i].GetNumOfButtons() - 8) + (int)EmbJoystick.POV.Up_Left);
                            else if (joyText == "UpRight") mp.Source = (EmbJoystick.POV)((joysticks[i].GetNumOfButtons() - 8) + (int)EmbJoystick.POV.Up_Right);
                            else if (joyText == "DownLeft") mp.Source = (EmbJoystick.POV)((joysticks[i].GetNumOfButtons() - 8) + (int)EmbJoystick.POV.Down_Left);
                            else if (joyText == "DownRight") mp.Source = (EmbJoystick.POV)((joysticks[i].GetNumOfButtons() - 8) + (int)EmbJoystick.POV.Down_Right);
                        }
                        else if (item.Joystick.IndexOf("Axis ") != -1)
                        {
                            // A name that contains '[' skips the property lookup, so the row is
                            // still added, with its source kind set but no Source.
                            joyText = item.Joystick.Replace("Axis ", "");
                            mp.SrcType = MappingItem.Types.JoystickAxis;
                            if (joyText.IndexOf("[") == -1)
                            {
                                // The source is a property of the device state object, read by
                                // reflection on every output pass. A name with no matching
                                // property gives null here, and the row is left out.
                                PropertyInfo propInfo = joysticks[i]._InputDeviceState.GetType().GetProperty(joyText);
                                if (propInfo == null) continue; //No such axis on the device state.
                                string xText = item.XboxGamepad;
                                // Only trigger and stick destinations get the property as Source;
                                // any other target leaves Source unset. These are the two axis
                                // cases that SetOutputPerDevice handles.
                                if (xText.IndexOf("Trigger ") != -1)
                                {
                                    mp.Source = propInfo;
                                }
                                else if (xText.IndexOf("Stick ") != -1)
                                {
                                    mp.Source = propInfo;
                                }
                                // Deadzone bounds are looked up by the property's name, so an axis
                                // property named X reads the keys 'X_From' and 'X_To'.
                                GetDeadzoneByAxisName(propInfo.Name, mp, i, joysticks);
                            }
                        }
                        else if (item.Joystick.IndexOf("Pedal ") != -1)
                        {
                            joyText = item.Joystick.Replace("Pedal ", "");
                            // Pedal rows use the same property lookup as axes but accept more
                            // destination kinds: triggers, sticks, bumpers, d-pad and buttons.
                            mp.SrcType = MappingItem.Types.JoystickPedal;
                            if (joyText.IndexOf("[") == -1)
                            {
                                PropertyInfo propInfo = joysticks[i]._InputDeviceState.GetType().GetProperty(joyText);
                                if (propInfo == null) continue; //No such axis on the device state.
                                string xText = item.XboxGamepad;
                                if (xText.IndexOf("Trigger ") != -1 || xText.IndexOf("Stick ") != -1 ||
                                    xText.IndexOf("Bumper ") != -1 || xText.IndexOf("Dpad ") != -1 || xText.IndexOf("Button ") != -1)
                                {
                                    mp.Source = propInfo;
                                }
                                GetDeadzoneByAxisName(propInfo.Name, mp, i, joysticks);
                            }
                        }
                        // Every row that reaches this point is added, even when its source or
                        // destination text matched none of the prefixes.
                        SetDest(item, mp);
                        joysticks[i].MappingList.Add(mp);
                    }
                }
            }
            catch (Exception ex) { Utils.Error_log(ex); }
        }

        /// <summary>
        /// Parses the XboxGamepad text into DestType and Target; Target is the text after the
        /// prefix, so 'Trigger Left Inverted' gives XboxTrigger and 'Left Inverted'. The first
        /// matching prefix wins. 'Sensitivity Mode' must match exactly and gives an empty Target.
        /// Text that matches none leaves both fields unchanged.
        /// </summary>
        private static void SetDest(GridItem gridItem, MappingItem item)
        {
            if (gridItem.XboxGamepad.IndexOf("Button ") != -1)
            {
                string xboxText = gridItem.XboxGamepad.Replace("Button ", "");
                item.DestType = MappingItem.Types.XboxButton; item.Target = xboxText;
            }
            else if (gridItem.XboxGamepad.IndexOf("Bumper ") != -1)
            {
                string xboxText = gridItem.XboxGamepad.Replace("Bumper ", "");
                item.DestType = MappingItem.Types.XboxBumper; item.Target = xboxText;
            }
            else if (gridItem.XboxGamepad.IndexOf("Dpad ") != -1)
            {
                string xboxText = gridItem.XboxGamepad.Replace("Dpad ", "");
                item.DestType = MappingItem.Types.XboxDpad; item.Target = xboxText;
            }
            else if (gridItem.XboxGamepad.IndexOf("StickBtn ") != -1)
            {
                string xboxText = gridItem.XboxGamepad.Replace("StickBtn ", "");
                item.DestType = MappingItem.Types.XboxStickBtn; item.Target = xboxText;
            }
            else if (gridItem.XboxGamepad.IndexOf("Trigger ") != -1)
            {
                string xboxText = gridItem.XboxGamepad.Replace("Trigger ", "");
                item.DestType = MappingItem.Types.XboxTrigger; item.Target = xboxText;
            }
            else if (gridItem.XboxGamepad.IndexOf("Stick ") != -1)
            {
                string xboxText = gridItem.XboxGamepad.Replace("Stick ", "");
                item.DestType = MappingItem.Types.XboxStick; item.Target = xboxText;
            }
            else if (gridItem.XboxGamepad == "Sensitivity Mode")
            {
                item.DestType = MappingItem.Types.SensitivitySwitch; item.Target = "";
            }
        }

        /// <summary>
        /// Applies the 'on' value of a digital mapping to the slot given by the joystick's Index
        /// and marks the item pressed. Buttons, bumpers and d-pad strip ' Inverted' because the
        /// caller has already decided whether the control counts as pressed. Triggers and sticks
        /// jump to a fixed extreme. A DestType not listed does nothing.
        /// </summary>
        private static void OnJoystickCtrlPressed(MappingItem item, EmbJoystick joystick)
        {
            if (item.DestType == MappingItem.Types.XboxButton)
            {
                SetXboxButtonState(item.Target.ToString().Replace(" Inverted", ""), true, joystick.Index);
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxBumper)
            {
                SetXboxBumperState(item.Target.ToString().Replace(" Inverted", ""), true, joystick.Index);
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxDpad)
            {
                SetXboxDpadState(item.Target.ToString().Replace(" Inverted", ""), true, joystick.Index);
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxStickBtn)
            {
                SetXboxStickBtnState(item.Target.ToString(), true, joystick.Index);
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxTrigger)
            {
                // On press, 'Left' sets the trigger to full 255 and 'Left Inverted' sets it to 0;
                // release reverses these.
                if (item.Target.ToString() == "Left") inputControls[joystick.Index].left_trigger = 255;
                else if (item.Target.ToString() == "Right") inputControls[joystick.Index].right_trigger = 255;
                else if (item.Target.ToString() == "Left Inverted") inputControls[joystick.Index].left_trigger = 0;
                else if (item.Target.ToString() == "Right Inverted") inputControls[joystick.Index].right_trigger = 0;
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.XboxStick)
            {
                // On press, a stick target writes an end of the short range: '[+]' gives -0x8000
                // (-32768) and '[-]' gives 0x7fff (32767), as written. Release puts the axis back
                // to 0.
                if (item.Target.ToString() == "Left X [+]") inputControls[joystick.Index].ThumbLX = -0x8000;
                else if (item.Target.ToString() == "Left X [-]") inputControls[joystick.Index].ThumbLX = 0x7fff;
                else if (item.Target.ToString() == "Left Y [+]") inputControls[joystick.Index].ThumbLY = -0x8000;
                else if (item.Target.ToString() == "Left Y [-]") inputControls[joystick.Index].ThumbLY = 0x7fff;
                else if (item.Target.ToString() == "Right X [+]") inputControls[joystick.Index].ThumbRX = -0x8000;
                else if (item.Target.ToString() == "Right X [-]") inputControls[joystick.Index].ThumbRX = 0x7fff;
                else if (item.Target.ToString() == "Right Y [+]") inputControls[joystick.Index].ThumbRY = -0x8000;
                else if (item.Target.ToString() == "Right Y [-]") inputControls[joystick.Index].ThumbRY = 0x7fff;
                item.Pressed = true;
            }
            else if (item.DestType == MappingItem.Types.SensitivitySwitch)
            {
                // The Pressed flag makes the switch fire only on the first pass while a control is
                // held, not on every pass while it stays down.
                if (!item.Pressed) ChangeSensitivity(item, joystick);
                item.Pressed = true;
            }
        }

        /// <summary>
        /// Undoes a press for the slot given by the joystick's Index, but only when the item is
        /// marked pressed. A control that was never pressed therefore leaves the slot untouched on
        /// every idle pass.
        /// </summary>
        private static void OnJoystickCtrlReleased(MappingItem item, EmbJoystick joystick)
        {
            if (item.Pressed)
            {
                if (item.DestType == MappingItem.Types.XboxButton)
                {
                    SetXboxButtonState(item.Target.ToString().Replace(" Inverted", ""), false, joystick.Index);
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxBumper)
                {
                    SetXboxBumperState(item.Target.ToString().Replace(" Inverted", ""), false, joystick.Index);
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxDpad)
                {
                    SetXboxDpadState(item.Target.ToString().Replace(" Inverted", ""), false, joystick.Index);
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxStickBtn)
                {
                    SetXboxStickBtnState(item.Target.ToString(), false, joystick.Index);
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxTrigger)
                {
                    if (item.Target.ToString() == "Left") inputControls[joystick.Index].left_trigger = 0;
                    else if (item.Target.ToString() == "Right") inputControls[joystick.Index].right_trigger = 0;
                    else if (item.Target.ToString() == "Left Inverted") inputControls[joystick.Index].left_trigger = 255;
                    else if (item.Target.ToString() == "Right Inverted") inputControls[joystick.Index].right_trigger = 255;
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.XboxStick)
                {
                    // Both directions of an axis reset to 0, the stick centre.
                    if (item.Target.ToString() == "Left X [+]") inputControls[joystick.Index].ThumbLX = 0x0;
                    else if (item.Target.ToString() == "Left X [-]") inputControls[joystick.Index].ThumbLX = 0x0;
                    else if (item.Target.ToString() == "Left Y [+]") inputControls[joystick.Index].ThumbLY = 0x0;
                    else if (item.Target.ToString() == "Left Y [-]") inputControls[joystick.Index].ThumbLY = 0x0;
                    else if (item.Target.ToString() == "Right X [+]") inputControls[joystick.Index].ThumbRX = 0x0;
                    else if (item.Target.ToString() == "Right X [-]") inputControls[joystick.Index].ThumbRX = 0x0;
                    else if (item.Target.ToString() == "Right Y [+]") inputControls[joystick.Index].ThumbRY = 0x0;
                    else if (item.Target.ToString() == "Right Y [-]") inputControls[joystick.Index].ThumbRY = 0x0;
                    item.Pressed = false;
                }
                else if (item.DestType == MappingItem.Types.SensitivitySwitch)
                {
                    // In Hold behaviour, letting go flips the level back, so level Two lasts only
                    // while the control is held. In other behaviours, release only clears Pressed.
                    if (joystick.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchBehavior == DeviceConfigData.SENS_SW_BEHABIOR.Hold) ChangeSensitivity(item, joystick);
                    item.Pressed = false;
                }
            }
        }

        /// <summary>
        /// Flips the level between One and Two. In Toggle behaviour the mapping's Action text is
        /// spoken as well.
        /// </summary>
        private static void ChangeSensitivity(MappingItem item, EmbJoystick joystick)
        {
            CommonClass.wojlog("ChangeSensitivity");
            DeviceConfigData di = joystick.MelrarenDeviceInfo.ConfigInfo;
            di.SelectedSensitivity = joystick.MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity == DeviceConfigData.SEL_SENS.One ? DeviceConfigData.SEL_SENS.Two : DeviceConfigData.SEL_SENS.One;
            if (joystick.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchBehavior == DeviceConfigData.SENS_SW_BEHABIOR.Toggle && item.Action.Length > 0)
            {
                // Action must hold exactly two comma-separated texts, for example 'Fine,Coarse'.
                // The part spoken is the one whose index equals the numeric value of the new
                // level. Any other number of parts speaks nothing.
                string[] actionStates = item.Action.Split(',');
                if (actionStates.Length == 2)
                {
                    Utils.SpeakText(actionStates[(int)joystick.MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity]);
                }
            }
        }

        /// <summary>
        /// Sets one face or system button flag in the slot. Names other than the seven listed are
        /// ignored.
        /// </summary>
        private static void SetXboxButtonState(string btn, bool state, int jstIndex)
        {
            if (btn == "A")
            {
                inputControls[jstIndex].btn_A = state;
            }
            else if (btn == "B")
            {
                inputControls[jstIndex].btn_B = state;
            }
            else if (btn == "X")
            {
                inputControls[jstIndex].btn_X = state;
            }
            else if (btn == "Y")
            {
                inputControls[jstIndex].btn_Y = state;
            }
            else if (btn == "Guide")
            {
                inputControls[jstIndex].btn_Guide = state;
            }
            else if (btn == "Start")
            {
                inputControls[jstIndex].btn_start = state;
            }
            else if (btn == "Back")
            {
                inputControls[jstIndex].btn_back = state;
            }
        }

        /// <summary>
        /// 'Left' and 'Right' drive the shoulder flags; any other text is ignored.
        /// </summary>
        private static void SetXboxBumperState(string bumper, bool state, int jstIndex)
        {
            if (bumper == "Left")
            {
                inputControls[jstIndex].btn_left_shoulder = state;
            }
            else if (bumper == "Right")
            {
                inputControls[jstIndex].btn_right_shoulder = state;
            }
        }

        /// <summary>
        /// Drives the thumbstick-click flags for 'Left' or 'Right'; any other text is ignored.
        /// </summary>
        private static void SetXboxStickBtnState(string btn, bool state, int jstIndex)
        {
            if (btn == "Left")
            {
                inputControls[jstIndex].btn_left_thumb = state;
            }
            else if (btn == "Right")
            {
                inputControls[jstIndex].btn_right_thumb = state;
            }
        }

        /// <summary>
        /// Diagonal names set or clear two flags at once, so 'UpLeft' writes both dpad_UP and
        /// dpad_LEFT with the same state.
        /// </summary>
        private static void SetXboxDpadState(string dpad, bool state, int jstIndex)
        {
            if (dpad == "Left")
            {
                inputControls[jstIndex].dpad_LEFT = state;
            }
            else if (dpad == "Right")
            {
                inputControls[jstIndex].dpad_RIGHT = state;
            }
            else if (dpad == "Up")
            {
                inputControls[jstIndex].dpad_UP = state;
            }
            else if (dpad == "Down")
            {
                inputControls[jstIndex].dpad_DOWN = state;
            }
            else if (dpad == "UpLeft")
            {
                inputControls[jstIndex].dpad_UP = state;
                inputControls[jstIndex].dpad_LEFT = state;
            }
            else if (dpad == "UpRight")
            {
                inputControls[jstIndex].dpad_UP = state;
                inputControls[jstIndex].dpad_RIGHT = state;
            }
            else if (dpad == "DownLeft")
            {
                inputControls[jstIndex].dpad_DOWN = state;
                inputControls[jstIndex].dpad_LEFT = state;
            }
            else if (dpad == "DownRight")
            {
                inputControls[jstIndex].dpad_DOWN = state;
                inputControls[jstIndex].dpad_RIGHT = state;
            }
        }

        /// <summary>
        /// Copies an axis's configured dead band into the mapping item; the keys are formed by
        /// appending '_From' and '_To' to the name. When a key is missing, the bound takes whatever
        /// TryGetValue writes on failure, which is 0 for a Dictionary.
        /// </summary>
        private static void GetDeadzoneByAxisName(string name, MappingItem item, int jstIndex, EmbJoystick[] joysticks)
        {
            int defVal;
            joysticks[jstIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones.TryGetValue(name + "_From", out defVal);
            item.DeadzoneFrom = defVal;
            joysticks[jstIndex].MelrarenDeviceInfo.ConfigInfo.Deadzones.TryGetValue(name + "_To", out defVal);
            item.DeadzoneTo = defVal;
        }

        /// <summary>
        /// Sets both bounds of every axis in directInputAxes to short.MaxValue (32767) for each
        /// connected joystick. For sticks, the band test 'above 32767 and below 32767' then never
        /// holds, so no dead band applies. The new bounds reach the mapping items only when
        /// ReadMapping runs again.
        /// </summary>
        public static void ResetDeadzones(EmbJoystick[] joysticks)
        {
            if (joysticks == null) return;
            for (int i = 0; i < joysticks.Length; i++)
            {
                foreach (string axisName in DeviceConfigData.directInputAxes)
                {
                    if (joysticks[i].MelrarenDeviceInfo == null) continue; //JST is not connected.
                    joysticks[i].MelrarenDeviceInfo.ConfigInfo.Deadzones[axisName + "_From"] = short.MaxValue;
                    joysticks[i].MelrarenDeviceInfo.ConfigInfo.Deadzones[axisName + "_To"] = short.MaxValue;
                }
            }
        }

        public static void ResetDS4Settings(EmbJoystick[] joysticks)
        {
            if (joysticks == null) return;
            for (int i = 0; i < joysticks.Length; i++)
            {
                if (joysticks[i].MelrarenDeviceInfo == null) continue; //JST is not connected.
            }
        }

        /// <summary>
        /// Returns every connected joystick to level One and sets all twelve stick and trigger
        /// sensitivities to 100. The output code divides these by 100, so each becomes a factor of
        /// 1.0.
        /// </summary>
        public static void ResetSoftener(EmbJoystick[] joysticks)
        {
            if (joysticks == null) return;
            foreach (EmbJoystick joystick in joysticks)
            {
                if (joystick.MelrarenDeviceInfo == null) continue; //JST is not connected.
                joystick.MelrarenDeviceInfo.ConfigInfo.SelectedSensitivity = DeviceConfigData.SEL_SENS.One;
                joystick.MelrarenDeviceInfo.ConfigInfo.Left_X1_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Left_Y1_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Left_X2_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Right_X1_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Right_Y1_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Right_X2_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Right_Y2_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Left_T1_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Left_T2_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Right_T1_Sensitivity = 100;
                joystick.MelrarenDeviceInfo.ConfigInfo.Right_T2_Sensitivity = 100;
            }
        }
        #endregion

        #region Set Output
        /// <summary>
        /// Reads the current state of joystick jstIndex through its mappings and writes the result
        /// into output slot outIndex. Digital targets go through the press/release handlers with
        /// joysticks[outIndex]. Button sources act as on/off, while pedal and axis sources are read
        /// by reflection from _InputDeviceState and then scaled. A null array, an index past the
        /// end, a null entry or a ConfigIndex of -1 returns without changes. An exception is logged
        /// and skips the rest of the mappings for that pass.
        /// </summary>
        public static void SetOutputPerDevice(EmbJoystick[] joysticks, int jstIndex, int outIndex)
        {
            try
            {
                if (joysticks == null || jstIndex >= joysticks.Length || joysticks[jstIndex] == null) return;
                if (joysticks[jstIndex].ConfigIndex == -1) return;
                // Sensitivity and switch settings come from the source device, not from the output
                // one.
                DeviceConfigData deviceConfig = joysticks[jstIndex].MelrarenDeviceInfo.ConfigInfo;
                int buttonCount = 0;
                foreach (MappingItem item in joysticks[jstIndex].MappingList)
                {
                    if (item == null) continue;
                    if (item.SrcType == MappingItem.Types.JoystickBtn)
                    {
                        // A state above 0 counts as pressed. Anything else releases, which only
                        // has an effect if the item was pressed.
                        if (joysticks[jstIndex].GetBtnState(item.Source) > 0)
                        {
                            OnJoystickCtrlPressed(item, joysticks[outIndex]);
                            buttonCount++;
                        }
                        else
                        {
                            OnJoystickCtrlReleased(item, joysticks[outIndex]);
                        }
                    }
                    else if (item.SrcType == MappingItem.Types.JoystickPedal)
                    {
                        if (item.DestType == MappingItem.Types.XboxTrigger)
                        {
                            // sens stays 1.0 when SensitivitySwitchTrigger names the other side.
                            // Otherwise it becomes the selected level's percentage divided by 100,
                            // so 80 gives 0.8.
                            double sens = 1;
                            byte leftSens = 100;
                            byte rightSens = 100;
                            if (deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                            {
                                leftSens = deviceConfig.Left_T2_Sensitivity;
                                rightSens = deviceConfig.Right_T2_Sensitivity;
                            }
                            else
                            {
                                leftSens = deviceConfig.Left_T1_Sensitivity;
                                rightSens = deviceConfig.Right_T1_Sensitivity;
                            }
                            // The unboxing cast needs the reflected property to return an int. The
                            // value comes from the source device's current state.
                            int propVal = (int)((PropertyInfo)item.Source).GetValue(joysticks[jstIndex]._InputDeviceState, null);
                            string targetName = item.Target.ToString();
                            if (targetName == "Left")
                            {
                                // Pedal to 'Left': values above DeadzoneFrom count as released
                                // (they are forced to 32767, which gives 0). Below it, the value
                                // is reversed and divided by 128.4: at sens 1, 0 gives 32767 /
                                // 128.4 = 255.2, cut to 255, and 16384 gives 16383 / 128.4 = 127.
                                if (propVal > item.DeadzoneFrom) propVal = short.MaxValue;
                                if (deviceConfig.SensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Right) sens = leftSens / 100.0;
                                inputControls[outIndex].left_trigger = (byte)LimitTriggerSetValue((int)((short.MaxValue - propVal) * sens / 128.4));
                            }
                            else if (targetName == "Left Inverted")
                            {
                                // 'Left Inverted' uses the upper half instead. Below DeadzoneTo
                                // the value becomes 32768 and gives 0, and 65535 gives (65535 -
                                // 32768) / 128.4 = 255.2, cut to 255.
                                if (propVal < item.DeadzoneTo) propVal = short.MaxValue + 1;
                                if (deviceConfig.SensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Right) sens = leftSens / 100.0;
                                inputControls[outIndex].left_trigger = (byte)LimitTriggerSetValue((int)((propVal - (short.MaxValue + 1)) * sens / 128.4));
                            }
                            else if (targetName == "Right")
                            {
                                if (propVal > item.DeadzoneFrom) propVal = short.MaxValue;
                                // The right trigger mirrors the left, with sens applied unless the
                                // trigger switch names the left side.
                                if (deviceConfig.SensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Left) sens = rightSens / 100.0;
                                inputControls[outIndex].right_trigger = (byte)LimitTriggerSetValue((int)((short.MaxValue - propVal) * sens / 128.4));
                            }
                            else if (targetName == "Right Inverted")
                            {
                                if (propVal < item.DeadzoneTo) propVal = short.MaxValue + 1;
                                if (deviceConfig.SensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Left) sens = rightSens / 100.0;
                                inputControls[outIndex].right_trigger = (byte)LimitTriggerSetValue((int)((propVal - (short.MaxValue + 1)) * sens / 128.4));
                            }
                        }
                        else if (item.DestType == MappingItem.Types.XboxBumper)
                        {
                            int propVal = (int)((PropertyInfo)item.Source).GetValue(joysticks[jstIndex]._InputDeviceState, null);
                            // Inside the band with the item not yet pressed, there is nothing to
                            // do. Once the item is pressed the code goes on, so a value that moves
                            // back inside the band releases the bumper.
                            if (propVal > item.DeadzoneFrom && propVal < item.DeadzoneTo && (!item.Pressed)) continue;
                            string targetName = item.Target.ToString();
                            if (targetName == "Left")
                            {
                                // Plain targets press at or below DeadzoneFrom, and inverted
                                // targets press at or above DeadzoneTo. The handler strips '
                                // Inverted' from Target to find which bumper to set.
                                if (propVal <= item.DeadzoneFrom) OnJoystickCtrlPressed(item, joysticks[outIndex]);
                                else OnJoystickCtrlReleased(item, joysticks[outIndex]);
                            }
                            else if (targetName == "Left Inverted")
                            {
                                if (propVal >= item.DeadzoneTo) OnJoystickCtrlPressed(item, joysticks[outIndex]);
                                else OnJoystickCtrlReleased(item, joysticks[outIndex]);
                            }
                            else if (targetName == "Right")
                            {
                                if (propVal <= item.DeadzoneFrom) OnJoystickCtrlPressed(item, joysticks[outIndex]);
                                else OnJoystickCtrlReleased(item, joysticks[outIndex]);
                            }
                            else if (targetName == "Right Inverted")
                            {
                                if (propVal >= item.DeadzoneTo) OnJoystickCtrlPressed(item, joysticks[outIndex]);
                                else OnJoystickCtrlReleased(item, joysticks[outIndex]);
                            }
                        }
                        else if (item.DestType == MappingItem.Types.XboxButton || item.DestType == MappingItem.Types.XboxDpad)
                        {
                            int propVal = (int)((PropertyInfo)item.Source).GetValue(joysticks[jstIndex]._InputDeviceState, null);
                            // Buttons and d-pad use the same thresholds; whether the target text
                            // contains ' Inverted' decides which threshold applies.
                            if (item.Target.ToString().IndexOf(" Inverted") == -1)
                            {
                                if (propVal <= item.DeadzoneFrom) OnJoystickCtrlPressed(item, joysticks[outIndex]);
                                else OnJoystickCtrlReleased(item, joysticks[outIndex]);
                            }
                            else
                            {
                                if (propVal >= item.DeadzoneTo) OnJoystickCtrlPressed(item, joysticks[outIndex]);
                                else OnJoystickCtrlReleased(item, joysticks[outIndex]);
                            }
                        }
                    }
                    else if (item.SrcType == MappingItem.Types.JoystickAxis)
                    {
                        if (item.DestType == MappingItem.Types.XboxTrigger)
                        {
                            // Axis to trigger works on the full 0 to 65535 range. Integer division
                            // by 257 brings the value to 0..255, then sens is applied and the
                            // result is rounded and clamped.
                            int propVal = (int)((PropertyInfo)item.Source).GetValue(joysticks[jstIndex]._InputDeviceState, null);
                            double sens = 1;
                            byte leftSens = 100;
                            byte rightSens = 100;
                            if (deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.Two)
                            {
                                leftSens = deviceConfig.Left_T2_Sensitivity;
                                rightSens = deviceConfig.Right_T2_Sensitivity;
                            }
                            else
                            {
                                leftSens = deviceConfig.Left_T1_Sensitivity;
                                rightSens = deviceConfig.Right_T1_Sensitivity;
                            }
                            string targetName = item.Target.ToString();
                            if (targetName == "Left")
                            {
                                // 'Left' reverses the axis: values above DeadzoneFrom become 65535
                                // and give 0. At sens 1, 0 gives 255 and 12850 gives 255 - 50 =
                                // 205; at sens 0.8, 0 gives 204.
                                if (propVal > item.DeadzoneFrom) propVal = ushort.MaxValue;
                                if (deviceConfig.SensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Right) sens = leftSens / 100.0;
                                int setVal = (int)Math.Round((((byte.MaxValue - (propVal / 257))) * sens));
                                inputControls[outIndex].left_trigger = (byte)LimitTriggerSetValue(setVal);
                            }
                            else if (targetName == "Right")
                            {
                                // The right trigger repeats this reversal, with sens applied
                                // unless the trigger switch names the left side.
                                if (propVal > item.DeadzoneFrom) propVal = ushort.MaxValue;
                                if (deviceConfig.SensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Left) sens = rightSens / 100.0;
                                int setVal = (int)Math.Round((((byte.MaxValue - (propVal / 257))) * sens));
                                inputControls[outIndex].right_trigger = (byte)LimitTriggerSetValue(setVal);
                            }
                            else if (targetName == "Left Inverted")
                            {
                                // 'Left Inverted' keeps the axis direction. Values below
                                // DeadzoneTo become 0, and 65535 / 257 = 255 gives full trigger at
                                // sens 1.
                                if (propVal < item.DeadzoneTo) propVal = ushort.MinValue;
                                if (deviceConfig.SensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Right) sens = leftSens / 100.0;
                                int setVal = (int)Math.Round(((propVal / 257)) * sens);
                                inputControls[outIndex].left_trigger = (byte)LimitTriggerSetValue(setVal);
                            }
                            else if (targetName == "Right Inverted")
                            {
                                if (propVal < item.DeadzoneTo) propVal = ushort.MinValue;
                                if (deviceConfig.SensitivitySwitchTrigger != DeviceConfigData.SENS_SW_MODE.Left) sens = rightSens / 100.0;
                                int setVal = (int)Math.Round(((propVal / 257)) * sens);
                                inputControls[outIndex].right_trigger = (byte)LimitTriggerSetValue(setVal);
                            }
                        }
                        else if (item.DestType == MappingItem.Types.XboxStick)
                        {
                            // Stick targets map the 0 to 65535 axis onto the signed short range
                            // around a centre of 32768. A value strictly between DeadzoneFrom and
                            // DeadzoneTo snaps to the centre, so the output is 0.
                            int propVal = (int)((PropertyInfo)item.Source).GetValue(joysticks[jstIndex]._InputDeviceState, null);
                            string targetName = item.Target.ToString();
                            double sens = 1;
                            int setVal = 0;
                            if (targetName == "Left X")
                            {
                                if (propVal > item.DeadzoneFrom && propVal < item.DeadzoneTo) propVal = short.MaxValue + 1;
                                // Level-one sensitivity is used when SensitivitySwitchType is
                                // Skip, when the switch is assigned to the other stick, or when
                                // level One is selected. Level two applies only when none of these
                                // hold.
                                if (deviceConfig.SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || deviceConfig.SensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Right ||
                                    deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.One) sens = deviceConfig.Left_X1_Sensitivity / 100.0;
                                else sens = deviceConfig.Left_X2_Sensitivity / 100.0;
                                // A plain direction subtracts 32768: 0 gives -32768 and 65535
                                // gives 32767. At sens 1.2, 60000 gives 27232 * 1.2 = 32678.4,
                                // rounded to 32678. Larger products are clamped by LimitSetValue,
                                // so 65535 at 1.2 gives 39320, which becomes 32767.
                                setVal = (int)Math.Round(((propVal - (short.MaxValue + 1))) * sens);
                                inputControls[outIndex].ThumbLX = (Int16)LimitSetValue(setVal);
                            }
                            else if (targetName == "Left X Inverted")
                            {
                                // Inverted targets centre at 32767 and subtract the value from it,
                                // so 0 gives 32767 and 65535 gives -32768 before sensitivity.
                                if (propVal > item.DeadzoneFrom && propVal < item.DeadzoneTo) propVal = short.MaxValue;
                                if (deviceConfig.SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || deviceConfig.SensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Right ||
                                    deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.One) sens = deviceConfig.Left_X1_Sensitivity / 100.0;
                                else sens = deviceConfig.Left_X2_Sensitivity / 100.0;
                                setVal = (int)Math.Round(((short.MaxValue - propVal)) * sens);
                                inputControls[outIndex].ThumbLX = (Int16)LimitSetValue(setVal);
                            }
                            else if (targetName == "Left Y")
                            {
                                if (propVal > item.DeadzoneFrom && propVal < item.DeadzoneTo) propVal = short.MaxValue + 1;
                                if (deviceConfig.SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || deviceConfig.SensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Right ||
                                    deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.One) sens = deviceConfig.Left_Y1_Sensitivity / 100.0;
                                else sens = deviceConfig.Left_Y2_Sensitivity / 100.0;
                                setVal = (int)Math.Round(((propVal - (short.MaxValue + 1))) * sens);
                                inputControls[outIndex].ThumbLY = (Int16)LimitSetValue(setVal);
                            }
                            else if (targetName == "Left Y Inverted")
                            {
                                if (propVal > item.DeadzoneFrom && propVal < item.DeadzoneTo) propVal = short.MaxValue;
                                if (deviceConfig.SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || deviceConfig.SensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Right ||
                                    deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.One) sens = deviceConfig.Left_Y1_Sensitivity / 100.0;
                                else sens = deviceConfig.Left_Y2_Sensitivity / 100.0;
                                setVal = (int)Math.Round(((short.MaxValue - propVal)) * sens);
                                inputControls[outIndex].ThumbLY = (Int16)LimitSetValue(setVal);
                            }
                            else if (targetName == "Right X")
                            {
                                if (propVal > item.DeadzoneFrom && propVal < item.DeadzoneTo) propVal = short.MaxValue + 1;
                                // Right-stick targets use the right-hand sensitivities and fall
                                // back to level one when the stick switch names the left stick.
                                if (deviceConfig.SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || deviceConfig.SensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Left ||
                                    deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.One) sens = deviceConfig.Right_X1_Sensitivity / 100.0;
                                else sens = deviceConfig.Right_X2_Sensitivity / 100.0;
                                setVal = (int)Math.Round(((propVal - (short.MaxValue + 1))) * sens);
                                inputControls[outIndex].ThumbRX = (Int16)LimitSetValue(setVal);
                            }
                            else if (targetName == "Right X Inverted")
                            {
                                if (propVal > item.DeadzoneFrom && propVal < item.DeadzoneTo) propVal = short.MaxValue;
                                if (deviceConfig.SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || deviceConfig.SensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Left ||
                                    deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.One) sens = deviceConfig.Right_X1_Sensitivity / 100.0;
                                else sens = deviceConfig.Right_X2_Sensitivity / 100.0;
                                setVal = (int)Math.Round(((short.MaxValue - propVal)) * sens);
                                inputControls[outIndex].ThumbRX = (Int16)LimitSetValue(setVal);
                            }
                            else if (targetName == "Right Y")
                            {
                                if (propVal > item.DeadzoneFrom && propVal < item.DeadzoneTo) propVal = short.MaxValue + 1;
                                if (deviceConfig.SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || deviceConfig.SensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Left ||
                                    deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.One) sens = deviceConfig.Right_Y1_Sensitivity / 100.0;
                                else sens = deviceConfig.Right_Y2_Sensitivity / 100.0;
                                setVal = (int)Math.Round(((propVal - (short.MaxValue + 1))) * sens);
                                inputControls[outIndex].ThumbRY = (Int16)LimitSetValue(setVal);
                            }
                            else if (targetName == "Right Y Inverted")
                            {
                                if (propVal > item.DeadzoneFrom && propVal < item.DeadzoneTo) propVal = short.MaxValue;
                                if (deviceConfig.SensitivitySwitchType == DeviceConfigData.SENS_SW_TYPE.Skip || deviceConfig.SensitivitySwitchStick == DeviceConfigData.SENS_SW_MODE.Left ||
                                    deviceConfig.SelectedSensitivity == DeviceConfigData.SEL_SENS.One) sens = deviceConfig.Right_Y1_Sensitivity / 100.0;
                                else sens = deviceConfig.Right_Y2_Sensitivity / 100.0;
                                setVal = (int)Math.Round(((short.MaxValue - propVal)) * sens);
                                inputControls[outIndex].ThumbRY = (Int16)LimitSetValue(setVal);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Utils.Error_log(ex); }
        }

        /// <summary>
        /// Clamps a trigger value to 0..255 before the byte cast, so 382 becomes 255 and -5 becomes
        /// 0 instead of wrapping around.
        /// </summary>
        private static int LimitTriggerSetValue(int setVal)
        {
            if (setVal < 0) setVal = 0;
            if (setVal > byte.MaxValue) setVal = byte.MaxValue;
            return setVal;
        }

        /// <summary>
        /// Clamps to -32768..32767 so the Int16 cast cannot wrap around; 39320 becomes 32767.
        /// </summary>
        private static int LimitSetValue(int setVal)
        {
            if (setVal < short.MinValue) setVal = short.MinValue;
            if (setVal > short.MaxValue) setVal = short.MaxValue;
            return setVal;
        }
        #endregion

        #region Update Output
        /// <summary>
        /// Pushes each slot's state to its emulator and passes vibration back to the joystick in
        /// the same position. Joysticks without device info and emulators that are not active are
        /// skipped. A null array returns at once, and an exception is logged and ends the pass.
        /// </summary>
        public static void EmulateXInput(EmbJoystick[] joysticks)
        {
            try
            {
                if (joysticks == null) return;
                // Single-device mode limits the loop to slot 0. Otherwise the number of joysticks
                // sets the count, and slot n pairs with joysticks[n].
                int numOfDevicesToEmulate = (EmulateSingleDevice) ? 1 : joysticks.Length;
                for (int n = 0; n < numOfDevicesToEmulate; n++)
                {
                    if (joysticks[n].MelrarenDeviceInfo == null || emul[n].IsActive == false) continue; //JST is not connected.
                    byte leftVibr = 0;
                    byte rightVibr = 0;
                    bool isVibrChanged = false;
                    // Report runs when the state differs from the last one sent. It also runs on
                    // every pass for a force-feedback device with vibration enabled, so vibration
                    // from the game is still collected while input is idle.
                    if ((joysticks[n].IsForceFeedback() && joysticks[n].MelrarenDeviceInfo.ConfigInfo.VibrationEnabled) || inputControls[n] != prevInputControls[n])
                    {
                        // Report fills the two vibration values and the changed flag through its
                        // ref arguments. When it is not called, they stay at 0 and false.
                        emul[n].Report(inputControls[n], ref leftVibr, ref rightVibr, ref isVibrChanged);
                        prevInputControls[n] = inputControls[n];
                    }
                    if (isVibrChanged)
                    {
                        // Vibration is forwarded only when the emulator reports a change and the
                        // pair differs from the one last sent for this slot.
                        if (prevLeftVibr[n] != leftVibr || prevRightVibr[n] != rightVibr)
                        {
                            prevLeftVibr[n] = leftVibr;
                            prevRightVibr[n] = rightVibr;
                            joysticks[n].VibrationFromGame(leftVibr, rightVibr);
                        }
                    }
                }
            }
            catch (Exception ex) { Utils.Error_log(ex); }
        }
        #endregion
    }
}
