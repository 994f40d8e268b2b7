// Stand-in for NI's editor framework (namespaces NationalInstruments.Design, .MocCommon.Design and .Shell: document,
// type definition and palette commands, the configuration pane tool windows, the shell theme): written from the plug-in's
// callers (area start); not NI code.
using System;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.Design
{
    /// The commands every document editor offers.
    public static partial class DocumentCommands
    {
        public static readonly ICommandEx CleanupDiagram = Command("NI.DocumentCommands:CleanupDiagram", "Clean up diagram");
        public static readonly ICommandEx SelectAll = Command("NI.DocumentCommands:SelectAll", "Select all");
        public static readonly ICommandEx ShowCompileWarnings = Command("NI.DocumentCommands:ShowCompileWarnings", "Show compile warnings");
        public static readonly ICommandEx ShowDeploymentWarnings = Command("NI.DocumentCommands:ShowDeploymentWarnings", "Show deployment warnings");

        private static ICommandEx Command(string uniqueId, string label) =>
            new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = uniqueId, LabelTitle = label };
    }

    /// The commands of the palette.
    public static partial class PaletteCommands
    {
        public static readonly ICommandEx ToggleShowConnectorPaneCommand =
            new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = "NI.PaletteCommands:ToggleShowConnectorPane", LabelTitle = "Show connector pane" };
    }
}

namespace NationalInstruments.MocCommon.Design
{
    /// The unique ids of the type definition commands.
    public static partial class TypeDefinitionCommands
    {
        public const string TypeDefinitionGroupUniqueId = "NI.TypeDefinitionCommands:TypeDefinitionGroup";
        public const string CreateTypeDefinitionUniqueId = "NI.TypeDefinitionCommands:CreateTypeDefinition";
        public const string OpenTypeDefinitionUniqueId = "NI.TypeDefinitionCommands:OpenTypeDefinition";
        public const string DisconnectTypeDefinitionUniqueId = "NI.TypeDefinitionCommands:DisconnectTypeDefinition";
    }
}

namespace NationalInstruments.Shell
{
    /// The configuration pane of the selection.
    public static partial class SelectionConfigurationPaneWindowType
    {
        public static readonly Guid WindowId = new Guid("{3F2B7C41-9D5E-4A86-B1C3-6E8F0A2D4B57}");
    }

    /// The configuration pane of the document.
    public static partial class DocumentConfigurationPaneWindowType
    {
        public static readonly Guid WindowId = new Guid("{6A4D8E12-0B7C-4F39-A25E-9C1D3F5B7E80}");
    }

    /// The shell's theme.
    public static partial class Theme
    {
        /// The resources of the current theme (a new dictionary each call, so that every caller may merge it).
        public static System.Windows.ResourceDictionary GetThemeResources() => new System.Windows.ResourceDictionary();
    }
}
