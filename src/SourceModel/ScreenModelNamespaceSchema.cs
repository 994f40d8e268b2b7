using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Mutation;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SourceModel.Mutation;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// @internal
    /// Manages a version of the old screen model (VeriStand prior to version 2013) Screen model namespace of the parsable namespace in which the Screens are stored.
    /// </summary>
    // effective date must be updated after a new .cs file is added to the "Mutations" directory
    [ParsableNamespaceSchemaAttribute(ParsableNamespaceName, CurrentVersion)]
    // ensure that this part is initialized exactly once, even if this assembly is loaded into two AppDomains
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Obsolete("ScreenModelCompatibilityNamespaceSchema is obsolete. Use VeriStandNamespaceSchema instead.", true)]
    public sealed class ScreenModelNamespaceSchema : NamespaceSchema
    {
        /// <summary>
        /// Namespace of the parsable Xml persisted format.
        /// </summary>
        public const string ParsableNamespaceName = "http://www.ni.com/VeriStand.UIManager.ScreenModel";

        /// <summary>
        /// Feeds both the ParsableNamespaceSchemaAttribute and the Version properties, so changing
        /// it moves both together.
        /// </summary>
        private const string CurrentVersion = "7.0.0f0";

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScreenModelNamespaceSchema()
            : base(Assembly.GetExecutingAssembly())
        {
            // Version and OldestCompatibleVersion come from one constant, so this schema declares
            // no span of older compatible versions.
            Version = CurrentVersion.Parse();
            OldestCompatibleVersion = CurrentVersion.Parse();
        }

        /// <summary>
        /// Gets the display name of the ProjectType this namespace schema is responsible for persisting.
        /// </summary>
        public override string FeatureSetName
        {
            // Uses its own localized feature-set name, unlike the UIManager compatibility schema,
            // which reuses the VeriStand name.
            get { return Resources.LocalizedStrings.ScreenModelNamespaceSchema_FeatureSetName; }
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
            get
            {
                // Base mutations are yielded first, ahead of the screen-specific ones below.
                foreach (var mutation in base.Mutations)
                {
                    yield return mutation;
                }

                // Replace the NationalInstruments.VeriStand.ScreenElements.Label values with NationalInstruments.PlatformFramework.Controls.Label instead.
                yield return new ScreenLabelToPanelCommonLabel();

                // Initial translation for all screens that use panels to be new Screen Surface screens
                yield return new ScreenSurfaceMutation();

                // Yielded after the label and screen-surface mutations, so those mutations come
                // before the namespace merge in the sequence. The date is a fixed literal, which
                // keeps the outcome the same on every system.
                yield return new NamespaceMergeMutation(
                    ParsableNamespaceName,
                    VeriStandNamespaceSchema.ParsableNamespaceName,
                    "4.8.0f0".Parse(),
                    new DateTime(2019, 5, 1),
                    "7.0.0d0".Parse());
            }
        }
    }
}
