/*
 * Declares the obsolete schema for the controls-design XML namespace and lists the XML mutations
 * that bring older documents saved in that namespace forward. The constructor sets both the
 * current and the oldest compatible version from one constant. The Mutations iterator yields the
 * base class's mutations first, then this schema's steps in a fixed order: font conversions for
 * each control element, several parameterless control fixes, moves of elements into other
 * namespaces, attribute renames, and finally a merge of the whole namespace into the VeriStand
 * namespace. Because the obsolete attribute passes true, any source reference to the class is a
 * compile error.
 */
using System;
using Foundation;
using System.Xml.Linq;
using System.Reflection;
using System.Collections.Generic;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Mutation;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Mutation;
using System.ComponentModel.Composition;
using NationalInstruments.PlatformFramework;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Implements a NamespaceSchema for the http://www.ni.com/Controls.VeriStand.Design namespace.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ParsableNamespaceSchema(ParsableNamespaceName, CurrentVersion)]
    [Preserve(AllMembers = true)]
    [Obsolete("ScreenSurfaceNamespaceSchema is obsolete. Use VeriStandNamespaceSchema instead.", true)]
    public sealed class ScreenSurfaceNamespaceSchema : NamespaceSchema
    {
        /// <summary>
        /// The namespace name for this schema.
        /// </summary>
        public const string ParsableNamespaceName = "http://www.ni.com/Controls.VeriStand.Design";
        /// <summary>
        /// Shared by the ParsableNamespaceSchema attribute and the constructor, so the version the
        /// attribute advertises and the Version property cannot drift apart; changing it changes
        /// both at once.
        /// </summary>
        private const string CurrentVersion = "8.1.0d1";

        /// <summary>
        /// Constructs a new instance of the ScreenSurfaceNamespaceSchema class.
        /// </summary>
        public ScreenSurfaceNamespaceSchema() :
            base(Assembly.GetExecutingAssembly())
        {
            // Parsed from the same constant as the attribute, so the runtime Version always
            // matches the declared one.
            Version = VersionExtensions.Parse(CurrentVersion);
            // Set to the same value as Version, so this schema names its current version as the
            // oldest one it treats as compatible, not some earlier release.
            OldestCompatibleVersion = VersionExtensions.Parse(CurrentVersion);
        }

        /// <inheritdoc />
        public override string FeatureSetName
        {
            // Returns a localized display name from the resource table rather than the namespace
            // string, so it can vary with the UI culture.
            get { return LocalizedStrings.ScreenSurfaceNamespaceSchema_FeatureSetName; }
        }

        /// <inheritdoc />
        public override string NamespaceName
        {
            // Returns the same constant the attribute registers, so lookups by namespace name and
            // by attribute agree.
            get { return ParsableNamespaceName; }
        }

        /// <inheritdoc />
        public override IEnumerable<IXmlMutation> Mutations
        {
            get
            {
                // The base mutations are yielded ahead of all local ones, so anything the base
                // class defines comes first in the sequence. Because this is an iterator, nothing
                // runs until a caller enumerates, and every enumeration builds fresh mutation
                // objects instead of reusing earlier ones.
                foreach (IXmlMutation m in base.Mutations)
                    yield return m;

                // Parameterless, so the element and version it acts on are fixed inside the type,
                // not passed from here.
                yield return new VeriStandGraphPlotMutation();

                // Each font conversion names one control element by local name qualified with this
                // namespace, plus a version string and a date. Every following entry repeats this
                // pattern with a different element and a version string one step later, so adding
                // a control means appending one more entry with its own next version rather than
                // reusing one.
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ActionButton", ParsableNamespaceName),
                        VersionExtensions.Parse("4.0.0d2"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("AlarmLED", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d3"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelButton", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d4"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelLED", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d5"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelSwitch", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d6"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelCheckBox", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d7"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelFuelGauge", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d8"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelGauge", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d9"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelKnob", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d10"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelLinearProgressBar", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d11"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelMeter", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d12"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelNumericText", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d13"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelOdometer", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d14"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelRadialProgressBar", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d15"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelRingSelector", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d16"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelSlider", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d17"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelSpeedometer", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d18"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelTachometer", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d19"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelTank", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d20"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelTimeStampTextBox", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d21"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ComposableButton", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d22"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ComposableStringControl", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d23"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("CursorLegend", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d24"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("GraphTools", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d25"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ChannelChart", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d26"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("PlotLegend", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d27"), new DateTime(2015, 8, 17));
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("ScaleLegend", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d28"), new DateTime(2015, 8, 17));
                // Last of the font conversions; the parameterless mutations after it come later in
                // the sequence than every font step above.
                yield return new ConvertFontPropertyToComponentMutation(XName.Get("StringControl", ParsableNamespaceName),
                    VersionExtensions.Parse("4.0.0d29"), new DateTime(2015, 8, 17));

                // These six take no arguments, so the elements and versions they handle are set
                // inside each mutation type; only their position in this sequence is decided here.
                yield return new ImageButtonMutation();
                yield return new AddScaleLegendToGraphMutation();
                yield return new CartesianAxisToMixedGraphAxisMutation();
                yield return new PlotLegendHeightMutation();
                yield return new RangeDivisionModeMutation();
                // Closes the group of parameterless control fixes that sit between the font
                // conversions and the namespace moves.
                yield return new PlotRendererMutation();

                //moving namespaces
                yield return new MoveNamespaceMutation("ScreenSurfaceCanvas",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d0"),
                    new DateTime(2016, 5, 6));
                // The five-argument form takes an element local name, the source namespace (this
                // one), the target namespace, a version and a date, moving that element out of
                // this namespace unchanged in name. A later step that looks the element up must
                // use its new namespace, as the attribute renames below do.
                yield return new MoveNamespaceMutation("ChannelNumericText",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d1"),
                    new DateTime(2016, 5, 18));
                // TabItem and TabControl go to a different target namespace than the Core one most
                // other moves use, so not every moved element ends up in the same place.
                yield return new MoveNamespaceMutation("TabItem",
                    ParsableNamespaceName,
                    "http://www.ni.com/Controls.LabVIEW.Design",
                    VersionExtensions.Parse("4.6.0d2"),
                    new DateTime(2016, 5, 31));
                yield return new MoveNamespaceMutation("TabControl",
                    ParsableNamespaceName,
                    "http://www.ni.com/Controls.LabVIEW.Design",
                    VersionExtensions.Parse("4.6.0d3"),
                    new DateTime(2016, 5, 31));
                yield return new MoveNamespaceMutation("ComposableStringControl",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d4"),
                    new DateTime(2016, 6, 1));
                // RingSelectorInfo is moved separately from ChannelRingSelector in the next entry;
                // each element name is moved by its own step.
                yield return new MoveNamespaceMutation("RingSelectorInfo",
                    ParsableNamespaceName,
                    "http://www.ni.com/Controls.LabVIEW.Design",
                    VersionExtensions.Parse("4.6.0d5"),
                    new DateTime(2016, 6, 1));
                yield return new MoveNamespaceMutation("ChannelRingSelector",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d6"),
                    new DateTime(2016, 6, 1));
                // A parameterless graph mutation interleaved with the moves; it is yielded at
                // exactly this point, between the ChannelRingSelector and ChannelFuelGauge moves.
                yield return new VeriStandSpecificGraphMutation();
                yield return new MoveNamespaceMutation("ChannelFuelGauge",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d8"),
                    new DateTime(2016, 6, 16));
                yield return new MoveNamespaceMutation("ChannelOdometer",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d9"),
                    new DateTime(2016, 6, 16));
                yield return new MoveNamespaceMutation("ChannelSpeedometer",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d10"),
                    new DateTime(2016, 6, 16));
                yield return new MoveNamespaceMutation("ChannelTachometer",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d11"),
                    new DateTime(2016, 6, 16));
                // The remaining Channel controls are moved one element per step, each with its own
                // increasing version string, all to the same Core target namespace.
                yield return new MoveNamespaceMutation("ChannelKnob",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d12"),
                    new DateTime(2016, 6, 23));
                yield return new MoveNamespaceMutation("ChannelGauge",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d13"),
                    new DateTime(2016, 6, 23));
                yield return new MoveNamespaceMutation("ChannelMeter",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d14"),
                    new DateTime(2016, 6, 23));
                yield return new MoveNamespaceMutation("ChannelRadialProgressBar",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d15"),
                    new DateTime(2016, 6, 23));
                yield return new MoveNamespaceMutation("ChannelTank",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d16"),
                    new DateTime(2016, 6, 23));
                yield return new MoveNamespaceMutation("ChannelLinearProgressBar",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d17"),
                    new DateTime(2016, 6, 23));
                yield return new MoveNamespaceMutation("ChannelSlider",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d18"),
                    new DateTime(2016, 6, 23));
                yield return new MoveNamespaceMutation("ChannelTimeStampTextBox",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d19"),
                    new DateTime(2016, 6, 23));
                // Two parameterless mutations again interleaved with the moves, yielded between
                // the ChannelTimeStampTextBox and ChannelButton moves.
                yield return new NumericPointerInteractionModesMutation();
                yield return new MoveGraphToLabVIEWMutation();
                yield return new MoveNamespaceMutation("ChannelButton",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d22"),
                    new DateTime(2016, 7, 30));
                yield return new MoveNamespaceMutation("ChannelLED",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d23"),
                    new DateTime(2016, 7, 30));
                yield return new MoveNamespaceMutation("ChannelSwitch",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.6.0d24"),
                    new DateTime(2016, 7, 30));
                // The six-argument form passes two element names and this namespace as both source
                // and target, so only the element name differs between its arguments. The second
                // name is the one the ActionButton rename further down looks for.
                yield return new MoveNamespaceMutation("ActionButton",
                    "VeriStandActionButton",
                    ParsableNamespaceName,
                    ParsableNamespaceName,
                    VersionExtensions.Parse("4.6.0d25"),
                    new DateTime(2016, 8, 16));
                // Its version string uses a different suffix letter from the moves above; only the
                // string passed here distinguishes it.
                yield return new MoveNamespaceMutation("ChannelCheckBox",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.8.0f0"),
                    new DateTime(2016, 9, 29));
                // Two more parameterless mutations placed after the ChannelCheckBox move and
                // before the ComposableButton move.
                yield return new ActionTypeMutation();
                yield return new RemoveLatchPropertyMutation();

                // ComposableButton is moved later in the list than the other Core moves, but the
                // ControlDesignTuple rename below still finds it in the Core namespace because it
                // is yielded afterwards.
                yield return new MoveNamespaceMutation("ComposableButton",
                    ParsableNamespaceName,
                    "http://www.ni.com/ConfigurationBasedSoftware.Core",
                    VersionExtensions.Parse("4.8.0f3"),
                    new DateTime(2017, 11, 14));
                // Renames an attribute on the VeriStandChart element whose old and new names
                // differ only in letter case. XName comparison is ordinal, so the two names count
                // as distinct. Both names use the empty namespace, so they match attributes
                // written without a prefix.
                yield return new AttributeRenameMutation(XName.Get("VeriStandChart", ParsableNamespaceName),
                    XName.Get("IsAntialiased", ""),
                    XName.Get("IsAntiAliased", ""),
                    VersionExtensions.Parse("5.3.0f0"),
                    new DateTime(2018, 5, 8));
                // These renames name elements by their Core namespace, which only matches because
                // the moves earlier in this list put ChannelButton, ChannelLED, ChannelSwitch,
                // ChannelCheckBox and ComposableButton there. The same old and new unprefixed
                // attribute names and the same version are used for each element.
                yield return new AttributeRenameMutation(XName.Get("ChannelButton", "http://www.ni.com/ConfigurationBasedSoftware.Core"),
                    XName.Get("ControlDesignTuple", ""),
                    XName.Get("ControlDesignInfo", ""),
                    VersionExtensions.Parse("5.3.0f0"),
                    new DateTime(2018, 5, 8));
                yield return new AttributeRenameMutation(XName.Get("ChannelLED", "http://www.ni.com/ConfigurationBasedSoftware.Core"),
                    XName.Get("ControlDesignTuple", ""),
                    XName.Get("ControlDesignInfo", ""),
                    VersionExtensions.Parse("5.3.0f0"),
                    new DateTime(2018, 5, 8));
                yield return new AttributeRenameMutation(XName.Get("ChannelSwitch", "http://www.ni.com/ConfigurationBasedSoftware.Core"),
                    XName.Get("ControlDesignTuple", ""),
                    XName.Get("ControlDesignInfo", ""),
                    VersionExtensions.Parse("5.3.0f0"),
                    new DateTime(2018, 5, 8));
                // Targets VeriStandActionButton in this namespace, the name the six-argument move
                // above gave to ActionButton; renaming under the old name would no longer match
                // that element.
                yield return new AttributeRenameMutation(XName.Get("VeriStandActionButton", ParsableNamespaceName),
                    XName.Get("ControlDesignTuple", ""),
                    XName.Get("ControlDesignInfo", ""),
                    VersionExtensions.Parse("5.3.0f0"),
                    new DateTime(2018, 5, 8));
                yield return new AttributeRenameMutation(XName.Get("ChannelCheckBox", "http://www.ni.com/ConfigurationBasedSoftware.Core"),
                    XName.Get("ControlDesignTuple", ""),
                    XName.Get("ControlDesignInfo", ""),
                    VersionExtensions.Parse("5.3.0f0"),
                    new DateTime(2018, 5, 8));
                yield return new AttributeRenameMutation(XName.Get("ComposableButton", "http://www.ni.com/ConfigurationBasedSoftware.Core"),
                    XName.Get("ControlDesignTuple", ""),
                    XName.Get("ControlDesignInfo", ""),
                    VersionExtensions.Parse("5.3.0f0"),
                    new DateTime(2018, 5, 8));
                // Parameterless, so whatever assemblies or elements it combines are set inside the
                // type.
                yield return new AssemblyCombineMutation();
                // This overload and the next two take the version as a plain string plus a date
                // instead of a parsed version.
                yield return new IncludeFrontPanelNamespaceSchemaMutation("6.2.0f0", new DateTime(2019, 6, 23));
                // Referenced through its CBSCommon.Mutations qualifier rather than one of the
                // using directives above.
                yield return new CBSCommon.Mutations.HideHmiChartScaleLegendMutation("7.1.0f0", new DateTime(2019, 10, 10));
                yield return new AdjusterToContinuousChartOnHorizontalAxisMutation("7.1.0f0", new DateTime(2019, 10, 10));
                // Yielded last, so it follows every element-level step in this namespace. It
                // passes this namespace as the source, the VeriStand namespace as the target, a
                // version, a date and a second, separate version argument.
                yield return new NamespaceMergeMutation(ParsableNamespaceName, "http://www.ni.com/VeriStand", VersionExtensions.Parse("8.0.0f9"), new DateTime(2019, 12, 6), VersionExtensions.Parse("7.0.0f0"));
            }
        }
    }
}
