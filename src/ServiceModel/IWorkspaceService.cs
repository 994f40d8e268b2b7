using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Describes a workspace service interface.
    /// </summary>
    public interface IWorkspaceService : IRunTimeService
    {
        /// <summary>
        /// This method gets the value and error of multiple system Channels. Batch call to increase performance as opposed to 
        /// multiple GetChannelValue calls.
        /// </summary>
        /// <param name="channels">The channels.</param>
        /// <param name="ignoreErrors">Ignore error codes.</param>
        /// <returns>Task for waiting for the results.</returns>
        Task<ChannelData[]> GetMultipleChannelDataAsync(string[] channels, bool ignoreErrors = false);

        /// <summary>
        /// This method gets the value and error of multiple system nodes. A batch call increases performance as opposed to 
        /// multiple calls to GetNodeInfo.
        /// </summary>
        /// <param name="channels">The channels.</param>
        /// <returns>Task for waiting for the results.</returns>
        Task<NodeInfo[]> GetMultipleSystemNodesDataAsync(string[] channels);

        /// <summary>
        /// Gets the target list async.
        /// </summary>
        /// <returns>Task.</returns>
        Task<string[]> GetTargetListAsync();
    }
}
