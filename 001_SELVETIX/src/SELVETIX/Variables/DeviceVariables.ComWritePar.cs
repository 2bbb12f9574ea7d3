/*
 * Applies one parameter write received over the serial link to the device configuration and
 * returns a protocol reply string. The six-character ID holds three two-hex-digit bytes i, j and
 * k. When i is 0, the write goes to a global device setting selected by k. Otherwise i is a
 * 1-based index into the collection chosen by ParSection, j picks a sub-item and k picks the
 * field. ParSection keeps its value between calls, so a client must write ID "000000" to choose a
 * section before it addresses items in it. Success replies "$0;" and failures reply "$" + error
 * code + ";".
 */
using System;
using SELVETIX;
using OpenNETCF.Win32;
using System.Drawing;
using System.Windows.Forms;
using Menu;

/*------------------------------------------------------*/

namespace SELVETIX.Variables
{
    /// <summary>
    /// Класс, описывающий параметры прибора
    /// </summary>
    public partial class DeviceVariables
    {
		/// <summary>
		/// Команда записи параметров
		/// </summary>
		unsafe public string ComWritePar(string ID, string Data) 
		{
			// s, s2 and s3 receive the three two-character slices of ID. s2 is kept after parsing
			// because the pen branch later looks at its two characters separately.
			string s, s2, s3, s4;
			// i, j and k are the addressing bytes decoded from ID. For example, ID "010203" gives
			// i = 1, j = 2, k = 3.
			byte i, j, k;
			// v is the target for every one-byte value parsed from Data with two hex characters.
			byte v = 0;
			// z receives the error code from per.StrToInt in the custom read command; 0 means the
			// number parsed.
			byte z = 0;
			// f receives four bytes decoded from eight hex characters of Data and is read as a
			// float for every real-valued parameter.
			float f = 0;
			// l serves as the int target for four-character hex values and as a string index in
			// the custom command branch.
			int l = 0;

			PeriferalsClass per;
			PeriferalsClass.Channal_class chan;

			PenClass pen;
			PenClass.UstClass ust;
			PenClass.TrendClass trend;

			EventClass _event;

			ReportClass report;

			Identify_User_class.UserClass user;

			ScreenClass screen;

			// These six bytes hold the year offset, month, day, hour, minute and second for the
			// clock write.
			byte vs, vu, vd, vc, vm, vq;

			// Any exception in this block is swallowed by the empty catch at the end, so the
			// caller gets the generic INPDATA reply. This covers a Data string too short for a
			// Substring call or for an index such as Data[0].
			try 
			{
				// ID must be exactly six characters, which is three hex bytes. Any other length is
				// rejected before parsing.
				if(ID.Length != 6)
				{
					return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
				}
				s = ID.Substring(0, 2);
				// Each StrToHex call here converts two hex characters into one byte written
				// through the pointer. A false result means the pair was not valid hex.
				if(!oCOM.StrToHex(&i, s, 2, 1))
				{
					return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
				}
				s2 = ID.Substring(2, 2);
				if(!oCOM.StrToHex(&j, s2, 2, 1))
				{
					return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
				}
				s3 = ID.Substring(4, 2);
				if(!oCOM.StrToHex(&k, s3, 2, 1))
				{
					return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
				}
				// Address byte i equal to 0 selects the block of global device settings that do
				// not depend on ParSection.
				if(i == 0)
				{
					// Global settings have no sub-item level, so j must be 0.
					if(j != 0)
					{
						return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
					}
					switch(k)
					{
						case 0://Количество секций на экране
							// Every one-byte global value is sent as two hex characters in Data. A
							// failed parse answers INPDATAOPEN, while a value that parses but is
							// out of range answers INPDATAS.
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							// The limit of 5 matches the six sections, 0 to 5, handled by the
							// switch on ParSection below. Any larger value would only ever reach
							// that switch's default.
							if(v > 5)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							// ParSection is stored on the instance and decides the meaning of
							// every following write with i > 0, until it is changed again.
							ParSection = v;
							return "$0;";
						case 1://имя(функция)
							// The name is passed to the setter as raw text and is not hex-decoded.
							Set_DeviceName(Data);
							return "$0;";
						case 2://Разрешение работы на внешнее устройство
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							// Flag-style settings accept only 0 or 1.
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							ExtDevEn = v;
							return "$0;";
						case 3://Время(функция)
							// Data must carry twelve hex characters laid out as year, month, day,
							// hour, minute and second, two characters each. A shorter Data throws
							// in Substring, and the outer catch turns that into an INPDATA reply.
							if(!oCOM.StrToHex(&vs, Data.Substring(0, 2), 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(!oCOM.StrToHex(&vu, Data.Substring(2, 2), 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(!oCOM.StrToHex(&vd, Data.Substring(4, 2), 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(!oCOM.StrToHex(&vc, Data.Substring(6, 2), 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(!oCOM.StrToHex(&vm, Data.Substring(8, 2), 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(!oCOM.StrToHex(&vq, Data.Substring(10, 2), 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							// These bounds check each field on its own. A day such as 31 in a
							// 30-day month passes here and is caught only when the DateTime is
							// built.
							if(vs > 99 || vu > 12 || vd > 31 || vc > 23 || vm > 59 || vq > 59)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							try
							{
								// The year is stored as an offset from 2000, so vs in the range 0
								// to 99 gives 2000 to 2099. An impossible calendar date makes the
								// constructor throw, and the catch below answers INPDATAOPEN.
								DateTime tn = new DateTime(vs + 2000, vu, vd, vc, vm, vq);
								// If the clock refuses the new time, the write is reported as out
								// of range.
								if (!Time.SetDateTime(tn))
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								// The clock is read back and that value is handed on, so what
								// Set_Time receives is the time the clock actually holds.
								Set_Time(Time.GetDateTime());
							}
							catch
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							return "$0;";
						case 4://Необходимость включения подсветки экрана при срабатывании сигнализации
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_ScrSaveOnEvent(v);
							return "$0;";
						case 5://Необходимость включения подсветки экрана при нажатии на кнопки
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_ScrSaveOnTime(v);
							return "$0;";
						case 6://Время до выключения подсветки (по бездействию)
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							// The backlight timeout must be from 1 to 60. Zero is rejected, unlike
							// the 0/1 flags above.
							if(v < 1 || v > 60)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							WaitTime = v;
							return "$0;";
						case 7://Отсылка постоянных данных
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_DataConstSave(v);
							return "$0;";
						case 8://Отсылка данных при нажатии на кнопки
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_DataButtonSave(v);
							return "$0;";
						case 9://Отсылка данных при сработке сигнализации
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_DataAlarmSave(v);
							return "$0;";
						case 10://Отсылка данных по времени
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_DataTimeSave(v);
							return "$0;";
						case 11://Время включения
							// Time-of-day values arrive as eight hex characters filling the four
							// bytes of f, read as a float count of seconds.
							if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							// 3600 * 24 - 1 = 86399, so the value must lie within one day, from 0
							// to 86399 seconds. A negative float or one of a full day or more
							// answers INPDATAS.
							if(f < 0 || f > (3600 * 24 - 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							// TimeSpan.FromSeconds accepts fractional seconds. For example, f =
							// 90.5 gives 1 minute 30.5 seconds.
							Set_onTime(TimeSpan.FromSeconds(f));
							return "$0;";
						case 12://Время выключения
							if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(f < 0 || f > (3600 * 24 - 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_offTime(TimeSpan.FromSeconds(f));
							return "$0;";
						case 13://Отсылка данных при сработке сигнализации на Flash-диск
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_DataAlarmSaveF(v);
							return "$0;";
						case 14://Отсылка данных при сработке сигнализации: сообщить об окончании
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_DataAlarmSaveMode(v);
							return "$0;";
						case 15://Отсылка данных по времени на Flash-диск
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(v > 1)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_DataTimeSaveF(v);
							return "$0;";
						case 16://Время включения для записи на Flash
							// Cases 16 to 19 use the same float-seconds encoding and the same 0 to
							// 86399 range as cases 11 and 12, but store the Flash-related times.
							if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(f < 0 || f > (3600 * 24 - 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_onTimeF(TimeSpan.FromSeconds(f));
							return "$0;";
						case 17://Время выключения для записи на Flash
							if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(f < 0 || f > (3600 * 24 - 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_offTimeF(TimeSpan.FromSeconds(f));
							return "$0;";
						case 18://Время предыстории для записи на Flash
							if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(f < 0 || f > (3600 * 24 - 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_PredTimeF(TimeSpan.FromSeconds(f));
							return "$0;";
						case 19://Время пострыстории для записи на Flash
							if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							if(f < 0 || f > (3600 * 24 - 1)) 
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_PostTimeF(TimeSpan.FromSeconds(f));
							return "$0;";
						case 20://Режим прокрутки по экранам
							if(!oCOM.StrToHex(&v, Data, 2, 1))
							{
								return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
							}
							// The scroll mode allows 0 to 5, the same limit as the section count.
							if(v > 5)
							{
								return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
							}
							Set_ScreenScroll(v);
							return "$0;";
						case 199://Номер заявки
							// This number is stored as the raw Data string, like the device name.
							Set_ZavNumber(Data);
							return "$0;";
						case 200://Сохранить
							// This only raises a flag. Nothing is written to storage during this
							// call.
							NeedToSaveParameters = true;
							return "$0;";
						// Any other k in the global block, including the gap from 21 to 198, is an
						// unknown parameter.
						default:
							return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
					}
				}
				// From here on, i is at least 1, and ParSection chooses which collection i
				// indexes. Every collection below is addressed 1-based, hence the i - 1.
				switch(ParSection)
				{
					case 0://Общие параметры
						// Because i is not 0 on this path, i - 1 is never negative, and the check
						// against Count keeps the index in range.
						if(i > Periferals.Count)
						{
							return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
						per = (PeriferalsClass)Periferals[i - 1];
						// A j of 0 addresses the peripheral itself rather than one of its
						// channels.
						if(j == 0)
						{
							switch(k)
							{
								case 1://имя(функция)
									per.Set_Name(Data);
									return "$0;";
								case 255://Кастомные команды для прибора
									// The custom command must be wrapped in parentheses. The text
									// between the first character and the last ')' becomes the new
									// Data. For example, "(1;3)" gives l = 4 and Data = "1;3".
									if(Data[0] == '(')
									{
										l = Data.LastIndexOf(')');
										if(l == -1)
										{
											// A command that opens with '(' but has no closing ')'
											// is treated as unreadable input.
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										Data = Data.Substring(1, l - 1);
									}
									else
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									// A body starting with "1;" is a read request answered locally
									// from the cached channel value, without contacting the
									// peripheral.
									if(Data[0] == '1' && Data[1] == ';')
									{
										// The rest of the body after "1;" is parsed as a channel
										// number, and z reports whether parsing worked.
										l = per.StrToInt(Data.Substring(2), out z);
										if(z == 0)
										{
											// This index is used 0-based, unlike the 1-based j
											// used for channel writes below. For example, "1;0"
											// reads the first channel.
											if(l < per.Channal.Count)
											{
												// The reply carries the rounded value followed by
												// ";" and has no leading "$".
												return (per.Channal[l] as NamesClass).Get_ValueRounded() + ";";
											}
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										// A parse failure passes the code in z back to the client
										// unchanged.
										return "$" + z + ";";
									}
									// The first five characters of the body are skipped before
									// comparing with the two fixed command strings below. A body
									// shorter than five characters throws, and the outer catch
									// turns that into INPDATA.
									s4 = Data.Substring(5);
									if(s4 == "0119;0000B040")//баул в ноль
									{
										// These two specific commands are acknowledged with
										// success without being forwarded to the peripheral.
										return "$0;";
									}
									if(s4 == "0118;000000BF")//признак исполнения
									{
										return "$0;";
									}
									// Any other command is sent straight to the peripheral, framed
									// as ":" + address + ";" + body + ";". The peripheral's reply,
									// with ";" appended, becomes the reply to the client.
									Data = Threads.General_thread.DirectExchange(":" + per.Address + ";" + Data + ";");
									return Data + ";";
								default:
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
							}
						}
						// j is a 1-based channel index within this peripheral, so j = 2 addresses
						// per.Channal[1].
						if(j > per.Channal.Count)
						{
							return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
						chan = (PeriferalsClass.Channal_class)per.Channal[j - 1];
						switch(k)
						{
							case 1://имя(функция)
								chan.Set_Name(Data);
								return "$0;";
							case 3://Тип измерения
								// Parameters 3 to 20 exist only for channels of Type 0. Writing
								// them on any other channel type is an addressing error.
								if(chan.Type != 0) 
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex(&v, Data, 2, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								// Every setter is followed by reading the field back. If the
								// stored value differs from v, the setter did not accept it, and
								// the client gets "$5;".
								chan.Set_typedat(v);
								if(chan.typedat != v) {
									return "$5;";
								}
								return "$0;";
							case 4://Схема подключения
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex(&v, Data, 2, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_Sxema(v);
								if(chan.Sxema != v)
								{
									return "$5;";
								}
								return "$0;";
							case 5://пользователь
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex(&v, Data, 2, 1)) 
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								// The user number is passed to its setter as decimal text and then
								// compared as a number with v.
								chan.Set_Usr(v.ToString());
								if(chan.Usr != v)
								{
									return "$5;";
								}
								return "$0;";
							case 6://Сопротивление R0
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								// Real values are handed to the setter as text from f.ToString(),
								// and the stored float is compared with f exactly. Any value the
								// setter does not store as f answers "$5;".
								chan.Set_R0(f.ToString());
								if(chan.R0 != f)
								{
									return "$5;";
								}
								return "$0;";
							case 7://Постоянное сопротивление линии
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_Rprov(f.ToString());
								if(chan.Rprov != f)
								{
									return "$5;";
								}
								return "$0;";
							case 8://Максимальное значение поправки
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_CorrPointMax(f.ToString());
								if(chan.CorrPointMax != f)
								{
									return "$5;";
								}
								return "$0;";
							case 9://Минимальное значение поправки
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_CorrPointMin(f.ToString());
								if(chan.CorrPointMin != f)
								{
									return "$5;";
								}
								return "$0;";
							case 10://Включение коррекции
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex(&v, Data, 2, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_CorrEnable(v);
								if(chan.CorrEnable != v)
								{
									return "$5;";
								}
								return "$0;";
							case 11://Смещение 0
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_Corr0(f.ToString());
								if(chan.Corr0 != f)
								{
									return "$5;";
								}
								return "$0;";
							case 12://Смещение диапазон
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_CorrDiap(f.ToString());
								if(chan.CorrDiap != f)
								{
									return "$5;";
								}
								return "$0;";
							case 13://Верхний диапазон
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								// For the range and cutoff fields, cases 13 to 16, a value that is
								// not stored answers INPDATAS instead of the literal "$5;" used by
								// the other channel fields.
								chan.Set_DiapMax(f.ToString());
								if(chan.DiapMax != f)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 14://Нижний диапазон
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_DiapMin(f.ToString());
								if(chan.DiapMin != f)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 15://Отсечка снизу
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_CutLow(f.ToString());
								if(chan.CutLow != f)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 16://Отсечка сверху
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_CutHi(f.ToString());
								if(chan.CutHi != f)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 17://Схема линеаризации
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex(&v, Data, 2, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_typecomp(v);
								if(chan.typecomp != v)
								{
									return "$5;";
								}
								return "$0;";
							case 18://Точка компенсации
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_Pcomp0(f.ToString());
								if(chan.Pcomp0 != f)
								{
									return "$5;";
								}
								return "$0;";
							case 19://Коэффициент КВ
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex(&v, Data, 2, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_KvKor(v);
								if(chan.KvKor != v)
								{
									return "$5;";
								}
								return "$0;";
							case 20://Коэффициент линейного КВ
								if(chan.Type != 0)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex(&v, Data, 2, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_LinKvKor(v);
								if(chan.LinKvKor != v)
								{
									return "$5;";
								}
								return "$0;";
							case 21://Скрипт
								// A script can be set only on channels of Type 2 or 3. The script
								// text is stored as raw Data, with no read-back check.
								if((chan.Type != 2) && (chan.Type != 3))
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								chan.Set_Calc(Data);
								return "$0;";
							case 22://Старшая
								// This field applies only to Type 2 channels.
								if(chan.Type != 2)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex(&v, Data, 2, 1))
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_Major(v);
								if(chan.Major != v)
								{
									return "$5;";
								}
								return "$0;";
							case 23://19.	Перепад нижний предел (5-ти дневный) для адаптивного
								// Cases 23 to 25 apply only to Type 3 channels.
								if(chan.Type != 3)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_dPL(f.ToString());
								if(chan.dPL != f)
								{
									return "$5;";
								}
								return "$0;";
							case 24://20.	Перепад верхний предел (5-ти дневный) для адаптивного
								if(chan.Type != 3)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_dPH(f.ToString());
								if(chan.dPH != f)
								{
									return "$5;";
								}
								return "$0;";
							case 25://16.	Тип архивного канала
								if(chan.Type != 3)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								if(!oCOM.StrToHex(&v, Data, 2, 1))
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								chan.Set_PVIType(v);
								if(chan.PVIType != v)
								{
									return "$5;";
								}
								return "$0;";
							default:
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
					case 1://Перья
						// The lock guards only the bounds check and the fetch from Pen. Setters on
						// the fetched pen run after the lock is released.
						lock(Pen.SyncRoot)
						{
							if(i > Pen.Count)
							{
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
							}
							pen = (PenClass)Pen[i - 1];
						}
						// A j of 0 addresses the pen itself. A nonzero j addresses one of its
						// setpoints or trends, as decoded further down.
						if(j == 0)
						{
							switch(k)
							{
								case 1://имя(функция)
									pen.Set_Name(Data);
									return "$0;";
								case 2://Размерность
									if(!oCOM.StrToHex(&v, Data, 2, 1))
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_Razm(v);
									if(pen.Razm != v)
									{
										return "$5;";
									}
									return "$0;";
								case 3://Цвет
									if(!oCOM.StrToHex(&v, Data, 2, 1))
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_color(v);
									if(pen.color != v)
									{
										return "$5;";
									}
									return "$0;";
								case 4://Толщина
									if(!oCOM.StrToHex(&v, Data, 2, 1))
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									// Width, scale and maximum skip are set through string setters
									// holding v as decimal text, then compared numerically.
									pen.Set_width(v.ToString());
									if(pen.width != v)
									{
										return "$5;";
									}
									return "$0;";
								case 5://Скрипт
									pen.Set_Calc(Data);
									return "$0;";
								case 6://Масштаб
									if(!oCOM.StrToHex(&v, Data, 2, 1))
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_zn(v.ToString());
									if(pen.zn != v)
									{
										return "$5;";
									}
									return "$0;";
								case 7://Верхнее значение
									if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_MaxVal(f.ToString());
									if(pen.MaxVal != f)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 8://Нижнее значение
									if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) {
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_MinVal(f.ToString());
									if(pen.MinVal != f)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 9://Режим отображения
									if(!oCOM.StrToHex(&v, Data, 2, 1))
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_GMode(v);
									if(pen.GMode != v)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 12://Разрешение архивирования
									if(!oCOM.StrToHex(&v, Data, 2, 1))
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_ArchivationEnable(v);
									if(pen.ArchivationEnable != v)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 13://Период архива
									if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									// The archive periods use the same seconds encoding and the
									// same 0 to 86399 range as the global on and off times.
									if(f < 0 || f > (3600 * 24 - 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									pen.Set_Period(TimeSpan.FromSeconds(f));
									return "$0;";
								case 14://Период архива на Flash
									if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									if(f < 0 || f > (3600 * 24 - 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									pen.Set_PeriodF(TimeSpan.FromSeconds(f));
									return "$0;";
								case 15://Архивполная
									if(!oCOM.StrToHex(&v, Data, 2, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_DataToDB(v);
									if(pen.DataToDB != v)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 16://Максимальное значение переменной
									if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_MaxVar(f.ToString());
									if(pen.MaxVar != f)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 17://Максимально возможный размах
									if(!oCOM.StrToHex(&v, Data, 2, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									pen.Set_MaxSkip(v.ToString());
									if(pen.MaxSkip != v)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								default:
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
							}
						}
						// A nonzero j is split by its two hex characters, and exactly one of them
						// must be '0'. A pair such as "12" is rejected here. "00" cannot reach
						// this point because j == 0 was handled above.
						if(s2[0] != '0' && s2[1] != '0')
						{
							return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
						// When the low character is '0', the high character is a 1-based setpoint
						// number. For example, s2 = "20" gives j = 0x20, and shifting it right by
						// 4 gives 2, the second setpoint.
						if(s2[1] == '0')
						{
							// Shifting right by four drops the zero low digit, leaving the
							// setpoint number in the range 1 to 15.
							j = (byte)(j >> 4);
							lock(pen.Ust.SyncRoot)
							{
								if(j > pen.Ust.Count)
								{
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
								ust = (PenClass.UstClass)pen.Ust[j - 1];
							}
							switch(k)
							{
								case 1://имя(функция)
									ust.Set_Name(Data);
									return "$0;";
								case 2://Значение
									if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									ust.Set_Value(f.ToString());
									if(ust.Value != f)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 3://Гистерезис
									if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									ust.Set_Gister(f.ToString());
									if(ust.Gister != f)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 4://Тип сигнализации
									if(!oCOM.StrToHex(&v, Data, 2, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									ust.Set_Type(v);
									if(ust.Type != v)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 5://Приоритет
									if(!oCOM.StrToHex(&v, Data, 2, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									ust.Set_Major(v);
									if(ust.Major != v)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 6://Задержка действия
									// The delay arrives as four hex characters written into l,
									// following the same pattern as the two-character byte reads
									// and the eight-character float reads. Nothing earlier on this
									// path assigns l, so it still holds its initial 0.
									if(!oCOM.StrToHex((byte*)(&l), Data, 4, 1))
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									ust.Set_TimeOut(l.ToString());
									if(ust.TimeOut != l)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								case 7://Цена
									if(!oCOM.StrToHex(&v, Data, 2, 1)) 
									{
										return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
									}
									ust.Set_Cost(v);
									if(ust.Cost != v)
									{
										return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
									}
									return "$0;";
								default:
									return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
							}
						}
						// When the high character is '0', j is used directly as a 1-based trend
						// number. For example, s2 = "03" gives trend 3.
						lock(pen.Trend.SyncRoot)
						{
							if(j > pen.Trend.Count)
							{
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
							}
							trend = (PenClass.TrendClass)pen.Trend[j - 1];
						}
						switch(k)
						{
							case 1://имя(функция)
								trend.Set_Name(Data);
								return "$0;";
							case 2://Значение
								if(!oCOM.StrToHex((byte*)(&f), Data, 8, 1)) 
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								trend.Set_Value(f.ToString());
								if(trend.Value != f)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 3://Тип тренда
								if(!oCOM.StrToHex(&v, Data, 2, 1)) 
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								trend.Set_Type(v);
								if(trend.Type != v)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 4://Задержка действия
								if(!oCOM.StrToHex((byte*)(&l), Data, 4, 1))
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								trend.Set_TimeTrend(l.ToString());
								if(trend.TimeTrend != l)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							default:
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
					case 2://События
						// Events have no sub-items, so after the 1-based fetch only j = 0 is
						// accepted.
						lock(Event.SyncRoot)
						{
							if(i > Event.Count)
							{
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
							}
							_event = (EventClass)Event[i - 1];
						}
						if(j != 0)
						{
							return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
						switch(k)
						{
							case 1://имя(функция)
								_event.Set_Name(Data);
								return "$0;";
							case 2://Цвет
								if(!oCOM.StrToHex(&v, Data, 2, 1))
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								_event.Set_color(v);
								if(_event.color != v)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 3://Скрипт
								_event.Set_Calc(Data);
								return "$0;";
							default:
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
					case 3://Представляющие
						// For screens, j selects the part being written: 0 for the screen itself,
						// 1 for the graph, 2 for the histogram and 3 for the table.
						lock(Screen.SyncRoot)
						{
							if(i > Screen.Count)
							{
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
							}
							screen = (ScreenClass)Screen[i - 1];
						}
						switch(j)
						{
							case 0:
								switch(k)
								{
									case 1://имя(функция)
										screen.Set_Name(Data);
										return "$0;";
									case 2://Выравнивание
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Set_Align(v);
										if(screen.Align != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 3://Перерисовка экрана
										// A redraw request ignores Data and only raises a flag. It
										// returns success without touching the selected screen.
										NeedToScreenRedrawByCOMPort = true;
										return "$0;";
									case 4://Тип прокрутки
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Set_Type(v);
										if(screen.Type != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									default:
										return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
							case 1://График
								switch(k)
								{
									case 1://Видимость
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_Visible(v);
										if(screen.Graphic.Visible != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 2://Скорость бумаги
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_PaperSpeed(v);
										if(screen.Graphic.PaperSpeed != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 3://Цвет бумаги
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_PaperColor(v);
										if(screen.Graphic.PaperColor != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 4://Включение сетки
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_GridEnable(v);
										if(screen.Graphic.GridEnable != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 5://Шаг сетки
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_GridStep(v.ToString());
										if(screen.Graphic.GridStep != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									// Case 21 sits among the low-numbered graph cases in the
									// source, but the switch matches by value, so order does not
									// matter here.
									case 21://Количество элементов шкалы
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_ShkalaNumElements(v.ToString());
										if(screen.Graphic.ShkalaNumElements != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 6://Цвет сетки
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_GridColor(v);
										if(screen.Graphic.GridColor != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 7://Масштабирование
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_Scale(v);
										if(screen.Graphic.Scale != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 8://Экран "Уставки"
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_UstEnable(v);
										if(screen.Graphic.UstEnable != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 9://Экран "Тренды"
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_PerfEnable(v);
										if(screen.Graphic.PerfEnable != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 10://Экран "Перья"
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_PenEnable(v);
										if(screen.Graphic.PenEnable != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 11://Экран "Время"
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_TimeEnable(v);
										if(screen.Graphic.TimeEnable != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 12://Экран "Дата"
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_DateEnable(v);
										if(screen.Graphic.DateEnable != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 13://Цвет шрифта
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_FontColor(v);
										if(screen.Graphic.FontColor != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 14://Экран "Дискретные входы"
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Graphic.Set_DiskrEnable(v);
										if(screen.Graphic.DiskrEnable != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									default:
										return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
							case 2://Гистограмма
								switch(k)
								{
									case 1://Видимость
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Gistogram.Set_Visible(v);
										if(screen.Gistogram.Visible != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 2://Цвет бумаги
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Gistogram.Set_PaperColor(v);
										if(screen.Gistogram.PaperColor != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 3://Количество элементов шкалы
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Gistogram.Set_ShkalaNumElements(v.ToString());
										if(screen.Gistogram.ShkalaNumElements != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 4://Масштабирование
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Gistogram.Set_Scale(v);
										if(screen.Gistogram.Scale != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 5://Экран "Список"
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Gistogram.Set_ShowTableRamka(v);
										if(screen.Gistogram.ShowTableRamka != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									default:
										return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
							case 3://Таблица
								switch(k)
								{
									case 1://Видимость
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Table.Set_Visible(v);
										if(screen.Table.Visible != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 2://Цвет бумаги
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Table.Set_PaperColor(v);
										if(screen.Table.PaperColor != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 3://Максимумы-минимумы
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Table.Set_MaxMinEnable(v);
										if(screen.Table.MaxMinEnable != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									case 4://За 5 дней
										if(!oCOM.StrToHex(&v, Data, 2, 1))
										{
											return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
										}
										screen.Table.Set_HiLoEnable(v);
										if(screen.Table.HiLoEnable != v)
										{
											return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
										}
										return "$0;";
									default:
										return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
								}
							default:
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
					case 4://Права
						// User accounts live in the main form's access control rather than in this
						// class, and are locked and indexed 1-based like the other collections.
						lock(MainForm.MForm.AccessC.User.SyncRoot)
						{
							if(i > MainForm.MForm.AccessC.User.Count)
							{
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
							}
							user = (Identify_User_class.UserClass)MainForm.MForm.AccessC.User[i - 1];
						}
						if(j != 0)
						{
							return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
						// For users, only the password, k = 2, can be written. It is passed as raw
						// Data.
						if(k == 2)
						{
							user.Set_Password(Data);
						}
						else
						{
							return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
						return "$0;";
					case 5://Отчеты
						// Reports follow the same pattern as events: a locked 1-based fetch, j
						// must be 0, and then k selects the field.
						lock(Report.SyncRoot)
						{
							if(i > Report.Count)
							{
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
							}
							report = (ReportClass)Report[i - 1];
						}
						if(j != 0)
						{
							return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
						switch(k)
						{
							case 1://имя(функция)
								report.Set_Name(Data);
								return "$0;";
							case 2://Вид отчета
								if(!oCOM.StrToHex(&v, Data, 2, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								report.Set_ReportState(v);
								if(report.ReportState != v)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 3://Отчет
								if(!oCOM.StrToHex(&v, Data, 2, 1))
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								report.Set_ReportType(v);
								if(report.ReportType != v)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 4://Интегрирование
								if(!oCOM.StrToHex(&v, Data, 2, 1))
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								report.Set_IntegrOn(v);
								if(report.IntegrOn != v)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 5://Скрипт
								report.Set_Calc(Data);
								return "$0;";
							case 6://Интегрировать только прямое направление
								if(!oCOM.StrToHex(&v, Data, 2, 1))
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								report.Set_IntegrNegFlow(v);
								if(report.IntegrNegFlow != v)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 7://Размерность
								// Units are stored as raw text, so these cases have no parse step
								// and no read-back check.
								report.Set_Razm(Data);
								return "$0;";
							case 8://Масштабирование
								if(!oCOM.StrToHex(&v, Data, 2, 1))
								{
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								report.Set_TimeScale(v);
								if(report.TimeScale != v)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 9://Размерность интегрального отчета
								report.Set_RazmInt(Data);
								return "$0;";
							case 10://Период отчета
								if(!oCOM.StrToHex(&v, Data, 2, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								report.Set_RepPeriod(v);
								if(report.RepPeriodID != v)
								{
									return "$" + ((byte)ErrorsClass.INPDATAS).ToString() + ";";
								}
								return "$0;";
							case 11://Синхронизация по времени
								if(!oCOM.StrToHex(&v, Data, 2, 1)) {
									return "$" + ((byte)ErrorsClass.INPDATAOPEN).ToString() + ";";
								}
								// The sync value goes in as decimal text and is checked against
								// SyncHour. A mismatch answers "$5;", unlike the INPDATAS replies
								// used by the other report fields.
								report.Set_SyncTime(v.ToString());
								if(report.SyncHour != v)
								{
									return "$5;";
								}
								return "$0;";
							default:
								return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
						}
					// A ParSection outside 0 to 5 cannot be set through global case 0. Any such
					// value leads here.
					default:
						return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
				}
			}
			catch
			{
			}
			// This line is reached only when an exception was swallowed, because every branch
			// inside the try returns.
			return "$" + ((byte)ErrorsClass.INPDATA).ToString() + ";";
		}
	}
}
