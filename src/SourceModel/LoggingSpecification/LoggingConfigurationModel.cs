using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using NationalInstruments.CommonModel;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.Restricted;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.Design.LoggingSpecification;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApiUtilities;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.Internal;
using ActivityResourceAffinities = NationalInstruments.Core.ActivityResourceAffinities;
using BasicActivity = NationalInstruments.Core.BasicActivity;
using VeriStandException = NationalInstruments.VeriStand.DataTypes.VeriStandException;
using VeriStandHelper = NationalInstruments.VeriStand.ServiceModel.VeriStandHelper;

namespace NationalInstruments.VeriStand.SourceModel.LoggingSpecification
{
    /// <summary>
    /// This class is a UI implementation of the logging configuration model.
    /// </summary>
    public sealed class LoggingConfigurationModel : LayoutControlModel, IServiceScope, IQueryService, INotifyPropertyChanged, IUIModelNameableService, IDataEngineStateChangeObserver
    {
        private const string ElementName = "LoggingConfigurationModel";

        /// <summary>
        /// This is null until a gateway connection exists. It is refreshed in OnConnectedAsync.
        /// </summary>
        private IVeriStandLoggingService _loggingService;
        /// <summary>
        /// This stays empty until the first successful setup, so early state callbacks compare
        /// against an empty name.
        /// </summary>
        private string _currentLoggingSessionName = string.Empty;
        private LoggingConfigurationState _loggingConfigurationState = LoggingConfigurationState.Stopped;
        /// <summary>
        /// Maps a channel path to its calibration coefficients. It is refilled at each start and
        /// read when channel properties are built.
        /// </summary>
        private readonly Dictionary<string, double[]> _channelCalibrationDictionary = new Dictionary<string, double[]>();

        /// <summary>
        /// Symbol that represents the base log file path property.
        /// </summary>
        public static readonly PropertySymbol BaseLogFilePathSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(BaseLogFilePathName, "Logs");

        /// <summary>
        /// Symbol that represents the log file name property.
        /// </summary>
        public static readonly PropertySymbol LogFileNameSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(LogFileNameName, @"{Specification Name}\{Year}\{Month}\{Day}\Log File_{Year}_{Month}_{Day}_{Hour}_{Minute}_{Second}.tdms");

        /// <summary>
        /// Symbol that represents the log file type property.
        /// </summary>
        public static readonly PropertySymbol LogFileTypeSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(LogFileTypeName, LoggingConfigurationFileType.TDMS);

        /// <summary>
        /// Symbol that represents the file conflict option property property.
        /// </summary>
        public static readonly PropertySymbol FileConflictOperationSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(FileConflictOperationName, FileConflictOperation.Rename);

        /// <summary>
        /// Symbol that represents the log file description property.
        /// </summary>
        public static readonly PropertySymbol LogFileDescriptionSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(LogFileDescriptionName, string.Empty);

        /// <summary>
        /// Symbol that represents the apply root properties to groups property.
        /// </summary>
        public static readonly PropertySymbol ApplyRootPropertiesToGroupsSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(ApplyRootPropertiesToGroupsName, false);

        /// <summary>
        /// Symbol that represents the time channel name property.
        /// </summary>
        public static readonly PropertySymbol TimeChannelNameSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(TimeChannelNameName, string.Empty);

        /// <summary>
        /// Symbol that represents the log time channel type property.
        /// </summary>
        public static readonly PropertySymbol LogTimeChannelTypeSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(LogTimeChannelTypeName, TimeChannelOptions.Timestamp);

        /// <summary>
        /// Symbol that represents the stop logging on data loss property.
        /// </summary>
        public static readonly PropertySymbol StopLoggingOnDataLossSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(StopLoggingOnDataLossName, false);

        /// <summary>
        /// Symbol that represents the custom rate property.
        /// </summary>
        public static readonly PropertySymbol CustomRateSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(CustomRateName, 500.0);

        /// <summary>
        /// Symbol that represents the use target rate property.
        /// </summary>
        public static readonly PropertySymbol UseTargetRateSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(UseTargetRateName, true);

        /// <summary>
        /// Symbol that represents the segment files on size property.
        /// </summary>
        public static readonly PropertySymbol SegmentFilesOnSizeSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(SegmentFilesOnSizeName, false);

        /// <summary>
        /// Symbol that represents the max segmented files property.
        /// </summary>
        public static readonly PropertySymbol MaxSegmentedFilesSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(MaxSegmentedFilesName, -1);

        /// <summary>
        /// Symbol that represents the segment file size property.
        /// </summary>
        public static readonly PropertySymbol SegmentSizeSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(SegmentSizeName, 500UL);

        /// <summary>
        /// Symbol that represents the segment files on condition property.
        /// </summary>
        public static readonly PropertySymbol SegmentFilesOnTriggerSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(SegmentFilesOnTriggerName, true);

        /// <summary>
        /// Symbol that represents the log files retriggerable property.
        /// </summary>
        public static readonly PropertySymbol LogFileRetriggerableSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(LogFileRetriggerableName, true);

        /// <summary>
        /// Symbol that represents the pretrigger duration property.
        /// </summary>
        public static readonly PropertySymbol PreTriggerDurationSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(PreTriggerDurationName, 0.0);

        /// <summary>
        /// Symbol that represents the posttrigger duration property.
        /// </summary>
        public static readonly PropertySymbol PostTriggerDurationSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(PostTriggerDurationName, 0.0);

        /// <summary>
        /// Symbol that represents the start trigger type property.
        /// </summary>
        public static readonly PropertySymbol StartTriggerTypeSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(StartTriggerTypeName, LoggingStartTriggerType.StartImmediately);

        /// <summary>
        /// Symbol that represents the stop trigger type property.
        /// </summary>
        public static readonly PropertySymbol StopTriggerTypeSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(StopTriggerTypeName, LoggingStopTriggerType.LogIndefinitely);

        /// <summary>
        /// Symbol that represents the stop trigger formula property.
        /// </summary>
        public static readonly PropertySymbol StopTriggerFormulaSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(StopTriggerFormulaName, string.Empty);

        /// <summary>
        /// Symbol that represents the stop duration property.
        /// </summary>
        public static readonly PropertySymbol StopDurationSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(StopDurationName, 0.0);

        /// <summary>
        /// Symbol that represents the start trigger formula property.
        /// </summary>
        public static readonly PropertySymbol StartTriggerFormulaSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(StartTriggerFormulaName, string.Empty);

        /// <summary>
        /// Symbol that represents the post processing action property.
        /// </summary>
        public static readonly PropertySymbol PostProcessingActionSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(PostProcessingActionName, PostProcessingAction.None);

        /// <summary>
        /// Symbol that represents the command line script property.
        /// </summary>
        public static readonly PropertySymbol CommandLineScriptSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(CommandLineScriptName, string.Empty);

        /// <summary>
        /// Symbol that represents the run VB script property.
        /// </summary>
        public static readonly PropertySymbol RunVbScriptScriptSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(RunVbScriptName, false);

        /// <summary>
        /// Symbol that represents the VB script path property.
        /// </summary>
        public static readonly PropertySymbol VbScriptPathSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(VbScriptPathName, string.Empty);

        /// <summary>
        /// Symbol that represents the report template path property.
        /// </summary>
        public static readonly PropertySymbol ReportTemplatePathSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(ReportTemplatePathName, string.Empty);

        /// <summary>
        /// Symbol that represents the report export name property.
        /// </summary>
        public static readonly PropertySymbol ReportExportNameSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(ReportExportNameName, "LogReport.pdf");

        /// <summary>
        /// Symbol that represents the diadem report generation property.
        /// </summary>
        public static readonly PropertySymbol DiademReportTypeSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(DiademReportTypeName, DiademReportOption.DoNotGenerate);

        /// <summary>
        /// Symbol that represents the diadem data plugin property.
        /// </summary>
        public static readonly PropertySymbol DiademDataPluginSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(DiademDataPluginName, SourceModel.LoggingSpecification.DiademDataPlugin.CSV);

        /// <summary>
        /// Symbol that represents the diadem results file name property.
        /// </summary>
        public static readonly PropertySymbol DiademResultsFileNameSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(DiademResultsFileNameName, "LogData.csv");

        /// <summary>
        /// Symbol that represents the log diadem results to file property.
        /// </summary>
        public static readonly PropertySymbol LogDiademResultsToFileSymbol =
            ExposePropertySymbol<LoggingConfigurationModel>(LogDiademResultsToFileName, false);

        /// <summary>
        /// Defines the Base Log File Path property
        /// </summary>
        public const string BaseLogFilePathName = "BaseLogFilePath";

        /// <summary>
        /// Defines the Log File Name property
        /// </summary>
        public const string LogFileNameName = "LogFileName";

        /// <summary>
        /// Defines the Log File Type property
        /// </summary>
        public const string LogFileTypeName = "LogFileType";

        /// <summary>
        /// Defines the File Conflict Operation property
        /// </summary>
        public const string FileConflictOperationName = "FileConflictOperation";

        /// <summary>
        /// Defines the Log File Description property
        /// </summary>
        public const string LogFileDescriptionName = "LogFileDescription";

        /// <summary>
        /// Defines the Apply Root Properties To Groups property
        /// </summary>
        public const string ApplyRootPropertiesToGroupsName = "ApplyRootPropertiesToGroups";

        /// <summary>
        /// Defines the Time Channel Name property
        /// </summary>
        public const string TimeChannelNameName = "TimeChannelName";

        /// <summary>
        /// Defines the Log Time Channel Type property
        /// </summary>
        public const string LogTimeChannelTypeName = "LogTimeChannelType";

        /// <summary>
        /// Defines the Stop Logging On Data Loss property
        /// </summary>
        public const string StopLoggingOnDataLossName = "StopLoggingOnDataLoss";

        /// <summary>
        /// Defines the Use Target Rate property
        /// </summary>
        public const string UseTargetRateName = "UseTargetRate";

        /// <summary>
        /// Defines the Custom Rate property
        /// </summary>
        public const string CustomRateName = "CustomRate";

        /// <summary>
        /// Defines the Segment Size property
        /// </summary>
        public const string SegmentSizeName = "SegmentSize";

        /// <summary>
        /// Defines the Segment Files On Size property
        /// </summary>
        public const string SegmentFilesOnSizeName = "SegmentFilesOnSize";

        /// <summary>
        /// Defines the Max Segmented Files property
        /// </summary>
        public const string MaxSegmentedFilesName = "MaxSegmentedFiles";

        /// <summary>
        /// Defines the Segment Files On Trigger property
        /// </summary>
        public const string SegmentFilesOnTriggerName = "SegmentFilesOnTrigger";

        /// <summary>
        /// Defines the Log File Retriggerable property
        /// </summary>
        public const string LogFileRetriggerableName = "LogFileRetriggerable";

        /// <summary>
        /// Defines the Pretrigger Duration property
        /// </summary>
        public const string PreTriggerDurationName = "PreTriggerDuration";

        /// <summary>
        /// Defines the Posttrigger Duration property
        /// </summary>
        public const string PostTriggerDurationName = "PostTriggerDuration";

        /// <summary>
        /// Defines the Start Trigger Type property
        /// </summary>
        public const string StartTriggerTypeName = "StartTriggerType";

        /// <summary>
        /// Defines the Stop Trigger Type property
        /// </summary>
        public const string StopTriggerTypeName = "StopTriggerType";

        /// <summary>
        /// Defines the Stop Duration property
        /// </summary>
        public const string StopDurationName = "StopDuration";

        /// <summary>
        /// Defines the Stop Trigger Formula property
        /// </summary>
        public const string StopTriggerFormulaName = "StopTriggerFormula";

        /// <summary>
        /// Defines the Start Trigger Formula property
        /// </summary>
        public const string StartTriggerFormulaName = "StartTriggerFormula";

        /// <summary>
        /// Defines the Post Processing Action property
        /// </summary>
        public const string PostProcessingActionName = "PostProcessingAction";

        /// <summary>
        /// Defines the command line script property
        /// </summary>
        public const string CommandLineScriptName = "CommandLineScript";

        /// <summary>
        /// Defines the run VB script property
        /// </summary>
        public const string RunVbScriptName = "RunVbScript";

        /// <summary>
        /// Defines the VB script path property
        /// </summary>
        public const string VbScriptPathName = "VbScriptPath";

        /// <summary>
        /// Defines the report template path property
        /// </summary>
        public const string ReportTemplatePathName = "ReportTemplatePath";

        /// <summary>
        /// Defines the report export name property
        /// </summary>
        public const string ReportExportNameName = "ReportExportName";

        /// <summary>
        /// Defines the diadem report type property
        /// </summary>
        public const string DiademReportTypeName = "DiademReportType";

        /// <summary>
        /// Defines the diadem data plugin property
        /// </summary>
        public const string DiademDataPluginName = "DiademDataPlugin";

        /// <summary>
        /// Defines the diadem results file name property
        /// </summary>
        public const string DiademResultsFileNameName = "DiademResultsFileName";

        /// <summary>
        /// Defines the log diadem results to file property
        /// </summary>
        public const string LogDiademResultsToFileName = "LogDiademResultsToFile";

        /// <summary>
        /// Prefix for parsing errors
        /// </summary>
        public const string ParsingError = "ParsingError:";

        /// <summary>
        /// The session state starts as Unknown until the service reports one for the current
        /// session.
        /// </summary>
        private DataLoggingSessionState _sessionState = (DataLoggingSessionState) DataLoggingSessionState.Unknown;

        private readonly OwnerComponentSubsetCollection<SerializableChannelModel> _channels;
        /// <summary>
        /// Collection of all <see cref="SerializableChannelModel"/> related to this <see cref="LoggingConfigurationModel"/>. 
        /// Note: This collection does not signal events.
        /// </summary>
        public OwnerComponentSubsetCollection<SerializableChannelModel> Channels => _channels;

        private readonly OwnerComponentSubsetCollection<WrappedTdmsProperty> _tdmsProperties;
        /// <summary>
        /// Collection of all <see cref="WrappedTdmsProperty"/> related to this <see cref="LoggingConfigurationModel"/>. 
        /// Note: This collection does not signal events.
        /// </summary>
        public  OwnerComponentSubsetCollection<WrappedTdmsProperty> TdmsProperties => _tdmsProperties;

        private readonly OwnerComponentSubsetCollection<VariableMappingModel> _triggerMappings;
        /// <summary>
        /// Collection of all <see cref="VariableMappingModel"/> related to this <see cref="LoggingConfigurationModel"/>. 
        /// Note: This collection does not signal events.
        /// </summary>
        public OwnerComponentSubsetCollection<VariableMappingModel> TriggerMappings => _triggerMappings;

        /// <summary>
        /// Gets/sets the message scope for errors
        /// </summary>
        public IMessageGroupScope ErrorMessageScope { get; set; }

        /// <summary>
        /// Gets/sets the host. This allows injecting a host when one does not exist.
        /// </summary>
        public override ICompositionHost Host
        {
            // The model's own host is preferred. The injected one is used only when the model has
            // none.
            get => base.Host ?? _host;
            set => _host = value;
        }

        /// <summary>
        /// The delegate to report the error
        /// </summary>
        public ReportErrorCallback ReportErrorCallback { get; set; }

        /// <summary>
        /// The delegate to report the warning
        /// </summary>
        public ReportErrorCallback ReportWarningCallback { get; set; }
       
        /// <summary>
        /// The delegate to clear all messages for this model from the 
        /// ErrorMessageScope. Only messages for this model will be cleared, not
        /// messages from other models and not from the VeriStand project.
        /// </summary>
        public ClearErrorCallback ClearErrorCallback { get; set; }

        /// <summary>
        /// ErrorMessageScope is the fallback for models not yet placed where the base class
        /// provides a scope.
        /// </summary>
        public override IMessageGroupScope MessageScope => base.MessageScope ?? ErrorMessageScope;

        private IPropertyBindingInfoService[] _propertyBindingInfoService;
        private IUIModelNameableService[] _uiModelNameableService;
        private IGroupedControlInfoService[] _getGroupedControlInfoServices;

        private ICompositionHost _host;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingConfigurationModel" /> class.
        /// </summary>
        /// <param name="host">The host.</param>
        public LoggingConfigurationModel(ICompositionHost host)
        {
            ReportErrorCallback = ReportErrorCallbackImplementation;
            ReportWarningCallback = ReportWarningCallbackImplementation;
            ClearErrorCallback = ClearErrorCallbackImplementation;
            _channels = new OwnerComponentSubsetCollection<SerializableChannelModel>(this);
            _tdmsProperties = new OwnerComponentSubsetCollection<WrappedTdmsProperty>(this);
            _triggerMappings = new OwnerComponentSubsetCollection<VariableMappingModel>(this);
            // Resolution is deferred so that a host injected after construction through the Host
            // setter is used.
            _activityManager = new Lazy<ScheduledActivityManager>(() => Host.GetSharedExportedValue<ScheduledActivityManager>());

            host.ActiveRunTimeServiceProvider().RegisterStatusListener(this);
            // If the gateway is not running yet, _loggingService stays null until OnConnectedAsync
            // assigns it.
            if (host.IsConnectedToRunningGateway())
            {
                _loggingService = host.GetRunTimeService<IVeriStandLoggingService>();
            }
        }

        private void ReportWarningCallbackImplementation(string category, Element originatingSource, MessageDescriptor descriptor, Exception error)
        {
            this.ReportWarning(category, originatingSource, descriptor, error);
        }

        private void ReportErrorCallbackImplementation(string category, Element originatingSource, MessageDescriptor descriptor, Exception error)
        {
            this.ReportError(category, originatingSource, descriptor, error);
        }

        private void ClearErrorCallbackImplementation(string category)
        {
            // Only messages of this category reported by this element are removed. Other models'
            // messages stay.
            MessageScope?.AllMessages.ClearMessageByCategoryAndReportingElement(category, this);
        }

        /// <inheritdoc />
        public Task OnConnectingAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnConnectedAsync()
        {
            // The service is fetched again on every connect, because a gateway that starts after
            // construction is only seen here.
            _loggingService = Host.GetRunTimeService<IVeriStandLoggingService>();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnDisconnectingAsync()
        {
            // The stop is requested while the gateway is still reachable. After disconnect, the
            // service call would no longer be possible.
            if (LogState != LoggingConfigurationState.Stopped)
            {
                LogState = LoggingConfigurationState.Stopped;
            }

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnDisconnectedAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnStartAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public Task OnShutdownAsync()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public override XName XmlElementName => XName.Get(ElementName, "http://schemas.example/VeriStand");

        /// <summary>
        /// Initialize instance of the <see cref="LoggingConfigurationModel" />.
        /// </summary>
        /// <param name="info">Element create info.</param>
        /// <returns>Returns a LoggingConfigurationModel instance.</returns>
        [XmlParserFactoryMethod(ElementName, "http://schemas.example/VeriStand")]
        public static Element CreateLoggingConfigurationModel(IElementCreateInfo info)
        {
            // This is the factory for this element name when a file is read. Initialize then sees
            // ForParse and keeps the parsed values.
            var instance = new LoggingConfigurationModel(info.Host);
            instance.Initialize(info);
            return instance;
        }

        /// <inheritdoc />
        protected override void Initialize(IElementCreateInfo info)
        {
            base.Initialize(info);

            // Parsed models skip this so stored values are not overwritten by new-model defaults.
            if (!info.ForParse)
            {
                UpdateDefaultValues();
            }
        }

        /// <summary>
        /// Updates the default values.
        /// </summary>
        private void UpdateDefaultValues()
        {
            // Only new models get this segment size. Parsed models keep their stored value, and
            // the symbol default of 500 applies otherwise.
            SegmentFileSize = 10000000;
        }

        /// <summary>
        /// Set up a data logging specification based on the UI data
        /// </summary>
        /// <returns></returns>
        internal DataLoggingSpecification SetupDataLoggingSpecification()
        {
            // Every file type other than TDMS goes through the text logger.
            var loggingSpec = LogFileType == LoggingConfigurationFileType.TDMS ? StartTdmsLogging() : StartTextLogging();

            loggingSpec.StopLogOnDataLoss = StopLoggingOnDataLoss;
            loggingSpec.LogDataAtTargetRate = UseTargetRate;
            // The custom rate and buffer size are set only when the target rate is not used.
            // Otherwise the specification keeps its own values.
            if (!UseTargetRate)
            {
                loggingSpec.CustomRate = CustomRate;
                // The cast binds before the multiply, so the rate is truncated first and then
                // doubled: 500.0 gives 1000, 2.9 gives 4 rather than 5, and 1500.0 gives 3000,
                // which is clamped to 2048 below.
                var customBufferSize = (int) CustomRate * 2;
                if (customBufferSize > 2048)
                {
                    customBufferSize = 2048;
                }
                // The lower clamp also covers rates below 1.0 and negative rates. For example, 0.4
                // truncates to 0 and is raised to 2, so the minimum buffer size always lies in [2,
                // 2048].
                if (customBufferSize < 2)
                {
                    customBufferSize = 2;
                }
                loggingSpec.MinimumBufferSize = customBufferSize;
            }
            loggingSpec.SegmentFileOnTrigger = SegmentFilesOnTrigger;

            // create a FootprintSegmentingSpecification or a SegmentingSpecification, depending on the UI setting
            if (SegmentFilesOnSize)
            {
                var segSpec = new FootprintSegmentingSpecification(MaxSegmentedFiles, SegmentFileSize, 2500);
                loggingSpec.SegmentingSpecification = segSpec;
            }
            else
            {
                var segSpec = new SegmentingSpecification(MaxSegmentedFiles);
                loggingSpec.SegmentingSpecification = segSpec;
            }

            return loggingSpec;
        }
        internal async Task<DataLoggingSpecification> StartLoggingAsync()
        {
            // This runs synchronously, before the first await, so the LogState setter that started
            // this call sees Started right away.
            _loggingConfigurationState = LoggingConfigurationState.Started;
            var channelNames = Channels.Select(c => c.ChannelPath).ToList();
            var calibrations = await Host.GetRunTimeService<ICalibrationService>().GetCalibrationCoefficientsAsync(channelNames).ConfigureAwait(true);
            // The dictionary is cleared on every start, so coefficients from an earlier session
            // never leak into this file's channel properties.
            _channelCalibrationDictionary.Clear();
            if (calibrations != null)
            {
                // Coefficients are paired with channels by index, so they are used only when the
                // service returns exactly one entry per requested path. Any other count, or null,
                // leaves the dictionary empty and no calibration properties are written.
                if (calibrations.Count == channelNames.Count)
                {
                    for (int i = 0; i < channelNames.Count; i++)
                    {
                        // When a channel path is listed more than once, the first coefficients are
                        // kept. Dictionary.Add would throw on the duplicate key.
                        if (!_channelCalibrationDictionary.ContainsKey(channelNames[i]))
                        {
                            _channelCalibrationDictionary.Add(channelNames[i], calibrations[i]);
                        }
                    }
                }
            }

            bool triggersValid = false;
            DataLoggingSpecification newLoggingSpecification = null;

            try
            {
                newLoggingSpecification = SetupDataLoggingSpecification();
                triggersValid = SetupTriggering(newLoggingSpecification);
                // A fresh name is made only after setup succeeds. UpdateStateAsync drops state
                // callbacks whose name differs, so late events from an earlier session cannot
                // change this one's state.
                _currentLoggingSessionName = "nivs." + Guid.NewGuid();
            }
            catch (ArgumentException ae)
            {
                // A setup ArgumentException leaves triggersValid false, so the branch below never
                // calls the service. GatewayLoggingFailure has already returned the state to
                // Stopped.
                GatewayLoggingFailure(new CodedException(ae.Message));
            }
            if (triggersValid && newLoggingSpecification != null)
            {
                try
                {
                    await _loggingService.StartDataLoggingSessionAsync(_currentLoggingSessionName, 
                        newLoggingSpecification,
                        DataLoggingInterfaceDataLoggingSessionStateChange).ConfigureAwait(true);
                }
                catch (CodedException se)
                {
                    GatewayLoggingFailure(se);
                }
            }
            else
            {
                // With invalid triggers the state goes back to Stopped without a stop request,
                // because no service session exists.
                LogState = LoggingConfigurationState.StoppedWithoutStarting;
            }
            // The specification is returned even when the session was not started. It is null only
            // if setup threw before it was assigned.
            return newLoggingSpecification;
        }

        /// <summary>
        /// Displays a UI error message, associated with the model.
        /// </summary>
        /// <param name="category">Error category.</param>
        /// <param name="descriptor">Descriptor of the error to be reported.</param>
        /// <param name="arguments">Arguments for the error that will be inserted in the text.</param>
        public void ReportParsingError(string category, MessageDescriptor descriptor, params string[] arguments)
        {
            // Messages are built and posted on the UI thread. They are dropped if the model has no
            // message scope by then.
            this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                () =>
                {
                    var message = new Message(this, MessageSeverity.Error, category, descriptor, arguments);
                    if ((this).MessageScope != null)
                     {
                        (this).ReportMessage(message);
                     }
                }, "ReportParsingError");
        }

        /// <summary>
        /// Displays a UI warning message, associated with the model.
        /// </summary>
        /// <param name="category">Error category.</param>
        /// <param name="descriptor">Descriptor of the warning to be reported.</param>
        /// <param name="arguments">Arguments for the warning that will be inserted in the text.</param>
        public void ReportParsingWarning(string category, MessageDescriptor descriptor, params string[] arguments)
        {
            this.Host
                .BeginInvoke(PriorityGroups.ErrorReportingPriority,
                () =>
                {
                    if ((this).MessageScope != null)
                    {
                        var message = new Message(this, MessageSeverity.Warning, category, descriptor, arguments);
                        (this).ReportMessage(message);
                    }
                }, "ReportParsingWarning");
        }

        /// <summary>
        /// Reports a parse error and one error per unmapped variable. It returns false if either
        /// occurs.
        /// </summary>
        private bool CheckForValidFormula(FormulaTrigger formulaTrigger)
        {
            bool validFormula;
            string completeErrorString;
            var requiredVariables = ExpressionUtilities.GetVariableNames(formulaTrigger.Formula, out validFormula, out completeErrorString);
            // An empty formula counts as invalid whatever the parser returned. The mapping check
            // below still runs, so missing-variable errors are reported as well.
            if (formulaTrigger.Formula.Length == 0)
            {
                validFormula = false;
            }
            if (!validFormula)
            {
                ReportParsingError(MessageType.LoggingTriggerFormula, MessageDescriptor.Empty, LocalizedStrings.InvalidLoggingTriggerFormula + completeErrorString);
            }
            var mappedNames = formulaTrigger.GetMappedVariableNames();
            // Every variable named in the formula must have a mapping. Each missing one raises its
            // own error, so one formula can produce several messages.
            foreach (var requiredVariableName in requiredVariables)
            {
                if (!mappedNames.Contains(requiredVariableName))
                {
                    string missingVarName = requiredVariableName; 
                    ReportParsingError(MessageType.LoggingTriggerFormula, MessageDescriptor.Empty, LocalizedStrings.MissingVariableMapping + missingVarName);
                    validFormula = false;
                }
            }
            return validFormula;
        }

        /// <summary>
        /// Adds the mapping to the Formula Trigger provided if the mapping is valid.
        /// </summary>
        /// <param name="formulaTrigger">FormulaTrigger to add valid mappings to.</param>
        /// <param name="mapping">The mapping.</param>
        public void AddTriggerIfValid(FormulaTrigger formulaTrigger, VariableMappingModel mapping)
        {
            var svh = Host.GetSharedExportedValue<NationalInstruments.VeriStand.ServiceModel.VeriStandHelper>();
            // Without an active system definition, no mapping is added and no warning is given.
            // Any formula that uses variables then fails the mapped-name check in
            // CheckForValidFormula.
            if (svh.ActiveSystemDefinition != null)
            {
                // A mapping whose name and path are both empty is skipped without a warning. Only
                // a path with no name produces one.
                if (mapping.VariableName.Length > 0)
                {
                    BaseNode node;
                    // A mapping is added only if its path resolves in the system definition.
                    // Otherwise a warning is queued and the formula is left without that variable.
                    if ((svh.ActiveSystemDefinition).Root.FindNodeByPath(mapping.VariablePath, out node))
                    {
                        formulaTrigger.AddVariableMapping(mapping.VariableName, mapping.VariablePath);
                    }
                    else
                    {
                        ReportParsingWarning(MessageType.VeriStandException, MessageDescriptor.Empty, LocalizedStrings.LogFileMappingPathInvalid);
                    }
                }
                else if (mapping.VariablePath.Length > 0)
                {
                    ReportParsingWarning(MessageType.LogChannelWarning, MessageDescriptor.Empty, LocalizedStrings.LogFileMappingNameEmpty);
                }
            }
        }

        /// <summary>
        /// Sets the Tdms File's start and stop triggering
        /// </summary>
        /// <param name="logSpec">The Tdms File to be set up.</param>
        /// <returns></returns>
        internal bool SetupTriggering(DataLoggingSpecification logSpec)
        {
            // The old trigger errors are queued for clearing before this pass's validation can
            // report new ones.
            ClearLoggingTriggerErrors();

            bool startOk = true;
            if (StartTriggerType == LoggingStartTriggerType.StartOnCondition)
            {
                var startTrigger = CreateFormulaTriggerFromExistingMappings(StartTriggerFormula, VariableMappingType.StartTriggerMapping);
                logSpec.StartTrigger = startTrigger;
                logSpec.PreTriggerDuration = PreTriggerDuration;
                logSpec.Retriggerable = LogFileRetriggerable;
            }

            bool stopOk;
            if (StopTriggerType == LoggingStopTriggerType.StopOnCondition)
            {
                var stopTrigger = CreateFormulaTriggerFromExistingMappings(StopTriggerFormula, VariableMappingType.StopTriggerMapping);
                logSpec.StopTrigger = stopTrigger;
                logSpec.PostTriggerDuration = PostTriggerDuration;
            }
            else if (StopTriggerType == LoggingStopTriggerType.StopAfterDuration)
            {
                // For StopAfterDuration the stop time is carried in PostTriggerDuration, so the
                // same field means different things depending on StopTriggerType.
                var defaultTrigger = new DefaultTrigger(true);
                logSpec.StopTrigger = defaultTrigger;
                logSpec.PostTriggerDuration = StopDuration;
            }
            // The returned flags come from a separate validation pass. Triggers built above stay
            // attached to logSpec even when validation fails, and the caller must then skip
            // starting the session.
            startOk = ValidateStartTriggerAndReportErrors();
            stopOk = ValidateStopTriggerAndReportErrors();
            return startOk && stopOk;
        }
        /// <summary>
        /// Builds a trigger from the formula and the mappings of the given type. Invalid mappings
        /// are left out, with warnings.
        /// </summary>
        private FormulaTrigger CreateFormulaTriggerFromExistingMappings(string formula, VariableMappingType mappingType)
        {
            // create the trigger
            var startTrigger = new FormulaTrigger {Formula = formula};
            // add valid variable mappings to the trigger creator
            foreach (var varMap in TriggerMappings)
            {
                if (varMap.MappingType == mappingType)
                {
                    AddTriggerIfValid(startTrigger, varMap);
                }
            }
            return startTrigger;
        }

        /// <summary>
        /// Validates the start trigger and reports errors.
        /// </summary>
        /// <returns>true if the start trigger is valid.</returns>
        public bool ValidateStartTriggerAndReportErrors()
        {
            switch (StartTriggerType)
            {
                case LoggingStartTriggerType.StartImmediately:
                    return true;
                case LoggingStartTriggerType.StartOnCondition:
                    var startTrigger = CreateFormulaTriggerFromExistingMappings(StartTriggerFormula, VariableMappingType.StartTriggerMapping);
                    return CheckForValidFormula(startTrigger);
                // Enum values not handled here fail validation instead of starting an unconfigured
                // trigger.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Validates the stop trigger and reports errors.
        /// </summary>
        /// <returns>true if the stop trigger is valid.</returns>
        public bool ValidateStopTriggerAndReportErrors()
        {
            switch (StopTriggerType)
            {
                case LoggingStopTriggerType.LogIndefinitely:
                    return true;
                case LoggingStopTriggerType.StopOnCondition:
                    var stopTrigger = CreateFormulaTriggerFromExistingMappings(StopTriggerFormula, VariableMappingType.StopTriggerMapping);
                    return CheckForValidFormula(stopTrigger);
                case LoggingStopTriggerType.StopAfterDuration:
                    // Zero is accepted as a stop duration. Only negative values fail.
                    return StopDuration >= 0.0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Clears the logging trigger errors.
        /// </summary>
        public void ClearLoggingTriggerErrors()
        {
            this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                () =>
                {
                    ClearErrorCallback(MessageType.LoggingTriggerFormula);
                }, "ClearLoggingTriggerErrors");
        }

        private void DataLoggingInterfaceDataLoggingSessionStateChange(Tuple<string, DataLoggingSessionState> sessionStateArgs)
        {
            // The service callback is not awaited. UpdateStateAsync queues its own messages to the
            // UI thread.
            AsyncHelpers.IgnoreAwait(UpdateStateAsync(sessionStateArgs.Item1, sessionStateArgs.Item2), "DataLoggingInterfaceDataLoggingSessionStateChange");
        }

        /// <summary>
        /// Applies a service state change for the current session. It fetches and reports the last
        /// error when the state is Error.
        /// </summary>
        private async Task UpdateStateAsync(string sessionName, DataLoggingSessionState sessionState)
        {
            // Callbacks are matched by session name, so states from any session other than the
            // current one are ignored.
            if (sessionName == _currentLoggingSessionName)
            {
                if (sessionState == DataLoggingSessionState.Stopped)
                {
                    // A Stopped event from the service goes through the LogState setter. If the
                    // state is still Started, that issues a stop request, which collects the file
                    // list for post-processing.
                    LogState = LoggingConfigurationState.Stopped;
                }
                else if (sessionState == DataLoggingSessionState.Error)
                {
                    // Get last error if any
                    try
                    {
                        var error = await _loggingService.GetDataLoggingLastErrorAsync(_currentLoggingSessionName).ConfigureAwait(true);
                        ((Element) this).Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                            () =>
                            {
                                ReportWarningCallback(MessageType.VeriStandException, null, MessageDescriptor.Empty, new VeriStandException(error));
                            }, "UpdateStateAsync");
                    }
                    catch (CodedException ex)
                    {
                        ((Element) this).Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                            () =>
                            {
                                ReportWarningCallback(MessageType.VeriStandException, null, MessageDescriptor.Empty, ex);
                            }, "UpdateStateAsync");
                    }
                }
                // SessionState is updated for every state of the current session, including Error,
                // after any error fetch completes.
                SessionState = sessionState;
            }
        }

        /// <summary>
        /// Stops the current session. On success, it hands the returned files to project addition
        /// and post-processing.
        /// </summary>
        private async Task StopGatewayDataLoggingAsync()
        {
            try
            {
                var fileList = await _loggingService.StopDataLoggingSessionAsync(_currentLoggingSessionName).ConfigureAwait(true);
                // Earlier service errors are cleared only after a successful stop. A failed stop
                // goes to GatewayLoggingFailure, which clears and reports instead.
                this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                    () =>
                    {
                        ClearErrorCallback(MessageType.VeriStandException);
                    }, "StopGatewayDataLoggingAsync");
                StopLoggingProcessing(fileList);
            }
            catch (CodedException ex)
            {
                GatewayLoggingFailure(ex);
            }
        }

        /// <summary>
        /// Ends a failed start or stop. It resets the state and replaces earlier service errors
        /// with this one.
        /// </summary>
        private void GatewayLoggingFailure(CodedException error)
        {
            // The state is set to Stopped without another stop request, so a failed start or stop
            // cannot loop back into StopGatewayDataLoggingAsync.
            LogState = LoggingConfigurationState.StoppedWithoutStarting;
            Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                () =>
                {
                    ClearErrorCallback(MessageType.VeriStandException);
                    ReportErrorCallback(MessageType.VeriStandException, null, MessageDescriptor.Empty, error);
                }, "GatewayLoggingFailure");
        }

        /// <summary>
        /// Runs after the service returns the finished file list.
        /// </summary>
        private void StopLoggingProcessing(string[] filePaths)
        {
            AddFilesToProject(filePaths);

            // add the processing as a scheduled activity so it doesn't hold up the UI.
            var postProcessingActivity = new BasicActivity(ActivityResourceAffinities.None, AsyncTaskPriority.Normal, "Post Process Data", () => true, () =>
            {
                PostProcessing(filePaths);
            });
            _activityManager.Value.Enqueue(postProcessingActivity);
        }

        private void AddFilesToProject(IEnumerable<string> filePaths)
        {
            // The closure may run after the process begins shutting down, so Host is checked again
            // inside it.
            Host.BeginInvokeIfNecessary(PriorityGroups.SingleScreenUpdatePriority, () =>
            {
                // Host can be null if process is killed before basic activity ends.
                if (Host == null)
                {
                    return;
                }

                var documentManger = Host.GetSharedExportedValue<IDocumentManager>();
                var currentProject = Host.GetSharedExportedValue<IDocumentManager>().ActiveProject;
                if (currentProject != null && !currentProject.IsClosing)
                {
                    using (var transaction = currentProject.TransactionManager.BeginTransaction("add files"))
                    {
                        foreach (string filePath in filePaths)
                        {
                            // Only files that exist on disk are added, and they all go in one
                            // transaction. A missing path is skipped without a message.
                            if (LongPathFile.Exists(filePath))
                            {
                                documentManger.AddDocument(filePath);
                            }
                        }
                        transaction.Commit();
                    }
                }
            }, "AddFilesToProject");
        }

        private void PostProcessing(string[] filePaths)
        {
            // Any other action, including None, does no post-processing. The files have already
            // been added to the project.
            if (PostProcessingAction == PostProcessingAction.OpenInDiadem)
            {
                RunDiademProcessing(filePaths);
            }
            else if (PostProcessingAction == PostProcessingAction.RunScript)
            {
                RunPostProcessingScript(filePaths);
            }
        }

        /// <summary>
        /// Opens the logged files, runs the optional script, then exports the report and results
        /// next to the first file.
        /// </summary>
        private void RunDiademProcessing(string[] filePaths)
        {
            bool filesNull = false;
            // The first path must be non-empty, because it supplies the output directory for
            // reports and results below. Later entries are not checked.
            if (filePaths.Length == 0)
            {
                filesNull = true;
            }
            else if (string.IsNullOrEmpty(filePaths[0]))
            {
                filesNull = true;
            }
            if (!filesNull)
            {
                var diademHelper = new DiademHelper();
                // If the connection fails, nothing else is done. The report is queued to the UI
                // thread, since this runs inside a scheduled activity.
                if (diademHelper.OpenDiademConnection().IsError)
                {
                    this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                        () =>
                        {
                            ReportErrorCallback(MessageType.VeriStandException, null, MessageDescriptor.Empty,
                                new VeriStandException(ErrorCode.NotFound, LocalizedStrings.DiademNotInstalled));
                        }, "RunDiademProcessing");
                    return;
                }
                diademHelper.LoadData(filePaths);
                // The script runs after the data is loaded. A missing script queues a warning, and
                // the report and results steps still run.
                if (RunVbScript)
                {
                    if (LongPathFile.Exists(VbScriptPath))
                    {
                        diademHelper.RunScript(VbScriptPath);
                    }
                    else
                    {
                        this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                            () =>
                            {
                                ReportWarningCallback(MessageType.VeriStandException, null, MessageDescriptor.Empty,
                                    new VeriStandException(ErrorCode.DiademScriptPathInvalid, LocalizedStrings.InvalidDiademScriptPath));
                            }, "RunDiademProcessing");
                    }
                }
                // The template is checked for every report type. A missing template queues a
                // warning even when DiademReportType is DoNotGenerate, and skips both exports.
                if (LongPathFile.Exists(ReportTemplatePath))
                {
                    // The template is loaded only for the two report types that export from it.
                    if (DiademReportType == DiademReportOption.HTMLReport || DiademReportType == DiademReportOption.PDFReport)
                    {
                        diademHelper.LoadReportTemplate(ReportTemplatePath);
                    }
                    try
                    {
                        if (DiademReportType == DiademReportOption.HTMLReport)
                        {
                            var reportPath = FilePathHelper.GenerateUniquePathToProject(
                                LongPath.Combine(LongPath.GetDirectoryName(filePaths[0]), ReportExportName), this.Host);
                            diademHelper.ExportHTMLReport(reportPath);
                            // The HTML exporter gets the path as generated. Only the path added to
                            // the project gets ".htm" when it lacks it. PDF, below, appends the
                            // extension before exporting.
                            reportPath = reportPath.EndsWith(".htm") ? reportPath : reportPath + ".htm";
                            AddFilesToProject(new List<string> {reportPath});
                        }

                        if (DiademReportType == DiademReportOption.PDFReport)
                        {
                            var reportPath = FilePathHelper.GenerateUniquePathToProject(
                                LongPath.Combine(LongPath.GetDirectoryName(filePaths[0]), ReportExportName), this.Host);
                            reportPath = reportPath.EndsWith(".pdf") ? reportPath : reportPath + ".pdf";
                            diademHelper.ExportPDFReport(reportPath);
                            AddFilesToProject(new List<string> {reportPath});
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        //UnauthorizedAccess exceptions are eaten on purpose, the user needs to have the option
                        //to ignore this error and the error must be thrown where we know we don't want to
                        //be friendly about it. This means all file manipulation errors similar to this
                        //must be eaten here or we throw an extra VeriStandException
                    }
                    catch (IOException)
                    {
                        //IOExceptions are eaten on purpose, the user needs to have the option
                        //to ignore this error and the error must be thrown where we know we don't want to
                        //be friendly about it. This means all file manipulation errors similar to this
                        //must be eaten here or we throw an extra VeriStandException
                    }
                }
                else
                {
                    this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                        () =>
                        {
                            ReportWarningCallback(MessageType.VeriStandException, null, MessageDescriptor.Empty,
                                new VeriStandException(ErrorCode.DiademScriptPathInvalid, LocalizedStrings.InvalidDiademTemplatePath));
                        },
                        "RunDiademProcessing");
                }

                // This export is outside the try blocks, so its file errors leave the
                // post-processing activity.
                if (LogDiademResultsToFile)
                {
                    var resultsPath = FilePathHelper.GenerateUniquePathToProject(LongPath.Combine(
                                LongPath.GetDirectoryName(filePaths[0]), DiademResultsFileName), this.Host);
                    // The plugin is passed by its enum name, so renaming a DiademDataPlugin member
                    // changes the string sent.
                    diademHelper.ExportDiademResults(resultsPath, DiademDataPlugin.ToString());
                    AddFilesToProject(new List<string> { resultsPath });
                }
            }
        }

        private void RunPostProcessingScript(IEnumerable<string> filePaths)
        {
            foreach (var path in filePaths)
            {
                // "%s" is replaced with the current file path, and /C makes cmd.exe exit after
                // running the command. For example, "copy %s D:\out" becomes "/C copy <log path>
                // D:\out". One process is started per file.
                var commands = "/C " + CommandLineScript;
                commands = commands.Replace("%s", path);
                using (var myProcess = new Process())
                {
                    var startinfo = new ProcessStartInfo
                    {
                        FileName = "cmd.exe",
                        Arguments = commands
                    };
                    myProcess.StartInfo = startinfo;
                    // The process is not awaited. Disposing the Process object releases the handle
                    // and leaves the command running.
                    myProcess.Start();
                }
            }
        }

        /// <summary>
        /// Starts TDMS logging based on the UI data.
        /// </summary>
        /// <returns></returns>
        private DataLoggingSpecification StartTdmsLogging()
        {
            var logFile = new TdmsLogFile(ResolvedLogFilePath, FileConflictOperation)
                {
                    Description = LogFileDescription, 
                    ApplyRootPropertiesToGroups = ApplyRootPropertiesToGroups
                };
            // add properties
            foreach (var prop in TdmsProperties)
            {
                try
                {
                    // A property the file rejects becomes a warning, and the rest of the log file
                    // is still built.
                    logFile.AddProperty(prop.ContainedProperty);
                }
                catch (ArgumentException ae)
                {
                    ReportParsingWarning(MessageType.VeriStandException, MessageDescriptor.Empty, ae.Message);
                }
                catch (InvalidOperationException ioe)
                {
                    ReportParsingWarning(MessageType.VeriStandException, MessageDescriptor.Empty, ioe.Message);
                }
                catch (NationalInstruments.VeriStand.DataTypes.VeriStandException vse)
                {
                    ReportParsingWarning(MessageType.VeriStandException, MessageDescriptor.Empty, vse.Message);
                }
            }

            AddChannelGroupsToTdmsLogFile(logFile);
            SetGlobalLogFileProperties(logFile);
            return new DataLoggingSpecification(logFile);
        }

        /// <summary>
        /// Groups channels by group name into the log file. Incomplete, unresolved or duplicate
        /// channels are left out, with warnings.
        /// </summary>
        private void AddChannelGroupsToTdmsLogFile(TdmsLogFile logFile)
        {
            var groupDictionary = new Dictionary<string, TdmsChannelGroup>();
            // The clear is queued before any warning from the loop below. All of them go through
            // the same dispatcher priority, so earlier channel warnings are removed before new
            // ones arrive.
            this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                () =>
                {
                    ClearErrorCallback(MessageType.LogChannelWarning);
                }, "AddChannelGroupsToTdmsLogFile");
            // add channels
            foreach (var channel in Channels)
            {
                // The file format needs a group, a name and a path. Text logging checks only name
                // and path.
                if (!string.IsNullOrEmpty(channel.GroupName) && !string.IsNullOrEmpty(channel.ChannelName) && !string.IsNullOrEmpty(channel.ChannelPath))
                {
                    var tdmsChannel = new TdmsChannel(channel.ChannelName, channel.ChannelPath);
                    // A channel whose path does not resolve to a channel or alias is left out of
                    // the file. Its warning comes from GetChannelProperties.
                    if (GetChannelProperties(tdmsChannel))
                    { 
                        if (groupDictionary.ContainsKey(channel.GroupName))
                        {
                            var existingGroup = groupDictionary[channel.GroupName];
                            // Channel names must be unique within a group. A repeat keeps the
                            // first channel and queues a warning; the same name in different
                            // groups is allowed.
                            if (!existingGroup.GetChannelNames().Contains(tdmsChannel.Name))
                            {
                                existingGroup.AddChannel(tdmsChannel);
                            }
                            else
                            {
                                ReportParsingWarning(MessageType.VeriStandException, MessageDescriptor.Empty, LocalizedStrings.DuplicateLoggingChannel);
                            }
                        }
                        else
                        {
                            // The time-channel settings come from the model-wide values and are
                            // applied once, when the group is first created.
                            var group = new TdmsChannelGroup(channel.GroupName)
                                {
                                    TimeChannelName = TimeChannelName,
                                    TimeChannelOptions = LogTimeChannelType
                                };
                            group.AddChannel(tdmsChannel);
                            groupDictionary.Add(channel.GroupName, group);
                        }
                    }
                }
                else
                {
                    ReportParsingWarning(MessageType.LogChannelWarning, MessageDescriptor.Empty, LocalizedStrings.LogChannelPathOrNameBlank);
                }
            }

            foreach (var group in groupDictionary)
            {
                logFile.AddChannelGroup(group.Value);
            }
        }

        /// <summary>
        /// Adds scale and calibration properties to the channel. It returns false only when the
        /// path does not resolve to a channel or alias.
        /// </summary>
        private bool GetChannelProperties(TdmsChannel channel)
        {
        
            var vsh = Host.GetSharedExportedValue<NationalInstruments.VeriStand.ServiceModel.VeriStandHelper>();
            // With no active system definition, the channel is still logged, but without scale or
            // calibration properties.
            if (vsh.ActiveSystemDefinition != null)
            { 
                BaseNode sdNode;
                if ((vsh.ActiveSystemDefinition).Root.FindNodeByPath(channel.ChannelPath, out sdNode))
                 {
                     ChannelType sdChannel;
                     // An alias is resolved to its linked channel, so scale and calibration
                     // metadata describe the channel it points to.
                     if (sdNode.BaseNodeType.GetNodeType() == NationalInstruments.VeriStand.SystemStorage.NodeType.Alias)
                     {
                         sdChannel = (ChannelType) ((Alias) sdNode).LinkedChannel.BaseNodeType;
                     }
                     else if (sdNode.BaseNodeType.GetNodeType() == NationalInstruments.VeriStand.SystemStorage.NodeType.Channel)
                     {
                         sdChannel = (ChannelType) sdNode.BaseNodeType;
                     }
                     else
                     {
                        ReportParsingWarning(MessageType.LogChannelWarning, MessageDescriptor.Empty, LocalizedStrings.LogChannelPathInvalid);
                         return false;
                     }

                     if (sdChannel.IsScalable)
                     {
                         BaseNodeType scalePath;
                         if (sdChannel.GetDependentNodeValue("Scale Path", out scalePath))
                         {
                             channel.AddProperty("NI_VS_ScalePath", TdmsPropertyDataType.String, scalePath.NodePath);
                             // A scale whose type GUID matches none of these still records
                             // NI_VS_ScalePath, just without NI_VS_ScaleType.
                             switch (scalePath.TypeGUID)
                             {
                                 case "efc327ee-9f55-5043-0433-babd68e52172":
                                     channel.AddProperty("NI_VS_ScaleType", TdmsPropertyDataType.String, "Polynomial");
                                     break;
                                 case "cd329ab1-5480-6550-968d-1c9a5df7106c":
                                     channel.AddProperty("NI_VS_ScaleType", TdmsPropertyDataType.String, "Thermocouple");
                                     break;
                                 case "2e37de6d-be56-3367-4bd8-c77a6ea39ffa":
                                     channel.AddProperty("NI_VS_ScaleType", TdmsPropertyDataType.String, "Lookup Table");
                                     break;
                             }
                         }
                     }
                     // The lookup uses the node path of the resolved channel, not the path entered
                     // for the logging channel. The dictionary is filled with the entered paths in
                     // StartLoggingAsync.
                     if (_channelCalibrationDictionary.ContainsKey(sdChannel.NodePath))
                     {
                         var coefficients = _channelCalibrationDictionary[sdChannel.NodePath];
                         // The count is written before the coefficients. Three coefficients give
                         // NI_VS_CalibrationCoefficientsCount = 3, then _a0, _a1 and _a2.
                         channel.AddProperty("NI_VS_CalibrationCoefficientsCount", TdmsPropertyDataType.Int32, coefficients.Length);
                         for (int i = 0; i < coefficients.Length; i++)
                         {
                             channel.AddProperty("NI_VS_CalibrationCoefficients_a" + i, TdmsPropertyDataType.Double, coefficients[i]);
                         }
                     }

                 }
                else
                {
                    ReportParsingWarning(MessageType.LogChannelWarning, MessageDescriptor.Empty, LocalizedStrings.LogChannelPathInvalid);
                    return false;
                }
            }
            return true;
        }

        private void SetGlobalLogFileProperties(TdmsLogFile logFile)
        {
            // The system definition path is written only when one is set. The version and
            // component properties are always written.
            if (Host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath != null)
            {
                logFile.AddProperty(
                    new TdmsProperty("NI_VS_SystemDefinitionFile", TdmsPropertyDataType.String,
                        Host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath));
            }
            logFile.AddProperty(
                new TdmsProperty("NI_VS_ProductVersion", TdmsPropertyDataType.String, ProductVersion.Major + "." + ProductVersion.Minor + "." + ProductVersion.Revision));
            logFile.AddProperty(new TdmsProperty("NI_VS_ProductComponent", TdmsPropertyDataType.String, "VeriStand"));
        }
        /// <summary>
        /// Starts text logging based on the UI data.
        /// </summary>
        private DataLoggingSpecification StartTextLogging()
        {
            // Earlier service errors are cleared before a text-logging start. The file path is
            // resolved only afterward.
            this.Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                () =>
                {
                    ClearErrorCallback(MessageType.VeriStandException);
                }, "StartTextLogging");
            // CSV uses a comma. Every other text file type uses a tab.
            var delimiter = LogFileType == LoggingConfigurationFileType.CSV ? Delimiter.Comma : Delimiter.Tab;
            var logFile = new TextLogFile(ResolvedLogFilePath, FileConflictOperation, delimiter, 3);

            // add any channel settings 
            foreach (var channel in Channels)
            {
                if (!string.IsNullOrEmpty(channel.ChannelName) && !string.IsNullOrEmpty(channel.ChannelPath))
                {
                    logFile.AddChannel(channel.ChannelName, channel.ChannelPath, false);
                }
                else
                {
                    ReportParsingWarning(MessageType.LogChannelWarning, MessageDescriptor.Empty, LocalizedStrings.LogChannelPathOrNameBlank);
                }
            }
            // Text files get the description and properties only as header lines, not as file
            // properties.
            logFile.HeaderText = GetHeaderText();
            return new DataLoggingSpecification(logFile);
        }
        /// <summary>
        /// Builds the text-file header from the description and the file properties.
        /// </summary>
        private string GetHeaderText()
        {
            var returnString = new StringBuilder();

            // This must match the delimiter chosen in StartTextLogging, so header lines split like
            // data rows.
            var delimiter = LogFileType == LoggingConfigurationFileType.CSV ? "," : "\t";
            // add the log file description
            if (LogFileDescription.Length > 0)
            {
                returnString.Append("Description");
                returnString.Append(delimiter);
                returnString.Append(LogFileDescription);
                returnString.AppendLine();
            }
            // add the properties as well
            foreach (var prop in TdmsProperties)
            {
                returnString.Append(prop.Name);
                returnString.Append(delimiter);
                returnString.Append(prop.Value);
                returnString.AppendLine();
            }
            return returnString.ToString();
        }

        /// <inheritdoc/>
        public override XamlGenerationHelper XamlGenerationHelper
        {
            get { return new LoggingConfigurationXamlHelper(); }
        }

        /// <inheritdoc/>
        public override Type GetPropertyType(PropertySymbol identifier)
        {
            // This switch must list the same names as DefaultValue and the symbols. An unlisted
            // name returns null.
            switch (identifier.Name)
            {
                case BaseLogFilePathName:
                    return typeof(string);
                case LogFileNameName:
                    return typeof(string);
                case LogFileTypeName:
                    return typeof(LoggingConfigurationFileType);
                case LogFileDescriptionName:
                    return typeof(string);
                case FileConflictOperationName:
                    return typeof(FileConflictOperation);
                case TimeChannelNameName:
                    return typeof(string);
                case LogTimeChannelTypeName:
                    return typeof(TimeChannelOptions);
                case ApplyRootPropertiesToGroupsName:
                    return typeof(bool);
                case StopLoggingOnDataLossName:
                    return typeof(bool);
                case CustomRateName:
                    return typeof(double);
                case UseTargetRateName:
                    return typeof(bool);
                case SegmentFilesOnSizeName:
                    return typeof(bool);
                case SegmentFilesOnTriggerName:
                    return typeof(bool);
                case MaxSegmentedFilesName:
                    return typeof(int);
                case SegmentSizeName:
                    return typeof(UInt64);
                case StartTriggerTypeName:
                    return typeof(LoggingStartTriggerType);
                case StopTriggerTypeName:
                    return typeof(LoggingStopTriggerType);
                case LogFileRetriggerableName:
                    return typeof(bool);
                case PostTriggerDurationName:
                case PreTriggerDurationName:
                    return typeof(double);
                case StopTriggerFormulaName:
                    return typeof(string);
                case StartTriggerFormulaName:
                    return typeof(string);
                case StopDurationName:
                    return typeof(double);
                case PostProcessingActionName:
                    return typeof(PostProcessingAction);
                case CommandLineScriptName:
                    return typeof(string);
                case DiademReportTypeName:
                    return typeof(DiademReportOption);
                case DiademResultsFileNameName:
                    return typeof(string);
                case DiademDataPluginName:
                    return typeof(SourceModel.LoggingSpecification.DiademDataPlugin);
                case VbScriptPathName:
                    return typeof(string);
                case RunVbScriptName:
                    return typeof(bool);
                case ReportExportNameName:
                    return typeof(string);
                case ReportTemplatePathName:
                    return typeof(string);
                case LogDiademResultsToFileName:
                    return typeof(bool);
                default:
                    return null;
            }
        }

        /// <summary>
        /// If the project has a location on disk, return the project directory path, if not return string.Empty
        /// </summary>
        /// <returns></returns>
        internal string GetProjectPath(ICompositionHost host)
        {
            string path = string.Empty;
            if (!string.IsNullOrEmpty(host.GetSharedExportedValue<IDocumentManager>().ActiveProjectStoragePath))
            {
                // The trailing separator lets callers append a relative name directly. An unsaved
                // project yields string.Empty, which callers use as the "no project folder"
                // signal.
                path = LongPath.GetDirectoryName(host.GetSharedExportedValue<IDocumentManager>().ActiveProjectStoragePath) + 
                    LongPath.DirectorySeparatorChar;
            }
            return path;
        }
        /// <summary>
        /// The default base path depends only on whether the active project is saved.
        /// </summary>
        private string GetDefaultBasePath(ICompositionHost host)
        {
            // This is the fallback when there is no host or the project has no location on disk. A
            // saved project gets the relative "Logs\" instead, which ResolvedLogFilePath anchors
            // to the project folder.
            string returnPath = @"c:\logs\";
            host?.InvokeIfNecessary(new Action(() =>
            {
                if (!string.IsNullOrEmpty(GetProjectPath(host)))
                {
                    returnPath = @"Logs\";
                }
            }), "GetDefaultBasePath");
            return returnPath;
        }

        /// <summary>
        /// Gets the default value for a property based on its symbol.
        /// </summary>
        /// <param name="identifier">the identifier to find a default for.</param>
        /// <returns></returns>
        public override object DefaultValue(PropertySymbol identifier)
        {
            switch (identifier.Name)
            {
                case BaseLogFilePathName:
                    // Unlike the static symbol default "Logs", this default depends on the host
                    // and on whether the project is saved.
                    return GetDefaultBasePath(Host);
                case LogFileNameName:
                    return @"{Specification Name}\{Year}\{Month}\{Day}\Log File_{Year}_{Month}_{Day}_{Hour}_{Minute}_{Second}.tdms";
                case LogFileTypeName:
                    return LoggingConfigurationFileType.TDMS;
                case LogFileDescriptionName:
                    return string.Empty;
                case FileConflictOperationName:
                    return FileConflictOperation.Rename;
                case TimeChannelNameName:
                    return "Time";
                case LogTimeChannelTypeName:
                    return TimeChannelOptions.Timestamp;
                case ApplyRootPropertiesToGroupsName:
                    return false;
                case StopLoggingOnDataLossName:
                    return false;
                case CustomRateName:
                    return 500.0;
                case UseTargetRateName:
                    return true;
                case SegmentFilesOnSizeName:
                    return false;
                case SegmentFilesOnTriggerName:
                    return true;
                case MaxSegmentedFilesName:
                    return -1;
                case SegmentSizeName:
                    return (ulong) 500;
                case StartTriggerTypeName:
                    return LoggingStartTriggerType.StartImmediately;
                case StopTriggerTypeName:
                    return LoggingStopTriggerType.LogIndefinitely;
                case LogFileRetriggerableName:
                    return true;
                case PostTriggerDurationName:
                case PreTriggerDurationName:
                    return 0.0;
                case StopTriggerFormulaName:
                    return string.Empty;
                case StartTriggerFormulaName:
                    return string.Empty;
                case StopDurationName:
                    return 0.0;
                case PostProcessingActionName:
                    return PostProcessingAction.None;
                case CommandLineScriptName:
                    return string.Empty;
                case DiademReportTypeName:
                    return DiademReportOption.DoNotGenerate;
                case DiademResultsFileNameName:
                    return "LogData.csv";
                case DiademDataPluginName:
                    return SourceModel.LoggingSpecification.DiademDataPlugin.CSV;
                case VbScriptPathName:
                    return string.Empty;
                case RunVbScriptName:
                    return false;
                case ReportExportNameName:
                    return "LogReport.pdf";
                case ReportTemplatePathName:
                    return string.Empty;
                case LogDiademResultsToFileName:
                    return false;
                default:
                    return base.DefaultValue(identifier);
            }
        }

        /// <summary>
        /// Gets or sets the log file type symbol.
        /// </summary>
        /// <value>The file type.</value>
        public LoggingConfigurationFileType LogFileType
        {
            get { return ImmediateValueOrDefault<LoggingConfigurationFileType>(LogFileTypeSymbol); }
            set { SetOrReplaceImmediateValue(LogFileTypeSymbol, value); }
        }

        /// <summary>
        /// Returns the resolved log file path, replacing any special tokens with their proper values
        /// </summary>
        public string ResolvedLogFilePath
        {
            get
            {
                var logFileNameResolved = LogFileName;
                var basePathResolved = BaseLogFilePath;
                if (Host != null)
                {
                    // File and the project path are read on the UI thread. The results are written
                    // to locals captured by the closure, which the code below then uses.
                    Host.InvokeIfNecessary(new Action(() =>
                    {
                        if ((File != null) && (File.MainDefinition != null))
                        {
                            logFileNameResolved = LogFileName.Replace("{Specification Name}",
                                LongPath.GetFileNameWithoutExtension(File.MainDefinition.Name.First));
                        }
                        else
                        {
                            logFileNameResolved = LogFileName.Replace("{Specification Name}", string.Empty);
                        }

                        // A relative base path is anchored to the project folder. For example,
                        // "Logs" with a project saved in C:\P\ gives C:\P\Logs. With no saved
                        // project, GetDefaultBasePath returns c:\logs\ instead. A rooted base path
                        // is used as it is.
                        if (!LongPath.IsPathRooted(BaseLogFilePath))
                        {
                            var projectDirectory = GetProjectPath(Host);
                            if (!string.IsNullOrEmpty(projectDirectory))
                            {
                                basePathResolved = LongPath.Combine(projectDirectory, BaseLogFilePath);
                            }
                            else
                            {
                                basePathResolved = GetDefaultBasePath(Host);
                            }
                        }
                    }), "ResolvedLogFilePath");
                }
                // A leading separator would make the name look rooted, and Combine would then drop
                // the base path. An empty {Specification Name} turns "{Specification
                // Name}\{Year}\…" into "\{Year}\…", which is trimmed to "{Year}\…".
                logFileNameResolved = logFileNameResolved.TrimStart(LongPath.DirectorySeparatorChar);
                return FilePathHelper.GenerateUniquePathToProject(LongPath.Combine(basePathResolved, logFileNameResolved), Host);
            }
        }

        /// <summary>
        /// Gets or sets the base log file path symbol.
        /// </summary>
        /// <value>The file path.</value>
        public string BaseLogFilePath
        {
            get { return ImmediateValueOrDefault<string>(BaseLogFilePathSymbol); }
            set { SetOrReplaceImmediateValue(BaseLogFilePathSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the log file name symbol.
        /// </summary>
        /// <value>The Name of the file.</value>
        public string LogFileName
        {
            get { return ImmediateValueOrDefault<string>(LogFileNameSymbol); }
            set { SetOrReplaceImmediateValue(LogFileNameSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the file conflict option symbol.
        /// </summary>
        /// <value>The file conflict option.</value>
        public FileConflictOperation FileConflictOperation
        {
            get { return ImmediateValueOrDefault<FileConflictOperation>(FileConflictOperationSymbol); }
            set { SetOrReplaceImmediateValue(FileConflictOperationSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the log file description symbol.
        /// </summary>
        /// <value>The log file description.</value>
        public string LogFileDescription
        {
            get { return ImmediateValueOrDefault<string>(LogFileDescriptionSymbol); }
            set { SetOrReplaceImmediateValue(LogFileDescriptionSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the apply root properties to groups symbol.
        /// </summary>
        /// <value>The apply root properties to groups.</value>
        public bool ApplyRootPropertiesToGroups
        {
            get { return ImmediateValueOrDefault<bool>(ApplyRootPropertiesToGroupsSymbol); }
            set { SetOrReplaceImmediateValue(ApplyRootPropertiesToGroupsSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the time channel name symbol.
        /// </summary>
        /// <value>The Name of the time channel.</value>
        public string TimeChannelName
        {
            get { return ImmediateValueOrDefault<string>(TimeChannelNameSymbol); }
            set { SetOrReplaceImmediateValue(TimeChannelNameSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the log time channel type symbol.
        /// </summary>
        /// <value>The type of the log time channel.</value>
        public TimeChannelOptions LogTimeChannelType
        {
            get { return ImmediateValueOrDefault<TimeChannelOptions>(LogTimeChannelTypeSymbol); }
            set { SetOrReplaceImmediateValue(LogTimeChannelTypeSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the stop logging on data loss symbol.
        /// </summary>
        /// <value>The stop logging on data loss.</value>
        public bool StopLoggingOnDataLoss
        {
            get { return ImmediateValueOrDefault<bool>(StopLoggingOnDataLossSymbol); }
            set { SetOrReplaceImmediateValue(StopLoggingOnDataLossSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the use target rate symbol.
        /// </summary>
        /// <value><c>true</c> if [use target rate incoming]; otherwise, <c>false</c>.</value>
        public bool UseTargetRate
        {
            get { return ImmediateValueOrDefault<bool>(UseTargetRateSymbol); }
            set { SetOrReplaceImmediateValue(UseTargetRateSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the custom rate symbol.
        /// </summary>
        /// <value>The custom rate incoming.</value>
        public double CustomRate
        {
            get { return ImmediateValueOrDefault<double>(CustomRateSymbol); }
            set { SetOrReplaceImmediateValue(CustomRateSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the segment files on size symbol.
        /// </summary>
        /// <value><c>true</c> if [segment files on size]; otherwise, <c>false</c>.</value>
        public bool SegmentFilesOnSize
        {
            get { return ImmediateValueOrDefault<bool>(SegmentFilesOnSizeSymbol); }
            set { SetOrReplaceImmediateValue(SegmentFilesOnSizeSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the segment files on trigger symbol.
        /// </summary>
        /// <value><c>true</c> if [segment files on trigger]; otherwise, <c>false</c>.</value>
        public bool SegmentFilesOnTrigger
        {
            get { return ImmediateValueOrDefault<bool>(SegmentFilesOnTriggerSymbol); }
            set { SetOrReplaceImmediateValue(SegmentFilesOnTriggerSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the max segmented files symbol.
        /// </summary>
        /// <value>The max segmented files.</value>
        public int MaxSegmentedFiles
        {
            get { return ImmediateValueOrDefault<int>(MaxSegmentedFilesSymbol); }
            set { SetOrReplaceImmediateValue(MaxSegmentedFilesSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the size of the segment file symbol.
        /// </summary>
        /// <value>The size of the segment file.</value>
        public ulong SegmentFileSize
        {
            get { return ImmediateValueOrDefault<ulong>(SegmentSizeSymbol); }
            set { SetOrReplaceImmediateValue(SegmentSizeSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the stop trigger type symbol.
        /// </summary>
        /// <value>The stop trigger.</value>
        public LoggingStopTriggerType StopTriggerType
        {
            get { return ImmediateValueOrDefault<LoggingStopTriggerType>(StopTriggerTypeSymbol); }
            set { SetOrReplaceImmediateValue(StopTriggerTypeSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the start trigger type symbol.
        /// </summary>
        /// <value>The start trigger.</value>
        public LoggingStartTriggerType StartTriggerType
        {
            get { return ImmediateValueOrDefault<LoggingStartTriggerType>(StartTriggerTypeSymbol); }
            set { SetOrReplaceImmediateValue(StartTriggerTypeSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the log file retriggerable symbol.
        /// </summary>
        /// <value><c>true</c> if [stop log file retriggerable]; otherwise, <c>false</c>.</value>
        public bool LogFileRetriggerable
        {
            get { return ImmediateValueOrDefault<bool>(LogFileRetriggerableSymbol); }
            set { SetOrReplaceImmediateValue(LogFileRetriggerableSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the pre-trigger duration symbol.
        /// </summary>
        /// <value>The pre-trigger duration.</value>
        public double PreTriggerDuration
        {
            get { return ImmediateValueOrDefault<double>(PreTriggerDurationSymbol); }
            set { SetOrReplaceImmediateValue(PreTriggerDurationSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the post-trigger duration symbol.
        /// </summary>
        /// <value>The post-trigger duration.</value>
        public double PostTriggerDuration
        {
            get { return ImmediateValueOrDefault<double>(PostTriggerDurationSymbol); }
            set { SetOrReplaceImmediateValue(PostTriggerDurationSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the stop duration symbol.
        /// </summary>
        /// <value>The stop duration.</value>
        public double StopDuration
        {
            get { return ImmediateValueOrDefault<double>(StopDurationSymbol); }
            set { SetOrReplaceImmediateValue(StopDurationSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the stop trigger formula symbol.
        /// </summary>
        /// <value>The stop trigger formula.</value>
        public string StopTriggerFormula
        {
            get { return ImmediateValueOrDefault<string>(StopTriggerFormulaSymbol); }
            set { SetOrReplaceImmediateValue(StopTriggerFormulaSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the start trigger formula symbol.
        /// </summary>
        /// <value>The start trigger formula.</value>
        public string StartTriggerFormula
        {
            get { return ImmediateValueOrDefault<string>(StartTriggerFormulaSymbol); }
            set { SetOrReplaceImmediateValue(StartTriggerFormulaSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the post processing action symbol.
        /// </summary>
        /// <value>The post processing action.</value>
        public PostProcessingAction PostProcessingAction
        {
            get { return ImmediateValueOrDefault<PostProcessingAction>(PostProcessingActionSymbol); }
            set { SetOrReplaceImmediateValue(PostProcessingActionSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the command line script symbol.
        /// </summary>
        /// <value>the command line script</value>
        public string CommandLineScript
        {
            get { return ImmediateValueOrDefault<string>(CommandLineScriptSymbol); }
            set { SetOrReplaceImmediateValue(CommandLineScriptSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the run vb script symbol.
        /// </summary>
        /// <value>true to run the vb script</value>
        public bool RunVbScript
        {
            get { return ImmediateValueOrDefault<bool>(RunVbScriptScriptSymbol); }
            set { SetOrReplaceImmediateValue(RunVbScriptScriptSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the vb script path symbol.
        /// </summary>
        /// <value>the vb script path</value>
        public string VbScriptPath
        {
            get { return ImmediateValueOrDefault<string>(VbScriptPathSymbol); }
            set { SetOrReplaceImmediateValue(VbScriptPathSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the report template path symbol.
        /// </summary>
        /// <value>the report template path</value>
        public string ReportTemplatePath
        {
            get { return ImmediateValueOrDefault<string>(ReportTemplatePathSymbol); }
            set { SetOrReplaceImmediateValue(ReportTemplatePathSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the report export name symbol.
        /// </summary>
        /// <value>the report export name</value>
        public string ReportExportName
        {
            get { return ImmediateValueOrDefault<string>(ReportExportNameSymbol); }
            set { SetOrReplaceImmediateValue(ReportExportNameSymbol, value); }
        }

        /// <summary>
        /// Gets or sets the diadem report type symbol.
        /// </summary>
        /// <value>the diadem report type</value>
        public DiademReportOption DiademReportType
        {
            get { return ImmediateValueOrDefault<DiademReportOption>(DiademReportTypeSymbol); }
            set { SetOrReplaceImmediateValue(DiademReportTypeSymbol, value); }
        }
        /// <summary>
        /// Gets or sets the diadem data plugin symbol.
        /// </summary>
        /// <value>the diadem data plugin</value>
        public DiademDataPlugin DiademDataPlugin
        {
            get { return ImmediateValueOrDefault<DiademDataPlugin>(DiademDataPluginSymbol); }
            set { SetOrReplaceImmediateValue(DiademDataPluginSymbol, value); }
        }
        /// <summary>
        /// Gets or sets the diadem results path symbol.
        /// </summary>
        /// <value>the diadem results path</value>
        public string DiademResultsFileName
        {
            get { return ImmediateValueOrDefault<string>(DiademResultsFileNameSymbol); }
            set { SetOrReplaceImmediateValue(DiademResultsFileNameSymbol, value); }
        }
        /// <summary>
        /// Gets or sets the log diadem results to file symbol.
        /// </summary>
        /// <value>true to log the diadem results to a file</value>
        public bool LogDiademResultsToFile
        {
            get { return ImmediateValueOrDefault<bool>(LogDiademResultsToFileSymbol); }
            set { SetOrReplaceImmediateValue(LogDiademResultsToFileSymbol, value); }
        }
        /// <summary>
        /// The current state of logging
        /// </summary>
        public LoggingConfigurationState LogState
        {
            get { return _loggingConfigurationState; }
            set
            {
                if (value != _loggingConfigurationState)
                {
                    if (value == LoggingConfigurationState.Stopped)
                    {
                        // The field is updated before the stop is issued. A second request for
                        // Stopped while the stop is still pending then matches the current state
                        // and is ignored, so only one stop call goes out.
                        _loggingConfigurationState = value;
                        AsyncHelpers.IgnoreAwait(StopGatewayDataLoggingAsync());
                    }
                    else if (value == LoggingConfigurationState.StoppedWithoutStarting)
                    {
                        // StoppedWithoutStarting is never stored. It is recorded as Stopped, and
                        // unlike the Stopped branch it does not ask the service to stop a session
                        // that never began.
                        _loggingConfigurationState = LoggingConfigurationState.Stopped;
                    }
                    else if (value == LoggingConfigurationState.Started)
                    {
                        // This branch does not store Started itself. StartLoggingAsync sets the
                        // field before its first await, so the state is already Started when this
                        // setter returns. If the resolved path is empty, the state stays unchanged
                        // and only an error is reported.
                        if (ResolvedLogFilePath.Length > 0)
                        {
                            AsyncHelpers.IgnoreAwait(StartLoggingAsync());
                        }
                        else
                        {
                            Host.BeginInvoke(PriorityGroups.ErrorReportingPriority,
                                () =>
                                {
                                    ReportErrorCallback(MessageType.VeriStandException, null, MessageDescriptor.Empty, new VeriStandException(ErrorCode.LogFilePath, LocalizedStrings.LogFilePathEmpty));
                                }, "LogState");
                        }
                    }
                    // Command availability is re-queried after any real state change, so start and
                    // stop commands refresh.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        /// <summary>
        /// Gets or sets the state of the session.
        /// </summary>
        /// <value>The state of the session.</value>
        public DataLoggingSessionState SessionState
        {
            get { return _sessionState; }
            set
            {
                // PropertyChanged fires only on a real change, so repeated Error events from the
                // service do not notify again.
                if (SessionState != value)
                {
                    _sessionState = value;
                    OnPropertyChanged("SessionState");
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var propertyArgs = new PropertyChangedEventArgs(prop);
                handler(this, propertyArgs);
            }
        }

        /// <inheritdoc/>
        QueryResult<T> IQueryService.QueryService<T>()
        {
            // Each service is resolved once and cached. Types not handled here go to the element's
            // service scope.
            if (typeof(T) == typeof(IPropertyBindingInfoService))
            {
                if(_propertyBindingInfoService == null)
                {
                    _propertyBindingInfoService = new[] { Host.GetSharedExportedValue<IPropertyBindingInfoService>() };
                }
                return new QueryResult<T>(_propertyBindingInfoService as T);
            }

            if(typeof(T) == typeof(IGroupedControlInfoService))
            {
                if(_getGroupedControlInfoServices == null)
                {
                    _getGroupedControlInfoServices = new[]
                                       {
                                           Host.GetSharedExportedValue<IGroupedControlInfoService>()
                                       };
                }
                return new QueryResult<T>(_getGroupedControlInfoServices as T);
            }

            if (typeof(T) == typeof(IUIModelNameableService))
            {
                if (_uiModelNameableService == null)
                {
                    _uiModelNameableService = new IUIModelNameableService[] { this };
                }
                return new QueryResult<T>(_uiModelNameableService as T);
            }
            if (ElementServices.ServiceScope != null)
            {
                return ElementServices.ServiceScope.QueryService<T>();
            }

            // Reached only when no service scope exists, so unknown service types fail loudly
            // instead of returning an empty result.
            throw new NotSupportedException("Cannot query service of type " + typeof(T).Name);
        }

        /// <inheritdoc/>
        QueryResult<T> IServiceScope.QueryInheritedService<T>()
        {
            return ((IQueryService) this).QueryService<T>();
        }

        /// <summary>
        /// Textual representation of the model.
        /// </summary>
        /// <returns>Name of the model.</returns>
        public override string ToString()
        {
            var specification = GetFirstSelfAndAncestorOfType<LoggingSpecificationModel>();
            // The enclosing specification's name comes first. A name set through SetName is used
            // only when there is no such ancestor.
            return specification != null ? specification.Name.First : _modelName;
        }

        readonly Lazy<ScheduledActivityManager> _activityManager;
        private string _modelName = string.Empty;

        #region IUIModelNameableService Implementation

        /// <summary>
        /// Gets the name to be displayed for the model, used by Model Explorer.
        /// </summary>
        /// <param name="forModel">A model for which the names are requested.</param>
        /// <returns>Name of the model, empty string if no name exists.</returns>
        public string GetName(UIModel forModel)
        {
            // An explicit name set through SetName takes precedence over the specification name.
            if (!_modelName.IsEmpty())
            {
                return _modelName;
            }
            return ToString();
        }

        /// <summary>
        /// Sets the name to be displayed for the model.
        /// </summary>
        /// <param name="forModel">Model to be renamed.</param>
        /// <param name="name">New name of the model.</param>
        public void SetName(UIModel forModel, string name)
        {
            _modelName = name;
        }

        #endregion

        /// <summary>
        /// Maps this model to its design-time control and names its XAML attributes.
        /// </summary>
        private class LoggingConfigurationXamlHelper : XamlGenerationHelper
        {
            public override Type ControlType
            {
                get
                {
                    return typeof (NationalInstruments.VeriStand.Design.LoggingSpecification.LoggingConfiguration);
                }
            }

            /// <summary>
            /// Name of the attribute in XAML for a particular property.
            /// </summary>
            /// <param name="model">Model for which the XAML is being generated.</param>
            /// <param name="propertyName">Name of the property.</param>
            /// <returns></returns>
            public override NameWithNamespace AttributeName(UIModel model, PropertySymbol propertyName)
            {
                // Every property listed here uses the default XAML attribute name. Anything else
                // is left to the base helper.
                switch (propertyName.Name)
                {
                    case LoggingConfigurationModel.LogFileNameName:
                    case LoggingConfigurationModel.BaseLogFilePathName:
                    case LoggingConfigurationModel.LogFileDescriptionName:
                    case LoggingConfigurationModel.FileConflictOperationName:
                    case LoggingConfigurationModel.ApplyRootPropertiesToGroupsName:
                    case LoggingConfigurationModel.TimeChannelNameName:
                    case LoggingConfigurationModel.LogTimeChannelTypeName:
                    case LoggingConfigurationModel.CustomRateName:
                    case LoggingConfigurationModel.UseTargetRateName:
                    case LoggingConfigurationModel.SegmentFilesOnSizeName:
                    case LoggingConfigurationModel.SegmentFilesOnTriggerName:
                    case LoggingConfigurationModel.MaxSegmentedFilesName:
                    case LoggingConfigurationModel.LogFileRetriggerableName:
                    case LoggingConfigurationModel.PreTriggerDurationName:
                    case LoggingConfigurationModel.PostTriggerDurationName:
                    case LoggingConfigurationModel.StartTriggerTypeName:
                    case LoggingConfigurationModel.StartTriggerFormulaName:
                    case LoggingConfigurationModel.StopTriggerFormulaName:
                    case LoggingConfigurationModel.StopDurationName:
                    case LoggingConfigurationModel.StopTriggerTypeName:
                    case LoggingConfigurationModel.PostProcessingActionName:
                    case LoggingConfigurationModel.CommandLineScriptName:
                    case LoggingConfigurationModel.VbScriptPathName:
                    case LoggingConfigurationModel.ReportTemplatePathName:
                    case LoggingConfigurationModel.ReportExportNameName:
                    case LoggingConfigurationModel.DiademReportTypeName:
                    case LoggingConfigurationModel.DiademResultsFileNameName:
                    case LoggingConfigurationModel.DiademDataPluginName:
                    case LoggingConfigurationModel.LogDiademResultsToFileName:
                        {
                            return DefaultAttributeName(propertyName);
                        }
                }

                return base.AttributeName(model, propertyName);
            }
        }
    }
}
