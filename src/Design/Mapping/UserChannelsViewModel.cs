using NationalInstruments.Core;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// View model for a the user channels mapping node
    /// </summary>
    public class UserChannelsViewModel : MappingDiagramNodeViewModel
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="UserChannelsViewModel"/> class.
        /// </summary>
        /// <param name="node">node represented by this view model</param>
        public UserChannelsViewModel(UserChannelsMappingNode node)
            : base(node)
        {
        }
        #endregion

        #region Properties

        #region Background

        /// <summary>
        /// The background brush for ListView items used by this ViewModel.  Allows the ViewModel to override
        /// the default list item background brush.
        /// </summary>
        public override PlatformBrush ListViewBackgroundBrush
        {
            // Every list item of this node uses the alternate background brush, so user channel
            // rows differ from nodes that keep the default list background.
            get { return AlternateBackgroundBrush; }
        }
        #endregion

        #endregion
    }
}
