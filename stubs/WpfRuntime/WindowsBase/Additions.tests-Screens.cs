// Stand-in for WPF's WindowsBase at run time (see WindowsBase.cs): IWeakEventListener and
// PropertyChangedEventManager.AddListener, so that the screen's lock service (ScreenDocumentLockedService) can attach.
// It subscribes plainly (a strong reference).
namespace System.Windows
{
    /// <summary>Receives the events of a weak event manager.</summary>
    public interface IWeakEventListener
    {
        bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e);
    }
}

namespace System.ComponentModel
{
    public partial class PropertyChangedEventManager
    {
        /// <summary>Passes the source's PropertyChanged events of one property (empty: all) to the listener.</summary>
        public static void AddListener(INotifyPropertyChanged source, System.Windows.IWeakEventListener listener, string propertyName) =>
            AddHandler(source, (sender, e) => listener.ReceiveWeakEvent(typeof(PropertyChangedEventManager), sender, e), propertyName);
    }
}
