/*
 * Data holder for one schedule entry: titles, episode and season identifiers, synopses, an image
 * URL, and timing kept both as DateTime values and as strings. No logic ties these together.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SELDENOR.Player.Model.Epg
{
    public class ScheduleItem
    {
        public int DurationInMinutes { get; set; }
        public DateTime SendDate { get; set; }
        public DateTime SendTime { get; set; }
        public String StartTime { get; set; }
        public String EndTime { get; set; }
        public String Title { get; set; }
        public String OriginalTitle { get; set; }
        public String EpisodeTitle { get; set; }
        public String EpisodeNumber { get; set; }
        public String SeasonNumber { get; set; }
        public String SynopsisGeneral { get; set; }
        public String SynopsisEpisode { get; set; }
        public String ImageUrl { get; set; }
        /// <summary>
        /// Every property starts at its default, so DurationInMinutes is 0 and the strings are null
        /// until a caller sets them.
        /// </summary>
        public ScheduleItem()
        {
        }
    }
}
