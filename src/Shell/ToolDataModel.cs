using System.ComponentModel;
using NationalInstruments.Controls.Tables.Model;

namespace NationalInstruments.VeriStand.Shell;

/// <summary>
/// Base class for all Tool Data Models to inherit from
/// </summary>
public abstract class ToolDataModel : RowContent, INotifyPropertyChanged
{
    public string Target
    {
        get { return _target; }
        set
        {
            // Raises PropertyChanged even when the value is unchanged.
            _target = value;
            OnPropertyChanged(nameof(Target));
        }
    }
    private string _target;

    /// <summary>
    /// Unlike Target, Name raises no change notification.
    /// </summary>
    public string Name { get; set; }

    #region INotifyPropertyChanged Members    

    /// <summary>
    /// Event executed if property changes
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        // Does nothing when there are no subscribers.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
}
