// Stand-in for NI's editor framework (namespace NationalInstruments.Search: unified-search plug-ins): written from the plug-in's callers; not NI code.
using System;
using System.ComponentModel.Composition;

namespace NationalInstruments.Search
{
    /// Actions on search hits of a category.
    public abstract partial class HitActions
    {
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class HitActionsMetadataAttribute : Attribute
    {
        public HitActionsMetadataAttribute(string categoryId) { CategoryId = categoryId; }
        public string CategoryId { get; }
    }

    /// Hit actions for palette entries: a hit is placed like a palette item of the named palette.
    public abstract partial class PaletteActionPluginForUnifiedSearchPane : HitActions
    {
        public abstract string PaletteIdentifier { get; }
        public abstract string ClipboardDataFormat { get; }
    }

    /// Builds a search index in memory (not persisted).
    public abstract partial class IndexGeneratorNonPersistent
    {
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class IndexMetadataAttribute : Attribute
    {
        public IndexMetadataAttribute(string categoryId, Type resourceType, string displayNameResourceKey, string guid, double weight)
        {
            CategoryId = categoryId;
            ResourceType = resourceType;
            DisplayNameResourceKey = displayNameResourceKey;
            Guid = guid;
            Weight = weight;
        }

        public string CategoryId { get; }
        public Type ResourceType { get; }
        public string DisplayNameResourceKey { get; }
        public string Guid { get; }
        public double Weight { get; }
    }

    /// Indexes the entries of a palette.
    public abstract partial class PaletteIndexPlugin : IndexGeneratorNonPersistent
    {
        /// The palette whose entries are indexed.
        protected virtual string LimitToPaletteBase => null;
    }
}
