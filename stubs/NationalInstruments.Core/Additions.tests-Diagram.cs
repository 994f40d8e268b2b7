// Stand-in for NI's editor framework (NationalInstruments.Core): written from the plug-in's callers; not NI code.
// Content identifiers order like their text (ignoring case, as they compare equal), so that a kept selection of
// identifiers (the mapping diagram's focus selection) can be written in order.
using System;

namespace NationalInstruments.Core
{
    public readonly partial struct ContentId : IComparable<ContentId>, IComparable
    {
        public int CompareTo(ContentId other) => StringComparer.OrdinalIgnoreCase.Compare(ToString(), other.ToString());

        public int CompareTo(object obj) => obj is ContentId other ? CompareTo(other) : 1;
    }
}
