/*
 * Supplies VeriStand commands to the studio window. The constructor registers key bindings for
 * deploy, undeploy and gateway connect and disconnect. CreateApplicationContent fills the Operate
 * and View menus and a title-bar gateway status drop-down. The element, selection and context-menu
 * hooks all share AddWireCommands to offer wire bundling. CanExecuteCommand adjusts the label and
 * visibility of action button commands from the selected model's run type, and project documents
 * get their content from VeriStandProjectDocumentEditingSupport.
 */
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Commands;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.ProjectExplorer;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ProjectCommands = NationalInstruments.VeriStand.Shell.ProjectCommands;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// The implementation class for the command content provider
    /// </summary>
    /// <seealso cref="NationalInstruments.Shell.PushCommandContent" />
    [ExportPushCommandContent]
    [BindsToKeyword("StudioWindow")]
    public class VeriStandCommandContentProvider : PushCommandContent
    {
        /// <summary>
        /// Set by composition import; it is read only when CreateApplicationContent hands it to the
        /// tool launcher content.
        /// </summary>
        [Import]
        public ICompositionHost Host { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandCommandContentProvider" /> class.
        /// </summary>
        public VeriStandCommandContentProvider()
        {
            // The collection is built once per instance, and the getter-only InputBindings
            // property returns this same object.
            var bindings = new InputBindingCollection();
            bindings.Add(VeriStandCommands.DeployCommand);
            bindings.Add(VeriStandCommands.UndeployCommand);
            bindings.Add(ProjectCommands.GatewayDisconnectCommand);
            bindings.Add(ProjectCommands.GatewayConnectCommand);

            InputBindings = bindings;
        }

        /// <summary>
        /// Lazy defers the resource lookup on Application.Current until the title-bar group is
        /// first built, and one factory is shared by every instance; if the resource is missing,
        /// TryFindResource gives null and the style stays null.
        /// </summary>
        private static readonly Lazy<DropDownButtonLayoutFactory> _gatewayStatusFactory = new Lazy<DropDownButtonLayoutFactory>(() => new DropDownButtonLayoutFactory
        {
            CreateLabel = false,
            ShowContentLabel = true,
            Margin = new Thickness(12, 0, 12, 0),
            Padding = new SMThickness(4, 5, 4, 4),
            ShowToolTip = true,
            RenderImageAsMask = false,
            Style = System.Windows.Application.Current.TryFindResource(PlatformFrameworkResourceKey.DropDownForTitleBarStyle) as Style
        });

        /// <summary>
        /// Creates the application content.
        /// </summary>
        /// <param name="context">Context for displaying the command.</param>
        public override void CreateApplicationContent(ICommandPresentationContext context)
        {
            base.CreateApplicationContent(context);

            context.Add(VeriStandCommands.DeployCommand);
            context.Add(VeriStandCommands.UndeployCommand);

            // Separators parented to the Operate menu split it into deploy, gateway connection and
            // new-item groups.
            context.Add(CreateSeparator(VeriStandCommands.OperateMenu));
            context.Add(ProjectCommands.GatewayConnectCommand);
            context.Add(ProjectCommands.GatewayDisconnectCommand);

            context.Add(CreateSeparator(VeriStandCommands.OperateMenu));
            context.Add(VeriStandCommands.CreateNewStimulusProfileCommand);
            context.Add(VeriStandCommands.CreateNewRealTimeSequenceCommand);

            // The separator goes through AddWeighted with an explicit weight instead of a plain
            // Add, placing it among other weighted View menu entries.
            VeriStandToolCommands.AddWeighted(context, CreateSeparator(MenuPathCommands.ViewMenu), 0.29);
            context.Add(ProjectCommands.OutputToolWindowCommand);

            // Deploy and Undeploy are added a second time inside the gateway status drop-down in
            // the title bar; the inner group is disposed before the title-bar builder.
            using (context.AddTitleBarContentBuilder())
            using (context.AddGroup(VeriStandCommands.GatewayStatusHeaderCommand, _gatewayStatusFactory.Value))
            {
                context.Add(VeriStandCommands.DeployCommand);
                context.Add(VeriStandCommands.UndeployCommand);
            }
            VeriStandToolCommands.AddVeriStandToolLauncherContent(context, Host);
        }

        /// <summary>
        /// Creates a separator shown under the given menu.
        /// </summary>
        /// <param name="menuParent">The menu that holds the separator.</param>
        private static ShellCommandInstance CreateSeparator(ICommandEx menuParent)
        {
            return new ShellCommandInstance(CommandHelpers.SeparatorItem)
            {
                MenuParent = menuParent
            };
        }

        /// <summary>
        /// Gets the collection of input bindings for handling key gestures.
        /// </summary>
        public override InputBindingCollection InputBindings { get; }

        /// <summary>
        /// Overrides base to handle element context menu content creation.
        /// </summary>
        /// <param name="context">Context interface.</param>
        public override void CreateCommandContentForElement(ICommandPresentationContext context)
        {
            // WIRE COMMANDS
            base.CreateCommandContentForElement(context);
            AddWireCommands(context);
        }

        /// <summary>
        /// Overrides base to handle element context menu content creation.
        /// </summary>
        /// <param name="context">Context interface.</param>
        public override void CreateCommandContentForSelection(ICommandPresentationContext context)
        {
            base.CreateCommandContentForSelection(context);
            AddWireCommands(context);
        }

        /// <summary>
        /// Creates the context menu content for presentation on the specified <see cref="DiagramSelectable"/>.
        /// </summary>
        /// <param name="context">Context interface.</param>
        /// <param name="sourceVisual">The visual on which the context menu is being presented.</param>
        public override void CreateContextMenuContent(ICommandPresentationContext context, PlatformVisual sourceVisual)
        {
            base.CreateContextMenuContent(context, sourceVisual);
            // Multi-selection context menus are enabled only when the context is a routed
            // context-menu event, which lets wire commands that need several selected wires appear
            // here.
            if (context is CreateContextMenuRoutedEventArgs eventArgs)
            {
                eventArgs.AllowMultipleSelectionContextMenu = true;
            }

            // Focus
            MappingFocusManager.AddFocusContextMenuCommands(context);

            // WIRE COMMANDS
            AddWireCommands(context);
        }

        public override bool CanExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled)
        {
            // Only the first selected ActionBooleanBaseButtonModel is checked; a sequence-file
            // action gets the sequence path label, any other run type restores the command's own
            // label, and with no such model the label is left as it was.
            if (CommandHelpers.AreEqual(command, ActionCommands.ActionPathCommand))
            {
                var actionModel = commandParameter.QueryService<SelectionCommandParameter>()
                                                  .FirstOrDefault()?.SelectedItems.GetSelectedModels<ActionBooleanBaseButtonModel>()
                                                  .FirstOrDefault();
                if (actionModel is not null)
                {
                    string labelTitle = actionModel.ActionRunType == ActionRunType.SequenceFile 
                        ? LocalizedStrings.VeriStandActionType_SequencePath
                        : ActionCommands.ActionPathCommand.LabelTitle;
                    ((ICommandParameter)commandParameter).LabelTitle = labelTitle;
                }
            }

            if (CommandHelpers.AreEqual(command, ActionCommands.ArgumentsCommand))
            {
                var actionModel = commandParameter.QueryService<SelectionCommandParameter>()
                                                  .FirstOrDefault()?.SelectedItems.GetSelectedModels<ActionBooleanBaseButtonModel>()
                                                  .FirstOrDefault();

                if (actionModel is not null)
                {
                    // Arguments stay visible for every run type except sequence files.
                    bool isVisible = actionModel.ActionRunType != ActionRunType.SequenceFile;

                    // Hiding the Arguments command will collapse the Action Argument Path Text Box
                    ((ICommandParameter)commandParameter).Visible = isVisible;
                }
            }

            // The label and visibility changes above never set handled, so the base class still
            // decides whether the command can execute.
            return base.CanExecuteCommand(command, sender, commandParameter, editSite, ref handled);
        }

        public override void CreateCommandContentForDocument(ICommandPresentationContext context, Document document)
        {
            // Only project documents get content here; any other document type receives nothing
            // from this provider.
            if (document is global::NationalInstruments.ProjectExplorer.Design.ProjectDocument)
            {
                VeriStandProjectDocumentEditingSupport.CreateCommandContentForDocument(context, document);
            }
        }

        private static void AddWireCommands(ICommandPresentationContext context)
        {
            // Bundling needs at least two wires: with three wires selected, HasMoreThan(1) is true
            // and Bundle is offered, while a single wire gets nothing. Unbundle needs just one
            // selected wire that is a cable. Each command is added twice, once to the
            // configuration pane Behavior group and once to the plain context.
            var selection = context.Selection.GetSelectedModels<Wire>();

            if (selection.HasMoreThan(1))
            {
                using (context.AddConfigurationPaneContent())
                using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
                {
                    context.Add(VeriStandCommands.BundleWiresCommand);
                }
                context.Add(VeriStandCommands.BundleWiresCommand);
            }

            if (selection.Any(w => w.IsCable()))
            {
                using (context.AddConfigurationPaneContent())
                using (context.AddGroup(ConfigurationPaneCommands.BehaviorGroupCommand))
                {
                    context.Add(VeriStandCommands.UnbundleWiresCommand);
                }
                context.Add(VeriStandCommands.UnbundleWiresCommand);
            }
        }
    }
}
