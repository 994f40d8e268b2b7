/*
 * Stores the channel data viewer's filter choice as a user setting in the VeriStand XML namespace.
 * On load, the parser factory creates it. The exposed property symbol reads and writes the value
 * through an enum serializer, with Channels as the default.
 */
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.Tools
{
	/// <summary>
	/// Channel filter type in VeriStand domain.
	/// </summary>
	public class SerializableChannelFilterType : UserSetting
	{
		const string ElementName = "SerializableChannelFilterType";
		ChannelFilterType _channelFilterType;

		/// <summary>
		/// The parser calls this factory for elements matching the same ElementName that
		/// XmlElementName writes out.
		/// </summary>
		[XmlParserFactoryMethod(ElementName, Namespaces.VeriStand)]
		public static Element CreateSerializableChannelFilterType(IElementCreateInfo info)
		{
			var instance = new SerializableChannelFilterType();
			instance.Initialize(info);
			return instance;
		}

		public override XName XmlElementName => XName.Get(ElementName, Namespaces.VeriStand);

		/// <summary>
		/// Exposes channel filter type property symbol for serialization.
		/// </summary>
		public static readonly PropertySymbol ChannelFilterTypePropertySymbol = ExposeStaticProperty<SerializableChannelFilterType>("ChannelFilterType", obj => obj.ChannelFilterType, (obj, value) => obj.ChannelFilterType = (ChannelFilterType)value, PropertySerializers.CreateEnumSerializer<ChannelFilterType>(), ChannelFilterType.Channels);

		/// <summary>
		/// Gets value of channel filter type from the object.
		/// </summary>
		public ChannelFilterType ChannelFilterType
		{
			get
			{
				return _channelFilterType;
			}
			set
			{
				// Setting an equal value changes nothing and enlists no change in the current
				// transaction.
				if (_channelFilterType != value)
				{
					_channelFilterType = value;
					TransactionRecruiter.EnlistPropertyChanged(this, nameof(ChannelFilterType));
				}
			}
		}

	}
}
