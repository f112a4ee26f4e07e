using System;
using System.Collections.Generic;
using System.IO;
using Profiler.Data;
using RSG.Transport;

namespace Profiler.Tests
{
    /// <summary>
    /// Builds the responses of one capture in the wire format the Profiler.Data readers read.
    /// Times are given in milliseconds; the board's clock has 10,000 ticks per millisecond (the
    /// game stand-in's frequency, since the frequency is global). Thread i has id i + 1.
    /// </summary>
    public class CaptureBuilder
    {
        public const long TicksPerMs = 10000;

        public List<DataResponse> Responses { get; } = new List<DataResponse>();

        /// <summary>
        /// A response whose payload the writer writes.
        /// </summary>
        public CaptureBuilder Add(ResponseType type, Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            write(writer);
            writer.Flush();
            Responses.Add(new DataResponse(NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID, (ushort)type, NetworkProtocol.NETWORK_PROTOCOL_VERSION, stream.ToArray()));
            return this;
        }

        public CaptureBuilder Threads(params string[] names)
        {
            return Add(ResponseType.ThreadDescriptionBoard, w =>
            {
                w.Write(names.Length);
                for (int i = 0; i < names.Length; ++i)
                {
                    w.Write((ulong)(i + 1));
                    w.Write(names[i]);
                    w.Write(0);
                    w.Write("Game");
                    w.Write("Game.exe");
                    w.Write((byte)0);
                }
            });
        }

        /// <summary>
        /// The description board with thread 0 as the main thread. A description's Category is
        /// the index of its category's description, or -1.
        /// </summary>
        public CaptureBuilder Board((string Name, int Category, bool IsCategory)[] descriptions, (string Name, TagType Type)[] tags, params (string Name, string Value)[] run)
        {
            return Add(ResponseType.FrameDescriptionBoard, w =>
            {
                w.Write(TicksPerMs * 1000);
                w.Write(0);
                w.Write((byte)0);
                w.Write(descriptions.Length);
                foreach (var d in descriptions)
                {
                    w.Write(d.Name);
                    w.Write("game.cpp");
                    w.Write(1);
                    w.Write(0xFF808080u);
                    w.Write(d.Category);
                    w.Write((byte)(d.IsCategory ? 1 : 0));
                }
                w.Write(tags.Length);
                foreach (var t in tags)
                {
                    w.Write(t.Name);
                    w.Write("Group");
                    w.Write((byte)t.Type);
                    w.Write((byte)0);
                }
                w.Write(run.Length);
                foreach (var r in run)
                {
                    w.Write(r.Name);
                    w.Write(r.Value);
                }
            });
        }

        /// <summary>
        /// Tags of a thread; each writes its value in its description's type.
        /// </summary>
        public CaptureBuilder Tags(int thread, params (int Tag, double Time, Action<BinaryWriter> Value)[] tags)
        {
            return Add(ResponseType.TagsPack, w =>
            {
                w.Write(thread);
                w.Write(tags.Length);
                foreach (var t in tags)
                {
                    w.Write(t.Tag);
                    w.Write(Ticks(t.Time));
                    t.Value(w);
                }
            });
        }

        /// <summary>
        /// A frame of a thread with its entries, each (description, start, finish).
        /// </summary>
        public CaptureBuilder Frame(int thread, double start, double finish, params (int Description, double Start, double Finish)[] entries)
        {
            return Add(ResponseType.EventFrame, w =>
            {
                w.Write(thread);
                w.Write(Ticks(start));
                w.Write(Ticks(finish));
                w.Write(entries.Length);
                foreach (var e in entries)
                {
                    w.Write(e.Description);
                    w.Write(Ticks(e.Start));
                    w.Write(Ticks(e.Finish));
                }
            });
        }

        /// <summary>
        /// The group the responses make, read as the program reads them.
        /// </summary>
        public FrameGroup Build()
        {
            FrameCollection frames = new FrameCollection();
            Responses.ForEach(frames.Add);
            return frames.Groups[0];
        }

        public static long Ticks(double ms)
        {
            return (long)Math.Round(ms * TicksPerMs);
        }
    }
}
