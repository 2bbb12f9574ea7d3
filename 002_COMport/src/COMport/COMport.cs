/*
 * Defines event argument types: one carries a port error's numeric code with its accompanying
 * text, the other an input signal with its on/off state.
 */
using System;

namespace COMport
{
    public class PortErrorEventArgs : EventArgs
    {
        public uint ErrorCode;
        public string ErrorParcel;

        public PortErrorEventArgs(uint ErrorCode, string ErrorParcel)
        {
            this.ErrorCode = ErrorCode;
            this.ErrorParcel = ErrorParcel;
        }
    }

    public class PortInputEventArgs : EventArgs
    {
        public InputSignals Signal;
        /// <summary>
        /// The false initializer never shows, because the constructor always assigns State.
        /// </summary>
        public bool State = false;

        public PortInputEventArgs(InputSignals Signal, bool State)
        {
            this.Signal = Signal;
            this.State = State;
        }
    }
}
