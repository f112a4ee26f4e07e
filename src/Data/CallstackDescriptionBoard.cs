/*
 * Pairs a DataResponse with the SamplingDescriptionBoard created from it, which Callstack uses to
 * resolve addresses. SetPlatform passes the platform straight through to that board.
 */
using RSG.Platform;
using RSG.Transport;

namespace Profiler.Data
{
    public class CallstackDescriptionBoard
    {
        public DataResponse Response { get; private set; }
        public SamplingDescriptionBoard DescriptionBoard { get; private set; }

        public void SetPlatform(Platform platform)
        {
            DescriptionBoard.Platform = platform;
        }

        public CallstackDescriptionBoard(DataResponse response)
        {
            Response = response;
            DescriptionBoard = SamplingDescriptionBoard.Create(response);
        }
    }
}
