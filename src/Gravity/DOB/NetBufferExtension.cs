/*
 * Extends NetBuffer with paired write and read calls for times, nested IMessage values, keyed
 * message deltas, collections and whole objects. Every composite encoding goes through the private
 * WriteValue and ReadValue. Their branch order and layout must stay in step, because nothing on
 * the wire names a type. The reader must call the matching Read with the same type the writer
 * used. The delta pair writes three counted sections (added, changed, removed) and reads them back
 * in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lidgren.Network;

namespace Gravity.DOB
{
    /// <summary>
    /// Buffer encodings of the message layer: times, nested messages, keyed message deltas,
    /// collections and whole objects (public fields in declaration order).
    /// </summary>
    public static class NetBufferExtension
    {
        public static void Write(this NetBuffer buffer, DateTime value)
        {
            // ToBinary packs ticks and DateTimeKind into one Int64, and ReadDateTime undoes it
            // with FromBinary.
            buffer.Write(value.ToBinary());
        }

        public static DateTime ReadDateTime(this NetBuffer buffer)
        {
            return DateTime.FromBinary(buffer.ReadInt64());
        }

        public static TimeSpan ReadTimeSpan(this NetBuffer buffer)
        {
            // Reads a raw tick count, so the writing side must put TimeSpan.Ticks as an Int64.
            return new TimeSpan(buffer.ReadInt64());
        }

        public static void WriteMessage(this NetBuffer buffer, IMessage message)
        {
            // A nested message has no presence flag or length prefix, so the reader must already
            // hold an instance and know that a message comes next.
            message.Serialize(buffer);
        }

        public static void ReadMessage(this NetBuffer buffer, IMessage message)
        {
            message.Deserialize(buffer);
        }

        /// <summary>
        /// Writes what changed since the baseline: the added (or replaced) entries whole, the
        /// entries whose dirty bits are set, and the removed keys. The baseline then matches the
        /// dictionary.
        /// </summary>
        public static void WriteMessageDictionaryDelta<K, V>(this NetBuffer buffer, IDictionary<K, V> dictionary, IDictionary<K, V> baseline) where V : IMessage
        {
            // A key counts as added when the baseline lacks it or maps it to a different instance.
            // This uses reference identity, not Equals, so an object replaced under the same key
            // is sent whole.
            Func<KeyValuePair<K, V>, bool> isNew = p =>
            {
                V old;
                return !baseline.TryGetValue(p.Key, out old) || !ReferenceEquals(old, p.Value);
            };
            var added = dictionary.Where(isNew).ToList();
            // Changed entries still hold their baseline instance. Values that are not
            // MarkableObject give null here, which is not false, so they are always sent;
            // MarkableObject values are sent only when dirty.
            var changed = dictionary.Where(p => !isNew(p) && (p.Value as MarkableObject)?.IsDirty != false).ToList();
            var removed = baseline.Keys.Where(k => !dictionary.ContainsKey(k)).ToList();

            // Added and changed entries use the same layout (a count, then key and full Serialize
            // for each), so the reader tells them apart only by section order. For example,
            // baseline {1:A, 2:B} and dictionary {1:A dirty, 3:C} give added [3:C], changed [1:A]
            // and removed [2].
            foreach (var entries in new[] { added, changed })
            {
                buffer.Write(entries.Count);
                foreach (var entry in entries)
                {
                    WriteValue(buffer, typeof(K), entry.Key);
                    entry.Value.Serialize(buffer);
                }
            }
            buffer.Write(removed.Count);
            foreach (var key in removed)
            {
                WriteValue(buffer, typeof(K), key);
            }

            // Rebuilding the baseline to the current contents makes the next call diff from this
            // point.
            baseline.Clear();
            foreach (var entry in dictionary)
            {
                baseline.Add(entry.Key, entry.Value);
            }
        }

        public static void ReadMessageDictionaryDelta<K, V>(this NetBuffer buffer, IDictionary<K, V> dictionary) where V : IMessage, new()
        {
            for (int count = buffer.ReadInt32(); count > 0; count--)
            {
                var key = (K)ReadValue(buffer, typeof(K));
                // Added entries are built fresh through V's parameterless constructor and then
                // filled from the buffer.
                var item = new V();
                item.Deserialize(buffer);
                // An entry the server replaced under the same key is removed and added again: the
                // views follow Add and Remove, not Replace.
                dictionary.Remove(key);
                dictionary.Add(key, item);
            }
            for (int count = buffer.ReadInt32(); count > 0; count--)
            {
                // Changed entries are deserialized into the existing instance, so their keys must
                // already be present from an earlier delta or from the first section.
                dictionary[(K)ReadValue(buffer, typeof(K))].Deserialize(buffer);
            }
            for (int count = buffer.ReadInt32(); count > 0; count--)
            {
                // Removing a key that is absent does nothing.
                dictionary.Remove((K)ReadValue(buffer, typeof(K)));
            }
        }

        public static void WriteCollection<T>(this NetBuffer buffer, ICollection<T> collection)
        {
            buffer.Write(collection.Count);
            foreach (var item in collection)
            {
                WriteValue(buffer, typeof(T), item);
            }
        }

        /// <summary>
        /// Replaces the collection's contents with the ones read.
        /// </summary>
        public static void ReadCollection<T>(this NetBuffer buffer, ICollection<T> collection)
        {
            // The collection is cleared first, so a count of zero leaves it empty.
            collection.Clear();
            for (int count = buffer.ReadInt32(); count > 0; count--)
            {
                collection.Add((T)ReadValue(buffer, typeof(T)));
            }
        }

        public static void WriteObject(this NetBuffer buffer, object obj)
        {
            // The runtime type drives the layout, so ReadObject must be given that same type. A
            // null obj fails at GetType.
            WriteValue(buffer, obj.GetType(), obj);
        }

        public static object ReadObject(this NetBuffer buffer, Type type)
        {
            return ReadValue(buffer, type);
        }

        private static void WriteValue(NetBuffer buffer, Type type, object value)
        {
            // Enums and int share the Int32 form. The read side rebuilds enums with Enum.ToObject
            // for the expected type.
            if (type.IsEnum || type == typeof(int))
            {
                buffer.Write(Convert.ToInt32(value));
            }
            else if (type == typeof(long))
            {
                buffer.Write((long)value);
            }
            else if (type == typeof(bool))
            {
                buffer.Write((bool)value);
            }
            else if (type == typeof(string))
            {
                buffer.Write((string)value);
            }
            else if (type == typeof(DateTime))
            {
                buffer.Write((DateTime)value);
            }
            else
            {
                // Objects and collections are preceded by whether they are there.
                buffer.Write(value != null);
                // A null value writes only the false flag.
                if (value == null)
                {
                    return;
                }
                // Collections must be generic types such as List<T> or Dictionary<K,V>. Their
                // declared type arguments, not each element's runtime type, choose how the entries
                // are encoded.
                var arguments = type.GetGenericArguments();
                if (value is IDictionary)
                {
                    buffer.Write(((IDictionary)value).Count);
                    foreach (DictionaryEntry entry in (IDictionary)value)
                    {
                        WriteValue(buffer, arguments[0], entry.Key);
                        WriteValue(buffer, arguments[1], entry.Value);
                    }
                }
                else if (value is IList)
                {
                    buffer.Write(((IList)value).Count);
                    foreach (var item in (IList)value)
                    {
                        WriteValue(buffer, arguments[0], item);
                    }
                }
                else
                {
                    // Only public instance fields are sent, each recursing with its declared field
                    // type. Properties and non-public fields are skipped.
                    foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    {
                        WriteValue(buffer, field.FieldType, field.GetValue(value));
                    }
                }
            }
        }

        private static object ReadValue(NetBuffer buffer, Type type)
        {
            // The checks run in the same order as in WriteValue, with enum before int.
            if (type.IsEnum)
            {
                return Enum.ToObject(type, buffer.ReadInt32());
            }
            if (type == typeof(int))
            {
                return buffer.ReadInt32();
            }
            if (type == typeof(long))
            {
                return buffer.ReadInt64();
            }
            if (type == typeof(bool))
            {
                return buffer.ReadBoolean();
            }
            if (type == typeof(string))
            {
                return buffer.ReadString();
            }
            if (type == typeof(DateTime))
            {
                return buffer.ReadDateTime();
            }
            // The presence flag exists only for types that are not primitives, which matches the
            // writer.
            if (!buffer.ReadBoolean())
            {
                return null;
            }
            // The type needs a parameterless constructor.
            var value = Activator.CreateInstance(type);
            var arguments = type.GetGenericArguments();
            if (value is IDictionary)
            {
                for (int count = buffer.ReadInt32(); count > 0; count--)
                {
                    // The key is read before the value, in the order the writer used.
                    var key = ReadValue(buffer, arguments[0]);
                    ((IDictionary)value).Add(key, ReadValue(buffer, arguments[1]));
                }
            }
            else if (value is IList)
            {
                for (int count = buffer.ReadInt32(); count > 0; count--)
                {
                    ((IList)value).Add(ReadValue(buffer, arguments[0]));
                }
            }
            else
            {
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Fields are filled in the same GetFields order used for writing, so both ends
                    // need identical public field layouts.
                    field.SetValue(value, ReadValue(buffer, field.FieldType));
                }
            }
            return value;
        }
    }
}
