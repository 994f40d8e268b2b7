/*
 * Tracks which nodes and wires of a mapping diagram are in focus and dims everything else. The
 * four commands find the manager through the active edit site and call SetFocus or RemoveFocus,
 * which both lead to UpdateFocus. UpdateFocus first strips the old effects, then stores the new
 * selection and derives a focus group of connected wires and terminal owners. It then lowers the
 * opacity and z-order of every other eligible view model and adorns the selection. A transaction
 * listener keeps focus across edits by swapping unrooted elements for their replacements.
 * SaveState and RestoreState persist the selection as content identifiers in a user setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using Foundation;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Restricted;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Class for managing focus within a mapping diagram.
    /// </summary>
    public class MappingFocusManager : ViewModelBase
    {
        /// <summary>
        /// Z-index offset given to unfocused visuals so they draw beneath focused ones;
        /// HasUnfocusedVisualEffect checks for this same value.
        /// </summary>
        private const int UnfocusedZIndexDecrement = -1;
        /// <summary>
        /// Opacity assigned to every unfocused view model while focus is on;
        /// HasUnfocusedVisualEffect compares against it exactly, so both must use this constant.
        /// </summary>
        private const double UnfocusedOpacity = 0.3;

        /// <summary>
        /// Command with ui for toggling the focus state.
        /// </summary>
        public static readonly ICommandEx ToggleFocusCommand = new Controls.Shell.ShellRelayCommand(OnToggleFocus, OnCanToggleFocus)
        {
            UniqueId = "NI.VeriStandCommands:ToggleFocus",
            SmallImageSource = Core.NineGridParsing.LoadToImage(ResourceHelpers.MakeResourceUri(typeof(VeriStandResourceKey), "Resources/Focus_16x16.xml")),
            LabelTitle = "Focus",
            Shortcut = new Core.ShellKeyGesture(Key.OemComma, PlatformModifierKeys.Control),
        };

        /// <summary>
        /// Command without ui for focusing the selection.
        /// </summary>
        public static readonly ICommandEx FocusCommand = new Controls.Shell.ShellRelayCommand(OnFocus)
        {
            UniqueId = "NI.VeriStandCommands:Focus",
            LabelTitle = "Focus",
        };

        /// <summary>
        /// Command without ui for switching the focus to the selection.
        /// </summary>
        public static readonly ICommandEx SwitchFocusCommand = new Controls.Shell.ShellRelayCommand(OnFocus)
        {
            UniqueId = "NI.VeriStandCommands:SwitchFocus",
            LabelTitle = "Switch focus",
        };

        /// <summary>
        /// Command without ui for removing the focus.
        /// </summary>
        public static readonly ICommandEx RemoveFocusCommand = new Controls.Shell.ShellRelayCommand(OnRemoveFocus)
        {
            UniqueId = "NI.VeriStandCommands:RemoveFocus",
            LabelTitle = "Remove focus",
        };

        /// <summary>
        /// Kept so that OnCleanup unsubscribes from the same manager the constructor subscribed to.
        /// </summary>
        private ITransactionManager _transactionManager;

        /// <summary>
        /// Starts empty, so IsFocused is false until SetFocus receives at least one focusable view
        /// model.
        /// </summary>
        private IEnumerable<IElementViewModel> _focusSelection = Enumerable.Empty<IElementViewModel>();

        /// <summary>
        /// Rebuilt by FocusGroupFromFocusSelection on each UpdateFocus rather than edited in place.
        /// </summary>
        private HashSet<IElementViewModel> _focusGroup = new HashSet<IElementViewModel>();

        // Used to store the focus groups that were explicitly removed.
        private List<IElementViewModel> _unfocused = new List<IElementViewModel>();

        // When removing elements during a Respond, we need to keep track of which ones have
        // been removed, so we can update the focus selection to include which viewmodels replaced the removed element.
        private readonly HashSet<Element> _removedFocusSelection = new HashSet<Element>();

        /// <summary>
        /// Constructs a new MappingFocusManager for the <paramref name="editControl"/>.
        /// </summary>
        /// <param name="editControl"> the editcontrol to manage Focus for. </param>
        public MappingFocusManager(TargetDefinitionDocumentEditControl editControl)
        {
            EditControl = editControl;
            // Registers the toggle command's Ctrl+comma shortcut on the edit control itself, so it
            // works even without the toolbar button.
            CommandHelpers.Add(EditControl.InputBindings, ToggleFocusCommand);

            _transactionManager = EditControl.Document.Definition.TransactionManager;
            // Each transaction may unroot focused elements, and the handler remaps the selection
            // afterwards. OnCleanup must detach this, or the manager keeps reacting to the
            // definition's transactions.
            _transactionManager.TransactionStateChanged += TransactionManager_TransactionStateChanged;
        }

        /// <summary>
        /// Stops listening to transaction changes.
        /// </summary>
        public void OnCleanup()
        {
            _transactionManager.TransactionStateChanged -= TransactionManager_TransactionStateChanged;
        }

        /// <summary>
        /// Viewmodels that are currently in focus.
        /// </summary>
        public IEnumerable<IElementViewModel> FocusSelection
        {
            get { return _focusSelection; }
            private set
            {
                // Callers always assign a fresh list instead of mutating it, so the change
                // notification reflects every update.
                _focusSelection = value;
                NotifyPropertyChanged(nameof(FocusSelection));
            }
        }

        /// <summary>
        /// Viewmodels that are part of the focus group,
        /// and thus should remain highlighted when focus is on.
        /// </summary>
        public ISet<IElementViewModel> FocusGroup
        {
            get { return _focusGroup; }
            private set
            {
                // The cast needs a HashSet; the only assignment passes the result of
                // FocusGroupFromFocusSelection, which is one.
                _focusGroup = (HashSet<IElementViewModel>)value;
                NotifyPropertyChanged(nameof(FocusGroup));
            }
        }

        /// <summary>
        /// Whether <see cref="FocusSelection"/> is non-empty.
        /// </summary>
        public bool IsFocused => FocusSelection.Any();

        private TargetDefinitionDocumentEditControl EditControl { get; }

        /// <summary>
        /// The designer view model is used both to map models back to view models and to manage
        /// adorners.
        /// </summary>
        private DesignerEditControlViewModel Designer => EditControl.Designer.ViewModel;

        /// <summary>
        /// Set focus on a collection of viewmodels.
        /// </summary>
        /// <param name="viewModels"> the viewmodels to put in focus.</param>
        public void SetFocus(IEnumerable<IViewModel> viewModels)
        {
            // Forgets elements tracked by earlier transactions, so an explicit new focus is not
            // merged with old replacements.
            _removedFocusSelection.Clear();
            // The raw selection is first reduced to rooted nodes and wires. For example, selecting
            // a node and one of its terminals yields that node only once.
            UpdateFocus(FocusableViewModels(viewModels));
        }

        /// <summary>
        /// Remove focus from the currently focused viewmodels.
        /// </summary>
        public void RemoveFocus()
        {
            _removedFocusSelection.Clear();
            // An empty selection makes IsFocused false, so UpdateFocus only strips the existing
            // effects and adds none.
            UpdateFocus(Enumerable.Empty<IElementViewModel>());
        }

        /// <summary>
        /// Save the current focus selection to the targetdefinition document.
        /// </summary>
        internal void SaveState()
        {
            var envoy = EditControl.Document.Envoy;
            var userSettingsManager = envoy.GetUserSettingsManager();
            // Without a user settings manager there is nowhere to store focus, so nothing is
            // saved.
            if (userSettingsManager == null)
            {
                return;
            }
            var setting = userSettingsManager.GetUserSetting(envoy, FocusSelectionSetting.ElementName) as FocusSelectionSetting;
            // Clearing, creating and saving all happen in one transaction on the settings
            // manager's own transaction manager, so they commit together.
            using (var transaction = userSettingsManager.TransactionManager.BeginTransaction("Cache focus selection", TransactionPurpose.Other))
            {
                // With nothing focused, any stored setting is cleared rather than saved empty, so
                // RestoreState later finds nothing to apply.
                if (!IsFocused)
                {
                    if (setting != null)
                    {
                        userSettingsManager.ClearUserSetting(setting);
                    }
                }
                else
                {
                    if (setting == null)
                    {
                        // The setting is created lazily, only the first time focus is saved.
                        setting = new FocusSelectionSetting(envoy);
                        userSettingsManager.SetUserSetting(setting);
                    }
                    setting.Save(this);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Restore the focus selection stored within the target definition document.
        /// </summary>
        internal void RestoreState()
        {
            var envoy = EditControl.Document.Envoy;
            // An unrooted envoy is left alone, and the current focus stays unchanged.
            if (!envoy.Rooted)
            {
                return;
            }
            var settings = envoy.GetUserSettingsManager()?.GetUserSetting(envoy, FocusSelectionSetting.ElementName) as FocusSelectionSetting;
            // Restore maps identifiers back to view models and calls SetFocus; if no setting is
            // stored, focus is left as it is.
            settings?.Restore(this);
        }

        /// <summary>
        /// Adds exactly one focus command to the context menu, between two separators. Nothing is
        /// added without a manager or when the selection holds nothing focusable.
        /// </summary>
        internal static void AddFocusContextMenuCommands(ICommandPresentationContext context)
        {
            var manager = GetFocusManager(context.GetEditSite());
            var selectedFocusableViewModels = FocusableViewModels(context.Selection);
            if (manager == null || !selectedFocusableViewModels.Any())
            {
                return;
            }
            // Without focus the menu shows Focus. If every selected focusable view model is
            // already focused, it shows Remove focus; otherwise it shows Switch focus. For
            // example, with node A focused, right-clicking A offers Remove and right-clicking B
            // offers Switch.
            ICommandEx command = SwitchFocusCommand;
            if (!manager.IsFocused)
            {
                // Focus
                command = FocusCommand;
            }
            else if (selectedFocusableViewModels.All(f => manager.FocusSelection.Contains(f)))
            {
                // Remove Focus
                command = RemoveFocusCommand;
            }

            // The weights 0.78, 0.79 and 0.791 keep the command directly between its two
            // separators in the menu order.
            VeriStandToolCommands.AddSeparator(context, 0.78);
            context.Add(new ShellCommandInstance(command).SetWeight(0.79));
            VeriStandToolCommands.AddSeparator(context, 0.791);
        }

        internal static void AddFocusToolBarCommand(ICommandPresentationContext context)
        {
            using (ShellCommands.AddDocumentToolBarContent(context))
            using (context.AddGroup(ShellToolBar.RightGroupCommand))
            {
                // The toggle button's checked state comes from OnCanToggleFocus, which sets it
                // from IsFocused.
                context.Add(ToggleFocusCommand, ToggleButtonFactory.ForToolBar);
            }
        }

        private static void OnRemoveFocus(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Does nothing when the active editor is not a target definition edit control.
            GetFocusManager(site)?.RemoveFocus();
        }

        /// <summary>
        /// Gets the <see cref="MappingFocusManager"/> for the <paramref name="site"/>.
        /// </summary>
        public static MappingFocusManager GetFocusManager(DocumentEditSite site)
        {
            // Yields null when the site is null or its active editor is of another type.
            return site?.ActiveDocumentEditor is TargetDefinitionDocumentEditControl control ? control.MappingFocusManager : null;
        }

        /// <summary>
        /// Reduces any selection to the view models that focus works on: rooted nodes and wires,
        /// with terminals mapped to their parent node.
        /// </summary>
        internal static IEnumerable<IElementViewModel> FocusableViewModels(IEnumerable<IViewModel> viewModels)
        {
            var converted = new List<IElementViewModel>();
            foreach (var viewModel in viewModels.OfType<IElementViewModel>())
            {
                // Elements that are not rooted are skipped, whatever their type.
                if (!viewModel.Element.Rooted)
                {
                    continue;
                }

                if (viewModel is MappingDiagramNodeTerminalViewModel terminal)
                {
                    // A terminal adds its parent node, so focusing a terminal focuses the node
                    // that owns it.
                    converted.Add(terminal.ParentViewModel);
                }
                else if (viewModel is MappingDiagramNodeViewModel || viewModel is MappingDiagramWireViewModel)
                {
                    converted.Add(viewModel);
                }
            }
            // Distinct drops duplicates, for example when a node and several of its terminals are
            // selected together.
            return converted.Distinct();
        }

        /// <summary>
        /// Only rooted view-element view models other than the root diagram can be dimmed, so the
        /// diagram itself never fades.
        /// </summary>
        internal static bool CanShowUnfocused(IElementViewModel viewModel) => viewModel is IViewElementViewModel && viewModel.Element.Rooted && !(viewModel is RootDiagramViewModel);

        /// <summary>
        /// Enabled when focus is on, so it can be removed, or when the active selection has
        /// something focusable, so it can be added.
        /// </summary>
        private static bool OnCanToggleFocus(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var manager = GetFocusManager(site);
            if (manager == null)
            {
                return false;
            }
            // Sets the toolbar toggle's checked state on every query, so the button matches
            // IsFocused.
            CheckableCommandParameter.SetChecked(parameter, manager.IsFocused);
            return manager.IsFocused || FocusableViewModels(site.ActiveSelection).Any();
        }

        /// <summary>
        /// Flips the focus: removes it when focused, otherwise focuses the active selection.
        /// </summary>
        private static void OnToggleFocus(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var manager = GetFocusManager(site);
            if (manager.IsFocused)
            {
                manager.RemoveFocus();
            }
            else
            {
                manager.SetFocus(site.ActiveSelection);
            }
        }

        /// <summary>
        /// Shared by FocusCommand and SwitchFocusCommand; SetFocus replaces the whole selection, so
        /// switching needs no separate removal step.
        /// </summary>
        private static void OnFocus(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var manager = GetFocusManager(site);
            manager.SetFocus(site.ActiveSelection);
        }

        private void UpdateFocus(IEnumerable<IElementViewModel> newFocusSelection)
        {
            // The old entries are copied before the list is cleared, so each can still have its
            // opacity and z-index restored.
            var previouslyUnfocused = _unfocused.ToList();
            _unfocused.Clear();
            // Remove the visual effects of the previously unfocused viewmodels.
            foreach (var unfocusedSelection in previouslyUnfocused)
            {
                RemoveUnfocusedVisualEffect(unfocusedSelection);
            }
            // Remove visuals from the viewmodels that are no longer in focus.
            foreach (var previousSelection in FocusSelection)
            {
                // This runs before FocusSelection is replaced, so the adorners and ViewChanged
                // handlers come off the previous selection, not the new one.
                RemoveFocusSelectionVisualEffect(previousSelection);
            }

            // ToList takes a snapshot, so later changes to the caller's sequence do not change the
            // focus.
            FocusSelection = newFocusSelection.ToList();

            // Must come after the assignment above, because the group is derived from
            // FocusSelection.
            FocusGroup = FocusGroupFromFocusSelection();

            if (IsFocused)
            {
                // Every eligible view model outside the group is dimmed. For example, with node A
                // focused and a wire W to node B, W and B stay in the group, and all other nodes
                // and wires fade.
                _unfocused = Designer.ViewModels.Where(CanShowUnfocused).Except(FocusGroup).ToList();

                // Add new visuals.
                foreach (var unfocused in _unfocused)
                {
                    // Each dimmed view model gets a ViewChanged handler, which the next
                    // UpdateFocus removes through the copied list.
                    AddUnfocusedVisualEffect(unfocused);
                }
                foreach (var selection in FocusSelection)
                {
                    AddFocusSelectionVisualEffect(selection);
                }
            }
        }

        /// <summary>
        /// Starts from the focus selection and widens it. Focused nodes add their connected wires,
        /// and every focused wire adds itself plus the owners of the terminals it connects.
        /// </summary>
        private HashSet<IElementViewModel> FocusGroupFromFocusSelection()
        {
            var focusGroup = new HashSet<IElementViewModel>();
            focusGroup.AddRange(FocusSelection);

            // Select all focused nodes and its wires and terminals.
            var focusedNodes = FocusSelection.OfType<MappingDiagramNodeViewModel>()
                                             .Select(viewModel => viewModel.Model);
            var focusedWires = FocusSelection.OfType<MappingDiagramWireViewModel>()
                                             .Select(viewModel => viewModel.Wire).ToHashSet();
            // Wires selected directly and wires reached through focused nodes merge in one set, so
            // a wire found both ways counts once.
            focusedWires.AddRange(focusedNodes.SelectMany(n => n.GetConnectedWires()));

            // Get connected terminals and owners.
            var focusedElements = focusedWires.SelectMany(w => w.Terminals)
                                              .Select(t => t.ConnectedTerminal?.Owner).WhereNotNull().ToHashSet();
            // Also add all wires, since the terminal lookup only yields their connected owners.
            focusedElements.AddRange(focusedWires);

            // From the focused models retrieve the nodes,wires and terminals.
            focusGroup.AddRange(focusedElements.Select(e => Designer.TryGetViewModelForModel(e)).WhereNotNull());

            // Models without a view model in the designer are dropped by WhereNotNull, so the
            // group holds only displayed items.
            return focusGroup;
        }

        private void AddFocusSelectionVisualEffect(IElementViewModel viewModel)
        {
            // The handler moves the effect when the view is recreated;
            // RemoveFocusSelectionVisualEffect unsubscribes it again.
            viewModel.ViewChanged += HandleFocusSelectionViewChanged;
            AddFocusSelectionVisualEffect(viewModel.View);
        }

        private void AddFocusSelectionVisualEffect(PlatformVisual view)
        {
            // Views that are empty get no effect now; HandleFocusSelectionViewChanged applies it
            // once a real view arrives.
            if (view.IsEmpty)
            {
                return;
            }

            if (view.AsType<WireControl>() is WireControl wire)
            {
                // Wires get no adorner and are only invalidated so they redraw.
                wire.InvalidateVisual();
            }
            else
            {
                var focusSelectionVisuals = new FocusedNodeSelectionVisual(view);
                // The adorner is registered with this manager as its owner, so
                // RemoveItemAdorners(this, view) removes exactly the adorners added here.
                Designer.AdornerManager.AddActiveAdorner(this, new ContentAdorner(view, focusSelectionVisuals) { SizeToAdornedElement = true });
            }
        }

        private void HandleFocusSelectionViewChanged(object sender, ViewChangedArgs e)
        {
            // Takes the effect off the replaced view and puts it on the new one, so it survives a
            // view being rebuilt.
            RemoveFocusSelectionVisualEffect(e.OldView);
            AddFocusSelectionVisualEffect(e.View);
        }

        /// <summary>
        /// Set the default opacity for the <paramref name="viewModel"/>, considering the current focus status.
        /// </summary>
        public static void SetOpacityToDefault(MappingDiagramNodeViewModel viewModel)
        {
            var focusManager = GetFocusManager(viewModel.EditSite);
            // A node counts as dimmed only while focus is on and the node is in the unfocused
            // list; otherwise its usual connection-based opacity applies.
            if (focusManager?.IsFocused == true && focusManager._unfocused.Contains(viewModel))
            {
                viewModel.Opacity = UnfocusedOpacity;
            }
            else
            {
                SetOpacityBasedOnWhetherConnectedToSystemDefinition(viewModel);
            }
        }

        private static void SetOpacityBasedOnWhetherConnectedToSystemDefinition(MappingDiagramNodeViewModel viewModel)
        {
            // Connected nodes are fully opaque and others are 0.5, so a node leaving the unfocused
            // state returns to this value, not simply to 1.
            viewModel.Opacity = viewModel.Model.IsConnectedToSystemDefinition ? 1 : 0.5;
        }

        private void RemoveFocusSelectionVisualEffect(IElementViewModel viewModel)
        {
            // Detaching the handler means later view changes no longer re-add the adorner.
            viewModel.ViewChanged -= HandleFocusSelectionViewChanged;
            RemoveFocusSelectionVisualEffect(viewModel.View);
        }

        private void RemoveFocusSelectionVisualEffect(PlatformVisual view)
        {
            if (view.IsEmpty)
            {
                return;
            }
            // Removes only the adorners this manager owns on this view; wires, which have none,
            // are redrawn instead.
            Designer.AdornerManager.RemoveItemAdorners(this, view);

            if (view.AsType<WireControl>() is WireControl wire)
            {
                wire.InvalidateVisual();
            }
        }

        private void HandleUnfocusedSelectionViewChanged(object sender, ViewChangedArgs e)
        {
            RemoveUnfocusedVisualEffect(e.OldView);
            AddUnfocusedVisualEffect(e.View);
        }

        private void RemoveUnfocusedVisualEffect(IElementViewModel viewModel)
        {
            // Resets the z-index before detaching the handler and restoring opacity, undoing the
            // steps of AddUnfocusedVisualEffect.
            RemoveUnfocusedVisualEffect(viewModel.View);
            viewModel.ViewChanged -= HandleUnfocusedSelectionViewChanged;
            // Only nodes should have their opacity changed.
            if (viewModel is MappingDiagramNodeViewModel node)
            {
                SetOpacityBasedOnWhetherConnectedToSystemDefinition(node);
            }
            else
            {
                // Wires and other non-node view models go back to full opacity.
                viewModel.Opacity = 1;
            }
        }

        private void RemoveUnfocusedVisualEffect(PlatformVisual view)
        {
            // An offset of zero puts nodes back at z-index 0 and wires back at -10.
            SetZIndex(view, 0);
        }

        private void AddUnfocusedVisualEffect(IElementViewModel viewModel)
        {
            viewModel.ViewChanged += HandleUnfocusedSelectionViewChanged;
            AddUnfocusedVisualEffect(viewModel.View);
            // Opacity is set on the view model rather than the view, so it holds even while the
            // view is empty.
            viewModel.Opacity = UnfocusedOpacity;
        }

        private void AddUnfocusedVisualEffect(PlatformVisual view)
        {
            SetZIndex(view, UnfocusedZIndexDecrement);
        }

        /// <summary>
        /// Wires sit on a base of -10 and other visuals on 0. For example, an unfocused node gets
        /// -1 and an unfocused wire -11; restoring gives 0 and -10.
        /// </summary>
        private static void SetZIndex(PlatformVisual view, int offset)
        {
            if (view.IsEmpty)
            {
                return;
            }
            // Wire don't use relative z-index.
            var zindex = offset;
            if (view.AsType<WireControl>() is WireControl)
            {
                zindex = -10 + offset;
            }

            // Panel.SetZIndex sets the attached property the hosting panel uses to order drawing.
            Panel.SetZIndex(view, zindex);
        }

        internal static bool HasFocusedVisualEffect(IElementViewModel viewModel)
        {
            // True only for a node view model whose first content adorner holds a
            // FocusedNodeSelectionVisual, with full opacity and the default z-index.
            return viewModel is NodeViewModel && ((FocusedNodeSelectionVisual)viewModel.EditControl.AdornerManager.GetAdornersForVisual(viewModel.View)
                                                                                        .OfType<ContentAdorner>().First()
                                                                                        .Child) != null &&
                   viewModel.Opacity == 1 && HasExpectedZIndex(viewModel.View, 0);
        }

        internal static bool HasUnfocusedVisualEffect(IElementViewModel viewModel)
        {
            // The exact double comparison holds because AddUnfocusedVisualEffect assigns this same
            // constant.
            return viewModel.Opacity == UnfocusedOpacity && HasExpectedZIndex(viewModel.View, UnfocusedZIndexDecrement);
        }

        /// <summary>
        /// Undoes SetZIndex: it subtracts the expected offset and expects -10 for wires and 0
        /// otherwise. For example, a wire at -11 with an offset of -1 gives -10, which passes.
        /// Empty views always pass.
        /// </summary>
        private static bool HasExpectedZIndex(PlatformVisual view, int expectedOffset)
        {
            if (view.IsEmpty)
            {
                return true;
            }
            var zindex = Panel.GetZIndex(view) - expectedOffset;
            if (view.AsType<WireControl>() != null)
            {
                return zindex == -10;
            }

            return zindex == 0;
        }

        private void TransactionManager_TransactionStateChanged(object sender, TransactionEventArgs e)
        {
            // Returns early when the transaction could not have changed the system definition, or
            // when nothing is focused and no removed elements are tracked.
            if (!e.PotentiallyModifiedSystemDefinition() || (!IsFocused && !_removedFocusSelection.Any()))
            {
                return;
            }

            // On rename we want to replace the focus selection with the replacements retrieved from syncing.
            var newFocus = new HashSet<IElementViewModel>();
            // Elements unrooted by earlier transactions are tried again and come back into focus
            // once they are rooted and have a view model.
            foreach (var element in _removedFocusSelection)
            {
                AddViewModelIfRooted(newFocus, element);
            }
            // The replace tag, if present, maps each removed element to the elements that replaced
            // it.
            var replaceTag = e.TransactionInfo.GetFirstTag<ReplaceMultipleTag>();
            foreach (var viewModel in FocusSelection)
            {
                if (!viewModel.Element.Rooted)
                {
                    // Remembered so that a later transaction can restore this element if it
                    // becomes rooted again.
                    _removedFocusSelection.Add(viewModel.Element);

                    IEnumerable<Element> replacements = null;
                    // Without a tag or a mapping, the unrooted element simply drops out of focus.
                    if (replaceTag?.TryGetReplacement(viewModel.Element, out replacements) == true)
                    {
                        foreach (var element in replacements)
                        {
                            AddViewModelIfRooted(newFocus, element);
                        }
                    }
                }
                else
                {
                    newFocus.Add(viewModel);
                }
            }
            // The rebuilt set replaces the whole focus; if it is empty, focus is removed and all
            // effects cleared.
            UpdateFocus(newFocus);
        }

        private void AddViewModelIfRooted(HashSet<IElementViewModel> newFocus, Element element)
        {
            IElementViewModel viewModel = EditControl.Designer.ViewModel.TryGetViewModelForModel(element);
            // Both checks must pass: the element must be rooted and already have a view model in
            // the designer.
            if (element.Rooted && viewModel != null)
            {
                newFocus.Add(viewModel);
            }
        }

        /// <summary>
        /// Helper class for serializing the focus selection.
        /// </summary>
        private class FocusSelectionSetting : UserSetting
        {
            /// <summary>
            /// Serves as the XML element name, the lookup key in GetUserSetting and the parser
            /// factory key.
            /// </summary>
            public const string ElementName = "FocusSelectionSetting";

            private List<ContentId> _selection = new List<ContentId>();

            public FocusSelectionSetting(Element element) : base(element)
            {
            }

            /// <summary>
            /// Used only by the parser factory, which calls Initialize right after construction.
            /// </summary>
            protected FocusSelectionSetting()
            {
            }

            public override XName XmlElementName => XName.Get(ElementName, "http://www.ni.com/VeriStand");

            [XmlParserFactoryMethod(ElementName, "http://www.ni.com/VeriStand")]
            [Preserve]
            public static FocusSelectionSetting CreateFocusSelectionSetting(IElementCreateInfo elementCreateInfo)
            {
                var settings = new FocusSelectionSetting();
                settings.Initialize(elementCreateInfo);
                return settings;
            }

            /// <summary>
            /// Save the focus state of the <paramref name="manager"/>.
            /// </summary>
            public void Save(MappingFocusManager manager)
            {
                // Replaces the stored list with the Identifier of each focused element, read by
                // casting the element to Content.
                _selection = manager.FocusSelection.Select(viewModel => ((Content)viewModel.Element).Identifier).ToList();
            }

            /// <summary>
            /// Restore the focus selection to the <paramref name="manager"/>.
            /// </summary>
            public void Restore(MappingFocusManager manager)
            {
                var viewModels = new List<IElementViewModel>();
                var targetDefinition = manager.EditControl.Document.Definition;
                var designerViewModel = manager.EditControl.Designer.ViewModel;
                // Identifiers that no longer resolve, or that have no view model, are skipped, and
                // SetFocus then filters what remains.
                foreach (var id in Selection)
                {
                    if (targetDefinition.TryGetContentFromIdentifier(id, out var content))
                    {
                        if (designerViewModel.TryGetViewModelForModel(content) is IElementViewModel viewModel)
                        {
                            viewModels.Add(viewModel);
                        }
                    }
                }
                manager.SetFocus(viewModels);
            }

            /// <summary>
            /// The identifiers of the stored focus selection.
            /// </summary>
            public IEnumerable<ContentId> Selection => _selection;

            /// <summary>
            /// Exposes Selection for persistence. The getter sorts the identifiers, so the saved
            /// order does not depend on selection order; the setter replaces the list, and the
            /// default is an empty list.
            /// </summary>
            public static readonly PropertySymbol SelectionPropertySymbol = ExposeStaticProperty(
                nameof(Selection),
                (FocusSelectionSetting obj) => obj.Selection.OrderBy(id => id),
                (obj, value) => obj._selection = ((IEnumerable<ContentId>)value).ToList(),
                PropertySerializers.EnumerableContentIdsSerializer,
                new List<ContentId>());
        }
    }
}
