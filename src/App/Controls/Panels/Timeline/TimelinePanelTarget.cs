/*
 * The part of the timeline panel a pointer is over, and the kind of drag in progress, with None
 * for neither.
 */
namespace PelreLia.App.Controls.Panels.Timeline {
    internal enum TimelinePanelTarget {
        None,
        ProgressBar,
        ProgressBarCues,
        ProgressBarNubs,
        ProgressBarSections,
        TimelineBar
    }

    internal enum TimelinePanelDragType {
        None,
        Selection,
        Timeline,
        Progress
    }
}
