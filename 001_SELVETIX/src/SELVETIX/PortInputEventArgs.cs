/*
 * Carries one InputSignals value and its boolean state to event subscribers, copied unchanged into
 * public fields.
 */
using System;

namespace SELVETIX
{
    public class PortInputEventArgs : EventArgs
    {
        public InputSignals Signal;
        public bool State;

        public PortInputEventArgs(InputSignals Signal, bool State)
        {
            this.Signal = Signal;
            this.State = State;
        }
    }
}
