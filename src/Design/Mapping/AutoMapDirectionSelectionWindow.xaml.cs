using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using NationalInstruments.Core;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// A simple window that displays to the user which direction they need to flip AutoMap.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Designer maintained code.")]
    public partial class AutoMapDirectionSelectionWindow : BaseWindow
    {
        /// <summary>
        /// Identifies the <see cref="Source"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(AutoMapDirectionSelectionWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the <see cref="Destination"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DestinationProperty =
            DependencyProperty.Register("Destination", typeof(string), typeof(AutoMapDirectionSelectionWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the <see cref="HeaderText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register("HeaderText", typeof(string), typeof(AutoMapDirectionSelectionWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Identifies the <see cref="WireAll"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WireAllProperty =
            DependencyProperty.Register("WireAll", typeof(bool), typeof(AutoMapDirectionSelectionWindow), new PropertyMetadata(true));

        /// <summary>
        /// Identifies the <see cref="UnknownDirectionItems"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty UnknownDirectionItemsProperty =
            DependencyProperty.Register("UnknownDirectionItems", typeof(IEnumerable<string>), typeof(AutoMapDirectionSelectionWindow), new PropertyMetadata(null));

        /// <summary>
        /// Initializes a new instance of the  <see cref="AutoMapDirectionSelectionWindow"/> class.
        /// </summary>
        public AutoMapDirectionSelectionWindow()
        {
            // Loads the XAML, so the named elements exist only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the source wizard name shown in the UI.
        /// </summary>
        public string Source
        {
            // These wrappers only forward to the dependency property. WPF bindings call GetValue
            // and SetValue directly, so logic added here would not run for bound updates.
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the destination wizard name shown in the UI.
        /// </summary>
        public string Destination
        {
            get { return (string)GetValue(DestinationProperty); }
            set { SetValue(DestinationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the header text shown at the top of the window.
        /// </summary>
        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value deciding whether to use the return value of "DoAll()", or just resolve unmapped. Set to true by default.
        /// </summary>
        public bool WireAll
        {
            // Defaults to true through the property metadata.
            get { return (bool)GetValue(WireAllProperty); }
            set { SetValue(WireAllProperty, value); }
        }

        /// <summary>
        /// Gets or sets the list of items to be displayed in the list view at the bottom of the window.
        /// </summary>
        public IEnumerable<string> UnknownDirectionItems
        {
            // Null until set; Create always assigns it.
            get { return (IEnumerable<string>)GetValue(UnknownDirectionItemsProperty); }
            set { SetValue(UnknownDirectionItemsProperty, value); }
        }

        /// <summary>
        /// Creates a new window given a list of channels and the names of the source/destination.
        /// </summary>
        /// <param name="names">The list of channel names that are unsure of direction.</param>
        /// <param name="source">The name of the source device/sim.</param>
        /// <param name="destination">The name of the destination device/sim.</param>
        /// <returns>An instance of AutoMapDirectionSelectionWindow.</returns>
        public static AutoMapDirectionSelectionWindow Create(IEnumerable<string> names, string source, string destination)
        {
            // names is enumerated by Count() here and stored for the list view, so a lazy sequence
            // runs at least twice. A null names throws before the window is returned. For example,
            // three names format the header with 3.
            var window = new AutoMapDirectionSelectionWindow
            {
                HeaderText = string.Format(CultureInfo.InvariantCulture, LocalizedStrings.AutoMap_NoKnownDirectionHeaderText, names.Count()),
                UnknownDirectionItems = names,
                Source = source,
                Destination = destination
            };

            return window;
        }

        /// <summary>
        /// Sets the 'DialogResult' of this window to true, then closes it.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments..</param>
        private void OnOkButtonClicked(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set while the window is shown through ShowDialog; setting
            // it otherwise throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Closes the form.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments..</param>
        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset here, so ShowDialog returns false.
            Close();
        }

        /// <summary>
        /// Programatically swaps the source and destination names.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event arguments..</param>
        private void SwapSourceAndDestinationClicked(object sender, RoutedEventArgs e)
        {
            // The temporary keeps the old source; assigning Source first would lose it. For
            // example, Source "A" and Destination "B" become "B" and "A".
            string tmp = Source;
            Source = Destination;
            Destination = tmp;
        }
    }
}
