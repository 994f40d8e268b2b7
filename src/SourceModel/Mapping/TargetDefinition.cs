using Microsoft.WindowsAPICodePack.Shell;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.MocCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorageUI;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Represents a target within the VeriStand system definition model.
    /// </summary>
    public class TargetDefinition : DiagramDefinition
    {
        /// <summary>
        /// Represents the name of the element.
        /// </summary>
        public const string ElementName = "TargetDefinition";

        /// <summary>
        /// The same namespace is used for XmlElementName, the binding keywords and both factory
        /// attributes. Changing it changes how saved elements are matched when parsing.
        /// </summary>
        private const string VeriStandNamespace = "http://www.ni.com/VeriStand";

        private Target _target;

        /// <summary>
        /// Creates a new instance; use <see cref="Create"/> from outside.
        /// </summary>
        protected TargetDefinition()
        {
        }

        /// <summary>The XmlElementName</summary>
        public override XName XmlElementName { get { return XName.Get(ElementName, VeriStandNamespace); } }

        private string _targetName = String.Empty;
        /// <summary>
        /// Gets or sets the target name.
        /// </summary>
        /// <value>The target name.</value>
        public string TargetName
        {
            get
            {
                return _targetName;
            }

            set
            {
                //If we're not already set to the desired name...
                if (_targetName != value)
                {
                    // The old value is enlisted before the field changes, so undo can restore it
                    // through the lambda. A rename of the underlying Target follows in
                    // OnPropertyTransacted.
                    this.TransactionRecruiter.EnlistPropertyItem(this, "TargetName", _targetName, value, (v, r) => _targetName = v, TransactionHints.Semantic);
                    _targetName = value;
                }
            }
        }

        /// <summary>
        /// This initial value is the same as the default given to OperatingSystemPropertySymbol;
        /// keep the two equal.
        /// </summary>
        private string _operatingSystem = "Windows";
        /// <summary>
        /// Gets or sets the target OS. Defaults to "Windows"
        /// </summary>
        /// <value>The target OS.</value>
        public string OperatingSystem
        {
            get
            {
                return _operatingSystem;
            }

            set
            {
                //If we're not already set to the desired value...
                if (_operatingSystem != value)
                {
                    this.TransactionRecruiter.EnlistPropertyItem(this, "OperatingSystem", _operatingSystem, value, (v, r) => _operatingSystem = v, TransactionHints.Semantic);
                    _operatingSystem = value;
                }
            }
        }

        /// <summary>
        /// This initial value is the same as the default given to IPAddressPropertySymbol; keep the
        /// two equal.
        /// </summary>
        private string _iPAddress = "localhost";
        /// <summary>
        /// Gets or sets IP Address of the target.
        /// </summary>
        /// <value>The target IP Address.</value>
        public string IPAddress
        {
            get
            {
                return _iPAddress;
            }

            set
            {
                //If we're not already set to the desired value...
                if (_iPAddress != value)
                {
                    this.TransactionRecruiter.EnlistPropertyItem(this, "IPAddress", _iPAddress, value, (v, r) => _iPAddress = v, TransactionHints.Semantic);
                    _iPAddress = value;
                }
            }
        }

        /// <summary>
        /// Gets the model definition type.
        /// </summary>
        /// <value>The model definition type.</value>
        public override BindingKeyword ModelDefinitionType
        {
            get
            {
                return new BindingKeyword(ElementName, VeriStandNamespace);
            }
        }

        /// <summary>
        /// Creates an instance of this class in response to serialization callbacks.
        /// </summary>
        /// <param name="elementCreateInfo">The information needed to create the element.</param>
        /// <returns>A partially initialized instance of this class</returns>
        [ExportDefinitionFactory(ElementName, VeriStandNamespace)]
        [NationalInstruments.SourceModel.Persistence.XmlParserFactoryMethod(ElementName, VeriStandNamespace)]
        public static TargetDefinition Create(IElementCreateInfo elementCreateInfo)
        {
            TargetDefinition definition = new TargetDefinition();
            definition.Initialize(elementCreateInfo);
            return definition;
        }

        /// <summary>
        /// Called when the element is initialized. This is the place to create child elements and refs.
        /// </summary>
        /// <param Name="info">The create info.</param>
        protected override void Initialize(IElementCreateInfo info)
        {
            base.Initialize(info);

            // A fresh ChannelMappingDiagram is added only for new elements. When parsing, none is
            // created here.
            if (!info.ForParse)
            {
                ChannelMappingDiagram channelMappingDiagram = ChannelMappingDiagram.Create(info);
                AddComponent(channelMappingDiagram);
            }
        }

        /// <summary>
        /// Gets whether this element wants to be part of the uniqueness management
        /// scheme. For most things, this should be determined by "IsDefinition", as
        /// what is exported by this element needs to be unique among definitions.
        /// </summary>
        protected override bool UsesUniqueIdentifier
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the root Diagram definition
        /// </summary>
        public ChannelMappingDiagram RootDiagram
        {
            get
            {
                // First() throws if there is no ChannelMappingDiagram among the components.
                return this.Components.OfType<ChannelMappingDiagram>().First();
            }
        }

        /// <summary>The VeriStand SourceModel model of the targetName underlying this element</summary>
        protected internal Target Target
        {
            get
            {
                return _target;
            }

            set
            {
                _target = value;
                
                // Ensure there is a BaseNodeWrapper in the model for this VS object wrapper
                var node = Components.FirstOrDefault() as BaseNodeWrapper;
                if (node == null)
                {
                    node = BaseNodeWrapper.Create(ElementCreateInfo.ForNew);
                    InsertComponent(0, node);
                }
                node.BaseNode = value;
            }
        }

        #region Parsing
        /// <summary>
        /// The property symbol exposing <see cref="TargetName"/>.
        /// </summary>
        public static readonly PropertySymbol TargetNamePropertySymbol = ExposeStaticProperty<TargetDefinition>("TargetName", obj =>
        obj.TargetName, (obj, value)
        => { obj.TargetName = (string)value; }, PropertySerializers.StringSerializer, string.Empty, PropertySymbolAttributes.Browsable);
        /// <summary>
        /// The property symbol exposing <see cref="OperatingSystem"/>.
        /// </summary>
        public static readonly PropertySymbol OperatingSystemPropertySymbol = ExposeStaticProperty<TargetDefinition>("OperatingSystem", obj =>
        obj.OperatingSystem, (obj, value)
        => { obj.OperatingSystem = (string)value; }, PropertySerializers.StringSerializer, "Windows");
        /// <summary>
        /// The property symbol exposing <see cref="IPAddress"/>.
        /// </summary>
        public static readonly PropertySymbol IPAddressPropertySymbol = ExposeStaticProperty<TargetDefinition>("IPAddress", obj =>
        obj.IPAddress, (obj, value)
        => { obj.IPAddress = (string)value; }, PropertySerializers.StringSerializer, "localhost");
        #endregion
        /// <summary>
        /// Gets the binding keyword for this element
        /// </summary>
        public static BindingKeyword TargetDefinitionBindingKeyword { get; } = new BindingKeyword(ElementName, VeriStandNamespace);

        private IWiringBehavior _wiringBehavior;

        /// <summary>
        /// Gets the default wiring behavior, created on first use.
        /// </summary>
        protected override Lazy<IWiringBehavior> DefaultWiringBehavior
        {
            get
            {
                // Every get returns a new Lazy, but the behavior is cached in _wiringBehavior, so
                // all of them share one instance.
                return new Lazy<IWiringBehavior>(() =>
                {
                    if (_wiringBehavior == null)
                    {
                        // A wiring behavior from the referencing envoy takes priority. A
                        // ManhattanWiringBehavior from the host is used only when there is no
                        // file, no envoy, or no such service.
                        _wiringBehavior = File?.ReferencingEnvoy?.QueryService<IWiringBehavior>().FirstOrDefault();
                        if (_wiringBehavior == null)
                            _wiringBehavior = Host.CreateInstance<ManhattanWiringBehavior>();
                    }

                    ((HightowerRouter)((ManhattanWiringBehavior)_wiringBehavior).Router).Options.RouteEvenIfDestinationsOverlap = true;

                    return _wiringBehavior;
                });
            }
        }

        /// <summary>
        /// Override this method into add rules to the list of batch rules.
        /// </summary>
        /// <param name="rules">The rules.</param>
        protected override void CreateBatchRules(ICollection<ModelBatchRule> rules)
        {
            rules.Add(new CoreBatchRule());
            rules.Add(new WiringBatchRule());
            rules.Add(new TargetDefinitionBatchRule());
            rules.Add(new VerticalGrowNodeBoundsRule());
            rules.Add(new WireCommentBatchRule());
            rules.Add(new MocCommonBatchRule());
        }

        /// <summary>
        /// Override this method to do work in response to a finalized property transaction. If using this method to make other changes
        /// (like, say changing a different property), make those changes in a separate transaction. They may work within one, but it
        /// will sometimes result in only the inner property change being logged in the transaction. Separate the transactions to be safe.
        /// </summary>
        /// <param name="item">The transaction item that was made</param>
        protected override void OnPropertyTransacted(TransactionItem item)
        {
            base.OnPropertyTransacted(item);

            if (item.PropertyName == nameof(TargetName))
            {
                // After a revert or write-back, TargetName equals Target.Name. This check then
                // ends the nested property transaction, so it does not recurse.
                if (TargetName != Target.Name)
                {
                    string previousName = TargetName;
                    // The rename is enlisted on the system definition, and previousName comes back
                    // as the name actually applied. That name is written to TargetName and the
                    // envoy.
                    if (this.EnlistRenameBaseNode(Target, ref previousName))
                    {
                        TargetName = previousName;
                        ReferencingEnvoy.Name = new QualifiedName(previousName);
                    }
                    else
                    {
                        // If the rename fails, the property reverts to the Target's current name
                        // and a warning is logged instead of an error being thrown.
                        TargetName = Target.Name;
                        LogHelper.LogUserMessage(this.Host, new DebugMessage("Name Change", DebugMessageSeverity.Warning, "Name change failed"));
                    }
                }
            }
            else if (item.PropertyName == nameof(IPAddress))
            {
                // IP address and OS are stored on the Target as string properties under the keys
                // "IP Address" and "OS".
                this.EnlistSetStringProperty(Target, "IP Address", IPAddress);
            }
            else if (item.PropertyName == nameof(OperatingSystem))
            {
                this.EnlistSetStringProperty(Target, "OS", OperatingSystem);
            }
        }
        

        private List<ISystemDefinitionContentConverter> _contentConverters;

        /// <summary>
        /// Gets the system definition content converters.
        /// </summary>
        /// <value>The converters.</value>
        public IEnumerable<ISystemDefinitionContentConverter> ContentConverters
        {
            get
            {
                // Exports are resolved once and cached. With no Host the result stays null, and
                // the lookup is tried again on the next get.
                if (_contentConverters == null)
                    _contentConverters = this.Host?.GetExports<ISystemDefinitionContentConverter>().Select(s => s.Value).ToList();
                return this._contentConverters;
            }
        }
    }

    
}
