using System.ComponentModel.Composition;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// Provides the name of the VeriStand event source
    /// </summary>
    [Export(typeof(IEventSourceProvider))]
    [PartMetadata("RootContainer", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="It is a simple metadata class. Don't worry about class coupling.")]
    public class VeriStandEventSourceProvider : IEventSourceProvider
    {
        /// <inheritdoc/>
        public string EventSourceName => VeriStandEventSource.EventSourceName;
    }
}
