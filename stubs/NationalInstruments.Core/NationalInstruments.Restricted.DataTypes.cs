// Stand-in for NI's editor framework (namespace NationalInstruments.Restricted.DataTypes): written from the plug-in's callers; not NI code.
using System;

namespace NationalInstruments.Restricted.DataTypes
{
    /// Gives the user-facing message of an exception it knows, or null.
    public partial interface IExceptionMessageProvider
    {
        string GetMessage(Exception exception);
    }
}
