using System.ComponentModel;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// A <see cref="ITypedValueProvider"/> that notifies when its value or value type changes, so that
    /// the typed value editors (table cells, typed value controls) can follow it.
    /// </summary>
    public interface INotifyingTypedValueProvider : ITypedValueProvider, INotifyPropertyChanged
    {
    }
}
