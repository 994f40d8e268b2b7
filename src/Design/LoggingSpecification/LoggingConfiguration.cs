using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NationalInstruments.Controls;
using NationalInstruments.VeriStand.Shell;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// The view of a logging configuration in the logging specification editor: the log file settings, the table of
    /// logged channels with the buttons that add and delete channels, and the state of the logging session.
    /// Its data context is the <see cref="LoggingConfigurationViewModel"/> that created it.
    /// </summary>
    public class LoggingConfiguration : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="viewModel">The view model of the logging configuration shown.</param>
        /// <param name="addChannels">Receives the channels the user chooses in the channel selection popup.</param>
        public LoggingConfiguration(LoggingConfigurationViewModel viewModel, AddChannelCallback addChannels)
        {
            ViewModel = viewModel;
            DataContext = viewModel;

            ChannelSelectionPopup = new LoggingChannelSelectionPopup { PlacementTarget = this };
            ChannelSelectionPopup.SetAddChannelsCallback(addChannels);

            var layout = new DockPanel { LastChildFill = true };

            var filePanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            filePanel.Children.Add(new Label { Content = "Log file path" });
            filePanel.Children.Add(CreateTextBox("BaseLogFilePath", 250));
            filePanel.Children.Add(new Button { Content = "...", Command = viewModel?.BrowseForLogFilePathCommand, Margin = new Thickness(2, 0, 8, 0) });
            filePanel.Children.Add(new Label { Content = "Log file name" });
            filePanel.Children.Add(CreateTextBox("LogFileName", 200));
            DockPanel.SetDock(filePanel, Dock.Top);
            layout.Children.Add(filePanel);

            var channelButtons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4) };
            channelButtons.Children.Add(new Button { Content = "Add Channels", Command = viewModel?.AddChannelsCommand, Margin = new Thickness(0, 0, 4, 0) });
            channelButtons.Children.Add(new Button { Content = "Delete Channels", Command = viewModel?.DeleteChannelsCommand, Margin = new Thickness(0, 0, 12, 0) });
            var state = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            state.SetBinding(TextBlock.TextProperty, new Binding("SessionState"));
            channelButtons.Children.Add(state);
            DockPanel.SetDock(channelButtons, Dock.Top);
            layout.Children.Add(channelButtons);

            var channelTable = new DataViewer { DataContext = viewModel?.DataViewModel };
            layout.Children.Add(channelTable);

            Content = layout;
        }

        /// <summary>
        /// The view model of the logging configuration shown.
        /// </summary>
        public LoggingConfigurationViewModel ViewModel { get; }

        /// <summary>
        /// The popup in which the user chooses the channels to log.
        /// </summary>
        public LoggingChannelSelectionPopup ChannelSelectionPopup { get; }

        private static TextBox CreateTextBox(string path, double width)
        {
            var textBox = new TextBox { Width = width };
            textBox.SetBinding(TextBox.TextProperty, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            return textBox;
        }
    }
}
