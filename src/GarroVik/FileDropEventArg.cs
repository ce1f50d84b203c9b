/*
 * Supports drag and drop and cut or copy of AirFileNode items in a file browser.
 * FileOutlineViewDataSource serves the node tree to an NSOutlineView. It turns drops onto the view
 * into an AcceptDropEventArg carrying local paths, and turns drags out of the view into a
 * FileDropEventArg through a file promise; the handlers given to its constructor receive these.
 * AirFileClipboard holds the nodes last cut or copied and raises ItemChanged when its contents
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using AppKit;

namespace GarroVik
{
    public class FileDropEventArg : EventArgs
    {
        public NSUrl DropDestnation { get; set; }
        public List<AirFileNode> Items { get; set; }
        /// <summary>
        /// Defaults to CreateDirectory; neither constructor changes it.
        /// </summary>
        public AirFileOperateEnum Operate = AirFileOperateEnum.CreateDirectory;
        public FileDropEventArg(NSUrl dropDestnation, List<AirFileNode> items)
            : this()
        {
            DropDestnation = dropDestnation;
            Items = items;
        }
        public FileDropEventArg() { }
    }

    public class AcceptDropEventArg : EventArgs
    {
        public NSObject Item { get; set; }
        public nint Column { get; set; }

        public List<string> Files { get; set; }
        public FileNodeLoadFromEnum DropSource { get; set; }
        public AcceptDropEventArg(NSObject item, nint column, List<string> files,FileNodeLoadFromEnum dropSource)
        {
            Item = item;
            Column = column;
            Files = files;
            DropSource = dropSource;
        }
    }

    public class AirFileClipboard
    {
        public EventHandler ItemChanged;

        List<AirFileNode> _items;
        /// <summary>
        /// Stored separately from the items; Clear and SetItems leave it unchanged.
        /// </summary>
        public bool IsCut { get; set; }

        /// <summary>
        /// Raises ItemChanged only when there was something to clear.
        /// </summary>
        public void Clear()
        {
            if (_items != null && _items.Count > 0)
            {
                _items.Clear();
                if(ItemChanged != null)
                {
                    ItemChanged(this,EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Created on first read, so readers never get null. SetItems can still store null, and the
        /// next read replaces it with an empty list.
        /// </summary>
        public List<AirFileNode> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = new List<AirFileNode>();
                }
                return _items;
            }

        }
        public int Count
        {
            get { return Items.Count; }
        }

        public AirFileClipboard()
        {
        }

        /// <summary>
        /// Keeps the caller's list itself, so later changes the caller makes to that list show
        /// here. ItemChanged is raised even when the same list is passed again.
        /// </summary>
        public void SetItems(List<AirFileNode> items)
        {
            _items = items;
            if(ItemChanged != null)
            {
                ItemChanged(this,EventArgs.Empty);
            }
        }

        /// <summary>
        /// Concatenates the nodes' hash codes in order; for example, nodes hashing to 12 and 345
        /// give "12345". An empty clipboard gives an empty string.
        /// </summary>
        public string GetHash()
        {
            string result = "";
            foreach (AirFileNode node in Items)
            {
                result += node.GetHashCode().ToString();
            }
            return result;
        }

        public bool HasElements
        {
            get
            {
                return Items.Count > 0;
            }
        }

        /// <summary>
        /// Removes the nodes that match item by CompareTo, under a lock on the list. ItemChanged is
        /// raised only when Removes reports more than zero removed.
        /// </summary>
        public void Remove(AirFileNode item)
        {
            if (_items != null && _items.Count > 0)
            {
                lock (_items)
                {
                    if (_items.Removes((a)=>{return a.CompareTo(item);})  > 0 && ItemChanged != null)
                    {
                        ItemChanged(this, EventArgs.Empty);
                    }
                }
            }
        }
    }

    public class FileOutlineViewDataSource : NSOutlineViewDataSource
    {
        public FileDropHandler OnFileDrop;
        public AcceptDropHandler OnAcceptDrop;

        public AirFileNode RootNode { get; set; }
        public AirFileNode SearchNode { get; set; }

        public string SearchValue { get; set; }
        public bool IsSearchMode { get; set; }
        public bool IsFavoriteMode { get; set; }
        protected override void Dispose(bool disposing)
        {
            // Both trees are disposed and the drop handlers dropped inside an autorelease pool,
            // before the base disposal.
            using (new NSAutoreleasePool())
            {
                if (RootNode != null)
                {
                    RootNode.Dispose();
                }
                if (SearchNode != null)
                {
                    SearchNode.Dispose();
                }
                OnFileDrop = null;
                OnAcceptDrop = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Chains to the other constructor and then builds a second RootNode, which replaces the
        /// first. In search mode that root is marked as loaded.
        /// </summary>
        public FileOutlineViewDataSource(string rootPath, AirFileAdapter adapter, FileDropHandler fileDropEvent, AcceptDropHandler acceptDropEvent,bool isSearchMode)
            : this(rootPath, adapter, fileDropEvent, acceptDropEvent)
        {
            RootNode = new AirFileNode(rootPath, AndroidFileTypes.Directory, true);
            RootNode.Adapter = adapter;
            RootNode.DataSource = this;
            IsSearchMode = isSearchMode;
            if (isSearchMode)
            {
                RootNode.IsLoad = true;
            }
        }

        public FileOutlineViewDataSource(string rootPath, AirFileAdapter adapter, FileDropHandler fileDropEvent, AcceptDropHandler acceptDropEvent)
        {
            RootNode = new AirFileNode(rootPath, AndroidFileTypes.Directory, true);
            RootNode.DataSource = this;
            RootNode.Adapter = adapter;
            OnFileDrop = fileDropEvent;
            OnAcceptDrop = acceptDropEvent;
        }

        /// <summary>
        /// A null item stands for the outline's top level, which is answered from RootNode's
        /// children.
        /// </summary>
        public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            if (RootNode == null)
            {
                return 0;
            }
            if (item == null)
            {
                return RootNode.Children.Count;
            }
            return (item as AirFileNode).Children.Count;
        }

        /// <summary>
        /// Only directory nodes can expand; the null top level reports false.
        /// </summary>
        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            if (item == null)
            {
                return false;
            }
            return (item as AirFileNode).IsDirectory;
        }

        /// <summary>
        /// An out-of-range index returns null instead of throwing; for example, index 5 of a node
        /// with 3 children. For a non-root node this is also logged.
        /// </summary>
        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            if (item == null)
            {
                if (childIndex >= RootNode.Children.Count)
                {
                    return null;
                }
                return RootNode.Children[(int)childIndex];
            }

            AirFileNode fileNode = item as AirFileNode;
            if (childIndex >= fileNode.Children.Count)
            {
                Console.WriteLine("Get Child of {0} childIndex = {1} is null", fileNode.FullName, childIndex);
                return null;
            }
            return fileNode.Children[(int)childIndex];
        }

        public override bool AcceptDrop(NSOutlineView outlineView, NSDraggingInfo info, NSObject item, nint index)
        {
            List<string> filesPath = new List<string>();
            // Each pasteboard item may carry a URL string under AirHelper.DraggingPasteboardKey.
            // Its path is collected, and items without that string are skipped.
            foreach (NSPasteboardItem aitem in info.DraggingPasteboard.PasteboardItems)
            {
                string robj = aitem.GetStringForType(AirHelper.DraggingPasteboardKey);
                if (robj.IsNotEmpty())
                {
                    NSUrl url = NSUrl.FromString(robj);
                    filesPath.Add(url.Path);
                }
            }

            // A drop onto empty space targets the root node.
            if (item == null)
            {
                item = this.RootNode;
            }
            bool canAccectDrop = this.accectDrop(item);

            if (canAccectDrop && OnAcceptDrop != null)
            {
                // The column is always passed as 0, and the source is marked as the outline view.
                OnAcceptDrop(outlineView, new AcceptDropEventArg(item, 0, filesPath,FileNodeLoadFromEnum.OutlineView));
            }
            return canAccectDrop;
        }

        /// <summary>
        /// Refuses drops on the favorite and search pseudo-roots and on read-only nodes; every
        /// other node accepts.
        /// </summary>
        private bool accectDrop(NSObject item)
        {
            bool result = false;
            AirFileNode node = item as AirFileNode;
            if (node.IsRoot)
            {
                if (node.Name.Compare("#myfavorite#") || node.Name.Compare("#search#"))
                {
                    result = false;
                    return result;
                }
            }
            if (node.IsReadOnly)
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Every drag is offered as a copy; whether it is refused is decided later, in AcceptDrop.
        /// </summary>
        public override NSDragOperation ValidateDrop(NSOutlineView outlineView, NSDraggingInfo info, NSObject item, nint index)
        {
            return NSDragOperation.Copy;
        }

        #region 拖出的动作
        public override bool OutlineViewwriteItemstoPasteboard(NSOutlineView outlineView, NSArray items, NSPasteboard pboard)
        {
            // A drag of several items always starts. A single item starts only from the name
            // column, when the pointer is on its image view or no more than 20 points past the end
            // of its text. For example, with text 80 wide, X 95 gives 75 and is allowed, while X
            // 110 gives 90 and is refused.
            bool allowDrager = items.Count > 1;
            if (!allowDrager)
            {
                try
                {
                    CoreGraphics.CGPoint screenCoordinates = outlineView.Window.ConvertScreenToBase(NSEvent.CurrentMouseLocation);
                    CoreGraphics.CGPoint outlineCoordinates = outlineView.ConvertPointFromView(screenCoordinates, null);
                    NSView cellView = outlineView.HitTest(outlineCoordinates);
                    nint currentClickedColumn = outlineView.GetColumn(outlineCoordinates);
                    if (currentClickedColumn != -1)
                    {
                        if (outlineView.TableColumns()[currentClickedColumn].Identifier.Compare("name") && cellView != null)
                        {
                            if (cellView.GetType().IsEqualOrSubclassOf<NSTextField>())
                            {
                                NSTextField textView = cellView as NSTextField;
                                if (textView != null)
                                {
                                    outlineCoordinates = textView.ConvertPointFromView(screenCoordinates, null);
                                    CoreGraphics.CGSize size = textView.AttributedStringValue.Size;
                                    allowDrager = outlineCoordinates.X - 20 <= size.Width;
                                }
                            }
                            else if (cellView.GetType().IsEqualOrSubclassOf<NSImageView>())
                            {
                                allowDrager = true;
                            }
                        }
                    }
                }
                catch(Exception e){
                    Log.Warning(e,"FileOutlineViewDataSource.OutlineViewwriteItemstoPasteboard");
                }
            }

            // Declares a file-promise type with a one-entry list. The drop destination then comes
            // back through FilesDropped.
            if (allowDrager)
            {
                pboard.DeclareTypes(new string[] { NSPasteboard.NSFilesPromiseType.ToString() }, null);
                pboard.SetPropertyListForType(NSArray.FromStrings(new string[] { "" }), NSPasteboard.NSFilesPromiseType.ToString());
            }

            return allowDrager;
        }
        #endregion

        #region 拖到Finder里
        /// <summary>
        /// Passes the dragged nodes and the destination folder to OnFileDrop. The returned array
        /// holds the single string "t", whatever number of nodes was dropped.
        /// </summary>
        public override string[] FilesDropped(NSOutlineView outlineView, NSUrl dropDestination, NSArray items)
        {
            List<AirFileNode> fields = new List<AirFileNode>(NSArray.FromArray<AirFileNode>(items));
            if (OnFileDrop != null)
            {
                OnFileDrop(outlineView, new FileDropEventArg(dropDestination, fields));
            }
            return new string[] { "t" };
        }
         #endregion
    }

}
