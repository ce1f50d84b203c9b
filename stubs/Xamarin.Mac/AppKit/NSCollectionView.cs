// Stand-in for macOS (AppKit.NSCollectionView, NSCollectionViewItem and the collection view
// protocols): setting Content makes one item per object (NewItemForRepresentedObject: a new item
// and view of the prototype's classes, the view as the nib makes it) and adds the items' views;
// ReloadData asks the data source for sections, counts and items. Items are laid out in a grid of
// MinItemSize cells; the selection is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public interface INSCollectionViewDataSource : INativeObject, IDisposable { }
    public interface INSCollectionViewDelegate : INativeObject, IDisposable { }
    public interface INSCollectionViewDelegateFlowLayout : INSCollectionViewDelegate { }

    [Register("NSCollectionView", true)]
    public class NSCollectionView : NSView
    {
        readonly List<NSCollectionViewItem> items = new List<NSCollectionViewItem>();
        NSObject[] content = new NSObject[0];
        NSObject weakDelegate, weakDataSource;

        public NSCollectionView() { }
        public NSCollectionView(CGRect frameRect) : base(frameRect) { }
        public NSCollectionView(NSCoder coder) : base(coder) { }
        protected NSCollectionView(NSObjectFlag t) : base(t) { }
        protected internal NSCollectionView(IntPtr handle) : base(handle) { }

        public virtual NSObject WeakDelegate { get => weakDelegate; set => weakDelegate = value; }
        public virtual NSObject WeakDataSource { get => weakDataSource; set => weakDataSource = value; }
        public virtual INSCollectionViewDelegate Delegate { get => weakDelegate as INSCollectionViewDelegate; set => weakDelegate = value as NSObject; }
        public virtual INSCollectionViewDataSource DataSource { get => weakDataSource as INSCollectionViewDataSource; set => weakDataSource = value as NSObject; }

        public virtual NSCollectionViewItem ItemPrototype { get; set; }
        /// <summary>Makes the item view of the nib's prototype (NibLoader), with its subviews.</summary>
        internal Func<NSView> ItemViewMaker;
        public virtual CGSize MinItemSize { get; set; }
        public virtual CGSize MaxItemSize { get; set; }
        public virtual nuint MaxNumberOfColumns { get; set; }
        public virtual bool Selectable { get; set; }
        public virtual bool AllowsMultipleSelection { get; set; }
        public virtual bool AllowsEmptySelection { get; set; } = true;
        public virtual NSView BackgroundView { get; set; }

        public virtual NSObject[] Content
        {
            get => content;
            set
            {
                content = value ?? new NSObject[0];
                Clear();
                foreach (var obj in content) Add(NewItemForRepresentedObject(obj));
                Layout();
            }
        }

        void Clear()
        {
            foreach (var it in items) it.View?.RemoveFromSuperview();
            items.Clear();
            selection.Clear();
        }

        void Add(NSCollectionViewItem item)
        {
            if (item == null) return;
            item.CollectionView = this;
            items.Add(item);
            if (item.View != null) AddSubview(item.View);
        }

        /// <summary>A new item of the prototype's class with a new view of its view's class.</summary>
        public virtual NSCollectionViewItem NewItemForRepresentedObject(NSObject obj)
        {
            var proto = ItemPrototype;
            if (proto == null) return null;
            var item = (NSCollectionViewItem)Activator.CreateInstance(proto.GetType());
            var view = proto.View;
            if (view != null)
            {
                var copy = ItemViewMaker?.Invoke() ?? (NSView)Activator.CreateInstance(view.GetType());
                copy.Frame = view.Frame;
                item.View = copy;
            }
            item.RepresentedObject = obj;
            return item;
        }

        public virtual NSCollectionViewItem ItemAtIndex(nint index) => index >= 0 && index < items.Count ? items[(int)index] : null;
        public virtual NSCollectionViewItem[] VisibleItems() => items.ToArray();

        /// <summary>Lays the item views out left to right, top to bottom, in cells of MinItemSize.</summary>
        public override void Layout()
        {
            var cell = MinItemSize.Width > 0 ? MinItemSize : items.FirstOrDefault()?.View?.Frame.Size ?? CGSize.Empty;
            if (cell.Width <= 0) return;
            int perRow = Math.Max(1, (int)(Frame.Width / cell.Width));
            if (MaxNumberOfColumns > 0) perRow = Math.Min(perRow, (int)(ulong)MaxNumberOfColumns);
            for (int i = 0; i < items.Count; i++)
                if (items[i].View != null)
                    items[i].View.Frame = new CGRect(i % perRow * cell.Width, i / perRow * cell.Height, cell.Width, cell.Height);
        }

        // ---- data source (the newer API) ----

        /// <summary>An item from a class or nib registered under the identifier in AppKit; none are registered here.</summary>
        public virtual NSCollectionViewItem MakeItem(string identifier, NSIndexPath indexPath) => null;

        public virtual void ReloadData()
        {
            if (weakDataSource == null) { Content = content; return; }
            Clear();
            nint sections = DelegateCall.Get(weakDataSource, "numberOfSectionsInCollectionView:", (nint)1, this);
            for (nint s = 0; s < sections; s++)
            {
                nint count = DelegateCall.Get(weakDataSource, "collectionView:numberOfItemsInSection:", (nint)0, this, s);
                for (nint i = 0; i < count; i++)
                    Add(DelegateCall.Get<NSCollectionViewItem>(weakDataSource, "collectionView:itemForRepresentedObjectAtIndexPath:", null,
                        this, NSIndexPath.FromItemSection(i, s)));
            }
            Layout();
        }

        // ---- selection ----
        readonly SortedSet<long> selection = new SortedSet<long>();

        public virtual NSIndexSet SelectionIndexes
        {
            get => NSTableView.IndexSet(selection);
            set
            {
                selection.Clear();
                foreach (var i in value?.ToArray() ?? new nuint[0]) if ((long)(ulong)i < items.Count) selection.Add((long)(ulong)i);
                for (int i = 0; i < items.Count; i++) items[i].Selected = selection.Contains(i);
            }
        }
    }

    [Register("NSCollectionViewItem", true)]
    public class NSCollectionViewItem : NSViewController
    {
        public NSCollectionViewItem() { }
        public NSCollectionViewItem(string nibNameOrNull, NSBundle nibBundleOrNull) : base(nibNameOrNull, nibBundleOrNull) { }
        public NSCollectionViewItem(NSCoder coder) : base(coder) { }
        protected internal NSCollectionViewItem(IntPtr handle) : base(handle) { }

        public virtual NSCollectionView CollectionView { get; internal set; }
        public virtual bool Selected { get; set; }
        public virtual NSImageView ImageView { get; set; }
        public virtual NSTextField TextField { get; set; }
    }

    [Register("NSCollectionViewDataSource", false)]
    public class NSCollectionViewDataSource : NSObject, INSCollectionViewDataSource
    {
        public NSCollectionViewDataSource() { }
        protected NSCollectionViewDataSource(NSObjectFlag t) : base(t) { }
        protected internal NSCollectionViewDataSource(IntPtr handle) : base(handle) { }

        [Export("numberOfSectionsInCollectionView:")] public virtual nint GetNumberOfSections(NSCollectionView collectionView) => 1;
        [Export("collectionView:numberOfItemsInSection:")] public virtual nint GetNumberofItems(NSCollectionView collectionView, nint section) => 0;
        [Export("collectionView:itemForRepresentedObjectAtIndexPath:")] public virtual NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath) => null;
    }

    [Register("NSCollectionViewDelegate", false)]
    public class NSCollectionViewDelegate : NSObject, INSCollectionViewDelegate
    {
        public NSCollectionViewDelegate() { }
        protected NSCollectionViewDelegate(NSObjectFlag t) : base(t) { }
        protected internal NSCollectionViewDelegate(IntPtr handle) : base(handle) { }
    }

    [Register("NSCollectionViewDelegateFlowLayout", false)]
    public class NSCollectionViewDelegateFlowLayout : NSCollectionViewDelegate, INSCollectionViewDelegateFlowLayout
    {
        public NSCollectionViewDelegateFlowLayout() { }
        protected NSCollectionViewDelegateFlowLayout(NSObjectFlag t) : base(t) { }
        protected internal NSCollectionViewDelegateFlowLayout(IntPtr handle) : base(handle) { }
    }
}
