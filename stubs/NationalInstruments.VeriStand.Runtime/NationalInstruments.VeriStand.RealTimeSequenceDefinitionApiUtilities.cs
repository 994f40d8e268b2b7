// Stand-in for VeriStand's real-time sequence utilities (namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApiUtilities): written from the plug-in's callers; not NI code.
using System.IO;
using System.IO.Compression;

namespace NationalInstruments.VeriStand.RealTimeSequenceDefinitionApiUtilities
{
    public static partial class RealTimeSequenceUtilities
    {
        /// <summary>
        /// Packs a sequence for a remote gateway: creates <paramref name="distributionDirectory"/> and writes
        /// "&lt;sequence name&gt;.zip" holding the sequence file into it. Returns the zip's path.
        /// </summary>
        public static string CreateSequenceZipDistribution(string sequencePath, string distributionDirectory)
        {
            if (!File.Exists(sequencePath))
            {
                throw new FileNotFoundException("Sequence file not found.", sequencePath);
            }
            Directory.CreateDirectory(distributionDirectory);
            var zipPath = Path.Combine(distributionDirectory, Path.GetFileNameWithoutExtension(sequencePath) + ".zip");
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(sequencePath, Path.GetFileName(sequencePath));
            }
            return zipPath;
        }
    }

    /// <summary>Service that tells which properties of a control are bound (queried by the logging configuration model; no member is used).</summary>
    public partial interface IPropertyBindingInfoService
    {
    }

    /// <summary>Service that tells which controls are grouped (queried by the logging configuration model; no member is used).</summary>
    public partial interface IGroupedControlInfoService
    {
    }
}
