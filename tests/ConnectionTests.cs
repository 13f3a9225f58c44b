/*
 * Shares one reader among every test class in the "Reader" collection and checks the transport
 * layer. The tests cover reading a serial, sizing reply buffers, timeouts, unreachable addresses
 * and delivery of unsolicited data. ReaderFixture points the static IDTechComm.readerPort at the
 * reader's port and selects a TCP device on the loopback host. Each test class constructor calls
 * Use again because other tests change these static settings. xUnit runs the classes of one
 * collection one after another, so they never touch this state at the same time.
 */
using System;
using System.Threading;
using IDTechSDK.Stubs;
using Xunit;

namespace IDTechSDK.Tests
{
    /// <summary>The stand-in reader that the reader tests share; they set the device to it before each run.</summary>
    public class ReaderFixture : IDisposable
    {
        /// <summary>
        /// The serial gets a random six-digit suffix, so tests always read it from
        /// Reader.SerialNumber and never hard-code it.
        /// </summary>
        public readonly ReaderStandIn Reader = new ReaderStandIn("VP33" + new Random().Next(100000, 999999), "VP3300 FW v1.01.090", "VP3300");
        public ReaderFixture() { Use(); }
        public void Use()
        {
            IDTechComm.readerPort = Reader.Port;
            IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_INTERFACE_Types.TCP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, "127.0.0.1");
        }
        /// <summary>
        /// Dispose closes every open device connection before it disposes the reader behind them.
        /// </summary>
        public void Dispose() { Profile.closeAllDevices(); Reader.Dispose(); }
    }

    /// <summary>
    /// The collection gives each [Collection("Reader")] class the same ReaderFixture instance.
    /// xUnit creates it once and disposes it after the last of those classes has run.
    /// </summary>
    [CollectionDefinition("Reader")]
    public class ReaderCollection : ICollectionFixture<ReaderFixture> { }

    [Collection("Reader")]
    public class ConnectionTests
    {
        readonly ReaderFixture fx;
        public ConnectionTests(ReaderFixture fx) { this.fx = fx; fx.Use(); }

        [Fact]
        public void SerialNumberIsReadFromTheReader()
        {
            string serial = "";
            // An empty address uses the current connection. A loopback address with no reader
            // behind it makes the same call return a communication error instead.
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, VP3300_config.IDTech_config.config_getSerialNumber(ref serial, ""));
            Assert.Equal(fx.Reader.SerialNumber, serial);
            Assert.Equal(RETURN_CODE.DEVICE_COMM_ERR, VP3300_config.IDTech_config.config_getSerialNumber(ref serial, "127.0.0.2"));
        }

        [Fact]
        public void ReplyReplacesTheBufferWithOneOfItsExactLength()
        {
            // The buffer starts far larger than any reply. sendCommand replaces it with a new
            // array whose length is 3 plus the model name length.
            byte[] resp = new byte[0x2710];
            Assert.Equal(RETURN_CODE.RETURN_CODE_DO_SUCCESS, IDTechComm.sendCommand(Common.grsiP2Command(0x01, 0x05), ref resp, true));
            Assert.Equal(3 + fx.Reader.Model.Length, resp.Length);
        }

        [Fact]
        public void CommandWithoutReplyTimesOut()
        {
            byte[] resp = new byte[1];
            // The reader does not answer command 7E/7E, so the 300 ms timeout runs out and the
            // one-byte buffer is left as it was.
            Assert.Equal(RETURN_CODE.RETURN_CODE_TIMEOUT, IDTechComm.sendCommand(Common.grsiP2Command(0x7E, 0x7E), ref resp, false, 300));
            Assert.Single(resp);
        }

        [Fact]
        public void UnreachableAddressGivesNoConnection()
        {
            byte[] resp = new byte[1];
            // getComm gives null for an address with no listener, and sendCommand reports that as
            // RETURN_CODE_UNABLE_ESTABLISH_CONN.
            Assert.Null(Profile.getComm(IDT_Device._deviceType, IDT_Device._connectionType, "127.0.0.2"));
            Assert.Equal(RETURN_CODE.RETURN_CODE_UNABLE_ESTABLISH_CONN, IDTechComm.sendCommand(Common.grsiP2Command(0x01, 0x05), ref resp, false, "127.0.0.2"));
        }

        [Fact]
        public void UnsolicitedDataReachesTheHandlerOnceListeningResumes()
        {
            byte[] got = null;
            var arrived = new ManualResetEventSlim();
            IDTechComm comm = IDTechComm.currentComm();
            // The previous static handler is saved so that finally can restore it; otherwise the
            // lambda would keep catching data meant for later tests.
            var before = IDTechComm.dataHandler;
            IDTechComm.dataHandler = (type, data, c) => { got = data; arrived.Set(); };
            try
            {
                // While listening is paused the event bytes stay unread, so the handler must not
                // fire within 300 ms. After resumeListen the same three bytes must arrive within
                // two seconds.
                comm.pauseListen();
                fx.Reader.SendEvent(new byte[] { 0x02, 0x41, 0x03 });
                Assert.False(arrived.Wait(300));
                comm.resumeListen();
                Assert.True(arrived.Wait(2000));
                Assert.Equal(new byte[] { 0x02, 0x41, 0x03 }, got);
            }
            finally { IDTechComm.dataHandler = before; comm.resumeListen(); }
        }
    }
}
