using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;

using NationalInstruments.CBSCommon.Controls.WrappedSyntaxEditorControl;
using NationalInstruments.Core;

using ActiproSoftware.Text;
using ActiproSoftware.Windows.Controls.SyntaxEditor.EditActions;
using ActiproSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt;
using ActiproSoftware.Windows.Controls.SyntaxEditor.Implementation;
using ActiproSoftware.Windows.Controls.SyntaxEditor;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Extends the WrappedSyntaxEditorFactory class to provide a syntax editor specifically
    /// for formula nodes.
    /// </summary>
    public class FormulaSyntaxEditorFactory : WrappedSyntaxEditorFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FormulaSyntaxEditorFactory" /> class.
        /// </summary>
        /// <param name="language">The language.</param>
        public FormulaSyntaxEditorFactory(ISyntaxLanguage language)
            : base(language)
        {
            // By default the binding of commands are one way binding to save on performance.
            // Yet to fire command parameter change event to update Undo and Redo context menu item, the command binding has to be two way for the 
            // Content editor for Formula. That is why updatesource trigger is set to "PropertyChanged" 
            this.UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged;

            // set a slightly taller default height so formulas with a large font
            // display more fully
            this.Height = 72;
            // Multiline is needed here. Without it, Return would reach PreviewKeyDown as a line
            // break rather than a request to leave the editor.
            this.IsMultiline = true;
            this.WordWrap = true;
        }

        /// <summary>
        /// Implemented by concrete types to create an instance of visual specific to this object type.
        /// </summary>
        /// <returns>Visual to be used within a <see cref="PlatformControl"/>.</returns>
        protected override PlatformVisual CreateVisual()
        {
            var editor = new FormulaSyntaxEditor();

            var updateSourceTrigger = this.UpdateSourceTrigger;
            // Falls back to LostFocus when no trigger is set. The constructor sets
            // PropertyChanged, so the fallback applies only if a caller clears the trigger.
            editor.InitializeCommandParameter(updateSourceTrigger.HasValue ? updateSourceTrigger.Value : System.Windows.Data.UpdateSourceTrigger.LostFocus);

            editor.Document.Language = this.Language;
            // Applies the factory's settings to the new visual. Each call builds a fresh editor,
            // which matches CanReuse always returning false.
            editor.IsSelectionMarginVisible = false;
            editor.IsMultiLine = IsMultiline;
            editor.Document.IsReadOnly = IsReadOnly;
            editor.Width = this.Width;
            editor.WordWrapMode = WordWrap ? ActiproSoftware.Windows.Controls.SyntaxEditor.WordWrapMode.Word : ActiproSoftware.Windows.Controls.SyntaxEditor.WordWrapMode.None;

            // We don't want to allow clones of the syntax editor, since it 
            // should be a singleton per diagram
            editor.CanSplitHorizontally = false;
            editor.CanSplitVertically = false;

            // Disable the native context menu since we are using our own context menu
            editor.IsDefaultContextMenuEnabled = false;
            // A NaN height is replaced by a fixed 24 rather than handed to the editor.
            if (!double.IsNaN(this.Height))
            {
                editor.Height = this.Height;
            }
            else
            {
                // For some unknown reason at lease one pixel is required.  When NaN is specified,
                // resetting the height back to the default, a really odd menu pops up when the 
                // style is applied.
                editor.Height = 24;
            }

            return editor;
        }

        /// <inheritdoc />
        public override bool CanReuse(ICommandVisualFactory other)
        {
            // Even though the visual is stateless, we will never reuse it.
            //  Two factories created by two different commands should never be able to coordinate changes to the text.
            return false;
        }

        /// <inheritdoc />
        public override void Attach(ICommandEx command, PlatformVisual visual, ICommandAttachContext context)
        {
            // After the base attach, the Return-key handler is hooked so Return moves focus out of
            // the editor. Detach removes the same static handler, which holds no factory state.
            base.Attach(command, visual, context);

            (this.GetCommandSourceForVisual(visual) as WrappedSyntaxEditor).PreviewKeyDown += Editor_PreviewKeyDown;
        }

        /// <inheritdoc />
        public override void Detach(PlatformVisual visual)
        {
            // The handler is removed from the same command source it was added to in Attach.
            base.Detach(visual);

            (this.GetCommandSourceForVisual(visual) as WrappedSyntaxEditor).PreviewKeyDown -= Editor_PreviewKeyDown;
        }

        /// <summary>
        /// Modifier keys are not checked, so Shift+Return is handled like Return. With an
        /// IntelliPrompt session open, Return passes through so the completion list can commit. If
        /// no FrameworkElement has focus, the key is left unhandled and inserts a line break.
        /// </summary>
        private static void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // If the user presses the return key when no IntelliPrompt session is open,
            // this indicates, that the user is done editing the formula and we should move to the
            // next control
            if (e.Key == Key.Return)
            {
                // Get the currently focused element to find out whether there are other focusable elements
                var focusedElement = Keyboard.FocusedElement as FrameworkElement;

                // Check if IntelliPrompt session is active
                var isIntelliPromptActive = ((WrappedSyntaxEditor)sender).IntelliPrompt.Sessions.Any(s => s.IsOpen);

                if (focusedElement != null &&
                    !isIntelliPromptActive)
                {
                    // Set focus away from syntax editor
                    focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

                    // Set handled to prevent insertion of new line
                    e.Handled = true;
                }
            }
        }

        #region Formula Syntax Editor class

        /// <summary>
        /// This class implements a syntax editor for formulas.
        /// </summary>
        private class FormulaSyntaxEditor : WrappedSyntaxEditor, ICommitableEditControl
        {
            /// <inheritdoc/>
            public void CommitPendingEdits()
            {
            }

            /// <inheritdoc />
            public override void ResetCommandBindings()
            {
                // The base reset runs first because it rebuilds the bindings that are replaced
                // below.
                base.ResetCommandBindings();
                var existingCutBinding = this.CommandBindings.Cast<CommandBinding>().FirstOrDefault(binding => binding.Command.Equals(EditorCommands.CutToClipboard));
                var existingCopyBinding = this.CommandBindings.Cast<CommandBinding>().FirstOrDefault(binding => binding.Command.Equals(EditorCommands.CopyToClipboard));

                // The default cut and copy bindings are swapped for ones that refuse to run on an
                // empty selection.
                this.CommandBindings.Remove(existingCutBinding);
                this.CommandBindings.Remove(existingCopyBinding);
                this.CommandBindings.Add(new IgnoreNoSelectionCutToClipboardAction().CreateCommandBinding(EditorCommands.CutToClipboard));
                this.CommandBindings.Add(new IgnoreNoSelectionCopyToClipboardAction().CreateCommandBinding(EditorCommands.CopyToClipboard));
            }
        }

        /// <summary>
        /// This class avoids running the base implementation if no text is selected.
        /// </summary>
        private class IgnoreNoSelectionCutToClipboardAction : ActiproSoftware.Windows.Controls.SyntaxEditor.EditActions.CutToClipboardAction
        {
            /// <inheritdoc />
            public override bool CanExecute(IEditorView view)
            {
                // Only run the base method if the active editor has a selection
                if (view != null && view.Selection.IsZeroLength)
                {
                    // A null view is not rejected here; it falls through to the base check.
                    return false;
                }
                else
                {
                    return base.CanExecute(view);
                }
            }
        }

        /// <summary>
        /// This class avoids running the base implementation if no text is selected.
        /// </summary>
        private class IgnoreNoSelectionCopyToClipboardAction : ActiproSoftware.Windows.Controls.SyntaxEditor.EditActions.CopyToClipboardAction
        {
            /// <inheritdoc />
            public override bool CanExecute(IEditorView view)
            {
                // Only run the base method if the active editor has a selection
                if (view != null && view.Selection.IsZeroLength)
                {
                    // A null view falls through to the base check, as in the cut action.
                    return false;
                }
                else
                {
                    return base.CanExecute(view);
                }
            }
        }
        #endregion
    }
}
