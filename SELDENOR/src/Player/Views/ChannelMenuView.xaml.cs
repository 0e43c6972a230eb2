/*
 * A channel menu control that fades in and out, driven by a small state machine over storyboards.
 * The constructor wires hover handlers and builds the view model as soon as global settings exist,
 * waiting for the settings-loaded event if needed. The liveChannelState field records which
 * live-menu storyboard is running. Activate, mouse enter and leave, and the storyboard Completed
 * handlers move it between hidden, tease and full-fade states. A separate now/next list fades
 * alongside it once EPG data is present. Clicking a channel raises MenuEvent with the chosen
 * channel and fades everything out.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELDENOR.Player.Model.Epg;
using System.Windows.Media.Animation;
using Obnoria.Data;
using Obnoria.Model;
using SELDENOR.Player.Data;
using SELDENOR.Player.ViewModels;
using System.Windows.Input;
using SELDENOR.Player.Views;
using Microsoft.SilverlightMediaFramework.Data.Settings;
namespace SELDENOR.Player.Views
{
    public partial class ChannelMenuView : UserControl
    {
        /// <summary>
        /// The tease states are the brief hint started by Activate; FADE_IN and FADE_OUT are the
        /// full fade started by hovering.
        /// </summary>
        private enum FadeState
        {
            FADE_IN,
            FADE_IN_TEASE,
            FADE_OUT,
            FADE_OUT_TEASE,
            HIDDEN			
        }

        public event MenuEventHandler MenuEvent;

        /// <summary>
        /// Starts HIDDEN, so the first FadeIn or FadeInTease makes the control visible.
        /// </summary>
        private FadeState liveChannelState = FadeState.HIDDEN;

        public ChannelMenuView()
        {
            InitializeComponent();
			LayoutRoot.MouseEnter += LayoutRoot_MouseEnter;
            LayoutRoot.MouseLeave += LayoutRoot_MouseLeave;

            if (Settings.Global == null)
            {
                // Declared as null first so the lambda can refer to itself and unsubscribe, which
                // makes SetupViewModel run only for the first settings load.
                SettingsLoadedEvent settingsLoaded = null;
                settingsLoaded = (s, e) =>
                {
                    SettingsLoader.OnSettingsLoaded -= settingsLoaded;
                    SetupViewModel();
                };
                SettingsLoader.OnSettingsLoaded += settingsLoaded;
            }
            else
            {
                SetupViewModel();
            }
        }

        private void SetupViewModel()
        {
            ChannelMenuViewModel viewModel = new ChannelMenuViewModel(new ChannelMenuClient(Settings.Global.GetDataSource("ChannelMenu")));
            this.DataContext = viewModel;
            // A disabled control gets a view model but never fetches, so its channel list stays
            // null.
            if (this.IsEnabled) {
                viewModel.Populate();
            }
        }

        /// <summary>
        /// Broadcast a Menu Event when a channel has been selected
        /// </summary>
        private void Channel_Click(object sender, RoutedEventArgs e)
        {
            Button channelButton = (Button)sender;
            // A button with no Tag raises no event but still fades the menu out.
            if(channelButton.Tag != null)
            {
				ChannelAsset selectedChannel = (ChannelAsset)channelButton.Tag;
                this.MenuEvent(this, new MenuEventArgs(MenuEventArgs.EVENT_TYPE.MENU_SELECTED, selectedChannel));
            }
            // Clearing the hover flag first makes FadeOut resume, rather than pause, a fade-out
            // that is already running.
            isMouseOver = false;
			FadeOutNowNext();
            FadeOut();
        }

        /// <summary>
        /// Called when the menu becomes active
        /// </summary>
        public void Activate()
        {
            FadeInTease();
        }

		/// <summary>
		/// Set by the hover handlers and read by FadeIn, FadeOut and FadeInTease to decide whether
		/// a running fade-out is held paused or allowed to continue.
		/// </summary>
		private bool isMouseOver = false;

        /// <summary>
        /// Mouse has entered the channel menu
        /// </summary>
        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
			isMouseOver = true;
            FadeIn();
			// The flag is set when a resumed fade-out also faded the now/next list, so hovering
			// again brings that list back.
			if(nowNextFadeIn) 
				FadeInNowNext();
        }

        /// <summary>
        /// Mouse has left the channel menu
        /// </summary>
        private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
        {
			isMouseOver = false;
            FadeOut();
        }

        /// <summary>
        /// Fades in the Live Menu if it's hidden
        /// </summary>
        private void FadeIn()
        {
            switch (liveChannelState)
            {
                case FadeState.HIDDEN:
                    liveChannelState = FadeState.FADE_IN;
                    this.Visibility = Visibility.Visible;
                    LiveMenuFadeIn.Begin();
                    break;
                case FadeState.FADE_IN_TEASE:
                    liveChannelState = FadeState.FADE_IN;
                    LiveMenuFadeInTease.Stop();
                    LiveMenuFadeIn.Begin();                    
                    break;
                case FadeState.FADE_OUT_TEASE:
                    liveChannelState = FadeState.FADE_IN;
                    LiveMenuFadeOutTease.Stop();
                    LiveMenuFadeIn.Begin();                
                    break;
                case FadeState.FADE_OUT:
                    // In FADE_OUT the fade-out is rewound to its start instead of starting
                    // LiveMenuFadeIn, and the state stays FADE_OUT. With the mouse over, the
                    // fade-out is paused there, so the next MouseLeave resumes it through FadeOut.
                    LiveMenuFadeOut.Seek(TimeSpan.Zero);
					if (isMouseOver) {
						LiveMenuFadeOut.Pause();
					} else {
						NowNextFadeOut.Begin();
						nowNextFadeIn = true;
						LiveMenuFadeOut.Resume();
					}
					break;
            }
        }

        /// <summary>
        /// Called when the fade in animation completes
        /// </summary>
        private void OnFadeInComplete(object sender, EventArgs e)
        {
			// If nothing has changed the state since FadeIn, a finished fade-in leads straight
			// into FadeOut. Hover only holds the menu up by pausing it on a later FadeIn or
			// FadeOut call.
			FadeInNowNext();
            //Auto-fade out?
			if ( liveChannelState == FadeState.FADE_IN )
				FadeOut();
        }
		
		/// <summary>
		/// True while the now/next list has been faded out but the menu is still showing. It is
		/// cleared when the list fades back in or when the menu's fade-out completes.
		/// </summary>
		private bool nowNextFadeIn = false;

		/// <summary>
		/// Fades in the NowNext list when it's expanded
		/// </summary>
		private void FadeInNowNext() 
		{
			// Without EPG data nothing happens and the flag keeps its value, so a later hover
			// tries again.
			if( this.DataContext != null && (this.DataContext as ChannelMenuViewModel).Epg != null)
			{
				NowNextList.Visibility = Visibility.Visible;
				NowNextFadeIn.Begin();
				nowNextFadeIn = false;
			}
		}

		/// <summary>
		/// Fades out the NowNext list
		/// </summary>
		private void FadeOutNowNext()
		{
			NowNextFadeOut.Begin();
		}

        /// <summary>
        /// Fades the Live Menu out if it's visible
        /// </summary>
        private void FadeOut()
        {
            // Only FADE_IN and FADE_OUT are handled; hidden and tease states are left to their own
            // storyboards.
            switch (liveChannelState)
            {
                case FadeState.FADE_IN:
                    liveChannelState = FadeState.FADE_OUT;
                    LiveMenuFadeOut.Begin();
                    break;
                case FadeState.FADE_OUT:
					// A repeated call during FADE_OUT pauses the fade while hovered. Otherwise it
					// fades the now/next list, marks it for re-showing, and lets the menu's
					// fade-out continue.
					if (isMouseOver) {
						LiveMenuFadeOut.Pause();
					} else {
						NowNextFadeOut.Begin();
						nowNextFadeIn = true;
						LiveMenuFadeOut.Resume();
					}
                    break;
            }
        }

        /// <summary>
        /// Called when the fade out animation completes
        /// </summary>
        private void OnFadeOutComplete(object sender, EventArgs e)
        {
            // Collapses the menu only if the state still reads FADE_OUT, so a completion arriving
            // after another transition does not hide it.
            if (this.liveChannelState == FadeState.FADE_OUT)
            {
                liveChannelState = FadeState.HIDDEN;
                this.Visibility = Visibility.Collapsed;
            }
			// Cleared whether or not the menu was hidden, which drops any pending now/next
			// re-fade.
			nowNextFadeIn = false;
        }

        /// <summary>
        /// Fades in the Live Menu tease (indicating to the user the menu exists)
        /// </summary>
        private void FadeInTease()
        {
            switch (liveChannelState)
            {
                case FadeState.HIDDEN:
                    liveChannelState = FadeState.FADE_IN_TEASE;
                    this.Visibility = Visibility.Visible;
                    LiveMenuFadeInTease.Begin();
                    break;
                // During FADE_OUT_TEASE the tease fade-out is rewound to its start, which keeps
                // the hint on screen longer without changing state. The FADE_IN and FADE_IN_TEASE
                // states are left untouched.
                case FadeState.FADE_OUT_TEASE:
                    LiveMenuFadeOutTease.Seek(TimeSpan.Zero);
                    break;
                case FadeState.FADE_OUT:
                    // Unlike the same case in FadeIn, this path neither fades the now/next list
                    // nor sets nowNextFadeIn.
                    LiveMenuFadeOut.Seek(TimeSpan.Zero);
					if (isMouseOver) {
						LiveMenuFadeOut.Pause();
					} else
					{
						LiveMenuFadeOut.Resume();
					}
                    break;
            }
        }

        /// <summary>
        /// Called when the Fade In Tease animation completes
        /// </summary>
        private void OnFadeInTeaseComplete(object sender, EventArgs e)
        {
            // The tease moves on only if hovering has not promoted it to FADE_IN in the meantime.
            if (liveChannelState == FadeState.FADE_IN_TEASE)
            {
                FadeOutTease();
            }
        }

        /// <summary>
        /// Fades out the Live menu after a tease
        /// </summary>
        private void FadeOutTease()
        {
            switch (liveChannelState)
            {
                case FadeState.FADE_IN_TEASE:
                    liveChannelState = FadeState.FADE_OUT_TEASE;
                    LiveMenuFadeOutTease.Begin();
                    break;
            }
        }

        /// <summary>
        /// Called when the Fade Out Tease animation completes
        /// </summary>
        private void OnFadeOutTeaseComplete(object sender, EventArgs e)
        {
            // Hides the menu only when no hover or re-tease has changed the state while the tease
            // fade-out was playing.
            if (liveChannelState == FadeState.FADE_OUT_TEASE)
            {
                liveChannelState = FadeState.HIDDEN;
                this.Visibility = Visibility.Collapsed;
            }
        }

		/// <summary>
		/// Collapsing the list after its fade makes it stop taking layout space until FadeInNowNext
		/// shows it again.
		/// </summary>
		private void NowNextFadeOut_Completed(object sender, EventArgs e) {
			NowNextList.Visibility = Visibility.Collapsed;
		}
    }
}
