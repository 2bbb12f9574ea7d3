/*
 * Holds one pen reading: its time, its value, and its error, Ust and Trend bytes. It turns the
 * error byte into display text and orders readings by time alone.
 */
using System;

namespace DB
{
    public partial class PenData : IComparable
    {
        public DateTime DT;
        public double Value;
        public byte Error;
        public byte Ust;
        public byte Trend;

        /// <summary>
        /// Codes 0, 1, 3, 99 and 183 have fixed texts, and zero gives an empty string.
        /// </summary>
        public string GetError()
        {
            switch (Error)
            {
                case ((byte)0):
                    return "";
                //наличие сигнализации
                case ((byte)1):
                    return "-AL-";
                //обрыв датчика
                case ((byte)3):
                    return "Обрыв";
                //отсутствие связи
                case ((byte)99):
                    return "Связь";
                //не настроено перо
                case ((byte)183):
                    return "----------------";
                // Any other error code falls back to a generic error text.
                default:
                    return "Ошибка";
            }
        }

        public PenData(DateTime DT, double Value, byte Error, byte Ust, byte Trend)
        {
            this.DT = DT;
            this.Value = Value;
            this.Error = Error;
            this.Ust = Ust;
            this.Trend = Trend;
        }

        public override string ToString()
        {
            // Quotes time, value and error and joins them with commas, leaving out Ust and Trend.
            return "'" + this.DT +"','" + this.Value + "','" + this.Error + "'";   
        }

        public int CompareTo(object rhs)
        {
            if (rhs is PenData)
            {
                PenData rhData = (PenData)rhs;

                if (this.DT < rhData.DT)
                {
                    return -1;
                }
                else if (this.DT > rhData.DT)
                {
                    return 1;
                }
                return 0;
                
            }
            // An argument that is not a PenData compares as equal instead of throwing.
            return 0;
        }
    }
}
