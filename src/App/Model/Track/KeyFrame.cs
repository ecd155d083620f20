/*
 * Models one key frame of a value track: a frame, a curve type, a value from 0 to 255 and a pulse
 * length, with a compact text form and the rule for the track's value at a given frame. Setters
 * raise Changed with the attribute that changed. Accept and Modify batch several setters in a
 * transaction, so listeners get one Changed carrying all changed flags, which are also returned to
 * the caller. Sorting uses Index, not Frame.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PelreLia.App.Model.Track {
	[Flags]
	public enum KeyFrameAttribute {
		None	= 0,
		Frame 	= 0x01,
		Type 	= 0x02,
		Value	= 0x04,
		Pulse	= 0x08,
	}
	public sealed class KeyFrame: IComparable<KeyFrame> {
		public static KeyFrame FromString(string str) {
			if(string.IsNullOrWhiteSpace(str)) {
				return null;
			}

			Match m = PATTERN.Match(str);

			if(!m.Success) {
				return null;
			}

			int frame = int.Parse(m.Groups["frame"].Value);
			KeyFrameType type = KeyFrameTypeEx.Parse(m.Groups["type"].Value);
			int value = int.Parse(m.Groups["value"].Value, NumberStyles.HexNumber);
			int pulse = m.Groups["pulse"].Success ? int.Parse(m.Groups["pulse"].Value) : 0;
			return new KeyFrame(frame, type, value, pulse);
		}
		private static readonly Regex PATTERN = new Regex($@"(?<frame>[0-9]+)(?<type>{KeyFrameTypeEx.Regex})(?<value>[0-9a-f]+)(@(?<pulse>[0-9]+))?", RegexOptions.IgnoreCase);

		private int frame;
		private KeyFrameType type;
		private int value;
		private int pulse;

		private int transaction;
		private KeyFrameAttribute dirtyFlags;

		public event Action<KeyFrame, KeyFrameAttribute> Changed;

		public int Frame { get { return this.frame; } set { if(this.frame != (this.frame = value)) OnChanged(KeyFrameAttribute.Frame); } }
		/// <summary>
		/// LastType keeps the type from before the latest change.
		/// </summary>
		public KeyFrameType Type { get { return this.type; } set { if(this.type != value) { LastType = this.type; this.type = value; OnChanged(KeyFrameAttribute.Type); } } }
		public KeyFrameType LastType { get; private set; }
		public int Value { get { return this.value; } set { int v = value.Clamp(0, 255); if(this.value != (this.value = v)) OnChanged(KeyFrameAttribute.Value); } }
		/// <summary>
		/// Pulse is at least 1, so the constructor's default of 0 is stored as 1.
		/// </summary>
		public int Pulse { get { return this.pulse; } set { int v = Math.Max(value, 1); if(this.pulse != (this.pulse = v)) OnChanged(KeyFrameAttribute.Pulse); } }
		public int Index { get; set; } = -1;

		public KeyFrame(int frame, KeyFrameType type = KeyFrameType.Hold, int value = 0, int pulse = 0) {
			Frame = frame;
			Type = type;
			Value = value;
			Pulse = pulse;
			// Set after the Type setter so a new key frame's LastType equals its type.
			LastType = type;
		}

		public override string ToString() {
			// Only pulse and bounce key frames write their pulse length; the value is written as
			// two hex digits.
			string pulseStr = Type == KeyFrameType.Pulse || Type == KeyFrameType.Bounce ? Pulse.ToString("@0", CultureInfo.InvariantCulture) : "";

			return $"{Frame}{KeyFrameTypeEx.GetCode(Type)}{Value:x2}{pulseStr}";
		}

		public KeyFrameAttribute Accept(KeyFrame other) {
			BeginTransaction();
			Frame = other.Frame;
			Type = other.Type;
			Value = other.Value;
			Pulse = other.Pulse;
			// Read before EndTransaction, which clears the flags.
			KeyFrameAttribute flags = this.dirtyFlags;
			EndTransaction();
			return flags;
		}
		public KeyFrameAttribute Modify(int frame, KeyFrameType type = KeyFrameType.Hold, int value = 0, int pulse = 0) {
			BeginTransaction();
			Frame = frame;
			Type = type;
			Value = value;
			Pulse = pulse;
			KeyFrameAttribute flags = this.dirtyFlags;
			EndTransaction();
			return flags;
		}

		/// <summary>
		/// Returns pedestal before this key frame. Linear and smooth ramps head for next's value,
		/// or for pedestal when next is a pulse or bounce.
		/// </summary>
		public int GetValue(int frame, KeyFrame next, int pedestal) {
			if(frame < Frame) {
				return pedestal;
			}

			switch(Type) {
				case KeyFrameType.Linear:
				case KeyFrameType.Smooth: {
					int nextValue = next == null || next.Type == KeyFrameType.Bounce || next.Type == KeyFrameType.Pulse ? pedestal : next.Value;

					// Jump straight to the destination if it's invalid, same as our value, or if we're about to jump straight there anyway
					if(next == null || Value == nextValue) {
						return Value;
					}

					// Calculate a percentage from our position between the key frames - 0.0 to 1.0

					double pcnt = (frame - Frame) / (double)(next.Frame - Frame);
					if(Type == KeyFrameType.Smooth) {
						// Maps 0, 0.5 and 1 to 0, 0.5 and 1, with a flat slope at both ends.
						pcnt = (Math.Sin((pcnt + 1.5) * Math.PI) + 1.0) * 0.5;	// Smooths to slow at the start and end
					}

					return Value + (int)Math.Round(pcnt * (nextValue - Value));
				}
				case KeyFrameType.Hold: 
					return Value;
				case KeyFrameType.Pulse:
					// If we're within the pulse window, use our value - otherwise return the pedestal
					return (frame - Frame) <= Pulse ? Value : pedestal;
				case KeyFrameType.Bounce:
					int value = Value - pedestal;

					// If we have no bounce value or we're past the bounce, don't return anything
					if(value == 0 || frame >= Frame + Pulse) {
						return pedestal;
					}

					// Otherwise, calculate a smoothed interpolation that maxes at +1 for the duration of the bounce
					double pcntBounce = (1 - Math.Cos(((frame - Frame) / (double)Pulse) * (Math.PI * 2.0))) * 0.5;
					return pedestal + (int)Math.Round(value * pcntBounce);
			}

			// Reached only for a type not handled above.
			return 0;
		}

		public int CompareTo(KeyFrame other) { return Index - other.Index; }

		/// <summary>
		/// A counter allows nesting; only the outermost transaction clears the flags and, in
		/// EndTransaction, reports them.
		/// </summary>
		private void BeginTransaction() {
			if(++transaction == 1) {
				this.dirtyFlags = KeyFrameAttribute.None;
			}
		}
		private void OnChanged(KeyFrameAttribute attribute) {
			if(transaction > 0) {
				this.dirtyFlags |= attribute;
			} else {
				Changed?.Invoke(this, attribute);
			}
		}
		private void EndTransaction() {
			if(--transaction == 0 && this.dirtyFlags != KeyFrameAttribute.None) {
				Changed?.Invoke(this, this.dirtyFlags);
				this.dirtyFlags = KeyFrameAttribute.None;
			}
		}
	}
}
