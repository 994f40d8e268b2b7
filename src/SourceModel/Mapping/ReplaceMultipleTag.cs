/*
 * Records which elements replaced which within the active composite transaction, so that code in
 * the same transaction can map in both directions. FindOrCreate shares one tag per transaction.
 * Looking up an original yields its replacements, and looking up a replacement yields its
 * original.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.SourceModel;

namespace NationalInstruments.VeriStand.SourceModel.Mapping
{
    internal class ReplaceMultipleTag : ITag
    {
        private Dictionary<Element, IEnumerable<Element>> _replacements = new Dictionary<Element, IEnumerable<Element>>();
        private Dictionary<Element, Element> _replacedToOriginal = new Dictionary<Element, Element>();
        internal static ReplaceMultipleTag FindOrCreate(Element element)
        {
            // Returns null when the element is null or there is no active composite transaction,
            // so callers must handle a missing tag.
            var transactionInfo = element?.TransactionManager?.ActiveCompositeTransaction;
            var result = transactionInfo?.GetFirstTag<ReplaceMultipleTag>();
            if (transactionInfo != null && result == null)
            {
                result = new ReplaceMultipleTag();
                transactionInfo.AddTag(result);
            }
            return result;
        }

        internal void RegisterReplacement(Element original, IEnumerable<Element> elements)
        {
            _replacements[original] = elements.ToList();
            // Each new element maps back to the original. For example, replacing A with B and C
            // makes both B and C look up to A.
            _replacedToOriginal.AddRange(elements.Select(single => new KeyValuePair<Element, Element>(single, original)));
        }

        internal bool TryGetReplacement(Element element, out IEnumerable<Element> replacements)
        {
            replacements = Enumerable.Empty<Element>();
            // Originals are checked first, so an element registered both as an original and as a
            // replacement returns its replacements.
            if (_replacements.TryGetValue(element, out replacements))
            {
                return true;
            }
            Element replaced;
            if (_replacedToOriginal.TryGetValue(element, out replaced))
            {
                replacements = new[] { replaced };
                return true;
            }
            return false;
        }

        public string TagName => nameof(ReplaceMultipleTag);
        public bool ParticipatesInUndoRedo => false;
    }
}
