using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using Target = NationalInstruments.VeriStand.SystemDefinitionAPI.Target;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// A convenient class for defining the default behavior when converting system definition content.
    /// </summary>
    public abstract class SystemDefinitionContentConverter : ISystemDefinitionContentConverter
    {
        /// <summary>
        /// Creates the content of the type that will be added to the node
        /// </summary>
        /// <param name="baseNode">The base node.</param>
        /// <param name="target">The target that contains the base node, may be null.</param>
        /// <param name="createInfo">The create info for the parent node.</param>
        /// <returns>A new instance of the content to be rendered in the mapping diagram, 
        /// returns null if the base node type is not supported.</returns>
        public abstract Content CreateMappingContent(BaseNode baseNode, VeriStand.SystemDefinitionAPI.Target target,
            ElementCreateInfo createInfo);

        /// <inheritdoc />
        public virtual Content MutateMappingContent(BaseNode baseNode, Content content)
        {
            // By default the content is returned as it is, so converters that don't override this
            // leave existing content alone.
            return content;
        }
    }

    /// <summary>
    /// Converts known base node representation to the corresponding mapping diagram content.
    /// </summary>
    [Export(typeof(ISystemDefinitionContentConverter))]
    public class PluginSystemDefinitionConverter : SystemDefinitionContentConverter
    {
        /// <inheritdoc />
        public override Content CreateMappingContent(BaseNode baseNode, VeriStand.SystemDefinitionAPI.Target target,
            ElementCreateInfo createInfo)
        {
            // Checks run in this order and the first match wins. A node that matches none of them
            // gets null and is treated as unsupported.
            if (baseNode is VeriStand.SystemDefinitionAPI.DAQDevice)
            {
                return BasicMappingDiagramNode.Create(createInfo);
            }

            if (baseNode is VeriStand.SystemDefinitionAPI.ReflectiveMemory)
            {
                return BasicMappingDiagramNode.Create(createInfo);
            }

            if (baseNode is VeriStand.SystemDefinitionAPI.SystemChannels)
            {
                return BasicMappingDiagramNode.Create(createInfo);
            }

            if (baseNode is VeriStand.SystemDefinitionAPI.UserChannels)
            {
                return UserChannelsMappingNode.Create(createInfo);
            }

            if ((baseNode is VeriStand.SystemDefinitionAPI.SLSC) && baseNode.GetChildren().Any())
            {
                //we're only adding slsc nodes if it has an child. Otherwise, it's covered by the plugin view.
                return SlscMappingNode.Create(createInfo);
            }

            if (baseNode is VeriStand.SystemDefinitionAPI.Model)
            {
                return SimulationModel.Create(createInfo);
            }

            if (baseNode is VeriStand.SystemDefinitionAPI.Aliases)
            {
                return AliasMappingNode.Create(createInfo);
            }

            // Only whether the node is an SLSC module matters here; the chassis that comes out is
            // not used.
            VeriStand.SystemDefinitionAPI.SLSCChassis chassis;
            if (baseNode.IsSlscModuleCustomDevice(out chassis))
            {
                return SlscModuleCustomDevice.Create(createInfo);
            }

            // Alarms get a node only if at least one alarm has a status channel. An empty alarm
            // list, or one without status channels, returns null.
            if (baseNode is VeriStand.SystemDefinitionAPI.Alarms)
            {
                foreach (var alarm in ((VeriStand.SystemDefinitionAPI.Alarms) baseNode).GetAlarmList(true))
                {
                    if (alarm.GetAlarmStatusChannel() != null)
                    {
                        return AlarmsMappingNode.Create(createInfo);
                    }
                }

                return null;
            }

            return null;
        }

        /// <inheritdoc />
        public override Content MutateMappingContent(BaseNode baseNode, Content content)
        {
            VeriStand.SystemDefinitionAPI.SLSCChassis chassis;
            // The type test stops content that is already a SlscModuleCustomDevice from being
            // replaced again on every pass.
            if (baseNode.IsSlscModuleCustomDevice(out chassis) && (!(content is SlscModuleCustomDevice)))
            {
                return MutateSlscModuleCustomDevice(baseNode, content);
            }

            return content;
        }

        /// <summary>
        /// Swaps a plain CustomDevice for a SlscModuleCustomDevice bound to the same base node.
        /// Content that is not a CustomDevice is returned unchanged.
        /// </summary>
        private Content MutateSlscModuleCustomDevice(BaseNode baseNode, Content content)
        {
            CustomDevice customDevice = content as CustomDevice;
            if (customDevice != null)
            {
                ElementCreateInfo info = new ElementCreateInfo(customDevice.Host);
                info.AttachService(baseNode);
                SlscModuleCustomDevice replacementContent = SlscModuleCustomDevice.Create(info);
                // The replacement is added to the same diagram and takes over the old node's
                // bounds, name and terminal layout, so it appears in the same place.
                customDevice.OwningDiagram.AddContent(replacementContent);
                replacementContent.Bounds = customDevice.Bounds;

                replacementContent.Name = customDevice.Name;
                replacementContent.TerminalLayoutStrategy = customDevice.TerminalLayoutStrategy;
                // Wires on the old terminals are removed, not moved across, so the replacement
                // starts with no wire connections.
                foreach (MappingDiagramNodeTerminal terminal in customDevice.MappingTerminals)
                {
                    if (terminal.ConnectedWire != null)
                    {
                        terminal.RemoveConnectedWireBranch();
                    }
                }

                // The old device is deleted only after its values have been copied.
                customDevice.Delete();
                return replacementContent;
            }

            return content;
        }
    }
}
