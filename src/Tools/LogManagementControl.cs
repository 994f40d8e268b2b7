/*
 * A "Log Management" tool window that lists the logging specification documents of the active
 * project. LogManagementType creates the control and its view model and binds them together. The
 * view model fills LogDocuments from the project's qualified targets that have the logging
 * specification binding keyword. It binds each one to a document, either at once when its file is
 * already loaded or after an asynchronous load, and adds the document in a completion callback.
 * The list is refreshed when the document manager raises property changes, and it is cleared and
 * rebuilt when the active project changes or an observed envoy's model detaches.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using NationalInstruments.Composition;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Design.LoggingSpecification;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.Tools
{    
    /// <summary>
    /// UI control to wrap dock control
    /// </summary>
    public class LogManagementControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// Constructor for log manager control
        /// </summary>
        public LogManagementControl()
        {
            // The default style key makes the control take its template from the style keyed by
            // its own type.
            PlatformInitialize();
        }

        /// <summary>
        /// Gets/sets view model
        /// </summary>
        public LogManagementControlViewModel ViewModel
        {
            get { return (LogManagementControlViewModel)DataContext; }
            // The view model lives in DataContext, so template bindings reach it directly; the
            // getter casts DataContext back to the view model type.
            set { Core.DataContext.SetDataContext(this, value); }
        }

        private void PlatformInitialize()
        {
            DefaultStyleKey = typeof(LogManagementControl);
        }
    }

    /// <summary>
    /// View model to abstract presentation logic from control implementation
    /// </summary>
    public class LogManagementControlViewModel : ToolWindowViewModelBase, IModelObserver
    {
        /// <summary>
        /// Constructor for control model
        /// </summary>
        /// <param name="host"></param>
        /// <param name="editSite"></param>
        public LogManagementControlViewModel(ICompositionHost host, ToolWindowEditSite editSite)
        {
            Host = host;
            EditSite = editSite;
            // The collection must exist before UpdateLogDocList runs, because the completion
            // callbacks add into it.
            LogDocuments = new ObservableCollection<LoggingSpecificationDocument>();
            UpdateLogDocList();
            // A weak handler lets the document manager raise events without keeping this view
            // model alive.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(Host.GetSharedExportedValue<IDocumentManager>(),
                "PropertyChanged", DocumentManagerPropertyChanged);
        }

        private void DocumentManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Once the host is disposed, the refresh is skipped, because it would query the host
            // for shared exports.
            if (Host.IsDisposed)
                return;

            // When a document opens, the list is rescanned without clearing it; entries that are
            // already listed are filtered out in the bind callback.
            if (e.PropertyName == "DocumentOpened")
                UpdateLogDocList();

            // When the project changes, the list is cleared first so that no documents from the
            // previous project remain.
            if (e.PropertyName == "ActiveProject")
            {
                LogDocuments.Clear();
                UpdateLogDocList();
            }
        }

        private void AddAllLogDocChildren(System.Collections.Generic.IEnumerable<Envoy> logDocEnvoys)
        {
            foreach (var childEnvoy in logDocEnvoys)
            {
                if (childEnvoy != null &&
                    childEnvoy.Definition != null &&
                    childEnvoy.ModelDefinitionType == LoggingSpecificationModel.BindingKeyword)
                {
                    // The callback can run after a later load completes, so it uses this local to
                    // register the observer on the envoy whose document arrived.
                    var childCopy = childEnvoy;
                    BindDocument(Host.GetSharedExportedValue<IDocumentManager>(), childEnvoy, (doc, e) =>
                    {
                        var logDoc = doc as LoggingSpecificationDocument;
                        // A failed load delivers a null document, which is skipped, as is a
                        // document instance that is already listed.
                        if (logDoc != null && !LogDocuments.Contains(logDoc))
                        {
                            // A different document instance with the same non-empty storage path
                            // replaces the old entry, so a file bound again shows up only once.
                            if (!string.IsNullOrEmpty(logDoc.StoragePath))
                            {
                                var removeDoc = LogDocuments.FirstOrDefault(l => l.StoragePath == logDoc.StoragePath);
                                if (removeDoc != null)
                                    LogDocuments.Remove(removeDoc);
                            }
                            // Observing the envoy lets a detach reach ModelDetached, which
                            // rebuilds the whole list.
                            childCopy.AddObserver(this);
                            LogDocuments.Add(logDoc);
                        }
                    });
                }
            }
        }

        private static void BindDocument(IDocumentManager documentManager, Envoy envoy, Action<Document, Exception> operationComplete)
        {
            var service = envoy.QueryService<IReferencedFileService>().FirstOrDefault();
            if (service != null && service.ReferencedFileLoaded)
            {
                // When the referenced file is already loaded, the document is bound and the
                // callback runs synchronously with no exception.
                var document = documentManager.BindDocument(envoy);
                operationComplete(document, null);
            }
            else
            {
                // Async load of envoy
                var loadOptions = new EnvoyLoadOptions { OpenPriority = Core.AsyncTaskPriority.UserInteractiveLower1 };
                // Otherwise the envoy loads on the host dispatcher at a lowered interactive
                // priority. On failure the callback gets a null document with the exception, and
                // the load result is disposed once the callback returns.
                envoy.BeginLoad((lsf, exception) =>
                {
                    Document doc = null;
                    if (exception == null)
                        doc = documentManager.BindDocument(lsf.Envoy);
                    operationComplete(doc, exception);
                    lsf.Dispose();
                }, envoy.Host.Dispatcher, loadOptions);
            }
        }

        private void UpdateLogDocList()
        {
            // App should be open
            if (Host.GetSharedExportedValue<IDocumentManager>() != null)
            {
                // A project should be open
                var project = Host.GetSharedExportedValue<IDocumentManager>().ActiveProject;
                if (project != null)
                {
                    // The scan takes every qualified target in the project whose model definition
                    // type matches the binding keyword.
                    var logDocEnvoys = project.AllQualifiedTargets.Where(e => e.ModelDefinitionType == LoggingSpecificationModel.BindingKeyword);
                    AddAllLogDocChildren(logDocEnvoys);
                }
            }
        }

        /// <summary>
        /// Set of log specification docs in active project
        /// </summary>
        public ObservableCollection<LoggingSpecificationDocument> LogDocuments { get; private set; }

        /// <summary>
        ///  Host of this UI control
        /// </summary>
        public ICompositionHost Host { get; set; }
        
        #region Model Observer Methods
        /// <summary>
        /// Property and component changes do not affect the list; only a detach does.
        /// </summary>
        public void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
        {
        }

        public void ComponentAdded(Element owner, Element newComponent, int insertedAtIndex, TransactionItem transactionItem)
        {
        }

        public void ComponentRemoved(Element owner, Element oldComponent, TransactionItem transactionItem)
        {
        }

        public bool ModelDetached(Element modelElement)
        {
            // The list is rebuilt from scratch, and true is returned to the observer mechanism.
            LogDocuments.Clear();
            UpdateLogDocList();
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Class defining the SCT Log Panel
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(IToolWindowType))]
    [System.ComponentModel.Composition.ExportMetadata("UniqueID", "{05F5E8D3-F171-40F7-8902-3E008A149074}")]
    [NationalInstruments.Composition.Name("Log Management")]
    [System.ComponentModel.Composition.ExportMetadata("SmallImagePath", @"pack://application:,,,/NationalInstruments.VeriStand.Configuration;component/Resources/LogManagement_16.png")]
    [System.ComponentModel.Composition.ExportMetadata("LargeImagePath", "")]
    [System.ComponentModel.Composition.ExportMetadata("DefaultCreationTime", ToolWindowCreationTime.ApplicationStartup)]
    [System.ComponentModel.Composition.ExportMetadata("DefaultCreationMode", ToolWindowCreationMode.AutoHide)]
    [System.ComponentModel.Composition.ExportMetadata("DefaultLocation", ToolWindowLocation.Left)]
    [System.ComponentModel.Composition.ExportMetadata("AssociatedDocumentType", "")]
    [System.ComponentModel.Composition.ExportMetadata("Weight", 0.52)]
    [System.ComponentModel.Composition.ExportMetadata("ForceOpenPinned", false)]
    [System.ComponentModel.Composition.ExportMetadata("CanMaximizeRestoreAndClose", true)]
    [System.ComponentModel.Composition.ExportMetadata("StandardHeight", 93.0)]
    [System.ComponentModel.Composition.ExportMetadata("VisibleInApplicationMenu", VisibilityOption.Visible)]
    public class LogManagementType : ToolWindowType
    {
        public override IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite)
        {
            var toolWindow = new LogManagementControl();
            // The view model gets this tool window type's Host and becomes the control's
            // DataContext before BindToView; the view model, not the control, is returned to the
            // shell.
            var viewModel = new LogManagementControlViewModel(Host, editSite);
            toolWindow.ViewModel = viewModel;
            viewModel.BindToView(toolWindow);
            return viewModel;
        }
    }
   
}
