// Stand-in for NI's editor framework (namespace NationalInstruments.FeatureToggles): written from the plug-in's callers; not NI code.
// A feature toggle is exposed by a provider class ([ExposeFeatureToggle] on it) with the code readiness of the feature.
// A toggle is on when the application's readiness is not above the readiness the toggle is enabled at, unless it was set
// explicitly. The application can adjust each toggle's metadata (FilterFeatureToggleMetadata) before it is first read.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using NationalInstruments.Core;

namespace NationalInstruments.FeatureToggles
{
    /// Exposes a feature toggle on a provider class.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class ExposeFeatureToggleAttribute : Attribute
    {
        public ExposeFeatureToggleAttribute(string category, string description, string featureName, CodeReadiness readiness)
        {
            Category = category;
            Description = description;
            FeatureName = featureName;
            Readiness = readiness;
        }

        public string Category { get; }
        public string Description { get; }
        public string FeatureName { get; }
        public CodeReadiness Readiness { get; }
    }

    /// Exports a feature toggles provider so that the application finds its toggles.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportFeatureTogglesAttribute : ExportAttribute
    {
        public ExportFeatureTogglesAttribute()
            : base(typeof(FeatureTogglesProvider))
        {
        }
    }

    /// The metadata of one toggle, as the application may adjust it.
    public sealed partial class FilterableFeatureToggleMetadata
    {
        public FilterableFeatureToggleMetadata(string featureName, string category, string description, CodeReadiness readiness)
        {
            FeatureName = featureName;
            Category = category;
            Description = description;
            EnabledAtReadiness = readiness;
            UserVisibleAtReadiness = readiness;
        }

        public string FeatureName { get; }
        public string Category { get; }
        public string Description { get; }

        /// The toggle is on while the application's readiness is at or below this level.
        public CodeReadiness EnabledAtReadiness { get; set; }

        /// The toggle is shown to users while the application's readiness is at or below this level.
        public CodeReadiness UserVisibleAtReadiness { get; set; }
    }

    /// The registry of feature toggles: their metadata, explicit settings and the application's readiness.
    public static partial class FeatureToggleSupport
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, FilterableFeatureToggleMetadata> _metadata = new Dictionary<string, FilterableFeatureToggleMetadata>(StringComparer.Ordinal);
        private static readonly Dictionary<string, bool> _overrides = new Dictionary<string, bool>(StringComparer.Ordinal);
        private static readonly HashSet<Type> _providers = new HashSet<Type>();
        private static Action<FilterableFeatureToggleMetadata> _filter;
        private static CodeReadiness _applicationReadiness = CodeReadiness.Production;

        /// Reads the toggles exposed by a provider type.
        public static void RegisterProvider(Type providerType)
        {
            if (providerType == null)
            {
                return;
            }

            lock (_lock)
            {
                if (!_providers.Add(providerType))
                {
                    return;
                }

                foreach (var expose in providerType.GetCustomAttributes<ExposeFeatureToggleAttribute>(false))
                {
                    if (expose.FeatureName != null && !_metadata.ContainsKey(expose.FeatureName))
                    {
                        var metadata = new FilterableFeatureToggleMetadata(expose.FeatureName, expose.Category, expose.Description, expose.Readiness);
                        _filter?.Invoke(metadata);
                        _metadata.Add(expose.FeatureName, metadata);
                    }
                }
            }
        }

        public static FilterableFeatureToggleMetadata GetMetadata(string featureName)
        {
            lock (_lock) return featureName != null && _metadata.TryGetValue(featureName, out var m) ? m : null;
        }

        /// Whether the feature is on: its explicit setting, else its readiness against the application's.
        public static bool IsFeatureEnabled(string featureName)
        {
            lock (_lock)
            {
                if (featureName == null)
                {
                    return false;
                }

                if (_overrides.TryGetValue(featureName, out var value))
                {
                    return value;
                }

                return _metadata.TryGetValue(featureName, out var metadata) && _applicationReadiness <= metadata.EnabledAtReadiness;
            }
        }
    }

    /// The current value of one toggle.
    public sealed partial class FeatureToggleValueCache
    {
        public FeatureToggleValueCache(string featureName)
        {
            FeatureName = featureName;
        }

        public string FeatureName { get; }

        public bool IsEnabled => FeatureToggleSupport.IsFeatureEnabled(FeatureName);
    }

    /// Base of the classes that expose feature toggles (the contract of [ExportFeatureToggles]).
    public abstract partial class FeatureTogglesProvider
    {
        /// The toggles this provider exposes.
        public IEnumerable<FilterableFeatureToggleMetadata> FeatureToggles
        {
            get
            {
                FeatureToggleSupport.RegisterProvider(GetType());
                return GetType().GetCustomAttributes<ExposeFeatureToggleAttribute>(false)
                    .Select(e => FeatureToggleSupport.GetMetadata(e.FeatureName)).Where(m => m != null).ToList();
            }
        }
    }

    /// Base of a provider of feature toggles; T is the provider class that carries the [ExposeFeatureToggle] attributes.
    public abstract partial class FeatureTogglesProvider<T> : FeatureTogglesProvider
        where T : FeatureTogglesProvider<T>
    {
        protected static FeatureToggleValueCache CreateFeatureToggleValueCache(string featureName)
        {
            FeatureToggleSupport.RegisterProvider(typeof(T));
            return new FeatureToggleValueCache(featureName);
        }
    }
}
