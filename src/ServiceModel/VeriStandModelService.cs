using NationalInstruments.Composition;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// Exposes VeriStand Gateway modelling methods to other FOS components.
    /// </summary>
    public class VeriStandModelService : BaseGatewayService, IModelService, IGatewayService
    {
        /// <summary>
        /// The model manager of the Gateway connection, used to access model parameters.
        /// </summary>
        IModelManager2 _modelManager;

        /// <summary>
        /// Holds only the most recently registered wrapper. Unregistering uses _registeredHandlers
        /// instead.
        /// </summary>
        private EventHandler<ParameterValueChangeEventArgs> _onParameterValueChanged;

        /// <summary>
        /// Pairs each caller callback with the wrapper delegate that was subscribed, so
        /// unregistering can remove that same wrapper. Registering the same callback twice adds two
        /// pairs and two subscriptions.
        /// </summary>
        private readonly List<Tuple<Action<Tuple<string, string, ITagValue>>, EventHandler<ParameterValueChangeEventArgs>>> _registeredHandlers =
            new List<Tuple<Action<Tuple<string, string, ITagValue>>, EventHandler<ParameterValueChangeEventArgs>>>();

        /// <summary>    
        /// Instantiates a new instance of the VeriStandModelService class    
        /// </summary>    
        /// <param name="host"></param>    
        public VeriStandModelService(ICompositionHost host)
            : base(host)
        {
        }

        /// <summary>
        /// Returns model service guid.
        /// </summary>
        public override Guid UniqueId
        {
            get
            {
                return new Guid("a6c940d8-4cbf-4f54-9f37-0ec3f000ba80");
            }
        }

        /// <summary>
        /// Gets parameter expression 
        /// </summary>
        /// <param name="parameterPath">Parameter path</param>
        /// <param name="modelScopeExpression">Parameter expression with model scope</param>
        /// <param name="targetScopeExpression">Parameter expression with target scope</param>
        internal static void GetParameterExpression(string parameterPath, out string modelScopeExpression, out string targetScopeExpression)
        {
            // Null or whitespace input gives two empty strings, not null. Callers check with
            // IsNullOrEmpty to cover this and the null result below.
            if (string.IsNullOrWhiteSpace(parameterPath))
            {
                modelScopeExpression = targetScopeExpression = string.Empty;
            }
            else
            {
                string[] nodePath = StringArrayToNodePathUtils.NodePathToStringArray(parameterPath);
                List<string> nodePathList = new List<string>(nodePath);

                // Example: nodes [A, Models, B, C, D] become [B, C, D] after this line and [B, D]
                // after the next. The model scope is the path of [B, D], and because two nodes
                // remain, the target scope is the path of [D]. For [.., Models, B, C, D, E] the
                // model scope is the path of [B, D, E] and the target scope is null. At least two
                // nodes must follow "Models", otherwise RemoveAt throws.
                nodePathList.RemoveRange(0, nodePath.IndexOf("Models") + 1);
                nodePathList.RemoveAt(1);
                modelScopeExpression = StringArrayToNodePathUtils.PathArrayToString(nodePathList.ToArray());
                if (nodePathList.Count == 2)
                {
                    nodePathList.RemoveAt(0);
                    targetScopeExpression = StringArrayToNodePathUtils.PathArrayToString(nodePathList.ToArray());
                }
                else
                {
                    targetScopeExpression = null;
                }
            }
        }

        /// <summary>    
        /// Sets values to parameters of one target    
        /// </summary>    
        public async Task SetParameterValuesAsync(string target, string[] parameters, ITagValue[] values)
        {
            await RunGatewayActionAsync(
                    new TripleParameterGatewayActionArgs<string, string[], ITagValue[]>(target, parameters, values),
                    SetParametersAsync);
        }
        /// <summary>    
        /// Reads a array of parameters    
        /// </summary>    
        public async Task<ITagValue[]> GetMultipleParameterDataArrayValuesAsync(string target, string[] parameters)
        {
            return await RunGatewayActionAsync(
                    new TripleParameterGatewayActionArgs<ITagValue[], string, string[]>(null, target, parameters),
                    GetParametersAsync);
        }

        /// <summary>    
        /// Reads the list of parameters for a given target. The parameters are returned in the form Model.Target.Parameter    
        /// </summary>    
        public async Task<string[]> GetParametersListAsync(string target)
        {
            return await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<string[], string>(null, target), GetParameterListAsync);
        }

        /// <summary>    
        /// Reads the list of parameters for a given target. The parameters are returned in the form Model.Target.Parameter    
        /// </summary>    
        public async Task<ParametersListWithDims> GetParametersListAsyncWithDimsAsync(string target)
        {
            // Passing null dimensions makes overload resolution choose the four-parameter
            // GetParameterListAsync.
            return await RunGatewayActionAsync(new FourParameterGatewayActionArgs<ParametersListWithDims, string, uint[], uint[]>(new ParametersListWithDims(), target, null, null), GetParameterListAsync);
        }

        /// <summary>
        /// Registers a callback to receive parameter update notifications
        /// </summary>
        /// <param name="callback">callback which will receive notifications when the specified parameter is set</param>
        public async Task RegisterForParametersAsync(Action<Tuple<string, string, ITagValue>> callback)
        {
            await RunGatewayActionAsync(
                new SingleParameterCallbackGatewayActionArgs<string, Tuple<string, string, ITagValue>>(null, callback),
                RegisterAsync);
        }

        /// <summary>
        /// Unregisters a callback to receive parameter update notifications
        /// </summary>
        /// <param name="callback">callback which will no longer receive notifications</param>
        public async Task UnregisterForParametersAsync(Action<Tuple<string, string, ITagValue>> callback)
        {
            await RunGatewayActionAsync(
                    new SingleParameterCallbackGatewayActionArgs<string, Tuple<string, string, ITagValue>>(null, callback),
                    UnregisterAsync);
        }

        #region Async GatewayActions

        private Task SetParametersAsync(TripleParameterGatewayActionArgs<string, string[], ITagValue[]> parameter)
        {
            if (IsConnected)
            {
                if (_modelManager != null)
                {
                    // Values are matched to parameter names by position, so both arrays must have
                    // the same order and length.
                    var error = _modelManager.SetParameterValues(parameter.FirstParameter, parameter.SecondParameter, parameter.ThirdParameter.Select(x => ((object)x.Value).ConvertToDataArray()).ToArray());
                    ThrowIfError(error);
                }
            }

            return Task.CompletedTask;
        }

        private Task GetParametersAsync(TripleParameterGatewayActionArgs<ITagValue[], string, string[]> parameter)
        {
            // Empty results are returned when there is no connection or no model manager. Only a
            // gateway error throws.
            var value = new ITagValue[0];
            if (IsConnected)
            {
                if (_modelManager != null)
                {
                    DataArray[] result;
                    var error = _modelManager.GetMultipleParameterDataArrayValues(parameter.SecondParameter, parameter.ThirdParameter, out result);
                    ThrowIfError(error);
                    value = result.Select(x => x.ConvertDataArrayToTag()).ToArray();
                }
            }
            parameter.ResultParameter = value;
            return Task.CompletedTask;
        }

        private Task GetParameterListAsync(DoubleParameterGatewayActionArgs<string[], string> parameter)
        {
            string[] value = new string[0];
            if (IsConnected)
            {
                if (_modelManager != null)
                {
                    var error = _modelManager.GetParametersList(parameter.SecondParameter, out value);
                    ThrowIfError(error);
                }
            }
            parameter.ResultParameter = value;
            return Task.CompletedTask;
        }

        private Task GetParameterListAsync(FourParameterGatewayActionArgs<ParametersListWithDims, string, uint[], uint[]> parameter)
        {
            string[] parameters = new string[0];
            uint[] rowDims = new uint[0];
            uint[] colDims = new uint[0];

            if (IsConnected)
            {
                if (_modelManager != null)
                {
                    var error = _modelManager.GetParametersList(parameter.SecondParameter, out parameters, out rowDims, out colDims);
                    ThrowIfError(error);
                }
            }

            ParametersListWithDims value = new ParametersListWithDims(parameters, colDims, rowDims);
            parameter.ResultParameter = value;
            return Task.CompletedTask;
        }

        private Task RegisterAsync(SingleParameterCallbackGatewayActionArgs<string, Tuple<string, string, ITagValue>> parameter)
        {
            var callback = parameter.Callback;
            if (IsConnected)
            {
                // the method that should be called whenever the parameter is changed
                if (_modelManager != null)
                {
                    // Each registration gets its own wrapper that captures this callback. The
                    // wrapper converts the gateway's DataArray value to a tag before calling the
                    // callback.
                    this._onParameterValueChanged = (sender, value) =>
                    {
                        callback(new Tuple<string, string, ITagValue>(value.Target, value.ParameterName, value.NewValue.ConvertDataArrayToTag()));
                    };
                    // The pair is stored before subscribing, so the handler can always be found
                    // for removal.
                    this._registeredHandlers.Add(Tuple.Create(callback, this._onParameterValueChanged));
                    this._modelManager.ParameterValueChanged += this._onParameterValueChanged;
                }
            }
            return Task.CompletedTask;
        }

        private Task UnregisterAsync(SingleParameterCallbackGatewayActionArgs<string, Tuple<string, string, ITagValue>> parameter)
        {
            if (IsConnected)
            {
                if (_modelManager != null)
                {
                    // Delegate equality matches the same method and target. Only the first
                    // matching pair is removed, so a callback registered twice needs two
                    // unregister calls.
                    var registration = _registeredHandlers.FirstOrDefault(x => x.Item1 == parameter.Callback);
                    if (registration != null)
                    {
                        _modelManager.ParameterValueChanged -= registration.Item2;
                        _registeredHandlers.Remove(registration);
                    }
                }
            }
            return Task.CompletedTask;
        }
        #endregion

        /// <summary>
        /// After VeriStand Gateway connection completes, complete any class initialization which
        /// requires a connection to Gateway.
        /// </summary>
        public Task GatewayConnectionCompletedAsync()
        {
            this._modelManager = Host.GetGatewayProvider().ModelInterface;

            // The Task's boolean result is not used. Callers only await completion.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Gets a collection of parameter data values based off of a collection of parameter indexes
        /// </summary>
        /// <param name="parameters">A string array of parameter names whose data is being requested.</param>
        /// <returns>returns a ChannelData array of type <see cref="ChannelData"/></returns>
        public async Task<ChannelData[]> GetParametersDataAsync(string[] parameters, bool ignoreErrors)
        {
            return await RunGatewayActionAsync(
                   new TripleParameterGatewayActionArgs<ChannelData[], string[], bool>(null, parameters, ignoreErrors),
                   GetParametersDataAsync);
        }

        /// <summary>
        /// Gets a collection of parameter data values based off of a collection of parameter indexes
        /// </summary>
        /// <param name="parameter">A string array of parameter names whose data is being requested.</param>
        async Task GetParametersDataAsync(TripleParameterGatewayActionArgs<ChannelData[], string[], bool> parameter)
        {
            // Reads many parameters at once. Requested paths are grouped by target, each path is
            // resolved against that target's parameter list, and all values are then read in one
            // call. ResultParameter stays null when there is no connection, and it is set to null
            // when any requested path cannot be resolved.
            List<ChannelData> channelData = new List<ChannelData>();
            Dictionary<string, List<string>> targetIndexedParameterPaths = new Dictionary<string, List<string>>();
            uint[] rowDims = new uint[0], colDims = new uint[0];
            List<NodeInfo> infosList = new List<NodeInfo>();

            if (IsConnected)
            {
                if (_modelManager != null)
                {
                    // MASS PARAMETER READ FOR CLIENT API
                    // Client API provides the means to read a set of parameters immediately.
                    // Index parameters by target as we cannot mass read parameters between
                    // targets as of this API version.

                    // Build mass read structure to perform reads on a per target basis.
                    foreach (string parameterPath in parameter.SecondParameter)
                    {
                        string[] nodePath = StringArrayToNodePathUtils.NodePathToStringArray(parameterPath);
                        // Each path must contain a "Targets" node followed by the target name.
                        // That name is the grouping key.
                        string targetIndex = nodePath[nodePath.IndexOf("Targets") + 1];

                        if (targetIndexedParameterPaths.ContainsKey(targetIndex))
                        {
                            // If this target has already been encountered, add the parameter path to
                            // the existing list.
                            targetIndexedParameterPaths[targetIndex].Add(parameterPath);
                        }
                        else
                        {
                            // If this target has not been encountered, add it as a new target with the
                            // current parameter in its list.
                            List<string> targetIndexedParameters = new List<string>();
                            targetIndexedParameters.Add(parameterPath);
                            targetIndexedParameterPaths.Add(targetIndex, targetIndexedParameters);
                        }
                    }

                    // Once parameters are indexed by target, create NodeInfo structure for Client API and
                    // validate that the parameters being read are correct.
                    foreach (var parameterTarget in targetIndexedParameterPaths.Keys)
                    {
                        // Get list of all parameters for the current target.
                        string[] targetParameters;
                        var tempParams = new ParametersListWithDims();
                        // This goes through the public method, so the list is fetched as a nested
                        // gateway action inside the current one.
                        tempParams = await GetParametersListAsyncWithDimsAsync(parameterTarget);

                        targetParameters = tempParams.GetParameters();
                        // The row and column dimension arrays are parallel to targetParameters.
                        // The same nodeIndex is used for all three.
                        rowDims = tempParams.GetRowDims();
                        colDims = tempParams.GetColDims();

                        // A target that reports no parameters makes the whole read throw instead
                        // of returning null.
                        if (targetParameters == null || targetParameters.Length < 1)
                        { throw new InvalidOperationException(NationalInstruments.VeriStand.Resources.LocalizedStrings.GetMultipleSystemNodesDataReturnedNoData); }

                        // This sample is designed for Data Channels so the parameters must be readable.
                        foreach (string parameterPath in targetIndexedParameterPaths[parameterTarget])
                        {
                            string modelScopeExpression;
                            string targetScopeExpression;

                            GetParameterExpression(parameterPath, out modelScopeExpression, out targetScopeExpression);
                            // The model-scoped name is tried first. The target-scoped name is
                            // tried only when it exists and the model-scoped name was not found.
                            int nodeIndex = Array.IndexOf(targetParameters, modelScopeExpression);
                            if (!string.IsNullOrEmpty(targetScopeExpression) && nodeIndex == -1)
                                nodeIndex = Array.IndexOf(targetParameters, targetScopeExpression);

                            if (nodeIndex != -1)
                            {
                                // If the parameter exists on the target, get its NodeInfo structure which contains information
                                // about the parameter needed for channel read in Client API.
                                // In a more general case, a call to GetParametersList returns an array of strings and client could
                                // potentially call GetParametersDefinition from IModelManager2 to get info about the parameter
                                // e.g. Name, Type, ChannelColumnDimension, ChannelRowDimension, IsReadable, IsWriteable, Precision ...
                                NodeInfo info = new NodeInfo();
                                info.Name = targetParameters[nodeIndex];
                                info.FullPath = parameterPath;
                                info.Type = "6044613d-0461-4bf2-b855-f3a1ff12b214"; // Parameters are channels and should read as a channel.
                                info.ChannelColumnDimension = colDims[nodeIndex];
                                info.ChannelRowDimension = rowDims[nodeIndex];
                                info.IsReadable = true; // Channel should also be readable.
                                infosList.Add(info);
                            }
                        }
                    }

                    // Any path that could not be resolved makes the counts differ. A partial read
                    // is never returned; the result is null instead.
                    if (infosList.Count == 0 || infosList.Count != parameter.SecondParameter.Length || string.IsNullOrEmpty(infosList[0].Name)) // check that all parameter exists
                    {
                        parameter.ResultParameter = null;
                    }
                    else
                    {
                        // If all parameters exists in Client API, do a mass read on all parameters.
                        foreach (var item in await VeriStandServiceExtensions.GetChannelDataAsync(infosList.ToArray(), parameter.SecondParameter, parameter.ThirdParameter, Host))
                        {
                            channelData.Add(item);
                        }
                        parameter.ResultParameter = channelData.ToArray();
                    }
                }
            }
        }
    }
}
