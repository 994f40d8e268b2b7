/*
 * Hosts a system definition browser inside a templated WPF control and turns the user's picks in
 * it into lists of node paths. The constructor reads the mapping options to decide the root, the
 * filters, and whether selection is single or by checkbox. The browser is built once the control
 * loads. It is rebuilt whenever RequiredCapabilities changes or the shared helper reports a change
 * to IsSystemDefinitionValid. Each rebuild drops the previous browser, applies filters, restores
 * the selection from paths returned by the selected-nodes delegate, and then subscribes to the
 * matching selection event; the rebuild paths call CleanupEvents first so the old browser's
 * handler is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls.Mapping;
using NationalInstruments.Hmi.Core.SystemReflection;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;

namespace NationalInstruments.VeriStand.Design
{
  public class SystemDefinitionMappingControl : Control, IMappingControl
  {
    /// <summary>
    /// Template part that hosts the browser; UpdateBrowser does nothing until OnApplyTemplate has
    /// set it.
    /// </summary>
    private Grid _uiSdfBrowserGrid;
    /// <summary>
    /// Template part shown in place of the browser when Root is null.
    /// </summary>
    private Border _uiNoSdfText;
    private SystemDefinitionNotFoundControl _noSdfControl;
    /// <summary>
    /// Fixed root taken from the options; when null, Root falls back to the active system
    /// definition and the constructor listens for the helper's property changes instead.
    /// </summary>
    private BaseNode _root;
    /// <summary>
    /// Delegate that supplies the current selection; SelectedNodes calls it on every read, so the
    /// list is not cached here.
    /// </summary>
    private readonly GetSelectedNodesHandler _selectedNodesHandler;
    private IReadOnlyList<ICapability> _requiredCapabilities;

    public bool ShowParameters { get; set; } = true;

    public bool ShowAliases { get; set; } = true;

    /// <summary>Initializes a new instance of the <see cref="SystemDefinitionMappingControl" /> class.</summary>
    public SystemDefinitionMappingControl(
      ICompositionHost host,
      GetSelectedNodesHandler selectedNodesHandler,
      IMappingControlOptions options)
    {
      // Makes the style lookup find the template that provides the PART_ elements read in
      // OnApplyTemplate.
      DefaultStyleKey = typeof(SystemDefinitionMappingControl);
      Host = host;
      _selectedNodesHandler = selectedNodesHandler;
      AllowMultipleSelection = options.AllowMultipleSelections;
      RequiredCapabilities = options.RequiredCapabilities;
      IconPath = options.IconPath;
      // Only this options type carries parameter and alias hiding, a fixed root, a root filter and
      // a custom configurator; with other options these keep their defaults: parameters and
      // aliases shown, no root filter, no configurator.
      SystemDefinitionMappingControlOptions definitionMappingControlOptions = options as SystemDefinitionMappingControlOptions;
      if (definitionMappingControlOptions != null)
      {
        ShowParameters = !definitionMappingControlOptions.HideParameters;
        ShowAliases = !definitionMappingControlOptions.HideAliases;
        if (definitionMappingControlOptions.Root != null)
        {
          _root = definitionMappingControlOptions.Root;
        }
        else
        {
          // Weak subscription, so the shared helper does not keep this control alive; it is only
          // needed when the root follows the active system definition.
          WeakEventManager<VeriStandHelper, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(VeriStandHelper, "PropertyChanged", VeriStandHelperPropertyChanged);
        }

        RootFilter = definitionMappingControlOptions.RootFilter;
        CustomConfigurator = definitionMappingControlOptions.CustomConfigurator;
      }

      // Lets the owner change required capabilities after construction; the handler ignores every
      // other option name.
      WeakEventManager<IMappingControlOptions, MappingControlOptionChangedEventArgs>.AddHandler(options, "MappingControlOptionChanged", MappingControlOptionChanged);
      // Waveform streams are offered only when the supported types include the double analog
      // waveform type.
      ShowStreams = options.SupportedTypes.Contains<NIType>(NITypes.DoubleAnalogWaveform);
      // Alarms are allowed only as the sole supported type, and only with single selection.
      Log.Assert(3909956240U, !options.SupportedTypes.Contains<NIType>(CustomTypes.Alarm) || options.SupportedTypes.Contains<NIType>(CustomTypes.Alarm) && !options.AllowMultipleSelections && options.SupportedTypes.Count == 1, "Showing alarms is only supported for single selection and not showing tags or waveforms.");
      ShowAlarmsOnly = options.SupportedTypes.Contains<NIType>(CustomTypes.Alarm);
      // Requires a non-empty type list in which every type is an array; without the Any check, All
      // would return true for an empty list and turn on arrays-only.
      ShowArraysOnly = options.SupportedTypes.Any<NIType>() && options.SupportedTypes.All<NIType>((Func<NIType, bool>) (t => t.IsArray()));
      // Building waits for Loaded because UpdateBrowser needs the grid part that the template
      // supplies.
      Loaded += (sender, e) => UpdateBrowser();
    }

    private void MappingControlOptionChanged(object sender, MappingControlOptionChangedEventArgs e)
    {
      if (e.MappingControlOption != "RequiredCapabilities")
        return;
      RequiredCapabilities = (IReadOnlyList<ICapability>) e.Value;
    }

    private bool ShowAlarmsOnly { get; set; }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // GetTemplateChild returns null for a missing part, and a part of another type fails the
      // cast.
      _uiSdfBrowserGrid = (Grid) GetTemplateChild("PART_UiSdfBrowserGrid");
      _uiNoSdfText = (Border) GetTemplateChild("PART_UiNoSdfText");
      // The template must supply this part, since its Host is set right away.
      _noSdfControl = (SystemDefinitionNotFoundControl) GetTemplateChild("PART_SystemDefinitionNotFoundControl");
      _noSdfControl.Host = Host;
    }

    /// <summary>
    /// Resolved from the host on each access rather than stored.
    /// </summary>
    private VeriStandHelper VeriStandHelper => Host.GetSharedExportedValue<VeriStandHelper>();

    /// <summary>Gets the root node used to build the browser.</summary>
    public BaseNode Root
    {
      get
      {
        // A fixed root wins; otherwise the active system definition's root is used. When none is
        // active the result is null, and UpdateBrowser then shows the not-found text.
        BaseNode root = _root;
        if ((object) root == null)
        {
          SystemDefinition systemDefinition = VeriStandHelper.ActiveSystemDefinition;
          if (systemDefinition == null)
          {
            return (BaseNode) null;
          }
          root = systemDefinition.Root;
        }
        return root;
      }
    }

    /// <summary>Gets the Visual that is visible for this control.</summary>
    public UIElement Visual => this;

    /// <summary>Gets the composition host.</summary>
    public ICompositionHost Host { get; }

    /// <summary>Gets the icon path.</summary>
    public string IconPath { get; private set; }

    /// <summary>Represents an SDF System Browser.</summary>
    public StorageChannelAndAliasBrowser UiSdfBrowser { get; set; }

    public bool ShowTags { get; set; }

    public bool ShowStreams { get; set; }

    /// <summary>Gets or sets whether only array channels should be displayed in the browser.</summary>
    public bool ShowArraysOnly { get; set; }

    public BaseNode RootFilter { get; set; }

    public IReadOnlyList<ICapability> RequiredCapabilities
    {
      get => _requiredCapabilities;
      set
      {
        // Reference comparison, so assigning the same list instance again does nothing.
        if (_requiredCapabilities == value)
          return;
        _requiredCapabilities = value;
        // Before load the value is only stored; the Loaded handler builds the browser with it.
        if (!IsLoaded)
          return;
        CleanupEvents();
        UpdateBrowser();
      }
    }

    public bool AllowMultipleSelection { get; set; }

    public Action<StorageChannelAndAliasBrowser> CustomConfigurator { get; set; }

    /// <summary>Fires when SelectedNodes have been changed by the user.</summary>
    public event EventHandler<SelectedNodesEventArgs> SelectedNodesChanged;

    /// <summary>Raises the SelectedNodesChanged event.</summary>
    protected virtual void OnSelectedNodesChanged(IList<string> selectedNodes)
    {
      // Raises the event only when the new paths differ from the current ones as a multiset:
      // lengths first, then each path's occurrence count in both lists. Example: new [a,a,b]
      // against current [a,b,b] has equal length 3, but a appears 2 versus 1 times, so it fires;
      // [b,a] against [a,b] does not.
      if (selectedNodes.Count != SelectedNodes.Count || selectedNodes.Any<string>((Func<string, bool>) (selectedNode => selectedNodes.Count<string>((Func<string, bool>) (ch => ch == selectedNode)) != ((IEnumerable<string>)SelectedNodes).Count<string>((Func<string, bool>) (ch => ch == selectedNode)))))
      {
        EventHandler<SelectedNodesEventArgs> selectedNodesChanged = SelectedNodesChanged;
        if (selectedNodesChanged == null)
          return;
        selectedNodesChanged(this, new SelectedNodesEventArgs(selectedNodes));
      }
    }

    /// <summary>Gets the selected nodes.</summary>
    public IList<string> SelectedNodes => _selectedNodesHandler();

    /// <summary>
    /// Unhooks whichever selection event UpdateBrowser subscribed to, chosen by the same
    /// AllowMultipleSelection flag, so the discarded browser no longer calls SdfSelectionChanged.
    /// </summary>
    public void CleanupEvents()
    {
      if (UiSdfBrowser == null)
        return;
      if (AllowMultipleSelection)
        UiSdfBrowser.OnCheckBoxSelectionsChange -= SdfSelectionChanged;
      else
        UiSdfBrowser.OnItemsSelectionChange -= SdfSelectionChanged;
    }

    /// <summary>Updates the browser.</summary>
    private void UpdateBrowser()
    {
      // Calls made before the template is applied are ignored.
      if (_uiSdfBrowserGrid != null)
      {
        ((Grid) UiSdfBrowser?.Parent)?.Children.Remove((UIElement) UiSdfBrowser);
        // A new browser is created on every update, after the old one has been detached from its
        // grid.
        UiSdfBrowser = new StorageChannelAndAliasBrowser()
        {
          HideDisabledTargets = true
        };
        // Order matters here. StartNode is set during configuration and then read by
        // InitializeSelection. The selection event is subscribed last, so any event raised while
        // restoring the selection is not handled here.
        if (Root != (BaseNode) null)
        {
          ConfigureBrowserFiltersAndViews();
          InitializeSelection(UiSdfBrowser.StartNode);
          ShowBrowser();
          if (AllowMultipleSelection)
            UiSdfBrowser.OnCheckBoxSelectionsChange += SdfSelectionChanged;
          else
            UiSdfBrowser.OnItemsSelectionChange += SdfSelectionChanged;
        }
        else
        {
          // With no root, the browser is emptied and hidden, and the not-found text is shown.
          UiSdfBrowser.StartNode = (BaseNodeType) null;
          _uiNoSdfText.Visibility = Visibility.Visible;
          UiSdfBrowser.Visibility = Visibility.Collapsed;
        }
      }
    }

    /// <summary>
    /// flag1 and flag2 start from ShowParameters and ShowAliases and end up as the parameter and
    /// alias views. Branches are checked in order: alarms, arrays, Control, then Indicator or
    /// Graph. If none matches and there is no custom configurator, an error is logged and no
    /// built-in filter is set.
    /// </summary>
    private void ConfigureBrowserFiltersAndViews()
    {
      bool flag1 = ShowParameters;
      bool flag2 = ShowAliases;
      if (ShowAlarmsOnly)
      {
        // Alarms-only shows only alarm nodes and hides the parameter and alias views.
        UiSdfBrowser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.System, GetRelativeFilter(VeriStandHelper.AlarmsFilter), ISystemDefinitionBrowserFilterType.System, VeriStandHelper.AliasAlarmsFilter);
        flag1 = false;
        flag2 = false;
      }
      else if (ShowArraysOnly)
        SystemDefinitionMappingControl.ConfigureArraysOnlyBrowser(UiSdfBrowser, RequiredCapabilities);
      else if (RequiredCapabilities.Contains<ICapability>(HmiCapabilities.Control))
        UiSdfBrowser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.System, GetRelativeFilter(VeriStandHelper.ScalarWritableChannelOrParameterFilter), ISystemDefinitionBrowserFilterType.System, VeriStandHelper.AliasScalarWritableChannelOrParameterFilter, ISystemDefinitionBrowserFilterType.System, VeriStandHelper.ScalarParameterFilter);
      else if (RequiredCapabilities.Contains<ICapability>(HmiCapabilities.Indicator) || RequiredCapabilities.Contains<ICapability>(HmiCapabilities.Graph))
      {
        // With streams, the parameter view is turned off; the single-selection branch still passes
        // the scalar parameter filter.
        if (ShowStreams)
        {
          flag1 = false;
          if (AllowMultipleSelection)
          {
            // Checkboxes are turned on only for multi-selection with streams.
            UiSdfBrowser.ShowCheckBox = true;
            UiSdfBrowser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.System, GetRelativeFilter(VeriStandHelper.ScalarChannelsAndWaveformsFilter), ISystemDefinitionBrowserFilterType.System, VeriStandHelper.AliasChannelsAndWaveformsFilter);
          }
          else
            UiSdfBrowser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.System, GetRelativeFilter(VeriStandHelper.ScalarChannelsAndWaveformsFilter), ISystemDefinitionBrowserFilterType.System, VeriStandHelper.AliasChannelsAndWaveformsFilter, ISystemDefinitionBrowserFilterType.System, VeriStandHelper.ScalarParameterFilter);
        }
        else
          UiSdfBrowser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.System, GetRelativeFilter(VeriStandHelper.ScalarReadableOrWritableChannelFilter), ISystemDefinitionBrowserFilterType.System, VeriStandHelper.AliasScalarReadableOrWritableChannelFilter, ISystemDefinitionBrowserFilterType.System, VeriStandHelper.ScalarParameterFilter);
      }
      else if (CustomConfigurator == null)
        Log.ReportError(4251025151U, (Exception) null, "SystemDefinitionMappingControl does not have a browser which exclusively shows read-only channels");
      // Runs after the built-in filters, so it can replace them. It runs before the views and
      // StartNode are assigned, so later lines overwrite those settings.
      if (CustomConfigurator != null)
        CustomConfigurator(UiSdfBrowser);
      UiSdfBrowser.ParametersView = flag1;
      UiSdfBrowser.AliasView = flag2;
      // InitializeSelection reads this value as its default selection.
      UiSdfBrowser.StartNode = Root.BaseNodeType;
    }

    /// <summary>
    /// These filters are not wrapped by GetRelativeFilter, so RootFilter does not narrow the
    /// arrays-only browser. Control capability picks writable arrays; anything else picks readable
    /// or writable arrays.
    /// </summary>
    private static void ConfigureArraysOnlyBrowser(
      StorageChannelAndAliasBrowser browser,
      IReadOnlyList<ICapability> capabilities)
    {
      if (capabilities.Contains<ICapability>(HmiCapabilities.Control))
        browser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.System, VeriStandHelper.ArrayWritableChannelOrParameterFilter, ISystemDefinitionBrowserFilterType.System, VeriStandHelper.AliasArrayWritableChannelOrParameterFilter, ISystemDefinitionBrowserFilterType.System, VeriStandHelper.ArrayParameterFilter);
      else
        browser.SetSystemDefinitionDisplayFilter(ISystemDefinitionBrowserFilterType.System, VeriStandHelper.ArrayReadableOrWritableChannelFilter, ISystemDefinitionBrowserFilterType.System, VeriStandHelper.AliasArrayReadableOrWritableChannelFilter, ISystemDefinitionBrowserFilterType.System, VeriStandHelper.ArrayParameterFilter);
    }

    /// <summary>
    /// Combines the given filter with one relative to RootFilter's node type; with no RootFilter
    /// the filter is returned unchanged.
    /// </summary>
    private ITraverseNodeFilter GetRelativeFilter(ITraverseNodeFilter filter)
    {
      if (RootFilter == (BaseNode) null)
        return filter;
      TravNdCompoundFilter ndCompoundFilter = new TravNdCompoundFilter(new ITraverseNodeFilter[2]
      {
        filter,
        new TravNdRelativeToFilter(RootFilter.BaseNodeType)
      }, default(TravNdCompoundFilter.CompoundEvaluation));
      return (ITraverseNodeFilter) ndCompoundFilter;
    }

    /// <summary>Initializes the selection.</summary>
    /// <param name="startNode">The start node.</param>
    private void InitializeSelection(BaseNodeType startNode)
    {
      // Only the first path decides the initial node. If it is null or empty, nothing is restored
      // and the browser's StartNode is selected.
      if (!string.IsNullOrEmpty(SelectedNodes.FirstOrDefault<string>()))
      {
        BaseNode node;
        // A path not found under Root leaves the start node in place.
        if (Root.FindNodeByPath(SelectedNodes[0], out node))
          startNode = node.BaseNodeType;
        // In multi-selection, every path found under Root is checked and unknown paths are
        // skipped. Example: ["A/x","missing"] checks one node.
        if (AllowMultipleSelection)
        {
          List<BaseNodeType> baseNodeTypeList = new List<BaseNodeType>();
          foreach (string selectedNode in SelectedNodes)
          {
            if (Root.FindNodeByPath(selectedNode, out node))
              baseNodeTypeList.Add(node.BaseNodeType);
          }
          if (baseNodeTypeList.Count > 0)
            UiSdfBrowser.SetCheckBoxSelections(baseNodeTypeList.ToArray());
        }
      }
      UiSdfBrowser.SetCurrentSelection(startNode);
    }

    /// <summary>
    /// Detaches the browser from any previous grid before adding it, then places it in row 0,
    /// column 0.
    /// </summary>
    private void ShowBrowser()
    {
      ((Grid) UiSdfBrowser.Parent)?.Children.Remove((UIElement) UiSdfBrowser);
      _uiSdfBrowserGrid.Children.Add((UIElement) UiSdfBrowser);
      Grid.SetRow((UIElement) UiSdfBrowser, 0);
      Grid.SetColumn((UIElement) UiSdfBrowser, 0);
      _uiNoSdfText.Visibility = Visibility.Collapsed;
      UiSdfBrowser.Visibility = Visibility.Visible;
      // Focuses the search box once the browser has loaded.
      UiSdfBrowser.Loaded += (sender, e) => UiSdfBrowser.FocusSearchBox();
    }

    /// <summary>Handles selection changes in the SDF Browser.</summary>
    /// <param name="selectedItems">The selected items.</param>
    protected internal virtual void SdfSelectionChanged(BaseNodeType[] selectedItems)
    {
      BaseNodeType node = selectedItems != null ? selectedItems.FirstOrDefault<BaseNodeType>() : (BaseNodeType) null;
      // In single selection, a null first item or one failing the browser's filter is dropped with
      // no event. Multi-selection passes every change through.
      if (ShouldApplyFilter && (node == (BaseNodeType) null || !UiSdfBrowser.IsNodeMeetFilterSelection(node)))
        return;
      List<string> selectedNodes = new List<string>();
      // Paths are taken from each selected item's NodePath, in the order the browser gave them.
      selectedNodes.AddRange(EnumerableHelper.ToSafeEnumerable<BaseNodeType>((IEnumerable<BaseNodeType>) selectedItems).Select<BaseNodeType, string>((Func<BaseNodeType, string>) (n => n.NodePath)));
      OnSelectedNodesChanged((IList<string>) selectedNodes);
    }

    /// <summary>Gets a value indicating whether or not filter list is applied.</summary>
    /// <value>Returns whether or not filter list should be applied. If it is multi-selection then returns false.</value>
    private bool ShouldApplyFilter => !AllowMultipleSelection;

    private void VeriStandHelperPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      string propertyName = e.PropertyName;
      // Only a change to IsSystemDefinitionValid triggers a rebuild.
      if (!(propertyName == "IsSystemDefinitionValid"))
        return;
      // The rebuild is queued as a UI activity, so IsLoaded is checked when it runs rather than
      // when the change was reported.
      AsyncHelpers.IgnoreAwait(Host.GetSharedExportedValue<ScheduledActivityManager>().RunUIActivityAsync(AsyncTaskPriorityToken.WorkerNormal, "Update system definition browser", (Func<bool>) (() => true), (Action) (() =>
      {
        if (!IsLoaded)
          return;
        CleanupEvents();
        UpdateBrowser();
      })));
    }

    /// <summary>
    /// Tests can turn off automation peers for this control through the global testing flag.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer() => GlobalTestingState.DisableAutomationPeers ? (AutomationPeer) new DisabledAutomationPeer((FrameworkElement) this) : base.OnCreateAutomationPeer();
  }
}
