// Stands in for the Unity engine: UnityEngine.Object with Unity's null rules, Instantiate, Destroy and the finds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized]
        internal bool destroyed;
        [NonSerialized]
        private string objectName;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && IsNull(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject || original is Component)
            {
                return (T)EngineHost.Clone(original);
            }
            // MemberwiseClone makes a shallow copy, so reference fields such as arrays and lists
            // stay shared with the original, whereas Unity copies serialized data anew.
            var copy = (T)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Unity destroys at the end of the frame; until then the object is still alive.
        public static void Destroy(Object obj)
        {
            if (obj && !EngineHost.pendingDestroy.Contains(obj))
            {
                EngineHost.pendingDestroy.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                EngineHost.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // The flag is set on any object, root or not, whereas Unity only keeps root objects
            // across loads and warns for others.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go)
            {
                go.dontDestroyOnLoad = true;
            }
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in EngineHost.FindAll(type))
            {
                return o;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object o in EngineHost.FindAll(typeof(T)))
            {
                found.Add((T)o);
            }
            return found.ToArray();
        }
    }
}
