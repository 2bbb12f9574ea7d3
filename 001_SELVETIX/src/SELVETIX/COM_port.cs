using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace SELVETIX
{
	/// <summary>
	/// Последовательный порт прибора: текстовые посылки протокола ZalvorioASCII и кадры MODBUS RTU.
	/// Кадр ASCII на линии: текст посылки (байты Windows-1251), контрольная сумма - сумма байтов текста
	/// по модулю 256 двумя шестнадцатеричными цифрами, затем CR. Например "start" уходит как "start2E\r".
	/// Кадр MODBUS RTU: байты кадра и CRC16 младшим байтом вперёд.
	/// Порт открывается по имени как есть ("COM3:"); если SerialPort его не открывает (псевдотерминал
	/// без модемных линий), порт читается и пишется как файл. Приём всегда идёт в своём потоке.
	/// </summary>
	public unsafe class COM_port
	{
		/// <summary>
		/// true - асинхронный порт: ReceiveEvent на каждую принятую посылку
		/// </summary>
		public bool PortType;
		/// <summary>
		/// Паритет: 0 - нет, 1 - нечёт, 2 - чёт
		/// </summary>
		public byte Parity;
		/// <summary>
		/// Стоп-биты: 0 - один, 1 - два
		/// </summary>
		public byte StopBits;
		public int MaxRecieveRepeated = 2;
		public int CryticalErrorCount;
		public event ERROREventHandler ErrorEvent;
		public event InputEventHandler InputEvent;
		public event InputEventHandler ReceiveEvent;

		// коды ошибок обмена MODBUS сверх кодов исключений устройства
		public const byte ERR_TIMEOUT = 0xF0, ERR_CRC = 0xF1, ERR_ANSWER = 0xF2, ERR_PORT = 0xF3;
		// коды PortErrorEventArgs.ErrorCode
		public const uint PORT_OPEN = 1, PORT_READ = 2, PORT_WRITE = 3, PARCEL_CHECKSUM = 4;
		const byte EndOfParcel = 0x0D;
		const int FrameGap = 50; // мс тишины, после которых MODBUS RTU начинает новый кадр

		SerialPort sp;
		Stream port;
		string name = "";
		int timeout = 1000;
		ProtocolType protocol = ProtocolType.ZalvorioASCII;
		readonly object rxLock = new object();
		readonly List<byte> rx = new List<byte>();
		DateTime lastRx;

		#region Порт
		/// <summary>
		/// Открывает порт; timeoutMs - ожидание ответа (0 - 1000 мс)
		/// </summary>
		public bool Open(string portName, int baudRate, int timeoutMs)
		{
			Close();
			name = portName;
			timeout = timeoutMs > 0 ? timeoutMs : 1000;
			try
			{
				sp = new SerialPort(portName, baudRate, (System.IO.Ports.Parity)Parity, 8, StopBits == 0 ? System.IO.Ports.StopBits.One : System.IO.Ports.StopBits.Two);
				sp.Open();
				sp.PinChanged += OnPinChanged;
				port = sp.BaseStream;
			}
			catch
			{
				sp = null;
				try
				{
					port = new FileStream(portName, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
				}
				catch (Exception e)
				{
					Error(PORT_OPEN, portName + ": " + e.Message);
					return false;
				}
			}
			Thread t = new Thread(ReadThread);
			t.IsBackground = true;
			t.Start(port);
			return true;
		}

		public void Close()
		{
			Stream s = port;
			port = null;
			try
			{
				if (sp != null) sp.Close();
				else if (s != null) s.Close();
			}
			catch { }
			sp = null;
			lock (rxLock)
			{
				rx.Clear();
				Monitor.PulseAll(rxLock);
			}
		}

		public bool SetBaudRate(int baud)
		{
			if (port == null) return false;
			try
			{
				// у псевдотерминала скорости нет
				if (sp != null) sp.BaudRate = baud;
				return true;
			}
			catch (Exception e)
			{
				Error(PORT_OPEN, name + ": " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Применяет Parity и StopBits и выбирает протокол, по которому делятся принятые посылки
		/// </summary>
		public bool SetPortActiveProtocol(ProtocolType protocol)
		{
			if (port == null) return false;
			try
			{
				if (sp != null)
				{
					sp.Parity = (System.IO.Ports.Parity)Parity;
					sp.StopBits = StopBits == 0 ? System.IO.Ports.StopBits.One : System.IO.Ports.StopBits.Two;
				}
			}
			catch (Exception e)
			{
				Error(PORT_OPEN, name + ": " + e.Message);
				return false;
			}
			lock (rxLock)
			{
				this.protocol = protocol;
				rx.Clear();
			}
			return true;
		}

		// у псевдотерминала нет линии DTR
		public void Set_DTR()
		{
			try { if (sp != null) sp.DtrEnable = true; }
			catch { }
		}

		public void Clr_DTR()
		{
			try { if (sp != null) sp.DtrEnable = false; }
			catch { }
		}

		public void ClrRxBuffer()
		{
			lock (rxLock) rx.Clear();
		}

		void ReadThread(object o)
		{
			Stream s = (Stream)o;
			byte[] buf = new byte[512];
			try
			{
				int n;
				while ((n = s.Read(buf, 0, buf.Length)) > 0 && s == port)
				{
					int parcels = 0;
					lock (rxLock)
					{
						if (protocol == ProtocolType.MODBUS && rx.Count > 0 && (DateTime.Now - lastRx).TotalMilliseconds > FrameGap) rx.Clear();
						for (int i = 0; i < n; i++)
						{
							rx.Add(buf[i]);
							if (buf[i] == EndOfParcel) parcels++;
						}
						lastRx = DateTime.Now;
						if (protocol == ProtocolType.MODBUS)
						{
							byte[] f = rx.ToArray();
							parcels = (f.Length > 3 && Crc(f, f.Length - 2) == (f[f.Length - 2] | f[f.Length - 1] << 8)) ? 1 : 0;
						}
						Monitor.PulseAll(rxLock);
					}
					for (; PortType && parcels > 0; parcels--)
					{
						InputEventHandler h = ReceiveEvent;
						try { if (h != null) h(this, new PortInputEventArgs(InputSignals.RX, true)); }
						catch (Exception e) { Error(PORT_READ, e.Message); }
					}
				}
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception e)
			{
				if (s == port)
				{
					CryticalErrorCount++;
					try { Error(PORT_READ, name + ": " + e.Message); }
					catch { }
				}
			}
		}

		// изменение модемных линий (у псевдотерминала их нет)
		void OnPinChanged(object sender, SerialPinChangedEventArgs e)
		{
			InputEventHandler h = InputEvent;
			SerialPort sp = (SerialPort)sender;
			if (h == null) return;
			if (e.EventType == SerialPinChange.CtsChanged) h(this, new PortInputEventArgs(InputSignals.CTS, sp.CtsHolding));
			if (e.EventType == SerialPinChange.DsrChanged) h(this, new PortInputEventArgs(InputSignals.DSR, sp.DsrHolding));
			if (e.EventType == SerialPinChange.CDChanged) h(this, new PortInputEventArgs(InputSignals.DCD, sp.CDHolding));
			if (e.EventType == SerialPinChange.Ring) h(this, new PortInputEventArgs(InputSignals.RI, true));
		}

		bool Write(byte[] b)
		{
			Stream s = port;
			if (s == null) return false;
			try
			{
				s.Write(b, 0, b.Length);
				s.Flush();
				return true;
			}
			catch (Exception e)
			{
				CryticalErrorCount++;
				Error(PORT_WRITE, name + ": " + e.Message);
				return false;
			}
		}

		void Error(uint code, string parcel)
		{
			ERROREventHandler h = ErrorEvent;
			if (h != null) h(this, new PortErrorEventArgs(code, parcel));
		}
		#endregion

		#region Протокол ASCII
		/// <summary>
		/// 8-битная контрольная сумма посылки: сумма байтов по модулю 256
		/// </summary>
		public static byte CheckSum(byte[] b, int len)
		{
			byte sum = 0;
			for (int i = 0; i < len; i++) sum += b[i];
			return sum;
		}

		/// <summary>
		/// Передаёт посылку в кадре ASCII; 0 - передана
		/// </summary>
		public int Transmit(string parcel)
		{
			if (port == null) return 1;
			byte[] b = new byte[parcel.Length + 3];
			for (int i = 0; i < parcel.Length; i++) b[i] = CharToByte(parcel[i]);
			byte sum = CheckSum(b, parcel.Length);
			string cs = "";
			HexToStr(&sum, ref cs, 1);
			b[parcel.Length] = (byte)cs[0];
			b[parcel.Length + 1] = (byte)cs[1];
			b[parcel.Length + 2] = EndOfParcel;
			// синхронный порт ждёт ответ именно на эту посылку
			if (!PortType) ClrRxBuffer();
			return Write(b) ? 0 : 2;
		}

		// Следующая посылка из буфера: null - полной посылки нет, "" - посылка отвергнута
		string TakeParcel(bool check)
		{
			lock (rxLock)
			{
				int end = rx.IndexOf(EndOfParcel);
				if (end < 0) return null;
				byte[] b = rx.GetRange(0, end).ToArray();
				rx.RemoveRange(0, end + 1);
				string text = "";
				for (int i = 0; i < b.Length; i++) text += ByteToChar(b[i]);
				byte sum = 0;
				if (b.Length < 2) return "";
				if (check)
				{
					if (!StrToHex(&sum, text.Substring(b.Length - 2), 2, 1) || sum != CheckSum(b, b.Length - 2))
					{
						Error(PARCEL_CHECKSUM, text);
						return "";
					}
				}
				return text.Substring(0, b.Length - 2);
			}
		}

		string WaitParcel(bool check)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeout);
			lock (rxLock)
			{
				string p;
				while ((p = TakeParcel(check)) == null)
				{
					int left = (int)(end - DateTime.Now).TotalMilliseconds;
					if (left <= 0 || port == null) return "";
					Monitor.Wait(rxLock, left);
				}
				return p;
			}
		}

		/// <summary>
		/// Ждёт посылку (не дольше таймаута порта); "" - нет посылки или неверная контрольная сумма
		/// </summary>
		public string Receive()
		{
			return WaitParcel(true);
		}

		/// <summary>
		/// Ждёт посылку, контрольную сумму не проверяет
		/// </summary>
		public string ReceiveSimple()
		{
			return WaitParcel(false);
		}

		/// <summary>
		/// Следующий принятый запрос к прибору devAddr (или ко всем - адрес 0); "" - запросов нет
		/// </summary>
		public string ReceiveExt(byte devAddr)
		{
			string p;
			while ((p = TakeParcel(true)) != null)
			{
				byte a = 0, t = 0;
				string s1 = "", s2 = "", s3 = "";
				if (ReqestAnalize(p, ref a, ref t, ref s1, ref s2, ref s3) != 0 && (a == devAddr || a == 0)) return p;
			}
			return "";
		}

		/// <summary>
		/// Разбор ответа "!адрес;данные;"; 0 - не ответ
		/// </summary>
		public byte ParcelAnalize(string parcel, ref byte devAddr, ref string data)
		{
			if (parcel == null || parcel.Length < 3 || parcel[0] != '!') return 0;
			int i = parcel.IndexOf(';');
			if (i < 2 || !byte.TryParse(parcel.Substring(1, i - 1), out devAddr)) return 0;
			data = parcel.Substring(i + 1);
			if (data.EndsWith(";")) data = data.Substring(0, data.Length - 1);
			return 1;
		}

		/// <summary>
		/// Разбор запроса ":адрес;тип;поле1;поле2;поле3;"; возвращает число полей, 0 - не запрос.
		/// Поле в скобках (команда модулю для ComWritePar) может содержать ';'.
		/// </summary>
		public int ReqestAnalize(string parcel, ref byte addr, ref byte type, ref string p1, ref string p2, ref string p3)
		{
			if (parcel == null || parcel.Length < 4 || parcel[0] != ':' || !parcel.EndsWith(";")) return 0;
			List<string> f = new List<string>();
			for (int i = 1, e; i < parcel.Length; i = e + 1)
			{
				e = parcel.IndexOf(';', parcel[i] == '(' && parcel.IndexOf(')', i) > 0 ? parcel.IndexOf(')', i) : i);
				f.Add(parcel.Substring(i, e - i));
			}
			if (f.Count < 2 || !byte.TryParse(f[0], out addr) || !byte.TryParse(f[1], out type)) return 0;
			p1 = f.Count > 2 ? f[2] : "";
			p2 = f.Count > 3 ? f[3] : "";
			p3 = f.Count > 4 ? f[4] : "";
			return f.Count;
		}

		/// <summary>
		/// len шестнадцатеричных цифр в len/2 байтов; order != 0 - первая пара цифр в старший байт
		/// </summary>
		public bool StrToHex(byte* dst, string src, int len, int order)
		{
			if (src == null || src.Length < len) return false;
			int n = len / 2;
			byte[] b = new byte[n];
			for (int i = 0; i < n; i++)
				if (!byte.TryParse(src.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber, null, out b[i])) return false;
			for (int i = 0; i < n; i++) dst[order != 0 ? n - 1 - i : i] = b[i];
			return true;
		}

		/// <summary>
		/// len байтов в шестнадцатеричные цифры, старший байт первым
		/// </summary>
		public void HexToStr(byte* src, ref string dst, int len)
		{
			dst = "";
			for (int i = len - 1; i >= 0; i--) dst += src[i].ToString("X2");
		}

		/// <summary>
		/// Символ в байт Windows-1251
		/// </summary>
		public byte CharToByte(char c)
		{
			if (c < 0x80) return (byte)c;
			if (c >= 'А' && c <= 'я') return (byte)(c - 'А' + 0xC0);
			if (c == 'Ё') return 0xA8;
			if (c == 'ё') return 0xB8;
			return (byte)'?';
		}

		public string ByteToChar(byte b)
		{
			if (b < 0x80) return ((char)b).ToString();
			if (b >= 0xC0) return ((char)('А' + b - 0xC0)).ToString();
			if (b == 0xA8) return "Ё";
			if (b == 0xB8) return "ё";
			return "?";
		}
		#endregion

		#region MODBUS RTU
		static readonly ushort[] CRCTable = MakeCRCTable();

		static ushort[] MakeCRCTable()
		{
			ushort[] t = new ushort[256];
			for (int i = 0; i < 256; i++)
			{
				ushort c = (ushort)i;
				for (int j = 0; j < 8; j++) c = (ushort)((c & 1) != 0 ? (c >> 1) ^ 0xA001 : c >> 1);
				t[i] = c;
			}
			return t;
		}

		/// <summary>
		/// CRC16 MODBUS; на линии младший байт первым
		/// </summary>
		public ushort CRC16Table(ushort len, byte* data)
		{
			ushort crc = 0xFFFF;
			for (int i = 0; i < len; i++) crc = (ushort)((crc >> 8) ^ CRCTable[(crc ^ data[i]) & 0xFF]);
			return crc;
		}

		ushort Crc(byte[] b, int len)
		{
			fixed (byte* p = b) return CRC16Table((ushort)len, p);
		}

		/// <summary>
		/// Принятый кадр целиком (с CRC); null - ничего не принято
		/// </summary>
		public byte[] RECIEVE()
		{
			lock (rxLock)
			{
				if (rx.Count == 0) return null;
				byte[] b = rx.ToArray();
				rx.Clear();
				return b;
			}
		}

		/// <summary>
		/// Передаёт кадр, дописав CRC16
		/// </summary>
		public void TRANSMIT(byte[] data)
		{
			if (data != null) Write(Frame(data));
		}

		byte[] Frame(byte[] data)
		{
			byte[] b = new byte[data.Length + 2];
			Array.Copy(data, b, data.Length);
			ushort crc = Crc(data, data.Length);
			b[data.Length] = (byte)crc;
			b[data.Length + 1] = (byte)(crc >> 8);
			return b;
		}

		// Запрос ведущего и ответ длиной len байтов без CRC; err - 0, код исключения или ERR_*
		byte[] Exchange(byte[] q, int len, ref byte err)
		{
			err = ERR_PORT;
			ClrRxBuffer();
			if (!Write(Frame(q))) return null;
			DateTime end = DateTime.Now.AddMilliseconds(timeout);
			byte[] a;
			int need;
			lock (rxLock)
			{
				while (true)
				{
					need = rx.Count > 1 && rx[1] == (q[1] | 0x80) ? 5 : len + 2;
					if (rx.Count >= need) break;
					int left = (int)(end - DateTime.Now).TotalMilliseconds;
					if (left <= 0 || port == null)
					{
						err = ERR_TIMEOUT;
						return null;
					}
					Monitor.Wait(rxLock, left);
				}
				a = rx.ToArray();
				rx.Clear();
			}
			if (Crc(a, need - 2) != (a[need - 2] | a[need - 1] << 8)) err = ERR_CRC;
			else if (a[0] != q[0] || (a[1] & 0x7F) != q[1]) err = ERR_ANSWER;
			else if (a[1] != q[1]) err = a[2];
			else err = 0;
			return err == 0 ? a : null;
		}

		ushort[] ModbusRead(byte addr, byte func, int start, int count, ref byte err)
		{
			int bytes = func == 2 ? (count + 7) / 8 : 2 * count;
			byte[] a = Exchange(new byte[] { addr, func, (byte)(start >> 8), (byte)start, (byte)(count >> 8), (byte)count }, 3 + bytes, ref err);
			if (a == null) return null;
			if (a[2] != bytes)
			{
				err = ERR_ANSWER;
				return null;
			}
			ushort[] r;
			if (func == 2)
			{
				// биты входов подряд: вход k - бит k % 16 слова k / 16
				r = new ushort[(bytes + 1) / 2];
				for (int i = 0; i < bytes; i++) r[i / 2] |= (ushort)(a[3 + i] << (8 * (i % 2)));
			}
			else
			{
				r = new ushort[count];
				for (int i = 0; i < count; i++) r[i] = (ushort)(a[3 + 2 * i] << 8 | a[4 + 2 * i]);
			}
			return r;
		}

		public ushort[] ReadDin02(byte addr, int start, int count, ref byte err)
		{
			return ModbusRead(addr, 2, start, count, ref err);
		}

		public ushort[] ReadRegisters03(byte addr, int start, int count, ref byte err)
		{
			return ModbusRead(addr, 3, start, count, ref err);
		}

		public ushort[] ReadRegisters04(byte addr, int start, int count, ref byte err)
		{
			return ModbusRead(addr, 4, start, count, ref err);
		}

		public bool WriteSingleCoil05(byte addr, int coil, bool state, ref byte err)
		{
			return Exchange(new byte[] { addr, 5, (byte)(coil >> 8), (byte)coil, (byte)(state ? 0xFF : 0), 0 }, 6, ref err) != null;
		}

		public bool WriteRegisters10(byte addr, int start, int count, ushort[] values, ref byte err)
		{
			byte[] q = new byte[7 + 2 * count];
			q[0] = addr;
			q[1] = 0x10;
			q[2] = (byte)(start >> 8);
			q[3] = (byte)start;
			q[4] = (byte)(count >> 8);
			q[5] = (byte)count;
			q[6] = (byte)(2 * count);
			for (int i = 0; i < count; i++)
			{
				q[7 + 2 * i] = (byte)(values[i] >> 8);
				q[8 + 2 * i] = (byte)values[i];
			}
			return Exchange(q, 6, ref err) != null;
		}

		public string DecryptError(byte err)
		{
			switch (err)
			{
				case 0: return "Нет ошибки";
				case 1: return "Недопустимая функция";
				case 2: return "Недопустимый адрес данных";
				case 3: return "Недопустимое значение данных";
				case 4: return "Отказ устройства";
				case 5: return "Запрос принят, выполняется";
				case 6: return "Устройство занято";
				case ERR_TIMEOUT: return "Устройство не отвечает";
				case ERR_CRC: return "Ошибка контрольной суммы";
				case ERR_ANSWER: return "Неверный ответ";
				case ERR_PORT: return "Порт закрыт или ошибка передачи";
			}
			return "Ошибка " + err;
		}
		#endregion
	}
}
