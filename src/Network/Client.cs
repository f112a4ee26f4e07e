using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RSG.Transport;

namespace Profiler.Network
{
    /// <summary>
    /// The profiler's connection to the game. Connect opens a TCP connection to IPAddress:Port and
    /// checks the game's handshake; the commands (MessageType) are then sent with SendMessage or
    /// the typed helpers, and every DataResponse the game sends is handed to ResponseReceived as
    /// it arrives.
    /// </summary>
    /// <remarks>
    /// ResponseReceived is raised on the client's background reading thread, and so is
    /// ConnectionChanged(false) when the game ends the connection: window code must marshal them
    /// to the dispatcher itself.
    /// </remarks>
    public class Client
    {
        /// <summary>
        /// How long Connect waits for the game to accept the connection, and then for its
        /// handshake.
        /// </summary>
        public const int ConnectTimeoutMilliseconds = 3000;

        private static readonly object instanceLock = new object();
        private static Client instance;

        /// <summary>
        /// The profiler's client, made on first use with the address and port of CaptureSettings.
        /// </summary>
        public static Client Get()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    CaptureSettings settings = CaptureSettings.Instance;
                    IPAddress address = ResolveAddress(settings.ServerAddress.CurrentValue) ?? IPAddress.Loopback;
                    instance = new Client(address, settings.ServerPort.CurrentValue);
                }
                return instance;
            }
        }

        /// <summary>
        /// One open connection. The reading thread keeps its own, so a thread that outlives a
        /// Close cannot touch the next connection.
        /// </summary>
        private class Connection
        {
            public TcpClient Tcp;
            public NetworkStream Stream;
            public readonly object SendLock = new object();

            public void Close()
            {
                // Closing the TcpClient closes the stream too, which ends a blocked read.
                Tcp.Close();
            }
        }

        private readonly object sync = new object();
        private volatile Connection current;

        /// <summary>
        /// The game's address; used by the next Connect.
        /// </summary>
        public IPAddress IPAddress { get; set; }

        /// <summary>
        /// The game's profiler port; used by the next Connect.
        /// </summary>
        public int Port { get; set; }

        public bool IsConnected
        {
            get { return current != null; }
        }

        /// <summary>
        /// Why the last Connect failed or the last connection ended; null while all is well.
        /// </summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Raised for every response the game sends after its handshake, on the reading thread.
        /// </summary>
        public event Action<DataResponse> ResponseReceived;

        /// <summary>
        /// Raised with true when Connect succeeds and with false when the connection ends, whether
        /// closed here or by the game.
        /// </summary>
        public event Action<bool> ConnectionChanged;

        public Client(IPAddress address, int port)
        {
            IPAddress = address;
            Port = port;
        }

        /// <summary>
        /// Takes IPAddress and Port from CaptureSettings (e.g. after the address option was set).
        /// Returns false, leaving both unchanged, when the address setting names no reachable host.
        /// </summary>
        public bool ApplySettings()
        {
            IPAddress address = ResolveAddress(CaptureSettings.Instance.ServerAddress.CurrentValue);
            if (address == null)
            {
                return false;
            }
            IPAddress = address;
            Port = CaptureSettings.Instance.ServerPort.CurrentValue;
            return true;
        }

        /// <summary>
        /// Connects to the game and reads its handshake. A handshake of another application, or
        /// with a protocol version outside SUPPORTED_PROTOCOL_VERSION..NETWORK_PROTOCOL_VERSION, is
        /// refused: the connection is closed and false is returned (LastError says why).
        /// Returns true at once when already connected.
        /// </summary>
        public bool Connect()
        {
            Connection connection;
            lock (sync)
            {
                if (current != null)
                {
                    return true;
                }
                if (IPAddress == null)
                {
                    LastError = "No address to connect to";
                    return false;
                }

                TcpClient tcp = new TcpClient(IPAddress.AddressFamily);
                try
                {
                    if (!tcp.ConnectAsync(IPAddress, Port).Wait(ConnectTimeoutMilliseconds))
                    {
                        tcp.Close();
                        LastError = string.Format("No answer from {0}:{1}", IPAddress, Port);
                        return false;
                    }
                    tcp.NoDelay = true;
                    NetworkStream stream = tcp.GetStream();
                    stream.ReadTimeout = ConnectTimeoutMilliseconds;
                    string refusal = CheckHandshake(DataResponse.Create(stream));
                    if (refusal != null)
                    {
                        tcp.Close();
                        LastError = refusal;
                        return false;
                    }
                    stream.ReadTimeout = Timeout.Infinite;
                    connection = new Connection { Tcp = tcp, Stream = stream };
                }
                catch (Exception e) when (IsConnectionError(e))
                {
                    tcp.Close();
                    LastError = string.Format("Cannot connect to {0}:{1}: {2}", IPAddress, Port, Describe(e));
                    return false;
                }
                LastError = null;
                current = connection;
            }

            ConnectionChanged?.Invoke(true);

            Thread reader = new Thread(() => ReadResponses(connection));
            reader.IsBackground = true;
            reader.Name = "Profiler network client";
            reader.Start();
            return true;
        }

        /// <summary>
        /// Closes the connection, if any. Responses still in flight are dropped.
        /// </summary>
        public void Close()
        {
            Drop(current);
        }

        /// <summary>
        /// Sends one command, framed like a DataResponse (application id, type, protocol version,
        /// payload length, payload). Returns false when not connected or when the send fails
        /// (the connection is then closed).
        /// </summary>
        public bool SendMessage(MessageType type, byte[] payload = null)
        {
            Connection connection = current;
            if (connection == null)
            {
                return false;
            }

            DataResponse message = new DataResponse(NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID, (UInt16)type, NetworkProtocol.NETWORK_PROTOCOL_VERSION, payload);
            MemoryStream buffer = new MemoryStream();
            message.Serialize(buffer);
            try
            {
                lock (connection.SendLock)
                {
                    connection.Stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
                }
                return true;
            }
            catch (Exception e) when (IsConnectionError(e))
            {
                LastError = "Send failed: " + Describe(e);
                Drop(connection);
                return false;
            }
        }

        #region Commands

        public bool StartCapture()
        {
            return SendMessage(MessageType.Start);
        }

        /// <summary>
        /// Ends the capture: the game sends what is left of it and then a NullFrame.
        /// </summary>
        public bool StopCapture()
        {
            return SendMessage(MessageType.Stop);
        }

        /// <summary>
        /// Ends the capture without the data that a Stop would send.
        /// </summary>
        public bool CancelCapture()
        {
            return SendMessage(MessageType.Cancel);
        }

        public bool TurnSampling(bool on)
        {
            return SendMessage(MessageType.TurnSampling, new byte[] { (byte)(on ? 1 : 0) });
        }

        /// <summary>
        /// Turns the per-frame LiveDataPacks on or off.
        /// </summary>
        public bool TurnLive(bool on)
        {
            return SendMessage(MessageType.TurnLive, new byte[] { (byte)(on ? 1 : 0) });
        }

        /// <summary>
        /// The game stops the capture by itself after this many frames; 0 means no limit.
        /// </summary>
        public bool SetMaxCaptureFrameLimit(int frames)
        {
            return SendMessage(MessageType.SetMaxCaptureFrameLimit, BitConverter.GetBytes(frames));
        }

        #endregion Commands

        /// <summary>
        /// An IP address from a setting: the address itself, or the first address of a host name
        /// (IPv4 preferred). Null when there is none.
        /// </summary>
        private static IPAddress ResolveAddress(string host)
        {
            if (string.IsNullOrWhiteSpace(host))
            {
                return null;
            }
            host = host.Trim();

            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return address;
            }
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(host);
                return addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Null when the handshake is accepted, else the reason for refusing it.
        /// </summary>
        private static string CheckHandshake(DataResponse handshake)
        {
            if (handshake == null)
            {
                return "The game closed the connection before its handshake";
            }
            if (handshake.ResponseType != (UInt16)ResponseType.Handshake)
            {
                return string.Format("Expected a handshake, got response type {0}", handshake.ResponseType);
            }
            if (handshake.ApplicationID != NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID)
            {
                return string.Format("Handshake from application {0}, not the profiler's ({1})", handshake.ApplicationID, NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID);
            }
            if (handshake.Version < NetworkProtocol.SUPPORTED_PROTOCOL_VERSION || handshake.Version > NetworkProtocol.NETWORK_PROTOCOL_VERSION)
            {
                return string.Format("The game speaks protocol version {0}; this profiler supports {1} to {2}", handshake.Version, NetworkProtocol.SUPPORTED_PROTOCOL_VERSION, NetworkProtocol.NETWORK_PROTOCOL_VERSION);
            }
            return null;
        }

        private void ReadResponses(Connection connection)
        {
            try
            {
                while (true)
                {
                    DataResponse response = DataResponse.Create(connection.Stream);
                    if (response == null)
                    {
                        break;
                    }
                    ResponseReceived?.Invoke(response);
                }
            }
            catch (Exception e)
            {
                // A closed connection ends the loop quietly; anything else (a broken stream, or a
                // handler that failed on a response) ends the connection and is kept as the error.
                if (current == connection)
                {
                    LastError = IsConnectionError(e) ? "Connection lost: " + Describe(e) : "Response handling failed: " + e;
                }
            }
            Drop(connection);
        }

        /// <summary>
        /// Ends the given connection if it is still the current one, and says so once.
        /// </summary>
        private void Drop(Connection connection)
        {
            if (connection == null)
            {
                return;
            }
            lock (sync)
            {
                if (current != connection)
                {
                    return;
                }
                current = null;
            }
            connection.Close();
            ConnectionChanged?.Invoke(false);
        }

        private static bool IsConnectionError(Exception e)
        {
            if (e is AggregateException)
            {
                return ((AggregateException)e).InnerExceptions.All(IsConnectionError);
            }
            return e is SocketException || e is IOException || e is InvalidDataException || e is ObjectDisposedException || e is InvalidOperationException;
        }

        private static string Describe(Exception e)
        {
            AggregateException aggregate = e as AggregateException;
            if (aggregate != null && aggregate.InnerExceptions.Count == 1)
            {
                return Describe(aggregate.InnerException);
            }
            return e.Message;
        }
    }
}
