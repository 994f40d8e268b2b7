// Stand-in for VeriStand's data values (namespace NationalInstruments.VeriStand.Data): typed values and channel
// resources passed to real-time sequences; written from the plug-in's callers; not NI code.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NationalInstruments.VeriStand.Data
{
    public enum DataType { Boolean, Float64, I32, I64, U32, U64, String, Array, ChannelReference }

    /// <summary>Something a sequence parameter can be bound to: a value or a channel.</summary>
    public abstract partial class DataResource
    {
    }

    public abstract partial class DataValue : DataResource
    {
        public abstract DataType Type { get; }
    }

    public partial class BooleanValue : DataValue
    {
        public BooleanValue(bool value) { Value = value; }
        public bool Value { get; }
        public override DataType Type => DataType.Boolean;
    }

    public partial class DoubleValue : DataValue
    {
        public DoubleValue(double value) { Value = value; }
        public double Value { get; }
        public override DataType Type => DataType.Float64;
    }

    public partial class I32Value : DataValue
    {
        public I32Value(int value) { Value = value; }
        public int Value { get; }
        public override DataType Type => DataType.I32;
    }

    public partial class I64Value : DataValue
    {
        public I64Value(long value) { Value = value; }
        public long Value { get; }
        public override DataType Type => DataType.I64;
    }

    public partial class U32Value : DataValue
    {
        public U32Value(uint value) { Value = value; }
        public uint Value { get; }
        public override DataType Type => DataType.U32;
    }

    public partial class U64Value : DataValue
    {
        public U64Value(ulong value) { Value = value; }
        public ulong Value { get; }
        public override DataType Type => DataType.U64;
    }

    /// <summary>A reference to a system definition channel by its node path.</summary>
    public partial class SystemDefinitionChannelResource : DataResource, INotifyPropertyChanged
    {
        private string _channel = string.Empty;

        public SystemDefinitionChannelResource()
        {
        }

        public SystemDefinitionChannelResource(string channel)
        {
            _channel = channel ?? string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Channel
        {
            get => _channel;
            set
            {
                if (_channel != value)
                {
                    _channel = value ?? string.Empty;
                    OnPropertyChanged();
                }
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
