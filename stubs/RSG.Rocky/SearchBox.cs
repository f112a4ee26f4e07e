// Stand-in for the maker's RSG.Rocky library: a text box that reports its text after typing pauses.
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RSG.Rocky
{
    public delegate void DelayedTextChangedEventHandler(string text);

    /// <summary>
    /// A search field. DelayedTextChanged is raised with the text once typing has paused for
    /// DelayMilliseconds, so a burst of key presses causes one search instead of one per key.
    /// </summary>
    public class SearchBox : TextBox
    {
        /// <summary>
        /// How long typing must pause before DelayedTextChanged is raised.
        /// </summary>
        private const int DelayMilliseconds = 400;

        private readonly DispatcherTimer delayTimer;

        public event DelayedTextChangedEventHandler DelayedTextChanged;

        /// <summary>
        /// True while there is text to search for.
        /// </summary>
        public bool IsFiltering
        {
            get { return !String.IsNullOrEmpty(Text); }
        }

        public SearchBox()
        {
            delayTimer = new DispatcherTimer(DispatcherPriority.Input, Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(DelayMilliseconds),
            };
            delayTimer.Tick += (sender, e) =>
            {
                delayTimer.Stop();
                DelayedTextChanged?.Invoke(Text);
            };
        }

        /// <summary>
        /// Moves the keyboard focus into the box and selects its text, ready to type over.
        /// </summary>
        public void StartFocus()
        {
            Focus();
            SelectAll();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Restarting the timer on each change is what delays the event until typing pauses.
            delayTimer.Stop();
            delayTimer.Start();
        }
    }
}
