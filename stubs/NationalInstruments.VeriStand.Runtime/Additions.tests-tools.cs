// Stand-in for the VeriStand gateway (namespace NationalInstruments.VeriStand.ClientAPI): the parameters of the models in
// the deployed system definition, which a target starts with when it is deployed; written from the plug-in's callers
// (VeriStandModelService); not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.ClientAPI
{
    internal sealed partial class DeployedSystemDefinition
    {
        /// <summary>The parameters of the target's models, named "model/parameter" as the gateway lists them, at their initial values.</summary>
        public Dictionary<string, DataArray> ModelParametersOf(string targetName)
        {
            var parameters = new Dictionary<string, DataArray>(StringComparer.OrdinalIgnoreCase);
            var target = _definition.Root.GetTargets().GetTargetList().FirstOrDefault(t => string.Equals(t.Name, targetName, StringComparison.OrdinalIgnoreCase));
            foreach (var model in target?.GetSimulationModels().GetModels().GetModels() ?? new SysDef.Model[0])
            {
                foreach (var section in model.ChildrenOf<SysDef.ModelParameters>())
                {
                    foreach (var parameter in section.GetParameters(true))
                    {
                        var value = parameter.ChannelNode?.DefaultValue ?? new[] { 0d };
                        parameters[parameter.Expression] =
                            new DataArray { Value = (double[])value.Clone(), Dim = new[] { (uint)parameter.RowDimensions, (uint)parameter.ColumnDimensions } };
                    }
                }
            }
            return parameters;
        }
    }
}
