// Stand-in for NI's editor framework (namespace NationalInstruments.Composition): written from the plug-in's callers; not NI code.
// The composition host wraps a real MEF CompositionContainer (System.ComponentModel.Composition): parts are found in
// catalogs (assemblies, folders), values can be registered, and the host exports itself as ICompositionHost.
// Work posted to the host (BeginInvoke and kin) runs through the platform dispatcher, which here runs it on the caller's thread.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;

namespace NationalInstruments.Composition
{
    /// The application's composition: it hands out the exported parts and creates objects with their imports satisfied.
    public partial interface ICompositionHost
    {
        bool IsDisposed { get; }

        /// The dispatcher of the host's UI work.
        PlatformDispatcher Dispatcher { get; }

        T GetSharedExportedValue<T>();

        T GetSharedExportedValueOrDefault<T>();

        IEnumerable<T> GetSharedExportedValues<T>();

        IEnumerable<T> GetNonSharedExportedValues<T>();

        IEnumerable<Lazy<T>> GetExports<T>();

        /// A new T whose imports are satisfied from this host.
        T CreateInstance<T>();

        /// The underlying container (for code that must talk to MEF directly).
        CompositionContainer NotPreferredGetCompositionContainer();

        void BeginInvoke(Action action, string description = null);

        void BeginInvoke(AsyncTaskPriority priority, Action action, string description = null);

        void BeginInvokeIfNecessary(Action action, string description = null);

        void BeginInvokeIfNecessary(AsyncTaskPriority priority, Action action, string description = null);

        void InvokeIfNecessary(Action action, string description = null);

        /// True on the host's UI thread.
        bool CheckAccess();

        IEnumerable<T> GetExportedValues<T>();

        /// Adds parts to the composition.
        void AddToComposition(ComposablePartCatalog catalog);

        /// Marks the host busy until the result is disposed.
        IDisposable SetBusy();

        bool AnyBusy();

        /// Shows or hides the side rails of the shell (configuration and palette panes).
        void SetSideRailVisibility(bool leftRailVisible, bool rightRailVisible);

        /// The manager of the host's configuration dialogs.
        ConfigurationDialogManager ConfigurationDialogManager();
    }

    /// Knows every composition host of the process.
    public partial interface ICompositionHostManager
    {
        IEnumerable<ICompositionHost> Hosts { get; }
    }

    /// The hosts made in this process (each host exports it so that parts can find the other hosts).
    public sealed partial class CompositionHostManager : ICompositionHostManager
    {
        private static readonly List<CompositionHost> _hosts = new List<CompositionHost>();

        public IEnumerable<ICompositionHost> Hosts
        {
            get
            {
                lock (_hosts)
                {
                    return _hosts.Where(h => !h.IsDisposed).ToList();
                }
            }
        }

        internal static void Register(CompositionHost host)
        {
            lock (_hosts)
            {
                _hosts.Add(host);
            }
        }

        internal static void Unregister(CompositionHost host)
        {
            lock (_hosts)
            {
                _hosts.Remove(host);
            }
        }
    }

    /// A composition host over a MEF CompositionContainer.
    public partial class CompositionHost : ICompositionHost, IDisposable
    {
        private readonly AggregateCatalog _catalog = new AggregateCatalog();
        private readonly CompositionContainer _container;

        public CompositionHost()
            : this(Enumerable.Empty<ComposablePartCatalog>())
        {
        }

        public CompositionHost(IEnumerable<ComposablePartCatalog> catalogs)
        {
            foreach (var catalog in catalogs ?? Enumerable.Empty<ComposablePartCatalog>())
            {
                _catalog.Catalogs.Add(catalog);
            }

            _container = new CompositionContainer(_catalog, CompositionOptions.IsThreadSafe);
            _container.ComposeExportedValue<ICompositionHost>(this);
            _container.ComposeExportedValue<ICompositionHostManager>(new CompositionHostManager());
            CompositionHostManager.Register(this);
        }

        /// Where components are looked for by default: the folder of the application.
        public static IEnumerable<ComponentLocation> DefaultComponentLocations =>
            new[] { new ComponentLocation(AppContext.BaseDirectory, false, false) };

        /// A host over the parts of the assemblies found in the locations (missing optional folders are skipped). Given the
        /// application's feature set, a part is left out when the feature set excludes one of its exports (FilterExport of
        /// the export's identifier, its UniqueID metadata), as in the editor.
        public static CompositionHost InitializeNew(IEnumerable<ComponentLocation> componentLocations, NationalInstruments.Shell.ApplicationFeatureSet featureSet = null) =>
            new CompositionHost(CreateCatalogs(componentLocations).Select(c => featureSet == null ? c : new FilteredCatalog(c, part => part.ExportDefinitions.All(e =>
                featureSet.FilterExport(part, (e.Metadata.TryGetValue("UniqueID", out var id) ? id : null) as string)
                    == NationalInstruments.Shell.FilterResult.Include))).ToList());

        /// A host over the parts of the given assemblies.
        public static CompositionHost InitializeNew(IEnumerable<Assembly> assemblies) =>
            new CompositionHost((assemblies ?? Enumerable.Empty<Assembly>()).Distinct().Select(CreateCatalog).ToList());

        /// Catalogs of the assemblies (*.dll) in the locations.
        public static IEnumerable<ComposablePartCatalog> CreateCatalogs(IEnumerable<ComponentLocation> componentLocations)
        {
            var files = new List<string>();
            foreach (var location in componentLocations ?? Enumerable.Empty<ComponentLocation>())
            {
                if (string.IsNullOrEmpty(location?.Path) || !Directory.Exists(location.Path))
                {
                    if (location != null && !location.Optional)
                    {
                        throw new DirectoryNotFoundException("Component folder not found: " + location.Path);
                    }

                    continue;
                }

                var option = location.Recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                files.AddRange(Directory.EnumerateFiles(location.Path, "*.dll", option).Select(Path.GetFullPath));
            }

            var catalogs = new List<ComposablePartCatalog>();
            foreach (var file in files.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                Assembly assembly;
                try
                {
                    var name = AssemblyName.GetAssemblyName(file);
                    assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => AssemblyName.ReferenceMatchesDefinition(a.GetName(), name))
                        ?? Assembly.LoadFrom(file);
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is FileNotFoundException)
                {
                    continue;
                }

                catalogs.Add(CreateCatalog(assembly));
            }

            return catalogs;
        }

        /// A catalog of the types of the assembly that can be inspected here (types that need assemblies that cannot be
        /// loaded, e.g. WPF on a machine without it, are left out).
        public static ComposablePartCatalog CreateCatalog(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }

            return new TypeCatalog(types.Where(CanInspect));
        }

        private static bool CanInspect(Type type)
        {
            try
            {
                if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
                {
                    return false;
                }

                type.GetCustomAttributes(true);
                foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    // Only the members that MEF reads (imports and exports) must be inspectable.
                    if (!member.GetCustomAttributes(true).Any(a => a is ImportAttribute || a is ImportManyAttribute || a is ExportAttribute || a is ImportingConstructorAttribute))
                    {
                        continue;
                    }

                    switch (member)
                    {
                        case PropertyInfo property:
                            _ = property.PropertyType;
                            break;
                        case FieldInfo field:
                            _ = field.FieldType;
                            break;
                        case MethodBase method:
                            foreach (var parameter in method.GetParameters())
                            {
                                _ = parameter.ParameterType;
                                parameter.GetCustomAttributes(true);
                            }

                            break;
                    }
                }

                return true;
            }
            catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException || e is FileLoadException || e is BadImageFormatException
                                      || e is NotSupportedException || e is MissingMethodException || e is TypeInitializationException)
            {
                return false;
            }
        }

        private readonly ConfigurationDialogManager _configurationDialogManager = new ConfigurationDialogManager();
        private int _busyCount;

        public bool IsDisposed { get; private set; }

        public PlatformDispatcher Dispatcher => PlatformDispatcher.UIDispatcher;

        public bool CheckAccess() => Dispatcher.CheckAccess();

        public IDisposable SetBusy()
        {
            System.Threading.Interlocked.Increment(ref _busyCount);
            return new BusyToken(this);
        }

        public bool AnyBusy() => System.Threading.Volatile.Read(ref _busyCount) > 0;

        private sealed partial class BusyToken : IDisposable
        {
            private CompositionHost _host;

            public BusyToken(CompositionHost host)
            {
                _host = host;
            }

            public void Dispose()
            {
                var host = System.Threading.Interlocked.Exchange(ref _host, null);
                if (host != null)
                {
                    System.Threading.Interlocked.Decrement(ref host._busyCount);
                }
            }
        }

        public void SetSideRailVisibility(bool leftRailVisible, bool rightRailVisible)
        {
        }

        public ConfigurationDialogManager ConfigurationDialogManager() => _configurationDialogManager;

        /// Adds parts to the composition.
        public void AddToComposition(ComposablePartCatalog catalog)
        {
            if (catalog != null)
            {
                _catalog.Catalogs.Add(catalog);
            }
        }

        /// Registers an object as the export of contract T.
        public void AddExportedValue<T>(T value) => _container.ComposeExportedValue(value);

        public T GetSharedExportedValue<T>() => _container.GetExportedValue<T>();

        public T GetSharedExportedValueOrDefault<T>() => _container.GetExportedValueOrDefault<T>();

        public IEnumerable<T> GetSharedExportedValues<T>() => _container.GetExportedValues<T>();

        public IEnumerable<T> GetNonSharedExportedValues<T>() => _container.GetExportedValues<T>();

        public IEnumerable<T> GetExportedValues<T>() => _container.GetExportedValues<T>();

        public IEnumerable<Lazy<T>> GetExports<T>() => _container.GetExports<T>();

        public T CreateInstance<T>()
        {
            var type = typeof(T);
            var importingConstructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(c => c.IsDefined(typeof(ImportingConstructorAttribute), false));
            T instance;
            if (importingConstructor != null)
            {
                var arguments = importingConstructor.GetParameters().Select(p => GetExportedValueOfType(p.ParameterType)).ToArray();
                instance = (T)importingConstructor.Invoke(arguments);
            }
            else
            {
                instance = (T)Activator.CreateInstance(type, true);
            }

            SatisfyImports(instance);
            return instance;
        }

        /// Satisfies the imports of an object made outside the composition.
        public void SatisfyImports(object instance)
        {
            if (instance != null && HasImports(instance.GetType()))
            {
                _container.SatisfyImportsOnce(AttributedModelServices.CreatePart(instance));
            }
        }

        private static bool HasImports(Type type) =>
            type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .Any(m => (m is PropertyInfo || m is FieldInfo) && (m.IsDefined(typeof(ImportAttribute), true) || m.IsDefined(typeof(ImportManyAttribute), true)));

        private object GetExportedValueOfType(Type type)
        {
            var contract = AttributedModelServices.GetContractName(type);
            var export = _container.GetExports(new ContractBasedImportDefinition(
                contract, AttributedModelServices.GetTypeIdentity(type), null, ImportCardinality.ExactlyOne, false, false, CreationPolicy.Any)).Single();
            return export.Value;
        }

        public CompositionContainer NotPreferredGetCompositionContainer() => _container;

        public void BeginInvoke(Action action, string description = null) =>
            Dispatcher.BeginInvoke(PlatformDispatcher.AsyncOperationAlwaysValid, action, description);

        public void BeginInvoke(AsyncTaskPriority priority, Action action, string description = null) => BeginInvoke(action, description);

        public void BeginInvokeIfNecessary(Action action, string description = null) =>
            Dispatcher.BeginInvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, action);

        public void BeginInvokeIfNecessary(AsyncTaskPriority priority, Action action, string description = null) => BeginInvokeIfNecessary(action, description);

        public void InvokeIfNecessary(Action action, string description = null) =>
            Dispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, action);

        public void Dispose()
        {
            if (!IsDisposed)
            {
                IsDisposed = true;
                CompositionHostManager.Unregister(this);
                _container.Dispose();
                _catalog.Dispose();
            }
        }
    }

    /// How a configuration dialog is shown.
    public enum ConfigurationDialogMode
    {
        Modal,
        OkayCancel
    }

    /// Shows configuration content in a dialog. Without a UI here, showing one does nothing.
    public sealed partial class ConfigurationDialogManager
    {
        public void ShowConfigurationWindow(
            ConfigurationDialogMode mode,
            object content,
            string title,
            object owner,
            Action onOk,
            Action onCancel,
            Func<ICommandParameter, ICompositionHost, NationalInstruments.Shell.DocumentEditSite, bool> canOk)
        {
        }
    }

    /// The name of a part (e.g. of a tool window type).
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class NameAttribute : Attribute
    {
        public NameAttribute(string name)
        {
            Name = name;
        }

        public NameAttribute(Type type)
            : this(type?.Name)
        {
        }

        public string Name { get; }
    }

    /// Imports the host's shared instance of the contract (the type of the member or parameter).
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed partial class SharedImportAttribute : ImportAttribute
    {
        public SharedImportAttribute()
        {
            RequiredCreationPolicy = CreationPolicy.Any;
        }
    }
}
