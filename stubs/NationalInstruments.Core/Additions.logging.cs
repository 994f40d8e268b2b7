// Stand-in for NI's editor framework (namespaces NationalInstruments.SourceModel, .SourceModel.Envoys, .Core): the
// members the plug-in's logging specification calls; written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.SourceModel.Envoys
{
    public sealed partial class QualifiedName
    {
        /// The first part of the name (for a file envoy, the file name).
        public string First => Parts.Count > 0 ? Parts[0] : string.Empty;
    }
}

namespace NationalInstruments.SourceModel
{
    public partial class Definition
    {
        /// The definition's name: the name of the envoy that refers to it, or to its file.
        public QualifiedName Name => ReferencingEnvoy?.Name ?? File?.ReferencingEnvoy?.Name ?? new QualifiedName();
    }

    /// The visual that shows a model in a designer (Visual is null when none is shown yet).
    public sealed partial class VisualForModelResult
    {
        public VisualForModelResult(Element model, object visual)
        {
            Model = model;
            Visual = visual;
        }

        public Element Model { get; }

        public object Visual { get; }
    }

    public partial class DesignerEditControlViewModel
    {
        /// The view model of a model: the one the designer has, else one made by the view model providers the host
        /// exports for the designer's edit control type (or, when that is not known, for the model's namespace).
        public object FindOrCreateViewModelForModel(object parentViewModel, Element model)
        {
            object viewModel = TryGetViewModelForModel(model);
            if (viewModel != null || model?.Host == null)
            {
                return viewModel;
            }

            var editControlType = DesignerEditControl.FindControl(this)?.EditControl?.GetType();
            var modelNamespace = model.GetType().Namespace ?? string.Empty;
            var container = model.Host.NotPreferredGetCompositionContainer();
            var providers = container == null
                ? Enumerable.Empty<Lazy<ViewModelProvider, IProvideViewModelsMetadata>>()
                : container.GetExports<ViewModelProvider, IProvideViewModelsMetadata>();
            foreach (var provider in providers)
            {
                if (editControlType != null && provider.Metadata.EditControlType != null && !provider.Metadata.EditControlType.IsAssignableFrom(editControlType))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(provider.Metadata.ModelNamespace) && !modelNamespace.StartsWith(provider.Metadata.ModelNamespace, StringComparison.Ordinal))
                {
                    continue;
                }
                viewModel = provider.Value.CreateViewModel(model);
                if (viewModel != null)
                {
                    AddViewModel(model, viewModel);
                    if (viewModel is IElementViewModel elementViewModel)
                    {
                        provider.Value.OnAnyViewModelCreated(model, elementViewModel);
                    }
                    return viewModel;
                }
            }
            return null;
        }

        /// The visual that shows a model: the proxied element of its view model, when one was made.
        public VisualForModelResult TryGetVisualForModel(Element model)
        {
            object viewModel = TryGetViewModelForModel(model);
            object visual = viewModel is IUIViewModel uiViewModel ? uiViewModel.GetProxiedElement() : (viewModel as IElementViewModel)?.View;
            return new VisualForModelResult(model, visual);
        }
    }

    public partial interface ILockedSourceFile
    {
        /// The envoy that refers to the locked file.
        Envoy Envoy => SourceFile?.ReferencingEnvoy;
    }
}

namespace NationalInstruments.Design
{
    /// Helpers of the designer for the visuals of placed elements.
    public static partial class DesignerNodeHelpers
    {
        /// Draws the user's attention to a visual that was just placed or shown (a brief flash); calls
        /// <paramref name="completed"/> when done. The stand-in draws nothing.
        public static void FlashPlacedFrameworkElement(NationalInstruments.Core.PlatformVisual element, System.Action completed)
        {
            completed?.Invoke();
        }
    }
}

namespace NationalInstruments.Design
{
    /// Helpers for the view models that show their view through a proxied element.
    public static partial class UIViewModelHelpers
    {
        /// Makes the view of a view model if it has none yet.
        public static void EnsureViewCreated(IUIViewModel viewModel) => viewModel?.EnsureViewCreated();

        /// Lets a view model drop its view (the proxied element); it makes a new one when asked again.
        public static void RemoveProxiedEntry(IUIViewModel viewModel) => (viewModel as IProxiedEntryOwner)?.RemoveProxiedEntry();
    }

    /// A view model whose view (proxied element) can be dropped.
    public partial interface IProxiedEntryOwner
    {
        void RemoveProxiedEntry();
    }

    /// Attached properties of the visuals a designer shows.
    public static partial class DesignerNodeProperties
    {
        /// The model element a visual shows.
        public static readonly DependencyProperty ModelElementProperty =
            DependencyProperty.RegisterAttached("ModelElement", typeof(Element), typeof(DesignerNodeProperties), new PropertyMetadata(null));

        public static void SetModelElement(DependencyObject visual, Element model) => visual?.SetValue(ModelElementProperty, model);
    }

    public partial class DesignerEditControl
    {
        /// Raised (bubbling) when the visual of a model has been added to a designer.
        public static readonly RoutedEvent ModelVisualAddedEvent =
            EventManager.RegisterRoutedEvent("ModelVisualAdded", RoutingStrategy.Bubble, typeof(EventHandler<ModelVisualAddedEventArgs>), typeof(DesignerEditControl));
    }

    /// Data of the ModelVisualAdded event: the designer, the view model and the model whose visual was added.
    public partial class ModelVisualAddedEventArgs : RoutedEventArgs
    {
        public ModelVisualAddedEventArgs(DesignerEditControl designer, IUIViewModel viewModel, Element model)
            : base(DesignerEditControl.ModelVisualAddedEvent, designer)
        {
            Designer = designer;
            ViewModel = viewModel;
            Model = model;
        }

        public DesignerEditControl Designer { get; }

        public IUIViewModel ViewModel { get; }

        public Element Model { get; }
    }
}

namespace NationalInstruments.Core
{
    /// Platform settings of visuals.
    public static partial class PlatformSupport
    {
        public static void SetFocusable(DependencyObject visual, bool focusable)
        {
            if (visual is UIElement element)
            {
                element.Focusable = focusable;
            }
        }
    }

    /// A service scope answers queries for services itself, and for inherited ones through its parent scope.
    public partial interface IServiceScope : IQueryService
    {
    }
}

namespace NationalInstruments.Controls.Shell
{
    public partial class ShellCheckBox
    {
        /// Whether the box is checked (an undetermined box counts as unchecked).
        public bool Value
        {
            get => IsChecked == true;
            set => IsChecked = value;
        }
    }
}

namespace NationalInstruments.Hmi.Core.Controls.Models
{
    public partial interface IUIViewModel
    {
        /// The entry through which the view model shows its view.
        UIViewModelEntry Entry => new UIViewModelEntry(this);
    }

    /// The entry of a view model in its designer: it gives the view (proxied element) of the view model.
    public sealed partial class UIViewModelEntry
    {
        public UIViewModelEntry(IUIViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public IUIViewModel ViewModel { get; }

        public object ProxiedElement => ViewModel?.GetProxiedElement();
    }
}
