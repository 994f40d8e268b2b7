/*
 * Resolves channel names, including aliases, into ChannelData and node information through the
 * gateway workspace, and caches the results. GatewayConnectionCompletedAsync must run first: it
 * stores the workspace interface, empties the ChannelData cache and rebuilds the alias table. Each
 * public method wraps its arguments in gateway action args and runs a private overload through
 * RunGatewayActionAsync; that overload reads the inputs and sets ResultParameter. Channel lookups
 * fetch node info only for paths not yet cached, so repeated requests for a channel reuse the
 * first result until the next connection.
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
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.WorkspaceAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <summary>
    /// The <see cref="VeriStandWorkspaceService"/> is the VeriStand implementation for the workspace model.
    /// </summary>
    [DataModelType("2fbfc27e-7d9c-4921-a2f0-4a68949591be")]
    public class VeriStandWorkspaceService : BaseGatewayService, IWorkspaceService, IGatewayService
    {
        private IWorkspace2 _workspace;
        /// <summary>
        /// Maps "Aliases/&lt;alias&gt;" to the aliased channel path; rebuilt on each connection.
        /// </summary>
        private readonly Dictionary<string, string> _aliasToChannelDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Cache of resolved ChannelData keyed by ChannelPath, guarded by _dictionaryLock and
        /// cleared on each connection.
        /// </summary>
        private readonly Dictionary<string, ChannelData> _pathToDataDictionary = new Dictionary<string, ChannelData>();
        private readonly object _dictionaryLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandWorkspaceService" /> class.
        /// </summary>
        /// <param name="host">The composition host that will provide MEF exports to this <see cref="VeriStandWorkspaceService" />.</param>
        [ImportingConstructor]
        public VeriStandWorkspaceService([SharedImport] ICompositionHost host) : base(host)
        {
        }

        /// <inheritdoc />
        public override Guid UniqueId => new Guid("2FBFC27E-7D9C-4921-A2F0-4A68949591BE");

        /// <inheritdoc />
        public Task GatewayConnectionCompletedAsync()
        {
            _workspace = Host.GetGatewayProvider().WorkspaceInterface;

            lock (_dictionaryLock)
            {
                _pathToDataDictionary.Clear();
            }

            _aliasToChannelDictionary.Clear();
            // GetAliasList returns parallel arrays, so aliases[i] pairs with channels[i]; an alias
            // "Speed" is stored under the key "Aliases/Speed". Dictionary.Add throws if the same
            // alias appears twice.
            this.ThrowIfError(((IWorkspace)_workspace).GetAliasList(out var aliases, out var channels));
            for (var count = 0; count < aliases.Length; count++)
            {
                _aliasToChannelDictionary.Add(string.Format(CultureInfo.InvariantCulture, "Aliases/{0}", aliases[count]), channels[count]);
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public async Task<ChannelData[]> GetMultipleChannelDataAsync(string[] channels, bool ignoreErrors)
        {
            return await RunGatewayActionAsync(new TripleParameterGatewayActionArgs<ChannelData[], string[], bool>(null, channels, ignoreErrors),
                GetMultipleChannelDataAsync);
        }

        /// <inheritdoc />
        public async Task<NodeInfo[]> GetMultipleSystemNodesDataAsync(string[] channels)
        {
            return await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<NodeInfo[], string[]>(null, channels),
                GetMultipleSystemNodesDataAsync);
        }

        /// <inheritdoc />
        public async Task<string[]> GetTargetListAsync()
        {
            return await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<string[]>(null),
                GetTargetsAsync);
        }

        private Task GetTargetsAsync(SingleParameterGatewayActionArgs<string[]> parameter)
        {
            // Only the target list from the system state is used; the other two outputs are
            // discarded.
            var error = _workspace.GetSystemState(out _, out _, out var targetList);
            ThrowIfError(error);
            parameter.ResultParameter = targetList;
            return Task.CompletedTask;
        }

        private Task GetMultipleSystemNodesDataAsync(DoubleParameterGatewayActionArgs<NodeInfo[], string[]> parameter)
        {
            var error = ((IWorkspace)_workspace).GetMultipleSystemNodesData(parameter.SecondParameter, out var nodeInfo);
            ThrowIfError(error);
            parameter.ResultParameter = nodeInfo;
            return Task.CompletedTask;
        }

        private async Task GetMultipleChannelDataAsync(
            TripleParameterGatewayActionArgs<ChannelData[], string[], bool> parameter)
        {
            List<ChannelData> channelData = new List<ChannelData>();
            List<string> channels = new List<string>();
            // Starts as an empty array, which is what callers get when disconnected or before the
            // workspace is set.
            parameter.ResultParameter = channelData.ToArray();

            if (IsConnected && _workspace != null)
            {
                foreach (string channel in parameter.SecondParameter)
                {
                    // Alias keys are replaced by their channel paths; other names pass through
                    // unchanged.
                    channels.Add(_aliasToChannelDictionary.TryGetValue(channel, out string channelValue) ? channelValue : channel);
                }

                IList<string> channelsToGet = new List<string>();
                lock (_dictionaryLock)
                {
                    foreach (string channel in channels)
                    {
                        if (!_pathToDataDictionary.ContainsKey(channel))
                        {
                            channelsToGet.Add(channel);
                        }
                    }
                }

                // Only uncached paths are queried, and the call goes through the public overload,
                // so it runs as its own gateway action.
                NodeInfo[] channelInfo = await GetMultipleSystemNodesDataAsync(channelsToGet.ToArray());

                // A count mismatch yields null, which differs from the empty array returned in the
                // disconnected case.
                if (channelInfo.Length != channelsToGet.Count)
                {
                    parameter.ResultParameter = null;
                    return;
                }

                ChannelData[] newChannelDataArray = await channelInfo.GetChannelDataAsync(channelsToGet, parameter.ThirdParameter, Host);

                lock (_dictionaryLock)
                {
                    foreach (var data in newChannelDataArray)
                    {
                        // Guarded because the same path may appear twice in one request or be
                        // added by a concurrent call between the two locks.
                        if (!_pathToDataDictionary.ContainsKey(data.ChannelPath))
                        {
                            _pathToDataDictionary.Add(data.ChannelPath, data);
                        }
                    }
                }

                lock (_dictionaryLock)
                {
                    // Results follow request order, duplicates included; a name with no cache
                    // entry under that exact ChannelPath is left out, so the array can be shorter
                    // than the request.
                    foreach (string channel in channels)
                    {
                        if (_pathToDataDictionary.TryGetValue(channel, out ChannelData data))
                        {
                            channelData.Add(data);
                        }
                    }
                }

                parameter.ResultParameter = channelData.ToArray();
            }
        }
    }
}
