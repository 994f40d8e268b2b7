/*
 * Persists one selected model signal as a project user setting, made of a signal path, target
 * name, model name and signal index. Each value is exposed through a static property symbol that
 * pairs a getter, a setter, a serializer and a default, so the settings framework can read and
 * write it as XML. The parser creates instances through the factory method, which is registered
 * under the same element name and namespace that XmlElementName reports, so a saved element maps
 * back to this type. Every setter changes its field and enlists a property change only when the
 * value actually differs.
 */
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// An IUserSettings implementation specific for the Model Signal Viewer tool.
    /// </summary>
    public class ModelSignalUserSetting : UserSetting
    {
        /// <summary>
        /// XmlElementName element name.
        /// </summary>
        private const string ElementName = "ModelSignalUserSetting";

        /// <summary>
        /// Factory create method for the ModelSignalUserSetting
        /// </summary>
        /// <param name="info">Element create info</param>
        /// <returns>Returns an element of the ModelSignalUserSetting type.</returns>
        [XmlParserFactoryMethod(ElementName, "http://www.ni.com/VeriStand")]
        public static Element CreateModelSignalUserSetting(IElementCreateInfo info)
        {
            // Construction and Initialize are kept apart so the parser can supply the create info
            // after the parameterless constructor has run.
            var element = new ModelSignalUserSetting();
            element.Initialize(info);
            return element;
        }

        /// <inheritdoc/>
        public override XName XmlElementName
        {
            get
            {
                // This must match the element name and namespace in the factory attribute above,
                // or a saved setting would not be parsed back into this type.
                return XName.Get(ElementName, "http://www.ni.com/VeriStand");
            }
        }
        /// <summary>
        /// Each field starts at the same default that its property symbol declares: an empty string
        /// for the text values.
        /// </summary>
        private string _signalPath = string.Empty;
        private string _targetName = string.Empty;
        private string _modelName = string.Empty;
        /// <summary>
        /// This starts at -1, the same default that SignalIndexPropertySymbol declares, so a new
        /// setting and an unset serialized value agree.
        /// </summary>
        private int _signalIndex = -1;

        /// <summary>
        /// PropertySymbol for <see cref="ModelSignalUserSetting.SignalPath"/>.
        /// </summary>
        public static readonly PropertySymbol SignalPathPropertySymbol = Element.ExposeStaticProperty<ModelSignalUserSetting>(
            "SignalPath", 
            obj => obj.SignalPath,
            (obj, value) => obj.SignalPath = (string)value,
            PropertySerializers.StringSerializer,
            string.Empty);

        /// <summary>
        /// Gets or sets the SignalPath property.
        /// </summary>
        public string SignalPath
        {
            get
            {
                return _signalPath;
            }
            set
            {
                // Assigning the current value is a no-op, so loading or reapplying an unchanged
                // path enlists no transaction work.
                if (_signalPath != value)
                {
                    _signalPath = value;
                    // The change is enlisted only after the field is updated, so anything reacting
                    // to it reads the new path.
                    TransactionRecruiter.EnlistPropertyChanged(this, nameof(SignalPath));
                }
            }
        }

        /// <summary>
        /// PropertySymbol for <see cref="ModelSignalUserSetting.TargetName"/>.
        /// </summary>
        public static readonly PropertySymbol TargetNamePropertySymbol = Element.ExposeStaticProperty<ModelSignalUserSetting>(
            "TargetName",
            obj => obj.TargetName,
            (obj, value) => obj.TargetName = (string)value,
            PropertySerializers.StringSerializer,
            string.Empty);

        /// <summary>
        /// Gets or sets the TargetName property.
        /// </summary>
        public string TargetName
        {
            get
            {
                return _targetName;
            }
            set
            {
                // As with SignalPath, an equal name returns early without enlisting a change.
                if (_targetName != value)
                {
                    _targetName = value;
                    TransactionRecruiter.EnlistPropertyChanged(this, nameof(TargetName));
                }
            }
        }

        /// <summary>
        /// PropertySymbol for <see cref="ModelSignalUserSetting.ModelName"/>.
        /// </summary>
        public static readonly PropertySymbol ModelNamePropertySymbol = Element.ExposeStaticProperty<ModelSignalUserSetting>(
            "ModelName",
            obj => obj.ModelName,
            (obj, value) => obj.ModelName = (string)value,
            PropertySerializers.StringSerializer,
            string.Empty);

        /// <summary>
        /// Gets or sets the ModelName property.
        /// </summary>
        public string ModelName
        {
            get
            {
                return _modelName;
            }
            set
            {
                // As with the other setters, the field changes and a change is enlisted only for a
                // different model name.
                if (_modelName != value)
                {
                    _modelName = value;
                    TransactionRecruiter.EnlistPropertyChanged(this, nameof(ModelName));
                }
            }
        }

        /// <summary>
        /// PropertySymbol for <see cref="ModelSignalUserSetting.SignalIndex"/>.
        /// </summary>
        public static readonly PropertySymbol SignalIndexPropertySymbol = Element.ExposeStaticProperty<ModelSignalUserSetting>(
            "SignalIndex",
            obj => obj.SignalIndex,
            (obj, value) => obj.SignalIndex = (int)value,
            PropertySerializers.IntegerSerializer,
            -1);

        /// <summary>
        /// Gets or sets the SignalIndex property.
        /// </summary>
        public int SignalIndex
        {
            get
            {
                return _signalIndex;
            }
            set
            {
                // The integer comparison means that setting -1 again, or any repeated index,
                // enlists nothing.
                if (_signalIndex != value)
                {
                    _signalIndex = value;
                    TransactionRecruiter.EnlistPropertyChanged(this, nameof(SignalIndex));
                }
            }
        }
    }
}
