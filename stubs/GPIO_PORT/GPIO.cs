// Stand-in for the board's GPIO driver (the GPIO_PORT assembly of the device): a port that keeps
// the state of each pin it is told to set or clear. Once closed, it takes no more changes.
using System.Collections.Generic;

namespace GPIO_PORT
{
	public class GPIO
	{
		private readonly Dictionary<int, bool> pins = new Dictionary<int, bool>();
		private bool open = true;

		public void Pin_GPIO_Set(int pin)
		{
			SetPin(pin, true);
		}

		public void Pin_GPIO_Clr(int pin)
		{
			SetPin(pin, false);
		}

		public void Close_GPIO_port()
		{
			lock (pins)
			{
				open = false;
			}
		}

		private void SetPin(int pin, bool state)
		{
			lock (pins)
			{
				if (open)
				{
					pins[pin] = state;
				}
			}
		}
	}
}
