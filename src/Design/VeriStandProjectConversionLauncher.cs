/*
 * Adds a launcher entry that lets the user pick a legacy project file and converts it with
 * VeriStandProjectConverter. It is exported as launcher template content with an identifier in its
 * metadata. Opening its overlay shows a file dialog and starts the conversion without waiting for
 * it, and a failed conversion is reported in a message box.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.Win32;
using NationalInstruments.SourceModel.Envoys;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.Core;
using NationalInstruments.Composition;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.Shell.Launcher.View;
using NationalInstruments.Shell.Launcher.Model;
using System.Threading.Tasks;

namespace NationalInstruments.VeriStand.Design
{
    [Export("ProvidesLauncherTemplateContent", typeof(ILauncherLeafViewModel))]
    [PartMetadata("ExportIdentifier", ExportIdentifierKey)]
    public class VeriStandProjectConversionLauncher : BaseLauncherLeafViewModel, ILauncherPageComponentViewModel
    {
        /// <summary>
        /// String uniquely identifying this launcher command.
        /// </summary>
        public const string ExportIdentifierKey = "{A3307121-C0EE-4880-8BA5-A8E1A1E92BF8}";

        /// <summary>
        /// No parent is passed; the host kept by the base class is what ConvertAsync hands to the
        /// converter.
        /// </summary>
        [ImportingConstructor]
        public VeriStandProjectConversionLauncher(ICompositionHost host)
            : base(null, host)
        {
        }

        public override string Title
        {
            get { return "Open Legacy Project"; }
        }

        public override string Description
        {
            get { return "Opens projects created in VeriStand 2018 and prior and updates to the latest format."; }
        }

        public override double Weight
        {
            get { return 0.6; }
        }

        /// <summary>
        /// The dialog accepts only existing .nivsproj files. When the user confirms, conversion
        /// starts in the background. The method returns true whether or not a file was chosen.
        /// </summary>
        public override bool OnOverlayControlOpened()
        {
            var openFileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                DefaultExt = ".nivsproj",
                Filter = "Legacy VeriStand Projects|*.nivsproj"
            };
            var result = openFileDialog.ShowDialog();
            if (result == true)
            {
                ConvertAsync(openFileDialog.FileName).IgnoreAwait();
            }

            return true;
        }

        /// <summary>
        /// Only exceptions that ExceptionHelper.ShouldExceptionBeCaught accepts are caught. They
        /// are shown as the localized failure text, a blank line, and the exception message; any
        /// other exception leaves this method.
        /// </summary>
        internal async Task ConvertAsync(string fileName)
        {
            try
            {
                await VeriStandProjectConverter.ConvertAsync(Host, fileName);
            }
            catch (Exception exception) when (ExceptionHelper.ShouldExceptionBeCaught(exception))
            {
                NIMessageBox.Show(LocalizedStrings.CreateNewProjectFailure + Environment.NewLine + Environment.NewLine + exception.Message);
            }
        }
    }
}
