/*
 * Unit tests pin the parsing rules of the data layer by feeding small hand-built XML documents
 * straight to the mappers and services and checking the model objects they return. The Playback
 * helper wraps child elements in an arbitrary root, and Items builds a one-item list whose text
 * and end time vary. The item tests share one dictionary across successive calls because
 * ConvertToInstreamEnvelopes reads and updates it, so the order of those calls matters. The last
 * test calls the value-to-visibility converter directly, with no view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Obnoria.Converters;
using Obnoria.Data.Mappers;
using Obnoria.Data.oldAndBad;
using Obnoria.Model;
using Xunit;

namespace Obnoria.Data.Tests
{
    /// <summary>The rules the jobs rest on: the mappers' parse branches, the standard result and the views' value comparison.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Wraps the given children in a root named Anything, so each case states only the elements
        /// it is about.
        /// </summary>
        static PlaybackTechnicalDetails Playback(string children)
        {
            return PlaybackDetailsMapper.ParseDocument(XDocument.Parse("<Anything>" + children + "</Anything>"));
        }

        [Fact]
        public void Playback_status_is_read_ignoring_case_missing_is_NO_PROGRAM_and_unknown_fails()
        {
            // The status text is matched regardless of case, so not_started maps to NOT_STARTED.
            Assert.Equal(PlaybackStatus.NOT_STARTED, Playback("<Status>not_started</Status>").Status);
            // A document with no Status element gets NO_PROGRAM, an unknown name such as PAUSED
            // throws, and a document with no root gives null.
            Assert.Equal(PlaybackStatus.NO_PROGRAM, Playback("<ProgId>7</ProgId>").Status);
            Assert.Throws<ArgumentException>(() => Playback("<Status>PAUSED</Status>"));
            Assert.Null(PlaybackDetailsMapper.ParseDocument(new XDocument()));
        }

        [Fact]
        public void Playback_times_are_java_milliseconds_or_dates_and_seconds_take_either_decimal_mark()
        {
            // One document covers each format: TxTime 1500 as milliseconds since the Unix epoch,
            // EncoderStartTime as a day-first date, StartPos 12,5 with a comma and TimeBegin 3.25
            // with a point as seconds, and the unreadable TimeEnd x as zero.
            var fromMilliseconds = Playback("<TxTime>1500</TxTime><EncoderStartTime>01.02.2026 03:04:05</EncoderStartTime><StartPos>12,5</StartPos><TimeBegin>3.25</TimeBegin><TimeEnd>x</TimeEnd>");
            // 1500 ms after the epoch in UTC is one and a half seconds past midnight, converted to
            // local time, so both sides shift with the machine's zone alike.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc).ToLocalTime(), fromMilliseconds.Asset.TxTime);
            Assert.Equal(new DateTime(2026, 2, 1, 3, 4, 5), fromMilliseconds.EncoderStartTime);
            Assert.Equal(TimeSpan.FromSeconds(12.5), fromMilliseconds.StartPosition);
            Assert.Equal(TimeSpan.FromSeconds(3.25), fromMilliseconds.TimeBegin);
            Assert.Equal(TimeSpan.Zero, fromMilliseconds.TimeEnd);
            // When TxTime is not a number it is read as a date, and text that is neither leaves
            // DateTime.MinValue.
            Assert.Equal(new DateTime(2026, 12, 24, 18, 0, 0), Playback("<TxTime>24.12.2026 18:00:00</TxTime>").Asset.TxTime);
            Assert.Equal(DateTime.MinValue, Playback("<TxTime>soon</TxTime>").Asset.TxTime);
        }

        [Fact]
        public void Playback_urls_defaults_and_match_id()
        {
            // With no URLS element the URL list stays null rather than empty, the asset defaults
            // to free with no properties, and HomeUrl falls back to a fixed address.
            var none = Playback("<Status>OK</Status>");
            Assert.Null(none.Urls);
            Assert.True(none.Asset.IsFree);
            Assert.Empty(none.Asset.Properties);
            Assert.Equal("http://webtv.example/webtv/", none.HomeUrl);

            // A URL nested in a Group and URLs directly under URLS are all collected in document
            // order, with Base and Bitrate taken from the URL's attributes.
            var some = Playback("<URLS><Group><URL Base='b' Bitrate='900'>http://x.example/a.ism/Manifest</URL></Group><URL>http://x.example/manifest.wmv</URL><URL>manifest/a.wmv</URL></URLS><MatchId>42</MatchId><Free>false</Free>");
            // The second and third URLs both name a .wmv file, yet only the second is smooth, so
            // the flag does not rest on the extension alone.
            Assert.Equal(new[] { true, true, false }, some.Urls.Select(u => u.IsSmooth));
            Assert.Equal(900, some.Urls[0].Bitrate);
            Assert.Equal("b", some.Urls[0].Base);
            // MatchId 42 lands both in the asset's property map and in its Subtitle.
            Assert.Equal("42", some.Asset.Properties["MatchId"]);
            Assert.Equal("42", some.Asset.Subtitle);
            Assert.False(some.Asset.IsFree);
        }

        [Fact]
        public void Asset_metadata_needs_a_program_keeps_the_last_value_of_a_property_and_defaults_the_rest()
        {
            // A Category with no Program child makes the parse throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => AssetMetadataMapper.ParseDocument(XDocument.Parse("<Category id='3'><Title>x</Title></Category>")));
            // Property p is given twice, once inside A and once directly under Category, and the
            // later value 2 is kept.
            var metadata = AssetMetadataMapper.ParseDocument(XDocument.Parse(
                "<Category id='3'><Program id='9'><Title>T</Title></Program>" +
                "<A><Property><Name>p</Name><Value>1</Value></Property></A><Property><Name>p</Name><Value>2</Value></Property></Category>"));
            Assert.Equal(9, metadata.Id);
            Assert.Equal(3, metadata.CategoryId);
            Assert.Equal("2", metadata.CategoryProperties["p"]);
            // Absent parts default to no suggestions, an item with Id 0 and DateTime.MinValue.
            Assert.Empty(metadata.Suggestions);
            Assert.Equal(0, metadata.Item.Id);
            Assert.Equal(DateTime.MinValue, metadata.TxTime);
        }

        /// <summary>
        /// Builds a one-item list with Id 1 whose text and end time vary per case.
        /// </summary>
        static List<Item> Items(string text, double end)
        {
            return new List<Item> { new Item { Id = 1, Title = "a", Text = text, ImageUrl = "", TimeBegin = TimeSpan.Zero, TimeEnd = TimeSpan.FromSeconds(end) } };
        }

        [Fact]
        public void Items_are_sent_again_only_as_changes_replace_or_remove()
        {
            // The dictionary is shared by every call below and carries what was last sent between
            // them, so each step depends on the one before.
            var sent = new Dictionary<int, XElement>();
            var add = ItemsMapper.ConvertToInstreamEnvelopes(Items("x", 10), sent).Single();
            Assert.Equal("ADD", (string)add.Attribute("Action"));
            // The same item sent again unchanged produces no envelope.
            Assert.Empty(ItemsMapper.ConvertToInstreamEnvelopes(Items("x", 10), sent));

            // Changing the end time from 10 to 12 s yields a REPLACE aimed at the ADD's Id, and
            // its inner element parses back to 12 s.
            var replace = ItemsMapper.ConvertToInstreamEnvelopes(Items("x", 12), sent).Single();
            Assert.Equal("REPLACE", (string)replace.Attribute("Action"));
            Assert.Equal((string)add.Attribute("Id"), (string)replace.Attribute("TargetID"));
            Assert.Equal(12, ItemsMapper.ParseItemInstreamEnvelope(replace.Elements().Single()).TimeEnd.TotalSeconds);

            // An empty list yields a REMOVE aimed at the REPLACE's Id and leaves the dictionary
            // empty.
            var remove = ItemsMapper.ConvertToInstreamEnvelopes(new List<Item>(), sent).Single();
            Assert.Equal("REMOVE", (string)remove.Attribute("Action"));
            Assert.Equal((string)replace.Attribute("Id"), (string)remove.Attribute("TargetID"));
            Assert.Empty(sent);
        }

        [Fact]
        public void Item_text_that_looks_like_xml_is_the_content_unless_it_fails_to_parse()
        {
            // Text that parses as XML once trimmed becomes the content element itself, given a
            // time-end of 5, and ParseItemInstreamEnvelope returns null for it.
            var own = ItemsMapper.ConvertToInstreamEnvelopes(Items(" <Goal team='N'/> ", 5), new Dictionary<int, XElement>()).Single().Elements().Single();
            Assert.Equal("Goal", own.Name.LocalName);
            Assert.Equal("5", (string)own.Attribute("time-end"));
            Assert.Null(ItemsMapper.ParseItemInstreamEnvelope(own));

            // The unclosed <Goal> fails to parse, so it is wrapped in an Item element and its text
            // comes back unchanged.
            var broken = ItemsMapper.ConvertToInstreamEnvelopes(Items("<Goal>", 5), new Dictionary<int, XElement>()).Single().Elements().Single();
            Assert.Equal("Item", broken.Name.LocalName);
            Assert.Equal("<Goal>", ItemsMapper.ParseItemInstreamEnvelope(broken).Text);

            Assert.Throws<NullReferenceException>(() => ItemsMapper.ParseDocument(XDocument.Parse("<Items/>"), TimeSpan.Zero, ""));
        }

        [Fact]
        public void Standard_result_takes_the_first_result_and_its_errors_at_any_depth_and_fails_without_one()
        {
            // Only the first result is read, so success is false although the second result says
            // true; errors are found under x and under y, and type and message come back trimmed.
            var result = StandardResultService.HydrateResponse(XDocument.Parse(
                "<page><result><success>false</success><x><errors><error type=' sso '><message> http://sso.example/merge </message></error>" +
                "<y><error type='b'><message>second</message></error></y></errors></x></result><result><success>true</success></result></page>"));
            Assert.False(result.Success);
            Assert.Equal(new[] { "sso", "b" }, result.Errors.Select(e => e.Type));
            Assert.Equal("http://sso.example/merge", result.Errors[0].Message);
            // A document with no result element throws ArgumentOutOfRangeException instead of
            // giving a failed result.
            Assert.Throws<ArgumentOutOfRangeException>(() => StandardResultService.HydrateResponse(XDocument.Parse("<error>down</error>")));

            // Fields missing from the user element default: Id to -1, Email to the empty string.
            var user = StandardResultService.HydrateUser(XDocument.Parse("<result><success>true</success><data><user><username>u</username></user></data></result>"));
            Assert.Equal(-1, user.Id);
            Assert.Equal("u", user.Username);
            Assert.Equal("", user.Email);
        }

        [Fact]
        public void Value_to_visibility_ignores_letter_case_unless_it_is_case_sensitive()
        {
            var converter = new ValueToVisibilityConverter { CompareValue = "Live", MatchVisibility = Visibility.Visible, MismatchVisibility = Visibility.Collapsed };
            Assert.Equal(Visibility.Visible, converter.Convert("live", typeof(Visibility), null, CultureInfo.InvariantCulture));
            // The same converter given the same lower-case input now reports a mismatch.
            converter.CaseSensitive = true;
            Assert.Equal(Visibility.Collapsed, converter.Convert("live", typeof(Visibility), null, CultureInfo.InvariantCulture));
        }
    }
}
