/*
 * Adds string split overloads that take a string or char separator, a Replace overload that
 * accepts a comparison argument, and TryDequeue for untyped and typed queues, which reports an
 * empty queue by returning false instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace GarroVik
{
    public static class ExtendUtil
    {
        /// <summary>
        /// Only the first character of separator is used, so "ab" splits on 'a'; an empty separator
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string[] Split(this string strText, string separator)
        {
            return strText.Split(separator[0]);
        }

        public static string[] Split(this string strText, string separator, StringSplitOptions options)
        {
            return strText.Split(new string[] { separator }, options);
        }

        public static string[] Split(this string strText, char separator, StringSplitOptions options)
        {
            return strText.Split(new string[] { Convert.ToString(separator) }, options);
        }

        public static string Replace(this string strText, string oldValue, string newValue, StringComparison options)
        {
            return strText.Replace(oldValue, newValue);
        }

        /// <summary>
        /// Casts the dequeued object to T, so an item of another type throws InvalidCastException
        /// after it has already been removed from the queue.
        /// </summary>
        public static bool TryDequeue<T>(this Queue queue, out T value)
        {
            bool success = false;
            if (queue.Count > 0)
            {
                success = true;
                value = (T)queue.Dequeue();
            }
            else
            {
                value = default(T);
            }

            return success;
        }

        /// <summary>
        /// The same for a typed queue: false with default(T) when it is empty.
        /// </summary>
        public static bool TryDequeue<T>(this Queue<T> queue, out T value)
        {
            if (queue.Count > 0)
            {
                value = queue.Dequeue();
                return true;
            }

            value = default(T);
            return false;
        }
    }
}
