/*
 * Reports the localized database-changed text for XNET device nodes under the "Database File"
 * category, which the base class also uses to find earlier messages to clear.
 */
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    internal class DatabaseOutOfSyncMessageHandler : FileOutOfSyncMessageHandler
    {
        internal const string MessageCategory = "Database File";
        protected override string OutOfSyncMessageCategory => MessageCategory;

        public DatabaseOutOfSyncMessageHandler(XNETDeviceMappingNode node) : base(node)
        {
        }

        protected override string OutOfSyncMessage => LocalizedStrings.Database_FileChanged;
    }
}
