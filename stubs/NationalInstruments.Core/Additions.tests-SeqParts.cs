// Stand-in for NI's HMI framework composable control parts (namespaces NationalInstruments.Hmi.Core.Controls.Models and
// NationalInstruments.PanelCommon.SourceModel): the string parts and boolean buttons of a composed control (the sequence
// control's status, time and result texts and its start/pause/stop buttons) are read from XML with their PartName and text,
// and a string part tells of a changed text. Written from the plug-in's callers; not NI code.
using System;
using System.ComponentModel;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.Hmi.Core.Controls.Models
{
    public partial class ComposableStringControlModel
    {
        public ComposableStringControlModel()
        {
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(TextValue)) TextChanged?.Invoke(this, e);
            };
        }

        /// Raised when TextValue changes.
        public event EventHandler<PropertyChangedEventArgs> TextChanged;

        [XmlParserFactoryMethod(nameof(ComposableStringControlModel), XmlNamespace)]
        private static ComposableStringControlModel Parse(IElementCreateInfo info)
        {
            var model = new ComposableStringControlModel();
            model.Initialize(info);
            return model;
        }
    }
}

namespace NationalInstruments.PanelCommon.SourceModel
{
    public partial class ComposableBooleanButtonModel
    {
        [XmlParserFactoryMethod(nameof(ComposableBooleanButtonModel), XmlNamespace)]
        private static ComposableBooleanButtonModel Parse(IElementCreateInfo info)
        {
            var model = new ComposableBooleanButtonModel();
            model.Initialize(info);
            return model;
        }
    }
}
