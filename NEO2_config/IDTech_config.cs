using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using IDTechSDK;

namespace NEO2_config
{
    /// <summary>
    /// Per-device cache of instances keyed by ip, plus static configuration commands. Commands that
    /// need a specific connection are instance methods and receive the comm chosen by their static
    /// wrapper.
    /// </summary>
    internal class IDTech_config
    {
        private static Dictionary<string, IDTech_config> _classDict = null;
        private static object dictLock = new object();
        /// <summary>
        /// Returns the single instance kept for this ip and creates it on first request; it never
        /// returns null. The lock covers the lookup and the Add together, so two threads asking for
        /// the same new ip get the same object, and Add never sees a duplicate key.
        /// </summary>
        public static IDTech_config classDict(string ip)
        {
            lock (dictLock)
            {
                // With singleClassInstance set, every caller shares one entry whatever ip it
                // passes.
                if (IDT_Device.singleClassInstance)
                    ip = "dontcare";
                // A null key would make the Dictionary throw. Null and empty ip share the "X"
                // entry.
                if(ip == null || ip.Length == 0)
                    ip = "X";

                if (_classDict == null)
                    _classDict = new Dictionary<string, IDTech_config>();
                if (_classDict.ContainsKey(ip) == false)
                {
                    IDTech_config tmp = new IDTech_config();
                    _classDict.Add(ip, tmp);
                    return tmp;
                }
                return _classDict[ip];
            }
        }

        public static string DLL_Version()
        {
            string versionName = "";
            string versionCode = "";
            versionName = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            versionCode = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            return string.Format("{0}_v{1}", versionName, versionCode);
        }

        #region Configuration commands

        /// <summary>
        /// Query the Model number.
        /// </summary>
        /// <param name="mNumber">Model number (ASCII string)</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getModelNumber(ref string mNumber)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[5];
            bool hexData = true;

            if (data.Length < 3) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, hexData, "");
            
            // Any code that compares above RETURN_CODE_SUCCESS is a failure. It is returned as is,
            // and the reply buffer is not read.
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            mNumber = System.Text.Encoding.ASCII.GetString(recv);

            return rt;
        }

        /// <summary>
        /// Set the predefined key slot used by the device for reading MSR track data. Defaults to the active key. This slot must have DUKPT key currently injected.
        /// This parameter s single byte letter meaning slot 0 – 19 are overwritable. 
        /// Writing to an ‘F’ slot will result in an Invalid Data error. 
        /// This setting has a life of one power cycle. on device reset it will reset with the data slot key 
        /// the slot requested in the factory setup sector. Slot 0 is the default for data slot
        /// </summary>
        /// <param name="slot">Specific key slot to use (default: 0)</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setPINKeySlot(int slot)
        {
            byte[] recv = new byte[512];
            byte[] data;
            bool hexData = false;
            RETURN_CODE rt;
            int iDx = 0;

            // An out-of-range slot is rejected before anything is sent. Because of this check, the
            // byte cast below keeps the value intact.
            if (slot < 0 || slot > 19)
                return RETURN_CODE.INVALID_DATA_RC;

            data = new byte[1];
            data[0] = (byte)slot;

            if (recv.Length < 5) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, hexData, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                // Offset used to read the reply. It defaults to 13, and a reply with 0x57 at byte
                // 4 and 0x07 at byte 8 uses 0. The status byte is therefore recv[26] or recv[13],
                // and the error pair is recv[17] with recv[31] or recv[18].
                iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                // Requires more than 18 + iDx bytes so that both recv[13 + iDx] and recv[18 + iDx]
                // exist: 19 bytes for the offset-0 reply, 32 for the other. A nonzero status byte
                // is mapped to a RETURN_CODE here.
                if (recv != null && recv.Length > 18 + iDx && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]); 
            }
            
            // Reaching this point means the status check found no nonzero status at the offset it
            // read.
            rt = RETURN_CODE.RETURN_CODE_SUCCESS;

            return rt;
        }

        /// <summary>
        /// Read the current KSN/KEY slot used for reading MSR track data. Defaults to the active key.
        /// This parameter s single byte letter meaning slot 0 – 19 are overwritable. 
        /// Writing to an ‘F’ slot will result in an Invalid Data error. 
        /// This setting has a life of one power cycle. on device reset it will reset with the data slot key 
        /// the slot requested in the factory setup sector. Slot 0 is the default for data slot
        /// </summary>
        /// <param name="slot">Specific key slot to use (default: 0)</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getPINKeySlot(ref int slot)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[6];
            RETURN_CODE rt;
            int iDx = 0;
            const int cmdLen = 6;

            if (data.Length < cmdLen) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            // The slot is read from the fixed byte 16, not shifted by iDx.
            slot = recv[16];

            return rt;
        }

        /// <summary>
        /// Set the predefined key slot used by the device for reading MSR track data. Defaults to the active key. This slot must have DUKPT key currently injected.
        /// This parameter s single byte letter meaning slot 0 – 19 are overwritable. 
        /// Writing to an ‘F’ slot will result in an Invalid Data error. 
        /// This setting has a life of one power cycle. on device reset it will reset with the data slot key 
        /// the slot requested in the factory setup sector. Slot 0 is the default for data slot
        /// </summary>
        /// <param name="slot">Specific key slot to use (default: 0)</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setDataKeySlot(int slot)
        {
            byte[] recv = new byte[512];
            byte[] data;
            bool hexData = false;
            RETURN_CODE rt;
            int iDx = 0;

            if (slot < 0 || slot > 19)
                return RETURN_CODE.INVALID_DATA_RC;

            data = new byte[1];
            data[0] = (byte)slot;

            if (recv.Length < 5) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, hexData, 0x03, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > 18 + iDx && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            rt = RETURN_CODE.RETURN_CODE_SUCCESS;

            return rt;
        }

        /// <summary>
        /// Read the current KSN/KEY slot used for reading MSR track data. Defaults to the active key.
        /// This parameter s single byte letter meaning slot 0 – 19 are overwritable. 
        /// Writing to an ‘F’ slot will result in an Invalid Data error. 
        /// This setting has a life of one power cycle. on device reset it will reset with the data slot key 
        /// the slot requested in the factory setup sector. Slot 0 is the default for data slot
        /// </summary>
        /// <param name="slot">Specific key slot to use (default: 0)</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getDataKeySlot(ref int slot)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[6];
            RETURN_CODE rt;
            int iDx = 0;
            const int cmdLen = 6;

            if (data.Length < cmdLen) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            slot = recv[16];

            return rt;
        }

        /// <summary>
        /// Query the status of all supported KSN/KEY slots.
        /// </summary>
        /// <param name="keyslots">Status of all key slots, a byte array is returned for each supported key slot</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getStatusKeySlots(ref byte[] keyslots)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[7];
            RETURN_CODE rt;
            int iDx = 0;
            const int cmdLen = 7;

            if (data.Length < cmdLen) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            // The payload length is the big-endian 16-bit value in bytes 14–15: 0x01, 0x04 gives
            // 260. The copy starts at 16 + iDx, so at byte 29 for the default offset. Array.Copy
            // throws ArgumentException if that many bytes are not left in recv.
            keyslots = new byte[(recv[14] * 256) + recv[15]];

            Array.Copy(recv, 16 + iDx, keyslots, 0, keyslots.Length);

            return rt;
        }


        /// <summary>
        /// Query the information of specified key slot.
        /// Index 0=TDES KEK, 1=TDES, 2=AES, 3=TDES (INJECTED), 4=AES (INJECTED)
        /// </summary>
        /// <param name="index">Index type</param>
        /// <param name="slot">Slot number</param>
        /// <param name="keyslot">Key information</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getKeySlotInfo(int index, int slot, ref byte[] keyslot)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[5];
            RETURN_CODE rt;
            int iDx = 0;
            const int cmdLen = 5;

            if (index != 0 && index != 1 && index != 2 && index != 3 && index != 4)
                return RETURN_CODE.NOT_SUPPORT_RC;

            // The slot range is checked only for index 1 and 2. For those, 0–15 is sent, 16–19
            // gives NOT_SUPPORT_RC and anything else gives INVALID_DATA_RC. For other indexes the
            // slot is not checked, and the byte cast keeps only the low 8 bits (300 becomes 44).
            if (index == 1 || index == 2)
            {
                if (slot < 0 || slot > 19)
                    return RETURN_CODE.INVALID_DATA_RC;
                if (slot >= 16)
                    return RETURN_CODE.NOT_SUPPORT_RC;
            }

            // Index and slot go at fixed positions 1 and 3 of the five-byte payload; positions 0,
            // 2 and 4 stay zero.
            data[1] = (byte)index;
            data[3] = (byte)slot;

            if (recv.Length < cmdLen) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;
            
            //error handling - internal command
            {
                iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            keyslot = new byte[(recv[14] * 256) + recv[15]];

            Array.Copy(recv, 16 + iDx, keyslot, 0, keyslot.Length);

            return rt;
        }

        /// <summary>
        /// Set the MAC address used for Ethernet communications.
        /// </summary>
        /// <param name="address">MAC address of the device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setEthernetMACAddress(byte[] address)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[6];
            RETURN_CODE rt;
            bool hexData = true;
            int iDx = 0;

            // Exactly six bytes are required. A null address is rejected here before Array.Copy
            // could throw.
            if (address == null || address.Length != 6) return RETURN_CODE.INVALID_DATA_RC;
            Array.Copy(address, 0, data, 0, 6);

            if (data.Length < 3) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, hexData, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            rt = RETURN_CODE.RETURN_CODE_SUCCESS;

            return rt;
        }

        /// <summary>
        /// Query the MAC address used for Ethernet communications.
        /// </summary>
        /// <param name="address">MAC address of the device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getEthernetMACAddress(ref byte[] address, string ip)
        {
            // A null or empty ip falls back to IDT_Device._ip, both for choosing the comm and as
            // the instance key.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_getMACAddress(ref address, 0x12, ip, comm);
        }
        public static RETURN_CODE config_getWiFiMACAddress(ref byte[] address, string ip)
        {
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_getMACAddress(ref address, 0x22, ip, comm);
        }
        public static RETURN_CODE config_getBLEMACAddress(ref byte[] address, string ip)
        {
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_getMACAddress(ref address, 0x42, ip, comm);
        }
        /// <summary>
        /// Shared by the three MAC getters; only the option byte differs. It runs on the comm
        /// chosen for the caller's ip.
        /// </summary>
        private RETURN_CODE config_getMACAddress(ref byte[] address, byte option, string ip, IDTechComm comm)
        {
            byte[] recv = new byte[32];
            RETURN_CODE rt;
            bool hexData = true;

            byte[] data = new byte[1] { option };

            byte[] send = new byte[6];
            send = Common.grsiP2Command(0x33, 0x33, data);

            if (send.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = comm.executeCommand(send, ref recv, hexData, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                int iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            address = new byte[6];

            // The MAC is always read from byte 17 whatever iDx is, so the reply needs at least 23
            // bytes or Array.Copy throws.
            Array.Copy(recv, 17, address, 0, 6);

            return rt;
        }
        /// <summary>
        /// Accepts only '0'–'9', unlike char.IsDigit, which also accepts other Unicode digits. An
        /// empty string returns true, so callers must reject empty input themselves.
        /// </summary>
        private static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }
        public static RETURN_CODE config_setBluetoothParameters(string name, string oldPW, string newPW)
        {
            bool proceed = true;
            // Passing all three as null sends the command with no payload. Any other mix of nulls
            // is rejected by the checks below.
            if (name == null && oldPW == null && newPW == null)
                proceed = false;
            byte[] recv = new byte[128];
            byte[] send = new byte[128];
            RETURN_CODE rt;
            int rptr;

            byte[] data = null;

            if (proceed == true)
            {
                // Name must be 1–20 chars. Each PIN must be 1–6 chars of ASCII '0'–'9' only.
                if (name == null || name.Length == 0 || name.Length > 20)
                    return RETURN_CODE.INVALID_DATA_RC;
                if (oldPW == null || oldPW.Length == 0 || oldPW.Length > 6)
                    return RETURN_CODE.INVALID_DATA_RC;
                if (newPW == null || newPW.Length == 0 || newPW.Length > 6)
                    return RETURN_CODE.INVALID_DATA_RC;

                if (IsDigitsOnly(oldPW) == false)
                    return RETURN_CODE.INVALID_DATA_RC;
                if (IsDigitsOnly(newPW) == false)
                    return RETURN_CODE.INVALID_DATA_RC;

                // Payload layout is name, one space, old PIN, then new PIN with no separator
                // between the two PINs. "Dev", "1234" and "5678" give 1 + 3 + 4 + 4 = 12 bytes:
                // "Dev 12345678".
                int lenData = 1 + name.Length + oldPW.Length + newPW.Length;
                data = new byte[lenData];

                int i = 0;
                byte[] b;

                b = System.Text.Encoding.ASCII.GetBytes(name);
                Array.Copy(b, 0, data, i, b.Length);
                i += b.Length;

                data[i++] = (byte)0x20;

                b = System.Text.Encoding.ASCII.GetBytes(oldPW);
                Array.Copy(b, 0, data, i, b.Length);
                i += b.Length;

                b = System.Text.Encoding.ASCII.GetBytes(newPW);
                Array.Copy(b, 0, data, i, b.Length);
                i += b.Length;
            }

            send = Common.grsiP2Command(0x01, 0x11, data);

            if (send.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(send, ref recv, false, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                rptr = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        rptr = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + rptr] > 0)
                    return Common.getIDGError(recv[17], recv[18 + rptr]);
            }

            rt = RETURN_CODE.RETURN_CODE_SUCCESS;

            return rt;
        }

        /// <summary>
        /// Set the network configuration used for Wi-Fi or Bluetooth communication on the device.
        /// </summary>
        /// <param name="isStatic">true = use the following static information for wireless communication. false = use DHCP</param>
        /// <param name="address">IP address to use on current network</param>
        /// <param name="subnet">Subnet to use on current network</param>        
        /// <param name="gateway">Gateway to use on current network</param>
        /// <param name="dns">DNS address</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setNetworkConfiguration(bool isStatic, string address, string subnet, string gateway, string dns)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];
            string s = "00";

            if (isStatic == true)
            {
                if (address == null)
                    address = "";
                if (subnet == null)
                    subnet = "";
                if (gateway == null)
                    gateway = "";
                if (dns == null)
                    dns = "";
                s = "FF" + "," + address + "," + subnet + "," + gateway + "," + dns + ",";
            }

            data = Common.grsiP2Command(0x01, 0x21, System.Text.Encoding.ASCII.GetBytes(s));

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                int iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            return rt;
        }

        /// <summary>
        /// Set the wi-fi configuration used for wi-fi communication on the device.
        /// </summary>
        /// <param name="mode">Wireless mode</param>
        /// <param name="ssid">Service set identifier</param>
        /// <param name="password">Password the encapsulates upto 63 ASCII characters. Default not set.</param>
        /// <param name="address">IP address to use on current network</param>
        /// <param name="subnet">Subnet to use on current network</param>        
        /// <param name="gateway">Gateway to use on current network</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setWifiConfig(string mode, string ssid, string password, string address, string subnet, string gateway)
        {
            if (ssid.Length == 0 || ssid.Length > 20 || password.Length == 0 || password.Length > 63 || address.Length == 0 || address.Length > 15 || subnet.Length == 0 || subnet.Length > 15 || gateway.Length == 0 || gateway.Length > 15)
            {
                return RETURN_CODE.INVALID_DATA_RC;
            }

            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            // Every field is followed by a comma, in this fixed order with mode first. A comma
            // inside a field would shift every later field.
            string s = mode + "," + ssid + "," + password + "," + address + "," + subnet + "," + gateway + ",";

            data = Common.grsiP2Command(0x11, 0x21, System.Text.Encoding.ASCII.GetBytes(s));

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                int iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }


            return rt;
        }

        public static RETURN_CODE config_getWifiConfig(ref byte mode, ref string ssid, ref string password, ref string address, ref string subnet, ref string gateway)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            data = Common.grsiP2Command(0x11, 0x22, recv);

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                int iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            rt = RETURN_CODE.RETURN_CODE_SUCCESS;

            // Retrieves the total length of the tlv in bytes
            int dataLength = recv[14] * 256 + recv[15];
            // A zero-length payload returns success with every ref argument unchanged.
            if (dataLength == 0)
                return rt;
            // Mode is one byte at 16. After it come up to five NUL-terminated strings starting at
            // byte 17.
            mode = recv[16];
            int startIndex = 17;
            int endIndex = 18;

            string[] strs = new string[5];
            int index = 0;

            while (endIndex < recv.Length && index < strs.Length)
            {
                while (endIndex < recv.Length && recv[endIndex] != 0)
                {
                    endIndex++;
                }
                byte[] b = new byte[endIndex - startIndex];
                Array.Copy(recv, startIndex, b, 0, b.Length);
                endIndex++;
                startIndex = endIndex;
                // The bytes are written as hex text and parsed back one pair at a time, so each
                // byte becomes the char with the same code. 0x41 becomes "41 " and then 'A'.
                System.Text.StringBuilder hex = new System.Text.StringBuilder(b.Length * 3);
                foreach (byte die in b)
                    hex.AppendFormat("{0:x2} ", die);
                String binaryString = hex.ToString();

                string result = string.Empty;
                for (int i = 0; i < binaryString.Length; i+=3)
                {
                    string singleDigit = string.Empty;
                    singleDigit = binaryString.Substring(i, 2);
                    uint num = System.Convert.ToUInt32(singleDigit, 16);
                    char c = System.Convert.ToChar(num);
                    result+=c.ToString();
                }

                strs[index] = result;
                index++;

            }

            // The scan stops at the end of recv. Strings it never reached are left null in strs
            // and are assigned as null.
            ssid = strs[0];
            password = strs[1];
            address = strs[2];
            subnet = strs[3];
            gateway = strs[4];

            return rt;
        }

        public static RETURN_CODE config_setWirelessWorkMode(string mode)
        {
            byte[] recv = new byte[512];
            byte[] data;
            RETURN_CODE rt;
            int iDx = 0;

            data = Common.grsiP2Command(0x11, 0x23, System.Text.Encoding.ASCII.GetBytes(mode + ","));

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }


            return rt;
        }

        public static RETURN_CODE config_getWirelessWorkMode(ref byte mode)
        {
            byte[] recv = new byte[512];
            byte[] data;
            RETURN_CODE rt;
            int iDx = 0;

            data = Common.grsiP2Command(0x11, 0x24); 

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            rt = RETURN_CODE.RETURN_CODE_SUCCESS;

            mode = recv[16];

            return rt;
        }

        /// <summary>
        /// Query the network configuration used for Wi-Fi or Bluetooth communications on the device.
        /// </summary>
        /// <param name="isStatic">true = using static IP address. false = using DHCP</param>
        /// <param name="address">IP address in use on current network. ("None" if DHCP is enabled)</param>
        /// <param name="subnet">Subnet address in use on current network. ("None" if DHCP is enabled)</param>        
        /// <param name="gateway">Gateway address in use on current network. ("None" if DHCP is enabled)</param>
        /// <param name="dns">DNS address used to contact server. ("None" if DHCP is enabled)</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getNetworkConfiguration(ref bool isStatic, ref string address, ref string subnet, ref string gateway, ref string dns)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            data = Common.grsiP2Command(0x01, 0x22, recv); 

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, Common.comType_bulk, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            //error handling - internal command
            {
                int iDx = 13;
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            rt = RETURN_CODE.RETURN_CODE_SUCCESS;

            // Only 0xFF at byte 16 means static, matching the "FF" sent by
            // config_setNetworkConfiguration. Every other value is read as DHCP.
            isStatic = recv[16] == 0xFF;

            // The length is big-endian in bytes 13–14, less 4: 0x00, 0x40 gives 60 bytes copied
            // from byte 15. A stored length below 4 makes the array size negative, and the
            // allocation throws.
            int iLen = recv[13] * 256 + recv[14] - 4;
            byte[] s = new byte[iLen];
            Array.Copy(recv, 15, s, 0, s.Length);
            for (int i = 0; i < s.Length; ++i)
                if (s[i] == '\0') s[i] = (byte)' ';
            string networkString = System.Text.Encoding.UTF8.GetString(s);

            char[] commaDelimiter = { ',' };
            string[] items = networkString.Split(commaDelimiter);

            // Every field ends with a comma, so Split gives one trailing empty item:
            // "a,b,c,d,".Split(',') has five items. That is why dns needs at least six items.
            // Fields not reached keep the caller's values.
            if (items.Length >= 5) address = items[0];
            if (items.Length >= 5) subnet = items[1];
            if (items.Length >= 5) gateway = items[2];
            if (items.Length >= 6) dns = items[3];

            return rt;
        }

        /// <summary>
        /// Configures the masking of PAN, excluding out-of-band communications such as encrypted and on 26-01 / 27-01 response you can.
        /// </summary>
        /// <param name="prePAN">Configures the number of PAN numbers that are not encrypted at the front of a PAN. Default is 0. Valid input is 0 to 6.</param>
        /// <param name="postPAN">Configures the number of PAN numbers that are not encrypted at the end of a PAN. Default is 4. Valid input is 0 to 4.</param>
        /// <param name="asciiMask">Configures the ASCII value that masks in-between unencrypted PAN numbers. Default is space. Valid input is 0x20 to 0x7E, except 0x25 due to its use as an escape character.</param>
        /// <param name="hexMask">Configures the hex value that masks in-between unencrypted PAN numbers. Default is ‘F’. Valid input is hex characters 0x30 to 0x39 and 0x41 to 0x46.</param>
        /// <param name="maskExp">Configures the masking of Track 2 Exp Date: false= disable masking, true = enabled masking. Default is ‘disabled’.</param>
        /// <param name="ip">IP address of the device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp, string ip = "")
        {
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_setMasking(prePAN, postPAN, asciiMask, hexMask, maskExp, ip, comm);
        }
        private RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp, string ip, IDTechComm comm)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[256];

            RETURN_CODE rt;

            // Ranges: prePAN 0–6, postPAN 0–4, asciiMask 0x20–0x7E, hexMask 0x30–0x46.
            if (prePAN < 0 || prePAN > 6)
                return RETURN_CODE.INVALID_DATA_RC;
            if (postPAN < 0 || postPAN > 4)
                return RETURN_CODE.INVALID_DATA_RC;

            if (asciiMask < 0x20 || asciiMask > 0x7e)
                return RETURN_CODE.INVALID_DATA_RC;
            if (hexMask < 0x30 || hexMask > 0x46) /* Supports 0x30 to 0x39 and 0x41 to 0x46. */
                return RETURN_CODE.INVALID_DATA_RC;

            // The first byte is 0x01, or 0x81 when expiry masking is on. config_getMasking treats
            // only 0x81 as enabled.
            byte[] input = new byte[5] { 0x01, prePAN, postPAN, asciiMask, hexMask };
            if (maskExp)
                input[0] = (byte)0x81;

            data = Common.grsiP2Command(0x01, 0x41, input);

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = comm.executeCommand(data, ref recv, false, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            // The reply must be exactly four bytes starting with 0x57. Bytes 2 and 3 carry the
            // error pair, and a nonzero byte 3 is an error.
            if (recv.Length != 4 || recv[0] != 0x57)
                return RETURN_CODE.INVALID_DATA_RC;

            if (recv[3] > 0)
                return Common.getIDGError(recv[2], recv[3]);

            return rt;
        }

        /// <summary>
        /// Query the current sensitive data masking configuration.
        /// </summary>
        /// <param name="prePAN">Configures the number of PAN numbers that are not encrypted at the front of a PAN. Default is 0. Valid input is 0 to 6.</param>
        /// <param name="postPAN">Configures the number of PAN numbers that are not encrypted at the end of a PAN. Default is 4. Valid input is 0 to 4.</param>
        /// <param name="asciiMask">Configures the ASCII value that masks in-between unencrypted PAN numbers. Default is space. Valid input is 0x20 to 0x7E, except 0x25 due to its use as an escape character.</param>
        /// <param name="hexMask">Configures the hex value that masks in-between unencrypted PAN numbers. Default is ‘F’. Valid input is hex characters 0x30 to 0x39 and 0x41 to 0x46.</param>
        /// <param name="maskExp">Configures the masking of Track 2 Exp Date: false= disable masking, true = enabled masking. Default is ‘disabled’.</param>
        /// <param name="ip">IP address of the device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask, ref bool maskExp, string ip = "")
        {
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_getMasking(ref prePAN, ref postPAN, ref asciiMask, ref hexMask, ref maskExp, ip, comm);
        }
        private RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask, ref bool maskExp, string ip, IDTechComm comm)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[8];
            RETURN_CODE rt;

            data = Common.grsiP2Command(0x01, 0x42);
            
            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = comm.executeCommand(data, ref recv, false, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            // A reply shorter than four bytes gives BUFFER_TOO_SMALL_RC, and one not starting with
            // 0x57 gives NOT_SUPPORT_RC.
            if (recv == null || recv.Length < 4)
                return RETURN_CODE.BUFFER_TOO_SMALL_RC;
            if (recv[0] != 0x57)
                return RETURN_CODE.NOT_SUPPORT_RC;
            if (recv[3] > 0)
                return Common.getIDGError(recv[2], recv[3]);

            // The TLV length is big-endian in bytes 1–2, and the TLV data starts at byte 4. 0x00,
            // 0x0F copies 15 bytes.
            int tlvLen = recv[1]*256 + recv[2];
            byte[] tlvBuffer = new byte[tlvLen];
            Array.Copy(recv, 4, tlvBuffer, 0, tlvLen);

            Dictionary<string, string> dict = Common.processTLVUnencrypted(tlvBuffer, false);

            // Tag "30" must hold exactly 10 hex chars, that is five bytes in the same order as the
            // setter payload. Any other length leaves the ref arguments unchanged.
            if (dict.ContainsKey("30"))
            {
                string str = dict["30"];
                if (str.Length == 10)
                {
                    byte[] maskingValues = Common.getByteArray(str);
                    prePAN = maskingValues[0];
                    postPAN = maskingValues[1];
                    asciiMask = maskingValues[2];
                    hexMask = maskingValues[3];
                    maskExp = (maskingValues[4] == 0x81);
                }
            }
            else
            {
                prePAN = 0;
                postPAN = 4;
                asciiMask = 0x20;
                hexMask = 0x46;
                maskExp = false;
            }

            return rt;
        }

        /// <summary>
        /// Set the format of the track data read by the device.
        /// </summary>
        /// <param name="option">ISO/ABA = 0, AAMVA = 2, Raw Data = 4, Encrypted Track Data only = 5, Encrypted Raw Data only = 6</param>
        /// <param name="ip">IP address of the device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setTrackFormat(byte option, string ip = "")
        {
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_setTrackFormat(option, ip, comm);
        }
        private RETURN_CODE config_setTrackFormat(byte option, string ip, IDTechComm comm)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[8];
            RETURN_CODE rt;

            if (option < 0 || option > 6)
                return RETURN_CODE.INVALID_DATA_RC;

            // The option goes at position 5 of an eight-byte payload whose other bytes are zero.
            data[5] = option;

            data = Common.grsiP2Command(0x01, 0x43, data);

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = comm.executeCommand(data, ref recv, false, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv.Length != 4 || recv[0] != 0x57)
                return RETURN_CODE.INVALID_DATA_RC;

            if (recv[3] > 0)
                return Common.getIDGError(recv[2], recv[3]);

            return rt;
        }

        /// <summary>
        /// Query the type of track data formatting for MSR data.
        /// </summary>
        /// <param name="option">ISO/ABA = 0, AAMVA = 2, Raw Data = 4, Encrypted Track Data only = 5, Encrypted Raw Data only = 6</param>
        /// <param name="ip">IP address of the device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getTrackFormat(ref byte option, string ip = "")
        {
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_getTrackFormat(ref option, ip, comm);
        }
        private RETURN_CODE config_getTrackFormat(ref byte option, string ip, IDTechComm comm)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[8];
            RETURN_CODE rt;

            data = Common.grsiP2Command(0x01, 0x44);
            
            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = comm.executeCommand(data, ref recv, false, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv == null || recv.Length < 4)
                return RETURN_CODE.BUFFER_TOO_SMALL_RC;
            if (recv[0] != 0x57)
                return RETURN_CODE.NOT_SUPPORT_RC;
            if (recv[3] > 0)
                return Common.getIDGError(recv[2], recv[3]);

            int tlvLen = recv[1] * 256 + recv[2];
            byte[] tlvBuffer = new byte[tlvLen];
            Array.Copy(recv, 4, tlvBuffer, 0, tlvLen);

            Dictionary<string, string> dict = Common.processTLVUnencrypted(tlvBuffer, false);

            // Tag "61" must be exactly two hex chars (one byte). If the tag is missing the option
            // is 0; if it has any other length the option is left unchanged.
            if (dict.ContainsKey("61"))
            {
                string str = dict["61"];
                if (str.Length == 2)
                {
                    byte[] maskingValues = Common.getByteArray(str);
                    option = maskingValues[0];
                }
            }
            else
                 option = 0;

            return rt;
        }

        public static RETURN_CODE config_setWhiteList(byte[] data, string ip = "")
        {
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_setWhiteList(data, ip, comm);
        }
        /// <summary>
        /// Three commands run in a fixed order: 0x61 with 256 zero bytes, then 0x62 with the
        /// caller's blob, then 0x63 with a 256-byte payload whose byte 2 is 1. The first failure
        /// returns at once, so later steps are not sent.
        /// </summary>
        private RETURN_CODE config_setWhiteList(byte[] blob, string ip, IDTechComm comm)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            RETURN_CODE rt;

            data = Common.grsiP2Command(0x11, 0x61, new byte[256]);

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = comm.executeCommand(data, ref recv, false, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv.Length != 4 || recv[0] != 0x57)
                return RETURN_CODE.INVALID_DATA_RC;

            if (recv[3] > 0)
                return Common.getIDGError(recv[2], recv[3]);

            // One-second pause after each of the first two steps, so a successful call takes at
            // least two seconds.
            Common.pause(1000);



            data = Common.grsiP2Command(0x11, 0x62, blob);
            rt = comm.executeCommand(data, ref recv, false, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv.Length != 4 || recv[0] != 0x57)
                return RETURN_CODE.INVALID_DATA_RC;

            if (recv[3] > 0)
                return Common.getIDGError(recv[2], recv[3]);

            Common.pause(1000);

            int dataToSend = 0x11;
            int valueToSend = 0x63;

            data = new byte[256];
            data[2] = 1;
            data = Common.grsiP2Command((byte)dataToSend, (byte)valueToSend, data);
            rt = comm.executeCommand(data, ref recv, false, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv.Length != 4 || recv[0] != 0x57)
                return RETURN_CODE.INVALID_DATA_RC;

            if (recv[3] > 0)
                return Common.getIDGError(recv[2], recv[3]);

            return rt;
        }

        public static RETURN_CODE config_getWhiteList(ref Dictionary<string, string> data, string ip = "")
        {
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_getWhiteList(ref data, ip, comm);
        }
        private RETURN_CODE config_getWhiteList(ref Dictionary<string, string> blob, string ip, IDTechComm comm)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            RETURN_CODE rt;

            data = Common.grsiP2Command(0x11, 0x64);
            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = comm.executeCommand(data, ref recv, false, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv.Length != 4 || recv[0] != 0x57)
                return RETURN_CODE.INVALID_DATA_RC;

            if (recv[3] > 0)
                return Common.getIDGError(recv[2], recv[3]);

            // On success the caller's dictionary is replaced with a new one, and any earlier
            // content is dropped.
            blob = new Dictionary<string, string>();
            
            if (recv[2] != 0xFF || recv[3] != 0x00)
            {
                int recPointer = 4;
                int tpRx = recv[recPointer++];
                if (tpRx == 0x82)
                    tpRx = recv[recPointer++];
                if (tpRx == 0x81)
                {
                    tpRx = recv[recPointer++] * 256 + recv[recPointer++];
                }
                byte[] tlvBuffer = new byte[tpRx];
                Array.Copy(recv, recPointer, tlvBuffer, 0, tpRx);

                recPointer = 0;

                while (recPointer < tpRx)
                {
                    if (tlvBuffer[recPointer] == 0x12)
                    {
                        int tag = tlvBuffer[recPointer + 1];
                        int tagDataLength = tlvBuffer[recPointer + 2] - 2 - tag;
                        byte[] tagBuf = new byte[tag];
                        byte[] tagDataBuf = new byte[tagDataLength];
                        Array.Copy(tlvBuffer, recPointer + 3, tagBuf, 0, tag);
                        Array.Copy(tlvBuffer, recPointer + 3 + 1 + tag, tagDataBuf, 0, tagDataLength);
                        string hexTag = Common.getHexStringFromBytes(tagBuf);
                        if (blob.ContainsKey(hexTag) == false)
                            blob.Add(hexTag, Common.getHexStringFromBytes(tagDataBuf));
                    }
                    else
                    {
                        int tag = tlvBuffer[recPointer + 1];
                        byte[] tagBuf = new byte[tag];
                        Array.Copy(tlvBuffer, recPointer + 2, tagBuf, 0, tag);
                        string hexTag = Common.getHexStringFromBytes(tagBuf);

                        if (blob.ContainsKey(hexTag) == false)
                            blob.Add(hexTag, "");
                    }

                    
                    recPointer += tlvBuffer[recPointer + 1] + 2;
                }

            }
            return rt;
        }

        /// <summary>
        /// Set the date on the device.
        /// </summary>
        /// <param name="year">Year of device</param>
        /// <param name="month">Month of device</param>
        /// <param name="day">Year of device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setDate(int year, int month, int day)
        {
            byte[] data = null;

            // Day is checked only against 1–31, not against the length of the month.
            if (year < 2000 || year > 2099)
                return RETURN_CODE.INVALID_DATA_RC;
            if (month < 1 || month > 12)
                return RETURN_CODE.INVALID_DATA_RC;
            if (day < 1 || day > 31)
                return RETURN_CODE.INVALID_DATA_RC;

            byte[] hexData = new byte[7] { 0x33, 0x3B, 0x43, 0x2F, 0x30, 0x3B, 0x3F };

            if (hexData.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            // The year is split into century and two-digit year, each passed through DecToBcd:
            // 2024 gives 20 at index 4 and 24 at index 2. Indexes 0, 5 and 6 keep the template
            // bytes.
            hexData[4] = Common.DecToBcd((byte)(year / 100));
            hexData[2] = Common.DecToBcd((byte)(year % 100));
            hexData[3] = Common.DecToBcd((byte)(month));
            hexData[1] = Common.DecToBcd((byte)(day));

            RETURN_CODE rt = IDTechComm.sendCommand(hexData, ref data, false, "");

            if (data.Length != 2) return RETURN_CODE.INVALID_DATA_RC;
            if (data[0] == 0x57 && data.Length > 5 && data[5] == 0xFF)
                return RETURN_CODE.FAIL_RC;

            //error handling - internal command
            {
                int iDx = 13;
                if (data.Length > 8)
                {
                    if (data[4] == 0x57 && data[8] == 0x07)
                        iDx = 0;
                }
                if (data.Length > 18 + iDx && data[13 + iDx] > 0)
                    return Common.getIDGError(data[17], data[18 + iDx]);
            }

            return rt;
        }

        /// <summary>
        /// Query the date on the device.
        /// </summary>
        /// <param name="year">Year of device</param>
        /// <param name="month">Month of device</param>
        /// <param name="day">Year of device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getDate(ref int year, ref int month, ref int day)
        {
            byte[] recv = new byte[512];
            byte[] data = null;

            if (recv.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(recv, ref data, false, "");
            
            if (data.Length < 8) return RETURN_CODE.INVALID_DATA_RC;
            if (data[4] == 0x47 && data.Length > 8 && data[8] == 0x03)
                return RETURN_CODE.FAIL_RC;

            //error handling - internal command
            {
                int iDx = 13;
                if (data.Length > 8)
                {
                    if (data[4] == 0x57 && data[8] == 0x07)
                        iDx = 0;
                }
                if (data.Length > 18 + iDx && data[13 + iDx] > 0)
                    return Common.getIDGError(data[17], data[18 + iDx]);
            }

            // Century, year, month and day are at bytes 22–25; century 20 and year 24 give 2024.
            // With 25 bytes or fewer the ref arguments stay unchanged and rt is returned.
            if (data.Length > 25)
            {
                byte centuryb = data[22];
                byte yearb = data[23];
                byte monthb = data[24];
                byte dayb = data[25];

                year = Common.BcdToDec(centuryb) * 100 + Common.BcdToDec(yearb);
                month = Common.BcdToDec(monthb);
                day = Common.BcdToDec(dayb);
            }

            return rt;
        }

        /// <summary>
        /// Set the time on the device.
        /// </summary>
        /// <param name="hour">Hour of device</param>
        /// <param name="minute">Minute of device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setTime(int hour, int minute)
        {
            byte[] data = null;

            // Hour must be 0–23 and minute 0–59; the values are checked before anything is sent.
            if (hour < 0 || hour > 23)
                return RETURN_CODE.INVALID_DATA_RC;
            if (minute < 0 || minute > 59)
                return RETURN_CODE.INVALID_DATA_RC;

            byte[] hexData = new byte[5] { 0x2F, 0x3F, 0x3B, 0x3C, 0x3F };

            if (hexData.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            // Only indexes 2 and 3 are replaced; the other template bytes are sent as they are.
            hexData[2] = Common.DecToBcd((byte)hour);
            hexData[3] = Common.DecToBcd((byte)minute);


            RETURN_CODE rt = IDTechComm.sendCommand(hexData, ref data, false, "");

            if (data.Length != 2) return RETURN_CODE.INVALID_DATA_RC;
            if (data[0] == 0x57 && data.Length > 5 && data[5] == 0xFF)
                return RETURN_CODE.FAIL_RC;

            //error handling - internal command
            {
                int iDx = 13;
                if (data.Length > 8)
                {
                    if (data[4] == 0x57 && data[8] == 0x07)
                        iDx = 0;
                }
                if (data.Length > 18 + iDx && data[13 + iDx] > 0)
                    return Common.getIDGError(data[17], data[18 + iDx]);
            }

            return rt;
        }

        /// <summary>
        /// Query the time on the device.
        /// </summary>
        /// <param name="hour">Hour of device</param>
        /// <param name="minute">Minute of device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getTime(ref int hour, ref int minute)
        {
            byte[] recv = new byte[512];
            byte[] data = null;

            if (recv.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(recv, ref data, false, "");
            
            if (data.Length < 8) return RETURN_CODE.INVALID_DATA_RC;
            if (data[4] == 0x47 && data.Length > 8 && data[8] == 0x03)
                return RETURN_CODE.FAIL_RC;

            //error handling - internal command
            {
                int iDx = 13;
                if (data.Length > 8)
                {
                    if (data[4] == 0x57 && data[8] == 0x07)
                        iDx = 0;
                }
                if (data.Length > 18 + iDx && data[13 + iDx] > 0)
                    return Common.getIDGError(data[17], data[18 + iDx]);
            }

            // Hour and minute are at bytes 20 and 21. With 22 bytes or fewer the ref arguments
            // stay unchanged.
            if (data.Length > 22)
            {
                byte hourb = data[20];
                byte minuteb = data[21];

                hour = Common.BcdToDec(hourb);
                minute = Common.BcdToDec(minuteb);
            }

            return rt;
        }

        /// <summary>
        /// Query the serial number.
        /// </summary>
        /// <param name="sNumber">Serial number (ASCII string)</param>
        /// <param name="ip">IP address of the device</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getSerialNumber(ref string sNumber, string ip)
        {
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.COMM_NOT_OPEN_RC;

            return classDict(ip).config_getSerialNumber(ref sNumber, ip, comm);
        }
        private RETURN_CODE config_getSerialNumber(ref string sNumber, string ip, IDTechComm comm)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[6];
            RETURN_CODE rt;
            bool hexData = true;

            data = Common.grsiP2Command(0x12, 0x34);

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = comm.executeCommand(data, ref recv, hexData, Common.comType_bulk);

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            int iDx = 13;
            //error handling - internal command
            {
                if (recv.Length > 8)
                {
                    if (recv[4] == 0x57 && recv[8] == 0x07)
                        iDx = 0;
                }
                if (recv != null && recv.Length > (13) && recv[13 + iDx] > 0)
                    return Common.getIDGError(recv[17], recv[18 + iDx]);
            }

            // The serial length is big-endian in bytes 14–15, and the text starts at 16 + iDx. All
            // spaces are removed afterwards, so "AB 12 34" becomes "AB1234".
            byte[] b = new byte[(recv[14] * 256) + recv[15]];

            Array.Copy(recv, 16 + iDx, b, 0, b.Length);

            sNumber = System.Text.Encoding.ASCII.GetString(b);
            sNumber = sNumber.Replace(" ", string.Empty);

            return rt;
        }

        /// <summary>
        /// Set a new serial number.
        /// </summary>
        /// <param name="serial">New serial number</param>
        /// <returns>Result of configuration call request</returns>
        private static RETURN_CODE config_setSerialNumber(string serial)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[10];

            RETURN_CODE rt;

            data = Common.grsiP2Command(0x12, 0x35, System.Text.Encoding.ASCII.GetBytes(serial));

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            rt = IDTechComm.sendCommand(data, ref recv, false, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv[4] == 0x57 && recv[8] == 0x07)
            {
                if (recv.Length == 10 || recv.Length == 12 && recv[8] == 0x03)
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }
            return rt;
        }

        /// <summary>
        /// Set the LED states for controlling MSR and/or ICC LEDs.
        /// </summary>
        /// <param name="firmwareControlMSRLED">true = Enable firmware control of MSR LED's</param>
        /// <param name="firmwareControlICCLED">true = Enable firmware control of ICC LED's (not supported on all models)</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = true)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];
            bool hexData = false;

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, hexData, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv[4] == 0x57 && recv[8] == 0x07)
            {
                if (recv.Length == 10 || recv.Length == 12 && recv[8] == 0x03)
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }
            else
            {
                // The local MSR LED control flag is updated only on the branch where the reply
                // does not match 0x57 at byte 4 and 0x07 at byte 8.
                bool ok = IDT_Device.setsoftwareControlMSRLED(firmwareControlMSRLED == true, "");
            }

            return rt;
        }

        /// <summary>
        /// Query the LED states for controlling MSR and ICC LEDs.
        /// </summary>
        /// <param name="firmwareControlMSRLED">true = MSR LED's are controlled by firmware</param>
        /// <param name="firmwareControlICCLED">true = ICC LED's are controlled by firmware</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];
            bool hexData = false;

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, hexData, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv[4] == 0x57 && recv[8] == 0x07)
            {
                if (recv.Length == 10 || recv.Length == 12 && recv[8] == 0x03)
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }
            else
            {

                // A nonzero byte 10 means firmware controls the MSR LED, and a nonzero byte 11
                // means the same for the ICC LED. Both results are also pushed into IDT_Device
                // state.
                if (recv[10] == 0x00)
                    firmwareControlMSRLED = false;
                else
                    firmwareControlMSRLED = true;

                if (recv[11] == 0x00)
                    firmwareControlICCLED = false;
                else
                    firmwareControlICCLED = true;

                bool ok = IDT_Device.setsoftwareControlMSRLED(firmwareControlMSRLED == true, "");
                
                IDT_Device.softwareControlICCLED = (firmwareControlICCLED == true);
            }

            return rt;
        }

        /// <summary>
        /// Set beeper to be controlled by linux or by application
        /// </summary>
        /// <param name="firmwareControlBeeper">true = Enable firmware control of MSR LED's</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];
            bool hexData = false;

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, hexData, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv[4] == 0x57 && recv[8] == 0x07)
            {
                if (recv.Length == 10 || recv.Length == 12 && recv[8] == 0x03)
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }
            else
            {
                bool ok = IDT_Device.setsoftwareControlBeeper(firmwareControlBeeper == true, "");
            }

            return rt;
        }

        public static RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];
            bool hexData = false;

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, hexData, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv[4] == 0x57 && recv[8] == 0x07)
            {
                if (recv.Length == 10 || recv.Length == 12 && recv[8] == 0x03)
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }
            else
            {

                // A reply of 10 bytes or fewer counts as the beeper not being under firmware
                // control.
                if (recv.Length <= 10 || recv[10] == 0x00)
                    firmwareControlBeeper = false;
                else
                    firmwareControlBeeper = true;

                bool ok = IDT_Device.setsoftwareControlBeeper(firmwareControlBeeper == true, "");
            }

            return rt;
        }

        /// <summary>
        /// Configures the encryption of track data and smart card data
        /// </summary>
        /// <param name="msr">Configure the encryption of track data. The default is disabled.</param>
        /// <param name="icc">Configure the encryption of smart card data. The default is disabled.</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv[4] == 0x57 && recv[8] == 0x07)
            {
                if (recv.Length == 10 || recv.Length == 12 && recv[8] == 0x03)
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }

            return rt;
        }

        /// <summary>
        /// Configures the encryption of track data and smart card data
        /// </summary>
        /// <param name="msr">Configure the encryption of track data. The default is disabled.</param>
        /// <param name="icc">Configure the encryption of smart card data. The default is disabled.</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            // A reply with 0x57 at byte 4, or of 18 bytes or more, is parsed as data. Other
            // replies end in the error-code branch.
            if (recv[4] != 0x57 && recv.Length < 18)
            {
                if (recv.Length == 10 || (recv.Length == 12 && recv[8] == 0x03))
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }
            else
            {

                byte recLen = recv[16];

                //Can be set to encrypt MSR data and ICC data,
                //or not encrypt MSR data and encrypt ICC data,
                //or encrypt MSR data and not encrypt ICC data
                if ((recLen & 0x06) == 0x06)
                {
                    msr = true;
                    icc = true;
                }
                else if ((recLen & 0x02) == 0x02)
                {
                    msr = false;
                    icc = true;
                }
                else if ((recLen & 0x04) == 0x04)
                {
                    msr = true;
                    icc = false;
                }
                IDT_Device.isMSREncryptionEnabled = msr;
            }

            return rt;
        }

        /// <summary>
        /// Set baudrate used by device.
        /// </summary>
        /// <param name="baud">Desired baudrate</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setBaudRate(int baud)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            IDT_DEVICE_Types devType = IDT_Device.getDeviceType();
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            DEVICE_INTERFACE_Types conn = IDT_Device.getConnectionType();
            int sPort = IDT_Device.getSerialPort();

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, "");

            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv[4] != 0x57 && recv.Length < 18)
            {
                if (recv.Length == 10 || (recv.Length == 12 && recv[8] == 0x03))
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }
            else
            {
                // Only a serial connection is reopened; other connection types just return rt. The
                // device must be closed before useSerialPort reopens it at the new rate index.
                if (conn == DEVICE_INTERFACE_Types.S_TYPE)
                {
                    bool ok = Profile.closeDevice(devType, conn, "");
                    
                    
                    int bnewValue = 0;

                    // Rate index: 9600→0, 14400→1, 19200→2, 28800→3, 38400→4, 57600→5, 115200→6,
                    // 230400→7, 460800→8. Any other baud leaves bnewValue at 0, so the port is
                    // reopened with the same index as 9600.
                    switch (baud)
                    {
                        case 9600:
                            bnewValue = 0;
                            break;
                        case 14400:
                            bnewValue = 1;
                            break;
                        case 19200:
                            bnewValue = 2;
                            break;
                        case 28800:
                            bnewValue = 3;
                            break;
                        case 38400:
                            bnewValue = 4;
                            break;
                        case 57600:
                            bnewValue = 5;
                            break;
                        case 115200:
                            bnewValue = 6;
                            break;
                        case 230400:
                            bnewValue = 7;
                            break;
                        case 460800:
                            bnewValue = 8;
                            break;
                    }
                    IDT_Device.useSerialPort(devType, protocol, sPort, bnewValue);
                }
            }

            return rt;
        }

        /// <summary>
        /// Query baudrate used by device.
        /// </summary>
        /// <param name="baud">Current baudrate</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getBaudRate(ref int baud)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv[4] != 0x57 && recv.Length < 18)
            {
                if (recv.Length == 10 || (recv.Length == 12 && recv[8] == 0x03))
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }
            else
            {
                baud = recv[10] + 1024;
            }

            return rt;
        }

        //BUTTON HANDLING
        /// <summary>
        /// Set the button handling on the device. This command can only be sent when the device is in bootloader mode.
        /// </summary>
        /// <param name="swipeVal">Sets the IO button configuration for gating a swipe. Value range in set 01 to FF.</param>
        /// <param name="doneVal">Sets the IO button configuration for gating done. Value range in set 01 to FF.</param>
        /// <param name="delay">Defines number of 100ms the button was held before taking action after device’s alert. Value range in set 00 to 64 (0 disables hold option).</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_setSwipeandDone(byte swipeVal, byte doneVal, byte delay)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            // Swipe and done values must be 0x01–0xFE, since 0x00 and 0xFF are rejected. The delay
            // is in 100 ms units, so 0x64 (100) is at most 10 seconds, and 0 turns the hold option
            // off.
            if (swipeVal == 0x00 || swipeVal == 0xFF)
                return RETURN_CODE.INVALID_DATA_RC;
            if (doneVal == 0x00 || doneVal == 0xFF)
                return RETURN_CODE.INVALID_DATA_RC;
            if (delay > 0x64)
                return RETURN_CODE.INVALID_DATA_RC;


            const int dataToSend = 0x18;
            const int valueToSend = 0x11;
            byte[] hexData = new byte[3] { swipeVal, doneVal, delay };

            data = Common.grsiP2Command(dataToSend, valueToSend, hexData);

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            if (recv[4] == 0x57 && recv[8] == 0x07)
            {
                if (recv.Length == 10 || recv.Length == 12 && recv[8] == 0x03)
                    return (RETURN_CODE)((recv[14] << 8) + recv[15]);
                else
                    return RETURN_CODE.RETURN_CODE_SUCCESS;
            }

            return rt;
        }

        //BUTTON HANDLING
        /// <summary>
        /// Query the button handling on the device.
        /// </summary>
        /// <param name="swipeVal">Current swipe button configuration</param>
        /// <param name="doneVal">Current done button configuration</param>
        /// <param name="delay">The current number of 100ms he button was held before taking action after the device’s alert.</param>
        /// <returns>Result of configuration call request</returns>
        public static RETURN_CODE config_getSwipeandDone(ref byte swipeVal, ref byte doneVal, ref byte delay)
        {
            byte[] recv = new byte[512];
            byte[] data = new byte[512];

            data = Common.grsiP2Command(0x01, 0x22);

            if (data.Length < 2) return RETURN_CODE.BUFFER_TOO_SMALL_RC;

            RETURN_CODE rt = IDTechComm.sendCommand(data, ref recv, false, "");
            
            if (rt > RETURN_CODE.RETURN_CODE_SUCCESS) return rt;

            // Each value is set only if the reply reaches its byte (16, 17 or 18). Otherwise the
            // ref argument keeps its value.
            if (recv.Length > 16) swipeVal = recv[16];
            if (recv.Length > 17) doneVal = recv[17];
            if (recv.Length > 18) delay = recv[18];

            return rt;
        }

        #endregion
    }
}
