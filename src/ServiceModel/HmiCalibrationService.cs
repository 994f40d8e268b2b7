using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Callers must check the result for null, because null means an error, not an empty list.
    /// </summary>
    public interface ICalibrationService : IRunTimeService
    {
        /// <summary>
        /// Get calibration coefficients for the given list of channels
        /// </summary>
        /// <returns>The Calibration coefficients or null on error</returns>
        Task<IList<double[]>> GetCalibrationCoefficientsAsync(IList<string> nodePaths);
    }
}
