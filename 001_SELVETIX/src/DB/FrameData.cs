/*
 * Decodes one device frame: a seven-byte timestamp, seven bytes per configured pen, then leftover
 * event bytes. A frame shorter than the device's L_pen leaves every field at its default: null
 * device and arrays, and DateTime.MinValue.
 */
using System;

using SELVETIX.Variables;

namespace DB
{
    public class FrameData
    {
        public DeviceVariables ParentDevice=null;
        public DateTime Date_Time = DateTime.MinValue;
        public PenData[] PenDataMass;
        public byte[] DataEvntMass;

        public unsafe FrameData(byte[] Data, DeviceVariables Device)
        {
            if (Data.Length < Device.DataBase.L_pen)
            {
                return;
            }

            this.ParentDevice = Device;

            // Header bytes are day, month, year after 2000, hour, minute, second and hundredths.
            // Byte 6 is scaled to milliseconds, so 25 gives 250 ms. Out-of-range bytes make the
            // DateTime constructor throw.
            this.Date_Time = new DateTime(2000+Data[2], Data[1], Data[0], Data[3], Data[4], Data[5], Data[6]*10);
            PenDataMass = new PenData[Device.Pen.Count];
            float Value=0;
            byte Error;
            byte Ust;
            byte Trend;
            for (int i = 0; i < Device.Pen.Count; i++)
            {
                // Copies the pen's first four bytes into Value in machine byte order, reading them
                // as a float.
                byte* TempErr = ((byte*) (&Value));
               
                for (int j = 0; j < 4; j++)
                {
                    *TempErr = Data[i * 7 + 7 + j];
                    TempErr++;
                }

                Error = Data[i * 7 + 7 + 4];
                Ust = Data[i * 7 + 7 + 5];
                Trend = Data[i * 7 + 7 + 6];
                PenDataMass[i] = new PenData(this.Date_Time, Value, Error, Ust, Trend);
            }

            // Event bytes start after the last pen, so with three pens they begin at offset 28.
            DataEvntMass = new byte[Data.Length - 7 - Device.Pen.Count * 7];
            for (int i = 0; i < DataEvntMass.Length; i++)
            {
                DataEvntMass[i] = Data[7 + Device.Pen.Count * 7 + i];
            }
        }
    }
}
