/*
 * Turns a ProgramItems XML feed into Item objects, then into InStreamEnvelope elements that tell
 * the player to add, replace or remove timed data. ParseDocument builds the items, with their
 * times shifted by a start offset. ConvertToInstreamEnvelopes compares those items with a
 * caller-owned dictionary that maps each item Id to the last envelope sent for it, emits only the
 * differences and updates that dictionary in place. Each item's content is either its own text
 * parsed as XML or an Item element from CreateItemInstreamEnvelope, which
 * ParseItemInstreamEnvelope reads back. The same dictionary must be passed on every call, since it
 * is the only record of what the player already holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Obnoria.Model;

namespace Obnoria.Data.Mappers
{
    internal class ItemsMapper
    {
        public enum EnvelopeAction
        {
            ADD,
            REMOVE,
            REPLACE,
            /// <summary>
            /// NONE makes CreateItemInstreamEnvelope return a bare Item element, and
            /// CreateInstreamEnvelope writes NONE as ADD whenever content is present.
            /// </summary>
            NONE
        }

        /// <summary>
        /// The root must be ProgramItems, or Element returns null and Descendants throws;
        /// ProgramItem elements are found at any depth. Feed times are seconds shifted by
        /// currentStartOffset: a TimeBegin of 30 with a ten-minute offset gives 00:10:30.
        /// </summary>
        public static List<Item> ParseDocument(XDocument document, TimeSpan currentStartOffset, string imageUrlFormat)
        {
            var xmlItems = document.Element("ProgramItems").Descendants("ProgramItem");
            return (from item in xmlItems
                    select new Item()
                    {
                        ImageUrl = FormatImageUrl(ParseUtility.ParseString(item.Element("Picture"), ""), imageUrlFormat),
                        Title = ParseUtility.ParseString(item.Element("Title"), ""),
                        Text = ParseUtility.ParseString(item.Element("Text"), ""),
                        TimeBegin = TimeSpan.FromSeconds(ParseUtility.ParseDouble(item.Element("TimeBegin"), 0.00)) + currentStartOffset,
                        TimeEnd = TimeSpan.FromSeconds(ParseUtility.ParseDouble(item.Element("TimeEnd"), 0.00)) + currentStartOffset,
                        Id = ParseUtility.ParseInt(item.Element("Id"), 0)
                    }).ToList();
        }

        /// <summary>
        /// When the format holds ".jpg", every ".jpg" is stripped from the url first so the
        /// extension is not doubled: "a/b.jpg" with "{0}_s.jpg" gives "a/b_s.jpg".
        /// </summary>
        private static string FormatImageUrl(string url, string imageUrlFormat)
        {
            if (string.IsNullOrEmpty(imageUrlFormat))
            {
                return url;
            }
            if (imageUrlFormat.Contains(".jpg"))
            {
                url = url.Replace(".jpg", "");
            }

            return string.Format(imageUrlFormat, url);
        }

        /// <summary>
        /// Emits ADD for an Id not yet in inStreamEnvelopeCollection, REPLACE when the stored
        /// envelope's content differs, nothing when it matches, and REMOVE for stored Ids absent
        /// from items. The collection is updated to match, so a second call with unchanged items
        /// and distinct Ids returns an empty list.
        /// </summary>
        public static List<XElement> ConvertToInstreamEnvelopes(List<Item> items, Dictionary<int, XElement> inStreamEnvelopeCollection)
        {
            List<XElement> instreamEnvelopes = new List<XElement>();

            //Create a list so we can keep track of items to remove
            Dictionary<int, XElement> pendingRemove = new Dictionary<int, XElement>(inStreamEnvelopeCollection);

            foreach (Item item in items)
            {
                string itemTextStripped = item.Text.Trim();
                XElement content = null;
                // Text that looks like XML becomes the content itself, stamped with time-begin and
                // time-end in seconds. A failure to parse or stamp it is only logged and leaves
                // content null, so the default Item element is used instead.
                if (IsXml(itemTextStripped))
                {
                    try
                    {
                        content = XDocument.Parse(item.Text).Root;
                        content.Add(new XAttribute("time-begin", item.TimeBegin.TotalSeconds));
                        content.Add(new XAttribute("time-end", item.TimeEnd.TotalSeconds));
                    }
                    catch(Exception ex)
                    {
                        content = null;
                        Microsoft.SilverlightMediaFramework.Logging.Logger.Log(new Microsoft.SilverlightMediaFramework.Logging.DebugLog()
                        {
                            Message = ex.Message,
                            Sender = "ItemsClient"
                        });
                    }
                }
                if(content == null)
                {
                    // Create default Item section from Obnoria properties
                    content = CreateItemInstreamEnvelope(EnvelopeAction.NONE, item);
                }
                
                    if (inStreamEnvelopeCollection.ContainsKey(item.Id))
                    {
                        // Replace
                        XElement innerContentContainer = inStreamEnvelopeCollection[item.Id].Elements().First() as XElement;
                        // The whole serialized element is compared, attributes included, so a
                        // change to the text or the times alone triggers a REPLACE.
                        if (innerContentContainer != null && innerContentContainer.ToString() != content.ToString())
                        {
                            // The REPLACE targets the Id of the envelope last sent for this item
                            // and then takes its place in the collection, so later replacements
                            // and removals target the newest envelope.
                            XElement replace = CreateInstreamEnvelope(content, EnvelopeAction.REPLACE, inStreamEnvelopeCollection[item.Id].Attribute("Id").Value);
                            instreamEnvelopes.Add(replace);

                            // Update collection
                            inStreamEnvelopeCollection.Remove(item.Id);
                            inStreamEnvelopeCollection.Add(item.Id, replace);
                        }
                    }
                    else
                    {
                        //Add
                        XElement add = CreateInstreamEnvelope(content, EnvelopeAction.ADD,"");
                        instreamEnvelopes.Add(add);

                        //Update collection
                        inStreamEnvelopeCollection.Add(item.Id, add);
                    }

                    // Guard for removal list
                    if (pendingRemove.ContainsKey(item.Id))
                    {
                        // Ids still left in pendingRemove after this loop are no longer in the
                        // feed.
                        pendingRemove.Remove(item.Id);
                    }
            }

            //Look for items that we didnt get a hit on (so we can remove them)
            foreach (var i in pendingRemove.Keys)
            {
                instreamEnvelopes.Add(CreateInstreamEnvelope(null, EnvelopeAction.REMOVE,pendingRemove[i].Attribute("Id").Value));

                // Update collection
                if (inStreamEnvelopeCollection.ContainsKey(i))
                {
                    inStreamEnvelopeCollection.Remove(i);
                }
            }

            return instreamEnvelopes;
        }

        private static bool IsXml(string s)
        {
            //We are really only concerned with XML that the player can understand,
            // but that means we'll have to parse the xml twice, so for now we
            // keep it cheeeeap and easy.
            return s.StartsWith("<") && s.EndsWith(">");
        }

        /// <summary>
        /// Null content gives an empty envelope, which is how REMOVE is built. Each call draws a
        /// fresh Guid as the Id, and later REPLACE and REMOVE envelopes name that Id as their
        /// TargetID.
        /// </summary>
        public static XElement CreateInstreamEnvelope(XElement content, EnvelopeAction action, string targetId)
        {
            XElement envelope;
            if (content == null)
            {
                envelope = new XElement("InStreamEnvelope");
            }
            else
            {
                //Put the content in an InStreamEnvelope
                envelope = new XElement("InStreamEnvelope", content);
            }
            envelope.SetAttributeValue("Action", (action == EnvelopeAction.NONE && content != null) ? EnvelopeAction.ADD.ToString() : action.ToString());
            envelope.SetAttributeValue("TargetID", targetId);
            envelope.SetAttributeValue("Id",Guid.NewGuid());  
            envelope.SetAttributeValue("Priority", "0");
            return envelope;

        }

        /// <summary>
        /// The Item attributes hold the item's fields, with times in seconds. item.Text becomes a
        /// text node, so any markup in it is escaped rather than parsed. Any action other than NONE
        /// wraps the Item in an envelope built inline.
        /// </summary>
        public static XElement CreateItemInstreamEnvelope(EnvelopeAction action, Item item)
        {
                // Create Item section
                XElement obnoria = new XElement("Item");
                obnoria.Add(new XAttribute("Id", item.Id));
                obnoria.Add(new XAttribute("Title", item.Title));
                obnoria.Add(new XAttribute("ImageUrl", item.ImageUrl));
                obnoria.Add(new XAttribute("TimeBegin", item.TimeBegin.TotalSeconds));
                obnoria.Add(new XAttribute("TimeEnd",item.TimeEnd.TotalSeconds));
                obnoria.Add(item.Text);

            if (action != EnvelopeAction.NONE)
            {
                XElement content = new XElement("InStreamEnvelope");
                content.Add(new XAttribute("Id", Guid.NewGuid().ToString()));
                content.Add(new XAttribute("Action", action.ToString()));
                content.Add(new XAttribute("TargetID", ""));
                content.Add(new XAttribute("Priority", "0"));
                content.Add(obnoria);
                return content;
            }
            else
            {
                return obnoria;
            }
        }

        /// <summary>
        /// Reverses CreateItemInstreamEnvelope; an element not named Item gives null. Times are
        /// read without an offset because the attributes already hold shifted seconds. Any
        /// exception, including one caused by a null argument, is logged and also gives null.
        /// </summary>
        public static Item ParseItemInstreamEnvelope(XElement envelopeData)
        {
            Item item = null;

            try
            {
                if (envelopeData.Name == "Item")
                {
                    item = new Item()
                    {
                        Id = ParseUtility.ParseInt(envelopeData.Attribute("Id"), 0),
                        Title = ParseUtility.ParseString(envelopeData.Attribute("Title"), ""),
                        ImageUrl = ParseUtility.ParseString(envelopeData.Attribute("ImageUrl"), ""),
                        Text = envelopeData.Value,
                        TimeBegin = TimeSpan.FromSeconds(ParseUtility.ParseDouble(envelopeData.Attribute("TimeBegin"), 0.00)),
                        TimeEnd = TimeSpan.FromSeconds(ParseUtility.ParseDouble(envelopeData.Attribute("TimeEnd"), 0.00))
                    };
                }
            }
            catch
            {
                Microsoft.SilverlightMediaFramework.Logging.Logger.Log(new Microsoft.SilverlightMediaFramework.Logging.DebugLog()
                {
                    Message = "Could not parse instream envelope as item, even if <Item> XML was found.",
                    Sender = "ItemsMapper (static)"
                });
            }

            return item;
        }
    }
}
