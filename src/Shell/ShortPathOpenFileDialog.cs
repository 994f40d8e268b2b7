/*
 * Reopens the long-path open dialog until the chosen path is at most 255 characters, warning the
 * user each time a longer one is picked.
 */
using NationalInstruments.Core;
using NationalInstruments.Core.IO;

namespace NationalInstruments.VeriStand.Shell
{
    internal class ShortPathOpenFileDialog : LongPathOpenFileDialog
    {
        /// <summary>
        /// The real VeriStand sample path limit in characters.
        /// </summary>
        public const int VeriStandLegacyFilePathLength = 255;

        public override bool? ShowDialog()
        {
            bool? result = true;

            while (true)
            {
                result = base.ShowDialog();
                // A false or null result leaves the loop at once, without checking the length of
                // FileName.
                if (result != true || FileName.Length <= VeriStandLegacyFilePathLength)
                {
                    break;
                }

                NIMessageBox.Show("Path must be less than 255 characters.");
                FileName = null;
            }

            return result;
        }
    }
}
