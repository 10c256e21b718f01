/*
 * Keeps a process-wide registry of font families loaded from app assets, each mapping a style such
 * as bold or italic to a Typeface. CreateFamilyFromAssets adds fonts to a new or existing family,
 * keyed by the style that each font reports. TypefaceFromFamily looks up the requested style, then
 * falls back to the family's Normal face, then to the platform default for that style. Custom
 * fonts are returned only after they are registered.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using Android.Graphics;
using Android.Content.Res;

namespace Millipede.Droid
{
    public static class TypefaceManager
    {
	/// <summary>
	/// Static, so every caller shares it for the life of the process.
	/// </summary>
	static readonly Dictionary<string, Family> families = new Dictionary<string, Family>();

	[StructLayout (LayoutKind.Sequential, Size = 1)] 
        struct Family
        {
            public Family(string name) : this()
            {
                Name = name;
                Typefaces = new Dictionary<TypefaceStyle, Typeface>();
            }

            public string Name { get; private set; }

            public Dictionary<TypefaceStyle, Typeface> Typefaces { get; private set; }
        }

        public static void CreateFamilyFromAssets(string familyName, AssetManager assets, string[] paths)
        {
            Family family;

            if (families.ContainsKey(familyName))
            {
                // Family is a struct, but its Typefaces dictionary is a reference, so adding faces
                // through this copy updates the stored family.
                family = families[familyName];
            }
            else
            {
                family = new Family(familyName);
                families.Add(familyName, family);
            }

            foreach (string path in paths)
            {
                Typeface typeface = Typeface.CreateFromAsset(assets, path);
                // Keyed by the style the font reports, not by path; a later file with the same
                // style replaces the earlier one.
                family.Typefaces[typeface.Style] = typeface;
            }
        }

        public static Typeface TypefaceFromFamily(string familyName, TypefaceStyle style = TypefaceStyle.Normal)
        {
            if (families.ContainsKey(familyName))
            {
                Family family = families[familyName];

                // For example, asking for Italic in a family that has only Normal returns Normal,
                // and an unknown family returns the platform default for Italic.
                if (family.Typefaces.ContainsKey(style))
                    return family.Typefaces[style];

                // Return default regular if it exists
                if (family.Typefaces.ContainsKey(TypefaceStyle.Normal) && family.Typefaces[TypefaceStyle.Normal] != null)
                    return family.Typefaces[TypefaceStyle.Normal];
            }

            // Just return default through style if nothing
            return Typeface.DefaultFromStyle(style);
        }
    }
}
