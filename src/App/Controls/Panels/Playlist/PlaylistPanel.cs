/*
 * A collapsible, scrollable list view of a Playlist. It paints one row per entry and turns mouse
 * and file-drop gestures into playlist operations. Gestures raise ItemAction or ItemClicked
 * instead of editing the list themselves. The attributed HandleAction, Clear and Save methods are
 * the ones that change or save the Playlist. A set of row-index fields, where -1 means none,
 * carries selection, drag, drop-target and open-action-strip state from the mouse and drag
 * handlers to the paint code. The assigned Playlist's change events reset that state and keep the
 * scroller's row count in step, and OnTick drives the scroller.
 */
namespace PelreLia.App.Controls.Panels.Playlist
{
    using Actions;
    using Net;
    using Player;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Util;

    public sealed class PlaylistPanel : ExpandablePanel, IPanel, ITickable
    {
        /// <summary>
        /// Pixel inset of rows from the content edges. It is also the x passed to the scroller's
        /// row lookup and the right-edge offset in the action hit test.
        /// </summary>
        private const int PADDING = 2;

        /// <summary>
        /// Directories handed to FileLocation.Resolve when an Insert action turns a location into a
        /// file.
        /// </summary>
        private readonly List<DirectoryInfo> searchDirs = new List<DirectoryInfo>();
        /// <summary>
        /// Actions offered in a row's action strip. Element 0 is drawn in the rightmost slot and
        /// each later one a row-height further left, which matches the hit test in
        /// HandleMouseClick.
        /// </summary>
        private readonly PlaylistAction[] actions = { PlaylistAction.Delete };

        private readonly PanelScroller scroller;
        /// <summary>
        /// Row under the last mouse press, for any button. It gets the filled highlight and is what
        /// a double click opens.
        /// </summary>
        private int selectedIndex = -1;
        /// <summary>
        /// Row of the last left press, the candidate source of an internal drag until the button is
        /// released.
        /// </summary>
        private int mouseDownIndex = -1;
        /// <summary>
        /// Source row of an internal drag, set only once the mouse moves after a left press in
        /// Marking mode.
        /// </summary>
        private int draggingIndex = -1;
        /// <summary>
        /// Insertion slot under the pointer during an internal drag. It ranges from 0 to Count,
        /// where Count means after the last row.
        /// </summary>
        private int hoverIndex = -1;
        /// <summary>
        /// Insertion slot under the pointer while files are dragged in from outside. It uses the
        /// same 0 to Count range.
        /// </summary>
        private int dragDropHoverIndex = -1;
        /// <summary>
        /// Row whose action strip is open, chosen by a right press.
        /// </summary>
        private int actionIndex = -1;
        /// <summary>
        /// Last pointer position in client coordinates. It is set to (-1,-1) on leave so no row is
        /// drawn as hovered.
        /// </summary>
        private Point mouse;
        /// <summary>
        /// Set after a drag move so the next paint that finds the current entry calls
        /// RememberCurrentScroll instead of UpdateScroll, once.
        /// </summary>
        private bool dragComplete;
        /// <summary>
        /// Press point adjusted by the scroll position. The ghost row is drawn offset by how far
        /// the pointer has moved from it.
        /// </summary>
        private Point mouseDownOffset;

        private Playlist playlist;

        internal event Action<int> ItemClicked;
        internal event Action<PlaylistAction, int, int, FileLocation> ItemAction;

        /// <summary>
        /// Reassigning unsubscribes from the old playlist before subscribing to the new one, so a
        /// replaced list no longer repaints or resets this panel. HandlePlaylistChanged runs even
        /// when the same playlist is set again, which still clears selection and the action strip.
        /// </summary>
        internal Playlist Playlist
        {
            get { return this.playlist; }
            set
            {
                Playlist prev = this.playlist;

                if (this.playlist != null)
                {
                    this.playlist.CurrentChanged -= this.HandleCurrentChanged;
                    this.playlist.Changed -= this.HandlePlaylistChanged;
                }

                this.playlist = value;

                if (this.playlist != null)
                {
                    this.playlist.CurrentChanged += this.HandleCurrentChanged;
                    this.playlist.Changed += this.HandlePlaylistChanged;

                    this.scroller.Count = this.playlist.Count;
                }
                else
                {
                    this.scroller.Count = 0;
                }

                if (this.playlist != prev)
                {
                    this.Invalidate();
                }

                this.HandlePlaylistChanged(this.playlist);
            }
        }

        public PlaylistPanel()
        {
            this.scroller = new PanelScroller(this, 16, 16f, 40f);
            // Without AllowDrop the drag handlers below are never raised.
            this.AllowDrop = true;
        }

        /// <summary>
        /// Width of the action strip, with one square slot per action. For example, a row height of
        /// 20 with one action gives 20.
        /// </summary>
        private float ActionWidth => this.scroller.RowHeight * this.actions.Length;

        public int TargetRowCount
        {
            get { return this.scroller.TargetRowCount; }
            set { this.scroller.TargetRowCount = value; }
        }

        public void AddSearchDirectory(DirectoryInfo searchDir)
        {
            this.searchDirs.Add(searchDir);
        }

        /// <summary>
        /// Collapsing or expanding drops any selection and open strip, and turns the scroller and
        /// scrollbar on only while expanded.
        /// </summary>
        protected override void OnExpandedChanged()
        {
            base.OnExpandedChanged();
            this.selectedIndex = -1;
            this.actionIndex = -1;
            this.scroller.Enabled = this.Expanded;
            this.VerticalScroll.Visible = this.Expanded;
            this.AutoScroll = this.Expanded;
        }

        /// <summary>
        /// File drops are accepted, as a copy, only in Marking mode. Otherwise the effect is left
        /// unset.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            if (this.Marking && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            this.dragDropHoverIndex = -1;
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            Point mousePos = this.PointToClient(new Point(e.X, e.Y));

            // Uses the hover form of the lookup, so the result is an insertion slot that may equal
            // Count.
            this.dragDropHoverIndex = this.GetPlaylistRow(mousePos.X, mousePos.Y, true);

            this.Invalidate();
        }

        /// <summary>
        /// Items are walked in reverse and each is inserted at the same slot. Each later insert
        /// pushes the earlier ones down, so if inserts are applied in order the dropped order is
        /// kept. For example, dropping a, b at slot 2 inserts b at 2 and then a at 2, giving a, b.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);

            string[] files = (string[]) e.Data.GetData(DataFormats.FileDrop);

            if (files != null)
            {
                foreach (string file in files.Reverse())
                {
                    if (Directory.Exists(file))
                    {
                        // For a dropped directory, only its own top-level files whose names end in
                        // .mp3 or .wav are used. Subdirectories are not searched.
                        foreach (string mediaFile in Directory.EnumerateFiles(file).Reverse())
                        {
                            if (mediaFile.EndsWith(".mp3") || mediaFile.EndsWith(".wav"))
                            {
                                this.OnItemAction(PlaylistAction.Insert, this.dragDropHoverIndex, this.dragDropHoverIndex,
                                                  new FileLocation(mediaFile));
                            }
                        }
                    }
                    else if (File.Exists(file))
                    {
                        this.OnItemAction(PlaylistAction.Insert, this.dragDropHoverIndex, this.dragDropHoverIndex,
                                          new FileLocation(file));
                    }
                }
            }

            this.dragDropHoverIndex = -1;
        }

        private void HandleCurrentChanged(Playlist playlist, PlaylistEntry current)
        {
            this.selectedIndex = -1;
            this.actionIndex = -1;

            this.Invalidate();
        }

        /// <summary>
        /// Reads the panel's own playlist field rather than the argument, and uses a count of 0
        /// when there is none.
        /// </summary>
        private void HandlePlaylistChanged(Playlist playlist)
        {
            this.scroller.Count = this.playlist?.Count ?? 0;
            this.selectedIndex = -1;
            this.actionIndex = -1;

            this.Invalidate();
        }

        public void Start(Core core)
        {
        }

        public void OnTick()
        {
            this.scroller.OnTick();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Selection follows every press, and becomes -1 when the press misses all rows.
            this.selectedIndex = this.GetPlaylistRow(e);

            if (e.Button == MouseButtons.Left)
            {
                // A left press on another row closes the open strip.
                if (this.actionIndex != this.selectedIndex)
                {
                    this.actionIndex = -1;
                }

                // While this row's strip is open, a press only becomes a drag start if it lands
                // within ActionWidth of the left edge.
                if (this.actionIndex == -1 || e.X < this.ActionWidth)
                {
                    this.mouseDownIndex = this.selectedIndex;
                    // Adds the horizontal scroll and subtracts the vertical one, the same
                    // adjustment OnPaintExpanded applies to the pointer, so the ghost offset
                    // starts at zero.
                    this.mouseDownOffset = new Point(e.Location.X + this.AutoScrollPosition.X,
                                                     e.Location.Y - this.AutoScrollPosition.Y);
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                // A right press opens the strip on the pressed row, or closes it when the press
                // misses all rows.
                this.actionIndex = this.selectedIndex;
            }

            this.Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // A drag exists only after a left press on a row and only in Marking mode. The target
            // is tracked as an insertion slot.
            if (this.mouseDownIndex > -1 && this.Marking)
            {
                this.draggingIndex = this.mouseDownIndex;
                this.hoverIndex = this.GetPlaylistRow(e.X, e.Y, true);

                this.Invalidate();
            }

            this.mouse = e.Location;

            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Raises a Move from the source row to the target slot. The target may be Count,
            // meaning after the last row. All drag indices are cleared afterwards whether or not a
            // move was raised.
            if (this.draggingIndex > -1 && this.hoverIndex > -1 && this.Marking)
            {
                this.OnItemAction(PlaylistAction.Move, this.draggingIndex, this.hoverIndex);
                this.dragComplete = true;
            }

            this.draggingIndex = this.mouseDownIndex = this.hoverIndex = -1;

            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            this.mouse = new Point(-1, -1);
            this.Invalidate();
        }

        protected override void HandleMouseClick(int x, int y, bool doubleClicked)
        {
            // Clicks inside the open strip take priority over double clicks. The slot is chosen by
            // distance from the right edge. For example, with width 300, PADDING 2, row height 20
            // and x 290, |290-300+2| / 20 = 0, which gives actions[0].
            if (this.actionIndex > -1 && x >= this.ClientSize.Width - this.ActionWidth)
            {
                PlaylistAction action = this.actions[
                    (int) (Math.Abs(x - this.ClientSize.Width + PADDING) / this.scroller.RowHeight)];
                this.OnItemAction(action, this.actionIndex);
            }
            else if (doubleClicked && this.selectedIndex > -1)
            {
                this.OnItemClicked(this.selectedIndex);
            }

            this.Invalidate();
        }

        private int GetPlaylistRow(MouseEventArgs e, bool hover = false)
        {
            return this.GetPlaylistRow(e.X, e.Y, hover);
        }

        /// <summary>
        /// Returns -1 when collapsed, when there is no playlist or it is empty, or, for plain hit
        /// tests, when the point is outside ContentRect.
        /// </summary>
        private int GetPlaylistRow(int x, int y, bool hover = false)
        {
            if (!this.Expanded || this.Playlist == null || this.Playlist.Count == 0 || (!hover && !this.ContentRect.Contains(x, y)))
            {
                return -1;
            }

            if (hover)
            {
                // Shifting down by half a row moves slot boundaries to row middles, so a pointer
                // in the lower half of a row maps to the slot after it.
                y = (int) (y + this.scroller.RowHeight * 0.5f);
            }

            int row = this.scroller.GetRow(PADDING, y);
            int count = this.Playlist.Count;

            // Past the last row, hover lookups return Count as the append slot, while plain hit
            // tests return -1.
            if (row >= count)
            {
                if (hover)
                {
                    return count;
                }

                return -1;
            }

            return row;
        }

        [Action("PlaylistAction",
                new object[]
                {
                    ActionParameter.Required, ActionParameter.Required, ActionParameter.Required,
                    ActionParameter.Required, ActionParameter.Source
                },
                Permissions = Permissions.Playlist, Role = Role.Server, Mode = Mode.Edit)]
        internal void HandleAction(PlaylistAction action, int index1, int index2, FileLocation file, IActionSource source)
        {
            switch (action)
            {
                case PlaylistAction.Insert:
                    // The entry is inserted only when the location resolves to a file that exists.
                    // Otherwise the action does nothing.
                    FileInfo mediaFile = file.Resolve(this.searchDirs.ToArray());

                    if (mediaFile != null && mediaFile.Exists)
                    {
                        this.Playlist.Insert(index1, new PlaylistEntry(mediaFile));
                    }

                    break;
                case PlaylistAction.Move:
                    PlaylistEntry moved = this.Playlist.Move(index1, index2);

                    // Selection follows the moved entry to its new index only when the action came
                    // from the local side. The strip is also closed.
                    if (moved != null && source.IsLocal)
                    {
                        this.selectedIndex = this.Playlist.IndexOf(moved);
                        this.actionIndex = -1;
                    }

                    break;
                case PlaylistAction.Delete:
                    this.Playlist.RemoveAt(index1);
                    break;
                default:
                    // Any action other than Insert, Move and Delete is rejected.
                    throw new ArgumentOutOfRangeException(nameof(action), action, null);
            }
        }

        /// <summary>
        /// Exposed as an action with the same permission, role and mode as PlaylistAction.
        /// </summary>
        [Action("ClearPlaylist", new object[] { }, Permissions = Permissions.Playlist, Role = Role.Server, Mode = Mode.Edit)]
        internal void Clear()
        {
            this.Playlist.Clear();
        }

        [Action("SavePlaylist", new object[] { }, Permissions = Permissions.Playlist, Role = Role.Server, Mode = Mode.Edit)]
        internal void Save()
        {
            this.Playlist.Save(true);
        }

        /// <summary>
        /// Rows are painted under a scroll translation, so any scroll requires a repaint.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            this.Invalidate();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Leaving Marking mode closes any open action strip on the next paint.
            if (!this.Marking)
            {
                this.actionIndex = -1;
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Creates its pens, brushes and font on every paint and disposes them through DisposeAll
        /// on both exit paths. Drawing happens in scrolled coordinates, and the pointer is moved
        /// into the same space.
        /// </summary>
        protected override void OnPaintExpanded(Graphics g, Rectangle contentRect)
        {
            g.TranslateTransform(this.AutoScrollPosition.X, this.AutoScrollPosition.Y);

            Pen pen = new Pen(this.ForeColor, 1f);
            Pen hPen = new Pen(HighlightColour, 1f);

            SolidBrush brush = new SolidBrush(this.ForeColor);
            SolidBrush hBrush = new SolidBrush(HighlightColour);
            SolidBrush bgBrush = new SolidBrush(this.BackColor);

            float fontHeight = this.scroller.RowHeight * 0.9f;
            Font cueFont = new Font(this.Font.FontFamily, fontHeight * 0.5f, FontStyle.Bold, GraphicsUnit.Pixel);

            Point mousePos = this.mouse;
            mousePos.Offset(this.AutoScrollPosition.X, -this.AutoScrollPosition.Y);

            if (this.Playlist == null || this.Playlist.IsEmpty)
            {
                float y = contentRect.Y + PADDING + fontHeight * 0.25f;

                g.DrawString("The playlist is empty", cueFont, brush, contentRect.X + PADDING, y);

                if (!this.Marking)
                {
                    g.DrawString("Use Edit mode (F4) to modify playlist", cueFont, brush, contentRect.X + PADDING,
                                 y + fontHeight * 0.75f);
                }

                // With no playlist there is nothing more to draw. An empty playlist falls through
                // and the loop draws no rows.
                if (this.Playlist == null)
                {
                    DisposeAll(pen, hPen, brush, hBrush, bgBrush, cueFont);
                    return;
                }
            }

            PlaylistEntry currentMove = null;
            RectangleF moveRect = RectangleF.Empty;
            float currentY = -1;
            // Rows start at PADDING and advance one row height each.
            float y2 = PADDING;
            int rowIndex = 0;

            foreach (PlaylistEntry entry in this.Playlist)
            {
                RectangleF rect = new RectangleF(contentRect.X + PADDING, y2, contentRect.Width - PADDING * 2,
                                                 this.scroller.RowHeight);

                if (this.Marking)
                {
                    // The insertion marker for slot i is drawn along the top edge of row i.
                    if ((this.hoverIndex > -1 && rowIndex == this.hoverIndex) ||
                        (this.dragDropHoverIndex > -1 && rowIndex == this.dragDropHoverIndex))
                    {
                        RectangleF hoverRect = new RectangleF(rect.X, rect.Y, rect.Width, 2);
                        DrawHoverMarker(g, hoverRect, hBrush);
                    }
                }

                bool dragging = this.Marking && this.draggingIndex == rowIndex;

                this.DrawEntry(g, cueFont, bgBrush, pen, brush, hPen, hBrush, rect, mousePos, rowIndex, entry, dragging);

                // The dragged row is drawn faded in place and remembered so its ghost can be drawn
                // later, on top of every row.
                if (dragging)
                {
                    currentMove = entry;
                    moveRect = rect;
                    moveRect.Offset(mousePos.X - this.mouseDownOffset.X, mousePos.Y - this.mouseDownOffset.Y);
                }

                if (entry == this.Playlist.Current)
                {
                    currentY = y2;
                }

                y2 += this.scroller.RowHeight;
                rowIndex++;
            }

            // Slot Count has no row, so its marker is drawn just below the last row.
            if ((this.hoverIndex > -1 && rowIndex == this.hoverIndex) ||
                (this.dragDropHoverIndex > -1 && rowIndex == this.dragDropHoverIndex))
            {
                RectangleF hoverRect = new RectangleF(contentRect.X + PADDING, y2, contentRect.Width - PADDING * 2, 2);
                DrawHoverMarker(g, hoverRect, hBrush);
            }

            if (currentMove != null)
            {
                using (SolidBrush ghostBrush = brush.WithAlpha(200))
                using (SolidBrush ghostHBrush = hBrush.WithAlpha(200))
                {
                    // The ghost is drawn at the moved rectangle using selectedIndex as its row,
                    // which gives it the selected fill.
                    this.DrawEntry(g, cueFont, bgBrush, pen, ghostBrush, hPen, ghostHBrush, moveRect, mousePos, this.selectedIndex,
                                   currentMove, false);
                }
            }

            if (this.draggingIndex > -1)
            {
                // While dragging, a pointer within one row height of the top or bottom edge
                // scrolls the view toward it. Otherwise the view tracks the current entry's row.
                if (this.mouse.Y < this.scroller.RowHeight || this.mouse.Y > this.ClientSize.Height - this.scroller.RowHeight)
                {
                    this.scroller.UpdateScroll(mousePos.Y);
                }
            }
            else if (currentY > -1)
            {
                if (this.dragComplete)
                {
                    this.dragComplete = false;
                    this.scroller.RememberCurrentScroll(currentY);
                }
                else
                {
                    this.scroller.UpdateScroll(currentY);
                }
            }

            DisposeAll(pen, hPen, brush, hBrush, bgBrush, cueFont);
        }

        private static void DisposeAll(params IDisposable[] items)
        {
            foreach (IDisposable item in items)
            {
                item.Dispose();
            }
        }

        /// <summary>
        /// Picks the text brush (highlight for the current entry, lightened on hover unless
        /// selected), then fades a dragged row or fills a selected row and draws its text in the
        /// back colour. Any brush that is not textBrush was made here and is disposed here, decided
        /// by reference comparison.
        /// </summary>
        private void DrawEntry(Graphics g, Font cueFont, Brush bgBrush, Pen pen, SolidBrush brush, Pen hPen,
                               SolidBrush hBrush, RectangleF rect, Point mousePos, int rowIndex,
                               PlaylistEntry entry, bool dragging)
        {
            // Hover is shown only for a local playlist.
            bool hover = this.playlist.Local && rect.Contains(mousePos);
            bool selected = rowIndex == this.selectedIndex;

            SolidBrush textBrush = entry == this.Playlist.Current ? hBrush : brush;
            SolidBrush rowBrush = hover && !selected ? new SolidBrush(ControlPaint.LightLight(textBrush.Color)) : textBrush;

            if (dragging)
            {
                SolidBrush faded = rowBrush.WithAlpha(64);

                if (rowBrush != textBrush)
                {
                    rowBrush.Dispose();
                }

                rowBrush = faded;
            }
            else if (selected)
            {
                g.FillRectangle(rowBrush, rect);
                rowBrush = new SolidBrush(this.BackColor);
            }

            g.DrawString(entry.Name, cueFont, rowBrush, rect, StringFormats.LEFT_BOX);

            if (rowBrush != textBrush)
            {
                rowBrush.Dispose();
            }

            if (rowIndex == this.actionIndex)
            {
                // The strip's background covers ActionWidth from the right edge and ends in a
                // point half a row height further left.
                g.FillPolygon(bgBrush, new[]
                                       {
                                           new PointF(rect.Right, rect.Top),
                                           new PointF(rect.Right, rect.Bottom),
                                           new PointF(rect.Right - this.ActionWidth, rect.Bottom),
                                           new PointF(rect.Right - this.ActionWidth - rect.Height * 0.5f,
                                                      rect.Top + rect.Height * 0.5f),
                                           new PointF(rect.Right - this.ActionWidth, rect.Top)
                                       });

                Font updateFont = new Font(Fonts.FontAwesome, rect.Height * 0.65f, FontStyle.Regular, GraphicsUnit.Pixel);

                RectangleF actionRect = new RectangleF(rect.Right - rect.Height, rect.Top, rect.Height, rect.Height);

                foreach (PlaylistAction action in this.actions)
                {
                    Brush actionBrush = textBrush;

                    if (actionRect.Contains(mousePos))
                    {
                        g.FillRectangle(actionBrush, actionRect);
                        actionBrush = bgBrush;
                    }

                    // Icons go right to left, and the slot under the pointer is drawn inverted.
                    g.DrawString(action.Icon(), updateFont, actionBrush, actionRect, StringFormats.CENTER_BOX);

                    actionRect.Offset(-rect.Height, 0);
                }

                updateFont.Dispose();
            }
        }

        /// <summary>
        /// Draws a right-pointing triangle left of the bar, scaled by the bar's height. With height
        /// 2 it spans from 6 pixels left of the bar and from 4 above it to 4 below its bottom edge.
        /// </summary>
        private static void DrawHoverMarker(Graphics g, RectangleF hoverRect, SolidBrush hBrush)
        {
            g.FillPolygon(hBrush, new[]
                                  {
                                      new PointF(hoverRect.X - hoverRect.Height * 3f, hoverRect.Y - hoverRect.Height * 2),
                                      new PointF(hoverRect.X + hoverRect.Height * 2f, hoverRect.Y + hoverRect.Height * 0.5f),
                                      new PointF(hoverRect.X - hoverRect.Height * 3f,
                                                 hoverRect.Bottom + hoverRect.Height * 2)
                                  });
            g.FillRectangle(hBrush, hoverRect);
        }

        private void OnItemClicked(int index)
        {
            ItemClicked?.Invoke(index);
        }

        private void OnItemAction(PlaylistAction action, int index1 = -1, int index2 = -1, FileLocation file = null)
        {
            ItemAction?.Invoke(action, index1, index2, file);
        }

        string ITickable.Name => this.Name;
    }
}
