// Stand-in for VeriStand's data types assembly (namespace NationalInstruments.VeriStand.DataTypes): the exception the
// VeriStand APIs throw; written from the plug-in's callers; not NI code.
using System;

namespace NationalInstruments.VeriStand.DataTypes
{
    public partial class VeriStandException : Exception
    {
        public VeriStandException(uint code, string message) : base(message)
        {
            Code = code;
        }

        public VeriStandException(Error error) : base(error?.Message)
        {
            Error = error;
            Code = error?.Code ?? 0u;
        }

        public uint Code { get; }

        public Error Error { get; }

        /// <summary>Further explanation of the error, when there is one.</summary>
        public string ResolvedErrorMessage => Error?.ResolvedErrorMessage ?? string.Empty;
    }
}

namespace NationalInstruments.VeriStand.DataTypes.Deployment
{
    // The plug-in imports this namespace; no type of it is used.
    internal static partial class NamespaceAnchor
    {
    }
}
