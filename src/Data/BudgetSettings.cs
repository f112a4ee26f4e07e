/*
 * Describes performance budgets as a tree that XmlSerializer maps to and from XML. BudgetSettings
 * holds five named scopes. Each Scope lists the threads it covers and the budget categories with
 * their limits. Create reads such a file, resolving the name through Utils.GetFullPath, and
 * GenerateTemplate writes a starting file with default scopes. Category.GetLimit picks which of a
 * category's loaded values applies to a given frame group when it is asked.
 */
using Profiler.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Profiler.Data
{
    // These classes are the storage format of perforamcne budgets
    [Serializable]
    public class BudgetSettings
    {
        public Scope MainCoreScope { get; set; }
        public Scope HelperCoresScope { get; set; }
        public Scope LazyCoresScope { get; set; }
        public Scope GPUCoreScope { get; set; }
        public Scope StreamingScope { get; set; }

        public static BudgetSettings Create(string name = "PerformanceBudgetsTotal.xml")
        {
            string path = Utils.GetFullPath(name);
            XmlSerializer serializer = new XmlSerializer(typeof(BudgetSettings));
            // DTDs are ignored and no resolver is set, so the reader does not fetch external
            // entities or schemas named in the file.
            XmlReaderSettings settings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            // File.OpenRead throws if the file does not exist; GenerateTemplate can write one
            // first.
            using (FileStream stream = File.OpenRead(path))
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                return serializer.Deserialize(reader) as BudgetSettings;
            }
        }

        public static void GenerateTemplate(string path)
        {
            // Only the main core scope gets budget categories here. The other scopes keep the
            // empty Budgets list from the Scope constructor, every scope keeps BudgetScale 1, and
            // the two categories keep MPValue -1.
            BudgetSettings defaultSettings = new BudgetSettings();
            defaultSettings.MainCoreScope = new Scope()
            {
                Name = "Main Core",
                Threads = new List<ThreadSettings>()
                {
                    new ThreadSettings()
                    {
                        Name = "MainThread"
                    }
                },
                Budgets = new List<Category>()
                {
                                new Category()
                                {
                                     Name = "AI",
                                      Value = 11
                                },
                                 new Category()
                                {
                                     Name = "Physics",
                                      Value = 12
                                },
                }
            };

            defaultSettings.HelperCoresScope = new Scope()
            {
                Name = "Helper Cores",
                Threads = new List<ThreadSettings>()
                {
                    new ThreadSettings()
                    {
                        Name = "Dependency"
                    },
                    new ThreadSettings()
                    {
                        Name = "Subrender"
                    },
                    new ThreadSettings()
                    {
                        Name = "Audio"
                    }
                }
            };

            defaultSettings.LazyCoresScope = new Scope()
            {
                Name = "Lazy Cores",
                Threads = new List<ThreadSettings>()
                {
                    new ThreadSettings()
                    {
                        Name = "Dependency L"
                    }
                },
                IsOptional = true,
            };

            defaultSettings.GPUCoreScope = new Scope()
            {
                Name = "GPU",
                Threads = new List<ThreadSettings>()
                {
                    new ThreadSettings()
                    {
                        Name = "GPU"
                    }
                },
                IsGPU = true
            };

            defaultSettings.StreamingScope = new Scope()
            {
                Name = "Streaming",
                Threads = new List<ThreadSettings>()
                {
                    new ThreadSettings()
                    {
                        Name = "Streamer"
                    },
                     new ThreadSettings()
                    {
                        Name = "Reader"
                    }
                }
            };

            XmlSerializer serializer = new XmlSerializer(typeof(BudgetSettings));
            // File.Create replaces any existing file at path, so an edited budget file there is
            // overwritten.
            using (FileStream stream = File.Create(path))
            {
                serializer.Serialize(stream, defaultSettings);
            }
        }

        public class ThreadSettings
        {

            public string Name { get; set; }
            public bool SubstractWaiting { get; set; }

            public bool IsOptional { get; set; }

        }

        public class Category
        {
            public string Name { get; set; }
            public double Value { get; set; }

            /// <summary>
            /// -1 marks that no separate MPValue was given; any value of 0 or more replaces Value
            /// when the run is multiplayer.
            /// </summary>
            double mpValue = -1;
            public double MPValue
            {
                get { return mpValue; }
                set { mpValue = value; }
            }

            /// <summary>
            /// Returns MPValue when the group's run is multiplayer and MPValue is 0 or more, else
            /// Value. For example, Value 11 with MPValue -1 gives 11 in every run, while MPValue 8
            /// gives 8 in multiplayer and 11 otherwise; MPValue 0 also counts and gives 0.
            /// </summary>
            public double GetLimit(FrameGroup group)
            {
                if (group.Board.RunBoard.IsMultiplayer && MPValue >= 0)
                {
                    return MPValue;
                }

                return Value;
            }

        }

        public class Scope
        {
            public string Name { get; set; }
            public string DisplayName { get; set; }
            public List<ThreadSettings> Threads { get; set; }
            public List<Category> Budgets { get; set; }

            public double BudgetScale { get; set; }
            public bool IsGPU { get; set; }

            public bool IsOptional { get; set; }

            /// <summary>
            /// XmlSerializer calls this constructor before reading, so a scope whose XML omits the
            /// lists or BudgetScale still ends up with non-null lists and a scale of 1.
            /// </summary>
            public Scope()
            {
                Threads = new List<ThreadSettings>();
                Budgets = new List<Category>();
                BudgetScale = 1;
            }

        }

    }
}
