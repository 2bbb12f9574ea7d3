/*
 * Holds the user list, the index of the current user, and each user's password and access rights,
 * which are stored in a per-user folder. The constructor puts an administrator with full access at
 * position 0. Setting CurrentUserID raises an event naming the old and new users. AddUser picks a
 * free name and a new folder index. UserClass reads and writes a text file holding the name line,
 * then the password line, then one access index per line.
 */
using System;
using System.Collections;
using SELVETIX.Variables;
namespace SELVETIX.Variables
{
	public class Identify_User_class
	{
		public ArrayList User = new ArrayList();

		public int MaxUserCount = 20;

		public int CurrentUserID
		{
			get
			{
				return pCurrentUserID;
			}
			set
			{
				string ChanN1="";
				string ChanN2="";
				// Only a real change is logged. The event fires only when the new ID resolves to
				// an existing user.
				if (value != pCurrentUserID)
				{
					if (this.CurrentUser!=null)
					{
						ChanN1= this.CurrentUser.Name;
					}
					else
					{
						ChanN1="";
					}
					pCurrentUserID = value;
					if (this.CurrentUser!=null)
					{
						ChanN2=this.CurrentUser.Name;
					Constants_Enums.SetEVENTEvent(this,new EVENTEventArgs("Вход в меню/смена пользователя: "+ChanN1+"->"+ChanN2,0));
				}
					}
			}
		}
		private int pCurrentUserID = -1;
		public Identify_User_class.UserClass CurrentUser
		{
			get
			{
				// Returns null for -1 or an index past the list end, so callers must check before
				// using the user.
				if( CurrentUserID == -1 ) return (Identify_User_class.UserClass)null;
				else if( CurrentUserID >= User.Count ) return (Identify_User_class.UserClass)null;
				else return (Identify_User_class.UserClass)User[CurrentUserID];
			}
		}
		public Identify_User_class()
		{
			// ArrayList.Add returns the new item's position, which is used to fetch the item
			// straight back. The administrator's Index stays at the field default of 0.
			Identify_User_class.UserClass Need = (UserClass)User[User.Add(new UserClass("Администратор","0"))];
			Need.AddAccessedElement(Int32.MaxValue);
			User.TrimToSize();
		}
		public void AddUser(string need)
		{
			int MaxIndex=0;
			// The name number starts at the list count plus one. For example, with two users it
			// tries "Пользователь 3" first.
			byte n=(byte)(User.Count+1);
			byte success=1;
			string name="Пользователь "+n;
			lock(User.SyncRoot)
			{
				// After every bump the whole list is scanned again, because an earlier entry may
				// already hold the new name.
				while(success==1)
				{
					success=0;
					foreach (UserClass N in User)
					{
						if (N.Name==name)
						{
							n++;
							name="Пользователь "+n;
							success=1;
							break;
						}
					}
				}
				// Index names the settings folder. It is set one above the largest existing Index
				// rather than the list position, so indices 0, 1 and 4 give 5.
				foreach(UserClass N in User)
				{
					if (N.Index>MaxIndex) MaxIndex=N.Index;
				}

				MaxIndex=MaxIndex+1;
				// New users get an empty password, which IsCorrectPassword accepts for any input.
				UserClass temp=(UserClass)User[User.Add(new UserClass(name,""))];
				temp.Index=MaxIndex;

				User.TrimToSize();
			}
			Constants_Enums.SetEVENTEvent(this,new EVENTEventArgs("Добавлен пользователь: "+name+".",0));
		}

		public class UserClass : Variables.NamesClass
		{
			public string Password="";
			string SupervizorPassword="SUPERVISOR_PASSWORD_1";
			string SupervizorPassword1="SUPERVISOR_PASSWORD_2";
			bool pSupervizored;
			public ArrayList AccessList = new ArrayList();
			public UserClass(string Name, string Password)
			{
				this.Name=Name;
				this.Password=Password;
				AccessList.TrimToSize();
			}

			public string Getstr_Pass()
			{
				return this.Password;
			}
			public void Setstr_Pass(string pss)
			{
				Password=pss;
			}

			/// <summary>
			/// Empty input is ignored, so this cannot clear a password. Setstr_Pass can.
			/// </summary>
			public void Set_Password(string val)
			{
				if (val.Length>0)
				{
					Password = val;
				}
			}

			/// <summary>
			/// The value is set only by IsCorrectPassword and reflects its most recent call.
			/// </summary>
			public bool Supervizored
			{
				get
				{
					return this.pSupervizored;
				}
				set
				{
				}
			}

			/// <summary>
			/// The flag is reset on every check. Either supervisor string passes and sets the flag.
			/// Otherwise an empty stored password passes anything, and a non-empty one needs an
			/// exact match.
			/// </summary>
			public bool IsCorrectPassword(string Pass)
			{
				pSupervizored=false;
				if (Pass==SupervizorPassword||Pass==SupervizorPassword1) 
				{
					pSupervizored=true;
					return true;
				}
				if (Password=="")
				{
					return true;
				}
				if (Pass==Password)
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Int32.MaxValue is the full-access marker. Other values at or beyond AccessArray's
			/// length are clamped to its last entry; for example, with a length of 10, an input of
			/// 15 becomes 9.
			/// </summary>
			public void AddAccessedElement(int NewElement)
			{
				if (NewElement == Int32.MaxValue)
				{
					lock(AccessList.SyncRoot)
					{
						AccessList.Add(new AccessClass("Полный доступ",NewElement));
					}
				}
				else
				{
					if (NewElement >= Constants_Enums.AccessArray.Length)
						NewElement = Constants_Enums.AccessArray.Length - 1;

					lock(AccessList.SyncRoot)
					{
						AccessList.Add(new AccessClass(Constants_Enums.AccessArray[NewElement],NewElement));
					}
				}
			}
			
			public void RemoveAccessedElement(int index)
			{
				lock(AccessList.SyncRoot)
				{
					AccessList.RemoveAt(index);
				}
			}
			
			/// <summary>
			/// Grants access if any entry matches Level exactly or is the full-access marker.
			/// </summary>
			public bool AccessGrantedFor(int Level)
			{
				lock(AccessList.SyncRoot)
				{
					foreach (AccessClass an in AccessList)
					{
						if (an.AccessIndex == Level || an.AccessIndex == Int32.MaxValue) return true;
					}
				}
				return false;
			}
			/// <summary>
			/// Returns false silently when the folder is missing, and raises an error event when
			/// the file is missing. Access entries are appended to the existing list rather than
			/// replacing it.
			/// </summary>
			public bool LoadSettings()
			{
				string tstr;
				byte Err=0;
				bool Success=true;
				int q=0;

				System.IO.StreamReader sr=null;
				string PDirectory = Constants_Enums.ProjectsStorage+"\\Users\\"+this.Index.ToString();
				try
				{
					if (!System.IO.Directory.Exists(PDirectory))
					{
						return false;
					}
					//Here starts the loading procedure
					if (!System.IO.File.Exists(PDirectory+"\\User.rmt"))
					{
						Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл пользователя не найден.",0));
						return false;
					}
					sr = new System.IO.StreamReader(PDirectory+"\\User.rmt");
					// Set_Name may leave the name unchanged if the stored line cleans down to
					// nothing.
					this.Set_Name(sr.ReadLine());
					this.Set_Password(sr.ReadLine());
					tstr = sr.ReadLine();
					while (tstr!=null)
					{
						q=this.StrToInt(tstr, out Err);
						// Lines that are blank or non-numeric give a non-zero Err and are skipped.
						if (Err==0)
						{
							this.AddAccessedElement(q);
						}
						tstr=sr.ReadLine();
					}					
				}
				catch (Exception ec)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров пользователя "+this.Name+"."+ec.Message,0));
					Success=false;
				}
				finally
				{
					if (sr!=null)
					{
						sr.Close();
					}
				}
				return Success;
			}

			/// <summary>
			/// Writes the same layout that LoadSettings reads. File.Create overwrites any earlier
			/// file.
			/// </summary>
			public bool SaveSettings()
			{
				System.IO.StreamWriter sw=null;
				string PDirectory = Constants_Enums.ProjectsStorage+"\\Users\\"+this.Index.ToString();
				bool Success = true;
				try
				{
					if (System.IO.Directory.Exists(PDirectory)==false)
					{
						System.IO.Directory.CreateDirectory(PDirectory);
					}
					//Here starts the saving procedure
					System.IO.FileStream fs = System.IO.File.Create(PDirectory+"\\User.rmt");
					sw = new System.IO.StreamWriter(fs);
						
					sw.WriteLine(this.Name);
					sw.WriteLine(this.Password);
					lock(this.AccessList.SyncRoot)
					{
						foreach(AccessClass f in this.AccessList)
						{
							sw.WriteLine(f.AccessIndex.ToString());
						}
					}
				}
				catch (Exception ec)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров пользователя "+this.Name+"."+ec.Message,0));
					Success=false;
				}
				finally
				{
					if (sw!=null)
					{
						sw.Flush();
						sw.Close();
					}
				}
				return Success;
			}
			
			/// <summary>
			/// Removes the user's whole folder recursively. Failures are reported as an error event
			/// and not thrown.
			/// </summary>
			public void DeleteSettings()
			{
				string PDirectory=Constants_Enums.ProjectsStorage+"\\Users\\"+this.Index.ToString();
				try
				{
					if (System.IO.Directory.Exists(PDirectory))
					{
						System.IO.Directory.Delete(PDirectory,true);
					}
				}
				catch (Exception ee)
				{
					Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удал. файла параметров пользователя "+this.Name+"."+ee.Message,0));
				}				
			}

			public class AccessClass : Variables.NamesClass
			{
				public int AccessIndex;
				public AccessClass(string Name,int ID)
				{
					this.Name=Name;
					AccessIndex = ID;
				}
			}
		}
	}
}
