/*
 * Models peripheral boards on a device's serial line, together with their channels and PID
 * regulators, and keeps each setting in step between the objects, the hardware and the project
 * files. PeriferalsClass holds board-wide counts and settings, builds channels and sends parameter
 * writes through SetParamToADC or through MODBUS calls on the parent device's ports. Most setters
 * in the nested Channal_class and PIDreg_class check the value, write it to the board first and
 * update their field only if that write succeeds, so a failed write keeps the old value.
 * LoadSettings reads Periferal.rmt, the optional PIDs.rmt and each channel folder, probes the
 * board with IsThisType, regroups MODBUS channels and can read parameters back from the hardware.
 * SaveSettings writes the same line order that LoadSettings reads. MissingParcels counts failed
 * exchanges, stops at 200 and is reset to 0 on success.
 */
using System;
using System.Collections;
using System.IO;
using static SELVETIX.Threads;

namespace SELVETIX.Variables
{
	/// <summary>
	/// Типы устройств (PType):
	/// 0 - Устройство MODBUS
	/// 37 - Плата АЦП MT6-01-IA6Ex
	/// 38 - КДВ-В1
	/// </summary>

	public class PeriferalsClass : NamesClass
	{
		/// <summary>
		/// Display text for the board type, returned by Get_TypeS and stored as the second line of
		/// Periferal.rmt; the default text belongs with the default Type of 37.
		/// </summary>
		public string Types = "[37]MT6-01-IA6Ex";
		/// <summary>
		/// Type code that chooses the branch in most methods: 0 takes the MODBUS device path, and
		/// 37, 38, 42, 60 and 79 choose board-specific parameter codes and write paths. It is saved
		/// as the third line of Periferal.rmt.
		/// </summary>
		public ushort Type = 37;
		public string VerInfo = "";
		/// <summary>
		/// Backing byte for Address; it must change only through the Address setter so that
		/// strAddress stays equal to its text.
		/// </summary>
		private byte pAddress = 1;
		/// <summary>
		/// Text form of the address that SetParamToADC puts straight into outgoing parcels; the
		/// Address setter updates it together with pAddress.
		/// </summary>
		public string strAddress = "1"; //Для формирования посылок
		/// <summary>
		/// Holds Channal_class objects in list order; RecalcModbusGroups depends on this order
		/// because a group is made of consecutive entries.
		/// </summary>
		public ArrayList Channal = new ArrayList(); //Каждый элемент содержит переменные ChanType[(int)Type]
		/// <summary>
		/// The constructor fills this list with two regulators numbered 1 and 2, whatever the Type
		/// is; load, save and read-back walk both.
		/// </summary>
		public ArrayList PIDs = new ArrayList(); //для КДВ-В1
		public byte MaxChannalCount = 100;
		public byte PIDd1dest; // Назначение дискретных выходов ПИД1 для КДВ-В1
		public byte PIDd2dest; // Назначение дискретных выходов ПИД2 для КДВ-В1
		public byte CnfgByte; // Конфигурационный байт платы АЦП

		/// <summary>
		/// Set when the object is built; LoadSettings overwrites it with the device time when the
		/// probe fails and the line is marked off.
		/// </summary>
		public DateTime LineOffTime = Menu.Time.GetDateTime();
		public TimeSpan MisCheckPeriod = new TimeSpan(0, 5, 0);

		public byte DInCount; // Кол дискретных входов для ДВ от КДВ-В1
		public byte RelayCount; // Кол дискретных выходов для КДВ-В1

		/// <summary>
		/// Bit n-1 holds the state of relay n. It persists between calls so that SetRelayState can
		/// change one bit and still send the full mask.
		/// </summary>
		private ushort RelayStateMass = 0; // Массив состояний дискретных выходов, используется для работы с МОДБАС Реле для КДВ-В1
		public byte ADCCount; // Кол. каналов нормализованных сигналов АЦП для КДВ-В1
		public byte PVICount; // Кол. токовых входов ПВИ-4 для КДВ-В1

		//Внешние устройства подключённые по MODBUS
		public bool ExternalDevice; // Если true - используются адреса и номера регистров в указанном протоколе ModBus
		public ProtocolType OutCOM_Protocol;
		/// <summary>
		/// Increased on each failed write or read exchange in this file and held at 200 so the byte
		/// cannot wrap; reset to 0 after a success and by Set_Address.
		/// </summary>
		public byte MissingParcels; // Счетчик неответов на запрос. От максимального колич. зависит нужно ли реконектить ком порт
		
		/// <summary>
		/// Clamps the value to the last index of ChanPIDdiskrdest. For Type 79 it writes the byte
		/// to parameter "2204" of channel "00" before storing it; if that write fails it raises an
		/// error event and keeps the old value. For any other Type it only stores the value.
		/// </summary>
		public void Set_PIDd1dest(byte val)
		{
			if (val >= Constants_Enums.ChanPIDdiskrdest.Length) val = (byte)(Constants_Enums.ChanPIDdiskrdest.Length - 1);
			
			if (Type == 79)
			{
				unsafe
				{
					lock (this)
					{
						// &val points at the method's own copy of the argument, so the clamped
						// byte is what gets hex-encoded and sent; lock(this) keeps this write from
						// interleaving with other locked writes on the same object.
						if (!SetParamToADC("00", "2204", &val, 1)) 
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "." + Name + "->Ошибка записи назначения д.в. 1 ПИД. Проверьте наличие платы в слоте" + Address.ToString() + ".", 1));
                            return;
						}
					}
				}
			}
			// Reached after a successful board write or straight away when the Type is not 79.
			PIDd1dest = val;
		}
		public byte Get_PIDd1dest()
		{
			return PIDd1dest;
		}
		/// <summary>
		/// Returns the table text when the stored byte indexes ChanPIDdiskrdest; a value read raw
		/// from the board that falls outside the table is shown as its number.
		/// </summary>
		public string Get_SPIDd1dest()
		{
			if (PIDd1dest < Constants_Enums.ChanPIDdiskrdest.Length) return Constants_Enums.ChanPIDdiskrdest[PIDd1dest];
			return PIDd1dest.ToString();
		}

		/// <summary>
		/// Works like Set_PIDd1dest for the second output group, writing parameter "2205" on Type
		/// 79 and storing the value directly on other Types.
		/// </summary>
		public void Set_PIDd2dest(byte val)
		{
			if (val >= Constants_Enums.ChanPIDdiskrdest.Length) val = (byte)(Constants_Enums.ChanPIDdiskrdest.Length - 1);
			
			if (Type == 79)
			{
				unsafe
				{
					lock (this)
					{
						if (!SetParamToADC("00", "2205", &val, 1)) 
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "." + Name + "->Ошибка записи назначения д.в. 2 ПИД. Проверьте наличие платы в слоте" + Address.ToString() + ".", 1));
                            return;
						}
					}
				}
			}
			PIDd2dest = val;
		}
		public byte Get_PIDd2dest()
		{
			return PIDd2dest;
		}
		public string Get_SPIDd2dest()
		{
			if (PIDd2dest < Constants_Enums.ChanPIDdiskrdest.Length) return Constants_Enums.ChanPIDdiskrdest[PIDd2dest];
			return PIDd2dest.ToString();
		}

		public string Get_TypeS()
		{
			return Types;
		}
		/// <summary>
		/// The setter updates pAddress and strAddress together so that parcels built from either
		/// one agree.
		/// </summary>
		public byte Address
		{
			get
			{
				return pAddress;
			}
			set
			{
				pAddress = value;
				strAddress = value.ToString();
			}
		}
		public string Get_Address()
		{
			return Address.ToString();
		}
		/// <summary>
		/// Accepts only numbers 1 to 247 that StrToInt parses without error; anything else, such as
		/// "0" or "248", is ignored with no event.
		/// </summary>
		public void Set_Address(string val)
		{
			byte Ferr = 0;
			int ival = 0;
			ival = StrToInt(val, out Ferr);
			// On an accepted address, LineState, MissingParcels and ReFreshLine are cleared so the
			// new address is polled with a clean state.
			if (ival > 0 && ival < 248 && Ferr == 0)
			{
				Address = (byte)ival;
				LineState = 0;
				MissingParcels = 0;
				ReFreshLine = false;
			}
		}

		/// <summary>
		/// The argument is a channel type code in text; AddNewStr maps to "0", and Convert.ToByte
		/// throws on text that is not a number from 0 to 255. For types 0 to 3 the channel number
		/// comes from a per-kind counter, and for other types from its list position. Index is one
		/// more than the largest existing Index.
		/// </summary>
		public Channal_class AddChannal(string Type)
		{
			int mi = 0;
			if (Type == Constants_Enums.AddNewStr) Type = "0";
			// The default position is the list count plus one, so with three channels already
			// present a type-255 channel gets number 4 and the name "Канал 4".
			byte pos = (byte)(Channal.Count + 1);
			string name = "";
			byte type = Convert.ToByte(Type);
			// Takes the name prefix from ChanName when the type indexes that table; types 0 to 3
			// then append their new count, so a second ADC channel gets "<ChanName[0]> 2".
			if (type < Constants_Enums.ChanName.Length) name = Constants_Enums.ChanName[type];

			switch (type)
			{
					#region ADC
				case 0:
					ADCCount++;
					name += " " + ADCCount.ToString();
					pos = ADCCount;
					break;
					#endregion
					#region DIN
				case 1:
					DInCount++;
					name += " " + DInCount.ToString();
					pos = DInCount;
					break;
					#endregion
					#region Реле
				case 2:
					RelayCount++;
					name += " " + RelayCount.ToString();
					pos = RelayCount;
					break;
					#endregion
					#region PVI
				case 3:
					PVICount++;
					name += " " + PVICount.ToString();
					pos = PVICount;
					break;
					#endregion
				default:
					name = "Канал " + pos.ToString();
					break;
			}
			// Индекс
			foreach (Channal_class chnl in Channal)
			{
				// Scans for the highest Index so a new channel cannot collide even when indexes
				// have gaps: existing 1, 2 and 5 give 6, and an empty list gives 1.
				if (chnl.Index > mi) mi = chnl.Index;
			}
			mi++;

			Channal_class _Ch = new Channal_class(pos, type);
			Channal.Add(_Ch);
			// Index is set after Add; LoadSettings later replaces it with the number of the
			// channel's folder.
			_Ch.Index = mi;
			_Ch.Name = name;
			_Ch.ParentPeriferal = this;
			_Ch.ParentDevice = ParentDevice;
			Channal.TrimToSize();
			return _Ch;
		}
		
		/// <summary>
		/// Does work only for MODBUS devices (Type 0). Each channel with normal addressing
		/// (MdAdrTyp 0) becomes a group head, and the channels right after it that use the same
		/// MdCmd and relative addressing (MdAdrTyp 1) join its GroupChannals. The head's MdRegCount
		/// becomes the total registers the group needs. For example, a float head (2 registers)
		/// followed by relative channels with MdParTyp 0 and 3 gives 2 + 1 + 2 = 5.
		/// </summary>
		public void RecalcModbusGroups()
		{
			int i;
			Channal_class currChannal;
			Channal_class nextChannal;

			if (Type != 0) return;

			for (i = 0; i < Channal.Count; i++)
			{
				currChannal = Channal[i] as Channal_class;
				if (currChannal.MdAdrTyp == 0) // Если нормальная адресация
				{
					currChannal.GroupChannals.Clear();

					// Register count of the head alone: MdParTyp 0 or above 3 takes one 16-bit
					// register, and MdParTyp 1 to 3 take two.
					currChannal.MdRegCount = (ushort)(currChannal.MdParTyp == 0 || currChannal.MdParTyp > 3 ? 1 : 2);

					if (i + 1 < Channal.Count)
					{
						for (int j = i + 1; j < Channal.Count; j++)
						{
							nextChannal = Channal[j] as Channal_class;
							// The group ends at the first channel with a different function or
							// with normal addressing; a normal-address channel then starts its own
							// group when the outer loop reaches it.
							if (nextChannal.MdCmd != currChannal.MdCmd || nextChannal.MdAdrTyp != 1) break; // Если отличаются функции или не относительная адресация

							currChannal.GroupChannals.Add(nextChannal);

							// Bit-type members (MdParTyp 4 and above) add no registers because
							// they read bits of a word the group already covers.
							if (nextChannal.MdParTyp < 4) currChannal.MdRegCount += (ushort)(nextChannal.MdParTyp == 0 ? 1 : 2);
						}
					}
				}
			}
		}
		/// <summary>
		/// Addr must be 1 to 16 and picks one bit of the relay mask. For Type 38 the mask is sent
		/// as one byte, or two when RelayCount is above 8. For Types 16480 and 16487 it is written
		/// as one MODBUS register, but only when the parent device has external MODBUS enabled. For
		/// any other Type, or when those conditions fail, the mask is updated and true is returned
		/// with nothing sent.
		/// </summary>
		public unsafe bool SetRelayState(byte Addr, bool state)
		{
			string strdat = "";
			int byteCount = RelayCount > 8 ? 2 : 1;
			ushort ch = 1;
			ushort temp = RelayStateMass;

			// Выбор канала
			if (Addr > 16 || Addr == 0) return false;
			// Bit positions count from 1: Addr 3 shifts the 1 left by 2, giving 0x0004.
			ch <<= Addr - 1;

			if (!state) temp &= (ushort)(~(ch));
			else temp |= ch;
			// The mask is stored before sending, so a failed send still leaves the new bit in
			// RelayStateMass for the next call.
			RelayStateMass = temp;

			switch (Type)
			{
				case 38:
					#region КДВ-В1 объект "Платы реле" экземпляр платы
					// Hex-encodes the first byteCount bytes of temp as they lie in memory into
					// strdat for the parcel.
					ParentDevice.COM.HexToStr((byte*)&temp, ref strdat, byteCount);
					// The parcel has the form ":<address>;38;000020;<hex>;"; WriteParameters
					// reports whether the write succeeded.
					if (!General_thread.WriteParameters(":" + Address + ";38;000020;" + strdat + ";"))
					{
						MissingParcels++;
						// Held at 200 so the byte counter cannot wrap.
						if (MissingParcels > 200) MissingParcels = 200;
						return false;
					}
					MissingParcels = 0;
					#endregion
					break;
				default:
					#region Установка состояния выхода Реле
					if ((Type == 16480 || Type == 16487) && ParentDevice.ExtDevEn == 1 && ParentDevice.OutCOM_Protocol == ProtocolType.MODBUS)
					{
						byte Err = 0;
						// Writes the whole mask as one register at address 1292 of the device at
						// this peripheral's address; Err receives the MODBUS error code that
						// DecryptError turns into text.
						if (!ParentDevice.oCOM.WriteRegisters10(Address, 1292, 1, new ushort[]{ temp }, ref Err))
						{
							MissingParcels++;
							if (MissingParcels > 200) MissingParcels = 200;
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "->Ошибка установки реле: " + ParentDevice.oCOM.DecryptError(Err), 0));
							return false;
						}
						MissingParcels = 0;
					}
					#endregion
					break;
			}

			return true;
		}
		/// <summary>
		/// The shared write path for board parameters. ChID and ParID are joined into the parameter
		/// field, len bytes at pHex are hex-encoded, and the parcel
		/// ":&lt;strAddress&gt;;38;&lt;ChID&gt;&lt;ParID&gt;;&lt;hex&gt;;" is sent. It returns true
		/// when the write succeeds and false after a failed write or any exception.
		/// </summary>
		public unsafe bool SetParamToADC(string ChID, string ParID, byte* pHex, int len)
		{
			// Returns true without sending for external devices or while the line is off
			// (LineState 1), so callers store their value locally as if the write had worked.
			if (ExternalDevice || LineState == 1) return true;
			try
			{
				string strHex = "";
				ParentDevice.COM.HexToStr(pHex, ref strHex, len);

				if (!General_thread.WriteParameters(":" + strAddress + ";38;" + ChID + ParID + ";" + strHex + ";"))
				{
					MissingParcels++;
					if (MissingParcels > 200) MissingParcels = 200;
					return false;
				}
				MissingParcels = 0;
			}
			catch
			{
				// An exception from the port or its helpers counts as a plain failure, and
				// MissingParcels is not increased.
				return false;
			}

			return true;
		}
		/// <summary>
		/// Reads board parameters back into the fields and returns the number of failed reads. It
		/// returns 0 without any I/O when the line is off or for MODBUS devices. It returns
		/// Int32.MaxValue when the first reads of a channel all fail, which LoadSettings reports as
		/// a board that does not answer. ReadParameters gives a byte in sr and a number in dat, and
		/// each field takes whichever of them its parameter uses. A failed read leaves its field
		/// unchanged.
		/// </summary>
		public int GetParamsFromADC()
		{
			string strdat = "";
			if (LineState == 1) return 0;
			if (Type == 0) return 0;
			int OEr = 0, Err = 0;
			byte sr = 0;
			double dat = 0;

			// Type 37 also fetches a version string with the ";198;" query and a configuration
			// byte; if the configuration read fails, CnfgByte becomes 0.
			if (Type == 37)
			{
				// VerInfo is whatever ReadParcel returns, wrapped in square brackets.
				VerInfo = "[" + General_thread.ReadParcel(":" + Address + ";198;") + "]";
				if (!General_thread.ReadParameters(":" + Address + ";37;010010;", ref sr, ref dat)) CnfgByte = 0;
				else CnfgByte = sr;
			}
			if (Type == 79)
			{
				#region ПИД
				// On Type 79 each channel is read according to its kind: type 0 reads the input
				// block and type 3 reads the current-output block, and other kinds are skipped.
				foreach (Channal_class Pi in Channal)
				{
					strdat = "";
					if (Pi.Type == 0)
					{
						#region Универс. Вход
						// The parameter field is "0", then the channel number, then a
						// four-character code; for example, channel 1 asks for
						// ":<address>;37;013531;".
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3531;", ref sr, ref dat)) { strdat += " ТД"; OEr++; }
						else Pi.typedat = sr;
						// Some parameters exist only for channels 1 and 2; from channel 3 on,
						// those reads and fields are skipped.
						if (Pi.Number < 3)
						{
							if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3035;", ref sr, ref dat)) { strdat += " СВ"; OEr++; }
							else Pi.Sxema = sr;
						}
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3403;", ref sr, ref dat)) { strdat += " КУ"; OEr++; }
						else Pi.Usr = sr;
						// OEr restarts at 0 for each channel, so this abort fires only when all
						// three reads above fail, which is possible only for channels 1 and 2; for
						// other channels at most two reads come before it.
						if (OEr == 3) return Int32.MaxValue;

						if (Pi.Number < 3)
						{
							if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3033;", ref sr, ref dat)) { strdat += " СП"; OEr++; }
							else Pi.Rprov = dat;
						}
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3501;", ref sr, ref dat)) { strdat += " КН"; OEr++; }
						else Pi.Corr0 = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3503;", ref sr, ref dat)) { strdat += " КД"; OEr++; }
						else Pi.CorrDiap = dat;
						if (Pi.Number < 3)
						{
							if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3038;", ref sr, ref dat)) { strdat += " MxD"; OEr++; }
							else Pi.DiapMax = dat;
						}
						if (Pi.Number < 3)
						{
							if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3037;", ref sr, ref dat)) { strdat += " MnD"; OEr++; }
							else Pi.DiapMin = dat;
						}
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "303E;", ref sr, ref dat)) { strdat += " ОН"; OEr++; }
						else Pi.CutLow = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "303F;", ref sr, ref dat)) { strdat += " ОВ"; OEr++; }
						else Pi.CutHi = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "303A;", ref sr, ref dat)) { strdat += " КК"; OEr++; }
						else Pi.KvKor = sr;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "303D;", ref sr, ref dat)) { strdat += " ЛК"; OEr++; }
						else Pi.LinKvKor = sr;
						// One event per channel lists the short tags of the failed reads and their
						// count; the count is then added to Err and both buffers are reset for the
						// next channel.
						if (OEr != 0) Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "." + Pi.Name + "->Ошибки чтения параметров:" + strdat + " " + OEr.ToString(), 0));
						Err += OEr;
						strdat = "";
						OEr = 0;
						#endregion
					}
					else if (Pi.Type == 3)
					{
						#region ПВИ-4
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3F01;", ref sr, ref dat)) { strdat += " ИДп"; OEr++; }
						else Pi.PVISrc = sr;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3F02;", ref sr, ref dat)) { strdat += " ТтВ"; OEr++; }
						else Pi.PVIType = sr;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3F03;", ref sr, ref dat)) { strdat += " Нпп"; OEr++; }
						else Pi.dPL = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "3F04;", ref sr, ref dat)) { strdat += " Впп"; OEr++; }
						else Pi.dPH = dat;
						if (OEr != 0) Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "." + Pi.Name + "->Ошибки чтения параметров:" + strdat + " " + OEr.ToString(), 0));
						Err += OEr;
						strdat = "";
						OEr = 0;
						#endregion
					}
				}
				// After the channels, the two output-group destinations are read from channel "00"
				// straight into the fields, bypassing the setters so nothing is written back to
				// the board.
				if (!General_thread.ReadParameters(":" + Address.ToString() + ";37;002201;", ref sr, ref dat)) { strdat += " НД1"; OEr++; }
				else PIDd1dest = sr;
				if (!General_thread.ReadParameters(":" + Address.ToString() + ";37;002202;", ref sr, ref dat)) { strdat += " НД2"; OEr++; }
				else PIDd2dest = sr;
				if (OEr != 0) Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "." + Name + "->Ошибки чтения параметров:" + strdat + " " + OEr.ToString(), 0));
				Err += OEr;
				strdat = "";
				OEr = 0;

				// Each regulator uses its Number (1 or 2) as the channel part of the parameter
				// field.
				foreach (PIDreg_class Pi in PIDs)
				{
					strdat = "";
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA70;", ref sr, ref dat)) { strdat += " ИД"; OEr++; }
					else Pi.SrrG = sr;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA64;", ref sr, ref dat)) { strdat += " Иу"; OEr++; }
					else Pi.SrSt = sr;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA66;", ref sr, ref dat)) { strdat += " УР"; OEr++; }
					else Pi.rGSt = dat;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA71;", ref sr, ref dat)) { strdat += " УР1"; OEr++; }
					else Pi.rGi = sr;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA78;", ref sr, ref dat)) { strdat += " УР2"; OEr++; }
					else Pi.rGd = sr;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA75;", ref sr, ref dat)) { strdat += " НР"; OEr++; }
					else Pi.rGHC = sr;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA79;", ref sr, ref dat)) { strdat += " РуН"; OEr++; }
					else Pi.rGtP = sr;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA67;", ref sr, ref dat)) { strdat += " Кп"; OEr++; }
					else Pi.rGPr = dat;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA72;", ref sr, ref dat)) { strdat += " уКп"; OEr++; }
					else Pi.rGPE = sr;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA68;", ref sr, ref dat)) { strdat += " Ти"; OEr++; }
					else Pi.rGti = dat;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA69;", ref sr, ref dat)) { strdat += " Тд"; OEr++; }
					else Pi.rGtd = dat;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA6B;", ref sr, ref dat)) { strdat += " Зн"; OEr++; }
					else Pi.rHYS = dat;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA6A;", ref sr, ref dat)) { strdat += " ММ"; OEr++; }
					else Pi.rPOH = dat;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA6F;", ref sr, ref dat)) { strdat += " МВ"; OEr++; }
					else Pi.rGtL = dat / 10;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA6E;", ref sr, ref dat)) { strdat += " ПШ"; OEr++; }
					else Pi.rGPd = dat;
					// Goes through the rGA property, so a change to 0 makes that setter read Kp,
					// Ti and Td from the board again.
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DAC7;", ref sr, ref dat)) { strdat += " АВ"; OEr++; }
					else Pi.rGA = sr;
					if (!General_thread.ReadParameters(":" + Address + ";37;0" + Pi.Number.ToString() + "DA65;", ref sr, ref dat)) { strdat += " ЗР"; OEr++; }
					else Pi.rGSS = sr;
					if (OEr != 0) Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "." + Pi.Name + "->Ошибки чтения параметров:" + strdat + " " + OEr.ToString(), 0));
					Err += OEr;
					strdat = "";
					OEr = 0;
				}
				#endregion
			}
			else
			{
				#region Набор параметров
				// Types other than 79 read a different set of codes: type 0 channels read the
				// input block and type 3 channels read only their current-output type.
				foreach (Channal_class Ch in Channal)
				{
					if (Ch.Type == 0)
					{
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0104;", ref sr, ref dat)) OEr++;
						else Ch.typedat = sr;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0106;", ref sr, ref dat)) OEr++;
						else Ch.Sxema = sr;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0109;", ref sr, ref dat)) OEr++;
						else Ch.Usr = sr;
						// Three failed reads in a row at the start of an input channel end the
						// whole read-back and return Int32.MaxValue.
						if (OEr == 3) return Int32.MaxValue;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "010D;", ref sr, ref dat)) OEr++;
						else Ch.R0 = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "010E;", ref sr, ref dat)) OEr++;
						else Ch.Rprov = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "011B;", ref sr, ref dat)) OEr++;
						else Ch.CorrPointMax = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "011C;", ref sr, ref dat)) OEr++;
						else Ch.CorrPointMin = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "011E;", ref sr, ref dat)) OEr++;
						else Ch.CorrEnable = sr;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0114;", ref sr, ref dat)) OEr++;
						else Ch.Corr0 = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "011A;", ref sr, ref dat)) OEr++;
						else Ch.CorrDiap = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0111;", ref sr, ref dat)) OEr++;
						else Ch.DiapMax = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0110;", ref sr, ref dat)) OEr++;
						else Ch.DiapMin = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0118;", ref sr, ref dat)) OEr++;
						else Ch.CutLow = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0119;", ref sr, ref dat)) OEr++;
						else Ch.CutHi = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0105;", ref sr, ref dat)) OEr++;
						else if (sr != 0) Ch.Set_typecomp(0);
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "010F;", ref sr, ref dat)) OEr++;
						else Ch.Pcomp0 = dat;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0107;", ref sr, ref dat)) OEr++;
						else Ch.KvKor = sr;
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0108;", ref sr, ref dat)) OEr++;
						else Ch.LinKvKor = sr;
						// The event carries only the count of failures for this channel, not the
						// individual parameters.
						if (OEr != 0) Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "." + Ch.Name + "->Ошибки чтения параметров: " + OEr.ToString(), 0));
						Err += OEr;
						OEr = 0;
					}
					else if (Ch.Type == 3)
					{
						if (!General_thread.ReadParameters(":" + Address + ";37;0" + Ch.Number.ToString() + "0102;", ref sr, ref dat)) OEr++;
						else Ch.PVIType = sr;
					}
				}
				return Err;
				#endregion
			}
			// Reached only by the Type 79 branch; the other branch returns its count inside the
			// loop region above.
			return Err;
		}
		/// <summary>
		/// Returns false without a port and true for Type 0 without probing. An external device
		/// must have external MODBUS enabled on both sides, and its register 1024 is read and the
		/// first word compared with Type. Otherwise the board is asked ":&lt;address&gt;;0;", and
		/// the reply must come from this address and hold a byte equal to Type. For Type 38, two
		/// more queries check the input and relay counts.
		/// </summary>
		public unsafe bool IsThisType() // Определяет, если ли по указанному адресу указанный тип устройства
		{
			string Answer = "";
			string Data = "";
			byte typ = 0;
			int i = 0;
			ushort[] iAnswer = null;
			byte Err = 0;
			byte adr1 = 0;
			if (ParentDevice.COM == null) return false;
			if (Type == 0) return true;
			if (ExternalDevice)
			{
				if (ParentDevice.ExtDevEn == 0) return false;
				if (ParentDevice.OutCOM_Protocol == ProtocolType.MODBUS)
				{
					if (OutCOM_Protocol != ProtocolType.MODBUS) return false;
					// Starting i at -1 means the request runs at least once; with
					// MaxRecieveRepeated 2 there are up to three attempts.
					i = -1;
					do
					{
						i++;
						iAnswer = ParentDevice.oCOM.ReadRegisters04(Address, 1024, 1, ref Err);
					}
					while (Err != 0 && i < ParentDevice.COM.MaxRecieveRepeated);
					if (Err == 0 && iAnswer != null)
					{
						if (iAnswer.Length > 0)
						{
							if (iAnswer[0] == Type) return true;
							return false;
						}
					}
					else return false;
				}
			}
			else
			{
				i = -1;
				do
				{
					i++;
					// A transmit error ends the probe at once with no retry; only empty answers
					// are retried.
					if (ParentDevice.COM.Transmit(":" + Address.ToString() + ";0;") != 0) return false;
					Answer = ParentDevice.COM.Receive();
				}
				while (Answer == "" && i < ParentDevice.COM.MaxRecieveRepeated);
				if (Answer != "")
				{
					// A reply that fails to parse, or that comes from another address, counts as
					// the board not being present.
					if (ParentDevice.COM.ParcelAnalize(Answer, ref adr1, ref Data) == 0 || adr1 != Address) return false;

					// Data that is not a number from 0 to 255 makes the probe fail instead of
					// throwing.
					try { typ = Convert.ToByte(Data); }
					catch { return false; }
					if (typ == Type)
					{
						if (typ == 38)
						{
							byte dn = 0, rn = 0;
							byte dat2 = 0;
							i = -1;
							do
							{
								i++;
								ParentDevice.COM.Transmit(":" + Address.ToString() + ";37;01;");
								Answer = ParentDevice.COM.Receive();
							}
							while (Answer == "" && i < ParentDevice.COM.MaxRecieveRepeated);
							if (Answer == "") return false;

							if (ParentDevice.COM.ParcelAnalize(Answer, ref adr1, ref Data) == 0) return false;
							if (!ParentDevice.COM.StrToHex(&dat2, Data, 2, 1)) return false;
							// The board reports counts in groups of eight, so a reply byte of 2
							// means 16 inputs; relays are converted the same way below.
							dn = (byte)(dat2 * 8);
							i = -1;
							do
							{
								i++;
								ParentDevice.COM.Transmit(":" + Address.ToString() + ";37;02;");
								Answer = ParentDevice.COM.Receive();
							}
							while (Answer == "" && i < ParentDevice.COM.MaxRecieveRepeated);
							if (Answer == "") return false;

							if (ParentDevice.COM.ParcelAnalize(Answer, ref adr1, ref Data) == 0) return false;
							if (!ParentDevice.COM.StrToHex(&dat2, Data, 2, 1)) return false;
							rn = (byte)(dat2 * 8);
							// The probe fails only when both counts differ from the configured
							// DInCount and RelayCount; a match on either one is enough.
							if (dn != DInCount && rn != RelayCount) return false;
						}
						return true;
					}
					else return false;
				}
				else return false;
			}
			// Reached for an external device whose parent is enabled but uses another protocol, or
			// whose MODBUS read returned an empty array without error.
			return false;
		}

		/// <summary>
		/// Marks this object and each channel Deleted, then empties the list. The locks are taken
		/// in the order this and then Channal.SyncRoot; code that holds both should use the same
		/// order, or two threads could deadlock.
		/// </summary>
		public void SetDeleted()
		{
			lock (this)
			{
				Deleted = true;
				lock (Channal.SyncRoot)
				{
					foreach (Channal_class Ch in Channal)
					{
						Ch.Deleted = true;
					}
					Channal.Clear();
				}
			}
		}

		/// <summary>
		/// A missing folder returns false without an event, and a missing Periferal.rmt raises one.
		/// The lines are read in the order SaveSettings writes them, and each numeric line is
		/// applied only when it parses. When ADCLoad is false and Type is 79, PIDs.rmt is read as
		/// well. Then the board is probed, the channels are rebuilt from their folders, MODBUS
		/// groups are recalculated and, if ADCLoad is set, parameters are read from the board. Any
		/// exception gives an event and false.
		/// </summary>
		public bool LoadSettings(bool ADCLoad)
		{
			string a = "";
			StreamReader sr = null;
			int Count = 0;
			int inD = 0;
			int ival = 0;
			byte Ferr = 0;
			byte bval = 0;
			ArrayList Indexes = new ArrayList();
			string[] ds;
			bool ret = true;

			// Folder name is the project path, then "Periferals", then this object's Index.
			string prpath = Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Periferals\\" + Index.ToString();
			try
			{
				if (!Directory.Exists(prpath)) return false;
				if (!File.Exists(prpath + "\\Periferal.rmt"))
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл устройства не найден. Загрузка настроек невозможна.", 0));
					return false;
				}
				sr = new StreamReader(prpath + "\\Periferal.rmt");
				// Line order: name, type text, type code, address, input count, relay count, ADC
				// count, PVI count, protocol, external flag, then the two output destinations.
				Set_Name(sr.ReadLine());
				Types = sr.ReadLine();
				a = sr.ReadLine();
				ival = StrToInt(a, out Ferr);
				if (Ferr == 0) Type = (ushort)ival;
				// Set_Address also clears LineState, so writes made during the rest of the load
				// reach the board until the probe below can turn the line off.
				Set_Address(sr.ReadLine());
				a = sr.ReadLine();
				bval = StrToByte(a, out Ferr);
				if (Ferr == 0) DInCount = bval;
				a = sr.ReadLine();
				bval = StrToByte(a, out Ferr);
				if (Ferr == 0) RelayCount = bval;
				a = sr.ReadLine();
				bval = StrToByte(a, out Ferr);
				if (Ferr == 0) ADCCount = bval;
				a = sr.ReadLine();
				bval = StrToByte(a, out Ferr);
				if (Ferr == 0) PVICount = bval;
				a = sr.ReadLine();
				bval = StrToByte(a, out Ferr);
				if (Ferr == 0)
				{
					// A protocol number beyond ComProtocolArray is clamped to its last entry
					// before the cast to ProtocolType.
					if (bval >= Constants_Enums.ComProtocolArray.Length) bval = (byte)(Constants_Enums.ComProtocolArray.Length - 1);
					OutCOM_Protocol = (ProtocolType)bval;
				}
				a = sr.ReadLine();
				// A file that ends before this line leaves ExternalDevice as it was.
				if (a != null)
				{
					if (a == "1") ExternalDevice = true;
					else ExternalDevice = false;
				}
				a = sr.ReadLine();
				bval = StrToByte(a, out Ferr);
				// On Type 79 this goes through Set_PIDd1dest, which writes the destination to the
				// board during the load.
				if (Ferr == 0) Set_PIDd1dest(bval);
				a = sr.ReadLine();
				bval = StrToByte(a, out Ferr);
				if (Ferr == 0) Set_PIDd2dest(bval);

				// Reads 16 lines per regulator in the order SaveSettings wrote them. The source
				// line holds the 1-based SrrG, so one is subtracted because Set_SrrG adds it back:
				// a stored 2 becomes Set_SrrG(1), which keeps 2. The last line of each block is
				// read and dropped, and the start flag is forced to 0 instead.
				if (Type == 79 && !ADCLoad && File.Exists(prpath + "\\PIDs.rmt"))
				{
					// The Periferal.rmt reader is closed before sr is reused; the finally block
					// closes whichever reader is open last.
					sr.Close();
					sr = new StreamReader(prpath + "\\PIDs.rmt");
					foreach (PIDreg_class Pi in PIDs)
					{
						a = sr.ReadLine();
						bval = Pi.StrToByte(a, out Ferr);
						// Skips the set when the line does not parse, so an unreadable line keeps
						// the regulator's current source.
						if (Ferr == 0) Pi.Set_SrrG((byte)(bval - 1));
						a = sr.ReadLine();
						bval = Pi.StrToByte(a, out Ferr);
						if (Ferr == 0) Pi.Set_SrSt(bval);
						Pi.Set_rGSt(sr.ReadLine());
						a = sr.ReadLine();
						bval = Pi.StrToByte(a, out Ferr);
						if (Ferr == 0) Pi.Set_rGi(bval);
						a = sr.ReadLine();
						bval = Pi.StrToByte(a, out Ferr);
						if (Ferr == 0) Pi.Set_rGd(bval);
						a = sr.ReadLine();
						bval = Pi.StrToByte(a, out Ferr);
						if (Ferr == 0) Pi.Set_rGHC(bval);
						a = sr.ReadLine();
						bval = Pi.StrToByte(a, out Ferr);
						if (Ferr == 0) Pi.Set_rGtP(bval);
						Pi.Set_rGPr(sr.ReadLine());
						a = sr.ReadLine();
						bval = Pi.StrToByte(a, out Ferr);
						if (Ferr == 0) Pi.Set_rGPE(bval);
						Pi.Set_rGti(sr.ReadLine());
						Pi.Set_rGtd(sr.ReadLine());
						Pi.Set_rHYS(sr.ReadLine());
						Pi.Set_rPOH(sr.ReadLine());
						Pi.Set_rGtL(sr.ReadLine());
						Pi.Set_rGPd(sr.ReadLine());
						// The saved start flag is read only to move the reader past it;
						// Set_rGSS(0) always clears the flag instead.
						sr.ReadLine();
						Pi.Set_rGSS(0);
					}
				}

				// The probe runs after Type, Address and ExternalDevice are loaded because it
				// needs them. On failure, LineState 1 makes SetParamToADC skip the channel writes
				// that follow and makes GetParamsFromADC return 0.
				if (!IsThisType())
				{
					LineState = 1;
					LineOffTime = ParentDevice.Now_Time;
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "->Устройство отсутствует или установлено другого типа.", 0));
				}

				//Загрузка каналов
				Channal.Clear();
				// Each numeric subfolder of "Channals" is one channel, named by its Index; folders
				// with names that are not numbers are ignored.
				if (Directory.Exists(prpath + "\\Channals"))
				{
					// Folder paths come back whole and are cut to their last segment below before
					// parsing.
					ds = Directory.GetDirectories(prpath + "\\Channals");
					Count = (byte)ds.Length;
					lock (Channal.SyncRoot)
					{
						if (Count > 0)
						{
							Indexes.Clear();
							for (int _j = 0; _j < Count; _j++)
							{
								inD = ds[_j].LastIndexOf(Path.DirectorySeparatorChar);
								// Keeps only the text after the last directory separator; for
								// example, ".../Channals/7" becomes "7".
								if (ds[_j].Length > inD + 1) ds[_j] = ds[_j].Substring(inD + 1);
								a = ds[_j];
								ival = StrToInt(a, out Ferr);
								if (Ferr == 0) Indexes.Add(ival);
							}
							// Sorting puts channels into the list in ascending Index order, which
							// fixes the order RecalcModbusGroups walks.
							Indexes.Sort();
							foreach (int ChIndex in Indexes)
							{
								// Type "255" takes the default branch of AddChannal, so the
								// per-kind counters are not raised; the placeholder's Index, type
								// and name are then replaced from the channel's own file.
								AddChannal("255");
								Channal_class Ch = (Channal_class)Channal[Channal.Count - 1];
								Ch.Index = ChIndex;
								// While the board is off the line, each loaded channel is marked
								// disconnected; State 99 is what Val shows as the link-loss text.
								if (LineState == 1)
								{
									Ch.LineState = 1;
									Ch.State = 99;
								}
								Ch.LoadSettings(ADCLoad);
							}
							Indexes.Clear();
						}
					}
				}
				// Grouping runs once after every channel is loaded, because it depends on the full
				// ordered list and the settings of each neighbour.
				RecalcModbusGroups();
				// Only board-connected peripherals are read back here; the Int32.MaxValue check
				// below catches a board that did not answer its first reads.
				if (ADCLoad && !ExternalDevice) ival = GetParamsFromADC();
				if (ival == Int32.MaxValue) Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "->Ошибка чтения параметров АЦП. Устройство не отвечает.", 0));
			}
			catch (Exception e)
			{
				// Any I/O or parse exception becomes one error event and false; the finally block
				// still closes the reader.
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров устройства " + Name + "." + e.Message, 0));
				ret = false;
			}
			finally
			{
				if (sr != null) sr.Close();
			}
			return ret;
		}

		/// <summary>
		/// Creates the folder if needed and overwrites Periferal.rmt in the order LoadSettings
		/// reads it. Type 79 also gets PIDs.rmt with 16 lines per regulator. With Allsettings set,
		/// each channel saves its own folder too. Any exception gives an event and false.
		/// </summary>
		public bool SaveSettings(bool Allsettings)
		{
			StreamWriter swgr = null;
			StreamWriter swpid = null;
			string prpath = Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Periferals\\" + Index.ToString();
			bool ret = true;
			try
			{
				if (!Directory.Exists(prpath)) Directory.CreateDirectory(prpath);
				// File.Create truncates an existing file, so fewer lines than before never leave
				// stale lines at the end.
				swgr = new StreamWriter(File.Create(prpath + "\\Periferal.rmt"));
				swgr.WriteLine(Name);
				swgr.WriteLine(Types);
				swgr.WriteLine(Type.ToString());
				swgr.WriteLine(Address.ToString());
				swgr.WriteLine(DInCount.ToString());
				swgr.WriteLine(RelayCount.ToString());
				swgr.WriteLine(ADCCount.ToString());
				swgr.WriteLine(PVICount.ToString());
				swgr.WriteLine(((byte)OutCOM_Protocol).ToString());
				if (ExternalDevice) swgr.WriteLine("1");
				else swgr.WriteLine("0");
				swgr.WriteLine(PIDd1dest.ToString());
				swgr.WriteLine(PIDd2dest.ToString());
				if (Type == 79)
				{
					// The regulator lines follow the field order that LoadSettings reads back,
					// with SrrG kept in its 1-based form.
					swpid = new StreamWriter(File.Create(prpath + "\\PIDs.rmt"));
					foreach (PIDreg_class Pi in PIDs)
					{
						swpid.WriteLine(Pi.SrrG.ToString());
						swpid.WriteLine(Pi.SrSt.ToString());
						swpid.WriteLine(Pi.rGSt.ToString());
						swpid.WriteLine(Pi.rGi.ToString());
						swpid.WriteLine(Pi.rGd.ToString());
						swpid.WriteLine(Pi.rGHC.ToString());
						swpid.WriteLine(Pi.rGtP.ToString());
						swpid.WriteLine(Pi.rGPr.ToString());
						swpid.WriteLine(Pi.rGPE.ToString());
						swpid.WriteLine(Pi.rGti.ToString());
						swpid.WriteLine(Pi.rGtd.ToString());
						swpid.WriteLine(Pi.rHYS.ToString());
						swpid.WriteLine(Pi.rPOH.ToString());
						swpid.WriteLine(Pi.rGtL.ToString());
						swpid.WriteLine(Pi.rGPd.ToString());
						swpid.WriteLine(Pi.rGSS.ToString());
					}
				}
				// Channels are saved while Channal.SyncRoot is held so the list cannot change in
				// the middle of the loop; a channel's own failure result is not passed back.
				if (Allsettings)
				{
					lock (Channal.SyncRoot)
					{
						for (int k = 0; k < Channal.Count; k++)
						{
							((Channal_class)Channal[k]).SaveSettings();
						}
					}
				}
			}
			catch (Exception e)
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров устройства " + Name + "." + e.Message, 0));
				ret = false;
			}
			finally
			{
				// Both writers are flushed and closed even after an exception, so data written
				// before the failure reaches the file.
				if (swgr != null)
				{
					swgr.Flush();
					swgr.Close();
				}
				if (swpid != null)
				{
					swpid.Flush();
					swpid.Close();
				}
			}
			return ret;
		}

		/// <summary>
		/// Removes the peripheral folder and all channel folders under it; a failure becomes an
		/// error event and is not thrown.
		/// </summary>
		public void DeleteSettings()
		{
			string p = Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Periferals\\" + Index.ToString();
			try
			{
				if (Directory.Exists(p)) Directory.Delete(p, true);
			}
			catch (Exception e)
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удал. файла параметров устройства " + Name + "." + e.Message, 0));
			}
		}

		/// <summary>
		/// Builds the two PID regulators whatever the Type is; channels are added later by
		/// AddChannal or LoadSettings.
		/// </summary>
		public PeriferalsClass(DeviceVariables ParentDevice, string name)
		{
			this.Name = name;
			this.ParentDevice = ParentDevice;
			PIDs.Add(new PIDreg_class(this, 1));
			PIDs.Add(new PIDreg_class(this, 2));
		}

		/// <summary>
		/// One channel of a peripheral. Type 0 to 3 are the kinds counted in AddChannal (ADC,
		/// discrete input, relay, current output), and MdCmd can also set Type 4 for MODBUS values.
		/// Setters push board parameters through ParentPeriferal, Value and PVIValue drive outputs,
		/// and load and save use the channel's own folder.
		/// </summary>
		public class Channal_class : NamesClass
		{
			public long iR = -1; //Используется для определения реакции канала
			/// <summary>
			/// On a group head this holds the following relative-address channels that
			/// RecalcModbusGroups joins to it; other channels keep it empty.
			/// </summary>
			public ArrayList GroupChannals = new ArrayList(); // Для контроля адресов групп
			/// <summary>
			/// Registers covered by this channel or, on a group head, by the whole group;
			/// RecalcModbusGroups recalculates it and the MODBUS write in PVIValue uses it as the
			/// register count.
			/// </summary>
			public ushort MdRegCount = 2; // Для контроля групп

			public int DirIntS;

			[NonSerialized]
			public int MaxDataCount = 20;

			public PeriferalsClass ParentPeriferal;
			/// <summary>
			/// Position of the channel within its kind. It fills the channel part "0&lt;Number&gt;"
			/// of board parcels and picks the relay bit in SetRelayState.
			/// </summary>
			public byte Number;
			public byte Type;
			/// <summary>
			/// Set by the Value setter on each change: true when the new value is larger, false
			/// when it is smaller.
			/// </summary>
			public bool Direction;
			/// <summary>
			/// DPenClass inputs for relay and current-output channels; the n-th entry is registered
			/// in Func as parameter "Dn".
			/// </summary>
			public ArrayList Data = new ArrayList();
			public bool Value_new;
			private double pPVIValue;
			/// <summary>
			/// Index, the letter "c" and a dot, then Name; for example, Index 5 and Name "T1" give
			/// "5c.T1".
			/// </summary>
			public string DBName
			{
				get
				{
					return Index.ToString() + "c." + Name;
				}
			}
			public string Get_Number()
			{
				return Number.ToString();
			}
			/// <summary>
			/// Accepts 0 to 255 parsed without error; anything else is ignored.
			/// </summary>
			public void Set_Number(string val)
			{
				byte Ferr = 0;
				int ival = 0;
				ival = StrToInt(val, out Ferr);
				if (ival >= 0 && ival < 256 && Ferr == 0) Number = (byte)ival;
			}
			/// <summary>
			/// Values beyond ChanType are clamped to its last entry so Get_sType can index the
			/// table.
			/// </summary>
			public void Set_Type(byte val)
			{
				if (val >= Constants_Enums.ChanType.Length) val = (byte)(Constants_Enums.ChanType.Length - 1);

				Type = val;
			}
			public byte Get_Type()
			{
				return Type;
			}
			public string Get_sType()
			{
				return Constants_Enums.ChanType[Type];
			}
			[NonSerialized]
			private bool cpDiskrValue;
			public string Calc = "0";
			public FuncCalc Func = new FuncCalc();

			/// <summary>
			/// Empty text and unchanged text are ignored. Relay (Type 2) and current-output (Type
			/// 3) channels log the old and new expressions before Func receives the new one.
			/// </summary>
			public void Set_Calc(string val)
			{
				lock (this)
				{
					if (val.Length > 0 && val != Calc)
					{
						if (Type == 2) Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменены условия срабатывания реле: " + Calc + " >> " + val, 0));
						if (Type == 3) Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменены условия вычисления токового выхода: " + Calc + " >> " + val, 0));
						Calc = val;
						Func.Function = val;
					}
				}
			}
			public string Get_Calc()
			{
				return Calc;
			}

			/// <summary>
			/// The setter acts only when the value changes. Relay channels (Type 2) first push the
			/// state to hardware: boards through SetRelayState, and MODBUS devices with a coil
			/// write (MdCmd 0) or by changing one bit of a holding register (MdCmd 3, MdParTyp 4).
			/// A failed push sets State 140 and returns before storing, so the same value is tried
			/// again next time. Then Direction, PVIValue, DiskrValue and Value_new are updated.
			/// </summary>
			public double Value
			{
				get
				{
					return pValue;
				}
				set
				{
					if (pValue != value)
					{
						if (Type == 2)
						{
							byte Err = 0;
							// While the peripheral is off the line a relay change is dropped
							// entirely, including the stored value.
							if (ParentPeriferal.LineState == 1) return;
							if (ParentPeriferal.Type != 0)
							{
								bool Set = false;
								if (value > 0) Set = true;
								else Set = false;
								lock (this)
								{
									if (!ParentPeriferal.SetRelayState(Number, Set))
									{
										// The error event is raised only on the first failure
										// while State is still 0; State 140 then keeps later
										// failures quiet until a success resets it.
										if (State == 0)
										Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка установки реле. Устройство не отвечает.", 1));
										State = 140;
										return;
									}
									string status;
									int ev;
									if (value > 0)
									{
										status = "включено.";
										ev = 3;
									}
									else
									{
										status = "выключено.";
										ev = 4;
									}
									Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Реле " + status, ev));
									// A successful write clears both line states and the channel
									// state, so the link is counted as restored.
									ParentPeriferal.LineState = 0;
									LineState = 0;
									State = 0;
								}
							}
							else
							{
								// Without external MODBUS enabled on the parent device nothing is
								// sent, but the value is still stored below.
								if (ParentDevice.ExtDevEn == 1 && ParentDevice.OutCOM_Protocol == ProtocolType.MODBUS)
								{
									// Дискретный выход МОДБАСа
									if (MdCmd == 0)
									{
										// Модбас Открыть/Закрыть Write Single Coil
										if (!ParentDevice.oCOM.WriteSingleCoil05(ParentPeriferal.Address, this.MdAddr, value > 0 ? true : false, ref Err))
										{
											ParentPeriferal.MissingParcels++;
											if (ParentPeriferal.MissingParcels > 200) ParentPeriferal.MissingParcels = 200;
											if (State == 0)
											Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка установки реле. Устройство не отвечает.", 1));
											State = 140;
											return;
										}
										ParentPeriferal.MissingParcels = 0;
										ParentPeriferal.LineState = 0;
										LineState = 0;
										Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Реле " + (value > 0 ? "включено" : "выключено"), 0));
										State = 0;
									}
									// MdCmd 3 writes only when MdParTyp is 4; other formats fall
									// through and the value is just stored.
									if (MdCmd == 3)
									{
										// Модбас на чтение Read Holding Registers 
										if (MdParTyp == 4)
										{
											// Запись единицы или Нуля в сегмент
											ushort[] ia = ParentDevice.oCOM.ReadRegisters03(ParentPeriferal.Address, this.MdAddr, 1, ref Err);
											if (Err != 0)
											{
												ParentPeriferal.MissingParcels += 1;
												if (ParentPeriferal.MissingParcels > 200) ParentPeriferal.MissingParcels = 200;
												if (State == 0)
												Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка установки реле. Устройство не отвечает.", 1));
												State = 140;
												return;
											}
											// An answer with no error but no words skips the
											// write, and the new value is still stored below.
											if (ia != null)
											{
												if (ia.Length > 0)
												{
													// Bits are numbered from 1: MdBitPos 3 gives mask 0x0004.
													ushort sh = (ushort)(1 << (MdBitPos - 1));
													if (value > 0)
													{
														ia[0] = (ushort)(ia[0] | sh);
													}
													else
													{
														sh = (ushort)(~sh);
														ia[0] = (ushort)(ia[0] & sh);
													}
													if (!ParentDevice.oCOM.WriteRegisters10(ParentPeriferal.Address, this.MdAddr, 1, ia, ref Err))
													{
														ParentPeriferal.MissingParcels += 1;
														if (ParentPeriferal.MissingParcels > 200) ParentPeriferal.MissingParcels = 200;
														if (State == 0)
														Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка установки реле. Устройство не отвечает.", 1));
														State = 140;
														return;
													}
													ParentPeriferal.MissingParcels = 0;
													ParentPeriferal.LineState = 0;
													LineState = 0;
													Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Реле " + (value > 0 ? "включено" : "выключено"), 0));
													State = 0;
												}
											}
										}
									}
								}
							}
						}
						if (pValue > value) Direction = false;
						else Direction = true;
						// Every change is passed to PVIValue; its setter does work only for Type
						// 3, so current outputs send their scaled value to hardware from here.
						PVIValue = pValue = value;
						// Any positive value counts as on; zero and negative values count as off.
						if (pValue > 0) DiskrValue = true;
						else DiskrValue = false;
						Value_new = true;
					}
				}
			}

			/// <summary>
			/// State 0 or 6 shows the value and other states show text. Type 0 shows four decimals,
			/// and Types 1 and 2 show "X" for nonzero and "O" for zero. Type 3 depends on the
			/// parent Type. Type 4 depends on the MODBUS format.
			/// </summary>
			public string Val()
			{
				string s;
				if (State == 0 || State == 6)
				{
					s = "0";
					double dp, len, maxLevel = 0, max = 0, vyh;
					vyh = 0;
					switch (Type)
					{
						case 0:
							s = pValue.ToString("#0.0000");
							break;
						case 1:
							s = pValue == 0 ? "O" : "X";
							break;
						case 2:
							s = pValue == 0 ? "O" : "X";
							break;
						case 3:
							switch (ParentPeriferal.Type)
							{
								case 42:
									dp = 0;
									len = 0;
									maxLevel = 0;
									max = 0;
									// PVIType picks the span and limits in mA; a PVIType outside 0
									// to 2 leaves them all at 0, so the output shows "0.0000 mA".
									switch (PVIType)
									{
										case 0: //0-20mA
											len = 0;
											dp = 5;
											maxLevel = -0.5;
											max = 6;
											break;
										case 1: //4-20mA
											len = 0;
											dp = 20;
											maxLevel = -2.5;
											max = 22.5;
											break;
										case 2: //4-20mA(3.7-22.5mA)
											len = 4;
											dp = 20;
											maxLevel = 3.7;
											max = 22.5;
											break;
									}
									// Maps the 0-to-1 fraction linearly onto the span: PVIType 2
									// with PVIValue 0.5 gives 4 + 0.5 × 16 = 12, shown as "12.0000
									// mA".
									vyh = (double)(len + PVIValue * (dp - len)); // В мА
									if (vyh < maxLevel) vyh = maxLevel;
									if (vyh > max) vyh = max;
									s = vyh.ToString("#0.0000") + " mA";
									break;
								case 60:
									// The fraction is shown as a percent: PVIValue 0.25 gives
									// "25.00 %".
									s = ((PVIValue) * 100).ToString("#0.00") + " %";
									break;
								case 79:
									s = pValue.ToString("#0.0000");
									break;
							}
							break;
						case 4:
							switch (MdParTyp)
							{
								case 0:
								case 1:
								case 2:
									s = pValue.ToString("#0");
									break;
								case 3:
									s = pValue.ToString("#0.0000");
									break;
								case 4:
									s = pValue.ToString("#0");
									break;
							}
							break;
					}
				}
				else
				{
					// Maps fault states to short texts: 1 gives "-AL-", 3 the break text, 99 the
					// link text, and any other code, 140 included, the generic error text.
					switch (State)
					{
						case 1:
							s = "-AL-";
							break;
						case 2:
							s = "Ошибка";
							break;
						case 3:
							s = "Обрыв";
							break;
						case 99:
							s = "Связь";
							break;
						default:
							s = "Ошибка";
							break;
					}
				}
				return s;
			}

			/// <summary>
			/// Does work only for Type 3 channels. On a board, the value is turned into a fraction
			/// between dPL and dPH, held to 0..1 and sent: Type 42 sends a float parameter, and
			/// Type 60 sends a scaled count to MODBUS register Number-1. On a MODBUS device, the
			/// raw value is encoded by MdParTyp, reordered by MdBytePos and written to MdAddr.
			/// Writes are skipped while the line is off.
			/// </summary>
			public unsafe double PVIValue
			{
				get
				{
					return pPVIValue;
				}
				set
				{
					if (Type == 3)
					{

						byte Err = 0;
						ushort[] data = new ushort[1];
						double d;
						if (ParentPeriferal.Type != 0)
						{
							//объект "Платы АЦП" экземпляр платы "ПВИ-4"
							#region set PVIValue
							if (dPH != dPL)
							{
								// Equal dPL and dPH would divide by zero, so in that case nothing
								// is stored or sent.
								d = 0;
								d = value - dPL;
								d = d / (dPH - dPL);
								pPVIValue = d;
								// While the line is off the new fraction is stored, but State is
								// unchanged and nothing is sent.
								if (ParentPeriferal.LineState == 1) return;

								// Out-of-range input is clamped and flagged: with dPL 0 and dPH
								// 100, a value of 120 gives 1.2, which is stored as 1 with State
								// 1.
								if (pPVIValue >= 0 && pPVIValue <= 1) State = 0;
								else
								{
									if (pPVIValue < 0)
									{
										State = 1;
										pPVIValue = 0;
									}
									if (pPVIValue > 1)
									{
										State = 1;
										pPVIValue = 1;
									}
								}
								switch (ParentPeriferal.Type)
								{
									case 42:
										// The fraction is sent as a 4-byte single-precision float
										// taken from its address.
										float sh = (float)pPVIValue;
										lock (this)
										{
											if (!ParentPeriferal.SetParamToADC("0" + this.Number.ToString(), "0101", (byte*)&sh, 4))
											Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "->Ошибка записи значения тока в плату ПВИ. Проверьте наличие платы в слоте " + ParentPeriferal.Address.ToString() + ".", 1));
										}
										break;
									case 60:
										// Type 60 writes only when the parent device has external
										// MODBUS enabled; otherwise the fraction is kept locally.
										if (ParentPeriferal.ParentDevice.ExtDevEn == 1 && ParentPeriferal.ParentDevice.OutCOM_Protocol == ProtocolType.MODBUS)
										{
											switch (this.PVIType)
											{
												case 0: // 0-20mA
													// The count grows in proportion to the fraction:
													// PVIType 0 at 0.5 gives (ushort)(54610 × 0.5) =
													// 27305, and PVIType 2 at 0 gives 1046. A PVIType
													// outside 0 to 2 leaves the register at 0.
													data[0] = (ushort)(54610.0 * pPVIValue);
													break;
												case 1: // 4-20mA
													data[0] = (ushort)(58253.0 * pPVIValue);
													break;
												case 2: // 4-20mA(3.7-22.5mA)
													data[0] = (ushort)(1046.0 + 55774.0 * pPVIValue);
													break;
											}
											// Channel numbers start at 1 and registers at 0, so
											// channel 1 writes register 0.
											if (!ParentPeriferal.ParentDevice.oCOM.WriteRegisters10(ParentPeriferal.Address, (ushort)(this.Number - 1), 1, data, ref Err))
											{
												ParentPeriferal.MissingParcels++;
												if (ParentPeriferal.MissingParcels > 200) ParentPeriferal.MissingParcels = 200;
												Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "->Ошибка записи значения тока в модуль УСО EL-4024. Проверьте наличие модуля по адресу " + ParentPeriferal.Address.ToString() + ".", 1));
												return;
											}
											ParentPeriferal.MissingParcels = 0;
										}
										break;
								}
							}
							#endregion
						}
						else
						{
							//объект "Платы АЦП" экземпляр MODBUS устройства ПВИ
							#region Set PVIValue
							if (ParentPeriferal.LineState == 1) return;
							// The MODBUS path writes only when the parent device has external
							// MODBUS enabled; otherwise the call does nothing.
							if (ParentPeriferal.ParentDevice.ExtDevEn == 1 && ParentPeriferal.ParentDevice.OutCOM_Protocol == ProtocolType.MODBUS)
							{
								ushort u;
								//Формирование массива устанавливаемых регистров
								switch (MdParTyp)
								{
									#region Выбор преобразования
									case 0: //Целочисленное значени двоичное.
										// The value is cut to 16 bits; MdBytePos 1 swaps its two
										// bytes, so 0x1234 is sent as 0x3412.
										u = (ushort)value;
										if (MdBytePos == 1)
										{
											data[0] = (ushort)(65280 & u);
											data[0] >>= 8;
											data[0] |= (ushort)((u & 255) << 8);
										}
										else data[0] = u;
										break;
									case 1: //Целочисленное беззнаковое.
										data = new ushort[2];
										// Convert.ToUInt32 rounds to the nearest integer and
										// throws for values outside the uint range. data[1] takes
										// the first 16 bits of ui in memory and data[0] the next
										// 16; on a little-endian machine 0x00012345 gives {0x0001,
										// 0x2345}, high word first.
										uint ui = Convert.ToUInt32(value);
										ushort* up = (ushort*)&ui;
										data[1] = *up;
										up += 1;
										data[0] = *up;
										break;
									case 2: //Целочисленное со знаком.
										data = new ushort[2];
										int ii = Convert.ToInt32(value);
										ushort* sup = (ushort*)&ii;
										data[1] = *sup;
										sup += 1;
										data[0] = *sup;
										break;
									case 3: //Floating Point IEEE 754.
										data = new ushort[2];
										// The double is narrowed to a 4-byte float, then split
										// into two words in the same way as the integer cases.
										float f = (float)value;
										ushort* cup = (ushort*)&f;
										data[1] = *cup;
										cup += 1;
										data[0] = *cup;
										break;
									// Bit formats (MdParTyp 4 and above) have no register encoding
									// here, so the setter returns without writing.
									default:
										return;
									#endregion
								}
								//Перестановка мест элементов массива значений
								ushort[] buf = new ushort[2];
								// Reorders 32-bit values: MdBytePos 1 swaps the words, 2 swaps the
								// words and the bytes inside each word, 3 swaps only the bytes,
								// and anything else keeps the order. For {0x0001, 0x2345}: 1 gives
								// {0x2345, 0x0001}, 2 gives {0x4523, 0x0100}, 3 gives {0x0100,
								// 0x4523}.
								if (MdParTyp != 0)
								{
									byte iType = MdBytePos;
									switch (iType)
									{
										case 1:
											buf[1] = data[0];
											buf[0] = data[1];
											break;
										case 2:
											buf[1] = (ushort)(65280 & data[0]);
											buf[1] >>= 8;
											buf[1] |= (ushort)((data[0] & 255) << 8);
											buf[0] = (ushort)(65280 & data[1]);
											buf[0] >>= 8;
											buf[0] |= (ushort)((data[1] & 255) << 8);
											break;
										case 3:
											buf[0] = (ushort)(65280 & data[0]);
											buf[0] >>= 8;
											buf[0] |= (ushort)((data[0] & 255) << 8);
											buf[1] = (ushort)(65280 & data[1]);
											buf[1] >>= 8;
											buf[1] |= (ushort)((data[1] & 255) << 8);
											break;
										default:
											buf[0] = data[0];
											buf[1] = data[1];
											break;
									}
									data = buf;
								}
								
								// A failed write raises an error event each time and increases
								// MissingParcels up to 200; success resets the counter.
								if (!ParentPeriferal.ParentDevice.oCOM.WriteRegisters10(ParentPeriferal.Address, this.MdAddr, this.MdRegCount, data, ref Err))
								{
									ParentPeriferal.MissingParcels++;
									if (ParentPeriferal.MissingParcels > 200) ParentPeriferal.MissingParcels = 200;
									Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Name + "->Ошибка записи значения в MODBUS устройство " + ParentPeriferal.Name + " . Проверьте наличие модуля по адресу " + ParentPeriferal.Address.ToString() + ".", 1));
									return;
								}
								ParentPeriferal.MissingParcels = 0;
							}
							#endregion
						}
					}
				}
			}

			/// <summary>
			/// Поправочные коэффициенты
			/// </summary>
			public byte Usr = 1;
			/// <summary>
			/// Backing store for CorrEnable; its default of 1 is kept until a setter or a board
			/// read replaces it.
			/// </summary>
			byte pCorrEnable = 1;

		//КДВ-В1
			byte tMdCmd = 4; // Переменная для хранения значения присвоенного функции ModBus. Оно определяет какого типа будет этот канал
			/// <summary>
			/// 0 makes the channel a group head and 1 lets it join the group of the channel before
			/// it; RecalcModbusGroups reads only these two values.
			/// </summary>
			public byte MdAdrTyp;
			public UInt16 MdAddr;
			public byte MdParTyp = 3;
			public byte MdBytePos;
			/// <summary>
			/// Bit position counting from 1, kept in 1..16 by Set_MdBitPos; 1 selects mask 0x0001.
			/// </summary>
			public byte MdBitPos = 1;
			/// <summary>
			/// Archive of discrete state changes with timestamps, kept to the newest 500 entries.
			/// </summary>
			public ArrayList arDB = new ArrayList();
			
			/// <summary>
			/// Only a real change does anything. It sets DiskrValue_new and, while either online
			/// recording flag of the device is on, appends a timestamped entry to arDB. With
			/// compression enabled, an entry equal to the last archived state is skipped.
			/// </summary>
			public bool DiskrValue
			{
				get
				{
					return cpDiskrValue;
				}
				set
				{
					if (cpDiskrValue != value)
					{
						cpDiskrValue = value;
						DiskrValue_new = true;
						if (ParentPeriferal.ParentDevice.RegOnLine || ParentPeriferal.ParentDevice.RegOnLineF)
						{
							bool dat = true;
							//Запись в архив изменения значения
							lock (arDB.SyncRoot)
							{
								if (ParentPeriferal.ParentDevice.CompressDataEnable == 1 && arDB.Count > 0 && ((DB.ReleData)arDB[arDB.Count - 1]).State == value) dat = false;
								if (dat) arDB.Add(new DB.ReleData(ParentPeriferal.ParentDevice.Now_Time, value));
								while (arDB.Count > 500) arDB.RemoveAt(0);
								// Capacity is trimmed after each update so the list's buffer does
								// not stay larger than its 500-entry limit.
								arDB.TrimToSize();
							}
						}
					}
				}
			}
			[NonSerialized]
			public bool DiskrValue_new;
			[NonSerialized]
			private byte MajorSelect;
			public byte Major;

			/// <summary>
			/// Out-of-range values fall back to 0, not to the last table entry; a real change is
			/// logged with the old and new table texts.
			/// </summary>
			public void Set_Major(byte val)
			{
				if (val >= Constants_Enums.MajorType.Length) val = 0;
				lock (this)
				{
					if (val != Major)
					{
						Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменена мажоритарная логика срабатывания реле: " + Constants_Enums.MajorType[Major] + " >> " + Constants_Enums.MajorType[val], 0));
						Major = val;
					}
				}
			}
			public byte Get_Major()
			{
				return Major;
			}
			public string Get_sMajor()
			{
				return Constants_Enums.MajorType[Major];
			}

			public byte typedat;

			/// <summary>
			/// Type 79 boards take the sensor type at parameter "3531" and use the PID table; other
			/// boards use "0104" and the general table. The field changes only after a successful
			/// write, and the event names the old and new types.
			/// </summary>
			public unsafe void Set_typedat(byte val)
			{
				if (ParentPeriferal.Type == 79) // Чтение датчика ПИД
				{
					if (val >= Constants_Enums.ChanDatTypePID.Length) val = (byte)(Constants_Enums.ChanDatTypePID.Length - 1);

					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "3531", &val, 1))
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи типа датчика в плату ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
						else
						{
							Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменён тип датчика: " + Constants_Enums.ChanDatTypePID[typedat] + " >> " + Constants_Enums.ChanDatTypePID[val], 0));
							typedat = val;
						}
					}
				}
				else // Чтение датчика ADC
				{
					if (val >= Constants_Enums.ChanDatType10B.Length) val = (byte)(Constants_Enums.ChanDatType.Length - 1);

					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "0104", &val, 1))
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи типа датчика в плату АЦП. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
						else
						{
							Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменён тип датчика: " + Constants_Enums.ChanDatType10B[typedat] + " >> " + Constants_Enums.ChanDatType10B[val], 0));
							typedat = val;
						}
					}
				}
			}

			public byte Get_typedat()
			{
				return typedat;
			}
			/// <summary>
			/// On Type 79, channels with Index below 3 use the PID sensor table and later ones use
			/// the calculated-channel table; a value outside its table is shown as its number.
			/// </summary>
			public string Get_Stypedat()
			{
				if (ParentPeriferal.Type == 79)
				{
					if (Index < 3)
					{
						if (typedat < Constants_Enums.ChanDatTypePID.Length) return Constants_Enums.ChanDatTypePID[typedat];
						return typedat.ToString();
					}
					else
					{
						if (typedat < Constants_Enums.ChanDatTypePIDcalc.Length) return Constants_Enums.ChanDatTypePIDcalc[typedat];
						return typedat.ToString();
					}
				}
				else
				{
					if (typedat < Constants_Enums.ChanDatType10B.Length) return Constants_Enums.ChanDatType10B[typedat];
					return typedat.ToString();
				}
			}

			[NonSerialized]
			public byte Sxema;

			/// <summary>
			/// Type 79 boards take the wiring scheme at parameter "3035", and other boards at
			/// "0106"; the field changes only after a successful write.
			/// </summary>
			public unsafe void Set_Sxema(byte val)
			{
				if (ParentPeriferal.Type == 79) // Схема ПИД
				{
					if (val >= Constants_Enums.ChanPIDSxema.Length) val = (byte)(Constants_Enums.ChanPIDSxema.Length - 1);

					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "3035", &val, 1))
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи типа схемы включения на плату ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
						else
						{
							// Both branches log the change with texts from ChanSxema.
							Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменена схема включения: " + Constants_Enums.ChanSxema[Sxema] + " >> " + Constants_Enums.ChanSxema[val], 0));
							Sxema = val;
						}
					}
				}
				else // Схема АЦП
				{
					if (val >= Constants_Enums.ChanSxema.Length) val = (byte)(Constants_Enums.ChanSxema.Length - 1);

					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "0106", &val, 1))
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи типа схемы включения на плату АЦП. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
						else
						{
							Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменена схема включения: " + Constants_Enums.ChanSxema[Sxema] + " >> " + Constants_Enums.ChanSxema[val], 0));
							Sxema = val;
						}
					}
				}
			}

			public byte Get_Sxema()
			{
				return Sxema;
			}
			public string Get_SSxema()
			{
				if (ParentPeriferal.Type == 79)
				{
					if (Sxema < Constants_Enums.ChanPIDSxema.Length) return Constants_Enums.ChanPIDSxema[Sxema];
					return Sxema.ToString();
				}
				else
				{
					if (Sxema < Constants_Enums.ChanSxema.Length) return Constants_Enums.ChanSxema[Sxema];
					return Sxema.ToString();
				}
			}

			/// <summary>
			/// Accepts 1 to 100 averaging steps. The code is chosen by parent Type (79 uses "3403",
			/// all others "0109"), and the field is kept unchanged if the write fails.
			/// </summary>
			public unsafe void Set_Usr(string val)
			{
				byte Ferr = 0;
				int ival = 0;
				ival = StrToInt(val, out Ferr);
				if (ival > 0 && ival < 101 && Ferr == 0)
				{
					byte bi = (byte)ival;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "0109";
								break;
							case 79:
								CommCode = "3403";
								break;
							default:
								CommCode = "0109";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, &bi, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи количества усреднений. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					Usr = bi;
				}
			}
			public string Get_SUsr()
			{
				return Usr.ToString();
			}

			public double R0;

			/// <summary>
			/// Accepts 0 to 300. Type 79 returns without storing, so PID boards keep their old
			/// value. The board receives a 4-byte float, while the field keeps the full double.
			/// </summary>
			public unsafe void Set_R0(string val)
			{
				byte Ferr;
				float fval = 0;
				double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (dien >= 0 && dien <= 300 && Ferr == 0)
				{
					// Narrowing to float can lose digits; for example, 100.1 is sent as about
					// 100.09999 while R0 keeps 100.1.
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "010D";
								break;
							case 79:
								return;
							default:
								CommCode = "010D";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи сопротивления в 0 на плату АЦП. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					R0 = dien;
				}
			}
			public string Get_SR0()
			{
				return Math.Round(R0, 4).ToString();
			}

			public double Rprov;

			/// <summary>
			/// Accepts 0 to 200 and sends a 4-byte float; Type 79 uses "3033" and the other Types
			/// "010E".
			/// </summary>
			public unsafe void Set_Rprov(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (dien >= 0 && dien <= 200 && Ferr == 0)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "010E";
								break;
							case 79:
								CommCode = "3033";
								break;
							default:
								CommCode = "010E";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи сопротивления провода. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					Rprov = dien;
				}
			}
			public string Get_SRprov()
			{
				return Math.Round(Rprov, 4).ToString();
			}

			public double CorrPointMax;

			/// <summary>
			/// Accepts -9999.99 to 9999.99; on Type 79 the call returns without writing or storing.
			/// </summary>
			public unsafe void Set_CorrPointMax(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (Ferr == 0 && dien <= 9999.99 && dien >= -9999.99)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "011B";
								break;
							case 79:
								return;
							default:
								CommCode = "011B";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи точки корректировки(макс.) на плату АЦП. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					CorrPointMax = dien;
				}
			}
			public string Get_SCorrPointMax()
			{
				return Math.Round(CorrPointMax, 4).ToString();
			}

			public double CorrPointMin;

			/// <summary>
			/// Same checks and flow as Set_CorrPointMax, using parameter "011C" and the same early
			/// return on Type 79.
			/// </summary>
			public unsafe void Set_CorrPointMin(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (Ferr == 0 && dien <= 9999.99 && dien >= -9999.99)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "011C";
								break;
							case 79:
								return;
							default:
								CommCode = "011C";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи точки корректировки(мин.) на плату АЦП. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					CorrPointMin = dien;
				}
			}
			public string Get_SCorrPointMin()
			{
				return Math.Round(CorrPointMin, 4).ToString();
			}

			/// <summary>
			/// Out-of-range values are clamped to the last YesNo entry and raise an event.
			/// Set_CorrEnable clamps before it reaches here, so the event comes from values
			/// assigned directly, such as board reads.
			/// </summary>
			public byte CorrEnable
			{
				get
				{
					return pCorrEnable;
				}
				set
				{
					if (value >= Constants_Enums.YesNo.Length)
					{
						pCorrEnable = (byte)(Constants_Enums.YesNo.Length - 1);
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибочное значение 'учёт поправочных коэффициентов' вернула плата АЦП. ", 1));
					}
					else pCorrEnable = value;
				}
			}
			/// <summary>
			/// Clamps to YesNo, returns on Type 79 without storing, and sends one byte at "011E"
			/// before assigning through the CorrEnable property.
			/// </summary>
			public unsafe void Set_CorrEnable(byte val)
			{
				if (val >= Constants_Enums.YesNo.Length) val = (byte)(Constants_Enums.YesNo.Length - 1);

				lock (this)
				{
					string CommCode;
					switch (ParentPeriferal.Type)
					{
						case 37:
							CommCode = "011E";
							break;
						case 79:
							return;
						default:
							CommCode = "011E";
							break;
					}
					if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, &val, 1))
					{
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи 'учёт поправочных коэффициентов' на плату АЦП. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
						return;
					}
				}
				CorrEnable = val;
			}
			public byte Get_CorrEnable()
			{
				return CorrEnable;
			}
			public string Get_SCorrEnable()
			{
				return Constants_Enums.YesNo[CorrEnable];
			}

			public double Corr0;

			/// <summary>
			/// Accepts -999 to 999; Type 79 writes "3501" and the other Types "0114".
			/// </summary>
			public unsafe void Set_Corr0(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (Ferr == 0 && dien <= 999 && dien >= -999)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "0114";
								break;
							case 79:
								CommCode = "3501";
								break;
							default:
								CommCode = "0114";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи корректировки нуля. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					Corr0 = dien;
				}
			}
			public string Get_SCorr0()
			{
				return Math.Round(Corr0, 4).ToString();
			}

			public double CorrDiap;

			/// <summary>
			/// Accepts only 0.8 to 1.2, so 1.05 is sent and 1.3 is ignored; Type 79 writes "3503"
			/// and the other Types "011A".
			/// </summary>
			public unsafe void Set_CorrDiap(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (Ferr == 0 && dien <= 1.2 && dien >= 0.8)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "011A";
								break;
							case 79:
								CommCode = "3503";
								break;
							default:
								CommCode = "011A";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи корректировки диапазона. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					CorrDiap = dien;
				}
			}
			public string Get_SCorrDiap()
			{
				return Math.Round(CorrDiap, 4).ToString();
			}

			public double DiapMax = 100;

			/// <summary>
			/// Accepts ±9999.99; Type 79 writes "3038" and the other Types "0111". The default is
			/// 100 until it is set or read.
			/// </summary>
			public unsafe void Set_DiapMax(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (Ferr == 0 && dien <= 9999.99 && dien >= -9999.99)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "0111";
								break;
							case 79:
								CommCode = "3038";
								break;
							default:
								CommCode = "0111";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи диапазона(макс.). Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					DiapMax = dien;
				}
			}
			public string Get_SDiapMax()
			{
				return Math.Round(DiapMax, 4).ToString();
			}

			public double DiapMin;

			/// <summary>
			/// Accepts ±9999.99; Type 79 writes "3037" and the other Types "0110".
			/// </summary>
			public unsafe void Set_DiapMin(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (Ferr == 0 && dien <= 9999.99 && dien >= -9999.99)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "0110";
								break;
							case 79:
								CommCode = "3037";
								break;
							default:
								CommCode = "0110";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи диапазона(мин.). Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					DiapMin = dien;
				}
			}
			public string Get_SDiapMin()
			{
				return Math.Round(DiapMin, 4).ToString();
			}

			public double CutLow = -9999;

			/// <summary>
			/// Accepts ±9999.99; Type 79 writes "303E" and the other Types "0118". The default of
			/// -9999 stays until it is set or read.
			/// </summary>
			public unsafe void Set_CutLow(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (Ferr == 0 && dien <= 9999.99 && dien >= -9999.99)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "0118";
								break;
							case 79:
								CommCode = "303E";
								break;
							default:
								CommCode = "0118";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи 'обрыв низ'. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					CutLow = dien;
				}
			}
			public string Get_SCutLo()
			{
				return Math.Round(CutLow, 4).ToString();
			}

			public double CutHi = 9999;

			/// <summary>
			/// Accepts ±9999.99; Type 79 writes "303F" and the other Types "0119". The default of
			/// 9999 stays until it is set or read.
			/// </summary>
			public unsafe void Set_CutHi(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (Ferr == 0 && dien <= 9999.99 && dien >= -9999.99)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "0119";
								break;
							case 79:
								CommCode = "303F";
								break;
							default:
								CommCode = "0119";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи 'обрыв верх'. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					CutHi = dien;
				}
			}
			public string Get_SCutHi()
			{
				return Math.Round(CutHi, 4).ToString();
			}

			public byte typecomp = 6;

			public unsafe void Set_typecomp(byte val)
			{
				if (val >= Constants_Enums.ChanDatType10B.Length) val = (byte)(Constants_Enums.ChanDatType.Length - 1);

				lock (this)
				{
					val = 0;
					string CommCode;
					switch (ParentPeriferal.Type)
					{
						case 37:
							CommCode = "0105";
							break;
						case 79:
							return;
						default:
							CommCode = "0105";
							break;
					}
					if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, &val, 1))
					{
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи типа компенсатора. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
						return;
					}
				}
				typecomp = 6;
			}
			public byte Get_typecomp()
			{
				return typecomp;
			}
			public string Get_Stypecomp()
			{
				if (typecomp < Constants_Enums.ChanDatType10B.Length) return Constants_Enums.ChanDatType10B[typecomp];
				return typecomp.ToString();
			}

			public double Pcomp0;

			/// <summary>
			/// Accepts 0 to 200 and sends a float at "010F"; Type 79 returns without writing or
			/// storing.
			/// </summary>
			public unsafe void Set_Pcomp0(string val)
			{
				byte Ferr;
				float fval = 0;
				Double dien = 0;
				dien = StrToFloat(val, out Ferr);
				if (dien >= 0 && dien <= 200 && Ferr == 0)
				{
					fval = (float)dien;
					lock (this)
					{
						string CommCode;
						switch (ParentPeriferal.Type)
						{
							case 37:
								CommCode = "010F";
								break;
							case 79:
								return;
							default:
								CommCode = "010F";
								break;
						}
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи сопротивления компенсатора в 0 на плату АЦП. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					Pcomp0 = dien;
				}
			}
			public string Get_SPcomp0()
			{
				return Math.Round(Pcomp0, 4).ToString();
			}

			public byte KvKor;

			/// <summary>
			/// Clamps to the YesNo table and sends one byte: "303A" on Type 79, "0107" on the other
			/// Types.
			/// </summary>
			public unsafe void Set_KvKor(byte val)
			{
				if (val >= Constants_Enums.YesNo.Length) val = (byte)(Constants_Enums.YesNo.Length - 1);

				lock (this)
				{
					string CommCode;
					switch (ParentPeriferal.Type)
					{
						case 37:
							CommCode = "0107";
							break;
						case 79:
							CommCode = "303A";
							break;
						default:
							CommCode = "0107";
							break;
					}
					if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, &val, 1))
					{
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи кв. корня. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
						return;
					}
				}
				KvKor = val;
			}
			public byte Get_KvKor()
			{
				return KvKor;
			}
			public string Get_SKvKor()
			{
				if (KvKor < Constants_Enums.YesNo.Length) return Constants_Enums.YesNo[KvKor];
				return KvKor.ToString();
			}

			public byte LinKvKor;

			/// <summary>
			/// Clamps to the LnKvKor table and sends one byte: "303D" on Type 79, "0108" on the
			/// other Types.
			/// </summary>
			public unsafe void Set_LinKvKor(byte val)
			{
				if (val >= Constants_Enums.LnKvKor.Length) val = (byte)(Constants_Enums.LnKvKor.Length - 1);

				lock (this)
				{
					string CommCode;
					switch (ParentPeriferal.Type)
					{
						case 37:
							CommCode = "0108";
							break;
						case 79:
							CommCode = "303D";
							break;
						default:
							CommCode = "0108";
							break;
					}
					if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, &val, 1))
					{
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи линеаризации кв. корня. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
						return;
					}
				}
				LinKvKor = val;
			}
			public byte Get_LinKvKor()
			{
				return LinKvKor;
			}
			public string Get_SLinKvKor()
			{
				if (LinKvKor < Constants_Enums.LnKvKor.Length) return Constants_Enums.LnKvKor[LinKvKor];
				return LinKvKor.ToString();
			}

			public byte PVISrc;

			/// <summary>
			/// Only Type 79 boards receive the source (parameter "3F01"); on other Types the
			/// clamped value is just stored.
			/// </summary>
			public unsafe void Set_PVISrc(byte val)
			{
				if (val >= Constants_Enums.ChanPVISrc.Length) val = (byte)(Constants_Enums.ChanPVISrc.Length - 1);

				string CommCode;
				if (ParentPeriferal.Type == 79)
				{
					lock (this)
					{
						CommCode = "3F01";
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи источник данных ПВИ. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
				}
				PVISrc = val;
			}
			public byte Get_PVISrc()
			{
				return PVISrc;
			}
			public string Get_SPVISrc()
			{
				if (PVISrc < Constants_Enums.ChanPVISrc.Length) return Constants_Enums.ChanPVISrc[PVISrc];
				return PVISrc.ToString();
			}

			public double dPL;

			/// <summary>
			/// Accepts ±9999.99. Only Type 79 writes it (parameter "3F03"); the field is stored
			/// under lock(this) for every Type, and PVIValue then uses it as the low end of its
			/// scaling.
			/// </summary>
			public unsafe void Set_dPL(string val)
			{
				byte Ferr;
				double d = 0;
				float fval = 0;
				d = StrToFloat(val, out Ferr);
				if (Ferr == 0 && d <= 9999.99 && d >= -9999.99)
				{
					fval = (float)d;
					if (ParentPeriferal.Type == 79)
					{
						lock (this)
						{
							if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "3F03", (byte*)&fval, 4))
							{
								Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи низ. диап. токового входа в плату ПВИ. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
								return;
							}
						}
					}
					// Reached after a successful write or directly on non-79 boards.
					lock (this)
					{
						dPL = d;
					}
				}
			}
			public string Get_SdPL()
			{
				return Math.Round(dPL, 4).ToString();
			}

			public double dPH = 100;

			/// <summary>
			/// Accepts ±9999.99. Only Type 79 writes it (parameter "3F04"); the stored value is the
			/// high end of PVIValue's scaling, and the default is 100.
			/// </summary>
			public unsafe void Set_dPH(string val)
			{
				byte Ferr;
				float fval = 0;
				double d = 0;
				d = StrToFloat(val, out Ferr);
				if (d <= 9999.99 && d >= -9999.99 && Ferr == 0)
				{
					fval = (float)d;
					if (ParentPeriferal.Type == 79)
					{
						lock (this)
						{
							if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "3F04", (byte*)&fval, 4))
							{
								Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи верх. диап. токового входа в плату ПВИ. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
								return;
							}
						}
					}
					lock (this)
					{
						dPH = d;
					}
				}
			}
			public string Get_SdPH()
			{
				return Math.Round(dPH, 4).ToString();
			}

			public byte PVIType;

			/// <summary>
			/// Clamps to ChanPIVType's range. Type 42 writes "0102" and Type 79 writes "3F02";
			/// other Types skip the write, but every Type logs the change and stores it.
			/// </summary>
			public unsafe void Set_PVIType(byte val)
			{
				if (val >= Constants_Enums.ChanPVIType.Length) val = (byte)(Constants_Enums.ChanPVIType.Length - 1);

				if (ParentPeriferal.Type == 42)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "0102", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи типа токового входа в плату ПВИ. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
				}
				if (ParentPeriferal.Type == 79)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "3F02", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи типа токового входа в плату ПВИ. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
				}
				// The event indexes the table with the old value, so PVIType must already be
				// inside the table, as the clamping keeps it.
				Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменён тип токового входа: " + Constants_Enums.ChanPVIType[this.PVIType] + " >> " + Constants_Enums.ChanPVIType[val], 0));
				PVIType = val;
			}
			public byte Get_PVIType()
			{
				return PVIType;
			}
			public string Get_SPVIType()
			{
				return Constants_Enums.ChanPVIType[PVIType];
			}


			/// <summary>
			/// ModBus для КДВ-В1
			/// </summary>
			public byte MdCmd
			{
				get
				{
					return tMdCmd;
				}
				// Each known function resets the fields that depend on it. 0 makes a relay (Type
				// 2) with the bit format and normal addressing. 1 makes a discrete input (Type 1)
				// with the bit format. 2 makes a Type 4 integer. 3 makes a Type 3 integer output
				// with normal addressing. 4 makes a Type 4 float. Other values change only tMdCmd.
				// The parent's line state is cleared, but groups are not rebuilt here.
				set
				{
					switch (value)
					{
						#region каждый тип настраиваем на свои параметры
						case 0:
							MdParTyp = 4;
							MdAdrTyp = 0;
							MdBytePos = 0;
							Type = 2;
							break;
						case 1:
							MdParTyp = 4;
							MdBytePos = 0;
							Type = 1;
							break;
						case 2:
							Type = 4;
							MdParTyp = 0;
							break;
						case 3:
							Type = 3;
							MdAdrTyp = 0;
							MdParTyp = 0;
							break;
						case 4:
							MdParTyp = 3;
							MdBytePos = 0;
							Type = 4;
							break;
						#endregion
					}
					tMdCmd = value;
					ParentPeriferal.LineState = 0;
					ParentPeriferal.MissingParcels = 0;
					ParentPeriferal.ReFreshLine = false;
				}
			}
			/// <summary>
			/// Clamps to the ChanMdCmd table, then rebuilds the groups, because a changed function
			/// can split or join neighbouring channels.
			/// </summary>
			public void Set_MdCmd(byte val)
			{
				if (val >= Constants_Enums.ChanMdCmd.Length) val = (byte)(Constants_Enums.ChanMdCmd.Length - 1);
				MdCmd = val;
				ParentPeriferal.RecalcModbusGroups();
			}
			public byte Get_MdCmd()
			{
				return MdCmd;
			}

			public string Get_sMdCmd()
			{
				return Constants_Enums.ChanMdCmd[MdCmd];
			}

			/// <summary>
			/// Does nothing on an unchanged value; a change rebuilds the groups and clears the
			/// parent's line state so polling starts fresh.
			/// </summary>
			public void Set_MdAdrTyp(byte val)
			{
				if (val >= Constants_Enums.ChanMdAddrType.Length) val = (byte)(Constants_Enums.ChanMdAddrType.Length - 1);
				if (val != MdAdrTyp)
				{
					MdAdrTyp = val;
					ParentPeriferal.RecalcModbusGroups();
					ParentPeriferal.LineState = 0;
					ParentPeriferal.MissingParcels = 0;
					ParentPeriferal.ReFreshLine = false;
				}
			}
			public byte Get_MdAdrTyp()
			{
				return MdAdrTyp;
			}
			public string Get_sMdAdrTyp()
			{
				return Constants_Enums.ChanMdAddrType[MdAdrTyp];
			}

			/// <summary>
			/// Accepts 0 to 65535 and clears the parent's line state so the new register is polled
			/// straight away.
			/// </summary>
			public void Set_MdAddr(string val)
			{
				byte Ferr;
				int ival = 0;
				ival = StrToInt(val, out Ferr);
				if (ival >= 0 && ival < 65536 && Ferr == 0)
				{
					MdAddr = (ushort)ival;
					ParentPeriferal.LineState = 0;
					ParentPeriferal.MissingParcels = 0;
					ParentPeriferal.ReFreshLine = false;
				}
			}
			public string Get_SMdAddr()
			{
				return MdAddr.ToString();
			}

			/// <summary>
			/// For MdCmd 2 and 3 the format also decides Type: the bit format (4) gives Type 1 or
			/// 2, and other formats give Type 4 or 3. Groups are rebuilt because register counts
			/// depend on the format.
			/// </summary>
			public void Set_MdParTyp(byte val)
			{
				if (val >= Constants_Enums.ChanMdParType.Length) val = (byte)(Constants_Enums.ChanMdParType.Length - 1);
				MdParTyp = val;
				if (MdCmd == 2)
				{
					if (MdParTyp == 4) Type = 1;
					else Type = 4;
				}
				if (MdCmd == 3)
				{
					if (MdParTyp == 4) Type = 2;
					else Type = 3;
				}
				ParentPeriferal.RecalcModbusGroups();
			}
			public byte Get_MdParTyp()
			{
				return MdParTyp;
			}
			public string Get_sMdParTyp()
			{
				return Constants_Enums.ChanMdParType[MdParTyp];
			}

			/// <summary>
			/// 16-bit formats (0 and those above 3) check the value against the 16-bit byte-order
			/// table and the others against the 32-bit one; an out-of-range value becomes 0.
			/// </summary>
			public void Set_MdBytePos(byte val)
			{
				if (MdParTyp == 0 || MdParTyp > 3)
				{
					if (val >= Constants_Enums.ChanMdBytePos16.Length) val = 0;
				}
				else
				{
					if (val >= Constants_Enums.ChanMdBytePos32.Length) val = 0;
				}
				MdBytePos = val;
			}
			public byte Get_MdBytePos()
			{
				return MdBytePos;
			}
			/// <summary>
			/// Resets MdBytePos to 0 when it no longer fits the 16-bit table, which can happen
			/// after the format changes from 32 to 16 bits.
			/// </summary>
			public string Get_sMdBytePos()
			{
				if (MdParTyp == 0 || MdParTyp > 3)
				{
					if (MdBytePos >= Constants_Enums.ChanMdBytePos16.Length) MdBytePos = 0;
					return Constants_Enums.ChanMdBytePos16[MdBytePos];
				}
				else return Constants_Enums.ChanMdBytePos32[MdBytePos];
			}

			/// <summary>
			/// Accepts bit positions 1 to 16; anything else leaves MdBitPos unchanged.
			/// </summary>
			public void Set_MdBitPos(string val)
			{
				byte Ferr = 0;
				int ival = 0;
				ival = StrToInt(val, out Ferr);
				if (ival > 0 && ival < 17 && Ferr == 0)
				{
					MdBitPos = (byte)ival;
				}
			}
			public string Get_SMdBitPos()
			{
				return MdBitPos.ToString();
			}

			/// <summary>
			/// Takes this channel's words from the front of a MODBUS answer, sets Value, State and
			/// LineState, and returns the rest of the array for the next channel in the group, or
			/// null when nothing is left. Bit formats do not take any words. For example, {0x0001,
			/// 0x2345, 0x0007} with MdParTyp 1 and MdBytePos 0 gives Value 74565 (0x00012345) on a
			/// little-endian machine and returns {0x0007}.
			/// </summary>
			public unsafe ushort[] GetModbusData(ushort[] DataArray)
			{
				if (DataArray == null) return null;
				if (DataArray.Length == 0) return null;
				ushort[] exbuff = null;
				ushort u1 = 0;
				ushort[] ia = new ushort[2];
				// 16-bit formats use one word; the 32-bit branch below needs at least two words
				// and returns null without changing Value if fewer arrive.
				if (MdParTyp == 0 || MdParTyp > 3)
				{
					// Преобразование одного Word (0,4,5 и 6 формат)
					byte iType = MdBytePos;
					switch (iType)
					{
						case 1:
							u1 = (ushort)(65280 & DataArray[0]);
							u1 >>= 8;
							u1 |= (ushort)((DataArray[0] & 255) << 8);
							break;
						default:
							u1 = DataArray[0];
							break;
					}
					// Bit formats return the whole array, so each grouped bit channel reads its
					// bit from the same word.
					if (MdParTyp > 3) exbuff = DataArray;
					else
					{
						// Вырезание первого слова и Передача остатка массива дальше
						if (DataArray.Length > 1)
						{
							// A one-word answer leaves exbuff null, which ends the chain of
							// channels.
							exbuff = new ushort[DataArray.Length - 1];
							for (int i = 1; i < DataArray.Length; i++)
							{
								exbuff[i - 1] = DataArray[i];
							}
						}
					}
				}
				else
				{
					// Преобразование двух Word 
					//Нормализация порядка следования байт
					if (DataArray.Length < 2) return null;
					byte iType = MdBytePos;
					switch (iType)
					{
						case 1:
							ia[1] = DataArray[0];
							ia[0] = DataArray[1];
							break;
						case 2:
							ia[1] = (ushort)(65280 & DataArray[0]);
							ia[1] >>= 8;
							ia[1] |= (ushort)((DataArray[0] & 255) << 8);
							ia[0] = (ushort)(65280 & DataArray[1]);
							ia[0] >>= 8;
							ia[0] |= (ushort)((DataArray[1] & 255) << 8);
							break;
						case 3:
							ia[0] = (ushort)(65280 & DataArray[0]);
							ia[0] >>= 8;
							ia[0] |= (ushort)((DataArray[0] & 255) << 8);
							ia[1] = (ushort)(65280 & DataArray[1]);
							ia[1] >>= 8;
							ia[1] |= (ushort)((DataArray[1] & 255) << 8);
							break;
						default:
							ia[0] = DataArray[0];
							ia[1] = DataArray[1];
							break;
					}
					//Вырезание первых двух слов и Передача остатка массива дальше
					if (DataArray.Length > 2)
					{
						exbuff = new ushort[DataArray.Length - 2];
						for (int i = 2; i < DataArray.Length; i++)
						{
							exbuff[i - 2] = DataArray[i];
						}
					}
				}
				// Value is set through its property, so the usual change logic runs: Direction,
				// PVIValue, DiskrValue and Value_new all update.
				switch (MdParTyp)
				{
					#region Выбор формата данных
					case 0: //Целочисленное двоичное.
						Value = u1;
						State = 0;
						LineState = 0;
						break;
					case 1: //Целочисленное беззнаковое.
						uint uip;
						ushort* puip;
						uip = 0;
						puip = (ushort*)&uip;
						*puip = ia[1];
						puip += 1;
						*puip = ia[0];
						Value = uip;
						State = 0;
						LineState = 0;
						break;
					case 2: //Целочисленное со знаком.
						int iip;
						ushort* piip;
						iip = 0;
						piip = (ushort*)&iip;
						*piip = ia[1];
						piip += 1;
						*piip = ia[0];
						Value = iip;
						State = 0;
						LineState = 0;
						break;
					case 3: //Floating Point IEEE 754.
						if (DataArray.Length > 1)
						{
							float iif;
							ushort* piif;
							iif = 0;
							piif = (ushort*)&iif;
							*piif = ia[1];
							piif += 1;
							*piif = ia[0];
							Value = iif;
							State = 0;
							LineState = 0;
						}
						break;
					case 4: //Discrete [Coil, Status]. 1 bit
						if (DataArray.Length > 0)
						{
							// Bits are numbered from 1: MdBitPos 3 tests mask 0x0004, and any set
							// bit gives Value 1.
							ushort bit = (ushort)(1 << (MdBitPos - 1));
							double dat;
							dat = (ushort)(u1 & bit);
							if (dat > 0) Value = 1;
							else Value = 0;
							State = 0;
							LineState = 0;
						}
						break;
					#endregion
				}
				return exbuff;
			}

			/// <summary>
			/// Функция вызова обновления состояния КДВ-В1 выходов типа Реле. Каждый тик программы.
			/// </summary>
			public void RefreshRelayState()
			{
				// Relays evaluate Func, turn the result into 0 or 1, shift it into MajorSelect
				// and, when Major is above 0, output 1 only if at least Major+1 of the last
				// 2×Major results were 1. A Func error sets State to LastErrorCode once, with
				// severity 1 below code 100 and 3 otherwise, and forces Value to 0. Current
				// outputs on boards other than Type 79 take the Func result as their Value.
				byte i = 0;
				byte i1 = 0;

				double d;
				bool DynErr;
				int j;

				if (Type == 2)
				{
					lock (this)
					{
						d = Func.GetFuncResult(out DynErr);
						if (DynErr)
						{
							if (State != Func.LastErrorCode)
							{
								State = Func.LastErrorCode;
								if (State < 100) j = 1;
								else j = 3;
								Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->" + Func.LastError, j));
								Value = 0;
							}
							return;
						}
					}
					// The newest decision goes into bit 0, and older ones move up one place per
					// call.
					if (d <= 0) { MajorSelect <<= 1; d = 0; }
					else
					{
						MajorSelect <<= 1;
						MajorSelect |= 1;
						d = 1;
					}
					lock (this)
					{
						// With Major 0 the current decision is used directly, with no majority
						// filtering.
						if (Major > 0)
						{
							i = 0;
							i1 = 1;
							for (j = 0; j < Major << 1; j++)
							{
								if ((MajorSelect & i1) > 0) i++;
								i1 <<= 1;
							}
							// For Major 2 the last four bits are counted: ...1011 holds three
							// ones, which is at least 3, so the output is 1; ...1001 holds two, so
							// it is 0.
							if (i >= Major + 1) d = 1;
							else d = 0;
						}
						Value = d;
					}
				}
				// Type 79 boards are skipped because they produce their current output themselves.
				if (Type == 3 && ParentPeriferal.Type != 79)
				{
					lock (this)
					{
						d = Func.GetFuncResult(out DynErr);
						if (DynErr)
						{
							if (State != Func.LastErrorCode)
							{
								State = Func.LastErrorCode;
								if (State < 100) j = 1;
								else j = 3;
								Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->" + Func.LastError, j));
								// An error drives the output to -11111, which reaches PVIValue and
								// is clamped to the lower bound there.
								Value = -11111;
							}
							return;
						}
						Value = d;
					}
				}
			}

			/// <summary>
			/// Negative indices are ignored. The new input is registered in Func under "D" plus the
			/// new count, so the third input becomes "D3".
			/// </summary>
			public void AddData(int i, int j)
			{
				lock (this)
				{
					if (j < 0 || i < 0) return;
					Data.Add(new DPenClass(i, j, ParentPeriferal.ParentDevice));
					Data.TrimToSize();
					Func.AddParam("D" + Data.Count.ToString(), ((DPenClass)Data[Data.Count - 1]).GetNamesObject());
				}
			}
			/// <summary>
			/// Func drops the parameter first; the DPenClass is marked Deleted before it is taken
			/// out of Data.
			/// </summary>
			public void RemoveDataAt(int index)
			{
				lock (this)
				{
					Func.DelParam(index);
					if (index >= Data.Count) return;
					((DPenClass)Data[index]).Deleted = true;
					Data.RemoveAt(index);
				}
			}

			/// <summary>
			/// Reads name, number, type, expression and majority, then one of three blocks.
			/// Peripherals that are both external and Type 0 skip the 21 input and current lines
			/// and read the six MODBUS lines. Type 0 channels read the 18 input lines when ADCLoad
			/// is false. Type 3 channels skip 18 lines, read dPL, dPH and PVIType, skip the six
			/// MODBUS lines and read PVISrc. These offsets follow the fixed order of SaveSettings.
			/// </summary>
			public bool LoadSettings(bool ADCLoad)
			{
				// Если установлен ADCLoad он указывает, что канал только делается
				string a = "";
				StreamReader sr = null;

				int i = 0, j = 0;
				byte i1 = 0;
				byte i2 = 0;
				bool ret = true;

				// The channel folder sits under the peripheral's folder in "Channals" and is named
				// by the channel's Index.
				string prpath = Constants_Enums.PrjDir + ParentPeriferal.ParentDevice.PrjName + "\\Periferals\\" + ParentPeriferal.Index + "\\Channals\\" + Index;
				try
				{
					if (!Directory.Exists(prpath)) return false;
					if (!File.Exists(prpath + "\\Channal.rmt"))
					{
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл канала не найден. Загрузка настроек невозможна.", 0));
						return false;
					}
					//Загрузка настроек объекта "Наименования"
					sr = new StreamReader(prpath + "\\Channal.rmt");
					Set_Name(sr.ReadLine());
					Set_Number(sr.ReadLine());
					a = sr.ReadLine();
					i2 = StrToByte(a, out i1);
					if (i1 == 0) Set_Type(i2);
					Set_Calc(sr.ReadLine());
					a = sr.ReadLine();
					i2 = StrToByte(a, out i1);
					if (i1 == 0) Set_Major(i2);
					// Both conditions must hold; other MODBUS channels and board channels fall to
					// the Type checks below.
					if (this.ParentPeriferal.ExternalDevice && this.ParentPeriferal.Type == 0) // Читаем настройки MODBUS
					{
						// Skips typedat through PVIType, the 21 lines SaveSettings writes between
						// the header and the MODBUS block.
						for (i = 0; i < 21; i++)
						{
							a = sr.ReadLine();
						}
						a = sr.ReadLine();
						i2 = StrToByte(a, out i1);
						// The MdCmd property sets the format fields and Type first, so the lines
						// read after it override those defaults; it neither clamps nor regroups,
						// and the peripheral's RecalcModbusGroups call after loading does that.
						if (i1 == 0) this.MdCmd = i2;
						a = sr.ReadLine();
						i2 = StrToByte(a, out i1);
						// Assigned directly, so this value wins over the addressing that the MdCmd
						// setter chose.
						if (i1 == 0) this.MdAdrTyp = i2;
						Set_MdAddr(sr.ReadLine());
						a = sr.ReadLine();
						i2 = StrToByte(a, out i1);
						if (i1 == 0) Set_MdParTyp(i2);
						a = sr.ReadLine();
						i2 = StrToByte(a, out i1);
						if (i1 == 0) Set_MdBytePos(i2);
						Set_MdBitPos(sr.ReadLine());
					}
					else if (Type == 0)
					{
						// When ADCLoad is set, these values come from the board later through
						// GetParamsFromADC, not from the file.
						if (!ADCLoad)
						{
							//Загрузка настроек объекта "Входы/выходы"
							a = sr.ReadLine();
							i2 = StrToByte(a, out i1);
							if (i1 == 0) Set_typedat(i2);
							a = sr.ReadLine();
							i2 = StrToByte(a, out i1);
							if (i1 == 0) Set_Sxema(i2);
							Set_Usr(sr.ReadLine());
							Set_R0(sr.ReadLine());
							Set_Rprov(sr.ReadLine());
							Set_CorrPointMax(sr.ReadLine());
							Set_CorrPointMin(sr.ReadLine());
							a = sr.ReadLine();
							i2 = StrToByte(a, out i1);
							if (i1 == 0) Set_CorrEnable(i2);
							Set_Corr0(sr.ReadLine());
							Set_CorrDiap(sr.ReadLine());
							Set_DiapMax(sr.ReadLine());
							Set_DiapMin(sr.ReadLine());
							Set_CutLow(sr.ReadLine());
							Set_CutHi(sr.ReadLine());
							a = sr.ReadLine();
							i2 = StrToByte(a, out i1);
							if (i1 == 0) Set_typecomp(i2);
							Set_Pcomp0(sr.ReadLine());
							a = sr.ReadLine();
							i2 = StrToByte(a, out i1);
							if (i1 == 0) Set_KvKor(i2);
							a = sr.ReadLine();
							i2 = StrToByte(a, out i1);
							if (i1 == 0) Set_LinKvKor(i2);
						}
					}
					else if (Type == 3)
					{
						// Skips the first 18 of the 21 input and current lines; dPL, dPH and
						// PVIType are the last three.
						for (i = 0; i < 18; i++)
						{
							a = sr.ReadLine();
						}
						Set_dPL(sr.ReadLine());
						Set_dPH(sr.ReadLine());
						a = sr.ReadLine();
						i2 = StrToByte(a, out i1);
						if (i1 == 0) Set_PVIType(i2);
						//Загрузка настроек объекта "ПВИ-4"
						for (j = 0; j < 6; j++)
						{
							a = sr.ReadLine();
						}
						a = sr.ReadLine();
						i2 = StrToByte(a, out i1);
						if (i1 == 0) Set_PVISrc(i2);
					}
				}
				catch (Exception e)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров канала " + Name + "." + e.Message, 0));
					ret = false;
				}
				finally
				{
					if (sr != null) sr.Close();
				}
				return ret;
			}
			/// <summary>
			/// Clears Data and Func's parameters, then, for relay and current-output channels,
			/// loads DPenData subfolders in numeric order and registers each as D1, D2 and so on.
			/// Matching looks for names "0" up to the folder count minus one, so a set such as {0,
			/// 2} loads only "0". Errors become one event.
			/// </summary>
			public void LoadData()
			{
				byte Count = 0;
				byte i = 0;
				int inD = 0;
				string[] ds;
				int _j;

				string prpath = Constants_Enums.PrjDir + ParentPeriferal.ParentDevice.PrjName + "\\Periferals\\" + ParentPeriferal.Index + "\\Channals\\" + Index;
				try
				{
					//Загрузка дискретных параметров
					if (!Directory.Exists(prpath)) return;
					Data.Clear();
					Func.ClrParam();
					if (Type == 2 || Type == 3)
					{
						if (Directory.Exists(prpath + "\\DPenData"))
						{
							ds = Directory.GetDirectories(prpath + "\\DPenData");
							Count = (byte)ds.Length;
							lock (Data.SyncRoot)
							{
								if (Count > 0)
								{
									for (_j = 0; _j < Count; _j++)
									{
										inD = ds[_j].LastIndexOf(Path.DirectorySeparatorChar);
										if (ds[_j].Length > inD + 1) ds[_j] = ds[_j].Substring(inD + 1);
									}
									// The outer loop runs over the expected names 0, 1, 2 and so
									// on, so Data order follows the folder numbers and not the
									// order of the directory listing.
									for (; i < Count; i++)
									{
										for (_j = 0; _j < Count; _j++)
										{
											if (i.ToString() == ds[_j])
											{
												Data.Add(new DPenClass(ParentPeriferal.ParentDevice));
												((DPenClass)Data[Data.Count - 1]).LoadSettings(prpath + "\\DPenData\\" + ds[_j]);
												Func.AddParam("D" + Data.Count.ToString(), ((DPenClass)Data[Data.Count - 1]).GetNamesObject());
												break;
											}
										}
									}
								}
							}
						}
					}
					Data.TrimToSize();
				}
				catch (Exception e)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. дискр. параметров выхода " + Name + "." + e.Message, 0));
				}
			}

			/// <summary>
			/// Removes this channel's folder with everything in it; a failure becomes an error
			/// event and is not thrown.
			/// </summary>
			public void DeleteSettings()
			{

				string p = Constants_Enums.PrjDir + ParentPeriferal.ParentDevice.PrjName + "\\Periferals\\" + ParentPeriferal.Index + "\\Channals\\" + Index;
				try
				{
					if (Directory.Exists(p)) Directory.Delete(p, true);
				}
				catch (Exception e)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удал. файла параметров устройства " + Name + "." + e.Message, 0));
				}
			}

			/// <summary>
			/// Writes every field whatever the Type is, in a fixed order: the five header lines, 21
			/// input and current lines, six MODBUS lines, then PVISrc. Relay and current-output
			/// channels also rebuild DPenData: the old folder is deleted and each input is written
			/// to a folder named 0, 1, 2 and so on in Data order, which is the order LoadData reads
			/// back.
			/// </summary>
			public bool SaveSettings()
			{
				//пересчёт количества дискретных параметров и упорядочивание их нумерации
				byte Count = 0;
				StreamWriter swgr = null;


				string prpath = Constants_Enums.PrjDir + ParentPeriferal.ParentDevice.PrjName + "\\Periferals\\" + ParentPeriferal.Index + "\\Channals\\" + Index;
				bool ret = true;
				try
				{

					if (!Directory.Exists(prpath)) Directory.CreateDirectory(prpath);
					//Сохранение параметров объекта "Наименования"
					swgr = new StreamWriter(File.Create(prpath + "\\Channal.rmt"));
					swgr.WriteLine(Name);
					swgr.WriteLine(Number.ToString());
					swgr.WriteLine(Type.ToString());
					swgr.WriteLine(Calc);
					swgr.WriteLine(Major.ToString());

					//Сохранение параметров объекта "Входы/выходы"
					swgr.WriteLine(typedat.ToString());
					swgr.WriteLine(Sxema.ToString());
					swgr.WriteLine(Usr.ToString());
					swgr.WriteLine(R0.ToString());
					swgr.WriteLine(Rprov.ToString());
					swgr.WriteLine(CorrPointMax.ToString());
					swgr.WriteLine(CorrPointMin.ToString());
					swgr.WriteLine(CorrEnable.ToString());
					swgr.WriteLine(Corr0.ToString());
					swgr.WriteLine(CorrDiap.ToString());
					swgr.WriteLine(DiapMax.ToString());
					swgr.WriteLine(DiapMin.ToString());
					swgr.WriteLine(CutLow.ToString());
					swgr.WriteLine(CutHi.ToString());
					swgr.WriteLine(typecomp.ToString());
					swgr.WriteLine(Pcomp0.ToString());
					swgr.WriteLine(KvKor.ToString());
					swgr.WriteLine(LinKvKor.ToString());
					swgr.WriteLine(dPL.ToString());
					swgr.WriteLine(dPH.ToString());
					swgr.WriteLine(PVIType.ToString());
					//КДВ-В1
					swgr.WriteLine(MdCmd.ToString());
					swgr.WriteLine(MdAdrTyp.ToString());
					swgr.WriteLine(MdAddr.ToString());
					swgr.WriteLine(MdParTyp.ToString());
					swgr.WriteLine(MdBytePos.ToString());
					swgr.WriteLine(MdBitPos.ToString());
					//Сохранение параметров объекта "ПВИ-4"
					swgr.WriteLine(PVISrc.ToString());
					// Deleting the whole folder first means inputs removed since the last save
					// leave no stale numbered folders behind.
					if (Type == 2 || Type == 3)
					{
						prpath += "\\DPenData";
						if (Directory.Exists(prpath)) Directory.Delete(prpath, true);
						Directory.CreateDirectory(prpath);
						lock (Data.SyncRoot)
						{
							foreach (DPenClass Dp in Data)
							{
								Dp.SaveSettings(prpath + "\\" + Count.ToString());
								Count++;
							}
						}
					}
				}
				catch (Exception e)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров канала " + Name + "." + e.Message, 0));
					ret = false;
				}
				finally
				{
					if (swgr != null)
					{
						swgr.Flush();
						swgr.Close();
					}
				}
				return ret;
			}

			/// <summary>
			/// Copies the input settings through Dest's own setters, so each value is checked again
			/// and written to Dest's board. Numbers pass through ToString and are parsed again. The
			/// current-output, MODBUS and compensator-type settings are not copied.
			/// </summary>
			public void CopyTo(Channal_class Dest)
			{
				Dest.Set_typedat(typedat);
				Dest.Set_Sxema(Sxema);
				Dest.Set_Usr(Usr.ToString());
				Dest.Set_R0(R0.ToString());
				Dest.Set_Rprov(Rprov.ToString());
				Dest.Set_CorrPointMax(CorrPointMax.ToString());
				Dest.Set_CorrPointMin(CorrPointMin.ToString());
				Dest.Set_CorrEnable(CorrEnable);
				Dest.Set_Corr0(Corr0.ToString());
				Dest.Set_CorrDiap(CorrDiap.ToString());
				Dest.Set_DiapMax(DiapMax.ToString());
				Dest.Set_DiapMin(DiapMin.ToString());
				Dest.Set_CutLow(CutLow.ToString());
				Dest.Set_CutHi(CutHi.ToString());
				Dest.Set_Pcomp0(Pcomp0.ToString());
				Dest.Set_KvKor(KvKor);
				Dest.Set_LinKvKor(LinKvKor);
			}

			/// <summary>
			/// Name is built from the number, and the constructor does not clamp Type; AddChannal
			/// then overwrites the name and sets the parent links.
			/// </summary>
			public Channal_class(byte Number, byte Type)
			{
				Name = "Канал " + Number.ToString();
				this.Number = Number;
				this.Type = Type;
				Data.TrimToSize();
			}
		}

		/// <summary>
		/// One of the two PID regulators of a peripheral. Setters that talk to the board compare
		/// with the current value and write only on change, using channel "0&lt;Number&gt;" and
		/// codes starting with "DA". The fields with a digit suffix (rGi1 and the like) are only
		/// stored locally.
		/// </summary>
		public class PIDreg_class : NamesClass
		{
			public byte Number;
			public PeriferalsClass ParentPeriferal;
			/// <summary>
			/// Kept 1-based, with a default of 1, so text lookups use ChanPIDSrc[SrrG - 1].
			/// </summary>
			public byte SrrG = 1;
			public byte SrSt;
			public double rGSt;
			public byte rGi;
			public byte rGi1;
			public byte rGi2;
			public byte rGi3;
			public byte rGi4;
			public byte rGd;
			public byte rGd1;
			public byte rGd2;
			public byte rGd3;
			public byte rGd4;
			public byte rGHC;
			public byte rGtP;
			public double rGPr;
			public byte rGPE;
			public double rGti;
			public double rGtd;
			public double rHYS;
			public double rPOH = 10;
			public double rGtL;
			public double rGPd = 1;
			public byte prGA;
			public byte rGSS;

			/// <summary>
			/// Takes a 0-based table index, clamps it and adds 1 before comparing and sending, so
			/// index 0 is written and stored as 1.
			/// </summary>
			public unsafe void Set_SrrG(byte val)
			{
				if (val >= Constants_Enums.ChanPIDSrc.Length) val = (byte)(Constants_Enums.ChanPIDSrc.Length - 1);
				val++;

				if (val != SrrG)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "DA70", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи источника данных ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменён источник данных ПИД: " + Constants_Enums.ChanPIDSrc[SrrG - 1] + " >> " + Constants_Enums.ChanPIDSrc[val - 1], 0));
					SrrG = val;
				}
			}
			public byte Get_SrrG()
			{
				return SrrG;
			}
			public string Get_SSrrG()
			{
				return Constants_Enums.ChanPIDSrc[SrrG - 1];
			}

			/// <summary>
			/// Clamps to ChanPIDSrSt and writes one byte at "DA64" only when the value changes; the
			/// event shows the old and new table texts.
			/// </summary>
			public unsafe void Set_SrSt(byte val)
			{
				if (val >= Constants_Enums.ChanPIDSrSt.Length) val = (byte)(Constants_Enums.ChanPIDSrSt.Length - 1);

				if (val != SrSt)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "DA64", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи источника уставки ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(ParentPeriferal.Name + "." + Name + "->Изменён источник уставки ПИД: " + Constants_Enums.ChanPIDSrSt[this.SrSt] + " >> " + Constants_Enums.ChanPIDSrSt[val], 0));
					SrSt = val;
				}
			}
			public byte Get_SrSt()
			{
				return SrSt;
			}
			public string Get_SSrSt()
			{
				return Constants_Enums.ChanPIDSrSt[SrSt];
			}
			public unsafe void Set_rGSt(string val)
			{
				byte Ferr;
				float fval = 0;
				double d = 0;
				d = StrToFloat(val, out Ferr);
				if (d <= 9999.99 && d >= -9999.99 && Ferr == 0)
				{
					fval = (float)d;
					lock (this)
					{
						string CommCode;
						CommCode = "DA66";
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи уставки регулирования. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGSt = d;
				}
			}
			public string Get_SrGSt()
			{
				return Math.Round(rGSt, 4).ToString();
			}

			/// <summary>
			/// Values of 16 and above become 0; a changed value is written at "DA71" and stored
			/// only after success.
			/// </summary>
			public unsafe void Set_rGi(byte val)
			{
				if (val >= 16) val = 0;
				if (val != rGi)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "DA71", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи управляющих реле ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGi = val;
				}
			}
			public byte Get_rGi()
			{
				return rGi;
			}

			/// <summary>
			/// These switches are only stored locally; their text getters index OnOff directly.
			/// </summary>
			public void Set_rGi1(byte val)
			{
				rGi1 = val;
			}
			public byte Get_rGi1()
			{
				return rGi1;
			}
			public string Get_SrGi1()
			{
				return Constants_Enums.OnOff[rGi1];
			}

			public void Set_rGi2(byte val)
			{
				rGi2 = val;
			}
			public byte Get_rGi2()
			{
				return rGi2;
			}
			public string Get_SrGi2()
			{
				return Constants_Enums.OnOff[rGi2];
			}

			public void Set_rGi3(byte val)
			{
				rGi3 = val;
			}
			public byte Get_rGi3()
			{
				return rGi3;
			}
			public string Get_SrGi3()
			{
				return Constants_Enums.OnOff[rGi3];
			}

			public void Set_rGi4(byte val)
			{
				rGi4 = val;
			}
			public byte Get_rGi4()
			{
				return rGi4;
			}
			public string Get_SrGi4()
			{
				return Constants_Enums.OnOff[rGi4];
			}
			public unsafe void Set_rGd(byte val)
			{
				if (val >= 16) val = 0;
				if (val != rGd)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "DA78", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи управляющих реле ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGd = val;
				}
			}
			public byte Get_rGd()
			{
				return rGd;
			}

			public void Set_rGd1(byte val)
			{
				rGd1 = val;
			}
			public byte Get_rGd1()
			{
				return rGd1;
			}
			public string Get_SrGd1()
			{
				return Constants_Enums.OnOff[rGd1];
			}

			public void Set_rGd2(byte val)
			{
				rGd2 = val;
			}
			public byte Get_rGd2()
			{
				return rGd2;
			}
			public string Get_SrGd2()
			{
				return Constants_Enums.OnOff[rGd2];
			}

			public void Set_rGd3(byte val)
			{
				rGd3 = val;
			}
			public byte Get_rGd3()
			{
				return rGd3;
			}
			public string Get_SrGd3()
			{
				return Constants_Enums.OnOff[rGd3];
			}

			public void Set_rGd4(byte val)
			{
				rGd4 = val;
			}
			public byte Get_rGd4()
			{
				return rGd4;
			}
			public string Get_SrGd4()
			{
				return Constants_Enums.OnOff[rGd4];
			}

			public unsafe void Set_rGHC(byte val)
			{
				if (val >= Constants_Enums.ChanPIDrGHC.Length) val = (byte)(Constants_Enums.ChanPIDrGHC.Length - 1);

				if (val != rGHC)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "DA75", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи направления работы ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGHC = val;
				}
			}
			public byte Get_rGHC()
			{
				return rGHC;
			}
			public string Get_SrGHC()
			{
				return Constants_Enums.ChanPIDrGHC[rGHC];
			}

			public unsafe void Set_rGtP(byte val)
			{
				if (val >= Constants_Enums.ChanPIDrGtP.Length) val = (byte)(Constants_Enums.ChanPIDrGtP.Length - 1);

				if (val != rGtP)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "DA79", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи направления работы ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGtP = val;
				}
			}
			public byte Get_rGtP()
			{
				return rGtP;
			}
			public string Get_SrGtP()
			{
				return Constants_Enums.ChanPIDrGtP[rGtP];
			}
			/// <summary>
			/// Accepts 0 to 999.99 and sends a float at "DA67"; rGA's setter reads the same
			/// parameter back when autotuning ends.
			/// </summary>
			public unsafe void Set_rGPr(string val)
			{
				byte Ferr;
				float fval = 0;
				double d = 0;
				d = StrToFloat(val, out Ferr);
				if (d <= 999.99 && d >= 0 && Ferr == 0)
				{
					fval = (float)d;
					lock (this)
					{
						string CommCode;
						CommCode = "DA67";
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи коэф. пропорц. ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGPr = d;
				}
			}
			public string Get_SrGPr()
			{
				return Math.Round(rGPr, 4).ToString();
			}

			public unsafe void Set_rGPE(byte val)
			{
				if (val >= Constants_Enums.YesNo.Length) val = (byte)(Constants_Enums.YesNo.Length - 1);

				if (val != rGPE)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "DA72", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи учитывать Кп ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGPE = val;
				}
			}
			public byte Get_rGPE()
			{
				return rGPE;
			}
			public string Get_SrGPE()
			{
				return Constants_Enums.YesNo[rGPE];
			}

			/// <summary>
			/// Accepts 0 to 9999 and sends a float at "DA68"; rGA's setter reads it back after
			/// autotuning.
			/// </summary>
			public unsafe void Set_rGti(string val)
			{
				byte Ferr;
				float fval = 0;
				double d = 0;
				d = StrToFloat(val, out Ferr);
				if (d <= 9999 && d >= 0 && Ferr == 0)
				{
					fval = (float)d;
					lock (this)
					{
						string CommCode;
						CommCode = "DA68";
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи времени интегрирования ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGti = d;
				}
			}

			public string Get_SrGti()
			{
				return Math.Round(rGti, 4).ToString();
			}

			/// <summary>
			/// Accepts 0 to 9999 and sends a float at "DA69"; rGA's setter reads it back after
			/// autotuning.
			/// </summary>
			public unsafe void Set_rGtd(string val)
			{
				byte Ferr;
				float fval = 0;
				double d = 0;
				d = StrToFloat(val, out Ferr);
				if (d <= 9999 && d >= 0 && Ferr == 0)
				{
					fval = (float)d;
					lock (this)
					{
						string CommCode;
						CommCode = "DA69";
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи времени интегрирования ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGtd = d;
				}
			}

			public string Get_SrGtd()
			{
				return Math.Round(rGtd, 4).ToString();
			}

			/// <summary>
			/// Accepts 0 to 9999 and sends a float at "DA6B".
			/// </summary>
			public unsafe void Set_rHYS(string val)
			{
				byte Ferr;
				float fval = 0;
				double d = 0;
				d = StrToFloat(val, out Ferr);
				if (d <= 9999 && d >= 0 && Ferr == 0)
				{
					fval = (float)d;
					lock (this)
					{
						string CommCode;
						CommCode = "DA6B";
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи зоны нечувствительности ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rHYS = d;
				}
			}
			public string Get_SrHYS()
			{
				return Math.Round(rHYS, 4).ToString();
			}

			/// <summary>
			/// Accepts 0 to 100 and sends a float at "DA6A"; the default of 10 stays until it is
			/// set or read.
			/// </summary>
			public unsafe void Set_rPOH(string val)
			{
				byte Ferr;
				float fval = 0;
				double d = 0;
				d = StrToFloat(val, out Ferr);
				if (d <= 100 && d >= 0 && Ferr == 0)
				{
					fval = (float)d;
					lock (this)
					{
						string CommCode;
						CommCode = "DA6A";
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&fval, 4))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи максимальной мощности ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rPOH = d;
				}
			}
			public string Get_SrPOH()
			{
				return Math.Round(rPOH, 4).ToString();
			}

			/// <summary>
			/// The board takes whole tenths as a 2-byte value, so the text is multiplied by ten and
			/// floored: "2.57" gives 25, which is sent and stored as 2.5. The limit of 5000 tenths
			/// caps it at 500.0.
			/// </summary>
			public unsafe void Set_rGtL(string val)
			{
				byte Ferr;
				int r = 0;
				double d = 0;
				d = StrToFloat(val, out Ferr);
				// Flooring happens before the range check, so inputs from 0 up to 500.09 all pass.
				r = (int)Math.Floor(d * 10);
				if (Ferr == 0 && r <= 5000 && r >= 0)
				{
					lock (this)
					{
						string CommCode;
						CommCode = "DA6F";
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&r, 2))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи мин. времени перекл. ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGtL = (double)r / 10;
				}
			}
			public string Get_SrGtL()
			{
				return rGtL.ToString();
			}

			/// <summary>
			/// Accepts whole numbers 0 to 1000 and sends the first 2 bytes of the int at "DA6E".
			/// </summary>
			public unsafe void Set_rGPd(string val)
			{
				byte Ferr;
				int r = 0;
				r = StrToInt(val, out Ferr);
				if (Ferr == 0 && r <= 1000 && r >= 0)
				{
					lock (this)
					{
						string CommCode;
						CommCode = "DA6E";
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), CommCode, (byte*)&r, 2))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка записи период ШИМ ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGPd = r;
				}
			}
			public string Get_SrGPd()
			{
				return Math.Round(rGPd, 0).ToString();
			}

			/// <summary>
			/// The setter acts only on change. When the value becomes 0, Kp, Ti and Td are read
			/// back from the board into the fields directly, bypassing their setters, so nothing is
			/// written back. Failed Kp or Ti reads are reported and skipped.
			/// </summary>
			public byte rGA
			{
				get
				{
					return prGA;
				}
				set
				{
					if (prGA != value)
					{
						prGA = value;
						if (prGA == 0) //если было запущено автонастройка прекратилась то спрашиваем у платы ПИД значения Кп Ти Тд контура
						{
							#region
							byte sr = 0;
							double dat = 0;
							if (!General_thread.ReadParameters(":" + ParentPeriferal.Address + ";37;0" + Number.ToString() + "DA67;", ref sr, ref dat)) ParentDevice.SendError("Ошибка чтения Кп платы ПИД [" + ParentPeriferal.Address + "]");
							else rGPr = dat;
							if (!General_thread.ReadParameters(":" + ParentPeriferal.Address + ";37;0" + Number.ToString() + "DA68;", ref sr, ref dat)) ParentDevice.SendError("Ошибка чтения Ти платы ПИД [" + ParentPeriferal.Address + "]");
							else rGti = dat;
							// A failed Td read reports and returns, leaving rGtd unchanged.
							if (!General_thread.ReadParameters(":" + ParentPeriferal.Address + ";37;0" + Number.ToString() + "DA69;", ref sr, ref dat)) { ParentDevice.SendError("Ошибка чтения Тд платы ПИД [" + ParentPeriferal.Address + "]"); return; }
							rGtd = dat;
							#endregion
						}
					}
				}
			}
			/// <summary>
			/// Clamps to OnOff, writes "DAC7" and then assigns through the rGA property, so setting
			/// 0 also triggers the read-back there.
			/// </summary>
			public unsafe void Set_rGA(byte val)
			{
				if (val >= Constants_Enums.OnOff.Length) val = (byte)(Constants_Enums.OnOff.Length - 1);

				if (val != rGA)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "DAC7", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка запуска автонастройки ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGA = val;
				}
			}
			public byte Get_rGA()
			{
				return rGA;
			}
			public string Get_SrGA()
			{
				return Constants_Enums.OnOff[rGA];
			}

			/// <summary>
			/// Clamps to OnOff and writes "DA65" only when the value changes; the peripheral's
			/// LoadSettings always calls this with 0.
			/// </summary>
			public unsafe void Set_rGSS(byte val)
			{
				if (val >= Constants_Enums.OnOff.Length) val = (byte)(Constants_Enums.OnOff.Length - 1);

				if (val != rGSS)
				{
					lock (this)
					{
						if (!ParentPeriferal.SetParamToADC("0" + Number.ToString(), "DA65", &val, 1))
						{
							Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(ParentPeriferal.Name + "." + Name + "->Ошибка запуска ПИД. Проверьте наличие платы в слоте" + ParentPeriferal.Address.ToString() + ".", 1));
							return;
						}
					}
					rGSS = val;
				}
			}
			public byte Get_rGSS()
			{
				return rGSS;
			}
			public string Get_SrGSS()
			{
				return Constants_Enums.OnOff[rGSS];
			}

			/// <summary>
			/// Name comes from the number; the PeriferalsClass constructor creates regulators 1 and
			/// 2.
			/// </summary>
			public PIDreg_class(PeriferalsClass ParentPeriferal, byte Number)
			{
				Name = "Регулятор " + Number.ToString();
				this.Number = Number;
				this.ParentPeriferal = ParentPeriferal;
			}
		}
	}
}
