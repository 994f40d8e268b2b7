/*
 * Declares an internal lookup from an alias to a database file path.
 */
using NationalInstruments.PlatformFramework;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Xnet
{
    internal interface IXnetSupport
    {
        string GetDatabaseFilePathForAlias(string @alias);
    }
}
