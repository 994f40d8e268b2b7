/*
 * Declares the obsolete schema for the supporting-documents namespace. The constructor sets its
 * current and oldest compatible version from one constant. Mutations yields the base class's
 * steps, then a logging file-name step, a rename that moves the LoggingSpecification type into the
 * VeriStand namespace, and a merge of this namespace into that one.
 */
using System;
using Foundation;
using System.Xml.Linq;
using System.Reflection;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Mutation;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.PlatformFramework;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Implements a NamespaceSchema for the http://www.ni.com/VeriStand.Screen.SupportingDocuments namespace.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ParsableNamespaceSchema(ParsableNamespaceName, CurrentVersion)]
    [Preserve(AllMembers = true)]
    [Obsolete("SupportingDocumentsNamespaceSchema is obsolete. Use VeriStandNamespaceSchema instead.", true)]
    public sealed class SupportingDocumentsNamespaceSchema : NamespaceSchema
    {
        /// <summary>
        /// The namespace name for this schema.
        /// </summary>
        public const string ParsableNamespaceName = "http://www.ni.com/VeriStand.Screen.SupportingDocuments";
        /// <summary>
        /// This schema carries its own version constant, separate from the controls schema, and it
        /// feeds both the attribute and the constructor.
        /// </summary>
        private const string CurrentVersion = "8.1.0d0";

        /// <summary>
        /// Constructs a new instance of the SupportingDocumentsNamespaceSchema class.
        /// </summary>
        public SupportingDocumentsNamespaceSchema() :
            base(Assembly.GetExecutingAssembly())
        {
            Version = VersionExtensions.Parse(CurrentVersion);
            OldestCompatibleVersion = VersionExtensions.Parse(CurrentVersion);
        }

        /// <inheritdoc />
        public override string FeatureSetName
        {
            get { return LocalizedStrings.SupportingDocumentsNamespaceSchema_FeatureSetName; }
        }

        /// <inheritdoc />
        public override string NamespaceName
        {
            get { return ParsableNamespaceName; }
        }

        /// <inheritdoc />
        public override IEnumerable<IXmlMutation> Mutations
        {
            get
            {
                // Base mutations come first; as an iterator, each enumeration creates new mutation
                // objects.
                foreach (IXmlMutation m in base.Mutations)
                    yield return m;
                
                yield return new LogFileNameAndPathMutation();
                // Passes the inherited Host and keeps the local name LoggingSpecification while
                // changing only its namespace to the VeriStand one, with matching version
                // arguments.
                yield return new ModelDefinitionTypeRenameMutation(Host,
                    XName.Get("LoggingSpecification",
                        ParsableNamespaceName),
                    XName.Get("LoggingSpecification",
                        "http://www.ni.com/VeriStand"),
                    VersionExtensions.Parse("7.0.0f0"),
                    new DateTime(2019, 12, 5),
                    VersionExtensions.Parse("7.0.0f0"));
                // Placed after the type rename and built with the same versions, so the type is
                // retargeted before the merge covers the rest of this namespace.
                yield return new NamespaceMergeMutation(ParsableNamespaceName, 
                    "http://www.ni.com/VeriStand",
                    VersionExtensions.Parse("7.0.0f0"),
                    new DateTime(2019, 12, 5),
                    VersionExtensions.Parse("7.0.0f0"));
            }
        }   
    }
}
