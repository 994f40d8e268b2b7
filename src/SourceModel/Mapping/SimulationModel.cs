using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SCTCommon.Logging;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.VeriStand.Properties;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Mapping diagram node for a simulation model, backed by a system definition Model in
    /// BaseNode.
    /// </summary>
    public class SimulationModel : MappingDiagramNode
    {
        #region Xml settings

        public const string ElementName = "SimulationModel";

        #endregion

        #region const

        /// <summary>
        /// The value of the default decimation value for a new model.
        /// </summary>
        private const int DefaultDecimation = 1;

        /// <summary>
        /// The value of the default initial state for a new model.
        /// </summary>
        private const ModelCommandState DefaultInitialState = ModelCommandState.Default;

        #endregion

        #region Private data members

        private ModelCommandState _initialState;

        /// <summary>
        /// The path of the model.
        /// </summary>
        private string _path = string.Empty;

        /// <summary>
        /// Model decimation.
        /// </summary>
        private int _decimation = DefaultDecimation;

        /// <summary>
        /// Model processor.
        /// </summary>
        private int _modelProcessor = -2;

        /// <summary>
        /// Defaults to true. It is passed to the Model when loading or reloading, so it must be set
        /// before a load.
        /// </summary>
        private bool _segmentVectors = true;

        private string _lastLoadError = string.Empty;

        #endregion
        
        #region Construction, Initialization and Serialization

        /// <summary>
        /// Constructs a new instance of the class.
        /// </summary>
        protected SimulationModel()
        {
        }

        /// <summary>
        /// Extends <see cref="Element.XmlElementName"/> to provide the name of the class
        /// when serializing.
        /// </summary>
        public override XName XmlElementName
        {
            get
            {
                // Must match the namespace in the XmlParserFactoryMethod attribute on Create, or
                // saved nodes are not parsed back.
                return XName.Get(ElementName, "http://www.ni.com/VeriStand");
            }
        }

        /// <summary>
        /// Gets or sets the path of the model.
        /// </summary>
        public string Path
        {
            get
            {
                return _path;
            }

            set
            {
                // Equal values enlist nothing, so no undo entry is made.
                if (_path != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(Path), _path, value, (v, _) => _path = v, TransactionHints.Semantic);
                    _path = value;
                }
            }
        }


        /// <summary>
        /// Call the constructor of this class and the base diagram node.
        /// </summary>
        /// <param name="elementCreateInfo">Object to create a new instance of the class.</param>
        /// <returns>New instance of the class.</returns>
        [XmlParserFactoryMethod(ElementName, "http://www.ni.com/VeriStand")]
        public static SimulationModel Create(IElementCreateInfo elementCreateInfo)
        {
            var node = new SimulationModel();
            node.Initialize(elementCreateInfo);
            return node;
        }

        /// <summary>
        /// Gets the SystemDefinition representation of this instance
        /// </summary>
        public Model Model
        {
            get { return (Model)BaseNode; }
        }

        /// <summary>
        /// Gets or sets the initial state of the model.
        /// </summary>
        public ModelCommandState InitialState
        {
            get
            {
                return _initialState;
            }

            set
            {
                if (_initialState != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(InitialState), _initialState, value, (v, _) => _initialState = v, TransactionHints.Semantic);
                    _initialState = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the decimation factor for the model.
        /// </summary>
        public int Decimation
        {
            get
            {
                return _decimation;
            }

            set
            {
                if (_decimation != value)
                {
                    // Values below 1 are rejected before enlisting, so no transaction item is
                    // recorded. The rule also keeps Rate from dividing by zero.
                    if (value < 1)
                    {
                        throw new ArgumentException("Decimation cannot be zero or a negative number.");
                    }

                    TransactionRecruiter.EnlistPropertyItem(this, nameof(Decimation), _decimation, value, (v, _) => _decimation = v, TransactionHints.Semantic);
                    _decimation = value;
                }
            }
        }

        /// <summary>
        /// Gets that rate at which the model executes.
        /// </summary>
        public double Rate
        {
            get
            {
                // Example: engine rate 1000 and decimation 4 give 250. With no Target or no
                // "Engine Rate" property the result is 0.
                return GetControllerEngineRate() / _decimation;
            }
        }

        /// <summary>
        /// Gets or sets the processor to which this model will be deployed.
        /// </summary>
        public int ModelProcessor
        {
            get
            {
                return _modelProcessor;
            }

            set
            {
                if (ModelProcessor != value)
                {
                    // -2 is the only negative value allowed. It is the field default, the
                    // serializer default, and the value passed when a new Model is built.
                    if (value < 0 && value != -2)
                    {
                        throw new ArgumentException("Model processor cannot be a negative number other than -2");
                    }

                    TransactionRecruiter.EnlistPropertyItem(this, nameof(ModelProcessor), _modelProcessor, value, (v, _) => _modelProcessor = v, TransactionHints.Semantic);
                    _modelProcessor = value;
                }
            }
        }

        /// <summary>
        /// Whether each vector port should have its own node or if all vector ports
        /// should be combined into a single vector port node.
        /// </summary>
        public bool SegmentVectors
        {
            get
            {
                return _segmentVectors;
            }

            // Changed only from RefreshFromBaseNode and
            // TransactChangeVectorPortSpecificationAsync.
            private set
            {
                if (_segmentVectors != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(SegmentVectors), _segmentVectors, value, (v, _) => _segmentVectors = v, TransactionHints.Semantic);
                    _segmentVectors = value;
                }
            }
        }

        /// <summary>
        /// The error from the last LoadModel.
        /// </summary>
        public string LastLoadError
        {
            get { return _lastLoadError; }
            // No change check: every set, including resetting to empty, enlists a transaction
            // item.
            set
            {
                TransactionRecruiter.EnlistPropertyItem(this, nameof(LastLoadError), _lastLoadError, value, (v, _) => _lastLoadError = v, TransactionHints.Semantic);
                _lastLoadError = value;
            }
        }
        #endregion

        #region Overrides for OnAdding, OnAdded, ReportMessages
        /// <summary>
        /// Initialize this node from the element create info. It will also
        /// create a new model if necessary. 
        /// </summary>
        protected override void Initialize(IElementCreateInfo info)
        {
            base.Initialize(info);

            // Runs after base.Initialize so Model is available. It syncs Path, Name and the label
            // from the Model.
            UpdateNameToDefault();

            if (Model != null)
            {
                // New models are aggregating so this setting will not get saved with the
                // file unless it is propagated to the real systemdefinition object.
                _segmentVectors = Model.SegmentVectors;
            }
        }

        public override void InitializeLabel(DiagramLabel label)
        {
            base.InitializeLabel(label);
            // The label is made editable after base initialization.
            label.IsReadOnly = false;
        }

        protected override IDocumentation CreateDocumentation()
        {
            // "Select Model" is shown while the node has no name.
            return new Documentation()
            {
                InstanceName = string.IsNullOrEmpty(Name) ? "Select Model" : Name,
                Name = LocalizedStrings.SimulationModel_Name
            };
        }

        protected internal override TerminalSide GetPreferredTerminalSide(MappingDiagramNodeTerminal terminal)
        {
            // Inputs are placed on the left and all other terminals on the right.
            return terminal.Direction == Direction.Input ? TerminalSide.Left : TerminalSide.Right;
        }

        /// <summary>
        /// Runs the LoadModelSystemDefinition task, but also queues up a change tag indicating
        /// that the model was loaded.  The load of the model from storage gets special mention
        /// instead of a generic property change.
        /// </summary>
        /// <param name="modelPath">The path of the model to load.</param>
        /// <param name="transaction">The transaction to associate the file load tag with.</param>
        private async Task LoadModelAsync(string modelPath, IAsyncActiveTransaction transaction)
        {
            await ActivityHelpers.ContinueOnUI(Host, AsyncTaskPriorityToken.WorkerNormal, nameof(LoadModelAsync));

            // Clears any error from an earlier attempt; it is set again only if this load fails.
            LastLoadError = string.Empty;

            string errorTranslation = string.Empty;
            bool loadSuccess = false;

            var model = Model;
            if (model == null)
            {
                var engine = Target.GetSimulationModels();
                var models = engine.GetModels();

                // We have to come up with a name if the model doesn't already exist
                string newModelName = LongPath.GetFileNameWithoutExtension(modelPath);
                // The file name is made unique among the existing models so the new child does not
                // clash.
                newModelName = VeriStandHelper.FindUniqueNameForChild(models.BaseNodeType, newModelName, false);

                // It doesn't exist, so we have to create it
                try
                {
                    // The Model is built on a background thread. The code returns to the UI thread
                    // below before touching the model list or BaseNode.
                    await ActivityHelpers.ContinueOnBackground(Host, AsyncTaskPriorityToken.WorkerNormal, nameof(LoadModelAsync));

                    // A new Model gets processor -2 and DefaultDecimation, not this node's current
                    // Decimation or ModelProcessor. It does use _segmentVectors.
                    model = new Model(newModelName, string.Empty, modelPath, -2, DefaultDecimation, 0, _segmentVectors, false, false);
                    loadSuccess = model.LoadSuccess;
                }
                catch (VeriStandException vse)
                {
                    errorTranslation = vse.Message;
                    loadSuccess = false;
                }

                // The UI thread is needed again before the model tree and BaseNode are changed.
                await ActivityHelpers.ContinueOnUI(Host, nameof(LoadModelAsync));
                if (loadSuccess)
                {
                    // The Model is added to the tree and attached only on success. A failed Model
                    // is dropped.
                    this.EnlistBaseNodeAdd(models, model);
                    BaseNode = model;
                }
            }
            else
            {
                // Snapshots are taken before the reload so Reconnect and the removed-content check
                // compare against the previous terminals.
                var oldSnapshot = ModelSnapshot.TakeSnapshot(this);
                var oldTerminalState = ModelSnapshot.SnapshotTerminalsRemovedContentState(this);

                string[] unloadedElements = null;
                try
                {
                    // The load may blow up (for instance the file is gone)
                    Model.ReloadModelFromPath(modelPath, _segmentVectors, out unloadedElements);
                    // A reload that returns without throwing but reports LoadSuccess false still
                    // counts as a failure.
                    loadSuccess = Model.LoadSuccess;
                }
                catch (VeriStandException vse)
                {
                    errorTranslation = vse.Message;
                    loadSuccess = false;
                }

                if (loadSuccess)
                {
                    // Terminals are reconnected only on success; on failure they are left as they
                    // were.
                    Reconnect(oldSnapshot, unloadedElements, true);
                    EnlistTerminalsRemoveContentChanged(oldTerminalState, ModelSnapshot.SnapshotTerminalsRemovedContentState(this));
                }
            }

            LogHelper.LogUserMessage(Host, new DebugMessage(Name,
                              DebugMessageSeverity.Normal,
                              "Load model " + (loadSuccess ? "succeeded." : "failed.")));

            if (loadSuccess)
            {
                // Update the name and short description according to the new Model
                UpdateNameToDefault();
                EnsureView(EnsureViewHints.FitsIntoView | EnsureViewHints.MaximumZoom);
                // The FileLoaded tag is added only on success. On failure the error is stored and
                // reported by ReportMessagesForNode.
                transaction.AddTag(new SimulationModelChangeTag(this, SimulationModelChangeReason.FileLoaded));
            }
            else
            {
                LastLoadError = errorTranslation;
            }
        }

        /// <summary>
        /// Provide an estimate of the decimation rate required to run this model at
        /// its BaseRate.
        /// </summary>
        /// <param name="autoDecimation">Open, invalid models return false.
        /// Configured and deployed models return the autodecimation estimate based on
        /// the user's Decimation setting of the controller. The autodecimation will be
        /// 1 if the model rate is as fast as or faster than the Engine Rate.</param>
        public bool TryGetAutoSelectDecimationValue(out int autoDecimation)
        {
            // Set to 1 even when false is returned.
            autoDecimation = 1;
            if (Model == null || (Model.BaseRate == 0))
            {
                return false;
            }

            var engineRate = GetControllerEngineRate();
            // Example: engine rate 1000 and BaseRate 10000 give 1e6/10000 = 100, so 1000/100 = 10.
            var inverseModelBaseRate = 1e6 / Model.BaseRate;
            // Math.Round rounds midpoints to even by default, so 2.5 gives 2.
            var decimation = (int)(Math.Round(engineRate / inverseModelBaseRate, 0));

            // Results below 1 are raised to 1. A ratio of 0.4 rounds to 0 and becomes 1, as does
            // an engine rate of 0.
            autoDecimation = Math.Max(decimation, 1);
            return true;
        }

        public void ImportParameters(IEnumerable<ModelParameter> parameters)
        {
            var oldSnapshot = ModelSnapshot.TakeSnapshot(this);

            // The value argument is unused. Undo and redo replay the inverse or the same operation
            // on the captured parameters.
            TransactionRecruiter.EnlistPropertyItem(this, "ImportParameters", parameters, new List<ModelParameter>(), (v, r) =>
            {
                if (r == TransactionItemCallbackReason.UndoCommit)
                {
                    Model.RemoveParameters(parameters);
                }
                else if (r == TransactionItemCallbackReason.RedoCommit)
                {
                    Model.ImportParameters(parameters);
                }
            }, TransactionHints.Semantic);

            // The change is applied after enlisting. Reconnect compares against the snapshot taken
            // before it.
            Model.ImportParameters(parameters);
            Reconnect(oldSnapshot, null);
        }

        public void RemoveParameters(IEnumerable<ModelParameter> parameters)
        {
            var oldSnapshot = ModelSnapshot.TakeSnapshot(this);

            // Mirror of ImportParameters: undo imports, redo removes.
            TransactionRecruiter.EnlistPropertyItem(this, "RemoveParameters", parameters, new List<ModelParameter>(), (v, r) =>
            {
                if (r == TransactionItemCallbackReason.UndoCommit)
                {
                    Model.ImportParameters(parameters);
                }
                else if (r == TransactionItemCallbackReason.RedoCommit)
                {
                    Model.RemoveParameters(parameters);
                }
            }, TransactionHints.Semantic);

            Model.RemoveParameters(parameters);
            Reconnect(oldSnapshot, null);
        }

        public void ImportSignals(IEnumerable<ModelSignal> signals)
        {
            var oldSnapshot = ModelSnapshot.TakeSnapshot(this);

            // Same pattern as ImportParameters, for signals.
            TransactionRecruiter.EnlistPropertyItem(this, "ImportSignals", signals, new List<ModelSignal>(), (v, r) =>
            {
                if (r == TransactionItemCallbackReason.UndoCommit)
                {
                    Model.RemoveSignals(signals);
                }
                else if (r == TransactionItemCallbackReason.RedoCommit)
                {
                    Model.ImportSignals(signals);
                }
            }, TransactionHints.Semantic);

            Model.ImportSignals(signals);
            Reconnect(oldSnapshot, null);
        }

        public void RemoveSignals(IEnumerable<ModelSignal> signals)
        {
            var oldSnapshot = ModelSnapshot.TakeSnapshot(this);

            // Mirror of ImportSignals: undo imports, redo removes.
            TransactionRecruiter.EnlistPropertyItem(this, "RemoveSignals", signals, new List<ModelSignal>(), (v, r) =>
            {
                if (r == TransactionItemCallbackReason.UndoCommit)
                {
                    Model.ImportSignals(signals);
                }
                else if (r == TransactionItemCallbackReason.RedoCommit)
                {
                    Model.RemoveSignals(signals);
                }
            }, TransactionHints.Semantic);

            Model.RemoveSignals(signals);
            Reconnect(oldSnapshot, null);
        }

        protected override void UpdateBaseNodeRepresentationOnPropertyChange(TransactionItem item)
        {
            base.UpdateBaseNodeRepresentationOnPropertyChange(item);
            if (item.PropertyName == nameof(Decimation))
            {
                // The node value is pushed to the Model only when they differ, and the push is
                // enlisted so undo restores the Model value. oldValue holds the node's current
                // value, which becomes the Model's value.
                if (Decimation != Model.Decimation)
                {
                    var oldValue = Decimation;
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(Decimation), Model.Decimation, oldValue, (v, _) => Model.Decimation = v, TransactionHints.Semantic);
                    Model.Decimation = oldValue;
                }
            }
            else if (item.PropertyName == nameof(InitialState))
            {
                if (InitialState != Model.GetExecutionSection().GetModelCommand().InitialState)
                {
                    var oldValue = InitialState;
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(InitialState), Model.GetExecutionSection().GetModelCommand().InitialState, oldValue, (v, _) => Model.GetExecutionSection().GetModelCommand().InitialState = v, TransactionHints.Semantic);
                    Model.GetExecutionSection().GetModelCommand().InitialState = oldValue;
                }
            }
            else if (item.PropertyName == nameof(ModelProcessor))
            {
                if (ModelProcessor != Model.Processor)
                {
                    var oldValue = ModelProcessor;
                    // Enlisted under "Processor", the name ProcessorPropertySymbol uses.
                    TransactionRecruiter.EnlistPropertyItem(this, "Processor", Model.Processor, oldValue, (v, _) => Model.Processor = v, TransactionHints.Semantic);
                    Model.Processor = oldValue;
                }
            }
        }

        internal override void RefreshFromBaseNode()
        {
            base.RefreshFromBaseNode();

            if (Model != null)
            {
                UpdateNameToDefault();
                // These setters enlist only on change. Decimation and ModelProcessor throw if the
                // Model holds a value outside their allowed range.
                SegmentVectors = Model.SegmentVectors;
                // DLLPath is resolved against the folder of the document. Path becomes null when
                // DLLPath is null.
                Path = Model.DLLPath?.GetAbsolutePath(NationalInstruments.VeriStand.SystemDefinitionAPI.Utilities.StripPath(Model.GetDocumentPath()));
                InitialState = Model.GetExecutionSection().GetModelCommand().InitialState;
                Decimation = Model.Decimation;
                ModelProcessor = Model.Processor;
            }
        }

        private void UpdateNameToDefault()
        {
            if (Model != null)
            {
                Path = Model.DLLPath?.GetAbsolutePath(NationalInstruments.VeriStand.SystemDefinitionAPI.Utilities.StripPath(Model.GetDocumentPath()));
                Name = Model.Name;
                if (Label != null)
                {
                    Label.Text = Name;
                }
            }
        }
        private double GetControllerEngineRate()
        {
            double rate = 0;
            // The rate stays 0 when there is no Target or the property is missing.
            Target?.BaseNodeType.GetDoubleProperty("Engine Rate", out rate);
            return rate;
        }

        protected override void OnDeleting()
        {
            // The NodeDeleted tag is queued only when a composite transaction is active.
            ITransactionInfo businessObjectTransaction = TransactionManager.ActiveCompositeTransaction;
            if (businessObjectTransaction != null)
            {
                var tag = new SimulationModelChangeTag(this, SimulationModelChangeReason.NodeDeleted);
                //The order in which tags NodeAdded/NodeDeleted are queued determines the order in which the OpenModel/CloseModel will be ocurring,
                //since we are adding it during the OnDeleting, it ensures closemodel remains as the last tag irrespective of when the NodeAdded Tag was queued.
                businessObjectTransaction.AddTag(tag);
            }
            base.OnDeleting();
        }

        protected override void ReportMessagesForNode()
        {
            base.ReportMessagesForNode();
            if (!string.IsNullOrEmpty(LastLoadError))
            {
                ReportMessage(this, MessageSeverity.Error, LastLoadError);
            }
        }
        #endregion

        internal async Task TransactChangeVectorPortSpecificationAsync(bool segment)
        {
            using (var transaction = await TransactionManager.BeginTopLevelTransactionAsync("Change vector segmentation"))
            {
                // Set before the reload, because LoadModelAsync passes _segmentVectors to the
                // Model.
                SegmentVectors = segment;
                await LoadModelAsync(Path, transaction);
                await transaction.CommitAsync();
                // Discarding after the commit leaves no undo or redo across the reload.
                TransactionManager.DiscardAllTransactions();
            }
        }

        internal async Task TransactLoadModelAsync(string path)
        {
            using (var transaction = await TransactionManager.BeginTopLevelTransactionAsync("Load Model"))
            {
                // Await to asynchronously load the model.
                await LoadModelAsync(path, transaction);

                // After the model load completes (or fails), commit all transactions.
                await transaction.CommitAsync();

                // Discard all transactions so that a redo is not possible for new models.
                TransactionManager.DiscardAllTransactions();
            }
        }

        /// <summary>
        /// Default string.Empty matches the field default.
        /// </summary>
        public static readonly PropertySymbol PathPropertySymbol = ExposeStaticProperty<SimulationModel>
         (nameof(Path),
         n => ((SimulationModel)n).Path,
         (n, v) => ((SimulationModel)n).Path = (string)v,
         PropertySerializers.StringSerializer,
         string.Empty);

        public static readonly PropertySymbol InitialStatePropertySymbol = ExposeStaticProperty<SimulationModel>
        (nameof(InitialState),
        n => ((SimulationModel)n).InitialState,
        (n, v) => ((SimulationModel)n).InitialState = (ModelCommandState)v,
        PropertySerializers.IntegerSerializer,
        ModelCommandState.Default
        );

        /// <summary>
        /// Default 1 equals DefaultDecimation and the field default.
        /// </summary>
        public static readonly PropertySymbol DecimationPropertySymbol = ExposeStaticProperty<SimulationModel>
            (nameof(Decimation),
            n => ((SimulationModel)n).Decimation,
            (n, v) => ((SimulationModel)n).Decimation = (int)v,
            PropertySerializers.IntegerSerializer,
            1);

        /// <summary>
        /// Persisted under the name "Processor", not the property name. Renaming it changes the
        /// saved form.
        /// </summary>
        public static readonly PropertySymbol ProcessorPropertySymbol = ExposeStaticProperty<SimulationModel>
            ("Processor",
            n => ((SimulationModel)n).ModelProcessor,
            (n, v) => ((SimulationModel)n).ModelProcessor = (int)v,
            PropertySerializers.IntegerSerializer,
            -2);

        /// <summary>
        /// Persisted so a load error is still reported after the file is reopened.
        /// </summary>
        public static readonly PropertySymbol LastLoadErrorPropertySymbol = ExposeStaticProperty<SimulationModel>
            (nameof(LastLoadError),
            n => ((SimulationModel)n).LastLoadError,
            (n, v) => ((SimulationModel)n).LastLoadError = (string)v,
            PropertySerializers.StringSerializer,
            string.Empty);
    }
}
