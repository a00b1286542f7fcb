/*
 * Pairs a CyUSB device object with its device path. Both are set once by the constructor and
 * exposed through read-only properties.
 */
using CyUSB;

namespace BlasterPlus
{
    public class CyHX3Device
    {
        CyUSBDevice m_device;       // Device object
        string m_path;              // Device path (not friendly name)


        public CyHX3Device(CyUSBDevice device, string path)
        {
            m_device = device;
            m_path = path;
            
        }

        public  CyUSBDevice Device
        {
            get { return m_device; }
        }

        public string DevicePath
        {
            get { return m_path; }
        }
    }

}
