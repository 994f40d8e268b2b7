/*
 * View model for a mapping diagram wire, deciding which parts of it render as broken and how
 * deletion, tooltip, context menu and configuration pane behave. Broken state combines the base
 * checks with mapping checks from WireChecker: removed-content terminals, nodes no longer
 * connected to the system definition, and disconnected or non-writable channels. Render builds a
 * set of broken terminals before base rendering, so the per-joint IsTerminalBroken calls read a
 * HashSet instead of rerunning the WireChecker queries, and clears it afterwards. Whole-wire
 * selection is suppressed, so selection and deletion work on segments and branches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NationalInstruments.Controls.Shell;
using NationalInstruments.CommonModel;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Shell;
using NationalInstruments.PanelCommon;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.SourceModel;
using NationalInstruments.VeriStand.SourceModel.Mapping;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using LabVIEWBrushes = NationalInstruments.Controls.LabVIEWBrushes;
using MenuItem = System.Windows.Controls.MenuItem;
using System.Text;
using System.Globalization;
using NationalInstruments.Composition;
using NationalInstruments.SourceModel.Persistence;
using TraceLevel = System.Diagnostics.TraceLevel;
using NationalInstruments.Linking;
using NationalInstruments.VeriStand.ClientAPI;
using Diagram = NationalInstruments.Controls.Shell.Diagram;
using EditSelectionMode = NationalInstruments.Controls.Shell.EditSelectionMode;
using DataSocketImplementation = NationalInstruments.VeriStand.Implementation.DataSocketImplementation;

namespace NationalInstruments.VeriStand.Design.Mapping
{
	public class MappingDiagramWireViewModel : WireViewModel
	{
		/// <summary>
		/// Non-null only while Render runs; outside it IsTerminalBroken computes each answer
		/// directly.
		/// </summary>
		private HashSet<MappingDiagramNodeTerminal> _cachedBrokenTerminals;

		public MappingDiagramWireViewModel(Wire element) : base(element)
		{
		}

		public override void CustomizeMessageVisual(MessageRenderData data)
		{
			base.CustomizeMessageVisual(data);

			if (data.Severity == MessageSeverity.Information)
			{
				data.VectorSource =
							NineGridParsing.LoadVectorImage(typeof(VeriStandResourceKey), "Resources/InformationBubbleWire.xml");
			}
		}

		public override void Delete(IDeleteContext context)
		{
			// Deleting a wire that is no longer alive is ignored. In segment mode each selected
			// segment is expanded to its whole branch, and the replacement of the wire by the
			// deletion result is recorded on its ReplaceMultipleTag.
			if (Wire.State == ElementState.Alive)
			{
				if (SelectionMode == WireSelectionMode.Segment)
				{
					var segmentsToRemove = new List<WireSegment>();
					foreach (var segment in SelectedSegments)
					{
						segmentsToRemove.AddRange(Wire.GetBranchWithSegment(segment));
					}

					var replaceMultipleTag = ReplaceMultipleTag.FindOrCreate(Wire);

					var deletionResult = Wire.DeleteSegments(segmentsToRemove, Wire.GetWiringBehavior());

					replaceMultipleTag.RegisterReplacement(Wire, deletionResult);

					ClearSelection(false);
				}
				else
				{
					base.Delete(context);
				}
			}
		}

		public override void RemoveBrokenSegments()
		{
			// When the wire-level hint is not None, the base removal handles it. Otherwise at
			// least one output terminal is sound, so only branches containing a broken joint pair
			// are deleted.
			if(BrokenAreaRenderHint != BrokenAreaHint.None)
			{
				base.RemoveBrokenSegments();
				return;
			}

			HashSet<WireSegment> segmentsToRemove = new HashSet<WireSegment>();
			// Pairs without a Previous joint are skipped, and the HashSet drops segments shared by
			// branches found from several pairs.
			foreach (var pair in Wire.WalkJoints().Where(pair => pair.Previous != null))
			{
				if (IsPairBroken(pair))
				{
					segmentsToRemove.AddRange(Wire.GetBranchWithSegment(new WireSegment(pair.Previous, pair.Current)));
				}
			}

			Wire.DeleteSegments(segmentsToRemove.ToList(), Wire.GetWiringBehavior());
		}

		public override string GetToolTipText()
		{
			var toolTipBuilder = new StringBuilder();

			// The first tooltip line is the name of the mapping terminal the source connects to,
			// or an empty line when there is none.
			var terminal = ((Terminal)Wire.SourceTerminal)?.ConnectedTerminal as MappingDiagramNodeTerminal;
			toolTipBuilder.AppendLine(terminal?.Name ?? string.Empty);

			return toolTipBuilder.AppendMessages(Wire);
		}

		public override bool CanRebind(Element newElement)
		{
			// Wires have no understanding of their element rules.
			return false;
		}

		protected override IEnumerable<IMessage> ConnectedTerminalErrorMessages {
			get
			{
				// Only Error-severity messages of the connected terminals count, not warnings or
				// information.
				return ConnectedTerminals.Values.SelectMany(t => t.GetMessages().Where(m => m.Severity == MessageSeverity.Error));
			}
		}

		protected override WireRenderInfoEnumerable OuterWireRenderData
		{
			get
			{
				var view = (WireControl) (FrameworkElement) View;
				// The outer stroke uses the control's background, or white when the background is
				// null.
				return WireRenderInfoEnumerable.FromBrush(view.Background ?? Brushes.White, view.OuterWireStrokeThickness);
			}
		}

		protected override BrokenAreaHint BrokenAreaRenderHint
		{
			get
			{
				// The whole wire is broken when no input, or no output, reaches a mapping terminal
				// on a node connected to the system definition.
				if (AreAllSourceNodesOrAllDestinationNodesRemoved())
				{
					return BrokenAreaHint.AllBroken;
				}
				bool hasRemovedContentTerminal = Wire.ConnectedWireableTerminals.Any(t => ((MappingDiagramNodeTerminal)t).IsRemovedContent);
				bool hasDisconnectedDestinationTerminals = WireChecker.HasDisconnectedDestinationTerminals(Wire);
				bool hasDisconnectedSourceChannels = WireChecker.GetDisconnectedSourceChannels(Wire).Any();
				bool hasNonWritableDestinationChannels = WireChecker.GetNonWritableDestinationChannels(Wire).Any();

				// Without any of the four mapping problems, the base hint decides.
				if (!hasRemovedContentTerminal && !hasDisconnectedDestinationTerminals && !hasDisconnectedSourceChannels && !hasNonWritableDestinationChannels)
				{
					return base.BrokenAreaRenderHint;
				}

				// If any output reaches a mapping terminal that is not broken, the wire-level hint
				// is None and breakage is drawn per pair instead; otherwise the whole wire is
				// broken.
				if (Wire.OutputTerminals.Select(t => t.ConnectedWireableTerminal).OfType<MappingDiagramNodeTerminal>().Any(t => !IsTerminalBroken(t)))
				{
					return BrokenAreaHint.None;
				}

				return BrokenAreaHint.AllBroken;
			}
		}

		/// <summary>
		/// Holds the hint used by the most recent Render.
		/// </summary>
		internal BrokenAreaHint MostRecentlyDrawnWireVisual { get; private set; }

		public override void AddToSelection(ElementSelection selection)
		{
			// Do nothing to prevent wires from being selected. This makes double clicking go straight to branch selection.
		}

		private bool AreAllSourceNodesOrAllDestinationNodesRemoved()
		{
			// An empty input or output list makes All true, so such a wire counts as having all of
			// that side removed.
			return Wire.InputTerminals.All(t => !(t.ConnectedTerminal is MappingDiagramNodeTerminal terminal && terminal.Node.IsConnectedToSystemDefinition))
				   || Wire.OutputTerminals.All(t => !(t.ConnectedTerminal is MappingDiagramNodeTerminal terminal && terminal.Node.IsConnectedToSystemDefinition));
		}

		internal BrokenAreaHint BrokenAreaRenderHintValue => BrokenAreaRenderHint;
		internal bool IsPairBrokenInternal(AdjacentOrderedPair<WireJoint> pair) => IsPairBroken(pair);
		/// <summary>
		/// A pair is broken if the base rules say so or if its run of joints leads to a broken
		/// terminal.
		/// </summary>
		protected override bool IsPairBroken(AdjacentOrderedPair<WireJoint> pair) => base.IsPairBroken(pair) || IsWireBranchBroken(pair);

		private bool IsWireBranchBroken(AdjacentOrderedPair<WireJoint> pair)
		{
			// Start broken wire validation from the wire points (use case is user connected a combined bus/array output to a mapping terminal that does not match the unbundled data type).
			if (pair.Current.AdjacentJoints.HasExactly(2))
			{
				foreach (var adjacentJointIn in pair.Current.AdjacentJoints)
				{
					if (IsWireBranchBroken(pair.Current, adjacentJointIn))
					{
						return true;
					}
				}

				return false;
			}

			return IsWireJointTerminalBroken(pair.Current) || IsWireBranchBroken(pair.Current, pair.Previous);
		}

		private bool IsWireBranchBroken(WireJoint previous, WireJoint joint)
		{
			// The walk follows the neighbour that is not previous. It ends at a terminating joint,
			// taking that terminal's state, or at a joint without exactly two neighbours, which
			// counts as not broken.
			if (joint.Terminating)
			{
				return IsWireJointTerminalBroken(joint);
			}

			if (!joint.AdjacentJoints.HasExactly(2))
			{
				return false;
			}

			return IsWireBranchBroken(joint, joint.AdjacentJoints.Except(new[] {previous}).First());
		}

		private bool IsWireJointTerminalBroken(WireJoint joint)
		{
			return joint.Terminating && IsTerminalBroken((MappingDiagramNodeTerminal)joint.Terminal.ConnectedWireableTerminal);
		}

		private bool IsTerminalBroken(MappingDiagramNodeTerminal terminal)
		{
			// During Render the cached set answers instead of the WireChecker queries below.
			if (_cachedBrokenTerminals != null)
			{
				return _cachedBrokenTerminals.Contains(terminal);
			}

			// Inputs of calculated channels use a dedicated disconnected check rather than the
			// channel rules.
			if (terminal.Node is NationalInstruments.VeriStand.SourceModel.Mapping.CalculatedChannel && terminal.IsInput())
			{
				return WireChecker.IsDisconnectedCalculatedChannelInputTerminal(Wire, terminal);
			}

			if (terminal.IsRemovedContent)
			{
				return true;
			}

			var missingOrInvalidMappings = WireChecker.GetDisconnectedDestinationChannels(Wire)
													  .Concat(WireChecker.GetNonWritableDestinationChannels(Wire))
													  .Concat(WireChecker.GetDisconnectedSourceChannels(Wire))
													  .ToHashSet();

			// The terminal is broken only when every IChannel base node is missing or invalid.
			// With 3 channels of which 2 are disconnected it is not broken, and a terminal with no
			// channel base nodes counts as broken.
			return terminal.BaseNodes.OfType<IChannel>().All(node => missingOrInvalidMappings.Contains(node));
		}

		public override void CreateCommandContent(ICommandPresentationContext context)
		{
			// The header content and the mapping wire comment editor fill the configuration pane.
			using (context.AddConfigurationPaneHeaderContent())
			{
				this.AddConfigurationPanelHeaderContent(context);
			}

			using (context.AddConfigurationPaneContent())
			{
				context.AddMappingWireCommentEditor();
			}
		}

		protected override void OnCreateContextMenu(CreateContextMenuRoutedEventArgs args)
		{
			base.OnCreateContextMenu(args);

			VeriStandCommands.AddClearNewContentInformationCommand(args);
			VeriStandCommands.AddFindInErrorsAndWarningsCommand(args);

			// Removing unmapped channels is offered only for a partially removed bundle.
			if (Wire.IsPartiallyRemovedBundle())
			{
				args.Add(SetLabelForBundleDescriptor(VeriStandCommands.RemoveUnmappedChannelsCommand));
			}
		}

		public override void ModelPropertyChanged(Element modelElement, string propertyName, TransactionItem transactionItem)
		{
			base.ModelPropertyChanged(modelElement, propertyName, transactionItem);

			if (propertyName == "DataType")
			{
				NotifyPropertyChanged("DataType");
			}
			else if (modelElement is MappingDiagramNodeTerminal && propertyName == "IsRemovedContent")
			{
				// A terminal gaining or losing removed-content status changes the broken
				// rendering, so the wire redraws.
				InvalidateRender();
			}
		}

		protected override void NotifyPropertyChanged(string name)
		{
			base.NotifyPropertyChanged(name);
			if (name == "DataType")
			{
				// A DataType change also refreshes the command content, so the configuration pane
				// reflects the new type.
				EditSite.RefreshCommandContent();
			}
		}

		public override void Render(DrawingContext drawingContext)
		{
			// The hint is computed before the cache is built, so it uses uncached answers. The
			// cache is cleared after base rendering so later calls outside Render compute fresh.
			MostRecentlyDrawnWireVisual = BrokenAreaRenderHintValue;
			CacheWireRenderData();
			base.Render(drawingContext);
			ClearWireRenderDataCache();
		}

		private void ClearWireRenderDataCache()
		{
			_cachedBrokenTerminals = null;
		}

		private void CacheWireRenderData()
		{
			ClearWireRenderDataCache();
			// The list is computed while the cache is null. If the empty set were assigned first,
			// IsTerminalBroken would read it and report nothing as broken.
			var brokenTerminals = Wire.ConnectedWireableTerminals.OfType<MappingDiagramNodeTerminal>().Where(t => IsTerminalBroken(t)).ToList();
			_cachedBrokenTerminals = new HashSet<MappingDiagramNodeTerminal>();
			_cachedBrokenTerminals.AddRange(brokenTerminals);
		}

		private ShellCommandInstance SetLabelForBundleDescriptor(ICommandEx command)
		{
			var partiallyRemovedChannelsCount = Wire.GetUnmappedAndRemovedChannels().Count();
			// The label includes the count of unmapped and removed channels the command would
			// remove.
			var label = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.MappingDiagram_RemoveNumberUnmappedFromBundle, partiallyRemovedChannelsCount);
			return command.SetLabelTitle(label);
		}
	}
}
