namespace NationalInstruments.VeriStand.ServiceModel
{
#region Namespace
using System.Net.Sockets;
using NationalInstruments.VeriStand.ClientAPI;
#endregion Namespace

/// <summary>
/// Auxiliary structure used to hold the variables of one channel streaming session.
/// </summary>
internal class Session
{
    /// <summary>
    /// Constructor with all necessary data for Session class
    /// </summary>
    /// <param name="address">Current IP Address</param>
    /// <param name="port">Current Port Number</param>
    /// <param name="channelIds">Channel Ids queried for in stream</param>
    /// <param name="channels">Channel names queried for in stream</param>
    /// <param name="currentSession">Session object used for UDP Session</param>
    /// <param name="packetIds">UDP packet IDs that the current session uses</param>
    /// <param name="client">UDP client used</param>
    /// <param name="listener">UDP Listerner thread</param>
    public Session(string address, ushort port, int[] channelIds, string[] channels, IUDPChannelStreamSession currentSession, int[] packetIds, UdpClient client, ChannelStreamMonitor.UDPListenerThread listener)
    {
        // The arrays and the client are kept as passed, not copied, so later changes the caller
        // makes to them show through this session.
        Address = address;
        Port = port;
        ChannelIds = channelIds;
        ChannelNames = channels;
        StreamSession = currentSession;
        PacketIds = packetIds;
        Client = client;
        Listener = listener;
    }

    public string Address { get; }

    public ushort Port { get; }

    public int[] ChannelIds { get; }

    public string[] ChannelNames { get; }

    /// <summary>
    /// The stream session, client and listener are only referenced here; nothing in this class
    /// closes or stops them.
    /// </summary>
    public IUDPChannelStreamSession StreamSession { get; }

    public int[] PacketIds { get; }

    public UdpClient Client { get; }

    public ChannelStreamMonitor.UDPListenerThread Listener { get; }
}
}
