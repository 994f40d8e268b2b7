/*
 * Runs three application jobs on real files in the test's own folder: reading an RSS file into
 * launcher featured-content entries, saving and rereading environment settings through their XML
 * file, and creating a project from a template leaf in a composed editor host. Each test writes
 * its input under _folder, then reads the results back from disk or from the host. The template
 * test starts a full editor with no arguments and finds the leaf factory among the host's exports.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Licensing;
using NationalInstruments.Shell;
using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.Shell.Launcher.View;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ServiceModel;
using VeriStandEditorHost;
using Xunit;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Application jobs: new project from the lobby template, launcher RSS content, environment settings behind the preference pages.
    /// </summary>
    public sealed class ApplicationTests : TempFolderTests
    {
        [Fact]
        public void RssFeedItemsBecomeFeaturedContentAndAnUnreadableFeedGivesNone()
        {
            var feed = Path.Combine(_folder, "feed.xml");
            // The three items cover the cases: the first has a guid, the second has none, and the
            // third has no description. The channel's own title and link produce no entry, since
            // only three entries come back.
            File.WriteAllText(feed, "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>News</title><link>http://localhost/</link><description>d</description>"
                + "<item><title>First</title><description>One</description><link>http://localhost/one</link><guid>id-1</guid></item>"
                + "<item><title>Second</title><description>Two</description><link>http://localhost/two</link></item>"
                + "<item><title>Third</title><link>http://localhost/three</link></item></channel></rss>");

            // Cast throws if any returned entry is of another type, so this also checks that each
            // item became a WebFeaturedContentEntry.
            var entries = RSSItemsReader.CreateFeaturedContentEntries(feed).Cast<WebFeaturedContentEntry>().ToList();

            Assert.Equal(new[] { "First", "Second", "Third" }, entries.Select(e => e.Title));
            // A missing description element gives null, not an empty string.
            Assert.Equal(new[] { "One", "Two", null }, entries.Select(e => e.Description));
            Assert.Equal(new Uri("http://localhost/two"), entries[1].Link);
            Assert.Equal("id-1", entries[0].EntryIdentifier);
            // An item without a guid gets a generated Guid as its identifier, so only its format
            // can be checked.
            Assert.True(Guid.TryParse(entries[1].EntryIdentifier, out _));
            // A path with no file behind it gives an empty sequence, not an exception.
            Assert.Empty(RSSItemsReader.CreateFeaturedContentEntries(Path.Combine(_folder, "missing.xml")));
        }

        [Fact]
        public void EnvironmentSettingsAreReadChangedSavedAndReread()
        {
            var path = Path.Combine(_folder, "Data Environment Settings.xml");
            // Create writes the file when it is missing, and a new file starts with the values
            // asserted below.
            var settings = VeriStandEnvironmentSettings.Create(path);
            Assert.True(File.Exists(path));
            Assert.Equal(56432, settings.MulticastPort);
            Assert.Equal(56431, settings.MulticastLocalPort);
            Assert.False(settings.ExitWithEscapeKey);
            settings.MulticastPort = 50001;
            settings.ExitWithEscapeKey = true;
            // Save reports success as a bool; the reread below shows the changed values reached
            // the file.
            Assert.True(settings.Save());

            var reread = VeriStandEnvironmentSettings.Create(path);
            Assert.Equal(50001, reread.MulticastPort);
            Assert.True(reread.ExitWithEscapeKey);
            // A value this test never changed also survives the save and the reread.
            Assert.Equal("234.0.0.110", reread.MulticastAddress);
        }

        [Fact]
        public async Task TemplateLeafCreatesTheProjectWithTheChosenSystemDefinitionAndMovesToTheNextName()
        {
            var host = await Editor.StartAsync(new string[0]);
            // The first .nivsprj anywhere under the folder of the assembly holding
            // VeriStandTemplateLeafFactory; First throws if no template lies there.
            var template = Directory.GetFiles(Path.GetDirectoryName(typeof(VeriStandTemplateLeafFactory).Assembly.Location), "*.nivsprj", SearchOption.AllDirectories).First();
            var systemDefinitionPath = Path.Combine(_folder, "Engine.nivssdf");
            new SystemDefinitionAPI.SystemDefinition("Engine", "", "", "", "Controller", "Windows", systemDefinitionPath).SaveSystemDefinitionFile(out _);
            // Single fails unless exactly one exported ILeafFactory is a
            // VeriStandTemplateLeafFactory.
            var factory = host.GetExports<ILeafFactory>().Select(e => e.Value).OfType<VeriStandTemplateLeafFactory>().Single();
            var leaf = (VeriStandTemplateLeafViewModel)factory.CreateLeaf(new TemplateModel { FilePath = template }, host);
            // The project is created in a subfolder named after the template's Title under this
            // directory, as the path read below shows.
            leaf.ProjectSaveDirectory = _folder;
            leaf.SystemDefinitionPath = systemDefinitionPath;

            await leaf.CreateNewProjectAsync();

            Assert.Contains("Engine.nivssdf", File.ReadAllText(Path.Combine(_folder, "Default Project", "Default Project.nivsprj")));
            Assert.Equal("Engine.nivssdf", Path.GetFileName(host.GetSharedExportedValue<VeriStandHelper>().SystemDefinitionPath));
            // Once the project exists, the leaf proposes the next free name and clears its system
            // definition path for another project.
            Assert.Equal("Default Project 2", leaf.ProjectName);
            Assert.Empty(leaf.SystemDefinitionPath);
        }

        /// <summary>
        /// Only FilePath is set by the test; Title "Default Project" matches the project folder and
        /// file names asserted above.
        /// </summary>
        private sealed class TemplateModel : ILauncherLeafModel
        {
            public string Title => "Default Project";
            public string Description => string.Empty;
            public string FilePath { get; set; }
        }
    }
}
