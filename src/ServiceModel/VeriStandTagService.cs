/*
 * Bridges tag subscriptions, reads and writes onto VeriStand channels and model parameters through
 * the gateway. Each public method wraps its arguments in a gateway action args object and hands it
 * to RunGatewayActionAsync together with the matching private core method. A tag string is
 * resolved first as a channel and, failing that, as a parameter. The resulting ChannelData decides
 * whether the channel monitor and workspace or the model manager is used. Those three interfaces
 * stay null until GatewayConnectionCompletedAsync runs, and the register and read paths skip
 * gateway calls while they are null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.APIInterface;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// The <see cref="VeriStandTagService"/> subscribes to and unsubscribes from channel value tags and reads and writes values to the system.
    /// </summary>
    [DataModelType("e9c8608f-3134-4b9b-9c91-611be239ff1c")]
    public class VeriStandTagService : BaseGatewayService, ITagService, IGatewayService
    {
        /// <summary>
        /// Error code that unregistration tolerates, so a tag is still dropped from the handler
        /// maps when the gateway reports this code.
        /// </summary>
        private const int ChannelNotDeployedErrorCode = -307654;

        private IChannelMonitor _channelMonitor;
        /// <summary>
        /// Keyed by the caller's delegate; each value is the wrapper handler given to the channel
        /// monitor, kept so that same instance can be passed back on unregistration. Guarded by
        /// _dictionaryLock.
        /// </summary>
        private readonly Dictionary<Action<ITagValue>, EventHandler<ChannelValueChangeEventArgs>>
            _actionToChannelEventMappings = new Dictionary<Action<ITagValue>, EventHandler<ChannelValueChangeEventArgs>>();
        /// <summary>
        /// Same role as the channel map, for the wrapper handlers passed to the model manager.
        /// </summary>
        private readonly Dictionary<Action<ITagValue>, EventHandler<ParameterValueChangeEventArgs>>
            _actionToParameterEventMappings = new Dictionary<Action<ITagValue>, EventHandler<ParameterValueChangeEventArgs>>();

        /// <summary>
        /// Set by GatewayConnectionCompletedAsync; while null, channel value reads return null.
        /// </summary>
        private IWorkspace2 _workspace;
        private IModelManager2 _modelManager;
        private readonly object _dictionaryLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandTagService" /> class.
        /// </summary>
        /// <param name="host">The composition host that will provide MEF exports to this <see cref="VeriStandTagService" />.</param>
        [ImportingConstructor]
        public VeriStandTagService([SharedImport] ICompositionHost host) : base(host)
        {
        }

        /// <inheritdoc />
        public override Guid UniqueId => new Guid("ca29c4c0-65e6-4726-9a4f-5ddb5fa7d414");

        /// <inheritdoc />
        public async Task RegisterTagAsync(string tag, Action<ITagValue> callback)
        {
            // The core method reads the tag and the callback back out of the args object.
            await RunGatewayActionAsync(new SingleParameterCallbackGatewayActionArgs<string, ITagValue>(tag, callback),
                RegisterTagAsync);
        }

        private async Task RegisterTagAsync(
            SingleParameterCallbackGatewayActionArgs<string, ITagValue> parameters)
        {
            var channel = parameters.Parameter;
            // Runs before the connection check, so a vector channel is rejected even while
            // disconnected.
            CheckForVectorChannels(channel);
            // When disconnected or given an empty tag, registration does nothing and raises no
            // error.
            if (IsConnected && !string.IsNullOrEmpty(channel))
            {
                // A tag that resolves to neither a channel nor a parameter throws instead of
                // registering.
                var data = await GetChannelOrParameterDataAsync(channel) ?? throw new CodedException(LocalizedStrings.GetMultipleSystemNodesDataReturnedNoData);
                if (data.IsParameter)
                {
                    RegisterParameterTag(parameters.Callback, data);
                }
                else
                {
                    RegisterChannelTag(parameters.Callback, data);
                }
            }
        }

        private void RegisterChannelTag(Action<ITagValue> callback, ChannelData data)
        {
            // Gateway events do not reach the callback directly: each change is queued as a
            // BasicActivity, and the change is dropped when the host is gone or the activity
            // manager is shutting down.
            EventHandler<ChannelValueChangeEventArgs> eventHandler = (sender, value) =>
            {
                if (Host != null && !Host.IsDisposed)
                {
                    var scheduledActivityManager = Host.GetSharedExportedValue<ScheduledActivityManager>();
                    if (scheduledActivityManager.IsShuttingDown)
                    {
                        return;
                    }

                    var activity = new BasicActivity(ActivityResourceAffinities.None,
                        AsyncTaskPriority.Normal,
                        "Tag value change",
                        () => true,
                        () => { callback(value.NewValue.ConvertDataArrayToTag()); });
                    // The activity task is not awaited, so the event handler returns before the
                    // callback runs.
                    AsyncHelpers.IgnoreAwait(scheduledActivityManager.RunActivityAsync(activity),
                        nameof(RegisterChannelTag));
                }
            };
            lock (_dictionaryLock)
            {
                // Indexer assignment: registering the same callback again replaces the stored
                // handler, and only the latest one can then be unregistered through this map.
                _actionToChannelEventMappings[callback] = eventHandler;
            }

            // With no monitor yet, the mapping is kept but no channel events are hooked.
            if (_channelMonitor != null)
            {
                var error = _channelMonitor.RegisterChannelValueMontior(data.ChannelPath, eventHandler);
                ThrowIfError(error);
            }
        }

        private void RegisterParameterTag(Action<ITagValue> callback, ChannelData data)
        {
            EventHandler<ParameterValueChangeEventArgs> eventHandler = (sender, value) =>
            {
                if (Host != null && !Host.IsDisposed)
                {
                    var scheduledActivityManager = Host.GetSharedExportedValue<ScheduledActivityManager>();
                    if (scheduledActivityManager.IsShuttingDown)
                    {
                        return;
                    }

                    var activity = new BasicActivity(ActivityResourceAffinities.None,
                        AsyncTaskPriority.Normal,
                        "Tag value change",
                        () => true,
                        () => { callback(value.NewValue.ConvertDataArrayToTag()); });
                    AsyncHelpers.IgnoreAwait(scheduledActivityManager.RunActivityAsync(activity),
                        nameof(RegisterParameterTag));
                }
            };

            lock (_dictionaryLock)
            {
                _actionToParameterEventMappings[callback] = eventHandler;
            }

            if (_modelManager != null)
            {
                // Registration comes before the initial read, so a change arriving after the read
                // is still delivered.
                ThrowIfError(_modelManager.RegisterForParameterValueChange(data.Target, data.Expression, eventHandler));
                ThrowIfError(_modelManager.GetMultipleParameterDataArrayValues(data.Target, new[] {data.Expression}, out var initialValues));
                // Invokes the handler once with the current value, so the callback gets an initial
                // value without waiting for a change; the channel path has no such step.
                eventHandler(this, new ParameterValueChangeEventArgs(data.Target, data.Expression, initialValues.FirstOrDefault()));
            }
        }

        private void CheckForVectorChannels(string channelName)
        {
            // Checked only while array support is off; a path not found in the active system
            // definition skips the check.
            if (!VeriStandFeatureToggles.IsArraysOnScreensEnabled && Host.FindNodeByPathInActiveSystemDefinition(channelName, out BaseNode result))
            {
                BaseNodeType baseNodeType = result.BaseNodeType;
                ChannelType channelType = null;
                // An alias is followed to its target; if that target is not a channel, or the node
                // is neither an alias nor a channel, channelType stays null and nothing is thrown.
                if (baseNodeType is AliasType alias)
                {
                    channelType = alias.ResolveAliasReference as ChannelType;
                }
                else if (baseNodeType is ChannelType channel)
                {
                    channelType = channel;
                }
                // Anything but 1x1 is rejected: a 1x1 channel passes, while a 3x1 or 1x4 channel
                // throws.
                if (channelType != null && (channelType.RowDim != 1 || channelType.ColDim != 1))
                {
                    throw new CodedException(LocalizedStrings.CannotMapVectorChannel);
                }
            }
        }

        /// <inheritdoc />
        public async Task UnregisterTagAsync(string tag, Action<ITagValue> callback)
        {
            await RunGatewayActionAsync(new SingleParameterCallbackGatewayActionArgs<string, ITagValue>(tag, callback),
                UnregisterTagCoreAsync);
        }

        private async Task UnregisterTagCoreAsync(SingleParameterCallbackGatewayActionArgs<string, ITagValue> parameters)
        {
            ChannelData data = null;
            EventHandler<ChannelValueChangeEventArgs> gatewayCallback;
            EventHandler<ParameterValueChangeEventArgs> modelCallback;
            lock (_dictionaryLock)
            {
                // Both maps are searched because the caller does not say which kind the tag was.
                _actionToChannelEventMappings.TryGetValue(parameters.Callback, out gatewayCallback);
                _actionToParameterEventMappings.TryGetValue(parameters.Callback, out modelCallback);
            }

            // A callback that was never registered, or was already removed, ends here with no
            // gateway call.
            if (gatewayCallback != null || modelCallback != null)
            {
                if (!string.IsNullOrEmpty(parameters.Parameter))
                {
                    // The tag is resolved again rather than remembered; if it now resolves to
                    // nothing, neither mapping is removed.
                    data = await GetChannelOrParameterDataAsync(parameters.Parameter);
                    if (data?.IsParameter == true)
                    {
                        var error = _modelManager.UnregisterForParameterValueChange(
                            data.Target, data.Expression, modelCallback);
                        // A not-deployed error still lets the mapping be removed below; any other
                        // error throws and leaves the mapping in place.
                        ThrowIfErrorUnlessNotDeployed(error);
                        lock (_dictionaryLock)
                        {
                            _actionToParameterEventMappings.Remove(parameters.Callback);
                        }
                    }
                    else if (data?.IsParameter == false)
                    {
                        var error = _channelMonitor.UnregisterChannelValueMontior(data.ChannelPath, gatewayCallback);
                        ThrowIfErrorUnlessNotDeployed(error);
                        lock (_dictionaryLock)
                        {
                            _actionToChannelEventMappings.Remove(parameters.Callback);
                        }
                    }
                }
            }
        }

        private void ThrowIfErrorUnlessNotDeployed(Error error)
        {
            // Returns without throwing when there is no error or when the code equals
            // ChannelNotDeployedErrorCode; every other error goes to ThrowIfError.
            if (error.IsError && (int) error.ErrorCode != ChannelNotDeployedErrorCode)
            {
                ThrowIfError(error);
            }
        }

        /// <inheritdoc />
        public async Task<ITagValue> GetTagValueAsync(string tag)
        {
            // The args start with a null result that GetTagValueCoreAsync fills; that result is
            // still null if the needed interface was not yet set.
            var dataArray = await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<DataArray, string>(null, tag),
                GetTagValueCoreAsync);
            return dataArray.ConvertDataArrayToTag();
        }

        private async Task GetTagValueCoreAsync(
            DoubleParameterGatewayActionArgs<DataArray, string> parameters)
        {
            var channel = parameters.SecondParameter;
            // Unlike registration and writes, reads do not check IsConnected first.
            CheckForVectorChannels(parameters.SecondParameter);
            var data = await GetChannelOrParameterDataAsync(channel) ?? throw new CodedException(LocalizedStrings.GetMultipleSystemNodesDataReturnedNoData);
            // Parameters are read by their resolved target and expression, channels by the tag
            // string as given.
            parameters.ResultParameter = data.IsParameter ? GetParameterValue(data) : GetChannelValue(channel);
        }

        private DataArray GetParameterValue(ChannelData data)
        {
            // Returns null before GatewayConnectionCompletedAsync has supplied the model manager.
            if (_modelManager == null)
            {
                return null;
            }

            var error = _modelManager.GetMultipleParameterDataArrayValues(data.Target,
                new[] {data.Expression}, out var result);
            ThrowIfError(error);
            // Only one expression is requested, so the first element is its value, or null if
            // nothing came back.
            return result.FirstOrDefault();
        }

        private DataArray GetChannelValue(string channel)
        {
            if (_workspace == null)
            {
                return null;
            }

            var error = _workspace.GetChannelValues(new[] { channel }, out var result);
            ThrowIfError(error);
            return result[0];
        }

        /// <inheritdoc />
        public async Task SetTagValueAsync(string tag, ITagValue value)
        {
            await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<string, ITagValue>(tag, value),
                SetTagValueCoreAsync);
        }

        private async Task SetTagValueCoreAsync(
            DoubleParameterGatewayActionArgs<string, ITagValue> parameters)
        {
            // Writes while disconnected are ignored without error.
            if (IsConnected)
            {
                var data = await GetChannelOrParameterDataAsync(parameters.FirstParameter) ??
                    throw new CodedException(string.Format(CultureInfo.InvariantCulture, LocalizedStrings.InvalidChannelPath, parameters.FirstParameter));
                var newValue = parameters.SecondParameter.Value;

                // We only want to send 2D arrays to the gateway. If datavalues sends a 1D array, convert it to 2D.
                if (newValue is Array dataValue)
                {
                    // Reshapes using the resolved Dim; for example, a double[3] with Dim {3, 1}
                    // becomes double[3,1].
                    newValue = ConvertTo2DDoubleArray(dataValue, data.Dim);
                }

                var dataArray = new[] { newValue.ConvertToDataArray() };
                // Parameters are written through the model manager by target and expression,
                // channels through the workspace by the resolved ChannelPath.
                var error = data.IsParameter ? _modelManager.SetParameterValues(data.Target,
                    new string[] { data.Expression }, dataArray) : _workspace.SetChannelValues(new string[]{data.ChannelPath}, dataArray);
                ThrowIfError(error);
            }
        }

        private static Array ConvertTo2DDoubleArray(Array dataValue, IReadOnlyList<uint> dimensions)
        {
            // Only 1D double or long arrays and 2D long arrays are converted; any other Array,
            // such as double[,], is returned unchanged.
            switch (dataValue)
            {
                // Check if the data is 1 dimensional and convert to 2 dimensional.
                case double[] double1D:
                    {
                        // The second entry of Dim decides orientation: 1 means a single column, so
                        // each value becomes its own row; any other value lays them out as one
                        // row. Dim must have at least two entries.
                        bool isColumnarData = dimensions[1] == 1;
                        return ConvertTo2DDoubleArray(double1D, isColumnarData);
                    }
                case long[] long1D:
                    {
                        bool isColumnarData = dimensions[1] == 1;
                        return ConvertTo2DDoubleArray(long1D, isColumnarData);
                    }
                case long[,] long2D:
                    return ConvertTo2DDoubleArray(long2D);
                default:
                    return dataValue;
            }
        }

        /// <summary>
        /// Example: {1, 2, 3} gives a [3,1] array when columnar and a [1,3] array otherwise; an
        /// empty input gives 0x1 or 1x0.
        /// </summary>
        private static double[,] ConvertTo2DDoubleArray(double[] double1D, bool isColumnarData)
        {
            var length = double1D.Length;
            double[,] double2D;
            if (isColumnarData)
            {
                double2D = new double[length, 1];
                for (int i = 0; i < length; ++i)
                {
                    double2D[i, 0] = double1D[i];
                }
            }
            else
            {
                double2D = new double[1, length];
                for (int i = 0; i < length; ++i)
                {
                    double2D[0, i] = double1D[i];
                }
            }
            return double2D;
        }

        /// <summary>
        /// Same layout as the double overload; each long converts implicitly to double, which
        /// rounds values beyond 2^53 in magnitude.
        /// </summary>
        private static double[,] ConvertTo2DDoubleArray(long[] long1D, bool isColumnarData)
        {
            int length = long1D.Length;
            double[,] double2D;
            if (isColumnarData)
            {
                double2D = new double[length, 1];
                for (int i = 0; i < length; ++i)
                {
                    double2D[i, 0] = long1D[i];
                }
            }
            else
            {
                double2D = new double[1, length];
                for (int i = 0; i < length; ++i)
                {
                    double2D[0, i] = long1D[i];
                }
            }
            return double2D;
        }

        /// <summary>
        /// Keeps the shape and converts each element to double.
        /// </summary>
        private static double[,] ConvertTo2DDoubleArray(long[,] long2D)
        {
            var rows = long2D.GetLength(0);
            var columns = long2D.GetLength(1);
            var double2D = new double[rows, columns];

            for (var row = 0; row < rows; ++row)
            {
                for (var column = 0; column < columns; ++column)
                {
                    double2D[row, column] = long2D[row, column];
                }
            }

            return double2D;
        }

        /// <summary>
        /// The channel lookup is tried first, so a name valid as both a channel and a parameter is
        /// treated as a channel; null means neither lookup matched.
        /// </summary>
        private async Task<ChannelData> GetChannelOrParameterDataAsync(string channel)
        {
            var result = await GetChannelDataAsync(channel);
            if (result == null)
            {
                result = await GetParametersDataAsync(channel);
            }
            return result;
        }

        private async Task<ChannelData> GetChannelDataAsync(string channel)
        {
            if (string.IsNullOrEmpty(channel))
            {
                return null;
            }

            // Goes through the workspace service with ignoreErrors false and takes the first entry
            // of the one-element result, or null if none.
            var service = Host.GetRunTimeService<IWorkspaceService>();
            var data = await service.GetMultipleChannelDataAsync(new [] { channel }, false);
            return data != null && data.Length >= 1 ? data[0] : null;
        }

        private async Task<ChannelData> GetParametersDataAsync(string channel)
        {
            if (string.IsNullOrEmpty(channel))
            {
                return null;
            }

            // Same pattern through the model service's parameter lookup.
            var service = Host.GetRunTimeService<IModelService>();
            var data = await service.GetParametersDataAsync(new[] { channel }, false);
            return data != null && data.Length >= 1 ? data[0] : null;
        }

        /// <inheritdoc />
        public Task GatewayConnectionCompletedAsync()
        {
            // Caches the gateway interfaces; every method that null-checks them skips gateway
            // calls until this has run.
            _channelMonitor = Host.GetGatewayProvider().ChannelMonitor;
            _workspace = Host.GetGatewayProvider().WorkspaceInterface;
            _modelManager = Host.GetGatewayProvider().ModelInterface;
            return Task.CompletedTask;
        }
    }
}
