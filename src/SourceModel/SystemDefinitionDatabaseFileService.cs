using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.Xnet;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    ///  An envoy service that watches the reference definitions of instances of <see cref="SystemDefinitionDefinition"/> 
    ///  and tracks the MD5 of the file that a node references (only for XNET Device Mapping Tool instances).
    ///  If the hash of that file changes in a way
    ///  that makes it out of sync from the source, we show a warning or error message.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(SystemDefinitionDatabaseFileService))]
    [BindsToModelDefinitionType("SystemDefinition", VeriStandSourceModelConstants.ConfigurationNamespaceString)]
    [ImmediateBind]
    public class SystemDefinitionDatabaseFileServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new SystemDefinitionDatabaseFileService();
        }
    }

    /// <summary>
    /// <see cref="SourceModel"/> envoy service that handles updating database references in a system definition.
    /// </summary>
    internal sealed class SystemDefinitionDatabaseFileService : SystemDefinitionNodeFileService
    {
        /// <summary>
        /// A tracker is still created when the database file is absent, as long as its directory
        /// exists.
        /// </summary>
        protected override bool WatchNonExistentFile => true;

        protected override FileVersionTracker CreateFileVersionTracker(MappingDiagramNode node, ProjectSharedFileWatcherService fileWatcherService)
        {
            // Only XNETDeviceMappingNode is accepted; any other node type throws
            // InvalidCastException.
            return new DatabaseFileVersionTracker((XNETDeviceMappingNode)node, GetPathForNode(node), fileWatcherService);
        }

        /// <summary>
        /// Gets the database path for this node while also ensuring the saved path we store within the source model is correct.
        /// </summary>
        protected override string GetPathForNode(MappingDiagramNode node)
        {
            return GetDatabasePath((XNETDeviceMappingNode)node);
        }

        /// <summary>
        /// The database alias is resolved through IXnetSupport. A resolved path is saved as the
        /// node's setting and returned. Otherwise the last saved path is used, which may be null.
        /// Returns null when the database or its name is missing.
        /// </summary>
        private string GetDatabasePath(XNETDeviceMappingNode node)
        {
            string databaseName = node.BaseNode.GetDatabase()?.Name;
            if (string.IsNullOrEmpty(databaseName))
            {
                return null;
            }

            var xnetSupport = this.Host.GetSharedExportedValue<IXnetSupport>();
            string pathForDatabase = xnetSupport.GetDatabaseFilePathForAlias(databaseName);

            if (!string.IsNullOrEmpty(pathForDatabase))
            {
                node.SetDatabasePathSetting(pathForDatabase);
                return pathForDatabase;
            }

            return node.GetDatabasePathSetting();
        }

        protected override void OnTransactionStateChanged(object? sender, TransactionEventArgs args)
        {
            // Transactions that are not yet finished are ignored.
            if (!args.IsFinishedTransaction())
            {
                return;
            }

            // Only target conversions rebuild trackers, and only for the converted target's XNET
            // nodes.
            if (HasConvertTargetTag(args, out ConvertTargetTag? convertTargetTag))
            {
                HandleTargetConversion(convertTargetTag!.TargetDefinition, convertTargetTag.CurrentNodes.OfType<XNETDeviceMappingNode>());
            }
        }
    }
}
