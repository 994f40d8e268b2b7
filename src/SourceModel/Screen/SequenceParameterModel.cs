using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using System;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.DataTypes;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// A sequence parameter model used by action controls that provide sequence parameter
    /// functionality. This model is meant to be owned by a model that implements <see cref="ISequenceParameterOwnerModel"/>.
    /// </summary>
    public class SequenceParameterModel : UIModel, IDataTypeReferenceOwner, ITypedValueProvider
    {
        /// <summary>
        /// The XML element name of the sequence parameter.
        /// </summary>
        public const string SequenceParameterModelName = "SequenceParameter";

        /// <summary>
        /// The name of the constant value property.
        /// </summary>
        public const string ConstantValueName = "ConstantValue";

        /// <summary>
        /// The name of the channel value property.
        /// </summary>
        public const string ChannelValueName = "ChannelValue";

        /// <summary>
        /// The name of the parameter type property.
        /// </summary>
        public const string ParameterTypeName = "ParameterType";

        /// <summary>
        /// The name of the parameter name property.
        /// </summary>
        public const string ParameterNameName = "ParameterName";

        /// <summary>
        /// The name of the parameter mode property.
        /// </summary>
        public const string ParameterModeName = "ParameterMode";

        /// <summary>
        /// The element name and namespace here must match the XmlParserFactoryMethod attribute on
        /// Create, or saved parameters will not load back through that factory.
        /// </summary>
        public override XName XmlElementName
        {
            get { return XName.Get(SequenceParameterModelName, "http://www.vendor.example/VeriStand"); }
        }

        /// <summary>
        /// Factory method used to create instances of <see cref="SequenceParameterModel"/> when loading the model from a file.
        /// </summary>
        /// <param name="info">Specification objet with information to create the model.</param>
        /// <returns>A new instance of a model with the properties from the created model.</returns>
        [XmlParserFactoryMethod("SequenceParameter", "http://www.vendor.example/VeriStand")]
        public static SequenceParameterModel Create(IElementCreateInfo info)
        {
            // Initialize applies the property values read from the file to the new instance.
            var result = new SequenceParameterModel();
            result.Initialize(info);
            return result;
        }

        #region Property Symbols

        /// <summary>
        /// The channel name for the sequence parameter.
        /// </summary>
        public static readonly PropertySymbol ChannelValueSymbol = ExposePropertySymbol<SequenceParameterModel>(ChannelValueName, string.Empty);

        /// <summary>
        /// The constant value for the sequence parameter.
        /// </summary>
        public static readonly PropertySymbol ConstantValueSymbol = ExposePropertySymbol<SequenceParameterModel>(ConstantValueName, null);

        /// <summary>
        /// The type of the sequence parameter.
        /// </summary>
        public static readonly PropertySymbol ParameterTypeSymbol = ExposePropertySymbol<SequenceParameterModel>(ParameterTypeName, NITypes.Double);

        /// <summary>
        /// The name of the sequence parameter.
        /// </summary>
        public static readonly PropertySymbol ParameterNameSymbol = ExposePropertySymbol<SequenceParameterModel>(ParameterNameName, string.Empty);

        /// <summary>
        /// The mode of the sequence parameter.
        /// </summary>
        public static readonly PropertySymbol ParameterModeSymbol = ExposePropertySymbol<SequenceParameterModel>(ParameterModeName, SequenceParameterMode.Constant);
        #endregion

        /// <summary>
        /// The channel name for the sequence parameter.
        /// </summary>
        public string ChannelValue
        {
            get
            {
                return ImmediateValueOrDefault<string>(ChannelValueSymbol);
            }

            set
            {
                SetOrReplaceImmediateValue(ChannelValueSymbol, value);
            }
        }

        /// <summary>
        /// The type of the sequence parameter.
        /// </summary>
        public NIType ParameterType
        {
            get
            {
                return ImmediateValueOrDefault<NIType>(ParameterTypeSymbol);
            }

            set
            {
                SetOrReplaceImmediateValue(ParameterTypeSymbol, value);

                // The type is stored first, then the existing constant is converted to it, so
                // ConstantValue always holds a value of the current ParameterType.
                if(DataServices.TryConvertData(ConstantValue, value, out object convertedObject))
                {
                    ConstantValue = convertedObject;
                }
                else
                {
                    // If the old value cannot be converted, it is discarded and replaced with the
                    // default for the new type. For example, a constant that has no representation
                    // in the new type is lost rather than kept.
                    ConstantValue = SequenceManager.GetDefaultValue(value);
                }
            }
        }

        /// <summary>
        /// The constant value for the sequence parameter.
        /// </summary>
        public object ConstantValue
        {
            get
            {
                return ImmediateValueOrDefault<object>(ConstantValueSymbol);
            }

            set
            {
                SetOrReplaceImmediateValue(ConstantValueSymbol, value);
            }
        }

        /// <summary>
        /// The mode of the sequence parameter.
        /// </summary>
        public SequenceParameterMode ParameterMode
        {
            get
            {
                return ImmediateValueOrDefault<SequenceParameterMode>(ParameterModeSymbol);
            }

            set
            {
                SetOrReplaceImmediateValue(ParameterModeSymbol, value);
            }
        }

        /// <summary>
        /// The name of the sequence parameter.
        /// </summary>
        public string ParameterName
        {
            get
            {
                return ImmediateValueOrDefault<string>(ParameterNameSymbol);
            }

            set
            {
                SetOrReplaceImmediateValue(ParameterNameSymbol, value);
            }
        }

        #region Unit Property Overrides

        /// <summary>
        /// Gets the type of the property with the specified property symbol.
        /// </summary>
        /// <param name="identifier">The property symbol for the property to get the type.</param>
        /// <returns>The type of the property.</returns>
        public override Type GetPropertyType(PropertySymbol identifier)
        {
            // Each case name must stay in step with the Name passed to the matching
            // ExposePropertySymbol call. A mismatch falls through to the base type lookup.
            switch (identifier.Name)
            {
                case ChannelValueName:
                    // String and string are the same type. Both entries report a plain string.
                    return typeof(String);

                case ParameterNameName:
                    return typeof(string);

                case ConstantValueName:
                    // The runtime type of the constant follows ParameterType, so it changes
                    // whenever the parameter type is set.
                    return PFTypes.NITypeToRuntimeType(ParameterType);

                case ParameterTypeName:
                    return typeof(NIType);

                case ParameterModeName:
                    return typeof(SequenceParameterMode);

                default:
                    return base.GetPropertyType(identifier);
            }
        }

        /// <summary>
        /// Gets the default value of the property with the specified property symbol.
        /// </summary>
        /// <param name="identifier">The property symbol for the property to get the default value.</param>
        /// <returns>The default value of the property.</returns>
        public override object DefaultValue(PropertySymbol identifier)
        {
            // These defaults repeat the ones given to ExposePropertySymbol and must be kept the
            // same.
            switch (identifier.Name)
            {
                case ConstantValueName:
                    // The default depends on the current ParameterType rather than being fixed. It
                    // is the same fallback the ParameterType setter uses when conversion fails.
                    return SequenceManager.GetDefaultValue(ParameterType);

                case ParameterNameName:
                    return string.Empty;

                case ChannelValueName:
                    return string.Empty;

                case ParameterTypeName:
                    return NITypes.Double;

                case ParameterModeName:
                    return SequenceParameterMode.Constant;

                default:
                    return base.DefaultValue(identifier);
            }
        }

        /// <summary>
        /// Sets the type of a property owned by this instance.
        /// </summary>
        /// <param name="dataType">Data type to set for a property owned by this instance.</param>
        /// <param name="symbol">The <see cref="PropertySymbol"/> for the property whose data type is to be set.</param>
        public void SetOwnedDataType(NIType dataType, PropertySymbol symbol)
        {
            // The symbol is ignored. This model has a single data type, and going through the
            // setter also converts ConstantValue.
            ParameterType = dataType;
        }

        /// <summary>
        /// Gets the type of a property owned by this instance.
        /// </summary>
        /// <param name="symbol">The <see cref="PropertySymbol"/> for the property whose data type is requested.</param>
        /// <returns>The data type of the sequence parameter.</returns>
        public NIType GetOwnedDataType(PropertySymbol symbol)
        {
            // The symbol is ignored. Every property reports the parameter type.
            return ParameterType;
        }

        #endregion

        #region ITypedValueProvider Members

        /// <summary>
        /// Gets the <see cref="NIType"/> of the value.
        /// </summary>
        public NIType ValueType
        {
            get
            {
                // In Channel mode the value is a channel name, so it is a string whatever
                // ParameterType holds.
                if (ParameterMode == SequenceParameterMode.Channel)
                {
                    return NITypes.String;
                }
                else
                {
                    return ParameterType;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value either from <see cref="ChannelValue"/> or <see cref="ConstantValue"/>.
        /// </summary>
        public object Value
        {
            get
            {
                // Any mode other than Channel reads the constant. Switching modes keeps both
                // stored values intact.
                if (ParameterMode == SequenceParameterMode.Channel)
                {
                    return ChannelValue;
                }
                else
                {
                    return ConstantValue;
                }
            }

            set
            {
                if (ParameterMode == SequenceParameterMode.Channel)
                {
                    // Non-null values are stored as their ToString text, and null stays null.
                    // ConstantValue is left untouched while in Channel mode.
                    ChannelValue = value?.ToString();
                }
                else
                {
                    ConstantValue = value;
                }
            }
        }
        #endregion
    }
}
