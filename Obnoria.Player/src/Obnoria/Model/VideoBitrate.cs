/*
 * One selectable stream quality: its display name, bitrate, the brush used to show it, and its
 * URL.
 */
using System.Windows.Media;

namespace Obnoria.Model
{
    public class VideoBitrate
    {
        public string Name { get; set; }
        public int Bitrate { get; set; }
        public Brush Color { get; set; }
        public string Url { get; set; }
    }
}
