using System.Windows.Controls;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.ViewModels;


namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Class that contains the base functionality for boolean button action controls..
    /// </summary>
    public class VeriStandBooleanActionControlViewModelImplementation<TOwner> : VeriStandActionControlViewModelImplementation<TOwner>, IBooleanActionControlViewModelImplementation<ActionBooleanBaseButtonViewModel>
        where TOwner : VisualViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VeriStandBooleanActionControlViewModelImplementation{TOwner}" /> class.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public VeriStandBooleanActionControlViewModelImplementation(TOwner viewModel)
            : base(viewModel)
        {
        }

        /// <inheritdoc/>
        public void OnPressed()
        {
            // Pressing runs the model's action directly. ClickMode decides whether that happens on
            // press or on release.
            ActionControlModel.RunAction();
        }

        /// <summary>
        /// The button click mode this action uses.
        /// </summary>
        public ClickMode ClickMode => ActionControlModel.ActionClickMode;
    }
}
