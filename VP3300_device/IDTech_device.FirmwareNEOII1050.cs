/*
 * Sends the firmware image in fwFile to a NEO2-type reader and reconnects to it afterwards. The
 * device is first told the firmware type and file size. Bootloader and SRED images then get a
 * two-part header. After that, the image goes out as fixed-size packets, with a progress callback
 * after each one, and the leftover bytes go as a final short packet. Each failure reports its code
 * through IDT_Device.sendFirmwareUpdateCallback, clears the comm's firmwareUpdate and
 * infirmwareUpdate flags, and returns. On a UART or Ethernet link the device is reopened before
 * the closing success callback.
 */
using System;
using IDTechSDK;
using VP3300_device;


namespace VP3300_device
{
    partial class IDTech_device
    {
		/// <summary>
		/// currentComm may be null. Every use is guarded except the raw serial writes, which need
		/// isNEOII and so a non-null comm, and the Ethernet ping.
		/// </summary>
		void updateFirmwareNEOII1050(IDTechComm currentComm)
		{
			Boolean isNEOII = false;
			// The raw GRSI P2 path for full packets is taken only when a SERIAL or UART link uses
			// the GRSI_P2 protocol. Every other link sends packets through
			// device_sendVivoCommandP2_ext.
			if (currentComm != null && (currentComm.getDeviceConnection() == DEVICE_INTERFACE_Types.SERIAL || currentComm.getDeviceConnection() == DEVICE_INTERFACE_Types.UART))
			{
				isNEOII = (currentComm.getDeviceProtocol() == DEVICE_PROTOCOL_Types.GRSI_P2);
			}
			else
			{
				isNEOII = false;
			}

			if (currentComm != null) isSecure = currentComm.isSecure;
			IDT_Device.disableCallbackMonitoring = false;

			if (currentComm != null)
			{
				currentComm.pauseListen(false);
			}

			string sRes = IDT_Device._ip;

			IDT_DEVICE_Types dType = IDT_Device.getDeviceType();

			// Any device type other than TELPO_NEO2 returns here without a callback, so the
			// application hears nothing.
			if (dType != IDT_DEVICE_Types.IDT_DEVICE_TELPO_NEO2)
			{
				return;
			}
			DEVICE_INTERFACE_Types cType = IDT_Device.getConnectionType();
			DEVICE_PROTOCOL_Types pType = IDT_Device.getProtocolType();
			byte[] data = new byte[2];
			RETURN_CODE rt = RETURN_CODE.RETURN_CODE_NO_RESPONSE;
			byte[] correctDataRecieved = null;

			// This raises the shared command timeout for all later commands. It is not restored
			// when the update ends.
			IDTechComm.commandTimeoutValue = 15000;
			if (currentComm != null)
			{
				currentComm.infirmwareUpdate = true;
			}
			// The size goes out little-endian, low byte first. For example, 70000 (0x00011170)
			// becomes 70 11 01 00.
			int fileSize = fwFile.Length;
			byte size3 = (byte)((fileSize & 0xFF000000) >> 24);
			byte size2 = (byte)((fileSize & 0x00FF0000) >> 16);
			byte size1 = (byte)((fileSize & 0x0000FF00) >> 8);
			byte size0 = (byte)((fileSize & 0x000000FF));
			int statefulConfiguration = 0xf0;
			int dataPartition = 0x10;

			byte[] setupData = new byte[1 + 4]; // firmware type, file size
			setupData[0] = (byte)fwType;
			setupData[1] = size0;  // file size begin
			setupData[2] = size1;
			setupData[3] = size2;
			setupData[4] = size3;

			// The F0/10 setup command carries the type byte and the 4-byte size. If it fails, the
			// error code is reported before any data is sent.
			rt = device_sendVivoCommandP2_ext((byte)statefulConfiguration, (byte)dataPartition, setupData, ref correctDataRecieved, TRANSACTION_TIMEOUT_NEOII, false);
			if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
			{
				if (currentComm != null)
				{
					currentComm.firmwareUpdate = false;
				}
				if (currentComm != null)
				{
					currentComm.infirmwareUpdate = false;
				}
				IDT_Device.sendFirmwareUpdateCallback(dType, data, rt, sRes);
				IDT_Device.disableCallbackMonitoring = false;
				return;
			}
			if (currentComm != null)
			{
				currentComm.firmwareUpdate = true;
			}

			// Firmware types numbered at or above EMVCONTACT use 8192-byte packets; lower types
			// use 1024.
			int fwPackSize = 1024;
			if (fwType >= FIRMWARE_TYPE.FIRMWARE_TYPE_EMVCONTACT)
			{
				fwPackSize = 8192;
			}
			// fwPackDataSizeOffset is how many leading bytes are left out of the packet count.
			// fwPackDataOffset is added to the loop index to give the packet number.
			int fwPackDataSizeOffset = 5;
			int fwPackDataOffset = 7;
			if (fwType == FIRMWARE_TYPE.FIRMWARE_TYPE_BOOTLOADER || fwType == FIRMWARE_TYPE.FIRMWARE_TYPE_SRED)
			{
				fwPackDataSizeOffset = 15;
				fwPackDataOffset = 3;
			}
			// The buffer has 10 bytes beyond the payload. The payload starts at index 5, so the
			// last 5 bytes stay zero and go out with every full packet.
			byte[] fwPack = new byte[fwPackSize + 5 + 5];  // Size of packet + tag + offset
			// Example: a 3000-byte non-bootloader image with 1024-byte packets gives (3000-5)/1024
			// = 2 full packets and a 947-byte remainder. A bootloader image of the same size gives
			// (3000-15)/1024 = 2 full packets and 937.
			int numberOfFullPackets = (fileSize - fwPackDataSizeOffset) / fwPackSize;
			int remainder = (fileSize - fwPackDataSizeOffset) % fwPackSize;
			int fwPos = 0;
			int statefulTargetStatefulConfiguration;
			if (fwType == FIRMWARE_TYPE.FIRMWARE_TYPE_BOOTLOADER || fwType == FIRMWARE_TYPE.FIRMWARE_TYPE_SRED)
			{
				setupData = new byte[1 + 5 + 5];
				if (currentComm != null)
				{
					currentComm.firmwareUpdate = true;
				}
				setupData[0] = (byte)fwType;	// type
				setupData[1] = (byte)0x00;		// package number
				setupData[2] = (byte)0x00;		//
				setupData[4] = (byte)0x01;		//
				// The first header packet is type, package number 0, a 1 in byte 4, and the first
				// 5 image bytes, sent as command FD/0C.
				Array.Copy(fwFile, fwPos, setupData, 5, 5); // Firmware header
				rt = device_sendVivoCommandP2_ext((byte)0xfd, (byte)0x0c, setupData, ref correctDataRecieved, TRANSACTION_TIMEOUT_NEOII, false);
				if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					IDT_Device.sendFirmwareUpdateCallback(dType, data, rt, sRes);
					if (currentComm != null)
					{
						currentComm.firmwareUpdate = false;
					}
					if (currentComm != null)
					{
						currentComm.infirmwareUpdate = false;
					}
					IDT_Device.disableCallbackMonitoring = false;
					return;
				}
				// After this skip and the 5 more bytes below, fwPos reaches 15. That matches the
				// 15-byte offset the packet count was computed with.
				fwPos += 10; // Skip char type, file size and header

				Common.pause(0xff);

				// Only bytes 0 to 5 are overwritten here. Bytes 6 to 10 still hold the earlier
				// header bytes when this second FD/0C packet is sent.
				setupData[0] = (byte)0x03;      // End packet.

				Array.Copy(fwFile, fwPos, setupData, 1, 5); // Bootloader StatefulConfiguration
				rt = device_sendVivoCommandP2_ext((byte)0xfd, (byte)0x0c, setupData, ref correctDataRecieved, TRANSACTION_TIMEOUT_NEOII, false);
				if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
				{
					IDT_Device.sendFirmwareUpdateCallback(dType, data, rt, sRes);
					if (currentComm != null)
					{
						currentComm.firmwareUpdate = false;
					}
					if (currentComm != null)
					{
						currentComm.infirmwareUpdate = false;
					}
					IDT_Device.disableCallbackMonitoring = false;
					return;
				}
				fwPos += 5;
				Common.pause(0xff);
			}

			statefulTargetStatefulConfiguration = 0xf0;
			if (currentComm != null)
			{
				currentComm.infirmwareUpdate = true;
			}
			for (int i = 0; i < numberOfFullPackets; i++)
			{
				// Before a packet is sent, data holds the total packet count big-endian. Failure
				// callbacks inside this iteration report that value.
				data[0] = (byte)((numberOfFullPackets & 0xFF00) >> 8);
				data[1] = (byte)(numberOfFullPackets & 0x00FF);
				if (currentComm != null)
				{
					currentComm.firmwareUpdate = true;
				}
				fwPack[0] = (byte)fwType;	// type
				fwPack[1] = (byte)0x00;
				// The packet number is little-endian. For example, i = 0 with offset 7 gives bytes
				// 07 00; with the bootloader offset 3 it gives 03 00.
				fwPack[2] = (byte)((i + fwPackDataOffset) & 0x000000FF);			// package number
				fwPack[3] = (byte)(((i + fwPackDataOffset) & 0x0000FF00) >> 8);		//
				Array.Copy(fwFile, fwPos, fwPack, 5, fwPackSize); // Firmware packet
				// On a GRSI P2 serial link, each packet is written as a raw FD/0C frame and the
				// reply is read directly, without the command layer.
				if (isNEOII)
				{
					byte[]  sendUART = Common.grsiP2Command((byte)0xFD, (byte)0x0C, fwPack);
					if (currentComm.serial_Write(sendUART, 0) == false)
					{
						IDT_Device.sendFirmwareUpdateCallback(dType, data, RETURN_CODE.RETURN_CODE_NO_RESPONSE, sRes);
						if (currentComm != null)
						{
							currentComm.firmwareUpdate = false;
						}
						if (currentComm != null)
						{
							currentComm.infirmwareUpdate = false;
						}
						IDT_Device.disableCallbackMonitoring = false;
						return;
					}

					byte[] correctPacket = null;
					// Outcomes map as follows: a failed write reports NO_RESPONSE, an empty read
					// reports NAK, and a reply whose second byte is not zero reports
					// INVALID_PACKAGE_NUM.
					uint read = currentComm.serial_Read(ref correctPacket, 0);
					if (read == 0)
					{
						IDT_Device.sendFirmwareUpdateCallback(dType, data, RETURN_CODE.RETURN_CODE_NAK, sRes);
						if (currentComm != null)
						{
							currentComm.firmwareUpdate = false;
						}
						if (currentComm != null)
						{
							currentComm.infirmwareUpdate = false;
						}
						IDT_Device.disableCallbackMonitoring = false;
						return;
					}

					// Check if passed, or error
					if (correctPacket == null || correctPacket.Length < 2 || correctPacket[1] != 0x00)
					{
						IDT_Device.sendFirmwareUpdateCallback(dType, data, RETURN_CODE.RETURN_CODE_VP3300_INVALID_PACKAGE_NUM, sRes);
						if (currentComm != null)
						{
							currentComm.firmwareUpdate = false;
						}
						if (currentComm != null)
						{
							currentComm.infirmwareUpdate = false;
						}
						IDT_Device.disableCallbackMonitoring = false;
						return;
					}
				}
				else
				{
					// Here statefulTargetStatefulConfiguration (0xf0) is passed in the timeout
					// position of device_sendVivoCommandP2_ext.
					rt = device_sendVivoCommandP2_ext((byte)statefulConfiguration, (byte)dataPartition, fwPack, ref correctDataRecieved, statefulTargetStatefulConfiguration, false);
					if (currentComm != null)
					{
						currentComm.infirmwareUpdate = true;
					}
					// A failed packet is resent exactly once, after a 255 ms pause. A second
					// failure ends the update.
					if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
					{
						Common.pause(0xff);
						if (currentComm != null)
						{
							currentComm.infirmwareUpdate = true;
						}
						rt = device_sendVivoCommandP2_ext((byte)statefulConfiguration, (byte)dataPartition, fwPack, ref correctDataRecieved, statefulTargetStatefulConfiguration, false);
						if (currentComm != null)
						{
							currentComm.infirmwareUpdate = true;
						}
						if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
						{
							IDT_Device.sendFirmwareUpdateCallback(dType, data, rt, sRes);
							if (currentComm != null)
							{
								currentComm.firmwareUpdate = false;
							}
							if (currentComm != null)
							{
								currentComm.infirmwareUpdate = false;
							}
							IDT_Device.disableCallbackMonitoring = false;
							return;
						}

					}

					Common.pause(25);
				}
				if (statefulTargetStatefulConfiguration == 0xAAAA)
				{
					statefulTargetStatefulConfiguration = 0xf0;
				}
				fwPos += fwPackSize;

				// Progress is reported as i + 2, big-endian, with an empty ip. For example, after
				// the first packet (i = 0) the application receives 00 02.
				data[0] = (byte)((i + 2 >> 8) & 0x000000FF);			// package number
				data[1] = (byte)(i + 2 & 0x0000FF);		//
				IDT_Device.sendFirmwareUpdateCallback(dType, data, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
			}

			// Last packet
			byte[] fwPackLast = new byte[remainder + 1];
			// The final packet is the type byte followed by the remainder bytes, with no packet
			// number. With a remainder of 0 it is the type byte alone.
			fwPackLast[0] = (byte)fwType;	// type
			Array.Copy(fwFile, fwPos, fwPackLast, 1, remainder); // Firmware partial packet
			// This progress callback repeats the last count sent. If there were no full packets,
			// it carries the packet count set earlier instead.
			IDT_Device.sendFirmwareUpdateCallback(dType, data, RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
			if (isNEOII == false)
			{
				Common.pause(25);
			}
			if (currentComm != null)
			{
				currentComm.infirmwareUpdate = true;
			}
			rt = device_sendVivoCommandP2_ext((byte)statefulConfiguration, (byte)dataPartition, fwPackLast, ref correctDataRecieved, TRANSACTION_TIMEOUT_NEOII, false);
			if (currentComm != null)
			{
				currentComm.infirmwareUpdate = true;
			}
			// Besides success, a VHQ_RESPONSE_DEVICE_RESET reply to the last packet is also
			// accepted as completion.
			if (!(rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS || rt == RETURN_CODE.VHQ_RESPONSE_DEVICE_RESET))
			{
				IDT_Device.sendFirmwareUpdateCallback(dType, data, rt, sRes);
				if (currentComm != null)
				{
					currentComm.firmwareUpdate = false;
				}
				if (currentComm != null)
				{
					currentComm.infirmwareUpdate = false;
				}
				IDT_Device.disableCallbackMonitoring = false;
				return;
			}

			// On UART every device is closed and discovery runs again, with 2-second pauses. The
			// saved type, interface and protocol are then reapplied.
			if (IDT_Device._connectionType == DEVICE_INTERFACE_Types.UART)
			{
				Common.pause(2000);
				Profile.closeAllDevices();
				Profile.discoverDevice();
				Common.pause(2000);
				IDT_Device.setDeviceType(dType, cType, pType, "");
			}
			// On Ethernet this waits while the device still answers ping, up to 20 × 500 ms = 10
			// s. It then closes and reopens the socket at the saved address and fetches the new
			// comm.
			if (IDT_Device._connectionType == DEVICE_INTERFACE_Types.ETHERNET)
			{
				int i = 0;
				while (i < 20 && (IDT_Device.simplePing(currentComm.IP)))
				{
					Common.pause(500);
					i++;
				}

				IDT_Device.ip_closeSocket(sRes, IDT_DEVICE_Types.IDT_DEVICE_UNKNOWN, DEVICE_PROTOCOL_Types.GRSI);
				IDT_Device.SharedController.ip_connectToSocket(sRes, isSecure, 0, IDT_DEVICE_Types.IDT_DEVICE_UNKNOWN, DEVICE_PROTOCOL_Types.GRSI);
				IDT_Device.setDeviceType(dType, cType, pType, sRes);
				currentComm = Profile.getComm(dType, cType, sRes);
			}
			// The closing success callback, like the progress callbacks, is sent with an empty ip.
			IDT_Device.sendFirmwareUpdateCallback(dType, data, IDTechSDK.RETURN_CODE.RETURN_CODE_DO_SUCCESS, "");
			if (currentComm != null)
			{
				currentComm.firmwareUpdate = false;
			}
			if (currentComm != null)
			{
				currentComm.infirmwareUpdate = false;
			}
			IDT_Device.disableCallbackMonitoring = false;
		}
	}
}
