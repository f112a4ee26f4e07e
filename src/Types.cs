/*
 * Shared vocabulary for the profiler's messaging: command and response kinds, protocol version
 * constants, and the delegate shapes for clearing frames, applying filters and changing the
 * selected tree node.
 */
using System;
using System.Collections.Generic;

namespace Profiler
{
    /// <summary>
    /// Values are implicit and start at 0 in declaration order, so inserting or reordering a member
    /// changes the number of every member after it.
    /// </summary>
    public enum MessageType
    {
        // Commands
        Start,
        Stop,
        TurnSampling,
        StartMode,
        StartModeExt,
        TurnLive,
        Cancel,
        SetMaxCaptureFrameLimit,
        SetRootPassword,
    }

    /// <summary>
    /// Also numbered implicitly from 0; LEGACY_VariablesPack keeps its slot, and removing it would
    /// shift every later value down by one.
    /// </summary>
    public enum ResponseType
    {
        // Parsing
        FrameDescriptionBoard,
        EventFrame,
        SamplingFrame,
        NullFrame,
        ReportProgress,
        Handshake,
        LEGACY_VariablesPack,
        SynchronizationData,
        TagsPack,
        CallstackDescriptionBoard,
        CallstackPack,
        HWEventsDescriptionBoard,
        HWEventsPack,
        LiveDataPack,
        ResourcePack,
        NetworkBandwidthLive,
        NetworkBandwidthPack,
        ThreadDescriptionBoard,
        PageFaultsPack,
    }

    /// <summary>
    /// A struct that holds only constants, so its values are read through the type name without any
    /// instance.
    /// </summary>
    public struct NetworkProtocol
    {
        public const UInt32 NETWORK_PROTOCOL_VERSION_8 = 8;
        public const UInt32 NETWORK_PROTOCOL_VERSION_9 = 9;
        public const UInt32 NETWORK_PROTOCOL_VERSION_10 = 10;
        public const UInt32 NETWORK_PROTOCOL_VERSION_11 = 11;
        public const UInt32 NETWORK_PROTOCOL_VERSION_12 = 12;
        public const UInt32 NETWORK_PROTOCOL_VERSION_13 = 13;
        public const UInt32 NETWORK_PROTOCOL_VERSION_14 = 14;
        public const UInt32 NETWORK_PROTOCOL_VERSION_15 = 15;
        public const UInt32 NETWORK_PROTOCOL_VERSION_16 = 16;
        public const UInt32 NETWORK_PROTOCOL_VERSION_17 = 17;
        public const UInt32 NETWORK_PROTOCOL_VERSION_18 = 18;
        public const UInt32 NETWORK_PROTOCOL_VERSION_19 = 19;
        public const UInt32 NETWORK_PROTOCOL_VERSION_20 = 20;
        public const UInt32 NETWORK_PROTOCOL_VERSION_21 = 21;
        public const UInt32 NETWORK_PROTOCOL_VERSION_22 = 22;
        public const UInt32 NETWORK_PROTOCOL_VERSION_23 = 23;
        public const UInt32 NETWORK_PROTOCOL_VERSION_24 = 24;
        public const UInt32 NETWORK_PROTOCOL_VERSION_25 = 25;
        public const UInt32 NETWORK_PROTOCOL_VERSION_26 = 26;
        public const UInt32 NETWORK_PROTOCOL_VERSION_27 = 27;
        public const UInt32 NETWORK_PROTOCOL_VERSION_28 = 28;
        public const UInt32 NETWORK_PROTOCOL_VERSION_29 = 29;
        /// <summary>
        /// The current version aliases the highest constant, 29; raising it means adding a new
        /// constant and pointing this at it.
        /// </summary>
        public const UInt32 NETWORK_PROTOCOL_VERSION = NETWORK_PROTOCOL_VERSION_29; // 29 - Memory callstacks
        /// <summary>
        /// Set to 8, the oldest version constant listed.
        /// </summary>
        public const UInt32 SUPPORTED_PROTOCOL_VERSION = NETWORK_PROTOCOL_VERSION_8;
        public const UInt16 ROCKY_PROFILER_APPLICATION_ID = 0;
    }

    public delegate void ClearAllFramesHandler();
    /// <summary>
    /// Receives the set of objects to filter by together with a mode value.
    /// </summary>
    public delegate void ApplyFilterEventHandler(HashSet<object> filter, FilterMode mode);
    public delegate void ApplyDescriptionFilterEventHandler(HashSet<object> filter);
    public delegate void SelectedTreeNodeChangedHandler(Data.Frame frame, Data.BaseTreeNode node);
}
