// Stand-in for NI's editor framework (namespaces NationalInstruments.MocCommon.*): written from the plug-in's callers; not NI code.
using NationalInstruments.SourceModel;

namespace NationalInstruments.MocCommon.Generics
{
    // The plug-in imports this namespace; nothing of it is used by name.
    internal static partial class MocCommonGenericsNamespace
    {
    }
}

namespace NationalInstruments.MocCommon.LegacyTypeSerialization
{
    /// <summary>A table read from an older file format that can be merged with another one.</summary>
    public partial interface IParseTable
    {
        void Merge(IParseTable other);

        bool SerializeTableContents { get; }

        bool RetainAfterParse { get; }
    }
}

namespace NationalInstruments.MocCommon.SourceModel
{
    /// <summary>The rules of the common panel models (kept for definitions that add it; it has nothing to check here).</summary>
    public partial class MocCommonBatchRule : BatchRule
    {
        public override ModelBatchRuleExecuteLevels InitializeForTransaction(IRuleInitializeContext context) => ModelBatchRuleExecuteLevels.None;
    }
}
