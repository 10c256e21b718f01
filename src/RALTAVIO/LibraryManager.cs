/*
 * Keeps global lookup tables of sprites and movie clips by name, filled by loading libraries
 * through the JSON or binary loader and emptied by unloading them. LoadLibrary records the library
 * under its resource name and loads one texture per sheet. It then registers a TextureImage for
 * each image and registers each clip, and the first registration of a name wins. The remaining
 * methods turn a template name into a display object, checking sprites before clips. The
 * constructor publishes itself as Instance, so the most recently constructed manager is the one
 * reached through it.
 */
using System;
using OpenTK;
using OpenTK.Graphics.ES20;
using System.Linq;

using System.Collections.Generic;

namespace RALTAVIO
{
	public class LibraryManager
	{
		public static LibraryManager Instance;

		public enum LibraryFormat
		{
			JSON,
			TK421Binary
		}

        private ITK421ResourceLoader platformLoader;
        private TextureManager textureManager;

		private Dictionary<string, Library> loadedLibraries;
		private Dictionary<string, TextureImage> sprites;
		private Dictionary<string, LibraryClip> clips;

        public LibraryManager(TextureManager textureManager, ITK421ResourceLoader platformLoader)
        {
            this.platformLoader = platformLoader;
            this.textureManager = textureManager;
			LibraryManager.Instance = this;

			this.loadedLibraries = new Dictionary<string, Library> ();
			this.clips = new Dictionary<string, LibraryClip> ();
			this.sprites = new Dictionary<string, TextureImage> ();
		}

        public void LoadLibrary(string resource, string basePath = "", string prefix = "", 
                                LibraryFormat format = LibraryFormat.JSON, bool mipmaps = false)
		{
			// The loaded check keys on the resource name alone, so a second call for the same
			// resource with another basePath, prefix or format does nothing.
			try
			{
				// Bail immediately if we've got this library already
				if (loadedLibraries.ContainsKey(resource))
					return;

				// Paths are forced under an assets folder unless they already start with it,
				// ignoring case. For example, "ui" becomes "assets/ui", an empty basePath becomes
				// "assets/", and "Assets/ui" is kept.
				if (! basePath.StartsWith ("assets", StringComparison.CurrentCultureIgnoreCase)) {
					basePath = "assets/" + basePath;
				}

				Library library = null;
				if (format == LibraryFormat.JSON) {
					library = JSONLibraryLoader.Load (platformLoader, resource, basePath, prefix);
				} else if (format == LibraryFormat.TK421Binary) {
					library = BinaryLibraryLoader.Load (platformLoader, resource, basePath, prefix);
				}
				library.Prefix = prefix;

				loadedLibraries [resource] = library;

				// Massaging data into places where we can actually use them
				foreach (var sheet in library.sheets) {
					// Load up the texture
					var texture = textureManager.LoadFromResource (sheet.Name, basePath, mipmaps);

                    // For each image in the spritesheet, create a TextureSprite
                    foreach (var textureSheet in sheet.Images)
                    {
                        // A sprite name already registered, by this or another library, keeps its
                        // first TextureImage; the new image is skipped with a warning.
                        if (sprites.ContainsKey(textureSheet.Name))
                        {
                            Console.WriteLine("LibraryManager - Warning: Duplicate sprite name {0}", textureSheet.Name);
                            continue;
                        }
                        var sprite = new TextureImage(texture, textureSheet);
                        sprites[textureSheet.Name] = sprite;
                    }
				}

				foreach (var clip in library.movieclips) {
					// Store away the clip
					if (this.clips.ContainsKey (clip.Name)) {
						Console.WriteLine ("LibraryManager - Warning: Duplicate clip name {0}", clip.Name);
						continue;
					}
					clips [clip.Name] = clip;
				}
			}
			finally
			{
			}
		}

		public string PrefixForLibrary(string resource)
		{
			if (this.IsLibraryLoaded (resource))
				return loadedLibraries [resource].Prefix;

			return null;
		}

		public bool IsLibraryLoaded(string resource)
		{
			return loadedLibraries.ContainsKey(resource);
		}

		public void UnloadLibrary(string resource)
		{
			if (!loadedLibraries.ContainsKey(resource))
				return;

			var library = loadedLibraries[resource];
			loadedLibraries.Remove(resource);

			foreach (var clip in library.movieclips) {
				if (clips.ContainsKey(clip.Name))
					clips.Remove(clip.Name);
			}

			foreach (var sheet in library.sheets) {
				// Remove the sprites
				foreach (var textureSheet in sheet.Images)
				{
					if (sprites.ContainsKey(textureSheet.Name))
					{
						sprites.Remove(textureSheet.Name);
					}
				}
				// Each sheet's texture is released through ResourcePool by the sheet name, the
				// same name that LoadFromResource was given.
				ResourcePool.ReleaseResource(sheet.Name);
			}
		}

		public void UnloadAll() {
			// Keys are copied to an array first, because UnloadLibrary removes entries and
			// changing a Dictionary while enumerating it throws.
			var resources = loadedLibraries.Keys.ToArray ();
			foreach (var resource in resources) {
				UnloadLibrary (resource);
			}

		}

		public DisplayObject LoadFromFrameEntry(FrameEntry frameEntry) {
			var displayObject = LoadFromTemplate (frameEntry.Template);
			if (displayObject != null) {
				displayObject.Name = frameEntry.Name;
				displayObject.LocalTransform = frameEntry.Transform;
				displayObject.Alpha = frameEntry.Alpha;
				var clip = displayObject as AnimatedDisplayObject;
				// A frame number above 1 pins a clip to that frame. With 0 or 1, the clip keeps
				// the state LoadFromTemplate chose: playing for an unlabelled multi-frame clip,
				// frame 1 otherwise.
				if (clip != null && frameEntry.Frame > 1) {
					clip.GotoAndStop(frameEntry.Frame);
				}
			}
			return displayObject;
		}

		/// <summary>
		/// Returns null when the name is in neither table. Sprites are checked first, so a name
		/// present in both yields an ImageDisplayObject.
		/// </summary>
		public DisplayObject LoadFromTemplate(string template) {
			// Look up the template and start display the first frame!

			// Is it a sprite?
			if (this.sprites.ContainsKey (template)) {
				var sprite = sprites [template];
                var displayObject = new ImageDisplayObject(sprite) { Template = template };
				return displayObject;
			}

			// Is it a movieclip?
			if (this.clips.ContainsKey (template)) {
				var clip = clips [template];
				if (clip != null) {
					var displayObject = new AnimatedDisplayObject () { Template = template, TemplateClip = clip };
					// If the clip has multiple frames, and it doesn't have labels, just play right away.
					// We are assuming that a movie with no labels is an animation
					if (clip.Frames.Length > 1 && clip.Labels.Count() == 0) {
						displayObject.Play (-1);
					} else {
						displayObject.GotoAndStop (1);
					}
					return displayObject;
				}
			}

			return null;
		}

		public bool TemplateExists(string template) {
			return this.sprites.ContainsKey (template) || this.clips.ContainsKey (template);
		}

		public TextureImage TextureImage(string template) {
			if (this.sprites.ContainsKey (template)) {
				var sprite = sprites [template];
				return sprite;
			}
			return null;
		}

		/// <summary>
		/// Like TextureImage, this returns null for any name that is not a sprite, so clip names
		/// never produce a mesh.
		/// </summary>
		public MeshDisplayObject MeshFromImage(string template, int meshX, int meshY, float defaultAlpha = 1.0f) {
			if (this.sprites.ContainsKey (template)) {
				var sprite = sprites [template];
				var displayObject = new MeshDisplayObject (sprite, meshX, meshY, defaultAlpha) { Template = template };
				return displayObject;
			}

			return null;
		}
	}
}
