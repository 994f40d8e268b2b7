// Stand-in for VeriStand's system-definition API (namespace NationalInstruments.VeriStand.SystemDefinitionAPI): additions written from the mapping diagram's callers; not NI code.

namespace NationalInstruments.VeriStand.SystemDefinitionAPI
{
    /// <summary>Error codes that the editor reports on system-definition nodes and handles itself.</summary>
    public enum HandledError
    {
        /// <summary>A formula (expression) of a calculated channel does not compile.</summary>
        ExpressionError = -307828,
    }
}

namespace NationalInstruments.VeriStand.SystemDefinitionAPI
{
    /// <summary>A command node of the system definition (a node that triggers an action on the target).</summary>
    public partial class Command : Section
    {
        internal Command(NationalInstruments.VeriStand.SystemStorage.BaseNodeType node) : base(node)
        {
        }
    }
}
