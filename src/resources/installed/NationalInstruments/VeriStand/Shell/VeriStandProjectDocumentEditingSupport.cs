using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using ProjectCommands = NationalInstruments.VeriStand.Shell.ProjectCommands;

namespace NationalInstruments.VeriStand.ProjectExplorer
{
    /// <summary>
    /// Adds the VeriStand settings of a project to the configuration pane of its project document.
    /// </summary>
    internal static class VeriStandProjectDocumentEditingSupport
    {
        /// <summary>
        /// Creates the command content of the project document: the privilege level (operation mode) of the project.
        /// </summary>
        /// <param name="context">Context for displaying the commands.</param>
        /// <param name="document">The project document.</param>
        public static void CreateCommandContentForDocument(ICommandPresentationContext context, Document document)
        {
            using (context.AddConfigurationPaneContent())
            using (context.AddGroup(ProjectCommands.VersionGroupCommand))
            {
                context.Add(ProjectCommands.OperationModeCommand);
            }
        }
    }
}
