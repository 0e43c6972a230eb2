/*
 * Builds the player's startup state from the host page's init parameters, and wires player and
 * full-screen events to page-script callbacks. Apply must run first. It subscribes the handlers
 * and then calls applyInitParams, which picks plain, licensed or asset-based playback and stores
 * it in startupPlayback. The playback is given to the player only when the player raises Loaded.
 * At that point the player is registered as a scriptable object and PlayerLoaded is reported. When
 * no video can be identified, a black error panel is returned in place of the player. The
 * extension classes read escaped init values and build a host-and-scheme string from a URI.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using Obnoria.Controls;
using Obnoria.CommonResources.Resources;
using Microsoft.SilverlightMediaFramework.Logging;
using System.Resources;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Media;
using Obnoria.Model.Helpers;
using Obnoria.Model;
using Obnoria.Data;

namespace Obnoria.Utilities.App
{
  public class StandaloneInitializer {

    protected CompletePlayer player;
    protected IDictionary<string, string> initParams;
    /// <summary>
    /// Name under which the player is registered for page script; it is also passed to the
    /// PlayerLoaded callback so script can find the object.
    /// </summary>
    protected String scriptableObjectName = "Player";
    protected ScriptCallbacks callbacks;
    /// <summary>
    /// Filled by applyInitParams and read only in player_Loaded. It stays null when there are no
    /// init params or when the video URL is missing.
    /// </summary>
    protected PlaybackBase startupPlayback;
    protected bool autoPlay;

    public StandaloneInitializer() {
    }

    /// <summary>
    /// Returns the element to show. This is the player itself, or an error panel when the
    /// parameters name no asset and no video URL.
    /// </summary>
    public UIElement Apply(CompletePlayer player, StartupEventArgs e) {
      // Keeps full-screen mode when focus moves to another window, instead of leaving it.
      Application.Current.Host.Content.FullScreenOptions = FullScreenOptions.StaysFullScreenWhenUnfocused;
      callbacks = new ScriptCallbacks();

      this.initParams = e.InitParams;
      this.player = player;
      this.player.Loaded += player_Loaded;
      // Each player event is forwarded to a script callback named after a JavascriptCallbackName
      // value, passing along the event's payload.
      this.player.PlaybackCompleted += (s, args) => callbacks.InvokeCallback(JavascriptCallbackName.PlaybackCompleted.ToString(), args.Result);
      this.player.PlaybackStarted += (s, args) => callbacks.InvokeCallback(JavascriptCallbackName.PlaybackStarted.ToString(), args.Result);
      this.player.CloseRequested += (s, args) => callbacks.InvokeCallback(JavascriptCallbackName.PlayerClosed.ToString());
      this.player.PlaybackFailed += (s, args) => callbacks.InvokeCallback(JavascriptCallbackName.PlaybackFailed.ToString(), args.Message, args.Data);

      this.player.PlayerFailed += (s, args) => callbacks.InvokeCallback(JavascriptCallbackName.PlayerFailed.ToString(), args.Result.Message);

      Application.Current.Host.Content.FullScreenChanged += (s, args) => callbacks.InvokeCallback(JavascriptCallbackName.FullscreenChanged.ToString(), Application.Current.Host.Content.IsFullScreen);

      // Runs after the handlers are attached, so startupPlayback is set before the player can load
      // and read it.
      return applyInitParams();
    }

    protected virtual void player_Loaded(object sender, RoutedEventArgs e) {
      player.AutoPlay = initParams.TryGet(InitParamKey.autoPlay).ParseBool(false);
      // Applies the playback chosen at startup now that the player is loaded; a null value means
      // nothing was chosen.
      player.Playback = startupPlayback;

      // Registration happens before the PlayerLoaded callback, so script receiving that callback
      // can already call into the player.
      HtmlPage.RegisterScriptableObject(scriptableObjectName, player);
      callbacks.InvokeCallback(JavascriptCallbackName.PlayerLoaded.ToString(), scriptableObjectName, player.GetHashCode());
    }

    protected virtual UIElement applyInitParams() {
      // With no init params, no startup playback is chosen and the bare player is shown.
      if (initParams.Count == 0)
        return player;

      int assetId = initParams.TryGet(InitParamKey.assetId).ParseInt(0);
      int itemId = initParams.TryGet(InitParamKey.itemId).ParseInt(0);
      double startPosition = initParams.TryGet(InitParamKey.startPosition).ParseDouble(0);
      int maxBandwidth = initParams.TryGet(InitParamKey.maximumBandwidth).ParseInt(0);
      String licensingUrl = initParams.TryGet(InitParamKey.licensingUrl).ParseString("");

      // "progId" is read as a second key for the asset id when assetId is absent or zero.
      if(assetId==0) {
        assetId = initParams.TryGet("progId").ParseInt(0);
      }

      // A licensing URL forces the URL-based branch even when an asset id is given. For example,
      // assetId=42 with no licensingUrl goes to the Playback branch, while assetId=0 with a
      // videoUrl gives SimplePlayback.
      if (assetId == 0 || licensingUrl.Length > 0)//SIMPLE PLAYBACK CASE OR SIMPLE LICENSED PLAYBACK CASE
      {
        String videoUrl = initParams.TryGet(InitParamKey.videoUrl).ParseString("");
        // Neither an asset id nor a video URL is available, so a localized error message is shown
        // on a black panel in place of the player.
        if (videoUrl.Length == 0)
        {
            //Player needs either an asset ID or a video URL to play back.
            ResourceManager rm = new ResourceManager(typeof(PlayerStrings));
            return new Border()
            {
              Background = new SolidColorBrush(Colors.Black),
              Child = new TextBlock()
              {
                Text = rm.GetString("App_Startup_Error_AssetId"),
                Foreground = new SolidColorBrush(Colors.White)
              }
            };
        }
        if (licensingUrl.Length > 0)//SIMPLE LICENSED PLAYBACK
        {
          // The asset id is kept alongside the licensing URI and may be zero. startPosition is
          // read as seconds, so 12.5 becomes a 12.5-second TimeSpan.
          startupPlayback = new SimpleLicensedPlayback()
          {
            SourceUri = new Uri(videoUrl),
            StartPosition = TimeSpan.FromSeconds(startPosition),
            LicensingUri = new Uri(licensingUrl),
            AssetId = assetId
          };
        }
        else //SIMPLE PLAYBACK
        {
          startupPlayback = new SimplePlayback()
          {
            SourceUri = new Uri(videoUrl),
            StartPosition = TimeSpan.FromSeconds(startPosition)
          };
        }
        return player;
      }
      else //NORMAL PLAYBACK
      {
        // Playback is chosen by asset and item ids, with an optional bandwidth cap.
        startupPlayback = new Playback()
        {
          AssetId = assetId,
          ItemId = itemId,
          StartPosition = TimeSpan.FromSeconds(startPosition),
          MaximumBandwidth = maxBandwidth
        };
        return player;
      }
    }
  }

  public static class IDictionaryExtensions {
    /// <summary>
    /// Returns an empty string when the key is missing or its value is null. Otherwise it undoes
    /// only the %3D and %2C escapes, so values can contain "=" and "," without clashing with the
    /// key=value,... format of init params.
    /// </summary>
    public static String TryGet(this IDictionary<String, String> initParams, String key) {
      if (initParams.ContainsKey(key) && initParams[key] != null)
        return initParams[key].ToString().Replace("%3D", "=").Replace("%2C", ",");
      return "";
    }

    public static String TryGet(this IDictionary<String, String> initParams, InitParamKey key) {
      return initParams.TryGet(key.ToString());
    }
  }

  public static class UriExtensions {
    public static string GetAuthority(this Uri uri) {
      // Relative URIs have no host, so an empty string is returned for them.
      if (uri.IsAbsoluteUri) {
        return uri.Host + (uri.Port == 80 ? "" : ":" + uri.Port);
      } else {
        return "";
      }
    }

    public static string GetAuthorityAndScheme(this Uri uri) {
      return String.Format("{0}://{1}", uri.Scheme, uri.GetAuthority());
    }
  }
}
