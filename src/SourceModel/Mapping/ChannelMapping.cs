using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// Represents a channel mapping between a source and destination
    /// </summary>
    public class ChannelMapping : INotifyPropertyChanged
    {
        /// <summary>
        /// Creates a the ChannelMapping
        /// </summary>
        public ChannelMapping(string source, string destination)
        {
            this.Source = source;
            this.Destination = destination;
        }
        
        /// <summary>
        /// BasePath of the source of the channel mapping
        /// </summary>
        public string Source { get; private set; }

        /// <summary>
        /// BasePath of the destination of the channel mapping
        /// </summary>
        public string Destination { get; private set;  }

        /// <summary>
        ///Notifies client that a property value has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Notifies listeners that some property value changed on widget
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
