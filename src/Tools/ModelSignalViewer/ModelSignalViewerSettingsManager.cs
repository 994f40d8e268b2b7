using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.Shell;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// An IUserSettings associated with projects, to provide saving and loading of ModelSignalViewerTool settings
    /// to the project from the Model Signal Viewer tool.
    /// </summary>
    public class ModelSignalViewerSettingsManager : UserSetting
    {
        /// <inheritdoc/>
        public override XName XmlElementName
        {
            get
            {
                // Must match the name and namespace in the factory attribute so the saved element
                // can be parsed back.
                return XName.Get(ElementName, "http://www.ni.com/VeriStand");
            }
        }

        /// <summary>
        /// Factory create method for the element.
        /// </summary>
        /// <param name="elementCreateInfo">The create info.</param>
        /// <returns>Returns an element of the correct type.</returns>
        [XmlParserFactoryMethod(ElementName, "http://www.ni.com/VeriStand")]
        public static ModelSignalViewerSettingsManager Create(IElementCreateInfo elementCreateInfo)
        {
            var element = new ModelSignalViewerSettingsManager();
            element.Initialize(elementCreateInfo);
            return element;
        }

        private NationalInstruments.SourceModel.OwnerComponentCollection _components;
        /// <summary>
        /// Serializes SetSignals and SaveGroupStates. The Signals, GroupStates and Components
        /// getters read without it.
        /// </summary>
        private readonly object _componentCollectionLock = new object();

        private void Initialize()
        {
            // Both constructors call this, including the one the factory uses, so _components is
            // never null.
            _components = new OwnerComponentCollection(this);
        }

        /// <summary>
        /// Constructor for the manager.
        /// </summary>
        public ModelSignalViewerSettingsManager()
        {
            Initialize();
        }

        /// <summary>
        /// Constructor for the manager with a value
        /// </summary>
        /// <param name="project">Parent project</param>
        public ModelSignalViewerSettingsManager(Project project) : base(project)
        {
            Initialize();
        }

        /// <summary>
        /// XmlElementName element name
        /// </summary>
        public const string ElementName = "ModelSignalViewerSettingsManager";

        /// <summary>
        /// Gets the parent <see cref="Project"/>.
        /// </summary>
        public Project Project
        {
            get
            {
                // Null when the parent element is not a Project.
                return Element as Project;
            }
        }

        /// <summary>
        /// Gets an enumeration of all <see cref="ModelSignalUserSetting"/>s in this element.
        /// </summary>
        public IEnumerable<ModelSignalUserSetting> Signals
        {
            get
            {
                return _components.OfType<ModelSignalUserSetting>();
            }
        }

        /// <summary>
        /// Gets an enumeration of all <see cref="GroupExpandedCollapsedSetting"/>s in this element.
        /// </summary>
        public IEnumerable<GroupExpandedCollapsedSetting> GroupStates
        {
            get
            {
                return _components.OfType<GroupExpandedCollapsedSetting>();
            }
        }

        /// <summary>
        /// Gets an enumeration of the components contained in the current element instance.
        /// </summary>
        public override IEnumerable<Element> Components
        {
            get
            {
                return _components;
            }
        }

        /// <summary>
        /// Do not generate this element if it has no children
        /// </summary>
        /// <param name="options">Generate options</param>
        /// <returns>True for not saving this element</returns>
        public override bool DoNotGenerateThisElement(ElementGenerationOptions options)
        {
            // Skips saving when nothing would be written, so an empty manager leaves no trace in
            // the project.
            return !ComponentsForGenerate(options).Any();
        }

        /// <inheritdoc/>
        public override bool MultipleAllowed { get { return false; } }

        /// <summary>
        /// Gets the ModelSignalViewerSettingsManager from the active project. If needed, it creates the ModelSignalViewerSettingsManager and adds it to the active project.
        /// </summary>
        /// <returns>Returns the ModelSignalViewerSettingsManager for the active project.</returns>
        public static ModelSignalViewerSettingsManager GetModelSignalViewerSettingsManager(ICompositionHost host)
        {
            var activeProject = host.GetSharedExportedValue<IDocumentManager>().ActiveProject;
            ModelSignalViewerSettingsManager modelSignalViewerSettingsManager = null;

            // Runs only for a non-null project that is not the default one. Otherwise null is
            // returned, and callers must handle that.
            if (!activeProject?.IsDefault ?? false)
            {
                // MultipleAllowed is false, so an existing manager is reused instead of adding a
                // second one.
                modelSignalViewerSettingsManager = activeProject.GetUserSetting(ElementName) as ModelSignalViewerSettingsManager;
                if (modelSignalViewerSettingsManager == null)
                {
                    modelSignalViewerSettingsManager = new ModelSignalViewerSettingsManager(activeProject);
                    activeProject.SetUserSetting(modelSignalViewerSettingsManager);
                }
            }

            return modelSignalViewerSettingsManager;
        }

        /// <summary>
        /// Sets all ModelSignalUserSettings of this element from an array.
        /// </summary>
        /// <param name="signals">The ModelSignalUserSettings.</param>
        public void SetSignals(ModelSignalUserSetting[] signals)
        {
            lock (_componentCollectionLock)
            {
                // Copies first because RemoveComponent changes the collection being enumerated.
                // Only signal settings are replaced; group states stay.
                foreach (var signal in new List<ModelSignalUserSetting>(Signals))
                {
                    RemoveComponent(signal);
                }

                foreach (var signal in signals)
                {
                    AddParsedComponent(signal);
                }
            }
        }

        /// <summary>
        /// Saves the expanded/collapsed state of groups in this element.
        /// </summary>
        /// <param name="groups">The group settings holding the names and expanded/collapsed state of the groups.</param>
        public void SaveGroupStates(GroupExpandedCollapsedSetting[] groups)
        {
            lock (_componentCollectionLock)
            {
                // Copies first because RemoveComponent changes the collection being enumerated.
                // Only group states are replaced; signal settings stay.
                foreach (var group in new List<GroupExpandedCollapsedSetting>(GroupStates))
                {
                    RemoveComponent(group);
                }

                foreach (var group in groups)
                {
                    AddParsedComponent(group);
                }
            }
        }
    }
}
