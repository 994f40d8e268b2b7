using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Plugins
{
    [Export(typeof(ISystemDefinitionContentConverter))]
    public class PluginSystemDefinitionConverter : SystemDefinitionContentConverter
    {
        public override Content CreateMappingContent(BaseNode baseNode, Target target, ElementCreateInfo createInfo)
        {
            // create the node based on the type of the BaseNode defined in the System Definition
            // for certain nodes (Aliases) return null if you don't want to create content for that node
            switch (baseNode)
            {
                case DAQDevice _:
                    return BasicMappingDiagramNode.Create(createInfo);

                case ReflectiveMemory _:
                    return BasicMappingDiagramNode.Create(createInfo);

                case SystemChannels _:
                    return BasicMappingDiagramNode.Create(createInfo);

                case UserChannels _:
                    return UserChannelsMappingNode.Create(createInfo);

                case SLSC _ when baseNode.GetChildren().Any():
                    return SlscMappingNode.Create(createInfo);

                case Model _:
                    return SimulationModel.Create(createInfo);
            }

            if (RequiresAliasNode(baseNode, target))
            {
                return AliasMappingNode.Create(createInfo);
            }

            if (baseNode.IsSlscModuleCustomDevice(out SLSCChassis _))
            {
                return SlscModuleCustomDevice.Create(createInfo);
            }

            return null;
        }

        private bool RequiresAliasNode(BaseNode node, Target target)
        {
            return node is Aliases && target != null && node.GetDescendantChannels().Any(c => target.IsSelfOrAncestorOf((c as Alias)?.LinkedChannel));       
        }

        public override Content MutateMappingContent(BaseNode baseNode, Content content)
        {
            // allow changing the node type for mapping nodes based on the BaseNode defined in the System Definition
            // this content mutation will only be called for nodes imported from the System Definition, this will not
            // be called for adding new nodes are pasting
            // Note that you must create new content nodes that connect the appropriate terminals to correspond to the
            // mutated content node.

            if (baseNode.IsSlscModuleCustomDevice(out SLSCChassis _))
            {
                if (!(content is SlscModuleCustomDevice))
                {
                    return MutateSlscModuleCustomDevice(baseNode, content);
                }
            }

            return content;
        }

        private Content MutateSlscModuleCustomDevice(BaseNode baseNode, Content content)
        {
            if (content is CustomDevice oldCD)
            {
                ElementCreateInfo createInfo = new ElementCreateInfo(oldCD.Host);
                createInfo.AttachService(baseNode);

                var newCD = SlscModuleCustomDevice.Create(createInfo);
                oldCD.OwningDiagram.AddContent(newCD);
                newCD.Bounds = oldCD.Bounds;
                newCD.Name = oldCD.Name;
                newCD.TerminalLayoutStrategy = oldCD.TerminalLayoutStrategy;

                foreach (MappingDiagramNodeTerminal terminal in oldCD.MappingTerminals)
                {
                    if (terminal.ConnectedWire != null)
                    {
                        terminal.RemoveConnectedWireBranch();
                    }
                }

                // remove old widget
                oldCD.Delete();

                return newCD;
            }

            return content;
        }
    }
}
