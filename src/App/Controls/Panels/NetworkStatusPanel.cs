/*
 * Shows the live file transfers as stacked boxes and a connection statistics block along the
 * bottom of the panel. FileTransferManager events add and remove transfers from a shared list.
 * OnTick copies the packet counters from Connection into fields and repaints while the panel is
 * visible. OnPaint reads that list under its lock and reads the copied counters, not the
 * connection. Good and bad colours are taken from the foreground colour, with its hue moved
 * towards green or red.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelreLia.App.Net;
using PelreLia.App.Net.File;
using PelreLia.Util;

namespace PelreLia.App.Controls.Panels
{
    public sealed class NetworkStatusPanel : DialogPanel, ITickable
    {
        /// <summary>
        /// Every access takes a lock on this list, because the transfer handlers and painting both
        /// use it.
        /// </summary>
        readonly List<FileTransfer> transfers = new List<FileTransfer>();

        /// <summary>
        /// Bar values are scaled against this, so 1000 fills a bar.
        /// </summary>
        const uint STAT_BAR_MAX = 1000;

        /// <summary>
        /// These are copied from Connection on each tick so painting never reads the connection
        /// itself.
        /// </summary>
        string sourceName;
        uint packetsReceived;
        uint packetsDropped;
        uint packetsSent;

        internal FileTransferManager FileTransferManager {
            get {
                return fileTransferManager;
            }
            set {
                // The old manager's handlers are removed and the list is cleared first, so
                // transfers from a replaced manager neither stay on screen nor keep arriving.
                if (fileTransferManager != null) {
                    fileTransferManager.TransferStarted -= HandleTransferStarted;
                    fileTransferManager.TransferStopped -= HandleTransferEnded;
                }

                lock (transfers)
                    transfers.Clear();

                fileTransferManager = value;

                if (fileTransferManager != null) {
                    fileTransferManager.TransferStarted += HandleTransferStarted;
                    fileTransferManager.TransferStopped += HandleTransferEnded;
                }

                Invalidate();
            }
        }

        FileTransferManager fileTransferManager;
        internal Connection Connection { get; set; }

        public NetworkStatusPanel()
        {
            Text = "Network Status Monitor";
        }

        void HandleTransferStarted(FileTransfer transfer)
        {
            lock (transfers)
                transfers.Add(transfer);

            Invalidate();
        }

        void HandleTransferEnded(FileTransfer transfer)
        {
            lock (transfers)
                transfers.Remove(transfer);

            Invalidate();
        }

        public void OnTick()
        {
            if (Connection != null)
            {
                sourceName = Connection.SourceName;
                packetsReceived = Connection.Stats.PacketsReceived;
                packetsDropped = Connection.Stats.PacketsDropped;
                packetsSent = Connection.Stats.PacketsSent;
            }

            // Counters still refresh while hidden, but a repaint is only asked for when the panel
            // can be seen.
            if (Visible)
                Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Pen pen = new Pen(ForeColor, 1.0f);
            Brush textBrush = new SolidBrush(ForeColor);
            Brush clientBrush = new SolidBrush(BackColor);

            HSV hsv = ForeColor.getHSV();
            Color goodColor = hsv.WithApproximateHue(120, 30).GetColor();
            Color badColor = hsv.WithApproximateHue(0, 30).GetColor();

            Brush goodBrush = new SolidBrush(goodColor);
            Brush badBrush = new SolidBrush(badColor);
            Pen goodPen = new Pen(goodColor, 1.0f);
            Pen badPen = new Pen(badColor, 1.0f);

            lock (transfers)
                DrawTransfers(e.Graphics, pen, goodPen, badPen, textBrush, goodBrush, badBrush);

            DrawStats(e.Graphics, clientBrush, pen, goodPen, badPen, textBrush, goodBrush, badBrush);
        }

        private void DrawStats(Graphics g, Brush bgBrush, Pen pen, Pen goodPen, Pen badPen, Brush brush, Brush goodBrush, Brush badBrush)
        {
            SolidBrush hlBrush = new SolidBrush(HighlightColour);
            // A 104 px box pinned 4 px above the bottom holds a 17 px heading and three 27 px bar
            // rows.
            RectangleF rect = new RectangleF(4, ClientRectangle.Height - 108, ClientRectangle.Width - 8, 104);
            g.FillRectangle(bgBrush, rect);
            g.DrawRectangle(pen, rect);
            RectangleF fileRect = new RectangleF(rect.X + 2, rect.Y + 4, rect.Width - 4, 16);

            g.DrawString("Connection Statistics", Font, hlBrush, fileRect, StringFormats.LEFT_BOX);
            fileRect.Offset(0, 17);

            // An empty source name shows only the sent-packet bar.
            if (sourceName == "")
            {
                DrawBar(g, brush, brush, ref fileRect, "Packets sent: " + packetsSent.ToString() + "/sec", packetsSent);
                return;
            }

            uint totalPackets = packetsReceived + packetsDropped;
            // For example, 950 received and 50 dropped gives 5.00%. With no packets at all, the
            // loss reads as 100%.
            float packetLoss = totalPackets > 0 ? (float)packetsDropped / totalPackets * 100.0f : 100.0f;

            DrawBar(g, brush, goodBrush, ref fileRect, "Packets received: " + packetsReceived.ToString() + "/sec", packetsReceived);
            DrawBar(g, brush, badBrush, ref fileRect, "Packets lost: " + packetsDropped.ToString() + "/sec", packetsDropped);
            // Loss is scaled by ten so that 100% maps to the full 1000-unit bar; 5.00% becomes 50,
            // a twentieth of the width.
            DrawBar(g, brush, brush, ref fileRect, "Packet loss: " + packetLoss.ToString("F2") + "%", (uint)(packetLoss * 10));
        }

        void DrawBar(Graphics g, Brush textBrush, Brush barBrush, ref RectangleF textRect, string text, uint value)
        {
            g.DrawString(text, Font, textBrush, textRect, StringFormats.LEFT_BOX);

            // The value is clamped against STAT_BAR_MAX and divided by it to give the share of the
            // width; 250 packets/sec fills a quarter of the bar.
            float barVal = (float)value.Clamp(STAT_BAR_MAX) / STAT_BAR_MAX;

            g.FillRectangle(barBrush, textRect.X + 2, textRect.Bottom + 2, (textRect.Width - 4) * barVal, 6);
            // Moves the caller's rectangle down one row, so successive DrawBar calls stack without
            // tracking positions themselves.
            textRect.Offset(0, 27);
        }

        private void DrawTransfers(Graphics g, Pen pen, Pen goodPen, Pen badPen, Brush brush, Brush goodBrush, Brush badBrush)
        {
            Color chunksColor = ForeColor.WithAlpha(127);
            Brush brChunks = new SolidBrush(chunksColor);
            // Each transfer gets a 56 px box, starting below the panel heading and stacked 4 px
            // apart.
            RectangleF rect = new RectangleF(4, 34, ClientRectangle.Width - 8, 56);

            foreach (FileTransfer transfer in transfers)
            {
                float progressWidth = rect.Width - 4;
                float percentage = (float)transfer.Progress / transfer.Chunks;
                int iPercentage = (int)(percentage * 100);
                bool isStreaming = transfer == FileTransferManager.StreamingTransfer;
                // Sending transfers use the good colour and receiving transfers use the bad
                // colour.
                Brush brNow = transfer.Sending ? goodBrush : badBrush;
                string infoText = transfer.Info;

                g.DrawRectangle(pen, rect);
                RectangleF fileRect = new RectangleF(rect.X + 2, rect.Y + 4, rect.Width - 4, 16);
                g.DrawString(transfer.Name, Font, brNow, fileRect, StringFormats.LEFT_BOX);
                g.DrawString(iPercentage.ToString() + "%", Font, brush, fileRect, StringFormats.RIGHT_BOX);
                fileRect.Offset(0, 17);

                if (infoText != null)
                    g.DrawString(infoText, Font, brNow, fileRect, StringFormats.LEFT_BOX);
                else if (!transfer.Sending)
                    g.DrawString("Receiving from " + transfer.RemoteHost, Font, brNow, fileRect, StringFormats.LEFT_BOX);

                g.DrawString(transfer.Progress.ToString() + "/" + transfer.Chunks.ToString(), Font, brush, fileRect, StringFormats.RIGHT_BOX);

                RectangleF chunksRect = new RectangleF(rect.X + 2, rect.Bottom - 16, progressWidth, 6);

                // The upper bar is solid for a sending transfer. For a receiving one, it shows
                // which chunks have arrived over a translucent track.
                if (transfer.Sending)
                    g.FillRectangle(brNow, chunksRect);
                else
                {
                    g.FillRectangle(brChunks, chunksRect);
                    DrawChunks(g, brNow, chunksRect, transfer);
                }

                g.FillRectangle(brChunks, rect.X + 2, rect.Bottom - 8, progressWidth, 6);

                float progX = rect.X + 2;
                float progWidth = percentage * progressWidth;

                // The streaming transfer shows only a 12 px marker at the progress front. At 50%
                // of a 196 px bar, it is drawn at offset 86 with width 12.
                if (isStreaming && progWidth > 12)
                {
                    progX += progWidth - 12;
                    progWidth = 12;
                }

                g.FillRectangle(brNow, progX, rect.Bottom - 8, progWidth, 6);
                rect.Offset(0, rect.Height + 4);
            }
        }

        void DrawChunks(Graphics g, Brush fillBrush, RectangleF chunksRect, FileTransfer transfer)
        {
            int numChunks = transfer.Chunks;
            // Each chunk gets an equal share of the bar width. Runs of consecutive received chunks
            // are merged, so one rectangle is drawn per run.
            float chunkWidth = chunksRect.Width / numChunks;

            bool[] chunks = transfer.DownloadState;

            int count = -1;

            for (int i = 0; i < numChunks; i++)
            {
                if (chunks[i])
                {
                    if (count < 0)
                        count = i;
                }
                else if (count >= 0)
                {
                    RectangleF cRect = new RectangleF(chunksRect.X + count * chunkWidth, chunksRect.Y, (i - count) * chunkWidth, chunksRect.Height);
                    g.FillRectangle(fillBrush, cRect);
                    count = -1;
                }
            }

            // A run that reaches the last chunk has no missing chunk after it to close it. For
            // states [T,T,F,T] on a 100 px bar, the loop draws 0–50 and this draws 75–100.
            if (count >= 0)
            {
                RectangleF cRect = new RectangleF(chunksRect.X + count * chunkWidth, chunksRect.Y, (numChunks - count) * chunkWidth, chunksRect.Height);
                g.FillRectangle(fillBrush, cRect);
            }
        }

        string ITickable.Name => Name;
    }
}
