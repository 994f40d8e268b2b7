using System.Linq;
using NationalInstruments.VeriStand.Data;
using NationalInstruments.DataTypes;
using NationalInstruments.Hmi.Core.Services;
using System;

namespace NationalInstruments.VeriStand.SourceModel
{
    public static class SequenceManager
    {
        /// <summary>
        /// Unboxing casts need Value's runtime type to match ValueType exactly. For example, a
        /// boxed int tagged UInt32 throws InvalidCastException.
        /// </summary>
        public static DataResource GetSequenceValueFromTypedValue(this ITypedValueProvider provider)
        {
            if (provider.ValueType.Equals(NITypes.Double))
            {
                return new DoubleValue((double) provider.Value);
            }
            if (provider.ValueType.Equals(NITypes.UInt32))
            {
                return new U32Value((uint) provider.Value);
            }
            if (provider.ValueType.Equals(NITypes.Int32))
            {
                return new I32Value((int) provider.Value);
            }
            if (provider.ValueType.Equals(NITypes.UInt64))
            {
                return new U64Value((ulong)provider.Value);
            }
            if (provider.ValueType.Equals(NITypes.Int64))
            {
                return new I64Value((long)provider.Value);
            }
            if (provider.ValueType.Equals(NITypes.Boolean))
            {
                return new BooleanValue((bool)provider.Value);
            }
            // Strings become a channel resource rather than a plain string value.
            if (provider.ValueType.Equals(NITypes.String))
            {
                return new SystemDefinitionChannelResource((string)provider.Value);
            }

            // Types without a branch here, such as Single or Int16, give null. Callers must check
            // for it.
            return null;
        }
        /// <summary>
        /// This method takes the resolved generic data value and extracts the
        /// underlying value from it and returns it as an object 
        /// </summary>
        /// <param name="dataValue">must be a resolved value or exception is thrown</param>
        /// <returns>the underlying value in its raw form</returns>
        public static object GetValueFromDataValue(this DataValue dataValue)
        {
            // The cast in each case assumes the DataValue's runtime class matches its Type.
            switch (dataValue.Type)
            {
                case DataType.Boolean:
                    return ((BooleanValue) dataValue).Value;
                case DataType.Float64:
                    return ((DoubleValue) dataValue).Value;
                case DataType.I32:
                    return ((I32Value) dataValue).Value;
                case DataType.I64:
                    return ((I64Value) dataValue).Value;
                case DataType.U32:
                    return ((U32Value) dataValue).Value;
                case DataType.U64:
                    return ((U64Value) dataValue).Value;
            }

            // Unlisted types give a boxed double 0 instead of throwing, so a caller cannot tell
            // that result from a real 0.0.
            return 0d;
        }

        /// <summary>
        /// This method converts a parameter data type to the relative NIType
        /// </summary>
        /// <param name="dataType">Parameter data type to convert</param>
        /// <returns> NIType that matches data type, Defaults to double</returns>
        public static NIType GetNITypeFromParameterType(this DataType dataType)
        {
            // This mirrors the types handled in GetValueFromDataValue. Any unlisted type maps to
            // Double.
            switch (dataType)
            {
                case DataType.Boolean:
                    return NITypes.Boolean;
                case DataType.U32:
                    return NITypes.UInt32;
                case DataType.U64:
                    return NITypes.UInt64;
                case DataType.Float64:
                    return NITypes.Double;
                case DataType.I32:
                    return NITypes.Int32;
                case DataType.I64:
                    return NITypes.Int64;
            }
            return NITypes.Double;
        }

        /// <summary>
        /// This method returns the default value for the
        /// os-specific value type. This, however, will not
        /// return a zero but the unset value that is displayed
        /// in valueview.
        /// </summary>
        /// <param name="valueType">The NIType we are generating a default value for</param>
        /// <returns>The default value as an object</returns>
        public static object GetDefaultValue(NIType valueType)
        {
            // Each branch returns a value boxed as the exact CLR type. For example, UInt32 gives
            // 0U, because unboxing a boxed int 0 as uint would throw.
            if (valueType.IsBoolean())
            {
                return false;
            }
            else if (valueType.IsInt8())
            {
                return (sbyte) 0;
            }
            else if (valueType.IsInt16())
            {
                return (short) 0;
            }
            else if (valueType.IsInt32())
            {
                return 0;
            }
            else if (valueType.IsInt64())
            {
                return 0L;
            }
            else if (valueType.IsUInt8())
            {
                return (byte) 0;
            }
            else if (valueType.IsUInt16())
            {
                return (ushort) 0;
            }
            else if (valueType.IsUInt32())
            {
                return 0U;
            }
            else if (valueType.IsUInt64())
            {
                return 0UL;
            }
            else if (valueType.IsDouble())
            {
                return (double) 0;
            }
            else if (valueType.IsSingle())
            {
                return 0f;
            }
            else if (valueType.IsString())
            {
                // Strings default to empty rather than null.
                return string.Empty;
            }
            else
            {
                // Unrecognised types fall back to a double 0, the same as the Double branch.
                return (double) 0;
            }
        }
    }
}
