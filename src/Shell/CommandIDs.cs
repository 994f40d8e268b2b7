/*
 * Defines the shell commands for deployment settings: two label-only entries that group items in
 * menus, plus commands for the gateway address, an indefinite-wait toggle and a millisecond
 * timeout. Each command pairs a can-execute callback with an execute callback. The can-execute
 * callback also pushes the current setting into the command parameter, so the control shows live
 * state. The execute callback writes the user's input back to the active project. The two timeout
 * commands depend on each other: the millisecond field is enabled only while indefinite wait is
 * off, so toggling it forces a re-query.
 */
using System;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// The commands for labels for deployment.
    /// </summary>
    public static class DeploymentCommands
    {
        /// <summary>
        /// The group of commands under which deployment commands will be nested in menus.
        /// </summary>
        public static readonly ICommandEx Group = new ShellRelayCommand
        {
            UniqueId = "NI.DeploymentCommands:DeploymentGroup",
            LabelTitle = "Deployment"
        };

        /// <summary>
        /// The group of commands under deployment timeout properties.
        /// </summary>
        public static readonly ICommandEx TimeoutSubgroup = new ShellRelayCommand
        {
            UniqueId = "NI.DeploymentCommands:TimeoutSubgroup",
            LabelTitle = "Timeout"
        };

        /// <summary>
        /// The <see cref="ICommandEx" /> used to set gateway address.
        /// </summary>
        public static readonly ICommandEx GatewayAddress = new ShellRelayCommand(ExecuteSetGatewayAddress, CanExecuteGatewayAddress)
        {
            UniqueId = "NI.DeploymentCommands:GatewayAddress",
            LabelTitle = "Gateway address"
        };

        /// <summary>
        /// The <see cref="ICommandEx" /> used to set indefinite deployment timeout.
        /// </summary>
        public static readonly ICommandEx IndefiniteDeploymentTimeout = new ShellRelayCommand(ExecuteIndefiniteDeploymentTimeout, CanExecuteIndefiniteDeploymentTimeout)
        {
            UniqueId = "NI.DeploymentCommands:IndefiniteDeploymentTimeout",
            LabelTitle = "Wait indefinitely"
        };

        /// <summary>
        /// The <see cref="ICommandEx" /> used to set deployment timeout in milliseconds value.
        /// </summary>
        public static readonly ICommandEx DeploymentTimeout = new ShellRelayCommand(ExecuteDeploymentTimeout, CanExecuteDeploymentTimeout)
        {
            UniqueId = "NI.DeploymentCommands:DeploymentTimeout",
            LabelTitle = "Wait milliseconds"
        };

        /// <summary>
        /// Each time the command is queried, this refreshes the text field with the helper's
        /// current gateway. It then disables editing while the host reports a connection to a
        /// running gateway.
        /// </summary>
        private static bool CanExecuteGatewayAddress(ICommandParameter parameter, ICompositionHost host,
            DocumentEditSite site)
        {
            var gateway = host.GetSharedExportedValue<VeriStandHelper>().Gateway;
            TextCommandParameter.SetText(parameter, gateway);
            return !host.IsConnectedToRunningGateway();
        }

        private static void ExecuteSetGatewayAddress(ICommandParameter parameter, ICompositionHost host,
            DocumentEditSite site)
        {
            var address = TextCommandParameter.GetText(parameter);
            if (Uri.CheckHostName(address) == UriHostNameType.Unknown)
            {
                NIMessageBox.Show(LocalizedStrings.DeploymentCommands_InvalidGatewayAddress_Message,
                    LocalizedStrings.DeploymentCommands_InvalidGatewayAddress_Caption, NIMessageBoxButton.OK);
                return;
            }

            var currentAddress = host.GetSharedExportedValue<VeriStandHelper>().Gateway;
            // String inequality is ordinal, so re-entering the same address does nothing, but
            // "Host" versus "host" counts as a change.
            if (address != currentAddress)
            {
                var activeProject = host.GetActiveProject();
                // The project's gateway definition is updated first. The shared helper is updated
                // next, inside the activity, and the legacy project last.
                activeProject.SetGatewayDefinitionIPAddress(address);

                var activity = new BasicAsyncActivity<bool>(ActivityResourceAffinities.None, AsyncTaskPriority.Interactive, "Update gateway address", async () =>
                {
                    host.GetSharedExportedValue<VeriStandHelper>().Gateway = address;
                    return true;
                });

                // Runs the activity, which stores the address in the shared helper's Gateway,
                // behind an indeterminate busy dialog on the edit site.
                BusyDialog.ShowIndeterminateBusyDialog(
                    site,
                    activity,
                    LocalizedStrings.DeploymentCommands_UpdatingGateway_Message,
                    LocalizedStrings.DeploymentCommands_UpdatingGateway_Caption);

                // The definition is fetched only after SetGatewayDefinitionIPAddress, so the
                // legacy path receives it with the new address.
                var gatewayDefinition = activeProject.GetGatewayDefinition();
                host.SetGatewayAddressForLegacyProject(gatewayDefinition, address);
            }
        }

        private static bool CanExecuteIndefiniteDeploymentTimeout(ICommandParameter parameter, ICompositionHost host,
            DocumentEditSite site)
        {
            // The checkbox mirrors the project's flag and is always enabled.
            var isIndefinite = host.GetActiveProject().IsIndefiniteDeploymentTimeout();
            CheckableCommandParameter.SetChecked(parameter, isIndefinite);
            return true;
        }

        private static void ExecuteIndefiniteDeploymentTimeout(ICommandParameter parameter, ICompositionHost host,
            DocumentEditSite site)
        {
            // A parameter with no checked state counts as unchecked and so clears the indefinite
            // timeout.
            if (CheckableCommandParameter.IsCheckedOrDefault(parameter, false))
            {
                host.GetActiveProject().SetIndefiniteDeploymentTimeout();
            }
            else
            {
                host.GetActiveProject().ClearIndefiniteDeploymentTimeout();
            }

            // Forces the DeploymentTimeout command to re-run its can-execute check, which enables
            // or disables the millisecond field.
            CommandExtensions.InvalidateRequerySuggested();
        }

        private static bool CanExecuteDeploymentTimeout(ICommandParameter parameter, ICompositionHost host,
            DocumentEditSite site)
        {
            // The current timeout is shown even while the field is disabled.
            var timeout = host.GetActiveProject().GetDeploymentTimeout();
            ValueCommandParameter.SetValue(parameter, timeout);
            return !host.GetActiveProject().IsIndefiniteDeploymentTimeout();
        }

        private static void ExecuteDeploymentTimeout(ICommandParameter parameter, ICompositionHost host,
            DocumentEditSite site)
        {
            // Unboxing requires the parameter to hold exactly a boxed int; any other boxed type
            // throws InvalidCastException.
            var timeout = (int)ValueCommandParameter.GetValue(parameter);
            host.GetActiveProject().SetDeploymentTimeout(timeout);
        }
    }
}
