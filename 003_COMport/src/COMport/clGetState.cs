/*
 * Event argument types for serial-port notifications: one carries an error code with accompanying
 * text, the other an input signal with its state.
 */
using System;
using SysCore;
using SELVETIX;

namespace COMport
{
	public class PortErrorEventArgs:EventArgs
	{
	    public uint ErrorCode;
		public string ErrorParcel;

		public PortErrorEventArgs(uint ErrorCode, string ErrorParcel)
		{ this.ErrorCode = ErrorCode; this.ErrorParcel = ErrorParcel; }
	}
	public class PortInputEventArgs:EventArgs
	{
		public InputSignals Signal;
		/// <summary>
		/// The false default is always overwritten by the constructor.
		/// </summary>
		public bool State=false;
		
		public PortInputEventArgs(InputSignals Signal, bool State)
		{ this.Signal = Signal; this.State = State; }
		}
	}
