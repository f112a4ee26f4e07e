// Stand-in for the maker's RSG.Configuration library: loads an application's settings file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using RSG.Base.Logging;

namespace RSG.Configuration
{
    /// <summary>
    /// Reads the settings file (an XML file, by convention "&lt;application&gt;.meta"):
    /// <code>
    /// &lt;Application&gt;
    ///   &lt;Bugstar&gt;
    ///     &lt;Owner&gt;user&lt;/Owner&gt;
    ///     &lt;ComponentId&gt;1234&lt;/ComponentId&gt;
    ///     &lt;CC&gt;user&lt;/CC&gt;   (any number)
    ///     &lt;Tag&gt;tag&lt;/Tag&gt;  (any number)
    ///   &lt;/Bugstar&gt;
    /// &lt;/Application&gt;
    /// </code>
    /// Every element is optional; a ComponentId that is not a number counts as none.
    /// </summary>
    public static class ConfigFactory
    {
        /// <summary>
        /// Loads the file. A file without a Bugstar element gives null, like a missing file; a
        /// file that cannot be read or parsed is logged and gives null too, so a broken file never
        /// stops the tool.
        /// </summary>
        public static IApplication LoadApplication(string filename)
        {
            try
            {
                XElement bugstar = XDocument.Load(filename).Root.Element("Bugstar");
                if (bugstar == null)
                {
                    return null;
                }
                uint componentId;
                bool hasComponent = UInt32.TryParse(Text(bugstar.Element("ComponentId")), NumberStyles.Integer, CultureInfo.InvariantCulture, out componentId);
                return new ApplicationConfig
                {
                    DefaultBugCCList = bugstar.Elements("CC").Select(Text).Where(t => t != null).ToList(),
                    BugstarTags = bugstar.Elements("Tag").Select(Text).Where(t => t != null).ToList(),
                    DefaultBugOwner = Text(bugstar.Element("Owner")),
                    BugstarComponentId = hasComponent ? componentId : (uint?)null,
                };
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                LogFactory.ApplicationLog.ToolException(ex, String.Format("Could not load the application settings '{0}'.", filename));
                return null;
            }
        }

        private static string Text(XElement element)
        {
            string value = (element != null) ? element.Value.Trim() : String.Empty;
            return (value.Length > 0) ? value : null;
        }

        private sealed class ApplicationConfig : IApplication
        {
            public IReadOnlyList<string> DefaultBugCCList { get; set; }
            public IReadOnlyList<string> BugstarTags { get; set; }
            public string DefaultBugOwner { get; set; }
            public uint? BugstarComponentId { get; set; }
        }
    }
}
