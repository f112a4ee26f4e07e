// Stand-in for the maker's RSG.Math library: extension methods on numbers.
namespace RSG.Math.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// The value limited to [min, max]. When max is below min the result is min.
        /// </summary>
        public static double Clamp(this double value, double min, double max)
        {
            if (value > max)
            {
                value = max;
            }
            if (value < min)
            {
                value = min;
            }
            return value;
        }
    }
}
