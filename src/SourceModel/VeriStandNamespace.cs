namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// The XML namespace in which the VeriStand source model elements (logging specification, screen elements) persist.
    /// </summary>
    public static class VeriStandNamespace
    {
        /// <summary>
        /// The VeriStand namespace URI.
        /// </summary>
        public const string Name = "http://www.ni.com/VeriStand";
    }
}
