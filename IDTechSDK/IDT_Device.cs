using System;
using System.Collections.Generic;

namespace IDTechSDK
{
    /// <summary>
    /// The current device (type, interface, protocol, address), the SDK-wide state the engines share, and the
    /// callbacks to the application. The instance methods on SharedController that dispatch to the engines of the
    /// current device type live in IDT_Device.SharedController.cs.
    /// </summary>
    public partial class IDT_Device
    {
        public static IDT_Device SharedController = new IDT_Device();
        public static IDT_Device sharedController = SharedController;

        public static string _ip = "";
        public static IDT_DEVICE_Types _deviceType = IDT_DEVICE_Types.IDT_DEVICE_UNKNOWN;
        public static DEVICE_INTERFACE_Types _connectionType;
        public static DEVICE_PROTOCOL_Types _protocolType;
        public static int _timeout, _responseTimeout = 5000, RP_SDK_TIMEOUT = 5000, _ledStatus;
        public static DateTime lastCancel;
        public static string L100_UID, RALRINOR_URL = "";
        public static Dictionary<string, bool> StandbyDictionary = new Dictionary<string, bool>();
        public static byte[] _autoAuthenticateTags;
        public static DeviceLogCallback deviceLogCallback;
        public static bool clearArrays = true, allowEncrypt, disableCallbackMonitoring, _bypassCompletion, emvEvent, cardSwiped, pinpadEvent,
            _forceOnline, _allowFallback, _autoAuthenticate, _cancelEMV, __fallbackEMV, bypassCheck, creditdebitEvent, isCheckDataKeyExist,
            isMSREncryptionEnabled, sigEvent, singleClassInstance, softwareControlICCLED, softwareControlBeeper, softwareControlMSRLED;

        /// <summary>The application's callback. Every sender below delivers here; sender names which one
        /// ("device", "firmware", "RALRINOR", "dataSent", "fileTransfer"); state is meaningful for "device".</summary>
        public delegate void Callback(string sender, IDT_DEVICE_Types type, DeviceState state, byte[] data, IDTTransactionData cardData, RETURN_CODE rt, string ip);
        public static Callback callback;
        static FirmwareUpdateCallback fwUpdateCallback;

        public static void setDeviceType(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types connection, DEVICE_PROTOCOL_Types protocol, string ip = "")
        {
            _deviceType = type;
            _connectionType = connection;
            _protocolType = protocol;
            if (!string.IsNullOrEmpty(ip)) _ip = ip;
        }
        public static IDT_DEVICE_Types getDeviceType() { return _deviceType; }
        public static DEVICE_INTERFACE_Types getConnectionType() { return _connectionType; }
        public static DEVICE_PROTOCOL_Types getProtocolType() { return _protocolType; }

        public static void sendCallback(DeviceState state, byte[] data, IDTTransactionData cardData, object unused, RETURN_CODE rt, string ip = "")
        {
            // An armed swipe (msr_startMSRSwipe's callbacks on the comm) gets its one outcome: data, timeout or decode error.
            IDTechComm c = state == DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED || state == DeviceState.IDTECH_DEVICE_NO_SWIPE_TIMEOUT
                || state == DeviceState.IDTECH_DEVICE_READY && rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS ? IDTechComm.currentComm(ip) : null;
            if (c?.msrCallback != null)
            {
                SwipeCallback swiped = c.msrCallback; TimeoutCallback timedOut = c.msrTimeoutCallback; FailureCallback failed = c.msrDecodeErrorCallback;
                c.msrCallback = null; c.msrTimeoutCallback = null; c.msrDecodeErrorCallback = null;
                if (state == DeviceState.IDTECH_DEVICE_SWIPE_COMPLETED) swiped(cardData);
                else if (state == DeviceState.IDTECH_DEVICE_NO_SWIPE_TIMEOUT) timedOut?.Invoke();
                else failed?.Invoke(rt);
            }
            callback?.Invoke("device", _deviceType, state, data, cardData, rt, string.IsNullOrEmpty(ip) ? _ip : ip);
        }
        public static void setFWUpdateCallback(FirmwareUpdateCallback cb, string ip) { fwUpdateCallback = cb; }
        public static void sendFirmwareUpdateCallback(IDT_DEVICE_Types type, byte[] data, RETURN_CODE rt, string ip)
        {
            fwUpdateCallback?.Invoke(type, data, rt, ip);
            callback?.Invoke("firmware", type, default(DeviceState), data, null, rt, ip);
        }
        public static void sendRALRINORCallback(IDT_DEVICE_Types type, byte[] data, RETURN_CODE rt, string ip)
        {
            callback?.Invoke("RALRINOR", type, default(DeviceState), data, null, rt, ip);
        }
        public static void sendFileTransferCallback(IDT_DEVICE_Types type, byte[] data, RETURN_CODE rt, string ip)
        {
            callback?.Invoke("fileTransfer", type, default(DeviceState), data, null, rt, ip);
        }
        public static void sendDataSentCallback(IDT_DEVICE_Types type, byte[] data, string ip)
        {
            callback?.Invoke("dataSent", type, default(DeviceState), data, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS, ip);
        }

        /// <summary>Sends an IDG command to the current device and returns its reply.</summary>
        public static RETURN_CODE sendIDGCommand(byte[] command, ref byte[] response, bool checkForCancel, string ip)
        {
            return IDTechComm.sendCommand(command, ref response, checkForCancel, ip);
        }

        /// <summary>Clears the transaction state after a transaction ends or is cancelled.</summary>
        public static void resetSDKStatus(string ip = "")
        {
            emvEvent = cardSwiped = pinpadEvent = sigEvent = creditdebitEvent = _cancelEMV = false;
            IDTechComm comm = IDTechComm.currentComm(ip);
            if (comm == null) return;
            comm.emvEvent = comm.processingEMV = comm.cardSwiped = comm.pinpadEvent = false;
            comm.c_cancelWaitForAdditionalData();
        }
        public static void cancelKIII() { IDTechComm.cancelWaitForAdditionalDataKIII(); }
        public static void cancelSP() { IDTechComm.cancelWaitForAdditionalData(); }

        public static bool ip_closeSocket(string ip, IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol)
        {
            return Profile.closeDevice(type, _connectionType, ip);
        }
        static int serialPort;
        public static int getSerialPort() { return serialPort; }
        /// <summary>Opens the device again on serial port `port` after a baud change. The connection is TCP (IDTechComm), which has no line speed, so `baud` is not applied.</summary>
        public static bool useSerialPort(IDT_DEVICE_Types type, DEVICE_PROTOCOL_Types protocol, int port, int baud)
        {
            serialPort = port;
            setDeviceType(type, DEVICE_INTERFACE_Types.COM_PORT, protocol);
            return Profile.getComm(type, DEVICE_INTERFACE_Types.COM_PORT) != null;
        }
        public static bool simplePing(string ip) { return IDTechComm.ping(ip); }
        public static bool setbypassCheck(bool on, string ip) { bypassCheck = on; return true; }
        public static bool setsoftwareControlBeeper(bool on, string ip = "") { softwareControlBeeper = on; return true; }
        public static bool setsoftwareControlMSRLED(bool on, string ip = "") { softwareControlMSRLED = on; return true; }
    }

    /// <summary>The SDK's cancel flag that the ICC engine passes along with its IDG commands.</summary>
    public static class SharedController
    {
        public static bool checkForCancel;
    }

    /// <summary>The Spectrum Pro device; its instance methods dispatch like IDT_Device's.</summary>
    public partial class IDT_SpectrumPro
    {
        public static IDT_SpectrumPro SharedController = new IDT_SpectrumPro();
    }
}
