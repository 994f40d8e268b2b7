// Stand-in for WPF's PresentationFramework at run time (see PresentationFramework.cs): Application and Style, so that
// the deploy commands' check for the running application (VeriStandCommands.CanDeploy, CanUndeploy) and the tool
// launcher's commands (VeriStandToolCommands, whose launcher button style is a Lazy<Style>) can load and run. The editor
// always runs inside one WPF application; here a plain one stands for it: it has no main window and shows nothing.
// FrameworkElement keeps only its DataContext, which the deploy command reads from the output window it shows.
namespace System.Windows
{
    /// <summary>The running application: one plain instance, without a main window.</summary>
    public class Application
    {
        public static Application Current { get; } = new Application();

        public Window MainWindow { get; set; }
    }

    /// <summary>Only its name is needed here.</summary>
    public class Style
    {
    }

    /// <summary>An element that only keeps its data context: nothing is laid out or drawn.</summary>
    public class FrameworkElement
    {
        public object DataContext { get; set; }
    }
}
