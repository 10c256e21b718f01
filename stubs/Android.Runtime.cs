// Stand-in for the Android host: the Android.Runtime types of Mono.Android that
// src/Millipede/Droid calls. JNIEnv answers the one Java method the code looks up,
// java.lang.System.nanoTime, with a monotonic clock.
using System;

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        /// <summary>
        /// A plain C# cast, which throws InvalidCastException unless the object already is a
        /// TResult. Mono.Android's JavaCast can instead wrap the Java object in a new TResult.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
        }

        public RegisterAttribute(string name, string signature, string connector)
        {
        }
    }

    public static class JNIEnv
    {
        static readonly IntPtr javaLangSystem = new IntPtr(1);
        static readonly IntPtr nanoTime = new IntPtr(1);

        public static IntPtr FindClass(string classname)
        {
            return classname == "java/lang/System" ? javaLangSystem : IntPtr.Zero;
        }

        public static IntPtr GetStaticMethodID(IntPtr jclass, string name, string sig)
        {
            return jclass == javaLangSystem && name == "nanoTime" && sig == "()J" ? nanoTime : IntPtr.Zero;
        }

        public static long CallStaticLongMethod(IntPtr jclass, IntPtr jmethod)
        {
            if (jclass != javaLangSystem || jmethod != nanoTime)
                throw new ArgumentException("No such static method");
            return Java.Lang.JavaSystem.NanoTime();
        }
    }
}
