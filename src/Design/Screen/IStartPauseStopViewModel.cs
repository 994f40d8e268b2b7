using System.ComponentModel;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Implementers raise PropertyChanged whenever CanStart, CanPause or CanStop changes, so
    /// bindings update.
    /// </summary>
    public interface IStartPauseStopViewModel : INotifyPropertyChanged
    {
        bool CanStart { get; }
        bool CanPause { get; }
        bool CanStop { get; }
    }
}
