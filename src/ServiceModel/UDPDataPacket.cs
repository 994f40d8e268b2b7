namespace NationalInstruments.VeriStand.ServiceModel
{
#region Namespace
using System;
using NationalInstruments.Core;
#endregion Namespace

/// <summary>
/// Includes the packet ID, T0, DT, Sample Offset, channel IDs. 
/// The method @DV.Deserialize deserializes this structure from a byte array. 
/// The GetData function returns a 2 dimensional array that includes the data.
/// The GetChannelIds returns an array of channel IDs.
/// T0 is the first time stamp of the packet.
/// DT is the time difference between each time stamp.
/// Sample Offset represents the sample number at which T0 lies
/// </summary>
public class UDPDataPacket
{
    /// <summary>
    /// returns a udp packet retrieved from 
    /// deserializing the byte array, or null if the array cannot be read
    /// </summary>
    /// <param name="input">byte array</param>
    /// <returns>the deserialized packet</returns>
    public static UDPDataPacket Deserialize(byte[] input)
    {
        try
        {
            var returnPacket = new UDPDataPacket();

            var readOffset = 0; //the offset to start reading from
            // BitConverter and Buffer.BlockCopy read in the machine's byte order, so the sender
            // must use the same order.
            returnPacket.PacketId = BitConverter.ToInt32(input, readOffset);
            readOffset += sizeof(int);

            returnPacket.T0 = BitConverter.ToDouble(input, readOffset);
            readOffset += sizeof(double);

            returnPacket.DT = BitConverter.ToDouble(input, readOffset);
            readOffset += sizeof(double);

            var num = BitConverter.ToInt32(input, readOffset);
            readOffset += sizeof(int);
            // Dividing the remaining bytes avoids overflow in sizeof(int) * num and rejects
            // negative counts; 20 bytes left allow at most 5 IDs.
            if (num < 0 || num > (input.Length - readOffset) / sizeof(int))
            {
                return null;
            }
            //get number of channel IDs
            var channelIDs = new int[num];
            Buffer.BlockCopy(input, readOffset, channelIDs, 0, sizeof(int) * num);
            returnPacket._channelIDs = channelIDs;
            readOffset += sizeof(int)*num;

            //number of rows of data - number of channels
            var numRows = BitConverter.ToInt32(input, readOffset);
            readOffset += sizeof(int);
            //number of data points per channel
            var numPointsPerChannel = BitConverter.ToInt32(input, readOffset);
            readOffset += sizeof(int);
            // The long cast keeps the product from wrapping; 65536 * 65536 overflows int and would
            // slip past the check.
            if (numRows < 0 || numPointsPerChannel < 0 ||
                (long)numRows * numPointsPerChannel > (input.Length - readOffset) / sizeof(double))
            {
                return null;
            }
            //gets the 2D data array
            var data = new double[numRows, numPointsPerChannel];
            // Since the check bounds the byte count by input.Length, this int product cannot
            // overflow. Rows are filled in order: with 2 rows of 3 points, the first three doubles
            // go to row 0.
            Buffer.BlockCopy(input, readOffset, data, 0, sizeof(double)*numRows*numPointsPerChannel);
            returnPacket._channelData = data;
            readOffset += sizeof (double)*numRows*numPointsPerChannel;

            // No length check comes before this read, so fewer than 8 trailing bytes make
            // BitConverter throw. The catch below returns null for that when
            // ShouldExceptionBeCaught allows it. A null input also throws there.
            returnPacket.SampleOffset = BitConverter.ToUInt64(input, readOffset);
            return returnPacket;
        }
        catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
        {
            return null;
        }
    }

    /// <summary>
    /// Constructor giving a udpData a given id, timestamps, 
    /// packet IDs, and stream data
    /// </summary>
    /// <param name="id">the id given to the packet</param>
    /// <param name="t0">the timestamp on the packet</param>
    /// <param name="dt">Time between timestamps</param>
    /// <param name="channelIds">a list of channel task ids</param>
    /// <param name="channelData">the data of several channels</param>
    /// <param name="sampleOffset">the sample offset of the session</param>
    public UDPDataPacket(int id, double t0, double dt, int[] channelIds, double[,] channelData, ulong sampleOffset)
    {
        PacketId = id;
        T0 = t0;
        DT = dt;
        // The arrays are stored by reference, so GetData and GetChannelIds hand back these same
        // arrays.
        _channelIDs = channelIds;
        _channelData = channelData;
        SampleOffset = sampleOffset;
    }

    /// <summary>
    /// Constructor for the packet that
    /// constructs a default constructor. Good in conjunction
    /// with @UDPDataPacket.Deserialize
    /// </summary>
    public UDPDataPacket()
    {
        PacketId = 0;
        T0 = 0;
        DT = 0;
        // Both arrays stay null until Deserialize sets them, so the getters return null for a
        // default packet.
        _channelIDs = null;
        _channelData = null;
        SampleOffset = 0;
    }

    /// <summary>
    /// Returns the t0 value in the estimate
    /// </summary>
    public double T0 { get; private set; }

    /// <summary>
    /// Property for the dt in the data
    /// </summary>
    public double DT { get; private set; }

    /// <summary>
    /// Property for sample offset
    /// </summary>
    public ulong SampleOffset { get; private set; }

    /// <summary>
    /// get the 2d data array
    /// made without a copy as performance is an issue
    /// </summary>
    /// <returns>the data of the channels</returns>
    public double[,] GetData()
    {
        return _channelData;
    }

    /// <summary>
    /// gets the channel ids
    /// </summary>
    /// <returns>the array of channel task ids</returns>
    public int[] GetChannelIds()
    {
        return _channelIDs;
    }

    /// <summary>
    /// getter for the packet ID
    /// </summary>
    public int PacketId { get; private set; }

    private int[] _channelIDs;
    private double[,] _channelData;
}
}
