/*
 * Represents a named track section with optional colours and converts it to and from a text line
 * starting with "###". Parse runs the regex, trims each colour capture and converts it, and
 * ToString writes the same layout back, so "### Intro" parses to a section named Intro and prints
 * as "### Intro" again. The shared None instance stands for a track that is not split into
 * sections. The nested Range pairs a section with a half-open frame span, so many ranges can share
 * one Section.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelreLia.App.Model {
	public sealed class Section {
		/// <summary>
		/// No section (splits the track into just one section)
		/// </summary>
		public static readonly Section None = new Section("");

		// pattern is:
		// ### [ #RRGGBB #RRGGBB #RRGGBB ... ] Some name
		// ### #808080
		public static readonly Regex PATTERN = new Regex(@"^###\s*(\[\s*(?<colours>#[0-9A-Fa-f]{6}\s*)*\])?\s*(?<name>.*)$");
		
		/// <summary>
		/// Name of this section. Cannot be set if this is the none section (the value will be ignored).
		/// </summary>
		public string Name {
			get => name;
			set {
				// the none section's name does not change
				if (!isNoneSection) {
					name = value;
				}
			}
		}

		public IList<Color> Colours { get; }

		public bool HasColours => Colours.Count > 0;

		private readonly bool isNoneSection;
		private string name;

		public Section() {
			Colours = new List<Color>();
		}

		public Section(string name, IEnumerable<Color> colours) {
			Name = name;
			Colours = new List<Color>(colours);
		}

		/// <summary>
		/// Name is assigned before isNoneSection is set, so the setter still stores the given name.
		/// After that the flag makes the name fixed, and the read-only colour list rejects
		/// additions.
		/// </summary>
		private Section(string name) {
			Name = name;
			Colours = new List<Color>().AsReadOnly();
			isNoneSection = true;
		}

		/// <inheritdoc />
		public override string ToString() {
			if (isNoneSection) {
				return "###";
			}
			if (Colours.Count > 0) {
				return $"### [ {string.Join(" ", Colours.Select(colour => colour.ToHexString()))} ] {Name}";
			}
			return $"### {Name}";
		}

		public static Section Parse(string str) {
			if (string.IsNullOrWhiteSpace(str)) {
				return null;
			}
			Match m = PATTERN.Match(str);
			if (!m.Success) {
				return null;
			}
			return Parse(m.Groups["name"].Value, m.Groups["colours"].Captures.Cast<Capture>().Select(capture => capture.Value.TrimEnd()).ToArray());
		}

		public static Section Parse(string name, params string[] colours) {
			// A blank or whitespace name, as in a bare "###" line, yields the shared None instance
			// rather than a new section, so any colours on such a line are dropped.
			if (string.IsNullOrWhiteSpace(name)) {
				return None;
			}
			var res = new Section {
				Name = name.Trim()
			};
			foreach (string colour in colours) {
				Color c = colour.ToColour();
				// Colours that ToColour turns into the default Color value are skipped rather than
				// added.
				if (c != default) {
					res.Colours.Add(c);
				}
			}
			return res;
		}

		/// <summary>
		/// Range of a section. While the Section class has section details the Range class has position information.
		/// </summary>
		public sealed class Range {
			/// <summary>
			/// The section indicated by this range.
			/// </summary>
			public Section Section { get; }

			/// <summary>
			/// The name of the section indicated by this range's section. This is separated here so that instances of Section can be shared
			/// among many ranges, which is helpful when we create ranges based on a track.
			/// </summary>
			public string Name => Section.Name;

			/// <summary>
			/// Colours for this range
			/// </summary>
			public IList<Color> Colours => Section.Colours;

			/// <summary>
			/// Whether this section has colour information
			/// </summary>
			public bool HasColours => Section.HasColours;
			
			/// <summary>
			/// The frame on which this section starts, inclusive.
			/// </summary>
			public int Start { get; }
			
			/// <summary>
			/// The frame on which this section ends, exclusive.
			/// </summary>
			public int End { get; }

			/// <summary>
			/// Number of frames in this range
			/// </summary>
			public int Length => End - Start;

			public Range(Section section, int start, int end) {
				Section = section;
				Start = start;
				End = end;
			}

			/// <inheritdoc />
			public override string ToString() {
				return $"[{Start.ToTimeString(Core.Framerate, false)}] -> [{End.ToTimeString(Core.Framerate, false)}] {Section}";
			}

			/// <summary>
			/// Whether this range contains the frame.
			/// </summary>
			/// <param name="frame">The frame</param>
			/// <returns>Whether this range contains frame</returns>
			public bool Contains(int frame) {
				// Start is inclusive and End exclusive: a range from 10 to 20 contains frames 10
				// through 19 and has Length 10.
				return frame >= Start && frame < End;
			}
		}
	}
}
