using NationalInstruments.Core;
using NationalInstruments.FeatureToggles;

// Please try to use values that are liklely unique, to avoid colliding with in use registry or config file keys
namespace NationalInstruments.Restricted.FeatureToggles
{
    /// <summary>
    /// VeriStand FeatureToggles
    /// </summary>
    [ExportFeatureToggles]
    [ExposeFeatureToggle("VeriStand", "Open nivssdf defaults to NextGen editor", VeriStandFeatureToggles.NextGenSystemDefinition, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "NextGen nivssdf tree view", VeriStandFeatureToggles.NextGenStyledSystemDefinitionTree, CodeReadiness.PreAlphaFunctioning)]
    [ExposeFeatureToggle("VeriStand", "Remove IProject Usage", VeriStandFeatureToggles.RemoveIProject, CodeReadiness.PreAlphaFunctioning)]
    [ExposeFeatureToggle("VeriStand", "Enable undo on Simulation Model operations", VeriStandFeatureToggles.SimulationModelUndo, CodeReadiness.PreAlphaFunctioning)]
    [ExposeFeatureToggle("VeriStand", "Model Signal Viewer tool import export", VeriStandFeatureToggles.ModelSignalViewerToolImportExport, CodeReadiness.AlphaFunctioning)]
    [ExposeFeatureToggle("VeriStand", "Use updated toolbar for System Definition palette", VeriStandFeatureToggles.UpdatedSystemDefinitionToolBar, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "Preserve the opened state of the active system definition document", VeriStandFeatureToggles.PreserveSystemDefinitionDocumentOpenedState, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "Disable the keyboard shortcuts for Deploy and Undeploy", VeriStandFeatureToggles.DisableKeyboardShortcutsForDeployCommands, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "Rename system definition", VeriStandFeatureToggles.RenameSystemDefinition, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "Enable duplication of system definition files", VeriStandFeatureToggles.DuplicateSystemDefinition, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "Find hidden channels in the channel diagram", VeriStandFeatureToggles.FindChannelsInMappingDiagram, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "Show channel path tool tips on screen controls", VeriStandFeatureToggles.ShowChannelPathToolTipsOnScreens, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "PEF-based data engine support", VeriStandFeatureToggles.PefDataEngineSupport, CodeReadiness.AlphaFunctioning)]
    [ExposeFeatureToggle("VeriStand", "Enable Array control on screens", VeriStandFeatureToggles.ArraysOnScreens, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "Show error icon in screen document toolbar", VeriStandFeatureToggles.ShowErrorIconInScreenToolBar, CodeReadiness.Production)]
    [ExposeFeatureToggle("VeriStand", "Edit user channels in the System Definition palette", VeriStandFeatureToggles.EditUserChannels, CodeReadiness.Production)]
    public sealed class VeriStandFeatureToggles : FeatureTogglesProvider<VeriStandFeatureToggles>
    {
        /// <summary>
        /// FeatureToggle Prefix
        /// </summary>
        internal const string FeaturePrefix = "VeriStand.FeatureToggle.";

        /// <summary>
        /// NextGen System Definition
        /// </summary>
        public const string NextGenSystemDefinition = FeaturePrefix + "NextGenSystemDefinition";

        /// <summary>
        /// NextGen System Definition Enabled
        /// </summary>
        public static bool IsNextGenSystemDefinitionEnabled { get { return _nextGenSystemDefinition.IsEnabled; } }

        // Created once, during static initialization of the class, for the key
        // "VeriStand.FeatureToggle.NextGenSystemDefinition". The ExposeFeatureToggle attribute and
        // this cache both take the key from the same constant, so edit the constant rather than
        // either use. Changing its string means settings already stored under the old key no
        // longer apply.
        private static readonly FeatureToggleValueCache _nextGenSystemDefinition = CreateFeatureToggleValueCache(NextGenSystemDefinition);

        /// <summary>
        /// NextGen System Definition Tree
        /// </summary>
        public const string NextGenStyledSystemDefinitionTree = FeaturePrefix + "NextGenStyledSystemDefinitionTree";

        /// <summary>
        /// NextGen System Definition Tree Enabled
        /// </summary>
        public static bool IsNextGenStyledSystemDefinitionTreeEnabled { get { return _nextGenStyledSystemDefinitionTree.IsEnabled; } }

        // Backs IsNextGenStyledSystemDefinitionTreeEnabled. The attribute marks this key
        // PreAlphaFunctioning, unlike the Production key above.
        private static readonly FeatureToggleValueCache _nextGenStyledSystemDefinitionTree = CreateFeatureToggleValueCache(NextGenStyledSystemDefinitionTree);

        /// <summary>
        /// Remove IProject
        /// </summary>
        public const string RemoveIProject = FeaturePrefix + "RemoveIProject";

        /// <summary>
        /// Remove IProject Enabled
        /// </summary>
        public static bool IsRemoveIProjectEnabled { get { return _removeIProject.IsEnabled || IsPefDataEngineSupportEnabled; } }

        // Holds only the RemoveIProject key. IsRemoveIProjectEnabled also returns true whenever
        // PEF data engine support is on, so turning this toggle off has no effect while that one
        // is on. The PEF key is read through FeatureToggleSupport on every call, with no cache
        // field. It also does not start with FeaturePrefix, so its key is
        // "VeriStand.Pef.FeatureToggle.PefEngine".
        private static readonly FeatureToggleValueCache _removeIProject = CreateFeatureToggleValueCache(RemoveIProject);

        /// <summary>
        /// Undo in Simulation Model
        /// </summary>
        public const string SimulationModelUndo = FeaturePrefix + "SimulationModelUndo";

        /// <summary>
        /// Undo in Simulation Model
        /// </summary>
        public static bool IsSimulationModelUndoEnabled { get { return _isSimulationModelUndoEnabled.IsEnabled; } }

        // Backs IsSimulationModelUndoEnabled. The field carries an "is" prefix that the other
        // cache fields do not, but it reads the SimulationModelUndo key like any other.
        private static readonly FeatureToggleValueCache _isSimulationModelUndoEnabled = CreateFeatureToggleValueCache(SimulationModelUndo);

        /// <summary>
        /// Model Signal Viewer Tool import export
        /// </summary>
        public const string ModelSignalViewerToolImportExport = FeaturePrefix + "ModelSignalViewerToolImportExport";

        /// <summary>
        /// Model Signal Viewer Tool import export Enabled
        /// </summary>
        public static bool IsModelSignalViewerToolImportExportEnabled { get { return _modelSignalViewerToolImportExport.IsEnabled; } }

        // Backs IsModelSignalViewerToolImportExportEnabled. It reads only its own key, with no
        // dependency on another toggle.
        private static readonly FeatureToggleValueCache _modelSignalViewerToolImportExport = CreateFeatureToggleValueCache(ModelSignalViewerToolImportExport);   

        /// <summary>
        /// Use updated toolbar for System Definition palette
        /// </summary>
        public const string UpdatedSystemDefinitionToolBar = FeaturePrefix + "UpdatedSystemDefinitionToolBar";

        /// <summary>
        /// Use updated toolbar for System Definition palette Enabled
        /// </summary>
        public static bool IsUpdatedSystemDefinitionToolBarEnabled { get { return _updatedSystemDefinitionToolBar.IsEnabled; } }

        // Backs IsUpdatedSystemDefinitionToolBarEnabled. The key is FeaturePrefix plus
        // "UpdatedSystemDefinitionToolBar".
        private static readonly FeatureToggleValueCache _updatedSystemDefinitionToolBar = CreateFeatureToggleValueCache(UpdatedSystemDefinitionToolBar);

        /// <summary>
        /// Restore opened/closed state of system definition document tabs
        /// </summary>
        public const string PreserveSystemDefinitionDocumentOpenedState = FeaturePrefix + "PreserveSystemDefinitionDocumentOpenedState";

        /// <summary>
        /// Restore opened/closed state of system definition document tabs enabled
        /// </summary>
        public static bool IsPreserveSystemDefinitionDocumentOpenedStateEnabled { get { return _preserveSystemDefinitionDocumentOpenedState.IsEnabled; } }

        // Backs IsPreserveSystemDefinitionDocumentOpenedStateEnabled. The attribute describes this
        // key as preserving the opened state of the active system definition document.
        private static readonly FeatureToggleValueCache _preserveSystemDefinitionDocumentOpenedState = CreateFeatureToggleValueCache(PreserveSystemDefinitionDocumentOpenedState);

        /// <summary>
        /// Disables the Keyboard Shortcuts at Deploy and Undeploy
        /// </summary>
        public const string DisableKeyboardShortcutsForDeployCommands = FeaturePrefix + "DisableKeyboardShortcutsForDeployCommands";

        /// <summary>
        /// Is Disablet the Keyboard Shortcuts at Deploy and Undeploy
        /// </summary>
        public static bool IsDisableKeyboardShortcutsForDeployCommandsEnabled { get { return _disableKeyboardShortcutsForDeployCommands.IsEnabled; } }

        // Backs IsDisableKeyboardShortcutsForDeployCommandsEnabled. True means the shortcuts are
        // disabled, so the sense is inverted compared with the other toggles.
        private static readonly FeatureToggleValueCache _disableKeyboardShortcutsForDeployCommands = CreateFeatureToggleValueCache(DisableKeyboardShortcutsForDeployCommands);

        /// <summary>
        /// Enable Rename of System Definition
        /// </summary>
        public const string RenameSystemDefinition = FeaturePrefix + "RenameSystemDefinition";

        /// <summary>
        /// Enable Rename of System Definition
        /// </summary>
        public static bool IsRenameSystemDefinitionEnabled { get { return _renameSystemDefinition.IsEnabled; } }

        // Backs IsRenameSystemDefinitionEnabled. The key is FeaturePrefix plus
        // "RenameSystemDefinition".
        private static readonly FeatureToggleValueCache _renameSystemDefinition = CreateFeatureToggleValueCache(RenameSystemDefinition);

        /// <summary>
        /// Enable Duplication of System Definition
        /// </summary>
        public const string DuplicateSystemDefinition = FeaturePrefix + "DuplicateSystemDefinition";

        /// <summary>
        /// Enable Duplication of System Definition
        /// </summary>
        public static bool IsDuplicateSystemDefinitionEnabled { get { return _duplicateSystemDefinitionState.IsEnabled; } }

        // Backs IsDuplicateSystemDefinitionEnabled. The field name ends in "State", but it reads
        // the DuplicateSystemDefinition key.
        private static readonly FeatureToggleValueCache _duplicateSystemDefinitionState = CreateFeatureToggleValueCache(DuplicateSystemDefinition);

        /// <summary>
        /// Find hidden channels in channel diagram tool
        /// </summary>
        public const string FindChannelsInMappingDiagram = FeaturePrefix + "FindChannelsInMappingDiagram";

        /// <summary>
        /// Find hidden channels in channel diagram tool with name matching the search pattern
        /// </summary>
        public static bool IsFindChannelsInMappingDiagramEnabled { get { return _findChannelsInMappingDiagram.IsEnabled; } }

        // Backs IsFindChannelsInMappingDiagramEnabled. The attribute labels this key as finding
        // hidden channels in the channel diagram.
        private static readonly FeatureToggleValueCache _findChannelsInMappingDiagram = CreateFeatureToggleValueCache(FindChannelsInMappingDiagram);

        /// <summary>
        /// Show channel paths as tool tips for the screen controls
        /// </summary>
        public const string ShowChannelPathToolTipsOnScreens = FeaturePrefix + "ShowChannelPathToolTipsOnScreens";

        /// <summary>
        /// Show channel paths as tool tips for the screen controls
        /// </summary>
        public static bool IsShowChannelPathToolTipsOnScreensEnabled { get { return _showChannelPathToolTipsOnScreens.IsEnabled; } }

        // Backs IsShowChannelPathToolTipsOnScreensEnabled. The key is FeaturePrefix plus
        // "ShowChannelPathToolTipsOnScreens".
        private static readonly FeatureToggleValueCache _showChannelPathToolTipsOnScreens = CreateFeatureToggleValueCache(ShowChannelPathToolTipsOnScreens);

        /// <summary>
        /// Enable Array control on screens
        /// </summary>
        public const string ArraysOnScreens = FeaturePrefix + "ArraysOnScreens";

        /// <summary>
        /// Enable Array control on screens enabled
        /// </summary>
        public static bool IsArraysOnScreensEnabled { get { return _arraysOnScreens.IsEnabled; } }

        // Backs IsArraysOnScreensEnabled. The PEF property below has no field like this one, so
        // its value is looked up again on each read.
        private static readonly FeatureToggleValueCache _arraysOnScreens = CreateFeatureToggleValueCache(ArraysOnScreens);

        /// <summary>
        /// Pef Data Engine Support
        /// </summary>
        public const string PefDataEngineSupport = "VeriStand.Pef.FeatureToggle.PefEngine";

        /// <summary>
        /// Is Pef Data Engine Support Enabled
        /// </summary>
        public static bool IsPefDataEngineSupportEnabled { get { return FeatureToggleSupport.IsFeatureEnabled(PefDataEngineSupport); } }

        /// <summary>
        /// Show error icon in screen document toolbar
        /// </summary>
        public const string ShowErrorIconInScreenToolBar = FeaturePrefix + "ShowErrorIconInScreenToolBar";

        /// <summary>
        /// Show error icon in screen document toolbar enabled
        /// </summary>
        public static bool IsShowErrorIconInScreenToolBarEnabled { get { return _showErrorIconInScreenToolBar.IsEnabled; } }

        // Backs IsShowErrorIconInScreenToolBarEnabled. Each cache field is declared after the
        // constant it reads. The constants are compile-time values, so declaration order does not
        // affect which key is used.
        private static readonly FeatureToggleValueCache _showErrorIconInScreenToolBar = CreateFeatureToggleValueCache(ShowErrorIconInScreenToolBar);

        /// <summary>
        /// Edit user channels in the System Definition palette (read by UserChannelCommandContentProvider's RequiredFeatureToggle)
        /// </summary>
        public const string EditUserChannels = FeaturePrefix + "EditUserChannels";
    }
}
