using System.Globalization;

namespace NationalInstruments.VeriStand.SourceModel
{
    internal static class MessageHelper
    {
        internal static string GetFormattedMessage(string unformattedMessageText, params string[] arguments)
        {
            var culture = CultureInfo.CurrentCulture; //not passing this parameter will cause csdev tools to exectuing in invariant culture
            // A placeholder index beyond the argument count makes string.Format throw
            // FormatException.
            return string.Format(culture, unformattedMessageText, arguments);
        }
    }
}
