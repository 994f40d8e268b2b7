// Stand-in for NI's editor framework (namespace NationalInstruments.DataBinding: wiring state): written from the plug-in's callers; not NI code.
using NationalInstruments.SourceModel;

namespace NationalInstruments.DataBinding
{
    /// Where a wiring operation may connect.
    public enum WiringScope
    {
        Local,
        Diagram
    }

    /// The state of a wire being drawn: the terminal it started from and the wire made so far.
    public partial class WiringContext
    {
        public WiringContext(Terminal startTerminal, WiringScope scope)
        {
            StartTerminal = startTerminal;
            Scope = scope;
        }

        public Terminal StartTerminal { get; }
        public WiringScope Scope { get; }
        public Wire CurrentWire { get; set; }
    }

    /// The outcome of finishing a wire.
    public partial class WiringResult
    {
        public WiringResult(bool succeeded, Wire wire)
        {
            Wire = wire;
        }

        public static WiringResult Failed { get; } = new WiringResult(false, null);
        public Wire Wire { get; }
    }
}
