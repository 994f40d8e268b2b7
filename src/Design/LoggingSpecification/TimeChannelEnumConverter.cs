/*
 * Shows a time-channel option as a fixed, readable label, looked up in a table that each converter
 * instance builds for itself. Null gives an empty string. An option that is missing from the table
 * makes the lookup throw KeyNotFoundException. ConvertBack ignores its input and always returns an
 * empty string, so the selected option cannot be recovered from a label.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using NationalInstruments.Design;
using NationalInstruments.Design.DocumentEditor;
using NationalInstruments.VeriStand.ClientAPI.Logging;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{

    //
    // Converts time channel options to their display strings for the combobox.
    //
    public class TimeChannelEnumConverter : IValueConverter
    {
        /// <summary>
        /// The table has seven entries. Most labels only add spaces to the option's name, but None
        /// is shown as "No Time Channel".
        /// </summary>
        private readonly Dictionary<TimeChannelOptions, string> _valueToStringDictionary = new Dictionary<TimeChannelOptions, string>
        {
            {TimeChannelOptions.AbsoluteTime, "Absolute Time"},
            {TimeChannelOptions.AbsoluteTimeAsDouble, "Absolute Time As Double"},
            {TimeChannelOptions.None, "No Time Channel"},
            {TimeChannelOptions.SystemTime, "System Time"},
            {TimeChannelOptions.SystemTimeMicroseconds, "System Time Microseconds"},
            {TimeChannelOptions.RelativeTimeToFirstStartTrigger, "Relative Time to First Start Trigger"},
            {TimeChannelOptions.RelativeTimeToSessionStart, "Relative Time to Session Start"}
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            // A non-null value must be a boxed TimeChannelOptions for this unbox to succeed.
            var option = (TimeChannelOptions)value;
            // For example, SystemTimeMicroseconds returns "System Time Microseconds" and
            // RelativeTimeToSessionStart returns "Relative Time to Session Start".
            return _valueToStringDictionary[option];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Because an empty string comes back, a two-way binding on this converter would push
            // "" to the source instead of an option.
            return string.Empty;
        }
    }
}
