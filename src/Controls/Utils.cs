/*
 * Static WPF helpers that the controls share. They find typed visual-tree ancestors, pick per-name
 * colours that stay readable on the theme background, and adjust brush opacity. They also write
 * JPEG images, turn wildcard filters into case-insensitive regex matches, set a first-click
 * DataGrid sort direction and resolve paths next to the executable.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RSG.Editor.Controls;
using RSG.Editor.Controls.Themes;

namespace Profiler.Controls
{
    internal static class Utils
    {
        #region Color behaviour
        /// <summary>
        /// Recurses up the visual tree and returns the nearest ancestor of type T, never the child
        /// itself, or null once the root is passed.
        /// </summary>
        static public T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;

            var parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(parentObject);
        }

        public static double GetLuminance(Color color)
        {
            // Weights the raw byte channels by 0.2126, 0.7152 and 0.0722, which sum to 1, giving 0
            // for black and 1 for white.
            return (color.R * 0.2126 + color.G * 0.7152 + color.B * 0.0722) / 255;
        }

        /// <summary>
        /// Mutable static fields, so any code can change these shared colours for every later
        /// reader.
        /// </summary>
        static public Color PreemptionColor = Colors.DeepPink;
        static public Color SynchronizationColor = Colors.OrangeRed;
        
        static public Color GenerateRandomColorForFunction(string name)
        {
            // Needs the main window to exist and the background resource to be a SolidColorBrush,
            // because the cast result is dereferenced.
            var backgroundBrush = Application.Current.MainWindow.FindResource(ThemeBrushes.ContentBackgroundKey) as Brush;
            return GenerateRandomColorForFunction(name, (backgroundBrush as SolidColorBrush).Color);
        }

        static public Color GenerateRandomColorForFunction(string name, Color background)
        {
            // Seeding with the name's hash gives one name the same colour on every call within a
            // run; a null name uses seed 0.
            var random = new Random(name?.GetHashCode() ?? 0);

            var backgroundLuminance = GetLuminance(background);

            // Each cast keeps the low 8 bits of a non-negative int, giving a channel from 0 to
            // 255.
            Color color = Color.FromRgb((byte)random.Next(), (byte)random.Next(), (byte)random.Next());
            var designatedLuminance = GetLuminance(color);
            // The product is positive when both luminances lie on the same side of 0.5. Because
            // the weights sum to 1, inverting gives luminance 1 - L. On white (1.0), a 0.7 colour
            // gives 0.5 × 0.2 > 0 and becomes 0.3; a product of exactly 0 keeps the colour.
            if ((backgroundLuminance - 0.5) * (designatedLuminance - 0.5) > 0)
                color = Color.FromRgb((byte)(255 - color.R), (byte)(255 - color.G), (byte)(255 - color.B));

            return color;
        }

        /// <summary>
        /// Requires a SolidColorBrush. Alpha is on the 0 to 1 scRGB scale and replaces the brush's
        /// own alpha.
        /// </summary>
        static public Brush CreateBrushWithOpacity(Brush brush, float alpha = 1.0f)
        {
            Color color = (brush as SolidColorBrush).Color;
            return new SolidColorBrush(Color.FromScRgb(alpha, color.ScR, color.ScG, color.ScB));
        }

        static public Color CreateColorWithOpacity(Color color, float alpha = 1.0f)
        {
            return Color.FromScRgb(alpha, color.ScR, color.ScG, color.ScB);
        }
        #endregion

        #region Image behaviour
        public static bool SaveImageJPG(BitmapSource image, Stream stream)
        {
            // Encodes one frame and writes it to the caller's stream, which stays open; encoder
            // exceptions propagate, otherwise true.
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            encoder.Save(stream);

            return true;
        }
        #endregion

        #region Global string functions
        /// <summary>
        /// A count with thousands separators, e.g. 1234 gives "1,234" in English cultures.
        /// </summary>
        public static string ToString(int value)
        {
            return value.ToString("N0");
        }

        public static string WildcardToRegex(string expression)
        {
            // Only backslashes are doubled and each * becomes a lazy .*?. Other characters keep
            // their regex meaning, so "Upd*" gives "(?i)Upd.*?(?-i)", which can match anywhere in
            // the text.
            expression = expression.Replace(@"\", @"\\");
            expression = expression.Replace(@"*", ".*?");
            return "(?i)" + expression + "(?-i)";
        }

        public static bool RegexMatch(string text, string regex)
        {
            // Any exception, such as an invalid pattern or null input, gives false instead of
            // propagating.
            try
            {
                return Regex.IsMatch(text, regex);
            }
            catch (Exception) { }

            return false;
        }
        #endregion

        #region DataGrid
        public static void SetDefaultSorting(this DataGrid dataGrid, ListSortDirection sortDir)
        {
            // Each call adds another handler. It acts only when the clicked column is unsorted: it
            // replaces every sort description with this one direction and sets Handled, so the
            // grid's default toggle is skipped for that click.
            dataGrid.Sorting += delegate(object o, DataGridSortingEventArgs e)
            {
                if (e.Column.SortDirection == null)
                {
                    ICollectionView dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
                    if (dataView != null)
                    {
                        dataView.SortDescriptions.Clear();
                        dataView.SortDescriptions.Add(new SortDescription(e.Column.SortMemberPath, sortDir));
                        e.Column.SortDirection = sortDir;
                        e.Handled = true;
                    }
                }
            };
        }
        #endregion

        #region Other functions
        public static string GetFullPath(string name)
        {
            // A rooted name is returned as given. A relative one is joined with a backslash to the
            // entry assembly's directory, so "a.cfg" becomes "<dir>\a.cfg".
            if (Path.IsPathRooted(name) == false)
            {
                string path = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                return string.Format("{0}\\{1}", path, name);
            }
            return name;
        }
        #endregion
    }
}
