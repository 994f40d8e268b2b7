using System;
using System.Diagnostics.CodeAnalysis;
using NationalInstruments.Restricted;
using System.Windows.Media;

namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// Defines a unique key to get to the VeriStand images
    /// </summary>
    public static class VeriStandResourceKey
    {
        /// <summary>
        /// Loads an image at the given path, which is next to this class
        /// </summary>
        /// <param name="resourcePath">A path to the image file, relative to this type.</param>
        /// <returns>An ImageSource, which can be placed into commands, XAML controls, MMI toolbars, and so forth</returns>
        public static ImageSource LoadImage(string resourcePath)
        {
            return (ImageSource)ResourceHelpers.LoadImage(typeof(VeriStandResourceKey), resourcePath);
        }

        /// <summary>
        /// Must be declared before Abort16. Static fields initialize in textual order, so reversing
        /// them would read a null Lazy.
        /// </summary>
        private static readonly Lazy<ImageSource> _abort16 = new Lazy<ImageSource>(() => LoadImage("Resources/Abort_16x16.png"));
        /// <summary>
        /// Loads an image at the resource path Resources/Abort_16x16.png
        /// </summary>
        public static readonly ImageSource Abort16 = _abort16.Value;

        /// <summary>
        /// Anchored on PlatformFrameworkResourceKey, so the path resolves against that type's
        /// location, not this class.
        /// </summary>
        private static readonly Lazy<ImageSource> _export16 = new Lazy<ImageSource>(() => (ImageSource)ResourceHelpers.LoadImage(typeof(PlatformFrameworkResourceKey), "SourceModel/Shell/Images/ExportData_16x16.png"));
        /// <summary>
        /// Loads an image at the resource path SourceModel/Shell/Images/ExportData_16x16.png
        /// </summary>
        public static readonly ImageSource Export16 = _export16.Value;
    }
}
