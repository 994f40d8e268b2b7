using System;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.Shell.Launcher.View;
using NationalInstruments.VeriStand.Design;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Creates a componentized learning subpage for examples.
    /// </summary>
    [ExportSubpageFactory("{8B6BE161-DF25-4FEA-88F4-3307019192DB}", order: 0.1)]
    public class VeriStandExamplesSubpageFactory : LearningSubpageFactory
    {
        /// <summary>
        /// Creates learning subpage for examples.
        /// </summary>
        /// <returns>The subpage view model.</returns>
        protected override ILauncherComponentizedPageViewModel CreateSubpage()
        {
            // The view model is built through the composition host so that its imports are
            // satisfied and OnImportsSatisfied runs.
            return Host.CreateInstance<VeriStandExamplesPageViewModel>();
        }

        /// <summary>
        /// Gets the <see cref="ILauncherPageModel"/>.
        /// </summary>
        public override ILauncherPageModel Model => Host.GetSharedExportedValue<ExamplesPage>();

        /// <summary>
        /// Gets a string representation of the navigation text.
        /// </summary>
        /// <remarks>
        /// May return <c>null</c> indicating that there is no text to show.
        /// </remarks>
        public override string NavigationText { get; } = LocalizedStrings.ExamplePageHeader;

        /// <summary>
        /// Gets the identifier for a learning page.
        /// </summary>
        public override Guid Identifier { get; } = VeriStandGlobalConstants.LearningPageId;
    }
}
