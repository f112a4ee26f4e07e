/*
 * Abstract base for one row of a profiler timeline. Subclasses build drawable items into DIPs for
 * a view window, update and draw them through a Direct3D view model at a vertical offset, and
 * answer clicks, tooltips and context menus at a point. The base holds the row's Height and item
 * list, and passes height changes and routed events on to listeners.
 */
using RSG.Editor.Controls.Direct3D.ViewModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Profiler
{
    public abstract class TimeLineRow : INotifyPropertyChanged
    {
        #region Delegates
        public delegate void OnHeightChangedHandler(TimeLineRow row);
        public delegate void RoutedEventDelegate(RoutedEventArgs args);
        #endregion

        #region Enumerator
        /// <summary>
        /// Each value is a separate bit (1, 2, 4, 8), so layers can be combined or tested as flags.
        /// </summary>
        public enum PriorityLayer
        {
            Background = 1,
            Content = 2,
            Foreground = 4,
            Front = 8,
        }
        #endregion

        #region Constants
        public const double DefaultHeight = 16f;
        public const double DefaultPadding = 0.5;
        #endregion

        #region Properties
        /// <summary>
        /// Setting Height raises no notification by itself, so subclasses call UpdateHeight
        /// afterwards to tell listeners.
        /// </summary>
        public double Height { get; set; }
        public List<TimeLineDIP> DIPs { get; set; }
        #endregion

        #region Events
        public event RoutedEventDelegate OnRoutedEvent;
        public event OnHeightChangedHandler OnHeightChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Abstract Properties
        public abstract int Layer { get; }
        public abstract string Name { get; }
        #endregion

        #region Methods
        public abstract bool GenerateDIPs(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window);
        public abstract void Update(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window, double offsetY);
        public abstract void Draw(Direct3DViewModel d3d, PriorityLayer layer, TimeLineGrid.ViewWindow window, double offsetY);
        public abstract bool OnMouseClick(Point point, TimeLineGrid.ViewWindow window);
        public abstract void OnToolTip(Point point, TimeLineGrid.ViewWindow window, List<object> dataContext);
        public abstract object OnContextMenu(Point point, TimeLineGrid.ViewWindow window);
        #endregion

        #region Utility Methods
        /// <summary>
        /// With notify false nothing is raised, which lets callers change Height quietly.
        /// </summary>
        protected void UpdateHeight(bool notify)
        {
            if (notify)
            {
                if (OnHeightChanged != null)
                {
                    OnHeightChanged(this);
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Height"));
                }
            }
        }

        /// <summary>
        /// Passes args to OnRoutedEvent subscribers and does nothing when none are attached.
        /// </summary>
        public void RaiseEvent(RoutedEventArgs args)
        {
            if (OnRoutedEvent != null)
                OnRoutedEvent(args);
        }
        #endregion
    }
}
