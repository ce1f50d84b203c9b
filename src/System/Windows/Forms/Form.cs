/*
 * Provides a Form base on AppKit that caches window position, size and top-most state, and pushes
 * them to the hosting NSWindow once one is attached. The setters always update the cached fields
 * and touch this.Window only when it is non-null. Values set before a window exists are therefore
 * kept but not applied by this code. ApplicationExtend maps an NSWindow back to its form view,
 * which Application.OpenForms relies on.
 */
using System;
using System.Drawing;
using AppKit;
using ObjCRuntime;
using Foundation;
using CoreGraphics;

namespace System.Windows.Forms
{
    public static class ApplicationExtend
    {
        /// <summary>
        /// Checks the first subview of the content view's superview. IsSubclassOf is false for an
        /// exact Form instance, so only derived form types are returned; otherwise the content view
        /// itself is returned.
        /// </summary>
        public static NSView GetForm(this NSWindow win)
        {
            NSView win_content = win.ContentView;

            NSView[] _arrSub = win_content.Superview.Subviews;
            if (_arrSub[0].GetType().IsSubclassOf(typeof(Form))) {
                return _arrSub[0];
            }

            return win_content;
        }
    }

    public class Form : Control
    {        
        private NSImage mIcon;
        private readonly CreateParams mCreateParams;
        protected CGPoint mLocationForWindow;
        protected CGSize mSizeForWindow;

        //top most
        protected bool mTopMost;
        protected NSWindowLevel mLastWindowLevel;

        #region OC API
        /// <summary>
        /// All three constructors reset the cached location and size to empty before calling
        /// Initialize.
        /// </summary>
        public Form(IntPtr handle) : base(handle) 
        {
            mLocationForWindow = CGPoint.Empty;
            mSizeForWindow = CGSize.Empty;

            Initialize();
        }

        [Export("initWithCoder:")]
        public Form(NSCoder coder) : base(coder) 
        {
            mLocationForWindow = CGPoint.Empty;
            mSizeForWindow = CGSize.Empty;

            Initialize();
        }

        [Export("init")]
        public Form() 
        {
            mLocationForWindow = CGPoint.Empty;
            mSizeForWindow = CGSize.Empty;

            Initialize();
        }

        private void Initialize() {
        }
        #endregion

        #region normal form attribute
        /// <summary>
        /// Gets or sets the icon for the form.
        /// </summary>
        public virtual NSImage Icon {
            get { return mIcon; }
            set { mIcon = value; }
        }

        /// <summary>
        /// When overridden in a derived class, gets the required creation parameters when the control handle is created.
        /// </summary>
        protected virtual CreateParams CreateParams => mCreateParams;
        #endregion

        #region window attribute
        public CGPoint LocationForWindow {
            get { return mLocationForWindow; }
            set {
                mLocationForWindow = value;
                if (this.Window != null) {
                    // Moves the window's frame origin without resizing it.
                    this.Window.SetFrameOrigin(value);
                }
            }
        }

        public CGSize SizeForWindow {
            get { return mSizeForWindow; }
            set {
                mSizeForWindow = value;
                if (this.Window != null) {
                    CGRect srcRect = this.Window.Frame;
                    // Keeps the current frame's Left and Top and replaces only the width and
                    // height. The true argument asks AppKit to redisplay the window.
                    this.Window.SetFrame(new CGRect(srcRect.Left, srcRect.Top, value.Width, value.Height), true);
                }
            }
        }
        #endregion

        #region window function
        public void Show(object owner = null) {
        }

        protected virtual void WndProc(ref Message m) {
        }
        #endregion

        #region window event
        protected virtual void OnClosed(EventArgs e) {
        }
        #endregion

        #region helper function
        protected virtual void SetVisibleCore(bool value) {
        }

        public virtual void Hide() {
        }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether the form should be displayed as the 
        /// top-most form of the application.
        /// </summary>
        public virtual bool TopMost
        {
            get {
                if (this.Window != null) {
                    // With a window, top-most is read back from the live level, so a level changed
                    // elsewhere is reflected. Without a window, the cached flag is returned.
                    return this.Window.Level == NSWindowLevel.Status;
                }
                return mTopMost;
            }
            set {
                mTopMost = value;
                if (this.Window != null) {
                    // The old level is saved only when leaving a non-Status level, so setting true
                    // twice does not overwrite it with Status. Setting false restores that saved
                    // level, or the enum's default value if true was never applied to a window.
                    if (value && this.Window.Level != NSWindowLevel.Status) {
                        mLastWindowLevel = this.Window.Level;
                    }                    

                    this.Window.Level = value ? NSWindowLevel.Status : mLastWindowLevel;
                }
            }
        }
    }
}
