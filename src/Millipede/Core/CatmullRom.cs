using System;
using System.Drawing;

namespace Millipede.Core
{
    /// <summary>
    /// Catmull-Rom spline through the given nodes, padded with hidden end points so the curve
    /// passes through the first and last node.
    /// </summary>
    public class CatmullRom : IDisposable
    {
        private PointF[] points;

        public CatmullRom(PointF[] nodes, bool loop = false)
        {
            // Only logs; with fewer than two nodes construction continues and may fail later.
            if (nodes.Length < 2)
            {
                Logger.Error("CatmullRom", "CatmullRom Error - the nodes array must contain at least two control points!");
            }

            //these are the extra non-visible nodes which are used to generate the 
            //curvature at the beginning and end of the list
            int numPoints = nodes.Length + 2;
            //extend by one more point if this is a looping curve loop
            if (loop)
            {
                numPoints++;
            }

            PointF[] result = new PointF[numPoints];

            //beginning control point: a loop comes in from its last node
            result[0] = loop ? nodes[nodes.Length - 1] : nodes[0];

            //copy the provided points
            var i = 1;
            foreach (var pos in nodes)
            {
                result[i++] = pos;
            }

            //end control point
            if (!loop)
            {
                result[numPoints - 1] = nodes[nodes.Length - 1];
            }
            else
            {
                // Looping: the curve returns to the start and heads on to the second node,
                // closing the curve smoothly.
                result[numPoints - 2] = nodes[0];
                result[numPoints - 1] = nodes[1];
            }

            points = result;
        }

        //t = range between 0-1 of the total time taken to traverse the curve.
        public PointF interpolate(float t)
        {
            return CatmullRomInterpolate(points, t);
        }

        /// <summary>
        /// t in 0..1 spans all sections evenly; the Min clamp keeps t = 1 in the last section with
        /// u = 1 instead of reading past the array.
        /// </summary>
        public static PointF CatmullRomInterpolate(PointF[] nodes, float t)
        {
            int numSections = nodes.Length - 3;

            int currPt = (int)Math.Min(Math.Floor(t * numSections), numSections - 1);
            var u = t * numSections - currPt;

            var p0 = nodes[currPt];
            var p1 = nodes[currPt + 1];
            var p2 = nodes[currPt + 2];
            var p3 = nodes[currPt + 3];

            float tx = 0.5f * (
                (-p0.X + (3 * p1.X) - (3 * p2.X) + p3.X) * (u * u * u)
                 + (2 * p0.X - 5 * p1.X + 4 * p2.X - p3.X) * (u * u)
                 + (-p0.X + p2.X) * u
                 + 2 * p1.X
             );

            float ty = 0.5f * (
                (-p0.Y + 3 * p1.Y - 3 * p2.Y + p3.Y) * (u * u * u)
                 + (2 * p0.Y - 5 * p1.Y + 4 * p2.Y - p3.Y) * (u * u)
                 + (-p0.Y + p2.Y) * u
                 + 2 * p1.Y
             );

            return new PointF(tx, ty);
        }

        public void Dispose()
        {
            points = null;
        }
    }
}
