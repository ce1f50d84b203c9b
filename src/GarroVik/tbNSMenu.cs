/*
 * Menu items carry a string MenuKey, and the menu finds items by that key with a depth-first
 * search through submenus, returning the first match in item order.
 */
using System;

using AppKit;
using ObjCRuntime;
using Foundation;

namespace GarroVik
{
	public sealed class tbNSMenuItem : NSMenuItem
	{
		static Type _type = null;

		public tbNSMenuItem ()
		{
		}

        /// <summary>
        /// Built from a throwaway instance on first access, then kept in a static field.
        /// </summary>
        public static Type Type
		{
			get
			{
				if (_type == null)
                    _type = new tbNSMenuItem().GetType();

				return _type;
			}
		}

		public tbNSMenuItem (string title, Selector selectorAction)
		{
			this.Title = title;
			this.Action = selectorAction;
		}

		public tbNSMenuItem (string title)
		{
			this.Title = title;
		}

		/// <summary>
		/// Image-only items get an empty title.
		/// </summary>
		public tbNSMenuItem (NSImage image)
		{
			base.Image = image;
			this.Title = "";
		}
		public tbNSMenuItem (NSImage image ,string itemKey)
		{
			base.Image = image;
			this.Title = "";
			MenuKey = itemKey;
		}

		public tbNSMenuItem (string title, Selector selectorAction,int tag) : this (title, selectorAction)
		{
			this.Tag = tag;
		}

		public tbNSMenuItem (string title, Selector selectorAction, int tag,string itemKey) : this (title, selectorAction,tag)
		{
			this.MenuKey = itemKey;
		}

		public tbNSMenuItem (string title ,EventHandler action,int tag ,string itemKey)
		{
			this.Title = title;
			this.Activated += action;
			this.Tag = tag;
			this.MenuKey = itemKey;
		}

		public tbNSMenuItem (string title ,EventHandler action,int tag ,string itemKey,bool hidden)
		{
			this.Title = title;
			this.Activated += action;
			this.Tag = tag;
			this.MenuKey = itemKey;
			this.Hidden = hidden;
		}

		public tbNSMenuItem (string title ,EventHandler action,int tag ,string itemKey,NSCellStateValue state)
		{
			this.Title = title;
			this.Activated += action;
			this.Tag = tag;
			this.MenuKey = itemKey;
			this.State = state;
		}

		public string MenuKey {
			get;
			set;
		}
	}

	public sealed class tbNSMenu : NSMenu
	{
		/// <summary>
		/// Stored only; nothing here reads it.
		/// </summary>
		public NSObject Target{ get; set; }

		public tbNSMenu (NSObject target)
		{
			this.Target = target;
		}

		public NSMenuItem Find(string menuKey)
		{
			return findItem (this, menuKey);
		}

		public bool Exsits(string menuKey)
		{
			return findItem (this, menuKey) != null;
		}

		/// <summary>
		/// Only tbNSMenuItem entries are checked, and a plain item is skipped along with its
		/// submenu. A matching key ends the search; otherwise the item's submenu is searched before
		/// moving on, so a nested match beats a later sibling.
		/// </summary>
		NSMenuItem findItem(NSMenu menu,string menuKey)
		{
			NSMenuItem findResult = null;
			foreach (NSMenuItem item in menu.ItemArray()) {
				if (item.GetType ().IsEqualOrSubclassOf<tbNSMenuItem> ()) {
					bool isFind = (item as tbNSMenuItem).MenuKey.Compare (menuKey);
					if (isFind) {
						findResult = item;
						break;
					} else {
						if (item.HasSubmenu) {
							findResult = findItem (item.Submenu, menuKey);
						}
						if (findResult != null) {
							return findResult;         
						}
					}
				}
			}
			return findResult;
		}

		/// <summary>
		/// Quotes each top-level key with no separator, so keys open and save give "open""save";
		/// submenu keys are left out.
		/// </summary>
		public override string ToString ()
		{
			String result = "";
			foreach (NSMenuItem item in ItemArray()) {
				if (item.GetType ().IsEqualOrSubclassOf<tbNSMenuItem> ()) {
					result += string.Format ("\"{0}\"", (item as tbNSMenuItem).MenuKey);
				}
			}
			return result;
		}
	}
}
