// Stand-in for the Android host: the application, context, assets, preferences, intents and the
// small services (storage, cookies, logging) of Mono.Android that src/Millipede/Droid calls.
// Assets are the files in the `assets` folder beside the running program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.App
{
    public static class Application
    {
        static readonly Android.Content.Context context = new Android.Content.Context();

        public static Android.Content.Context Context
        {
            get { return context; }
        }
    }

    /// <summary>
    /// Records the intents it is asked to start.
    /// </summary>
    public class Activity : Android.Content.Context
    {
        public List<Android.Content.Intent> StartedIntents { get; } = new List<Android.Content.Intent>();

        /// <summary>
        /// Only records the intent, unlike Android, which starts the matching activity and later
        /// delivers a result. Here no activity runs and no result comes back.
        /// </summary>
        public void StartActivityForResult(Android.Content.Intent intent, int requestCode)
        {
            StartedIntents.Add(intent);
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        public class MemoryInfo : Java.Lang.Object
        {
            public long TotalMem { get; internal set; }
        }

        /// <summary>
        /// Reports this machine's memory, from /proc/meminfo.
        /// </summary>
        public void GetMemoryInfo(MemoryInfo outInfo)
        {
            var line = File.ReadLines("/proc/meminfo").First(l => l.StartsWith("MemTotal:"));
            // Android fills this from the device. The stub reads this machine's MemTotal line,
            // given in kilobytes, and throws where /proc/meminfo is missing.
            outInfo.TotalMem = long.Parse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]) * 1024;
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    public class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string SensorService = "sensor";
        public const string WindowService = "window";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            { ActivityService, new Android.App.ActivityManager() },
            { SensorService, new Android.Hardware.SensorManager() },
            { WindowService, new Android.Views.WindowManager() },
        };

        static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();

        public Java.Lang.Object GetSystemService(string name)
        {
            Java.Lang.Object service;
            return services.TryGetValue(name, out service) ? service : null;
        }

        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        /// <summary>
        /// The same preferences come back for the same name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            // The mode is ignored and values live only in memory for this process, unlike Android,
            // which keeps them in a file that survives restarts.
            lock (preferences)
            {
                SharedPreferences prefs;
                if (!preferences.TryGetValue(name, out prefs))
                    preferences[name] = prefs = new SharedPreferences();
                return prefs;
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, Android.OS.IParcelable> extras = new Dictionary<string, Android.OS.IParcelable>();

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; private set; }

        public Intent PutExtra(string name, Android.OS.IParcelable value)
        {
            extras[name] = value;
            return this;
        }

        public Android.OS.IParcelable GetParcelableExtra(string name)
        {
            Android.OS.IParcelable value;
            return extras.TryGetValue(name, out value) ? value : null;
        }
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        float GetFloat(string key, float defValue);
        bool Contains(string key);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutFloat(string key, float value);
    }

    /// <summary>
    /// Values kept in memory; an editor's changes land together on Commit, a Clear first.
    /// </summary>
    class SharedPreferences : ISharedPreferences
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        T Get<T>(string key, T defValue)
        {
            lock (values)
            {
                object value;
                return values.TryGetValue(key, out value) ? (T)value : defValue;
            }
        }

        public bool GetBoolean(string key, bool defValue) { return Get(key, defValue); }
        public string GetString(string key, string defValue) { return Get(key, defValue); }
        public int GetInt(string key, int defValue) { return Get(key, defValue); }
        public float GetFloat(string key, float defValue) { return Get(key, defValue); }

        public bool Contains(string key)
        {
            lock (values)
                return values.ContainsKey(key);
        }

        class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            bool clear;

            public Editor(SharedPreferences prefs)
            {
                this.prefs = prefs;
            }

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public bool Commit()
            {
                lock (prefs.values)
                {
                    if (clear)
                        prefs.values.Clear();
                    foreach (var change in changes)
                        prefs.values[change.Key] = change.Value;
                }
                // Always reports success, whereas Android's Commit returns false when writing to
                // storage fails.
                return true;
            }

            ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) { return Put(key, value); }
            public ISharedPreferencesEditor PutString(string key, string value) { return Put(key, value); }
            public ISharedPreferencesEditor PutInt(string key, int value) { return Put(key, value); }
            public ISharedPreferencesEditor PutFloat(string key, float value) { return Put(key, value); }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 65536,
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    /// <summary>
    /// One installed camera app answers the image-capture intent.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        public IList<ResolveInfo> QueryIntentActivities(Android.Content.Intent intent, PackageInfoFlags flags)
        {
            var found = new List<ResolveInfo>();
            // Flags are ignored, and only the image-capture action finds an app, as one
            // placeholder match. Android lists the installed activities that handle the intent.
            if (intent.Action == "android.media.action.IMAGE_CAPTURE")
                found.Add(new ResolveInfo());
            return found;
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Undefined = 0,
        Portrait = 1,
        Landscape = 2,
        Square = 3,
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        internal AssetFileDescriptor(string path)
        {
            FileDescriptor = new Java.IO.FileDescriptor(path);
        }

        public Java.IO.FileDescriptor FileDescriptor { get; private set; }

        public long StartOffset
        {
            // Always 0, whereas Android gives the asset's position inside the package file.
            get { return 0; }
        }
    }

    /// <summary>
    /// Reads the `assets` folder beside the running program.
    /// </summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static string PathOf(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", fileName);
        }

        public string[] List(string path)
        {
            var folder = PathOf(path);
            if (!Directory.Exists(folder))
                return new string[0];
            return Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).ToArray();
        }

        public Stream Open(string fileName)
        {
            return File.OpenRead(PathOf(fileName));
        }

        public AssetFileDescriptor OpenFd(string fileName)
        {
            if (!File.Exists(PathOf(fileName)))
                throw new FileNotFoundException(fileName);
            return new AssetFileDescriptor(PathOf(fileName));
        }
    }
}

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject
    {
    }

    /// <summary>
    /// External storage is a folder under this machine's temporary folder.
    /// </summary>
    public static class Environment
    {
        public static string DirectoryPictures
        {
            get { return "Pictures"; }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(Path.GetTempPath(), "sdcard", type));
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        public string Path { get; private set; }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri { Path = file.AbsolutePath };
        }

    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ExtraOutput = "output";
    }
}

namespace Android.Webkit
{
    /// <summary>
    /// Keeps cookies per URL as name=value pairs.
    /// </summary>
    public class CookieManager : Java.Lang.Object
    {
        readonly Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();
        bool accept = true;

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetAcceptCookie(bool accept)
        {
            this.accept = accept;
        }

        public void RemoveAllCookie()
        {
            lock (cookies)
                cookies.Clear();
        }

        public void SetCookie(string url, string value)
        {
            if (!accept)
                return;
            var pair = value.Split(new[] { '=' }, 2);
            lock (cookies)
            {
                if (!cookies.ContainsKey(url))
                    cookies[url] = new Dictionary<string, string>();
                // Cookies are kept under the exact URL string, and attributes after ';' are
                // dropped. Android instead matches stored cookies to a URL by domain and path.
                cookies[url][pair[0].Trim()] = pair.Length > 1 ? pair[1].Split(';')[0].Trim() : string.Empty;
            }
        }

        public string GetCookie(string url)
        {
            lock (cookies)
            {
                Dictionary<string, string> found;
                if (!cookies.TryGetValue(url, out found))
                    return null;
                return string.Join("; ", found.Select(c => c.Key + "=" + c.Value));
            }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public static class Log
    {
        public static int Verbose(string tag, string msg)
        {
            Console.WriteLine("V/{0}: {1}", tag, msg);
            // Returns 0, where Android returns the number of bytes written.
            return 0;
        }
    }
}
