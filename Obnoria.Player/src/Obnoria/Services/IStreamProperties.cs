/*
 * Exposes the selectable bitrates, whether the stream is Smooth, and a settable selected bitrate
 * index.
 */
using System.Collections.Generic;
using Obnoria.Model;

namespace Obnoria.Services
{
    public interface IStreamProperties
    {
        List<VideoBitrate> AvailableBitrates { get; }
        bool SelectedStreamIsSmooth { get; }
        int SelectedBitrateIndex { get; set; }
    }
}
