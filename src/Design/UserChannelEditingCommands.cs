/*
 * Provides the shell commands that edit, create and delete user channel nodes from the system
 * definition palette. The four editing commands come in pairs. The Can handler finds the first
 * selected palette element's node, copies its current value into the command parameter's text, and
 * enables the command only when a suitable node exists. The On handler reads the edited text back
 * and writes it to the node only when it differs. The create and delete commands instead receive
 * their target section or node list through the command parameter. The create commands show a
 * dialog before adding new nodes in one batch.
 */
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Shell;
using System.Linq;
using System.Collections.Generic;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.DataTypes;
using NationalInstruments.VeriStand.SystemStorage;
using System;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.Design;
using System.Globalization;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Extends the user channel editing capabilites of the palette control so the user channel properties can be edited in the 
    /// configuration pane and new folders and user channels can be created.
    /// </summary>
    public static class UserChannelCommands
    {
        #region Fields

        /// <summary>
        /// Shared prefix for every command's UniqueId; each command appends a colon and its own
        /// suffix so the IDs stay distinct.
        /// </summary>
        private const string UniqueIdBase = "http://www.ni.com/VeriStand.UserChannels";

        /// <summary>
        /// Edits the name of the user channels persisted in the System Definition Storage.
        /// </summary>
        public static readonly ICommandEx Name = new ShellSelectionRelayCommand(OnEditName, CanEditName)
        {
            LabelTitle = "Name",
            UniqueId = UniqueIdBase + ":Name",
            SupportsMultipleSelection = false
        };

        /// <summary>
        /// Edits the Description of the user channels peristed in the System Definition Storage.
        /// </summary>
        public static readonly ICommandEx Description = new ShellSelectionRelayCommand(OnEditDescription, CanEditDescription)
        {
            LabelTitle = "Description",
            UniqueId = UniqueIdBase + ":Description",
            SupportsMultipleSelection = false
        };

        /// <summary>
        /// Edits the units of the user channels peristed in the System Definition Storage.
        /// </summary>
        public static readonly ICommandEx Units = new ShellSelectionRelayCommand(OnEditUnits, CanEditUnits)
        {
            LabelTitle = "Units",
            UniqueId = UniqueIdBase + ":Units",
            SupportsMultipleSelection = false
        };

        /// <summary>
        /// Edits the default value of the user channels persisted in the System Definition Storage.
        /// </summary>
        public static readonly ICommandEx DefaultValue = new ShellSelectionRelayCommand(OnEditDefaultValue, CanEditDefaultValue)
        {
            LabelTitle = "Default value",
            UniqueId = UniqueIdBase + ":DefaultValue",
            SupportsMultipleSelection = false
        };

        /// <summary>
        /// Create a folder for the user channel folders persited in the System Definition Storage.
        /// </summary>
        public static readonly ICommandEx CreateFolder = new ShellRelayCommand(OnCreateFolder)
        {
            LabelTitle = "New folder",
            UniqueId = UniqueIdBase + ":CreateFolder",
        };

        /// <summary>
        /// Create a channel the user channel folders persisted in the System Definition Storage.
        /// </summary>
        public static readonly ICommandEx CreateUserChannel = new ShellRelayCommand(OnCreateUserChannel)
        {
            LabelTitle = "New user channel",
            UniqueId = UniqueIdBase + ":CreateChannel",
        };

        /// <summary>
        /// Delete the user channels or user channel folders persisted in the System Definition Storage.
        /// </summary>
        public static readonly ICommandEx Delete = new ShellRelayCommand(OnDelete)
        {
            LabelTitle = "Delete",
            UniqueId = UniqueIdBase + ":Delete",
        };
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no palette node is selected, and skips the write when the text is
        /// unchanged. That way, committing the same name again never alters it.
        /// </summary>
        private static void OnEditName(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var node = GetBaseNodeFromFirstSelection(selection);
            if (node == null)
            {
                return;
            }

            var newName = parameter.GetText();
            if (node.Name != newName)
            {
                node.GetParent(out var parent);
                // The typed name goes through FindUniqueNameForChild with the node's parent before
                // it is assigned, rather than being stored verbatim.
                node.Name = VeriStandHelper.FindUniqueNameForChild(parent, newName, true);
            }
        }

        /// <summary>
        /// Serves both to fill the text box and to enable it. With no node, the box shows an empty
        /// string and the command is disabled.
        /// </summary>
        private static bool CanEditName(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var node = GetBaseNodeFromFirstSelection(selection);
            parameter.SetText(node?.Name ?? string.Empty);
            return node != null;
        }

        private static void OnEditDescription(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var node = GetBaseNodeFromFirstSelection(selection);
            if (node == null)
            {
                return;
            }

            var newValue = parameter.GetText();
            if (node.Description != newValue)
            {
                node.Description = newValue;
            }
        }

        private static bool CanEditDescription(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var node = GetBaseNodeFromFirstSelection(selection);
            parameter.SetText(node?.Description ?? string.Empty);
            return node != null;
        }

        private static void OnEditUnits(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // Only channel nodes carry units, so a selected folder or any other node type makes
            // this a no-op.
            if (!(GetBaseNodeFromFirstSelection(selection) is ChannelType userChannel))
            {
                return;
            }

            var newValue = parameter.GetText();
            if (userChannel.Units != newValue)
            {
                userChannel.Units = newValue;
            }
        }

        private static bool CanEditUnits(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The cast limits the Units field to channel nodes; any other node disables it and
            // shows an empty string.
            var node = GetBaseNodeFromFirstSelection(selection) as ChannelType;
            parameter.SetText(node?.Units ?? string.Empty);
            return node != null;
        }

        private static void OnEditDefaultValue(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            if (!(GetBaseNodeFromFirstSelection(selection) is ChannelType userChannel))
            {
                return;
            }

            // Parsing runs inside the try so that malformed text is dropped silently rather than
            // raising out of the command.
            try
            {
                var newValues = ParseDefaultValue(parameter.GetText());
                if (userChannel.DefaultValue != newValues)
                {
                    userChannel.DefaultValue = newValues;
                }
            }
            catch (Exception exception) when (exception is ArgumentNullException || exception is FormatException || exception is OverflowException)
            {
                // Input that cannot be parsed leaves the existing default value unchanged.
            }
        }

        /// <summary>
        /// Splits on spaces, commas and semicolons, drops empty pieces and parses each piece with
        /// the invariant culture. For example, "1, 2;3.5" gives {1, 2, 3.5}, and "1,5" gives {1,
        /// 5}, not 1.5. When nothing remains, DefaultIfEmpty supplies one empty string, which
        /// double.Parse rejects with a FormatException. As a result, blank input is caught by the
        /// caller and never stores an empty array.
        /// </summary>
        internal static double[] ParseDefaultValue(string defaultValue) => defaultValue.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).DefaultIfEmpty(string.Empty).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();

        private static bool CanEditDefaultValue(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var userChannel = GetBaseNodeFromFirstSelection(selection) as ChannelType;
            // Joins the values with single spaces in the invariant culture, so the shown text
            // parses back through ParseDefaultValue. For example, {1, 2.5} is shown as "1 2.5".
            // "0" is shown when no channel is selected.
            parameter.SetText(userChannel != null ? string.Join(" ", userChannel.DefaultValue.Select(value => value.ToString(CultureInfo.InvariantCulture))) : "0");
            return userChannel != null;
        }

        /// <summary>
        /// The target section arrives as the command parameter. Any other parameter type makes the
        /// command do nothing.
        /// </summary>
        private static void OnCreateFolder(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            // The setting of the palette parameter is done in the shared logic in the command provider.
            if (!(parameter.Parameter is SectionType section))
            {
                return;
            }

            const string defaultText = "New Folder";
            var verify = new TwoButtonTextBoxDialog("New User Channel Folder", "Name of new folder", defaultText, defaultText);
            var result = verify.ShowDialog();
            // ShowDialog returns a nullable result, so both a null result and false (cancel) leave
            // the section unchanged.
            if (result.HasValue && result.Value == true)
            {
                // The dialog text is passed through the section's FindUniqueNameForChild before
                // the folder is built.
                var folderName = section.FindUniqueNameForChild(verify.Text);
                // AddMultipleSectionType takes an array by reference, so the single new folder's
                // node is wrapped in a one-element array.
                var folders = new[]
                {
                    (SectionType)new UserChannelsFolder(folderName, string.Empty).BaseNodeType
                };
                section.AddMultipleSectionType(ref folders, default(DuplicateOp));
            }
        }

        /// <summary>
        /// Works like OnCreateFolder: the section comes from the parameter, and nothing is added
        /// unless the dialog returns true.
        /// </summary>
        private static void OnCreateUserChannel(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var section = parameter.Parameter as SectionType;
            if (section == null)
            {
                return;
            }

            var provider = new CreateUserChannelsDialog();
            var result = provider.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // The dialog's channel count is cast to int; every other dialog value is passed
                // through unchanged to each created channel.
                AddUserChannels(section, (int)provider.NumberOfChannels, provider.BaseName, provider.Description, provider.Units, provider.DefaultValue);
            }
        }

        /// <summary>
        /// Builds count channels sharing one description, unit and default value, then adds them to
        /// the parent in a single AddMultipleChannelType call. A count of zero adds an empty array.
        /// A negative count throws when the array is allocated.
        /// </summary>
        internal static void AddUserChannels(SectionType parent, int count, string name, string description, string units, double value)
        {
            var userChannels = new ChannelType[count];
            // All names are requested up front from the parent in one call and materialized so
            // they can be indexed by position in the loop.
            var uniqueNames = parent.FindUniqueNamesForChildren(name, count).ToArray();
            for (var i = 0; i < count; ++i)
            {
                var userChannel = new UserChannel(uniqueNames[i], description, units, value);
                userChannels[i] = userChannel.BaseNodeType as ChannelType;
            }

            parent.AddMultipleChannelType(ref userChannels, default(DuplicateOp));
        }

        /// <summary>
        /// Expects the parameter to be a sequence of storage nodes. Null, another type, or an empty
        /// sequence does nothing.
        /// </summary>
        private static void OnDelete(ICommandParameter parameter, ICompositionHost host, DocumentEditSite site)
        {
            var nodesToDelete = parameter.Parameter as IEnumerable<NationalInstruments.VeriStand.SystemStorage.BaseNodeType>;
            if (nodesToDelete == null || !nodesToDelete.Any())
            {
                return;
            }

            // Copies the sequence first, so removing nodes cannot change the enumeration in
            // progress.
            foreach (var node in nodesToDelete.ToList())
            {
                node.RemoveNode();
            }
        }

        /// <summary>
        /// Looks only at the first selected item, matching the editing commands' single-selection
        /// setting. It returns null when the selection is empty, the item is not a palette element
        /// view model, or the element has no model.
        /// </summary>
        private static NationalInstruments.VeriStand.SystemStorage.BaseNodeType GetBaseNodeFromFirstSelection(IEnumerable<IViewModel> selection)
            => (selection.FirstOrDefault() as SystemDefinitionPaletteElementViewModel)?.Model?.BaseNodeType;

        #endregion
    }
}
