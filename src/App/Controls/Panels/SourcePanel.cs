/*
 * Shows a dialog panel that lists playback sources in a table: one fixed row for the local host,
 * then one row for each discovered remote host. Start must be called first, because it supplies
 * the action manager and connection; until then UpdateTable leaves the table empty. Host name
 * changes, source changes and host status changes each rebuild all rows. Selecting a row sends a
 * SelectSource action with the row's host name (empty for the local host) and hides the panel.
 */
#region Using Directives

using PelreLia.App.Actions;
using PelreLia.App.Net;
using PelreLia.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

#endregion

// ReSharper disable CheckNamespace
namespace PelreLia.App.Controls.Panels
{
    public class SourcePanel : DialogPanel, IPanel, ITickable
    {
        #region Private Fields


        private const string ICON_LOCAL = "\uF108";

        private const string ICON_REMOTE = "\uF0E8";

        private const string ICON_EDIT = "\uF040";

        private readonly Table tblSources;

        private ActionManager actionManager;

        private Connection connection;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Ordering and the duplicate check in AddSource both use HostInfo's own comparison.
        /// </summary>
        private readonly ISet<HostInfo> discoveredHosts = new SortedSet<HostInfo>();

        #endregion

        #region Constructors

        public SourcePanel()
        {
            InitializeComponent();

            SuspendLayout();

            // Initial size comes from the client size at construction; OnResize recalculates it
            // later.
            tblSources = new Table
                         {
                             Anchor =
                                 AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                             Name = "tblPermissions",
                             Font = new Font("Consolas", 12f, FontStyle.Regular, GraphicsUnit.Pixel),
                             TableWidth = 0,
                             NoItemText = "",
                             Location = new Point(3, 3),
                             Size = new Size(ClientSize.Width - 3, ClientSize.Height - 6)
                         };

            tblSources.RowSelected += HandleSourceChanged;

            Controls.Add(tblSources);

            Padding = new System.Windows.Forms.Padding(0);
            ResumeLayout(false);

        }

        #endregion

        #region Public Methods

        public void Start(Core core)
        {
            actionManager = core.ActionManager;
            connection = core.Connection;

            InitTable();

            // Each call to Start adds another pair of handlers, and each one rebuilds the table.
            connection.SourceNameChanged += (name) => { UpdateTable(); };
            connection.HostNameChanged += (hostName) => { UpdateTable(); };
        }

        string ITickable.Name => Name;

        /// <summary>
        /// nothing to tick on
        /// </summary>
        public void OnTick()
        {

        }

        protected override void OnUpdateHighlight(Color highlightColour)
        {
            base.OnUpdateHighlight(highlightColour);

            BorderColour = highlightColour;
        }

        #endregion


        #region Private Methods

        public void AddSource(HostInfo source)
        {
            // A host already in the set is ignored, so its StatusChanged handler is attached only
            // once.
            if (discoveredHosts.Contains(source))
                return;

            source.StatusChanged += (host) => { UpdateTable(); };

            discoveredHosts.Add(source);
            UpdateTable();
        }

        private void HandleSourceChanged(Table.Row row)
        {
            // Selections made while hidden, or before Start has supplied a connection, are
            // ignored.
            if (!Visible || connection == null)
            {
                return;
            }

            // The row tag holds the host name, or an empty string for the local host.
            actionManager.HandleAction(ActionSources.Internal, "SelectSource", row.Tag.ToString());

            UpdateTable();
            Visible = false;
        }

        private void InitTable()
        {
            tblSources.Clear();

            tblSources.AddColumn("icon", "", 32);
            tblSources.AddColumn("server", "Server", -25);
            tblSources.AddColumn("status", "Status", -50);
            tblSources.AddColumn("ip", "IP", -25);
            tblSources.AddColumn("edit", "", 32);

            UpdateTable();
        }

        private void UpdateTable()
        {
            // Rows are rebuilt from scratch on every update, and the columns are kept.
            tblSources.ClearRows();

            if (connection == null)
            {
                return;
            }

            // The edit cell exists only on the local row and opens settings at the host name
            // field.
            Table.Cell edit = new Table.Cell(ICON_EDIT, false) {Clickable = true};
            edit.Clicked += (sender) =>
                            {
                                actionManager.HandleAction(ActionSources.Internal, "ShowSettings", "txtHostName");
                            };

            Table.Row row = tblSources.AddRow(new Table.Cell(ICON_LOCAL, false),
                                              new Table.Cell(connection.HostName, false),
                                              new Table.Cell("Local Host (Server)", false),
                                              new Table.Cell("", false),
                                              edit);
            // The local row is selected when the connection's SourceName is empty.
            row.Selected = connection.SourceName == "";
            row.Selectable = true;
            row.Tag = "";

            foreach (HostInfo host in discoveredHosts)
            {
                row = tblSources.AddRow(
                                        new Table.Cell(ICON_REMOTE, false),
                                        new Table.Cell(host.HostName.StartsWith("?") ? "UNKNOWN" : host.HostName,
                                                       false),
                                        new Table.Cell(host.Status, false),
                                        new Table.Cell(host.Address, false));

                row.Selected = connection.SourceName == host.HostName;
                // Only hosts reporting version 2 can be selected.
                row.Selectable = host.Version == 2;
                row.Tag = host.HostName;
                // Opacity shows the state: 64 for rows that cannot be selected, 255 for online
                // hosts and 128 for offline ones.
                row.Alpha = (byte) (!row.Selectable ? 64 : host.Online ? 255 : 128);
            }

            tblSources.Invalidate();
        }

        #endregion

        #region Overrides

        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);

            // Row height is 10% of the client height, clamped to 24–48: 300 gives 30, and 600
            // would give 60 but is capped at 48.
            tblSources.RowHeight = ((float) ClientSize.Height * 0.1f).Clamp(24f, 48f);
            tblSources.Location = new Point(3, 3);
            tblSources.Size = new Size(ClientSize.Width - 6, ClientSize.Height - 6);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

    }
}
