// Stand-in for the maker's RSG.Editor.Controls library: the items of a window's tool bar tray.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace RSG.Editor.Controls
{
    /// <summary>
    /// One command of a tool bar: the command a button runs, its text and its tool tip. Each
    /// RsMainWindow registers its bar item under its ToolBarTrayId while it is open.
    /// </summary>
    public class CommandBarItemViewModel
    {
        private static readonly Dictionary<Guid, CommandBarItemViewModel> registered = new Dictionary<Guid, CommandBarItemViewModel>();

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
        /// A new collection with the item registered for the tray; empty for an unknown tray.
        /// </summary>
        public static CommandBarItemViewModelCollection Create(Guid toolBarTrayId)
        {
            CommandBarItemViewModelCollection collection = new CommandBarItemViewModelCollection();
            CommandBarItemViewModel item;
            if (registered.TryGetValue(toolBarTrayId, out item))
            {
                collection.Add(item);
            }
            return collection;
        }

        internal static void Register(Guid toolBarTrayId, CommandBarItemViewModel item)
        {
            registered.Add(toolBarTrayId, item);
        }

        internal static void Unregister(Guid toolBarTrayId)
        {
            registered.Remove(toolBarTrayId);
        }
    }

    /// <summary>
    /// The items shown by an RsToolBarTray.
    /// </summary>
    public class CommandBarItemViewModelCollection : ObservableCollection<CommandBarItemViewModel>
    {
    }
}
