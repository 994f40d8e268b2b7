/*
 * Gives project items bound to the ".nivsseq" keyword a project-item service that handles editing
 * by opening the item's file through the VeriStand interop service, and that supplies a 16x16
 * icon. The factory returns a new private service on each CreateService call. The service uses the
 * Host and AssociatedEnvoy it inherits from its base class.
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
    ///     Service for Sequence ProjectItemInfo
    /// </summary>
    [BindsToKeyword(".nivsseq"), ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    public sealed class SequenceProjectItemInfoFactory : EnvoyServiceFactory
    {
        /// <summary>
        ///     Creates a new SequenceProjectItemInfo service
        /// </summary>
        protected override EnvoyService CreateService()
            {
            return new SequenceProjectItemInfo();
            }

        private class SequenceProjectItemInfo : ProjectItemInfoDefaultService
        {
            public override void EditDocument(ProjectItemViewModel projectItemViewModel, EditDocumentInfo info)
            {
                // The interop service is looked up from the host on each edit request, so no
                // reference is kept between edits.
                IVeriStandInteropService veristandInteropService = Host.GetRunTimeService<IVeriStandInteropService>();
                // Only the file path of the attached envoy is passed on; the view model and edit
                // info arguments go unused.
                veristandInteropService.LaunchStimulusProfileEditor(AssociatedEnvoy.GetFilePath());
            }

            public override PlatformImage Icon
            {
                get
                {
                    // The getter loads the image again each time Icon is read, using the nested
                    // service type and a relative resource path.
                    return ResourceHelpers.LoadImage(typeof(SequenceProjectItemInfoFactory.SequenceProjectItemInfo), "Resources/RealTime_16x16.png");
                }
            }
        }
    }
}
