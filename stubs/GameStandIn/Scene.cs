// Part of GameStandIn, a stand-in for the game (the game itself is not rebuilt here).
// The stand-in's own small "game": three threads, a fixed list of nested events per frame, two
// tags, and the payloads of the responses that report them (the wire format of the profiler's
// protocol).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameStandIn
{
    /// <summary>
    /// What the stand-in reports: its threads, event descriptions, tags and the events of each
    /// frame. Everything is computed from the frame index, so a capture is reproducible.
    /// </summary>
    public static class Scene
    {
        /// <summary>
        /// Ticks per second of every time the stand-in sends (100 ns ticks).
        /// </summary>
        public const long Frequency = 10000000;

        /// <summary>
        /// One frame every 33.3 ms.
        /// </summary>
        public const long FrameTicks = 333333;

        public const int MainThreadIndex = 0;

        public class ThreadInfo
        {
            public UInt64 Id;
            public string Name;
            public byte Flags;
        }

        public static readonly ThreadInfo[] Threads =
        {
            new ThreadInfo { Id = 0x1100, Name = "MainThread", Flags = 0 },
            new ThreadInfo { Id = 0x1200, Name = "Subrender Thread", Flags = 2 },
            new ThreadInfo { Id = 0x1300, Name = "Dependency 0", Flags = 0 },
        };

        public class Description
        {
            public string Name;
            public string Path;
            public int Line;
            public UInt32 Colour;
            public int Category = -1;
            public bool IsCategory;
        }

        const int AI = 0, Physics = 1, Rendering = 2, CpuFrame = 3, Update = 4, PhysicsStep = 5, AIUpdate = 6, RenderFrame = 7, Draw = 8, Animation = 9, Skinning = 10;

        /// <summary>
        /// The event descriptions; an event's description index is its position here.
        /// </summary>
        public static readonly Description[] Descriptions =
        {
            // Categories are their own category; their names are the budget categories.
            new Description { Name = "AI", Path = "", Line = 0, Colour = 0xFFE91E63, Category = AI, IsCategory = true },
            new Description { Name = "Physics", Path = "", Line = 0, Colour = 0xFFFF9800, Category = Physics, IsCategory = true },
            new Description { Name = "Rendering", Path = "", Line = 0, Colour = 0xFF2196F3, Category = Rendering, IsCategory = true },
            new Description { Name = "CPU Frame", Path = "game/main.cpp", Line = 40, Colour = 0xFF9E9E9E },
            new Description { Name = "Update", Path = "game/update.cpp", Line = 12, Colour = 0xFF8BC34A },
            new Description { Name = "Physics Step", Path = "game/physics.cpp", Line = 88, Colour = 0xFFFF9800, Category = Physics },
            new Description { Name = "AI Update", Path = "game/ai.cpp", Line = 23, Colour = 0xFFE91E63, Category = AI },
            new Description { Name = "Render Frame", Path = "game/render.cpp", Line = 15, Colour = 0xFF3F51B5, Category = Rendering },
            new Description { Name = "Draw", Path = "game/render.cpp", Line = 102, Colour = 0xFF00BCD4, Category = Rendering },
            new Description { Name = "Animation", Path = "game/anim.cpp", Line = 31, Colour = 0xFF795548 },
            new Description { Name = "Skinning", Path = "game/anim.cpp", Line = 77, Colour = 0xFFCDDC39 },
        };

        const int CameraPositionTag = 0, ActiveEntitiesTag = 1;
        const byte TagTypeInt32 = 1, TagTypeVec3 = 4;

        /// <summary>
        /// Tag descriptions: name, group, tag type.
        /// </summary>
        public static readonly Tuple<string, string, byte>[] TagDescriptions =
        {
            Tuple.Create("Camera Position", "Camera", TagTypeVec3),
            Tuple.Create("Active Entities", "World", TagTypeInt32),
        };

        public static readonly Tuple<string, string>[] RunEntries =
        {
            Tuple.Create("Version", "GameStandIn 1.0"),
            Tuple.Create("Target Frame Time", "33.3"),
            Tuple.Create("Is Multiplayer", "False"),
        };

        /// <summary>
        /// One event: its description and its interval in ticks.
        /// </summary>
        public struct Event
        {
            public int Description;
            public long Start;
            public long Finish;

            public bool Contains(long time)
            {
                return Start <= time && time < Finish;
            }
        }

        /// <summary>
        /// The events of each thread in a frame, as (description, start, finish) in microseconds
        /// from the frame's start, parents before their children. Entries marked with a negative
        /// finish get a little extra time that changes from frame to frame.
        /// </summary>
        static readonly int[][][] FramePlan =
        {
            // Main Thread
            new[]
            {
                new[] { CpuFrame, 0, 33000 },
                new[] { Update, 500, 18000 },
                new[] { Physics, 1000, -7000 },
                new[] { PhysicsStep, 1000, -7000 },
                new[] { AI, 9000, -14000 },
                new[] { AIUpdate, 9000, -14000 },
            },
            // Render Thread
            new[]
            {
                new[] { RenderFrame, 2000, 30000 },
                new[] { Rendering, 2000, 30000 },
                new[] { Draw, 3000, -8000 },
                new[] { Draw, 10000, -16000 },
                new[] { Draw, 18000, -26000 },
            },
            // Worker Thread 0
            new[]
            {
                new[] { Animation, 1500, 12000 },
                new[] { Skinning, 2000, -5000 },
                new[] { Skinning, 7000, -10000 },
            },
        };

        /// <summary>
        /// The events of one thread in one frame that starts at frameStart.
        /// </summary>
        public static List<Event> FrameEvents(int threadIndex, int frameIndex, long frameStart)
        {
            long extra = (frameIndex * 7 % 5) * 300;
            List<Event> events = new List<Event>();
            foreach (int[] plan in FramePlan[threadIndex])
            {
                long finish = plan[2] < 0 ? -plan[2] + extra : plan[2];
                events.Add(new Event { Description = plan[0], Start = frameStart + plan[1] * 10L, Finish = frameStart + finish * 10L });
            }
            return events;
        }

        /// <summary>
        /// When the thread is switched out in a frame: from the end of its root event to the end
        /// of the frame.
        /// </summary>
        public static Event SwitchedOut(int threadIndex, int frameIndex, long frameStart)
        {
            Event root = FrameEvents(threadIndex, frameIndex, frameStart)[0];
            return new Event { Description = -1, Start = root.Finish, Finish = frameStart + FrameTicks };
        }

        /// <summary>
        /// How deeply the thread's events nest (1 = only root events).
        /// </summary>
        static int MaxDepth(int threadIndex)
        {
            List<Event> events = FrameEvents(threadIndex, 0, 0);
            return events.Max(inner => events.Count(outer => outer.Start <= inner.Start && inner.Finish <= outer.Finish));
        }

        #region Symbols

        const UInt64 ThreadMainAddress = 0x140000100;
        const UInt64 SwitchToThreadAddress = 0x7FF800001000;

        static UInt64 SymbolAddress(int description)
        {
            return 0x140001000UL + (UInt64)description * 0x100;
        }

        /// <summary>
        /// A callstack, innermost first, of the thread at the given time of a frame.
        /// </summary>
        static List<UInt64> CallstackAt(List<Event> events, long time)
        {
            List<UInt64> addresses = events.Where(e => e.Contains(time) && !Descriptions[e.Description].IsCategory).Select(e => SymbolAddress(e.Description)).ToList();
            addresses.Reverse();
            addresses.Add(ThreadMainAddress);
            return addresses;
        }

        #endregion Symbols

        #region Payloads

        static byte[] Build(Action<BinaryWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                write(writer);
            }
            return stream.ToArray();
        }

        public static byte[] ThreadDescriptionBoard()
        {
            return Build(w =>
            {
                w.Write(Threads.Length);
                foreach (ThreadInfo thread in Threads)
                {
                    w.Write(thread.Id);
                    w.Write(thread.Name);
                    w.Write(MaxDepth(Array.IndexOf(Threads, thread)));
                    w.Write("GameStandIn");
                    w.Write("GameStandIn.exe");
                    w.Write(thread.Flags);
                }
            });
        }

        public static byte[] FrameDescriptionBoard()
        {
            return Build(w =>
            {
                w.Write(Frequency);
                w.Write(MainThreadIndex);
                w.Write((byte)0);
                w.Write(Descriptions.Length);
                foreach (Description d in Descriptions)
                {
                    w.Write(d.Name);
                    w.Write(d.Path);
                    w.Write(d.Line);
                    w.Write(d.Colour);
                    w.Write(d.Category);
                    w.Write((byte)(d.IsCategory ? 1 : 0));
                }
                w.Write(TagDescriptions.Length);
                foreach (Tuple<string, string, byte> tag in TagDescriptions)
                {
                    w.Write(tag.Item1);
                    w.Write(tag.Item2);
                    w.Write(tag.Item3);
                    w.Write((byte)0);
                }
                w.Write(RunEntries.Length);
                foreach (Tuple<string, string> entry in RunEntries)
                {
                    w.Write(entry.Item1);
                    w.Write(entry.Item2);
                }
            });
        }

        public static byte[] CallstackDescriptionBoard()
        {
            return Build(w =>
            {
                List<Description> functions = Descriptions.Where(d => !d.IsCategory).ToList();
                w.Write(functions.Count + 2);
                w.Write(ThreadMainAddress);
                w.Write("GameStandIn.exe");
                w.Write("ThreadMain");
                w.Write("game/threads.cpp");
                w.Write(10);
                w.Write(SwitchToThreadAddress);
                w.Write("kernel32.dll");
                w.Write("SwitchToThread");
                w.Write("");
                w.Write(0);
                foreach (Description d in functions)
                {
                    w.Write(SymbolAddress(Array.IndexOf(Descriptions, d)));
                    w.Write("GameStandIn.exe");
                    w.Write("Game::" + d.Name.Replace(" ", ""));
                    w.Write(d.Path);
                    w.Write(d.Line);
                }
            });
        }

        public static byte[] EventFrame(int threadIndex, int frameIndex, long frameStart)
        {
            return Build(w =>
            {
                List<Event> events = FrameEvents(threadIndex, frameIndex, frameStart);
                w.Write(threadIndex);
                w.Write(frameStart);
                w.Write(frameStart + FrameTicks);
                w.Write(events.Count);
                foreach (Event e in events)
                {
                    w.Write(e.Description);
                    w.Write(e.Start);
                    w.Write(e.Finish);
                }
            });
        }

        /// <summary>
        /// The main thread's tags of a frame: the camera moving on a circle, and an entity count.
        /// </summary>
        public static byte[] TagsPack(int frameIndex, long frameStart)
        {
            return Build(w =>
            {
                double angle = frameIndex * 0.05;
                w.Write(MainThreadIndex);
                w.Write(2);
                w.Write(CameraPositionTag);
                w.Write(frameStart + 6000);
                w.Write((float)(100 * Math.Cos(angle)));
                w.Write((float)(100 * Math.Sin(angle)));
                w.Write(25.0f);
                w.Write(ActiveEntitiesTag);
                w.Write(frameStart + 6000);
                w.Write(ActiveEntities(frameIndex));
            });
        }

        static int ActiveEntities(int frameIndex)
        {
            return 200 + frameIndex % 50;
        }

        /// <summary>
        /// The frame's events summed per description and thread, with the entity count as a tag.
        /// </summary>
        public static byte[] LiveDataPack(int frameIndex, long frameStart)
        {
            return Build(w =>
            {
                w.Write(frameIndex);
                w.Write(Threads.Length);
                for (int thread = 0; thread < Threads.Length; ++thread)
                {
                    var sums = FrameEvents(thread, frameIndex, frameStart)
                        .GroupBy(e => e.Description)
                        .Select(g => new { Description = g.Key, Duration = g.Sum(e => e.Finish - e.Start), Calls = g.Count() })
                        .ToList();
                    w.Write(thread);
                    w.Write(sums.Count);
                    foreach (var sum in sums)
                    {
                        w.Write(sum.Description);
                        w.Write(sum.Duration);
                        w.Write(sum.Calls);
                    }
                    if (thread == MainThreadIndex)
                    {
                        w.Write(1);
                        w.Write(TagDescriptions[ActiveEntitiesTag].Item1);
                        w.Write((float)ActiveEntities(frameIndex));
                    }
                    else
                    {
                        w.Write(0);
                    }
                }
            });
        }

        /// <summary>
        /// When each thread was switched out during the capture (one interval per frame).
        /// </summary>
        public static byte[] SynchronizationData(long captureStart, int frameCount)
        {
            return Build(w =>
            {
                w.Write(Threads.Length);
                for (int thread = 0; thread < Threads.Length; ++thread)
                {
                    w.Write(Threads[thread].Id);
                    w.Write((byte)0);
                    w.Write(frameCount);
                    for (int frame = 0; frame < frameCount; ++frame)
                    {
                        Event gap = SwitchedOut(thread, frame, captureStart + frame * FrameTicks);
                        w.Write(gap.Start);
                        w.Write(gap.Finish);
                        w.Write((byte)thread);
                    }
                }
            });
        }

        /// <summary>
        /// The callstacks of one thread: one at every switch-out, and, when sampling, a CPU
        /// sample every millisecond of its frames' root event.
        /// </summary>
        public static byte[] CallstackPack(int threadIndex, long captureStart, int frameCount, bool sampling)
        {
            return Build(w =>
            {
                List<Tuple<long, UInt32, List<UInt64>>> callstacks = new List<Tuple<long, UInt32, List<UInt64>>>();
                for (int frame = 0; frame < frameCount; ++frame)
                {
                    long frameStart = captureStart + frame * FrameTicks;
                    List<Event> events = FrameEvents(threadIndex, frame, frameStart);
                    if (sampling)
                    {
                        for (long time = events[0].Start; time < events[0].Finish; time += Frequency / 1000)
                        {
                            callstacks.Add(Tuple.Create(time, Protocol.ModeCpuSampling, CallstackAt(events, time)));
                        }
                    }
                    Event gap = SwitchedOut(threadIndex, frame, frameStart);
                    callstacks.Add(Tuple.Create(gap.Start, Protocol.ModeContextSwitch, new List<UInt64> { SwitchToThreadAddress, ThreadMainAddress }));
                }

                w.Write(Threads[threadIndex].Id);
                w.Write(callstacks.Count);
                foreach (Tuple<long, UInt32, List<UInt64>> callstack in callstacks)
                {
                    w.Write(callstack.Item1);
                    w.Write(callstack.Item2);
                    w.Write((byte)callstack.Item3.Count);
                    callstack.Item3.ForEach(w.Write);
                }
            });
        }

        #endregion Payloads
    }
}
