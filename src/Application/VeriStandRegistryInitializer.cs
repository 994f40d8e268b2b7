using NationalInstruments.Core;
using NationalInstruments.Shell;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// The VeriStand application specific registry elements
    /// </summary>
    [Export(typeof(IApplicationInitializer))]
    [PartMetadata("RootContainer", "")]
    public class VeriStandRegistryInitializer : IApplicationInitializer
    {
        /// <summary>
        /// Asynchronously initializes the specified subsystem.
        /// </summary>
        /// <returns>A task that returns when the operation is complete.</returns>
        public Task InitializeAsync()
        {
            // Skip the registration when running in test code
            if (GlobalTestingState.IsInTestCode)
            {
                // Tests return before touching the file association registry.
                return Task.CompletedTask; 
            }

            // Register support for icons for our VeriStand projects.
            using (var fileAssociationRegister = new FileAssociationRegister())
            {
                var extension = "Project";
                // The program id is built from "VeriStand" and the ".Project" extension.
                var registryExtension = fileAssociationRegister.GetDocumentProgramId("VeriStand", '.' + extension);
                var localizedString = LocalizationHelpers.GetLocalizedString(GetType(), "ApplicationShortName");
                // Falls back to "VeriStand" when the localized short name is missing or empty.
                string applicationShortName = string.IsNullOrEmpty(localizedString) ? "VeriStand" : localizedString;

                if (fileAssociationRegister.RegisterFileAssociationTree(
                    registryExtension,
                    applicationShortName,
                    extension,
                    @"-openProject ""%1""",
                    VeriStandApplicationFeatureSet.ProjectFileIconPath,
                    @"{0} for {1}"))
                {
                    // The shell is notified only when RegisterFileAssociationTree returns true.
                    NationalInstruments.Shell.NativeMethods.NotifyFileAssociationsChanged();
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Performs application clean-up operations, such as clearing timers or releasing other resources.
        /// </summary>
        /// <returns>A task that returns when the operation is complete.</returns>
        public Task CleanUpAsync()
        {
            return Task.CompletedTask;
        }
    }
}
