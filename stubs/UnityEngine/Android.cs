// Stands in for the Unity engine: the Android bridge. The Java class "a.b.C" is the C# class whose full name is
// "a.b.C" (the stand-ins in stubs/Android); an AndroidJavaObject wraps a C# object and reaches its public members
// by name. A Java class without a stand-in logs one warning and its calls return default.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public static class AndroidJNI
    {
        /// <summary>
        /// Always returns 0 and attaches nothing. In Unity it attaches the calling thread to the
        /// Java VM, and 0 means success.
        /// </summary>
        public static int AttachCurrentThread()
        {
            return 0;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly object target;
        internal readonly Type type;

        internal AndroidJavaObject(object target, Type type)
        {
            this.target = target;
            this.type = type;
        }

        /// <summary>
        /// Releases nothing, while Unity's Dispose frees the Java reference the object holds.
        /// </summary>
        public void Dispose()
        {
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, BindingFlags.Instance, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Convert<T>(Invoke(methodName, BindingFlags.Instance, args));
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Convert<T>(Invoke(methodName, BindingFlags.Static, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            if (type == null)
            {
                return default(T);
            }
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static;
            FieldInfo field = type.GetField(fieldName, flags);
            // A missing field or property gives default here, while Unity throws an
            // AndroidJavaException.
            return Convert<T>(field != null ? field.GetValue(null) : type.GetProperty(fieldName, flags)?.GetValue(null));
        }

        object Invoke(string methodName, BindingFlags kind, object[] args)
        {
            if (type == null)
            {
                return null;
            }
            // The method is chosen by name and argument count alone, and the first one that
            // reflection lists wins. Unity matches the Java signature and throws an
            // AndroidJavaException where this logs and returns null.
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | kind))
            {
                if (method.Name == methodName && method.GetParameters().Length == args.Length)
                {
                    return method.Invoke(kind == BindingFlags.Static ? null : target, args);
                }
            }
            Debug.LogWarning("AndroidJavaObject: no method " + type.FullName + "." + methodName);
            return null;
        }

        static T Convert<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return value == null ? default(T) : (T)(object)new AndroidJavaObject(value, value.GetType());
            }
            return value == null ? default(T) : (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        static readonly HashSet<string> missing = new HashSet<string>();

        public AndroidJavaClass(string className) : base(null, Find(className))
        {
        }

        /// <summary>
        /// Unity throws an AndroidJavaException when the Java class cannot be found.
        /// </summary>
        static Type Find(string className)
        {
            // The stand-ins of the Java classes are built into this assembly (stubs/Android).
            Type type = typeof(AndroidJavaClass).Assembly.GetType(className);
            if (type != null)
            {
                return type;
            }
            lock (missing)
            {
                if (missing.Add(className))
                {
                    Debug.LogWarning("AndroidJavaClass: no stand-in for " + className);
                }
            }
            return null;
        }
    }
}
