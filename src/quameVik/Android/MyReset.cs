/*
 * Lets one thread wait for a signal named by a group key and an item key, with handles kept in a
 * static dictionary under one lock. WaitOne registers a handle through GetOrSet(Get) and blocks on
 * it outside the lock. Set either removes and signals a waiting handle or, if no one waits yet,
 * leaves a marker so that a later WaitOne returns true at once. Clear disposes every handle whose
 * key starts with the group key.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    /// <summary>
    /// Manual-reset, so once Set it stays signaled for every waiter. IsWaiting tells Dispose
    /// whether to signal the handle before closing it.
    /// </summary>
    public class ManualEventWaitHandle : EventWaitHandle
    {
        public ManualEventWaitHandle(bool initialState) : base(false, System.Threading.EventResetMode.ManualReset)
        {
            if (initialState)
            {
                this.Set();
            }
            this.IsWaiting = initialState;
        }

        public bool IsWaiting { get; set; } = false;
    }
    public class MyReset
    {
        protected static object mLockerReset = new object();
        protected static Dictionary<string, ManualEventWaitHandle> mDictReset = new Dictionary<string, ManualEventWaitHandle>();

        public static ManualEventWaitHandle GetOrSet(ResetType type, string groupKey, string itemKey = "" , double timeoutAsSecond = 0)
        {
            ManualEventWaitHandle item = null;
            // For example, groupKey "call" with the default itemKey gives "call_".
            var key = $"{groupKey}_{itemKey}";
            try
            {
                lock (mLockerReset)
                {
                    try
                    {
                        if (MyLog.IsTestMode || MyLog.ShowLog)
                        {
                            MyLog.LogFile($"GetOrSet:::MyReset:::{type.ToString()} - {timeoutAsSecond} - {key} --- mDictReset.ContainsKey(key)={mDictReset.ContainsKey(key)}", "悬挂bug", false);
                        }
                        // Matches by key prefix and ignores itemKey. A null or empty groupKey
                        // clears nothing.
                        if (type == ResetType.Clear)
                        {
                            if (!string.IsNullOrEmpty(groupKey))
                            {
                                // Keys are collected first and removed after the loop, because
                                // removing while enumerating a Dictionary throws.
                                var tmpKeys = new List<string>();//将要删除的keys
                                foreach (var pair in mDictReset)
                                {
                                    if (pair.Key.StartsWith(groupKey))
                                    {
                                        tmpKeys.Add(pair.Key);
                                        Dispose(pair.Value);
                                    }
                                }
                                foreach (var tmpKey in tmpKeys)
                                {
                                    mDictReset.Remove(tmpKey);
                                }
                            }//if (!string.IsNullOrEmpty(groupKey)) 
                        }
                        else if (type == ResetType.Get)
                        {
                            // A first Get stores a new unsignaled handle marked as waiting, so
                            // Dispose signals it before closing it.
                            if (!mDictReset.ContainsKey(key))
                            {
                                item = new ManualEventWaitHandle(false) { IsWaiting = true };
                                mDictReset[key] = item;
                            }
                            else
                            {
                                // When the key already exists, the entry is removed and null is
                                // returned. WaitOne treats null as already signaled.
                                var tmp = mDictReset[key];
                                mDictReset.Remove(key);
                                Dispose(item);
                            }
                        }
                        else if (type == ResetType.Set)
                        {
                            // A Set that arrives before any Get stores an unsignaled, non-waiting
                            // handle as a marker, so the next Get finds the key and returns null.
                            if (!mDictReset.ContainsKey(key))
                            {
                                item = new ManualEventWaitHandle(false);
                                mDictReset[key] = item;
                            }
                            else
                            {
                                // If a Get registered the handle, removing and disposing it
                                // signals the waiter. After two Sets in a row the second one just
                                // closes the marker, and a later Get starts waiting again.
                                item = mDictReset[key];
                                mDictReset.Remove(key);
                                Dispose(item);
                            }
                        }
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        MyLog.LogFile($"GetOrSet:::MyReset:::ERROR:{type.ToString()} - {timeoutAsSecond} - {key} --- mDictReset.ContainsKey(key)={mDictReset.ContainsKey(key)}:::::{ex.ToString()}", "悬挂bug",true);
                    }
                }//lock (mLockerReset)
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                MyLog.LogFile($"GetOrSet:::MyReset:::ERROR:{type.ToString()} - {timeoutAsSecond} - {key} --- mDictReset.ContainsKey(key)={mDictReset.ContainsKey(key)}:::::{ex.ToString()}", "悬挂bug", true);
            }
            finally
            {
                if (MyLog.IsTestMode || MyLog.ShowLog)
                {
                    MyLog.LogFile($"GetOrSet:::MyReset:::ret - {type.ToString()} - {timeoutAsSecond} - {key} --- mDictReset.ContainsKey(key)={mDictReset.ContainsKey(key)}", "悬挂bug", false);
                }
            }//try 
            return item;
        }//GetOrSet

        /// <summary>
        /// Signaling before Close releases any thread blocked in WaitOne with true. A null item
        /// returns at once, and the finally block still logs after the early return.
        /// </summary>
        protected static void Dispose(ManualEventWaitHandle item)
        {
            try {
                if (item == null) {
                    return;
                }
                if (item.IsWaiting)
                {
                    if (MyLog.IsTestMode || MyLog.ShowLog)
                    {
                        MyLog.LogFile($"Dispose:::MyReset:::item.IsWaiting", "悬挂bug", false);
                    }
                    item.Set();
                }
                if (MyLog.IsTestMode || MyLog.ShowLog)
                {
                    MyLog.LogFile($"Dispose:::MyReset:::item.Close()", "悬挂bug", false);
                }
                item.Close();
                return;
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                MyLog.LogException(ex, "");
            }
            finally {
                if (MyLog.IsTestMode || MyLog.ShowLog)
                {
                    MyLog.LogFile($"Dispose:::MyReset:::ret", "悬挂bug", false);
                }
            }//try
        }

        /// <summary>
        /// If the wait times out, the waiting entry stays in the dictionary until a later Set or
        /// Clear removes it.
        /// </summary>
        public static bool WaitOne(string groupKey, string itemKey = "", double timeoutAsSecond = 0)
        {
            var resetEvent = GetOrSet(ResetType.Get, groupKey, itemKey, timeoutAsSecond);
            if (resetEvent == null)
            {
                //set if already set!!!! 
                return true;
            }
            try
            {
                // Seconds become milliseconds, so 1.5 gives 1500. The default 0 does not wait and
                // returns true only if the handle is already signaled.
                return resetEvent.WaitOne((int)(timeoutAsSecond * 1000));
            }
            catch (ObjectDisposedException)
            {
                // A waiting handle is signaled before it is closed, so a closed one was already set.
                return true;
            }
        }

        /// <summary>
        /// The handle returned by GetOrSet is not needed: storing a marker or disposing the waiting
        /// handle is the whole effect.
        /// </summary>
        public static void Set(string groupKey, string itemKey = "")
        {
            GetOrSet(ResetType.Set, groupKey, itemKey);
        }

        /// <summary>
        /// Clears every entry whose key starts with groupKey; itemKey plays no part in the match.
        /// </summary>
        public static void Clear(string groupKey, string itemKey = "")
        {
            GetOrSet(ResetType.Clear, groupKey, itemKey);
        }
    }

}
