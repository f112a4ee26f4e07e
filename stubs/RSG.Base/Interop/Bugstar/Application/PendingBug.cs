// Stand-in for the maker's RSG.Interop.Bugstar library: a bug that is being put together before it
// is handed to the bug service.
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace RSG.Interop.Bugstar.Application
{
    public class PendingBug
    {
        /// <summary>
        /// The project the bug is filed in, or null for the service's default.
        /// </summary>
        public string Project { get; set; }

        public string Summary { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// The build the bug was found in.
        /// </summary>
        public string FoundIn { get; set; }

        /// <summary>
        /// Where in the game world the bug is, when known.
        /// </summary>
        public Vector3? Position { get; set; }

        public string MissionId { get; set; }
        public string Owner { get; set; }
        public uint? ComponentId { get; set; }

        public List<string> Tags { get; private set; }
        public List<string> CCList { get; private set; }

        /// <summary>
        /// Paths of files attached to the bug; they are read when the bug is created.
        /// </summary>
        public List<string> FileAttachments { get; private set; }

        /// <summary>
        /// The streamed attachments, by file name, in the order they were added.
        /// </summary>
        internal List<KeyValuePair<string, Stream>> StreamedAttachments { get; private set; }

        public PendingBug()
        {
            Tags = new List<string>();
            CCList = new List<string>();
            FileAttachments = new List<string>();
            StreamedAttachments = new List<KeyValuePair<string, Stream>>();
        }

        /// <summary>
        /// Attaches the data of the stream under the given file name. The stream is read from its
        /// position at the time the bug is created, so it must stay open until then.
        /// </summary>
        public void AddStreamedAttachment(string name, Stream stream)
        {
            StreamedAttachments.Add(new KeyValuePair<string, Stream>(name, stream));
        }
    }
}
