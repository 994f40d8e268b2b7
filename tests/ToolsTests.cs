/*
 * Tests the editor's run-time tools against the gateway on the local machine. Each test starts the
 * editor through StartEditorAsync on a definition built by SaveSystemDefinition, and when connect
 * is true it deploys that definition and connects the run-time services. The tests drive the model
 * and fault services and the Channel Fault Manager, Log Management, Model Signal Viewer and
 * Channel Data Viewer view models directly, without a window. Results that arrive from the gateway
 * later are awaited with the polling WaitAsync, and Dispose disconnects the workspace after every
 * test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Design.LoggingSpecification;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.VeriStand.SystemStorage;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.VeriStand.Tools.ModelSignalViewer;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

using static NationalInstruments.VeriStand.Tests.Editor;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Tools on the gateway stand-in at localhost: model parameters, Channel Fault Manager, Log Management
    /// window and DIAdem post-processing, Model Signal Viewer.
    /// </summary>
    // The gateway stand-in at localhost is one per process: run in ServicesTests' collection (see AlarmLedTests).
    [Collection("Test collection for NationalInstruments.VeriStand.Tests.ServicesTests")]
    public sealed class ToolsTests : TempFolderTests
    {
        /// <summary>
        /// Full system definition paths of the user channel and the model parameter that
        /// SaveSystemDefinition creates. The gateway names the parameter Engine/Gain on the target
        /// Controller.
        /// </summary>
        private const string Speed = "Targets/Controller/User Channels/Speed";
        private const string Gain = "Targets/Controller/Simulation Models/Models/Engine/Parameters/Gain";
        public override void Dispose()
        {
            // Disconnects the gateway workspace so that the next test in the shared collection
            // deploys afresh.
            new Factory().GetIWorkspace2("localhost").DisconnectFromSystem(string.Empty, true);
            base.Dispose();
        }

        [Fact]
        public async Task ModelParametersOfTheDeployedModelsAreListedReadAndSetThroughTheModelService()
        {
            var host = await StartEditorAsync(true);
            var parameters = host.GetRunTimeService<IModelService>();
            var changes = new List<Tuple<string, string, ITagValue>>();
            var unregistered = new List<Tuple<string, string, ITagValue>>();
            // Two callbacks are registered and the first is removed again. The delegate passed to
            // the unregister call is a new one, equal to the first because both wrap Add of the
            // same list.
            await parameters.RegisterForParametersAsync(unregistered.Add);
            await parameters.RegisterForParametersAsync(changes.Add);
            await parameters.UnregisterForParametersAsync(unregistered.Add);

            // Gain is read before the set so that the initial 2 from the definition can be checked
            // afterwards.
            var initial = await parameters.GetMultipleParameterDataArrayValuesAsync("Controller", new[] { "Engine/Gain" });
            await parameters.SetParameterValuesAsync("Controller", new[] { "Engine/Gain" }, new[] { TagFactory.CreateTag(5d) });

            Assert.Equal(new[] { "Engine/Gain" }, await parameters.GetParametersListAsync("Controller"));
            Assert.Equal(2d, initial.Single().TagToDouble());
            Assert.Equal(5d, (await parameters.GetMultipleParameterDataArrayValuesAsync("Controller", new[] { "Engine/Gain" })).Single().TagToDouble());
            // The single change notification carries the target, the parameter name and the new
            // value 5.
            Assert.Equal(("Controller", "Engine/Gain", 5d), (changes.Single().Item1, changes.Single().Item2, changes.Single().Item3.TagToDouble()));
            Assert.Empty(unregistered);
        }

        [Fact]
        public async Task ParameterPathsResolveToTheirGatewayNameAndUnknownOnesOrTargetsFail()
        {
            var host = await StartEditorAsync(true);
            var parameters = host.GetRunTimeService<IModelService>();

            // The full path of Gain resolves to the target Controller and the expression
            // Engine/Gain.
            var data = (await parameters.GetParametersDataAsync(new[] { Gain }, false)).Single();

            Assert.Equal((true, "Controller", "Engine/Gain"), (data.IsParameter, data.Target, data.Expression));
            // An unknown path such as Gain2 makes the whole result null rather than adding an
            // entry.
            Assert.Null(await parameters.GetParametersDataAsync(new[] { Gain + "2" }, false));
            // Setting a parameter on the target Brake, which the deployed definition lacks, throws
            // CodedException.
            await Assert.ThrowsAsync<CodedException>(() => parameters.SetParameterValuesAsync("Brake", new[] { "Engine/Gain" }, new[] { TagFactory.CreateTag(1d) }));
        }

        [Fact]
        public async Task FaultManagerShowsTheGatewayFaultsExportsThemAndClearsThemAll()
        {
            var host = await StartEditorAsync(true);
            // A fault of 7 is set through the service, and the view model is then polled until the
            // value from the gateway appears.
            await host.GetRunTimeService<IFaultService>().SetFaultValueAsync(Speed, 7d);
            var manager = new ChannelFaultManagerControlViewModel(host, null, null);
            Assert.True(await WaitAsync(() => manager.AllFaultChannels.Any(c => c.ChannelValue != null)));
            var file = Path.Combine(_folder, "Faults.txt");

            // The export writes one line per faulted channel, with the path and the value
            // separated by a tab, giving Speed followed by a tab and 7.
            manager.ExportFaults(file);
            manager.ClearAllFaultsCommand.Execute(null);

            Assert.Equal(new[] { Speed + "\t7" }, File.ReadAllLines(file));
            // GetFaultList fills faulted, and the clear counts as done once that list is empty.
            Assert.True(await WaitAsync(() => new Factory().GetIChannelFault("localhost").GetFaultList(out var faulted, out _) != null && faulted.Length == 0));
        }

        [Fact]
        public async Task ImportedFaultsOfFaultableChannelsArePendingUntilAppliedAndTheOthersAreReported()
        {
            var host = await StartEditorAsync(true);
            var manager = new ChannelFaultManagerControlViewModel(host, null, null);
            var file = Path.Combine(_folder, "Faults.txt");
            // The five lines are a valid Speed fault, a parameter, a missing channel, a line
            // without a tab, and a value that is not a number. Only the first should become
            // pending.
            File.WriteAllLines(file, new[] { Speed + "\t3", Gain + "\t1", "Targets/Controller/User Channels/Gone\t1", "no value", Speed + "\tabc" });

            await manager.ImportFaultsAsync(file);
            Assert.True(await WaitAsync(() => manager.AllFaultChannels.Any()));
            // Item1 of the tuple is false because the imported value stays pending until
            // ApplyPendingValuesAsync runs.
            Assert.False((await host.GetRunTimeService<IFaultService>().GetFaultValueAsync(Speed)).Item1);
            await manager.ApplyPendingValuesAsync();

            Assert.Equal(new[] { Speed }, manager.AllFaultChannels.Select(c => c.ChannelPath));
            Assert.Equal(Tuple.Create(true, 3d), await host.GetRunTimeService<IFaultService>().GetFaultValueAsync(Speed));
            // The message text names both the parameter Gain and the missing channel Gone.
            Assert.Contains(NIMessageBox.Messages, m => m.Contains(Gain) && m.Contains("/Gone"));
        }

        [Fact]
        public async Task LogManagementListsTheLoggingSpecificationsOfTheActiveProject()
        {
            // Without a system definition, whose document the editor reopens while the project closes.
            var host = await StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"));
            // Saves a logging specification to P/Run.nivslspec, adds the file to the document
            // manager, loads it once and binds it.
            var file = SourceFile.CreateScratchSourceFile(host);
            file.AddDefinition(LoggingSpecificationModel.Create(new ElementCreateInfo(host)));
            var path = Path.Combine(_folder, "P", "Run.nivslspec");
            using (var stream = File.Create(path))
            {
                file.SaveToStream().CopyTo(stream);
            }
            var documents = host.GetSharedExportedValue<IDocumentManager>();
            var envoy = documents.AddDocument(path);
            (await envoy.LoadAsync()).Dispose();
            // BindDocument returns the open document that the listed entry is compared with by
            // reference.
            var opened = documents.BindDocument(envoy);

            var logs = new LogManagementControlViewModel(host, null);
            // LogDocuments fills in later, so its count is polled before the comparison.
            Assert.True(await WaitAsync(() => logs.LogDocuments.Count == 1));
            Assert.Same(opened, logs.LogDocuments.Single());
            // Closing the project without saving, with false, must also empty the list.
            await documents.CloseProjectAsync(false);

            Assert.Empty(logs.LogDocuments);
        }

        [Fact]
        public void DiademPostProcessingReportsThatDiademIsMissingAndRefusesQuotedPaths()
        {
            // Uses a bare composition host built from the default component paths, without
            // starting the editor.
            using var host = CompositionHost.InitializeNew(VeriStandStartupInfo.DefaultComponentPaths);
            var config = LoggingSpecificationModel.Create(new ElementCreateInfo(host)).LoggingConfigurationModel;
            config.PostProcessingAction = PostProcessingAction.OpenInDiadem;
            var errors = new List<Exception>();
            config.ReportErrorCallback = (category, source, descriptor, error) => errors.Add(error);

            // PostProcessing is not public, so it is invoked through reflection with a one-element
            // array of log file paths.
            typeof(LoggingConfigurationModel).GetMethod("PostProcessing", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(config, new object[] { new[] { Path.Combine(_folder, "Run.tdms") } });

            // The missing DIAdem is reported exactly once through ReportErrorCallback, with the
            // DiademNotInstalled message.
            Assert.Equal(LocalizedStrings.DiademNotInstalled, Assert.Single(errors).Message);
            // The connection attempt on its own returns a result whose Code is 8808.
            Assert.Equal(8808u, new DiademHelper().OpenDiademConnection().Code);
            // A path that contains an apostrophe is rejected by LoadData with ArgumentException.
            Assert.Throws<ArgumentException>(() => new DiademHelper().LoadData(new[] { Path.Combine(_folder, "Bob's.tdms") }));
        }

        [Fact]
        public async Task ModelSignalViewerKeepsItsSignalsInTheProjectForTheNextTimeItOpens()
        {
            // No connection is needed, because the viewer keeps its signals in the project rather
            // than on the gateway.
            var host = await StartEditorAsync(false);

            new ModelSignalViewerViewModel(host, null).SetSignalsToView(new[] { new ModelSignalRowModel("Controller", "Engine", "Engine/Speed", 4, host) });
            // A second view model on the same host must read back the signal that the first one
            // stored.
            var reopened = new ModelSignalViewerViewModel(host, null);

            Assert.True(reopened.HasSignals);
            Assert.Equal(("Controller", "Engine", "Engine/Speed", 4), reopened.GetSignals().Select(s => (s.TargetName, s.ModelName, s.SignalPath, s.SignalIndex)).Single());
        }

        [Fact]
        public async Task VerifyingSignalsFollowsTheirNewIndexAndMarksThoseTheSystemDefinitionLacks()
        {
            var host = await StartEditorAsync(false);
            var viewer = new ModelSignalViewerViewModel(host, null);
            // The row moved claims index 1, although the definition has Engine/Speed at 4. The row
            // gone names an absent signal, and otherModel belongs to Brake, a model the definition
            // lacks.
            var moved = new ModelSignalRowModel("Controller", "Engine", "Engine/Speed", 1, host);
            var gone = new ModelSignalRowModel("Controller", "Engine", "Engine/Gone", 2, host);
            var otherModel = new ModelSignalRowModel("Controller", "Brake", "Brake/Speed", 0, host);
            viewer.SetSignalsToView(new[] { moved, gone, otherModel });

            // Validation moves moved to index 4 with empty Details and marks the other two rows as
            // SignalNotFound.
            await viewer.ValidateSignalsInTableAsync();
            // A value set on a row that was not found is dropped, so it reads back as 0.
            gone.SignalValue = 9d;

            Assert.Equal((4, ""), (moved.SignalIndex, moved.Details));
            Assert.Equal(new[] { LocalizedStrings.ModelSignalRowModel_SignalNotFound, LocalizedStrings.ModelSignalRowModel_SignalNotFound }, new[] { gone.Details, otherModel.Details });
            Assert.Equal(0d, gone.SignalValue);
        }

        [Fact]
        public async Task SignalFilterIgnoresCaseAndStillHoldsForSignalsAddedLater()
        {
            var host = await StartEditorAsync(false);
            var viewer = new ModelSignalViewerViewModel(host, null);
            // Three rows with indices 0, 1 and 2 are built, and only the first two are shown
            // before the filter is set.
            var rows = new[] { "Engine/Speed", "Engine/Torque", "Engine/Speedometer" }.Select((path, i) => new ModelSignalRowModel("Controller", "Engine", path, i, host)).ToArray();
            viewer.SetSignalsToView(rows.Take(2).ToArray());

            viewer.FilterText = "SPEED";
            // SPEED matches Speed and Speedometer regardless of case. Speedometer arrives after
            // the filter was set and still counts, which gives 2 rows.
            viewer.SetSignalsToView(rows);

            Assert.Equal(2, viewer.ModelSignalTableViewModel.TotalRowCount);
            // gear matches none of the three rows, so HasSignals turns false; it therefore
            // reflects the filtered rows.
            viewer.FilterText = "gear";
            Assert.False(viewer.HasSignals);
        }

        // "Export Log" of the Channel Data Viewer makes a new logging specification document in the project, with its
        // envoy and model, that logs the viewer's channels.
        [Fact]
        public async Task ChannelDataViewerExportsItsChannelsAsANewLoggingSpecificationDocument()
        {
            var host = await StartEditorAsync(true);
            var documents = host.GetSharedExportedValue<IDocumentManager>();
            // The viewer is created after the connection, and its Channels are compared with the
            // exported configuration.
            var viewer = new ChannelDataViewerControlViewModel(host, null, null);

            viewer.ExportLogCommand.Execute(new CommandParameter());

            // SingleOrDefault returns null until the export has opened its document, and the
            // polling below relies on that.
            LoggingSpecificationDocument Exported() => documents.OpenDocuments.OfType<LoggingSpecificationDocument>().SingleOrDefault();
            // The export waits for the channels' values from the gateway; it ends with its transaction on the new document.
            Assert.True(await WaitAsync(() => Exported()?.LoggingSpecificationModel.TransactionManager.CanUndo == true));
            var document = Exported();
            // The new envoy sits among the project's source file envoys, refers to the document's
            // model, and its configuration lists the viewer's channels in the same order.
            Assert.Contains(document.Envoy, host.GetActiveProject().EnvoysInSourceFile);
            Assert.Same(document.Envoy.ReferenceDefinition, document.LoggingSpecificationModel);
            Assert.Equal(viewer.Channels.Select(c => c.ChannelPath), document.LoggingSpecificationModel.LoggingConfigurationModel.Channels.Select(c => c.ChannelPath));
        }

        // The tools talk to the gateway without waiting: poll until the condition holds (or 5 s pass).
        private static async Task<bool> WaitAsync(Func<bool> condition)
        {
            // Checks up to 100 times at 50 ms intervals. The return value comes from one more
            // check, so a late true still counts.
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            return condition();
        }

        /// Starts the editor on a new project with the system definition of SaveSystemDefinition, and when asked deploys it
        /// at localhost and connects.
        private async Task<ICompositionHost> StartEditorAsync(bool connect)
        {
            var sdf = SaveSystemDefinition();
            var host = await StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", sdf, "-gateway", "localhost");
            // Waits for the first load of the definition before any connection, so the tests start
            // from a loaded project.
            await host.GetSharedExportedValue<VeriStandHelper>().UpdatingSystemDefinitionTask;
            if (connect)
            {
                // Connects the workspace to the saved definition with default DeployOptions and
                // throws on an error before the editor's run-time services connect.
                new Factory().GetIWorkspace2("localhost").ConnectToSystem(sdf, new DeployOptions()).ThrowIfError();
                await host.ActiveRunTimeServiceProvider().ConnectAsync();
            }
            return host;
        }

        /// Saves a system definition whose target Controller has a user channel Speed and a model Engine with a parameter
        /// Gain = 2 and a signal Engine/Speed at index 4.
        private string SaveSystemDefinition()
        {
            var sdf = Path.Combine(_folder, "Engine.nivssdf");
            // The model file is written only so that its path exists when the model refers to it.
            var modelFile = Path.Combine(_folder, "Engine.so");
            File.WriteAllText(modelFile, "model");
            var definition = new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", sdf);
            var target = definition.Root.GetTargets().GetTargetList()[0];
            target.GetUserChannels().AddUserChannel(new SysDef.UserChannel("Speed", "", "rpm", 0d), out _);
            var model = new SysDef.Model("Engine", "", modelFile, 0, 1, SysDef.ModelCommandState.Running, true, true, true);
            target.GetSimulationModels().GetModels().AddModel(model, out _);
            // Gain is set to 2, which is the initial value that the model parameter test reads.
            model.ImportParameters(new[] { new SysDef.ModelParameter("Gain", "", 2d) });
            // The signal is made through the definition API, and its BaseNodeType is cast to
            // ChannelType because AddMultipleChannelType takes an array of those by ref.
            var signals = new[] { (ChannelType)new SysDef.ModelSignal("Speed", "", "rpm") { ModelPath = "Engine/Speed", Index = 4 }.BaseNodeType };
            ((SectionType)model.GetSectionWithAllSignals().BaseNodeType).AddMultipleChannelType(ref signals, DuplicateOp.NoSort);
            // The out value of the save is discarded, and the returned path is what the editor and
            // the gateway connect to.
            definition.SaveSystemDefinitionFile(out _);
            return sdf;
        }
    }
}
