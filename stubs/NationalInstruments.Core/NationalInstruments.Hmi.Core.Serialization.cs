// Stand-in for NI's HMI framework XAML serialization (namespace NationalInstruments.Hmi.Core.Serialization):
// written from the plug-in's callers; not NI code.
using System;
using System.Globalization;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.Hmi.Core.Serialization
{
    /// <summary>Formats axis values: a format type (e.g. "LVRelativeSeconds") and a .NET format string.</summary>
    public sealed partial class SMValueFormatter : IEquatable<SMValueFormatter>
    {
        public SMValueFormatter(string formatType, string formatString)
        {
            FormatType = formatType ?? string.Empty;
            FormatString = formatString ?? string.Empty;
        }

        public string FormatType { get; }

        public string FormatString { get; }

        public bool Equals(SMValueFormatter other) => other != null && FormatType == other.FormatType && FormatString == other.FormatString;

        public override bool Equals(object obj) => Equals(obj as SMValueFormatter);

        public override int GetHashCode() => FormatType.GetHashCode() ^ FormatString.GetHashCode();

        public override string ToString() => FormatType + ":" + FormatString;
    }

    /// <summary>XAML generation of HMI charts: properties keep their default attribute names.</summary>
    public partial class HmiChartXamlHelper : XamlGenerationHelper
    {
    }
}
