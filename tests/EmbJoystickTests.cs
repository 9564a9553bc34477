/*
 * Exercises EmbJoystick against pads plugged into the shared attached list. PlugIn records each
 * pad, and Bind binds a joystick that counts its reads, so a test can change a pad's fields and
 * then wait for the poll thread to pick them up. Dispose releases every bound joystick, joining
 * its poll thread and zeroing any rumble, before pulling the pads out, so no pad stays attached
 * for the next test.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GameControllers;
using MeldaRa;
using Xunit;

namespace MeldaRa.Tests
{
    /// <summary>
    /// The attached-pad list is shared, so every test that plugs pads in runs in this collection,
    /// one at a time.
    /// </summary>
    [CollectionDefinition("AttachedPads", DisableParallelization = true)]
    public class AttachedPadsCollection { }

    [Collection("AttachedPads")]
    public class EmbJoystickTests : IDisposable
    {
        private readonly List<AttachedPad> pluggedIn = new List<AttachedPad>();
        private readonly List<EmbJoystick> bound = new List<EmbJoystick>();

        /// <summary>
        /// Two axes, X and Rz, both at mid-range 32767, and ten buttons, which gives 18 buttons
        /// once the eight hat pseudo-buttons are added; DeviceConfigTests builds its pads here too.
        /// </summary>
        internal static AttachedPad NewPad(string name, string guid)
        {
            return new AttachedPad
            {
                ProductName = name,
                ProductGuid = new Guid(guid),
                AxisNames = new[] { "X", "Rz" },
                Axes = new[] { 32767, 32767 },
                Buttons = new bool[10],
            };
        }

        private AttachedPad PlugIn(AttachedPad pad)
        {
            AttachedPads.PlugIn(pad);
            pluggedIn.Add(pad);
            return pad;
        }

        /// <summary>
        /// Binds a new EmbJoystick to the index-th attached pad, counting its reads.
        /// </summary>
        private EmbJoystick Bind(int index, SemaphoreSlim reads)
        {
            EmbJoystick joystick = new EmbJoystick();
            joystick.UpdateStatus += (s, e) => reads.Release();
            // Refreshes the snapshot that SetDevice indexes into, so pads plugged in since the
            // last call are found. The handler is attached before SetDevice so that the very first
            // read is counted.
            EmbJoystick.GetControllers();
            joystick.SetDevice(index);
            bound.Add(joystick);
            return joystick;
        }

        /// <summary>
        /// Waits for a read that started after the caller's last change to the pad.
        /// </summary>
        private static void WaitForFreshRead(SemaphoreSlim reads)
        {
            // Drops releases already counted. A read that took its state before the caller's
            // change may still release after this point, so one wait is not enough. The second
            // release comes from a read that started after the first one ended, and so after the
            // change.
            while (reads.Wait(0)) { }
            Assert.True(reads.Wait(5000));
            Assert.True(reads.Wait(5000));
        }

        public void Dispose()
        {
            foreach (EmbJoystick joystick in bound)
            {
                joystick.ReleaseJoystick(true);
            }
            foreach (AttachedPad pad in pluggedIn)
            {
                AttachedPads.PullOut(pad);
            }
        }

        [Fact]
        public void AttachedPadsAreFoundWithTheirNamesAndTypeNames()
        {
            // Every test in this collection pulls its pads out in Dispose, so none is attached
            // when this test starts.
            Assert.Equal(0, EmbJoystick.GetControllers());

            PlugIn(NewPad("Pad One", "028E045E-0000-0000-0000-504944564944"));
            PlugIn(NewPad("Pad Two", "0B13045E-0000-0000-0000-504944564944"));

            Assert.Equal(2, EmbJoystick.GetControllers());
            EmbJoystick second = new EmbJoystick();
            bound.Add(second);
            Assert.Equal("Pad Two", second.SetDevice(1));
            Assert.Equal(1, second.Index);
            Assert.Equal("0b13045e", second.DeviceTypeName);
            Assert.True(second.IsConnected);
            // A bound pad has its device info before any configuration is applied.
            Assert.Equal("Pad Two", second.MelrarenDeviceInfo.GetName());
            Assert.Equal("0b13045e", second.MelrarenDeviceInfo.GetTypeName());
            // No saved configuration has been matched yet.
            Assert.Equal(-1, second.ConfigIndex);
        }

        [Fact]
        public void ButtonAxisAndHatReachTheStateAfterARead()
        {
            AttachedPad pad = PlugIn(NewPad("Pad", "028E045E-0000-0000-0000-504944564944"));
            pad.Buttons[3] = true;
            pad.Axes[1] = 50000;
            // 13500 hundredths of a degree gives (13500 + 2250) / 4500 = 3, which is Down_Right.
            pad.Pov = 13500;
            SemaphoreSlim reads = new SemaphoreSlim(0);
            EmbJoystick joystick = Bind(0, reads);
            WaitForFreshRead(reads);

            Assert.Equal(18, joystick.GetNumOfButtons());
            Assert.True(joystick.GetBtnState("3") > 0);
            Assert.Equal(0, joystick.GetBtnState("2"));
            // The axis names map Axes[1] onto the Rz property and Axes[0] onto X.
            Assert.Equal(50000, joystick._InputDeviceState.Rz);
            Assert.Equal(32767, joystick._InputDeviceState.X);
            Assert.Equal((int)EmbJoystick.POV.Down_Right, joystick.GetPov());
            // The hat's pseudo-button, as Simulator.ReadMapping computes its source.
            Assert.True(joystick.GetBtnState((EmbJoystick.POV)(joystick.GetNumOfButtons() - 8 + (int)EmbJoystick.POV.Down_Right)) > 0);
            // Up's pseudo-button is 18 - 8 + 0 = 10, and it stays released while the pressed one
            // is 13.
            Assert.Equal(0, joystick.GetBtnState((EmbJoystick.POV)(joystick.GetNumOfButtons() - 8 + (int)EmbJoystick.POV.Up)));

            // A hat a little short of up-right rounds to it; a centred hat reads 8 and presses no
            // pseudo-button.
            pad.Pov = 4000;
            // 4000 gives (4000 + 2250) / 4500 = 1, which is Up_Right.
            WaitForFreshRead(reads);
            Assert.Equal((int)EmbJoystick.POV.Up_Right, joystick.GetPov());
            pad.Pov = -1;
            WaitForFreshRead(reads);
            Assert.Equal(8, joystick.GetPov());
            Assert.Equal(0, joystick.GetBtnState((EmbJoystick.POV)(joystick.GetNumOfButtons() - 8 + (int)EmbJoystick.POV.Down_Right)));
        }

        [Fact]
        public void APulledOutPadRaisesDisconnected()
        {
            AttachedPad pad = PlugIn(NewPad("Pad", "028E045E-0000-0000-0000-504944564944"));
            SemaphoreSlim reads = new SemaphoreSlim(0);
            EmbJoystick joystick = Bind(0, reads);
            ManualResetEventSlim disconnected = new ManualResetEventSlim();
            joystick.Disconnected += (s, e) => disconnected.Set();
            WaitForFreshRead(reads);

            // Detaching ends the poll loop at its next check, which clears IsConnected and raises
            // Disconnected without any release.
            AttachedPads.PullOut(pad);

            Assert.True(disconnected.Wait(5000));
            Assert.False(joystick.IsConnected);
            // IsOnRelease staying false is what tells a pulled-out pad from one released by
            // ReleaseJoystick.
            Assert.False(joystick.IsOnRelease);
        }

        [Fact]
        public void ABatteryChangeRaisesUpdateBatteryStatus()
        {
            AttachedPad pad = PlugIn(NewPad("Pad", "028E045E-0000-0000-0000-504944564944"));
            SemaphoreSlim reads = new SemaphoreSlim(0);
            EmbJoystick joystick = Bind(0, reads);
            SemaphoreSlim batteryReports = new SemaphoreSlim(0);
            joystick.UpdateBatteryStatus += (s, e) => batteryReports.Release();
            WaitForFreshRead(reads);
            // The new pad reports -1 and not charging, the same as the joystick's starting values,
            // so no report is raised.
            Assert.Equal(0, batteryReports.CurrentCount);

            pad.BatteryLevel = 80;
            pad.IsCharging = true;
            // The poll thread's ReadBattery sees that both values changed and raises one report.
            Assert.True(batteryReports.Wait(5000));
            Assert.Equal(80, joystick.BatteryLevel);
            Assert.True(joystick.IsCharging);

            // MainWindow sets -1 to ask for a fresh report of an unchanged level; it comes at once.
            joystick.BatteryLevel = -1;
            // The setter stores -1 and reads at once. The pad's 80 now differs, so the level is
            // taken back and the report is raised on this thread, which is why a zero wait
            // succeeds.
            Assert.Equal(80, joystick.BatteryLevel);
            Assert.True(batteryReports.Wait(0));
        }

        [Fact]
        public void RumbleReachesThePadOnlyWithVibrationEnabledScaledByTheGains()
        {
            AttachedPad pad = NewPad("Pad", "028E045E-0000-0000-0000-504944564944");
            pad.HasForceFeedback = true;
            PlugIn(pad);
            EmbJoystick joystick = Bind(0, new SemaphoreSlim(0));
            joystick.MelrarenDeviceInfo = new MelraRenDeviceInfo(joystick.DeviceName, joystick.DeviceTypeName, "", joystick.Index);
            joystick.MelrarenDeviceInfo.ConfigInfo.LeftMotorGain = 50;
            joystick.MelrarenDeviceInfo.ConfigInfo.RightMotorGain = 150;

            // The replacing device info has vibration off here, so nothing reaches the motors.
            joystick.VibrationFromGame(200, 200);
            Assert.Equal(0, pad.LeftMotor);
            Assert.Equal(0, pad.RightMotor);

            joystick.MelrarenDeviceInfo.ConfigInfo.VibrationEnabled = true;
            joystick.VibrationFromGame(200, 200);
            // 200 × 50 / 100 = 100, and 200 × 150 / 100 = 300, which is clamped to 255.
            Assert.Equal(100, pad.LeftMotor);
            Assert.Equal(255, pad.RightMotor);

            // Releasing on exit stops the rumble.
            joystick.ReleaseJoystick(true);
            Assert.Equal(0, pad.LeftMotor);
            Assert.Equal(0, pad.RightMotor);
        }
    }
}
