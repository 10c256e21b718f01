/*
 * Draws a colour gradient by building a tiny RGBA texture with one pixel per colour, laid out as a
 * row for LeftRight or a column for TopDown. That texture is stretched across a rectangle given by
 * two corners, with UVs spanning 0 to 1. GradientRotation turns the UVs about the texture centre,
 * always starting from a copy of the UVs taken after Initialise. Dispose hands the texture back to
 * ResourcePool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Millipede.Core;
using OpenTK;
using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
	public class GradientDisplayObject : ImageDisplayObject, IDisposable
	{
		private Texture texture;
		private List<Vector2> originalUVs;
        private float gradientRotation = 0f;

		public enum GradientDirection
		{
			LeftRight = 0,
			TopDown
		}
			
		#region Constructors

		/// <summary>
		/// Defaults to a black-to-white, left-to-right gradient.
		/// </summary>
		public GradientDisplayObject(Vector2 position, Vector2 size)
			: this(position, size, Color.Black, Color.White, GradientDirection.LeftRight)
		{
		}

		public GradientDisplayObject(Vector2 position, Vector2 size, Color colour1, Color colour2, 
			GradientDirection gradientDirection = GradientDirection.LeftRight)
		{
			// Only two corners are passed: the top-left x,y followed by the far corner x,y.
			float[] vertices = 
			{
				position.X, position.Y,
				position.X + size.X, position.Y + size.Y
			};

			SharedConstructor(vertices, new Color[] { colour1, colour2 }, gradientDirection);
		}

		public GradientDisplayObject(Vector2 position, Vector2 size, Color[] colours, 
			GradientDirection gradientDirection = GradientDirection.LeftRight)
		{
			float[] vertices = 
			{
				position.X, position.Y,
				position.X + size.X, position.Y + size.Y
			};

			SharedConstructor(vertices, colours, gradientDirection);
		}

		public GradientDisplayObject(RectangleF bounds, Color colour1, Color colour2, 
			GradientDirection gradientDirection = GradientDirection.LeftRight)
		{
			float[] vertices =
			{
				bounds.X, bounds.Y,
				bounds.Right, bounds.Bottom
			};

			SharedConstructor(vertices, new Color[] { colour1, colour2 }, gradientDirection);
		}

		public GradientDisplayObject(RectangleF bounds, Color[] colours, 
			GradientDirection gradientDirection = GradientDirection.LeftRight)
		{
			float[] vertices =
			{
				bounds.X, bounds.Y,
				bounds.Right, bounds.Bottom
			};

			SharedConstructor(vertices, colours, gradientDirection);
		}
		#endregion

		/// <summary>
		/// Static UV corners shared by every instance, paired with the two vertex corners.
		/// </summary>
		private static float[] uvs = { 0f, 0f, 1f, 1f };

		private void SharedConstructor(float[] vertices, Color[] colours,
			GradientDirection gradientDirection = GradientDirection.LeftRight)
		{
			int width = colours.Length;
			int height = 1;

			byte[] data = new byte[width * 4];
			int index = 0;
			string description = string.Empty;

			// The buffer and total are sized from colours.Length before the switch, which only
			// swaps width and height, so n colours always fill n*4 bytes in either direction.
			int total = (width * height) * 4;
			switch (gradientDirection)
			{
				case GradientDirection.TopDown:
					width = 1;
					height = colours.Length;
					// TopDown writes the colours in reverse, so with [red, blue] the first pixel
					// written is blue.
					index = colours.Length - 1;
					break;
			}

			for (int i = 0; i < total; i += 4)
			{
				Color colour = colours[index];
				data[i + 0] = colour.R;
				data[i + 1] = colour.G;
				data[i + 2] = colour.B;
				data[i + 3] = colour.A;

				// The comma-joined colour list is passed to TextureManager as the texture's
				// description.
				description += colour.ToString() + ", ";

				switch (gradientDirection)
				{
					case GradientDirection.LeftRight:
						index += 1;
						break;
					case GradientDirection.TopDown:
						index -= 1;
						break;
				}
			}

			texture = TextureManager.Instance.CreateTextureFromData(data, width, height, PixelFormat.Rgba, 
				PixelType.UnsignedByte, description);

			Initialise(texture, vertices, uvs);
			// Keeping the unrotated UVs means rotation never builds up; setting 0.5 twice leaves a
			// total rotation of 0.5, not 1.
			originalUVs = new List<Vector2>(UVs);
		}

        /// <summary>
        /// The angle is in radians, because Math.Cos and Math.Sin are used.
        /// </summary>
        public float GradientRotation{
            get{ return gradientRotation; }
            set{ gradientRotation = value;
                updateUVRotation();
            }
        }
        /// <summary>
        /// Rebuilds every UV from its original value, then sets the inherited gpuDataIsOutOfDate
        /// flag after changing the UVs.
        /// </summary>
        private void updateUVRotation()
        {
            int len = UVs.Count;
            for(int i=0; i<len; i++){
                UVs[i] = rotateVector2(originalUVs[i], gradientRotation);
            }
            gpuDataIsOutOfDate = true;
        }

        /// <summary>
        /// Rotates about (0.5, 0.5); rotating (1, 0.5) by π/2 gives (0.5, 1).
        /// </summary>
        private Vector2 rotateVector2(Vector2 input, float angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);

            input = Vector2.Subtract(input, new Vector2(0.5f, 0.5f));
            input = new Vector2((input.X * cos) - (input.Y * sin), (input.X * sin) + (input.Y * cos));
            return Vector2.Add(input, new Vector2(0.5f, 0.5f));
        }

		public void Dispose()
		{
			ResourcePool.ReleaseResource(texture);
		}
	}
}
