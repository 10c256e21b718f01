using System;
using System.Linq;
using Android.Views;
using Millipede.Core;
using Millipede.Droid;
using OpenTK.Graphics.ES20;
using RALTAVIO;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Millipede.Tests
{
    /// <summary>
    /// Starts the framework as the example does, on a view of 1024x768 pixels (scale 1), and plays
    /// Android's part: frames, touches and reading back what was drawn. Disposing it lets the
    /// next test's thread take the GL context.
    /// </summary>
    sealed class GameHost : IDisposable
    {
        TK421ViewRenderer renderer;
        long time;
        public TK421View View;
        public TK421GLSurfaceView Surface;
        public TK421Commander Commander;
        public AppNode Node;

        public static GameHost Start(int width = 1024, int height = 768)
        {
            IoC.RegisterSingleton<ITK421ResourceLoader>(new TK421ResourceLoader());
            IoC.RegisterSingleton<IAudioEngine>(new NoAudioEngine());

            var host = new GameHost();
            host.View = new TK421View
            {
                OnCreated = () => IoC.RegisterSingleton(ScreenFit.FitToScreen(1024, 768,
                    TK421GLSurfaceView.ViewWidth, TK421GLSurfaceView.ViewHeight, ScreenFit.ScreenFitStrategy.ScaleToFit)),
                OnComannderCreated = () =>
                {
                    host.Commander = IoC.Resolve<TK421Commander>();
                    host.Node = new AppNode();
                    host.Commander.Root.AddChild(host.Node.View);
                },
                OnRender = () =>
                {
                    EventDispatch.SharedInstance().DispatchDeferred();
                    host.Node.Update();
                    host.Commander.UpdateAnimation();
                    return true;
                }
            };
            host.renderer = (TK421ViewRenderer)Platform.CreateRendererWithContext(host.View, Xamarin.Forms.Forms.Context);
            host.Surface = host.renderer.Control;
            host.Surface.Layout(0, 0, width, height);
            host.Surface.SurfaceCreated();
            return host;
        }

        public void Dispose()
        {
            renderer.Dispose();
        }

        public DisplayObject Load(string template, float x, float y)
        {
            Commander.LibraryManager.LoadLibrary("library.json", "example");
            var clip = Commander.LoadFromTemplate(template);
            clip.X = x;
            clip.Y = y;
            Node.View.AddChild(clip);
            return clip;
        }

        public void Frame()
        {
            View.RequestRender();
        }

        /// <summary>
        /// A touch of the fingers with ids 0, 1, ... at x, y pairs of the view, in pixels from its
        /// top-left corner, then a frame.
        /// </summary>
        public void Touch(MotionEventActions action, params float[] xy)
        {
            var ids = Enumerable.Range(0, xy.Length / 2).ToArray();
            var coords = ids.Select(i => new MotionEvent.PointerCoords { X = xy[2 * i], Y = xy[2 * i + 1] }).ToArray();
            Surface.OnTouchEvent(MotionEvent.Obtain(0, time += 16, action, ids.Length, ids, coords, 0, 1, 1, 0, 0, 0, 0));
            Frame();
        }

        /// <summary>
        /// The RGBA of a pixel, from the view's top-left corner.
        /// </summary>
        public byte[] Pixel(int x, int y)
        {
            var rgba = new byte[4];
            GL.ReadPixels(x, Surface.Height - 1 - y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, rgba);
            return rgba;
        }
    }
}
