// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel, diagrams): a terminal read from XML (a file
// or a pasted merge script, e.g. a palette's node) starts with the void data type, as the framework's terminals do, until its
// node sets it. Written from the plug-in's callers; not NI code.
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.SourceModel
{
    public partial class NodeTerminal
    {
        protected override void Initialize(IElementCreateInfo info)
        {
            base.Initialize(info);
            _dataType = _dataType ?? NITypes.Void;
        }
    }
}
