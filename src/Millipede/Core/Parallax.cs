using System;
using System.Collections.Generic;
using System.Drawing;
using RALTAVIO;

namespace Millipede.Core
{
	/// <summary>
	/// Moves a set of display layers at different rates from one shared offset: drags on an
	/// internal TouchArea move OffsetX/OffsetY, clamped to the min/max bounds or damped past them
	/// when Bounce is set, and releasing the touch starts an eased fling tween toward a clamped
	/// target. Update must be called each frame; it advances any tween one step and then places
	/// each layer at its own base offset plus its scalar times the shared offset. Layers become
	/// children of View, and Dispose detaches the layers and the view and drops all handlers.
	/// </summary>
	public class Parallax : IDisposable
	{
		#region enums and structs

		#region ParallaxEventArgs
		/// <summary>
		/// destinationX/Y carry the current offset for down, move and cancel, and the tween target
		/// for up.
		/// </summary>
		public class ParallaxEventArgs : EventArgs
		{
			public TouchArea TouchArea;
			public float destinationX;
			public float destinationY;
		}
		#endregion

		#region ParallaxEventHandler

		public delegate void ParallaxEventHandler(Parallax parallax, ParallaxEventArgs e);

		#endregion

		#region Layer

		/// <summary>
		/// A struct, so AddLayer stores a copy; changing the returned Layer afterwards does not
		/// affect the stored one.
		/// </summary>
		public struct Layer
		{
			public DisplayObject DisplayObject;
			public float ScalarX;
			public float ScalarY;

			public float OffsetX;
			public float OffsetY;
		}

		#endregion

		#endregion

		#region events

		public event ParallaxEventHandler OnTouchDown;
		public event ParallaxEventHandler OnTouchMove;
		public event ParallaxEventHandler OnTouchUp;
		public event ParallaxEventHandler OnTouchCancel;

		#endregion

		#region properties

		public bool Enabled
		{
			get;
			set;
		}

		public bool Bounce
		{
			get;
			set;
		}

		/// <summary>
		/// Kept squared so each move compares against DistanceSquared without a square root; the
		/// default tolerance is 20.
		/// </summary>
		private float dragToleranceSquared = 20f * 20f;
		public float DragTolerance
		{
			get
			{
				return (float)System.Math.Sqrt(this.dragToleranceSquared);
			}
			set
			{
				this.dragToleranceSquared = value * value;
			}
		}

		public float OffsetX
		{
			get;
			set;
		}

		public float OffsetY
		{
			get;
			set;
		}

		public float MinOffsetX
		{
			get;
			set;
		}

		public float MaxOffsetX
		{
			get;
			set;
		}

		public float MinOffsetY
		{
			get;
			set;
		}

		public float MaxOffsetY
		{
			get;
			set;
		}

		/// <summary>Gets the view.</summary>
		public DisplayObject View
		{
			get;
			private set;
		}

		#endregion

		#region init

		/// <summary>
		/// Enabled starts false, so the touch handlers ignore input until it is set. Without the
		/// internal touch area, the offset moves only through OffsetBy, the offset setters, or
		/// direct calls to the public Handle methods.
		/// </summary>
		public Parallax(RectangleF frame, EventDispatch eventDispatch, bool useInternalTouchArea = true)
		{
			this.View = new DisplayObject();
			this.layers = new List<Layer>();

			if (useInternalTouchArea)
			{
				this.touchArea = TouchArea.Rect(this.View, frame, eventDispatch);
				
				this.touchArea.OnTouchCancel += this.HandleTouchCancel;
				this.touchArea.OnTouchDown += this.HandleTouchDown;
				this.touchArea.OnTouchMove += this.HandleTouchMove;
				this.touchArea.OnTouchUp += this.HandleTouchUp;
			}
		}

		#endregion Init

		#region IDisposable implementation

		public void Dispose()
		{
			this.Enabled = false;
			// A zero frame count clears any pending tween, so a later Update cannot step it.
			this.TweenTo(this.OffsetX, this.OffsetY, 0);

			if (this.layers != null)
			{
				foreach (Layer layer in this.layers)
				{
					layer.DisplayObject.RemoveFromParent();
				}

				this.layers.Clear();
				this.layers = null;
			}

			if (this.touchArea != null)
			{
				this.touchArea.Dispose();
				this.touchArea = null;
			}

			if (this.View != null)
			{
				this.View.RemoveFromParent();
				this.View = null;
			}

			this.OnTouchDown = null;
			this.OnTouchMove = null;
			this.OnTouchUp = null;
			this.OnTouchCancel = null;
		}

		#endregion IDisposable implementation

		#region methods

		#region update

		private List<Layer> layers;
		private TouchArea touchArea;

		/// <summary>
		/// The index Length - tweenFrameCount walks the easing table forward: a 60-frame tween
		/// reads entry 0 first and entry 59 last. Layer placement follows: base OffsetX 100,
		/// ScalarX 0.5 and shared OffsetX -40 put the layer at X = 80.
		/// </summary>
		public void Update()
		{
			if (this.tweenFrameCount > 0)
			{
				this.OffsetX = MilliMath.Lerp(this.tweenXFrom, this.tweenXTo, this.tweenValues[this.tweenValues.Length - this.tweenFrameCount]);
				this.OffsetY = MilliMath.Lerp(this.tweenYFrom, this.tweenYTo, this.tweenValues[this.tweenValues.Length - this.tweenFrameCount]);

				this.tweenFrameCount--;
			}

			foreach (Layer layer in this.layers)
			{
				layer.DisplayObject.X = layer.OffsetX + layer.ScalarX * this.OffsetX;
				layer.DisplayObject.Y = layer.OffsetY + layer.ScalarY * this.OffsetY;
			}
		}

		public void AddLayer(Layer layer)
		{
			this.layers.Add(layer);

			this.View.AddChild(layer.DisplayObject);
		}

		/// <summary>
		/// The object's current X/Y become the layer's base offset, so it keeps its present
		/// position while the shared offset is zero; scalar 1 moves it with the offset one-to-one,
		/// 0 keeps it fixed.
		/// </summary>
		public Layer AddLayer(DisplayObject displayObject, float scalarX = 1f, float scalarY = 1f)
		{
			var layer = new Layer
			{
				DisplayObject = displayObject,
				OffsetX = displayObject.X,
				OffsetY = displayObject.Y,
				ScalarX = scalarX,
				ScalarY = scalarY,
			};

			this.AddLayer(layer);

			return layer;
		}

		/// <summary>
		/// No clamping and no tween cancel: a running tween overwrites these offsets on the next
		/// Update.
		/// </summary>
		public void OffsetBy(float deltaX, float deltaY)
		{
			this.OffsetX += deltaX;
			this.OffsetY += deltaY;
		}

		public void OffsetXBy(float deltaX)
		{
			this.OffsetX += deltaX;
		}

		public void OffsetYBy(float deltaY)
		{
			this.OffsetY += deltaY;
		}

		#endregion Update

		#region touch handlers

		public void CancelTouch()
		{
			if (this.touchArea != null)
			{
				this.touchArea.CancelTouch();
			}
		}

		public void HandleTouchCancel(TouchArea touchArea)
		{
			if (this.OnTouchCancel != null)
			{
				this.OnTouchCancel(this, new ParallaxEventArgs()
				{
					TouchArea = touchArea,
					destinationX = this.OffsetX,
					destinationY = this.OffsetY,
				});
			}
		}

		/// <summary>
		/// Clearing the tween state stops a fling in progress at its current offset when a new
		/// touch lands.
		/// </summary>
		public void HandleTouchDown(TouchArea touchArea)
		{
			if (!this.Enabled)
			{
				return;
			}

			this.tweenValues = null;
			this.tweenXFrom = 0;
			this.tweenXTo = 0;
			this.tweenYFrom = 0;
			this.tweenYTo = 0;
			this.tweenFrameCount = 0;

			if (this.OnTouchDown != null)
			{
				this.OnTouchDown(this, new ParallaxEventArgs()
				{
					TouchArea = touchArea,
					destinationX = this.OffsetX,
					destinationY = this.OffsetY,
				});
			}
		}

		public void HandleTouchMove(TouchArea touchArea)
		{
			// Small drags are ignored: with the default tolerance 20, a DragDistance of (12, 15)
			// gives 144 + 225 = 369, below 400, so nothing moves.
			if (!this.Enabled || MilliMath.DistanceSquared(touchArea.DragDistance.Value) < this.dragToleranceSquared)
			{
				return;
			}

			// An axis whose range MaxOffset - MinOffset is zero or negative ignores movement on
			// that axis.
			var wantsX = this.OffsetX + ((this.MaxOffsetX - this.MinOffsetX > 0) ? touchArea.MoveDistance.Value.X : 0);
			var wantsY = this.OffsetY + ((this.MaxOffsetY - this.MinOffsetY > 0) ? touchArea.MoveDistance.Value.Y : 0);

			var clampedX = MilliMath.Clamp(wantsX, this.MinOffsetX, this.MaxOffsetX);
			var clampedY = MilliMath.Clamp(wantsY, this.MinOffsetY, this.MaxOffsetY);

			// With Bounce, a step that would leave the bounds applies only 0.255 of the whole move
			// from the current offset, not just the overshoot: at MaxOffsetX a move of +20 adds
			// 5.1, letting the content stretch past the edge.
			if (this.Bounce)
			{
				if (System.Math.Abs(wantsX - clampedX) > 0f)
				{
					wantsX = this.OffsetX + 0.255f * touchArea.MoveDistance.Value.X;
				}

				if (System.Math.Abs(wantsY - clampedY) > 0f)
				{
					wantsY = this.OffsetY + 0.255f * touchArea.MoveDistance.Value.Y;
				}

				this.OffsetX = wantsX;
				this.OffsetY = wantsY;
			}
			else
			{
				this.OffsetX = clampedX;
				this.OffsetY = clampedY;
			}

			if (this.OnTouchMove != null)
			{
				this.OnTouchMove(this, new ParallaxEventArgs()
				{
					TouchArea = touchArea,
					destinationX = this.OffsetX,
					destinationY = this.OffsetY,
				});
			}
		}

		/// <summary>
		/// The fling target adds half of any velocity component above 50 in magnitude, then is
		/// clamped, so an overshoot from Bounce eases back inside; OffsetX 0, velocity.X -300 and
		/// bounds -500..0 give -150. The tween always runs 60 frames, even when the target equals
		/// the current offset.
		/// </summary>
		public void HandleTouchUp(TouchArea touchArea)
		{
			if (!this.Enabled)
			{
				return;
			}

			PointF velocity = touchArea.MoveVelocity.Value;
			float toX = this.OffsetX;
			float toY = this.OffsetY;
			int frameCount = 0;

			if (System.Math.Abs(velocity.X) > 50.0)
			{
				toX += ((this.MaxOffsetX - this.MinOffsetX > 0) ? velocity.X * .5f : 0);
			}

			if (System.Math.Abs(velocity.Y) > 50.0)
			{
				toY += ((this.MaxOffsetY - this.MinOffsetY > 0) ? velocity.Y * .5f : 0);
			}

			toX = MilliMath.Clamp(toX, this.MinOffsetX, this.MaxOffsetX);
			toY = MilliMath.Clamp(toY, this.MinOffsetY, this.MaxOffsetY);

			frameCount = 60;

			this.TweenTo(toX, toY, frameCount);

			if (this.OnTouchUp != null)
			{
				this.OnTouchUp(this, new ParallaxEventArgs()
				{
					TouchArea = touchArea,
					destinationX = toX,
					destinationY = toY,
				});
			}
		}

		#endregion Touch handlers

		#region tween

		/// <summary>
		/// The current offset becomes the start; CircEaseOut supplies one Lerp ratio per frame,
		/// which Update consumes. A frame count of 0 leaves no table and no steps.
		/// </summary>
		private void TweenTo(float xTo, float yTo, int frameCount)
		{
			this.tweenFrameCount = frameCount;
			this.tweenValues = frameCount > 0 ? EasingFuncs.CircEaseOut(this.tweenFrameCount) : null;

			this.tweenXFrom = this.OffsetX;
			this.tweenYFrom = this.OffsetY;
			this.tweenXTo = xTo;
			this.tweenYTo = yTo;
		}

		private float[] tweenValues;
		private int tweenFrameCount;
		private float tweenXFrom;
		private float tweenXTo;
		private float tweenYFrom;
		private float tweenYTo;

		/// <summary>
		/// Freezes the offset where it is and calls Update at once so the layers are placed without
		/// waiting for the next frame.
		/// </summary>
		public void StopTween()
		{
			this.tweenFrameCount = 0;
			this.tweenXTo = this.OffsetX;
			this.tweenYTo = this.OffsetY;

			this.Update();
		}

		#endregion Tween

		#endregion Methods

	}
}
