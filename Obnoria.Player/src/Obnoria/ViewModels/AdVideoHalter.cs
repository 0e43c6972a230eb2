using System;
using System.Windows;
using Microsoft.SilverlightMediaFramework.Data;
using Obnoria.Model;
using Obnoria.ViewModels;

namespace Obnoria.ViewModels
{
    /// <summary>
    /// Object for persisting values about a video that is paused in the middle to play another video,
    /// used for playing preroll ads etc.
    /// </summary>
    class AdVideoHalter
    {
        public Video VideoToBeResumed { get; set; }
        public bool IsHaltingAdPlaying { get; set; }
    }
}
