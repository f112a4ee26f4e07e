// Stand-in for the maker's RSG.Platform library: the target platform a capture came from. The
// profiler only stores it (CallstackDescriptionBoard.SetPlatform), so no named platforms are
// defined yet.
namespace RSG.Platform
{
    public enum Platform
    {
    }
}
