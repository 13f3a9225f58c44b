using System.Collections.Generic;

namespace IDTechSDK
{
    /// <summary>The open reader connections, one per device type and address.</summary>
    public static class Profile
    {
        static readonly Dictionary<string, IDTechComm> comms = new Dictionary<string, IDTechComm>();

        /// <summary>The Kiosk III connection, when one is open.</summary>
        public static IDTechComm KioskIIIComm;

        /// <summary>The comm of that device at ip (empty or null: IDT_Device._ip), opened on first use; null when it cannot be reached.</summary>
        public static IDTechComm getComm(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types iface, string ip = "")
        {
            if (string.IsNullOrEmpty(ip)) ip = IDT_Device._ip;
            if (string.IsNullOrEmpty(ip)) return null;
            string key = type + "@" + ip;
            lock (comms)
            {
                if (comms.TryGetValue(key, out IDTechComm comm))
                    return comm;
                comm = IDTechComm.open(type, iface, IDT_Device._protocolType, ip);
                if (comm != null)
                {
                    comms[key] = comm;
                    if (type == IDT_DEVICE_Types.IDT_DEVICE_KIOSK_III) KioskIIIComm = comm;
                }
                return comm;
            }
        }

        public static bool closeDevice(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types iface, string ip = "")
        {
            if (string.IsNullOrEmpty(ip)) ip = IDT_Device._ip;
            lock (comms)
            {
                if (!comms.TryGetValue(type + "@" + ip, out IDTechComm comm)) return false;
                comms.Remove(type + "@" + ip);
                if (comm == KioskIIIComm) KioskIIIComm = null;
                comm.close();
                return true;
            }
        }

        public static void closeAllDevices()
        {
            lock (comms)
            {
                foreach (IDTechComm comm in comms.Values) comm.close();
                comms.Clear();
                KioskIIIComm = null;
            }
        }

        /// <summary>Connects to the current device again (after a reset or interface change).</summary>
        public static void discoverDevice()
        {
            getComm(IDT_Device._deviceType, IDT_Device._connectionType);
        }

        /// <summary>Closes the current connection before the reader is switched to SecureMag mode.</summary>
        public static void initSecureMag()
        {
            closeDevice(IDT_Device._deviceType, IDT_Device._connectionType);
        }

        public static void pauseListen(IDTechComm comm) { comm?.pauseListen(); }
        public static void resumeListen(IDTechComm comm) { comm?.resumeListen(); }

        /// <summary>The readers that run the NEO2 firmware (NEO2 engines).</summary>
        public static bool isNEO2(IDT_DEVICE_Types type)
        {
            return type == IDT_DEVICE_Types.IDT_DEVICE_TELPO_NEO2 || type == IDT_DEVICE_Types.IDT_DEVICE_VP5300 || type == IDT_DEVICE_Types.DEVICE_VP8800;
        }
    }
}
