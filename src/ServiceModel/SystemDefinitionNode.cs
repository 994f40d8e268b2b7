using System;
using System.Collections.Generic;
using NationalInstruments.Hmi.Core.SystemReflection;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Represents a node in the system.
    /// </summary>
    public class SystemDefinitionNode : ISystemNode
    {
        /// <summary>
        /// Gets the parent node.
        /// </summary>
        public ISystemNode Parent { get; private set; }

        /// <summary>
        /// Gets the collection of child nodes.
        /// </summary>
        public IList<ISystemNode> Children { get; private set; }

        /// <summary>
        /// Gets the name of this node.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the user alias.
        /// </summary>
        public string UserAlias { get; private set; }

        /// <summary>
        /// Event to be invoked when a node changes.
        /// </summary>
        public event EventHandler<NodesChangedBatchedEventArgs> NodeChanged;

        /// <summary>
        /// Invokes the <see cref="NodeChanged"/> event.
        /// </summary>
        /// <param name="args">Event data that will be passed when the event is invoked.</param>
        protected virtual void OnNodeChanged(NodesChangedBatchedEventArgs args)
        {
            // Reading the delegate once through ?. means nothing happens when there are no
            // subscribers. It also means a handler removed on another thread between the check and
            // the call cannot cause a null dereference. Subscribers receive this node as sender.
            NodeChanged?.Invoke(this, args);
        }

        /// <inheritdoc />
        public IReadOnlyList<ICapability> SupportedCapabilities { get; private set; } = Array.Empty<ICapability>();
    }
}
