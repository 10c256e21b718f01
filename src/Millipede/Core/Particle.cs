/*
 * Holds one particle's per-frame state, which ParticleEmitter sets up. Each Update call advances
 * the particle by one frame. For gravity emitters it adds gravity, plus radial and tangential
 * acceleration measured from StartX and StartY, to the velocity, then moves the particle by that
 * velocity plus the world motion. For every emitter type it then applies the alpha, scale and
 * rotation deltas and counts the frame in Time.
 */
using System;
using RALTAVIO;

namespace Millipede.Core
{
	public class Particle : ImageDisplayObject
	{
		public Particle (TextureImage texture): base(texture)
		{
			 Time = 0;
		}
			
		public float Time { get; set; }     // in frames
		public float Duration { get; set; } // in frames
		public float StartX { get; set; }
		public float StartY { get; set; }
		public float VelocityX { get; set; }
		public float VelocityY { get; set; }
		public float RadialAcceleration { get; set; }
		public float TangentialAcceleration { get; set; }

		public float EmitRadius { get; set; }
		public float EmitRadiusDelta { get; set; }
		public float EmitRotation { get; set; }
		public float EmitRotationDelta { get; set; }

		public float RotationDelta { get; set; }
		public float ScaleDelta { get; set; }
		public float AlphaDelta { get; set; }

		public void Update(ParticleEmitterConfig config, System.Drawing.PointF worldMotion)
		{
			if (config.Type.Equals(EmitterType.Gravity))
			{
				if (RadialAcceleration != 0 || TangentialAcceleration != 0)
				{
					float dx = X - StartX;
					float dy = Y - StartY;
					float sqd = (float) Math.Sqrt(dx * dx + dy * dy);
					// The distance is clamped so that a particle sitting on its start point does
					// not divide by zero. With dx and dy both 0, rx and ry are 0, so only gravity
					// acts.
					if (sqd < 0.01f) sqd = 0.01f;
					float rx = dx / sqd;
					float ry = dy / sqd;
					// The tangent is the radial unit vector turned by 90 degrees; a radial of
					// (1,0) gives a tangent of (0,1).
					float tx = -ry;
					float ty = rx;
					float rax = rx * RadialAcceleration;
					float ray = ry * RadialAcceleration;
					float tax = tx * TangentialAcceleration;
					float tay = ty * TangentialAcceleration;
					VelocityX += config.GravityX + rax + tax;
					VelocityY += config.GravityY + ray + tay;
				}
				else
				{
					VelocityX += config.GravityX;
					VelocityY += config.GravityY;
				}

				// Position only changes for gravity emitters. For other types only alpha, scale,
				// rotation and Time advance here.
				X += VelocityX + worldMotion.X;
				Y += VelocityY + worldMotion.Y;
			}

			Alpha += AlphaDelta;
			Scale += ScaleDelta;
			Rotation += RotationDelta;

			Time += 1;
		}
	}
}
