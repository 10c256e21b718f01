/*
 * Plays a frame-based clip built from a LibraryClip template. Each UpdateAnimation first advances
 * the playhead by PlaybackSpeed within StartFrame..EndFrame, handling repeats and completion, then
 * rebuilds children from the template frame only when the integer frame changed: children matching
 * by name and template are reused, and the rest are loaded through LibraryManager. Entering a
 * frame fires the actions and sound effects registered for it. Frames count from 1, and the play
 * and goto methods set the range, repeat count and callback before showing their first frame at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALTAVIO
{
	public class AnimatedDisplayObject : DisplayObject
	{
		public AnimatedDisplayObject() : base()
		{
      Playing = false;

			StartFrame = EndFrame = 1;
			PlaybackSpeed = 1;

			CurrentFrame = 1;
			// Starts one below CurrentFrame so the first UpdateFrameContents sees a change and
			// builds the frame.
			PreviousFrame = CurrentFrame - 1;

      lastSetFrame = new Dictionary<string, int>();
		}
		
    /// <summary>
    /// When the frame is unchanged this falls back to the base update; when it changed,
    /// UpdateFrameContents updates the reused children itself.
    /// </summary>
    public override void UpdateAnimation()
    {
      UpdateTimeline();

      if (!UpdateFrameContents())
        base.UpdateAnimation();
    }

    /// <summary>
    /// A fractional playhead lets a PlaybackSpeed below 1 hold frames: at 0.5 the frame reads 1, 1,
    /// 2, 2. Setting CurrentFrame drops any fraction.
    /// </summary>
    float currentFrameFraction;
		public int CurrentFrame { get { return (int)this.currentFrameFraction; } set { this.currentFrameFraction = value; } }
		/// <summary>
		/// Returns the first label in dictionary order whose inclusive range holds the current
		/// frame, or null when none does.
		/// </summary>
		public string CurrentLabel
		{
			get
			{
				foreach(var label in this.TemplateClip.Labels.Values)
				{
					if(CurrentFrame < label.FirstFrame || CurrentFrame > label.LastFrame)
						continue;

					return label.Name;
				}

				return null;
			}
		}

		/// <summary>
		/// Case-insensitive match against any of the given names.
		/// </summary>
		public bool IsCurrentLabel(params string[] labels)
		{
			string label = CurrentLabel;

			foreach(var searchLabel in labels)
			if(string.Equals(label, searchLabel, StringComparison.OrdinalIgnoreCase))
				return true;

			return false;
		}

		/// <summary>
		/// Unknown labels are logged and count as 0 frames.
		/// </summary>
		public int TotalFramesForLabel(string label)
		{
			if (this.TemplateClip.Labels.ContainsKey(label))
				return this.TemplateClip.Labels[label].Duration;
			else
			{
				Console.WriteLine("AnimatedDisplayObject#TotalFramesForLabel Invalid label \"{0}\" for clip \"{1}\".", label, Name);
				return 0;
			}
		}

		public int StartFrame { get; set; }
		public int EndFrame { get; set; }
		public int PreviousFrame {get; set; }

		public bool Playing { get; set; }
		
		/// <summary>
		/// RepeatCount values: -1 loops forever and 0 plays once; UpdateTimeline shows how counts
		/// above 0 behave.
		/// </summary>
		public const int AnimationRepeatForever = -1;
		public const int AnimationPlayOnce = 0;
		public const int FlashAnimatorsCountFrom = 1;
		public int RepeatCount { get; set; }
    public float PlaybackSpeed { get; set; }

	  public bool Loop
	  {
	    get
	    {
	      return this.RepeatCount == AnimationRepeatForever;
	    }
	  }
	  
	  public int TotalFrames { get { return TemplateClip.Frames.Length; } }

    private Dictionary<string, int> lastSetFrame;
    public LibraryClip TemplateClip { get; set; }
    /// <summary>
    /// Returns false without work when there is no template or the frame is unchanged. Otherwise
    /// takes every child off, then for each entry of the new frame reuses the child with the same
    /// name and template or loads a new one, re-adding them in entry order. Children the new frame
    /// does not name are dropped.
    /// </summary>
    protected virtual bool UpdateFrameContents()
    {
      if (TemplateClip == null || PreviousFrame == CurrentFrame)
        return false;

      Frame toFrame = TemplateClip.Frames[CurrentFrame - 1];

      // Indexed by name, so among children that share a name only the last one can be reused.
      Dictionary<string, DisplayObject> keepChildren = new Dictionary<string, DisplayObject>();
      foreach(DisplayObject child in Children)
      {
        keepChildren[child.Name] = child;
      }
      RemoveAllChildren();

      foreach (FrameEntry entry in toFrame.FrameEntries)
      {
				DisplayObject obj = keepChildren.ContainsKey(entry.Name) ? keepChildren[entry.Name] : null;

        if (obj != null && obj.Template == entry.Template)
        {
          keepChildren.Remove(entry.Name);

          obj.LocalTransform = entry.Transform;
          obj.Alpha = entry.Alpha;

          AnimatedDisplayObject animatedObj = obj as AnimatedDisplayObject;
          // Tracks the nested frame last set per entry name, so a reused nested clip is forced to
          // a frame only when its entry's frame changes; otherwise it keeps animating on its own.
          bool gotoNewFrame = lastSetFrame.ContainsKey(entry.Name) && lastSetFrame[entry.Name] != entry.Frame;

          if (entry.Frame > 0 && animatedObj != null && gotoNewFrame && animatedObj.CurrentFrame != entry.Frame)
          {
            if (lastSetFrame.ContainsKey(entry.Name))
            {
              lastSetFrame.Remove(entry.Name);
            }

            lastSetFrame[entry.Name] = entry.Frame;
            animatedObj.GotoAndStop(entry.Frame);
          }
          else
            obj.UpdateAnimation();
        }

        else
        {
          if (lastSetFrame.ContainsKey(entry.Name))
          {
            lastSetFrame.Remove(entry.Name);
          }

          obj = LibraryManager.Instance.LoadFromFrameEntry(entry);
          // New objects record the entry frame so later frames can tell whether it changed.
          lastSetFrame[entry.Name] = entry.Frame;
        }
        
        if (obj != null)
        {
          AddChild(obj);
        }
      }

      // Recorded before the triggers, so an action that calls GotoAndStop on this same frame does
      // not rebuild it again.
      PreviousFrame = CurrentFrame;
      TriggerActionForFrame(CurrentFrame);
      TriggerSFXForFrame(CurrentFrame);

      return true;
    }

		public void Play(Action<AnimatedDisplayObject> onComplete)
		{
			this.Play(AnimationPlayOnce, onComplete);
		}

		public void Play(bool loop, Action<AnimatedDisplayObject> onComplete = null)
		{
			this.Play(loop ? AnimationRepeatForever : AnimationPlayOnce, onComplete);
		}

		/// <summary>
		/// The default plays the whole clip forever.
		/// </summary>
		public void Play(int repeatCount = AnimationRepeatForever, Action<AnimatedDisplayObject> onComplete = null)
		{
			this.GotoAndPlay(1, TemplateClip.Frames.Length, repeatCount, onComplete);
		}

		/// <summary>
		/// A start below 1 becomes 1, and an end of 0, below 1 or past the clip becomes the last
		/// frame, e.g. GotoAndPlay(5) on a 20-frame clip plays 5 to 20. The first frame is shown
		/// immediately.
		/// </summary>
		public void GotoAndPlay(int start, int end = 0, int repeatCount = AnimationRepeatForever, Action<AnimatedDisplayObject> onComplete = null)
		{
			if (start < 1)
				start = 1;

			if (end > TemplateClip.Frames.Length || end < 1)
				end = TemplateClip.Frames.Length;

			CurrentFrame = StartFrame = start;
			EndFrame = end;

			Playing = true;

			this.RepeatCount = repeatCount;
			this.OnComplete = onComplete;

			UpdateFrameContents();
		}

		public void GotoAndPlay(string label, bool loop, Action<AnimatedDisplayObject> onComplete = null)
		{
			this.GotoAndPlay(label, loop ? AnimationRepeatForever : AnimationPlayOnce, onComplete);
		}

		/// <summary>
		/// An unknown label logs and stops on the current frame, and the given onComplete is never
		/// called.
		/// </summary>
		public void GotoAndPlay(string label, int repeatCount = AnimationRepeatForever, Action<AnimatedDisplayObject> onComplete = null)
		{
			if (TemplateClip.Labels.ContainsKey(label))
				this.GotoAndPlay(TemplateClip.Labels[label].FirstFrame, TemplateClip.Labels[label].LastFrame, repeatCount, onComplete);
			else
			{
				Console.WriteLine("AnimatedDisplayObject#GotoAndPlay Invalid label \"{0}\" for clip \"{1}\".", label, Name);
				this.Stop();
			}
		}

		public void Stop()
		{
      GotoAndStop(CurrentFrame);
		}

		/// <summary>
		/// An out-of-range frame or a missing template leaves state untouched. Otherwise pins the
		/// range to the one frame, clears OnComplete and stops playing.
		/// </summary>
		public void GotoAndStop(int frame)
		{
			if (frame < 1 || this.TemplateClip == null || frame > TemplateClip.Frames.Length)
				return;

			OnComplete = null;

			StartFrame = frame;
			EndFrame = frame;
			CurrentFrame = frame;

			this.RepeatCount = AnimationRepeatForever;
			Playing = false;

			UpdateFrameContents();
		}

		public void GotoAndStop(string label)
		{
			if (TemplateClip.Labels.ContainsKey(label))
				this.GotoAndStop(TemplateClip.Labels[label].FirstFrame);
			else
			{
				Console.WriteLine("AnimatedDisplayObject#GotoAndStop Invalid label \"{0}\" for clip \"{1}\".", label, Name);
				this.Stop();
			}
		}

		/// <summary>
		/// Example with range 1..3 and speed 1: after frame 3 the playhead reaches 4. RepeatCount
		/// -1 restarts at 1; RepeatCount 2 drops to 1 and restarts, then reaches 0 on the next pass
		/// and stops; 0 or 1 stops after one pass. Stopping parks on EndFrame before calling
		/// OnComplete.
		/// </summary>
		private void UpdateTimeline()
		{
			if (!Playing)
				return;

			this.currentFrameFraction = this.currentFrameFraction + PlaybackSpeed;
			if (CurrentFrame > EndFrame)
			{
				if (RepeatCount > AnimationPlayOnce)
					RepeatCount--;

				if (RepeatCount != AnimationPlayOnce)
					CurrentFrame = StartFrame;
				else
				{
					CurrentFrame = EndFrame;
					Playing = false;

					if (OnComplete != null)
						OnComplete(this);
				}
			}
		}

		public Action<AnimatedDisplayObject> OnComplete { get; set; }

		/// <summary>
		/// frameNumber counts from 1 within the label, so a label starting at 10 with frameNumber 3
		/// targets frame 12. Unknown labels are ignored.
		/// </summary>
		public void AddAction(Action action, string animationLabel, int frameNumber)
		{
			if (TemplateClip.Labels.ContainsKey(animationLabel))
				AddAction(action, TemplateClip.Labels[animationLabel].FirstFrame + frameNumber - 1);
		}

    Dictionary<int, List<Action>> ActionTriggers = null;
		/// <summary>
		/// Actions fire only when a frame's contents are rebuilt, that is on entering a frame, so a
		/// one-frame loop fires at most once.
		/// </summary>
		public void AddAction(Action action, int frameNumber)
		{
			if (ActionTriggers == null)
				ActionTriggers = new Dictionary<int, List<Action>>();

			if (ActionTriggers.ContainsKey(frameNumber) == false)
				ActionTriggers.Add(frameNumber, new List<Action>());
	
			ActionTriggers[frameNumber].Add(action);
		}

		public void ClearActions()
		{
			if (ActionTriggers != null)
			{
				ActionTriggers.Clear();
				ActionTriggers = null;
			}
		}

		private void TriggerActionForFrame(int frameNo)
		{
			if (ActionTriggers != null && ActionTriggers.ContainsKey(frameNo))
			{
				// The snapshot lets an action add actions or call ClearActions without breaking
				// the loop.
				foreach(var action in ActionTriggers[frameNo].ToArray())
					action();
			}
		}
		
		struct SFXTrigger
		{
			public string sfx;
      public float volume;
      public bool autoPosition;
		}
		
		/// <summary>
		/// Shared by every instance and called with name, volume and pan; sounds are skipped while
		/// it is null.
		/// </summary>
		static Action<string, float, float> sfxAction;
		public static void ConfigureSFX(Action<string, float, float> SFXAction)
		{
			sfxAction = SFXAction;
		}
		
		Dictionary<int, List<SFXTrigger>> SFXTriggers = null;
		public void AddSFX(string sfx, string animationLabel, int frameNumber, float volume = 1, bool autoPosition = false)
		{
			if (TemplateClip.Labels.ContainsKey(animationLabel))
				AddSFX(sfx, TemplateClip.Labels[animationLabel].FirstFrame + frameNumber - 1, volume, autoPosition);
		}

		/// <summary>
		/// Several sounds may be queued on one frame, and they play in the order added.
		/// </summary>
		public void AddSFX(string sfx, int frameNumber, float volume = 1, bool autoPosition = false)
		{
			if (SFXTriggers == null)
				SFXTriggers = new Dictionary<int, List<SFXTrigger>>();

			if (SFXTriggers.ContainsKey(frameNumber) == false)
				SFXTriggers.Add(frameNumber, new List<SFXTrigger>());
			
			SFXTriggers[frameNumber].Add(new SFXTrigger{ sfx = sfx, volume = volume, autoPosition = autoPosition});
		}
		
		private void TriggerSFXForFrame(int frameNo)
		{
			if (SFXTriggers != null && SFXTriggers.ContainsKey(frameNo))
			{
				foreach(var sfx in SFXTriggers[frameNo])
				{
					if(sfx.autoPosition == true)
					{
						// Pan is the world-space centre X divided by 512. Past ±1 the volume falls
						// off and pan clamps: a centre of 640 gives pan 1.25, so the volume is
						// halved and pan becomes 1. At volume 1, a pan beyond about 1.475 drops
						// under the 0.05 cutoff and the sound is skipped.
						var rect = GetBoundsInWorldSpace();
						float screenCentreX = rect.X + rect.Width*0.5f;
						var pan = screenCentreX / 512f;
						var volume = sfx.volume;
						if(Math.Abs(pan) > 1)
						{
							volume *= 1- ((Math.Abs(pan) - 1) * 2);
							if( pan > 0)
								pan = 1;
							else
								pan = -1;
						}
						
						if(volume > 0.05f && sfxAction != null)
							sfxAction(sfx.sfx, volume, pan);
					}
					else
					{
						// Sounds without auto positioning are sent with pan 0.
						if(sfxAction != null)
							sfxAction(sfx.sfx, sfx.volume, 0f);
					}
				}
			}
		}
	}
}
