namespace Profiler
{
    /// <summary>
    /// How a collected filter set is applied (see ApplyFilterEventHandler).
    /// </summary>
    public enum FilterMode
    {
    }
}
