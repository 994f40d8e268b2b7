using NationalInstruments.DataInfrastructure.Descriptors;
using NationalInstruments.DataInfrastructure.Descriptors.Numeric;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Helpers to make using the numeric operations ( <see cref="IOpMinMax{T}"/>, <see cref="IOpArithmetic{T}" />,
    /// <see cref="IOpIsDefined{T}" />, and <see cref="IOpInfinity{T}" /> ) more convenient.
    /// </summary>
    /// <typeparam name="TValue">The numeric type the numeric operations implement.</typeparam>
    /// <typeparam name="TOperations">The class that implements the numeric operations.</typeparam>
    internal class NumericOperations<TValue, TOperations> : INumericOperations<TValue>
        where TOperations : struct, IDataTypeDescriptor<TValue>, IOpComparison<TValue>, IOpNumeric<TValue>
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericOperations{T,TOperations}" /> class.
        /// </summary>
        public NumericOperations()
        {
        }

        #endregion Constructors

        /// <summary>
        /// Gets the maximum value of <typeparamref name="TValue"/>.
        /// </summary>
        public TValue MaxValue
        {
            get
            {
                // Without IOpBounded on TOperations this reads default(TValue), not a real bound,
                // so callers cannot tell "no bound" from a genuine default.
                return (_opsBounded != null) ? _opsBounded.MaxValue : default(TValue);
            }
        }

        /// <summary>
        /// Gets the minimum value of <typeparamref name="TValue"/>.
        /// </summary>
        public TValue MinValue
        {
            get
            {
                // Same fallback as MaxValue: default(TValue) when TOperations does not implement
                // IOpBounded.
                return (_opsBounded != null) ? _opsBounded.MinValue : default(TValue);
            }
        }

        /// <summary>
        /// Determines if a value is a positive or negative infinity.
        /// </summary>
        /// <param name="value">The value to check.</param>
        public bool IsInfinite(TValue value)
        {
            TOperations ops = _ops; // Ensure only a local copy is used.
            return ops.IsInfinite(value);
        }

        /// <summary>
        /// Determines if a value is defined.
        /// For floating point NaN and +-Infinity are not defined.
        /// </summary>
        /// <param name="value">The value to check.</param>
        public bool IsDefined(TValue value)
        {
            TOperations ops = _ops; // Ensure only a local copy is used.
            return ops.IsDefined(value);
        }

        /// <summary>
        /// Compares two values.
        /// </summary>
        /// <param name="left">The left value of the comparison.</param>
        /// <param name="right">The right value of the comparison.</param>
        /// <returns>
        /// A negative integer, zero, or a positive integer if <paramref name="left"/>  
        /// is less than, equal to, or greater than <paramref name="right"/>, respectively.
        /// </returns>
        public int Compare(TValue left, TValue right)
        {
            TOperations ops = _ops; // Ensure only a local copy is used.
            return ops.Compare(left, right);
        }

        /// <summary>
        /// Gets the value representing infinity.
        /// Will return MaxValue if the value doesn't support infinity.
        /// </summary>
        public TValue Infinity
        {
            get
            {
                // Falls back to MaxValue, which is itself default(TValue) when the type is also
                // unbounded.
                return (_opsInfinity != null) ? _opsInfinity.Infinity : MaxValue;
            }
        }

        /// <summary>
        /// Gets the value representing negative infinity.
        /// Will return MinValue if the value doesn't support infinity.
        /// </summary>
        public TValue NegativeInfinity
        {
            get
            {
                // Needs both infinity and negation; a type with IOpInfinity but no IOpSigned gets
                // MinValue here, not a negated infinity.
                return (_opsInfinity != null && _opsSigned != null) ? _opsSigned.Negate(_opsInfinity.Infinity) : MinValue;
            }
        }

        /// <summary>
        /// Gets the zero value of <typeparamref name="TValue"/>.
        /// </summary>
        public TValue Zero
        {
            get
            {
                TOperations ops = _ops; // Ensure only a local copy is used.
                return ops.Zero;
            }
        }
        
        #region Data

        // op instance for the type
        static readonly TOperations _ops = new TOperations();

        // optional operations for the type. May be null
        static readonly IOpInfinity<TValue> _opsInfinity = _ops as IOpInfinity<TValue>;
        /// <summary>
        /// Each closed generic type has its own statics, so these casts run once per
        /// TValue/TOperations pair. Casting the struct to an interface boxes it, so these fields
        /// hold a boxed copy separate from _ops. They are null when the interface is not
        /// implemented.
        /// </summary>
        static readonly IOpSigned<TValue> _opsSigned = _ops as IOpSigned<TValue>;
        static readonly IOpBounded<TValue> _opsBounded = _ops as IOpBounded<TValue>;
        #endregion
    }
}
