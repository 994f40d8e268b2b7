/*
 * Implements IModifyMessageDisplay with fixed answers: null for sort descriptions and grouping
 * always off, with no per-instance state.
 */
using NationalInstruments.SourceModel.Envoys;
using System.Collections.Generic;

namespace NationalInstruments.VeriStand.Design
{
    sealed class VeriStandModifyMessageDisplay : IModifyMessageDisplay
    {
        public IEnumerable<System.ComponentModel.SortDescription> SortDescriptions => null;

        public bool EnableGrouping => false;
    }
}
