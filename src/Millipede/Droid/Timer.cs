/*
 * Runs a callback again and again at a fixed interval on a System.Timers.Timer, by default every
 * 16.67 ms (60 times a second). Start creates a timer only when none exists, so repeated Start
 * calls don't stack timers until Stop clears it. FrameTimerTask wraps an Action as a Java
 * TimerTask.
 */
using System;

using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;

using Java.Util;

namespace Millipede.Droid
{
    public class Timer
    {
        private const bool useJavaTimer = false;
        private Java.Util.Timer jTimer;
        private System.Timers.Timer cTimer;

        private System.Action callback;

        // Default to 60 fps
        private double interval;

        public Timer(System.Action callback, double interval = 16.666666666666668) 
        {
            this.callback = callback;
            this.interval = interval;
        }

        public void Start()
        {
            if (this.cTimer == null)
            {
                this.cTimer = new System.Timers.Timer(this.interval);
                this.cTimer.Elapsed += (object sender, ElapsedEventArgs e) =>
                {
                    // Elapsed is raised on a thread-pool thread here, so the callback runs off the
                    // UI thread.
                    this.callback();
                };
                this.cTimer.Start();
            }
        }

        public void Stop()
        {
            if (this.jTimer != null)
            {
                this.jTimer.Cancel();
                this.jTimer.Purge();
                this.jTimer = null;
            }

            if (this.cTimer != null)
            {
                this.cTimer.Stop();
                // Clearing the field lets a later Start create a fresh timer.
                this.cTimer = null;
            }
        }
    }

    public class FrameTimerTask : TimerTask
    {
        public Action Action;

        public FrameTimerTask(Action action)
            : base()
        {
            this.Action = action;
        }

        public override void Run()
        {
            this.Action();
        }
    }
}
