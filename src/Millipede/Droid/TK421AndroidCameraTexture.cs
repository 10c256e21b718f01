/*
 * Streams a device camera preview into an OpenGL ES external texture. The constructor opens a
 * camera chosen by source and creates and configures the texture. It wraps the texture in a
 * SurfaceTexture sized to the camera's preferred preview size and registers itself with the
 * resource pool. Each new camera frame queues UpdateTexImage onto the rendering thread.
 * StartCapture reopens the camera if EndCapture released it and attaches the preview to the same
 * surface. Release ends capture, frees the surface, and then runs the base release.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.OS;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;

using HardwareCamera = Android.Hardware.Camera;

using Millipede.Core;

using RALTAVIO;

namespace Millipede.Droid
{
    public class TK421AndroidCameraTexture : CameraTexture
    {
        private HardwareCamera camera;
        private new TK421Commander commander;
        private new ITK421Context context;
        private new CameraTextureSource source;
        private SurfaceTexture surface;
        private TextureTarget target;
        /// <summary>
        /// Chosen once in the constructor and reused by StartCapture each time the camera is
        /// reopened.
        /// </summary>
        private HardwareCamera.Size preferredSize;

        public TK421AndroidCameraTexture(ITK421Context context, CameraTextureSource source)
        {
            this.source = source;

            // Rear uses camera 0, and front uses camera 1 when at least two exist. Any other case
            // falls back to camera 0, and with no cameras the field stays null.
            if (source == CameraTextureSource.RearCamera && HardwareCamera.NumberOfCameras >= 1)
                this.camera = HardwareCamera.Open(0);
            else if (source == CameraTextureSource.FrontCamera && HardwareCamera.NumberOfCameras >= 2)
                this.camera = HardwareCamera.Open(1);
            else if (HardwareCamera.NumberOfCameras >= 1)
                this.camera = HardwareCamera.Open(0);

            Console.WriteLine("TK421AndroidCameraTexture created with source {0}", source);

            this.textureRef = GL.GenTexture();
            // The external OES target is the texture type a SurfaceTexture writes camera frames
            // into.
            this.target = (TextureTarget)OpenTK.Graphics.ES20.All.TextureExternalOes;

            TK421Helper.Verify(() =>
            {
                GL.BindTexture(target, textureRef);
            });
            // Linear filtering and clamp-to-edge wrapping, set on the bound external target.
            GL.TexParameter(target, TextureParameterName.TextureMinFilter, (int)OpenTK.Graphics.ES20.All.Linear);
            GL.TexParameter(target, TextureParameterName.TextureMagFilter, (int)OpenTK.Graphics.ES20.All.Linear);
            GL.TexParameter(target, TextureParameterName.TextureWrapS, (int)OpenTK.Graphics.ES20.All.ClampToEdge);
            GL.TexParameter(target, TextureParameterName.TextureWrapT, (int)OpenTK.Graphics.ES20.All.ClampToEdge);

            this.surface = new SurfaceTexture(textureRef);

            var parameters = this.camera.GetParameters();
            // Prefers the video preview size when the parameters report one, and otherwise uses
            // the current preview size.
            preferredSize = parameters.PreferredPreviewSizeForVideo ?? parameters.PreviewSize;

            this.surface.SetDefaultBufferSize(preferredSize.Width, preferredSize.Height);
            this.surface.FrameAvailable += (sender, e) =>
            {
                // UpdateTexImage must run on the GL thread, so the frame callback only queues it.
                // The null check skips frames that arrive after Release has cleared the surface.
                IoC.Resolve<IRenderingThreadActionQueue>().OnTheRenderingThread(() =>
                {
                    this.surface?.UpdateTexImage();
                });
            };

            this.Identifier = "TK421AndroidCameraTexture";
            ResourcePool.AddResource(this);
        }

        /// <summary>
        /// Returns null when the device reports no cameras, so the constructor never runs without
        /// one.
        /// </summary>
        public static TK421AndroidCameraTexture CreateCameraTexture(ITK421Context context, CameraTextureSource source)
        {
            Console.WriteLine("CreateCameraTexture {0}", HardwareCamera.NumberOfCameras);
            if (HardwareCamera.NumberOfCameras < 1)
                return null;

            return new TK421AndroidCameraTexture(context, source);
        }

        public override void StartCapture()
        {
            // Reopens with the same source rules as the constructor, because EndCapture sets the
            // camera to null.
            if (this.camera == null)
            {
                if (source == CameraTextureSource.RearCamera && HardwareCamera.NumberOfCameras >= 1)
                    this.camera = HardwareCamera.Open(0);
                else if (source == CameraTextureSource.FrontCamera && HardwareCamera.NumberOfCameras >= 2)
                    this.camera = HardwareCamera.Open(1);
                else if (HardwareCamera.NumberOfCameras >= 1)
                    this.camera = HardwareCamera.Open(0);
            }
            if (this.camera != null)
            {
                var parameters = this.camera.GetParameters();
                // Applies the size chosen at construction, so the preview matches the surface's
                // default buffer size.
                parameters.SetPreviewSize(preferredSize.Width, preferredSize.Height);

                this.camera.SetParameters(parameters);
                this.camera.SetPreviewTexture(this.surface);

                this.camera.StartPreview();
            }
        }

        public override void EndCapture()
        {
            if (this.camera != null)
            {
                // Stops the preview before releasing the camera. Clearing the field lets a later
                // StartCapture open it again.
                this.camera.StopPreview();
                this.camera.Release();
                this.camera = null;
            }
        }

        public override void Release()
        {
            // Capture ends first, so the camera stops feeding the surface before the surface is
            // released.
            this.EndCapture();

            if (this.surface != null)
            {
                this.surface.Release();
                this.surface.Dispose();
                this.surface = null;
            }

            base.Release();
        }
    }
}
