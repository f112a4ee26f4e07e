using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Profiler.Data
{
    /// <summary>
    /// A value the game attached to a point in time of a thread.
    /// </summary>
    public abstract class Tag : Timestamp
    {
        public TagDescription Description { get; set; }

        public string Name
        {
            get { return Description.Name; }
        }

        public abstract string ValueString { get; }

        /// <summary>
        /// The description's full name and the value, e.g. "Mission\Name - M1".
        /// </summary>
        public string FullName
        {
            get { return string.Format("{0} - {1}", Description.FullName, ValueString); }
        }

        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// The first tag of type T whose full name holds name, or null.
        /// </summary>
        public static T Find<T>(List<Tag> tags, string name) where T : Tag
        {
            return FindAll<T>(tags, name).Find(tag => true);
        }

        public static List<T> FindAll<T>(List<Tag> tags, string name) where T : Tag
        {
            List<T> result = new List<T>();
            foreach (Tag tag in tags)
            {
                T typed = tag as T;
                if (typed != null && typed.FullName.IndexOf(name, StringComparison.Ordinal) != -1)
                {
                    result.Add(typed);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads one tag: description index, time, then the value in the description's type.
        /// </summary>
        public static Tag Read(BinaryReader reader, FrameDescriptionBoard board)
        {
            TagDescription description = board.Tags[reader.ReadInt32()];
            long time = reader.ReadInt64();
            Tag tag;
            switch (description.Type)
            {
                case TagType.Float:
                    tag = new TagFloat() { Value = reader.ReadSingle() };
                    break;
                case TagType.Int32:
                    tag = new TagInt32() { Value = reader.ReadInt32() };
                    break;
                case TagType.UInt32:
                    tag = new TagUInt32() { Value = reader.ReadUInt32() };
                    break;
                case TagType.UInt64:
                    tag = new TagUInt64() { Value = reader.ReadUInt64() };
                    break;
                case TagType.Vec3:
                    tag = new TagVec3() { Value = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()) };
                    break;
                case TagType.String:
                    tag = new TagString() { Value = reader.ReadString() };
                    break;
                case TagType.Drawcall:
                    tag = new TagDrawcall()
                    {
                        DrawType = (TagDrawcall.DrawCallType)reader.ReadByte(),
                        PrimitiveCount = reader.ReadUInt32(),
                        EntityID = reader.ReadUInt64(),
                        Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()),
                        RenderPhase = board.Board[reader.ReadInt32()],
                    };
                    break;
                case TagType.Image:
                    tag = new TagImage() { Value = reader.ReadBytes(reader.ReadInt32()) };
                    break;
                default:
                    throw new InvalidDataException(string.Format("Unknown tag type {0}", description.Type));
            }
            tag.Description = description;
            tag.Start = time;
            return tag;
        }
    }

    public class TagFloat : Tag
    {
        public float Value { get; set; }
        public override string ValueString { get { return Value.ToString("0.###"); } }
    }

    public class TagInt32 : Tag
    {
        public int Value { get; set; }
        public override string ValueString { get { return Value.ToString(); } }
    }

    public class TagUInt32 : Tag
    {
        public uint Value { get; set; }
        public override string ValueString { get { return Value.ToString(); } }
    }

    public class TagUInt64 : Tag
    {
        public ulong Value { get; set; }
        public override string ValueString { get { return Value.ToString(); } }
    }

    public class TagVec3 : Tag
    {
        public Vector3 Value { get; set; }
        public override string ValueString { get { return string.Format("({0:0.##}, {1:0.##}, {2:0.##})", Value.X, Value.Y, Value.Z); } }
    }

    public class TagString : Tag
    {
        public string Value { get; set; }
        public override string ValueString { get { return Value; } }
    }

    /// <summary>
    /// An encoded picture (PNG or JPEG), e.g. the game's screenshot of a frame.
    /// </summary>
    public class TagImage : Tag
    {
        public byte[] Value { get; set; }
        public override string ValueString { get { return string.Format("{0} bytes", Value.Length); } }
    }

    /// <summary>
    /// One draw call or GPU command of the renderer.
    /// </summary>
    public class TagDrawcall : Tag
    {
        public enum DrawCallType
        {
            Draw,
            Indexed,
            Instanced,
            IndexedInstanced,
            InstancedIndirect,
            IndexedInstancedIndirect,
            Dispatch,
            DispatchIndirect,
            BeginVertices,
            BufferUpload,
            TextureUpload,
            SetConstantBufferByValue,
            SetShaderResourceByValue,
            SetConstantBufferByReference,
            SetShaderResourceByReference,
        }

        public const ulong InvalidEntityID = ulong.MaxValue;

        public DrawCallType DrawType { get; set; }
        public uint PrimitiveCount { get; set; }
        public ulong EntityID { get; set; }
        public Vector3 Position { get; set; }
        public EventDescription RenderPhase { get; set; }

        /// <summary>
        /// The callstack sampled closest before the call; looked up by the draw-call view.
        /// </summary>
        public CallstackPack.Callstack Callstack { get; set; }

        public override string ValueString { get { return string.Format("{0} {1}", DrawType, PrimitiveCount); } }
    }

    /// <summary>
    /// The tags of one thread, ordered by time.
    /// </summary>
    public class TagsPack
    {
        public List<Tag> Tags { get; private set; } = new List<Tag>();

        /// <summary>
        /// Reads the tags of a TagsPack response (after its thread index) and keeps them ordered.
        /// </summary>
        public void Read(BinaryReader reader, FrameDescriptionBoard board)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                Tags.Add(Tag.Read(reader, board));
            }
            Tags.Sort();
        }

        /// <summary>
        /// True when any tag's full name matches the regular expression.
        /// </summary>
        public bool ContainsRegex(string regex)
        {
            return Tags.Exists(tag => Regex.IsMatch(tag.FullName, regex));
        }
    }
}
