/*
 * Makes a Boolean LED panel model alarm-aware by passing its alarm behavior to an
 * AlarmControlModelImplementation created in the constructor. The XML factory method builds the
 * model for the AlarmLED element in the VeriStand namespace, and XmlElementName writes that same
 * name back when saving. The helper receives the alarm properties, acknowledge calls,
 * property-change notifications, alarm event subscriptions and connect/disconnect callbacks.
 * Property type and default-value lookups ask the helper first and fall back to the LED base
 * class. Searches get the base searchable service, with the alarm channel added to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.PanelCommon.SourceModel;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Model for Alarm Boolean LED.
    /// </summary>
    [ExposeAttachedProperties(typeof(AlarmControlModelImplementation<AlarmBooleanLedModel>), "http://www.ni.com/VeriStand")]
    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Model is properly fully constructed before being used.")]
    public class AlarmBooleanLedModel : BooleanLEDModel, IAlarmControlModel, IDataEngineStateChangeObserver, IDirectionalControl, IViewElement
    {
        #region Private Members

        /// <summary>
        /// One constant serves both the parser registration and XmlElementName, so a saved AlarmLED
        /// element is parsed back by the same factory.
        /// </summary>
        private const string AlarmLedName = "AlarmLED";

        /// <summary>
        /// The helper stores every alarm property as an immediate value on this model, not in its
        /// own fields, so persistence and undo work on this model's property store.
        /// </summary>
        private readonly AlarmControlModelImplementation<AlarmBooleanLedModel> _alarmControlModelImplementation;

        #endregion

        #region Construction / Destruction / Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmBooleanLedModel"/> class.
        /// </summary>
        protected AlarmBooleanLedModel()
        {
            // Building the helper runs its constructor, which sets ContentVisibilitySymbol to
            // Visible on this model before the constructor body finishes.
            _alarmControlModelImplementation = new AlarmControlModelImplementation<AlarmBooleanLedModel>(this);
        }

        /// <summary>
        /// The parser calls this for AlarmLED elements in the VeriStand namespace. Because the
        /// constructor is protected, code outside subclasses gets instances only through this
        /// method.
        /// </summary>
        [XmlParserFactoryMethod(AlarmLedName, "http://www.ni.com/VeriStand")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", Justification = "This is a model factory method and is invoked via reflection.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "This is a model factory method and is invoked via reflection.")]
        public static AlarmBooleanLedModel CreateAlarmBooleanLedModel(IElementCreateInfo info)
        {
            AlarmBooleanLedModel model = new AlarmBooleanLedModel();
            // Initialize applies the creation info to the new model before it is returned to the
            // parser.
            model.Initialize(info);
            return model;
        }
        #endregion

        #region IAlarmControlModel Interface Properties
        /// <inheritdoc />
        public string Alarm
        {
            // The helper's setter does more than store the value: when binding is enabled it also
            // rewrites the content text and the label text from the channel path.
            get { return _alarmControlModelImplementation.Alarm; }
            set { _alarmControlModelImplementation.Alarm = value; }
        }

        /// <inheritdoc />
        public override XName XmlElementName
        {
            get { return XName.Get(AlarmLedName, "http://www.ni.com/VeriStand"); }
        }

        /// <inheritdoc />
        public override IEnumerable<ParsableNamespaceVersionCompatibility> ParsableNamespaceVersionCompatibility
        {
            get
            {
                // Adds the VeriStand namespace at VersionZero to the base list, so documents using
                // that namespace are accepted when this model is parsed.
                return base.ParsableNamespaceVersionCompatibility
                    .Concat(EnumerableHelper.ToEnumerable(new ParsableNamespaceVersionCompatibility(
                        "http://www.ni.com/VeriStand",
                        NamespaceSchema.VersionZero)));
            }
        }

        /// <summary>
        /// Controls whether assigning Alarm also rewrites the panel label. Turning it on copies the
        /// current alarm's label text at once.
        /// </summary>
        public bool IsLabelBoundToAlarm
        {
            get { return _alarmControlModelImplementation.IsLabelBoundToAlarm; }
            set { _alarmControlModelImplementation.IsLabelBoundToAlarm = value; }
        }

        /// <summary>
        /// Controls whether assigning Alarm also writes the derived label text into the LED
        /// content.
        /// </summary>
        public bool IsContentBoundToAlarm
        {
            get { return _alarmControlModelImplementation.IsContentBoundToAlarm; }
            set { _alarmControlModelImplementation.IsContentBoundToAlarm = value; }
        }

        /// <summary>
        /// Stored through the helper's BlinkPeriodSymbol. Its default is 1.0.
        /// </summary>
        public double BlinkPeriod
        {
            get { return _alarmControlModelImplementation.BlinkPeriod; }
            set { _alarmControlModelImplementation.BlinkPeriod = value; }
        }

        /// <summary>
        /// Returns at once. The acknowledge call runs without being awaited, and a failure shows up
        /// as a VeriStandConnection error on this model.
        /// </summary>
        public void AcknowledgeAlarm()
        {
            _alarmControlModelImplementation.AcknowledgeAlarm();
        }

        public void UnacknowledgeAlarm()
        {
            _alarmControlModelImplementation.UnacknowledgeAlarm();
        }
        #endregion

        #region IModelPropertyChangeNotification Members

        /// <summary>
        /// Forwarded so the helper can move the alarm-service registration when the Alarm property
        /// changes through a transaction.
        /// </summary>
        public void PropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
            _alarmControlModelImplementation.PropertyChanged(modelElement, propertyName, transactionItem);
        }
        #endregion

        #region IAlarmControlModel members
        /// <inheritdoc />
        public void RegisterAlarmStateChangedEventHandler(
            EventHandler<AlarmChangeEventArgs> alarmStateChangedEventHandler)
        {
            // The helper adds handlers through a WeakEventManager, so a subscription alone does
            // not keep the subscriber alive.
            _alarmControlModelImplementation.RegisterAlarmStateChangedEventHandler(alarmStateChangedEventHandler);
        }

        /// <inheritdoc />
        public void UnregisterAlarmStateChangedEventHandler(
            EventHandler<AlarmChangeEventArgs> alarmStateChangedEventHandler)
        {
            _alarmControlModelImplementation.UnregisterAlarmStateChangedEventHandler(alarmStateChangedEventHandler);
        }
        #endregion

        #region IDirectionalControl Members

        /// <inheritdoc />
        public override Directionality Directionality
        {
            // This control does not have a Write condition, and so is always considered readonly. Read-only controls can
            // be nested in containers, button controls, and event structures. Read-write controls can only be nested in
            // event structures.
            get { return Directionality.ReadOnly; }
            // A property setter is needed for the LabVIEW Control Editor; however, it does nothing since the control is
            // always considered readonly.
            set { }
        }

        #endregion

        /// <summary>
        /// Shows the panel label text when the control has a label, which is how this model appears
        /// in lists. Otherwise it uses the base text.
        /// </summary>
        public override string ToString()
        {
            var label = this.ToPanelControl().Label;
            if (label != null)
            {
                return label.Text;
            }
            return base.ToString();
        }

        /// <summary>
        /// The helper answers only for Alarm, IsLabelBoundToAlarm, IsContentBoundToAlarm and
        /// BlinkPeriod. For example, Alarm gives string. Any other identifier goes to the LED base
        /// class.
        /// </summary>
        public override Type GetPropertyType(PropertySymbol identifier)
        {
            Type alarmModelType;
            if (!_alarmControlModelImplementation.GetPropertyType(identifier, out alarmModelType))
            {
                return base.GetPropertyType(identifier);
            }
            else
            {
                return alarmModelType;
            }
        }

        /// <summary>
        /// Same order as GetPropertyType. For example, BlinkPeriod gives 1.0 from the helper, and
        /// unknown identifiers use the base default.
        /// </summary>
        public override object DefaultValue(PropertySymbol identifier)
        {
            object alarmDefaultValue;
            if (!_alarmControlModelImplementation.GetDefaultValue(identifier, out alarmDefaultValue))
            {
                return base.DefaultValue(identifier);
            }
            else
            {
                return alarmDefaultValue;
            }
        }

        /// <inheritdoc />
        public override NationalInstruments.Core.QueryResult<T> QueryService<T>()
        {
            // For ISearchable it reuses the base service's first result, or makes a
            // DefaultSearchableService when there is none. The helper then adds the alarm channel
            // as a searchable property and installs its own replace function.
            if (typeof(T) == typeof(ISearchable))
            {
                var alarmSearchableService = base.QueryService<ISearchable>().FirstOrDefault()
                    ?? new DefaultSearchableService(this);
                _alarmControlModelImplementation.UpdateISearchable(alarmSearchableService);
                // The as-cast succeeds here because T was just checked to be ISearchable.
                return new NationalInstruments.Core.QueryResult<T>(alarmSearchableService as T);
            }

            return base.QueryService<T>();
        }
        #region ICheckConnection Members
        /// <inheritdoc />
        public Task OnConnectingAsync()
        {
            // Nothing is needed before connecting, so this returns a task that is already
            // complete.
            return Task.CompletedTask;
        }
        /// <inheritdoc />
        public async Task OnConnectedAsync()
        {
            // After connecting, the helper registers the current alarm channel with the alarm
            // service, if the model is on a screen.
            await _alarmControlModelImplementation.OnConnectedAsync();
        }
        /// <inheritdoc />
        public Task OnDisconnectingAsync()
        {
            return Task.CompletedTask;
        }
        /// <inheritdoc />
        public async Task OnDisconnectedAsync()
        {
            // After disconnecting, the helper unregisters the current alarm channel, if one is
            // set.
            await _alarmControlModelImplementation.OnDisconnectedAsync();
        }
        /// <inheritdoc />
        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }
        /// <inheritdoc />
        public Task OnShutdownAsync()
        {
            return Task.CompletedTask;
        }
        #endregion ICheckConnection Members
    }
}
