/*
 * Mutable settings that ParticleEmitter reads whenever it initialises or moves a particle. Each
 * Variance property sets how far a value may be randomised either side of its base. Json.NET fills
 * the properties by name from a JSON string. Clone makes an independent copy, and GetVariance
 * produces the random offsets.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Millipede.Core
{
	public class ParticleEmitterConfig : ICloneable
	{
		/// <summary>
		/// Defaults to a gravity emitter with full scale and alpha, fading to alpha 0 over a
		/// one-second lifespan. All other values start at zero.
		/// </summary>
		public ParticleEmitterConfig()
		{
			Type          = EmitterType.Gravity;
			StartScale    = 1f;
			Lifespan      = 1f;
			StartAlpha    = 1f;
			EndAlpha      = 0f;
		}

		#region parameters

		public EmitterType Type { get; set; }
		public float EmitterX { get; set; }
		public float EmitterY { get; set; }
		public float EmitterXVariance { get; set; }
		public float EmitterYVariance { get; set; }
		public float Lifespan { get; set; }
		public float LifespanVariance { get; set; }
		public float StartScale { get; set; }
		public float StartScaleVariance { get; set; }
		public float EndScale { get; set; }
		public float EndScaleVariance { get; set; }
		public float EmitAngle { get; set; }
		public float EmitAngleVariance { get; set; }
		public float StartRotation { get; set; }
		public float StartRotationVariance { get; set; }
		public float EndRotation { get; set; }
		public float EndRotationVariance { get; set; }
		public float Speed { get; set; }
		public float SpeedVariance { get; set; }
		public float GravityX { get; set; }
		public float GravityY { get; set; }
		public float RadialAcceleration { get; set; }
		public float RadialAccelerationVariance { get; set; }
		public float TangentialAcceleration { get; set; }
		public float TangentialAccelerationVariance { get; set; }
		public float StartAlpha { get; set; }
		public float StartAlphaVariance { get; set; }
		public float EndAlpha { get; set; }
		public float EndAlphaVariance { get; set; }
		#endregion

		public object Clone()
		{
			// A shallow copy is enough, because every property is a float or an enum.
			return this.MemberwiseClone();
		}

		public float GetVariance(float range)
		{
			// Returns a random offset from -range to range taken from MilliMath.RandomFloat. A
			// range of 5 gives an offset of roughly -5 to 5.
			return MilliMath.RandomFloat(-range, range);
		}

		/// <summary>
		/// On success the key is the newline-stripped JSON and the value is the parsed config. On a
		/// JsonReaderException the key is the JSON path where reading failed and the value is null.
		/// Other Json.NET errors, such as JsonSerializationException, are not caught.
		/// </summary>
		public static KeyValuePair<string, ParticleEmitterConfig> WithJSONString(string jsonString)
		{
			// Only "\n" is removed, so carriage returns remain in the text.
			string processed = jsonString.Replace("\n", string.Empty);
			try
			{
				KeyValuePair<string, ParticleEmitterConfig> pair = new KeyValuePair<string, ParticleEmitterConfig> (processed, 
					JsonConvert.DeserializeObject<ParticleEmitterConfig> (processed));

				return pair;
			}
			catch (JsonReaderException e)
			{
				KeyValuePair<string, ParticleEmitterConfig> pair = 
					new KeyValuePair<string, ParticleEmitterConfig> (e.Path, null);
				return pair;
			}
		}

	}
}
