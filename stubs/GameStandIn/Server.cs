// Part of GameStandIn, a stand-in for the game (the game itself is not rebuilt here).
// The game's profiler server: listens on loopback, sends the handshake to each profiler that
// connects and answers its commands with captures of the Scene.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RSG.Transport;

namespace GameStandIn
{
    /// <summary>
    /// Listens on loopback for the profiler. Each connection is answered on its own threads; see
    /// Session for the commands it understands.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// The profiler's port (the default of CaptureSettings.ServerPort in src/CaptureSettings.cs).
        /// </summary>
        public const int DefaultPort = 31313;

        /// <summary>
        /// The game's performance counter, in Scene.Frequency ticks: it starts near zero with the
        /// game, so the times of a capture stay small.
        /// </summary>
        internal readonly Stopwatch Clock = Stopwatch.StartNew();

        private readonly object sync = new object();
        private readonly List<Session> sessions = new List<Session>();
        private TcpListener listener;
        private Thread acceptThread;

        /// <summary>
        /// The port listened on, once started.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Told what happens (connections, commands, captures); null for silence.
        /// </summary>
        public Action<string> Log { get; set; }

        /// <summary>
        /// Starts listening on IPAddress.Loopback at the given port (0 picks a free one) and
        /// returns the port bound.
        /// </summary>
        public int Start(int port)
        {
            lock (sync)
            {
                if (listener != null)
                {
                    throw new InvalidOperationException("The server is already running");
                }
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;

                TcpListener listening = listener;
                acceptThread = new Thread(() => Accept(listening));
                acceptThread.IsBackground = true;
                acceptThread.Name = "GameStandIn accept";
                acceptThread.Start();
            }
            Write("Listening on {0}:{1}", IPAddress.Loopback, Port);
            return Port;
        }

        /// <summary>
        /// Stops listening and closes every connection.
        /// </summary>
        public void Stop()
        {
            Thread accepting;
            List<Session> open;
            lock (sync)
            {
                if (listener == null)
                {
                    return;
                }
                listener.Stop();
                listener = null;
                accepting = acceptThread;
                acceptThread = null;
                open = new List<Session>(sessions);
                sessions.Clear();
            }
            open.ForEach(s => s.Close());
            accepting.Join(1000);
        }

        private void Accept(TcpListener listening)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listening.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    // Stop closed the listener.
                    return;
                }

                Session session = new Session(client, this);
                lock (sync)
                {
                    if (listener != listening)
                    {
                        client.Close();
                        return;
                    }
                    sessions.Add(session);
                }
                session.Run();
            }
        }

        internal void Remove(Session session)
        {
            lock (sync)
            {
                sessions.Remove(session);
            }
        }

        internal void Write(string format, params object[] args)
        {
            Log?.Invoke(string.Format(format, args));
        }
    }

    /// <summary>
    /// One profiler's connection. Sends the handshake, then reads commands: Start begins a
    /// capture: the description boards, then a frame every FrameTicks (an EventFrame,
    /// HWEventsPack and ResourcePack per thread, the main and render threads' TagsPacks, plus a
    /// LiveDataPack while live is on) until Stop or the frame limit, then
    /// SynchronizationData, a CallstackPack per thread, a PageFaultsPack, a NetworkBandwidthPack
    /// and a NullFrame.
    /// Cancel ends the capture without that tail.
    /// </summary>
    internal class Session
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly Server server;
        private readonly object sendLock = new object();
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private readonly string name;

        private Thread captureThread;
        private volatile bool stopRequested;
        private volatile bool cancelRequested;
        private volatile bool live;
        private volatile bool sampling;
        private volatile int frameLimit;
        private volatile bool closed;

        public Session(TcpClient client, Server server)
        {
            this.client = client;
            this.server = server;
            client.NoDelay = true;
            stream = client.GetStream();
            name = client.Client.RemoteEndPoint.ToString();
        }

        public void Run()
        {
            server.Write("{0}: connected", name);
            if (!Send(Response.Handshake, null))
            {
                return;
            }
            Thread reader = new Thread(ReadCommands);
            reader.IsBackground = true;
            reader.Name = "GameStandIn commands " + name;
            reader.Start();
        }

        public void Close()
        {
            closed = true;
            stopRequested = true;
            cancelRequested = true;
            wake.Set();
            client.Close();
        }

        private void ReadCommands()
        {
            try
            {
                DataResponse message;
                while (!closed && (message = DataResponse.Create(stream)) != null)
                {
                    try
                    {
                        Handle((Command)message.ResponseType, message.Reader);
                    }
                    catch (EndOfStreamException)
                    {
                        server.Write("{0}: command {1} with a short payload, ignored", name, message.ResponseType);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidDataException)
            {
                // The profiler went away.
            }
            server.Write("{0}: disconnected", name);
            Close();
            server.Remove(this);
        }

        private void Handle(Command command, BinaryReader payload)
        {
            switch (command)
            {
                case Command.Start:
                    StartCapture();
                    break;
                case Command.Stop:
                    server.Write("{0}: Stop", name);
                    stopRequested = true;
                    wake.Set();
                    break;
                case Command.Cancel:
                    server.Write("{0}: Cancel", name);
                    cancelRequested = true;
                    wake.Set();
                    break;
                case Command.TurnLive:
                    live = payload.ReadByte() != 0;
                    server.Write("{0}: live {1}", name, live ? "on" : "off");
                    break;
                case Command.TurnSampling:
                    sampling = payload.ReadByte() != 0;
                    server.Write("{0}: sampling {1}", name, sampling ? "on" : "off");
                    break;
                case Command.SetMaxCaptureFrameLimit:
                    frameLimit = payload.ReadInt32();
                    server.Write("{0}: frame limit {1}", name, frameLimit);
                    break;
                default:
                    server.Write("{0}: unknown command {1}", name, (int)command);
                    break;
            }
        }

        private void StartCapture()
        {
            if (captureThread != null && captureThread.IsAlive)
            {
                server.Write("{0}: Start ignored, a capture is running", name);
                return;
            }
            server.Write("{0}: Start", name);
            stopRequested = false;
            cancelRequested = false;
            wake.Reset();
            captureThread = new Thread(Capture);
            captureThread.IsBackground = true;
            captureThread.Name = "GameStandIn capture " + name;
            captureThread.Start();
        }

        private void Capture()
        {
            long captureStart = server.Clock.Elapsed.Ticks;
            bool sampled = sampling;
            bool sent = Send(Response.ThreadDescriptionBoard, Scene.ThreadDescriptionBoard())
                && Send(Response.FrameDescriptionBoard, Scene.FrameDescriptionBoard())
                && Send(Response.CallstackDescriptionBoard, Scene.CallstackDescriptionBoard())
                && Send(Response.HWEventsDescriptionBoard, Scene.HWEventsDescriptionBoard());

            int frames = 0;
            DateTime due = DateTime.UtcNow;
            while (sent && !stopRequested && !cancelRequested && (frameLimit <= 0 || frames < frameLimit))
            {
                long frameStart = captureStart + frames * Scene.FrameTicks;
                for (int thread = 0; sent && thread < Scene.Threads.Length; ++thread)
                {
                    sent = Send(Response.EventFrame, Scene.EventFrame(thread, frames, frameStart))
                        && Send(Response.HWEventsPack, Scene.HWEventsPack(thread, frames, frameStart))
                        && Send(Response.ResourcePack, Scene.ResourcePack(thread, frames, frameStart));
                }
                sent = sent && Send(Response.TagsPack, Scene.TagsPack(frames, frameStart))
                    && Send(Response.TagsPack, Scene.RenderTagsPack(frames, frameStart));
                if (sent && live)
                {
                    sent = Send(Response.LiveDataPack, Scene.LiveDataPack(frames, frameStart));
                }
                sampled |= sampling;
                ++frames;

                due += TimeSpan.FromTicks(Scene.FrameTicks);
                TimeSpan wait = due - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                {
                    wake.WaitOne(wait);
                }
            }

            if (!sent || cancelRequested)
            {
                server.Write("{0}: capture cancelled after {1} frames", name, frames);
                return;
            }

            sent = Send(Response.SynchronizationData, Scene.SynchronizationData(captureStart, frames));
            for (int thread = 0; sent && thread < Scene.Threads.Length; ++thread)
            {
                sent = Send(Response.CallstackPack, Scene.CallstackPack(thread, captureStart, frames, sampled));
            }
            sent = sent && Send(Response.PageFaultsPack, Scene.PageFaultsPack(captureStart, frames))
                && Send(Response.NetworkBandwidthPack, Scene.NetworkBandwidthPack(frames))
                && Send(Response.NullFrame, null);
            server.Write("{0}: capture of {1} frames {2}", name, frames, sent ? "sent" : "broken off");
        }

        /// <summary>
        /// Sends one response in one write. Returns false when the connection is gone.
        /// </summary>
        private bool Send(Response type, byte[] payload)
        {
            MemoryStream buffer = new MemoryStream();
            new DataResponse(Protocol.ApplicationID, (UInt16)type, Protocol.Version, payload).Serialize(buffer);
            try
            {
                lock (sendLock)
                {
                    stream.Write(buffer.GetBuffer(), 0, (int)buffer.Length);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                Close();
                return false;
            }
        }
    }
}
