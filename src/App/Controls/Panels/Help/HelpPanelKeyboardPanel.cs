/*
 * Draws a clickable on-screen keyboard that shows which keys have actions bound, marks the
 * modifiers those actions use, and lists the help text of the hovered key in a pane below. Every
 * key is a private static HelpKey definition gathered by reflection in the constructor; setting
 * ActionManager clears those keys and lets each collect the actions bound to its Keys value, with
 * their combined categories and modifier bits. Painting and hit testing share one square cell size
 * derived from the client size, and both shift the keyboard horizontally by the same centring
 * offset. Mouse moves track the hovered key, and a mouse-up over a key raises KeyClicked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using PelreLia.Util;
using PelreLia.App.Actions;

namespace PelreLia.App.Controls.Panels.Help
{
	public sealed partial class HelpPanelKeyboardPanel: Panel
	{

		#region Constants

		/// <summary>
		/// Grid rows, in the same half-key units as the key layout, reserved below the keyboard for
		/// the help text pane.
		/// </summary>
		private const int TEXT_DISPLAY_ROWS = 8;

		#endregion

		#region Events

		/// <summary>
		/// Raised from a mouse-up while a key is hovered, carrying the key's Keys value and the
		/// union of the categories of its accepted actions.
		/// </summary>
		internal event Action<Keys, Actions.Category> KeyClicked;

		#endregion

		#region Fields

		/// <summary>
		/// Deferred LINQ query built in the constructor; each enumeration repeats the reflection
		/// but yields the same static HelpKey instances, so state set through Accept persists
		/// between passes and is shared by every panel of this type.
		/// </summary>
		private readonly IEnumerable<HelpKey> keys;

		/// <summary>
		/// Default mid grey, used for keys without actions, the outline and prompt of the idle help
		/// pane, and the action ids in the help text.
		/// </summary>
		private Color lowlightColour = Color.FromArgb(128, 128, 128);
		private ActionManager actionManager;
		/// <summary>
		/// Category whose keys get the highlight outline and tint; None highlights nothing because
		/// HasCategory rejects it.
		/// </summary>
		private Actions.Category category;
		/// <summary>
		/// Key under the mouse, or null; it drives the inverted fill, the thicker info pen and the
		/// help pane contents.
		/// </summary>
		private HelpKey mouseOverKey;

		#endregion

		#region Properties

		/// <summary>
		/// Whole grid in half-key units: the keyboard extents plus the text rows. With the
		/// definitions below the keyboard is 46 by 13, so this is 46 by 21.
		/// </summary>
		internal SizeF GridExtents
			=> new SizeF(HelpKey.GridExtents.Width, HelpKey.GridExtents.Height + TEXT_DISPLAY_ROWS);

		private SizeF GridCellSize
		{
			get
			{
				// Largest square cell that fits the grid into the client area less a 4 pixel
				// margin. For a 500 by 300 client, 496 / 46 ≈ 10.78 and 296 / 21 ≈ 14.1, so the
				// width limits it to 10.78. A tiny client gives zero or less, which DrawKeyboard
				// checks for.
				float size = Math.Min((ClientSize.Width - 4) / GridExtents.Width, (ClientSize.Height - 4) / GridExtents.Height);
				return new SizeF(size, size);
			}
		}

		/// <summary>
		/// Pixel size of keyboard plus text pane; in the example above about 496 by 226, so the
		/// keyboard is centred with 2 pixels either side and sits at the top.
		/// </summary>
		private SizeF GridSize
		{
			get
			{
				SizeF cellSize = GridCellSize;
				return new SizeF(cellSize.Width * GridExtents.Width, cellSize.Height * GridExtents.Height);
			}
		}

		internal ActionManager ActionManager
		{
			get { return actionManager; }
			set
			{
				// Clearing runs before the null check, so setting null still empties every key of
				// actions from the previous manager.
				foreach (HelpKey key in keys)
				{
					key.Clear();
				}

				actionManager = value;
				if (value == null) { return; }

				// Offers every action to every key; Accept keeps only those bound to that key's
				// Keys value and carrying help text.
				foreach(HelpKey key in keys)
				{
					foreach (IAction action in actionManager)
					{
						key.Accept(action);
					}
				}
			}
		}

		public Color LowlightColour
		{
			get { return lowlightColour; }
			set
			{
				if (lowlightColour == value) { return; }

				lowlightColour = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Repaints so the highlight follows the new category.
		/// </summary>
		public Actions.Category Category
		{
			get { return category; }
			set
			{
				category = value;
				Invalidate();
			}
		}

		#endregion

		#region Init & Dispose

		public HelpPanelKeyboardPanel()
		{
			// Collects every private static HelpKey field and stamps it with its field name as Id.
			// A definition must stay a private static HelpKey field to appear, and its field name
			// is the label shown in the help pane.
			keys = typeof(HelpKey)
				.GetFields(BindingFlags.Static | BindingFlags.NonPublic)
				.Where(f => f.FieldType == typeof(HelpKey))
				.Select(fKey => ((HelpKey) fKey.GetValue(null)).Init(fKey.Name));

			// User painting with double buffering redraws the whole keyboard in one pass, and
			// ResizeRedraw repaints on resize because the cell size depends on the client size.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		#endregion

		#region Mouse Events Handlers

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			SizeF cellSize = GridCellSize;
			SizeF keyboardSize = GridSize;

			// Removes the horizontal centring applied in DrawKeyboard so the point is in the keys'
			// untranslated coordinates; Y stays as is because drawing has no vertical offset.
			PointF mousePosition = new PointF(
				e.X - (ClientSize.Width - keyboardSize.Width) * 0.5f,
				e.Y
				);

			HelpKey keyUnderMouse = null;
			foreach(HelpKey key in keys)
			{
				// With no containing key the hover becomes null; if rectangles overlapped, the
				// last match would win.
				if (key.ToGrid(cellSize).Contains(mousePosition))
				{
					keyUnderMouse = key;
				}
			}

			// Repaints only when the hovered key changes, so moving within one key causes no
			// redraw.
			if (keyUnderMouse != mouseOverKey)
			{
				mouseOverKey = keyUnderMouse;
				Invalidate();
			}
		}

		/// <summary>
		/// Clears the hover when the pointer leaves so the pane returns to its prompt.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			mouseOverKey = null;
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// A click on empty space or the text pane raises nothing; a key without actions still
			// raises the event.
			if (mouseOverKey != null)
			{
				OnKeyClicked(mouseOverKey.Key, mouseOverKey.Categories);
			}
		}

		#endregion

		#region Paint Methods

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			DrawKeyboard(e.Graphics);
		}

		private void DrawKeyboard(Graphics g)
		{
			SizeF cellSize = GridCellSize;
			SizeF keyboardSize = GridSize;

			// A non-positive cell size means the client is too small; returning here also avoids
			// creating fonts with a non-positive size, which the Font constructor rejects.
			if (cellSize.Height <= 0) { return; }

			// Centres the keyboard horizontally; OnMouseMove subtracts the same offset, so the two
			// must change together. The transform is reset at the end.
			g.TranslateTransform((ClientSize.Width - keyboardSize.Width) * 0.5f, 0);

			Pen lowlightPen = new Pen(LowlightColour, 1);
			SolidBrush lowlightBrush = new SolidBrush(LowlightColour);
			Pen forePen = new Pen(ForeColor, 1);
			SolidBrush foreBrush = new SolidBrush(ForeColor);
			SolidBrush backBrush = new SolidBrush(BackColor);
			Pen highlightPen = new Pen(HighlightColour, 1);
			SolidBrush highlightBrush = new SolidBrush(HighlightColour);
			// Half a cell in pixels, so two caption lines fit in a standard 2-unit key.
			Font keyFont = new Font(Font.FontFamily, cellSize.Height * 0.5f, FontStyle.Bold, GraphicsUnit.Pixel);
			Font fontAwesome = new Font(Fonts.FontAwesome, cellSize.Height * 0.5f, FontStyle.Bold, GraphicsUnit.Pixel);
			var foreHsv = ForeColor.getHSV();
			// Ctrl and Shift colours come from the foreground colour through WithOffsetHue with
			// 120 and 240, while Alt reuses the foreground brush; these brushes colour modifier
			// key captions, markers and help text.
			Color ctrlColour = foreHsv.WithOffsetHue(120, 30).GetColor();
			Color shiftColour = foreHsv.WithOffsetHue(240, 30).GetColor();
			Brush ctrlBrush = new SolidBrush(ctrlColour);
			Brush shiftBrush = new SolidBrush(shiftColour);
			Brush altBrush = foreBrush;
			// Starts as the 1 pixel foreground pen and is replaced by a 2 pixel pen in the hovered
			// key's colour; it outlines the help pane and draws its connector.
			Pen infoPen = forePen;

			// draw keyboard keys
			foreach (HelpKey key in keys)
			{
				bool itemHovered = key == mouseOverKey;
				bool itemInCategory = key.HasCategory(category);

				RectangleF rect = key.ToGrid(cellSize);
				// Insets by half a pixel per side so the 1 pixel outlines of neighbouring keys do
				// not draw over each other.
				rect.Inflate(-0.5f, -0.5f);

				// Keys without actions are greyed; keys with actions in the selected category use
				// the highlight colour, the rest the foreground.
				Pen keyPen = key.HasActions ? (itemInCategory ? highlightPen : forePen) : lowlightPen;
				Brush keyBrush = key.HasActions ? (itemInCategory ? highlightBrush : foreBrush) : lowlightBrush;
				// Modifier keys always draw captions in their modifier's colour; ModifierType uses
				// the same 4, 2, 1 codes as the Modifiers bits. Other keys switch to the
				// background colour when hovered, because their fill then takes the key brush.
				Brush textBrush = key.ModifierType == 4 ? ctrlBrush
					: key.ModifierType == 2 ? altBrush
					: key.ModifierType == 1 ? shiftBrush
					: itemHovered ? backBrush
					: keyBrush;

				// Hovered keys are filled solid in the key colour; every other key is filled with
				// the background.
				g.FillRectangle(itemHovered ? keyBrush : backBrush, rect);

				if (itemHovered)
				{
					infoPen = new Pen(keyPen.Color, 2);
				}
				else if (itemInCategory)
				{
					// Translucent tint with alpha 40 marks keys in the selected category.
					g.FillRectangle(new SolidBrush(HighlightColour.WithAlpha(40)), rect);
				}

				// Keys.Return and Keys.Enter share one value in Windows Forms, so this L-shaped
				// outline applies to both the main RETURN definition and the numpad ENTER.
				if (key.Key == Keys.Return)
				{
					// The outline runs across the top, down the right side, back along the bottom
					// to a third of the way in, up to just above half height and left to the edge.
					// For a 3 by 4 key at cell 10 the inset rect is at (270.5, 50.5) sized 29 by
					// 39, giving w ≈ 281.1 and h = 69.
					float w = rect.X + rect.Width * 0.33f + 1;
					float h = rect.Y + rect.Height * 0.5f - 1;

					g.DrawPolygon(keyPen, new[] {
						rect.Location,
						new PointF(rect.Right, rect.Y),
						new PointF(rect.Right, rect.Bottom),
						new PointF(w, rect.Bottom),
						new PointF(w, h),
						new PointF(rect.X, h),
					});
				}
				else
				{
					g.DrawRectangle(keyPen, rect);
				}

				rect.Inflate(cellSize.Width * -0.2f, cellSize.Height * -0.2f);
				rect.Height = cellSize.Height * 0.8f;

				if (!string.IsNullOrEmpty(key.Text1))
				{
					g.DrawString(key.Text1, keyFont, fontAwesome, textBrush, rect, StringFormats.LEFT_BOX, StringFormats.CENTER_BOX);
				}

				if (!string.IsNullOrEmpty(key.Text2))
				{
					rect.Offset(0, cellSize.Height * 0.8f);

					// Modifier keys and F1 to F12, whose Keys values are contiguous, take LEFT_BOX
					// instead of CENTER_BOX as the last format for their second line.
					bool isFaFont = key.ModifierType > 0 || (key.Key >= Keys.F1 && key.Key <= Keys.F12);
					g.DrawString(key.Text2, keyFont, fontAwesome, textBrush, rect, StringFormats.LEFT_BOX, isFaFont ? StringFormats.LEFT_BOX : StringFormats.CENTER_BOX);
				}
			}

			// draw the keyboard shortcut modifiers
			foreach (HelpKey key in keys)
			{
				// A second pass, so markers, which overhang each key's right and bottom edges by a
				// fifth of a cell, are not painted over by the background fill of keys drawn
				// later.
				RectangleF rect = key.ToGrid(cellSize);
				// The marker box is one cell square, starting 0.8 cells in from the key's bottom
				// right corner; each marker moves the next half a cell left, giving Ctrl, Shift,
				// Alt from right to left.
				RectangleF modifierRect = new RectangleF(
					rect.Right - cellSize.Width * 0.8f,
					rect.Bottom - cellSize.Height * 0.8f,
					cellSize.Width,
					cellSize.Height);

				// Control reflects the OR of the modifier bits of all actions on the key, so one
				// marker appears per modifier any of them uses.
				if (key.Control)
				{
					g.DrawString(HelpKey.ICON_CTRL, fontAwesome, ctrlBrush, modifierRect, StringFormats.CENTER_BOX);
					modifierRect.Offset(cellSize.Width * -0.5f, 0);
				}

				if (key.Shift)
				{
					g.DrawString(HelpKey.ICON_SHIFT, fontAwesome, shiftBrush, modifierRect, StringFormats.CENTER_BOX);
					modifierRect.Offset(cellSize.Width * -0.5f, 0);
				}

				if (key.Alt)
				{
					g.DrawString(HelpKey.ICON_ALT, fontAwesome, altBrush, modifierRect, StringFormats.CENTER_BOX);
				}
			}

			// draw info
			float textPaneTop = cellSize.Height * (HelpKey.GridExtents.Height + 0.5f);
			// The pane starts half a cell below the keyboard's 13 rows and runs to the bottom of
			// the grid, so with 8 text rows it is 7.5 cells high and as wide as the keyboard.
			RectangleF textPane = new RectangleF(
				0,
				textPaneTop,
				cellSize.Width * HelpKey.GridExtents.Width,
				keyboardSize.Height - textPaneTop);

			// Here infoPen is the 2 pixel pen, because the hovered key was met in the key loop. A
			// hovered key without actions shows the prompt as if nothing were hovered.
			if (mouseOverKey != null && mouseOverKey.HasActions)
			{
				RectangleF mouseOverRect = mouseOverKey.ToGrid(cellSize);
				// The connector starts half a cell left of the key's right edge at its bottom and
				// drops straight to the pane top.
				PointF markerPoint = new PointF(mouseOverRect.Right - cellSize.Width * 0.5f, mouseOverRect.Bottom);

				g.DrawLine(infoPen, markerPoint.X, markerPoint.Y, markerPoint.X, textPane.Y);
				g.DrawRectangle(infoPen, textPane);

				DrawActionInfo(g, mouseOverKey, cellSize, textPane, lowlightBrush, foreBrush, backBrush, highlightBrush, ctrlBrush, shiftBrush, altBrush, keyFont, fontAwesome);
			}
			else
			{
				g.DrawRectangle(lowlightPen, textPane);

				// The prompt is inset half a cell inside the outline.
				textPane.Inflate(cellSize.Width * -0.5f, cellSize.Height * -0.5f);
				g.DrawString("Mouse over a key for help", keyFont, lowlightBrush, textPane, StringFormats.TOP_LEFT_BOX);
			}

			// Undoes the centring so no offset carries into later painting on the same Graphics.
			g.ResetTransform();
		}

		/// <summary>
		/// Lays out each action of the key in the pane, split into two half-width columns inset by
		/// half a cell. Each entry is a coloured shortcut line, the help text, an optional dimmed
		/// hint and a half-cell gap; when an entry ends within one cell of a column's bottom,
		/// layout moves one column right.
		/// </summary>
		private void DrawActionInfo(Graphics g,
			HelpKey key,
			SizeF cellSize,
			RectangleF infoRect,
			SolidBrush lowBrush,
			SolidBrush foreBrush,
			SolidBrush backBrush,
			SolidBrush highBrush,
			Brush ctrlBrush,
			Brush shiftBrush,
			Brush altBrush,
			Font keyFont,
			Font fa)
		{
			RectangleF colRect = new RectangleF(infoRect.X, infoRect.Y, infoRect.Width * 0.5f, infoRect.Height);
			RectangleF maxRect = colRect;
			maxRect.Inflate(cellSize.Width * -0.5f, cellSize.Height * -0.5f);
			RectangleF textRect = maxRect;

			foreach (IAction action in key.Actions)
			{
				// Brushes and strings are interleaved, each brush placed before the strings it
				// colours. For a Ctrl+Shift edit-mode action on the S key: "(In edit mode) ", ctrl
				// brush, Ctrl icon, "Ctrl", highlight brush, "+", shift brush, Shift icon,
				// "Shift", highlight brush, "+", key icon, "S", low brush, then the action id in
				// parentheses.
				List<object> descArr = new List<object>();
				bool isModded = false;

				// Added before any brush entry, so it takes the brush DrawStringEx starts with,
				// here foreBrush.
				if (action.Mode == Mode.Edit) { descArr.Add("(In edit mode) "); }
				if (action.Control)
				{
					descArr.Add(ctrlBrush);
					descArr.Add(HelpKey.ICON_CTRL);
					descArr.Add("Ctrl");
					isModded = true;
				}
				if (action.Alt)
				{
					// A "+" in the highlight colour goes only between modifiers; isModded records
					// that an earlier one was added.
					if (isModded)
					{
						descArr.Add(highBrush);
						descArr.Add("+");
					}

					descArr.Add(altBrush);
					descArr.Add(HelpKey.ICON_ALT);
					descArr.Add("Alt");
					isModded = true;
				}

				if (action.Shift)
				{
					if (isModded)
					{
						descArr.Add(highBrush);
						descArr.Add("+");
					}

					descArr.Add(shiftBrush);
					descArr.Add(HelpKey.ICON_SHIFT);
					descArr.Add("Shift");
					isModded = true;
				}

				descArr.Add(highBrush);
				if (isModded) { descArr.Add("+"); }
				descArr.Add(HelpKey.ICON_KEY);
				// Id is the key's field name, such as "D1" or "LEFTBRACE", not its caption.
				descArr.Add(key.Id);
				descArr.Add(lowBrush);
				descArr.Add($" ({action.Id})");

				RectangleF helpTextRect = textRect;
				// DrawStringEx works on a copy of the rectangle, and its return value moves
				// textRect down past the shortcut line.
				textRect.Offset(0, g.DrawStringEx(ref helpTextRect, keyFont, foreBrush, descArr));

				// textRect is passed by reference, and the following hint, gap and entries rely on
				// it having moved past this text.
				g.DrawString(action.HelpText, keyFont, foreBrush, ref textRect, false, true);
				if (action.HintText != null)
				{
					g.DrawString(action.HintText, keyFont, foreBrush.WithAlpha(100), ref textRect, false, true);
				}

				textRect.Offset(0, cellSize.Height * 0.5f);

				// The next column restarts at the top, half a cell inside, once less than one cell
				// remains above the column bottom.
				if (textRect.Y > colRect.Bottom - cellSize.Height)
				{
					maxRect.Offset(colRect.Width, 0);
					textRect = maxRect;
				}
			}
		}

		private void OnKeyClicked(Keys key, Actions.Category category)
		{
			KeyClicked?.Invoke(key, category);
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// One on-screen key: its grid rectangle in half-key units, its captions, and the actions,
		/// categories and modifier bits gathered from the current ActionManager. Its instances are
		/// the private static fields below.
		/// </summary>
		private class HelpKey
		{
			#region Constants

			/// <summary>
			/// Code points drawn with the FontAwesome font for the Ctrl, Shift, Alt and key
			/// markers.
			/// </summary>
			internal const string ICON_CTRL = "\uF111";
			internal const string ICON_SHIFT = "\uF0AA";
			internal const string ICON_ALT = "\uF13A";
			internal const string ICON_KEY = "\uF0C8";

			#endregion

			#region Fields

			private readonly int x;
			private readonly int y;
			private readonly int width;
			private readonly int height;

			/// <summary>
			/// Running maximum of each key's right and bottom edges. These must stay above the key
			/// definitions: static fields initialise in textual order, so placed later they would
			/// reset the extents to 2 after the keys had widened them.
			/// </summary>
			private static int gridWidth = 2;
			private static int gridHeight = 2;

			#endregion

			#region Properties

			internal static SizeF GridExtents => new SizeF(gridWidth, gridHeight);

			internal Keys Key { get; }
			internal string Id { get; private set; }
			internal string Text1 { get; }
			internal string Text2 { get; }
			internal int ModifierType { get; }

			/// <summary>
			/// Bit flags, 4 for Control, 2 for Alt and 1 for Shift, ORed from the Modifiers of
			/// every accepted action.
			/// </summary>
			internal int Modifiers { get; private set; }
			internal bool Control => ((Modifiers & 4) != 0);
			internal bool Alt => ((Modifiers & 2) != 0);
			internal bool Shift => ((Modifiers & 1) != 0);

			/// <summary>
			/// Union of the categories of all accepted actions; HasCategory and KeyClicked both use
			/// it.
			/// </summary>
			internal Actions.Category Categories { get; private set; }
			internal IList<IAction> Actions { get; private set; }
			/// <summary>
			/// False while the list is null before the first accepted action, and after Clear
			/// empties it.
			/// </summary>
			internal bool HasActions => Actions?.Count > 0;

			#endregion

			#region Init & Dispose

			/// <summary>
			/// These overloads default to a 2 by 2 key, one standard key, with Keys.ToString() as
			/// caption, such as "Q" or "F1".
			/// </summary>
			private HelpKey(Keys key, int x, int y)
			: this(key, x, y, 2, 2, key.ToString()) { }
			private HelpKey(Keys key, int x, int y, string text1)
				: this(key, x, y, 2, 2, text1) { }
			private HelpKey(Keys key, int x, int y, string text1, string text2)
				: this(key, x, y, 2, 2, text1, text2) { }
			private HelpKey(Keys key, int x, int y, int width, int height)
				: this(key, x, y, width, height, key.ToString()) { }
			private HelpKey(Keys key, int x, int y, int width, int height, string text1, string text2 = null, int modifierType = 0)
			{
				this.Key = key;
				this.x = x;
				this.y = y;
				this.width = width;
				this.height = height;
				this.Text1 = text1;
				this.Text2 = text2;
				this.ModifierType = modifierType;

				// Each constructed key widens the shared extents; ADD at x 44 with width 2 pushes
				// the width to 46.
				gridWidth = Math.Max(gridWidth, this.x + this.width);
				gridHeight = Math.Max(gridHeight, this.y + this.height);
			}

			/// <summary>
			/// Runs on every enumeration of the panel's keys query and returns the same instance,
			/// so it can sit inside the Select.
			/// </summary>
			public HelpKey Init(string id)
			{
				this.Id = id;
				return this;
			}

			/// <summary>
			/// Keeps the list object but empties it, and resets categories and modifiers so the
			/// next manager starts from nothing.
			/// </summary>
			internal void Clear()
			{
				this.Actions?.Clear();
				this.Categories = PelreLia.App.Actions.Category.None;
				this.Modifiers = 0;
			}

			internal void Accept(IAction action)
			{
				// Actions for other keys, or without help text, are ignored, so they neither
				// appear in the pane nor light the key.
				if (action.Key != this.Key || action.HelpText == null) { return; }

				if (Actions == null) { Actions = new List<IAction>(); }
				Actions.Add(action);
				Categories |= action.Category;
				Modifiers |= action.Modifiers;
			}

			internal bool HasCategory(Actions.Category category)
			{
				// None matches nothing; otherwise HasFlag needs every bit of category present, so
				// a combined category matches only keys holding all its parts.
				return category != PelreLia.App.Actions.Category.None && Categories.HasFlag(category);
			}

			#endregion

			#region Methods

			public override string ToString()
			{
				return $"{Text1} ({x}, {y}, {width}, {height}";
			}

			/// <summary>
			/// Converts grid units to pixels: TAB at (0, 5) sized 3 by 2 with a 10 pixel cell
			/// becomes (0, 50) sized 30 by 20.
			/// </summary>
			internal RectangleF ToGrid(SizeF grid)
			{
				return new RectangleF(x * grid.Width, y * grid.Height, width * grid.Width, height * grid.Height);
			}

			#endregion

			#region Definitions: F Keys

			/// <summary>
			/// Coordinates are in half-key units, so a gap of 2 leaves one key's space, as between
			/// Esc ending at 2 and F1 at 4.
			/// </summary>
			private readonly static HelpKey ESC = new HelpKey(Keys.Escape, 0, 0, "Esc");

			private readonly static HelpKey F1 = new HelpKey(Keys.F1,  4, 0);
			private readonly static HelpKey F2 = new HelpKey(Keys.F2,  6, 0);
			private readonly static HelpKey F3 = new HelpKey(Keys.F3,  8, 0);
			private readonly static HelpKey F4 = new HelpKey(Keys.F4, 10, 0);
			/// <summary>
			/// F5 starts at 13, one unit after F4 ends at 12, which separates the function keys
			/// into groups of four.
			/// </summary>
			private readonly static HelpKey F5 = new HelpKey(Keys.F5, 13, 0, "F5", "\uF049");
			private readonly static HelpKey F6 = new HelpKey(Keys.F6, 15, 0, "F6", "\uF04B");
			private readonly static HelpKey F7 = new HelpKey(Keys.F7, 17, 0, "F7", "\uF04D");
			private readonly static HelpKey F8 = new HelpKey(Keys.F8, 19, 0, "F8", "\uF050");
			private readonly static HelpKey F9 = new HelpKey(Keys.F9, 22, 0);
			private readonly static HelpKey F10 = new HelpKey(Keys.F10, 24, 0);
			private readonly static HelpKey F11 = new HelpKey(Keys.F11, 26, 0, "F11", "\uF0B2");
			private readonly static HelpKey F12 = new HelpKey(Keys.F12, 28, 0, "F12", "\uF013");

			#endregion

			#region Definitions: Other Function Keys

			private readonly static HelpKey PRTSCRN = new HelpKey(Keys.PrintScreen, 31, 0, "Prnt", "Scrn");
			private readonly static HelpKey SCROLLLOCK = new HelpKey(Keys.Scroll, 33, 0, "Scrl", "Lock");
			private readonly static HelpKey PAUSE = new HelpKey(Keys.Pause, 35, 0, "Pause");

			/// <summary>
			/// The empty first caption leaves the top line blank, so the label sits on the second
			/// line.
			/// </summary>
			private readonly static HelpKey INSERT = new HelpKey(Keys.Insert,  31, 3, "", "Ins");
			private readonly static HelpKey HOME = new HelpKey(Keys.Home,      33, 3, "", "Home");
			private readonly static HelpKey PAGEUP = new HelpKey(Keys.PageUp,  35, 3, "", "PgUp");

			private readonly static HelpKey DELETE = new HelpKey(Keys.Delete,  31, 5, "", "Del");
			private readonly static HelpKey END = new HelpKey(Keys.End,        33, 5, "", "End");
			private readonly static HelpKey PAGEDOWN = new HelpKey(Keys.PageDown,  35, 5, "", "PgDn");

			private readonly static HelpKey UP = new HelpKey(Keys.Up,         33, 9, "", "\uF062");
			private readonly static HelpKey LEFT = new HelpKey(Keys.Left,     31, 11, "", "\uF060");
			private readonly static HelpKey DOWN = new HelpKey(Keys.Down,     33, 11, "", "\uF063");
			private readonly static HelpKey RIGHT = new HelpKey(Keys.Right,   35, 11, "", "\uF061");

			#endregion

			#region Definitions: Numpad Keys

			/// <summary>
			/// The numpad starts at x 38; its 4-unit tall keys span two rows.
			/// </summary>
			private readonly static HelpKey NUMLOCK = new HelpKey(Keys.NumLock, 38, 3, "Num", "Lock");
			private readonly static HelpKey DIVIDE = new HelpKey(Keys.Divide, 40, 3, "/");
			private readonly static HelpKey MULTIPLY = new HelpKey(Keys.Multiply, 42, 3, "*");
			private readonly static HelpKey SUBTRACT = new HelpKey(Keys.Subtract, 44, 3, "-");

			private readonly static HelpKey NUMPAD7 = new HelpKey(Keys.NumPad7, 38, 5, "7", "Home");
			private readonly static HelpKey NUMPAD8 = new HelpKey(Keys.NumPad8, 40, 5, "8", "\uF062");
			private readonly static HelpKey NUMPAD9 = new HelpKey(Keys.NumPad9, 42, 5, "9", "PgUp");
			/// <summary>
			/// Two units wide and four tall, spanning two numpad rows; the null second caption
			/// leaves only "+".
			/// </summary>
			private readonly static HelpKey ADD = new HelpKey(Keys.Add, 44, 5, 2, 4, "+", null);

			private readonly static HelpKey NUMPAD4 = new HelpKey(Keys.NumPad4, 38, 7, "4", "\uF060");
			private readonly static HelpKey NUMPAD5 = new HelpKey(Keys.NumPad5, 40, 7, "5");
			private readonly static HelpKey NUMPAD6 = new HelpKey(Keys.NumPad6, 42, 7, "6", "\uF061");

			private readonly static HelpKey NUMPAD1 = new HelpKey(Keys.NumPad1, 38, 9, "1", "End");
			private readonly static HelpKey NUMPAD2 = new HelpKey(Keys.NumPad2, 40, 9, "2", "\uF063");
			private readonly static HelpKey NUMPAD3 = new HelpKey(Keys.NumPad3, 42, 9, "3", "PgDn");
			private readonly static HelpKey ENTER = new HelpKey(Keys.Enter, 44, 9, 2, 4, "Ent", null);

			/// <summary>
			/// Four units wide, the width of two standard keys.
			/// </summary>
			private readonly static HelpKey NUMPAD0 = new HelpKey(Keys.NumPad0, 38, 11, 4, 2, "0", "Ins");
			private readonly static HelpKey DECIMAL = new HelpKey(Keys.Decimal, 42, 11, ".", "Del");

			#endregion

			#region Definitions: First Row

			/// <summary>
			/// Text1 is drawn on the top line and Text2 below it.
			/// </summary>
			private readonly static HelpKey GRAVE = new HelpKey(Keys.Oem8, 0, 3, "¬", "`");
			private readonly static HelpKey D1 = new HelpKey(Keys.D1, 2, 3, "!", "1");
			private readonly static HelpKey D2 = new HelpKey(Keys.D2, 4, 3, "\"", "2");
			private readonly static HelpKey D3 = new HelpKey(Keys.D3, 6, 3, "£", "3");
			private readonly static HelpKey D4 = new HelpKey(Keys.D4, 8, 3, "$", "4");
			private readonly static HelpKey D5 = new HelpKey(Keys.D5, 10, 3, "%", "5");
			private readonly static HelpKey D6 = new HelpKey(Keys.D6, 12, 3, "^", "6");
			private readonly static HelpKey D7 = new HelpKey(Keys.D7, 14, 3, "&", "7");
			private readonly static HelpKey D8 = new HelpKey(Keys.D8, 16, 3, "*", "8");
			private readonly static HelpKey D9 = new HelpKey(Keys.D9, 18, 3, "(", "9");
			private readonly static HelpKey D0 = new HelpKey(Keys.D0, 20, 3, ")", "0");
			private readonly static HelpKey MINUS = new HelpKey(Keys.OemMinus, 22, 3, "_", "-");
			private readonly static HelpKey PLUS = new HelpKey(Keys.Oemplus, 24, 3, "+", "=");
			private readonly static HelpKey BACKSPACE = new HelpKey(Keys.Back, 26, 3, 4, 2, "Bksp", null);

			#endregion

			#region Definitions: Second Row

			/// <summary>
			/// The 3-unit Tab puts this row's letter keys at odd x values, one unit right of the
			/// number row.
			/// </summary>
			private readonly static HelpKey TAB = new HelpKey(Keys.Tab, 0, 5, 3, 2);
			private readonly static HelpKey Q = new HelpKey(Keys.Q, 3, 5);
			private readonly static HelpKey W = new HelpKey(Keys.W, 5, 5);
			private readonly static HelpKey E = new HelpKey(Keys.E, 7, 5);
			private readonly static HelpKey R = new HelpKey(Keys.R, 9, 5);
			private readonly static HelpKey T = new HelpKey(Keys.T, 11, 5);
			private readonly static HelpKey Y = new HelpKey(Keys.Y, 13, 5);
			private readonly static HelpKey U = new HelpKey(Keys.U, 15, 5);
			private readonly static HelpKey I = new HelpKey(Keys.I, 17, 5);
			private readonly static HelpKey O = new HelpKey(Keys.O, 19, 5);
			private readonly static HelpKey P = new HelpKey(Keys.P, 21, 5);
			private readonly static HelpKey LEFTBRACE = new HelpKey(Keys.OemOpenBrackets, 23, 5, "{", "[");
			private readonly static HelpKey RIGHTBRACE = new HelpKey(Keys.OemCloseBrackets, 25, 5, "}", "]");
			/// <summary>
			/// Three by four with an empty caption; its outline is the L shape drawn in
			/// DrawKeyboard.
			/// </summary>
			private readonly static HelpKey RETURN = new HelpKey(Keys.Return, 27, 5, 3, 4, "");

			#endregion

			#region Definitions: Third Row

			/// <summary>
			/// Caps Lock is 4 units wide, moving this row's keys another unit right.
			/// </summary>
			private readonly static HelpKey CAPSLOCK = new HelpKey(Keys.CapsLock, 0, 7, 4, 2, "Caps", "Lock");
			private readonly static HelpKey A = new HelpKey(Keys.A, 4, 7);
			private readonly static HelpKey S = new HelpKey(Keys.S, 6, 7);
			private readonly static HelpKey D = new HelpKey(Keys.D, 8, 7);
			private readonly static HelpKey F = new HelpKey(Keys.F, 10, 7);
			private readonly static HelpKey G = new HelpKey(Keys.G, 12, 7);
			private readonly static HelpKey H = new HelpKey(Keys.H, 14, 7);
			private readonly static HelpKey J = new HelpKey(Keys.J, 16, 7);
			private readonly static HelpKey K = new HelpKey(Keys.K, 18, 7);
			private readonly static HelpKey L = new HelpKey(Keys.L, 20, 7);
			private readonly static HelpKey SEMICOLON = new HelpKey(Keys.OemSemicolon, 22, 7, ":", ";");
			private readonly static HelpKey APOSTRAPHE = new HelpKey(Keys.Oemtilde, 24, 7, "@", "'");
			private readonly static HelpKey HASH = new HelpKey(Keys.OemQuotes, 26, 7, "~", "#");

			#endregion

			#region Definitions: Fourth Row

			/// <summary>
			/// modifierType 1 matches the Shift bit, so the caption uses the Shift colour; Ctrl
			/// uses 4 and Alt 2 below.
			/// </summary>
			private readonly static HelpKey LSHIFT = new HelpKey(Keys.LShiftKey, 0, 9, 3, 2, "Shift", ICON_SHIFT, 1);
			private readonly static HelpKey BACKSLASH = new HelpKey(Keys.OemPipe, 3, 9, "|", "\\");
			private readonly static HelpKey Z = new HelpKey(Keys.Z, 5, 9);
			private readonly static HelpKey X = new HelpKey(Keys.X, 7, 9);
			private readonly static HelpKey C = new HelpKey(Keys.C, 9, 9);
			private readonly static HelpKey V = new HelpKey(Keys.V, 11, 9);
			private readonly static HelpKey B = new HelpKey(Keys.B, 13, 9);
			private readonly static HelpKey N = new HelpKey(Keys.N, 15, 9);
			private readonly static HelpKey M = new HelpKey(Keys.M, 17, 9);
			private readonly static HelpKey COMMA = new HelpKey(Keys.Oemcomma, 19, 9, "<", ",");
			private readonly static HelpKey PERIOD = new HelpKey(Keys.OemPeriod, 21, 9, ">", ".");
			private readonly static HelpKey SLASH = new HelpKey(Keys.OemQuestion, 23, 9, "?", "/");
			private readonly static HelpKey RSHIFT = new HelpKey(Keys.RShiftKey, 25, 9, 5, 2, "Shift", ICON_SHIFT, 1);

			#endregion

			#region Definitions: Fifth Row

			private readonly static HelpKey LCONTROL = new HelpKey(Keys.LControlKey, 0, 11, 4, 2, "Ctrl", ICON_CTRL, 4);
			private readonly static HelpKey LWIN = new HelpKey(Keys.LWin, 4, 11, 3, 2, "\uF009", null);
			private readonly static HelpKey LALT = new HelpKey(Keys.Alt, 7, 11, 3, 2, "Alt", ICON_ALT, 2);
			private readonly static HelpKey SPACE = new HelpKey(Keys.Space, 10, 11, 10, 2, "");
			private readonly static HelpKey ALTGR = new HelpKey(Keys.Menu, 20, 11, 3, 2, "Alt Gr", null);
			private readonly static HelpKey RWIN = new HelpKey(Keys.RWin, 23, 11, 2, 2, "\uF009", null);
			private readonly static HelpKey MENU = new HelpKey(Keys.Apps, 25, 11, 2, 2, "\uF0C9", null);
			private readonly static HelpKey RCONTROL = new HelpKey(Keys.RControlKey, 27, 11, 3, 2, "Ctrl", ICON_CTRL, 4);

			#endregion

		}
		#endregion
	}
}
