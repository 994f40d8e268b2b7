// Stand-in for NI's editor framework (namespaces NationalInstruments.PanelCommon, .SourceModel, .Design): written from the
// plug-in's callers; not NI code. Panel (screen) models keep their values as dynamic properties (see VisualModel).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.ConfigurationFramework;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.PanelCommon
{
    /// <summary>Drag and drop of panel content (the panel's own helpers are not needed here).</summary>
    public static partial class DragDrop
    {
    }
}

namespace NationalInstruments.PanelCommon.Design
{
    /// <summary>The grid that lays out the screen surface with its margins.</summary>
    public partial class PanelMarginGrid : System.Windows.Controls.Grid
    {
    }
}

namespace NationalInstruments.PanelCommon.SourceModel
{
    /// <summary>A model that gives names to panel models (Model Explorer).</summary>
    public partial interface IUIModelNameableService
    {
        string GetName(UIModel forModel);

        void SetName(UIModel forModel, string name);
    }

    /// <summary>A model that is told when panel models are added to or removed from it.</summary>
    public partial interface IUIModelContext
    {
        void AddToContext(IEnumerable<UIModel> addedModels);

        void RemoveFromContext(IEnumerable<Tuple<UIModel, IUIModelContext>> removedContent);

        string CreateUniqueName(string desiredName, UIModel modelToAdd);
    }

    /// <summary>A panel control that lays out children.</summary>
    public partial class LayoutControlModel : UIModel
    {
        public IEnumerable<Element> Children => Components;
    }

    /// <summary>The canvas of a screen surface: a layout of panel controls.</summary>
    public partial class ScreenSurfaceCanvasModel : LayoutControlModel
    {
    }

    /// <summary>The text label of a panel control; its owner is given by an expression.</summary>
    public partial class LabelModel : UIModel
    {
        private const string LabelNamespace = "http://www.ni.com/PanelCommon";

        public static readonly PropertySymbol TextSymbol = ExposePropertySymbol<LabelModel>("Text", string.Empty);
        public static readonly PropertySymbol LabelOwnerSymbol = ExposePropertySymbol<LabelModel>("LabelOwner", null);
        public static readonly PropertySymbol OffsetXSymbol = ExposePropertySymbol<LabelModel>("OffsetX", 0f);
        public static readonly PropertySymbol OffsetYSymbol = ExposePropertySymbol<LabelModel>("OffsetY", 0f);

        private readonly Dictionary<PropertySymbol, ModelExpression> _expressions = new Dictionary<PropertySymbol, ModelExpression>();

        public override XName XmlElementName => XName.Get("Label", LabelNamespace);

        public static LabelModel Create(NationalInstruments.SourceModel.Persistence.IElementCreateInfo info)
        {
            var label = new LabelModel();
            label.Initialize(info);
            return label;
        }

        public string Text
        {
            get => ImmediateValueOrDefault<string>(TextSymbol);
            set => SetOrReplaceImmediateValue(TextSymbol, value);
        }

        public float OffsetX
        {
            get => ImmediateValueOrDefault<float>(OffsetXSymbol);
            set => SetOrReplaceImmediateValue(OffsetXSymbol, value);
        }

        public float OffsetY
        {
            get => ImmediateValueOrDefault<float>(OffsetYSymbol);
            set => SetOrReplaceImmediateValue(OffsetYSymbol, value);
        }

        /// <summary>The model the label belongs to (set through an expression).</summary>
        public Element LabelOwner => _expressions.TryGetValue(LabelOwnerSymbol, out var e) ? e.Target : null;

        public void SetPropertyExpression(PropertySymbol symbol, ModelExpression expression)
        {
            if (symbol == null) return;
            if (expression == null) _expressions.Remove(symbol);
            else _expressions[symbol] = expression;
            NotifyPropertyChanged(PropertyRegistry.Find(symbol)?.Name ?? symbol.Name);
        }
    }

    /// <summary>A boolean button made of parts (used as start/pause/stop buttons).</summary>
    public partial class ComposableBooleanButtonModel : UIModel
    {
        public static readonly PropertySymbol ValueSymbol = ExposePropertySymbol<ComposableBooleanButtonModel>("Value", false);
    }

    /// <summary>View model of a screen surface canvas: child view models, placement and context help hooks.</summary>
    public partial class ScreenSurfaceCanvasViewModel : ViewElementViewModel
    {
        public ScreenSurfaceCanvasViewModel(Element model) : base(model)
        {
        }

        /// <summary>The editor that shows the document of this view model.</summary>
        public DocumentEditControl DocumentEditor { get; set; }

        // ProxiedElement (the view element that stands for this view model on screen) is inherited from VisualViewModel.

        public virtual PlacementPosition PlacementPosition { get; }

        public virtual bool CanAddChildren(IEnumerable<ReparentingInformation> infos) => true;

        public virtual bool CanRemoveChildren(IEnumerable<ReparentingInformation> infos) => true;

        public virtual void AddComponent(IUIViewModel componentViewModel)
        {
        }

        protected virtual void SetProperty(PropertySymbol identifier, object value)
        {
            (Model as VisualModel)?.SetOrReplaceImmediateValue(identifier, value);
        }

        public virtual void Placed(PlacementReleaseEventArgs args)
        {
        }

        public virtual void CreateContextHelpServices()
        {
        }

        public void SetService<T>(T service)
        {
        }

        public NationalInstruments.Design.IElementViewModel FindOrCreateChildViewModel(Element modelElement) => FindOrCreateChildViewModelForElement(modelElement);
    }
}
