/*
 * Screen edit control that names the palette and registers the screen clipboard format. It adds a
 * "Select Channel In Tree" entry to context menus of channel controls. For horizontal chart axes
 * it adds an absolute-time check box and removes the date format command. Outside edit mode it
 * refuses the label and text-alignment commands, without asking the base class.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Shell;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.PanelCommon.Design;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.VeriStand.Design.Screen
{
    [TemplatePart(Name = "PART_editScreenSurfaceGrid", Type = typeof(PanelMarginGrid))]
    [TemplatePart(Name = "PART_designer", Type = typeof(DesignerEditControl))]
    [TemplatePart(Name = "PART_HostedEditorContainer", Type = typeof(System.Windows.Controls.Grid))]
    [Export(typeof(ScreenEditControl))]
    public class ScreenEditControl : BaseScreenEditControl
    {
        /// <summary>
        /// ScreenPaletteBaseName is a const, so its value is already fixed when this static field
        /// is initialized.
        /// </summary>
        public static readonly string ClipboardDataFormat = ClipboardFormatHelper.RegisterClipboardFormat(NationalInstruments.Core.DragDrop.NIDataFormatPrefix + ScreenPaletteBaseName, "Screen");
        public const string ScreenPaletteBaseName = "NewWidgets";
        public const string ScreenPaletteType = "NewWidgetsPaletteType";
        public new const string UniqueId = "NI.VeriStand.NewScreenControl";

        /// <summary>
        /// These command identifiers are refused by CanExecuteCommand whenever the host is not in
        /// edit mode.
        /// </summary>
        private readonly HashSet<string> _commandIdentifiersToDisableInOperateMode = new HashSet<string>()
        {
            LabelCommands.ShowLabelCommand.UniqueId,
            TextCommands.LeftTextAlignmentCommand.UniqueId,
            TextCommands.CenterTextAlignmentCommand.UniqueId,
            TextCommands.RightTextAlignmentCommand.UniqueId,
        };

        /// <summary>
        ///   Gets the base name of the screen palette file.
        /// </summary>
        protected override string PaletteBaseName
        {
            get { return ScreenPaletteBaseName; }
        }

        /// <summary>
        /// Adds both base and VeriStand related screen menu commands.
        /// </summary>
        protected override void AddScreenSurfaceMenuCommands(CreateContextMenuRoutedEventArgs args)
        {
            base.AddScreenSurfaceMenuCommands(args);

            var viewModel = args.ViewModelSource as ViewElementViewModel;
            // Also returns when ViewModelSource is not a ViewElementViewModel, because the `as`
            // cast gives null, and null never passes the `is` check.
            if (!(viewModel is IChannelControlViewModel))
            {
                return;
            }

            var selectChannel = new ShellCommandInstance(ChannelCommands.SelectChannelCommand)
            {
                LabelTitle = "Select Channel In Tree"
            };

            args.Add(selectChannel);
        }

        [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity", Justification = "Large legacy method")]
        public override void CreateCommandContentForElement(ICommandPresentationContext context)
        {
            // Chart axes
            if (context.Selection.GetSelectedModels<VeriStandChartAxisModel>()
                .Where(m => m.Orientation == NationalInstruments.Core.SMOrientation.Horizontal).Any())
            {
                using (context.AddConfigurationPaneContent())
                {
                    using (context.AddGroup(ConfigurationPaneCommands.ScaleGroupCommand))
                    {
                        context.Add(VeriStandChartCommands.UseAbsoluteTimeCommand, new CheckBoxFactory());

                        // Don't allow user to specify if the axis should show DateTime specific info
                        context.Remove(Hmi.Core.Commands.HmiAxisCommands.ShowDateFormatCommand);
                    }
                }
            }

            // The base content is added after the axis additions.
            base.CreateCommandContentForElement(context);
        }

        public override bool CanExecuteCommand(ICommandEx command, object sender, object commandParameter, DocumentEditSite editSite, ref bool handled)
        {
            // Outside edit mode, a listed command returns false without reaching the base class,
            // and `handled` is left unchanged.
            if (Host.GetSharedExportedValue<EditOperateHelper>().EditMode == false
                && _commandIdentifiersToDisableInOperateMode.Contains(command.UniqueId))
            {
                return false;
            }

            return base.CanExecuteCommand(command, sender, commandParameter, editSite, ref handled);
        }
    }
}
