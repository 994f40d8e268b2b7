namespace NationalInstruments.VeriStand.Design.Screen
{
    public static class VeriStandActionType
    {
        /// <summary>
        /// This is a plain int constant, not an enum member, and is compared against raw action
        /// type numbers.
        /// </summary>
        public const int RealTimeSequence = 3;
    }
}
