/*
 * Connects the VeriStand gateway's calibration interface with the deployed calibration file. After
 * the gateway connects, GatewayConnectionCompletedAsync caches the Calibration2 interface and the
 * legacy flag. GetCalibrationCoefficientsAsync then sends node paths through RunGatewayActionAsync
 * to read one coefficient array per path. The static CheckCalibrations pair works without the
 * gateway. The host overload gathers the calibration envoy, the unmapped handling setting and the
 * active system definition. The path overload loads the file, finds channels missing from the
 * system definition, removes them directly or after a Yes/No prompt, and saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Envoys.Serialization;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Represents a runtime service responsible for all interaction with the data model through the VeriStand Gateway.
    /// </summary>
    public class VeriStandCalibrationService : BaseGatewayService, ICalibrationService, IGatewayService
    {
        /// <summary>
        /// Set in GatewayConnectionCompletedAsync; the private coefficient reader relies on it
        /// being set first when legacy calibration is off.
        /// </summary>
        private ICalibration2 _calibrationInterface;
        /// <summary>
        /// Stays false until the gateway reports its mode; when true, coefficient reads return an
        /// empty list.
        /// </summary>
        private bool _usingLegacyCalibration;
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="host">The composition host.</param>
        public VeriStandCalibrationService(ICompositionHost host) : base(host)
        {

        }

        /// <inheritdoc />
        public override Guid UniqueId => new Guid("134C3C08-CE76-461C-933A-F670DD95F18C");

        /// <inheritdoc />
        public async Task<IList<double[]>> GetCalibrationCoefficientsAsync(IList<string> nodePaths)
        {
            // The result slot starts empty and the node list travels as the second parameter; the
            // private overload below is chosen by its parameter type.
            return await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<IList<double[]>, IList<string>>(secondParameter: nodePaths), GetCalibrationCoefficientsAsync);
        }

        private Task GetCalibrationCoefficientsAsync(DoubleParameterGatewayActionArgs<IList<double[]>, IList<string>> parameters)
        {
            parameters.ResultParameter = new List<double[]>();
            // Under legacy calibration no path is read, so callers get an empty list rather than
            // one entry per path.
            if (!_usingLegacyCalibration)
            {
                foreach (var nodePath in parameters.SecondParameter)
                {
                    _calibrationInterface.GetCalibration(nodePath, out double[] calibration);
                    // Entries are appended in input order, so index i of the result matches
                    // nodePaths[i].
                    parameters.ResultParameter.Add(calibration);
                }
            }
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task GatewayConnectionCompletedAsync()
        {
            _calibrationInterface = Host.GetGatewayProvider().Calibration2;
            // The mode is read once per connection, so later coefficient requests follow whatever
            // the gateway reported here.
            _calibrationInterface.IsUsingLegacyCalibration(out _usingLegacyCalibration);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Checks whether any of the calibrations in the deployed calibration file exists in the active system definition file.
        /// </summary>
        /// <param name="host">The host.</param>
        internal static void CheckCalibrations(ICompositionHost host)
        {
            var calibrationEnvoy = host.GetActiveProject().GetCalibrationEnvoy();
            var action = VeriStandEnvironmentSettings.Instance.UnmappedCalibrationHandling;
            var activeSystemDefinition = host.GetActiveSystemDefinition();

            // The Ignore setting or any missing piece ends the check without reading the file.
            if (action == UnmappedCalibrationHandling.Ignore ||
                calibrationEnvoy == null ||
                activeSystemDefinition == null)
                return;

            CheckCalibrations(calibrationEnvoy.GetFilePath(), action, activeSystemDefinition);
        }

        /// <summary>
        /// Checks whether any of the calibrations in the deployed calibration file exists in the active system definition file.
        /// </summary>
        /// <param name="calibrationFilePath">The calibration file path.</param>
        /// <param name="action">A value of the UnmappedCalibrationHandling enumeration indicating which action to perform.</param>
        /// <param name="systemDefinition">The active system definition API object.</param>
        internal static void CheckCalibrations(string calibrationFilePath, UnmappedCalibrationHandling action, SystemDefinition systemDefinition)
        {
            if (action == UnmappedCalibrationHandling.Ignore)
                return;

            if (!Calibrations.Calibrations.ReadCalibrations(calibrationFilePath, out var calibrations, out var failureReason))
            {
                Core.NIMessageBox.Show(failureReason, LocalizedStrings.CalibrationsFailedToLoadTitle);
                return;
            }

            // The query is lazy: Any, the warning loop and ToArray each enumerate it and repeat
            // the FindNodeByPath lookups.
            var unmappedCalibrationChannels = calibrations.GetChannels().Where(channel => !systemDefinition.Root.FindNodeByPath(channel, out BaseNode _));

            if (!unmappedCalibrationChannels.Any())
                return;

            // Delete removes without asking, Warn defers to the user's Yes, and any other value
            // leaves the file as is.
            var deleteCalibration = action == UnmappedCalibrationHandling.Delete;

            if (action == UnmappedCalibrationHandling.Warn)
            {
                var message = new System.Text.StringBuilder();
                message.AppendLine(LocalizedStrings.UnmappedCalibrationsMessage);
                unmappedCalibrationChannels.ForEach(channel => message.AppendLine(channel));
                deleteCalibration =
                    Core.NIMessageBox.Show(message.ToString(),
                                           LocalizedStrings.UnmappedCalibrationsTitle,
                                           Core.NIMessageBoxButton.YesNo) == NIMessageBoxResult.Yes;
            }

            if (deleteCalibration)
            {
                // The file is rewritten only when at least one unmapped channel was found and
                // deletion was chosen.
                calibrations.RemoveCalibrations(unmappedCalibrationChannels.ToArray());

                if (!calibrations.SaveCalibrations(calibrationFilePath, out failureReason))
                {
                    Core.NIMessageBox.Show(failureReason, LocalizedStrings.CalibrationsFailedToSaveTitle);
                }
            }
        }
    }
}
