// Stand-in for VeriStand's data socket implementation (namespace NationalInstruments.VeriStand.Implementation): written from the plug-in's callers; not NI code.
namespace NationalInstruments.VeriStand.Implementation
{
    /// <summary>VeriStand's DataSocket binding implementation (the plug-in only names the type).</summary>
    public partial class DataSocketImplementation
    {
    }
}
