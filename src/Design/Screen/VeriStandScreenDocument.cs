/*
 * ScreenDocumentEditorInfo describes the screen editor: the edit control, the screen surface it
 * edits, its display name, palette and icons, and its clipboard format. ScreenDocument creates one
 * such editor as its only default edit control and keeps it in _defaultEditControls. OnOperateMode
 * switches back to that editor, so CreateDefaultEditControls must have run first. Both mode
 * changes refresh command content and store the document's IsLocked value on the active project.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using NationalInstruments.Hmi.Core.Screen;
using NationalInstruments.Shell;
using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.PanelCommon.Design;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.Controls;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.ContextualHelp.View;

namespace NationalInstruments.VeriStand.Design.Screen
{
    public class ScreenDocumentEditorInfo : DocumentEditControlViewModelInfo<PanelDocumentEditControlViewModel, ScreenEditControl>
    {
        /// <summary>
        /// The surface is supplied through a lambda, so document.Screen is read only when the
        /// editor asks for it, not when this info is built.
        /// </summary>
        public ScreenDocumentEditorInfo(ScreenDocument document) :
            base("NI.VeriStand.NewScreenControl", document, null, () => { return document.Screen.ScreenSurface; } , LocalizedStrings.ScreenDocumentEditorInfo_DocumentName,
            ScreenEditControl.ScreenPaletteBaseName,
            "Resources/Screen_32x32.png",
            "Resources/Screen_24x24.png",
            "Resources/Screen_16x16.png")
        {
            ClipboardDataFormat = ScreenEditControl.ClipboardDataFormat;
        }
    }

    [Export(typeof(ScreenDocument))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ScreenDocument : BaseScreenDocument
    {
        public string DefaultDocumentName
        {
            get { return _defaultDocumentName; }
        }

        /// <summary>
        /// The localized default name with the screen file extension added to it.
        /// </summary>
        private readonly string _defaultDocumentName = string.Concat(LocalizedStrings.ScreenDocumentType_DefaultDocumentName, ".nivsscr");

        /// <summary>
        /// Null until CreateDefaultEditControls runs. OnOperateMode dereferences it.
        /// </summary>
        private List<IDocumentEditControlInfo> _defaultEditControls;

        protected override IEnumerable<IDocumentEditControlInfo> CreateDefaultEditControls()
        {
            _defaultEditControls = new List<IDocumentEditControlInfo>();

            var info = new ScreenDocumentEditorInfo(this)
            {
                CanMaximizeAndRestore = true,
            };

            _defaultEditControls.Add(info);

            return _defaultEditControls;
        }

        protected override void CreateCommandContentForDocument(ICommandPresentationContext context)
        {
            base.CreateCommandContentForDocument(context);

            using (context.AddDocumentToolBarContent())
            {
                using (context.AddGroup(ShellToolBar.LeftGroupCommand))
                {
                    // The error status button is added to the left toolbar group only while the
                    // feature toggle is on.
                    if (VeriStandFeatureToggles.IsShowErrorIconInScreenToolBarEnabled)
                    {
                        context.Add(VisualDefinitionDocumentCommands.DocumentErrorStatusCommand, ShellToolBarButtonVisualFactory.NoMask);
                    }
                }
            }
        }
        /// <summary>
        /// Switch to operate editor when switching to operate mode.
        /// </summary>
        public override void OnOperateMode(DocumentEditSite site)
        {
            // First throws if no ScreenDocumentEditorInfo is present. The list built in
            // CreateDefaultEditControls contains exactly one.
            site.SwitchToEditor(_defaultEditControls.OfType<ScreenDocumentEditorInfo>().First());
            site.RefreshCommandContent();
            // Command content is refreshed before the lock state is stored. A null project makes
            // PersistLockState throw after the refresh.
            PersistLockState(site.Host.GetActiveProject());
        }
        /// <summary>
        /// Keep the current editor when switching to edit mode.
        /// </summary>
        public override void OnEditMode(DocumentEditSite site)
        {
            site.RefreshCommandContent();
            PersistLockState(site.Host.GetActiveProject());
        }

        public override IEnumerable<DocumentOverlayHelpContent> GetOverlayHelpContent()
        {
            return new List<DocumentOverlayHelpContent>() 
            {
                new DocumentOverlayHelpContent(OverlayHelpProviderVisualId.RunMode, 
                    "NI.OverlayHelp:VeriStandScreenDocument", 
                    LocalizedStrings.OverlayHelpScreenDocument_DescriptionTitle)
            };
        }

        private void PersistLockState(Project project)
        {
            // Throws if no active project is available.
            Verifier.VerifyArgumentIsNotNull(project, "project");

            ScreensLockedExtensions.SetScreensLockedSetting(project, this.IsLocked);
        }
    }
}
