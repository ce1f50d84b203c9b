/*
 * Records input events from a BluetoothDevice into scActionInfo scripts, replays them, and keeps a
 * catalogue of script JSON files. Start hooks the device's Record event, and Dev_Record then
 * appends Delay items and action items to the device's script until Stop unhooks it. Run sends
 * each recorded item back to the device, and ThreadScriptLoop repeats Run on one background thread
 * while the device stays connected. Scripts are keyed by file path in mDicPathScript, which Reload
 * rebuilds from the INI section list and the script folder, and which Save and Delete keep in step
 * with disk and the INI file.
 */
using System;
using CoreGraphics;
using quameVik.CoreFoundation;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using quameVik.CoreModule;

namespace quameVik.CoreModule
{
    public class MyScript
    {
        public static event EventHandler<scActionItem> AddAction;
        public static event EventHandler<scActionInfo> AddScript;

        /// <summary>
        /// Runs on first use of any static member, so the paths are set and every known script is
        /// loaded before any other method can run.
        /// </summary>
        static MyScript()
        {
            mDefaultScriptPath = string.Empty;

            mDicDevScript = new Dictionary<BluetoothDevice, scActionInfo>();
            mDicPathScript = new Dictionary<string, scActionInfo>();
            mConfigPath = string.Empty;

            mConfigPath = System.IO.Path.Combine(Folder.DocumentFolder, "Script.ini");
            mDefaultScriptPath = Path.Combine(SettingCache.ScriptDir, "default.json");

            Reload();
        }

        /// <summary>
        /// Builds a new list on each read, so callers can change the list without touching the
        /// dictionary; the script objects themselves are shared.
        /// </summary>
        public static List<scActionInfo> ListScript
        {
            get
            {
                List<scActionInfo> list = new List<scActionInfo>();
                foreach (scActionInfo info in mDicPathScript.Values)
                {
                    list.Add(info);
                }

                return list;
            }
        }
        /// <summary>
        /// Returns the live dictionary, so changes made by callers affect the catalogue directly.
        /// </summary>
        public static Dictionary<string, scActionInfo> DictPathScript
        {
            get
            {
                return mDicPathScript;
            }
        }
        public static string DefaultScriptPath
        {
            get { return mDefaultScriptPath; }
        }

        public static void StopThreadScriptLoop()
        {
            Utility.AbortThread(mThreadScript);
        }
        /// <summary>
        /// Only one replay thread exists at a time: if the previous one is still alive, the call is
        /// ignored and the callback is not invoked.
        /// </summary>
        public static void ThreadScriptLoop(BluetoothDevice dev, scActionInfo info, EventHandler<scActionItem> callback)
        {
            if (Utility.CheckThreadIsAlive(mThreadScript))
                return;
            mThreadScript = new Thread(new ParameterizedThreadStart(LoopThread));
            mThreadScript.IsBackground = true;
            mThreadScript.SetApartmentState(ApartmentState.MTA);
            // The three arguments are boxed into one array because ParameterizedThreadStart passes
            // a single object; LoopThread unpacks them in this order.
            mThreadScript.Start(new object[] { dev, info, callback });
        }
        static void LoopThread(object a)
        {
            try
            {
                object[] data = a as object[];
                if (data == null || data.Length < 3)
                    return;
                BluetoothDevice dev = (BluetoothDevice)data[0];
                scActionInfo info = (scActionInfo)data[1];
                EventHandler<scActionItem> callback = (EventHandler<scActionItem>)data[2];

                // Run always executes once, then repeats for as long as the device reports a
                // connection; a null device ends the loop after the first pass.
                do
                {
                    MyScript.Run(dev, info, callback);

                } while (dev != null && dev.IsConnected);

                // A call with null sender and null item tells the listener that replay has
                // finished, since real items are always passed with the device as sender.
                if (callback != null)
                    callback(null, null);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }
        }
        public static void Init()
        {
        }
        /// <summary>
        /// Begins recording: later Record events from dev are written into info until Stop is
        /// called.
        /// </summary>
        public static bool Start(BluetoothDevice dev, scActionInfo info)
        {
            bool retValue = false;

            try
            {
                do
                {
                    if (dev == null || info == null)
                        break;

                    mDicDevScript[dev] = info;
                    // Removing before adding keeps the handler attached only once, even when Start
                    // is called again for the same device.
                    dev.Record -= Dev_Record;
                    dev.Record += Dev_Record;
                    info.ScreenSizeOnDevice = dev.DeviceScreenSize;
                    // Sets the reference time, so the first recorded Delay measures from the start
                    // of recording.
                    info.Time = DateTime.Now;

                    retValue = true;
                } while (false);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }

            if (!retValue)
                Common.Log("Stop device to record script failed.", true);
            return retValue;
        }
        /// <summary>
        /// Only detaches the handler; the device's entry in mDicDevScript stays, and Dev_Record
        /// would use it again after another Start.
        /// </summary>
        public static bool Stop(BluetoothDevice dev)
        {
            bool retValue = false;
            try
            {
                do
                {
                    if (dev == null)
                        break;


                    dev.Record -= Dev_Record;

                    retValue = true;
                } while (false);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }

            if (!retValue)
                Common.Log("Start device to record script failed.", true);
            return retValue;
        }

        private static void OnAddAction(object sender, scActionItem e)
        {
            if (AddAction != null)
            {
                AddAction(sender, e);
            }
        }
        private static void OnAddScript(object sender, scActionInfo e)
        {
            if (AddScript != null)
            {
                AddScript(sender, e);
            }
        }

        /// <summary>
        /// Each event adds a Delay item, then at most one action item, to the device's script; Time
        /// is then advanced to this event, so each delay is the gap between consecutive events.
        /// </summary>
        private static void Dev_Record(object sender, ActionArgs args)
        {
            try
            {
                BluetoothDevice dev = sender as BluetoothDevice;
                if (dev == null || args == null ||  !mDicDevScript.ContainsKey(dev))
                    return;

                DateTime now = DateTime.Now;
                scActionInfo titem = mDicDevScript[dev];

                //处理延时
                int timeSpan = Convert.ToInt32(now.Subtract(titem.Time).TotalMilliseconds);
                scActionItem item = new scActionItem(scActionType.Delay, timeSpan);

                titem.Actions.Add(item);
                if ((args.Action == EventAction.Touch && args.TouchType == EventTouch.TouchDown) ||
                  (args.Action == EventAction.Keyboard && args.KeyType == EventKeyboard.KeyDown))
                {
                    // KeyDownTime still holds its value from the previous down event here, because
                    // it is updated only in the switch below.
                    int timeSpanX = Convert.ToInt32(now.Subtract(titem.KeyDownTime).TotalMilliseconds);
                    item.DelayUp = timeSpanX;// 点击时的延时 
                }
                // Touch down, touch move and key down events are added to the script but are not
                // announced through AddAction; every other delay is announced.
                if (args.Action != EventAction.Touch || (args.TouchType != EventTouch.TouchDown && args.TouchType != EventTouch.TouchMove))
                {
                    if (args.Action != EventAction.Keyboard || args.KeyType != EventKeyboard.KeyDown)
                    {
                        OnAddAction(dev, item);
                    }
                }

                scActionItem itemx = null;
                switch (args.Action)
                {
                    case EventAction.Control:
                        itemx = new scActionItem(scActionType.Home);
                        break;
                    case EventAction.Touch:
                        {
                            scActionPoint p = new scActionPoint();
                            p.Button = args.Button;
                            p.TouchType = args.TouchType;
                            p.TouchLocation = args.TouchLocation;

                            itemx = new scActionItem(scActionType.Click, p);
                            if (args.TouchType == EventTouch.TouchDown)
                            {
                                // Remembers where the touch began, so a later TouchUp can be
                                // turned into a swipe.
                                titem.TouchDownLocation = args.TouchLocation;
                                // Stores titem.Time, which at this point is the time of the
                                // previous event, because Time is updated to now only after the
                                // switch.
                                titem.KeyDownTime = titem.Time;
                            }
                            else if (args.TouchType == EventTouch.TouchUp && !titem.TouchDownLocation.IsEmpty)
                            {
                                // A release at the same point stays a Click and leaves
                                // TouchDownLocation set; a release elsewhere becomes a Swipe from
                                // the stored down point, and the down point is cleared.
                                if (args.TouchLocation != titem.TouchDownLocation)
                                {
                                    itemx.Key = scActionType.Swipe;
                                    itemx.TouchBeginLocation = titem.TouchDownLocation;

                                    titem.TouchDownLocation = CGPoint.Empty;
                                }

                            }
                            break;
                        }
                    case EventAction.Wheel:
                        itemx = new scActionItem(scActionType.Wheel, args.WheelDelta);
                        break;
                    case EventAction.Keyboard:
                        scActionKey k = new scActionKey();
                        k.KeyType = args.KeyType;
                        k.KeyEvent = args.KeyEvent;
                        if (args.KeyType == EventKeyboard.KeyDown)
                        {
                            titem.KeyDownTime = titem.Time;
                        }
                        itemx = new scActionItem(scActionType.Input, k);
                        break;

                    default:
                        // Events of any other kind still leave their Delay item, and they still
                        // advance Time.
                        Console.WriteLine("Unsupport args in script:" + args.Action.ToString());
                        break;
                }
                titem.Time = now;
                // Overwritten on every event, so the script keeps the screen size from the last
                // recorded event, and Run uses that size for every touch.
                titem.ScreenSizeOnComputer = args.SizeScreen;

                if (itemx != null)
                {
                    titem.Actions.Add(itemx);
                    // Same rule as the Delay announcement above: only items that are not touch
                    // down, touch move or key down are raised to listeners.
                    if ((args.Action != EventAction.Touch || (args.TouchType != EventTouch.TouchDown && args.TouchType != EventTouch.TouchMove)) &&
                        (args.Action != EventAction.Keyboard || args.KeyType != EventKeyboard.KeyDown))
                    {
                        OnAddAction(dev, itemx);
                    }

                }                
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }

        }
        /// <summary>
        /// Replays the actions in order and returns false without sending anything when the device
        /// is missing or disconnected.
        /// </summary>
        public static bool Run(BluetoothDevice dev, scActionInfo info, EventHandler<scActionItem> callback)
        {
            bool retValue = false;
            try
            {
                do
                {
                    if (dev == null || info == null || dev.IsConnected == false)
                        break;

                    foreach (scActionItem itema in info.Actions)
                    {
                        if (callback != null)
                        {
                            // The callback is raised before each item is executed, so a listener
                            // sees each item just before it takes effect.
                            callback(dev, itema);
                        }

                        switch (itema.Key)
                        {
                            case scActionType.Delay:
                                // Blocks the calling thread for the recorded gap, which is what
                                // reproduces the timing between events.
                                Thread.Sleep(Convert.ToInt32(itema.Value));
                                break;
                            case scActionType.Home:
                                dev.SendControl(EventControl.Home);
                                break;
                            case scActionType.Click:
                            // Click and Swipe are sent the same way, from the point object that
                            // Load or Dev_Record placed in Value.
                            case scActionType.Swipe:
                                {
                                    scActionPoint p = itema.Value as scActionPoint;
                                    dev.SendMouse(p.Button, p.TouchType, p.TouchLocation, info.ScreenSizeOnComputer, false);

                                    break;
                                }
                            case scActionType.Wheel:
                                // The wheel is sent at an empty point; only the recorded delta is
                                // replayed.
                                dev.SendWheel(Convert.ToInt32(itema.Value), CGPoint.Empty);
                                break;
                            case scActionType.Input:
                                scActionKey k = itema.Value as scActionKey;
                                dev.SendKeyboard(k.KeyType, k.KeyEvent);
                                break;

                            default:
                                Console.WriteLine("Unsupport args in script:" + itema.Key.ToString());
                                break;
                        }

                    }

                    retValue = true;
                } while (false);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }

            if (!retValue)
                Common.Log("Start device to record script failed.", true);
            return retValue;
        }


        /// <summary>
        /// Returns null when the file cannot be read or parsed; the exception is logged rather than
        /// thrown.
        /// </summary>
        public static scActionInfo Load(string scriptPath)
        {
            scActionInfo titem = null;
            try
            {
                titem = MyJson.DeserializeFromJsonFile<scActionInfo>(scriptPath);
                if (titem != null)
                {
                    // After JSON parsing Value holds an untyped object, so point and key values
                    // are converted back into their classes here; Delay and Wheel values stay
                    // numeric and are read with Convert.ToInt32 in Run.
                    foreach (scActionItem itema in titem.Actions)
                    {
                        switch (itema.Key)
                        {
                            case scActionType.Click:
                            case scActionType.Swipe:
                                itema.Value = MyJson.DeserializeFromObject<scActionPoint>(itema.Value);
                                break;
                            case scActionType.Input:
                                itema.Value = MyJson.DeserializeFromObject<scActionKey>(itema.Value);
                                break;
                        }
                    }
                    // Path is taken from the file that was read, not from the JSON, so the
                    // catalogue key and the script's Path always match after loading.
                    titem.Path = scriptPath;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }
            return titem;
        }
        public static void Reload()
        {
            try
            {
                // The catalogue is rebuilt from scratch, so scripts whose files have disappeared
                // are dropped.
                mDicPathScript.Clear();

                List<string> listFiles = new List<string>();

                // Each INI section name is a script path; only paths whose files still exist are
                // kept.
                string[] vPaths = IniClass.GetIniAllSection(mConfigPath);
                if (vPaths != null && vPaths.Length > 0)
                {
                    foreach (string path in vPaths)
                    {
                        if (System.IO.File.Exists(path))
                        {
                            listFiles.Add(path);
                        }
                    }
                }

                if (System.IO.Directory.Exists(SettingCache.ScriptDir))
                {
                    string[] vsFiles = System.IO.Directory.GetFiles(SettingCache.ScriptDir, "*.json");
                    if (vsFiles != null && vsFiles.Length > 0)
                    {
                        foreach (string sd in vsFiles)
                        {
                            // Folder files already listed through the INI file are skipped; the
                            // comparison is on exact path strings.
                            if (listFiles.Contains(sd))
                                continue;
                            listFiles.Add(sd);
                        }
                    }
                }

                foreach (string sf in listFiles)
                {
                    scActionInfo titem = MyScript.Load(sf);
                    // Files that fail to load are left out of the catalogue and are not retried.
                    if (titem != null)
                    {
                        mDicPathScript[sf] = titem;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }
        }

        /// <summary>
        /// Every save writes to the single default path, so a new save replaces the previous
        /// default.json script both on disk and in the catalogue.
        /// </summary>
        public static bool Save(scActionInfo info)
        {
            bool retValue = false;
            try
            {
                do
                {
                    if (info == null)
                        break;

                    info.Path = DefaultScriptPath;
                    info.ModifyDate = DateTime.Now;

                    retValue = MyJson.SerializeToJsonFile(info, info.Path);
                } while (false);


            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }

            if (retValue)
            {
             
                // Registration happens only after the write succeeds, and it follows this order:
                // catalogue entry, INI record, then the AddScript notification.
                mDicPathScript[info.Path] = info;
                SaveConfig(info.Path);
                OnAddScript(null,info);
            }
            else
            {
                Common.Log("Save script failed.", true);
            }


            return retValue;
        }
        public static void SaveConfig(string scriptPath)
        {
            // The script path is the section name, so Reload can find the file again; the value is
            // the save time.
            IniClass.SetIniSectionKey(scriptPath, "save1", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), mConfigPath);
        }

        /// <summary>
        /// Succeeds only if the file exists; its INI section and catalogue entry are removed only
        /// after the file itself is deleted.
        /// </summary>
        public static bool Delete(string scriptPath)
        {
            bool retValue = false;
            try
            {
                if (System.IO.File.Exists(scriptPath))
                {
                    System.IO.File.Delete(scriptPath);

                    IniClass.DeleteSection(scriptPath, mConfigPath);

                    if (mDicPathScript.ContainsKey(scriptPath))
                    {
                        mDicPathScript.Remove(scriptPath);
                    }

                    retValue = true;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString());
            }

            if (!retValue)
                Common.Log("Delete script " + scriptPath + " failed.", true);
            return retValue;
        }

        public static string mDefaultScriptPath;
        /// <summary>
        /// Maps each device to the script currently being recorded from it; Dev_Record ignores
        /// devices that have no entry.
        /// </summary>
        static Dictionary<BluetoothDevice, scActionInfo> mDicDevScript;
        /// <summary>
        /// Catalogue of loaded scripts keyed by file path, filled by Reload and Save and trimmed by
        /// Delete.
        /// </summary>
        static Dictionary<string, scActionInfo> mDicPathScript;
        static string mConfigPath;
        /// <summary>
        /// The single replay thread; ThreadScriptLoop checks it to avoid starting a second one, and
        /// StopThreadScriptLoop passes it to Utility.AbortThread.
        /// </summary>
        static Thread mThreadScript = null;
    }

}
