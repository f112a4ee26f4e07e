// Part of GameStandIn, a stand-in for the game (the game itself is not rebuilt here).
// The numbers of the profiler's protocol, as the game knows them.
using System;

namespace GameStandIn
{
    /// <summary>
    /// Commands from the profiler. Mirrors Profiler.MessageType in src/Types.cs (numbers must match).
    /// </summary>
    internal enum Command : UInt16
    {
        Start = 0,
        Stop = 1,
        TurnSampling = 2,
        TurnLive = 5,
        Cancel = 6,
        SetMaxCaptureFrameLimit = 7,
    }

    /// <summary>
    /// Responses to the profiler. Mirrors Profiler.ResponseType in src/Types.cs (numbers must match).
    /// </summary>
    internal enum Response : UInt16
    {
        FrameDescriptionBoard = 0,
        EventFrame = 1,
        SamplingFrame = 2,
        NullFrame = 3,
        ReportProgress = 4,
        Handshake = 5,
        LEGACY_VariablesPack = 6,
        SynchronizationData = 7,
        TagsPack = 8,
        CallstackDescriptionBoard = 9,
        CallstackPack = 10,
        HWEventsDescriptionBoard = 11,
        HWEventsPack = 12,
        LiveDataPack = 13,
        ResourcePack = 14,
        NetworkBandwidthLive = 15,
        NetworkBandwidthPack = 16,
        ThreadDescriptionBoard = 17,
        PageFaultsPack = 18,
    }

    internal static class Protocol
    {
        /// <summary>
        /// The version the game speaks (NetworkProtocol.NETWORK_PROTOCOL_VERSION in src/Types.cs).
        /// </summary>
        public const UInt32 Version = 29;

        /// <summary>
        /// NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID in src/Types.cs.
        /// </summary>
        public const UInt16 ApplicationID = 0;

        /// <summary>
        /// PROFILER_SAMPLING mode bits of a callstack.
        /// </summary>
        public const UInt32 ModeContextSwitch = 0x1;
        public const UInt32 ModeCpuSampling = 0x10;
    }
}
