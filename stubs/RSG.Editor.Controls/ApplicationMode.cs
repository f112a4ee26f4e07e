// Stand-in for the maker's RSG.Editor.Controls library: how an application is run.
namespace RSG.Editor.Controls
{
    public enum ApplicationMode
    {
        /// <summary>
        /// With windows: the main window is shown and the application runs until it closes.
        /// </summary>
        Gui,
    }
}
