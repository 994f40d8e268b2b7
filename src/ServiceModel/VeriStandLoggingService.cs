/*
 * Drives VeriStand data logging sessions through the gateway. Public methods go through
 * RunGatewayActionAsync to private handlers that use the IDataLogging interface cached at
 * connection. Starting a session registers a weak-event handler that forwards session state
 * changes to the caller's callback. Stopping drops that handler and returns the log file paths. On
 * a remote gateway, starting asks for temporary log files, and stopping downloads them into the
 * directory of the specification's base log file path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core.IO;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.ServiceModel
{
    public class VeriStandLoggingService : BaseGatewayService, IVeriStandLoggingService, IGatewayService
    {
        private IDataLogging _loggingManager;
        /// <summary>
        /// Holds the forwarding handler, which the weak event manager does not keep alive on its
        /// own; a second start replaces it and stop clears it.
        /// </summary>
        private EventHandler<DataLoggingSessionStateChangeEventArgs> _sessionStateChangedEventHandler;

        public VeriStandLoggingService(ICompositionHost host) : base(host)
        {

        }

        /// <inheritdoc />
        public override Guid UniqueId => new Guid("3DB0B418-0BBC-4D37-AC98-D87E8BDAB193");

        public async Task<string[]> StopDataLoggingSessionAsync(string sessionName)
        {
            return await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<string[], string>(secondParameter: sessionName), StopLoggingAsync);
        }

        public async Task StartDataLoggingSessionAsync(string sessionName, DataLoggingSpecification dataLoggingSpecification, Action<Tuple<string, DataLoggingSessionState>> sessionStateChangedCallback)
        {
            await RunGatewayActionAsync(new DoubleParameterCallbackGatewayActionArgs<string, Tuple<string, DataLoggingSessionState>, DataLoggingSpecification>(sessionName, sessionStateChangedCallback, dataLoggingSpecification), StartLoggingAsync);
        }

        public async Task<Error> GetDataLoggingLastErrorAsync(string sessionName)
        {
            return await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<Error, string>(secondParameter: sessionName), GetLastErrorAsync);
        }

        /// <inheritdoc />
        public Task GatewayConnectionCompletedAsync()
        {
            _loggingManager = Host.GetGatewayProvider().DataLogging;
            return Task.CompletedTask;
        }

        private Task StopLoggingAsync(DoubleParameterGatewayActionArgs<string[], string> parameter)
        {
            // An empty array is the result when the gateway is not used.
            var logFilePaths = new string[] { };
            
            if (IsConnected && _loggingManager != null)
            {
                // Remote targets need the files copied back after stopping; locally
                // StopDataLoggingSession returns the paths directly.
                if(IsRemoteGateway)
                {
                    
                    // The specification is read before stopping because its base log file path
                    // decides the download directory.
                    _loggingManager.GetDataLoggingSessionSpecification(parameter.SecondParameter, out var logSpec).ThrowIfError();
                    _loggingManager.StopDataLoggingSession(parameter.SecondParameter, false, out logFilePaths).ThrowIfError();
                    var outputDirectory = LongPath.GetDirectoryName(logSpec.LogFile.BaseFilePath);
                    // Download errors are collected rather than thrown, so the session is cleared
                    // before any of them is raised.
                    _loggingManager.DownloadLogFiles(parameter.SecondParameter, logFilePaths, outputDirectory, out var errors);
                    _loggingManager.ClearDataLoggingSession(parameter.SecondParameter);
                    foreach (var error in errors)
                        ThrowIfError(error);

                    // Each returned path is joined to the download directory, e.g. a.tdms with
                    // directory D:\logs becomes D:\logs\a.tdms.
                    logFilePaths = logFilePaths.Select(s => LongPath.Combine(outputDirectory, s)).ToArray();
                }
                else
                {
                    var error = _loggingManager.StopDataLoggingSession(parameter.SecondParameter, out logFilePaths);
                    ThrowIfError(error);
                }
            }

            parameter.ResultParameter  = logFilePaths;
            // Dropping the handler lets it be collected, which ends forwarding of state changes
            // once the session stops.
            _sessionStateChangedEventHandler = null;

            return Task.CompletedTask;
        }

        private Task StartLoggingAsync(DoubleParameterCallbackGatewayActionArgs<string, Tuple<string, DataLoggingSessionState>, DataLoggingSpecification> parameter)
        {
            if (IsConnected && _loggingManager != null)
            {
                _sessionStateChangedEventHandler = (sender, e) => parameter.Callback(new Tuple<string, DataLoggingSessionState>(e.SessionName, e.State));
                // The handler is registered before the session starts, so state changes raised by
                // the start itself reach the callback.
                System.Windows.WeakEventManager<IDataLogging, DataLoggingSessionStateChangeEventArgs>.AddHandler(_loggingManager, nameof(_loggingManager.DataLoggingSessionStateChange), _sessionStateChangedEventHandler);

                // if this is remote gateway, we need to enable cached logging so that we can transfer data log files from remote target
                if (IsRemoteGateway)
                {
                    parameter.SecondParameter.CreateTemporaryLogFiles = true;
                }

                var error = _loggingManager.StartDataLoggingSession(parameter.Parameter, parameter.SecondParameter);
                ThrowIfError(error);
            }

            return Task.CompletedTask;
        }

        private Task GetLastErrorAsync(DoubleParameterGatewayActionArgs<Error, string> parameter)
        {
            // A fresh Error is the result when the gateway is not queried.
            var errorParameter = new Error();
            if (IsConnected && _loggingManager != null)
            {
                var error = _loggingManager.GetLastError(parameter.SecondParameter, out errorParameter);
                ThrowIfError(error);
            }

            parameter.ResultParameter = errorParameter;
            return Task.CompletedTask;
        }
    } 
}
