/*
 * Supplies the editor for target definition documents: an editor-info class binds the edit control
 * to the document's root diagram, and a view-model provider maps diagram model types to their view
 * models. A palette loader points the edit control at its palette resource. The edit control reads
 * its template parts in OnApplyTemplate and sets up a snapping canvas. It hands the designer a
 * design tool set or a read-only runtime tool set, depending on IsReadOnly. On activation it may
 * float a dismissible callout beside the toolbar button for the edit system definition command,
 * and it stores the dismissal as a preference. A MappingFocusManager, created in Initialize, saves
 * and restores focus state whenever editor status is cached and reapplied.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.PlatformFramework;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.Internal.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    ///  Document editor info for TargetDefinitionDocument
    /// </summary>
    public class TargetDefinitionDocumentEditorInfo : DocumentEditControlInfo<TargetDefinitionDocumentEditControl>
    {
        /// <summary>
        /// Initializes a new instance of the TargetDefinitionDocumentEditorInfo class
        /// </summary>
        /// <param name="document">The associated document.</param>
        public TargetDefinitionDocumentEditorInfo(TargetDefinitionDocument document)
            : base(TargetDefinitionDocumentEditControl.UniqueId, document, document.Definition.RootDiagram, LocalizedStrings.TargetDefinitionDocument_EditorDisplayName, TargetDefinitionDocumentEditControl.UniqueId)
        {
            // Clipboard data copied from this editor is tagged with the same identifier string as
            // the edit control.
            ClipboardDataFormat = UniqueId;
        }
    }

    /// <summary>
    /// DocumentEditControl associated specifically with TargetDefinitionDocument
    /// </summary>
    public class TargetDefinitionDocumentEditControl : DocumentEditControl, IMessageGlyphCustomizer
    {
        #region members
        /// <summary>
        /// Filled from the "_designer" template part in OnApplyTemplate, so it is null until the
        /// template has been applied.
        /// </summary>
        private DesignerEditControl _designer;
        /// <summary>
        /// Looked up at the end of OnApplyTemplate; both showing and dismissing the callout add to
        /// or remove from this layer.
        /// </summary>
        private AdornerLayer _adornerLayer;
        /// <summary>
        /// Non-null only while the callout is on screen; OnActivate checks it so that a second
        /// callout is not added on top of the first.
        /// </summary>
        private ContentAdorner _callOutAdorner;
        #endregion members

        /// <summary>
        /// Unique identifier of this edit control.
        /// </summary>
        public const string UniqueId = "NI.VeriStand:TargetDefinitionDocumentEditControl";

        /// <summary>
        /// Identifier of the palette used by this edit control.
        /// </summary>
        public const string PaletteIdentifier = "NI.VeriStand:TargetDefinitionDocumentEditControl";

        #region Preference Settings

        /// <summary>
        /// Defaults to true, so the callout keeps appearing until the user dismisses it once.
        /// </summary>
        private const bool ShouldDisplayCallOutSettingDefaultValue = true;
        private const string ShouldDisplayCallOutSettingName = "ShouldDisplayCallOut";

        /// <summary>
        /// Stored as a preference keyed by this type, so it outlives the editor;
        /// OnDismissButtonClicked sets it to false to stop the callout for later sessions.
        /// </summary>
        public bool ShouldDisplayCallOut
        {
            get { return PreferencesHelper.GetPreference(typeof(TargetDefinitionDocumentEditControl), ShouldDisplayCallOutSettingName, ShouldDisplayCallOutSettingDefaultValue); }
            set { PreferencesHelper.SetPreference(typeof(TargetDefinitionDocumentEditControl), ShouldDisplayCallOutSettingName, value); }
        }

        #endregion Preference Settings

        #region Constructors

        /// <summary>
        /// Initializes class fields.
        /// </summary>
        static TargetDefinitionDocumentEditControl()
        {
            // Points WPF at a style keyed by this type, whose template must supply the "_designer"
            // and "PART_FindReplaceControlHost" parts read in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TargetDefinitionDocumentEditControl),
                new FrameworkPropertyMetadata(typeof(TargetDefinitionDocumentEditControl)));
        }
        #endregion

        #region DocumentEditControl

        /// <inheritdoc />
        protected override void OnHostSet()
        {
            base.OnHostSet();
            // close document if creation of the target definition failed.
            if (!SystemDefinitionDocument.LoadingTargetDocument)
            {
                // When no target document is loading, the editor window is closed through
                // Host.BeginInvoke rather than directly, so the close runs after the current
                // host-set call has returned.
                Host.BeginInvoke(new Action(() => ShellDocumentCommandHelpers.CloseDocumentWindow(EditSite.DocumentEditor)), "OnHostSet");
            }
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template without this part leaves _designer null, and the later Focus call would
            // then fail.
            _designer = (DesignerEditControl)GetTemplateChild("_designer");
            // Uses "as", so a missing host yields null, which OnActivate checks before using it.
            _findReplaceControlHost = GetTemplateChild("PART_FindReplaceControlHost") as StackPanel;

            InitializeCanvas();

            // If this control held keyboard focus before the template applied, focus moves on to
            // the designer that now fills it.
            if (IsKeyboardFocusWithin || IsFocused)
            {
                _designer.Focus();
            }

            CommandHelpers.Add(InputBindings, DocumentCommands.CleanupDiagram);

            _adornerLayer = AdornerLayer.GetAdornerLayer(this);
        }

        #region Cacheing Editor

        /// <inheritdoc />
        public override void CacheEditorStatus()
        {
            base.CacheEditorStatus();
            // Null-conditional because MappingFocusManager is only assigned in Initialize and may
            // not exist yet.
            MappingFocusManager?.SaveState();
        }

        /// <inheritdoc />
        public override void ApplyCacheEditorStatus()
        {
            base.ApplyCacheEditorStatus();
            MappingFocusManager?.RestoreState();
        }

        #endregion

        /// <summary>
        /// Turns on snapping to a 5 by 5 grid with the gridlines hidden, so placed elements land on
        /// multiples of 5 in each direction.
        /// </summary>
        private void InitializeCanvas()
        {
            // Snap to grid
            DesignerSurfaceProperties.SetCanSnapToGrid(this, true);
            DesignerSurfaceProperties.SetSnapToGrid(this, true);
            DesignerSurfaceProperties.SetShowGridlines(this, false);
            DesignerSurfaceProperties.SetSnapToGridSize(this, new Size(5, 5));
        }

        /// <inheritdoc />
        protected override void OnActivate()
        {
            base.OnActivate();

            if (_findReplaceControlHost != null)
            {
                // Runs on every activation, so the find-and-replace control is placed in this
                // editor's host each time the editor becomes active.
                EditSite.AddFindReplaceControlToContainer(_findReplaceControlHost);
            }

            // Shows the callout only when the preference allows it and no callout is already up. A
            // failed attempt leaves the field null, so the next activation tries again.
            if (ShouldDisplayCallOut && _callOutAdorner == null)
            {
                CreateAndDisplaySystemExplorerCallOut();
            }
        }

        private void CreateAndDisplaySystemExplorerCallOut()
        {
            // Searches the shell's visual tree for the first toolbar button whose command instance
            // has the edit system definition unique id; Equals copes with a null id.
            var editDefinitionDocumentButton = EditSite.RootVisual
            .FindVisualChildren<ShellToolBarButton>()
            .FirstOrDefault(
                v => Equals(((ButtonBase)v).Command.As<ShellCommandInstance>()?.UniqueId, VeriStandCommands.EditSystemDefinitionCommand.UniqueId));

            // When no matching button is found, nothing is shown and _callOutAdorner stays null.
            if (editDefinitionDocumentButton != null)
            {
                // Aims the arrow at the button's horizontal centre. For example, a width of 40 and
                // a half border width of 6 give 40 / 2 - 6 = 14.
                double arrowOffset = editDefinitionDocumentButton.DesiredSize.Width / 2.0 - SystemExplorerCallOutControl.ActualHalfBorderWidth;
                var content = CreateCallOutControl(arrowOffset);
                // Places the callout below the button: it is shifted left by the half border width
                // and down by the button height plus VerticalCalloutOffset.
                _callOutAdorner = new ContentAdorner(editDefinitionDocumentButton, content)
                {
                    Position = new SMPoint(-SystemExplorerCallOutControl.ActualHalfBorderWidth, 
                        editDefinitionDocumentButton.DesiredSize.Height + SystemExplorerCallOutControl.VerticalCalloutOffset)
                };
                _adornerLayer.Add(_callOutAdorner);
            }
        }

        private SystemExplorerCallOutControl CreateCallOutControl(double arrowOffset)
        {
            var control = new SystemExplorerCallOutControl(arrowOffset);
            control.DismissButtonClicked += OnDismissButtonClicked;
            // Measuring with unlimited space gives the control a DesiredSize taken from its
            // content before the adorner lays it out.
            control.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return control;
        }

        /// <summary>
        /// The steps run in order: remove the adorner, unhook this handler through the adorner's
        /// child view, then clear the field. Unhooking reads _callOutAdorner, so it must come
        /// before the field is nulled. Saving false keeps later activations from showing the
        /// callout.
        /// </summary>
        private void OnDismissButtonClicked(object sender, EventArgs e)
        {
            _adornerLayer.Remove(_callOutAdorner);
            ((SystemExplorerCallOutControl)_callOutAdorner.Child.AsPlatformSpecificView).DismissButtonClicked -= OnDismissButtonClicked;
            _callOutAdorner = null;
            ShouldDisplayCallOut = false;
        }

        protected override void Initialize()
        {
            // The manager is created before base.Initialize and ApplyCacheEditorStatus run, so
            // RestoreState has a manager to act on.
            MappingFocusManager = new MappingFocusManager(this);
            base.Initialize();
            // Reapplies any cached editor status, including focus state, right after
            // initialization.
            ApplyCacheEditorStatus();
        }

        protected override void OnCleanup()
        {
            base.OnCleanup();
            // Lets the focus manager release its own state after the base cleanup.
            MappingFocusManager?.OnCleanup();
        }

        protected override void PlatformUnsetScrollAndZoomAction()
        {
            // Resetting scroll and zoom here simply centres the diagram in the designer.
            Designer.CenterContent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the DesignerEditControl which holds the diagram.
        /// </summary>
        public override DesignerEditControl Designer => _designer;

        /// <summary>
        /// Gets the associated TargetDefinitionDocument.
        /// </summary>
        public TargetDefinitionDocument Document
        {
            // The base document must be a TargetDefinitionDocument, otherwise this cast throws.
            get { return (TargetDefinitionDocument)base.Document; }
        }

        /// <summary>
        /// Gets the tool used to handle the diagram when the diagram is not read-only.
        /// </summary>
        private IDesignerToolViewModel DesignTool
        {
            get
            {
                // Built on first use and then reused, so switching read-only mode back and forth
                // does not rebuild the tools.
                if (_designTool == null)
                {
                    List<IDesignerToolViewModel> tools = new List<IDesignerToolViewModel>
                {
                    new NavigateToolViewModel { PanOnModifier = true },
                    new PlacementViewModel(),
                    new WiringToolViewModel(),
                    new TextToolViewModel(),
                    new SelectionToolViewModel(),
                };

                    _designTool = new AutoToolViewModel(tools);
                }

                return _designTool;
            }
        }

        /// <inheritdoc />
        protected override void OnReadOnlyChanged()
        {
            // Each change of read-only mode swaps the designer's active tool for the one
            // CreateDefaultTool picks.
            Designer.ActiveTool = CreateDefaultTool();
        }

        /// <summary>
        /// Creates a tool depending on the mode of the designer.
        /// </summary>
        /// <returns> If the diagram is not read only, the design tool is returned, else the runtime tool is returned </returns>
        protected override IDesignerToolViewModel CreateDefaultTool()
        {
            // Read-only diagrams get the runtime tool and editable ones get the design tool, each
            // cached by its property.
            if (IsReadOnly)
            {
                return RuntimeTool;
            }
            else
            {
                return DesignTool;
            }
        }

        /// <summary>
        /// Gets the tool used to handle the diagram when the diagram is read-only.
        /// </summary>
        private IDesignerToolViewModel RuntimeTool
        {
            get
            {
                if (_runtimeTool == null)
                {
                    // A single debugging tool with highlighting off and interaction on. It binds
                    // Designer.ViewModel, so first access needs the template already applied.
                    List<IDesignerToolViewModel> tools = new List<IDesignerToolViewModel>
                {
                    new NationalInstruments.MocCommon.Design.DebuggingToolViewModel { Highlighting = false, Designer = Designer.ViewModel, InteractionEnabled = true }
                };

                    _runtimeTool = new AutoToolViewModel(tools);
                }

                return _runtimeTool;
            }
        }
        #endregion Properties

        private IDesignerToolViewModel _designTool;
        private IDesignerToolViewModel _runtimeTool;
        /// <summary>
        /// Assigned once in Initialize; before that, callers see null, which is why every use is
        /// null-conditional.
        /// </summary>
        public MappingFocusManager MappingFocusManager
        {
            get; private set;
        }

        #region Hide / Show Validation Messages
        internal void OnConnected()
        {
        }

        internal void OnDisconnected()
        {
        }

        /// <summary>
        /// Glyphs are allowed for every message; the filtering happens in CustomizeGlyph instead.
        /// </summary>
        public bool ShouldShowGlyphForMessage(IMessage message)
        {
            return true;
        }

        public void CustomizeGlyph(ViewElementViewModel viewModel)
        {
            // Only the first MessageRenderData glyph is adjusted, and an element with none is left
            // alone.
            var renderData = viewModel.DynamicGlyphs.OfType<MessageRenderData>().FirstOrDefault();
            if (renderData == null)
            {
                return;
            }

            // Remove terminals message from front panel, diagram adorner
            var messagesToDelete = renderData.Messages
                                    .Where(m => m.ReportingElement is MappingDiagramNodeTerminal)
                                    .ToList();
            foreach (var message in messagesToDelete)
            {
                renderData.RemoveMessage(message);
            }

            // Show an information balloon when the remaining messages are informational.
            if (renderData.HasMessages() && renderData.Severity == NationalInstruments.CommonModel.MessageSeverity.Info)
            {
                renderData.VectorSource = NineGridParsing.LoadVectorImage(typeof(VeriStandResourceKey), "Resources/InformationBalloonNode.xml");
            }
        }

        public override string GetDragOverErrorMessage(IDataObject dataObject)
        {
            // Returns the same localized error text whatever data is being dragged.
            return LocalizedStrings.MappingDiagram_DragDrop_ErrorMessage;
        }
        #endregion Hide / Show Validation Messages

        #region Search OverlayRenderer 
        private StackPanel _findReplaceControlHost;
        #endregion
    }

    /// <summary>
    /// Export view model provider for the target definition diagram domain.
    /// </summary>
    [PartMetadata("RootContainer", "")]
    [ExportProvideViewModels(typeof(TargetDefinitionDocumentEditControl))]
    public class TargetDefinitionViewModelProvider : ViewModelProvider
    {
        #region Protected Methods
        /// <summary>
        /// Registers all of the view models for the supported models
        /// and adds them to the view model cache.
        /// </summary>
        protected override void AddSupportedModels()
        {
            // Each call pairs a model type with a factory that wraps an element of that type in
            // its view model, for use with TargetDefinitionDocumentEditControl.
            AddSupportedModel<RootDiagram>(e => new TargetDefinitionRootDiagramViewModel(e));
            AddSupportedModel<SimulationModel>(e => new SimulationViewModel(e));
            AddSupportedModel<NationalInstruments.VeriStand.SourceModel.Mapping.CalculatedChannel>(e => new CalculatedChannelViewModel(e));
            AddSupportedModel<NationalInstruments.VeriStand.SourceModel.Mapping.Average>(e => new AverageViewModel(e));
            AddSupportedModel<NationalInstruments.VeriStand.SourceModel.Mapping.Acceleration>(e => new AccelerationViewModel(e));
            AddSupportedModel<BoundedNumericCalculatedChannel>(e => new BoundedNumericCalculatedChannelViewModel(e));
            AddSupportedModel<NationalInstruments.VeriStand.SourceModel.Mapping.LowpassFilter>(e => new LowpassFilterViewModel(e));
            AddSupportedModel<NationalInstruments.VeriStand.SourceModel.Mapping.PeakAndValley>(e => new PeakAndValleyViewModel(e));
            AddSupportedModel<NationalInstruments.VeriStand.SourceModel.Mapping.Conditional>(e => new ConditionalViewModel(e));
            AddSupportedModel<NationalInstruments.VeriStand.SourceModel.Mapping.Formula>(e => new FormulaViewModel(e));
            AddSupportedModel<AliasMappingNode>(e => new AliasMappingNodeViewModel(e));
            AddSupportedModel<UserChannelsMappingNode>(e => new UserChannelsViewModel(e));
            AddSupportedModel<SlscModuleCustomDevice>(e => new SlscModuleCustomDeviceViewModel(e));
            AddSupportedModel<Node>(e => new MappingDiagramNodeViewModel(e));
            AddSupportedModel<Wire>(e => new MappingDiagramWireViewModel(e));
            AddSupportedModel<NationalInstruments.MocCommon.SourceModel.Comment>(e => new NationalInstruments.MocCommon.Design.CommentViewModel(e));
            AddSupportedModel<WireComment>(e => new MappingDiagramWireCommentViewModel(e));
            AddSupportedModel<MappingDiagramNodeTerminal>(e => new MappingDiagramNodeTerminalViewModel(e));
            AddSupportedModel<DiagramLabel>(e => new NationalInstruments.Design.DiagramLabelViewModel(e));
            AddSupportedModel<XNETDeviceMappingNode>(e => new XnetDeviceMappingNodeViewModel(e));
            // The palette loader below is exported under the same identifier string as
            // PaletteIdentifier, which ties TargetDiagramPalette.xml to this edit control.
            AddSupportedModel<AlarmsMappingNode>(e => new AlarmsMappingNodeViewModel(e));
        }
        #endregion

    }

    /// <summary>
    /// Exports palette resources for the target definition diagram domain.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [PartMetadata("RootContainer", "")]
    [ExportPaletteLoader("NI.VeriStand:TargetDefinitionDocumentEditControl")]
    [PartMetadata("ExportIdentifier", "ProductLevel:Elemental")]
    public class TargetDiagramPaletteLoader : ResourcePaletteLoader
    {
        /// <summary>
        /// Path to the diagram palette resource.
        /// </summary>
        protected override string ResourcePath => $@"NationalInstruments.VeriStand.Resources.TargetDiagramPalette.xml";
    }
}
