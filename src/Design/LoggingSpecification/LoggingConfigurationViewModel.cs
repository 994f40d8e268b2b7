using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using NationalInstruments.Controls.Primitives.Tables;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.Controls.Tables.ViewModel;
using NationalInstruments.Controls;
using NationalInstruments.Core.IO;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.VeriStand.SourceModel;
using System.Windows.Threading;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// ViewModel for LoggingConfiguration
    /// </summary>
    public class LoggingConfigurationViewModel : LayoutControlViewModel, ICreateChildViewModels
    {
        /// <summary>
        /// Logging Configuration Model
        /// </summary>
        private readonly LoggingConfigurationModel _model;

        /// <summary>
        /// Manager for selected channels
        /// </summary>
        private ViewModelComponentCollectionManager<SerializableChannelModel, SerializableChannelViewModel> _channelManager;

        /// <summary>
        /// Datasource for selected channels
        /// </summary>
        private ContentDataSource _channelDataSource;

        /// <summary>
        /// The SCT ViewModel for the TableView with selected channels
        /// </summary>
        private SctViewModel _dataViewModel;

        /// <summary>
        /// Collection of wrapped TDMS properties
        /// </summary>
        private readonly ObservableCollection<WrappedTdmsProperty> _tdmsProperties;

        /// <summary>
        /// Collection of start trigger mappings
        /// </summary>
        private readonly ObservableCollection<VariableMappingModel> _startTriggerMappings;

        /// <summary>
        /// Collection of stop trigger mappings
        /// </summary>
        private readonly ObservableCollection<VariableMappingModel> _stopTriggerMappings;

        /// <summary>
        /// Determines if this view model is selectable.
        /// </summary>
        /// <param name="source">The source that is requesting selection.</param>
        /// <returns>
        /// true if selectable; otherwise, false.
        /// </returns>
        public override bool IsSelectable(PlatformVisual source)
        {
            return false;
        }

        /// <summary>
        /// Collection of wrapped TDMS properties
        /// </summary>
        public ObservableCollection<WrappedTdmsProperty> TdmsProperties
        {
            get
            {
                return _tdmsProperties;
            }
        }

        /// <summary>
        /// Collection of start trigger mappings
        /// </summary>
        public ObservableCollection<VariableMappingModel> StartTriggerMappings
        {
            get
            {
                return _startTriggerMappings;
            }
        }

        /// <summary>
        /// Collection of stop trigger mappings
        /// </summary>
        public ObservableCollection<VariableMappingModel> StopTriggerMappings
        {
            get
            {
                return _stopTriggerMappings;
            }
        }

        /// <summary>
        /// Method for setting the Value of a property.
        /// </summary>
        /// <param name="identifier">property identified</param>
        /// <param name="value">new Value</param>
        protected override void SetProperty(PropertySymbol identifier, object value)
        {
            switch (identifier.Name)
            {
                case "BaseLogFilePath":
                    NotifyPropertyChanged("RelativeLogFilePath");
                    NotifyPropertyChanged(identifier.Name);
                    break;

                case "LogFileName":
                case "LogFileDescription":
                case "SegmentFilesOnSize":
                case "SegmentFilesOnTrigger":
                case "MaxSegmentedFiles":
                case "SegmentSize":
                case "TimeChannelName":
                case "LogTimeChannelType":
                case "FileConflictOperation":
                case "UseTargetRate":
                case "CustomRate":
                case "LogFileType":
                case "StopLoggingOnDataLoss":
                case "StartTriggerFormula":
                case "StopTriggerFormula":
                case "StopTriggerType":
                case "StartTriggerType":
                case "StopDuration":
                case "PreTriggerDuration":
                case "PostTriggerDuration":
                case "PostProcessingAction":
                case "CommandLineScript":
                case "DiademDataPlugin":
                case "DiademReportType":
                case "DiademResultsFileName":
                case "ReportExportName":
                case "ReportTemplatePath":
                case "RunVbScript":
                case "VbScriptPath":
                case "LogDiademResultsToFile":
                    NotifyPropertyChanged(identifier.Name);
                    break;

                default:
                    base.SetProperty(identifier, value);
                    break;
            }
        }

        /// <summary>
        /// Gets or sets the log file name
        /// </summary>
        public string LogFileName
        {
            get
            {
                return _model.LogFileName;
            }

            set
            {
                using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set log file path"))
                {
                    _model.LogFileName = value;
                    if (value.IndexOfAny(LongPath.GetInvalidPathChars()) < 0)
                    {
                        string extension = LongPath.GetExtension(value).ToUpper(CultureInfo.InvariantCulture);
                        if (!String.IsNullOrEmpty(extension))
                        {
                            switch (extension)
                            {
                                case ".CSV":
                                    _model.LogFileType = LoggingConfigurationFileType.CSV;
                                    break;
                                case ".TDMS":
                                    _model.LogFileType = LoggingConfigurationFileType.TDMS;
                                    break;
                                case ".TXT":
                                    _model.LogFileType = LoggingConfigurationFileType.Text;
                                    break;
                            }
                        }
                    }

                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }

                NotifyPropertyChanged("LogFileName");
            }
        }

        /// <summary>
        /// Gets or sets the complete path of the log file.
        /// </summary>
        public string CompleteLogFilePath
        {
            get
            {
                if (LongPath.IsPathRooted(BaseLogFilePath))
                {
                    return BaseLogFilePath;
                }

                return LongPath.Combine(_model.GetProjectPath(Host), BaseLogFilePath);
            }

            set
            {
                string savedPath = value;
                if (LongPath.IsPathRooted(value))
                {
                    try
                    {
                        string projectPath = _model.GetProjectPath(Host);
                        if (!String.IsNullOrEmpty(projectPath) && 
                            value.StartsWith(projectPath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            savedPath = LongPath.CreateRelativePathFromBasePath(value, projectPath);
                        }
                    }
                    catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
                    {
                        // If the log file path is invalid we don't want to crash.  Ignore it.
                    }
                    BaseLogFilePath = savedPath;
                }
                else
                {
                    BaseLogFilePath = value;
                    _model.BaseLogFilePath = LongPath.Combine(_model.GetProjectPath(Host), value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the file path of the log file.
        /// </summary>
        public string BaseLogFilePath
        {
            get
            {
                return _model.BaseLogFilePath;
            }

            set
            {
                using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set log file path"))
                {
                    _model.BaseLogFilePath = value;

                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }

                NotifyPropertyChanged("BaseLogFilePath");
            }
        }

        /// <summary>
        /// Gets or sets the log file description
        /// </summary>
        public string LogFileDescription
        {
            get
            {
                return _model.LogFileDescription;
            }

            set
            {
                if (LogFileDescription != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set log description"))
                    {
                        _model.LogFileDescription = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("LogFileDescription");
                }
            }
        }

        /// <summary>
        /// Gets or sets if log files are segmented by size,
        /// </summary>
        public bool SegmentFilesOnSize
        {
            get
            {
                return _model.SegmentFilesOnSize;
            }

            set
            {
                if (SegmentFilesOnSize != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set SegmentFilesOnSize"))
                    {
                        _model.SegmentFilesOnSize = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("SegmentFilesOnSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of files created when saving data as Binary, TDM, or CSV files
        /// </summary>
        public int MaxSegmentedFiles
        {
            get
            {
                return _model.MaxSegmentedFiles;
            }

            set
            {
                if (MaxSegmentedFiles != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set MaxSegmentedFiles"))
                    {
                        _model.MaxSegmentedFiles = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("MaxSegmentedFiles");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not all the log files from a given log are kept together
        /// </summary>
        public bool SegmentFilesOnTrigger
        {
            get
            {
                return _model.SegmentFilesOnTrigger;
            }

            set
            {
                if (SegmentFilesOnTrigger != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set SegmentFilesOnTrigger"))
                    {
                        _model.SegmentFilesOnTrigger = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("SegmentFilesOnTrigger");
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum file size created when saved in the segmented log methods.
        /// </summary>
        public ulong SegmentFileSize
        {
            get
            {
                return _model.SegmentFileSize;
            }

            set
            {
                if (SegmentFileSize != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set SegmentFileSize"))
                    {
                        _model.SegmentFileSize = value;
                        
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("SegmentFileSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the time channel to log data on
        /// </summary>
        public string TimeChannelName
        {
            get
            {
                return _model.TimeChannelName;
            }

            set
            {
                if (TimeChannelName != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set Time channel name"))
                    {
                        _model.TimeChannelName = value;
                        
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("TimeChannelName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the style of time channel to log.
        /// </summary>
        public TimeChannelOptions LogTimeChannelType
        {
            get
            {
                return _model.LogTimeChannelType;
            }

            set
            {
                if (LogTimeChannelType != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set LogTimeChannelType"))
                    {
                        _model.LogTimeChannelType = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("LogTimeChannelType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the method of writing to existing files when logging.
        /// </summary>
        public FileConflictOperation FileConflictOperation
        {
            get
            {
                return _model.FileConflictOperation;
            }

            set
            {
                if (FileConflictOperation != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set FileConflictOperation"))
                    {
                        _model.FileConflictOperation = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("FileConflictOperation");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether or not to use the target loop's rate in logging frequency.
        /// </summary>
        public bool UseTargetRate
        {
            get
            {
                return _model.UseTargetRate;
            }

            set
            {
                if (UseTargetRate != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set UseTargetRate"))
                    {
                        _model.UseTargetRate = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("UseTargetRate");
                }
            }
        }

        /// <summary>
        /// Gets or sets the logging rate if UseTargetRate flag is unchecked.
        /// </summary>
        public double CustomRate
        {
            get
            {
                return _model.CustomRate;
            }

            set
            {
                if (CustomRate != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set CustomRate"))
                    {
                        _model.CustomRate = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("CustomRate");
                }
            }
        }

        /// <summary>
        /// Gets or sets if we should stop logging when either a logging channel's buffer is full or the loop limit is exceeded.
        /// </summary>
        public bool StopLoggingOnDataLoss
        {
            get
            {
                return _model.StopLoggingOnDataLoss;
            }

            set
            {
                if (StopLoggingOnDataLoss != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set StopLoggingOnDataLoss"))
                    {
                        _model.StopLoggingOnDataLoss = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("StopLoggingOnDataLoss");
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of file to log to.
        /// </summary>
        public LoggingConfigurationFileType LogFileType
        {
            get
            {
                return _model.LogFileType;
            }

            set
            {
                if (LogFileType != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set LogFileType"))
                    {
                        _model.LogFileType = value;

                        string logExtension = string.Empty;
                        switch (value)
                        {
                            case LoggingConfigurationFileType.CSV:
                                logExtension = CsvConstants.DefaultFileExtension;
                                break;
                            case LoggingConfigurationFileType.TDMS:
                                logExtension = ".tdms";
                                break;
                            case LoggingConfigurationFileType.Text:
                                logExtension = ".txt";
                                break;
                        }

                        _model.LogFileName = LongPath.ChangeExtension(_model.LogFileName, logExtension);

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("LogFileType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the start trigger formula.
        /// </summary>
        public string StartTriggerFormula
        {
            get
            {
                return _model.StartTriggerFormula;
            }

            set
            {
                if (StartTriggerFormula != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set StartTriggerFormula"))
                    {
                        _model.StartTriggerFormula = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("StartTriggerFormula");
                }
            }
        }

        /// <summary>
        /// Gets or sets the stop trigger formula.
        /// </summary>
        public string StopTriggerFormula
        {
            get
            {
                return _model.StopTriggerFormula;
            }

            set
            {
                if (StopTriggerFormula != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set StopTriggerFormula"))
                    {
                        _model.StopTriggerFormula = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("StopTriggerFormula");
                }
            }
        }

        /// <summary>
        /// Gets or sets if the log file is retriggerable.
        /// </summary>
        public bool LogFileRetriggerable
        {
            get
            {
                return _model.LogFileRetriggerable;
            }

            set
            {
                if (LogFileRetriggerable != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set LogFileRetriggerable"))
                    {
                        _model.LogFileRetriggerable = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("LogFileRetriggerable");
                }
            }
        }

        /// <summary>
        /// Gets or sets the pre-trigger duration (in seconds).
        /// </summary>
        public double PreTriggerDuration
        {
            get
            {
                return _model.PreTriggerDuration;
            }

            set
            {
                if (PreTriggerDuration != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set PreTriggerDuration"))
                    {
                        _model.PreTriggerDuration = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("PreTriggerDuration");
                }
            }
        }

        /// <summary>
        /// Gets or sets the post-trigger duration (in seconds).
        /// </summary>
        public double PostTriggerDuration
        {
            get
            {
                return _model.PostTriggerDuration;
            }

            set
            {
                if (PostTriggerDuration != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set PostTriggerDuration"))
                    {
                        _model.PostTriggerDuration = value;
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("PostTriggerDuration");
                }
            }
        }

        /// <summary>
        /// Gets or sets the stop duration (in seconds)
        /// </summary>
        public double StopDuration
        {
            get
            {
                return _model.StopDuration;
            }
            set
            {
                if (StopDuration != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set StopDuration"))
                    {
                        _model.StopDuration = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("StopDuration");
                }
            }
        }

        /// <summary>
        /// Gets or sets start trigger type
        /// </summary>
        public LoggingStartTriggerType StartTriggerType
        {
            get
            {
                return _model.StartTriggerType;
            }

            set
            {
                if (StartTriggerType != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set StartTriggerType"))
                    {
                        _model.StartTriggerType = value;
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("StartTriggerType");
                }
            }
        }

        /// <summary>
        /// Gets or sets stop trigger type
        /// </summary>
        public LoggingStopTriggerType StopTriggerType
        {
            get
            {
                return _model.StopTriggerType;
            }

            set
            {
                if (StopTriggerType != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set StopTriggerType"))
                    {
                        _model.StopTriggerType = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("StopTriggerType");
                }
            }
        }

        /// <summary>
        /// Command line script which executes after logging has ended.
        /// </summary>
        public string CommandLineScript
        {
            get
            {
                return _model.CommandLineScript;
            }

            set
            {
                if (CommandLineScript != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set CommandLineScript"))
                    {
                        _model.CommandLineScript = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("CommandLineScript");
                }
            }
        }

        /// <summary>
        /// Gets or sets the post porcessing action
        /// </summary>
        public PostProcessingAction PostProcessingAction
        {
            get
            {
                return _model.PostProcessingAction;
            }

            set
            {
                if (PostProcessingAction != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set PostProcessingAction"))
                    {
                        _model.PostProcessingAction = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("PostProcessingAction");
                }
            }
        }

        /// <summary>
        /// Gets or sets if VBScript should run at the end of logging.
        /// </summary>
        public bool RunVbScript
        {
            get
            {
                return _model.RunVbScript;
            }

            set
            {
                if (RunVbScript != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set RunVbScript"))
                    {
                        _model.RunVbScript = value;
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("RunVbScript");
                }
            }
        }
                
        /// <summary>
        /// Gets or sets the vb script path.
        /// </summary>
        public string VbScriptPath
        {
            get
            {
                return _model.VbScriptPath;
            }

            set
            {
                if (VbScriptPath != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set VbScriptPath"))
                    {
                        _model.VbScriptPath = value;

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("VbScriptPath");
                }
            }
        }

        /// <summary>
        /// Gets or sets the report template path.
        /// </summary>
        public string ReportTemplatePath
        {
            get
            {
                return _model.ReportTemplatePath;
            }

            set
            {
                if (ReportTemplatePath != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set ReportTemplatePath"))
                    {
                        _model.ReportTemplatePath = value;
                        
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("ReportTemplatePath");
                }
            }
        }

        /// <summary>
        /// Gets or sets the report export path.
        /// </summary>
        public string ReportExportName
        {
            get
            {
                return _model.ReportExportName;
            }

            set
            {
                if (ReportExportName != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set ReportExportName"))
                    {
                        _model.ReportExportName = value;
                        
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("ReportExportName");
                }
            }
        }

        /// <summary>
        /// Gets or sets the diadem report type.
        /// </summary>
        public DiademReportOption DiademReportType
        {
            get
            {
                return _model.DiademReportType;
            }

            set
            {
                if (DiademReportType != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set DiademReportType"))
                    {
                        _model.DiademReportType = value;

                        string extension;
                        switch (value)
                        {
                            case DiademReportOption.HTMLReport:
                                extension = ".htm";
                                break;
                            case DiademReportOption.PDFReport:
                                extension = ".pdf";
                                break;
                            default:
                                extension = ".pdf";
                                break;
                        }

                        _model.ReportExportName = LongPath.ChangeExtension(_model.ReportExportName, extension);

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("DiademReportType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the diadem data plugin.
        /// </summary>
        public DiademDataPlugin DiademDataPlugin
        {
            get
            {
                return _model.DiademDataPlugin;
            }

            set
            {
                if (DiademDataPlugin != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set DiademDataPlugin"))
                    {
                        _model.DiademDataPlugin = value;

                        string dataChannelExtension = string.Empty;
                        switch (value)
                        {
                            case DiademDataPlugin.LVM:
                                dataChannelExtension = ".lvm";
                                break;
                            case DiademDataPlugin.TDM:
                                dataChannelExtension = ".tdm";
                                break;
                            case DiademDataPlugin.TDMS:
                                dataChannelExtension = ".tdms";
                                break;
                            case DiademDataPlugin.CSV:
                                dataChannelExtension = CsvConstants.DefaultFileExtension;
                                break;
                        }

                        _model.DiademResultsFileName = LongPath.ChangeExtension(_model.DiademResultsFileName, dataChannelExtension);
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("DiademDataPlugin");
                }
            }
        }

        /// <summary>
        /// Gets or sets the diadem results file path.
        /// </summary>
        public string DiademResultsFileName
        {
            get
            {
                return _model.DiademResultsFileName;
            }

            set
            {
                if (DiademResultsFileName != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set DiademResultsFilePath"))
                    {
                        _model.DiademResultsFileName = value;
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("DiademResultsFileName");
                }
            }
        }

        /// <summary>
        /// Gets or sets if the Diadem results should be logged to a file.
        /// </summary>
        public bool LogDiademResultsToFile
        {
            get
            {
                return _model.LogDiademResultsToFile;
            }

            set
            {
                if (LogDiademResultsToFile != value)
                {
                    using (IActiveTransaction transaction = TransactionManager.BeginTransactionIfNecessary("set LogDiademResultsToFile"))
                    {
                        _model.LogDiademResultsToFile = value;
                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }

                    NotifyPropertyChanged("LogDiademResultsToFile");
                }
            }
        }

        /// <summary>
        /// Gets the current session state.
        /// </summary>
        public string SessionState
        {
            get
            {
                return "Session State: " + _model.SessionState;
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingConfigurationViewModel"/> class.
        /// </summary>
        /// <param name="model">The underlying model for this Layout Control view model.</param>
        public LoggingConfigurationViewModel(Element model) : base(model)
        {
            this.AddChannelsCommand = new RelayCommand(this.ExecuteShowAddChannelsDialog);
            this.DeleteChannelsCommand = new RelayCommand(this.ExecuteDeleteChannelsCommand);
            this.BrowseForLogFilePathCommand = new RelayCommand(this.ExecuteBrowseForLogFilePathCommand);
            this.BrowseForVbScriptPathCommand = new RelayCommand(this.ExecuteBrowseForVbScriptFilePathCommand);
            this.BrowseForReportTemplatePathCommand = new RelayCommand(this.ExecuteBrowseForReportTemplateCommand);

            _model = (LoggingConfigurationModel)model;

            _tdmsProperties = new ObservableCollection<WrappedTdmsProperty>(_model.TdmsProperties);
            WeakEventManager<ObservableCollection<WrappedTdmsProperty>, NotifyCollectionChangedEventArgs>.AddHandler(_tdmsProperties, "CollectionChanged", this.TdmsPropertiesCollectionChanged);

            _startTriggerMappings = new ObservableCollection<VariableMappingModel>(_model.TriggerMappings.Where(a => a.MappingType == VariableMappingType.StartTriggerMapping));
            WeakEventManager<ObservableCollection<VariableMappingModel>, NotifyCollectionChangedEventArgs>.AddHandler(_startTriggerMappings, "CollectionChanged", this.StartTriggerMappingsCollectionChanged);

            _stopTriggerMappings = new ObservableCollection<VariableMappingModel>(_model.TriggerMappings.Where(a => a.MappingType == VariableMappingType.StopTriggerMapping));
            WeakEventManager<ObservableCollection<VariableMappingModel>, NotifyCollectionChangedEventArgs>.AddHandler(_stopTriggerMappings, "CollectionChanged", this.StopTriggerMappingsCollectionChanged);

            // When the logging message are added or removed from the message window, notify the command manager to refresh.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(_model, "PropertyChanged", this.ModelSessionStateChanged);
            WeakEventManager<INotifyCollectionChanged, NotifyCollectionChangedEventArgs>.AddHandler(_model.MessageScope.AllMessages, "CollectionChanged", this.OnErrorReported);
        }

        private void OnErrorReported(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // We are adding messages, so we need to ensure that the window is open and has it's DataContext.
                var editSite = DocumentEditSite.GetEditSite(this.View);
                if (editSite != null)
                {
                    var window = editSite.ShowToolWindow(StandardToolWindowIDs.MessageWindowID, true);
                    DesignerNodeHelpers.FlashPlacedFrameworkElement(window, null);
                }
            }
        }

        /// <summary>
        /// Sets up the channel manager and the data source for the selected channels.
        /// </summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();

            _channelManager = new ViewModelComponentCollectionManager<SerializableChannelModel, SerializableChannelViewModel>(this);

            _channelDataSource = new ContentDataSource();
            _channelDataSource.AddColumn(new ColumnDescriptor(SerializableChannelViewModel.GroupColumn));
            _channelDataSource.AddColumn(new ColumnDescriptor(SerializableChannelViewModel.ChannelNameColumn));
            _channelDataSource.AddColumn(new ColumnDescriptor(SerializableChannelViewModel.PathColumn));
            foreach (SerializableChannelViewModel channel in _channelManager.ComponentViewModels)
            {
                this.AddChannelModel(channel);
            }

            _dataViewModel = new ContentSctViewModel(_channelDataSource);

            WeakEventManager<ObservableCollection<SerializableChannelViewModel>, NotifyCollectionChangedEventArgs>.AddHandler(_channelManager.ComponentViewModels, "CollectionChanged", this.ChannelViewModelCollectionChanged);
        }

        /// <summary>
        /// Adds a channel model to the channel data source.
        /// </summary>
        /// <param name="channel">The channel model to add.</param>
        private void AddChannelModel(SerializableChannelViewModel channel)
        {
            _channelDataSource.Add(channel);

            channel.ColumnValueChanged += OnColumnValueChanged;
        }

        /// <summary>
        /// Removes a channel model from channel data source.
        /// </summary>
        /// <param name="channel">The channel model to remove.</param>
        private void RemoveChannelModel(SerializableChannelViewModel channel)
        {
            _channelDataSource.RemoveWhere((i) => { return i.Equals(channel); });

            channel.ColumnValueChanged -= OnColumnValueChanged;
        }

        /// <summary>
        /// Handler for the ColumnValueChanged event on the channel view models.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event data for the event.</param>
        private void OnColumnValueChanged(object sender, ColumnValueChangedEventArgs<IRowContent> e)
        {
            _channelDataSource.NotifyRowColumnValueChanged(e.Row, e.Index, e.Column, null, null);

            if (View != null)
            {
                foreach (DataViewer viewer in View.FindVisualChildren<DataViewer>())
                {
                    BehaviorHelpers.ResetDataViewer(viewer);
                }
            }
        }

        private void ModelSessionStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SessionState")
            {
                NotifyPropertyChanged("SessionState");
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback((_) =>
                {
                    CommandManager.InvalidateRequerySuggested();
                    return null;
                }), null);
            }
        }

        /// <summary>
        /// Gets the command to add channels to logging.
        /// </summary>
        public ICommand AddChannelsCommand { get; private set; }

        /// <summary>
        /// Gets the command to delete a channel from logging.
        /// </summary>
        public ICommand DeleteChannelsCommand { get; private set; }

        /// <summary>
        /// Gets the command which opens the dialog to browse for a log file path
        /// </summary>
        public ICommand BrowseForLogFilePathCommand { get; private set; }

        /// <summary>
        /// Gets the command which opens the dialog to browse for a VBScript path.
        /// </summary>
        public ICommand BrowseForVbScriptPathCommand { get; private set; }

        /// <summary>
        /// Gets the command which opens the dialog to browse for a report template path.
        /// </summary>
        public ICommand BrowseForReportTemplatePathCommand { get; private set; }

        /// <summary>
        /// Gets the SCT ViewModel which represents the columnar grouping of displayed data.
        /// </summary>
        public SctViewModel DataViewModel
        {
            get { return _dataViewModel; }
        }

        /// <summary>
        /// Opens the dialog to choose a path for the VBScript.
        /// </summary>
        /// <param name="obj">Not used</param>
        private void ExecuteBrowseForVbScriptFilePathCommand(object obj)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.DefaultExt = ".vbs"; // Default file extension
            dialog.Filter = "VBScript(.vbs)|*.vbs";

            // Show open file dialog box
            Nullable<bool> result = dialog.ShowDialog();

            if (result == true)
            {
                VbScriptPath = dialog.FileName;
            }
        }

        /// <summary>
        /// Opens the dialog to choose a path for the log file path.
        /// </summary>
        /// <param name="obj">Not used</param>
        private void ExecuteBrowseForLogFilePathCommand(object obj)
        {
            LongPathOpenFolderDialog dialog = new LongPathOpenFolderDialog();
            dialog.InitialDirectory = CompleteLogFilePath;

            // Show open file dialog box
            Nullable<bool> result = dialog.ShowDialog();

            if (result == true)
            {
                CompleteLogFilePath = dialog.FileName;
            }
        }

        /// <summary>
        /// Opens the dialog to choose a path for the report template.
        /// </summary>
        /// <param name="obj">Not used</param>
        private void ExecuteBrowseForReportTemplateCommand(object obj)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.CheckFileExists = true;
            dialog.DefaultExt = ".tdr"; // Default file extension
            dialog.Filter = "DIAdem Layout(.tdr)|*.tdr";

            // Show open file dialog box
            Nullable<bool> result = dialog.ShowDialog();

            if (result == true)
            {
                ReportTemplatePath = dialog.FileName;
            }
        }

        /// <summary>
        /// Opens the dialog to browse for a channel to add.
        /// </summary>
        /// <param name="obj">Not used</param>
        private void ExecuteShowAddChannelsDialog(object obj)
        {
            ((LoggingConfiguration)this.ProxiedElement).ChannelSelectionPopup.ShowSdfBrowser(Host, false);
        }

        /// <summary>
        /// Removes channel from the logging configuration when the Delete Channels button is clicked.
        /// </summary>
        /// <param name="obj">Not used</param>
        private void ExecuteDeleteChannelsCommand(object obj)
        {
            var channelsToRemove = new List<SerializableChannelModel>();
            foreach (DataRowRange selectedRange in _dataViewModel.SelectedRowRanges)
            {
                foreach (int index in selectedRange.Indices)
                {
                    var channelViewModel = _channelDataSource[index] as SerializableChannelViewModel;
                    if (channelViewModel != null)
                    {
                        channelsToRemove.Add((SerializableChannelModel)channelViewModel.Model);
                    }
                }
            }

            using (var transaction = TransactionManager.BeginTransactionIfNecessary("removing channels"))
            {
                foreach (var channel in channelsToRemove)
                {
                    _model.Channels.Remove(channel);
                }
                if (transaction != null)
                {
                    transaction.Commit();
                }
            }

            this.UpdateTabularViewSize();
        }

        /// <summary>
        /// Handler for when the channel view model collection changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event data for the event.</param>
        private void ChannelViewModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    SerializableChannelViewModel channelViewModel = item as SerializableChannelViewModel;
                    if (channelViewModel != null)
                    {
                        this.AddChannelModel(channelViewModel);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    SerializableChannelViewModel channelViewModel = item as SerializableChannelViewModel;
                    if (channelViewModel != null)
                    {
                        this.RemoveChannelModel(channelViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for when the TDMS properties collection changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event data for the event.</param>
        private void TdmsPropertiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                using (var transaction = TransactionManager.BeginTransactionIfNecessary("add property"))
                {
                    var propertyModel = (WrappedTdmsProperty)e.NewItems[0];
                    _model.TdmsProperties.Add(propertyModel);
                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                using (var transaction = TransactionManager.BeginTransactionIfNecessary("Remove property"))
                {
                    var propertyModel = (WrappedTdmsProperty)e.OldItems[0];
                    _model.TdmsProperties.Remove(propertyModel);
                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Handler for when the start trigger mappings collection changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event data for the event.</param>
        private void StartTriggerMappingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                using (var transaction = TransactionManager.BeginTransactionIfNecessary("add mapping"))
                {
                    var mappingModel = (VariableMappingModel)e.NewItems[0];
                    _model.TriggerMappings.Add(mappingModel);
                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                using (var transaction = TransactionManager.BeginTransactionIfNecessary("Remove mapping"))
                {
                    var mappingModel = (VariableMappingModel)e.OldItems[0];
                    _model.TriggerMappings.Remove(mappingModel);
                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Handler for when the stop trigger mappings collection changes.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Event data for the event.</param>
        private void StopTriggerMappingsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                using (var transaction = TransactionManager.BeginTransactionIfNecessary("add mapping"))
                {
                    var mappingModel = (VariableMappingModel)e.NewItems[0];
                    _model.TriggerMappings.Add(mappingModel);

                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                using (var transaction = TransactionManager.BeginTransactionIfNecessary("Remove mapping"))
                {
                    var mappingModel = (VariableMappingModel)e.OldItems[0];
                    _model.TriggerMappings.Remove(mappingModel);

                    if (transaction != null)
                    {
                        transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Creates the logging configuration control.
        /// </summary>
        /// <returns>The logging configuration control.</returns>
        public override object CreateView()
        {
            return new LoggingConfiguration(this, AddChannels);
        }

        /// <summary>
        /// Adds Channels to logging.
        /// </summary>
        /// <param name="channelsToAdd">List of channels to add to logging</param>
        public void AddChannels(IList<object> channelsToAdd)
        {
            using (var transaction = TransactionManager.BeginTransactionIfNecessary("add channels"))
            {
                foreach (SerializableChannelModel channel in channelsToAdd)
                {
                    _model.Channels.Add(channel);
                }

                if (transaction != null)
                {
                    transaction.Commit();
                }
            }

            UpdateTabularViewSize();
        }

        /// <summary>
        /// Update the size of the current tabular view to display existing channels.
        /// </summary>
        private void UpdateTabularViewSize()
        {
            // The table is not resizing automatically upon Add/Delete.  This is to force a rebind when Add/Delete action is performed.
            if (View != null)
            {
                foreach (TabularView myTable in View.FindVisualChildren<TabularView>())
                {
                    myTable.InvalidateMeasure();
                }
            }
        }

        /// <summary>
        /// Adds properties for Tdms write property write from the property popup toolbar button.
        /// </summary>
        /// <param name="propertiesToAdd">Collection of properties to add</param>
        public void AddProperties(Collection<WrappedTdmsProperty> propertiesToAdd)
        {
            using (var transaction = TransactionManager.BeginTransactionIfNecessary("add properties"))
            {
                foreach (WrappedTdmsProperty property in propertiesToAdd)
                {
                    this.TdmsProperties.Add(property);
                }

                if (transaction != null)
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Adds start mapping for trigger write from the mapping popup toolbar button.
        /// </summary>
        /// <param name="mappingsToAdd">Collection of mappings to add</param>
        public void AddStartTriggerMappings(Collection<VariableMappingModel> mappingsToAdd)
        {
            using (var transaction = TransactionManager.BeginTransactionIfNecessary("add mapping"))
            {
                foreach (VariableMappingModel mapping in mappingsToAdd)
                {
                    mapping.MappingType = VariableMappingType.StartTriggerMapping;
                    this.StartTriggerMappings.Add(mapping);
                }

                if (transaction != null)
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Adds stop mapping for trigger write from the mapping popup toolbar button.
        /// </summary>
        /// <param name="mappingsToAdd">Collection of mappings to add</param>
        public void AddStopTriggerMappings(Collection<VariableMappingModel> mappingsToAdd)
        {
            using (var transaction = TransactionManager.BeginTransactionIfNecessary("add mapping"))
            {
                foreach (VariableMappingModel mapping in mappingsToAdd)
                {
                    mapping.MappingType = VariableMappingType.StopTriggerMapping;
                    this.StopTriggerMappings.Add(mapping);
                }

                if (transaction != null)
                {
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Checks if the logging configuration has a valid start trigger.
        /// </summary>
        /// <returns>Whether logging configuration has a valid start trigger or not</returns>
        public bool CheckValidStartTrigger()
        {
            return _model.ValidateStartTriggerAndReportErrors();
        }

        /// <summary>
        /// Checks if the logging configuration has a valid stop trigger.
        /// </summary>
        /// <returns>Whether logging configuration has a valid trigger or not</returns>
        public bool CheckValidStopTrigger()
        {
            return _model.ValidateStopTriggerAndReportErrors();
        }

        #region Component Handling

        /// <summary>
        /// Handles when a component is added.
        /// </summary>
        /// <param name="owner">The owner of the component.</param>
        /// <param name="newComponent">The added component.</param>
        /// <param name="insertedAtIndex">The index where the component is inserted.</param>
        /// <param name="transactionItem">Reference to the transaciton item.</param>
        public override void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
            this.AddNewComponentViewModel(newComponent);
            base.ComponentAdded(owner, newComponent, insertedAtIndex, transactionItem);
        }

        /// <summary>
        /// Internal method for a rebind operation.
        /// </summary>
        /// <param name="oldElement">Old Element</param>
        /// <param name="newElement">New Element</param>
        protected override void Rebind(Element oldElement, Element newElement)
        {
            base.Rebind(oldElement, newElement);
            _channelManager.ClearParameters();
        }

        /// <summary>
        /// Called to add a new component to this element.
        /// </summary>
        /// <param name="componentViewModel">The component view model to add.</param>
        public override void AddComponent(IUIViewModel componentViewModel)
        {
            IViewElementViewModel viewElementVM = componentViewModel as IViewElementViewModel;
            if (viewElementVM != null)
            {
                base.AddComponent(componentViewModel);
            }
        }

        /// <summary>
        /// Handles a component being removed.
        /// </summary>
        /// <param name="owner">The owner of the component.</param>
        /// <param name="oldComponent">The removed element.</param>
        /// <param name="transactionItem">Reference to the transaction.</param>
        public override void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
            base.ComponentRemoved(owner, oldComponent, transactionItem);
            _channelManager.ComponentRemoved(oldComponent);
        }

        /// <summary>
        /// Iterates through child elements and adds compoents to the tree.
        /// </summary>
        /// <param name="newComponent">The new compoent to add to the tree.</param>
        protected virtual void AddNewComponentViewModel(Element newComponent)
        {
            _channelManager.AddNewComponentViewModel(newComponent);
        }

        #endregion

        #region ICreateChildViewModels implementation

        /// <summary>
        /// Finds or creates a child view model for the specified element.
        /// </summary>
        /// <param name="modelElement">The element, whose child view model must be found.</param>
        /// <returns>The child view model found or created, if successful; null, otherwise.</returns>
        public virtual IElementViewModel FindOrCreateChildViewModelForElement(Element modelElement)
        {
            return base.FindOrCreateChildViewModel(modelElement);
        }
        #endregion

        /// <summary>
        /// Clears any logging trigger related error messages at the element level.
        /// </summary>
        public void ClearLoggingTriggerErrors()
        {
            _model.ClearLoggingTriggerErrors();
        }
    }
}
