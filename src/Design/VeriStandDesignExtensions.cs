using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using System.Linq;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Extension methods for design specific classes
    /// </summary>
    public static class VeriStandDesignExtensions
    {
        /// <summary>
        /// Adds the mapping wire comment editor.
        /// </summary>
        /// <param name="context">the command presentation context</param>
        public static void AddMappingWireCommentEditor(this ICommandPresentationContext context)
        {
            // The comment editor appears only when exactly one item is selected; with none or
            // several selected, nothing is added.
            if (context.Selection.Count() == 1)
            {
                using (context.AddGroup(WireViewModel.CommentHeaderCommand.SetLabelTitle(Resources.LocalizedStrings.MappingWireComment_CommandHeader)))
                {
                    // The group header already carries the title, so the text box draws no label
                    // of its own.
                    context.Add(WireViewModel.WireCommentCommand, new TextBoxFactory { CreateLabel = false, Height = 50 });
                }
            }
        }
    }
}
