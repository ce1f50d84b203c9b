/*
 * Passes window-level state between windows and their controllers: a tag, a device, foreground,
 * direction, first-load and reload flags, a wrapped AirEventArgs, a device count and a Cancel flag
 * that a handler can set. Each constructor fills only a subset of these. Everything else keeps its
 * default: IsActivated, Reload and Cancel are false, DeviceCount is 0, Device and AirEventArgs are
 * null, and SetActivatedState is true. Empty is a single shared static instance.
 */
using System;
namespace GarroVik
{
    public class ICWindowEventArgs : EventArgs
    {
        int tag;
        /// <summary>
        /// 成员变量 窗口标记 与成员变量的public 属性Tag关联
        /// </summary>
        public int Tag
        {
            get { return tag; }
            set { tag = value; }
        }
        AirDevice device;
        /// <summary>
        /// 成员变量,设备对象 与成员变量的public 属性Device关联
        /// </summary>
        public AirDevice Device
        {
            get { return device; }
            set { device = value; }
        }
        bool isActivated = false;
        /// <summary>
        /// 成员变量,当前windows窗口是否是前台窗口 注 表格数据选中状态由在xxWindowController对应当前设备对象的EnableState标记 而不是本处的isActivated
        /// </summary>
        public bool IsActivated
        {
            get { return isActivated; }
            set { isActivated = value; }
        }
        bool downward;
        public bool Downward
        {
            get { return downward; }
            set { downward = value; }
        }
        bool isFirstLoad;
        /// <summary>
        /// 成员变量,第一次导航连接加载
        /// </summary>
        public bool IsFirstLoad
        {
            get { return isFirstLoad; }
            set { isFirstLoad = value; }
        }
        bool reload = false;
        /// <summary>
        /// 成员变量,需要重新加载 Mirror 与 AnyKeyboard 网址连接标识
        /// </summary>
        public bool Reload
        {
            get { return reload; }
            set { reload = value; }
        }
        AirEventArgs airEventArgs;
        /// <summary>
        /// 成员变量，AirEventArgs 事件参数对象
        /// </summary>
        public AirEventArgs AirEventArgs
        {
            get { return airEventArgs; }
            set { airEventArgs = value; }
        }
        /// <summary>
        /// 成员变量，AirEventArgs 事件参数对象为空时从外部设置相关参数
        /// </summary>
        public bool SetActivatedState { get; set; } = true;
        int cssDeviceCount;
        public int DeviceCount
        {
            get { return cssDeviceCount; }
            set { cssDeviceCount = value; }
        }
        bool cancel;
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
        /// <summary>
        /// Empty is one object shared by every use, and its setters stay public, so any property
        /// assigned on it is seen by every later reader of Empty.
        /// </summary>
        public static readonly ICWindowEventArgs Empty = new ICWindowEventArgs();
        public ICWindowEventArgs()
        {
        }
        /// <summary>
        /// e.DeviceCount is read at once, so passing null throws a NullReferenceException rather
        /// than producing args with no wrapped event.
        /// </summary>
        public ICWindowEventArgs(AirEventArgs e)
        {
            this.AirEventArgs = e;
            this.DeviceCount = e.DeviceCount;
        }
        public ICWindowEventArgs(bool downward)
        {
            this.Downward = downward;
        }
        /// <summary>
        /// Tag 0 is an ordinary int here; no constructor reserves a value meaning no tag.
        /// </summary>
        public ICWindowEventArgs(int tag, bool isActivated)
        {
            this.Tag = tag;
            this.IsActivated = isActivated;
        }
        public ICWindowEventArgs(int tag)
        {
            this.Tag = tag;
        }
        /// <summary>
        /// IsActivated stays false on this path even if the window is in front.
        /// </summary>
        public ICWindowEventArgs(int tag, AirDevice device)
        {
            this.Tag = tag;
            this.Device = device;
        }

    }
}
