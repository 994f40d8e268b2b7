/*
 * Replaces each legacy GraphTools element below the root with a CompositeGraphTools element that
 * keeps only its Graph attribute, then lays the new element out against the graph that attribute
 * references. For each replacement, the graph's PlotAreaMargin is widened. The new element gets a
 * fresh Id, a position at the graph's top-right corner, a fixed 152 by 26 size and five
 * ComposableButton children, each wrapping an Image. Replacement is lazy:
 * ReplaceOldGraphToolsWithNewGraphTools swaps one element at a time as MutateForward asks for it.
 * The method returns false only when no GraphTools element exists.
 */
namespace NationalInstruments.VeriStand.SourceModel.Mutation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using NationalInstruments.Core;
    using NationalInstruments.RuntimeSerialization;
    using NationalInstruments.SourceModel.Mutation;

    internal class ConvertToCompositeGraphToolsMutation : ForwardMutation
    {
        public ConvertToCompositeGraphToolsMutation(string version, DateTime dateAdded) : base(version, dateAdded)
        {
        }

        #region Constants

        private static XName OldGraphToolsModelName { get; } = XName.Get("GraphTools", "http://www.ni.com/Controls.LabVIEW.Design");
        private static XName CompositeGraphToolsModelName { get; } = XName.Get("CompositeGraphTools", "http://www.ni.com/ConfigurationBasedSoftware.Core");
        private static XName ComposableButtonModelName { get; } = XName.Get("ComposableButton", "http://www.ni.com/ConfigurationBasedSoftware.Core");
        private static SMThicknessConverter SMThicknessConverter { get; } = new SMThicknessConverter();

        private const string CompositeToolsNamespace = "http://www.ni.com/ConfigurationBasedSoftware.Core";

        #endregion

        public override bool MutateForward(ref XElement rootElement, out IDictionary<string, Version> addedNamespaces)
        {
            addedNamespaces = null;
            // ToList fixes the set first, because the loop below removes each old element from the
            // tree.
            var allGraphTools = rootElement.Descendants(OldGraphToolsModelName).ToList();

            if(allGraphTools.Count == 0)
            {
                return false;
            }

            foreach(var newGraphTools in ReplaceOldGraphToolsWithNewGraphTools(allGraphTools))
            {
                // Expects the element whose Id equals the Graph reference to be a descendant of
                // rootElement, since its attributes are read and written below.
                var parentGraph = GetParentGraph(newGraphTools, rootElement);

                // Reads the graph's current margin and writes back the widened one, so a graph
                // referenced by two tool elements is widened twice.
                parentGraph.SetAttributeValue("PlotAreaMargin", $"[SMThickness]{GetUpdatedPlotAreaMargin(parentGraph)}");

                newGraphTools.SetAttributeValue("Id", MutationHelpers.MakeNewContentId());

                // For example, Left [float]100 and Width [float]400 give graphRight 500, so the
                // tools get Left 314 and OffsetX 214, both 186 in from the graph's right edge.
                var graphLeft = GetLayoutValue(parentGraph, "Left");
                var graphWidth = GetLayoutValue(parentGraph, "Width");
                var graphRight = graphLeft + graphWidth;

                newGraphTools.SetAttributeValue("Top", parentGraph.Attribute("Top").Value);
                newGraphTools.SetAttributeValue("Left", $"[float]{(graphRight - 186).ToString(CultureInfo.InvariantCulture)}");
                newGraphTools.SetAttributeValue("OffsetX", $"[float]{(graphWidth - 186).ToString(CultureInfo.InvariantCulture)}");
                newGraphTools.SetAttributeValue("OffsetY", "[float]0");
                newGraphTools.SetAttributeValue("Width", "[float]152");
                newGraphTools.SetAttributeValue("Height", "[float]26");

                // The five buttons sit 2, 33, 63, 93 and 123 units from the tools' left edge and
                // are each 28 wide; only Reset is momentary.
                newGraphTools.Add(CreateComposableButton("Hold", "HoldButton", false, 2, "None", "GraphTools_Pause"));
                newGraphTools.Add(CreateComposableButton("Horizontal Zoom", "ZoomHorizontalButton", false, 33, "Uniform",
                    "ZoomHorizontal"));
                newGraphTools.Add(CreateComposableButton("Vertical Zoom", "ZoomVerticalButton", false, 63, "Uniform", "ZoomVertical"));
                newGraphTools.Add(CreateComposableButton("Pan", "PanButton", false, 93, "Uniform", "ZoomPan"));
                newGraphTools.Add(CreateComposableButton("Reset", "ResetButton", true, 123, "Uniform", "ZoomExtents"));
            }

            return true;
        }

        /// <summary>
        /// This lazy iterator swaps each old element for its replacement only when the caller asks
        /// for the next item, so the replacements happen inside MutateForward's loop. The existing
        /// Graph attribute is still attached to the old element, so passing it to the new element's
        /// constructor copies it.
        /// </summary>
        private IEnumerable<XElement> ReplaceOldGraphToolsWithNewGraphTools(List<XElement> allOldGraphTools)
        {
            foreach(var oldGraphTools in allOldGraphTools)
            {
                var newGraphTools = new XElement(CompositeGraphToolsModelName, oldGraphTools.Attribute("Graph"));
                oldGraphTools.AddAfterSelf(newGraphTools);
                oldGraphTools.Remove();
                yield return newGraphTools;
            }
        }

        /// <summary>
        /// Searches Descendants, so rootElement itself is never returned. The first element whose
        /// Id matches wins, and null is returned when none matches.
        /// </summary>
        private XElement GetParentGraph(XElement newGraphTools, XElement rootElement)
        {
            var graphId = GetAttributeValue(newGraphTools, "Graph", "UIModel");

            return rootElement.Descendants().FirstOrDefault(x => x.Attribute("Id")?.Value == graphId);
        }

        private static double GetLayoutValue(XElement element, string attributeName)
        {
            // InvariantCulture makes a value such as 12.5 parse with a dot decimal separator
            // regardless of the current culture.
            return Convert.ToDouble(GetAttributeValue(element, attributeName, "float"), CultureInfo.InvariantCulture);
        }

        private static string GetUpdatedPlotAreaMargin(XElement parentGraph)
        {
            // An existing margin of Left 10, Top 20, Right 30, Bottom 40 becomes 10, 36, 51, 40. A
            // margin that is missing or cannot be parsed is replaced by the fixed 44, 24, 28, 43.
            var margin = SMThickness.TryParse(GetAttributeValue(parentGraph, "PlotAreaMargin", "SMThickness"), out var newMargin)
                ? new SMThickness(newMargin.Left, newMargin.Top + 16f, newMargin.Right + 21f, newMargin.Bottom)
                : new SMThickness(44f, 24f, 28f, 43f);

            return SMThicknessConverter.ConvertToInvariantString(margin);
        }

        private static string GetAttributeValue(XElement element, string attributeName, string tag)
        {
            // A missing attribute is passed as an empty string rather than null.
            MutationHelpers.ParseTagString(element.Attribute(XName.Get(attributeName))?.Value ?? string.Empty, tag, 
                out var value);

            return value;
        }

        private XElement CreateComposableButton(string baseName, string partName, bool isMomentary,
            int left, string stretch, string iconName)
        {
            // The image's Id is created first so the button's Content can reference it, and the
            // button gets its own separate Id. isMomentary interpolates as True or False, giving
            // [bool]True or [bool]False.
            var imageContentId = MutationHelpers.MakeNewContentId();

            return new XElement(ComposableButtonModelName,
                new XAttribute("BackingCanDelete", "[bool]False"),
                new XAttribute("BaseName", $"[string]{baseName}"),
                new XAttribute("Name", $"[string]{baseName}"),
                new XAttribute("PartName", $"[string]PART_{partName}"),
                new XAttribute("Content", $"[UIModel]{imageContentId}"),
                new XAttribute("Width", "[float]28"),
                new XAttribute("Height", "[float]22"),
                new XAttribute("Id", MutationHelpers.MakeNewContentId()),
                new XAttribute("MinWidth", "[float]13"),
                new XAttribute("MinHeight", "[float]13"),
                new XAttribute("Top", "[float]2"),
                new XAttribute("IsMomentary", $"[bool]{isMomentary}"),
                new XAttribute("Left", $"[float]{left}"),
                new XElement(XName.Get("Image", "http://www.ni.com/PlatformFramework"),
                    new XAttribute("BaseName", "[string]Image"),
                    new XAttribute("Id", imageContentId),
                    new XAttribute("Left", "[float]0"),
                    new XAttribute("Source", $"[string]pack://application:,,,/NationalInstruments.Hmi.Core;component/Resources/{iconName}.png"),
                    new XAttribute("Stretch", $"[SMStretch]{stretch}"),
                    new XAttribute("Top", "[float]0")));
        }
    }
}
