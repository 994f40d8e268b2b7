// Stand-in for NI's editor framework (namespaces NationalInstruments.DataInfrastructure.Descriptors[.Numeric]: operations on
// numeric value types): written from the plug-in's callers; not NI code.
namespace NationalInstruments.DataInfrastructure.Descriptors
{
    /// Describes a data type whose values are of type T.
    public partial interface IDataTypeDescriptor<T>
    {
    }
}

namespace NationalInstruments.DataInfrastructure.Descriptors.Numeric
{
    public partial interface IOpComparison<T>
    {
        int Compare(T left, T right);
    }

    public partial interface IOpNumeric<T>
    {
    }

    public partial interface IOpBounded<T>
    {
        T MinValue { get; }
        T MaxValue { get; }
    }

    public partial interface IOpSigned<T>
    {
        T Negate(T value);
    }

    public partial interface IOpInfinity<T>
    {
        T Infinity { get; }
    }
}
