/*
 * View model for one terminal on a mapping diagram node. It casts the base node, parent view model
 * and element to their mapping types, and derives display state from the terminal. That state is a
 * half-opacity text brush for removed content, a glyph for the highest-severity message, a tooltip
 * of channel paths, and context menu entries that depend on the node kind. The static
 * SwapTerminalCommand pairs with SwapListViewTerminals, which rebinds the terminal or adds a new
 * one, then exchanges the vertical positions of the two terminals, all inside one transaction.
 */
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.PanelCommon;
using NationalInstruments.SourceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using NationalInstruments.CommonModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using ICommand = System.Windows.Input.ICommand;
using System.Windows.Controls;
using NationalInstruments.SourceModel.Persistence;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SystemStorage.Persistence;
using NationalInstruments.VeriStand.SystemDefinitionAPI.Interfaces;
using NationalInstruments.Linking;
using NationalInstruments.Composition;
using System.ComponentModel.Composition;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Implementation;
using NationalInstruments.VeriStand.Internal;
using NationalInstruments.Shell;
using System.Collections;
using System.Windows.Input;
using Diagram = NationalInstruments.Controls.Shell.Diagram;
using DragDrop = NationalInstruments.PanelCommon.DragDrop;

namespace NationalInstruments.VeriStand.Design.Mapping
{
	public class MappingDiagramNodeTerminalViewModel : NodeTerminalViewModel
	{
		public MappingDiagramNodeTerminalViewModel(MappingDiagramNodeTerminal terminal)
			: base(terminal)
		{
		}

		public new MappingDiagramNode Node
		{
			get
			{
				return (MappingDiagramNode)base.Node;
			}
		}

		public new MappingDiagramNodeViewModel ParentViewModel
		{
			get
			{
				return (MappingDiagramNodeViewModel)base.ParentViewModel;
			}
		}

		/// <summary>
		/// The cast throws if the element is not a MappingDiagramNodeTerminal, so every member
		/// below that reads Terminal relies on the constructor argument type.
		/// </summary>
		public new MappingDiagramNodeTerminal Terminal
		{
			get
			{
				return (MappingDiagramNodeTerminal)base.Element;
			}
		}

		/// <summary>
		/// Removed content is only shown as removed while the node is still connected to the system
		/// definition; on a disconnected node the terminal draws with the normal brush.
		/// </summary>
		internal bool RendersAsRemovedContent => Terminal.IsRemovedContent && Node.IsConnectedToSystemDefinition;

		public override Brush TextBrush
		{
			get
			{
				var brush = base.TextBrush;
				if (RendersAsRemovedContent)
				{
					// The faded brush is cloned from the base brush on first use and cached, so
					// later changes to the base brush do not reach it; it is frozen after its
					// opacity is set.
					if (_removedContentTextBrush == null)
					{
						_removedContentTextBrush = brush.Clone();
						_removedContentTextBrush.Opacity = 0.5;
						_removedContentTextBrush.FreezeIt();
					}

					brush = _removedContentTextBrush;
				}

				return brush;
			}
		}

		public override IEnumerable<NineGridData> Glyphs
		{
			get
			{
				// Only the single highest-severity message produces a glyph; with no messages the
				// severity is null and the sequence is empty.
				var firstSeverityMessage = Terminal.GetMessages().GetHighestSeverityMessage();

				switch (firstSeverityMessage?.Severity)
				{
					case MessageSeverity.Error:
						yield return new NineGridData
						{
							VectorSource = NineGridParsing.LoadVectorImage(typeof(VeriStandResourceKey), "Resources/PropertyNodeError.xml")
						};

						break;

					case MessageSeverity.Warning:
						yield return new NineGridData
						{
							VectorSource = NineGridParsing.LoadVectorImage(typeof(VeriStandResourceKey), "Resources/PropertyNodeWarning.xml")
						};

						break;

					case MessageSeverity.Information:
						yield return new NineGridData
						{
							VectorSource = NineGridParsing.LoadVectorImage(typeof(VeriStandResourceKey), "Resources/PropertyNodeInformation.xml")
						};

						break;
				}
			}
		}

		public override Direction Direction
		{
			get
			{
				// An Undefined direction falls back to Input, so an unset terminal lays out as an
				// input.
				return Terminal.Direction != Direction.Undefined
					? Terminal.Direction
					: Direction.Input;
			}
		}

		public override string ToolTip
		{
			get
			{
				var toolTipBuilder = new StringBuilder();

				// Calculated channels use the base tooltip, while other nodes with a base node
				// list their channel paths formatted against that base node. Bundles are prefixed
				// with the terminal name and a descriptor heading, and messages are appended in
				// every case.
				if (Terminal.Node is NationalInstruments.VeriStand.SourceModel.Mapping.CalculatedChannel)
				{
					toolTipBuilder.AppendLine(base.ToolTip);
				}
				else if (Terminal.Node?.BaseNode != null)
				{
					if (Terminal.IsBundle)
					{
						toolTipBuilder.AppendLine(Terminal.Name);
						toolTipBuilder.AppendLine($"{ParentViewModel.NodeTerminalsMenuItemDescriptor}:");
					}

					toolTipBuilder.AppendLine(Terminal.BaseNodes.Select(baseNode => baseNode.NodePath).FormatNamespacedChannelNames(Terminal.Node.BaseNode));
				}

				return toolTipBuilder.AppendMessages(Terminal, Terminal.Node);
			}
		}

		public override void OnCreateContextMenu(CreateContextMenuRoutedEventArgs args)
		{
			args.ViewModelSource = this;

			// The remove command for a broken terminal comes first and is set apart by a separator
			// from the rest of the menu.
			if (Terminal.IsRemovedContentOnValidNode)
			{
				args.Add(SetLabelForTerminalDescriptor(VeriStandCommands
						.RemoveBrokenTerminalCommand
						.SetParameter(Terminal)));

				VeriStandCommands.AddSeparatorForAddedOrRemovedContent(args);
			}

			// Expand and hide are withheld for calculated channel nodes; switch side is offered
			// for every node.
			if (!(Node is NationalInstruments.VeriStand.SourceModel.Mapping.CalculatedChannel))
			{
				args.Add(VeriStandCommands
						.ExpandTerminalCommand
						.SetParameter(Terminal));

				args.Add(SetLabelForTerminalDescriptor(VeriStandCommands
						.HideTerminalCommand
						.SetParameter(Terminal)));
			}

			args.Add(VeriStandCommands
					.SwitchTerminalSideCommand
					.SetParameter(Terminal));

			if (Node.CanRenameTerminal(Terminal))
			{
				// Rename takes this view model as its parameter, unlike the other commands, which
				// take the terminal.
				args.Add(SetLabelForTerminalDescriptor(VeriStandCommands
						.RenameTerminalCommand
						.SetParameter(this)));
			}

			var nodeViewModel = ParentViewModel;
			if (nodeViewModel?.IsShowPropertiesAvailable == true)
			{
				DocumentCommands.AddPropertiesCommandToContextMenu(args);
			}
		}

		private ShellCommandInstance SetLabelForTerminalDescriptor(ICommandEx command)
		{
			// Relabels the command with the parent node's descriptor for this terminal, so the
			// menu text names the kind of terminal.
			return VeriStandCommands.UpdateLabelTitle(command, ParentViewModel.GetTerminalMenuItemDescriptor(this));
		}

		public override IEnumerable<ICommandEx> SwitchCommands
		{
			get
			{
				if (HasSwappableItems())
				{
					yield return SwapTerminalCommand.SetParameter(Terminal);
				}
			}
		}

		private bool HasSwappableItems()
		{
			// Swap is offered when the node has more than one mapping terminal, or more descendant
			// channels than this terminal holds. For example, a terminal with 2 base nodes on a
			// node with 3 descendant channels can swap.
			return Node.MappingTerminals.HasMoreThan(1) || Node.GetDescendantChannels().HasMoreThan(Terminal.BaseNodes.Count());
		}

		#region Swap MappingDiagramTerminal to ListView
		public static readonly ICommandEx SwapTerminalCommand = new ShellRelayCommand();

		public static void SwapListViewTerminals(SwapItemsInfo info)
		{
			// A null request or one that swaps an item with itself does nothing. The target may be
			// either a terminal or a BaseNode, and the assert requires one of them.
			if (info != null && !ReferenceEquals(info.To, info.From))
			{
				var destinationTerminal = info.To as MappingDiagramNodeTerminal;
				var destinationNode = info.To as BaseNode;
				Log.Assert(1677120041u, destinationTerminal != null || destinationNode != null, "Must have a BaseNode or a terminal");

				var sourceTerminal = (MappingDiagramNodeTerminal)info.From;
				using (var transaction = sourceTerminal.TransactionManager.BeginTransaction("Change terminal", TransactionPurpose.User))
				{
					if (destinationNode != null)
					{
						// An unconnected source terminal is rebound in place to the new node. A
						// connected one keeps its wires, and a new terminal is added for the node
						// instead, which then takes part in the position swap.
						if (!sourceTerminal.Connected)
						{
							sourceTerminal.RemoveBaseNodes();
							sourceTerminal.Initialize(destinationNode.ToEnumerable(), destinationNode.GetDirectionHint());
						}
						else
						{
							destinationTerminal = sourceTerminal.Node.AddMappingTerminal(destinationNode, destinationNode.GetDirectionHint());
						}
					}

					if (destinationTerminal?.Rooted == true)
					{
						// Each terminal is moved to the other's hotspot Y, and the higher one is
						// moved first. For destination Y 10 and source Y 40, destination goes to
						// 40 and then source goes to 10.
						var helper = new NodeTerminalPositionHelper();
						var destinationTerminalHotspotYCoordinates = destinationTerminal.Hotspot.Y;
						var sourceTerminalHotspotYCoordinates = sourceTerminal.Hotspot.Y;
						if (destinationTerminalHotspotYCoordinates < sourceTerminalHotspotYCoordinates)
						{
							helper.AdjustTerminalPosition(destinationTerminal, sourceTerminalHotspotYCoordinates);
							helper.AdjustTerminalPosition(sourceTerminal, destinationTerminalHotspotYCoordinates);
						}

						else
						{
							helper.AdjustTerminalPosition(sourceTerminal, destinationTerminalHotspotYCoordinates);
							helper.AdjustTerminalPosition(destinationTerminal, sourceTerminalHotspotYCoordinates);
						}
					}

					// The rebind or add and both moves are committed as one user transaction named
					// Change terminal.
					transaction.Commit();
				}
			}
		}

		#endregion
		public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
		{
			base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

			// A model Name change is re-raised on this view model so bindings to its Name refresh.
			if (propertyName == "Name")
			{
				NotifyPropertyChanged("Name");
			}
		}

		public void HighlightMessageInErrorsAndWarningsPane()
		{
			VeriStandCommands.HighlightMessageOnElement(EditSite, Terminal);
		}
		internal IEnumerable<ValidationRule> NameValidationRules => ParentViewModel.GetTerminalNameValidationRules(this);

		private Brush _removedContentTextBrush;
	}
}
