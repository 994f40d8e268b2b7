/*
 * A WPF control that shows configuration visuals for one or more palette elements and applies them
 * to the system definition. It is built either from the palette's current selection, turning each
 * selected item into a configuration view model, or from a single given view model. Initialize
 * stores the view models, builds a command visual factory context for them and hooks load and
 * unload. While loaded, the control is registered as a command source locator with the site's
 * command content manager. Applying the template fills a StackPanel part through a visual
 * recycler. ShowWindow shows the control in an OK/Cancel dialog, and OK applies every view model
 * in one transaction, then reselects the affected nodes in the palette.
 */
using NationalInstruments.CBSCommon.Controls;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.Validation;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.SystemStorage.SystemDefinition;
using NationalInstruments.VeriStand.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Control which allows configuration of palette items.
    /// </summary>
    public class SystemDefinitionPaletteConfigurationControl : Control, ICommandSourceLocator
    {
        /// <summary>
        /// The recycler creates and reuses the command visuals placed in the content panel, and
        /// FindCommandSource looks commands up in it. The const GestureLocation can be used in this
        /// field initializer because it is a compile-time constant.
        /// </summary>
        private VisualRecycler _recycler =
            new VisualRecycler(GestureLocation)
            {
                InitialCreateLabel = true,
                InitialMargin = new Core.SMThickness(5f)
            };

        /// <summary>
        /// The collection of configuration viewModels for the Front Panel Elements to be configured.
        /// </summary>
        public IEnumerable<SystemDefinitionPaletteElementViewModel> ConfigurationViewModels { get; private set; }

        private const string GestureLocation = "SystemDefinitionConfiguration";
        /// <summary>
        /// This must match the name of a StackPanel in the control template; otherwise
        /// PopulateVisuals does nothing.
        /// </summary>
        private const string ConfigurationContentPartName = "Part_ConfigurationContent";

        /// <summary>
        /// Set in Initialize, which runs in the constructor. Template application, and so
        /// PopulateVisuals, can therefore rely on it being non-null.
        /// </summary>
        private CommandVisualFactoryContext _context;
        private DocumentEditSite _site;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDefinitionPaletteConfigurationControl"/> class.
        /// </summary>
        public SystemDefinitionPaletteConfigurationControl(DocumentEditSite site)
        {
            // ToList runs the query once. Later enumerations, when building the context or
            // committing, reuse the same view models instead of re-reading the selection and
            // creating new ones.
            var configurationViewModels = SystemDefinitionPaletteControl.FindPaletteControl(site)
                .GetSelectedItems()
                .Select(bnt => bnt.CreatePaletteConfigurationViewModel(site.Host))
                .ToList();
            Initialize(configurationViewModels, site);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemDefinitionPaletteConfigurationControl"/> class.
        /// </summary>
        public SystemDefinitionPaletteConfigurationControl(SystemDefinitionPaletteElementViewModel configurationViewModel, DocumentEditSite site)
        {
            // Wraps the single view model so both constructors go through the same Initialize
            // path.
            Initialize(new[] { configurationViewModel }, site);
        }

        private void Initialize(IEnumerable<SystemDefinitionPaletteElementViewModel> configurationViewModels, DocumentEditSite site)
        {
            ConfigurationViewModels = configurationViewModels;
            _context = GetConfigurationCommandVisualFactoryContext(configurationViewModels, site);
            _site = site;
            // Makes WPF look up the default style, and thus the template with the content part,
            // keyed by this type.
            DefaultStyleKey = typeof(SystemDefinitionPaletteConfigurationControl);
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// CommandVisualFactoryContext for the particular Configuration object
        /// </summary>
        private static CommandVisualFactoryContext GetConfigurationCommandVisualFactoryContext(IEnumerable<SystemDefinitionPaletteElementViewModel> configurationViewModels, DocumentEditSite site)
        {
            // The manager's context supplies the document, host, site and command contents. The
            // new context keeps those but uses the configuration view models as its subject.
            var context = site.CommandContentManager.GetContext(configurationViewModels);
            return new CommandVisualFactoryContext(context.Document, configurationViewModels, context.Host, context.Site, context.CommandContents, false);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Registration lasts only while the control is loaded and is undone in OnUnloaded, so
            // the manager can find commands in these visuals only while they are on screen.
            _site.CommandContentManager.RegisterCommandSourceLocator(this);

            // Moves keyboard focus to the first focusable element inside the control.
            this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _site.CommandContentManager.UnregisterCommandSourceLocator(this);
        }

        /// <summary>
        /// Called when the <see cref="Control.Template"/> property changed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PopulateVisuals();
        }

        private void PopulateVisuals()
        {
            // If the template lacks the part, or it is not a StackPanel, the method returns
            // without adding any visuals.
            if (!(GetTemplateChild(ConfigurationContentPartName) is StackPanel configurationContentPart)) return;
            var commandContent = _context.GetSystemDefinitionConfigurationContent();
            if (commandContent == null) return;

            // Clearing first means a later template apply replaces the visuals instead of adding a
            // second set.
            configurationContentPart.Children.Clear();
            var configurationContentVisualCollectionProvider = new CollectionOrderVisualCollectionProvider(configurationContentPart.Children);
            _recycler.PopulateVisuals(configurationContentVisualCollectionProvider, commandContent.Content, _context);
        }

        /// <summary>
        /// Returns the command source for the supplied command.
        /// </summary>
        public ICommandSourceEx FindCommandSource(ICommandEx command, DocumentEditSite editSite, bool show)
        {
            // The editSite argument is not used; the lookup searches only this control's recycled
            // visuals.
            return _recycler.FindCommandSource(command, show);
        }

        /// <summary>
        /// The predicate accepts every source, so all command sources held by the recycler are
        /// returned.
        /// </summary>
        internal IEnumerable<ICommandSourceEx> AllCommandSources => _recycler.FindCommandSources(_ => true);

        /// <summary>
        /// Called when showing the configuration window.
        /// </summary>
        public void ShowWindow(string windowTitle)
        {
            // Captured when the window opens, so OK applies changes to the element that was active
            // then, even if another becomes active before OK is pressed.
            var forWho = _site.Host.GetActiveSystemDefinitionElement();
            // On OK the commit runs, on Cancel the empty action does nothing, and the final
            // predicate returns true for any input.
            _site.Host.ConfigurationDialogManager().ShowConfigurationWindow(
                ConfigurationDialogMode.OkayCancel,
                this,
                windowTitle,
                null,
                () => CommitSystemDefinitionChanges(this, forWho),
                () => { },
                (p, h, s) => true);
        }

        /// <summary>
        /// Populates the system definition file with changes from the selected palette items.
        /// </summary>
        private static void CommitSystemDefinitionChanges(SystemDefinitionPaletteConfigurationControl configurationControl, Element forWho)
        {
            // A set, so a node returned by several view models is counted and reselected only
            // once.
            HashSet<BaseNode> affectedNodes = new HashSet<BaseNode>();
            // All view models apply inside one transaction, so their changes are committed
            // together.
            using (var transaction = forWho.TransactionManager.BeginTransaction("Apply system definition configuration from palette"))
            {
                foreach(var vm in configurationControl.ConfigurationViewModels)
                {
                    affectedNodes.AddRange(vm.ApplyConfiguration(forWho));
                }

                transaction.Commit();
            }

            // The palette selection is changed only when at least one node was affected.
            if (affectedNodes.Any())
            {
                var paletteControl = SystemDefinitionPaletteControl.FindPaletteControl(configurationControl._site);
                // Selection is queued through the host's BeginInvoke instead of running inline,
                // and nodes are selected by their NodePath values.
                configurationControl._site.Host.BeginInvoke((Action)(() => paletteControl.SelectNodes(affectedNodes.Select(n => n.NodePath))), $"{nameof(CommitSystemDefinitionChanges)}");
            }
        }
    }
}
