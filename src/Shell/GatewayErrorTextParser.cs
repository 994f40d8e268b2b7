using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NationalInstruments.Core;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// This class is responsible for parsing error text that comes from LabVIEW. We need to do parsing because we only
    /// have access to a formatted error string that looks like the following:
    ///
    /// "Description: Failed to initialize NI VeriStand
    /// =========================
    /// Possible reason(s): LabVIEW:  At Project_Open.vi.
    /// =========================
    /// <append>VeriStand Details: 
    /// NI VeriStand Gateway.lvlib:VeriStand Server Wrapper.vi >> NI VeriStand Gateway.lvlib:Launch Gateway.vi >> Launch Gateway Process.vi >> VeriStand Server Quick Driver.lvlib:NI_GatewayConstruct.lvclass:OpenListeningPorts.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway New.lvclass:VeriStand Gatway Ports.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway New.lvclass:VeriStand Gatway Ports.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway.vi >> VeriStand Server Quick Driver.lvlib:NI_GatewayConstruct.lvclass:Kickoff Request with Ack Processing.vi >> VeriStand Server Quick Driver.lvlib:NI_IPCBaseConstruct.lvclass:Kickoff Request From Server.vi >> VeriStand Server Quick Driver.lvlib:NI_ServerCommandConstruct.lvclass:Server Construct.vi >> VeriStand Command Server.lvlib:Create Server Session.vi
    /// Error 1937: There is a port conflict. You can change the port configuration in MAX.
    /// LvTcpPortMgr_CannotAllocateOpenDynamicPort - Error retrieving open dynamic port: -24017
    /// 
    /// Unable to retrieve NetworkPort. Please contact support.
    /// <Please note: VeriStand Client APIs are not compatible with LabVIEW Web Server. Please ensure that the LabVIEW Web Server service is disabled and your project will be able to connect.>
    /// <If you are still experiencing difficulties, please contact support for further assistance.>
    /// <A list of VIs in the call chain is shown below.>
    /// NI VeriStand Gateway.lvlib:VeriStand Server Wrapper.vi >> NI VeriStand Gateway.lvlib:Launch Gateway.vi >> Launch Gateway Process.vi >> VeriStand Server Quick Driver.lvlib:NI_GatewayConstruct.lvclass:OpenListeningPorts.vi >> VeriStand Server Quick Driver.lvlib:NI_IPCSessionConstruct.lvclass:Open Listening Session.vi >> VeriStand Command Server.lvlib:Create Server Session.vi >> VeriStand Server Quick Driver.lvlib:NI_ServerCommandConstruct.lvclass:Server Construct.vi >> VeriStand Server Quick Driver.lvlib:NI_ServerCoreConstruct.lvclass:Server Create.vi >> VeriStand Server Quick Driver.lvlib:NI_SessionConstruct.lvclass:Session Create.vi
    ///
    /// =========================
    /// VeriStand Details: NI VeriStand Gateway.lvlib:VeriStand Server Wrapper.vi >> NI VeriStand Gateway.lvlib:Launch Gateway.vi >> Launch Gateway Process.vi >> VeriStand Server Quick Driver.lvlib:NI_GatewayConstruct.lvclass:OpenListeningPorts.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway New.lvclass:VeriStand Gatway Ports.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway New.lvclass:VeriStand Gatway Ports.vi >> NI VeriStand Gateway.lvlib:VeriStand Gateway.vi >> VeriStand Server Quick Driver.lvlib:NI_GatewayConstruct.lvclass:Kickoff Request with Ack Processing.vi >> VeriStand Server Quick Driver.lvlib:NI_IPCBaseConstruct.lvclass:Kickoff Request From Server.vi >> VeriStand Server Quick Driver.lvlib:NI_ServerCommandConstruct.lvclass:Server Construct.vi >> VeriStand Command Server.lvlib:Create Server Session.vi
    /// Error 1937: There is a port conflict. You can change the port configuration in MAX.
    /// LvTcpPortMgr_CannotAllocateOpenDynamicPort - Error retrieving open dynamic port: -24017
    /// 
    /// Unable to retrieve NetworkPort. Please contact support.
    /// <Please note: VeriStand Client APIs are not compatible with LabVIEW Web Server. Please ensure that the LabVIEW Web Server service is disabled and your project will be able to connect.>
    /// <If you are still experiencing difficulties, please contact support for further assistance.>
    /// <A list of VIs in the call chain is shown below.>
    /// NI VeriStand Gateway.lvlib:VeriStand Server Wrapper.vi >> NI VeriStand Gateway.lvlib:Launch Gateway.vi >> Launch Gateway Process.vi >> VeriStand Server Quick Driver.lvlib:NI_GatewayConstruct.lvclass:OpenListeningPorts.vi >> VeriStand Server Quick Driver.lvlib:NI_IPCSessionConstruct.lvclass:Open Listening Session.vi >> VeriStand Command Server.lvlib:Create Server Session.vi >> VeriStand Server Quick Driver.lvlib:NI_ServerCommandConstruct.lvclass:Server Construct.vi >> VeriStand Server Quick Driver.lvlib:NI_ServerCoreConstruct.lvclass:Server Create.vi >> VeriStand Server Quick Driver.lvlib:NI_SessionConstruct.lvclass:Session Create.vi
    /// </summary>
    static class GatewayErrorTextParser
    {
        public const string ErrorSeparator = "=========================";
        public const string AppendTag = "<append>";
        public const string PossibleReasonsStartText = "Possible reason(s):";
        public const string GatewayCallChainStartText = "NI VeriStand Gateway.lvlib:VeriStand Server Wrapper.vi >>";
        public const string EngineCallChainStartText = "NI VeriStand Engine.lvlib:VeriStand Engine.vi >>";
        /// <summary>
        /// The marker needs Environment.NewLine between the separator and "NI VeriStand:", so text
        /// with a different line break there does not match and yields no details.
        /// </summary>
        public static string VeriStandDetails => AppendTag + ErrorSeparator + Environment.NewLine + "NI VeriStand:";

        /// <summary>
        /// Gets the text that should be displayed in the possible reasons banner.
        /// </summary>
        /// <param name="errorMessage">The complete error message from LabVIEW.</param>
        /// <returns>List of possible reasons with duplicates removed.</returns>
        public static IEnumerable<string> GetPossibleReasonsTextFromFullError(string errorMessage)
        {
            Verifier.VerifyArgumentIsNotNull(errorMessage, nameof(errorMessage));

            // Duplicates are removed by exact text after cleanup, so a reason repeated under
            // several separators appears once.
            var instancesToDisplay = new HashSet<string>();
            int possibleReasonStart = errorMessage.IndexOf(PossibleReasonsStartText);
            if (possibleReasonStart >= 0)
            {
                // Everything from the first marker to the end of the message is taken, so later
                // sections split off by the separator are also returned as reasons.
                string possibleReasonsInstances = errorMessage.Substring(possibleReasonStart + PossibleReasonsStartText.Length);

                // Some Possible Reason(s) are separated by an "<append>" and "=========================" in the full error message.
                string[] possibleReasonSeparators = possibleReasonsInstances.Split(new[] { ErrorSeparator }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var eachPossibleReason in possibleReasonSeparators)
                {
                    // Splitting leaves "<append>" at the end of the piece before each separator;
                    // removing it and trimming turns "LabVIEW:  At Project_Open.vi.\r\n<append>"
                    // into "LabVIEW:  At Project_Open.vi.".
                    var trimmedReasons = RemoveLabVIEWErrorSeparatorFormatting(eachPossibleReason).Trim();
                    // Pieces holding only whitespace or the tag are dropped.
                    if (!string.IsNullOrEmpty(trimmedReasons))
                    {
                        instancesToDisplay.Add(trimmedReasons);
                    }
                }
            }

            return instancesToDisplay;
        }

        private static string RemoveLabVIEWErrorSeparatorFormatting(string errorMessage)
        {
            errorMessage = errorMessage.Replace(AppendTag, string.Empty);
            errorMessage = errorMessage.Replace(ErrorSeparator, string.Empty);
            errorMessage = NormalizeLineEndings(errorMessage);
            return errorMessage;
        }

        /// <summary>
        /// Gets a list of detailed errors from LabVIEW. Retunrs an empty list if none are found.
        /// </summary>
        /// <param name="errorMessage">The complete error message from LabVIEW</param>
        public static IEnumerable<string> GetVeriStandErrorDetailsFromFullError(string errorMessage)
        {
            Verifier.VerifyArgumentIsNotNull(errorMessage, nameof(errorMessage));

            var errorList = new HashSet<string>();
            // In the Full Error Message, VeriStand Details start with <append> followed by "=========================" and "NI VeriStand:", and end with a new line or the end of error message.

            var remainingString = errorMessage;

            // Iterate through all instances of the VeriStand Details in the error message until there are none remaining.
            while (true)
            {
                var (eachDetailedError, invalidationStartIndex) = GetFirstInstanceOfVeriStandErrorDetails(remainingString);

                // If no VeriStand Details instances are found, break.
                if (string.IsNullOrEmpty(eachDetailedError))
                {
                    break;
                }

                // A lone "\n" or "\r" does not end the detail, so it can remain inside;
                // normalizing makes such variants compare equal in the set.
                var normalizedError = NormalizeLineEndings(eachDetailedError.Trim());
                errorList.Add(normalizedError);

                // Loop the next search to be after this VeriStand Detailed instance.
                remainingString = remainingString.Substring(invalidationStartIndex);
            }

            return errorList;
        }

        private static string NormalizeLineEndings(string errorMessage)
        {
            // The two-character pairs come before the single characters in the alternation, so
            // each pair becomes one line break: "a\r\nb" gives "a", newline, "b", not two
            // newlines.
            return Regex.Replace(errorMessage, @"\r\n|\n\r|\n|\r", Environment.NewLine);
        }

        private static (string, int) GetFirstInstanceOfVeriStandErrorDetails(string errorMessage)
        {
            int errorStartIndex = errorMessage.IndexOf(VeriStandDetails);
            if (errorStartIndex < 0)
            {
                // The -1 is never used as an index, because the caller stops on the empty text
                // first.
                return (string.Empty, -1);
            }

            // The details text actually starts after the VeriStandDetails
            errorStartIndex = errorStartIndex + VeriStandDetails.Length;
            // The detail runs only to the first Environment.NewLine. With NewLine as "\r\n",
            // "<append>[separator]\r\nNI VeriStand: Port busy\r\nmore" gives " Port busy", and the
            // returned index points at the second "\r\n".
            int errorEndIndex = errorMessage.IndexOf(Environment.NewLine, errorStartIndex);
            if (errorEndIndex < 0)
            {
                errorEndIndex = errorMessage.Length;
            }

            return (errorMessage.Substring(errorStartIndex, errorEndIndex - errorStartIndex), errorEndIndex);
        }

        /// <summary>
        /// Check to see if the error message is an "Engine or Gateway call chain" error, meaning the error
        /// text starts with "NI VeriStand Engine.lvlib ..." or
        /// "NI VeriStand Gateway.lvlib ...".
        /// </summary>
        /// <param name="errorMessage">The complete error message from LabVIEW</param>
        public static bool IsEngineOrGatewayCallChainError(string errorMessage)
        {
            Verifier.VerifyArgumentIsNotNull(errorMessage, nameof(errorMessage));

            // Only the very start of the text is tested, so leading whitespace or any text before
            // the call chain makes this false.
            return errorMessage.StartsWith(GatewayCallChainStartText) ||
                   errorMessage.StartsWith(EngineCallChainStartText);
        }
    }
}
