// Keys for the running main form of the menu tests: menu keys go through MainForm.KeyPressed, and
// a UI timer (AnswerDialog) hands the queued steps to the next modal dialogs.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using MenuVALMETRA;
using SELVETIX;

static class DialogKeys
{
	internal static readonly Queue<object> steps = new Queue<object>();
	static int idle;

	// The panel that has the keys: the deepest open one below the main panel.
	internal static SubMenuPanel Focused()
	{
		SubMenuPanel p = MainForm.MForm.NewMenu.menu.BaseNode;
		while (!p.Focused && p.SelectedItem != null && p.SelectedItem.NextPanel != null) p = p.SelectedItem.NextPanel;
		return p;
	}

	internal static void Press(Keys k)
	{
		MainForm.MForm.KeyPressed(new KeyEventArgs(k));
		Application.DoEvents();
	}

	// The next modal dialogs get these steps, one per timer tick: text is typed, keys are pressed.
	internal static void Answer(params object[] input)
	{
		foreach (object step in input) steps.Enqueue(step);
	}

	// A dialog nobody answers is closed with Esc after a second, so a test fails instead of hanging.
	internal static void AnswerDialog(object sender, EventArgs e)
	{
		Form dialog = null;
		foreach (Form f in Application.OpenForms)
			if (f.Modal && f.Visible) dialog = f;
		if (dialog == null) return;
		if (steps.Count == 0)
		{
			if (++idle > 20) Raise(dialog, "OnKeyDown", new KeyEventArgs(Keys.Escape));
			return;
		}
		idle = 0;
		object step = steps.Dequeue();
		if (step is string)
			foreach (char c in (string)step) Raise(dialog, "OnKeyPress", new KeyPressEventArgs(c));
		else
			Raise(dialog, "OnKeyDown", new KeyEventArgs((Keys)step));
	}

	internal static void Raise(Form f, string method, EventArgs e)
	{
		typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { e });
	}
}
