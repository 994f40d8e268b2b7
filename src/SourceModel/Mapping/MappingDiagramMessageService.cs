using System.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// An EnvoyServiceFactory that creates the <see cref="MappingDiagramMessageService"/>.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(MappingDiagramMessageService)), BindsToModelDefinitionType("SystemDefinition", VeriStandConstants.XmlNamespace), ImmediateBind]
    public class MappingDiagramMessageServiceFactory : EnvoyServiceFactory
    {
        /// <summary>
        /// Creates an instance of the <see cref="MappingDiagramMessageService"/>.
        /// </summary>
        protected override EnvoyService CreateService()
        {
            return new MappingDiagramMessageService();
        }
    }

    /// <summary>
    /// An EnvoyService that displays messages for the Mapping Diagram.
    /// </summary>
    internal class MappingDiagramMessageService : EnvoyService
    {
        /// <summary>
        /// Gets the system definition for the loaded model as a strongly typed definition.
        /// </summary>
        private SystemDefinitionDefinition SystemDefinition
        {
            // The cast assumes the reference definition is a SystemDefinitionDefinition, which
            // matches the model type the factory binds to; any other type throws.
            get { return (SystemDefinitionDefinition)AssociatedEnvoy.ReferenceDefinition; }
        }

        /// <inheritdoc />
        protected override void OnModelLoaded(Envoy associatedEnvoy)
        {
            base.OnModelLoaded(associatedEnvoy);
            // The handler is removed again in OnModelClosing, so it does not keep running after
            // the model closes.
            SystemDefinition.TransactionManager.TransactionStateChanged += OnTransactionStateChanged;
            // Reports once at load so messages exist before any transaction happens.
            RefreshMessages();
        }

        /// <inheritdoc />
        protected override void OnModelClosing(Envoy associatedEnvoy)
        {
            // Unsubscribes before the base closing logic, the reverse of the order used at load.
            SystemDefinition.TransactionManager.TransactionStateChanged -= OnTransactionStateChanged;
            base.OnModelClosing(associatedEnvoy);
        }

        private void OnTransactionStateChanged(object sender, TransactionEventArgs e)
        {
            // Skips transactions that cannot have changed the system definition, so a full
            // re-report does not run on every edit.
            if (e.PotentiallyModifiedSystemDefinition())
            {
                RefreshMessages();
            }
        }

        private void RefreshMessages()
        {
            // Old messages are cleared first so a refresh does not report duplicates; they are
            // cleared even when no targets are found below.
            ClearExistingMessages();

            // Without a referenced envoy manager the sequence is empty, and nothing is reported.
            var targetDefinitionEnvoys = AssociatedEnvoy.GetReferencedEnvoyManager()?.FindTargetDefinitionEnvoys() ?? Enumerable.Empty<Envoy>();

            foreach (var envoy in targetDefinitionEnvoys)
            {
                // Assumes every target definition envoy references a TargetDefinition; otherwise
                // the cast throws.
                ReportMessages((TargetDefinition)envoy.ReferenceDefinition);
            }
        }

        private void ClearExistingMessages()
        {
            SystemDefinition.OwningMessageScope.AllMessages.ClearBy(ShouldClearMessage);
        }

        /// <summary>
        /// Determines whether or not to clear a message depending on its category.
        /// </summary>
        private static bool ShouldClearMessage(IMessage message)
        {
            // Only these two categories are cleared; messages of every other category are left in
            // the scope.
            return message.Category == MappingDiagramMessageCategory || message.Category == "ChannelsChangedUserSetting";
        }

        private static void ReportMessages(TargetDefinition targetDefinition)
        {
            // Every MappingDiagramNode at any depth reports first, then the wires are checked for
            // the whole target.
            foreach (var node in targetDefinition.RootDiagram.GetDescendantsBreadthFirst().OfType<MappingDiagramNode>())
            {
                node.ReportMessages();
            }
            var wireChecker = new WireChecker(targetDefinition);
            wireChecker.ReportMessages();
        }

        /// <summary>
        /// Creates a message that has the properties used by this service.
        /// </summary>
        public static IMessage CreateMessage(Element reportingElement, NationalInstruments.SourceModel.Element originatingSource, MessageSeverity severity, string messageText)
        {
            return CreateMessage(reportingElement, originatingSource, severity, messageText, MappingDiagramMessageCategory);
        }

        /// <summary>
        /// Creates a message that has the properties used by this service including the given category.
        /// </summary>
        public static IMessage CreateMessage(Element reportingElement, NationalInstruments.SourceModel.Element originatingSource, MessageSeverity severity, string messageText, string category)
        {
            // Each message carries an empty descriptor and a single text entry.
            return new Message(reportingElement, originatingSource, severity, category, MessageDescriptor.Empty, new[] { messageText });
        }

        /// <summary>
        /// Gets the category for messages sent by the mapping diagram.
        /// </summary>
        public static string MappingDiagramMessageCategory { get; } = "Mapping Diagram";
    }
}
