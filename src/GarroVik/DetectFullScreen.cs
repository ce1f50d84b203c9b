/*
 * Keeps an invisible, click-through window that joins every ordinary space, and treats its absence
 * from the active space as a sign that a full-screen app space is showing. The result is stored in
 * AirConfig.ShareInstance.IsOnFullScreenAppSpace. Every constructor collapses the frame to empty.
 * AwakeFromNib resets the flag to false, then recomputes it once when the application finishes
 * launching and again on each active-space change.
 */
using System;
using System.Linq;
using CoreGraphics;

using Foundation;
using AppKit;
using ObjCRuntime;

namespace GarroVik
{
    [Register ("DetectFullScreen")]
    public class DetectFullScreen : tbNSWindow
    {
        #region Constructors

        public DetectFullScreen ():base()
        {
            Initialize ();
        }
        
        // Called when created from unmanaged code
        public DetectFullScreen (IntPtr handle) : base (handle)
        {
            Initialize ();
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public DetectFullScreen (NSCoder coder) : base (coder)
        {
            Initialize ();
        }
        
        // Shared initialization code
        void Initialize ()
        {
            // An empty frame means the window covers no screen area, so together with zero alpha
            // and ignored mouse events nothing is visible or hit.
            SetFrame (CGRect.Empty, false);
        }
        #endregion

        public override nfloat AlphaValue {
            get {
                // Only the getter is overridden, so the window always reports full transparency
                // whatever a setter stored.
                return 0.0f;
            }
        }

        public override bool CanBecomeKeyWindow {
            get {
                return false;
            }
        }

        public override bool IgnoresMouseEvents {
            get {
                return true;
            }
        }

        public override NSWindowLevel Level {
            get {
                return NSWindowLevel.ScreenSaver;
            }
        }

        public override NSWindowCollectionBehavior CollectionBehavior {
            get {
                // Joining all ordinary spaces, but not full-screen ones, lets IsOnActiveSpace
                // change only when a full-screen space becomes active.
                return NSWindowCollectionBehavior.CanJoinAllSpaces;
            }
        }

        private void updateFullScreenStatus() {
            // Per the behaviour below, the window is off the active space only when a full-screen
            // space is active. The shared flag is written only when the value actually changes.
            bool isFullScreenStatus = !IsOnActiveSpace;
            if(isFullScreenStatus == AirConfig.ShareInstance.IsOnFullScreenAppSpace) return;
            AirConfig.ShareInstance.IsOnFullScreenAppSpace = isFullScreenStatus;
        }

        private void showNotification(string msg) {
            // Builds a notification titled "Full Screen" with the given text and hands it to the
            // default user notification center for delivery.
            NSUserNotification notification = new NSUserNotification();
            notification.Title = "Full Screen";
            notification.InformativeText = msg;
            notification.SoundName = String.Empty;
            NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification (notification);
        }

        public override void AwakeFromNib () {
            base.AwakeFromNib ();

            // Resetting before the observers exist gives the first comparison a known baseline:
            // starting on an ordinary space leaves the flag false without a second write.
            AirConfig.ShareInstance.IsOnFullScreenAppSpace = false;

            NSNotificationCenter.DefaultCenter.AddObserver (NSApplication.DidFinishLaunchingNotification, notify => {
                updateFullScreenStatus();
            });

            // Space changes are posted on the workspace's own notification center, not on
            // NSNotificationCenter.DefaultCenter used for the launch notification above.
            NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver (NSWorkspace.ActiveSpaceDidChangeNotification, notify => {
                updateFullScreenStatus();                
            });
        }
    }
}
