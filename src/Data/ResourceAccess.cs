/*
 * Resource access kinds, each a distinct bit, so masks can combine them.
 */
using System.Windows;
using Profiler.Controls;

namespace Profiler.Data
{
    public enum ResourceAccess
    {
        None = 0,
        Read = 1,
        Write = 2,
        Shared = 4,
    }
}
