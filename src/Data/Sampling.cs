using System;
using System.Collections.Generic;
using System.IO;
using RSG.Transport;

namespace Profiler.Data
{
    /// <summary>
    /// What a callstack was sampled for; the bits of a callstack's Mode.
    /// </summary>
    [Flags]
    public enum PROFILER_SAMPLING_MODE : uint
    {
        PROFILER_SAMPLING_CONTEXT_SWITCH = 0x01,
        PROFILER_SAMPLING_SCRIPT_CALLSTACK = 0x02,
        PROFILER_SAMPLING_MEMORY = 0x04,
        PROFILER_SAMPLING_PAGE_FAULT = 0x08,
        PROFILER_SAMPLING_CPU_SAMPLING = 0x10,
    }

    /// <summary>
    /// A code address of a callstack and the symbol it resolves to.
    /// </summary>
    public class SamplingDescription
    {
        public static readonly SamplingDescription UnresolvedDescription = new SamplingDescription(0) { Name = "[Unresolved]" };

        public ulong Address { get; private set; }
        public string Module { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public int Line { get; set; }

        /// <summary>
        /// Set when the address was the innermost one of a callstack.
        /// </summary>
        public bool IsTerminal { get; set; }

        public SamplingDescription(ulong address)
        {
            Address = address;
            Name = string.Format("0x{0:X}", address);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class SamplingDescriptionBoard
    {
        public Dictionary<ulong, SamplingDescription> Descriptions { get; private set; } = new Dictionary<ulong, SamplingDescription>();
        public RSG.Platform.Platform Platform { get; set; }

        /// <summary>
        /// Reads the symbols of a CallstackDescriptionBoard response: address, module, name, file
        /// and line of each.
        /// </summary>
        public static SamplingDescriptionBoard Create(DataResponse response)
        {
            BinaryReader reader = response.Reader;
            SamplingDescriptionBoard board = new SamplingDescriptionBoard();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                SamplingDescription description = new SamplingDescription(reader.ReadUInt64())
                {
                    Module = reader.ReadString(),
                    Name = reader.ReadString(),
                    Path = reader.ReadString(),
                    Line = reader.ReadInt32(),
                };
                board.Descriptions[description.Address] = description;
            }
            return board;
        }
    }
}
