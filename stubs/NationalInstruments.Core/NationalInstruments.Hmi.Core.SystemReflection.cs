// Stand-in for NI's HMI framework system reflection (namespace NationalInstruments.Hmi.Core.SystemReflection):
// written from the plug-in's callers; not NI code. The reflector describes the nodes (channels, parameters)
// of the system that screens bind to.
using System;
using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Hmi.Core.Controls.Models;

namespace NationalInstruments.Hmi.Core.SystemReflection
{
    /// <summary>Something a node or a control can do (be read, be written, be graphed).</summary>
    public partial interface ICapability
    {
        string Name { get; }
    }

    /// <summary>The capabilities of HMI controls.</summary>
    public static partial class HmiCapabilities
    {
        public static ICapability Control { get; } = new Capability("Control");

        public static ICapability Indicator { get; } = new Capability("Indicator");

        public static ICapability Graph { get; } = new Capability("Graph");

        private sealed partial class Capability : ICapability
        {
            public Capability(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public override string ToString() => Name;
        }
    }

    /// <summary>What happened to the nodes of a <see cref="NodesChangedBatchedEventArgs"/>.</summary>
    public enum NodeChangedAction
    {
        Add,
        Remove,
        Rename,
        Configure
    }

    /// <summary>A batch of node changes.</summary>
    public partial class NodesChangedBatchedEventArgs : EventArgs
    {
        public NodesChangedBatchedEventArgs(IList<string> nodeNames, NodeChangedAction action)
        {
            Action = action;
        }

        public NodeChangedAction Action { get; }
    }

    /// <summary>A node of the reflected system.</summary>
    public partial interface ISystemNode
    {
        ISystemNode Parent { get; }

        IList<ISystemNode> Children { get; }

        string Name { get; }

        string UserAlias { get; }

        IReadOnlyList<ICapability> SupportedCapabilities { get; }

        event EventHandler<NodesChangedBatchedEventArgs> NodeChanged;
    }

    /// <summary>Describes the system (its nodes, their types and units) that screens bind to.</summary>
    public partial interface ISystemReflector
    {
        bool SystemConfigurationExists { get; }

        event EventHandler<NodesChangedBatchedEventArgs> BatchedSystemConfigurationChanged;

        string GetUnits(string nodeName);

        bool IsWritable(string nodeName);

        bool NodeExists(string nodeName);

        IList<Tuple<string, object>> GetNodeEnumValues(string nodeName);

        ISystemNode GetNode(string nodeName);

        NIType GetDataType(string nodeName);

        bool IsDisabled(string nodeName);

        bool HasError(string nodeName);

        bool IsConfigured(string nodeName);

        IRenameHelper GetRenameHelper();

        string GetDisplayLabel(string nodeName);
    }

    /// <summary>Finds the system reflector through the composition host.</summary>
    public static partial class SystemReflectorExtensions
    {
        public static ISystemReflector ActiveSystemReflector(this ICompositionHost host) => host?.GetSharedExportedValue<ISystemReflector>();
    }
}
