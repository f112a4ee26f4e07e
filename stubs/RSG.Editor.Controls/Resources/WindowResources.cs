// Stand-in for the maker's RSG.Editor.Controls library: the texts the framework's windows show.
namespace RSG.Editor.Controls.Resources
{
    public static class WindowResources
    {
        public static string BugstarNotRunningMessage
        {
            get { return "The bug tracker is not running. Start it and try reporting the bug again."; }
        }

        public static string BugstarNotRunningCaption
        {
            get { return "Bug tracker not running"; }
        }

        public static string CreateBugFailedMsg
        {
            get { return "The bug could not be created. See the application log for details."; }
        }
    }
}
