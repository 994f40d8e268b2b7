/*
 * Starts the full editor on a project in a P subfolder of the temp folder and checks how its
 * project items behave. Which system-definition item may be deleted depends on which definition is
 * active. The project root item does not allow renaming. SaveSystemDefinition writes a minimal
 * Windows-target definition named after its argument and returns its path, for the tests to pass
 * to the editor.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.Shell;
using VeriStandEditorHost;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

using static NationalInstruments.VeriStand.Tests.Editor;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// System definition project item, project root item.
    /// </summary>
    public sealed class ProjectItemsTests : TempFolderTests
    {
        /// <summary>
        /// Only the inactive definition may be deleted, and making the other one active moves that
        /// right over to it.
        /// </summary>
        [Fact]
        public async Task OnlyTheInactiveSystemDefinitionItemCanBeDeletedAndMakeActiveMovesThat()
        {
            var engine = SaveSystemDefinition("Engine");
            // Engine is loaded as the active system definition at start, and the helper's task is
            // awaited before the project is touched.
            var host = await StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", engine);
            var helper = host.GetSharedExportedValue<VeriStandHelper>();
            await helper.UpdatingSystemDefinitionTask;
            var project = host.GetActiveProject();
            var brake = SaveSystemDefinition("Brake");
            // Brake becomes the active definition and Engine stays in the project as the inactive
            // one.
            await helper.SetAndLoadActiveSystemDefinitionAsync(brake, project);
            var engineItem = project.GetSystemDefinitionEnvoy(engine).QueryService<IProjectItemInfo>().Single();
            var brakeItem = project.GetSystemDefinitionEnvoy(brake).QueryService<IProjectItemInfo>().Single();

            // The active item (Brake) can neither be deleted nor removed from the project; the
            // inactive Engine can be deleted.
            Assert.True(engineItem.CanDelete);
            Assert.False(brakeItem.CanDelete);
            Assert.False(brakeItem.CanRemoveFromProject);

            // Activating Engine through its envoy swaps the roles, and the item infos read earlier
            // reflect that.
            await project.GetSystemDefinitionEnvoy(engine).MakeActiveSystemDefinitionAsync();

            Assert.False(engineItem.CanDelete);
            Assert.True(brakeItem.CanDelete);
        }

        [Fact]
        public async Task ProjectRootItemCannotBeRenamedWithoutTheLegacyProjectService()
        {
            // Only a project path is given, with no system definition argument.
            var host = await StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"));
            var root = host.GetActiveProject().EnvoyManagerRootEnvoy;

            // The root envoy's item info must be the VeriStand root service, not some other
            // IProjectItemInfo.
            var item = Assert.IsType<VeriStandRootProjectItemInfoService>(root.QueryService<IProjectItemInfo>().Single());

            Assert.False(item.CanRename);
        }

        private string SaveSystemDefinition(string name)
        {
            var path = Path.Combine(_folder, name + ".nivssdf");
            // An empty definition with the Controller target, saved straight away so the editor
            // can open it by path.
            new SysDef.SystemDefinition(name, "", "", "", "Controller", "Windows", path).SaveSystemDefinitionFile(out _);
            return path;
        }
    }
}
