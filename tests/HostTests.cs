using System.Linq;
using Millipede.Core;
using Millipede.Droid;
using RALTAVIO;
using Xunit;

namespace Millipede.Tests
{
    /// <summary>
    /// The GL host as the example joins it: drawing, resources, touches and the render queue.
    /// </summary>
    public class HostTests
    {
        [Fact]
        public void FrameDrawsTheSpriteWhereScreenFitPutsIt()
        {
            var host = GameHost.Start(960, 640);
            using (host)
            {
                host.Load("red", 256, 384);
                host.Frame();

                // ScaleToFit: 1024x768 on 960x640 is scale 5/6 with 53 pixels each side, so the
                // 32x32 sprite at (256, 384) covers pixels (266..293, 320..346).
                Assert.Equal(new byte[] { 255, 0, 0, 255 }, host.Pixel(280, 333));
                Assert.Equal(new byte[] { 0, 0, 0, 255 }, host.Pixel(262, 333));
                Assert.Equal(new byte[] { 0, 0, 0, 255 }, host.Pixel(280, 350));

                // Android creates the surface again when it recreates the context.
                host.Surface.SurfaceCreated();
                host.Load("red", 256, 384);
                host.Frame();
                Assert.Equal(new byte[] { 255, 0, 0, 255 }, host.Pixel(280, 333));
            }
            // The game may still pause and resume the view after its renderer is gone.
            host.View.OnPause?.Invoke();
            host.View.OnResume?.Invoke();
        }

        [Fact]
        public void ResourceLoaderReadsAssets()
        {
            using (GameHost.Start())
            {
                var loader = new TK421ResourceLoader();

                var texture = loader.CreateTexture("assets/example/atlas.png", false);
                Assert.Equal(new System.Drawing.SizeF(64, 64), texture.Dimensions);
                Assert.Null(loader.CreateTexture("assets/example/missing.png", false));
                Assert.Equal(new[] { "atlas" }, loader.GetFileNamesInResourceFolder("png", "assets/example"));
                Assert.Contains("\"movieclips\"", loader.LoadStringResource("assets/example/library.json"));
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, loader.LoadBinaryResource("assets/example/atlas.png").Take(4));
            }
        }

        [Fact]
        public void CameraFrameIsLatchedOnTheDrawingThread()
        {
            using (var host = GameHost.Start())
            {
                var texture = new TK421ResourceLoader().CreateCameraTexture();
                texture.StartCapture();
                var camera = Android.Hardware.Camera.LastOpened;

                camera.PostPreviewFrame();
                Assert.Equal(0, camera.PreviewTexture.UpdatedFrames);
                host.Frame();
                Assert.Equal(1, camera.PreviewTexture.UpdatedFrames);
                texture.Release();
            }
        }
    }
}
