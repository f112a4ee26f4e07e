// Stand-in for the DynamicDataDisplay chart library: a line across the whole plot area at one
// data value.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public abstract class SimpleLine : ViewportShape
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(SimpleLine),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
