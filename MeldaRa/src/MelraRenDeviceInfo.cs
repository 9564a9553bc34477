/*
 * Holds one device's fixed name, type name and index, a replaceable image file name, and a
 * DeviceConfigData whose reads and writes go through a lock. The copy constructor builds a new
 * instance from another's values and a new DeviceConfigData built from that one's config.
 */
namespace MeldaRa
{
    public class MelraRenDeviceInfo
    {
        public DeviceConfigData ConfigInfo
        {
            get { lock (lockObj) { return m_ConfigInfo; } }

            set { lock (lockObj) { m_ConfigInfo = value; } }
        }

        readonly string m_Name = "";
        readonly string m_TypeName = "";
        string m_Image = "";
        readonly int m_Index = -1;

        /// <summary>
        /// Being static, this one lock is shared by every instance, so ConfigInfo access on any
        /// instance waits on access to all others.
        /// </summary>
        static readonly object lockObj = new object();
        DeviceConfigData m_ConfigInfo = new DeviceConfigData();

        public MelraRenDeviceInfo(string name, string typeName, string img, int index)
        {
            m_Name = name;
            m_TypeName = typeName;
            m_Image = img;
            m_Index = index;
        }

        public string GetName() { return (m_Name); }
        public string GetImage() { return (m_Image); }
        public void SetImage(string fileName)
        {
            m_Image = fileName;
        }
        public string GetTypeName() { return (m_TypeName); }
        public int GetIndex() { return (m_Index); }



        public MelraRenDeviceInfo(MelraRenDeviceInfo info)
        {
            m_Name = info.GetName();
            m_TypeName = info.GetTypeName();
            m_Image = info.GetImage();
            m_Index = info.GetIndex();

            // Both the read of the source's config and the assignment here take the lock, and the
            // new instance gets its own DeviceConfigData object.
            ConfigInfo = new DeviceConfigData(info.ConfigInfo);
        }







    }
}
