/*
 * Keeps a channel's CurrentProgram and NextProgram in step with the clock by rechecking its
 * Schedule once a minute on a DispatcherTimer, and on demand through forceUpdate. Both properties
 * raise change notifications, so bound views update whenever a tick moves them.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Microsoft.SilverlightMediaFramework;

namespace SELDENOR.Player.Model.Epg
{
    public class Channel : ObservableObject
    {
        public int ChannelId { get; set; }
        public ObservableCollection<ScheduleItem> Schedule { get; set; }

        DispatcherTimer timer;
        /// <summary>
        /// The timer starts as soon as the channel is built, so the first check comes about a
        /// minute later unless forceUpdate is called.
        /// </summary>
        public Channel()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMinutes(1);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        public void forceUpdate()
        {
            this.timer_Tick(null, null);
        }

        /// <summary>
        /// Expects Schedule ordered by SendTime ascending. With items at 10:00, 11:00 and 12:00: at
        /// 09:00 current is 10:00 and next is 11:00; at 11:30 current is 11:00 and next is 12:00;
        /// at 12:30 current is 12:00 and next is null. A null or empty Schedule leaves both
        /// properties unchanged.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            if (Schedule != null && Schedule.Count > 0)
            {
                bool skipCurNextCalc = true;
                bool soonPlay = false;
                DateTime now = DateTime.Now;
                
                if(Schedule[0] != null && Schedule[0].SendTime > now) {
                    soonPlay = true;                
                } else {
                    // A pair is chosen only when previous is strictly before now and next is
                    // strictly after now; if several pairs match, the last one wins.
                    for (int i = 0; i < Schedule.Count - 1; i++)
                    {
                        ScheduleItem previous = Schedule[i];
                        ScheduleItem next = Schedule[i + 1];
                        DateTime previousTime = previous.SendTime;
                        if (previousTime.CompareTo(now) < 0 && next.SendTime.CompareTo(now) > 0)
                        {
                            CurrentProgram = previous;
                            NextProgram = next;
                            skipCurNextCalc = false;
                        }
                    }
                }

                if(soonPlay) {
                    CurrentProgram = Schedule[0];
                    if(Schedule.Count > 1) NextProgram = Schedule[1];
                    return;
                }

                if (skipCurNextCalc)
                {
                    NextProgram = null;
                    CurrentProgram = Schedule[Schedule.Count - 1];
                    return;
                }
            }
        }

        ScheduleItem currentProgram;
        public ScheduleItem CurrentProgram
        {
            get
            {
                return currentProgram;
            }
            set
            {
                currentProgram = value;
                OnPropertyChanged("CurrentProgram");
            }
        }

        ScheduleItem nextProgram;
        public ScheduleItem NextProgram
        {
            get
            {
                return nextProgram;
            }
            set
            {
                nextProgram = value;
                OnPropertyChanged("NextProgram");
            }
        }

        public String ChannelName { get; set; }
    }
}
