// Stand-in for NI's panel framework (namespace NationalInstruments.Controls.Tables.View, LayoutControlViewModel): the
// members the plug-in's logging configuration view model calls; written from the plug-in's callers; not NI code.
using System.Collections.Generic;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Controls.Tables.View
{
    public partial class LayoutControlViewModel : IUIViewModel, IProxiedEntryOwner
    {
        private object _proxiedElement;

        /// The view that stands for this view model: made by CreateView the first time it is asked for.
        public object ProxiedElement
        {
            get => _proxiedElement ?? (_proxiedElement = CreateView());
            set => _proxiedElement = value;
        }

        public void EnsureViewCreated() => _ = ProxiedElement;

        public object GetProxiedElement() => ProxiedElement;

        /// Drops the view; the next request makes a new one.
        public void RemoveProxiedEntry() => _proxiedElement = null;

        // The components are drawn by the WPF table, which does not run here.
        public virtual void AddComponent(IUIViewModel componentViewModel)
        {
        }

        /// The child view model of a child element, made on demand.
        public IElementViewModel FindOrCreateChildViewModel(Element modelElement) => FindOrCreateChildViewModelForElement(modelElement) as IElementViewModel;
    }
}
