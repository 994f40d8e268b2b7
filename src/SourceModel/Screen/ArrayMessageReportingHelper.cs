using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Hmi.Core;
using NationalInstruments.Hmi.Core.Controls.Models;
using NationalInstruments.Hmi.Core.SystemReflection;
using NationalInstruments.PanelCommon.SourceModel;
using NationalInstruments.Restricted.FeatureToggles;
using NationalInstruments.SourceModel;
using NationalInstruments.VeriStand.ServiceModel;

namespace NationalInstruments.VeriStand.SourceModel.Screen
{
    /// <summary>
    /// Reports App Model messages for ArrayControl elements.
    /// </summary>
    internal static class ArrayMessageReportingHelper
    {
        /// <summary>
        /// The method called by the <see cref="ScreenMessageService"/> to gather element messages.
        /// </summary>
        /// <param name="screenElement">The <see cref="Element"/> to report the message on.</param>
        public static void GatherMessages(Element screenElement)
        {
            if (screenElement is ChannelArrayViewerModel arrayModel && !ArrayTypeMatchesBoundChannel(arrayModel))
            {
                var channelMismatchMessage = new Message(
                    arrayModel,
                    arrayModel,
                    CommonModel.MessageSeverity.Error,
                    "Screen Message Service",
                    CommonModel.MessageDescriptor.Empty,
                    Resources.LocalizedStrings.Screen_ArrayControl_DimensionalityOrSizeMismatch);
                arrayModel.ReportMessage(channelMismatchMessage);
            }
        }

        /// <summary>
        /// Check to determine if the array's type matches the alias it is bound to.
        /// </summary>
        /// <param name="arrayModel"> The model is being tested.</param>
        private static bool ArrayTypeMatchesBoundChannel(ChannelArrayViewerModel arrayModel)
        {
            var host = arrayModel.Host;
            var channelName = arrayModel.GetChannelBoundModel().Channel;
            if (!string.IsNullOrEmpty(channelName) && host.FindNodeByPathInActiveSystemDefinition(channelName, out _))
            {
                var nodeInSystemDef = host.ActiveSystemReflector().GetDataType(channelName);
                return IsDimensionalityAndSizeMatch(arrayModel.ArrayType, nodeInSystemDef);
            }

            // If we do not find the channel in the sys def it is probably null intentionally, or may be
            // by mistake, but either way is not our cross over problem with the screen to check.
            return true;
        }

        /// <summary>
        /// Check to see if the array and alias types match.
        /// </summary>
        /// <param name="firstType">The first NITYpe to compare.</param>
        /// <param name="secondType">The second NITYpe to compare.</param>
        /// <returns></returns>
        private static bool IsDimensionalityAndSizeMatch(NIType firstType, NIType secondType) =>
            firstType.IsFixedSizeArray() && secondType.IsFixedSizeArray() && firstType.GetRankSizes().SequenceEqual(secondType.GetRankSizes());
    }
}
