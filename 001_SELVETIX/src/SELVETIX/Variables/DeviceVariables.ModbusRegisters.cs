/*
 * Answers Modbus TCP requests by reading or changing the device's configuration and values, all
 * inside one method, ModbusTcpAnswer. The function code picks a handler. Two handlers pack relay
 * or input channel states into bits. One register read fills a byte buffer and jumps to a shared
 * reply builder. Another returns pen values as floats. The register write ends in a shared echo
 * reply. Class state links successive requests: MDPointer picks which table the high address byte
 * indexes, ChanPointer and PenPointer pick a sub-item, and MODBUS_AccessDenied blocks writes until
 * a login succeeds. Every error, including any exception thrown inside, becomes a reply from
 * SetMODBUSerror.
 */
using System;
using System.Collections;
using SELVETIX;

namespace SELVETIX.Variables {
	public partial class DeviceVariables : NamesClass {	
		/// <summary>
		/// Takes a whole Modbus TCP frame. Bytes 0-5 are the MBAP header, byte 6 is the unit id and
		/// byte 7 is the function code. For every supported function, bytes 8-9 hold the start
		/// address and bytes 10-11 the count, both big-endian. Returns a complete reply frame.
		/// Replies copy request bytes 0-4 and 6-7, so the transaction id, protocol id and unit id
		/// echo back unchanged. The method is unsafe because floats are split into and rebuilt from
		/// bytes through pointers.
		/// </summary>
		public unsafe byte[] ModbusTcpAnswer(byte[] Data) {
			// tmp2 later holds the low byte of the start address. For register reads and writes
			// that low byte selects the field inside one item, while the high byte selects the
			// item itself.
			byte func=Data[7], tmp2=0;
			byte[] ans, ans2, ans3, im;
			// R0 is the start address for functions 0x01, 0x02 and 0x04, but only its high byte
			// for 0x03 and 0x10. R1 is the bit or register count. length is the full 16-bit start
			// address for 0x03 and 0x10.
			ushort R1=0, R0=0, length=0;
			// cnt is the number of data bytes in a register reply or write payload. As a byte it
			// holds up to 255, which is enough for the 127-register limit (254 bytes).
			byte cnt=0;
			byte tmpb;
			byte tmp;
			// cos receives each float decoded from a write payload before it is handed on as a
			// string.
			float cos=0;
			string s="";
			// k, k2, k3 and k4 drive the bit packing of functions 0x01 and 0x02. They hold the
			// output byte index, the bit within that byte, the channel position and the number of
			// bits emitted so far.
			int k=0, k2=0, k3=0, k4=0;

			// The try covers the whole dispatch. Any exception, such as an index past the end of a
			// buffer or a failed cast, becomes exception code 0x04 in the catch at the end instead
			// of reaching the caller.
			try {
				switch (func) {
					// Read coils. Returns R1 relay states starting at channel position R0, packed
					// eight per byte with the first requested channel in bit 0.
					case 0x01://разряд разарешения выдачи дискретных выходов PLC (0x00001-0x09999)
						// Bytes 8-11 must be present; a shorter frame gets exception 0x03.
						if (Data.Length>11) {
							R0=Data[8];
							R0=(ushort)((R0<<8)|Data[9]);
							R1=Data[10];
							R1=(ushort)((R1<<8)|Data[11]);
							int all_my_relay=0;
							// The address check below is bounded by the sum of RelayCount over all
							// peripherals.
							foreach (PeriferalsClass per in Periferals) {//поиск количества реле.
								all_my_relay+=per.RelayCount;
							}
							// Rounds the bit count up to whole bytes, so R1 = 10 gives 2 bytes and
							// R1 = 8 gives 1.
							byte relcount=(byte)Math.Ceiling((double)R1/8);
							// A range ending past the last relay is refused; e.g. with 8 relays,
							// R0 = 6 and R1 = 4 give 10 > 8.
							if (R0+R1>all_my_relay) {
								// Exception 0x02 is the Modbus illegal-data-address code; 0x03,
								// used for short frames, is illegal data value.
								return SetMODBUSerror(Data,0x02);
							}
							// Channels of Type 2 are collected in peripheral order, then in
							// channel order. A channel's position in this list is the coil address
							// that R0 counts from.
							ArrayList Ar_Channal_rel=new ArrayList();
							foreach (PeriferalsClass per in Periferals) {
								foreach (PeriferalsClass.Channal_class ch in per.Channal) {
									if (ch.Type == 2) {
										Ar_Channal_rel.Add(ch);
									}
								}
							}
							// The reply is 9 header bytes plus relcount data bytes. A new array
							// starts zeroed, so bits for zero-valued channels need no clearing.
							ans=new byte[9+relcount];
							for (int i=0; i<5; i++) {
								ans[i]=Data[i];
							}
							// ans[5] is the low byte of the MBAP length: unit id, function code
							// and byte count (3) plus the data bytes. ans[4] keeps the value
							// copied from the request.
							ans[5]=(byte)(3+relcount);
							ans[6]=Data[6];
							ans[7]=Data[7];
							ans[8]=relcount;
							k=0;
							k2=0;
							k3=0;
							k4=0;
							// Worked example with R0 = 3 and R1 = 10. Positions 0-2 are skipped,
							// positions 3-10 go to bits 0-7 of ans[9] and positions 11-12 go to
							// bits 0-1 of ans[10]. The method returns once k4 reaches 10.
							foreach (PeriferalsClass.Channal_class ch in Ar_Channal_rel) {
								// Channels before the start address only advance k3.
								if (k3>=R0) {
									k4++;
									// OR-ing in a zero leaves the bit clear, so only nonzero
									// channel values set a bit.
									if ((ch as PeriferalsClass.Channal_class).Value==0) {
										ans[9+k]|=(byte)(0<<k2);
									} else {
										ans[9+k]|=(byte)(1<<k2);
									}
									// Returns as soon as R1 bits are written, so channels after
									// the range are never read.
									if (k4>=R1) {
										return ans;
									}
									k2++;
									// After bit 7 the next byte starts. Returning when k reaches
									// relcount keeps every write inside the reply array.
									if (k2>=8) {
										k2=0;
										k++;
										if (k >= relcount) {
											return ans;
										}
									}
								}
								k3++;
							}
							// Reached when the channel list runs out before R1 bits were packed;
							// the remaining bits stay zero.
							return ans;
						} else {
							return SetMODBUSerror(Data,0x03);
						}
					// Read discrete inputs. Uses the same packing as function 0x01, but over
					// channels of Type 1 and bounded by the sum of DInCount.
					case 0x02://разряд разрешения ввода дискретных входов PLC(0x10001 - 0x19999)
						if (Data.Length>11) {
							R0=Data[8];
							R0=(ushort)((R0<<8)|Data[9]);
							R1=Data[10];
							R1=(ushort)((R1<<8)|Data[11]);
							int all_my_inputs=0;
							foreach (PeriferalsClass per in Periferals) {//поиск количества входов.
								all_my_inputs+=per.DInCount;
							}
							byte incount=(byte)Math.Ceiling((double)R1/8);
							// A range past the last input gets exception 0x02.
							if (R0+R1>all_my_inputs) {
								return SetMODBUSerror(Data,0x02);
							}
							ArrayList Ar_Channal_in=new ArrayList();
							foreach (PeriferalsClass per in Periferals) {
								foreach (PeriferalsClass.Channal_class ch in per.Channal) {
									if (ch.Type == 1) {
										Ar_Channal_in.Add(ch);
									}
								}
							}
							ans=new byte[9+incount];
							for (int i=0; i<5; i++) {
								ans[i]=Data[i];
							}
							ans[5]=(byte)(3+incount);
							ans[6]=Data[6];
							ans[7]=Data[7];
							ans[8]=incount;
							k=0;
							k2=0;
							k3=0;
							k4=0;
							// Example with R0 = 0 and R1 = 3, where the first three input values
							// are 1, 0 and 1: bits 0 and 2 are set, so the single data byte is
							// 0x05.
							foreach (PeriferalsClass.Channal_class ch in Ar_Channal_in) {
								if (k3>=R0) {
									k4++;
									if (ch.Value==0) {
										ans[9+k]|=(byte)(0<<k2);
									} else {
										ans[9+k]|=(byte)(1<<k2);
									}
									if (k4>=R1) {
										return ans;
									}
									k2++;
									if (k2>=8) {
										k2=0;
										k++;
										if (k >= incount) {
											return ans;
										}
									}
								}
								k3++;
							}
							return ans;
						} else {
							return SetMODBUSerror(Data,0x03);
						}
					// Read holding registers. The high address byte picks an item, with 0 meaning
					// the device block, and the low byte picks the field. Fields are written as
					// consecutive 2-byte registers into im until cnt bytes are filled.
					case 0x03://Регистры чтения/записи (0x40001 - 0x49999)
						if (Data.Length>11) {
							// length gets the full address, while R0 keeps just the high byte and
							// tmp2 the low byte. E.g. address 0x0305 gives R0 = 3 (item 3) and
							// tmp2 = 5 (field 5).
							length=R0=Data[8];
							tmp2=Data[9];
							length=(ushort)((length<<8)|tmp2);
							R1=Data[10];
							R1=(ushort)((R1<<8)|Data[11]);
							// 127 registers is the largest count whose 254 data bytes still fit in
							// cnt as a byte.
							if (R1>127) {
								return SetMODBUSerror(Data,0x03);//there must be between 1 and 127 registers
							}
							// cnt is the number of bytes to fill. im collects the data before it
							// is copied into the reply at the answer label.
							cnt=(byte)(R1*2);
							im=new byte[cnt];
							//информация о устройстве
							ushort iter=0;
							// High byte 0 selects device-level registers. These are addressed by
							// the whole address and do not depend on MDPointer.
							if (R0==0) {
								// Each case writes its register or registers, then jumps to the
								// next field with goto case. A read starting at any listed address
								// therefore runs on through the following fields until cnt bytes
								// are written, then jumps to answer.
								switch (length) {
									// Register 0 reads back MDPointer, the table selector that a
									// write to register 0 sets.
									case 0:
										im[iter]=0x00;
										iter++;
										im[iter]=MDPointer;
										iter++;
										if (iter>=cnt) {
											goto answer;
										}
										goto case 0x01;
									case 0x01://Name 20
										// Name fills 20 bytes (10 registers), padded with zeros.
										// Characters beyond the 20th are not sent.
										for (int i=0;i<20;i++) {
											if (i < Name.Length) {
												im[iter]=COM.CharToByte(Name[i]);
											} else im[iter]=0;
											iter++;
											// break only leaves the for loop. The check after the
											// loop is therefore needed to end the chain when the
											// buffer filled partway through the name.
											if (iter>=cnt) {
												break;
											}
										}
										if (iter>=cnt) {
											goto answer;
										}
										goto case 0x0B;
									// DevAddr and Type below each take one register, with the
									// value in the low byte and zero in the high byte.
									case 0x0B://DevAddr 1
										im[iter]=0;
										iter++;
										im[iter]=DevAddr;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0x0C;
									case 0x0C://Type 1
										im[iter]=0;//реервный параметр
										iter++;
										im[iter]=Type;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0x0D;
									case 0x0D://Time
										// The time field packs six bytes, one per field, with the
										// year as an offset from 2000. E.g. a clock at hour 14,
										// minute 7, second 9 sends 14, 7 and 9 as its last three
										// bytes. Each byte is followed by a fill check.
										DateTime now_time=Now_Time;
										im[iter]=(byte)(now_time.Year-2000);
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										im[iter]=(byte)now_time.Month;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										im[iter]=(byte)now_time.Day;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										im[iter]=(byte)now_time.Hour;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										im[iter]=(byte)now_time.Minute;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										im[iter]=(byte)now_time.Second;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0x13;
									case 0x13://разрешение захоронения
										byte EnableBiom;
										// The register reads 1 when LowMemory is set and 0
										// otherwise.
										if (LowMemory) {
											EnableBiom=0x01;
										} else {
											EnableBiom=0x00;
										}
										im[iter]=0;//реервный параметр
										iter++;
										im[iter]=EnableBiom;//разрешение захоронения
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0x33;
									// 0x33 through 0x88 report the sizes of the item tables in the
									// order MDPointer numbers them 1 to 6: peripherals, pens,
									// events, screens, users and reports. Each count is cast to
									// byte, so only its low 8 bits are sent.
									case 0x33:
										im[iter]=0;
										iter++;							
										im[iter]=(byte)Periferals.Count;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0x44;
									case 0x44:
										im[iter]=0;
										iter++;
										im[iter]=(byte)Pen.Count;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0x55;
									case 0x55:
										im[iter]=0;
										iter++;
										im[iter]=(byte)Event.Count;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0x66;
									case 0x66:
										im[iter]=0;
										iter++;
										im[iter]=(byte)Screen.Count;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0x77;
									case 0x77:
										im[iter]=0;
										iter++;
										im[iter]=(byte)MainForm.MForm.AccessC.User.Count;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0x88;
									case 0x88:
										im[iter]=0;
										iter++;
										im[iter]=(byte)Report.Count;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0xD2;
									// The model register pair starts with two fixed 0x0D bytes,
									// followed by MODEL1 and MODEL2 from Constants_Enums.
									case 0xD2://Модель устройства
										im[iter]=0x0D;
										iter++;
										im[iter]=0x0D;//первый и второй байт, обязательно !!!
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										im[iter]=Constants_Enums.MODEL1;
										iter++;
										im[iter]=Constants_Enums.MODEL2;
										iter++;
										if (iter >= cnt) {
											goto answer;
										}
										goto case 0xD4;
									// This is the last field of the device chain: the bytes 'V',
									// 'R', '-' and then VER. cnt is cut to the number of bytes
									// written, so a read that asked for more registers gets a
									// shorter reply instead of trailing zeros.
									case 0xD4:
										im[iter]=0x56;//V
										iter++;
										im[iter]=0x52;//R
										iter++;
										im[iter]=0x2D;//-
										iter++;
										im[iter]=(byte)Constants_Enums.VER;
										iter++;
										cnt=(byte)iter;
										goto answer;
									// 0xED is reached only as a start address. It reports
									// ArhiveNETCopyEnable in one register and ends the reply
									// there.
									case 0xED:
										im[iter]=0;
										iter++;
										im[iter]=ArhiveNETCopyEnable;
										iter++;
										cnt=(byte)iter;
										goto answer;
									// Any other device-level start address is unmapped and gets
									// exception 0x02.
									default:
										return SetMODBUSerror(Data,0x02);
								}
							}
							//данные с устройства
							if (MDPointer>6) {
								MDPointer=6;
							}
							switch (MDPointer) {
								// MDPointer 0 gives device data at addresses 0x0400 and above.
								// These are matched on the full address, because R0 is nonzero
								// here.
								case 0:
									switch (length) {
										case	0x0400://type
											im[iter]=0x00;
											iter++;
											im[iter]=Type;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x401;
										case 0x0401://serial number
											// The serial number is the int that StrToInt returns
											// for ZavNumber, sent big-endian over two registers.
											// E.g. 77162 (0x00012D6A) goes out as 00 01 2D 6A.
											k=StrToInt(ZavNumber, out tmpb);
											im[iter]=(byte)(k>>24);
											iter++;
											im[iter]= (byte)(k>>16);
											iter++;
											if (iter>=cnt) {
												break;
											}
											im[iter]=(byte)(k>>8);
											iter++;
											im[iter]= (byte)k;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x403;
										case 0x0403://version
											im[iter]=0;
											iter++;
											im[iter]=(byte)Constants_Enums.VER;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x404;
										case 0x0404://version firmware R.V1.
											im[iter]=MainForm.RV1;
											iter++;
											im[iter]=MainForm.RV2;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x405;
										case 0x405://version firmware D.V1.
											im[iter]=0;
											iter++;
											im[iter]=MainForm.DV;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x406;
										case 0x406://version firmware M.V1.
											im[iter]=0;
											iter++;
											im[iter]=MainForm.MV;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x407;
										case 0x407://version firmware Y.V1.
											im[iter]=0;
											iter++;
											im[iter]=MainForm.YV;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x408;
										case 0x408://модбас адрес прибора
											im[iter]=0;
											iter++;
											im[iter]=DevAddr;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x409;
										// Sends the stored baud-rate index plus one. The write
										// side at 0x409 subtracts one, so reads and writes use the
										// same numbering.
										case 0x409://скорость внешнего устроойства
											im[iter]=0;
											iter++;
											im[iter]=(byte)(OutCOM_BaudRate+1);
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x40A;
										case 0x40A://четность внешнего устроойства
											im[iter]=0;
											iter++;
											im[iter]=OutCOM_Parity;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x40B;
										case 0x40B://протокол обмена внешнего устроойства
											im[iter]=0;
											iter++;
											// The protocol reads 0 for MODBUS and 1 for any other
											// protocol.
											if (OutCOM_Protocol==ProtocolType.MODBUS) im[iter]=0; else im[iter]=0x01;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x40E;
										// The text field takes 16 bytes (8 registers) from TEXT,
										// padded with zeros.
										case 0x40E://send text
											s=TEXT;
											for (int i=0;i<16;i++) {
												if (i < s.Length) {
													im[iter]=COM.CharToByte(s[i]);
												} else {
													im[iter]=0;
												}
												iter++;
												if (iter >= cnt) break;
											}
											if (iter>=cnt) {
												break;
											}
											goto case 0x416;
										// 0x416 to 0x41F all return zero registers. 0x41F ends the
										// chain and trims cnt to the bytes written.
										case 0x416:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x417;
										case 0x417:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x418;
										case 0x418:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x419;
										case 0x419:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x41A;
										case 0x41A:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x41B;
										case 0x41B:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x41C;
										case 0x41C:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x41D;
										case 0x41D:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x41E;
										case 0x41E:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x41F;
										case 0x41F:
											im[iter]=0;
											iter++;
											im[iter]=0;
											iter++;
											cnt=(byte)iter;
											break;
										// Addresses from 0x500 give live pen values. Each pen
										// takes three registers: a big-endian float followed by a
										// register whose low byte is the pen State.
										default:
											if (length >= 0x500) {
												length-=0x500;
											} else {
												return SetMODBUSerror(Data,0x02);
											}
											// The range check is in registers: offset plus R1 must
											// not pass Pen.Count * 3. E.g. with 4 pens, offset 6
											// with count 6 passes (12), and offset 6 with count 9
											// fails (15).
											if ((length+R1)<=Pen.Count*3) {
												// The starting pen is the register offset divided by
												// three. Integer division already floors, so offset
												// 7 gives pen 2. The loop then fills six bytes per
												// pen, starting at im[0].
												int tmp3=(int)(Math.Floor((double)(length/3)));
												for (int i=0;i<R1*2;i+=6) {
													float value=(float) ((Pen[tmp3] as PenClass).pValue);
													// The float's bytes are read in memory order and
													// stored reversed. On a little-endian host, im
													// therefore holds the most significant byte first.
													byte* vc=(byte*)&value;
													im[3+i]=*vc++;//LSB
													im[2+i]=*vc++;
													im[1+i]=*vc++;
													im[0+i]=*vc;//MSB
													im[4+i]=0;
													im[5+i]=(Pen[tmp3] as PenClass).State;
													tmp3++;
												}
											} else {
												return SetMODBUSerror(Data,0x02);
											}
											break;
									}
									break;
								// MDPointer 1: R0 is a 1-based peripheral number. R0 = 0 never
								// reaches this point, so Periferals[R0-1] is in range once this
								// check passes.
								case 1:
									if (R0 > Periferals.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									// With ChanPointer 0 the fields describe the peripheral
									// itself. Otherwise ChanPointer is a 1-based channel number
									// within the peripheral.
									if (ChanPointer==0) { //Информация о приборе
										switch (tmp2) {
											// Field 0 reads back ChanPointer, which a write to
											// field 0 sets.
											case 0x000:///channelpointer
												im[iter]=0;
												iter++;
												im[iter]=ChanPointer;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x001;
											case 0x001:////			Name[20]
												s=(Periferals[R0-1] as PeriferalsClass).Name;
												for (int i=0;i<20;i++) {
													if (i < s.Length) {
														im[iter]=COM.CharToByte(s[i]);
													} else {
														im[iter]=0;
													}
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x00b;
											case 0x00b:////		u08	Type;
												im[iter]=0;
												iter++;
												im[iter]=(byte)((Periferals[R0-1] as PeriferalsClass).Type);
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x00c;
											case 0x00c:////		u08	ADCount;
												im[iter]=0;
												iter++;
												im[iter]=(Periferals[R0-1] as PeriferalsClass).ADCCount;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x00d;
											case 0x00d:////		u08	DInCount;
												im[iter]=0;
												iter++;
												im[iter]=(Periferals[R0-1] as PeriferalsClass).DInCount;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x00e;
											case 0x00e:////		u08	RelayCount;
												im[iter]=0;
												iter++;
												im[iter]=(Periferals[R0-1] as PeriferalsClass).RelayCount;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x00f;
											case 0x00f:////		u08	PVICount;
												im[iter]=0;
												iter++;
												im[iter]=(Periferals[R0-1] as PeriferalsClass).PVICount;
												iter++;
												cnt=(byte)iter;
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									} else if (ChanPointer> (Periferals[R0-1] as PeriferalsClass).Channal.Count) {
										return SetMODBUSerror(Data,0x02);
									} else { //информация о канале
										// Channel fields come in two kinds. One-byte settings take
										// one register with the value in the low byte. Float
										// settings are turned into bytes by FloatToMass and copied
										// one by one, and the case addresses step two registers
										// across each float.
										switch (tmp2) {
											case 0x000:///channelpointer
												im[iter]=0;
												iter++;
												im[iter]=ChanPointer;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x001;
											case 0x001:////Name[20]
												s=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Name;
												for (int i=0;i<20;i++) {
													if (i < s.Length) {
														im[iter]=COM.CharToByte(s[i]);
													} else {
														im[iter]=0;
													}
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x00b;
											case 0x00b:////Type
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Type;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x00c;
											case 0x00c:////typedat
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).typedat;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x00d;
											case 0x00d:////Sxema
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Sxema;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x00e;
											case 0x00e:///Usr
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Usr;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x00f;
											case 0x00f:///R0
												// The inner break stops the copy when im fills; the
												// check that follows then ends the chain.
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).R0);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x011;
											case 0x011:///Rprov
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Rprov);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x013;
											case 0x013:///CorrPointMax
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).CorrPointMax);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x015;
											case 0x015:///CorrPointMin
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).CorrPointMin);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x017;
											case 0x017:///CorrEnable
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).CorrEnable;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x019;
											case 0x019:////Corr0
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Corr0);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x01B;
											case 0x01B:///CorrDiap
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).CorrDiap);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x01D;
											case 0x01D:///	DiapMax
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).DiapMax);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x01F;
											case 0x01F:///DiapMin
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).DiapMin);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter >= cnt) break;
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x021;
											case 0x021:///CutLow
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).CutLow);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x023;
											case 0x023:///CutHi
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).CutHi);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter >= cnt) break;
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x025;
											case 0x025:///typecomp
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).typecomp;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x026;
											case 0x026:///	Pcomp0
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Pcomp0);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x028;
											case 0x028://Команда квадраnСизации
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).KvKor;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x029;
											case 0x029://Команда линеаризации
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).LinKvKor;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x02A;
											// The Calc string takes 50 bytes (25 registers),
											// padded with zeros.
											case 0x02A://calc
												s=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Calc;
												for (int i=0;i<50;i++) {
													if (i < s.Length) {
														im[iter]=COM.CharToByte(s[i]);
													} else {
														im[iter]=0;
													}
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter >= cnt) {
													break;
												}
												goto case 0x05C;
											case 0x05C:///Major
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Major;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x05D;
											case 0x05D://dPL
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).dPL);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x05F;
											case 0x05F://dPH
												ans3=FloatToMass((float)(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).dPH);
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x061;
											case 0x061://PVIType 		
												im[iter]=0;
												iter++;
												im[iter]=(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).PVIType;
												iter++;
												if (iter>=cnt) {
													break;
												}
												// Ending on the last channel field trims cnt, so the
												// reply carries only the bytes that were written.
												cnt=(byte)(iter);
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									}
									break;
								// MDPointer 2: R0 is a 1-based pen number. PenPointer 0 reads the
								// pen itself, 1 to Ust.Count reads a setpoint, and higher values
								// read a trend.
								case 2:
									if (R0 > Pen.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									// In the pen branch, field 0 reads back PenPointer, which a
									// write to field 0 sets.
									if (PenPointer==0) {//Информация о приборе
										switch (tmp2) {
											case 0x0000:///channelpointer
												im[iter]=0;
												iter++;
												im[iter]=PenPointer;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x0001;
											case 0x0001:///Name[20]
												s=(Pen[R0-1] as PenClass).Name;
												for (int i=0;i<20;i++) {
													if (i < s.Length) {
														im[iter]=COM.CharToByte(s[i]);
													} else {
														im[iter]=0;
													}
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x000b;
											case 0x000b:///Razm
												im[iter]=0;
												iter++;
												im[iter]=(Pen[R0-1] as PenClass).Razm;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x000c;
											case 0x000c:///color
												im[iter]=0;
												iter++;
												im[iter]=(Pen[R0-1] as PenClass).color;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x000d;
											case 0x000d:///width
												im[iter]=0;
												iter++;
												// width is cast to byte, so only its low 8 bits are
												// sent.
												im[iter]=(byte)((Pen[R0-1] as PenClass).width);
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x000e;
											case 0x000e:///s = Calc;
												s=(Pen[R0-1] as PenClass).Calc;
												for (int i=0;i<50;i++) {
													if (i < s.Length) {
														im[iter]=COM.CharToByte(s[i]);
													} else {
														im[iter]=0;
													}
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x0040;
											case 0x0040:///zn
												im[iter]=0;
												iter++;
												im[iter]=(Pen[R0-1] as PenClass).zn;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x0041;
											case 0x0041:///MaxVal
												ans3=FloatToMass((float)((Pen[R0-1] as PenClass).MaxVal));
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter >= cnt) break;
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x0043;
											case 0x0043:///MinVal
												ans3=FloatToMass((float)((Pen[R0-1] as PenClass).MinVal));
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter >= cnt) break;
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x0045;
											case 0x0045:///GMode
												im[iter]=0;
												iter++;
												im[iter]=(Pen[R0-1] as PenClass).GMode;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x0046;
											case 0x0046:///ArchivationEnable
												im[iter]=0;
												iter++;
												im[iter]=(Pen[R0-1] as PenClass).ArchivationEnable;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x0047;
											case 0x0047:///Period
												// Period and PeriodF are sent as their total
												// seconds, converted to float.
												ans3=FloatToMass((float)((Pen[R0-1] as PenClass).Period.TotalSeconds));
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter >= cnt) break;
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x0049;
											case 0x0049:///PeriodF
												ans3=FloatToMass((float)((Pen[R0-1] as PenClass).PeriodF.TotalSeconds));
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter >= cnt) break;
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x004B;
											case 0x004B:///DataToDB
												im[iter]=0;
												iter++;
												im[iter]=(Pen[R0-1] as PenClass).DataToDB;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x004C;
											case 0x004C:///MaxVar
												ans3=FloatToMass((float)((Pen[R0-1] as PenClass).MaxVar));
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter >= cnt) break;
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x004E;
											case 0x004E:///MaxSkip
												im[iter]=0;
												iter++;
												im[iter]=(Pen[R0-1] as PenClass).MaxSkip;
												iter++;
												if (iter >= cnt) {
													break;
												}
												goto case 0x004F;
											case 0x004F:///UstCount
												im[iter]=0;
												iter++;
												// The setpoint and trend counts tell a client which
												// PenPointer values are valid. Setpoints are 1 to
												// Ust.Count, and the trends follow after them.
												im[iter]=(byte)((Pen[R0-1] as PenClass).Ust.Count);
												iter++;
												if (iter >= cnt) {
													break;
												}
												goto case 0x0050;
											case 0x0050:///TrendCount
												im[iter]=0;
												iter++;
												im[iter]=(byte)((Pen[R0-1] as PenClass).Trend.Count);
												iter++;
												cnt=(byte)(iter);
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									} else if (PenPointer>((Pen[R0 - 1] as PenClass).Ust.Count+(Pen[R0 - 1] as PenClass).Trend.Count)) {
										return SetMODBUSerror(Data,0x02);
									} else if (PenPointer<=((Pen[R0 - 1] as PenClass).Ust.Count)) { //информация о уставке в линии
										switch (tmp2) {
											case 0x0000:///PointPointer
												im[iter]=0;
												iter++;
												im[iter]=PenPointer;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x0001;
											case 0x0001:///Name[20]
												s=((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Name;
												for (int i=0;i<20;i++) {
													if (i < s.Length) {
														im[iter]=COM.CharToByte(s[i]);
													} else {
														im[iter]=0;
													}
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x000b;
											case 0x000b:///Event
												im[iter]=0;
												iter++;
												// The boolean Event goes out as 0 or 1 in the low
												// byte.
												if (((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Event) {
													tmp=1;
												} else {
													tmp=0;
												}
												im[iter]=tmp;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x000c;
											case 0x000c:///Value
												ans3=FloatToMass((float)(((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Value));
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter >= cnt) break;
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x000e;
											case 0x000e:///Gister
												ans3=FloatToMass((float)(((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Gister));
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter >= cnt) break;
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x0010;
											case 0x0010:///Type
												im[iter]=0;
												iter++;
												im[iter]=(((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Type);
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x0011;
											case 0x0011:///Major
												im[iter]=0;
												iter++;
												im[iter]=((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Major;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x0012;
											case 0x0012:///TimeOut
												im[iter]=0;
												iter++;
												im[iter]=(byte)(((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).TimeOut);
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x0013;
											case 0x0013:///Cost
												im[iter]=0;
												iter++;
												im[iter]=((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Cost;
												iter++;
												cnt=(byte)(iter);
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									} else { //информация о тренде в линии
										// k10 is the 1-based trend number. E.g. with 3 setpoints,
										// PenPointer 4 gives k10 = 1, the first trend.
										int k10=PenPointer-(byte)((Pen[R0 - 1] as PenClass).Ust.Count);
										switch(tmp2) {
											case 0x0000:///TrendPointer
												im[iter]=0;
												iter++;
												im[iter]=PenPointer;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x0001;
											case 0x0001:///Name[20]
												s=((Pen[R0 - 1] as PenClass).Trend[k10-1] as PenClass.TrendClass).Name;
												for (int i=0;i<20;i++) {
													if (i < s.Length) {
														im[iter]=COM.CharToByte(s[i]);
													} else {
														im[iter]=0;
													}
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x000b;
											case 0x000b:///Event
												im[iter]=0;
												iter++;
												if ((((Pen[R0 - 1] as PenClass).Trend[k10-1] as PenClass.TrendClass).Event)) {
													tmp=1;
												} else {
													tmp=0;
												}
												im[iter]=tmp;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x000c;
											case 0x000c:///Value
												ans3=FloatToMass((float)(((Pen[R0 - 1] as PenClass).Trend[k10-1] as PenClass.TrendClass).Value));
												for (int i=0;i<ans3.Length;i++) {
													im[iter]=ans3[i];
													iter++;
													if (iter>=cnt) {
														break;
													}
												}
												if (iter>=cnt) {
													break;
												}
												goto case 0x000e;
											case 0x000e:///Type
												im[iter]=0;
												iter++;
												im[iter]=((Pen[R0 - 1] as PenClass).Trend[k10-1] as PenClass.TrendClass).Type;
												iter++;
												if (iter>=cnt) {
													break;
												}
												goto case 0x000f;
											case 0x000f:///TimeTrend
												im[iter]=0;
												iter++;
												// TimeTrend is cast to byte, so only its low 8 bits
												// are sent.
												im[iter]=(byte)(((Pen[R0 - 1] as PenClass).Trend[k10-1] as PenClass.TrendClass).TimeTrend);
												iter++;
												cnt=(byte)(iter);
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									}
									break;
								// MDPointer 3 selects event R0. This chain has no field 0, because
								// no sub-pointer exists for events.
								case 3:
									if (R0 > Event.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									switch (tmp2) {
										case 0x0001:///Name[20]
											s=(Event[R0 - 1] as EventClass).Name;
											for (int i=0;i<20;i++) {
												if (i < s.Length) {
													im[iter]=COM.CharToByte(s[i]);
												} else {
													im[iter]=0;
												}
												iter++;
												if (iter>=cnt) {
													break;
												}
											}
											if (iter>=cnt) {
												break;
											}
											goto case 0x000b;
										case 0x000b:///Event
											im[iter]=0;
											iter++;
											if ((Event[R0 - 1] as EventClass).Event) {
												tmp=1;
											} else {
												tmp=0;
											}
											im[iter]=tmp;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x000c;
										case 0x000c:///Color
											im[iter]=0;
											iter++;
											im[iter]=(Event[R0 - 1] as EventClass).color;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x000d;
										case 0x000d:///Calc
											s=(Event[R0 - 1] as EventClass).Calc;
											for (int i=0;i<50;i++) {
												if (i < s.Length) {
													im[iter]=COM.CharToByte(s[i]);
												} else {
													im[iter]=0;
												}
												iter++;
												if (iter>=cnt) {
													break;
												}
											}
											// Calc is the last event field, so cnt is trimmed to
											// the bytes written.
											cnt=(byte)iter;
											break;
										default:
											return SetMODBUSerror(Data,0x02);
									}
									break;
								// MDPointer 4 selects screen R0. Fields 0x0E-0x1C come from its
								// Graphic part, 0x1D-0x21 from Gistogram and 0x22-0x25 from Table,
								// each one byte in a register's low byte.
								case 4:
									if (R0 > Screen.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									switch(tmp2) {
										case 0x0001:///Name[20]
											s=(Screen[R0 - 1] as ScreenClass).Name;
											for (int i=0;i<20;i++) {
												if (i < s.Length) {
													im[iter]=COM.CharToByte(s[i]);
												} else {
													im[iter]=0;
												}
												iter++;
												if (iter>=cnt) {
													break;
												}
											}
											if (iter>=cnt) {
												break;
											}
											goto case 0x000b;
										case 0x000b:///Align
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Align;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x000c;
										case 0x000c:///Type
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Type;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x000e;
										case 0x000e:///Graphic.Visible
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.Visible;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x000f;
										case 0x000f:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.PaperSpeed;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0010;
										case 0x0010:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.PaperColor;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0011;
										case 0x0011:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.GridEnable;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0012;
										case 0x0012:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.GridStep;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0013;
										case 0x0013:
											im[iter]=0;
											iter++;
											// The scale element count is cast to byte, so only its
											// low 8 bits are sent.
											im[iter]=(byte)((Screen[R0 - 1] as ScreenClass).Graphic.ShkalaNumElements);
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0014;
										case 0x0014:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.GridColor;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0015;
										case 0x0015:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.Scale;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0016;
										case 0x0016:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.UstEnable;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0017;
										case 0x0017:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.PerfEnable;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0018;
										case 0x0018:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.PenEnable;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0019;
										case 0x0019:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.TimeEnable;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x001A;
										case 0x001A:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.DateEnable;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x001B;
										case 0x001B:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.FontColor;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x001C;
										case 0x001C:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Graphic.DiskrEnable;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x001D;
										case 0x001D:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Gistogram.Visible;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x001E;
										case 0x001E:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Gistogram.PaperColor;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x001F;
										case 0x001F:
											im[iter]=0;
											iter++;
											im[iter]=(byte)((Screen[R0 - 1] as ScreenClass).Gistogram.ShkalaNumElements);
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0020;
										case 0x0020:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Gistogram.Scale;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0021;
										case 0x0021:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Gistogram.ShowTableRamka;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0022;
										case 0x0022:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Table.Visible;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0023;
										case 0x0023:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Table.PaperColor;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0024;
										case 0x0024:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Table.MaxMinEnable;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0025;
										case 0x0025:
											im[iter]=0;
											iter++;
											im[iter]=(Screen[R0 - 1] as ScreenClass).Table.HiLoEnable;
											iter++;
											if (iter>=cnt) {
												break;
											}
											cnt=(byte)(iter);
											break;
										default:
											return SetMODBUSerror(Data,0x02);
									}
									break;
								// MDPointer 5: only the user's name, at field 1, can be read.
								case 5:
									if (R0 >MainForm.MForm.AccessC.User.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									switch(tmp2) {
										case 0x0001:///Name[20]
											s=(MainForm.MForm.AccessC.User[R0 - 1] as Identify_User_class.UserClass).Name;
											for (int i=0;i<20;i++) {
												if (i < s.Length) {
													im[iter]=COM.CharToByte(s[i]);
												} else {
													im[iter]=0;
												}
												iter++;
												if (iter>=cnt) {
													break;
												}
											}
											// The name fills at most 20 bytes, and the reply is
											// trimmed to what was written.
											cnt=(byte)(iter);
											break;
										default:
											return SetMODBUSerror(Data,0x02);
									}
									break;
								// MDPointer 6 selects report R0. Razm and RazmInt take 20 bytes
								// each and Calc takes 50.
								case 6:
									if (R0 >Report.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									switch(tmp2) {
										case 0x0001:///Name[20]
											s=(Report[R0 - 1] as ReportClass).Name;
											for (int i=0;i<20;i++) {
												if (i < s.Length) {
													im[iter]=COM.CharToByte(s[i]);
												} else {
													im[iter]=0;
												}
												iter++;
												if (iter>=cnt) {
													break;
												}
											}
											if (iter>=cnt) {
												break;
											}
											goto case 0x000b;
										case 0x000b:///ReportState
											im[iter]=0;
											iter++;
											im[iter]=(Report[R0 - 1] as ReportClass).ReportState;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x000c;
										case 0x000c:///ReportType
											im[iter]=0;
											iter++;
											im[iter]=(Report[R0 - 1] as ReportClass).ReportType;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x000d;
										case 0x000d:///IntegrOn
											im[iter]=0;
											iter++;
											im[iter]=(Report[R0 - 1] as ReportClass).IntegrOn;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x000e;
										case 0x000e:///Calc[50]
											s=(Report[R0 - 1] as ReportClass).Calc;
											for (int i=0;i<50;i++) {
												if (i < s.Length) {
													im[iter]=COM.CharToByte(s[i]);
												} else {
													im[iter]=0;
												}
												iter++;
												if (iter>=cnt) {
													break;
												}
											}
											if (iter>=cnt) {
												break;
											}
											goto case 0x0040;
										case 0x0040:///IntegrNegFlow
											im[iter]=0;
											iter++;
											im[iter]=(Report[R0 - 1] as ReportClass).IntegrNegFlow;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0041;
										case 0x0041:///Razm[20]
											s=(Report[R0 - 1] as ReportClass).Razm;
											for (int i=0;i<20;i++) {
												if (i < s.Length) {
													im[iter]=COM.CharToByte(s[i]);
												} else {
													im[iter]=0;
												}
												iter++;
												if (iter>=cnt) {
													break;
												}
											}
											if (iter>=cnt) {
												break;
											}
											goto case 0x004b;
										case 0x004b:///TimeScale
											im[iter]=0;
											iter++;
											im[iter]=(Report[R0 - 1] as ReportClass).TimeScale;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x004c;
										case 0x004c:///RazmInt[20]
											s=(Report[R0 - 1] as ReportClass).RazmInt;
											for (int i=0;i<20;i++) {
												if (i < s.Length) {
													im[iter]=COM.CharToByte(s[i]);
												} else {
													im[iter]=0;
												}
												iter++;
												if (iter>=cnt) {
													break;
												}
											}
											if (iter>=cnt) {
												break;
											}
											goto case 0x0057;
										case 0x0057:///RepPeriodID
											im[iter]=0;
											iter++;
											im[iter]=(Report[R0 - 1] as ReportClass).RepPeriodID;
											iter++;
											if (iter>=cnt) {
												break;
											}
											goto case 0x0058;
										// The last report register repeats TimeScale, the same
										// value as field 0x4B.
										case 0x0058:///TimeScale
											im[iter]=0;
											iter++;
											im[iter]=(Report[R0 - 1] as ReportClass).TimeScale;
											iter++;
											cnt=(byte)(iter);
											break;
										default:
											return SetMODBUSerror(Data,0x02);
									}
									break;
							}
// This is the shared reply for every register read. Header bytes 0-4 are copied, ans[5] = 3 + cnt,
// then come the unit, function, byte count and the cnt bytes of im. E.g. a 2-register read gives
// ans[5] = 7, ans[8] = 4 and a 13-byte frame.
answer:
							ans=new byte[9+cnt];
							for (int i=0;i<5;i++) {
								ans[i]=Data[i];
							}
							ans[5]=(byte)(cnt+3);
							ans[6]=Data[6];
							ans[7]=Data[7];
							ans[8]=(byte)cnt;
							// Copies exactly cnt bytes, which may be fewer than requested when a
							// chain reached its last field early.
							for (int i=0; i<cnt; i++) {
								ans[9+i]=im[i];
							}
							return ans;
						} else {
							return SetMODBUSerror(Data,0x03);
						}
					// Read input registers. Returns live pen values as big-endian floats, two
					// registers per pen.
					case 0x04://diskr
						if (Data.Length>11) {
							R0=Data[8];
							R0=(ushort)((R0<<8)|Data[9]);
							// An odd start address would begin halfway through a float, so it gets
							// exception 0x02.
							if ((R0&0x1)==1) {
								return SetMODBUSerror(Data,0x02);
							}
							R1=Data[10];
							R1=(ushort)((R1<<8)|Data[11]);
							// R0 + R1 must stay within Pen.Count * 2 registers; e.g. 3 pens allow
							// a total of up to 6.
							if ((R0+R1)<=Pen.Count*2) {
								ans=new byte[9+R1*2];
								for (int i=0;i<5;i++) {
									ans[i]=Data[i];
								}
								// The MBAP length low byte covers the unit, the function and the
								// byte count, plus R1*2 data bytes.
								ans[5]=(byte)(3+R1*2);
								ans[6]=Data[6];
								ans[7]=Data[7];
								ans[8]=(byte)(R1*2);
								// The pen index is the register address halved. E.g. R0 = 4 and R1
								// = 4 return pens 2 and 3 in 8 data bytes, a 17-byte frame.
								int l5=R0>>1;
								for (int i=0;i<R1*2;i+=4) {
									float value=(float) ((Pen[l5] as PenClass).pValue);
									// The float's memory-order bytes are stored reversed, so a
									// little-endian host sends the most significant byte first.
									byte* vb=(byte*)&value;
									ans[12+i]=*vb++;
									ans[11+i]=*vb++;
									ans[10+i]=*vb++;
									ans[9+i]=*vb;
									l5++;
								}
								return ans;
							} else {
								return SetMODBUSerror(Data,0x02);
							}
						} else {
							return SetMODBUSerror(Data,0x03);
						}
					// Write multiple registers. Addresses are split as in function 0x03, and the
					// payload from byte 13 onward is copied into ans2. Fields are then consumed in
					// the same chained order, with tcount as the cursor into the payload.
					case 0x10://запись
						// At least one payload byte beyond the 13-byte request header must be
						// present.
						if (Data.Length>13) {
							// tcount is the read position in ans2. Each one-byte field skips the
							// register's high byte with tcount += 1 and then reads the low byte.
							ushort tcount=0;
							length=R0=Data[8];
							tmp2=Data[9];
							length=(ushort)((length<<8)|tmp2);
							R1=Data[10];
							R1=(ushort)((R1<<8)|Data[11]);
							if (R1>127) {
								return SetMODBUSerror(Data,0x03);//there must be between 1 and 127 registers
							}
							// The byte count must be exactly twice R1, and the frame must be long
							// enough to hold it; either failure gets exception 0x03.
							cnt=Data[12];
							if (cnt != R1*2) {
								return SetMODBUSerror(Data,0x03);//the number of data bytes is not twice the register count
							}
							if (Data.Length<(13+cnt)) {
								return SetMODBUSerror(Data,0x03);//the package is not so long
							}

							// The payload is copied, so every offset in the write chains counts
							// from the first data byte.
							ans2=new byte[cnt];
							for (int i=0;i<cnt;i++) {
								ans2[i]=Data[13+i];
							}

							//информация о устройстве
							if (R0==0) { //работа с устройством
								// Address 0xE0 is the login. The low byte of its first register is
								// the 0-based user index, and the next 20 bytes hold the password,
								// with zero bytes skipped. Access is denied first and granted
								// again only on a matching password, so a failed login also blocks
								// the writes that follow.
								if (length==0xE0) {
									MODBUS_AccessDenied=true;

									// Skips the high byte of the first register; its low byte is
									// the user index.
									tcount+=1;
									tmp=ans2[tcount];

									tcount+=1;
									s="";
									for (int i=0;i<20;i++) {
										if (ans2[tcount]>0) s+=COM.ByteToChar(ans2[tcount]);
										tcount+=1;
										if (tcount >= cnt) break;
									}
									// A user index past the user list gets exception 0x03, and
									// access stays denied.
									if (tmp >= MainForm.MForm.AccessC.User.Count) {
										return SetMODBUSerror(Data,0x03);
									}
									if ((MainForm.MForm.AccessC.User[tmp] as Identify_User_class.UserClass).IsCorrectPassword(s)) {
										MODBUS_AccessDenied=false;
									} else {
										return SetMODBUSerror(Data,0x03);
									}
								} else {
									// Other device-level writes need a prior successful login;
									// without one they get exception 0x07, the Modbus
									// negative-acknowledge code.
									if (!MODBUS_AccessDenied) {
										switch (length) {
											// Register 0 sets MDPointer from its low byte. Values
											// above 6 get exception 0x03, so a value written here
											// stays within the range the read side expects.
											case	0x00:
												tcount+=1;
												if (ans2[tcount] <= 6) {
													MDPointer=ans2[tcount];
												} else {
													return SetMODBUSerror(Data,0x03);
												}
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x01;
											// Name writes append each nonzero byte and assign the
											// property again after each append. Zero bytes are
											// skipped wherever they appear ('A', 0, 'B' gives
											// "AB"), and an all-zero field leaves the old name
											// unchanged.
											case 0x01:
												s="";
												for (int i=0;i<20;i++) {
													if (ans2[tcount]>0) {
														s+=COM.ByteToChar(ans2[tcount]);
														Name=s;
													}
													tcount++;
													if (tcount>=cnt) {
														break;
													}
												}
												if (tcount>=cnt) {
													break;
												}
												goto case 0x0b;
											// DevAddr comes from the register's low byte. The
											// extra += 2 skips the Type register at 0x0C, which
											// has no write.
											case 0x0b:
												tcount+=1;
												DevAddr=ans2[tcount];
												tcount+=1;
												tcount+=2;
												if (tcount >= cnt) {
													break;
												}
												goto case 0x0D;
											// The six time bytes arrive in the order the read side
											// sends them, with the year as an offset from 2000. If
											// the payload ends partway through, the clock is not
											// changed.
											case 0x0D:
												byte y,M,d,h,m,s2;
												y=ans2[tcount];
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												M=ans2[tcount];
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												d=ans2[tcount];
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												h=ans2[tcount];
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												m=ans2[tcount];
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												s2=ans2[tcount];
												tcount+=1;
												// An impossible date makes the DateTime constructor
												// throw. That and a false result from SetDateTime
												// both give exception 0x03. On success the stored
												// time is refreshed from what the clock reports
												// back.
												try {
													DateTime now_time=new DateTime(2000+y,M,d,h,m,s2);
													bool ret_sync=Menu.Time.SetDateTime(now_time);
													if (!ret_sync) {
														return SetMODBUSerror(Data,0x03);
													}
													Set_Time(Menu.Time.GetDateTime());
												} catch {
													return SetMODBUSerror(Data,0x03);
												}
												if (tcount>=cnt) {
													break;
												}
												// A write running past the time bytes continues to
												// 0xD8, which only raises NeedToSaveParameters.
												goto case 0xD8;
											case 0xD8:
												NeedToSaveParameters=true;
												break;
											// 0xEC logs out by denying access again.
											case 0xEC:
												MODBUS_AccessDenied=true;
												break;
											// ArhiveNETCopyEnable takes the low byte of the
											// register.
											case 0xED:
												tcount+=1;
												ArhiveNETCopyEnable=ans2[tcount];
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									} else {
										return SetMODBUSerror(Data,0x07);
									}
								}
								// Device-level writes bypass the item tables and go straight to
								// the echo reply.
								goto answer2;
							} //----------работа с устройством
// работа с каналами датчиков, пишем
							if (MODBUS_AccessDenied) {
								return SetMODBUSerror(Data,0x07);
							}
							switch (MDPointer) {
								case 0://работа с устройством
									switch (length) {
										// Read-only addresses in the device-data range are
										// accepted and ignored, so a write that starts on one
										// still gets a normal reply.
										case 0x400:
										case 0x403:
										case 0x404:
										case 0x405:
										case 0x406:
										case 0x407:
										case 0x416:
										case 0x417:
										case 0x419:
										case 0x41A:
										case 0x41B:
										case 0x41C:
										case 0x41D:
										case 0x41E:
										case 0x41F:
											break;
										// Four bytes form a big-endian int, stored as decimal text
										// in ZavNumber. The += 10 then skips the five version
										// registers 0x403-0x407, so a longer write continues at
										// 0x408.
										case 0x401://serial number
											int i10=ans2[tcount];
											tcount+=1;
											i10=i10<<8|ans2[tcount];
											tcount+=1;
											i10=i10<<8|ans2[tcount];
											tcount+=1;
											i10=i10<<8|ans2[tcount];
											tcount+=1;
											ZavNumber=i10.ToString();
											tcount+=10;
											if (tcount>=cnt) {
												break;
											}
											goto case 0x408;
										case 0x408://модбас адрес прибора
											tcount+=1;
											DevAddr=ans2[tcount];
											tcount+=1;
											if (tcount>=cnt) {
												break;
											}
											goto case 0x409;
										// The baud-rate index arrives plus one, as the read side
										// sends it, and is passed to Set_OutCOM_BaudRate minus
										// one.
										case 0x409://скорость внешнего устроойства
											ans2[tcount]=0;
											tcount+=1;
											if (ans2[tcount]>2 || ans2[tcount]<10) {
												Set_OutCOM_BaudRate((byte)(ans2[tcount]-1));
											} else {
												return SetMODBUSerror(Data,0x03);
											}
											tcount+=1;
											if (tcount>=cnt) {
												break;
											}
											goto case 0x40A;
										case 0x40A://четность внешнего устроойства
											tcount+=1;
											Set_OutCOM_Parity(ans2[tcount]);
											tcount+=1;
											if (tcount>=cnt) {
												break;
											}
											goto case 0x40B;
										// Protocol value 0 selects MODBUS and any other value
										// selects ZalvorioASCII. The output port is switched at
										// once through SetPortActiveProtocol.
										case 0x40B://протокол обмена внешнего устроойства
											ans2[tcount]=0;
											tcount+=1;
											if (ans2[tcount]==0) {
												OutCOM_Protocol=ProtocolType.MODBUS;
											} else {
												OutCOM_Protocol=ProtocolType.ZalvorioASCII;
											}
											oCOM.SetPortActiveProtocol(OutCOM_Protocol);
											tcount+=1;
											if (tcount>=cnt) {
												break;
											}
											goto case 0x40E;
										// The text field takes up to 16 bytes, skips zero bytes
										// and ends the chain.
										case 0x40E://send text
											s="";
											for (int i=0;i<16;i++) {
												if (ans2[tcount]>0) s+=COM.ByteToChar(ans2[tcount]);
												tcount+=1;
												if (tcount >= cnt) break;
											}
											TEXT=s;
											break;
										// Writing 0x418 calls WatchDog.RestartDevice; the payload
										// value is not used.
										case 0x418:
											WatchDog.RestartDevice();
											break;
										default:
											return SetMODBUSerror(Data,0x02);
									}
									break;
								// The branch is chosen from the current ChanPointer before field 0
								// can change it. Fields after field 0 in the same request
								// therefore stay in the branch picked by the old value.
								case 0x01://редактирование каналов
									if (R0 > Periferals.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									if (ChanPointer==0) { //Информация о приборе
										switch (tmp2) {
											case 0x000:
												tcount+=1;
												// ChanPointer accepts 0-100, and 0 returns to the
												// peripheral's own fields. Larger values get
												// exception 0x03.
												if (ans2[tcount] <= 100) {
													ChanPointer=ans2[tcount];
												} else {
													return SetMODBUSerror(Data,0x03);
												}
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x001;
											// For the peripheral name, reaching the end of the
											// payload jumps straight to answer2.
											case 0x001:
												s="";
												for (int i=0;i<20;i++) {
													if (ans2[tcount]>0) {
														s+=COM.ByteToChar(ans2[tcount]);
														((Periferals[R0-1] as PeriferalsClass).Name)=s;
													}
													tcount+=1;
													if (tcount>=cnt) {
														goto answer2;
													}
												}
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									} else if (ChanPointer>((Periferals[R0-1] as PeriferalsClass).Channal.Count)) {
										return SetMODBUSerror(Data,0x02);
									} else { //информация о канале
										switch (tmp2) {
											case 0x000:////		  ChanPointer
												tcount+=1;
												if (ans2[tcount] <= 100) {
													ChanPointer=ans2[tcount];
												} else {
													return SetMODBUSerror(Data,0x03);
												}
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x001;
											// The channel name is written first, then += 2 skips
											// the Type register at 0x0B, which has no write.
											case 0x001:////Name[20]
												s="";
												for (int i=0;i<20;i++) {
													if (ans2[tcount]>0) {
														s+=COM.ByteToChar(ans2[tcount]);
														(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Name=s;
													}
													tcount+=1;
													if (tcount>=cnt) {
														break;
													}
												}
												tcount+=2;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x0c;
											case 0x0c:////		u08	typedat
												tcount+=1;
												(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Set_typedat(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x0d;
											case 0x0d:////		u08	Sxema
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_Sxema(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x0E;
											case 0x0E:////		u08	Usr
												// Usr is passed on as the decimal text of the low
												// byte.
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_Usr(((int)(ans2[tcount])).ToString());
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x0F;
											// For float fields, fewer than four remaining bytes
											// gives exception 0x03 before MassToFloat reads from
											// the pinned address. The decoded value is passed on
											// as the string from cos.ToString().
											case 0x0F:////		float	R0
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												// fixed pins ans2 so that the pointer stays valid
												// while MassToFloat reads through it.
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_R0((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x11;
											case 0x11:////		float	Rprov
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_Rprov((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x13;
											case 0x13:////		float	CorrPointMax
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_CorrPointMax((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x15;
											case 0x15:////		float	CorrPointMin
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_CorrPointMin((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x17;
											case 0x17:////		u08	SetKorr
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_CorrEnable(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x19;
											case 0x19:////		float	Corr0
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_Corr0((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x1B;
											case 0x1B:////		float	CorrDiap
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_CorrDiap((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x1D;
											case 0x1D:////		float	DiapMax
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_DiapMax((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x1F;
											case 0x1F:////		float	DiapMin
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_DiapMin((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x21;
											case 0x21:////		float	CutLow
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_CutLow((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x23;
											case 0x23:////		float	CutHi
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_CutHi((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x25;
											case 0x25:////		u08	typecomp
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_typecomp(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x26;
											case 0x26:////		float	Pcomp0
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_Pcomp0((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x28;
											case 0x28:////		u08	KvKor
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_KvKor(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x29;
											case 0x29:////		u08	LinKvKor
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_LinKvKor(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x2A;
											case 0x2A://calc
												s="";
												for (int i=0;i<50;i++) {
													if (ans2[tcount]>0) {
														s+=COM.ByteToChar(ans2[tcount]);
														(((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1]) as PeriferalsClass.Channal_class).Set_Calc(s);
													}
													tcount+=1;
													if (tcount>=cnt) {
														break;
													}
												}
												if (tcount>=cnt) {
													break;
												}
												goto case 0x5C;
											case 0x5C:////		u08	Major
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_Major(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x5D;
											case 0x5D:////		float	dPL
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_dPL((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x5F;
											case 0x5F:////		float	dPH
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_dPH((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x61;
											case 0x61:////		u08	PVIType
												tcount+=1;
												((Periferals[R0-1] as PeriferalsClass).Channal[ChanPointer-1] as PeriferalsClass.Channal_class).Set_PVIType(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												// Reaching the last channel field updates cnt,
												// though the echo reply at answer2 is built only
												// from request bytes.
												cnt=(byte)(tcount);
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									}
									break;
								// MDPointer 2 writes go to pen R0. PenPointer picks the pen, a
								// setpoint or a trend as on the read side, and the branch is fixed
								// before field 0 can update PenPointer (0-100).
								case 0x02://редактирование ПИДов
									if (R0 > Pen.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									if (PenPointer==0) {
										switch (tmp2) {
											case 0x000:///channelpointer
												tcount+=1;
												if (ans2[tcount] <= 100) {
													PenPointer=ans2[tcount];
												} else {
													return SetMODBUSerror(Data,0x03);
												}
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x001;
											case 0x001:///Name[20]
												s="";
												for (int i=0;i<20;i++) {
													if (ans2[tcount]>0) {
														s+=COM.ByteToChar(ans2[tcount]);
														(Pen[R0-1] as PenClass).Name=s;
													}
													tcount+=1;
													if (tcount>=cnt) {
														break;
													}
												}
												if (tcount>=cnt) {
													break;
												}
												goto case 0x00b;
											case 0x00b:///Razm
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_Razm(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x00c;
											case 0x00c:///color
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_color(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x00d;
											case 0x00d:///width
												// width, zn and MaxSkip are passed on as the decimal
												// text of their low byte.
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_width(ans2[tcount].ToString());
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x00e;
											case 0x00e:///s = Calc;
												s="";
												for (int i=0;i<50;i++) {
													if (ans2[tcount]>0) {
														s+=COM.ByteToChar(ans2[tcount]);
														((Pen[R0-1])as PenClass).Set_Calc(s);
													}
													tcount+=1;
													if (tcount>=cnt) {
														break;
													}
												}
												if (tcount>=cnt) {
													break;
												}
												goto case 0x40;
											case 0x40:///zn
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_zn(ans2[tcount].ToString());
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x41;
											case 0x41:///MaxVal
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_MaxVal((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x43;
											case 0x43:///MinVal
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_MinVal((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x45;
											case 0x45:///GMode
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_GMode(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x46;
											case 0x46:///ArchivationEnable
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_ArchivationEnable(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x47;
											case 0x47:///Period
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_Period(new TimeSpan(0,0, (int)(cos)));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x49;
											case 0x49:///PeriodF
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_PeriodF(new TimeSpan(0,0, (int)(cos)));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x4B;
											case 0x4B:///DataToDB
												tcount+=1;
												((Pen[R0-1]) as PenClass).Set_DataToDB(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x4C;
											case 0x4C:///MaxVar
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_MaxVar((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x4E;
											// MaxSkip ends the pen chain. Starting a write at the
											// count fields 0x4F or 0x50 hits the default and gets
											// exception 0x02.
											case 0x4E:///MaxSkip
												tcount+=1;
												((Pen[R0-1])as PenClass).Set_MaxSkip(ans2[tcount].ToString());
												tcount+=1;
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									} else if (PenPointer>((Pen[R0-1] as PenClass).Ust.Count+(Pen[R0-1] as PenClass).Trend.Count)) {
										return SetMODBUSerror(Data,0x02);
									} else if (PenPointer<=((Pen[R0-1] as PenClass).Ust.Count)) { /*информация о уставке в линии*/
										switch (tmp2) {
											case 0x000:///PointPointer
												tcount+=1;
												if (ans2[tcount] <= 100) {
													PenPointer=ans2[tcount];
												} else {
													return SetMODBUSerror(Data,0x03);
												}
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x001;
											case 0x001:///Name[20]
												s="";
												for (int i=0;i<20;i++) {
													if (ans2[tcount]>0) {
														s+=COM.ByteToChar(ans2[tcount]);
														((Pen[R0 - 1] as PenClass).Ust[PenPointer - 1] as PenClass.UstClass).Name=s;
													}
													tcount+=1;
													if (tcount>=cnt) {
														break;
													}
												}
												// += 2 skips the setpoint's Event register at 0x0B,
												// which has no write.
												tcount+=2;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x00c;
											case 0x00c:///Value
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Set_Value((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x0e;
											case 0x0e:///Gister
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Set_Gister((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x10;
											case 0x10:///Type
												tcount+=1;
												((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Set_Type(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x11;
											case 0x11:///Major
												tcount+=1;
												((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Set_Major(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x12;
											case 0x12:///TimeOut
												tcount+=1;
												((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Set_TimeOut(ans2[tcount].ToString());
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x13;
											case 0x13:///Cost
												tcount+=1;
												((Pen[R0 - 1] as PenClass).Ust[PenPointer-1] as PenClass.UstClass).Set_Cost(ans2[tcount]);
												tcount+=1;
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									} else { //информация о тренде в линии
										// Trend numbering matches the read side: PenPointer minus
										// the setpoint count.
										int k10=PenPointer-(byte)((Pen[R0 - 1] as PenClass).Ust.Count);
										switch(tmp2) {
											case 0x000:///TrendPointer
												tcount+=1;
												if (ans2[tcount] <= 100) {
													PenPointer=ans2[tcount];
												} else {
													return SetMODBUSerror(Data,0x03);
												}
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x001;
											case 0x001:///Name[20]
												s="";
												for (int i=0;i<20;i++) {
													if (ans2[tcount]>0) {
														s+=COM.ByteToChar(ans2[tcount]);
														((Pen[R0 - 1] as PenClass).Trend[k10-1] as PenClass.TrendClass).Name=s;
													}
													tcount+=1;
													if (tcount>=cnt) {
														break;
													}
												}
												// += 2 skips the trend's Event register, which has
												// no write.
												tcount+=2;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x00c;
											case 0x00c:///Value
												if (tcount+4>cnt) {
													return SetMODBUSerror(Data,0x03);
												}
												fixed (byte* pv=&ans2[tcount]) {
													cos = MassToFloat(pv);
												}
												tcount+=1;
												tcount+=1;
												tcount+=1;
												tcount+=1;
												((Pen[R0 - 1] as PenClass).Trend[k10-1] as PenClass.TrendClass).Set_Value((cos.ToString()));
												if (tcount>=cnt) {
													break;
												}
												goto case 0x0e;
											case 0x0e:///Type
												tcount+=1;
												((Pen[R0 - 1] as PenClass).Trend[k10-1] as PenClass.TrendClass).Set_Type(ans2[tcount]);
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
												goto case 0x0f;
											case 0x0f:///TimeTrend
												tcount+=1;
												((Pen[R0 - 1] as PenClass).Trend[k10-1] as PenClass.TrendClass).Set_TimeTrend(ans2[tcount].ToString());
												tcount+=1;
												cnt=(byte)(tcount);
												break;
											default:
												return SetMODBUSerror(Data,0x02);
										}
									}
									break;
								// MDPointer 3 writes the name, color and calc of event R0. The +=
								// 2 after the name skips its Event register.
								case 0x03://редактирование событий
									if (R0 > Event.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									switch (tmp2) {
										case 0x001:///Name[20]
											s="";
											for (int i=0;i<20;i++) {
												if (ans2[tcount]>0) {
													s+=COM.ByteToChar(ans2[tcount]);
													(Event[R0-1] as EventClass).Name=s;
												}
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
											}
											tcount+=2;
											if (tcount>=cnt) {
												break;
											}
											goto case 0x00c;
										case 0x00c:///Color
											tcount+=1;
											((Event[R0-1]) as EventClass).Set_color(ans2[tcount]);
											tcount+=1;
											if (tcount>=cnt) {
												break;
											}
											goto case 0x00d;
										case 0x00d:///Calc
											s="";
											for (int i=0;i<50;i++) {
												if (ans2[tcount]>0) {
													s+=COM.ByteToChar(ans2[tcount]);
													((Event[R0-1]) as EventClass).Set_Calc(s);
												}
												tcount+=1;
												if (tcount>=cnt) {
													// At the end of the payload, the calc loop jumps
													// straight to the echo reply.
													goto answer2;
												}
											}
											break;
										default:
											return SetMODBUSerror(Data,0x02);
									}
									break;
								// MDPointer 5: only the password at field 0x0B can be written.
								// Nonzero bytes are appended, and the password is assigned again
								// after each one.
								case 0x05:///редактирование пользователей
									if (R0 > MainForm.MForm.AccessC.User.Count) {
										return SetMODBUSerror(Data,0x02);
									}
									switch(tmp2) {
										case 0x000B:///Password[20]
											s="";
											for (int i=0;i<20;i++) {
												if (ans2[tcount]>0) {
													s+=COM.ByteToChar(ans2[tcount]);
													(MainForm.MForm.AccessC.User[R0 - 1] as Identify_User_class.UserClass).Password=s;
												}
												tcount+=1;
												if (tcount>=cnt) {
													break;
												}
											}
											break;
										default:
											return SetMODBUSerror(Data,0x02);
									}
									break;
								default:
									return SetMODBUSerror(Data,0x02);
							}
// This is the echo reply for every accepted write. It copies the first 12 request bytes: header,
// unit, function, start address and register count.
answer2:
							ans=new byte[12];
							for (int i=0;i<12;i++) {
								ans[i]=Data[i];
							}
							// ans[4] is zeroed so the MBAP length is exactly 6.
							ans[4]=0;
							ans[5]=6;//длина ответа: адрес, функция, начальный регистр и количество

							return ans;
						} else {
							return SetMODBUSerror(Data,0x03);
						}
					// Unsupported function codes get exception 0x01, the Modbus illegal-function
					// code.
					default:
						return SetMODBUSerror(Data,0x01);
				}
			} catch {
				// Any exception thrown by the handlers lands here and is reported as exception
				// 0x04. Changes applied before the throw stay in place, because nothing is rolled
				// back.
				return SetMODBUSerror(Data,0x04);
			}
		}
	}
}
