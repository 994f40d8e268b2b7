using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.VeriStand.Application;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemDefinitionAPI;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    ///     ViewModel for the Palette item used for creating multiple new User Channels.
    /// </summary>
    public class MultipleUserChannelsPaletteViewModel : UserChannelPaletteViewModel
    {
        // index replacement marker for names
        internal const string IndexMarker = "%d";

        // wording for default name
        internal const string DefaultName = "User Channel " + IndexMarker;

        /// <summary>
        ///     Gets the command to configure the number of User Channels to create.
        /// </summary>
        public static readonly ICommandEx ConfigureNumberOfChannels = new ShellSelectionRelayCommand(ExecuteConfigureNumberOfChannels, CanConfigureNumberOfChannels)
        {
            LabelTitle = LocalizedStrings.SystemDefinitionPalette_Configuration_NumberOfChannels,
            UniqueId = "http://www.ni.com/VeriStand.SystemDefinitionPalette:ConfigureNumberOfChannels",
            Weight = 0.1
        };

        /// <summary>
        /// Gets the command to configure the starting index of new User Channels.
        /// </summary>
        public static readonly ICommandEx ConfigureStartingIndex = new ShellSelectionRelayCommand(ExecuteConfigureStartingIndex, CanConfigureStartingIndex)
                                                            {
                                                                LabelTitle = LocalizedStrings.SystemDefinitionPalette_Configuration_StartingIndex,
                                                                UniqueId = "http://www.ni.com/VeriStand.SystemDefinitionPalette:ConfigureStartingIndex",
                                                                Weight = ConfigureNameWeight + 0.01
                                                            };

        /// <summary>
        /// One channel starting at index 0 by default.
        /// </summary>
        private int _numberOfChannels = 1;
        private int _startingIndex;

        /// <summary>
        ///     The number of new User Channels to create.
        /// </summary>
        public int ConfiguredNumberOfChannels
        {
            get
            {
                return _numberOfChannels;
            }

            set
            {
                // Notification fires only on a real change.
                if (value != _numberOfChannels)
                {
                    _numberOfChannels = value;
                    NotifyPropertyChanged("ConfiguredNumberOfChannels");
                }
            }
        }

        /// <summary>
        /// The index of the first new User Channel to create.
        /// </summary>
        public int ConfiguredStartingIndex
        {
            get
            {
                return _startingIndex;
            }

            set
            {
                if (value != _startingIndex)
                {
                    _startingIndex = value;
                    NotifyPropertyChanged("ConfiguredStartingIndex");
                }
            }
        }

        /// <summary>
        /// The default name should include the index replacement marker.
        /// </summary>
        protected internal override string DefaultNewElementName
        {
            get
            {
                return DefaultName;
            }
        }

        /// <summary>
        /// Creates a new instance of the MultipleUserChannelsPaletteViewModel class.
        /// </summary>
        /// <param name="parentBaseNode">The parent of the element.</param>
        /// <param name="host">The host of the ViewModel (should be VeriStand Engineering Workspace).</param>
        public MultipleUserChannelsPaletteViewModel(BaseNode parentBaseNode, ICompositionHost host)
            : base(null, parentBaseNode, host)
        {
        }

        private static void ExecuteConfigureNumberOfChannels(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host,
            DocumentEditSite site)
        {
            // First() throws unless the selection holds a MultipleUserChannelsPaletteViewModel.
            // These commands require this palette item to be selected.
            var vm = selection.OfType<MultipleUserChannelsPaletteViewModel>().First();

            // The text box limits this value to 1..1000.
            vm.ConfiguredNumberOfChannels = (int)ValueCommandParameter.GetValue(parameter);
        }

        private static bool CanConfigureNumberOfChannels(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host,
            DocumentEditSite site)
        {
            var vm = selection.OfType<MultipleUserChannelsPaletteViewModel>().First();
            // CanExecute also writes the current value into the parameter so the text box shows
            // it.
            ValueCommandParameter.SetValue(parameter, vm.ConfiguredNumberOfChannels);

            return host.CanEditActiveSystemDefinition();
        }

        private static void ExecuteConfigureStartingIndex(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host,
            DocumentEditSite site)
        {
            var vm = selection.OfType<MultipleUserChannelsPaletteViewModel>().First();

            vm.ConfiguredStartingIndex = (int)ValueCommandParameter.GetValue(parameter);
        }

        private static bool CanConfigureStartingIndex(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host,
            DocumentEditSite site)
        {
            var vm = selection.OfType<MultipleUserChannelsPaletteViewModel>().First();
            ValueCommandParameter.SetValue(parameter, vm.ConfiguredStartingIndex);

            return host.CanEditActiveSystemDefinition();
        }

        /// <inheritdoc/>
        protected override BaseNode CreateModel()
        {
            // Only the first channel, at the starting index, is built here.
            // ApplyConfigurationToModel adds the rest.
            return new UserChannel(GetConfiguredUserChannelNameAtIndex(ParentBaseNode, ConfiguredStartingIndex),
                                    ConfiguredDescription,
                                    ConfiguredUnits,
                                    ConfiguredInitialValue);
        }

        /// <inheritdoc/>
        protected override ISet<BaseNode> ApplyConfigurationToModel(BaseNode model, bool isNewModel, NationalInstruments.SourceModel.Element forWho)
        {
            var updatedObjects = base.ApplyConfigurationToModel(model, isNewModel, forWho);

            // create the new User Channels
            int iStart = ConfiguredStartingIndex + 1;
            // With start 3 and count 4, the loop runs over 4..6, and together with CreateModel's
            // index 3 that makes four channels. With a count of 1, iEnd equals the start and the
            // loop does not run.
            int iEnd = ConfiguredStartingIndex + ConfiguredNumberOfChannels - 1;

            for (int i = iStart; i <= iEnd; i++)
            {
                // Index i is only the desired one. If its name is taken, the next free index is
                // used.
                var uc = new UserChannel(GetConfiguredUserChannelNameAtIndex(ParentBaseNode, i),
                    ConfiguredDescription,
                    ConfiguredUnits,
                    ConfiguredInitialValue);
                forWho.EnlistBaseNodeAdd(ParentBaseNode, uc);
                updatedObjects.Add(uc);
            }

            return updatedObjects;
        }

        /// <summary>
        /// Gets the configured (if any) name and applies it to a starting index, either replacing the index or appending if not provided.
        /// </summary>
        /// <param name="parent">The parent node where the name must be unique.</param>
        /// <param name="index">The starting index.</param>
        /// <returns>A name that includes the index and is unique.</returns>
        private string GetConfiguredUserChannelNameAtIndex(BaseNode parent, int index)
        {
            // A configured name is sanitized first. An empty name falls back to "User Channel %d".
            string namePattern = !string.IsNullOrEmpty(ConfiguredName) ? VeriStandHelper.SanitizeNodeName(ConfiguredName) : DefaultNewElementName;

            return GetUniqueNameForDesiredIndex(parent, namePattern, index);
        }

        /// <summary>
        /// Computes the name for the starting index which is unique. This is the first available index that does not conflict with an existing child node.
        /// </summary>
        /// <param name="parent">The parent node where the name must be unique.</param>
        /// <param name="namePattern">The pattern for the name, possibly containing an index replacement marker.</param>
        /// <param name="desiredIndex">The desired index for the name.</param>
        /// <returns>A name using the desired index, or the next available index if a conflict exists.</returns>
        private string GetUniqueNameForDesiredIndex(BaseNode parent, string namePattern, int desiredIndex)
        {
            // The loop stops at the first index whose name is not already a child name. For
            // example, if "User Channel 2" exists and 2 is desired, the result is "User Channel
            // 3".
            var currentChildNames = parent.GetChildren().Select(n => n.Name).ToHashSet();

            int tryIndex = desiredIndex;
            string uniqueName = null;

            while (uniqueName == null)
            {
                // Check if this name is unique.
                string tryName = GetNameForIndex(namePattern, tryIndex);

                if (!currentChildNames.Contains(tryName))
                {
                    uniqueName = tryName;
                }

                tryIndex++;
            }

            return uniqueName;
        }

        /// <summary>
        /// Apply the provided index onto a name pattern which may optionally contain an index replacement marker.
        /// </summary>
        /// <param name="namePattern">The pattern for the name, possibly containing an index replacement marker.</param>
        /// <param name="index">The desired index.</param>
        /// <returns>The provided pattern, with the desired index.</returns>
        private string GetNameForIndex(string namePattern, int index)
        {
            // Invariant culture keeps the digits in names the same regardless of locale.
            string indexStr = index.ToString(CultureInfo.InvariantCulture);

            // A pattern without the marker gets the index appended after a space, so "Sensor" with
            // 5 becomes "Sensor 5". Otherwise every "%d" is replaced, so "Ch%d_x" becomes "Ch5_x".
            if (!namePattern.Contains(IndexMarker))
            {
                return namePattern + " " + indexStr;
            }

            return namePattern.Replace(IndexMarker, indexStr);
        }

        /// <inheritdoc/>
        public override void CreateCommandContent(ICommandPresentationContext context)
        {
            base.CreateCommandContent(context);

            using (context.AddSystemDefinitionConfigurationContent())
            {
                // Between 1 and 1000 channels per placement. The starting index may range from 0
                // to 1000000.
                context.Add(ConfigureNumberOfChannels, new NumericTextBoxFactory(NationalInstruments.DataTypes.NITypes.Int32, Controls.Range.Create(1, 1000)));
                context.Add(ConfigureStartingIndex, new NumericTextBoxFactory(NationalInstruments.DataTypes.NITypes.Int32, Controls.Range.Create(0, 1000000)));
            }
        }
    }
}
