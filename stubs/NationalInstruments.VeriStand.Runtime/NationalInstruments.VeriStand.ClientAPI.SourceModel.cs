// Stand-in for VeriStand's client API source model (namespace NationalInstruments.VeriStand.ClientAPI.SourceModel): written from the plug-in's callers; not NI code.
namespace NationalInstruments.VeriStand.ClientAPI.SourceModel
{
    /// <summary>A target's configuration as the client API models it (the plug-in only names the type).</summary>
    public partial class TargetConfiguration
    {
    }
}
