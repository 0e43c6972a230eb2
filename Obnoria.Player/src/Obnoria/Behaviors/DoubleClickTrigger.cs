/*
 * Fires the attached actions when two left-button releases on the element fall within 400 ms;
 * whether the timer is running is the only state, and a running timer marks a pending first click.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace Obnoria.Behaviors
{
    public class DoubleClickTrigger : TriggerBase<UIElement>
    {
        private readonly DispatcherTimer timer;

        public DoubleClickTrigger()
        {
            this.timer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, 400) // controls how long to wait for a second click - the interval for a double mouse click
            };
            this.timer.Tick += this.OnTimerTick;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseButtonUp;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseButtonUp;
            if (this.timer.IsEnabled)
            {
                this.timer.Stop();
            }
        }

        private void OnMouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release inside the window stops the timer and fires, so releases at 0 and 250 ms
            // invoke the actions once.
            if (!this.timer.IsEnabled)
            {
                this.timer.Start();
            }
            else
            {
                this.timer.Stop();
                this.InvokeActions(null);
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // The window has expired, so the next release counts as a first one; releases at 0 and
            // 500 ms never fire.
            this.timer.Stop();
        }
    }
}
