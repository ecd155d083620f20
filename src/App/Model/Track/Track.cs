/*
 * Holds a keyframed track and derives one int value per frame, from 0 to Length, by interpolating
 * from each keyframe toward the next. The values are cached in an array that edits discard and the
 * indexer rebuilds on demand; edits that change only a value patch the two segments around that
 * keyframe. While a keyframe is in the set, the track listens to its Changed event, so edits made
 * directly on the keyframe re-sort, extend or recalculate the track. Changed can be batched with
 * nested transactions, and it is held back while FromString runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelreLia.Util;

namespace PelreLia.App.Model.Track
{
	public sealed class Track : IEnumerable<KeyFrame>
	{
		public event Action<Track> Changed;
		public event Action<Track> Loaded;
		public event Action<Track> Cleared;
		public event Action<Track> IdChanged;

		private readonly KeyFrames keyFrames = new KeyFrames();
		/// <summary>
		/// startFrame, a fixed Hold of value 0 at frame 0, seeds interpolation before the first
		/// real keyframe. endFrame, also a Hold of 0, is the target after the last keyframe and is
		/// rebuilt whenever Length changes.
		/// </summary>
		private readonly KeyFrame startFrame = new KeyFrame(0, KeyFrameType.Hold, 0, 0);
		private KeyFrame endFrame = new KeyFrame(Core.Framerate, KeyFrameType.Hold, 0, 0);
		private int[] values;
		private bool suppressEvents;
		private int length = Core.Framerate;
		private int transaction;
		private bool changed;
		private string id;

		public string Id
        {
            get => id;
            set
			{
				if (id != (id = value))
				{
					OnIdChanged();
				}
			}
        }

		public int Length
		{
			get => length;
			set
			{
				if (length == value)
				{
					return;
				}
				// Shrinking drops every keyframe at or past the new length: going from 100 to 50
				// removes a keyframe at 60 but keeps one at 49.
				if (value < length)
				{
					foreach (var kf in keyFrames.Where(kf => kf.Frame >= value).ToArray())
					{
						RemoveKeyFrame(kf);
					}
				}
				length = value;
				endFrame = new KeyFrame(value, KeyFrameType.Hold, 0, 0);
				Invalidate();
				OnChanged();
			}
		}

		public int Count => keyFrames.Count;

		public Track(string id)
		{
			Id = id;
		}

		public void Clear()
		{
			foreach (KeyFrame kf in keyFrames)
			{
				HandleKeyFrameRemoved(kf);
			}
			keyFrames.Clear();
			Invalidate();
			OnCleared();
			OnChanged();
		}

		public bool AddKeyFrame(int frame, KeyFrameType type = KeyFrameType.Linear, int value = 0, int pulse = 0) =>
			AddKeyFrame(new KeyFrame(frame, type, value, pulse));

		public bool AddKeyFrame(KeyFrame kf)
		{
			if (kf.Frame >= Length)
			{
				Length = kf.Frame + 1;
			}
			// Any keyframe already at that frame is replaced; RemoveKeyFrame ignores the null
			// returned when the frame is free.
			RemoveKeyFrame(keyFrames[kf.Frame]);
			if (!keyFrames.Add(kf))
			{
				return false;
			}
			Invalidate();
			HandleKeyFrameAdded(kf);
			return true;
		}

		public void RemoveKeyFrame(KeyFrame kf)
		{
			if (kf != null && keyFrames.Remove(kf))
			{
				HandleKeyFrameRemoved(kf);
			}
		}

		public bool MoveKeyFrame(int from, int to) => MoveKeyFrame(keyFrames[from], to);

		public bool MoveKeyFrame(KeyFrame kf, int to)
		{
			var existing = keyFrames[to];
			// Returns false when no keyframe is given or the target frame is already taken.
			if (kf == null || existing != null)
			{
				return false;
			}
			// Nothing is re-sorted here; the set is reordered only when the keyframe reports a
			// Frame change to HandleKeyFrameChanged.
			kf.Frame = to;
			return true;
		}

		private void HandleKeyFrameAdded(KeyFrame kf)
		{
			kf.Changed += HandleKeyFrameChanged;
			OnChanged();
		}

		private void HandleKeyFrameChanged(KeyFrame kf, KeyFrameAttribute attributes)
		{
			if (attributes.HasFlag(KeyFrameAttribute.Frame))
			{
				if (kf.Frame >= Length)
				{
					Length = kf.Frame + 1;
				}
				// A keyframe moved onto an occupied frame evicts the one already there. Update
				// then re-inserts it, so its position and Index follow the new frame.
				KeyFrame existing = keyFrames[kf.Frame];
				if (existing != null && existing != kf)
				{
					RemoveKeyFrame(existing);
				}
				keyFrames.Update(kf);
				Invalidate();
				OnChanged();
			}
			else
			{
				ReCalculate(kf);
				OnChanged();
			}
		}

		private void HandleKeyFrameRemoved(KeyFrame kf)
		{
			kf.Changed -= HandleKeyFrameChanged;
			Invalidate();
			OnChanged();
		}

		public KeyFrame GetKeyFrame(int frame) => keyFrames[frame];

		public KeyFrame GetNextKeyFrame(int frame)
        {
            return keyFrames.FirstOrDefault(e => e.Frame > frame) ?? endFrame;
        }

		public KeyFrame GetNearestKeyFrame(int frame)
		{
			var dist = int.MaxValue;
			KeyFrame kfNearest = null;
			foreach (var kf in keyFrames)
			{
				int d = Math.Abs(kf.Frame - frame);
				if (d >= dist)
				{
					continue;
				}
				kfNearest = kf;
				dist = d;
			}
			return kfNearest;
		}

		public KeyFrame GetNearestKeyFrame(int frame, int value)
		{
			var dist = float.MaxValue;
			KeyFrame kfNearest = null;
			foreach (var kf in keyFrames)
			{
				float dF = Math.Abs(kf.Frame - frame), dV = Math.Abs(kf.Value - value);
				float d = dF * dF + dV * dV;
				if (d >= dist)
				{
					continue;
				}
				kfNearest = kf;
				dist = d;
			}
			return kfNearest;
		}

		public int this[int frame]
        {
            get
            {
                if (values == null)
				{
                    Calculate();
				}
				if (frame < 0)
				{
					return 0;
				}
                // Negative frames read 0, and frames past the end read the last value: with Length
                // 30, frame 50 returns values[29].
                return values[Math.Min(frame, Length - 1)];
            }
        }

		private void Invalidate()
		{
			values = null;
        }

		private void Calculate()
		{
			int prevFrame = 0, holdVal = 0;
			if (values == null || values.Length != Length)
			{
				values = new int[Length];
			}

			var prev = startFrame;
			foreach (var kf in keyFrames)
			{
				// holdVal carries the value of the latest Hold keyframe passed, starting with
				// startFrame's 0, into every later GetValue call.
				if (prev.Type == KeyFrameType.Hold)
				{
					holdVal = prev.Value;
				}
				if (kf.Frame < prevFrame)
				{
					Logger.DebugError($"Track::Calculate: next={kf.Frame} < frame={prevFrame}");
				}
				while (prevFrame < kf.Frame && prevFrame < Length)
				{
					values[prevFrame] = prev.GetValue(prevFrame, kf, holdVal);
					++prevFrame;
				}
				prev = kf;
			}
			// Extend last value to end of Track
			while (prevFrame < Length)
			{
				values[prevFrame] = prev.GetValue(prevFrame, endFrame, holdVal);
				++prevFrame;
			}
		}

		private void ReCalculate(KeyFrame kf)
		{
			if (values == null)
			{
				return;
			}
			// A Hold change alters holdVal for every later segment, so the whole cache is dropped.
			// Otherwise the walk finds the keyframe before kf and recomputes only from prev to kf
			// and from kf to the next keyframe.
			if (kf.Type == KeyFrameType.Hold || kf.LastType == KeyFrameType.Hold)
            {
				Invalidate();
				return;
			}

			int holdVal = 0;
			KeyFrame prev = startFrame, next;
			foreach (KeyFrame k in keyFrames)
			{
				if (k == kf)
				{
					break;
				}
				if (k.Type == KeyFrameType.Hold)
				{
					holdVal = k.Value;
				}
				prev = k;
			}
			for (int f = prev.Frame; f < kf.Frame && f < Length; ++f)
			{
				values[f] = prev.GetValue(f, kf, holdVal);
			}
			next = GetNextKeyFrame(kf.Frame);
			for (int f = kf.Frame; f < next.Frame && f < Length; ++f)
			{
				values[f] = kf.GetValue(f, next, holdVal);
			}
		}

		public IEnumerator<KeyFrame> GetEnumerator() => keyFrames.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public override string ToString() => string.Join<KeyFrame>(";", keyFrames);

		public Track FromString(string str)
		{
			suppressEvents = true;
			int numKeyFrames = keyFrames.Count;
			bool dirty = false;
			string[] split = str.Split(';');
			var kfs = new Dictionary<int, KeyFrame>(split.Length);
			foreach (string part in split)
			{
				var kf = KeyFrame.FromString(part);
				if (kf == null)
                {
					continue;
                }
				kfs[kf.Frame] = kf;
			}

			// Delete missing keyframes
			foreach (KeyFrame existing in keyFrames.Where(existing => !kfs.ContainsKey(existing.Frame)).ToArray())
			{
				RemoveKeyFrame(existing);
				dirty = true;
			}

			// Create/Update keyframes
			foreach (var kf in kfs.Values)
			{
				var existing = keyFrames[kf.Frame];
				if (existing != null)
				{
					// Accept returns nonzero when it changed the existing keyframe, which marks
					// the track dirty.
					dirty |= existing.Accept(kf) != 0;
				}
				else
				{
					AddKeyFrame(kf);
					dirty = true;
				}
			}

			// Loaded always fires. Cleared fires only when the track went from non-empty to empty,
			// and Changed fires once, only if something differed. Returning this lets a new track
			// be built and loaded in one expression.
			OnLoaded();
			suppressEvents = false;
			if (numKeyFrames > 0 && keyFrames.Count == 0)
            {
				OnCleared();
            }
			if (dirty)
			{
				OnChanged();
			}
			return this;
		}

		public void BeginTransaction()
        {
			// Only the outermost Begin resets the flag: with Begin, Begin, change, End, End,
			// Changed fires once, at the last End.
			if (transaction++ == 0)
            {
				changed = false;
            }
        }

		private void OnChanged()
		{
			if (suppressEvents)
			{
				return;
			}
			if (transaction > 0)
			{
				changed = true;
				return;
			}
			Changed?.Invoke(this);
		}

		public void EndTransaction()
        {
			var t = --transaction;
			if (t > 0 || !changed)
            {
				return;
            }
			Changed?.Invoke(this);
			changed = false;
        }

		private void OnLoaded() => Loaded?.Invoke(this);

		private void OnCleared()
		{
			if (!suppressEvents)
			{
				Cleared?.Invoke(this);
			}
		}

		private void OnIdChanged() => IdChanged?.Invoke(this);
	}
}
