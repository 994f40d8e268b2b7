/*
 * Routes stream requests from the HMI gateway to VeriStand. Each requested item is sorted into a
 * channel or waveform stream and checked against the active system definition and its enabled
 * targets. Valid items are registered with the gateway provider's channel stream monitor or
 * waveform streaming service. Registration and removal are keyed by the caller's callback: for
 * each callback the service keeps the event handler it hooked up and the specifications it last
 * registered, in four maps guarded by one lock. GatewayConnectionCompletedAsync must run after
 * each connection, because it fetches the streaming providers and empties the maps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Restricted;
using NationalInstruments.VeriStand.ClientAPI.WaveformStreaming;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.ServiceModel
{
    /// <inheritdoc />
    public class VeriStandStreamService : BaseGatewayService, IStreamService, IGatewayService
    {
        /// <summary>
        /// Null until GatewayConnectionCompletedAsync runs; while it is null, channel registration
        /// and removal do nothing.
        /// </summary>
        private IChannelStreamMonitor _channelStreamMonitor;
        /// <summary>
        /// Keeps the exact delegate handed to the monitor for each callback, so the same instance
        /// can be reused on re-registration and passed to StopStreamSession on removal.
        /// </summary>
        private readonly Dictionary<Action<IStreamPacket>, EventHandler<ChannelStreamEventArgs>> _channelActionToEventMappings = new Dictionary<Action<IStreamPacket>, EventHandler<ChannelStreamEventArgs>>();
        private readonly Dictionary<Action<IStreamPacket>, EventHandler<WaveformDataDBLEventArgs>> _waveformActionToEventMappings = new Dictionary<Action<IStreamPacket>, EventHandler<WaveformDataDBLEventArgs>>();
        /// <summary>
        /// Holds the channel list last registered for a callback; it is replaced, not merged, on
        /// each registration, and packet delivery reads it to pick the current absolute-time flag.
        /// </summary>
        private readonly Dictionary<Action<IStreamPacket>, List<ChannelStreamSpecification>> _channelActionToSpecMappings = new Dictionary<Action<IStreamPacket>, List<ChannelStreamSpecification>>();
        /// <summary>
        /// Its presence tells RegisterWaveformsAsync that an earlier registration must be stopped
        /// first, and it supplies the specs that UnregisterWaveformsAsync stops.
        /// </summary>
        private readonly Dictionary<Action<IStreamPacket>, List<WaveformStreamSpecification>> _waveformActionToSpecMappings = new Dictionary<Action<IStreamPacket>, List<WaveformStreamSpecification>>();
        private IWaveformStreaming _waveformStreaming;
        /// <summary>
        /// Guards all four maps, because packet activities read them while registration, removal
        /// and reconnection change them.
        /// </summary>
        private readonly object _dictionaryLock = new object();

        /// <inheritdoc />
        public VeriStandStreamService(ICompositionHost host) : base(host)
        {
        }

        /// <inheritdoc />
        public override Guid UniqueId => new Guid("f4f98dc6-cbb8-4ce6-9118-4f1016bc3c9a");

        /// <inheritdoc />
        public async Task RegisterStreamItemsAsync(IList<IStreamItemSpecification> streamItems, Action<IStreamPacket> callback)
        {
            // Packs the item list and callback into one argument and runs
            // RegisterStreamsActionAsync through the base class's gateway action runner.
            await RunGatewayActionAsync(new SingleParameterCallbackGatewayActionArgs<IList<IStreamItemSpecification>, IStreamPacket>(streamItems, callback), RegisterStreamsActionAsync);
        }

        /// <summary>
        ///  Iterates through IStreamItemSpecification and sorts them into Channels and Waveforms. Calls registration
        ///  methods for each data type as necessary. Populates error message if the IStreamItemSpecification is neither
        /// </summary>
        /// <param name="parameters">The streamItems being requested for stream</param>
        private async Task RegisterStreamsActionAsync(SingleParameterCallbackGatewayActionArgs<IList<IStreamItemSpecification>, IStreamPacket> parameters)
        {
            IList<IStreamItemSpecification> streamItems = parameters.Parameter;
            Action<IStreamPacket> callback = parameters.Callback;

            List<ChannelStreamSpecification> channels = new List<ChannelStreamSpecification>();
            List<WaveformStreamSpecification> waveforms = new List<WaveformStreamSpecification>();
            List<string> invalidStreams = new List<string>();

            // Each item lands in exactly one list; an item of the right type that fails the
            // node-type or active-target check goes to invalidStreams, like an item of an unknown
            // type.
            foreach (var streamItem in streamItems)
            {
                // The && chain stops early: IsUnderActiveTarget is only reached once IsChannel has
                // found an active system definition and a channel node at that path.
                if (streamItem is VeriStandChannelStreamSpecification channelSpec && IsChannel(channelSpec.StreamItem) && IsUnderActiveTarget(channelSpec.StreamItem))
                {
                    channels.Add(new ChannelStreamSpecification()
                    {
                        MaxRate = channelSpec.Rate,
                        Channel = channelSpec.StreamItem,
                        UseAbsoluteTime = channelSpec.UseAbsoluteTime
                    });
                }
                else if (streamItem is VeriStandWaveformStreamSpecification waveformSpec && IsWaveform(waveformSpec.StreamItem) && IsUnderActiveTarget(waveformSpec.StreamItem))
                {
                    waveforms.Add(new WaveformStreamSpecification(waveformSpec.StreamItem)
                    {
                        StreamDataAtAcquisionRate = false,
                        CustomRate = waveformSpec.Rate,
                        StreamCondition = waveformSpec.StreamCondition
                    });
                }
                else
                {
                    // Only the item's path string is kept, for the error message.
                    invalidStreams.Add(streamItem.StreamItem);
                }
            }

            // Valid channels and waveforms are registered before any error is raised. For example,
            // one good channel plus one unknown item registers the channel and then throws naming
            // the unknown item.
            if (!channels.IsEmpty())
            {
                RegisterChannels(callback, channels);
            }
            if (!waveforms.IsEmpty())
            {
                await RegisterWaveformsAsync(callback, waveforms);
            }
            if (!invalidStreams.IsEmpty())
            {
                // Throws, so this must stay after both registrations or the valid items would
                // never be registered.
                ReportInvalidStreamErrors(invalidStreams);
            }
        }
        
        /// <summary>
        /// Takes the list of validated channels for streaming, being sure to add the absoluteTime channel for time synchronized data acquisition,
        /// and resets the channel stream session so that packets are delivered to the callback.
        /// </summary>
        private void RegisterChannels(Action<IStreamPacket> callback, List<ChannelStreamSpecification> channels)
        {
            // Without a connection or a monitor the call returns silently and no maps change.
            if (IsConnected && _channelStreamMonitor != null)
            {
                EventHandler<ChannelStreamEventArgs> eventHandler;
                lock (_dictionaryLock)
                {
                    _channelActionToEventMappings.TryGetValue(callback, out eventHandler);
                }
                
                // The absolute-time flag is taken from the first spec only; flags on later specs
                // are not consulted. The list is non-empty here, so the fallback of false is not
                // reached from RegisterStreamsActionAsync.
                bool useAbsoluteTime = channels.FirstOrDefault()?.UseAbsoluteTime ?? false;

                // A handler is built only for a callback seen for the first time; on later
                // registrations the stored delegate is reused.
                if (eventHandler == null)
                {
                    eventHandler = (sender, value) =>
                    {
                        // The monitor can raise events after the host is disposed or while it
                        // shuts down; such packets are dropped rather than scheduled.
                        if (Host != null && !Host.IsDisposed)
                        {
                            var mgr = Host.GetSharedExportedValue<ScheduledActivityManager>();
                            if (!mgr.IsShuttingDown)
                            {
                                // All StreamManager's event handlers need to be invoked on the gateway UI thread, thus we run this on a UI thread activity.
                                var activity = new BasicActivity(ActivityResourceAffinities.None, AsyncTaskPriority.Normal,
                                    "Channel stream packet", () => { return true; },
                                    () =>
                                    {
                                        // The captured flag comes from the first registration, but
                                        // the handler is reused across re-registrations, so the
                                        // latest stored specs are re-read at delivery and override
                                        // it when present.
                                        bool currentUseAbsoluteTime = useAbsoluteTime;
                                        lock (_dictionaryLock)
                                        {
                                            if (_channelActionToSpecMappings.TryGetValue(callback, out var currentSpecs))
                                            {
                                                currentUseAbsoluteTime = currentSpecs.FirstOrDefault()?.UseAbsoluteTime ?? false;
                                            }
                                        }
                                        callback(new VeriStandChannelStreamPacket(value, currentUseAbsoluteTime));
                                    }
                                );

                                // Fire-and-forget: the monitor's event thread does not wait for
                                // the callback to run.
                                mgr.RunActivityAsync(activity).IgnoreAwait();
                            }
                        }
                    };
                }
                // The monitor receives the whole list each time: one Absolute Time entry per
                // enabled target, followed by the requested channels.
                _channelStreamMonitor.ResetStreamSession(AddAbsoluteValueToChannelStream(channels).ToArray(), eventHandler);
                lock (_dictionaryLock)
                {
                    // The maps are written only after ResetStreamSession returns, so if that call
                    // throws, the previous entries stay.
                    _channelActionToEventMappings[callback] = eventHandler;
                    _channelActionToSpecMappings[callback] = channels;
                }
            }
        }
        
        /// <summary>
        /// Registers for waveform manager data, and calls back using the gateway before waveform data is sent to the client.
        /// </summary>
        private async Task RegisterWaveformsAsync(Action<IStreamPacket> callback, List<WaveformStreamSpecification> waveforms)
        {
            // Like RegisterChannels, this returns without effect when not connected or before the
            // waveform provider is fetched.
            if (IsConnected && _waveformStreaming != null)
            {
                bool hasWaveformRegistration;
                Error error;
                EventHandler<WaveformDataDBLEventArgs> eventHandler;
                
                lock (_dictionaryLock)
                {
                    // The handler is read before any unregistration, so this local still holds it
                    // after UnregisterWaveformsAsync removes the map entries, and the same
                    // delegate is registered again.
                    _waveformActionToEventMappings.TryGetValue(callback, out eventHandler);
                    hasWaveformRegistration = _waveformActionToSpecMappings.ContainsKey(callback);
                }
                if (eventHandler == null)
                {
                    eventHandler = (sender, value) =>
                    {
                        if (Host != null && !Host.IsDisposed)
                        {
                            var mgr = Host.GetSharedExportedValue<ScheduledActivityManager>();
                            if (!mgr.IsShuttingDown)
                            {
                                // All StreamManager's event handlers need to be invoked on the gateway UI thread, thus we run this on a UI thread activity.
                                var activity = new BasicActivity(
                                    ActivityResourceAffinities.None,
                                    AsyncTaskPriority.Normal,
                                    "Waveform stream packet",
                                    () => { return true; },
                                    () =>
                                    {
                                        // Unlike channel packets, waveform packets carry no
                                        // absolute-time flag.
                                        callback(new VeriStandWaveformStreamPacket(value));
                                    }
                                );
                                mgr.RunActivityAsync(activity).IgnoreAwait();
                            }
                        }
                    };
                }
                if (hasWaveformRegistration)
                {
                    // Stops and detaches the previous spec set for this callback before the new
                    // set starts, so only the latest set remains registered.
                    await UnregisterWaveformsAsync(callback);
                }
                // Streaming is started before the handler is attached. The maps are updated only
                // after both calls return through ThrowIfError.
                error = _waveformStreaming.StartStreamingWaveforms(waveforms.ToArray());
                ThrowIfError(error);
                error = _waveformStreaming.RegisterForDBLWaveformData(waveforms.ToArray(), eventHandler);
                ThrowIfError(error);
                lock (_dictionaryLock)
                {
                    _waveformActionToEventMappings[callback] = eventHandler;
                    _waveformActionToSpecMappings[callback] = waveforms;
                }
            }
        }
        
        /// <summary>
        /// Throws an error providing information about IStreamItemSpecifications that could not be verified as channels.
        /// </summary>
        private void ReportInvalidStreamErrors(List<string> invalidStreams)
        {
            // Wording depends on the count. For example, ["A/x", "A/y"] gives "The specified items
            // are not valid channels: 'A/x', 'A/y'".
            throw new CodedException((invalidStreams.Count > 1 ? "The specified items are not valid channels: " : "The specified item is not a valid channel: ")
                                                + string.Join(", ", invalidStreams.Select(s => "'" + s + "'")));
        }

        /// <inheritdoc />
        public async Task UnregisterStreamItemsAsync(IList<IStreamItemSpecification> streamItems, Action<IStreamPacket> callback)
        {
            // Uses the same gateway action runner as registration, with
            // UnregisterStreamsActionAsync as the action.
            await RunGatewayActionAsync(new SingleParameterCallbackGatewayActionArgs<IList<IStreamItemSpecification>, IStreamPacket>(streamItems, callback), UnregisterStreamsActionAsync);
        }

        /// <summary>
        /// Iterates through the IStreamItemSpecifications , checks type and calls unregistration methods according to stream type.
        /// </summary>
        private async Task UnregisterStreamsActionAsync(SingleParameterCallbackGatewayActionArgs<IList<IStreamItemSpecification>, IStreamPacket> parameters)
        {
            IList<IStreamItemSpecification> streams = parameters.Parameter;
            Action<IStreamPacket> callback = parameters.Callback;

            // Removal is per callback, not per item: any channel-type item drops the callback's
            // whole channel registration, whichever channels were listed.
            if (streams.Any(x => x is VeriStandChannelStreamSpecification))
            {
                await UnregisterChannelsAsync(callback);
            }

            if (streams.Any(x => x is VeriStandWaveformStreamSpecification))
            {
                await UnregisterWaveformsAsync(callback);
            }
        }
        
        /// <summary>
        /// Attempts to unregister given channel spec.
        /// </summary>
        private Task UnregisterChannelsAsync(Action<IStreamPacket> callback)
        {
            // Runs whether or not connected; when disconnected, only the local maps are cleared.
            if (_channelStreamMonitor != null) 
            {
                bool hasChannelRegistration;
                EventHandler<ChannelStreamEventArgs> eventHandler;
                lock (_dictionaryLock)
                {
                    _channelActionToEventMappings.TryGetValue(callback, out eventHandler);
                    hasChannelRegistration = _channelActionToSpecMappings.ContainsKey(callback);
                }
                // Both maps must hold the callback; otherwise nothing was registered for it and
                // the call is a no-op.
                if (eventHandler != null && hasChannelRegistration)
                {
                    if (IsConnected)
                    {
                        try
                        {
                            _channelStreamMonitor.StopStreamSession(eventHandler);
                        }
                        catch (VeriStandException e)
                        {
                            // Only a VeriStandException with this exact code is swallowed. Any
                            // other error propagates before the map entries are removed, so they
                            // stay.
                            if (e.Code != 4294659646u) 
                                throw;
                        }
                    }
                    lock (_dictionaryLock)
                    {
                        // Both entries are removed together so the two channel maps stay in step.
                        _channelActionToEventMappings.Remove(callback);
                        _channelActionToSpecMappings.Remove(callback);
                    }
                }
            }
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Attempts to unregister given waveform spec.
        /// </summary>
        private Task UnregisterWaveformsAsync(Action<IStreamPacket> callback)
        {
            Error error;
            if (_waveformStreaming != null)
            {
                EventHandler<WaveformDataDBLEventArgs> eventHandler;
                List<WaveformStreamSpecification> waveformSpecs;
                lock (_dictionaryLock)
                {
                    _waveformActionToEventMappings.TryGetValue(callback, out eventHandler);
                    _waveformActionToSpecMappings.TryGetValue(callback, out waveformSpecs);
                }
                if (eventHandler != null && waveformSpecs != null)
                {
                    // Entries are removed before the stop calls, so they are gone even if a stop
                    // call then throws.
                    lock (_dictionaryLock)
                    {
                        _waveformActionToEventMappings.Remove(callback);
                        _waveformActionToSpecMappings.Remove(callback);
                    }
                    if (IsConnected)
                    {
                        error = _waveformStreaming.StopStreamingWaveforms(waveformSpecs.ToArray());
                        // An error with this one code is ignored; any other error goes to
                        // ThrowIfError, which skips the unregister call below if it throws.
                        if (error.IsError && (int)error.ErrorCode != -307654)
                        {
                            ThrowIfError(error);
                        }
                        error = _waveformStreaming.UnregisterForDBLWaveformData(waveformSpecs.ToArray(), eventHandler);
                        if (error.IsError && (int)error.ErrorCode != -307654)
                        {
                            ThrowIfError(error);
                        }
                    }
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Makes sure the time channel is added first to the soon-to-be-registered channel list. Called from RegisterChannels.
        /// </summary>
        private IEnumerable<ChannelStreamSpecification> AddAbsoluteValueToChannelStream(List<ChannelStreamSpecification> channelSpec)
        {
            // Each enabled target gets its own time channel, so multi-target systems stream one
            // Absolute Time per target.
            List<Target> targets = GetActiveTargets().ToList();

            if (targets == null || targets.Count == 0)
            {
                // With no enabled targets, or no active system definition, an empty sequence is
                // returned.
                return Enumerable.Empty<ChannelStreamSpecification>();
            }

            List<ChannelStreamSpecification> channelStreamSpec = new List<ChannelStreamSpecification>(targets.Count + channelSpec.Count);

            foreach (var target in targets)
            {
                // For example, a target with NodePath "Targets/Controller" yields
                // "Targets/Controller/System Channels/Absolute Time".
                string absoluteTimeChannelPath = target.NodePath + "/System Channels/Absolute Time";
                // Indexes channelSpec[0], so the list must be non-empty; RegisterChannels is only
                // reached with at least one channel. The time channel copies the first spec's rate
                // and flag.
                channelStreamSpec.Add(new ChannelStreamSpecification()
                {
                    MaxRate = channelSpec[0].MaxRate,
                    Channel = absoluteTimeChannelPath,
                    UseAbsoluteTime = channelSpec.FirstOrDefault()?.UseAbsoluteTime ?? false
                });
            }
            // Time channels come first, then the requested channels in their original order. Two
            // targets and three channels give five entries.
            channelStreamSpec.AddRange(channelSpec);

            return channelStreamSpec;
        }
        
        /// <summary>
        /// Validates the presence of an active systemdefinition, filters out disabled targets from above and returns empty enumerable if null.
        /// </summary>
        private IEnumerable<Target> GetActiveTargets()
        {
            // Everything after ActiveSystemDefinition is null-conditional, so a missing system
            // definition yields an empty sequence instead of throwing.
            var systemDefinition = Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition;
            return (systemDefinition?.Root.GetTargets().GetTargetList().Where(t => !t.DisableTarget)) ?? Enumerable.Empty<Target>();
        }

        /// <summary>
        /// Checks node type for waveform type.
        /// </summary>
        private bool IsWaveform(string value)
        {
            // Stays null when Host is null, because the ?. skips the call, or when no node
            // matches; either way the result is false.
            BaseNode node = null;
            Host?.FindNodeByPathInActiveSystemDefinition(value, out node);

            if (node == null)
            {
                return false;
            }

            return node.IsWaveform();
        }
        
        /// <summary>
        /// Navigates the system definition and returns true if type is IChannel.
        /// </summary>
        private bool IsChannel(string value)
        {
            if (!IsActiveSystemDefinition())
            {
                return false;
            }
            // Safe to dereference here because IsActiveSystemDefinition confirmed a definition
            // exists. A lookup that finds nothing leaves node null, and the type test is then
            // false.
            Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root.FindNodeByPath(value, out var node);
            return node is IChannel;
        }

        /// <summary>
        /// Returns true if the given value is a node under the target path being streamed from.
        /// </summary>
        /// <param name="value">Full path starting with '/' or relative path of the item to be checked</param>
        /// <returns>True if the given node is under the active target node path, else false.</returns>
        private bool IsUnderActiveTarget(string value)
        {
            // Node is verified by now to be of valid type Channel or Waveform
            if (!Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition.Root.FindNodeByPath(value, out var node))
            {
                return false;
            }
            
            // An alias is judged by the channel it links to, so an alias is accepted only if its
            // linked channel sits under an enabled target.
            if (node.BaseNodeType.GetNodeType() == NodeType.Alias)
            {
                node = ((Alias)node).LinkedChannel;
                if (node == null)
                {
                    return false;
                }
            }
            // True if the node is relative to any one enabled target, as decided by IsNodeRelative
            // on the two node types.
            return GetActiveTargets().Any(t => node.BaseNodeType.IsNodeRelative(t.BaseNodeType));
        }

        /// <summary>
        /// Checks whether there is an active system definition.
        /// </summary>
        /// <returns>true if an active system definition exists.</returns>
        private bool IsActiveSystemDefinition()
        {
            // Host is checked first so the GetSharedExportedValue call is never made on a null
            // host.
            return (Host != null && Host.GetSharedExportedValue<VeriStandHelper>().ActiveSystemDefinition != null);
        }

        /// <summary>
        /// Clears our dictionaries and recaptures the gatewayproviders' respective streaming utilities every time a connection is completed.
        /// </summary>
        public Task GatewayConnectionCompletedAsync()
        {
            // Handlers registered against the previous connection's providers are dropped, so the
            // next registration builds fresh handlers for the new providers.
            lock (_dictionaryLock)
            {
                _channelActionToEventMappings.Clear();
                _waveformActionToEventMappings.Clear();
                _channelActionToSpecMappings.Clear();
                _waveformActionToSpecMappings.Clear();
            }
            // The providers are fetched again on every connection; register and unregister act
            // only on whatever these fields last received.
            _channelStreamMonitor = Host.GetGatewayProvider().ChannelStreamMonitor;
            _waveformStreaming = Host.GetGatewayProvider().WaveformStreaming;
            return Task.CompletedTask;
        }
    }
}
