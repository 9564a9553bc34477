// Stand-in for the maker's library over the virtual Xbox-pad bus driver (a device, not to be had
// here). It holds only what the emulator calls: a pad is active from Plugin on an open bus until
// Unplug, and Report takes the pad's state. No game here asks for rumble, so Report never changes
// the motor levels.
public class XInputEmulator
{
    private bool isOpen;

    public bool IsActive { get; private set; }

    public void Open()
    {
        isOpen = true;
    }

    public void Plugin()
    {
        IsActive = isOpen;
    }

    public void Unplug()
    {
        IsActive = false;
    }

    public void Stop()
    {
        isOpen = false;
    }

    public void Report(XInputEmulator_.XInput_Contorls_Status status, ref byte leftMotor, ref byte rightMotor, ref bool isChanged)
    {
        isChanged = false;
    }
}

namespace XInputEmulator_
{
    /// <summary>
    /// The state of one virtual Xbox pad as the emulator reports it.
    /// </summary>
    public struct XInput_Contorls_Status
    {
        public bool btn_A, btn_B, btn_X, btn_Y, btn_Guide, btn_start, btn_back;
        public bool btn_left_shoulder, btn_right_shoulder, btn_left_thumb, btn_right_thumb;
        public bool dpad_UP, dpad_DOWN, dpad_LEFT, dpad_RIGHT;
        public byte left_trigger, right_trigger;
        public short ThumbLX, ThumbLY, ThumbRX, ThumbRY;

        public static bool operator ==(XInput_Contorls_Status a, XInput_Contorls_Status b) => a.Equals(b);
        public static bool operator !=(XInput_Contorls_Status a, XInput_Contorls_Status b) => !a.Equals(b);
        public override bool Equals(object obj) => base.Equals(obj);
        public override int GetHashCode() => base.GetHashCode();
    }
}
