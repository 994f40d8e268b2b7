/*
 * Applies one imported mapping line, made of a source path and a destination path. Both paths are
 * resolved against the root and must name channels, and the source must be readable and the
 * destination writable. If every check passes, the destination's data source is set to the source
 * on behalf of forWho. The first failed check stores a message in Error and stops, leaving later
 * properties null.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    public class MappingImportResult
    {
        public MappingImportResult(Root root, IEnumerable<string> newMapping, Element forWho)
        {
            // The paths are read before the count check, so a malformed line still exposes the
            // first two entries.
            SourcePath = newMapping.FirstOrDefault();
            DestinationPath = newMapping.ElementAtOrDefault(1);

            if (newMapping.Count() != 2)
            {
                Error = "Invalid mapping line - should only have source and destination";
                return;
            }

            BaseNode result;
            if (!root.FindNodeByPath(SourcePath, out result) || !(result is IChannel))
            {
                Error = "Source channel not found";
                return;
            }

            if (!((IChannel)result).IsReadable)
            {
                Error = "Source channel must be readable";
                return;
            }

            // Source is set only after it passes both checks; an error after this point leaves
            // Source set but Destination null.
            Source = result;

            if (!root.FindNodeByPath(DestinationPath, out result) || !(result is IChannel))
            {
                Error = "Destination channel not found";
                return;
            }

            if (!((IChannel)result).IsWritable)
            {
                Error = "Destination channel must be writable";
                return;
            }

            Destination = result;

            // The mapping is applied in the constructor, so constructing a valid result changes
            // the model.
            Destination.SetDataSource(Source, forWho);
        }

        public string SourcePath { get; }
        public BaseNode Source { get; }
        public string DestinationPath { get; }
        public BaseNode Destination { get; }
        public string Error { get; }
        public bool IsValid => string.IsNullOrEmpty(Error);
    }
}
