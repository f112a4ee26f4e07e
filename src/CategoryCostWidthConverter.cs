/*
 * Returns a bar width: the maximum width in values[0], which must be a double, times the Ratio of
 * the CategoryCost in values[1]. A width cannot be converted back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Profiler
{
    public class CategoryCostWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double max = (double)values[0];
            CategoryCost cost = values[1] as CategoryCost;

            return max * cost.Ratio;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
