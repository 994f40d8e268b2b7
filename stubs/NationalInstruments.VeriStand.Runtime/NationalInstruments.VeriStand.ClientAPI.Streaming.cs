// Stand-in for the VeriStand gateway's UDP channel streaming (namespace NationalInstruments.VeriStand.ClientAPI): written from the plug-in's callers; not NI code.
// Once deployed, a session sends real UDP datagrams to the client port on this machine in the layout that the plug-in's
// UDPDataPacket.Deserialize reads: int32 packet id, double T0, double DT, int32 n, int32[n] channel ids, int32 rows,
// int32 points per row, double[rows * points] (row-major, one row per channel id), uint64 sample offset.
// Row 0 is the stream time in seconds since deployment (channel id 0); rows 1..n are the requested channels.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Code = NationalInstruments.VeriStand.ErrorCode;

namespace NationalInstruments.VeriStand.ClientAPI
{
    internal sealed partial class UdpChannelStreamSession : IUDPChannelStreamSession
    {
        private const int MaxDatagramBytes = 65000;
        private static int _lastPacketId;

        private readonly GatewayServer _server;
        private readonly string[] _channels;
        private readonly object _sync = new object();
        private Thread _thread;
        private volatile bool _sending;
        private volatile bool _lost;

        public UdpChannelStreamSession(GatewayServer server, string[] channels)
        {
            _server = server;
            _channels = (channels ?? new string[0]).ToArray();
        }

        public ByteOrder ByteOrder { get; set; } = ByteOrder.LittleEndian;

        public bool Multicast { get; set; }

        public double MaxRate { get; set; } = 500d;

        public ushort ClientPort { get; set; }

        public int PacketId { get; private set; }

        public Error DeployUDPChannelStreamSession(out string serverAddress, out ushort serverPort, out int returnStatus, out int[] channelIds, out int[] packetIds)
        {
            serverAddress = _server.Address;
            serverPort = ClientPort;
            returnStatus = 0;
            channelIds = new int[0];
            packetIds = new int[0];
            if (!_server.IsDeployed)
            {
                returnStatus = -1;
                return GatewayServer.Fail(Code.SystemNotDeployed);
            }
            if (ClientPort == 0 || MaxRate <= 0 || _channels.Length == 0)
            {
                returnStatus = -1;
                return GatewayServer.Fail(Code.InvalidArgument, "A stream needs channels, a client port and a positive rate.");
            }
            lock (_sync)
            {
                if (_sending)
                {
                    return GatewayServer.Fail(Code.InvalidArgument, "The stream session is already deployed.");
                }
                PacketId = Interlocked.Increment(ref _lastPacketId);
                channelIds = Enumerable.Range(1, _channels.Length).ToArray();
                packetIds = Enumerable.Repeat(PacketId, _channels.Length).ToArray();
                _lost = false;
                _sending = true;
                var port = ClientPort;
                var ids = channelIds;
                _thread = new Thread(() => SendLoop(port, ids)) { IsBackground = true, Name = "VeriStand stand-in UDP stream " + PacketId };
                _thread.Start();
            }
            _server.AddStream(this);
            return new Error();
        }

        public Error UndeployUDPChannelStreamSession()
        {
            Thread thread;
            lock (_sync)
            {
                thread = _thread;
                _thread = null;
                _sending = false;
            }
            thread?.Join();
            _server.RemoveStream(this);
            if (thread == null || _lost)
            {
                return GatewayServer.Fail(Code.SessionNotFound, "The channel stream session is not deployed.");
            }
            return new Error();
        }

        /// <summary>The gateway dropped the session (system undeployed): sending stops.</summary>
        internal void Lose()
        {
            _lost = true;
            _sending = false;
        }

        private void SendLoop(int port, int[] channelIds)
        {
            var rate = MaxRate;
            var dt = 1d / rate;
            var rows = _channels.Length + 1;
            var ids = new[] { 0 }.Concat(channelIds).ToArray();
            var headerBytes = 4 + 8 + 8 + 4 + 4 * ids.Length + 4 + 4 + 8;
            var maxPoints = Math.Max(1, (MaxDatagramBytes - headerBytes) / (8 * rows));
            var period = TimeSpan.FromMilliseconds(Math.Min(100, Math.Max(10, 1000d / rate)));
            var destination = new IPEndPoint(IPAddress.Loopback, port);
            var startAbsolute = GatewayServer.NowSince1904;
            var clock = Stopwatch.StartNew();
            long sent = 0;
            using (var client = new UdpClient(AddressFamily.InterNetwork))
            {
                while (_sending)
                {
                    var due = (long)(clock.Elapsed.TotalSeconds * rate) + 1;
                    while (_sending && sent < due)
                    {
                        var points = (int)Math.Min(due - sent, maxPoints);
                        var datagram = BuildPacket(ids, sent, points, dt, startAbsolute);
                        try
                        {
                            client.Send(datagram, datagram.Length, destination);
                        }
                        catch (SocketException)
                        {
                            // Nobody listening yet (or any more): the samples are lost, as with UDP.
                        }
                        sent += points;
                    }
                    Thread.Sleep(period);
                }
            }
        }

        private byte[] BuildPacket(int[] ids, long firstSample, int points, double dt, double startAbsolute)
        {
            var rows = ids.Length;
            var data = new double[rows * points];
            for (var k = 0; k < points; k++)
            {
                data[k] = (firstSample + k) * dt;
            }
            for (var r = 1; r < rows; r++)
            {
                var channel = _channels[r - 1];
                var absolute = GatewayServer.IsAbsoluteTimeChannel(channel);
                // In this stub each channel is read once per packet and that one value fills every
                // point of its row, unlike VeriStand, where each point of a row is a separate
                // reading of the channel at the stream rate.
                var value = absolute ? 0d : _server.SampleChannel(channel);
                for (var k = 0; k < points; k++)
                {
                    data[r * points + k] = absolute ? startAbsolute + (firstSample + k) * dt : value;
                }
            }
            var writer = new PacketWriter(4 + 8 + 8 + 4 + 4 * rows + 4 + 4 + 8 * data.Length + 8, ByteOrder == ByteOrder.BigEndian);
            writer.Int32(PacketId);
            writer.Double(firstSample * dt);
            writer.Double(dt);
            writer.Int32(rows);
            foreach (var id in ids)
            {
                writer.Int32(id);
            }
            writer.Int32(rows);
            writer.Int32(points);
            foreach (var value in data)
            {
                writer.Double(value);
            }
            writer.UInt64((ulong)firstSample);
            return writer.Bytes;
        }

        private sealed partial class PacketWriter
        {
            private readonly bool _bigEndian;
            private int _position;

            public PacketWriter(int size, bool bigEndian)
            {
                Bytes = new byte[size];
                _bigEndian = bigEndian;
            }

            public byte[] Bytes { get; }

            public void Int32(int value)
            {
                var span = Bytes.AsSpan(_position, 4);
                if (_bigEndian) BinaryPrimitives.WriteInt32BigEndian(span, value); else BinaryPrimitives.WriteInt32LittleEndian(span, value);
                _position += 4;
            }

            public void UInt64(ulong value)
            {
                var span = Bytes.AsSpan(_position, 8);
                if (_bigEndian) BinaryPrimitives.WriteUInt64BigEndian(span, value); else BinaryPrimitives.WriteUInt64LittleEndian(span, value);
                _position += 8;
            }

            public void Double(double value)
            {
                var span = Bytes.AsSpan(_position, 8);
                if (_bigEndian) BinaryPrimitives.WriteDoubleBigEndian(span, value); else BinaryPrimitives.WriteDoubleLittleEndian(span, value);
                _position += 8;
            }
        }
    }
}
