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

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// The start (J1-J3) as the host example joins it: the licence check first, then the command line.
    /// </summary>
    public sealed class StartTests : TempFolderTests
    {
        [Fact]
        public async Task StartRefusesWithoutTheApplicationLicence()
        {
            var projectPath = Path.Combine(_folder, "Refused.nivsprj");
            var output = new StringWriter();

            var exitCode = await EditorHost.RunAsync(new[] { "-nivsprj", projectPath }, output);

            Assert.NotEqual(0, exitCode);
            Assert.Contains("VStand_Core", output.ToString());
            Assert.False(File.Exists(projectPath));
        }
    }
}
