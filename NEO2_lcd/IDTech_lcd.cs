using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using IDTechSDK;
namespace NEO2_lcd
{
    partial class IDTech_lcd
    {
        /// <summary>
        /// Maps a connection key to the IDTech_lcd instance that serves it. It is created on the
        /// first classDict call and read or written only while dictLock is held.
        /// </summary>
        private static Dictionary<string, IDTech_lcd> _classDict;
        /// <summary>
        /// Shared lock for classDict. Two threads asking for the same new key at once cannot both
        /// reach Add, which would throw ArgumentException on the second insert.
        /// </summary>
        private static object dictLock = new object();
        private static bool clearFlag = false;
        /// <summary>
        /// Returns the one instance stored for a key, creating it on first use. The key is the ip
        /// text exactly as given, apart from the two normalisations below, so two different strings
        /// always get two separate instances.
        /// </summary>
        public static IDTech_lcd classDict(string ip)
        {
            // The whole lookup-or-create runs under the lock, including the lazy creation of the
            // dictionary itself.
            lock (dictLock)
            {
                // With IDT_Device.singleClassInstance set, the ip argument is discarded, so every
                // caller lands on the same entry whatever connection it names.
                if (IDT_Device.singleClassInstance)
                    ip = "";
                // Null and empty keys, including the one forced just above, are all stored under
                // one fixed fifteen-character key made of zero digits.
                if (ip == null || ip.Length == 0)
                    ip = "000000000000000";
                if (_classDict == null)
                    _classDict = new Dictionary<string, IDTech_lcd>();
                // For a missing key a new instance is stored and returned; otherwise the stored
                // one comes back. A key is never replaced once present, and entries are never
                // removed here.
                if (!_classDict.ContainsKey(ip))
                {
                    IDTech_lcd temp_classDict = new IDTech_lcd();
                    _classDict.Add(ip, temp_classDict);
                    return temp_classDict;
                }
                else
                {
                    return _classDict[ip];
                }
            }
        }
        /*****************************************************************************/
        /* DLL Information (for Display Device) */
        /*****************************************************************************/
        //Returns the current DLL version in string format
        public static string DLL_Version()
        {
            // FileVersionInfo reads the version resource of the file at this assembly's Location.
            // ProductName and FileVersion come from two separate reads of the same path.
            String name = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            String version = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            // The result is the product name and file version separated by one space.
            // String.Format writes a null argument as empty text, which leaves just the space and
            // the other part.
            return String.Format("{0} {1}", name, version);
        }
        /*****************************************************************************/
        /* Custom Display Mode functions */
        /*****************************************************************************/
        /*
         * This command allows the device to exit Custom Display and revert back to
         * a predefined menu state/mode. If an application unexpectedly crashes or is 
         * not properly written, the Neo 2 could potentially remain in Custom Display Mode 
         * and become unresponsive. Calling this method can recover the unit without 
         * a hard power cycle.
         * 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_customDisplayMode(bool enable)
        {
            // Receives the reply by reference. Starting from an empty array makes every length
            // guard below false if nothing is written into it, so such a call falls through to
            // success.
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];
            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Unlike the screen methods, this goes through the static IDTechComm.sendCommand and
            // takes no ip, so it does not use the classDict instances or a Profile connection.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 2, "");
            // Transport results ordered after RETURN_CODE_EXE_USB_ERR in the enum are returned
            // unchanged. Anything at or below it, success included, goes on to the reply bytes.
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // When byte 4 is 0xDF and byte 7 is 0x78, index becomes 1 and the status byte and
            // second error byte below are each read one position later.
            if (data != null && data.Length > 1 && data[4] == 0xDF && data[7] == 0x78)
                index = 1;
            // A nonzero status byte (byte 6, or byte 7 when shifted) is a device-side failure.
            // Common.getIDGError turns byte 8 and byte 9+index into the code returned. Example:
            // unshifted, status at byte 6 nonzero gives an error built from bytes 8 and 9.
            if (data != null && data.Length > 5 && data[6 + index] > 0)
                return Common.getIDGError(data[8], data[9 + index]);

            // Reached with a zero status or a reply of six bytes or fewer. The transport value is
            // replaced by plain success.
            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // return final result code
            return retValue;
        }
        /*****************************************************************************/
        /* Input event functions */
        /*****************************************************************************/
        /*
         * Clears all input events in the queue.
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_clearInputEvents()
        {
            // As in lcd_customDisplayMode, an empty reply array keeps the guarded reads below from
            // running when nothing comes back.
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];
            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Same static path as lcd_customDisplayMode, with 52 in the fourth argument position,
            // the value lcd_getInputEvent and lcd_captureSignature also pass.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 52, "");
            // Results ordered after RETURN_CODE_EXE_USB_ERR are handed straight back.
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[3] == 0xDF && data[6] == 0x78)
                index = 1;
            // Returns whatever sendCommand produced at or below the threshold. No status byte is
            // examined here, so a reply's contents do not change the result.
            return retValue;
        }
        /*
         * Gets the next single input event. 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_getInputEvent(byte timeout)
        {
            // The buffer handed to sendCommand by reference starts as two bytes, a zero and the
            // timeout as passed in. Afterwards it is read as the device reply.
            byte[] data = new byte[2] { 0x00, timeout };
            byte[] sendData = new byte[1];
            if (timeout < 1)
                timeout = 1;

            // The comm layer is prepared and its additional-data wait is armed before sending. The
            // device-error and full-event paths below each call cancelWaitForAdditionalData. The
            // transport-failure return and a reply of eight bytes or fewer leave the wait armed.
            IDTechSDK.IDTechComm.possibleResponse("");
            IDTechSDK.IDTechComm.waitForAdditionalData(true, ""); //for both

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // The fourth argument is 52, as in lcd_clearInputEvents and lcd_captureSignature.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 52, "");
            // A missing reply is converted to success before the threshold check, so a silent
            // device still reaches the getEvent flag below instead of returning early.
            if (retValue == RETURN_CODE.RETURN_CODE_NO_RESPONSE)
                retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // Transport results ordered after RETURN_CODE_EXE_USB_ERR return here without
            // cancelling the wait armed above.
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // Layout for the direct path: bytes 3 and 6 are the markers that shift index, the
            // status is byte 5+index, and the error comes from byte 7 and byte 8+index.
            if (data != null && data.Length > 1 && data[3] == 0xDF && data[6] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[5 + index] > 0)
            {
                // The pending wait is cancelled before the device error is returned, so a refused
                // request does not leave the comm layer waiting.
                IDTechSDK.IDTechComm.cancelWaitForAdditionalData("");
                return Common.getIDGError(data[7], data[8 + index]);
            }

            // Looks up the connection for the default IDT_Device._ip and sets its getEvent flag
            // whether or not an event came back in this reply.
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), IDT_Device._ip);
            if (comm != null)
                comm.getEvent = true;

            // A reply longer than eight bytes counts as a complete event. The wait is cancelled
            // and the raw reply goes to comm.parse.processReceivedData with the current device
            // type. With a null comm the wait is still cancelled but nothing is parsed.
            if (data.Length > 8)
            {
                IDTechSDK.IDTechComm.cancelWaitForAdditionalData("");
                if (comm != null)
                {
                    comm.parse.processReceivedData(IDTechSDK.IDT_Device.getDeviceType(), data, comm);
                }
            }
            // Success is returned both for a parsed event and for no reply at all; this value does
            // not tell the two apart.
            return retValue;
        }
        /*
         * Captures the next input signature data. 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_captureSignature(int timeout, int format)
        {
            // Empty reply buffer, so the transport result alone decides the outcome below.
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            // The listen timeout is the requested timeout plus one, scaled by 1000. Example:
            // timeout 10 gives (10 + 1) * 1000 = 11000.
            IDTechSDK.IDTechComm.setListenTimeout((timeout + 1) * 1000, "");
            // The raw timeout is also stored on IDT_Device._timeout exactly as given, without the
            // extra one.
            IDT_Device._timeout = timeout;

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // The additional-data wait and IDT_Device.sigEvent are both set before the send, so
            // they are in place when the device answers. The failure return below does not reset
            // either of them.
            IDTechSDK.IDTechComm.waitForAdditionalData(true, ""); //for both
            IDT_Device.sigEvent = true;
            // Fourth argument 52, shared with the input event methods.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 52, "");
            // Any result at or below RETURN_CODE_EXE_USB_ERR counts as success. The reply bytes
            // are not parsed here, and no status byte is checked.
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            // return final result code
            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*****************************************************************************/
        /* Screen cloning functions */
        /*****************************************************************************/
        /*
         * Counterpart of the MagTek gRSI P2 lcd_cloneScreen() function:
         * creates a clone of an existing/parent screen, or just a new screen with a specified name.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_cloneScreen(string screenName, string cloneName, ref UInt16 cloneID, string ip)
        {
            // A null or empty ip falls back to IDT_Device._ip. The same resolved value is then
            // used both for the Profile lookup and as the classDict key.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            // The connection is fetched for the current device type and connection type at that
            // ip. Without one the call fails before any payload is built or any names are checked.
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Forwards to the private overload on the instance for this ip, passing the comm just
            // found so the overload never looks it up again.
            return classDict(ip).lcd_cloneScreen(screenName, cloneName, ref cloneID, ip, comm);
        }
        private RETURN_CODE lcd_cloneScreen(string screenName, string cloneName, ref UInt16 cloneID, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] receiveData = new byte[0];
            byte[] sendData = new byte[0];

            // Only the source name is checked here. An empty or null source name is a parameter
            // error before anything is sent.
            if (screenName == null || screenName.Length == 0)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;

            // convertCString yields one byte per character plus a terminator, so each Length + 1
            // gives the exact space. Example: "Main" and "Copy" need 5 + 5 = 10 bytes.
            int size = screenName.Length + 1 + cloneName.Length + 1; //  String.length +  EOF byte for each

            //allocate space and start copying
            byte[] allData = new byte[size];
            byte[] temp = convertCString(screenName);
            // The source name with its terminator fills the start. The clone name follows directly
            // at offset temp.Length, so the payload is two back-to-back zero-terminated strings.
            Array.Copy(temp, allData, temp.Length);
            byte[] temp2 = convertCString(cloneName);
            Array.Copy(temp2, 0, allData, temp.Length, temp2.Length);

            // grsiP2Command wraps the payload with the two command bytes taken from
            // CMD_LCD_CLONE_SCREEN.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_CLONE_SCREEN[0], IDTechSDK.Commands.CMD_LCD_CLONE_SCREEN[1], allData);
            // A framed command shorter than seven bytes is refused with RETURN_CODE_DO_FAIL before
            // anything is sent.
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Sent with the listening flag false and 4000 as the wait argument; the reply lands in
            // receiveData.
            RETURN_CODE retValue = comm.executeCommand(sendData, ref receiveData, false, 4000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // Layout for framed commands: when byte 5 is 0xDF and byte 8 is 0x78, index is 1 and
            // the status moves from byte 7 to byte 8.
            if (receiveData != null && receiveData.Length > 1 && receiveData[5] == 0xDF && receiveData[8] == 0x78)
                index = 1;
            // A nonzero status passes byte 9 and byte 10+index to Common.getIDGError, and that
            // code is returned without touching cloneID.
            if (receiveData != null && receiveData.Length > 5 && receiveData[7 + index] > 0)
                return Common.getIDGError(receiveData[9], receiveData[10 + index]);
            // The new screen's ID is bytes 9 and 10, high byte first. Example: 0x01, 0x2C gives 1
            // * 256 + 44 = 300. A reply of ten bytes or fewer leaves cloneID as the caller passed
            // it, yet success is still returned.
            if (receiveData.Length > 10)
                cloneID = (ushort)((receiveData[9]) * 256 + receiveData[10]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /// <summary>
        /// Turns a string into ASCII bytes followed by one zero byte. Encoding.ASCII writes '?' for
        /// ordinary characters above 127, which keeps one byte per character; the item builders
        /// size their buffers from string Length on that basis. A null string makes GetBytes throw
        /// ArgumentNullException.
        /// </summary>
        private static byte[] convertCString(String str)
        {
            byte[] temp = Encoding.ASCII.GetBytes(str);
            // One byte longer than the encoded text. A new array is already zero-filled, so the
            // explicit terminator write below only restates that.
            byte[] convertedString = new byte[temp.Length + 1];
            //Write to the converted string
            Array.Copy(temp, convertedString, temp.Length);
            //Add EOF at the end
            convertedString[convertedString.Length - 1] = 0x00;
            return convertedString;

        }
        /*****************************************************************************/
        /* Screen creation/deletion functions */
        /*****************************************************************************/
        /*
         * Counterpart of the MagTek gRSI P2 lcd_createScreen() function:
         * creates a screen with a specified name.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_createScreen(string screenName, ref UInt16 screenID, string ip)
        {
            // Same fallback to IDT_Device._ip as the other wrappers, so an empty argument and the
            // current device's ip reach the same instance.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;

            // Without a connection at that ip the call ends with RETURN_CODE_DO_FAIL and no screen
            // is created.
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Dispatches to the instance overload with the comm already resolved.
            return classDict(ip).lcd_createScreen(screenName, ref screenID, ip, comm);

        }
        private RETURN_CODE lcd_createScreen(string screenName, ref UInt16 screenID, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] receiveData = new byte[0];
            byte[] sendData = new byte[0];

            // The payload is the screen name as a zero-terminated ASCII string. No emptiness check
            // happens here: an empty name is sent as a single zero byte, while a null name throws
            // inside convertCString.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_CREATE_SCREEN[0], IDTechSDK.Commands.CMD_LCD_CREATE_SCREEN[1], convertCString(screenName));
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Uses a wait argument of 5000. Clone, destroy, label, color, position and remove pass
            // 4000.
            RETURN_CODE retValue = comm.executeCommand(sendData, ref receiveData, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // Marker test for framed replies: 0xDF at byte 5 and 0x78 at byte 8 shift the status
            // from byte 7 to byte 8.
            if (receiveData != null && receiveData.Length > 1 && receiveData[5] == 0xDF && receiveData[8] == 0x78)
                index = 1;
            if (receiveData != null && receiveData.Length > 5 && receiveData[7 + index] > 0)
                return Common.getIDGError(receiveData[9], receiveData[10 + index]);
            // The ID assigned by the device is read high byte first from bytes 9 and 10. Example:
            // 0x00, 0x07 gives 7. A reply of ten bytes or fewer leaves screenID unchanged but
            // still counts as success.
            if (receiveData.Length > 10)
                screenID = (UInt16)((receiveData[9]) * 256 + receiveData[10]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_destroyScreen() function:
         * Removes a specified screen and all associated items from the module memory.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_destroyScreen(string screenName, string ip)
        {
            // Empty ip resolves to IDT_Device._ip before the lookup, exactly as in the other
            // wrappers.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Hands the resolved ip and comm to the instance overload for this key.
            return classDict(ip).lcd_destroyScreen(screenName, ip, comm);
        }
        private RETURN_CODE lcd_destroyScreen(string screenName, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] receiveData = new byte[0];
            byte[] sendData = new byte[0];
            // The name is converted before framing. A null name throws here, and an empty one goes
            // out as a lone terminator, since there is no emptiness check in this method.
            byte[] nameBytes = convertCString(screenName);

            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_DESTROY_SCREEN[0], IDTechSDK.Commands.CMD_LCD_DESTROY_SCREEN[1], nameBytes);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Destroy uses the 4000 wait argument.
            RETURN_CODE retValue = comm.executeCommand(sendData, ref receiveData, false, 4000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (receiveData != null && receiveData.Length > 1 && receiveData[5] == 0xDF && receiveData[8] == 0x78)
                index = 1;
            // Only the status is checked. A successful destroy yields plain success, and no data
            // is read from the reply.
            if (receiveData != null && receiveData.Length > 5 && receiveData[7 + index] > 0)
                return Common.getIDGError(receiveData[9], receiveData[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*****************************************************************************/
        /* Active screen functions */
        /*****************************************************************************/
        /*
         * Counterpart of the MagTek gRSI P2 lcd_getActiveScreen() function:
         * Gets the name of the currently active screen. 
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_getActiveScreen(ref string screenName, string ip)
        {
            // An ip fallback and connection lookup identical to the other wrappers; screenName is
            // passed through by reference.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_getActiveScreen(ref screenName, ip, comm);
        }
        private RETURN_CODE lcd_getActiveScreen(ref string screenName, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] receiveData = new byte[0];
            byte[] sendData = new byte[0];
            // The request has no payload; grsiP2Command receives null for its data and only the
            // two command bytes identify the request.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_GET_ACTIVE_SCREEN[0], IDTechSDK.Commands.CMD_LCD_GET_ACTIVE_SCREEN[1], null);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // The 5000 wait argument, with the listening flag false.
            RETURN_CODE retValue = comm.executeCommand(sendData, ref receiveData, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;


            int index = 0;
            // Same framed marker test: index 1 moves the status read from byte 7 to byte 8.
            if (receiveData != null && receiveData.Length > 1 && receiveData[5] == 0xDF && receiveData[8] == 0x78)
                index = 1;
            // On a device error screenName keeps the value the caller passed in.
            if (receiveData != null && receiveData.Length > 5 && receiveData[7 + index] > 0)
                return Common.getIDGError(receiveData[9], receiveData[10 + index]);

            if (receiveData.Length > 10) // ack1 ack2 status 2-byte-cmd [return data]
            {
                // Everything from byte 10 to the end of the reply is decoded as UTF-8, including
                // any zero byte the device appends, which becomes a '\0' character in the string.
                // With ten bytes or fewer screenName is left as the caller passed it.
                byte[] temp = new byte[receiveData.Length - 10];
                Array.Copy(receiveData, 10, temp, 0, temp.Length);
                screenName = Encoding.UTF8.GetString(temp);
            }
            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_showScreen() function:
         * Changes the specified screen and all associated items from the module memory.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_showScreen(string screenName, string ip)
        {
            // The fallback to IDT_Device._ip happens before the connection lookup, so the lookup
            // and the classDict key agree.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Forwards to the instance overload, which does the only parameter check.
            return classDict(ip).lcd_showScreen(screenName, ip, comm);
        }
        private RETURN_CODE lcd_showScreen(string screenName, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] receiveData = new byte[0];
            byte[] sendData = new byte[0];

            // Empty or null names are refused with RETURN_CODE_PARAM_ERR. A valid name goes out
            // zero-terminated as the whole payload.
            if (screenName == null || screenName.Length == 0)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_SHOW_SCREEN[0], IDTechSDK.Commands.CMD_LCD_SHOW_SCREEN[1], convertCString(screenName));
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref receiveData, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // Standard framed marker test.
            if (receiveData != null && receiveData.Length > 1 && receiveData[5] == 0xDF && receiveData[8] == 0x78)
                index = 1;
            // A device error is returned as converted by Common.getIDGError; otherwise the method
            // reports plain success.
            if (receiveData != null && receiveData.Length > 5 && receiveData[7 + index] > 0)
                return Common.getIDGError(receiveData[9], receiveData[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*****************************************************************************/
        /* LED functions */
        /*****************************************************************************/
        /*
        * Counterpart of the MagTek gRSI P2 lcd_addLED() function:
        * Adds an LED hardware item to the specified screen.
        * Returns an RETURN_CODE object with the result of the operation.
        */
        public static RETURN_CODE lcd_addLED(string screenName, string objectName, byte alignment, UInt16 xCord, UInt16 yCord, ref IDTechSDK.lcdItem returnItem, byte[] LED, string ip)
        {
            // The resolved ip is used twice: for the Profile connection and as the key whose
            // instance runs the overload.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Validation of alignment, coordinates and the LED bytes happens in the instance
            // overload, after the connection has been found.
            return classDict(ip).lcd_addLED(screenName, objectName, alignment, xCord, yCord, ref returnItem, LED, ip, comm);
        }
        private RETURN_CODE lcd_addLED(string screenName, string objectName, byte alignment, UInt16 xCord, UInt16 yCord, ref IDTechSDK.lcdItem returnItem, byte[] LED, string ip, IDTechSDK.IDTechComm comm)
        {
            // Alignment must be 0, 1 or 2; the same limit applies to every add and position method
            // in this file.
            if (alignment < 0 || alignment > 2)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            // x is accepted from 0 to 320 and y from 0 to 240, both inclusive.
            if (xCord < 0 || xCord > 320)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            if (yCord < 0 || yCord > 240)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            // The LED argument must be exactly four bytes. lcd_addItem copies them verbatim after
            // the coordinates, as the last four bytes of the payload.
            if (LED == null || LED.Length != 4)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;

            // Delegates with item type 0x50 and no label, size, font, color or callback.
            // lcd_addItem reserves its four extra LED bytes only for this type.
            return classDict(ip).lcd_addItem(screenName, objectName, 0x50, alignment, xCord, yCord, 0, 0, 0, null, null, ref returnItem, null, ip, null, LED, comm);
        }
        public static RETURN_CODE lcd_addEthernet(string screenName, string objectName, byte alignment, UInt16 xCord, UInt16 yCord, ref IDTechSDK.lcdItem returnItem, string ip)
        {    
            // Standard ip fallback.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // The Ethernet item takes no extra data, so only position arguments travel to the
            // overload.
            return classDict(ip).lcd_addEthernet(screenName, objectName, alignment, xCord, yCord, ref returnItem, ip, comm);
        }
        private RETURN_CODE lcd_addEthernet(string screenName, string objectName, byte alignment, UInt16 xCord, UInt16 yCord, ref IDTechSDK.lcdItem returnItem, string ip, IDTechSDK.IDTechComm comm)
        {
            // Same alignment and coordinate ranges as the other add methods.
            if (alignment < 0 || alignment > 2)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            if (xCord < 0 || xCord > 320)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            if (yCord < 0 || yCord > 240)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;

            // Type 0x51 has no extras, so the payload is just the two names, type, alignment and
            // coordinates. Example: "Main" and "Net" give 5 + 4 + 6 = 15 bytes.
            return classDict(ip).lcd_addItem(screenName, objectName, 0x51, alignment, xCord, yCord, 0, 0, 0, null, null, ref returnItem, null, ip, null, null, comm);
        }
        /*****************************************************************************/
        /* Button functions */
        /*****************************************************************************/
        /*
         * Counterpart of the MagTek gRSI P2 lcd_addButton() Basic function:
         * Adds a Basic button to the specified screen.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_addButton(string screenName, string buttonName, byte type, byte alignment, UInt16 xCord, UInt16 yCord, string label, ref IDTechSDK.lcdItem returnItem, IDTechSDK.buttonCallback callback, string ip)
        {
            // Standard ip fallback and connection lookup; the callback is carried through
            // untouched.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_addButton(screenName, buttonName, type, alignment, xCord, yCord, label, ref returnItem, callback, ip, comm);
        }
        /// <summary>
        /// Accepts only button types 0x41 and 0x42 and the usual position ranges. A non-empty label
        /// is required unless the type is 0x41. The callback is not checked; it is stored as given
        /// once the device accepts the item.
        /// </summary>
        private RETURN_CODE lcd_addButton(string screenName, string buttonName, byte type, byte alignment, UInt16 xCord, UInt16 yCord, string label, ref IDTechSDK.lcdItem returnItem, IDTechSDK.buttonCallback callback, string ip, IDTechSDK.IDTechComm comm)
        {
            //paramater check
            if (type < 0x41 || type > 0x42)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (alignment < 0 || alignment > 2)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (xCord < 0 || xCord > 320)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (yCord < 0 || yCord > 240)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // With type 0x41 an empty label passes, and lcd_addItem then sends it as just a
            // terminator byte.
            if ((label == null || label.Length == 0) && type != 0x41)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // Both button types make lcd_addItem register the callback, keyed by screenName
            // followed directly by buttonName.
            return classDict(ip).lcd_addItem(screenName, buttonName, type, alignment, xCord, yCord, 0, 0, 0, null, label, ref returnItem, callback, ip, null, null, comm);
        }
        /*****************************************************************************/
        /* Text functions */
        /*****************************************************************************/
        /*
         * Counterpart of the MagTek gRSI P2 lcd_addText() function:
         * Adds a text item to the specified screen.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static IDTechSDK.RETURN_CODE lcd_addText(string screenName, string objectName, byte alignment, UInt16 xCord, UInt16 yCord, UInt16 width, UInt16 height, byte fontID, byte[] color, string label, ref IDTechSDK.lcdItem returnItem, string ip)
        {
            // Standard ip fallback for text items.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // All text parameters are validated in the instance overload before anything is
            // framed.
            return classDict(ip).lcd_addText(screenName, objectName, alignment, xCord, yCord, width, height, fontID, color, label, ref returnItem, ip, comm);
        }
        private RETURN_CODE lcd_addText(string screenName, string objectName, byte alignment, UInt16 xCord, UInt16 yCord, UInt16 width, UInt16 height, byte fontID, byte[] color, string label, ref IDTechSDK.lcdItem returnItem, string ip, IDTechSDK.IDTechComm comm)
        {
            //paramater check
            if (alignment < 0 || alignment > 2)
            {
                // Alignment outside 0–2 is refused.
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (xCord < 0 || xCord > 320)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (yCord < 0 || yCord > 240)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // Width is limited to 0–320 and height to 0–240, matching the coordinate limits.
            if (width < 0 || width > 320)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (height < 0 || height > 240)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // Font IDs 0 to 4 are accepted.
            if (fontID < 0 || fontID > 4)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // Color must be exactly four bytes. They follow the font ID in the payload in the
            // order given.
            if (color == null || color.Length != 4)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // Only a null label is refused. An empty one is allowed and goes out as just its
            // terminator.
            if (label == null)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // Item type 0x56 makes lcd_addItem add nine bytes (four size bytes, font and four
            // color bytes) plus the zero-terminated label.
            return classDict(ip).lcd_addItem(screenName, objectName, 0x56, alignment, xCord, yCord, width, height, fontID, color, label, ref returnItem, null, ip, null, null, comm);
        }
        /*****************************************************************************/
        /* Image functions */
        /*****************************************************************************/
        /*
         * Counterpart of the MagTek gRSI P2 lcd_addImage() function:
         * Adds an image item to the specified screen.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static IDTechSDK.RETURN_CODE lcd_addImage(string screenName, string objectName, byte alignment, UInt16 xCord, UInt16 yCord, string filename, ref IDTechSDK.lcdItem returnItem, string ip)
        {
            // Standard ip fallback for image items.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Forwards with the comm already resolved; the file name is checked in the overload.
            return classDict(ip).lcd_addImage(screenName, objectName, alignment, xCord, yCord, filename, ref returnItem, ip, comm);

        }
        private RETURN_CODE lcd_addImage(string screenName, string objectName, byte alignment, UInt16 xCord, UInt16 yCord, string filename, ref IDTechSDK.lcdItem returnItem, string ip, IDTechSDK.IDTechComm comm)
        {
            //paramater check
            if (alignment < 0 || alignment > 2)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (xCord < 0 || xCord > 320)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (yCord < 0 || yCord > 240)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // The file name must be 1 to 20 characters long.
            if (filename == null || filename.Length == 0 || filename.Length > 20)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // Delegates with type 0x52, passing the file name in the label position.
            return classDict(ip).lcd_addItem(screenName, objectName, 0x52, alignment, xCord, yCord, 0, 0, 0, null, filename, ref returnItem, null, ip, null, null, comm);
        }
        /*****************************************************************************/
        /* Generic item functions */
        /*****************************************************************************/
        /*
        * Counterpart of the MagTek gRSI P2 lcd_addButton(), lcd_addText(), and lcd_addImage() functions:
        * Adds a button, text, or image item to the specified screen.
        * The type of item is specified by type, and the behavior depends on the parameters: callback,
        * callback2, or LED, as well as label for text.
        * Returns an RETURN_CODE object with the result of the operation.
        */
        public static IDTechSDK.RETURN_CODE lcd_addItem(string screenName, string objectName, byte type, byte alignment, UInt16 xCord, UInt16 yCord, UInt16 width, UInt16 height, byte fontID, byte[] color, string label, ref IDTechSDK.lcdItem returnItem, IDTechSDK.buttonCallback callback = null, string ip = "", IDTechSDK.tenKeyCallback callback2 = null, byte[] LED = null)
        {
            // The public generic entry takes the item type directly. Callback, ip, callback2 and
            // LED have defaults and can be omitted; an empty ip resolves as in the other wrappers.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Every argument is forwarded unchanged, followed by the resolved comm.
            return classDict(ip).lcd_addItem(screenName, objectName, type, alignment, xCord, yCord, width, height, fontID, color, label, ref returnItem, callback, ip, callback2, LED, comm);
        }
        private RETURN_CODE lcd_addItem(string screenName, string objectName, byte type, byte alignment, UInt16 xCord, UInt16 yCord, UInt16 width, UInt16 height, byte fontID, byte[] color, string label, ref IDTechSDK.lcdItem returnItem, IDTechSDK.buttonCallback callback = null, string ip = "", IDTechSDK.tenKeyCallback callback2 = null, byte[] LED = null, IDTechSDK.IDTechComm comm = null)
        {
            // A null comm fails immediately. The wrappers in this file only call this overload
            // after confirming the connection, but the parameter still has a null default.
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            byte[] data = new byte[0];
            byte[] sendData = new byte[0];

            //allocate space and start copying
            int size = screenName.Length + 1 + objectName.Length + 1 + 6; // screenName,  String.length +  EOF byte for each // objectName,  String.length +  EOF byte for each // itemType, alignment, coordinates
            // Extras by type: 0x50 adds four LED bytes; 0x00, 0x41, 0x42 and 0x56 add the label
            // and its terminator; 0x56 adds nine more. Example: button 0x41 on "Main" named "OK"
            // with label "Go" takes 5 + 3 + 6 + 3 = 17 bytes.
            if (type == 0x50)
                size += 4; //LED
            if (type == 0x00 || type == 0x41 || type == 0x42 || type == 0x56)
                size += label.Length + 1; //label
            // Text example: 0x56 on "Main" named "T" with label "Hi" takes 5 + 2 + 6 + 3 + 9 = 25
            // bytes.
            if (type == 0x56)
                size += 9; // size bytes, _fontID + 4 colors 

            byte[] allData = new byte[size];
            // iter is the write position. It ends equal to size when the per-type additions above
            // match the writes below.
            int iter = 0;
            byte[] temp = convertCString(screenName);
            Array.Copy(temp, allData, temp.Length);
            iter += temp.Length;
            byte[] temp2 = convertCString(objectName);
            Array.Copy(temp2, 0, allData, iter, temp2.Length);
            iter += temp2.Length;
            // Fixed header after the two names: type, alignment, then x and y as two bytes each,
            // low byte first. Example: x = 300 (0x012C) is written 0x2C, 0x01.
            allData[iter++] = type;
            allData[iter++] = alignment;
            allData[iter++] = (byte)(xCord & 0xFF);
            allData[iter++] = (byte)((xCord >> 8) & 0xFF);
            allData[iter++] = (byte)(yCord & 0xFF);
            allData[iter++] = (byte)((yCord >> 8) & 0xFF);

            if (type == 0x56)
            {
                // For text, four zero bytes precede the font ID and the four color bytes. This is
                // the nine-byte block counted in the size.
                allData[iter++] = 0x00;
                allData[iter++] = 0x00;
                allData[iter++] = 0x00;
                allData[iter++] = 0x00;
                allData[iter++] = fontID;
                allData[iter++] = color[0];
                allData[iter++] = color[1];
                allData[iter++] = color[2];
                allData[iter++] = color[3];
            }
            if (type == 0x00 || type == 0x41 || type == 0x42 || type == 0x56)
            {
                // The label follows the fixed fields for each label-bearing type. For 0x56 it
                // comes after the nine-byte text block.
                byte[] temp3 = convertCString(label);
                Array.Copy(temp3, 0, allData, iter, temp3.Length);
                iter += temp3.Length;
            }

            if (type == 0x50)
            {
                // The LED bytes come last, and only for type 0x50.
                Array.Copy(LED, 0, allData, iter, 4);
                iter += 4;
            }

            // Framed with the two CMD_LCD_ADD_ITEM command bytes.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_ADD_ITEM[0], IDTechSDK.Commands.CMD_LCD_ADD_ITEM[1], allData);

            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // Standard framed marker test for the reply.
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            // On a device error, returnItem and the button dictionary are both left untouched.
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            // On success a fresh lcdItem replaces whatever the caller passed. Its names are copied
            // from the arguments, not from the reply.
            returnItem = new IDTechSDK.lcdItem();
            returnItem.screenName = screenName;
            returnItem.objectName = objectName;
            // Each field is a big-endian pair read only when the reply reaches its second byte:
            // screen ID 9–10, object ID 11–12, top-left X 13–14 and Y 15–16, bottom-right X 17–18
            // and Y 19–20. Example: bytes 11–12 of 0x00, 0x04 give objectID 4. Fields beyond the
            // reply's end keep their defaults.
            if (data.Length > 10)
                returnItem.screenID = (UInt16)((data[9]) * 256 + data[10]);
            if (data.Length > 12)
                returnItem.objectID = (UInt16)((data[11]) * 256 + data[12]);
            if (data.Length > 14)
                returnItem.topLeftX = (UInt16)((data[13]) * 256 + data[14]);
            if (data.Length > 16)
                returnItem.topLeftY = (UInt16)((data[15]) * 256 + data[16]);
            if (data.Length > 18)
                returnItem.bottomRightX = (UInt16)((data[17]) * 256 + data[18]);
            if (data.Length > 20)
                returnItem.bottomRightY = (UInt16)((data[19]) * 256 + data[20]);


            //add button to dict 
            if ((type == 0x41) || (type == 0x42))
            {
                // Button types are registered on the connection that IDTechComm.currentComm(ip)
                // returns, keyed by screen name followed directly by object name ("Main" + "OK"
                // gives "MainOK"). This only happens after the device reported success.
                IDTechSDK.IDTechComm.currentComm(ip).addButtonToDict(screenName + objectName, callback);
            }
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retVal;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_updateLabel() function:
         * Updates the text/label for a text object.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_updateLabel(string screenName, string objectName, string label, string ip)
        {
            // Standard ip fallback and connection lookup.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // The label check is done by the instance overload.
            return classDict(ip).lcd_updateLabel(screenName, objectName, label, ip, comm);

        }
        private RETURN_CODE lcd_updateLabel(string screenName, string objectName, string label, string ip, IDTechSDK.IDTechComm comm)
        {
            // A null or empty label is a parameter error. The screen and object names are not
            // checked here.
            if (label == null || label.Length == 0)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;

            byte[] receiveData = new byte[0];
            byte[] sendData = new byte[0];

            //allocate space and start copying
            int size = screenName.Length + 1 + objectName.Length + 1 + 1 + label.Length + 1; // screenName,  String.length +  EOF byte for each // objectName,  String.length +  EOF byte for each // itemType, string label
            // Payload: screen name, object name, one type byte and the label, each string
            // zero-terminated. Example: "Main", "T" and "Hi" take 5 + 2 + 1 + 3 = 11 bytes.
            byte[] allData = new byte[size];
            int iter = 0;
            byte[] temp = convertCString(screenName);
            Array.Copy(temp, allData, temp.Length);
            iter += temp.Length;
            byte[] temp2 = convertCString(objectName);
            Array.Copy(temp2, 0, allData, iter, temp2.Length);
            iter += temp2.Length;
            // The type byte is fixed at 0x56, the same value lcd_addText uses for text items.
            allData[iter++] = 0x56;
            byte[] temp3 = convertCString(label);
            Array.Copy(temp3, 0, allData, iter, temp3.Length);
            iter += temp3.Length;

            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_UPDATE_LABEL[0], IDTechSDK.Commands.CMD_LCD_UPDATE_LABEL[1], allData);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Label updates use the 4000 wait argument.
            RETURN_CODE retValue = comm.executeCommand(sendData, ref receiveData, false, 4000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (receiveData != null && receiveData.Length > 1 && receiveData[5] == 0xDF && receiveData[8] == 0x78)
                index = 1;
            // Only the status decides the outcome; the reply carries nothing this method reads.
            if (receiveData != null && receiveData.Length > 5 && receiveData[7 + index] > 0)
                return Common.getIDGError(receiveData[9], receiveData[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_updateColor() function:
         * Updates the RGB color for a button or text object.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_updateColor(string screenName, string objectName, byte[] color, string ip)
        {
            // Standard ip fallback and connection lookup for color updates.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_updateColor(screenName, objectName, color, ip, comm);
        }
        private RETURN_CODE lcd_updateColor(string screenName, string objectName, byte[] color, string ip, IDTechSDK.IDTechComm comm)
        {
            // The color must be exactly four bytes.
            if (color == null || color.Length != 4)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;

            byte[] receiveData = new byte[0];
            byte[] sendData = new byte[0];

            //allocate space and start copying
            int size = screenName.Length + 1 + objectName.Length + 1 + 1 + 4; // screenName,  String.length +  EOF byte for each // objectName,  String.length +  EOF byte for each // itemType, color
            // Size is the two names with terminators plus one type byte and four color bytes.
            // Example: "Main" and "OK" take 5 + 3 + 5 = 13 bytes.
            byte[] allData = new byte[size];
            int iter = 0;
            byte[] temp = convertCString(screenName);
            Array.Copy(temp, allData, temp.Length);
            iter += temp.Length;
            byte[] temp2 = convertCString(objectName);
            Array.Copy(temp2, 0, allData, iter, temp2.Length);
            iter += temp2.Length;
            // Type byte 0x57, followed by the four color bytes in the caller's order.
            allData[iter++] = 0x57;
            allData[iter++] = color[0];
            allData[iter++] = color[1];
            allData[iter++] = color[2];
            allData[iter++] = color[3];

            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_UPDATE_COLOR[0], IDTechSDK.Commands.CMD_LCD_UPDATE_COLOR[1], allData);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref receiveData, false, 4000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (receiveData != null && receiveData.Length > 1 && receiveData[5] == 0xDF && receiveData[8] == 0x78)
                index = 1;
            // A device error is converted through Common.getIDGError; otherwise the method reports
            // plain success.
            if (receiveData != null && receiveData.Length > 5 && receiveData[7 + index] > 0)
                return Common.getIDGError(receiveData[9], receiveData[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_updatePosition() function:
         * Updates the screen position for any item (button, text, or image).
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_updatePosition(string screenName, string objectName, byte alignment, UInt16 new_xCord, UInt16 new_yCord, string ip)
        {
            // Standard ip fallback and connection lookup for position updates.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_updatePosition(screenName, objectName, alignment, new_xCord, new_yCord, ip, comm);
        }
        private RETURN_CODE lcd_updatePosition(string screenName, string objectName, byte alignment, UInt16 new_xCord, UInt16 new_yCord, string ip, IDTechSDK.IDTechComm comm)
        {
            // The new position obeys the same ranges as when adding: alignment 0–2, x 0–320, y
            // 0–240.
            if (alignment < 0 || alignment > 2)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            if (new_xCord < 0 || new_xCord > 320)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            if (new_yCord < 0 || new_yCord > 240)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;

            byte[] receiveData = new byte[0];
            byte[] sendData = new byte[0];

            //allocate space and start copying
            int size = screenName.Length + 1 + objectName.Length + 1 + 1 + 1 + 4; // screenName,  String.length +  EOF byte for each // objectName,  String.length +  EOF byte for each // itemType // alignment // coordinates
            // Example: "Main" and "OK" give 5 + 3 + 1 + 1 + 4 = 14 bytes.
            byte[] allData = new byte[size];
            int iter = 0;
            byte[] temp = convertCString(screenName);
            Array.Copy(temp, allData, temp.Length);
            iter += temp.Length;
            byte[] temp2 = convertCString(objectName);
            Array.Copy(temp2, 0, allData, iter, temp2.Length);
            iter += temp2.Length;
            // The type byte is written as 0x52, followed by the alignment and the new coordinates
            // low byte first. Example: y = 240 (0x00F0) becomes 0xF0, 0x00.
            allData[iter++] = 0x52;
            allData[iter++] = alignment;
            allData[iter++] = (byte)(new_xCord & 0xFF);
            allData[iter++] = (byte)(new_xCord >> 8 & 0xFF);
            allData[iter++] = (byte)(new_yCord & 0xFF);
            allData[iter++] = (byte)(new_yCord >> 8 & 0xFF);

            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_UPDATE_POSITION[0], IDTechSDK.Commands.CMD_LCD_UPDATE_POSITION[1], allData);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Position updates use the 4000 wait argument.
            RETURN_CODE retValue = comm.executeCommand(sendData, ref receiveData, false, 4000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (receiveData != null && receiveData.Length > 1 && receiveData[5] == 0xDF && receiveData[8] == 0x78)
                index = 1;
            if (receiveData != null && receiveData.Length > 5 && receiveData[7 + index] > 0)
                return Common.getIDGError(receiveData[9], receiveData[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_removeItem() function:
         * Removes a specified object (button, text, or image) from its parent screen. 
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_removeItem(string screenName, string objectName, string ip)
        {
            // Standard ip fallback and connection lookup for removal.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_removeItem(screenName, objectName, ip, comm);
        }
        private RETURN_CODE lcd_removeItem(string screenName, string objectName, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] receiveData = new byte[0];
            byte[] sendData = new byte[0];

            //allocate space and start copying
            int size = screenName.Length + 1 + objectName.Length + 1; // screenName,  String.length +  EOF byte for each // objectName,  String.length +  EOF byte for each
            // The payload is just the two zero-terminated names. Example: "Main" and "OK" take 8
            // bytes.
            byte[] allData = new byte[size];
            byte[] temp = convertCString(screenName);
            Array.Copy(temp, allData, temp.Length);
            byte[] temp2 = convertCString(objectName);
            Array.Copy(temp2, 0, allData, temp.Length, temp2.Length);

            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_REMOVE_ITEM[0], IDTechSDK.Commands.CMD_LCD_REMOVE_ITEM[1], allData);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // Removal uses the 4000 wait argument.
            RETURN_CODE retValue = comm.executeCommand(sendData, ref receiveData, false, 4000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (receiveData != null && receiveData.Length > 1 && receiveData[5] == 0xDF && receiveData[8] == 0x78)
                index = 1;
            // A device error returns here, before any local registration is touched. On success
            // the button callback stored under screen + object name is dropped, and so is the
            // ten-key entry stored under the screen name alone, whatever kind of item was removed.
            if (receiveData != null && receiveData.Length > 5 && receiveData[7 + index] > 0)
                return Common.getIDGError(receiveData[9], receiveData[10 + index]);

            //remove button from dict 
            IDTechSDK.IDTechComm.currentComm(ip).removeButtonFromDict(screenName + objectName);

            //remove number entry from dict 
            IDTechSDK.IDTechComm.currentComm(ip).removeTenKeyFromDict(screenName);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*****************************************************************************/
        /* Get the button event sent by the device */
        /*****************************************************************************/
        /*
         * Counterpart of the MagTek gRSI P2 lcd_getButtonEvent() function:
         * Parses a gRSI button event to identify the button pressed (based on screen and object ID/name).
         */
        public static RETURN_CODE lcd_getButtonEvent(ref UInt16 screenID, ref UInt16 objectID, ref string screenName, ref string objectName, ref bool isLongPress, string ip)
        {
            // Standard ip fallback; all event fields are passed by reference and filled only when
            // an event is decoded.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Dispatches to the instance overload with the resolved comm.
            return classDict(ip).lcd_getButtonEvent(ref screenID, ref objectID, ref screenName, ref objectName, ref isLongPress, ip, comm);
        }
        private RETURN_CODE lcd_getButtonEvent(ref UInt16 screenID, ref UInt16 objectID, ref string screenName, ref string objectName, ref bool isLongPress, string ip, IDTechSDK.IDTechComm comm)
        {
            // Passed as executeCommand's listening flag. It is false here, like the literal false
            // in every other executeCommand call in this file.
            bool isListening = false;//isListening = waitForResponse

            byte[] data = new byte[0];
            byte[] sendData;

            // No payload; only the CMD_LCD_GET_BUTTON_EVENT command bytes are framed.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_GET_BUTTON_EVENT[0], IDTechSDK.Commands.CMD_LCD_GET_BUTTON_EVENT[1], null);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, isListening, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            // An empty reply, or byte 4 equal to 0x48, is reported as
            // RETURN_CODE_DEVICE_EVENT_TIMEOUT. This check runs before the marker and status
            // checks.
            if (data.Length == 0 || data[4] == 0x48)
                return RETURN_CODE.RETURN_CODE_DEVICE_EVENT_TIMEOUT;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            // The status is byte 7+index. When it is nonzero, the device error is returned and
            // every ref argument is left unchanged.
            if (data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            if (data.Length > 10)
            {
                // Replies over ten bytes carry the event: screen ID in bytes 9–10 and object ID in
                // bytes 11–12, each high byte first.
                screenID = (UInt16)((data[9]) * 256 + data[10]);
                objectID = (UInt16)((data[11]) * 256 + data[12]);
                // Bytes 13 and 14 both zero means the event carries no names, so both names become
                // empty strings.
                if (data[13] == 0x00 && data[14] == 0x00)
                {
                    screenName = "";
                    objectName = "";
                }
                else
                {
                    // Otherwise the screen name runs from byte 14 up to the next zero byte, and
                    // the object name from just past that zero to the following one. Example:
                    // 'M','a','i','n',0,'O','K',0 from byte 14 give "Main" and "OK".
                    int i = 14;
                    while (data[i] != 0 && i <= data.Length)
                        i++;
                    byte[] temp = new byte[i - 14];
                    Array.Copy(data, 14 + index, temp, 0, temp.Length);
                    screenName = Encoding.UTF8.GetString(temp);

                    // j marks the first object-name byte, one past the screen name's terminator; i
                    // then scans on to the object name's terminator.
                    int j = ++i;
                    while (data[i] != 0 && i <= data.Length)
                        i++;
                    byte[] temp2 = new byte[i - j];
                    Array.Copy(data, j, temp2, 0, temp2.Length);
                    objectName = Encoding.UTF8.GetString(temp2);
                }
                // A second-to-last byte of 0x01 marks a long press; any other value clears
                // isLongPress.
                isLongPress = data[data.Length - 2] == 0x01;

            }
            // Returns the transport result rather than a forced success, so whatever value is at
            // or below the threshold passes through unchanged.
            return retValue;
        }

        /*****************************************************************************/
        /* New screen management functions */
        /*****************************************************************************/
        /*
         * Stores the current screen data into flash memory.
         */
        public static RETURN_CODE lcd_storeScreenInfo(string ip)
        {
            // Standard ip fallback and connection lookup for storing screens.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_storeScreenInfo(ip, comm);
        }
        private RETURN_CODE lcd_storeScreenInfo(string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[0];


            // No payload: the command bytes alone ask the device to store the current screens.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_STORE_SCREEN_INFO[0], IDTechSDK.Commands.CMD_LCD_STORE_SCREEN_INFO[1], null);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            // Only the status byte decides the result.
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_loadScreenInfo() function:
         * Loads previously saved screen data from flash memory.
         */
        public static RETURN_CODE lcd_loadScreenInfo(string ip)
        {
            // Standard ip fallback for loading stored screens.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_loadScreenInfo(ip, comm);
        }
        private RETURN_CODE lcd_loadScreenInfo(string ip, IDTechSDK.IDTechComm comm)
        {

            byte[] data = new byte[0];
            byte[] sendData = new byte[0];

            // No payload; only the CMD_LCD_LOAD_SCREEN_INFO command bytes are sent.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_LOAD_SCREEN_INFO[0], IDTechSDK.Commands.CMD_LCD_LOAD_SCREEN_INFO[1], null);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            // Nothing beyond the status is read from the reply.
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_clearScreenInfo() function:
         * Deletes all screen data from flash memory.
         */
        public static RETURN_CODE lcd_clearScreenInfo(string ip)
        {
            // Standard ip fallback for clearing stored screens.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_clearScreenInfo(ip, comm);
        }
        private RETURN_CODE lcd_clearScreenInfo(string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[0];

            // No payload; only the CMD_LCD_CLEAR_SCREEN_INFO command bytes are sent.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_CLEAR_SCREEN_INFO[0], IDTechSDK.Commands.CMD_LCD_CLEAR_SCREEN_INFO[1], null);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            // Only the status byte decides the result.
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }

        /*****************************************************************************/
        /* Query screen/object functions */
        /*****************************************************************************/
        /*
        * Counterpart of the MagTek gRSI lcd_getAllScreens() function:
        * Queries for all available screens, returning their names and screen ID.
        * Returns an RETURN_CODE object with the result of the operation.
        */
        public static RETURN_CODE lcd_getAllScreens(ref byte screenNumbers, ref Dictionary<UInt16, string> returnScreens, string ip)
        {
            // Standard ip fallback; both outputs are passed by reference to the overload.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_getAllScreens(ref screenNumbers, ref returnScreens, ip, comm);
        }
        private RETURN_CODE lcd_getAllScreens(ref byte screenNumbers, ref Dictionary<UInt16, string> returnScreens, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[0];

            // No payload; the whole screen list comes back in a single reply.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_GET_ALL_SCREENS[0], IDTechSDK.Commands.CMD_LCD_GET_ALL_SCREENS[1], null);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            // Byte 9 is the count the device reports. It is set independently of how many entries
            // the loop below decodes.
            if (data.Length > 9)
                screenNumbers = data[9];

            // On success a new dictionary always replaces the caller's, even when no entries
            // follow.
            returnScreens = new Dictionary<UInt16, string>();
            if (data.Length > 10)
            {
                // Entries start at byte 10: a two-byte ID, high byte first, then a zero-terminated
                // UTF-8 name. Example: 00 01 'A' 00 00 02 'B' 00 yields {1: "A", 2: "B"}.
                int iter = 10;
                while (iter < data.Length)
                {
                    // The two post-increments are evaluated left to right, so the first byte read
                    // is the high byte.
                    UInt16 screenID = (UInt16)((data[iter++]) * 256 + data[iter++]);
                    int k = iter;
                    while ((data[iter] != 0) && (iter < data.Length))
                        iter++;
                    byte[] temp = new byte[iter - k];
                    Array.Copy(data, k, temp, 0, temp.Length);
                    string screenName = Encoding.UTF8.GetString(temp);

                    // A repeated ID replaces the earlier name, so the last entry in the reply
                    // wins.
                    if (returnScreens.ContainsKey(screenID))
                        returnScreens.Remove(screenID);
                    returnScreens.Add(screenID, screenName);
                    iter++; // skip the EOF marker
                }
            }

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
        * Counterpart of the MagTek gRSI P2 lcd_getAllObjects() function:
        * Queries for all objects on a particular screen, returning their names and object ID.
        * Returns an RETURN_CODE object with the result of the operation.
        */
        public static RETURN_CODE lcd_getAllObjects(string screenName, ref byte objectNumbers, ref Dictionary<UInt16, string> returnObjects, string ip)
        {
            // Standard ip fallback for listing a screen's objects.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_getAllObjects(screenName, ref objectNumbers, ref returnObjects, ip, comm);
        }
        private RETURN_CODE lcd_getAllObjects(string screenName, ref byte objectNumbers, ref Dictionary<UInt16, string> returnObjects, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[0];

            // An empty or null screen name is refused before sending; a valid one is the
            // zero-terminated payload.
            if (screenName == null || screenName.Length == 0)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_GET_ALL_OBJECTS[0], IDTechSDK.Commands.CMD_LCD_GET_ALL_OBJECTS[1], convertCString(screenName));
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            // Byte 9 is the device's object count, stored without comparing it to the decoded
            // entries.
            if (data.Length > 9)
                objectNumbers = data[9];

            // On success a new dictionary always replaces the caller's.
            returnObjects = new Dictionary<UInt16, string>();
            if (data.Length > 10)
            {
                int iter = 10;
                while (iter < data.Length)
                {
                    // Same layout as in lcd_getAllScreens: a two-byte object ID, high byte first,
                    // then a zero-terminated name, repeated to the end. A duplicate ID keeps the
                    // later name.
                    UInt16 objectID = (UInt16)(data[iter++] * 256 + data[iter++]);
                    int k = iter;
                    while ((data[iter] != 0) && (iter < data.Length))
                        iter++;
                    byte[] temp = new byte[iter - k];
                    Array.Copy(data, k, temp, 0, temp.Length);
                    string objectName = Encoding.UTF8.GetString(temp);

                    if (returnObjects.ContainsKey(objectID))
                        returnObjects.Remove(objectID);
                    returnObjects.Add(objectID, objectName);
                    iter++; // skip the EOF marker
                }
            }

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_queryScreenByName() function:
         * Queries for a screen, returning whether it exists or not.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_queryScreenbyName(string screenName, ref byte result, string ip)
        {
            // Standard ip fallback for the name query.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_queryScreenbyName(screenName, ref result, ip, comm);
        }
        private RETURN_CODE lcd_queryScreenbyName(string screenName, ref byte result, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[0];

            // An empty or null name is refused; otherwise it is sent zero-terminated.
            if (screenName == null || screenName.Length == 0)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_QUERY_SCREEN_NAME[0], IDTechSDK.Commands.CMD_LCD_QUERY_SCREEN_NAME[1], convertCString(screenName));
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            // Byte 9 is the device's answer byte, stored as-is in result. A reply of nine bytes or
            // fewer leaves result unchanged.
            if (data.Length > 9)
                result = data[9];

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_queryObjectByName() function:
         * Query for info on objects with a specific name, which may include multiple objects.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_queryObjectbyName(string screenName, ref byte objectNumbers, ref List<string> returnItems, string ip)
        {
            // Standard ip fallback; the screenName argument is the query text sent to the device.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_queryObjectbyName(screenName, ref objectNumbers, ref returnItems, ip, comm);
        }
        private RETURN_CODE lcd_queryObjectbyName(string screenName, ref byte objectNumbers, ref List<string> returnItems, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[0];

            // An empty or null name is refused before framing.
            if (screenName == null || screenName.Length == 0)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_QUERY_OBJECT_NAME[0], IDTechSDK.Commands.CMD_LCD_QUERY_OBJECT_NAME[1], convertCString(screenName));
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            // Byte 9 holds the reported match count.
            if (data.Length > 9)
                objectNumbers = data[9];

            returnItems = new List<string>();
            if (data.Length > 10)
            {
                // Names only, no IDs: each zero-terminated name from byte 10 onward is appended in
                // reply order, duplicates kept. Example: 'A',0,'A',0 gives ["A", "A"].
                int iter = 10;
                while (iter < data.Length)
                {
                    int k = iter;
                    while ((data[iter] != 0) && (iter < data.Length))
                        iter++;
                    byte[] temp = new byte[iter - k];
                    Array.Copy(data, k, temp, 0, temp.Length);
                    string objectName = Encoding.UTF8.GetString(temp);
                    returnItems.Add(objectName);
                    iter++; // skip the EOF marker
                }
            }
            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Counterpart of the MagTek gRSI P2 lcd_queryScreenByID() function:
         * Queries for a screen by its ID, returning whether it exists and its name.
         * Returns an RETURN_CODE object with the result of the operation.
         */
        public static RETURN_CODE lcd_queryScreenbyID(UInt16 screenID, ref byte result, ref string screenName, string ip)
        {
            // Standard ip fallback for the ID query.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_queryScreenbyID(screenID, ref result, ref screenName, ip, comm);
        }
        private RETURN_CODE lcd_queryScreenbyID(UInt16 screenID, ref byte result, ref string screenName, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[0];
            // The ID goes out high byte first, so 0x0102 becomes 0x01, 0x02. Each value is masked
            // to 0–255 before Convert.ToByte.
            byte[] idBytes = { Convert.ToByte((screenID >> 8) & 0xFF), Convert.ToByte(screenID & 0xFF) };
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_QUERY_SCREEN_ID[0], IDTechSDK.Commands.CMD_LCD_QUERY_SCREEN_ID[1], idBytes);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            // Byte 9 is the device's answer byte, copied into result.
            if (data.Length > 9)
                result = data[9];


            // screenName is cleared before parsing, so a reply of ten bytes or fewer yields an
            // empty name rather than the caller's value.
            screenName = "";
            if (data.Length > 10)
            {
                // Everything from byte 10 to the end is the name, decoded as UTF-8 including any
                // trailing zero.
                byte[] temp = new byte[data.Length - 10];
                Array.Copy(data, 10, temp, 0, temp.Length);
                screenName = Encoding.UTF8.GetString(temp);
            }

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
        * Counterpart of the MagTek gRSI P2 lcd_queryObjectByID() function:
        * Query for info on objects with a specific ID, which may include multiple objects.
        * Returns an RETURN_CODE object with the result of the operation.
        */
        public static RETURN_CODE lcd_queryObjectbyID(UInt16 objectID, ref byte objectNumbers, ref List<string> returnItems, string ip)
        {
            // Standard ip fallback for the object ID query.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_queryObjectbyID(objectID, ref objectNumbers, ref returnItems, ip, comm);
        }
        private RETURN_CODE lcd_queryObjectbyID(UInt16 objectID, ref byte objectNumbers, ref List<string> returnItems, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[0];
            // The object ID is sent high byte first, like the screen ID in lcd_queryScreenbyID.
            byte[] idBytes = { Convert.ToByte((objectID >> 8) & 0xFF), Convert.ToByte(objectID & 0xFF) };

            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_QUERY_OBJECT_ID[0], IDTechSDK.Commands.CMD_LCD_QUERY_OBJECT_ID[1], idBytes);
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            // Byte 9 holds the reported object count.
            if (data.Length > 9)
                objectNumbers = data[9];

            returnItems = new List<string>();
            if (data.Length > 10)
            {
                // Each zero-terminated name from byte 10 is appended in order, as in
                // lcd_queryObjectbyName.
                int iter = 10;
                while (iter < data.Length)
                {
                    int k = iter;
                    while ((data[iter] != 0) && (iter < data.Length))
                        iter++;
                    byte[] temp = new byte[iter - k];
                    Array.Copy(data, k, temp, 0, temp.Length);
                    string objectName = Encoding.UTF8.GetString(temp);
                    returnItems.Add(objectName);
                    iter++; // skip the EOF marker
                }
            }
            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*****************************************************************************/
        /* Backlight management functions */
        /*****************************************************************************/
        /* 
         * Adjusts brightness of backlight.
         */
        public static RETURN_CODE lcd_setBacklight(byte backlightVal, string ip)
        {
            // Standard ip fallback for backlight control.
            if (ip == null || ip.Length == 0)
                ip = IDT_Device._ip;
            IDTechSDK.IDTechComm comm = IDTechSDK.Profile.getComm(IDTechSDK.IDT_Device.getDeviceType(), IDTechSDK.IDT_Device.getConnectionType(), ip);
            if (comm == null)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            return classDict(ip).lcd_setBacklight(backlightVal, ip, comm);
        }
        private RETURN_CODE lcd_setBacklight(byte backlightVal, string ip, IDTechSDK.IDTechComm comm)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[0];

            // Values above 100 are refused; 0 to 100 is sent as the single payload byte.
            if (backlightVal > 100)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            if (backlightVal < 0)
                backlightVal = 0;

            // Example: 75 goes out as the one byte 0x4B.
            sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_SET_BACKLIGHT[0], IDTechSDK.Commands.CMD_LCD_SET_BACKLIGHT[1], new byte[1] { backlightVal });
            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = comm.executeCommand(sendData, ref data, false, 5000);
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            // A device error is converted through Common.getIDGError; otherwise the method reports
            // plain success.
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*****************************************************************************/
        /* Display string on lcd read from HHC tutorials */
        /*****************************************************************************/

        /*
         * This method sends a Display Text command (0x6C) to the device 
         * and returns a complete RESP message. 
         *
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_displayText(int xCord, int yCord, int xWidth, int yWidth, int font, int style, int displayProp, string text, ref byte[] identifier)
        {
            // The text must be 1 to 46 characters long.
            if (text == null || text.Length < 1)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // Every numeric argument must be non-negative and within its limit: x and width 0–320,
            // y and height 0–240, font 0–4, style 0–3, displayProp 0–5.
            if (xCord < 0 || yCord < 0 || xWidth < 0 || yWidth < 0 || font < 0 || style < 0 || displayProp < 0)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (xCord > 320 || yCord > 240 || xWidth > 320 || yWidth > 240 || font > 4 || style > 3 || displayProp > 5 || text.Length > 46)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Sent on the static path with 5000 as the fourth argument.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 5000, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // Layout for direct replies: markers at bytes 3 and 6, status at byte 5+index.
            if (data != null && data.Length > 1 && data[3] == 0xDF && data[6] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[5 + index] > 0)
                return Common.getIDGError(data[7], data[8 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // When the reply is longer than five bytes and byte 4 is zero, bytes 7 to 10 are
            // copied into a new four-byte identifier. Otherwise identifier keeps its incoming
            // value.
            if (data != null && data.Length > 5 && data[4] == 0x00)
            {
                identifier = new byte[4] { data[7], data[8], data[9], data[10] };
            }
            // return final result code
            return retValue;
        }
        /*
         * This method sends a Display Button command (0x6B) to the device 
         * and returns a complete RESP message. 
         * 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_displayButton(int xCord, int yCord, int xWidth, int yWidth, int font, int style, int displayProp, string text, ref byte[] identifier, byte[] foreRGB, byte[] backRGB)
        {
            if (foreRGB != null && foreRGB.Length != 3)
            {
                foreRGB = null;
            }
            if (backRGB != null && backRGB.Length != 3)
            {
                foreRGB = null;
            }

            if (foreRGB == null || backRGB == null)
            {
                foreRGB = null;
            }

            if (foreRGB != null || backRGB != null)
            {
                backRGB = null;
            }
            // The text and range rules are the same as in lcd_displayText.
            if (text == null || text.Length < 1)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (xCord < 0 || yCord < 0 || xWidth < 0 || yWidth < 0 || font < 0 || style < 0 || displayProp < 0)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (xCord > 320 || yCord > 240 || xWidth > 320 || yWidth > 240 || font > 4 || style > 3 || displayProp > 5 || text.Length > 46)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Sent on the static path with 5000 as the fourth argument.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 5000, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[3] == 0xDF && data[6] == 0x78)
                index = 1;
            // A nonzero status at byte 5+index returns the converted device error before any
            // identifier is set.
            if (data != null && data.Length > 5 && data[5 + index] > 0)
                return Common.getIDGError(data[7], data[8 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // Bytes 7–10 become the identifier under the same condition as in lcd_displayText.
            if (data != null && data.Length > 5 && data[4] == 0x00)
            {
                identifier = new byte[4] { data[7], data[8], data[9], data[10] };
            }
            // return final result code
            return retValue;
        }
        /*
         * This method sends a lcd_set_fore_back_color command (0x70) to the device 
         * and returns a complete RESP message. 
         * 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_setForeBackColor(byte[] foreRGB, byte[] backRGB)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // The color arguments are not read before this send.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 5000, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[3] == 0xDF && data[6] == 0x78)
                index = 1;
            // Direct-path status check; an error return skips the clear below.
            if (data != null && data.Length > 5 && data[5 + index] > 0)
                return Common.getIDGError(data[7], data[8 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;


            // After a successful reply the display is cleared with lcd_clearDisplay(1), whose
            // result is discarded.
            lcd_clearDisplay(1);
            return retValue;
        }
        /*
         * This method sends a clear_display command (0x6E) to the device 
         * and returns a complete RESP message. 
         * 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_resetInitialState()
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Plain send on the static path; only the status byte decides the result.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 5000, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[3] == 0xDF && data[6] == 0x78)
                index = 1;
            // Direct layout: the status is byte 5+index, and the error comes from bytes 7 and
            // 8+index.
            if (data != null && data.Length > 5 && data[5 + index] > 0)
                return Common.getIDGError(data[7], data[8 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }

        /*
         * This method sends a lcdEraseDisplay command (0x75) to the device 
         * and returns a complete RESP message. 
         *
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_clearAllLines()
        {
            byte[] data = new byte[0];
            // Framed with CMD_LCD_CLEAR_DISPLAY through the two-argument grsiP2Command, with no
            // payload.
            byte[] sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_CLEAR_DISPLAY[0], IDTechSDK.Commands.CMD_LCD_CLEAR_DISPLAY[1]);

            // Only an empty frame is refused here; the screen methods require at least seven
            // bytes.
            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            // This sendCommand overload takes no numeric fourth argument.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // Although it is sent on the static path, the reply is read with the framed layout:
            // markers at bytes 5 and 8, status at byte 7+index.
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // return final result code
            return retValue;
        }
        /*
         * This method sends a lcdSavePrompt command (0x76) to the device 
         * and returns a complete RESP message. 
         * 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_savePrompt(int promptNumber, string prompt)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Sent on the static path without the numeric argument.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            // Different status handling. If byte 3 is 0xDF, a reply over seven bytes with 0x78 at
            // byte 5 returns bytes 6 and 7 as a RETURN_CODE, high byte first (0x01, 0x02 gives
            // 258); any other such reply is RETURN_CODE_NAK. A reply without 0xDF at byte 3
            // returns the transport result.
            if (data[3] == 0xDF)
            {
                if (data.Length > 7 && data[5] == 0x78)
                    return (RETURN_CODE)((data[6] << 8) + data[7]);
                return RETURN_CODE.RETURN_CODE_NAK;
            }
            return retValue;
        }
        /*
         * This method sends a lcdDisplayPrompt command (0x78) to the device 
         * and returns a complete RESP message. 
         * 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_displayPrompt(int promptNumber, int lineNumber)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            // Same 0xDF/0x78 handling as lcd_savePrompt.
            if (data[3] == 0xDF)
            {
                if (data.Length > 7 && data[5] == 0x78)
                    return (RETURN_CODE)((data[6] << 8) + data[7]);
                return RETURN_CODE.RETURN_CODE_NAK;
            }
            return retValue;
        }
        /*
         * This method sends a lcdDisplayMessage command (0x73) to the device 
         * and returns a complete RESP message. 
         * 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_displayMessage(int lineNumber, string message)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            if (lineNumber < 1 || lineNumber > 2)
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // Together these two checks require a non-null, non-empty message of at most 30
            // characters on either line.
            if (message == null || message.Length == 0 || (message.Length > 30 && lineNumber == 2))
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            if (message == null || message.Length == 0 || (message.Length > 30 && lineNumber == 1))
            {
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            }
            // The line number picks CMD_LCD_LINE1 or CMD_LCD_LINE2. The message goes out as plain
            // ASCII bytes with no terminator, unlike the convertCString payloads.
            if (lineNumber == 1)
                sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_LINE1[0], IDTechSDK.Commands.CMD_LCD_LINE1[1], Encoding.ASCII.GetBytes(message));
            if (lineNumber == 2)
                sendData = Common.grsiP2Command(IDTechSDK.Commands.CMD_LCD_LINE2[0], IDTechSDK.Commands.CMD_LCD_LINE2[1], Encoding.ASCII.GetBytes(message));

            if (sendData.Length < 7)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;

            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // The framed layout applies here too: markers at bytes 5 and 8.
            if (data != null && data.Length > 1 && data[5] == 0xDF && data[8] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[7 + index] > 0)
                return Common.getIDGError(data[9], data[10 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // return final result code
            return retValue;
        }
        /*
         * This method sends a lcdEnableDisplay command (0x77) to the device 
         * and returns a complete RESP message. 
         *
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_enableBacklight(bool enable)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Sent on the static path without the numeric argument.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            // Same 0xDF/0x78 handling as lcd_savePrompt.
            if (data[3] == 0xDF)
            {
                if (data.Length > 7 && data[5] == 0x78)
                    return (RETURN_CODE)((data[6] << 8) + data[7]);
                return RETURN_CODE.RETURN_CODE_NAK;
            }
            return retValue;
        }
        /*
         * This method sends a lcd_status command (0x7c) to the device 
         * and returns a complete RESP message. 
         * 
         * Returns an array of bytes in an RETURN_CODE object
         */
        public static RETURN_CODE lcd_getBacklightStatus(ref bool enabled)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            // The error branch matches lcd_savePrompt; enabled is only written when byte 3 is not
            // 0xDF.
            if (data[3] == 0xDF)
            {
                if (data.Length > 7 && data[5] == 0x78)
                    return (RETURN_CODE)((data[6] << 8) + data[7]);
                return RETURN_CODE.RETURN_CODE_NAK;
            }
            // Byte 5 is the state: zero means disabled, and any other value means enabled.
            enabled = (data[5] == 0x00 ? false : true);
            return retValue;
        }
        /*
         * Overlay an image onto the screen, with or without clearing the other items
         */
        public static RETURN_CODE lcd_setBackgroundImage(string file, bool enable)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            // Enabling needs a file name. Null is a parameter error, while an empty name or one
            // over 20 characters returns RETURN_CODE_DO_FAIL.
            if (enable)
            {
                if (file == null)
                    return RETURN_CODE.RETURN_CODE_PARAM_ERR;
                if (file.Length == 0 || file.Length > 20)
                    return RETURN_CODE.RETURN_CODE_DO_FAIL;
                // The request text is "6114", then the file name, then "00", passed to
                // Common.EncodeStringToBytes. The result is placed in data, the buffer sendCommand
                // receives by reference.
                data = Common.EncodeStringToBytes(String.Concat("6114", file, "00")); //6114filename.ext00
            }
            else
            {
                // Disabling passes the fixed text "614100" the same way and needs no file name.
                data = Common.EncodeStringToBytes("614100"); //clear image
            }

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 5000, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            // Direct layout: markers at bytes 3 and 6, status at byte 5+index.
            if (data != null && data.Length > 1 && data[3] == 0xDF && data[6] == 0x78)
                index = 1;
            if (data != null && data.Length > 5 && data[5 + index] > 0)
                return Common.getIDGError(data[7], data[8 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        //Place image at any point on the screen. Alignment can be set per position.
        /*
         * posMode values:
         * 0 = Allign Top/Left
         * 1 = Allign Top/Center
         * 2 = Allign Top/Right
         * 3 = Allign Bottom/Left
         * 4 = Allign Bottom/Center
         * 5 = Allign Bottom/Right
         */
        public static RETURN_CODE lcd_setDisplayImage(string file, int posX, int posY, int posMode, bool touchEnable, bool clearScreen)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            // A null file is a parameter error, and an empty one returns RETURN_CODE_DO_FAIL.
            if (file == null)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            if (file.Length == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Option value: 4 * posMode, plus 1 to clear the screen, plus 2 to enable touch.
            // Example: posMode 2 with both flags gives 8 + 1 + 2 = 11.
            int options = 4 * posMode;
            if (clearScreen)
                options += 1;
            if (touchEnable)
                options += 2;

            string posOpt = "";
            // Below 10 the value becomes its decimal digit. 10–15 map to A–F in the switch, and
            // larger values use uppercase hex through the default case. Examples: 11 gives "B",
            // and 23 (posMode 5 with both flags) gives "17".
            if (options < 10)
                posOpt = System.Convert.ToString(options);
            else
            {
                switch (options - 10)
                {
                    case 0:
                        posOpt = "A";
                        break;
                    case 1:
                        posOpt = "B";
                        break;
                    case 2:
                        posOpt = "C";
                        break;
                    case 3:
                        posOpt = "D";
                        break;
                    case 4:
                        posOpt = "E";
                        break;
                    case 5:
                        posOpt = "F";
                        break;
                    default:
                        posOpt = options.ToString("X");
                        break;
                }
            }

            // Comma-separated text: x, y, option, file, with a trailing comma. Example: 10, 20,
            // option 11 and "logo.bmp" give "10,20,B,logo.bmp,".
            data = Common.EncodeStringToBytes(System.Convert.ToString(posX) + "," + System.Convert.ToString(posY) + "," + posOpt + "," + file + ",");

            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 5000, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[3] == 0xDF && data[6] == 0x78)
                index = 1;
            // A nonzero status at byte 5+index returns the converted device error.
            if (data != null && data.Length > 5 && data[5 + index] > 0)
                return Common.getIDGError(data[7], data[8 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
        /*
         * Place slide shows and GIFs at any point on the screen.
         * Alignment can be set per position.
         */
        public static RETURN_CODE lcd_startSlideShow(string files, int posX, int posY, int posMode, bool touchEnable, bool recursion, bool touchTerminate, int delay, int loops, bool clearScreen)
        {
            byte[] data = new byte[0];
            byte[] sendData = new byte[1];

            // A null file list is a parameter error, and an empty one returns RETURN_CODE_DO_FAIL.
            if (files == null)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            if (files.Length == 0)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // posMode must be 0 to 5, which keeps options at most 15 + 80 = 95, inside one byte.
            if (posMode < 0 || posMode > 5)
                return RETURN_CODE.RETURN_CODE_PARAM_ERR;
            // Flag bits: 1 clear screen, 2 touch enable, 4 recursion, 8 touch terminate. posMode
            // fills the upper bits as 16 * posMode. Example: touch, recursion and posMode 2 give 2
            // + 4 + 32 = 38.
            int options = 0;
            if (clearScreen)
                options += 1;
            if (touchEnable)
                options += 2;
            if (recursion)
                options += 4;
            if (touchTerminate)
                options += 8;
            options += 16 * posMode;

            byte[] temp = { (byte)options };
            // The option byte is turned into text by Common.getHexStringFromBytes. The request is
            // then x, y, option text, delay, loops and the semicolon-separated file list, each
            // followed by a comma.
            String optionString = Common.getHexStringFromBytes(temp);
            /* Files format is a semi-colon-delimited list of filenames: "a.bmp;b.png;c.jpg;d.gif" */
            data = Common.EncodeStringToBytes(System.Convert.ToString(posX) + "," + System.Convert.ToString(posY) + "," + optionString + "," + System.Convert.ToString(delay) + "," + System.Convert.ToString(loops) + "," + files + ",");
            if (sendData.Length < 1)
                return RETURN_CODE.RETURN_CODE_DO_FAIL;
            // Sent on the static path with 5000 as the fourth argument; the reply uses the direct
            // layout below.
            RETURN_CODE retValue = IDTechSDK.IDTechComm.sendCommand(sendData, ref data, false, 5000, "");
            if (retValue > RETURN_CODE.RETURN_CODE_EXE_USB_ERR)
                return retValue;

            int index = 0;
            if (data != null && data.Length > 1 && data[3] == 0xDF && data[6] == 0x78)
                index = 1;
            // A nonzero status at byte 5+index returns the converted device error; otherwise the
            // method reports plain success.
            if (data != null && data.Length > 5 && data[5 + index] > 0)
                return Common.getIDGError(data[7], data[8 + index]);

            retValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retValue;
        }
  }
}
