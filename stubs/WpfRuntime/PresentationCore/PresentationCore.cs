// Stand-in for WPF's PresentationCore at run time, on a machine where WPF does not run: only the type names the
// start path needs to load (see stubs/WpfRuntime/PresentationFramework). Nothing is rendered.


namespace System.Windows
{
    /// <summary>WPF's visibility values (only the values are kept: nothing is shown).</summary>
    public enum Visibility
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2,
    }
}

namespace System.Windows.Media
{
    /// <summary>Only its name is needed here.</summary>
    public class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>An image that only keeps where it comes from: nothing is decoded or drawn here.</summary>
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; }
    }
}
