using System.Diagnostics.CodeAnalysis;
using NationalInstruments.Hmi.Core.Services;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Exposes an interface to expose VeriStand feaures that are implemented via interoperability with VeriStand.
    /// </summary>
    public interface IVeriStandInteropService : IRunTimeService
    {
        /// <summary>
        /// Launches the stimulus profile editor. A path can be specified to automatically open a session folder.
        /// </summary>
        /// <param name="path">The path to open the session folder.</param>
        /// <returns>True if and only if the editor launch was successful.</returns>
        bool LaunchStimulusProfileEditor(string path);
    }
}
