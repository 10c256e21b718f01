/*
 * Emits and animates particles from a reusable pool. The first _count entries of _particles are
 * live, and the entries after them are retired particles kept for reuse. Update advances each live
 * particle, moves expired ones past the live range and detaches them, then may emit one particle
 * per frame according to EmissionRate and the duration set by Start. Burst emits many particles at
 * once and Stop ends emission. Config values given in seconds are turned into frames at a fixed 60
 * frames per second, and angles are given in degrees.
 */
using System;
using System.Collections.Generic;
using RALTAVIO;

namespace Millipede.Core
{
	public class ParticleEmitter : AppNode
	{
		/// <summary>
		/// Hard cap on the pool size. A maxCapacity of 4096 still yields 1024.
		/// </summary>
		static int MAX_PARTICLES = 1024;
		static int FPS           = 60;

		TextureImage[] _textures;

		List<Particle> _particles = new List<Particle>();

		int _emissionFrame;
		int _emissionDuration;
		int _maxParticles;
		int _count;			  // number of active particles
		int _emissionsThisSecond; // number of particles emitted this second

		public ParticleEmitter(TextureImage[] textures, ParticleEmitterConfig config, float emissionRate, int maxCapacity = 1024)
		{
			Config          = config;
			_textures       = textures;
			_maxParticles = Math.Min(maxCapacity, MAX_PARTICLES);

			EmissionRate = emissionRate;
			Enabled      = true;
			BlendMode    = RALTAVIO.BlendMode.Default;
		}

		public ParticleEmitterConfig Config { get; set; }
		public System.Drawing.PointF WorldMotion { get; set; }
		public float EmissionRate { get; set; }
		public bool Enabled { get; set; }
		public RALTAVIO.BlendMode BlendMode { get; set; }

		/// <summary>
		/// Grows the list until it holds min(_maxParticles, count + byAmount) particles and counts
		/// each new one as live. With 1020 particles and a cap of 1024, AddParticles(10) creates 4.
		/// Callers only use it when every pooled particle is already live.
		/// </summary>
		void AddParticles(int byAmount)
		{
			int count = _particles.Count;
			int maxToCreate = Math.Min(_maxParticles, count + byAmount);

			for (int i = count; i < maxToCreate; i++)
			{
				_particles.Add(CreateParticle());
				_count += 1;
			}
		}

		Particle CreateParticle()
		{
			// The texture is picked once, when a particle is created. Reused particles keep their
			// texture.
			Particle particle = new Particle(_textures[MilliMath.RandomInt(_textures.Length)]);
			InitialiseParticle(particle);
			particle.BlendMode = BlendMode;

			return particle;
		}

		void InitialiseParticle(Particle particle)
		{
			// convert seconds to frames
			int lifespan = (int) (FPS * Math.Max(0f, Config.Lifespan + Config.GetVariance(Config.LifespanVariance)));
			particle.Time     = 0;
			particle.Duration = lifespan;
			particle.X = particle.StartX = Config.EmitterX + Config.GetVariance(Config.EmitterXVariance);
			particle.Y = particle.StartY = Config.EmitterY + Config.GetVariance(Config.EmitterYVariance);

			// set velocity given angle + speed
			float angle = (Config.EmitAngle + Config.GetVariance(Config.EmitAngleVariance)) * (float)MilliMath.DegreesToRadians;
			float speed = Config.Speed + Config.GetVariance(Config.SpeedVariance);
			particle.VelocityX = speed * (float) Math.Cos(angle);
			particle.VelocityY = speed * (float) Math.Sin(angle);

			// calculate how much scale and rotation will change per frame
			float endScale     = Config.EndScale + Config.GetVariance(Config.EndScaleVariance);
			particle.Scale      = Config.StartScale + Config.GetVariance(Config.StartScaleVariance);
			// Spreads the change evenly across the lifespan; scale going from 1 to 0 over 60
			// frames changes by -1/60 each frame. Rotation and alpha below follow the same
			// pattern.
			particle.ScaleDelta = (endScale - particle.Scale) / lifespan;

			float startRotation   = (Config.StartRotation + Config.GetVariance(Config.StartRotationVariance)) * (float)MilliMath.DegreesToRadians;
			float endRotation     = (Config.EndRotation + Config.GetVariance(Config.EndRotationVariance)) * (float)MilliMath.DegreesToRadians;
			particle.Rotation     = startRotation;
			particle.RotationDelta = (endRotation - startRotation) / lifespan;

			float endAlpha   = Config.EndAlpha + Config.GetVariance(Config.EndAlphaVariance);
			particle.Alpha      = Config.StartAlpha + Config.GetVariance(Config.StartAlphaVariance);
			particle.AlphaDelta = (endAlpha - particle.Alpha) / lifespan;

			particle.RadialAcceleration = (Config.RadialAcceleration + Config.GetVariance(Config.RadialAccelerationVariance)) * (float)MilliMath.DegreesToRadians / FPS;
			particle.TangentialAcceleration = (Config.TangentialAcceleration + Config.GetVariance(Config.TangentialAccelerationVariance)) * (float)MilliMath.DegreesToRadians / FPS;

			// Re-adds the particle to the view each time, since expired particles are detached in
			// Update before they are reused.
			View.AddChild(particle);
		}

		/// <summary>
		/// Converts seconds to frames, so Start(2) gives 120, and -1 means emit with no end. If
		/// EmissionRate is 0 the duration is left as it was, but the frame counter is still reset.
		/// </summary>
		public void Start(float duration = -1)
		{
			if (EmissionRate != 0)
			{
				_emissionDuration = duration == -1f ? -1 : (int) (duration * FPS);
			}

			_emissionFrame = 0;
		}

		/// <summary>
		/// Reinitialises retired particles first and creates new ones only when the pool runs out,
		/// never going beyond _maxParticles. It also restarts the emission frame count.
		/// </summary>
		public void Burst(int amount)
		{
			int targetCount = Math.Min (_count + amount, _maxParticles);

			while (_count < targetCount)
			{
				if (_count == _particles.Count)
				{
					AddParticles(targetCount - _count);
				} 
				else
				{
					Particle particle = _particles[_count];
					InitialiseParticle(particle);
					_count += 1;
				}
			}

			_emissionsThisSecond = amount;
			_emissionFrame = 0;
		}

		/// <summary>
		/// A duration of 0 fails both emission checks in Update, so emission stops. Live particles
		/// keep animating unless clearParticles is true.
		/// </summary>
		public void Stop(bool clearParticles = false)
		{
			_emissionDuration    = 0; // disable emitting
			_emissionFrame       = 0;
			_emissionsThisSecond = 0;

			if (clearParticles)
			{
				Clear();
			}
		}

		/// <summary>
		/// Detaches and drops every pooled particle, so the next emission creates new ones.
		/// </summary>
		void Clear()
		{
			foreach (Particle particle in _particles)
			{
				particle.RemoveFromParent();
			}

			_count = 0;
			_particles.Clear();
		}

		public override void Update()
		{
			base.Update();

			if (false == Enabled)
			{
				return;
			}

			// move all active particles.
			int particleIndex = 0;
			// The index is not advanced on expiry because Remove shifts the next particle into the
			// current slot. For example, with [A,B,C,D], _count 3 and A expired, the list becomes
			// [B,C,D,A] with _count 2.
			while (particleIndex < _count)
			{
				Particle particle = _particles[particleIndex];

				if (particle.Time < particle.Duration)
				{
					particle.Update(Config, WorldMotion);
					particleIndex += 1;
				} 
				else
				{
					if (particleIndex < _count)
					{
						_particles.Remove(particle);
						_particles.Add(particle);
						particle.RemoveFromParent();
					}

					_count -= 1;
				}
			}

			// create more particles at current emission rate
			if ((_emissionDuration > 0 && _emissionFrame < _emissionDuration )
				||
				_emissionDuration == -1)
			{
				// FPS/EmissionRate is the gap between emissions, in frames. A rate of 20 emits on
				// frames 0, 3, 6 and so on. A rate of 120 gives a gap of 0.5, so every frame
				// emits, and this path never emits more than one particle per frame.
				if ((_emissionFrame % (FPS / EmissionRate)) < 1)
				{
					if (_count == _particles.Count)
					{
						AddParticles(1);
					}
					else
					{
						Particle particle = _particles[_count];
						InitialiseParticle(particle);
						_count += 1;
					}

					_emissionsThisSecond += 1;
				}
			}

			_emissionFrame += 1;

			// reset emission counter every second
			if (_emissionFrame % FPS == 0)
			{
				_emissionsThisSecond = 0;
			}
		}
	}
}
