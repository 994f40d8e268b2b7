// Stand-in for NI's controls (namespace NationalInstruments.Controls.Booleans.SourceModel): written from the plug-in's callers; not NI code.
namespace NationalInstruments.Controls.Booleans.SourceModel
{
    /// A find-and-replace request applied to the searchable text of an element.
    public partial class ReplaceInfo
    {
        public ReplaceInfo(string oldText, string newText)
        {
            OldText = oldText;
            NewText = newText;
        }

        public string OldText { get; }
        public string NewText { get; }
    }
}
