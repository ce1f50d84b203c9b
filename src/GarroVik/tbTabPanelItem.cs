/*
 * Holds the state of one tab: its text and keys, the rectangles the panel computes for it, its
 * focus flag and its mouse hover and press flags. The two close-button flags raise NeedsDisplay
 * only when their value really changes, so a listener can redraw. The other properties are plain
 * storage and raise nothing. MouseExited clears the hover flags unless a press is still in
 * progress.
 */
using System;

using CoreGraphics;
using AppKit;

namespace GarroVik
{
    public class tbTabPanelItem
    {
        /// <summary>
        /// This is a public delegate field, not an event. Only the two close-button setters invoke
        /// it, always with EventArgs.Empty, and each checks it for null first.
        /// </summary>
        public EventHandler NeedsDisplay;
        private bool _MouseInCloseButton = false;
        private bool _MouseAtCloseButton = false;

        public string Text { get; set; }

        public string Key { get; set; }

        public string SecondKey { get; set; }

        public bool AllowsClose { get; set; }

        public int TabIndex { get; set; }

        public bool MouseEnter { get; set; }

        public bool MouseDown { get; set; }

        /// <summary>
        /// A hover flag survives the exit while its matching press flag is set. For example, if the
        /// close button is pressed and the pointer then leaves, MouseInCloseButton stays true.
        /// </summary>
        public void MouseExited()
        {
            if (this.MouseInCloseButton && !this.MouseDownCloseButton)
            {
                this.MouseInCloseButton = false;
            }

            if (!this.MouseDown && this.MouseEnter)
            {
                this.MouseEnter = false;
            }
        }

        public bool MouseInCloseButton
        {
            get
            {
                return _MouseInCloseButton;
            }
            set
            {
                // Setting the same value again returns without raising NeedsDisplay, so repeated
                // mouse-move updates do not trigger redraws.
                if (_MouseInCloseButton != value)
                {
                    _MouseInCloseButton = value;

                    if (this.NeedsDisplay != null)
                    {
                        this.NeedsDisplay(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool MouseDownCloseButton
        {
            get
            {
                return _MouseAtCloseButton;
            }
            set
            {
                if (_MouseAtCloseButton != value)
                {
                    _MouseAtCloseButton = value;

                    if (this.NeedsDisplay != null)
                    {
                        this.NeedsDisplay(this, EventArgs.Empty);
                    }
                }
            }
        }

        public bool IsFocus { get; set; }

        public CGRect TabRect { get; set; }

        public CGRect CloseRect { get; set; }

        public CGRect TitleRect { get; set; }

        public NSView View { get; set; }

        public CGRect VisibleRect { get; set; }

        public float TabBodyHeight { get; set; }

        public float TabBodyWidth { get; set; }

        public NSColor SelectedColor { get; set; }

        /// <summary>
        /// TitleRect, VisibleRect and SelectedColor keep their defaults here, so SelectedColor is
        /// null. The panel calls Set on it for the focused tab, so it must be assigned before that
        /// tab is drawn.
        /// </summary>
        public tbTabPanelItem()
        {
            Text = "";
            Key = "";
            SecondKey = "";
            AllowsClose = false;
            MouseEnter = false;
            IsFocus = false;
            View = null;
            TabRect = CGRect.Empty;
            CloseRect = CGRect.Empty;
        }
    }
}
