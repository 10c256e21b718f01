/*
 * Wraps a GL texture handle and tracks, in a static per-unit table, which handle was last bound,
 * so that unbinding is skipped when nothing is recorded. Bind records each bind, and Release
 * unbinds unit 0 and deletes the handle.
 */
using OpenTK.Graphics.ES20;
using System.Drawing;


namespace RALTAVIO
{
    public class TextureSlot
    {
        public TextureSlot()
        {
        }

        public int TextureUnit { get; set; }

        public Texture Texture { get; set; }
    }

    public class Texture : GLResource
	{
		#region Fields
		protected int textureRef = -1;
		private static int lastBoundUnit = -1;
		private static readonly int MaxTextureUnits = 40;
		/// <summary>
		/// Each slot holds the handle recorded for that unit, or -1. There are 40 slots, so a unit
		/// of 40 or more throws.
		/// </summary>
		public static int[] CurrentlyBoundTexture = new int[MaxTextureUnits];
		#endregion

		// Texture Wrangling
		#region Constructor and Destructor
		protected Texture() {
			// Each construction through this constructor resets the whole shared table, not just
			// this instance's state; the public constructor leaves the table alone.
			for (int i = 0; i < Texture.MaxTextureUnits; i++) {
				Texture.CurrentlyBoundTexture [i] = -1;
			}
		}

		public Texture(int newTextureRef) {
			textureRef = newTextureRef;
		}
		#endregion

		#region Texture State Management
		/// <summary>
		/// Binding a texture uses the external OES target for camera textures and 2D otherwise,
		/// and records it in the tracking table that a null bind consults and clears; neither
		/// path selects the texture unit.
		/// </summary>
		public static void Bind(Texture texture, int unit = 0)
		{
			if (texture != null) {
                if (texture is CameraTexture)
                {
                    TK421Helper.Verify(() =>
                    {
                        GL.BindTexture((TextureTarget)All.TextureExternalOes, texture.textureRef);
                    });
                }
                else
                {

                    TK421Helper.Verify(() =>
                    {
                        GL.BindTexture(TextureTarget.Texture2D, texture.textureRef);
                    });
                }
                Texture.CurrentlyBoundTexture[unit] = texture.textureRef;
			} else if (texture == null && Texture.CurrentlyBoundTexture[unit] != -1) {
				TK421Helper.Verify (() => 
					{
						GL.BindTexture (TextureTarget.Texture2D, 0);
					});
				Texture.CurrentlyBoundTexture[unit] = -1;
			}
		}

		public override void Release ()
		{
			// This clears unit 0's recorded binding whether or not this texture is the one
			// recorded there.
			Texture.Bind (null);

			if (this.textureRef != -1) {
				TK421Helper.Verify (() => {
					GL.DeleteTexture (this.textureRef);
				});
			}

			// Setting -1 makes any later Release skip the delete.
			this.textureRef = -1;
		}

        public virtual SizeF Dimensions { get; set; }
        #endregion

    }
}
