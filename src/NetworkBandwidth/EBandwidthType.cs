/*
 * Bandwidth direction: incoming or outgoing, numbered 0 and 1.
 */
namespace Profiler.NetworkBandwidth
{
    public enum EBandwidthType
    {
        In,
        Out,
    }
}
