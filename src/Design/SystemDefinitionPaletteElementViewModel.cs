using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    ///     Base ViewModel for all elements in the System Definition Palette.
    /// </summary>
    public class SystemDefinitionPaletteElementViewModel : ViewModelBase, IProvideCommandContent
    {
        /// <summary>
        ///     Weight of the ConfigureName command.
        ///     Derived classes can use this value to have a Configure command ordered before or after this default.
        /// </summary>
        protected const double ConfigureNameWeight = 0.4;

        /// <summary>
        ///     Gets a command to specify a new name for User Channels and Aliases.
        /// </summary>
        public static readonly ICommandEx ConfigureName = new ShellSelectionRelayCommand(ExecuteConfigureName, CanConfigureName)
        {
            LabelTitle = LocalizedStrings.SystemDefinitionPalette_Configuration_Name,
            UniqueId = "http://www.ni.com/VeriStand.SystemDefinitionPalette:ConfigureName",
            Weight = ConfigureNameWeight
        };

        /// <summary>
        ///     Gets a command to specify a description for User Channels and Aliases.
        /// </summary>
        public static readonly ICommandEx ConfigureDescription = new ShellSelectionRelayCommand(ExecuteConfigureDescription, CanConfigureDescription)
        {
            LabelTitle = LocalizedStrings.SystemDefinitionPalette_Configuration_Description,
            UniqueId = "http://www.ni.com/VeriStand.SystemDefinitionPalette:ConfigureDescription",
            Weight = ConfigureNameWeight + 0.05
        };

        private string _configuredName = string.Empty;
        private string _configuredDescription = string.Empty;

        /// <summary>
        ///     The BaseNode managed by this ViewModel.
        /// </summary>
        public new BaseNode Model
        {
            get
            {
                return (BaseNode)base.Model;
            }

            set
            {
                base.Model = value;
            }
        }

        /// <summary>
        ///     Gets the BaseNode that serves as the parent of the element.
        /// </summary>
        protected BaseNode ParentBaseNode { get; }

        /// <summary>
        ///     Gets the host of the ViewModel (should be VeriStand Engineering Workspace).
        /// </summary>
        public ICompositionHost Host { get; }

        /// <summary>
        ///     The default name of the BaseNode if no name has been configured.
        /// </summary>
        protected internal virtual string DefaultNewElementName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        ///     Gets or sets the configured name of the BaseNode.
        /// </summary>
        public string ConfiguredName
        {
            get
            {
                return _configuredName;
            }

            set
            {
                // The equality check suppresses change notification when the value is unchanged.
                if (value != _configuredName)
                {
                    _configuredName = value;
                    NotifyPropertyChanged("ConfiguredName");
                }
            }
        }

        /// <summary>
        ///     Gets or sets the configured description of the BaseNode.
        /// </summary>
        public string ConfiguredDescription
        {
            get
            {
                return _configuredDescription; ;
            }

            set
            {
                if (value != _configuredDescription)
                {
                    _configuredDescription = value;
                    NotifyPropertyChanged("ConfiguredDescription");
                }
            }
        }

        /// <summary>
        ///     Initializes new instance of the <see cref="SystemDefinitionPaletteElementViewModel" /> class.
        /// </summary>
        /// <param name="baseNode">The BaseNode managed by this ViewModel.</param>
        /// <param name="parentBaseNode">The parent (if any) of the BaseNode.</param>
        /// <param name="host">The host of the ViewModel (should be VeriStand Engineering Workspace).</param>
        public SystemDefinitionPaletteElementViewModel(BaseNode baseNode, BaseNode parentBaseNode, ICompositionHost host)
        {
            // Model must be assigned before InitializeConfiguration, which reads it.
            Model = baseNode;
            ParentBaseNode = parentBaseNode;
            Host = host;

            // DefaultNewElementName is virtual and is read here, during base construction. An
            // override therefore runs before the derived constructor body and cannot rely on
            // fields that body sets.
            InitializeConfiguration(Model);
        }

        /// <summary>
        ///     Initializes the configured values for each configurable element.
        /// </summary>
        /// <param name="model">The model to be used if not null.</param>
        private void InitializeConfiguration(BaseNode model)
        {
            // With no model the name falls back to the default. The description becomes null,
            // replacing the empty-string initializer.
            ConfiguredName = model?.Name ?? DefaultNewElementName;
            ConfiguredDescription = model?.Description;
        }

        /// <summary>
        ///     Applies the current configuration to the Model. Create a new Model if one does not exist.
        /// </summary>
        /// <param name="forWho">The object that should be updated as a result of this operation.</param>
        /// <returns>The BaseNodes that were updated as a result of applying the configuration.</returns>
        public IEnumerable<BaseNode> ApplyConfiguration(Element forWho)
        {
            // This is captured before CreateModel runs, so ApplyConfigurationToModel can tell that
            // the model was created in this call.
            var isNewModel = Model == null;
            if (isNewModel)
            {
                Model = CreateModel();
                // The base CreateModel returns null. In that case nothing is enlisted and an empty
                // sequence is returned.
                if (Model != null)
                {
                    // The add under ParentBaseNode is enlisted before the configuration is applied
                    // to the new node.
                    forWho.EnlistBaseNodeAdd(ParentBaseNode, Model);
                }
            }

            var updatedObjects = Enumerable.Empty<BaseNode>();
            if (Model != null)
            {
                updatedObjects = ApplyConfigurationToModel(Model, isNewModel, forWho);
            }
            return updatedObjects;
        }

        /// <summary>
        ///     Creates a BaseNode Model to be used by this ViewModel.
        ///     Derived classes should override this to provide creation functionality.
        /// </summary>
        /// <returns>The created model.</returns>
        protected virtual BaseNode CreateModel()
        {
            return null;
        }

        /// <summary>
        ///     Applies the current configuration to the BaseNode Model.
        ///     Lower-level classes should call this base method if not overridden, and any overriding should call this base method last.
        /// </summary>
        /// <param name="model">The BaseNode object to be configured.</param>
        /// <param name="isNewModel">Flag indicating if the model was created during this configuration.</param>
        /// <param name="forWho">The object that should be updated as a result of this operation.</param>
        /// <returns>Enumerable of any other BaseNodes which need to be updated as a result of this change.</returns>
        protected virtual ISet<BaseNode> ApplyConfigurationToModel(BaseNode model, bool isNewModel, Element forWho)
        {
            // as long as it isn't a new Model, then we should have a unique name before trying to rename this object.
            if (!isNewModel)
            {
                // Only existing models are renamed here. A newly created model keeps whatever name
                // CreateModel gave it.
                var uniqueName = GetUniqueNameFromConfiguration(true);
                forWho.EnlistRenameBaseNode(model, ref uniqueName);
            }

            forWho.EnlistSetDescription(model, ConfiguredDescription);

            // The base result holds just the model. Overrides add their extra nodes and call this
            // base method last, as documented above.
            return new HashSet<BaseNode>(model.ToEnumerable());
        }

        /// <summary>
        /// Computes the name from the current configuration and returns a name that is unique in the parent.
        /// </summary>
        /// <param name="forRename">true if the name is being used for a rename.  Some checks will not be performed.</param>
        /// <returns>The unique name from the configuration.</returns>
        protected string GetUniqueNameFromConfiguration(bool forRename)
        {
            // we don't want to call IsUnique on our current name, as that will always trip.
            if (Model != null && Model.Name == ConfiguredName)
            {
                return ConfiguredName;
            }

            // A null or empty configured name falls back to DefaultNewElementName. ParentBaseNode
            // is dereferenced here and must not be null.
            return VeriStandHelper.FindUniqueNameForChild(ParentBaseNode.BaseNodeType, !string.IsNullOrEmpty(ConfiguredName) ? ConfiguredName : DefaultNewElementName, forRename);
        }

        #region CommandHandlers

        private static bool CanConfigureName(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The cast assumes a text parameter. Any other parameter type throws
            // InvalidCastException.
            var textParameter = (ITextCommandParameter)parameter;
            var items = selection.OfType<SystemDefinitionPaletteElementViewModel>();
            // The text and italic style are set even when the command ends up disabled. A
            // selection of 3 shows the multiple-selected string formatted with 3, in italics.
            textParameter.Text = GetNameFromSelection(items);
            textParameter.Italicize = items.HasMoreThan(1);

            // Renaming is enabled only for a single selected element.
            return items.HasExactly(1) && host.CanEditActiveSystemDefinition();
        }

        /// <summary>
        ///     Gets a name based on the selection of ViewModels. If there is more than one ViewModel in the selection, a multiple selected string is returned.
        /// </summary>
        /// <param name="viewModels">The view models to get the name from.</param>
        /// <returns>Name based on the selection.</returns>
        internal static string GetNameFromSelection(IEnumerable<SystemDefinitionPaletteElementViewModel> viewModels)
        {
            // An empty selection is not exactly one, so it yields the multiple-selected string
            // with a count of 0.
            return viewModels.HasExactly(1) ? viewModels.Single().ConfiguredName : string.Format(CultureInfo.InvariantCulture, LocalizedStrings.NameCommand_MultipleSelected, viewModels.Count());
        }

        private static void ExecuteConfigureName(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var vms = selection.OfType<SystemDefinitionPaletteElementViewModel>();

            foreach (var vm in vms)
            {
                // Only the view model changes here. The model is updated later by
                // ApplyConfiguration.
                vm.ConfiguredName = TextCommandParameter.GetText(parameter);
            }
        }

        private static bool CanConfigureDescription(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var vms = selection.OfType<SystemDefinitionPaletteElementViewModel>();

            var description = vms.GetCommonItem(vm => vm.ConfiguredDescription);

            // A null or empty description is shown as empty text.
            TextCommandParameter.SetText(parameter, (!string.IsNullOrEmpty(description) ? description : string.Empty));

            // Unlike the name, the description can be edited for any selection size.
            return host.CanEditActiveSystemDefinition();
        }

        private static void ExecuteConfigureDescription(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var vms = selection.OfType<SystemDefinitionPaletteElementViewModel>();

            foreach (var vm in vms)
            {
                // Every selected element receives the same description text.
                vm.ConfiguredDescription = TextCommandParameter.GetText(parameter);
            }
        }

        /// <summary>
        ///     Command Handler used for validating when a System Definition can be edited.
        /// </summary>
        /// <param name="parameter">The command parameter for this command.</param>
        /// <param name="host">The composition host providing services to this ViewModel.</param>
        /// <param name="site">The document edit site where the context menu is being invoked.</param>
        /// <returns>Returns true if the selected System Definition can be edited.</returns>
        protected static bool CanEditSystemDefinition(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            return host.CanEditActiveSystemDefinition();
        }

        #endregion

        #region Implementation of IProvideCommandContent

        /// <inheritdoc />
        public string EditingContext
        {
            get
            {
                // The runtime type is used, so each derived view model gets its own editing
                // context.
                return GetType().FullName;
            }
        }

        /// <inheritdoc />
        public bool GetHandled<T>()
        {
            return false;
        }

        /// <inheritdoc />
        public double GetWeight<T>()
        {
            // This is 0.4 + 0.1 = 0.5, which places this content after Name (0.4) and Description
            // (0.45).
            return ConfigureNameWeight + 0.1;
        }

        /// <inheritdoc />
        public virtual void CreateCommandContent(ICommandPresentationContext context)
        {
            using (context.AddSystemDefinitionConfigurationContent())
            {
                context.Add(ConfigureName, new TextBoxFactory());
                // The description box is taller with its label above it, so it can hold longer
                // multi-line text.
                context.Add(ConfigureDescription, new TextBoxFactory { Height = 75, LabelOrientation = System.Windows.Controls.Orientation.Vertical });
            }
        }

        #endregion
    }
}
