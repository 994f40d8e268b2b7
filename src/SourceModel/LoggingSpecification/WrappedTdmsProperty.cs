/*
 * Stores one TDMS property from the logging specification UI as a persisted source-model element,
 * with every value held in a dynamic property keyed by the exposed symbols. Values written through
 * Value or DefaultPropertyValue are converted to the current DataType by ConvertPropertyValue, so
 * DataType has to be set before them, and the constructors follow that order. Reading Value falls
 * back to the stored default when no value has been stored. ContainedProperty turns the resolved
 * name, type and value into a TdmsProperty.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ClientAPI.Logging;

#pragma warning disable 1591
namespace NationalInstruments.VeriStand.SourceModel.LoggingSpecification
{
    /// <summary>
    /// This file defines the WrappedTdmsProperty as a static on disk schema. This is used to store property mappings in the Logging Specification UI
    /// used by Logging Setup Page.
    /// </summary>
    public class WrappedTdmsProperty : UIModel
    {
        private const string ElementName = "WrappedTdmsProperty";
        public const string DescriptionName = "Description";
        public const string PropertyNameName = "PropertyName";
        public const string ValueName = "Value";
        public const string DefaultPropertyValueName = "DefaultPropertyValue";
        public const string DataTypeName = "DataType";
        public const string PromptOnRunName = "PromptOnRun";

        public static readonly PropertySymbol DescriptionSymbol = ExposePropertySymbol<WrappedTdmsProperty>(DescriptionName, string.Empty);

        public static readonly PropertySymbol PropertyNameSymbol = ExposePropertySymbol<WrappedTdmsProperty>(PropertyNameName, string.Empty);

        /// <summary>
        /// The null default keeps the Value getter's fallback to DefaultPropertyValue working until
        /// a value is actually stored.
        /// </summary>
        public static readonly PropertySymbol ValueSymbol = ExposePropertySymbol<WrappedTdmsProperty>(ValueName, null);

        public static readonly PropertySymbol DefaultPropertyValueSymbol = ExposePropertySymbol<WrappedTdmsProperty>(DefaultPropertyValueName, null);

        /// <summary>
        /// With String as the default type, ConvertPropertyValue passes values through unchanged
        /// until another DataType is assigned.
        /// </summary>
        public static readonly PropertySymbol DataTypeSymbol = ExposePropertySymbol<WrappedTdmsProperty>(DataTypeName, TdmsPropertyDataType.String);

        /// <summary>
        /// The TdmsProperty constructor never assigns PromptOnRun, so properties built that way
        /// keep this true default.
        /// </summary>
        public static readonly PropertySymbol PromptOnRunSymbol = ExposePropertySymbol<WrappedTdmsProperty>(PromptOnRunName, true);

        public WrappedTdmsProperty()
        {
        }

        public WrappedTdmsProperty(string name, TdmsPropertyDataType dataType, object value, object defaultValue, string description, bool promptOnRun)
        {
            Name = name;
            // DataType is assigned before Value and DefaultPropertyValue because their setters
            // convert using DataType; on a fresh instance it is still String, which would store
            // the value unconverted.
            DataType = dataType;
            // A null value is not converted, because Convert turns null into the type's zero value
            // (0 for Int32, false for Boolean). Skipping it leaves ValueSymbol null, so reads fall
            // back to defaultValue.
            if (value != null)
            {
                Value = value;
            }
            // The default is converted too, so a null defaultValue becomes the zero value of a
            // non-String DataType.
            DefaultPropertyValue = defaultValue;
            Description = description;
            PromptOnRun = promptOnRun;
        }

        public WrappedTdmsProperty(TdmsProperty property)
        {
            Name = property.Name;
            DataType = property.DataType;
            Value = property.Value;
            // Both value and default come from property.Value, so the default matches the initial
            // value, while Description stays empty and PromptOnRun stays true.
            DefaultPropertyValue = property.Value;
        }

        [XmlParserFactoryMethod(ElementName, VeriStandNamespace.Name)]
        public static Element CreateLoggingConfigurationModel(IElementCreateInfo info)
        {
            // The factory builds a parameterless instance and configures it through Initialize
            // with the parser's create info before handing it back.
            var model = new WrappedTdmsProperty();

            model.Initialize(info);

            return model;
        }

        public override XName XmlElementName => XName.Get(ElementName, VeriStandNamespace.Name);

        /// <summary>
        /// Name of the property to be set in the TDMS file.
        /// Does not allow for null.
        /// </summary>
        public string Name
        {
            get { return ImmediateValueOrDefault<string>(PropertyNameSymbol); }
            set { SetOrReplaceImmediateValue(PropertyNameSymbol, value); }
        }

        /// <summary>
        /// User description of what the property is used for.
        /// Does not allow for null.
        /// </summary>
        public string Description
        {
            get { return ImmediateValueOrDefault<string>(DescriptionSymbol); }
            set { SetOrReplaceImmediateValue(DescriptionSymbol, value); }
        }

        /// <summary>
        /// The value of the property to be set in the TDMS file.
        /// </summary>
        public object Value
        {
            get
            {
                var temp = ImmediateValueOrDefault<object>(ValueSymbol);
                // Example: with DefaultPropertyValue 5 and no stored value, reading Value returns
                // 5.
                if (temp == null)
                {
                    return ImmediateValueOrDefault<object>(DefaultPropertyValueSymbol);
                }
                return temp;
            }
            // Example: with DataType Int32, assigning "42" stores the int 42, while "4x" makes
            // Convert throw a FormatException and nothing is stored.
            set { SetOrReplaceImmediateValue(ValueSymbol, ConvertPropertyValue(DataType, value)); }
        }

        /// <summary>
        /// The default value of the property.
        /// </summary>
        public object DefaultPropertyValue
        {
            get { return ImmediateValueOrDefault<object>(DefaultPropertyValueSymbol); }
            set { SetOrReplaceImmediateValue(DefaultPropertyValueSymbol, ConvertPropertyValue(DataType, value)); }
        }

        /// <summary>
        /// Type of the property to be set.
        /// </summary>
        public TdmsPropertyDataType DataType
        {
            get { return ImmediateValueOrDefault<TdmsPropertyDataType>(DataTypeSymbol); }
            set { SetOrReplaceImmediateValue(DataTypeSymbol, value); }
        }

        /// <summary>
        /// A new TdmsProperty is built on each access from the resolved Value, so it reflects the
        /// default when no value is stored.
        /// </summary>
        public TdmsProperty ContainedProperty => new TdmsProperty(this.Name, this.DataType, this.Value);

        /// <summary>
        /// If set to true, the user is prompted with a window where they can update the TDMS property value before
        /// starting log acquisition. If set to false, the configured default value for the property is applied.
        /// </summary>
        public bool PromptOnRun
        {
            get { return ImmediateValueOrDefault<bool>(PromptOnRunSymbol); }
            set { SetOrReplaceImmediateValue(PromptOnRunSymbol, value); }
        }

        public override Type GetPropertyType(PropertySymbol identifier)
        {
            // Unlisted names return null.
            switch (identifier.Name)
            {
                case DescriptionName:
                    return typeof(string);
                case ValueName:
                    return typeof(object);
                case DataTypeName:
                    return typeof(TdmsPropertyDataType);
                case PropertyNameName:
                    return typeof(string);
                case PromptOnRunName:
                    return typeof(bool);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts with the invariant culture, so "1.5" parses as 1.5 whatever the machine locale
        /// is. Values outside the target range, such as 300 for UInt8, raise OverflowException, and
        /// an unlisted enum value throws FormatException.
        /// </summary>
        public static object ConvertPropertyValue(TdmsPropertyDataType dataType, object value)
        {
            switch (dataType)
            {
                case TdmsPropertyDataType.Boolean:
                    // A string must read "True" or "False" (case-insensitive); a string such as
                    // "1" throws FormatException.
                    return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.Time:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.Double:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.Single:
                    return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.Int16:
                    return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.Int32:
                    return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.Int64:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.Int8:
                    // Int8 maps to sbyte, so only -128 to 127 convert.
                    return Convert.ToSByte(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.String:
                    // String values are returned as given, not turned into text, so a number
                    // stored under String stays a number.
                    return value;
                case TdmsPropertyDataType.UInt16:
                    return Convert.ToUInt16(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.UInt32:
                    return Convert.ToUInt32(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.UInt64:
                    return Convert.ToUInt64(value, CultureInfo.InvariantCulture);
                case TdmsPropertyDataType.UInt8:
                    // UInt8 maps to byte, covering 0 to 255.
                    return Convert.ToByte(value, CultureInfo.InvariantCulture);
                default:
                    throw new FormatException();
            }
        }
    }
}
