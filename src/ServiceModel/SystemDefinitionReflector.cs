/*
 * Answers HMI queries about channels in the active VeriStand system definition by looking each
 * node up by path from the definition's root node. Each query that looks up a node first checks,
 * through the shared VeriStandHelper, that a definition is active, and returns an empty string,
 * false, null or Unknown when none is. When the helper reports that ActiveSystemDefinition has
 * changed, one batched Configure notification is raised.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.SystemReflection;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// MEF exports this class as the ISystemReflector, and Host is injected on import.
    /// </summary>
    [Export(typeof(ISystemReflector))]
    public class SystemDefinitionReflector : ISystemReflector, IPartImportsSatisfiedNotification
    {
        [Import]
        public ICompositionHost Host { get; set; }

        /// <summary>
        /// The helper is fetched on every read, so the result follows the currently active
        /// definition.
        /// </summary>
        public bool SystemConfigurationExists => Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition != null;

        public string GetUnits(string nodeName)
        {
            if (SystemConfigurationExists)
            {
                ((BaseNode)Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root).FindNodeByPath(nodeName, out var node);
                // The lookup's success flag is ignored here; a node that is not an IChannel fails
                // the as-cast and falls through to the empty string.
                var channel = node as IChannel;

                if (channel is not null)
                {
                    return channel.ScaleUnits;
                }
            }

            return string.Empty;
        }

        public bool IsWritable(string nodeName)
        {
            // Short-circuit order matters: IsOperatorConfigurable is only reached after the path
            // lookup has succeeded.
            return SystemConfigurationExists &&
                   ((BaseNode)Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root).FindNodeByPath(nodeName, out var node) &&
                   VeriStandInterop.IsOperatorConfigurable(node);
        }

        public bool NodeExists(string nodeName)
        {
            return SystemConfigurationExists &&
                   ((BaseNode)Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root).FindNodeByPath(nodeName, out _);
        }

        public IList<Tuple<string, object>> GetNodeEnumValues(string nodeName)
        {
            if (SystemConfigurationExists)
            {
                ((BaseNode)Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root).FindNodeByPath(nodeName, out var node);
                var channel = node as IChannel;

                if (channel is not null)
                {
                    var enumNames = new string[0];
                    var enumValues = new double[0];
                    // The empty arrays are replaced through the out parameters; names and values
                    // are paired by index.
                    channel.GetValueTable(out enumNames, out enumValues);

                    // For example, names ["Off", "On"] with values [0, 1] give (Off, 0) and (On,
                    // 1), with each double boxed as object.
                    return enumNames.Select((t, i) => new Tuple<string, object>(t, enumValues[i])).ToList();
                }
            }

            // Null, not an empty list, signals that there is no active definition or that the node
            // is not a channel.
            return null;
        }

        public ISystemNode GetNode(string nodeName)
        {
            return null;
        }

        public event EventHandler<NodesChangedBatchedEventArgs> BatchedSystemConfigurationChanged;

        protected virtual void OnBatchedSystemConfigurationChanged()
        {
            // The notification names no particular node and carries a single empty path.
            BatchedSystemConfigurationChanged?.Invoke(this, new NodesChangedBatchedEventArgs(new List<string> { string.Empty }, NodeChangedAction.Configure));
        }

        public void OnImportsSatisfied()
        {
            // A weak handler keeps the shared helper from holding this reflector alive, and it is
            // attached here because Host must already be imported.
            WeakEventManager<VeriStandHelper, PropertyChangedEventArgs>.AddHandler(Host.GetSharedExportedValue<VeriStandHelper>(), nameof(VeriStandHelper.PropertyChanged), this.VeriStandHelperPropertyChanged);
        }

        private void VeriStandHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes on the helper are ignored.
            if (e.PropertyName == nameof(VeriStandHelper.ActiveSystemDefinition))
            {
                OnBatchedSystemConfigurationChanged();
            }
        }

        public IList<string> GetAllNodeNames()
        {
            throw new NotSupportedException();
        }

        public IList<ISystemNode> GetNodesWithType(IReadOnlyList<NIType> supportedTypes)
        {
            throw new NotSupportedException();
        }

        public NIType GetDataType(string nodeName)
        {
            var veriStandHelper = Host.GetSharedExportedValue<VeriStandHelper>();
            if (SystemConfigurationExists &&
                ((BaseNode) veriStandHelper.ActiveSystemDefinition.Root).FindNodeByPath(nodeName, out var node))
            {
                return GetDataType(node);
            }

            return NITypes.Unknown;
        }

        private static NIType GetDataType(BaseNode node)
        {
            if (node.TryGetDimensionality(out var rowDimension, out var columnDimension))
            {
                return CreateDataTypeForDimensions(rowDimension, columnDimension);
            }

            return NITypes.Unknown;
        }

        /// <summary>
        /// Channel values are doubles shaped by their dimensions. For example, 3x4 gives a 2-D
        /// fixed-size array [3, 4], 5x1 gives [5], 1x7 gives [7], and 1x1 gives a scalar Double.
        /// </summary>
        private static NIType CreateDataTypeForDimensions(int rowDimension, int columnDimension)
        {
            if (rowDimension > 1 && columnDimension > 1)
            {
                return NITypes.Double.MakeFixedSizeArray(new int[] { rowDimension, columnDimension });
            }

            if (rowDimension > 1 && columnDimension == 1)
            {
                return NITypes.Double.MakeFixedSizeArray(new int[] { rowDimension });
            }

            if (rowDimension == 1 && columnDimension > 1)
            {
                return NITypes.Double.MakeFixedSizeArray(new int[] { columnDimension });
            }

            if (rowDimension == 1 && columnDimension == 1)
            {
                return NITypes.Double;
            }

            // Any dimension below 1, such as 0x3, reaches this line.
            return NITypes.Unknown;
        }

        public bool IsDisabled(string nodeName)
        {
            return false;
        }

        public bool HasError(string nodeName)
        {
            return false;
        }

        public bool IsConfigured(string nodeName)
        {
            return true;
        }

        public IRenameHelper GetRenameHelper()
        {
            return Host.GetSharedExportedValue<IRenameHelper>();
        }

        public string GetDisplayLabel(string nodeName)
        {
            // The label is derived from the path text alone, without looking up the node.
            return ChannelUtilities.ConvertChannelToLabel(nodeName);
        }
    }
}
