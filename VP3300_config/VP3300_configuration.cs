/*
 * Configures and queries a reader device through the IDTechSDK transport. Each public static
 * method checks its arguments, builds a command byte array, sends it, and turns the reply into a
 * RETURN_CODE plus any ref outputs. It sends either through the static IDTechComm.sendCommand or
 * through a per-address IDTechComm returned by Profile.getComm. Methods that take an ip turn an
 * empty string into IDT_Device._ip, fetch the comm object, and forward to an instance method on
 * the object that classDict keeps per address under a lock. Replies are read as a status byte
 * followed by data; many methods move that status three bytes on when the reply starts with two
 * zero bytes, and turn a nonzero status into a code with Common.getIDGError. Some calls also copy
 * settings into IDT_Device, such as the LED, beeper and MSR encryption flags, and a baud change on
 * a COM port closes and reopens the serial port.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IDTechSDK;
using System.Diagnostics;
using System.Reflection;
using System.IO.Ports;

namespace VP3300_config
{
    /// <summary>
    /// Has no instance fields: both fields are static, and instances exist only so per-address
    /// calls can be routed through classDict to the instance overloads below.
    /// </summary>
    class IDTech_config
    {
        /// <summary>
        /// Maps an address key to its instance. It is created on the first classDict call and read
        /// or changed only while dictLock is held.
        /// </summary>
        static Dictionary<string, IDTech_config> _classDict = null;
        public IDTech_config()
        {

        }
        /// <summary>
        /// Serialises creation of, and lookups in, _classDict, so two threads asking for the same
        /// key at once get the same instance rather than each adding one.
        /// </summary>
        static System.Object dictLock = new System.Object();
        /// <summary>
        /// Returns the instance for an address and creates it on first use. When
        /// IDT_Device.singleClassInstance is set, every address shares the key
        /// "SingleClassInstance". A null or empty address uses the key "NoIP", so calls with null
        /// and with "" reach the same object. ContainsKey is checked inside the lock before Add, so
        /// a duplicate key never reaches Add.
        /// </summary>
        public static IDTech_config classDict(string ip)
        {
            #region Manage Objects
            lock (dictLock)
            {
                if (IDT_Device.singleClassInstance)
                    ip = "SingleClassInstance";

                if (ip == null || ip.Length == 0)
                    ip = "NoIP";

                if (_classDict == null)
                {
                    _classDict = new Dictionary<string, IDTech_config>();                    
                }
                if (!_classDict.ContainsKey(ip)) 
                {
                    IDTech_config obj = new IDTech_config();
                    _classDict.Add(ip, obj);
                    return obj;
                }
                else
                {
                    return _classDict[ip];
                }
            }
            #endregion
        }

        /// <summary>
        /// Get DLL version.
        /// </summary>
        public static string DLL_Version()
        {
            string nameVer;
            // Both values come from the file of the currently executing assembly, so they describe
            // this library's file rather than the calling program. A product name P and file
            // version V give the text "Name: P, Version: V".
            nameVer = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

            return string.Format("Name: {0}, Version: {1}", nameVer, version);
        }

        
        /// <summary>
        /// Get device model number.
        /// 
        /// Apply to: Unimag, Unimag II, Audiomag, Audiomag II, vp3300, vp3350, vp5300, vp5350, vp6300, vp6350
        /// 
        /// param mNumber - Model number
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// 
        /// Example:
        /// string mNumber;
        /// RETURN_CODE rt = config_getModelNumber(ref mNumber);
        /// Note: Use tlvParser class to query TLVs.
        /// </summary>
        public static RETURN_CODE config_getModelNumber(ref string mNumber)
        {
            var response = new byte[100];

            #region Send Command

            // A two-byte command sent without encryption. The reply buffer is passed by ref, so
            // sendCommand may hand back a different array, but only its return code is returned
            // here.
            var command = new byte[] { 0x53, 0x02 };

            bool encrypted = false;

            if (command.Length < 2)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, encrypted);
            #endregion

            return result;
        }
        /// <summary>
        /// Command for setting the PIN Key slot into which to place the encrypted PIN.
        /// Applies to VP5300 & VP3300
        /// 
        /// param slot (0,1): set the key slot that the pin key should be stored in during Secure Data Transaction (over SDK)
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setPINKeySlot(int slot)
        {
            var response = new byte[500];
            // Invalid slot
            if (slot < 0 || slot > 1)
                return RETURN_CODE.INVALID_INPUT_ERR;

            // Only slot 0 or 1 passes the range check above. The slot becomes the last byte of the
            // five-byte command, so slot 1 sends 53 10 03 01 01.
            var command = new byte[] { 0x53, 0x10, 0x03, 0x01, (byte)slot };

            if (command.Length < 5)
                return RETURN_CODE.INVALID_INPUT_ERR;
            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            // index is the offset of the status byte: 0 for a plain reply and 3 for a prefixed
            // one. Every later read of the status, and of the data after it, adds index so that
            // one parser handles both reply shapes.
            int index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            // A nonzero status byte ends the call with the code that Common.getIDGError builds
            // from response[1] and the byte after the status. A zero status falls through to
            // SDK_SUCCESS.
            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            result = RETURN_CODE.SDK_SUCCESS;

            return result;
        }

        /// <summary>
        /// Command to query the PIN Key slot into which the encrypted PIN will be placed.
        /// Applies to VP5300 & VP3300
        /// 
        /// param slot: 0,1
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_getPINKeySlot(ref int slot)
        {
            var response = new byte[50];

            var command = new byte[] { 0x53, 0x10 };

            if (command.Length < 2)
                return RETURN_CODE.INVALID_INPUT_ERR;
            // The read form of the same setting sends only the two command bytes, with no data,
            // and reads the slot back from the reply.
            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            int index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null)
            {
                if (response.Length > 1 && response[0 + index] != 0x00)
                    return Common.getIDGError(response[1], response[1 + index]);
            }

            // The slot is the byte two places after the status. With the three-byte prefix the
            // status is at 3 and the slot at 5; without it they are at 0 and 2. The status check
            // above runs first, so on a device error slot keeps the caller's value.
            slot = response[2 + index];

            return result;
        }

        /// <summary>
        /// Command for setting the Data Key slot
        /// 
        /// Applies to VP5300 & VP3300
        /// 
        /// param slot - Key mask = 1000 = 8 (key slot 3 only)
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setDataKeySlot(int slot)
        {
            var response = new byte[500];

            // Invalid slot
            if (slot < 0 || slot > 1)
                return RETURN_CODE.INVALID_INPUT_ERR;

            // Accepts the same 0 or 1 range as the PIN slot setter. The five-byte command differs
            // from it only in its second byte, so slot 0 sends 53 12 03 01 00.
            var command = new byte[] { 0x53, 0x12, 0x03, 0x01, (byte)slot };

            if (command.Length < 5)
                return RETURN_CODE.INVALID_INPUT_ERR;
            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            result = RETURN_CODE.SDK_SUCCESS;

            return result;
        }

        /// <summary>
        /// Command to query the Data Key slot that will be used During Secure Data Transactions. 
        /// 
        /// Applies to VP5300 & VP3300
        /// 
        /// param slot - 0x0 - 0x3
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_getDataKeySlot(ref int slot)
        {
            var response = new byte[50];

            var command = new byte[] { 0x53, 0x12 };

            if (command.Length < 2)
                return RETURN_CODE.INVALID_INPUT_ERR;
            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null)
            {
                if (response.Length > 1 && response[0 + index] != 0x00)
                    return Common.getIDGError(response[1], response[1 + index]);
            }

            // Runs only after the status check passes, so a device error leaves slot as the caller
            // passed it. The byte is taken at fixed offset 2.
            slot = response[2];

            return result;
        }



        /// <summary>
        /// Command to get a bitmask representing which key slots are filled (slots 0-3).
        /// 
        /// Applies to VP3300 & VP5300
        /// 
        /// The command returns a response containing the ordered key slots (serial, index),
        /// and which data keys are encrypted and filled with key in the order of key index (TDES followed by RSA).
        /// </summary>
        public static RETURN_CODE config_getStatusKeySlots(ref byte[] keyslots)
        {
            var response = new byte[50];

            var command = new byte[] { 0x53, 0x15 };

            if (command.Length < 2)
                return RETURN_CODE.INVALID_INPUT_ERR;

            // Sends the two-byte query with no data. The reply carries a status byte, one more
            // byte, a two-byte length and then that many data bytes, which are parsed below.
            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null)
            {
                if (response.Length > 1 && response[0 + index] != 0x00)
                    return Common.getIDGError(response[1], response[1 + index]);
            }

            // At least the status, one byte after it and the two length bytes must be present
            // before the length can be read: 4 bytes for a plain reply and 7 with the prefix.
            if (response.Length < 4 + index)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            // The length is big-endian: bytes 0x00 0x05 give 5 and 0x01 0x02 give 258. A length
            // that would run past the end of the buffer is rejected before anything is allocated.
            var keyslotsLength = response[2 + index] * 256 + response[3 + index];
            if (keyslotsLength > response.Length - 4 - index)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            keyslots = new byte[keyslotsLength];

            // The copy starts just after the length field. keyslots is replaced only here, so on
            // every error path the caller's array is left as it was.
            Array.Copy(response, 4 + index, keyslots, 0, keyslots.Length);

            return result;
        }



        /// <summary>
        /// Command to get a bitmask representing which key slots are filled (slots 0-3).
        /// 
        /// Applies to VP3300 & VP5300
        /// 
        /// The command returns a response containing the ordered key slots (serial, index),
        /// and which data keys are encrypted and filled with key in the order of key index (TDES followed by RSA).
        /// </summary>
        public static RETURN_CODE config_getKeySlotInfo(int index, int slot, ref byte[] keyslot)
        {
            // index must be 0, 1, 2 or 3. For index 1 or 2 the slot must be exactly 0: the 0-3
            // range check passes first, then any value other than 0 is rejected. Index 0 and 3
            // accept any slot, which the byte cast below truncates, so slot 260 is sent as 4.
            if (index != 0)
            {
                if (index != 1 && index != 2 && index != 3)
                {
                    return RETURN_CODE.INVALID_INPUT_ERR;
                }
            }

            if (index == 1 || index == 2)
            {
                if (slot < 0 || slot > 3)
                {
                    return RETURN_CODE.INVALID_INPUT_ERR;
                }

                if (slot != 0)
                {
                    return RETURN_CODE.INVALID_INPUT_ERR;
                }
            }

            // A six-byte command whose last two bytes are the index and slot; index 3 with slot 2
            // sends 53 17 03 02 03 02.
            var command = new byte[] { 0x53, 0x17, 0x03, 0x02, (byte)index, (byte)slot };

            var response = new byte[50];


            if (response.Length < 5)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            // index1 holds the prefix offset separately from the index parameter, which names the
            // key index being queried.
            var index1 = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index1 = 3;
                }
            }


            if (response != null)
            {
                if (response.Length > 1 && response[0 + index1] != 0x00)
                    return Common.getIDGError(response[1], response[1 + index1]);
            }

            if (response.Length < 4 + index1)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            // The data length is read big-endian from bytes 2 and 3 and checked against the space
            // left after offset 4+index1. keyslot is assigned only once every check has passed.
            var keyslotLength = response[2] * 256 + response[3];
            if (keyslotLength > response.Length - 4 - index1)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            keyslot = new byte[keyslotLength];

            Array.Copy(response, 4 + index1, keyslot, 0, keyslot.Length);

            return result;
        }

        /// <summary>
        /// Command for setting MAC address for device synchronization. 
        /// Applies to VP3300 & VP5300 (3.1.0+) & VP6300 (5.1.0+).
        /// 
        /// param address - New MAC address ({ 0x8c, 0xa6, 0xdf, 0, 0, 1 })
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setEthernetMACAddress(byte[] address)
        {

            var response = new byte[50];

            Boolean encrypted = false;


            // The address must be exactly six bytes. Null or any other length returns
            // INVALID_INPUT_ERR before anything is sent.
            if (address == null || address.Length != 6)
                return RETURN_CODE.INVALID_INPUT_ERR;

            // Fills all 18 bytes: offsets 0-7 are copied from initializeVector, offsets 8-11 hold
            // 53 18 02 06, and offsets 12-17 hold the six address bytes.
            var command = new byte[18];

            var initializeVector = new byte[8];
            Array.Copy(initializeVector, 0, command, 0, 8);
            command[8] = 0x53;
            command[9] = 0x18;
            command[10] = 0x02;
            command[11] = 0x06;
            Array.Copy(address, 0, command, 12, 6);

            if (command.Length < 18)
                return RETURN_CODE.INVALID_INPUT_ERR;


            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, encrypted, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            result = RETURN_CODE.SDK_SUCCESS;

            return result;
        }

        /// <summary>
        /// Command for querying MAC address for device synchronization. 
        /// Applies to VP3300 & VP5300 (3.1.0+) & VP6300 (5.1.0+).
        /// 
        /// param address - New MAC address ({ 0x8c, 0xa6, 0xdf, 0, 0, 1 })
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_getEthernetMACAddress(ref Byte[] address, string ip)
        {
            // An empty ip means the current device address, IDT_Device._ip. A null ip is passed on
            // unchanged, and classDict then files it under "NoIP".
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            // Profile.getComm picks the channel for the current device type, connection type and
            // address. If it returns null the call fails with DEVICE_COMM_ERR and the device is
            // never contacted.
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            // This wrapper passes option 0x00 to the shared query. config_getWiFiMACAddress and
            // config_getBLEMACAddress pass 0x01 and 0x02 and are otherwise the same.
            return classDict(ip).config_getMACAddress(ref address, 0x00, ip, comm);
        }

        /// <summary>
        /// Same steps as config_getEthernetMACAddress, with option byte 0x01 sent as the last
        /// command byte.
        /// </summary>
        public static RETURN_CODE config_getWiFiMACAddress(ref Byte[] address, string ip)
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            return classDict(ip).config_getMACAddress(ref address, 0x01, ip, comm);

        }

        /// <summary>
        /// Same steps as config_getEthernetMACAddress, with option byte 0x02 sent as the last
        /// command byte.
        /// </summary>
        public static RETURN_CODE config_getBLEMACAddress(ref Byte[] address, string ip)
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            return classDict(ip).config_getMACAddress(ref address, 0x02, ip, comm);

        }

        /// <summary>
        /// The instance query shared by the three MAC wrappers. It runs on the comm passed in, not
        /// on the static sendCommand, so the reply comes from the channel Profile.getComm chose for
        /// ip. The command is 53 19 01 followed by the option byte.
        /// </summary>
        RETURN_CODE config_getMACAddress(ref Byte[] address, byte option, string ip, IDTechComm comm)
        {
            var command = new byte[] { 0x53, 0x19, 0x01, option};

            var response = new byte[50];


            if (response.Length < 5)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = comm.executeCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            // Needs the status byte, one more byte and six address bytes: 8 bytes for a plain
            // reply and 11 with the prefix. The address starts two bytes after the status, and
            // address is replaced only once these checks pass.
            if (response.Length < 8 + index)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            address = new byte[6];
            Array.Copy(response, 2+index, address, 0, 6);
            return result;
        }

        /// <summary>
        /// Accepts only the ASCII characters '0' to '9', so other Unicode digit characters return
        /// false. An empty string returns true; the callers here check for a length of 6 before
        /// calling.
        /// </summary>
        static bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Command for setting Bluetooth configuration parameters. ( IPad Only)
        /// </summary>
        public static RETURN_CODE config_setBluetoothParameters(string name, string oldPW, string newPW)
        {
            // Passing all three arguments as null selects reset mode, which skips validation and
            // leaves data null. If only some of them are null, validation below fails with
            // INVALID_INPUT_ERR.
            Boolean reset = name == null && oldPW == null && newPW == null;

            var response = new byte[50];
            var command = new byte[50];

            byte[] data = null;

            if (!reset)
            {
                // The name must be 1-20 characters. Each password must be exactly six characters,
                // all ASCII digits.
                if (name == null || name.Length == 0 || name.Length > 20)
                    return RETURN_CODE.INVALID_INPUT_ERR;

                if (oldPW == null || oldPW.Length != 6)
                    return RETURN_CODE.INVALID_INPUT_ERR;
                if (newPW == null || newPW.Length != 6)
                    return RETURN_CODE.INVALID_INPUT_ERR;

                if (!IsDigitsOnly(oldPW))
                    return RETURN_CODE.INVALID_INPUT_ERR;
                if (!IsDigitsOnly(newPW))
                    return RETURN_CODE.INVALID_INPUT_ERR;

                // The size is the name, one newline and two six-digit passwords, that is 13 plus
                // the name length. For the name "ab" the bytes are 'a', 'b', '\n', the six old
                // digits and the six new digits, and index ends at 15, equal to data.Length.
                data = new byte[13 + name.Length];

                var index = 0;

                var temp = System.Text.Encoding.ASCII.GetBytes(name);

                Array.Copy(temp, 0, data, index, temp.Length);

                index += temp.Length;

                // Only the name is followed by a newline. The two passwords sit back to back with
                // no separator because each has a fixed length of six.
                data[index++] = (byte)'\n';

                temp = System.Text.Encoding.ASCII.GetBytes(oldPW);

                Array.Copy(temp, 0, data, index, temp.Length);

                index += temp.Length;

                temp = System.Text.Encoding.ASCII.GetBytes(newPW);
                Array.Copy(temp, 0, data, index, temp.Length);

                index += temp.Length;
            }

            if (command.Length < 10)
                return RETURN_CODE.INVALID_INPUT_ERR;

            // Whatever was built above, the reply handling below is the same as in the other
            // setters: the transport result first, then the status byte after the optional prefix.
            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index1 = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index1 = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index1] != 0x00)
                return Common.getIDGError(response[1], response[1 + index1]);

            result = RETURN_CODE.SDK_SUCCESS;

            return result;
        }

        public static RETURN_CODE config_setNetworkConfiguration(bool isStatic, string address, string subnet, string gateway, string dns)
        {
            var response = new byte[50];

            var command = new byte[50];


            if (isStatic)
            {
                // For a static setup, null fields become empty strings so the joined text keeps
                // one line per field. Address "a" with every other field null gives
                // "11\na\n\n\n\n".
                if (address == null)
                    address = "";
                if (subnet == null)
                    subnet = "";
                if (gateway == null)
                    gateway = "";
                if (dns == null)
                    dns = "";

                string data = "11\n" + address + "\n" + subnet + "\n" + gateway + "\n" + dns + "\n";
            }

            if (command.Length < 10)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            return result;
        }

        public static RETURN_CODE config_setWifiConfig(string mode, string ssid, string password, string address, string subnet, string gateway)
        {
            // Length limits are SSID 1-32, password 1-63, and address, subnet and gateway 1-15
            // characters each. mode is not checked. Reading Length on a null argument throws
            // NullReferenceException before anything is sent.
            if (ssid.Length == 0 || ssid.Length > 32 || password.Length == 0 || password.Length > 63 || address.Length == 0 || address.Length > 15 || subnet.Length == 0 || subnet.Length > 15 || gateway.Length == 0 || gateway.Length > 15)
                return RETURN_CODE.INVALID_INPUT_ERR;


            var response = new byte[50];

            var command = new byte[50];

            // The fields are joined in the order mode, SSID, password, address, subnet and
            // gateway, each followed by '\n'.
            string data = mode + "\n" + ssid + "\n" + password + "\n" + address + "\n" + subnet + "\n" + gateway + "\n";



            if (command.Length < 10)
                return RETURN_CODE.INVALID_INPUT_ERR;


            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            return result;
        }

        public static RETURN_CODE config_getWifiConfig(ref byte mode, ref string ssid, ref string password, ref string address, ref string subnet, ref string gateway)
        {
            var response = new byte[100];

            var command = new byte[50];

            if (command.Length < 10)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);


            result = RETURN_CODE.SDK_SUCCESS;

            // A zero data length in bytes 2 and 3 means there is nothing to read. The call then
            // succeeds and every ref output keeps its incoming value.
            if( response[2] * 256 + response[3] == 0)
                return result;

            // The mode byte is at offset 4 and the strings begin at offset 5. These positions are
            // fixed and do not add the prefix offset.
            mode = response[4];

            index = 5;

            var strStart = 5;

            var strings = new string[5];

            var strLoc = 0;

            // Splits up to five zero-terminated strings, in the order SSID, password, address,
            // subnet and gateway. If the buffer ends before a zero, the last string takes the rest
            // of the buffer and the loop stops.
            while (index < response.Length && strLoc < strings.Length)
            {
                while (index < response.Length && response[index] != 0)
                    index++;

                // The bytes between strStart and the terminating zero form one string, so two
                // adjacent zeros give an empty string.
                var bAddress = new byte[index - strStart];
                Array.Copy(response, strStart, bAddress, 0, bAddress.Length);

                index++;
                strStart = index;
                // Each byte is written as two hex digits and then parsed back into the char with
                // the same code, so every byte becomes one char with a value of 0-255. The bytes
                // 41 42 00 become "AB".
                var stringBuilder = new StringBuilder(bAddress.Length * 2);
                foreach (var b in bAddress){
                    stringBuilder.AppendFormat("{0:X2}", b);
                }
                string hex = stringBuilder.ToString();

                var text = String.Empty;
                for (var i = 0; i < hex.Length; i += 2)
                {
                    var unicode = Convert.ToChar(Convert.ToUInt32(hex.Substring(i, 2), 16));
                    text += unicode.ToString();
                }

                strings[strLoc] = text;

                strLoc++;
            }


            // If the buffer ran out before five strings were found, the unfilled entries are still
            // null and are assigned to their outputs as null.
            ssid = strings[0];
            password = strings[1];
            address = strings[2];
            subnet = strings[3];
            gateway = strings[4];

            return result;
        }

        public static RETURN_CODE config_setWirelessWorkMode(string mode)
        {
            var response = new byte[50];

            var command = new byte[50];


            if (command.Length < 10)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            return result;
        }
        public static RETURN_CODE config_getWirelessWorkMode(ref byte mode)
        {
            var response = new byte[50];

            var command = new byte[50];

            if (response.Length < 10)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            result = RETURN_CODE.SDK_SUCCESS;

            // The mode is read from fixed offset 4, and only after the status check passes, so a
            // device error leaves mode unchanged.
            mode = response[4];

            return result;
        }

        public static RETURN_CODE config_getNetworkConfiguration(ref bool isStatic, ref string address, ref string subnet, ref string gateway, ref string dns)
        {
            var response = new byte[100];

            var command = new byte[50];

            if (command.Length < 10)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            var index = 0;

            // Null replies, and replies shorter than 10 bytes, are rejected before any byte is
            // read, so the fixed offsets below up to 7+index are present.
            if (response == null || response.Length < 10)
                return RETURN_CODE.INVALID_RESPONSE_ERR;
            
            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response != null && response.Length > 1 && response[0 + index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            result = RETURN_CODE.SDK_SUCCESS;

            // isStatic is true when byte 5 is zero. It is set before the length checks, so it can
            // change even when the call then returns INVALID_RESPONSE_ERR.
            isStatic = response[5] == 0;

            if (response.Length < 8 + index)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            // The length at offsets 6 and 7 past the prefix has 10 taken off it. 0x00 0x1E (30)
            // gives 20 data bytes copied from 8+index. A negative result, or one that runs past
            // the buffer, is rejected.
            var dataLength = response[6 + index] * 256 + response[7 + index] - 10;
            if (dataLength < 0 || dataLength > response.Length - 8 - index)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            var data = new byte[dataLength];
            Array.Copy(response, 8+index, data, 0, data.Length);

            // Zero bytes become '\n', so fields separated by zeros and by newlines split the same
            // way; "a", 0x00, "b\nc" gives the tokens "a", "b" and "c".
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == 0)
                    data[i] = (byte)'\n';
            }
            var tokens = System.Text.Encoding.UTF8.GetString(data).Split(new[] { '\n' });
                
            // The tokens fill address, subnet, gateway and DNS in that order, and extra tokens are
            // ignored. Split always returns at least one element, so address is always set; an
            // output with no token keeps its incoming value.
            if( tokens.Length >= 1)
                address = tokens[0];

            if (tokens.Length >= 2)
                subnet = tokens[1];

            if (tokens.Length >= 3)
                gateway = tokens[2];

            if (tokens.Length >= 4)
                dns = tokens[3];

            return result;
        }        

        /// <summary>
        /// Set Masking Options.
        /// This command can only be sent to the device in a secure session.
        /// 
        /// Applies to: Applies: VP3300, VP3350, VP5300, VP6300, VP6350, VP8300, DynaPro Go, and DynaPro Mini
        /// 
        /// param prePAN - Pre PAN masking. A value of 0 is to mask all except card leading 0 represents "*", a value of 1 represents "-"
        /// param postPAN - Post PAN masking. A value of 0 is to mask all except card trailing. 0 represents "*", a value of 1 represents "-".
        /// param asciiMask - Mask ASCII value. The placeholder for the mask will be ASCII: 34. Valid values are 0-127.
        /// param hexMask - Mask HEX value for the mask.The masking format is the same as that used by ascii. Valid values are 0-255.
        /// param maskExp - Mask Card Expiration data, whether to mask Exp date.
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp, string ip = "")
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            // The same channel lookup as the other ip-taking wrappers. A null channel returns
            // DEVICE_COMM_ERR before any argument is checked.
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            return classDict(ip).config_setMasking(prePAN, postPAN, asciiMask, hexMask, maskExp, ip, comm);

        }
        RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp, string ip, IDTechComm comm)
        {
            #region Validation
            // Bytes cannot be negative, so only the upper bounds matter. prePAN and postPAN may be
            // 0-16 and asciiMask 0-127; hexMask accepts any byte value.
            if (prePAN < 0 || prePAN > 16)
                return RETURN_CODE.INVALID_INPUT_ERR;
            if (postPAN < 0 || postPAN > 16)
                return RETURN_CODE.INVALID_INPUT_ERR;
            if (asciiMask < 0 || asciiMask > 127)
                return RETURN_CODE.INVALID_INPUT_ERR;
            if (hexMask < 0 || hexMask > 255)
                return RETURN_CODE.INVALID_INPUT_ERR;
            #endregion

            #region Send Command

            // The command bytes start at offset 8. Offsets 0-7 keep the zero value that C# gives
            // new arrays. Offset 16 stays zero unless maskExp sets it to 0x01.
            var command = new byte[17];

            command[8] = 0x53;
            command[9] = 0x10;
            command[10] = 0x04;
            command[11] = 0x04;
            command[12] = prePAN;
            command[13] = postPAN;
            command[14] = asciiMask;
            command[15] = hexMask;

            if (maskExp)
                command[16] = 0x01;


            var response = new byte[50];

            bool encrypted = false;


            if (command.Length < 17)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = comm.executeCommand(command, ref response, encrypted, 0);
            #endregion

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            // A one-byte reply of 0x00 is treated as a timeout. Otherwise a nonzero status at
            // offset 0 is turned into a code from bytes 1 and 2; this method reads fixed offsets
            // and does not look for the prefix.
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            if (response[0] != 0x00)
                return Common.getIDGError(response[1], response[2]);

            return result;
        }



        /// <summary>
        /// Returns the Mask Data Options.
        /// This command can only be sent to the device in a secure session.
        /// </summary>
        public static RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask, ref bool maskExp, string ip = "")
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            return classDict(ip).config_getMasking(ref prePAN, ref postPAN, ref asciiMask, ref hexMask, ref maskExp, ip, comm);
        }
        RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask, ref bool maskExp, string ip, IDTechComm comm)
        {
            #region Send Command
            var command = new byte[] { 0x53, 0x11 };

            var response = new byte[50];

            Boolean encrypted = false;


            if (command.Length < 2)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = comm.executeCommand(command, ref response, encrypted, 0);
            #endregion

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            // The same timeout and status handling as the setter, at fixed offsets with no prefix
            // check.
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            if (response[0] != 0x00)
                return Common.getIDGError(response[1], response[2]);
            if (response.Length < 5)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            // A big-endian length at bytes 3-4 gives the size of the TLV data that follows from
            // offset 5. A length larger than the rest of the buffer is rejected.
            var maskDataLength = response[3] * 256 + response[4];
            if (maskDataLength > response.Length - 5)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            var maskData = new byte[maskDataLength];

            Array.Copy(response, 5, maskData, 0, maskDataLength);

            // Common.processTLVUnencrypted returns a dictionary keyed by tag text. Only the tag
            // DFEF17 is read from it.
            var masking = Common.processTLVUnencrypted(maskData,false);

            if (masking.ContainsKey("DFEF17"))
            {
                var mask = masking["DFEF17"];

                // The DFEF17 value must be 10 characters long. Common.getByteArray converts it,
                // and its first five bytes fill the outputs in order, with maskExp true only for
                // 0x01. A value of any other length leaves all five outputs as they were.
                if (mask.Length == 10)
                {
                    var maskBytes = Common.getByteArray(mask);

                    prePAN = maskBytes[0];
                    postPAN = maskBytes[1];
                    asciiMask = maskBytes[2];
                    hexMask = maskBytes[3];
                    maskExp = maskBytes[4] == 0x01;
                }
            }
            else
            {
                // When the tag is absent, the outputs get fixed defaults: 0, 0 and 0 for the first
                // three, 0xFF for hexMask and false for maskExp.
                prePAN = 0x00;
                postPAN = 0x00;
                asciiMask = 0x00;
                hexMask = 0xFF;
                maskExp = false;
            }

            return result;
        }



        /// <summary>
        /// Command for setting track formatting option to follow for all tracks.
        /// 
        /// Applies to: VP3300, VP5300, VP6300, VP8300, VP100, SP30,
        ///             Unimag II, Unimag Pro, KB30, DynaPro, AugioMag II, and DynaWave.
        /// 
        /// param option - 1 - Emulates and transmits MSR track data.
        ///                 2 - Emulates HID POS data format.
        ///                 3 - Emulates and transmits MSR track data along with NCR proprietary track 3 data format.
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setTrackFormat(byte option, string ip = "")
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            return classDict(ip).config_setTrackFormat(option, ip, comm);
        }
        RETURN_CODE config_setTrackFormat(byte option, string ip, IDTechComm comm)
        {
            // Only options 1, 2 and 3 are accepted, and the check runs before the command is
            // built.
            if (option < 0x01 || option > 0x03)
                return RETURN_CODE.INVALID_INPUT_ERR;

            #region Send Command

            // The 13-byte command keeps offsets 0-7 at zero and puts 53 18 02 01 and the option at
            // offsets 8-12.
            var command = new byte[13];

            command[8] = 0x53;
            command[9] = 0x18;
            command[10] = 0x02;
            command[11] = 0x01;
            command[12] = option;

            var response = new byte[50];

            Boolean encrypted = false;


            if (command.Length < 13)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = comm.executeCommand(command, ref response, encrypted, 0);
            #endregion

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            if (response[0] != 0x00)
                return Common.getIDGError(response[1], response[2]);

            return result;
        }



        /// <summary>
        /// Command for querying the track formatting option.
        /// 
        /// param option - 1 - Emulates and transmits MSR track data.
        ///                 2 - Emulates HID POS data format.
        ///                 3 - Emulates and transmits MSR track data along with NCR proprietary track 3 data format.
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_getTrackFormat(ref byte option, string ip = "")
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            return classDict(ip).config_getTrackFormat(ref option, ip, comm);
        }
        RETURN_CODE config_getTrackFormat(ref byte option, string ip, IDTechComm comm)
        {
            #region Send Command
            var command = new byte[] { 0x53, 0x13 };

            var response = new byte[50];

            Boolean encrypted = false;


            if (command.Length < 2)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = comm.executeCommand(command, ref response, encrypted, 0);
            #endregion

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            // A null reply, or one shorter than 3 bytes, is rejected before the status and error
            // bytes at offsets 0-2 are read.
            if (response == null || response.Length < 3)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            if (response[0] != 0x00)
                return Common.getIDGError(response[1], response[2]);

            if (response.Length < 5)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            var maskDataLength = response[3] * 256 + response[4];
            if (maskDataLength > response.Length - 5)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            var maskData = new byte[maskDataLength];

            Array.Copy(response, 5, maskData, 0, maskDataLength);

            var formatData = Common.processTLVUnencrypted(maskData, false);

            // A DFAF18 value of 2 characters sets option from its first converted byte. A value of
            // another length leaves option unchanged. When the tag is missing, option becomes 1.
            if (formatData.ContainsKey("DFAF18"))
            {
                var mask = formatData["DFAF18"];

                if (mask.Length == 2)
                {
                    var maskBytes = Common.getByteArray(mask);

                    option = maskBytes[0];
                }
            }
            else
            {
                option = 0x01;
            }

            return result;
        }

        /// <summary>
        /// Command for sending a whitelist file to the device.
        /// 
        /// Applies to: VP3300, VP5300, VP6300, VP8300, VP100, SP30, IPP320, and uDynamo.
        /// 
        /// param data - Whitelist data blob
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setWhiteList(byte[] data, string ip = "")
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            return classDict(ip).config_setWhiteList(data, ip, comm);
        }
        RETURN_CODE config_setWhiteList(byte[] blob, string ip, IDTechComm comm)
        {
            #region Stage 1

            // Stage 1 sends 53 1A 00 00 and must report success before the whitelist data is sent.
            var command = new byte[] { 0x53, 0x1A, 0x00, 0x00 };

            var response = new byte[50];

            Boolean encrypted = false;


            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = comm.executeCommand(command, ref response, encrypted, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;


            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            // The prefix offset found in this first reply is also used to check the replies of
            // stages 2 and 3.
            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }

            if (response[index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            #endregion

            #region Stage 2

            // Each later stage first waits with Common.pause(10). A failure at any stage returns
            // at once, and earlier stages are not undone.
            Common.pause(10);

            // The whole blob goes in a single grsiP2Command with the bytes E2 80, so its size is
            // not split or checked here.
            command = Common.grsiP2Command(0xE2, 0x80, blob);


            result = comm.executeCommand(command, ref response, encrypted, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;


            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            if (response[index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            #endregion

            #region Stage 3

            Common.pause(10);

            var category = Convert.ToByte(0xE2);
            var sub = Convert.ToByte(0x90);

            // Stage 3 sends E2 90 with the single data byte 02. Its status check ends the
            // sequence.
            var data = new byte[] { 0x02 };

            command = Common.grsiP2Command(category, sub, data);


            result = comm.executeCommand(command, ref response, encrypted, 0);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;


            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            if (response[index] != 0x00)
                return Common.getIDGError(response[1], response[1 + index]);

            #endregion

            return result;
        }

        /// <summary>
        /// Command for reading the whitelist file on the device.
        /// 
        /// Applies to: VP3300, VP5300, VP6300, VP8300, VP100, SP30, IPP320, and uDynamo.
        /// 
        /// </summary>
        public static RETURN_CODE config_getWhiteList(ref Dictionary<string, string> data, string ip = "")
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            return classDict(ip).config_getWhiteList(ref data, ip, comm);
        }
        RETURN_CODE config_getWhiteList(ref Dictionary<string, string> blob, string ip, IDTechComm comm)
        {
            #region Send Command

            var command = new byte[] { 0x53, 0x1B };

            var response = new byte[50];

            Boolean encrypted = false;


            if (command.Length < 2)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = comm.executeCommand(command, ref response, encrypted, 0);
            #endregion

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;


            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            if (response[0] != 0x00)
                return Common.getIDGError(response[1], response[2]);

            // blob is replaced by a new dictionary as soon as the status is good. A reply without
            // the E2 80 02 header at offsets 3-5 therefore returns success with an empty
            // dictionary.
            blob = new Dictionary<string, string>();
            if (response.Length > 6 && response[3] == 0xE2 && response[4] == 0x80 && response[5] == 0x02)
            {
                var index = 6;
                // After the header, a 0xA1 byte is skipped. A following 0x81 means a two-byte
                // big-endian length comes next; any other byte is itself the length. A1 81 00 10
                // gives 16 and A1 07 gives 7.
                var tag = response[index++];

                if (tag == 0xA1)
                {
                    if (index >= response.Length)
                        return RETURN_CODE.INVALID_RESPONSE_ERR;
                    tag = response[index++];
                }

                int len;

                if (tag == 0x81)
                {
                    if (index + 2 > response.Length)
                        return RETURN_CODE.INVALID_RESPONSE_ERR;
                    len = response[index++] * 256 + response[index++];
                }
                else
                {
                    len = tag;
                }

                if (len > response.Length - index)
                    return RETURN_CODE.INVALID_RESPONSE_ERR;

                var whiteList = new byte[len];

                Array.Copy(response, index, whiteList, 0, len);

                var start = 0;

                // Walks the entries until len bytes are used. An entry that would run past len
                // returns INVALID_RESPONSE_ERR, and the entries already added stay in blob because
                // it is passed by ref.
                while (start < len)
                {
                    if (start + 1 >= len)
                        return RETURN_CODE.INVALID_RESPONSE_ERR;

                    // An entry starting 0xDF has its key length at +1, and the byte at +2 counts
                    // the key, the value and 2 more. DF 02 06 AA BB CC DD gives key AABB and value
                    // CCDD, and the next entry starts 7 bytes on.
                    if (whiteList[start] == 0xDF)//extended
                    {
                        if (start + 2 >= len)
                            return RETURN_CODE.INVALID_RESPONSE_ERR;

                        var keyLen = whiteList[start + 1];
                        var valueLen = whiteList[start + 2] - 2 - keyLen;

                        if (valueLen < 0 || start + 3 + keyLen + valueLen > len)
                            return RETURN_CODE.INVALID_RESPONSE_ERR;

                        var key = new byte[keyLen];

                        var value = new byte[valueLen];

                        Array.Copy(whiteList, start + 3, key, 0, keyLen);

                        Array.Copy(whiteList, start + 3 + keyLen, value, 0, valueLen);

                        var keyString = Common.getHexStringFromBytes(key);

                        // When a key repeats, the first value is kept and later ones are dropped.
                        if (!blob.ContainsKey(keyString))
                            blob.Add(keyString, Common.getHexStringFromBytes(value));

                        start += 3 + keyLen + valueLen;
                        continue;
                    }
                    else
                    {
                        // Any other entry has its key length at +1 and the key from +2, and is
                        // stored with an empty value. 9A 02 11 22 gives key 1122 and advances 4
                        // bytes through the shared step below.
                        var keyLen = whiteList[start + 1];

                        if (start + 2 + keyLen > len)
                            return RETURN_CODE.INVALID_RESPONSE_ERR;

                        var key = new byte[keyLen];

                        Array.Copy(whiteList, start + 2, key, 0, keyLen);

                        var keyString = Common.getHexStringFromBytes(key);

                        if (!blob.ContainsKey(keyString))
                            blob.Add(keyString, "");

                    }

                    start += whiteList[start + 1] + 2;
                }

            }

            return result;
        }



        /// <summary>
        /// Command for setting the date on the device.
        /// 
        /// Applies to: VP3300, VP3350, VP5300, VP6300, VP6350, VP8300, DynaPro, and DynaPro Mini.
        /// 
        /// param year - int year
        /// param month - int month
        /// param day - int day
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setDate(int year, int month, int day)
        {
            // Accepts years 2000-9999, months 1-12 and days 1-31. The day is not checked against
            // the month, so a 31 for a 30-day month is sent on to the device.
            if (year < 2000 || year > 9999)
                return RETURN_CODE.INVALID_INPUT_ERR;

            if (month < 1 || month > 12)
                return RETURN_CODE.INVALID_INPUT_ERR;
          
            if (day < 1 || day > 31)
                return RETURN_CODE.INVALID_INPUT_ERR;

            #region Send Command

            var response = new byte[50];
            var command = new byte[0];

            byte[] data = null;

            data = new byte[4];
            // The year is split into year/100 and year%100, each passed through Common.DecToBcd,
            // so 2345 sends 23 and 45, followed by the month and day. The four bytes are wrapped
            // with C1 50.
            data[0] = Common.DecToBcd((byte)(year / 100));
            data[1] = Common.DecToBcd((byte)(year % 100));
            data[2] = Common.DecToBcd((byte)month);
            data[3] = Common.DecToBcd((byte)day);

            command = Common.grsiP2Command(0xC1, 0x50, data);


            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);


            #endregion

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            // A nonzero status is turned into a code from the two bytes that follow it, each read
            // after the prefix offset.
            if (response[index] != 0x00)
                return Common.getIDGError(response[1 + index], response[2 + index]);


            return result;
        }



        /// <summary>
        /// Command for getting the date from the device.
        /// 
        /// Applies to: VP3300, VP3350, VP5300, VP6300, VP6350, VP8300, DynaPro, and DynaPro Mini.
        ///  
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_getDate(ref int year, ref int month, ref int day)
        {
            #region Send Command

            var response = new byte[50];
            var command = new byte[0];

            // Sends C1 51 with no data. The reply is read at fixed offsets below.
            command = Common.grsiP2Command(0xC1, 0x51);


            if (command.Length < 6)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);


            #endregion

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response[index] != 0x00)
                return Common.getIDGError(response[1 + index], response[2 + index]);

            // Offsets 4-7 hold the year high part, year low part, month and day, each decoded by
            // Common.BcdToDec. Decoded 23 and 45 give year 2345. If the reply is 7 bytes or
            // shorter, all three outputs keep their incoming values.
            if (response.Length > 7)
            {
                var millenium = response[4];
                var century = response[5];
                var month1 = response[6];
                var day1 = response[7];

                year = (Common.BcdToDec(millenium) * 100) + Common.BcdToDec(century);
                month = Common.BcdToDec(month1);
                day = Common.BcdToDec(day1);
            }

            return result;
        }



        /// <summary>
        /// Command for setting the time on the device in 24 hour time without seconds

        /// Applies to: VP3300 (4.19.0+), VP3350 (4.19.0+), VP5300 (4.3.4+), VP6300 (5.17.0+), 
        /// VP6350 (5.17.0+), VX520 (2.12.1+), VX680 (4.17.0+), VX805 (6.2.0+), VX675 (4.39.1+), VX820 (3.20.5+)
        /// 
        /// param hour - hour 0-23
        /// param minute - minute 0-59
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setTime(int hour, int minute)
        {
            // hour must be 0-23 and minute 0-59. Seconds are not sent.
            if (hour < 0 || hour > 23)
                return RETURN_CODE.INVALID_INPUT_ERR;

            if (minute < 0 || minute > 59)
                return RETURN_CODE.INVALID_INPUT_ERR;


            #region Send Command

            var response = new byte[50];
            var command = new byte[0];

            byte[] data = null;

            // The two bytes are hour then minute, each passed through Common.DecToBcd and wrapped
            // with C1 52.
            data = new byte[2];
            data[0] = Common.DecToBcd((byte)hour);         
            data[1] = Common.DecToBcd((byte)minute);

            command = Common.grsiP2Command(0xC1, 0x52, data);


            if (command.Length < 6)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);


            #endregion

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response[index] != 0x00)
                return Common.getIDGError(response[1 + index], response[2 + index]);

            return result;
        }



        /// <summary>
        /// Command for getting the time from the device.
        /// 
        /// Applies to: VP3300 (4.19.0+), VP3350 (4.19.0+), VP5300 (4.3.4+), VP6300 (5.17.0+), 
        /// VP6350 (5.17.0+), VX520 (2.12.1+), VX680 (4.17.0+), VX805 (6.2.0+), VX675 (4.39.1+), VX820 (3.20.5+)
        ///
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_getTime(ref int hour, ref int minute)
        {
            #region Send Command

            var response = new byte[50];
            var command = new byte[0];

            command = Common.grsiP2Command(0xC1, 0x53);


            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);


            #endregion

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response[index] != 0x00)
                return Common.getIDGError(response[1 + index], response[2 + index]);

            // The hour and minute are taken from fixed offsets 4 and 5, decoded by
            // Common.BcdToDec. A reply of 5 bytes or fewer leaves both outputs unchanged.
            if (response.Length > 5)
            {
                var hr = response[4];
                var min = response[5];
                
                hour = Common.BcdToDec(hr);
                minute = Common.BcdToDec(min);
            }

            return result;
        }


        /// <summary>
        /// Command for getting device serial number.
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_getSerialNumber(ref string sNumber, string ip)
        {
            if (ip != null && ip.Length == 0)
                ip = IDT_Device._ip;

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.DEVICE_COMM_ERR;

            return classDict(ip).config_getSerialNumber(ref sNumber, ip, comm);
        }

        RETURN_CODE config_getSerialNumber(ref string sNumber, string ip, IDTechComm comm)
        {
            #region get profile


            var response = new byte[50];

            Boolean encrypted = false;
            var command = new byte[0];
            // Sends DF ED with no data on the channel given by the wrapper, so the serial number
            // comes from the device at ip.
            command = Common.grsiP2Command(0xdf, 0xED);

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = comm.executeCommand(command, ref response, encrypted, 0);

            #endregion


            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RESPONSE_TIMEOUT_ERR;

            var index = 0;

            //check the 3 bytes added by ethernet
            if (response.Length > 2)
            {
                if (response[0] == 0x00 && response[1] == 0x00)
                {
                    index = 3;
                }
            }


            if (response[index] != 0x00)
                return Common.getIDGError(response[1 + index], response[2 + index]);

            if (response.Length < 6 + index)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            // A big-endian length at 4+index and 5+index, where 00 0A gives 10 bytes copied from
            // 6+index. Lengths that run past the buffer are rejected.
            var snLength = response[4 + index] * 256 + response[5 + index];
            if (snLength > response.Length - 6 - index)
                return RETURN_CODE.INVALID_RESPONSE_ERR;

            var sn = new byte[snLength];

            Array.Copy(response, 6 + index, sn, 0, sn.Length);

            // The bytes are decoded as ASCII and every '\n' is removed from the result.
            sNumber = System.Text.Encoding.ASCII.GetString(sn);
            sNumber = sNumber.Replace("\n", String.Empty);
            return result;
        }

        private static RETURN_CODE config_setSerialNumber(string serial)
        {

            #region get profile


            var response = new byte[50];

            var command = new byte[0];
            command = Common.grsiP2Command(0xdf, 0xee);

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            #endregion


            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            if (response[0] != 0x00)
            {
                // When byte 1 is zero: a three-byte reply maps bytes 1 and 2 through
                // Common.getIDGError; a nine-byte reply is cast to RETURN_CODE as (response[2] <<
                // 8) + response[4], so 0x01 and 0x05 give 0x105. Any other shape returns
                // RESPONSE_FORMAT_ERR.
                if ((response.Length == 3 || response.Length == 9) && response[1] == 0x00)
                    return response.Length == 3 ? Common.getIDGError(response[1], response[2]) : (RETURN_CODE)((response[2] << 8) + response[4]);
                else
                    return RETURN_CODE.RESPONSE_FORMAT_ERR;
            }

            return result;
        }


        /// 
        /// <summary>
        /// Command for setting LED controlling option - with output support follow-offs
        /// 
        /// Applies to: VP3300, VP5300, VP6300, VP8300, VP100, SP30, Aura, DynaPro Go, and KDynamo.
        ///
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = true)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];
            // Sends C3 12 with no data bytes. The arguments only affect the IDT_Device flag set
            // after a successful reply.
            command = Common.grsiP2Command(0xC3, 0x12);

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            // Uses the same error mapping as config_setSerialNumber. The IDT_Device MSR flag is
            // changed only after the device reports success, so a failed call leaves it alone.
            if (response[0] != 0x00)
            {
                if ((response.Length == 3 || response.Length == 9) && response[1] == 0x00)
                    return response.Length == 3 ? Common.getIDGError(response[1], response[2]) : (RETURN_CODE)((response[2] << 8) + response[4]);
                else
                    return RETURN_CODE.RESPONSE_FORMAT_ERR;
            }


            //update class lvl led parameters
            bool methodResult = IDT_Device.setsoftwareControlMSRLED((firmwareControlMSRLED ? 1 : 0) == 1);

            return result;
        }


        /// 
        /// <summary>
         /// Command for getting LED controlling option - with output support follow-offs
        /// 
        /// Applies to: Aura, DynaPro Go, KDynamo.
        ///
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];
            command = Common.grsiP2Command(0xC3, 0x13);

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            if (response[0] != 0x00)
            {
                if ((response.Length == 3 || response.Length == 9) && response[1] == 0x00)
                    return response.Length == 3 ? Common.getIDGError(response[1], response[2]) : (RETURN_CODE)((response[2] << 8) + response[4]);
                else
                    return RETURN_CODE.RESPONSE_FORMAT_ERR;
            }


            // A zero at offset 5 means true for the MSR output and a zero at offset 6 means true
            // for the ICC output; any other value gives false.
            if (response[5] == 0x00)
                firmwareControlMSRLED = true;
            else
                firmwareControlMSRLED = false;

            if (response[6] == 0x00)
                firmwareControlICCLED = true;
            else
                firmwareControlICCLED = false;

            //update class lvl led parameters
            bool methodResult = IDT_Device.setsoftwareControlMSRLED((firmwareControlMSRLED ? 1 : 0) == 1);

            // Both flags are copied into IDT_Device, so later calls use the setting just read from
            // the device.
            IDT_Device.softwareControlICCLED = (firmwareControlICCLED ? 1 : 0) == 1;

            return result;
        }



        /// 
        /// <summary>
        /// Command for setting beeper controlling option - with output support follow-offs
        /// 
        /// Applies to: VP3300, VP3350, VP5300, VP6300, VP6350 and VP8300
        /// 
        /// param firmwareControlBeeper - software control beeper for all transactions. 
        ///                        TRUE        beeper is controlled by software.
        ///                        FALSE       beeper is controlled by firmware.
        ///
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];
            command = Common.grsiP2Command(0xC3, 0x14);

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            // Uses the same reply shape rules as the LED and serial number commands. A failure
            // returns before IDT_Device is updated.
            if (response[0] != 0x00)
            {
                if ((response.Length == 3 || response.Length == 9) && response[1] == 0x00)
                    return response.Length == 3 ? Common.getIDGError(response[1], response[2]) : (RETURN_CODE)((response[2] << 8) + response[4]);
                else
                    return RETURN_CODE.RESPONSE_FORMAT_ERR;
            }

            // Stores the argument in IDT_Device only once the device has accepted the command.
            bool methodResult = IDT_Device.setsoftwareControlBeeper((firmwareControlBeeper ? 1 : 0) == 1);

            return result;
        }



        /// 
        /// <summary>
        /// Command for getting beeper controlling option - with output support follow-offs
        /// 
        /// Applies to: VP3300, VP3350, VP5300, VP6300, VP6350 and VP8300
        /// 
        /// </summary>
        public static RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];
            command = Common.grsiP2Command(0xC3, 0x15);

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            if (response[0] != 0x00)
            {
                if ((response.Length == 3 || response.Length == 9) && response[1] == 0x00)
                    return response.Length == 3 ? Common.getIDGError(response[1], response[2]) : (RETURN_CODE)((response[2] << 8) + response[4]);
                else
                    return RETURN_CODE.RESPONSE_FORMAT_ERR;

            }

            // The reply must have at least 6 bytes and a zero at offset 5 to give true. A shorter
            // reply, or any other value, gives false.
            if (response.Length > 5 && response[5] == 0x00)
                firmwareControlBeeper = true;
            else
                firmwareControlBeeper = false;

            bool methodResult = IDT_Device.setsoftwareControlBeeper((firmwareControlBeeper ? 1 : 0) == 1);

            return result;
        }




        /// 
        /// <summary>
        /// 
        /// Applies to: VP3300, VP5300, VP6300, VP8300 and VP100, VP100, and SP30.
        /// 
        /// </summary>
        public static RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];
            // Sends C3 07 with no data bytes and uses the common error mapping for the reply.
            command = Common.grsiP2Command(0xC3, 0x07);

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            if (response[0] != 0x00)
            {
                if ((response.Length == 3 || response.Length == 9) && response[1] == 0x00)
                    return response.Length == 3 ? Common.getIDGError(response[1], response[2]) : (RETURN_CODE)((response[2] << 8) + response[4]);
                else
                    return RETURN_CODE.RESPONSE_FORMAT_ERR;

            }


            return result;
        }



        /// 
        /// <summary>
        /// 
        /// Applies to: VP3300, VP5300, VP6300, VP8300 and VP100, VP100, and SP30.
        /// 
        /// </summary>
        public static RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];
            command = Common.grsiP2Command(0xC3, 0x08);

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            // A reply shorter than 6 bytes goes into the error branch even when its status is
            // zero, and it becomes RESPONSE_FORMAT_ERR unless it is 3 or 9 bytes long with byte 1
            // zero.
            if (response[0] != 0x00 || response.Length < 6)
            {
                if ((response.Length == 3 || response.Length == 9) && response[1] == 0x00)
                    return response.Length == 3 ? Common.getIDGError(response[1], response[2]) : (RETURN_CODE)((response[2] << 8) + response[4]);
                else
                    return RETURN_CODE.RESPONSE_FORMAT_ERR;


            }

            var value = response[5];

            // Only the low two bits of byte 5 count. 0 gives neither, 1 gives MSR only, and 2
            // gives ICC only, so 0x06 means ICC only. A value of 3 matches no branch and both
            // outputs keep their incoming values.
            if ((value & 0x03) == 0)
            {
                msr = false;
                icc = false;
            }
            else if ((value & 0x03) == 1)
            {
                msr = true;
                icc = false;
            }
            else if ((value & 0x03) == 2)
            {
                msr = false;
                icc = true;
            }

            // The MSR result is copied into IDT_Device. When the low bits are 3, the copied value
            // is the one the caller passed in.
            IDT_Device.isMSREncryptionEnabled = msr;



            return result;
        }




        public static RETURN_CODE config_setBaudRate(int baud)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];
            // baud is sent as one byte through the default unchecked cast, so 257 is sent as 1.
            command = Common.grsiP2Command(0xC3, 0x06, new byte[] { (byte)baud });

            //set profile for com port
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();
            // The connection details are read before the command is sent, so the serial port can
            // be reopened with the same device, protocol and port after the rate changes.
            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();
            DEVICE_INTERFACE_Types connType = IDT_Device.getConnectionType();
            int serialPort = IDT_Device.getSerialPort();

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            if (response[0] != 0x00)
            {
                if ((response.Length == 3 || response.Length == 9) && response[1] == 0x00)
                    return response.Length == 3 ? Common.getIDGError(response[1], response[2]) : (RETURN_CODE)((response[2] << 8) + response[4]);
                else
                    return RETURN_CODE.RESPONSE_FORMAT_ERR;
            }

            // Only COM port connections are reopened. The device is closed, baud 0-8 is mapped to
            // the value passed to IDT_Device.useSerialPort (for example 4 gives 69), and any other
            // baud keeps 67. The returned code reflects only the device's reply.
            if (connType == DEVICE_INTERFACE_Types.COM_PORT)
            {

                bool closeResult = Profile.closeDevice(deviceType, DEVICE_INTERFACE_Types.COM_PORT);

                int value = 67;

                switch (baud - 0)
                {
                    case 0: value = 11; break;
                    case 1: value = 13; break;
                    case 2: value = 15; break;
                    case 3: value = 17; break;
                    case 4: value = 69; break;
                    case 5: value = 67; break;
                    case 6: value = 65; break;
                    case 7: value = 63; break;
                    case 8: value = 59; break;
                }
                bool baudRes = IDT_Device.useSerialPort(deviceType, protocolType, serialPort, value);

            }

            return result;
        }

        /// 
        /// <summary>
        /// Command for getting the baud rate setting.
        /// 
        /// Applies to: VP3300, VP5300, VP6300, VP8300, VP100, SP30, Aura, DynaPro Go, and KDynamo.
        /// 
        /// return - Response code (0x00 = success, !=0x00 = failed)
        /// </summary>
        public static RETURN_CODE config_getBaudRate(ref int baud)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];
            command = Common.grsiP2Command(0xC3, 0x05);

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;


            if (response[0] != 0x00)
            {
                if ((response.Length == 3 || response.Length == 9) && response[1] == 0x00)
                    return response.Length == 3 ? Common.getIDGError(response[1], response[2]) : (RETURN_CODE)((response[2] << 8) + response[4]);
                else
                    return RETURN_CODE.RESPONSE_FORMAT_ERR;

            }


            // baud is the raw byte at offset 5, the same code that config_setBaudRate accepts, for
            // example 4.
            baud = response[5] - 0;


            return result;



        }


        public static RETURN_CODE config_setSwipeandDone(byte swipeVal, byte doneVal, byte delay)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];

            // swipeVal and doneVal must each be exactly 0x00 or 0xFF. delay can take any byte
            // value.
            if (swipeVal != 0x00 && swipeVal != 0xFF)
                return RETURN_CODE.INVALID_INPUT_ERR;

            if (doneVal != 0x00 && doneVal != 0xFF)
                return RETURN_CODE.INVALID_INPUT_ERR;

            if (delay > 0xFF)
                return RETURN_CODE.INVALID_INPUT_ERR;

            if (command.Length < 6)
                return RETURN_CODE.INVALID_INPUT_ERR;


            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);


            return result;

        }



        public static RETURN_CODE config_getSwipeandDone(ref byte swipeVal, ref byte doneVal, ref byte delay)
        {
            byte[] response = new byte[50];

            byte[] command = new byte[0];

            if (command.Length < 4)
                return RETURN_CODE.INVALID_INPUT_ERR;

            RETURN_CODE result = IDTechComm.sendCommand(command, ref response, false);

            if (result != RETURN_CODE.SDK_SUCCESS)
                return result;

            // Each output is read only if the reply is long enough: swipeVal at 4 needs more than
            // 5 bytes, doneVal at 6 more than 7, and delay at 8 more than 8. Outputs that are not
            // reached keep their incoming values.
            if (response.Length > 5)
                swipeVal = response[4];


            if (response.Length > 7)
                doneVal = response[6];


            if (response.Length > 8)
                delay = response[8];


            return result;
        }
    }


}
