using System.Xml.Linq;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Model definition for a gateway to a launched VeriStand process.
    /// </summary>
    public class GatewayDefinition : Definition
    {
        /// <summary>
        /// Timeout in milliseconds, so 120000 is two minutes. It is also the serializer default in
        /// TimeoutPropertySymbol, so keep both in step.
        /// </summary>
        private const int DefaultTimeout = 120000;

        /// <summary>
        /// The parser factory on Create and XmlElementName both use this namespace. Written
        /// elements only match the registered parser while they share it.
        /// </summary>
        private const string GatewayXmlNamespace = "http://www.vendor.example/VeriStand";

        /// <summary>
        /// String for the <see cref="GatewayDefinition"/> used in the xml bindings.
        /// </summary>
        public const string ModelDefinitionTypeString = "GatewayDefinition";

        /// <summary>
        /// Must equal the "localhost" default given to IPAddressPropertySymbol.
        /// </summary>
        private string _ipAddress = "localhost";
        private int _deploymentTimeout = DefaultTimeout;

        /// <summary>
        /// Must equal the false default given to IndefiniteTimeoutPropertySymbol.
        /// </summary>
        private bool _indefiniteDeploymentTimeout = false;

        /// <summary>
        /// Gets the <see cref="BindingKeyword"/> that corresponds to the xml element.
        /// </summary>
        public static BindingKeyword BindingKeyword
        {
            // A new keyword is built on every call rather than cached.
            get { return new BindingKeyword(ModelDefinitionTypeString); }
        }

        /// <summary>
        /// Gets the <see cref="BindingKeyword"/> for a <see cref="GatewayDefinition"/> element.
        /// </summary>
        public override BindingKeyword ModelDefinitionType => BindingKeyword;

        /// <summary>
        /// Gets the XML element name for <see cref="GatewayDefinition"/>.
        /// </summary>
        public override XName XmlElementName => XName.Get(ModelDefinitionTypeString, GatewayXmlNamespace);

        /// <summary>
        /// Export method for creating a <see cref="GatewayDefinition"/> element.
        /// </summary>
        /// <param name="elementCreateInfo">Element initialization information.</param>
        /// <returns><see cref="GatewayDefinition"/> element.</returns>
        [ExportDefinitionFactory(ModelDefinitionTypeString), XmlParserFactoryMethod(ModelDefinitionTypeString, GatewayXmlNamespace)]
        public static Element Create(IElementCreateInfo elementCreateInfo)
        {
            // The instance comes from the host, and Initialize must run before it is returned to
            // the caller.
            var model = elementCreateInfo.Host.CreateInstance<GatewayDefinition>();
            model.Initialize(elementCreateInfo);
            return model;
        }

        /// <summary>
        /// Gets the current configured IP address. Changes to this property will be enlisted in a model transaction.
        /// </summary>
        public string IPAddress
        {
            get
            {
                return _ipAddress;
            }
            set
            {
                // Assigning the current value returns early, so no empty transaction item is
                // enlisted. The string comparison is ordinal and case sensitive.
                if (IPAddress == value)
                    return;
                var oldValue = _ipAddress;
                _ipAddress = value;
                // The field is set before enlisting. The callback writes the field directly
                // instead of using the setter, so replaying the transaction does not enlist again.
                TransactionRecruiter.EnlistPropertyItem(this, "IPAddress", oldValue, value, (f, _) => _ipAddress = f, TransactionHints.Visual);
            }
        }

        /// <summary>
        /// Gets the timeout in milliseconds for a real-time context deployment.
        /// </summary>
        public int DeploymentTimeout
        {
            get
            {
                return _deploymentTimeout;
            }
            set
            {
                // Any int is stored as given, including zero and negative values.
                if (DeploymentTimeout == value)
                    return;
                var oldValue = _deploymentTimeout;
                _deploymentTimeout = value;
                // This literal must match the name passed to TimeoutPropertySymbol.
                TransactionRecruiter.EnlistPropertyItem(this, "DeploymentTimeout", oldValue, value,
                    (f, _) => _deploymentTimeout = f, TransactionHints.Visual);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the deployment timeout should be ignored.
        /// </summary>
        public bool IndefiniteDeploymentTimeout
        {
            get { return _indefiniteDeploymentTimeout; }
            set
            {
                if (IndefiniteDeploymentTimeout == value)
                    return;
                var oldValue = _indefiniteDeploymentTimeout;
                _indefiniteDeploymentTimeout = value;
                // nameof keeps this transaction name tied to the property if it is renamed.
                TransactionRecruiter.EnlistPropertyItem(
                    this,
                    nameof(IndefiniteDeploymentTimeout),
                    oldValue,
                    value,
                    (f, _) => _indefiniteDeploymentTimeout = f,
                    TransactionHints.Visual);
            }
        }

        /// <summary>
        /// Defines the "IPAddress" property on <see cref="GatewayDefinition"/>
        /// </summary>
        public static readonly PropertySymbol IPAddressPropertySymbol =
            ExposeStaticProperty<GatewayDefinition>("IPAddress",
                                                    obj => obj.IPAddress,
                                                    (obj, value) => obj.IPAddress = (string)value,
                                                    PropertySerializers.StringSerializer, "localhost");

        /// <summary>
        /// Defines the "Timeout" property on <see cref="GatewayDefinition"/>
        /// </summary>
        public static readonly PropertySymbol TimeoutPropertySymbol =
            ExposeStaticProperty<GatewayDefinition>(
                "DeploymentTimeout",
                obj => obj.DeploymentTimeout,
                (obj, value) => obj.DeploymentTimeout = (int)value,
                PropertySerializers.IntegerSerializer,
                DefaultTimeout);

        /// <summary>
        /// Defines the "IndefiniteDeploymentTimeout" property on <see cref="GatewayDefinition"/>
        /// </summary>
        public static readonly PropertySymbol IndefiniteTimeoutPropertySymbol =
            ExposeStaticProperty<GatewayDefinition>(nameof(IndefiniteDeploymentTimeout),
                                                    obj => obj.IndefiniteDeploymentTimeout,
                                                    (obj, value) => obj.IndefiniteDeploymentTimeout = (bool)value,
                                                    PropertySerializers.BooleanSerializer, false);
    }
}
