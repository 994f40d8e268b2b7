/*
 * Shows an enum value as the text of its DescriptionAttribute, or as its plain name when it has
 * none. It finds the attribute through reflection on the enum field that has the value's name.
 * Null gives an empty string, and the reverse conversion is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.ComponentModel;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Converts enums to their description for display in UI
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// Finds the enum field named by ToString, then returns the first DescriptionAttribute it
        /// finds on that field.
        /// </summary>
        private string GetEnumDescription(Enum enumObj)
        {
            var fieldInfo = enumObj.GetType().GetField(enumObj.ToString());

            var attribArray = fieldInfo.GetCustomAttributes(false);

            foreach (var attribute in attribArray)
            {
                var attrib = attribute as DescriptionAttribute;
                if (attrib != null)
                {
                    return attrib.Description;
                }
            }

            // A value with no DescriptionAttribute falls back to its name, so AppendToExisting
            // would show as "AppendToExisting".
            return enumObj.ToString();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;
            Enum myEnum = (Enum)value;
            return GetEnumDescription(myEnum);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The input is ignored, so a two-way binding would write an empty string back.
            return string.Empty;
        }
    }
}
