// Stand-in for the DynamicDataDisplay chart library: a rule the viewport applies to the visible
// data rectangle.
using System;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions
{
    public abstract class ViewportRestriction
    {
        /// <summary>
        /// Raised when a setting changes, so the viewport applies its restrictions again.
        /// </summary>
        internal event EventHandler Changed;

        /// <summary>
        /// The visible rectangle after this rule, given the plot area on screen.
        /// </summary>
        internal abstract Rect Apply(Rect visible, Rect screen);

        protected void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
