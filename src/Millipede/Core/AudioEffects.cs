/*
 * Static in-place effects for float sample buffers: two one-pole filters, peak normalisation,
 * square-root soft clipping and quadratic fades. Each rewrites the given array without changing
 * its length, so effects can be chained on one buffer.
 */
using System;

namespace Millipede.Core
{
	public class AudioEffects
	{
		public AudioEffects()
		{
		}

		public static void RollOffLows( ref float[] samples )
		{
			// output tracks a slow running average of past input, and subtracting it removes the
			// lows. A constant input of 1 becomes 1, 0.97, about 0.94, decaying toward 0.
			var cutoff = 0.97f;
			var input  = 1f - cutoff;
			var output = 0f;
			for( var i = 0; i < samples.Length; i++ ) {
				var current = samples[ i ];
				samples [ i ] = current - output;
				output = output * cutoff + current * input;
			}
		}

		public static void RollOffHighs( ref float[] samples )
		{
			var cutoff = 0.5f;
			var input  = 1f - cutoff;
			var output = 0f;
			for( var i = 0; i < samples.Length; i++ ) {
				var current = samples[ i ];
				// Writes the previous average, so output lags one sample: 1, 1, 1 becomes 0, 0.5,
				// 0.75.
				samples [ i ] = output;
				output = output * cutoff + current * input;
			}
		}

		public static void Normalise( ref float[] samples, float maxGain = float.MaxValue )
		{
			var highest = 0f;
			for( var i = 0; i < samples.Length; i++ ) {
				var current = Math.Abs( samples[ i ] );
				if( current > highest ) {
					highest = current;
				}
			}
			if( highest > 0f ) {
				// A peak of 0.25 gives scale 4, capped to maxGain; a silent buffer is left
				// untouched.
				var scale = 1f / highest;
				if( scale > maxGain ) {
					scale = maxGain;
				}
				for( var i = 0; i < samples.Length; i++ ) {
					samples[ i ] *= scale;
				}
			}
		}

		public static void SoftClip( ref float[] samples, float pregain, float postgain )
		{
			for( var i = 0; i < samples.Length; i++ ) {
				var current = samples[ i ] * pregain;
				if( current > 0f ) {
					// Signed square root after pregain: 0.25 becomes 0.5 and 4 becomes 2.
					current = (float)Math.Pow( current, 0.5 );
				} else {
					current = -(float)Math.Pow( -current, 0.5 );
				}
				samples [ i ] = current * postgain;
			}
		}

		public static void WindowInOut( ref float[] samples )
		{
			FadeIn( ref samples, 64 );
			FadeOut( ref samples, 64 );
		}

		public static void FadeIn( ref float[] samples, int numberOfSamples )
		{
			if( numberOfSamples > samples.Length ) {
				numberOfSamples = samples.Length;
			}
			for( var i = 0; i < numberOfSamples; i++ ) {
				var fade = (float)i / numberOfSamples;
				samples [ i ] *= fade * fade;
			}
		}

		public static void FadeOut( ref float[] samples, int numberOfSamples )
		{
			if( numberOfSamples > samples.Length ) {
				numberOfSamples = samples.Length;
			}
			int n = samples.Length;
			for( var i = 0; i < numberOfSamples; i++ ) {
				// Walks back from the end and zeroes the last sample; for 4 samples the tail
				// factors run 0, 0.0625, 0.25, 0.5625 moving inward.
				var fade = (float)i / numberOfSamples;
				n--;
				samples [ n ] *= fade * fade;
			}
		}
	}
	}
