/*
 * Builds one AssetMetadata from a programme metadata XML document in a single LINQ to XML query.
 * The query reads the programme, its optional ProgramItem segment, its optional suggestions and
 * its category properties. Every value passes through ParseUtility with a fallback such as 0, an
 * empty string or DateTime.MinValue. Null is returned only when the document has no root element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Obnoria.Model;

namespace Obnoria.Data.Mappers
{
  class AssetMetadataMapper
  {
    public static AssetMetadata ParseDocument(XDocument document)
    {
      // Elements() on an XDocument yields only the root element, so this query produces at most
      // one AssetMetadata.
      var metadata = from root in document.Elements()
        select new AssetMetadata
                 {
                   // The programme Id comes from the Program element's id attribute, while
                   // CategoryId further down comes from the root element's own id attribute.
                   Id = ParseUtility.ParseInt(root.Element("Program").Attribute("id"), 0),
                   Title = ParseUtility.ParseString(root.Element("Program").Element("Title"), ""),
                   Text = ParseUtility.ParseString(root.Element("Program").Element("Text"), string.Empty),
                   TxTime = ParseUtility.ParseDateTime(root.Element("Program").Element("TxTime"), "dd.MM.yyyy HH:mm:ss", DateTime.MinValue),
                   Item = new Item
                            {
                              Id = root.Element("ProgramItem") != null ? ParseUtility.ParseInt(root.Element("ProgramItem").Attribute("id"), 0) : 0,
                              ImageUrl = root.Element("ProgramItem") != null ? ParseUtility.ParseString(root.Element("ProgramItem").Element("Picture"), "") : "",
                              Title = root.Element("ProgramItem") != null ? ParseUtility.ParseString(root.Element("ProgramItem").Element("Title"), "") : "",
                              Text = root.Element("ProgramItem") != null ? ParseUtility.ParseString(root.Element("ProgramItem").Element("Text"), "") : "",
                              TimeBegin = root.Element("ProgramItem") != null ? TimeSpan.FromSeconds(ParseUtility.ParseDouble(root.Element("ProgramItem").Element("TimeBegin"), 0)) : TimeSpan.FromSeconds(0),
                              TimeEnd = root.Element("ProgramItem") != null ? TimeSpan.FromSeconds(ParseUtility.ParseDouble(root.Element("ProgramItem").Element("TimeEnd"), 0)) : TimeSpan.FromSeconds(0)
                            },
                   Suggestions = root.Element("ProgramSuggestions") == null ? new List<AssetSuggestion>() :
						                     (from ps in root.Element("ProgramSuggestions").Descendants("ProgramSuggestion")
						                      select new AssetSuggestion
						                             {
						                               // Descendants matches ProgramSuggestion elements at
						                               // any depth under ProgramSuggestions. When the
						                               // container is absent, Suggestions is set to an
						                               // empty list rather than null.
						                               Id = ParseUtility.ParseInt(ps.Attribute("id"), 0),
						                               Title = ParseUtility.ParseString(ps.Element("Title"), ""),
						                               Text = ParseUtility.ParseString(ps.Element("Text"), string.Empty),
						                               TxTime = ParseUtility.ParseDateTime(ps.Element("TxTime"), "dd.MM.yyyy HH:mm:ss", DateTime.MinValue),
						                               CategoryId = ParseUtility.ParseInt(ps.Element("CategoryId"), 0)
						                             }).ToList(),
                   CategoryId = ParseUtility.ParseInt(root.Attribute("id"), 0),
                   CategoryProperties = (from p in (from p in root.Descendants("Property")
                                                    group p by ParseUtility.ParseString(p.Element("Name"), string.Empty))
                                         select new
                                                  {
                                                    // Properties are found with Descendants anywhere
                                                    // under the root and grouped by Name. For each name,
                                                    // only the last element's Value is kept, so a
                                                    // repeated name cannot make ToDictionary fail. For
                                                    // example, two properties named "a" with values "1"
                                                    // and "2" give "a" mapped to "2".
                                                    Name = ParseUtility.ParseString(p.Key, string.Empty),
                                                    Value = ParseUtility.ParseString(p.Last().Element("Value"), string.Empty)
                                                  }).ToDictionary(p => p.Name, p => p.Value)
                 };

      // Each ProgramItem field is checked separately, so a missing segment gives Id 0, empty
      // strings and zero begin and end times. A TimeBegin of 90.5 becomes 1 minute 30.5 seconds.
      if (metadata.Count() <= 0)
      {
        return null;
      }
        return metadata.First();
      }
    }
}
