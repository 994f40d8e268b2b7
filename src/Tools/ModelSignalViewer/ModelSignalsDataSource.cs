using NationalInstruments.Composition;
using NationalInstruments.Controls.Tables.Model;
using NationalInstruments.VeriStand.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NationalInstruments.VeriStand.Tools.ModelSignalViewer
{
    /// <summary>
    /// Data source for Model Signals viewer.
    /// </summary>
    internal class ModelSignalsDataSource : ContentDataSource
    {
        /// <summary>
        /// Class-scoped SignalPath column descriptor.
        /// </summary>
        public static readonly ColumnDescriptor SignalPathColumnDescriptor = new ColumnDescriptor(new DataColumn(XName.Get("Path", "http://www.ni.com/VeriStand"), LocalizedStrings.PathColumnName, typeof(string), isSerializable: true));

        /// <summary>
        /// Class-scoped Signal Group column descriptor.
        /// </summary>
        public static readonly ColumnDescriptor SignalGroupColumnDescriptor = new ColumnDescriptor(new DataColumn(XName.Get("Group", "http://www.ni.com/VeriStand"), "SignalGroup", typeof(string), isSerializable: true));

        /// <summary>
        /// Class-scoped SignalValue column descriptor.
        /// </summary>
        public static readonly ColumnDescriptor SignalValueColumnDescriptor = new ColumnDescriptor(
            new DataColumn(XName.Get("Value", "http://www.ni.com/VeriStand"), LocalizedStrings.ValueColumnName, typeof(double), isSerializable: true) { LiveDataColumn = true });

        /// <summary>
        /// Class-scoped Details column descriptor.
        /// </summary>
        public static readonly ColumnDescriptor DetailsColumnDescriptor = new ColumnDescriptor(new DataColumn(XName.Get("Details", "http://www.ni.com/VeriStand"), LocalizedStrings.DetailsColumnName, typeof(string), isSerializable: true));

        /// <summary>
        /// One sampler per group that holds at least one signal row.
        /// </summary>
        private List<ModelSignalSampler> _modelSignalSamplers = new List<ModelSignalSampler>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelSignalsDataSource"/> class.
        /// </summary>
        /// <param name="host">composition host.</param>
        public ModelSignalsDataSource(ICompositionHost host)
        {
            Host = host;
            // The group column is not shown, but every row still carries it as a value.
            AllColumns.AddItems(new[] { SignalPathColumnDescriptor,
                                SignalValueColumnDescriptor,
                                DetailsColumnDescriptor });

            // Add blank data column descriptor to avoid last column filling the rest of the sct.
            AllColumns.Add(DataColumn.BlankDataColumnDescriptor);
        }

        /// <summary>
        /// Gets or sets the Host.
        /// </summary>
        private ICompositionHost Host { get; set; }

        /// <summary>
        /// Unregisters for polling updates and cleans up the model signal samplers.
        /// </summary>
        internal void UnregisterRows()
        {
            // Samplers stay in the list after this. Call ClearSignalSamplers before
            // CreateSignalSamplers, which appends, or old samplers are registered again.
            foreach (var ModelSignalSampler in _modelSignalSamplers)
            {
                ModelSignalSampler.UnregisterForUpdates();
            }
        }

        /// <summary>
        /// Clears the model signal samplers.
        /// </summary>
        internal void ClearSignalSamplers()
        {
            _modelSignalSamplers.Clear();
        }

        /// <summary>
        /// Creates model signal samplers.
        /// </summary>
        internal void CreateSignalSamplers()
        {
            foreach (var group in GroupDescriptions)
            {
                var modelSignalRowModels = new List<ModelSignalRowModel>();
                foreach (var rowIndex in group.RowRange.Indices)
                {
                    // An index past the end gives null, and rows of another type give null through
                    // the cast; both are skipped.
                    var modelSignalRowModel = UnderlyingRows.ElementAtOrDefault(rowIndex) as ModelSignalRowModel;
                    if (modelSignalRowModel != null)
                    {
                        modelSignalRowModels.Add(modelSignalRowModel);
                    }
                }

                // Groups with no signal rows get no sampler.
                if (modelSignalRowModels.Any())
                {
                    _modelSignalSamplers.Add(new ModelSignalSampler(modelSignalRowModels, Host));
                }
            }
        }

        /// <summary>
        /// Registers the model signal row models with their model signal sampler for polling updates.
        /// </summary>
        internal void RegisterRows()
        {
            foreach (var ModelSignalSampler in _modelSignalSamplers)
            {
                ModelSignalSampler.RegisterForUpdates();
            }
        }
    }
}
