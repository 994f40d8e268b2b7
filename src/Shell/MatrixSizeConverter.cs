/*
 * Turns an array bound in WPF into a size label, one way only. The private constructor forces use
 * of the shared Instance singleton.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>Provides a converter to get a size string for a given matrix value.</summary>
    public sealed class MatrixSizeConverter : IValueConverter
    {
        private MatrixSizeConverter()
        {
        }

        /// <summary>Gets the instance of <see cref="MatrixSizeConverter"/></summary>
        public static MatrixSizeConverter Instance { get; } = new MatrixSizeConverter();

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Size labels cannot be parsed back, so bindings must be one-way.
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Array array)
            {
                return GetArraySize(array);
            }
            else
            {
                // Null and non-array values yield UnsetValue, so the binding falls back to its
                // default.
                return DependencyProperty.UnsetValue;
            }
        }

        private string GetArraySize(Array array)
        {
            int rows = array.GetLength(0);
            // A one-dimensional array counts as one column: int[3,4] gives "< 3 X 4 >" and
            // double[5] gives "< 5 X 1 >". Dimensions past the second are ignored.
            var columns = array.Rank > 1 ? array.GetLength(1) : 1;
            return String.Format("< {0} X {1} >", rows, columns);
        }
    }
}
