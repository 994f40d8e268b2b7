using System.Collections.ObjectModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;

namespace NationalInstruments.VeriStand.Design.LoggingSpecification
{
	public delegate void AddPropertyCallback(Collection<WrappedTdmsProperty> properties);
}
