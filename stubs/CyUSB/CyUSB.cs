// Stand-in for the vendor's USB library, which can't be had here, nor can the hub controllers
// that it reaches. It keeps only the members that BlasterPlus calls; behind them, SimulatedHub
// answers the hub's vendor requests.
using System;
using System.Collections.Generic;

namespace CyUSB
{
    /// <summary>
    /// The request's recipient, type and direction, as the bits of a setup packet's bmRequestType.
    /// </summary>
    public static class CyConst
    {
        public const byte TGT_DEVICE = 0x00;
        public const byte REQ_VENDOR = 0x40;
        public const byte DIR_TO_DEVICE = 0x00;
        public const byte DIR_FROM_DEVICE = 0x80;
    }

    /// <summary>
    /// The hub controllers attached now: as many simulated hubs as the environment variable
    /// CYUSB_SIMULATED_HUBS says (1 when it is not set). A new list sees the same hubs again.
    /// </summary>
    public class USBDeviceList
    {
        private readonly List<CyUSBDevice> m_devices = new List<CyUSBDevice>();

        public USBDeviceList()
        {
            foreach (SimulatedHub hub in SimulatedHub.Attached())
            {
                m_devices.Add(new CyUSBDevice(hub));
            }
        }

        public int Count
        {
            get { return m_devices.Count; }
        }

        public CyUSBDevice this[int index]
        {
            get { return m_devices[index]; }
        }
    }

    /// <summary>
    /// One attached hub controller.
    /// </summary>
    public class CyUSBDevice
    {
        private readonly CyControlEndPoint m_controlEndPt;
        private readonly SimulatedHub m_hub;

        internal CyUSBDevice(SimulatedHub hub)
        {
            m_hub = hub;
            m_controlEndPt = new CyControlEndPoint(hub);
        }

        public string FriendlyName
        {
            get { return "Simulated hub controller " + (m_hub.Number + 1); }
        }

        public string Path
        {
            get { return string.Format(@"\\?\usb#vid_{0:x4}&pid_{1:x4}#{2}#{{simulated}}", VendorID, ProductID, m_hub.Number); }
        }

        public ushort VendorID
        {
            get { return SimulatedHub.VENDOR_ID; }
        }

        public ushort ProductID
        {
            get { return m_hub.ProductID; }
        }

        public CyControlEndPoint ControlEndPt
        {
            get { return m_controlEndPt; }
        }
    }

    /// <summary>
    /// Endpoint 0: the request is set up through the properties, then XferData sends it.
    /// </summary>
    public class CyControlEndPoint
    {
        private readonly SimulatedHub m_hub;

        internal CyControlEndPoint(SimulatedHub hub)
        {
            m_hub = hub;
        }

        public uint TimeOut { get; set; }
        public byte Target { get; set; }
        public byte ReqType { get; set; }
        public byte Direction { get; set; }
        public byte ReqCode { get; set; }
        public ushort Value { get; set; }
        public ushort Index { get; set; }

        /// <summary>
        /// Sends the request with len bytes of buf, or reads len bytes into it; len is set to the
        /// bytes moved. False when the hub does not take the request.
        /// </summary>
        public bool XferData(ref byte[] buf, ref int len)
        {
            if (Target != CyConst.TGT_DEVICE || ReqType != CyConst.REQ_VENDOR)
            {
                return false;
            }
            len = Math.Min(len, buf.Length);
            return m_hub.VendorRequest(Direction == CyConst.DIR_FROM_DEVICE, ReqCode, Value, Index, buf, len);
        }
    }
}
