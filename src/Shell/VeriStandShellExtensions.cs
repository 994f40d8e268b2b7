using System.Windows.Controls;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Tables.View;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Services;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Shell;

public static class VeriStandShellExtensions
{
    /// <summary>
    /// Finds all <see cref="DataViewer"/> child controls of the supplied <see cref="Control"/> and resets them.
    /// </summary>
    /// <param name="control">The control to search.</param>
    public static void RefreshChildDataViewers(this Control control)
    {
        // Find all DataViewer children in the visual tree, refreshing them so they'll expand columns to fit
        foreach (DataViewer dataViewer in control.FindVisualChildren<DataViewer>())
        {
            // The reset makes each viewer refit its columns to the new size.
            BehaviorHelpers.ResetDataViewer(dataViewer);
        }
    }

    /// <summary>
    /// Indicates if the engine represented by the target can be restarted by VeriStand.
    /// </summary>
    /// <param name="target">The target.</param>
    /// <param name="host">The current editor host.</param>
    public static bool CanRestartVeriStandEngine (this Target target, ICompositionHost host)
    {
        // A restart is offered only for a non-local engine, and only when the host is not
        // connected to a running gateway.
        return !(target.IsLocalEngine() || host.IsConnectedToRunningGateway());
    }

    /// <summary>
    /// Restarts the VeriStand engine that is running on the remote target.
    /// </summary>
    /// <param name="target">The target.</param>
    /// <param name="host">The current editor host.</param>
    /// <param name="site">The document edit site which will launch the busy dialog.</param>
    public static void RestartVeriStandEngine(this Target target, ICompositionHost host, DocumentEditSite site)
    {
        // This is null when the active provider is not a VeriStand one. The activity then logs a
        // fixed message instead of restarting.
        var veriStandServices = host.ActiveRunTimeServiceProvider() as VeriStandRunTimeServiceProvider;

        BasicAsyncActivity<bool> logger = new BasicAsyncActivity<bool>(ActivityResourceAffinities.UIThread,
           AsyncTaskPriority.High,
           "Restart VeriStand Engine",
           async () =>
           {
               // Whatever the restart returns, or the fallback text, is logged as a warning under
               // the target's name. The activity always reports true.
               string returnString = veriStandServices != null
                   ? await veriStandServices.RestartVeriStandEngineOnTargetAsync(
                       target.IPAddress,
                       target.OperatingSystem)
                   : "Could not connect to gateway.";
               LogHelper.LogUserMessage(host, new NationalInstruments.Core.DebugMessage(target.Name, DebugMessageSeverity.Warning,
                                                                                VeriStandExtensions.FormatForOutputWindow(returnString)));
               return true;
           });

        // The dialog stays up while the activity runs and shows no progress value.
        BusyDialog.ShowIndeterminateBusyDialog(site, logger, LocalizedStrings.TargetCommands_RestartEngine_Msg, LocalizedStrings.TargetCommands_RestartEngine_Title);
    }
}
