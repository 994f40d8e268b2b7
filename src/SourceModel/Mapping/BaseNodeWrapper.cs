using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Property transaction item that also carries the base node the change applies to, alongside
    /// the target element.
    /// </summary>
    internal class TypedBaseNodePropertyTransactionItem<T> : TypedPropertyTransactionItem<T>
    {
        public TypedBaseNodePropertyTransactionItem(Element targetElement, BaseNode baseNode, string propertyName, T oldValue, T newValue, PropertySetter<T> setter)
            : base(targetElement, propertyName, oldValue, newValue, setter)
        {
            TargetBaseNode = baseNode;
        }

        public BaseNode TargetBaseNode { get; protected set; }
    }

    /// <summary>
    /// Wrapper model for a base node that enables mapping and design support.
    /// </summary>
    public class BaseNodeWrapper : Content
    {
        public const string ElementName = "BaseNodeWrapper";

        protected BaseNodeWrapper()
        {
        }

        public override XName XmlElementName => XName.Get(ElementName, VeriStandModelingConstants.XmlNamespaceUri);

        [XmlParserFactoryMethod(ElementName, VeriStandModelingConstants.XmlNamespaceUri)]
        public static BaseNodeWrapper Create(IElementCreateInfo elementCreateInfo)
        {
            var materializeResult = new BaseNodeWrapper();
            materializeResult.Initialize(elementCreateInfo);
            return materializeResult;
        }

        public Guid BaseNodeIdentifier
        {
            // The live base node takes priority. The stored value is only seen while detached, and
            // it may lag the live node until SnapshotState runs.
            get { return BaseNode?.BaseNodeType.Identifier ?? _baseNodeIdentifier; }
            set
            {
                if (_baseNodeIdentifier != value)
                {
                    // The callback only writes the field, so undo and redo replay the value
                    // without enlisting another transaction item.
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(BaseNodeIdentifier), _baseNodeIdentifier, value, (Guid v, TransactionItemCallbackReason _) =>
                    {
                        _baseNodeIdentifier = v;
                    }, TransactionHints.Semantic);
                    // Assigned after enlisting so the recorded old value is the pre-change one.
                    _baseNodeIdentifier = value;
                }
            }
        }

        public string NodePath
        {
            get
            {
                return BaseNode?.NodePath ?? _nodePath;
            }
            set
            {
                if (_nodePath != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(NodePath), _nodePath, value, (string v, TransactionItemCallbackReason _) =>
                    {
                        _nodePath = v;
                    }, TransactionHints.Semantic);
                    _nodePath = value;
                }
            }
        }

        public string Name
        {
            get
            {
                // Null when there is no base node and no stored path. Otherwise, without a base
                // node, the last segment of the stored path is used.
                string name = BaseNode?.Name;
                if (name == null && !string.IsNullOrEmpty(_nodePath))
                {
                    // If base node is null, determine name from node path when specified
                    name = StringArrayToNodePathUtils.NodePathToStringArray(_nodePath).Last();
                }

                return name;
            }
        }

        public BaseNodeWrapper DataSource
        {
            get
            {
                // if the wrapper directly representing the data source exists, use it, otherwise fall back to the base node wrapper
                var resolvedDataSource = this.FindContentForBaseNode(BaseNode?.GetDataSource(), _ => true) as BaseNodeWrapper;
                // The stored source is only returned while still rooted, so a deleted wrapper
                // yields null rather than a detached element.
                if (resolvedDataSource == null)
                {
                    return _dataSource != null && _dataSource.Rooted ? _dataSource : null;
                }

                return resolvedDataSource;
            }
            set
            {
                if (!ReferenceEquals(_dataSource, value))
                {
                    // Recorded with a Visual hint, unlike the identifier and path, which use
                    // Semantic.
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(DataSource), _dataSource, value, (BaseNodeWrapper t, TransactionItemCallbackReason _) =>
                    {
                        _dataSource = t;
                    }, TransactionHints.Visual);
                    _dataSource = value;
                }
            }
        }

        internal BaseNode BaseNode
        {
            get
            {
                return _baseNode;
            }

            set
            {
                if (_baseNode != value)
                {
                    // Drop the old association first so the table never maps the previous base
                    // node to this wrapper.
                    if (_baseNode != null)
                    {
                        BaseNodeToContentTable.RemoveFromTable(_baseNode, this);
                    }

                    TransactionRecruiter.EnlistPropertyItem(this, nameof(BaseNode), _baseNode, value, (BaseNode t, TransactionItemCallbackReason _) =>
                    {
                        _baseNode = t;
                    }, TransactionHints.Visual);

                    _baseNode = value;

                    if (_baseNode != null)
                    {
                        // WARNING / HACK:
                        // The BaseNodeToContentTable is replicating logic defined within the modeling framework to associate model elements with other model elements. When a subdiagram is deleted,
                        // there is a need to destroy an entire hierarchy of model elements. To prevent repeated connection/disconncting traffic against the model framework, the table is used
                        // to cache connections and reuse them later.
                        BaseNodeToContentTable.AddToTable(_baseNode, this);
                    }
                }
            }
        }

        /// <summary>
        /// Register again after an identifier change so the table entry reflects the current
        /// identity.
        /// </summary>
        protected override void OnIdentifierChanged(ContentId oldIdentifier)
        {
            base.OnIdentifierChanged(oldIdentifier);
            if (_baseNode != null)
            {
                BaseNodeToContentTable.AddToTable(_baseNode, this);
            }
        }

        /// <summary>
        /// Entries are made here too, because a base node can be assigned before the wrapper is
        /// attached.
        /// </summary>
        protected override void OnFirstAttach()
        {
            base.OnFirstAttach();
            if (_baseNode != null)
            {
                BaseNodeToContentTable.AddToTable(_baseNode, this);
            }
        }

        /// <summary>
        /// Remove the entry before deletion completes so the table holds no deleted wrappers.
        /// </summary>
        protected override void OnDeleting()
        {
            base.OnDeleting();
            if (_baseNode != null)
            {
                BaseNodeToContentTable.RemoveFromTable(_baseNode, this);
            }
        }

        public void RestoreDataSource()
        {
            BaseNode dataSource = DataSource?.BaseNode;
            // Only wrappers owned by a MappingDiagramNodeTerminal push their data source back; for
            // any other owner this does nothing.
            if (dataSource != null && Owner is MappingDiagramNodeTerminal)
            {
                BaseNode?.SetDataSource(dataSource, this);
            }
        }

        public void SnapshotState()
        {
            // Refresh saved property values based on the most recent state of the model
            BaseNodeIdentifier = BaseNode?.BaseNodeType.Identifier ?? Guid.Empty;
            NodePath = BaseNode?.NodePath;
            BaseNode dataSource = BaseNode?.GetDataSource();
            if (dataSource != null)
            {
                // Use the wrapper the DataSource directly maps to; when no wrapper is found, keep the current DataSource.
                DataSource = this.FindContentForBaseNode(dataSource, _ => true) as BaseNodeWrapper ?? DataSource;
            }
        }

        /// <summary>
        /// If the provided content is of type BaseNodeWrapper, the owner is returned, else the content is returned.
        /// </summary>
        /// <remarks>
        /// This is useful for many M3 editor scenarios where, for example, the owner is the content being dragged but in other scenarios the wrapper is the content being dragged.
        /// </remarks>
        public static Content WrapperOwnerOrSelf(Content content)
        {
            // Returns the wrapper's Owner, which is null for an unowned wrapper.
            if (content is BaseNodeWrapper wrapper)
            {
                return wrapper.Owner;
            }

            return content;
        }

        public static readonly PropertySymbol BaseNodeIdentifierPropertySymbol = Element.ExposeStaticProperty<BaseNodeWrapper>(
            nameof(BaseNodeIdentifier),
            obj => obj.BaseNodeIdentifier, (obj, value) => obj.BaseNodeIdentifier = (Guid)value,
            PropertySerializers.GuidSerializer,
            Guid.Empty);

        /// <summary>
        /// SerializeEmptyString keeps an empty path in the saved XML instead of omitting it.
        /// </summary>
        public static readonly PropertySymbol NodePathPropertySymbol = Element.ExposeStaticProperty<BaseNodeWrapper>(
            nameof(NodePath),
            obj => obj.NodePath, (obj, value) => obj.NodePath = (string)value,
            PropertySerializers.StringSerializer,
            string.Empty, PropertySymbolAttributes.SerializeEmptyString);

        /// <summary>
        /// Exposed under the name DataSource, so renaming that property changes the serialized
        /// name.
        /// </summary>
        public static readonly PropertySymbol AttachedToPropertySymbol = Element.ExposeStaticProperty<BaseNodeWrapper>(
            nameof(DataSource),
            obj => obj.DataSource, (obj, value) => obj.DataSource = (BaseNodeWrapper)value,
            PropertySerializers.NonObservingIdentifierReferenceSerializer,
            null);

        private BaseNode _baseNode;
        private Guid _baseNodeIdentifier = Guid.Empty;
        private string _nodePath = string.Empty;
        private BaseNodeWrapper _dataSource;
    }
}
