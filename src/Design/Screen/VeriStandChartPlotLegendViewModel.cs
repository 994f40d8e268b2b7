/*
 * Legend view model for chart plots. On each binding to a view it clears the legend's change-plots
 * handler, and it adds a separator and the delete-plot command to the legend's context menu.
 */
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.Design.Screen;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.ViewModels;

namespace NationalInstruments.VeriStand.Design.Screen
{
    public class VeriStandChartPlotLegendViewModel : HmiGraphPlotLegendViewModel
    {
        public VeriStandChartPlotLegendViewModel(NationalInstruments.SourceModel.Element model)
            : base(model)
        {
        }

        /// <summary>
        /// Base handling runs first; the handler is then cleared only when a legend element exists,
        /// and this repeats on every rebinding.
        /// </summary>
        protected override void OnBoundViewChanged(Core.PlatformVisual oldView)
        {
            base.OnBoundViewChanged(oldView);
            if (PlotLegendElement == null) return;

            // Disable graph plot modifications for Data Plot.
            NationalInstruments.Controls.PlotLegendCommandHost.SetChangePlotsHandler(PlotLegendElement, null);
        }

        /// <summary>
        /// Adds a separator and the delete plot command to the context menu.
        /// </summary>
        protected override void OnCreateContextMenu(NationalInstruments.Core.CreateContextMenuRoutedEventArgs args)
        {
            // The base menu items are added first, so the separator and the delete entry come
            // after them.
            base.OnCreateContextMenu(args);
            args.Add(new NationalInstruments.Core.ShellCommandInstance(NationalInstruments.Core.CommandHelpers.SeparatorItem));
            args.Add(new NationalInstruments.Core.ShellCommandInstance(DeletePlotCommand));
        }
    }
}
