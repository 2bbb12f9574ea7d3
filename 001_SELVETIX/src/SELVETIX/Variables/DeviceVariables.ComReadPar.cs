/*
 * Answers one text read request for a device parameter. The six-character ID is split into three
 * two-character fields, and each is parsed to a byte by oCOM.StrToHex. The addressed value is then
 * found in a device-wide setting or in one item of a device collection, and is turned back into
 * text by oCOM.HexToStr. A successful reply ends in ';', and every rejection, including any
 * exception, is the reply "$3;". An index of zero addresses device-wide settings; any other index
 * is a 1-based item number in the collection chosen by the current ParSection, so the same ID
 * reads different data depending on that shared value.
 */
using System;
using System.Windows.Forms;

using SELVETIX;







namespace SELVETIX.Variables
{
    /// <summary>
    /// Регистры
    /// </summary>
    public partial class DeviceVariables : NamesClass
    {
        /// <summary>
        /// Builds the reply string for one read request. ID carries index, subIndex and element as
        /// three two-character fields in that order, so "010203" asks for index 1, subIndex 2,
        /// element 3 when each pair is read as a hexadecimal byte. Rejections return from inside
        /// the switch arms; successes fall through to the single return at the end. The unsafe
        /// modifier is needed because byte, int and float locals are passed by address to HexToStr;
        /// locals on the stack need no fixed statement to take their address.
        /// </summary>
        public unsafe string ComReadPar(string ID)
        {
            // msg holds the reply. It is returned at once when a check fails, or after the
            // switches finish when a value was formatted, so every path that reaches the final
            // return has assigned it.
            string msg;
            // data collects the six formatted date and time parts of the element 3 reply before
            // the terminator is added.
            string data;
            try
            {
                // Exactly six characters are required. Shorter input would make a later Substring
                // call throw, and longer input would leave trailing characters unexamined. A null
                // ID throws on Length here, and the catch at the end turns that into "$3;".
                if (ID.Length != 6)
                {
                    msg = "$3;";
                    return msg;
                }
                // The first pair becomes index. Zero selects device-wide settings; any other value
                // is a 1-based item number within the collection picked by ParSection.
                string str = ID.Substring(0, 2);
                byte index;
                // StrToHex writes the parsed byte through the pointer. A false result is treated
                // as an unreadable pair, and the request is rejected before any lookup is
                // attempted.
                if (!oCOM.StrToHex(&index, str, 2, 1))
                {
                    msg = "$3;";
                    return msg;
                }
                // subStr is kept as text as well as parsed, because the pen branch later inspects
                // its two characters to tell setpoint addresses from trend addresses.
                string subStr = ID.Substring(2, 2);
                byte subIndex;
                // The second pair selects a sub-object of the item, such as a channel, setpoint,
                // trend or screen part; zero addresses the item itself.
                if (!oCOM.StrToHex(&subIndex, subStr, 2, 1))
                {
                    msg = "$3;";
                    return msg;
                }
                // str is reused for the third pair, the element number that picks a single field
                // of the addressed object.
                str = ID.Substring(4, 2);
                byte element;
                if (!oCOM.StrToHex(&element, str, 2, 1))
                {
                    msg = "$3;";
                    return msg;
                }

                // pen accumulates the multi-pen reply for elements 240 to 247. HexToStr writes
                // one-byte results into data_ and four-byte results into data__. Keeping them
                // separate lets a state byte and a float value be formatted independently and then
                // joined, state first.
                string pen = "";
                string data_ = "";
                string data__ = "";

                // numb and chit are int locals whose first two bytes are handed to HexToStr for
                // two-byte fields. ch is the source for one-byte fields and ch_f for four-byte
                // float fields.
                int numb = 0;
                int chit = 0;
                byte ch = 0;
                float ch_f = 0;

                // pena holds the SyncRoot object of whichever collection is about to be indexed,
                // so one variable serves every lock statement below.
                object pena;
                PeriferalsClass prfr;
                PeriferalsClass.Channal_class chnl;
                PenClass pn;
                PenClass.UstClass ust;
                PenClass.TrendClass trend;
                EventClass evn;
                ReportClass rpt;
                ScreenClass scrn;
                Identify_User_class.UserClass usr;
                DateTime dt;
                // prf through prf7 are the loop counters of the eight pen blocks, one per case,
                // each assigned by its own for statement.
                int prf, prf1, prf2, prf3, prf4, prf5, prf6, prf7;
                // Index zero is the device-wide page. Its subIndex must also be zero, and element
                // alone chooses the field.
                if (index == 0)
                {
                    if (subIndex != 0)
                    {
                        msg = "$3;";
                        return msg;
                    }
                    // Element numbers are sparse. Elements 0 to 20 read single device values, 48
                    // is a flag, 51, 68, 85, 102, 119 and 136 are collection counts, 198 and 199
                    // are text values, and 240 to 247 are pen blocks. Any other number, such as 21
                    // or 50, falls to default and is rejected.
                    switch (element)
                    {
                        case 0:
                            {
                                // Element 0 reports ParSection, the value that decides which
                                // collection every non-zero index reads. A client can read it to
                                // learn which section the same IDs currently address.
                                ch = this.ParSection;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 1:
                            {
                                // Name is sent as plain text rather than through HexToStr,
                                // followed only by the terminator.
                                msg = Name + ";";
                                break;
                            }
                        case 2:
                            {
                                // ExtDevEn is one byte and is formatted like ParSection. Elements
                                // 4 to 10, 13 to 15 and 20 follow the same one-byte pattern, each
                                // producing a reply of one formatted byte and the terminator.
                                ch = ExtDevEn;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 3:
                            {
                                // Now_Time is read once into dt so that all six parts come from
                                // the same instant. Reading it once per field could mix values
                                // taken on either side of a second or minute boundary.
                                dt = Now_Time;
                                // Six one-byte parts are appended in year, month, day, hour,
                                // minute, second order. The year is sent as an offset from 2000,
                                // so 2024 becomes 24. Example: 2024-03-05 14:07:09 yields the
                                // bytes 24, 3, 5, 14, 7 and 9, each formatted by HexToStr and
                                // appended in turn. The byte cast keeps only the low eight bits of
                                // a year offset that falls outside 0 to 255 in an unchecked
                                // context.
                                ch = (byte)(dt.Year - 2000);
                                oCOM.HexToStr(&ch, ref data_, 1);
                                data = data_;
                                ch = (byte)dt.Month;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                data += data_;
                                ch = (byte)dt.Day;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                data += data_;
                                ch = (byte)dt.Hour;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                data += data_;
                                ch =(byte) dt.Minute;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                data += data_;
                                ch = (byte)dt.Second;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                data += data_;
                                // data already holds all six formatted parts, so only the
                                // terminator is added.
                                msg = data + ";";
                                break;
                            }
                        case 4:
                            {
                                // ScrSaveOnEvent and ScrSaveOnTime are single bytes, each sent as
                                // one formatted byte with the terminator.
                                ch = ScrSaveOnEvent;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 5:
                            {
                                ch = ScrSaveOnTime;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 6:
                            {
                                ch = WaitTime;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 7:
                            {
                                // Elements 7 to 10 are four separate one-byte settings, each read
                                // straight from its property at the time of the request.
                                ch = DataConstSave;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 8:
                            {
                                ch = DataButtonSave;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 9:
                            {
                                ch = DataAlarmSave;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 10:
                            {
                                ch = DataTimeSave;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 11:
                            {
                                // Durations are sent as seconds in a four-byte float, so a
                                // TimeSpan of 1 minute 30 seconds becomes 90.0. The float's four
                                // bytes are passed in the machine's memory order, and fractional
                                // seconds survive only to float precision.
                                ch_f = (float)onTime.TotalSeconds;
                                oCOM.HexToStr((byte*)&ch_f, ref data_, 4);
                                msg = data_ + ";";
                                break;
                            }
                        case 12:
                            {
                                // offTime uses the same seconds-as-float encoding as onTime.
                                ch_f = (float)offTime.TotalSeconds;
                                oCOM.HexToStr((byte*)&ch_f, ref data_, 4);
                                msg = data_ + ";";
                                break;
                            }
                        case 13:
                            {
                                // Elements 13 to 15 are one-byte settings of the group whose
                                // timing values are read at elements 16 to 19.
                                ch = DataAlarmSaveF;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 14:
                            {
                                ch = DataAlarmSaveMode;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 15:
                            {
                                ch = DataTimeSaveF;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 16:
                            {
                                // Elements 16 to 19 repeat the seconds-as-float encoding for their
                                // timing values. Very long durations keep only about seven
                                // significant digits once narrowed to float.
                                ch_f = (float)onTimeF.TotalSeconds;
                                oCOM.HexToStr((byte*)&ch_f, ref data_, 4);
                                msg = data_ + ";";
                                break;
                            }
                        case 17:
                            {
                                ch_f = (float)offTimeF.TotalSeconds;
                                oCOM.HexToStr((byte*)&ch_f, ref data_, 4);
                                msg = data_ + ";";
                                break;
                            }
                        case 18:
                            {
                                ch_f = (float)PredTimeF.TotalSeconds;
                                oCOM.HexToStr((byte*)&ch_f, ref data_, 4);
                                msg = data_ + ";";
                                break;
                            }
                        case 19:
                            {
                                ch_f = (float)PostTimeF.TotalSeconds;
                                oCOM.HexToStr((byte*)&ch_f, ref data_, 4);
                                msg = data_ + ";";
                                break;
                            }
                        case 20:
                            {
                                // ScreenScroll is the last consecutive device setting; the next
                                // accepted element number is 48.
                                ch = ScreenScroll;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 48:
                            {
                                // The bool LowMemory is sent as a byte, 1 for true and 0 for
                                // false, so the reply has the same width as other one-byte fields.
                                if (LowMemory)
                                    ch = 1;
                                else
                                    ch = 0;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 51:
                            {
                                // Collection counts are cast to byte, so only counts up to 255 are
                                // reported exactly; a count of 260 would be sent as 4.
                                ch = (byte)Periferals.Count;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 68:
                            {
                                // The pen total tells a client which of elements 240 to 247 will
                                // answer, since a block is served only when at least its first pen
                                // exists. With 30 pens, for example, blocks 240, 241 and 242
                                // answer and 243 onward are rejected.
                                ch = (byte)Pen.Count;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 85:
                            {
                                // The event, screen and report counts are the upper limits of the
                                // 1-based index used when ParSection selects those collections.
                                ch = (byte)Event.Count;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 102:
                            {
                                ch = (byte)Screen.Count;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 119:
                            {
                                // The user count comes from the access-control object on the main
                                // form, not from a collection held by this device instance.
                                ch = (byte)MainForm.MForm.AccessC.User.Count;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 136:
                            {
                                ch = (byte)Report.Count;
                                oCOM.HexToStr(&ch, ref data_, 1);
                                msg = data_ + ";";
                                break;
                            }
                        case 198:
                            {
                                // The text values at 198 and 199 are concatenated directly,
                                // without hex formatting.
                                msg = MainForm.ReleaseVersion + ";";
                                break;
                            }
                        case 199:
                            {
                                msg = this.ZavNumber + ";";
                                break;
                            }
                        // Elements 240 to 247 each return a block of twelve pens in one reply.
                        // Element 240 covers pens 0 to 11, 241 covers 12 to 23, and so on up to
                        // 247, which covers 84 to 95. Each present pen contributes its State byte
                        // followed by its value as a float.
                        case 240:
                            {
                                pen = "";
                                // The loop runs over a fixed window of twelve positions regardless
                                // of Pen.Count, so every pen's entry keeps its place in the reply.
                                // Pens that are absent after the first add a padding slot of ten
                                // zero characters.
                                for (prf = 0; prf < 12; prf++)
                                {
                                    if (prf < this.Pen.Count)
                                    {
                                        // The as cast yields null for an entry that is not a
                                        // PenClass, and the member access then throws; the catch
                                        // turns that into "$3;". pValue is narrowed to float
                                        // before its bytes are taken.
                                        ch = (this.Pen[prf] as PenClass).State;
                                        ch_f = (float)(this.Pen[prf] as PenClass).pValue;
                                        oCOM.HexToStr(&ch, ref data_, 1);
                                        oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                        pen = pen + data_ + data__;
                                    }
                                    else
                                    {
                                        // If even the first pen of the block is absent, the whole
                                        // block is rejected. pen becomes "$3", and break leaves
                                        // the for loop, not the switch, so the terminator added
                                        // below still produces "$3;".
                                        if (prf == 0)
                                        {
                                            pen = "$3";
                                            break;
                                        }
                                        else
                                            pen = pen + "0000000000";
                                    }
                                }
                                // Trace with Pen.Count = 5 and element 240: pens 0 to 4 are
                                // formatted, positions 5 to 11 each append ten zero characters,
                                // and the terminator closes the reply. With Pen.Count = 0, the
                                // first position is already absent and the reply is "$3;".
                                pen = pen + ";";
                                msg = pen;
                                break;
                            }
                        // Same layout as element 240, shifted by twelve pens. With Pen.Count = 14,
                        // positions 12 and 13 carry real pens and 14 to 23 are padded. With
                        // Pen.Count = 12, position 12 is already absent and the reply is "$3;".
                        case 241:
                            {
                                    pen = "";
                                    for (prf1 = 12; prf1 < 24; prf1++)
                                    {
                                        if (prf1 < this.Pen.Count)
                                        {
                                            ch =  (this.Pen[prf1] as PenClass).State;
                                            ch_f = (float) (this.Pen[prf1] as PenClass).pValue;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                            pen = pen + data_ + data__;
                                        }
                                        else
                                        {
                                            if (prf1 == 12)
                                            {
                                                pen = "$3";
                                                break;
                                            }
                                            else
                                                pen = pen + "0000000000";
                                        }
                                    }
                                    pen = pen + ";";
                                    msg = pen;
                                    break;
                            }
                        // Pens 24 to 35; the block is rejected when Pen.Count is 24 or less.
                        case 242:
                            {
                                pen = "";
                                for (prf2 = 24; prf2 < 36; prf2++)
                                {
                                    if (prf2 < this.Pen.Count)
                                    {
                                        ch = (this.Pen[prf2] as PenClass).State;
                                        ch_f = (float)(this.Pen[prf2] as PenClass).pValue;
                                        oCOM.HexToStr(&ch, ref data_, 1);
                                        oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                        pen = pen + data_ + data__;
                                    }
                                    else
                                    {
                                        if (prf2 == 24)
                                        {
                                            pen = "$3";
                                            break;
                                        }
                                        else
                                            pen = pen + "0000000000";
                                    }
                                }
                                pen = pen + ";";
                                msg = pen;
                                break;
                            }
                        // Pens 36 to 47; the block is rejected when Pen.Count is 36 or less.
                        case 243:
                            {
                                pen = "";
                                for (prf3 = 36; prf3 < 48; prf3++)
                                {
                                    if (prf3 < this.Pen.Count)
                                    {
                                        ch = (this.Pen[prf3] as PenClass).State;
                                        ch_f = (float)(this.Pen[prf3] as PenClass).pValue;
                                        oCOM.HexToStr(&ch, ref data_, 1);
                                        oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                        pen = pen + data_ + data__;
                                    }
                                    else
                                    {
                                        if (prf3 == 36)
                                        {
                                            pen = "$3";
                                            break;
                                        }
                                        else
                                            pen = pen + "0000000000";
                                    }
                                }
                                pen = pen + ";";
                                msg = pen;
                                break;
                            }
                        // Pens 48 to 59; the block is rejected when Pen.Count is 48 or less.
                        case 244:
                            {
                                pen = "";
                                for (prf4 = 48; prf4 < 60; prf4++)
                                {
                                    if (prf4 < this.Pen.Count)
                                    {
                                        ch = (this.Pen[prf4] as PenClass).State;
                                        ch_f = (float)(this.Pen[prf4] as PenClass).pValue;
                                        oCOM.HexToStr(&ch, ref data_, 1);
                                        oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                        pen = pen + data_ + data__;
                                    }
                                    else
                                    {
                                        if (prf4 == 48)
                                        {
                                            pen = "$3";
                                            break;
                                        }
                                        else
                                            pen = pen + "0000000000";
                                    }
                                }
                                pen = pen + ";";
                                msg = pen;
                                break;
                            }
                        // Pens 60 to 71; the block is rejected when Pen.Count is 60 or less.
                        case 245:
                            {
                                pen = "";
                                for (prf5 = 60; prf5 < 72; prf5++)
                                {
                                    if (prf5 < this.Pen.Count)
                                    {
                                        ch = (this.Pen[prf5] as PenClass).State;
                                        ch_f = (float)(this.Pen[prf5] as PenClass).pValue;
                                        oCOM.HexToStr(&ch, ref data_, 1);
                                        oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                        pen = pen + data_ + data__;
                                    }
                                    else
                                    {
                                        if (prf5 == 60)
                                        {
                                            pen = "$3";
                                            break;
                                        }
                                        else
                                            pen = pen + "0000000000";
                                    }
                                }
                                pen = pen + ";";
                                msg = pen;
                                break;
                            }
                        // Pens 72 to 83; the block is rejected when Pen.Count is 72 or less.
                        case 246:
                            {
                                pen = "";
                                for (prf6 = 72; prf6 < 84; prf6++)
                                {
                                    if (prf6 < this.Pen.Count)
                                    {
                                        ch = (this.Pen[prf6] as PenClass).State;
                                        ch_f = (float)(this.Pen[prf6] as PenClass).pValue;
                                        oCOM.HexToStr(&ch, ref data_, 1);
                                        oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                        pen = pen + data_ + data__;
                                    }
                                    else
                                    {
                                        if (prf6 == 72)
                                        {
                                            pen = "$3";
                                            break;
                                        }
                                        else
                                            pen = pen + "0000000000";
                                    }
                                }
                                pen = pen + ";";
                                msg = pen;
                                break;
                            }
                        // Pens 84 to 95, the last block. A pen at position 96 or beyond is not
                        // reported by any of the eight blocks and can only be read one at a time
                        // through the pen section.
                        case 247:
                            {
                                pen = "";
                                for (prf7 = 84; prf7 < 96; prf7++)
                                {
                                    if (prf7 < this.Pen.Count)
                                    {
                                        ch = (this.Pen[prf7] as PenClass).State;
                                        ch_f = (float)(this.Pen[prf7] as PenClass).pValue;
                                        oCOM.HexToStr(&ch, ref data_, 1);
                                        oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                        pen = pen + data_ + data__;
                                    }
                                    else
                                    {
                                        if (prf7 == 84)
                                        {
                                            pen = "$3";
                                            break;
                                        }
                                        else
                                            pen = pen + "0000000000";
                                    }
                                }
                                pen = pen + ";";
                                msg = pen;
                                break;
                            }
                        // Any element outside the listed numbers is rejected at once.
                        default:
                            {
                                msg = "$3;";
                                return msg;
                            }
                    }
                }
                else
                {
                    // For a non-zero index, the collection is chosen by ParSection, not by
                    // anything in the ID: 0 peripherals, 1 pens, 2 events, 3 screens, 4 users, 5
                    // reports. If ParSection changes between two requests, the same ID addresses a
                    // different object.
                    switch (ParSection)
                    {
                        case 0:
                            {
                                // index is at least 1 here because zero was handled above. That
                                // makes index - 1 a valid position whenever index does not exceed
                                // Count; for example, index 3 with three peripherals reads
                                // position 2.
                                if (index > Periferals.Count)
                                {
                                    msg = "$3;";
                                    return msg;
                                }
                                // The explicit cast throws if the entry is not a PeriferalsClass,
                                // and the catch converts that into "$3;".
                                prfr = (PeriferalsClass)Periferals[index - 1];
                                // subIndex zero addresses the peripheral itself; a non-zero
                                // subIndex is a 1-based channel number.
                                if (subIndex == 0)
                                {
                                    // The peripheral itself has elements 1 to 6 only, so element 0
                                    // and anything above 6 fall to default.
                                    switch (element)
                                    {
                                        case 1:
                                            {
                                                msg = prfr.Name + ";";
                                                break;
                                            }
                                        case 2:
                                            {
                                                // Type is copied into the int numb, and HexToStr
                                                // receives the first two bytes of that int in
                                                // memory. On a little-endian machine these are the
                                                // low sixteen bits, low byte first, so any higher
                                                // bits are not sent.
                                                numb = prfr.Type;
                                                oCOM.HexToStr((byte*)&numb, ref data_, 2);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 3:
                                            {
                                                // ADCCount, DInCount, RelayCount and PVICount are
                                                // single bytes read straight from the peripheral.
                                                // They are reported as stored and are not checked
                                                // against the channel list.
                                                ch = prfr.ADCCount;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 4:
                                            {
                                                ch = prfr.DInCount;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 5:
                                            {
                                                ch = prfr.RelayCount;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 6:
                                            {
                                                ch = prfr.PVICount;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        default:
                                            {
                                                msg = "$3;";
                                                return msg;
                                            }
                                    }
                                }
                                else
                                {
                                    // Channels are numbered from 1. subIndex cannot be 0 in this
                                    // branch, so subIndex - 1 is in range once it does not exceed
                                    // the channel count.
                                    if (subIndex > prfr.Channal.Count)
                                    {
                                        msg = "$3;";
                                        return msg;
                                    }
                                    // A channel entry of another type makes the cast throw, and
                                    // the request ends as "$3;".
                                    chnl = (PeriferalsClass.Channal_class)prfr.Channal[subIndex - 1];
                                    // Which fields exist depends on the channel Type. Elements 0
                                    // to 2 apply to every channel, 3 to 20 only to Type 0, 21 to
                                    // Types 2 and 3, 22 to Type 2, and 23 to 25 to Type 3. A field
                                    // the channel type does not have is rejected rather than read
                                    // as a default.
                                    switch (element)
                                    {
                                        case 0:
                                            {
                                                // Element 0 is the live reading: the State byte and
                                                // the value as a float are formatted separately and
                                                // joined, state first.
                                                ch = chnl.State;
                                                ch_f = (float)chnl.pValue;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data_ + data__ + ";";
                                                break;
                                            }
                                        case 1:
                                            {
                                                // The channel name is sent as text with only the
                                                // terminator appended.
                                                msg = chnl.Name + ";";
                                                break;
                                            }
                                        case 2:
                                            {
                                                // Type is the same value the later cases test to
                                                // decide which fields a channel has.
                                                ch = chnl.Type;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 3:
                                            {
                                                // Each case from here through element 20 repeats the
                                                // Type 0 guard before touching its field, so a Type
                                                // 2 channel asked for element 3 gets "$3;".
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch = chnl.typedat;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 4:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch = chnl.Sxema;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 5:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch = chnl.Usr;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 6:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                // Fields are cast to float before their four bytes
                                                // are formatted, so whatever their stored type, the
                                                // reply carries single precision.
                                                ch_f = (float)chnl.R0;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 7:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.Rprov;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 8:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.CorrPointMax;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 9:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.CorrPointMin;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 10:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                // CorrEnable is a one-byte field among the float
                                                // correction values, so its reply is narrower than
                                                // those of its neighbours.
                                                ch = chnl.CorrEnable;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 11:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.Corr0;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 12:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.CorrDiap;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 13:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.DiapMax;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 14:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.DiapMin;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 15:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.CutLow;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 16:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.CutHi;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 17:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                // typecomp is one byte; the related Pcomp0 at
                                                // element 18 is a float.
                                                ch = chnl.typecomp;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 18:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.Pcomp0;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 19:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                // KvKor and LinKvKor are one-byte fields, still
                                                // limited to Type 0 channels.
                                                ch = chnl.KvKor;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 20:
                                            {
                                                if (chnl.Type != 0)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch = chnl.LinKvKor;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 21:
                                            {
                                                // Calc can be read for Types 2 and 3 only, and is
                                                // sent as text.
                                                if (chnl.Type != 2 && chnl.Type != 3)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                msg = chnl.Calc + ";";
                                                break;
                                            }
                                        case 22:
                                            {
                                                if (chnl.Type != 2)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                // Major can be read only for Type 2 channels.
                                                ch = chnl.Major;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 23:
                                            {
                                                if (chnl.Type != 3)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                // dPL, dPH and PVIType can be read only for Type 3
                                                // channels; the first two are sent as floats,
                                                // PVIType as one byte.
                                                ch_f = (float)chnl.dPL;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 24:
                                            {
                                                if (chnl.Type != 3)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch_f = (float)chnl.dPH;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 25:
                                            {
                                                if (chnl.Type != 3)
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                                ch = chnl.PVIType;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        default:
                                            {
                                                msg = "$3;";
                                                return msg;
                                            }
                                    }
                                }
                                // Reached only after a peripheral or channel field was formatted,
                                // because every rejection above has already returned.
                                break;
                            }
                        case 1:
                            {
                                // The count check and the fetch happen while holding the pen
                                // list's SyncRoot. This keeps them consistent with each other for
                                // any other code that locks the same root. The lock is released
                                // before the fields are read, and a return from inside the lock
                                // still releases it.
                                pena = Pen.SyncRoot;
                                lock (pena)
                                {
                                if (index > Pen.Count)
                                {
                                    msg = "$3;";
                                    return msg;
                                }
                                else pn = (PenClass)Pen[index - 1];
                                }
                                // subIndex zero reads the pen itself; other values address one of
                                // its setpoints or trends.
                                if (subIndex == 0)
                                {
                                    switch (element)
                                    {
                                        case 0:
                                            {
                                                // The live reading uses the same state-then-float
                                                // layout as a channel reading, so a client can
                                                // decode both replies alike.
                                                ch = pn.State;
                                                ch_f = (float)pn.pValue;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data_ + data__ + ";";
                                                break;
                                            }
                                        case 1:
                                            {
                                                // The pen name is sent as text with only the
                                                // terminator appended.
                                                msg = pn.Name + ";";
                                                break;
                                            }
                                        case 2:
                                            {
                                                ch = pn.Razm;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 3:
                                            {
                                                // color, Razm and zn are read as single bytes.
                                                ch = pn.color;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 4:
                                            {
                                                // width is cast to byte, so a width above 255 keeps
                                                // only its low byte.
                                                ch = (byte)pn.width;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 5:
                                            {
                                                // Calc is concatenated as text, not through
                                                // HexToStr.
                                                msg = pn.Calc + ";";
                                                break;
                                            }
                                        case 6:
                                            {
                                                ch = pn.zn;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 7:
                                            {
                                                // MaxVal and MinVal are narrowed to float before
                                                // formatting.
                                                ch_f = (float)pn.MaxVal;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 8:
                                            {
                                                ch_f = (float)pn.MinVal;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 9:
                                            {
                                                ch = pn.GMode;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 10:
                                            {
                                                // The setpoint and trend counts tell a client how
                                                // many setpoint and trend addresses are valid for
                                                // this pen. Counts above 255 wrap in the byte cast.
                                                ch = (byte)pn.Ust.Count;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 11:
                                            {
                                                ch = (byte)pn.Trend.Count;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 12:
                                            {
                                                ch = pn.ArchivationEnable;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 13:
                                            {
                                                // Period and PeriodF are sent as float seconds, so a
                                                // period of 2 seconds is sent as 2.0 and one of 500
                                                // milliseconds as 0.5.
                                                ch_f = (float)pn.Period.TotalSeconds;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 14:
                                            {
                                                ch_f = (float)pn.PeriodF.TotalSeconds;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 15:
                                            {
                                                ch = pn.DataToDB;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        case 16:
                                            {
                                                // MaxVar is sent as a float and MaxSkip as one byte.
                                                ch_f = (float)pn.MaxVar;
                                                oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                msg = data__ + ";";
                                                break;
                                            }
                                        case 17:
                                            {
                                                ch = pn.MaxSkip;
                                                oCOM.HexToStr(&ch, ref data_, 1);
                                                msg = data_ + ";";
                                                break;
                                            }
                                        default:
                                            {
                                                msg = "$3;";
                                                return msg;
                                            }
                                    }
                                }
                                else
                                {
                                    // subIndex is decoded from its text, and exactly one of the
                                    // two characters must be '0'. When the second character is
                                    // '0', the first names a setpoint; when the first is '0', the
                                    // second names a trend. A pair with no zero, such as "12", is
                                    // rejected. Read as hex digits, this gives up to fifteen
                                    // setpoint and fifteen trend addresses per pen.
                                    if (subStr[0] != '0' && subStr[1] != '0')
                                    {
                                        msg = "$3;";
                                        return msg;
                                    }
                                    // For a setpoint, the number sits in the upper four bits of
                                    // the parsed byte. "20" parses to 0x20, and the shift right by
                                    // four gives 2, the second setpoint.
                                    if (subStr[1] == '0')
                                    {
                                        subIndex = (byte)(subIndex >> 4);
                                        pena = pn.Ust.SyncRoot;
                                        // The setpoint list is checked and indexed under its own
                                        // SyncRoot. With a non-zero hex digit in the first
                                        // character, the shifted value is at least 1, so subIndex
                                        // - 1 is a valid position once it does not exceed the
                                        // count.
                                        lock (pena)
                                        {
                                        if (subIndex > pn.Ust.Count)
                                        {
                                            msg = "$3;";
                                            return msg;
                                        }
                                        else ust = (PenClass.UstClass)pn.Ust[subIndex - 1];
                                        }
                                        // Setpoint fields run from 0 to 7: a one-byte flag, the
                                        // name as text, two floats, two single bytes, a two-byte
                                        // timeout and one more byte. Anything past 7 is rejected.
                                        switch (element)
                                        {
                                            case 0:
                                                {
                                                    // The bool Event is sent as one byte, 1 for true and
                                                    // 0 for false.
                                                    if (ust.Event)
                                                        ch = 1;
                                                    else
                                                        ch = 0;
                                                    oCOM.HexToStr(&ch, ref data_, 1);
                                                    msg = data_ + ";";
                                                    break;
                                                }
                                            case 1:
                                                {
                                                    msg = ust.Name + ";";
                                                    break;
                                                }
                                            case 2:
                                                {
                                                    // Value and Gister are narrowed to float before
                                                    // formatting.
                                                    ch_f = (float)ust.Value;
                                                    oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                    msg = data__ + ";";
                                                    break;
                                                }
                                            case 3:
                                                {
                                                    ch_f = (float)ust.Gister;
                                                    oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                    msg = data__ + ";";
                                                    break;
                                                }
                                            case 4:
                                                {
                                                    ch = ust.Type;
                                                    oCOM.HexToStr(&ch, ref data_, 1);
                                                    msg = data_ + ";";
                                                    break;
                                                }
                                            case 5:
                                                {
                                                    ch = ust.Major;
                                                    oCOM.HexToStr(&ch, ref data_, 1);
                                                    msg = data_ + ";";
                                                    break;
                                                }
                                            case 6:
                                                {
                                                    // TimeOut is copied into an int, and its first two
                                                    // bytes are formatted. These are the low sixteen
                                                    // bits on a little-endian machine, so values above
                                                    // 65535 lose their upper bits.
                                                    chit = ust.TimeOut;
                                                    oCOM.HexToStr((byte*)&chit, ref data__, 2);
                                                    msg = data__ + ";";
                                                    break;
                                                }
                                            case 7:
                                                {
                                                    ch = ust.Cost;
                                                    oCOM.HexToStr(&ch, ref data_, 1);
                                                    msg = data_ + ";";
                                                    break;
                                                }
                                            default:
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                        }
                                    }
                                    else
                                    {
                                        // For a trend, the parsed byte is used unchanged: "03"
                                        // gives 3, the third trend. The count check and fetch
                                        // again run under the trend list's SyncRoot.
                                        pena = pn.Trend.SyncRoot;
                                        lock (pena)
                                        {
                                        if (subIndex > pn.Trend.Count)
                                        {
                                            msg = "$3;";
                                            return msg;
                                        }
                                        else trend = (PenClass.TrendClass)pn.Trend[subIndex - 1];
                                        }
                                        switch (element)
                                        {
                                            case 0:
                                                {
                                                    // The trend's Event flag is sent as one byte, like a
                                                    // setpoint's.
                                                    if (trend.Event)
                                                        ch = 1;
                                                    else
                                                        ch = 0;
                                                    oCOM.HexToStr(&ch, ref data_, 1);
                                                    msg = data_ + ";";
                                                    break;
                                                }
                                            case 1:
                                                {
                                                    msg = trend.Name + ";";
                                                    break;
                                                }
                                            case 2:
                                                {
                                                    ch_f = (float)trend.Value;
                                                    oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                                    msg = data__ + ";";
                                                    break;
                                                }
                                            case 3:
                                                {
                                                    ch = trend.Type;
                                                    oCOM.HexToStr(&ch, ref data_, 1);
                                                    msg = data_ + ";";
                                                    break;
                                                }
                                            case 4:
                                                {
                                                    // TimeTrend is sent in two bytes, the same way as a
                                                    // setpoint's TimeOut.
                                                    chit = trend.TimeTrend;
                                                    oCOM.HexToStr((byte*)&chit, ref data__, 2);
                                                    msg = data__ + ";";
                                                    break;
                                                }
                                            default:
                                                {
                                                    msg = "$3;";
                                                    return msg;
                                                }
                                        }
                                    }
                                }

                                // Shared exit for every pen, setpoint and trend read that produced
                                // a value.
                                break;
                            }
                        case 2:
                            {
                                // Events, screens, users and reports follow the pen pattern. The
                                // count check and item fetch happen under the collection's
                                // SyncRoot, and the fields are read after the lock is released.
                                pena = Event.SyncRoot;
                                lock (pena)
                                {
                                if (index > Event.Count)
                                {
                                    msg = "$3;";
                                    return msg;
                                }
                                else evn = (EventClass)Event[index - 1];
                                }
                                // Events have no sub-objects, so any non-zero subIndex is
                                // rejected.
                                if (subIndex != 0)
                                {
                                    msg = "$3;";
                                    return msg;
                                }
                                switch (element)
                                {
                                    case 0:
                                        {
                                            // The bool Event is reduced to one byte, 1 or 0.
                                            if (evn.Event)
                                                ch = 1;
                                            else
                                                ch = 0;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            msg = data_ + ";";
                                            break;
                                        }
                                    case 1:
                                        {
                                            msg = evn.Name + ";";
                                            break;
                                        }
                                    case 2:
                                        {
                                            ch = evn.color;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            msg = data_ + ";";
                                            break;
                                        }
                                    case 3:
                                        {
                                            // Calc is sent as text.
                                            msg = evn.Calc + ";";
                                            break;
                                        }
                                    default:
                                        {
                                            msg = "$3;";
                                            return msg;
                                        }
                                }
                                break;
                            }
                        case 3:
                            {
                                pena = Screen.SyncRoot;
                                lock (pena)
                                {
                                if (index > Screen.Count)
                                {
                                    msg = "$3;";
                                    return msg;
                                }
                                else scrn = (ScreenClass)Screen[index - 1];
                                }
                                // For screens, subIndex picks a part: 0 the screen itself, 1
                                // Graphic, 2 Gistogram, 3 Table. Any other part number is
                                // rejected.
                                switch (subIndex)
                                {
                                    case 0:
                                        {
                                            // Only elements 1, 2 and 4 exist at this level;
                                            // element 3 and any other number are rejected.
                                            switch (element)
                                            {
                                                case 1:
                                                    {
                                                        msg = scrn.Name + ";";
                                                        break;
                                                    }
                                                case 2:
                                                    {
                                                        ch = scrn.Align;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        ch = scrn.Type;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        msg = "$3;";
                                                        return msg;
                                                    }
                                            }
                                            // This break leaves the part switch once the element
                                            // switch has produced msg; the break after the part
                                            // switch then leaves the section switch.
                                            break;
                                        }
                                    case 1:
                                        {
                                            // Graphic elements run 1 to 14 and then jump to 21.
                                            // Case order inside a switch does not affect matching,
                                            // so 21 sitting between 5 and 6 changes nothing.
                                            switch (element)
                                            {
                                                case 1:
                                                    {
                                                        // Each Graphic setting is a single byte read
                                                        // straight from the screen's Graphic part.
                                                        ch = scrn.Graphic.Visible;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 2:
                                                    {
                                                        ch = scrn.Graphic.PaperSpeed;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 3:
                                                    {
                                                        ch = scrn.Graphic.PaperColor;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        ch = scrn.Graphic.GridEnable;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 5:
                                                    {
                                                        ch = scrn.Graphic.GridStep;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 21:
                                                    {
                                                        ch = scrn.Graphic.ShkalaNumElements;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 6:
                                                    {
                                                        ch = scrn.Graphic.GridColor;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 7:
                                                    {
                                                        ch = scrn.Graphic.Scale;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 8:
                                                    {
                                                        ch = scrn.Graphic.UstEnable;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 9:
                                                    {
                                                        ch = scrn.Graphic.PerfEnable;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 10:
                                                    {
                                                        ch = scrn.Graphic.PenEnable;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 11:
                                                    {
                                                        ch = scrn.Graphic.TimeEnable;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 12:
                                                    {
                                                        ch = scrn.Graphic.DateEnable;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 13:
                                                    {
                                                        ch = scrn.Graphic.FontColor;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 14:
                                                    {
                                                        ch = scrn.Graphic.DiskrEnable;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        msg = "$3;";
                                                        return msg;
                                                    }
                                            }
                                            break;
                                        }
                                    case 2:
                                        {
                                            // Gistogram fields are 1 to 5, all single bytes.
                                            switch (element)
                                            {
                                                case 1:
                                                    {
                                                        ch = scrn.Gistogram.Visible;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 2:
                                                    {
                                                        ch = scrn.Gistogram.PaperColor;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 3:
                                                    {
                                                        // ShkalaNumElements is cast to byte here, so a value
                                                        // above 255 keeps only its low byte.
                                                        ch = (byte)scrn.Gistogram.ShkalaNumElements;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        ch = scrn.Gistogram.Scale;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 5:
                                                    {
                                                        ch = scrn.Gistogram.ShowTableRamka;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        msg = "$3;";
                                                        return msg;
                                                    }
                                            }
                                            break;
                                        }
                                    case 3:
                                        {
                                            // Table fields are 1 to 4, all single bytes.
                                            switch (element)
                                            {
                                                case 1:
                                                    {
                                                        ch = scrn.Table.Visible;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 2:
                                                    {
                                                        ch = scrn.Table.PaperColor;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 3:
                                                    {
                                                        ch = scrn.Table.MaxMinEnable;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                case 4:
                                                    {
                                                        ch = scrn.Table.HiLoEnable;
                                                        oCOM.HexToStr(&ch, ref data_, 1);
                                                        msg = data_ + ";";
                                                        break;
                                                    }
                                                default:
                                                    {
                                                        msg = "$3;";
                                                        return msg;
                                                    }
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            msg = "$3;";
                                            return msg;
                                        }
                                }
                                break;
                            }
                        case 4:
                            {
                                // The user list belongs to the access-control object on the main
                                // form, and its own SyncRoot guards the count check and fetch.
                                pena = MainForm.MForm.AccessC.User.SyncRoot;
                                lock (pena)
                                {
                                if (index > MainForm.MForm.AccessC.User.Count)
                                {
                                    msg = "$3;";
                                    return msg;
                                }
                                else usr = (Identify_User_class.UserClass)MainForm.MForm.AccessC.User[index - 1];
                                }
                                // Users have no sub-objects, so any non-zero subIndex is rejected.
                                if (subIndex != 0)
                                {
                                    msg = "$3;";
                                    return msg;
                                }
                                switch (element)
                                {
                                    // Element 1 is the only field that this path reads from a
                                    // user.
                                    case 1:
                                        {
                                            msg = usr.Name + ";";
                                            break;
                                        }
                                    case 2:
                                        {
                                            // The password is not given out over the link.
                                            msg = "$3;";
                                            return msg;
                                        }
                                    default:
                                        {
                                            msg = "$3;";
                                            return msg;
                                        }
                                }
                                break;
                            }
                        case 5:
                            {
                                // Reports use their own SyncRoot for the count check and fetch.
                                pena = Report.SyncRoot;
                                lock (pena)
                                {
                                if (index > Report.Count)
                                {
                                    msg = "$3;";
                                    return msg;
                                }
                                else rpt = (ReportClass)Report[index - 1];
                                }
                                // Reports have no sub-objects, so any non-zero subIndex is
                                // rejected.
                                if (subIndex != 0)
                                {
                                    msg = "$3;";
                                    return msg;
                                }
                                switch (element)
                                {
                                    case 0:
                                        {
                                            // The live reading uses the same state-then-float
                                            // layout as pens and channels.
                                            ch = rpt.State;
                                            ch_f = (float)rpt.pValue;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            oCOM.HexToStr((byte*)&ch_f, ref data__, 4);
                                            msg = data_ + data__ + ";";
                                            break;
                                        }
                                    case 1:
                                        {
                                            msg = rpt.Name + ";";
                                            break;
                                        }
                                    case 2:
                                        {
                                            // ReportState, ReportType and IntegrOn are single
                                            // bytes.
                                            ch = rpt.ReportState;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            msg = data_ + ";";
                                            break;
                                        }
                                    case 3:
                                        {
                                            ch = rpt.ReportType;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            msg = data_ + ";";
                                            break;
                                        }
                                    case 4:
                                        {
                                            ch = rpt.IntegrOn;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            msg = data_ + ";";
                                            break;
                                        }
                                    case 5:
                                        {
                                            msg = rpt.Calc + ";";
                                            break;
                                        }
                                    case 6:
                                        {
                                            ch = rpt.IntegrNegFlow;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            msg = data_ + ";";
                                            break;
                                        }
                                    case 7:
                                        {
                                            // Razm and RazmInt are concatenated as text rather
                                            // than formatted through HexToStr.
                                            msg = rpt.Razm + ";";
                                            break;
                                        }
                                    case 8:
                                        {
                                            ch = rpt.TimeScale;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            msg = data_ + ";";
                                            break;
                                        }
                                    case 9:
                                        {
                                            msg = rpt.RazmInt + ";";
                                            break;
                                        }
                                    case 10:
                                        {
                                            // RepPeriodID and SyncHour are single bytes.
                                            ch = rpt.RepPeriodID;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            msg = data_ + ";";
                                            break;
                                        }
                                    case 11:
                                        {
                                            ch = rpt.SyncHour;
                                            oCOM.HexToStr(&ch, ref data_, 1);
                                            msg = data_ + ";";
                                            break;
                                        }
                                    default:
                                        {
                                            msg = "$3;";
                                            return msg;
                                        }
                                }
                                break;
                            }
                        // A ParSection outside 0 to 5 makes every non-zero index unreadable; only
                        // the device-wide page at index zero still answers.
                        default:
                            {
                                msg = "$3;";
                                return msg;
                            }
                    }
                }
            }
            catch
            {
                // Any exception thrown while parsing, casting, indexing or formatting ends here
                // and becomes "$3;". The caller receives a reply string instead of an exception.
                msg = "$3;";
            }
            // On success msg holds the formatted value with its terminator; on failure it holds
            // "$3;".
            return msg;
        }
    }
}
