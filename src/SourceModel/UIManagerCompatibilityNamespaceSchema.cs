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
    /// Manages a version of the UIManager (VeriStand prior to version 2011) Design configuration namespace to support mutation back to a version
    /// without namespace of the parsable namespace in which the Screens are stored.
    /// 
    /// You should not ever create a DateTime object based upon the runtime. These mutations are applied
    /// deterministically based upon the date that you set. If you use a dateTime based upon the runtime of your application
    /// then these mutations will be applied differently on different systems preventing source from producing deterministic
    /// results.
    /// </summary>
    // effective date must be updated after a new .cs file is added to the "Mutations" directory
    [ParsableNamespaceSchemaAttribute(ParsableNamespaceName, CurrentVersion)]
    // ensure that this part is initialized exactly once, even if this assembly is loaded into two AppDomains
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Obsolete("UIManagerCompatibilityNamespaceSchema is obsolete. Use VeriStandNamespaceSchema instead.", true)]
    public sealed class UIManagerCompatibilityNamespaceSchema : NamespaceSchema
    {
        /// <summary>
        /// Namespace of the parsable Xml persisted format.
        /// </summary>
        public const string ParsableNamespaceName = "http://www.ni.com/UIManager.Design";

        /// <summary>
        /// Same version string as the ScreenModel schema. Changing it here changes both the
        /// attribute and the Version properties.
        /// </summary>
        private const string CurrentVersion = "7.0.0f0";

        /// <summary>
        /// Constructor.
        /// </summary>
        public UIManagerCompatibilityNamespaceSchema()
            : base(Assembly.GetExecutingAssembly())
        {
            // Version and OldestCompatibleVersion are both set to the current version, so no older
            // compatible version is declared.
            Version = CurrentVersion.Parse();
            OldestCompatibleVersion = CurrentVersion.Parse();
        }

        /// <summary>
        /// Gets the display name of the ProjectType this namespace schema is responsible for persisting.
        /// </summary>
        public override string FeatureSetName
        {
            // Reuses the VeriStand feature-set display name instead of a name of its own.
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
            get
            {
                // Base mutations always come before RemoveNameFromDefinitionMutation, which is the
                // only mutation this schema adds. Every sequence read from this property therefore
                // ends with it.
                foreach (var mutation in base.Mutations)
                {
                    yield return mutation;
                }

                // Remove Name element from General that is leftover from VS 2009 import.
                yield return new RemoveNameFromDefinitionMutation();
            }
        }
    }
}
