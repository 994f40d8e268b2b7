using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using NationalInstruments.CommonModel;
using NationalInstruments.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.DataTypes;
using NationalInstruments.VeriStand.ClientAPI;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Callback delegate for Error List Provider API.
    /// </summary>
    /// <param name="category">The error category to clear.</param>
    public delegate void ClearErrorCallback(string category);

    /// <summary>
    /// Callback delegate for Error List Provider API.
    /// </summary>
    /// <param name="category">The category under which to report the error.</param>
    /// <param name="originatingSource">The originating source element from which the error came.</param>
    /// <param name="descriptor">The error descriptor.</param>
    /// <param name="error">A specific error or exception that occurred.</param>
    public delegate void ReportErrorCallback(string category, Element originatingSource, MessageDescriptor descriptor, Exception error);

    /// <summary>
    /// Defines the modes that a merge operation may be set to.
    /// </summary>
    public enum MergeProjectConflictMode : int
    {
        /// <summary>
        /// When a version conflict occurs, accept the values from the Base project/workspace/system definition.
        /// </summary>
        AcceptBase,

        /// <summary>
        /// When a version conflict occurs, accept the values from the Addition project/workspace/system definition.
        /// </summary>
        AcceptAddition,

        /// <summary>
        /// When a version conflict occurs, report the conflict for manual resolution at project open.
        /// </summary>
        ReportConflict,
    }

    /// <summary>
    /// Conversion Strategy enumeration used by Drop/Copy operations in the SysEx.
    /// </summary>
    public enum WireConversionStrategy
    {
        /// <summary>
        /// Do not combine bundles.
        /// </summary>
        NoBundles = 0,

        /// <summary>
        /// Strategy: Connect if parents are the same.
        /// </summary>
       SameParent = 1,

        /// <summary>
        /// Strategy: Connect if node is the same.
        /// </summary>
        SameNode = 2
    }

    /// <summary>
    /// Provides to the extended implementations a BaseNode to Content mapping.
    /// </summary>
    public interface IBaseNodeToContentTableOwner
    {
        /// <summary>
        /// Gets the internal BaseNode to Content mapping table.
        /// </summary>
        BaseNodeToContentTable BaseNodeToContentTable { get; }
    }

    /// <summary>
    /// A model that refers to a channel by its path.
    /// </summary>
    public interface IChannelModel
    {
        /// <summary>
        /// Gets or sets the path of the channel.
        /// </summary>
        string ChannelPath { get; set; }
    }

    /// <summary>
    /// NIType provider for ValueType and Values.
    /// </summary>
    public interface ITypedValueProvider
    {
        /// <summary>
        /// Provides the ValueType information. Usually a simple type except for Arrays and UDT.
        /// </summary>
        NIType ValueType { get; }

        /// <summary>
        /// Provides a value corresponding to the ValueType. Only simple NITypes have values provided.
        /// <br/>For Arrays,this is expected to be BundleValue objects and for UDT, this is expected to be ImmutableStructureValue objects.
        /// </summary>
        Object Value { get; set; }
    }

    /// <summary>
    /// Operation Mode values
    /// </summary>
    public enum ProjectOperationMode
    {
        /// <summary>
        /// The administrator mode.
        /// </summary>
        Administrator,
        /// <summary>
        /// The operator mode.
        /// </summary>
        Operator
    }

    /// <summary>
    /// Interface to be implemented by classes that need to handle the
    /// File Out Of Sync message shown by the system explorer.
    /// </summary>
    internal interface IFileOutOfSyncMessageHandler
    {
        /// <summary>
        /// Should be called to indicate the File Out Of Sync message needs to be displayed.
        /// </summary>
        void ShowMessage();

        /// <summary>
        /// Should be called to indicate the File Out Of Sync message needs to be hidden.
        /// </summary>
        void ClearMessage();
    }
}

namespace NationalInstruments.VeriStand.SourceModel.LoggingSpecification
{
    /// <summary>
    /// Enumeration of possible values for the desired file type to log data to.
    /// </summary>
    public enum LoggingConfigurationFileType
    {
        /// <summary>
        /// TDMS - use to log LabVIEW numeric double data types
        /// </summary>
       TDMS,

        /// <summary>
        /// CSV — a comma separated value file that will work with Excel or any other text file viewer
        /// </summary>
        CSV,

        /// <summary>
        /// Text — a text file that will work with Excel or any other text file viewer
        /// </summary>
        Text
    }

    /// <summary>
    /// Enumeration of possible values for the post-processing action.
    /// </summary>
    public enum PostProcessingAction
    {
        /// <summary>
        /// Indicates there is no post-processing action with the data log
        /// </summary>
        [Description("No Action")]
        None,

        /// <summary>
        /// Indicates that VeriStand should launch a script after the data log has completed
        /// </summary>
        [Description("Run Script")]
        RunScript,

        /// <summary>
        /// Indicates that VeriStand should open the logged data in DIAdem
        /// </summary>
        [Description("Process Data in DIAdem")]
        OpenInDiadem
    }

    /// <summary>
    /// Enumeration of possible values for the desired data plugin for DIAdem to log data to.
    /// </summary>
    public enum DiademDataPlugin
    {
        /// <summary>
        /// TDMS - use to log LabVIEW numeric double data types
        /// </summary>
        TDMS,

        /// <summary>
        /// TDM - the TDM file format
        /// </summary>
        TDM,

        /// <summary>
        /// CSV — a comma separated value file that will work with Excel or any other text file viewer
        /// </summary>
        CSV,

        /// <summary>
        /// LVM - a file format readable by LabVIEW and DIAdem
        /// </summary>
        LVM
    }

    /// <summary>
    /// Enumeration of possible values for the desired report option for DIAdem to use during processing
    /// </summary>
    public enum DiademReportOption
    {
        /// <summary>
        /// Do not generate a report
        /// </summary>
        [Description("Do Not Generate Report")]
        DoNotGenerate,

        /// <summary>
        /// HTMLReport
        /// </summary>
        [Description("HTML Report")]
        HTMLReport,

        /// <summary>
        /// PDFReport
        /// </summary>
        [Description("PDF Report")]
        PDFReport
    }

    /// <summary>
    /// Enumeration of possible values to indicate the overall state of data logging for a configuration.
    /// </summary>
    public enum LoggingConfigurationState
    {
        /// <summary>
        /// We are currently data logging the subscribed channels
        /// </summary>
        Started,

        /// <summary>
        /// We are no longer waiting for the start trigger to happen, and data logging has stopped
        /// </summary>
        Stopped,

        /// <summary>
        /// We are no longer waiting for the start trigger to happen, and data logging won't be started
        /// </summary>
        StoppedWithoutStarting
    }

    /// <summary>
    /// The type of start trigger we'll be using
    /// </summary>
    public enum LoggingStartTriggerType
    {
        /// <summary>
        /// When the data logging is enabled, it will be started immediately
        /// </summary>
        [Description("Start Immediately")]
        StartImmediately,

        /// <summary>
        /// The data logging will be started when all of the start condition mappings are true
        /// </summary>
        [Description("Start On Condition")]
        StartOnCondition,
    }

    /// <summary>
    /// The type of stop trigger we'll be using.
    /// </summary>
    public enum LoggingStopTriggerType
    {
        /// <summary>
        /// Data logging is never stopped by a trigger.
        /// </summary>
        [Description("Log Indefinitely")]
        LogIndefinitely,

        /// <summary>
        /// Data logging is stopped when the stop trigger mapping condition is met.
        /// </summary>
        [Description("Stop On Condition")]
        StopOnCondition,

        /// <summary>
        /// Data logging is stopped once a set duration has elapsed.
        /// </summary>
        [Description("Stop After Duration")]
        StopAfterDuration,
    }

    /// <summary>
    /// Indicate to what element the variable used in a mapping formula belongs.
    /// </summary>
    public enum VariableMappingType
    {
        /// <summary>
        /// Indicates that a variable in a mapping formular belongs to a start trigger mapping.
        /// </summary>
        StartTriggerMapping,

        /// <summary>
        /// Indicates that a variable in a mapping formular belongs to a stop trigger mapping.
        /// </summary>
        StopTriggerMapping,
    }
}
