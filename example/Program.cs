/*
 * Builds a small scene and checks that a simulated tap reaches its button. Services go into IoC
 * first. Then the view's callbacks are set: OnCreated registers the screen fit, OnComannderCreated
 * loads the library and adds a spinner and a button, and OnRender dispatches deferred events and
 * advances the scene each frame. The code after SurfaceCreated needs commander and buttonClip to
 * be set by then, because both start null and only OnComannderCreated assigns them. The exit code
 * is 0 only when the button's action ran exactly once.
 */
using System;
using System.Drawing;
using Android.Views;
using Millipede.Core;
using Millipede.Droid;
using OpenTK.Graphics.ES20;
using RALTAVIO;
using Xamarin.Forms.Platform.Android;

namespace Millipede.Example
{
    /// <summary>
    /// Starts the framework as a game does, then plays Android's part: it makes the view's
    /// renderer, lays the view out, creates its surface, draws frames, touches the button and
    /// saves what was drawn.
    /// </summary>
    static class Program
    {
        static int Main()
        {
            // The game's part.
            IoC.RegisterSingleton<ITK421ResourceLoader>(new TK421ResourceLoader());
            // The audio engine takes the loader out of IoC, so the loader has to be registered
            // before this line runs.
            IoC.RegisterSingleton<IAudioEngine>(new Droid.AudioEngine(IoC.Resolve<ITK421ResourceLoader>()));

            TK421Commander commander = null;
            AppNode game = null;
            DisplayObject buttonClip = null;
            var pressed = 0;
            var frames = 0;

            var view = new TK421View();
            // Fits a 1024x768 design onto the GL view's size and registers the result under the
            // type that FitToScreen returns.
            view.OnCreated = () => IoC.RegisterSingleton(ScreenFit.FitToScreen(1024, 768,
                TK421GLSurfaceView.ViewWidth, TK421GLSurfaceView.ViewHeight, ScreenFit.ScreenFitStrategy.ScaleToFit));
            view.OnComannderCreated = () =>
            {
                commander = IoC.Resolve<TK421Commander>();
                // The templates below come from this library, so it has to be loaded before any
                // LoadFromTemplate call.
                commander.LibraryManager.LoadLibrary("library.json", "example");

                game = new AppNode();
                commander.Root.AddChild(game.View);

                var spinner = commander.LoadFromTemplate("spinner");
                spinner.X = 256;
                spinner.Y = 384;
                game.View.AddChild(spinner);

                buttonClip = commander.LoadFromTemplate("button");
                buttonClip.X = 640;
                buttonClip.Y = 320;
                game.View.AddChild(buttonClip);
                game.AddButton(buttonClip, () => pressed++);
            };
            view.OnRender = () =>
            {
                // Deferred events are dispatched at the start of each frame, before the scene
                // updates, so events deferred since the last frame are handled before anything
                // moves.
                EventDispatch.SharedInstance().DispatchDeferred();
                game.Update();
                commander.UpdateAnimation();
                frames++;
                return true;
            };

            // Android's part.
            var renderer = (TK421ViewRenderer)Platform.CreateRendererWithContext(view, Xamarin.Forms.Forms.Context);
            var glView = renderer.Control;
            glView.Layout(0, 0, 960, 640);
            glView.SurfaceCreated();
            var screen = commander.Screen;
            Console.WriteLine("Screen: {0}x{1} logical on {2}x{3} pixels, scale {4}", screen.LogicalSize.Width,
                screen.LogicalSize.Height, glView.Width, glView.Height, screen.ContentScale);

            for (var i = 0; i < 3; i++)
                view.RequestRender();

            // A touch on the button's centre, in the view's pixels: world space has its origin at
            // the logical centre.
            var bounds = buttonClip.GetBoundsInWorldSpace();
            // World space is centred, so half the logical size is added before scaling. For
            // example, a button centred at world (0, 0) lands at half the logical width times
            // ContentScale, plus PhysicalOffset.X.
            var x = (bounds.X + bounds.Width / 2 + screen.LogicalSize.Width / 2) * screen.ContentScale + screen.PhysicalOffset.X;
            var y = (bounds.Y + bounds.Height / 2 + screen.LogicalSize.Height / 2) * screen.ContentScale + screen.PhysicalOffset.Y;
            glView.OnTouchEvent(MotionEvent.Obtain(0, 100, MotionEventActions.Down, x, y, 0));
            // A frame between down and up gives the down event its own dispatch before the up
            // arrives.
            view.RequestRender();
            glView.OnTouchEvent(MotionEvent.Obtain(0, 200, MotionEventActions.Up, x, y, 0));
            view.RequestRender();
            Console.WriteLine("Touched the button at ({0}, {1}): its action ran {2} time(s)", x, y, pressed);

            var path = System.IO.Path.GetFullPath("example.png");
            Save(glView.Width, glView.Height, path);
            Console.WriteLine("Frames drawn: {0}", frames);
            Console.WriteLine("Saved the frame to {0}", path);
            return pressed == 1 ? 0 : 1;
        }

        /// <summary>
        /// Copies the framebuffer of the GL context current on this thread into a PNG, so it must
        /// run while the view's context is still current.
        /// </summary>
        static void Save(int width, int height, string path)
        {
            var pixels = new byte[width * height * 4];
            GL.ReadPixels(0, 0, width, height, PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
            using (var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                    {
                        // GL returns rows from the bottom up, so bitmap row y reads buffer row
                        // height - 1 - y. With a height of 640, the top row 0 comes from buffer
                        // row 639.
                        var i = ((height - 1 - y) * width + x) * 4;
                        // Alpha is written as 255 whatever GL read, so the saved image is opaque.
                        bitmap.SetPixel(x, y, Color.FromArgb(255, pixels[i], pixels[i + 1], pixels[i + 2]));
                    }
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
        }
    }
}
