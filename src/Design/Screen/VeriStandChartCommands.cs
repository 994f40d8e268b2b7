using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Controls.SourceModel;
using NationalInstruments.Core;
using NationalInstruments.Hmi.Core.Controls;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.Controls.ViewModels;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.Resources;
using NationalInstruments.VeriStand.ServiceModel;
using NationalInstruments.VeriStand.Tools;
using NationalInstruments.VeriStand.SourceModel.Screen;

namespace NationalInstruments.VeriStand.Design.Screen
{
    /// <summary>
    /// A class for shell containing shell commands for VeriStand charts.
    /// </summary>
    public static class VeriStandChartCommands
    {
        /// <summary>
        /// The maximum number of points a chart can keep in its history.
        /// </summary>
        private const double MaxHistoryLength = 1e7;

        #region Commands Declarations

        /// <summary>
        /// A shell command to set the history length in seconds on a VeriStand chart.
        /// </summary>
        public static readonly ShellSelectionRelayCommand HistoryLengthInSecondsCommand =
            new ShellSelectionRelayCommand(SetHistoryLength, CanSetHistoryLength)
            {
                LabelTitle = "History length",
                UIType = "textBox",
                UniqueId = "NI.VeriStandChartCommands:HistoryLength",
                Weight = 0.1
            };

        /// <summary>
        /// A shell command to show the memory per channel text.
        /// </summary>
        public static readonly ICommandEx MemoryPerChannelTextCommand =
            new ShellSelectionRelayCommand(null, CanSetMemoryPerChannelText)
            {
                UniqueId = "NI.VeriStandChartCommands:MemoryPerChannelText",
                MultipleSelectionBehavior = MultipleSelectionSupport.SingleSelectionOnly,
                Weight = 0.2
            };

        /// <summary>
        /// A shell command to set the visible length in seconds on a VeriStand chart.
        /// </summary>
        public static readonly ShellSelectionRelayCommand VisibleLengthInSecondsCommand =
            new ShellSelectionRelayCommand(SetVisibleLength, CanSetVisibleLength)
            {
                LabelTitle = "Visible length",
                UIType = "textBox",
                UniqueId = "NI.VeriStandChartCommands:VisibleLength",
                Weight = 0.3
            };

        /// <summary>
        /// A shell command to set the streaming rate of a VeriStand chart.
        /// </summary>
        public static readonly ShellSelectionRelayCommand StreamingRateCommand =
            new ShellSelectionRelayCommand(SetStreamingRate, CanSetStreamingRate)
            {
                LabelTitle = LocalizedStrings.ChartStreamingRateLabel,
                UIType = "textBox",
                UniqueId = "NI.VeriStandChartCommands:StreamingRateCommand"
            };

        /// <summary>
        /// A shell command to select all channels in a plot in the system definition tree.
        /// </summary>
        public static readonly ShellSelectionRelayCommand SelectChannelCommand =
            new ShellSelectionRelayCommand(SelectChannel, CanSelectChannel)
            {
                LabelTitle = "Select Channel",
                UniqueId = "NI.VeriStandChartCommands:SelectChannelInSystemDefinitionTree",
                UIType = "button",
            };

        /// <summary>
        /// A shell command to set the axis presenter format.
        /// </summary>
        public static readonly ShellSelectionRelayCommand UseAbsoluteTimeCommand =
            new ShellSelectionRelayCommand(UseAbsoluteTime, CanUseAbsoluteTime)
            {
                LabelTitle = "Use absolute time",
                Weight = 0.4,
                UniqueId = "NI.VeriStandChartCommands:UseAbsoluteTimeCommand",
                UIType = "checkBox",
            };
        #endregion

        #region Can's and Execute's/Set Property methods

        /// <summary>
        /// Sets the history length on the graph.
        /// </summary>
        private static void SetHistoryLength(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // All selected charts are changed in one transaction taken from the first chart's
            // manager, so they commit together.
            var chartModels = selection.GetSelectedModels<VeriStandChartModel>();

            if (chartModels.Any())
            {
                var charModel = chartModels.First();
                using (var transaction = charModel.TransactionManager.BeginTransaction("update history length"))
                {
                    foreach (var chartModel in chartModels)
                    {
                        var historyLengthInSeconds = (uint)((IValueCommandParameter)parameter).Value;
                        // Seconds times points per second gives points. For example, 60 s at a
                        // rate of 1000 gives a HistoryLength of 60,000.
                        var historyLength = historyLengthInSeconds * chartModel.StreamingRate;

                        chartModel.HistoryLength = (uint)historyLength;

                        //If the new number of points is less than the current maximum value
                        //  of the graph, set the range to the new number of points.
                        if ((double)chartModel.HorizontalAxis.Range.GetMaximum() > historyLengthInSeconds)
                        {
                            // The visible window is shrunk to the new history span so it never
                            // shows more time than the buffer keeps.
                            chartModel.HorizontalAxis.Range = new Range<double>(0, (double)historyLengthInSeconds);
                        }
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Determines whether [can set history length].
        /// </summary>
        private static bool CanSetHistoryLength(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var chartModel = selection.GetSelectedModels<VeriStandChartModel>().FirstOrDefault();
            if (chartModel == null)
            {
                return false;
            }

            // The cap keeps HistoryLength at or below MaxHistoryLength. At rate 1000 that is
            // 10,000 s. Very high rates floor at 2 s.
            var maximumRange = Math.Max(2u, (uint)(MaxHistoryLength / chartModel.StreamingRate));

            var custParam = (CustomRangeValueCommandParameter)parameter;
            custParam.Range = new Range<uint>(1, maximumRange);
            // The seconds shown are truncated. For example, 150 points at rate 100 is 1.5 s and
            // displays as 1.
            custParam.Value = (uint)GetHistoryLengthInSeconds(chartModel);

            return true;
        }

        /// <summary>
        /// Determines whether the memory per channel text can be shown and sets it.
        /// </summary>
        private static bool CanSetMemoryPerChannelText(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var chartModel = selection.GetSelectedModels<VeriStandChartModel>().FirstOrDefault();
            if (chartModel == null)
            {
                return false;
            }

            // Only the first selected chart is measured, and the command is limited to single
            // selection.
            var (perChannelMemoryMB, totalMemoryMB) = GetPerChannelAndTotalMemoryUsageInMegabytes(chartModel.HistoryLength, (uint)chartModel.Channels.Count);

            var text = string.Format(CultureInfo.CurrentCulture, LocalizedStrings.ChartCommands_MemoryPerChannelText, perChannelMemoryMB, totalMemoryMB);
            TextCommandParameter.SetText(parameter, text);

            return true;
        }

        /// <summary>
        /// Calculates how much memory is taken by the historical buffers of doubles the given number of points per channel and channel count.
        /// </summary>
        /// <param name="pointsPerChannel">The number of points in the historical buffers of each channel.</param>
        /// <param name="channelCount">The number of channels.</param>
        /// <returns>Tuple with two values - per channel memory in megabytes, total memory in megabytes. 1 megabyte = 1,000,000 bytes.</returns>
        private static (double perChannelMemoryMB, double totalMemoryMB) GetPerChannelAndTotalMemoryUsageInMegabytes(uint pointsPerChannel, uint channelCount)
        {
            const int doubleSizeInBytes = 16; // Each double takes up 8 bytes in plot data buffers and an additional 8 bytes for the x-value.

            // For example, 1,000,000 points times 16 bytes is 16,000,000 bytes, which is 16 MB per
            // channel and 64 MB for 4 channels.
            var perChannelMemoryInBytes = pointsPerChannel * doubleSizeInBytes;

            const double oneMB = 1000 * 1000;
            var perChannelMemoryMB = perChannelMemoryInBytes / oneMB;
            var totalMemoryMB = perChannelMemoryMB * channelCount;

            const int decimalPlace = 3; // Round everything to three numbers after the decimal.
            const MidpointRounding rounding = MidpointRounding.AwayFromZero;
            var perChannelMemoryMB2 = Math.Round(perChannelMemoryMB, decimalPlace, rounding);
            var totalPerChannelMemoryMB = Math.Round(totalMemoryMB, decimalPlace, rounding);

            return (perChannelMemoryMB: perChannelMemoryMB2, totalMemoryMB: totalPerChannelMemoryMB);
        }

        /// <summary>
        /// Sets the visible length of the graph.
        /// </summary>
        private static void SetVisibleLength(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            if (selection.Any())
            {
                using (var transaction = ((VeriStandChartModel)selection.First().As<HmiGraphViewModel>().Model)
                    .TransactionManager.BeginTransaction("update visible length"))
                {
                    foreach (var model in selection)
                    {
                        var chartModel = (VeriStandChartModel)model.As<HmiGraphViewModel>().Model;
                        // Every selected chart gets the same window from 0 to the entered length.
                        var visibleRange = (double)(((CustomRangeValueCommandParameter)parameter).Value);
                        chartModel.HorizontalAxis.Range = new Range<double>(0, visibleRange);

                        // Log time axis visible range changed with Ceip helper class
                        CeipHelper.CeipLogVisibleRangeChanged((HmiGraphViewModel)model);
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Determines whether [can set visible length].
        /// </summary>
        private static bool CanSetVisibleLength(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var chartModel = selection.GetSelectedModels<VeriStandChartModel>().FirstOrDefault();
            if (chartModel == null)
            {
                return false;
            }

            var historyLengthInSeconds = (uint)GetHistoryLengthInSeconds(chartModel);
            var custParam = (CustomRangeValueCommandParameter)parameter;
            // Seconds are truncated to whole numbers first. A history under 1 s gives 0, so the
            // upper bound falls back to .002 to keep the range above its .001 minimum.
            var maximumRange = Math.Max(.002, historyLengthInSeconds);
            custParam.Range = new Range<double>(.001, maximumRange);
            custParam.Value = GetVisibleLength(chartModel);

            return true;
        }

        /// <summary>
        /// Gets the history length in seconds.
        /// </summary>
        private static double GetHistoryLengthInSeconds(VeriStandChartModel chartModel)
        {
            // A uint divided by a double gives fractional seconds. For example, 10,000 points at
            // rate 100 is 100 s.
            return chartModel.HistoryLength / chartModel.StreamingRate;
        }

        /// <summary>
        /// Gets the visible length.
        /// </summary>
        private static double GetVisibleLength(VeriStandChartModel chartModel)
        {
            // This throws if the chart has no horizontal axis model.
            var axisModel = chartModel.Components.OfType<VeriStandChartAxisModel>().First(x => x.Orientation == SMOrientation.Horizontal);
            return (double)axisModel.Range.GetMaximum();
        }

        /// <summary>
        /// Sets the streaming rate of the chart.
        /// </summary>
        private static void SetStreamingRate(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var chartModels = selection.GetSelectedModels<VeriStandChartModel>();

            if (chartModels.Any())
            {
                using (var transaction = chartModels.First().TransactionManager.BeginTransaction("update streaming rate"))
                {
                    foreach (var chartModel in chartModels)
                    {
                        // The seconds must be read before StreamingRate is assigned, because they
                        // are derived from the old rate. The time span is kept and the point count
                        // is recomputed.
                        var historyLengthInSeconds = GetHistoryLengthInSeconds(chartModel);
                        var streamingRate = (double)((CustomRangeValueCommandParameter)parameter).Value;
                        chartModel.StreamingRate = streamingRate;
                        // For example, 100 s at the new rate 1000 gives 100,000 points. 100 s at
                        // 200,000 would give 2e7 points, which is clamped to 1e7, leaving 50 s.
                        var historyLength = Math.Min(historyLengthInSeconds * streamingRate, MaxHistoryLength);
                        chartModel.HistoryLength = (uint)historyLength;

                        // Whole seconds the history now covers, with a minimum of 1 s.
                        var maxXAxis = Math.Max(1, (uint) (historyLength / streamingRate));

                        //If the new number of points is less than the current maximum value
                        //  of the graph, set the range to the new number of points.
                        if ((double)chartModel.HorizontalAxis.Range.GetMaximum() > maxXAxis)
                        {
                            chartModel.HorizontalAxis.Range = new Range<double>(0, maxXAxis);
                        }    
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Determines whether [can set streaming rate].
        /// </summary>
        private static bool CanSetStreamingRate(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var chartModel = selection.GetSelectedModels<VeriStandChartModel>().FirstOrDefault();

            if (chartModel == null)
            {
                return false;
            }

            ((CustomRangeValueCommandParameter) parameter).Value = chartModel.StreamingRate;

            return true;
        }

        /// <summary>
        /// Determines whether ["Select Channel" command] can set.
        /// </summary>
        private static bool CanSelectChannel(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            // The command is only available while a valid system definition is loaded.
            return host.GetSharedExportedValue<VeriStandHelper>().IsSystemDefinitionValid;
        }

        /// <summary>
        /// Selects the channels of the selected charts in the system definition tree.
        /// </summary>
        private static void SelectChannel(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var channels = new List<string>();

            foreach (var hmiViewModel in selection.ToList())
            {
                var chartModel = hmiViewModel.Model as HmiChartModel;
                if (chartModel != null)
                {
                    // Channels from every selected chart are gathered so they can be selected
                    // together in one call. Items that are not charts add nothing.
                    channels.AddRange(chartModel.Plots.Select(plot => ((HmiChartPlotModel)plot).Channel));
                }
            }

            SystemDefinitionPaletteControl.Activate(site).SelectNodes(channels);
        }

        private static bool CanUseAbsoluteTime(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var selectedModels = ShellCommandHelpers.GetSelectedModels<VeriStandChartAxisModel>(selection);
            // The command is offered only when exactly one chart axis is selected.
            if (selectedModels.Count() != 1)
            {
                return false;
            }

            VeriStandChartModel selectedModel = (VeriStandChartModel)selectedModels.Single().Owner;

            var hasWaveformPlots = selectedModel.Plots.OfType<VeriStandChartPlotModel>().Any(p => p.IsBoundToWaveform);
            var useAbsoluteTime = selectedModel.UseAbsoluteTime;

            // The checkbox mirrors the chart-level setting, even when the command ends up
            // disabled.
            parameter.As<CheckableCommandParameter>().IsChecked = useAbsoluteTime;

            // Charts with any waveform-bound plot cannot switch to absolute time.
            return !hasWaveformPlots;
        }

        private static void UseAbsoluteTime(ICommandParameter parameter, IEnumerable<IViewModel> selection, ICompositionHost host, DocumentEditSite site)
        {
            var selectedModels = ShellCommandHelpers.GetSelectedModels<VeriStandChartAxisModel>(selection);
            // Single throws unless exactly one axis is selected, which CanUseAbsoluteTime
            // requires.
            var selectedModel = selectedModels.Single();

            VeriStandChartModel chartModel = (VeriStandChartModel)selectedModel.Owner;

            using (var t = selectedModel.TransactionManager.BeginTransaction("Set axis presenter format"))
            {
                // An unset (null) check state counts as false.
                chartModel.UseAbsoluteTime = ((CheckableCommandParameter)parameter).IsChecked == true;
                t.Commit();
            }
        }
        #endregion
    }
}
