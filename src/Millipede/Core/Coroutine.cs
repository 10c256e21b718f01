/*
 * Runs frame-stepped routines. A Coroutine wraps an enumerator of IYield objects and advances it
 * one yield at a time, and yield objects such as the frame and second counters report when they
 * are done. Start must be called once before StepAndCheckCompletion, because it moves the
 * enumerator to its first yield. On each step the current yield is checked: a nested Coroutine is
 * waited on until its completed or cancelled flag is set, a YieldCancel marks this routine
 * cancelled, and any other yield is stepped itself. Static helpers build yields, and YieldOneFrame
 * and YieldCancel are shared instances created on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RALTAVIO;

namespace Millipede.Core
{
    public class Coroutine : IYield
    {
        private IEnumerator<IYield> enumerator;

        // Singletons
        private static YieldOneFrame yieldOneFrame;
        private static YieldCancel yieldCancel;

        /// <summary>
        /// The field is assigned before the null check, but the exception still escapes the
        /// constructor, so no instance with a null enumerator is ever returned.
        /// </summary>
        public Coroutine(IEnumerator<IYield> enumerator)
        {
            this.enumerator = enumerator;
            if (enumerator == null)
            {
                throw new ArgumentNullException(@"Coroutine - the Coroutine was sent a null enumerator!");
            }
        }

        public bool started { get; protected set; }

        public bool completed { get; protected set; }

        public bool cancelled { get; protected set; }

        public IYield Current => enumerator.Current;

        /// <summary>
        /// Advances the enumerator to its first yield, and only on the first call. It returns true
        /// when the routine is now waiting on a yield. It returns false when the routine ended
        /// without yielding, which also sets completed, or when it was already started, which
        /// leaves the flags unchanged.
        /// </summary>
        public bool Start()
        {
            if (!started)
            {
                started = true;

                if (enumerator.MoveNext())
                    return true;
                else
                    completed = true;
            }
            return false;
        }

        /// <summary>
        /// Returns true once the routine has finished or been cancelled, which is the signal
        /// CoroutineManager uses to drop it. A call advances the enumerator by at most one yield. A
        /// yield that completes on this call therefore only hands over to the next yield, and that
        /// next yield is first checked on the following call.
        /// </summary>
        public bool StepAndCheckCompletion()
        {
            if (!started)
                throw new InvalidOperationException(@"Coroutine - a coroutine must be started before it can be stepped!");
            if (enumerator.Current != null)
            {
                bool completeForStep = false;
                // A nested coroutine is not stepped here; this routine only reads its completed
                // and cancelled flags, so something else must step it.
                if (enumerator.Current is Coroutine)
                {
                    var coroutine = enumerator.Current as Coroutine;
                    completeForStep = coroutine.completed || coroutine.cancelled;
                }
                else
                {
                    // The cancel check comes before any stepping. Cancelling returns true without
                    // advancing the enumerator, so Current stays the cancel object.
                    if (enumerator.Current is YieldCancel)
                    {
                        cancelled = true;
                        return true;
                    }
                    else if (enumerator.Current.StepAndCheckCompletion())
                    {
                        completeForStep = true;
                    }
                }

                if (completeForStep)
                {
                    // MoveNext returning false means the enumerator body has ended, so the routine
                    // is marked completed.
                    if (!enumerator.MoveNext())
                    {
                        this.completed = true;
                        return true;
                    }
                }
            }
                else
                {
                    throw new InvalidOperationException(
                        @"Coroutine ERROR - a coroutine enumerator method must not return null, it indicates there's a problem with one of the yield return objects!");
                }

            return false;
        }

        public static YieldOneFrame YieldOneFrame
        {
            get
            {
                if (yieldOneFrame == null)
                {
                    yieldOneFrame = new YieldOneFrame();
                }
                return yieldOneFrame;
            }
        }

        public static YieldCancel YieldCancel
        {
            get
            {
                if (yieldCancel == null)
                {
                    yieldCancel = new YieldCancel();
                }
                return yieldCancel;
            }
        }

        public static YieldForFrames YieldForFrames(int frames)
        {
            return new YieldForFrames(frames);
        }

        public static YieldForSeconds YieldForSeconds(double seconds, double fps = 60)
        {
            return new YieldForSeconds(seconds, fps);
        }

        public static YieldCondition YieldCondition(YieldCondition.YieldComplete complete)
        {
            return new YieldCondition(complete);
        }

        public static YieldTween YieldTween(Tween tween)
        {
            return new YieldTween(tween);
        }

        /// <summary>
        /// The clip starts playing from the label immediately, before the returned yield is ever
        /// stepped.
        /// </summary>
        public static YieldForFrames YieldForAnimation(AnimatedDisplayObject clip, string animationName)
        {
            int frames = clip.TotalFramesForLabel(animationName);
            clip.GotoAndPlay(animationName);
            // We need twice as many frames as the animation lasts for because we need to catch frames going up and going down
            return new YieldForFrames(frames * 2);
        }

    }

    /// <summary>
    /// Counts down once per step. With frames = 3, steps return false, false, true, and further
    /// steps keep returning true because the counter stops at zero.
    /// </summary>
    public class YieldForFrames : IYield
    {
        private int frames;

        public YieldForFrames(int frames)
        {
            this.frames = frames;

            if (frames <= 0)
            {
                throw new ArgumentException("YieldForFrames - requires a frame number higher than zero!");
            }
        }

        public bool StepAndCheckCompletion()
        {
            // frame number presumes it will run atleast once!
            if (frames > 0)
            {
                frames--;
            }

            return frames == 0;
        }
    }

    /// <summary>
    /// Converts a duration into a frame count at a fixed rate and then counts down like
    /// YieldForFrames.
    /// </summary>
    public class YieldForSeconds : IYield
    {
        private uint frames;

        public YieldForSeconds(double seconds, double fps = 60)
        {
            // The cast truncates: 0.5 s at 60 fps gives 30 frames, while 0.01 s at 60 fps gives 0
            // frames and throws below.
            this.frames = (uint)(seconds * fps);
            if (frames == 0)
            {
                throw new ArgumentException(@"YieldForSeconds - requires a number higher than zero!");
            }
        }

        public bool StepAndCheckCompletion()
        {
            if (frames > 0)
            {
                frames--;
            }

            return frames == 0;
        }
    }
}
