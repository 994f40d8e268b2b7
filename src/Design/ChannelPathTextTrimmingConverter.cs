using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NationalInstruments.VeriStand.Design
{
    /// <summary>
    /// Decides whether a channel path shown in a text block must be trimmed.
    /// </summary>
    public static class ChannelPathTextTrimmingConverter
    {
        /// <summary>
        /// Whether the text, drawn with the font of the given text block, is wider than the room the text block has.
        /// </summary>
        /// <param name="text">The text to measure.</param>
        /// <param name="textBlock">The text block that shows the text.</param>
        /// <returns>True if the text does not fit; false otherwise (also when the text block has not been laid out).</returns>
        public static bool IsOverflowing(string text, TextBlock textBlock)
        {
            if (string.IsNullOrEmpty(text) || textBlock == null || textBlock.ActualWidth <= 0)
            {
                return false;
            }

            var formattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                Brushes.Black,
                VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
            var room = textBlock.ActualWidth - textBlock.Padding.Left - textBlock.Padding.Right;
            return formattedText.Width > room;
        }
    }
}
