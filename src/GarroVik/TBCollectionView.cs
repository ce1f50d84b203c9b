/*
 * Hosts device tiles and keeps single selection across them. As the collection view creates each
 * item for an AirDevice, the override binds the device to the TBCollectionItemView, resets its
 * state, wires its click events, and fills its icon and name subviews. Clicks on any tile come
 * back to this view, which marks that tile selected and the others unselected, then re-raises the
 * event with the AirDevice as the sender.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using System.Drawing;
using CoreGraphics;

namespace GarroVik
{
	[Register ("TBCollectionView")]
	public class TBCollectionView : NSCollectionView
	{
		public event EventHandler Activated;//代表单击
		public event EventHandler DoubleClick;//代表双击

		public TBCollectionView ()
		{
		}

		public TBCollectionView (IntPtr handle) : base (handle)
		{
		}

		//写这个主要是为了修改NewViewForRepresentedObject方法返回的值。无法重写NewViewForRepresentedObject方法，只能重写NewItemForRepresentedObject。给返回的值加上一些属性
		public override NSCollectionViewItem NewItemForRepresentedObject (NSObject obj)
		{
			// The base builds the item from the prototype. Only AirDevice objects shown in a
			// TBCollectionItemView are customised; any other item is returned as the base made it.
			var collectionItem = base.NewItemForRepresentedObject (obj);
			if (collectionItem != null && obj.GetType().IsEqualOrSubclassOf<AirDevice>()) {
				var device = obj as AirDevice;
				if(collectionItem.View.IsEqualOrSubclassOf<TBCollectionItemView>()) {
					var collectionView = collectionItem.View.ToObject<TBCollectionItemView> ();
					collectionView.Device = device;
					collectionView.IsSelected = false;
					collectionView.IsMouseDowned = false;
					// Unsubscribing before subscribing keeps exactly one handler per view, even if
					// the same view passes through here again.
					collectionView.Activated -= collectionItem_Activated;
					collectionView.Activated += collectionItem_Activated;
					collectionView.DoubleClick -= collectionItem_DoubleClick;
					collectionView.DoubleClick += collectionItem_DoubleClick;
					// Mirror tiles refresh themselves. Plain tiles get their subviews filled by
					// identifier.
					if (collectionView.ItemType.Compare ("TBCollectionItemMirrorView")) {
						//像COLLECTIONVIEW添加MIRROE视图
						collectionView.ToObject<TBCollectionItemMirrorView> ().Refresh ();
					} else if (collectionView.ItemType.Compare ("TBCollectionItemView")) {
						foreach (NSView item in collectionView.Subviews) {
							switch (item.Identifier) {
							case ("action_delete"):
								break;
							case ("icon"):
								var imgView = item as NSImageView;
								if (device == null) {
									continue;
								} else {
									// The "#loadmore" pseudo-device gets the add-device icon;
									// every other device gets the standard icon.
									if (device.DeviceID.Compare("#loadmore"))
									{
										imgView.Image = NSImageExtension.LocalImage("ic_adddevice.png");
										break;
									}
									else
									{
										imgView.Image = NSImageExtension.LocalImage("ic_equipmentwall.png");
									}
								}
								break;
							case ("name"):
									{
										var nameView = item as NSTextField;
										nameView.StringValue = device.DisplayName;
										nameView.TextColor = ThemeColor.BlackTextColor;
										// The label is sized to its text, then clamped. For
										// example, with an original width of 120, text fitting in
										// 80 gives a width of 95 (80 + 15 padding), while text
										// needing 150 is cut back to 120. The origin is then
										// restored.
										var frame = nameView.Frame;
										nameView.SizeToFit ();
										if (nameView.Frame.Width > frame.Width) {
											nameView.SetFrameSize(frame.Size);
										} else {
											nameView.SetFrameSize (new CGSize (nameView.Frame.Width + 15, frame.Height));
										}
										nameView.SetFrameOrigin (frame.Location);
										//如果超出就增加TOOLTIP
										if (nameView.AttributedStringValue.Size.Width > nameView.Frame.Width) {
											nameView.ToolTip = device.DisplayName;
										}
										if (device.IsVirtual) {
											nameView.TextColor = ThemeColor.LightBlueColor;
										}
									}
								break;
							default:
								continue;
							}
						}
					}
				}
			}
			return collectionItem;
		}
				
		/// <summary>
		/// Both handlers apply the same single-selection pass and then forward the event. Subviews
		/// for which the conversion yields null are skipped.
		/// </summary>
		void collectionItem_DoubleClick (object sender, EventArgs e)
		{
			var collectionItem = sender.ToObject<TBCollectionItemView> ();
			var airDevice = collectionItem.Device;
			foreach (NSView item in this.Subviews) {
				var itemView = item.ToObject<TBCollectionItemView>();
				if (itemView != null) {
					if (Object.ReferenceEquals (itemView, collectionItem)) {
						itemView.IsSelected = true;
					} else {
						itemView.IsSelected = false;
					}
					itemView.NeedsDisplay = true;
				}
			}
			if (DoubleClick != null) {
				DoubleClick (airDevice, EventArgs.Empty);
			}
		}
		void collectionItem_Activated (object sender, EventArgs e)
		{
			var collectionItem = sender.ToObject<TBCollectionItemView> ();
			var airDevice = collectionItem.Device;
			foreach (NSView item in this.Subviews) {
				var itemView = item.ToObject<TBCollectionItemView>();
				if (itemView != null) {
					if (Object.ReferenceEquals (itemView, collectionItem)) {
						itemView.IsSelected = true;
					} else {
						itemView.IsSelected = false;
					}
					itemView.NeedsDisplay = true;
				}
			}
			if (Activated != null) {
				Activated (airDevice, EventArgs.Empty);
			}
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
