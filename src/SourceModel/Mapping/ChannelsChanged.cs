using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Represents a user setting that notes that the channels have changed
    /// </summary>
    public class ChannelsChangedUserSetting : UserSetting
    {
        /// <summary>
        /// Name of the element stored in the source model
        /// </summary>
        public const string ElementName = "ChannelsChangedUserSetting";

        /// <summary>
        /// Construct a new ChannelsChangedUserSetting
        /// </summary>
        public ChannelsChangedUserSetting(Element element)
            : base(element)
        {
        }

        /// <summary>
        /// Message to user to indicate that the channels have changed and the widget should be removed
        /// </summary>
        public string Message => string.Format(CultureInfo.InvariantCulture, LocalizedStrings.MappingDiagram_ChannelsChanged, AddedChannels, RemovedChannels);
        
        internal void ReportMessageForElement(Element reportingElement)
        {
            var channelChangedMessage = MappingDiagramMessageService.CreateMessage(reportingElement, null, MessageSeverity.Debug, Message, ElementName);
            reportingElement.ReportMessage(channelChangedMessage);
        }

        protected ChannelsChangedUserSetting() { }

        /// <summary>
        /// Gets the XName to use for serialization for this element.
        /// </summary>
        public override XName XmlElementName => XName.Get(ElementName, VeriStandDependencyProperties.VeriStandNamespace);

        /// <summary>
        /// Notes that the added number of channels
        /// </summary>
        public int AddedChannels
        {
            get => _addedChannels;
            set
            {
                if (_addedChannels != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(AddedChannels), _addedChannels, value, (v, _) => _addedChannels = v, TransactionHints.Semantic);
                    _addedChannels = value;
                }
            }
        }
        private int _addedChannels;

        public static readonly PropertySymbol AddedChannelsPropertySymbol = ExposeStaticProperty<ChannelsChangedUserSetting>(nameof(AddedChannels),
            obj => obj.AddedChannels,
            (obj, value) => obj.AddedChannels = (Int32)value,
            PropertySerializers.IntegerSerializer,
            defaultValueOverride: 0);

        /// <summary>
        /// Notes that the removed number of channels
        /// </summary>
        public int RemovedChannels
        {
            get => _removedChannels;
            set
            {
                if (_removedChannels != value)
                {
                    TransactionRecruiter.EnlistPropertyItem(this, nameof(RemovedChannels), _removedChannels, value, (v, _) => _removedChannels = v, TransactionHints.Semantic);
                    _removedChannels = value;
                }
            }
        }
        private int _removedChannels;

        public static readonly PropertySymbol RemovedChannelsPropertySymbol = ExposeStaticProperty<ChannelsChangedUserSetting>(nameof(RemovedChannels),
            obj => obj.RemovedChannels,
            (obj, value) => obj.RemovedChannels = (Int32)value,
            PropertySerializers.IntegerSerializer,
            defaultValueOverride: 0);


        /// <summary>
        /// Creates a new instance of the ChannelsChangedUserSetting
        /// </summary>
        /// <param name="elementCreateInfo">Information about the element creation</param>
        /// <returns>A new instance of the ChannelsChangedUserSetting</returns>
        [XmlParserFactoryMethod(ElementName, VeriStandDependencyProperties.VeriStandNamespace)]
        public static ChannelsChangedUserSetting Create(IElementCreateInfo elementCreateInfo)
        {
            var element = new ChannelsChangedUserSetting();
            element.Initialize(elementCreateInfo);
            return element;
        }
    }

    /// <summary>
    /// Extensions on Elements for using the ChannelsChangedUserSetting
    /// </summary>
    public static class ChannelsChangedExtensions
    {

        /// <summary>
        /// Adds a <see cref="ChannelsChangedUserSetting"/> to the element a notes the number of added and removed channels.
        /// </summary>
        /// <param name="element">element this should be attached to</param>
        /// <param name="removedCount">Notes how many channels were removed</param>
        /// <param name="addedCount">Notes how many channels were added</param>
        /// <returns>The new <see cref="ChannelsChangedUserSetting"/></returns>
        public static ChannelsChangedUserSetting MarkAsChannelsChanged(this Element element, int removedCount, int addedCount)
        {
            var setting = GetFrom(element);
            if (setting == null)
            {
                setting = new ChannelsChangedUserSetting(element);
                element.SetUserSetting(setting);
            }
            using (IActiveTransaction transaction = setting.TransactionManager.BeginTransactionIfNecessary("Setting user setting", TransactionPurpose.UserInitiated))
            {
                setting.AddedChannels = addedCount;
                setting.RemovedChannels = removedCount;
                transaction?.Commit();
            }

            return setting;
        }

        /// <summary>
        /// Clears the ChannelsChangedUserSetting
        /// </summary>
        /// <param name="element">element to clear</param>
        /// <returns>if the user setting was attached and could be removed</returns>
        public static bool ClearChannelsChangedUserSetting(this Element element)
        {
            if (element.ClearUserSetting(ChannelsChangedUserSetting.ElementName))
            {
                var messageToClear = element.GetMessages().FirstOrDefault(m => m.Category == ChannelsChangedUserSetting.ElementName);
                if (messageToClear != null)
                {
                    element.OwningMessageScope.AllMessages.Remove(element, messageToClear);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears all channels changed user settings from the elements in the system definition
        /// </summary>
        public static void ClearAllChannelsChangedUserSettings(this Element elementInSystemDefinition)
        {
            var manager = elementInSystemDefinition.GetUserSettingsManager();
            var matchingUserSettings = manager.GetUserSettings(ChannelsChangedUserSetting.ElementName).ToList();
            if (matchingUserSettings.Any())
            {
                using (var transaction = manager.TransactionManager.BeginTransaction("Clear Channels Changed Flag", TransactionPurpose.UserInitiated))
                {
                    matchingUserSettings.ForEach(s => manager.ClearUserSetting(s));
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Checks to see if the element has the <see cref="ChannelsChangedUserSetting"/>
        /// </summary>
        /// <param name="element">Element to check</param>
        /// <param name="setting">The setting on the element</param>
        /// <returns>if the element has the setting attached</returns>
        public static bool HasChangedChannels(this Element element, out ChannelsChangedUserSetting setting)
        {
            setting = GetFrom(element);
            return setting != null;
        }

        private static ChannelsChangedUserSetting GetFrom(Element element)
        {
            return (ChannelsChangedUserSetting)element.GetUserSetting(ChannelsChangedUserSetting.ElementName);
        }
    }
}
