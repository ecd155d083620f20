/*
 * Keeps rolling counts of packets received, lost and sent over the last SAMPLES tick intervals.
 * Each packet increments the current slot of a ring buffer. Once an interval has passed, OnTick
 * publishes the sums of all slots, then moves each ring to its next slot and clears it. Reset only
 * sets a flag; the next received packet then re-zeroes the received and lost rings and restarts
 * index tracking.
 */
using System;

namespace PelreLia.App.Net {
    internal class Stats {
        public const int SAMPLES = 7;

        private readonly uint[] goodSamples = new uint[SAMPLES];
        private readonly uint[] lostSamples = new uint[SAMPLES];
        private readonly uint[] sentSamples = new uint[SAMPLES];
        private ushort lastPacketIndex;
        private uint goodPos;
        private uint lostPos;
        private uint sentPos;
        private DateTime marker;
        private uint packetsReceived;
        private uint packetsDropped;
        private uint packetsSent;

        private bool awaitingFirstPacket = true;

        public uint PacketsReceived {
            get {
                lock (this) {
                    return packetsReceived;
                }
            }
        }

        public uint PacketsDropped {
            get {
                lock (this) {
                    return packetsDropped;
                }
            }
        }

        public uint PacketsSent {
            get {
                lock (this) {
                    return packetsSent;
                }
            }
        }

        public void Reset() {
            awaitingFirstPacket = true;
        }

        public void OnReceivePacket(Packet packet) {
            if (awaitingFirstPacket) {
                awaitingFirstPacket = false;
                lastPacketIndex = packet.PacketIndex;
                // Only the received and lost rings are cleared here; the sent ring keeps its
                // counts.
                MathExtensions.Zero(goodSamples);
                goodSamples[goodPos] = 1;
                MathExtensions.Zero(lostSamples);
                marker = DateTime.UtcNow;
            } else {
                lock (this) {
                    ushort newPacketIndex = packet.PacketIndex;
                    // The byte cast measures gaps modulo 256 across index wrap; for example, a
                    // last index of 65535 and a new one of 2 give 3. A gap of exactly 1 counts as
                    // no loss.
                    ushort difference = (byte) (newPacketIndex - lastPacketIndex);
                    if (difference > 1) {
                        lostSamples[lostPos] += difference;
                    }
                    lastPacketIndex = newPacketIndex;
                    ++goodSamples[goodPos];
                }
            }
        }

        public void OnSendPacket(Packet packet) {
            lock (this) {
                ++sentSamples[sentPos];
            }
        }

        public void OnTick() {
            // The threshold is 1000/7 ms, so the seven slots together span about one second.
            if ((DateTime.UtcNow - marker).TotalMilliseconds > 142.85714285714286) {
                lock (this) {
                    packetsReceived = MathExtensions.Sum(goodSamples);
                    packetsDropped = MathExtensions.Sum(lostSamples);
                    packetsSent = MathExtensions.Sum(sentSamples);
                    // Clearing the slot just moved to drops the oldest interval from the next
                    // sums.
                    goodSamples[goodPos = (goodPos + 1) % SAMPLES] = 0;
                    lostSamples[lostPos = (lostPos + 1) % SAMPLES] = 0;
                    sentSamples[sentPos = (sentPos + 1) % SAMPLES] = 0;
                }
                marker = DateTime.UtcNow;
            }
        }
    }
}
