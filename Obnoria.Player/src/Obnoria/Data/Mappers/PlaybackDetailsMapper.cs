/*
 * Turns the server's playback XML into one PlaybackTechnicalDetails. The children of the root
 * element are read by name into the programme's asset data, stream URL list, time window, clock
 * values and geo data. Every field goes through ParseUtility with a default, so a missing element
 * yields that default rather than an error. The only parse here that throws on a bad value is
 * Status.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Obnoria.Model;
using System;

namespace Obnoria.Data.Mappers
{
    /// <summary>
    /// Holds no state, and the static method below is the whole mapper.
    /// </summary>
    internal class PlaybackDetailsMapper
    {
        /// <summary>
        /// Returns null when the document has no root element. ItemId, MaximumBandwidth, Referrer
        /// and LogData are never set here.
        /// </summary>
        public static PlaybackTechnicalDetails ParseDocument(XDocument document)
        {
            // Elements() on an XDocument yields only the root, whatever its name, so the query has
            // at most one result. It is deferred, so the parsing and any exception from it happen
            // at FirstOrDefault.
            var list = from playback in document.Elements()
                       select new PlaybackTechnicalDetails
                       {
                           // Status is matched to PlaybackStatus ignoring case, with NO_PROGRAM
                           // when the element is missing, and an unknown name makes Enum.Parse
                           // throw. TxTime and EncoderStartTime are read first as a long of Java
                           // milliseconds. When that yields the long.MinValue default, they are
                           // read as a dd.MM.yyyy HH:mm:ss date, or else DateTime.MinValue.
                           // MatchId fills Subtitle as text and adds a MatchId property only when
                           // it parses to a nonzero int. Urls is null without a URLS element.
                           // Otherwise it holds one AsxRef per descendant URL, taking Base and
                           // Bitrate from attributes and the address from the text.
                           Status = (PlaybackStatus)Enum.Parse(typeof(PlaybackStatus), ParseUtility.ParseString(playback.Element("Status"), "NO_PROGRAM"), true),
                           AssetId = ParseUtility.ParseInt(playback.Element("ProgId"), 0),
                           Asset = new Asset
                           {
                               Id = ParseUtility.ParseInt(playback.Element("ProgId"), 0),
                               Title = ParseUtility.ParseString(playback.Element("Title"), ""),
                               Text = ParseUtility.ParseString(playback.Element("Description"), string.Empty),
                               Live = ParseUtility.ParseBool(playback.Element("Live"), false),
                               // TxTime: For back compat, try the following in order:
                               TxTime = ParseUtility.ParseLong(playback.Element("TxTime"), long.MinValue) == long.MinValue ?
                                   ParseUtility.ParseDateTime(playback.Element("TxTime"), "dd.MM.yyyy HH:mm:ss", DateTime.MinValue) :
                                   ParseUtility.ConvertJavaMilliSecondsToDateTime(ParseUtility.ParseLong(playback.Element("TxTime"), long.MinValue)),
                               CategoryId = ParseUtility.ParseInt(playback.Element("ProgramTypeTreeId"), 0), 
                               CategoryName = ParseUtility.ParseString(playback.Element("ProgramTypeTreeName"), ""), 
                               AssetTypeName = ParseUtility.ParseString(playback.Element("ProgramTypeName"), ""), 
                               MainCategoryId = ParseUtility.ParseInt(playback.Element("MainTreeId"), 0), MainCategoryName = ParseUtility.ParseString(playback.Element("MainTreeName"), ""), 
                               ChannelId = ParseUtility.ParseInt(playback.Element("ChannelId"), 0),
                               Subtitle = ParseUtility.ParseString(playback.Element("MatchId"), ""), 
                               Properties = ParseUtility.ParseInt(playback.Element("MatchId"), 0) != 0 ? 
                                               new Dictionary<string, string> { { "MatchId", ParseUtility.ParseString(playback.Element("MatchId"), string.Empty) }} : 
                                               new Dictionary<string, string>(),
                               ImageUrl = ParseUtility.ParseString(playback.Element("ImageUrl"), string.Empty),
                               IsFree = ParseUtility.ParseBool(playback.Element("Free"), true)
                           },
                           IsWidescreen = ParseUtility.ParseBool(playback.Element("Widescreen"), true),
                           IsDrmProtected = ParseUtility.ParseBool(playback.Element("DRM"), false),
                           LicensingServer = ParseUtility.ParseString(playback.Element("LicensingServer"), ""),
                           Urls = playback.Element("URLS") == null ? null : (from asxref in playback.Element("URLS").Descendants("URL") select new AsxRef() { Base = ParseUtility.ParseString(asxref.Attribute("Base"), ""), Bitrate = ParseUtility.ParseInt(asxref.Attribute("Bitrate"), 0), HRef = ParseUtility.ParseString(asxref.Value, ""), IsSmooth=ParseUtility.IsSmoothUrl(ParseUtility.ParseString(asxref.Value, "")) }).ToList(),
                           AdCategory = ParseUtility.ParseString(playback.Element("AdCategory"), ""),
                           HomeUrl = ParseUtility.ParseString(playback.Element("HomeUrl"), "http://webtv.example/webtv/"),
                           ServerTime = ParseUtility.ParseDateTime(playback.Element("ServerTime"), "dd.MM.yyyy HH:mm:ss",DateTime.MinValue),
                           EncoderStartTime = ParseUtility.ParseLong(playback.Element("EncoderStartTime"), long.MinValue) == long.MinValue ? 
                                                   ParseUtility.ParseDateTime(playback.Element("EncoderStartTime"), "dd.MM.yyyy HH:mm:ss",DateTime.MinValue) : 
                                                   ParseUtility.ConvertJavaMilliSecondsToDateTime(ParseUtility.ParseLong(playback.Element("EncoderStartTime"), long.MinValue)),
                           StartPosition = TimeSpan.FromSeconds(ParseUtility.ParseDouble(playback.Element("StartPos"), 0.0)),
                           TimeBegin = TimeSpan.FromSeconds(ParseUtility.ParseDouble(playback.Element("TimeBegin"), 0.0)),
                           TimeEnd = TimeSpan.FromSeconds(ParseUtility.ParseDouble(playback.Element("TimeEnd"), 0.0)),
                           GeoCountry = ParseUtility.ParseString(playback.Element("GeoCountry"), ""),
                           GeoCountryCode = ParseUtility.ParseString(playback.Element("GeoCountryCode"), ""),
                           GeoIpAddress = ParseUtility.ParseString(playback.Element("GeoIpAddress"), ""),
                           PreferredAudioLanguage = ParseUtility.ParseString(playback.Element("PreferredAudioLanguage"), "")
                       };

            // Running the query here also runs every parse, so a bad Status value surfaces as an
            // exception from this line.
            return list.FirstOrDefault();
        }
    }
}
