/*
 * Turns exceptions into display text and reports them as errors or warnings on model elements.
 * CovertErrorToMessage first unwraps an aggregate that holds one error, then picks the text by
 * exception type. VeriStand exceptions go through ConvertErrorToMessage, which for two error codes
 * substitutes localized text using ReplaceOrAppend. ReportError and ReportWarning convert the
 * exception and forward the text only when the element has an owner.
 */
using NationalInstruments.CommonModel;
using Exceptions = NationalInstruments.VeriStand.Resources.LegacyStrings;
using LocalizedExceptions = NationalInstruments.VeriStand.Resources.LocalizedStrings;
using System;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.DataTypes;
using Environment = System.Environment;

namespace NationalInstruments.VeriStand.SourceModel
{
    public static class ElementExtensions
    {
        public static string CovertErrorToMessage(this Exception error)
        {
            //If this is a collection holding a single error then we use
            //that error instead of the collection.
            var aggregate = error as AggregateException;
            if (aggregate != null)
            {
                // Flatten merges nested aggregates, so one error buried under several layers is
                // still found; with two or more inner errors the aggregate's own message is used.
                aggregate = aggregate.Flatten();
                if (aggregate.InnerExceptions.Count == 1)
                {
                    error = aggregate.InnerExceptions[0];
                }
            }

            var result = error.Message;

            if (error is VeriStandException veriStandException)
            {
                result = ConvertErrorToMessage(veriStandException);
            }

            // The type checks run in order, so if both match, the CodedException text replaces the
            // VeriStand one.
            if (error is CodedException codedException)
            {
                result = codedException.ResolvedErrorMessage;
            }

            return result;
        }

        private static string ConvertErrorToMessage(VeriStandException exception)
        {
            var errorMessage = exception.Message;
            if (!string.IsNullOrEmpty(exception.ResolvedErrorMessage))
            {
                // The exception message comes first and the resolved text follows on a new line.
                errorMessage = errorMessage + Environment.NewLine + exception.ResolvedErrorMessage;
            }

            switch ((ErrorCode)exception.Code)
            {
                case ErrorCode.UnmappedAlias:
                    {
                        // For these codes the result is built only from ResolvedErrorMessage, so
                        // the combined text from above is discarded.
                        errorMessage = ReplaceOrAppend(
                            exception.ResolvedErrorMessage,
                            Exceptions.UnmappedAliasMessage,
                            LocalizedExceptions.DeploymentError_UnmappedAliases);
                        break;
                    }
                case ErrorCode.WorkspaceIsNotValidActiveSystemDefinition:
                    {
                        errorMessage = ReplaceOrAppend(
                            exception.ResolvedErrorMessage,
                            Exceptions.TargetRunningConnectedToADifferentGatewayMessage,
                            LocalizedExceptions.TargetRunningConnectedToADifferentGatewayMessage);
                        break;
                    }
            }
            return errorMessage;
        }

        private static string ReplaceOrAppend(string source, string oldValue, string newValue)
        {
            // Example: source "A X", old "X", new "Y" gives "A Y"; with no "X" present Replace
            // returns an equal string, so the result is "A", a newline, then "Y".
            var result = source.Replace(oldValue, newValue);
            if (result == source)
            {
                result = result + Environment.NewLine + newValue;
            }
            return result;
        }

        public static Message ReportError(this Element element, string category, Element originatingSource, MessageDescriptor descriptor, Exception error)
        {
            // With no owner nothing is reported and null is returned, and the exception is never
            // converted.
            if (element.Owner != null)
            {
                var errorMessage = CovertErrorToMessage(error);
                return element.ReportError(category, originatingSource, descriptor, errorMessage);
            }
            return null;
        }

        public static Message ReportWarning(this Element element, string category, Element originatingSource, MessageDescriptor descriptor, Exception error)
        {
            if (element.Owner != null)
            {
                var errorMessage = CovertErrorToMessage(error);
                return element.ReportWarning(category, originatingSource, descriptor, errorMessage);
            }
            return null;
        }
    }
}
