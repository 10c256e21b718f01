/*
 * A Xamarin.Forms view that hands video control to platform code. Play and Stop are delegates that
 * the platform side assigns. The platform reports back through VideoResized and VideoFinished,
 * which raise the matching events. Dispose clears all handlers and delegates, breaking the
 * references between the view and the platform code.
 */
using System;

using Android.Net;
using Android.Graphics;
using Android.Widget;
using Android.Views;
using Android.Media;
using Android.Content;

using Java.Lang;

using Xamarin.Forms;

using Xamarin.Forms.Platform.Android;

using Millipede.Core;

namespace Millipede.Droid
{
    public class VideoView : ContentView, IDisposable
    {
        public VideoView() : base()
        {
        }

        public delegate bool PlayVideoDelegate(string name);

        public PlayVideoDelegate Play { get; set; }

        public Action Stop { get; set; }

        public event Action<int, int> OnVideoResized;

        public event Action OnVideoFinished;

        public void Dispose()
        {
            OnVideoResized = null;
            OnVideoFinished = null;
            Stop = null;
            Play = null;
        }

        public void VideoResized(int width, int height)
        {
            // The event is raised only when a handler is attached; with none, the call does
            // nothing.
            if (this.OnVideoResized != null)
            {
                this.OnVideoResized(width, height);
            }
        }

        public void VideoFinished()
        {
            if (this.OnVideoFinished != null)
            {
                this.OnVideoFinished();
            }
        }
    }
}
