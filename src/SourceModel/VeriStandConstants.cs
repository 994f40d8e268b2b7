namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// XML namespaces of the VeriStand source model, as the persisted elements and file types name them.
    /// </summary>
    public static class VeriStandConstants
    {
        /// <summary>
        /// The VeriStand namespace URI.
        /// </summary>
        public const string NamespaceUri = VeriStandNamespaceSchema.ParsableNamespaceName;

        /// <summary>
        /// The VeriStand XML namespace.
        /// </summary>
        public const string XmlNamespace = VeriStandNamespaceSchema.ParsableNamespaceName;
    }

    /// <summary>
    /// XML namespaces of the VeriStand definition, configuration and platform settings.
    /// </summary>
    public static class VeriStandSourceModelConstants
    {
        /// <summary>
        /// The VeriStand definition schema.
        /// </summary>
        public const string VeriStandDefinitionSchema = VeriStandNamespaceSchema.ParsableNamespaceName;

        /// <summary>
        /// The configuration namespace.
        /// </summary>
        public const string ConfigurationNamespaceString = VeriStandNamespaceSchema.ParsableNamespaceName;

        /// <summary>
        /// The configuration namespace.
        /// </summary>
        public const string ConfigurationNamespace = ConfigurationNamespaceString;

        /// <summary>
        /// The platform framework schema.
        /// </summary>
        public const string PlatformSchema = "http://www.ni.com/PlatformFramework";
    }

    /// <summary>
    /// XML namespace of the VeriStand modeling elements.
    /// </summary>
    public static class VeriStandModelingConstants
    {
        /// <summary>
        /// The VeriStand namespace URI.
        /// </summary>
        public const string XmlNamespaceUri = VeriStandNamespaceSchema.ParsableNamespaceName;
    }

    /// <summary>
    /// The VeriStand schema namespace.
    /// </summary>
    public static class VeriStandSchemaVersion
    {
        /// <summary>
        /// The VeriStand namespace.
        /// </summary>
        public const string NamespaceString = VeriStandNamespaceSchema.ParsableNamespaceName;
    }
}

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Names of the system definition schema.
    /// </summary>
    public static class VeriStandSchemaDefinitions
    {
        /// <summary>
        /// The VeriStand XML namespace.
        /// </summary>
        public const string XmlNamespace = VeriStandNamespaceSchema.ParsableNamespaceName;

        /// <summary>
        /// The element name of a system definition.
        /// </summary>
        public const string VeriStandSystemDefinitionElementName = "SystemDefinition";
    }
}

namespace NationalInstruments.VeriStand.Resources
{
    /// <summary>
    /// Namespaces of the VeriStand dependency properties.
    /// </summary>
    public static class VeriStandDependencyProperties
    {
        /// <summary>
        /// The VeriStand namespace.
        /// </summary>
        public const string VeriStandNamespace = SourceModel.VeriStandNamespaceSchema.ParsableNamespaceName;
    }
}
