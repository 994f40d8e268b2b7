namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// On is zero, so a default-initialized state reads as On, not Off.
    /// </summary>
    public enum AlarmControlState
    {
        On = 0,
        Off = 1,
        Blinking = 2,
    }
}
