/*
 * Secure text field that funnels mouse presses, key presses and releases, text changes and end of
 * editing into one Activated callback. Its arguments carry the event and an EventTypeEnum tag, and
 * the base handling always runs before the callback.
 */
using System;
using Foundation;
using AppKit;

namespace GarroVik
{
    [Register("ActionSecureTextField")]
    public class ActionSecureTextField : NSSecureTextField
    {
        /// <summary>
        /// A public delegate field rather than an event, so assigning with = replaces every
        /// existing handler.
        /// </summary>
        public EventHandler<tbNSEventArgs> Activated;
       
        #region Constructors
        public ActionSecureTextField(IntPtr handle) : base(handle)
        {
        }

        public ActionSecureTextField()
        {
        }

        #endregion

        #region Overrides

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);
            OnActivated(theEvent, EventTypeEnum.MouseDown);
        }

        /// <summary>
        /// Notification callbacks have no NSEvent, so null is passed as the event here and in
        /// DidEndEditing.
        /// </summary>
        public override void DidChange(NSNotification notification)
        {
            base.DidChange(notification);
            this.OnActivated(null, EventTypeEnum.DidChange);
        }

        private void OnActivated(NSEvent theEvent, EventTypeEnum eventType)
        {
            if (this.Activated != null)
            {
                this.Activated(this, new tbNSEventArgs(theEvent, eventType));
            }
        }

        public override void KeyDown(NSEvent theEvent)
        {
            base.KeyDown(theEvent);
            OnActivated(theEvent, EventTypeEnum.KeyDown);
        }

        public override void KeyUp(NSEvent theEvent)
        {
            base.KeyUp(theEvent);
            OnActivated(theEvent, EventTypeEnum.KeyUp);
        }

        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);
            OnActivated(null, EventTypeEnum.EndEditing);
        }
        #endregion
    }
}
