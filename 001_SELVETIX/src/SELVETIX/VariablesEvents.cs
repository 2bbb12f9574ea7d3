/*
 * Argument types for error and event messages. Each carries the text, a numeric type, and a
 * display colour that the constructor derives from the type once.
 */
using System;
using System.Drawing;
using SELVETIX.Variables;

namespace SELVETIX
{
public class ErrorEventArgs : EventArgs
    {
        public string ErrorParcel;
        public int ErrorType=0;
        public Color color;
        /// <summary>
        /// Cоздание таба события
        /// </summary>
        /// <param name="ErrorParcel">Текст</param>
        /// <param name="ErrorType">Тип события 0-Цвет черный, 1 - красный 2-коричневый</param>
        public ErrorEventArgs(string ErrorParcel, int ErrorType)
        {
            this.ErrorParcel = ErrorParcel;
            this.ErrorType = ErrorType;
            // Types 1, 2 and 3 give red, chocolate and blue-violet, and every other value gives
            // black. The colour is not updated if ErrorType is changed later.
            switch (ErrorType)
            {
                case 1:
                    color = Color.Red;
                    break;
                case 2:
                    color = Color.Chocolate;
                    break;
                case 3:
                    color = Color.BlueViolet;
                    break;

                default:
                    color = Color.Black;
                    break;
            }
        }

    }

public class EVENTEventArgs : EventArgs
    {
        public string EVENTParcel;
        public int EVENTType=0;
        public Color color;
        /// <summary>
        /// Cоздание таба события
        /// </summary>
        /// <param name="EVENTParcel">Текст</param>
        /// <param name="EVENTType">Тип события 0-Цвет черный 1 - crange</param>
        public EVENTEventArgs(string EVENTParcel, int EVENTType)
        {
            this.EVENTParcel = EVENTParcel;
            this.EVENTType = EVENTType;
            // Types 1 to 8 each have their own colour, from orange for 1 to medium slate blue for
            // 8. 0 and any value outside that range give black.
            switch (EVENTType)
            {
                case 1:
                    color = Color.Orange;
                    break;
                case 2:
                    color = Color.MediumBlue;
                    break;
                case 3:
                    color = Color.Red;
                    break;
                case 4:
                    color = Color.Green;
                    break;
                case 5:
                    color = Color.Gold;
                    break;
                case 6:
                    color = Color.Brown;
                    break;
                case 7:
                    color = Color.DarkViolet;
                    break;
                case 8:
                    color = Color.MediumSlateBlue;
                    break;
                default:
                    color = Color.Black;
                    break;
            }
        }
    }
}
