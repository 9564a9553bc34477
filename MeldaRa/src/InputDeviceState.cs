/*
 * Holds one reading of an input device as plain integers: the named axis values default to 0, four
 * groups of two slider values live in private two-element arrays exposed through paired
 * properties, Pov starts at 8, and Buttons is an array supplied by the caller.
 */
namespace MeldaRa
{
    public class InputDeviceState
    {
        /// <summary>
        /// Each array is created with length 2 in the constructor, so only indexes 0 and 1 exist;
        /// the paired properties below are their only access.
        /// </summary>
        private int[] Slider { get; set; }
        private int[] VSlider { get; set; }
        private int[] ASlider { get; set; }
        private int[] FSlider { get; set; }
        public InputDeviceState()
        {
            Slider = new int[2];
            VSlider = new int[2];
            ASlider = new int[2];
            FSlider = new int[2];
            // Pov starts at 8 while every other numeric value starts at 0.
            Pov = 8;
        }

        public int ARx { get; set; }

        public int ARy { get; set; }

        public int ARz { get; set; }

        public int AX { get; set; }

        public int AY { get; set; }

        public int AZ { get; set; }

        public int FRx { get; set; }

        public int FRy { get; set; }

        public int FRz { get; set; }

        public int FX { get; set; }

        public int FY { get; set; }

        public int FZ { get; set; }

        public int Rx { get; set; }

        public int Ry { get; set; }

        public int Rz { get; set; }

        public int VRx { get; set; }

        public int VRy { get; set; }

        public int VRz { get; set; }

        public int VX { get; set; }

        public int VY { get; set; }

        public int VZ { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public int Z { get; set; }

        /// <summary>
        /// U and V read and write the two Slider entries; VU/VV, AU/AV and FU/FV do the same for
        /// VSlider, ASlider and FSlider.
        /// </summary>
        public int U { get { return Slider[0]; }
                      set { Slider[0] = value; } }
        public int V { get { return Slider[1]; }
                      set { Slider[1] = value; } }

        public int VU
        {
            get { return VSlider[0]; }
            set { VSlider[0] = value; }
        }
        public int VV
        {
            get { return VSlider[1]; }
            set { VSlider[1] = value; }
        }



        public int AU
        {
            get { return ASlider[0]; }
            set { ASlider[0] = value; }
        }
        public int AV
        {
            get { return ASlider[1]; }
            set { ASlider[1] = value; }
        }

        public int FU
        {
            get { return FSlider[0]; }
            set { FSlider[0] = value; }
        }
        public int FV
        {
            get { return FSlider[1]; }
            set { FSlider[1] = value; }
        }

        public int Pov { get; set; }


        /// <summary>
        /// Has no initializer, so Buttons is null until a caller assigns an array of whatever
        /// length it chooses.
        /// </summary>
        public byte[] Buttons { get; set; }
    }
}
