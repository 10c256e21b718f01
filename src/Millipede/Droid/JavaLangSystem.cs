/*
 * Calls Java's System.nanoTime through raw JNI. The class and static method handles are looked up
 * once in the static constructor and reused on every call.
 */
using System;

using Java.Lang;

using Android.Runtime;

namespace Millipede.Droid
{
    public static class JavaLangSystem
    {
        static IntPtr java_lang_System;
        static IntPtr id_nanoTime;

        static JavaLangSystem()
        {
            java_lang_System = JNIEnv.FindClass("java/lang/System");
            id_nanoTime = JNIEnv.GetStaticMethodID(java_lang_System, "nanoTime", "()J");
        }

        [Register("nanoTime", "()J", "")]
        public static long NanoTime()
        {
            return JNIEnv.CallStaticLongMethod(java_lang_System, id_nanoTime);
        }
    }
}
