/*
 * Base class for preference pages backed by the VeriStandEnvironmentSettings singleton. Setting
 * Host loads the page from the stored settings, and canceling reloads it the same way. Committing
 * saves the settings; resetting restores defaults and reloads the page. Both commit and reset ask
 * the legacy project service, when it can be reached, to reload preferences without waiting.
 * Subclasses fill InitializeFromSettings and may use RestartLegacyProjectAsync.
 */
using System;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// A <see cref="UserPreferencesPage" /> that will handle getting and setting settings in the
    /// <see cref="VeriStandEnvironmentSettings" /> class.
    /// </summary>
    public abstract class VeriStandEnvironmentSettingsPreferencesPage : UserPreferencesPage
    {
        private ICompositionHost _host;

        /// <summary>
        /// The composition host under which to operate.
        /// </summary>
        public ICompositionHost Host
        {
            get => _host;
            // Setting the host immediately reloads the page through OnHostSet, so a subclass's
            // controls must exist before Host is assigned.
            internal set
            {
                _host = value;
                OnHostSet();
            }
        }

        /// <summary>
        /// Called when host is set.
        /// </summary>
        protected virtual void OnHostSet()
        {
            InitializeFromSettings();
        }

        /// <summary>
        /// Initializes the page with settings from <see cref="EnvironmentSettings" />.
        /// </summary>
        protected abstract void InitializeFromSettings();

        /// <summary>
        /// Gets the <see cref="VeriStandEnvironmentSettings" />.
        /// </summary>
        public VeriStandEnvironmentSettings EnvironmentSettings => VeriStandEnvironmentSettings.Instance;

        /// <summary>
        /// Discards unsaved edits by reloading the controls from the stored settings.
        /// </summary>
        public override void CancelChanges()
        {
            InitializeFromSettings();
        }

        public override UserPreferencesChangeResults CommitChanges()
        {
            EnvironmentSettings.Save();
            if (VeriStandInterop.CanConnectToLegacyProjectService(Host))
            {
                VeriStandInterop.GetLegacyProjectService(Host).ForceLabVIEWtoReloadPreferencesAsync().IgnoreAwait(nameof(CommitChanges));
            }
            // Always reports that no preference was affected, whatever changed.
            return UserPreferencesChangeResults.NoPreferenceEffected;
        }

        public override void NotifyResetDefaults()
        {
            // Defaults are restored before the reload, so the page shows the default values.
            EnvironmentSettings.ResetToDefaults();
            InitializeFromSettings();
            if (VeriStandInterop.CanConnectToLegacyProjectService(Host))
            {
                VeriStandInterop.GetLegacyProjectService(Host).ForceLabVIEWtoReloadPreferencesAsync().IgnoreAwait(nameof(NotifyResetDefaults));
            }
        }

        protected async Task RestartLegacyProjectAsync()
        {
            try
            {
                // Closes the legacy project and reinitializes it with the active project.
                // Exceptions that ExceptionHelper says to catch are shown as an error instead of
                // escaping, which matters because callers start this without awaiting.
                await VeriStandInterop.GetLegacyProjectService(Host).CloseProjectAsync();
                await VeriStandInterop.GetLegacyProjectService(Host).InitializeProjectAsync(Host.GetActiveProject());
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Host.ShowErrorFromAnyThread(e, "Error Restarting Legacy Project");
            }
        }
    }
}
