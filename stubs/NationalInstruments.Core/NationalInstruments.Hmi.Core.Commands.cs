// Stand-in for NI's HMI framework commands (namespace NationalInstruments.Hmi.Core.Commands):
// written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.DynamicProperties;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Hmi.Core.Commands
{
    /// <summary>A command that works on the selected view models.</summary>
    public partial interface ISelectionCommand : ICommandEx
    {
    }

    /// <summary>
    /// A command that shows and edits one property (a <see cref="PropertySymbol"/>) of the selected models:
    /// CanExecute puts the value of the first selected model into the command parameter, Execute writes the
    /// parameter's value to every selected model in one transaction.
    /// </summary>
    public partial class PropertySymbolCommand : ShellSelectionRelayCommand, ISelectionCommand
    {
        public PropertySymbolCommand(PropertySymbol propertySymbol, Func<Element, PropertySymbol, UIModelPropertySymbolDataModel> dataModelCreator)
            : this(propertySymbol, dataModelCreator, null)
        {
        }

        protected PropertySymbolCommand(PropertySymbol propertySymbol, Func<Element, PropertySymbol, UIModelPropertySymbolDataModel> dataModelCreator,
            ShellSelectionRelayCommand.CanExecuteHandler canExecute)
            : base(null, null)
        {
            PropertySymbol = propertySymbol;
            AdditionalCanExecute = canExecute;
        }

        public PropertySymbol PropertySymbol { get; }

        protected ShellSelectionRelayCommand.CanExecuteHandler AdditionalCanExecute { get; }

        public override bool CanExecute(ICommandParameter parameter)
        {
            var models = SelectedModels(parameter).ToList();
            if (parameter != null && models.Count > 0)
            {
                parameter.Parameter = models[0].ImmediateValueOrDefault<object>(PropertySymbol);
            }

            if (AdditionalCanExecute != null)
            {
                var site = parameter?.QueryService<DocumentEditSite>().FirstOrDefault();
                return AdditionalCanExecute(parameter, Selection(site), site?.Host, site);
            }

            return models.Count > 0;
        }

        public override void Execute(ICommandParameter parameter)
        {
            var models = SelectedModels(parameter).ToList();
            if (parameter == null || models.Count == 0)
            {
                return;
            }

            using (var transaction = models[0].TransactionManager?.BeginTransaction("Set " + PropertySymbol.Name, TransactionPurpose.User))
            {
                foreach (var model in models)
                {
                    model.SetOrReplaceImmediateValue(PropertySymbol, parameter.Parameter);
                }

                transaction?.Commit();
            }
        }

        private static IEnumerable<IViewModel> Selection(DocumentEditSite site) => site?.ActiveSelection?.ToList() ?? new List<IViewModel>();

        private static IEnumerable<VisualModel> SelectedModels(ICommandParameter parameter)
        {
            var site = parameter?.QueryService<DocumentEditSite>().FirstOrDefault();
            return Selection(site).Select(viewModel => viewModel.Model).OfType<VisualModel>();
        }
    }

    /// <summary>A <see cref="PropertySymbolCommand"/> whose availability is decided by a handler.</summary>
    public partial class DynamicCanExecutePropertySymbolCommand : PropertySymbolCommand
    {
        public DynamicCanExecutePropertySymbolCommand(PropertySymbol propertySymbol,
            Func<Element, PropertySymbol, UIModelPropertySymbolDataModel> dataModelCreator,
            ShellSelectionRelayCommand.CanExecuteHandler canExecute)
            : base(propertySymbol, dataModelCreator, canExecute)
        {
        }
    }

    /// <summary>Commands of the action button (run a file or program when pressed).</summary>
    public static partial class ActionCommands
    {
        /// <summary>Action run type: start an executable.</summary>
        public const int ExecutableRunType = 0;

        /// <summary>Action run type: run a batch file.</summary>
        public const int BatchFileRunType = 1;

        public static readonly ICommandEx ActionPathCommand = new ShellSelectionRelayCommand(null) { LabelTitle = "Action", UniqueId = "NI.ActionCommands:ActionPathCommand" };

        public static readonly ICommandEx ArgumentsCommand = new ShellSelectionRelayCommand(null) { LabelTitle = "Arguments", UniqueId = "NI.ActionCommands:ArgumentsCommand" };

        public static readonly ICommandEx DescriptionCommand = new ShellSelectionRelayCommand(null) { LabelTitle = "Description", UniqueId = "NI.ActionCommands:DescriptionCommand" };

        public static readonly ICommandEx SetActionTypeCommand = new ShellSelectionRelayCommand(null) { LabelTitle = "Action Type", UniqueId = "NI.ActionCommands:SetActionTypeCommand" };

        public static readonly ICommandEx SetActionTypeExeCommand = new ShellSelectionRelayCommand((parameter, selection, host, site) => SetRunType(selection, ExecutableRunType), CanSetActionType)
        {
            LabelTitle = "Executable",
            UniqueId = "NI.ActionCommands:SetActionTypeExeCommand"
        };

        public static readonly ICommandEx SetActionTypeBatCommand = new ShellSelectionRelayCommand((parameter, selection, host, site) => SetRunType(selection, BatchFileRunType), CanSetActionType)
        {
            LabelTitle = "Batch File",
            UniqueId = "NI.ActionCommands:SetActionTypeBatCommand"
        };

        /// <summary>Sets the action run type of the selected action controls to the command's parameter (an int).</summary>
        public static void SetActionType(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            if (parameter?.Parameter is int runType)
            {
                SetRunType(selection, runType);
            }
        }

        private static void SetRunType(IEnumerable<IViewModel> selection, int runType)
        {
            var models = selection?.Select(viewModel => viewModel.Model).OfType<Controls.IActionControlModel>().ToList() ?? new List<Controls.IActionControlModel>();
            var transactionManager = models.OfType<Element>().FirstOrDefault()?.TransactionManager;
            using (var transaction = transactionManager?.BeginTransaction("Set action type", TransactionPurpose.User))
            {
                foreach (var model in models)
                {
                    model.ActionRunType = runType;
                }

                transaction?.Commit();
            }
        }

        public static bool CanSetActionType(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
            => selection != null && selection.Any(viewModel => viewModel.Model is Controls.IActionControlModel);
    }

    /// <summary>Commands of graph and chart axes.</summary>
    public static partial class HmiAxisCommands
    {
        public static readonly ICommandEx ShowDateFormatCommand = new ShellSelectionRelayCommand(null)
        {
            LabelTitle = "Show Date",
            UniqueId = "NI.HmiAxisCommands:ShowDateFormatCommand",
            UIType = "checkBox"
        };
    }

    /// <summary>Commands of graphs and charts.</summary>
    public static partial class HmiGraphCommands
    {
        public static readonly ICommandEx DataHistoryGroupCommand = new ShellSelectionRelayCommand(null)
        {
            LabelTitle = "Data History",
            UniqueId = "NI.HmiGraphCommands:DataHistoryGroupCommand"
        };
    }
}
