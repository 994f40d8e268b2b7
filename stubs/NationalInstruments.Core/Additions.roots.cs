// Stand-in for NI's editor framework (namespaces NationalInstruments.Controls.Shell, .Design, .ContextualHelp, .SourceModel,
// .Shell, .Core, .MocCommon.*): additions written from the callers of the mapping diagram node view model and view and of the
// target definition editor; not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Controls.Shell
{
    /// <summary>Makes a button of type T for a command; derived factories choose the button and set up its info tip.</summary>
    public abstract partial class ButtonBaseFactory<TFactory> : VisualFactory
    {
        /// <summary>Whether the button shows the large image.</summary>
        public bool Large { get; set; }

        /// <summary>Whether the image is drawn as a mask in the foreground colour.</summary>
        public bool RenderImageAsMask { get; set; } = true;

        /// <summary>Makes the button (its size follows <paramref name="large"/>).</summary>
        protected PlatformVisual CreateButton<T>(bool large, bool renderImageAsMask) where T : ButtonBase, new()
        {
            var button = new T();
            if (large)
            {
                button.MinWidth = 32;
                button.MinHeight = 32;
            }

            return new PlatformVisual(button);
        }

        public override void Attach(ICommandEx command, PlatformVisual visual, ICommandAttachContext context)
        {
            base.Attach(command, visual, context);
            SetupInfoTip(command, visual);
        }

        /// <summary>Sets the tool tip of the button from the command's label.</summary>
        protected virtual void SetupInfoTip(ICommandEx command, PlatformVisual visual)
        {
            if (visual?.Visual is FrameworkElement element && command is ShellRelayCommand relay && !string.IsNullOrEmpty(relay.LabelTitle))
            {
                element.ToolTip = relay.LabelTitle;
            }
        }
    }

}

namespace NationalInstruments.Design
{
    /// <summary>A node view model that shows its own visuals for its terminals and wires (PlatformVisual.NullVisual: the default one).</summary>
    public partial interface ICustomizeTerminalVisuals
    {
        PlatformVisual CreateTerminalVisual(Terminal terminal);

        PlatformVisual CreateWireVisual(WireJoint joint);
    }

    /// <summary>Fills the header of the configuration pane.</summary>
    public static partial class ConfigurationHeaderHelpers
    {
        /// <summary>Adds the header commands (icon, name, type ...) in order.</summary>
        public static void AddConfigurationHeaderContent(ICommandPresentationContext context, params ICommandEx[] commands)
        {
            if (context == null)
            {
                return;
            }

            foreach (var command in commands.Where(c => c != null))
            {
                context.Add(command);
            }
        }
    }

    public partial class NineGridData
    {
        /// <summary>Draws the glyph into WPF bounds.</summary>
        public void Render(object visual, System.Windows.Media.DrawingContext drawingContext, Rect bounds) =>
            Render(visual, drawingContext, (SMRect)bounds);
    }
}

namespace NationalInstruments.ContextualHelp
{
    /// <summary>Context help of a node view model: a given help id, else one from the node's type; a list view asks per terminal.</summary>
    public partial class NodeContextHelpInfoService : IContextHelpInfoService
    {
        public NodeContextHelpInfoService(NodeViewModel viewModel, string helpId, string displayName, bool providesContextHelp)
        {
            ViewModel = viewModel;
            HelpId = helpId;
            DisplayName = displayName;
            ProvidesContextHelp = providesContextHelp;
        }

        public NodeViewModel ViewModel { get; }

        public string HelpId { get; }

        public string DisplayName { get; }

        public bool ProvidesContextHelp { get; }

        public virtual string GetHelpId()
        {
            if (!string.IsNullOrEmpty(HelpId))
            {
                return HelpId;
            }

            var model = ViewModel?.Model;
            return model == null ? string.Empty : HelpCommonHelpers.CreateFullHelpId("NI", model.GetType().Name, string.Empty);
        }

        protected virtual string GetHelpIdFromListView(PlatformVisual view, NodeListViewControl listView, UIPosition mousePosition)
        {
            var terminal = listView?.HitTestTerminal(mousePosition) as IViewModel;
            var terminalModel = terminal?.Model;
            return terminalModel == null ? GetHelpId() : HelpCommonHelpers.CreateFullHelpId("NI", terminalModel.GetType().Name, string.Empty);
        }

        /// <summary>Documentation the user wrote for the node (none by default).</summary>
        public virtual Task<string> RetrieveUserCreatedDocumentationAsync(string type, UIPosition mousePosition) =>
            Task.FromResult(string.Empty);
    }

    /// <summary>Context help of a node's terminal: the help id comes from the terminal's model type.</summary>
    public partial class NodeTerminalContextHelpInfoService : IContextHelpInfoService
    {
        public NodeTerminalContextHelpInfoService(TerminalViewModel viewModel, bool providesContextHelp)
        {
            ViewModel = viewModel;
            ProvidesContextHelp = providesContextHelp;
        }

        public object ViewModel { get; }

        public bool ProvidesContextHelp { get; }

        public virtual string GetHelpId()
        {
            var model = (ViewModel as IViewModel)?.Model;
            return HelpCommonHelpers.CreateFullHelpId("NI", model?.GetType().Name ?? "Terminal", string.Empty);
        }
    }
}

namespace NationalInstruments.SourceModel
{
    /// <summary>A node terminal's view model as its name is read.</summary>
    public partial interface INodeTerminalViewModel
    {
        string Name { get; }
    }

    public partial class NodeTerminalViewModel : IListViewTerminalViewModel, INodeTerminalViewModel
    {
        public virtual string Name => (Model as NodeTerminal)?.Documentation?.Name ?? string.Empty;

        public virtual FontWeight TextFontWeight => FontWeights.Normal;

        /// <summary>The terminal's hotspot on its node.</summary>
        public SMPoint Hotspot => (Model as WireableTerminal)?.Hotspot ?? default(SMPoint);

        /// <summary>The terminal's row in the list view: the node's width, one terminal high around the hotspot.</summary>
        public SMRect BoundsForListView
        {
            get
            {
                var node = Node;
                var growNode = node as VerticalGrowNode;
                float height = growNode?.TerminalHeight ?? 10f;
                float offset = growNode?.TerminalHotspotVerticalOffset ?? height / 2;
                return new SMRect(0, (float)Hotspot.Y - offset, node?.Bounds.Width ?? 0, height);
            }
        }
    }
}

namespace NationalInstruments.Shell
{
    public partial class DocumentEditControl
    {
        /// <summary>Customizes the message glyph of an element (the default glyph is kept).</summary>
        public virtual void CustomizeMessageVisual(MessageRenderData data)
        {
        }
    }
}

namespace NationalInstruments.Core
{
    public sealed partial class PlatformVisual
    {
        /// <summary>The toolkit's own object (the WPF element).</summary>
        public object AsPlatformSpecificView => Visual;
    }
}

namespace NationalInstruments.MocCommon.LegacyTypeSerialization
{
    /// <summary>An element read from an older file format by its own parser.</summary>
    public partial interface IParsable
    {
    }
}

namespace NationalInstruments.MocCommon.SourceModel
{
    /// <summary>A free comment on a diagram.</summary>
    public partial class Comment : Content
    {
    }
}

namespace NationalInstruments.MocCommon.Design
{
    /// <summary>The view model of a diagram comment.</summary>
    public partial class CommentViewModel : VisualViewModel
    {
        public CommentViewModel(NationalInstruments.MocCommon.SourceModel.Comment comment)
            : base(comment)
        {
        }
    }

    /// <summary>The tool of a running diagram: it lets the user interact with the controls of the designer.</summary>
    public partial class DebuggingToolViewModel : DesignerToolViewModel
    {
        protected override IDesignerTool CreateTool() => new DesignerTool(this);

        /// <summary>Whether the element under the mouse is highlighted.</summary>
        public bool Highlighting { get; set; } = true;

        /// <summary>The designer the tool works on.</summary>
        public DesignerEditControlViewModel Designer { get; set; }

        /// <summary>Whether the user can interact with the elements.</summary>
        public bool InteractionEnabled { get; set; }
    }
}
