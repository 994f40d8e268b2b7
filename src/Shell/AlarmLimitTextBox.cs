using System.Globalization;
using System.Windows.Controls;
using NationalInstruments.Composition;
using NationalInstruments.VeriStand.SourceModel;

namespace NationalInstruments.VeriStand.Shell
{
    /// <summary>
    /// A text box that edits an alarm limit: either a constant number or the path of the channel whose value is the limit.
    /// </summary>
    public class AlarmLimitTextBox : TextBox
    {
        /// <summary>
        /// The default is a constant limit, so FormatBundle always has something to show.
        /// </summary>
        private AlarmDataBundle _valueBundle = new AlarmDataBundle { PendingIsLimitConstant = true };

        /// <summary>
        /// Gets or sets a value indicating whether a channel limit is shown with its resolved value.
        /// </summary>
        public bool FullDisplayMode { get; set; }

        /// <summary>
        /// Gets or sets the composition host.
        /// </summary>
        public ICompositionHost Host { get; set; }

        /// <summary>
        /// Gets or sets the limit being edited. Reading it applies the text typed by the user: a number makes the limit a
        /// constant, anything else names the limit channel.
        /// </summary>
        public AlarmDataBundle ValueBundle
        {
            get
            {
                var bundle = new AlarmDataBundle(_valueBundle);
                string text = (Text ?? string.Empty).Trim();
                // Unchanged text returns the bundle with HasLimitChanged left as it was. Without
                // this check, a full-display text such as "Chan (5)" would be read back as the
                // channel name "Chan (5)".
                if (text == FormatBundle(_valueBundle))
                {
                    return bundle;
                }

                double constant;
                // Uses the current culture, as FormatBundle does, so displayed constants parse
                // back to the same value.
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out constant))
                {
                    bundle.PendingIsLimitConstant = true;
                    bundle.PendingLimitValue = constant;
                    bundle.PendingResolvedLimitValue = constant;
                }
                else
                {
                    // Any text that is not a number, including empty text, is taken as a channel
                    // name.
                    bundle.PendingIsLimitConstant = false;
                    bundle.PendingLimitChannelName = text;
                }

                bundle.HasLimitChanged = true;
                return bundle;
            }

            set
            {
                // Null resets the box to the default constant limit.
                _valueBundle = value ?? new AlarmDataBundle { PendingIsLimitConstant = true };
                Text = FormatBundle(_valueBundle);
            }
        }

        private string FormatBundle(AlarmDataBundle bundle)
        {
            if (bundle.PendingIsLimitConstant)
            {
                return bundle.PendingLimitValue.ToString(CultureInfo.CurrentCulture);
            }

            string channel = bundle.PendingLimitChannelName ?? string.Empty;
            return FullDisplayMode
                ? string.Format(CultureInfo.CurrentCulture, "{0} ({1})", channel, bundle.PendingResolvedLimitValue)
                : channel;
        }
    }
}
