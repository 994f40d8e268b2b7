/*
 * Defines a Help-menu command shared by the VeriStand views. The command is a ShellRelayCommand
 * placed under the shell's Help menu. Its handler builds a link to a fixed page inside the
 * VeriStand CHM file and asks the composition host to open it. The command parameter and edit site
 * are not used.
 */
using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Commands that are shared among all VeriStand views.
    /// </summary>
    public static class VeriStandApplicationCommands
    {
        private static void OnVeriStandHelpMenuExecuted(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // CHM contains all help topics for VeriStand
            const string CHMFile = "nivshelp.chm";

            // This page is always opened, whatever view invokes the command.
            const string LinkFragment = "manual-overview.html";

            // Both trailing arguments are passed as empty strings, so the link is formed only from
            // the CHM file and the page.
            var chmHelpLink = HelpCommonHelpers.CreateChmHelpLink(CHMFile, LinkFragment, string.Empty, string.Empty);
            HelpCommonHelpers.InvokeChmHelpLink(host, chmHelpLink);
        }

        /// <summary>
        /// Gets the VeriStand help menu command.
        /// </summary>
        public static readonly ICommandEx VeriStandHelpMenuCommand
            = new ShellRelayCommand(OnVeriStandHelpMenuExecuted)
            {
                UniqueId = "NI.VeriStandApplicationCommands:VeriStandHelpMenu",
                MenuParent = MenuPathCommands.HelpMenu,
                LabelTitle = LocalizedStrings.VeriStandApplicationCommands_VeriStandHelpMenuCommand
            };
    }
}
