/*
 * Builds models, services and converters through composition hosts, pushes each through a save and
 * reload, a file round trip or a service call, and asserts what comes back. Most tests compose a
 * fresh host from the default component paths through NewHost and dispose it at the end, so no
 * composition state is shared between them. Files are written under the temporary folder that the
 * base class supplies as _folder. One asynchronous test starts the full editor host with a project
 * and a saved system definition. It then asks the editor for the view model provider of the
 * logging specification control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Hmi.Core.SystemReflection;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.ClientAPI.Logging;
using NationalInstruments.VeriStand.ScriptingAPI;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.Design.LoggingSpecification;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.LoggingSpecification;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.Tools;
using Xunit;
using SysDef = NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Tests
{
    /// <summary>
    /// Models, services and converters of the plug-in's jobs whose run-time path needs no WPF.
    /// </summary>
    public sealed class ModelsTests : TempFolderTests
    {
        /// <summary>
        /// Every call composes a new host from the default component paths, and the callers dispose
        /// it with using var.
        /// </summary>
        private static CompositionHost NewHost() => CompositionHost.InitializeNew(VeriStandStartupInfo.DefaultComponentPaths);

        [Fact]
        public void LoggingEnumConvertersExportedToTheHostReadAndWriteEveryValue()
        {
            using var host = NewHost();
            // Only exports whose ConvertedType metadata lies in a namespace containing "Logging"
            // are kept, plus the VariableMappingType converter. ToDictionary throws if two exports
            // name the same type, so a duplicate converter fails the test here.
            var converters = host.NotPreferredGetCompositionContainer().GetExports<TypeConverter, IDictionary<string, object>>()
                .Where(e => ((Type)e.Metadata["ConvertedType"]).Namespace.Contains("Logging") || (Type)e.Metadata["ConvertedType"] == typeof(VariableMappingType))
                .ToDictionary(e => (Type)e.Metadata["ConvertedType"], e => e.Value);

            // The count pins the set of matching converters, so adding or removing a logging enum
            // converter changes this number.
            Assert.Equal(10, converters.Count);
            foreach (var pair in converters)
            {
                foreach (var value in Enum.GetValues(pair.Key))
                {
                    // Every enum value must survive text and back unchanged, so the names a
                    // converter writes must be the names it parses.
                    var text = pair.Value.ConvertToInvariantString(value);
                    Assert.Equal(value, pair.Value.ConvertFromInvariantString(text));
                }
                // An unknown name must raise FormatException rather than fall back to some default
                // value.
                Assert.Throws<FormatException>(() => pair.Value.ConvertFromInvariantString("NoSuchValue"));
            }
        }

        [Fact]
        public void LoggingSpecificationReopensWithItsConfiguration()
        {
            using var host = NewHost();
            var file = SourceFile.CreateScratchSourceFile(host);
            var spec = LoggingSpecificationModel.Create(new ElementCreateInfo(host));
            file.AddDefinition(spec);
            var config = spec.LoggingConfigurationModel;
            config.LogFileType = LoggingConfigurationFileType.CSV;
            config.StartTriggerType = LoggingStartTriggerType.StartOnCondition;
            config.StartTriggerFormula = "A > 1";
            config.FileConflictOperation = FileConflictOperation.AppendToExisting;
            config.CustomRate = 125.5;
            config.SegmentFileSize = 42;

            // The specification is saved to a stream and loaded with the same host, and the
            // reloaded definition is found by its type.
            var reopened = SourceFile.Load(file.SaveToStream(), host).Definitions.OfType<LoggingSpecificationModel>().Single().LoggingConfigurationModel;

            Assert.Equal(LoggingConfigurationFileType.CSV, reopened.LogFileType);
            Assert.Equal(LoggingStartTriggerType.StartOnCondition, reopened.StartTriggerType);
            Assert.Equal("A > 1", reopened.StartTriggerFormula);
            Assert.Equal(FileConflictOperation.AppendToExisting, reopened.FileConflictOperation);
            Assert.Equal(125.5, reopened.CustomRate);
            // SegmentFileSize comes back as an unsigned long, so the expected value is written as
            // 42UL. An int 42 would not compare equal.
            Assert.Equal(42UL, reopened.SegmentFileSize);
        }

        // A new logging specification opened in the editor gets its view model from the plug-in's provider, and the
        // first start trigger mapping added through it (as the trigger dialog does) joins the configuration.
        [Fact]
        public async Task LoggingSpecificationViewModelIsBuiltAndTakesTheFirstTriggerMapping()
        {
            var sdf = Path.Combine(_folder, "Engine.nivssdf");
            // The system definition file is saved first, so that the editor can open it when it is
            // passed with -sysDef.
            new SysDef.SystemDefinition("Engine", "", "", "", "Controller", "Windows", sdf).SaveSystemDefinitionFile(out _);
            var host = await Editor.StartAsync("-nivsprj", Path.Combine(_folder, "P", "P.nivsprj"), "-sysDef", sdf);
            var document = await host.GetSharedExportedValue<IDocumentManager>().CreateNewDocumentAsync<LoggingSpecificationDocument>(LoggingSpecificationModel.BindingKeyword, null, null);
            var config = document.LoggingSpecificationModel.LoggingConfigurationModel;

            // The designer of the editor asks the providers exported for its edit control (the designer itself needs WPF).
            var provider = host.NotPreferredGetCompositionContainer().GetExports<ViewModelProvider, IProvideViewModelsMetadata>()
                .Single(e => e.Metadata.EditControlType == typeof(NewLoggingSpecificationControl)).Value;
            // The provider is picked by the edit control type in its metadata, and the view model
            // it builds for the configuration must be a LoggingConfigurationViewModel.
            var viewModel = Assert.IsType<LoggingConfigurationViewModel>(provider.CreateViewModel(config));
            viewModel.AddStartTriggerMappings(new Collection<VariableMappingModel> { new VariableMappingModel("Speed", "Targets/Controller/User Channels/Speed") });

            // The single mapping must land in the configuration's TriggerMappings with the
            // StartTriggerMapping type.
            var mapping = Assert.Single(config.TriggerMappings);
            Assert.Equal(("Speed", VariableMappingType.StartTriggerMapping), (mapping.VariableName, mapping.MappingType));
            // Assert.Same shows that the view model exposes the configuration's own mapping
            // instance, not a copy of it.
            Assert.Same(mapping, Assert.Single(viewModel.StartTriggerMappings));
        }

        [Fact]
        public void AliasesExportedAndImportedStillResolveBothWays()
        {
            var path = Path.Combine(_folder, "a.txt");
            var source = new SystemDefinition("S", "", "", "2020.0.0", "Controller", "Linux_x64", Path.Combine(_folder, "s.nivssdf"));
            var target = source.Root.GetTargets().GetTargetList()[0];
            target.GetUserChannels().AddUserChannel(new UserChannel("Speed", "", "rpm", 0), out _);
            var channel = target.GetUserChannels().GetUserChannelList().Single();
            source.Root.GetAliases().AddAlias(new Alias("Fast", "", channel.NodePath), out _);
            // Every alias of the source definition is written to the file; the true argument is
            // passed as the code shows.
            source.ExportAliasesToFile(path, source.Root.GetAliases().GetAliasesList(true));

            var copy = new SystemDefinition("S", "", "", "2020.0.0", "Controller", "Linux_x64", Path.Combine(_folder, "c.nivssdf"));
            // The copy holds a channel at the same node path, Controller then User Channels then
            // Speed. That lets the imported alias point at a channel that exists, and lets the
            // test compare against the source channel's path.
            copy.Root.GetTargets().GetTargetList()[0].GetUserChannels().AddUserChannel(new UserChannel("Speed", "", "rpm", 0), out _);
            copy.Root.GetAliases().ImportAliasesFromFile(path, null);
            // AliasCollection wraps the imported aliases and answers look-ups in both directions.
            var aliases = new AliasCollection(copy.Root.GetAliases());

            var alias = Assert.Single(aliases);
            // The alias path leads to its channel, the channel path leads back to the alias, and a
            // path with no alias link gives false.
            Assert.True(aliases.TryGetAssociatedNodePaths(alias.NodePath, out var linked));
            Assert.Equal(new[] { channel.NodePath }, linked);
            Assert.True(aliases.TryGetAssociatedNodePaths(channel.NodePath, out var aliasPaths));
            Assert.Equal(new[] { alias.NodePath }, aliasPaths);
            Assert.False(aliases.TryGetAssociatedNodePaths("Targets/Other", out _));
        }

        [Fact]
        public void ModelParameterGroupsUnderItsModelOrTheGlobalParameters()
        {
            using var host = NewHost();
            var inModel = new ModelParameterModel("Engine/Gain", "Controller", "Targets/Controller/Simulation Models/Models/Engine/Parameters/Gain", TagFactory.CreateTag(2.0), host);
            var global = new ModelParameterModel("Gain", "Controller", "Targets/Controller/Simulation Models/Parameters/Gain", TagFactory.CreateTag(2.0), host);

            // A parameter under Simulation Models/Models/Engine is grouped as target/model, here
            // Controller/Engine. Both the column value and the ModelName property are checked.
            Assert.Equal("Controller/Engine", inModel.GetValue(ModelParameterModel.ModelNameColumn));
            // A parameter directly under Simulation Models/Parameters is grouped under the
            // target's GLOBAL PARAMETERS.
            Assert.Equal("Controller/GLOBAL PARAMETERS", global.ModelName);
        }

        [Fact]
        public void MultipleUserChannelsTakeTheNextFreeIndexes()
        {
            using var host = NewHost();
            var definition = new SystemDefinition("S", "", "", "2020.0.0", "Controller", "Linux_x64", Path.Combine(_folder, "s.nivssdf"));
            var parent = definition.Root.GetTargets().GetTargetList()[0].GetUserChannels();
            // Index 2 is already taken. Three channels starting at index 1 therefore come out as
            // 1, 3 and 4, skipping the used name.
            parent.AddUserChannel(new UserChannel("User Channel 2", "", "", 0), out _);
            var creator = new MultipleUserChannelsPaletteViewModel(parent, host)
            {
                ConfiguredNumberOfChannels = 3, ConfiguredStartingIndex = 1, ConfiguredUnits = "V", ConfiguredInitialValue = 1.5,
            };

            creator.ApplyConfiguration(SourceFile.CreateScratchSourceFile(host));

            var channels = parent.GetUserChannelList();
            Assert.Equal(new[] { "User Channel 1", "User Channel 2", "User Channel 3", "User Channel 4" }, channels.Select(c => c.Name).OrderBy(n => n));
            // Only the new channels take the configured units and initial value; the channel that
            // was already there is left out of the check.
            Assert.All(channels.Where(c => c.Name != "User Channel 2"), c => Assert.Equal(("V", 1.5), (c.Units, c.InitialValue)));
        }

        [Fact]
        public void ParameterFileReadsScalarsAndVectorsAndSkipsBadLines()
        {
            var path = Path.Combine(_folder, "p.txt");
            // The lines are a scalar, a vector using both ';' and ',' separators, a line with no
            // tab, a value that is not a number and an empty name. Only the first two are expected
            // back.
            File.WriteAllLines(path, new[] { "{Engine/Gain}\t2.5", "{Engine/Table}\t1;2,3", "no separator", "{Bad}\tabc", "\t4" });

            // The dialog is a WPF window, which this project does not reference: its reader is called by name.
            var arguments = new object[] { path, null, null };
            typeof(ModelParameterModel).Assembly.GetType("NationalInstruments.VeriStand.Shell.ConfigureParameterImportDialog")
                .GetMethod("ReadParameterFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
            // The method's out parameters come back through the arguments array, so slots 1 and 2
            // hold the names and values after Invoke.
            var (names, values) = ((string[])arguments[1], (DataArray[])arguments[2]);

            Assert.Equal(new[] { "Engine/Gain", "Engine/Table" }, names);
            // A scalar is compared as a one-element array of doubles.
            Assert.Equal(new[] { 2.5 }, values[0].Value);
            Assert.True(values[1].IsVector());
            // "1;2,3" reads as three values, so both ';' and ',' split vector elements.
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, values[1].Value);
        }

        [Fact]
        public void SystemReflectorOfTheHostFindsNothingWithoutASystemDefinition()
        {
            using var host = NewHost();
            var reflector = host.ActiveSystemReflector();

            // With no system definition loaded, each look-up gives its empty answer: false, an
            // empty string, null or NITypes.Unknown.
            Assert.IsType<SystemDefinitionReflector>(reflector);
            Assert.False(reflector.NodeExists("Targets/Controller"));
            Assert.False(reflector.IsWritable("Targets/Controller"));
            Assert.Equal(string.Empty, reflector.GetUnits("Targets/Controller"));
            Assert.Null(reflector.GetNodeEnumValues("Targets/Controller"));
            Assert.Equal(NITypes.Unknown, reflector.GetDataType("Targets/Controller"));
        }

        [Fact]
        public void ActionButtonReopensWithItsTargetAndSequenceParameters()
        {
            using var host = NewHost();
            var button = VeriStandActionBooleanButtonModel.CreateVeriStandActionBooleanButtonModel(new ElementCreateInfo(host));
            button.Target = "Rig";
            var parameter = SequenceParameterModel.Create(new ElementCreateInfo(host));
            parameter.ParameterName = "Gain";
            // Only a constant value is set on this parameter. After reopening, its mode reads as
            // Constant and its type as Double.
            parameter.ConstantValue = 2.5;
            var channel = SequenceParameterModel.Create(new ElementCreateInfo(host));
            channel.ParameterName = "Speed";
            channel.ParameterMode = SequenceParameterMode.Channel;
            channel.ChannelValue = "Targets/Controller/User Channels/Speed";
            channel.ParameterType = NITypes.Int32.MakeArray(1);
            button.ComponentsAddRange(new UIModel[] { parameter, channel });

            // The button is serialized and parsed back with the host. The checks below rely on the
            // component order surviving this round trip.
            var reopened = (VeriStandActionBooleanButtonModel)ElementSerializer.Parse(ElementSerializer.Generate(button), host);

            Assert.Equal("Rig", reopened.Target);
            var parameters = reopened.Components.OfType<SequenceParameterModel>().ToList();
            Assert.Equal(new[] { "Gain", "Speed" }, parameters.Select(p => p.ParameterName));
            Assert.Equal((SequenceParameterMode.Constant, (object)2.5), (parameters[0].ParameterMode, parameters[0].ConstantValue));
            Assert.Equal((SequenceParameterMode.Channel, "Targets/Controller/User Channels/Speed"), (parameters[1].ParameterMode, parameters[1].ChannelValue));
            Assert.Equal((NITypes.Double, NITypes.Int32.MakeArray(1)), (parameters[0].ParameterType, parameters[1].ParameterType));
        }

        [Fact]
        public void ChannelDataViewerSettingsReopenWithTheLastChannelsAndFilter()
        {
            using var host = NewHost();
            var settings = new ChannelDataViewerSettingsManager();
            settings.SetChannels(new[] { new ChannelUserSetting { ChannelPath = "Targets/Controller/User Channels/Old" } });
            // The second SetChannels call replaces the first list, so the "Old" channel must be
            // absent after reopening.
            settings.SetChannels(new[] { "Speed", "Torque" }.Select(n => new ChannelUserSetting { ChannelPath = "Targets/Controller/User Channels/" + n }).ToArray());
            settings.SetFilter(new SerializableChannelFilterType { ChannelFilterType = ChannelFilterType.Parameters });

            var reopened = (ChannelDataViewerSettingsManager)ElementSerializer.Parse(ElementSerializer.Generate(settings), host);

            Assert.Equal(new[] { "Targets/Controller/User Channels/Speed", "Targets/Controller/User Channels/Torque" }, reopened.Channels.Select(c => c.ChannelPath));
            // The filter is stored as a collection, and a single entry must come back.
            Assert.Equal(ChannelFilterType.Parameters, Assert.Single(reopened.FilterType).ChannelFilterType);
        }

        [Fact]
        public void AlarmRowFollowsTheGatewayFlagsAndEnableRules()
        {
            using var host = NewHost();
            var alarm = new AlarmModel(host, "Controller", "High", "Alarms/High", 1, "Targets/Controller/User Channels/Speed", 0, "", true, 10, "", true, 0, AlarmMode.Normal, "", AlarmState.Normal);
            var info = new AlarmInfo("High", "Alarms/High")
            {
                WatchChannel = "Targets/Controller/User Channels/Speed", HighLimit = 20, State = AlarmState.Active, PriorityNumber = 3,
                SetFlag = new AlarmFlagData(true, 100), ClearedFlag = new AlarmFlagData(true, 200), AcknowledgeFlag = new AlarmFlagData(false, 0),
            };

            // The event has the set and cleared flags raised and acknowledge not raised. The row
            // turns Unacknowledged and copies limit, state and priority from the event; it records
            // a cleared time but no acknowledged time.
            alarm.OnAlarmChange(null, new AlarmChangeEventArgs("Controller", info, AlarmFlag.Cleared));
            Assert.Equal((LiveAlarmStatus.Unacknowledged, 20.0, AlarmState.Active, 3u), (alarm.LiveAlarmStatus, alarm.HighLimit, alarm.AlarmState, alarm.Priority));
            Assert.NotNull(alarm.ClearedTime);
            Assert.Null(alarm.AcknowledgedTime);

            info.AcknowledgeFlag = new AlarmFlagData(true, 300);
            // Once the event carries a raised acknowledge flag, the row turns Acknowledged and
            // records the time.
            alarm.OnAlarmChange(null, new AlarmChangeEventArgs("Controller", info, AlarmFlag.Acknowledged));
            Assert.Equal(LiveAlarmStatus.Acknowledged, alarm.LiveAlarmStatus);
            Assert.NotNull(alarm.AcknowledgedTime);

            // Disabling while the alarm is Active leaves the state Active.
            alarm.SetEnabledState(false);
            Assert.Equal(AlarmState.Active, alarm.AlarmState);
            info.State = AlarmState.Normal;
            alarm.OnAlarmChange(null, new AlarmChangeEventArgs("Controller", info, AlarmFlag.Reset));
            // After a Reset event brings the state back to Normal, the same disable call does take
            // effect and the state becomes Disabled. Re-enabling then restores Normal, so the
            // order of these calls matters.
            alarm.SetEnabledState(false);
            Assert.Equal(AlarmState.Disabled, alarm.AlarmState);
            alarm.SetEnabledState(true);
            Assert.Equal(AlarmState.Normal, alarm.AlarmState);

            // A limit that turns from a channel to a constant takes the constant it is sent.
            info.HighLimitIsConstant = true;
            info.HighLimit = 30;
            // This alarm is built with a limit channel path, so its high limit starts out bound to
            // a channel.
            var fromChannel = new AlarmModel(host, "Controller", "High", "Alarms/High", 1, "Targets/Controller/User Channels/Speed", 0, "", true, 10, "Targets/Controller/User Channels/Limit", false, 0, AlarmMode.Normal, "", AlarmState.Normal);
            // A ConfigUpdate event marking the limit constant at 30 is held in the pending
            // properties checked below.
            fromChannel.OnAlarmChange(null, new AlarmChangeEventArgs("Controller", info, AlarmFlag.ConfigUpdate));
            Assert.Equal((true, 30.0), (fromChannel.PendingHighLimitIsConstant, fromChannel.PendingHighLimit));
        }
    }
}
