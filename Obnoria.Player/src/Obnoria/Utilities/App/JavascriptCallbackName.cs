/*
 * Names of the page callbacks for player load, playback start, completion and failure, closing,
 * fullscreen changes and player failure.
 */
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Obnoria.Utilities.App
{
    public enum JavascriptCallbackName 
    {
        PlayerLoaded, 
        PlaybackCompleted, 
        PlaybackStarted,
        PlayerClosed, 
        FullscreenChanged,
        PlaybackFailed, 
        PlayerFailed
    }
}
