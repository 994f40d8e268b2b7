using NationalInstruments.Composition;
using NationalInstruments.SourceModel.Envoys;
using System.ComponentModel;
using System.ComponentModel.Composition;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Grants edit permissions to TargetDefinition envoys. ImmediateBind attaches the service as
    /// soon as the envoy is bound, so the permissions are in force from the start.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IEnvoyPermissions))]
    [BindsToModelDefinitionType("TargetDefinition", "http://www.ni.com/VeriStand")]
    [ImmediateBind]
    public class SystemDefinitionEditingDocumentLockServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            // Host must be set here, because OnAttached reads the run-time service provider from
            // it.
            return new SystemDefinitionEditingDocumentLockService
            {
                Host = Host
            };
        }
    }

    public class SystemDefinitionEditingDocumentLockService : EnvoyService, IEnvoyPermissions, INotifyPropertyChanged, IModelObserver
    {
        public ICompositionHost Host { get; set; }

        /// <summary>
        /// This method is called when the service is asked to attach to a envoy.
        /// </summary>
        /// <param name="associatedEnvoy">The envoy being attached to.</param>
        protected override void OnAttached(Envoy associatedEnvoy)
        {
            base.OnAttached(associatedEnvoy);
			
			// Observing the project lets ModelPropertyChanged react to operation mode changes.
			// OnDetach removes this observer.
			Project.AddObserver(this);
            // An empty property name subscribes to every property change, so the handler filters
            // for GatewayState itself.
            PropertyChangedEventManager.AddHandler(Host.VeriStandRunTimeServiceProvider(), HandleRunTimeServiceProviderPropertyChanged, string.Empty);
        }

        /// <summary>
        /// Update the permissions when the gateway state of the run-time service provider changes.
        /// </summary>
        private void HandleRunTimeServiceProviderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //Note: GatewayState is accessed as a literal.
            if (e.PropertyName == "GatewayState")
            {
                OnPropertyChanged(nameof(Permissions));
            }
        }

        /// <summary>
        /// This method is called when the service is asked to detach from the envoy.
        /// </summary>
        /// <param name="associatedEnvoy">The associatedEnvoy.</param>
        protected override void OnDetach(Envoy associatedEnvoy)
        {
            // The observer is removed before the base detach, the reverse of the attach order.
            Project.RemoveObserver(this);
            base.OnDetach(associatedEnvoy);
        }

        /// <summary>
        /// Virtual method called to raise the PropertyChanged event.
        /// </summary>
        /// <param name="name">The property that changed.</param>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Gets that permissions that are granted to this controller.
        /// </summary>
        public EnvoyPermissions Permissions
        {
            get
            {
                // This value is recomputed on every read and never cached. Raising PropertyChanged
                // for Permissions makes listeners read it again.
                return AssociatedEnvoy.CanEditSystemDefinition()
                    ? SupportedPermissions
                    : EnvoyPermissions.None;
            }
        }

        /// <summary>
        /// Gets that permissions that are supported by this controller.
        /// </summary>
        public EnvoyPermissions SupportedPermissions
        {
            get { return EnvoyPermissions.Standard; }
        }

        public void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            // Only the operation mode of this service's own project affects permissions. Other
            // elements and properties are ignored.
            if (modelElement == Project && propertyName == VeriStandSourceModelExtensions.ProjectOperationModeSymbol.Name)
            {
                OnPropertyChanged(nameof(Permissions));
            }
        }

        public void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
        }

        public void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
        }

        public bool ModelDetached(Element modelElement)
        {
            return true;
        }

        /// <summary>
        /// This event is raised when a property of this service has changed. 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
