/*
 * Collects usage data about projects, deployments, system definitions and the model signal viewer,
 * and hands each record to CoreEventSource.Log.LogUsage with a key constant and its matching
 * identifier constant. Public entry points build a small dictionary keyed by one of the nested
 * enums (or by string for signal counts) and log it at once. Every deploy outcome goes through
 * LogDeployResultCeipData, so the result, error text and command always arrive as the same three
 * fields. System definition logging turns each target into a TargetData snapshot, and each of
 * those holds one ModelData per simulation model. The class keeps no mutable state between calls.
 */
using NationalInstruments;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.Tools.ModelSignalViewer;
using System;
using VeriStandException = NationalInstruments.VeriStand.DataTypes.VeriStandException;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Root = NationalInstruments.VeriStand.SystemDefinitionAPI.Root;

namespace NationalInstruments.VeriStand
{
    /// <summary>
    /// Contains helper methods for <see cref="CoreEventLog"/>.
    /// </summary>
    /// <remarks>
    /// Note: Do not add <see cref="System.Diagnostics.ConditionalAttribute"/>'s to methods in this class.
    /// We need the event log methods to be emitted in the release configuration as well.
    /// </remarks>
    public static class LogHelper
    {
        /// <summary>
        /// Each usage key is followed by the private identifier passed with it to LogUsage;
        /// ModelSignalViewerUpdateCountKey has no identifier because it only goes to
        /// RecordUsageCount.
        /// </summary>
        internal const string ProjectLoadCeipKey = "VERISTAND_PROJECT_LOAD";
        private const string ProjectLoadCeipIdentifier = "eL\\XZ^PUN_YYYLMcSYPK";
        internal const string LegacyProjectConversionCeipKey = "VERISTAND_PROJECT_CONVERSION";
        private const string LegacyProjectConversionCeipIdentifier = "eL\\XZ^PUN_YYYLMcJY]]OaZS^U";
        internal const string TemplateProjectUsageCeipKey = "VERISTAND_TEMPLATE";
        private const string TemplateProjectUsageCeipIdentifier = "eL\\XZ^PUNcLW_SKcL";
        internal const string SystemDefinitionCeipDataKey = "VERISTAND_SDF_CONTENTS";
        private const string SystemDefinitionCeipDataIdentifier = "eL\\XZ^PUNbKPRVXcLXcZ";
        /// <summary>
        /// ModelData appends this text to the model file extension when the model's full signal or
        /// parameter sections cannot be read, so a DLLPath ending in ".dll" is logged as ".dll -
        /// Failed to load".
        /// </summary>
        internal const string FailedToLoadMessage = "Failed to load";
        internal const string DeployResultsCeipDataKey = "VERISTAND_DEPLOY_RESULTS";
        private const string DeployResultsCeipDataIdentifier = "eL\\XZ^PUNSLZ[VcaL]dS^b";
        /// <summary>
        /// These two strings are the entry names of the signal counts dictionary, which is keyed by
        /// string rather than by one of the nested enums.
        /// </summary>
        private const string SystemSignalsKey = "system_signals";
        private const string WatchedSignalsKey = "watched_signals";
        internal const string ModelSignalViewerUpdateCountKey = "VERISTAND_SIGNAL_VIEWER_UPDATE_COUNT";
        internal const string ModelSignalViewerSignalCountsKey = "VERISTAND_SIGNAL_VIEWER_SIGNAL_COUNTS";
        private const string ModelSignalViewerSignalCountsUniqueIdentifier = "eL\\XZ^PUNbPQ]HVePOfL\\bPQ]HVRV_][]";
        internal const string ModelSignalViewerModelCountKey = "VERISTAND_SIGNAL_VIEWER_MODEL_COUNT";
        private const string ModelSignalViewerModelCountUniqueIdentifier = "eL\\XZ^PUNbPQ]HVePOfL\\\\VNTSM^\\Xc";

        /// <summary>
        /// Logs the specified message to the debug host on the UI thread.
        /// </summary>
        public static void LogUserMessage(this ICompositionHost host, IDebugMessage message)
        {
            // The work is scheduled through the ScheduledActivityManager, and the returned task
            // goes to IgnoreAwait instead of being awaited, so this method returns without waiting
            // for the message to be logged.
            host
                .GetSharedExportedValue<ScheduledActivityManager>()
                .RunUIActivityIfNecessaryAsync(
                    "LogMessage",
                    () =>
                    {
                        // The debug host is resolved inside the lambda, so it is looked up when
                        // the activity runs, not when LogUserMessage is called.
                        host.GetSharedExportedValue<IDebugHost>().LogMessage(message);
                    })
                .IgnoreAwait("LogUserMessage");
        }

        /// <summary>
        /// The compiler fills type with the caller's source file path and functionName with the
        /// calling member's name unless the caller passes them; the path is then cut down to the
        /// bare file name.
        /// </summary>
        public static void LogFunctionCall(this CoreEventLog log, [CallerFilePath]string type = null, [CallerMemberName]string functionName = null)
        {
            type = LongPath.GetFileNameWithoutExtension(type);
        }

        public static string GetFunctionCallMessage(string type, string functionName)
        {
            // Joins the two parts with a dot, so ("AliasCollection", "Add") gives
            // "AliasCollection.Add".
            return $"{type}.{functionName}";
        }

        public static void LogUsageDataForLoadProject(Project project)
        {
            // ScreensLocked is the inverse of EditMode: screens count as locked whenever the
            // project host's EditOperateHelper is not in edit mode.
            var logData = new Dictionary<ProjectLoadProperty, object>
            {
                { ProjectLoadProperty.ScreensLocked, !project.Host.GetSharedExportedValue<EditOperateHelper>().EditMode }
            };

            // The key and identifier are always passed as a pair; the project load key is never
            // logged with another identifier.
            CoreEventSource.Log.LogUsage(ProjectLoadCeipKey, logData, ProjectLoadCeipIdentifier);
        }

        public static void LogLegacyProjectConversion(bool hasProjectFile)
        {
            var logData = new Dictionary<LegacyProjectConversionProperty, object>
            {
                { LegacyProjectConversionProperty.HasProjectFile, hasProjectFile }
            };

            CoreEventSource.Log.LogUsage(LegacyProjectConversionCeipKey, logData, LegacyProjectConversionCeipIdentifier);
        }

        /// <summary>
        /// The title is stored exactly as received, with no check for null or empty text.
        /// </summary>
        public static void LogTemplateProjectUsage(string templateTitle)
        {
            var logData = new Dictionary<TemplateProjectUsageProperty, object>
            {
                { TemplateProjectUsageProperty.Title, templateTitle }
            };

            CoreEventSource.Log.LogUsage(TemplateProjectUsageCeipKey, logData, TemplateProjectUsageCeipIdentifier);
        }

        /// <summary>
        /// This method logs the system definition root node's data to CEIP's log session.
        /// </summary>
        /// <param name="root">The <see cref="Root"/> of a system definition.</param>
        public static void LogSystemDefinitionCeipData(this Root root)
        {
            // A missing root logs nothing at all instead of throwing, so callers may pass a
            // definition that has not been loaded.
            if (root == null)
            {
                return;
            }

            // Aliases are counted with GetAliasesList(true), the same call AliasCollection uses to
            // build its list.
            var logData = new Dictionary<SystemDefinitionCeipData, object>
            {
                { SystemDefinitionCeipData.AliasCount, root.GetAliases().GetAliasesList(true).Length }
            };

            // Only the length of the sources array becomes MappingCount; the destinations are
            // fetched only because the call needs both out parameters.
            string[] mappingSources, mappingDestinations;
            root.GetChannelMappings(out mappingSources, out mappingDestinations);
            logData.Add(SystemDefinitionCeipData.MappingCount, mappingSources.Length);

            // Each target is turned into a TargetData snapshot, and the resulting array is stored
            // as the Targets value.
            logData.Add(SystemDefinitionCeipData.Targets, root.GetTargets().GetTargetList()
                .Select(t => new TargetData(t)).ToArray());

            CoreEventSource.Log.LogUsage(SystemDefinitionCeipDataKey, logData, SystemDefinitionCeipDataIdentifier);
        }

        /// <summary>
        /// Logs that the deployment is not supported due to invalid license.
        /// </summary>
        public static void LogNoDeploymentLicense()
        {
            // Outcomes that do not come from the gateway pass an empty string for the error code,
            // as LogDeployResultCeipData documents.
            LogDeployResultCeipData(DeployResult.NoDeploymentLicense, "");
        }

        /// <summary>
        /// Logs that the deployment was cancelled when VeriStand attempted to save the definition.
        /// </summary>
        public static void LogDeployCanceledDuringSave()
        {
            LogDeployResultCeipData(DeployResult.CanceledDuringSave, "");
        }

        /// <summary>
        /// Logs that the deployment failed because the current gateway is not available.
        /// </summary>
        /// <param name="command">The command.</param>
        public static void LogDeployGatewayUnavailable(DeployCommand command = DeployCommand.Deploy)
        {
            // The command defaults to Deploy, so deploy callers can omit it and other operations
            // pass Undeploy, Connect or Disconnect.
            LogDeployResultCeipData(DeployResult.GatewayUnavailable, "", command);
        }

        /// <summary>
        /// Logs that the deployment failed because the current gateway does not contain a valid system definition.
        /// </summary>
        /// <param name="command">The command.</param>
        public static void LogDeploySystemDefinitionUnavailable(DeployCommand command = DeployCommand.Deploy)
        {
            LogDeployResultCeipData(DeployResult.SystemDefinitionUnavailable, "", command);
        }

        /// <summary>
        /// Logs that the deployment failed because the gateway system state was not valid to receive the deployment command.
        /// </summary>
        /// <param name="command">The command.</param>
        public static void LogDeploySystemStateNotReady(DeployCommand command = DeployCommand.Deploy)
        {
            LogDeployResultCeipData(DeployResult.SystemStateNotReadyForCommand, "", command);
        }

        /// <summary>
        /// Logs that the deployment failed because of an exception thrown by the gateway.
        /// </summary>
        /// <param name="exception">The exception from the failed deployment call.</param>
        /// <param name="command">The command.</param>
        public static void LogDeployFailedWithGatewayError(Exception exception, DeployCommand command = DeployCommand.Deploy)
        {
            // The exception is reduced to a single string first, so both overloads log the same
            // shape of record.
            LogDeployFailedWithGatewayError(GetErrorCodeOrMessageFromException(exception), command);
        }

        private static string GetErrorCodeOrMessageFromException(Exception exception)
        {
            // The exception message is the fallback text when the exception carries no code of
            // either known type.
            string errorCodeOrMessage = exception.Message;

            if (exception is VeriStandException codedException)
            {
                // The code is cast to int, so the logged text is its numeric value written with
                // invariant culture.
                errorCodeOrMessage = ((int)codedException.Code).ToString(CultureInfo.InvariantCulture);
            }

            // This test runs after the VeriStandException one, so if an exception matches both
            // types its CodedException code is the one logged.
            if (exception is CodedException ceipException)
            {
                errorCodeOrMessage = ceipException.Code.ToString(CultureInfo.InvariantCulture);
            }

            return errorCodeOrMessage;
        }

        /// <summary>
        /// Logs that the deployment failed because of an exception thrown by the gateway.
        /// </summary>
        /// <param name="errorCodeOrMessage">The error code or message received from the gateway.</param>
        /// <param name="command">The command.</param>
        public static void LogDeployFailedWithGatewayError(string errorCodeOrMessage, DeployCommand command = DeployCommand.Deploy)
        {
            LogDeployResultCeipData(DeployResult.GatewayError, errorCodeOrMessage, command);
        }

        /// <summary>
        /// Logs that the deployment succeeded.
        /// </summary>
        /// <param name="command">The command.</param>
        public static void LogDeploySucceeded(DeployCommand command = DeployCommand.Deploy)
        {
            LogDeployResultCeipData(DeployResult.Success, "", command);
        }

        /// <summary>
        /// Logs the result of Deploy to the CEIP log.
        /// </summary>
        /// <param name="deployResult">They deploy result.</param>
        /// <param name="errorCodeOrMessage">
        /// The error code or message received from the gateway, or empty string if <paramref name="deployResult"/> is
        /// not set to <see cref="DeployResult.GatewayError"/>.
        /// </param>
        /// <param name="command">The command.</param>
        internal static void LogDeployResultCeipData(DeployResult deployResult, string errorCodeOrMessage = "", DeployCommand command = DeployCommand.Deploy)
        {
            // Result and Command are stored as enum member names; for example GatewayUnavailable
            // with DeployCommand.Connect logs "GatewayUnavailable", an empty error code and
            // "Connect".
            var logData = new Dictionary<DeployCeipData, object>
            {
                 { DeployCeipData.Result, deployResult.ToString() },
                 { DeployCeipData.ErrorCode, errorCodeOrMessage },
                 { DeployCeipData.Command, command.ToString()  }
            };

            CoreEventSource.Log.LogUsage(DeployResultsCeipDataKey, logData, DeployResultsCeipDataIdentifier);
        }

        internal static void LogModelSignalViewerCeipInformation(ICollection<ModelSignalRowModel> watchedSignals, ICompositionHost host)
        {
            // The update count is bumped on every call, before any counts are gathered.
            CoreEventSource.Log.RecordUsageCount(ModelSignalViewerUpdateCountKey);
            int modelCount, totalSignalCount;
            // Both counts come from the active system definition, not from the rows the viewer is
            // showing.
            GetTotalSignalAndModelCount(host, out modelCount, out totalSignalCount);

            // SystemSignalsKey holds the number of signals across all models, while
            // WatchedSignalsKey holds only the rows passed in by the caller.
            CoreEventSource.Log.LogUsage(ModelSignalViewerSignalCountsKey, new Dictionary<string, int>()
            {
                { SystemSignalsKey, totalSignalCount },
                { WatchedSignalsKey, watchedSignals.Count }
            }, ModelSignalViewerSignalCountsUniqueIdentifier);

            // The model count is logged as a bare integer rather than as a dictionary.
            CoreEventSource.Log.LogUsage(ModelSignalViewerModelCountKey, modelCount, ModelSignalViewerModelCountUniqueIdentifier);
        }

        private static void GetTotalSignalAndModelCount(ICompositionHost host, out int modelCount, out int totalSignalCount)
        {
            // Both counts start at zero so they are still valid when there are no targets or no
            // active definition.
            totalSignalCount = 0;
            modelCount = 0;
            // The null-conditional stops the whole chain when no system definition is active, so
            // targets is null and both counts stay zero.
            var targets = host.GetActiveSystemDefinition()?.Root.GetTargets().GetTargetList();
            if (targets != null)
            {
                foreach (var target in targets)
                {
                    // Every model adds to modelCount, whether or not its signals can be read
                    // below.
                    var simulationModels = target.GetSimulationModels().GetModels().GetModels();
                    modelCount += simulationModels.Length;
                    foreach (var model in simulationModels)
                    {
                        // A model without a readable all-signals section adds nothing to
                        // totalSignalCount; with targets of 3 and 2 models where one fails,
                        // modelCount is 5 and only four models add signals.
                        if (SignalTreeViewUtilities.TryGetSectionWithAllSignals(model, out ModelSignals modelSignalSection))
                        {
                            totalSignalCount += modelSignalSection.GetSignals(true).Length;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys of the dictionary built in LogDeployResultCeipData.
        /// </summary>
        internal enum DeployCeipData
        {
            Result,
            ErrorCode,
            Command
        }

        /// <summary>
        /// This enum must be public because public methods such as LogDeploySucceeded take it as a
        /// parameter; the other nested enums stay internal.
        /// </summary>
        public enum DeployCommand
        {
            Deploy,
            Undeploy,
            Connect,
            Disconnect
        }

        /// <summary>
        /// The member name, not its number, is logged, since LogDeployResultCeipData stores
        /// deployResult.ToString().
        /// </summary>
        internal enum DeployResult
        {
            Success,
            NoDeploymentLicense,
            CanceledDuringSave,
            GatewayError,
            GatewayUnavailable,
            SystemDefinitionUnavailable,
            SystemStateNotReadyForCommand
        }

        internal enum LegacyProjectConversionProperty
        {
            HasProjectFile
        }

        internal enum ProjectLoadProperty
        {
            ScreensLocked
        }

        internal enum SystemDefinitionCeipData
        {
            AliasCount,
            MappingCount,
            Targets
        }

        internal enum TemplateProjectUsageProperty
        {
            Title
        }

        /// <summary>
        /// Snapshot of one target's operating system, custom device types, channel counts and
        /// models, with value equality that compares the array fields element by element.
        /// </summary>
        internal struct TargetData : IEquatable<TargetData>
        {
            public string OS;
            public string[] CustomDeviceTypeGuids;
            public int CustomDeviceChannelCount;
            public int IOChannelCount;
            public int AlarmCount;
            public int UserChannelCount;
            public int FormulaCount;
            public int MaximumCount;
            public int MinimumCount;
            public int LowpassFilterCount;
            public int PeakAndValleyCount;
            public int AccelerationCount;
            public int AverageCount;
            public int ConditionalCount;
            public ModelData[] Models;

            /// <summary>
            /// A new instance is built on every access; the arrays are empty rather than null, so
            /// Equals and SequenceEqual can run on it, and every count is zero.
            /// </summary>
            public static TargetData Default =>
                new TargetData
                {
                    OS = "Windows",
                    CustomDeviceTypeGuids = new string[0],
                    Models = new ModelData[0]
                };

            public TargetData(Target target)
            {
                OS = target.OperatingSystem;
                var customDevices = target.GetCustomDevices();
                // GUIDs keep the order of the custom device list, and Equals compares them in
                // order, so the same devices listed in another order are unequal.
                var customDeviceGuids = customDevices.GetCustomDeviceList().Select(cd => cd.TypeGUID);
                CustomDeviceTypeGuids = customDeviceGuids.ToArray();
                CustomDeviceChannelCount = customDevices.GetDescendantChannels().Count();
                IOChannelCount = target.GetHardware().GetDescendantChannels().Count();
                AlarmCount = target.GetAlarms().GetAlarmList(true).Length;
                UserChannelCount = target.GetUserChannels().GetUserChannelList(true).Length;

                // Each calculated channel is downcast to its concrete type before counting; a
                // channel matching none of the eight types below is counted nowhere, so 2 formulas
                // and 1 average give FormulaCount 2, AverageCount 1 and zeros elsewhere.
                var calcChannels = target.GetCalculatedChannels().GetDescendantChannels().OfType<CalculatedChannel>().Select(c => c.Downcast()).ToArray();
                FormulaCount = calcChannels.OfType<Formula>().Count();
                MaximumCount = calcChannels.OfType<Maximum>().Count();
                MinimumCount = calcChannels.OfType<Minimum>().Count();
                LowpassFilterCount = calcChannels.OfType<LowpassFilter>().Count();
                PeakAndValleyCount = calcChannels.OfType<PeakAndValley>().Count();
                AccelerationCount = calcChannels.OfType<Acceleration>().Count();
                AverageCount = calcChannels.OfType<Average>().Count();
                ConditionalCount = calcChannels.OfType<Conditional>().Count();

                // One ModelData is built per simulation model, in the order the target returns
                // them.
                Models = target.GetSimulationModels().GetModels().GetModels().Select(m => new ModelData(m)).ToArray();
            }

            public bool Equals(TargetData other)
            {
                // Both array comparisons depend on order, and Models are compared through
                // ModelData.Equals element by element.
                return OS == other.OS &&
                    CustomDeviceTypeGuids.SequenceEqual(other.CustomDeviceTypeGuids) &&
                    CustomDeviceChannelCount == other.CustomDeviceChannelCount &&
                    IOChannelCount == other.IOChannelCount &&
                    AlarmCount == other.AlarmCount &&
                    UserChannelCount == other.UserChannelCount &&
                    FormulaCount == other.FormulaCount &&
                    MaximumCount == other.MaximumCount &&
                    MinimumCount == other.MinimumCount &&
                    LowpassFilterCount == other.LowpassFilterCount &&
                    PeakAndValleyCount == other.PeakAndValleyCount &&
                    AccelerationCount == other.AccelerationCount &&
                    AverageCount == other.AverageCount &&
                    ConditionalCount == other.ConditionalCount &&
                    Models.SequenceEqual(other.Models);
            }

            public static bool operator ==(TargetData left, TargetData right) => left.Equals(right);

            public static bool operator !=(TargetData left, TargetData right) => !left.Equals(right);

            public override bool Equals(object obj)
            {
                // Only a boxed TargetData passes this test; any other type, including a ModelData,
                // returns false.
                if (obj == null || obj.GetType() != typeof(TargetData))
                {
                    return false;
                }
                return Equals((TargetData)obj);
            }

            public override int GetHashCode()
            {
                return HashCodeHelper.CombineHashCodes(
                    Models.GetHashCode(),
                    CustomDeviceTypeGuids.GetHashCode(),
                    OS.GetHashCode(),
                    CustomDeviceChannelCount,
                    IOChannelCount,
                    AlarmCount,
                    UserChannelCount,
                    FormulaCount,
                    MaximumCount,
                    MinimumCount,
                    LowpassFilterCount,
                    PeakAndValleyCount,
                    AccelerationCount,
                    AverageCount,
                    ConditionalCount);
            }
        }

        /// <summary>
        /// Counts of one model's inports, outports, imported and total signals and parameters, plus
        /// its model file extension.
        /// </summary>
        internal struct ModelData : IEquatable<ModelData>
        {
            public int InputCount;
            public int OutputCount;
            public int ImportedSignalCount;
            public int ImportedParameterCount;
            public int TotalSignalCount;
            public int TotalParameterCount;
            public string ModelFileType;

            public ModelData(Model model)
            {
                // The imported counts sit outside the try below, so an exception from these
                // sections is not caught here.
                InputCount = model.GetInportsSection().GetInports(true).Length;
                OutputCount = model.GetOutportsSection().GetOutports(true).Length;
                ImportedSignalCount = model.GetSignalsSection().GetSignals(true).Length;
                ImportedParameterCount = model.GetParametersSection().GetParameters(true).Length;

                // The totals and file type are read together, so one failure resets all three to
                // the fallback values.
                try
                {
                    TotalSignalCount = model.GetSectionWithAllSignals().GetSignals(true).Length;
                    TotalParameterCount = model.GetSectionWithAllParameters().GetParameters(true).Length;
                    ModelFileType = LongPath.GetExtension(model.DLLPath.Path);
                }
                catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
                {
                    // For a model whose full signal section throws a caught exception,
                    // TotalSignalCount and TotalParameterCount are 0 and ModelFileType becomes the
                    // extension plus " - Failed to load".
                    TotalSignalCount = 0;
                    TotalParameterCount = 0;
                    ModelFileType = LongPath.GetExtension(model.DLLPath.Path) + " - " + FailedToLoadMessage;
                }
            }

            public bool Equals(ModelData other)
            {
                // All seven fields must match; the ModelFileType test is an ordinal string
                // comparison, so ".DLL" and ".dll" differ.
                return InputCount == other.InputCount &&
                    OutputCount == other.OutputCount &&
                    ImportedSignalCount == other.ImportedSignalCount &&
                    ImportedParameterCount == other.ImportedParameterCount &&
                    TotalSignalCount == other.TotalSignalCount &&
                    TotalParameterCount == other.TotalParameterCount &&
                    ModelFileType == other.ModelFileType;
            }

            public static bool operator ==(ModelData left, ModelData right) => left.Equals(right);

            public static bool operator !=(ModelData left, ModelData right) => !left.Equals(right);

            public override bool Equals(object obj)
            {
                // Only a boxed ModelData passes this test; any other type returns false.
                if (obj == null || obj.GetType() != typeof(ModelData))
                {
                    return false;
                }

                return Equals((ModelData)obj);
            }

            public override int GetHashCode()
            {
                return HashCodeHelper.CombineHashCodes(
                    ModelFileType.GetHashCode(),
                    InputCount,
                    OutputCount,
                    ImportedSignalCount,
                    ImportedParameterCount,
                    TotalSignalCount,
                    TotalParameterCount);
            }
        }
    }
}
