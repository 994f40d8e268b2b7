/*
 * Shows and clears an informational message on a mapping diagram node saying that a file it
 * depends on is out of sync. Subclasses supply the category and the text. The category is also the
 * key for clearing, so each show removes earlier messages of that category before reporting a
 * fresh one. Show and clear take the same lock, so they never interleave.
 */
using NationalInstruments.CommonModel;
using NationalInstruments.Hmi.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;
using Message = NationalInstruments.SourceModel.Message;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    internal abstract class FileOutOfSyncMessageHandler : IFileOutOfSyncMessageHandler
    {
        private readonly object _updateMessageLock = new object();
        private readonly MappingDiagramNode _mappingDiagramNode;
        private readonly IMessageGroupScope _messageScope;
        protected FileOutOfSyncMessageHandler(MappingDiagramNode diagramNode)
        {
            _mappingDiagramNode = diagramNode;
            // The scope is captured once at construction. If the node had no owning scope then,
            // clearing does nothing.
            _messageScope = diagramNode.OwningMessageScope;
        }
        
        protected abstract string OutOfSyncMessageCategory { get; }

        protected abstract string OutOfSyncMessage { get; }

        public void ShowMessage()
        {
            lock (_updateMessageLock)
            {
                ClearMessage();

                // The message is reported only while the node is rooted. Otherwise the call only
                // clears.
                if (_mappingDiagramNode.Rooted)
                {
                    var message = new Message(_mappingDiagramNode,
                        MessageSeverity.Information,
                        OutOfSyncMessageCategory,
                        MessageDescriptor.Empty,
                        OutOfSyncMessage);
                    _mappingDiagramNode.ReportMessage(message);
                }
            }
        }

        public void ClearMessage()
        {
            lock (_updateMessageLock)
            {
                _messageScope?.AllMessages.ClearBy(IsMessageToClear);
            }
        }

        private bool IsMessageToClear(IMessage message)
        {
            return message.Category == OutOfSyncMessageCategory &&
                   IsReportingElementToClear(message.ReportingElement);
        }

        private bool IsReportingElementToClear(Element element)
        {
            // Messages in this category with no reporting element are also cleared.
            return element == _mappingDiagramNode || element == null;
        }
    }
}
