using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Collections.Generic;

using NationalInstruments.ContextualHelp.View;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// Editor info class for the Logging Configuration editor
    /// </summary>
    public class LoggingSpecificationDocumentEditorInfo : DocumentEditControlInfo<NewLoggingSpecificationControl>
    {
        /// <summary>
        /// Constructor; sets the document and model element for getting the view model we need in the act of 
        /// instantiating the visual editing control.
        /// </summary>
        /// <param name="document">The Logging document</param>
        public LoggingSpecificationDocumentEditorInfo(LoggingSpecificationDocument document)
            : base(
            uniqueId: NewLoggingSpecificationControl.UniqueId,
            document: document,
            modelElement: null,
            controlCreator: () => document.LoggingSpecificationModel.LoggingConfigurationModel,
            displayName: "Logging Specification",
            displayCaption: "No palette",
            largeImageUri: "Resources/LoggingSpecification_32x32.png",
            mediumImageUri: "Resources/LoggingSpecification_24x24.png",
            smallImageUri: "Resources/LoggingSpecification_16x16.png")
        {
            // Clipboard data uses the same format the editing control declares, so copy and paste
            // stay compatible with it.
            ClipboardDataFormat = NewLoggingSpecificationControl.ClipboardDataFormat;
        }
    }

    /// <summary>
    /// Logging Configuration document
    /// </summary>
    [Export(typeof(LoggingSpecificationDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LoggingSpecificationDocument : SourceFileDocument, IProvideOverlayHelp
    {
        /// <summary>
        /// The Logging Configuration Model
        /// </summary>
        public LoggingSpecificationModel LoggingSpecificationModel
        {
            // This is null until InitializeToEnvoy runs. EditsModelElement and
            // FindViewModelForModelElement dereference it, so they require initialization first.
            get; set;
        }

        private readonly string _defaultDocumentName = LocalizedStrings.LoggingSpecificationDocumentType_DefaultDocumentName + ".nivslogx";

        /// <summary>
        /// The initial editor index.
        /// </summary>
        public override int InitialEditorIndex
        {
            // Index 0 is the only editor that CreateDefaultEditControls creates.
            get { return 0; }
        }

        /// <summary>
        /// Gets the default document file name
        /// </summary>
        public string DefaultDocumentName
        {
            get { return _defaultDocumentName; }
        }

        /// <summary>
        /// Called CreateEditorsForDocument
        /// </summary>
        protected override IEnumerable<IDocumentEditControlInfo> CreateDefaultEditControls()
        {
            // The document has exactly one editor, the logging specification control.
            var fileEditorInfos = new List<IDocumentEditControlInfo>();

            var editorInfo = new LoggingSpecificationDocumentEditorInfo(this);
            editorInfo.CanMaximizeAndRestore = true;
            fileEditorInfos.Add(editorInfo);

            return fileEditorInfos;
        }

        /// <summary>
        /// Called to provide the application with the commands available while a document of this type is open in the shell application.
        /// </summary>
        /// <param name="context"></param>
        protected override void CreateCommandContentForDocument(ICommandPresentationContext context)
        {
            // The base commands are added first; the configuration pane and toolbar groups below
            // come on top of them.
            base.CreateCommandContentForDocument(context);

            using (context.AddConfigurationPaneContent())
            using (context.AddGroup(LoggingConfigurationCommands.ConfigurationGroupCommand))
            {
                context.Add(LoggingConfigurationCommands.SetupFilePropertiesCommand);
                context.Add(LoggingConfigurationCommands.SetupTriggerMappingsCommand);
                context.Add(LoggingConfigurationCommands.SetupTdmsPropertiesCommand);
                context.Add(LoggingConfigurationCommands.SetupScriptingCommand);
            }            

            using (context.AddDocumentToolBarContent())
            using (context.AddGroup(ShellToolBar.LeftGroupCommand))
            {
                // Start and Stop logging go into the left group of the document toolbar rather
                // than the configuration pane.
                context.Add(LoggingConfigurationCommands.StartLoggingCommand);
                context.Add(LoggingConfigurationCommands.StopLoggingCommand);
            }
        }

        public override DocumentToolBarViewModel CreateToolBarViewModel()
        {
            DocumentToolBarViewModel viewModel = base.CreateToolBarViewModel();
            viewModel.ShowZoomControl = false;
            return viewModel;
        }

        /// <summary>
        /// Initializes to envoy.
        /// </summary>
        /// <param name="envoy">The envoy.</param>
        public override void InitializeToEnvoy(Envoy envoy)
        {
            base.InitializeToEnvoy(envoy);
            // The base initialization runs first because Definition is read immediately afterward.
            // The cast throws if the envoy's definition is not a LoggingSpecificationModel.
            LoggingSpecificationModel = (LoggingSpecificationModel)Definition;
        }

        /// <summary>
        /// Override to say we are not duplicatable
        /// </summary>
        /// <returns>False; since we aren't duplicatable</returns>
        public override bool CanDuplicateTab()
        {
            // A tab of this document can never be duplicated.
            return false;
        }

        /// <summary>
        /// checks if this document edits the modelElement
        /// </summary>
        /// <param name="modelElement">Element to check if our document edits</param>
        /// <returns>True if the model element is the editing model element</returns>
        public override bool EditsModelElement(Element modelElement)
        {
            // The document claims both the model and its File. This must match the check in
            // FindViewModelForModelElement.
            return
                (modelElement == LoggingSpecificationModel) ||
                (modelElement == LoggingSpecificationModel.File);
        }

        /// <summary>
        /// Override FindViewModelForModelElement to return no view model for the File.
        /// This will prevent the Shell from ever attempting to create an editor for the File.
        /// </summary>
        /// <param name="modelElement">The element that a view model is being requested for.</param>
        /// <param name="options">The <see cref="FindViewModelOptions"/> to be used when finding view models.</param>
        /// <param name="findComplete">
        /// The callback that gets invoked when FindViewModelForModelElement is complete. If no view model
        /// is found, the callback still gets invoked with a value of IViewModel as null.
        /// </param>
        public override void FindViewModelForModelElement(Element modelElement, FindViewModelOptions options, Action<IViewModel> findComplete)
        {
            // For the model and its File, no view model is produced. The callback is still posted
            // through the host with null, so it runs asynchronously rather than before this method
            // returns.
            if ((modelElement == LoggingSpecificationModel) ||
                (modelElement == LoggingSpecificationModel.File))
            {
                //the document doesn't edit the file, so we won't be able to create a view model
                if (findComplete != null)
                {
                    this.Host.BeginInvoke(AsyncTaskPriority.Normal,
                                          () => findComplete(null),
                                          "FindViewModelForModelElement");
                }
                return;
            }

            // All other elements go through the normal lookup.
            base.FindViewModelForModelElement(modelElement, options, findComplete);
        }

        #region Implementation of IProvideOverlayHelp

        /// <summary>
        /// When called, returns the list of <see cref="DocumentOverlayHelpContent" /> instances that should be used to provide overlay help.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Collections.Generic.IEnumerable{T}" /> of <see cref="DocumentOverlayHelpContent" /> instances.
        ///   </returns>
        public IEnumerable<DocumentOverlayHelpContent> GetOverlayHelpContent()
        {
            // There is a single overlay-help entry, anchored on the document editor host.
            return new List<DocumentOverlayHelpContent>
            {
                new DocumentOverlayHelpContent(OverlayHelpProviderVisualId.DocumentEditorHost, "NI.OverlayHelp:VeriStandLoggingSpecificationDocument", LocalizedStrings.OverlayHelpLoggingSpecificationDocument_DescriptionTitle)
            };
        }

        #endregion
    }

    /// <summary>
    /// Document type for a Logging Configuration document
    /// </summary>
    [ExportDocumentAndFileType("Logging Specification", "LoggingSpecification", "Logging Specification", "http://www.ni.com/VeriStand",
                               ExtensionFormatSpecifiers = ".nivslspec",
                               TabbedDocumentDisplayNameFormat = "{0} for {1}",
                               NewFilePriority = 0.4,
                               IsInstantiable = true,
                               NodeCreateCommand = "openDocument {0}",
                               TabSmallImageUri = "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/LoggingSpecification_16x16.png",
                               TabLargeImageUri = "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/LoggingSpecification_32x32.png",
                               ShouldPrefilterCommands = true,
                               SmallImageSource = "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/LoggingSpecification_16x16.png",
                               LargeImageSource = "pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/LoggingSpecification_32x32.png")]
    public class LoggingSpecificationDocumentType : SourceFileDocumentType
    {
        /// <summary>
        /// CreateDocument
        /// </summary>
        /// <param name="envoy">A <see cref="Envoy"/> that will be serving as the
        /// model for this <see cref="Document"/>.</param>
        public override Document CreateDocument(Envoy envoy)
        {
            // Only the host is carried over; the model is assigned later in InitializeToEnvoy.
            return new LoggingSpecificationDocument { Host = Host };
        }
    }
}
