namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    /// <summary>
    /// The comparison modes of a <see cref="Conditional"/> calculated channel, as stored (U16) in the
    /// channel's ComparisonMode property of the system definition.
    /// </summary>
    public enum Comparison : ushort
    {
        /// <summary>X &gt; Y</summary>
        Greater = 0,

        /// <summary>X &lt; Y</summary>
        Less = 1,

        /// <summary>X = Y</summary>
        Equal = 2,

        /// <summary>X &lt;&gt; Y</summary>
        NotEqual = 3,

        /// <summary>X &gt;= Y</summary>
        GreaterOrEqual = 4,

        /// <summary>X &lt;= Y</summary>
        LessOrEqual = 5,

        /// <summary>X &amp;&amp; Y</summary>
        LogicalAnd = 6,

        /// <summary>X || Y</summary>
        LogicalOr = 7,
    }
}
