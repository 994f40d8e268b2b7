/*
 * Builds screen controls from nodes selected in a system definition tree and starts a drag-drop of
 * them onto the active screen editor, and also filters that tree by a search word. A drop goes
 * from StartDropOperationWithCurrentControls to StartDropOperationWithDefaultControls and then to
 * GenerateControlsFromMergeScript. There GetScriptForChannel picks a palette identifier for each
 * node and fetches its merge script, AddScript pastes that script into a throwaway model, and
 * AddLabelAndArrange stacks the results by advancing a shared vertical offset. Search keeps a
 * typed SearchWord apart from a CommittedSearchWord, and only committing triggers the palette's
 * filter. SystemDefinitionPaletteType pairs one palette control with one view model, and
 * SystemDefinitionTreeItem builds the tree items recursively.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.WindowsAPICodePack.Shell;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.Design.Screen;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;

namespace NationalInstruments.VeriStand.Tools
{
    /// <summary>
    /// The view of the system definition palette
    /// </summary>
    public class SystemDefinitionPaletteControlViewModel : ToolWindowViewModelBase, ICommandSourceLocator
    {
        #region Constants
        /// <summary>
        /// Palette identifiers passed to the active palette's GetPaletteElement to find the merge
        /// script of the default control for each kind of node.
        /// </summary>
        private const string DefaultWaveformControlIdentifier = "VeriStandChart";
        private const string DefaultChannelControlIdentifier = "NumericTextControl";
        private const string DefaultOneDimensionalArrayChannelControlIdentifier = "NumericArrayInput";
        private const string DefaultOneDimensionalArrayChannelIndicatorIdentifier = "NumericArrayOutput";
        private const string DefaultTwoDimensionalArrayChannelControlIdentifier = "2DNumericArrayInput";
        private const string DefaultTwoDimensionalArrayChannelIndicatorIdentifier = "2DNumericArrayOutput";
        private const string DefaultChannelIndicatorIdentifier = "NumericTextIndicator";
        private const string DefaultRingControlIdentifier = "Ring";
        private const string DefaultRingIndicatorIdentifier = "RingIndicator";
        private const string DefaultAlarmIndicatorIdentifier = "AlarmLED";
        #endregion
        #region Member variables
        /// <summary>
        /// Backing field for SearchWord, compared against CommittedSearchWord to decide whether a
        /// search still has to be applied.
        /// </summary>
        private string _searchWord;
        #endregion

        #region Constructors
        /// <summary>
        /// Subscribes to the static select-channel event, so Dispose must unsubscribe or the event
        /// keeps this view model reachable.
        /// </summary>
        public SystemDefinitionPaletteControlViewModel(ICompositionHost host, SystemDefinitionPaletteControl systemDefinitionPaletteControl, ToolWindowEditSite editSite)
        {
            Host = host;
            EditSite = editSite;
            PaletteControl = systemDefinitionPaletteControl;
            ChannelCommands.SelectChannelCommandExecuted += OnSelectChannelCommandExecuted;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Palette whose selection feeds drops, whose filter is applied by Search, and whose events
        /// are cleaned up in Dispose.
        /// </summary>
        private SystemDefinitionPaletteControl PaletteControl { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the TreeView is dragging.
        /// </summary>
        public bool Dragging { get; set; }

        /// <summary>
        /// Gets or sets a value determining whether to show the toolbar.
        /// </summary>
        public bool ShowToolBar { get; set; } = VeriStandFeatureToggles.IsUpdatedSystemDefinitionToolBarEnabled;

        /// <summary>
        /// Gets or sets the host that gets pushed into the edit site
        /// </summary>
        public ICompositionHost Host { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Managed cleanup runs only when disposing is true, before the base class releases its own
        /// state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                PaletteControl.CleanUpEvents();
                ChannelCommands.SelectChannelCommandExecuted -= OnSelectChannelCommandExecuted;
            }
            base.Dispose(disposing);
        }

        #region Event Handlers

        /// <summary>
        /// Called when the ChannelCommands.SelectChannelCommand is executed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The arguments for the event.</param>
        private void OnSelectChannelCommandExecuted(object sender, SelectChannelCommandExecutedEventArgs args)
        {
            // Goes through the static Activate for the site carried in the event, so the palette
            // that selects the nodes is chosen by args.Site and not by PaletteControl.
            SystemDefinitionPaletteControl.Activate(args.Site).SelectNodes(args.ChannelsToSelect);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Gets or sets the palette identifier of the control chosen for the next drop; null or empty for the default control of each channel.
        /// </summary>
        public string SelectedControlType { get; set; }

        /// <summary>
        /// Starts a drop of the nodes selected in the palette, using <see cref="SelectedControlType"/> for each channel.
        /// </summary>
        public void StartDropOperationWithCurrentControls()
        {
            // A missing palette or an empty selection starts nothing.
            var selections = PaletteControl?.GetSelectedItems();
            if (selections != null && selections.Length > 0)
            {
                // Despite the callee's name, GetScriptForChannel still substitutes
                // SelectedControlType for each channel when it is set.
                StartDropOperationWithDefaultControls(selections);
            }
        }

        public void StartDropOperationWithDefaultControls(BaseNodeType[] selections)
        {
            // Nothing happens unless the active document editor is a screen editor and no
            // drag-drop is already in progress.
            var currentScreenEditControl = DocumentEditControl.GetActiveDocumentEditControl(Host) as ScreenEditControl;
            if (!NationalInstruments.Core.DragDrop.InDragDrop && currentScreenEditControl != null)
            {
                // A scratch source file gives the generated elements an owner and host while they
                // are built; they leave it only as merge script text.
                var sourceFile = SourceFile.CreateScratchSourceFile(Host);
                IEnumerable<Element> generatedControls;
                // Transaction recording is disabled so building and arranging these temporary
                // elements is not recorded in the scratch file's transactions.
                using (sourceFile.TransactionRecruiter.DisableTransactionRecording())
                {
                    // The dummy model's screen surface is the top-level owner, which is what lets
                    // GenerateControlsFromMergeScript add the combined waveform graph.
                    var dummyModel = DummyModel.Create(new ElementCreateInfo(Host));
                    sourceFile.AddDefinition(dummyModel);
                    var waveforms = new List<WaveformType>();
                    generatedControls = GenerateControlsFromMergeScript(selections, (LayoutControlModel)dummyModel.ScreenSurface, waveforms).ToList();
                }

                var designerEditControl = currentScreenEditControl?.Designer;

                if (generatedControls.Any())
                {
                    // Serializes all generated elements into one merge script in the editor's
                    // clipboard format; the boolean argument is true only when the palette is not
                    // dragging and exactly one control was generated.
                    DockedPaletteDragDropHelper.StartDragDrop(UIHelpers.RootVisual, MergeScriptBuilder.Create(generatedControls, Host).ToString(), currentScreenEditControl?.EditorInfo.ClipboardDataFormat, !Dragging && (generatedControls.HasExactly(1)), null, designerEditControl);
                }
            }
        }

        /// <summary>
        /// Handles nodes in order: waveforms are only collected, aliases, channels and parameters
        /// get one control each, alarms get an alarm control, and any other node with children
        /// becomes a vertically arranged cluster filled by a recursive call. Recursive calls share
        /// the waveforms list but own a cluster, so the combined graph is created only at
        /// screen-surface level. Nested return values are ignored because those elements are
        /// already children of the cluster.
        /// </summary>
        private IEnumerable<Element> GenerateControlsFromMergeScript(BaseNodeType[] channels, LayoutControlModel owner, List<WaveformType> waveforms)
        {
            var createdElements = new List<Element>();
            // Vertical position for the next element at this level; each nested cluster starts
            // again at 0 and is then laid out by ArrangeCluster.
            var top = 0.0f;
            foreach (var selectedItem in channels)
            {
                Element currentControl = null;
                var script = GetScriptForChannel(selectedItem);
                var waveform = selectedItem as WaveformType;
                if (waveform != null)
                {
                    // Waveforms are not pasted here; they are all bound to a single graph after
                    // the loop.
                    waveforms.Add(waveform);
                }
                else if (selectedItem is AliasType || selectedItem is ChannelType || selectedItem is ParameterType)
                {
                    // A null or empty script means no control could be chosen or found, for
                    // example for an unreadable channel or an array with the array feature toggle
                    // off, and the node is skipped.
                    if (!string.IsNullOrEmpty(script))
                    {
                        currentControl = AddScript(owner, script, selectedItem.NodePath, ref top);
                        // Binds the pasted control to the node's full path, which AddScript also
                        // used for the label text.
                        currentControl.GetChannelControlModel().Channel = selectedItem.NodePath;

                        // Only array viewer controls get their visible rows, columns and scroll
                        // bars sized from the node's array type.
                        var arrayModel = (currentControl as ChannelArrayViewerModel);
                        if (arrayModel != null)
                        {
                            // Only grab the first 2 dimensions.
                            FixUpArrayControlSize(arrayModel, selectedItem);
                        }
                        createdElements.Add(currentControl);
                    }
                }
                else if (IsAlarm(selectedItem))
                {
                    if (!string.IsNullOrEmpty(script))
                    {
                        // Alarm controls are bound through IAlarmControlModel.Alarm rather than a
                        // channel, using the node path.
                        currentControl = AddScript(owner, script, selectedItem.NodePath, ref top);
                        ((IAlarmControlModel)currentControl).Alarm = selectedItem.NodePath;
                        createdElements.Add(currentControl);
                    }
                }
                else
                {
                    // Any other node is treated as a section whose children are turned into
                    // controls inside a cluster.
                    var children = selectedItem.GetNodeChildren();
                    if (children.Any())
                    {
                        var clusterType = ClusterModel.Create(ElementCreateInfo.ForNew);
                        // The cluster is added to the owner before recursing so pasted children
                        // and their labels have an owner to join.
                        owner.AddChild(clusterType);
                        clusterType.AutoArrange = ClusterAutoArrange.Vertical;

                        GenerateControlsFromMergeScript(children, clusterType, waveforms);
                        // A cluster that received no controls is removed and skipped, so it gets
                        // no label and does not advance top.
                        if (!clusterType.Children.Any())
                        {
                            owner.RemoveChild(clusterType);
                            continue;
                        }

                        // Lays the cluster's children out vertically with the helper's standard
                        // margins and spacing.
                        ClusterArrangeHelper.ArrangeCluster(
                            clusterType,
                            ClusterAutoArrange.Vertical,
                            ClusterArrangeHelper.LeftMargin,
                            ClusterArrangeHelper.TopMargin,
                            ClusterArrangeHelper.RightMargin,
                            ClusterArrangeHelper.BottomMargin,
                            ClusterArrangeHelper.HorizontalSpacing,
                            ClusterArrangeHelper.VerticalSpacing,
                            ClusterArrangeHelper.HeightOffset,
                            ClusterArrangeHelper.WidthOffset,
                            child => false);

                        // The cluster is labeled with the node's name rather than its path and
                        // placed at the current offset.
                        AddLabelAndArrange(clusterType, selectedItem.Name, ref top);
                        createdElements.Add(clusterType);
                    }
                }
            }

            //Add channel to graph
            var graphScript = waveforms.Any() ? GetScriptForChannel(waveforms.First()) : null;
            // For a waveform, GetScriptForChannel always returns the chart's script, since
            // SelectedControlType is not applied to waveforms.
            if (!string.IsNullOrEmpty(graphScript) && owner is ScreenSurfaceModel)
            {
                // One waveform labels the graph with its name; two or more, for example, label it
                // "Chart".
                var graphRootChannel = waveforms.Count == 1 ? waveforms.Single().Name : "Chart";
                var graph = AddScript(owner, graphScript, graphRootChannel, ref top);
                // First throws if the pasted graph offers no IMultipleChannelBoundModel service.
                var model = graph.QueryService<IMultipleChannelBoundModel>().First();
                // Every collected waveform, including those found inside nested sections, is bound
                // to this one graph by node path.
                model.AddChannels(waveforms.Select(w => w.NodePath));
                createdElements.Add(graph);
            }
            return createdElements;
        }

        /// <summary>
        /// Limits how many cells an array control shows and turns on scroll bars when the array is
        /// larger. For a 5 by 2 array, rows become 3 with vertical visibility Visible, and columns
        /// become 2 with horizontal visibility Collapsed. For a one-dimensional array of 10, rows
        /// become 4 with vertical visibility Visible and Columns is left as it was.
        /// </summary>
        private void FixUpArrayControlSize(ChannelArrayViewerModel arrayModel, BaseNodeType selectedItem)
        {
            var rows = arrayModel.Rows;
            var columns = arrayModel.Columns;
            var vertiticalScrollBarVisibility = arrayModel.VerticalScrollBarVisibility;
            var horizontalScrollBarVisibility = arrayModel.HorizontalScrollBarVisibility;
            var arrayType = arrayModel.ArrayType;

            // Any rank other than 1 or 2 writes the model's current values back unchanged.
            var rank = arrayType.GetRankIfArray();
            if (rank == 2)
            {
                var rows2 = arrayType.GetRankSizes().ElementAt(0);
                var cols2 = arrayType.GetRankSizes().ElementAt(1);

                var haveHorizontalScrollbar = rows2 > 3;
                var haveVerticalScrollbar = cols2 > 3;

                // Each dimension is capped at 3 cells; a size of 3 or less is shown in full.
                rows = haveHorizontalScrollbar ? 3 : (int)rows2;
                columns = haveVerticalScrollbar ? 3 : (int)cols2;

                vertiticalScrollBarVisibility = haveHorizontalScrollbar ? SMScrollBarVisibility.Visible : SMScrollBarVisibility.Collapsed;
                horizontalScrollBarVisibility = haveVerticalScrollbar ? SMScrollBarVisibility.Visible : SMScrollBarVisibility.Collapsed;
            }
            else if (rank == 1)
            {
                var cols = arrayType.GetRankSizes().Single();
                var haveVerticalScrollbar = cols > 4;
                // The single dimension is capped at 4 rows; 4 or fewer elements show in full
                // without a scroll bar.
                rows = cols > 4 ? 4 : (int)cols;
                vertiticalScrollBarVisibility = haveVerticalScrollbar ? SMScrollBarVisibility.Visible : SMScrollBarVisibility.Collapsed;
            }

            arrayModel.Rows = rows;
            arrayModel.Columns = columns;
            arrayModel.VerticalScrollBarVisibility = vertiticalScrollBarVisibility;
            arrayModel.HorizontalScrollBarVisibility = horizontalScrollBarVisibility;
        }

        /// <summary>
        /// Pastes the script into the owner, keeps only the first pasted element, and then
        /// positions and labels it.
        /// </summary>
        private Element AddScript(LayoutControlModel owner, string script, string labelName, ref float top)
        {
            Element element = SourceModelHelpers.Paste(owner, script, owner.Host).First();
            AddLabelAndArrange(element, labelName, ref top);
            return element;
        }

        /// <summary>
        /// Places the element at top and advances top by its height plus a 25 unit gap; an element
        /// of height 40 placed at 0 moves the next one to 65.
        /// </summary>
        private void AddLabelAndArrange(Element currentControl, string labelName, ref float top)
        {
            currentControl.Top = top;
            top += currentControl.Height + 25;

            // Elements that are not UIModel or should not be labeled get no label.
            LabelModel label = AddLabel(currentControl as UIModel, labelName);
            if (label != null)
            {
                // The label joins the element's owner, so the element must already have been added
                // to an owner.
                currentControl.Owner.AddChild(label);
            }
        }

        /// <summary>
        /// Gets the element associated with the channel, or null if none found.
        /// </summary>
        /// <param name="baseNodeType">The channel being queried.</param>
        private string GetScriptForChannel(BaseNodeType baseNodeType)
        {
            // Returns the merge script of the control chosen for the node, not an element; a null
            // node gives an empty string, and a node with no matching control, no active palette
            // or no palette entry gives null.
            if (baseNodeType == null)
            {
                return string.Empty;
            }
            var retValue = string.Empty;
            AliasType aliasType;

            if ((aliasType = baseNodeType as AliasType) != null)
            {
                // Aliases take the control of the node they reference, chosen by that node's own
                // type; a null reference ends in an empty string.
                return GetScriptForChannel(aliasType.ResolveAliasReference);
            }

            if (baseNodeType is WaveformType)
            {
                retValue = DefaultWaveformControlIdentifier;
            }
            else
            {
                ParameterType parameterType;
                if ((parameterType = baseNodeType as ParameterType) != null)
                {
                    // A 1 by 1 parameter gets the numeric control; larger parameters get an array
                    // control only when the array feature toggle is on, and they always count as
                    // writable.
                    if (parameterType.RowDim == 1 && parameterType.ColDim == 1)
                    {
                        retValue = DefaultChannelControlIdentifier;
                    }
                    else if (VeriStandFeatureToggles.IsArraysOnScreensEnabled)
                    {
                        retValue = GetDefaultArrayControlIdentifier(parameterType.RowDim, parameterType.ColDim, true);
                    }
                }
                else if (baseNodeType is ChannelType channelType && channelType.IsReadable)
                {
                    // Only readable channels reach this branch; whether the operator may configure
                    // the channel chooses control over indicator.
                    bool writable = VeriStandInterop.IsOperatorConfigurable(baseNodeType);
                    if (channelType.RowDim == 1 && channelType.ColDim == 1)
                    {
                        retValue = DefaultChannelIndicatorIdentifier;
                        if (writable)
                        {
                            retValue = DefaultChannelControlIdentifier;
                        }

                        // A channel with a value table overrides the numeric choice with a ring, a
                        // writable one with the ring control, and a read-only one with the ring
                        // indicator.
                        if (VeriStandInterop.GetValueTable(channelType, out var displayStrings, out var values))
                        {
                            retValue = DefaultRingIndicatorIdentifier;
                            if (writable)
                            {
                                retValue = DefaultRingControlIdentifier;
                            }
                        }
                    }
                    else if (VeriStandFeatureToggles.IsArraysOnScreensEnabled)
                    {
                        retValue = GetDefaultArrayControlIdentifier(channelType.RowDim, channelType.ColDim, writable);
                    }
                }
                else if (IsAlarm(baseNodeType))
                {
                    retValue = DefaultAlarmIndicatorIdentifier;
                }
            }

            if (!string.IsNullOrEmpty(retValue))
            {
                // A non-empty SelectedControlType replaces the chosen identifier, except for
                // waveforms and alarms. It applies only when some default was found, so a node
                // with no default still gets no control. With SelectedControlType "Ring", a scalar
                // channel gets the ring control even without a value table.
                retValue = !string.IsNullOrEmpty(SelectedControlType) && retValue != DefaultWaveformControlIdentifier && retValue != DefaultAlarmIndicatorIdentifier ? SelectedControlType : retValue;
                var palette = DocumentEditControl.GetActiveDocumentEditControl(Host)?.GetPalette();
                if (palette == null)
                {
                    return null;
                }
                // The palette element's Target supplies the merge script text, and an identifier
                // missing from the palette yields null.
                return palette.GetPaletteElement(retValue)?.Target;
            }
            return null;
        }

        /// <summary>
        /// Gets the default array control identifier.
        /// </summary>
        /// <param name="rowCount">The number of rows.</param>
        /// <param name="columnCount">The number of columns.</param>
        /// <param name="writable">if set to <c>true</c> the channels is a control, otherwise its an indicator.</param>
        private string GetDefaultArrayControlIdentifier(int rowCount, int columnCount, bool writable)
        {
            // Only arrays larger than 1 in both dimensions are two-dimensional; 1 by 5 and 5 by 1
            // both get one-dimensional controls, while 3 by 4 gets a two-dimensional one.
            var isTwoDimensional = rowCount > 1 && columnCount > 1;
            if (writable)
            {
                return isTwoDimensional
                    ? DefaultTwoDimensionalArrayChannelControlIdentifier
                    : DefaultOneDimensionalArrayChannelControlIdentifier;
            }

            return isTwoDimensional
                ? DefaultTwoDimensionalArrayChannelIndicatorIdentifier
                : DefaultOneDimensionalArrayChannelIndicatorIdentifier;
        }

        private static bool IsAlarm(BaseNodeType baseNodeType)
        {
            // Alarms are recognized by an ordinal, case-sensitive comparison of the node's
            // TypeGUID with this fixed string.
            return baseNodeType.TypeGUID == "03D3B791-1485-13A6-56D2B019287A4256";
        }

        private LabelModel AddLabel(UIModel addedModel, string channel)
        {
            // Returns null for labels themselves, for models that should not get a label, and for
            // models that are not panel controls. An existing label is reused; otherwise a new one
            // is created, tied to the model, and placed at its default offsets. Its text is always
            // derived from the channel path.
            var panelControlModel = addedModel.ToPanelControl();

            if (addedModel is LabelModel || !PanelLabel.GetShouldGetLabel(addedModel) || panelControlModel == null)
            {
                return null;
            }

            var label = panelControlModel.Label as LabelModel;
            if (label == null)
            {
                label = new LabelModelFactory().CreateLabel(addedModel);
                label.SetPropertyExpression(LabelModel.LabelOwnerSymbol, new ModelExpression(addedModel));
                // Label position is the owner's current position plus the label's offsets, so the
                // owner must already be placed.
                label.Left = addedModel.Left + label.OffsetX;
                label.Top = addedModel.Top + label.OffsetY;
                panelControlModel.Label = label;
            }
            label.Text = ChannelUtilities.ConvertChannelToLabel(channel);
            return label;
        }

        #endregion
        #endregion

        #region Properties

        #region SearchWord

        /// <summary>
        /// Gets or sets the search term.
        /// </summary>
        public string SearchWord
        {
            get => _searchWord;
            set
            {
                // Property change is raised only on a real change, so setting the same word twice
                // notifies once.
                if (_searchWord != value)
                {
                    _searchWord = value;
                    NotifyPropertyChanged("SearchWord");
                }
            }
        }

        /// <summary>
        /// Gets the committed search word.  This is the search word that we committed when someone pressed the ENTER key or our find command.
        /// </summary>
        public string CommittedSearchWord { get; private set; }
        #endregion
        #endregion
        #region Commands

        #region SearchCommand

        /// <summary>
        /// A static property that provides access to SearchCommand.
        /// </summary>
        public static ICommandEx SearchCommand { get; } = new ShellRelayCommand(OnSearch, CanSearch)
        {
            UniqueId = $"{nameof(SystemDefinitionPaletteControlViewModel)}.Search"
        };

        /// <summary>
        /// Determines whether the search command can be executed.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="host">The containing host.</param>
        /// <param name="site">The focused edit site.</param>
        /// <returns><c>true</c> if the command can be executed; otherwise, <c>false</c>.</returns>
        private static bool CanSearch(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Finds the view model through the DataContext of the visual that raised the command;
            // with no such view model the command is disabled.
            SystemDefinitionPaletteControlViewModel viewModel = (parameter.AssociatedVisual as FrameworkElement)?.DataContext as SystemDefinitionPaletteControlViewModel;
            if (viewModel == null)
            {
                return false;
            }

            // Enabled only while the typed word differs from the last committed one.
            return viewModel.SearchWord != viewModel.CommittedSearchWord;
        }

        /// <summary>
        /// Called when the SearchCommand is executed.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        /// <param name="host">The containing host.</param>
        /// <param name="site">The focused edit site.</param>
        private static void OnSearch(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // Does nothing when the command's visual does not carry this view model.
            SystemDefinitionPaletteControlViewModel viewModel = (parameter.AssociatedVisual as FrameworkElement)?.DataContext as SystemDefinitionPaletteControlViewModel;
            if (viewModel == null)
            {
                return;
            }

            Search(viewModel);
        }

        internal static void Search(SystemDefinitionPaletteControlViewModel viewModel)
        {
            // Committing the same word again does nothing, so the filter is not reapplied
            // needlessly.
            if (viewModel.CommittedSearchWord != viewModel.SearchWord)
            {
                viewModel.CommittedSearchWord = viewModel.SearchWord;
                // The filter runs asynchronously and is not awaited, so Search returns before
                // filtering finishes.
                viewModel.PaletteControl.ApplyFilterAsync().IgnoreAwait();
            }
        }

        /// <summary>
        /// Clears the search word.
        /// </summary>
        internal void ClearSearch()
        {
            // Because CommittedSearchWord starts null, clearing before any search still commits
            // the empty string and applies the filter once.
            SearchWord = string.Empty;
            Search(this);
        }

        /// <summary>
        /// Provides a proxy for the TextBox KeyDown event to do the search.
        /// </summary>
        /// <param name="sender">The TextBox sending the key down.</param>
        /// <param name="e">The parameters of the keydown.</param>
        internal void SearchBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the typed word and Escape clears it; each is marked handled so the
            // key goes no further.
            if (e.Key == Key.Return)
            {
                Search(this);
                e.Handled = true;
            }
            if (e.Key == Key.Escape)
            {
                ClearSearch();
                e.Handled = true;
            }
        }

        #endregion
        #endregion       

        /// <summary>
        /// Find a command source in this ViewModel
        /// </summary>
        /// <param name="command">The command being searched.</param>
        /// <param name="editSite">Current document edit site.</param>
        /// <param name="show">A value indicating whether or not to select/show the command source.</param>
        /// <returns>A command source represented by the command; <c>null</c> if the command was not found.</returns>
        public ICommandSourceEx FindCommandSource(ICommandEx command, DocumentEditSite editSite, bool show)
        {
            // Handles only commands that belong to the toolbar context; any other command returns
            // null.
            if (ToolBarContext.Commands.Any(item => CommandHelpers.AreEqual(command, item)))
            {
                // The palette is shown or located according to show, and the template is applied
                // so its ToolBar part exists before the lookup.
                SystemDefinitionPaletteControl paletteControl = SystemDefinitionPaletteControl.ShowPaletteControl(editSite, show);
                paletteControl?.ApplyTemplate();
                return paletteControl?.ToolBar.ViewModel.FindCommandSource(command, show);
            }

            return null;
        }
    }

    /// <summary>
    /// The toolwindow registration for the system definition palette
    /// </summary>
    [Export(typeof(IToolWindowType))]

    [ExportMetadata("UniqueID", "{cfcf2aa4-2323-441d-a606-dc50cc29452e}")]
    [Name(typeof(SystemDefinitionDocument))]
    [ExportMetadata("SmallImagePath", "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/SystemDefinition_16.png")]
    [ExportMetadata("LargeImagePath", "")]
    [ExportMetadata("DefaultCreationTime", ToolWindowCreationTime.OnStartup)]
    [ExportMetadata("DefaultCreationMode", ToolWindowCreationMode.User)]
    [ExportMetadata("DefaultLocation", ToolWindowLocation.LeftBottom)]
    [ExportMetadata("AssociatedDocumentType", "")]
    [ExportMetadata("Weight", .4)]
    [ExportMetadata("ForceOpenPinned", false)]
    [ExportMetadata("VisibleInApplicationMenu", VisibilityOption.OnlyWhenAssociatedDocumentIsOpened)]
    public class SystemDefinitionPaletteType : ToolWindowType
    {
        public override IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite)
        {
            // A palette control that already has a view model is reused as is; otherwise a new
            // view model is created, attached, and bound to the control, so each palette control
            // pairs with one view model.
            var paletteControl = Host.CreateInstance<SystemDefinitionPaletteControl>();
            if (paletteControl.ViewModel == null)
            {
                var vm = new SystemDefinitionPaletteControlViewModel(Host, paletteControl, editSite);
                paletteControl.ViewModel = vm;
                vm.BindToView(paletteControl);
            }
            return paletteControl.ViewModel;
        }
    }

    /// <summary>
    /// Builds a tree item and, eagerly in its constructor, its whole subtree from the node's child
    /// enumerator. A null node gives an item with no children, an empty DisplayName and a null
    /// Icon.
    /// </summary>
    public class SystemDefinitionTreeItem : ShellTreeViewItem
    {
        private PlatformImage _icon;

        public SystemDefinitionTreeItem(BaseNodeType baseNode)
        {
            BaseNode = baseNode;

            // The header control uses this item as its DataContext so its template can bind to
            // DisplayName and Icon.
            Header = new SystemDefinitionTreeNodeHeaderControl() { DataContext = this };
            var childEnumerator = baseNode?.ChildOnlyEnumerator ?? Enumerable.Empty<BaseNodeType>().GetEnumerator();
            while (childEnumerator.MoveNext())
            {
                Items.Add(new SystemDefinitionTreeItem(childEnumerator.Current));
            }
        }

        /// <summary>
        /// Pre-order walk that runs action on each item matching condition, then stops if
        /// endCondition holds for that item, so a stopping item still gets the action. True
        /// propagates up and ends the whole walk; a null endCondition walks every item and returns
        /// false.
        /// </summary>
        public bool Traverse(Func<SystemDefinitionTreeItem, bool> condition, Action<SystemDefinitionTreeItem> action, Func<SystemDefinitionTreeItem, bool> endCondition)
        {
            if (condition(this))
            {
                action(this);
            }

            if (endCondition != null && endCondition(this))
            {
                return true;
            }

            foreach (SystemDefinitionTreeItem child in Items)
            {
                if (child.Traverse(condition, action, endCondition))
                {
                    return true;
                }
            }

            return false;
        }

        public BaseNodeType BaseNode { get; private set; }

        public string DisplayName => BaseNode?.Name ?? string.Empty;

        public PlatformImage Icon
        {
            get
            {
                // The icon is created on first access and cached; without a node it stays null.
                if (_icon == null && BaseNode != null)
                {
                    _icon = new PlatformImage(NodeImageProvider.GetImageForNode(BaseNode));
                }
                return _icon;
            }
        }
    }

    internal class SystemDefinitionTreeNodeHeaderControl : System.Windows.Controls.Control
    {
        public SystemDefinitionTreeNodeHeaderControl()
        {
            // Setting DefaultStyleKey to this type makes WPF apply the default style keyed by this
            // class rather than Control's.
            DefaultStyleKey = typeof(SystemDefinitionTreeNodeHeaderControl);
        }
    }
}
