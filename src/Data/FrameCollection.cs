using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Ionic.Zlib;
using RSG.Transport;

namespace Profiler.Data
{
    /// <summary>
    /// The captures (groups) built from the game's responses, and the main-thread frames of all of
    /// them in arrival order. A capture file (*.prof) holds the responses of one group, each as
    /// DataResponse.Serialize writes it, compressed with zlib.
    /// </summary>
    public class FrameCollection : ObservableCollection<Frame>
    {
        /// <summary>
        /// How many responses LoadCapture hands on at a time.
        /// </summary>
        const int LoadBatchSize = 256;

        public ObservableCollection<FrameGroup> Groups { get; private set; } = new ObservableCollection<FrameGroup>();

        /// <summary>
        /// The group that new responses go to; null until the first one arrives, and again after
        /// the end of a capture.
        /// </summary>
        public FrameGroup CurrentGroup { get; private set; }

        /// <summary>
        /// Reads one response into the current group. A description board that arrives after
        /// frames, or a second board of the same kind, starts a new group, a NullFrame ends the group, and a handshake or a type this
        /// program does not read is skipped. A truncated response throws EndOfStreamException.
        /// </summary>
        public void Add(DataResponse response)
        {
            ResponseType type = (ResponseType)response.ResponseType;
            switch (type)
            {
                case ResponseType.NullFrame:
                    CurrentGroup = null;
                    return;
                case ResponseType.Handshake:
                case ResponseType.SamplingFrame:
                case ResponseType.ReportProgress:
                case ResponseType.LEGACY_VariablesPack:
                    return;
                case ResponseType.ThreadDescriptionBoard:
                case ResponseType.FrameDescriptionBoard:
                    if (CurrentGroup != null && (CurrentGroup.Range.IsValid || CurrentGroup.Responses.Exists(r => r.ResponseType == response.ResponseType)))
                    {
                        CurrentGroup = null;
                    }
                    break;
                default:
                    if (!Enum.IsDefined(typeof(ResponseType), type))
                    {
                        return;
                    }
                    break;
            }

            if (CurrentGroup == null)
            {
                CurrentGroup = new FrameGroup();
                Groups.Add(CurrentGroup);
            }

            FrameGroup group = CurrentGroup;
            int mainFrames = group.Frames.Count;
            group.Add(response);
            if (type == ResponseType.EventFrame && group.Frames.Count > mainFrames)
            {
                base.Add(group.Frames[group.Frames.Count - 1]);
            }
        }

        /// <summary>
        /// Forgets every group and frame; the next response starts a new group.
        /// </summary>
        public void Flush()
        {
            CurrentGroup = null;
            Groups.Clear();
            Clear();
        }

        /// <summary>
        /// Writes the group's responses to a capture file.
        /// </summary>
        public static void SaveCapture(FrameGroup group, Stream stream)
        {
            DataResponse[] responses;
            lock (group.Responses)
            {
                responses = group.Responses.ToArray();
            }
            using (ZlibStream zip = new ZlibStream(stream, CompressionMode.Compress, CompressionLevel.Default, true))
            {
                foreach (DataResponse response in responses)
                {
                    response.Serialize(zip);
                }
            }
        }

        /// <summary>
        /// Reads a capture file and hands its responses on in batches; the caller adds them. Status
        /// gets a text and the share of the file read so far (0..1).
        /// </summary>
        public void LoadCapture(string path, Stream stream, Action<string, double> onStatus, Action<List<DataResponse>> onResponses)
        {
            string name = Path.GetFileName(path);
            long length = stream.CanSeek ? stream.Length : 0;
            List<DataResponse> batch = new List<DataResponse>(LoadBatchSize);
            using (ZlibStream zip = new ZlibStream(stream, CompressionMode.Decompress, true))
            {
                DataResponse response;
                while ((response = DataResponse.Create(zip)) != null)
                {
                    batch.Add(response);
                    if (batch.Count == LoadBatchSize)
                    {
                        onResponses(batch);
                        batch = new List<DataResponse>(LoadBatchSize);
                        double progress = length > 0 ? (double)stream.Position / length : 0.0;
                        onStatus(string.Format("Loading {0}...", name), progress);
                    }
                }
            }
            if (batch.Count > 0)
            {
                onResponses(batch);
            }
            onStatus(string.Format("Loaded {0}", name), 1.0);

            // The opened capture is a group of its own, named after its file.
            if (CurrentGroup != null)
            {
                CurrentGroup.Board.Name = path;
                if (string.IsNullOrEmpty(CurrentGroup.Description))
                {
                    CurrentGroup.Description = name;
                }
                CurrentGroup = null;
            }
        }
    }
}
