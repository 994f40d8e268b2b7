using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Tools;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// Import of fault lists into the Channel Fault Manager.
    /// </summary>
    public sealed partial class ChannelFaultManagerControlViewModel
    {
        /// <summary>
        /// Reads faults from a text file written by <see cref="ExportFaults"/> (one "channel path TAB fault value" per line)
        /// and adds them to the pane as pending values; channels the gateway cannot fault are reported and left out.
        /// </summary>
        /// <param name="filePath">The full path of the file to import.</param>
        /// <returns>A task that completes when the imported channels have been checked.</returns>
        internal async Task ImportFaultsAsync(string filePath)
        {
            // The file is read completely before _importedChannels is replaced. If reading throws,
            // the previous list stays as it was.
            var imported = new List<ChannelDataModel>();
            foreach (var line in File.ReadAllLines(filePath))
            {
                var parts = line.Split('\t');
                double value;
                // Lines with fewer than two fields, an empty path, or an unparsable last field are
                // skipped. The value is taken from the last field, so "A/B\tx\t2.5" imports A/B
                // with 2.5.
                if (parts.Length < 2 || string.IsNullOrWhiteSpace(parts[0]) ||
                    !double.TryParse(parts[parts.Length - 1].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                {
                    continue;
                }

                var channel = CreateChannelDataModelForFaultPane(parts[0].Trim(), Host);
                channel.PendingValue = TagFactory.CreateTag(value);
                imported.Add(channel);
            }

            _importedChannels.Clear();
            _importedChannels.AddRange(imported);
            var paths = imported.Select(channel => channel.ChannelPath).ToArray();
            // An empty import makes no gateway call, but it still leaves _importedChannels empty.
            if (paths.Length == 0)
            {
                return;
            }

            try
            {
                // ignoreErrors is true, so one bad path does not fail the lookup for the rest.
                var channelData = await Host.GetRunTimeService<IWorkspaceService>().GetMultipleChannelDataAsync(paths, true);
                UpdateWithImportedChannels(channelData);
            }
            catch (Exception error)
            {
                GetChannelDataErrorHandler(error, paths);
            }
        }
    }
}
