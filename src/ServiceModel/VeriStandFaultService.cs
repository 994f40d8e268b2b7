/*
 * Exposes the VeriStand gateway's channel fault operations. Each public method packs its arguments
 * into gateway action args and passes them to RunGatewayActionAsync, together with a private
 * handler of matching shape. That handler calls the cached IChannelFault and passes the returned
 * error code to ThrowIfError. GatewayConnectionCompletedAsync caches the fault interface. Until
 * then, or while disconnected, every handler skips the gateway and leaves the defaults in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    public class VeriStandFaultService : BaseGatewayService, IFaultService, IGatewayService
    {
        /// <summary>
        /// Null until GatewayConnectionCompletedAsync runs; every handler checks it together with
        /// IsConnected.
        /// </summary>
        private IChannelFault _faultManager;

        public VeriStandFaultService(ICompositionHost host) : base(host)
        {

        }

        /// <inheritdoc />
        public override Guid UniqueId => new Guid("F66A321A-B1A1-4084-8654-9682DE416DF1");

         /// <summary>
         /// Passes empty args whose string is never read; the private ClearAllFaultsAsync overload
         /// is picked by its parameter type.
         /// </summary>
         public async Task ClearAllFaultsAsync()
        {
            await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<string>(), ClearAllFaultsAsync);
        }

        /// <summary>
        /// Routes to ClearChannelFaultsAsync, which calls ClearFault for this one channel.
        /// </summary>
        public async Task ClearFaultAsync(string channelName)
        {
            await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<string>(channelName), ClearChannelFaultsAsync);
        }

        public async Task ClearMultipleFaultsAsync(string[] channelNames)
        {
            await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<string[]>(channelNames), ClearMultipleFaultsAsync);
        }

        /// <summary>
        /// The result slot starts empty and is filled by the private overload; a disconnected call
        /// yields two empty arrays.
        /// </summary>
        public async Task<Tuple<string[], double[]>> GetAllFaultsAsync()
        {
            return await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<Tuple<string[], double[]>>(), GetAllFaultsAsync);
        }

        public async Task<Tuple<bool, double>> GetFaultValueAsync(string channel)
        {
            // When disconnected, the result is (false, NaN) rather than an exception.
            var parameter = new DoubleParameterGatewayActionArgs<Tuple<bool,double>, string>(secondParameter: channel);
            return await RunGatewayActionAsync(parameter, GetFaultValueAsync);
        }

        public async Task SetFaultValueAsync(string channelName, double value)
        {
            await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<string, double>(channelName, value), SetFaultValueAsync);
        }

        public async Task SetMultipleFaultsAsync(string[] channelNames, double[] faultValues)
        {
            // Both arrays go straight to SetMultipleFaults with no length check here.
            await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<string[], double[]>(channelNames, faultValues), SetMultipleFaultValuesAsync);
        }

        private Task SetFaultValueAsync(DoubleParameterGatewayActionArgs<string, double> parameters)
        {
            // When disconnected or before the interface is cached, the set is skipped without any
            // report.
            if (IsConnected && _faultManager != null)
            {
                var error = _faultManager.SetFaultValue(parameters.FirstParameter, parameters.SecondParameter);
                ThrowIfError(error);
            }
            return Task.CompletedTask;
        }

        private Task SetMultipleFaultValuesAsync(DoubleParameterGatewayActionArgs<string[], double[]> parameters)
        {
            if (IsConnected && _faultManager != null)
            {
                var error = _faultManager.SetMultipleFaults(parameters.FirstParameter, parameters.SecondParameter);
                ThrowIfError(error);
            }
            return Task.CompletedTask;
        }

        private Task GetAllFaultsAsync(SingleParameterGatewayActionArgs<Tuple<string[], double[]>> parameter)
        {
            List<string> channelNames = new List<string>();
            List<double> faultValues = new List<double>();
            if (IsConnected && _faultManager != null)
            {
                // The returned arrays are copied into lists, so the result is a pair of fresh
                // arrays; a null channel list leaves both empty.
                var error = _faultManager.GetFaultList(out var channelList, out var faultList);
                ThrowIfError(error);
                if (channelList != null)
                {
                    channelNames.AddRange(channelList.ToList());
                    faultValues.AddRange(faultList.ToList());
                }
            }
            
            parameter.ResultParameter = new Tuple<string[], double[]>(channelNames.ToArray(), faultValues.ToArray());
            return Task.CompletedTask;
        }
        
        private Task GetFaultValueAsync(DoubleParameterGatewayActionArgs<Tuple<bool,double>, string> parameter)
        {
            bool isFaulted = false;
            // NaN stays as the value when the gateway is not queried, so callers can tell it from
            // a real reading of zero.
            double faultValue = Double.NaN;
            if (IsConnected && _faultManager != null)
            {
                    var error = _faultManager.GetFaultValue(parameter.SecondParameter, out isFaulted, out faultValue);
                    ThrowIfError(error);
            }
            parameter.ResultParameter = new Tuple<bool, double>(isFaulted, faultValue);

            return Task.CompletedTask;
        }

        private Task ClearMultipleFaultsAsync(SingleParameterGatewayActionArgs<string[]> parameter)
        {
            if (IsConnected && _faultManager != null)
            {
                var error = _faultManager.ClearMultipleFaults(parameter.FirstParameter);
                ThrowIfError(error);
            }
            
            return Task.CompletedTask;
        }
        
        private Task ClearChannelFaultsAsync(SingleParameterGatewayActionArgs<string> parameter)
        {
            if (IsConnected && _faultManager != null)
            {
                var error = _faultManager.ClearFault(parameter.FirstParameter);
                ThrowIfError(error);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The parameter is unused; ClearAllFaults takes no channel.
        /// </summary>
        private Task ClearAllFaultsAsync(SingleParameterGatewayActionArgs<string> parameter)
        {
            if (IsConnected && _faultManager != null)
            {
                var error = _faultManager.ClearAllFaults();
                ThrowIfError(error);
            }
            return Task.CompletedTask;
        }


        /// <inheritdoc />
        public Task GatewayConnectionCompletedAsync()
        {
            // Runs after each gateway connection and replaces the cached interface with the one
            // the current provider exposes.
            _faultManager = Host.GetGatewayProvider().ChannelFaultInterface;
            return Task.CompletedTask;
        }
    }
}
