using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Profiler.Data;
using Profiler.Network;
using RSG.Transport;
using Xunit;

namespace Profiler.Tests
{
    /// <summary>
    /// The network client against the game stand-in (stubs/GameStandIn) on loopback.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Upper bound for each wait, so a silent game fails the test instead of hanging it.
        /// </summary>
        const int WaitMilliseconds = 10000;

        [Fact]
        public void CaptureFromTheGameHoldsTheThreadsDescriptionsAndFramesItSent()
        {
            GameStandIn.Server game = new GameStandIn.Server();
            // Start(0) returns the port the game listens on, and the client connects to that port.
            Client client = new Client(IPAddress.Loopback, game.Start(0));
            try
            {
                // The callback may run off the test thread. The list and counter are therefore
                // touched only under the list's lock, including when the test reads them after the
                // capture.
                List<DataResponse> responses = new List<DataResponse>();
                int eventFrames = 0;
                ManualResetEvent framesArrived = new ManualResetEvent(false);
                ManualResetEvent captureEnded = new ManualResetEvent(false);
                client.ResponseReceived += response =>
                {
                    lock (responses)
                    {
                        responses.Add(response);
                        // Three threads: nine EventFrames are three frames.
                        if (response.ResponseType == (ushort)ResponseType.EventFrame && ++eventFrames == 9)
                        {
                            framesArrived.Set();
                        }
                    }
                    // captureEnded is set outside the lock, once the response that closes the
                    // capture has already been added to the list.
                    if (response.ResponseType == (ushort)ResponseType.NullFrame)
                    {
                        captureEnded.Set();
                    }
                };

                // If the connection fails, LastError becomes the failure message.
                Assert.True(client.Connect(), client.LastError);
                Assert.True(client.StartCapture());
                Assert.True(framesArrived.WaitOne(WaitMilliseconds), "no frames");
                // The capture is stopped only after at least nine EventFrames have arrived, so
                // each thread has three frames or more.
                Assert.True(client.StopCapture());
                Assert.True(captureEnded.WaitOne(WaitMilliseconds), "no end of capture");

                FrameCollection frames = new FrameCollection();
                lock (responses)
                {
                    // NetworkBandwidthPack makes WPF colours, which do not load under Mono.
                    responses.Where(r => r.ResponseType != (ushort)ResponseType.NetworkBandwidthPack).ToList().ForEach(frames.Add);
                }

                FrameGroup group = Assert.Single(frames.Groups);
                Assert.Equal(new[] { "MainThread", "Subrender Thread", "Dependency 0" }, group.Board.Threads.Select(t => t.Name));
                Assert.Equal(new[] { "AI", "Physics", "Rendering", "CPU Frame", "Update", "Physics Step", "AI Update", "Render Frame", "Draw", "Animation", "Skinning", "SHADOWS Phase", "GBUF Phase", "Game" },
                             group.Board.Board.Select(d => d.Name));

                int frameCount = group.Threads[0].Events.Count;
                Assert.True(frameCount >= 3, "frames: " + frameCount);
                // Every thread ends up with the same number of frames as the main thread.
                Assert.All(group.Threads, thread => Assert.Equal(frameCount, thread.Events.Count));
                Assert.Equal(new[] { "CPU Frame", "Update", "Physics", "Physics Step", "AI", "AI Update" }, group.Threads[0].Events[0].Entries.Select(e => e.Description.Name));
                Assert.Equal(new[] { "Render Frame", "Rendering", "SHADOWS Phase", "Draw", "GBUF Phase", "Draw", "Draw" }, group.Threads[1].Events[0].Entries.Select(e => e.Description.Name));
                Assert.Equal(new[] { "Animation", "Skinning", "Skinning" }, group.Threads[2].Events[0].Entries.Select(e => e.Description.Name));

                // What the HW counter line and summary, resource rows, page faults and draw-call views read.
                Assert.Equal(new[] { "Cycles", "Cache Misses" }, group.HWEventsBoard);
                // The second counter, Cache Misses, grows over the capture on thread 1.
                Assert.True(group.Threads[1].HWEvents.Last().Values[1] > group.Threads[1].HWEvents.First().Values[1]);
                ResourceList textures = Assert.Single(ResourceList.Generate(group.Threads));
                // Distinct and OrderBy keep the check independent of how many accesses arrived.
                // Thread 1 only reads the one texture list, and thread 2 only writes it.
                Assert.Equal(new[] { "1 Read", "2 Write" }, textures.Accesses.Select(a => a.ThreadIndex + " " + a.Access).Distinct().OrderBy(a => a));
                Assert.Equal(frameCount * 3, group.PageFaults.Events.Count);
                Assert.True(group.Board.IsDrawCallStats);
                Assert.Equal("SHADOWS Phase", group.Threads[1].Tags.Tags.OfType<TagDrawcall>().First().RenderPhase.Name);
                Assert.Single(group.Threads[0].Events[0].Tags.OfType<TagImage>());
            }
            finally
            {
                client.Close();
                game.Stop();
            }
        }

        [Fact]
        public async Task HandshakeWithAnUnsupportedProtocolVersionIsRefused()
        {
            // Port 0 lets the system pick a free port, which the client reads back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The "game" sends its handshake, then waits to see the profiler hang up.
                Task<int> game = Task.Run(() =>
                {
                    using (TcpClient connection = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = connection.GetStream();
                        // A handshake one version below SUPPORTED_PROTOCOL_VERSION, which Connect
                        // must refuse.
                        new DataResponse(NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID, (ushort)ResponseType.Handshake, NetworkProtocol.SUPPORTED_PROTOCOL_VERSION - 1, null).Serialize(stream);
                        stream.ReadTimeout = WaitMilliseconds;
                        // Read returns 0 once the client closes its side. Without a close, it
                        // times out and throws, which fails the awaited task.
                        return stream.Read(new byte[1], 0, 1);
                    }
                });
                Client client = new Client(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);

                Assert.False(client.Connect());
                Assert.False(client.IsConnected);
                Assert.Equal(0, await game);
            }
            finally
            {
                // Stopping the listener frees the port even if a check fails.
                listener.Stop();
            }
        }
    }
}
