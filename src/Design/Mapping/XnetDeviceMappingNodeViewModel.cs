/*
 * Gives an XNET device node in a mapping diagram a context-menu command that opens the node's
 * linked database through VeriStandInterop.LaunchSystemExplorerAsync. The command is built once in
 * the static constructor and added to each node's context menu with that node as its parameter.
 * Its can-execute and execute handlers both read the node from the parameter and require a linked
 * database. Execution then starts an asynchronous launch using the node's system definition envoy
 * and the database's node path.
 */
using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// Defines the behavior of a xnet device node in a mapping diagram.
    /// </summary>
    internal class XnetDeviceMappingNodeViewModel : MappingDiagramNodeViewModel
    {
        public static readonly ICommandEx LocateDatabaseCommand;

        static XnetDeviceMappingNodeViewModel()
        {
            // Multiple selection is blocked, so the command acts on one node at a time.
            LocateDatabaseCommand = new ShellSelectionRelayCommand(ExecuteLocateDatabase, CanLocateDatabase)
            {
                UniqueId = "NI.XnetDevieMappingNodeViewModel:LocateDatabase",
                LabelTitle = LocalizedStrings.MappingDiagram_LocateDatabase,
                MultipleSelectionBehavior = MultipleSelectionSupport.Block,
            };
        }

        public XnetDeviceMappingNodeViewModel(XNETDeviceMappingNode node) : base(node)
        {
        }

        protected override void OnCreateContextMenu(CreateContextMenuRoutedEventArgs args)
        {
            base.OnCreateContextMenu(args);
            // The node itself becomes the command parameter, which is where both static handlers
            // read it from.
            args.Add(LocateDatabaseCommand.SetParameter(Model).SetWeight(0.81));
        }

        private static void ExecuteLocateDatabase(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            XNETDeviceMappingNode node = parameter.Parameter as XNETDeviceMappingNode;
            Database database = node?.LinkedDatabase;
            // A parameter that is not an XNETDeviceMappingNode, or a node with no linked database,
            // makes the command do nothing, matching the check in CanLocateDatabase.
            if (database == null)
            {
                return;
            }
            Envoy systemDefinitionEnvoy = node.GetSystemDefinitionEnvoy();
            // The launch is not awaited, so this handler returns before it finishes.
            VeriStandInterop.LaunchSystemExplorerAsync(site, systemDefinitionEnvoy, database.NodePath).IgnoreAwait("ExecuteLocateDatabase");
        }

        private static bool CanLocateDatabase(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            XNETDeviceMappingNode node = parameter.Parameter as XNETDeviceMappingNode;
            // Enabled only when the parameter is an XNETDeviceMappingNode with a linked database;
            // the null-conditional turns a wrong or missing parameter into false.
            return node?.LinkedDatabase != null;
        }
    }
}
