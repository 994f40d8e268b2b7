/*
 * Collects a new TDMS property from a popup form and passes it to a callback supplied by the
 * owner. The owner must call SetAddPropertiesCallback before the user can press OK. The OK handler
 * checks the name and the type, builds one property from the form fields and hands it over in a
 * one-item collection. If building or adding the property throws a format or invalid-operation
 * error, the value field's border is highlighted and the popup stays open. ShowPopup and a type
 * change clear that highlight.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NationalInstruments.Controls.Shell;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Interaction logic for AddPropertyPopup.xaml
    /// </summary>
    public partial class AddPropertyPopup
    {
        /// <summary>
        /// Receives the new properties. It is set by SetAddPropertiesCallback and invoked only from
        /// the OK handler.
        /// </summary>
        private AddPropertyCallback _addProperty;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddPropertyPopup"/> class.
        /// </summary>
        public AddPropertyPopup()
        {
            InitializeComponent();
            // Lists every data type value and preselects the first, so the type box starts with a
            // valid selection.
            TypeComboBox.ItemsSource = Enum.GetValues(typeof (TdmsPropertyDataType));
            TypeComboBox.SelectedIndex = 0;
            ContentControl.Style = (Style)ContentControl.TryFindResource("ContentControlStyle");
        }

        /// <summary>
        /// Sets the add properties callback.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void SetAddPropertiesCallback(AddPropertyCallback callback)
        {
            _addProperty = callback;
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            var properties = new Collection<WrappedTdmsProperty>();
            // An empty name blocks the add and marks the name box, and no property is built.
            if (NameTextBox.Text.Length == 0)
            {
                NameTextBox.Style = null;
                PopupHelper.HighlightCell(NameTextBox);
            }
            else if (!(TypeComboBox.SelectedItem is TdmsPropertyDataType))
            {
                // Reached when nothing is selected, or when the selected item is not a data type.
                PopupHelper.HighlightCell(TypeComboBox);
            }
            else
            {
                try
                {
                    // The value text comes from the text box in the value control's template. If
                    // this constructor or the callback throws InvalidOperationException or
                    // FormatException, the popup stays open and only the value field is marked.
                    properties.Add(new WrappedTdmsProperty(NameTextBox.Text, (TdmsPropertyDataType)TypeComboBox.SelectedItem, null, GetValueTextBoxText(), DescriptionTextBox.Text, PromptCheckBox.Value));
                    _addProperty(properties);
                    // The popup closes only after the callback has returned without throwing.
                    IsOpen = false;
                }
                catch (InvalidOperationException)
                {
                    HighlightValueTextBox(true);
                }
                catch (FormatException)
                {
                    HighlightValueTextBox(true);
                }
            }
        }

        private void HighlightValueTextBox(bool highlight)
        {
            // The template must already be applied and must hold a Border named PART_border.
            // Highlighting draws a colored border three units thick, and clearing restores a
            // transparent one-unit border.
            var ContentControlBorder = (Border)ContentControl.Template.FindName("PART_border", ContentControl);
            if (highlight)
            {
                ContentControlBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 249, 0, 0));
                ContentControlBorder.BorderThickness = new Thickness(3);
            }
            else
            {
                ContentControlBorder.BorderBrush = Brushes.Transparent;
                ContentControlBorder.BorderThickness = new Thickness(1);
            }
        }

        /// <summary>
        /// Gets the text of the value text box that the content control's template holds.
        /// </summary>
        /// <returns>The value text, or the content of the content control when its template holds no text box.</returns>
        private string GetValueTextBoxText()
        {
            // Builds the template now so that its visual children exist for the search below.
            ContentControl.ApplyTemplate();
            var pending = new System.Collections.Generic.Queue<DependencyObject>();
            pending.Enqueue(ContentControl);
            // Walks the visual tree breadth-first, so the text box nearest the root wins. For
            // example, a box placed directly in the template is found before one nested inside a
            // child panel.
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                if (current is TextBox textBox)
                {
                    return textBox.Text;
                }
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(current); i++)
                {
                    pending.Enqueue(VisualTreeHelper.GetChild(current, i));
                }
            }
            // When the tree holds no text box, the content is used if it is a string, and
            // otherwise an empty string is returned.
            return ContentControl.Content as string ?? string.Empty;
        }

        /// <summary>
        /// Shows the popup.
        /// </summary>
        public void ShowPopup()
        {
            IsOpen = true;
            // Clears any error border left from an earlier failed attempt.
            HighlightValueTextBox(false);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }

        private void TypeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The constructor's SelectedIndex assignment raises this event before the Style is
            // assigned, so this guard skips the border lookup during construction.
            if (ContentControl.Style != null)
            {
                HighlightValueTextBox(false);
            }
        }
    }
}
