/*
 * Stand-alone helpers for the user interface: an event-args type carrying a previous and a new cue
 * index, and extensions that format frame counts, rescale them between rates, read track numbers,
 * points, sizes and enums from strings, recolour highlight controls and lock window redrawing. The
 * only shared state is the two precompiled Regex fields.
 */
using PelreLia.App.Audio;
using PelreLia.App.Controls;
using PelreLia.LTC;
using PelreLia.Util;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PelreLia.App {
    public class ActiveCueEventArgs : EventArgs {
        public int PreviousCue { get; }
        public int ActiveCue { get; }
        public ActiveCueEventArgs(int previousCue, int activeCue) {
            PreviousCue = previousCue;
            ActiveCue = activeCue;
        }
    }

    static class AppExtensions {
        static readonly Regex PATTERN_DIGIT = new("[0-9]");
        static readonly Regex PATTERN_TRACK_NUMBER = new("^([0-9]{1,4})[ \\-_]");

        /// <summary>
        /// Splits by repeated division, so framerate must be above zero, and negative counts print
        /// as zero. At 30 fps, 1865 frames is 0 h 1 min 2 s 5 frames, giving "01:02:05", or
        /// "00:01:02:05" with forceHours.
        /// </summary>
        public static string ToTimeString(this int frames, int framerate, bool forceHours = false) {
            if (frames < 0) {
                frames = 0;
            }
            int hours = frames / (3600 * framerate);
            frames -= hours * 3600 * framerate;
            int minutes = frames / (60 * framerate);
            frames -= minutes * 60 * framerate;
            int seconds = frames / framerate;
            frames -= seconds * framerate;
            return ((hours > 0 | forceHours) ? hours.ToString("00") + ":" : "") + minutes.ToString("00") + ":" + seconds.ToString("00") + ":" + frames.ToString("00");
        }

        /// <summary>
        /// Minutes are subtracted but not printed, and the seconds field shows one more than the
        /// whole seconds left: at 30 fps, 45 frames prints "2:15", or just "15" with framesOnly.
        /// </summary>
        public static string ToCountdownString(this int frames, int framerate, bool framesOnly = false) {
            if (frames < 0) {
                frames = 0;
            }
            int minutes = frames / (60 * framerate);
            frames -= minutes * 60 * framerate;
            int seconds = frames / framerate;
            frames -= seconds * framerate;
            string framesString = frames.ToString("00");
            return framesOnly ? framesString : (seconds + 1).ToString("0") + ":" + framesString;
        }

        public static string ToDigitString(this string timecode, string replacement = "8") {
            return PATTERN_DIGIT.Replace(timecode, replacement);
        }

        /// <summary>
        /// Scaling 60 frames from 30 to 25 fps gives 50; Math.Round sends ties to even, so 45
        /// frames (37.5) gives 38.
        /// </summary>
        public static int ConvertFrameRate(this int frames, int frameRateFrom, int frameRateTo) {
            if (frameRateFrom != frameRateTo) {
                return (int)Math.Round(frames * ((double)frameRateTo / (double)frameRateFrom));
            }
            return frames;
        }

        /// <summary>
        /// Needs one to four leading digits followed by a space, hyphen or underscore: "07 Intro"
        /// gives 7, while "7.wav" and "12345 x" give 0.
        /// </summary>
        public static int GetTrackNumber(this string str) {
            Match match = PATTERN_TRACK_NUMBER.Match(str);
            if (!match.Success) {
                return 0;
            }
            return int.Parse(match.Groups[1].Value);
        }

        /// <summary>
        /// Recursion goes only into SplitterPanel children, so highlight controls inside other
        /// containers are not reached.
        /// </summary>
        public static void UpdateHighlight(this Control control, Color highlightColour, Color focusColour) {
            control.SuspendLayout();
            foreach (Control child in control.Controls) {
                if (child is IHighlightControl) {
                    ((IHighlightControl)child).HighlightColour = highlightColour;
                    ((IHighlightControl)child).FocusColour = focusColour;
                } else if (child is SplitterPanel) {
                    child.UpdateHighlight(highlightColour, focusColour);
                }
            }
            control.ResumeLayout(false);
        }

        /// <summary>
        /// Matching ignores case; text that does not parse gives default(TEnum), the value 0.
        /// </summary>
        public static TEnum ToEnum<TEnum>(this string str) where TEnum : struct {
            if (!Enum.TryParse(str, true, out TEnum result)) {
                return default;
            }
            return result;
        }

        /// <summary>
        /// Allows spaces around the comma and a minus on either number: "10, -20" gives (10, -20),
        /// and anything else gives (0, 0).
        /// </summary>
        public static Point ToPoint(this string str) {
            Match match = Regex.Match(str, "^(?<x>-?[0-9]+)\\s*,\\s*(?<y>-?[0-9]+)$");
            if (!match.Success) {
                return default;
            }
            return new Point(int.Parse(match.Groups["x"].Value), int.Parse(match.Groups["y"].Value));
        }
        public static System.Drawing.Size ToSize(this string str) {
            Match match = Regex.Match(str, "^(?<width>-?[0-9]+)\\s*,\\s*(?<height>-?[0-9]+)$");
            if (!match.Success) {
                return default;
            }
            return new System.Drawing.Size(int.Parse(match.Groups["width"].Value), int.Parse(match.Groups["height"].Value));
        }

        public static void SuspendUpdates(this Control control) {
            Win32.LockWindowUpdate(control.Handle);
        }
        /// <summary>
        /// LockWindowUpdate locks one window at a time, and passing IntPtr.Zero unlocks whichever
        /// window is locked, not only this control.
        /// </summary>
        public static void ResumeUpdates(this Control control) {
            Win32.LockWindowUpdate(IntPtr.Zero);
        }
    }
}
