// Stand-in for macOS (Foundation): NSNotification and NSNotificationCenter. Posting calls the
// matching observers at once on the posting thread, as macOS does; an observer registered for no
// name or no object matches any.
using System;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
    [Register("NSNotification", true)]
    public class NSNotification : NSObject
    {
        NSNotification(string name, NSObject obj, NSDictionary userInfo)
        {
            Name = name;
            Object = obj;
            UserInfo = userInfo;
        }

        public static NSNotification FromName(string aName, NSObject anObject = null)
            => new NSNotification(aName ?? throw new ArgumentNullException(nameof(aName)), anObject, null);
        public static NSNotification FromName(string aName, NSObject anObject, NSDictionary userInfo)
            => new NSNotification(aName ?? throw new ArgumentNullException(nameof(aName)), anObject, userInfo);

        public string Name { get; }
        public NSObject Object { get; }
        public NSDictionary UserInfo { get; }
    }

    [Register("NSNotificationCenter", true)]
    public class NSNotificationCenter : NSObject
    {
        sealed class Entry : NSObject
        {
            public NSObject Observer;          // null for block observers (the entry is the token)
            public Selector Selector;
            public Action<NSNotification> Block;
            public string Name;
            public NSObject Sender;
        }

        readonly List<Entry> entries = new List<Entry>();

        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

        public void AddObserver(NSObject observer, Selector aSelector, NSString aName, NSObject anObject)
            => Add(new Entry { Observer = observer ?? throw new ArgumentNullException(nameof(observer)), Selector = aSelector, Name = aName, Sender = anObject });
        public void AddObserver(NSObject observer, Selector aSelector, string aName, NSObject anObject)
            => AddObserver(observer, aSelector, aName == null ? null : new NSString(aName), anObject);

        /// <summary>Calls the action for each matching notification; the returned token removes it.</summary>
        public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject)
        {
            var e = new Entry { Block = notify ?? throw new ArgumentNullException(nameof(notify)), Name = aName, Sender = fromObject };
            Add(e);
            return e;
        }
        public NSObject AddObserver(NSString aName, Action<NSNotification> notify) => AddObserver(aName, notify, null);
        public NSObject AddObserver(string aName, Action<NSNotification> notify) => AddObserver(aName == null ? null : new NSString(aName), notify, null);

        void Add(Entry e) { lock (entries) entries.Add(e); }

        public void RemoveObserver(NSObject observer)
        {
            lock (entries) entries.RemoveAll(e => ReferenceEquals(e, observer) || ReferenceEquals(e.Observer, observer));
        }

        public void RemoveObserver(NSObject observer, NSString aName, NSObject anObject)
        {
            lock (entries)
                entries.RemoveAll(e => (ReferenceEquals(e, observer) || ReferenceEquals(e.Observer, observer))
                                       && (aName == null || e.Name == aName) && (anObject == null || ReferenceEquals(e.Sender, anObject)));
        }
        public void RemoveObserver(NSObject observer, string aName, NSObject anObject)
            => RemoveObserver(observer, aName == null ? null : new NSString(aName), anObject);
        public virtual void PostNotification(NSNotification notification)
        {
            if (notification == null) throw new ArgumentNullException(nameof(notification));
            List<Entry> hit;
            lock (entries)
                hit = entries.Where(e => (e.Name == null || e.Name == notification.Name)
                                         && (e.Sender == null || ReferenceEquals(e.Sender, notification.Object))).ToList();
            foreach (var e in hit)
            {
                if (e.Block != null) e.Block(notification);
                else e.Selector?.Perform(e.Observer, notification);
            }
        }

        public void PostNotificationName(string aName, NSObject anObject) => PostNotification(NSNotification.FromName(aName, anObject));
        public void PostNotificationName(string aName, NSObject anObject, NSDictionary aUserInfo)
            => PostNotification(NSNotification.FromName(aName, anObject, aUserInfo));
        public void PostNotificationName(NSString aName, NSObject anObject) => PostNotificationName((string)aName, anObject);
        public void PostNotificationName(NSString aName, NSObject anObject, NSDictionary aUserInfo) => PostNotificationName((string)aName, anObject, aUserInfo);
    }
}
