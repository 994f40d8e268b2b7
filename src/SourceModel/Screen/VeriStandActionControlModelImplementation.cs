using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using HmiLocalizedStrings = NationalInstruments.Hmi.Core.Resources.LocalizedStrings;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Represents the model for an action control.
    /// </summary>
    /// <typeparam name="TOwner">The type of the owner of this implementation.</typeparam>
    public class VeriStandActionControlModelImplementation<TOwner> : ActionControlModelImplementation<TOwner> where TOwner : VisualModel, IActionControlModel, ISequenceParameterOwnerModel
    {
        /// <summary>
        /// The run type that runs a sequence with parameters.
        /// </summary>
        private const int SequenceParametersRunType = 3;

        /// <summary>
        /// The target property symbol.
        /// </summary>
        public static readonly PropertySymbol TargetSymbol;

        /// <summary>
        /// The session GUID property symbol.
        /// </summary>
        public static readonly PropertySymbol SessionGuidSymbol;

        /// <summary>
        /// Initializes the property symbols with their default values.
        /// </summary>
        static VeriStandActionControlModelImplementation()
        {
            TargetSymbol = UIModel.ExposePropertySymbol<TOwner>("Target", "Controller");
            SessionGuidSymbol = UIModel.ExposePropertySymbol<TOwner>("SessionGuid", string.Empty);
        }

        /// <summary>
        /// Initializes an instance of the VeriStandActionControlModelImplementation class.
        /// </summary>
        /// <param name="owningModel">The owning model.</param>
        public VeriStandActionControlModelImplementation(TOwner owningModel) : base(owningModel)
        {

        }

        /// <summary>
        /// Gets or sets the run type for the action.
        /// </summary>
        public override int ActionRunType
        {
            get { return base.ActionRunType; }
            set
            {
                // The base value is written first, so the re-read below shows what the base
                // actually kept.
                base.ActionRunType = value;
                // Only a request for run type 3 touches parameters. Setting any other run type
                // leaves existing parameters as they are.
                if (value == SequenceParametersRunType)
                {
                    // If the base did not keep run type 3, the parameters are cleared rather than
                    // rebuilt.
                    if (ActionRunType == SequenceParametersRunType)
                    {
                        OwningModel.UpdateParametersFromPathChange();
                    }
                    else
                    {
                        OwningModel.ClearParameters();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the file to run when this action is invoked.
        /// </summary>
        public override string FilePath
        {
            get
            {
                // A null stored path reads as an empty string. Callers never see null here.
                if (OwningModel.ImmediateValueOrDefault<string>(ActionSymbol) == null)
                {
                    return string.Empty;
                }
                else if (OwningModel.Host == null)
                {
                    return OwningModel.ImmediateValueOrDefault<string>(ActionSymbol);
                }
                else
                {
                    return PathHelper.GetAbsolutePathFromPath(OwningModel.Host, OwningModel.ImmediateValueOrDefault<string>(ActionSymbol));
                }
            }
            set
            {
                // Paths inside the project are stored relative to it. The getter turns them back
                // into absolute paths when a host is present.
                string tempPath = PathHelper.GetRelativePathIfChildOfProject(OwningModel.Host, value);
                OwningModel.SetOrReplaceImmediateValue(ActionSymbol, tempPath);
                // The label follows the path only when it is bound to the action, the label
                // exists, the new path is non-empty and the conversion yields text. Otherwise the
                // label is left alone.
                if (IsLabelBoundToAction && OwningModel.ToPanelControl().Label != null && !string.IsNullOrEmpty(value))
                {
                    var resultLabel = ActionUtilities.ConvertActionToLabel(value);
                    if (!string.IsNullOrEmpty(resultLabel))
                    {
                        OwningModel.ToPanelControl().Label.Text = resultLabel;
                    }
                }
                // Clearing the path does not clear or rebuild parameters. Only a non-empty path
                // under run type 3 refreshes them.
                if (ActionRunType == SequenceParametersRunType && !string.IsNullOrEmpty(value))
                {
                    OwningModel.UpdateParametersFromPathChange();
                }
            }
        }

        /// <summary>
        /// Perform the policies that are executed after the model has been placed on the Panel. This generates a random GUID for the Session.
        /// </summary>
        public void Placed()
        {
            // The GUID is written inside a user-action transaction, so it is recorded like any
            // other edit.
            using (IActiveTransaction tx = OwningModel.TransactionManager.BeginTransaction("Set GUID", TransactionPurpose.UserAction))
            {
                SessionGuid = System.Guid.NewGuid().ToString();
                tx.Commit();
            }
        }

        /// <summary>
        /// Gets or sets the Target when this action is invoked.
        /// </summary>
        public string Target
        {
            get
            {
                return OwningModel.ImmediateValueOrDefault<string>(TargetSymbol);
            }
            set
            {
                OwningModel.SetOrReplaceImmediateValue(TargetSymbol, value);
            }
        }

        /// <summary>
        /// Gets or sets the SessionGuid when this action is invoked.
        /// </summary>
        public string SessionGuid
        {
            get
            {
                // Reading can write. An empty or missing stored value is replaced with a new GUID
                // before it is returned, so a session id is always non-empty.
                if (string.IsNullOrEmpty(OwningModel.ImmediateValueOrDefault<string>(SessionGuidSymbol)))
                {
                    SessionGuid = System.Guid.NewGuid().ToString();
                }
                return OwningModel.ImmediateValueOrDefault<string>(SessionGuidSymbol);
            }
            set
            {
                OwningModel.SetOrReplaceImmediateValue(SessionGuidSymbol, value);
            }
        }

        /// <summary>
        /// Calls the action that this model is attached to.
        /// </summary>
        /// <param name="file">The path of the VeriStand Sequence file that is about to run.</param>
        public override async Task CallActionAsync(string file)
        {
            // The run type is read once so that the branch taken and the checks below agree.
            var currentTaskType = ActionRunType;

            if (currentTaskType == SequenceParametersRunType)
            {
                // With run type 3, an empty file path reports a missing file and nothing is run or
                // built.
                if (string.IsNullOrEmpty(file))
                {
                    ReportError(HmiLocalizedStrings.NoFile);
                    return;
                }

                SequenceParameterAssignmentInfo[] parametersToSend = OwningModel.ConstructSequenceParameterInfos();

                // A null result means the parameters do not match the sequence. The mismatch is
                // queued on the host at error-reporting priority and the sequence is not started.
                if (parametersToSend == null)
                {
                    OwningModel.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                        () => OwningModel.ReportError(MessageType.SequenceParameterException, null,
                            NationalInstruments.CommonModel.MessageDescriptor.Empty,
                            LocalizedStrings.SequenceParametersMismatch),
                        "CallActionAsync");
                    return;
                }

                try
                {
                    ISequenceService seqService = OwningModel.Host.GetRunTimeService<ISequenceService>();
                    await seqService.RunSequenceAsync(file, Target, SessionGuid, parametersToSend, SequenceCompleteCallback,
                        SequenceStateChangeCallback);
                }
                catch (Exception exception)
                {
                    // Failures are mapped to user messages and not rethrown, so the parameter
                    // exceptions below are cleared after both success and failure.
                    OnFailure(exception, file);
                }
                OwningModel.ClearParameterExceptions();
            }
            else
            {
                await base.CallActionAsync(file);
            }

        }

        /// <summary>
        /// Passed to the sequence service as the state-change handler. State changes cause no
        /// action here.
        /// </summary>
        void SequenceStateChangeCallback(object sender, SequenceStateChangeEventArgs e)
        {
        }

        /// <summary>
        /// Passed to the sequence service as the completion handler. Completion causes no action
        /// here.
        /// </summary>
        void SequenceCompleteCallback(object sender, SequenceCompleteEventArgs e)
        {
        }

        /// <summary>
        /// Gets the type of the exposed property.
        /// </summary>
        /// <param name="identifier">The property to check if it is exposed.</param>
        /// <param name="propertyType">The output for the property type.</param>
        /// <returns>True if the propertyType was set properly.</returns>
        public override bool GetPropertyType(PropertySymbol identifier, out Type propertyType)
        {
            propertyType = null;
            switch (identifier.Name)
            {
                case "Target":
                    propertyType = typeof(string);
                    break;
                case "SessionGuid":
                    propertyType = typeof(string);
                    break;
                default:
                    // Unknown names go to the base, which sets the out value and the result.
                    return base.GetPropertyType(identifier, out propertyType);
            }
            return true;
        }

        /// <summary>
        /// Gets the default value of a property, and if there is no default value, resetValue will be null.
        /// </summary>
        /// <param name="identifier">The property to check if it has a default.</param>
        /// <param name="defaultValue">The default value of the property, or null if it does not exist.</param>
        /// <returns>True if there is a default value and ResetValue was changed to that default value, otherwise false.</returns>
        public override bool GetDefaultValue(PropertySymbol identifier, out object defaultValue)
        {
            defaultValue = null;
            switch (identifier.Name)
            {
                case "Target":
                    // Must stay equal to the "Controller" default given when the symbol is
                    // exposed.
                    defaultValue = "Controller";
                    break;
                case "SessionGuid":
                    // For SessionGuid the default is reported as null but the method still returns
                    // true.
                    break;
                default:
                    return base.GetDefaultValue(identifier, out defaultValue);
            }
            return true;
        }

        /// <summary>
        /// Resets sequence parameters owned by the model.
        /// </summary>
        public void ResetSequenceParameters()
        {
            OwningModel.UpdateParametersFromPathChange();
        }

        /// <summary>
        /// Checks ensures that the parameters in VeriStand and the HMI are up to date.
        /// If not updates them.
        /// </summary>
        /// <param name="update">Forces the function to update the parameters.</param>
        /// <returns>Returns a boolean wether or not there are errors in the parameters.</returns>
        public bool CheckParameters(bool update)
        {
            return OwningModel.CheckParameters(update);
        }

        private IDisposable AcquireReadLock()
        {
            return OwningModel.AcquireModelReadLock();
        }


        /// <summary>
        /// Used to handle exceptions when they colud happen when an action is invoked.
        /// </summary>
        /// <param name="e">The exception.</param>
        /// <param name="parameter">The parameter used when the action was invoked.</param>
        private void OnFailure(Exception e, object parameter)
        {
            // The model read lock is held only while errors are classified and queued. Each report
            // itself runs later through the host.
            using (AcquireReadLock())
            {
                // A null exception reports nothing.
                if (e != null)
                {
                    if (e is InvalidOperationException)
                    {
                        // Only this exact message text is passed through as the exception itself.
                        // Any other InvalidOperationException, including subclasses, is reported
                        // as a missing file.
                        if (e.Message.Equals("A sequence cannot be run while disconnected."))
                        {
                            ReportError(e);
                        }
                        else
                        {
                            ReportError(HmiLocalizedStrings.NoFile);
                        }
                    }
                    else if (e is FileNotFoundException)
                    {
                        ReportError(HmiLocalizedStrings.PathInvalid);
                    }
                    else if (e is Win32Exception)
                    {
                        // A Win32Exception with this exact text counts as an invalid path. Every
                        // other Win32Exception is blamed on the command arguments.
                        if (e.Message.Equals("The system cannot find the file specified"))
                        {
                            ReportError(HmiLocalizedStrings.PathInvalid);
                        }
                        else
                        {
                            ReportError(HmiLocalizedStrings.CommandArgsInvalid);
                        }
                    }
                    else if (e is ArgumentException)
                    {
                        ReportError(HmiLocalizedStrings.PathInvalidCharacters);
                    }
                    else if (e is UriFormatException)
                    {
                        ReportError(HmiLocalizedStrings.NoFile);
                    }
                    else
                    {
                        ReportError(e);
                    }
                }
            }
        }

        /// <summary>
        /// Both overloads queue the report on the host at error-reporting priority as a
        /// configuration exception, so callers do not block on it.
        /// </summary>
        private void ReportError(string messageString)
        {
            OwningModel.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                () => OwningModel.ReportError(MessageType.ConfigurationException, null,
                    NationalInstruments.CommonModel.MessageDescriptor.Empty, messageString),
                "ReportError");
        }

        private void ReportError(Exception ex)
        {
            OwningModel.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                () => OwningModel.ReportError(MessageType.ConfigurationException, null,
                    NationalInstruments.CommonModel.MessageDescriptor.Empty, ex),
                "ReportError");
        }
    }
}
