using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;
using Xunit;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Opening a system definition (J15): the project's system definition envoy converts it to one target definition per target.
    /// </summary>
    public sealed class SdfTests : TempFolderTests
    {
        private readonly CompositionHost _host = CompositionHost.InitializeNew(new[] { typeof(VeriStandNamespaceSchema).Assembly, typeof(FileTypeManager).Assembly });

        public override void Dispose()
        {
            _host.Dispose();
            base.Dispose();
        }

        [Fact]
        public async Task OpeningASystemDefinitionConvertsEachTargetToATargetDefinition()
        {
            var path = Path.Combine(_folder, "Engine.nivssdf");
            new SysDef.SystemDefinition("Engine", "", "", "2020.0.0", "Controller", "Linux_x64", path).SaveSystemDefinitionFile(out _);
            var project = Project.Create(_host, Path.Combine(_folder, "P.nivsprj"));

            var envoy = project.GetOrCreateSystemDefinitionEnvoy(path);
            using (await envoy.LoadAsync())
            {
            }

            var target = (TargetDefinition)envoy.GetReferencedEnvoyManager().FindTargetDefinitionEnvoys().Single().ReferenceDefinition;
            Assert.Equal("Controller", target.TargetName);
        }
    }
}
