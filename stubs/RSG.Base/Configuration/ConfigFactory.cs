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
    /// Every element is optional.
    /// </summary>
    public static class ConfigFactory
    {
        /// <summary>
        /// Loads the file. A file that cannot be read or parsed is logged and gives settings with
        /// nothing in them, so a broken file never stops the tool.
        /// </summary>
        public static IApplication LoadApplication(string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException(nameof(filename));
            }
            try
            {
                XElement root = XDocument.Load(filename).Root;
                XElement bugstar = (root != null) ? root.Element("Bugstar") : null;
                if (bugstar == null)
                {
                    return new ApplicationConfig(new string[0], new string[0], null, null);
                }

                uint componentId;
                string componentText = Text(bugstar.Element("ComponentId"));
                uint? component = null;
                if (componentText != null)
                {
                    if (UInt32.TryParse(componentText, NumberStyles.Integer, CultureInfo.InvariantCulture, out componentId))
                    {
                        component = componentId;
                    }
                    else
                    {
                        LogFactory.ApplicationLog.Warning(String.Format("{0}: ComponentId '{1}' is not a number and was ignored.", filename, componentText));
                    }
                }

                return new ApplicationConfig(
                    bugstar.Elements("CC").Select(Text).Where(t => t != null).ToList(),
                    bugstar.Elements("Tag").Select(Text).Where(t => t != null).ToList(),
                    Text(bugstar.Element("Owner")),
                    component);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is XmlException)
            {
                LogFactory.ApplicationLog.ToolException(ex, String.Format("Could not load the application settings '{0}'.", filename));
                return new ApplicationConfig(new string[0], new string[0], null, null);
            }
        }

        private static string Text(XElement element)
        {
            if (element == null)
            {
                return null;
            }
            string value = element.Value.Trim();
            return (value.Length > 0) ? value : null;
        }

        private sealed class ApplicationConfig : IApplication
        {
            public IReadOnlyList<string> DefaultBugCCList { get; private set; }
            public IReadOnlyList<string> BugstarTags { get; private set; }
            public string DefaultBugOwner { get; private set; }
            public uint? BugstarComponentId { get; private set; }

            public ApplicationConfig(IReadOnlyList<string> ccList, IReadOnlyList<string> tags, string owner, uint? componentId)
            {
                DefaultBugCCList = ccList;
                BugstarTags = tags;
                DefaultBugOwner = owner;
                BugstarComponentId = componentId;
            }
        }
    }
}
