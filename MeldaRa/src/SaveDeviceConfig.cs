/*
 * Writes the controller settings into an XML document through XMLmanager. It writes a Devices
 * element and, for each joystick that has device info, one Device_N element. Each Device_N holds
 * the device identity, the image file name, the deadzones, the vibration, motor gain and
 * sensitivity settings, and a Mapping list of the grid items. Every WriteStartElement is matched
 * by a WriteEndElement, so the caller must already have the writer open where a Devices element
 * may go.
 */
namespace MeldaRa
{
    public static class SaveDeviceConfig
    {
        /// <summary>
        /// Joysticks whose MelrarenDeviceInfo is null produce no element at all.
        /// </summary>
        public static void SaveConfig(XMLmanager XMLmngr, EmbJoystick[] joysticks)
        {
            XMLmngr.WriteStartElement("", "Devices", "");
            // N is the array index, so skipped joysticks leave gaps. For example, if only entries
            // 0 and 2 have device info, the output is Device_0 and Device_2.
            for (int devIndex = 0; devIndex < joysticks.Length; devIndex++)
            {
                EmbJoystick joy = joysticks[devIndex];
                if (joy.MelrarenDeviceInfo != null)
                {
                    XMLmngr.WriteStartElement(
                            "", "Device_" + devIndex.ToString(), "");
                    // In the type name '&' is replaced by a space, while the device name is passed
                    // through CleanInvalidXmlChars instead.
                    XMLmngr.WriteElement("DeviceTypeName",
                            joy.DeviceTypeName.Replace('&', ' '));
                    XMLmngr.WriteElement("DeviceName",
                            Utils.CleanInvalidXmlChars(joy.DeviceName));
                                
                    // This is the bare file name that the overlay's image picker stores. It is
                    // resolved against the config folder when read.
                    XMLmngr.WriteElement("DeviceImage", 
                            joy.MelrarenDeviceInfo.GetImage());
                    XMLmngr.WriteStartElement("", "Deadzones", "");
                    // Only axes listed in directInputAxesLimits are considered. An axis whose
                    // deadzone equals 32767 gets no element, so Deadzones may be empty.
                    foreach (string axisKey in DeviceConfigData.directInputAxesLimits)
                    {
                        if (joy.MelrarenDeviceInfo.ConfigInfo.Deadzones[axisKey] != 32767)
                        {
                            XMLmngr.WriteElement(axisKey,
                                    joy.MelrarenDeviceInfo.ConfigInfo.Deadzones[axisKey].
                                    ToString());
                        }
                    }
                    // Closes Deadzones.
                    XMLmngr.WriteEndElement();

                    XMLmngr.WriteElement("VibrationEnabled",
                            joy.MelrarenDeviceInfo.ConfigInfo.VibrationEnabled.ToString());
                    // The vibration converter string is written as it is, without the
                    // invalid-character cleaning used for names and comments.
                    XMLmngr.WriteElement("VibrationConverterPreferences",
                            joy.MelrarenDeviceInfo.ConfigInfo.VibrationConverterData);
                            
                    XMLmngr.WriteElement("LeftMotorGain",
                            joy.MelrarenDeviceInfo.ConfigInfo.LeftMotorGain.ToString());
                    XMLmngr.WriteElement("RightMotorGain",
                            joy.MelrarenDeviceInfo.ConfigInfo.RightMotorGain.ToString());

                    // Each stick axis has two sensitivity values, X1/X2 and Y1/Y2, and each
                    // trigger has two as well. The XML names use LeftStick, RightStick and Trigger
                    // where the properties use short forms.
                    XMLmngr.WriteElement("LeftStick_X1_Sensitivity",
                            joy.MelrarenDeviceInfo.ConfigInfo.Left_X1_Sensitivity.
                                    ToString());
                    XMLmngr.WriteElement("LeftStick_Y1_Sensitivity",
                            joy.MelrarenDeviceInfo.ConfigInfo.Left_Y1_Sensitivity.
                                    ToString());
                    XMLmngr.WriteElement("LeftStick_X2_Sensitivity",
                            joy.MelrarenDeviceInfo.ConfigInfo.Left_X2_Sensitivity.
                                    ToString());
                    XMLmngr.WriteElement("LeftStick_Y2_Sensitivity",
                            joy.MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity.
                                    ToString());

                    XMLmngr.WriteElement("RightStick_X1_Sensitivity",
                            joy.MelrarenDeviceInfo.ConfigInfo.Right_X1_Sensitivity.
                                    ToString());
                    XMLmngr.WriteElement("RightStick_Y1_Sensitivity",
                            joy.MelrarenDeviceInfo.ConfigInfo.Right_Y1_Sensitivity.
                                    ToString());
                    XMLmngr.WriteElement("RightStick_X2_Sensitivity",
                            joy.MelrarenDeviceInfo.ConfigInfo.Right_X2_Sensitivity.
                                    ToString());
                    XMLmngr.WriteElement("RightStick_Y2_Sensitivity",
                            joy.MelrarenDeviceInfo.ConfigInfo.Right_Y2_Sensitivity.
                                    ToString());

                    XMLmngr.WriteElement("LeftTrigger_Sensitivity1",
                            joy.MelrarenDeviceInfo.ConfigInfo.Left_T1_Sensitivity.
                                    ToString());
                    XMLmngr.WriteElement("LeftTrigger_Sensitivity2",
                            joy.MelrarenDeviceInfo.ConfigInfo.Left_T2_Sensitivity.
                                    ToString());
                    XMLmngr.WriteElement("RightTrigger_Sensitivity1",
                            joy.MelrarenDeviceInfo.ConfigInfo.Right_T1_Sensitivity.
                                    ToString());
                    XMLmngr.WriteElement("RightTrigger_Sensitivity2",
                            joy.MelrarenDeviceInfo.ConfigInfo.Right_T2_Sensitivity.
                                    ToString());

                    // The four sensitivity-switch settings are written as their ToString text.
                    XMLmngr.WriteElement("SensitivitySwitchType",
                            joy.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchType.
                                    ToString());
                    XMLmngr.WriteElement("SensitivitySwitchBehavior",
                            joy.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchBehavior.
                                    ToString());
                    XMLmngr.WriteElement("SensitivitySwitchStick",
                            joy.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchStick.
                                    ToString());
                    XMLmngr.WriteElement("SensitivitySwitchTrigger",
                            joy.MelrarenDeviceInfo.ConfigInfo.SensitivitySwitchTrigger.
                                    ToString());
                            
                            
                    // Item0 to ItemN-1 follow GridItems order, which is the same order the overlay
                    // uses for its combo boxes. Src and Dest are written raw, while Comment and
                    // both overlay strings are cleaned first.
                    XMLmngr.WriteStartElement("", "Mapping", "");
                    for (int i = 0; i < joy.MelrarenDeviceInfo.ConfigInfo.GridItems.Count; i++)
                    {
                        XMLmngr.WriteStartElement(
                                "", "Item" + i.ToString(), "");
                        XMLmngr.WriteElement("Src",
                                joy.MelrarenDeviceInfo.ConfigInfo.GridItems[i].Joystick);
                                
                        XMLmngr.WriteElement("Dest",
                                joy.MelrarenDeviceInfo.ConfigInfo.GridItems[i].XboxGamepad);
                        XMLmngr.WriteElement("Comment",
                                Utils.CleanInvalidXmlChars(joy.MelrarenDeviceInfo.ConfigInfo.GridItems[i].Comment));
                        XMLmngr.WriteElement("OverlayLine",
                                Utils.CleanInvalidXmlChars(joy.MelrarenDeviceInfo.ConfigInfo.GridItems[i].OverlayLine));
                        XMLmngr.WriteElement("OverlayRect",
                                Utils.CleanInvalidXmlChars(joy.MelrarenDeviceInfo.ConfigInfo.GridItems[i].OverlayRect));
                        XMLmngr.WriteEndElement();
                    }
                    // The first call closes Mapping and the second closes this Device_N.
                    XMLmngr.WriteEndElement();
                    XMLmngr.WriteEndElement();
                }
            }
            // Closes Devices, even when no joystick had device info and the element is empty.
            XMLmngr.WriteEndElement();
       }
    }
}
