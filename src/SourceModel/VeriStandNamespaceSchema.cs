using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Mutation;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SourceModel.Mutation;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Manages a version of the parsable namespace in which the System Definition, Calibration configuration,
    /// Components and Screens are stored.
    /// </summary>
    // effective date must be updated after a new .cs file is added to the "Mutations" directory
    [ParsableNamespaceSchemaAttribute(ParsableNamespaceName, CurrentVersion)]
    // ensure that this part is initialized exactly once, even if this assembly is loaded into two AppDomains
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class VeriStandNamespaceSchema : NamespaceSchema
    {
        /// <summary>
        /// Namespace of the parsable Xml persisted format.
        /// </summary>
        public const string ParsableNamespaceName = "http://www.ni.com/VeriStand";

        /// <summary>
        /// Every mutation below carries a version no higher than 8.2.0f0, which is below this
        /// current version.
        /// </summary>
        private const string CurrentVersion = "9.0.0f0";

        /// <summary>
        /// Constructor.
        /// </summary>
        public VeriStandNamespaceSchema()
            : base(Assembly.GetExecutingAssembly())
        {
            Version = CurrentVersion.Parse();
            OldestCompatibleVersion = CurrentVersion.Parse();
        }

        /// <summary>
        /// Gets the display name of the ProjectType this namespace schema is responsible for persisting.
        /// </summary>
        public override string FeatureSetName
        {
            get { return Resources.LocalizedStrings.VeriStandNamespaceSchema_FeatureSetName; }
        }

        /// <summary>
        /// The name of this parsable namespace.
        /// </summary>
        public override string NamespaceName
        {
            get { return ParsableNamespaceName; }
        }

        /// <summary>
        /// Return a sequence of all Mutations, which should be applied when reading a document of this schema.
        /// </summary>
        public override IEnumerable<IXmlMutation> Mutations
        {
            // Unlike the two obsolete schemas, this getter yields no base.Mutations, only the
            // mutations listed here.
            get
            {
                // IMPORTANT: The date on these mutation attributes should be the date
                //            that you are running the tool which generates this source.
                //            Mutation classes are added by running that tool on new persistence revisions.

                yield return new SplitCalculatedChannelTerminalChunksMutation("7.0.0f0", new DateTime(2019, 12, 13));
                // These constructors take the version as a raw string. AttributeRenameMutation
                // below takes an already parsed version.
                yield return new SlscMappingNodeElementRenameMutation("8.1.0d0", new DateTime(2020, 1, 18));
                yield return new ConvertToCompositeGraphToolsMutation("8.1.0d1", new DateTime(2020, 2, 18));
                // Its version, 8.0.0f0, is lower than the two mutations yielded before it. The
                // sequence follows the order written here, not version order. It is the only
                // mutation here flagged VersionIndependent.
                yield return new AttributeRenameMutation(
                    XName.Get("AlarmLED", ParsableNamespaceName),
                    XName.Get("ControlDesignTuple"),
                    XName.Get("ControlDesignInfo"),
                    "8.0.0f0".Parse(),
                    new DateTime(2020, 1, 10),
                    MutationAttributes.VersionIndependent);
                // Only an exact, case-sensitive match of the old pack URI is replaced. Every other
                // Source value, including a null or empty one, is returned unchanged.
                yield return new AttributeValueForwardMutation(
                    XName.Get("Image", "http://www.ni.com/PlatformFramework"),
                    XName.Get("Source"),
                    oldValue =>
                    {
                        // Replacing a custom, nonexistent image is changed to a default image in PlatformFramework.
                        return oldValue == "[string]pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/ScreenSurface/nivs.png"
                            ? "[string]pack://application:,,,/NationalInstruments.PlatformFramework;component/Resources/Panel/missingImage.png"
                            : oldValue;
                    },
                    "8.1.0f0",
                    new DateTime(2020, 7, 8));
                // Holds the highest version in this list, 8.2.0f0. A new mutation with a later
                // version would go after it.
                yield return new ChartUseAbsoluteTimeAndCustomAxisMutation("8.2.0f0", new DateTime(2020, 11, 12));
            }
        }
    }
}
