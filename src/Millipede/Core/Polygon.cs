/*
 * Holds a polygon's points in local space together with a position, per-axis scale and a rotation
 * in degrees. From these it derives world-space points and an axis-aligned bounding box on demand.
 * Every setter only marks the cached data dirty, and Update recomputes it on the next read of
 * WorldPoints, Bounds or a Contains call. Contains first rejects points outside the bounds, then
 * runs an even-odd ray-crossing test on the world points.
 */
using System;
using System.Drawing;

namespace Millipede.Core
{
    public class Polygon
    {
        private bool _dirty;

        private float _x;
        private float _y;
        private float _rotation;

        private PointF[] _localPoints;
        private PointF[] _worldPoints;

        private RectangleF _bounds;

        private float _scaleX = 1f;
        private float _scaleY = 1f;

        public Polygon(PointF[] localPoints)
        {
            LocalPoints = localPoints;
            Update();
        }

        public Polygon(float x, float y, PointF[] localPoints)
        {
            X = x;
            Y = y;
            LocalPoints = localPoints;
            Update();
        }

        /// <summary>
        /// Takes flat x,y pairs, so (0,0, 10,0, 0,10) gives three points. An odd count throws.
        /// </summary>
        public Polygon(params float[] localPoints)
        {
            if (localPoints.Length % 2 != 0)
                throw new Exception("Must pass an even number of points!");

            var count = localPoints.Length / 2;
            var points = new PointF[count];

            for (var i = 0; i < count; i++)
            {
                points[i] = new PointF(localPoints[i * 2], localPoints[i * 2 + 1]);
            }

            LocalPoints = points;
            Update();
        }

        public float X
        {
            get { return _x; }
            set
            {
                _x = value;
                _dirty = true;
            }
        }

        public float Y
        {
            get { return _y; }
            set
            {
                _y = value;
                _dirty = true;
            }
        }

        public float ScaleX
        {
            get { return _scaleX; }
            set
            {
                _scaleX = value;
                _dirty = true;
            }
        }

        public float ScaleY
        {
            get { return _scaleY; }
            set
            {
                _scaleY = value;
                _dirty = true;
            }
        }

        public float Rotation
        {
            get { return _rotation; }
            set
            {
                _rotation = value;
                _dirty = true;
            }
        }

        /// <summary>
        /// Only assigning a new array marks the cache dirty; changing elements of the current array
        /// in place does not trigger a recompute.
        /// </summary>
        public PointF[] LocalPoints
        {
            get { return _localPoints; }
            set
            {
                _localPoints = value;
                _dirty = true;
            }
        }

        public PointF[] WorldPoints
        {
            get
            {
                Update();
                return _worldPoints;
            }
        }

        public RectangleF Bounds
        {
            get
            {
                Update();
                return _bounds;
            }
        }

        public bool Contains(PointF point)
        {
            return Contains(point.X, point.Y);
        }

        public bool Contains(float x, float y)
        {
            Update();

            // RectangleF.Contains includes the left and top edges but excludes the right and
            // bottom ones, so points on those two edges of the bounds return false.
            if (_bounds.Contains(x, y))
            {
                //ray-casting algorithm

                int crossingCount = 0;
                for (int i = 0; i < _worldPoints.Length; i++)
                {
                    var p1 = _worldPoints[i];
                    var p2 = _worldPoints[(i + 1) % (_worldPoints.Length)];

                    // The half-open test counts each edge that spans the horizontal line at y
                    // once, including at shared vertices. Horizontal edges never pass it, so the
                    // division below cannot divide by zero.
                    if (((p1.Y <= y && y < p2.Y) || (p2.Y <= y && y < p1.Y)))
                    {
                        // Computes the x where the edge meets the line and counts crossings to the
                        // right of the point. For the square (0,0),(10,0),(10,10),(0,10) and the
                        // point (5,5), only the edges at x=10 and x=0 span y. Only x=10 lies to
                        // the right, giving one crossing, which is odd, so the point is inside.
                        if (x < (p2.X - p1.X) / (p2.Y - p1.Y) * (y - p1.Y) + p1.X)
                            crossingCount++;
                    }
                }

                return (crossingCount & 1) == 1;
            }

            return false;           
        }

        //rotates and transforms the points with position
        private void Update()
        {
            if (_dirty)
            {
                _dirty = false;

                // A fresh array is built on each recompute, so an array returned earlier by
                // WorldPoints keeps its old values.
                _worldPoints = new PointF[_localPoints.Length];

                // Converts degrees to radians for Math.Cos and Math.Sin.
                var angle = (float)((_rotation * Math.PI) / 180d);
                var cos = (float)Math.Cos(angle);
                var sin = (float)Math.Sin(angle);

                float minX = 0f;
                float minY = 0f;
                float maxX = 0f;
                float maxY = 0f;

                for (var i = 0; i < _localPoints.Length; i++)
                {
                    var localX = _localPoints[i].X * _scaleX;
                    var localY = _localPoints[i].Y * _scaleY;
                    // Scales, then rotates (a positive angle turns +X toward +Y), then translates.
                    // For the point (1,0) with scale 2, rotation 90 and position (5,5): scaling
                    // gives (2,0), rotating gives (0,2), and translating gives (5,7).
                    var point = new PointF(_x + (cos * localX - sin * localY), _y + (sin * localX + cos * localY));

                    // The first point seeds both the minimum and the maximum, so the else-if below
                    // cannot miss a value.
                    if (i == 0)
                    {
                        minX = point.X;
                        minY = point.Y;
                        maxX = minX;
                        maxY = minY;
                    }
                    else
                    {
                        if (point.X < minX)
                            minX = point.X;
                        else if (point.X > maxX)
                            maxX = point.X;

                        if (point.Y < minY)
                            minY = point.Y;
                        else if (point.Y > maxY)
                            maxY = point.Y;
                    }

                    _worldPoints[i] = point;
                }

                // With no points, the loop does not run and the bounds become an empty rectangle
                // at the origin, which contains nothing.
                _bounds.X = minX;
                _bounds.Y = minY;
                _bounds.Width = maxX - minX;
                _bounds.Height = maxY - minY;
            }
        }
    }
}
