// Stand-in for NI's editor framework (namespace NationalInstruments.CBSCommon.Controls.WrappedSyntaxEditorControl: a syntax
// editor wrapped as a command visual): written from the plug-in's callers; not NI code.
// The editor itself is the (stand-in) Actipro SyntaxEditor; this adds the command-parameter binding and the visual factory.
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using ActiproSoftware.Text;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;

namespace NationalInstruments.CBSCommon.Controls.WrappedSyntaxEditorControl
{
    /// An edit control that can commit an edit in progress.
    public partial interface ICommitableEditControl
    {
        void CommitPendingEdits();
    }

    /// A syntax editor used as the visual of a command: its text is the command parameter's value.
    public partial class WrappedSyntaxEditor : ActiproSoftware.Windows.Controls.SyntaxEditor.SyntaxEditor
    {
        public void InitializeCommandParameter(UpdateSourceTrigger updateSourceTrigger)
        {
            ResetCommandBindings();
        }

        /// Sets the editor's command bindings up again (derived editors replace some).
        public virtual void ResetCommandBindings()
        {
        }
    }

    /// Makes wrapped syntax editors for commands.
    public partial class WrappedSyntaxEditorFactory : VisualFactory
    {
        public WrappedSyntaxEditorFactory(ISyntaxLanguage language)
        {
            Language = language;
        }

        public ISyntaxLanguage Language { get; }

        public UpdateSourceTrigger? UpdateSourceTrigger { get; set; }

        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        public bool IsMultiline { get; set; }

        public bool WordWrap { get; set; }

        public bool IsReadOnly { get; set; }

        protected override PlatformVisual CreateVisual()
        {
            var editor = new WrappedSyntaxEditor { Width = Width, Height = Height };
            editor.InitializeCommandParameter(UpdateSourceTrigger ?? System.Windows.Data.UpdateSourceTrigger.LostFocus);
            return PlatformVisual.CastToVisual(editor);
        }
    }
}
