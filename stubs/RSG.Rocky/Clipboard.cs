// Stand-in for the maker's RSG.Rocky library: puts text on the Windows clipboard, retrying while
// another program holds it open.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using RSG.Base.Logging;

namespace RSG.Rocky
{
    public static class Clipboard
    {
        private const int Attempts = 10;
        private const int RetryDelayMilliseconds = 50;

        /// <summary>
        /// Puts the text on the clipboard as plain text and the unicode text as Unicode text, and
        /// leaves it there after the application exits. Must be called on an STA thread (the UI
        /// thread). Returns false when the clipboard stayed busy.
        /// </summary>
        public static bool Set(string text, string unicodeText)
        {
            DataObject data = new DataObject();
            data.SetData(DataFormats.Text, text ?? String.Empty);
            data.SetData(DataFormats.UnicodeText, unicodeText ?? text ?? String.Empty);

            for (int attempt = 1; ; ++attempt)
            {
                try
                {
                    System.Windows.Clipboard.SetDataObject(data, true);
                    return true;
                }
                catch (COMException ex)
                {
                    if (attempt == Attempts)
                    {
                        LogFactory.ApplicationLog.ToolException(ex, "The clipboard stayed busy; the text was not copied.");
                        return false;
                    }
                    Thread.Sleep(RetryDelayMilliseconds);
                }
            }
        }
    }
}
