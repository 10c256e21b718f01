/*
 * OpenGL ES 2.0 view that hosts the RALTAVIO TK421Commander and turns touch input into deferred
 * EventDispatch events. When the surface is created it fires OnCreated, resolves ScreenFit, builds
 * and registers the commander, then fires OnCommanderCreated. Each frame it paces itself to about
 * 16 ms and asks OnRender whether anything changed. If so, and for three frames after, it calls
 * the commander's ExternalRender. It also registers itself as the IRenderingThreadActionQueue so
 * other code can queue work onto the GL thread.
 */
using System;
using Android.Content;
using Android.Opengl;
using Android.Util;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using OpenTK.Graphics.ES20;
using Android.Views;
using Java.Lang;
using Millipede.Core;

namespace Millipede.Droid
{
	public sealed class TK421GLSurfaceView : GLSurfaceView, GLSurfaceView.IRenderer, RALTAVIO.ITK421RenderWindow, IRenderingThreadActionQueue
	{
		public static int ViewWidth = 0;
		public static int ViewHeight = 0;

		public TK421GLSurfaceView(Context ctx) : base(ctx)
		{
			// The client version must be set before SetRenderer, and RenderMode only after it, as
			// GLSurfaceView requires.
			this.SetEGLContextClientVersion(2);
			this.DebugFlags = DebugFlags.CheckGlError | DebugFlags.LogGlCalls;
			this.PreserveEGLContextOnPause = true;
			this.SetRenderer(this);
			TinyIoC.TinyIoCContainer.Current.Register<IRenderingThreadActionQueue>(this);
			this.RenderMode = Android.Opengl.Rendermode.Continuously;
		}

		#region Events

		public Action OnCreated { get; set; }

		public Action OnCommanderCreated { get; set; }

		public Func<bool> OnRender { get; set; }

		#endregion

		RALTAVIO.TK421Commander commander;

		ScreenFit screenFit;

		public override bool OnTouchEvent (MotionEvent e)
		{
			switch (e.ActionMasked) {
			case MotionEventActions.PointerDown:
				{
					DoTouchEvents (e, EventDispatchCore.EventNameTouchDown);
				}
				break;
			case MotionEventActions.Down:
				{
					DoTouchEvents (e, EventDispatchCore.EventNameTouchDown);
				}
				break;
			case MotionEventActions.PointerUp:
				{
					DoTouchEvents (e, EventDispatchCore.EventNameTouchUp);
				}
				break;
			case MotionEventActions.Up:
				{
					DoTouchEvents (e, EventDispatchCore.EventNameTouchUp);
				}
				break;
			case MotionEventActions.Move:
				{
					// Move events carry every active pointer, so one event is sent per pointer;
					// the other cases report only the pointer at ActionIndex.
					for (int j = 0; j < e.PointerCount; j++) {
						DoTouchEvents (e, EventDispatchCore.EventNameTouchMove, j);
					}
				}
				break;
			case MotionEventActions.Cancel:
			case MotionEventActions.Outside:
				{
					DoTouchEvents (e, EventDispatchCore.EventNameTouchCancel);
				}
				break;
			}

			// Always consumes the event so later moves and ups keep arriving.
			return true;
		}

		void DoTouchEvents(MotionEvent touches, string phase, int index = -1)
		{
			if (index == -1) {
				index = touches.ActionIndex;
			}

			var x = touches.GetX (index);
			var y = touches.GetY (index);

			// screenFit is assigned in OnSurfaceCreated, so this depends on the surface existing
			// first. After mapping, the origin moves to the logical centre: with a logical width
			// of 1024, x 0 becomes -512.
			var p = screenFit.ScreenToLogical (x, y);
			p.X -= screenFit.LogicalSize.Width / 2;
			p.Y -= screenFit.LogicalSize.Height / 2;

			// EventTime is in milliseconds; time is stored in seconds.
			var td = new TouchData () {
				x = p.X,
				y = p.Y,
				point = p,
				// Android's first pointer has id 0, which TouchArea reads as no touch.
				id = touches.GetPointerId(index) + 1,
				phase = phase,
				time = touches.EventTime / 1000.0
			};

			// Coalesces moves: if the last queued event is a move from the same pointer, its data
			// is replaced with this newer move instead of queueing another.
			var lastDeferred = EventDispatch.SharedInstance ().LastDeferred ();

			if (lastDeferred != null) {
				if (lastDeferred.eventObject is TouchData) {
					var lastTouchData = (TouchData)lastDeferred.eventObject;

					// we can probably make this smarter, check id, check move, waiting to be actioned, overwrite move we would have moved.
					if (lastTouchData.id == td.id && lastTouchData.phase == EventDispatchCore.EventNameTouchMove && td.phase == EventDispatchCore.EventNameTouchMove) {
						lastDeferred.eventObject = td;
						return;
					}
				}
			}

			EventDispatch.SharedInstance().Defer(phase, td);
		}

		#region Renderer Implementation

		public void Render(Action renderAction)
		{
			// Must be threadsafe

		}

		public void Present()
		{
			// Must be threadsafe
		}

		/// <summary>
		/// Runs the action on the GL thread before the next frame.
		/// </summary>
		public void OnTheRenderingThread(Action doThis)
		{
			QueueEvent(new ActionRunnable(doThis));
		}

		#endregion

		#region RenderWindow Implementation

		public RALTAVIO.ITK421Context GetContext()
		{
			return null;
		}

		#endregion

		#region IRenderer Implementation

		public void OnSurfaceCreated(IGL10 gl, Javax.Microedition.Khronos.Egl.EGLConfig config)
		{
			Log.Verbose("TK421GLSurfaceView#OnSurfaceCreated", "Created");

			// Kept in statics so other code can read the view size.
			ViewWidth = this.Width;
			ViewHeight = this.Height;

			// OnCreated runs before ScreenFit is resolved and before the commander exists;
			// OnCommanderCreated runs after the commander is registered in the container.
			if (OnCreated != null) {
				OnCreated ();
			}

			screenFit = Core.IoC.Resolve<ScreenFit> ();

			commander = new RALTAVIO.TK421Commander(this);

			TinyIoC.TinyIoCContainer.Current.Register<RALTAVIO.TK421Commander>(commander);

			if (OnCommanderCreated != null) {
				OnCommanderCreated ();
			}
		}

		public void OnSurfaceChanged(IGL10 gl, int width, int height)
		{
			Log.Verbose("TK421GLSurfaceView#OnSurfaceChanged", "Size: " + width + "x" + height);
		}

		long lastRender = 0;
		int extraRenders = 0;

		public void OnDrawFrame(IGL10 gl)
		{
			// We want 60fps for TK422 to work better, (request render will work faster than this)
			var thisRender = JavaSystem.NanoTime();
			// Converts nanoseconds to milliseconds, then finds what is left of a 16 ms frame: 10
			// ms since the last frame sleeps 6, and 20 ms sleeps 0. On the first frame lastRender
			// is 0, which gives a large negative value clamped to 0.
			var diff = 16 - ((thisRender - lastRender) / 1000000);

			if (diff > 16) {
				diff = 16;
			} else if (diff < 0) {
				diff = 0;
			}

			if (diff > 0) {
				Java.Lang.Thread.Sleep(diff);
			}

			lastRender = thisRender;

			bool needsRender = false;

			if (OnRender != null) {
				needsRender = OnRender ();
			}

			// A frame that needs rendering is followed by three more renders even if OnRender then
			// returns false; commander stays null until the surface is created.
			if (needsRender || extraRenders > 0) {
				if (commander != null) {
					commander.ExternalRender ();
				}
			}

			if (needsRender) {
				extraRenders = 3;
			} else {
				if (extraRenders > 0) {
					extraRenders--;
				}
			}
		}

		#endregion
	}
}
