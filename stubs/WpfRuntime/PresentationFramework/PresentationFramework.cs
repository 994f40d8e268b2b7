// Stand-in for WPF's PresentationFramework at run time, on a machine where WPF does not run. The plug-in compiles
// against the real WPF reference assemblies; at run time .NET resolves the WPF type names that appear in the
// signatures of the host's virtual members that the plug-in overrides (StartupInfo, ApplicationFeatureSet). These
// empty types let those classes load, so that the start path, which uses no WPF, can run here. Nothing is rendered.
namespace System.Windows
{
    /// <summary>Named by StartupInfo.CreateDynamicSplashScreenOnBackgroundThread.</summary>
    public class Window
    {
    }

    /// <summary>Named by ApplicationFeatureSet.GetApplicationResources.</summary>
    public class ResourceDictionary
    {
    }
}
