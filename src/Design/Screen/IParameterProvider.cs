using System.Collections.ObjectModel;

namespace NationalInstruments.VeriStand.Design.Screen
{
    public interface IParameterProvider
    {
        /// <summary>
        /// This is get-only, so bound views follow it through its collection change events.
        /// </summary>
        ObservableCollection<SequenceParameterViewModel> SequenceParameters { get; }

        void ResetSequenceParameters();

        void RefreshSequenceParameters();
    }
}
