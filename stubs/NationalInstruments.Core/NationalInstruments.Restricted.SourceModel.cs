// Stand-in for NI's editor framework (namespace NationalInstruments.Restricted.SourceModel): written from the plug-in's callers; not NI code.
using NationalInstruments.Core;

namespace NationalInstruments.Restricted.SourceModel
{
    /// <summary>A menu command that shows a tool window (by its id).</summary>
    public class ToolWindowCommand
    {
        public ToolWindowCommand(string toolWindowId, double weight)
        {
            ToolWindowId = toolWindowId;
            Weight = weight;
        }

        public string ToolWindowId { get; }

        public double Weight { get; }

        public string LabelTitle { get; set; }

        public ICommandEx MenuParent { get; set; }
    }
}
