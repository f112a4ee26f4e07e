// Stand-in for the maker's RSG.Editor.Controls library: the resource keys of the theme's brushes,
// and a light theme that gives each key a brush.
using System.Windows;
using System.Windows.Media;

namespace RSG.Editor.Controls.Themes
{
    /// <summary>
    /// Keys for FindResource. RsBasicApplication puts the brushes into the application's
    /// resources, so the keys are found from any element, whether or not it is in a window yet.
    /// Every brush is a frozen SolidColorBrush.
    /// </summary>
    public static class ThemeBrushes
    {
        public static ResourceKey ContentBackgroundKey { get; } = new ComponentResourceKey(typeof(ThemeBrushes), "ContentBackground");
        public static ResourceKey ContentTextKey { get; } = new ComponentResourceKey(typeof(ThemeBrushes), "ContentText");
        public static ResourceKey ContentTextHoverKey { get; } = new ComponentResourceKey(typeof(ThemeBrushes), "ContentTextHover");
        public static ResourceKey ContentBorderHoverKey { get; } = new ComponentResourceKey(typeof(ThemeBrushes), "ContentBorderHover");
        public static ResourceKey FaintGridLineFillKey { get; } = new ComponentResourceKey(typeof(ThemeBrushes), "FaintGridLineFill");
        public static ResourceKey ItemsBackgroundKey { get; } = new ComponentResourceKey(typeof(ThemeBrushes), "ItemsBackground");

        /// <summary>
        /// A new dictionary with a brush for every key.
        /// </summary>
        internal static ResourceDictionary CreateDictionary()
        {
            ResourceDictionary dictionary = new ResourceDictionary();
            Add(dictionary, ContentBackgroundKey, Color.FromRgb(0xFF, 0xFF, 0xFF));
            Add(dictionary, ContentTextKey, Color.FromRgb(0x1E, 0x1E, 0x1E));
            Add(dictionary, ContentTextHoverKey, Color.FromRgb(0x0E, 0x70, 0xC0));
            Add(dictionary, ContentBorderHoverKey, Color.FromRgb(0x00, 0x7A, 0xCC));
            Add(dictionary, FaintGridLineFillKey, Color.FromRgb(0xF0, 0xF0, 0xF2));
            Add(dictionary, ItemsBackgroundKey, Color.FromRgb(0xFF, 0xFF, 0xFF));
            return dictionary;
        }

        private static void Add(ResourceDictionary dictionary, ResourceKey key, Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            dictionary.Add(key, brush);
        }
    }
}
