using Profiler.Data;
using Profiler.NetworkBandwidth;
using RSG.Transport;
using Xunit;

namespace Profiler.Tests
{
    /// <summary>
    /// The bandwidth data a capture group keeps. Under Mono only the paths that read no frame run:
    /// reading a frame makes WPF colours for new categories and recorders, and WPF is missing.
    /// </summary>
    public class NetworkBandwidthTests
    {
        [Fact]
        public void GroupHandsBandwidthPacksToItsDataAndClearEmptiesIt()
        {
            FrameGroup group = new FrameGroup();
            NBData data = group.NetBandwidthData;
            int changes = 0;
            data.Event_OnDataChanged += changed =>
            {
                Assert.Same(data, changed);
                ++changes;
            };

            // With nothing loaded, Clear raises nothing.
            data.Clear();
            Assert.Equal(0, changes);

            group.Add(new DataResponse(NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID, (ushort)ResponseType.NetworkBandwidthPack, NetworkProtocol.NETWORK_PROTOCOL_VERSION, new byte[0]));
            Assert.Single(data.DataResponses);
            Assert.Equal(0, data.FrameCount);
            Assert.Equal(1, changes);

            data.Clear();
            Assert.Empty(data.DataResponses);
            Assert.False(data.IsValidFrame(0));
            Assert.Equal(2, changes);
        }
    }
}
