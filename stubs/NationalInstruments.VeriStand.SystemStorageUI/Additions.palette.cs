// Stand-in for VeriStand's system storage browser (namespace NationalInstruments.VeriStand.SystemStorageUI): written from the
// plug-in's callers (System Definition palette tree); not NI code.
using System;
using NationalInstruments.VeriStand.SystemStorage;

namespace NationalInstruments.VeriStand.SystemStorageUI
{
    /// Picks the icon of a system definition node from its kind (alias, waveform, parameter, channel, section).
    public static partial class NodeImageProvider
    {
        private const string ImageFolder = "/NationalInstruments.VeriStand.SystemStorageUI;component/Resources/";

        /// The name of the icon resource for the node's kind.
        public static string GetImageName(BaseNodeType node)
        {
            switch (node)
            {
                case null:
                    return null;
                case AliasType _:
                    return "Alias.png";
                case WaveformType _:
                    return "Waveform.png";
                case ParameterType _:
                    return "Parameter.png";
                case ChannelType _:
                    return "Channel.png";
                default:
                    return "Section.png";
            }
        }

        /// The icon of the node (a relative pack URI), null for no node.
        public static Uri GetImageForNode(BaseNodeType node)
        {
            var name = GetImageName(node);
            return name == null ? null : new Uri(ImageFolder + name, UriKind.Relative);
        }
    }
}
