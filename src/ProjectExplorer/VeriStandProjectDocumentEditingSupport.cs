using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using DeploymentCommands = NationalInstruments.VeriStand.Shell.DeploymentCommands;
using ProjectCommands = NationalInstruments.VeriStand.Shell.ProjectCommands;

namespace NationalInstruments.VeriStand.ProjectExplorer
{
    /// <summary>
    /// Adds the VeriStand settings of a project to the configuration pane of its project document.
    /// </summary>
    internal static class VeriStandProjectDocumentEditingSupport
    {
        /// <summary>
        /// Creates the command content of the project document: the version and privilege level (operation mode) of the
        /// project, and its gateway address and deployment timeout.
        /// </summary>
        /// <param name="context">Context for displaying the commands.</param>
        /// <param name="document">The project document.</param>
        public static void CreateCommandContentForDocument(ICommandPresentationContext context, Document document)
        {
            using (context.AddConfigurationPaneContent())
            {
                using (context.AddGroup(ProjectCommands.VersionGroupCommand))
                {
                    foreach (var (label, version) in ProjectCommands.VersionLabelCommands.Zip(ProjectCommands.VersionCommands))
                    {
                        context.Add(label);
                        context.Add(version);
                    }

                    context.Add(ProjectCommands.OperationModeCommand);
                }

                using (context.AddGroup(DeploymentCommands.Group))
                {
                    context.Add(DeploymentCommands.GatewayAddress);
                    using (context.AddGroup(DeploymentCommands.TimeoutSubgroup))
                    {
                        context.Add(DeploymentCommands.IndefiniteDeploymentTimeout);
                        context.Add(DeploymentCommands.DeploymentTimeout);
                    }
                }
            }
        }
    }
}
