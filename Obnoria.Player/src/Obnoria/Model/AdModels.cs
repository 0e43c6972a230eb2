/*
 * Ad data shapes: VideoAd identifies a clip by URI, id and type, and AsxRef describes one playlist
 * reference with its base, bitrate, start time, duration and a smooth-streaming flag.
 */
using System;

namespace Obnoria.Model
{
    public class VideoAd
    {
        public Uri VideoUri { get; set; }
        public int Id { get; set; }
        public AdType AdType { get; set; }
    }

    public class AsxRef
    {
        public string HRef { get; set; }
        public string Base { get; set; }
        public int Bitrate { get; set; }
        public TimeSpan Starttime { get; set; }
        public TimeSpan Duration { get; set; }
        public bool IsSmooth { get; set; }
    }
}
