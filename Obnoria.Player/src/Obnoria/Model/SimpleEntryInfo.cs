using System;
using System.Windows.Browser;

namespace Obnoria.Model
{
    /// <summary>
    /// NOTE: [ScriptableType] can only be applied to properties and classes with no parameterized constructors
    /// </summary>
    [ScriptableType] //This class can be accessed by JavaScript
    public class SimpleEntryInfo
    {
        /// <summary>
        /// Globally unique identifier for all entries and playlists
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Path or url to entry or playlist XML resource
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Title of item
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Description of the item
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// StreamType of the item: VOD_Basic, VOD_Live, VOD, Live, Live_PVR, PVR
        /// </summary>
        public EntryType EntryType { get; set; }

        /// <summary>
        /// StreamType of the item: VOD_Basic, VOD_Live, VOD, Live, Live_PVR, PVR
        /// </summary>
        public EntryType StreamType
        {
            get { return EntryType; }
        }

        /// <summary>
        /// Stream is direct or delayed
        /// </summary>
        public Boolean Live { get; set; }
        /// <summary>
        /// Stream has ended
        /// </summary>
        public Boolean Ended { get; set; }
    }
}
