using System;
using System.Drawing;
using RALTAVIO;

namespace Millipede.Core
{
	/// <summary>
	/// Scrolls content horizontally with a touch area over the given bounds. Scroll.X stays
	/// between MaxScroll.X (at most 0, the far end) and 0; a drag past either end moves only
	/// StretchScalar of the finger's motion, and a release eases back inside, flinging on by
	/// FlingDistance when the finger was moving fast.
	/// </summary>
	public class ScrollBehaviour : AppNode
	{
		public delegate void ScrollBehaviourEvent(ScrollBehaviour scrollBehaviour);

		public event ScrollBehaviourEvent OnScroll;
		public event TouchArea.TouchAreaEvent OnTouchMove;
		public event TouchArea.TouchAreaEvent OnTouchUp;

		public TouchArea TouchArea { get; private set; }

		/// <summary>
		/// The share of the way to the fling's end covered on each update.
		/// </summary>
		public float FlingLerp { get; set; }

		public float FlingDistance { get; set; }

		public float StretchScalar { get; set; }

		public PointF MaxScroll { get; private set; }

		private PointF scroll;
		private bool dragging;
		private bool flinging;
		private float dragStartScrollX;
		private float flingToX;

		public ScrollBehaviour(DisplayObject view, RectangleF bounds) : base()
		{
			this.FlingLerp = 0.1f;
			this.FlingDistance = 120f;
			this.StretchScalar = 0.15f;

			this.TouchArea = this.AddTouchArea(view, bounds);
			this.TouchArea.OnTouchDown += this.HandleTouchDown;
			this.TouchArea.OnTouchMove += this.HandleTouchMove;
			this.TouchArea.OnTouchUp += this.HandleTouchUp;
			this.TouchArea.OnTouchCancel += this.HandleTouchAreaCancel;
		}

		public bool Enabled
		{
			get { return this.TouchArea.Enabled; }
			set { this.TouchArea.Enabled = value; }
		}

		/// <summary>
		/// Setting the scroll stops a fling in progress.
		/// </summary>
		public PointF Scroll
		{
			get { return this.scroll; }
			set
			{
				this.flinging = false;
				this.SetScroll(value);
			}
		}

		/// <summary>
		/// Content wider than the view can scroll by the difference; the scroll is brought back
		/// inside the new range.
		/// </summary>
		public void SetExtent(SizeF contentSize, SizeF viewSize)
		{
			this.MaxScroll = new PointF(Math.Min(0f, viewSize.Width - contentSize.Width), Math.Min(0f, viewSize.Height - contentSize.Height));

			if (!this.dragging)
			{
				this.Scroll = new PointF(this.Clamp(this.scroll.X), this.scroll.Y);
			}
		}

		public override void Update()
		{
			base.Update();

			if (this.flinging)
			{
				var x = MilliMath.Lerp(this.scroll.X, this.flingToX, this.FlingLerp);
				if (Math.Abs(this.flingToX - x) < 0.5f)
				{
					x = this.flingToX;
					this.flinging = false;
				}

				this.SetScroll(new PointF(x, this.scroll.Y));
			}
		}

		private void HandleTouchDown(TouchArea touchArea)
		{
			this.dragging = true;
			this.flinging = false;
			this.dragStartScrollX = this.scroll.X;
		}

		private void HandleTouchMove(TouchArea touchArea)
		{
			if (!this.dragging)
			{
				return;
			}

			var wantsX = this.dragStartScrollX + touchArea.DragDistance.GetValueOrDefault().X;
			var clampedX = this.Clamp(wantsX);
			this.SetScroll(new PointF(clampedX + (wantsX - clampedX) * this.StretchScalar, this.scroll.Y));

			if (this.OnTouchMove != null)
			{
				this.OnTouchMove(touchArea);
			}
		}

		/// <summary>
		/// Releases faster than 50 units a second fling on; every release ends inside the range.
		/// </summary>
		private void HandleTouchUp(TouchArea touchArea)
		{
			this.dragging = false;

			var velocityX = touchArea.MoveVelocity.GetValueOrDefault().X;
			var toX = this.scroll.X;
			if (Math.Abs(velocityX) > 50f)
			{
				toX += Math.Sign(velocityX) * this.FlingDistance;
			}

			this.FlingTo(toX);

			if (this.OnTouchUp != null)
			{
				this.OnTouchUp(touchArea);
			}
		}

		/// <summary>
		/// Ends a drag that another area took over, easing back inside the range.
		/// </summary>
		public void HandleTouchAreaCancel(TouchArea touchArea)
		{
			this.dragging = false;
			this.FlingTo(this.scroll.X);
		}

		private void FlingTo(float x)
		{
			this.flingToX = this.Clamp(x);
			this.flinging = true;
		}

		private float Clamp(float x)
		{
			return MilliMath.Clamp(x, this.MaxScroll.X, 0f);
		}

		private void SetScroll(PointF value)
		{
			this.scroll = value;

			if (this.OnScroll != null)
			{
				this.OnScroll(this);
			}
		}
	}
}
