using NationalInstruments.PlatformFramework;
using NationalInstruments.VeriStand.SerializationModel;
using NationalInstruments.VeriStand.SourceModel.Desktop.Private;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Xnet
{
    internal interface IXnetSupport
    {
        string GetDatabaseFilePathForAlias(string @alias);
    }
}
