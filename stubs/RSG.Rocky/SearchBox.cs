// Stand-in for the maker's RSG.Rocky library: a text box that reports its text after typing pauses.
using System.Windows.Controls;

namespace RSG.Rocky
{
    public delegate void DelayedTextChangedEventHandler(string text);

    public class SearchBox : TextBox
    {
        public event DelayedTextChangedEventHandler DelayedTextChanged;
    }
}
