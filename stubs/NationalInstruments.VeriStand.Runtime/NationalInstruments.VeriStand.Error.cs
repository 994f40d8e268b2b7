// Stand-in for VeriStand's gateway API error types (namespace NationalInstruments.VeriStand): written from the plug-in's callers; not NI code.
// Files of the NationalInstruments.VeriStand.* namespaces name "Error" without importing ClientAPI, so the class lives here;
// ClientAPI.Error derives from it (the one file that imports ClientAPI inside its namespace binds "Error" to that one).
using System;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand
{
    /// <summary>Gateway error codes (VeriStand's -307xxx range, stored as unsigned like the gateway does).</summary>
    public enum ErrorCode : uint
    {
        NoError = 0,
        WorkspaceRefnumIsInvalid = unchecked((uint)-307600),
        NoSystemDefinitionLoaded = unchecked((uint)-307601),
        DifferentSystemDefinitionDeployed = unchecked((uint)-307602),
        SkippingToAvoidNullReference = unchecked((uint)-307603),
        NotFound = unchecked((uint)-307604),
        DiademScriptPathInvalid = unchecked((uint)-307605),
        LogFilePath = unchecked((uint)-307606),
        SystemNotDeployed = unchecked((uint)-307607),
        TargetNotFound = unchecked((uint)-307608),
        AlarmNotFound = unchecked((uint)-307609),
        InvalidArgument = unchecked((uint)-307610),
        LoggingSessionNotFound = unchecked((uint)-307611),
        LoggingSessionAlreadyExists = unchecked((uint)-307612),
        FileNotFound = unchecked((uint)-307613),
        ToolNotRunning = unchecked((uint)-307614),
        InvalidSequenceState = unchecked((uint)-307615),
        UnmappedAlias = unchecked((uint)-307616),
        WorkspaceIsNotValidActiveSystemDefinition = unchecked((uint)-307617),
        SessionNotFound = unchecked((uint)-307650),
        ServerDoesNotExist = unchecked((uint)-307652),
        ChannelNotDeployed = unchecked((uint)-307654),
        ToolBusy = unchecked((uint)-307663),
    }

    /// <summary>Result of a gateway call: a code (0 = no error) and its message.</summary>
    public partial class Error
    {
        private static readonly Dictionary<ErrorCode, string> Descriptions = new Dictionary<ErrorCode, string>
        {
            { ErrorCode.WorkspaceRefnumIsInvalid, "The workspace reference is invalid." },
            { ErrorCode.NoSystemDefinitionLoaded, "No system definition is loaded on the gateway." },
            { ErrorCode.DifferentSystemDefinitionDeployed, "A different system definition is deployed on the gateway." },
            { ErrorCode.SkippingToAvoidNullReference, "The operation was skipped because a required object was missing." },
            { ErrorCode.NotFound, "The requested item was not found." },
            { ErrorCode.DiademScriptPathInvalid, "The DIAdem script path is invalid." },
            { ErrorCode.LogFilePath, "The log file path is invalid." },
            { ErrorCode.SystemNotDeployed, "No system is deployed on the gateway." },
            { ErrorCode.TargetNotFound, "The target is not part of the deployed system." },
            { ErrorCode.AlarmNotFound, "The alarm is not part of the deployed system." },
            { ErrorCode.InvalidArgument, "An argument passed to the gateway is invalid." },
            { ErrorCode.LoggingSessionNotFound, "The data logging session does not exist." },
            { ErrorCode.LoggingSessionAlreadyExists, "A data logging session with this name already exists." },
            { ErrorCode.FileNotFound, "The file was not found." },
            { ErrorCode.ToolNotRunning, "The tool is not running." },
            { ErrorCode.InvalidSequenceState, "The sequence cannot do this in its current state." },
            { ErrorCode.UnmappedAlias, "The system definition contains an alias that is not mapped to a channel." },
            { ErrorCode.WorkspaceIsNotValidActiveSystemDefinition, "The target is running a system definition deployed from a different gateway." },
            { ErrorCode.SessionNotFound, "The session does not exist on the gateway." },
            { ErrorCode.ServerDoesNotExist, "The gateway server does not exist." },
            { ErrorCode.ChannelNotDeployed, "The channel is not deployed." },
            { ErrorCode.ToolBusy, "The tool is busy." },
        };

        public Error() : this(0u, null)
        {
        }

        public Error(uint code) : this(code, null)
        {
        }

        public Error(ErrorCode code) : this((uint)code, null)
        {
        }

        public Error(ErrorCode code, string message) : this((uint)code, message)
        {
        }

        public Error(uint code, string message)
        {
            Code = code;
            Message = message ?? Describe(code);
        }

        /// <summary>The raw code; negative gateway codes appear as large unsigned values.</summary>
        public uint Code { get; }

        public ErrorCode ErrorCode => (ErrorCode)Code;

        /// <summary>True for any code but 0: the gateway's negative codes and the plug-in's own (DiademHelper's 8808).</summary>
        public bool IsError => Code != 0;

        public string Message { get; }

        public string ResolvedErrorMessage => string.IsNullOrEmpty(Message) ? Describe(Code) : Message;

        public override string ToString() => Code == 0 ? "No error" : unchecked((int)Code) + ": " + ResolvedErrorMessage;

        private static string Describe(uint code) =>
            Descriptions.TryGetValue((ErrorCode)code, out var text) ? text : string.Empty;
    }

    /// <summary>Helpers on gateway errors.</summary>
    public static partial class VeriStandExtensions
    {
        public static void ThrowIfError(this Error error)
        {
            if (error != null && error.IsError)
            {
                throw new DataTypes.VeriStandException(error.Code, error.ResolvedErrorMessage);
            }
        }

        /// <summary>Puts a (possibly multi-line) gateway message on one output-window line.</summary>
        public static string FormatForOutputWindow(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            var lines = text.Replace("\r\n", "\n").Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", Array.ConvertAll(lines, l => l.Trim())).Trim();
        }
    }
}
