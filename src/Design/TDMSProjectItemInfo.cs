using NationalInstruments.Core;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.Design
{
  /// <summary>
  /// Serves project items bound to the .tdms keyword and yields a new TDMSProjectItemInfo for each
  /// service request.
  /// </summary>
  [ExportEnvoyServiceFactory(typeof (IProjectItemInfo))]
  [BindsToKeyword(".tdms")]
  [Weight(1.0)]
  public sealed class TDMSReferenceDefinitionProjectItemInfoFactory : 
    NationalInstruments.SourceModel.Envoys.EnvoyServiceFactory
  {
    /// <summary>Creates a new instance of IProjectItemInfo.</summary>
    /// <returns>Returns a new instance of IProjectItemInfo.</returns>
    protected override NationalInstruments.SourceModel.Envoys.EnvoyService CreateService() => (NationalInstruments.SourceModel.Envoys.EnvoyService) new TDMSReferenceDefinitionProjectItemInfoFactory.TDMSProjectItemInfo();

    /// <summary>
    /// Default implementation of the IProjectItemInfo service.  This is the definition for
    /// how to interact with the TDMS viewer in VeriStand.
    /// </summary>
    private class TDMSProjectItemInfo : ProjectItemInfoDefaultService
    {
      /// <inheritdoc />
      public override bool CanDuplicate => false;

      /// <inheritdoc />
      public override void EditDocument(
        NationalInstruments.ProjectExplorer.Design.ProjectItemViewModel projectItemViewModel,
        EditDocumentInfo info)
      {
        // Opens the file in the TDMS viewer instead of an in-app editor. The launch task is not
        // awaited, so this returns without waiting for the launch to finish.
        AsyncHelpers.IgnoreAwait(VeriStandInterop.LaunchTDMSViewerAsync(Host, AssociatedEnvoy.GetFilePath()));
      }
    }
  }
}
