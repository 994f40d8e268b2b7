using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using NationalInstruments.VeriStand.Shell;

namespace NationalInstruments.VeriStand.Tools
{
	/// <summary>
	/// Filter type converter to visibility.
	/// </summary>
	public class ChannelFilterTypeToVisibilityConverter : IValueConverter
	{
		/// <summary>
		/// Converts channel filter type to visibility of input.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The unboxing cast throws unless value is a ChannelFilterType. Only Custom shows the
			// input; every other type collapses it, so it takes no layout space.
			if ((ChannelFilterType)value == ChannelFilterType.Custom)
			{
				return Visibility.Visible;
			}
			else
			{
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// This function always returns null.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="targetType"></param>
		/// <param name="parameter"></param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Returns null, so this converter serves one-way bindings only.
			return null;
		}
	}
}
