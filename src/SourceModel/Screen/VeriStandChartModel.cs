using NationalInstruments.Controls;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Serialization;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ServiceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    using NationalInstruments.VeriStand.Resources;

    /// <summary>
    /// Source model represents the widget used to display querried data and historical waveforms from
    /// VeriStand.
    /// </summary>
    public class VeriStandChartModel : HmiChartModel
    {
        #region Transient

        /// <summary>
        /// Formatter to display time in relative
        /// </summary>
        public static readonly SMValueFormatter RelativeTimeFormatter = new SMValueFormatter("LVRelativeSeconds", "N0");

        /// <summary>
        /// The PropertySymbol pointing to the StreamingRate
        /// </summary>
        public static readonly PropertySymbol StreamingRateSymbol = UIModel.ExposePropertySymbol<HmiChartModel>("StreamingRate", 100.0);

        #endregion Transient

        #region Persisted Properties

        /// <summary>
        /// The PropertySymbol pointing to the UseAbsolure
        /// </summary>
        public static readonly PropertySymbol UseAbsoluteTimeSymbol = UIModel.ExposePropertySymbol<VeriStandChartModel>("UseAbsoluteTime", false);

        #endregion Persisted Properties

        internal VeriStandChartModel()
        {
        }

        private IWorkspace2 _workspace;

        /// <summary>
        /// A target may appear more than once if it is undeployed repeatedly. Entries are removed
        /// together on redeploy and all cleared on disconnect.
        /// </summary>
        private readonly List<string> _undeployedTargets = new List<string>();

        /// <summary>
        /// The old workspace is unsubscribed before the new one is subscribed. The handler is
        /// therefore attached to at most one workspace, and setting the same instance again never
        /// subscribes twice.
        /// </summary>
        private void SetWorkspace(IWorkspace2 value)
        {
            if (_workspace != value)
            {
                if (_workspace != null) { _workspace.TargetStateChangeEvent -= HandleTargetStateChange; }
                _workspace = value;
                if (_workspace != null) { _workspace.TargetStateChangeEvent += HandleTargetStateChange; }
            }
        }

        /// <summary>
        /// Creates a VeriStand axis.
        /// </summary>
        /// <param name="info">The creation info.</param>
        /// <returns>A plot.</returns>
        public override CartesianAxisModel CreateAxis(IElementCreateInfo info)
        {
            return VeriStandChartAxisModel.Create(info);
        }

        /// <summary>
        /// Gets the horizontal axis of this plot.
        /// </summary>
        public VeriStandChartAxisModel HorizontalAxis
        {
            // Null when no horizontal axis of this type exists.
            get { return Components.OfType<VeriStandChartAxisModel>().FirstOrDefault(model => model.Orientation == SMOrientation.Horizontal); }
        }

        /// <summary>
        /// Tracks undeployed targets and reconnects when one of them is deployed again while the run time is running.
        /// </summary>
        private void HandleTargetStateChange(object sender, TargetStateChangeEventArgs e)
        {
            if (e.TargetState == TargetState.Deployed)
            {
                using (AcquireModelReadLock())
                {
                    var provider = Host.ActiveRunTimeServiceProvider();
                    // A reconnect happens only for a target that was seen undeployed while
                    // connected, and only if the run time is running. All matching entries are
                    // removed, so one redeploy reconnects once.
                    if (_undeployedTargets.RemoveAll(target => target.Equals(e.Target, StringComparison.CurrentCulture)) > 0 && provider.Status == RunTimeProviderStatus.Running)
                    {
                        // The old connection is torn down before reconnecting. The reconnect is
                        // not awaited, so the event handler returns at once.
                        DisconnectCleanUp();
                        OnConnectedAsync().IgnoreAwait("HandleTargetStateChange");
                    }
                }
            }
            else if (e.TargetState == TargetState.Undeployed)
            {
                using (AcquireModelReadLock())
                {
                    // Added under the same lock that guards removal and clearing.
                    _undeployedTargets.Add(e.Target);
                }
            }
        }

        /// <remarks />
        public override RenderablePlotModel CreatePlot(IElementCreateInfo info)
        {
            var retVal = VeriStandChartPlotModel.Create(info);
            retVal.IsDefaultPlot = true;
            retVal.Label = "Plot";
            return retVal;
        }

        /// <remarks />
        public override System.Xml.Linq.XName XmlElementName { get { return XName.Get(ChartName, VeriStandNamespaces.VeriStand); } }

        /// <remarks />
        public override IEnumerable<ParsableNamespaceVersionCompatibility> ParsableNamespaceVersionCompatibility
        {
            get
            {
                // The VeriStand namespace at version zero is added so saved files using this
                // element can be parsed along with the base namespaces.
                return base.ParsableNamespaceVersionCompatibility.Concat(new ParsableNamespaceVersionCompatibility(VeriStandNamespaces.VeriStand, NamespaceSchema.VersionZero).ToEnumerable());
            }
        }

        private const string ChartName = "VeriStandChart";

        private const string ChartDisplayName = "Chart";

        /// <summary>
        /// Creates a VeriStandChartModel, given parent Panel and name.
        /// </summary>
        /// <param name="info">The element creation information.</param>
        /// <returns>The new VeriStandChartModel.</returns>
        [XmlParserFactoryMethodAttribute(ChartName, VeriStandNamespaces.VeriStand)]
        public static VeriStandChartModel Create(IElementCreateInfo info)
        {
            var retVal = new VeriStandChartModel();
            retVal.Initialize(info);
            // The display base name differs from the serialized element name "VeriStandChart".
            retVal.ToPanelControl().BaseName = ChartDisplayName;
            return retVal;
        }

        /// <summary>
        /// Gets the type of the exposed property.
        /// </summary>
        /// <param name="identifier">The property to check if it is exposed.</param>
        /// <returns>The System.Type of the property, null if it does not exist.</returns>
        public override Type GetPropertyType(PropertySymbol identifier)
        {
            switch (identifier.Name)
            {
                case "StreamingRate":
                    return typeof(double);
                case "UseAbsoluteTime":
                    return typeof(bool);
                default:
                    return base.GetPropertyType(identifier);
            }
        }

        /// <summary>
        /// Gets the default value of a property, and if there is no default value, resetValue will be null.
        /// </summary>
        /// <param name="identifier">The property to check if it has a default.</param>
        /// <returns>The default value of the property, or null if it does not exist.</returns>
        public override object DefaultValue(PropertySymbol identifier)
        {
            switch (identifier.Name)
            {
                case "StreamingRate":
                    // Must match the 100.0 default given when StreamingRateSymbol is exposed.
                    return 100.0;
                case "UseAbsoluteTime":
                    return false;
                default:
                    return base.DefaultValue(identifier);
            }
        }

        /// <summary>
        /// Gets or sets the streaming rate in miliseconds to be used by a VeriStand Chart Model
        /// </summary>
        public double StreamingRate
        {
            get
            {
                return ImmediateValueOrDefault<double>(StreamingRateSymbol);
            }
            set
            {
                SetOrReplaceImmediateValue(StreamingRateSymbol, value);
            }
        }

        /// <summary>
        /// Gets or sets the display weither the x-axis is in absolute time or the time elapsed since the startup of the execution engine [bool]
        /// </summary>
        public bool UseAbsoluteTime
        {
            get
            {
                return ImmediateValueOrDefault<bool>(UseAbsoluteTimeSymbol);
            }
            set
            {
                // Assigning the current value does nothing, so axis format, label and adjuster are
                // touched only on a real change.
                if (UseAbsoluteTime != value)
                {
                    SetOrReplaceImmediateValue(UseAbsoluteTimeSymbol, value);
                    // A horizontal axis is assumed to exist. The null from HorizontalAxis is not
                    // checked.
                    var axis = HorizontalAxis;
                    if (value)
                    {
                        axis.MajorDivisions.LabelPresenter = HmiGraphAxisModel.HorizontalTimeFormat;
                        // The label is swapped only while it still holds the default text for the
                        // other mode, so a user-edited label is kept.
                        if (axis.Label == LocalizedStrings.VeriStandChartModel_AxisLabel_SystemTime)
                        {
                            axis.Label = LocalizedStrings.VeriStandChartModel_AxisLabel_AbsoluteTime;
                        }
                    }
                    else
                    {
                        axis.MajorDivisions.LabelPresenter = RelativeTimeFormatter;
                        if (axis.Label == LocalizedStrings.VeriStandChartModel_AxisLabel_AbsoluteTime)
                        {
                            axis.Label = LocalizedStrings.VeriStandChartModel_AxisLabel_SystemTime;
                        }
                    }

                    // Applied on every real change, in both directions.
                    axis.Adjuster = RangeAdjuster.ContinuousChart;
                }
            }
        }

        /// <summary>
        /// Adds a plot to the model
        /// </summary>
        /// <param name="plot">The plot to add</param>
        public override void AddPlot(HmiGraphPlotModel plot)
        {
            base.AddPlot(plot);
            // A waveform-bound plot switches the chart to absolute time. Adding other plots never
            // switches it back.
            if ((plot as VeriStandChartPlotModel)?.IsBoundToWaveform ?? false)
            {
                UseAbsoluteTime = true;
            }
        }


        /// <summary>
        /// Invokes when this implementation become connected to a target.
        /// </summary>
        public override async Task OnConnectedAsync()
        {
            await base.OnConnectedAsync();
            // Runs after the base connect. A reconnect from HandleTargetStateChange passes the
            // same workspace, so no second subscription is made.
            SetWorkspace(Host.GetGatewayProvider().WorkspaceInterface);
        }

        /// <summary>
        /// Invokes when this implementation lost target
        /// </summary>
        public override Task OnDisconnectedAsync()
        {
            using (AcquireModelReadLock())
            {
                // The list is emptied before unsubscribing, so no stale undeployed target can
                // trigger a reconnect after the next connect.
                _undeployedTargets.Clear();
            }
            SetWorkspace(null);
            return base.OnDisconnectedAsync();
        }

        /// <summary>
        /// A chart subclass of the standard graph XAML generation helper.
        /// </summary>
        protected class VeriStandChartXamlHelper : HmiChartXamlHelper
        {
            /// <summary>Transforms the sourceModel PropertySymbols and converts them to XML names.</summary>
            /// <param name="model">The model.</param>
            /// <param name="propertyName">Name of the property.</param>
            /// <returns>The XmlName, representing a connection between the XML namespace and the attribute in the XML file.</returns>
            public override NameWithNamespace AttributeName(UIModel model, PropertySymbol propertyName)
            {
                var key = propertyName.Name;
                switch (key)
                {
                    case "StreamingRate":
                        // StreamingRate is written under the default attribute name rather than
                        // the base chart's mapping.
                        return DefaultAttributeName(propertyName);
                    default:
                        return base.AttributeName(model, propertyName);
                }
            }
        }

        /// <summary>
        /// Returns the SourceModel's XamlGenerationHelper.
        /// </summary>
        public override XamlGenerationHelper XamlGenerationHelper
        {
            // A new helper is created on every access.
            get { return new VeriStandChartXamlHelper(); }
        }
    }
}
