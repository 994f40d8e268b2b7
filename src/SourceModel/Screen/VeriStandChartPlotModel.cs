/*
 * A chart plot model that keeps seven streaming settings as dynamic properties and decides which
 * kind of stream specification its channel gets. Each setting has a symbol, a name constant, a CLR
 * type in GetPropertyType, a default in DefaultValue and a case in the XAML helper, and these must
 * agree. Setting Channel caches whether the path resolves to a waveform node in the active system
 * definition. StreamSpecification then builds a waveform specification or a single-point channel
 * specification, taking rates from this plot or from the owning VeriStandChartModel, which must be
 * the Owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.MocCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    public class VeriStandChartPlotModel : HmiChartPlotModel
    {
        /* PropertySymbols in order */
        public static readonly PropertySymbol StreamingRateSymbol = UIModel.ExposePropertySymbol<CartesianPlotModel>(StreamingRateName, 100.0);
        /// <summary>
        /// These defaults repeat the values returned by DefaultValue, so a change to one must be
        /// made in both places.
        /// </summary>
        public static readonly PropertySymbol StreamDataAtChartRateSymbol = UIModel.ExposePropertySymbol<CartesianPlotModel>(StreamDataAtChartRateName, true);
        public static readonly PropertySymbol DurationSymbol = UIModel.ExposePropertySymbol<CartesianPlotModel>(DurationName, 5U);
        public static readonly PropertySymbol RepeatDurationSymbol = UIModel.ExposePropertySymbol<CartesianPlotModel>(RepeatDurationName, 10U);
        public static readonly PropertySymbol LowStreamLimitSymbol = UIModel.ExposePropertySymbol<CartesianPlotModel>(LowStreamLimitName, 0.0);
        public static readonly PropertySymbol HighStreamLimitSymbol = UIModel.ExposePropertySymbol<CartesianPlotModel>(HighStreamLimitName, 5.0);
        public static readonly PropertySymbol StreamConditionTypeSymbol = UIModel.ExposePropertySymbol<CartesianPlotModel>(StreamConditionTypeName, StreamType.AllData);
        /// <summary>
        /// These names are the symbol names and also the case labels in GetPropertyType,
        /// DefaultValue and the XAML helper, so renaming one changes every lookup that uses it.
        /// </summary>
        public const string StreamingRateName = "StreamingRate";
        public const string StreamDataAtChartRateName = "StreamDataAtChartRate";
        public const string DurationName = "Duration";
        public const string RepeatDurationName = "RepeatDuration";
        public const string LowStreamLimitName = "LowStreamLimit";
        public const string HighStreamLimitName = "HighStreamLimit";
        public const string StreamConditionTypeName = "StreamConditionType";

        public const string VeriStandChartPlotName = "VeriStandChartPlot";

        public override XName XmlElementName
        {
            get
            {
                // The element name is qualified with the VeriStand namespace, and the parser
                // factory on Create is registered under the same pair.
                return XName.Get(VeriStandChartPlotName, VeriStandConstants.NamespaceUri);
            }
        }

        /// <inheritdoc />
        public override IEnumerable<ParsableNamespaceVersionCompatibility> ParsableNamespaceVersionCompatibility
        {
            get
            {
                // The base namespace list is extended with the VeriStand namespace at version zero
                // so that documents using it can be parsed.
                return base.ParsableNamespaceVersionCompatibility.Concat(EnumerableHelper.ToEnumerable(new ParsableNamespaceVersionCompatibility(VeriStandConstants.NamespaceUri, NamespaceSchema.VersionZero)));
            }
        }

        [XmlParserFactoryMethod(VeriStandChartPlotName, VeriStandConstants.NamespaceUri)]
        public static VeriStandChartPlotModel Create(IElementCreateInfo info)
        {
            // Parsed plots start with a StreamAllData condition, which matches the AllData default
            // of StreamConditionType, so StreamingCondition is not null once Create returns.
            VeriStandChartPlotModel vsChartPlot = new VeriStandChartPlotModel
            {
                StreamingCondition = new StreamAllData()
            };
            vsChartPlot.Initialize(info);

            return vsChartPlot;
        }

        /// <summary>
        /// Overriding Channel to call another method when Channel changed even if we are in Operate mode.
        /// </summary>
        /// <Description>
        /// VeriStandChart's Channel property acts as a wrapper of ChartPlotModel's Channel property to make the methods related to the SystemDefinition visible only in VeriStandChart.
        /// But it contributes to the bug Mantis 753189 since the user can't change the Channel property of ChartPlotModel object through the UI, even though that ChartPlotModel object is directly tied to the Chart(GraphElement).
        /// We also can't change the visibility of Channel property in the UIModel.cs script.
        /// </Description>
        public override string Channel
        {
            get
            {
                return base.Channel;
            }

            set
            {
                base.Channel = value;
                // The waveform check is redone on every set, and the result is null when no system
                // definition is active.
                _isBoundToWaveform = IsWaveform(value);
            }
        }


        /// <summary>
        /// Holds three states: null means unknown, while true and false are the result for the
        /// current Channel.
        /// </summary>
        private bool? _isBoundToWaveform;
        /// <summary>
        /// Checks whether the given node is whether the waveform or not.
        /// </summary>
        private bool? IsWaveform(string value)
        {
            // Null is returned instead of false so that a missing system definition is not
            // remembered as "not a waveform".
            if ((this.Host as ICompositionHost)?.GetActiveSystemDefinition() == null)
            {
                return null;
            }

            // When the path resolves, the node's type decides the result, and an unresolved path
            // yields false.
            if (this.Host.FindNodeByPathInActiveSystemDefinition(value, out BaseNode node))
            {
                return VeriStandInterop.IsWaveform(node);
            }
            // For example, a channel path that is absent from the active system definition gives
            // false, so the plot streams as a single-point channel.
            return false;
        }

        public double StreamingRate
        {
            get
            {
                // ImmediateValueOrDefault returns the stored value, or the symbol default of 100.0
                // when none has been set.
                return ImmediateValueOrDefault<double>(StreamingRateSymbol);
            }
            set
            {
                SetOrReplaceImmediateValue(StreamingRateSymbol, value);
            }
        }

        public bool StreamDataAtChartRate
        {
            get
            {
                // When true, which is the default, waveform streaming uses the chart's
                // StreamingRate in place of this plot's StreamingRate.
                return ImmediateValueOrDefault<bool>(StreamDataAtChartRateSymbol);
            }
            set
            {
                SetOrReplaceImmediateValue(StreamDataAtChartRateSymbol, value);
            }
        }

        public uint Duration
        {
            get
            {
                // The default is 5 when unset.
                return ImmediateValueOrDefault<uint>(DurationSymbol);
            }
            set
            {
                SetOrReplaceImmediateValue(DurationSymbol, value);
            }
        }

        public uint RepeatDuration
        {
            get
            {
                // The default is 10 when unset.
                return ImmediateValueOrDefault<uint>(RepeatDurationSymbol);
            }
            set
            {
                SetOrReplaceImmediateValue(RepeatDurationSymbol, value);
            }
        }

        public double LowStreamLimit
        {
            get
            {
                // No ordering against HighStreamLimit is enforced here, and the default is 0.0.
                return ImmediateValueOrDefault<double>(LowStreamLimitSymbol);
            }
            set
            {
                SetOrReplaceImmediateValue(LowStreamLimitSymbol, value);
            }
        }

        public double HighStreamLimit
        {
            get
            {
                // The default is 5.0.
                return ImmediateValueOrDefault<double>(HighStreamLimitSymbol);
            }
            set
            {
                SetOrReplaceImmediateValue(HighStreamLimitSymbol, value);
            }
        }

        public StreamType StreamConditionType
        {
            get
            {
                return ImmediateValueOrDefault<StreamType>(StreamConditionTypeSymbol);
            }
            set
            {
                // A value equal to the current one is not stored, so setting AllData on a plot
                // that has no stored value leaves it unset.
                if (value != StreamConditionType)
                {
                    SetOrReplaceImmediateValue(StreamConditionTypeSymbol, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the stream condition used when streaming waveform data
        /// </summary>
        public WaveformStreamCondition StreamingCondition { get; set; }

        /// <summary>
        /// Gets whether the plot is bound to a waveform or not
        /// </summary>
        public bool IsBoundToWaveform
        {
            get
            {
                if (_isBoundToWaveform == null)
                {
                    // Nothing was cached because Channel was never set here or no system
                    // definition was active at the time, so the check runs again without caching
                    // and counts an unknown result as false.
                    return IsWaveform(Channel) ?? false;
                }
                else
                {
                    // This is the result computed at the most recent Channel set.
                    return _isBoundToWaveform.Value;
                }
            }
        }

        /// <summary>
        /// Gets the specification object representing the data necessary to set and create a stream of NI VeriStand channel data
        /// </summary>
        public override IStreamItemSpecification StreamSpecification
        {
            get
            {
                // The cast throws if the owner is some other type.
                VeriStandChartModel chart = (VeriStandChartModel)this.Owner;
                // Example: StreamDataAtChartRate true with a chart rate of 50 and a plot rate of
                // 100 streams at 50, while false streams at 100.
                if (this.IsBoundToWaveform)
                {
                    // Choose the single point channel streaming rate based on user selection
                    return new VeriStandWaveformStreamSpecification(
                        this.Channel,
                        this.StreamDataAtChartRate ? chart.StreamingRate : this.StreamingRate,
                        this.StreamingCondition);
                }
                else
                {
                    // The single-point path uses the chart's rate and UseAbsoluteTime and ignores
                    // this plot's StreamingRate and StreamingCondition.
                    return new VeriStandChannelStreamSpecification(
                        this.Channel,
                        chart.StreamingRate,
                        chart.UseAbsoluteTime);
                }
            }
        }

        /// <summary>
        /// Returns the CLR type for the models's dynamic properties.
        /// </summary>
        public override System.Type GetPropertyType(PropertySymbol identifier)
        {
            // Names not listed here fall through to the base model's types.
            switch (identifier.Name)
            {
                case StreamingRateName:
                    return typeof(double);
                case StreamDataAtChartRateName:
                    return typeof(bool);
                case DurationName:
                    return typeof(uint);
                case RepeatDurationName:
                    return typeof(uint);
                case LowStreamLimitName:
                    return typeof(double);
                case HighStreamLimitName:
                    return typeof(double);
                case StreamConditionTypeName:
                    return typeof(StreamType);
                default:
                    return base.GetPropertyType(identifier);
            }
        }

        /// <summary>
        /// Returns the default values of dynamic properties.
        /// </summary>
        public override object DefaultValue(PropertySymbol identifier)
        {
            // These values match the defaults passed to the symbols at the top of the class.
            switch (identifier.Name)
            {
                case StreamingRateName:
                    return 100.0;
                case StreamDataAtChartRateName:
                    return true;
                case DurationName:
                    return 5U;
                case RepeatDurationName:
                    return 10U;
                case LowStreamLimitName:
                    return 0.0;
                case HighStreamLimitName:
                    return 5.0;
                case StreamConditionTypeName:
                    return StreamType.AllData;
                default:
                    return base.DefaultValue(identifier);
            }
        }

        /// <inheritdoc />
        public override XamlGenerationHelper XamlGenerationHelper
        {
            get
            {
                // A new helper is created on every read.
                return new VeriStandChartPlotXamlHelper();
            }
        }

        /// <summary>
        /// VeriStandChartPlotXamlHelper holds the information about how to serialize the KeyPropertyPairs for this model
        /// </summary>
        private class VeriStandChartPlotXamlHelper : HmiChartPlotXamlHelper
        {
            public override NameWithNamespace AttributeName(UIModel model, PropertySymbol propertyName)
            {
                var nameOfProperty = propertyName.Name;
                // The seven streaming settings use the default attribute naming, and every other
                // property takes the base chart plot's naming.
                switch (nameOfProperty)
                {
                    case StreamingRateName:
                    case StreamDataAtChartRateName:
                    case DurationName:
                    case RepeatDurationName:
                    case LowStreamLimitName:
                    case HighStreamLimitName:
                    case StreamConditionTypeName:                        
                        return DefaultAttributeName(propertyName);
                }
                return base.AttributeName(model, propertyName);
            }
        }
    }

}
