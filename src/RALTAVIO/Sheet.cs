/*
 * Defines the in-memory library model that both loaders fill. It covers sheets of texture images,
 * frame entries that place a template with a transform and alpha, frames that list entries, clips
 * made of frames with named labels, and the Library holding sheets and clips. The loaders call
 * FinesseBounds once per sheet and SetOrderedLabels once per clip, after the data is filled.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using OpenTK;
using System.Drawing;
using OpenTK.Graphics.ES20;
using System.Linq;


namespace RALTAVIO
{
	public class TextureFrame
	{
		public string Name { get; set; }
		public float[] UV, XY;
		public TextureFrame(){}
	}

	public class Sheet
	{
		public Sheet(){}

        public void FinesseBounds()
        {
            // add one pixel slop on each side
            // should be enough for all platforms (OpenGL, DirectX, Android)
            // see: http://stackoverflow.com/questions/1124042/opengl-one-pixel-border-bug-around-textures
            var slop = (float)(this.Scale / this.Size);
            // With Scale 1 and Size 1024, slop is about 0.000977. UV[0] and UV[1] then grow by
            // about 0.000488 and UV[2] and UV[3] by about 0.00146, while XY widens by half a unit
            // on every side. The change is made in place, so a second call shifts the values
            // again.
            foreach (var image in Images)
            {
                image.UV[0] += slop * 0.5f;
                image.UV[1] += slop * 0.5f;
                image.UV[2] += slop * 1.5f;
                image.UV[3] += slop * 1.5f;
                image.XY[0] -= 0.5f;
                image.XY[1] -= 0.5f;
                image.XY[2] += 0.5f;
                image.XY[3] += 0.5f;
            }

        }

		public string Name { get; set; }
		public int Size { get; set; }
		public double Scale { get; set; }
		public TextureFrame[] Images { get; set; }
	}

	public class FrameEntry
	{
		public string Template { get; set; }
		public string Name { get; set; }
		public FrameEntry(string template, string name, float x, float y, float a, float b, float c, float d, float alpha, int frame)
		{
			Template = template;
			Name = name;

			// The a, b, c and d terms fill the upper-left 2x2 block, and under OpenTK's row-vector
			// convention the product applies them before the (x, y) translation. With a = d = 1, b
			// = c = 0, x = 10 and y = 5, a point moves by (10, 5).
			var trans = Matrix4.CreateTranslation (x, y, 0);
			Transform = new Matrix4 (a, b, 0, 0, 
				             c, d, 0, 0,
				             0,  0, 1, 0,
				             0, 0, 0, 1);
			Transform = Matrix4.Mult (Transform, trans);
			Alpha = alpha;
			Frame = frame;
		}
		public Matrix4 Transform { get; set; } // transform matrix
		public float Alpha { get; set; } // 1.0 - full visible, 0.0 - not shown, ...
		public int Frame { get; set; }
	}

	public class Frame
	{
		public Frame(){}
		public FrameEntry[] FrameEntries { get; set; }
	}

	public class FrameLabel
	{
		public FrameLabel(){}
		public string Name { get; set; }
		public int FirstFrame { get; set; }
		public int LastFrame { get; set; }
		/// <summary>
		/// Counts both ends, so frames 1 to 4 last 4 frames; never less than 1.
		/// </summary>
		public int Duration { get { return Math.Max(1, this.LastFrame - this.FirstFrame + 1); } }
	}

	public class LibraryClip
	{
		public LibraryClip(){}

		public string Name { get; set; }
		public Frame[] Frames { get; set; } // The actual frames!
        public Dictionary<string, FrameLabel> Labels { get; set; }

        public void SetOrderedLabels(FrameLabel[] labels)
        {
            for (int i = 0; i < labels.Length; i++)
            {
                // Labels must arrive sorted by FirstFrame: each ends one frame before the next
                // starts, and the last ends at the clip's frame count. For example, labels at 1
                // and 5 in an 8-frame clip span 1 to 4 and 5 to 8.
                labels[i].LastFrame = i < labels.Length - 1 ? labels[i + 1].FirstFrame - 1 : this.Frames.Length;
            }

            this.Labels = new Dictionary<string, FrameLabel>();
            foreach (var label in labels)
            {
                if (this.Labels.ContainsKey(label.Name))
                    Console.WriteLine("LibraryManager - Warning: Duplicate Frame Label {0}: {1}", this.Name, label.Name);
                else
                    this.Labels[label.Name] = label;

            }
        }
	}

	public class Library
	{
		public Sheet[] sheets;
		public LibraryClip[] movieclips;

		public Library(){}

        public string Prefix { get; set; }

        // Internal: dump to the console!

        public void DumpLibrary()
        {
            var lines = new List<string>();
            // Labels is set only by SetOrderedLabels, so every clip must have been through it
            // before dumping.
            foreach (var clip in this.movieclips)
            {
                lines.Add(clip.Name);
                foreach (var label in clip.Labels.Keys)
                {
                    lines.Add("  label: " + label);
                }
            }
            Console.WriteLine("dump\n{0}", string.Join("\n", lines));
        }
	}
}
