// Stand-in for NI's editor framework (namespace NationalInstruments.LabVIEW.Design.Mapping.CommandUtilities): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.LabVIEW.Design.Mapping.CommandUtilities
{
    /// Why files are being saved.
    public enum CloseActionType
    {
        WindowClose,
    }

    /// The answer of the save dialog.
    public enum SaveDialogState
    {
        None,
        Save,
        DontSave,
        Cancel,
    }

    /// What the save dialog asks about: the modified files, and its texts and buttons.
    public partial class SaveDialogOptions
    {
        public SaveDialogOptions(IEnumerable<IReferencedFileService> files, CloseActionType closeAction, string title, string message,
            bool showCancel, bool showSave, bool showDontSave)
        {
            Files = (files ?? Enumerable.Empty<IReferencedFileService>()).ToList();
            CloseAction = closeAction;
            Title = title;
            Message = message;
            ShowCancel = showCancel;
            ShowSave = showSave;
            ShowDontSave = showDontSave;
        }

        public IReadOnlyList<IReferencedFileService> Files { get; }
        public CloseActionType CloseAction { get; }
        public string Title { get; }
        public string Message { get; }
        public bool ShowCancel { get; }
        public bool ShowSave { get; }
        public bool ShowDontSave { get; }
    }

    /// Asks whether to save modified files: Save, Don't Save or Cancel (State).
    public partial class SaveDialog : Window
    {
        private SaveDialogOptions _options;

        public SaveDialogState State { get; private set; } = SaveDialogState.None;

        public Project Project { get; private set; }

        public void Initialize(Project project, SaveDialogOptions options)
        {
            Project = project;
            _options = options;
        }

        /// Shows the dialog modally; the callback runs after it was closed.
        public void ShowModal(Window owner, Action<object, EventArgs> closedCallback, object parameter)
        {
            Title = _options?.Title ?? string.Empty;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            Owner = owner;

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = _options?.Message ?? string.Empty, Margin = new Thickness(0, 0, 0, 8) });
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            AddButton(buttons, "Save", SaveDialogState.Save, _options?.ShowSave ?? true, isDefault: true);
            AddButton(buttons, "Don't Save", SaveDialogState.DontSave, _options?.ShowDontSave ?? true, isDefault: false);
            AddButton(buttons, "Cancel", SaveDialogState.Cancel, _options?.ShowCancel ?? true, isDefault: false);
            panel.Children.Add(buttons);
            Content = panel;

            Closed += (s, e) =>
            {
                if (State == SaveDialogState.None)
                {
                    State = SaveDialogState.Cancel;
                }
                closedCallback?.Invoke(this, e);
            };
            ShowDialog();
        }

        private void AddButton(Panel panel, string text, SaveDialogState state, bool visible, bool isDefault)
        {
            if (!visible)
            {
                return;
            }
            var button = new Button { Content = text, MinWidth = 75, Margin = new Thickness(4, 0, 0, 0), IsDefault = isDefault, IsCancel = state == SaveDialogState.Cancel };
            button.Click += (s, e) =>
            {
                State = state;
                Close();
            };
            panel.Children.Add(button);
        }
    }
}
