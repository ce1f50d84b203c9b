/*
 * Models a home-screen layout as pages of icons, where an icon is either an app item or a
 * folder-like list of items, and supplies the ordering used to arrange them. IconGenreSort ranks
 * lists after items, then orders items by user or system kind, web clip status, bundle flag,
 * SortIndex and genre. IconPage sizes its grid from its page type and renumbers its icons by
 * position, while IconList caps its item count by device kind. IntelligentPara holds option flags
 * and genre ids with preset defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using AppKit;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
    /// <summary>
    /// Each branch returns at the first rule that separates the two icons, so earlier checks
    /// outrank later ones.
    /// </summary>
    public class IconGenreSort : IComparer<IconBase>
    {
        public int Compare(IconBase x, IconBase y)
        {
            // Any list ranks after any item. When both icons are lists, a dock list comes first,
            // then lists are ordered by display name, and lists with equal names put the one with
            // more items first.
            if (x is IconList || y is IconList)
            {
                if (x is IconList && y is IconList)
                {
                    IconList list1 = x as IconList;
                    IconList list2 = y as IconList;
                    if (list1.ListType == iListType.dock)
                        return -1;                                   
                    if (list2.ListType == iListType.dock)
                        return 1;
                    // With equal names, 3 items against 8 items gives 5, so the 8-item list sorts
                    // first.
                    if (list1.DisplayName == list2.DisplayName)
                        return list2.Items.Count - list1.Items.Count;
                    else
                        return string.Compare(x.DisplayName, y.DisplayName);
                }
                else
                {
                    if (x is IconList)
                        return 1;
                    else
                        return -1;
                }
            }
            else
            {
                // Every non-list icon must be an IconItem, because both cast results are used
                // directly below.
                IconItem item1 = x as IconItem;
                IconItem item2 = y as IconItem;

                // User apps sort before all others, so past this point both items are either user
                // apps or both are not.
                if (item1.AppType == ApplicationType.User && item2.AppType != ApplicationType.User)
                    return -1;
                else if (item1.AppType != ApplicationType.User && item2.AppType == ApplicationType.User)
                    return 1;


                // Among user apps, web clips go after ordinary apps and are ordered among
                // themselves by display name.
                if (item1.AppType == ApplicationType.User)
                {
                    if (item1.IsWebClip && item2.IsWebClip)
                        return string.Compare(item1.DisplayName, item2.DisplayName);
                    else if (item1.IsWebClip && !item2.IsWebClip)
                        return 1;
                    else if (!item1.IsWebClip && item2.IsWebClip)
                        return -1;
                }


                // When exactly one item carries the bundle flag, a non-user item with the flag
                // goes first. For user items, the SortIndex step is skipped and genre decides
                // instead.
                bool skipSortIndex = false;
                if (item1.DisplayIdentifier.Contains(iPhoneContants.AppleBundleIDFlag))
                {
                    if (!item2.DisplayIdentifier.Contains(iPhoneContants.AppleBundleIDFlag))
                    {
                        if (item1.AppType != ApplicationType.User)
                            return -1;
                        skipSortIndex = true;
                    }
                }
                else if (item2.DisplayIdentifier.Contains(iPhoneContants.AppleBundleIDFlag))
                {
                    if(item2.AppType != ApplicationType.User)
                        return 1;
                    skipSortIndex = true;
                }

                // Positive SortIndex values sort in ascending order ahead of zero or negative
                // ones: 3 against 5 gives -2, so 3 comes first, and 3 against 0 gives -1.
                if (!skipSortIndex)
                {
                    if (item1.SortIndex > 0 && item2.SortIndex > 0)
                        return item1.SortIndex - item2.SortIndex;
                    else if (item1.SortIndex > 0 && item2.SortIndex <= 0)
                        return -1;
                    else if (item1.SortIndex <= 0 && item2.SortIndex > 0)
                        return 1;
                }


                // Items with an empty genre come first and are ordered by display name. Other
                // items are ordered by genre alone, so two items of the same genre compare equal.
                if (string.IsNullOrEmpty(item1.Genre) && string.IsNullOrEmpty(item2.Genre))
                {
                    return string.Compare(item1.DisplayName, item2.DisplayName);
                }
                else if (string.IsNullOrEmpty(item1.Genre) && !string.IsNullOrEmpty(item2.Genre))
                {
                    return -1;
                }
                else if (!string.IsNullOrEmpty(item1.Genre) && string.IsNullOrEmpty(item2.Genre))
                {
                    return 1;
                }
                else
                    return string.Compare(item1.Genre, item2.Genre);
            }
         
        }
    }

    /// <summary>
    /// A page of icons whose grid size follows PageType. MaxPageCount is rows times columns, and
    /// IsFull compares the icon count against it.
    /// </summary>
    public class IconPage : IDisposable
    {        
        private iPageType mPageType;
        private int mColumnCount;
        private int mRowCount;
        private iOrientation mOrientation;
        private int mIndex;
        private List<IconBase> mIcons;

        /// <summary>
        /// Sets the grid for each known page type: for example, iPhone6 gives 4 columns by 6 rows,
        /// a capacity of 24. Any other type keeps the previous size.
        /// </summary>
        private void InitColumnAndRow()
        {
            switch (mPageType)
            {
                case iPageType.Main:
                    mColumnCount = 4;
                    mRowCount = 4;
                    break;
                case iPageType.iPhone:
                    mColumnCount = 4;
                    mRowCount = 4;
                    break;
                case iPageType.iPhone5:
                    mColumnCount = 4;
                    mRowCount = 5;
                    break;
                case iPageType.iPhone6:
                    mColumnCount = 4;
                    mRowCount = 6;
                    break;
                case iPageType.iPad:
                    mColumnCount = 4;
                    mRowCount = 5;
                    break;
                case iPageType.iPadH:
                    mColumnCount = 5;
                    mRowCount = 4;
                    break;
            }
        }

        public iPageType PageType
        {
            get { return mPageType; }
            set { mPageType = value; InitColumnAndRow(); }
        }

        public List<IconBase> ListIcons
        {
            get { return mIcons; }
            set { mIcons = value; }
        }

        public int ColumnCount
        {
            get { return mColumnCount; }
        }

        public int RowCount
        {
            get { return mRowCount; }
        }

        public iOrientation Orientation
        {
            get { return mOrientation; }
            // Recomputes the grid, but the grid depends only on the page type, so changing
            // orientation alone leaves it unchanged.
            set { mOrientation = value; InitColumnAndRow(); }
        }

        public int Index
        {
            get { return mIndex; }
            set { mIndex = value; }
        }

        public bool IsEmpty
        {
            get { return mIcons.Count == 0; }
        }

        public bool IsFull
        {
            // Uses >= so that a page holding more icons than its capacity still reads as full.
            get { return mIcons.Count >= MaxPageCount; }
        }

        public int MaxPageCount
        {
            get{ return mRowCount * mColumnCount; }            
        }

        /// <summary>
        /// Sets each icon's Index to its zero-based list position, so Index matches list order.
        /// </summary>
        public void RestIndex()
        {
            for (int i = 0; i <= mIcons.Count - 1; i++)
            {
                mIcons[i].Index = i;
            }
        }

        /// <summary>
        /// Empties the icon list without disposing the icons themselves.
        /// </summary>
        public void Dispose()
        {
            mIcons.Clear();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts as a 4 by 4 vertical page with Index 1. PageType is not set here, so the grid
        /// stays 4 by 4 until PageType is assigned.
        /// </summary>
        public IconPage()
        {
            mColumnCount = 4;
            mRowCount = 4;
            mOrientation = iOrientation.Vertical;
            mIndex = 1;
            mIcons = new List<IconBase>();

        }

    }

    /// <summary>
    /// A folder-like icon holding items. Its capacity is fixed at construction: 20 for iPad pages
    /// or products, 12 otherwise.
    /// </summary>
    public class IconList : IconBase, IDisposable
    {
        private iListType mType;
        private List<IconItem> mItems;
        private int mMaxCount;


        public iListType ListType
        {
            get { return mType; }
            set { mType = value; }
        }

        public List<IconItem> Items
        {
            get { return mItems; }
            set { mItems = value; }
        }

        public bool IsFull
        {
            get { return mItems.Count >= mMaxCount; }
        }

        public IconList(iPageType pageType)
        {
            mType = iListType.folder;
            mItems = new List<IconItem>();

            mMaxCount = 12;
            // Both iPad and iPadH count as iPad for capacity.
            if (pageType == iPageType.iPad || pageType == iPageType.iPadH)
                mMaxCount = 20;
            else
                mMaxCount = 12;
        }

        public IconList(string productType)
        {
            mType = iListType.folder;
            mItems = new List<IconItem>();

            mMaxCount = 12;
            // The product type is matched with a case-insensitive prefix test against the iPad
            // flag.
            if (productType.StartsWith(iPhoneContants.iPadFlag, StringComparison.OrdinalIgnoreCase))
                mMaxCount = 20;
            else
                mMaxCount = 12;
        }


        public void Dispose()
        {
            mItems.Clear();
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// An app or web clip icon whose fields feed the ordering rules in IconGenreSort.
    /// </summary>
    public class IconItem : IconBase, IDisposable
    {
        private string mIdentifier;
        private string mDisplayIdentifier;
        private DateTime mIconModDate;
        private string mGenre;
        private ApplicationType mAppType;
        private int mSortIndex;

        private bool mIsWebClip;
        private bool mIsErrorIcon;
        private bool mIsNewsstand;


        public string BundleIdentifier
        {
            get { return mIdentifier; }
            set { mIdentifier = value; }
        }

        public string DisplayIdentifier
        {
            get { return mDisplayIdentifier; }
            set { mDisplayIdentifier = value; }
        }

        public DateTime IconModDate
        {
            get { return mIconModDate; }
            set { mIconModDate = value; }
        }

        public ApplicationType AppType
        {
            get { return mAppType; }
            set { mAppType = value; }
        }

        public string Genre
        {
            get { return mGenre; }
            set { mGenre = value; }
        }

        public int SortIndex
        {
            get { return mSortIndex; }
            set { mSortIndex = value; }
        }


        public bool IsWebClip
        {
            get { return mIsWebClip; }
            set { mIsWebClip = value; }
        }

        public bool IsErrorIcon
        {
            get { return mIsErrorIcon; }
            set { mIsErrorIcon = value; }
        }

        public bool IsNewsstand
        {
            get { return mIsNewsstand; }
            set { mIsNewsstand = value; }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// DisplayIdentifier starts empty rather than null, which the comparer needs because it
        /// calls Contains on it. IconModDate starts at the creation time.
        /// </summary>
        public IconItem()
        {
            mIdentifier = string.Empty;
            mDisplayIdentifier = string.Empty;
            mIconModDate = DateTime.Now;
            mGenre = string.Empty;
        }
    }

    /// <summary>
    /// Shared icon state: display name, image, slot index and empty flag. The display name starts
    /// empty.
    /// </summary>
    public class IconBase
    {
        protected string mDisplayName;
        protected NSImage m_Icon;

        protected int mIndex;
        private bool mIsEmpty;

        public string DisplayName
        {
            get { return mDisplayName; }
            set { mDisplayName = value; }
        }

        public int Index
        {
            get { return mIndex; }
            set { mIndex = value; }
        }

        public NSImage Icon
        {
            get { return m_Icon; }
            set { m_Icon = value; }
        }

        public bool IsEmpty
        {
            get { return mIsEmpty; }
            set { mIsEmpty = value; }
        }

        public IconBase()
        {
            mDisplayName = string.Empty;
        }


    }

    /// <summary>
    /// IgnoreFolder, IgnoreFirstPage and IgnoreSecondPage default to true, the other flags default
    /// to false, and GenreIds stays null until assigned.
    /// </summary>
    public class IntelligentPara
    {
        public bool IgnoreFolder;
        public bool IgnoreFirstPage;
        public bool IgnoreSecondPage;
        public bool IgnoreThirdPage;
        public bool AutoRangeUnknownGenre;
        public bool SetFirstPageEmpty;

        public List<string> GenreIds;

        public IntelligentPara()
        {
            IgnoreFolder = true;
            IgnoreFirstPage = true;
            IgnoreSecondPage = true;
        }
    }
}
