// Stand-in for NI's editor framework (namespace NationalInstruments.Shell: application start-up, feature set, application
// initializers; and, where the plug-in's usings place them, IApplicationFeatureSet in NationalInstruments.Core,
// PlatformFrameworkResourceKey in NationalInstruments, ITargetScopeService in NationalInstruments.SourceModel.Envoys):
// written from the plug-in's callers; not NI code.
// The start and command-line path (StartupInfo, ApplicationFeatureSet's constructor, services, licence checks and
// PreProcessCommandLineAsync) touches no WPF type; only the members whose signatures the plug-in forces (the splash-screen
// window and the application resource dictionary) name WPF types.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Licensing;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Shell
{
    /// Identity of the application: identifier, display name, version and copyright owner.
    public sealed partial class ApplicationInfo
    {
        public ApplicationInfo(string identifier, string displayName, Version version, int firstReleaseYear, string companyName)
        {
            Identifier = identifier;
            DisplayName = displayName ?? identifier;
            Version = version;
            FirstReleaseYear = firstReleaseYear;
            CompanyName = companyName;
        }

        public string Identifier { get; }
        public string DisplayName { get; }
        public Version Version { get; }
        public int FirstReleaseYear { get; }
        public string CompanyName { get; }

        public string Copyright
        {
            get
            {
                int year = DateTime.Now.Year;
                string years = FirstReleaseYear > 0 && FirstReleaseYear < year ? FirstReleaseYear + "-" + year : year.ToString(System.Globalization.CultureInfo.InvariantCulture);
                return "\u00A9 " + years + " " + CompanyName;
            }
        }
    }

    /// The splash screen shown while the application starts.
    public partial interface ISplashScreen
    {
    }

    /// What the application starts with: readiness, identity, splash screen, and the factories of its feature set and
    /// licensing provider.
    public partial class StartupInfo
    {
        public StartupInfo(CodeReadiness readiness, ApplicationInfo applicationInfo, ISplashScreen splashScreen)
        {
            Readiness = readiness;
            ApplicationInfo = applicationInfo;
        }

        public CodeReadiness Readiness { get; }
        public ApplicationInfo ApplicationInfo { get; }

        public virtual IApplicationFeatureSet CreateFeatureSet() => new ApplicationFeatureSet(this);

        public virtual ILicensingProvider CreateLicensingProvider() => null;

        /// Culture name of the user interface; null keeps the system's.
        public virtual string LanguagePreference => null;

        /// Where the composition looks for components.
        public virtual IEnumerable<ComponentLocation> ComponentPaths => CompositionHost.DefaultComponentLocations;

        /// Called on a background thread to make the splash window; none by default.
        protected virtual System.Windows.Window CreateDynamicSplashScreenOnBackgroundThread() => null;
    }

    /// Whether a composition part is kept.
    public enum FilterResult
    {
        Include,
        Exclude
    }

    /// Describes a storage manager type the application may allow.
    public partial interface IStorageTypeInfo
    {
        string UniqueId { get; }
    }

    /// Describes a tool window type (from its export metadata).
    public partial interface IToolWindowTypeInfo
    {
        string UniqueID { get; }
    }

    /// Wraps the running application object.
    public partial class PlatformApplication
    {
    }

    /// Default application behaviour; applications derive from it and override what they change.
    public partial class ApplicationFeatureSet : IApplicationFeatureSet
    {
        private readonly List<object> _services = new List<object>();
        private ILicensingProvider _licensingProvider;

        public ApplicationFeatureSet(StartupInfo startupInfo)
        {
            StartupInfo = startupInfo;
        }

        public StartupInfo StartupInfo { get; }

        /// The composition host of the application (set by composition).
        [Import(AllowDefault = true, AllowRecomposition = true)]
        public ICompositionHost Host { get; set; }

        public string ApplicationNameIdentifier => StartupInfo?.ApplicationInfo?.Identifier;

        public virtual IEnumerable<string> CommandIdsToRemove { get; } = Enumerable.Empty<string>();
        public virtual IEnumerable<ICommandEx> CommandsToRemove { get; } = Enumerable.Empty<ICommandEx>();

        public virtual string ProjectExtension => ".lvproject";
        public virtual string ProjectFileNamePattern => StringUtilities.MakeFileNameFilter("Project", ProjectExtension);
        public virtual bool SingleProjectOnly => false;
        public virtual bool ShouldRegisterDocumentTypes => false;
        public virtual string ApplicationDisplayName => StartupInfo?.ApplicationInfo?.DisplayName;
        public virtual string VersionString => StartupInfo?.ApplicationInfo?.Version?.ToString();
        public virtual Version BuildNumber => StartupInfo?.ApplicationInfo?.Version;

        /// Where new projects are saved unless the user chose another folder.
        protected virtual string InitialDefaultProjectSaveDirectory => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        #region Services

        public void AttachService(object service)
        {
            if (service != null && !_services.Contains(service))
            {
                _services.Add(service);
            }
        }

        /// The feature set itself and every attached service that is a T.
        public IEnumerable<T> QueryService<T>() where T : class
        {
            if (this is T self)
            {
                yield return self;
            }

            foreach (var service in _services.ToList())
            {
                if (service is T typed)
                {
                    yield return typed;
                }
            }
        }

        #endregion

        #region Licensing

        /// The licensing provider exported by the host, else the one the start-up info makes.
        public ILicensingProvider LicensingProvider =>
            _licensingProvider ?? (_licensingProvider = Host?.GetSharedExportedValueOrDefault<ILicensingProvider>() ?? StartupInfo?.CreateLicensingProvider());

        /// Status of the application's own (core) licence, as the licensing provider answers it (refused without a provider).
        public virtual LicenseStatus CheckApplicationLicenseStatus()
        {
            var provider = LicensingProvider;
            return provider != null ? provider.CheckApplicationLicense() : LicenseStatus.Refused(ApplicationNameIdentifier ?? "Application");
        }

        /// Status of the licence of one feature, as the licensing provider answers it (refused without a provider).
        public virtual LicenseStatus CheckFeatureLicenseStatus(FeatureInfo featureInfo)
        {
            var provider = LicensingProvider;
            return provider != null && featureInfo != null ? provider.CheckFeatureLicense(featureInfo) : LicenseStatus.Refused(featureInfo?.FeatureName ?? "Feature");
        }

        #endregion

        #region Start-up

        public virtual void InitializeApplication(PlatformApplication app)
        {
        }

        public virtual void InitializeApplicationWindow(PlatformVisual rootWindow)
        {
        }

        /// Called with the command line before the shell handles it; true when the application handled it.
        public virtual Task<bool> PreProcessCommandLineAsync(CommandLineArguments arguments) => Task.FromResult(false);

        public virtual System.Windows.ResourceDictionary GetApplicationResources() => null;

        public virtual string GetApplicationString(string identifier) =>
            identifier == PlatformFrameworkResourceKey.ApplicationMainWindowTitle ? ApplicationDisplayName : null;

        public virtual PlatformVisual CreateLauncherControl() => null;

        public virtual void CreateApplicationContent(ICommandPresentationContext context)
        {
        }

        #endregion

        #region Filters

        public virtual FilterResult FilterExport(ComposablePartDefinition part, string exportIdentifier) => FilterResult.Include;

        public virtual void FilterFeatureToggleMetadata(NationalInstruments.FeatureToggles.FilterableFeatureToggleMetadata metadata)
        {
        }

        public virtual bool AllowToolWindow(IToolWindowTypeInfo toolWindowInfo) => true;

        public virtual bool AllowStorageManager(IStorageTypeInfo storageTypeInfo) => true;

        public virtual ProjectSaveFormat GetProjectSaveFormats(IStorageTypeInfo storageTypeInfo) => default(ProjectSaveFormat);

        #endregion

        #region Commands

        /// A command removed by the application is not presented (null); others are presented as they are.
        public virtual ICommandEx PrePresentCommand(ICommandEx command)
        {
            if (command == null || IsRemoved(command))
            {
                return null;
            }

            return command;
        }

        /// Removed commands cannot execute; others are left to their own handlers.
        public virtual bool CanExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled)
        {
            if (command != null && IsRemoved(command))
            {
                handled = true;
                return false;
            }

            return true;
        }

        public virtual void ExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled)
        {
        }

        private bool IsRemoved(ICommandEx command) =>
            (command.UniqueId != null && CommandIdsToRemove.Contains(command.UniqueId)) || CommandsToRemove.Contains(command);

        #endregion

        #region Projects

        public virtual void ProjectLoadComplete(Project project)
        {
        }

        /// Reports a project or file load error; true when the error was shown to the user.
        public virtual bool DisplayLoadError(Exception exception, string fileName, bool isFileLoadError)
        {
            string message = exception?.Message ?? "Unknown error";
            if (!string.IsNullOrEmpty(fileName))
            {
                message = fileName + ": " + message;
            }

            Log.ReportErrorInternal(exception, "Load error: " + message);
            NIMessageBox.Show(message, ApplicationDisplayName ?? "Error");
            return true;
        }

        #endregion
    }

    /// Runs when the application starts and when it shuts down.
    public partial interface IApplicationInitializer
    {
        Task InitializeAsync();
        Task CleanUpAsync();
    }

    /// Application-specific steps of creating, parsing and loading a project.
    public partial interface IProjectInitialization
    {
        void InitializeNewProject(Project project, ProjectCreateInfo projectCreateInfo);
        void InitializeFromCommandLine(Project project, CommandLineArguments arguments);
        void OnProjectParsed(Project project, NationalInstruments.DynamicProperties.IParsableVersionInformation parsedVersionInfo);
        Task OnSourceFileBackgroundLoadCompleteAsync(Project project);
        ITargetScopeService CreateDefaultTarget(Project project);
    }

    public partial interface IProjectInitializationMetadata
    {
        [System.ComponentModel.DefaultValue(0.5f)]
        float Order { get; }
    }

    /// Exports an IProjectInitialization; initializations run in ascending Order.
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportProjectInitializationAttribute : ExportAttribute, IProjectInitializationMetadata
    {
        public ExportProjectInitializationAttribute(float order = 0.5f)
            : base(typeof(IProjectInitialization))
        {
            Order = order;
        }

        public float Order { get; }
    }

    /// Settings of the error and warning (message) window.
    public static partial class MessageWindowHelpers
    {
        public static readonly Guid SourceFileMessageWindowId = new Guid("{3B1D2A7C-6F0E-4B8A-9C55-0D8E2F4A1B61}");

        public const string SourceFileMessageControlTypeHelpId = "NI.MessageWindow:SourceFileMessageControlType";

        /// Whether compiler warnings are shown as adorners on the diagram.
        public static bool ShowCompilerWarningAdorners { get; set; }
    }
}

namespace NationalInstruments
{
    /// Resource keys of the framework (application strings, styles); the type also anchors the framework's resources.
    public static partial class PlatformFrameworkResourceKey
    {
        public const string ApplicationMainWindowTitle = "ApplicationMainWindowTitle";
        public const string DropDownForTitleBarStyle = "DropDownForTitleBarStyle";
    }
}

namespace NationalInstruments.Core
{
    using NationalInstruments.Licensing;

    /// The application's behaviour switches, asked by the shell at start-up and while running.
    public partial interface IApplicationFeatureSet
    {
        string ApplicationDisplayName { get; }
        string VersionString { get; }
        IEnumerable<string> CommandIdsToRemove { get; }
        IEnumerable<ICommandEx> CommandsToRemove { get; }

        void AttachService(object service);
        IEnumerable<T> QueryService<T>() where T : class;

        bool DisplayLoadError(Exception exception, string fileName, bool isFileLoadError);
        Task<bool> PreProcessCommandLineAsync(CommandLineArguments arguments);

        LicenseStatus CheckApplicationLicenseStatus();
        LicenseStatus CheckFeatureLicenseStatus(FeatureInfo featureInfo);
    }
}

namespace NationalInstruments.SourceModel.Envoys
{
    /// The target a project works with (created by IProjectInitialization.CreateDefaultTarget).
    public partial interface ITargetScopeService
    {
    }
}
