using System;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Parameter arrays are matched by position: values[i] goes to parameters[i], so both arrays
    /// must have the same length. Parameter change callbacks receive a tuple of two strings and the
    /// new ITagValue. To unregister, pass the same delegate that was given to
    /// RegisterForParametersAsync.
    /// </summary>
    public interface IModelService : IRunTimeService
    {
        /// <summary>
        /// ITagValue based call to set values to a collection of parameters.
        /// </summary>
        /// <param name="target">The target on which the parameter resides, such as "PXI1" or "Simulation Model".</param>
        /// <param name="parameters">The target path of each parameter.</param>
        /// <param name="values">The value for each corresponding parameter in the parameters parameter.</param>
        Task SetParameterValuesAsync(string target, string[] parameters, ITagValue[] values);

        /// <summary>
        /// Gets the parameter data from multiple parameters.
        /// </summary>
        /// <param name="target">The target on which the parameter resides, such as "PXI1" or "Simulation Model".</param>
        /// <param name="parameters">The target path of each parameter.</param>
        /// <returns>An array of parameter data.</returns>
        Task<ITagValue[]> GetMultipleParameterDataArrayValuesAsync(string target, string[] parameters);

        /// <summary>
        /// Get the list of parameter names.
        /// </summary>
        /// <param name="target">the current target's name.</param>
        Task<string[]> GetParametersListAsync(string target);

        /// <summary>
        /// Registers to receive updates on changed parameter values.
        /// </summary>
        /// <param name="callback">The callback to call when a parameter changes.</param>
        Task RegisterForParametersAsync(Action<Tuple<string, string, ITagValue>> callback);

        /// <summary>
        /// Unregisters to receive updates on changed parameter values.
        /// </summary>
        /// <param name="callback">The callback to unregister.</param>
        Task UnregisterForParametersAsync(Action<Tuple<string, string, ITagValue>> callback);

        /// <summary>
        /// Get multiple parameters data
        /// </summary>
        Task<ChannelData[]> GetParametersDataAsync(string[] parameters, bool ignoreErrors);

    }
}
