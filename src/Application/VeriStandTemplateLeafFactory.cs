using NationalInstruments.Composition;
using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.Shell.Launcher.View;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Create an instance of the VeriStand template project leaf on the lobby.
    /// </summary>
    [ExportLeafFactory("{7B498882-3276-4C51-A84A-D835178F080B}", order: 0.6)]
    public class VeriStandTemplateLeafFactory : ILeafFactory
    {
        /// <inheritdoc/>
        public ILauncherLeafViewModel CreateLeaf(ILauncherLeafModel leafModel, ICompositionHost host)
        {
            // Each call returns a new view model, but every instance shares the static system
            // definition path.
            return new VeriStandTemplateLeafViewModel(leafModel, host);
        }
    }
}
