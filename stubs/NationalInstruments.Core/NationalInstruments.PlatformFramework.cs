// Stand-in for NI's editor framework (namespace NationalInstruments.PlatformFramework and its Resources): written from the
// plug-in's callers; not NI code. The strings are written from their keys.
namespace NationalInstruments.PlatformFramework.Resources
{
    /// The framework's localized strings (English).
    public static partial class LocalizedStrings
    {
        public static string DocumentCommands_Rename => "Rename \"{0}\"...";
        public static string DocumentRenameDialog_Title => "Rename {0}";
        public static string ShellCommands_DocumentRename_DocumentName => "Document name";
        public static string LobbyControl_NoSaveDirectoryChosenLabel => "No location chosen";
    }
}
