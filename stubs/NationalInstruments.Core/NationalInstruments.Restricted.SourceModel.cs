// Stand-in for NI's editor framework (namespace NationalInstruments.Restricted.SourceModel): written from the plug-in's callers; not NI code.
using System;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;

namespace NationalInstruments.Restricted.SourceModel
{
    /// <summary>A menu command that shows a tool window (by its id); label, weight and menu parent are the command's.</summary>
    public partial class ToolWindowCommand : ShellRelayCommand
    {
        public ToolWindowCommand(string toolWindowId, double weight)
            : base((parameter, host, site) => ShowToolWindow(site, toolWindowId))
        {
            ToolWindowId = toolWindowId;
            Weight = weight;
            UniqueId = "NI.ToolWindow:" + toolWindowId;
        }

        public string ToolWindowId { get; }

        private static void ShowToolWindow(NationalInstruments.Shell.DocumentEditSite site, string toolWindowId)
        {
            if (site != null && Guid.TryParse(toolWindowId, out var id))
            {
                site.ShowToolWindow(id, true);
            }
        }
    }
}
