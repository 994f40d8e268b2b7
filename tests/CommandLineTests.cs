/*
 * Starts the editor through its command-line arguments behind the licence check, then checks the
 * state of the composed host. CreateProjectAsync writes a system definition named Engine into the
 * test folder and starts a host with -nivsprj pointing at a project that does not exist yet, plus
 * -sysDef. Tests that reopen a project therefore create it with one host, then start a second host
 * on the same path. The assertions read the active project, VeriStandHelper and EditOperateHelper
 * from the host.
 */
using System;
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

using static NationalInstruments.VeriStand.Tests.Editor;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Behind the licence check: the command line reaching CommandLineProjectInitializer through the feature set and the
    /// composed host; the project it creates is saved and reopens.
    /// </summary>
    public sealed class CommandLineTests : TempFolderTests
    {
        [Fact]
        public async Task RefusedLicencePutsTheEditorInOperatorMode()
        {
            // With no arguments, the started host has neither edit nor real-time deploy rights and
            // reports operator mode.
            var host = await StartAsync();

            Assert.False(host.LicensedToEditSystemDefinition());
            Assert.False(host.LicensedToDeployToRealTimeTarget());
            Assert.True(host.IsProductInOperatorMode());
        }

        [Fact]
        public async Task CommandLineCreatesMissingProjectWithItsSystemDefinition()
        {
            var (projectPath, host) = await CreateProjectAsync("New Project");

            Assert.True(File.Exists(projectPath));
            // PathNameEquals compares the two as path names, not as raw strings.
            Assert.True(LongPath.PathNameEquals(projectPath, host.GetActiveProject().StoragePath));
            Assert.Equal("Engine.nivssdf", Path.GetFileName(host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath));
        }

        [Fact]
        public async Task CommandLineOpensExistingProjectLoadsItsSystemDefinitionAndSetsItsGateway()
        {
            // The first host creates and saves the project; only its path is used from here on.
            var (projectPath, _) = await CreateProjectAsync("Existing");

            // Opening the project runs VeriStandProjectInitialization: it loads the active system definition and opens its
            // mapping diagram document.
            var host = await StartAsync("-nivsprj", projectPath, "-gateway", "localhost");

            Assert.True(LongPath.PathNameEquals(projectPath, host.GetActiveProject().StoragePath));
            Assert.Equal("Engine.nivssdf", Path.GetFileName(host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath));
            // A non-null ReferenceDefinition shows the system definition was actually loaded, not
            // just named.
            Assert.NotNull(host.GetActiveProject().GetActiveSystemDefinitionEnvoy().ReferenceDefinition);
            Assert.Contains(host.GetSharedExportedValue<IDocumentManager>().OpenDocuments, d => d is Design.SystemDefinitionDocument);
            // The -gateway value reaches the helper unchanged.
            Assert.Equal("localhost", host.GetSharedExportedValue<VeriStandHelper>().Gateway);
        }

        [Fact]
        public async Task ReadOnlyProjectOpensInOperateMode()
        {
            var (projectPath, first) = await CreateProjectAsync("Locked");
            // The read-only attribute is the only difference between the two starts, and it makes
            // the second host open the project in operate mode.
            File.SetAttributes(projectPath, FileAttributes.ReadOnly);

            var host = await StartAsync("-nivsprj", projectPath);

            // The first host, started before the file was locked, stays in edit mode.
            Assert.True(first.GetSharedExportedValue<EditOperateHelper>().EditMode);
            Assert.False(host.GetSharedExportedValue<EditOperateHelper>().EditMode);
            // Directory.Delete fails on read-only files, so the attribute must be cleared before
            // the base class removes the folder.
            File.SetAttributes(projectPath, FileAttributes.Normal);
        }

        /// Starts the editor with a new project of the name (not on disk yet) and a system definition, from the command line.
        private async Task<(string ProjectPath, ICompositionHost Host)> CreateProjectAsync(string name)
        {
            // Each project gets a folder of its own name, while Engine.nivssdf sits at the folder
            // root and is rewritten on every call.
            var projectPath = Path.Combine(_folder, name, name + ".nivsprj");
            var systemDefinitionPath = Path.Combine(_folder, "Engine.nivssdf");
            new SystemDefinitionAPI.SystemDefinition("Engine", "", "", "", "Controller", "Windows", systemDefinitionPath).SaveSystemDefinitionFile(out _);
            return (projectPath, await StartAsync("-nivsprj", projectPath, "-sysDef", systemDefinitionPath));
        }
    }
}
