using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;

namespace NationalInstruments.VeriStand.Design.Mapping
{
    /// <summary>
    /// A complex type service provider that provides information for complex types used by the
    /// the set channels diagram.
    /// </summary>
    [ExportElementTypeServiceProviderAttribute(typeof(ITypeAssetProvider))]
    [BindsToKeyword("Cluster")]
    [BindsToKeyword("Double")]
    public class MappingDiagramElementTypeServiceProvider : IElementTypeServiceProvider
    {
        #region Internal Fields

        /// <summary>
        /// Output terminals get their own color; the null arguments leave the other assets unset.
        /// </summary>
        private static readonly TypeAssetProvider OutputTerminalAssets =
            new TypeAssetProvider(null, null, PlatformColor.FromArgb(255, 106, 110, 114));

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="MappingDiagramElementTypeServiceProvider"/> class.
        /// </summary>
        public MappingDiagramElementTypeServiceProvider()
        {
        }

        #endregion

        #region Public Members

        /// <inheritdoc />
        public QueryResult<T> QueryService<T>(NIType type, Element source) where T : class
        {
            var terminal = source as MappingDiagramNodeTerminal;
            // Any other requested service, or a source that is not a MappingDiagramNodeTerminal,
            // gets an empty default result. The typeof check guarantees the (T)(object) cast
            // succeeds, and the object hop is needed because T is generic.
            return typeof(T) == typeof(ITypeAssetProvider) && terminal != null
                ? new QueryResult<T>((T)(object)GetAssetsForTerminal(terminal))
                : default(QueryResult<T>);
        }

        /// <summary>
        /// Get the <see cref="ITypeAssetProvider"/> for the given <see cref="MappingDiagramNodeTerminal"/>.
        /// This will return the output terminal assets if the terminal is an output terminal,
        /// otherwise it will return the double numeric type assets. The output terminal only ever has a type of cluster
        /// and the input terminal only ever has type double.
        /// </summary>
        /// <param name="terminal">The <see cref="MappingDiagramNodeTerminal"/> that is being queried for its <see cref="ITypeAssetProvider"/>.</param>
        /// <returns>The relevant <see cref="ITypeAssetProvider"/>.</returns>
        private ITypeAssetProvider GetAssetsForTerminal(MappingDiagramNodeTerminal terminal)
        {
            // Only Output terminals get the custom assets. Every other direction falls back to the
            // stock double assets.
            return terminal.Direction == CommonModel.Direction.Output
                ? OutputTerminalAssets
                : StockTypeAssets.DoubleNumericAssets;
        }

        #endregion
    }
}
