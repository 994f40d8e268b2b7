// Stand-in for NI's HMI framework screen support (namespace NationalInstruments.Hmi.Core.Screen):
// written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.ContextualHelp.View;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Hmi.Core.Screen
{
    /// <summary>Priorities used by screens when they post work to the host.</summary>
    public static partial class PriorityGroups
    {
        public static readonly AsyncTaskPriority ErrorReportingPriority = AsyncTaskPriority.Normal;
        public static readonly AsyncTaskPriority DialogBoxPriority = AsyncTaskPriority.UI;
        public static readonly AsyncTaskPriority SingleScreenUpdatePriority = AsyncTaskPriority.UI;
        public static readonly AsyncTaskPriority RepeatingScreenUpdatePriority = AsyncTaskPriority.Render;
        public static readonly AsyncTaskPriority DispatcherRepeatingScreenUpdatePriority = AsyncTaskPriority.Render;
    }

    /// <summary>Commands on channel-bound screen controls.</summary>
    public static partial class ChannelCommands
    {
        /// <summary>Selects the channels of the selected controls in the system explorer (through <see cref="SelectChannelCommandExecuted"/>).</summary>
        public static readonly ShellSelectionRelayCommand SelectChannelCommand = new ShellSelectionRelayCommand(SelectChannel, CanSelectChannel)
        {
            LabelTitle = "Select Channel",
            UniqueId = "NI.ChannelCommands:SelectChannelCommand"
        };

        /// <summary>Raised when <see cref="SelectChannelCommand"/> runs, with the channels of the selected controls.</summary>
        public static event EventHandler<SelectChannelCommandExecutedEventArgs> SelectChannelCommandExecuted;

        private static IList<string> ChannelsOf(IEnumerable<IViewModel> selection) =>
            (selection ?? Enumerable.Empty<IViewModel>())
                .Select(viewModel => viewModel.Model).OfType<Element>()
                .SelectMany(ChannelUtilities.GetBoundChannels)
                .Distinct()
                .ToList();

        private static bool CanSelectChannel(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
            => ChannelsOf(selection).Count > 0;

        private static void SelectChannel(ICommandParameter parameter, IEnumerable<IViewModel> selection, Composition.ICompositionHost host, DocumentEditSite site)
        {
            SelectChannelCommandExecuted?.Invoke(null, new SelectChannelCommandExecutedEventArgs(site, ChannelsOf(selection)));
        }
    }

    /// <summary>Event data of <see cref="ChannelCommands.SelectChannelCommandExecuted"/>.</summary>
    public partial class SelectChannelCommandExecutedEventArgs : EventArgs
    {
        public SelectChannelCommandExecutedEventArgs(DocumentEditSite site, IEnumerable<string> channelsToSelect)
        {
            Site = site;
            ChannelsToSelect = channelsToSelect?.ToList() ?? new List<string>();
        }

        public DocumentEditSite Site { get; }

        public IList<string> ChannelsToSelect { get; }
    }

    /// <summary>
    /// Root model of a screen document. It observes the data engine and forwards the life cycle to its own virtual methods.
    /// </summary>
    public abstract partial class BaseScreenModel : Definition, IDataEngineStateChangeObserver
    {
        public virtual Task InitializeScreenAsync() => Task.CompletedTask;

        public virtual Task OnConnectingAsync() => Task.CompletedTask;

        public virtual Task OnConnectedAsync() => Task.CompletedTask;

        public virtual Task OnDisconnectingAsync() => Task.CompletedTask;

        public virtual Task OnDisconnectedAsync() => Task.CompletedTask;

        public virtual Task OnStartAsync() => Task.CompletedTask;

        public virtual Task OnShutdownAsync() => Task.CompletedTask;

        public virtual Task FinalizeCloseAsync() => Task.CompletedTask;

        /// <summary>The type of a property of the screen; null when the screen does not know the property.</summary>
        public virtual Type GetPropertyType(PropertySymbol identifier) => null;

        /// <summary>The surface that holds the controls of the screen (the first child that is a visual model).</summary>
        public virtual Element ScreenSurface => Components.OfType<Element>().FirstOrDefault() ?? CreateScreenSurface();
    }

    /// <summary>Document of a screen file.</summary>
    public abstract partial class BaseScreenDocument : SourceFileDocument
    {
        private readonly Dictionary<object, FileSystemWatcher> _watchers = new Dictionary<object, FileSystemWatcher>();

        /// <summary>Whether the screen is locked (operate mode only).</summary>
        public bool IsLocked { get; set; }

        /// <summary>The screen model of this document.</summary>
        public BaseScreenModel Screen => Envoy?.ReferenceDefinition as BaseScreenModel;

        public virtual void OnOperateMode(DocumentEditSite site)
        {
        }

        public virtual void OnEditMode(DocumentEditSite site)
        {
        }

        public virtual IEnumerable<DocumentOverlayHelpContent> GetOverlayHelpContent() => Enumerable.Empty<DocumentOverlayHelpContent>();

        /// <summary>The file watcher of an owner (e.g. a control watching its sequence file); created on first request.</summary>
        public FileSystemWatcher GetFileSystemWatcher(object owner, FileSystemEventHandler changed, RenamedEventHandler renamed)
        {
            lock (_watchers)
            {
                if (!_watchers.TryGetValue(owner, out var watcher))
                {
                    watcher = new FileSystemWatcher();
                    watcher.Changed += changed;
                    watcher.Renamed += renamed;
                    _watchers[owner] = watcher;
                }

                return watcher;
            }
        }

        /// <summary>Stops and forgets the file watcher of an owner.</summary>
        public void RemoveFileSystemWatcher(object owner)
        {
            FileSystemWatcher watcher;
            lock (_watchers)
            {
                if (!_watchers.TryGetValue(owner, out watcher))
                {
                    return;
                }

                _watchers.Remove(owner);
            }

            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }
    }

    /// <summary>Edit control of a screen document.</summary>
    public abstract partial class BaseScreenEditControl : DocumentEditControl
    {
        protected virtual string PaletteBaseName => string.Empty;

        /// <summary>Adds the context menu commands of the screen surface (UI hook).</summary>
        protected virtual void AddScreenSurfaceMenuCommands(CreateContextMenuRoutedEventArgs args)
        {
        }

        /// <summary>Adds the configuration pane commands of the selected elements (UI hook).</summary>
        public virtual void CreateCommandContentForElement(ICommandPresentationContext context)
        {
        }

        public virtual bool CanExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled) => true;
    }

    /// <summary>A property change of an element, collapsed over one transaction (the first old and the last new value).</summary>
    public partial class CollapsedPropertyExpressionTransactionItem
    {
        public CollapsedPropertyExpressionTransactionItem(Element targetModel, string propertyName, object oldValue, object newValue)
        {
            TargetModel = targetModel;
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public Element TargetModel { get; }

        public string PropertyName { get; }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    /// <summary>Creates batch rules of type <typeparamref name="TRule"/>.</summary>
    public abstract partial class BatchRuleFactory<TRule> where TRule : new()
    {
    }

    /// <summary>Exports a batch rule factory for the models of the given type.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class ExportBatchRuleFactoryAttribute : ExportAttribute
    {
        public const string ContractName = "NationalInstruments.Hmi.Core.Screen.BatchRuleFactory";

        public ExportBatchRuleFactoryAttribute(Type modelType)
            : base(ContractName)
        {
        }
    }
}
