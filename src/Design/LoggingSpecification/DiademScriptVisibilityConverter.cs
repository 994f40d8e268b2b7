using System;
using System.Windows;
using System.Windows.Data;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using DataType = NationalInstruments.VeriStand.SourceModel.LoggingSpecification.PostProcessingAction;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// IValueConverter implementation to convert the PostProcessing enum value to and from 
    /// a Visibility enum.
    /// </summary>
    public class DiademScriptVisibilityConverter: IValueConverter
    {
        /// <summary>
        /// Convert the PostProcessingAction value to a Visibility value
        /// </summary>
        /// <param name="value">The value produced by the binding source. </param>
        /// <param name="targetType">The type of the binding target property. </param>
        /// <param name="parameter">The converter parameter to use. </param>
        /// <param name="culture">The culture to use in the converter. </param>
        /// <returns>A Visibility value</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything that is not a PostProcessingAction, including null, returns UnsetValue so
            // the binding uses its fallback instead of a guessed visibility.
            if (value is DataType)
            {
                if ((DataType)value == DataType.OpenInDiadem)
                {
                    return Visibility.Visible;
                }
                // Every action other than OpenInDiadem collapses the script UI.
                return Visibility.Collapsed;
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Convert a Visibility value back to a PostProcessingAction value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target. </param>
        /// <param name="targetType">The type to convert to. </param>
        /// <param name="parameter">The converter parameter to use. </param>
        /// <param name="culture">The culture to use in the converter. </param>
        /// <returns>A PostProcessingAction value</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value is Visibility)
            {
                if((Visibility)value == Visibility.Visible)
                    return DataType.OpenInDiadem;
                // This is lossy: both Hidden and Collapsed map back to None, so any action other
                // than OpenInDiadem round-trips as None.
                return DataType.None;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
