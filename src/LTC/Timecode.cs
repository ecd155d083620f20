/*
 * Represents one timecode value (hours, minutes, seconds, frames, four user-bit bytes and flags)
 * and renders it as linear timecode audio. Frame-rate, sample-rate and waveform-shape settings are
 * static and shared by every value; setting SampleRate or FramerateK recomputes the derived frame
 * and sample counts that the constructors, TotalFrames, Advance and the renderer read. The byte[]
 * conversion packs a value into the 80-bit LTC frame with a parity bit, and the float[] conversion
 * feeds those bits through AppendSamples to make one frame of biphase-mark samples. Merge and
 * Advance let a producer keep a free-running value that only jumps when an incoming value strays
 * beyond a tolerance.
 */
using PelreLia.App;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PelreLia.LTC {
    struct Timecode {

        static float maxAmplitude = 0.7f;
        public static float MaxAmplitude {
            get {
                return maxAmplitude;
            }
            set {
                maxAmplitude = value.Clamp(0.01f, 1f);
            }
        }

        /// <summary>
        /// Roundness sets how much of each level segment is a half-sine ramp, and Sharpness raises
        /// the ramp's floor (see AppendSamples); like MaxAmplitude, both are read at render time,
        /// so a change applies from the next frame rendered.
        /// </summary>
        static double roundness = 0.5;
        public static double Roundness {
            get {
                return roundness;
            }
            set {
                roundness = value.Clamp(0.01, 1.0);
            }
        }

        static double sharpness = 0.0;
        public static double Sharpness {
            get {
                return sharpness;
            }
            set {
                sharpness = value.Clamp(0.0, 1.0);
            }
        }

        const int BITS_PER_SYMBOL = 8;
        const int SYMBOLS_PER_FRAME = 10;
        const int BITS_PER_FRAME = BITS_PER_SYMBOL * SYMBOLS_PER_FRAME;
        static int sampleRate = 48000;
        public static int SampleRate {
            get => sampleRate;
            set {
                sampleRate = value;
                UpdateSamples();
            }
        }

        public static int MaxFrame { get; private set; } = 30;

        static int frameRateK = 30000;
        public static int FramerateK {
            get => frameRateK;
            set {
                frameRateK = value;
                UpdateSamples();
            }
        }

        public static double FramesPerSecond { get; private set; } = 30;

        public static double FramesPerMinute { get; private set; } = FramesPerSecond * 60;

        public static double FramesPerHour { get; private set; } = FramesPerMinute * 60;

        public static double MillisecondsPerFrame { get; private set; } = 1000000.0 / FramerateK;

        /// <summary>
        /// These defaults equal what UpdateSamples gives for 48000 Hz at 30 fps (1600 samples per
        /// frame, 20 per bit, no padding), because UpdateSamples only runs from the setters.
        /// </summary>
        static int samplesPerBit = 20;
        static int samplePaddingPerFrame = 0;
        static int samplePaddingPerSecond = 0;

        /// <summary>
        /// At 48000 Hz and 29.97 fps a frame is 1601.6 samples. Twenty samples per bit cover 1600
        /// of them, the whole leftover sample becomes samplePaddingPerFrame 1, and the remaining
        /// 0.6 times 29.97 frames gives samplePaddingPerSecond 18.
        /// </summary>
        private static void UpdateSamples() {
            FramesPerSecond = FramerateK * 0.001;
            MaxFrame = (int)Math.Floor(FramesPerSecond);
            FramesPerMinute = FramesPerSecond * 60;
            FramesPerHour = FramesPerMinute * 60;
            MillisecondsPerFrame = 1000000.0 / FramerateK;
            double samplesPerFrame = SampleRate / FramesPerSecond;
            samplesPerBit = (int)Math.Floor(samplesPerFrame / BITS_PER_FRAME);
            int integralSamplesPerFrame = samplesPerBit * BITS_PER_FRAME;
            double fractionalSamplesPerFrame = samplesPerFrame - integralSamplesPerFrame;
            samplePaddingPerFrame = 0;
            while (fractionalSamplesPerFrame >= 1) {
                samplePaddingPerFrame++;
                fractionalSamplesPerFrame--;
            }
            samplePaddingPerSecond = 0;
            fractionalSamplesPerFrame *= FramesPerSecond;
            while (fractionalSamplesPerFrame >= 1) {
                samplePaddingPerSecond++;
                fractionalSamplesPerFrame--;
            }
        }

        public static readonly Timecode ZERO = new(0);

        public short Hours { get; private set; }
        public short Minutes { get; private set; }
        public short Seconds { get; private set; }
        public short Frames { get; private set; }
        public short Milliseconds => (short)(Frames * MillisecondsPerFrame);
        public byte[] UserBits { get; }
        public bool DropFrame { get; }
        public bool ColourFrame { get; }

        /** Transient */
        public int TotalFrames => (int)Math.Round((Hours * 3600 + Minutes * 60 + Seconds) * FramesPerSecond) + Frames;
        /** Transcient */
        public bool AutoRun { get; set; }

        public Timecode(long frames) : this(frames, "") { }
        /// <summary>
        /// Floor makes negative counts borrow from the hour: -30 frames at 30 fps becomes
        /// -1:59:59:00, which the byte[] conversion sends as hour 23. At 30 fps, 1865 frames gives
        /// 00:01:02:05.
        /// </summary>
        public Timecode(long frames, object userBits) {
            this = default;
            double framesLeft = frames;
            double hoursLeft = Math.Floor(framesLeft / FramesPerHour);
            framesLeft -= hoursLeft * FramesPerHour;
            double minsLeft = Math.Floor(framesLeft / FramesPerMinute);
            framesLeft -= minsLeft * FramesPerMinute;
            double secsLeft = Math.Floor(framesLeft / FramesPerSecond);
            framesLeft -= secsLeft * FramesPerSecond;
            Hours = (short)hoursLeft;
            Minutes = (short)minsLeft;
            Seconds = (short)secsLeft;
            Frames = (short)Math.Floor(framesLeft);

            while (Frames >= FramesPerSecond) {
                Seconds++;
                Frames -= (short)MaxFrame;
            }

            UserBits = ParseUserBits(userBits);
        }

        public Timecode(short hours, short minutes, short seconds, short frames) : this(hours, minutes, seconds, frames, "", false, false) { }
        public Timecode(short hours, short minutes, short seconds, short frames, object userBits) : this(hours, minutes, seconds, frames, userBits, false, false) { }
        public Timecode(short hours, short minutes, short seconds, short frames, object userBits, bool dropFrame) : this(hours, minutes, seconds, frames, userBits, dropFrame, false) { }
        public Timecode(short hours, short minutes, short seconds, short frames, object userBits, bool dropFrame, bool colourFrame) {
            this = default;
            Hours = hours;
            Minutes = minutes;
            Seconds = seconds;
            Frames = frames;
            UserBits = ParseUserBits(userBits);
            DropFrame = dropFrame;
            ColourFrame = colourFrame;
        }

        public Timecode(TimeSpan time) : this(time, "", false, false) { }
        public Timecode(TimeSpan time, object userBits) : this(time, userBits, false, false) { }
        public Timecode(TimeSpan time, object userBits, bool dropFrame) : this(time, userBits, dropFrame, false) { }
        /// <summary>
        /// Only the Hours, Minutes and Seconds components are used, so whole days are dropped;
        /// milliseconds truncate to frames, so 500 ms at 30 fps gives frame 15.
        /// </summary>
        public Timecode(TimeSpan time, object userBits, bool dropFrame, bool colourFrame) {
            this = default;
            short frames = (short)(time.Milliseconds / MillisecondsPerFrame);
            Hours = (short)time.Hours;
            Minutes = (short)time.Minutes;
            Seconds = (short)time.Seconds;
            Frames = frames;
            UserBits = ParseUserBits(userBits);
            DropFrame = dropFrame;
            ColourFrame = colourFrame;
        }

        /// <summary>
        /// Keeps this value when value has the same frame total and AutoRun state, or when both run
        /// and value is at most toleranceLeading ahead or toleranceTrailing behind; otherwise it
        /// adopts value. With 3 and 3, a running 100 that meets a running 102 stays 100, but one
        /// that meets 104 becomes 104.
        /// </summary>
        public Timecode Merge(Timecode value, int toleranceLeading = 3, int toleranceTrailing = 3) {
            if (value.TotalFrames == TotalFrames && AutoRun == value.AutoRun) {
                return this;
            }
            if (AutoRun && value.AutoRun) {
                int d = value.TotalFrames - TotalFrames;
                if (d <= toleranceLeading && d >= toleranceTrailing * -1) {
                    return this;
                }
            }
            return value;
        }

        /** Convenient method to use on a Timecode producer (not a consumer) */
        public Timecode Advance() {
            // Mutates this copy and returns it, so a caller holding a copy must store the result.
            // Frames wrap on reaching FramesPerSecond, so at 29.97 fps they run 0 to 29, and hour
            // 23 is followed by hour 0.
            if (!AutoRun) {
                return this;
            }
            Frames++;
            if (Frames < FramesPerSecond) {
                return this;
            }
            Frames = 0;
            Seconds++;
            if (Seconds < 60) {
                return this;
            }
            Seconds = 0;
            Minutes++;
            if (Minutes < 60) {
                return this;
            }
            Minutes = 0;
            Hours++;
            if (Hours < 24) {
                return this;
            }
            Hours = 0;
            return this;
        }

        /// <summary>
        /// Strings are padded with spaces and cut to four ASCII characters, so "AB" becomes "AB  ";
        /// ints are split low byte first; any other object, null included, gives four zero bytes.
        /// </summary>
        static byte[] ParseUserBits(object userBits) {
            if (userBits is string) {
                string asString = (userBits + "    ").Substring(0, 4);
                return Encoding.ASCII.GetBytes(asString);
            } else if (userBits is DateTime) {
                DateTime asDate = (DateTime)userBits;
                // Reads the decimal digits as hex, which stores packed BCD: day 25 becomes 0x25
                // and month 12 becomes 0x12. Only years 2000 to 2099 leave two digits that fit in
                // a byte.
                byte bitsDay = byte.Parse(asDate.Day.ToString(CultureInfo.InvariantCulture), NumberStyles.HexNumber);
                byte bitsMonth = byte.Parse(asDate.Month.ToString(CultureInfo.InvariantCulture), NumberStyles.HexNumber);
                byte bitsYear = byte.Parse((asDate.Year - 2000).ToString(CultureInfo.InvariantCulture), NumberStyles.HexNumber);
                return new byte[] { bitsDay, bitsMonth, bitsYear, 0 };
            } else if (userBits is int) {
                int bitsAsInt = (int)userBits;
                return new byte[] {
                    (byte)(bitsAsInt & 0x000000FF),
                    (byte)((bitsAsInt & 0x0000FF00) >> 8),
                    (byte)((bitsAsInt & 0x00FF0000) >> 16),
                    (byte)((bitsAsInt & 0xFF000000) >> 24)
                };
            }
            return new byte[4];
        }

        public override string ToString() {
            return $"{Hours:D2}:{Minutes:D2}:{Seconds:D2}:{Frames:D2}{(AutoRun ? "*" : "")}";
        }

        /// <summary>
        /// Prints each frame byte most significant bit first, with a space after the high nibble.
        /// Out of 80 bits, an odd zero count means an odd one count, which is marked ODD!.
        /// </summary>
        public string Dump() {
            string binary = "";
            int zeroes = 0;
            foreach (byte b in (byte[])this) {
                for (int i = 128; i > 0; i >>= 1) {
                    bool isSet = (b & i) != 0;
                    binary += isSet ? "1" : "0";
                    if (!isSet)
                        zeroes++;
                    if (i == 16)
                        binary += " ";
                }
                binary += "   ";
            }
            return string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}    {4}  zeroes={5} {6}", Hours, Minutes, Seconds, Frames, binary, zeroes, zeroes % 2 != 0 ? "ODD!" : "");
        }

        /// <summary>
        /// Each byte is sent from bit 128 down to bit 1, but LTC sends every field least
        /// significant bit first. Each BCD digit is therefore mirrored into the top of its byte,
        /// with a mirrored user-bit nibble below it.
        /// </summary>
        public static explicit operator byte[](Timecode tc) {
            byte[] bits = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, /*sync*/ 0b00111111, 0b11111101 };

            byte frameUnits = (byte)(tc.Frames % SYMBOLS_PER_FRAME);
            byte frameTens = (byte)(tc.Frames / SYMBOLS_PER_FRAME);
            byte secondUnits = (byte)(tc.Seconds % SYMBOLS_PER_FRAME);
            byte secondTens = (byte)(tc.Seconds / SYMBOLS_PER_FRAME);
            byte minuteUnits = (byte)(tc.Minutes % SYMBOLS_PER_FRAME);
            byte minuteTens = (byte)(tc.Minutes / SYMBOLS_PER_FRAME);
            // A negative hour (the countdown pre-roll before 00:00:00:00) goes out as the hour before
            // midnight, 23, as the timecode panel shows it.
            byte hourUnits = (byte)((tc.Hours + 24) % 24 % SYMBOLS_PER_FRAME);
            byte hourTens = (byte)((tc.Hours + 24) % 24 / SYMBOLS_PER_FRAME);

            /* USER BITS */
            byte u1flags = (byte)(tc.UserBits[0].ReversedLowNibble() >> 4);
            // The low nibble of each user byte fills the bottom of the even byte after a units
            // digit, and its high nibble fills the bottom of the odd byte after the tens digit.
            byte u1bits = (byte)(tc.UserBits[0].ReversedHighNibble());
            byte u2flags = (byte)(tc.UserBits[1].ReversedLowNibble() >> 4);
            byte u2bits = (byte)(tc.UserBits[1].ReversedHighNibble());
            byte u3flags = (byte)(tc.UserBits[2].ReversedLowNibble() >> 4);
            byte u3bits = (byte)(tc.UserBits[2].ReversedHighNibble());
            byte u4flags = (byte)(tc.UserBits[3].ReversedLowNibble() >> 4);
            byte u4bits = (byte)(tc.UserBits[3].ReversedHighNibble());

            // Clamp bounds each digit by its largest legal value (9, 2 or 5) before mirroring.
            // AsFlag(5) places drop-frame third in byte 1's send order, right after the two
            // frame-tens bits.
            bits[0] = frameUnits.Clamp((byte)9).ReversedLowNibble().With(u1flags); /* Frame Units */
            bits[1] = frameTens.Clamp((byte)2).ReversedLowNibble().With(u1bits).With(tc.DropFrame.AsFlag(5)); /* Frame Tens, Drop Frame. */
            bits[2] = secondUnits.Clamp((byte)9).ReversedLowNibble().With(u2flags); /* Second Units */
            bits[3] = secondTens.Clamp((byte)5).ReversedLowNibble().With(u2bits); /* Second Tens */
            bits[4] = minuteUnits.Clamp((byte)9).ReversedLowNibble().With(u3flags); /* Minute Units */
            bits[5] = minuteTens.Clamp((byte)5).ReversedLowNibble().With(u3bits).With(true.AsFlag(4)); /* Minute Tens, Bi-Phase Mark Correction Bit. */
            bits[6] = hourUnits.Clamp((byte)9).ReversedLowNibble().With(u4flags); /* Hour Units */
            bits[7] = hourTens.Clamp((byte)2).ReversedLowNibble().With(u4bits).With(false.AsFlag(5)).With(false.AsFlag(4)); /* Hours Tens, Color Frame, LSB of Polarity Correction Bit (bit 59) */

            // If the count of one bits across all 80 bits, sync included, is odd, bit 4 of byte 3
            // is set. Neither a seconds-tens digit of at most 5 nor the user nibble below it uses
            // that bit, so the total becomes even.
            bool odd = false;
            for (int i = 0; i < bits.Length; i++)
                for (int bitIndex = 128; bitIndex > 0; bitIndex >>= 1)
                    odd ^= (bits[i] & bitIndex) != 0;
            if (odd)
                bits[3] = bits[3].With(true.AsFlag(4));

            return bits;
        }

        /// <summary>
        /// Renders one frame: 80 bits of samplesPerBit samples each, plus samplePaddingPerFrame
        /// trailing samples that stay 0. That is 1600 samples at 48000 Hz and 30 fps.
        /// </summary>
        public static explicit operator float[](Timecode tc) {
            byte[] asBits = (byte[])tc;
            float[] samples = new float[((asBits.Length * samplesPerBit) * BITS_PER_SYMBOL) + samplePaddingPerFrame];
            // Every frame starts from the same level. Because parity makes the one count even, the
            // 80-plus-ones transitions are even, so the frame ends at the level the next one
            // begins from.
            bool levelHigh = true;
            int cursor = 0;
            for (int byteIndex = 0; byteIndex < asBits.Length; byteIndex++) {
                for (int bitIndex = 128; bitIndex > 0; bitIndex >>= 1) {
                    AppendSamples(samples, (asBits[byteIndex] & bitIndex) != 0, samplesPerBit, MaxAmplitude, ref levelHigh, ref cursor);
                }
            }
            return samples;
        }

        /// <summary>
        /// Biphase mark: the level flips at the start of every bit, and a one flips again halfway,
        /// making two half-length segments. Each segment rises along a half sine over its first
        /// flat fraction, holds full height, and falls over its last flat fraction.
        /// </summary>
        static void AppendSamples(float[] samples, bool value, int sampleCount, float max, ref bool levelHigh, ref int cursor) {
            // A zero's fraction is half a one's because its segment is twice as long, so the edges
            // last the same time. At Roundness 0.5 a one ramps over 0.25 of its half-bit and a
            // zero over 0.125 of its whole bit.
            double flat = Roundness * (value ? 0.5 : 0.25);
            double negativeFlat = Math.Max(1.0 - flat, 0.0);
            double multiplier = (value ? 1.0 : 2.0) * (Roundness > 0.0 ? 1.0 / Roundness : 0.0);

            double peak = Sharpness * 0.9;
            double inversePeak = Math.Max(1.0 - peak, 0.0);

            levelHigh = !levelHigh;
            int length = value ? sampleCount / 2 : sampleCount;
            for (int i = 0, j = 0; i < sampleCount; ++i) {
                if (value && i == sampleCount / 2) {
                    levelHigh = !levelHigh;
                    j = 0;
                }
                samples[cursor] = levelHigh ? 1.0f : -1.0f;
                double position = j / (double)length;
                // Maps 0..flat to 0..0.5 of the sine's half period, pins the middle at 0.5 (full
                // height), and maps negativeFlat..1 to 0.5..1. For a one at Roundness 0.5,
                // multiplier 2 gives a rise over 0..0.25 and a fall over 0.75..1.
                double rampPosition = Math.Min(position < flat ? position * multiplier : position >= negativeFlat ? (position * multiplier) - ((negativeFlat - flat) * multiplier) : 0.5, 999.0);
                // Height runs from peak*max up to max, so Sharpness 0 ramps up from silence and
                // Sharpness 1 starts from 0.9 of max.
                float height = (float)((peak * max) + Math.Sin(Math.PI * Math.Min(rampPosition, 1.0)) * max * inversePeak);
                samples[cursor] *= Math.Min(height, max);
                cursor++;
                ++j;
            }
        }

        /// <summary>
        /// Compares only the four clock fields and ignores user bits, flags and AutoRun;
        /// GetHashCode hashes the same four fields.
        /// </summary>
        public bool Equals(Timecode other) {
            return Hours == other.Hours && Minutes == other.Minutes && Seconds == other.Seconds && Frames == other.Frames;
        }

        public override bool Equals(object obj) {
            if (obj is null) {
                return false;
            }
            return obj is Timecode && Equals((Timecode)obj);
        }

        public override int GetHashCode() {
            int hashCode = Hours.GetHashCode();
            hashCode = ((hashCode * 397) ^ Minutes.GetHashCode());
            hashCode = ((hashCode * 397) ^ Seconds.GetHashCode());
            hashCode = ((hashCode * 397) ^ Frames.GetHashCode());
            return hashCode;
        }

        public static implicit operator DateTime(Timecode tc) {
            return DateTime.Today + (TimeSpan)tc;
        }
        public static implicit operator TimeSpan(Timecode tc) {
            return new TimeSpan(0, tc.Hours, tc.Minutes, tc.Seconds, tc.Milliseconds);
        }
        public static implicit operator Timecode(DateTime dt) {
            return new Timecode((short)dt.Hour, (short)dt.Minute, (short)dt.Second, (short)(dt.Millisecond / MillisecondsPerFrame));
        }
        public static implicit operator Timecode(TimeSpan timespan) {
            return new Timecode(timespan);
        }
        public static bool operator ==(Timecode a, Timecode b) {
            return a.Equals(b);
        }
        public static bool operator !=(Timecode a, Timecode b) {
            return !a.Equals(b);
        }
    }
}
