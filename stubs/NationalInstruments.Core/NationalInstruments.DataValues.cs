// Stand-in for NI's editor framework (namespace NationalInstruments.DataValues): written from the plug-in's callers; not NI code.
namespace NationalInstruments.DataValues
{
    /// The data of one stream item (e.g. one waveform) in a stream packet.
    public partial interface IStreamItemData
    {
    }
}
