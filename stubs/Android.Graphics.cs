// Stand-in for the Android host: the bitmaps, typefaces and camera surface of Mono.Android that
// src/Millipede/Droid calls. Images are decoded with System.Drawing; a typeface's style is read
// from its font file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Android.Graphics
{
    public class Point : Java.Lang.Object
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public class Rect : Java.Lang.Object
    {
    }

    public class Matrix : Java.Lang.Object
    {
        internal float scaleX = 1, scaleY = 1;

        public bool PostScale(float sx, float sy)
        {
            scaleX *= sx;
            scaleY *= sy;
            return true;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal System.Drawing.Bitmap image;

        internal Bitmap(System.Drawing.Bitmap image)
        {
            this.image = image;
        }

        public int Width
        {
            get { return image.Width; }
        }

        public int Height
        {
            get { return image.Height; }
        }

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // The filter argument is ignored, and System.Drawing's own resampling is used when the
            // size changes, whereas Android uses filter to choose filtered scaling.
            var part = source.image.Clone(new System.Drawing.Rectangle(x, y, width, height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var w = (int)Math.Round(width * Math.Abs(m.scaleX));
            var h = (int)Math.Round(height * Math.Abs(m.scaleY));
            if (w != width || h != height)
            {
                var scaled = new System.Drawing.Bitmap(part, w, h);
                part.Dispose();
                part = scaled;
            }
            if (m.scaleX < 0)
                part.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
            if (m.scaleY < 0)
                part.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipY);
            return new Bitmap(part);
        }

        public void Recycle()
        {
            image.Dispose();
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public int InSampleSize { get; set; }
            public bool InScaled { get; set; } = true;
        }

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            using (var stream = File.OpenRead(pathName))
                return DecodeStream(stream, null, opts);
        }

        /// <summary>
        /// Decodes into 32-bit ARGB, shrunk by InSampleSize; with InJustDecodeBounds only the size
        /// is reported.
        /// </summary>
        public static Bitmap DecodeStream(Stream @is, Rect outPadding, Options opts)
        {
            using (var decoded = new System.Drawing.Bitmap(@is))
            {
                if (opts != null)
                {
                    // Always the source size, whereas Android reports the size after InSampleSize
                    // once a bitmap is actually decoded.
                    opts.OutWidth = decoded.Width;
                    opts.OutHeight = decoded.Height;
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                // Any sample size is used as is, whereas Android rounds it down to a power of two.
                var sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
                return new Bitmap(new System.Drawing.Bitmap(decoded, decoded.Width / sample, decoded.Height / sample));
            }
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
        static readonly Dictionary<TypefaceStyle, Typeface> defaults = new Dictionary<TypefaceStyle, Typeface>();

        Typeface(TypefaceStyle style)
        {
            Style = style;
        }

        public TypefaceStyle Style { get; private set; }

        public static Typeface DefaultFromStyle(TypefaceStyle style)
        {
            lock (defaults)
            {
                if (!defaults.ContainsKey(style))
                    defaults[style] = new Typeface(style);
                return defaults[style];
            }
        }

        /// <summary>
        /// The style is the bold and italic bits of the font's macStyle (its 'head' table).
        /// </summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            using (var reader = new BinaryReader(mgr.Open(path)))
            {
                reader.ReadBytes(4);
                int tables = ReadUInt16(reader);
                reader.ReadBytes(6);
                for (int i = 0; i < tables; i++)
                {
                    var tag = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    reader.ReadBytes(4);
                    var offset = ReadUInt32(reader);
                    reader.ReadBytes(4);
                    if (tag == "head")
                    {
                        reader.BaseStream.Position = offset + 44;
                        return new Typeface((TypefaceStyle)(ReadUInt16(reader) & 3));
                    }
                }
            }
            throw new InvalidDataException("Font asset has no head table: " + path);
        }

        static int ReadUInt16(BinaryReader reader)
        {
            var b = reader.ReadBytes(2);
            return (b[0] << 8) | b[1];
        }

        static long ReadUInt32(BinaryReader reader)
        {
            return ((long)ReadUInt16(reader) << 16) | (long)ReadUInt16(reader);
        }
    }

    /// <summary>
    /// A camera's preview target; a frame is reported when the camera posts one.
    /// </summary>
    public class SurfaceTexture : Java.Lang.Object
    {
        public class FrameAvailableEventArgs : EventArgs
        {
        }

        public SurfaceTexture(int texName)
        {
        }

        public event EventHandler<FrameAvailableEventArgs> FrameAvailable;

        public int UpdatedFrames { get; private set; }

        internal void PostFrame()
        {
            var handler = FrameAvailable;
            if (handler != null)
                handler(this, new FrameAvailableEventArgs());
        }

        /// <summary>
        /// Does nothing here, whereas Android sets the size of the images the camera produces.
        /// </summary>
        public void SetDefaultBufferSize(int width, int height)
        {
        }

        /// <summary>
        /// Latches the posted frame; this must run on the thread whose GL context owns the texture.
        /// </summary>
        public void UpdateTexImage()
        {
            if (Android.Opengl.GLSurfaceView.CurrentThreadView == null)
                throw new InvalidOperationException("UpdateTexImage called without a current GL context");
            UpdatedFrames++;
        }

        public void Release()
        {
        }
    }
}
