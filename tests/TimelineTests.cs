/*
 * Tests the cue timeline: its cue-list text format read back, the undo and redo chain, a refused
 * replacement and direction-aware deletion. The constructor touches TestData.Dir so its
 * initializer points Settings at the test folder before any Timeline code runs. Sample builds a
 * 90-minute timeline at 30 frames a second, 162000 frames long, with three cues of different
 * types, sections and notes.
 */
using System.Drawing;
using System.Linq;
using PelreLia.App;
using PelreLia.App.Model;
using Xunit;

namespace PelreLia.Tests {
    public class TimelineTests {
        public TimelineTests() { _ = TestData.Dir; }

        private static Timeline Sample() {
            var section = new Section("Intro", new[] { Color.FromArgb(0x11, 0x22, 0x33) });
            return new Timeline(30, 30 * 60 * 90,
                new TimelineEvent(45, 1, CueType.Generic | CueType.Sound, "first note", section),
                new TimelineEvent(30 * 600, 2, CueType.Pyro),
                // Past one hour, so the written time has an hours field.
                new TimelineEvent(30 * 3725 + 7, 3, CueType.Vision, "late", null)) {
                Title = "My Show", HourOffset = 10, MinuteOffset = 30
            };
        }

        [Fact]
        public void CueListTextRoundTrips() {
            Timeline written = Sample();
            string text = written.ToString(TimestampType.Forward);
            // The third cue is at 30 * 3725 + 7 = 111757 frames, and 3725 s is 1 h 2 min 5 s, so
            // it is written as 01:02:05:07.
            Assert.Contains("01:02:05:07", text);

            var read = new Timeline();
            read.FromString(text);

            Assert.Equal("My Show", read.Title);
            Assert.Equal(10, read.HourOffset);
            Assert.Equal(30, read.MinuteOffset);
            // Frame, cue number, type and notes of every cue must match in order; sections are
            // checked separately below.
            Assert.Equal(written.Select(e => (e.Frame, e.Cue, e.Type, e.Notes)), read.Select(e => (e.Frame, e.Cue, e.Type, e.Notes)));
            TimelineEvent first = read.First();
            Assert.Equal("Intro", first.Section.Name);
            Assert.Equal(Color.FromArgb(0x11, 0x22, 0x33).ToArgb(), first.Section.Colours.Single().ToArgb());
            // A cue written without a section reads back with none.
            Assert.Null(read.Last().Section);

            // A file at another rate counts back from its own length: 5 s before the end of 20 s.
            read.FromString("F25/500\n[2] -00:05:00 g");
            // 20 s less 5 s leaves 15 s, which at this timeline's 30 frames a second is frame 450.
            Assert.Equal(30 * 15, read.Single().Frame);
        }

        [Fact]
        public void UndoAndRedoFollowTheChain() {
            var timeline = new Timeline(30, 3000);
            timeline.AddNewCue(100, 1, CueType.Generic);
            timeline.AddNewCue(200, 2, CueType.Generic);
            timeline.AddNewCue(300, 4, CueType.Generic);
            timeline.RenumberCues(1, e => true);
            // Renumbering from 1 across all cues turns 1, 2, 4 into 1, 2, 3.
            Assert.Equal(new[] { 1, 2, 3 }, timeline.Select(e => e.Cue));

            timeline.Undo();
            Assert.Equal(new[] { 1, 2, 4 }, timeline.Select(e => e.Cue));
            // The second undo removes the third added cue, and the two redos then add it back and
            // renumber it again.
            timeline.Undo();
            Assert.Equal(new[] { 100, 200 }, timeline.Select(e => e.Frame));
            timeline.Redo();
            timeline.Redo();
            Assert.Equal(new[] { 1, 2, 3 }, timeline.Select(e => e.Cue));
        }

        [Fact]
        public void RefusedAddLeavesNoUndoEntry() {
            var timeline = new Timeline(30, 3000);
            timeline.AddNewCue(100, 1, CueType.Generic);
            timeline.AddNewCue(103, 2, CueType.Generic);
            // Frame 102 sits next to the cue at 103, so the new cue is refused.
            timeline.Replace(timeline.First(), new TimelineEvent(102, 1, CueType.Generic));
            Assert.Equal(new[] { 103 }, timeline.Select(e => e.Frame));

            // A single undo restores the cue at 100, so the refused cue at 102 left nothing on the
            // undo chain.
            timeline.Undo();
            Assert.Equal(new[] { 100, 103 }, timeline.Select(e => e.Frame));
        }

        [Fact]
        public void NearestEventsRespectDirection() {
            var timeline = new Timeline(30, 3000);
            timeline.AddNewCue(100, 1, CueType.Generic);
            timeline.AddNewCue(200, 2, CueType.Generic);
            // Both cues lie 50 frames from 150, but only the one behind it at 100 is deleted when
            // searching back.
            timeline.Delete(150, 100, SearchDirection.Back);
            Assert.Equal(new[] { 200 }, timeline.Select(e => e.Frame));
        }
    }
}
