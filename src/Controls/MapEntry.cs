/*
 * Declares a two-way map type choice and a read-only map entry contract: value, name, optional
 * position and extents, clipboard text, weight and tooltip.
 */
using System.Windows;

namespace Profiler.Controls
{
    public enum EFunctionMapType
    {
        Default,
        Satellite,
    }
 
    public interface IMapEntry
    {
        double Value { get; }
        string Name { get; }
        Point? Position { get; }
        Vector? Extents { get; }
        string Clipboard { get; }
        double Weight { get; }
        string Tooltip { get; }
    }
}
