using System.ComponentModel.Composition;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Restricted;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.Shell;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Class to determine which view type is appropriate for a given pairing of model and view model
    /// </summary>
    [PartMetadataRootContainer("")]
    [ExportProvideViewModelsAttribute(typeof(ScreenEditControl))]
    public class ScreenSurfaceViewModelProvider : BaseViewModelProvider
    {
        /// <summary>
        /// Method to determine whether or not to add tool tips to visual model elements
        /// </summary>
        /// <param name="model"> the model to add tool tips to </param>
        /// <param name="viewModel"> the view model to add tool tips to </param>
        public override void OnAnyViewModelCreated(Element model, IElementViewModel viewModel)
        {
            base.OnAnyViewModelCreated(model, viewModel);
            if (Restricted.FeatureToggles.VeriStandFeatureToggles.IsShowChannelPathToolTipsOnScreensEnabled)
            {
                IChannelBoundModel channelBoundModel = ChannelUtilities.GetChannelBoundModel(model);
                SourceModel.Screen.IAlarmControlModel alarmModel = model as SourceModel.Screen.IAlarmControlModel;
                if (channelBoundModel != null || alarmModel != null)
                {
                    viewModel.AttachService(new NationalInstruments.VeriStand.Design.Screen.ChannelToolTipProvider(model, viewModel));
                }
            }
        }
        
        /// <summary>
        /// Method that actually associates every model with the appropriate view type (Control|ViewModel Pairings)
        /// </summary>
        protected override void AddSupportedModels()
        {
            base.AddSupportedModels();

            //all of our own models
            AddSupportedModel<AlarmBooleanLedModel>((e) => new AlarmLedViewModel(e));
            AddSupportedModel<ChannelRingSelectorModel>((e) => new VeriStandChannelRingSelectorViewModel(e));
            AddSupportedModel<SequenceControlModel>((e) => new SequenceControlViewModel(e));
            AddSupportedModel<SequenceParameterModel>((e) => new SequenceParameterViewModel(e));
            AddSupportedModel<VeriStandActionBooleanButtonModel>((e) => new VeriStandActionBooleanButtonViewModel(e));
            AddSupportedModel<HmiGraphPlotLegendModel>((e) => new VeriStandChartPlotLegendViewModel(e));
            AddSupportedModel<VeriStandChartModel>((e) => new VeriStandChartViewModel(e));
            AddSupportedModel<VeriStandChartPlotModel>((e) => new VeriStandChartPlotViewModel(e));
            AddSupportedModel<VeriStandChartAxisModel>((e) => new VeriStandChartAxisViewModel(e));
            AddSupportedModel<ChannelArrayViewerModel>((e) => new VeriStandArrayViewerViewModel(e));

            //All screens
            AddSupportedModel<ScreenSurfaceModel>((e) => new ScreenSurfaceViewModel(e));

            //All clusrters
            AddSupportedModel<ClusterModel>(e => new ScreenClusterViewModel(e));
        }
    }
}
