// Stand-in for NI's editor framework (namespace NationalInstruments.Validation): written from the plug-in's callers; not NI code.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;

namespace NationalInstruments.Validation
{
    /// Creates and reuses the visuals that show commands (e.g. in a configuration pane). No visuals are made here; it keeps
    /// the command sources it was given.
    public partial class VisualRecycler
    {
        private readonly List<ICommandSourceEx> _sources = new List<ICommandSourceEx>();

        public VisualRecycler(string gestureLocation) { GestureLocation = gestureLocation; }

        public string GestureLocation { get; }
        public bool InitialCreateLabel { get; set; }
        public SMThickness InitialMargin { get; set; }

        public void PopulateVisuals(object visualCollectionProvider, object content, ICommandPresentationContext context)
        {
        }

        public ICommandSourceEx FindCommandSource(ICommandEx command, bool show) =>
            _sources.FirstOrDefault(s => s is ICommandEx c && c.UniqueId == command?.UniqueId);

        public IEnumerable<ICommandSourceEx> FindCommandSources(Func<ICommandSourceEx, bool> predicate) => _sources.Where(predicate).ToList();
    }
}
