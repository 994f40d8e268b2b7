using System.Collections.Generic;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Controls.ViewModels;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Viewmodel for Array Display.
    /// </summary>
    public class VeriStandArrayViewerViewModel : ChannelArrayViewerViewModel
    {
        /// <summary>
        /// Public constructor for <see cref="VeriStandArrayViewerViewModel"/>.
        /// </summary>
        /// <param name="model"></param>
        public VeriStandArrayViewerViewModel(ChannelArrayViewerModel model) : base(model)
        {
        }

        /// <summary>
        /// Overridden property to return ViewModel specific palette items.
        /// </summary>
        public override IEnumerable<IPaletteItemViewModel> ContextPaletteElements
        {
            get
            {
                // The context palette is built only from the Arrays category id, so the items this
                // control shows in its palette come from that category alone.
                return NationalInstruments.Design.ContextPaletteHelper.GetReplacementPaletteItemViewModelsByIds(new[]
                {
                    "NI.ConfigurationBasedSoftware.Core:PaletteCategory.Arrays"
                }, this);
            }
        }
    }
}
