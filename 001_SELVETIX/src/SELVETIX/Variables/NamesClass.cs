/*
 * Base class for named items that carry a value, a state code, a line state and a last-update
 * time. Set_Name filters a name against the virtual keyboard alphabets and swaps Cyrillic
 * look-alike letters for Latin ones. Value text depends on State, and time deltas are measured
 * against the parent device's clock. The string conversion helpers report failure through an out
 * byte code instead of throwing.
 */
using System;
using SELVETIX.Variables;
namespace SELVETIX.Variables
{
	public class NamesClass
	{
		//Main class for storing Names/Values
		public string Name;
		public bool Name_new=false;
		public int Index;
		public double pValue=0;
		public DeviceVariables ParentDevice;
		/// Current state of value
		public byte State;
		//current channel line state
		public byte LineState;

		//LastValTime.
		public DateTime LastValTime=DateTime.Now;

		public bool ReFreshLine=false;

		public bool Deleted=false;

		/// <summary>
		/// Trims the input and cuts it to 20 characters. Input that matches the current name or is
		/// empty changes nothing.
		/// </summary>
		public void Set_Name(string val)
		{
			try
			{
				string ValidChars="";
				string tempname = val.Trim();
				if (tempname.Length>20)
				{
					tempname=tempname.Substring(0,20);
				}
				if (tempname != this.Name && tempname.Length > 0)
				{
					bool DetectFlag=false;
					char C=new char();
					// Each character is lowercased and looked up in rows 0–3 of both alphabets and
					// in row 4 of the Russian one only. Found characters are kept in their
					// original case, and the rest are dropped.
					foreach (char tchar in tempname)
					{

						C=char.ToLower(tchar);
						DetectFlag = false;
						for (int i=0; i<5; i++)
						{
							for (int j=0; j<14; j++)
							{
								if (i<4)
								{
									if (C != Menu.VirtualKeyboard.VirtualKeyboardFullForm.Alphabet_eng[i,j] && C != Menu.VirtualKeyboard.VirtualKeyboardFullForm.Alphabet_rus[i,j]) continue;
									ValidChars+=tchar;
									DetectFlag=true;
									break;
								}
								else 
								{
									if (C != Menu.VirtualKeyboard.VirtualKeyboardFullForm.Alphabet_rus[i,j] ) continue;
									ValidChars+=tchar;
									DetectFlag=true;
									break;
								}
							}
							if (DetectFlag) break;
						}
					}
					if (ValidChars.Length>0)
					{
						// Trailing dots are removed, trimming after each one. For example, "A . ."
						// becomes "A".
						while(ValidChars[ValidChars.Length-1]=='.')
						{
							ValidChars = ValidChars.Remove(ValidChars.Length-1,1);
							ValidChars=ValidChars.Trim();
						}
					}
					else
					{
						return;
					}
					if (ValidChars.Length>0)
					{
						string Last="";
						// Cyrillic letters that look like Latin ones are replaced, and З becomes
						// the digit 3. For example, "Тест" becomes "Tecт", because lowercase т has
						// no case.
						foreach (char tchar in ValidChars)
						{
							switch (tchar)
							{
								case 'А':
									Last+='A';
									break;
								case 'а':
									Last+='a';
									break;
								case 'В':
									Last+='B';
									break;
								case 'С':
									Last+='C';
									break;
								case 'с':
									Last+='c';
									break;
								case 'Е':
									Last+='E';
									break;
								case 'е':
									Last+='e';
									break;
								case 'Н':
									Last+='H';
									break;
								case 'К':
									Last+='K';
									break;
								case 'М':
									Last+='M';
									break;
								case 'О':
									Last+='O';
									break;
								case 'о':
									Last+='o';
									break;
								case 'Р':
									Last+='P';
									break;
								case 'р':
									Last+='p';
									break;
								case 'Т':
									Last+='T';
									break;
								case 'Х':
									Last+='X';
									break;
								case 'х':
									Last+='x';
									break;
								case 'у':
									Last+='y';
									break;
								case 'З':
									Last+='3';
									break;
								default:
									Last+=tchar;
									break;
							}
						}
						Name=Last;
					}
					else
					{
						return ; 
					}
					// Name_new is set only when a non-empty cleaned name was stored.
					this.Name_new = true;
				}
			}
			catch(System.Exception ec)
			{
				Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Неверное имя. Ошибка обработки строки. "+ec.Message,0));
			}
	}
		public string Get_Name()
		{
			return Name;
		}
		/// <summary>
		/// State 0 gives four decimals, so 12.5 becomes "12.5000" with the current culture's
		/// separator. Any other state returns the GetError text.
		/// </summary>
		public string Get_ValueRounded()
		{
			if (State == 0)
			{
				return pValue.ToString("#0.0000");
			}
			return GetError();
	}
				public string Get_Value()
		{
			return(pValue.ToString());
		}

		/// <summary>
		/// Uses ParentDevice.Now_Time, not the system clock, so ParentDevice must be set first.
		/// </summary>
		public double GetDeltaMinutes()
		{
			return (ParentDevice.Now_Time.Subtract(LastValTime).TotalMinutes);
		}

		public double GetDeltaSec()
		{
			return (ParentDevice.Now_Time.Subtract(LastValTime).TotalSeconds);
		}

		public double GetDeltaHour()
		{
			return (ParentDevice.Now_Time.Subtract(LastValTime).TotalHours);
		}
		public string Get_SLineState()
		{
			return Constants_Enums.ChanLineState[LineState];
		}

		/// <summary>
		/// Codes without a case of their own fall to the same text as code 2.
		/// </summary>
		public string GetError()
		{
			switch(State)
			{
				case 0:
					return "";
				case 1:
					return "-AL-";
				case 2:
					return "Ошибка";
				case 3:
					return "Обрыв";
				case 99:
					return "Связь";
				case 154:
					return "Calc";
				case 155:
					return "Pcalc";
				case 183:
					return "----------------";
				default:
					return "Ошибка";
			}
		}

		#region Converting string to numerical types
		/// <summary>
		/// Err is 0 on success, 1 for an empty string, 2 when the conversion fails, and 3 for null.
		/// Any failure returns 0. For example, "300" overflows a byte and gives Err 2.
		/// </summary>
		public byte StrToByte(string val, out byte Err)
		{
			if (val==null) 
			{
				Err=3; // Ошибка строки.
				return 0;
			}
			byte ret=0;
			if (val.Length>0)
			{
				try
				{
					ret=System.Convert.ToByte(val);
				}
				catch
				{
					Err = 2; //Ошибка преобразования в число
					return 0;
				}
			}
			else
			{
				Err=1; //пустая строка				
				return 0;
			}
			Err=0;
			return ret;
		}
		public int StrToInt(string val, out byte Err)
		{
			if (val==null) 
			{
				Err=3; // Ошибка строки.
				return 0;
			}
			int ret=0;
			if (val.Length>0)
			{
				try
				{
					ret=System.Convert.ToInt32(val);
				}
				catch
				{
					Err = 2; //Ошибка преобразования в число
					return 0;
				}
			}
			else
			{
				Err=1; //пустая строка				
				return 0;
			}
			Err=0;
			return ret;
		}

		public double StrToFloat(string val, out byte Err)
		{
			double ret=0;
			if (val==null) 
			{
				Err=3; // Ошибка строки.
				return 0;
			}
			if (val.Length>0)
			{
				try
				{
					ret=System.Convert.ToDouble(val);
				}
				catch 
				{
					Err = 2; //Ошибка преобразования в float
					return 0;
				}
			}
			else
			{
				Err=1; //пустая строка				
				return 0;
			}
			Err=0;
			return ret;
		}
		/// <summary>
		/// On failure it returns 1 January of year 1 with Err set.
		/// </summary>
		public DateTime StrToDateTime(string val, out byte Err)
		{
			DateTime ret=new DateTime(1,1,1);
			if (val==null) 
			{
				Err=3; // Ошибка строки.
				return ret;
			}
			if (val.Length>0)
			{
				try
				{
					ret=System.Convert.ToDateTime(val);
				}
				catch
				{
					Err = 2; //Ошибка преобразования в число
					return ret;
				}
			}
			else
			{
				Err=1; //пустая строка				
				return ret;
			}
			Err=0;
			return ret;
		}
		#endregion

}
}
