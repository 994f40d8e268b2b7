using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Concrete implementation of <see cref="SystemDefinitionPaletteElementViewModel"/> for the Alias node in the System Definition API.
    /// </summary>
    public class AliasPaletteViewModel : SystemDefinitionPaletteElementViewModel
    {
        #region Commands
        /// <summary>
        /// The command handling the configuration of the linked channel headers.
        /// </summary>
        public static readonly ICommandEx ConfigureLinkedChannelHeader = new ShellRelayCommand(null, CanEditSystemDefinition)
        {
            LabelTitle = LocalizedStrings.Alias_LinkedChannel_LabelTitle,
            UniqueId = "NI.VeriStand:Alias.LinkedChannel.Header"
        };

        /// <summary>
        /// The command handling the configuration of the linked channel.
        /// </summary>
        public static readonly ICommandEx ConfigureLinkedChannel = new ShellRelayCommand(null, CanEditSystemDefinition, HandleAttachToVisual)
        {
            UniqueId = "NI.VeriStand:Alias.LinkedChannel.Selection"
        };

        /// <summary>
        /// The command handling the configuration of the alias node path.
        /// </summary>
        public static readonly ICommandEx ConfigureLinkedChannelNodePath = new ShellRelayCommand(null, HandleUpdateNodePath)
        {
            UniqueId = "NI.VeriStand:Alias.LinkedChannel.NodePath"
        };
        #endregion

        #region Overrides
        /// <inheritdoc/>
        protected internal override string DefaultNewElementName => "Alias";
        #endregion

        #region Private Variables
        private BaseNode _configuredLinkedChannel;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="AliasPaletteViewModel"/> class
        /// using the given System Definition base node.
        /// </summary>
        /// <param name="baseNode">The System Definition base node of the Alias.</param>
        /// <param name="parentBaseNode">The base node for the Alias's parent.</param>
        /// <param name="host">The composition host.</param>
        public AliasPaletteViewModel(BaseNode baseNode, BaseNode parentBaseNode, ICompositionHost host)
            : base(baseNode, parentBaseNode, host)
        {
            // Model may be null, in which case the linked channel starts as null.
            ConfiguredLinkedChannel = Model?.LinkedChannel;
        }

        /// <summary>
        /// The underlying System Definition model instance.
        /// </summary>
        public new Alias Model
        {
            // Throws InvalidCastException if the base model is not an Alias.
            get => (Alias)base.Model;
            set => base.Model = value;
        }

        /// <summary>
        /// The linked channel for the alias.
        /// </summary>
        public BaseNode ConfiguredLinkedChannel
        {
            get => _configuredLinkedChannel;
            set
            {
                // Reference comparison: property change is raised only when a different node is
                // assigned.
                if (value != _configuredLinkedChannel)
                {
                    _configuredLinkedChannel = value;
                    NotifyPropertyChanged(nameof(ConfiguredLinkedChannel));
                }
            }
        }

        private static bool HandleUpdateNodePath(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var viewModel = GetViewModel(parameter);
            // Passes a null node path when no channel is linked.
            return VeriStandCommands.UpdateChannelSelectionNodePathText(parameter, viewModel.ConfiguredLinkedChannel?.NodePath, null, host);
        }

        private static void HandleAttachToVisual(PlatformVisual visual, ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var viewModel = GetViewModel(parameter);
            // Choosing a node from the mapping button writes it back through
            // ConfiguredLinkedChannel, which raises the change notification.
            VeriStandCommands.AttachToMappingButtonVisual(visual, viewModel.ParentBaseNode.GetDocumentRoot(), null, node => viewModel.ConfiguredLinkedChannel = node);
        }

        /// <summary>
        /// Requires exactly one selection parameter holding exactly one selected item; Single
        /// throws otherwise.
        /// </summary>
        private static AliasPaletteViewModel GetViewModel(ICommandParameter parameter) => (AliasPaletteViewModel)parameter.QueryService<SelectionCommandParameter>().Single().SelectedItems.Single();

        /// <inheritdoc />
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            base.CreateCommandContent(context);

            // The channel selection is added only for a single selection, which matches what
            // GetViewModel requires.
            if (context.Selection.HasExactly(1))
            {
                using (context.AddSystemDefinitionConfigurationContent())
                {
                    context.AddAliasChannelSelection(LocalizedStrings.Alias_LinkedChannel_LabelTitle, ParentBaseNode.GetDocumentRoot(), () => ConfiguredLinkedChannel, ConfigureLinkedChannelHeader, ConfigureLinkedChannel, ConfigureLinkedChannelNodePath, Host);
                }
            }
        }

        /// <inheritdoc />
        protected override BaseNode CreateModel() => new Alias(GetUniqueNameFromConfiguration(false), ConfiguredDescription, ConfiguredLinkedChannel?.NodePath ?? string.Empty);

        /// <inheritdoc />
        protected override ISet<BaseNode> ApplyConfigurationToModel(BaseNode model, bool isNewModel, Element forWho)
        {
            var affectedElements = base.ApplyConfigurationToModel(model, isNewModel, forWho);

            // Runs after the base configuration, for both new and existing models. A null linked
            // channel is passed through as is.
            forWho.EnlistSetDependentNodeValue(model, "Referenced Channel", ConfiguredLinkedChannel, false);

            return affectedElements;
        }
    }
}
