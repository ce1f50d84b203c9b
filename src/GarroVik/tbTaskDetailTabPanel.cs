/*
 * Draws a row of tab headers above a shared body area and outlines whichever tab has focus.
 * AddTabItem numbers the items in the order they are added. DrawRect then lays out each item's
 * rectangles, draws the header border, draws the unfocused tabs and finally draws the focused tab
 * with its shadow and outline. SelectItem changes the focus, requests a redraw and raises
 * TabItemSelecteChanged. The item list is created only by AddTabItem, so it must be called before
 * SelectItem or SelectedIndex; in DrawRect the resulting exception is caught and logged instead.
 */
using System;
using System.Linq;

using Foundation;
using AppKit;
using CoreGraphics;
using System.Collections.Generic;

namespace GarroVik
{
    [Register("tbTaskDetailTabPanel")]
    public class tbTaskDetailTabPanel : NSView
    {
        //tabpanel 分割线的宽度
        const float _splitWidth = 15;
        //header与body之间分割线的宽度
        const float _splitHeader = 10;

        /// <summary>
        /// Has no default, so it is 0 unless set before the first draw. Tab heights are derived as
        /// TabHeaderHeight - _splitWidth.
        /// </summary>
        public float TabHeaderHeight { get; set; }
        List<tbTabPanelItem> _tabItems { get; set; }
        /// <summary>
        /// Holds the bounds used for the last layout. Rectangles are recomputed only when the
        /// bounds differ, so an item added after a draw keeps empty rectangles until the view is
        /// resized.
        /// </summary>
        CGRect _oldBound = CGRect.Empty;
        public tbTaskDetailTabPanel()
        {
        }

        public tbTaskDetailTabPanel(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// The item whose TabIndex equals index gets focus and all others lose it. If index matches
        /// no item, nothing is focused and SelectedIndex then returns -1. The event is raised even
        /// when the selection did not change.
        /// </summary>
        public void SelectItem(int index)
        {
            foreach (tbTabPanelItem item in _tabItems)
            {
                item.IsFocus = (item.TabIndex == index);
            }

            this.NeedsDisplay = true;

            if (TabItemSelecteChanged != null)
            {
                TabItemSelecteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 当前选择的Index
        /// </summary>
        /// <value>The index of the selected.</value>
        public int SelectedIndex
        {
            get
            {
                // Returns the TabIndex of the first focused item in list order.
                foreach (tbTabPanelItem item in _tabItems)
                {
                    if (item.IsFocus)
                    {
                        return item.TabIndex;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// 设置TabItem激活状态改变事件
        /// </summary>
        public EventHandler TabItemSelecteChanged;

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // The pool releases autoreleased objects created while drawing at the end of each
                // pass.
                using (new NSAutoreleasePool())
                {
                    //计算Tab区域
                    calculateTabRect();
                    //画TabHeader部分
                    drawTabHeaderRect();

                    //从右往左画
                    foreach (tbTabPanelItem item in _tabItems.Where(a => a.IsFocus == false).Reverse())
                    {
                        drawTabItem(item);
                    }

                    foreach (tbTabPanelItem item in _tabItems.Where(a => a.IsFocus == true))
                    {
                        drawTabItem(item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbTaskDetailTabPanel.DrawRect");
            }
        }

        /// <summary>
        /// Splits the width minus both 15-point margins evenly across the tabs, and the last tab
        /// takes the remainder. The cast to int truncates, and int divided by int Count is integer
        /// division. For example, Width 331 with 3 tabs gives 301 / 3 = 100, so the X values are
        /// 15, 115 and 215, and the last tab's width is 331 - 30 - 200 = 101. A Count of 0 throws
        /// DivideByZeroException.
        /// </summary>
        private void calculateTabRect()
        {

            if (!_oldBound.Equals(this.Bounds))
            {
                _oldBound = this.Bounds;
                //头部区域
                //除去两侧的宽度
                float tabHeaderWidth = (int)(this.Bounds.Width - 30) / _tabItems.Count; //第一列前加两个分割线宽度
                for (int i = 0; i < _tabItems.Count; i++)
                {
                    tbTabPanelItem item = _tabItems[i];

                    if (i == _tabItems.Count - 1)
                    {
                        // Positions use item.TabIndex rather than i. The two match because
                        // AddTabItem assigns TabIndex as the list position.
                        item.TabRect = new CGRect(_splitWidth + (item.TabIndex * tabHeaderWidth), this.Bounds.Height - this.TabHeaderHeight, this.Bounds.Width - 30 - item.TabIndex * tabHeaderWidth, TabHeaderHeight - _splitWidth);
                    }
                    else
                    {
                        item.TabRect = new CGRect(_splitWidth + (item.TabIndex * tabHeaderWidth), this.Bounds.Height - this.TabHeaderHeight, tabHeaderWidth, TabHeaderHeight - _splitWidth);
                    }

                    // The body height leaves room for the header and the two gaps. For example,
                    // Height 400 with TabHeaderHeight 50 gives 400 - 50 - 15 - 10 = 325.
                    item.TabBodyHeight = (float)this.Bounds.Height - this.TabHeaderHeight - _splitWidth - _splitHeader;
                    item.TabBodyWidth = (float)this.Bounds.Width - 30;
                }
            }
        }

        /// <summary>
        /// The border rectangle sits 2 points lower than the tab rectangles but has the same height
        /// and the full width between the margins.
        /// </summary>
        private void drawTabHeaderRect()
        {
            //tabItem区域
            float rectBorderY = (float)this.Bounds.Height - this.TabHeaderHeight - 2;
            CGRect rectBorder = new CGRect(_splitWidth, rectBorderY, this.Bounds.Width - 30, TabHeaderHeight - _splitWidth);

            ThemeColor.LineColor.Set();
            NSBezierPath.StrokeRect(rectBorder);

            ThemeColor.White.Set();
            // The fill is drawn after the stroke on the same rectangle, so it covers the inner
            // half of the stroked line.
            NSBezierPath.FillRect(rectBorder);
        }

        /// <summary>
        /// 设置tabpanel item
        /// </summary>
        public void AddTabItem(tbTabPanelItem tabItem)
        {
            if (null == _tabItems)
            {
                _tabItems = new List<tbTabPanelItem>();
            }

            // TabIndex is overwritten with the current count, so the indices run 0..n-1 in add
            // order.
            tabItem.TabIndex = _tabItems.Count;

            _tabItems.Add(tabItem);
        }

        /// <summary>
        /// 绘制边框
        /// </summary>
        /// <param name="tabItem">Tab item.</param>
        private void drawShadow(tbTabPanelItem tabItem)
        {
            //Tab部分高度
            float tabHeight = tabItem.TabBodyHeight + _splitWidth;
            float Y = (float)tabItem.TabRect.Y;

            NSImage image = NSImageExtension.LocalImage("pic_macshadow.png");
            CGRect fromRect = CGRect.Empty;
            CGRect toRect = CGRect.Empty;

            //左下角
            if (tabItem.TabIndex != 0)
            {
                fromRect = new CGRect(0, image.Size.Height - 30, 30, 30);
                toRect = new CGRect(5, Y - 30, 30, 30);
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);
            }

            //左边
            if (tabItem.TabIndex == 0)
            {
                fromRect = new CGRect(0, 30, _splitHeader, 100);
                toRect = new CGRect(5, 30, _splitHeader, tabHeight - _splitHeader);
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);
            }
            else
            {
                fromRect = new CGRect(0, 30, _splitHeader, 100);
                toRect = new CGRect(5, 30, _splitHeader, Y - 60);
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);
            }

            //左上角
            fromRect = new CGRect(0, 0, 30, 30);
            toRect = new CGRect(5, 0, 30, 30);
            image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);

            //上面
            fromRect = new CGRect(30, image.Size.Height - 30, image.Size.Width - 60, 30);
            toRect = new CGRect(35, Y - 30, tabItem.TabRect.X - 60, 30);
            image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);

            fromRect = new CGRect(30, 0, image.Size.Width - 60, 15);
            toRect = new CGRect(35, 0, this.Bounds.Width - 30 - 40, 15);
            image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);

            //右上角
            fromRect = new CGRect(image.Size.Width - 30, 0, 30, 30);
            toRect = new CGRect(this.Bounds.Width - 30 - 5, 0, 30, 30);
            image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);

            //右边
            if (tabItem.TabIndex == _tabItems.Count - 1)
            {
                fromRect = new CGRect(image.Size.Width - 10, 30, 10, 100);
                toRect = new CGRect(this.Bounds.Width - _splitWidth, 30, 10, this.Bounds.Height - 60);
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);
            }
            else
            {
                fromRect = new CGRect(image.Size.Width - 10, 30, 10, 100);
                toRect = new CGRect(this.Bounds.Width - _splitWidth, 30, 10, Y - 60);
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);
            }

            //右下角
            if (tabItem.TabIndex != _tabItems.Count - 1)
            {
                fromRect = new CGRect(image.Size.Width - 30, image.Size.Height - 30, 30, 30);
                toRect = new CGRect(this.Bounds.Width - 30 - 5, Y - 30, 30, 30);
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);

                fromRect = new CGRect(30, image.Size.Height - 30, image.Size.Width - 60, 30);
                toRect = new CGRect(tabItem.TabRect.MaxX() + 25, Y - 30, tabItem.TabBodyWidth - (tabItem.TabIndex + 1) * tabItem.TabRect.Width - 30, 30);
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);

                fromRect = new CGRect(image.Size.Width - 15, 30, 15, TabHeaderHeight - 30);
                toRect = new CGRect(tabItem.TabRect.X + tabItem.TabRect.Width - 5, tabHeight + 20, 15, TabHeaderHeight - 40);
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);
            }

            fromRect = new CGRect(0, 30, _splitWidth, TabHeaderHeight - 30);
            toRect = new CGRect(tabItem.TabRect.X - 10, tabHeight + 20, 15, TabHeaderHeight - 40);
            image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);

            fromRect = new CGRect(30, image.Size.Height - 10, _splitWidth, 10);
            toRect = new CGRect(tabItem.TabRect.X + 20, Bounds.Height - _splitWidth, tabItem.TabRect.Width - 40, 10);
            image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);

            fromRect = new CGRect(0, image.Size.Height - 25, 30, 25);
            toRect = new CGRect(tabItem.TabRect.X - 10, Bounds.Height - 30, 30, 25);
            image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);

            fromRect = new CGRect(image.Size.Width - 30, image.Size.Height - 25, 30, 25);

            if (tabItem.TabIndex == _tabItems.Count - 1)
            {
                toRect = new CGRect(tabItem.TabRect.X + tabItem.TabRect.Width - 20, Bounds.Height - 30, 30, 25);
            }
            else
            {
                toRect = new CGRect(tabItem.TabRect.X + tabItem.TabRect.Width - 20, Bounds.Height - 30, 30, 25);
            }

            image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);
            // The shadow image is disposed before the variable is reused for the angle images.
            image.Dispose();

            // The left angle is drawn only when a tab exists to the left, and the right angle only
            // when one exists to the right.
            if (tabItem.TabIndex != 0)
            {
                image = NSImageExtension.LocalImage("pic_angle_left.png");
                fromRect = new CGRect(CGPoint.Empty, image.Size);
                toRect = new CGRect(tabItem.TabRect.X - 25, Y - _splitHeader, 25, 20).ToInt();
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);
                image.Dispose();
            }

            if (tabItem.TabIndex != _tabItems.Count - 1)
            {
                image = NSImageExtension.LocalImage("pic_angle_right.png");
                fromRect = new CGRect(CGPoint.Empty, image.Size);
                toRect = new CGRect(tabItem.TabRect.X + tabItem.TabRect.Width, Y - _splitHeader, 25, 20);
                image.Draw(toRect, fromRect, NSCompositingOperation.SourceAtop, 1, true, null);
                image.Dispose();
            }
        }

        /// <summary>
        /// 画Tab
        /// </summary>
        /// <param name="tabItem">Tab item.</param>
        private void drawTabItem(tbTabPanelItem tabItem)
        {
            //当前tab和TabHeader分割线
            if (tabItem.IsFocus)
            {
                drawShadow(tabItem);
                drawRectLine(tabItem);
                return;
            }

            //右边
            if (tabItem.TabIndex != _tabItems.Count - 1)
            {
                CGRect rect = new CGRect(tabItem.TabRect.X + tabItem.TabRect.Width, tabItem.TabRect.Y + _splitWidth - 2, 1, tabItem.TabRect.Height - 30);
                ThemeColor.LineColor.Set();
                NSBezierPath.FillRect(rect);
            }
        }

        /// <summary>
        /// 画boder
        /// </summary>
        /// <param name="tabItem">Tab item.</param>
        private void drawRectLine(tbTabPanelItem tabItem)
        {
            //Tab部分高度
            float tabHeight = tabItem.TabBodyHeight + _splitWidth;

            NSBezierPath path = new NSBezierPath();
            path.LineWidth = 1;

            //当前Tab 加分割线
            path.MoveTo(new CGPoint(_splitWidth, _splitWidth));
            path.LineTo(new CGPoint(_splitWidth, tabHeight));

            //小于第一个
            if (tabItem.TabIndex == 0)
            {
                path.LineTo(new CGPoint(_splitWidth, tabHeight));
            }
            else
            {
                path.LineTo(new CGPoint(tabItem.TabRect.X - 14, tabHeight));
                // CurveTo takes the end point first. Both control points sit at (X, tabHeight),
                // which rounds the corner from (X - 14, tabHeight) to (X, tabHeight + 14).
                CGPoint toControlPoint1 = new CGPoint(tabItem.TabRect.X, tabHeight);
                CGPoint toControlPoint2 = new CGPoint(tabItem.TabRect.X, tabHeight + 14);
                path.CurveTo(toControlPoint2, toControlPoint1, toControlPoint1);
            }

            //往下画
            if (tabItem.TabIndex == 0)
            {
                path.LineTo(new CGPoint(_splitWidth, Bounds.Height - _splitWidth));

            }
            else
            {
                path.LineTo(new CGPoint(tabItem.TabRect.X, tabItem.TabRect.MaxY()));
            }

            //大于最后一个
            if (tabItem.TabIndex != _tabItems.Count - 1)
            {
                path.LineTo(new CGPoint(tabItem.TabRect.MaxX(), tabItem.TabRect.MaxY()));
                path.LineTo(new CGPoint(tabItem.TabRect.MaxX(), tabHeight + 14));

                CGPoint toControlPoint1 = new CGPoint(tabItem.TabRect.MaxX(), tabHeight);
                CGPoint toControlPoint2 = new CGPoint(tabItem.TabRect.MaxX() + 14, tabHeight);
                // This mirrors the left curve: from (MaxX, tabHeight + 14) to (MaxX + 14,
                // tabHeight), and then along to the right margin.
                path.CurveTo(toControlPoint2, toControlPoint1, toControlPoint1);

                path.LineTo(new CGPoint(Bounds.Width - _splitWidth, tabHeight));
            }
            else
            {
                // For the last tab, the right side of the tab and of the body are one straight
                // line.
                path.LineTo(new CGPoint(Bounds.Width - _splitWidth, Bounds.Height - _splitWidth));
            }

            path.LineTo(new CGPoint(Bounds.Width - _splitWidth, _splitWidth));
            path.LineTo(new CGPoint(_splitWidth, _splitWidth));
            path.ClosePath();

            ThemeColor.LineColor.Set();
            path.Stroke();

            // The clip stays in effect for the rest of this DrawRect pass, so the focus bar below
            // is clipped to the outline. Nothing else follows it, because the focused item is
            // drawn last.
            path.WindingRule = NSWindingRule.EvenOdd;
            path.AddClip();

            ThemeColor.White.Set();
            path.Fill();

            path.Dispose();

            // CGRect.Bottom is Y + Height here, so the bar is the 4-point strip at that end of the
            // tab rectangle.
            CGRect tabFocusRect = new CGRect(tabItem.TabRect.X, tabItem.TabRect.Bottom - 4, tabItem.TabRect.Width, 4);
            tabItem.SelectedColor.Set();
            NSBezierPath.FillRect(tabFocusRect);
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
