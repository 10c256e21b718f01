// Stand-in for the Android host: the GL view of Mono.Android that src/Millipede/Droid calls.
// It gives its renderer a real OpenGL ES 2.0 context: Mesa through EGL's surfaceless platform,
// an offscreen pbuffer the size of the view, current on the thread that draws. The device's one
// context is made once and kept while the process lives, as RALTAVIO's caches of bound buffers,
// programs and textures assume; each view has its own surface, and a view that is disposed
// releases the context from its thread.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using OpenTK.Graphics.ES20;

namespace Android.Opengl
{
    [Flags]
    public enum DebugFlags
    {
        None = 0,
        CheckGlError = 1,
        LogGlCalls = 2,
    }

    public enum Rendermode
    {
        WhenDirty = 0,
        Continuously = 1,
    }

    public static class GLUtils
    {
        /// <summary>
        /// Uploads the bitmap as premultiplied RGBA, as Android's bitmaps are.
        /// </summary>
        public static void TexImage2D(int target, int level, Android.Graphics.Bitmap bitmap, int border)
        {
            var image = bitmap.image;
            var data = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            var pixels = new byte[image.Width * image.Height * 4];
            for (int row = 0; row < image.Height; row++)
                Marshal.Copy(data.Scan0 + row * data.Stride, pixels, row * image.Width * 4, image.Width * 4);
            image.UnlockBits(data);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                var b = pixels[i];
                pixels[i] = pixels[i + 2];
                pixels[i + 2] = b;
            }
            GL.TexImage2D((TextureTarget2d)target, level, TextureComponentCount.Rgba, image.Width, image.Height, border, PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
        }
    }

    public class GLSurfaceView : Android.Views.View
    {
        public interface IRenderer : Android.Runtime.IJavaObject
        {
            void OnSurfaceCreated(Javax.Microedition.Khronos.Opengles.IGL10 gl, Javax.Microedition.Khronos.Egl.EGLConfig config);
            void OnSurfaceChanged(Javax.Microedition.Khronos.Opengles.IGL10 gl, int width, int height);
            void OnDrawFrame(Javax.Microedition.Khronos.Opengles.IGL10 gl);
        }

        [ThreadStatic]
        static GLSurfaceView currentThreadView;

        static IntPtr display, config, context;

        IRenderer renderer;
        IntPtr surface;
        readonly Queue<Java.Lang.IRunnable> events = new Queue<Java.Lang.IRunnable>();

        public GLSurfaceView(Android.Content.Context context) : base(context)
        {
        }

        /// <summary>
        /// The view whose GL context is current on this thread.
        /// </summary>
        public static GLSurfaceView CurrentThreadView
        {
            get { return currentThreadView; }
        }

        public DebugFlags DebugFlags { get; set; }

        public bool PreserveEGLContextOnPause { get; set; }

        public Rendermode RenderMode { get; set; }

        public void SetEGLContextClientVersion(int version)
        {
        }

        public void SetRenderer(IRenderer renderer)
        {
            this.renderer = renderer;
        }

        /// <summary>
        /// The host's part: the view's surface exists, so its context is made (the view's size)
        /// and the renderer told.
        /// </summary>
        public void SurfaceCreated()
        {
            var first = context == IntPtr.Zero;
            if (first)
            {
                display = Egl.eglGetPlatformDisplay(0x31DD, IntPtr.Zero, null);
                int major, minor;
                if (!Egl.eglInitialize(display, out major, out minor) || !Egl.eglBindAPI(0x30A0))
                    throw new InvalidOperationException("EGL could not be initialised");

                var configs = new IntPtr[1];
                int count;
                Egl.eglChooseConfig(display, new[] {
                    0x3033, 0x0001, // EGL_SURFACE_TYPE: EGL_PBUFFER_BIT
                    0x3040, 0x0004, // EGL_RENDERABLE_TYPE: EGL_OPENGL_ES2_BIT
                    0x3024, 8, 0x3023, 8, 0x3022, 8, 0x3021, 8, // red, green, blue, alpha
                    0x3026, 8, // EGL_STENCIL_SIZE
                    0x3038 }, configs, 1, out count);
                if (count < 1)
                    throw new InvalidOperationException("No EGL config for GL ES 2.0 with RGBA8 and stencil");
                config = configs[0];
                context = Egl.eglCreateContext(display, config, IntPtr.Zero, new[] { 0x3098, 2, 0x3038 });
            }

            surface = Egl.eglCreatePbufferSurface(display, config, new[] { 0x3057, Width, 0x3056, Height, 0x3038 });
            MakeCurrent();
            if (first)
                new OpenTK.Graphics.GraphicsContext(new OpenTK.ContextHandle(context), Egl.eglGetProcAddress,
                    () => new OpenTK.ContextHandle(Egl.eglGetCurrentContext())).LoadAll();

            renderer.OnSurfaceCreated(null, new Javax.Microedition.Khronos.Egl.EGLConfig());
            renderer.OnSurfaceChanged(null, Width, Height);
        }

        void MakeCurrent()
        {
            if (!Egl.eglMakeCurrent(display, surface, surface, context))
                throw new InvalidOperationException("EGL context could not be made current");
            currentThreadView = this;
        }

        public void QueueEvent(Java.Lang.IRunnable r)
        {
            lock (events)
                events.Enqueue(r);
        }

        /// <summary>
        /// Draws one frame on the calling thread: queued events run first, then OnDrawFrame.
        /// </summary>
        public void RequestRender()
        {
            MakeCurrent();
            while (true)
            {
                Java.Lang.IRunnable next;
                lock (events)
                {
                    if (events.Count == 0)
                        break;
                    next = events.Dequeue();
                }
                next.Run();
            }
            renderer.OnDrawFrame(null);
        }

        public void OnPause()
        {
        }

        public void OnResume()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (surface == IntPtr.Zero)
                return;
            if (currentThreadView == this)
            {
                Egl.eglMakeCurrent(display, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                currentThreadView = null;
            }
            Egl.eglDestroySurface(display, surface);
            surface = IntPtr.Zero;
        }

        static class Egl
        {
            const string Lib = "libEGL.so.1";

            [DllImport(Lib)] public static extern IntPtr eglGetPlatformDisplay(int platform, IntPtr nativeDisplay, IntPtr[] attribs);
            [DllImport(Lib)] public static extern bool eglInitialize(IntPtr display, out int major, out int minor);
            [DllImport(Lib)] public static extern bool eglBindAPI(int api);
            [DllImport(Lib)] public static extern bool eglChooseConfig(IntPtr display, int[] attribs, IntPtr[] configs, int size, out int count);
            [DllImport(Lib)] public static extern IntPtr eglCreateContext(IntPtr display, IntPtr config, IntPtr share, int[] attribs);
            [DllImport(Lib)] public static extern IntPtr eglCreatePbufferSurface(IntPtr display, IntPtr config, int[] attribs);
            [DllImport(Lib)] public static extern bool eglMakeCurrent(IntPtr display, IntPtr draw, IntPtr read, IntPtr context);
            [DllImport(Lib)] public static extern bool eglDestroySurface(IntPtr display, IntPtr surface);
            [DllImport(Lib)] public static extern IntPtr eglGetProcAddress(string name);
            [DllImport(Lib)] public static extern IntPtr eglGetCurrentContext();
        }
    }
}
