using System.Collections.ObjectModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
	public delegate void AddMappingCallback(Collection<VariableMappingModel> mappings);
	public delegate void AddPropertyCallback(Collection<WrappedTdmsProperty> properties);
}
