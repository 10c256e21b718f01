/*
 * Stores user settings as typed key–value pairs in the app's private shared preferences file named
 * "Millipede". Each getter falls back to a fixed default when the key is absent, and each setter
 * commits its single change immediately.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Millipede.Core;

namespace Millipede.Droid
{
    public class UserSettings : IUserSettings
    {
        public UserSettings()
        {
        }

        private static Android.Content.ISharedPreferences prefs
        {
            get
            {
                // Fetched from the context on every access rather than cached; all members read
                // and write the same file.
                return Android.App.Application.Context.GetSharedPreferences("Millipede", FileCreationMode.Private);

            }
        }

        public void Clear()
        {
            // Removes every key in the file, not just the ones this class wrote.
            prefs.Edit().Clear().Commit();

        }

        public bool GetBool(string key)
        {
            // Missing keys read as false here, null, 0 or 0f in the other getters. Use Has to tell
            // a stored default from an absent key.
            return prefs.GetBoolean(key, false);

        }

        public string GetString(string key)
        {
            return prefs.GetString(key, null);

        }

        public int GetInt(string key)
        {
            return prefs.GetInt(key, 0);
        }

        public float GetFloat(string key)
        {
            return prefs.GetFloat(key, 0);
        }

        public bool Has(string key)
        {
            return prefs.Contains(key);

        }

        /// <summary>
        ///  Set value for a key or property
        /// </summary>
        public void Set(string key, bool value)
        {
            // Commit writes to disk synchronously before returning, once for each Set call.
            prefs.Edit().PutBoolean(key, value).Commit();

        }

        public void Set(string key, string value)
        {
            prefs.Edit().PutString(key, value).Commit();

        }

        public void Set(string key, int value)
        {
            prefs.Edit().PutInt(key, value).Commit();

        }

        public void Set(string key, float value)
        {
            prefs.Edit().PutFloat(key, value).Commit();
        }


    }
}
