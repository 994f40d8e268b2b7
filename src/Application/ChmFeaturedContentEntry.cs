using NationalInstruments.Shell.Launcher.Model;
using NationalInstruments.Shell.Launcher.View;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// A  featured content entry that launches a .chm file help documentation.
    /// </summary>
    public class ChmFeaturedContentEntry : FeaturedContentEntry
    {
        /// <summary>
        /// The help url to be launched, if this entry is selected in the Featured Content area
        /// </summary>
        public string ChmLink { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="title">The displayed title for this entry</param>
        /// <param name="description">The description for this entry</param>
        /// <param name="chmLink">The help chm url</param>
        /// <param name="entryIdentifier">The entry identifier</param>
        public ChmFeaturedContentEntry(string title, string description, string chmLink, string entryIdentifier)
            : base(title, description, entryIdentifier)
        {
            // The link is stored as given, with no check for null or empty text. The view model
            // passes it straight to the help launcher when the entry is opened.
            ChmLink = chmLink;
        }

        /// <summary>
        /// Create a matching ChmFeaturedContentEntryViewModel
        /// </summary>
        /// <returns></returns>
        public override FeaturedContentEntryViewModel CreateViewModel()
        {
            // Each call returns a new view model bound to this entry. The view model reads ChmLink
            // from the entry instead of keeping its own copy.
            return new ChmFeaturedContentEntryViewModel(this);
        }
    }
}
