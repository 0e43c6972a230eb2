using System;
using System.Windows.Threading;

namespace BrariNo
{
	public class ProtectedTimer
	{
		DispatcherTimer _timer;
		Action _handler;
		string _debugMsg;
		
		public ProtectedTimer(int milliseconds, Action handler, string debugMsg)
		{
			_debugMsg = debugMsg;
			_timer = new DispatcherTimer();
			_handler = handler;
			_timer.Interval = TimeSpan.FromMilliseconds(milliseconds);
			_timer.Tick += new EventHandler(Tick);
			_timer.Start();
		}

		public void Cleanup()
		{
			if (_timer != null)
			{
				_timer.Stop();
				_timer.Tick -= new EventHandler(Tick);
				_timer = null;
			}
			_handler = null;
		}
			
		// timer auto-resets after invoking its callback, but you can explicitly restart the countdown early
		public void Reset()
		{
			_timer.Stop();
			_timer.Start();
		}
		
		public void ChangeInterval(int milliSecs)
		{
			_timer.Interval = TimeSpan.FromMilliseconds (milliSecs);
			_timer.Start();
		}
		
		
		void Tick(object sender, EventArgs ev)
		{
			Utils.ResetBreadCrumbs();
			Utils.RunProtected(_handler, (_debugMsg != null) ? _debugMsg : "ProtectedTimer.Tick");
		}

		//
		// This does the T-SQL WAIT-equivalent. 
		//  - No tight wait 
		//  - Doesn't block, so during the wait, the app is governed by the dispatcher/message handler etc
		// Arguments as you'd expect: a function to run, a delay value in milliseconds, and a debug message
		//
		public static object DelayAction(Action doWork, int timeMs, string debugMsg)
		{
        	var myDispatcherTimer = new DispatcherTimer();
            myDispatcherTimer.Interval = TimeSpan.FromMilliseconds (timeMs) ;
            myDispatcherTimer.Tick += (s, args) =>
        	{
        		myDispatcherTimer.Stop();
                Utils.RunProtected(doWork, (debugMsg != null) ? debugMsg : "ProtectedTimer.DelayAction");
        	};
            myDispatcherTimer.Start();
            return myDispatcherTimer;
		}

		//
		// Cancel the timeout event (so doWork isn't called).
		//
		public static void CancelDelayedAction(object delayedAction)
		{
			DispatcherTimer myDispatcherTimer =  (DispatcherTimer) delayedAction;
			myDispatcherTimer.Stop(); 
		}

	}
}
