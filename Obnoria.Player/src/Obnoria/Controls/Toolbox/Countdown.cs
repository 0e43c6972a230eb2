/*
 * A templated control that counts down to LaunchTime and writes the remaining time into the
 * TextBlock named by the template part. Setting LaunchTime runs startCountdown through the
 * property callback. startCountdown creates a quarter-second DispatcherTimer on first use and
 * reuses it afterwards. Each tick calls updateCounter, which chooses between the day and no-day
 * formats. When the target time passes, updateCounter stops the timer and resets LaunchTime to
 * DateTime.MinValue, which means no countdown; that reset runs startCountdown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Obnoria.Controls.Toolbox
{
    public class Countdown : Control
    {
        /// <summary>
        /// The control template must give its TextBlock this name, or nothing is shown.
        /// </summary>
        private const string textTemplatePart = "CounterText";

        /// <summary>
        /// Custom TimeSpan formats need their literal separators escaped, hence the backslashes;
        /// the default renders 2 h 3 min 4 s as 02:03:04.
        /// </summary>
        public static readonly DependencyProperty CounterFormatProperty = 
            DependencyProperty.Register("CounterFormat", typeof(string), typeof(Countdown), new PropertyMetadata("hh\\:mm\\:ss", null));

        public string CounterFormat
        {
            get { return (string)GetValue(CounterFormatProperty); }
            set { SetValue(CounterFormatProperty, value); }
        }

        public static readonly DependencyProperty CounterFormatWithDaysProperty = 
            DependencyProperty.Register("CounterFormatWithDays", typeof(string), typeof(Countdown), new PropertyMetadata("d\\.hh\\:mm\\:ss", OnCounterFormatWithDaysChanged));

        public string CounterFormatWithDays
        {
            get { return (string)GetValue(CounterFormatWithDaysProperty); }
            set { SetValue(CounterFormatWithDaysProperty, value); }
        }

        static void OnCounterFormatWithDaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Countdown)d).OnCounterFormatWithDaysChanged(e);
        }

        /// <summary>
        /// The static callback forwards to this instance hook. The base does nothing, so a derived
        /// class can react to a new day format.
        /// </summary>
        protected virtual void OnCounterFormatWithDaysChanged(DependencyPropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// The DateTime.MinValue default also serves as the stopped state: startCountdown checks
        /// for it and updateCounter writes it back.
        /// </summary>
        public static readonly DependencyProperty LaunchTimeProperty = 
            DependencyProperty.Register("LaunchTime", typeof(DateTime), typeof(Countdown), new PropertyMetadata(DateTime.MinValue, OnLaunchTimeChanged));

        public DateTime LaunchTime
        {
            get { return (DateTime)GetValue(LaunchTimeProperty); }
            set { SetValue(LaunchTimeProperty, value); }
        }

        static void OnLaunchTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Countdown)d).startCountdown();
        }

        private DispatcherTimer timer;
        private TextBlock countdownText;

        /// <summary>
        /// Runs on every LaunchTime change. The direct updateCounter call at the end fills the text
        /// at once instead of waiting for the first tick.
        /// </summary>
        private void startCountdown()
        {
            if (LaunchTime == DateTime.MinValue)
            {
                timer.Stop();
                if (countdownText != null)
                    countdownText.Text = "";
                return;
            }

            if (timer == null)
            {
                timer = new DispatcherTimer()
                {
                    Interval = TimeSpan.FromSeconds(0.25)
                };
                timer.Tick += updateCounter;
            }

            timer.Start();
            updateCounter(null, null);
        }

        private void updateCounter(object sender, EventArgs e)
        {
            if (LaunchTime > DateTime.Now)
            {
                if (countdownText != null)
                {
                    TimeSpan difference = LaunchTime - DateTime.Now;

                    string format = CounterFormatWithDays;
                    // With 1 day 2 h 3 min 4 s left, Days is 1 and the text is 1.02:03:04. With 2
                    // h 3 min 4 s left, Days is 0 and the short format gives 02:03:04. The short
                    // format has no day field, so it is used only below one day.
                    if (difference.Days == 0)
                        format = CounterFormat;

                    countdownText.Text = difference.ToString(format);
                }
                return;
            }

            // At launch time, setting LaunchTime below re-enters startCountdown, which clears the
            // text. The zero value written afterwards is therefore what stays on screen: 00:00:00
            // with the default format.
            timer.Stop();
            LaunchTime = DateTime.MinValue;
            if (countdownText != null)
                countdownText.Text = TimeSpan.Zero.ToString(CounterFormat);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // This is null when the template has no TextBlock of that name, so every write checks
            // for null. The timer may already be ticking before this runs.
            countdownText = GetTemplateChild(textTemplatePart) as TextBlock;
        }

        public Countdown()
        {
            // Makes the control pick up the default style and template keyed by its own type.
            DefaultStyleKey = typeof(Countdown);
        }
    }
}
