/*
 * Turns a display object into a pressable button driven by two touch areas. The inner hit region
 * is a polygon, rectangle or padded bounds, and a touch must begin there; an outer rectangle
 * around that region, grown by 20 on every side, tracks whether the finger is still near. Touch
 * events from both areas flow into Update, which switches animation frames, plays the down sound
 * and raises OnTouched or OnUntouched. An inner touch-up runs HandleRelease, which fires the
 * action. Sounds and a deferral hook are shared by all buttons through ConfigureButtons.
 */
using System;
using System.Drawing;

using TinyIoC;

using RALTAVIO;

namespace Millipede.Core
{
	public class Button : IDisposable
	{
		public    Action OnTouched;
		public    Action OnUntouched;
		public    Action OnCancelled;
		/// <summary>
		/// Action run on a completed press; the Action&lt;Button&gt; constructors wrap theirs so it
		/// receives this button.
		/// </summary>
		Action doThis;
		
		public RALTAVIO.DisplayObject DisplayObject  { get; private set; }
		public Polygon       TouchPolygon    { get; private set; }
		public RectangleF    TouchRect       { get; private set; }
		public bool          UseRect         { get; private set; }
		TouchArea            touchAreaInner;
		TouchArea            touchAreaOuter;
		EventDispatch eventDispatch;

		/// <summary>
		/// Static settings shared by every Button and set by ConfigureButtons; when
		/// delayedCallbackFunction is null, actions run immediately.
		/// </summary>
		private static Action<Action> delayedCallbackFunction;
		private static string audioButtonDown;
		private static string audioButtonUp;
		private static IAudioEngine audioEngine;

		float boundsPadding;
		int upFrame;
		int downFrame;
		
		/// <summary>
		/// Shared setup, with frames defaulting to 1 up and 2 down. Enabled is still false here, so
		/// the Update called by SetFrames stops at IsReceivingTouches before reading the touch
		/// areas, which do not exist yet.
		/// </summary>
		Button( RALTAVIO.DisplayObject displayObject, EventDispatch eventDispatch )
		{
			this.eventDispatch = eventDispatch;
	
			DisplayObject  = displayObject;
			SetFrames( 1, 2 );
		}

		public Button( RALTAVIO.DisplayObject displayObject, Action doThis, EventDispatch eventDispatch = null )
			: this( displayObject, eventDispatch )
		{
			this.doThis = doThis;
			// Enabled must be set last: its first true creates the touch areas, which read
			// TouchRect, UseRect, TouchPolygon and boundsPadding, so those must already be
			// assigned.
			Enabled     = true;
		}

		public Button( RALTAVIO.DisplayObject displayObject, Action<Button> doThis, EventDispatch eventDispatch = null )
			: this( displayObject, eventDispatch )
		{
			this.doThis = () => { doThis( this ); };
			Enabled     = true;
		}
		
		public Button( RALTAVIO.DisplayObject displayObject, RectangleF rect, Action doThis, EventDispatch eventDispatch = null )
		{
			this.eventDispatch = eventDispatch;
			this.doThis        = doThis;
			DisplayObject      = displayObject;
			TouchRect          = rect;
			UseRect            = true;
			SetFrames( 1, 2 );
			Enabled            = true;
		}

		public Button( RALTAVIO.DisplayObject displayObject, RectangleF rect, Action<Button> doThis, EventDispatch eventDispatch = null )
			: this( displayObject, eventDispatch )
		{
			this.doThis   = () => { doThis( this ); };
			TouchRect     = rect;
			UseRect       = true;
			Enabled       = true;
		}
		
		public Button( RALTAVIO.DisplayObject displayObject, Polygon polygon, Action doThis, EventDispatch eventDispatch = null )
		{
			this.eventDispatch = eventDispatch;
			this.doThis        = doThis;
			DisplayObject      = displayObject;
			TouchPolygon       = polygon;
			SetFrames( 1, 2 );
			Enabled            = true;
		}

		public Button( RALTAVIO.DisplayObject displayObject, float boundsPadding, Action doThis, EventDispatch eventDispatch = null )
		{
			this.eventDispatch = eventDispatch;
			this.doThis        = doThis;
			DisplayObject      = displayObject;
			this.boundsPadding = boundsPadding;
			SetFrames( 1, 2 );
			Enabled            = true;
		}

		public static void ConfigureButtons( Action<Action> withDelayedCallbackFunction, string withAudioButtonDown, string withAudioButtonUp )
		{
			delayedCallbackFunction = withDelayedCallbackFunction;
			audioButtonDown = withAudioButtonDown;
			audioButtonUp = withAudioButtonUp;

			// The engine is resolved only when a sound is given, and both sounds load under the
			// same group name.
			if( audioButtonDown != null || audioButtonUp != null ) {
				audioEngine = TinyIoCContainer.Current.Resolve<IAudioEngine>();
			}

			if( audioButtonDown != null ) {
				audioEngine.Load( audioButtonDown, "Button", false, AudioPlayMode.Replace, 1 );
			}
			if( audioButtonUp != null ) {
				audioEngine.Load( audioButtonUp, "Button", false, AudioPlayMode.Replace, 1 );
			}
		}

		void CreateTouchAreas()
		{
			// Inner shape priority: polygon first, then rectangle, then the object's bounds grown
			// by boundsPadding.
			if( TouchPolygon != null) {
				touchAreaInner = TouchArea.Polygon( DisplayObject, TouchPolygon, eventDispatch );
			}
			else if( UseRect ) {
				touchAreaInner = TouchArea.Rect( DisplayObject, TouchRect, eventDispatch );
			}
			else {
				touchAreaInner = TouchArea.Bounds( DisplayObject, eventDispatch, boundsPadding );
			}
		
			touchAreaInner.OnTouchDown   += Update;
			touchAreaInner.OnTouchMove   += Update;
			// Only the inner area's touch-up fires the action; the outer area's touch-up only
			// refreshes the visual state.
			touchAreaInner.OnTouchUp     += HandleRelease;
			
			// Create an expanded touch area for animated cancelling
			RectangleF r = UseRect ? TouchRect : MilliMath.ExpandFromCenter( DisplayObject.GetBounds( null ), boundsPadding );
			if( TouchPolygon != null ) {
				r = TouchPolygon.Bounds;
			}
			// Grows the outer rectangle by 20 on each side, so (0,0,100,50) becomes
			// (-20,-20,140,90) and the finger can slide into that margin without losing the press.
			r.X           -= 20f;
			r.Y           -= 20f;
			r.Width       += 40f;
			r.Height      += 40f;
			touchAreaOuter = TouchArea.Rect( DisplayObject, r, eventDispatch );
			
			touchAreaOuter.OnTouchDown   += Update;
			touchAreaOuter.OnTouchMove   += Update;
			touchAreaOuter.OnTouchUp     += Update;
		}

		bool isDown;
		bool enabled;
		public bool Enabled
		{
			get { return enabled; }
			set {
				if( enabled != value ) {
					enabled = value;
					// Touch areas are created lazily on the first enable; Update(null) then
					// redraws the frame for the new state.
					if( enabled && touchAreaInner == null ) {
						CreateTouchAreas();
					}
					if( touchAreaInner != null ) {
						touchAreaInner.Enabled = enabled;
					}
					if( touchAreaOuter != null ) {
						touchAreaOuter.Enabled = enabled;
					}
					Update( null );
				}
			}
		}
		
		/// <summary>
		/// True from an accepted release until the action has run; while it is set, further
		/// releases and CancelTouch are ignored.
		/// </summary>
		public bool IsReleasing { get; private set; }

		public void SetFrames( int upFrame, int downFrame )
		{
			this.upFrame = upFrame;
			this.downFrame = downFrame;

			Update( null );
		}

		public TouchArea TouchDownArea
		{
			get { return touchAreaInner; }
		}

		public bool IsReceivingTouches()
		{
			return enabled && ( DisplayObject == null || IsObjectVisible( DisplayObject ) );
		}

		public bool DisableButtonSounds { get; set; }

		private bool IsObjectVisible( RALTAVIO.DisplayObject displayObject )
		{
			// The object counts as invisible if it is hidden or nearly transparent at this level
			// or any ancestor, found by walking up through Parent.
			if( !displayObject.Visible || displayObject.Alpha < 0.01 ) {
				return false;
			}

			if( displayObject.Parent != null ) {
				return IsObjectVisible( displayObject.Parent );
			}

			return true;
		}

		void Update( TouchArea touchArea )
		{
			var animatedClip = DisplayObject as AnimatedDisplayObject;
			if( animatedClip != null ) {
				// Pressed means a touch began in the inner area and is still over the outer area.
				// The isDown guard makes the down sound, frame change and OnTouched happen once
				// per press. The other branch runs on every call while the button is not pressed,
				// so OnUntouched can fire repeatedly.
				if( IsReceivingTouches() && touchAreaInner.IsTouched && touchAreaOuter.IsTouchOver ) {
					if( !isDown ) {
						isDown = true;
						if( audioButtonDown != null && !DisableButtonSounds ) {
							audioEngine.Play( audioButtonDown, 0.4f );
						}
						animatedClip.GotoAndStop( downFrame );
						if( OnTouched != null ) {
							OnTouched();
						}
					}
				} else {
					isDown = false;
					animatedClip.GotoAndStop( upFrame );
					if( OnUntouched != null ) {
						OnUntouched();
					}
				}
			}
		}
		
		void HandleRelease( TouchArea touchArea )
		{
			if( !IsReleasing ) {
				if( DisplayObject is AnimatedDisplayObject ) {
					( DisplayObject as AnimatedDisplayObject ).GotoAndStop( upFrame );
					if( OnUntouched != null ) {
						OnUntouched();
					}
				}
				// The action fires only if the finger is still over the outer area at release.
				// TouchArea raises OnTouchUp before clearing its state, so IsTouched is still true
				// here.
				if( Enabled && IsObjectVisible( DisplayObject ) && touchAreaInner.IsTouched && touchAreaOuter.IsTouchOver ) {
					IsReleasing = true;
					if( audioButtonUp != null && !DisableButtonSounds ) {
						audioEngine.Play( audioButtonUp, 0.6f );
					}
					if( delayedCallbackFunction != null ) {
						// With a deferral hook, IsReleasing stays true until the deferred action
						// runs, which blocks a second release in the meantime.
						delayedCallbackFunction( () => {
							if( doThis != null ) {
								doThis();
							}
							IsReleasing = false;
						});
					} else {
						if( doThis != null ) {
							doThis();
						}
						IsReleasing = false;
					}
				}
			}
		}
		
		public void CancelTouch()
		{
			// Resets both areas so further events for that touch are not tracked, returns to the
			// up frame, and raises OnUntouched and OnCancelled.
			if( !IsReleasing ) {
				if( touchAreaInner != null ) {
					touchAreaInner.CancelTouch();
				}
				if( touchAreaOuter != null ) {
					touchAreaOuter.CancelTouch();
				}
				if( DisplayObject is AnimatedDisplayObject ) {
					( DisplayObject as AnimatedDisplayObject ).GotoAndStop( upFrame );
					if( OnUntouched != null ) {
						OnUntouched();
					}
				}
				if( OnCancelled != null ) {
					OnCancelled();
				}
			}
		}
		
		public void Dispose()
		{
			if( touchAreaInner != null ) {
				touchAreaInner.Dispose();
				touchAreaInner = null;
			}
			if( touchAreaOuter != null ) {
				touchAreaOuter.Dispose();
				touchAreaOuter = null;
			}
			TouchPolygon = null;
			DisplayObject = null;
			doThis        = null;

			OnTouched     = null;
			OnCancelled   = null;
		}
		
	#region Touch precendece methods
		
		/// <summary>
		/// These methods work on the inner areas and return this for chaining. Give makes this
		/// button ignore touch-downs that also land on the other area; Take does the reverse. They
		/// need the touch areas, which exist from construction until Dispose.
		/// </summary>
		public Button GiveTouchPrecedence( Button button )
		{
			touchAreaInner.GivePrecedenceToTouchArea( button.touchAreaInner );
			return this;
		}

		public Button GiveTouchPrecedence( TouchArea area )
		{
			touchAreaInner.GivePrecedenceToTouchArea( area );
			return this;
		}

		public Button TakeTouchPrecedence( Button button)
		{
			button.touchAreaInner.GivePrecedenceToTouchArea( touchAreaInner );
			return this;
		}

		public Button TakeTouchPrecedence( TouchArea area )
		{
			area.GivePrecedenceToTouchArea( touchAreaInner );
			return this;
		}

		public Button RemovePrecedence( Button button )
		{
			touchAreaInner.RemovePrecedence( button.touchAreaInner );
			return this;
		}

		public Button RemovePrecedence( TouchArea area )
		{
			touchAreaInner.RemovePrecedence( area );
			return this;
		}

		public Button ClearPrecedence()
		{
			touchAreaInner.ClearPrecedence();
			return this;
		}
		
	#endregion
	}
}
