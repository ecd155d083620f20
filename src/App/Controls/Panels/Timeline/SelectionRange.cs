/*
 * An immutable, inclusive frame range with value equality, whose constructor orders the ends so
 * (50, 10) becomes 10..50. All runs from frame 0 to int.MaxValue. Filter returns a predicate
 * accepting non-null events whose frame lies in the range.
 */
using System;
using PelreLia.App.Model;

namespace PelreLia.App.Controls.Panels.Timeline {
	public struct SelectionRange {
	    public static readonly SelectionRange All = new SelectionRange(0, int.MaxValue);

	    public int Start { get; }
	    public int End { get; }

	    public Predicate<TimelineEvent> Filter {
		    get {
			    // A lambda inside a struct cannot capture this, so the range is copied to a local
			    // first.
			    var range = this;
			    return cue => cue != null && range.Contains(cue.Frame);
		    }
	    }

	    public SelectionRange(int start, int end) {
		    Start = Math.Min(start, end);
		    End = Math.Max(start, end);
	    }

	    public bool Contains(int frame) => frame >= Start && frame <= End;

	    public bool Equals(SelectionRange other) {
		    return Start == other.Start && End == other.End;
	    }

	    public override bool Equals(object obj) {
		    if(ReferenceEquals(null, obj)) {
			    return false;
		    }

		    return obj is SelectionRange && Equals((SelectionRange) obj);
	    }

	    public override int GetHashCode() => Start * 397 ^ End;

	    public static bool operator ==(SelectionRange lhs, SelectionRange rhs) => lhs.Equals(rhs);
	    public static bool operator !=(SelectionRange lhs, SelectionRange rhs) => !lhs.Equals(rhs);
    }
}
