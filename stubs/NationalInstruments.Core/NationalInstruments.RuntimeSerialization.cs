// Stand-in for NI's editor framework (namespace NationalInstruments.RuntimeSerialization: value serializers): written from the plug-in's callers; not NI code.
using System;
using System.ComponentModel;
using System.Globalization;
using NationalInstruments.Core;

namespace NationalInstruments.RuntimeSerialization
{
    /// Converts an enum to and from its name (flags as "A, B").
    public partial class EnumSerializer<T> : TypeConverter where T : struct, Enum
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) =>
            destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string s)
            {
                if (Enum.TryParse<T>(s.Trim(), true, out var result)) return result;
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "\"{0}\" is not a value of {1}.", s, typeof(T).Name));
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T e) return e.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// Converts an SMThickness to and from "left,top,right,bottom".
    public partial class SMThicknessConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) =>
            destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string s ? SMThickness.Parse(s) : base.ConvertFrom(context, culture, value);

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) =>
            destinationType == typeof(string) && value is SMThickness t ? t.ToString() : base.ConvertTo(context, culture, value, destinationType);
    }
}
