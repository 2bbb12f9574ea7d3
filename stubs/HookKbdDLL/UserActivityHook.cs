// Stand-in for the HookKbdDLL assembly (the device's system-wide keyboard hook): while started, it
// is a message filter of the application and sees each message before any window of the program.
// Nothing in the program handles the hook's key events, so every key goes on to its window, as
// with the device's hook.
using System.Windows.Forms;

namespace HookKbdDLL
{
	public class UserActivityHook : IMessageFilter
	{
		private bool started;

		public void Start()
		{
			if (!started)
			{
				Application.AddMessageFilter(this);
				started = true;
			}
		}

		public void Stop()
		{
			if (started)
			{
				Application.RemoveMessageFilter(this);
				started = false;
			}
		}

		public bool PreFilterMessage(ref Message m)
		{
			return false;
		}
	}
}
