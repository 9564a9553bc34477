/*
 * Stores a color as three bytes, built from or written to text such as "255,128,0". Every
 * component getter and setter locks one static object shared by all instances, so single reads and
 * writes are serialized across every RgbColor, while AsString takes the lock once per component.
 */
using System;

namespace MeldaRa
{
    public class RgbColor
    {
        static readonly object lockObj = new object();
        private byte m_R;
        public byte R
        {
            get { 
                lock (lockObj)
            {
                    return m_R;

            }
            }
            set {
                lock (lockObj)
                {
                    m_R = value;

                }

            }
        }
        private byte m_G;
        public byte G
        {
            get
            {
                lock (lockObj)
                {
                    return m_G;

                }
            }
            set
            {
                lock (lockObj)
                {
                    m_G = value;

                }

            }
        }
        private byte m_B;
        public byte B
        {
            get
            {
                lock (lockObj)
                {
                    return m_B;

                }
            }
            set
            {
                lock (lockObj)
                {
                    m_B = value;

                }

            }
        }
        //构造函数
        public RgbColor(string colorStr)
        {
            // "255,128,0" gives R 255, G 128, B 0; a field like 300 throws OverflowException,
            // fewer than three fields throw IndexOutOfRangeException, and extra fields are
            // ignored.
            string[] fields = colorStr.Split(',');
            R = Convert.ToByte(fields[0]);
            G = Convert.ToByte(fields[1]);
            B = Convert.ToByte(fields[2]);
        }

        public RgbColor(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }
        //将RGB类型转化成字符串。
        public string AsString()
        {
            return R.ToString() + "," + G.ToString() + "," + B.ToString();
        }
    }
}
