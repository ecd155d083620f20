using PelreLia.LTC;
using Xunit;

namespace PelreLia.Tests {
    public class TimecodeTests {
        [Fact]
        public void ZeroIsZero() {
            Assert.Equal("00:00:00:00", Timecode.ZERO.ToString());
            Assert.Equal(0, Timecode.ZERO.TotalFrames);
        }

        [Fact]
        public void FramesSplitIntoFieldsAndBack() {
            var timecode = new Timecode(30L * 3723 + 29);
            Assert.Equal("01:02:03:29", timecode.ToString());
            Assert.Equal(30 * 3723 + 29, timecode.TotalFrames);
            Assert.Equal(new Timecode(1, 2, 3, 29).TotalFrames, timecode.TotalFrames);
        }

        [Fact]
        public void AdvanceRollsOverOnlyWhileRunning() {
            var stopped = new Timecode(23, 59, 59, 29);
            Assert.Equal("23:59:59:29", stopped.Advance().ToString());

            var running = new Timecode(23, 59, 59, 29) { AutoRun = true };
            Assert.Equal("00:00:00:00*", running.Advance().ToString());
        }

        [Fact]
        public void MergeKeepsRunningValueWithinTolerance() {
            var current = new Timecode(100L) { AutoRun = true };
            Assert.Equal(100, current.Merge(new Timecode(103L) { AutoRun = true }).TotalFrames);
            Assert.Equal(96, current.Merge(new Timecode(96L) { AutoRun = true }).TotalFrames);
            Assert.Equal(103, current.Merge(new Timecode(103L)).TotalFrames);
        }
    }
}
