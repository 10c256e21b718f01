using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Opengl;
using Android.Util;
using Android.Views;
using RALTAVIO;
using System.IO;

namespace Millipede.Droid
{
    /// <summary>
    /// Android implementation of the RALTAVIO resource loader: reads everything from the APK assets
    /// through the application context, builds OpenGL ES 2.0 textures from images, and serves audio
    /// names from the registered audio engine.
    /// </summary>
    public class TK421ResourceLoader : ITK421ResourceLoader
    {
        private Context ctx;

        private Dictionary<String, String> resourceLog;

        private String[] audioResourceNames;

        public TK421ResourceLoader()
        {
            // we must obtain this before the RALTAVIO thread starts.
            // (Really only nessecary when RALTAVIO thread is not the 
            //  main thread -which is uncommon on android) 
            ctx = Android.App.Application.Context;
        }

        /// <summary>
        /// Always answers true, so callers never learn here whether an asset is actually present; a
        /// missing asset only shows up when it is opened.
        /// </summary>
        public bool ResourceExists(string path)
        {
            return true;
        }

        public string[] GetFileNamesInResourceFolder(string extension, string folder)
        {
            // Assets.List returns only the direct children of the folder, so files in subfolders
            // are not included.
            var contents = Android.App.Application.Context.Assets.List(folder);
            // Only names ending in the extension pass, and only that ending is stripped.
            var fileNames = from file in contents
                            where file.EndsWith("." + extension)
                            select file.Substring(0, file.Length - extension.Length - 1);
            return fileNames.ToArray();
        }

        public void LogResource(string name, string type)
        {
            // NOP. (We don't audit resource usage)
        }

        /// <summary>
        /// The log is dropped to null only when it held entries; an empty dictionary is kept as it
        /// is.
        /// </summary>
        public void ClearResourceLog()
        {
            if (resourceLog != null && resourceLog.Count > 0)
            {
                resourceLog.Clear();
                resourceLog = null;
            }
        }

        /// <summary>
        /// Loads an asset image into a new GL texture bound to Texture2D, flipped vertically. Must
        /// run on the thread that owns the GL context. Any failure, including a missing asset, is
        /// logged and returns null rather than throwing.
        /// </summary>
        public Texture CreateTexture(string imageResource, bool mipmaps)
        {
            try
            {
                System.IO.Stream imageStream = ctx.Assets.Open(imageResource);

                Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();
                // Flips the image vertically, so row 0 of the uploaded bitmap is the bottom row of
                // the source image.
                matrix.PostScale(1f, -1f); 

                BitmapFactory.Options options = new BitmapFactory.Options();
                // InScaled = false keeps the source pixel size, so a 256x256 asset stays 256x256
                // whatever the screen density.
                options.InScaled = false;

                // Decode the image data with Matrix applied
                Bitmap TempImg = BitmapFactory.DecodeStream(imageStream, null, options);
                imageStream.Dispose();
                // CreateBitmap builds a new flipped copy, so the decoded original can be released
                // straight after.
                Bitmap img = Bitmap.CreateBitmap(TempImg, 0, 0, TempImg.Width, TempImg.Height, matrix, true);


                // free space associated with this bitmap
                TempImg.Recycle();
                TempImg.Dispose();

                // Create the texture

                int id = OpenTK.Graphics.ES20.GL.GenTexture();

                OpenTK.Graphics.ES20.GL.BindTexture(OpenTK.Graphics.ES20.TextureTarget.Texture2D, id);
                // Mipmap filtering on the minify side only works once GenerateMipmap below has
                // filled the levels.
                OpenTK.Graphics.ES20.GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMinFilter, mipmaps?(int)OpenTK.Graphics.ES20.All.LinearMipmapNearest:(int)OpenTK.Graphics.ES20.All.Linear);
                OpenTK.Graphics.ES20.GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureMagFilter, (int)OpenTK.Graphics.ES20.All.Linear);
                OpenTK.Graphics.ES20.GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureWrapS, (int)OpenTK.Graphics.ES20.All.ClampToEdge);
                OpenTK.Graphics.ES20.GL.TexParameter(OpenTK.Graphics.ES20.TextureTarget.Texture2D, OpenTK.Graphics.ES20.TextureParameterName.TextureWrapT, (int)OpenTK.Graphics.ES20.All.ClampToEdge);

                // Load the bitmap into the texture
                GLUtils.TexImage2D((int)OpenTK.Graphics.ES20.All.Texture2D, 0, img, 0);

                // If we want mipmaps - then generate the mipmaps for this texture.
                if (mipmaps)
                {
                    // Under ES 2.0, mipmap generation for non-power-of-two textures with clamp
                    // wrapping may not be supported by every device, so non-power-of-two images
                    // with mipmaps = true may fail.
                    OpenTK.Graphics.ES20.GL.GenerateMipmap(OpenTK.Graphics.ES20.TextureTarget.Texture2D);
                }

                Texture t = new Texture(id);
                // The size is read from the flipped bitmap before it is recycled; after Recycle
                // its pixels are gone.
                t.Dimensions = new System.Drawing.SizeF(img.Width, img.Height);

                // free space associated with this bitmap
                img.Recycle();
                img.Dispose();

                return t;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Resolved once and cached. If the engine is not yet registered, or is another
        /// IAudioEngine type, an empty array is cached and never refreshed.
        /// </summary>
        public string[] AudioResourceNames
        {
            get
            {
                if (audioResourceNames != null)
                    return audioResourceNames;

                // Only the Android AudioEngine exposes GetAllAudioNames, hence the cast; any other
                // implementation yields null.
                AudioEngine engine = TinyIoC.TinyIoCContainer.Current.Resolve<Millipede.Core.IAudioEngine>() as AudioEngine;

                if (engine != null)
                    audioResourceNames = engine.GetAllAudioNames();
                else
                    audioResourceNames = new String[0];

                return audioResourceNames;

            }
        }

        public ITK421Context Context
        {
            get;
            set;
        }

        /// <summary>
        /// Reads a whole asset as text with the default UTF-8 detection of StreamReader. A missing
        /// asset throws, unlike CreateTexture.
        /// </summary>
        public string LoadStringResource(string resource)
        {
            // assets sub folder search can be slow on android https://groups.google.com/forum/#!topic/android-developers/TtyxHstwXcc

            System.IO.Stream resourceStream = ctx.Assets.Open(resource);

            System.IO.StreamReader reader = new StreamReader(resourceStream);
            string text = reader.ReadToEnd();
            reader.Dispose();

            return text;

        }

        /// <summary>
        /// Copies the stream to its end into a new array; the input stream is left open.
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public byte[] LoadBinaryResource(string resource)
        {

            using (System.IO.Stream resourceStream = ctx.Assets.Open(resource))
            {
                return ReadFully(resourceStream);
            }

        }


        public CameraTexture CreateCameraTexture(CameraTextureSource source = CameraTextureSource.RearCamera)
        {
            return TK421AndroidCameraTexture.CreateCameraTexture(Context, source);
        }


    }
}
