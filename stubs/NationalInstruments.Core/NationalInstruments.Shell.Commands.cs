// Stand-in for NI's editor framework (namespace NationalInstruments.Shell: the shell's command set, menu paths, pushed command
// content, tool bar content, command helpers, user preference pages): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Shell
{
    /// One choice of a choice command parameter: the value, its image and label.
    public partial class ChoiceCommandParameterChoice
    {
        public ChoiceCommandParameterChoice(object value, PlatformImage image, string label, bool isEnabled = true)
        {
            Value = value;
            Image = image;
            Label = label;
            IsEnabled = isEnabled;
        }

        public object Value { get; }
        public PlatformImage Image { get; }
        public string Label { get; }
        public bool IsEnabled { get; }

        public override string ToString() => Label ?? Value?.ToString() ?? string.Empty;
    }

    /// The shell's own commands.
    public static partial class ShellCommands
    {
        public static readonly ICommandEx NewProject = Command("NI.ShellCommands:NewProject", "_New project");
        public static readonly ICommandEx CloseProject = Command("NI.ShellCommands:CloseProject", "_Close project");
        public static readonly ICommandEx Print = Command("NI.ShellCommands:Print", "_Print");
        public static readonly ICommandEx ResetWorkspace = Command("NI.ShellCommands:ResetWorkspace", "_Reset workspace");
        public static readonly ICommandEx DocumentRename = Command("NI.ShellCommands:DocumentRename", "Rename");
        public static readonly ICommandEx ShowExamplesCommand = Command("NI.ShellCommands:ShowExamples", "_Examples");
        public static readonly ICommandEx WiringOptionsGroupCommand = Command("NI.ShellCommands:WiringOptionsGroup", "Wiring options");

        /// The group the document tool bar content is placed in.
        public static readonly ICommandEx DocumentToolBarCommand = Command("NI.ShellCommands:DocumentToolBar", "Document tool bar");

        /// Places the commands added until the returned object is disposed on the document tool bar.
        public static IDisposable AddDocumentToolBarContent(this ICommandPresentationContext context) => context.AddGroup(DocumentToolBarCommand);

        internal static ICommandEx Command(string uniqueId, string label, ICommandEx menuParent = null) =>
            new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = uniqueId, LabelTitle = label, MenuParent = menuParent };
    }

    /// The menus of the application (commands are placed under them with MenuParent).
    public static partial class MenuPathCommands
    {
        public static readonly ICommandEx RootMenu = ShellCommands.Command("NI.MenuPathCommands:Root", null);
        public static readonly ICommandEx FileMenu = ShellCommands.Command("NI.MenuPathCommands:File", "_File", RootMenu);
        public static readonly ICommandEx FileNewMenu = ShellCommands.Command("NI.MenuPathCommands:FileNew", "_New", FileMenu);
        public static readonly ICommandEx FileImportMenu = ShellCommands.Command("NI.MenuPathCommands:FileImport", "_Import", FileMenu);
        public static readonly ICommandEx EditMenu = ShellCommands.Command("NI.MenuPathCommands:Edit", "_Edit", RootMenu);
        public static readonly ICommandEx ViewMenu = ShellCommands.Command("NI.MenuPathCommands:View", "_View", RootMenu);
        public static readonly ICommandEx ViewWorkspaceMenu = ShellCommands.Command("NI.MenuPathCommands:ViewWorkspace", "_Workspace", ViewMenu);
        public static readonly ICommandEx HelpMenu = ShellCommands.Command("NI.MenuPathCommands:Help", "_Help", RootMenu);
    }

    /// Helpers of command handlers: the models of a selection, common values, transactions over the selection.
    public static partial class ShellCommandHelpers
    {
        /// The models (view model Model, or the item itself) of the selection that are T.
        public static IEnumerable<T> GetSelectedModels<T>(this IEnumerable<IViewModel> selection)
        {
            if (selection == null)
            {
                yield break;
            }

            foreach (var viewModel in selection)
            {
                object model = viewModel?.Model;
                if (model is T typed)
                {
                    yield return typed;
                }
                else if (viewModel is T self)
                {
                    yield return self;
                }
            }
        }

        /// The value all selected TModel models agree on; null when there are none or they differ.
        public static TValue? GetSelectedValue<TModel, TValue>(IEnumerable<IViewModel> selection, Func<TModel, TValue> getValue) where TValue : struct =>
            selection.GetSelectedModels<TModel>().GetSelectedValue(getValue);

        /// The value all models agree on; null when there are none or they differ.
        public static TValue? GetSelectedValue<TModel, TValue>(this IEnumerable<TModel> models, Func<TModel, TValue> getValue) where TValue : struct
        {
            TValue? result = null;
            foreach (var model in models ?? Enumerable.Empty<TModel>())
            {
                var value = getValue(model);
                if (result.HasValue && !EqualityComparer<TValue>.Default.Equals(result.Value, value))
                {
                    return null;
                }

                result = value;
            }

            return result;
        }

        /// The (reference) value all models agree on; null when there are none or they differ.
        public static TValue GetSelectedValueClass<TModel, TValue>(this IEnumerable<TModel> models, Func<TModel, TValue> getValue) where TValue : class
        {
            TValue result = null;
            bool first = true;
            foreach (var model in models ?? Enumerable.Empty<TModel>())
            {
                var value = getValue(model);
                if (!first && !EqualityComparer<TValue>.Default.Equals(result, value))
                {
                    return null;
                }

                result = value;
                first = false;
            }

            return result;
        }

        /// Applies the action to each element inside one user transaction per transaction manager.
        public static void SustainedTransactOnElements<T>(this IEnumerable<T> elements, ICommandParameter parameter, string transactionName, Action<T> action) where T : Element
        {
            foreach (var group in elements.Where(e => e != null).GroupBy(e => e.TransactionManager))
            {
                using (var transaction = group.Key.BeginTransaction(transactionName, TransactionPurpose.User))
                {
                    foreach (var element in group)
                    {
                        action(element);
                    }

                    transaction.Commit();
                }
            }
        }
    }

    /// Helpers of document commands.
    public static partial class ShellDocumentCommandHelpers
    {
        /// Handler of commands that only show a value.
        public static void HandleNoop(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
        }

        /// Closes the window of a document: the document is closed and leaves the manager.
        public static void CloseDocumentWindow(Document document)
        {
            if (document == null)
            {
                return;
            }

            var site = document.EditSite;
            if (document.Host?.GetSharedExportedValueOrDefault<IDocumentManager>() is DocumentManager manager)
            {
                manager.Close(document);
            }
            else
            {
                document.Close(false);
            }

            if (site != null && ReferenceEquals(site.ActiveDocument, document))
            {
                site.ActiveDocument = null;
            }
        }
    }

    /// Visual factory of tool bar buttons.
    public partial class ShellToolBarButtonVisualFactory : ICommandVisualFactory
    {
        /// A factory that draws the button image in its own colours.
        public static ShellToolBarButtonVisualFactory NoMask { get; } = new ShellToolBarButtonVisualFactory { RenderImageAsMask = false };

        public SMThickness Padding { get; set; }
        public bool ShowToolTip { get; set; } = true;
        public bool ShowContentLabel { get; set; }
        public bool RenderImageAsMask { get; set; } = true;
        public object ColorTable { get; set; }
        public object ControlDesign { get; set; }
    }

    /// The tool launcher's content: the factory of its command visuals.
    public static partial class ToolLauncherContentBuilder
    {
        public static ICommandVisualFactory ToolLauncherVisualFactoryInstance { get; } = new ShellToolBarButtonVisualFactory { ShowContentLabel = true, RenderImageAsMask = false };
    }

    /// Content the shell asks from the application (menus, tool bars, context menus, configuration panes) and the commands it handles.
    public abstract partial class PushCommandContent
    {
        public virtual System.Windows.Input.InputBindingCollection InputBindings => null;

        public virtual void CreateApplicationContent(ICommandPresentationContext context)
        {
        }

        public virtual void CreateCommandContentForDocument(ICommandPresentationContext context, Document document)
        {
        }

        public virtual void CreateCommandContentForElement(ICommandPresentationContext context)
        {
        }

        public virtual void CreateCommandContentForSelection(ICommandPresentationContext context)
        {
        }

        public virtual void CreateContextMenuContent(ICommandPresentationContext context, PlatformVisual sourceVisual)
        {
        }

        public virtual bool CanExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled) => true;
    }

    /// Exports a PushCommandContent.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportPushCommandContentAttribute : ExportAttribute
    {
        public ExportPushCommandContentAttribute()
            : base(typeof(PushCommandContent))
        {
        }
    }

    /// A laid-out group of command content: the command that names it and the commands it holds.
    public partial class VisualLayoutCommandContent
    {
        public VisualLayoutCommandContent(ICommandEx command, IEnumerable<ICommandEx> content)
        {
            Command = command;
            Content = content?.ToList() ?? new List<ICommandEx>();
        }

        public ICommandEx Command { get; }

        public IEnumerable<ICommandEx> Content { get; }
    }

    /// The content of a shell tool bar: its left and right groups.
    public partial class ShellToolBarContent
    {
        public ShellToolBarContent(IEnumerable<VisualLayoutCommandContent> groups)
        {
            Groups = groups?.ToList() ?? new List<VisualLayoutCommandContent>();
        }

        public IEnumerable<VisualLayoutCommandContent> Groups { get; }

        /// The visual showing a command of this tool bar (none by default).
        public virtual ICommandSourceEx FindCommandSource(ICommandEx command, DocumentEditSite editSite, bool show) => null;
    }

    /// Collects the command content of one place (a tool bar, a pane): what is added while its group is open.
    public partial class RootCommandContentBuilder
    {
        /// The command that names the content's group.
        public ICommandEx Command { get; set; }

        /// The content built when the group closed.
        public object Content { get; protected set; }

        internal void Complete(CommandPresentationContext.Entry group) => OnContentComplete(group);

        protected virtual void OnContentComplete(CommandPresentationContext.Entry group)
        {
            Content = new VisualLayoutCommandContent(Command, group?.Children.Select(c => c.Command));
        }
    }

    /// A presentation context whose content is collected by root content builders.
    public partial class CommandContentBuilder : CommandPresentationContext
    {
        private readonly List<RootCommandContentBuilder> _rootContentBuilders = new List<RootCommandContentBuilder>();

        public CommandContentBuilder(IEnumerable<IViewModel> selection = null)
            : base(selection)
        {
        }

        public IEnumerable<RootCommandContentBuilder> RootContentBuilders => _rootContentBuilders;

        /// Opens the builder's group; when the returned object is disposed the group closes and the builder builds its content.
        public IDisposable AddRootContentBuilder(RootCommandContentBuilder builder)
        {
            _rootContentBuilders.Add(builder);
            var group = AddGroup(builder.Command);
            return new CloseAction(() =>
            {
                group.Dispose();
                builder.Complete(FindLast(Entries, builder.Command));
            });
        }

        private static CommandPresentationContext.Entry FindLast(IEnumerable<CommandPresentationContext.Entry> entries, ICommandEx command)
        {
            CommandPresentationContext.Entry found = null;
            foreach (var entry in entries)
            {
                if (ReferenceEquals(entry.Command, command))
                {
                    found = entry;
                }

                found = FindLast(entry.Children, command) ?? found;
            }

            return found;
        }

        private sealed partial class CloseAction : IDisposable
        {
            private Action _action;

            public CloseAction(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                var action = _action;
                _action = null;
                action?.Invoke();
            }
        }
    }

    /// Builds shell tool bar content from the left and right groups collected for it.
    public partial class ShellToolBarContentBuilder : RootCommandContentBuilder
    {
        public static readonly ICommandEx ToolBarContentCommand = ShellCommands.Command("NI.ShellToolBar:Content", "Tool bar");

        public ShellToolBarContentBuilder()
        {
            Command = ToolBarContentCommand;
        }

        protected override void OnContentComplete(CommandPresentationContext.Entry group)
        {
            var groups = (group?.Children ?? new List<CommandPresentationContext.Entry>())
                .Select(g => new VisualLayoutCommandContent(g.Command, g.Children.Select(c => c.Command)))
                .ToList();
            Content = CreateShellToolBarContent(groups);
        }

        protected virtual ShellToolBarContent CreateShellToolBarContent(IEnumerable<VisualLayoutCommandContent> leftAndRightGroups) =>
            new ShellToolBarContent(leftAndRightGroups);
    }

    /// Data model of a property (symbol) of the selected UI models, used by property commands.
    public partial class UIModelPropertySymbolDataModel
    {
        public UIModelPropertySymbolDataModel(Element model, PropertySymbol propertySymbol)
        {
            Model = model;
            PropertySymbol = propertySymbol;
        }

        public Element Model { get; }

        public PropertySymbol PropertySymbol { get; }

        /// The factory property commands use to make the data model of a model and symbol.
        public static Func<Element, PropertySymbol, UIModelPropertySymbolDataModel> GetCreator() =>
            (model, symbol) => new UIModelPropertySymbolDataModel(model, symbol);
    }

    /// What committing preference changes requires.
    public enum UserPreferencesChangeResults
    {
        NoPreferenceEffected,
        RestartNotNeeded,
        RestartNeeded
    }

    /// A page of the preferences dialog.
    public abstract partial class UserPreferencesPage
    {
        /// The control the page shows.
        public abstract PlatformVisual Visual { get; }

        public virtual UserPreferencesChangeResults CommitChanges() => UserPreferencesChangeResults.NoPreferenceEffected;

        public virtual void CancelChanges()
        {
        }

        public virtual void NotifyResetDefaults()
        {
        }
    }

    /// Makes a preferences page; exported with ExportUserPreferences.
    public abstract partial class UserPreferencesProvider
    {
        [Import(AllowDefault = true)]
        public ICompositionHost Host { get; set; }

        public abstract string PreferencesPageName { get; }

        public abstract UserPreferencesPage CreatePage();
    }

    public partial interface IUserPreferencesMetadata
    {
        [DefaultValue(0.0)]
        double Weight { get; }
    }

    /// Exports a UserPreferencesProvider; pages are ordered by Weight.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportUserPreferencesAttribute : ExportAttribute, IUserPreferencesMetadata
    {
        public ExportUserPreferencesAttribute()
            : base(typeof(UserPreferencesProvider))
        {
        }

        public double Weight { get; set; }
    }
}
