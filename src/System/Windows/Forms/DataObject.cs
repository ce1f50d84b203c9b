using System;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.ComponentModel;

using System.Linq;

using CoreGraphics;
using AppKit;
using Foundation;
using ObjCRuntime;
namespace System.Windows.Forms {
	//
	// Summary:
	//     Provides a format-independent method for transferring data.
	public class DataObject : IDataObject {
		NSDraggingInfo info;
		//
		// Summary:
		//     Initializes a new instance of the DataObject
		//     class.
		public DataObject(NSDraggingInfo info) {
			this.info = info;
		}

		/// <summary>
		/// Every format string maps to NSUrl, so each string overload reads file URLs.
		/// </summary>
		protected Type GetTypeFromString(string format) {
			Type type = typeof(NSUrl);
			if (format == "FileDrop") {
				type = typeof(NSUrl);
			}
			return type;
		}

		public object GetData(string format) {
			return GetData(format, true);
		}

		public object GetData(string format, bool autoConvert) {
			Type type = GetTypeFromString(format);
			return GetData(type);
		}
		//
		// Summary:
		//     Retrieves the data associated with the specified Type
		//     object.
		// Parameters:
		//   format:
		//     A Type object that represents the format of the data
		//     to retrieve.
		//
		// Returns:
		//     An Object that contains the data.
		public object GetData(Type format) {
			// Returns null when there is no pasteboard, nothing matches, the type is not NSUrl,
			// NSImage or NSData, or an exception occurs.
			object ret = null;
			try {
				var pasteboard = info.DraggingPasteboard;
				if (pasteboard is null)
					return ret;

				// Reads only objects of the requested Objective-C class from the dragging
				// pasteboard.
				var items = pasteboard.ReadObjectsForClasses(new Class[] { new Class(format) }, null);


				if (items is null || items.Length == 0)
					return ret;


				if (format == typeof(NSUrl)) {
					var ls = new List<string>();
					// File URLs become a string array of their paths.
					foreach (NSUrl item in items) {
						ls.Add(item.Path);
					}
					ret = ls.ToArray();
				} else if (format == typeof(NSImage)) {
					var ls = new List<NSImage>();
					foreach (NSImage item in items) {
						ls.Add(item);
					}
					ret = ls.ToArray();
				} else if (format == typeof(NSData)) {
					var ls = new List<byte[]>();
					foreach (NSData item in items) {
						ls.Add(item.ToArray());
					}
					ret = ls.ToArray();
				}


				// Items are disposed after their values are copied out, so only the copied paths
				// or bytes are returned; images are returned as read and are not disposed.
				foreach (var item in items) {
					if (format != typeof(NSImage))
						item.Dispose();
				}
			} catch (Exception e) {
				Console.WriteLine(e.ToString());
			}
			return ret;
		}
		//
		// Summary:
		//     Determines whether data stored in this DataObject
		//     is associated with, or can be converted to, the specified format.
		// Parameters:
		//   format:
		//     A String that specifies the format for which to check.
		//
		// Returns:
		//     true if data stored in this DataObject
		//     is associated with, or can be converted to, the specified format; otherwise,
		//     false.
		public bool GetDataPresent(string format) {
			return GetDataPresent(format, true);
		}

		public bool GetDataPresent(string format, bool autoConvert) {
			Type type = GetTypeFromString(format);
			return GetDataPresent(type);
		}

		/// <summary>
		/// Presence is tested by reading the data itself, so each check costs a full pasteboard
		/// read.
		/// </summary>
		public bool GetDataPresent(Type t) {
			var data = GetData(t);
			return data != null;
		}
		//
		// Summary:
		//     Gets a list of all formats that data stored in this DataObject
		//     is associated with or can be converted to.
		// Returns:
		//     An array of type String that contains a list of all formats supported
		//     by the data stored in this DataObject.
		public string[] GetFormats() {
			return new string[] { "FileDrop" };
		}

		public string[] GetFormats(bool autoConvert) {
			return new string[] { "FileDrop" };
		}

		public void SetData(object data) {

		}

		public void SetData(string format, object data) {

		}

		public void SetData(Type format, object data) {

		}

		public void SetData(string format, bool autoConvert, object data) {

		}
	}
}
