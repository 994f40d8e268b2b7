// Stand-in for NI's editor framework (namespace NationalInstruments.SourceModel): additions written from the mapping diagram's callers; not NI code.
using System.Linq;
using NationalInstruments.CommonModel;

namespace NationalInstruments.SourceModel
{
    /// <summary>A property change whose old and new values are seen as objects (base of the typed items).</summary>
    public partial class PropertyTransactionItem : TransactionItem
    {
        public PropertyTransactionItem(Element targetElement, string propertyName)
            : base(targetElement, propertyName)
        {
        }
    }

    public static class MappingAreaStubExtensions
    {
        /// <summary>The setting named <paramref name="name"/> of the envoy the manager belongs to.</summary>
        public static UserSetting GetUserSetting(this IUserSettingsManager manager, NationalInstruments.SourceModel.Envoys.Envoy envoy, string name)
        {
            return manager.GetUserSetting(name);
        }

        /// <summary>Whether the transaction carries a tag whose type has the given name.</summary>
        public static bool HasTag(this ITransactionInfo transaction, string tagTypeName)
        {
            return transaction.Tags.Any(t => t != null && t.GetType().Name == tagTypeName);
        }
    }
}

namespace NationalInstruments.SourceModel
{
    public static partial class ElementMessageExtensions
    {
        /// <summary>Reports a message of the given severity on the element.</summary>
        public static Message ReportMessage(this Element element, MessageSeverity severity, string category, Element originatingSource, MessageDescriptor descriptor, params string[] arguments)
        {
            var message = new Message(element, originatingSource, severity, category, descriptor, arguments);
            element.ReportMessage(message);
            return message;
        }
    }
}

namespace NationalInstruments
{
    public static partial class EnumerableHelper
    {
        /// <summary>Whether the sequence has at most <paramref name="count"/> items.</summary>
        public static bool HasFewerThanOrExactly<T>(this System.Collections.Generic.IEnumerable<T> items, int count) => !items.Skip(count).Any();

        /// <summary>Pairs the items of both sequences, the first sequence's as keys.</summary>
        public static System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<T1, T2>> Zip<T1, T2>(System.Collections.Generic.IEnumerable<T1> first, System.Collections.Generic.IEnumerable<T2> second) =>
            first.Zip(second, (a, b) => new System.Collections.Generic.KeyValuePair<T1, T2>(a, b));

        /// <summary>Gets the only item of the sequence; false if it has none or more than one.</summary>
        public static bool TryGetSingleElement<T>(this System.Collections.Generic.IEnumerable<T> items, out T element)
        {
            var firstTwo = items.Take(2).ToList();
            element = firstTwo.Count == 1 ? firstTwo[0] : default(T);
            return firstTwo.Count == 1;
        }
    }
}

namespace NationalInstruments.SourceModel
{
    /// <summary>Diagram layout helpers.</summary>
    public static partial class AutoLayoutHelpers
    {
        /// <summary>Reroutes the given wires. The stand-in wires keep no route geometry (a view draws them from their
        /// terminals), so there is nothing to recompute.</summary>
        public static void RerouteWires(System.Collections.Generic.IEnumerable<Wire> wires)
        {
        }
    }
}

namespace NationalInstruments.SourceModel
{
    /// <summary>A service that keeps whether a document (envoy) has unsaved changes.</summary>
    public partial interface IDirtyStateNotificationService
    {
        bool IsDirty { get; set; }
    }
}

namespace NationalInstruments.SourceModel
{
    /// <summary>The assets (images, wire colour) of the stock data types.</summary>
    public static partial class StockTypeAssets
    {
        /// <summary>Double-precision numerics: orange wires.</summary>
        public static ITypeAssetProvider DoubleNumericAssets { get; } =
            new TypeAssetProvider(null, null, NationalInstruments.Core.PlatformColor.FromArgb(255, 255, 102, 0));
    }
}

namespace NationalInstruments.CBSCommon.Controls.WrappedSyntaxEditorControl
{
    public partial class WrappedSyntaxEditorFactory
    {
        /// <summary>Where the command's label sits relative to the editor.</summary>
        public System.Windows.Controls.Orientation LabelOrientation { get; set; } = System.Windows.Controls.Orientation.Horizontal;
    }
}

namespace NationalInstruments.Shell
{
    public partial class TextBoxFactory
    {
        /// <summary>Whether the command's label is shown beside the text box.</summary>
        public bool CreateLabel { get; set; } = true;
    }
}

namespace NationalInstruments.Core
{
    /// <summary>Loads NI's vector (nine-grid XML) images.</summary>
    public static partial class NineGridParsing
    {
        /// <summary>The vector source of a resource: the stand-in keeps the resource's URI (as the message render data do).</summary>
        public static object LoadVectorImage(System.Type type, string relativePath) => ResourceHelpers.MakeResourceUri(type, relativePath);

        /// <summary>An image of a vector resource. The stand-in has no nine-grid renderer: an empty drawing.</summary>
        public static System.Windows.Media.ImageSource LoadToImage(System.Uri resourceUri) => new System.Windows.Media.DrawingImage();
    }

    public static partial class UIHelpers
    {
        /// <summary>Freezes a freezable (brush, image, ...) if it can be frozen, and returns it.</summary>
        public static T FreezeIt<T>(this T freezable) where T : System.Windows.Freezable
        {
            if (freezable != null && freezable.CanFreeze)
            {
                freezable.Freeze();
            }
            return freezable;
        }
    }
}

namespace NationalInstruments.SourceModel
{
    /// <summary>Moves node terminals vertically (e.g. to swap two terminals of a node).</summary>
    public partial class NodeTerminalPositionHelper
    {
        /// <summary>Puts the terminal's hotspot at the given vertical position.</summary>
        public void AdjustTerminalPosition(WireableTerminal terminal, double hotspotY)
        {
            terminal?.SetHotspotY((float)hotspotY);
        }
    }
}

namespace NationalInstruments.Design
{
    public static partial class DocumentCommands
    {
        /// <summary>Shows the properties of the selection.</summary>
        public static readonly NationalInstruments.Core.ICommandEx ShowPropertiesCommand = Command("NI.DocumentCommands:ShowProperties", "Properties");

        /// <summary>Adds the properties command to a context menu.</summary>
        public static void AddPropertiesCommandToContextMenu(NationalInstruments.Core.CreateContextMenuRoutedEventArgs args)
        {
            args?.Add(ShowPropertiesCommand);
        }
    }
}

namespace NationalInstruments.Design
{
    /// <summary>The view of a wire on a diagram.</summary>
    public partial class WireControl : System.Windows.Controls.Control
    {
        /// <summary>Thickness of the wire's outer (halo) stroke.</summary>
        public double OuterWireStrokeThickness { get; set; } = 5.0;
    }
}

namespace NationalInstruments.Core.Resources
{
    /// <summary>The editor framework's common texts.</summary>
    public static partial class LocalizedStrings
    {
        public static string CommonStrings_OK => "OK";

        public static string CommonStrings_Cancel => "Cancel";
    }
}

namespace NationalInstruments.Shell
{
    /// <summary>Shows a choice command (a command whose parameter offers choices) as a combo box.</summary>
    public partial class ChoiceComboBoxFactory : NationalInstruments.Controls.Shell.VisualFactory
    {
        public static ChoiceComboBoxFactory ForConfigurationPane => new ChoiceComboBoxFactory();

        public static ChoiceComboBoxFactory ForToolBar => new ChoiceComboBoxFactory { CreateLabel = false };

        /// <summary>Width of the combo box (NaN: automatic).</summary>
        public double Width { get; set; } = double.NaN;
    }
}

namespace NationalInstruments.SourceModel
{
    public partial class Wire
    {
        /// <summary>The terminals of the wire (its ends and branches).</summary>
        public System.Collections.Generic.IEnumerable<WireTerminal> Terminals => WireTerminals;
    }
}

namespace NationalInstruments.Shell
{
    /// <summary>Shows a toggle command as a toggle button.</summary>
    public partial class ToggleButtonFactory : NationalInstruments.Controls.Shell.VisualFactory
    {
        public static ToggleButtonFactory ForToolBar => new ToggleButtonFactory { CreateLabel = false };
    }
}

namespace NationalInstruments.Core
{
    public partial class BaseWindow
    {
        /// <summary>How the last modal showing ended: true when accepted, false when cancelled.</summary>
        public bool? DialogAccepted { get; private set; }

        /// <summary>Shows the window modally over the owner; the host is the editor's composition host.</summary>
        public bool? ShowModal(System.Windows.DependencyObject owner, NationalInstruments.Composition.ICompositionHost host)
        {
            DialogAccepted = ShowModal(owner);
            return DialogAccepted;
        }
    }
}

namespace NationalInstruments.Core
{
    public sealed partial class PlatformDispatcher
    {
        /// <summary>The dispatcher that runs the work (the stand-in dispatcher runs its own work).</summary>
        public PlatformDispatcher Dispatcher => this;

        /// <summary>Runs the action once, after the given delay.</summary>
        public void PlatformBeginInvokeMilliseconds(int milliseconds, System.Action action)
        {
            PlatformDispatcherTimer timer = null;
            timer = new PlatformDispatcherTimer(System.TimeSpan.FromMilliseconds(milliseconds), this, default(PlatformDispatcherPriority), (sender, args) =>
            {
                timer.Stop();
                Invoke(action);
            });
            timer.Start();
        }
    }
}

namespace NationalInstruments.Shell
{
    /// <summary>Lays out a group of checkable commands as radio buttons.</summary>
    public partial class RadioGroupLayoutFactory : NationalInstruments.Controls.Shell.VisualFactory
    {
        public static RadioGroupLayoutFactory ForConfigurationPane => new RadioGroupLayoutFactory();
    }

    /// <summary>Lays out a group of commands as a collapsible category.</summary>
    public partial class CategoryLayoutFactory : NationalInstruments.Controls.Shell.VisualFactory
    {
        public static CategoryLayoutFactory ForConfigurationPaneCollapsed => new CategoryLayoutFactory { IsCollapsed = true };

        /// <summary>Whether the category starts collapsed.</summary>
        public bool IsCollapsed { get; set; }
    }

    public partial class TextBoxFactory
    {
        /// <summary>Whether the text box only shows the value.</summary>
        public bool IsReadOnly { get; set; }
    }
}

namespace NationalInstruments.Controls.Shell
{
    public partial class ButtonFactory
    {
        public static ButtonFactory ForConfigurationPane => new ButtonFactory();
    }
}

namespace NationalInstruments.Core.IO
{
    /// <summary>The filters a file dialog offers.</summary>
    public partial class FileDialogFilterCollection : System.Collections.Generic.List<FileDialogFilter>
    {
    }
}

namespace NationalInstruments.Controls.Shell
{
    public partial class NodeListViewControl
    {
        /// <summary>How terminal names that do not fit are trimmed.</summary>
        public System.Windows.TextTrimming TextTrimming { get; set; } = System.Windows.TextTrimming.CharacterEllipsis;

        /// <summary>Whether the user may change a terminal that is matched (wired) to another.</summary>
        public bool CanChangeMatchedTerminals { get; set; } = true;
    }
}

namespace NationalInstruments.Design
{
    public partial class StaticTextFactory
    {
        /// <summary>The text shown (instead of the command's label) when set.</summary>
        public string Text { get; set; }
    }

    /// <summary>The commands of diagram nodes.</summary>
    public static partial class NodeCommands
    {
        public static readonly NationalInstruments.Core.ICommandEx EditLabelNameCommand = Command("NI.NodeCommands:EditLabelName", "Name");
        public static readonly NationalInstruments.Core.ICommandEx NodeViewCommand = Command("NI.NodeCommands:NodeView", "View as");
        public static readonly NationalInstruments.Core.ICommandEx ToggleLabelVisibleCommand = Command("NI.NodeCommands:ToggleLabelVisible", "Show label");

        private static NationalInstruments.Core.ICommandEx Command(string uniqueId, string label) =>
            new NationalInstruments.Core.RelayCommandEx(NationalInstruments.Core.RelayCommandEx.HandleNoOp) { UniqueId = uniqueId, LabelTitle = label };
    }

    /// <summary>Configuration pane content helpers (called as plain static methods).</summary>
    public static partial class ConfigurationPaneExtensions
    {
        public static System.IDisposable AddConfigurationPaneContent(NationalInstruments.Core.ICommandPresentationContext context) =>
            ConfigurationPaneCommands.AddConfigurationPaneContent(context);
    }

    /// <summary>The commands of the palette's context menu.</summary>
    public static partial class PaletteContextMenuCommands
    {
        public static readonly NationalInstruments.Core.ICommandEx ShowInPaletteCommand =
            new NationalInstruments.Core.RelayCommandEx(NationalInstruments.Core.RelayCommandEx.HandleNoOp) { UniqueId = "NI.PaletteContextMenuCommands:ShowInPalette", LabelTitle = "Show in palette" };
    }
}

namespace NationalInstruments.Core
{
    public sealed partial class SMTextTrimming
    {
        /// <summary>The WPF trimming of the same kind.</summary>
        public static implicit operator System.Windows.TextTrimming(SMTextTrimming trimming) =>
            trimming?.Trimming ?? System.Windows.TextTrimming.None;
    }
}

namespace NationalInstruments.Shell
{
    public partial class DefinitionDocument
    {
        private DefinitionObserver _definitionObserver;

        /// <summary>Starts observing the definition: its property changes come to <see cref="ModelPropertyChanged"/>.</summary>
        public override void InitializeToEnvoy(NationalInstruments.SourceModel.Envoys.Envoy envoy)
        {
            _definitionObserver?.Detach();
            base.InitializeToEnvoy(envoy);
            _definitionObserver = Definition != null ? new DefinitionObserver(this, Definition) : null;
        }

        /// <summary>Called when a property of the document's definition changed (committed, undone or redone).</summary>
        public virtual void ModelPropertyChanged(NationalInstruments.SourceModel.Element modelElement, string propertyName, NationalInstruments.SourceModel.TransactionItem transactionItem)
        {
        }

        private sealed class DefinitionObserver : NationalInstruments.SourceModel.IModelObserver
        {
            private readonly DefinitionDocument _document;
            private readonly NationalInstruments.SourceModel.Element _definition;

            public DefinitionObserver(DefinitionDocument document, NationalInstruments.SourceModel.Element definition)
            {
                _document = document;
                _definition = definition;
                _definition.AddObserver(this);
            }

            public void Detach() => _definition.RemoveObserver(this);

            public void ModelPropertyChanged(NationalInstruments.SourceModel.Element modelElement, string propertyName, NationalInstruments.SourceModel.TransactionItem transactionItem) =>
                _document.ModelPropertyChanged(modelElement, propertyName, transactionItem);

            public void ComponentAdded(NationalInstruments.SourceModel.Element owner, NationalInstruments.SourceModel.Element newComponent, int insertedAtIndex, NationalInstruments.SourceModel.TransactionItem transactionItem)
            {
            }

            public void ComponentRemoved(NationalInstruments.SourceModel.Element owner, NationalInstruments.SourceModel.Element oldComponent, NationalInstruments.SourceModel.TransactionItem transactionItem)
            {
            }

            public bool ModelDetached(NationalInstruments.SourceModel.Element modelElement) => true;
        }
    }
}

namespace NationalInstruments.Core
{
    public sealed partial class PlatformDispatcher
    {
        /// <summary>Runs the action now when still valid (the stand-in dispatcher has a single thread of work).</summary>
        public void BeginInvokeIfNecessary(System.Func<bool> isValid, System.Action action, string description) => InvokeIfNecessary(isValid, action);
    }

    public static partial class MappingAreaEnumExtensions
    {
        /// <summary>The display text of an enum value: its name, words separated ("LinuxX64" -> "Linux X64", "Linux_x64" -> "Linux x64").</summary>
        public static string GetLocalizedEnumString<T>(this T value)
        {
            var name = value?.ToString() ?? string.Empty;
            var text = new System.Text.StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '_')
                {
                    text.Append(' ');
                    continue;
                }
                if (i > 0 && char.IsUpper(c) && char.IsLower(name[i - 1]))
                {
                    text.Append(' ');
                }
                text.Append(c);
            }
            return text.ToString();
        }
    }
}

namespace NationalInstruments.Design
{
    public static partial class DocumentCommands
    {
        /// <summary>Renames the document.</summary>
        public static readonly NationalInstruments.Core.ICommandEx EditDocumentNameCommand = Command("NI.DocumentCommands:EditDocumentName", "Rename");

        /// <summary>Shows the properties of the selection.</summary>
        public static readonly NationalInstruments.Core.ICommandEx ShowSelectionPropertiesCommand = Command("NI.DocumentCommands:ShowSelectionProperties", "Properties");

        /// <summary>Makes a string safe for a menu item: underscores are doubled so they are not taken for access keys.</summary>
        public static string FormatUnderscoreStringForMenuItem(string text) => text?.Replace("_", "__");
    }
}

namespace NationalInstruments.SourceModel
{
    public partial class Wire
    {
        /// <summary>Removes the loose ends of the wire: the terminals (other than the source) connected to nothing.</summary>
        public void RemoveDanglingSegments()
        {
            foreach (var terminal in WireTerminals.Where(t => t.ConnectedWireableTerminal == null && t != SourceTerminal).ToList())
            {
                RemoveWireTerminal(terminal);
            }
        }
    }
}

namespace NationalInstruments.Shell
{
    /// <summary>An editor made of other editors shown one above the other (rows), with a splitter between them.</summary>
    public partial class SplitEditControlInfo : DocumentEditControlInfo
    {
        private readonly System.Collections.Generic.Dictionary<int, double> _minimumRowHeights = new System.Collections.Generic.Dictionary<int, double>();
        private readonly System.Collections.Generic.Dictionary<int, double> _initialRowHeights = new System.Collections.Generic.Dictionary<int, double>();

        public SplitEditControlInfo(string uniqueId, Document document, string displayName, string displayCaption, params DocumentEditControlInfo[] editorInfos)
            : base(uniqueId, document, null, null, displayName, displayCaption, null, null, null)
        {
            EditorInfos = editorInfos?.Where(i => i != null).ToList() ?? new System.Collections.Generic.List<DocumentEditControlInfo>();
        }

        /// <summary>The editors, one per row, top first.</summary>
        public System.Collections.Generic.IReadOnlyList<DocumentEditControlInfo> EditorInfos { get; }

        public bool ShowOrientationSelector { get; set; } = true;

        public bool ShowActiveCue { get; set; } = true;

        public void SetMinimumRowHeight(int row, double height) => _minimumRowHeights[row] = height;

        public void SetInitialRowHeight(int row, double height) => _initialRowHeights[row] = height;

        public double GetMinimumRowHeight(int row) => _minimumRowHeights.TryGetValue(row, out var height) ? height : 0.0;

        public double GetInitialRowHeight(int row) => _initialRowHeights.TryGetValue(row, out var height) ? height : double.NaN;

        /// <summary>Creates a split edit control whose content is a grid with the rows' edit controls, one per row.</summary>
        public override DocumentEditControl CreateEditControl(DocumentEditSite site)
        {
            var split = new NationalInstruments.Controls.SplitEditControl();
            split.Attach(this, null, site);
            var grid = new System.Windows.Controls.Grid();
            for (int row = 0; row < EditorInfos.Count; row++)
            {
                var initialHeight = GetInitialRowHeight(row);
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition
                {
                    Height = double.IsNaN(initialHeight) ? new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) : new System.Windows.GridLength(initialHeight),
                    MinHeight = GetMinimumRowHeight(row),
                });
                var control = EditorInfos[row].CreateEditControl(site);
                if (control != null)
                {
                    System.Windows.Controls.Grid.SetRow(control, row);
                    grid.Children.Add(control);
                }
            }
            split.Content = grid;
            return split;
        }
    }
}

namespace NationalInstruments.Shell
{
    /// <summary>Names of the shell's control designs and colour tables (a view looks them up by these keys).</summary>
    public static partial class ControlDesignConstants
    {
        public static object DefaultRightRailColorTable { get; } = "DefaultRightRailColorTable";

        public static object ShellTransparentButtonControlDesign { get; } = "ShellTransparentButtonControlDesign";
    }

    public static partial class MappingAreaShellStubExtensions
    {
        private static readonly NationalInstruments.Core.ICommandEx SourceFileMessageControlToolBarCommand =
            ShellCommands.Command("NI.ShellCommands:SourceFileMessageControlToolBar", "Messages tool bar");

        private static readonly NationalInstruments.Core.ICommandEx DocumentTabContentCommand =
            ShellCommands.Command("NI.ShellCommands:DocumentTabContent", "Document tab");

        /// <summary>Places the commands added until disposal in the tool bar of the document's message control.</summary>
        public static System.IDisposable AddSourceFileMessageControlToolBarContent(this NationalInstruments.Core.ICommandPresentationContext context) =>
            context.AddGroup(SourceFileMessageControlToolBarCommand);

        /// <summary>Places the commands added until disposal on the document's tab (its context menu).</summary>
        public static System.IDisposable AddDocumentTabContentBuilder(this NationalInstruments.Core.ICommandPresentationContext context) =>
            context.AddGroup(DocumentTabContentCommand);
    }
}

namespace NationalInstruments.Design
{
    /// <summary>Attached settings of a designer surface (grid snapping and grid lines).</summary>
    public static partial class DesignerSurfaceProperties
    {
        public static readonly System.Windows.DependencyProperty CanSnapToGridProperty =
            System.Windows.DependencyProperty.RegisterAttached("CanSnapToGrid", typeof(bool), typeof(DesignerSurfaceProperties), new System.Windows.PropertyMetadata(false));

        public static readonly System.Windows.DependencyProperty SnapToGridProperty =
            System.Windows.DependencyProperty.RegisterAttached("SnapToGrid", typeof(bool), typeof(DesignerSurfaceProperties), new System.Windows.PropertyMetadata(false));

        public static readonly System.Windows.DependencyProperty ShowGridlinesProperty =
            System.Windows.DependencyProperty.RegisterAttached("ShowGridlines", typeof(bool), typeof(DesignerSurfaceProperties), new System.Windows.PropertyMetadata(false));

        public static readonly System.Windows.DependencyProperty SnapToGridSizeProperty =
            System.Windows.DependencyProperty.RegisterAttached("SnapToGridSize", typeof(System.Windows.Size), typeof(DesignerSurfaceProperties), new System.Windows.PropertyMetadata(new System.Windows.Size(1, 1)));

        public static void SetCanSnapToGrid(System.Windows.DependencyObject element, bool value) => element.SetValue(CanSnapToGridProperty, value);

        public static void SetSnapToGrid(System.Windows.DependencyObject element, bool value) => element.SetValue(SnapToGridProperty, value);

        public static void SetShowGridlines(System.Windows.DependencyObject element, bool value) => element.SetValue(ShowGridlinesProperty, value);

        public static void SetSnapToGridSize(System.Windows.DependencyObject element, System.Windows.Size value) => element.SetValue(SnapToGridSizeProperty, value);
    }
}

namespace NationalInstruments.SourceModel
{
    /// <summary>Base of the source files (the boundary of definitions read and written together).</summary>
    public abstract partial class SourceFileBase : DefinitionBoundary
    {
    }
}

namespace NationalInstruments.Core
{
    public static partial class MappingAreaCoreStubExtensions
    {
        /// <summary>The text form of the id that <see cref="ContentId.Parse"/> reads back.</summary>
        public static string ToParsableString(this ContentId id) => id.ToString();

        /// <summary>An XML writer over the stream, as used for persisting (UTF-8, indented, the stream stays open).</summary>
        public static System.Xml.XmlWriter CreatePersistenceWriter(this System.IO.Stream stream) =>
            System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), Indent = true, CloseOutput = false });

        /// <summary>An XML reader over the stream (the stream stays open).</summary>
        public static System.Xml.XmlReader CreateReader(this System.IO.Stream stream) =>
            System.Xml.XmlReader.Create(stream, new System.Xml.XmlReaderSettings { CloseInput = false });
    }
}
