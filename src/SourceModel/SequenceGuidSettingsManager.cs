using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Common;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// This class will store the settings in the source model.  When we get messages from
    /// the engine about control guids and gateway sequenceIds getting deleted from the engine,
    /// we need to be able to delete them from the source model, but we don't have access to
    /// direct control guids for the deleted sequences... we can get the only instances of control guids
    /// when the user switches to another sequence.  We need these "old" control guids in
    /// order to delete them.  The reason we cant just remember the one we used to last have was
    /// that undo/redo operations would mess up the desired state.
    /// 
    /// So, for each gateway sequenceId we store, we store a corresponding control GUID
    /// </summary>
    public class SequenceGuidSettingsManager : UserSetting
    {
        #region Fields

        /// <summary>
        /// This is the name of the element under which all member gateway sequence ids are stored in the source model
        /// </summary>
        public const string ElementName = "SequenceGuidSettingsManager";

        #endregion

        #region Properties

        /// <inheritdoc />
        public override XName XmlElementName
        {
            // Persisted under the platform schema, unlike the pair elements it holds, which use
            // the definition schema.
            get { return XName.Get(ElementName, VeriStandSourceModelConstants.PlatformSchema); }
        }

        #endregion

        /// <summary>
        /// This is the factory method for creating instances of this class
        /// </summary>
        [XmlParserFactoryMethod(ElementName, VeriStandSourceModelConstants.PlatformSchema)]
        public static SequenceGuidSettingsManager Create(IElementCreateInfo elementCreateInfo)
        {
            // Built with the parameterless constructor, so _components exists before Initialize
            // reads the create info.
            var gsim = new SequenceGuidSettingsManager();
            gsim.Initialize(elementCreateInfo);
            return gsim;
        }

        #region Private methods

        /// <summary>
        /// Both constructors call this, so _components is never null once an instance exists.
        /// </summary>
        private void Initialize()
        {
            _components = new OwnerComponentCollection(this);
        }

        #endregion
        
        private OwnerComponentCollection _components;
        /// <summary>
        /// This is a per-instance lock. It only serializes calls to SetSequenceIds on the same
        /// manager.
        /// </summary>
        private readonly object _componentCollectionLock = new object();

        #region ctors

        /// <summary>
        /// For use by base classes in support of the Create factory method.
        /// </summary>
        public SequenceGuidSettingsManager()
        {
            Initialize();
        }

        /// <summary>
        /// Creates an Instance.
        /// </summary>
        public SequenceGuidSettingsManager(Project project)
            : base(project)
        {
            Initialize();
        }

        /// <summary>
        /// Gets the containing project for this element.
        /// </summary>
        public Project Project
        {
            // Returns null when the owning element is not a Project.
            get { return Element as Project; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Gets the list of sequence guid pairs
        /// </summary>
        public IEnumerable<SerializableSequenceGuidPairModel> SequencePairs => _components.OfType<SerializableSequenceGuidPairModel>();

        #endregion
        
        #region Overrides

        /// <summary>
        /// Gets a collection of child source model elements
        /// </summary>
        public override IEnumerable<Element> Components
        {
            // Exposes the live collection, so enumerating it while SetSequenceIds runs sees the
            // changes in progress.
            get { return _components; }
        }

        /// <summary>
        /// Indicates whether or not this element should be persisted to the XML file
        /// </summary>
        /// <param name="options">The element generation options</param>
        public override bool DoNotGenerateThisElement(ElementGenerationOptions options)
        {
            // A manager with nothing to write is left out of the file. An empty pair list
            // therefore leaves no element behind.
            return !ComponentsForGenerate(options).Any();
        }

        /// <summary>
        /// Only allow 1 of this element type in a SourceModel
        /// </summary>
        public override bool MultipleAllowed
        {
            // Only one may exist per project. The lookup by ElementName below depends on that.
            get { return false; }
        }

        /// <summary>
        /// This method gets a <see cref="SequenceGuidSettingsManager"/> instance from the model for the current project
        /// as compared to an instance cached off by the platform host.  This is useful in scenarios where the user has undone the
        /// initial instance of the settings manager cached off and they now have a new one in the source model, OR in cases where
        /// a project element was torn down and recreated with a new instance.
        /// </summary>
        /// <param name="host">The host / myService ref to get the active project from</param>
        /// <returns>A <see cref="SequenceGuidSettingsManager"/> instance, or null if one wasn't found.</returns>
        public static SequenceGuidSettingsManager GetSequenceGuidSettingsManager(ICompositionHost host)
        {
            // Always reads the active project, so a manager from an undone or rebuilt project is
            // not reused.
            var project = host.GetActiveProject();

            // A default project is treated the same as no project, and null is returned. Callers
            // must handle null.
            if (project != null && !project.IsDefault)
            {
                // Get the current instance from the source model... if its not there, we need to create the user settings
                // and set it in the source model so its all persisted in the file
                SequenceGuidSettingsManager manager = project.GetUserSetting(ElementName) as SequenceGuidSettingsManager;

                // The first request creates the manager.
                if (manager == null)
                {
                    // Its not there, create and set it
                    manager = new SequenceGuidSettingsManager(project);
                    // Storing the manager on the project lets later calls find this same instance,
                    // and makes it persist with the file.
                    project.SetUserSetting(manager);
                }

                return manager;
            }

            // No project, so theres nothing in the source model to load
            return null;
        }

        /// <summary>
        /// This will cause the settings manager to reset the list of sequence components
        /// by removing the old ones and adding in the new ones.  This will be called as a result
        /// of receiving the messages from the engine about guids we need to delete.
        /// </summary>
        /// <param name="sequenceIds"></param>
        public void SetSequenceIds(SerializableSequenceGuidPairModel[] sequenceIds)
        {
            // Snapshot, remove, then add runs under the lock, so two calls cannot interleave their
            // pairs.
            lock (_componentCollectionLock)
            {
                // Since this is the only place we are accessing/modifying the setting, lets be mindful of deadlocks
                // by the ComponentsLock
                var sequencePairs = new List<SerializableSequenceGuidPairModel>(SequencePairs);
                // SequencePairs is a lazy query over _components. The list copy made above lets
                // removal run without changing the collection being enumerated.
                foreach (var sequencePair in sequencePairs)
                {
                    RemoveComponent(sequencePair);
                }

                // A null array throws here, after the old pairs are already removed. An empty
                // array leaves the manager empty.
                foreach (var sequenceId in sequenceIds)
                {
                    // Pairs are added in array order, and duplicates are not filtered.
                    AddParsedComponent(sequenceId);
                }
            }
        }
    }
    #endregion
}
