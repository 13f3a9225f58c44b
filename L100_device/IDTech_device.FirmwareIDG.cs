using System;
using System.Text;
using System.Net.Mail;
using System.Net.Sockets;
using RALRINORWeb;

using IDTechSDK;
namespace L100_device
{
    partial class IDTech_device
    {
        public static RETURN_CODE device_setUID(String UID, int keyType, ref SpectrumInfo info, int sessionTimeout)
        {
            if (UID.Length != 18 )
            {
                return RETURN_CODE.RETURN_CODE_ERROR_PARAMETER;
            }
            if (keyType < 4 || keyType > 7)
            {
                return RETURN_CODE.RETURN_CODE_ERROR_KEY_TYPE;
            }
            Byte[] data = new Byte[512];
            Byte[] commandBytes = new Byte[9];
            Byte[] dataBytes = new Byte[] { 0x00, (Byte)(sessionTimeout & 0x00ff), (Byte)((sessionTimeout >> 8) & 0x00ff) };
            commandBytes = Common.getByteArray("5512" + UID + Common.getHexStringFromBytes(dataBytes));
            if (commandBytes.Length < 13)
            {
                return RETURN_CODE.RETURN_CODE_ERROR_PARAMETER;
            }
            RETURN_CODE returnCode = IDTechComm.sendCommand(commandBytes, ref data);
            if (returnCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return returnCode;
            }
            if (data[0] != 0x00 || data.Length < 12)
            {
                 if (data.Length == 1 || data.Length == 3)
                 {
                     if (data[0] == 0x24 && data.Length == 3)
                     {
                         return (RETURN_CODE)((data[1] << 8) + data[2]);
                     }
                 }
				return RETURN_CODE.RETURN_CODE_ERROR_RESPONSE;
            }
            IDT_Device.processSpectrumGUID(data, ref info);
            IDT_Device.L100_UID=UID;
            return returnCode;
        }
        private static bool recordCopyFits(byte[] source, int sourceIndex, byte[] destination, int destinationIndex, int length)
        {
            return source != null && destination != null && sourceIndex >= 0 && destinationIndex >= 0 && length >= 0
                && sourceIndex + length <= source.Length && destinationIndex + length <= destination.Length;
        }
        private static void firmwareFileError(IDTechComm idtechComm, string ip)
        {
            if (idtechComm != null)
            {
                idtechComm.firmwareUpdate = false;
            }
            IDT_Device.sendFirmwareUpdateCallback(IDT_Device._deviceType, null, RETURN_CODE.RETURN_CODE_ERROR_PARAMETER, ip);
        }
        private static void updateFirmwareIDG()
        {
            IDTechComm idtechComm = IDTechComm.currentComm();
            string ip = IDT_Device._ip;
            int count = 0;
            string text = System.Text.Encoding.UTF8.GetString(IDTech_device.firmwareFile);
            string[] array = text.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            string[] array2 = array;
            for (int i = 0; i < array2.Length; i++)
            {
                if (array2[i].StartsWith("S3"))
                {
                    count++;
                }
            }
            bool flag = false;
            int num = 0;
            if (count == 0)
            {
                array2 = array;
                for (int i = 0; i < array2.Length; i++)
                {
                    if (array2[i].StartsWith("S2"))
                    {
                        count++;
                    }
                }
                if (count > 400)
                {
                    flag = true;
                    num = 6;
                }
            }
            if (count == 0)
            {
                if (idtechComm != null)
                {
                    idtechComm.firmwareUpdate = false;
                }
                IDT_Device.sendFirmwareUpdateCallback(IDT_Device._deviceType, null, RETURN_CODE.RETURN_CODE_ERROR_PARAMETER, ip);
                return;
            }
            byte[][] array3 = new byte[count][];
            byte[] array4 = null;
            byte[] array5 = null;
            byte[] array6 = null;
            byte[] sendBuffer = null;
            count = 0;
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].StartsWith("S3") || array[i].StartsWith("S2"))
                {
                    byte[] byteArray = Common.getByteArray(array[i].Substring(2));
                    if (count >= array3.Length || byteArray == null || byteArray.Length < 2)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    int num2 = (int)byteArray[0] * 256 + (int)byteArray[1];
                    array3[count] = new byte[num2 + 2 + 3];
                    if (flag)
                    {
                        int num3 = 0;
                        int num4 = 0;
                        while (num3 < array3[count].Length && num4 < byteArray.Length)
                        {
                            if (num4 % 36 != 0)
                            {
                                array3[count][num3++] = byteArray[num4];
                            }
                            num4++;
                        }
                        if (num3 < array3[count].Length)
                        {
                            firmwareFileError(idtechComm, ip);
                            return;
                        }
                    }
                    else
                    {
                        if (!recordCopyFits(byteArray, 0, array3[count], 0, array3[count].Length))
                        {
                            firmwareFileError(idtechComm, ip);
                            return;
                        }
                        Array.Copy(byteArray, array3[count], array3[count].Length);
                    }
                    count++;
                }
                else if (array[i].StartsWith("S703") || array[i].StartsWith("S7"))
                {
                    if (array[i].Length < 4)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    byte[] byteArray2 = Common.getByteArray(array[i].Substring(4));
                    if (byteArray2 == null || byteArray2.Length < 2)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    array4 = new byte[(int)byteArray2[0] * 256 + (int)byteArray2[1] + 8];
                    if (flag)
                    {
                        int num5 = 0;
                        int num6 = 0;
                        while (num5 < array4.Length && num6 < byteArray2.Length)
                        {
                            if (num6 % 36 != 0)
                            {
                                array4[num5++] = byteArray2[num6];
                            }
                            num6++;
                        }
                        if (num5 < array4.Length)
                        {
                            firmwareFileError(idtechComm, ip);
                            return;
                        }
                    }
                    else
                    {
                        if (!recordCopyFits(byteArray2, 0, array4, 0, array4.Length))
                        {
                            firmwareFileError(idtechComm, ip);
                            return;
                        }
                        Array.Copy(byteArray2, array4, array4.Length);
                    }
                }
                else if (array[i].StartsWith("S8404") || array[i].StartsWith("S8"))
                {
                    if (array[i].Length < 5)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    byte[] byteArray3 = Common.getByteArray(array[i].Substring(5));
                    if (byteArray3 == null || byteArray3.Length < 2)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    array5 = new byte[(int)byteArray3[0] * 256 + (int)byteArray3[1] + 8];
                    if (!recordCopyFits(byteArray3, 3 - num, array5, 6, array5.Length - 6))
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    Array.Copy(byteArray3, 3 - num, array5, 6, array5.Length - 6);
                }
                else if (array[i].StartsWith("S8230") || array[i].StartsWith("S9"))
                {
                    if (array[i].Length < 4)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    byte[] byteArray4 = Common.getByteArray(array[i].Substring(4));
                    if (byteArray4 == null || byteArray4.Length < 2)
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    array6 = new byte[(int)byteArray4[0] * 256 + (int)byteArray4[1] + 8];
                    if (!recordCopyFits(byteArray4, 3 - num, array6, 6, array6.Length - 6))
                    {
                        firmwareFileError(idtechComm, ip);
                        return;
                    }
                    Array.Copy(byteArray4, 3 - num, array6, 6, array6.Length - 6);
                }
            }
            int num7 = array3.Length;
            byte[] array7 = new byte[6];
            array7[0] = (byte)(num7 - 1 >> 8 & 255);
            array7[1] = (byte)(num7 - 1 & 255);
            sendBuffer = array7;
            RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_RETRY;
            IDT_DEVICE_Types deviceType = IDT_Device._deviceType;
            DEVICE_INTERFACE_Types connectionType = IDT_Device._connectionType;
            byte[] array8 = null;
            if (array3.Length > 1)
            {
                if (idtechComm != null)
                {
                    idtechComm.firmwareUpdate = true;
                }
                IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, RETURN_CODE.RETURN_CODE_DO_STATUS, ip);
                IDT_DEVICE_Types deviceType2 = IDT_Device.getDeviceType();
                DEVICE_INTERFACE_Types connectionType2 = IDT_Device.getConnectionType();
                DEVICE_PROTOCOL_Types deviceProtocol = IDT_Device.getProtocolType();
                rETURN_CODE = device_sendVivoCommandP2(80, 1, null, ref array8);
                Common.pause(5000);
                if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    rETURN_CODE = device_sendVivoCommandP2_ext(91, 0, null, ref array8, 30000, false);
                    if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS && rETURN_CODE != RETURN_CODE.RETURN_CODE_ERROR_RESPONSE && rETURN_CODE != RETURN_CODE.RETURN_CODE_ERROR_RESPONSE)
                    {
                        if (idtechComm != null)
                        {
                            idtechComm.firmwareUpdate = false;
                        }
                        IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, rETURN_CODE, ip);
                        return;
                    }
                    Profile.closeAllDevices();
                    Common.pause(5000);
                    Profile.discoverDevice();
                    IDT_Device.setDeviceType(deviceType2, connectionType2, deviceProtocol);
                    Common.pause(2000);
                }
                Common.pause(1000);
                rETURN_CODE = device_sendVivoCommandP2(38, 2, null, ref array8);
                if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (idtechComm != null)
                    {
                        idtechComm.firmwareUpdate = false;
                    }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, rETURN_CODE, ip);
                    return;
                }
                Common.pause(5000);
                rETURN_CODE = device_sendDataCommand_ext(Common.getHexStringFromBytes(array5), true, ref array8, 15000, false);
                if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (idtechComm != null)
                    {
                        idtechComm.firmwareUpdate = false;
                    }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, rETURN_CODE, ip);
                    return;
                }
                Common.pause(1100);
                rETURN_CODE = device_sendDataCommand(Common.getHexStringFromBytes(array4), true, ref array8);
                if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (idtechComm != null)
                    {
                        idtechComm.firmwareUpdate = false;
                    }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, rETURN_CODE, ip);
                    return;
                }
                Common.pause(1100);
                for (int i = 0; i < array3.Length; i++)
                {
                    sendBuffer[2] = (byte)((i >> 8) & 255);
                    sendBuffer[3] = (byte)(i & 255);
                    sendBuffer[4] = (byte)((array3.Length - 1 >> 8) & 255);
                    sendBuffer[5] = (byte)(array3.Length - 1 & 255);
                    
                    rETURN_CODE = device_sendDataCommand_ext(Common.getHexStringFromBytes(array3[i]), true, ref array8, CommonCore._FIRMWARE_RESEND_TIMEOUT, false);
                    if (rETURN_CODE == RETURN_CODE.RETURN_CODE_ERROR_RESPONSE)
                    {
                        // resend packet
                        Common.pause(CommonCore._FIRMWARE_RESEND_DELAY);
                        rETURN_CODE = device_sendDataCommand_ext(Common.getHexStringFromBytes(array3[i]), true, ref array8, CommonCore._FIRMWARE_RESEND_TIMEOUT, false);
                    }
                    
                    if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        Common.pause(CommonCore._FIRMWARE_RESEND_DELAY);
                        rETURN_CODE = device_sendDataCommand_ext(Common.getHexStringFromBytes(array3[i]), true, ref array8, CommonCore._FIRMWARE_RESEND_TIMEOUT, false);

                        if (rETURN_CODE == RETURN_CODE.RETURN_CODE_ERROR_RESPONSE)
                        {
                            // resend packet
                            Common.pause(CommonCore._FIRMWARE_RESEND_DELAY);
                            rETURN_CODE = device_sendDataCommand_ext(Common.getHexStringFromBytes(array3[i]), true, ref array8, CommonCore._FIRMWARE_RESEND_TIMEOUT, false);
                        }
                        if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            if (idtechComm != null)
                            {
                                idtechComm.firmwareUpdate = false;
                            }
                            IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, rETURN_CODE, ip);
                            Profile.closeAllDevices();
                            Common.pause(5000);
                            Profile.discoverDevice();
                            Common.pause(2000);
                            IDT_Device.setDeviceType(deviceType2, connectionType2, deviceProtocol);
                            return;
                        }
                    }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, RETURN_CODE.RETURN_CODE_DO_STATUS, ip);
                    Common.pause(0);
                }
                IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, RETURN_CODE.RETURN_CODE_DO_STATUS, ip);
                rETURN_CODE = device_sendDataCommand_ext(Common.getHexStringFromBytes(array6), true, ref array8, 15000, false);
                if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (idtechComm != null)
                    {
                        idtechComm.firmwareUpdate = false;
                    }
                    IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, rETURN_CODE, ip);
                    Profile.closeAllDevices();
                    Common.pause(5000);
                    Profile.discoverDevice();
                    Common.pause(2000);
                    IDT_Device.setDeviceType(deviceType2, connectionType2, deviceProtocol);
                    return;
                }
                Common.pause(5000);
                RETURN_CODE rETURN_CODE2 = device_sendVivoCommandP2(38, 3, null, ref array8);
                Common.pause(5000);
                IDT_Device.setDeviceType(deviceType, connectionType, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDT);
                if (idtechComm != null)
                {
                    idtechComm.firmwareUpdate = false;
                }
                IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, RETURN_CODE.RETURN_CODE_DO_STATUS, ip);
                return;
            }
            if (idtechComm != null)
            {
                idtechComm.firmwareUpdate = false;
            }
            IDT_Device.sendFirmwareUpdateCallback(deviceType, sendBuffer, rETURN_CODE, ip);
        }
    }
}
