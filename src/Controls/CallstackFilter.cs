using Profiler.Data;
using System.ComponentModel;

namespace Profiler.Controls
{
    /// <summary>
    /// Whether the timeline shows the callstacks of one type; a check box of the tool bar's filter
    /// popup is bound to each.
    /// </summary>
    public class CallstackFilter : INotifyPropertyChanged
    {
        private CallstackType type;
        private bool isActive;

        public CallstackType Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
