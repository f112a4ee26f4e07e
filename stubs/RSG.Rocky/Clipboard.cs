// Stand-in for the maker's RSG.Rocky library: puts text on the Windows clipboard.
using System.Runtime.InteropServices;
using System.Windows;
using RSG.Base.Logging;

namespace RSG.Rocky
{
    public static class Clipboard
    {
        /// <summary>
        /// Puts the text on the clipboard as plain text and the unicode text as Unicode text, and
        /// leaves it there after the application exits. Must be called on the UI thread. When the
        /// clipboard stays busy (WPF retries a few times) nothing is copied and that is logged.
        /// </summary>
        public static void Set(string text, string unicodeText)
        {
            DataObject data = new DataObject();
            data.SetData(DataFormats.Text, text);
            data.SetData(DataFormats.UnicodeText, unicodeText);
            try
            {
                System.Windows.Clipboard.SetDataObject(data, true);
            }
            catch (COMException ex)
            {
                LogFactory.ApplicationLog.ToolException(ex, "The clipboard stayed busy; the text was not copied.");
            }
        }
    }
}
