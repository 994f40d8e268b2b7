/*
 * Puts the System Definition palette's toolbar into the shell's command layout and routes its
 * commands to the palette tool window. The extension method adds a builder that carries the
 * palette window id. The builder passes that id into each toolbar content it creates. When the
 * shell asks that content for a command source, the content opens or finds the tool window and
 * hands the lookup to the window's view model.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Design;

namespace NationalInstruments.VeriStand.Tools.SystemDefinitionPalette
{
    internal class SystemDefinitionPaletteToolBarContentBuilder : ShellToolBarContentBuilder
    {
        private Guid _windowId;

        public SystemDefinitionPaletteToolBarContentBuilder(Guid toolWindowId)
        {
            _windowId = toolWindowId;
        }

        protected override ShellToolBarContent CreateShellToolBarContent(IEnumerable<VisualLayoutCommandContent> leftAndRightGroups)
        {
            return new SystemDefinitionPaletteToolBarContent(leftAndRightGroups, _windowId);
        }
    }

    internal class SystemDefinitionPaletteToolBarContent : ShellToolBarContent
    {
        private Guid _windowId;

        public SystemDefinitionPaletteToolBarContent(IEnumerable<VisualLayoutCommandContent> groups, Guid toolWindowId)
         : base(groups)
        {
            _windowId = toolWindowId;
        }

        public override ICommandSourceEx FindCommandSource(ICommandEx command, DocumentEditSite editSite, bool show)
        {
            // ShowToolWindow is called with the caller's show flag, and the result is cast to
            // SystemDefinitionPaletteControl. The command lookup is then passed on to that
            // control's view model with the same arguments.
            return editSite.ShowToolWindow(_windowId, show).AsType<SystemDefinitionPaletteControl>().ViewModel.FindCommandSource(command, editSite, show);
        }
    }

    internal static class SystemDefinitionPaletteToolBarContentBuilderHelper
    {
        public static IDisposable AddSystemDefinitionToolBarContent(this ICommandPresentationContext context)
        {
            // If the context is not a CommandContentBuilder, nothing is registered and null is
            // returned instead of an IDisposable.
            return (context as CommandContentBuilder)?.AddRootContentBuilder(new SystemDefinitionPaletteToolBarContentBuilder(VeriStandGlobalConstants.VeriStandSystemDefinitionWindowId));
        }
    }
}
