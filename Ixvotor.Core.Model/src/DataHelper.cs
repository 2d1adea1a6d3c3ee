/*
 * Copy helpers for linked lists, dictionaries, arrays and lists, and for objects that implement
 * ICopiable<T>. Each copy method returns null (or default) for a null source instead of throwing.
 * The collection copies are shallow and keep the same element references. CopyList and Copy
 * instead build a fresh instance for each element, using either new T() or a caller-supplied
 * factory, and fill it through UpdateFrom. Reset replaces a list's contents in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Common;
using Ixvotor.Core.Common.Attributes;

namespace Ixvotor.Core.Model
{
    [DocBrowsable(DocBrowsableState.Never)]
    public static class DataHelper
    {
        public static LinkedList<T> CopyLinkedList<T>(LinkedList<T> source)
        {
            if (source == null)
            {
                return null;
            }

            // The new list enumerates the source in order; elements are not cloned, so
            // reference-type items are shared between both lists.
            return new LinkedList<T>(source);
        }

        public static Dictionary<T, V> CopyDictionary<T, V>(Dictionary<T, V> source)
        {
            if (source == null)
            {
                return null;
            }

            // The copy takes every key/value pair but uses the default key comparer, not any
            // custom comparer the source was built with.
            return new Dictionary<T, V>(source);
        }

        public static T[] CopyArray<T>(this T[] array)
        {
            // copy array.
            if (array == null)
            {
                return null;
            }

            // Select(t => t).ToArray() yields a new array holding the same element references, so
            // it is a shallow copy.
            return array.Select(t => t).ToArray();
        }

        public static List<T> CopyList<T>(this List<T> list) where T : ICopiable<T>, new()
        {
            if (list == null)
            {
                return null;
            }

            return list.Select(t =>
            {
                // Each element becomes an independent object, as deep as UpdateFrom copies; T
                // needs a parameterless constructor.
                var temp = new T();
                temp.UpdateFrom(t);
                return temp;
            }).ToList();
        }

        public static T Copy<T>(this T obj) where T : ICopiable<T>, new()
        {
            if (obj == null)
            {
                return default;
            }

            var temp = new T();
            temp.UpdateFrom(obj);
            return temp;
        }

        public static T Copy<T>(this T obj, Func<T, T> createFunc) where T : ICopiable<T>
        {
            if (obj == null)
            {
                return default;
            }

            // The factory only chooses the instance, for example a derived type, because
            // UpdateFrom then overwrites its state from obj.
            var created = createFunc(obj);
            created.UpdateFrom(obj);
            return created;
        }

        public static List<T> CopyList<T>(this List<T> list, Func<T, T> createFunc) where T : ICopiable<T>
        {
            if (list == null)
            {
                return null;
            }

            return list.Select(t =>
            {
                var temp = createFunc(t);
                temp.UpdateFrom(t);
                return temp;
            }).ToList();
        }

        public static void Reset<T>(this List<T> list, IEnumerable<T> newValues)
        {
            // The list instance is kept, so every other holder of this reference sees the new
            // contents.
            list.Clear();
            list.AddRange(newValues);
        }
    }
}
