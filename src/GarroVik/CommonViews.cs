/*
 * Holds AppKit views for a menu bar app: a translucent rounded black overlay with centered text,
 * an opaque view, the status bar item view, a drop-aware image view and a button that ignores
 * clicks. StatusItemView is the central piece: it draws the menu bar icon and keeps its highlight
 * state in step with a MenubarPanelController stored on the AppDelegate, creating that controller
 * on first use. Clicks and drags change the highlight, and the highlight opens or closes the panel
 * through SetHasActivePanel. The socket must be set on the view before the controller is first
 * fetched, because the controller is built with it.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace GarroVik
{
    /// <summary>
    /// Fills its bounds with 60% opaque black in a rounded rectangle with a 4-point corner radius,
    /// then draws DisplayText centered on top.
    /// </summary>
    [Register("IsOpaqueBlackView")]
    public class IsOpaqueBlackView : NSView
    {
        public string DisplayText { get; set; }
        public NSColor DisplayTextColor { get; set; }
        /// <summary>
        /// Attribute cache built lazily in DrawRect; null means the next draw rebuilds it.
        /// </summary>
        private NSMutableDictionary _textAttr;
        private NSFont _font;
        public NSFont Font
        {
            get { return _font; }
            // Clearing the cache makes the next DrawRect rebuild the attributes with the new font.
            set { _font = value; _textAttr = null; }
        }

        public IsOpaqueBlackView()
        {

        }

        public IsOpaqueBlackView(IntPtr handle) : base(handle)
        {
        }

        [Export("awakeFromNib")]
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // These defaults are applied only when the view is loaded from a nib, not by the
            // parameterless constructor.
            DisplayTextColor = ThemeColor.White;
            DisplayText = "";
        }

        /// <summary>
        /// Falls back to a 16-point ThemeFont system font when Font is unset; assigning through the
        /// property also nulls _textAttr, but DrawRect stores the returned dictionary right after,
        /// so the cache still ends up filled. If an exception occurs, the keys set so far are
        /// returned.
        /// </summary>
        private NSMutableDictionary getTextAttrible()
        {
            NSMutableDictionary retDict = new NSMutableDictionary();
            try
            {
                if (Font == null)
                {
                    Font = ThemeFont.SystemFontOfSize(16);
                }
                retDict.SetValueForKey(DisplayTextColor, NSStringAttributeKey.ForegroundColor);
                retDict.SetValueForKey(Font, NSStringAttributeKey.Font);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "IsOpaqueBlackView.getTextAttrible");
            }
            return retDict;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                using (new NSAutoreleasePool())
                {
                    var bounds = this.Bounds;
                    // Set makes this the current fill color that the following Fill uses.
                    NSColor.FromDeviceRgba(0f, 0f, 0f, .6f).Set();
                    var bzRect = NSBezierPath.FromRoundedRect(bounds, 4f, 4f);
                    bzRect.Fill();
                    bzRect.Dispose();
                    if (DisplayText.IsNotEmpty())
                    {
                        using (var nsStr = new NSString(DisplayText))
                        {
                            if (null == _textAttr)
                                _textAttr = getTextAttrible();
                            CGSize strSz = nsStr.StringSize(_textAttr).ToSize();
                            // Centers the text: a 200x40 view with 80x20 text gives the point (60,
                            // 10), measured from the bottom-left as AppKit does.
                            CGPoint drawPoint = new CGPoint((bounds.Width - strSz.Width) / 2, (bounds.Height - strSz.Height) / 2).ToInt();
                            nsStr.DrawString(drawPoint, _textAttr);
                        }
                    }
                }
            } catch (Exception) {
            }
        }
    }

    [Register("IsOpaqueView")]
    public class IsOpaqueView : NSView
    {
        public IsOpaqueView()
        {
        }

        public IsOpaqueView(IntPtr handle):base(handle)
        {
        }

        [Export("awakeFromNib")]
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }

        /// <summary>
        /// Reporting opaque tells AppKit this view covers its whole bounds, so views behind it are
        /// not drawn first.
        /// </summary>
        public override bool IsOpaque
        {
            get
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Draws the status bar icon and acts as the toggle for the menubar panel; its highlight flag
    /// is what the panel controller is told about.
    /// </summary>
    public class StatusItemView : NSView
    {
        public bool IsDispose { get; set; }

        private NSStatusItem _statusItem;
        private bool _isHighlighted;
        private NSImage _statusImage;
        private NSImage _alternateImage;

        /// <summary>
        /// Creates the controller on first access and stores it on the app delegate, so all later
        /// accesses, from any instance, reuse that one controller; it is built with this view and
        /// the current _airSocket.
        /// </summary>
        private MenubarPanelController MenubarPanelController
        {
            get
            {
                var tempMenubarPanelController = (NSApplication.SharedApplication.Delegate as AppDelegate).MenubarPanelController;
                if (tempMenubarPanelController == null)
                {
                    tempMenubarPanelController = new MenubarPanelController(this, _airSocket);
                    (NSApplication.SharedApplication.Delegate as AppDelegate).MenubarPanelController = tempMenubarPanelController;
                }
                return tempMenubarPanelController;
            }
        }

        public StatusItemView()
        {
        }

        AirSocket _airSocket;
        public ShowLoginController ShowLoginWindow;

        public StatusItemView(NSStatusItem statusItem, AirSocket socket)
        {
            _airSocket = socket;
            _statusItem = statusItem;
            // _airSocket is assigned before this access, so a controller created here receives the
            // socket; this also registers this view with the controller.
            MenubarPanelController.StatusItemView = this;
        }

        public NSStatusItem StatusItem
        {
            get
            {
                return _statusItem;
            }

            set
            {
                _statusItem = value;
            }
        }

        /// <summary>
        /// Keeps the frame's size but replaces its origin with the position converted to screen
        /// coordinates through the window.
        /// </summary>
        public CGRect globalRect
        {
            get
            {
                var screenRect = Frame;

                var pt = this.Window.ConvertRectToScreen(screenRect).Location;

                screenRect.X = pt.X;
                screenRect.Y = pt.Y;

                return screenRect;
            }
        }

        /// <summary>
        /// Uses the screen the window is on, falling back to the first screen when the window has
        /// none.
        /// </summary>
        public CGRect StatusViewRectOfScreen
        {
            get
            {
                if (this.Window.Screen != null)
                {
                    return this.Window.Screen.Frame;
                }

                return NSScreen.Screens[0].Frame;
            }
        }

        private bool _hasDisturb;
        public bool HasDisturb
        {
            set
            {
                _hasDisturb = value;
                // Setting the value only stores it and requests a redraw.
                NeedsDisplay = true;
            }
        }

        #region NSDraggingDestination

        /// <summary>
        /// Highlights only on the first entry; it writes _isHighlighted directly and calls
        /// SetHasActivePanel with true, unlike the IsHighlighted setter, which passes false.
        /// </summary>
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            if (!_isHighlighted)
            {
                _isHighlighted = true;
                MenubarPanelController.SetHasActivePanel(_isHighlighted, true);
                NeedsDisplay = true;
            }

            return base.DraggingEntered(sender);
        }
       
        #endregion

        #region Mouse tracking

        /// <summary>
        /// A click closes any login window and then toggles the highlight, and so the panel, unless
        /// the controller is in sheet mode or the socket reports itself invalid.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            try
            {
                if (!MenubarPanelController.IsSheetMode)
                {
                    if (ShowLoginWindow != null)
                    {
                        ShowLoginWindow.Close();
                        ShowLoginWindow = null;
                    }

                    if (_airSocket.Invalid())
                        return;
                    IsHighlighted = !IsHighlighted;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "StatusItemView.MouseDown");
            }
        }

        /// <summary>
        /// Dispatches on the menu item's MenuKey; unknown keys are ignored.
        /// </summary>
        void statusItemMenuClick(object sender, EventArgs e)
        {
            var key = ((tbNSMenuItem)sender).MenuKey;
            switch (key)
            {
                case "changeaccount":
                    {
                        AirSocket.ShareInstance.OnCallbackForSwitchAccount();
                        break;
                    }
                case "exit":
                    {
                        // Sends an unbind for this device and session token, which is null when
                        // there is no user, before the app exits.
                        if (_airSocket != null)
                            _airSocket.SendUnbindPC(_airSocket.DeviceID, _airSocket.User?.SessionToken);
                        AppDelegate.ShareDelegate.ExitApp();
                        break;
                    }
                default:
                    break;
            }
        }
        #endregion

        #region notification button
        /// <summary>
        /// Builds a new dictionary on each call, with centered paragraph alignment in addition to
        /// color and font.
        /// </summary>
        private NSMutableDictionary getNotifyTextAttrible(NSColor textColor, NSFont font)
        {
            NSMutableDictionary retDict = new NSMutableDictionary();

            var paraStyle = new NSMutableParagraphStyle();
            paraStyle.Alignment = NSTextAlignment.Center;

            retDict.SetValueForKey(textColor, NSStringAttributeKey.ForegroundColor);
            retDict.SetValueForKey(font, NSStringAttributeKey.Font);
            retDict.SetValueForKey(paraStyle, NSStringAttributeKey.ParagraphStyle);

            return retDict;
        }
        #endregion

        #region Drawing

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // Once IsDispose is set, every redraw is skipped and logged.
                if (IsDispose)
                {
                    Log.Information("StatusItemView->status bar is dispose");
                    return;
                }
                base.DrawRect(dirtyRect);

                //draw status item
                if (_statusItem != null)
                {
                    _statusItem.DrawStatusBarBackground(dirtyRect, IsHighlighted);
                }

                // color mode change
                bool isDarkMode = false;
                try
                {
                    // AppleInterfaceStyle is read from the global domain; when the key is absent,
                    // val is null and isDarkMode stays false.
                    var val = NSUserDefaults.StandardUserDefaults.PersistentDomainForName("NSGlobalDomain").ObjectForKey(new NSString("AppleInterfaceStyle"));
                    if (val != null)
                    {
                        isDarkMode = val.ToString().Compare("Dark");
                    }
                }
                catch(Exception error)
                {
                    Log.Warning(error, "GetDarkMode");
                }

                // The alternate image is used both while highlighted and in dark mode.
                NSImage statusImage = (IsHighlighted || isDarkMode) ? AlternateImage : Image;

                CGSize statseSz = statusImage.Size;
                CGRect bounds = Bounds;
                // Centers the icon with rounding: a 32x22 view with an 18x18 image gives (7, 2).
                float xx = (float)Math.Round((double)((bounds.Width - statseSz.Width) / 2));
                float yy = (float)Math.Round((double)((bounds.Height - statseSz.Height) / 2));
                CGPoint tlp = new CGPoint(xx, yy);
                if (statusImage.IsValid)
                {
                    // CGRect.Empty as the source rectangle draws the whole image at full opacity.
                    statusImage.Draw(tlp, CGRect.Empty, NSCompositingOperation.SourceOver, 1f);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "StatusItemView.DrawRect");
            }
        }
        #endregion

        #region Properties

        public NSImage Image
        {
            get
            {
                return _statusImage;
            }
            set
            {
                if (_statusImage != value)
                {
                    _statusImage = value;
                    // Only a view that is not highlighted is redrawn here.
                    if (!IsHighlighted)
                    {
                        NeedsDisplay = true;
                    }

                    if (_statusImage != null && _statusItem != null)
                    {
                        // The status item is kept at least 32 points wide: a 20-point image gives
                        // 32, a 40-point image gives 40. The width changes only when both the
                        // image and the item exist.
                        if (_statusImage.Size.Width < 32)
                        {
                            _statusItem.Length = 32;
                        }else
                        {
                            _statusItem.Length = _statusImage.Size.Width;
                        }
                        
                    }
                }
            }
        }

        public NSImage AlternateImage
        {
            get
            {
                return _alternateImage;
            }
            set
            {
                if (_alternateImage != value)
                {
                    _alternateImage = value;
                    // Redraw is requested only when highlighted.
                    if (IsHighlighted)
                    {
                        NeedsDisplay = true;
                    }
                }
            }
        }

        public bool IsHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    // Only a real change notifies the controller, passing false as the second
                    // argument, and redraws.
                    MenubarPanelController.SetHasActivePanel(_isHighlighted, false);
                    NeedsDisplay = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Changes the highlight without telling the panel controller, so the panel is neither
        /// opened nor closed.
        /// </summary>
        public void setHighlighted(bool highlighted)
        {
            _isHighlighted = highlighted;
            NeedsDisplay = true;
        }
    }

    [Register("TBBackgroundImageView")]
    public class TBBackgroundImageView : NSImageView
    {
        /// <summary>
        /// Raised with the NSDraggingInfo as sender each time a drag enters, before base handling.
        /// </summary>
        public EventHandler OnDragFile;

        public TBBackgroundImageView()
        {
        }

        public TBBackgroundImageView(IntPtr handle)
            : base(handle)
        {
        }
       
        #region NSDraggingDestination

        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            OnDragFile?.Invoke(sender, EventArgs.Empty);
            return base.DraggingEntered(sender);
        }
        #endregion


    }

    [Register("tbNoActionButton")]
    public class tbNoActionButton : NSButton
    {
        /// <summary>
        /// Builds a borderless toggle-type button with its image left of a left-aligned title and
        /// no focus ring, and sets Identifier from identity.
        /// </summary>
        public tbNoActionButton(CGRect rect, NSImage image, string title, string identity)
        {
            Frame = rect;
            SetButtonType(NSButtonType.Toggle);
            Image = image;
            this.ImagePosition = NSCellImagePosition.ImageLeft;
            Bordered = false;
            Alignment = NSTextAlignment.Left;
            Title = title;
            this.Identifier = identity;
            this.FocusRingType = NSFocusRingType.None;
        }

        /// <summary>
        /// The empty override consumes clicks, so the button never toggles or sends its action.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
        }
    }
}
