/*
 * Registers the system definition document type and builds a document that shows one target
 * definition document at a time. SystemDefinitionDocumentType creates a SystemDefinitionDocument
 * for an envoy. The document supplies toolbar commands and remembers the selected target by name
 * and index. When a target is chosen, it binds that target's document through the document manager
 * and passes it to SystemDefinitionDocumentEditControl, which creates the target's edit controls.
 * The document also listens for gateway state changes of the active run-time service provider to
 * set status text on its editors, and keeps the edit site busy while a file refresh runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Design.Mapping;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using static NationalInstruments.VeriStand.Design.VeriStandCommands;

namespace NationalInstruments.VeriStand.Design
{
    [ExportDocumentAndFileType(SystemDefinitionDefinition.ElementName, "System Definition", "System Definition", "http://www.ni.com/VeriStand")]
    public sealed class SystemDefinitionDocumentType : EnvoyManagerDocumentType
    {
        /// <summary>
        /// Adding an envoy from a stream is not supported for this document type; every call
        /// throws.
        /// </summary>
        protected override EnvoyAndLoadResult AddEnvoyForStreamCore(Element parent, EnvoyCreateInfo createInfo)
        {
            throw new NotSupportedException("Can't AddEnvoyForStreamCore");
        }

        /// <summary>
        /// The host is copied from the envoy because InitializeToEnvoy and BindTargetDocument
        /// resolve their services through Host.
        /// </summary>
        protected override Document CreateDocumentCore(Envoy envoy)
        {
            return new SystemDefinitionDocument
            {
                Host = envoy.Host
            };
        }
    }

    internal class SystemDefinitionDocument : SourceFileDocument
    {
        public static readonly string RemoveBrokenItemsAndInformationCommandUniqueId = "NI.VeriStandCommands:RemoveBrokenItems";

        /// <summary>
        /// Set in InitializeToEnvoy when the host's active run-time service provider is of this
        /// type. When it stays null, editors get no gateway status and no handler is removed on
        /// close.
        /// </summary>
        private BaseVeriStandRunTimeServiceProvider _runTimeServiceProvider;

        public SystemDefinitionDefinition Definition => (SystemDefinitionDefinition)base.Definition;

        /// <summary>
        /// The target-specific document (VI/NXG/RAS), if such an active document exists.
        /// </summary>
        public TargetDefinitionDocument ActiveTargetDocument => ActiveTargetDocumentEditControl?.Document;

        /// <summary>
        /// Edit control for the target-specific document (VI/NXG/RAS), if such an active edit control exists.
        /// </summary>
        public TargetDefinitionDocumentEditControl ActiveTargetDocumentEditControl => SystemDefinitionDocumentEditControl?.ActiveTargetDocumentEditControl;

        /// <summary>
        /// Returns the control that lets users edit channel mappings (if one exists).
        /// </summary>
        public ChannelMappingTable ActiveChannelTable => SystemDefinitionDocumentEditControl?.ActiveTargetDocument?.Editors.OfType<ChannelMappingTable>().FirstOrDefault();

        /// <summary>
        /// The top-level SplitEditControl for the active edit control. Generally speaking, this is the DiagramEditControl. 
        /// For SDDs with multiple targets, it's the first tab.
        /// </summary>
        public SplitEditControl SplitEditControl => SystemDefinitionDocumentEditControl?.ActiveTargetDocument?.SplitEditControl;

        /// <summary>
        /// Last name segment of the selected target envoy, or null until a target is chosen, which
        /// is what IsSelectedTargetInitialized tests. Together with SelectedTargetIndex, it lets
        /// GetSelectedEnvoyOrDefault find the target again after the target list changes.
        /// </summary>
        public string SelectedTargetName { get; internal set; }

        /// <summary>
        /// Position of the selected target among the target definition envoys. It is the fallback
        /// when the name no longer matches any envoy.
        /// </summary>
        public int SelectedTargetIndex { get; internal set; }

        public bool IsSelectedTargetInitialized => SelectedTargetName != null;

        /// <summary>
        /// First editor of this document with that type; null until that editor exists, so every
        /// property built on it can be null.
        /// </summary>
        internal SystemDefinitionDocumentEditControl SystemDefinitionDocumentEditControl => Editors.OfType<SystemDefinitionDocumentEditControl>().FirstOrDefault();

        public override bool CanDuplicateTab()
        {
            return false;
        }

        public override bool ShowToolBar => false;

        protected override IEnumerable<IDocumentEditControlInfo> CreateDefaultEditControls()
        {
            yield return new SystemDefinitionDocumentEditorInfo(this);
        }

        /// <summary>
        /// After the base content, adds a separator and the remove-all-information button next to
        /// the file message toolbar content. It then adds a find-in-files command to the document
        /// tab, with this document as its parameter.
        /// </summary>
        protected override void CreateCommandContentForDocument(ICommandPresentationContext context)
        {
            base.CreateCommandContentForDocument(context);

            using (context.AddSourceFileMessageControlToolBarContent())
            using (context.AddGroup(ShellToolBar.LeftGroupCommand))
            {
                context.Add(CommandHelpers.SeparatorItem);
                // Transparent right-rail styling with the label shown; CreateToolBarContent uses
                // the same settings for the Configure button.
                var toolbarFactory = new ShellToolBarButtonVisualFactory
                {
                    Padding = new SMThickness(4, 5, 4, 4),
                    ShowToolTip = true,
                    ShowContentLabel = true,
                    RenderImageAsMask = false,
                    ColorTable = ControlDesignConstants.DefaultRightRailColorTable,
                    ControlDesign = ControlDesignConstants.ShellTransparentButtonControlDesign,
                };
                context.Add(RemoveAllInformationCommand, toolbarFactory);
            }

            using (context.AddDocumentTabContentBuilder())
            {
                var instance = new ShellCommandInstance(NationalInstruments.ProjectExplorer.ProjectExplorerCommands.FindInFilesPaneCommand.SetParameter(this))
                {
                    Weight = 0.25,
                };
                context.Add(instance);
            }
        }

        /// <summary>
        /// Builds the document toolbar: the focus command, a Configure button, mapping import and
        /// export, a target selector when there are several targets, and, in the right group, the
        /// relabeled broken-items command and diagram cleanup.
        /// </summary>
        internal void CreateToolBarContent(ICommandPresentationContext context)
        {
            MappingFocusManager.AddFocusToolBarCommand(context);
            using (ShellCommands.AddDocumentToolBarContent(context))
            using (context.AddGroup(ShellToolBar.LeftGroupCommand))
            {
                // The image is cleared, so the button shows only its "Configure..." text.
                var configCommand = new ShellCommandInstance(EditSystemDefinitionCommand)
                {
                    LabelTitle = "Configure...",
                    SmallImageSource = null
                };
                var configFactory = new ShellToolBarButtonVisualFactory
                {
                    Padding = new SMThickness(4, 5, 4, 4),
                    ShowToolTip = true,
                    ShowContentLabel = true,
                    RenderImageAsMask = false,
                    ColorTable = ControlDesignConstants.DefaultRightRailColorTable,
                    ControlDesign = ControlDesignConstants.ShellTransparentButtonControlDesign,
                };
                context.Add(configCommand, configFactory);
                context.Add(CommandHelpers.SeparatorItem);
                context.Add(ImportMappingsCommand);
                context.Add(ExportMappingsCommand);

                // Target envoys come from the referenced envoy manager. The selector combo box is
                // added only when there are two or more, because with a single target there is
                // nothing to switch to.
                var targetDefinitionEnvoys = Envoy.GetReferencedEnvoyManager().FindTargetDefinitionEnvoys().ToList();
                if (targetDefinitionEnvoys.Count > 1)
                {
                    context.Add(CommandHelpers.SeparatorItem);
                    // Each choice holds the envoy itself as its value and the envoy's last name
                    // segment as its label. The chosen entry is the envoy of the active target
                    // document, or the first envoy if none matches. For example, with targets A
                    // and B and B active, B is shown.
                    var parameter = new ChoiceCommandParameter()
                    {
                        Choices = targetDefinitionEnvoys.Select(e => new ChoiceCommandParameterChoice(e, null, e.Name.Last)).ToList(),
                        Chosen = targetDefinitionEnvoys.FirstOrDefault(e => ActiveTargetDocument?.Envoy == e) ?? targetDefinitionEnvoys.FirstOrDefault(),
                    };
                    // Picking an entry runs OnTargetSelected, which binds and shows that target.
                    var command = new NationalInstruments.Controls.Shell.ShellRelayCommand(OnTargetSelected)
                    {
                        UniqueId = "NI.VeriStandCommands:SelectTarget",
                        LabelTitle = "Select Target",
                        Weight = .9,
                    };
                    context.Add(new ShellCommandInstance(command, parameter), ChoiceComboBoxFactory.ForToolBar);
                }
            }
            using (context.AddGroup(ShellToolBar.RightGroupCommand))
            {
                // The stock remove-broken-wires command gets a localized label and its own unique
                // id, RemoveBrokenItemsAndInformationCommandUniqueId.
                context.Add(NationalInstruments.Design.WiringTool.RemoveBrokenWiresCommand
                    .SetLabelTitle(LocalizedStrings.MappingDiagramWiringTool_RemoveBrokenItemsAndInformationCommand_Name)
                    .SetUniqueId(RemoveBrokenItemsAndInformationCommandUniqueId));
                context.Add(DocumentCommands.CleanupDiagram);
            }
        }

        /// <summary>
        /// After base initialization, subscribes to the provider's PropertyChanged through
        /// WeakEventManager, so the provider holds no strong reference to this document.
        /// FinalizeCloseInternal removes the handler again.
        /// </summary>
        public override void InitializeToEnvoy(Envoy envoy)
        {
            base.InitializeToEnvoy(envoy);

            _runTimeServiceProvider = Host.ActiveRunTimeServiceProvider() as BaseVeriStandRunTimeServiceProvider;
            if (_runTimeServiceProvider != null)
            {
                WeakEventManager<BaseVeriStandRunTimeServiceProvider, PropertyChangedEventArgs>.AddHandler(_runTimeServiceProvider, nameof(BaseVeriStandRunTimeServiceProvider.PropertyChanged), OnRunTimeServiceProviderPropertyChanged);
            }
        }

        protected override void FinalizeCloseInternal(bool removeFromProject)
        {
            if (_runTimeServiceProvider != null)
            {
                WeakEventManager<BaseVeriStandRunTimeServiceProvider, PropertyChangedEventArgs>.RemoveHandler(_runTimeServiceProvider, nameof(BaseVeriStandRunTimeServiceProvider.PropertyChanged), OnRunTimeServiceProviderPropertyChanged);
            }
            base.FinalizeCloseInternal(removeFromProject);
        }

        /// <summary>
        /// A new editor gets the current gateway status at once instead of waiting for the next
        /// state change.
        /// </summary>
        protected override void OnEditorAdded(DocumentEditControl editControl)
        {
            base.OnEditorAdded(editControl);

            if (_runTimeServiceProvider != null)
            {
                UpdateStatusTextForState(editControl.ToEnumerable(), _runTimeServiceProvider.GatewayState);
            }
        }

        /// <summary>
        /// If an editor info of this document edits the element, the search is passed to the active
        /// target document. Otherwise the element's referencing envoy is looked up among the target
        /// envoys. If it is found, that target is bound and shown, and the search is queued on the
        /// host at render priority instead of running immediately. For an element of no listed
        /// target, nothing happens and findComplete is not called.
        /// </summary>
        public override void FindViewModelForModelElement(Element modelElement, FindViewModelOptions options, Action<IViewModel> findComplete)
        {
            if (GetEditorInfoThatEdits(modelElement) != null)
            {
                ActiveTargetDocument.FindViewModelForModelElement(modelElement, options, findComplete);
            }
            else
            {
                var targetDefinitionEnvoys = Envoy.GetReferencedEnvoyManager().FindTargetDefinitionEnvoys().ToList();
                var envoy = modelElement.Definition.ReferencingEnvoy;
                var index = targetDefinitionEnvoys.IndexOf(envoy);
                if (index != -1)
                {
                    var targetDocument = BindToTargetAndSwitch(envoy, index);
                    Host.BeginInvoke(AsyncTaskPriority.Render, () => targetDocument.FindViewModelForModelElement(modelElement, options, findComplete), "FindViewModelForModelElement");
                }
            }
        }

        private void OnRunTimeServiceProviderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only GatewayState changes matter here, and they update every editor of the document.
            if (e.PropertyName == nameof(BaseVeriStandRunTimeServiceProvider.GatewayState))
            {
                var serviceProvider = (BaseVeriStandRunTimeServiceProvider)sender;
                UpdateStatusTextForState(Editors, serviceProvider.GatewayState);
            }
        }

        /// <summary>
        /// The status text is computed once and written to each editor; a null status clears the
        /// text.
        /// </summary>
        private void UpdateStatusTextForState(IEnumerable<DocumentEditControl> editors, GatewayState state)
        {
            string status = GetStatusTextForState(state);
            foreach (DocumentEditControl editor in editors)
            {
                editor.Status = status;
            }
        }

        /// <summary>
        /// Returns null unless this document's envoy is the active system definition, so only that
        /// document shows deploy and connection states. States without a case in the switch also
        /// give null.
        /// </summary>
        private string GetStatusTextForState(GatewayState state)
        {
            string status = null;
            if (Envoy.IsActiveSystemDefinitionEnvoy())
            {
                switch (state)
                {
                    case GatewayState.Deploying:
                        status = LocalizedStrings.SystemDefinitionDocument_DeployingStatus;
                        break;
                    case GatewayState.Connecting:
                        status = LocalizedStrings.SystemDefinitionDocument_ConnectingStatus;
                        break;
                    case GatewayState.Active:
                        status = LocalizedStrings.SystemDefinitionDocument_ConnectedStatus;
                        break;
                    case GatewayState.Undeploying:
                        status = LocalizedStrings.SystemDefinitionDocument_UndeployingStatus;
                        break;
                }
            }
            return status;
        }

        /// <summary>
        /// The index is the chosen value's position among the choices. The choices were built from
        /// the target envoy list in order, so it matches the target index; choosing the second of
        /// three targets gives 1.
        /// </summary>
        private void OnTargetSelected(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var commandParameter = (ChoiceCommandParameter)parameter;
            var envoy = commandParameter.Chosen as Envoy;
            var index = commandParameter.Choices.Select(c => c.Value).IndexOf(commandParameter.Chosen);
            BindToTargetAndSwitch(envoy, index);
        }

        /// <summary>
        /// Binds the target's document, shows it, and then records the target's name and index. A
        /// null envoy binds nothing, shows nothing and sets the name to null.
        /// </summary>
        internal TargetDefinitionDocument BindToTargetAndSwitch(Envoy targetEnvoy, int targetEnvoyIndex)
        {
            var targetDocument = BindTargetDocument(targetEnvoy);
            SwitchToTarget(targetDocument);
            SelectedTargetName = targetEnvoy?.Name.Last;
            SelectedTargetIndex = targetEnvoyIndex;
            return targetDocument;
        }

        /// <summary>
        /// Sets the static LoadingTargetDocument flag only for the length of the switch. The flag
        /// is shared by every instance of this class.
        /// </summary>
        public void SwitchToTarget(TargetDefinitionDocument document)
        {
            LoadingTargetDocument = true;
            SystemDefinitionDocumentEditControl?.SwitchToTarget(document);
            LoadingTargetDocument = false;
        }

        /// <summary>
        /// Compares, in order, the node paths of the target envoys with the targets listed in the
        /// system definition. Any difference in count, order or path runs SystemDefinitionConverter
        /// before a target is picked. The remembered or first target is then shown if its envoy is
        /// rooted; otherwise the active edit control is only activated.
        /// </summary>
        internal async Task OpenAndEditSelectedOrFirstTargetAsync()
        {
            var envoyManager = Envoy.GetReferencedEnvoyManager();
            var document = Definition.GetSystemDefinition();
            if (!envoyManager.FindTargetDefinitionEnvoys().Select(e => ((TargetDefinition)e.ReferenceDefinition).Target?.NodePath).SequenceEqual(document.Root.GetTargets().GetTargetList().Select(t => t.NodePath)))
            {
                // Only upgrade any stubs as they've been modified in the SDD
                await SystemDefinitionConverter.ConvertAsync(document, envoyManager);
            }
            var envoy = GetSelectedEnvoyOrDefault(envoyManager.FindTargetDefinitionEnvoys());
            if (envoy?.Rooted == true)
            {
                var targetDocument = BindTargetDocument(envoy);
                SwitchToTarget(targetDocument);
            }
            else
            {
                ActiveEditControl?.Activate();
            }
        }

        /// <summary>
        /// Picks by name first, then by index, then the first envoy, and updates the other
        /// remembered value each time. Example: the name "B" is gone and the envoys are [A, C];
        /// index 1 gives C and sets the name to "C", while index 5 gives A and resets the index to
        /// 0. An empty sequence returns null and changes nothing.
        /// </summary>
        private Envoy GetSelectedEnvoyOrDefault(IEnumerable<Envoy> envoys)
        {
            if (!envoys.Any())
            {
                return null;
            }
            var envoy = envoys.FirstOrDefault(e => e.Name.Last == SelectedTargetName);
            if (envoy != null)
            {
                SelectedTargetIndex = envoys.IndexOf(envoy);
                return envoy;
            }
            envoy = envoys.ElementAtOrDefault(SelectedTargetIndex);
            if (envoy != null)
            {
                SelectedTargetName = envoy.Name.Last;
                return envoy;
            }
            envoy = envoys.FirstOrDefault();
            SelectedTargetName = envoy?.Name.Last;
            SelectedTargetIndex = 0;
            return envoy;
        }

        internal static bool LoadingTargetDocument { get; set; }

        /// <summary>
        /// Binds through the shared document manager and links the target document back to this
        /// document. Returns null for a null envoy or when the bound document is not a
        /// TargetDefinitionDocument.
        /// </summary>
        private TargetDefinitionDocument BindTargetDocument(Envoy targetDefinitionEnvoy)
        {
            if (targetDefinitionEnvoy != null)
            {
                var targetDocument = Host.GetSharedExportedValue<IDocumentManager>().BindDocument(targetDefinitionEnvoy) as TargetDefinitionDocument;
                if (targetDocument != null) targetDocument.SystemDefinitionDocument = this;
                return targetDocument;
            }
            return null;
        }

        /// <summary>
        /// Marks the edit site busy when a refresh starts. The ?? keeps a lock that already exists,
        /// so overlapping refreshes hold a single lock.
        /// </summary>
        public override Task OnFileRefreshingAsync(Envoy envoy, ReferencedFileRefreshingEventArgs args)
        {
            _busyLock = _busyLock ?? EditSite?.SetBusy();
            return base.OnFileRefreshingAsync(envoy, args);
        }

        /// <summary>
        /// Releases the busy lock only after the base refresh has completed; does nothing if no
        /// lock was taken.
        /// </summary>
        public override async Task OnFileRefreshedAsync(Envoy envoy, ReferencedFileRefreshedEventArgs args)
        {
            await base.OnFileRefreshedAsync(envoy, args);
            _busyLock?.Dispose();
            _busyLock = null;
        }
        private IDisposable _busyLock;
    }

    /// <summary>
    /// Editor info of the system definition document: one editor that shows the mapping editors of the selected target.
    /// </summary>
    internal class SystemDefinitionDocumentEditorInfo : DocumentEditControlInfo<SystemDefinitionDocumentEditControl>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDefinitionDocumentEditorInfo"/> class.
        /// </summary>
        /// <param name="document">The system definition document.</param>
        public SystemDefinitionDocumentEditorInfo(SystemDefinitionDocument document)
            : base("NI.VeriStand:SystemDefinitionDocumentEditor", document, document.Definition, "System Definition", "System Definition")
        {
            // Kept out of the editor selector, since this document has only this one editor.
            ShowInSelector = false;
        }
    }

    /// <summary>
    /// Edit control of the system definition document. It shows the editors (diagram and channel table) of one target
    /// document at a time; <see cref="SwitchToTarget"/> selects the target.
    /// </summary>
    internal class SystemDefinitionDocumentEditControl : DocumentEditControl
    {
        /// <summary>
        /// Edit controls created for the shown target; cleared and rebuilt on every switch.
        /// </summary>
        private readonly List<DocumentEditControl> _targetEditControls = new List<DocumentEditControl>();

        /// <summary>
        /// The target document whose editors are shown, if any.
        /// </summary>
        public TargetDefinitionDocument ActiveTargetDocument { get; private set; }

        /// <summary>
        /// The diagram edit control of the shown target document, if any.
        /// </summary>
        public TargetDefinitionDocumentEditControl ActiveTargetDocumentEditControl =>
            ActiveTargetDocument?.Editors.OfType<TargetDefinitionDocumentEditControl>().FirstOrDefault()
            ?? _targetEditControls.SelectMany(ControlAndChildren).OfType<TargetDefinitionDocumentEditControl>().FirstOrDefault();

        /// <summary>
        /// Shows the editors of the given target document instead of the current ones.
        /// </summary>
        /// <param name="document">The target document to show; null shows nothing.</param>
        public void SwitchToTarget(TargetDefinitionDocument document)
        {
            // Switching to the document already shown keeps its existing edit controls.
            if (ReferenceEquals(document, ActiveTargetDocument))
            {
                return;
            }

            // The old controls are dropped before the new document is stored, so a null document
            // leaves nothing shown.
            _targetEditControls.Clear();
            ActiveTargetDocument = document;
            if (document == null)
            {
                return;
            }

            // Creates one control per editor info of the target on this control's edit site; infos
            // that return null are skipped.
            foreach (var editorInfo in document.EditorInfos.OfType<DocumentEditControlInfo>())
            {
                var control = editorInfo.CreateEditControl(EditSite);
                if (control != null)
                {
                    _targetEditControls.Add(control);
                }
            }
        }

        /// <summary>
        /// Yields the control and, when it is a split control whose content is a Grid, the edit
        /// controls placed directly in that grid; deeper nesting is not searched.
        /// ActiveTargetDocumentEditControl falls back to this when the target document's own
        /// editors include no diagram edit control.
        /// </summary>
        private static IEnumerable<DocumentEditControl> ControlAndChildren(DocumentEditControl control)
        {
            yield return control;
            if (control is SplitEditControl split && split.Content is System.Windows.Controls.Grid grid)
            {
                foreach (var child in grid.Children.OfType<DocumentEditControl>())
                {
                    yield return child;
                }
            }
        }
    }
}
