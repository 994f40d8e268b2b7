using System;
using NationalInstruments.Core;
using NationalInstruments.Design;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ClientAPI;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.SourceModel.Screen;
using NationalInstruments.VeriStand.SystemDefinitionAPI;
using NationalInstruments.VeriStand.SystemStorage;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// An internal viewmodel that provides tooltips to various view model controls (through the <see cref="ToolTipService"/>).
    /// </summary>
    class ChannelToolTipProvider : SecondaryElementViewModel
    {
        /// <summary>
        /// The default constructor to associate a channel tooltip provider with a primary view model.
        /// </summary>
        /// <param name="model">The element that this tooltip provider will provide the tooltip for (usually the analog slider).</param>
        /// <param name="primaryViewModel">The primary view model to add the tooltip to (usually the UI view model for the analog slider).</param>
        public ChannelToolTipProvider(Element model, IElementViewModel primaryViewModel)
            : base(model, primaryViewModel)
        {
            // Deferred through the dispatcher; the check drops the queued update if Model has
            // become null before it runs.
            Host.Dispatcher.BeginInvoke(
                new CheckAsyncOperationValid(() => Model != null),
                UpdateToolTip);
        }

        /// <summary>
        /// Helper to get the channel binding for this tooltip.
        /// </summary>
        private string Channel
        {
            get
            {
                IChannelBoundModel channelBoundModel = Element.GetChannelBoundModel();
                IAlarmControlModel alarmControlModel = Element as IAlarmControlModel;
                // A channel binding takes precedence over an alarm binding when an element has
                // both.
                if (channelBoundModel != null)
                {
                    return channelBoundModel.Channel;
                }
                if (alarmControlModel != null)
                {
                    return alarmControlModel.Alarm;
                }
                // Null is returned here; an empty result later falls back to the no-data-source
                // text.
                Log.ReportErrorInternal(0u, "Tooltip should only exist on a channel bound model.");
                return null;
            }
        }

        /// <summary>
        /// Helper to get the view model for the underlying element.
        /// </summary>
        private IUIViewModel UIViewModel => (IUIViewModel)PrimaryViewModel;

        /// <summary>
        /// Gets the UI element for the corresponding element.
        /// </summary>
        public PlatformVisual View => PlatformVisual.CastToVisual(UIViewModel.GetProxiedElement());

        /// <summary>
        /// Updates the element's tooltip (if needed).
        /// </summary>
        private void UpdateToolTip()
        {
            // Elements not rooted in a tree get no tooltip.
            if (!Element.Rooted)
                return;

            // The view has to exist before View is read, or there is nothing to attach the tooltip
            // to.
            UIViewModel.EnsureViewCreated();

            var element = (DependencyObject)View;
            if (element == null)
                return;

            // The text is left empty here and filled only when the tooltip is shown.
            ToolTip toolTip = CreateToolTip();

            ToolTipService.SetToolTip(element, toolTip);
            ToolTipService.SetPlacement(element, System.Windows.Controls.Primitives.PlacementMode.Bottom);
        }

        /// <summary>
        /// Helper method to calculate what the tooltip should show.
        /// </summary>
        /// <returns></returns>
        private string CalculateToolTip()
        {
            string toolTip = Channel;
            // For an alias, the linked channel path is appended on a second line, e.g. "MyAlias"
            // then "(path of linked channel)"; an alias with no linked channel shows the localized
            // unmapped text instead.
            if (Host.FindNodeByPathInActiveSystemDefinition(Channel, out BaseNode node)
                && node.BaseNodeType is AliasType baseNodeType)
            {
                string linkedChannelPath = baseNodeType.ResolveAliasReference?.NodePath ?? LocalizedStrings.UnmappedAliasLinkedChannelPath;
                toolTip = toolTip + Environment.NewLine + "(" + linkedChannelPath + ")";
            }
            // Covers a null or empty channel path.
            if (string.IsNullOrEmpty(toolTip))
            {
                toolTip = NationalInstruments.VeriStand.Resources.LocalizedStrings.VeriStandScreen_NoDataSourceToolTip;
            }
            return toolTip;
        }

        /// <summary>
        /// Helper method to create a ToolTip WPF element.
        /// </summary>
        /// <returns></returns>
        private ToolTip CreateToolTip()
        {
            var toolTip = new ToolTip
            {
                Padding = new Thickness(9,6,9,6)
            };

            TextBlock toolTipContent = new TextBlock();
            toolTipContent.IsVisibleChanged += HandleVisibilityChanged;
            toolTip.Content = toolTipContent;
            return toolTip;
        }

        /// <summary>
        /// Handles the visibility changed event for the tooltip.
        /// </summary>
        /// <param name="sender">The TextBlock that raised the event</param>
        /// <param name="e">The event args</param>
        private void HandleVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Text is recalculated on every show, so alias mapping changes made after creation are
            // picked up.
            if ((bool) e.NewValue)
            {
                // can't do this conversion eagerly without breaking all kinds of things
                ((TextBlock)sender).Text = CalculateToolTip();
            }
        }
    }
}
