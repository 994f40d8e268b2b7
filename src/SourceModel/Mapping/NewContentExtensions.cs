/*
 * Marks model elements as new by attaching a NewContentUserSetting to them, and removes that mark
 * again. An element counts as new exactly when it carries the setting, so marking, testing and
 * clearing all look the setting up by its element name. Clearing one element also removes the
 * first of its messages whose arguments hold the node-added or mapping-added text. Clearing every
 * setting goes through the user settings manager inside one hidden transaction.
 */
using System.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    public static class NewContentExtensions
    {
        public static NewContentUserSetting MarkAsNewContent(this Element element)
        {
            // Marking can be repeated: an existing setting is returned instead of attaching a
            // second one.
            var newContentSetting = GetFrom(element);
            if (newContentSetting == null)
            {
                newContentSetting = new NewContentUserSetting(element);
                element.SetUserSetting(newContentSetting);
            }

            return newContentSetting;
        }

        public static bool ClearNewContentUserSetting(this Element element)
        {
            var userSettingClearStatus = element.ClearUserSetting(NewContentUserSetting.ElementName);
            // A message is removed only when a setting was actually cleared, and only the first
            // matching message goes.
            if (userSettingClearStatus)
            {
                var message = element.GetMessages().FirstOrDefault(m => IsNewContentMessage(m, element));
                if (message != null)
                {
                    element.OwningMessageScope.AllMessages.Remove(element, message);
                }
            }

            return userSettingClearStatus;
        }

        private static bool IsNewContentMessage(IMessage message, Element element) {
            // The node-added text is formatted with the node's name, or with an empty string for
            // elements that are not a MappingDiagramNode, so it matches only messages built from
            // that same name.
            var addedNodeMessageText = MessageHelper.GetFormattedMessage(LocalizedStrings.MappingDiagram_NodeAdded, (element as MappingDiagramNode)?.Name ?? string.Empty);
            var addedMappingMessageText = LocalizedStrings.MappingDiagram_MappingAdded;
            return message.Arguments.Any(arg => arg == addedNodeMessageText || arg == addedMappingMessageText);
        }

        public static void ClearAllNewContentUserSettings(this Element elementInSystemDefinition)
        {
           var userSettingsManager = elementInSystemDefinition.GetUserSettingsManager();
           // The settings are copied into a list before any are cleared, so the manager's
           // collection is not enumerated while it changes; when the list is empty no transaction
           // is opened.
           var userSettingsToClear = userSettingsManager.GetUserSettings(NewContentUserSetting.ElementName).ToList();
           if (userSettingsToClear.Any())
           {
              using (var transaction = userSettingsManager.TransactionManager.BeginTransaction("Clearing New Content",
                 TransactionPurpose.Hidden))
              {
                 userSettingsToClear.ForEach(s => userSettingsManager.ClearUserSetting(s));
                 transaction.Commit();
              }
           }
        }

        public static bool IsNewContent(this Element element)
        {
            return GetFrom(element) != null;
        }

        private static NewContentUserSetting GetFrom(Element element)
        {
            return (NewContentUserSetting)element.GetUserSetting(NewContentUserSetting.ElementName);
        }
    }
}
