using NationalInstruments.Composition;
using NationalInstruments.ContextualHelp;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.Shell.Launcher.View;
using NationalInstruments.VeriStand.Resources;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// A view model to a ChmFeaturedContentEntry that launches a .chm file help documentation.
    /// </summary>
    public class ChmFeaturedContentEntryViewModel : FeaturedContentEntryViewModel
    {
        /// <summary>
        /// Kept as the concrete entry type so ChmLink can be read without casting the entry held by
        /// the base class.
        /// </summary>
        private readonly ChmFeaturedContentEntry _content;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="content"></param>
        public ChmFeaturedContentEntryViewModel(ChmFeaturedContentEntry content)
            :base(content)
        {
            _content = content;
        }

        /// <summary>
        /// The title of the action button
        /// </summary>
        public override string OpenFeaturedContentButtonText => LocalizedStrings.OpenChm;

        /// <summary>
        /// Launches the help URL rendered using a .chm file
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="host"></param>
        /// <param name="site"></param>
        protected override void DoOpenFeaturedContent(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The command parameter and the document site are ignored. Only the host and the
            // entry's link decide what gets opened.
            HelpCommonHelpers.InvokeChmHelpLink(host, _content.ChmLink);
        }
    }
}
