/*
 * Holds bindable filter data for draw calls: a named group of draw call types that displays as its
 * name, and a single draw call type with an active flag.
 */
using System;
using System.ComponentModel;
using Profiler.Data;

namespace Profiler.Controls
{
    public class DrawCallFilterGroup : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public TagDrawcall.DrawCallType[] Types { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class DrawCallFilter : INotifyPropertyChanged
    {
        public bool IsActive { get; set; }
        public TagDrawcall.DrawCallType Type { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
