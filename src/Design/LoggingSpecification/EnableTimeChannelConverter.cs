/*
 * Turns a logging file type into a boolean for a WPF binding. TDMS, and any file type the switch
 * does not list, give true; CSV and Text give false. Only the forward direction is supported.
 */
using System;
using System.Windows.Data;
using NationalInstruments.Design;
using NationalInstruments.Design.DocumentEditor;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    public class EnableTimeChannelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unbox throws if the binding passes null or a value that is not a boxed enum of
            // this kind.
            var fileType = (LoggingConfigurationFileType)value;
            // The true default is kept for any value without a case.
            var enableTimeChannel = true;
            switch (fileType)
            {
                case LoggingConfigurationFileType.CSV:
                    enableTimeChannel = false;
                    break;
                case LoggingConfigurationFileType.TDMS:
                    enableTimeChannel = true;
                    break;
                case LoggingConfigurationFileType.Text:
                    enableTimeChannel = false;
                    break;
            }
            return enableTimeChannel;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throwing here means the binding must be one-way.
            throw new NotSupportedException();
        }
    }
}
