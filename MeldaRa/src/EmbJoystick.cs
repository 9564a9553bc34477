using System;
using System.Collections.Generic;
using System.Threading;
using GameControllers;

namespace MeldaRa
{
    /// <summary>
    /// One attached pad. It polls the pad on a thread of its own, keeps its state in
    /// _InputDeviceState and raises UpdateStatus after each read.
    /// </summary>
    public class EmbJoystick
    {
        /// <summary>
        /// Hat directions clockwise from up, as Utils.PovValueToString reads them. The pseudo-button
        /// of direction d is at GetNumOfButtons() - 8 + d.
        /// </summary>
        public enum POV
        {
            Up,
            Up_Right,
            Right,
            Down_Right,
            Down,
            Down_Left,
            Left,
            Up_Left
        }

        public event EventHandler UpdateStatus;
        public event EventHandler UpdateAxes;
        public event EventHandler UpdateBatteryStatus;
        public event EventHandler Disconnected;

        public InputDeviceState _InputDeviceState = new InputDeviceState();
        public MelraRenDeviceInfo MelrarenDeviceInfo;
        public List<MappingItem> MappingList = new List<MappingItem>();
        public int ConfigIndex = -1;
        public bool isTriggersInitialized;

        public int Index { get; private set; }
        public string DeviceName { get; private set; } = "";
        public string DeviceTypeName { get; private set; } = "";
        public bool IsConnected { get; private set; }
        /// <summary>
        /// Set by ReleaseJoystick, so the Disconnected that the release causes is not taken for a
        /// pad that was pulled out.
        /// </summary>
        public bool IsOnRelease { get; set; }
        /// <summary>
        /// -1 when unknown. Setting -1 on a bound pad takes its present level at once, and raises
        /// UpdateBatteryStatus when the pad has a battery.
        /// </summary>
        public int BatteryLevel
        {
            get { return batteryLevel; }
            set
            {
                batteryLevel = value;
                if (value == -1)
                {
                    ReadBattery();
                }
            }
        }
        public bool IsCharging { get; private set; }

        private int batteryLevel = -1;
        private readonly object batteryLock = new object();
        private static List<AttachedPad> controllers = new List<AttachedPad>();
        private AttachedPad pad;
        private System.Reflection.PropertyInfo[] axisProperties;
        private Thread pollThread;
        private volatile bool stopPolling;

        /// <summary>
        /// Takes the pads attached now; SetDevice binds to one of them by its place in this list.
        /// </summary>
        public static byte GetControllers()
        {
            controllers = AttachedPads.GetAll();
            return (byte)controllers.Count;
        }

        public string SetDevice(int index)
        {
            pad = controllers[index];
            Index = index;
            DeviceName = pad.ProductName;
            // The product and vendor ids name the model, so a saved configuration finds the same
            // kind of pad again.
            DeviceTypeName = Utils.GetPidVidFromGuid(pad.ProductGuid.ToString());
            axisProperties = Array.ConvertAll(pad.AxisNames, typeof(InputDeviceState).GetProperty);
            // A bound pad always has its device info; a matching saved configuration replaces it.
            MelrarenDeviceInfo = new MelraRenDeviceInfo(DeviceName, DeviceTypeName, "", index);
            IsConnected = true;
            pollThread = new Thread(Poll) { IsBackground = true };
            pollThread.Start();
            return DeviceName;
        }

        private void Poll()
        {
            bool isFirstRead = true;
            while (!stopPolling && AttachedPads.IsAttached(pad))
            {
                ReadState();
                UpdateStatus?.Invoke(this, EventArgs.Empty);
                if (isFirstRead)
                {
                    isFirstRead = false;
                    UpdateAxes?.Invoke(this, EventArgs.Empty);
                }
                ReadBattery();
                Thread.Sleep(1);
            }
            IsConnected = false;
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the pad's battery level and charging state, and raises UpdateBatteryStatus when
        /// they changed. The poll thread and the BatteryLevel setter both call it, so one change is
        /// reported once.
        /// </summary>
        private void ReadBattery()
        {
            AttachedPad p = pad;
            lock (batteryLock)
            {
                if (p != null && (batteryLevel != p.BatteryLevel || IsCharging != p.IsCharging))
                {
                    batteryLevel = p.BatteryLevel;
                    IsCharging = p.IsCharging;
                    UpdateBatteryStatus?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        private void ReadState()
        {
            for (int i = 0; i < axisProperties.Length; i++)
            {
                axisProperties[i].SetValue(_InputDeviceState, pad.Axes[i]);
            }
            // Hundredths of a degree round to the nearest of the eight directions; centred is 8.
            int pov = pad.Pov < 0 ? 8 : (pad.Pov + 2250) / 4500 % 8;
            byte[] buttons = new byte[pad.Buttons.Length + 8];
            for (int i = 0; i < pad.Buttons.Length; i++)
            {
                buttons[i] = (byte)(pad.Buttons[i] ? 128 : 0);
            }
            if (pov < 8)
            {
                buttons[pad.Buttons.Length + pov] = 128;
            }
            _InputDeviceState.Pov = pov;
            _InputDeviceState.Buttons = buttons;
        }

        /// <summary>
        /// The pad's buttons followed by the eight hat pseudo-buttons; null with no pad.
        /// </summary>
        public byte[] GetButtons()
        {
            return pad == null ? null : _InputDeviceState.Buttons;
        }

        public int GetNumOfButtons()
        {
            AttachedPad p = pad;
            return (p == null ? 0 : p.Buttons.Length) + 8;
        }

        /// <summary>
        /// source is a button number as text, or a POV value that indexes a hat pseudo-button.
        /// </summary>
        public int GetBtnState(object source)
        {
            byte[] buttons = GetButtons();
            int i = Convert.ToInt32(source);
            return (buttons == null || i < 0 || i >= buttons.Length) ? 0 : buttons[i];
        }

        public int GetPov()
        {
            return _InputDeviceState.Pov;
        }

        public List<string> GetAxesNames()
        {
            AttachedPad p = pad;
            return (p == null || p.AxisNames.Length == 0) ? null : new List<string>(p.AxisNames);
        }

        public bool IsForceFeedback()
        {
            AttachedPad p = pad;
            return p != null && p.HasForceFeedback;
        }

        /// <summary>
        /// Sends the game's motor levels, scaled by the motor gains in percent, to a pad with force
        /// feedback whose vibration is enabled.
        /// </summary>
        public void VibrationFromGame(byte left, byte right)
        {
            AttachedPad p = pad;
            if (p == null || !p.HasForceFeedback || MelrarenDeviceInfo == null || !MelrarenDeviceInfo.ConfigInfo.VibrationEnabled)
            {
                return;
            }
            p.LeftMotor = (byte)Math.Clamp(left * MelrarenDeviceInfo.ConfigInfo.LeftMotorGain / 100, 0, byte.MaxValue);
            p.RightMotor = (byte)Math.Clamp(right * MelrarenDeviceInfo.ConfigInfo.RightMotorGain / 100, 0, byte.MaxValue);
        }

        /// <summary>
        /// Stops polling and lets the pad go; on exit any rumble is stopped as well.
        /// </summary>
        public void ReleaseJoystick(bool isOnExit)
        {
            IsOnRelease = true;
            stopPolling = true;
            pollThread?.Join();
            if (isOnExit && pad != null)
            {
                pad.LeftMotor = 0;
                pad.RightMotor = 0;
            }
            pad = null;
        }
    }
}
