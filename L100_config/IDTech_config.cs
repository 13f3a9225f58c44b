/*

description:

dll configure command with devices
configure with device directly

*/

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IDTechSDK;
using System.Reflection;
using System.Diagnostics;

namespace L100_config
{
    /// <summary>
    /// Sends configuration get and set requests to a connected device and turns the reply bytes
    /// into RETURN_CODE values and ref outputs. Most calls validate their arguments and then use
    /// the static IDTechComm.sendCommand. The calls that take an ip argument work differently: they
    /// default a null or empty ip to IDT_Device._ip, fetch a connection from Profile.getComm
    /// (returning PROFILE_ERR when there is none), and forward to a private instance method on the
    /// object that classDict keeps for that ip. That per-ip table is static, created lazily and
    /// guarded by a lock. Replies are checked in a few recurring ways: codes above USER_SKIP are
    /// returned unchanged, and a status byte is located in the reply; when that byte is above 1,
    /// the result goes through Common.getIDGError. Several calls also copy the device's answer into
    /// static flags on IDT_Device.
    /// </summary>
    class IDTech_config
    {
        // IP/class pattern
        private static Dictionary<string, IDTech_config> _classDict;
        /// <summary>
        /// The class declares no instance fields, so an instance only serves as the per-key
        /// receiver for the private instance methods that classDict hands out.
        /// </summary>
        public IDTech_config()
        {

        }

        // create a dictionary of classes for Multi-LAN
        private static object dictLock = new Object();
        /// <summary>
        /// Returns the instance stored under a key and creates it on first request. Every wrapper
        /// that takes an ip goes through here, so two calls with the same key reach the same
        /// object.
        /// </summary>
        public static IDTech_config classDict(String ip)
        {
            // The lock covers the null check, the lookup and the insert together. Without it, two
            // threads could both see a missing key, and the second Add would throw on the
            // duplicate.
            lock (dictLock)
            {
                // When IDT_Device.singleClassInstance is set, the ip argument is ignored and every
                // caller shares the one entry under "L100". Otherwise a null or empty ip is filed
                // under "UNKNOWN", so such calls also share a single instance.
                if (IDT_Device.singleClassInstance)
                    ip = "L100";
                else if (ip == null || ip.Length == 0)
                    ip = "UNKNOWN";

                // The table is created lazily on the first call, inside the lock, so it is built
                // only once.
                if (_classDict == null)
                    _classDict = new Dictionary<string, IDTech_config>();

                if (_classDict.ContainsKey(ip) == false)
                {
                    IDTech_config aClass = new IDTech_config();
                    _classDict.Add(ip, aClass);
                    return aClass;
                }
                else
                {
                    return _classDict[ip];
                }
            }
        }

        public static string DLL_Version()
        {
            string product = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductName;
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            return String.Format("{0} v{1}", product, version);
        }

        /*
             this function get the device model number.

            parameter:  char * buffer
                            it's a string return the device model number.
            return:     RETURN_CODE
        */
        public static RETURN_CODE config_getModelNumber(ref string mNumber)
        {
            // Both arrays are replaced before use: cmd by the converted string below, and
            // statusCode through the ref argument of sendCommand, whose reply is then read from
            // it.
            byte[] statusCode = new byte[2];
            byte[] cmd = new byte[5];

            bool sredFlag = false;

            // The command bytes come from Common.getByteArray. If the conversion yields fewer than
            // two bytes, the method returns PARAMETER_ERR before anything is sent.
            cmd = Common.getByteArray("0x100xF3");

            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, sredFlag, "");
            // Codes ordered above USER_SKIP mean the exchange itself failed and are passed
            // straight back. Codes at or below it go on to reply parsing.
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // Success needs a first byte of 0x00 and at least four bytes. Anything else takes the
            // error branch.
            if (statusCode[0] != 0x00 || (statusCode.Length < 4))
            {
                // A four- or five-byte reply whose byte 3 is 0x10 becomes a RETURN_CODE built from
                // bytes 1 and 2 as a big-endian pair: for example, 0x01 and 0x02 give 0x0102. Any
                // other shape gives UNKNOWN_ERR.
                if ((statusCode.Length == 5 || statusCode.Length == 4) && statusCode[3] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }
            else
            {
                // The model text is the reply minus its first three bytes and its last byte. For
                // example, a 10-byte reply yields the six bytes at indices 3 to 8.
                byte[] mnumber = new byte[statusCode.Length - 4];
                for (int i = 0; i < (statusCode.Length - 4); i++)
                {
                    mnumber[i] = statusCode[i + 3];
                }

                // ASCII decoding maps every byte above 0x7F to '?', so the string has exactly one
                // character per copied byte.
                mNumber = Encoding.ASCII.GetString(mnumber);
                return retval;
            }
        }

        /*
            this function will set the PIN encryption key slot.

            parameter:
            int slot:       PIN encrytion key slot.

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_setPINKeySlot(int slot)
        {
            byte[] cmd = new byte[5];

            // Only slots 0 to 5 are accepted. Other values return PARAMETER_ERR without contacting
            // the device.
            if (slot < 0 || slot > 5)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }

            // The slot byte goes in as the request payload through the ref array, and the same
            // variable holds the reply once sendCommand returns.
            byte[] statusCode = { (byte)slot };

            bool sredFlag = false;

            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // This sendCommand overload takes an extra numeric argument, here 4. The key slot
            // calls below differ mainly in this value.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, sredFlag, 4, "");

            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // When bytes 2 and 3 are both 0x10, the status and error bytes are read five positions
            // later. This offset test recurs in most of the calls below.
            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            // A status byte above 1 at index 1+offset is an error. Common.getIDGError maps byte 3
            // and byte 4+offset to a RETURN_CODE. For example, with offset 0, a reply whose byte 1
            // is 0x02 takes this branch.
            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }

            // Any code at or below USER_SKIP that reaches this point is replaced by
            // RETURN_CODE_DO_SUCCESS, so callers see a single success value.
            retval = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retval;
        }

        /*
            this function will get the PIN encryption key slot.

            parameter:
            int slot:       PIN encrytion key slot.

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getPINKeySlot(ref int slot)
        {
            // The five-byte buffer only seeds the ref argument. The reply that comes back decides
            // the length that is actually indexed.
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[2];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // Uses the same reply checks as the setter, but with numeric argument 3.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 3, "");

            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }

            // The slot comes from byte 5 of the reply, read at a fixed index that the offset does
            // not shift. When the error branch is taken, slot keeps the caller's value.
            slot = statusCode[5];

            return retval;
        }

        /*
            this function will set the data encryption key slot.

            parameter:
            int slot:       data encrytion key slot.

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_setDataKeySlot(int slot)
        {
            // Mirrors config_setPINKeySlot: the range is 0 to 5 and the slot byte is the payload,
            // but the numeric argument is 0x0B.
            byte[] cmd = new byte[5];

            if (slot < 0 || slot > 5)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }

            byte[] statusCode = { (byte)slot };

            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // Apart from the numeric code 0x0B, the reply handling matches the PIN slot setter,
            // including the forced success value at the end.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 0x0B, "");

            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            // The error check is the same status-byte test used by the other slot calls.
            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }

            retval = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retval;
        }

        /*
            this function will get the data encryption key slot.

            parameter:
            int slot:       data encrytion key slot.

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getDataKeySlot(ref int slot)
        {
            // Mirrors config_getPINKeySlot with numeric code 0x0C, and reads the slot from the
            // same fixed reply position.
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[2];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 0x0C, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }
            // Byte 5 of the reply becomes the slot. The offset is not applied here, unlike in the
            // error check above.
            slot = statusCode[5];

            return retval;
        }

        /*
            this function will get the status of all keys slots.

            parameter:
            byte[] keyslots:    return the all keys slot status message.

            return:
            RETURN_CODE:        return code.
        */

        public static RETURN_CODE config_getStatusKeySlots(ref byte[] keyslots)
        {
            // A 2048-byte buffer seeds the ref argument for a reply that can be long.
            byte[] statusCode = new byte[2048];
            byte[] cmd = new byte[2];

            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // Code 0x0E sends an empty request. The key slot listing comes back in the reply.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 0x0E, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }
            // The listing length is a big-endian pair at 5+offset and 6+offset. For example, 0x01
            // and 0x20 give 288 bytes.
            keyslots = new byte[statusCode[5 + offset] * 256 + statusCode[6 + offset]];

            // The listing starts at 7+offset. If the reply is shorter than the declared length,
            // Array.Copy throws ArgumentException rather than returning a code.
            Array.Copy(statusCode, 7 + offset, keyslots, 0, keyslots.Length);

            return retval;
        }

        /*
            this function will get a specific keyslot info.

            parameter:
            int index:          the index of type of the keyslot. (0: pin, 1: msr, 2: icc, 3:contactless)
            int slot:           the slot number for ths type of keyslot.
            byte[] keyslot:     return the specific keyslot info message.

            return:
            RETURN_CODE:        return code.
        */
        public static RETURN_CODE config_getKeySlotInfo(int index, int slot, ref byte[] keyslot)
        {
            // The type index must be 0, 1, 2 or 3. Anything else returns PARAMETER_ERR.
            if (index != 0 && index != 1 && index != 2 && index != 3)
                return RETURN_CODE.PARAMETER_ERR;

            // Only type 3 has a slot range check. Slot 5 returns success at once without
            // contacting the device and leaves keyslot unchanged, while slots 0 to 4 go on to the
            // request.
            if (index == 3)
            {
                if (slot < 0 || slot > 5)
                {
                    return RETURN_CODE.PARAMETER_ERR;
                }
                if (slot > 4)
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            // The request payload is the type byte followed by the slot byte. For example, index 1
            // and slot 2 give {0x01, 0x02}.
            byte[] returnCode = { (byte)index, (byte)slot };
            byte[] cmd = new byte[2];
            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // The same array carries the two-byte payload out and receives the reply back through
            // the ref argument.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref returnCode, false, 0x0F, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (returnCode.Length > 3 && returnCode[2] == 0x10 && returnCode[3] == 0x10)
            {
                offset = 5;
            }

            if (returnCode != null && returnCode.Length > 0 && returnCode[1 + offset] > 1)
            {
                return Common.getIDGError(returnCode[3], returnCode[4 + offset]);
            }

            // The length comes from bytes 5 and 6 without the offset, but the copy below starts at
            // 7+offset. Both positions line up only when offset is 0.
            keyslot = new byte[returnCode[5] * 256 + returnCode[6]];

            Array.Copy(returnCode, 7 + offset, keyslot, 0, keyslot.Length);

            return retval;
        }


        /*
            this function set ethernet mac address.

            parameter:
            byte[] address:  the buffer of mac address.

            return:
            RETURN_CODE:     return code.
        */
        public static RETURN_CODE config_setEthernetMACAddress(byte[] address)
        {
            byte[] outcome = new byte[5];
            byte[] cmd = new byte[7];

            // A MAC address must be exactly six bytes. Null or any other length returns
            // PARAMETER_ERR.
            if (address == null || address.Length != 6)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }

            if (cmd.Length < 0x0D)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // Code 0x94 is used with the shared reply checks, and the result is turned into
            // RETURN_CODE_DO_SUCCESS when no error byte is found.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref outcome, false, 0x94, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (outcome.Length > 3 && outcome[2] == 0x10 && outcome[3] == 0x10)
            {
                offset = 5;
            }

            if (outcome != null && outcome.Length > 0 && outcome[1 + offset] > 1)
            {
                return Common.getIDGError(outcome[3], outcome[4 + offset]);
            }

            retval = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retval;
        }

        /*
            this function get ethernet mac address.

            parameter:
            byte[] address: return the mac addreess.

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getEthernetMACAddress(ref byte[] address, string ip)
        {
            // A null or empty ip falls back to the address stored in IDT_Device._ip. That fallback
            // value is then used both for the connection lookup and as the classDict key.
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            // The connection is chosen from the current device type, the connection type and the
            // ip. A missing profile returns PROFILE_ERR before any instance is created.
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if(idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            // Option 0x01 selects this address kind in the shared helper. The Wi-Fi and BLE
            // wrappers below are identical except that they pass 0x03 and 0x05.
            return classDict(ip).config_getMACAddress(ref address, 0x01, ip, idt_comm);
        }

        /*
            this function get wifi mac address.

            parameter:
            byte[] address: return the mac addreess.

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getWiFiMACAddress(ref byte[] address, string ip)
        {
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            // Same flow as the Ethernet wrapper, with option byte 0x03.
            return classDict(ip).config_getMACAddress(ref address, 0x03, ip, idt_comm);
        }

        /*
            this function get BLE mac address.

            parameter:
            byte[] address: return the mac addreess.

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getBLEMACAddress(ref byte[] address, string ip)
        {
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            // Same flow as the Ethernet wrapper, with option byte 0x05.
            return classDict(ip).config_getMACAddress(ref address, 0x05, ip, idt_comm);
        }

        /// <summary>
        /// Shared by the three MAC getters. It sends the option byte as the payload over the
        /// connection that the caller resolved, using executeCommand with code 0x95 instead of the
        /// static sendCommand.
        /// </summary>
        private RETURN_CODE config_getMACAddress(ref byte[] address, byte option, string ip, IDTechComm comm)
        {
            byte[] outcome = { option };
            byte[] cmd = new byte[5];

            if (cmd.Length < 5)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = comm.executeCommand(cmd, ref outcome, false, 0x95);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (outcome.Length > 3 && outcome[2] == 0x10 && outcome[3] == 0x10)
            {
                offset = 5;
            }

            // The error test is the usual one: a status byte above 1 at 1+offset is mapped through
            // Common.getIDGError.
            if (outcome != null && outcome.Length > 0 && outcome[1 + offset] > 1)
            {
                return Common.getIDGError(outcome[3], outcome[4 + offset]);
            }

            // The address is the six bytes starting at 5+offset, so with offset 0 it is reply
            // bytes 5 to 10. A shorter reply makes Array.Copy throw.
            address = new byte[6];
            Array.Copy(outcome, 5 + offset, address, 0, 6);

            return retval;
        }

        /// <summary>
        /// Accepts only the ASCII characters '0' to '9', so digits from other scripts are rejected.
        /// An empty string returns true because the loop never runs, and a null string throws when
        /// the loop starts.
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

        /*
            this function sets the bluetooth device name and password

            parameter:
            string name:    the new name of bluetooth device 
            string oldPW:   the original password of bluetooth device
            string newPW:   the new password of bluetooth device

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_setBluetoothParameters(string name, string oldPW, string newPW)
        {
            // The checks below apply as soon as any one of the three arguments is non-null.
            // Passing all three as null skips validation and leaves data null.
            bool lengthCheckOn = false;
            if (name != null || oldPW != null || newPW != null)
                lengthCheckOn = true;

            byte[] status = new byte[6];
            byte[] cmd = new byte[15];
            byte[] data = null;

            if (lengthCheckOn == true)
            {
                // The name must have 1 to 10 characters. Both passwords must be exactly six
                // characters, and IsDigitsOnly then limits those characters to 0 to 9.
                if (name == null || name.Length == 0 || name.Length > 10)
                {
                    return RETURN_CODE.PARAMETER_ERR;
                }
                if (oldPW == null || oldPW.Length != 6)
                {
                    return RETURN_CODE.PARAMETER_ERR;
                }
                if (newPW == null || newPW.Length != 6)
                {
                    return RETURN_CODE.PARAMETER_ERR;
                }
                if (IsDigitsOnly(oldPW) == false)
                {
                    return RETURN_CODE.PARAMETER_ERR;
                }
                if (IsDigitsOnly(newPW) == false)
                {
                    return RETURN_CODE.PARAMETER_ERR;
                }

                // The packed buffer holds the name, one zero byte, the old password and the new
                // password. For example, the name "Reader" gives 13+6 = 19 bytes: the name at 0-5,
                // the zero byte at 6, the old password at 7-12 and the new password at 13-18.
                int cnt = 13 + name.Length;  // len + 1B + 6B + 6B
                data = new byte[cnt];
                int i = 0;
                // Encoding.ASCII writes one byte per character, replacing non-ASCII characters
                // with '?', so the byte count matches name.Length and the 13+name.Length sizing
                // holds.
                byte[] tmp = Encoding.ASCII.GetBytes(name);
                Array.Copy(tmp, 0, data, i, tmp.Length);
                i = i + tmp.Length;
                data[i++] = (byte)('\0');
                tmp = Encoding.ASCII.GetBytes(oldPW);
                Array.Copy(tmp, 0, data, i, tmp.Length);
                i = i + tmp.Length;
                tmp = Encoding.ASCII.GetBytes(newPW);
                Array.Copy(tmp, 0, data, i, tmp.Length);
                i = i + tmp.Length;
            }

            if (cmd.Length < 16)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref status, false, 0x35, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (status.Length > 3 && status[2] == 0x10 && status[3] == 0x10)
            {
                offset = 5;
            }

            // The reply is checked the same way as in the key slot calls, and the method returns
            // RETURN_CODE_DO_SUCCESS when the status byte is 0 or 1.
            if (status != null && status.Length > 0 && status[1 + offset] > 1)
            {
                return Common.getIDGError(status[3], status[4 + offset]);
            }

            retval = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retval;
        }

        /*
            this function sets the device network configuration

            parameter:
            bool static:     the static mode
            string address:   the new IP address 
            string subnet:    the new subnet 
            string gateway:   the new gateway
            string dns:       the new dns

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_setNetworkConfiguration(bool isStatic, string address, string subnet, string gateway, string dns)
        {
            byte[] statusCode = new byte[6];
            byte[] cmd = new byte[256];

            // When isStatic is false, param is only the separator text. When it is true, the four
            // addresses are joined between ",0x13," separators.
            string param = "0x13";
            if (isStatic == true)
            {
                // Null fields are turned into empty strings so that the concatenation below cannot
                // insert the text "null". An omitted field leaves two separators next to each
                // other.
                if (address == null)
                    address = "";
                if (subnet == null)
                    subnet = "";
                if (gateway == null)
                    gateway = "";
                if (dns == null)
                    dns = "";

                param = "0x13," + address + ",0x13," + subnet + ",0x13," + gateway + ",0x13," + dns + ",0x13,";
            }

            if (cmd.Length < 0x4C)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // The request uses code 0xE5. On success, retval is returned as it came back rather
            // than being replaced with a success value.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 0xE5, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }
            return retval;
        }

        /*
            this function sets the device Wifi configuration

            parameter:
            string mode:     wifi mode: station or hotspot
            string ssid:      the new name of wifi
            string password:  the new password of wifi
            string address:   the new IP address 
            string subnet:    the new subnet 
            string gateway:   the new gateway
            

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_setWifiConfig(string mode, string ssid, string password, string address, string subnet, string gateway)
        {
            // Limits: ssid 1 to 20 characters, password 1 to 128, and address, subnet and gateway
            // 1 to 255 each. A null string among these throws NullReferenceException here, and
            // mode is not checked at all.
            if (ssid.Length == 0 || ssid.Length > 20 || password.Length == 0 || password.Length > 128 || 
                    address.Length == 0 || address.Length > 255 || subnet.Length == 0 || subnet.Length >255 || gateway.Length == 0 || gateway.Length > 255)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }

            byte[] statusCode = new byte[6];
            byte[] cmd = new byte[1024];

            // The fields are joined in the order mode, ssid, password, address, subnet, gateway,
            // with ",0x13," between them and after the last one.
            string param = mode + ",0x13," + ssid + ",0x13," + password + ",0x13," + address 
                                + ",0x13," + subnet + ",0x13," + gateway + ",0x13,";

            if (cmd.Length < 0x170)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // The request uses code 0x3381, and the reply goes through the usual offset and
            // status-byte checks.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 0x3381, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }
            return retval;
        }

        /*
            this function gets the device Wifi configuration

            parameter: 
            ref byte mode:       wifi mode: station or hotspot
            ref string ssid:      the name of wifi
            ref string password:  the password of wifi
            ref string address:   the IP address 
            ref string subnet:    the subnet 
            ref string gateway:   the gateway


            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getWifiConfig(ref byte mode, ref string ssid, ref string password, ref string address,
            ref string subnet, ref string gateway)
        {
            byte[] statusCode = new byte[256];
            byte[] cmd = new byte[2];

            if (cmd.Length < 0x02)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // Code 0x3482 sends an empty request. The reply carries the mode byte followed by
            // zero-terminated text fields.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 0x3482, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }

            retval = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // The payload length is a big-endian pair at bytes 5 and 6, read without the offset. A
            // zero length returns success with every ref output left as the caller passed it.
            int length = statusCode[5] * 256 + statusCode[6];
            if (length == 0)
            {
                return retval;
            }

            // Byte 7 is the mode, and the text fields begin at byte 8.
            mode = statusCode[7];
            int startOffset = 8;
            int cur = 8;
            // tmp[0-4]: ssid, password, address, subnet, and gateway
            string[] tmp = new string[6];
            // Splits the rest of the reply at zero bytes. The loop stops at the end of the reply
            // or after six fields, and only the first five are used below.
            for (int index = 0; cur < statusCode.Length && index < tmp.Length; index++)
            {
                // Moves cur forward to the next zero byte, or to the end of the reply if none
                // follows.
                for (; cur < statusCode.Length && statusCode[cur] != 0; cur++)
                {
                    // search until reach \0
                }
                // The field is the bytes from startOffset up to but not including the terminator.
                // Two zero bytes in a row give an empty field.
                byte[] res = new byte[cur - startOffset];
                Array.Copy(statusCode, startOffset, res, 0, res.Length);
                // Steps over the terminator so that the next field starts just after it.
                cur++;
                startOffset = cur;

                // Each byte is written as two hex digits and then parsed back into a char with the
                // same numeric value. The net effect is one char per byte: for example, 0x41 0x42
                // becomes "4142" and then "AB".
                StringBuilder builder = new StringBuilder(res.Length * 2);  // double hex since ASCII
                foreach (byte b in res)
                    builder.AppendFormat("{0:X2}", b);

                // convert char to ASCII
                String s = builder.ToString();
                String actual = string.Empty;
                for (int idx = 0; idx < s.Length; idx = idx + 2)
                {
                    string sub = string.Empty;
                    sub = s.Substring(idx, 2);
                    UInt32 value = Convert.ToUInt32(sub, 16);
                    char ch = Convert.ToChar(value);
                    actual = actual + ch;
                }

                tmp[index] = actual;
            }

            // Fields that were never found stay null in tmp, so a reply with only three fields
            // sets subnet and gateway to null.
            ssid = tmp[0];
            password = tmp[1];
            address = tmp[2];
            subnet = tmp[3];
            gateway = tmp[4];

            return retval;
        }

        /*
            this function sets the device Wi-Fi working mode as station or hotspot

            parameter:
            string mode:     mode: 0 (station) or 1 (hotspot)

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_setWirelessWorkMode(string mode)
        {
            byte[] statusCode = new byte[6];
            byte[] cmd = new byte[5];

            if (cmd.Length < 1)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // The request uses code 0x3393. The method returns the code from sendCommand once the
            // status checks pass.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 0x3393, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }
            return retval;
        }

        /*
            this function gets the device Wi-Fi working mode

            parameter: 
            ref byte mode: mode: 0 (station) or 1 (hotspot)         

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getWirelessWorkMode(ref byte mode)
        {
            byte[] statusCode = new byte[256];
            byte[] cmd = new byte[2];

            if (cmd.Length < 0x02)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // Code 0x3394 sends an empty request.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 0x3394, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }

            retval = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // The mode is byte 7 of the reply, read at a fixed index without the offset.
            mode = statusCode[7];
            return retval;
        }

        /*
            this function gets the device network configuration

            parameter: 
            ref bool static:     the static mode
            ref string address:   the IP address 
            ref string subnet:    the subnet 
            ref string gateway:   the gateway
            ref string dns:       the dns

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getNetworkConfiguration(ref bool isStatic, ref string address,
            ref string subnet, ref string gateway, ref string dns)
        {
            byte[] statusCode = new byte[256];
            byte[] cmd = new byte[2];

            if (cmd.Length < 0x02)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, 0x3481, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            int offset = 0;
            // A null reply or one shorter than seven bytes returns NO_RESP_FROM_DEVICE before any
            // byte is indexed, unlike the other getters in this class.
            if (statusCode == null || statusCode.Length < 7)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            if (statusCode.Length > 3 && statusCode[2] == 0x10 && statusCode[3] == 0x10)
            {
                offset = 5;
            }

            if (statusCode != null && statusCode.Length > 0 && statusCode[1 + offset] > 1)
            {
                return Common.getIDGError(statusCode[3], statusCode[4 + offset]);
            }
            retval = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // Byte 7 set to 0x01 means static. The test uses a fixed index, while the length and
            // data below are shifted by the offset.
            isStatic = (statusCode[7] == 0x01) ? true : false;
            // The length pair, minus four, gives the number of text bytes. For example, 0x00 and
            // 0x24 give 36-4 = 32 bytes starting at 8+offset. A declared length below four makes
            // the array size negative and throws.
            int length = (statusCode[5 + offset] * 256) + statusCode[6 + offset] - 4;

            byte[] networkInfo = new byte[length];
            Array.Copy(statusCode, 8 + offset, networkInfo, 0, networkInfo.Length);
            // Every 0x13 byte is turned into a zero byte before decoding, so those bytes end up as
            // '\0' characters around the commas instead of staying part of the fields.
            for (int i = 0; i < networkInfo.Length; i++)
            {
                if (networkInfo[i] == 0x13)
                    networkInfo[i] = 0x0;
            }
            string networkStr = Encoding.UTF8.GetString(networkInfo);
            char[] charSeparators = new char[] { ',' };
            // Splitting on commas gives one more piece than there are commas.
            string[] result = networkStr.Split(charSeparators);
            // A field is assigned only when a later piece exists after it, so the last piece is
            // never used. For example, "a,b,c,d," splits into five pieces and fills all four
            // outputs, while "a,b" sets only address. Outputs that are not assigned keep the
            // caller's values.
            if (result.Length >= 2)
                address = result[0];
            if (result.Length >= 3)
                subnet = result[1];
            if (result.Length >= 4)
                gateway = result[2];
            if (result.Length >= 5)
                dns = result[3];
            return retval;
        }

        /*
            this function sets the data masking Parameters

            parameter: byte prePAN, allow to display leading digits of PAN
                       byte postPAN, allow to display trailing digits of PAN
                       byte asciiMask, mask specific ASCII character of track 1 and 2 with asterisk ‘*’ or 0x2A
                       byte hexMask, mask specific hex character of track 3 with asterisk ‘*’ or 0x2A
                       bool maskExp, mask expiration date with asterisk ‘*’ or 0x2A
            return:
            RETURN_CODE:      return code.
        */
        public static RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask,
                    bool maskExp, String ip = "")
        {
            // Same ip fallback, profile lookup and per-ip forwarding as the MAC getters.
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            return classDict(ip).config_setMasking(prePAN, postPAN, asciiMask, hexMask, maskExp, ip, idt_comm);
        }

        /// <summary>
        /// Validates the values, then sends a payload that ends with tag 9F84 and the five masking
        /// bytes over the caller's connection.
        /// </summary>
        private RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp, String ip, IDTechComm comm)
        {
            // Accepted ranges: prePAN 0 to 6, postPAN 0 to 4, asciiMask and hexMask 0 to 3. The
            // parameters are bytes, so only the upper bounds can reject a value.
            if (prePAN < 0 || prePAN > 6)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            if (postPAN < 0 || postPAN > 4)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            if (asciiMask < 0 || asciiMask > 3)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            if (hexMask < 0 || hexMask > 3)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }

            // The fixed leading bytes end with tag bytes 0x9F 0x84, which is the tag
            // config_getMasking looks up. The four checked values and an expiry byte follow at
            // indices 7 to 11.
            byte[] outcome = { 0x01, 0x0D, 0x0A, 0x00, 0x0E, 0x9F, 0x84, prePAN, postPAN, asciiMask, hexMask, 0x00};
            if (maskExp)
                outcome[11] = 0x01; //mask expiration date

            byte[] cmd = new byte[6];
            bool sredFlag = false;

            if (cmd.Length < 6)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // executeCommand carries its own code, 0x07361111, and the reply comes back in
            // outcome.
            RETURN_CODE retval = comm.executeCommand(cmd, ref outcome, sredFlag, 0x07361111);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // The reply must be exactly six bytes. A null reply passes this test and would then
            // fail on the index below.
            if (outcome != null && outcome.Length != 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            // This reply layout differs from the offset-based calls: the status byte is at index
            // 4, and the error is built from bytes 0 and 5.
            if (outcome[4] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5]);
            }

            return retval;
        }

        /*
            this function gets the data masking Parameters

            parameter: ref byte prePAN, returns the displaying leading digits of PAN
                       ref byte postPAN, returns the displaying trailing digits of PAN
                       ref byte asciiMask, returns the muned specific ASCII character of track 1 and 2
                       ref byte hexMask, returns the masked specific hex character of track 3
                       ref bool maskExp, returns if the expiration date is masked
                       String ip, ip address
            return:
            RETURN_CODE:      return code.
        */
        public static RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask,
                    ref bool maskExp, String ip = "")
        {
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            return classDict(ip).config_getMasking(ref prePAN, ref postPAN, ref asciiMask, ref hexMask, ref maskExp, ip, idt_comm);
        }

        private RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask,
                   ref bool maskExp, String ip, IDTechComm comm)
        {
            byte[] outcome = new byte[256];
            byte[] cmd = new byte[2];
            bool sredFlag = false;

            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = comm.executeCommand(cmd, ref outcome, sredFlag, 0x07362222);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // A reply shorter than six bytes returns NO_RESP_FROM_DEVICE.
            if (outcome != null && outcome.Length < 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            if (outcome[4] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5]);
            }

            // The data length is the big-endian pair at bytes 2 and 3, and the data starts at byte
            // 6. For example, 0x00 and 0x08 copy bytes 6 to 13.
            int length = outcome[2] * 256 + outcome[3];
            byte[] extractData = new byte[length];
            Array.Copy(outcome, 6, extractData, 0, length);

            // The tag data is parsed into a map from tag text to value hex text.
            Dictionary<string, string> root = Common.processTLVUnencrypted(extractData, false);
            if (root.ContainsKey("9F84"))
            {
                String dataString = root["9F84"];
                // The value must be ten hex characters, meaning five bytes, given in the order
                // used by the setter. A value of any other length leaves every output unchanged.
                if (dataString.Length == 10)
                {
                    byte[] masking = Common.getByteArray(dataString);
                    prePAN = masking[0];
                    postPAN = masking[1];
                    asciiMask = masking[2];
                    hexMask = masking[3];
                    maskExp = (masking[4] == 0x01) ? true : false;
                }
            }
            else
            {
                // When the tag is absent, fixed values are returned: 0 leading digits, 4 trailing
                // digits, ASCII and hex masks of 1, and the expiration date not masked.
                prePAN = 0;
                postPAN = 4;
                asciiMask = 1;
                hexMask = 1;
                maskExp = false;
            }
            return retval;
        }

        /*
            this function sets the track format

            parameter: byte mode, HID(0x01) or tags format (0x00)
            return:
            RETURN_CODE:      return code.
        */
        public static RETURN_CODE config_setTrackFormat(byte option, String ip = "")
        {
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            return classDict(ip).config_setTrackFormat(option, ip, idt_comm);
        }

        /// <summary>
        /// Accepts only option 0 or 1 and sends it after tag bytes 0x9F 0x82, using code
        /// 0x07202222.
        /// </summary>
        private RETURN_CODE config_setTrackFormat(byte option, String ip, IDTechComm comm)
        {
            if (option < 0 || option > 0x01)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }

            byte[] outcome = { 0x01, 0x0D, 0x0A, 0x00, 0x0E, 0x9F, 0x82, option };

            byte[] cmd = new byte[6];
            bool sredFlag = false;

            if (cmd.Length < 6)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = comm.executeCommand(cmd, ref outcome, sredFlag, 0x07202222);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // Same six-byte reply requirement and index-4 status test as the masking setter.
            if (outcome != null && outcome.Length != 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            if (outcome[4] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5]);
            }

            return retval;
        }

        /*
            this function gets the track format setting

            parameter: ref byte mode, HID(0x01) or tags format (0x00)
            return:
            RETURN_CODE:      return code.
        */
        public static RETURN_CODE config_getTrackFormat(ref byte option, String ip = "")
        {
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            return classDict(ip).config_getTrackFormat(ref option, ip, idt_comm);
        }

        private RETURN_CODE config_getTrackFormat(ref byte option, String ip, IDTechComm comm)
        {
            byte[] outcome = new byte[256];
            byte[] cmd = new byte[2];
            bool sredFlag = false;

            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = comm.executeCommand(cmd, ref outcome, sredFlag, 0x07202223);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // A null reply, or one too short to hold the six-byte header, returns
            // NO_RESP_FROM_DEVICE.
            if (outcome == null || outcome.Length < 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            // The reply must also hold the full declared data. For example, a length pair of 0x00
            // and 0x0A needs at least 16 bytes, which keeps the copy below in range.
            if (outcome.Length < 6 + outcome[2] * 256 + outcome[3])
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            if (outcome[4] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5]);
            }

            int length = outcome[2] * 256 + outcome[3];
            byte[] extractData = new byte[length];
            Array.Copy(outcome, 6, extractData, 0, length);

            Dictionary<string, string> root = Common.processTLVUnencrypted(extractData, false);
            // The 9F82 value must be eight hex characters, meaning four bytes, and the option is
            // the third of those bytes. When the tag is missing, the option becomes 0x01.
            if (root.ContainsKey("9F82"))
            {
                String dataString = root["9F82"];
                if (dataString.Length == 8)
                {
                    byte[] settings = Common.getByteArray(dataString);
                    option = settings[2];
                }
            }
            else
                option = 0x01; // default option

            return retval;
        }

        /*
            this function sets the white list to Phase 2.0

            parameter: byte[] data, 
            return:
            RETURN_CODE:      return code.
        */
        public static RETURN_CODE config_setWhiteList(byte[] data, String ip = "")
        {
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            return classDict(ip).config_setWhiteList(data, ip, idt_comm);
        }

        /// <summary>
        /// Performs three exchanges in order over the same connection. Each one must return exactly
        /// six bytes and pass the status test, or the method stops with that error.
        /// </summary>
        private RETURN_CODE config_setWhiteList(byte[] blob, String ip, IDTechComm comm)
        {
            byte[] outcome = new byte[6];
            byte[] cmd = new byte[7];
            bool sredFlag = false;

            if (cmd.Length < 6)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = comm.executeCommand(cmd, ref outcome, sredFlag, 0x073b1111);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            if (outcome != null && outcome.Length != 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            // The offset is computed once from the first reply and reused to check the second and
            // third replies.
            int offset = 0;
            if (outcome.Length > 3 && outcome[2] == 0x10 && outcome[3] == 0x10)
            {
                offset = 5;
            }

            if (outcome[4 + offset] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5 + offset]);
            }

            // Waits through Common.pause(10) before sending the list itself, and again before the
            // final exchange.
            Common.pause(10);
            // The caller's blob is sent as a command that Common.grsiP2Command builds from 0x80
            // and 0x0B.
            cmd = Common.grsiP2Command(0x80, 0x0B, blob);
            retval = comm.executeCommand(cmd, ref outcome, sredFlag, 0x073b2222);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            if (outcome != null && outcome.Length != 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            if (outcome[4 + offset] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5 + offset]);
            }

            Common.pause(10);
            int commID = 0x80;
            // Casting tag to byte keeps only its low byte, so (byte)0x8d0c is 0x0C, and the
            // command is built from 0x80, 0x0C and a single zero byte.
            int tag = 0x8d0c;
            byte[] temp = { 0x00 };
            cmd = Common.grsiP2Command((byte)commID, (byte)tag, temp);

            retval = comm.executeCommand(cmd, ref outcome, sredFlag, 0x073b2222);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            if (outcome != null && outcome.Length != 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            if (outcome[4 + offset] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5 + offset]);
            }

            return retval;
        }

        /*
            this function gets the white list of Phase 2.0

            parameter: byte[] data,
            return:
            RETURN_CODE:      return code.
        */
        public static RETURN_CODE config_getWhiteList(ref Dictionary<string, string> data, String ip = "")
        {
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if (idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            return classDict(ip).config_getWhiteList(ref data, ip, idt_comm);
        }

        private RETURN_CODE config_getWhiteList(ref Dictionary<string, string> blob, String ip, IDTechComm comm)
        {
            byte[] outcome = new byte[256];
            byte[] cmd = new byte[7];
            bool sredFlag = false;

            if (cmd.Length < 6)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // A single exchange with code 0x073c1111 requests the list.
            RETURN_CODE retval = comm.executeCommand(cmd, ref outcome, sredFlag, 0x073c1111);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            if (outcome == null || outcome.Length < 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            if (outcome[4] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5]);
            }
            // The caller's dictionary is always replaced once the status passes, so an empty reply
            // gives an empty, non-null result.
            blob = new Dictionary<string, string>();

            //no response data check
            if (outcome.Length > 7 && outcome[6] == 0x8d && outcome[7] == 0x0C)
            {
                // Entries are read only when bytes 6 and 7 are 0x8D 0x0C. Parsing starts at byte
                // 9, past those two bytes and byte 8.
                int offset = 9;

                // A 0x81 byte means the length sits in the next byte.
                if (outcome[offset] == 0x81)
                {
                    offset++;
                }
                int length = outcome[offset++];
                // A length byte of 0x82 means the real length is the big-endian pair that follows.
                // For example, bytes 82 01 04 give 260, and the value then starts three bytes
                // later.
                if (length == 0x82)
                {
                    length = outcome[offset++] * 256;
                    length += outcome[offset++];
                }

                byte[] value = new byte[length];
                Array.Copy(outcome, offset, value, 0, length);

                offset = 0;
                // Walks the value one entry at a time. Each entry starts with a type byte followed
                // by a length byte.
                while (offset < length)
                {
                    // In a type 0x01 entry, byte offset+1 is the key length, and the value length
                    // is byte offset+2 minus one minus the key length. The key starts at offset+3
                    // and the value at offset+4 plus the key length. For example, a key length of
                    // 2 and a byte offset+2 of 5 give a two-byte value.
                    if (value[offset] == 0x01)
                    {
                        int key_length = value[offset + 1];
                        int value_length = value[offset + 2] - 1 - key_length;
                        byte[] key = new byte[key_length];
                        byte[] val = new byte[value_length];
                        Array.Copy(value, offset + 3, key, 0, key_length);
                        Array.Copy(value, offset + 4 + key_length, val, 0, value_length);
                        string key_str = Common.getHexStringFromBytes(key);
                        // When a key appears more than once, only the first occurrence is kept.
                        if (blob.ContainsKey(key_str) == false)
                            blob.Add(key_str, Common.getHexStringFromBytes(val));
                    }
                    else
                    {
                        // Other entry types carry only a key, stored with an empty string as its
                        // value.
                        int key_length = value[offset + 1];
                        byte[] key = new byte[key_length];
                        Array.Copy(value, offset + 2, key, 0, key_length);
                        string key_str = Common.getHexStringFromBytes(key);
                        if (blob.ContainsKey(key_str) == false)
                            blob.Add(key_str, "");
                    }

                    // The walk moves past the type byte, the length byte and the number of bytes
                    // that the length byte gives.
                    offset += value[offset + 1] + 2;
                }
            }
            return retval;
        }
        // Set the device date 
        public static RETURN_CODE config_setDate(int year, int month, int day)
        {
            // Year is two digits, 0 to 99. Month is 1 to 12, and day is 1 to 31 with no per-month
            // check, so 31 is accepted for any month.
            if (year < 0 || year > 99)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            if (month < 1 || month > 12)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            if (day < 1 || day > 31)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }

            byte[] cmd = { };
            byte[] outcome = null;
            if (cmd.Length < 1)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref outcome, false, "");
            if (outcome != null && outcome.Length != 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            int offset = 0;
            if (outcome.Length > 3 && outcome[2] == 0x10 && outcome[3] == 0x10)
            {
                offset = 5;
            }

            if (outcome[4 + offset] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5 + offset]);
            }
            return retval;
        }

        // Retrieves the device date 
        public static RETURN_CODE config_getDate(ref int year, ref int month, ref int day)
        {
            byte[] cmd = { };
            byte[] outcome = null;
            if (cmd.Length < 1)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref outcome, false, "");
            if (outcome != null && outcome.Length != 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            int offset = 0;
            if (outcome.Length > 3 && outcome[2] == 0x10 && outcome[3] == 0x10)
            {
                offset = 5;
            }

            if (outcome[4 + offset] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5 + offset]);
            }

            if (outcome.Length > 11)
            {
                byte year1 = outcome[9];
                byte year2 = outcome[10];
                byte month1 = outcome[11];
                byte day1 = outcome[12];
                // The year joins two converted bytes as hundreds and units. For example, if the
                // conversions give 20 and 24, the year is 2024.
                year = (Common.BcdToDec(year1) * 100) + Common.BcdToDec(year2);
                month = Common.BcdToDec(month1);
                day = Common.BcdToDec(day1);
            }
            return retval;
        }

        // Sets the device Time
        public static RETURN_CODE config_setTime(int hour, int minute)
        {
            // Hour must be 0 to 23 and minute 0 to 59. Values outside these ranges return
            // PARAMETER_ERR.
            if (hour < 0 || hour > 23)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            if (minute < 0 || minute > 59)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }

            byte[] cmd = { };
            byte[] outcome = null;
            if (cmd.Length < 1)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref outcome, false, "");
            if (outcome != null && outcome.Length != 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            int offset = 0;
            if (outcome.Length > 3 && outcome[2] == 0x10 && outcome[3] == 0x10)
            {
                offset = 5;
            }

            if (outcome[4 + offset] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5 + offset]);
            }
            return retval;
        }

        // Retrieves the device Time 
        public static RETURN_CODE config_getTime(ref int hour, ref int minute)
        {
            byte[] cmd = { };
            byte[] outcome = null;
            if (cmd.Length < 1)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref outcome, false, "");
            if (outcome != null && outcome.Length != 6)
            {
                return RETURN_CODE.NO_RESP_FROM_DEVICE;
            }

            int offset = 0;
            if (outcome.Length > 3 && outcome[2] == 0x10 && outcome[3] == 0x10)
            {
                offset = 5;
            }

            if (outcome[4 + offset] > 1)
            {
                return Common.getIDGError(outcome[0], outcome[5 + offset]);
            }

            if (outcome.Length > 11)
            {
                byte hour1 = outcome[9];
                byte minute1 = outcome[10];
                // Hour and minute come from reply bytes 9 and 10, each passed through
                // Common.BcdToDec.
                hour = Common.BcdToDec(hour1);
                minute = Common.BcdToDec(minute1);
            }
            return retval;
        }

        // Retrieves the device serial number. 
        public static RETURN_CODE config_getSerialNumber(ref string sNumber, string ip)
        {
            // Same ip fallback, profile lookup and per-ip forwarding as the other connection-based
            // getters.
            if (ip == null || (ip.Length == 0))
                ip = IDT_Device._ip;
            IDTechComm idt_comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType(), ip);
            if(idt_comm == null)
                return RETURN_CODE.PROFILE_ERR;
            return classDict(ip).config_getSerialNumber(ref sNumber, ip, idt_comm);
        }

        private RETURN_CODE config_getSerialNumber(ref string sNumber, string ip, IDTechComm comm)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[2];
            bool sredFlag = false;

            cmd = Common.getByteArray("0x24,0x24");

            if (cmd.Length < 2)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // Sends the converted command over the caller's connection with code 0x05. This reply
            // uses byte 2 and byte 4 as markers instead of the offset scheme.
            RETURN_CODE retval = comm.executeCommand(cmd, ref statusCode, sredFlag, 0x05);
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // Success needs byte 2 equal to 0x10 and at least five bytes in the reply.
            if (statusCode[2] != 0x10 || (statusCode.Length < 5))
            {
                // A five- or six-byte reply whose byte 4 is 0x10 becomes a RETURN_CODE from bytes
                // 1 and 2 as a big-endian pair. Any other shape gives UNKNOWN_ERR.
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }
            else
            {
                // The array has length-5 elements, but the loop fills only length-6 of them,
                // starting from reply byte 4. For example, a 12-byte reply copies bytes 4 to 9
                // into the first six elements and leaves the seventh as zero.
                byte[] serialnumber = new byte[statusCode.Length - 5];
                for (int i = 0; i < (statusCode.Length - 6); i++)
                {
                    serialnumber[i] = statusCode[i + 4];
                }

                byte[] textBytes = { 0x54, 0x45 }; // "TE" -> "test mode"

                // SequenceEqual compares the whole array, so the text "test mode" is returned only
                // when the array holds exactly the two listed bytes.
                if (Enumerable.SequenceEqual(serialnumber, textBytes))
                    sNumber = "test mode";
                else
                    sNumber = Encoding.ASCII.GetString(serialnumber);

                // Every 0x13 character is removed from the final text.
                sNumber = sNumber.Replace("\x13", string.Empty);
                return retval;
            }
        }

        /*
            this function will set the device serial number.

            parameter:
            string serial:  the new device serial number.

            return:
            RETURN_CODE:    return code.
        */
        private static RETURN_CODE config_setSerialNumber(string serial)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[256];

            if (cmd.Length < 0x0C)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retVal = IDTechComm.sendCommand(cmd, ref statusCode, false, "");
            if (retVal > RETURN_CODE.USER_SKIP)
            {
                return retVal;
            }

            // A zero in reply byte 1 takes the error branch. Any other value there returns the
            // send result unchanged.
            if (statusCode[1] == 0x00)
            {
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }
            else
                return retVal;
        }

        /*
            this function will set the Sounds and Light.

            parameter:
            bool firmwareControlMSRLED: bool firmwareControlMSRLED,
            bool firmwareControlICCLED:

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_setLEDController(bool firmwareControlMSRLED,
            bool firmwareControlICCLED = true)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[700];
            bool sredFlag = false;

            if (cmd.Length < 700)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, sredFlag, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // Here byte 2 equal to 0x10 is the error marker, the opposite of the getter below,
            // which needs byte 2 to be 0x10 to succeed.
            if (statusCode[2] == 0x10)
            {
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }

            // The MSR flag is stored in IDT_Device only after the reply passes, so the shared
            // state stays as it was when the device refuses.
            IDT_Device.setsoftwareControlMSRLED((firmwareControlMSRLED == true) ? true : false, "");
            return retval;
        }

        /*
            this function will get the Sounds and Light.

            parameter:
            bool firmwareControlMSRLED: out, bool firmwareControlMSRLED,
            bool firmwareControlICCLED: out, bool firmwareControlICCLED

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[2];
            bool sredFlag = false;

            if (cmd.Length < 0x02)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, sredFlag, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // The getter treats byte 2 equal to 0x10 as success, and any other value takes the
            // error branch.
            if (statusCode[2] != 0x10)
            {
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }

            // A byte 0 of exactly 0x01 turns firmware control of the MSR LED on. Any other value
            // turns it off.
            if (statusCode[0x00] == 0x01)
                firmwareControlMSRLED = true;
            else
                firmwareControlMSRLED = false;

            // Byte 1 is read the same way for the ICC LED.
            if (statusCode[0x01] == 0x01)
                firmwareControlICCLED = true;
            else
                firmwareControlICCLED = false;

            // Both answers are copied into IDT_Device static state: the MSR flag through its
            // setter and the ICC flag by direct assignment.
            IDT_Device.setsoftwareControlMSRLED((firmwareControlMSRLED == true) ? true : false, "");
            IDT_Device.softwareControlICCLED = (firmwareControlICCLED == true) ? true : false;
            return retval;
        }

        /*
            this function will enable and disable the firmware control beeper.

            parameter:
            bool firmwareControlBeeper,

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[700];
            bool sredFlag = false;

            if (cmd.Length < 700)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, sredFlag, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            if (statusCode[2] == 0x10)
            {
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }

            // As with the LED setter, the beeper flag reaches IDT_Device only after the reply
            // passes the marker test.
            IDT_Device.setsoftwareControlBeeper((firmwareControlBeeper == true) ? true : false, "");
            return retval;
        }

        /*
            this function will get the beeper configuration.

            parameter:
            out bool firmwareControlBeeper,

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[2];
            bool sredFlag = false;

            if (cmd.Length < 0x02)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, sredFlag, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            if (statusCode[2] != 0x10)
            {
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }

            // Only a byte 0 of exactly 0x01 counts as on. The result is then copied into
            // IDT_Device as well.
            if (statusCode.Length > 0x00 && statusCode[0x00] == 0x01)
                firmwareControlBeeper = true;
            else
                firmwareControlBeeper = false;

            IDT_Device.setsoftwareControlBeeper((firmwareControlBeeper == true) ? true : false, "");
            return retval;
        }

        /*
            this function will set the device magstripe and SmartCard encryption control.

            parameter:
            bool msr: mag encryption control.
            bool icc: SmartCard encryption control

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[700];
            bool sredFlag = false;

            if (cmd.Length < 700)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, sredFlag, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // Same reply marker test as the other setters that use byte 2. On success, the send
            // result is returned unchanged.
            if (statusCode[2] == 0x10)
            {
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }
            return retval;
        }

        /*
            this function will retrieve encryption status.

            parameter:
            out bool msr: mag encryption control.
            out bool icc: SmartCard encryption control

            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[2];
            bool sredFlag = false;

            if (cmd.Length < 0x02)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, sredFlag, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // Success needs byte 2 equal to 0x10 and at least five bytes in the reply.
            if (statusCode[2] != 0x10 || statusCode.Length < 5)
            {
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }

            byte status = statusCode[0x00];
            // Only the low two bits of byte 0 are used. 0x02 means MSR only, 0x01 means ICC only,
            // and 0x00 means neither. For example, 0x06 masks to 2 and gives msr true and icc
            // false. A value of 0x03 leaves both outputs as the caller passed them.
            if ((status & 0x03) == 0x02)
            {
                msr = true;
                icc = false;
            }
            else if ((status & 0x03) == 0x01)
            {
                msr = false;
                icc = true;
            }
            else if ((status & 0x03) == 0x00)
            {
                msr = false;
                icc = false;
            }

            // Only the MSR result is stored in IDT_Device, and the ICC result is not kept there.
            IDT_Device.isMSREncryptionEnabled = msr;
            return retval;
        }

        /*
            this function will set the device baud rate.

            parameter:
            int baud:           the new baud rate.

            return:
            RETURN_CODE:        return code.
        */
        public static RETURN_CODE config_setBaudRate(int baud)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[256];
            // The device type, protocol, connection type and serial port are read before anything
            // is sent, so the reopen below uses the settings that were in effect before the close.
            IDT_DEVICE_Types dev = IDT_Device.getDeviceType();
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            DEVICE_INTERFACE_Types interfaceType = IDT_Device.getConnectionType();
            int port = IDT_Device.getSerialPort();

            // Accepts any rate from 1200 to 57600, or exactly 115200.
            if (!((baud >= 1200 && baud <= 57600) || baud == 115200))
            {
                return RETURN_CODE.PARAMETER_ERR;
            }

            // The command text is "0x12," followed by the decimal rate, converted by
            // Common.getByteArray. A conversion shorter than four bytes returns PARAMETER_ERR.
            cmd = Common.getByteArray("0x12," + baud.ToString());
            if (cmd.Length < 0x04)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            if (statusCode[2] == 0x10)
            {
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }

            // Only on a serial connection, and only after the device accepts the new rate, the
            // device is closed through Profile.closeDevice and reopened with
            // IDT_Device.useSerialPort using the saved settings plus a rate index.
            if (interfaceType == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                bool ret = Profile.closeDevice(dev, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB_VCOM_HID, "");
                int index = 0;
                // Maps the nine listed rates to indices 0 to 8 in ascending order. For example,
                // 9600 gives 3 and 115200 gives 8.
                switch (baud)
                {
                    case 1200:
                        index = 0;
                        break;
                    case 2400:
                        index = 1;
                        break;
                    case 4800:
                        index = 2;
                        break;
                    case 9600:
                        index = 3;
                        break;
                    case 14400:
                        index = 4;
                        break;
                    case 19200:
                        index = 5;
                        break;
                    case 38400:
                        index = 6;
                        break;
                    case 57600:
                        index = 7;
                        break;
                    case 115200:
                        index = 8;
                        break;
                }
                ret = IDT_Device.useSerialPort(dev, protocol, port, index);
            }
            return retval;
        }

        /*
            this function will get the device baud rate.

            parameter:
            ref int baud:           the device baud rate.

            return:
            RETURN_CODE:        return code.
        */
        public static RETURN_CODE config_getBaudRate(ref int baud)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[256];

            cmd = Common.getByteArray("0x14");

            if (cmd.Length < 1)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            if (statusCode[2] == 0x10)
            {
                if ((statusCode.Length == 6 || statusCode.Length == 5) && statusCode[4] == 0x10)
                    return (RETURN_CODE)((statusCode[1] << 8) + statusCode[2]);
                else
                    return RETURN_CODE.UNKNOWN_ERR;
            }

            // The rate value is byte 0 of the reply minus one. For example, a byte of 0x04 gives
            // 3.
            baud = statusCode[0x00] - 1;

            return retval;
        }

        /*
            this function will set the the Swipe and Done state.

            parameter:
            byte swipeVal,      The LED state for the Swipe state 0x04: fast blinking green
                                                                  0x0C: fast dual blinking blue/orange
                                        The LED state for the Done state  0x01: both LEDs are rapidly blinking at the same time
                                                                  0x04: fast blinking green
            byte doneVal,       The LED state for the Done state
            byte delay:         The delay in seconds before entering the offline state after transaction is completed

            return:             RETURN_CODE
        */
        public static RETURN_CODE config_setSwipeandDone(byte swipeVal, byte doneVal, byte delay)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[256];

            // swipeVal must be 0x04 or 0x0C, doneVal must be 0x01 or 0x04, and delay must be at
            // most 15.
            if (swipeVal == 0x00 || (swipeVal != 0x04 && swipeVal != 0x0C))
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            if (doneVal == 0x00 || (doneVal != 0x01 && doneVal != 0x04))
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            if (delay > 15)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            if (cmd.Length < 0x04)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            // Unlike the other setters, this one inspects no reply bytes. The result of
            // sendCommand is the whole outcome.
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            return retval;
        }

        /*
            this function will get the the Swipe and Done state.

            parameter:
            byte swipeVal,      The LED state for the Swipe state 0x04: fast blinking green
                                                                  0x0C: fast dual blinking blue/orange
            byte doneVal,       The LED state for the Done state  0x01: both LEDs are rapidly blinking at the same time
                                                                  0x04: fast blinking green
            byte delay:         The delay in seconds before entering the offline state after transaction is completed


            return:
            RETURN_CODE:    return code.
        */
        public static RETURN_CODE config_getSwipeandDone(ref byte swipeVal, ref byte doneVal, ref byte delay)
        {
            byte[] statusCode = new byte[5];
            byte[] cmd = new byte[256];

            if (cmd.Length < 0x01)
            {
                return RETURN_CODE.PARAMETER_ERR;
            }
            RETURN_CODE retval = IDTechComm.sendCommand(cmd, ref statusCode, false, "");
            if (retval > RETURN_CODE.USER_SKIP)
            {
                return retval;
            }

            // Each output is set only if the reply is long enough to hold it: swipe from byte 0,
            // done from byte 2, delay from byte 4. For example, a three-byte reply sets swipe and
            // done but leaves delay unchanged.
            if (statusCode.Length > 0x00)
                swipeVal = statusCode[0x00];
            if (statusCode.Length > 0x02)
                doneVal = statusCode[0x02];
            if (statusCode.Length > 0x04)
                delay = statusCode[0x04];

            return retval;
        }
    }
}
