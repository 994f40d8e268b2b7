/*
 * Creates the visual for a mapping command as a MappingButton wrapped in a ShellContentControl. On
 * Attach, it asks the host's IMappingControlProvider for a mapping control and stores it on the
 * button. The control receives a callback to GetSelectedNodesHandler and the MappingControlOptions
 * set on this factory. The static helpers unwrap the same ShellContentControl-to-MappingButton
 * chain, so they only work on command sources this factory created.
 */
using NationalInstruments.Hmi.Core.Controls.Mapping;
using NationalInstruments.Core;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Hmi.Controls.Utilities;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.SystemStorage;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments;
using System.Windows;
using NationalInstruments.SourceModel;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    internal class MappingButtonFactory : VisualFactory
    {
        public IMappingControlOptions MappingControlOptions { get; set; }

        public GetSelectedNodesHandler GetSelectedNodesHandler { get; set; }

        public MappingButtonFactory()
        {
            // The button is created without a label.
            this.CreateLabel = false;
        }

        protected override PlatformVisual CreateVisual()
        {
            MappingButton content = new MappingButton(null, Core.Placement.Right, null)
            {
                Width = 26,
                Height = 22,
                HardSelected = true
            };
            ShellContentControl contentControl = new ShellContentControl();
            contentControl.Content = content;
            return (PlatformVisual)(DependencyObject)contentControl;
        }

        public override void Attach(ICommandEx command, PlatformVisual visual, ICommandAttachContext context)
        {
            MappingButton mappingbutton = (MappingButton)((ShellContentControl)GetCommandSourceForVisual(visual)).Content;
            // If no DocumentEditSite is available, the button gets no mapping control, and the
            // static helpers then have nothing to reach.
            DocumentEditSite documentEditSite = context.QueryService<DocumentEditSite>().FirstOrDefault<DocumentEditSite>();

            if (documentEditSite != null)
            {
                // The lambda reads GetSelectedNodesHandler when it is invoked, so a handler
                // assigned after Attach is still used; it must be non-null at that time.
                var control = documentEditSite.Host.GetSharedExportedValue<IMappingControlProvider>().CreateMappingControl(() => GetSelectedNodesHandler(), MappingControlOptions);
                mappingbutton.MappingControl = control;
            }

            base.Attach(command, visual, context);
        }

        public static IEnumerable<BaseNodeType> GetSelectedNodes(NationalInstruments.Core.ICommandSourceEx fromSource)
        {
            return GetMappingControl(fromSource).UiSdfBrowser.GetCurrentSelections(true);
        }

        public static void SetSelectedNodes(NationalInstruments.Core.ICommandSourceEx fromSource, IEnumerable<BaseNodeType> selection)
        {
            // The selection is copied into an array before it is handed to the browser.
            GetMappingControl(fromSource).UiSdfBrowser.SetCurrentSelections(selection.ToArray());
        }

        internal static SystemDefinitionMappingControl GetMappingControl(NationalInstruments.Core.ICommandSourceEx fromSource)
        {
            // Casts to SystemDefinitionMappingControl, so the provider must create that type.
            return (SystemDefinitionMappingControl)GetMappingButton(fromSource).MappingControl;
        }

        internal static NationalInstruments.Hmi.Core.Controls.Mapping.MappingButton GetMappingButton(NationalInstruments.Core.ICommandSourceEx fromSource)
        {
            return (NationalInstruments.Hmi.Core.Controls.Mapping.MappingButton)((ShellContentControl)fromSource).Content;
        }
    }
}
