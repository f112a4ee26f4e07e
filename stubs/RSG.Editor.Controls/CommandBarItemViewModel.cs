// Stand-in for the maker's RSG.Editor.Controls library: the items of a window's tool bar tray.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace RSG.Editor.Controls
{
    /// <summary>
    /// One command of a tool bar: the command a button runs, its text and its tool tip. Each
    /// RsMainWindow registers its bar items under its ToolBarTrayId while it is open.
    /// </summary>
    public class CommandBarItemViewModel
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<Guid, List<CommandBarItemViewModel>> registered = new Dictionary<Guid, List<CommandBarItemViewModel>>();

        internal ICommand Command { get; private set; }
        internal string Text { get; private set; }
        internal string ToolTip { get; private set; }

        internal CommandBarItemViewModel(ICommand command, string text, string toolTip)
        {
            Command = command;
            Text = text;
            ToolTip = toolTip;
        }

        /// <summary>
        /// A new collection with the items registered for the tray, in registration order; empty
        /// for an unknown tray.
        /// </summary>
        public static CommandBarItemViewModelCollection Create(Guid toolBarTrayId)
        {
            CommandBarItemViewModelCollection collection = new CommandBarItemViewModelCollection();
            lock (sync)
            {
                List<CommandBarItemViewModel> items;
                if (registered.TryGetValue(toolBarTrayId, out items))
                {
                    foreach (CommandBarItemViewModel item in items)
                    {
                        collection.Add(item);
                    }
                }
            }
            return collection;
        }

        internal static void Register(Guid toolBarTrayId, CommandBarItemViewModel item)
        {
            lock (sync)
            {
                List<CommandBarItemViewModel> items;
                if (!registered.TryGetValue(toolBarTrayId, out items))
                {
                    items = new List<CommandBarItemViewModel>();
                    registered.Add(toolBarTrayId, items);
                }
                items.Add(item);
            }
        }

        internal static void Unregister(Guid toolBarTrayId)
        {
            lock (sync)
            {
                registered.Remove(toolBarTrayId);
            }
        }
    }

    /// <summary>
    /// The items shown by an RsToolBarTray; the tray follows changes to the collection.
    /// </summary>
    public class CommandBarItemViewModelCollection : ObservableCollection<CommandBarItemViewModel>
    {
    }
}
