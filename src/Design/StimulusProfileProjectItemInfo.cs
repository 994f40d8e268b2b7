/*
 * Gives project items bound to the ".nivsstimprof" keyword a project-item service that handles
 * editing by launching the stimulus profile editor on the item's file, and that supplies a 16x16
 * icon. The factory returns a new private service on each CreateService call. The service relies
 * on the Host and AssociatedEnvoy members inherited from its base class.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.ProjectExplorer.Design;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    ///     Service for Stimulus Profile ProjectItemInfo
    /// </summary>
    [BindsToKeyword(".nivsstimprof"), ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    public sealed class StimulusProfileProjectItemInfoFactory : EnvoyServiceFactory
    {
        /// <summary>
        ///     Creates a new StimulusProfileProjectItemInfo service
        /// </summary>
        protected override EnvoyService CreateService()
            {
            return new StimulusProfileProjectItemInfo();
            }

        private class StimulusProfileProjectItemInfo : ProjectItemInfoDefaultService
        {
            public override void EditDocument(ProjectItemViewModel projectItemViewModel, EditDocumentInfo info)
            {
                // The interop service is looked up from the host on each edit request instead of
                // being cached in the service.
                IVeriStandInteropService veristandInteropService = Host.GetRunTimeService<IVeriStandInteropService>();
                // The editor receives only the attached envoy's file path; the view model and edit
                // info arguments go unused.
                veristandInteropService.LaunchStimulusProfileEditor(AssociatedEnvoy.GetFilePath());
            }

            public override PlatformImage Icon
            {
                get
                {
                    // The image is loaded again on every read of Icon, using the nested service
                    // type together with a relative resource path.
                    return ResourceHelpers.LoadImage(typeof(StimulusProfileProjectItemInfoFactory.StimulusProfileProjectItemInfo), "Resources/Stimulus_16x16.png");
                }
            }
        }
    }
}
