/*
 * Defines an abstract base for chart display modes that owns a plotter reference, relays selection
 * changes through an event and shows its Name as text, plus two XAML-backed user controls whose
 * constructors only load their markup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

using Microsoft.Research.DynamicDataDisplay;
using Profiler.Data;

namespace Profiler.Controls
{
    public abstract class FunctionMode : INotifyPropertyChanged, IDisposable
    {
        public RockyPlotter Chart { get; set; }

        public abstract string Name { get; }

        public abstract void Build(List<IMapEntry> entries, FrameGroup group, IDurable range);

        // Use this to handle selection changes on the control
        public delegate void SelectionChangedHandler(IMapEntry entry);
        public event SelectionChangedHandler SelectionChanged;

        public virtual void OnSelectionChanged(IMapEntry entry)
        {
            // Checking for null first avoids a NullReferenceException when no handler is
            // subscribed.
            if (SelectionChanged != null)
            {
                SelectionChanged(entry);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        public virtual void Dispose()
        {
            // Dispose requires Chart to be set; it empties the plotter's children, then releases
            // the reference.
            Chart.Children.Clear();
            Chart = null;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Interaction logic for LiveFunctionBar.xaml
    /// </summary>
    public partial class LiveFunctionBar : UserControl
    {
        public LiveFunctionBar()
        {
            // Loads the layout from the matching XAML, so named elements exist only after this
            // call.
            InitializeComponent();
        }
    }

    /// <summary>
    /// Interaction logic for PageFaultsTable.xaml
    /// </summary>
    public partial class PageFaultsTable : UserControl
    {
        public PageFaultsTable()
        {
            InitializeComponent();
        }
    }
}
