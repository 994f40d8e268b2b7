/*
 * Extension methods that decide whether a system definition may be edited, combining operator
 * mode, edit licensing, gateway updating and connection to a running gateway.
 */
using NationalInstruments.Composition;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;


namespace NationalInstruments.VeriStand.Application
{
    internal static class VeriStandApplicationExtensions
    {
        /// <summary>
        /// A null element or one without a host returns false. The active definition, or an element
        /// with no definition, needs the full active check; any other definition only needs the
        /// product not to be in operator mode.
        /// </summary>
        internal static bool CanEditSystemDefinition(this Element element)
        {
            ICompositionHost host = element?.Host;
            if (host == null)
            {
                return false;
            }

            SystemDefinition sdf = element.GetSystemDefinition();
            if (sdf == host.GetActiveSystemDefinition() || sdf == null)
            {
                return CanEditActiveSystemDefinition(host);
            }
            else
            {
                return !host.IsProductInOperatorMode();
            }
        }

        internal static bool CanEditActiveSystemDefinition(this ICompositionHost host)
        {
            // All three conditions must be false. For example, a licensed, non-operator product
            // connected to a running gateway still returns false.
            return !host.IsProductInOperatorMode() && !host.IsUpdatingGateway() && !host.IsConnectedToRunningGateway();
        }

        internal static bool IsProductInOperatorMode(this ICompositionHost host)
        {
            // An installation without an edit license is treated like operator mode even when the
            // project's mode is not Operator.
            return VeriStandSourceModelExtensions.GetActiveProjectOperationMode(host) == ProjectOperationMode.Operator || !VeriStandLicenseHelpers.LicensedToEditSystemDefinition(host);
        }
    }
}
