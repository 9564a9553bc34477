/*
 * Round-trips the device configuration through a temporary XML file. The constructor plugs two
 * pads into the shared attached list and binds one EmbJoystick to each. Each test sets device info
 * on those joysticks, SaveAsXml writes them with XMLmanager and SaveDeviceConfig, and
 * LoadDeviceConfig.ParseConfig reads the text back. Dispose releases the joysticks before pulling
 * the pads out, so the next test in the serialized collection starts with nothing attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameControllers;
using MeldaRa;
using Xunit;

namespace MeldaRa.Tests
{
    /// <summary>
    /// The configuration file as MainWindow.SaveAsXml writes it and MainWindow.LoadXml reads it.
    /// </summary>
    [Collection("AttachedPads")]
    public class DeviceConfigTests : IDisposable
    {
        private readonly List<AttachedPad> pads = new List<AttachedPad>();
        private readonly EmbJoystick[] joysticks;
        /// <summary>
        /// A fresh name per test instance, since xUnit builds a new instance for each test;
        /// File.Delete in Dispose does not throw when a test never wrote the file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        public DeviceConfigTests()
        {
            // XML 1.0 cannot hold the control character in this name, and the round-trip test
            // expects the name to load back as "Pad One" without it.
            pads.Add(EmbJoystickTests.NewPad("Pad\u0001 One", "028E045E-0000-0000-0000-504944564944"));
            pads.Add(EmbJoystickTests.NewPad("Pad Two", "0B13045E-0000-0000-0000-504944564944"));
            foreach (AttachedPad pad in pads)
            {
                AttachedPads.PlugIn(pad);
            }
            // GetControllers snapshots the attached list, so it must come after both PlugIn calls;
            // its count sizes the array, and each SetDevice starts that joystick's poll thread.
            joysticks = new EmbJoystick[EmbJoystick.GetControllers()];
            for (int i = 0; i < joysticks.Length; i++)
            {
                joysticks[i] = new EmbJoystick();
                joysticks[i].SetDevice(i);
            }
        }

        public void Dispose()
        {
            // Releasing first stops and joins each poll thread with IsOnRelease set; pulling the
            // pads out first would instead end the loops as a disconnection.
            foreach (EmbJoystick joystick in joysticks)
            {
                joystick.ReleaseJoystick(true);
            }
            foreach (AttachedPad pad in pads)
            {
                AttachedPads.PullOut(pad);
            }
            File.Delete(path);
        }

        /// <summary>
        /// Saves the joysticks as MainWindow.SaveAsXml does and returns the file's text.
        /// </summary>
        private string SaveAsXml()
        {
            XMLmanager xmlManager = new XMLmanager();
            xmlManager.StartFileDoc(path, "Joystick settings and mapping", "Configuration");
            xmlManager.WriteStartElement("", "Settings", "");
            xmlManager.WriteElement("NumOfDevices", joysticks.Length.ToString());
            SaveDeviceConfig.SaveConfig(xmlManager, joysticks);
            xmlManager.WriteEndElement();
            xmlManager.EndFileDoc();
            return File.ReadAllText(path);
        }

        private static MelraRenDeviceInfo NewInfo(EmbJoystick joystick)
        {
            // Unlike the info SetDevice creates, this one has an image name, so the round trip of
            // the image can be checked.
            return new MelraRenDeviceInfo(joystick.DeviceName, joystick.DeviceTypeName, "pad.png", joystick.Index);
        }

        [Fact]
        public void SavedSettingsMappingsAndDeadzonesLoadBackTheSame()
        {
            foreach (EmbJoystick joystick in joysticks)
            {
                joystick.MelrarenDeviceInfo = NewInfo(joystick);
            }
            // Only the second pad's settings change, which checks that each slot's settings load
            // back under its own index.
            DeviceConfigData cfg = joysticks[1].MelrarenDeviceInfo.ConfigInfo;
            cfg.VibrationEnabled = true;
            cfg.LeftMotorGain = 80;
            // A gain above 100 percent and the end sensitivities 0 and 255 check that the edges of
            // the range survive the round trip.
            cfg.RightMotorGain = 120;
            cfg.Left_X1_Sensitivity = 0;
            cfg.Right_T2_Sensitivity = 255;
            cfg.SensitivitySwitchType = DeviceConfigData.SENS_SW_TYPE.ReplaceBtn;
            cfg.SensitivitySwitchBehavior = DeviceConfigData.SENS_SW_BEHABIOR.Hold;
            cfg.SensitivitySwitchStick = DeviceConfigData.SENS_SW_MODE.Left;
            cfg.SensitivitySwitchTrigger = DeviceConfigData.SENS_SW_MODE.Right;
            // The deadzone map is compared whole further down, so its keys must come back as well
            // as these values.
            cfg.Deadzones["X_From"] = 30767;
            cfg.Deadzones["Rz_To"] = 65535;
            cfg.GridItems.Add(new GridItem("Button A", "Button 3", "Jump", "10_20", "1_2_3_4"));
            cfg.GridItems.Add(new GridItem("Stick Left X Inverted", "Axis X", "", "", ""));

            List<MelraRenDeviceInfo> loaded = LoadDeviceConfig.ParseConfig(SaveAsXml(), joysticks.Length);

            Assert.Equal(2, loaded.Count);
            Assert.Equal("Pad One", loaded[0].GetName());
            MelraRenDeviceInfo info = loaded[1];
            Assert.Equal(1, info.GetIndex());
            Assert.Equal("Pad Two", info.GetName());
            // The type name is the first eight hex digits of the pad's guid, in lower case.
            Assert.Equal("0b13045e", info.GetTypeName());
            Assert.Equal("pad.png", info.GetImage());
            DeviceConfigData back = info.ConfigInfo;
            Assert.True(back.VibrationEnabled);
            Assert.Equal(80M, back.LeftMotorGain);
            Assert.Equal(120M, back.RightMotorGain);
            Assert.Equal(0, back.Left_X1_Sensitivity);
            // Left_Y1 was never set here; it is expected to load as 100.
            Assert.Equal(100, back.Left_Y1_Sensitivity);
            Assert.Equal(255, back.Right_T2_Sensitivity);
            Assert.Equal(DeviceConfigData.SENS_SW_TYPE.ReplaceBtn, back.SensitivitySwitchType);
            Assert.Equal(DeviceConfigData.SENS_SW_BEHABIOR.Hold, back.SensitivitySwitchBehavior);
            Assert.Equal(DeviceConfigData.SENS_SW_MODE.Left, back.SensitivitySwitchStick);
            Assert.Equal(DeviceConfigData.SENS_SW_MODE.Right, back.SensitivitySwitchTrigger);
            Assert.Equal(cfg.Deadzones, back.Deadzones);
            Assert.Equal(2, back.GridItems.Count);
            GridItem item = back.GridItems[0];
            Assert.Equal(("Button A", "Button 3", "Jump", "10_20", "1_2_3_4"),
                (item.XboxGamepad, item.Joystick, item.Comment, item.OverlayLine, item.OverlayRect));
            Assert.Equal(("Stick Left X Inverted", "Axis X"), (back.GridItems[1].XboxGamepad, back.GridItems[1].Joystick));
        }

        [Fact]
        public void ASlotWithNoDeviceTypeIsSkipped()
        {
            // SaveConfig leaves out a pad with no device info, so slot 0 has no device type.
            joysticks[0].MelrarenDeviceInfo = null;
            joysticks[1].MelrarenDeviceInfo = NewInfo(joysticks[1]);

            // With slot 0 absent from the file, the loader returns only the other pad, and that
            // pad keeps its own index 1.
            List<MelraRenDeviceInfo> loaded = LoadDeviceConfig.ParseConfig(SaveAsXml(), joysticks.Length);

            MelraRenDeviceInfo info = Assert.Single(loaded);
            Assert.Equal(1, info.GetIndex());
        }

        [Fact]
        public void ASensitivityAboveAByteThrows()
        {
            joysticks[0].MelrarenDeviceInfo = NewInfo(joysticks[0]);
            // Setting 255 first puts a known element in the saved text to rewrite. 256 is one past
            // the byte range, and the loader is expected to throw OverflowException rather than
            // clamp or wrap it.
            joysticks[0].MelrarenDeviceInfo.ConfigInfo.Left_Y2_Sensitivity = 255;
            string xml = SaveAsXml().Replace("<LeftStick_Y2_Sensitivity>255<", "<LeftStick_Y2_Sensitivity>256<");

            Assert.Throws<OverflowException>(() => LoadDeviceConfig.ParseConfig(xml, joysticks.Length));
        }
    }
}
