using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// Periodic listener that reads all signal values in one batch. _newRequest lets at most one
    /// read run at a time: Update starts a read only when the flag is set, and the read sets it
    /// again when done.
    /// </summary>
    internal class ModelSignalSampler : IPeriodicUpdateListener
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelSignalSampler"/> class.
        /// </summary>
        /// <param name="signals">Model signals to sample from.</param>
        /// <param name="host">Composition host interface that enables components to discover other components at run time.</param>
        public ModelSignalSampler(IEnumerable<ModelSignalRowModel> signals, ICompositionHost host)
        {
            _signals = signals;
            Host = host;
        }

        #region private data members
        private IEnumerable<ModelSignalRowModel> _signals;
        private bool _newRequest = false;

        private ICompositionHost Host { get; set; }

        private bool RegisteredForUpdates { get; set; }
        #endregion

        /// <summary>
        /// Sample model signals and read their value.
        /// </summary>
        /// <param name="condition">Conditional pruning information relative to the data that is being passed.</param>
        public void Update(PeriodicUpdateCondition condition)
        {
            if (_newRequest)
            {
                // Cleared before the read starts so later ticks do nothing until this read
                // finishes and sets the flag again.
                _newRequest = false;
                AsyncHelpers.IgnoreAwait(UpdateSignalValueAsync(), $"{nameof(this.Update)}");
            }
        }

        /// <summary>
        /// Update the model signal values.
        /// </summary>
        private async Task UpdateSignalValueAsync()
        {
            IModelManager2 modelManager = Host.VeriStandRunTimeServiceProvider().ModelInterface;

            // No model interface yet; set the flag again so the next tick retries.
            if (modelManager == null)
            {
                _newRequest = true;
                return;
            }

            // The value read runs off the UI thread. The signal values are written back only after
            // returning to the UI thread.
            await Host.ContinueOnBackground();

            // Every signal is read with the target and model of the first one. ElementAt(0) throws
            // on an empty collection.
            var mapIndices = _signals.Select(e => e.SignalIndex).ToArray();
            var map = _signals.ElementAt(0).TargetName;
            var mode = _signals.ElementAt(0).ModelName;
            var error = modelManager.GetSignalValues(map, mode, mapIndices, out double[] values);

            await Host.ContinueOnUI();
            if (!error.IsError)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // values[i] belongs to the signal at position i, matching the order of
                    // mapIndices.
                    _signals.ElementAt(i).SignalValue = values[i];
                }
            }

            // Set again whether the read failed or not, so sampling continues on the next tick.
            _newRequest = true;
        }

        /// <summary>
        /// Register to receive updates.
        /// </summary>
        public void RegisterForUpdates()
        {
            // Registers only while the gateway is running. Repeated calls do nothing once
            // registered.
            if (!RegisteredForUpdates && Host.IsGatewayRunning())
            {
                DispatcherPeriodicUpdateManager.Register(this);
                RegisteredForUpdates = true;
                _newRequest = true;
            }
        }

        /// <summary>
        /// Unregister for updates.
        /// </summary>
        public void UnregisterForUpdates()
        {
            if (RegisteredForUpdates)
            {
                DispatcherPeriodicUpdateManager.Unregister(this);
                RegisteredForUpdates = false;
                _newRequest = false;
            }
        }
    }
}
