/*
 * Draws a custom NSMenuItem view for one device: an optional icon followed by the device name,
 * with separate hover colors and image. All views of one menu share the MenuItemViews list, so
 * hovering one row can clear the hover state of the others. A mouse press followed by a release
 * inside the row turns this item On and every other item Off, closes the menu and raises
 * StateChanged. TextLength reports the width a row needs, so the menu can be sized from it.
 */
using System;
using System.Collections.Generic;
using GarroVik;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
  public class tbDeviceMenuItemView : NSView
  {
    /// <summary>
    /// Set in MouseDown and consumed in MouseUp, so a release counts only after a press on this
    /// view.
    /// </summary>
    private Boolean _blnMouseDown = false;

    private NSMenuItem _menuItem;
    private AirDevice _device;

    private Boolean _MouseEntered = false;

    private NSCellStateValue _state = NSCellStateValue.Off;

    public NSImage HoverImage { get; set; }
    public NSImage Image { get; set; }
    public NSFont TextFont { get; set; }
    public NSColor TextColor { get; set; }
    public NSColor HoverTextColor { get; set; }
    public NSColor HoverBackgroundColor { get; set; }
    /// <summary>
    /// ImageSplitWidth is the left margin before the icon; TextSplitWidth is the gap between the
    /// icon and the text.
    /// </summary>
    public nfloat ImageSplitWidth { get; set; } = 12.0f;
    public nfloat TextSplitWidth { get; set; } = 10.0F;
    public Boolean IsEmpty { get; set; } = false;
    public AirDevice Device
    {
      get
      {
        return _device;
      }

      set
      {
        _device = value;
      }
    }

    /// <summary>
    /// Redraws only when the value actually changes.
    /// </summary>
    public Boolean IsMouseEntered
    {
      get { return _MouseEntered; }

      set
      {
        if (_MouseEntered != value)
        {
          _MouseEntered = value;

          NeedsDisplay = true;
        }
      }
    }

    public List<tbDeviceMenuItemView> MenuItemViews { get; set; }

    /// <summary>
    /// Raises StateChanged only on a real change.
    /// </summary>
    public NSCellStateValue State
    {
      get { return _state; }

      set
      {
        if (_state != value)
        {
          _state = value;

          onStateChanged();
        }
      }
    }

    private void onStateChanged()
    {
      StateChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Starts with a no-op handler, so the event is never null unless every handler is removed.
    /// </summary>
    public event EventHandler StateChanged = new EventHandler((a, b) => { });

    #region Constructors
    public tbDeviceMenuItemView()
    {
      Initialize();
    }

    // Called when created from unmanaged code
    public tbDeviceMenuItemView(IntPtr handle) : base(handle)
    {
      Initialize();
    }

    // Called when created directly from a XIB file
    [Export("initWithCoder:")]
    public tbDeviceMenuItemView(NSCoder coder) : base(coder)
    {
      Initialize();
    }

    // Shared initialization code
    void Initialize()
    {

    }
    #endregion

    /// <summary>
    /// Adds itself to the shared list, so itemViews must not be null.
    /// </summary>
    public tbDeviceMenuItemView(AirDevice device, NSMenuItem menuItem, List<tbDeviceMenuItemView> itemViews)
    {
      _device = device;
      _menuItem = menuItem;
      MenuItemViews = itemViews;
      itemViews.Add(this);
    }

    public NSMenuItem MenuItem { get { return _menuItem; } }

    /// <summary>
    /// Builds a 160 by 4 spacer row with tag 0 and a device under a new id; it joins the shared
    /// list like any other row.
    /// </summary>
    public static tbDeviceMenuItemView Empty(List<tbDeviceMenuItemView> items)
    {
      var empty = new NSMenuItem();
      var emptyItemView = new tbDeviceMenuItemView(new AirDevice(Common.NewGuid()), empty, items) { IsEmpty = true };
      emptyItemView.SetFrameSize(new CGSize(160, 4));
      empty.View = emptyItemView;
      empty.Tag = 0;
      return emptyItemView;
    }

    #region 鼠标正在移动的事件
    NSTrackingArea _trackingArea;
    /// <summary>
    /// Built lazily from the current Bounds, so clearing it makes the next read cover the view's
    /// new size.
    /// </summary>
    NSTrackingArea TrackingArea
    {
      get
      {
        if (_trackingArea == null)
        {

          _trackingArea = new NSTrackingArea(Bounds, (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.InVisibleRect), this, null);
        }
        return _trackingArea;
      }
      set { _trackingArea = value; }

    }

    /// <summary>
    /// Swaps the old area for one built from the current bounds; any exception is ignored.
    /// </summary>
    public override void UpdateTrackingAreas()
    {
      try
      {
        base.UpdateTrackingAreas();
        RemoveTrackingArea(TrackingArea);
        TrackingArea = null;
        AddTrackingArea(TrackingArea);
      }
      catch (Exception)
      {
      }
    }
    #endregion

    #region 鼠标事件需要
    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }

    public override void MouseUp(NSEvent theEvent)
    {
      if (_blnMouseDown)
      {
        _blnMouseDown = false;

        //判断是否要点击这一个菜单
        CGRect menuRect = this.Frame;
        CGPoint mousePoint = theEvent.LocationInWindow;

        // Vertical offset of this row: the rows after it times the row height. With 5 items, Tag 1
        // and height 24, this gives (5-1-1)*24 = 72. This holds only if each Tag equals the item's
        // index and all rows are the same height.
        nfloat menuHeigh = (nfloat)((((int)_menuItem.Menu.Count) - (int)_menuItem.Tag - 1) * menuRect.Height);

        if (mousePoint.X > menuRect.X &&
         mousePoint.X < menuRect.X + menuRect.Width &&
         mousePoint.Y - menuHeigh > menuRect.Y &&
         mousePoint.Y - menuHeigh < menuRect.Y + menuRect.Height)
        {
          // Every item whose Tag differs is switched Off and redrawn, so only one item stays
          // checked.
          foreach (NSMenuItem item in _menuItem.Menu.ItemArray())
          {

            if (item.Tag != _menuItem.Tag)
            {
              item.State = NSCellStateValue.Off;
              item.View.NeedsDisplay = true;
            }

          }

          _menuItem.State = NSCellStateValue.On;

          // Closes the menu as a normal click would.
          _menuItem.Menu.CancelTracking();
          NeedsDisplay = true;

          // Raised directly, because the menu item's State changed, not this view's _state.
          StateChanged?.Invoke(this, EventArgs.Empty);


        }
      }
    }

    public override void MouseDown(NSEvent theEvent)
    {
      _blnMouseDown = true;
    }


    //这一个就是判断鼠标进入事件
    public override void MouseMoved(NSEvent theEvent)
    {
      if (MenuItemViews != null)
      {
        //判断除了自己外，其他的都设置为不移动
        foreach (tbDeviceMenuItemView view in MenuItemViews)
        {
          // Rows are matched by Device equality, so the other rows lose their hover state.
          if (!view.Device.Equals(_device))
          {
            view.IsMouseEntered = false;
          }
        }
      }


      // Hover counts only more than 5 points inside each edge: for 160 by 24 bounds, x must lie
      // between 5 and 155 and y between 5 and 19.
      var mouseLocation = this.ConvertPointFromView(theEvent.LocationInWindow, null);

      var space = (nfloat)5;
      if (mouseLocation.Y > space && mouseLocation.Y < (this.Bounds.Height - space) && mouseLocation.X > space && mouseLocation.X < (this.Bounds.Width - space))
      {
        IsMouseEntered = true;
      }
      else
        IsMouseEntered = false;



      base.MouseMoved(theEvent);
    }

    //点击一个设备后，将所有的设置为非选中
    public void Reset()
    {
      if (this.MenuItemViews != null)
      {
        foreach (tbDeviceMenuItemView view in this.MenuItemViews)
        {
          view.IsMouseEntered = false;
        }
      }


    }

    /// <summary>
    /// Clears the hover state on each view with this device, then on this view itself.
    /// </summary>
    public override void MouseExited(NSEvent theEvent)
    {
      if (this.MenuItemViews != null)
      {
        foreach (tbDeviceMenuItemView view in this.MenuItemViews)
        {
          if (view.Device.Equals(this._device))
          {
            view.IsMouseEntered = false;
          }
        }
      }


      IsMouseEntered = false;
      base.MouseExited(theEvent);
    }
    #endregion

    /// <summary>
    /// Left-aligned and truncated at the tail, so a long name ends in an ellipsis; callers dispose
    /// the dictionary after use.
    /// </summary>
    NSMutableDictionary getTextAttrible(NSObject textColor, NSObject font)
    {
      var p = new NSMutableParagraphStyle();
      p.Alignment = NSTextAlignment.Left;
      p.LineBreakMode = NSLineBreakMode.TruncatingTail;
      NSMutableDictionary strAttr = new NSMutableDictionary();
      strAttr.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
      strAttr.SetValueForKey(font, NSStringAttributeKey.Font);
      strAttr.SetValueForKey(p, NSStringAttributeKey.ParagraphStyle);
      return strAttr;
    }

    /// <summary>
    /// Layout uses Frame for its size. The icon sits at ImageSplitWidth and is centered vertically.
    /// The text starts after the icon plus TextSplitWidth and keeps a 12-point right margin. For a
    /// 160 by 24 frame with a 16 by 16 icon and gaps of 12 and 10, the icon is drawn at (12,4) and
    /// the text at x 38 with width 110.
    /// </summary>
    public override void DrawRect(CGRect dirtyRect)
    {
      try
      {

      var rect = Frame;
      // This local shadows the property; while hovering it holds HoverTextColor.
      var TextColor = IsMouseEntered ? HoverTextColor : this.TextColor;

      //背景色
      if (IsMouseEntered && HoverBackgroundColor != null)
      {
        HoverBackgroundColor?.Set();
        NSBezierPath.FillRect(Bounds);
      }

      if (_device != null)
      {
        nfloat x = 0;
        nfloat drawSplitWidth = ImageSplitWidth;

        //画文本
        nfloat textHeight = 0;

        //画图部分
        nfloat imgW = 0, imgH = 0;
        var targetRect = CGRect.Empty;
        var fromRect = CGRect.Empty;
        var img = IsMouseEntered ? HoverImage : Image;
        if (img != null)
        {
          imgW = img.Size.Width;
          imgH = img.Size.Height;

          targetRect = new CGRect(ImageSplitWidth, (rect.Height - imgH) / 2, imgW, imgH).ToInt();
          fromRect = new CGRect(0,
                                0,
                                img.Size.Width ,
                                img.Size.Height);
          img.Draw(targetRect, fromRect, NSCompositingOperation.SourceOver, 1.0f);
        }

        drawSplitWidth += (imgW + TextSplitWidth);

        textHeight = (nfloat)(0);
        nfloat textWidth = rect.Width - drawSplitWidth - 12;
        //根据字体计算出文字大小
        var str = new NSString(_device.Name);
        var attribute = getTextAttrible(TextColor, TextFont);

        textHeight = str.StringSize(attribute).Height;
        // Centers the text vertically: 24 high with text 16 high gives y 4.
        x = (rect.Height - textHeight) / 2;

        targetRect = new CGRect(drawSplitWidth, x, textWidth, textHeight).ToInt();
        str.DrawString(targetRect, attribute);
        str.Dispose();
        attribute.Dispose();
      }
      }
      catch (Exception ex)
      {
        // Drawing errors are logged as a warning and the row is left partly drawn.
        Log.Warning(ex);
      }
    }

    /// <summary>
    /// Needed width is the text width plus twice (icon width + TextSplitWidth) plus
    /// ImageSplitWidth: text 100, icon 16 and gaps 12/10 give 100 + 52 + 12 = 164. It measures with
    /// the non-hover font color and image. If anything throws, it returns 160.
    /// </summary>
    public nfloat TextLength
    {
      get
      {
        nfloat ret = 160;
        try
        {
          var str = new NSString(_device.Name);
          var attribute = getTextAttrible(TextColor, TextFont);
          var size = str.StringSize(attribute);

          var imgW = this.Image == null ? 0 : this.Image.Size.Width;
          str.Dispose();
          attribute.Dispose();
          ret = size.Width + (imgW + TextSplitWidth) * 2 + ImageSplitWidth;
        }
        catch (Exception exp)
        {
          Log.Warning(exp, "TextLength");
        }
        return ret;
      }
    }

    /// <summary>
    /// Clears the list instance itself, so every view sharing it loses its entries too.
    /// </summary>
    public void Dispose()
    {
      base.Dispose();
      if (MenuItemViews != null)
      {
        MenuItemViews.Clear();
        MenuItemViews = null;

      }
    }

  }
}
