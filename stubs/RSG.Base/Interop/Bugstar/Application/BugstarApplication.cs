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
        /// <summary>
        /// The stand-in service, which writes bugs to the temp directory, is always there.
        /// </summary>
        public bool IsBugstarRunning()
        {
            return true;
        }

        /// <summary>
        /// Writes the bug and its attachments, each under its own file name, to a new folder and
        /// returns the folder's path. Attached files are read with full sharing, so a file still open for writing (the
        /// application log) is copied as it is.
        /// </summary>
        public string CreateBug(PendingBug bug)
        {
            string folder = Path.Combine(Path.GetTempPath(), "Bugstar", "Bug_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture));
            Directory.CreateDirectory(folder);

            foreach (string path in bug.FileAttachments)
            {
                using (Stream source = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    WriteAttachment(folder, Path.GetFileName(path), source);
                }
            }
            foreach (KeyValuePair<string, Stream> streamed in bug.StreamedAttachments)
            {
                WriteAttachment(folder, streamed.Key, streamed.Value);
            }

            WriteBugFile(Path.Combine(folder, "bug.xml"), bug);
            LogFactory.ApplicationLog.Message(String.Format("Bug '{0}' written to {1}.", bug.Summary, folder));
            return folder;
        }

        private static void WriteAttachment(string folder, string name, Stream data)
        {
            using (FileStream target = File.Create(Path.Combine(folder, name)))
            {
                data.CopyTo(target);
            }
        }

        private static void WriteBugFile(string path, PendingBug bug)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartElement("Bug");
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
                WriteList(writer, "CCList", "CC", bug.CCList);
                WriteList(writer, "Tags", "Tag", bug.Tags);
                WriteList(writer, "Attachments", "Attachment", bug.FileAttachments.Select(Path.GetFileName).Concat(bug.StreamedAttachments.Select(streamed => streamed.Key)));
                writer.WriteEndElement();
            }
        }

        private static void WriteList(XmlWriter writer, string listName, string itemName, IEnumerable<string> items)
        {
            writer.WriteStartElement(listName);
            foreach (string item in items)
            {
                WriteField(writer, itemName, item);
            }
            writer.WriteEndElement();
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
