using NationalInstruments.Core;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Implements the service that provides UI information about the screen project item.
    /// A screen cannot be renamed while the screens are locked (operate mode, see <see cref="ScreenDocumentLockedService"/>).
    /// </summary>
    public class ScreenProjectItemInfoService : ProjectItemInfoSourceFileReferenceDefaultService
    {
        /// <summary>
        /// Gets a value indicating whether the screen can be renamed: only while screens may be edited.
        /// </summary>
        public override bool CanRename
        {
            get
            {
                var editOperateHelper = Host?.GetSharedExportedValueOrDefault<EditOperateHelper>();
                // A null host or a missing EditOperateHelper counts as edit mode, so renaming then
                // depends only on the base check.
                return base.CanRename && (editOperateHelper == null || editOperateHelper.EditMode);
            }
        }
    }
}
