/*
 * Carries an unsigned error code and its accompanying string to event subscribers in public,
 * writable fields.
 */
using System;

namespace SELVETIX
{
    public class PortErrorEventArgs : EventArgs
    {
        public UInt32 ErrorCode;
        public string ErrorParcel;

        public PortErrorEventArgs(UInt32 ErrorCode, string ErrorParcel)
        {
            this.ErrorCode = ErrorCode;
            this.ErrorParcel = ErrorParcel;
        }
    }
}
