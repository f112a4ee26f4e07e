using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Profiler.Data;

namespace Profiler
{
    /// <summary>
    /// The lines of a source file for display, each with the cost of the functions of a board
    /// that start on it: TItem is the board's item, TDescription its functions' description and
    /// TNode the nodes (calls) an item holds.
    /// </summary>
    public class SourceView<TItem, TDescription, TNode>
        where TItem : EventBoardItem
        where TDescription : EventDescription
        where TNode : EventNode
    {
        public class SourceLine
        {
            /// <summary>
            /// Counted from 1, as descriptions give their line.
            /// </summary>
            public int Number { get; set; }
            public string Text { get; set; }

            /// <summary>
            /// The calls of the functions that start on this line.
            /// </summary>
            public List<TNode> Nodes { get; private set; } = new List<TNode>();

            /// <summary>
            /// Milliseconds spent in those calls.
            /// </summary>
            public double Duration
            {
                get { return Nodes.Sum(node => node.Duration); }
            }

            public int Count
            {
                get { return Nodes.Count; }
            }
        }

        /// <summary>
        /// The path the file was read from.
        /// </summary>
        public string SourceFile { get; private set; }
        public List<SourceLine> Lines { get; private set; } = new List<SourceLine>();

        /// <summary>
        /// Reads the file at path; null when there is no such file. With a board, the calls of
        /// its functions described at a line of this file are put on that line.
        /// </summary>
        public static SourceView<TItem, TDescription, TNode> Create(IEnumerable<TItem> board, string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }

            SourceView<TItem, TDescription, TNode> view = new SourceView<TItem, TDescription, TNode>() { SourceFile = path };
            string[] text = File.ReadAllLines(path);
            for (int i = 0; i < text.Length; ++i)
            {
                view.Lines.Add(new SourceLine() { Number = i + 1, Text = text[i] });
            }

            if (board != null)
            {
                string fullPath = Path.GetFullPath(path);
                foreach (TItem item in board)
                {
                    TDescription description = item.Description as TDescription;
                    if (description == null || string.IsNullOrEmpty(description.Path) || description.Line < 1 || description.Line > view.Lines.Count)
                    {
                        continue;
                    }
                    if (IsPath(description.Path, fullPath))
                    {
                        view.Lines[description.Line - 1].Nodes.AddRange(item.Nodes.OfType<TNode>());
                    }
                }
            }
            return view;
        }

        /// <summary>
        /// Whether a description's path names the file; a path that is not a valid one names none.
        /// </summary>
        static bool IsPath(string path, string fullPath)
        {
            try
            {
                return string.Equals(Path.GetFullPath(path), fullPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
            {
                return false;
            }
        }
    }
}
