/*
 * Maps each file-conflict option to a fixed display label through a lookup table. Null gives an
 * empty string, and ConvertBack always returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using NationalInstruments.Design;
using NationalInstruments.Design.DocumentEditor;
using NationalInstruments.VeriStand.ClientAPI.Logging;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    public class FileConflictOperationEnumConverter : IValueConverter
    {
        /// <summary>
        /// The table has three entries. An option that is not in it makes the indexer throw
        /// KeyNotFoundException rather than return a fallback.
        /// </summary>
        private readonly Dictionary<FileConflictOperation, string> _valueToStringDictionary = new Dictionary<FileConflictOperation, string>
        {
            {FileConflictOperation.AppendToExisting, "Append To Existing"},
            {FileConflictOperation.CreateUnique, "Create Unique"},
            {FileConflictOperation.OverwriteExisting, "Overwrite Existing"}
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            // A non-null value must be a boxed FileConflictOperation for this unbox to succeed.
            var option = (FileConflictOperation)value;
            // For example, CreateUnique returns "Create Unique".
            return _valueToStringDictionary[option];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
