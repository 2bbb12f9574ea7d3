// Keys for the running main form of the menu tests: menu keys go through MainForm.KeyPressed, and
// a UI timer (AnswerDialog) hands the queued steps to the next modal dialogs and keeps their texts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MenuVALMETRA;
using SELVETIX;

static class DialogKeys
{
	internal static readonly Queue<object> steps = new Queue<object>();
	internal static readonly List<string> Seen = new List<string>();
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

	// The open modal dialog on top, or null.
	internal static Form Dialog()
	{
		Form dialog = null;
		foreach (Form f in Application.OpenForms)
			if (f.Modal && f.Visible) dialog = f;
		return dialog;
	}

	// A dialog nobody answers is closed with Esc after a second, so a test fails instead of hanging.
	// The texts each dialog showed are kept in Seen.
	internal static void AnswerDialog(object sender, EventArgs e)
	{
		Form dialog = Dialog();
		if (dialog == null) return;
		string text = String.Join(" ", Texts(dialog).ToArray());
		if (Seen.Count == 0 || Seen[Seen.Count - 1] != text) Seen.Add(text);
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

	static IEnumerable<string> Texts(Control c)
	{
		foreach (Control child in c.Controls)
		{
			if (child.Visible && child.Text.Length > 0) yield return child.Text;
			foreach (string s in Texts(child)) yield return s;
		}
	}

	internal static void Raise(Form f, string method, EventArgs e)
	{
		typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { e });
	}
}
