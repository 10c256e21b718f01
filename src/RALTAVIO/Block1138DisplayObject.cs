/*
 * Draws a solid-coloured rectangle by stretching a newly created 1x1 texture of the chosen colour
 * across the given corners, using the full 0..1 UV range. The constructors take either position
 * plus size (white by default) or a rectangle, and Dispose returns the texture to the resource
 * pool.
 */
using System;
using OpenTK;
using OpenTK.Graphics.ES20;
using System.Drawing;

namespace RALTAVIO
{
    public class Block1138DisplayObject : ImageDisplayObject, System.IDisposable
    {
        // Used for consistent UVs
        private static readonly float[] uvs = new float[] { 0f, 0f, 1f, 1f };
        private Texture dummyTexture;
        public Block1138DisplayObject(Vector2 position, Vector2 size)
            : this(position, size, Color.White)
        {
        }

        public Block1138DisplayObject(Vector2 position, Vector2 size, System.Drawing.Color colour)
        {
            dummyTexture = TextureManager.Instance.CreateTexture(1, 1, colour);

            // Corners are given as x0, y0, x1, y1, so position (10,20) with size (5,5) gives 10,
            // 20, 15, 25.
            float[] xy = new float[]
            {
                position.X, position.Y,
                position.X + size.X, position.Y + size.Y
            };

            Initialise(dummyTexture, xy, uvs);
        }

		public Block1138DisplayObject(RectangleF bounds, System.Drawing.Color colour)
		{
			dummyTexture = TextureManager.Instance.CreateTexture(1, 1, colour);

			float[] xy = new float[]
			{
				bounds.X, bounds.Y,
				bounds.Right, bounds.Bottom
			};

			Initialise(dummyTexture, xy, uvs);
		}

        public void Dispose()
        {
            ResourcePool.ReleaseResource(dummyTexture);
        }
    }
}
