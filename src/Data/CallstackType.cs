/*
 * Lists the kinds of callstack the data distinguishes: none, context switches, samples, script
 * samples, memory and page faults, numbered from 0 in that order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using RSG.Editor.Controls.Themes;
using Profiler.Controls;
using Microsoft.Office.Interop.Excel;
using Profiler.Network;
using Profiler.Annotations;

namespace Profiler.Data
{
    public enum CallstackType
    {
        None,
        SwitchContext,
        Sample,
        ScriptSample,
        Memory,
        PageFault
    }
}
