// Stand-in for the maker's RSG.Interop.Bugstar library: the link to the bug service. The service
// itself is not rebuilt; a created bug is written to a new folder under the temp directory
// (%TEMP%\Bugstar\Bug_<time>): bug.xml with its fields, and a copy of every attachment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RSG.Base.Logging;

namespace RSG.Interop.Bugstar.Application
{
    public class BugstarApplication
    {
        private const string BugFileName = "bug.xml";

        /// <summary>
        /// The stand-in service is always there.
        /// </summary>
        public bool IsBugstarRunning()
        {
            return true;
        }

        /// <summary>
        /// Writes the bug and its attachments to a new folder and returns the folder's path.
        /// Attached files that do not exist are noted in bug.xml and skipped; attached files are
        /// read with full sharing, so a file still open for writing (the application log) is copied
        /// as it is.
        /// </summary>
        public string CreateBug(PendingBug bug)
        {
            if (bug == null)
            {
                throw new ArgumentNullException(nameof(bug));
            }

            string folder = CreateBugFolder();
            HashSet<string> usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { BugFileName };
            List<Tuple<string, string, bool>> attachments = new List<Tuple<string, string, bool>>();

            foreach (string path in bug.FileAttachments)
            {
                if (String.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    LogFactory.ApplicationLog.Warning(String.Format("Bug attachment '{0}' does not exist and was skipped.", path));
                    attachments.Add(Tuple.Create(path ?? String.Empty, (string)null, false));
                    continue;
                }
                string name = UniqueName(usedNames, Path.GetFileName(path));
                using (FileStream source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (FileStream target = File.Create(Path.Combine(folder, name)))
                {
                    source.CopyTo(target);
                }
                attachments.Add(Tuple.Create(path, name, true));
            }

            foreach (KeyValuePair<string, Stream> streamed in bug.StreamedAttachments)
            {
                string name = UniqueName(usedNames, streamed.Key);
                using (FileStream target = File.Create(Path.Combine(folder, name)))
                {
                    streamed.Value.CopyTo(target);
                }
                attachments.Add(Tuple.Create("stream", name, true));
            }

            WriteBugFile(Path.Combine(folder, BugFileName), bug, attachments);
            LogFactory.ApplicationLog.Message(String.Format("Bug '{0}' written to {1}.", bug.Summary, folder));
            return folder;
        }

        private static string CreateBugFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "Bugstar");
            string stamp = "Bug_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture);
            string folder = Path.Combine(root, stamp);
            for (int i = 2; Directory.Exists(folder); ++i)
            {
                folder = Path.Combine(root, String.Format(CultureInfo.InvariantCulture, "{0}_{1}", stamp, i));
            }
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Makes the name safe as a file name and unlike every name already used, e.g. a second
        /// "a.txt" becomes "a (2).txt".
        /// </summary>
        private static string UniqueName(HashSet<string> usedNames, string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            string safe = new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
            if (safe.Length == 0)
            {
                safe = "attachment";
            }
            string candidate = safe;
            for (int i = 2; usedNames.Contains(candidate); ++i)
            {
                candidate = String.Format(CultureInfo.InvariantCulture, "{0} ({1}){2}", Path.GetFileNameWithoutExtension(safe), i, Path.GetExtension(safe));
            }
            usedNames.Add(candidate);
            return candidate;
        }

        private static void WriteBugFile(string path, PendingBug bug, List<Tuple<string, string, bool>> attachments)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("Bug");
                writer.WriteAttributeString("created", DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
                WriteField(writer, "Project", bug.Project);
                WriteField(writer, "Summary", bug.Summary);
                WriteField(writer, "Description", bug.Description);
                WriteField(writer, "FoundIn", bug.FoundIn);
                if (bug.Position.HasValue)
                {
                    writer.WriteStartElement("Position");
                    writer.WriteAttributeString("x", bug.Position.Value.X.ToString("R", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("y", bug.Position.Value.Y.ToString("R", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("z", bug.Position.Value.Z.ToString("R", CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                WriteField(writer, "MissionId", bug.MissionId);
                WriteField(writer, "Owner", bug.Owner);
                if (bug.ComponentId.HasValue)
                {
                    WriteField(writer, "ComponentId", bug.ComponentId.Value.ToString(CultureInfo.InvariantCulture));
                }

                writer.WriteStartElement("CCList");
                foreach (string cc in bug.CCList)
                {
                    WriteField(writer, "CC", cc);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Tags");
                foreach (string tag in bug.Tags)
                {
                    WriteField(writer, "Tag", tag);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Attachments");
                foreach (Tuple<string, string, bool> attachment in attachments)
                {
                    writer.WriteStartElement("Attachment");
                    writer.WriteAttributeString("source", attachment.Item1);
                    if (attachment.Item3)
                    {
                        writer.WriteAttributeString("file", attachment.Item2);
                    }
                    else
                    {
                        writer.WriteAttributeString("missing", "true");
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }

        private static void WriteField(XmlWriter writer, string name, string value)
        {
            if (value != null)
            {
                writer.WriteElementString(name, value);
            }
        }
    }
}
