// Stand-in for NI's editor framework (namespace NationalInstruments.Resources: shared UI strings): written from the plug-in's callers; not NI code.
namespace NationalInstruments.Resources
{
    public static partial class LocalizedResources
    {
        /// The font family diagrams are drawn with.
        public static string DiagramFontFamily => "Segoe UI";
    }
}
