/*
 * Runs, pauses, stops and watches real-time sequences on a gateway through stimulus profile
 * sessions, and remembers which deployed gateway session belongs to which sequence session name.
 * The name-to-session-Guid dictionary is loaded from the sequence Guid settings manager when the
 * service is built. It is updated each time a new session is deployed and written back after a run
 * and when the gateway starts disconnecting. Each public operation packs its arguments into a
 * gateway action args object and passes it, with a private overload of the same name, to
 * RunGatewayActionAsync; the private overload does the work and reports any result by writing into
 * that object. Until GatewayConnectionCompletedAsync has set the workspace, every operation either
 * does nothing or throws.
 */
namespace NationalInstruments.VeriStand.ServiceModel
{
    using NationalInstruments.Core;
    using NationalInstruments.Core.IO;
    using NationalInstruments.Hmi.Core;
    using NationalInstruments.Hmi.Core.Screen;
    using NationalInstruments.Hmi.Core.Services;
    using NationalInstruments.SourceModel;
    using NationalInstruments.VeriStand.ClientAPI;
    using NationalInstruments.VeriStand.Resources;
    using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApiUtilities;
    using NationalInstruments.VeriStand.SourceModel;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;

    using Guid = System.Guid;

    /// <summary>
    /// Service that wraps connection, start, stop, pause, and run functionality and supports sequence management.
    /// </summary>
    public class VeriStandSequenceService : BaseGatewayService, ISequenceService, IGatewayService
    {
        /// <summary>
        /// The current workspace connected
        /// </summary>
        private IWorkspace2 _workspaceInterface;

        /// <summary>
        /// The current gateway to which this service is connected. This should be set in the contructor.
        /// </summary>
        private readonly string _gateway;

        /// <summary>
        /// Holds a dictionary of sequence session names (control Guids) and sequence session Guids
        /// </summary>
        private readonly Dictionary<string, string> _controlGuidToSessionGuidDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandSequenceService"/> class.
        /// </summary>
        /// <param name="host">model that contains the ISequenceService.</param>
        /// <param name="gateway">The gateway to which this service is connected.</param>
        public VeriStandSequenceService(
            NationalInstruments.Composition.ICompositionHost host,
            string gateway)
            : base(host)
        {
            _gateway = gateway;

            Host.InvokeIfNecessary(
                () =>
                    {
                        // The dictionary is cleared before loading so that, after construction, it
                        // holds exactly the persisted pairs and nothing else.
                        _controlGuidToSessionGuidDictionary.Clear();
                        var sequenceGuidSettingsManager = SequenceGuidSettingsManager.GetSequenceGuidSettingsManager(Host);
                        // With no settings manager the dictionary starts empty, and the service
                        // only knows sessions that RunSequenceAsync deploys during this lifetime.
                        if (sequenceGuidSettingsManager != null)
                        {
                            foreach (var sequencePair in sequenceGuidSettingsManager.SequencePairs)
                            {
                                // The stored ControlGuid becomes the key that later calls match
                                // against the session name they are given, and GatewaySequenceId
                                // is the deployed session Guid used to find the session again.
                                _controlGuidToSessionGuidDictionary.Add(sequencePair.ControlGuid, sequencePair.GatewaySequenceId); 
                            }
                        }
                    },
                ".ctor");
        }

        /// <inheritdoc/>
        public Task OnConnectingAsync()
        {
            // The connecting, connected, disconnected, start and shutdown hooks need no work here;
            // only the disconnecting hook does.
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnConnectedAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnDisconnectingAsync()
        {
            // The save is queued while the dictionary still holds the latest deployed Guids, so
            // the constructor of a later instance can read them back.
            SaveSequenceDictionary();
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnDisconnectedAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task OnShutdownAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override Guid UniqueId { get { return new Guid("2752fd19-ac93-4778-9f50-60507d3225e3"); } }

        /// <summary>
        /// Maps a session name to a live sequence in two steps: the dictionary gives the deployed
        /// session Guid, and InterfaceUtilities looks that session up on this gateway. It returns
        /// null when the name is unknown, the session can no longer be found, or the session has no
        /// usable sequence name. Every other operation relies on this lookup, so a name never run
        /// through RunSequenceAsync, and never persisted, is never found.
        /// </summary>
        private ISequenceControl GetExistingSequenceControl(string sessionGuid)
        {
            if (_controlGuidToSessionGuidDictionary.ContainsKey(sessionGuid))
            {
                var stimulusSession = InterfaceUtilities.TheInstance.GetIStimulusProfileSession(_controlGuidToSessionGuidDictionary[sessionGuid], _gateway);
                if (stimulusSession == null)
                {
                    return null;
                }

                // Only the first sequence name is used; an empty list or an empty name gives null.
                var sequenceSessionName = stimulusSession.SequenceNames.FirstOrDefault();
                if (!string.IsNullOrEmpty(sequenceSessionName))
                {
                    return stimulusSession.get_Sequence(sequenceSessionName);
                }
            }

            return null;
        }

        /// <summary>
        /// Queues the write at high priority instead of running it inline, so callers return before
        /// the settings are touched.
        /// </summary>
        private void SaveSequenceDictionary()
        {
            // We want the most recently run sequence names and their guids to persist between sessions. 
            Host.BeginInvoke(
                AsyncTaskPriority.High,
                () =>
                {
                    var sequenceGuidManager = SequenceGuidSettingsManager.GetSequenceGuidSettingsManager(Host);
                    if (sequenceGuidManager == null)
                    {
                        return;
                    }
                    // The dictionary is read when the queued delegate runs, not when
                    // SaveSequenceDictionary is called, so changes made in between are saved too.
                    var sequencePairs = _controlGuidToSessionGuidDictionary.Select(
                            kvp =>
                                new SerializableSequenceGuidPairModel()
                                    {
                                        ControlGuid = kvp.Key,
                                        GatewaySequenceId = kvp.Value
                                    }).ToList();

                    // The pairs are set inside a named transaction and take effect on Commit.
                    using (var transaction = sequenceGuidManager.TransactionManager.BeginTransaction("set sequence ids"))
                    {
                        sequenceGuidManager.SetSequenceIds(sequencePairs.ToArray());
                        transaction.Commit();
                    }
                },
                "SaveSequenceDictionary");
        }

        /// <summary>
        /// Retrieves the active sequence time.
        /// </summary>
        /// <param name="sessionName">The sequence name.</param>
        /// <returns>The sequence time.</returns>
        public async Task<double> GetSequenceTimeAsync(string sessionName)
        {
            // NaN seeds the result, so it stays NaN when the gateway is disconnected, the
            // workspace is unset, or no sequence is found for the name.
            return await RunGatewayActionAsync(new DoubleParameterGatewayActionArgs<double, string>(double.NaN, sessionName), this.GetSequenceTimeAsync);
        }

        /// <summary>
        /// Writes the sequence time into ResultParameter instead of returning it, because the
        /// public wrapper reads the result from the args object.
        /// </summary>
        private Task GetSequenceTimeAsync(DoubleParameterGatewayActionArgs<double, string> parameters)
        {
            if (IsConnected && _workspaceInterface != null)
            {
                ISequenceControl sequenceControl = GetExistingSequenceControl(parameters.SecondParameter);
                if (sequenceControl != null)
                {
                    Error error;
                    // The time is stored before the error is checked, so ResultParameter is
                    // already set if ThrowIfError throws.
                    parameters.ResultParameter = sequenceControl.GetSequenceTime(out error);
                    ThrowIfError(error);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the current state of the sequence and checks in case it has changed during a disconnect/connect gateway event.
        /// </summary>
        /// <param name="sessionName">The sequence session name.</param>
        /// <param name="sequenceCompleteCallback">The callback that needs to run at the sequence complete.</param>
        /// <param name="sequenceStateChangeCallback">the callback that needs to run at the change of state.</param>
        public async Task GetSequenceStateAndReconnectIfNecessaryAsync(string sessionName, DOnSequenceComplete sequenceCompleteCallback, DOnSequenceStateChange sequenceStateChangeCallback)
        {
            await RunGatewayActionAsync(new TripleParameterGatewayActionArgs<string, DOnSequenceComplete, DOnSequenceStateChange>(sessionName, sequenceCompleteCallback, sequenceStateChangeCallback), this.GetSequenceStateAndReconnectIfNecessaryAsync);
        }

        /// <summary>
        /// Re-attaches callbacks to a sequence that may have kept running on the gateway while this
        /// client was disconnected. Only Waiting, Running and Paused sequences are re-attached; a
        /// sequence in any other state, or one not found, is left alone and no callback runs.
        /// </summary>
        private Task GetSequenceStateAndReconnectIfNecessaryAsync(TripleParameterGatewayActionArgs<string, DOnSequenceComplete, DOnSequenceStateChange> parameters)
        {
            if (IsConnected && _workspaceInterface != null)
            {
                string sessionName = parameters.FirstParameter;
                DOnSequenceComplete sequenceCompleteCallback = parameters.SecondParameter;
                DOnSequenceStateChange sequenceStateChangeCallback = parameters.ThirdParameter;

                ISequenceControl sequenceControl = GetExistingSequenceControl(sessionName);

                if (sequenceControl != null)
                {
                    // If the sequence is running, paused, or waiting, we want to be reconnected to the sequence for updating sequence state and sequence complete processes.
                    if (sequenceControl.State == SequenceState.Waiting
                        || sequenceControl.State == SequenceState.Running
                        || sequenceControl.State == SequenceState.Paused)
                    {
                        // The state change callback is called at once with the current state, so
                        // the caller sees the state without waiting for the next change. Each call
                        // then adds one more subscription, so two calls for the same name make
                        // each callback fire twice per event.
                        sequenceStateChangeCallback(this, new SequenceStateChangeEventArgs(sequenceControl.State, false));
                        sequenceControl.SequenceComplete += sequenceCompleteCallback;
                        sequenceControl.StateChange += sequenceStateChangeCallback;
                    }
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes sequence complete and state change callbacks from the control.
        /// </summary>
        /// <param name="sessionName">The sequence session name.</param>
        /// <param name="sequenceCompleteCallback">The callback that needs to be removed at the sequence complete.</param>
        /// <param name="sequenceStateChangeCallback">The callback that needs to be removed at the change of state.</param>
        public async Task DisconnectFromSequenceAsync(string sessionName, DOnSequenceComplete sequenceCompleteCallback, DOnSequenceStateChange sequenceStateChangeCallback)
        {
            await RunGatewayActionAsync(new TripleParameterGatewayActionArgs<string, DOnSequenceComplete, DOnSequenceStateChange>(sessionName, sequenceCompleteCallback, sequenceStateChangeCallback), this.DisconnectFromSequenceAsync);
        }

        private Task DisconnectFromSequenceAsync(TripleParameterGatewayActionArgs<string, DOnSequenceComplete, DOnSequenceStateChange> parameters)
        {
            // Only the workspace is checked, not IsConnected, so callbacks are still removed while
            // disconnected as long as the sequence can be found.
            if (_workspaceInterface != null)
            {
                string sessionName = parameters.FirstParameter;
                DOnSequenceComplete sequenceCompleteCallback = parameters.SecondParameter;
                DOnSequenceStateChange sequenceStateChangeCallback = parameters.ThirdParameter;

                ISequenceControl sequenceControl = GetExistingSequenceControl(sessionName);

                if (sequenceControl != null)
                {
                    sequenceControl.SequenceComplete -= sequenceCompleteCallback;
                    sequenceControl.StateChange -= sequenceStateChangeCallback;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the sequence.
        /// </summary>
        /// <param name="sequencePath">The identifier for the sequence to run.</param>
        /// <param name="target">The current target.</param>
        /// <param name="sessionName">The sequence session name.</param>
        /// <param name="parameterInfo">The list of values to pass as parameters to the sequence.</param>
        /// <param name="sequenceCompleteCallback">the callback that needs to run upon sequence complete.</param>
        /// <param name="sequenceStateChangeCallback">the callback that needs to run upon change in sequence state.</param>
        public async Task RunSequenceAsync(string sequencePath, string target, string sessionName, SequenceParameterAssignmentInfo[] parameterInfo, DOnSequenceComplete sequenceCompleteCallback, DOnSequenceStateChange sequenceStateChangeCallback)
        {
            await RunGatewayActionAsync(new SixParameterGatewayActionArgs<string, string, string, SequenceParameterAssignmentInfo[], DOnSequenceComplete, DOnSequenceStateChange>(sequencePath, target, sessionName, parameterInfo, sequenceCompleteCallback, sequenceStateChangeCallback), this.RunSequenceAsync);
        }

        /// <summary>
        /// Builds the call info, then either resumes a waiting sequence or deploys and runs a new
        /// stimulus profile session. It records the deployed session Guid under the session name
        /// and saves the dictionary. The call infos are built before the connection check, so a
        /// remote gateway packages the sequence even when the run then fails for being
        /// disconnected.
        /// </summary>
        private Task RunSequenceAsync(SixParameterGatewayActionArgs<string, string, string, SequenceParameterAssignmentInfo[], DOnSequenceComplete, DOnSequenceStateChange> parameters)
        {
            string sequencePath = parameters.FirstParameter;
            string tempFilePathLocation = string.Empty;
            string target = parameters.SecondParameter;
            string sequenceSessionName = parameters.ThirdParameter;
            SequenceParameterAssignmentInfo[] paramInfo = parameters.FourthParameter;
            DOnSequenceComplete sequenceCompleteCallback = parameters.FifthParameter;
            DOnSequenceStateChange sequenceStateChangeCallback = parameters.SixthParameter;

            // The same timeout is passed to both the local and the remote call info.
            const double StimulusProfileExecutionTimeout = 10000.0;

            SequenceCallInfo[] seqCallInfos;

            // A remote gateway cannot read the sequence from this machine's disk, so the sequence
            // is packaged into a zip distribution, and RemoteSequenceCallInfo is given the package
            // location.
            if (IsRemoteGateway)
            {
                try
                {
                    // A fresh Guid folder under the temp path keeps packages from separate runs
                    // apart.
                    tempFilePathLocation = LongPath.Combine(LongPath.GetTempPath(), Guid.NewGuid().ToString());
                    RealTimeSequenceUtilities.CreateSequenceZipDistribution(sequencePath, tempFilePathLocation);
                    seqCallInfos = new SequenceCallInfo[]
                              {
                                  new RemoteSequenceCallInfo(
                                      sequencePath,
                                      target,
                                      paramInfo,
                                      false,
                                      StimulusProfileExecutionTimeout,
                                      tempFilePathLocation)
                              };
                }
                catch (IOException)
                {
                    // The error dialog is only queued at dialog priority, so the exception below
                    // is thrown before the dialog appears.
                    Host.BeginInvoke(
                        PriorityGroups.DialogBoxPriority,
                        () =>
                        {
                            NIMessageBox.Show(null,
                                LocalizedStrings.RunSequenceFilePermissionsText + LongPath.GetTempPath(),
                                LocalizedStrings.RunSequenceFilePermissionsTitle, NIMessageBoxButton.OK, String.Empty,
                                String.Empty, String.Empty,
                                String.Empty, NIMessageBoxImage.Error);
                        },
                        "RunSequenceAsync");
                    // The IOException is replaced by a coded exception whose message names the
                    // temp path, matching the dialog text.
                    throw new CodedException(-307650, LocalizedStrings.RunSequenceFilePermissionsText + LongPath.GetTempPath());
                }
            }
            else
            {
                // A local gateway reads the sequence directly from the path, so no package or temp
                // folder is made.
                seqCallInfos = new SequenceCallInfo[]
                              {
                                  new SequenceCallInfo(
                                      sequencePath,
                                      target,
                                      paramInfo,
                                      false,
                                      StimulusProfileExecutionTimeout)
                              };
            }

            if (IsConnected && _workspaceInterface != null)
            {
                ISequenceControl sequenceControl = GetExistingSequenceControl(sequenceSessionName);

                // A sequence already deployed and Waiting is simply run again. No new session is
                // deployed, no callbacks are added, and the dictionary keeps its Guid.
                if (sequenceControl != null
                    && sequenceControl.State == SequenceState.Waiting)
                {
                    sequenceControl.Run(out Error sequenceError);
                    ThrowIfError(sequenceError);
                }
                else
                {
                    // Any other case, such as an unknown name or a finished sequence, deploys a
                    // new session built from the call infos under the session name.
                    var httpSession = InterfaceUtilities.TheInstance.GetIStimulusProfileSession(_gateway, sequenceSessionName, seqCallInfos, "RT Sequence");

                    // note: we are limited to one sequence per stimulus profile session
                    string curSeqName = httpSession.SequenceNames.FirstOrDefault();

                    // If the new session has no sequence name, nothing is deployed and the
                    // dictionary is unchanged, though it is still saved below.
                    if (curSeqName != null)
                    {
                        string httpSessionGuid;
                        try
                        {   
                            // sessionGuids persist even if user tries to run a sequence from two different controls.
                            httpSession.get_Sequence(curSeqName).StateChange += sequenceStateChangeCallback;
                            httpSession.get_Sequence(curSeqName).SequenceComplete += sequenceCompleteCallback;
                            // The callbacks are attached before Deploy, so state changes and
                            // completion raised during deployment or the run below already reach
                            // them.
                            httpSession.Deploy(true, out httpSessionGuid, out Error httpError);
                            ThrowIfError(httpError);
                            // Run is only called when the sequence is not already Running or
                            // Paused after Deploy, so an already active sequence is not run a
                            // second time.
                            if (httpSession.get_Sequence(curSeqName).State != SequenceState.Running &&
                                httpSession.get_Sequence(curSeqName).State != SequenceState.Paused)
                            {
                                httpSession.get_Sequence(curSeqName).Run(out httpError);
                                ThrowIfError(httpError);
                            }
                        }
                        catch (Exception e) when(ExceptionHelper.ShouldExceptionBeCaught(e))
                        {
                            // clean up state change & sequence complete hooks
                            httpSession.get_Sequence(curSeqName).StateChange -= sequenceStateChangeCallback;
                            httpSession.get_Sequence(curSeqName).SequenceComplete -= sequenceCompleteCallback;
                            // The bare throw keeps the original exception and stack. Exceptions
                            // rejected by ShouldExceptionBeCaught skip this block, so their
                            // callbacks stay attached.
                            throw;
                        }

                        // For example, a first run under name A stores A → G1. A later run of A
                        // after the sequence has left Waiting deploys again and overwrites A with
                        // the new Guid G2, so later lookups reach only the newest session.
                        if (_controlGuidToSessionGuidDictionary.ContainsKey(sequenceSessionName))
                        {
                            _controlGuidToSessionGuidDictionary[sequenceSessionName] = httpSessionGuid;
                        }
                        else
                        {
                            // remeber the deployed Guid for later access 
                            _controlGuidToSessionGuidDictionary.Add(sequenceSessionName, httpSessionGuid);
                        }
                    } 
                }

                // The save runs on every connected path, including the Waiting-resume path where
                // the dictionary did not change.
                SaveSequenceDictionary();
                // The temp package is removed only after the run has been started; the recursive
                // delete takes the folder and the zip inside it.
                if (IsRemoteGateway && !string.IsNullOrEmpty(tempFilePathLocation) &&
                    LongPathDirectory.Exists(tempFilePathLocation))
                {
                    LongPathDirectory.Delete(tempFilePathLocation, true);
                }
            }
            else
            {
                // Runs are refused while disconnected or before GatewayConnectionCompletedAsync
                // has set the workspace.
                throw new InvalidOperationException(LocalizedStrings.RunSequenceWhileDisconnected);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Pauses the sequence.
        /// </summary>
        /// <param name="sessionGuid">The session Guid.</param>
        public async Task PauseSequenceAsync(string sessionGuid)
        {
            // The argument is the session name used as the dictionary key, the same value
            // RunSequenceAsync received.
            await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<string>(sessionGuid), this.PauseSequenceAsync);
        }

        /// <summary>
        /// Unlike the read-only operations, pause throws when disconnected or when the sequence
        /// cannot be found, so the caller learns that nothing happened.
        /// </summary>
        private Task PauseSequenceAsync(SingleParameterGatewayActionArgs<string> parameters)
        {
            if (IsConnected && _workspaceInterface != null)
            {
                string sessionGuid = parameters.FirstParameter;

                ISequenceControl sequenceControl = GetExistingSequenceControl(sessionGuid);

            if (sequenceControl != null)
                {
                    // Pause is called in both the Running and the Paused state; in any other
                    // state, such as Waiting, the call does nothing and reports no error.
                    if (sequenceControl.State == SequenceState.Running || sequenceControl.State == SequenceState.Paused)
                    {
                        sequenceControl.Pause(out Error sequenceError);
                        ThrowIfError(sequenceError);
                    }
                }
                else
                {
                    throw new InvalidOperationException(LocalizedStrings.SequenceNotFoundStopPause);
                }
            }
            else
            {
                throw new InvalidOperationException(LocalizedStrings.RunSequenceWhileDisconnected);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the sequence.
        /// </summary>
        /// <param name="sessionGuid">The session Guid.</param>
        public async Task StopSequenceAsync(string sessionGuid)
        {
            // The argument is the dictionary key, as in PauseSequenceAsync.
            await RunGatewayActionAsync(new SingleParameterGatewayActionArgs<string>(sessionGuid), this.StopSequenceAsync);
        }

        /// <summary>
        /// Ends a Waiting, Running or Paused sequence, and throws in the same cases as
        /// PauseSequenceAsync; in any other state it does nothing.
        /// </summary>
        private Task StopSequenceAsync(SingleParameterGatewayActionArgs<string> parameters)
        {
            if (IsConnected && _workspaceInterface != null)
            {
                string sessionGuid = parameters.FirstParameter;

                ISequenceControl sequenceControl = GetExistingSequenceControl(sessionGuid);

                if (sequenceControl != null)
                {
                    if (sequenceControl.State == SequenceState.Running ||
                        sequenceControl.State == SequenceState.Paused || 
                        (sequenceControl.State == SequenceState.Waiting))
                    {
                        Error sequenceError;
                        // A Waiting sequence is aborted, and a Running or Paused one is stopped;
                        // both calls report through the same error variable, which is checked once
                        // afterwards.
                        if (sequenceControl.State == SequenceState.Waiting)
                        {
                            sequenceControl.Abort(out sequenceError);
                        }
                        else
                        {
                            sequenceControl.Stop(out sequenceError);
                        }

                        ThrowIfError(sequenceError);
                    }
                }
                else
                {
                    throw new InvalidOperationException(LocalizedStrings.SequenceNotFoundStopPause);
                }
            }
            else
            {
                throw new InvalidOperationException(LocalizedStrings.RunSequenceWhileDisconnected);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Called at the gateway connect complete.
        /// </summary>
        public Task GatewayConnectionCompletedAsync()
        {
           // This is the only assignment of the workspace in this class, so once a connection
           // completes it stays set and IsConnected alone decides whether operations run.
           _workspaceInterface = Host.GetGatewayProvider().WorkspaceInterface;

           return Task.CompletedTask;
        }
    }
}
