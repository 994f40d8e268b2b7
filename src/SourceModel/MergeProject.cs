using NationalInstruments.Core;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.XMLReader.VeriStandSolutionFiles;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SystemStorage = NationalInstruments.VeriStand.SystemStorage;
using SystemDefinition = NationalInstruments.VeriStand.SystemDefinitionAPI.SystemDefinition;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Class used to merge one VeriStand project into another.
    /// </summary>
    public class MergeProjectVisitor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MergeProjectVisitor"/> class from the system definitions and the conflict mode to be used.
        /// </summary>
        /// <param name="baseSystemDefinition">System definition to be used as the base in the merge operation.</param>
        /// <param name="additionSystemDefinition">System definition to be used as the addition in the merge operation.</param>
        /// <param name="conflictMode">Merge conflict mode.</param>
        public MergeProjectVisitor(SystemDefinitionAPI.SystemDefinition baseSystemDefinition, SystemDefinitionAPI.SystemDefinition additionSystemDefinition, MergeProjectConflictMode conflictMode)
        {
            BaseSystemDefinition = baseSystemDefinition;
            AdditionSystemDefinition = additionSystemDefinition;
            ConflictMode = conflictMode;
        }

        /// <summary>
        /// Gets the System Definition referenced as the base in the merge operation.
        /// </summary>
        /// <value>
        /// The base system definition.
        /// </value>
        public SystemDefinition BaseSystemDefinition { get; private set; }
        /// <summary>
        /// Gets the System Definition referenced as the addition in the merge operation.
        /// </summary>
        /// <value>
        /// The addition system definition.
        /// </value>
        public SystemDefinition AdditionSystemDefinition { get; private set; }
        /// <summary>
        /// Gets the conflict mode used in the merge operation.
        /// </summary>
        /// <value>
        /// The conflict mode.
        /// </value>
        public MergeProjectConflictMode ConflictMode { get; private set; }
        /// <summary>
        /// Merges the two projects together into a single system definition.
        /// </summary>
        /// <returns>
        ///   <see cref="MergeProjectResult"/> instance containing information about the merged projects.
        /// </returns>
        public MergeProjectResult Merge()
        {
            // Always true in this method; problems reported by the add calls reach the caller only
            // as messages in the conflict list.
            var mergeSuccessful = true;

            // The base definition is changed in place and is the same object handed back in the
            // result; the addition is only read.
            VisitSystemDefinition(BaseSystemDefinition, AdditionSystemDefinition);

            // The conflict list is a field that is never cleared, so it also holds messages from
            // any earlier Merge call on this instance.
            return new MergeProjectResult(mergeSuccessful, _mergeConflicts, BaseSystemDefinition);
        }
        /// <summary>
        /// Visits the system definition.
        /// </summary>
        /// <param name="systemDefinition1">The system definition1.</param>
        /// <param name="systemDefinition2">The system definition2.</param>
        private void VisitSystemDefinition(SystemDefinitionAPI.SystemDefinition systemDefinition1, SystemDefinitionAPI.SystemDefinition systemDefinition2)
        {
            VisitRoot(systemDefinition1.Root, systemDefinition2.Root);
        }
        /// <summary>
        /// Visits the root.
        /// </summary>
        /// <param name="Root1">The root1.</param>
        /// <param name="Root2">The root2.</param>
        private void VisitRoot(Root Root1, Root Root2)
        {
            // Targets, scales and aliases are merged before the channel mappings, so the mappings
            // are added once the addition's targets, scales and aliases are in the base.
            VisitTargets(Root1.GetTargets(), Root2.GetTargets());
            VisitScales(Root1.GetScales(), Root2.GetScales());
            VisitAliases(Root1.GetAliases(), Root2.GetAliases());
            string[] systemAliases, userAliases;
            // Mappings are read from the addition and appended to the base as one batch; a failure
            // becomes a single conflict message.
            Root2.GetChannelMappings(out systemAliases, out userAliases);
            Error error;
            Root1.AddChannelMappings(systemAliases, userAliases, out error);
            HandleError(error);
        }
        /// <summary>
        /// Visits the targets.
        /// </summary>
        /// <param name="targets1">The targets1.</param>
        /// <param name="targets2">The targets2.</param>
        private void VisitTargets(SystemDefinitionAPI.Targets targets1, SystemDefinitionAPI.Targets targets2)
        {
            // Targets are matched by name. A missing one is created in the base, and an existing
            // one is kept and has the addition's children merged into it.
            foreach (SystemDefinitionAPI.Target target in targets2.GetTargetList())
            {

                // Declared inside the loop so each lambda captures its own variable. It stays null
                // when the child already exists, because the add delegate then never runs.
                Error error = null;
                var target1 = FindOrCreateChild<SystemDefinitionAPI.Target>(targets1, target, (child) => targets1.AddTarget(child, out error));
                HandleError(error);
                // Also runs for a target that was just created. Its children are then found by
                // name, so nothing is added twice.
                VisitTarget(target1, target);
            }
        }

        private void HandleError(Error error)
        {

            // Null, and an Error whose IsError is false, are both ignored; only the message text
            // of a real error is kept.
            if (error?.IsError == true)
            {
                _mergeConflicts.Add(error.Message);
            }
        }

        /// <summary>
        /// Visits the target.
        /// </summary>
        /// <param name="target1">The target1.</param>
        /// <param name="target2">The target2.</param>
        private void VisitTarget(SystemDefinitionAPI.Target target1, SystemDefinitionAPI.Target target2)
        {
            VisitHardware(target1.GetHardware(), target2.GetHardware());
            VisitAlarms(target1.GetAlarms(), target2.GetAlarms());
            VisitCalculatedChannels(target1.GetCalculatedChannels(), target2.GetCalculatedChannels());
            VisitCustomDevices(target1.GetCustomDevices(), target2.GetCustomDevices());
            VisitProcedures(target1.GetProcedures(), target2.GetProcedures());
            VisitSimulationModels(target1.GetSimulationModels(), target2.GetSimulationModels());
            VisitUserChannels(target1.GetUserChannels(), target2.GetUserChannels());
            VisitXNETDatabases(target1.GetXNETDatabases(), target2.GetXNETDatabases());
        }
        /// <summary>
        /// Visits the x net databases.
        /// </summary>
        /// <param name="xNETDatabases1">The x net databases1.</param>
        /// <param name="xNETDatabases2">The x net databases2.</param>
        private void VisitXNETDatabases(XNETDatabases xNETDatabases1, XNETDatabases xNETDatabases2)
        {
            // Leaf items are matched by name only. A database that already exists in the base is
            // kept as it is; nothing from the addition's copy is applied to it.
            foreach (Database database in xNETDatabases2.GetDatabaseList())
            {
                Error error = null;
                var database1 = FindOrCreateChild<SystemDefinitionAPI.Database>(xNETDatabases1, database, (child) => xNETDatabases1.AddDatabase(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the user channels.
        /// </summary>
        /// <param name="userChannels1">The user channels1.</param>
        /// <param name="userChannels2">The user channels2.</param>
        private void VisitUserChannels(UserChannels userChannels1, UserChannels userChannels2)
        {
            // Folders are merged before the loose channels at this level, and each folder is
            // walked recursively. Names are matched only among the children of the same parent.
            foreach (UserChannelsFolder userChannelsFolder in userChannels2.GetUserChannelFolderList())
            {
                Error error = null;
                var userCahnnelsFolder1 = FindOrCreateChild<SystemDefinitionAPI.UserChannelsFolder>(userChannels1, userChannelsFolder, (child) => userChannels1.AddUserChannelsFolder(child, out error));
                HandleError(error);
                VisitUserChannelFolder(userCahnnelsFolder1, userChannelsFolder);
            }

            foreach (UserChannel userChannel in userChannels2.GetUserChannelList())
            {
                Error error = null;
                var userCahnnel1 = FindOrCreateChild<SystemDefinitionAPI.UserChannel>(userChannels1, userChannel, (child) => userChannels1.AddUserChannel(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the user channel folder.
        /// </summary>
        /// <param name="userChannels1">The user channels1.</param>
        /// <param name="userChannels2">The user channels2.</param>
        private void VisitUserChannelFolder(UserChannelsFolder userChannels1, UserChannelsFolder userChannels2)
        {
            // Same folder-then-channel walk as the top level, one nesting level down; recursion
            // ends at folders with no subfolders.
            foreach (UserChannelsFolder userChannelsFolder in userChannels2.GetUserChannelFolderList())
            {
                Error error = null;
                var userCahnnelsFolder1 = FindOrCreateChild<SystemDefinitionAPI.UserChannelsFolder>(userChannels1, userChannelsFolder, (child) => userChannels1.AddUserChannelsFolder(child, out error));
                HandleError(error);
                VisitUserChannelFolder(userCahnnelsFolder1, userChannelsFolder);
            }

            foreach (UserChannel userChannel in userChannels2.GetUserChannelList())
            {
                Error error = null;
                var userCahnnel1 = FindOrCreateChild<SystemDefinitionAPI.UserChannel>(userChannels1, userChannel, (child) => userChannels1.AddUserChannel(child, out error));

                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the simulation models.
        /// </summary>
        /// <param name="simulationModels1">The simulation models1.</param>
        /// <param name="simulationModels2">The simulation models2.</param>
        private void VisitSimulationModels(SimulationModels simulationModels1, SimulationModels simulationModels2)
        {
            // The outer GetModels returns the models container, and the inner call on it lists the
            // individual models.
            var storageModels1 = simulationModels1.GetModels();
            var storageModels2 = simulationModels2.GetModels();
            foreach(var model in storageModels2.GetModels())
            {
                Error error = null;
                var storageModel = FindOrCreateChild<SystemDefinitionAPI.Model>(storageModels1, model, (child) => storageModels1.AddModel(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the procedures.
        /// </summary>
        /// <param name="procedures1">The procedures1.</param>
        /// <param name="procedures2">The procedures2.</param>
        private void VisitProcedures(Procedures procedures1, Procedures procedures2)
        {
            // Procedures already present by name in the base are left as they are.
            foreach(var procedure in procedures2.GetProceduresList())
            {
                Error error = null;

                var procedure1 = FindOrCreateChild<SystemDefinitionAPI.Procedure>(procedures1, procedure, (child) => procedures1.AddProcedure(child, out error));
                HandleError(error);
            }
        }

        /// <summary>
        /// Visits the alarms.
        /// </summary>
        /// <param name="alarms1">The alarms1.</param>
        /// <param name="alarms2">The alarms2.</param>
        private void VisitAlarms(Alarms alarms1, Alarms alarms2)
        {
            // Alarm folders recurse like user channel folders. Alarms with the same name in
            // different folders are separate, because lookup is per parent.
            foreach (AlarmFolder alarmFolder in alarms2.GetAlarmFolderList())
            {
                Error error = null;
                var alarmFolder1 = FindOrCreateChild<SystemDefinitionAPI.AlarmFolder>(alarms1, alarmFolder, (child) => alarms1.AddAlarmFolder(child, out error));
                HandleError(error);
                VisitAlarmFolder(alarmFolder1, alarmFolder);
            }

            foreach (Alarm alarm in alarms2.GetAlarmList())
            {
                Error error = null;
                var alarm1 = FindOrCreateChild<SystemDefinitionAPI.Alarm>(alarms1, alarm, (child) => alarms1.AddAlarm(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the alarm folder.
        /// </summary>
        /// <param name="alarms1">The alarms1.</param>
        /// <param name="alarms2">The alarms2.</param>
        private void VisitAlarmFolder(AlarmFolder alarms1, AlarmFolder alarms2)
        {
            foreach (AlarmFolder alarmFolder in alarms2.GetAlarmFolderList())
            {
                Error error = null;
                var alarmFolder1 = FindOrCreateChild<SystemDefinitionAPI.AlarmFolder>(alarms1, alarmFolder, (child) => alarms1.AddAlarmFolder(child, out error));
                HandleError(error);
                VisitAlarmFolder(alarmFolder1, alarmFolder);
            }

            foreach (Alarm alarm in alarms2.GetAlarmList())
            {
                Error error = null;
                var alarm1 = FindOrCreateChild<SystemDefinitionAPI.Alarm>(alarms1, alarm, (child) => alarms1.AddAlarm(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the custom devices.
        /// </summary>
        /// <param name="customDevices1">The custom devices1.</param>
        /// <param name="customDevices2">The custom devices2.</param>
        private void VisitCustomDevices(CustomDevices customDevices1, CustomDevices customDevices2)
        {
            // A custom device found by name in the base is not descended into, so its sections and
            // channels come only from the base.
            foreach (SystemDefinitionAPI.CustomDevice customDevice in customDevices2.GetCustomDeviceList())
            {
                Error error = null;

                var customDevice1 = FindOrCreateChild<SystemDefinitionAPI.CustomDevice>(customDevices1, customDevice, (child) => customDevices1.AddCustomDevice(child, out error));
                HandleError(error);

            }
        }
        /// <summary>
        /// Visits the calculated channels.
        /// </summary>
        /// <param name="calculatedChannels1">The calculated channels1.</param>
        /// <param name="calculatedChannels2">The calculated channels2.</param>
        private void VisitCalculatedChannels(CalculatedChannels calculatedChannels1, CalculatedChannels calculatedChannels2)
        {
            // Calculated channels are matched by name; an existing one keeps the base's
            // definition.
            foreach (SystemDefinitionAPI.CalculatedChannel calculatedChannel in calculatedChannels2.GetCalculatedChannelList())
            {
                Error error = null;

                var calculatedChannel1 = FindOrCreateChild<SystemDefinitionAPI.CalculatedChannel>(calculatedChannels1, calculatedChannel, (child) => calculatedChannels1.AddCalculatedChannel(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the hardware.
        /// </summary>
        /// <param name="hardware1">The hardware1.</param>
        /// <param name="hardware2">The hardware2.</param>
        private void VisitHardware(Hardware hardware1, Hardware hardware2)
        {
            // Chassis are merged and descended into before the SLSC section, which is walked
            // separately.
            foreach (Chassis chassis in hardware2.GetChassisList())
            {
                Error error = null;
                var chassis1 = FindOrCreateChild<SystemDefinitionAPI.Chassis>(hardware1, chassis, (child) => hardware1.AddChassis(child, out error));
                HandleError(error);

                VisitChassis(chassis1, chassis);
            }

            var slsc1 = hardware1.GetSLSC();
            var slsc2 = hardware2.GetSLSC();
            VisitSLSC(slsc1, slsc2);

        }
        /// <summary>
        /// Visits the SLSC.
        /// </summary>
        /// <param name="slsc1">The SLSC1.</param>
        /// <param name="slsc2">The SLSC2.</param>
        private void VisitSLSC(SLSC slsc1, SLSC slsc2)
        {

            foreach (SLSCChassis slscChassis in slsc2.GetSLSCChassisList())
            {
                Error error = null;
                var slscChassis1 = FindOrCreateChild<SystemDefinitionAPI.SLSCChassis>(slsc1, slscChassis, (child) => slsc1.AddSLSCChassis(child, out error));
                HandleError(error);
                VisitSLSCChassis(slscChassis1, slscChassis);
            }

        }
        /// <summary>
        /// Visits the SLSC chassis.
        /// </summary>
        /// <param name="chassis1">The chassis1.</param>
        /// <param name="chassis2">The chassis2.</param>
        private void VisitSLSCChassis(SLSCChassis chassis1, SLSCChassis chassis2)
        {

        }
        /// <summary>
        /// Visits the chassis.
        /// </summary>
        /// <param name="chassis1">The chassis1.</param>
        /// <param name="chassis2">The chassis2.</param>
        private void VisitChassis(Chassis chassis1, Chassis chassis2)
        {
            // Each hardware section of the matched base chassis is merged with the same section of
            // the addition's chassis, in this order.
            var DAQ1 = chassis1.GetDAQ();
            var DAQ2 = chassis2.GetDAQ();
            VisitDAQ(DAQ1, DAQ2);

            var FPGA1 = chassis1.GetFPGA();
            var FPGA2 = chassis2.GetFPGA();
            VisitFPGA(FPGA1, FPGA2);

            var timingAndSync1 = chassis1.GetTimingAndSync();
            var timingAndSync2 = chassis2.GetTimingAndSync();
            VisitTimingAndSync(timingAndSync1, timingAndSync2);

            var XNET1 = chassis1.GetXNET();
            var XNET2 = chassis2.GetXNET();
            VisitXNET(XNET1, XNET2);
        }
        /// <summary>
        /// Visits the DAQ.
        /// </summary>
        /// <param name="DAQ1">The DA q1.</param>
        /// <param name="DAQ2">The DA q2.</param>
        private void VisitDAQ(DAQ DAQ1, DAQ DAQ2)
        {
            // Devices are added before tasks.
            var daqDevices = DAQ2.GetDeviceList();

            foreach (SystemDefinitionAPI.DAQDevice daqDevice in daqDevices)
            {
                Error error = null;
                var DAQDevice = FindOrCreateChild<SystemDefinitionAPI.DAQDevice>(DAQ1, daqDevice, (child) => DAQ1.AddDevice(child, out error));
                HandleError(error);
            }

            var DAQTasks1 = DAQ1.GetTasks();
            var DAQTasks2 = DAQ2.GetTasks();
            VisitTasks(DAQTasks1, DAQTasks2);
        }
        /// <summary>
        /// Visits the tasks.
        /// </summary>
        /// <param name="daqTasks1">The DAQ tasks1.</param>
        /// <param name="daqTasks2">The DAQ tasks2.</param>
        private void VisitTasks(DAQTasks daqTasks1, DAQTasks daqTasks2)
        {
            // Tasks are matched by name inside the merged DAQ section only.
            foreach (SystemDefinitionAPI.DAQTask daqTask in daqTasks2.GetTaskList())
            {
                Error error = null;
                var daqTask1 = FindOrCreateChild<SystemDefinitionAPI.DAQTask>(daqTasks1, daqTask, (child) => daqTasks1.AddTask(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the timing and synchronization.
        /// </summary>
        /// <param name="timingAndSync1">The timing and sync1.</param>
        /// <param name="timingAndSync2">The timing and sync2.</param>
        private void VisitTimingAndSync(TimingAndSync timingAndSync1, TimingAndSync timingAndSync2)
        {
            foreach (SystemDefinitionAPI.TimingAndSyncDevice timingAndSyncDevice in timingAndSync2.GetTimingAndSyncDeviceList())
            {
                Error error = null;
                var timingAndSyncDevice1 = FindOrCreateChild<SystemDefinitionAPI.TimingAndSyncDevice>(timingAndSync1, timingAndSyncDevice, (child) => timingAndSync1.AddTimingAndSyncDevice(child, out error));
                HandleError(error);
            }

        }
        /// <summary>
        /// Visits the x net.
        /// </summary>
        /// <param name="XNET1">The x net1.</param>
        /// <param name="XNET2">The x net2.</param>
        private void VisitXNET(XNET XNET1, XNET XNET2)
        {
            // CAN, FlexRay and LIN ports are merged independently; each is matched by name within
            // its own protocol section.
            var can1 = XNET1.GetCAN();
            var can2 = XNET2.GetCAN();
            VisitCan(can1, can2);

            var flexRay1 = XNET1.GetFlexRay();
            var flexRay2 = XNET2.GetFlexRay();
            VisitFlexRay(flexRay1, flexRay2);

            var lin1 = XNET1.GetLIN();
            var lin2 = XNET2.GetLIN();
            VisitLin(lin1, lin2);
        }
        /// <summary>
        /// Visits the lin.
        /// </summary>
        /// <param name="lin1">The lin1.</param>
        /// <param name="lin2">The lin2.</param>
        private void VisitLin(LIN lin1, LIN lin2)
        {
            foreach (SystemDefinitionAPI.LINPort linPort in lin2.GetLINPortList())
            {
                Error error = null;
                var linPort1 = FindOrCreateChild<SystemDefinitionAPI.LINPort>(lin1, linPort, (child) => lin1.AddLINPort(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the flex ray.
        /// </summary>
        /// <param name="flexRay1">The flex ray1.</param>
        /// <param name="flexRay2">The flex ray2.</param>
        private void VisitFlexRay(FlexRay flexRay1, FlexRay flexRay2)
        {
            foreach (FlexRayPort flexRayPort in flexRay2.GetFlexRayPortList())
            {
                Error error = null;
                var flexRayPort1 = FindOrCreateChild<SystemDefinitionAPI.FlexRayPort>(flexRay1, flexRayPort, (child) => flexRay1.AddFlexRayPort(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the can.
        /// </summary>
        /// <param name="can1">The can1.</param>
        /// <param name="can2">The can2.</param>
        private void VisitCan(CAN can1, CAN can2)
        {
            foreach (SystemDefinitionAPI.CANPort canPort in can2.GetCANPortList())
            {
                Error error = null;
                var canPort1 = FindOrCreateChild<SystemDefinitionAPI.CANPort>(can1, canPort, (child) => can1.AddCANPort(child, out error));
                HandleError(error);
            }
        }
        /// <summary>
        /// Visits the FPGA.
        /// </summary>
        /// <param name="fpga1">The FPGA1.</param>
        /// <param name="fpga2">The FPGA2.</param>
        private void VisitFPGA(FPGA fpga1, FPGA fpga2)
        {
            // Only FPGA devices that have a config file path are merged; devices without one are
            // skipped entirely and never reported as a conflict.
            foreach (SystemDefinitionAPI.FPGADevice fpgaDevice in fpga2.GetFPGADeviceList())
            {
                // Needed because the add call below reads child.FPGAConfigFile.Path, which would
                // throw if the config file were null.
                if (!string.IsNullOrEmpty(fpgaDevice.FPGAConfigFile?.Path))
                {
                    Error error = null;
                    // The device is added from its config file path; the node created by
                    // FindOrCreateChild supplies only that path.
                    var fpgaDevice1 = FindOrCreateChild<SystemDefinitionAPI.FPGADevice>(fpga1, fpgaDevice, (child) => fpga1.AddFPGADevice(child.FPGAConfigFile.Path, out error));
                    HandleError(error);
                }
            }
        }

        /// <summary>
        /// Finds the or create child.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent1">The parent1.</param>
        /// <param name="child2">The child2.</param>
        /// <param name="addFunc">The add function.</param>
        /// <returns></returns>
        private T FindOrCreateChild<T>(BaseNode parent1, T child2, AddChild<T> addFunc) where T : BaseNode
        {
            // Returns the base child with the same name as child2, or a new node built from child2
            // after handing it to addFunc. The new node is returned even if addFunc reported an
            // error.
            BaseNode child1;
            T ret = default(T);
            // Lookup is by Name only. A same-named child of another node type is found too, and
            // the cast to T would then throw InvalidCastException.
            if (!parent1.FindFirstChildWithName(child2.Name, out child1, false))
            {
                // The new node is built from the DeepCopy of the addition child's storage node
                // rather than from child2 itself.
                ret = (T)SystemDefinitionAPI.Utilities.CreateBaseNodeFromSystemStorageNode(child2.BaseNodeType.DeepCopy());
                addFunc(ret);
            }
            else
            {
                ret = (T)child1;
            }
            return ret;
        }

        /// <summary>
        /// Visits the scales.
        /// </summary>
        /// <param name="scales1">The scales1.</param>
        /// <param name="scales2">The scales2.</param>
        private void VisitScales(Scales scales1, Scales scales2)
        {
            // Scale folders recurse before the scales at each level, the same pattern used for
            // aliases, alarms and user channels.
            foreach (ScaleFolder scaleFolder in scales2.GetScaleFolderList())
            {
                Error error = null;
                var sFolder = FindOrCreateChild<SystemDefinitionAPI.ScaleFolder>(scales1, scaleFolder, (child) => scales1.AddScaleFolder(child, out error));
                HandleError(error);
                VisitScaleFolder(sFolder, scaleFolder);
            }

            foreach (Scale scale in scales2.GetScaleList())
            {
                Error error = null;
                var scale1 = FindOrCreateChild<SystemDefinitionAPI.Scale>(scales1, scale, (child) => scales1.AddScale(child, out error));
                HandleError(error);
            }
        }

        /// <summary>
        /// Visits the scale folder.
        /// </summary>
        /// <param name="scales1">The scales1.</param>
        /// <param name="scales2">The scales2.</param>
        private void VisitScaleFolder(ScaleFolder scales1, ScaleFolder scales2)
        {
            foreach (ScaleFolder scaleFolder in scales2.GetScaleFolderList())
            {
                Error error = null;
                var sFolder = FindOrCreateChild<SystemDefinitionAPI.ScaleFolder>(scales1, scaleFolder, (child) => scales1.AddScaleFolder(child, out error));
                HandleError(error);
                VisitScaleFolder(sFolder, scaleFolder);
            }

            foreach (Scale scale in scales2.GetScaleList())
            {
                Error error = null;
                var scale1 = FindOrCreateChild<SystemDefinitionAPI.Scale>(scales1, scale, (child) => scales1.AddScale(child, out error));
                HandleError(error);
            }
        }

        /// <summary>
        /// Visits the aliases.
        /// </summary>
        /// <param name="aliases1">The aliases1.</param>
        /// <param name="aliases2">The aliases2.</param>
        private void VisitAliases(Aliases aliases1, Aliases aliases2)
        {
            // Aliases follow the folder-then-item walk. An alias already present by name keeps the
            // base's target.
            foreach (AliasFolder aliasFolder in aliases2.GetAliasFolderList())
            {
                Error error = null;
                var aFolder = FindOrCreateChild<SystemDefinitionAPI.AliasFolder>(aliases1, aliasFolder, (child) => aliases1.AddAliasFolder(child, out error));
                HandleError(error);
                VisitAliasFolder(aFolder, aliasFolder);
            }

            foreach (Alias alias in aliases2.GetAliasesList())
            {
                Error error = null;
                var alias1 = FindOrCreateChild<SystemDefinitionAPI.Alias>(aliases1, alias, (child) => aliases1.AddAlias(child, out error));
                HandleError(error);
            }
        }

        /// <summary>
        /// Visits the alias folder.
        /// </summary>
        /// <param name="aliases1">The aliases1.</param>
        /// <param name="aliases2">The aliases2.</param>
        private void VisitAliasFolder(AliasFolder aliases1, AliasFolder aliases2)
        {
            foreach (AliasFolder aliasFolder in aliases2.GetAliasFolderList())
            {
                Error error = null;
                var aFolder = FindOrCreateChild<SystemDefinitionAPI.AliasFolder>(aliases1, aliasFolder, (child) => aliases1.AddAliasFolder(child, out error));
                HandleError(error);
                VisitAliasFolder(aFolder, aliasFolder);
            }

            foreach (Alias alias in aliases2.GetAliasesList())
            {
                Error error = null;
                var alias1 = FindOrCreateChild<SystemDefinitionAPI.Alias>(aliases1, alias, (child) => aliases1.AddAlias(child, out error));
                HandleError(error);
            }
        }
        private delegate void AddChildBaseNode(BaseNode child);
        /// <summary>
        /// Lets FindOrCreateChild call each parent's own typed Add method; the lambdas pass the
        /// Error out through a captured local.
        /// </summary>
        private delegate void AddChild<T>(T child);
        private List<string> _mergeConflicts = new List<string>();
    }
}
