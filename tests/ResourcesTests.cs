using System;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using NationalInstruments.VeriStand.Application;
using Xunit;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// The XAML, icons and images the plug-in loads from its own assembly, by pack URI or by a path relative to it, ship in that assembly.
    /// </summary>
    public sealed class ResourcesTests
    {
        /// <summary>
        /// Pack URI form of a component in this assembly. The name between the leading slash and
        /// ';' is the assembly name that the test reads below.
        /// </summary>
        private const string OwnComponent = "/NationalInstruments.VeriStand.Configuration;component/";

        // The upgrade mutation of VeriStandNamespaceSchema replaces this image because it does not exist.
        private const string NonexistentImage = "Resources/ScreenSurface/nivs.png";

        // A path relative to the assembly root (ResourceHelpers.LoadImage, MakeResourceUri, NineGridParsing.LoadVectorImage,
        // a document's image URIs), unless the call names the host's own assembly through PlatformFrameworkResourceKey.
        private const string RelativeToOwnAssembly = @"(?<!PlatformFrameworkResourceKey\),\s*)""(Resources/[^""]+\.(?:png|ico|xml))""";

        [Fact]
        public void EveryPackUriAndRelativePathOfTheOwnAssemblyNamesAResourceOfTheBuiltAssembly()
        {
            // Scans the src tree next to this test's source folder and skips bin and obj, so
            // copies under build output are not counted.
            var paths = Directory.EnumerateFiles(Path.Combine(SourceFolder(), "..", "src"), "*.*", SearchOption.AllDirectories)
                .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !Regex.IsMatch(f, @"[\\/](bin|obj)[\\/]"))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), Regex.Escape(OwnComponent) + "([^\"\\s]+)|" + RelativeToOwnAssembly).Select(m => m.Groups[1].Value + m.Groups[2].Value))
                .Where(p => p != NonexistentImage)
                .Distinct()
                .ToList();

            // WPF keeps an assembly's resources in "<assembly name>.g.resources", keyed by lowercased path, XAML compiled to BAML.
            var assemblyName = OwnComponent.Substring(1, OwnComponent.IndexOf(';') - 1);
            // Substring(1, IndexOf(';') - 1) drops the leading slash and stops before ';', giving
            // "NationalInstruments.VeriStand.Configuration".
            using var stream = typeof(VeriStandStartupInfo).Assembly.GetManifestResourceStream(assemblyName + ".g.resources");
            Assert.NotNull(stream);
            using var reader = new ResourceReader(stream);
            var keys = reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key).ToHashSet();

            // Keys are compared in lowercase, and a XAML path becomes its BAML key, for example
            // "Views/Main.xaml" to "views/main.baml".
            var missing = paths.Where(p => !keys.Contains(Regex.Replace(p.ToLowerInvariant(), @"\.xaml$", ".baml"))).ToList();
            // Guards against a scan that finds nothing, which would let the empty check below pass
            // without testing anything.
            Assert.NotEmpty(paths);
            Assert.Empty(missing);
        }

        /// <summary>
        /// CallerFilePath is fixed at compile time, so the test needs the source tree at that path
        /// when it runs.
        /// </summary>
        private static string SourceFolder([CallerFilePath] string path = null) => Path.GetDirectoryName(path);
    }
}
