// Stand-in for WPF's WindowsBase at run time (see WindowsBase.cs): PropertyChangedEventManager.AddHandler, so that the
// system definition's edit lock (SystemDefinitionEditingDocumentLockService) can attach. It subscribes plainly.
namespace System.ComponentModel
{
    /// <summary>Adds and removes a handler of the source's PropertyChanged event for one property (empty: all).</summary>
    public partial class PropertyChangedEventManager
    {
        public static void AddHandler(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> handler, string propertyName)
        {
            if (source != null)
            {
                source.PropertyChanged += (sender, e) =>
                {
                    if (string.IsNullOrEmpty(propertyName) || e.PropertyName == propertyName)
                    {
                        handler(sender, e);
                    }
                };
            }
        }
    }
}
