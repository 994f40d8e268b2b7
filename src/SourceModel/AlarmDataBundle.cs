/*
 * Holds an alarm limit in resolved and pending forms, along with a channel name, a constant flag
 * and a change flag. Bundles are ordered by their effective limit, from highest to lowest.
 */
using System;

namespace NationalInstruments.VeriStand.SourceModel
{
    public class AlarmDataBundle : IComparable
    {
        public AlarmDataBundle()
        {
        }

        /// <summary>
        /// Copies each of the six properties from the source one by one; a null source throws as
        /// soon as its first property is read.
        /// </summary>
        public AlarmDataBundle(AlarmDataBundle sourceBundle)
        {
            ResolvedLimitValue = sourceBundle.ResolvedLimitValue;
            PendingResolvedLimitValue = sourceBundle.PendingResolvedLimitValue;
            PendingLimitValue = sourceBundle.PendingLimitValue;
            PendingLimitChannelName = sourceBundle.PendingLimitChannelName;
            PendingIsLimitConstant = sourceBundle.PendingIsLimitConstant;
            HasLimitChanged = sourceBundle.HasLimitChanged;
        }

        public double ResolvedLimitValue { get; set; }

        public double PendingResolvedLimitValue { get; set; }

        public double PendingLimitValue { get; set; }

        public bool HasLimitChanged { get; set; }

        public string PendingLimitChannelName { get; set; }

        public bool PendingIsLimitConstant { get; set; }

        public int CompareTo(object obj)
        {
            var comparedBundle = obj as AlarmDataBundle;

            // Anything that is not an AlarmDataBundle, null included, returns 1, so this bundle
            // ranks after it.
            if (comparedBundle == null)
            {
                return 1;
            }

            // For limits that are not just constants, we want to use the pending and resolved values instead of the original set value
            double current = PendingIsLimitConstant ? PendingLimitValue : ResolvedLimitValue;
            double comparedTo = comparedBundle.PendingIsLimitConstant ? comparedBundle.PendingLimitValue : comparedBundle.ResolvedLimitValue;

            // The order is reversed: with effective limits 5 and 3, the bundle holding 5 returns
            // -1 and sorts first. If either value is NaN, both tests fail and 0 is returned.
            if (current > comparedTo)
            {
                return -1;
            }

            if (comparedTo > current)
            {
                return 1;
            }

            return 0;
        }
    }
}
