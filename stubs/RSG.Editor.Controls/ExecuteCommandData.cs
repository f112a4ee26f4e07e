// Stand-in for the maker's RSG.Editor.Controls library: what a command handler is given.
namespace RSG.Editor.Controls
{
    /// <summary>
    /// Passed to a window's command handler when the command runs.
    /// </summary>
    public class ExecuteCommandData
    {
    }

    /// <summary>
    /// Passed to a window's command handler when it is asked whether the command can run.
    /// </summary>
    public class CanExecuteCommandData
    {
    }
}
