/*
 * Models one node of a device file tree (file, directory, link or root), and AirGetFilesResult
 * wraps a list of such nodes with a code and a message. Each node works out its path strings from
 * an explicit father path or from its parent chain, and those FullName strings are the identity
 * used by duplicate checks, removal and every lookup. Children are attached through AddChild,
 * which wires parent, indent, data source and adapter before the duplicate check. The adapter's
 * GetFiles fills children when Refresh or TotalSize calls it, and a search callback can load them
 * too. Thumbnail and preview cache names come from the device ID, modified timestamp and name, and
 * Dispose tears down images and the whole subtree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;

namespace GarroVik
{
  /// <summary>
  /// Derives from NSObject so AppKit outline and browser views can hold nodes directly; each node
  /// owns its Children list and points back up through Parent.
  /// </summary>
  public class AirFileNode : NSObject
    {
        #region 特殊参数

        private bool? _isPhoto;
        public bool IsGroup { get; set; }
        public string Key { get; set; }

        /// <summary>
        /// Tri-state flag backed by _isPhoto; it stays null until a caller sets it and is
        /// independent of IsImageType, which is computed from the name.
        /// </summary>
        public bool? IsPhoto
        {
            get { return _isPhoto; }
            set { _isPhoto = value; }
        }

        /// <summary>
        /// True only for File nodes whose extension appears in a fixed list of image extensions;
        /// directories and links are never image types.
        /// </summary>
        public bool IsImageType
        {
            get
            {
                bool is_photo = false;
                if (IsFile)
                {
                    var ext = Path.GetExtension(Name);
                    if (ext.IsNotEmpty())
                    {
                        // The extension is searched as a substring of the dotted list, ignoring
                        // case, so "photo.PNG" gives ".PNG", which is found at index 4 and yields
                        // true.
                        is_photo = ".jpg.png.jpeg.bmp.gif.".IndexOf(ext, StringComparison.OrdinalIgnoreCase) >= 0;
                    }
                }
                return is_photo;
            }
        }
        #region 设置和图片相关属性

        /// <summary>
        /// Released and cleared in Dispose together with the images.
        /// </summary>
        public tbImageBrowserItem ImageBrowserItem { get; set; }

        string _title = "";
        public int LastStatus { get; set; }

        //显示名称
        public string Title
        {
            // An empty title means "not renamed for display", so the raw name is shown instead.
            get
            {
                if (_title.IsEmpty())
                {
                    return _name;
                }
                return _title;
            }
            set
            {
                _title = value;
            }
        }

        //是否有扩展SD卡节点
        public bool HasEX_SDCard
        {
            // True for the extension SD card node and for anything whose FullName contains its
            // path, i.e. nodes on that card; false when the adapter has no such path.
            get
            {
                return Adapter != null && Adapter.Ex_SDCard_Path.IsNotEmpty() && FullName.Contains(Adapter.Ex_SDCard_Path);
            }
        }
        //是否扩展SD卡节点
        public bool IsEx_SDCard
        {
            get
            {
                // Unlike HasEX_SDCard this matches only the card's own node, by comparing the
                // whole FullName with the adapter's path.
                return Adapter != null && Adapter.Ex_SDCard_Path.IsNotEmpty() && FullName.Compare(Adapter.Ex_SDCard_Path);
            }
        }

        //是否SD卡节点
        public bool IsSDCard
        {
            get
            {
                // Directory FullNames always end in "/", so the sdcard directory node produces
                // exactly this string.
                return FullName.Compare("/sdcard/");
            }
        }

        string _uri = "";
        //远程图片地址
        public string Uri
        {
            get
            {
                // The extension SD card node adopts the adapter's card URI the first time it is
                // read with no URI of its own; the value is then kept in _uri.
                if (_uri.IsEmpty() && Adapter != null && IsEx_SDCard)
                {
                    _uri = Adapter.Ex_SDCard_Uri;
                }
                return _uri;
            }
            set { _uri = value; }
        }

        private string _child_uri = "";
        //远程图片地址
        public string Child_Uri
        {
            get { return _child_uri; }
            set { _child_uri = value; }
        }

        /// <summary>
        /// Children added through AddChild inherit this when they have none of their own.
        /// </summary>
        public FileOutlineViewDataSource DataSource { get; set; }

        private NSImage _ThumbnailImage { get; set; }

        //缩略图
        public NSImage ThumbnailImage
        {
            get
            {
                // Loads lazily from the thumbnail cache folder. The large LAN-size file is tried
                // first, and the result is kept in the backing property so later reads skip the
                // disk.
                if (!_ThumbnailImage.IsValid())
                {
                    string lanTempFile = Path.Combine(Folder.PhotoThumbnailCacheFolder, GetThumbnailTempFile(AirDeviceStatus.Lan));
                    string wanTempFile = Path.Combine(Folder.PhotoThumbnailCacheFolder, GetThumbnailTempFile(AirDeviceStatus.Wan));
                    if (File.Exists(lanTempFile))
                    {
                        _ThumbnailImage = lanTempFile.ToImage(true);
                    }
                    // The small WAN-size file is used only when the LAN file gave no valid image
                    // and the device is currently connected over WAN.
                    if (File.Exists(wanTempFile) && !_ThumbnailImage.IsValid() && Adapter != null && Adapter.Device.Status == AirDeviceStatus.Wan)
                    {
                        _ThumbnailImage = wanTempFile.ToImage(true);
                    }
                }
                return _ThumbnailImage;
            }
            set { _ThumbnailImage = value; }
        }

        //是否已经加载缩略图
        public bool? IsLoadThumbnailImage { get; set; }

        private string _ThumbnailID = "";

        public string ThumbnailID
        {
            get { return _ThumbnailID; }
            set { _ThumbnailID = value; }
        }
        #endregion
        private string _Id = "";
        /// <summary>
        /// ID
        /// </summary>
        public string ID
        {
            get { return _Id; }
            set { _Id = value; }
        }

        public int ProgressValue { get; set; }

        public GarroVikFileAttributeEnum Attribute { get; set; }

        public bool CanWrite
        {
            get
            {
                // Writable means WriteOnly or All; a ReadOnly or None node reports false here.
                return (Attribute == GarroVikFileAttributeEnum.WriteOnly || Attribute == GarroVikFileAttributeEnum.All);
            }
        }

        public bool IsReadOnly
        {
            get
            {
                // None counts as read-only, which is also the attribute every constructor starts
                // from unless one is passed in.
                return (Attribute == GarroVikFileAttributeEnum.None || Attribute == GarroVikFileAttributeEnum.ReadOnly);
            }
        }

        /// <summary>
        /// For a root node this makes FullName the empty string, so children of a virtual root
        /// build their paths from their own names alone.
        /// </summary>
        public bool IsVirsual { get; set; }

        /// <summary>
        /// Walks up Parent recursively; a node with no parent is its own root.
        /// </summary>
        public AirFileNode Root
        {
            get
            {
                if (Parent == null)
                {
                    return this;
                }
                else
                {
                    return Parent.Root;
                }
            }
        }
        #endregion

        string _name = string.Empty;
        DateTime _date = DateTime.Now;
        DateTime _createDate = DateTime.Now;
        /// <summary>
        /// -1 marks "never set"; the public getters report it as 0.
        /// </summary>
        int _orientation = -1;
        int _OriginalOrientation = -1;//原始方向
        AndroidFileTypes _type = AndroidFileTypes.Other;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Clears any display title as well, so Title follows the new name, whereas the Name setter
        /// keeps an existing title.
        /// </summary>
        public void SetName(string name)
        {
            _title = "";
            _name = name;
        }

        //是否系统跟目录节点
        public bool IsSystemRootNode
        {
            get
            {
                return Name.Compare("/");
            }
        }

        public string SimpleName
        {
            get
            {
                var name = _name;
                // Long names are cut to the first 10 characters, "..." and the last 6: a
                // 40-character name becomes 19 characters.
                if (name.Length >= 30)
                {
                    name = name.Substring(0, 10) + "..." + name.Substring(name.Length - 6);
                }
                return name;
            }
        }

        public int DisplayCount { get; set; }

        public int FromType { get; set; }

        /// <summary>
        /// 临时文件名称
        /// </summary>
        public string TempFileName
        {
            get
            {
                // Cache name for the full preview image; unlike GetThumbnailTempFile it uses only
                // the last path component of Name.
                var filename = Path.GetFileName(Name);
                if (filename.Length >= 50)
                {
                    // Names of 50 characters or more become the first 20 characters, the name's
                    // hash and the last 10 characters, so the extension survives.
                    filename = string.Format("{0}-{1}-{2}", filename.Substring(0, 20), filename.GetHash(), filename.Substring(filename.Length - 10));
                }
                // The timestamp is right-padded to 13 digits: 1234567890 becomes 1234567890000,
                // while a 13-digit value is unchanged.
                string modified_date = ModifiedTimestamp.ToString().PadRight(13, '0');

                // Without an adapter and device the name carries no device ID or timestamp; with
                // one it reads "{DeviceID}-{timestamp}-{name}".
                if (Adapter != null && Adapter.Device != null)
                {
                    filename = string.Format("{0}-{1}-{2}", Adapter.Device.DeviceID, modified_date, filename);
                }

                return filename;
            }
        }

        /// <summary>
        /// Removes both thumbnail sizes and the preview image for this node; the names are rebuilt
        /// from current Name and ModifiedTimestamp, so it must run before either changes.
        /// </summary>
        public void DeleteCache()
        {
            string lanTempFile = Path.Combine(Folder.PhotoThumbnailCacheFolder, GetThumbnailTempFile(AirDeviceStatus.Lan));
            string wanTempFile = Path.Combine(Folder.PhotoThumbnailCacheFolder, GetThumbnailTempFile(AirDeviceStatus.Wan));
            string view_large_image = Path.Combine(Folder.PhotoPrevViewCacheFolder, TempFileName);

            lanTempFile.DeleteFile();
            wanTempFile.DeleteFile();
            view_large_image.DeleteFile();
        }

        /// <summary>
        /// 同一图片本地预览临时文件名称
        /// </summary>
        /// <returns>The thumbnail temp file.</returns>
        public string GetThumbnailTempFile(AirDeviceStatus deviceStatus)
        {
            // Produces "{DeviceID}-{timestamp}-{size}-{name}" using the same shortening and
            // 13-digit padding as TempFileName; with no adapter the device ID part is empty.
            string temp_file = "";
            string filename = Name;

            if (filename.Length >= 50)
            {
                filename = string.Format("{0}-{1}-{2}", filename.Substring(0, 20), filename.GetHash(), filename.Substring(filename.Length - 10));
            }

            string modified_date = ModifiedTimestamp.ToString().PadRight(13, '0');
            // LAN gets the 700x700 variant and every other status the 150x150 one; ThumbnailImage
            // reads these same two names back.
            if (deviceStatus == AirDeviceStatus.Lan)
            {
                temp_file = string.Format("{0}-{1}-{2}-{3}", Adapter == null ? "" : Adapter.Device.DeviceID, modified_date, "700x700", filename);
            }
            else
            {
                temp_file = string.Format("{0}-{1}-{2}-{3}", Adapter == null ? "" : Adapter.Device.DeviceID, modified_date, "150x150", filename);
            }

            return temp_file;
        }

        NSImage _displayIcon;
        /// <summary>
        /// 显示图标
        /// </summary>
        public NSImage DisplayIcon
        {
            get
            {
                // Rebuilt when missing or no longer valid, and the old image is disposed first.
                if (_displayIcon == null || !_displayIcon.IsValid)
                {
                    _displayIcon.DisposeEx();
                    if (IsFile)
                    {
                        var ext = System.IO.Path.GetExtension(Name).ToLower();
                        if (ext.IsNotEmpty())
                        {
                            _displayIcon = NSWorkspace.SharedWorkspace.IconForFileType(ext);
                        }

                        // Files with no extension, or one the workspace has no icon for, fall back
                        // to the ".rc" type icon and then to a bundled image.
                        if (_displayIcon == null)//未知文件
                        {
                            _displayIcon = NSWorkspace.SharedWorkspace.IconForFileType(".rc");
                        }
                        if (_displayIcon == null)
                        {
                            _displayIcon = ResourcesHelper.GetImage("file_file_small.png");
                        }
                    }
                    else
                    {
                        // Any node that is not a plain File, links and Other included, is shown
                        // with the system folder icon.
                        _displayIcon = NSImage.ImageNamed(NSImageName.Folder);
                    }
                }
                return _displayIcon;
            }
            set { _displayIcon = value; }
        }

        List<AirFileNode> _children;
        /// <summary>
        /// 子节点
        /// </summary>
        public List<AirFileNode> Children
        {
            get
            {
                // Created on first access, so nodes built by the parameterless or adapter
                // constructor never expose a null list.
                if (_children == null)
                {
                    _children = new List<AirFileNode>();
                }
                return _children;
            }
            set { _children = value; }
        }

        long _size;
        /// <summary>
        /// 文件大小
        /// </summary>
        public long Size
        {
            get { return _size; }
            set { _size = value; }
        }

        //節點大小
        public long TotalSize
        {
            get
            {
                // Reading this can reach the device: see getTotalSize.
                return getTotalSize(this);
            }
        }

        /// <summary>
        /// Sums file sizes over the subtree. Directory nodes add nothing for themselves, only for
        /// their descendants.
        /// </summary>
        long getTotalSize(AirFileNode node)
        {
            long total = 0;
            if (node.IsDirectory)
            {
                // Directories whose IsLoad is null or true are reloaded through this node's
                // Adapter before summing; only IsLoad == false skips the reload.
                if (node.IsLoad != false)
                {
                    Adapter.GetFiles(node);
                }
            }
            else
            {
                total = node.Size;
            }
            // Files add their Size and subdirectories recurse, so a directory holding a 10-byte
            // file and a subfolder with a 5-byte file totals 15.
            foreach (var obj in node.Children)
            {
                if (obj.IsDirectory)
                {
                    total += getTotalSize(obj);
                }
                else
                {
                    total += obj.Size;
                }
            }
            return total;
        }

        /// <summary>
        /// Raw timestamp kept separately from ModifiedDate; it feeds the cache file names.
        /// </summary>
        long _lastModified = 0;//最后修改日期

        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime ModifiedDate
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// 修改时间
        /// </summary>
        public long ModifiedTimestamp
        {
            get { return _lastModified; }
            set { _lastModified = value; }
        }

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime CreatedDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        long _CreateTimestamp = 0;//创建日期
        /// <summary>
        /// 创建时间
        /// </summary>
        public long CreateTimestamp
        {
            get { return _CreateTimestamp; }
            set { _CreateTimestamp = value; }
        }

        public int Orientation
        {
            // Reports 0 while the field still holds the -1 "unset" marker.
            get { return _orientation == -1 ? 0 : _orientation; }
            set
            {
                if (_orientation != value)
                {
                    _orientation = value;
                }
            }
        }

        public int OriginalOrientation
        {
            get { return _OriginalOrientation == -1 ? 0 : _OriginalOrientation; }
            set { _OriginalOrientation = value; }
        }

        /// <summary>
        /// Sets current and original orientation together, so the two agree until Orientation alone
        /// is changed.
        /// </summary>
        public void UpdateOrientation(int orientation)
        {
            Orientation = orientation;
            OriginalOrientation = orientation;
        }

        public bool IsUpdateOrientation { get; set; }

        /// <summary>
        /// 适配器
        /// </summary>
        public AirFileAdapter Adapter { get; set; }

        /// <summary>
        /// 类型
        /// </summary>
        public AndroidFileTypes FileType
        {
            get { return _type; }
            set { _type = value; }
        }

        //是否根目录
        bool _isRoot = false;

        /// <summary>
        /// Read-only; only the constructors set _isRoot, and it decides how FullName and
        /// FullLevelPath are built.
        /// </summary>
        public bool IsRoot
        {
            get { return _isRoot; }
        }

        //是否展开
        bool _IsExpand = false;

        public bool IsExpand
        {
            get { return _IsExpand; }
            set { _IsExpand = value; }
        }

        //是否已经加载
        bool? _isLoad = null;

        /// <summary>
        /// Three states: null, true and false. findAll skips directories where it is null, while
        /// getTotalSize and the search callback act unless it is false.
        /// </summary>
        public bool? IsLoad
        {
            get { return _isLoad; }
            set { _isLoad = value; }
        }

        //是否链接
        public bool IsLink
        {
            get
            {
                return _type == AndroidFileTypes.Link;
            }
        }

        /// <summary>
        /// 缩进
        /// </summary>
        public int Indent { get; set; }

        //是否目录
        public bool IsDirectory
        {
            get
            {
                // Both link types count as directories, so links get a trailing "/" in FullName
                // and are descended into by searches.
                return _type == AndroidFileTypes.Directory || _type == AndroidFileTypes.DirectoryLink || _type == AndroidFileTypes.Link;
            }
        }

        //是否文件
        public bool IsFile
        {
            get
            {
                return _type == AndroidFileTypes.File;
            }
        }

        public bool IsChecked { get; set; }

        //父节点路径
        string _faterPath = "";
        public string FatherPath
        {
            // An explicit father path wins and is given a trailing "/"; otherwise the parent's
            // FullName is used, and a detached node with neither gets "".
            get
            {
                if (_faterPath.IsNotEmpty())
                {
                    if (!_faterPath.EndsWith("/"))
                    {
                        return _faterPath + "/";
                    }
                    else
                    {
                        return _faterPath;
                    }
                }
                else if (Parent != null)
                { return this.Parent.FullName; }
                else
                { return ""; }
            }
            set { _faterPath = value; }
        }

        /// <summary>
        /// 完整路径
        /// </summary>
        public string FullName
        {
            // The path string used as node identity by CompareTo, Exists, Remove and the searches.
            get
            {
                if (_isRoot)
                {
                    if (IsVirsual)
                    {
                        return "";
                    }
                    else
                    {
                        // A non-virtual root's name is returned with exactly one trailing "/",
                        // e.g. "/sdcard" becomes "/sdcard/".
                        if (!_name.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                        {
                            return string.Format("{0}/", _name);
                        }
                        else
                        {
                            return _name;
                        }
                    }
                }
                else
                {
                    string path = "";
                    // For a parent "/sdcard/" and directory "DCIM" this gives "/sdcard/DCIM/"; a
                    // file "a.jpg" under it gives "/sdcard/DCIM/a.jpg" with no trailing slash.
                    path = Path.Combine(FatherPath, Name);
                    if (IsDirectory)
                    {
                        if (!path.EndsWith("/"))
                        {
                            path += "/";
                        }
                    }

                    // A leading doubled slash from combining is reduced to one, so "//x/" becomes
                    // "/x/".
                    if (path.StartsWith("//", StringComparison.OrdinalIgnoreCase))
                    {
                        path = path.Substring(1);
                    }

                    return path;
                }
            }
        }

        /// <summary>
        /// LevelPath
        /// </summary>
        public string LevelPath
        {
            // Parent's FullLevelPath, or "" for a node with no parent; unlike FatherPath it
            // ignores the explicit father path.
            get
            {
                if (Parent != null)
                {
                    return this.Parent.FullLevelPath;
                }
                else
                { return ""; }
            }
        }

        /// <summary>
        /// 完整级别路径
        /// </summary>
        public string FullLevelPath
        {
            get
            {
                // Second path form, built only from the parent chain and never given a trailing
                // slash; searches accept either this or FullName.
                if (_isRoot)
                {
                    return _name;
                }
                else
                {
                    string path = "";
                    path = Path.Combine(LevelPath, Name);
                    if (path.StartsWith("//", StringComparison.OrdinalIgnoreCase))
                    {
                        path = path.Substring(1);
                    }

                    return path;
                }
            }

        }

        /// <summary>
        /// 父节点
        /// </summary>
        public AirFileNode Parent { get; set; }

        /// <summary>
        /// Tag
        /// </summary>
        public AirFileNode Tag { get; set; }

        #region 构造函数
        /// <summary>
        /// The explicit father path lets FullName work before the node is attached to a parent.
        /// </summary>
        internal AirFileNode(string name, AndroidFileTypes type, bool isroot, string fatherPath) : this(name, type, isroot)
        {
            _faterPath = fatherPath;
        }

        internal AirFileNode(string name, AndroidFileTypes type, bool isroot)
            : this()
        {
            _name = name;
            _type = type;
            _isRoot = isroot;
            // The list is created eagerly here, so these constructors start with zero children.
            _children = new List<AirFileNode>();
        }

        internal AirFileNode(string name, AndroidFileTypes type, bool isroot, GarroVikFileAttributeEnum attribute, bool? isload)
            : this()
        {
            _name = name;
            _type = type;
            _isRoot = isroot;
            Attribute = attribute;
            IsLoad = isload;
            _children = new List<AirFileNode>();
        }

        /// <summary>
        /// Leaves _children null; the Children getter creates the list on demand.
        /// </summary>
        internal AirFileNode()
        {
            Attribute = GarroVikFileAttributeEnum.None;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so it repeats the None attribute
        /// itself.
        /// </summary>
        internal AirFileNode(AirFileAdapter adapter)
        {
            Attribute = GarroVikFileAttributeEnum.None;
            Adapter = adapter;
        }

        #endregion

        /// <summary>
        /// 对子节点进行排序
        /// </summary>
        /// <param name="sortBy">Sort by.</param>
        public void Sort(AirFileNodeSortEnum sortField, SortMode_Enum sortBy)
        {
            // The sort field is passed to MultiComparer by its enum name. The same field and mode
            // are then applied recursively to every directory child, so the whole subtree gets
            // sorted.
            this.Children.Sort(new MultiComparer<AirFileNode>(sortField.ToString(), sortBy));
            this.Children.ForEach(obj =>
            {
                if (obj.IsDirectory)
                {
                    obj.Sort(sortField, sortBy);
                }
            });
        }

        /// <summary>
        /// 刷新列目录
        /// </summary>
        /// <param name="adapter">Adapter.</param>
        public void Refresh(AirFileAdapter adapter = null)
        {
            // An explicit adapter takes precedence over the node's own; with neither, the call
            // does nothing.
            if (adapter == null)
            {
                adapter = Adapter;
            }
            if (adapter == null)
            {
                return;
            }
            adapter.GetFiles(this);
        }

        /// <summary>
        /// 回溯树节点,如果没有则返回 null
        /// </summary>
        public AirFileNode Backtrack(string currPath)
        {
            // Searches only upward: it compares this node and then each ancestor with the
            // normalized path and returns the first match, or null.
            AirFileNode child = this;
            AirFileNode temp = null;
            if (currPath.StartsWith("//"))
            {
                currPath = currPath.Substring(1);
            }
            // A trailing "/" is added, so only directory or root FullNames can match; from
            // "/sdcard/DCIM/Camera/", asking for "/sdcard/DCIM" returns the DCIM node.
            if (!currPath.EndsWith("/"))
            { currPath += "/"; }

            while (child != null)
            {
                if (string.Compare(currPath, child.FullName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    temp = child;
                    break;
                }
                else
                {
                    child = child.Parent;
                }
            }
            return temp;
        }

        public AirFileNode Clone(string fatherPath = "")
        {
            // The copy starts detached, with no Parent and no children, and takes the given father
            // path instead of this node's.
            var node = new AirFileNode(Name, FileType, IsRoot, fatherPath);

            try
            {
                var type = node.GetType();
                // Each name is copied by reflection only if GetProperty finds it and it can be
                // both read and written; reference values such as Adapter or Tag end up shared by
                // both nodes.
                string[] propertiess = new string[] { "Child_Uri", "Uri", "Adapter", "Date", "Size", "Tag", "ThumbnailImage", "DisplayIcon", "Attribute", "ThumbnailID" };
                foreach (var _p in propertiess)
                {
                    var p = type.GetProperty(_p);
                    if (p != null)
                    {
                        if (p.CanWrite && p.CanRead)
                        {
                            var value = p.GetValue(this);
                            p.SetValue(node, value);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failing property is logged, and the partly filled copy is still returned.
                Log.Warning(e.ToString(), "AirFileNode.Clone");
            }
            return node;
        }


        /// <summary>
        /// 添加节点集合
        /// </summary>
        public void AddChilds(IEnumerable<AirFileNode> childs)
        {
            // Each node goes through AddChild without updating, so duplicates are skipped; an
            // exception stops the remaining items and is only logged.
            try
            {
                foreach (var x in childs)
                {
                    this.AddChild(x);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "AirFileNode.AddChilds");
            }
        }

        /// <summary>
        /// 是否存在指定的节点
        /// </summary>
        public bool Exists(AirFileNode child)
        {
            // Matches by FullName, so two distinct objects with the same path count as the same
            // child.
            return Children.Exists(a => a.CompareTo(child));
        }

        /// <summary>
        /// 移除子节点
        /// </summary>
        public void Remove(AirFileNode child)
        {
            // Returns early without taking the lock when nothing matches; otherwise every child
            // with the same FullName is removed.
            if (!Exists(child)) { return; }
            lock (Children)
            {
                Children.Removes(a => a.CompareTo(child));
            }
        }

        /// <summary>
        /// 移除子节点
        /// </summary>
        /// <param name="name">Name.</param>
        public void Remove(string name)
        {
            // Matches on Name alone, so same-named children are all removed whatever their path.
            lock (Children)
            {
                Children.Removes(a => a.Name.Compare(name));
            }
        }

        public override string ToString()
        {
            return string.Format("AirFileNode: Attribute={0},FullName={1},Uri={2},Child_Uri={3}", Attribute, FullName, Uri, Child_Uri);
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the native images and browser item inside an autorelease pool, drops back
            // references, then disposes every child recursively before clearing the list.
            using (new NSAutoreleasePool())
            {
                _displayIcon.DisposeEx();
                _ThumbnailImage.DisposeEx();


                Adapter = null;
                DataSource = null;
                Parent = null;
                ImageBrowserItem.DisposeEx();
                ImageBrowserItem = null;
                if (_children != null)
                {
                    foreach (var child in _children)
                    {
                        child.Dispose();
                    }
                    _children.Clear();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Unlike Dispose, this only empties the list; the removed children are not disposed.
        /// </summary>
        public void Clear()
        {
            if (_children != null)
            {
                lock (_children)
                {
                    _children.Clear();
                }
            }
        }

        /// <summary>
        /// 添加子节点下级节点，适用于手机上传返回的多级文件路径
        /// </summary>
        /// <param name="child">Child.</param>
        public void AddSubChild(AirFileNode child)
        {
            // Removes this node's FullName from the child's path and splits the rest. For this
            // "/sdcard/" and a child "/sdcard/DCIM/Camera/x.jpg" the segments are DCIM, Camera and
            // x.jpg.
            var absolutePath = child.FullName.Replace(FullName, "");
            string[] subchilds = absolutePath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (subchilds.Length <= 0)
            {
                return;
            }

            var subParent = this;
            foreach (var subchild in subchilds)
            {
                if (!subParent.Children.Any(a => a.Name.Compare(subchild)))
                {
                    // Each missing segment, the last one included, is created as a writable
                    // Directory node marked IsLoad false; the child object itself is never
                    // inserted.
                    subParent.AddChild(new AirFileNode(subchild, AndroidFileTypes.Directory, false, GarroVikFileAttributeEnum.All, false), false);
                }

                // Descends into the segment that now exists, so the next segment is looked up one
                // level lower.
                subParent = subParent.Children.Find(a => a.Name.Compare(subchild));
                if (subParent == null)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// 添加节点
        /// </summary>
        public void AddChild(int index, AirFileNode child, bool updateNode = false)
        {
            // Same wiring as the two-argument AddChild, but new children can be inserted at a
            // position.
            if (child == null)
            {
                Log.Warning("AirFileNode.AddChild child is null");
                return;
            }

            lock (Children)
            {
                try
                {
                    // Parent is set before the duplicate check, so the child's FullName is
                    // computed under this node when it has no explicit father path.
                    child.Parent = this;
                    child.Indent = this.Indent + 1;
                    if (child.DataSource == null)
                    {
                        child.DataSource = DataSource;
                    }
                    if (child.Adapter == null)
                    {
                        child.Adapter = Adapter;
                    }
                    // A child whose FullName is already present is not added again; with
                    // updateNode the existing node only takes over the incoming Size.
                    if (Exists(child))
                    {
                        if (updateNode)//同步节点
                        {
                            //更新节点信息
                            var this_node = FindNode(child.FullName, true);
                            if (this_node != null)
                            {
                                this_node.Size = child.Size;
                            }
                        }
                    }
                    else
                    {
                        // Insertion happens only when the list is non-empty and index is not -1;
                        // an empty list or -1 appends.
                        if (_children.Count > 0 && index != -1)
                        {
                            _children.Insert(index, child);
                        }
                        else
                        {
                            _children.Add(child);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "AirFileNode.AddChild");
                }
            }
        }
        /// <summary>
        /// 添加节点
        /// </summary>
        public void AddChild(AirFileNode child, bool updateNode = false)
        {
            // Always appends new children; apart from that it matches the indexed overload,
            // including the Size-only update of duplicates.
            if (child == null)
            {
                Log.Warning("AirFileNode.AddChild child is null");
                return;
            }

            lock (Children)
            {
                try
                {
                    child.Parent = this;
                    child.Indent = this.Indent + 1;
                    if (child.DataSource == null)
                    {
                        child.DataSource = DataSource;
                    }
                    if (child.Adapter == null)
                    {
                        child.Adapter = Adapter;
                    }
                    if (Exists(child))
                    {
                        if (updateNode)//同步节点
                        {
                            //更新节点信息
                            var this_node = FindNode(child.FullName, true);
                            if (this_node != null)
                            {
                                this_node.Size = child.Size;
                            }
                        }
                    }
                    else
                    {
                        _children.Add(child);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e, "AirFileNode.AddChild");
                }
            }
        }

        public AirFileNode SearchNode(string fullName, bool includeSubPath = true, Action<AirFileNode> searchCallback = null)
        {
            // The target is normalized first: a leading "//" loses one slash, and
            // "/storage/emulated/0/DCIM/a.jpg" becomes "/sdcard/DCIM/a.jpg".
            if (fullName.StartsWith("//"))
            {
                fullName = fullName.Substring(1);
            }
            if (fullName.StartsWith("/storage/emulated/0/"))
            {
                fullName = "/sdcard/" + fullName.Substring("/storage/emulated/0/".Length);
            }

            // This node matches by FullName or FullLevelPath before any child is examined.
            if (FullName.Compare(fullName) || FullLevelPath.Compare(fullName))
            {
                return this;
            }
            return searchNode(this, fullName, includeSubPath, searchCallback);
        }

        /// <summary>
        /// Depth-first search that returns the first match and can let the caller load directories
        /// on the way down.
        /// </summary>
        AirFileNode searchNode(AirFileNode parent, string fullName, bool includeSubPath = true, Action<AirFileNode> searchCallback = null)
        {
            AirFileNode temp = null;
            lock (parent.Children)
            {
                foreach (var x in parent.Children)
                {
                    // Only children whose path is contained in the target are followed, so
                    // branches that cannot lead to it are pruned.
                    if (fullName.ContainsEx(x.FullName) || fullName.ContainsEx(x.FullLevelPath))
                    {
                        if (x.FullName.Compare(fullName) || x.FullLevelPath.Compare(fullName))
                        {
                            return x;
                        }
                        if (x.IsDirectory)
                        {
                            // The callback runs for each directory on the route unless IsLoad is
                            // false, and before the child count is checked, so a callback that
                            // loads children lets the search continue into them.
                            if (x.IsLoad != false)
                            {
                                if (searchCallback != null)
                                {
                                    searchCallback(x);
                                }
                            }
                        }
                        if (includeSubPath && x.Children != null && x.Children.Count > 0)
                        {
                            temp = searchNode(x, fullName, true, searchCallback);
                        }
                        if (temp != null)
                        {
                            return temp;
                        }
                    }
                }
            }
            return temp;
        }

        /// <summary>
        /// 查找节点(存在子节点)
        /// </summary>
        public AirFileNode FindNode(string fullName, bool includeSubPath = true)
        {
            // Same normalization and self-check as SearchNode, but the descent below uses plain
            // Contains and has no callback.
            if (fullName.StartsWith("//"))
            {
                fullName = fullName.Substring(1);
            }
            if (fullName.StartsWith("/storage/emulated/0/"))
            {
                fullName = "/sdcard/" + fullName.Substring("/storage/emulated/0/".Length);
            }
            if (FullName.Compare(fullName) || FullLevelPath.Compare(fullName))
            {
                return this;
            }
            return findNode(this, fullName, includeSubPath);
        }

        /// <summary>
        /// 查找节点(存在子节点)
        /// </summary>
        AirFileNode findNode(AirFileNode parent, string fullName, bool includeSubPath = true)
        {
            // Depth-first like searchNode, pruning children whose FullName or FullLevelPath is not
            // part of the target, and returning the first exact match.
            AirFileNode temp = null;
            lock (parent.Children)
            {
                foreach (var x in parent.Children)
                {
                    if (fullName.Contains(x.FullName) || fullName.Contains(x.FullLevelPath))
                    {
                        if (x.FullName.Compare(fullName) || x.FullLevelPath.Compare(fullName))
                        {
                            return x;
                        }
                        if (includeSubPath && x.Children != null && x.Children.Count > 0)
                        {
                            temp = findNode(x, fullName, true);
                        }

                        if (temp != null)
                        {
                            return temp;
                        }
                    }
                }
            }
            return temp;
        }

        //根据完整路径查找节点（横向）
        public List<AirFileNode> FindAll(string fullName)
        {
            // Collects every descendant, never this node, whose FullName matches, so several nodes
            // with the same path can all be returned; it maps the storage prefix but does not
            // collapse "//".
            var childs = new List<AirFileNode>();
            if (fullName.StartsWith("/storage/emulated/0/"))
            {
                fullName = "/sdcard/" + fullName.Substring("/storage/emulated/0/".Length);
            }

            this.Children.ForEach(obj =>
            {
                if (obj.FullName.Compare(fullName))
                {
                    childs.Add(obj);
                }
                if (obj.IsDirectory)
                {
                    findAll(obj, fullName, childs);
                }
            });
            return childs;
        }

        void findAll(AirFileNode parent, string fullName, List<AirFileNode> items)
        {
            // Directories with IsLoad still null are not searched, though their own entry was
            // already checked by the caller.
            if (parent.IsLoad != null)
            {
                parent.Children.ForEach(obj =>
                {
                    if (obj.FullName.Compare(fullName))
                    {
                        items.Add(obj);
                    }
                    if (obj.IsDirectory)
                    {
                        findAll(obj, fullName, items);

                    }
                });
            }
        }

        /// <summary>
        /// 查找节点(存在子节点)
        /// </summary>
        public AirFileNode FindName(string name, bool includeSubPath = true)
        {
            // Matches by Name only, checking this node first and then descendants depth-first, and
            // returns the first hit.
            if (name.StartsWith("//"))
            {
                name = name.Substring(1);
            }

            if (this.Name.Compare(name))
            {
                return this;
            }
            return findName(this, name, includeSubPath);
        }

        /// <summary>
        /// 查找节点(存在子节点)
        /// </summary>
        AirFileNode findName(AirFileNode parent, string name, bool includeSubPath = true)
        {
            // Each child is tested itself before its subtree, and the search goes on to later
            // siblings when a subtree finds nothing.
            AirFileNode temp = null;
            lock (parent.Children)
            {
                foreach (var x in parent.Children)
                {
                    if (x.Name.Compare(name))
                    {
                        return x;
                    }
                    if (includeSubPath && x.Children != null && x.Children.Count > 0)
                    {
                        temp = findName(x, name, true);
                    }

                    if (temp != null)
                    {
                        return temp;
                    }

                }
            }
            return temp;
        }


        /// <summary>
        /// Node equality by FullName; a null argument is never equal.
        /// </summary>
        public bool CompareTo(AirFileNode objb)
        {
            if (objb == null)
            {
                return false;
            }
            return FullName.Compare(objb.FullName);
        }

        /// <summary>
        /// Compares FullName with a raw path ordinally, ignoring case, without the prefix
        /// normalization used by the searches.
        /// </summary>
        public bool CompareTo(string value)
        {
            return string.Compare(FullName, value, StringComparison.OrdinalIgnoreCase) == 0;
        }

    }

    /// <summary>
    /// Listing result: Code, the nodes found and a message.
    /// </summary>
    public class AirGetFilesResult
    {
        public int Code { get; set; }
        public List<AirFileNode> Value { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Starts at Code -1 with an empty list and message, so a result nobody filled in is
        /// recognizable.
        /// </summary>
        public AirGetFilesResult()
        {
            this.Value = new List<AirFileNode>();
            this.Code = -1;
            this.Message = "";
        }

        /// <summary>
        /// Empties and drops the list without disposing the nodes; afterwards Value is null.
        /// </summary>
        public void Dispose()
        {
            if (Value != null)
            {
                Value.Clear();
                Value = null;
            }
        }
    }
}
