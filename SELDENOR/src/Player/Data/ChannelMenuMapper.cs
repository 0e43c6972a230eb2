/*
 * Turns an XML programme document into a flat list of ChannelAsset objects, one per Program
 * element, each holding the asset id, channel id, image URL and title read from that element's
 * children.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SELDENOR.Player.Model.Epg;

namespace SELDENOR.Player.Data
{
    public static class ChannelMenuMapper
    {
        public static List<ChannelAsset> ParseDocument(XDocument document)
        {
            // Descendants finds Program elements at any depth, and 0 or an empty string is passed
            // to the parse helpers as the fallback for each child.
            var assets = document.Descendants("Program").Select(asset => new ChannelAsset
                                                                   {
                                                                       AssetId = Obnoria.Data.ParseUtility.ParseInt(asset.Element("Id"), 0),
                                                                       ChannelId = Obnoria.Data.ParseUtility.ParseInt(asset.Element("ChannelId"), 0),
                                                                       ImageUrl = Obnoria.Data.ParseUtility.ParseString(asset.Element("Image"), ""),
                                                                       Title = Obnoria.Data.ParseUtility.ParseString(asset.Element("Name"), "")
                                                                   });
            return assets.ToList();
        }
    }
}
