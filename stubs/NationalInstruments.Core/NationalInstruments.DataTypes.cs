// Stand-in for NI's editor framework (namespace NationalInstruments.DataTypes: the NI type system): written from the plug-in's
// callers; not NI code. A type is a scalar kind, an array of an element type (rank, optional fixed sizes), or a named cluster.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.DynamicProperties;

namespace NationalInstruments.DataTypes
{
    public enum NITypeKind
    {
        Unknown,
        Void,
        Boolean,
        Int8,
        Int16,
        Int32,
        Int64,
        UInt8,
        UInt16,
        UInt32,
        UInt64,
        Single,
        Double,
        String,
        Timestamp,
        AnalogWaveform,
        Array,
        Cluster
    }

    public sealed partial class NIType : IEquatable<NIType>
    {
        private readonly int[] _sizes;
        private readonly List<KeyValuePair<string, NIType>> _fields;

        internal NIType(NITypeKind kind, string name = null, NIType elementType = null, int rank = 0, int[] sizes = null, IEnumerable<KeyValuePair<string, NIType>> fields = null)
        {
            Kind = kind;
            Name = name ?? kind.ToString();
            ElementType = elementType;
            Rank = rank;
            _sizes = sizes;
            _fields = fields?.ToList() ?? new List<KeyValuePair<string, NIType>>();
        }

        public NITypeKind Kind { get; }
        public string Name { get; }
        public NIType ElementType { get; }
        public int Rank { get; }

        public bool IsVoid() => Kind == NITypeKind.Void;
        public bool IsBoolean() => Kind == NITypeKind.Boolean;
        public bool IsInt8() => Kind == NITypeKind.Int8;
        public bool IsInt16() => Kind == NITypeKind.Int16;
        public bool IsInt32() => Kind == NITypeKind.Int32;
        public bool IsInt64() => Kind == NITypeKind.Int64;
        public bool IsUInt8() => Kind == NITypeKind.UInt8;
        public bool IsUInt16() => Kind == NITypeKind.UInt16;
        public bool IsUInt32() => Kind == NITypeKind.UInt32;
        public bool IsUInt64() => Kind == NITypeKind.UInt64;
        public bool IsSingle() => Kind == NITypeKind.Single;
        public bool IsDouble() => Kind == NITypeKind.Double;
        public bool IsString() => Kind == NITypeKind.String;
        public bool IsArray() => Kind == NITypeKind.Array;
        public bool IsCluster() => Kind == NITypeKind.Cluster;
        public bool IsFixedSizeArray() => IsArray() && _sizes != null;
        public int GetRank() => Rank;
        public IEnumerable<int> GetRankSizes() => _sizes ?? Enumerable.Repeat(-1, Rank);

        public bool IsNumeric() => Kind >= NITypeKind.Int8 && Kind <= NITypeKind.Double;

        public NIType MakeArray(int rank) => new NIType(NITypeKind.Array, null, this, rank);

        public NIType MakeFixedSizeArray(int[] sizes) =>
            new NIType(NITypeKind.Array, null, this, sizes.Length, (int[])sizes.Clone());

        public bool Equals(NIType other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Kind == other.Kind && Rank == other.Rank && Equals(ElementType, other.ElementType)
                && GetRankSizes().SequenceEqual(other.GetRankSizes())
                && (Kind != NITypeKind.Cluster || (Name == other.Name && _fields.Select(f => f.Key).SequenceEqual(other._fields.Select(f => f.Key))
                    && _fields.Select(f => f.Value).SequenceEqual(other._fields.Select(f => f.Value))));
        }

        public override bool Equals(object obj) => Equals(obj as NIType);
        public override int GetHashCode() => HashCode.Combine(Kind, Rank, ElementType);
        public static bool operator ==(NIType a, NIType b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(NIType a, NIType b) => !(a == b);

        /// Reads a type back from its text (ToString): scalars by kind and arrays of them; other types are Unknown.
        internal static NIType Parse(string text)
        {
            text = text?.Trim() ?? string.Empty;
            if (text.EndsWith("]", StringComparison.Ordinal))
            {
                var open = text.LastIndexOf('[');
                var element = Parse(text.Substring(0, open));
                var sizes = text.Substring(open + 1, text.Length - open - 2).Split(',');
                return sizes.All(s => s.Length == 0)
                    ? element.MakeArray(sizes.Length)
                    : element.MakeFixedSizeArray(sizes.Select(s => int.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
            }
            return Enum.TryParse(text, out NITypeKind kind) && kind.ToString() == text ? new NIType(kind) : NITypes.Unknown;
        }

        public override string ToString() =>
            IsArray() ? ElementType + "[" + string.Join(",", GetRankSizes().Select(s => s < 0 ? "" : s.ToString(System.Globalization.CultureInfo.InvariantCulture))) + "]"
            : IsCluster() ? Name + "{" + string.Join(",", _fields.Select(f => f.Value + " " + f.Key)) + "}"
            : Name;
    }

    /// Builds types (clusters).
    public sealed partial class NITypeFactory
    {
        internal NITypeFactory() { }
    }

    public sealed partial class NIClusterBuilder
    {
        private readonly List<KeyValuePair<string, NIType>> _fields = new List<KeyValuePair<string, NIType>>();

        public string Name { get; set; }

        public void DefineField(NIType type, string name) => _fields.Add(new KeyValuePair<string, NIType>(name, type));

        public NIType CreateType() => new NIType(NITypeKind.Cluster, Name ?? "Cluster", fields: _fields);
    }

    public static partial class NITypeExtensions
    {
        public static NIClusterBuilder DefineCluster(this NITypeFactory factory) => new NIClusterBuilder();
    }

    public static partial class NITypes
    {
        public static NIType Unknown { get; } = new NIType(NITypeKind.Unknown);
        public static NIType Void { get; } = new NIType(NITypeKind.Void);
        public static NIType Boolean { get; } = new NIType(NITypeKind.Boolean);
        public static NIType Int8 { get; } = new NIType(NITypeKind.Int8);
        public static NIType Int16 { get; } = new NIType(NITypeKind.Int16);
        public static NIType Int32 { get; } = new NIType(NITypeKind.Int32);
        public static NIType Int64 { get; } = new NIType(NITypeKind.Int64);
        public static NIType UInt8 { get; } = new NIType(NITypeKind.UInt8);
        public static NIType UInt16 { get; } = new NIType(NITypeKind.UInt16);
        public static NIType UInt32 { get; } = new NIType(NITypeKind.UInt32);
        public static NIType UInt64 { get; } = new NIType(NITypeKind.UInt64);
        public static NIType Single { get; } = new NIType(NITypeKind.Single);
        public static NIType Double { get; } = new NIType(NITypeKind.Double);
        public static NIType String { get; } = new NIType(NITypeKind.String);
        public static NIType Timestamp { get; } = new NIType(NITypeKind.Timestamp);
        public static NIType DoubleArray1D { get; } = Double.MakeArray(1);
        public static NIType DoubleArray2D { get; } = Double.MakeArray(2);
        public static NIType DoubleAnalogWaveform { get; } = new NIType(NITypeKind.AnalogWaveform, "AnalogWaveform<Double>", Double);
        public static NITypeFactory Factory { get; } = new NITypeFactory();
    }

    /// Maps NI types to .NET types.
    public static partial class PFTypes
    {
        private static readonly Dictionary<NITypeKind, Type> _runtimeTypes = new Dictionary<NITypeKind, Type>
        {
            [NITypeKind.Void] = typeof(void),
            [NITypeKind.Boolean] = typeof(bool),
            [NITypeKind.Int8] = typeof(sbyte),
            [NITypeKind.Int16] = typeof(short),
            [NITypeKind.Int32] = typeof(int),
            [NITypeKind.Int64] = typeof(long),
            [NITypeKind.UInt8] = typeof(byte),
            [NITypeKind.UInt16] = typeof(ushort),
            [NITypeKind.UInt32] = typeof(uint),
            [NITypeKind.UInt64] = typeof(ulong),
            [NITypeKind.Single] = typeof(float),
            [NITypeKind.Double] = typeof(double),
            [NITypeKind.String] = typeof(string),
            [NITypeKind.Timestamp] = typeof(DateTime)
        };

        public static Type NITypeToRuntimeType(NIType type)
        {
            if (type == null) return typeof(object);
            if (type.IsArray())
            {
                var element = NITypeToRuntimeType(type.ElementType);
                return type.Rank == 1 ? element.MakeArrayType() : element.MakeArrayType(type.Rank);
            }
            return _runtimeTypes.TryGetValue(type.Kind, out var t) ? t : typeof(object);
        }

        public static bool IsScalar(NIType type) =>
            type != null && (type.IsNumeric() || type.IsBoolean() || type.IsString() || type.Kind == NITypeKind.Timestamp);
    }

    /// An element that owns data types stored in its properties.
    public partial interface IDataTypeReferenceOwner
    {
        NIType GetOwnedDataType(PropertySymbol symbol);
        void SetOwnedDataType(NIType dataType, PropertySymbol symbol);
    }

    /// Provides services (e.g. type assets) for elements of given types.
    public partial interface IElementTypeServiceProvider
    {
        QueryResult<T> QueryService<T>(NIType type, Element source) where T : class;
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class ExportElementTypeServiceProviderAttribute : ExportAttribute
    {
        /// <summary>
        /// The serviceType argument is dropped and no property keeps it, so MEF, which takes a
        /// metadata attribute's public properties as the export's metadata, records only the
        /// IElementTypeServiceProvider contract and no service type for the export.
        /// </summary>
        public ExportElementTypeServiceProviderAttribute(Type serviceType) : base(typeof(IElementTypeServiceProvider))
        {
        }
    }

    /// The nodes selected in a mapping control (their paths).
    public partial class SelectedNodesEventArgs : EventArgs
    {
        public SelectedNodesEventArgs(IEnumerable<string> selectedNodes)
        {
            SelectedNodes = (selectedNodes ?? Enumerable.Empty<string>()).ToList();
        }

        public IReadOnlyList<string> SelectedNodes { get; }
    }
}
