using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Converts height to Margin to be used on a control like a TabControl that has a header height that is set to 0.
    /// </summary>
    public class HeightToMarginConverter : IValueConverter
    {
        /// <summary>
        /// Convert a nullable double to Margin to nudge a control (typically TabControl) to the bottom by that amount.
        /// </summary>
        /// <param name="value">default(double?) which is then converted to Margin.  Margin will default to zero if it is null.</param>
        /// <param name="targetType">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>A Margin of type Thickness.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null ? new Thickness(0, (double)value, 0, 0) : default(Thickness);
        }

        /// <summary>
        /// Invalid.
        /// </summary>
        /// <param name="value">Unused.</param>
        /// <param name="targetType">Unused.</param>
        /// <param name="parameter">Unused.</param>
        /// <param name="culture">Unused.</param>
        /// <returns>null.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
