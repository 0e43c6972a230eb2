/*
 * Holds one video source and its playback settings, sorting its single address into a smooth or
 * plain stream address by whether it contains "manifest".
 */
using System;

namespace Obnoria.Model
{
    public class Video
    {
        public Uri VideoUri { get; set; }

        public Uri SmoothVideoUri
        {
            get
            {
                // The address is lowercased before matching, so ".../Manifest" also counts as
                // smooth.
                if (VideoUri != null && VideoUri.ToString().ToLower().IndexOf("manifest") > 0)
                    return VideoUri;
                return null;
            }
        }

        public Uri StreamVideoUri
        {
            get
            {
                // Returns the address only when "manifest" appears nowhere in it.
                if (VideoUri != null && VideoUri.ToString().ToLower().IndexOf("manifest") == -1)
                    return VideoUri;
                return null;
            }
        }

        /// <summary>
        /// False when VideoUri is null.
        /// </summary>
        public bool IsSmooth { get { return SmoothVideoUri != null; } }

        public int Bitrate { get; set; }

        public TimeSpan TimeBegin { get; set; }
        public TimeSpan TimeEnd { get; set; }

        public TimeSpan StartPosition { get; set; }

        public bool IsFallbackStream { get; set; }

        public bool IsLive { get; set; }

        public string ServerName { get; set; }

        public bool IsWidescreen { get; set; }
    }
}
