// Part of GameStandIn, a stand-in for the game (the game itself is not rebuilt here).
// The stand-in's own small "game": three threads, a fixed list of nested events per frame, a few
// tags, hardware counters, resource uses, page faults and network traffic, and the payloads of
// the responses that report them (the wire format of the profiler's protocol).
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

        const int AI = 0, Physics = 1, Rendering = 2, CpuFrame = 3, Update = 4, PhysicsStep = 5, AIUpdate = 6, RenderFrame = 7, Draw = 8, Animation = 9, Skinning = 10, Shadows = 11, GBuffer = 12, Game = 13;
        const int RenderThreadIndex = 1, WorkerThreadIndex = 2;

        /// <summary>
        /// The event descriptions; an event's description index is its position here.
        /// </summary>
        public static readonly Description[] Descriptions =
        {
            // Categories are their own category; their names are the budget categories.
            new Description { Name = "AI", Path = "", Line = 0, Colour = 0xFFE91E63, Category = AI, IsCategory = true },
            new Description { Name = "Physics", Path = "", Line = 0, Colour = 0xFFFF9800, Category = Physics, IsCategory = true },
            new Description { Name = "Rendering", Path = "", Line = 0, Colour = 0xFF2196F3, Category = Rendering, IsCategory = true },
            new Description { Name = "CPU Frame", Path = "game/main.cpp", Line = 40, Colour = 0xFF9E9E9E, Category = Game },
            new Description { Name = "Update", Path = "game/update.cpp", Line = 12, Colour = 0xFF8BC34A, Category = Game },
            new Description { Name = "Physics Step", Path = "game/physics.cpp", Line = 88, Colour = 0xFFFF9800, Category = Physics },
            new Description { Name = "AI Update", Path = "game/ai.cpp", Line = 23, Colour = 0xFFE91E63, Category = AI },
            new Description { Name = "Render Frame", Path = "game/render.cpp", Line = 15, Colour = 0xFF3F51B5, Category = Rendering },
            new Description { Name = "Draw", Path = "game/render.cpp", Line = 102, Colour = 0xFF00BCD4, Category = Rendering },
            new Description { Name = "Animation", Path = "game/anim.cpp", Line = 31, Colour = 0xFF795548, Category = Game },
            new Description { Name = "Skinning", Path = "game/anim.cpp", Line = 77, Colour = 0xFFCDDC39, Category = Game },
            // Render phases: the draw-call view groups them by "SHADOWS" and "GBUF" in their names.
            new Description { Name = "SHADOWS Phase", Path = "game/render.cpp", Line = 60, Colour = 0xFF607D8B, Category = Rendering },
            new Description { Name = "GBUF Phase", Path = "game/render.cpp", Line = 80, Colour = 0xFF009688, Category = Rendering },
            new Description { Name = "Game", Path = "", Line = 0, Colour = 0xFF4CAF50, Category = Game, IsCategory = true },
        };

        const int CameraPositionTag = 0, ActiveEntitiesTag = 1, DrawCallTag = 2, ScreenshotTag = 3;
        const byte TagTypeInt32 = 1, TagTypeVec3 = 4, TagTypeDrawcall = 6, TagTypeImage = 7;

        /// <summary>
        /// Tag descriptions: name, group, tag type.
        /// </summary>
        public static readonly Tuple<string, string, byte>[] TagDescriptions =
        {
            Tuple.Create("Camera Position", "Camera", TagTypeVec3),
            Tuple.Create("Active Entities", "World", TagTypeInt32),
            Tuple.Create("Draw Call", "Render", TagTypeDrawcall),
            Tuple.Create("Screenshot", "Render", TagTypeImage),
        };

        /// <summary>
        /// Who uses the "Textures" resource: thread, the events in which it does, and how
        /// (Profiler.Data.ResourceAccess: 1 read, 2 write).
        /// </summary>
        static readonly int[][] TextureUses = { new[] { RenderThreadIndex, Draw, 1 }, new[] { WorkerThreadIndex, Skinning, 2 } };

        /// <summary>
        /// The network categories, each its name followed by its recorders' names.
        /// </summary>
        static readonly string[][] NetCategories = { new[] { "Entities", "Player", "Vehicles" }, new[] { "Events", "Chat" } };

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
                new[] { Shadows, 3000, 9500 },
                new[] { Draw, 3000, -8000 },
                new[] { GBuffer, 10000, 29000 },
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
                w.Write((byte)1); // draw-call statistics on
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
        /// The main thread's tags of a frame: the camera moving on a circle, an entity count and the
        /// screenshot.
        /// </summary>
        public static byte[] TagsPack(int frameIndex, long frameStart)
        {
            return Build(w =>
            {
                double angle = frameIndex * 0.05;
                w.Write(MainThreadIndex);
                w.Write(3);
                w.Write(CameraPositionTag);
                w.Write(frameStart + 6000);
                w.Write((float)(100 * Math.Cos(angle)));
                w.Write((float)(100 * Math.Sin(angle)));
                w.Write(25.0f);
                w.Write(ActiveEntitiesTag);
                w.Write(frameStart + 6000);
                w.Write(ActiveEntities(frameIndex));
                w.Write(ScreenshotTag);
                w.Write(frameStart + 6000);
                w.Write(Screenshot.Length);
                w.Write(Screenshot);
            });
        }

        /// <summary>
        /// The render thread's tags of a frame: a draw call at the start of each Draw, in the
        /// render phase around it.
        /// </summary>
        public static byte[] RenderTagsPack(int frameIndex, long frameStart)
        {
            return Build(w =>
            {
                List<Event> events = FrameEvents(RenderThreadIndex, frameIndex, frameStart);
                List<Event> draws = events.Where(e => e.Description == Draw).ToList();
                w.Write(RenderThreadIndex);
                w.Write(draws.Count);
                for (int index = 0; index < draws.Count; ++index)
                {
                    Event draw = draws[index];
                    w.Write(DrawCallTag);
                    w.Write(draw.Start + 100);
                    w.Write((byte)(index % 2 == 0 ? 1 : 3)); // Indexed, IndexedInstanced
                    w.Write((UInt32)(1000 * (index + 1) + frameIndex % 100));
                    w.Write((UInt64)(100 + index));
                    w.Write(10.0f * index);
                    w.Write(0.0f);
                    w.Write(5.0f);
                    w.Write(events.First(e => (e.Description == Shadows || e.Description == GBuffer) && e.Contains(draw.Start)).Description);
                }
            });
        }

        /// <summary>
        /// The screenshot: a blank grey 16x9 PNG (8-bit greyscale).
        /// </summary>
        static readonly byte[] Screenshot =
        {
            0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
            0x00, 0x00, 0x00, 0x10, 0x00, 0x00, 0x00, 0x09, 0x08, 0x00, 0x00, 0x00, 0x00, 0x1E, 0x41, 0xF3,
            0xEE, 0x00, 0x00, 0x00, 0x0F, 0x49, 0x44, 0x41, 0x54, 0x78, 0xDA, 0x63, 0x68, 0x40, 0x03, 0x0C,
            0x83, 0x44, 0x00, 0x00, 0x85, 0xD4, 0x48, 0x01, 0xB5, 0x08, 0xDD, 0xD4, 0x00, 0x00, 0x00, 0x00,
            0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82,
        };

        static int ActiveEntities(int frameIndex)
        {
            return 200 + frameIndex % 50;
        }

        /// <summary>
        /// The frame's events summed per description and thread, with the entity count as a tag on
        /// the frames where a new run of it starts, as the game reports an event.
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
                    if (thread == MainThreadIndex && frameIndex % 50 == 0)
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

        public static byte[] HWEventsDescriptionBoard()
        {
            return Build(w =>
            {
                w.Write(2);
                w.Write("Cycles");
                w.Write("Cache Misses");
            });
        }

        /// <summary>
        /// The counters of one thread, sampled every millisecond of a frame. They grow only while
        /// the thread's root event runs: 3 cycles a nanosecond, and a cache miss every 20 ticks
        /// more on each later thread.
        /// </summary>
        public static byte[] HWEventsPack(int threadIndex, int frameIndex, long frameStart)
        {
            return Build(w =>
            {
                Event root = FrameEvents(threadIndex, frameIndex, frameStart)[0];
                long busyPerFrame = root.Finish - root.Start;
                w.Write(threadIndex);
                w.Write((int)(FrameTicks / (Frequency / 1000)) + 1);
                for (long time = frameStart; time <= frameStart + FrameTicks; time += Frequency / 1000)
                {
                    long busy = frameIndex * busyPerFrame + Math.Min(Math.Max(time - root.Start, 0), busyPerFrame);
                    w.Write(time);
                    w.Write((UInt64)busy * 300);
                    w.Write((UInt64)(busy / 20 * (threadIndex + 1)));
                }
            });
        }

        /// <summary>
        /// The thread's uses of the textures in a frame (none on the main thread).
        /// </summary>
        public static byte[] ResourcePack(int threadIndex, int frameIndex, long frameStart)
        {
            return Build(w =>
            {
                int[] use = TextureUses.FirstOrDefault(u => u[0] == threadIndex);
                List<Event> events = FrameEvents(threadIndex, frameIndex, frameStart).Where(e => use != null && e.Description == use[1]).ToList();
                w.Write(threadIndex);
                w.Write(events.Count);
                foreach (Event e in events)
                {
                    w.Write("Textures");
                    w.Write(e.Start);
                    w.Write(e.Finish);
                    w.Write((byte)use[2]);
                }
            });
        }

        /// <summary>
        /// A page fault per thread and frame at the start of its root event; every tenth one of
        /// a thread is hard.
        /// </summary>
        public static byte[] PageFaultsPack(long captureStart, int frameCount)
        {
            return Build(w =>
            {
                w.Write(frameCount * Threads.Length);
                for (int frame = 0; frame < frameCount; ++frame)
                {
                    for (int thread = 0; thread < Threads.Length; ++thread)
                    {
                        w.Write(FrameEvents(thread, frame, captureStart + frame * FrameTicks)[0].Start);
                        w.Write(0x20000000UL + (UInt64)frame * 0x1000 + (UInt64)thread * 0x100);
                        w.Write(thread);
                        w.Write((byte)(frame % 10 == thread ? 1 : 0));
                    }
                }
            });
        }

        /// <summary>
        /// The network traffic of the captured frames, one record per frame as NBData reads them:
        /// network time (ms), bits in and out of each recorder by category, then the in tags
        /// (the player's position) and the out tags (vehicle damage).
        /// </summary>
        public static byte[] NetworkBandwidthPack(int frameCount)
        {
            return Build(w =>
            {
                // NBData's strings: an Int32 character count, then the characters.
                Action<string> text = s => { w.Write(s.Length); w.Write(s.ToCharArray()); };
                for (int frame = 0; frame < frameCount; ++frame)
                {
                    w.Write((UInt32)(1000 + frame * FrameTicks / 10000));
                    w.Write((UInt16)NetCategories.Length);
                    foreach (string[] category in NetCategories)
                    {
                        text(category[0]);
                        w.Write((UInt16)(category.Length - 1));
                        for (int recorder = 1; recorder < category.Length; ++recorder)
                        {
                            text(category[recorder]);
                            w.Write((UInt32)(800 * recorder + frame % 7 * 40));
                            w.Write((UInt32)(400 * recorder + frame % 5 * 60));
                        }
                    }
                    w.Write((UInt16)1);
                    text("Player");
                    text("Position");
                    w.Write((UInt32)(300 + frame % 7 * 20));
                    w.Write((UInt16)1);
                    text("Vehicles");
                    text("Damage");
                    w.Write((UInt32)(100 + frame % 3 * 50));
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
