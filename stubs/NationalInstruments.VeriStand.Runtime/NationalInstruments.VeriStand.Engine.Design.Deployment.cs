// Stand-in for the VeriStand engine's deployment design (namespace NationalInstruments.VeriStand.Engine.Design.Deployment): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.Engine.Design.Deployment
{
    public static partial class DeploymentMarker
    {
    }
}
