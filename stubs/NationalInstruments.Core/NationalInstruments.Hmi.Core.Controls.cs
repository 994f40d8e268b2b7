// Stand-in for NI's HMI framework controls (namespace NationalInstruments.Hmi.Core.Controls):
// written from the plug-in's callers; not NI code.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.Composition;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Hmi.Core.Controls
{
    /// <summary>A control that runs an action (a file, program or sequence) when pressed.</summary>
    public partial interface IActionControlModel
    {
        /// <summary>Absolute path of the action's file.</summary>
        string FilePath { get; set; }

        /// <summary>Kind of action (executable, batch file, ... see the run type constants of the commands).</summary>
        int ActionRunType { get; set; }

        /// <summary>When the button fires. A WPF type because the view model hands it to the button view.</summary>
        ClickMode ActionClickMode { get; }

        void RunAction();
    }

    /// <summary>
    /// The action behaviour of an action control: its properties are attached properties of the owning model.
    /// </summary>
    public partial class ActionControlModelImplementation<TOwner> : IActionControlModelImplementation<TOwner>
        where TOwner : VisualModel, IActionControlModel
    {
        public static readonly PropertySymbol ActionSymbol = VisualModel.ExposePropertySymbol<TOwner>("Action", string.Empty);
        public static readonly PropertySymbol ActionTypeSymbol = VisualModel.ExposePropertySymbol<TOwner>("ActionType", 0);
        public static readonly PropertySymbol ArgumentsSymbol = VisualModel.ExposePropertySymbol<TOwner>("Arguments", string.Empty);
        public static readonly PropertySymbol DescriptionSymbol = VisualModel.ExposePropertySymbol<TOwner>("Description", string.Empty);
        public static readonly PropertySymbol IsLabelBoundToActionSymbol = VisualModel.ExposePropertySymbol<TOwner>("IsLabelBoundToAction", true);

        public ActionControlModelImplementation(TOwner owningModel)
        {
            OwningModel = owningModel;
        }

        public TOwner OwningModel { get; }

        public virtual int ActionRunType
        {
            get => OwningModel.ImmediateValueOrDefault<int>(ActionTypeSymbol);
            set => OwningModel.SetOrReplaceImmediateValue(ActionTypeSymbol, value);
        }

        public virtual string FilePath
        {
            get => OwningModel.ImmediateValueOrDefault<string>(ActionSymbol) ?? string.Empty;
            set => OwningModel.SetOrReplaceImmediateValue(ActionSymbol, value);
        }

        public string Arguments
        {
            get => OwningModel.ImmediateValueOrDefault<string>(ArgumentsSymbol) ?? string.Empty;
            set => OwningModel.SetOrReplaceImmediateValue(ArgumentsSymbol, value);
        }

        public bool IsLabelBoundToAction
        {
            get => OwningModel.ImmediateValueOrDefault<bool>(IsLabelBoundToActionSymbol);
            set => OwningModel.SetOrReplaceImmediateValue(IsLabelBoundToActionSymbol, value);
        }

        /// <summary>Runs the action: starts the file (a batch file through the command interpreter) with the arguments.</summary>
        public virtual Task CallActionAsync(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new InvalidOperationException("No file is set for the action.");
            }

            if (!File.Exists(file))
            {
                throw new FileNotFoundException("The action's file does not exist.", file);
            }

            var startInfo = string.Equals(Path.GetExtension(file), ".bat", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo("cmd.exe", "/c \"" + file + "\" " + Arguments)
                : new ProcessStartInfo(file, Arguments);
            startInfo.UseShellExecute = false;
            using (Process.Start(startInfo))
            {
            }

            return Task.CompletedTask;
        }

        public virtual bool GetPropertyType(PropertySymbol identifier, out Type propertyType)
        {
            switch (identifier.Name)
            {
                case "Action":
                case "Arguments":
                case "Description":
                    propertyType = typeof(string);
                    return true;
                case "ActionType":
                    propertyType = typeof(int);
                    return true;
                case "IsLabelBoundToAction":
                    propertyType = typeof(bool);
                    return true;
                default:
                    propertyType = null;
                    return false;
            }
        }

        public virtual bool GetDefaultValue(PropertySymbol identifier, out object defaultValue)
        {
            switch (identifier.Name)
            {
                case "Action":
                case "Arguments":
                case "Description":
                    defaultValue = string.Empty;
                    return true;
                case "ActionType":
                    defaultValue = 0;
                    return true;
                case "IsLabelBoundToAction":
                    defaultValue = true;
                    return true;
                default:
                    defaultValue = null;
                    return false;
            }
        }
    }

    /// <summary>Helpers for action controls.</summary>
    public static partial class ActionUtilities
    {
        /// <summary>The label shown for an action: the file name without folder and extension.</summary>
        public static string ConvertActionToLabel(string action)
        {
            if (string.IsNullOrWhiteSpace(action))
            {
                return string.Empty;
            }

            var name = action.Replace('\\', '/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            var dot = name.LastIndexOf('.');
            return dot > 0 ? name.Substring(0, dot) : name;
        }
    }

    /// <summary>Paths of files that controls refer to, stored relative to the project when they lie under its folder.</summary>
    public static partial class PathHelper
    {
        private static string ProjectDirectory(ICompositionHost host)
        {
            var projectPath = host?.GetSharedExportedValue<IDocumentManager>()?.ActiveProjectStoragePath;
            return string.IsNullOrEmpty(projectPath) ? null : Path.GetDirectoryName(Path.GetFullPath(projectPath));
        }

        /// <summary>The absolute path of a stored path (a relative path is relative to the project folder).</summary>
        public static string GetAbsolutePathFromPath(ICompositionHost host, string path)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
            {
                return path ?? string.Empty;
            }

            var projectDirectory = ProjectDirectory(host);
            return projectDirectory == null ? path : Path.GetFullPath(Path.Combine(projectDirectory, path));
        }

        /// <summary>The path to store: relative to the project folder if the file lies under it, else unchanged.</summary>
        public static string GetRelativePathIfChildOfProject(ICompositionHost host, string path)
        {
            var projectDirectory = ProjectDirectory(host);
            if (string.IsNullOrEmpty(path) || projectDirectory == null || !Path.IsPathRooted(path))
            {
                return path ?? string.Empty;
            }

            var fullPath = Path.GetFullPath(path);
            var prefix = projectDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                ? projectDirectory
                : projectDirectory + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? Path.GetRelativePath(projectDirectory, fullPath) : path;
        }
    }

    /// <summary>XAML generation of canvas-like controls.</summary>
    public partial class CanvasXamlHelper : XamlGenerationHelper
    {
        public CanvasXamlHelper(VisualModel model)
        {
            Model = model;
        }

        public VisualModel Model { get; }
    }

    /// <summary>A control whose settings are shown in the configuration pane of its own.</summary>
    public partial interface ICommonConfigurationPaneControl
    {
    }

    /// <summary>A popup that shows one element next to a placement target.</summary>
    public partial class PopupControl : Popup
    {
        public PopupControl()
        {
            StaysOpen = false;
            Placement = PlacementMode.Bottom;
        }

        public void ShowPopup(UIElement content, UIElement placementTarget)
        {
            Child = content;
            PlacementTarget = placementTarget;
            IsOpen = true;
        }

        public void ClosePopup()
        {
            IsOpen = false;
        }
    }

    /// <summary>Keys of the resources of the HMI framework.</summary>
    public static partial class HmiCoreResourceKeys
    {
        public static readonly ComponentResourceKey FilteredTreeViewDataTemplateKey =
            new ComponentResourceKey(typeof(HmiCoreResourceKeys), "FilteredTreeViewDataTemplate");
    }
}
