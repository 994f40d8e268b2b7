// Stand-in for NI's HMI framework string resources (namespace NationalInstruments.Hmi.Core.Resources):
// written from the plug-in's callers; not NI code. Each text is written from its key.
namespace NationalInstruments.Hmi.Core.Resources
{
    /// <summary>Localized texts of the HMI framework (English only).</summary>
    public static partial class LocalizedStrings
    {
        public static string NoFile => "No file is specified for the action.";

        public static string PathInvalid => "The path of the action is invalid.";

        public static string PathInvalidCharacters => "The path of the action contains invalid characters.";

        public static string CommandArgsInvalid => "The command arguments of the action are invalid.";
    }
}
