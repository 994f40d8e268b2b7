/*
 * Reads and writes application environment settings kept in an XML system-storage document and
 * exposes each setting as a typed property. Each property finds a category node by a fixed GUID,
 * reads a named value from it, and returns a hard-coded default when the node or value is absent.
 * Setters compare against the current value and mark the instance dirty only on a change, and Save
 * writes back only dirty, non-in-memory state. A lazily built process-wide instance loads the
 * file, creating it from an embedded resource when needed and recovering from a bad file. The file
 * also holds a MEF-exported factory that returns a fixed list of featured-content entries.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.VeriStand.Internal;
using DirectoryUtilities = NationalInstruments.VeriStand.Internal.DirectoryUtilities;
using NationalInstruments.VeriStand.SystemStorage;
using System.ComponentModel.Composition;
using System.Reflection;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Shell.Launcher.Model;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Class to access environment settings serialized to disk.
    /// </summary>
    public class VeriStandEnvironmentSettings
    {
        #region Settings IDs
        /// <summary>
        /// GUIDs of the category nodes inside the settings document; every property lookup starts
        /// with FindNodeMatchGUID on one of these, so they must match the node IDs in the stored
        /// XML.
        /// </summary>
        private const string CalibrationSettingsId = "FD7ED571-FD54-4df7-A23A-FA5C8FE28572";
        private const string WorkspaceSettingsId = "94e076db-2557-4494-88f5-416720f02998";
        private const string PortSettingsId = "b2c54b3e-64b1-4c42-be63-876157dbf69c";
        #endregion
        #region Private members
        /// <summary>
        /// Never null after construction; all getters and setters go through its Item tree with
        /// null-conditionals, so a document without a root Item yields defaults instead of
        /// throwing.
        /// </summary>
        private readonly DocumentType _document;
        /// <summary>
        /// Set by any setter that sees a changed value and by ResetToDefaults; Save writes only
        /// while it is true and clears it after a successful write.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Shared message text used whenever loading fails and the code falls back to recovery or
        /// defaults.
        /// </summary>
        internal const string InternalLoadingErrorMessage = "Error loading VeriStandEnvironmentSettings";	
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="document"></param>
        private VeriStandEnvironmentSettings(DocumentType document)
        {
            // Create always passes a document, but a null here is replaced with an empty one so
            // the null-conditional chains below never see a null _document.
            if (document == null)
            {
                document = new DocumentType();
            }
            _document = document;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Determines how to handle a mapped calibration if it is applied to an unmapped
        /// channel
        /// </summary>
        public UnmappedCalibrationHandling UnmappedCalibrationHandling
        {
            get
            {
                // A missing category node or root Item makes setting null, and the read below is
                // then skipped.
                var setting = _document.Item?.FindNodeMatchGUID(CalibrationSettingsId);
                // Starts at 0 so that when the node is missing the call is skipped and the
                // property maps to the enum member with value 0.
                int value = 0;
                setting?.GetI32Property("Unmapped Calibration", out value);
                // The stored integer is cast without range checking, so a stored 1 becomes the
                // enum member whose value is 1.
                return (UnmappedCalibrationHandling)value;
            }
            set
            {
                // Reads back through the getter so an unchanged value leaves the dirty flag alone
                // and avoids a needless write.
                if (UnmappedCalibrationHandling != value)
                {
                    _dirty = true;
                    var setting = _document.Item?.FindNodeMatchGUID(CalibrationSettingsId);
                    setting?.SetI32Property("Unmapped Calibration", (int)value);
                }
            }
        }

        /// <summary>
        /// Determines if the control properties window is shown when new items are dragged onto the profile during configuration.
        /// If True, shows the window.
        /// </summary>
        public bool ShowControlPropertiesOnDrop
        {
            // Defaults to true, so the properties window shows on drop until a stored false is
            // found.
            get { return GetBooleanProperty(WorkspaceSettingsId, "Configuration Dialog", true); }
            set { SetBooleanProperty(WorkspaceSettingsId, "Configuration Dialog", true, value); }
        }

        /// <summary>
        /// Determines if the ESC key exits the application.
        /// If True, the application is exited.
        /// </summary>
        public bool ExitWithEscapeKey
        {
            // Defaults to false, so Escape does not exit unless the stored value says so.
            get { return GetBooleanProperty(WorkspaceSettingsId, "Escape", false); }
            set { SetBooleanProperty(WorkspaceSettingsId, "Escape", false, value); }
        }

        /// <summary>
        /// The address value to which the system deifnition is deployed if the
        /// target is a Real-Time target and live data broadcast is enabled.
        /// </summary>
        public string MulticastAddress
        {
            get
            {
                var setting = _document.Item?.FindNodeMatchGUID(PortSettingsId);
                string value = "234.0.0.110";
                // Returns the literal default rather than value when the read fails, because the
                // out parameter may have been overwritten by the failed call.
                if (setting == null || !setting.GetStringProperty("Multicast Address", out value))
                {
                    return "234.0.0.110";
                }
                return value;
            }
            set
            {
                // Same change check as the other setters: equal strings do not mark the instance
                // dirty.
                if (MulticastAddress != value)
                {
                    _dirty = true;
                    var setting = _document.Item?.FindNodeMatchGUID(PortSettingsId);
                    setting?.SetStringProperty("Multicast Address", value);
                }
            }
        }

        /// <summary>
        /// The value of the port which the system definition is deployed to.
        /// </summary>
        public ushort DirectLocalPort
        {
            // Each port property passes its own default both to the getter and setter, so the
            // setter's change check compares against the same fallback the getter returns.
            get { return GetU16Property(PortSettingsId, "Direct Local Port", 56441); }
            set { SetU16Property(PortSettingsId, "Direct Local Port", 56441, value); }
        }

        /// <summary>
        /// The value of the port to which the engine listens to for communication with the workspace.
        /// </summary>		
        public ushort MulticastPort
        {
            get { return GetU16Property(PortSettingsId, "Port", 56432); }
            set { SetU16Property(PortSettingsId, "Port", 56432, value); }
        }

        /// <summary>
        /// The port to which the Real Time target broadcasts live telemetry data if the definition is deployed
        /// using live telemetry broadcast.
        /// </summary>
        public ushort MulticastLocalPort
        {
            get { return GetU16Property(PortSettingsId, "Local Port", 56431); }
            set { SetU16Property(PortSettingsId, "Local Port", 56431, value); }
        }

        /// <summary>
        /// The time-to-live value for multicast packets.
        /// </summary>
        public ushort MulticastTTL
        {
            // A default of 0 is returned when no TTL is stored in the port category.
            get { return GetU16Property(PortSettingsId, "TTL", 0); }
            set { SetU16Property(PortSettingsId, "TTL", 0, value); }
        }

        /// <summary>
        /// Shared reader for unsigned 16-bit settings: returns the stored value only when the
        /// category node exists and GetU16Property reports success, otherwise the given default.
        /// </summary>
        private ushort GetU16Property(string categoryId, string propertyName, ushort defaultValue)
        {
            var setting = _document.Item?.FindNodeMatchGUID(categoryId);
            ushort value = defaultValue;
            // The explicit return of defaultValue matters because a failed out read may leave
            // value changed.
            if (setting == null || !setting.GetU16Property(propertyName, out value))
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Writes only on change; the caller must pass the same default the getter uses, or the
        /// change check compares against the wrong fallback.
        /// </summary>
        private void SetU16Property(string categoryId, string propertyName, ushort defaultValue, ushort value)
        {
            // Example: with no Direct Local Port stored, setting 56441 reads back the default
            // 56441, finds them equal, and neither writes nor marks dirty.
            if (value != GetU16Property(categoryId, propertyName, defaultValue))
            {
                _dirty = true;
                var setting = _document.Item?.FindNodeMatchGUID(categoryId);
                setting?.SetU16Property(propertyName, value);
            }
        }

        /// <summary>
        /// Boolean counterpart of GetU16Property with the same fallback rules.
        /// </summary>
        private bool GetBooleanProperty(string categoryId, string propertyName, bool defaultValue)
        {
            var setting = _document.Item?.FindNodeMatchGUID(categoryId);
            bool value = defaultValue;
            if (setting == null || !setting.GetBooleanProperty(propertyName, out value))
            {
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Boolean counterpart of SetU16Property; setting a value equal to the current or default
        /// value is a no-op.
        /// </summary>
        private void SetBooleanProperty(string categoryId, string propertyName, bool defaultValue, bool value)
        {
            if (value != GetBooleanProperty(categoryId, propertyName, defaultValue))
            {
                _dirty = true;
                var setting = _document.Item?.FindNodeMatchGUID(categoryId);
                setting?.SetBooleanProperty(propertyName, value);
            }
        }

        #endregion

        #region Factories

        /// <summary>
        /// The process wide global default settings.
        /// </summary>
        public static string EnvironmentSettingsPath { get; internal set; } =
            DirectoryUtilities.CommonApplicationData + @"\Environment Settings\Data Storage\Data Environment Settings.xml";

        /// <summary>
        /// When true, Save skips writing to disk even if settings changed, while reads and writes
        /// in memory still work.
        /// </summary>
        internal static bool InMemoryOnly { get; set; } = false;

        /// <summary>
        /// Create runs on the first access of Instance, so EnvironmentSettingsPath must be set
        /// before then; later changes to the path do not reload the singleton.
        /// </summary>
        private static readonly Lazy<VeriStandEnvironmentSettings> _singleton
            = new Lazy<VeriStandEnvironmentSettings>(Create);

        /// <summary>
        /// Provides a singleton accessor via thread-safe lazy initialization.
        /// </summary>
        public static VeriStandEnvironmentSettings Instance => _singleton.Value;

        /// <summary>
        /// Factory method to create an instance of the EnvironmentSettings
        /// </summary>
        internal static VeriStandEnvironmentSettings Create()
        {
            return Create(EnvironmentSettingsPath);
        }

        /// <summary>
        /// Always returns an instance: load failures go through up to three attempts, and a caught
        /// exception still yields settings backed by whatever the document holds, where the getters
        /// fall back to defaults.
        /// </summary>
        internal static VeriStandEnvironmentSettings Create(string filePath)
        {
            string errDetail;
            DocumentType document = new DocumentType();
            try
            {
                // A missing file is first seeded from the embedded default settings so the load
                // below has something to read.
                CreateEnvironmentSettingsFileIfNecessary(filePath);
                string xsdUri = @"pack://application:,,,/NationalInstruments.VeriStand.SystemStorage;component/System Definition.xsd";
                // The XML is validated against the system definition schema packed as a resource;
                // a file that fails loading or validation takes the recovery path.
                if (!document.LoadSystemStorageFile(filePath, xsdUri, out errDetail))
                {
                    // Deletion errors are swallowed, so a file that cannot be removed just makes
                    // the retry load the same content.
                    TryDelete(filePath);

                    // recover from corrupt file
                    CreateEnvironmentSettingsFileIfNecessary(filePath);
                    // Second attempt on a freshly recreated default file.
                    if (!document.LoadSystemStorageFile(filePath, xsdUri, out errDetail))
                    {
                        // Logged before the last fallback, so a failure here is reported even if
                        // the temp-file load then succeeds.
                        Log.ReportErrorInternal(InternalLoadingErrorMessage);

                        // unable to recover, fallback to defaults
                        filePath = LongPath.GetTempFileName();
                        // Writes the default settings to a new temporary file so the application
                        // can still start with defaults when the configured location is unusable.
                        CreateEnvironmentSettingsFile(filePath);
                        if (!document.LoadSystemStorageFile(filePath, xsdUri, out errDetail))
                        {
                            // Caught by the handler below when ShouldExceptionBeCaught allows it,
                            // so it ends up logged and an instance is still returned.
                            throw new InvalidOperationException(errDetail);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                // Only exceptions approved by ShouldExceptionBeCaught are logged here; others
                // propagate out of Create, and so out of Instance.
                Log.ReportErrorInternal(ex, InternalLoadingErrorMessage);
            }

            return new VeriStandEnvironmentSettings(document);
        }

        /// <summary>
        /// Best-effort delete; errors passing ShouldExceptionBeCaught are discarded.
        /// </summary>
        private static void TryDelete(string filePath)
        {
            try
            {
                LongPathFile.Delete(filePath);
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
            }
        }

        /// <summary>
        /// Keeps an existing file untouched, even a damaged one; Create deletes damaged files first
        /// before calling this again.
        /// </summary>
        private static void CreateEnvironmentSettingsFileIfNecessary(string filePath)
        {
            if (!LongPathFile.Exists(filePath))
            {
                CreateEnvironmentSettingsFile(filePath);
            }
        }

        /// <summary>
        /// Overwrites or creates the file with the embedded default settings; errors passing
        /// ShouldExceptionBeCaught are swallowed, and the following load then reports the failure.
        /// </summary>
        private static void CreateEnvironmentSettingsFile(string filePath)
        {
            try
            {
                // The target folder may not exist on first run, so it is created before the file
                // is opened.
                LongPathDirectory.CreateDirectory(LongPath.GetDirectoryName(filePath));
                // The resource is looked up by its manifest name in the assembly that calls this
                // method, so the name must match the embedded resource exactly.
                using (var resourceStream = Assembly.GetCallingAssembly().GetManifestResourceStream(@"NationalInstruments.VeriStand.Resources.Data Environment Settings.xml"))
                using (var fileStream = LongPathFile.Create(filePath))
                {
                    // Copies the default XML byte for byte; both streams are disposed by the using
                    // blocks even if the copy throws.
                    resourceStream.CopyTo(fileStream);
                }
            }
            catch (Exception ex) when (ex.ShouldExceptionBeCaught())
            {
                // nothing more can be done...
            }
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Saves the document to the default disk location.
        /// Usually called when the application is written to disk.
        /// </summary>
        public bool Save()
        {
            bool result = false;
            // Nothing is written when no setter changed a value or when in-memory mode is on.
            if (_dirty && !InMemoryOnly)
            {
                string errDetail;
                // Writes the document back through its own save routine; errDetail carries the
                // reason on failure.
                result = _document.SaveSystemStorageFile(out errDetail);
                if (!result)
                {
                    Log.ReportErrorInternal(errDetail, "Failure to save EnvironmentSettings");
                    // The dirty flag stays set on failure, so a later Save retries the write.
                    return false;
                }
                _dirty = false;
            }
            // True only when a write was attempted and succeeded; false both for a failed write
            // and for having nothing to save.
            return result;
        }

        /// <summary>
        /// Resets VeriStand Environment settings to default values.
        /// </summary>
        public void ResetToDefaults()
        {
            // Breadth-first walk over every node in the settings tree; a missing root Item leaves
            // the iterator null and the loop never runs.
            var iterator = _document.Item?.BFSEnumerator;
            while (iterator?.MoveNext() == true)
            {
                // Removing every stored property makes each getter fall back to its hard-coded
                // default.
                iterator.Current.ClearProperties();
            }
            // Forced dirty so Save writes the cleared document even if no setter ran; in-memory
            // mode still suppresses the write.
            _dirty = true;
            Save();
        }

        #endregion
    }

    /// <summary>
    /// Shared creation policy means the composition container hands out one instance of this
    /// factory.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IFeaturedContentFactory))]
    internal class VeriStandFeaturedContentFactory : IFeaturedContentFactory
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Event raises cannot be recognized by Code Analysis.")]
        event EventHandler IFeaturedContentFactory.FeaturedContentChanged
        {
            // Handlers are discarded, so subscribers are never notified; the list changes only if
            // consumers call CreateFeaturedContentEntriesAsync again.
            add { }
            remove { }
        }

        /// <summary>
        /// Builds ten entries synchronously in a fixed display order and wraps them in an already
        /// completed task; the host is used only to read the feature set.
        /// </summary>
        public System.Threading.Tasks.Task<IEnumerable<FeaturedContentEntry>> CreateFeaturedContentEntriesAsync(
            NationalInstruments.Composition.ICompositionHost host)
        {
            // Each entry takes a localized title, a localized description, a target, and a string
            // ID that identifies the entry.
            var entries = new List<FeaturedContentEntry>
            {
                new ChmFeaturedContentEntry(
                    Resources.LocalizedStrings.FeaturedContent_GettingStartedTitle,
                    Resources.LocalizedStrings.FeaturedContent_GettingStartedDescription,
                    ContextualHelp.HelpCommonHelpers.CreateChmHelpLink("nivshelp.chm", "manual-overview.html"),
                    "VeriStand.FeaturedContent.GettingStarted")
            };

            // Supplies the display name and version string used only by the what's-new entry.
            var featureSet = VeriStandApplicationFeatureSet.FromHost(host);
            // Fills the localized description's placeholders with the display name and version
            // string, formatted with the current culture.
            var whatIsNewDescription = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.LocalizedStrings.FeaturedContent_WhatIsNewDescription, featureSet.ApplicationDisplayName, featureSet.VersionString);
            entries.Add(new ChmFeaturedContentEntry(
                Resources.LocalizedStrings.FeaturedContent_WhatIsNewTitle,
                whatIsNewDescription,
                ContextualHelp.HelpCommonHelpers.CreateChmHelpLink("nivshelp.chm", "new-features.html"),
                "VeriStand.FeaturedContent.WhatsNew"));

            // Web entries open an external page through a Uri, whereas Chm entries open a topic in
            // the local help file built by CreateChmHelpLink from the file and topic names.
            entries.Add(new WebFeaturedContentEntry(
                Resources.LocalizedStrings.FeaturedContent_LearnHILFundamentalsTitle,
                Resources.LocalizedStrings.FeaturedContent_LearnHILFundamentalsDescription,
                new Uri(@"https://www.vendor.example/en-us/education/courses/hil-fundamentals-course-overview.html"),
                "VeriStand.FeaturedContent.LearnHILFundamentals"));

            entries.Add(new ChmFeaturedContentEntry(
                Resources.LocalizedStrings.FeaturedContent_ConfigAndRunTitle,
                Resources.LocalizedStrings.FeaturedContent_ConfigAndRunDescription,
                ContextualHelp.HelpCommonHelpers.CreateChmHelpLink("nivshelp.chm", "configure-run-project.html"),
                "VeriStand.FeaturedContent.ConfigAndRun"));

            entries.Add(new ChmFeaturedContentEntry(
                Resources.LocalizedStrings.FeaturedContent_ExtendingVeriStandTitle,
                Resources.LocalizedStrings.FeaturedContent_ExtendingVeriStandDescription,
                ContextualHelp.HelpCommonHelpers.CreateChmHelpLink("nivshelp.chm", "add-on.html"),
                "VeriStand.FeaturedContent.ExtendingVeriStand"));

            entries.Add(new WebFeaturedContentEntry(
                Resources.LocalizedStrings.FeaturedContent_HILModelIntegrationTitle,
                Resources.LocalizedStrings.FeaturedContent_HILModelIntegrationDescription,
                new Uri(@"https://www.vendor.example/en-us/videos/hil-model-integration.html"),
                "VeriStand.FeaturedContent.HILModelIntegration"));

            entries.Add(new WebFeaturedContentEntry(
                Resources.LocalizedStrings.FeaturedContent_ReconfigurableHILSimulatorTitle,
                Resources.LocalizedStrings.FeaturedContent_ReconfigurableHILSimulatorDescription,
                new Uri(@"https://www.vendor.example/en-us/case-studies/reconfigurable-hil-simulator.html"),
                "VeriStand.FeaturedContent.ReconfigurableHILSimulator"));

            entries.Add(new WebFeaturedContentEntry(
                Resources.LocalizedStrings.FeaturedContent_ITIOffRoadTitle,
                Resources.LocalizedStrings.FeaturedContent_ITIOffRoadDescription,
                new Uri(@"https://www.vendor.example/en-us/case-studies/off-road-vehicle-simulation.html"),
                "VeriStand.FeaturedContent.ITIOffRoad"));

            entries.Add(new WebFeaturedContentEntry(
                Resources.LocalizedStrings.FeaturedContent_TortalixAvioTitle,
                Resources.LocalizedStrings.FeaturedContent_TortalixAvioDescription,
                new Uri(@"https://www.vendor.example/en-us/case-studies/hardware-in-the-loop-design.html"),
                "VeriStand.FeaturedContent.TortalixAvio"));

            entries.Add(new WebFeaturedContentEntry(
                Resources.LocalizedStrings.FeaturedContent_RalnotraFighterPlaneTitle,
                Resources.LocalizedStrings.FeaturedContent_RalnotraFighterPlaneDescription,
                new Uri(@"https://www.vendor.example/en-us/case-studies/aircraft-testing.html"),
                "VeriStand.FeaturedContent.RalnotraFighterPlane"));

            // The list is returned as the IEnumerable result without awaiting anything.
            return System.Threading.Tasks.Task.FromResult<IEnumerable<FeaturedContentEntry>>(entries);
        }
    }
}
