/*
 * Holds a list of Tracks with unique Ids. It forwards each member's Changed event as TrackChanged
 * and raises Changed when a track is added or removed. ToString writes one line per track as
 * (id)=keyframes, and FromString reads that format back, removing, updating or adding tracks to
 * match, while holding back both of its own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PelreLia.App.Model.Track
{
	public sealed class Tracks
	{
		public event Action<Tracks> Changed;
		public event Action<Track> TrackChanged;

		private readonly IList<Track> tracks = new List<Track>();
		private bool suppressEvents;

		public Track this[string id] => tracks.FirstOrDefault(track => track.Id == id);

		public Track this[int index] =>
			index < 0 || index >= tracks.Count ? null : tracks[index];

		public bool AddTrack(Track track)
		{
			// A track whose Id is already present is rejected with false.
			if (this[track.Id] != null)
			{
				return false;
			}
			tracks.Add(track);
			track.Changed += HandleTrackChanged;
			track.IdChanged += HandleTrackIdChanged;
			OnChanged();
			return true;
		}

		public bool RemoveTrack(Track track)
		{
			if (!tracks.Remove(track))
			{
				return false;
			}
			track.Changed -= HandleTrackChanged;
			track.IdChanged -= HandleTrackIdChanged;
			OnChanged();
			return true;
		}

		private void HandleTrackChanged(Track track) => OnTrackChanged(track);
		private void HandleTrackIdChanged(Track track) {}

		public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (Track track in tracks)
            {
                sb.Append('(').Append(track.Id).Append(")=")
                        .Append(track).AppendLine();
            }
            return sb.ToString();
        }

        public void FromString(string str)
        {
			suppressEvents = true;
			IDictionary<string, string> trks = new Dictionary<string, string>();
            foreach (string line in str.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int firstIdx = line.IndexOf('(');
                int secondIdx = line.IndexOf(')');
                int equalsIdx = line.IndexOf('=');
                // A line counts only if it starts with '(', the first ')' leaves a non-empty id
                // and '=' follows it directly. For example, "(dimmer)=..." gives the id "dimmer"
                // through Substring(1, 6). An id that contains ')' or '=' cannot be read back.
                if (firstIdx != 0 || secondIdx < 2 || equalsIdx != secondIdx + 1)
                {
                    continue;
                }
                trks[line.Substring(firstIdx + 1, secondIdx - 1)] = line.Substring(equalsIdx + 1);
            }

			foreach (Track track in tracks.Where(track => !trks.ContainsKey(track.Id)).ToArray())
			{
				RemoveTrack(track);
			}
			foreach (var entry in trks)
			{
				var existing = this[entry.Key];
				if (existing != null)
				{
					existing.FromString(entry.Value);
				}
				else
				{
					// The new track is loaded before AddTrack subscribes to its events.
					AddTrack(new Track(entry.Key).FromString(entry.Value));
				}
			}

			suppressEvents = false;
        }

		private void OnTrackChanged(Track track)
		{
			if (!suppressEvents)
			{
				TrackChanged?.Invoke(track);
			}
		}

		private void OnChanged()
		{
			if (!suppressEvents)
			{
				Changed?.Invoke(this);
			}
		}
	}
}
