// Stand-in for the Unity engine: NetworkTransport (the low-level API) carried over TCP between engine instances, and Network.player.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine.Hosting;

namespace UnityEngine
{
    /// <summary>The old Network class: only this instance's own address.</summary>
    public static class Network
    {
        public static NetworkPlayer player
        {
            get { return new NetworkPlayer(Engine.Current.IpAddress); }
        }
    }

    public struct NetworkPlayer
    {
        private readonly string address;

        public NetworkPlayer(string address)
        {
            this.address = address;
        }

        public string ipAddress { get { return address; } }

        /// <summary>
        /// externalIP returns the same local address as ipAddress, whereas in Unity it is the
        /// address the player is seen at from outside, which may differ behind NAT.
        /// </summary>
        public string externalIP { get { return address; } }
    }
}

namespace UnityEngine.Networking.Match
{
    /// <summary>A matchmaker match (the game imports the namespace but uses no member).</summary>
    public class MatchInfo
    {
    }
}

namespace UnityEngine.Networking
{
    public enum QosType
    {
        Unreliable = 0,
        UnreliableFragmented = 1,
        UnreliableSequenced = 2,
        Reliable = 3,
        ReliableFragmented = 4,
        ReliableSequenced = 5,
        StateUpdate = 6,
        ReliableStateUpdate = 7,
        AllCostDelivery = 8,
        UnreliableFragmentedSequenced = 9,
        ReliableFragmentedSequenced = 10
    }

    public enum ConnectionAcksType
    {
        Acks32 = 1,
        Acks64 = 2,
        Acks96 = 3,
        Acks128 = 4
    }

    public enum NetworkEventType
    {
        DataEvent = 0,
        ConnectEvent = 1,
        DisconnectEvent = 2,
        Nothing = 3,
        BroadcastEvent = 4
    }

    public enum NetworkError
    {
        Ok = 0,
        WrongHost = 1,
        WrongConnection = 2,
        WrongChannel = 3,
        NoResources = 4,
        BadMessage = 5,
        Timeout = 6,
        MessageToLong = 7,
        WrongOperation = 8,
        VersionMismatch = 9,
        CRCMismatch = 10,
        DNSFailure = 11,
        UsageError = 12
    }

    /// <summary>Connection settings and channels; over TCP every channel is reliable and ordered.</summary>
    public class ConnectionConfig
    {
        private readonly List<QosType> channels = new List<QosType>();

        public ushort PacketSize { get; set; } = 1440;
        public uint DisconnectTimeout { get; set; } = 2000;
        public uint ConnectTimeout { get; set; } = 2000;
        public uint PingTimeout { get; set; } = 500;
        public byte NetworkDropThreshold { get; set; } = 5;
        public byte OverflowDropThreshold { get; set; } = 5;
        public uint AckDelay { get; set; } = 33;
        public ConnectionAcksType AcksType { get; set; } = ConnectionAcksType.Acks32;
        public uint InitialBandwidth { get; set; }
        public ushort MaxSentMessageQueueSize { get; set; } = 512;

        public int ChannelCount { get { return channels.Count; } }

        public byte AddChannel(QosType value)
        {
            channels.Add(value);
            return (byte)(channels.Count - 1);
        }
    }

    public class HostTopology
    {
        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            DefaultConfig = defaultConfig;
            MaxDefaultConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig { get; }

        public int MaxDefaultConnections { get; }
    }

    /// <summary>The transport of the running engine: one host that listens on its own address, and its connections.</summary>
    public static class NetworkTransport
    {
        public static void Init()
        {
            Engine.Current.State<TransportState>();
        }

        public static int AddHost(HostTopology topology, int port)
        {
            // Only one host per engine is possible here: a second AddHost logs an error and
            // returns -1, and the only valid host id is 0. Unity can open several hosts, each with
            // its own id. The listener is also bound only to this engine's own address, not to
            // every interface.
            return Engine.Current.State<TransportState>().AddHost(topology, Engine.Current.IpAddress, port);
        }

        public static int Connect(int hostId, string address, int port, int exceptionConnectionId, out byte error)
        {
            return Engine.Current.State<TransportState>().Connect(hostId, address, port, out error);
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            return Engine.Current.State<TransportState>().Send(hostId, connectionId, channelId, buffer, size, out error);
        }

        public static NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            return Engine.Current.State<TransportState>().Receive(out hostId, out connectionId, out channelId, buffer, bufferSize, out receivedSize, out error);
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            return Engine.Current.State<TransportState>().Disconnect(hostId, connectionId, out error);
        }

        public static int GetCurrentRTT(int hostId, int connectionId, out byte error)
        {
            return Engine.Current.State<TransportState>().GetCurrentRTT(hostId, connectionId, out error);
        }
    }

    /// <summary>One engine's sockets, listener and threads; background threads only queue events for Receive.</summary>
    internal sealed class TransportState : IDisposable
    {
        internal const byte DataFrame = 0, PingFrame = 1, PongFrame = 2;
        private const int PingInterval = 1000;

        private readonly object gate = new object();
        private readonly Dictionary<int, TransportConnection> connections = new Dictionary<int, TransportConnection>();
        private readonly ConcurrentQueue<TransportEvent> events = new ConcurrentQueue<TransportEvent>();
        private readonly ManualResetEventSlim stopping = new ManualResetEventSlim();
        private HostTopology topology;
        private IPAddress localAddress;
        private TcpListener listener;
        private int nextConnectionId = 1;
        private volatile bool disposed;

        public int AddHost(HostTopology hostTopology, string address, int port)
        {
            if (topology != null)
            {
                Debug.LogError("NetworkTransport.AddHost: this engine already has a host");
                return -1;
            }
            try
            {
                IPAddress ip = Resolve(address);
                TcpListener l = new TcpListener(ip, port);
                if (!OperatingSystem.IsWindows())
                    l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                l.Start();
                localAddress = ip;
                listener = l;
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException)
            {
                Debug.LogError("NetworkTransport.AddHost: cannot listen on " + address + ":" + port + ": " + e.Message);
                return -1;
            }
            topology = hostTopology;
            StartThread("accept " + address + ":" + port, AcceptLoop);
            StartThread("ping " + address, PingLoop);
            return 0;
        }

        public int Connect(int hostId, string address, int port, out byte error)
        {
            if (!CheckHost(hostId, out error))
                return 0;
            TransportConnection c = Add();
            IPAddress local = localAddress;
            int timeout = (int)Math.Max(topology.DefaultConfig.ConnectTimeout, 1000);
            StartThread("connect " + address + ":" + port, () =>
            {
                TcpClient client = null;
                try
                {
                    IPAddress remote = Resolve(address);
                    client = new TcpClient(remote.AddressFamily);
                    if (local.AddressFamily == remote.AddressFamily)
                    {
                        try
                        {
                            client.Client.Bind(new IPEndPoint(local, 0));
                        }
                        catch (SocketException)
                        {
                        }
                    }
                    if (!client.ConnectAsync(remote, port).Wait(timeout))
                        throw new SocketException((int)SocketError.TimedOut);
                }
                catch (Exception)
                {
                    if (client != null)
                        client.Close();
                    if (!c.closedLocally)
                        events.Enqueue(new TransportEvent(NetworkEventType.DisconnectEvent, c.id));
                    return;
                }
                Open(c, client);
            });
            return c.id;
        }

        public bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            if (!CheckHost(hostId, out error))
                return false;
            TransportConnection c = Find(connectionId);
            if (c == null)
            {
                error = (byte)NetworkError.WrongConnection;
                return false;
            }
            // PacketSize is never checked, so a message of any size up to the buffer length goes
            // out whole. Unity rejects a message too large for a channel that is not fragmented
            // with MessageToLong.
            if (channelId < 0 || channelId >= topology.DefaultConfig.ChannelCount)
            {
                error = (byte)NetworkError.WrongChannel;
                return false;
            }
            if (size < 0 || size > buffer.Length)
            {
                error = (byte)NetworkError.BadMessage;
                return false;
            }
            // The channel's QosType is not used: every frame travels over the single TCP stream,
            // so delivery is always reliable and in order whatever kind of channel was added.
            c.Write(DataFrame, (byte)channelId, buffer, size);
            return true;
        }

        public NetworkEventType Receive(out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            hostId = topology != null ? 0 : -1;
            connectionId = 0;
            channelId = 0;
            receivedSize = 0;
            error = (byte)NetworkError.Ok;
            TransportEvent e;
            while (events.TryDequeue(out e))
            {
                lock (gate)
                {
                    if (!connections.ContainsKey(e.connectionId))
                        continue;
                    if (e.type == NetworkEventType.DisconnectEvent)
                        connections.Remove(e.connectionId);
                }
                connectionId = e.connectionId;
                if (e.type == NetworkEventType.DataEvent)
                {
                    channelId = e.channel;
                    receivedSize = e.data.Length;
                    // A message larger than the caller's buffer still leaves the queue, so its
                    // bytes are lost, and only MessageToLong and the full size are returned.
                    if (e.data.Length > Math.Min(bufferSize, buffer.Length))
                        error = (byte)NetworkError.MessageToLong;
                    else
                        Buffer.BlockCopy(e.data, 0, buffer, 0, e.data.Length);
                }
                return e.type;
            }
            return NetworkEventType.Nothing;
        }

        public bool Disconnect(int hostId, int connectionId, out byte error)
        {
            if (!CheckHost(hostId, out error))
                return false;
            TransportConnection c;
            lock (gate)
            {
                if (!connections.TryGetValue(connectionId, out c))
                {
                    error = (byte)NetworkError.WrongConnection;
                    return false;
                }
                connections.Remove(connectionId);
            }
            c.closedLocally = true;
            c.Close();
            return true;
        }

        public int GetCurrentRTT(int hostId, int connectionId, out byte error)
        {
            if (!CheckHost(hostId, out error))
                return 0;
            TransportConnection c = Find(connectionId);
            if (c == null)
            {
                error = (byte)NetworkError.WrongConnection;
                return 0;
            }
            return c.rtt;
        }

        public void Dispose()
        {
            disposed = true;
            stopping.Set();
            if (listener != null)
                listener.Stop();
            TransportConnection[] all;
            lock (gate)
            {
                all = connections.Values.ToArray();
                connections.Clear();
            }
            foreach (TransportConnection c in all)
            {
                c.closedLocally = true;
                c.Close();
            }
        }

        private bool CheckHost(int hostId, out byte error)
        {
            error = (byte)(topology != null && hostId == 0 ? NetworkError.Ok : NetworkError.WrongHost);
            return error == (byte)NetworkError.Ok;
        }

        private TransportConnection Find(int connectionId)
        {
            lock (gate)
            {
                TransportConnection c;
                connections.TryGetValue(connectionId, out c);
                return c;
            }
        }

        private TransportConnection Add()
        {
            lock (gate)
            {
                TransportConnection c = new TransportConnection(nextConnectionId++);
                connections[c.id] = c;
                return c;
            }
        }

        private void AcceptLoop()
        {
            while (!disposed)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                bool full;
                lock (gate)
                    full = disposed || connections.Count >= topology.MaxDefaultConnections;
                if (full)
                {
                    client.Close();
                    continue;
                }
                Open(Add(), client);
            }
        }

        private void Open(TransportConnection c, TcpClient client)
        {
            if (disposed || !c.Attach(client))
            {
                client.Close();
                if (!c.closedLocally)
                    events.Enqueue(new TransportEvent(NetworkEventType.DisconnectEvent, c.id));
                return;
            }
            events.Enqueue(new TransportEvent(NetworkEventType.ConnectEvent, c.id));
            c.Ping();
            StartThread("read " + c.id, () => ReadLoop(c));
        }

        private void ReadLoop(TransportConnection c)
        {
            byte[] header = new byte[6];
            try
            {
                while (true)
                {
                    c.Stream.ReadExactly(header, 0, header.Length);
                    int length = BitConverter.ToInt32(header, 0);
                    if (length < 0 || length > 64 * 1024 * 1024)
                        break;
                    byte[] payload = new byte[length];
                    c.Stream.ReadExactly(payload, 0, length);
                    c.LastHeard = Stopwatch.GetTimestamp();
                    if (header[4] == DataFrame)
                    {
                        events.Enqueue(new TransportEvent(NetworkEventType.DataEvent, c.id, header[5], payload));
                        c.Arrived();
                    }
                    else if (header[4] == PingFrame)
                        c.Write(PongFrame, 0, payload, payload.Length);
                    else if (header[4] == PongFrame && length == 8)
                    {
                        // The round-trip time is measured by echoing this stopwatch timestamp in a
                        // pong frame. It is rounded up and never less than 1 ms.
                        double ms = (Stopwatch.GetTimestamp() - BitConverter.ToInt64(payload, 0)) * 1000.0 / Stopwatch.Frequency;
                        c.rtt = Math.Max(1, (int)Math.Ceiling(ms));
                    }
                }
            }
            catch (Exception)
            {
            }
            c.Close();
            if (!c.closedLocally)
                events.Enqueue(new TransportEvent(NetworkEventType.DisconnectEvent, c.id));
        }

        private void PingLoop()
        {
            long timeout = Math.Max(topology.DefaultConfig.DisconnectTimeout, 1000u) * Stopwatch.Frequency / 1000;
            while (!stopping.Wait(PingInterval))
            {
                TransportConnection[] all;
                lock (gate)
                    all = connections.Values.ToArray();
                foreach (TransportConnection c in all)
                {
                    if (c.Stream == null)
                        continue;
                    if (Stopwatch.GetTimestamp() - c.LastHeard > timeout)
                        c.Close();
                    else
                        c.Ping();
                }
            }
        }

        private static void StartThread(string name, ThreadStart start)
        {
            Thread t = new Thread(start);
            t.IsBackground = true;
            t.Name = "NetworkTransport " + name;
            t.Start();
        }

        private static IPAddress Resolve(string address)
        {
            IPAddress ip;
            if (IPAddress.TryParse(address, out ip))
                return ip;
            IPAddress[] all = Dns.GetHostAddresses(address);
            return all.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? all.First();
        }
    }

    /// <summary>One TCP connection: frames of length, kind, channel and payload; sends before it opens wait in order.</summary>
    internal sealed class TransportConnection
    {
        public readonly int id;
        private readonly object writeLock = new object();
        private readonly object closeLock = new object();
        private readonly List<byte[]> pending = new List<byte[]>();
        private TcpClient client;
        private volatile bool closed;
        private volatile NetworkStream stream;
        private long lastHeard;
        private long written, read;
        private string local, remote;
        public volatile bool closedLocally;
        public volatile int rtt;

        /// <summary>The open connections of every engine in this process, to count what is still on its way.</summary>
        private static readonly ConcurrentDictionary<TransportConnection, bool> open = new ConcurrentDictionary<TransportConnection, bool>();

        public TransportConnection(int id)
        {
            this.id = id;
        }

        public NetworkStream Stream { get { return stream; } }

        public long LastHeard
        {
            get { return Volatile.Read(ref lastHeard); }
            set { Volatile.Write(ref lastHeard, value); }
        }

        public bool Attach(TcpClient tcp)
        {
            lock (closeLock)
            {
                if (closed)
                    return false;
                client = tcp;
            }
            LastHeard = Stopwatch.GetTimestamp();
            lock (writeLock)
            {
                try
                {
                    tcp.NoDelay = true;
                    local = tcp.Client.LocalEndPoint.ToString();
                    remote = tcp.Client.RemoteEndPoint.ToString();
                    open[this] = true;
                    stream = tcp.GetStream();
                }
                catch (Exception)
                {
                    Close();
                    return false;
                }
                foreach (byte[] frame in pending)
                    WriteFrame(frame);
                pending.Clear();
            }
            return true;
        }

        public void Ping()
        {
            Write(TransportState.PingFrame, 0, BitConverter.GetBytes(Stopwatch.GetTimestamp()), 8);
        }

        public void Write(byte kind, byte channel, byte[] payload, int size)
        {
            byte[] frame = new byte[6 + size];
            BitConverter.GetBytes(size).CopyTo(frame, 0);
            frame[4] = kind;
            frame[5] = channel;
            Buffer.BlockCopy(payload, 0, frame, 6, size);
            lock (writeLock)
            {
                if (closed)
                    return;
                if (stream == null)
                    pending.Add(frame);
                else
                    WriteFrame(frame);
            }
        }

        /// <summary>A data frame has arrived and is queued for Receive.</summary>
        public void Arrived()
        {
            Interlocked.Increment(ref read);
        }

        /// <summary>Data frames written by engines of this process that their peers have not read yet.</summary>
        public static long InFlight()
        {
            TransportConnection[] all = open.Keys.ToArray();
            long count = 0;
            foreach (TransportConnection c in all)
            {
                TransportConnection peer = all.FirstOrDefault(p => p.local == c.remote && p.remote == c.local);
                if (peer != null)
                    count += Math.Max(0, Interlocked.Read(ref c.written) - Interlocked.Read(ref peer.read));
            }
            return count;
        }

        private void WriteFrame(byte[] frame)
        {
            try
            {
                if (frame[4] == TransportState.DataFrame)
                    Interlocked.Increment(ref written);
                stream.Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Close()
        {
            lock (closeLock)
            {
                closed = true;
                open.TryRemove(this, out bool _);
                if (client != null)
                    client.Close();
            }
        }
    }

    internal struct TransportEvent
    {
        public readonly NetworkEventType type;
        public readonly int connectionId;
        public readonly byte channel;
        public readonly byte[] data;

        public TransportEvent(NetworkEventType type, int connectionId, byte channel = 0, byte[] data = null)
        {
            this.type = type;
            this.connectionId = connectionId;
            this.channel = channel;
            this.data = data;
        }
    }
}
