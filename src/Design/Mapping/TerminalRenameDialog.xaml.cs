using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Interaction logic for TerminalRenameDialog.xaml
    /// </summary>
    public partial class TerminalRenameDialog : BaseWindow
    {
        /// <summary>
        /// Register the Text property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(TerminalRenameDialog),
                new PropertyMetadata(String.Empty));

        /// <summary>
        /// The default constructor
        /// </summary>
        public TerminalRenameDialog()
        {
            // The named template elements used below stay null until InitializeComponent has run.
            InitializeComponent();

            OkButton.Content = NationalInstruments.Core.Resources.LocalizedStrings.CommonStrings_OK;
            CancelButton.Content = NationalInstruments.Core.Resources.LocalizedStrings.CommonStrings_Cancel;
        }

        /// <summary>
        /// Constructor for this dialog
        /// </summary>
        /// <param name="terminalViewModel">Current selected terminal</param>
        public TerminalRenameDialog(MappingDiagramNodeTerminalViewModel terminalViewModel)
            : this()
        {
            var terminal = terminalViewModel.Terminal;
            var isSingleChannel = terminal.HasSingleChannel;
            // This descriptor is used only for the title and the prompt. The edit box starts with
            // the channel name or the terminal name instead.
            var terminalName = terminalViewModel.ParentViewModel.GetTerminalMenuItemDescriptor(terminalViewModel);
            this.Title = String.Format(CultureInfo.CurrentCulture, LocalizedStrings.MappingDiagram_RenameTerminal, terminalName);
            this.Prompt.Text = String.Format(CultureInfo.CurrentCulture, LocalizedStrings.MappingDiagram_RenameTerminalDialog_Prompt, terminalName);

            // The rename should modity the channel or node name, and the current name cannot
            // be taken verbatim from the terminal model, because of potential '_1' topological disambiguation suffix.
            this.InputTextBox.Text = isSingleChannel ? terminal.BaseNodes.First().Name : terminal.Name;

            // Add the channel name validation rules here, because the BaseNode source model does not support groups/overriding of its descendant channels.
            BindingOperations.GetBinding(this.InputTextBox, TextBox.TextProperty).ValidationRules.AddRange(terminalViewModel.NameValidationRules);
        }

        /// <summary>
        /// CLR property wrapper for the TextProperty
        /// </summary>
        public string Text
        {
            // WPF bindings read and write TextProperty directly without this wrapper, so logic
            // added here would not run for bound values.
            get { return (string)GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        private void OnInputTextBoxFocused(object sender, RoutedEventArgs e)
        {
            // Puts the caret at the end of the prefilled name so that typing adds to it.
            this.InputTextBox.CaretIndex = this.InputTextBox.Text.Length;
        }
    }
}
