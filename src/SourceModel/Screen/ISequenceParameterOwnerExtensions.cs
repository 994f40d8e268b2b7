/*
 * Reads the parameter declarations of a real-time sequence file and keeps the parameter components
 * of an owning visual model in step with them. A sequence is loaded into fresh
 * SequenceParameterModel objects, which are then added to the owner, used to replace its
 * parameters, compared against them, or turned into assignment infos for running the sequence.
 * File watcher events trigger a non-updating check on the host. Errors are never raised to callers
 * here; they are queued on the model's host as SequenceParameterException messages, each check
 * first clearing the owner's earlier messages of that category.
 */
using Microsoft.Win32.SafeHandles;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApi;
using NationalInstruments.VeriStand.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Contains extensions used by models that own sequence parameters
    /// in order to interface with sequence files.
    /// </summary>
    public static class SequenceExtensions
    {
        /// <summary>
        /// Creates a list of sequence parameters from the given sequence path.
        /// </summary>
        /// <param name="sequencePath">The path to the sequence.</param>
        /// <returns>A list of sequence parameters.</returns>
        public static IList<SequenceParameterModel> GetSequenceParameters(string sequencePath)
        {
            List<SequenceParameterModel> sequenceParameters = new List<SequenceParameterModel>();

            RealTimeSequence realTimeSequence;

            try
            {
                realTimeSequence = new RealTimeSequence(sequencePath);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                // A null result means the sequence could not be loaded; callers report this as the
                // sequence file not being found, unlike an empty list, which is a loaded sequence
                // with no parameters.
                return null;
            }

            if (realTimeSequence != null)
            {
                foreach (ParameterDeclaration parameter in realTimeSequence.Variables.Parameters.Variables)
                {
                    // One array parameter aborts the whole read; this throw is outside the try, so
                    // it reaches the caller, and the generic overload turns it into a reported
                    // error.
                    if (parameter.DataType == Data.DataType.Array)
                    {
                        throw new VeriStandException(1u, "Array types are not supported in sequences.");
                    }

                    SequenceParameterModel param = ConstructorSequenceParameterModel(parameter);
                    sequenceParameters.Add(param);
                }
            }

            return sequenceParameters;
        }

        private static SequenceParameterModel ConstructorSequenceParameterModel(ParameterDeclaration parameterIn)
        {
            // ParameterType must be set before ConstantValue, because its setter converts or
            // resets the constant value; reversing them would lose the file's default value.
            return new SequenceParameterModel
            {
                ParameterName = parameterIn.Identifier,
                ParameterType = SequenceManager.GetNITypeFromParameterType(parameterIn.DataType),
                ChannelValue = parameterIn.DefaultAssignment.Channel,
                ConstantValue = SequenceManager.GetValueFromDataValue(parameterIn.DefaultValue),
                ParameterMode = string.IsNullOrEmpty(parameterIn.DefaultAssignment.Channel) ? SequenceParameterMode.Constant : SequenceParameterMode.Channel
            };
        }

        internal static IList<SequenceParameterModel> GetSequenceParameters<T>(T model)
            where T : VisualModel, ISequenceParameterOwnerModel
        {
            IList<SequenceParameterModel> returnList;

            try
            {
                returnList = GetSequenceParameters(model.SequencePath);
            }
            catch (VeriStandException e)
            {
                // The error is reported later on the host at error-reporting priority, and null is
                // returned so callers treat it like a load failure.
                model.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
                {
                    model.ReportError(MessageType.SequenceParameterException, null, NationalInstruments.CommonModel.MessageDescriptor.Empty, e);
                }, "GetSequenceParameters");

                return null;
            }

            return returnList;
        }

        internal static void ClearParameters<T>(this T model)
            where T : VisualModel, ISequenceParameterOwnerModel
        {
            // Only SequenceParameterModel components are removed, leaving the owner's other
            // components in place.
            model.RemoveComponentsWhere(p => p is SequenceParameterModel);
            ClearParameterExceptions(model);
        }

        internal static void UpdateParametersFromPathChange<T>(this T model)
            where T : VisualModel, ISequenceParameterOwnerModel
        {
            // Queued before any error report later in this method, so stale parameter messages are
            // cleared first.
            ClearParameterExceptions(model);

            IList<SequenceParameterModel> parameters = GetSequenceParameters(model);

            if (parameters != null)
            {
                // Existing parameters are replaced only after a successful read, so a missing file
                // leaves the current parameters untouched.
                model.RemoveComponentsWhere(p => p is SequenceParameterModel);
                model.ComponentsAddRange(parameters);
            }
            else if (model.Host != null)
            {
                model.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
                {
                    model.ReportError(MessageType.SequenceParameterException, null, NationalInstruments.CommonModel.MessageDescriptor.Empty, LocalizedStrings.SequenceFileNotFound);
                }, "UpdateParametersFromPathChange");
            }
        }

        /// <summary>
        /// Gets the parameters from the file different from what is currently in the UI, reporting
        /// any mismatches. Additionally, parameters will be updated based on the <paramref name="update"/>
        /// variable, as well. 
        /// </summary>
        /// <returns>Returns true if the parameters in their current form do not match what is defined in the sequence file, false otherwise.</returns>
        internal static bool CheckParameters<T>(T model, bool update)
            where T : VisualModel, ISequenceParameterOwnerModel
        {
            bool sequenceParametersMismatch = false;
            // Snapshot of the UI parameters taken before any additions, so parameters added below
            // are not examined by the removal loop.
            List<SequenceParameterModel> parametersInUI = model.Components.OfType<SequenceParameterModel>().ToList();
            IList<SequenceParameterModel> fileParameters = GetSequenceParameters(model);

            if (fileParameters != null)
            {
                // Example: UI has A as Double and B as Int32, the file has A as String and C. A's
                // type differs, so with update it becomes String; C is added; B is removed below;
                // the result is true. Without update the loop stops at the first mismatch.
                foreach (SequenceParameterModel fileParameter in fileParameters)
                {
                    SequenceParameterModel matchingParameter = parametersInUI.Find(
                        sp => { return sp.ParameterName == fileParameter.ParameterName; });

                    if (matchingParameter == null)
                    {
                        sequenceParametersMismatch = true;

                        if (update)
                        {
                            model.ComponentsAddRange(new List<UIModel>() { fileParameter });
                        }
                        else
                        {
                            break;
                        }
                    }
                    else if (matchingParameter.ParameterType != fileParameter.ParameterType)
                    {
                        sequenceParametersMismatch = true;

                        if (update)
                        {
                            // Setting the type also converts the constant value to the new type,
                            // or resets it to the type's default if conversion fails.
                            matchingParameter.ParameterType = fileParameter.ParameterType;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // UI parameters whose names appear nowhere in the file are stale; with update each
                // is removed, otherwise the first one found is enough to flag a mismatch.
                foreach (SequenceParameterModel parameter in parametersInUI.Where(sp => fileParameters.All(fp => fp.ParameterName != sp.ParameterName)))
                {
                    sequenceParametersMismatch = true;

                    if (update)
                    {
                        model.RemoveComponentsWhere(p => p == parameter);
                    }
                    else
                    {
                        break;
                    }
                }

                if (model.Host != null)
                {
                    ClearParameterExceptions(model);

                    // A mismatch is only reported when nothing was updated; with update the
                    // parameters now match the file and no message is queued.
                    if (sequenceParametersMismatch && !update)
                    {
                        model.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
                        {
                            model.ReportError(MessageType.SequenceParameterException, null, NationalInstruments.CommonModel.MessageDescriptor.Empty, LocalizedStrings.SequenceParametersMismatch);
                        }, "CheckParameters");
                    }
                }

            }
            else
            {
                if (model.Host != null)
                {
                    ClearParameterExceptions(model);

                    model.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
                    {
                        model.ReportError(MessageType.SequenceParameterException, null, NationalInstruments.CommonModel.MessageDescriptor.Empty, LocalizedStrings.SequenceFileNotFound);
                    }, "CheckParameters");
                }
            }

            return sequenceParametersMismatch;
        }

        internal static void OnChanged<T>(this T model, object sender, FileSystemEventArgs e)
            where T : VisualModel, ISequenceParameterOwnerModel
        {
            ProcessFileEvent(model, sender);
        }

        internal static void OnRenamed<T>(this T model, object sender, RenamedEventArgs e)
            where T : VisualModel, ISequenceParameterOwnerModel
        {
            ProcessFileEvent(model, sender);
        }

        /// <summary>
        /// Events from a sender that is not a FileSystemWatcher are ignored.
        /// </summary>
        private static void ProcessFileEvent<T>(T model, object sender)
            where T : VisualModel, ISequenceParameterOwnerModel
        {
            FileSystemWatcher watcher = sender as FileSystemWatcher;

            if (watcher != null)
            {
                // Events are switched off until the queued check has run, so a burst of file
                // notifications does not queue repeated checks; the lambda switches them back on.
                watcher.EnableRaisingEvents = false;

                model.Host.BeginInvoke(PriorityGroups.SingleScreenUpdatePriority, () =>
                {
                    // Resolves to the model's own CheckParameters, which reports a mismatch
                    // without changing the parameters.
                    model.CheckParameters(false);
                    watcher.EnableRaisingEvents = true;
                }, "ProcessFileEvent");
            }
        }

        internal static void ClearParameterExceptions(this VisualModel model)
        {
            if (model.Host != null)
            {
                model.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority, () =>
                {
                    // Removes only SequenceParameterException messages reported by this model;
                    // other messages and other elements' messages stay.
                    model.MessageScope?.AllMessages.ClearMessageByCategoryAndReportingElement(MessageType.SequenceParameterException, model);
                }, "ClearParameterExceptions");
            }
        }

        /// <summary>
        /// Builds the name and value pairs used to run the sequence, in the file's parameter order,
        /// taking each value from the matching UI parameter.
        /// </summary>
        internal static SequenceParameterAssignmentInfo[] ConstructSequenceParameterInfos<T>(this T model)
            where T : VisualModel, ISequenceParameterOwnerModel
        {
            var sequenceParameters = GetSequenceParameters(model);

            //Null means that there is no sequence file found at the loading time. Empty list means the sequence does not have any sequence parameters.
            if (sequenceParameters == null)
            {
                return null;
            }
            if (sequenceParameters.Count == 0)
            {
                return new SequenceParameterAssignmentInfo[] { };
            }

            var parameterInfos = new List<SequenceParameterAssignmentInfo>();
            var activeSequenceParameters = model.Components.OfType<SequenceParameterModel>().ToList();

            foreach (var parameter in sequenceParameters)
            {
                var matchingActiveParam = activeSequenceParameters.FirstOrDefault(p => p.ParameterName.Equals(parameter.ParameterName));
                // Example: the file declares X as Double and the UI has X as Double, so X's
                // current value is used; if the UI lacks X or has it as String, the whole result
                // is null, as for a missing file.
                if (matchingActiveParam != null && matchingActiveParam.ParameterType == parameter.ParameterType)
                {
                    parameterInfos.Add(new SequenceParameterAssignmentInfo(matchingActiveParam.ParameterName, SequenceManager.GetSequenceValueFromTypedValue(matchingActiveParam)));
                }
                else
                {
                    return null;
                }
            }

            return parameterInfos.ToArray();
        }
    }
}
