// Stand-in for NI's editor framework (namespace NationalInstruments.Hmi.Core.Screen): the screen surface is read back
// from a .nivsscr file, so that a saved screen reopens with its controls. Written from the plug-in's callers; not NI code.
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.Hmi.Core.Screen
{
    public partial class ScreenSurfaceModel
    {
        [XmlParserFactoryMethod("ScreenSurface", ScreenNamespace)]
        public static ScreenSurfaceModel Create(IElementCreateInfo info)
        {
            var surface = new ScreenSurfaceModel();
            surface.Initialize(info);
            return surface;
        }
    }
}
