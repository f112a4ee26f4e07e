// Stand-in for the maker's RSG.Rocky library: a text box that reports its text after typing pauses.
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace RSG.Rocky
{
    public delegate void DelayedTextChangedEventHandler(string text);

    /// <summary>
    /// A search field. DelayedTextChanged is raised with the text once typing has paused for
    /// DelayMilliseconds, so a burst of key presses causes one search instead of one per key.
    /// Escape clears the text, and Enter raises the event at once.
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
            delayTimer.Tick += DelayTimer_Tick;
        }

        /// <summary>
        /// Moves the keyboard focus into the box and selects its text, ready to type over.
        /// </summary>
        public void StartFocus()
        {
            Focus();
            Keyboard.Focus(this);
            SelectAll();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Restarting the timer on each change is what delays the event until typing pauses.
            delayTimer.Stop();
            delayTimer.Start();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape && IsFiltering)
            {
                Clear();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                RaiseDelayedTextChanged();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        private void DelayTimer_Tick(object sender, EventArgs e)
        {
            RaiseDelayedTextChanged();
        }

        private void RaiseDelayedTextChanged()
        {
            delayTimer.Stop();
            DelayedTextChanged?.Invoke(Text);
        }
    }
}
