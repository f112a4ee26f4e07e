using System.ComponentModel;

namespace Profiler.Controls
{
    /// <summary>
    /// The draw calls and primitives of a selection against those of the whole set. The counts
    /// change silently; Update shows them.
    /// </summary>
    public class DrawCallSummaryEntry : INotifyPropertyChanged
    {
        public string Title { get; set; }

        public uint TotalDrawCallCount { get; set; }
        public uint TotalPrimitiveCount { get; set; }
        public uint SelectedDrawCallCount { get; set; }
        public uint SelectedPrimitiveCount { get; set; }

        public DrawCallSummaryEntry(string title)
        {
            Title = title;
        }

        /// <summary>
        /// Clears the selected counts; the totals stay.
        /// </summary>
        public void Reset()
        {
            SelectedDrawCallCount = 0;
            SelectedPrimitiveCount = 0;
        }

        /// <summary>
        /// Tells bindings that every value may have changed.
        /// </summary>
        public void Update()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
