// Stand-in for NI's editor framework (namespaces NationalInstruments.Shell.Launcher, .Launcher.Model, .Launcher.View,
// .Launcher.ViewModel, .Launcher.Data: the launcher (lobby) - setup service, pages, leaves, featured content): written from
// the plug-in's callers; not NI code.
// Leaves and pages keep their models and view models; opening content that needs a browser or help viewer is recorded and logged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.Shell.Launcher.View;

namespace NationalInstruments.Shell.Launcher
{
    /// Images the application gives the launcher.
    public enum LauncherApplicationSpecificImage
    {
        ApplicationLogo,
        ApplicationLogoWithoutTagline
    }

    /// Strings the application gives the launcher pages.
    public enum LauncherStringType
    {
        Title,
        Description
    }

    /// Ids of the launcher's standard pages.
    public static partial class CommonPageIdentifiers
    {
        public static readonly Guid WelcomeMatId = new Guid("{0B5A8B62-3F1D-4C7E-9A2B-6E4D1C8F7A30}");
        public static readonly Guid ProjectsPageId = new Guid("{6C2E9F14-8D3A-4B5C-A1E7-2F9B0D4C6E81}");
        public static readonly Guid LearningPageId = new Guid("{9F4D2B7A-1C6E-4A8F-B3D5-7E0A2C9B4F16}");
    }

    /// Product strings of the launcher pages.
    public static partial class ProductDefinitionStrings
    {
        public static string ProjectsPageLongTitle => "Projects";
        public static string ProjectsPageDescription => "Create a new project or open an existing one.";
        public static string LearningPageLongTitle => "Learning";
        public static string LearningPageDescription => "Examples and learning resources.";
    }

    /// Application-specific look and text of the launcher.
    public partial interface ILauncherSetupService
    {
        PlatformImage GetApplicationSpecificImage(LauncherApplicationSpecificImage kind);
        bool ShowNetworkSystemsPage { get; }
        string GetLauncherString(Guid pageId, LauncherStringType stringType);
        PlatformBrush ApplicationColor { get; }
        Guid DefaultLauncherPageId { get; }
    }

    public partial interface IOrderMetadata
    {
        [DefaultValue(0.5)]
        double Order { get; }
    }

    /// Exports an ILauncherSetupService; the one with the highest Order is used.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportSetupServiceAttribute : ExportAttribute, IOrderMetadata
    {
        public ExportSetupServiceAttribute(double order)
            : base(typeof(ILauncherSetupService))
        {
            Order = order;
        }

        public double Order { get; }
    }
}

namespace NationalInstruments.Shell.Launcher.Data
{
    /// How usage data is sent.
    public enum UsageDataLoggingMechanism
    {
        None,
        CaesarDashboard
    }
}

namespace NationalInstruments.Shell.Launcher.Model
{
    /// A featured content item of the launcher.
    public abstract partial class FeaturedContentEntry
    {
        protected FeaturedContentEntry(string title, string description, string entryIdentifier)
        {
            Title = title;
            Description = description;
            EntryIdentifier = entryIdentifier;
        }

        public string Title { get; }
        public string Description { get; }
        public string EntryIdentifier { get; }

        public abstract FeaturedContentEntryViewModel CreateViewModel();
    }

    /// Featured content on the web.
    public partial class WebFeaturedContentEntry : FeaturedContentEntry
    {
        public WebFeaturedContentEntry(string title, string description, Uri link, string entryIdentifier)
            : base(title, description, entryIdentifier)
        {
            Link = link;
        }

        public Uri Link { get; }

        public override FeaturedContentEntryViewModel CreateViewModel() => new FeaturedContentEntryViewModel(this);
    }

    /// Provides featured content entries (attached to the feature set or exported).
    public partial interface IFeaturedContentFactory
    {
        event EventHandler FeaturedContentChanged;
        Task<IEnumerable<FeaturedContentEntry>> CreateFeaturedContentEntriesAsync(ICompositionHost host);
    }

    /// A launcher leaf (template, example): what it shows and the file it stands for.
    public partial interface ILauncherLeafModel
    {
        string Title { get; }
        string Description { get; }
        string FilePath { get; }
    }

    /// The view model of a launcher leaf.
    public partial interface ILauncherLeafViewModel
    {
        string Title { get; }
        string Description { get; }
        double Weight { get; }
    }

    /// Makes the view models of leaves.
    public partial interface ILeafFactory
    {
        ILauncherLeafViewModel CreateLeaf(ILauncherLeafModel leafModel, ICompositionHost host);
    }

    /// A leaf factory from a function.
    public partial class LeafFactory : ILeafFactory
    {
        private readonly Func<ILauncherLeafModel, ICompositionHost, ILauncherLeafViewModel> _create;

        public LeafFactory(Func<ILauncherLeafModel, ICompositionHost, ILauncherLeafViewModel> create)
        {
            _create = create;
        }

        public ILauncherLeafViewModel CreateLeaf(ILauncherLeafModel leafModel, ICompositionHost host) => _create?.Invoke(leafModel, host);
    }

    public partial interface IIdentifierOrderMetadata
    {
        string Identifier { get; }
        [DefaultValue(0.5)]
        double Order { get; }
    }

    /// Exports an ILeafFactory (for the leaves of a page section); factories run in ascending Order.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportLeafFactoryAttribute : ExportAttribute, IIdentifierOrderMetadata
    {
        public ExportLeafFactoryAttribute(string identifier, double order = 0.5)
            : base(typeof(ILeafFactory))
        {
            Identifier = identifier;
            Order = order;
        }

        public string Identifier { get; }
        public double Order { get; }
    }

    /// Exports a LearningSubpageFactory; sub pages are shown in ascending Order.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportSubpageFactoryAttribute : ExportAttribute, IIdentifierOrderMetadata
    {
        public ExportSubpageFactoryAttribute(string identifier, double order = 0.5)
            : base(typeof(LearningSubpageFactory))
        {
            Identifier = identifier;
            Order = order;
        }

        public string Identifier { get; }
        public double Order { get; }
    }

    /// The model of a launcher page.
    public partial interface ILauncherPageModel
    {
    }

    /// A page model that holds leaves.
    public partial interface ILauncherItemContainer
    {
        ObservableCollection<ILauncherLeafModel> Leaves { get; }
    }

    /// The examples page: the example leaves known to the launcher.
    [Export(typeof(ExamplesPage))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class ExamplesPage : ILauncherPageModel, ILauncherItemContainer
    {
        public ObservableCollection<ILauncherLeafModel> Leaves { get; } = new ObservableCollection<ILauncherLeafModel>();
    }

    /// A part of a componentized page.
    public partial interface ILauncherPageComponentViewModel
    {
    }

    /// A page made of components.
    public partial interface ILauncherComponentizedPageViewModel
    {
        ObservableCollection<ILauncherPageComponentViewModel> PageComponents { get; }
    }

    /// Leaves shown by a page component.
    public partial class LeafViewModelCollection : ObservableCollection<ILauncherLeafViewModel>
    {
        public LeafViewModelCollection()
        {
        }

        public LeafViewModelCollection(IEnumerable<ILauncherLeafViewModel> leaves)
            : base(leaves ?? Enumerable.Empty<ILauncherLeafViewModel>())
        {
        }

        public void AddRange(IEnumerable<ILauncherLeafViewModel> leaves)
        {
            foreach (var leaf in leaves ?? Enumerable.Empty<ILauncherLeafViewModel>())
            {
                Add(leaf);
            }
        }
    }

    /// A page component that shows leaves.
    public partial interface ILauncherLeavesComponentViewModel : ILauncherPageComponentViewModel
    {
        LeafViewModelCollection Leaves { get; }
    }

    public partial class BaseLeavesComponentViewModel : ILauncherLeavesComponentViewModel
    {
        public BaseLeavesComponentViewModel(IEnumerable<ILauncherLeafViewModel> leaves)
        {
            Leaves = new LeafViewModelCollection(leaves);
        }

        public LeafViewModelCollection Leaves { get; }
    }

    /// A learning sub page: leaves made by its leaf factory from the leaves of its page model.
    public partial class LearningSubpageViewModel : ILauncherComponentizedPageViewModel, IPartImportsSatisfiedNotification, System.Windows.IWeakEventListener
    {
        [Import(AllowDefault = true)]
        public ICompositionHost Host { get; set; }

        public ILauncherPageModel Model { get; set; }

        public ILeafFactory LeafFactory { get; set; }

        public ObservableCollection<ILauncherPageComponentViewModel> PageComponents { get; } = new ObservableCollection<ILauncherPageComponentViewModel>();

        public virtual void OnImportsSatisfied()
        {
        }

        public IEnumerable<ILauncherLeafViewModel> GenerateLeavesFromModel()
        {
            var leaves = (Model as ILauncherItemContainer)?.Leaves;
            if (leaves == null || LeafFactory == null)
            {
                return Enumerable.Empty<ILauncherLeafViewModel>();
            }

            return leaves.Select(leaf => LeafFactory.CreateLeaf(leaf, Host)).Where(vm => vm != null).ToList();
        }

        public virtual bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e) => false;
    }

    /// Makes a learning sub page.
    public abstract partial class LearningSubpageFactory
    {

        [Import(AllowDefault = true)]
        public ICompositionHost Host { get; set; }

        public virtual ILauncherPageModel Model => null;

        public virtual string NavigationText { get; } = string.Empty;

        public virtual Guid Identifier { get; } = Guid.Empty;

        protected abstract ILauncherComponentizedPageViewModel CreateSubpage();
    }

    /// Base view model of a launcher leaf.
    public partial class BaseLauncherLeafViewModel : ILauncherLeafViewModel, INotifyPropertyChanged
    {
        public BaseLauncherLeafViewModel(ILauncherLeafModel model, ICompositionHost host)
        {
            Model = model;
            Host = host;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ILauncherLeafModel Model { get; }

        public ICompositionHost Host { get; }

        public virtual string Title => Model?.Title ?? string.Empty;

        public virtual string Description => Model?.Description ?? string.Empty;

        public virtual double Weight => 0.5;

        /// Called when the leaf's overlay control opens; true when the leaf handled it.
        public virtual bool OnOverlayControlOpened() => false;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// An example leaf.
    public partial class ExampleLeafViewModel : BaseLauncherLeafViewModel
    {
        public ExampleLeafViewModel(ILauncherLeafModel model, ICompositionHost host)
            : base(model, host)
        {
        }
    }

    /// A leaf that creates a project from a template: project name, save location, template file.
    public partial class CreateLauncherLeafViewModel : BaseLauncherLeafViewModel
    {
        private string _projectName;
        private string _projectSaveDirectory;

        public CreateLauncherLeafViewModel(ILauncherLeafModel model, ICompositionHost host, bool canCreateUnsavedProject)
            : base(model, host)
        {
            _canCreateUnsavedProject = canCreateUnsavedProject;
            _projectSaveDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Projects");
            _projectName = CalculateIncrementedProjectName();
        }

        private readonly bool _canCreateUnsavedProject;

        public virtual bool CanCreateUnsavedProject => _canCreateUnsavedProject;

        /// The template file of the leaf.
        public string FilePath => Model?.FilePath;

        public string ProjectName
        {
            get => _projectName;
            set
            {
                if (_projectName != value)
                {
                    _projectName = value;
                    IsProjectNameUserDefined = true;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(ProjectSavePath));
                }
            }
        }

        public bool IsProjectNameUserDefined { get; set; }

        public string ProjectSaveDirectory
        {
            get => _projectSaveDirectory;
            set
            {
                if (_projectSaveDirectory != value)
                {
                    _projectSaveDirectory = value;
                    NotifyPropertyChanged();
                    NotifyPropertyChanged(nameof(ProjectSavePath));
                }
            }
        }

        /// Where the new project is saved: directory\name\name + extension of the template.
        public string ProjectSavePath
        {
            get
            {
                string extension = string.IsNullOrEmpty(FilePath) ? string.Empty : System.IO.Path.GetExtension(FilePath);
                return System.IO.Path.Combine(ProjectSaveDirectory ?? string.Empty, ProjectName ?? string.Empty, (ProjectName ?? string.Empty) + extension);
            }
        }

        /// "Title", or "Title N" with the first N whose folder does not exist yet in the save directory.
        public string CalculateIncrementedProjectName()
        {
            string baseName = string.IsNullOrEmpty(Title) ? "Project" : Title;
            string name = baseName;
            for (int i = 2; !string.IsNullOrEmpty(_projectSaveDirectory) && System.IO.Directory.Exists(System.IO.Path.Combine(_projectSaveDirectory, name)); i++)
            {
                name = baseName + " " + i.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            return name;
        }

        protected virtual void OnOpenLeaf(object parameter)
        {
            CreateProjectAsync().IgnoreAwait();
        }

        protected virtual Task CreateProjectAsync() => Task.CompletedTask;
    }
}

namespace NationalInstruments.Shell.Launcher.View
{
    /// View model of a featured content entry: shows it and opens it.
    public partial class FeaturedContentEntryViewModel
    {
        private static readonly List<string> _opened = new List<string>();

        public FeaturedContentEntryViewModel(FeaturedContentEntry content)
        {
            Content = content;
        }

        public FeaturedContentEntry Content { get; }

        public virtual string OpenFeaturedContentButtonText => "Open";

        protected virtual void DoOpenFeaturedContent(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            string link = (Content as WebFeaturedContentEntry)?.Link?.ToString() ?? Content?.EntryIdentifier;
            lock (_opened)
            {
                _opened.Add(link);
            }

            System.Diagnostics.Trace.WriteLine("Featured content requested: " + link);
        }
    }

    /// The control that opens a create-project leaf: project name box and location.
    public partial class CreateLauncherLeafOpenControl : System.Windows.Controls.Control
    {
        protected System.Windows.Controls.TextBox ProjectNameTextBox { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ProjectNameTextBox = GetTemplateChild("PART_ProjectNameTextBox") as System.Windows.Controls.TextBox;
        }
    }

    /// The launcher (lobby) control of the application window.
    public partial class LauncherControl : System.Windows.Controls.Control
    {
        public ICompositionHost Host { get; private set; }

        public static PlatformVisual Create(ICompositionHost host) => PlatformVisual.CastToVisual(new LauncherControl { Host = host });
    }

    /// The launcher's control styles.
    public partial class DefaultLauncherControls : System.Windows.ResourceDictionary
    {
    }
}

namespace NationalInstruments.Shell.Launcher.ViewModel
{
    /// Content of the evaluation banner: where the editions are compared.
    public partial class EvaluationBannerContentProvider
    {
        public EvaluationBannerContentProvider(ICompositionHost host, Uri compareEditionsUri)
        {
            Host = host;
        }

        public ICompositionHost Host { get; }
    }
}
