// Stand-in for WPF's PresentationCore at run time (see PresentationCore.cs): IDataObject, so that project items that
// support drag and drop (SystemDefinitionProjectItemInfoFactory's IProjectDragDropSupport) can load. Nothing is dragged.
namespace System.Windows
{
    /// <summary>Only its name is needed here.</summary>
    public interface IDataObject
    {
    }
}
