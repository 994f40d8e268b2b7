using System;
using NationalInstruments.VeriStand;

namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// Class containing static members to export message categories that are defined in VeriStand
    /// </summary>
    public static class MessageType
    {
        /// <summary>
        /// Message type provided for messages originating from a VeriStand exception
        /// </summary>
        public static readonly String VeriStandException = "VeriStandException";

        /// <summary>
        /// Message type provided for any errors from calls to VeriStand.Edit SequenceFile
        /// </summary>
        public static readonly String SequenceParameterException = "SequenceParameterException";

        /// <summary>
        /// Message type provided for messages originating from a VeriStand connection
        /// </summary>
        public static readonly String VeriStandConnection = "VeriStandConnectionException";

        /// <summary>
        /// Message type provided for messages originating from the system definition file.
        /// </summary>
        public static readonly String SystemDefinition = "SystemDefinition";

        /// <summary>
        /// Message type provided for messages originating from a Logging Trigger Formula.
        /// </summary>
        public static readonly String LoggingTriggerFormula = "LoggingTriggerFormula";

        // Message type used for warnings when explicitly logging a channel that is already logged by continuous logging.
        public static readonly String LogChannelWarning = "LogChannelWarning";

        // Message type used for errors when setting a channel value.
        public static readonly String SetChannelVeriStandException = "SetChannelVeriStandException";

        // Message type used for errors when reading a value from a channel.
        public static readonly String GetChannelValuesVeriStandExceptions = "GetChannelValuesVeriStandExceptions";

        /// <summary>
        /// Message Type used for exception that resulted from running a configuration engine or calculating file properties on a variant directory.
        /// </summary>
        public static readonly String ConfigurationException = "ConfigurationException";

        /// <summary>
        /// Message type provided for any errors encountered during fetching of faults
        /// </summary>
        public static readonly String FaultException = "FaultException";

        /// <summary>
        /// Message type provided for any errors encountered while refreshing faults.
        /// </summary>
        public static readonly String FaultRefreshException = "FaultRefreshException";

        /// <summary>
        /// Message type provided for any errors encountered while refreshing alarms.
        /// </summary>
        public static readonly String AlarmRefreshException = "AlarmRefreshException";

        /// <summary>
        /// Message type provided for any errors encountered while refreshing alarm history.
        /// </summary>
        public static readonly String AlarmHistoryException = "AlarmHistoryException";
    }
}
