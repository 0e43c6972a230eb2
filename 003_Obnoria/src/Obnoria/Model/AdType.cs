/*
 * Where an ad break sits relative to the main video.
 */
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Data;
using Microsoft.SilverlightMediaFramework.Data.Advertising.Vast;
using Microsoft.SilverlightMediaFramework.Data.Playlists;
using Microsoft.SilverlightMediaFramework.Data.Playlists.MediaElement;
using Microsoft.SilverlightMediaFramework.Utilities;
using Microsoft.SilverlightMediaFramework.Utilities.Extensions;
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
