using System.Drawing;

namespace Millipede.Core
{
	/// <summary>
	/// A circle.
	/// </summary>
	public class Circle
	{
		/// <summary>
		/// Derived values (_worldRadius, _bounds) are stale while this is true; every setter sets
		/// it and Update clears it.
		/// </summary>
		private bool _dirty;
		private float _x;
		private float _y;
		private float _scale = 1f;
		/// <summary>
		/// Rotation marks the circle dirty but does not affect the radius or bounds.
		/// </summary>
		private float _rotation = 0f;
		private float _localRadius;
		private float _worldRadius;
		private RectangleF _bounds;

		/// <summary>
		/// Get/Set X
		/// </summary>
		public float X { get { return _x; } set {_x = value; _dirty = true; } }

		/// <summary>
		/// Get/Set Y
		/// </summary>
		public float Y { get { return _y; } set { _y = value; _dirty = true; } }

		/// <summary>
		/// Get/Set Position
		/// </summary>
		public PointF Position { get { return new PointF (_x, _y); } set { _x = value.X; _y = value.Y; _dirty = true; } }

		/// <summary>
		/// Get/Set Scale
		/// </summary>
		public float Scale { get { return _scale; } set { _scale = value; _dirty = true; } }

		/// <summary>
		/// Get/Set Rotation
		/// </summary>
		public float Rotation { get { return _rotation; } set { _rotation = value; _dirty = true; } }

		/// <summary>
		/// Get/Set LocalRadius
		/// </summary>
		public float LocalRadius { get { return _localRadius; } set { _localRadius = value; _dirty = true; } }

		/// <summary>
		/// Get WorldRadius
		/// </summary>
		public float WorldRadius { get { Update (); return _worldRadius; } }

		/// <summary>
		/// Get Bounds
		/// </summary>
		public RectangleF Bounds { get { Update (); return _bounds; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="Circle"/> class.
		/// </summary>
		public Circle (float radius)
		{
			LocalRadius = radius;
			Update ();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Circle"/> class.
		/// </summary>
		public Circle (float x, float y, float localRadius)
		{
			X = x;
			Y = y;
			LocalRadius = localRadius;
			Update ();
		}

		/// <summary>
		/// Does point lie within this circle.
		/// </summary>
		public bool Contains (PointF point)
		{
			return Contains (point.X, point.Y);
		}

		/// <summary>
		/// Does point lie within this circle.
		/// </summary>
		public bool Contains (float x, float y)
		{
			// project to world coordinates
			Update ();
			// check!
			var xdiff = x - _x;
			var ydiff = y - _y;
			// Compares squared distances to avoid a square root; points exactly on the edge count
			// as inside.
			return (xdiff * xdiff + ydiff * ydiff) <= (_worldRadius * _worldRadius);
		}

		/// <summary>
		/// Does circle overlap this rectangle.
		/// </summary>
		public bool HitTest (RectangleF rectangle)
		{
			Update ();
			// Clamping the centre into the rectangle gives its closest point; a centre inside the
			// rectangle yields distance 0 and always hits.
			var closestX = MilliMath.Clamp (_x, rectangle.Left, rectangle.Right);
			var closestY = MilliMath.Clamp (_y, rectangle.Top, rectangle.Bottom);
			// is the circle on the left, right, top, or bottom side of the rectangle?
			var distanceX = _x - closestX;
			var distanceY = _y - closestY;
			// closestX and closestY are x,y coordinates on the rectangle closest to the circle
			// return true if the distance between the closest point and the circle's center are the same, or less, than the circle's radius
			return (distanceX * distanceX + distanceY * distanceY) <= (_worldRadius * _worldRadius);
		}

		private void Update ()
		{
			if (_dirty) {
				_dirty = false;
				// Update world values
				_worldRadius = _localRadius * _scale;
				var worldMinX = _x - _worldRadius;
				var worldMinY = _y - _worldRadius;
				var worldMaxX = _x + _worldRadius;
				var worldMaxY = _y + _worldRadius;
				_bounds = new RectangleF (worldMinX, worldMinY, worldMaxX - worldMinX, worldMaxY - worldMinY);
			}
		}

	}
}
