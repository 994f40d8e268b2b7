using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.VeriStand.Design.LoggingSpecification;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
    /// <summary>
    /// New, designer-based editing control for Logging Configuration
    /// </summary>
    [TemplatePart(Name = "PART_designer", Type = typeof(DesignerEditControl))]
    [TemplatePart(Name = "PART_editLoggingConfiguration", Type = typeof(LoggingConfigurationGrid))]
    public class NewLoggingSpecificationControl : DocumentEditControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Dependency property for the view of the Logging Configuration
        /// </summary>
        public static readonly DependencyProperty LogConfigurationViewProperty =
            DependencyProperty.Register("LogConfigurationView", typeof(LoggingConfiguration),
            typeof(NewLoggingSpecificationControl),
            new PropertyMetadata(null));

        /// <summary>
        /// The clipboard data format registered for this editor.
        /// </summary>
        public static readonly string ClipboardDataFormat =
            ClipboardFormatHelper.RegisterClipboardFormat(NationalInstruments.Core.DragDrop.NIDataFormatPrefix + "No Palette", "Logging Configuration");

        /// <summary>
        /// The unique id for this document edit control via IDocumentEditControlInfo.
        /// </summary>
        public const string UniqueId = "NI.VeriStand.LoggingSpecificationEditor";

        private DesignerEditControl _designer;

        /// <summary>
        /// Gets the configuration model.
        /// </summary>
        /// <value>The configuration model.</value>
        public LoggingConfigurationModel LogConfigurationModel
        {
            get
            {
                // Depends on the document being available through EditorInfo.
                return LoggingSpecificationDocument.LoggingSpecificationModel.LoggingConfigurationModel;
            }
        }

        /// <summary>
        /// The LoggingConfiguration view that this control hosts
        /// </summary>
        public LoggingConfiguration LogConfigurationView
        {
            get { return GetValue(LogConfigurationViewProperty) as LoggingConfiguration; }
            set { SetValue(LogConfigurationViewProperty, value); }
        }

        /// <summary>
        /// The Document associated with our EditControl.
        /// </summary>
        public LoggingSpecificationDocument LoggingSpecificationDocument
        {
            // The cast throws if the edited document is not a LoggingSpecificationDocument.
            get { return (LoggingSpecificationDocument)EditorInfo.Document; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public NewLoggingSpecificationControl()
        {
            PlatformSupport.SetFocusable(this, true);
            DefaultStyleKey = typeof(NewLoggingSpecificationControl);
            Loaded += HandleLoaded;
            Unloaded += HandleUnloaded;
            IsTabStop = false;
        }

        private LoggingConfigurationGrid _loggingConfigurationGrid;

        /// <summary>
        /// Apply the template to this control
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _designer = GetTemplateChild("PART_designer") as DesignerEditControl;
            _loggingConfigurationGrid = GetTemplateChild("PART_editLoggingConfiguration") as LoggingConfigurationGrid;
        }

        #region initialize logging specification

        private void InitializeLoggingConfiguration()
        {
            // Needs the template applied first, since Designer and _loggingConfigurationGrid come
            // from template parts and are dereferenced here without null checks.
            var view = Designer.ViewModel.TryGetVisualForModel(LogConfigurationModel).Visual as LoggingConfiguration;

            IUIViewModel uiViewModel = (IUIViewModel)Designer.ViewModel.FindOrCreateViewModelForModel(null, LogConfigurationModel);
            // The designer may already hold a visual for this model. One is created only when it
            // does not, so an existing view is reused rather than duplicated.
            if (view == null)
            {
                //If there isn't a view already, we need to create one for the codegen
                UIViewModelHelpers.EnsureViewCreated(uiViewModel);
                view = (LoggingConfiguration)uiViewModel.Entry.ProxiedElement;
            }

            // The view must exist before it is stored and placed in the grid, so this follows the
            // creation step above.
            LogConfigurationView = view;

            // Binding to the view property has to happen after it's been created, since it's not guaranteed to be ready
            // before then.
            _loggingConfigurationGrid.Content = view;
            // Raised by hand for INotifyPropertyChanged listeners, because setting the dependency
            // property alone does not raise PropertyChanged.
            OnPropertyChanged("LogConfigurationView");

            // Links the view back to its model and then announces it to the designer, so the
            // designer can map between the visual and LogConfigurationModel.
            DesignerNodeProperties.SetModelElement(view, LogConfigurationModel);
            Designer.RaiseEvent(new ModelVisualAddedEventArgs(Designer, uiViewModel, LogConfigurationModel));

            ZoomEnabled = false;
        }
        #endregion

        /// <summary>
        /// Gets the designer control.
        /// </summary>
        public override DesignerEditControl Designer
        {
            get { return _designer; }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // The control itself is tagged with the model before the view is built, so both carry
            // the same model element.
            DesignerNodeProperties.SetModelElement(this, LogConfigurationModel);
            InitializeLoggingConfiguration();
        }

        /// <summary>
        /// Creates the default tool.
        /// </summary>
        /// <returns>The default tool.</returns>
        protected override IDesignerToolViewModel CreateDefaultTool()
        {
            var navigateToolViewModel = new NavigateToolViewModel { PanOnModifier = true };
            var autoTool = new AutoToolViewModel(new Collection<IDesignerToolViewModel>
            {
                navigateToolViewModel,
                new BasicMouseToolViewModel()
            }) { UseCustomEventRouting = false };
            return autoTool;
        }

        private ITransactionManager _watchedTransactionManager;

        private ITransactionManager WatchedTransactionManager
        {
            set
            {
                // Detaches from the previous manager before replacing it, so at most one
                // transaction manager is watched at a time. Assigning null only detaches.
                if (_watchedTransactionManager != null)
                {
                    TransactionStateChangedEventManager.RemoveListener(_watchedTransactionManager, this);
                }
                _watchedTransactionManager = value;
                if (_watchedTransactionManager != null)
                {
                    TransactionStateChangedEventManager.AddListener(_watchedTransactionManager, this);
                }
            }
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            // Loaded re-attaches, so a control that is unloaded and loaded again resumes
            // listening.
            WatchedTransactionManager = null;
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // With no document or no definition, nothing is watched.
            if ((LoggingSpecificationDocument != null) && (LoggingSpecificationDocument.Definition != null))
            {
                WatchedTransactionManager = LoggingSpecificationDocument.Definition.TransactionManager;
            }
        }

        /// <summary>
        /// Called when this instance is cleaned up.
        /// </summary>
        protected override void OnCleanup()
        {
            // The proxied entry is removed only when initialization got as far as setting a view.
            if (LogConfigurationView != null)
            {
                UIViewModelHelpers.RemoveProxiedEntry(Designer.ViewModel.FindOrCreateViewModelForModel(null, LogConfigurationModel) as IUIViewModel);
            }

            // Also cleared here so the listener is dropped even when cleanup happens without an
            // Unloaded event.
            WatchedTransactionManager = null;

            // Base cleanup runs last, after this control's own state is released.
            base.OnCleanup();
        }

        /// <summary>
        /// Called when [got focus].
        /// </summary>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // Designer is null until the template supplies PART_designer. Focus is forwarded to it
            // only when present.
            DesignerEditControl designer = Designer;
            designer?.Focus();
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property on this object changes.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
