using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.CommonModel;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Restricted;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    [ExportEnvoyServiceFactory(typeof(SystemDefinitionSemanticAnalysisService))]
    [BindsToModelDefinitionType(VeriStandSchemaDefinitions.VeriStandSystemDefinitionElementName, VeriStandSchemaDefinitions.XmlNamespace)]
    [ImmediateBind]
    public class SystemDefinitionSemanticAnalysisServiceFactory : EnvoyServiceFactory
    {
        protected override EnvoyService CreateService()
        {
            return new SystemDefinitionSemanticAnalysisService();
        }
    }

    internal class SystemDefinitionSemanticAnalysisService : EnvoyService
    {
        internal Task UpdatingTask { get; private set; } = Task.CompletedTask;

        private SystemDefinitionReferencedFileService _fileService;

        private SystemStorageWatcher _storageWatcher;

        private const string SystemDefinitionMessageCategory = "System Definition";

        private const int InvalidChannelReferenceErrorCode = -307828;

        #region Attached and Detach
        protected override void OnAttached(Envoy associatedEnvoy)
        {
            base.OnAttached(associatedEnvoy);
            // Subscribe before fetching the watcher so that a wrapper replaced after attach also
            // refreshes the watcher, then request a first pass so errors already present get
            // reported.
            _fileService = SystemDefinitionReferencedFileService.FromEnvoy(associatedEnvoy);
            _fileService.PropertyChanged += HandleVeriStandHelperPropertyChanged;
            GetStorageWatcher();
            RequestUpdateErrors();
        }

        protected override void OnDetach(Envoy associatedEnvoy)
        {
            _fileService.PropertyChanged -= HandleVeriStandHelperPropertyChanged;
            // Assigning through the property, not the field, unsubscribes from the old watcher's
            // event.
            StorageWatcher = null;
            base.OnDetach(associatedEnvoy);
        }

        /// <remarks>
        /// Nullable
        /// </remarks>
        private SystemStorageWatcher StorageWatcher
        {
            get => _storageWatcher;
            set
            {
                // Handlers are rewired only when the instance changes, so assigning the same
                // watcher again never subscribes twice.
                if (_storageWatcher != value)
                {
                    if (_storageWatcher != null)
                    {
                        StorageWatcher.onSystemErrorChangeEvent -= HandleSystemDefinitionErrorsChanged;
                    }

                    _storageWatcher = value;

                    if (_storageWatcher != null)
                    {
                        StorageWatcher.onSystemErrorChangeEvent += HandleSystemDefinitionErrorsChanged;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles system definition errors changing
        /// </summary>
        /// <param name="args">Event args</param>
        private void HandleSystemDefinitionErrorsChanged(OnErrorChangeEventArgs args)
        {
            RequestUpdateErrors();
        }

        /// <summary>
        /// Requests that all of the errors on the IMessagableObject tree
        /// be updated
        /// </summary>
        /// <remarks>
        /// This should be called on the UI Thread in clients
        /// </remarks>
        private void RequestUpdateErrors()
        {
            // Re-query the StorageWatcher for errors
            if (UpdatingTask.IsCompleted)
            {
                // Only one pass runs at a time; a request made while a pass is still running
                // starts nothing, and the running pass reads the watcher only after its delay.
                UpdatingTask = Host.GetSharedExportedValue<ScheduledActivityManager>().RunActivityAsync(
                    ActivityResourceAffinities.Cpu,
                    AsyncTaskPriorityToken.WorkerNormal,
                    "Initialize",
                    UpdateErrorsAsync);
            }
        }

        /// <summary>
        /// Updates the entire error tree
        /// </summary>
        private async Task UpdateErrorsAsync()
        {
            // The delay lets a burst of error-change events collapse into one pass, since requests
            // arriving meanwhile are ignored.
            await Task.Delay(150);
            var diagram = AssociatedEnvoy?.ReferenceElement;
            // With no watcher or no diagram nothing is cleared, so the previous messages stay as
            // they were.
            if (StorageWatcher == null || diagram == null)
            {
                return;
            }

            // Built once before the loop so every error node is matched against the same mapping
            // diagrams.
            var channelMappingDiagrams = AssociatedEnvoy.GetDescendantsBreadthFirst(e => !(e is Diagram)).OfType<ChannelMappingDiagram>().ToList();
            // You can't use 'StorageWatcher.ErrorInSystem' to clear errors and set new ones because
            // errors resulting from 'SystemDefinitionAPI.CheckError()' are not reported by 'SystemStorageWatcher'
            diagram.OwningMessageScope.AllMessages.ClearBy(ShouldClearMessage);
            // Perform the analysis again
            var baseNodeTypes = StorageWatcher.ErrorInSystem;
            // Each error node is placed on its channel mapping node first, then on channel diagram
            // content, and otherwise on the envoy itself.
            foreach (var baseNodeType in baseNodeTypes)
            {
                var leafNode = Utilities.CreateBaseNodeFromSystemStorageNode(baseNodeType);
                Element source = channelMappingDiagrams.FindNodeForBaseNode(leafNode);
                // If not in the channel mappings, check command mappings 
                if (source == null)
                {
                    source = channelMappingDiagrams.Select(
                        diagram1 => diagram1.FindChannelDiagramContentForBaseNode(
                            leafNode)).WhereNotNull().FirstOrDefault();
                    if (source == null)
                    {
                        // If the error is neither on a command or channel mapping, report the error on the diagram object
                        source = AssociatedEnvoy;
                    }
                }
                // Retrieve an error entry list from the leaf node
                var errorEntries = baseNodeType.getAllErrors().ToList();
                // Filter the created error entry list with the list of error codes associated with the element
                // the error entry resides in. 
                var errorsToFilter = source.QueryService<ISystemDefinitionErrorHandler>().FirstOrDefault()?.HandledErrorCodes;
                // Codes claimed by the source's error handler are dropped here so that handler can
                // report them; only the first handler's list is used.
                if (errorsToFilter != null)
                {
                    errorEntries = errorEntries.Where(errorEntry => !errorsToFilter.Contains(errorEntry.Code)).ToList();
                }


                foreach (var errorEntry in errorEntries)
                {
                    // A custom message replaces the generic one, so an entry is never reported
                    // twice.
                    if (!ReportCustomMessage(errorEntry, source, leafNode))
                    {
                        source.ReportMessage(ConvertErrorEntryToMessage(errorEntry, source));
                    }
                }
            }
        }

        /// <summary>
        /// Determine if a message should be cleared. We should avoid clearing our handled errors.
        /// </summary>
        /// <param name="message">
        /// the message to check 
        /// </param>
        /// <returns></returns>
        private bool ShouldClearMessage(IMessage message)
        {
            // Only messages in this category are removed, so messages in any other category
            // survive re-analysis.
            return message.Category == SystemDefinitionMessageCategory;
        }

        /// <summary>
        /// Check if the error entry should have a custom message. Report if it does and return true, false otherwise.
        /// </summary>
        /// <param name="error">
        /// The error entry.
        /// </param>
        /// <param name="source">
        /// The Source element.
        /// </param>
        /// <param name="baseNode">
        /// The base (SystemDefinitionAPI) node associated with the error.
        /// </param>
        /// <returns>True, if the error entry has a handled error code with custom message, false otherwise.</returns>
        private bool ReportCustomMessage(ErrorEntry error, Element source, BaseNode baseNode)
        {
            // Report 'invalid channel' on commands and alarms, otherwise report 'source channel deleted'
            if (error.Code == InvalidChannelReferenceErrorCode)
            {
                // For example, an invalid-channel error on a Command or Alarm reports the
                // invalid-reference text, and on any other node type it reports the source-deleted
                // text, both formatted with the node's name.
                var message = baseNode is Command || baseNode is Alarm
                    ? LocalizedStrings.MappingDiagram_InvalidChannelReference
                    : LocalizedStrings.MappingDiagram_SourceChannelDeleted;
                source.ReportMessage(
                    error.IsError ? MessageSeverity.Error : MessageSeverity.Warning,
                    SystemDefinitionMessageCategory,
                    source,
                    MessageDescriptor.Empty,
                    MessageHelper.GetFormattedMessage(message, baseNode.Name));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts an errorEntry from a leaf node in storage to an IMessage
        /// </summary>
        /// <param name="error">The error entry to convert</param>
        /// <param name="source">The source to assign the error to</param>
        /// <returns>An IMessage based on the error entry given</returns>
        private IMessage ConvertErrorEntryToMessage(ErrorEntry error, Element source)
        {
            MessageSeverity errorMessage = error.IsError ? MessageSeverity.Error :
                MessageSeverity.Warning;
            // The originating source is the same element the message is attached to.
            return new Message(source, errorMessage, SystemDefinitionMessageCategory,
                    MessageDescriptor.Empty, error.Message)
            {
                OriginatingSource = source
            };
        }

        /// <summary>
        /// Handles the property change on the system definition wrapper
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="e">the event args</param>
        private void HandleVeriStandHelperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a wrapper replacement can swap the watcher; other property changes are ignored.
            if (e.PropertyName == nameof(SystemDefinitionReferencedFileService.SystemDefinitionWrapper))
            {
                GetStorageWatcher();
                RequestUpdateErrors();
            }
        }

        /// <summary>
        /// Gets the SystemStorageWatcher onto the service
        /// </summary>
        private void GetStorageWatcher()
        {
            // Null when no wrapper is loaded; the setter then only unsubscribes from the old
            // watcher.
            StorageWatcher = _fileService.SystemDefinitionWrapper?.SystemDefinition.DocumentType.StorageWatcher;
        }
    }
}
