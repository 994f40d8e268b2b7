using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Xml;
using NationalInstruments.Core;
using NationalInstruments.Shell.Launcher.Model;

namespace NationalInstruments.VeriStand.Application
{
    /// <summary>
    /// Extended Syndication reader that exposes reading of rss items from a feed
    /// </summary>
    public class RSSItemsReader : Rss20FeedFormatter
    {
        /// <summary>
        /// Create a collection of featured content entries using the RSS parser
        /// </summary>
        /// <param name="link">Rss feed link</param>
        /// <returns>Collection of Featured content entries</returns>
        public static IEnumerable<FeaturedContentEntry> CreateFeaturedContentEntries(string link)
        {
            var entries = new List<SyndicationItem>();
            try
            {
                using (XmlReader reader = XmlReader.Create(link))
                {
                    RSSItemsReader rssReader = new RSSItemsReader();
                    SyndicationFeed receivedFeed = new SyndicationFeed();
                    // The loop skips everything before the first item element. ReadItems then
                    // consumes that item and its siblings, so the loop ends right after.
                    while (reader.Read())
                    {
                        if (reader.LocalName == "item")
                        {
                            bool dummy;
                            // The flag reporting whether every item was read is not used.
                            entries.AddRange(rssReader.ReadItems(reader, receivedFeed, out dummy));
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                // On failure, items read before the error are still returned. Usually this means
                // an empty sequence.
                Log.LogError(176935097u, ex, "Failed to parse or read rss content from " + link);
            }

            // Select is lazy, so an item without an Id gets a new Guid each time the result is
            // enumerated. A missing title, summary or link gives null.
            return entries.Select(i => new WebFeaturedContentEntry(i.Title?.Text, i.Summary?.Text, i.Links.FirstOrDefault()?.Uri, string.IsNullOrEmpty(i.Id) ? Guid.NewGuid().ToString() : i.Id));
        }
    }
}
