// Stand-in for NI's editor framework (namespaces NationalInstruments.ContextualHelp and NationalInstruments.ContextualHelp.View:
// help links, info tips, overlay help, document types): written from the plug-in's callers; not NI code.
// Help cannot be shown here: invoking a help link records and logs it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.ContextualHelp
{
    /// A document type: makes the document that edits an envoy.
    public partial interface IDocumentType
    {
        Document CreateDocument(Envoy envoy);
        Envoy SelectAlternateEnvoyForDocument(Envoy envoy);
    }

    /// Kinds of help text.
    public static partial class HelpTypes
    {
        public const string ContextHelp = "ContextHelp";
    }

    /// Gives the context help of a view model (attached to it as a service).
    public partial interface IContextHelpInfoService
    {
        bool ProvidesContextHelp { get; }
        string GetHelpId();
    }

    /// Context help of an element view model: the help id is the model's type name.
    public partial class ElementContextHelpInfoService : IContextHelpInfoService
    {
        public ElementContextHelpInfoService(object viewModel, bool providesContextHelp)
        {
            ViewModel = viewModel;
            ProvidesContextHelp = providesContextHelp;
        }

        public object ViewModel { get; }

        public bool ProvidesContextHelp { get; }

        public virtual string GetHelpId()
        {
            var model = (ViewModel as IViewModel)?.Model ?? ViewModel;
            return model == null ? string.Empty : HelpCommonHelpers.CreateFullHelpId("NI", model.GetType().Name, string.Empty);
        }
    }

    /// Help ids, CHM help links and the help commands.
    public static partial class HelpCommonHelpers
    {
        private static readonly HashSet<Type> _overlayHelpDisabledTypes = new HashSet<Type>();
        private static readonly List<string> _invokedLinks = new List<string>();

        public static readonly ICommandEx ReferenceHelpCommand =
            new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = "NI.HelpCommands:ReferenceHelp", LabelTitle = "Reference help" };

        public static readonly ICommandEx ReferenceHelpMenuCommand =
            new RelayCommandEx(RelayCommandEx.HandleNoOp) { UniqueId = "NI.HelpCommands:ReferenceHelpMenu", LabelTitle = "_Reference help", MenuParent = MenuPathCommands.HelpMenu };

        /// "Domain:Kind" (with an optional suffix) as help ids are written.
        public static string CreateFullHelpId(string domainName, string kind, string suffix)
        {
            string id = string.IsNullOrEmpty(domainName) ? kind : domainName + ":" + kind;
            return string.IsNullOrEmpty(suffix) ? id : id + "." + suffix;
        }

        /// A link into a compiled help file: "file.chm::/topic.html[#anchor][?query]".
        public static string CreateChmHelpLink(string chmFile, string topic, string anchor = "", string query = "")
        {
            string link = string.Format(CultureInfo.InvariantCulture, "{0}::/{1}", chmFile, topic);
            if (!string.IsNullOrEmpty(anchor))
            {
                link += "#" + anchor;
            }

            if (!string.IsNullOrEmpty(query))
            {
                link += "?" + query;
            }

            return link;
        }

        public static void InvokeChmHelpLink(ICompositionHost host, string chmHelpLink)
        {
            lock (_invokedLinks)
            {
                _invokedLinks.Add(chmHelpLink);
            }

            System.Diagnostics.Trace.WriteLine("Help requested: " + chmHelpLink);
        }

        /// Overlay help is not shown automatically for documents of the type.
        public static void DisableOverlayHelpAutoDisplayForType(ICompositionHost host, Type documentType)
        {
            lock (_overlayHelpDisabledTypes)
            {
                _overlayHelpDisabledTypes.Add(documentType);
            }
        }
    }

    /// Info tips (title tool tips with a help id) of dialog elements.
    public static partial class InfoTipProvider
    {
        public static readonly DependencyProperty HelpIdProperty =
            DependencyProperty.RegisterAttached("HelpId", typeof(string), typeof(InfoTipProvider), new PropertyMetadata(null));

        public static void SetupInfoTipForDialogElement(FrameworkElement element, string title, string helpId)
        {
            if (element == null)
            {
                return;
            }

            element.SetValue(HelpIdProperty, helpId);
            if (!string.IsNullOrEmpty(title))
            {
                element.ToolTip = title;
            }
        }

        public static void SetCustomPlacement(FrameworkElement element, PlacementMode placement)
        {
            if (element != null)
            {
                ToolTipService.SetPlacement(element, placement);
            }
        }
    }

    /// Info tips of controls.
    public static partial class InfoTipHelper
    {
        public static void SetupInfoTip(this FrameworkElement element, string title, string helpId) =>
            InfoTipProvider.SetupInfoTipForDialogElement(element, title, helpId);

        public static void RemoveInfoTip(UIElement element)
        {
            if (element is FrameworkElement frameworkElement)
            {
                frameworkElement.ClearValue(InfoTipProvider.HelpIdProperty);
                frameworkElement.ClearValue(FrameworkElement.ToolTipProperty);
            }
        }
    }
}

namespace NationalInstruments.ContextualHelp.View
{
    /// Where an overlay help item is placed.
    public enum OverlayHelpProviderVisualId
    {
        DocumentHost,
        DocumentEditorHost,
        RunMode
    }

    /// One overlay help item of a document.
    public partial class DocumentOverlayHelpContent
    {
        public DocumentOverlayHelpContent(OverlayHelpProviderVisualId visualId, string helpId, string title)
        {
            HelpId = helpId;
            Title = title;
        }
        public string HelpId { get; }
        public string Title { get; }
    }

    /// A document that offers overlay help.
    public partial interface IProvideOverlayHelp
    {
        IEnumerable<DocumentOverlayHelpContent> GetOverlayHelpContent();
    }

    /// The tool bar of a document.
    public partial class DocumentToolBarViewModel
    {
        public DocumentToolBarViewModel(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public bool ShowZoomControl { get; set; } = true;
    }
}
