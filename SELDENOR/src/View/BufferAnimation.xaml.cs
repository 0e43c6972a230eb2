/*
 * Starts the snurr animation when the control turns visible and stops it on any other visibility
 * change, checking on each layout update.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SELDENOR.View
{
    public partial class BufferAnimation : UserControl
    {
           /// <summary>
           /// Starts as Collapsed, so the first layout pass after the control turns Visible begins
           /// the animation.
           /// </summary>
           private Visibility previousVisibility = Visibility.Collapsed;

           public BufferAnimation()
           {
               InitializeComponent();
           }
        private void BufferAnimation_LayoutUpdated(object sender, EventArgs e)
        {
            if(Visibility != previousVisibility)
            {
                if(Visibility == Visibility.Visible && snurr.GetCurrentState() == ClockState.Stopped)
                {
                    snurr.Begin();
                }
                else
                {
                    snurr.Stop();
                }
                previousVisibility = Visibility;
            }
        }
    }
}
