// Stand-in for the game controllers attached to the machine, as DirectInput would report them
// (no DirectInput binding is served). A caller plugs pads in and pulls them out; nothing is
// attached until then. It only holds what a pad reports and what was last sent to it.
using System;
using System.Collections.Generic;

namespace GameControllers
{
    public class AttachedPad
    {
        public string ProductName;
        /// <summary>
        /// DirectInput's form: the product and vendor id are the first eight hex digits.
        /// </summary>
        public Guid ProductGuid;
        /// <summary>
        /// InputDeviceState's property names (X, Y, Z, Rx, ..., U, V, ...).
        /// </summary>
        public string[] AxisNames = new string[0];
        public bool HasForceFeedback;
        /// <summary>
        /// -1 when the pad reports no battery.
        /// </summary>
        public int BatteryLevel = -1;
        public bool IsCharging;

        // Present state: one value 0 to 65535 per axis in AxisNames, the buttons, and the hat in
        // hundredths of a degree clockwise from up, or -1 when centred.
        public int[] Axes = new int[0];
        public bool[] Buttons = new bool[0];
        public int Pov = -1;

        // The motor levels last sent to the pad.
        public byte LeftMotor;
        public byte RightMotor;
    }

    public static class AttachedPads
    {
        private static readonly List<AttachedPad> pads = new List<AttachedPad>();

        public static void PlugIn(AttachedPad pad)
        {
            lock (pads) pads.Add(pad);
        }

        public static void PullOut(AttachedPad pad)
        {
            lock (pads) pads.Remove(pad);
        }

        public static bool IsAttached(AttachedPad pad)
        {
            lock (pads) return pads.Contains(pad);
        }

        /// <summary>
        /// The pads attached now, in the order they were plugged in.
        /// </summary>
        public static List<AttachedPad> GetAll()
        {
            lock (pads) return new List<AttachedPad>(pads);
        }
    }
}
