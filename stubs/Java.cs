// Stand-in for the Android host: the Java.* and Javax.* types of Mono.Android that
// src/Millipede/Droid calls, on plain .NET (threads on .NET threads, files on this file system).
using System;
using System.Diagnostics;
using System.IO;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface IRunnable
    {
        void Run();
    }

    public static class JavaSystem
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>
        /// A monotonic clock in nanoseconds.
        /// </summary>
        public static long NanoTime()
        {
            return (long)(clock.ElapsedTicks * (1e9 / Stopwatch.Frequency));
        }
    }

    public class Thread : Object
    {
        readonly System.Threading.Thread thread;

        public Thread(IRunnable runnable)
        {
            thread = new System.Threading.Thread(runnable.Run);
        }

        public bool Daemon
        {
            get { return thread.IsBackground; }
            set { thread.IsBackground = value; }
        }

        public void Start()
        {
            thread.Start();
        }

        public static void Sleep(long millis)
        {
            System.Threading.Thread.Sleep((int)millis);
        }
    }
}

namespace Java.Util
{
    public class Timer : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing, as this timer runs no tasks. Java's Timer.Cancel discards its scheduled
        /// tasks and ends its thread.
        /// </summary>
        public void Cancel()
        {
        }

        public int Purge()
        {
            return 0;
        }
    }

    public abstract class TimerTask : Java.Lang.Object, Java.Lang.IRunnable
    {
        public abstract void Run();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public static string Separator
        {
            get { return "/"; }
        }

        public File(string path)
        {
            AbsolutePath = Path.GetFullPath(path);
        }

        public File(File parent, string child) : this(Path.Combine(parent.AbsolutePath, child))
        {
        }

        public string AbsolutePath { get; private set; }

        public bool Exists()
        {
            return System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
        }

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(AbsolutePath);
            return true;
        }
    }

    /// <summary>
    /// Names an open file by its path.
    /// </summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal readonly string path;

        internal FileDescriptor(string path)
        {
            this.path = path;
        }
    }

    public abstract class InputStream : Java.Lang.Object
    {
        protected Stream stream;

        /// <summary>
        /// Gives -1 whenever the stream reads nothing, also when len is zero, where Java's
        /// InputStream.Read returns 0.
        /// </summary>
        public int Read(byte[] b, int off, int len)
        {
            var read = stream.Read(b, off, len);
            return read == 0 ? -1 : read;
        }

        protected override void Dispose(bool disposing)
        {
            stream.Dispose();
        }
    }

    public class FileInputStream : InputStream
    {
        /// <summary>
        /// Opens the file again by its path, with its own position. Java's FileInputStream shares
        /// the descriptor that was already open.
        /// </summary>
        public FileInputStream(FileDescriptor fdObj)
        {
            stream = new FileStream(fdObj.path, FileMode.Open, FileAccess.Read, FileShare.Read);
            Channel = new Java.Nio.Channels.FileChannel(stream);
        }

        public Java.Nio.Channels.FileChannel Channel { get; private set; }
    }
}

namespace Java.Nio.Channels
{
    public class FileChannel : Java.Lang.Object
    {
        readonly Stream stream;

        internal FileChannel(Stream stream)
        {
            this.stream = stream;
        }

        public FileChannel Position(long newPosition)
        {
            stream.Position = newPosition;
            return this;
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name)
        {
        }
    }
}

namespace Javax.Microedition.Khronos.Egl
{
    public class EGLConfig : Java.Lang.Object
    {
    }
}

namespace Javax.Microedition.Khronos.Opengles
{
    public interface IGL10
    {
    }
}
