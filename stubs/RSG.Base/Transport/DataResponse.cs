// Stand-in for the maker's RSG.Transport library: one response of the transport protocol.
// On the wire (little-endian): UInt16 application id, UInt16 response type, UInt32 protocol
// version, Int32 payload length, then the payload.
using System;
using System.IO;

namespace RSG.Transport
{
    public class DataResponse
    {
        public UInt16 ApplicationID { get; private set; }
        /// <summary>
        /// The raw response type; the application casts it to its own enum.
        /// </summary>
        public UInt16 ResponseType { get; private set; }
        public UInt32 Version { get; private set; }
        public byte[] Data { get; private set; }

        BinaryReader reader;

        /// <summary>
        /// A reader over the payload, made on first use and shared by every caller.
        /// </summary>
        public BinaryReader Reader
        {
            get
            {
                if (reader == null)
                {
                    reader = new BinaryReader(new MemoryStream(Data, false));
                }
                return reader;
            }
        }

        public DataResponse(UInt16 applicationID, UInt16 responseType, UInt32 version, byte[] data)
        {
            ApplicationID = applicationID;
            ResponseType = responseType;
            Version = version;
            Data = data ?? new byte[0];
        }

        /// <summary>
        /// Reads one response. Returns null when the stream ends before a header starts, and
        /// throws EndOfStreamException when it ends inside one.
        /// </summary>
        public static DataResponse Create(Stream stream)
        {
            byte[] header = new byte[12];
            int read = ReadFully(stream, header, 0, header.Length);
            if (read == 0)
            {
                return null;
            }
            if (read < header.Length)
            {
                throw new EndOfStreamException("Truncated response header");
            }
            int length = BitConverter.ToInt32(header, 8);
            if (length < 0)
            {
                throw new InvalidDataException("Negative response length");
            }
            byte[] data = new byte[length];
            if (ReadFully(stream, data, 0, length) < length)
            {
                throw new EndOfStreamException("Truncated response payload");
            }
            return new DataResponse(BitConverter.ToUInt16(header, 0), BitConverter.ToUInt16(header, 2), BitConverter.ToUInt32(header, 4), data);
        }

        public void Serialize(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(ApplicationID);
            writer.Write(ResponseType);
            writer.Write(Version);
            writer.Write(Data.Length);
            writer.Write(Data);
            writer.Flush();
        }

        static int ReadFully(Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, offset + total, count - total);
                if (read == 0)
                {
                    break;
                }
                total += read;
            }
            return total;
        }
    }
}
