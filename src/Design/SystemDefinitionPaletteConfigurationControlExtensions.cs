using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.RealTimeSequenceDefinitionApiUtilities;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using System;
using System.Linq;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Command keyword to allow for adding parameters/columns to the System Definition Palette
    /// </summary>
    internal static class SystemDefinitionPaletteConfigurationControlExtensions
    {
        /// <summary>
        /// Adds the system definition palette configuration content to the visual factory
        /// </summary>
        /// <param name="context">the command presentation context</param>
        /// <returns>a disposable object</returns>
        public static IDisposable AddSystemDefinitionConfigurationContent(this ICommandPresentationContext context)
        {
            // A root builder is registered under the private keyword.
            // GetSystemDefinitionConfigurationContent looks it up by that same instance, and the
            // returned disposable removes the registration.
            return context.AddRootContentBuilder(new RootCommandContentBuilder { Command = _systemDefinitionPaletteContentKeyword });
        }

        /// <summary>
        /// Gets the system definition configuration content
        /// </summary>
        /// <param name="context">the command visual factory context</param>
        /// <returns>The visual layout command content</returns>
        public static VisualLayoutCommandContent GetSystemDefinitionConfigurationContent(this CommandVisualFactoryContext context)
        {
            // Returns null when no builder was added. PopulateVisuals then leaves the panel empty.
            return context.CommandContents.OfType<VisualLayoutCommandContent>().FirstOrDefault(item => item.Command == _systemDefinitionPaletteContentKeyword);
        }

        /// <summary>
        /// Creates the palette configuration view model.
        /// </summary>
        /// <param name="baseNodeType">Type of the base node.</param>
        /// <param name="host">The composition host.</param>
        /// <returns>Returns the view model for the node, if any.</returns>
        public static SystemDefinitionPaletteElementViewModel CreatePaletteConfigurationViewModel(this BaseNodeType baseNodeType, ICompositionHost host)
        {
            // The node may be null, and then the parent is null too. In that case the generic view
            // model is returned.
            var node = baseNodeType.CreateBaseNodeFromSystemStorageNode();
            var parent = node?.GetParent();

            // The first matching type test wins. Any other node type falls through to the generic
            // view model.
            if (node is UserChannelsFolder)
            {
                return new UserChannelsFolderPaletteViewModel(node, parent, host);
            }

            if (node is AliasFolder)
            {
                return new AliasFolderPaletteViewModel(node, parent, host);
            }
            
            if (node is Alias)
            {
                return new AliasPaletteViewModel(node, parent, host);
            }

            if (node is UserChannel)
            {
                return new UserChannelPaletteViewModel(node, parent, host);
            }

            return new SystemDefinitionPaletteElementViewModel(node, parent, host);
        }

        /// <summary>
        /// This private keyword will be used to define System Definition Palette Configuration Contents, at Root. This is mainly used for insertion purpose.
        /// </summary>
        private static readonly ICommandEx _systemDefinitionPaletteContentKeyword = new ShellRelayCommand { UniqueId = "SystemDefinitionPaletteConfigurationControl" };
    }
}
