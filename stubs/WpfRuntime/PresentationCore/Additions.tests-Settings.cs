// Stand-in for WPF's PresentationCore at run time (see PresentationCore.cs): CommandManager, so that a logging
// configuration can change its log state (LoggingConfigurationModel.LogState asks the commands to requery).
namespace System.Windows.Input
{
    /// <summary>Nothing to requery where no WPF command runs.</summary>
    public sealed class CommandManager
    {
        public static void InvalidateRequerySuggested()
        {
        }
    }
}
