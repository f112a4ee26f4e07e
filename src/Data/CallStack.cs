/*
 * Holds the sampled callstacks of one thread, read from a DataResponse stream. The CallstackPack
 * constructor reads only the thread header. The callstack records that follow stay in the stream
 * until Callstacks is first read; Load then decodes them under a lock, sorts them and marks the
 * pack loaded. Each Callstack decodes its timestamp, sampling mode and address list, mapping
 * addresses to descriptions from the group's CallstackDescriptionBoard. Because decoding is
 * deferred, nothing else may advance Response.Reader between construction and the first Callstacks
 * access.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using RSG.Transport;

namespace Profiler.Data
{
    public class CallstackPack
    {
        public int ThreadIndex { get; private set; }
        public ulong ThreadID { get; private set; }
        public DataResponse Response { get; private set; }
        public FrameGroup Group { get; private set; }

        List<Callstack> callstacks;

        public List<Callstack> Callstacks
        {
            get
            {
                // Every access goes through Load, which does nothing once the pack is loaded, so
                // callers get the same list instance each time.
                Load();
                return callstacks;
            }
        }

        bool isLoaded = false;
        /// <summary>
        /// Lock object for Load, so concurrent first accesses decode the stream only once.
        /// </summary>
        object loading = new object();

        void Load()
        {
            lock (loading)
            {
                if (!isLoaded && Response != null)
                {
                    // The record count is an Int32 read at the current reader position, followed
                    // by that many Callstack records read back to back.
                    int count = Response.Reader.ReadInt32();
                    callstacks = new List<Callstack>(count);
                    for (int i = 0; i < count; i++)
                    {
                        callstacks.Add(new Callstack(Group.CallstackBoard, Response, ThreadIndex));
                    }
                    // List.Sort uses the default comparer, so the order comes from the comparison
                    // Callstack inherits from Timestamp.
                    callstacks.Sort();
                    isLoaded = true;
                }
            }
        }

        public CallstackPack(DataResponse response, FrameGroup group)
        {
            Group = group;
            Response = response;
            // From protocol 25 on, the stream sends a 64-bit thread ID and the index is found
            // through the board. Older streams send the Int32 thread index, and the ID is taken
            // from the board's thread list.
            if (response.Version >= NetworkProtocol.NETWORK_PROTOCOL_VERSION_25)
            {
                ThreadID = response.Reader.ReadUInt64();
                var description = group.Board.FindThread(ThreadID);
                ThreadIndex = description.ThreadIndex;
            }
            else
            {
                ThreadIndex = response.Reader.ReadInt32();
                ThreadID = group.Board.Threads[ThreadIndex].ThreadID;
            }

        }

        /// <summary>
        /// Builds an empty pack that is already marked loaded, so Load never touches a stream and
        /// Callstacks returns an empty list.
        /// </summary>
        public CallstackPack(FrameGroup group, int threadIndex)
        {
            Group = group;
            ThreadIndex = threadIndex;
            callstacks = new List<Callstack>();
            isLoaded = true;
        }

        public class Callstack : Timestamp
        {
            public SamplingDescription Description
            {
                get
                {
                    // Addresses[0] is the entry the constructor flags as terminal. A callstack
                    // with no addresses reports the shared unresolved description.
                    if (Addresses.Count > 0)
                    {
                        return Addresses[0];
                    }
                    return SamplingDescription.UnresolvedDescription;
                }
            }
            public List<SamplingDescription> Addresses { get; set; }
            public uint Mode { get; set; }
            public CallstackType Type { get; private set; }
            Color color = Colors.Transparent;

            public Color Color
            {
                get
                {
                    // Transparent stands for no override, so an assigned color wins only when it
                    // is not Transparent. Assigning Transparent brings back the color chosen by
                    // Type.
                    if (color != Colors.Transparent)
                    {
                        return color;
                    }

                    switch (Type)
                    {
                        case CallstackType.SwitchContext:
                            return Colors.Purple;
                        case CallstackType.Sample:
                            return Colors.Red;
                        case CallstackType.ScriptSample:
                            return Colors.Azure;
                        case CallstackType.Memory:
                            return Colors.Orange;
                        case CallstackType.PageFault:
                            return Colors.Orange;
                        default:
                            return Colors.White;
                    }
                }

                set
                {
                    color = value;
                }
            }

            public int ThreadIndex { get; set; }

            public Callstack(CallstackDescriptionBoard board, DataResponse response, int threadIndex)
            {
                this.ThreadIndex = threadIndex;
                ReadTimestamp(response.Reader);
                // The mode word is present only in protocol 16 and later.
                if (response.Version >= NetworkProtocol.NETWORK_PROTOCOL_VERSION_16)
                {
                    Mode = response.Reader.ReadUInt32();
                }
                else
                {
                    Mode = (uint)PROFILER_SAMPLING_MODE.PROFILER_SAMPLING_CPU_SAMPLING; // old presets wont have mode, so make it a cpu sample
                }

                // The first matching flag in this order decides the type. For example, a mode with
                // both the context-switch and CPU-sampling bits becomes SwitchContext, and a mode
                // with none of the five flags gives None.
                if ((Mode & (uint)PROFILER_SAMPLING_MODE.PROFILER_SAMPLING_CONTEXT_SWITCH) != 0)
                {
                    Type = CallstackType.SwitchContext;
                }
                else
                    if ((Mode & (uint)PROFILER_SAMPLING_MODE.PROFILER_SAMPLING_CPU_SAMPLING) != 0)
                {
                    Type = CallstackType.Sample;
                }
                else
                    if ((Mode & (uint)PROFILER_SAMPLING_MODE.PROFILER_SAMPLING_SCRIPT_CALLSTACK) != 0)
                {
                    Type = CallstackType.ScriptSample;
                }
                else
                    if ((Mode & (uint)PROFILER_SAMPLING_MODE.PROFILER_SAMPLING_MEMORY) != 0)
                {
                    Type = CallstackType.Memory;
                }
                else
                    if ((Mode & (uint)PROFILER_SAMPLING_MODE.PROFILER_SAMPLING_PAGE_FAULT) != 0)
                {
                    Type = CallstackType.PageFault;
                }
                else
                {
                    Type = CallstackType.None;
                }

                // The address count is a single byte, so a callstack holds at most 255 addresses.
                byte count = response.Reader.ReadByte();
                Addresses = new List<SamplingDescription>(count);
                for (byte i = 0; i < count; i++)
                {
                    UInt64 address = response.Reader.ReadUInt64();
                    SamplingDescription description = null;
                    // Known addresses reuse the board's description object; unknown ones get a new
                    // description built from the raw address.
                    if (board.DescriptionBoard.Descriptions.TryGetValue(address, out description))
                    {
                        Addresses.Add(description);
                    }
                    else
                    {
                        Addresses.Add(new SamplingDescription(address));
                    }
                }

                if (Addresses.Count > 0)
                {
                    // Board descriptions are shared objects, so this flag stays set on that
                    // description for every callstack that references it.
                    Addresses[0].IsTerminal = true;
                }
            }

            public override string ToString()
            {
                // Lists the names from Addresses[0] onward, one per line, with no trailing
                // newline.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < Addresses.Count; i++)
                {
                    SamplingDescription description = Addresses[i];
                    if (i != 0)
                    {
                        sb.AppendLine();
                    }
                    sb.Append(description.Name);
                }
                return sb.ToString();
            }
        }
    }
}
