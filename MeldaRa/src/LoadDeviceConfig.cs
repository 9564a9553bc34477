/*
 * Builds one device entry per configured slot from an XML configuration string, reading slots
 * Device_0 up to Device_(numOfDev-1). A slot without a device type name is skipped; for every
 * other slot a MelraRenDeviceInfo is created from its name, type, image and index. Optional
 * settings then override its ConfigInfo: axis deadzones, vibration options, per-axis and
 * per-trigger sensitivities, sensitivity switch modes, and the list of button mappings. A setting
 * whose lookup comes back empty leaves the ConfigInfo value untouched, but a malformed value
 * throws and aborts the whole parse.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;

namespace MeldaRa
{
    /// <summary>
    /// Stateless helper: every lookup goes straight to XMLmanager with the raw XML string, so
    /// nothing is cached between calls.
    /// </summary>
    public static class LoadDeviceConfig
    {
        /// <summary>
        /// Returns the devices in slot order; numOfDev of zero or less gives an empty list. The
        /// parse runs on the same xmlString many times, so its cost grows with the number of
        /// settings per slot.
        /// </summary>
        public static List<MelraRenDeviceInfo> ParseConfig(string xmlString, int numOfDev)
        {
            // Only slots that pass the type check are added, so the list can be shorter than
            // numOfDev.
            List<MelraRenDeviceInfo> devices = new List<MelraRenDeviceInfo>();

            // Slot numbers are contiguous from 0. A Device_5 is never read when numOfDev is 5,
            // because the loop stops at 4.
            for (int i = 0; i < numOfDev; i++)
            {
                //取得装置型号
                string devType = XMLmanager.GetChildElementByName(xmlString, "DeviceTypeName", "Device_" + i);
                // An empty type name marks an unused slot. Nothing for that slot is read, not even
                // its mapping.
                if (devType.Length == 0) continue; //取得装置型号名称

                string devName = XMLmanager.GetChildElementByName(xmlString, "DeviceName", "Device_" + i);        //取得装置名称
                string imageName = XMLmanager.GetChildElementByName(xmlString, "DeviceImage", "Device_" + i);      //取得装置图片名称
                // The slot index i is stored on the device. With numOfDev 3 and Device_1 skipped,
                // the list holds two devices whose stored indices are 0 and 2, so list position
                // and stored index differ.
                MelraRenDeviceInfo melrarenDevice = new MelraRenDeviceInfo(devName, devType, imageName, i);

                //读取摇杆死区偏移数据
                string attrValue;
                // Each axis name in directInputAxesLimits serves twice: as the XPath element name
                // under Deadzones and as the key written into ConfigInfo.Deadzones.
                foreach (string axis in DeviceConfigData.directInputAxesLimits)
                {
                    attrValue = XMLmanager.GetElementByXPath(xmlString,
                        "Configuration/Settings/Devices/Device_" + i + "/Deadzones/" + axis);      //读取摇杆轴的偏移数据
                    // A missing or empty deadzone element keeps whatever value ConfigInfo already
                    // has for that axis.
                    if (attrValue.Length > 0)
                    {
                        // Convert.ToInt32 throws on non-numeric text such as "12.5" and on values
                        // outside the int range.
                        melrarenDevice.ConfigInfo.Deadzones[axis] = Convert.ToInt32(attrValue);
                    }
                }
                //读取震动功能是否启用
                attrValue = XMLmanager.GetChildElementByName(xmlString, "VibrationEnabled", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    // Convert.ToBoolean accepts "True" or "False" in any letter case. Text such as
                    // "1" or "yes" throws FormatException.
                    melrarenDevice.ConfigInfo.VibrationEnabled = Convert.ToBoolean(attrValue);
                }
                //读取震动设置数据
                attrValue = XMLmanager.GetChildElementByName(xmlString, "VibrationConverterPreferences", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.VibrationConverterData = attrValue;
                }
                //读取震动功能 左侧马达增幅
                attrValue = XMLmanager.GetChildElementByName(xmlString, "LeftMotorGain", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    // Convert.ToDecimal parses with the current culture, so whether "1.5" or "1,5"
                    // is accepted depends on the machine's regional settings.
                    melrarenDevice.ConfigInfo.LeftMotorGain = Convert.ToDecimal(attrValue);
                }
                //读取震动功能 右侧马达增幅
                attrValue = XMLmanager.GetChildElementByName(xmlString, "RightMotorGain", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.RightMotorGain = Convert.ToDecimal(attrValue);
                }
                //读取左侧轴X1灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "LeftStick_X1_Sensitivity", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    // Every sensitivity below is a byte, so only whole numbers from 0 to 255 load.
                    // For example, "300" throws OverflowException and "-1" does too.
                    melrarenDevice.ConfigInfo.Left_X1_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取左侧轴Y1灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "LeftStick_Y1_Sensitivity", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Left_Y1_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取左侧轴X2灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "LeftStick_X2_Sensitivity", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Left_X2_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取左侧轴Y2灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "LeftStick_Y2_Sensitivity", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Left_Y2_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取右侧轴X1灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "RightStick_X1_Sensitivity", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Right_X1_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取右侧轴Y1灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "RightStick_Y1_Sensitivity", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Right_Y1_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取右侧轴X2灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "RightStick_X2_Sensitivity", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Right_X2_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取右侧轴Y2灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "RightStick_Y2_Sensitivity", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Right_Y2_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取左侧扳机T1灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "LeftTrigger_Sensitivity1", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Left_T1_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取左侧扳机T2灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "LeftTrigger_Sensitivity2", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Left_T2_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取右侧扳机T1灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "RightTrigger_Sensitivity1", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Right_T1_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取右侧扳机T2灵敏度
                attrValue = XMLmanager.GetChildElementByName(xmlString, "RightTrigger_Sensitivity2", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.Right_T2_Sensitivity = Convert.ToByte(attrValue);
                }
                //读取灵敏度控制的切换模式
                attrValue = XMLmanager.GetChildElementByName(xmlString, "SensitivitySwitchType", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    // Enum.Parse here is case-sensitive, so the text must match a member name
                    // exactly or be a number. An unknown name throws ArgumentException.
                    melrarenDevice.ConfigInfo.SensitivitySwitchType = (DeviceConfigData.SENS_SW_TYPE)Enum.Parse(typeof(DeviceConfigData.SENS_SW_TYPE), attrValue);
                }
                //读取灵敏度控制的作用方式
                attrValue = XMLmanager.GetChildElementByName(xmlString, "SensitivitySwitchBehavior", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.SensitivitySwitchBehavior = (DeviceConfigData.SENS_SW_BEHABIOR)Enum.Parse(typeof(DeviceConfigData.SENS_SW_BEHABIOR), attrValue);
                }
                //读取两侧摇杆灵敏度的作用方式
                attrValue = XMLmanager.GetChildElementByName(xmlString, "SensitivitySwitchStick", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.SensitivitySwitchStick = (DeviceConfigData.SENS_SW_MODE)Enum.Parse(typeof(DeviceConfigData.SENS_SW_MODE), attrValue);
                }
                //读取两侧扳机灵敏度的作用方式
                attrValue = XMLmanager.GetChildElementByName(xmlString, "SensitivitySwitchTrigger", "Device_" + i);
                if (attrValue.Length > 0)
                {
                    melrarenDevice.ConfigInfo.SensitivitySwitchTrigger = (DeviceConfigData.SENS_SW_MODE)Enum.Parse(typeof(DeviceConfigData.SENS_SW_MODE), attrValue);
                }


                //读取按键功能映射
                XmlNodeList childNodes = XMLmanager.GetElementsByXPath(xmlString,
                    "Configuration/Settings/Devices/Device_" + i + "/Mapping");      //取得装置按键映射XmlNodes

                // A slot with no Mapping element keeps an empty or preset GridItems list. When
                // several Mapping elements exist, only the first one is read.
                if (childNodes != null && childNodes.Count > 0)
                {
                    // Each child node of the Mapping element becomes one GridItem, in document
                    // order. Dest and Src are required, while the other three fields are optional.
                    for (int c = 0; c < childNodes[0].ChildNodes.Count; c++)
                    {
                        // A missing Comment, OverlayLine or OverlayRect element becomes an empty
                        // string instead of null.
                        string strComment = "";
                        if (childNodes[0].ChildNodes.Item(c)["Comment"] != null)
                        {
                            strComment = childNodes[0].ChildNodes.Item(c)["Comment"].InnerText;
                        }
                        string strLine = "";
                        if (childNodes[0].ChildNodes.Item(c)["OverlayLine"] != null)
                        {
                            strLine = childNodes[0].ChildNodes.Item(c)["OverlayLine"].InnerText;
                        }
                        string strRect = "";
                        if (childNodes[0].ChildNodes.Item(c)["OverlayRect"] != null)
                        {
                            strRect = childNodes[0].ChildNodes.Item(c)["OverlayRect"].InnerText;
                        }
                        // Dest and Src are read without a null check. A child without either
                        // element makes the indexer return null, and reading InnerText on it
                        // throws NullReferenceException.
                        melrarenDevice.ConfigInfo.GridItems.Add(new GridItem(
                            childNodes[0].ChildNodes.Item(c)["Dest"].InnerText,
                            childNodes[0].ChildNodes.Item(c)["Src"].InnerText,
                            strComment, strLine, strRect
                            ));
                    }
                }
                // The device is added only after every setting has parsed. A failure anywhere in
                // its slot stops the method before this line, so no partial device is returned.
                devices.Add(melrarenDevice);
            }
            // The caller receives a fresh list. Because exceptions are not caught here, the caller
            // must handle bad configuration text.
            return devices;

        }
    }
}
