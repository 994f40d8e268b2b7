using System.Windows;
using System.Xml.Linq;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Source model for the Hmi Chart axis.
    /// </summary>
    public class VeriStandChartAxisModel : HmiChartAxisModel
    {
        /// <summary>
        /// The localized axis name.
        /// </summary>
        public const string VeriStandChartAxisName = "VeriStandChartAxis";

        /// <summary>
        /// XML namespace and element name.
        /// </summary>
        public override XName XmlElementName => XName.Get(VeriStandChartAxisName, VeriStandNamespace.Name);

        /// <summary>
        /// Creates a new instance of this class. Used in scenarios such as deserialization.
        /// </summary>
        /// <param name="info">An IElementCreateInfo, which contains information about the element to be created.</param>
        [XmlParserFactoryMethod(VeriStandChartAxisName, VeriStandNamespace.Name)]
        public static VeriStandChartAxisModel Create(IElementCreateInfo info)
        {
            // Registered under the same name and namespace as XmlElementName, so an axis written
            // by this model is read back through this method. Initialize must run before
            // returning, because it applies the create info to the new instance.
            var obj = new VeriStandChartAxisModel();
            obj.Initialize(info);
            return obj;
        }

        /// <summary>
        /// Override of base class's method to do nothing. Blocking this call prevents navigation on the screen,
        /// which is necessary while SVE is headless.
        /// </summary>
        protected override void SetMajorDivisionsLabelPresenter()
        {
            // Do nothing
        }
    }
}
