using NationalInstruments.Design;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Alarm state updates are switched on and off explicitly through the two methods below.
    /// </summary>
    public interface IAlarmControlViewModel : ICustomizeSoftSelectionRect
    {
        void RegisterAlarmStateChangedEventHandler();

        void UnregisterAlarmStateChangedEventHandler();
    }
}
