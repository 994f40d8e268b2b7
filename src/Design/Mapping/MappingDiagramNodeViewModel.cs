/*
 * Supplies the editor behavior for a mapping diagram node: a static set of shell commands for
 * terminal placement and automapping, their placement in the configuration pane and context menu,
 * and custom icon, sizing, terminal visuals and context help. The static constructor binds each
 * command to private static handlers. Those handlers read the selection or the edit site's
 * selected nodes and write TerminalLayoutStrategy to the resulting MappingDiagramNodes in one
 * transaction. Automap passes from HandleCanAutoMap, which requires exactly two automap-capable
 * nodes, through HandleAutoMap to the instance AutoMap method. That method may ask for a direction
 * and reports the result in the command parameter's tooltip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Services;
using SystemDefinitionAPI = NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// View Model for Mapping Diagram Node
    /// </summary>
    public class MappingDiagramNodeViewModel : GrowNodeViewModel, ICustomizeTerminalVisuals
    {
        /// <summary>
        /// These four labels are shared by the choice parameter and the four menu commands, so the
        /// configuration-pane combo box and the context submenu show identical text for each
        /// strategy.
        /// </summary>
        private const string InputsAndOutputsOnLeftText = "Inputs and outputs on left";
        private const string InputsAndOutputsOnRightText = "Inputs and outputs on right";
        private const string InputsOnLeftOutputsOnRightText = "Inputs on left; outputs on right";
        private const string InputsOnRightOutputsOnLeftText = "Inputs on right; outputs on left";
        /// <summary>
        /// One choice parameter instance is shared by every node view model.
        /// CanExecuteTerminalLayoutStrategy overwrites its Chosen value from whatever is currently
        /// selected, so it reflects the selection rather than any single node.
        /// </summary>
        private static readonly ICommandParameter _terminalLayoutStrategyCommandParameter;
        
        /// <summary>
        /// Sets the terminal layout strategy for the selected nodes
        /// </summary>
        public static readonly ICommandEx TerminalLayoutStrategyCommand;

        /// <summary>
        /// Group command for terminal layout strategies, to support both submenu and combo-box presentations
        /// </summary>
        public static readonly ICommandEx TerminalLayoutStrategyGroupCommand;

        /// <summary>
        /// Command for displaying text labels in the terminal layout menus
        /// </summary>
        public static readonly ICommandEx TerminalLayoutStrategyTextCommand;

        /// <summary>
        /// Sets the terminal layout strategy for the selected nodes to 'InputsAndOutputsOnLeft'
        /// </summary>
        public static readonly ICommandEx MoveInputsAndOutputsToLeftSideMenuCommand;

        /// <summary>
        /// Sets the terminal layout strategy for the selected nodes to 'InputsAndOutputsOnRight'
        /// </summary>
        public static readonly ICommandEx MoveInputsAndOutputsToRightSideMenuCommand;

        /// <summary>
        /// Sets the terminal layout strategy for the selected nodes to 'InputsOnLeftOutputsOnRight'
        /// </summary>
        public static readonly ICommandEx MoveInputsToLeftSideAndOutputsToRightSideMenuCommand;

        /// <summary>
        /// Sets the terminal layout strategy for the selected nodes to 'InputsOnRightOutputsOnLeft'
        /// </summary>
        public static readonly ICommandEx MoveInputsToRightSideAndOutputsToLeftSideMenuCommand;

        /// <summary>
        /// VeriStand automap
        /// </summary>
        public static readonly ICommandEx AutoMapCommand;

        /// <summary>
        /// The help ID for the Bundle Terminal that shows the list of tooltips if multiple channels are
        /// grouped in bundle
        /// </summary>
        public const string BundleTerminalHelpId = "NI.VeriStand:BundleTerminal";

        #region Constructors

        /// <summary>Creates the view model for the given node</summary>
        public MappingDiagramNodeViewModel(Node node) : base(node)
        {
        }

        /// <summary>
        /// Builds every static command once for the type. Order matters: the choice parameter must
        /// exist before it is attached by SetParameter. The group command must also be assigned
        /// before the four menu commands read it as their PopupMenuParent, or they would capture a
        /// null parent.
        /// </summary>
        static MappingDiagramNodeViewModel()
        {
            // Each choice pairs a TerminalLayoutStrategy value with its label.
            // ExecuteTerminalLayoutStrategy casts the chosen value straight back to
            // TerminalLayoutStrategy, so every choice value must be of that enum type.
            _terminalLayoutStrategyCommandParameter = new ChoiceCommandParameter()
            {
                Choices = new[]
                {
                    new ChoiceCommandParameterChoice(TerminalLayoutStrategy.InputsAndOutputsOnLeft, null, InputsAndOutputsOnLeftText),
                    new ChoiceCommandParameterChoice(TerminalLayoutStrategy.InputsAndOutputsOnRight, null, InputsAndOutputsOnRightText),
                    new ChoiceCommandParameterChoice(TerminalLayoutStrategy.InputsOnLeftOutputsOnRight, null, InputsOnLeftOutputsOnRightText),
                    new ChoiceCommandParameterChoice(TerminalLayoutStrategy.InputsOnRightOutputsOnLeft, null, InputsOnRightOutputsOnLeftText),
                },
            };

            // The combo-box variant: UIType "choice" makes it render as a selector, and its
            // handlers receive the picked strategy through the parameter instead of a fixed value.
            var terminalLayoutStrategyCommand = new ShellSelectionRelayCommand(ExecuteTerminalLayoutStrategy, CanExecuteTerminalLayoutStrategy)
            {
                UniqueId = "NI.MappingDiagramNodeViewModel:TerminalLayoutStrategy",
                LabelTitle = "Placement",
                UIType = "choice",
            };

            // SetParameter returns the command instance carrying the shared choice parameter. That
            // returned instance, not the bare relay command, is what the configuration pane adds.
            TerminalLayoutStrategyCommand = terminalLayoutStrategyCommand.SetParameter(_terminalLayoutStrategyCommandParameter);

            // Has no handlers; it only serves as the parent under which the four menu commands are
            // grouped.
            TerminalLayoutStrategyGroupCommand = new ShellRelayCommand()
            {
                UniqueId = "NI.MappingDiagramNodeViewModel:TerminalLayoutStrategyGroup",
                LabelTitle = "Terminal placement"
            };

            // Also handler-less; it is the command the static note text is attached to in the
            // configuration pane.
            TerminalLayoutStrategyTextCommand = new ShellRelayCommand()
            {
                UniqueId = "NI.MappingDiagramNodeViewModel:TerminalLayoutStrategyText"
            };

            // Each menu command fixes its strategy inside the lambdas and ignores the parameter's
            // value. Clicking it applies that strategy, while its can-execute lambda only updates
            // the check mark.
            var moveInputsAndOutputsToLeftSideMenuCommand = new ShellSelectionRelayCommand(
                (parameter, selection, host, site) => ExecuteTerminalLayoutStrategyFromMenu(selection, TerminalLayoutStrategy.InputsAndOutputsOnLeft, site),
                (parameter, selection, host, site) => CanExecuteTerminalLayoutStrategyFromMenu(parameter, selection, TerminalLayoutStrategy.InputsAndOutputsOnLeft, site))
            {
                UniqueId = "NI.MappingDiagramNodeViewModel:MoveInputsAndOutputsToLeftSide",
                LabelTitle = InputsAndOutputsOnLeftText,
                PopupMenuParent = TerminalLayoutStrategyGroupCommand
            };

            MoveInputsAndOutputsToLeftSideMenuCommand = moveInputsAndOutputsToLeftSideMenuCommand;

            var moveInputsAndOutputsToRightSideMenuCommand = new ShellSelectionRelayCommand(
                (parameter, selection, host, site) => ExecuteTerminalLayoutStrategyFromMenu(selection, TerminalLayoutStrategy.InputsAndOutputsOnRight, site),
                (parameter, selection, host, site) => CanExecuteTerminalLayoutStrategyFromMenu(parameter, selection, TerminalLayoutStrategy.InputsAndOutputsOnRight, site))
            {
                UniqueId = "NI.MappingDiagramNodeViewModel:MoveInputsAndOutputsToRightSide",
                LabelTitle = InputsAndOutputsOnRightText,
                PopupMenuParent = TerminalLayoutStrategyGroupCommand
            };

            MoveInputsAndOutputsToRightSideMenuCommand = moveInputsAndOutputsToRightSideMenuCommand;

            var moveInputsToLeftSideAndOutputsToRightSideMenuCommand = new ShellSelectionRelayCommand(
                (parameter, selection, host, site) => ExecuteTerminalLayoutStrategyFromMenu(selection, TerminalLayoutStrategy.InputsOnLeftOutputsOnRight, site),
                (parameter, selection, host, site) => CanExecuteTerminalLayoutStrategyFromMenu(parameter, selection, TerminalLayoutStrategy.InputsOnLeftOutputsOnRight, site))
            {
                UniqueId = "NI.MappingDiagramNodeViewModel:MoveInputsToLeftSideAndOutputsToRightSide",
                LabelTitle = InputsOnLeftOutputsOnRightText,
                PopupMenuParent = TerminalLayoutStrategyGroupCommand
            };

            MoveInputsToLeftSideAndOutputsToRightSideMenuCommand = moveInputsToLeftSideAndOutputsToRightSideMenuCommand;

            var moveInputsToRightSideAndOutputsToLeftSideMenuCommand = new ShellSelectionRelayCommand(
                (parameter, selection, host, site) => ExecuteTerminalLayoutStrategyFromMenu(selection, TerminalLayoutStrategy.InputsOnRightOutputsOnLeft, site),
                (parameter, selection, host, site) => CanExecuteTerminalLayoutStrategyFromMenu(parameter, selection, TerminalLayoutStrategy.InputsOnRightOutputsOnLeft, site))
            {
                UniqueId = "NI.MappingDiagramNodeViewModel:MoveInputsToRightSideAndOutputsToLeftSide",
                LabelTitle = InputsOnRightOutputsOnLeftText,
                PopupMenuParent = TerminalLayoutStrategyGroupCommand
            };

            MoveInputsToRightSideAndOutputsToLeftSideMenuCommand = moveInputsToRightSideAndOutputsToLeftSideMenuCommand;

            // Automap is exposed as a button. HandleCanAutoMap fills in its tooltip text, and
            // AutoMap temporarily replaces that text with a result message.
            var autoMap = new ShellSelectionRelayCommand(HandleAutoMap, HandleCanAutoMap);
            autoMap.UniqueId = "NI.VeriStand:AutoMapFromNode";
            autoMap.UIType = "button";
            autoMap.LabelTitle = "Automap";
            AutoMapCommand = autoMap;
        }

        /// <summary>
        /// Handles the combo-box command. Only view models whose model is a MappingDiagramNode are
        /// changed; other selected items are filtered out by OfType.
        /// </summary>
        private static void ExecuteTerminalLayoutStrategy(
            ICommandParameter parameter,
            IEnumerable<IViewModel> selection,
            NationalInstruments.Composition.ICompositionHost host,
            DocumentEditSite site)
        {
            var terminalLayoutStrategy = (TerminalLayoutStrategy)ValueCommandParameter.GetValue(parameter);
            TransactTerminalLayoutStrategyProperty(selection.Select(v => v.Model).OfType<MappingDiagramNode>(), terminalLayoutStrategy);
        }

        /// <summary>
        /// Runs as the can-execute check but has a side effect: it sets the combo box's displayed
        /// choice to the value GetCommonValue derives from the selected mapping nodes. It disables
        /// the command when no mapping node is selected.
        /// </summary>
        private static bool CanExecuteTerminalLayoutStrategy(
            ICommandParameter parameter,
            IEnumerable<IViewModel> selection,
            NationalInstruments.Composition.ICompositionHost host,
            DocumentEditSite site)
        {
            // The cast relies on this handler being attached only to the command built with the
            // shared ChoiceCommandParameter.
            var choiceParameter = (IChoiceCommandParameter)parameter;

            var nodes = selection.Select(v => v.Model).OfType<MappingDiagramNode>();
            choiceParameter.Chosen = nodes.GetCommonValue(model => model.TerminalLayoutStrategy);
            return nodes.Any();
        }

        /// <summary>
        /// Unlike the combo-box handler, the menu path ignores the passed selection. It applies the
        /// strategy to the nodes that VeriStandCommands.GetSelectedNodes returns for the edit site.
        /// </summary>
        private static void ExecuteTerminalLayoutStrategyFromMenu(
            IEnumerable<IViewModel> selection,
            TerminalLayoutStrategy terminalLayoutStrategy,
            DocumentEditSite site)
        {
            TransactTerminalLayoutStrategyProperty(VeriStandCommands.GetSelectedNodes(site), terminalLayoutStrategy);
        }

        /// <summary>
        /// Always returns true, so the menu items are never disabled. It only sets the item's check
        /// state: whether the selected nodes' TerminalLayoutStrategy equals this item's strategy,
        /// as reduced by GetSelectedValue.
        /// </summary>
        private static bool CanExecuteTerminalLayoutStrategyFromMenu(
            ICommandParameter parameter,
            IEnumerable<IViewModel> selection,
            TerminalLayoutStrategy terminalLayoutStrategy,
            DocumentEditSite site)
        {
            var isChecked = VeriStandCommands.GetSelectedNodes(site).GetSelectedValue((model) => model.TerminalLayoutStrategy == terminalLayoutStrategy);
            CheckableCommandParameter.SetChecked(parameter, isChecked);
            return true;
        }

        /// <summary>
        /// Applies one strategy to all given nodes in a single user transaction, so one undo
        /// reverts every node together. The transaction comes from the first node's
        /// TransactionManager and is used for all nodes.
        /// </summary>
        private static void TransactTerminalLayoutStrategyProperty(IEnumerable<MappingDiagramNode> nodes, TerminalLayoutStrategy terminalLayoutStrategy)
        {
            // FirstOrDefault both tests for an empty sequence and picks the node whose transaction
            // manager is used. An empty sequence changes nothing and opens no transaction.
            var mappingDiagramNode = nodes.FirstOrDefault();
            if (mappingDiagramNode != null)
            {
                using (var transaction = mappingDiagramNode.TransactionManager.BeginTransaction("Set Terminal Layout Strategy", TransactionPurpose.User))
                {
                    nodes.ForEach(node =>
                    {
                        node.TerminalLayoutStrategy = terminalLayoutStrategy;
                    });

                    // Commit comes after every node has been updated, so all the property changes
                    // are recorded in this one transaction.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Plural noun used in menu labels and in the configuration-pane note for this node's
        /// terminals. Subclasses can override it to name their terminals differently.
        /// </summary>
        internal virtual string NodeTerminalsMenuItemDescriptor
        {
            get { return LocalizedStrings.Channels; }
        }

        /// <summary>
        /// Returns the singular word for one terminal: the bundle wording when the terminal is a
        /// bundle, otherwise the channel wording.
        /// </summary>
        internal virtual string GetTerminalMenuItemDescriptor(MappingDiagramNodeTerminalViewModel terminal)
        {
            return terminal.Terminal.IsBundle ? LocalizedStrings.Bundle : LocalizedStrings.Channel;
        }

        /// <summary>
        /// Button factory used only for the Automap button in the configuration pane. It lets the
        /// result message that AutoMap writes to the command parameter's ToolTip show up on the
        /// button.
        /// </summary>
        private class CustomToolTipButtonFactory : ButtonBaseFactory<ButtonFactory>
        {
            protected override PlatformVisual CreateVisual()
            {
                // Large button whose image is rendered as a mask.
                return CreateButton<ShellButton>(Large, RenderImageAsMask);
            }

            /// <summary>
            /// Replaces the default info tip with a WPF ToolTip whose content is bound to the
            /// element's CommandParameter.ToolTip. Because of that binding, later assignments to
            /// parameter.ToolTip in HandleCanAutoMap and AutoMap change the text without rebuilding
            /// the tooltip.
            /// </summary>
            protected override void SetupInfoTip(ICommandEx command, PlatformVisual visual)
            {
                var uiElement = visual.AsUIElement;
                // The default info tip is removed first so two tips are not attached to the same
                // element.
                InfoTipHelper.RemoveInfoTip(uiElement);

                var toolTip = new ToolTip();
                toolTip.SetBinding(ContentControl.ContentProperty, new Binding("CommandParameter.ToolTip") { Source = uiElement });
                toolTip.PlacementTarget = uiElement;
                toolTip.Placement = PlacementMode.Bottom;
                // ShowOnDisabled keeps the tooltip visible while Automap is disabled, for example
                // when the selection does not hold exactly two nodes.
                ToolTipService.SetShowOnDisabled(uiElement, true);
                ToolTipService.SetToolTip(uiElement, toolTip);
            }
        }
        #endregion

        /// <summary>Overrides base OnInitialized</summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Opacity is reset once the view model is set up. The same reset follows a finished
            // move and a BaseNode change.
            SetOpacityToDefault();
        }

        /// <summary>Returns the model as a MappingDiagramNode</summary>
        public MappingDiagramNode Model { get { return (MappingDiagramNode)base.Model; } }

        /// <summary>Overrides Base property CanDelete.</summary>
        public override bool CanDelete { get { return !Model.IsConnectedToSystemDefinition; } }

        /// <summary>Overrides Base property CanCopy</summary>
        public override bool CanCopy { get { return false; } }

        /// <summary>Overrides Base property ResizeDiections.</summary>
        public override ResizeDirections ResizeDirections { get { return ResizeDirections.Height; } }

        /// <summary>Overrides Base property Bounds.</summary>
        public override SMRect Bounds
        {
            get { return base.Bounds; }
            set
            {
                // Only height is clamped, matching ResizeDirections.Height. Example: a requested
                // height of 500 with a maximum of 300 is stored as 300, a requested 200 stays 200,
                // and width passes through unchanged.
                value.Height = Math.Min(value.Height, Model.MaximumSize.Height);
                base.Bounds = value;
            }
        }

        #region Icon

        /// <summary>Overrides base Property ForegroundImageData and sets it to custom icons</summary>
        public override NineGridData ForegroundImageData { get { return new MappingDiagramNodeIconData(this) { ImageUri = ForegroundUri }; } }

        /// <summary>Overrides base Property ListViewIconDataSource and sets it to the custom icon</summary>
        public override RenderDataCollection ListViewIconDataSource { get { return new RenderDataCollection(ForegroundImageData); } }

        /// <summary>
        /// Gets the Resource Uri for the foreground (icon) corresponding to the BaseNode type. Particularly useful for
        /// the chassis node, which handles multiple types of BaseNode, each with its own icon
        /// </summary>
        protected override ResourceUri ForegroundUri
        {
            get
            {
                // The icon depends on the runtime type of the model's BaseNode. The checks run in
                // order and the first match wins; any other type, including a null BaseNode, falls
                // back to the base icon.
                var baseNode = Model.BaseNode;

                if (baseNode is SystemDefinitionAPI.DAQDevice)
                {
                    return new ResourceUri(GetType(), "Resources/DAQDevice");
                }
                else if (baseNode is SystemDefinitionAPI.ReflectiveMemory)
                {
                    return new ResourceUri(GetType(), "Resources/ReflectiveMemoryMappingNode");
                }
                else if (baseNode is SystemDefinitionAPI.SystemChannels)
                {
                    return new ResourceUri(GetType(), "Resources/SystemChannelsMappingNode");
                }

                return base.ForegroundUri;
            }
        }
        #endregion

        #region ConfigurationPane region

        /// <summary>Overrides AddConfigurationPanelHeaderContent so Configuration Pane header is configured properly</summary>
        public override void AddConfigurationPanelHeaderContent(ICommandPresentationContext context)
        {
            // The header shows the node's icon, an editable label name and its type name.
            ConfigurationHeaderHelpers.AddConfigurationHeaderContent(
                context, ElementViewModel.IconCommand, NodeCommands.EditLabelNameCommand, ElementViewModel.TypeNameCommand);
        }

        /// <summary>No itemized terminal configuration.</summary>
        public override bool SupportsTerminalConfiguration
        {
            // Per-terminal configuration is turned off. Terminal commands are instead added as a
            // group in CreateCommandContent.
            get { return false; }
        }

        /// <summary>Adds the terminal commands to the Configuration Pane</summary>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            // The base content is added first. The two Remove calls at the end of the block then
            // take the node-view and label-visibility commands out of the pane.
            base.CreateCommandContent(context);
            using (ConfigurationPaneExtensions.AddConfigurationPaneContent(context))
            {
                using (context.AddGroup(ConfigurationPaneCommands.TerminalsGroupCommand))
                {
                    // The show-terminals and minimize commands appear only for nodes whose
                    // terminals can be hidden. They are labeled with this node's plural terminal
                    // descriptor.
                    if (Model.CanHideMappingTerminals)
                    {
                        context.Add(SetLabelForNodeTerminalsDescriptor(VeriStandCommands.ShowTerminalsCommand));
                        context.Add(SetLabelForNodeTerminalsDescriptor(VeriStandCommands.MinimizeNodesCommand));
                    }

                    if (Model.CanChangeTerminalLayout)
                    {
                        // The combo box and a wrapping, left-aligned note are added together. The
                        // note is a localized format string filled with
                        // NodeTerminalsMenuItemDescriptor and formatted in the current culture.
                        context.Add(TerminalLayoutStrategyCommand, ChoiceComboBoxFactory.ForConfigurationPane);
                        var noteText = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.MappingDiagram_TerminalLayoutStrategy_Note, NodeTerminalsMenuItemDescriptor);
                        context.Add(TerminalLayoutStrategyTextCommand, new StaticTextFactory()
                        {
                            Text = noteText,
                            TextAlignment = System.Windows.TextAlignment.Left,
                            TextTrimming = System.Windows.TextTrimming.None,
                            TextWrapping = System.Windows.TextWrapping.Wrap,
                            CreateLabel = false
                        });
                    }

                    // The custom factory makes the Automap button's tooltip follow the command
                    // parameter's ToolTip text.
                    if (Model.CanAutoMap)
                    {
                        context.Add(CommandHelpers.SeparatorItem);
                        var autoMapButtonFactory = new CustomToolTipButtonFactory();
                        context.Add(AutoMapCommand, autoMapButtonFactory);
                    }
                }

                context.Remove(NodeCommands.NodeViewCommand);
                context.Remove(NodeCommands.ToggleLabelVisibleCommand);
            }
        }
        #endregion

        #region Context Menu

        /// <summary>Overrides OnCreateContextMenu to add the commands to the context menu</summary>
        protected override void OnCreateContextMenu(CreateContextMenuRoutedEventArgs args)
        {
            // Set before calling the base so the menu is still built when several items are
            // selected. The placement and broken-terminal commands act on the whole selection.
            args.AllowMultipleSelectionContextMenu = true;
            base.OnCreateContextMenu(args);
            

            VeriStandCommands.AddClearNewContentInformationCommand(args);
            VeriStandCommands.AddFindInErrorsAndWarningsCommand(args);

            // Target for the show-in-palette command: the node model by default, or the terminal's
            // model when the menu was opened on a terminal. In that case a separator is also
            // added.
            var commandTarget = (object)Model;
            var targetTerminal = args.ViewModelSource as MappingDiagramNodeTerminalViewModel;
            if (targetTerminal != null)
            {
                commandTarget = targetTerminal.Model;
                args.Add(CommandHelpers.SeparatorItem);
            }

            if (Model.CanHideMappingTerminals)
            {
                args.Add(SetLabelForNodeTerminalsDescriptor(VeriStandCommands.ShowTerminalsCommand));
                args.Add(SetLabelForNodeTerminalsDescriptor(VeriStandCommands.MinimizeNodesCommand));
            }

            // Checks every selected mapping node, not only this one. The remove-broken-terminals
            // command appears when any selected node has a terminal marked
            // IsRemovedContentOnValidNode.
            bool hasBrokenTerminals = args.Selection.OfType<MappingDiagramNodeViewModel>().SelectMany(n => n.Model.MappingTerminals)
                .Any(t => t.IsRemovedContentOnValidNode);
            if (hasBrokenTerminals)
            {
                args.Add(SetLabelForNodeTerminalsDescriptor(VeriStandCommands.RemoveAllBrokenTerminalsCommand));
                VeriStandCommands.AddSeparatorForAddedOrRemovedContent(args);
            }

            // Placement items are offered only when the model allows changing the terminal layout.
            if (Model.CanChangeTerminalLayout)
            {
                AddTerminalLayoutCommandsToMenu(args);
            }

            // Automap is set off by separators on both sides. The instance carries this view
            // model; HandleAutoMap first queries the parameter for a MappingDiagramNodeViewModel
            // to use as source.
            if (Model.CanAutoMap)
            {
                args.Add(CommandHelpers.SeparatorItem);
                args.Add(new ShellCommandInstance(AutoMapCommand, this));
                args.Add(CommandHelpers.SeparatorItem);
            }

            // The palette command is added only when the host's active system definition is the
            // one this node's model returns (compared with ==). It is given a weight of 0.8.
            var activeSystemDefinition = Host.GetActiveSystemDefinition();
            if (activeSystemDefinition == Model.GetSystemDefinition())
            {
                args.Add(new ShellCommandInstance(VeriStandCommands.ShowInSystemDefinitionPaletteCommand, commandTarget).SetWeight(0.8));
            }

            // We do not want a "Show In Mapping Palette" command. Mapping diagrams do not have their own
            // palette; they show palette items from other sources
            args.Remove(PaletteContextMenuCommands.ShowInPaletteCommand);
        }

        /// <summary>
        /// Wraps a command in an instance whose label title is updated with this node's plural
        /// terminal descriptor.
        /// </summary>
        private ShellCommandInstance SetLabelForNodeTerminalsDescriptor(ICommandEx command)
        {
            return VeriStandCommands.UpdateLabelTitle(command, NodeTerminalsMenuItemDescriptor);
        }

        /// <summary>
        /// The group command goes in first, and the four placement commands name it as their
        /// PopupMenuParent so they appear under it. Each instance targets this node's model, but
        /// execution applies the strategy to the edit site's selected nodes.
        /// </summary>
        private void AddTerminalLayoutCommandsToMenu(CreateContextMenuRoutedEventArgs args)
        {
            args.Add(TerminalLayoutStrategyGroupCommand);
            args.Add(new ShellCommandInstance(MoveInputsAndOutputsToLeftSideMenuCommand, Model));
            args.Add(new ShellCommandInstance(MoveInputsAndOutputsToRightSideMenuCommand, Model));
            args.Add(new ShellCommandInstance(MoveInputsToLeftSideAndOutputsToRightSideMenuCommand, Model));
            args.Add(new ShellCommandInstance(MoveInputsToRightSideAndOutputsToLeftSideMenuCommand, Model));
        }
        #endregion Context Menu

        /// <summary>Creates the visual control for the mapping diagram node</summary>
        protected override PlatformVisual CreateVisualControl(PlatformVisual parent)
        { 
            // Long labels are trimmed with a word ellipsis, and CanChangeMatchedTerminals is
            // turned off on the control.
            return new MappingDiagramNodeControl()
            {
                TextTrimming = SMTextTrimming.WordEllipsis,
                CanChangeMatchedTerminals = false,
            }; 
        }

        /// <summary>Overrides EndInteractiveOperation which is called when the view model is being dragged.</summary>
        public override void EndInteractiveOperation(InteractiveOperationKind kind)
        {
            base.EndInteractiveOperation(kind);
            // Only a finished move resets opacity; other operation kinds leave it as it is.
            if (kind == InteractiveOperationKind.Move) 
            {
                SetOpacityToDefault();
            }
        }

        /// <summary>Overrides CanReorderListViewChunks</summary>
        public override bool CanReorderListViewChunks { get { return true; } }

        /// <summary>
        /// Enables Automap only when exactly two mapping node view models are selected and both
        /// allow automapping; one or three selected nodes disable it. Other selected item types are
        /// left out of the count. The default tooltip is written whenever the tooltip is empty, so
        /// the disabled button still explains itself.
        /// </summary>
        private static bool HandleCanAutoMap(ICommandParameter parameter, IEnumerable<IViewModel> selection, NationalInstruments.Composition.ICompositionHost compositionHost, DocumentEditSite documentEditSite)
        {
            if (String.IsNullOrEmpty(parameter.ToolTip as string))
            {
                parameter.ToolTip = NationalInstruments.VeriStand.Resources.LocalizedStrings.AutoMap_ToolTip;
            }
            var nodeViewModels = selection.OfType<MappingDiagramNodeViewModel>();

            return nodeViewModels.HasExactly(2) && nodeViewModels.All(viewModel => viewModel.Model.CanAutoMap);
        }

        /// <summary>
        /// Decides which selected node acts as source and which as target, then calls AutoMap on
        /// the source.
        /// </summary>
        private static void HandleAutoMap(ICommandParameter parameter, IEnumerable<IViewModel> selection, NationalInstruments.Composition.ICompositionHost host, DocumentEditSite site)
        {
            // The source is the view model the parameter provides as a service, if it provides
            // one. Otherwise it is the first selected mapping node.
            var source = parameter.QueryService<MappingDiagramNodeViewModel>().FirstOrDefault() ?? selection.OfType<MappingDiagramNodeViewModel>().First();
            // The target is the first selected mapping node other than the source. With the
            // two-node rule from HandleCanAutoMap, that is the remaining node.
            var other = selection.OfType<MappingDiagramNodeViewModel>().FirstOrDefault(viewModel => viewModel != source);

            source.AutoMap(other, parameter);
        }

        /// <summary>
        /// Perform Automap between the two MappingDiagramNodes.
        /// </summary>
        /// <param name="other">The nodeViewModel to map with</param>
        /// <param name="parameter">The command parameter whose tooltip shows the result</param>
        /// <returns>The collection of matched pairs that were mapped</returns>
        internal IEnumerable<KeyValuePair<SystemDefinitionAPI.BaseNode, SystemDefinitionAPI.BaseNode>> AutoMap(MappingDiagramNodeViewModel other, ICommandParameter parameter)
        {
            /////
            ////Determine Direction:
            /////

            var modelNode = Model;
            var otherModelNode = other.Model;

            // Defaults to wiring all matches. It changes only when the direction dialog is shown
            // and the user's choice there sets it otherwise.
            bool wireAll = true;

            // Matches whose direction cannot be inferred bring up the dialog. If there are none,
            // mapping goes ahead directly, with this node as source and wireAll left true.
            var returnPairs = modelNode.FindAutoMapMatchesWithUnknownDirection(otherModelNode);
            if (returnPairs.Any())
            {
                // The dialog lists the key node name of each ambiguous match and offers both node
                // names as possible sources. It is modal over the edit site's root visual.
                var dialogWindow = AutoMapDirectionSelectionWindow.Create(returnPairs.Select(pair => pair.Key.Name), modelNode.Name, otherModelNode.Name);
                dialogWindow.ShowModal((DependencyObject)EditSite.RootVisual, host: Host);
                wireAll = dialogWindow.WireAll;

                // A cancel returns an empty sequence before anything is mapped or any tooltip is
                // changed.
                if (dialogWindow.DialogAccepted == false)
                {
                    //ok got to stop here. The user canceled
                    return Enumerable.Empty<KeyValuePair<SystemDefinitionAPI.BaseNode, SystemDefinitionAPI.BaseNode>>();
                }

                // The chosen source is compared by name, so a swap happens only when the chosen
                // name differs from this node's name. After the swap, the other node's model is
                // the source and this node's model is the target.
                if (dialogWindow.Source != modelNode.Name)
                {
                    //the user selected the other mapping diagram node as the source. We need to flip:
                    modelNode = other.Model;
                    otherModelNode = Model;
                }
            }

            /////
            ////Perform AutoMap
            /////
            var pairs = modelNode.TransactAutoMapNodes(otherModelNode, wireAll);

            // The completion message is filled with the number of mapped pairs and formatted with
            // the invariant culture. For the configuration-pane button, this text reaches the
            // visible tooltip through the binding that CustomToolTipButtonFactory sets up.
            parameter.ToolTip = string.Format(CultureInfo.InvariantCulture, NationalInstruments.VeriStand.Resources.LocalizedStrings.AutoMap_CompletedMessage, pairs.Count());

            var uiElement = parameter.AssociatedVisual as FrameworkElement;

            // For the button, this is the ToolTip object the factory installed, so opening it
            // shows the new text.
            var toolTip = (ToolTip)uiElement.ToolTip;

            //for menuItems, the tooltip isn't respected and you need some help
            //further to make this work. This code makes it work.
            if (uiElement is MenuItem)
            {
                // A menu item gets a new ToolTip with the message copied in directly. It is placed
                // above this node's view rather than the menu item and is registered as a service
                // on the parameter.
                toolTip = new ToolTip();
                toolTip.Content = parameter.ToolTip;
                toolTip.PlacementTarget = View.AsFrameworkElement;
                toolTip.Placement = PlacementMode.Top;

                //assigning the shell command the toolTip service will make it so the tool can be moved around
                //(this normally doesn't happen with menuItems)
                parameter.SetService<ToolTip>(toolTip);
            }

            // Timeline: the tooltip opens now and closes after 3500 ms. The default Automap text
            // is restored at 4000 ms, 500 ms after closing, so the result message never visibly
            // flips back while it is shown.
            toolTip.IsOpen = true;
            //you have to wait to change the tooltip or it will disappear immediately:
            Host.Dispatcher.Dispatcher.PlatformBeginInvokeMilliseconds(3500, () => toolTip.IsOpen = false);

            //wait a bit longer for the text to change back:
            Host.Dispatcher.Dispatcher.PlatformBeginInvokeMilliseconds(4000, () => parameter.ToolTip = NationalInstruments.VeriStand.Resources.LocalizedStrings.AutoMap_ToolTip);

            // The mapped pairs are returned so callers can inspect what was wired.
            return pairs;
        }

        /// <summary>Gets whether header text visible</summary>
        public bool HeaderTextVisible
        {
            get { return true; }
        }

        /// <summary>Secondary header text</summary>
        public virtual string SecondaryHeaderText
        {
            // The secondary header shows the model's documentation name; subclasses can override
            // it.
            get { return Model.Documentation.Name; }
        }

        /// <summary>The background brush for this mapping node</summary>
        public override PlatformBrush ListViewBackgroundBrush
        {
            // A new brush is built from fixed ARGB bytes on each read; the alternate row brush
            // below works the same way.
            get { return PlatformBrush.FromArgb(0xFF, 0xCB, 0xCF, 0xD1); }
        }

        /// <summary>The alternating background brush for the rows in this mapping node</summary>
        protected PlatformBrush AlternateBackgroundBrush
        {
            get { return PlatformBrush.FromArgb(0xFF, 0x76, 0xCB, 0xE5); }
        }

        /// <summary>Updates the View Model when a BaseNode is connected to a ModelElement</summary>
        public override void ModelPropertyChanged(
            NationalInstruments.SourceModel.Element modelElement,
            string propertyName,
            TransactionItem transactionItem)
        {
            // The base handling runs first, and then only two property names are acted on. String
            // Equals compares them ordinally and case-sensitively.
            base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

            if (propertyName.Equals("BaseNode"))
            {
                // A new BaseNode resets opacity. If this node is selected, the command content is
                // refreshed so the pane built by CreateCommandContent is rebuilt for the new
                // BaseNode.
                SetOpacityToDefault();

                if (IsSelected)
                {
                    EditSite.RefreshCommandContent(RefreshCommandOption.CommandsSelection);
                }
            }
            else if (propertyName.Equals("Name"))
            {
                // A rename only needs a redraw, because Name and the header read Model.Name.
                InvalidateRender();
            }
        }

        internal void SetOpacityToDefault()
        {
            // The opacity logic is in MappingFocusManager. This wrapper is the shared entry used
            // by initialization, the end of a move and BaseNode changes.
            MappingFocusManager.SetOpacityToDefault(this);
        }

        #region HelpInfo

        /// <summary>Implements ICustomizeTerminalVisuals to show an empty visual for removed or disconnected terminals</summary>
        public PlatformVisual CreateTerminalVisual(Terminal terminal)
        {
            // Removed-content terminals get an empty FrameworkElement as their visual, and so does
            // every terminal while the node is not connected to a system definition. All others
            // get NullVisual, meaning no custom visual.
            var mappingDiagramTerminal = terminal as MappingDiagramNodeTerminal;
            if (((mappingDiagramTerminal != null) && mappingDiagramTerminal.IsRemovedContent) ||
               !Model.IsConnectedToSystemDefinition)
            {
                return CreateEmptyTerminalVisual();
            }

            return PlatformVisual.NullVisual;
        }

        private PlatformVisual CreateEmptyTerminalVisual()
        {
            return new PlatformVisual(new FrameworkElement());
        }

        /// <summary>Implements ICustomizeTerminalVisuals; no custom wire visual is used</summary>
        public virtual PlatformVisual CreateWireVisual(WireJoint joint)
        {
            // Wires always keep their default visual here; subclasses can override this.
            return PlatformVisual.NullVisual;
        }

        /// <summary>Overrides method to create our own NodeContextHelpInfoService</summary>
        public override void CreateContextHelpServices()
        {
            base.CreateContextHelpServices();
            // The help ID passed is empty and the display name is the element's documentation
            // name. Bundle terminals get their own ID from the service's list-view override.
            SetService<IContextHelpInfoService>(new MappingDiagramNodeContextHelpInfoService(this, string.Empty, Element.Documentation.Name, true));
        }

        /// <summary>Overrides method to create our own NodeTerminalContextHelpInfoService</summary>
        public override void CreateContextHelpServicesForTerminal(TerminalViewModel terminal)
        {
            // Each terminal view model gets a terminal help service that sends bundle terminals to
            // BundleTerminalHelpId.
            base.CreateContextHelpServicesForTerminal(terminal);
            ((ViewModelBase)terminal).SetService<IContextHelpInfoService>(new MappingDiagramNodeTerminalContextHelpInfoService(terminal, true));
        }
        #endregion

        /// <summary>The Name of the mapping diagram node</summary>
        public override string Name
        {
            get { return Model.Name; }
        }

        /// <summary>Gets the validation rules for the editable terminal name</summary>
        internal virtual IEnumerable<ValidationRule> GetTerminalNameValidationRules(MappingDiagramNodeTerminalViewModel terminalViewModel)
        {
            // A new list holding one rule is created on every call; subclasses can supply other
            // rules by overriding.
            return new List<ValidationRule>(){new VisibleNameRule()};
        }
    /// <summary>Gets whether the terminal names are visible on mapping nodes</summary>
    public virtual bool ShouldShowTerminalNames
        {
            get
            {
                // Terminal names are hidden by default; subclasses override this to show them.
                return false;
            }
        }

        /// <summary>Gets whether the mapping terminal should display its default value</summary>
        public virtual bool ShouldShowDefaultValue(Terminal terminal)
        {
            // No terminal shows its default value here, whatever terminal is passed.
            return false;
        }

        /// <summary>
        /// Rejects empty or whitespace-only names such as "" or "   " with a localized message, and
        /// lets any other text pass. The value is converted with ToString before the check.
        /// </summary>
        private class VisibleNameRule : ValidationRule
        {
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                if (String.IsNullOrWhiteSpace(value.ToString()))
                {
                    return new ValidationResult(false, LocalizedStrings.MappingDiagram_TerminalName_InvisibleNameMessage);
                }
                else
                {
                    return new ValidationResult(true, null);
                }
            }
        }

        /// <summary>
        /// Node-level help that switches to the bundle help ID when the mouse is over a terminal
        /// with more than one BaseNode.
        /// </summary>
        private class MappingDiagramNodeContextHelpInfoService : NodeContextHelpInfoService
        {
            public MappingDiagramNodeContextHelpInfoService(NodeViewModel viewModel, string helpId, string displayName, bool providesContextHelp) 
                : base(viewModel, helpId, displayName, providesContextHelp)
            {
            }

            protected override string GetHelpIdFromListView(PlatformVisual view, NodeListViewControl listView, UIPosition mousePosition)
            {
                // Hit-testing finds the terminal row under the mouse. A null or non-mapping
                // terminal falls through to the base help ID.
                var terminal = listView.HitTestTerminal(mousePosition) as MappingDiagramNodeTerminalViewModel;
                if (terminal != null &&
                    terminal.Terminal.BaseNodes.HasMoreThan(1))
                {
                    return MappingDiagramNodeViewModel.BundleTerminalHelpId;
                }

                return base.GetHelpIdFromListView(view, listView, mousePosition);
            }

            public override Task<string> RetrieveUserCreatedDocumentationAsync(string type, UIPosition mousePosition)
            {
                // The null-conditional turns a view that is not a NodeListViewControl into a null
                // terminal, which then falls back to the base lookup.
                var terminal = (ViewModel.View.Visual as NodeListViewControl)?.
                    HitTestTerminal(mousePosition) as MappingDiagramNodeTerminalViewModel;
                // Only a terminal with exactly one BaseNode gets its own text. Zero or several
                // BaseNodes defer to the base.
                if ((terminal == null) ||
                    !terminal.Terminal.BaseNodes.HasExactly(1))
                {
                    return base.RetrieveUserCreatedDocumentationAsync(type, mousePosition);
                }

                // The result is known at once, so an already-completed task is returned. It holds
                // the BaseNode's Description for context-help requests and an empty string for any
                // other help type.
                var taskCompletionSource = new TaskCompletionSource<string>();
                taskCompletionSource.SetResult(type == HelpTypes.ContextHelp ? 
                    terminal.Terminal.BaseNodes.First().Description : string.Empty);
                return taskCompletionSource.Task;
            }
        }

        /// <summary>
        /// Terminal-level help with the same rule as the node service: more than one BaseNode means
        /// a bundle, which gets BundleTerminalHelpId. Other terminals, including non-mapping ones,
        /// use the base ID.
        /// </summary>
        private class MappingDiagramNodeTerminalContextHelpInfoService : NodeTerminalContextHelpInfoService
        {
            public MappingDiagramNodeTerminalContextHelpInfoService(TerminalViewModel viewModel, bool providesContextHelp) 
                : base(viewModel, providesContextHelp)
            {
            }

            public override string GetHelpId()
            {
                var terminal = ViewModel as MappingDiagramNodeTerminalViewModel;
                if (terminal != null &&
                    terminal.Terminal.BaseNodes.HasMoreThan(1))
                {
                    return MappingDiagramNodeViewModel.BundleTerminalHelpId;
                }

                return base.GetHelpId();
            }
        }
    }
}
