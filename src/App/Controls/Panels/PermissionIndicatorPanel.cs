/*
 * Draws one icon per permission in a two-row grid to show what the current client holds.
 * Permissions held, or all of them under Full, use the highlight colour. When the core reports a
 * denied permission, its icon flashes red for 50 ticks, counted down by OnTick. Start must run
 * before the first paint, because OnPaint reads the core's connection and permissions. A local
 * connection paints only the background.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.Util;

namespace PelreLia.App.Controls.Panels {
	public class PermissionIndicatorPanel : Panel, IHighlightControl {
		private Core core;
		

		private readonly Permissions[] values = (Permissions[]) Enum.GetValues(typeof(Permissions));
		private bool invert;

		private int deniedTicks;
		private Permissions denied;


		public bool Invert {
			get => invert;
			set {
				if (invert != value) {
					invert = value;
					Invalidate();
				}
			}
		}

		public PermissionIndicatorPanel() {
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
		}

		public void Start(Core core) {
			this.core = core;
			core.SourceNameChanged += HandleSourceNameChanged;
			core.ClientPermissionsChanged += HandlePermissionsChanged;
			core.PermissionDenied += HandlePermissionDenied;
		}

		private void HandlePermissionDenied(Permissions denied) {
			// Restarts the flash countdown; a second denial replaces the first rather than adding
			// to it.
			deniedTicks = 50;
			this.denied = denied;
		}

		private void HandleSourceNameChanged(string sourceName) {
			Invalidate();
		}

		private void HandlePermissionsChanged() {
			Invalidate();
		}

		public void OnTick() {
			if (deniedTicks > 0) {
				deniedTicks--;
				Invalidate();
			}

			// Once the countdown reaches zero the denied set is cleared, so no icon stays red.
			if (deniedTicks == 0)
				denied = Permissions.None;
		}

		protected override void OnPaint(PaintEventArgs e) {
			var fgBrush = new SolidBrush(ForeColor);
			var bgBrush = new SolidBrush(BackColor);
			e.Graphics.FillRectangle((Invert ? fgBrush : bgBrush), ClientRectangle);

			if (core.Connection.IsLocal) return;

			var perms = core.ClientPermissions;

			// Two enum values are left out and the rest are split over two rows, rounded up: 8
			// values give 3 columns and 9 give 4.
			int columns = ((values.Length - 2) / 2) + ((values.Length - 2) % 2);
			float rowHeight = ClientSize.Height * 0.5f;
			// Cells are square at half the height unless the width cannot fit that many columns.
			float columnWidth = Math.Min(rowHeight, ClientSize.Width / (float) columns);

			var font = new Font(Fonts.FontAwesome, (rowHeight * 0.6f), FontStyle.Regular, GraphicsUnit.Pixel);
			var brush = new SolidBrush(HighlightColour);

			var onBrush = Invert ? bgBrush : fgBrush;
			// Flashes every 5 ticks: deniedTicks 45–49 give 9 (odd, normal brush) and 40–44 give 8
			// (even, red).
			var deniedBrush = (deniedTicks/5) % 2 == 0 ? Brushes.Red : onBrush;

			// Fills columns right to left, top row then bottom, while the mask shifts down from
			// bit 5. With 3 columns, bits 32 and 16 land in column 2, 8 and 4 in column 1, and 2
			// and 1 in column 0.
			for (int ci = columns - 1, mask = 0b100000; ci >= 0 && mask > 0; ci--)
				for (int ri = 0; ri < 2 && mask > 0; mask >>= 1, ri++) {
					bool on = (perms & (Permissions) mask) != 0 || perms.HasFlag(Permissions.Full);
					bool isDenied = (denied & (Permissions) mask) != 0;

					var r = new RectangleF(ClientRectangle.X + ci*columnWidth, ClientRectangle.Y + ri*rowHeight, columnWidth, rowHeight);
					var f = (ri == 0 ? StringFormats.BOTTOM_BOX : StringFormats.TOP_BOX);
					e.Graphics.DrawString(((Permissions) mask).Icon(), font, (isDenied ? deniedBrush : (on ? brush : onBrush)), r, f);
				}
		}
	}
}
