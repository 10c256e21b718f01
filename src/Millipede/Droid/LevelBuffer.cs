/*
 * Ring of the last Length values whose mean is updated on each Push rather than re-summed; fed
 * squared samples, RootAverage gives their RMS.
 */
using System;

namespace Millipede.Droid
{
	class LevelBuffer
	{
		int length;

		int index;
		float averageRatio;
		float[] samples;

		public LevelBuffer (int length, float startingLevel = 0)
		{
			Length = length;

			samples = new float[length];
			for (int j = 0; j < length; j++) {
				samples [j] = startingLevel;
			}

			averageRatio = (float)(1.0 / length);
			Average = startingLevel;
		}

		public float Push(float sample)
		{
			// Returns the value it displaces, so one buffer can feed another; with length 4
			// starting at 0, pushing 1 makes Average 0.25.
			var lastSample = samples [index];

			samples [index] = sample;

			Average -= lastSample * averageRatio;
			Average += sample * averageRatio;

			index++;

			if (index >= Length) {
				index = 0;
			}

			return lastSample;
		}

		public int Length
		{
			get;
			private set;
		}

		public float Average
		{
			get;
			private set;
		}

		public float RootAverage
		{
			get
			{
				return (float)Math.Sqrt (Average);
			}
		}
	}
}
