/*
 * Starts the system camera app so that it saves a photo into a shared pictures folder, and decodes
 * saved images at a reduced size. The constructor creates the folder if it is missing. Capture
 * checks that some app can handle the capture intent and that the folder exists, builds a fresh
 * file name, and starts the capture activity with that file as its output. The chosen file is kept
 * in a static field, so the code handling the activity result can find the photo.
 * LoadAndResizeBitmap reads the image bounds first, then decodes with a whole-number subsampling
 * factor.
 */
using System;
using System.IO;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using Android.Graphics;
using Android.Media;
using Android.OS;

using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;
using File = Java.IO.File;

using Java.IO;

using Xamarin.Forms;

using Millipede.Core;

namespace Millipede.Droid
{
    public class Camera
    {
        /// <summary>
        /// Static, so it is shared by every Camera instance and overwritten by each successful
        /// Capture.
        /// </summary>
        public static File file;
        public static File directory;

        public Camera()
        {
            directory = new File(Environment.GetExternalStoragePublicDirectory(
                Environment.DirectoryPictures), "MillipedePhotos");

            if (!directory.Exists() )
            {
                directory.Mkdirs();
            }
        }

        public void Capture(object sender, EventArgs args)
        {
            // If either check fails, nothing starts and the static file keeps its earlier value.
            if (this.IsCameraPresent && directory.Exists() )
            {
                Intent intent = new Intent("android.media.action.IMAGE_CAPTURE");
                file = new File(directory, String.Format("{0}.jpg", Guid.NewGuid() ) );
                intent.PutExtra(MediaStore.ExtraOutput, Uri.FromFile(file));

                var activity = Xamarin.Forms.Forms.Context as Android.App.Activity;
                // Request code 0 identifies this request when the result comes back to the current
                // Forms activity.
                activity.StartActivityForResult(intent, 0);

            }
        }

        public bool IsCameraPresent
        {
            get
            {
                Intent intent = new Intent("android.media.action.IMAGE_CAPTURE");
                var availableActivities = Forms.Context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                // True when at least one activity can handle the capture intent under the default
                // category.
                return availableActivities != null && availableActivities.Count > 0;
            }
        }

        public Bitmap LoadAndResizeBitmap(string filename, int width, int height)
        {
            // Firstly we get the bitmap size and not the actual bitmap. 
            var options = new BitmapFactory.Options
            {
                InJustDecodeBounds = true
            };
            BitmapFactory.DecodeFile(filename, options);

            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            // Images already within both limits keep a sample size of 1 and decode at full size.
            if (outHeight > height || outWidth > width)
            {
                // Uses integer division on the shorter side; for example, 4000x3000 into 800x600
                // takes the height branch and gives 3000 / 600 = 5.
                inSampleSize = outWidth > outHeight ? outHeight / height : outWidth / width;
            }

            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;

            // This time we get the actual bitmap
            return BitmapFactory.DecodeFile(filename, options);
        }

    }
}
