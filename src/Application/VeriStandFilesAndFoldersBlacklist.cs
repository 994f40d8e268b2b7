/*
 * Exported through MEF as an IFilesAndFoldersBlacklist, so the source model picks up these names
 * to exclude.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using NationalInstruments.SourceModel;

namespace NationalInstruments.VeriStand.Application
{
    [Export(typeof(IFilesAndFoldersBlacklist))]
    internal class VeriStandFilesAndFoldersBlacklist : IFilesAndFoldersBlacklist
    {
        /// <summary>
        /// The list is built once per instance.
        /// </summary>
        public IEnumerable<string> BlacklistedFilesAndFolders { get; } = new List<string> { ".nivsprjcache", ".tdms_index" };
    }
}
