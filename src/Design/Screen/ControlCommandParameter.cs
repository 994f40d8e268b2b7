namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// Simple Data structure to hold control commands parameters information
    /// </summary>
    public class ControlCommandParameter
    {
        /// <summary>
        /// Property holds the value of the control command parameter.
        /// </summary>
        public object Parameter { get; set; }
    }
}
