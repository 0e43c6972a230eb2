 
/*
 * Outcome of a playback attempt. It is either OK or the reason playback could not start, such as
 * no login, no subscription, geo-blocking, a missing program, an unset bandwidth or a transmission
 * not yet started.
 */
using Microsoft.SilverlightMediaFramework.Data;
using Microsoft.SilverlightMediaFramework.Data.Settings;
using Obnoria.Model.Helpers;
 

namespace Obnoria.Model
{
    public enum PlaybackStatus { OK, NOT_LOGGED_IN, NO_SUBSCRIPTION, GEO_BLOCKED, NO_PROGRAM, BANDWIDTH_NOT_SET, NOT_STARTED }
}
