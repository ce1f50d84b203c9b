/*
 * Represents one node in a tree of groups and devices, linked both ways through Parent and
 * Children, that can carry a device, an image and a view controller. Attaching a device copies its
 * DeviceID into Id. Dispose releases the device link, closes and disposes the controller, and
 * drops the children and image.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using Serilog;

namespace GarroVik
{
    public class BusinessItem : NSObject
    {
        public string Id { get; set; } //Current Node Id
        /// <summary>
        /// Alias of Id; both read and write the same value.
        /// </summary>
        public string Identifier { get => Id; set => Id = value; }
        public string ParentId { get; set; } //Current Node Parent Id
        public BusinessItem Parent { get; set; }
        /// <summary>
        /// Only group nodes answer; it climbs Parent links until it finds the node whose parent has
        /// an empty Id. Example: with a root of empty Id above group A above group B, B.TopParent
        /// asks A, and A returns itself. A non-group ancestor on the way, or a missing parent,
        /// gives null.
        /// </summary>
        public BusinessItem TopParent
        {
            get
            {
                if (ItemType != BusinessItemTypeEnum.Groups) return null;
                if (this.Parent != null && this.Parent.Id.IsEmpty())
                {
                    return this;
                }
                else if (this.Parent != null)
                {
                    return this.Parent.TopParent;
                }
                else
                {
                    return null;
                }
            }
        }
        public string Name { get; set; }
        public string GroupName { get; set; }
        public string DeployCode { get; set; }
        public string UnattendedDeployCode { get; set; }
        public int Level { get; set; }
        public BusinessItemTypeEnum ItemType { get; set; }
        public int Index { get; set; }
        public bool IsDefault { get; set; }
        public bool IsChecked { get; set; }
        public bool IsExpand { get; set; }
        public bool IsLoaded { get; set; }
        public bool IsNormalNode { get; set; }
        private AirDevice _device;
        public AirDevice Device
        {
            get
            {
                return _device;
            }
            // A non-null device overwrites Id with its DeviceID; assigning null leaves Id as it
            // was.
            set
            {
                if (value != null)
                {
                    Id = value.DeviceID;
                }
                _device = value;
            }
        }

        public NSImage Image { get; set; }
        public List<BusinessItem> Children { get; set; }
        public NSViewController ViewController { get; set; }
        public bool IsRoot { get; set; }

        public BusinessItem()
        {
            this.Id = string.Empty;
            this.ParentId = string.Empty;
            this.ItemType =  BusinessItemTypeEnum.Item;
            this.Children = new List<BusinessItem>();
        }

        /// <summary>
        /// Runs the default constructor first so Id, ParentId and Children are set before the
        /// device replaces Id, then links the device back to this node.
        /// </summary>
        public BusinessItem(AirDevice device):this()
        {
            Device = device;
            if (device!=null)
            {
                device.BusinessItem = this;
            }
        }

        public void Dispose()
        {
            try
            {
                if (Device!=null)
                {
                    Device = null;
                }
                if (ViewController!=null)
                {
                    // A controller that is also an ICWindow gets its close handler called before
                    // it is disposed.
                    var window = ViewController as ICWindow;
                    window?.WhenClose(ICWindowEventArgs.Empty);
                    ViewController.DisposeEx();
                    ViewController = null;
                }
                Children?.Clear();
                Children = null;
                Image.DisposeEx();
                Image = null;
            }
            catch (Exception e)
            {
                Log.Warning(e, "BusinessItem dispose exception,no affect.");
            }
        }
    }
}
