using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments;
using NationalInstruments.CBSCommon;
using NationalInstruments.CommonModel;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataInfrastructure;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Persistence;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Represents the definition and source model representation that corresponds to a screen document definition in the VeriStand reference framework.
    /// </summary>
    [DebuggerDisplay("ScreenModel = {Name.ToString()}")]
    public sealed class ScreenModel : BaseScreenModel
    {
        /// <summary>
        /// The Version property symbol
        /// </summary>
        public static readonly PropertySymbol VersionPropertySymbol = Element.ExposeStaticProperty<ScreenModel>(
            "Version",
            obj => string.Empty,
            (obj, value) => { },
            PropertySerializers.StringSerializer,
            string.Empty);

        /// <summary>
        /// The XML element name.
        /// </summary>
        public const string ElementName = "Screen";

        /// <inheritdoc />
        public override XName XmlElementName
        {
            get
            {
                return XName.Get(ElementName, VeriStandConstants.NamespaceUri);
            }
        }

        /// <summary>
        /// Gets the VeriStand screen binding keyword used to distinguish data binding from this type of element
        /// </summary>
        public static BindingKeyword BindingKeyword
        {
            get
            {
                return new BindingKeyword(ElementName, VeriStandConstants.NamespaceUri);
            }
        }

        /// <inheritdoc />
        public override IEnumerable<ParsableNamespaceVersionCompatibility> ParsableNamespaceVersionCompatibility
        {
            get
            {
                // Adds the VeriStand namespace at VersionZero to the base list, so screen XML in
                // that namespace is accepted by the parser.
                return base.ParsableNamespaceVersionCompatibility.Concat(EnumerableHelper.ToEnumerable(new ParsableNamespaceVersionCompatibility(VeriStandConstants.NamespaceUri, NamespaceSchema.VersionZero)));
            }
        }

        /// <summary>
        /// Creates a screen model as part of deserialization from screen XML.
        /// </summary>
        /// <param name="elementCreateInfo">An instance of <see cref="IElementCreateInfo"/> that provides information for creating the element and propagates it through its hierarchy.</param>
        /// <returns>The deserialized screen model instance.</returns>
        [XmlParserFactoryMethod(ElementName, VeriStandConstants.NamespaceUri)]
        [ExportDefinitionFactory(ElementName, VeriStandConstants.NamespaceUri)]
        public static ScreenModel Create(IElementCreateInfo elementCreateInfo)
        {
            // Without a host the screen is constructed directly; with one, the host creates it.
            // Initialize must run in both cases before the screen is returned.
            ScreenModel screen = elementCreateInfo.Host == null ? new ScreenModel() : elementCreateInfo.Host.CreateInstance<ScreenModel>();
            screen.Initialize(elementCreateInfo);

            return screen;
        }

        /// <inheritdoc />
        public override BindingKeyword ModelDefinitionType
        {
            get
            {
                return BindingKeyword;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScreenModel"/> class.
        /// </summary>
        public ScreenModel()
        {
        }

        /// <inheritdoc />
        public override async Task InitializeScreenAsync()
        {
            await base.InitializeScreenAsync();
            // Subscribed only after base initialization finishes. FinalizeCloseAsync removes this
            // handler, and the two must stay paired or the provider keeps calling into a closed
            // screen.
            this.Host.GetGatewayProvider().ErrorNotification += GatewayBindingManagerErrorNotification;
        }

        /// <summary>
        /// Clear the errors on a model before connecting or operating
        /// </summary>
        private void ClearErrorMessages()
        {
            // Use async dispatch to prevent any deadlock issues happening
            this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
            {
                // The clear runs later on the dispatcher, and MessageScope may be null by then,
                // hence the null check.
                this.MessageScope?.AllMessages.ClearMessageByCategoryAndReportingElement(MessageType.VeriStandConnection, this);
            }, "ClearErrorMessages");
        }

        /// <inheritdoc />
        public override async Task OnConnectingAsync()
        {
            // Old connection messages are queued for clearing before the base connect runs, so
            // errors from a previous session are dropped.
            ClearErrorMessages();
            await base.OnConnectingAsync();
        }

        /// <inheritdoc />
        public override async Task OnDisconnectingAsync()
        {
            // Same clearing as on connect, so stale connection errors do not survive a disconnect.
            ClearErrorMessages();
            await base.OnDisconnectingAsync();
        }

        /// <inheritdoc />
        public override async Task FinalizeCloseAsync()
        {
            await base.FinalizeCloseAsync();
            // Unsubscribed only after the base close completes, matching the subscription in
            // InitializeScreenAsync.
            this.Host.GetGatewayProvider().ErrorNotification -= GatewayBindingManagerErrorNotification;
        }

        /// <summary>
        /// Gets the project item corresponding to a given child screen element
        /// </summary>
        /// <param name="child">The child element</param>
        /// <returns>The screen corresponding to the child</returns>
        public static ScreenModel GetScreen(Element child)
        {
            // Returns null for a null child; the child itself counts if it is a ScreenModel.
            return child?.GetFirstSelfAndAncestorOfType<ScreenModel>();
        }

        /// <summary>
        /// When gateway sends the error notification, reports the error on model
        /// </summary>
        private void GatewayBindingManagerErrorNotification(object sender, ErrorNotificationEventArgs e)
        {
            // use async begin so that report error doesn't block event thread
            this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
            {
                // clear VeriStand specific connection messages
                var messageDescriptor = new MessageDescriptor(typeof(ScreenModel).FullName, ((int)e.ErrorObject.Code).ToString(CultureInfo.InvariantCulture));
                // The descriptor is keyed by this type's name and the numeric error code, for
                // example code 42 gives "42". Clearing that descriptor first means a repeated code
                // replaces its earlier message instead of adding another.
                this.MessageScope?.AllMessages.ClearMessageByMessageDescriptorAndReportingElement(messageDescriptor, null);

                // Queued at error-reporting priority so the gateway's event thread is not blocked
                // while the report is made.
                this.ReportError(MessageType.VeriStandConnection, null, messageDescriptor, $"Gateway error. {e.ErrorObject.Message}");
            }, "GatewayBindingManagerErrorNotification");
        }

        /// <inheritdoc />
        protected override void CreateBatchRules(System.Collections.Generic.ICollection<ModelBatchRule> rules)
        {
            base.CreateBatchRules(rules);
            // The screen rule is added after the base rules.
            rules.Add(new ScreenBatchRule());
        }
    }
}
