// Stand-in for NI's editor framework (namespaces NationalInstruments.ProjectExplorer and NationalInstruments.ProjectExplorer.Design):
// written from the plug-in's callers; not NI code.
// The project explorer shows the envoys of a project as items; what an item shows and allows comes from the envoy's
// IProjectItemInfo service. The item view models keep their envoy; renaming goes through the item info, which renames
// the envoy and, for a file envoy, the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.ProjectExplorer
{
    /// What the project explorer shows and allows for an envoy (a service of the envoy).
    public partial interface IProjectItemInfo
    {
        string DisplayName { get; }

        PlatformImage Icon { get; }

        bool CanRename { get; }

        bool CanDuplicate { get; }

        bool CanDelete { get; }

        bool CanRemoveFromProject { get; }

        bool CanAddChildren { get; }

        bool Hidden { get; }

        Task RenameAsync(ProjectItemViewModel projectItemViewModel, string name);

        void EditDocument(ProjectItemViewModel projectItemViewModel, EditDocumentInfo info);
    }

    /// Items that add commands to their context menu in the project explorer.
    public partial interface IProjectItemProvideContextMenuItems
    {
        IEnumerable<ICommandEx> GetContextMenuItems(ProjectItemViewModel projectItemViewModel);
    }

    /// Items that can be dragged or take drops in the project explorer.
    public partial interface IProjectDragDropSupport
    {
        bool CanDrag();

        void OnDrag(IDataObject dragData);

        bool CanBeDropped(ProjectItemViewModel projectItemViewModel, ProjectItemViewModel targetItemViewModel, bool copyItem);

        bool CanDrop(ProjectItemViewModel projectItemViewModel, IDataObject dropItemData);

        Task OnDropAsync(ProjectItemViewModel projectItemViewModel, IDataObject dropItemData, bool copyItem);
    }

    /// The item information of the project itself (the root item); renaming renames the project file.
    public partial class ProjectRootItemInfoService : ProjectItemInfoDefaultService, IProjectItemProvideContextMenuItems
    {
        public override string DisplayName => Project?.ProjectFileName;

        public override bool CanDuplicate => false;

        public override bool CanDelete => false;

        public override bool CanRemoveFromProject => false;

        public override bool CanAddChildren => true;

        /// Renames the project file (keeping its extension) and saves the project under the new name.
        public override async Task RenameAsync(ProjectItemViewModel projectItemViewModel, string name)
        {
            var project = Project;
            if (project == null || string.IsNullOrEmpty(name))
            {
                return;
            }

            var oldPath = project.StoragePath;
            var newPath = ProjectItemFileHelpers.MakeRenamedPath(oldPath, name);
            if (!string.IsNullOrEmpty(oldPath) && File.Exists(oldPath) && !string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase))
            {
                File.Move(oldPath, newPath);
            }

            project.StoragePath = newPath;
            OnPropertyChanged(nameof(DisplayName));
            if (!string.IsNullOrEmpty(newPath))
            {
                await project.SaveAsync();
            }
        }

        public virtual IEnumerable<ICommandEx> GetContextMenuItems(ProjectItemViewModel projectItemViewModel) => Enumerable.Empty<ICommandEx>();
    }

    /// Tags a transaction after which the project explorer unselects all its items.
    public partial class UnselectAllProjectItemsTag : BasicTag
    {
        public UnselectAllProjectItemsTag()
            : base("UnselectAllProjectItems")
        {
        }
    }

    /// The commands of the project explorer.
    public static partial class ProjectExplorerCommands
    {
        /// The weight of the Open command in item menus.
        public const double OpenWeight = 0.1;

        public static readonly ICommandEx RemoveCommand = new ShellRelayCommand { UniqueId = "NI.ProjectExplorerCommands:Remove", LabelTitle = "Remove from project" };

        public static readonly ICommandEx Duplicate = new ShellRelayCommand { UniqueId = "NI.ProjectExplorerCommands:Duplicate", LabelTitle = "Duplicate" };

        public static readonly ICommandEx FindInFilesPaneCommand = new ShellRelayCommand { UniqueId = "NI.ProjectExplorerCommands:FindInFilesPane", LabelTitle = "Find in Files pane" };
    }

    /// Renaming of the files of envoys.
    public static partial class ProjectItemFileHelpers
    {
        /// Renames an envoy: for a file envoy the file is renamed (keeping its extension when the name has none) and the
        /// envoy points at it; an embedded envoy just takes the name.
        public static Task RenameAsync(Envoy envoy, string newName)
        {
            if (envoy == null || string.IsNullOrEmpty(newName))
            {
                return Task.CompletedTask;
            }

            var oldPath = envoy.GetFilePath();
            if (string.IsNullOrEmpty(oldPath))
            {
                envoy.TransactionManager.TransactTopLevel("Rename", TransactionPurpose.User, () => envoy.Name = new QualifiedName(newName));
                return Task.CompletedTask;
            }

            var newPath = MakeRenamedPath(oldPath, newName);
            if (File.Exists(oldPath) && !string.Equals(oldPath, newPath, StringComparison.OrdinalIgnoreCase))
            {
                File.Move(oldPath, newPath);
            }

            envoy.TransactionManager.TransactTopLevel("Rename", TransactionPurpose.User, () => envoy.UpdateStoragePath(newPath));
            return Task.CompletedTask;
        }

        /// The path in the same folder with the new name; the old extension is kept when the new name has none.
        public static string MakeRenamedPath(string oldPath, string newName)
        {
            if (string.IsNullOrEmpty(oldPath))
            {
                return newName;
            }

            var name = Path.HasExtension(newName) ? newName : newName + Path.GetExtension(oldPath);
            var directory = Path.GetDirectoryName(oldPath);
            return string.IsNullOrEmpty(directory) ? name : Path.Combine(directory, name);
        }
    }
}

namespace NationalInstruments.ProjectExplorer.Design
{
    /// An item of the project explorer: an envoy.
    public partial class ProjectItemViewModel
    {
        public ProjectItemViewModel(Envoy envoy, ProjectExplorerViewModel projectExplorerViewModel)
        {
            Envoy = envoy;
            ProjectExplorerViewModel = projectExplorerViewModel;
        }

        public Envoy Envoy { get; }

        public ProjectExplorerViewModel ProjectExplorerViewModel { get; }

        /// The item information service of the envoy.
        public IProjectItemInfo ItemInfo => Envoy?.QueryService<IProjectItemInfo>().FirstOrDefault();

        /// The full path of the item's file (null for an item without a file).
        public string FullPath => Envoy?.GetFilePath();

        public bool CanRename => ItemInfo?.CanRename ?? false;

        /// Whether the item's file is outside the project folder (the project links to it).
        public bool IsLinkItem
        {
            get
            {
                var path = FullPath;
                var root = Envoy?.Project?.RootDirectoryPath;
                return !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(root)
                       && !Path.GetFullPath(path).StartsWith(Path.GetFullPath(root), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// Renames the item through its item information.
        public Task AskUserToConfirmAndPerformRenameOperationAsync(string newName)
        {
            var info = ItemInfo;
            return info != null && info.CanRename ? info.RenameAsync(this, newName) : ProjectItemFileHelpers.RenameAsync(Envoy, newName);
        }
    }

    /// The document of a project (the project file opened in the editor).
    public partial class ProjectDocument : Document
    {
    }

    /// The project explorer of an edit site: the items of the project and the selected ones.
    public partial class ProjectExplorerViewModel
    {
        private readonly ConditionalWeakTable<Envoy, ProjectItemViewModel> _items = new ConditionalWeakTable<Envoy, ProjectItemViewModel>();
        private readonly List<ProjectItemViewModel> _selected = new List<ProjectItemViewModel>();

        public ProjectExplorerViewModel(DocumentEditSite editSite)
        {
            EditSite = editSite;
        }

        public DocumentEditSite EditSite { get; }

        /// The item of an envoy (made once).
        public ProjectItemViewModel GetItem(Envoy envoy) => envoy == null ? null : _items.GetValue(envoy, e => new ProjectItemViewModel(e, this));

        public IEnumerable<ProjectItemViewModel> SelectedProjectItems => _selected.ToList();
    }

    /// Finds the project explorer of an edit site.
    public static partial class ProjectExplorerViewModelUtilities
    {
        private static readonly ConditionalWeakTable<DocumentEditSite, ProjectExplorerViewModel> _explorers = new ConditionalWeakTable<DocumentEditSite, ProjectExplorerViewModel>();

        /// The project explorer of the site (made once); null without a site.
        public static ProjectExplorerViewModel GetProjectExplorerViewModelFromEditSite(DocumentEditSite site) =>
            site == null ? null : _explorers.GetValue(site, s => new ProjectExplorerViewModel(s));

        /// The project explorer item of an envoy in the site's project explorer.
        public static ProjectItemViewModel GetProjectItemViewModel(this Envoy envoy, DocumentEditSite site) =>
            GetProjectExplorerViewModelFromEditSite(site)?.GetItem(envoy);
    }
}

namespace NationalInstruments.ProjectExplorer.Persistence
{
    // The plug-in imports this namespace but uses no type of it; the marker makes the namespace exist.
    internal static partial class ProjectExplorerPersistenceNamespace
    {
    }
}
