namespace NationalInstruments.VeriStand.ServiceModel
{
#region Namespace
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using NationalInstruments.Core;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using NationalInstruments.Composition;
using Hmi.Core.Services;
using ClientAPI;
using Core;
using Resources;
#endregion Namespace

/// <summary>
/// This abstraction is resposible for controlling the channel data packets streamed over UDP.
/// Uses data stream functionality provided by the VeriStand framework.
/// Accepts start/stop requests for the channels whose data packets are going to come for processing
/// Events are raised using callbacks, providing a mechanism for UI attachment
/// </summary>
public class ChannelStreamMonitor : IChannelStreamMonitor, IDisposable
{
    #region internal class

    /// <summary>
    /// Identifier class that combines a packet ID and a channel ID
    /// </summary>
    internal class UniqueChannelId
    {
        internal UniqueChannelId(int packetId, int channelId, EventHandler<ChannelStreamEventArgs> callback)
        {
            PacketId = packetId;
            ChannelId = channelId;
            Callback = callback;
        }

        public int PacketId { get; }

        public int ChannelId { get; }

        public EventHandler<ChannelStreamEventArgs> Callback { get; }

        /// <summary>
        /// Equality and the hash use only PacketId and ChannelId and ignore Callback. The listener
        /// can therefore look up names with a null callback, and two callbacks streaming the same
        /// packet and channel share one key.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as UniqueChannelId;
            if (other == null)
            {
                return false;
            }

            return other.PacketId == PacketId && other.ChannelId == ChannelId;
        }

        public override int GetHashCode()
        {
            return HashCodeHelper.CombineHashCodes(ChannelId.GetHashCode(), PacketId.GetHashCode());
        }
    }

    /// <summary>
    /// This thread will continuously receive packets from the udp client 
    /// and send out event
    /// </summary>
    internal class UDPListenerThread
    {
        public UDPListenerThread(
            Dictionary<int[], EventHandler<ChannelStreamEventArgs>> packetIDsToCallback,
            Dictionary<UniqueChannelId, string> channelToNameDictionary,
            ICompositionHost host,
            ref UdpClient client)
        {
            Host = host;
            _shouldListenFlag = true;
            _client = client;
            // The dictionaries are copied at construction. The listener sees every session
            // registered up to that moment, not only its own, and later starts and stops do not
            // change this copy.
            _packetIDsToCallback = new Dictionary<int[], EventHandler<ChannelStreamEventArgs>>(packetIDsToCallback);
            _channelToNameDictionary = new Dictionary<UniqueChannelId, string>(channelToNameDictionary);
        }

        private ICompositionHost Host { get; set; }

        private bool _shouldListenFlag;

        /// <summary>
        /// start a thread to continuously check for packets
        /// </summary>
        public void Start()
        {
            _thread = new Thread(MonitorChannelStreamingSessions)
            {
                Name = "UDPListenerThread",
                IsBackground = true
            };
            _thread.Start();
        }

        /// <summary>
        /// set a flag to false to stop the thread and wait for it to finish before continuing
        /// </summary>
        public void Stop()
        {
            // Stop only clears the flag. Receive blocks, so Join returns after the next packet
            // arrives or the 5000 ms receive timeout expires; both callers close the socket only
            // after this returns.
            _shouldListenFlag = false;
            _thread.Join();
        }

        /// <summary>
        /// Will monitor for packets until stopped.
        /// This function will check for packets right away
        /// It will then invoke the event
        /// On a receive timeout a message is logged; on other socket errors or when the runtime closes the thread ends
        /// </summary>
        public void MonitorChannelStreamingSessions()
        {
            var receiveEndpoint = new IPEndPoint(IPAddress.Any, 0);
            while (_shouldListenFlag)
            {
                try
                {
                    var listenedPacket = UDPDataPacket.Deserialize(_client.Receive(ref receiveEndpoint));
                    if (listenedPacket == null)
                    {
                        continue; // unreadable packet, keep listening
                    }
                    EventHandler<ChannelStreamEventArgs> callback = null;
                    // The first key array found that contains the packet id wins. If a packet id
                    // appears in two arrays, only one callback is invoked.
                    foreach (var keyValuePair in _packetIDsToCallback)
                    {
                        if (keyValuePair.Key.Contains(listenedPacket.PacketId))
                        {
                            callback = _packetIDsToCallback[keyValuePair.Key];
                            break;
                        }
                    }
                    if (callback == null)
                    {
                        continue; // keep listening
                    }
                    // A channel with no name entry gets an empty string, so the names stay
                    // index-aligned with the data.
                    var channelNames = new string[listenedPacket.GetChannelIds().Length];
                    for (var i = 0; i < channelNames.Length; i++)
                    {
                        var id = new UniqueChannelId(listenedPacket.PacketId, listenedPacket.GetChannelIds()[i], null);
                        string channelNameExtracted;
                        if (!_channelToNameDictionary.TryGetValue(id, out channelNameExtracted))
                        {
                            channelNameExtracted = string.Empty;
                        }
                        channelNames[i] = channelNameExtracted;
                    }
                    var streamEventArgs = new ChannelStreamEventArgs(listenedPacket.GetData(), channelNames, listenedPacket.T0, listenedPacket.DT, listenedPacket.SampleOffset);
                    // The callback runs synchronously on this listener thread. Exceptions other
                    // than SocketException, including those thrown by the callback, are not caught
                    // by this loop.
                    callback(this, streamEventArgs);
                }
                catch (SocketException e)
                {
                    if (Host.ActiveRunTimeServiceProvider().Status == RunTimeProviderStatus.Closing)
                    {
                        break;
                    }
                    // For the listed codes, handled as receive timeouts, a warning is logged and
                    // the loop rechecks the stop flag. Any other socket error ends the thread.
                    if (e.ErrorCode == -3 || e.ErrorCode == 10060)
                    {
                        LogHelper.LogUserMessage(Host, new DebugMessage("Gateway", DebugMessageSeverity.Warning, LocalizedStrings.UDPStreamingTimeout));
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        private Thread _thread;
        private readonly UdpClient _client;
        private readonly Dictionary<int[], EventHandler<ChannelStreamEventArgs>> _packetIDsToCallback;
        private readonly Dictionary<UniqueChannelId, string> _channelToNameDictionary;
    }
    #endregion internal class

    #region InterfaceVariables

    /// <summary>
    /// the active workspace interface
    /// </summary>
    private IWorkspace2 WorkspaceInterface { get; }

    #endregion InterfaceVariables

    #region MemberVariables

    /// <summary>
    /// Composition host used to access host services
    /// </summary>
    private ICompositionHost Host { get; }

    private readonly object _resourceLocker = new object();

    #endregion MemberVariables

    #region Constructor

    /// <summary>
    /// constructor created by the service provider each time a session is created
    /// </summary>
    /// <param name="gatewayIpAddress">IP adress of the streaming session</param>
    /// <param name="host">Composition host such as HMI Core Services</param>
    public ChannelStreamMonitor(string gatewayIpAddress, ICompositionHost host)
    {
        Host = host;
        WorkspaceInterface = InterfaceUtilities.TheInstance.GetIWorkspace2(gatewayIpAddress);
        //initialize the placeholder references for the session interface
        _callbackToSessionData = new Dictionary<EventHandler<ChannelStreamEventArgs>, Session>();
        _packetIDsToCallback = new Dictionary<int[], EventHandler<ChannelStreamEventArgs>>();
        _channelToNameDictionary = new Dictionary<UniqueChannelId, string>();
    }

    #endregion Constructor

    #region Methods

    /// <summary>
    /// Returns the first available port greater than or equal to startingPort that isn't used by 
    /// a channel stream session.
    /// </summary>
    /// <param name="startingPort">The minimum port to use</param>
    /// <returns>An unused port</returns>
    private ushort GetOpenPort(ushort startingPort)
    {
        ushort port = startingPort;

        lock (_resourceLocker)
        {
            var allUsedPorts = _callbackToSessionData.Values.Select(session => session.Port).ToHashSet();
            // Check also that the port isn't used by some other process
            var ipEndpoints = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners();
            // Ports used by this monitor's sessions, and ports with an active UDP listener on the
            // wildcard address, are skipped. For example, starting at 5000 with sessions on 5000
            // and 5001 gives 5002 if nothing else listens there. In an unchecked context the
            // ushort wraps from 65535 to 0.
            while (allUsedPorts.Contains(port) || ipEndpoints.Contains(new IPEndPoint(IPAddress.Any, port)))
            {
                port++;
            }
        }
        return port;
    }

    /// <summary>
    /// Returns a <see cref="UdpClient"/> instance that is bound to any local address on the specified port
    /// </summary>
    /// <param name="port">Port to bind too</param>
    /// <returns>Bound UDP client</returns>
    internal static UdpClient CreateUdpSocket(ushort port)
    {
        UdpClient client = null;
        try
        {
            client = new UdpClient();
            client.Client.Bind(new IPEndPoint(IPAddress.Any, port));
            // The timeout makes Receive return periodically so the listener loop can see its stop
            // flag.
            client.Client.ReceiveTimeout = 5000;
            return client;
        }
        catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
        {
            // A client whose Bind failed is disposed before rethrowing.
            client?.Dispose();
            throw;
        }
    }

    /// <summary>
    /// attempt to stop the streaming session
    /// stop the listener thread and close its socket
    /// undeploy the stream session
    /// </summary>
    /// <param name="callback">
    /// The 'EventHandler<@NationalInstruments.VeriStand.ServiceModel.ChannelStreamEventArgs>'
    /// that will handle a @NationalInstruments.VeriStand.ServiceModel.ChannelStreamMonitor threads events.
    /// </param>
    public void StopStreamSession(EventHandler<ChannelStreamEventArgs> callback)
    {
        lock (_resourceLocker)
        {
            Session uniquekey;
            // An unknown callback is ignored. Local state is removed before undeploy, so if
            // undeploy fails the session is already gone from this monitor.
            if (_callbackToSessionData.TryGetValue(callback, out uniquekey))
            {
                // int[] keys compare by reference, so this removes the entry only when PacketIds
                // is the same array instance that was added.
                _packetIDsToCallback.Remove(uniquekey.PacketIds);
                _callbackToSessionData.Remove(callback);

                //Remove every entry in "_channelToNameDictionary" that has the same callback
                _channelToNameDictionary.RemoveKeysWhere(key => key.Callback == callback);

                // Stop the thread that is monitoring the UDP stream.
                uniquekey.Listener.Stop();

                // shut the server down, attempting to gracefully shut down the server and avoid windows aborting the comms attempts
                try
                {
                    uniquekey.Client.Client.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                    // Where a UDP socket without a peer counts as not connected (Linux), there is nothing to shut down.
                }
                uniquekey.Client.Close();

                // Call undeploy on the client session.
                uniquekey.StreamSession.UndeployUDPChannelStreamSession().ThrowIfError();
            }
        }
    }

    /// <summary>
    /// Start streaming when fed a list of @NationalInstruments.VeriStand.ServiceModel.ChannelStreamSpecification
    /// objects that define the channels to stream along with server properties.  Does nothing
    /// if <paramref name="channels"/> is empty.
    /// </summary>
    /// <param name="channels">
    /// An array of 'NationalInstruments.VeriStand.ServiceModel.ChannelStreamSpecification' that contain information on the channels to stream
    /// from the cluster.
    /// </param>
    /// <param name="callback">
    /// The 'EventHandler<@NationalInstruments.VeriStand.ServiceModel.ChannelStreamEventArgs'> that represents the callback the thread
    /// should invoke after it collects data from a channel streaming session.
    /// </param>
    public void StartStreamSession(ChannelStreamSpecification[] channels, EventHandler<ChannelStreamEventArgs> callback)
    {
        // An empty array returns before anything is deployed.
        if (channels.Length == 0)
        {
            return;
        }

        //keep track of channel names for UDP streaming
        var channelNames = new List<string>();
        foreach (var channel in channels)
        {
            channelNames.Add(channel.Channel);
        }

        //get the session
        var streamSession = WorkspaceInterface.GetIUDPChannelStreamSession(channelNames.ToArray());

        //set up the session
        streamSession.ByteOrder = channels[0].ByteOrder;
        // ByteOrder, Multicast, MaxRate and the starting port come from the first specification
        // only.
        streamSession.Multicast = channels[0].Multicast;
        streamSession.MaxRate = channels[0].MaxRate;

        // Picks a free port to use.
        var usablePort = GetOpenPort(channels[0].Port);
        streamSession.ClientPort = usablePort;

        //deploys
        string serverAddress;
        ushort serverPort;
        int returnStatus;
        int[] packetIDs;
        int[] channelIds;
        // Deploy runs outside the lock; from here on, a failure is undone by the catch below.
        streamSession.DeployUDPChannelStreamSession(out serverAddress, out serverPort, out returnStatus, out channelIds, out packetIDs).ThrowIfError();

        lock (_resourceLocker)
        {
            UdpClient socket = null;
            UDPListenerThread currentListener = null;
            var addedIds = new List<UniqueChannelId>();
            try
            {
                //connect the eventhandler to the callback
                _packetIDsToCallback.Add(packetIDs, callback);
                // packetIDs and channelNames are indexed by the same i, so both must be at least
                // as long as channelIds.
                for (var i = 0; i < channelIds.Length; i++)
                {
                    var uniqueId = new UniqueChannelId(packetIDs[i], channelIds[i], callback);
                    // An id already present, possibly from another callback, keeps its existing
                    // name and is left out of addedIds, so rollback does not remove it.
                    if (!_channelToNameDictionary.ContainsKey(uniqueId))
                    {
                        _channelToNameDictionary.Add(uniqueId, channelNames[i]);
                        addedIds.Add(uniqueId);
                    }
                }

                //start the listening thread to incoming packets
                socket = CreateUdpSocket(serverPort);
                // The entries for this session are already added, so the listener's copied
                // dictionaries include them.
                currentListener = new UDPListenerThread(_packetIDsToCallback, _channelToNameDictionary, Host, ref socket);
                currentListener.Start();

                //create a session using the channel stream status object
                var currentSession = new Session(serverAddress, serverPort, channelIds, channelNames.ToArray(), streamSession, packetIDs, socket, currentListener);

                //add the callback as a unique identifier for our packages and sessions
                _callbackToSessionData.Add(callback, currentSession);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // The listener stops before the socket closes, and only ids added by this call are
                // removed. The undeploy result is not checked, so the original exception is the
                // one rethrown.
                currentListener?.Stop();
                socket?.Close();
                _packetIDsToCallback.Remove(packetIDs);
                foreach (var id in addedIds)
                {
                    _channelToNameDictionary.Remove(id);
                }
                streamSession.UndeployUDPChannelStreamSession();
                throw;
            }
        }
    }

    internal IReadOnlyCollection<Session> ActiveSessions
    {
        get
        {
            lock (_resourceLocker)
            {
                // Returns a copy taken under the lock, so callers can enumerate it without holding
                // the lock.
                return _callbackToSessionData.Values.ToArray();
            }
        }
    }

    /// <summary>
    /// Resets the UDP stream
    /// </summary>
    /// <param name="channels">
    /// An 'NationalInstruments.VeriStand.ServiceModel.ChannelStreamSpecification[]' The channel specification includes the
    /// name of the target device and the task id of the channel-of-interest.
    /// </param>
    /// <param name="callback">An 'EventHandler<ChannelStreamEventArgs>' The callback to be executed on stream data acquisition</param>
    public void ResetStreamSession(ChannelStreamSpecification[] channels, EventHandler<ChannelStreamEventArgs> callback)
    {
        // Monitor locks are reentrant, so holding the lock across both calls hides the gap between
        // stop and start, including the deploy step.
        lock (_resourceLocker)
        {
            StopStreamSession(callback);
            StartStreamSession(channels, callback);
        }
    }

    /// <summary>
    /// Unlike StopStreamSession, this does not undeploy the stream sessions.
    /// </summary>
    private void StopAllListeners()
    {
        lock (_resourceLocker)
        {
            //attemt to gracefully stop all sessions
            foreach (var session in _callbackToSessionData)
            {
                session.Value.Listener.Stop();
                try
                {
                    session.Value.Client.Client.Shutdown(SocketShutdown.Both);
                }
                catch (SocketException)
                {
                    // Where a UDP socket without a peer counts as not connected (Linux), there is nothing to shut down.
                }
                session.Value.Client.Close();
            }
            _callbackToSessionData.Clear();
            _packetIDsToCallback.Clear();
            _channelToNameDictionary.Clear();
        }
    }

    //Implementation of the dispose pattern
    /// <summary>
    /// Stop streamings and clean up unmanaged resources
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Stop streaming and clean up unmanaged resources
    /// </summary>
    /// <param name="disposing">Dispose method</param>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            StopAllListeners();
        }
    }

    private readonly Dictionary<EventHandler<ChannelStreamEventArgs>, Session> _callbackToSessionData;
    private readonly Dictionary<int[], EventHandler<ChannelStreamEventArgs>> _packetIDsToCallback;
    private readonly Dictionary<UniqueChannelId, string> _channelToNameDictionary;

    #endregion Methods
}
}
