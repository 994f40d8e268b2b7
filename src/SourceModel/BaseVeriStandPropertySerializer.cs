/*
 * Gives VeriStand property serializers a shared base that declares which schema namespace and
 * version they can parse.
 */
using System.Collections.Generic;
using NationalInstruments.DynamicProperties;
using NationalInstruments.SourceModel.Persistence;

namespace NationalInstruments.VeriStand.SourceModel
{
    /// <summary>
    /// Base for handling all VeriStand property serialization.
    /// </summary>
    public class BaseVeriStandPropertySerializer : BasePropertySerializer
    {
        /// <inheritdoc />
        public override IEnumerable<ParsableNamespaceVersionCompatibility> ParsableNamespaceVersionCompatibility
        {
            // Yields one pairing, so these serializers declare parse support only for the
            // VeriStand namespace at schema version zero.
            get { yield return new ParsableNamespaceVersionCompatibility(VeriStandSchemaVersion.NamespaceString, NamespaceSchema.VersionZero); }
        }
    }
}
