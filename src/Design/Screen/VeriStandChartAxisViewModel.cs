/*
 * Picks which chart-axis context menu commands to hide. The scale legend visibility and add-X-axis
 * commands are hidden on every axis. Horizontal axes also hide both autoscale commands.
 */
using System.Collections.Generic;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Screen;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// View model for VeriStand chart axis controls.
    /// </summary>
    public class VeriStandChartAxisViewModel : HmiChartAxisViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandChartAxisViewModel"/> class.
        /// </summary>
        /// <param name="model">The model.</param>
        public VeriStandChartAxisViewModel(VeriStandChartAxisModel model)
            : base(model)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<string> FilterContextMenuCommands()
        {
            var commandsToFilter = new List<string>
                {
                    GraphContextMenuManager.ScaleLegendVisibilityCommandId,
                    ScaleLegendCommandHost.ScaleLegendAddXAxisCommandId
                };
            // Only horizontal axes drop the autoscale entries, so a vertical axis keeps auto
            // scaling in its menu.
            if (AxisModel.Orientation == SMOrientation.Horizontal)
            {
                commandsToFilter.Add(ScaleLegendCommandHost.AutoScaleAxisCommandId);
                commandsToFilter.Add(ScaleLegendCommandHost.DoAutoScaleCommandId);
            }

            // The list holds two ids for a vertical axis and four for a horizontal one.
            return commandsToFilter;
        }
    }
}
