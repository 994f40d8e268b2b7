using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System.Collections.Generic;
using System.Linq;

using CD = NationalInstruments.VeriStand.Resources.LocalizedDescriptions;
using CS = NationalInstruments.VeriStand.Resources.LocalizedStrings;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// NI-internal use only. This class is subject to change without notice.
    /// Helps bind view model to view and also constructs a User Channel when the UserChannelPaletteViewModel instance added to the workspace.
    /// </summary>
    public class UserChannelPaletteViewModel : SystemDefinitionPaletteElementViewModel
    {
        /// <summary>
        /// Starts empty so that a missing model leaves units empty and raises no change
        /// notification.
        /// </summary>
        private string _configuredUnits = string.Empty;
        private double _initialValue;

        /// <summary>
        /// the default name for the UserChannelPaletteViewModel
        /// </summary>
        protected internal override string DefaultNewElementName => "User Channel";

        /// <summary>
        /// constructs a new instance using the specified underlying model
        /// </summary>
        /// <param name="baseNode">the model object which will be wired and bound to it</param>
        /// <param name="parentBaseNode">the parent entity where the entity will be added in the System Definition</param>
        /// <param name="host">the composition host</param>
        public UserChannelPaletteViewModel(BaseNode baseNode, BaseNode parentBaseNode, ICompositionHost host)
            : base(baseNode, parentBaseNode, host)
        {
            // A null model yields empty units and an initial value of 0.
            ConfiguredUnits = (Model as Channel)?.Units ?? string.Empty;
            ConfiguredInitialValue = Model?.InitialValue ?? 0;
        }

        /// <summary>
        /// the underlying model
        /// </summary>
        public new UserChannel Model
        {
            get => (UserChannel)base.Model;
            set => base.Model = value;
        }

        /// <summary>
        /// the configured units of the user channel
        /// </summary>
        public string ConfiguredUnits
        {
            get => _configuredUnits;

            set
            {
                // Notifies only on a real change; the comparison is ordinal and case-sensitive.
                if (value != _configuredUnits)
                {
                    _configuredUnits = value;
                    NotifyPropertyChanged(nameof(ConfiguredUnits));
                }
            }
        }

        /// <summary>
        /// the configured initial value of the user channel
        /// </summary>
        public double ConfiguredInitialValue
        {
            get => _initialValue;

            set
            {
                // Exact double comparison: assigning NaN always counts as a change, because NaN
                // never equals itself.
                if (value != _initialValue)
                {
                    _initialValue = value;
                    NotifyPropertyChanged(nameof(ConfiguredInitialValue));
                }
            }
        }

        /// <summary>
        /// Both commands are created once and shared by every instance; the handlers act on
        /// whatever selection is passed in.
        /// </summary>
        static UserChannelPaletteViewModel()
        {
            // these commands do not need commandtargets defined as context menu will allow edit configuration
            ShellSelectionRelayCommand configureUnits = new ShellSelectionRelayCommand(ExecuteConfigureUnits, CanConfigureUnits)
            {
                LabelTitle = CS.SystemDefinitionPalette_Configuration_Units,
                UniqueId = "http://www.ni.com/VeriStand.SystemDefinitionPalette:ConfigureUnit"
            };

            ConfigureUnits = configureUnits;

            ShellSelectionRelayCommand initialValue = new ShellSelectionRelayCommand(ExecuteConfigureInitialValue, CanConfigureInitialValue)
            {
                LabelTitle = CS.SystemDefinitionPalette_Configuration_InitialValue,
                UniqueId = "http://www.ni.com/VeriStand.SystemDefinitionPalette:ConfigureInitialValue"
            };

            ConfigureInitialValue = initialValue;
        }

        /// <summary>
        /// Executes the configure commands
        /// </summary>
        public static readonly ICommandEx ConfigureUnits;

        /// <summary>
        /// Executes the configure commands
        /// </summary>
        public static readonly ICommandEx ConfigureInitialValue;

        /// <summary>
        /// The same text is written to every selected user channel view model, so one edit changes
        /// all of them.
        /// </summary>
        private static void ExecuteConfigureUnits(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            foreach (UserChannelPaletteViewModel vm in selection.OfType<UserChannelPaletteViewModel>())
            {
                vm.ConfiguredUnits = TextCommandParameter.GetText(parameter);
            }
        }

        private static bool CanConfigureUnits(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The can-execute check also prefills the text box from GetCommonItem, writing a null
            // or empty result as an empty string.
            string commonUnits = selection.OfType<UserChannelPaletteViewModel>().GetCommonItem(vm => vm.ConfiguredUnits);
            TextCommandParameter.SetText(parameter, !string.IsNullOrEmpty(commonUnits) ? commonUnits : string.Empty);
            return host.CanEditActiveSystemDefinition();
        }

        private static void ExecuteConfigureInitialValue(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            foreach (UserChannelPaletteViewModel vm in selection.OfType<UserChannelPaletteViewModel>())
            {
                // The parameter value must be a boxed double, or the unboxing cast throws; the
                // numeric box below is typed Double for this reason.
                vm.ConfiguredInitialValue = (double)ValueCommandParameter.GetValue(parameter);
            }
        }

        private static bool CanConfigureInitialValue(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            double? commonInitialValue = selection.OfType<UserChannelPaletteViewModel>().GetCommonValue(vm => vm.ConfiguredInitialValue);
            ValueCommandParameter.SetValue(parameter, commonInitialValue);
            return host.CanEditActiveSystemDefinition();
        }

        /// <summary>
        /// populates commands when the context menu or tool bar is being populated
        /// </summary>
        /// <param name="context">the command presentation context</param>
        /// <remarks>When this method is overridden, the overridden method must call the base implementation.</remarks>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // The remarks require the base call, so keep it before the configuration content.
            base.CreateCommandContent(context);
            using (context.AddSystemDefinitionConfigurationContent())
            {
                context.Add(ConfigureUnits, new TextBoxFactory());
                context.Add(ConfigureInitialValue, new NumericTextBoxFactory(NITypes.Double));
            }
        }

        /// <inheritdoc cref="SystemDefinitionPaletteElementViewModel.CreateModel" />
        protected override BaseNode CreateModel()
        {
            // The new node takes its values from the view model's current configuration.
            return new UserChannel(GetUniqueNameFromConfiguration(false), ConfiguredDescription, ConfiguredUnits, ConfiguredInitialValue);
        }

        /// <inheritdoc cref="SystemDefinitionPaletteElementViewModel.ApplyConfigurationToModel(BaseNode, bool, Element)" />
        protected override ISet<BaseNode> ApplyConfigurationToModel(BaseNode model, bool isNewModel, Element forWho)
        {
            // The base applies its shared configuration first; units and initial value are
            // enlisted on forWho and do not change the returned set.
            ISet<BaseNode> result = base.ApplyConfigurationToModel(model, isNewModel, forWho);
            forWho.EnlistSetUnits(model, ConfiguredUnits);
            // This cast throws if the model is not a UserChannel.
            UserChannel channelModel = (UserChannel)model;
            forWho.EnlistSetInitialValue(channelModel, ConfiguredInitialValue);
            return result;
        }
    }
}
