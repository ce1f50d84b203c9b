using System;
using AppKit;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace GarroVik
{
#if false // second copy of BusinessItem, built from src/GarroVik/BusinessItem.cs (the fuller tree node; its Id is this copy's Identifier). This file stays for BusinessOutlineViewDataSource
    public class BusinessItem: NSObject
    {
        #region property
		private AirDevice _device = null;
        public BusinessItemTypeEnum ItemType  {get;set;}
		public List<BusinessItem> Children { get; set; }
        public NSImage Image { get; set; }

        /// <summary>
        /// Setting a non-null device also overwrites Identifier with its DeviceID. Setting null
        /// leaves the old Identifier in place.
        /// </summary>
        public AirDevice Device
        {
            set
            {
                if(value != null)
                {
                    _identify = value.DeviceID;
                }
                _device = value;
            }
            get { return _device; }
        }
        public String Name {get;set;}
		/// group name

		public String GroupName{ get; set; }

		public bool IsExpand { get; set; }

		/// <summary>
		/// sort index
		/// </summary>
		/// <value>The index.</value>
		public Int32 Index{ get; set; }

		/// <summary>
		/// Is the selected multiple device
		/// </summary>
		/// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
		public bool IsChecked{ get; set; }
		public bool IsDefault{get;set;}

		/// <summary>
		/// device manager view
		/// </summary>
		/// <value>The view controller.</value>
		public NSViewController ViewController{ get; set; }
        private string _identify = "";
        public string Identifier
        {
            set
            {
                _identify = value;
            }
            get
            {
                return _identify;
            }
        }
		#endregion

		#region Constructors
		public BusinessItem ()
		{
            this.ItemType = BusinessItemTypeEnum.Item;
            this.Children = new List<BusinessItem>();
		}

		/// <summary>
		/// This links both ways, so the device can reach its own tree item.
		/// </summary>
		public BusinessItem(AirDevice device) : this(){
			this.Device = device;
            if (device != null)
            {
                device.BusinessItem = this;
            }
		}
		#endregion
        /// <summary>
        /// GC releasing some variables
        /// </summary>
        public void Dispose()
        {
            if (this.Device != null)
            {
                this.Device = null;
            }
            if (this.ViewController != null)
            { 
                if (this.ViewController is ICWindow)
                {
                    ((ICWindow)this.ViewController).WhenClose(ICWindowEventArgs.Empty);
                }
                this.ViewController.DisposeEx();
                this.ViewController = null;
            }
            if (this.Children != null)
            {
                this.Children.Clear();
            }
            this.Children = null;
            this.Image.DisposeEx();
            this.Image = null;
        }
    }
#endif

	/// <summary>
	/// Supplies a tree at most two levels deep. The root's children are devices or Groups, and only
	/// Groups have device children. Grouped and ungrouped devices can sit side by side at the top
	/// level.
	/// </summary>
	public class BusinessOutlineViewDataSource : NSOutlineViewDataSource{

		#region Parameter
		public BusinessItem RootNode{ get; set; }
        public bool UseDeviceGroup { get; set; }
        public bool IsUpdate { get; set; }
		#endregion

		#region Constructors
		public BusinessOutlineViewDataSource( BusinessItem rootNode,bool useDeviceGroup)
		{
			this.RootNode = rootNode;
            this.UseDeviceGroup = useDeviceGroup;
		}
		#endregion

        #region Override
        /// <summary>
        /// GC releasing some variables
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected override void Dispose(bool disposing)
        {
            // Disposing the data source also tears down the whole root item.
            if (this.RootNode != null)
            {
                this.RootNode.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

		#region Util
		/// <summary>
		/// Gets the count of the children in outline view.
		/// </summary>
		/// <returns>The children count.</returns>
		/// <param name="outlineView">Outline view.</param>
		/// <param name="item">Item.</param>
		public override nint GetChildrenCount (NSOutlineView outlineView, NSObject item)
		{
			if (this.RootNode == null)
			    return 0;
            else if (item == null)
				return this.RootNode.Children.Count;
			
	        // A null item means the outline view asks for the top level.
	        return ((BusinessItem)item).Children.Count;
		}

        /// <summary>
        /// find item with device
        /// </summary>
        /// <returns>The item by device.</returns>
        /// <param name="device">Device.</param>
        public BusinessItem FindItemByDevice(AirDevice device)
        {
            if (this.RootNode == null || device == null)
                return null;

            return FindItemByDevice(device.DeviceID);
        }

        /// <summary>
        /// find item with device
        /// </summary>
        /// <returns>The item by device.</returns>
        /// <param name="deviceId">Device identifier.</param>
        public BusinessItem FindItemByDevice(string deviceId)
        {
            if (this.RootNode == null)
                return null;
            foreach (var item in this.RootNode.Children)
            {
                if (item.ItemType == BusinessItemTypeEnum.Groups)
                {
                    foreach (var child in item.Children)
                    {
                        if (child.ItemType == BusinessItemTypeEnum.Device && child.Identifier.Compare(deviceId))
                        {
                            return child;
                        }
                    }
                }
                else if (item.ItemType == BusinessItemTypeEnum.Device && item.Identifier.Compare(deviceId))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// find group item with device
        /// </summary>
        /// <returns>The group item by device.</returns>
        /// <param name="deviceId">Device identifier.</param>
        public BusinessItem FindGroupItemByDevice(string deviceId)
        {
            if (this.RootNode == null)
                return null;
            foreach (var item in this.RootNode.Children)
            {
                if (item.ItemType == BusinessItemTypeEnum.Groups)
                {
                    foreach (var child in item.Children)
                    {
                        if (child.ItemType == BusinessItemTypeEnum.Device && child.Identifier.Compare(deviceId))
                        {
                            return item;
                        }
                    }
                }
                else if (item.ItemType == BusinessItemTypeEnum.Device && item.Identifier.Compare(deviceId))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// find item with group
        /// </summary>
        /// <returns>The item by group.</returns>
        /// <param name="groupId">Group identifier.</param>
        public BusinessItem FindItemByGroup(string groupId)
        {
            if (this.RootNode == null)
                return null;
            // Searches only the top level, because groups are never nested.
            return RootNode.Children.Find(aa => aa.ItemType == BusinessItemTypeEnum.Groups && aa.Identifier.Compare(groupId));
        }
        /// <summary>
        /// find item by delegate
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="match">Match.</param>
        public BusinessItem FindItem (Predicate<BusinessItem> match)
        {
            if (this.RootNode == null)
                return null;
            // Only top-level items are matched. Devices inside groups are not searched.
            return this.RootNode.Children.Find(match);
        }

        /// <summary>
        /// find item by Identifier
        /// </summary>
        /// <returns>The item.</returns>
        /// <param name="identifier">Identifier.</param>
        public BusinessItem FindItemByIdentifier(string identifier)
        {
            if (this.RootNode == null)
                return null;

            foreach (var item in this.RootNode.Children)
            {
                if (item.ItemType == BusinessItemTypeEnum.Groups)
                {
                    foreach (var child in item.Children)
                    {
                        // Unlike FindItemByDevice, any item type matches here, including group
                        // items by their own Identifier. The first match in tree order wins.
                        if (child.Identifier.Compare(identifier))
                        {
                            return child;
                        }
                    }
                }
                else if (item.Identifier.Compare(identifier))
                {
                    return item;
                }
            }

            return null;
        }
        #endregion

        #region Override
        public override bool ItemExpandable (NSOutlineView outlineView, NSObject item)
		{ 
			if (item == null)
				return false;
			return ((BusinessItem)item).ItemType == BusinessItemTypeEnum.Groups;
		}

		public override NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			if (item == null){
				// An out-of-range index returns null instead of throwing. This assumes RootNode is
				// set; a null RootNode here is not guarded.
				if (childIndex >= this.RootNode.Children.Count)
					return null;
				return this.RootNode.Children [(int)childIndex];
			}
			var child = (BusinessItem)item;
			if (childIndex >= child.Children.Count){
                Console.WriteLine("Get Child of {0} childIndex = {1} is null",child.Name,childIndex);
				return null;
			}
			return child.Children [(int)childIndex];
		}
		#endregion
    }
}
