/*
 * Contracts for a trace that is initialised from a named stream with a text-and-number status
 * callback, and for items with start and finish ticks in raw and millisecond form.
 */
using System;
using System.IO;
using System.Windows;
using Profiler.Controls;

namespace Profiler.Data
{
    public interface ITrace
    {
        bool Init(string name, Stream stream, Action<string, double> onUpdateStatus);
        FrameGroup MainGroup { get; }
        EventFrame MainFrame { get; }
    }

    public interface ITick
    {
        long Start { get; }
        double StartMS { get; }
    }

    public interface IDurable : ITick
    {
        long Finish { get; }
        double FinishMS { get; }
    }
}
