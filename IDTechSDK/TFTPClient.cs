/*
 * Moves one file to or from a TFTP server per call, with Download and Upload each starting by
 * resetting peer and sending a request through exchange. exchange resends until the expected
 * packet arrives and records the endpoint that answered in peer, which every later packet goes to.
 * An OACK reply is parsed by readOptions into blockSize; without one, the transfer uses 512. Each
 * loop then moves one block per exchange until a block shorter than blockSize ends the transfer,
 * and progress reports are throttled by lastProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IDTechSDK
{
    /// <summary>
    /// The SDK's TFTP client (RFC 1350 over UDP, octet mode), used by the engines to send firmware files to a reader.
    /// The settings the engines give go on the wire as the options of RFC 2347-2349 (blksize, timeout, tsize);
    /// a server that ignores them answers the request directly and the transfer runs with 512-byte blocks.
    /// </summary>
    public class TFTPClient : IDisposable
    {
        public static int DefaultPort = 69;

        /// <summary>
        /// Opcodes are RFC 1350's, plus OACK, which is RFC 2347's answer to a request carrying
        /// options.
        /// </summary>
        const ushort RRQ = 1, WRQ = 2, DATA = 3, ACK = 4, ERROR = 5, OACK = 6;

        public class Settings
        {
            public EventHandler<ProgressEventArgs> OnProgress;
            public TimeSpan ProgressInterval = TimeSpan.FromSeconds(1);
            public int BlockSize = 512;
            public bool DontFragment;
            public TimeSpan ResponseTimeout = TimeSpan.FromSeconds(2);
            public int Retries = 5;
            public int Ttl = 64;
        }

        public class ProgressEventArgs : EventArgs
        {
            public long Transferred { get; private set; }
            public long TransferSize { get; private set; }
            public ProgressEventArgs(long transferred, long transferSize) { Transferred = transferred; TransferSize = transferSize; }
        }

        readonly Settings settings;
        readonly IPEndPoint server;
        readonly UdpClient udp;
        /// <summary>
        /// Null until the first expected answer of a transfer; after that, exchange ignores packets
        /// from any other endpoint.
        /// </summary>
        IPEndPoint peer;
        int blockSize;
        DateTime lastProgress;

        public TFTPClient(IPEndPoint server, Settings settings)
        {
            this.server = server;
            this.settings = settings ?? new Settings();
            udp = new UdpClient(server.AddressFamily);
            if (server.AddressFamily == AddressFamily.InterNetwork)
                udp.DontFragment = this.settings.DontFragment;
            udp.Ttl = (short)this.settings.Ttl;
            // Receive throws a SocketException with TimedOut after this long, and exchange takes
            // that as the end of one wait.
            udp.Client.ReceiveTimeout = (int)this.settings.ResponseTimeout.TotalMilliseconds;
        }

        public void Dispose()
        {
            udp.Close();
        }

        /// <summary>Reads remoteFile from the server into localFile.</summary>
        public void Download(string localFile, string remoteFile)
        {
            long size = 0, done = 0;
            peer = null;
            byte[] packet = request(RRQ, remoteFile, 0);
            // A server that honours the options answers with OACK; one that ignores them sends
            // data block 1 straight away.
            byte[] reply = exchange(packet, server, p => op(p) == OACK || (op(p) == DATA && block(p) == 1));
            using (FileStream file = File.Create(localFile))
            {
                ushort expected = 1;
                if (op(reply) == OACK)
                {
                    size = readOptions(reply);
                    // Acknowledging block 0 accepts the options, and the server then starts with
                    // data block 1.
                    reply = exchange(ack(0), peer, p => op(p) == DATA && block(p) == 1);
                }
                else
                    blockSize = 512;
                while (true)
                {
                    // The first 4 bytes are the opcode and block number; the rest is file data.
                    int len = reply.Length - 4;
                    file.Write(reply, 4, len);
                    done += len;
                    progress(done, size, len < blockSize);
                    // A short block ends the transfer. For a 1024-byte file with 512-byte blocks,
                    // blocks 1 and 2 are full and an empty block 3 (len 0) ends it.
                    if (len < blockSize)
                    {
                        // The final acknowledgement is sent once without waiting, because the
                        // server sends nothing more.
                        udp.Send(ack(expected), 4, peer);
                        return;
                    }
                    // The ushort cast wraps, so the block after 65535 is expected as 0.
                    ushort next = (ushort)(expected + 1);
                    reply = exchange(ack(expected), peer, p => op(p) == DATA && block(p) == next);
                    expected = next;
                }
            }
        }

        /// <summary>Writes localFile to the server as remoteFile.</summary>
        public void Upload(string localFile, string remoteFile)
        {
            byte[] data = File.ReadAllBytes(localFile);
            peer = null;
            // For a write, the server answers with OACK or with ACK of block 0 before any data is
            // sent.
            byte[] reply = exchange(request(WRQ, remoteFile, data.Length), server, p => op(p) == OACK || (op(p) == ACK && block(p) == 0));
            if (op(reply) == OACK)
                readOptions(reply);
            else
                blockSize = 512;

            long done = 0;
            ushort number = 0;
            while (true)
            {
                // For 1000 bytes with 512-byte blocks, this gives 512 and then 488. An exact
                // multiple of blockSize ends with a 0-byte block.
                int len = (int)Math.Min(blockSize, data.Length - done);
                number++;
                byte[] packet = new byte[4 + len];
                // packet[0] stays 0 from the new array, because opcodes fit in the low byte.
                packet[1] = (byte)DATA;
                packet[2] = (byte)(number >> 8);
                packet[3] = (byte)number;
                Array.Copy(data, done, packet, 4, len);
                ushort sent = number;
                exchange(packet, peer, p => op(p) == ACK && block(p) == sent);
                done += len;
                progress(done, data.Length, len < blockSize);
                if (len < blockSize)
                    return;
            }
        }

        // RRQ/WRQ: opcode, file name, mode, then the options asked for by the settings.
        byte[] request(ushort opcode, string remoteFile, long size)
        {
            var b = new List<byte> { 0, (byte)opcode };
            Action<string> add = s => { b.AddRange(Encoding.ASCII.GetBytes(s)); b.Add(0); };
            add(remoteFile);
            add("octet");
            add("blksize"); add(settings.BlockSize.ToString());
            // The timeout option is in whole seconds, at least 1: 2 s gives "2" and 500 ms gives
            // "1".
            add("timeout"); add(Math.Max(1, (int)settings.ResponseTimeout.TotalSeconds).ToString());
            // RRQ sends 0 so the server can report the size in its OACK; WRQ sends the file
            // length.
            add("tsize"); add(size.ToString());
            return b.ToArray();
        }

        // OACK: takes the block size the server agreed to and returns the transfer size it gives (0 when none).
        long readOptions(byte[] oack)
        {
            blockSize = 512;
            long size = 0;
            // The 2-byte opcode is skipped, and the NUL-separated text is split into name/value
            // pairs. Trailing NULs are trimmed first so no empty piece follows the last value.
            string[] parts = Encoding.ASCII.GetString(oack, 2, oack.Length - 2).TrimEnd('\0').Split('\0');
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                string name = parts[i].ToLowerInvariant();
                // If the OACK omits blksize, the 512 set above stays.
                if (name == "blksize") blockSize = int.Parse(parts[i + 1]);
                else if (name == "tsize") long.TryParse(parts[i + 1], out size);
            }
            return size;
        }

        static byte[] ack(ushort number)
        {
            return new byte[] { 0, (byte)ACK, (byte)(number >> 8), (byte)number };
        }

        /// <summary>
        /// Packets shorter than 4 bytes give opcode 0, which matches no expected packet; block is
        /// only called after op has matched.
        /// </summary>
        static ushort op(byte[] p) { return p.Length < 4 ? (ushort)0 : (ushort)((p[0] << 8) | p[1]); }
        static ushort block(byte[] p) { return (ushort)((p[2] << 8) | p[3]); }

        // Sends the packet and waits for the answer it expects, sending again after each timeout (settings.Retries times).
        // The first answer fixes the server's transfer port (peer); a server ERROR packet ends the transfer.
        byte[] exchange(byte[] packet, IPEndPoint to, Func<byte[], bool> expected)
        {
            for (int attempt = 0; attempt <= settings.Retries; attempt++)
            {
                udp.Send(packet, packet.Length, to);
                // Each attempt waits the full ResponseTimeout by the clock. A Receive timeout
                // breaks out and leads to a resend, so up to Retries + 1 sends are made.
                DateTime until = DateTime.Now + settings.ResponseTimeout;
                while (DateTime.Now < until)
                {
                    IPEndPoint from = null;
                    byte[] reply;
                    try { reply = udp.Receive(ref from); }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut) { break; }
                    // A packet from a foreign endpoint is skipped, but the wait keeps running.
                    if (peer != null && !from.Equals(peer))
                        continue;
                    if (op(reply) == ERROR)
                        throw new IOException("TFTP error " + block(reply) + ": " + Encoding.ASCII.GetString(reply, 4, reply.Length - 4).TrimEnd('\0'));
                    if (expected(reply))
                    {
                        // The server answers from a new transfer port rather than DefaultPort, so
                        // the first matching reply fixes where later packets go.
                        peer = from;
                        return reply;
                    }
                }
            }
            throw new TimeoutException("TFTP: no answer from " + to);
        }

        void progress(long done, long size, bool last)
        {
            if (settings.OnProgress == null) return;
            // The last block is always reported, even inside ProgressInterval, so a listener sees
            // the final count.
            if (last || DateTime.Now - lastProgress >= settings.ProgressInterval)
            {
                lastProgress = DateTime.Now;
                settings.OnProgress(this, new ProgressEventArgs(done, size));
            }
        }
    }
}
