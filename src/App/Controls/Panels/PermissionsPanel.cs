/*
 * Lets the user grant or revoke each permission for every connected client through a clickable
 * table. Start builds one column per permission, skipping the first enum value, and rebuilds the
 * rows whenever the client list changes. Each cell shows checked when the permission is granted,
 * implied when the client has it without a grant, and unchecked otherwise. Clicking a cell toggles
 * that permission and rebuilds the table. Clients without a user name are drawn faded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Actions;
using Timer = System.Windows.Forms.Timer;

namespace PelreLia.App.Controls.Panels {
	public sealed class PermissionsPanel : DialogPanel, IPanel, ITickable {
		private const int TABLE_WIDTH = 620;
		private const int PERM_COLUMN_WIDTH = 48;

		private const string ICON_CHECKED = "\uf046";
		private const string ICON_IMPLIED = "\uf045";
		private const string ICON_UNCHECKED = "\uf096";


		private readonly Table tblPermissions;
		private readonly Permissions[] values = (Permissions[]) Enum.GetValues(typeof(Permissions));


		public PermissionsPanel() {
			SuspendLayout();

			tblPermissions = new Table {
				Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right),
				Name = nameof(tblPermissions),
				Font = new Font("Consolas", 12.0f),
				TableWidth = TABLE_WIDTH,
				NoItemText = "No clients detected",
				Location = new Point(32, 32),
				Size = new Size(Width - 64, Height-64)
			};

			Controls.Add(tblPermissions);


			Padding = new Padding(0);
			ResumeLayout(false);
		}

		public void Start(Core core) {
			InitTable();

			ActionSources.Changed += UpdateTable;
		}

		public void OnTick() {
		}

		private void InitTable() {
			tblPermissions.Clear();
			tblPermissions.AddColumn("client", " Client", 0);
			// Column i shows values[i] and carries it as its Tag, so column and row cell indexes
			// line up with the enum order.
			for (int i = 1; i < values.Length; i++) {
				var column = tblPermissions.AddColumn("perm"+i, values[i].Icon(), PERM_COLUMN_WIDTH);
				column.Clickable = true;
				column.Tag = values[i];
				column.ToolTipTitle = $"Permission: {values[i]}";
				column.ToolTipText = values[i].HelpText();
			}

			UpdateTable();
		}

		private void UpdateTable() {
			tblPermissions.ClearRows();
			foreach (var remote in ActionSources.Clients) {
				// Rows start faded at alpha 64 and become fully opaque only when the client
				// reports a user name.
				byte alpha = 64;
				string label = " " + remote.Name;

				if (!string.IsNullOrEmpty(remote.UserName)) {
					alpha = 255;
					label += " (" + remote.UserName + ")";
				}

				var cells = new Table.Cell[values.Length];
				cells[0] = new Table.Cell(label, false);
				
				for (int i = 1; i < values.Length; i++) {
					var p = values[i];
					var implied = remote.HasPermission(p);
					var granted = remote.IsGranted(p);
					// A grant wins over an implied permission, so an explicitly granted permission
					// always shows as checked.
					cells[i] = new Table.Cell((granted ? ICON_CHECKED : (implied ? ICON_IMPLIED : ICON_UNCHECKED)), granted);
					// p is declared inside the loop, so each handler captures its own permission
					// rather than the final value of i.
					cells[i].Clicked += (cell) => {
						remote.Toggle(p);
						UpdateTable();
					};
				}

				var row = tblPermissions.AddRow(cells);
				row.Tag = remote;
				row.Alpha = alpha;
			}

			tblPermissions.Invalidate();
		}
		





		protected override void OnResize(EventArgs eventargs) {
			base.OnResize(eventargs);

			// Font size is 2.5% of the height, clamped to 10–18: a 600 px panel gets 15 px text.
			var fontSize = MathExtensions.ClampRounded(ClientRectangle.Height * 0.025f, 10, 18);
			Font = new Font(Font.FontFamily, fontSize, FontStyle.Regular, GraphicsUnit.Pixel);

			// The table is 140 px narrower than the client area but never narrower than 320 px.
			tblPermissions.TableWidth = Math.Max(320, ClientSize.Width - 140);
			// Rows are one sixteenth of the height, clamped to 24–48: 600 px gives 37.5.
			tblPermissions.RowHeight = (ClientSize.Height * 0.0625f).Clamp(24, 48);

			int x = (int) ContentRectangle.X;
			int y = (int) ContentRectangle.Y;
			tblPermissions.Location = new Point(x + 32, y + 32);
			// Keeps a 32 px margin from the content origin on each side, subtracting the top
			// offset twice so the bottom margin matches it.
			tblPermissions.Size = new Size(Width - 64, Height - 32 - (y*2));
		}


		#region ITickable

		/// <summary>
		/// Ticker name comes from the control's Name, which is "tblPermissions" only for the inner
		/// table, not for this panel.
		/// </summary>
		string ITickable.Name => Name;

		#endregion
	}
}
