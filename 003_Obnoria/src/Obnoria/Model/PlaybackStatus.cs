 
/*
 * Outcome of a playback attempt. It is either OK or the reason playback could not start, such as
 * no login, no subscription, geo-blocking, a missing program, an unset bandwidth or a transmission
 * not yet started.
 */
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Data;
using Microsoft.SilverlightMediaFramework.Data.Ads;
using Microsoft.SilverlightMediaFramework.Data.Analytics;
using Microsoft.SilverlightMediaFramework.Data.Playlists;
using Microsoft.SilverlightMediaFramework.Data.Playlists.MediaElement;
using Microsoft.SilverlightMediaFramework.Data.Settings;
using Microsoft.SilverlightMediaFramework.Utilities;
using Obnoria.Model.Helpers;
 

namespace Obnoria.Model
{
    public enum PlaybackStatus { OK, NOT_LOGGED_IN, NO_SUBSCRIPTION, GEO_BLOCKED, NO_PROGRAM, BANDWIDTH_NOT_SET, NOT_STARTED }
}
