/*
 * Tests the startup of EditorHost. Without the application licence, RunAsync returns a non-zero
 * code, names the missing licence in its output and creates no project file. A normal start
 * composes a host that leaves out the nested DeploymentService export and keeps the examples
 * subpage factory. It still lists a tool window type that ShowToolWindow refuses when asked for it
 * by id. The two nested exported classes exist only so the composition has something to find, and
 * each carries UniqueID metadata.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Core.IO;
using NationalInstruments.Licensing;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using VeriStandEditorHost;
using Xunit;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// The start as the host example joins it: the licence check first, then the composition that the feature set
    /// filters, then the command line.
    /// </summary>
    public sealed class StartTests : TempFolderTests
    {
        [Fact]
        public async Task StartRefusesWithoutTheApplicationLicence()
        {
            // The project is expected at this path only if the start goes ahead, so its absence
            // shows the start was refused.
            var projectPath = Path.Combine(_folder, "Refused.nivsprj");
            var output = new StringWriter();

            // RunAsync is called directly with a StringWriter so that its messages can be
            // inspected afterwards.
            var exitCode = await EditorHost.RunAsync(new[] { "-nivsprj", projectPath }, output);

            Assert.NotEqual(0, exitCode);
            Assert.Contains("VStand_Core", output.ToString());
            Assert.False(File.Exists(projectPath));
        }

        [Fact]
        public async Task StartLeavesOutTheExcludedExportsAndRefusesToolWindowsThatAreNotAllowed()
        {
            var host = await Editor.StartAsync();
            var site = DocumentEditSite.GuessEditSite(host);

            // The nested DeploymentService is exported, yet the composed host returns none of it.
            Assert.Empty(host.GetExportedValues<DeploymentService>());
            Assert.Contains(host.GetExportedValues<NationalInstruments.Shell.Launcher.Model.LearningSubpageFactory>(), f => f is VeriStandExamplesSubpageFactory);
            Assert.Contains(host.GetExportedValues<IToolWindowType>(), t => t is UnlistedToolWindowType);
            // Both window types are exported, but only the unlisted one gets the null visual back,
            // while the output window opens.
            Assert.Same(PlatformVisual.NullVisual, site.ShowToolWindow(UnlistedToolWindowType.Id));
            Assert.NotSame(PlatformVisual.NullVisual, site.ShowToolWindow(OutputWindowControlType.WindowId));
        }

        /// <summary>A part of the editor that VeriStand excludes by its export id (the deployment service).</summary>
        [Export]
        [ExportMetadata("UniqueID", "{CB3649AC-99B1-4BC5-895A-FC779E49F5F1}")]
        private sealed class DeploymentService
        {
        }

        /// <summary>A tool window of the editor that VeriStand does not allow.</summary>
        [Export(typeof(IToolWindowType))]
        [ExportMetadata("UniqueID", "{3F0B2C61-52D4-4C7A-9E1B-6A8D0F4E2B17}")]
        private sealed class UnlistedToolWindowType : ToolWindowType
        {
            /// <summary>
            /// This is the same GUID as the export's UniqueID, and the test uses it to ask for this
            /// window by id.
            /// </summary>
            public static readonly Guid Id = new Guid("{3F0B2C61-52D4-4C7A-9E1B-6A8D0F4E2B17}");

            public override IToolWindowViewModel CreateToolWindow(ToolWindowEditSite editSite) => new Window { EditSite = editSite };

            private sealed class Window : ToolWindowViewModelBase
            {
                public Window()
                {
                    // Binds the view model to a plain object so that the window has a view if it
                    // is ever shown.
                    BindToView(new object());
                }
            }
        }
    }
}
