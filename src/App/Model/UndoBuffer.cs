/*
 * Records timeline edits on an undo stack and replays them from a redo stack. ChainStart and
 * ChainEnd markers group entries, so a single Undo or Redo call reverts or reapplies a whole group
 * by tracking nesting depth until it returns to zero. Each new push clears the redo stack.
 * Selection changes are not applied here; they are reported through SelectionChanged for the panel
 * to apply.
 */
using System;
using System.Collections.Generic;
using PelreLia.App.Controls.Panels;
using PelreLia.App.Controls.Panels.Timeline;

namespace PelreLia.App.Model
{
	internal sealed class UndoBuffer
	{
		internal event Action<SelectionRange> SelectionChanged;

		private readonly Stack<UndoBufferEntry> undoBuffer = new Stack<UndoBufferEntry>();
		private readonly Stack<UndoBufferEntry> redoBuffer = new Stack<UndoBufferEntry>();
		private readonly Timeline timeline;

		internal UndoBuffer(Timeline timeline)
		{
			this.timeline = timeline;
		}

		/// <summary>
		/// If the top entry is a ChainEnd with the same non-null tag, removing it lets the new
		/// edits extend that chain until the next EndChain. For example, BeginChain("drag"), edits,
		/// EndChain("drag"), BeginChain("drag") forms one group. This path leaves the redo stack
		/// intact.
		/// </summary>
		internal void BeginChain(string tag = null)
		{
			// if we're already in a chain with an identical tag, cancel the previous end chain
			if (undoBuffer.Count > 0)
			{
				var prev = undoBuffer.Peek();
				if (prev.Action == Action.ChainEnd && prev.Tag != null && prev.Tag == tag)
				{
					undoBuffer.Pop();
					return;
				}
			}

			undoBuffer.Push(new UndoBufferEntry(Action.ChainStart, tag));
			redoBuffer.Clear();
		}

		internal void EndChain(string tag = null)
		{
			undoBuffer.Push(new UndoBufferEntry(Action.ChainEnd, tag));
			redoBuffer.Clear();
		}

		internal void PushCueAdded(TimelineEvent cue)
		{
			undoBuffer.Push(new UndoBufferEntry(Action.Added, cue));
			redoBuffer.Clear();
		}

		internal void PushCueDeleted(TimelineEvent cue)
		{
			undoBuffer.Push(new UndoBufferEntry(Action.Deleted, cue));
			redoBuffer.Clear();
		}

		internal void PushSelectionChanged(SelectionRange oldSelection,
			SelectionRange newSelection)
		{
			undoBuffer.Push(new UndoBufferEntry(Action.SelectionChanged,
				oldSelection, newSelection));
			redoBuffer.Clear();
		}

		internal void PushNoteTextChanged(TimelineEvent cue, string oldText, string newText)
		{
			undoBuffer.Push(new UndoBufferEntry(Action.NoteTextChanged,
				cue, oldText, newText));
			redoBuffer.Clear();
		}

		internal void PushSectionChanged(TimelineEvent cue, Section oldSection, Section newSection)
		{
			undoBuffer.Push(new UndoBufferEntry(Action.SectionChanged,
				cue, oldSection, newSection));
			redoBuffer.Clear();
		}

		/// <summary>
		/// Given stack entries bottom to top ChainStart, Added A, Deleted B, ChainEnd: popping
		/// ChainEnd sets depth 1, B is re-added, A is removed, and ChainStart returns depth to 0,
		/// ending the loop. An ungrouped entry leaves depth at 0, so only that entry is undone.
		/// </summary>
		internal void Undo()
		{
			var depth = 0;
			do
			{
				// End of buffer
				if (undoBuffer.Count <= 0) break;

				var entry = undoBuffer.Pop();

				if (entry.Action == Action.ChainStart)
				{
					depth--;
				}
				else if (entry.Action == Action.ChainEnd)
				{
					depth++;
				}
				else
				{
					entry.Restore(timeline, OnSelectionChanged);
				}

				// Markers move too, so the redo stack holds the group in reverse order, with
				// ChainStart on top.
				redoBuffer.Push(entry);
			} while (depth > 0);
		}

		/// <summary>
		/// The groups arrive reversed here, so ChainStart opens a level and ChainEnd closes it.
		/// </summary>
		internal void Redo()
		{
			var depth = 0;
			do
			{
				// End of buffer
				if (redoBuffer.Count <= 0) break;

				var entry = redoBuffer.Pop();

				if (entry.Action == Action.ChainStart)
				{
					depth++;
				}
				else if (entry.Action == Action.ChainEnd)
				{
					depth--;
				}
				else
				{
					entry.Redo(timeline, OnSelectionChanged);
				}

				undoBuffer.Push(entry);
			} while (depth > 0);
		}

		internal void Clear()
		{
			undoBuffer.Clear();
			redoBuffer.Clear();
		}

		private void OnSelectionChanged(SelectionRange range)
		{
			SelectionChanged?.Invoke(range);
		}

		/// <summary>
		/// Which fields are set depends on the constructor. Sections are stored as strings and
		/// parsed again on each restore, so the cue receives a freshly parsed Section each time.
		/// </summary>
		internal class UndoBufferEntry
		{
			internal Action Action { get; }
			internal string Tag { get; }

			private readonly TimelineEvent cue;
			private readonly SelectionRange? oldSelection;
			private readonly SelectionRange? newSelection;
			private readonly string oldText;
			private readonly string newText;
			private readonly string oldSection;
			private readonly string newSection;

			internal UndoBufferEntry(Action action, TimelineEvent cue, string oldText, string newText)
				: this(action, cue)
			{
				this.oldText = oldText;
				this.newText = newText;
			}

			internal UndoBufferEntry(Action action, TimelineEvent cue, Section oldSection, Section newSection)
				: this(action, cue)
			{
				this.oldSection = oldSection?.ToString();
				this.newSection = newSection?.ToString();
			}

			internal UndoBufferEntry(Action action, TimelineEvent cue)
				: this(action, (string)null)
			{
				this.cue = cue;
			}

			internal UndoBufferEntry(Action action, SelectionRange oldSelection, SelectionRange newSelection)
				: this(action, (string)null)
			{
				this.oldSelection = oldSelection;
				this.newSelection = newSelection;
			}

			internal UndoBufferEntry(Action action, string tag = null)
			{
				Action = action;
				Tag = tag;
			}

			/// <summary>
			/// Applies the inverse of the recorded action. Undo and Redo never pass chain markers
			/// here; those would reach the default branch and throw.
			/// </summary>
			internal void Restore(Timeline timeline, Action<SelectionRange> selectionChanged)
			{
				switch (Action)
				{
					case Action.Deleted:
						timeline.Add(cue);
						break;
					case Action.Added:
						timeline.Remove(cue);
						break;
					case Action.SelectionChanged:
						selectionChanged(oldSelection.Value);
						break;
					case Action.NoteTextChanged:
						cue.Notes = oldText;
						break;
					case Action.SectionChanged:
						cue.Section = Section.Parse(oldSection);
						break;
					default:
						throw new ArgumentOutOfRangeException();

					case Action.None:
						break;
				}
			}

			/// <summary>
			/// Reapplies the recorded action in its original direction, using the new values.
			/// </summary>
			internal void Redo(Timeline timeline, Action<SelectionRange> selectionChanged)
			{
				switch (Action)
				{
					case Action.Deleted:
						timeline.Remove(cue);
						break;
					case Action.Added:
						timeline.Add(cue);
						break;
					case Action.SelectionChanged:
						selectionChanged(newSelection.Value);
						break;
					case Action.NoteTextChanged:
						cue.Notes = newText;
						break;
					case Action.SectionChanged:
						cue.Section = Section.Parse(newSection);
						break;
					default:
						throw new ArgumentOutOfRangeException();

					case Action.None:
						break;
				}
			}

			public override string ToString()
			{
				return $"{Action} for {cue}";
			}
		}

		internal enum Action
		{
			None,
			ChainStart,
			ChainEnd,
			Deleted,
			Added,
			NoteTextChanged,
			SectionChanged,
			SelectionChanged
		}
	}
}
