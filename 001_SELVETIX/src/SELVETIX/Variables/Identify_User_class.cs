/*
 * Keeps the user list, the current selection, and each user's password and access rights. The
 * constructor seeds the list with a full-access user. AddUser appends users with unique default
 * names and Index values, and CurrentUserID selects one by list position. Each UserClass saves
 * itself to a User.rmt file in a folder named after its Index, so Index rather than list position
 * links a user to its file. Lists are locked on SyncRoot while they are changed.
 */
using System;
using System.Collections;
using OpenNETCF.Drawing;

namespace SELVETIX.Variables
{
    public class Identify_User_class
    {
        public ArrayList User = new ArrayList();

        public int MaxUserCount = 20;

        /// <summary>
        /// -1 means no user is selected.
        /// </summary>
        private int pCurrentUserID = -1;
        public int CurrentUserID
        {
            // Logs the old and new names only when the id changes and points at an existing user.
            // Moving to -1 or past the end of the list changes the id silently.
            set
            {
                string a = "";
                string b = "";
                if (value != pCurrentUserID)
                {
                    if (CurrentUser != null) a = CurrentUser.Name;
                    else a = "";
                    pCurrentUserID = value;
                    if (CurrentUser != null)
                    {
                        b = CurrentUser.Name;
                        
                        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Вход в меню/смена пользователя: " + a + "->" + b, 0));
                    }

                }
            }
            get { return pCurrentUserID; }
        }
        public UserClass CurrentUser
        {
            get
            {
                // -1 and positions past the end of the list give null.
                if (CurrentUserID == -1) return null;
                if (CurrentUserID >= User.Count) return null;
                return (UserClass)User[CurrentUserID];
            }
        }
        /// <summary>
        /// The default name uses the number Count+1, raised until no user has that name. With two
        /// users and one already numbered 3, the new user gets 4. Index is one above the largest
        /// existing Index, so with indexes 1 and 4 the new one is 5.
        /// </summary>
        public void AddUser(string need)
        {
            int max = 0;
            byte i = (byte)(User.Count + 1); string newName = "Пользователь " + i.ToString();
            lock (User.SyncRoot)
            {
                byte f = 1;
                // Rescans from the start after each bump, because the next number may also be
                // taken.
                while (f == 1)
                {
                    f = 0;
                    foreach (UserClass user in User)
                    {
                        if (user.Name == newName)
                        {
                            i = (byte)(i + 1);
                            newName = "Пользователь " + i.ToString();
                            f = 1;
                            break;
                        }
                    }
                }

                foreach (UserClass user in User)
                    if (user.Index > max) max = user.Index;

                max++;
               ((UserClass)User[User.Add(new UserClass(newName, ""))]).Index = max;

                User.TrimToSize();
            }
            // Raised after the lock is released.
            Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Добавлен пользователь: " + newName + ".", 0));
        }

        /// <summary>
        /// The first user gets the int.MaxValue marker, which AccessGrantedFor accepts for any
        /// level.
        /// </summary>
        public Identify_User_class()
        {
            ((UserClass)User[User.Add(new UserClass("Администратор", "0"))]).AddAccessedElement(int.MaxValue); 
            User.TrimToSize();
        }

        public class UserClass : NamesClass
        {

            public string Getstr_Pass()
            {
                return Password;
            }
            public void Setstr_Pass(string pss)
            {
                Password = pss;
            }
            public string Password = "";
            /// <summary>
            /// Empty strings are ignored, so a blank password line in a settings file keeps the
            /// current password. Setstr_Pass accepts any value.
            /// </summary>
            public  void Set_Password(string val)
            {
                if (val.Length > 0)
                    Password = val;
            }

            public ArrayList AccessList = new ArrayList();

            public UserClass(string Name, string Password)
            {
                this.Name = Name;
                this.Password = Password;
                AccessList.TrimToSize();
            }

            private string SupervizorPassword = "<SUPERVISOR_PASSWORD>";
            private string SupervizorPassword1 = "<SUPERVISOR_PASSWORD_2>";

            private bool pSupervizored;
            /// <summary>
            /// The setter discards its value; only IsCorrectPassword changes the flag.
            /// </summary>
            public  bool Supervizored
            {
                set { }
                get { return pSupervizored; }
            }
            /// <summary>
            /// First resets Supervizored. Then it accepts either supervisor password (setting the
            /// flag), any input when the user's password is empty, or an exact match.
            /// </summary>
            public bool IsCorrectPassword(string Pass)
            {
                pSupervizored = false;
                if (Pass == SupervizorPassword || Pass == SupervizorPassword1)
                {
                    pSupervizored = true;
                    return true;
                }
                if (Password == "") return true;
                if (Pass == Password) return true;
                return false;
            }
            public void AddAccessedElement(int NewElement)
            {
                // int.MaxValue stores a full-access entry. Other values above the last AccessArray
                // position are clamped to it, and the entry's name is taken from the array.
                if (NewElement == int.MaxValue)
                { lock (AccessList.SyncRoot) { AccessList.Add(new AccessClass("Полный доступ", NewElement)); } }
                else
                {

                    if (NewElement >= Constants_Enums.AccessArray.Length) NewElement = Constants_Enums.AccessArray.Length - 1;
                    lock (AccessList.SyncRoot)
                    { AccessList.Add(new AccessClass(Constants_Enums.AccessArray[NewElement], NewElement)); }
                }
            }
            public void RemoveAccessedElement(int index)
            {
                lock (AccessList.SyncRoot) { AccessList.RemoveAt(index); }
            }
            /// <summary>
            /// True for an exact level match or for any full-access entry.
            /// </summary>
            public bool AccessGrantedFor(int Level)
            {
                lock (AccessList.SyncRoot)
                {
                    foreach (AccessClass item in AccessList)
                    {
                        if (item.AccessIndex == Level || item.AccessIndex == int.MaxValue)
                            return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Reads the layout SaveSettings writes: name, password, then one access index per
            /// line. A missing folder returns false quietly, while a missing file raises an error
            /// event first. Lines StrToInt reports with a nonzero result are skipped. Access
            /// entries are added to the current list rather than replacing it.
            /// </summary>
            public bool LoadSettings()
            {
                System.IO.StreamReader SR =null;
                string readedChars = "";
                byte result = 0;
                bool flag = true; int rr = 0;
                string folder = Constants_Enums.ProjectsStorage + "\\Users\\" + Index;
                try
                {
                    if (System.IO.Directory.Exists(folder) == false) return false;
                    if (System.IO.File.Exists(@folder + "\\User.rmt") == false)
                    {
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл пользователя не найден.",0));
                        return false;
                    }
                     SR = new System.IO.StreamReader(@folder + "\\User.rmt");
                    Set_Name(SR.ReadLine());
                    Set_Password(SR.ReadLine());
                    readedChars = SR.ReadLine();
                    while (readedChars != null)
                    {
                        rr = StrToInt(readedChars, out result);
                        if (result == 0) AddAccessedElement(rr);
                        readedChars = SR.ReadLine();
                    }

                }
                catch (Exception ex)
                {
                    // Any read failure is reported and turns the result false. The reader is still
                    // closed in finally.
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров пользователя " + Name + "." + ex.Message,0));
                    flag = false;
                }
                finally
                {
                    if (SR != null) SR.Close();
                    
                }
                return flag;
            }

            /// <summary>
            /// File.Create replaces any earlier file, and the line layout matches what LoadSettings
            /// expects. On failure it raises an error event and returns false.
            /// </summary>
            public bool SaveSettings()
            {
                System.IO.StreamWriter SW =null;
                string folder = Constants_Enums.ProjectsStorage + "\\Users\\" + Index;
                bool flag = true;
                try
                {
                    if (System.IO.Directory.Exists(folder) == false)
                        System.IO.Directory.CreateDirectory(folder);

                    System.IO.FileStream FS = System.IO.File.Create(@folder + "\\User.rmt");
                   SW = new System.IO.StreamWriter(FS);
                    SW.WriteLine(Name);
                    SW.WriteLine(Password);
                    lock (AccessList.SyncRoot) 
                    {foreach (AccessClass _a in AccessList)
                    {
                        SW.WriteLine(_a.AccessIndex.ToString());
                    }}
                }
                catch (Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров пользователя " + Name + "." + ex.Message,0));
                    flag = false;
                }
                finally
                {
                    if (SW != null)
                    {
                        // Flush before Close writes out buffered lines, even when the try block
                        // stopped partway.
                        SW.Flush(); SW.Close();
                    }
                }
                return flag;
            }

            /// <summary>
            /// Removes the user's whole Index folder recursively. A failure only raises an error
            /// event.
            /// </summary>
            public void DeleteSettings()
            {
                string folder = Constants_Enums.ProjectsStorage + "\\Users\\" + Index;
                try
                {
                    if (System.IO.Directory.Exists(folder) == true)
                        System.IO.Directory.Delete(folder, true);
                }
                catch (Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this,
                        new ErrorEventArgs("Ошибка удал. файла параметров пользователя " + Name + "." + ex.Message,0));
                }
            }


            /// <summary>
            /// A named access right; AccessGrantedFor matches AccessIndex against the requested
            /// level.
            /// </summary>
            public class AccessClass : NamesClass
            {
                public AccessClass(string Name, int ID)
                {
                    this.Name = Name;
                    AccessIndex = ID;
                }
                public int AccessIndex;
            }

        }
    }
}
