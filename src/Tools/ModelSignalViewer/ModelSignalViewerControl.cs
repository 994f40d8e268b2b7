/*
 * Provides the WPF control that hosts the Model Signal Viewer. Its look comes from a style keyed
 * by its own type, and once the template is applied it attaches an info tip to the template's
 * verify-signals button.
 */
using NationalInstruments.Controls.Shell;
using NationalInstruments.VeriStand.Shell;
using NationalInstruments.Shell;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// A tool window to display and control certain signals in models running on targets.
    /// </summary>
    public class ModelSignalViewerControl : Control
    {
        static ModelSignalViewerControl()
        {
            // Overriding the default style key makes WPF look up a style keyed by this type
            // instead of the base Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModelSignalViewerControl), new FrameworkPropertyMetadata(typeof(ModelSignalViewerControl)));
        }

        /// <inheritdoc/>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template part exists only after the template is applied, which is why the lookup
            // by name happens here.
            ContextualHelp.InfoTipProvider.SetupInfoTipForDialogElement((FrameworkElement)this.GetTemplateChild("VerifySignalsButton"), "Verify signals", "NI.ModelSignalViewer:VerifySignalsCommand");
        }
    }
}
