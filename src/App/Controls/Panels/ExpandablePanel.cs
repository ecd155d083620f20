/*
 * Draws a panel that switches between a collapsed strip and an expanded view, with a clickable
 * margin on the left or right edge. Changing ExpandSide, Expanded or MarginWidth recomputes two
 * rectangles and repaints: the margin hit area and the content area. In the expanded state it also
 * sets Padding so child controls keep clear of the margin. Clicks never set Expanded here; they
 * only raise the internal Expand or Collapse events, so the state changes only when code handling
 * those events sets it. Other left clicks and double clicks go to HandleMouseClick, and painting
 * is split between the OnPaintExpanded and OnPaintCollapsed hooks for subclasses.
 */
#region Using Directives

using PelreLia.Util;
using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

// ReSharper disable once CheckNamespace
namespace PelreLia.App.Controls.Panels
{
    // A Panel that can expanded and collapsed by clicking, providing different content in the expanded and collapsed states
    public class ExpandablePanel : Panel, IHighlightControl
    {
        #region Constructors

        public ExpandablePanel()
        {
        }

        #endregion

        #region Private Fields

        private ExpandSide expandSide;
        private bool expanded;
        /// <summary>
        /// Only stored here; a change is reported through OnMarkingChanged and a repaint.
        /// </summary>
        private bool marking;
        private Rectangle expandCollapseRect;
        private Rectangle contentRect;
        /// <summary>
        /// Location of the last mouse-up, kept because OnDoubleClick gets no coordinates; it is
        /// reset to (-1, -1) when the mouse leaves.
        /// </summary>
        private Point mouseClick;

        /// <summary>
        /// Default margin of 32 pixels; the MarginWidth setter never lets it drop below 16.
        /// </summary>
        private int marginWidth = 32;

        #endregion

        #region Public Properties

        public ExpandSide ExpandSide
        {
            get => expandSide;
            set
            {
                // The assignment inside the comparison always stores the new value, while the
                // rectangles and repaint are updated only when the value actually changed.
                if (expandSide != (expandSide = value))
                {
                    UpdateRectangles();
                    Invalidate();
                }
            }
        }

        public bool Expanded
        {
            get => expanded;
            set
            {
                // OnExpandedChanged runs after UpdateRectangles, so an override already sees the
                // new ContentRect and child visibility.
                if (expanded != (expanded = value))
                {
                    UpdateRectangles();

                    OnExpandedChanged();

                    Invalidate();
                }
            }
        }

        public int MarginWidth
        {
            get => marginWidth;
            set
            {
                // Clamped from below, so setting 10 stores 16, while 40 is kept as 40.
                int width = Math.Max(value, 16);

                if (marginWidth != (marginWidth = width))
                {
                    UpdateRectangles();
                    Invalidate();
                }
            }
        }

        public bool Marking
        {
            get => marking;
            set
            {
                if (marking != (marking = value))
                {
                    OnMarkingChanged();
                    Invalidate();
                }
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// While collapsed this rectangle has zero width.
        /// </summary>
        protected Rectangle ContentRect => contentRect;

        #endregion

        #region Private Methods

        private void UpdateRectangles()
        {
            // Both rectangles restart from the full client area on every call, so offsets from an
            // earlier state never carry over.
            expandCollapseRect = ClientRectangle;
            contentRect = ClientRectangle;

            if (Expanded)
            {
                // Example with a client width of 200 and a margin of 32: on the left side the
                // margin is X 0, width 32 and the content is X 32, width 168; on the right side
                // the content is X 0, width 168 and the margin starts at X 168.
                expandCollapseRect.Width = MarginWidth;
                contentRect.Width -= MarginWidth;

                if (ExpandSide == ExpandSide.Left)
                {
                    Padding = new Padding(MarginWidth, 0, 0, 0);
                    contentRect.X = MarginWidth;
                }
                else
                {
                    Padding = new Padding(0, 0, MarginWidth, 0);
                    expandCollapseRect.X = contentRect.Right;
                }
            }
            else
            {
                // When collapsed the margin rectangle keeps the whole client area, so a click
                // anywhere falls inside it.
                contentRect.X = MarginWidth;
                contentRect.Width = 0;
            }

            // Children are shown only while the panel is both expanded and visible, which is why
            // OnVisibleChanged also calls this.
            foreach (Control control in Controls)
                control.Visible = Expanded && Visible;
        }

        #endregion

        #region Overrides of ContainerControl

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);

            UpdateRectangles();
            // Scrolling is enabled only while expanded, and this is re-applied on every resize.
            AutoScroll = Expanded;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            
            UpdateRectangles();
        }

        #endregion

        #region Overrides of Control

        protected override void OnMouseLeave(EventArgs e)
        {
            mouseClick = new Point(-1, -1);
            base.OnMouseLeave(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            // Reuses the position recorded by OnMouseUp; after the mouse has left, this is (-1,
            // -1).
            HandleMouseClick(mouseClick.X, mouseClick.Y, true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            mouseClick = e.Location;

            base.OnMouseUp(e);

            // Only the left button drives expand, collapse or click handling; other buttons stop
            // after the base handler.
            if (e.Button != MouseButtons.Left)
                return;

            // In the collapsed state any left click asks to expand, whatever its position.
            if (!Expanded)
            {
                OnExpand();
                return;
            }

            // A left click on the margin asks to collapse; any other left click reaches
            // HandleMouseClick.
            if (expandCollapseRect.Contains(e.Location))
            {
                OnCollapse();
                return;
            }

            HandleMouseClick(e.X, e.Y, false);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            g.Clear(BackColor);

            // Glyph height is 65% of the margin, so a 32-pixel margin gives a glyph of about 20.8
            // pixels.
            Font iconFont = new Font(Fonts.FontAwesome, MarginWidth * 0.65f, FontStyle.Regular,
                                     GraphicsUnit.Pixel);

            g.DrawString(Expanded ? CollapseIcon : ExpandIcon, iconFont, new SolidBrush(ForeColor), expandCollapseRect,
                         Util.StringFormats.CENTER_BOX);

            // Clipping to the content area keeps subclass drawing out of the margin icon.
            g.SetClip(contentRect);

            if (expanded)
            {
                OnPaintExpanded(g, ContentRect);
            }
            else
            {
                // The vertical scrollbar is hidden while collapsed, matching AutoScroll being
                // turned off.
                VerticalScroll.Visible = false;
                OnPaintCollapsed(g);
            }

            g.ResetClip();
        }

        private string CollapseIcon
        {
            // The glyph depends on the side, so the collapse and expand icons trade places when
            // ExpandSide changes.
            get { return ExpandSide == ExpandSide.Left ? "\uF053" : "\uF054"; }
        }

        private string ExpandIcon
        {
            get { return ExpandSide == ExpandSide.Left ? "\uF054" : "\uF053"; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Empty virtual hooks; subclasses override only the ones they need.
        /// </summary>
        protected virtual void OnExpandedChanged()
        {
        }

        protected virtual void OnMarkingChanged()
        {
        }

        protected virtual void HandleMouseClick(int x, int y, bool doubleClicked)
        {
        }

        protected virtual void OnPaintExpanded(Graphics g, Rectangle contentRect)
        {
        }

        protected virtual void OnPaintCollapsed(Graphics g)
        {
        }

        /// <summary>
        /// These are the only places where the Expand and Collapse events are raised.
        /// </summary>
        protected void OnExpand()
        {
            Expand?.Invoke();
        }

        protected void OnCollapse()
        {
            Collapse?.Invoke();
        }

        #endregion

        #region Events

        internal event Action Expand;
        internal event Action Collapse;

        #endregion
    }
}
