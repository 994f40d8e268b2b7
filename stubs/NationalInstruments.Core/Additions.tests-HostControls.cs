// Stand-in for NI's HMI framework control models (namespaces NationalInstruments.Hmi.Core.Controls.Models and
// NationalInstruments.Controls.SourceModel): the host controls that the plug-in puts on screens (array viewers with their
// numeric element, clusters) are read back from a .nivsscr file, so that a saved screen reopens with them.
// Written from the plug-in's callers; not NI code.
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.Hmi.Core.Controls.Models
{
    public partial class ChannelArrayViewerModel
    {
        [XmlParserFactoryMethod(nameof(ChannelArrayViewerModel), XmlNamespace)]
        public static ChannelArrayViewerModel Create(IElementCreateInfo info)
        {
            var model = new ChannelArrayViewerModel();
            model.Initialize(info);
            return model;
        }
    }

    public partial class ClusterModel
    {
        [XmlParserFactoryMethod(nameof(ClusterModel), XmlNamespace)]
        private static ClusterModel Parse(IElementCreateInfo info) => Create(info);
    }
}

namespace NationalInstruments.Controls.SourceModel
{
    public partial class NumericTextBoxModel
    {
        [XmlParserFactoryMethod(nameof(NumericTextBoxModel), XmlNamespace)]
        public static NumericTextBoxModel Create(IElementCreateInfo info)
        {
            var model = new NumericTextBoxModel();
            model.Initialize(info);
            return model;
        }
    }
}
