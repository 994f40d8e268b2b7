/*
 * A factory bound to Screen documents creates a ScreenDocumentLockedService, gives it the
 * composition host and registers it as a weak listener on the shared EditOperateHelper's EditMode
 * property. The service reports no edit permissions while the helper is out of edit mode and
 * Standard permissions while it is in edit mode. Each EditMode change shows or hides the side
 * rails to match and raises PropertyChanged for Permissions so that consumers read it again. Host
 * has to be set before Register, and the factory does this in the object initializer.
 */
using System;
using NationalInstruments.CBSCommon;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments;
using System.ComponentModel;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    ///  Registers the <see cref="ScreenDocumentLockedService"/> with the composition host.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IEnvoyPermissions))]
    [BindsToModelDefinitionType(ScreenModel.ElementName, VeriStandConstants.NamespaceUri)]
    [ImmediateBind]
    public class ScreenLockedServiceInitialization : EnvoyServiceFactory
    {
        /// <inheritdoc />
        protected override EnvoyService CreateService()
        {
            // Host is set in the initializer because Register and IsLocked both resolve the
            // EditOperateHelper through it, so it must be set before Register runs.
            var service = new ScreenDocumentLockedService() { Host = this.Host };
            service.Register();
            return service;
        }
    }

    /// <summary>
    /// Specifies the default implementation of the <see cref="IEnvoyPermissions"/> interface.
    /// </summary>
    public class ScreenDocumentLockedService : EnvoyService, IEnvoyPermissions, INotifyPropertyChanged, System.Windows.IWeakEventListener
    {
        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        public ICompositionHost Host { get; set; }

        /// <summary>
        /// Returns whether this document is currently locked for editing.
        /// </summary>
        private bool IsLocked
        {
            get
            {
                // The helper is looked up on every read, so the value always follows the current
                // mode rather than the mode at registration.
                return !this.Host.GetSharedExportedValue<EditOperateHelper>().EditMode;
            }
        }

        /// <summary>
        /// Gets the current edit permissions for the model.
        /// </summary>
        public EnvoyPermissions Permissions
        {
            get
            {
                // While locked, every edit permission is withheld, whatever the model supports.
                if (this.IsLocked)
                {
                    return EnvoyPermissions.None;
                }
                return this.SupportedPermissions;
            }
        }

        /// <summary>
        /// Gets the edit permissions supported by the model.
        /// </summary>
        public EnvoyPermissions SupportedPermissions
        {
            get
            {
                return EnvoyPermissions.Standard;
            }
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        internal void Register()
        {           
            // Through the weak event manager the helper does not hold a strong reference to this
            // service, and only EditMode changes are delivered.
            PropertyChangedEventManager.AddListener(this.Host.GetSharedExportedValue<EditOperateHelper>(), this, nameof(EditOperateHelper.EditMode));            
        }

        protected virtual void OnPropertyChanged(string name)
        {
            var propertyChanged = this.PropertyChanged;
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        }

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            // The cast to PropertyChangedEventArgs runs only after the manager type check passes,
            // because the && short-circuits.
            if ((managerType == typeof(PropertyChangedEventManager)) && ((PropertyChangedEventArgs)e).PropertyName.Equals(nameof(EditOperateHelper.EditMode)))
            {
                // Both side rail flags follow the edit mode: shown while editable and hidden while
                // locked.
                this.Host.SetSideRailVisibility(!this.IsLocked, !this.IsLocked);
                // Listeners read Permissions again, which now moves between None and Standard.
                OnPropertyChanged(nameof(Permissions));
            }
            // True is returned even for events that were filtered out.
            return true;
        }
    }
}
