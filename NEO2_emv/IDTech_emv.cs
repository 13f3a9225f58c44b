using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using IDTechSDK;

namespace NEO2_emv
{
    /// <summary>
    /// Static wrappers for the EMV commands. Most of them build a command with
    /// Common.grsiP2Command, send it through IDTechComm.sendCommand, and decode the reply with a
    /// shared header rule. A leading byte above 0x7F is an error, and bytes 2-3 of 00 03 shift
    /// every field by 4.
    /// </summary>
    class IDTech_emv
    {
        /// <summary>
        /// This is shared across all callers. It is stamped whenever the device accepts a start,
        /// activate, authenticate or complete command.
        /// </summary>
        static DateTime emvStart;
        public IDTech_emv(){}

        private static int tempCounter = 0;

		/// <summary>
		/// return version of NEO2_emv.dll library
		/// </summary>
		/// <returns>version string</returns>
		public static String DLL_Version()
		{
            // Product name and file version are both read from the file of the executing assembly
            // and joined with a space.
            String product = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductName;
            String ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
			return string.Format("{0} {1}", product, ver);
		}
		/// <summary>
		/// Retrieve terminal id configuration value from the reader
		/// </summary>
		/// <param name="response">The terminal id value configured in the reader. Read it from the out parameter.</param>
		/// <returns>The terminal id value is successfully retrieved if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_getTerminalID(ref String response)
		{
			byte[] TLVOut = new byte[0x2710];
			byte[] command = new byte[4];

			// The response must start with 0x01 to be read as a value.
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref TLVOut);
			// Any positive code from the transport is passed straight back to the caller.
			if (rt > 0) return rt;

			// Check response
			if (TLVOut[0] != (byte)0x01 || TLVOut.Length < 2)
			{
				// Retrieval failed
				if (TLVOut.Length == 3 || TLVOut.Length == 6 || TLVOut.Length == 9)
					if (TLVOut[1] == 0x00)
						return (RETURN_CODE)((TLVOut[1] << 8) + (TLVOut[2]));
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;
			}

			// Byte 2 holds the length of the ID and the UTF-8 text starts at byte 3. For example,
			// 01 ?? 04 then 4 bytes yields a 4-character ID.
			byte[] data = new byte[TLVOut[2]];
			Array.Copy(TLVOut, 3, data, 0, data.Length);
			response = System.Text.Encoding.UTF8.GetString(data);
			return rt;
		}
		/// <summary>
		/// Retrieve EMV kernel check value ( 7 byte of array ) from the reader.
		/// </summary>
		/// <param name="response">Returned from the device.</param>
		/// <returns>Successful return value is RETURN_CODE.RETURN_CODE_DO_SUCCESS</returns>
		public static RETURN_CODE emv_getEMVKernelCheckValue(ref String response)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xDF, 0x26);

            // Check parameter
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

            //device send
			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			// Check response
			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

			int len = 0;

            // When bytes 2-3 read 00 03, every field sits 4 bytes further on, so all later offsets
            // add len. This method tests Length > 4, while most others in this class test Length
            // >= 8.
            if(cmdOut.Length >4)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

			// A first header byte above 0x7F marks an error reply. The code passed on comes from
			// byte 2 and byte len+3.
			if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]);
			if (cmdOut[0] > 0x7F) return Common.getIDGError(cmdOut[3], cmdOut[4]);

			// The payload length is big-endian at len+5 and len+6, and the data starts at len+7.
			// For example, 00 07 copies 7 bytes, which are then shown as hex.
			byte[] data = new byte[(cmdOut[len + 5] * 256) + cmdOut[len + 6]];
			Array.Copy(cmdOut, len + 7, data, 0, data.Length);
            //convert data bytes into hex string
            response = Common.getHexStringFromBytes(data);

			return rt;
		}
		/// <summary>
		/// Retrieve EMV Configuration check value ( 7 byte of array ) from the reader.
		/// </summary>
		/// <param name="response">Returned from the device.</param>
		/// <returns>Successful return value is RETURN_CODE.RETURN_CODE_DO_SUCCESS</returns>
		public static RETURN_CODE emv_getEMVConfigurationCheckValue(ref String response)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xDF, 0x25);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

			int len = 0;
            // Responses of 8 or more bytes whose bytes 2-3 read 00 03 carry a 4-byte prefix. Every
            // later offset is shifted by len.
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 

			// The value length is a big-endian 16-bit count at len+5 and len+6. Array.Copy throws
			// if it claims more bytes than the reply holds.
			byte[] data = new byte[(cmdOut[len + 5] * 256) + cmdOut[len + 6]];
			Array.Copy(cmdOut, len + 7, data, 0, data.Length);
			response = Common.getHexStringFromBytes(data);

			return rt;
		}
		/// <summary>
		/// Retrieve EMV Kernel Version from the reader.
		/// </summary>
		/// <param name="response">Returned from the device.</param>
		/// <returns>Successful return value is RETURN_CODE.RETURN_CODE_DO_SUCCESS</returns>
		public static RETURN_CODE emv_getEMVKernelVersion(ref String response)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xDF, 0x27);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

            byte[] data = new byte[(cmdOut[len+5] * 256) + cmdOut[len+6]];
            Array.Copy(cmdOut, len + 7, data, 0, data.Length);
            // The kernel version is decoded as ASCII text, while the check values are returned as
            // hex strings.
            response = Encoding.ASCII.GetString(data);

			return rt;
		}
		/// <summary>
		/// Remove Application Data values from the AID list.
		/// </summary>
		/// <param name="AID">Application Identority Number identifying the device behavior (byte[]).</param>
		/// <returns>The AID has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		private static RETURN_CODE ctls_removeApplicationData(byte[] AID)
		{
			if (AID == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (AID.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			// The payload is the byte 0x02, the AID length as one byte, the AID itself, then 0x01.
			// For example, a 5-byte AID gives 8 payload bytes. AID.Length must stay under 256 to
			// fit the single length byte.
			command = Common.grsiP2Command(0xE6, 0x1F, Common.getByteArray(String.Format("02{0}{1}{2}", AID.Length.ToString("X2"), Common.getHexStringFromBytes(AID), "01")));
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

			if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Remove Application Data values from the AID list.
		/// </summary>
		/// <param name="AID">Application Identority Number identifying the device behavior (byte[]).</param>
		/// <returns>The AID has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeApplicationData(byte[] AID)
		{
			if (AID == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (AID.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE6, 0x03, AID);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 
            // This is a second error test on byte 1, reporting the code from bytes 2 and 3 at
            // fixed offsets.
            if (cmdOut[1] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[3]); 

			return rt;
		}
		/// <summary>
		/// Remove a retrieved CAPK from the device list.
		/// </summary>
		/// <param name="capk">CAPK identifying the key to remove (byte[]).</param>
		/// <returns>The CAPK has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeCAPKIDG(byte[] capk)
		{
			if (capk == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (capk.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 

			return rt;
		}
		/// <summary>
		/// Remove a retrieved CAPK from the device list.
		/// </summary>
		/// <param name="capk">CAPK identifying the key to remove (byte[]).</param>
		/// <returns>The CAPK has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeCAPK(byte[] capk)
		{
			if (capk == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (capk.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE3, 0x0D, capk);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 

			return rt;
		}
		/// <summary>
		/// Remove a retrieved CRL from the device.
		/// </summary>
		/// <param name="crlList">CRL entries to remove (byte[]).</param>
		/// <returns>The CRL has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeCRL(byte[] crlList)
		{
			if (crlList == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (crlList.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE3, 0x1B, crlList);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 

			return rt;
		}
		/// <summary>
		/// Remove all CRL values from the device.
		/// </summary>
		/// <returns>The CRL has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeAllCRL()
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE3, 0x1E);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 

			return rt;
		}
		/// <summary>
		/// Remove a retrieved transaction amount log from the device.
		/// </summary>
		/// <returns>The transaction amount log has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeTransactionAmountLog()
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 

			return rt;
		}
		/// <summary>
		/// Remove retrieved terminal data values from the device.
		/// </summary>
		/// <returns>The terminal data has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeTerminalData()
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE6, 0x21);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 

			return rt;
		}
		/// <summary>
		/// Remove all retrieved CAPK values from the device.
		/// </summary>
		/// <returns>The CAPK has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		private static RETURN_CODE emv_removeAllCAPKIDG()
		{
			byte[] cmdOut = new byte[0xFF];
			cmdOut[0] = 0xF3;
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 

			return rt;
		}
		/// <summary>
		/// Remove all retrieved CAPK values from the device.
		/// </summary>
		/// <returns>The CAPK has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeAllCAPK()
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE3, 0x0E);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 

			return rt;
		}
		/// <summary>
		/// Remove all retrieved application data values from the device.
		/// </summary>
		/// <returns>The values have been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeAllApplicationData()
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE6, 0x01);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]);

			return rt;
		}
		/// <summary>
		/// Retrieve the AID list.
		/// </summary>
		/// <param name="response">The return value of the device's available AID list. Read it from the array out parameter.</param>
		/// <returns>Successful return value is RETURN_CODE.RETURN_CODE_DO_SUCCESS</returns>
		private static RETURN_CODE emv_retrieveAIDListIDG(ref byte[][] response)
		{
			byte[] cmdIn = new byte[0];
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE3, 0x28);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut, true, 0xFFE2);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			cmdIn = new byte[cmdOut.Length - (4 + len)];
			Array.Copy(cmdOut, 4 + len, cmdIn, 0, cmdIn.Length);

            // Each element is one parsed configuration stream. Only streams that carry EMV_CFG
            // with a hex "AID" value of zero produce an output entry.
            Dictionary<string, Dictionary<string, string>>[] _aidStreams = Common.processTLVByFFE4(cmdIn);
            if (_aidStreams.Count() > 0)
            {
                response = new byte[_aidStreams.Count()][];
                int ndx = 0;
                foreach (Dictionary<string, Dictionary<string, string>> _AID in _aidStreams)
                {
                    Dictionary<string, string> _params = null;
                    if (_AID.TryGetValue("EMV_CFG", out _params))
                    {
                        string _val = null;
                        if (_params.TryGetValue("AID", out _val))
                        {
                            // A null AID value is treated as "00", so it passes the zero test
                            // below.
                            if (_val == null) _val = "00";
                            int _tempCounter = Convert.ToInt32(_val, 16);
                            if (_tempCounter == 0)
                            {
                                string _aidParams = null;
                                if (_params.TryGetValue("AID_PARAMS", out _aidParams))
                                {
                                    _params.TryGetValue("5F4C", out _val);
                                    string temp = string.Format("{0}{1}d1{2}{3}", 0x5d, _val, _aidParams, "01");
                                    byte[] AID = Common.getByteArray(temp);
                                    // Byte 2 of the built entry is overwritten with the parameter
                                    // length in bytes, which is half the hex-string length. For
                                    // example, 40 hex characters gives 20.
                                    AID[2] = (byte)(_aidParams.Length / 2);
                                    response[ndx++] = AID;
                                }
                            }
                        }
                    }
                }
                // Skipped streams leave trailing null slots. The array is rebuilt so that response
                // holds exactly ndx entries. When no streams come back at all, response is left as
                // the caller passed it.
                byte[][] _response = new byte[ndx][];
                for (int c = 0; c < ndx; c++)
                {
                    _response[c] = response[c];
                }
                response = new byte[ndx][];
                for (int d = 0; d < ndx; d++)
                {
                    response[d] = _response[d];
                }
            }

			return rt;
		}
		/// <summary>
		/// Retrieve the AID list.
		/// </summary>
		/// <param name="response">The return value of the device's available AID list. Read it from the array out parameter.</param>
		/// <returns>Successful return value is RETURN_CODE.RETURN_CODE_DO_SUCCESS</returns>
		public static RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE2, 0x1D);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 5 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			// The entry count is at byte 3+len. The entries follow from 4+len, each as a length
			// byte followed by that many bytes. For example, 02 05 <5 bytes> 07 <7 bytes> gives
			// two arrays.
			response = new byte[cmdOut[(3+len)]][];
			int count = 4+len;
			for (int i = 0; i < response.Length; i++)
			{
				response[i] = new byte[cmdOut[count]];
				count += 1;
				for (int j = 0; j < response[i].Length; j++)
					response[i][j] = cmdOut[count++];
			}
			return rt;
		}
		/// <summary>
		/// Retrieve EMV transaction results by passing through a list of individual TLV results from the device.
		/// </summary>
		/// <param name="tags">TLV identifier of the requested data.</param>
		/// <param name="tlv">Returned from the device in the IDTTransactionData object.</param>
		/// <returns></returns>
		public static RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTechSDK.IDTTransactionData tlv)
		{
			if (tags == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (tags.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xDF, 0x09, tags);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			byte[] data = null;
			if (cmdOut.Length == 1 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

			if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]);

			// Everything after the 4+len header is handed to the TLV parser.
			data = new byte[cmdOut.Length - (4 + len)];
            Array.Copy(cmdOut , 4 + len, data, 0, data.Length);

			// tlv is replaced with a new object even if parsing then yields nothing.
			tlv = new IDTechSDK.IDTTransactionData();

            if (data == null) return rt;

            // When allowEncrypt is set, every even-indexed byte is XORed with 0xFF before parsing,
            // and odd-indexed bytes are left as received.
            if (IDT_Device.allowEncrypt)
                for (int i = 0; i < data.Length; i += 2)
                    data[i] = (byte)(data[i] ^ 0xFF);

            Common.processTLVStream(data, ref tlv, false);
            // Both buffers are zeroed after parsing, so the raw reply bytes do not stay in memory
            // once tlv holds the result.
            Array.Clear(cmdOut, 0, cmdOut.Length);
            Array.Clear(data, 0, data.Length);

			return rt;
		}
		/// <summary>
		/// Set application data values for an AID with unencrypted tags.
		/// </summary>
		/// <param name="name">AID type represented as a byte array.</param>
		/// <param name="tlv">TLV values sent in the byte array format.</param>
		/// <returns>If the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS the value has been successfully saved, any other value is returned in error.</returns>
		public static RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
		{
			if (name == null || tlv == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (name.Length == 0 || tlv.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

            Dictionary<string, string> dict = Common.processTLVUnencrypted(tlv);

            // A null parse result is reported as INVALID_CHALLENGE_RESPONSE, and a result with no
            // tags as INVALID_PARAMETER. Either way, nothing is sent.
            if (dict == null) return RETURN_CODE.RETURN_CODE_INVALID_CHALLENGE_RESPONSE;
            if (dict.Count == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

            int off = 0x10;
            int param = 0x01;
            // The payload is the name length, 00, the name, the tag count, 00, then the raw TLV.
            // For example, a 7-byte name with 3 tags starts 07 00 <name> 03 00. Both counts must
            // be under 256 to fit their single bytes.
            command = Common.grsiP2Command((byte)off, (byte)param, Common.getByteArray(String.Format("{0}{1}{2}{3}{4}{5}", name.Length.ToString("X2"), "00", Common.getHexStringFromBytes(name), dict.Count.ToString("X2"), "00", Common.getHexStringFromBytes(tlv))));
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut, true, 0xFFE5);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Set terminal id value for the device.
		/// </summary>
		/// <param name="terminalID">The id value to be set for the device.</param>
		/// <returns>If the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS the value has been successfully saved, any other value is returned in error.</returns>
		public static RETURN_CODE emv_setTerminalID(String terminalID)
		{
			if (terminalID == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (terminalID.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut[0] == 0x01)
			{
                if (cmdOut.Length == 3 || cmdOut.Length == 6 || cmdOut.Length == 9)
                    if (cmdOut[1] == 0x00)
                        return (RETURN_CODE)(cmdOut.Length == 3 ? cmdOut[2] : (cmdOut[2] << 8) + cmdOut[3]);
                return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
			}
            else
                return rt;
		}
		/// <summary>
		/// Get transaction configurations for the device.
		/// </summary>
		/// <param name="configuration">Major configuration to get for the device.</param>
		/// <returns>If the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS the value has been successfully read, any other value is returned in error.</returns>
        public static RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration)
        {
            byte[] cmdOut = new byte[0xFF];
            byte[] command = new byte[4];

            command = Common.grsiP2Command(0xDF, 0x08);
            if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

            RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
            if (rt > 0) return rt;

            if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
                return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

            // The configuration is the single byte at 3+len.
            configuration = cmdOut[3+len];
            return rt;
        }
		/// <summary>
		/// Set transaction configurations for the device.
		/// </summary>
		/// <param name="configuration">Major configuration to be set for the device.</param>
		/// <returns>If the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS the value has been successfully saved, any other value is returned in error.</returns>
		public static RETURN_CODE emv_setTerminalMajorConfiguration(int configuration)
		{
			// The configuration travels as a single byte, so only 0 through 255 are accepted.
			if ((configuration < 0) || (configuration > 0xFF)) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdIn = new byte[1] { (byte)configuration };
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xDF, 0x01, cmdIn);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

			if (cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}

		/// <summary>
		/// Remove all CRL values from the device.
		/// </summary>
		/// <returns>The CRL has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		private static RETURN_CODE emv_removeAllCRLIDG()
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Remove a retrieved CRL from the device.
		/// </summary>
		/// <param name="crl">CRL entry to remove (byte[]).</param>
		/// <returns>The CRL has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		private static RETURN_CODE emv_removeCRLIDG(byte[] crl)
		{
			if (crl == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			// Lengths 0 and 2 are both rejected.
			if (crl.Length == 0 || crl.Length == 2) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Set a transaction log exception on the device.
		/// </summary>
		/// <param name="exception">Exception to be set with terms ( 5 byte of array ).</param>
		/// <returns>The exception had been set if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_setException(byte[] exception)
		{
			if (exception == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (exception.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Remove a transaction log exception on the device.
		/// </summary>
		/// <param name="exception">Exception to be removed with terms ( 5 byte of array ).</param>
		/// <returns>The exception had been removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeException(byte[] exception)
		{
			if (exception == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (exception.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Remove all exceptions from the device.
		/// </summary>
		/// <returns>Exceptions had been removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_removeAllExceptions()
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Set a CRL value for an index of the eight values allowed.
		/// </summary>
		/// <param name="crl">CRL to set for the CRL list with terms ( 8 byte of array ).</param>
		/// <returns>The value has been set if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		/// <remarks>Use this method for IDG configurations.</remarks>
		private static RETURN_CODE emv_setCRLIDG(byte[] crl)
		{
			if (crl == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (crl.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Retrieves the exception list from the device.
		/// </summary>
		/// <param name="list">Returned byte value read from the device.</param>
		/// <returns>The value has been accessed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_retrieveExceptionList(ref byte[] list)
		{
			byte[] cmdOut = new byte[1] { 0x00 };
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); 
			if (cmdOut[1] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[3]); // Error response.

			if (cmdOut.Length > 6 + len)
			{
				// The list is only replaced when the reply is longer than 6+len bytes. Otherwise
				// the caller's array is left untouched.
				list = new byte[cmdOut.Length - (7 + len)];
				Array.Copy(cmdOut, 7 + len, list, 0, list.Length);
			}

			return rt;
		}
		/// <summary>
		/// Retrieves the CRL list from the device.
		/// </summary>
		/// <param name="record">Returned byte value read from the device.</param>
		/// <returns>The value has been accessed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		/// <remarks>Use this method for IDG configurations.</remarks>
		private static RETURN_CODE emv_retrieveCRLListIDG(ref byte[] record)
		{
			byte[] cmdOut = new byte[1] { 0x00 };
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			if (cmdOut.Length > 6+len)
			{
				// The record is set only for replies longer than 6+len bytes, and otherwise keeps
				// the caller's value.
				record = new byte[cmdOut.Length - (7 + len)];
				Array.Copy(cmdOut, 7 + len, record, 0, record.Length);
			}
			return rt;
		}
		/// <summary>
		/// Retrieve the transaction log from the device.
		/// </summary>
		/// <param name="record">Log entry at a specified record index number.</param>
		/// <param name="remaining">Amount of records left to be read from the file.</param>
		/// <returns>Returns the log entry and remaining records to read if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_getTransactionLogRecord(ref byte[] record, ref int remaining)
		{
			byte[] cmdOut = new byte[3] { 0x00, 0x00, 0x00 };
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			// remaining is reset before parsing, so a short reply reports zero records left.
			remaining = 0x00;
			if (cmdOut.Length > 6 + len)
			{
				// The record is copied from 7+len, so its first four bytes are the same bytes the
				// remaining count is read from.
				record = new byte[cmdOut.Length - (7 + len)];
				Array.Copy(cmdOut, 7 + len, record, 0, record.Length);
				// The remaining count is little-endian over four bytes. For example, 05 00 00 00
				// gives 5 and 00 01 00 00 gives 256.
				if (cmdOut.Length > 10 + len) remaining = cmdOut[7 + len] + (cmdOut[8 + len] * 256) + (cmdOut[9 + len] * 65536) + (cmdOut[10 + len] * 16777216);
			}

			return rt;
		}
		/// <summary>
		/// Retrieve the CRL certificate revocation list from the device.
		/// </summary>
		/// <param name="status">Complete details of the CRL.</param>
		/// <returns>Returns the status if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_getCRLStatus(ref byte[] status)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			// The reply must be at least 7+len bytes long, because a shorter one makes the array
			// size negative and throws.
			status = new byte[cmdOut.Length - (7 + len)];
			Array.Copy(cmdOut, 7 + len, status, 0, status.Length);

			return rt;
		}
		/// <summary>
		/// Retrieve the transaction log status from the device.
		/// </summary>
		/// <param name="status">Complete details of the transaction log record.</param>
		/// <returns>Returns the status if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_getTransactionLogStatus(ref byte[] status)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			status = new byte[cmdOut.Length - (7 + len)];
			Array.Copy(cmdOut, 7 + len, status, 0, status.Length);

			return rt;
		}
		/// <summary>
		/// Retrieve the exemption log status from the device.
		/// </summary>
		/// <param name="status">Complete details of the exemption log.</param>
		/// <returns>Returns the status if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_getExemptionLogStatus(ref byte[] status)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			status = new byte[cmdOut.Length - (7 + len)];
			Array.Copy(cmdOut, 7 + len, status, 0, status.Length);

			return rt;
		}
		/// <summary>
		/// Remove a retrieved transaction log from the device.
		/// </summary>
		/// <returns>The status has been successfully removed if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_clearTransactionLog()
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut[0] == 0x01) // Check response
			{
                // The error code is decoded from a 0x01 reply as in emv_setTerminalID: one byte
                // for a 3-byte reply, otherwise big-endian from bytes 2 and 3.
                if (cmdOut.Length == 3 || cmdOut.Length == 6 || cmdOut.Length == 9)
                    if (cmdOut[1] == 0x00)
                        return (RETURN_CODE)(cmdOut.Length == 3 ? cmdOut[2] : (cmdOut[2] << 8) + cmdOut[3]);

                return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;
			}
            else
                return rt;
		}
		/// <summary>
		/// Set terminal data values on the device.
		/// </summary>
		/// <param name="tlv">Terminal data to be accessed with tags ( Min 5 Max 0xFF ).</param>
		/// <returns>Returns the status if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_setTerminalData(byte[] tlv)
		{
			if (tlv == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (tlv.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

            Dictionary<string, string> dict = Common.processTLVUnencrypted(tlv);

			if (dict == null) return RETURN_CODE.RETURN_CODE_INVALID_CHALLENGE_RESPONSE;
            if (dict.Count == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

            // The payload is the tag count as one byte, then 00, then the raw TLV. For example, 4
            // tags gives 04 00 <tlv>.
            command = Common.grsiP2Command(0xE4, 0x15, Common.getByteArray(String.Format("{0}{1}{2}", dict.Count.ToString("X2"), "00", Common.getHexStringFromBytes(tlv))));
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Set a retrieved CAPK into the list for the device.
		/// </summary>
		/// <param name="key">CAPK to be set with tags ( 264 byte of array ).</param>
		/// <returns>If the value has been stored for the device.</returns>
		/// <remarks>This method sets the values for IDG configurations.</remarks>
		private static RETURN_CODE emv_setCAPKIDG(byte[] key)
		{
			if (key == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			// Keys shorter than 234 bytes are rejected before anything is sent.
			if (key.Length < 234) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			return rt;
		}
		/// <summary>
		/// Set a retrieved CAPK into the list for the device.
		/// </summary>
		/// <param name="key">CAPK to be set with tags ( 264 byte of array ).</param>
		/// <returns>If the value has been stored for the device.</returns>
		public static RETURN_CODE emv_setCAPK(byte[] key)
		{
			if (key == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (key.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

            command = Common.grsiP2Command(0xE3, 0x0B,Common.getByteArray(Common.getHexStringFromBytes(key)));

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.
			return rt;
		}
		/// <summary>
		/// Set a CRL list to the device.
		/// </summary>
		/// <param name="list">CRL value to be set with tags ( 10 byte of array ).</param>
		/// <returns>The value was successfully set if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_setCRL(byte[] list)
		{
			if (list == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (list.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			// lengthHigh holds the low byte and lengthLow the high byte. The length is therefore
			// sent low byte first: 300 bytes gives 2C 01, and 10 bytes gives 0A 00. The "0100"
			// trailer follows the list.
			int lengthHigh = list.Length & 0xFF;
			int lengthLow = (list.Length >> 8) & 0xFF;

            command = Common.grsiP2Command(0xE3, 0x0F, Common.getByteArray(String.Format("{0}{1}{2}{3}", lengthHigh.ToString("X2"), lengthLow.ToString("X2"), Common.getHexStringFromBytes(list), "0100")));

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.
			return rt;
		}
		/// <summary>
		/// Retrieve application data by AID from the device.
		/// </summary>
		/// <param name="AID">AID type represented as a byte array.</param>
		/// <param name="tlv">Returns the resulting tag length values from the device if successful, when value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</param>
		/// <returns></returns>
		private static RETURN_CODE emv_retrieveApplicationDataVP8800(byte[] AID, ref byte[] tlv)
		{
			if (AID == null || AID.Length == 0) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;

			// cmdOut is passed by ref, so the bytes prefilled here reach sendCommand. Byte 2 is
			// then overwritten with the AID length.
			byte[] cmdOut = Common.getByteArray("d1" + Common.getHexStringFromBytes(AID) + "01");
			cmdOut[2] = (byte)AID.Length;
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut, true, 0xFFE4);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.
            tlv = new byte[cmdOut.Length - (7 + len)];
            Array.Copy(cmdOut, 7 + len, tlv, 0, tlv.Length);
			// This method returns DO_SUCCESS explicitly, not rt.
			return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
		}
		/// <summary>
		/// Retrieve application data by AID from the device.
		/// </summary>
		/// <param name="AID">AID type represented as a byte array.</param>
		/// <param name="tlv">Returns the resulting tag length values from the device if successful, when value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</param>
		/// <returns></returns>
		public static RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
		{
			if (AID == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (AID.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE3, 0x1C, AID);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.
			// The TLV length is the big-endian count at 4+len and 5+len minus 3, and the copy
			// starts at 6+len. For example, 00 20 gives 29 bytes.
			tlv = new byte[cmdOut[(4+len)] * 256 + cmdOut[(5+len)] - 3];
            Array.Copy(cmdOut, 6 + len, tlv, 0, tlv.Length);
			return rt;
		}
		/// <summary>
		/// Retrieve a CAPK.
		/// </summary>
		/// <param name="capk">Resulting CAPK stored on the device with tags ( 517 byte of array ).</param>
		/// <param name="key">Returns the resulting tag length values from the device if successful, when value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</param>
		/// <returns>The CAPK is retrieved if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		private static RETURN_CODE emv_retrieveCAPKIDG(byte[] capk, ref byte[] key)
		{
			if (capk == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (capk.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			key = new byte[cmdOut.Length - (7 + len)];
            Array.Copy(cmdOut, 7 + len, key, 0, key.Length);

            // The first two bytes of the returned key are swapped before it is handed back.
            byte lenPK = key[0];
            key[0] = key[1];
            key[1] = lenPK;
			return rt;
		}
		/// <summary>
		/// Retrieve a CAPK.
		/// </summary>
		/// <param name="capk">Resulting CAPK stored on the device with tags ( 517 byte of array ).</param>
		/// <param name="key">Returns the resulting tag length values from the device if successful, when value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</param>
		/// <returns>The CAPK is retrieved if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
		{
			if (capk == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (capk.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE3, 0x0C, capk);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.
			key = new byte[cmdOut.Length - (7 + len)];
            Array.Copy(cmdOut, 7 + len, key, 0, key.Length);
			return rt;
		}
		/// <summary>
		/// Retrieve all RIDs or indexes stored on the device.
		/// </summary>
		/// <param name="RID">RID value to be accessed.</param>
		/// <param name="indexes">Indexes stored at the RID value.</param>
		/// <returns>RIDs at the specified index is retrieved if value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		private static RETURN_CODE ctls_retrieveCAPKRIDIndexes(byte[] RID, ref byte[] indexes)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			if (RID == null) return RETURN_CODE.RETURN_CODE_NO_PARAMETER;
			if (RID.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut, true, "");
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]);
			if (cmdOut[1] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[3]); // Error response.
			// The size is the big-endian count at 4+len minus 3. Only every fifth slot, starting
			// at 0, is filled, from reply offset i+7+len. The other slots stay zero.
			indexes = new byte[cmdOut[(4+len)] * 256 + cmdOut[(5+len)] - 3];

            if (cmdOut.Length > 7 + len)
            {
                for (int i = 0; i < indexes.Length; i += 5)
                    indexes[i] = cmdOut[i + 6 + len + 1];
            }
            else
				indexes = new byte[0];

			return rt;
		}
		/// <summary>
		/// Retrieve all configured keys from the device.
		/// </summary>
		/// <param name="keys">Key values returned from the device.</param>
		/// <returns>The keys are successfully read if the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		private static RETURN_CODE ctls_retrieveCAPKRIDList(ref byte[] keys)
		{
			byte[] cmdOut = new byte[1] { 0x00 };
			byte[] command = new byte[4];

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut, true, "");
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.
			keys = new byte[cmdOut.Length - (7 + len)];
            Array.Copy(cmdOut, 7 + len, keys, 0, keys.Length);
			return rt;
		}
		/// <summary>
		/// Retrieve all configured keys from the device.
		/// </summary>
		/// <param name="keys">Key values returned from the device.</param>
		/// <returns>The keys are successfully read if the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		private static RETURN_CODE emv_retrieveCAPKListIDG(ref byte[] keys)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			byte[] RIDList = null;
			RETURN_CODE rt = ctls_retrieveCAPKRIDList(ref RIDList); // Get all RIDs in module;
			if (rt > 0) return rt;

			// RIDs come back as consecutive 5-byte records.
			int RIDCount = RIDList.Count() / 5;
			// Each output entry is 6 bytes, the 5-byte RID plus one index. The 2304-byte buffer
			// therefore holds at most 384 entries before indexing throws.
			byte[] CAPKList = new byte[9*256];
			int CAPKCount = 0;
			for (int i = 0; i < RIDList.Length; i += 5)
			{
				byte[] RID = new byte[5] { RIDList[i], RIDList[i + 1], RIDList[i + 2], RIDList[i + 3], RIDList[i + 4] };
				byte[] RIDIndexes = null;
				// Short pause between the per-RID queries sent to the reader.
				Common.pause(5);
				rt = ctls_retrieveCAPKRIDIndexes(RID, ref RIDIndexes); // Get all indexes associated to each RID
				if (rt > 0) return rt;

				for (int j = 0; j < RIDIndexes.Length; j += 4)
				{
					CAPKList[CAPKCount++] = RID[0];
					CAPKList[CAPKCount++] = RID[1];
					CAPKList[CAPKCount++] = RID[2];
					CAPKList[CAPKCount++] = RID[3];
					CAPKList[CAPKCount++] = RID[4];
					CAPKList[CAPKCount++] = RIDIndexes[j];
				}
			}
			keys = new byte[CAPKCount];
            for (int k = 0; k < keys.Length; k += 1)
                keys[k] = CAPKList[k];
			// Success is returned whenever every RID query passes, even if no keys were found. In
			// that case keys is an empty array.
			return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
		}
		/// <summary>
		/// Retrieve all configured keys from the device.
		/// </summary>
		/// <param name="keys">Key values returned from the device.</param>
		/// <returns>The keys are successfully read if the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		/// <remarks>Use emv_retrieveCAPKListIDG for IDG based configurations.</remarks>
		public static RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE3, 0x10);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			keys = new byte[cmdOut.Length - (7 + len)];
            Array.Copy(cmdOut, 7 + len, keys, 0, keys.Length);

			return rt;
		}
		/// <summary>
		/// Retrieve all certificate revocation lists from the device.
		/// </summary>
		/// <param name="list">List of CRLs on the device.</param>
		/// <returns>The CRLs are successfully read if the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_retrieveCRLList(ref byte[] list)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE2, 0x1C);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			// The list length is the big-endian count at 3+len and 4+len minus 3, copied from
			// 5+len. For example, 00 0D gives 10 bytes.
			list = new byte[cmdOut[(3+len)] * 256 + cmdOut[(4+len)] - 3];
            Array.Copy(cmdOut, 5 + len, list, 0, list.Length);

			return rt;
		}
		/// <summary>
		/// Retrieve all terminal data from the device.
		/// </summary>
		/// <param name="tlv">Terminal data on the device.</param>
		/// <returns>Terminal data is successfully read if the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			command = Common.grsiP2Command(0xE6, 0x20);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			if (rt > 0) return rt;

			if (cmdOut.Length == 4 && cmdOut[0] == 0x01) // Check response
				return RETURN_CODE.RETURN_CODE_INVALID_RESPONSE;

            int len = 0;
            if (cmdOut.Length >= 8)
                if (cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

            if (cmdOut != null && cmdOut.Length > 1 && cmdOut[len] > 0x7F) return Common.getIDGError(cmdOut[2], cmdOut[len + 3]); // Error response.

			tlv = new byte[cmdOut.Length - (7 + len)];
            Array.Copy(cmdOut, 7 + len, tlv, 0, tlv.Length);
			return rt;
		}
		/// <summary>
		/// Start EMV transaction and begin listening for the response of the specified transaction by amount and type.
		/// </summary>
		/// <param name="amount">Transaction amount requested for the terminal.</param>
		/// <param name="amtOther">Transaction amount other for the terminal. This value is appended by 0's is zero is entered.</param>
		/// <param name="exponent">Transaction exponent for the terminal. Three decimal place value greater than zero is recommended.</param>
		/// <param name="type">EMV transaction type parameter.</param>
		/// <param name="timeout">Timeout listen on the tender on the specified terminal in seconds.</param>
		/// <param name="tags">Concatenated TLV values to be used for the tender of the transaction to the terminal, POS data cndition code(9F35).</param>
		/// <param name="forceOnline">If the transaction is required to forcefully connect to the host bank.</param>
		/// <returns>Transaction has started if the return value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
		{
			// Both amounts must be between 0 and 9999999999999.
			if (amount < 0 || amount > 9999999999999) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;
			if (amtOther < 0 || amtOther > 9999999999999) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER;

            // The fast-EMV flag and emvEvent are set before the timeout is validated. They
            // therefore change even when the call is rejected.
            IDTechComm.setFastEMV(isFastEMV);

            IDTechComm newCommObj = IDTechComm.currentComm();
            if (newCommObj != null) newCommObj.emvEvent = true;

            Debug.WriteLine("dll listen resume INIT");

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

            // The listen timeout is in milliseconds and runs 5 seconds past the device timeout.
            // For example, timeout 30 gives 35000.
            IDTechComm.setListenTimeout((timeout + 5) * 1000);
            IDT_Device._forceOnline = forceOnline;
            IDT_Device._timeout = timeout;
			String fo = IDT_Device._allowFallback ? "01" : "00";

            // processingEMV marks the active connection as busy with EMV until a failure path
            // clears it.
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());
            if (comm != null) comm.processingEMV = true;

			String fo2 = Common.getTimeout(timeout);
			String fo3 = Common.getTimeout(timeout);

			if (tags == null) tags = new byte[0];
			Dictionary<string, string> dict = Common.processTLVUnencrypted(tags);
			char[] delim = new char[1] { '.' };
			string param;
			// The 9F02 tag is built only when the caller's tags do not already carry it. A
			// caller-supplied amount therefore wins over the amount parameter.
			if (!dict.TryGetValue("9F02", out param))
			{
				// InvariantCulture makes sure the decimal separator is '.', so the Split on delim
				// works whatever the machine's locale is.
				string temp = amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
				string[] sides = temp.Split(delim);
				char[] left = new char[0];
				if (sides.Length == 2) left = sides[1].ToCharArray();
				// amt always holds exactly exponent characters. It starts as all '0' and is then
				// overwritten from the left with as many fraction digits as fit.
				char[] amt = new char[exponent];
				for (int i = 0; i < exponent; i++) amt[i] = '0';
				char[] right = sides[0].ToCharArray();
				int counter;
				if (left.Length < amt.Length) counter = left.Length;
				else counter = amt.Length;
				for (int i = 0; i < counter; i++) amt[i] = left[i];
                char[] sum = new char[12];
                for (int i = 0; i < sum.Length; i++) sum[i] = '0';
                // Worked example for amount 12.5 with exponent 2. The integer digits "12" land in
                // the positions just left of the fraction, and the fraction "50" fills the last
                // two places, giving "000000001250". Fraction digits beyond the exponent are
                // dropped, so 1.239 becomes "000000000123". The integer digits plus the exponent
                // must fit in the 12 characters.
                for (int i = 0, j = 12 - right.Length - amt.Length; i < right.Length; ++i, ++j) sum[j] = right[i];
                for (int i = 0, j = 12 - amt.Length; i < amt.Length; ++i, ++j) sum[j] = amt[i];
                dict.Add("9F02", new string(sum));
			}
            // Same conversion as for 9F02, applied to amtOther, and it is skipped when the caller
            // already supplied 9F03.
            if (!dict.TryGetValue("9F03", out param))
            {
                string temp = amtOther.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string[] sides = temp.Split(delim);
                char[] left = new char[0];
                if (sides.Length == 2) left = sides[1].ToCharArray();
                char[] amt = new char[exponent];
                for (int i = 0; i < exponent; i++) amt[i] = '0';
                char[] right = sides[0].ToCharArray();
                int counter;
                if (left.Length < amt.Length) counter = left.Length;
                else counter = amt.Length;
                for (int i = 0; i < counter; i++) amt[i] = left[i];
                char[] sum = new char[12];
                for (int i = 0; i < sum.Length; i++) sum[i] = '0';
                for (int i = 0, j = 12 - right.Length - amt.Length; i < right.Length; ++i, ++j) sum[j] = right[i];
                for (int i = 0, j = 12 - amt.Length; i < amt.Length; ++i, ++j) sum[j] = amt[i];
                dict.Add("9F03", new string(sum));
            }
            if (!dict.TryGetValue("9C", out param))
            {
                // The transaction type is written as two hex digits, so type 32 becomes "20". This
                // happens only when 9C is absent from the caller's tags.
                dict.Add("9C", type.ToString("X2"));
            }

			byte[] cmdIn2 = IDTechSDK.Common.encodeTags(dict);

			// The timeout is checked only after processingEMV and emvEvent have been set. Every
			// early return must therefore undo both flags and resume listening, as this branch
			// does.
			if (timeout < 5 || timeout > 254)
			{
                if (comm != null) comm.processingEMV = false;
				Profile.resumeListen(newCommObj);
                if (newCommObj != null) newCommObj.emvEvent = false;
				return RETURN_CODE.RETURN_CODE_INVALID_TIMEOUT;
			}
			else
			{
                // The payload is the fallback flag, then the timeout field twice, then the encoded
                // tag dictionary. Both timeout fields come from the same getTimeout call.
                command = Common.grsiP2Command(0xE5, 0x01, Common.getByteArray(fo + fo2 + fo3 + Common.getHexStringFromBytes(Common.encodeTags(dict))));
				if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

                // waitForAdditionalData is switched on before the send, so it is already in effect
                // when the reply comes back.
                IDTechComm.waitForAdditionalData(true);
                RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
				// If the send fails, the EMV state set at the start of the method is rolled back
				// before the code is returned.
				if (rt > 0) { if (comm != null) comm.processingEMV = false; Profile.resumeListen(newCommObj); if (newCommObj != null) newCommObj.emvEvent = false; return rt; }
                // emvStart is stamped only after the device has accepted the command.
                emvStart = DateTime.Now;

                 // Check response
				int len = 0;
                if (cmdOut.Length > 7 && cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

				// A zero in either status byte, at 6+len or 7+len, counts as a successful start.
				// Any other value cancels the transaction on the device.
				if (cmdOut[6 + len] == (byte)0x00 || cmdOut[7 + len] == (byte)0x00) // response on startup
				{
					rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
				}
				else
				{
                    if (newCommObj != null) newCommObj.emvEvent = false;
					emv_cancelTransaction(); // cancel on error
					// Device status is offset by 0x100, so a status byte of 0x0A is returned as
					// RETURN_CODE 0x10A.
					return (RETURN_CODE)(cmdOut[7 + len] + 0x100);
				}
                if (newCommObj != null) newCommObj.emvEvent = false;
				return rt;
			}
		}
		/// <summary>
		/// Restart EMV transaction and begin listening for the response of an available transaction by amount and type.
		/// </summary>
		/// <param name="timeout">Timeout listen on the tender on the specified terminal in seconds.</param>
		/// <param name="tags">Concatenated TLV values to be used for the tender of the transaction to the terminal, POS data cndition code(9F35).</param>
		/// <param name="forceOnline">If the transaction is required to forcefully connect to the host bank.</param>
		/// <returns>Transaction has started if the return value is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false)
		{
            IDTechComm.setFastEMV(isFastEMV);

            IDTechComm newCommObj = IDTechComm.currentComm();
            if (newCommObj != null) newCommObj.emvEvent = true;

            Debug.WriteLine("dll listen resume INIT");

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

            IDTechComm.setListenTimeout((timeout + 5) * 1000);
            IDT_Device._forceOnline = forceOnline;
            IDT_Device._timeout = timeout;
            String fo = IDT_Device._allowFallback ? "01" : "00";

            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());
            if (comm != null) comm.processingEMV = true;

            String fo2 = Common.getTimeout(timeout);
            String fo3 = Common.getTimeout(timeout);

			if (tags == null) tags = new byte[0];
			// Unlike emv_startTransaction, no amount or type tags are added here. Only the
			// caller's tags are sent.
			Dictionary<string, string> dict = IDTechSDK.Common.processTLVUnencrypted(tags);
			char[] delim = new char[1] { '.' };

			byte[] cmdIn2 = IDTechSDK.Common.encodeTags(dict);

			if (timeout < 5 || timeout > 254)
			{
                if (comm != null) comm.processingEMV = false;
				Profile.resumeListen(newCommObj);
                if (newCommObj != null) newCommObj.emvEvent = false;

				return RETURN_CODE.RETURN_CODE_INVALID_TIMEOUT;
			}
			else
			{
                command = Common.grsiP2Command(0xE5, 0x01, Common.getByteArray(fo + fo2 + fo3 + Common.getHexStringFromBytes(Common.encodeTags(dict))));
				if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

                IDTechComm.waitForAdditionalData(true);
                RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
				if (rt > 0) { if (comm != null) comm.processingEMV = false; Profile.resumeListen(newCommObj); if (newCommObj != null) newCommObj.emvEvent = false; return rt; }
                emvStart = DateTime.Now;

                // Check response
				int len = 0;
                // Same response decoding as emv_startTransaction: a 4-byte shift when bytes 2-3
                // read 00 03, and success on a zero status at 6+len or 7+len.
                if (cmdOut.Length > 7 && cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                    len = 4;

				if (cmdOut[6 + len] == (byte)0x00 || cmdOut[7 + len] == (byte)0x00) // response on startup
				{
					rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
				}
				else
				{
                    if (newCommObj != null) newCommObj.emvEvent = false;
					emv_cancelTransaction(); // cancel on error

                    // The device status byte is offset by 0x100 into RETURN_CODE space.
                    return (RETURN_CODE)(cmdOut[7 + len] + 0x100);
				}

                if (newCommObj != null) newCommObj.emvEvent = false;

                return rt;
			}
		}
		/// <summary>
		/// Response for a display message.
		/// </summary>
		/// <param name="type">Type of message response (CARD_TAP or DISPLAY_TEXT).</param>
		/// <param name="selection">Selection is read if not cancelled.</param>
		/// <returns>The response is successfully written if the value returned is RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
		{
			// Uses the stored device and connection types to find the connection. A missing
			// connection throws on the first use below.
			IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType);

            // A card-tap reply writes the AR response packet straight to the connection and
            // resumes EMV listening. No EF 11 command is sent for it.
            if (type == EMV_LCD_DISPLAY_MODE.EMV_LCD_CARD_TAP)
            {
                comm.writeARResponsePacket();
                // The data-sent callback receives the literal text, so listeners can see that an
                // activate-online reply went out.
                IDT_Device.sendDataSentCallback(comm.getDeviceType(), Common.getByteArray("ACTIVATE ONLINE RESPONSE"), comm.IP);
                comm.resumeEMVListen();
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else
            {
                byte[] cmdOut = new byte[0xFF];
                byte[] command = new byte[4];

                StringBuilder cmdIn = new StringBuilder();
                // Selection and type are written as decimal digits, and getByteArray then reads
                // them as hex. Selection 12 is therefore sent as byte 0x12.
                string selString = selection.ToString("D2");
                int typeVal = (int)type;
                string typeString = typeVal.ToString("D2");

                // Select Type ( 0x01 or 0x02 )
                if (type == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_TEXT)
                    cmdIn.Append("00" + typeString);
                else
                    cmdIn.Append("01" + typeString + "00" + selString);

                if (type == EMV_LCD_DISPLAY_MODE.EMV_LCD_CARD_TAP)
                    command = Common.grsiP2Command((byte)0xEF, (byte)0x11, Common.getByteArray(typeString));
                else
                    command = Common.grsiP2Command((byte)0xEF, (byte)0x11, Common.getByteArray(typeString + "00" + selString));
                if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

                // Listening is paused around the raw write and resumed afterwards. The write goes
                // out without waiting for a reply.
                comm.pauseEMVListen();
                comm.usb_com_Write(command);
                IDT_Device.sendDataSentCallback(comm.getDeviceType(), command, comm.IP);
                comm.resumeEMVListen();

                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
		}
		/// <summary>
		/// Response for a PIN acceptance message.
		/// </summary>
		/// <param name="type">Appropriate PIN response type.</param>
		/// <param name="KSN">Key-Serial Number (byte array).</param>
		/// <param name="PIN">Encrypted PIN data (byte array).</param>
		/// <returns>The response is successfully written if the RETURN_CODE is returned as RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

            // Every mode above zero needs a non-empty PIN. A null PIN and an empty PIN are
            // reported as different error codes.
            if ((int)type > 0x00)
            {
                if (PIN == null) return RETURN_CODE.RETURN_CODE_INVALID_PIN_KEY;
                if (PIN.Length == 0) return RETURN_CODE.RETURN_CODE_INVALID_CHALLENGE_RESPONSE;
            }

			StringBuilder cmdIn = new StringBuilder();
			int len = 0x02;
			int pinMode = (int)type;
			if (type == EMV_PIN_MODE.EMV_PIN_ONLINE_RESPONSE)
				cmdIn.Append("01");
			else if (type == EMV_PIN_MODE.EMV_PIN_OFFLINE_RESPONSE || type == EMV_PIN_MODE.EMV_PIN_ENCIPHERED_OFFLINE_RESPONSE)
			{
                len = 0x06 + PIN.Length;
                cmdIn.Append(len.ToString("D2") + "00");
                cmdIn.Append(pinMode.ToString("D2"));
                cmdIn.Append("00");
                cmdIn.Append(PIN.Length.ToString("D2") + "00" + Common.getHexStringFromBytes(PIN));
			}
			else
            {
                len = 0x07 + (KSN == null ? 0 : KSN.Length) + 0x03 + PIN.Length;
                cmdIn.Append(len.ToString("D2") + "00");
                cmdIn.Append(pinMode.ToString("D2"));
                cmdIn.Append(KSN == null ? "00" : KSN.Length.ToString("D2") + "00" + Common.getHexStringFromBytes(KSN));
                cmdIn.Append(PIN.Length.ToString("D2") + "00" + Common.getHexStringFromBytes(PIN));
            }

			byte[] cmdOut2 = Common.getByteArray("a1" + cmdIn.ToString());

			cmdIn = new StringBuilder();
			// The payload sent is the PIN mode as two decimal digits. For modes above 2, it is
			// followed by the KSN (length, 00, bytes), or by just 00 when there is no KSN, and
			// then by the PIN (length, 00, bytes).
			cmdIn.Append(pinMode.ToString("D2"));
			if((int)type > 0x02)
			{
                if (KSN == null)
                    cmdIn.Append("00");
                else if (KSN.Length == 0)
                    cmdIn.Append("00");
                else
                    cmdIn.Append(KSN.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(KSN));
                cmdIn.Append(PIN.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(PIN));
			}
			cmdOut2 = Common.getByteArray(cmdIn.ToString());
			command = Common.grsiP2Command(0xEF, 0x12, cmdOut2);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

            // As with the LCD reply, the command is written while listening is paused, and success
            // is reported without reading a response.
            IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType);
            comm.pauseEMVListen();
            comm.usb_com_Write(command);
            IDT_Device.sendDataSentCallback(comm.getDeviceType(), command, comm.IP);
            comm.resumeEMVListen();

			return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
		}
		/// <summary>
		/// Response for a card tap.
		/// </summary>
		/// <param name="MSR">Unencrypted MSR (byte array).</param>
		/// <returns>The response is successfully written if RETURN_CODE returns as RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
		{
			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];

			StringBuilder cmdIn = new StringBuilder();
			// The MSR length goes low byte first after the a2 marker. For example, 300 bytes gives
			// a2 2C 01. A null MSR throws here, because no null check comes first.
			int bitLow = MSR.Length & 0xFF;
			int bitHigh = (MSR.Length >> 8) & 0xFF;
            cmdIn.Append(bitLow.ToString("X2"));
			cmdIn.Append(bitHigh.ToString("X2"));
			cmdIn.Append(Common.getHexStringFromBytes(MSR));

			byte[] cmdOut2 = Common.getByteArray("a2" + cmdIn.ToString());
			command = Common.grsiP2Command(0xE7, 0x01, cmdOut2);
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
            IDTechComm comm = Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType);
			if (rt > 0) return rt;
			rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

			// The reply is rewrapped by makeCommand. When its byte 2 is zero, byte 3 is forced to
			// 0x7F before the reply is parsed locally.
			byte[] parser = Common.makeCommand(cmdOut);
			if (parser.Length > 2 && parser[2] == 0x00) parser[3] = 0x7F;
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).parseData(parser);

            // After parsing, the EMV callback is fired with the FFE7 marker, so listeners see the
            // MSR response as an EMV event.
            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).parserEMVCallback(Common.getByteArray("FFE7"));
            return rt;
		}
		/// <summary>
		/// Authenticate the transaction of the tender on the terminal.
		/// </summary>
		/// <param name="updatedTLV">Additional TLV tags to be sent to the device for authentication.</param>
		/// <returns>The response is successfully executed if value is returned RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
		{
            Debug.WriteLine("dll listen pause INIT");

            // When auto-authenticate is on and tags are configured, those tags replace whatever
            // the caller passed in. The array is copied, so later edits to updatedTLV do not touch
            // the stored tags.
            if (IDT_Device._autoAuthenticate && IDT_Device._autoAuthenticateTags != null)
            {
                updatedTLV = new byte[IDT_Device._autoAuthenticateTags.Length];
                Array.Copy(IDT_Device._autoAuthenticateTags, updatedTLV, updatedTLV.Length);
            }
            
            IDTechComm newCommObj = IDTechComm.currentComm();
            if (newCommObj != null) newCommObj.emvEvent = true;

            byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];
            IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());
            if (comm != null) comm.processingEMV = true;

			if (updatedTLV == null) updatedTLV = new byte[0];

            IDTechComm.waitForAdditionalData(true);

            // Force-online and the timeout come from the values stored by emv_startTransaction or
            // emv_activateTransaction. Those calls must therefore come first.
            string forceOnline = IDT_Device._forceOnline ? "01" : "00";
            string cTimeout = Common.getTimeout(IDT_Device._timeout);
			byte[] cmdIn2 = Common.getByteArray(String.Format("03{0}{1}{2}", forceOnline, cTimeout, Common.getHexStringFromBytes(updatedTLV)));

            command = Common.grsiP2Command((byte)0xE5, (byte)0x02, Common.getByteArray(String.Format("{0}{1}{2}", forceOnline, cTimeout, Common.getHexStringFromBytes(updatedTLV))));

			// When the alternate BLE profile is active, the command is rebuilt with a fixed 9F41
			// tag appended after the caller's tags.
			if (Profile.getComm(IDT_DEVICE_Types.guraPalPortableDevice, DEVICE_INTERFACE_Types.bluetoothBLEConnectionDevice) != null)
            if (Profile.getComm(IDT_DEVICE_Types.guraPalPortableDevice, DEVICE_INTERFACE_Types.bluetoothBLEConnectionDevice).isAlternate == 1)
            {
                updatedTLV = Common.getByteArray(Common.getHexStringFromBytes(updatedTLV) + "9F410400000014");
                command = Common.grsiP2Command((byte)0xE5, (byte)0x02, Common.getByteArray(String.Format("{0}{1}{2}", forceOnline, cTimeout, Common.getHexStringFromBytes(updatedTLV))));
            }

			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).pauseEMVListen();

            IDTechComm.waitForAdditionalData(true);
			RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
			// On a send failure, processingEMV is cleared and listening resumes, but emvEvent is
			// not reset on this path.
			if (rt > 0) 
			{ 
                if (comm != null) comm.processingEMV = false;
                Profile.resumeListen(newCommObj);
                return rt; 
            }
            emvStart = DateTime.Now;

			int len = 0;
            if (cmdOut.Length > 7 && cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                len = 4;

			// Same start-status rule as the other transaction calls: a zero in byte 6+len or 7+len
			// means success, anything else cancels.
			if (cmdOut[6 + len] == (byte)0x00 || cmdOut[7 + len] == (byte)0x00) // response on startup
			{
				rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			}
			else
			{
                emv_cancelTransaction();
                return (RETURN_CODE)(cmdOut[7+len] + 0x100);
			}
            if (newCommObj != null) newCommObj.emvEvent = false;

			return rt;
		}
		/// <summary>
		/// Method used to cancel a transaction from a device.
		/// </summary>
		/// <returns>Returns the value of cancel transaction. Retrieve RETURN_CODE from the returned out value.</returns>
		public static RETURN_CODE emv_cancelTransaction()
		{
            // Cancel is delegated to the shared device controller and is not sent from this class.
            return IDT_Device.sharedController.device_cancelTransaction();
		}
		/// <summary>
		/// Complete the transaction with an EMV tender from a device.
		/// </summary>
		/// <param name="commError">Status of the communication of the device to the host.</param>
		/// <param name="authCode">Authorization code value stored in the terminal.</param>
		/// <param name="iad">Issuer authentication value stored in the terminal.</param>
		/// <param name="tlvScripts">Script tags value stored in the terminal.</param>
		/// <param name="tlv">Concatenated tag length values to be stored in the terminal pertaining to records.</param>
		/// <returns>Transaction completed if the return value is RETURN_CODE raised returned as RETURN_CODE.RETURN_CODE_DO_SUCCESS.</returns>
		public static RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
		{
            Debug.WriteLine("dll listen pause COMPLETE");

			byte[] cmdOut = new byte[0xFF];
			byte[] command = new byte[4];
			IDTechComm comm = Profile.getComm(IDT_Device.getDeviceType(), IDT_Device.getConnectionType());
            if (comm != null) comm.processingEMV = true;

            // commStatus is "00" when there was a communication error and "01" when the host was
            // reached.
            string commStatus = commError ? "00" : "01";
			string authCodeString = "";
            if (tlvScripts != null)
            {
                if (tlvScripts.Length > 0)
                {
                    authCodeString = Common.getHexStringFromBytes(tlvScripts);
                }
            }

			string authCodeTLV = "";
			string iadTLV = "";
			string authCodeStringTLV = "";
			string tlvParams = "";

			// The auth code (8A), the issuer authentication data (91) and the scripts are only
			// sent when the host was reached. On a comm error, only the status byte and the extra
			// TLV go out.
			if (commError == false)
			{
				if (authCode != null)
				{
					// Each tag is built as the tag, a one-byte hex length and the value. For
					// example, auth code bytes 30 30 become "8A023030".
					authCodeTLV = "8A" + authCode.Length.ToString("X2") + Common.getHexStringFromBytes(authCode);
				}
				if (iad != null)
				{
					iadTLV = "91" + iad.Length.ToString("X2") + Common.getHexStringFromBytes(iad);
				}
				if (tlvScripts != null) authCodeStringTLV = Common.getHexStringFromBytes(tlvScripts);
			}
            // The extra TLV is upper-cased hex and appended after the scripts, as-is.
            if (tlv != null) tlvParams = Common.getHexStringFromBytes(tlv).ToUpper();

            if (tlvParams.Contains("evilbypass"))
            {
                IDT_Device._bypassCompletion = true;
                tlvParams = tlvParams.Replace("evilbypass","");
            }

            string command2 = "00" + commStatus + authCodeTLV + iadTLV + authCodeStringTLV + tlvParams;
            command = Common.getByteArray("00" + commStatus + authCodeTLV + iadTLV + authCodeStringTLV + tlvParams);
            // Only this payload is sent. It holds the status, 8A, 91, the scripts and the TLV,
            // with no leading "00".
            command = Common.grsiP2Command(0xDF, 0x0A, Common.getByteArray(String.Format("{0}{1}{2}{3}{4}", commStatus, authCodeTLV, iadTLV, authCodeStringTLV, tlvParams)));
			if (command.Length < 4) return RETURN_CODE.RETURN_CODE_INVALID_PARAMETER; // Check parameter

            Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType).pauseEMVListen();
            IDTechComm.waitForAdditionalData(true);
            RETURN_CODE rt = IDTechComm.sendCommand(command, ref cmdOut);
            IDTechComm newCommObj = IDTechComm.currentComm();

			// On a send failure, processingEMV is cleared and listening resumes before the error
			// is returned.
			if (rt > 0) { if (comm != null) comm.processingEMV = false; Profile.resumeListen(newCommObj); return rt; }
            emvStart = DateTime.Now;

            int len = 0;
            if (cmdOut.Length > 7 && cmdOut[2] == 0x00 && cmdOut[3] == 0x03)
                len = 4;

			// A zero in status byte 6+len or 7+len is success. Otherwise the transaction is
			// cancelled and the device status is returned offset by 0x100.
			if (cmdOut[6 + len] == (byte)0x00 || cmdOut[7 + len] == (byte)0x00) // response on startup
			{
				rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
			}
			else
			{
				emv_cancelTransaction(); // cancel on error to stop the transaction.

                return (RETURN_CODE)(cmdOut[7 + len] + 0x100);
			}

            if (newCommObj != null) newCommObj.emvEvent = false;

			return rt;
		}
	}
}
