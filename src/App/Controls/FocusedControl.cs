/*
 * Adapts a plain Control to IFocus: it never keeps focus, lets native key-down through, reports
 * the control's display area in screen coordinates, and hands each action to an optional handler,
 * which answers Propagate by default.
 */
using PelreLia.App.Actions;
using PelreLia.Util;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Controls
{
	internal class FocusedControl : IFocus
	{
		private readonly Func<IActionContext, IActionSource, KeyEventArgs, ActionState, FocusResult> actionHandler;

		public Control Control { get; }

		public bool RetainFocus { get { return false; } }

		public bool PropagateNativeKeyDown { get { return true; } }

		public Rectangle FocusRectangle { get { return Control.RectangleToScreen(Control.DisplayRectangle); } }

		public FocusedControl(Control control, Func<IActionContext, IActionSource, KeyEventArgs, ActionState, FocusResult> actionHandler = null)
		{
			Control = control;

			this.actionHandler = actionHandler ?? ((context, source, e, state) => FocusResult.Propagate);
		}

		public FocusResult HandleAction(IActionContext context, IActionSource source, KeyEventArgs e, ActionState state)
		{
			// An internal cancel with no key moves focus to the parent control, and the handler is
			// still called afterwards.
			if(source == ActionSources.Internal && e.KeyCode == Keys.None && state == ActionState.Cancel)
			{
				Control.Parent.Focus();
			}

			return actionHandler(context, source, e, state);
		}
	}
}
