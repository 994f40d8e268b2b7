// Stand-in for VeriStand's system storage file API (namespace NationalInstruments.VeriStand.SystemStorage): the document
// can be used in a using block; written from the plug-in's callers (area project-files); not NI code.
using System;

namespace NationalInstruments.VeriStand.SystemStorage
{
    public partial class DocumentType : IDisposable
    {
        /// Releases the loaded node tree (the file itself is not held open).
        public void Dispose()
        {
            Item = null;
        }
    }
}
