using System;
using System.Diagnostics.Tracing;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// The event source for VeriStand tracing events
    /// </summary>
    [EventSource(Name = EventSourceName)]
    public sealed class VeriStandEventSource : EventSourceBase
    {
        /// <summary>
        /// The ETW event source name
        /// </summary>
        public const string EventSourceName = "NI-VeriStand";

        /// <summary>
        /// Creates one shared instance the first time Log is read.
        /// </summary>
        private static readonly Lazy<VeriStandEventSource> _log = new Lazy<VeriStandEventSource>(() => new VeriStandEventSource());

        /// <summary>
        /// Gets the log
        /// </summary>
        public static VeriStandEventSource Log => _log.Value;

        /// <summary>
        /// Keywords for each of the groups
        /// </summary>
        public static class Keywords
        {
            /// <summary>
            /// A keyword identifying events on a system definition.
            /// </summary>
            public const EventKeywords SystemDefinition = (EventKeywords)1;

            /// <summary>
            /// A keyword identifying events on a calculated mapping diagram.
            /// </summary>
            public const EventKeywords MappingDiagram = (EventKeywords)2;

            /// <summary>
            /// A keyword identifying events on a dependent file.
            /// </summary>
            public const EventKeywords DependentFile = (EventKeywords)4;
        }

        /// <summary>
        /// Identifiers of the events written by this source
        /// </summary>
        public enum TraceEvent
        {
            /// <summary>
            /// These values are event IDs. Each method's WriteEvent ID must match its Event
            /// attribute, and renumbering changes the IDs listeners see.
            /// </summary>
            None = 0,
            /// <summary>
            /// Keywords are bit flags and must stay distinct powers of two so they can be combined.
            /// The next free value is 8.
            /// </summary>
            SystemDefinitionFileChanged = 1,
            ReadFromStream = 2,
            CalculateTerminalDataType = 3,
            LaunchSystemExplorerWindowStart = 4,
            LaunchSystemExplorerWindowStop = 5,
            DependentFileChanged = 6
        }

        /// <summary>
        /// Event indicating a file path of a system definition file changed
        /// </summary>
        /// <param name="path">The file path</param>
        [Event((int)TraceEvent.SystemDefinitionFileChanged, Level = EventLevel.Informational, Keywords = Keywords.SystemDefinition)]
        internal void SystemDefinitionFileChanged(string path)
        {
            WriteEvent((int)TraceEvent.SystemDefinitionFileChanged, path);
        }

        /// <summary>
        /// Event indicating a file path of a dependent file changed
        /// </summary>
        /// <param name="path">The file path</param>
        [Event((int)TraceEvent.DependentFileChanged, Level = EventLevel.Informational, Keywords = Keywords.DependentFile)]
        internal void DependentFileChanged(string path)
        {
            WriteEvent((int)TraceEvent.DependentFileChanged, path);
        }

        /// <summary>
        /// Event indicating a system definition read from a path
        /// </summary>
        /// <param name="path">The file path</param>
        [Event((int)TraceEvent.ReadFromStream, Level = EventLevel.Informational, Keywords = Keywords.SystemDefinition)]
        internal void ReadFromStream(string path)
        {
            WriteEvent((int)TraceEvent.ReadFromStream, path);
        }

        /// <summary>
        /// Event indicating a mapping diagram has been recalculated
        /// </summary>
        [Event((int)TraceEvent.CalculateTerminalDataType, Level = EventLevel.Informational, Keywords = Keywords.MappingDiagram)]
        internal void CalculateTerminalDataType()
        {
            // No payload; the event ID alone marks the recalculation.
            WriteEvent((int)TraceEvent.CalculateTerminalDataType);
        }

        /// <summary>
        /// Event indicating that LaunchSystemDefinitionWindowIfRunning API has been called.
        /// </summary>
        /// <param name="window">Window handle</param>
        /// <param name="windowName">System definition file name.</param>
        [Event((int)TraceEvent.LaunchSystemExplorerWindowStart, Level = EventLevel.Informational, Message = "Handle={0}, Name={1}")]
        internal void LaunchSystemExplorerWindowStart(IntPtr window, string windowName)
        {
            // The payload order must match the Message placeholders: handle is {0}, name is {1}.
            // The handle is logged as 32-bit; ToInt32 throws OverflowException if the value does
            // not fit.
            WriteEvent((int)TraceEvent.LaunchSystemExplorerWindowStart, window.ToInt32(), windowName);
        }

        /// <summary>
        /// Event indicating that LaunchSystemDefinitionWindowIfRunning API has been called.
        /// </summary>
        /// <param name="window">Window handle</param>
        [Event((int)TraceEvent.LaunchSystemExplorerWindowStop, Level = EventLevel.Informational)]
        internal void LaunchSystemExplorerWindowStop(IntPtr window)
        {
            // Logs the same 32-bit handle form as the Start event, so the pair can be matched.
            WriteEvent((int)TraceEvent.LaunchSystemExplorerWindowStop, window.ToInt32());
        }
    }
}
