// Stand-in for the card reader device (VP3300 / NEO2 / L100 family), which cannot be had here.
// It listens on 127.0.0.1, decodes the commands the SDK sends (ViVOtech2 P2 frames built by Common.grsiP2Command,
// and raw commands), keeps the reader's state, and answers in the reply layout the calling engine parses.
// Transport (same as IDTechSDK.IDTechComm): each message is 1 kind byte ('C' command, 'R' reply, 'E' unsolicited
// event), a 4-byte big-endian payload length, then the payload.
// Extension: command handlers are instance methods `byte[] Name(Command c)` marked [P2(cmd, sub)] or
// [Raw("hex prefix")], in any partial file of this class (one file per group of commands); they return the reply, or null
// for no reply. Unknown commands get no reply (the SDK then reports its timeout).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace IDTechSDK.Stubs
{
    public partial class ReaderStandIn : IDisposable
    {
        [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
        public class P2Attribute : Attribute
        {
            public readonly int Key;
            public P2Attribute(byte cmd, byte sub) { Key = cmd << 8 | sub; }
        }

        [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
        public class RawAttribute : Attribute
        {
            public readonly byte[] Prefix;
            public RawAttribute(string hexPrefix) { Prefix = Hex(hexPrefix); }
        }

        /// <summary>A decoded command: for a P2 frame, Cmd, Sub and Data; Bytes is always the whole command.</summary>
        public class Command
        {
            public byte[] Bytes;
            public bool IsP2;
            public byte Cmd, Sub;
            public byte[] Data = new byte[0];
        }

        public static readonly byte[] P2Header = Encoding.ASCII.GetBytes("ViVOtech2\0");

        // What the run gives the reader, and the state it keeps (settings written are read back).
        public string SerialNumber, FirmwareVersion, Model;
        public readonly Dictionary<string, byte[]> Settings = new Dictionary<string, byte[]>();
        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        readonly TcpListener listener;
        readonly List<NetworkStream> clients = new List<NetworkStream>();
        readonly Dictionary<int, MethodInfo> p2 = new Dictionary<int, MethodInfo>();
        readonly List<KeyValuePair<byte[], MethodInfo>> raw = new List<KeyValuePair<byte[], MethodInfo>>();

        /// <summary>Starts listening on 127.0.0.1:port (0: a free port, see Port).</summary>
        public ReaderStandIn(string serialNumber, string firmwareVersion, string model, int port = 0)
        {
            SerialNumber = serialNumber; FirmwareVersion = firmwareVersion; Model = model;
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (P2Attribute a in m.GetCustomAttributes<P2Attribute>()) p2[a.Key] = m;
                foreach (RawAttribute a in m.GetCustomAttributes<RawAttribute>()) raw.Add(new KeyValuePair<byte[], MethodInfo>(a.Prefix, m));
            }
            raw.Sort((x, y) => y.Key.Length - x.Key.Length);
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(accept) { IsBackground = true }.Start();
        }

        /// <summary>Sends unsolicited reader data (a card event, a notification) to every connected SDK.</summary>
        public void SendEvent(byte[] data)
        {
            lock (clients) foreach (NetworkStream s in clients) send(s, 'E', data);
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients) foreach (NetworkStream s in clients) s.Close();
        }

        void accept()
        {
            try
            {
                while (true)
                {
                    NetworkStream s = listener.AcceptTcpClient().GetStream();
                    lock (clients) clients.Add(s);
                    new Thread(() => serve(s)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // stopped
        }

        void serve(NetworkStream s)
        {
            try
            {
                while (true)
                {
                    int kind = s.ReadByte();
                    if (kind < 0) break;
                    byte[] len = read(s, 4);
                    byte[] reply = Handle(read(s, len[0] << 24 | len[1] << 16 | len[2] << 8 | len[3]));
                    if (reply != null) send(s, 'R', reply);
                }
            }
            catch (Exception) { }
            lock (clients) clients.Remove(s);
        }

        static byte[] read(NetworkStream s, int n)
        {
            byte[] b = new byte[n];
            for (int got = 0, r; got < n; got += r)
                if ((r = s.Read(b, got, n - got)) <= 0) throw new System.IO.IOException("closed");
            return b;
        }

        static void send(NetworkStream s, char kind, byte[] payload)
        {
            byte[] msg = Cat(new[] { (byte)kind, (byte)(payload.Length >> 24), (byte)(payload.Length >> 16) }, BE16(payload.Length), payload);
            lock (s) s.Write(msg, 0, msg.Length);
        }

        /// <summary>Decodes one command and runs its handler; returns the reply bytes or null.</summary>
        public byte[] Handle(byte[] bytes)
        {
            var c = new Command { Bytes = bytes };
            MethodInfo m = null;
            if (bytes.Length >= P2Header.Length + 6 && bytes.Take(P2Header.Length).SequenceEqual(P2Header))
            {
                int n = P2Header.Length;
                int len = bytes[n + 2] << 8 | bytes[n + 3];
                if (bytes.Length != n + 6 + len || Common.CalculateCRC(bytes, bytes.Length - 2) != (bytes[bytes.Length - 1] << 8 | bytes[bytes.Length - 2]))
                    return null; // a damaged frame is ignored
                c.IsP2 = true; c.Cmd = bytes[n]; c.Sub = bytes[n + 1];
                c.Data = bytes.Skip(n + 4).Take(len).ToArray();
                p2.TryGetValue(c.Cmd << 8 | c.Sub, out m);
            }
            else
                m = raw.FirstOrDefault(r => bytes.Length >= r.Key.Length && bytes.Take(r.Key.Length).SequenceEqual(r.Key)).Value;
            return m == null ? null : (byte[])m.Invoke(this, new object[] { c });
        }

        // Helpers for handlers.
        public static byte[] Cat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }
        public static byte[] BE16(int v) { return new[] { (byte)(v >> 8), (byte)v }; }
        public static byte[] Ascii(string s) { return Encoding.ASCII.GetBytes(s ?? ""); }
        public static byte[] Hex(string hex) { return Common.getByteArray(hex.Replace(" ", "")); }

        /// <summary>A ViVOtech2 reply frame: header, command, status, 2-byte length, data, CRC.</summary>
        public static byte[] P2Frame(byte cmd, byte status, byte[] data)
        {
            return WithCrc(Cat(P2Header, new[] { cmd, status }, BE16(data.Length), data, new byte[2]));
        }

        /// <summary>Fills the last two bytes of f with the CRC-16 of the rest (Common.CalculateCRC), low byte first.</summary>
        public static byte[] WithCrc(byte[] f)
        {
            int crc = Common.CalculateCRC(f, f.Length - 2);
            f[f.Length - 2] = (byte)crc; f[f.Length - 1] = (byte)(crc >> 8);
            return f;
        }
    }
}
