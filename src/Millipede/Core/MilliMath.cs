/*
 * Static numeric helpers for 2D game code over System.Drawing types: clamping, wrapping values
 * into ranges, distances, plain and angle interpolation, mapping between unit (UV) and pixel or
 * rectangle coordinates, random values, and PointF/RectangleF arithmetic as extension methods.
 * Several helpers build on others: Degrees, Radians and NormalizeAngle wrap through Normalize, and
 * the Length, Normalised and vector AngleBetween extensions reuse Distance, DistanceSquared, Dot
 * and Clamp. All random helpers draw from one static Random, so they share one sequence.
 */
using System;
using System.Linq;
using System.Drawing;

namespace Millipede.Core
{
	public static class MilliMath
	{
		// useful constants for converting Radians <-> Degrees
		public const double DegreesToRadians = 0.01745329251994329500;
		public const double RadiansToDegrees = 57.29577951308232100000;

		// for convenience
		public const double DoublePi = 6.28318530717958600000;

		#region Normalisation

		public static int Clamp(int value, int minValue, int maxValue)
		{
			// The lower bound is tested first, so if minValue exceeds maxValue the result is
			// minValue for values below it and maxValue otherwise.
			return value < minValue ? minValue : value > maxValue ? maxValue : value;
		}

		public static double Clamp(double value, double minValue, double maxValue)
		{
			return value < minValue ? minValue : value > maxValue ? maxValue : value;
		}

		public static float Clamp(float value, float minValue, float maxValue)
		{
			return value < minValue ? minValue : value > maxValue ? maxValue : value;
		}

		public static PointF Clamp(PointF point, RectangleF bounds)
		{
			// Each axis is clamped on its own, so a point beyond a corner snaps to that corner.
			return new PointF(MilliMath.Clamp(point.X, bounds.Left, bounds.Right), MilliMath.Clamp(point.Y, bounds.Top, bounds.Bottom));
		}

		public static double Degrees(double radians)
		{
			// Converts, then wraps into [-180, 180): 3π/2 gives 270 which wraps to -90, and
			// exactly 180 comes back as -180.
			return Normalize(radians * RadiansToDegrees, -180, 180);
		}

		public static double Radians(double degrees)
		{
			return Normalize(degrees * DegreesToRadians, -System.Math.PI, System.Math.PI);
		}

		/// <summary>
		/// Wraps into [min, max) by removing whole ranges from the offset above min; Floor makes
		/// negatives wrap correctly: value -190 in [-180, 180) gives nmin -10, Floor(-10/360) = -1,
		/// so -10 + 360 - 180 = 170. min must be below max for a usable range.
		/// </summary>
		public static double Normalize(double value, double min, double max)
		{
			double range = max - min;
			double nmin = value - min;

			return nmin - System.Math.Floor(nmin / range) * range + min;
		}

		public static float Normalize(float value, float min, float max)
		{
			float range = max - min;
			float nmin = value - min;

			return nmin - (float)System.Math.Floor(nmin / range) * range + min;
		}

		public static int Normalize(int value, int min, int max)
		{
			int range = max - min;
			int nmin = value - min;

			// The double modulo is needed because C# % keeps the dividend's sign: value -1 in [0,
			// 10) gives -1 % 10 = -1, then (-1 + 10) % 10 = 9.
			return ((nmin % range) + range) % range + min;
		}

		public static double NormalizeAngle(double radians)
		{
			return Normalize(radians, -System.Math.PI, System.Math.PI);
		}

		/// <summary>
		/// Result takes the sign of y, unlike %: Mod(-1, 3) = -1 - 3 * Floor(-1/3) = 2. A zero
		/// divisor returns x unchanged instead of dividing.
		/// </summary>
		public static double Mod(double x, double y)
		{
			if (y == 0)
			{
				return x;
			}

			return x - y * System.Math.Floor(x / y);
		}

		#endregion // Normalisation

		#region distances

		public static float Distance(float x, float y)
		{
			// The float sum is widened to double for Sqrt and narrowed back.
			return (float)System.Math.Sqrt(x * x + y * y);
		}

		public static float Distance(PointF p)
		{
			return (float)System.Math.Sqrt(p.X * p.X + p.Y * p.Y);
		}

		public static float Distance(float x1, float y1, float x2, float y2)
		{
			return (float)System.Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
		}

		public static float Distance(PointF p1, PointF p2)
		{
			return (float)System.Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
		}

		#endregion

		#region distance squared

		public static float DistanceSquared(float x, float y)
		{
			// Squared forms skip the square root for comparisons, as Parallax does with its
			// squared drag tolerance.
			return (x * x + y * y);
		}

		public static float DistanceSquared(PointF p)
		{
			return (p.X * p.X + p.Y * p.Y);
		}

		public static float DistanceSquared(float x1, float y1, float x2, float y2)
		{
			return (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
		}

		public static float DistanceSquared(PointF p1, PointF p2)
		{
			return (p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y);
		}

		#endregion

		#region Lerp

		public static double Lerp(double fromValue, double toValue, double time)
		{
			// Not clamped: time outside 0..1 extrapolates, e.g. Lerp(10, 20, 1.5) = 25; time 1
			// yields toValue.
			return (1 - time) * fromValue + time * toValue;
		}

		public static float Lerp(float fromValue, float toValue, float time)
		{
			return (1 - time) * fromValue + time * toValue;
		}

		public static PointF Lerp(PointF fromPoint, PointF toPoint, float time)
		{
			return new PointF
			{
				X = (1 - time) * fromPoint.X + time * toPoint.X,
				Y = (1 - time) * fromPoint.Y + time * toPoint.Y
			};
		}

		#endregion Lerp

		#region Lerp Rotations

		public static double InverseLerp(double fromValue, double toValue, double value)
		{
			// Inverse of Lerp: InverseLerp(10, 20, 15) = 0.5. Equal from and to values divide by
			// zero, giving infinity or NaN rather than throwing.
			return (value - fromValue) / (toValue - fromValue);
		}

		public static float InverseLerp(float fromValue, float toValue, float value)
		{
			return (value - fromValue) / (toValue - fromValue);
		}

		#endregion Lerp Rotations

		#region Interpolation

		/// <summary>
		/// The start angle is moved by whole turns until it lies within π of the target, so
		/// blending takes the short way round: from 3.0 to -3.0 shifts from to 3.0 - 2π ≈ -3.283,
		/// and ratio 0.5 gives about -3.14. The result is not wrapped back into any range.
		/// </summary>
		public static float LerpRadians(float fromAngle, float toAngle, float ratio)
		{
			// rotate so that from is the closest representative to to
			float from = fromAngle;
			while (from > toAngle + (float)System.Math.PI)
			{
				from -= (float)System.Math.PI * 2f;
			}
			while (from < toAngle - System.Math.PI)
			{
				from += (float)System.Math.PI * 2f;
			}

			return from * (1 - ratio) + toAngle * ratio;
		}

		public static double LerpRadians(double fromAngle, double toAngle, double ratio)
		{
			// rotate so that from is the closest representative to to
			double from = fromAngle;
			while (from > toAngle + System.Math.PI)
			{
				from -= DoublePi;
			}
			while (from < toAngle - System.Math.PI)
			{
				from += DoublePi;
			}

			return from * (1 - ratio) + toAngle * ratio;
		}

		/// <summary>
		/// Same short-way rule in degrees: from 350 to 10 first becomes -10, so ratio 0.5 gives 0
		/// rather than 180.
		/// </summary>
		public static float LerpDegrees(float fromAngle, float toAngle, float ratio)
		{
			// rotate so that from is the closest representative to to
			float from = fromAngle;
			while (from > toAngle + 180)
			{
				from -= 360;
			}
			while (from < toAngle - 180)
			{
				from += 360;
			}

			return from * (1 - ratio) + toAngle * ratio;
		}

		public static double LerpDegrees(double fromAngle, double toAngle, double ratio)
		{
			// rotate so that from is the closest representative to to
			double from = fromAngle;
			while (from > toAngle + 180)
			{
				from -= 360;
			}
			while (from < toAngle - 180)
			{
				from += 360;
			}

			return from * (1 - ratio) + toAngle * ratio;
		}

		#endregion Interpolation

		#region UV frame stuff

		public static Point XYPoint(SizeF size, PointF uv)
		{
			// Math.Round defaults to round-half-to-even, so uv.X 0.5 on width 5 gives 2.5, which
			// rounds to 2.
			return new Point((int)System.Math.Round((double)(uv.X * size.Width)), (int)System.Math.Round((double)(uv.Y * size.Height)));
		}

		public static PointF XYPoint(RectangleF rect, PointF uv)
		{
			// Interpolates between the rectangle's edges, then rounds, so the PointF holds
			// whole-number values.
			return new PointF((int)System.Math.Round((double)((1 - uv.X) * rect.Left + uv.X * rect.Right)), (int)System.Math.Round((double)((1 - uv.Y) * rect.Top + uv.Y * rect.Bottom)));
		}

		public static PointF XYPointF(SizeF size, PointF uv)
		{
			return new PointF(uv.X * (float)size.Width, uv.Y * (float)size.Height);
		}

		public static PointF XYPointF(RectangleF rect, PointF uv)
		{
			// uv (0,0) maps to the top-left corner and (1,1) to the bottom-right, without
			// rounding; values outside 0..1 land outside the rectangle.
			return new PointF((1 - uv.X) * rect.Left + uv.X * rect.Right, (1 - uv.Y) * rect.Top + uv.Y * rect.Bottom);
		}

		public static PointF UVPointF(SizeF size, PointF xy)
		{
			return new PointF(xy.X / (float)size.Width, xy.Y / (float)size.Height);
		}

		public static PointF UVPointF(RectangleF rect, PointF xy)
		{
			// Inverse of the rectangle XYPointF: for rect (10, 20, 100, 50) and xy (60, 45),
			// (60-10)/100 and (45-20)/50 both give 0.5.
			return new PointF((xy.X - rect.X) / rect.Width, (xy.Y - rect.Y) / rect.Height);
		}

		#endregion UV frame stuff

		#region Random

		/// <summary>
		/// One generator created when the type is first used and shared by every random helper
		/// below.
		/// </summary>
		private static Random random = new Random();

		public static double RandomDouble()
		{
			return random.NextDouble();
		}

		public static double RandomDouble(double maxValue)
		{
			return maxValue * random.NextDouble();
		}

		public static double RandomDouble(double minValue, double maxValue)
		{
			// Range is [minValue, maxValue), since NextDouble never returns 1.
			return minValue + (maxValue - minValue) * random.NextDouble();
		}

		public static float RandomFloat()
		{
			return (float)random.NextDouble();
		}

		public static float RandomFloat(float maxValue)
		{
			return maxValue * (float)random.NextDouble();
		}

		public static float RandomFloat(float minValue, float maxValue)
		{
			return minValue + (maxValue - minValue) * (float)random.NextDouble();
		}

		public static int RandomInt(int maxValue)
		{
			// Returns 0 up to maxValue - 1; Random.Next throws for a negative bound.
			return random.Next(maxValue);
		}

		public static int RandomInt(int minValue, int maxValue)
		{
			// maxValue is exclusive: RandomInt(1, 7) gives 1 to 6.
			return random.Next(minValue, maxValue);
		}

		public static bool OneChanceIn(int outOf)
		{
			// True only when Next returns 0, so the chance is 1/outOf; outOf of 0 or 1 always
			// gives true.
			return random.Next(outOf) < 1;
		}

		public static PointF RandomPoint(SizeF size)
		{
			return new PointF(RandomFloat(size.Width), RandomFloat(size.Height));
		}

		public static PointF RandomPoint(RectangleF rectangle)
		{
			return new PointF(RandomFloat(rectangle.Left, rectangle.Right), RandomFloat(rectangle.Top, rectangle.Bottom));
		}

		#endregion Random

		public static double RoundEven(double value)
		{
			// Rounds half the value and doubles it: 6.9 gives 3.45, rounded to 3, so 6. Ties
			// follow half-to-even rounding: 5 gives 4 and 7 gives 8.
			return 2 * System.Math.Round(value / 2);
		}

		public static double RoundOdd(double value)
		{
			// Shifts up by one, rounds to even, shifts back: 4.2 gives 5.2/2 = 2.6, rounded to 3,
			// so 2*3 - 1 = 5.
			return 2 * System.Math.Round((value + 1) / 2) - 1;
		}
		#region Vector Ops

		// Signed difference between 2 angles
		public static double AngleBetween(double angle1, double angle2)
		{
			// Atan2 of the sine and cosine wraps the difference into (-π, π]: from 0.1 to 2π - 0.1
			// gives -0.2, not about 6.08.
			return System.Math.Atan2(System.Math.Sin(angle2 - angle1), System.Math.Cos(angle2 - angle1));
		}

		public static float Dot(PointF lhs, PointF rhs)
		{
			return lhs.X * rhs.X + lhs.Y * rhs.Y;
		}

		#endregion Vector Ops

		public static PointF Add(this PointF p1, PointF p2)
		{
			// Arithmetic extensions return a new PointF; PointF is a struct, so the caller's point
			// is unchanged.
			return new PointF(p1.X + p2.X, p1.Y + p2.Y);
		}

		public static PointF Add(this PointF p, float x, float y)
		{
			return new PointF(p.X + x, p.Y + y);
		}

		public static PointF Subtract(this PointF p1, PointF p2)
		{
			return new PointF(p1.X - p2.X, p1.Y - p2.Y);
		}

		public static PointF Subtract(this PointF p, float x, float y)
		{
			return new PointF(p.X - x, p.Y - y);
		}

		public static PointF Multiply(this PointF p, float value)
		{
			return new PointF(p.X * value, p.Y * value);
		}

		public static PointF Divide(this PointF p, float value)
		{
			// Dividing by zero gives infinite or NaN components rather than an exception.
			return new PointF(p.X / value, p.Y / value);
		}

		public static float Length(this PointF p)
		{
			return MilliMath.Distance(p);
		}

		public static float LengthSquared(this PointF p)
		{
			return MilliMath.DistanceSquared(p);
		}

		public static PointF Normalised(this PointF p)
		{
			float length = p.Length();
			// A zero-length vector returns PointF.Empty (0, 0) instead of dividing by zero.
			return length > System.Double.Epsilon ? p.Divide(length) : PointF.Empty;
		}

		public static double Angle(this PointF origin, PointF destination)
		{
			// Direction from origin to destination in radians, in (-π, π], measured from the
			// positive X axis.
			return System.Math.Atan2(destination.Y - origin.Y, destination.X - origin.X);
		}

		public static double Angle(this PointF origin, float x, float y)
		{
			return System.Math.Atan2(y - origin.Y, x - origin.X);
		}

		public static double AngleBetween(this PointF vector1, PointF vector2)
		{
			// Unsigned angle in [0, π] from the dot product of unit vectors; the clamp stops
			// rounding just past ±1 from making Acos return NaN. A zero vector normalises to (0,
			// 0), so the result is π/2.
			return System.Math.Acos(MilliMath.Clamp(MilliMath.Dot(vector1.Normalised(), vector2.Normalised()), -1, 1));
		}

		public static RectangleF ExpandFromCenter(this RectangleF rect, float buffer)
		{
			// Moves every edge out by buffer, so each dimension grows by twice it: (0, 0, 10, 10)
			// with 2 becomes (-2, -2, 14, 14); a negative buffer shrinks the rectangle.
			return new RectangleF(rect.X - buffer, rect.Y - buffer, rect.Width + buffer * 2, rect.Height + buffer * 2);
		}

		public static PointF Center(this RectangleF rect)
		{
			return new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
		}

		public static double Area(this RectangleF rect)
		{
			return rect.Width * rect.Height;
		}
	}
}
