// Stand-in for WPF's PresentationFramework at run time (see PresentationFramework.cs): BindingOperations, so that the
// Channel Fault Manager's view model (which shares its fault lists with the view's bindings) can be made. Nothing is bound.
using System.Collections;

namespace System.Windows.Data
{
    /// <summary>Lets bindings read a collection under a lock; no binding runs here.</summary>
    public static class BindingOperations
    {
        public static void EnableCollectionSynchronization(IEnumerable collection, object lockObject)
        {
        }
    }
}
