// Stand-in for VeriStand's internal file transfer (namespace NationalInstruments.VeriStand.Internal.FileTransfer): written from the plug-in's callers; not NI code.
// The plug-in imports this namespace but uses none of its types; this public marker makes the namespace exist.
namespace NationalInstruments.VeriStand.Internal.FileTransfer
{
    public static partial class FileTransferMarker
    {
    }
}
