using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace IDTechSDK
{
    /// <summary>
    /// The connection to one reader (one device type and address). Instances come from Profile.getComm / currentComm.
    ///
    /// Transport (TCP to IDT_Device._ip on IDTechComm.readerPort): every message, in both directions, is
    /// 1 kind byte ('C' command from the SDK, 'R' reply to it, 'E' unsolicited event from the reader),
    /// a 4-byte big-endian payload length, then the payload (the command or reply bytes exactly as the engines see them).
    /// A reply is read until its whole payload has arrived; an 'E' message goes to the listener.
    /// </summary>
    public class IDTechComm
    {
        /// <summary>TCP port of the reader (setting; the run sets it to its reader's port).</summary>
        public static int readerPort = 10001;

        /// <summary>Milliseconds a command waits for its reply when the caller gives no timeout (0).</summary>
        public static int commandTimeoutValue = 5000;
        public static bool calcNextITP, calcNextNGA, inRALRINOR, emvTerminate;
        public static byte[] _lastResponse = new byte[0];
        // Picked values (no file shows them): the delays, CTRLID_LINKERROR (NAK), ESCAPE (ASCII ESC), the CMD_* timeouts;
        // ACK is ASCII ACK, which No_lcd reads as 6.
        public const int SDK_DELAY = 100;
        public const int BUFFER_DLEAY = 50;
        public const int RETURN_CODE_TIMEOUT = (int)RETURN_CODE.RETURN_CODE_TIMEOUT;
        public const byte CTRLID_LINKERROR = 0x15;
        public static bool LOGGING_ENABLED;
        public const byte ACK = 0x06;
        public const byte ESCAPE = 0x1B;
        public const int CMD_FW_commandTimeout = 60000, CMD_MAC_commandTimeout = 10000, CMD_EMV_commandTimeout = 60000;

        /// <summary>Where the listener hands unsolicited reader data (swipes, EMV/CTLS results, notifications): to
        /// VP3300_parse.IDTech_parse.processReceivedData, which reads it obfuscated (XOR 0x55) and treats it as the result of
        /// an EMV transaction while IDT_Device.emvEvent is set, as it is while this comm's transaction is open (processingEMV).</summary>
        public static Action<IDT_DEVICE_Types, byte[], IDTechComm> dataHandler = (t, d, c) =>
        {
            if (t != IDT_Device._deviceType) return; // a connection the engines opened to probe another device type
            if (c != null && (c.processingEMV || c.emvEvent)) IDT_Device.emvEvent = true;
            if (c != null && c.msrCallback != null) IDT_Device.cardSwiped = true;   // a swipe is armed (msr_startMSRSwipe)
            for (int i = 0; d != null && i < d.Length; i++) d[i] ^= 0x55;
            VP3300_parse.IDTech_parse.processReceivedData(t, d);
        };

        IDT_DEVICE_Types deviceType;
        DEVICE_INTERFACE_Types connection;
        DEVICE_PROTOCOL_Types protocol;
        public string IP;
        TcpClient client;
        NetworkStream stream;
        readonly object writeLock = new object(), commandLock = new object();
        readonly BlockingCollection<byte[]> replies = new BlockingCollection<byte[]>();
        readonly BlockingCollection<byte[]> events = new BlockingCollection<byte[]>();
        readonly ManualResetEventSlim listening = new ManualResetEventSlim(true);
        bool emvListenPaused, closed;
        bool waitingForData;
        DateTime listenDeadline = DateTime.MaxValue;
        int listenTimeout;
        readonly Dictionary<string, buttonCallback> buttons = new Dictionary<string, buttonCallback>();

        public bool firmwareUpdate, infirmwareUpdate, emvEvent, processingEMV, ralrinorUpdate, fileTransfer, cardSwiped, captureMSR,
            hasNotifications, isPAE, pinpadEvent, timeoutValid, useSecureMag, enablePassthrough, getEvent, autoPoll, burstMode;
        public readonly bool isSecure, isSMKB;
        public int fwResponseCode;
        public int isAlternate;
        public object _lastMSRSetting;
        public SwipeCallback msrCallback, pinInputCallback;
        public FailureCallback msrDecodeErrorCallback, pinFailureCallback;
        public TimeoutCallback msrTimeoutCallback, pinTimeoutCallback;
        public CancelPromptCallback pinCancelPromptCallback;
        public UsbDevice usbDevice;
        public readonly Parser parse = new Parser();

        /// <summary>Opens the connection to ip:readerPort and starts the listener; null when the reader cannot be reached.</summary>
        internal static IDTechComm open(IDT_DEVICE_Types type, DEVICE_INTERFACE_Types iface, DEVICE_PROTOCOL_Types prot, string ip)
        {
            var c = new IDTechComm { deviceType = type, connection = iface, protocol = prot, IP = ip };
            try
            {
                c.client = new TcpClient();
                if (!c.client.ConnectAsync(ip, readerPort).Wait(commandTimeoutValue)) { c.client.Close(); return null; }
                c.stream = c.client.GetStream();
            }
            catch (Exception) { c.client.Close(); return null; }
            new Thread(c.read) { IsBackground = true, Name = "IDTechComm read " + ip }.Start();
            new Thread(c.listen) { IsBackground = true, Name = "IDTechComm listen " + ip }.Start();
            return c;
        }

        internal void close()
        {
            closed = true;
            client?.Close();
        }

        // Reads messages off the connection: replies go to the waiting command, events to the listener.
        void read()
        {
            try
            {
                while (!closed)
                {
                    int kind = stream.ReadByte();
                    if (kind < 0) break;
                    byte[] len = readExactly(4);
                    byte[] payload = readExactly((len[0] << 24) | (len[1] << 16) | (len[2] << 8) | len[3]);
                    if (kind == 'R') { _lastResponse = payload; replies.Add(payload); }
                    else events.Add(payload);
                }
            }
            catch (Exception) { }
            closed = true;
        }

        // The listener: hands unsolicited data to dataHandler (held while paused) and fires the listen timeout.
        void listen()
        {
            while (!closed)
            {
                if (!events.TryTake(out byte[] data, 100))
                {
                    if (listening.IsSet && waitingForData && DateTime.Now >= listenDeadline)
                    {
                        c_waitForAdditionalData(false);
                        msrTimeoutCallback?.Invoke();
                        pinTimeoutCallback?.Invoke();
                    }
                    continue;
                }
                listening.Wait();
                c_waitForAdditionalData(false);
                try { dataHandler?.Invoke(deviceType, data, this); }
                catch (Exception) { }
            }
        }

        byte[] readExactly(int n)
        {
            byte[] b = new byte[n];
            for (int got = 0; got < n; )
            {
                int r = stream.Read(b, got, n - got);
                if (r <= 0) throw new IOException("reader closed the connection");
                got += r;
            }
            return b;
        }

        void write(byte[] payload)
        {
            byte[] msg = new byte[5 + payload.Length];
            msg[0] = (byte)'C';
            msg[1] = (byte)(payload.Length >> 24); msg[2] = (byte)(payload.Length >> 16);
            msg[3] = (byte)(payload.Length >> 8); msg[4] = (byte)payload.Length;
            Array.Copy(payload, 0, msg, 5, payload.Length);
            lock (writeLock) stream.Write(msg, 0, msg.Length);
        }

        /// <summary>Writes the command and waits up to timeout ms (0: commandTimeoutValue) for the reply,
        /// which replaces resp with an array of exactly the reply's length.</summary>
        public RETURN_CODE executeCommand(byte[] command, ref byte[] response, bool flag, int timeout = 0)
        {
            if (closed) return RETURN_CODE.RETURN_CODE_UNABLE_ESTABLISH_CONN;
            lock (commandLock)
            {
                while (replies.TryTake(out _)) { }
                try { write(command); }
                catch (Exception) { closed = true; return RETURN_CODE.RETURN_CODE_UNABLE_ESTABLISH_CONN; }
                if (!replies.TryTake(out byte[] reply, timeout > 0 ? timeout : commandTimeoutValue))
                    return RETURN_CODE.RETURN_CODE_TIMEOUT;
                response = reply;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        public RETURN_CODE insertCommand(byte[] command, ref byte[] response, bool flag)
        {
            return executeCommand(command, ref response, flag);
        }

        public static RETURN_CODE sendCommand(byte[] command, ref byte[] response, bool flag = false, int timeout = 0, string ip = "")
        {
            IDTechComm comm = currentComm(ip);
            if (comm == null) return RETURN_CODE.RETURN_CODE_UNABLE_ESTABLISH_CONN;
            return comm.executeCommand(command, ref response, flag, timeout);
        }

        public static RETURN_CODE sendCommand(byte[] command, ref byte[] response, bool flag, string ip)
        {
            return sendCommand(command, ref response, flag, 0, ip);
        }

        public static RETURN_CODE sendCommandKIII(byte[] command, ref byte[] response, bool flag, int timeout)
        {
            IDTechComm comm = Profile.KioskIIIComm;
            if (comm == null) return RETURN_CODE.RETURN_CODE_UNABLE_ESTABLISH_CONN;
            return comm.executeCommand(command, ref response, flag, timeout);
        }

        /// <summary>Reads the next reply part that the reader sends after a command's first reply.</summary>
        public static void readAdditionalData(ref byte[] data, int timeout)
        {
            IDTechComm comm = currentComm();
            if (comm != null && comm.replies.TryTake(out byte[] more, timeout))
                data = more;
        }

        /// <summary>The comm of the current device at ip (empty or null: IDT_Device._ip).</summary>
        public static IDTechComm currentComm(string ip = "")
        {
            return Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, ip);
        }

        // Writes without waiting for a reply (answers to reader prompts during EMV).
        public uint usb_com_Write(byte[] data)
        {
            try { write(data); return (uint)data.Length; }
            catch (Exception) { return 0; }
        }
        public void usb_Write(byte[] data) { usb_com_Write(data); }
        public bool injectEMVCommand(byte[] data) { return usb_com_Write(data) == data.Length; }
        public bool serial_Write(byte[] data, int length)
        {
            byte[] d = new byte[length];
            Array.Copy(data, d, length);
            return usb_com_Write(d) == length;
        }
        public uint serial_Read(ref byte[] data, int timeout)
        {
            if (!replies.TryTake(out byte[] r, timeout)) return 0;
            data = r;
            return (uint)r.Length;
        }
        public uint usb_GetResponseIDGParse(ref byte[] data, uint timeout) { return serial_Read(ref data, (int)timeout); }

        /// <summary>Hands reader data to the listener's handler as if it had arrived unsolicited.</summary>
        public void parseData(byte[] data) { dataHandler?.Invoke(deviceType, data, this); }
        public bool parserEMVCallback(byte[] data)
        {
            if (dataHandler == null) return false;
            dataHandler(deviceType, data, this);
            return true;
        }
        public void writeARResponsePacket() { } // the packet's bytes appear nowhere in the code

        // Listener control
        public void pauseListen(bool flag = false) { listening.Reset(); }
        public void resumeListen() { listening.Set(); }
        public bool pauseEMVListen() { bool was = !emvListenPaused; emvListenPaused = true; return was; }
        public void resumeEMVListen() { emvListenPaused = false; }
        public bool isListeningForEMV() { return emvEvent && !emvListenPaused; }
        public void _setListenTimeout(int ms) { listenTimeout = ms; }
        public void c_waitForAdditionalData(bool wait)
        {
            waitingForData = wait;
            listenDeadline = wait && listenTimeout > 0 ? DateTime.Now.AddMilliseconds(listenTimeout) : DateTime.MaxValue;
        }
        public void c_cancelWaitForAdditionalData() { c_waitForAdditionalData(false); }
        public void c_possibleResponse() { while (replies.TryTake(out _)) { } }
        public void startPINTimeout(int ms) { _setListenTimeout(ms); c_waitForAdditionalData(true); }

        public static void setListenTimeout(int ms, string ip = "") { currentComm(ip)?._setListenTimeout(ms); }
        public static void waitForAdditionalData(bool wait, string ip = "") { currentComm(ip)?.c_waitForAdditionalData(wait); }
        public static void cancelWaitForAdditionalData(string ip = "") { currentComm(ip)?.c_cancelWaitForAdditionalData(); }
        public static void cancelWaitForAdditionalDataKIII() { Profile.KioskIIIComm?.c_cancelWaitForAdditionalData(); }
        public static void possibleResponse(string ip = "") { currentComm(ip)?.c_possibleResponse(); }
        static bool fastEMV, setEMV;
        public static void setFastEMV(bool on, string ip = "") { fastEMV = on; }
        public static void setSetEMV(bool on) { setEMV = on; }
        public static void noResponse() { possibleResponse(); }
        public static void transactionCancel()
        {
            IDTechComm comm = currentComm();
            if (comm == null) return;
            comm.emvEvent = comm.processingEMV = false;
            comm.c_cancelWaitForAdditionalData();
        }
        public static void checkForConnect() { currentComm(); }
        public static void checkForDisconect()
        {
            IDTechComm comm = currentComm();
            if (comm != null && comm.closed) Profile.closeDevice(comm.deviceType, comm.connection, comm.IP);
        }
        public static void forceResetUSBBus() { Profile.closeAllDevices(); }
        public static void forceResetUSBBusKIII() { Profile.KioskIIIComm?.close(); Profile.KioskIIIComm = null; }

        public static bool ping(string ip) { return ping(ip, false, 1000); }
        public static bool ping(string ip, bool flag, int timeout)
        {
            try { return new Ping().Send(ip, timeout).Status == IPStatus.Success; }
            catch (Exception) { return false; }
        }

        public IDT_DEVICE_Types getDeviceType() { return deviceType; }
        public DEVICE_INTERFACE_Types getDeviceConnection() { return connection; }
        public DEVICE_PROTOCOL_Types getDeviceProtocol() { return protocol; }
        public string getIP() { return IP; }
        /// <summary>Switches the reader to (true) or from (false) its alternate interface.</summary>
        public RETURN_CODE changeInterface(bool alternate) { isAlternate = alternate ? 1 : 0; return RETURN_CODE.RETURN_CODE_DO_SUCCESS; }

        public void addButtonToDict(string name, buttonCallback cb) { lock (buttons) buttons[name] = cb; }
        public void removeButtonFromDict(string name) { lock (buttons) buttons.Remove(name); }
        public void removeTenKeyFromDict(string name) { } // no ten-key callback is ever registered

        /// <summary>The receiver of comm.parse.processReceivedData: hands data to the listener's handler.</summary>
        public class Parser
        {
            public void processReceivedData(IDT_DEVICE_Types type, byte[] data, IDTechComm comm) { dataHandler?.Invoke(type, data, comm); }
        }

        /// <summary>A USB-HID device file; none on a TCP connection (usbDevice stays null).</summary>
        public class UsbDevice
        {
            public Stream _fileStream;
            public bool ReadUSB(ref byte[] data, int timeout)
            {
                _fileStream.ReadTimeout = timeout;
                try { return _fileStream.Read(data, 0, data.Length) > 0; }
                catch (IOException) { return false; }
            }
        }
    }
}
