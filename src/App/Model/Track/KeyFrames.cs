/*
 * Keeps keyframes in a SortedSet ordered by the keyframe's own comparison, and stamps each one
 * with an Index equal to its Frame whenever it is added or updated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PelreLia.App.Model.Track
{
    public class KeyFrames : IEnumerable<KeyFrame>
    {
        private readonly SortedSet<KeyFrame> set = new SortedSet<KeyFrame>();

        internal SortedSet<KeyFrame> InternalSet => set;

        public int Count => set.Count;

		/// <summary>
		/// Does a linear lookup by the stamped Index, not by the current Frame.
		/// </summary>
		public KeyFrame this[int index] => set.FirstOrDefault(e => e.Index == index);

		public bool Add(KeyFrame kf)
		{
			kf.Index = kf.Frame;
			return set.Add(kf);
		}

		public bool Update(KeyFrame kf)
		{
			set.Remove(kf);
			kf.Index = kf.Frame;
			return set.Add(kf);

		}

		public bool Remove(KeyFrame kf)
		{
			if (!set.Remove(kf))
            {
				return false;
            }
			// An Index of -1 keeps the indexer from finding a removed keyframe.
			kf.Index = -1;
			return true;
		}
		
		public void Clear()
		{
			set.Clear();
		}

		public IEnumerator<KeyFrame> GetEnumerator()
		{
			return set.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
