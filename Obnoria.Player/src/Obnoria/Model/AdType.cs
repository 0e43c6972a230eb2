/*
 * Where an ad break sits relative to the main video.
 */
using Microsoft.SilverlightMediaFramework.Data;
using Obnoria.ViewModels;

namespace Obnoria.Model
{
    /// <summary>
    /// AdType used to determine the type of AdCue within the SmoothStreamingMedia entrie's AdCue tag.
    /// </summary>
    public enum AdType
    {
        /// <summary>
        /// none is the first member, so an unset AdType reads as none.
        /// </summary>
        none,
        preroll,
        midroll,
        postroll
    };
}
