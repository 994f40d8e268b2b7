/*
 * View model for an SlscModuleCustomDevice diagram node. It exposes the typed model, shows the
 * chassis name as the secondary header, and takes its foreground from the "Resources/CustomDevice"
 * resource relative to its runtime type.
 */
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    public class SlscModuleCustomDeviceViewModel : MappingDiagramNodeViewModel
    {
        public SlscModuleCustomDeviceViewModel(SlscModuleCustomDevice node) : base(node)
        {
        }

        public SlscModuleCustomDevice Model => (SlscModuleCustomDevice)base.Model;

        public override string SecondaryHeaderText => Model.ChassisName;

        protected override ResourceUri ForegroundUri => new ResourceUri(this.GetType(), "Resources/CustomDevice");
    }
}
