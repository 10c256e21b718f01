/*
 * Produces per-frame progress tables that a tween indexes by frame number. Linear samples 0..1
 * evenly, and each named curve passes those samples through a private function, so the table
 * length equals the duration argument. BounceEaseIn and ElasticEaseOut reuse another curve
 * mirrored as 1 - f(1 - x). SpringBack, SpringForward and Parabola fill arrays in their own loops
 * instead and need not end at 1. Everything is static and keeps no state.
 */
using System;
using System.Linq;

namespace Millipede.Core
{
	public class EasingFuncs
	{
		private static readonly float Pi = (float)Math.PI;
		private static readonly float HalfPi = Pi / 2.0f;

		/// <summary>
		/// Dividing by duration - 1 makes the last sample exactly 1, so duration 5 gives 0, 0.25,
		/// 0.5, 0.75, 1. Duration 1 is special-cased because 0 / 0 would be NaN. Duration 0 gives
		/// an empty array, and a negative value makes Enumerable.Range throw.
		/// </summary>
		public static float[] Linear (int duration)
		{
			return duration == 1
				? new float[] { 1 }
				: Enumerable.Range (0, duration).Select (x => x / (float)(duration - 1)).ToArray ();
		}

		/// <summary>
		/// Back curves leave 0..1, so mapped properties move past their ends. At sample 0.5 this
		/// gives 0.25 * (2.70158 * 0.5 - 1.70158), about -0.088.
		/// </summary>
		public static float[] BackEaseIn(int duration)
		{
			return Linear (duration).Select (BackEaseInImpl).ToArray ();
		}

		public static float[] BackEaseInOut(int duration)
		{
			return Linear (duration).Select (BackEaseInOutImpl).ToArray ();
		}

		public static float[] BackEaseOut(int duration)
		{
			return Linear (duration).Select (BackEaseOutImpl).ToArray ();
		}

		public static float[] BounceEaseIn(int duration)
		{
			return Linear (duration).Select (x => 1.0f - BounceEaseOutImpl(1.0f - x)).ToArray ();
		}

		public static float[] BounceEaseOut(int duration)
		{
			return Linear (duration).Select (BounceEaseOutImpl).ToArray ();
		}

		public static float [] BouncePastEaseOut(int duration)
		{
			return Linear (duration).Select (BouncePastEaseOutImpl).ToArray ();
		}

		public static float[] CircEaseIn(int duration)
		{
			return Linear (duration).Select (CircEaseInImpl).ToArray ();
		}

		public static float[] CircEaseInOut(int duration)
		{
			return Linear (duration).Select (CircEaseInOutImpl).ToArray ();
		}

		public static float[] CircEaseOut(int duration)
		{
			return Linear (duration).Select (CircEaseOutImpl).ToArray ();
		}

		public static float[] CubicEaseIn(int duration)
		{
			return Linear (duration).Select (CubicEaseInImpl).ToArray ();
		}

		public static float[] CubicEaseInOut(int duration)
		{
			return Linear (duration).Select (CubicEaseInOutImpl).ToArray ();
		}

		public static float[] CubicEaseOut(int duration)
		{
			return Linear (duration).Select (CubicEaseOutImpl).ToArray ();
		}

		public static float[] ExpoEaseIn(int duration)
		{
			return Linear (duration).Select (ExpoEaseInImpl).ToArray ();
		}

		public static float[] ExpoEaseInOut(int duration)
		{
			return Linear (duration).Select (ExpoEaseInOutImpl).ToArray ();
		}

		public static float[] ExpoEaseOut(int duration)
		{
			return Linear (duration).Select (ExpoEaseOutImpl).ToArray ();
		}

		public static float[] ElasticEaseIn(int duration)
		{
			return Linear (duration).Select (ElasticEaseImpl).ToArray ();
		}

		/// <summary>
		/// Mirroring puts the largest swings at the start and lets the curve settle on 1.
		/// </summary>
		public static float[] ElasticEaseOut(int duration)
		{
			return Linear (duration).Select (x => 1.0f - ElasticEaseImpl (1.0f - x)).ToArray ();
		}

		public static float[] SinEaseIn(int duration)
		{
			return Linear (duration).Select (SineEaseInImpl).ToArray ();
		}

		public static float[] SinEaseInOut(int duration)
		{
			return Linear (duration).Select (SineEaseInOutImpl).ToArray ();
		}

		public static float[] SinEaseOut(int duration)
		{
			return Linear (duration).Select (SineEaseOutImpl).ToArray ();
		}

		public static float[] QuadEaseIn(int duration)
		{
			return Linear (duration).Select (QuadEaseInImpl).ToArray ();
		}

		public static float[] QuadEaseOut(int duration)
		{
			return Linear (duration).Select (QuadEaseOutImpl).ToArray ();
		}

		public static float[] QuadEaseInOut(int duration)
		{
			return Linear (duration).Select (QuadEaseInOutImpl).ToArray ();
		}

		public static float[] QuartEaseIn(int duration)
		{
			return Linear (duration).Select (QuartEaseInImpl).ToArray ();
		}

		public static float[] QuartEaseOut(int duration)
		{
			return Linear (duration).Select (QuartEaseOutImpl).ToArray ();
		}

		public static float[] QuartEaseInOut(int duration)
		{
			return Linear (duration).Select (QuartEaseInOutImpl).ToArray ();
		}

		public static float[] QuintEaseIn(int duration)
		{
			return Linear (duration).Select (QuintEaseInImpl).ToArray ();
		}

		public static float[] QuintEaseOut(int duration)
		{
			return Linear (duration).Select (QuintEaseOutImpl).ToArray ();
		}

		public static float[] QuintEaseInOut(int duration)
		{
			return Linear (duration).Select (QuintEaseInOutImpl).ToArray ();
		}

		/// <summary>
		/// Steps a damped spring: value integrates force, spring pulls force back against value,
		/// and damp shrinks it. The defaults give 0, 0.5, 0.725, 0.60125 and so on. The last entry
		/// is forced to 0, so length must be at least 1.
		/// </summary>
		public static float[] SpringBack (int length, float force = 0.5f, float spring = 0.5f, float damp = 0.9f)
		{
			var result = new float[length];
			float value = 0;
			for (int i = 0; i < length - 1; i++) {
				result [i] = value;
				value += force;
				force -= value * spring;
				force *= damp;
			}
			result [length - 1] = 0;
			return result;
		}

		/// <summary>
		/// Blends the spring toward a ramp with t = i / length, which is 0, 0.25, 0.5, 0.75 for
		/// length 4. Because t never reaches 1, the last entry is set to 1 explicitly.
		/// </summary>
		public static float[] SpringForward (int length, float force = 0.5f, float spring = 0.5f, float damp = 0.9f)
		{
			var result = SpringBack (length, force, spring, damp);
			for (int i = 0; i < length; i++) {
				var t = (i) / (float)length;
				result [i] *= 1 - t;
				result [i] += t;
			}
			result [length - 1] = 1;
			return result;
		}

		/// <summary>
		/// x runs from 1 / length to 1 and is remapped to 2x - 1, and each entry is 1 minus its
		/// square. Length 4 gives 0.75, 1, 0.75, 0.
		/// </summary>
		public static float[] Parabola (int length)
		{
			var result = new float[length];
			for (int i = 0; i < length; i++) {
				var x = (i + 1) / (float)length;
				x = x * 2.0f - 1.0f;
				x *= x;
				result [i] = 1 - x;
			}
			return result;
		}

		private static float BackEaseInImpl (float progress)
		{
			float s = 1.70158f;
			return progress * progress * ((s + 1) * progress - s);
		}

		private static float BackEaseInOutImpl(float progress)
		{
			float s = 1.70158f;
			// Dividing by 0.5 maps progress to 0..2. Values below 1 form the first half; otherwise
			// progress - 2 lies in -1..0 for the second half. Each result is halved, and the
			// second is offset by 1. The Circ, Cubic, Expo, Quad, Quart and Quint InOut helpers
			// split the same way.
			if ((progress /= 0.5f) < 1)
				return 0.5f * (progress * progress * (((s *= (1.525f)) + 1) * progress - s));
			return 0.5f * ((progress -= 2) * progress * (((s *= (1.525f)) + 1) * progress + s) + 2);
		}

		private static float BackEaseOutImpl(float progress)
		{
			float s = 1.70158f;
			return (progress -= 1) * progress * ((s + 1) * progress + s) + 1;
		}

		/// <summary>
		/// Four arcs meet at 1, 2 and 2.5 over 2.75, and each touches 1 at its ends; 7.5625 = 2.75
		/// squared makes the first arc reach 1 at 1 / 2.75. The second arc bottoms at 0.75 at 1.5 /
		/// 2.75. At progress 1 the last arc gives 0.015625 + 0.984375 = 1.
		/// </summary>
		private static float BounceEaseOutImpl(float progress)
		{
			if (progress < (1 / 2.75f))
				return 7.5625f * progress * progress;
			if (progress < (2 / 2.75f))
				return 7.5625f * (progress -= (1.5f / 2.75f)) * progress + 0.75f;
			if (progress < (2.5f / 2.75f))
				return 7.5625f * (progress -= (2.25f / 2.75f)) * progress + 0.9375f;
			return 7.5625f * (progress -= (2.625f / 2.75f)) * progress + 0.984375f;
		}

		/// <summary>
		/// Reflects the later three arcs as 2 - value, so the bounces rise above 1 instead of
		/// dipping. At 1.5 / 2.75 it reaches 1.25, and it still ends at 1.
		/// </summary>
		private static float BouncePastEaseOutImpl(float progress)
		{
			if (progress < (1 / 2.75f))
				return 7.5625f * progress * progress;
			if (progress < (2 / 2.75f))
				return 2 - (7.5625f * (progress -= (1.5f / 2.75f)) * progress + .75f);
			if (progress < (2.5f / 2.75f))
				return 2 - (7.5625f * (progress -= (2.25f / 2.75f)) * progress + .9375f);
			return 2 - (7.5625f * (progress -= (2.625f / 2.75f)) * progress + .984375f);
		}

		private static float CircEaseInImpl(float progress)
		{
			return -(float)(Math.Sqrt(1 - progress * progress) - 1);
		}

		private static float CircEaseInOutImpl(float progress)
		{
			if ((progress /= 0.5f) < 1)
				return (float)(-0.5f * (Math.Sqrt(1 - progress * progress) - 1));
			return (float)(0.5f * (Math.Sqrt(1 - (progress -= 2) * progress) + 1));
		}

		private static float CircEaseOutImpl(float progress)
		{
			return (float)Math.Sqrt(1 - Math.Pow(progress - 1, 2));
		}

		private static float CubicEaseInImpl(float progress)
		{
			return (float)Math.Pow(progress, 3);
		}

		private static float CubicEaseOutImpl(float progress)
		{
			return (float)(Math.Pow((progress - 1), 3) + 1);
		}

		private static float CubicEaseInOutImpl(float progress)
		{
			if ((progress /= 0.5f) < 1)
				return (float)(0.5f * Math.Pow(progress, 3));
			return (float)(0.5f * (Math.Pow((progress - 2), 3) + 2));
		}

		private static float ElasticEaseImpl(float progress)
		{
			// The envelope 2^(8(progress - 1)) is 1/16 at 0.5 and 1 at the end. Exact 0 and 1 are
			// returned unchanged so the table starts and ends on them.
			return progress == 0 || progress == 1
				? progress
					: (float)(-Math.Pow(2, 8 * (progress - 1)) * Math.Sin(((progress - 1) * 80 - 7.5) * Math.PI / 15));
		}

		private static float ExpoEaseInImpl(float progress)
		{
			// Without the guard the first sample would be 2^-10, about 0.001, instead of 0.
			return progress == 0
				? 0
					: (float)(Math.Pow(2, 10 * (progress - 1)));
		}

		private static float ExpoEaseInOutImpl(float progress)
		{
			if (progress == 0)
				return 0;
			if (progress == 1)
				return 1;

			if ((progress /= 0.5f) < 1)
				return (float)(0.5f * Math.Pow(2, 10 * (progress - 1)));

			// --progress runs before the multiply, mapping 1..2 to 0..1. The guards above pin the
			// ends, which the formulas miss by about 0.0005.
			return (float)(0.5f * (-Math.Pow(2, -10 * --progress) + 2));
		}

		private static float ExpoEaseOutImpl(float progress)
		{
			return progress == 1
				? 1
					: (float)(-Math.Pow(2, -10 * progress)) + 1;
		}

		private static float SineEaseInImpl(float progress)
		{
			return (float)Math.Sin(progress * HalfPi - HalfPi) + 1;
		}

		private static float SineEaseInOutImpl(float progress)
		{
			return (float)((Math.Sin(progress * Pi - HalfPi) + 1) / 2);
		}

		private static float SineEaseOutImpl(float progress)
		{
			return (float)Math.Sin(progress * HalfPi);
		}

		private static float QuadEaseInImpl(float progress)
		{
			return progress * progress;
		}

		private static float QuadEaseOutImpl(float progress)
		{
			return 1 - (1 - progress) * (1 - progress);
		}

		private static float QuadEaseInOutImpl(float progress)
		{
			if ((progress /= 0.5f) < 1)
				return 0.5f * progress * progress;
			// For progress 0.75: scaled to 1.5, minus 2 is -0.5, and -0.5 * (0.25 - 2) = 0.875.
			return -0.5f * ((progress -= 2) * progress - 2);
		}

		private static float QuartEaseInImpl(float progress) {
			return (float)Math.Pow(progress, 4);
		}

		private static float QuartEaseOutImpl(float progress) {
			return (float)-(Math.Pow(progress - 1, 4) - 1);
		}

		private static float QuartEaseInOutImpl(float progress) {
			if ((progress /= 0.5f) < 1)
				return 0.5f * (float)Math.Pow(progress, 4);
			// progress -= 2 is evaluated before Math.Pow reads progress, so both factors use the
			// shifted value and the product is (progress - 2)^4.
			return -0.5f * (((progress -= 2) * (float)Math.Pow(progress, 3)) - 2);
		}
	
		private static float QuintEaseInImpl(float progress) {
			return (float)Math.Pow(progress, 5);
		}

		private static float QuintEaseOutImpl(float progress) {
			return (float)(Math.Pow(progress - 1, 5) + 1);
		}

		private static float QuintEaseInOutImpl(float progress) {
			if ((progress /= 0.5f) < 1)
				return 0.5f * (float)Math.Pow(progress, 5);
			return 0.5f * ((float)Math.Pow(progress - 2, 5) + 2);
		}
	}
}
