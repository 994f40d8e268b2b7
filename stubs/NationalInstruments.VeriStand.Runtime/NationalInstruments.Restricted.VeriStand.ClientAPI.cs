// Stand-in for VeriStand's restricted client API (namespace NationalInstruments.Restricted.VeriStand.ClientAPI): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Threading.Tasks;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.Restricted.VeriStand.ClientAPI
{
    public enum VeriStandPefEngineStatus
    {
        Loading,
        Running,
        Stopping,
        Stopped,
        Disconnected,
        Error,
    }

    /// <summary>The data engine (PE framework) that runs system definitions with data-engine targets.</summary>
    public partial interface IVeriStandPefEngine
    {
        VeriStandPefEngineStatus Status { get; }

        Task StartEngineAsync();

        Task StopEngineAsync();
    }

    /// <summary>Holds the composition the data engine's parts come from.</summary>
    public static partial class CompositionManager
    {
        public static ExportProvider ExportProvider { get; private set; }

        /// <summary>The data engine exported by the composition, if any.</summary>
        public static IVeriStandPefEngine Engine { get; private set; }

        public static Task InitializeAsync(ExportProvider exportProvider)
        {
            ExportProvider = exportProvider;
            Engine = exportProvider?.GetExportedValueOrDefault<IVeriStandPefEngine>();
            return Task.CompletedTask;
        }
    }

    /// <summary>The targets of a system definition that run on the data engine.</summary>
    public sealed partial class DataEngineTargets
    {
        private DataEngineTargets(IReadOnlyList<string> targetNames)
        {
        }

        /// <summary>
        /// Data-engine targets are those whose operating system is the data engine ("DataEngine" or "PEF").
        /// False when the system definition has none.
        /// </summary>
        public static bool TryGetDataEngineTargets(SystemDefinition systemDefinition, out DataEngineTargets targets)
        {
            var names = new List<string>();
            IEnumerable<Target> all = systemDefinition?.Root.GetTargets().GetTargetList();
            foreach (var target in all ?? new Target[0])
            {
                var os = target.OperatingSystem ?? string.Empty;
                if (!target.DisableTarget && (os.Equals("DataEngine", StringComparison.OrdinalIgnoreCase) || os.Equals("PEF", StringComparison.OrdinalIgnoreCase)))
                {
                    names.Add(target.Name);
                }
            }
            targets = names.Count > 0 ? new DataEngineTargets(names) : null;
            return targets != null;
        }
    }

    public static partial class DataEngineExtensions
    {
        public const string DataEnginePrefix = "dataengine://";

        /// <summary>The address of the data engine that serves a gateway address.</summary>
        public static string AddDataEnginePrefix(this string gatewayIpAddress) =>
            gatewayIpAddress != null && gatewayIpAddress.StartsWith(DataEnginePrefix, StringComparison.OrdinalIgnoreCase)
                ? gatewayIpAddress
                : DataEnginePrefix + gatewayIpAddress;
    }
}
