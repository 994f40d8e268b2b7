using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Tools.SystemDefinitionPalette
{
    /// <summary>
    ///     Text box used to enter the search string of the System Definition palette, with a button that clears it.
    /// </summary>
    [TemplatePart(Name = ClearButtonPartName, Type = typeof(System.Windows.Controls.Primitives.ButtonBase))]
    public class SearchBox : TextBox
    {
        private const string ClearButtonPartName = "PART_ClearButton";

        /// <summary>
        ///     Gets the button that clears the search string (null until the template is applied or if the template has none).
        /// </summary>
        public System.Windows.Controls.Primitives.ButtonBase ClearButton { get; private set; }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after the base call; the 'as' cast leaves ClearButton null when the template
            // lacks the part or it is not a ButtonBase, so callers must check.
            ClearButton = GetTemplateChild(ClearButtonPartName) as System.Windows.Controls.Primitives.ButtonBase;
        }
    }
}
