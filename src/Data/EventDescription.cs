/*
 * Holds the descriptions that a capture's frames refer to by index: functions and categories,
 * tags, threads and the run's name/value entries. FrameDescriptionBoard fills them from the binary
 * reader of a DataResponse. ReadThreads reads the thread list, and Read reads the clock frequency,
 * the function descriptions, the tags and the run entries, in that order. Read links categories in
 * a second pass, after every description exists. Each tag it makes points back to the board, so
 * toggling IsFilter keeps the board's FilteredTags in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using RSG.Editor.Extensions;
using RSG.Transport;

namespace Profiler.Data
{
    /// <summary>
    /// A named, timed function or scope of the game. Colours are kept as ARGB so that the class
    /// holds no WPF field.
    /// </summary>
    public class EventDescription : IComparable<EventDescription>
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public int Line { get; set; }
        public uint ColorArgb { get; set; }
        public EventDescription Category { get; set; }

        /// <summary>
        /// Set while the function is plotted in a live chart.
        /// </summary>
        public bool IsLive { get; set; }

        public virtual string FullName
        {
            get { return Name; }
        }

        public Color Color
        {
            // ColorArgb keeps alpha in the top byte, then red, green and blue; for example
            // 0xFF336699 gives A=0xFF, R=0x33, G=0x66, B=0x99.
            get { return Color.FromArgb((byte)(ColorArgb >> 24), (byte)(ColorArgb >> 16), (byte)(ColorArgb >> 8), (byte)ColorArgb); }
        }

        /// <summary>
        /// The description's own colour when it has one, else a colour made from its name.
        /// </summary>
        public Brush ForceBrush
        {
            get
            {
                // An alpha byte of zero counts as no colour, so a name-based colour is used
                // instead. Each call builds a new brush.
                Color color = (ColorArgb >> 24) != 0 ? Color : Controls.Utils.GenerateRandomColorForFunction(Name, Colors.Black);
                return new SolidColorBrush(color);
            }
        }

        public EventDescription()
        {
        }

        public EventDescription(string name, Color color)
        {
            Name = name;
            ColorArgb = (uint)color.ToArgb();
        }

        public override string ToString()
        {
            return FullName;
        }

        public int CompareTo(EventDescription other)
        {
            // Orders descriptions by FullName with ordinal, case-sensitive comparison. A null
            // other throws NullReferenceException.
            return string.CompareOrdinal(FullName, other.FullName);
        }
    }

    /// <summary>
    /// A description that groups others: its functions name it as their Category, and budgets are
    /// set per category.
    /// </summary>
    public class CategoryDescription : EventDescription
    {
    }

    /// <summary>
    /// A tag shown among the function descriptions, so that its values can be charted.
    /// </summary>
    public class TagEventDescription : EventDescription
    {
        public TagDescription Tag { get; private set; }

        public override string FullName
        {
            // Uses the tag's full name, which Read builds as group\name, so sorting and ToString
            // follow the tag rather than Name.
            get { return Tag.FullName; }
        }

        public TagEventDescription(TagDescription tag)
        {
            Tag = tag;
            Name = tag.Name;
        }
    }

    /// <summary>
    /// Read casts one byte to this type, so the byte values follow the declared order from 0.
    /// </summary>
    public enum TagType
    {
        Float,
        Int32,
        UInt32,
        UInt64,
        Vec3,
        String,
        Drawcall,
        Image,
    }

    public class TagDescription : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string GroupName { get; set; }
        public string FullName { get; set; }
        public bool IsPrivate { get; set; }
        public TagType Type { get; set; }

        /// <summary>
        /// The board whose FilteredTags follow IsFilter; null for tags made outside a board.
        /// </summary>
        public FrameDescriptionBoard Board { get; set; }

        bool isFilter;
        public bool IsFilter
        {
            get { return isFilter; }
            set
            {
                // Acting only on a real change keeps FilteredTags free of duplicates when true is
                // set twice, and avoids raising PropertyChanged for nothing.
                if (isFilter != value)
                {
                    isFilter = value;
                    // A tag with no board still raises the change event but touches no collection.
                    if (Board != null)
                    {
                        if (value)
                        {
                            Board.FilteredTags.Add(this);
                        }
                        else
                        {
                            Board.FilteredTags.Remove(this);
                        }
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFilter"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            return FullName;
        }
    }

    public class ThreadDescription
    {
        public const byte GPUThreadFlag = 1;
        public const byte RenderThreadFlag = 2;
        public const byte HiddenFlag = 4;

        public string Name { get; set; }
        public ulong ThreadID { get; set; }
        public int ThreadIndex { get; set; }
        public int MaxDepth { get; set; }
        public string ProcessName { get; set; }
        public string ImageName { get; set; }
        public byte Flags { get; set; }

        /// <summary>
        /// The flags are bits that combine: Flags = 5 marks a GPU thread that is hidden, neither a
        /// render thread nor visible on the timeline.
        /// </summary>
        public bool IsGPUThread { get { return (Flags & GPUThreadFlag) != 0; } }
        public bool IsRenderThread { get { return (Flags & RenderThreadFlag) != 0; } }
        public bool IsVisibleOnTimeline { get { return (Flags & HiddenFlag) == 0; } }

        public ThreadDescription()
        {
            // -1 marks a thread that has no position in a board yet; Read sets the real index.
            ThreadIndex = -1;
        }

        /// <summary>
        /// The field order must match the stream: id, name, max depth, process, image, flags. The
        /// index is the position in the board's list and is not read from the stream.
        /// </summary>
        public static ThreadDescription Read(BinaryReader reader, int index)
        {
            return new ThreadDescription()
            {
                ThreadID = reader.ReadUInt64(),
                Name = reader.ReadString(),
                MaxDepth = reader.ReadInt32(),
                ProcessName = reader.ReadString(),
                ImageName = reader.ReadString(),
                Flags = reader.ReadByte(),
                ThreadIndex = index,
            };
        }
    }

    /// <summary>
    /// The name/value pairs that describe the run (version, target frame time, ...).
    /// </summary>
    public class RunDescriptionBoard
    {
        public class Entry
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        public List<Entry> Entries { get; private set; } = new List<Entry>();

        public Entry TargetFrameTime
        {
            // Returns null when the run sent no such entry.
            get { return Entries.Find(entry => entry.Name == "Target Frame Time"); }
        }

        public bool IsMultiplayer
        {
            get
            {
                Entry entry = Entries.Find(e => e.Name == "Is Multiplayer");
                // Only "1", or "true" in any letter case, counts as multiplayer; a missing entry
                // or a value such as "yes" gives false.
                return entry != null && (entry.Value == "1" || string.Equals(entry.Value, "true", StringComparison.OrdinalIgnoreCase));
            }
        }
    }

    /// <summary>
    /// Everything a capture needs to read its frames: clock frequency, threads, function and tag
    /// descriptions and the run description.
    /// </summary>
    public class FrameDescriptionBoard
    {
        public const byte DrawCallStatsFlag = 1;

        /// <summary>
        /// The capture's file path once it is saved or opened.
        /// </summary>
        public string Name { get; set; }
        public long Frequency { get; set; }
        public int MainThreadIndex { get; set; }
        public bool IsDrawCallStats { get; set; }
        public List<ThreadDescription> Threads { get; private set; } = new List<ThreadDescription>();
        /// <summary>
        /// A description's position in this list is the index that frames and live packs use to
        /// refer to it.
        /// </summary>
        public List<EventDescription> Board { get; private set; } = new List<EventDescription>();
        public List<TagDescription> Tags { get; private set; } = new List<TagDescription>();
        public ObservableCollection<TagDescription> FilteredTags { get; private set; } = new ObservableCollection<TagDescription>();
        public RunDescriptionBoard RunBoard { get; private set; } = new RunDescriptionBoard();

        public ThreadDescription FindThread(ulong threadID)
        {
            // Returns the first thread with that id, or null when none matches.
            return Threads.Find(thread => thread.ThreadID == threadID);
        }

        public void ReadThreads(DataResponse response)
        {
            BinaryReader reader = response.Reader;
            int count = reader.ReadInt32();
            // Clearing first lets a repeated thread board replace the list, so thread indexes
            // always run from 0 to count-1.
            Threads.Clear();
            for (int i = 0; i < count; ++i)
            {
                Threads.Add(ThreadDescription.Read(reader, i));
            }
        }

        public void Read(DataResponse response)
        {
            BinaryReader reader = response.Reader;
            Frequency = reader.ReadInt64();
            // Hands the frequency on to Durable before any frame is read.
            Durable.SetFrequency(Frequency);
            MainThreadIndex = reader.ReadInt32();
            // Only bit 0 of the flag byte is checked.
            IsDrawCallStats = (reader.ReadByte() & DrawCallStatsFlag) != 0;

            int count = reader.ReadInt32();
            // Category indexes are kept aside because a function may name a category that appears
            // later in the stream.
            List<int> categories = new List<int>(count);
            for (int i = 0; i < count; ++i)
            {
                string name = reader.ReadString();
                string path = reader.ReadString();
                int line = reader.ReadInt32();
                uint color = reader.ReadUInt32();
                categories.Add(reader.ReadInt32());
                // Bit 0 of the flag byte picks a CategoryDescription over a plain one.
                bool isCategory = (reader.ReadByte() & 1) != 0;
                EventDescription description = isCategory ? new CategoryDescription() : new EventDescription();
                description.Name = name;
                description.Path = path;
                description.Line = line;
                description.ColorArgb = color;
                Board.Add(description);
            }
            for (int i = 0; i < count; ++i)
            {
                int category = categories[i];
                // An index outside the list, such as -1, leaves Category null.
                if (category >= 0 && category < count)
                {
                    Board[i].Category = Board[category];
                }
            }

            int tagCount = reader.ReadInt32();
            for (int i = 0; i < tagCount; ++i)
            {
                // ID is the tag's position in the stream. Board = this lets IsFilter keep
                // FilteredTags up to date.
                TagDescription tag = new TagDescription()
                {
                    ID = i,
                    Name = reader.ReadString(),
                    GroupName = reader.ReadString(),
                    Type = (TagType)reader.ReadByte(),
                    IsPrivate = reader.ReadByte() != 0,
                    Board = this,
                };
                // For example, group "Render" with name "Draws" gives "Render\Draws", while an
                // empty or null group gives just "Draws".
                tag.FullName = string.IsNullOrEmpty(tag.GroupName) ? tag.Name : tag.GroupName + "\\" + tag.Name;
                Tags.Add(tag);
            }

            int entryCount = reader.ReadInt32();
            for (int i = 0; i < entryCount; ++i)
            {
                // Entries are appended in stream order; the lookups by name return the first
                // match.
                RunBoard.Entries.Add(new RunDescriptionBoard.Entry() { Name = reader.ReadString(), Value = reader.ReadString() });
            }
        }
    }
}
