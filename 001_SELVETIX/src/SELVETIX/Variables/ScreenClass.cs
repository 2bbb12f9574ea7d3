/*
 * Holds the configuration of one display screen of a device and lays it out on the main form. The
 * screen owns two channel lists, Pen for analog and DPen for discrete, plus four nested settings
 * objects: Graphic, Gistogram, Table and Mnemo, where Mnemo holds placed visual components. Each
 * nested object keeps a back reference to its ScreenClass to reach the parse helpers, the screen
 * Index and ParentDevice.PrjName, which together name its folder under Constants_Enums.PrjDir.
 * Settings persist as plain text files with one value per line, so each LoadSettings must read
 * lines in exactly the order its SaveSettings writes them. ShowScreen drops channels marked
 * deleted and then splits the given rectangle among the MainForm panels according to Type, Align
 * and the sub-objects' Visible flags; HideScreen ends those panels again.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Visual_components = Registrator_RMT59_V2.Visual_components;


namespace SELVETIX.Variables
{
    #region класс ScreenClass экран
    /// <summary>
    /// One screen of ParentDevice. Pen and DPen are ArrayLists that ShowScreen, LoadSettings and
    /// SaveSettings lock through SyncRoot, while the structural methods and the Align and Type
    /// setters lock the screen object itself, so a layout pass and a change to the lists or mode do
    /// not interleave.
    /// </summary>
    public class ScreenClass:NamesClass
    {
        /// <summary>
        /// Cap on the Pen list, applied only by LoadSettings when it rebuilds Pen from
        /// PenArray.rmt, and only for screens whose Type is not 1; AddPen does not check it.
        /// </summary>
        public int MaxPenCount = 12;
        public int MaxDPenCount = 16;
        #region Переменные
        #region Общие переменные
        /// <summary>
        /// Index into Constants_Enums.ScreenAlign, kept in range by Set_Align. ShowScreen uses
        /// value 0 for one family of layouts and every other value for a second family.
        /// </summary>
        public byte Align;
        /// <summary>
        /// Holds PenClass objects in display order; an entry can be the very object held in
        /// ParentDevice.Pen, so live values read by the panels come straight from the device list.
        /// Entries whose Deleted flag is set are dropped at the next ShowScreen.
        /// </summary>
        public ArrayList Pen = new ArrayList();
        /// <summary>
        /// Holds DPenClass objects; each is saved to its own numbered subfolder under DPenData, and
        /// the list order becomes the folder numbering on save.
        /// </summary>
        public ArrayList DPen = new ArrayList();
        /// <summary>
        /// Index into Constants_Enums.ScreenType. ShowScreen handles 0 as the composite layout, 1
        /// as TablePerfF alone and 2 as MnemoF alone; LoadSettings also lets a Type 1 screen exceed
        /// MaxPenCount.
        /// </summary>
        public byte Type;
        public bool UpBtn;
        public bool DownBtn;
        #endregion
        #region Переменные для таблицы аналоговых данных
        /// <summary>
        /// Bounded to 1..20 by Set_RowCount; the default sits on the upper bound. ColCount below is
        /// bounded to 1..12 by Set_ColCount.
        /// </summary>
        public byte RowCount = 20;
        public byte ColCount = 12;
        #endregion
        #region Раздел отображения для табличной формы
        public DateTime TimeToShow = Menu.Time.GetDateTime();
        #endregion
        #region объекты экрана
        //Графика
        public GraphicClass Graphic;
        /// <summary>
        /// Settings of the Graphic panel. Each byte field that picks from a Constants_Enums table
        /// has a setter that clamps the value to the last table entry, so the Getstr_ and Getcol_
        /// methods can index the table without a range error as long as values arrive through those
        /// setters.
        /// </summary>
        public class GraphicClass : NamesClass
        {
            //Осуществляет действия с данными графика
            private ScreenClass ParentScreen;
            //Графика
            public byte Visible = 1;
            /// <summary>
            /// Index into Constants_Enums.PaperSpeed. Set_PaperSpeed raises PaperSpeed_new on every
            /// call, even when the value does not change, and the flag also starts out true.
            /// </summary>
            public byte PaperSpeed = 7;
            public bool PaperSpeed_new = true;
            public byte PaperColor;
            public byte GridEnable = 1;
            public byte GridStep = 20;
            /// <summary>
            /// Bounded to 1..100 by Set_ShkalaNumElements; it is the last line of Graph.rmt.
            /// </summary>
            public byte ShkalaNumElements = 6;
            public byte GridColor = 9;
            public byte Scale;
            /// <summary>
            /// Width in pixels that ShowScreen reserves per discrete channel when DiskrEnable is 1;
            /// for example 4 DPen entries give a 100 pixel strip. It is not saved, so it always
            /// starts at this default.
            /// </summary>
            public int MinPixForOneDiskr = 25;
            public byte UstEnable;
            public byte PerfEnable = 1;
            public byte PenEnable = 1;
            public byte TimeEnable = 1;
            public byte DateEnable = 1;
            public byte FontColor = 1;
            /// <summary>
            /// When 1, ShowScreen gives the DiskretF panel a strip beside or below the graph; any
            /// other value leaves the whole area to the graph.
            /// </summary>
            public byte DiskrEnable;
            /// <summary>
            /// The attribute keeps OkReady out of runtime serialization, and SaveSettings does not
            /// write it either, so it starts false after every load.
            /// </summary>
            [NonSerialized]
            public bool OkReady;

            #region Свойства
            /// <summary>
            /// Clamps rather than rejects: with a two-entry OnOff table a loaded 7 becomes 1. The
            /// same clamp pattern is used by every byte setter in this class, so Getstr_Visible can
            /// index OnOff directly.
            /// </summary>
            public void Set_Visible(byte val)
            {
                if(val >= Constants_Enums.OnOff.Length)
                    val = (byte)(Constants_Enums.OnOff.Length - 1);
                Visible = val;
            }
            public byte Get_Visible()
            {
                return Visible;
            }
            public string Getstr_Visible()
            {
                return Constants_Enums.OnOff[Visible];
            }
            /// <summary>
            /// Clamps to the last PaperSpeed entry and then raises PaperSpeed_new, so a reader of
            /// the flag sees that a speed was set even if the value is the same as before.
            /// </summary>
            public void Set_PaperSpeed(byte val)
            {
                if(val >= Constants_Enums.PaperSpeed.Length)
                    val = (byte)(Constants_Enums.PaperSpeed.Length - 1);
                PaperSpeed = val;
                PaperSpeed_new = true;
            }
            public byte Get_PaperSpeed()
            {
                return PaperSpeed;
            }
            public string Getstr_PaperSpeed()
            {
                return Constants_Enums.PaperSpeed[PaperSpeed];
            }
            public void Set_PaperColor(byte val)
            {
                if(val >= Constants_Enums.ColorList.Length)
                    val = (byte)(Constants_Enums.ColorList.Length - 1);
                PaperColor = val;
            }
            public byte Get_PaperColor()
            {
                return PaperColor;
            }
            /// <summary>
            /// Returns the Color at PaperColor in ColorList; this is in range only because
            /// Set_PaperColor clamps, so a direct write to the public field can bypass that
            /// guarantee.
            /// </summary>
            public Color Getcol_PaperColor()
            {
                return Constants_Enums.ColorList[PaperColor];
            }
            public void Set_GridEnable(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                GridEnable = val;
            }
            public byte Get_GridEnable()
            {
                return GridEnable;
            }
            public string Getstr_GridEnable()
            {
                return Constants_Enums.YesNo[GridEnable];
            }
            /// <summary>
            /// Parses the text through the parent screen's StrToInt and accepts only 5..60 with err
            /// 0; for example "70", "3" or text that does not parse leave the current GridStep
            /// unchanged with no report.
            /// </summary>
            public void Set_GridStep(string val)
            {
                byte err = 0;
                int value = 0;
                value = ParentScreen.StrToInt(val, out err);
                if(value >= 5 && value < 61 && err == 0)
                    GridStep = (byte)value;
            }
            public string Getstr_GridStep()
            {
                return GridStep.ToString();
            }
            /// <summary>
            /// Accepts 1..100 with err 0 only; an out-of-range or unparsable value keeps the
            /// previous count, so a bad line in Graph.rmt leaves the default of 6.
            /// </summary>
            public void Set_ShkalaNumElements(string val)
            {
                byte err = 0;
                int value = 0;
                value = ParentScreen.StrToInt(val, out err);
                if(value >= 1 && value <= 100 && err == 0)
                    ShkalaNumElements = (byte)value;
            }
            public string Getstr_ShkalaNumElements()
            {
                return ShkalaNumElements.ToString();
            }
            public void Set_GridColor(byte val)
            {
                if(val >= Constants_Enums.ColorList.Length)
                    val = (byte)(Constants_Enums.ColorList.Length - 1);
                GridColor = val;
            }
            public byte Get_GridColor()
            {
                return GridColor;
            }
            public Color Getcol_GridColor()
            {
                return Constants_Enums.ColorList[GridColor];
            }
            /// <summary>
            /// Clamps to the last GraphicScale entry. Unlike the Gistogram version, it changes no
            /// pixel sizes.
            /// </summary>
            public void Set_Scale(byte val)
            {
                if(val >= Constants_Enums.GraphicScale.Length)
                    val = (byte)(Constants_Enums.GraphicScale.Length - 1);
                Scale = val;
            }
            public byte Get_Scale()
            {
                return Scale;
            }
            public string Getstr_Scale()
            {
                return Constants_Enums.GraphicScale[Scale];
            }
            public void Set_UstEnable(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                UstEnable = val;
            }
            public byte Get_UstEnable()
            {
                return UstEnable;
            }
            public string Getstr_UstEnable()
            {
                return Constants_Enums.YesNo[UstEnable];
            }
            public void Set_PerfEnable(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                PerfEnable = val;
            }
            public byte Get_PerfEnable()
            {
                return PerfEnable;
            }
            public string Getstr_PerfEnable()
            {
                return Constants_Enums.YesNo[PerfEnable];
            }
            public void Set_PenEnable(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                PenEnable = val;
            }
            public byte Get_PenEnable()
            {
                return PenEnable;
            }
            public string Getstr_PenEnable()
            {
                return Constants_Enums.YesNo[PenEnable];
            }
            public void Set_TimeEnable(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                TimeEnable = val;
            }
            public byte Get_TimeEnable()
            {
                return TimeEnable;
            }
            public string Getstr_TimeEnable()
            {
                return Constants_Enums.YesNo[TimeEnable];
            }
            public void Set_DateEnable(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                DateEnable = val;
            }
            public byte Get_DateEnable()
            {
                return DateEnable;
            }
            public string Getstr_DateEnable()
            {
                return Constants_Enums.YesNo[DateEnable];
            }
            public void Set_FontColor(byte val)
            {
                if(val >= Constants_Enums.ColorList.Length)
                    val = (byte)(Constants_Enums.ColorList.Length - 1);
                FontColor = val;
            }
            public byte Get_FontColor()
            {
                return FontColor;
            }
            public Color Getcol_FontColor()
            {
                return Constants_Enums.ColorList[FontColor];
            }
            /// <summary>
            /// Stores whether ShowScreen reserves a DiskretF strip next to the graph; values past
            /// the YesNo table are clamped to its last entry.
            /// </summary>
            public void Set_DiskrEnable(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                DiskrEnable = val;
            }
            public byte Get_DiskrEnable()
            {
                return DiskrEnable;
            }
            public string Getstr_DiskrEnable()
            {
                return Constants_Enums.YesNo[DiskrEnable];
            }
            
            #endregion
            /// <summary>
            /// The back reference is required by Set_GridStep, Set_ShkalaNumElements and both file
            /// methods, which go through ParentScreen for parsing, the project name, the screen
            /// Index and the Name used in error text.
            /// </summary>
            public GraphicClass(ScreenClass ParentScreen)
            {
                this.ParentScreen = ParentScreen;
            }
            #region Загрузка сохранение конфигурации

            /// <summary>
            /// Reads Graph.rmt line by line in the exact order SaveSettings writes it: Visible,
            /// PaperSpeed, PaperColor, GridEnable, GridStep, GridColor, Scale, UstEnable,
            /// PerfEnable, PenEnable, TimeEnable, DateEnable, FontColor, DiskrEnable,
            /// ShkalaNumElements. Each value goes through its setter, so range limits hold after
            /// loading.
            /// </summary>
            public void LoadSettings()
            {
                StreamReader f = null;
                string FName = "";
                byte err = 0;
                byte val = 0;
                // The folder is PrjDir + project name + Screens + screen Index + Graph, so
                // changing the screen Index moves where settings are read from.
                string path = Constants_Enums.PrjDir + ParentScreen.ParentDevice.PrjName + "\\Screens\\" +
                    ParentScreen.Index.ToString() + "\\Graph";
                try
                {
                    // A missing folder returns quietly and keeps the defaults; only a folder
                    // without Graph.rmt raises an error event.
                    if(!Directory.Exists(path)) return;
                    if(!File.Exists(path + "\\Graph.rmt"))
                    {
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл графика не найден. Загрузка настроек невозможна.", 0));
                        return;
                    }
                    //открываем поток на чтение
                    f = new StreamReader(path + "\\Graph.rmt");
                    // Each byte line is applied only when StrToByte reports err 0, so one bad line
                    // keeps that field's previous value while later lines still load in their
                    // slots.
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_Visible(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_PaperSpeed(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_PaperColor(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_GridEnable(val);
                    // GridStep and ShkalaNumElements are handed to their setters as raw text, and
                    // those setters do their own parsing and range checks.
                    Set_GridStep(f.ReadLine());
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_GridColor(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_Scale(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_UstEnable(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_PerfEnable(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_PenEnable(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_TimeEnable(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_DateEnable(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_FontColor(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_DiskrEnable(val);
                    Set_ShkalaNumElements(f.ReadLine());
                }
                catch(Exception ex)
                {
                    // Fields already set before an exception keep their new values; the failure is
                    // reported as an error event carrying the screen Name and the exception
                    // message, and the method returns normally.
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров графика экрана " + ParentScreen.Name + "." + ex.Message, 0));
                }
                finally
                {
                    // Closing in finally frees the file whether loading finished, returned early
                    // or threw.
                    if(f != null) f.Close();
                }
            }
            /// <summary>
            /// Rewrites Graph.rmt with one value per line, creating the folder first. It returns
            /// false and raises an error event if any file operation throws. The line order here is
            /// the contract LoadSettings reads back, so a new field must be added at the same
            /// position in both.
            /// </summary>
            public bool SaveSettings()
            {
                StreamWriter f = null;
                string path = Constants_Enums.PrjDir + ParentScreen.ParentDevice.PrjName + "\\Screens\\" +
                    ParentScreen.Index.ToString() + "\\Graph";
                bool retval = true;
                try
                {
                    //создаем каталог
                    if(!Directory.Exists(path))
                    {
                        // Creating the folder is needed because File.Create does not create
                        // missing directories.
                        Directory.CreateDirectory(path);
                    }
                    //создаем файл если его нет или переписываем, если есть
                    FileStream file = File.Create(path + "\\Graph.rmt");
                    //открываем поток на запись
                    f = new StreamWriter(file);
                    //если все удачно -сохраняем
                    f.WriteLine(Visible.ToString());
                    f.WriteLine(PaperSpeed.ToString());
                    f.WriteLine(PaperColor.ToString());
                    f.WriteLine(GridEnable.ToString());
                    f.WriteLine(GridStep.ToString());
                    f.WriteLine(GridColor.ToString());
                    f.WriteLine(Scale.ToString());
                    f.WriteLine(UstEnable.ToString());
                    f.WriteLine(PerfEnable.ToString());
                    f.WriteLine(PenEnable.ToString());
                    f.WriteLine(TimeEnable.ToString());
                    f.WriteLine(DateEnable.ToString());
                    f.WriteLine(FontColor.ToString());
                    f.WriteLine(DiskrEnable.ToString());
                    f.WriteLine(ShkalaNumElements.ToString());

                }
                catch(Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров графика экрана " + ParentScreen.Name + "." + ex.Message, 0));
                    retval = false;
                }
                finally
                {
                    if(f != null)
                    {
                        // Flushing before Close makes the written lines reach the file even when
                        // the method leaves through the catch block.
                        f.Flush();
                        f.Close();
                    }
                }
                return retval;
            }
            #endregion
        }
        //Гистограммы
        public GistogramClass Gistogram;
        /// <summary>
        /// Settings of the Gistogram panel, stored in Gist\Gist.rmt under the screen folder. Its
        /// pixel fields feed the width calculations in ShowScreen.
        /// </summary>
        public class GistogramClass : NamesClass
        {
            //Осуществляет действия с данными гистограмы
            private ScreenClass ParentScreen;
            public byte Visible;
            public byte PaperColor;
            public byte Scale;
            public byte ShowTableRamka;
            /// <summary>
            /// Pixels per pen used by ShowScreen to size the Gistogram area; Set_Scale sets it to
            /// 40 for Scale 0 and to 30 otherwise. It is not saved, but loading Scale through
            /// Set_Scale restores it.
            /// </summary>
            public int MinPixForOneStand = 40;
            /// <summary>
            /// Lower bound on the Gistogram area size in ShowScreen: with Scale 0 and 2 pens, 40 *
            /// 2 = 80 is raised to 100.
            /// </summary>
            public int MinGistWidth = 100;
            /// <summary>
            /// Bounded to 1..100 by Set_ShkalaNumElements; unlike the Graphic field this one is an
            /// int.
            /// </summary>
            public int ShkalaNumElements = 20;
            #region Свойства
            public void Set_Visible(byte val)
            {
                if(val >= Constants_Enums.OnOff.Length)
                    val = (byte)(Constants_Enums.OnOff.Length - 1);
                Visible = val;
            }
            public byte Get_Visible()
            {
                return Visible;
            }
            public string Getstr_Visible()
            {
                return Constants_Enums.OnOff[Visible];
            }

            public void Set_PaperColor(byte val)
            {
                if(val >= Constants_Enums.ColorList.Length)
                    val = (byte)(Constants_Enums.ColorList.Length - 1);
                PaperColor = val;
            }
            public byte Get_PaperColor()
            {
                return PaperColor;
            }
            public Color Getcol_PaperColor()
            {
                return Constants_Enums.ColorList[PaperColor];
            }
            public void Set_ShkalaNumElements(string val)
            {
                byte err = 0;
                int value = 0;
                value = ParentScreen.StrToInt(val, out err);
                if(value >= 1 && value <= 100 && err == 0)
                    ShkalaNumElements = value;
            }
            public string Getstr_ShkalaNumElements()
            {
                return ShkalaNumElements.ToString();
            }
            /// <summary>
            /// Clamps to the last GraphicScale entry and then recalculates MinPixForOneStand. For
            /// example, 3 pens take 120 pixels at Scale 0 and 90 pixels otherwise, which ShowScreen
            /// then raises to MinGistWidth.
            /// </summary>
            public void Set_Scale(byte val)
            {
                if(val >= Constants_Enums.GraphicScale.Length)
                    val = (byte)(Constants_Enums.GraphicScale.Length - 1);
                if(val == 0)
                    MinPixForOneStand = 40;
                else
                    MinPixForOneStand = 30;
                Scale = val;
            }
            public byte Get_Scale()
            {
                return Scale;
            }
            public string Getstr_Scale()
            {
                return Constants_Enums.GraphicScale[Scale];
            }
            public void Set_ShowTableRamka(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                ShowTableRamka = val;
            }
            public byte Get_ShowTableRamka()
            {
                return ShowTableRamka;
            }
            public string Getstr_ShowTableRamka()
            {
                return Constants_Enums.YesNo[ShowTableRamka];
            }
            #endregion
            public GistogramClass(ScreenClass ParentScreen)
            {
                this.ParentScreen = ParentScreen;
            }
            #region Загрузка сохранение конфигурации

            /// <summary>
            /// Reads Gist.rmt in the order Visible, PaperColor, ShkalaNumElements, Scale,
            /// ShowTableRamka, matching SaveSettings. A missing folder returns quietly; a missing
            /// file raises an error event.
            /// </summary>
            public void LoadSettings()
            {
                StreamReader f = null;
                string FName = "";
                byte err = 0;
                byte val = 0;
                string path = Constants_Enums.PrjDir + ParentScreen.ParentDevice.PrjName + "\\Screens\\" +
                    ParentScreen.Index.ToString() + "\\Gist";
                try
                {
                    if(!Directory.Exists(path)) return;
                    if(!File.Exists(path + "\\Gist.rmt"))
                    {
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл гистограммы не найден. Загрузка настроек невозможна.", 0));
                        return;
                    }
                    //открываем поток на чтение
                    f = new StreamReader(path + "\\Gist.rmt");
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_Visible(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_PaperColor(val);
                    // The third line goes to the string setter, which parses it and ignores values
                    // outside 1..100.
                    Set_ShkalaNumElements(f.ReadLine());
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    // Loading Scale through Set_Scale also resets MinPixForOneStand, so the layout
                    // width follows the stored scale.
                    if(err == 0) Set_Scale(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_ShowTableRamka(val);
                }
                catch(Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров гистогр. экрана " + ParentScreen.Name + "." + ex.Message, 0));
                }
                finally
                {
                    if(f != null) f.Close();
                }
            }
            /// <summary>
            /// Writes the five Gistogram values in the order LoadSettings expects and returns
            /// false, after an error event, if anything throws.
            /// </summary>
            public bool SaveSettings()
            {
                StreamWriter f = null;
                string path = Constants_Enums.PrjDir + ParentScreen.ParentDevice.PrjName + "\\Screens\\" +
                    ParentScreen.Index.ToString() + "\\Gist";
                bool retval = true;
                try
                {
                    //создаем каталог
                    if(!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    //создаем файл если его нет или переписываем, если есть
                    FileStream file = File.Create(path + "\\Gist.rmt");
                    //открываем поток на запись
                    f = new StreamWriter(file);
                    //если все удачно -сохраняем
                    f.WriteLine(Visible.ToString());
                    f.WriteLine(PaperColor.ToString());
                    f.WriteLine(ShkalaNumElements.ToString());
                    f.WriteLine(Scale.ToString());
                    f.WriteLine(ShowTableRamka.ToString());

                }
                catch(Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров гистогр. экрана " + ParentScreen.Name + "." + ex.Message, 0));
                    retval = false;
                }
                finally
                {
                    if(f != null)
                    {
                        f.Flush();
                        f.Close();
                    }
                }
                return retval;
            }
            #endregion
        }
        //Таблица с архивными значениями
        public TableClass Table;
        /// <summary>
        /// Settings of the Table panel, stored in Table\Table.rmt. Its static sizes are also used
        /// by ShowScreen to size table areas.
        /// </summary>
        public class TableClass : NamesClass
        {
            //Осуществляет действия с данными таблицы
            private ScreenClass ParentScreen;
            public byte Visible = 1;
            public byte PaperColor;
            public byte HiLoEnable = 1;
            public byte MaxMinEnable;
            public byte OneLine;
            public byte Center;
            /// <summary>
            /// CellHeightStep and MaxCellHeight are shared by all screens. MaxCellHeight = 50 + 4 *
            /// 12 = 98, and ShowScreen subtracts 4 per pen: 12 pens leave a 50 pixel table band,
            /// and 5 pens leave 78.
            /// </summary>
            public static int CellHeightStep = 4;
            public static int MaxCellHeight = 50 + CellHeightStep * 12;
            #region Свойства
            public void Set_Visible(byte val)
            {
                if(val >= Constants_Enums.OnOff.Length)
                    val = (byte)(Constants_Enums.OnOff.Length - 1);
                Visible = val;
            }
            public byte Get_Visible()
            {
                return Visible;
            }
            public string Getstr_Visible()
            {
                return Constants_Enums.OnOff[Visible];
            }
            public void Set_PaperColor(byte val)
            {
                if(val >= Constants_Enums.ColorList.Length)
                    val = (byte)(Constants_Enums.ColorList.Length - 1);
                PaperColor = val;
            }
            public byte Get_PaperColor()
            {
                return PaperColor;
            }
            public Color Getcol_PaperColor()
            {
                return Constants_Enums.ColorList[PaperColor];
            }
            public void Set_MaxMinEnable(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                MaxMinEnable = val;
            }
            public byte Get_MaxMinEnable()
            {
                return MaxMinEnable;
            }
            public string Getstr_MaxMinEnable()
            {
                return Constants_Enums.YesNo[MaxMinEnable];
            }
            public void Set_HiLoEnable(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                HiLoEnable = val;
            }
            public byte Get_HiLoEnable()
            {
                return HiLoEnable;
            }
            public string Getstr_HiLoEnable()
            {
                return Constants_Enums.YesNo[HiLoEnable];
            }
            public void Set_OneLine(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                OneLine = val;
            }
            public byte Get_OneLine()
            {
                return OneLine;
            }
            public string Getstr_OneLine()
            {
                return Constants_Enums.YesNo[OneLine];
            }
            public void Set_Center(byte val)
            {
                if(val >= Constants_Enums.YesNo.Length)
                    val = (byte)(Constants_Enums.YesNo.Length - 1);
                Center = val;
            }
            public byte Get_Center()
            {
                return Center;
            }
            public string Getstr_Center()
            {
                return Constants_Enums.YesNo[Center];
            }
            #endregion
            public TableClass(ScreenClass ParentScreen)
            {
                this.ParentScreen = ParentScreen;
            }
            #region Загрузка сохранение конфигурации

            /// <summary>
            /// Reads Table.rmt in the order Visible, PaperColor, MaxMinEnable, HiLoEnable, OneLine,
            /// Center. MaxMinEnable comes before HiLoEnable here and in SaveSettings, which differs
            /// from the field declaration order.
            /// </summary>
            public void LoadSettings()
            {
                StreamReader f = null;
                string FName = "";
                byte err = 0;
                byte val = 0;
                string path = Constants_Enums.PrjDir + ParentScreen.ParentDevice.PrjName + "\\Screens\\" +
                    ParentScreen.Index.ToString() + "\\Table";
                try
                {
                    if(!Directory.Exists(path)) return;
                    if(!File.Exists(path + "\\Table.rmt"))
                    {
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл таблицы не найден. Загрузка настроек невозможна.", 0));
                        return;
                    }
                    //открываем поток на чтение
                    f = new StreamReader(path + "\\Table.rmt");
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_Visible(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_PaperColor(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_MaxMinEnable(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_HiLoEnable(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_OneLine(val);
                    FName = f.ReadLine();
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0) Set_Center(val);
                }
                catch(Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров табл. экрана" + ParentScreen.Name + "." + ex.Message, 0));
                }
                finally
                {
                    if(f != null) f.Close();
                }
            }
            /// <summary>
            /// Writes the six Table values in the order LoadSettings reads them; returns false
            /// after raising an error event if any step throws.
            /// </summary>
            public bool SaveSettings()
            {
                StreamWriter f = null;
                string path = Constants_Enums.PrjDir + ParentScreen.ParentDevice.PrjName + "\\Screens\\" +
                    ParentScreen.Index.ToString() + "\\Table";
                bool retval = true;
                try
                {
                    //создаем каталог
                    if(!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    //создаем файл если его нет или переписываем, если есть
                    FileStream file = File.Create(path + "\\Table.rmt");
                    //открываем поток на запись
                    f = new StreamWriter(file);
                    //если все удачно -сохраняем
                    f.WriteLine(Visible.ToString());
                    f.WriteLine(PaperColor.ToString());
                    f.WriteLine(MaxMinEnable.ToString());
                    f.WriteLine(HiLoEnable.ToString());
                    f.WriteLine(OneLine.ToString());
                    f.WriteLine(Center.ToString());
                }
                catch(Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров табл. экрана " + ParentScreen.Name + "." + ex.Message, 0));
                    retval = false;
                }
                finally
                {
                    if(f != null)
                    {
                        f.Flush();
                        f.Close();
                    }
                }
                return retval;
            }
            #endregion
        }
        //Мнемо
        public MnemoClass Mnemo;
        /// <summary>
        /// Settings of the Mnemo view: a background image name, a HelpOn flag and the list of
        /// placed elements, with one selected element tracked by SelectedElementIndex. The element
        /// list is saved to Mnemo.rmt, and each element's details go to its own Index.elm file in
        /// the same folder.
        /// </summary>
        public class MnemoClass: NamesClass
        {
            private ScreenClass ParentScreen;
            /// <summary>
            /// One placed visual component bound to at most one analog pen and one discrete
            /// channel. It turns the bound channel's current state into the component's value, text
            /// and colour, and reads or writes the component's look in its own .elm file.
            /// </summary>
            public class PlotElementClass
            {
                /// <summary>
                /// The parent is used to reach StrToInt and StrToByte and, through
                /// ParentScreen.ParentDevice, the device channel lists that LoadSettings searches.
                /// </summary>
                public MnemoClass ParentMnemo;
                /// <summary>
                /// Saved as an ARGB integer on the first line of the element file. UpdateValue
                /// starts from this colour and changes it only when a pen's Ust entry reports an
                /// event.
                /// </summary>
                public Color BaseColor = Color.White;
                private Color AlarmColor = Color.OrangeRed;
                private Color WarningColor = Color.Yellow;
                /// <summary>
                /// Holds the concrete control (DigitalField, GistbarField, DiskretField or
                /// AGPgauge) built by the constructor for the given type. Every method here casts
                /// it back by its Type, so it must not be null when they run.
                /// </summary>
                public Visual_components.BasePMTcomponent Component;
                /// <summary>
                /// Key of this element's file, Index.elm; AddElement gives new elements max
                /// existing Index + 1, and MnemoClass.LoadSettings replaces it with the stored
                /// number.
                /// </summary>
                public int Index;
                private PenClass pAssociatedPen;
                /// <summary>
                /// Setting the pen immediately calls UpdateValue and then AddAWZones, so the
                /// component shows the new pen's value and, for a gauge, rebuilds its zones.
                /// Setting null shows the placeholder "-----".
                /// </summary>
                public PenClass AssociatedPen
                {
                    get
                    {
                        return pAssociatedPen;
                    }
                    set
                    {
                        pAssociatedPen = value;
                        UpdateValue();
                        AddAWZones();
                    }
                }
                /// <summary>
                /// A plain field, so unlike AssociatedPen, assigning it does not refresh the
                /// component; the new channel shows at the next UpdateValue call.
                /// </summary>
                public EventClass AssociatedDPen;
                /// <summary>
                /// The earlier selection state is restored after the move, so moving an element
                /// never changes which element appears selected.
                /// </summary>
                public void SetNewLocation(int x, int y)
                {
                    bool sel = Component.Selected;
                    //осуществляем сброс выбора, чтобы избежать ошибок отрисовки
                    Component.Selected = false;
                    Component.Location = new Point(x, y);
                    Component.Refresh();
                    Component.Selected = sel;
                }
                /// <summary>
                /// Pushes the bound channel's current state into the component according to its
                /// type. Component types other than the four known ones return without any change.
                /// </summary>
                public void UpdateValue()
                {
                    Color UsedColor = BaseColor;
                    string s = "";
                    
                    switch(Component.Type)
                    {
                        // The colour comes from the pen's Ust entries: any entry with Event set
                        // gives WarningColor, and an event entry with Cost 0 gives AlarmColor and
                        // stops the scan. For example, events on entries with Cost 1 and then Cost
                        // 0 end as OrangeRed.
                        case Visual_components.ComponentType.DigitalField:
                            if(AssociatedPen != null)
                            {
                                // The scan stops at the first alarm only, so one warning entry
                                // never hides a later alarm entry.
                                foreach(PenClass.UstClass elem in AssociatedPen.Ust)
                                {
                                    if(elem.Event)
                                    {
                                        UsedColor = WarningColor;
                                        if(elem.Cost == 0)
                                        {
                                            UsedColor = AlarmColor;
                                            break;
                                        }
                                    }
                                }
                                (Component as Visual_components.DigitalField).Units = AssociatedPen.RazmStr;
                                //если это не number(выводим имя канала)
                                if((Component as Visual_components.DigitalField).DataType == 0)
                                    s = AssociatedPen.GetError();
                                else
                                    s = AssociatedPen.Name;
                                (Component as Visual_components.DigitalField).SetValue(AssociatedPen.cValue, s, UsedColor);
                            }
                            else
                                (Component as Visual_components.DigitalField).SetValue(0.0, "-----", UsedColor);
                            break;
                        // Same colour rule as the digital field, and the bar's range also follows
                        // the pen's MinVal and MaxVal on every update, so a range change on the
                        // pen reaches the bar here.
                        case Visual_components.ComponentType.GistogrammField:
                            if(AssociatedPen != null)
                            {
                                foreach(PenClass.UstClass elem in AssociatedPen.Ust)
                                {
                                    if(elem.Event)
                                    {
                                        UsedColor = WarningColor;
                                        if(elem.Cost == 0)
                                        {
                                            UsedColor = AlarmColor;
                                            break;
                                        }
                                    }
                                }
                                (Component as Visual_components.GistbarField).Units = AssociatedPen.RazmStr;
                                (Component as Visual_components.GistbarField).MinDiap = AssociatedPen.MinVal;
                                (Component as Visual_components.GistbarField).MaxDiap = AssociatedPen.MaxVal;
                                (Component as Visual_components.GistbarField).SetValue(AssociatedPen.cValue, AssociatedPen.GetError(), UsedColor);
                            }
                            else
                                (Component as Visual_components.GistbarField).SetValue(0.0, "-----", UsedColor);
                            break;
                        // A discrete field shows the channel's Event state with its GetError text,
                        // or false with "-----" when no channel is bound.
                        case Visual_components.ComponentType.DiskrField:
                            if(AssociatedDPen != null)
                                (Component as Visual_components.DiskretField).SetValue(AssociatedDPen.Event, AssociatedDPen.GetError());
                            else
                                (Component as Visual_components.DiskretField).SetValue(false, "-----");
                            break;
                        // The gauge receives zone colours, range and value but no computed state
                        // colour; its alarm and warning display comes from the zones that
                        // AddAWZones builds.
                        case Visual_components.ComponentType.GaugeField:
                            if(AssociatedPen != null)
                            {
                                (Component as Visual_components.AGPgauge).AlarmZoneColor = AlarmColor;
                                (Component as Visual_components.AGPgauge).WarningZoneColor = WarningColor;
                                (Component as Visual_components.AGPgauge).MinDiap = AssociatedPen.MinVal;
                                (Component as Visual_components.AGPgauge).MaxDiap = AssociatedPen.MaxVal;
                                (Component as Visual_components.AGPgauge).SetValue(AssociatedPen.cValue);
                            }
                            else
                                (Component as Visual_components.AGPgauge).SetValue(0.0);
                            break;
                        default:
                            return;
                    }
                }
                /// <summary>
                /// Rebuilds the alarm and warning zones of a gauge from the pen's Ust entries,
                /// clearing old zones first so repeated calls do not pile up. Non-gauge components
                /// and a null pen are left untouched.
                /// </summary>
                public void AddAWZones()
                {
                    if(Component.Type != Visual_components.ComponentType.GaugeField) return;
                    //предупреждения обновим не зависимо от качества
                    if(pAssociatedPen != null)
                    {
                        (Component as Visual_components.AGPgauge).ClearZones();
                        // Zones come from every Ust entry whatever its Event state; Cost 0 makes
                        // alarm zones, Cost 1 warning zones, and other Cost values add nothing.
                        foreach(PenClass.UstClass elem in pAssociatedPen.Ust)
                        {
                            if(elem.Cost == 0)
                            {
                                //проверяем входит ли уставка в динамич. диапазон
                                switch(elem.Type)
                                {
                                    //не действит
                                    case 0:
                                        break;
                                    // Type 1 marks everything from Value up to MaxVal: with MinVal
                                    // 0, MaxVal 100 and Value 80 the zone is 80..100. A Value at
                                    // or above MaxVal adds no zone.
                                    case 1:

                                        if(elem.Value < pAssociatedPen.MaxVal)
                                            (Component as Visual_components.AGPgauge).AddAlarmZone(elem.Value, pAssociatedPen.MaxVal);
                                        break;
                                    // Type 2 marks MinVal up to Value: Value 20 on a 0..100 pen
                                    // gives 0..20. A Value at or below MinVal adds no zone.
                                    case 2:
                                        if(elem.Value > pAssociatedPen.MinVal)
                                            (Component as Visual_components.AGPgauge).AddAlarmZone(pAssociatedPen.MinVal, elem.Value);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Warning zones use the same Type rules as alarm zones above, only
                            // with AddWarningZone.
                            if(elem.Cost == 1)
                            {
                                //проверяем входит ли уставка в динамич. диапазон
                                switch(elem.Type)
                                {
                                    //не действит
                                    case 0:
                                        break;
                                    case 1:
                                        if(elem.Value < pAssociatedPen.MaxVal)
                                            (Component as Visual_components.AGPgauge).AddWarningZone(elem.Value, pAssociatedPen.MaxVal);
                                        break;
                                    case 2:
                                        if(elem.Value > pAssociatedPen.MinVal)
                                            (Component as Visual_components.AGPgauge).AddWarningZone(pAssociatedPen.MinVal, elem.Value);
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
                /// <summary>
                /// Builds the control for the given type at (10, 10) with a default size per type:
                /// digital 60x20, bar 40x80, discrete 30x25, gauge 120x100. The Name given here is
                /// the one AddElement checks for duplicates.
                /// </summary>
                public PlotElementClass(MnemoClass ParentMnemo, Visual_components.ComponentType Type, int Index, string Name)
                {
                    this.Index = Index;
                    //Блок
                    this.ParentMnemo = ParentMnemo;
                    switch(Type)
                    {
                        case Visual_components.ComponentType.DigitalField:
                            Component = new Visual_components.DigitalField();
                            Component.Location = new Point(10, 10);
                            Component.Name = Name;
                            Component.Size = new Size(60, 20);
                            break;
                        case Visual_components.ComponentType.GistogrammField:
                            Component = new Visual_components.GistbarField();
                            Component.Location = new Point(10, 10);
                            Component.Name = Name;
                            Component.Size = new Size(40, 80);
                            break;
                        case Visual_components.ComponentType.DiskrField:
                            Component = new Visual_components.DiskretField();
                            Component.Location = new Point(10, 10);
                            Component.Name = Name;
                            Component.Size = new Size(30, 25);
                            break;
                        case Visual_components.ComponentType.GaugeField:
                            Component = new Visual_components.AGPgauge();
                            Component.Location = new Point(10, 10);
                            Component.Name = Name;
                            Component.Size = new Size(120, 100);
                            break;
                        // An unknown type leaves Component null, and the methods of this class
                        // will then fail when they dereference it.
                        default:
                            break;
                    }
                }
                /// <summary>
                /// Reads Index.elm from Dir and returns false if the folder or file is missing or
                /// if any exception occurs. A missing file raises an error event; an exception is
                /// only turned into the false result, with no event. Fields read before a failure
                /// keep their new values.
                /// </summary>
                public bool LoadSettings(string Dir)
                {
                    StreamReader f = null;
                    string FName = "";
                    byte err = 0;
                    byte val = 0;
                    int ival = 0;
                    bool retval = true;
                    try
                    {
                        if(!Directory.Exists(Dir)) return false;
                        if(!File.Exists(Dir + "\\" + Index.ToString() + ".elm"))
                        {
                            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл элемента " + Index.ToString() + ".elm не найден.", 0));
                            return false;
                        }
                        //открываем поток на чтение
                        f = new StreamReader(Dir + "\\" + Index.ToString() + ".elm");
                        // Colours are stored as ToArgb integers and rebuilt with Color.FromArgb,
                        // so alpha survives the round trip.
                        FName = f.ReadLine();
                        ival = ParentMnemo.StrToInt(FName, out err);
                        if(err == 0) BaseColor = Color.FromArgb(ival);
                        FName = f.ReadLine();
                        // "nop" is the marker SaveSettings writes for no bound pen; any other text
                        // is parsed as a pen Index and looked up in the device's Pen list.
                        if(FName != "nop")
                        {
                            ival = ParentMnemo.StrToInt(FName, out err);
                            // Assigning through the AssociatedPen property refreshes the component
                            // and its zones right away, before its position and look are read from
                            // the rest of the file. An Index not found in the device list leaves
                            // the element unbound.
                            if(err == 0)
                                foreach(PenClass ob in ParentMnemo.ParentScreen.ParentDevice.Pen)
                                    if(ob.Index == ival)
                                    {
                                        AssociatedPen = ob;
                                        break;
                                    }
                        }
                        FName = f.ReadLine();
                        if(FName != "nop")
                        {
                            // The discrete channel is matched by Index in ParentDevice.Event, and
                            // is stored without any refresh.
                            ival = ParentMnemo.StrToInt(FName, out err);
                            if(err == 0)
                                foreach(EventClass ob in ParentMnemo.ParentScreen.ParentDevice.Event)
                                    if(ob.Index == ival)
                                    {
                                        AssociatedDPen = ob;
                                        break;
                                    }
                        }


                        // The type-specific block is read only when the stored type matches the
                        // component built by the constructor; otherwise the element keeps its
                        // default position and look, and the method still returns true.
                        FName = f.ReadLine();
                        val = ParentMnemo.StrToByte(FName, out err);
                        //set Visual_components.ComponentType
                        if(err == 0 && (byte)Component.Type == val)
                        {
                            switch(Component.Type)
                            {
                                case Visual_components.ComponentType.DigitalField:
                                    Visual_components.DigitalField fld = Component as Visual_components.DigitalField;
                                    int x = 0;
                                    int y = 0;
                                    int h = 0;
                                    int w = 0;
                                    // Position defaults to 0 for a coordinate that does not parse,
                                    // so a bad X line places the element at the left edge while Y
                                    // still loads.
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) x = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) y = ival;
                                    fld.Location = new Point(x, y);
                                    // The file holds height before width, matching SaveSettings,
                                    // and the Size is then built as (width, height).
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) h = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) w = ival;
                                    fld.Size = new Size(w, h);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld.BackColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld.BorderColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld.BorderWidth = ival;
                                    // The style is stored as an int and read back as a byte;
                                    // FontStyle's Bold, Italic, Underline and Strikeout flags all
                                    // fit in one byte.
                                    FName = f.ReadLine();
                                    val = ParentMnemo.StrToByte(FName, out err);
                                    if(err == 0) fld.Font_Style = (FontStyle)val;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld.FontColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    val = ParentMnemo.StrToByte(FName, out err);
                                    if(err == 0) fld.Precision = val;
                                    // DataType decides in UpdateValue whether the text beside the
                                    // number comes from GetError (value 0) or from the pen Name.
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld.DataType = ival;
                                    break;
                                // The bar block adds FontSize, Precision, ShowValue, ShowRuler and
                                // Orientation after the shared fields, in the same order
                                // SaveSettings writes them.
                                case Visual_components.ComponentType.GistogrammField:
                                    Visual_components.GistbarField fld1 = Component as Visual_components.GistbarField;
                                    int x1 = 0;
                                    int y1 = 0;
                                    int h1 = 0;
                                    int w1 = 0;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) x1 = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) y1 = ival;
                                    fld1.Location = new Point(x1, y1);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) h1 = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) w1 = ival;
                                    fld1.Size = new Size(w1, h1);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld1.BackColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld1.BorderColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld1.BorderWidth = ival;
                                    FName = f.ReadLine();
                                    val = ParentMnemo.StrToByte(FName, out err);
                                    if(err == 0) fld1.Font_Style = (FontStyle)val;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld1.FontColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    val = ParentMnemo.StrToByte(FName, out err);
                                    if(err == 0) fld1.FontSize = val;
                                    FName = f.ReadLine();
                                    val = ParentMnemo.StrToByte(FName, out err);
                                    if(err == 0) fld1.Precision = val;
                                    FName = f.ReadLine();
                                    // Boolean.Parse throws on text other than True or False, and
                                    // on a missing line, so a damaged file ends loading here with
                                    // a false result.
                                    fld1.ShowValue = Boolean.Parse(FName);
                                    FName = f.ReadLine();
                                    fld1.ShowRuler = Boolean.Parse(FName);
                                    FName = f.ReadLine();
                                    val = ParentMnemo.StrToByte(FName, out err);
                                    if(err == 0) fld1.Orientation = (Visual_components.OrientationEnum)val;
                                    break;
                                // The discrete block stores TextMode, the two texts and the two
                                // colours after the shared fields.
                                case Visual_components.ComponentType.DiskrField:
                                    Visual_components.DiskretField fld2 = Component as Visual_components.DiskretField;
                                    int x2 = 0;
                                    int y2 = 0;
                                    int h2 = 0;
                                    int w2 = 0;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) x2 = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) y2 = ival;
                                    fld2.Location = new Point(x2, y2);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) h2 = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) w2 = ival;
                                    fld2.Size = new Size(w2, h2);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld2.BackColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld2.BorderColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld2.BorderWidth = ival;
                                    FName = f.ReadLine();
                                    val = ParentMnemo.StrToByte(FName, out err);
                                    if(err == 0) fld2.Font_Style = (FontStyle)val;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld2.FontColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    fld2.TextMode = Boolean.Parse(FName);
                                    // Str0 and Str1 are whole lines taken as they stand, so each
                                    // must stay on a single line for the lines after it to land in
                                    // the right fields.
                                    fld2.Str0 = f.ReadLine();
                                    fld2.Str1 = f.ReadLine();
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld2.Col0 = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld2.Col1 = Color.FromArgb(ival);
                                    break;
                                // The gauge block stores angles, tick counts, DigitalPos, two
                                // colours and FontSize after the shared fields; zones are not
                                // saved and are rebuilt from the pen by AddAWZones.
                                case Visual_components.ComponentType.GaugeField:
                                    Visual_components.AGPgauge fld3 = Component as Visual_components.AGPgauge;
                                    int x3 = 0;
                                    int y3 = 0;
                                    int h3 = 0;
                                    int w3 = 0;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) x3 = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) y3 = ival;
                                    fld3.Location = new Point(x3, y3);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) h3 = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) w3 = ival;
                                    fld3.Size = new Size(w3, h3);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.BackColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.BorderColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.BorderWidth = ival;
                                    FName = f.ReadLine();
                                    val = ParentMnemo.StrToByte(FName, out err);
                                    if(err == 0) fld3.Font_Style = (FontStyle)val;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.FontColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.StartAngle = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.EndAngle = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.MajorTickCount = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.MinorTickCount = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.DigitalPos = ival;
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.GaugeColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.TicksColor = Color.FromArgb(ival);
                                    FName = f.ReadLine();
                                    ival = ParentMnemo.StrToInt(FName, out err);
                                    if(err == 0) fld3.FontSize = ival;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        // Any exception, including a Boolean.Parse failure or an invalid enum
                        // value, becomes a false result without an error event.
                        retval = false;
                    }
                    finally
                    {
                        if(f != null) f.Close();
                    }
                    return retval;
                }
                /// <summary>
                /// Writes Index.elm into Dir, creating the folder if needed: BaseColor, pen Index
                /// or "nop", discrete channel Index or "nop", component type, then the type's
                /// block. MnemoClass.SaveSettings empties the folder beforehand, so files of
                /// removed elements do not remain.
                /// </summary>
                public bool SaveSettings(string Dir)
                {
                    StreamWriter f = null;
                    bool retval = true;
                    try
                    {
                        //говорим что все хорошо, если все удачно -сохраняем
                        if(!Directory.Exists(Dir))
                        {
                            Directory.CreateDirectory(Dir);
                        }
                        //создаем файл если его нет или переписываем, если есть
                        FileStream file = File.Create(Dir + "\\" + Index.ToString() + ".elm");
                        //открываем поток на запись
                        f = new StreamWriter(file);
                        // This line order is the contract that LoadSettings(Dir) reads back; a new
                        // property must be added at the same position in both methods.
                        f.WriteLine(BaseColor.ToArgb().ToString());
                        if(AssociatedPen == null) f.WriteLine("nop");
                        else f.WriteLine(AssociatedPen.Index.ToString());
                        if(AssociatedDPen == null) f.WriteLine("nop");
                        else f.WriteLine(AssociatedDPen.Index.ToString());
                        // The type is written as a byte so LoadSettings can refuse a block meant
                        // for a different component type.
                        f.WriteLine(((byte)Component.Type).ToString());
                        switch(Component.Type)
                        {
                            case Visual_components.ComponentType.DigitalField:
                                Visual_components.DigitalField fld = Component as Visual_components.DigitalField;
                                // Height is written before width, which LoadSettings mirrors.
                                f.WriteLine(fld.Location.X.ToString());
                                f.WriteLine(fld.Location.Y.ToString());
                                f.WriteLine(fld.Size.Height.ToString());
                                f.WriteLine(fld.Size.Width.ToString());
                                f.WriteLine(fld.BackColor.ToArgb().ToString());
                                f.WriteLine(fld.BorderColor.ToArgb().ToString());
                                f.WriteLine(fld.BorderWidth.ToString());
                                f.WriteLine(((int)fld.Font_Style).ToString());
                                f.WriteLine(fld.FontColor.ToArgb().ToString());
                                f.WriteLine(fld.Precision.ToString());
                                f.WriteLine(fld.DataType.ToString());
                                break;
                            case Visual_components.ComponentType.GistogrammField:
                                Visual_components.GistbarField fld1 = Component as Visual_components.GistbarField;
                                f.WriteLine(fld1.Location.X.ToString());
                                f.WriteLine(fld1.Location.Y.ToString());
                                f.WriteLine(fld1.Size.Height.ToString());
                                f.WriteLine(fld1.Size.Width.ToString());
                                f.WriteLine(fld1.BackColor.ToArgb().ToString());
                                f.WriteLine(fld1.BorderColor.ToArgb().ToString());
                                f.WriteLine(fld1.BorderWidth.ToString());
                                f.WriteLine(((int)fld1.Font_Style).ToString());
                                f.WriteLine(fld1.FontColor.ToArgb().ToString());
                                f.WriteLine(fld1.FontSize.ToString());
                                f.WriteLine(fld1.Precision.ToString());
                                f.WriteLine(fld1.ShowValue.ToString());
                                f.WriteLine(fld1.ShowRuler.ToString());
                                f.WriteLine(((byte)fld1.Orientation).ToString());
                                break;
                            case Visual_components.ComponentType.DiskrField:
                                Visual_components.DiskretField fld2 = Component as Visual_components.DiskretField;
                                f.WriteLine(fld2.Location.X.ToString());
                                f.WriteLine(fld2.Location.Y.ToString());
                                f.WriteLine(fld2.Size.Height.ToString());
                                f.WriteLine(fld2.Size.Width.ToString());
                                f.WriteLine(fld2.BackColor.ToArgb().ToString());
                                f.WriteLine(fld2.BorderColor.ToArgb().ToString());
                                f.WriteLine(fld2.BorderWidth.ToString());
                                f.WriteLine(((int)fld2.Font_Style).ToString());
                                f.WriteLine(fld2.FontColor.ToArgb().ToString());
                                f.WriteLine(fld2.TextMode.ToString());
                                // Written as plain lines; a line break inside either text would
                                // shift every later line when the file is read back.
                                f.WriteLine(fld2.Str0);
                                f.WriteLine(fld2.Str1);
                                f.WriteLine(fld2.Col0.ToArgb().ToString());
                                f.WriteLine(fld2.Col1.ToArgb().ToString());
                                break;
                            case Visual_components.ComponentType.GaugeField:
                                Visual_components.AGPgauge fld3 = Component as Visual_components.AGPgauge;
                                f.WriteLine(fld3.Location.X.ToString());
                                f.WriteLine(fld3.Location.Y.ToString());
                                f.WriteLine(fld3.Size.Height.ToString());
                                f.WriteLine(fld3.Size.Width.ToString());
                                f.WriteLine(fld3.BackColor.ToArgb().ToString());
                                f.WriteLine(fld3.BorderColor.ToArgb().ToString());
                                f.WriteLine(fld3.BorderWidth.ToString());
                                f.WriteLine(((int)fld3.Font_Style).ToString());
                                f.WriteLine(fld3.FontColor.ToArgb().ToString());
                                f.WriteLine(fld3.StartAngle.ToString());
                                f.WriteLine(fld3.EndAngle.ToString());
                                f.WriteLine(fld3.MajorTickCount.ToString());
                                f.WriteLine(fld3.MinorTickCount.ToString());
                                f.WriteLine(fld3.DigitalPos.ToString());
                                f.WriteLine(fld3.GaugeColor.ToArgb().ToString());
                                f.WriteLine(fld3.TicksColor.ToArgb().ToString());
                                f.WriteLine(fld3.FontSize.ToString());
                                break;
                            default:
                                break;
                        }
                    }
                    catch
                    {
                        // Exceptions are turned into false with no error event, and the finally
                        // block still flushes and closes whatever was written.
                        retval = false;
                    }
                    finally
                    {
                        if(f != null)
                        {
                            f.Flush();
                            f.Close();
                        }
                    }
                    return retval;
                }
            }
            #region Свойства
            /// <summary>
            /// Returns null when SelectedElementIndex is -1, past the end after a removal, or when
            /// the list is empty, so callers must check for null before use.
            /// </summary>
            public PlotElementClass SelectedElement
            {
                get
                {
                    if(SelectedElementIndex < ElementsArray.Count && SelectedElementIndex >= 0)
                        return (PlotElementClass)ElementsArray[SelectedElementIndex];
                    else
                        return null;
                }
            }
            #endregion
            #region Методы
            /// <summary>
            /// Requires a current selection, since it first deselects SelectedElement. It then
            /// moves to the next element and wraps from the last to the first: with 3 elements,
            /// index 2 becomes 0.
            /// </summary>
            public void SelectNext()
            {
                SelectedElement.Component.Selected = false;
                // A gauge is redrawn with RedrowArrow(false) rather than Refresh when it loses
                // selection; every other type uses Refresh.
                if(SelectedElement.Component.Type == Visual_components.ComponentType.GaugeField)
                    (SelectedElement.Component as Visual_components.AGPgauge).RedrowArrow(false);
                else
                    SelectedElement.Component.Refresh();
                if(SelectedElementIndex < ElementsArray.Count - 1)
                    SelectedElementIndex++;
                else
                    SelectedElementIndex = 0;
                SelectedElement.Component.Selected = true;
            }
            /// <summary>
            /// Mirror of SelectNext: also requires a current selection, and moves back with
            /// wraparound, so index 0 becomes Count - 1.
            /// </summary>
            public void SelectPrev()
            {
                SelectedElement.Component.Selected = false;
                if(SelectedElement.Component.Type == Visual_components.ComponentType.GaugeField)
                    (SelectedElement.Component as Visual_components.AGPgauge).RedrowArrow(false);
                else
                    SelectedElement.Component.Refresh();
                if(SelectedElementIndex > 0)
                    SelectedElementIndex--;
                else
                    SelectedElementIndex = ElementsArray.Count - 1;
                SelectedElement.Component.Selected = true;
            }
            /// <summary>
            /// Requires a current selection. It removes the selected element and keeps the index on
            /// the same slot, clamped to the last element; when the list becomes empty the index
            /// becomes -1 and nothing is reselected.
            /// </summary>
            public void DeleteSelectedElement()
            {
                SelectedElement.Component.Selected = false;
                if(SelectedElementIndex < ElementsArray.Count && SelectedElementIndex >= 0)
                    ElementsArray.RemoveAt(SelectedElementIndex);
                // Example: deleting index 2 of 3 leaves 2 elements, so the index is clamped to 1;
                // deleting index 0 of 3 keeps index 0, which now points to the former second
                // element.
                if(SelectedElementIndex >= ElementsArray.Count)
                    SelectedElementIndex = ElementsArray.Count - 1;
                if(SelectedElement != null) SelectedElement.Component.Selected = true;
            }
            /// <summary>
            /// Creates a component of the given type with a name no other element has and an Index
            /// one above the current maximum, then appends it as the only selected element.
            /// </summary>
            public PlotElementClass AddElement(Visual_components.ComponentType Type)
            {
                byte num;
                byte new_el = 1;
                string name;
                int NewIndex = 0;
                // The first candidate name is "Element" plus Count + 1; for example, a third
                // element starts as "Element3".
                num = (byte)(ElementsArray.Count + 1);
                name = "Element" + num.ToString();
                // Each pass restarts the scan after a clash, so the loop ends only when a whole
                // pass finds no equal name; the final full pass also leaves every existing element
                // deselected.
                while(new_el == 1)
                {
                    new_el = 0;
                    foreach(PlotElementClass ob in ElementsArray)
                    {
                        ob.Component.Selected = false;
                        if(ob.Component.Name == name)
                        {
                            num++;
                            // After a clash the candidate switches to the "Элемент " form with the
                            // next number, for example "Элемент 4" when "Element3" is taken.
                            name = "Элемент " + num.ToString();
                            new_el = 1;
                            break;
                        }
                    }
                }
                // Using max Index + 1 rather than Count keeps .elm file names unique after
                // deletions: indices 1, 2 and 5 give 6.
                foreach(PlotElementClass el in ElementsArray)
                    if(el.Index > NewIndex) NewIndex = el.Index;
                NewIndex++;
                //создаем новый
                PlotElementClass El = new PlotElementClass(this, Type, NewIndex, name);
                El.Component.Selected = true;
                ElementsArray.Add(El);
                // The new element is last in the list, so it becomes SelectedElement.
                if(ElementsArray.Count > 0) SelectedElementIndex = ElementsArray.Count - 1;
                return El;
            }
            #endregion
            /// <summary>
            /// Order here is the order written to Mnemo.rmt and the order SelectNext and SelectPrev
            /// walk through.
            /// </summary>
            public ArrayList ElementsArray = new ArrayList();
            /// <summary>
            /// -1 means no selection; LoadSettings resets it before rebuilding the list.
            /// </summary>
            public int SelectedElementIndex = -1;

            /// <summary>
            /// Name of the background image file. It is kept in the storage image folder and copied
            /// into the screen folder by SaveSettings, and copied back by ScreenClass.LoadSettings.
            /// </summary>
            public string ImageFileName = "default.png";
            public bool HelpOn = true;
            public MnemoClass(ScreenClass ParentScreen)
            {

                this.ParentScreen = ParentScreen;
            }
            
            #region Загрузка сохранение конфигурации

            /// <summary>
            /// Rebuilds the element list from Mnemo.rmt: image name, HelpOn, element count, then
            /// one Index line and one type line per element, with each element's details loaded
            /// from its own .elm file. The list is cleared first, so a missing folder or file
            /// leaves the Mnemo view empty.
            /// </summary>
            public void LoadSettings()
            {
                StreamReader f = null;
                string FName = "";
                byte err = 0;
                byte val = 0;
                int val0 = 0;
                Visual_components.ComponentType type;
                PlotElementClass plot;
                string path = Constants_Enums.PrjDir + 
                    ParentScreen.ParentDevice.PrjName + 
                    "\\Screens\\" +
                    ParentScreen.Index.ToString() + 
                    "\\Mnemo";
                try
                {
                    // Clearing before the folder checks makes an absent Mnemo folder mean no
                    // elements rather than keeping elements from an earlier load.
                    ElementsArray.Clear();
                    ElementsArray.TrimToSize();
                    SelectedElementIndex = -1;
                    if(!Directory.Exists(path)) return;
                    if(!File.Exists(path + "\\Mnemo.rmt"))
                    {
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл мнемосхемы не найден. Загрузка настроек невозможна.", 0));
                        return;
                    }
                    //открываем поток на чтение
                    f = new StreamReader(path + "\\Mnemo.rmt");
                    ImageFileName = f.ReadLine();
                    // Boolean.Parse throws on anything but True or False, so a bad second line
                    // stops loading with an error event before any element is created.
                    HelpOn = Boolean.Parse(f.ReadLine());
                    FName = f.ReadLine();                    
                    val = ParentScreen.StrToByte(FName, out err);
                    if(err == 0)
                    {
                        // The loop count is fixed from val when the loop starts, so reusing val
                        // for each element's type inside the loop does not change how many pairs
                        // are read.
                        for(int i = val; i > 0; i--)
                        {
                            FName = f.ReadLine();
                            val0 = ParentScreen.StrToInt(FName, out err);
                            if(err == 0)
                            {
                                FName = f.ReadLine();
                                val = ParentScreen.StrToByte(FName, out err);
                                 if(err == 0)
                                 {
                                     //если все прошло успешно создаем объект определенного типа, добавляем в массив и загружаем настройки
                                     type = (Visual_components.ComponentType)val;
                                     // AddElement builds the component for the stored type and
                                     // selects it, so after loading the last element read is the
                                     // selected one.
                                     plot = AddElement(type);
                                     // The Index assigned by AddElement is replaced with the
                                     // stored one so that the element reads its own .elm file.
                                     plot.Index = val0;
                                     // If the element file is missing or unreadable, the element
                                     // stays in ElementsArray with the defaults its constructor
                                     // set.
                                     plot.LoadSettings(path);

                                 }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров мнемо экрана" + ParentScreen.Name + "." + ex.Message, 0));
                }
                finally
                {
                    if(f != null) f.Close();
                }
            }
            /// <summary>
            /// Deletes and recreates the whole Mnemo folder, writes the element list and every
            /// element's .elm file, then copies the background image from the storage image folder
            /// into the screen folder. Any exception raises an error event and returns false.
            /// </summary>
            public bool SaveSettings()
            {
                StreamWriter f = null;
                string path = Constants_Enums.PrjDir + 
                    ParentScreen.ParentDevice.PrjName + 
                    "\\Screens\\" +
                    ParentScreen.Index.ToString() + 
                    "\\Mnemo";
                bool retval = true;
                string source;
                string dest;
                try
                {
                    //создаем каталог
                    if(Directory.Exists(path))
                    {
                        // Deleting the folder first makes the saved set of .elm files match
                        // ElementsArray exactly, with no files left behind by removed elements.
                        Directory.Delete(path, true);
                    }
                    Directory.CreateDirectory(path);
                    //создаем файл если его нет или переписываем, если есть
                    FileStream file = File.Create(path + "\\Mnemo.rmt");
                    //открываем поток на запись
                    f = new StreamWriter(file);
                    //если все удачно -сохраняем
                    f.WriteLine(ImageFileName);
                    f.WriteLine(HelpOn.ToString());
                    // The count line tells LoadSettings how many Index and type pairs follow.
                    f.WriteLine(ElementsArray.Count.ToString());
                    foreach(PlotElementClass ob in ElementsArray)
                    {
                        f.WriteLine(ob.Index.ToString());
                        f.WriteLine(((byte)ob.Component.Type).ToString());
                        // The result of each element's save is not checked here, so retval
                        // reflects only this method's own file work.
                        ob.SaveSettings(path);
                    }
                    //копируем файл изображения фона
                    source = Constants_Enums.StorageDir + "\\" +
                        Constants_Enums.ImgMnemoDir + "\\" + ImageFileName;
                    // The image goes into the screen folder next to the Mnemo folder, not inside
                    // it, so it survives the Mnemo folder deletion on the next save.
                    dest = Constants_Enums.PrjDir + ParentScreen.ParentDevice.PrjName +
                    "\\Screens\\" +
                    ParentScreen.Index.ToString() + "\\" + ImageFileName;
                    // A missing source image is skipped quietly; an existing copy is overwritten.
                    if(File.Exists(source))
                        File.Copy(source, dest, true);
                }
                catch(Exception ex)
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров мнемо экрана " + ParentScreen.Name + "." + ex.Message, 0));
                    retval = false;
                }
                finally
                {
                    if(f != null)
                    {
                        f.Flush();
                        f.Close();
                    }
                }
                return retval;
            }
            #endregion
        }
        #endregion
        #endregion
        #region Конструктор
        /// <summary>
        /// Creates the four settings objects with this screen as their parent; the back reference
        /// must be in place before any of their file methods run, since all of them build paths
        /// through it.
        /// </summary>
        public ScreenClass(DeviceVariables ParentDevice, string name)
        {
            Name = name;
            this.ParentDevice = ParentDevice;
            Pen.TrimToSize();
            DPen.TrimToSize();
            Graphic = new GraphicClass(this);
            Gistogram = new GistogramClass(this);
            Table = new TableClass(this);
            Mnemo = new MnemoClass(this);
        }
        #endregion
        #region Свойства        
        /// <summary>
        /// Clamps to the last ScreenAlign entry and writes under the same lock that ShowScreen
        /// holds, so the mode never changes in the middle of a layout pass.
        /// </summary>
        public void Set_Align(byte val)
        {
            if(val >= Constants_Enums.ScreenAlign.Length)
                val = (byte)(Constants_Enums.ScreenAlign.Length - 1);
            lock(this)
            {
                Align = val;
            }
        }
        public byte Get_Align()
        {
            return Align;
        }
        public string Getstr_Align()
        {
            return Constants_Enums.ScreenAlign[Align];
        }
        /// <summary>
        /// Clamps to the last ScreenType entry under the screen lock; LoadSettings relies on this
        /// clamp when a stored value is beyond the current table.
        /// </summary>
        public void Set_Type(byte val)
        {
            if(val >= Constants_Enums.ScreenType.Length)
                val = (byte)(Constants_Enums.ScreenType.Length - 1);
            lock(this)
            {
                Type = val;
            }
        }
        public byte Get_Type()
        {
            return Type;
        }
        public string Getstr_Type()
        {
            return Constants_Enums.ScreenType[Type];
        }
        /// <summary>
        /// Reports the on or off text of the Graphic panel's Visible flag; the Gistogram and Table
        /// versions below do the same for their panels.
        /// </summary>
        public string Getstr_Graphic()
        {
            return Constants_Enums.OnOff[Graphic.Visible];
        }
        public string Getstr_Gistogram()
        {
            return Constants_Enums.OnOff[Gistogram.Visible];
        }        
        public string Getstr_Table()
        {
            return Constants_Enums.OnOff[Table.Visible];
        }
        /// <summary>
        /// Accepts 1..20 only when parsing succeeds; "0", "25" or unparsable text leave RowCount
        /// unchanged with no report.
        /// </summary>
        public void Set_RowCount(string val)
        {
            byte err = 0;
            int value = 0;
            value = StrToInt(val, out err);
            if(value >= 1 && value < 21 && err == 0)
                RowCount = (byte)value;
        }
        public string Getstr_RowCount()
        {
            return RowCount.ToString();
        }
        /// <summary>
        /// Accepts 1..12 only when parsing succeeds; other input keeps the current ColCount.
        /// </summary>
        public void Set_ColCount(string val)
        {
            byte err = 0;
            int value = 0;
            value = StrToInt(val, out err);

            if(value >= 1 && value < 13 && err == 0)
                ColCount = (byte)value;
        }
        public string Getstr_ColCount()
        {
            return ColCount.ToString();
        }
        #endregion
        #region Методы 
        /// <summary>
        /// Negative arguments are ignored. The new DPenClass is built from the two numbers and
        /// ParentDevice under the screen lock.
        /// </summary>
        public void AddDPen(int i, int j)
        {
            lock(this)
            {
                if(j < 0 || i < 0) return;
                DPen.Add(new DPenClass(i, j, ParentDevice));
                DPen.TrimToSize();
            }
        }
        /// <summary>
        /// Adds ParentDevice.Pen[i] to this screen. If that exact object is already on the screen,
        /// a new PenClass with the same Name is added instead, so the same channel can appear twice
        /// without two list entries sharing one object.
        /// </summary>
        public void AddPen(int i, int j)
        {
            lock(this)
            {
                bool create;
                // An index outside the device list is ignored, so a stale selection cannot throw
                // here.
                if(i < 0 || i >= ParentDevice.Pen.Count) return;
                create = false;
                // The comparison is by object reference, so only the very same device pen counts
                // as a duplicate, not another pen with the same name.
                foreach(PenClass openit in Pen)
                    if((object)openit == ParentDevice.Pen[i])
                    {
                        PenClass temp = new PenClass(ParentDevice, openit.Name);
                        temp.State = 183;
                        Pen.Add(temp);
                        create = true;
                        break;
                    }
                // Without a duplicate the device's own object is stored, so the screen shares its
                // live state.
                if(!create) Pen.Add(ParentDevice.Pen[i]);
            }
        }
        /// <summary>
        /// Marks the entry Deleted before removing it, so any other holder of the same object can
        /// see it is gone; an index at or past the end is ignored.
        /// </summary>
        public void RemoveDPenAt(int index)
        {
            lock(this)
            {
                //для обеспечения корректной обработки сбоев
                if(index >= DPen.Count) return;
                ((NamesClass)DPen[index]).Deleted = true;
                DPen.RemoveAt(index);
            }
        }
        /// <summary>
        /// Removes under the screen lock and the list's SyncRoot, the same two locks ShowScreen
        /// holds while pruning Pen.
        /// </summary>
        public void RemovePenAt(int index)
        {
            lock(this)
            {
                //для обеспечения корректной обработки сбоев
                if(index >= Pen.Count) return;
                lock(Pen.SyncRoot)
                {
                    Pen.RemoveAt(index);
                }
            }
        }
        /// <summary>
        /// Prunes deleted channels, then places the panels inside the rectangle from X1,Y1 to X2,Y2
        /// (inclusive, so a width is X2 - X1 + 1). Type 0 splits the area among GraphikF, GistF,
        /// TableF and DiskretF by visibility mask and Align, Type 1 shows only TablePerfF, and Type
        /// 2 shows only MnemoF.
        /// </summary>
        public void ShowScreen(int X1, int Y1, int X2, int Y2)
        {
            lock(this)
            {
                lock(DPen.SyncRoot)
                {
                    // The discrete list is checked through each entry's deleted() method, which
                    // can differ from the Deleted flag set by RemoveDPenAt.
                    for(int i = 0; i < DPen.Count; i++)
                    {
                        //если удален то отбрасываем
                        if(((DPenClass)DPen[i]).deleted())
                        {
                            // Stepping i back after RemoveAt keeps the element that slides into
                            // this slot from being skipped: removing index 1 of 3 means the old
                            // index 2 is checked next as index 1.
                            DPen.RemoveAt(i--);
                        }
                    }
                }
                lock(Pen.SyncRoot)
                {
                    // Pens flagged Deleted are dropped here, before sizes are worked out from
                    // Pen.Count.
                    for(int i = 0; i < Pen.Count; i++)
                    {
                        //если удален то отбрасываем
                        if(((NamesClass)Pen[i]).Deleted)
                        {
                            Pen.RemoveAt(i--);
                        }
                    }
                }
                int l = 0;                
                int h = 0;
                byte index;
                switch(this.Type)
                {
                    // The visibility mask puts Graphic in bit 0, Gistogram in bit 1 and Table in
                    // bit 2: 1 is the graph alone, 3 graph and Gistogram, 5 graph and table, 6
                    // Gistogram and table, 7 all three.
                    case (byte)0:

                        l = 0;
                        h = 0;
                        //составляем маску
                        index = (byte)(Graphic.Visible |
                            (Gistogram.Visible << 1) |
                            (Table.Visible << 2));
                        //Константы делал без enum, т.к. из этого getstr не получается
                        //0-графика, 1-гист, 2-таблица
                        switch(this.Align)
                        {
                            // In the Align 0 layouts the discrete strip is a column at the left,
                            // and the Gistogram and table areas are bands across the top, except
                            // for the right-hand table column in case 7.
                            case 0:                               
                                switch(index)
                                {
                                    // Nothing is visible, so no panel is shown here, although the
                                    // refresh calls below still run.
                                    case 0:
                                        break;
                                    // Graph only: with DiskrEnable 1, a left column of
                                    // MinPixForOneDiskr per discrete channel goes to DiskretF, and
                                    // the graph starts after it.
                                    case 1:
                                        if(Graphic.DiskrEnable == 1)
                                        {
                                            // Example: 3 discrete channels give 25 * 3 = 75
                                            // pixels, so the graph starts 75 pixels further right.
                                            l = Graphic.MinPixForOneDiskr * DPen.Count;
                                            MainForm.MForm.DiskretF.Show(this, X1, Y1, l, Y2 - Y1 + 1, Align);
                                            X1 += l;
                                        }
                                        MainForm.MForm.GraphikF.Show(this, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1, Align);
                                        break;
                                    // The Gistogram alone fills the whole rectangle.
                                    case 2:
                                        MainForm.MForm.GistF.Show(this, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1, Align);
                                        break;
                                    // Graph and Gistogram: a Gistogram band of height l on top and
                                    // the graph below. l = MinPixForOneStand * Pen.Count, at least
                                    // MinGistWidth; for example 3 pens at Scale 0 give 120, while
                                    // 2 pens give 80, raised to 100.
                                    case 3:
                                        l = Gistogram.MinPixForOneStand * Pen.Count;
                                        if(l < Gistogram.MinGistWidth)
                                            l = Gistogram.MinGistWidth;
                                        if(Graphic.DiskrEnable == 1)
                                        {
                                            h = Graphic.MinPixForOneDiskr * DPen.Count;
                                            // The discrete column sits below the Gistogram band,
                                            // and both the band and the graph start to its right
                                            // because X1 moves afterwards.
                                            MainForm.MForm.DiskretF.Show(this, X1, Y1 + l, h, Y2 - Y1 - l + 1, Align);
                                            X1 += h;
                                        }
                                        MainForm.MForm.GistF.Show(this, X1, Y1, X2 - X1 + 1, l, 1);
                                        MainForm.MForm.GraphikF.Show(this, X1, Y1 + l, X2 - X1 + 1, Y2 - Y1 - l + 1, Align);
                                        break;
                                    // Table only: with exactly one pen a Gistogram column of
                                    // MinGistWidth (40 raised to 100) sits at the right and the
                                    // table fills the rest; otherwise the table takes the whole
                                    // area.
                                    case 4:
                                        //для одного канала таблица под гистогу
                                        if(Pen.Count == 1)
                                        {
                                            l = Gistogram.MinPixForOneStand * Pen.Count;
                                            if(l < Gistogram.MinGistWidth)
                                                l = Gistogram.MinGistWidth;
                                            MainForm.MForm.GistF.Show(this, X2 - l + 1, Y1, l, Y2 - Y1 + 1, 0);
                                            MainForm.MForm.TableF.Show(this, X1, Y1, X2 - X1 - l + 1, Y2 - Y1 + 1, 2);
                                        }
                                        else
                                            MainForm.MForm.TableF.Show(this, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1, 2);
                                        break;
                                    // Graph and table: a table band on top, then the graph below
                                    // with an optional discrete column at its left.
                                    case 5:
                                        // Band height = 98 - 4 * Pen.Count, so 5 pens give 78
                                        // pixels; the graph's top moves down by that amount.
                                        l = ScreenClass.TableClass.MaxCellHeight - ScreenClass.TableClass.CellHeightStep * Pen.Count;
                                        MainForm.MForm.TableF.Show(this, X1, Y1, X2 - X1 + 1, l, 1);           
                                        Y1 += l;
                                        if(Graphic.DiskrEnable == 1)
                                        {
                                            h = Graphic.MinPixForOneDiskr * DPen.Count;
                                            MainForm.MForm.DiskretF.Show(this, X1, Y1, h, Y2 - Y1 + 1, Align);
                                            X1 += h;
                                        }
                                        MainForm.MForm.GraphikF.Show(this, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1, Align);
                                        break;
                                    // Gistogram and table: the table band of 98 - 4 * Pen.Count on
                                    // top, and the Gistogram filling the rest below it.
                                    case 6:
                                        l = ScreenClass.TableClass.MaxCellHeight - ScreenClass.TableClass.CellHeightStep * Pen.Count;
                                        MainForm.MForm.TableF.Show(this, X1, Y1, X2 - X1 + 1, l, 1);
                                        MainForm.MForm.GistF.Show(this, X1, Y1 + l, X2 - X1 + 1, Y2 - Y1 - l + 1, Align);
                                        break;
                                    // All three panels: a table column at the right, then inside
                                    // the remaining width a Gistogram band on top and the graph
                                    // below, with an optional discrete column at the left under
                                    // the band.
                                    case 7:
                                        // The column width is 50 + 98 - 4 * Pen.Count, so 2 pens
                                        // give 140 pixels, and X2 is then pulled left by that
                                        // amount.
                                        h = 50 + ScreenClass.TableClass.MaxCellHeight - ScreenClass.TableClass.CellHeightStep * Pen.Count;
                                        MainForm.MForm.TableF.Show(this, X2 - h, Y1, h, Y2 - Y1 + 1, 0);
                                        X2 -= h;
                                        l = Gistogram.MinPixForOneStand * Pen.Count;
                                        if(l < Gistogram.MinGistWidth)
                                            l = Gistogram.MinGistWidth;
                                        if(Graphic.DiskrEnable == 1)
                                        {
                                            h = Graphic.MinPixForOneDiskr * DPen.Count;
                                            MainForm.MForm.DiskretF.Show(this, X1, Y1 + l, h, Y2 - Y1 - l + 1, Align);
                                            X1 += h;
                                        }
                                        MainForm.MForm.GistF.Show(this, X1, Y1, X2 - X1, l, 1);
                                        MainForm.MForm.GraphikF.Show(this, X1, Y1 + l, X2 - X1, Y2 - Y1 - l + 1, Align);
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            // For every non-zero Align the discrete strip becomes a row at the
                            // bottom, and the Gistogram and table areas become columns at the
                            // right, except for the top table band in case 7.
                            default:
                                switch(index)
                                {
                                    // Graph only: with DiskrEnable 1, Y2 moves up by 25 per
                                    // discrete channel and DiskretF fills the freed rows across
                                    // the full width; 2 channels take the bottom 50 rows.
                                    case 1:
                                        if(Graphic.DiskrEnable == 1)
                                        {
                                            l = Graphic.MinPixForOneDiskr * DPen.Count;
                                            Y2 -= l;
                                            MainForm.MForm.DiskretF.Show(this, X1, Y2 + 1, X2 - X1 + 1, l, Align);
                                        }
                                        MainForm.MForm.GraphikF.Show(this, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1, Align);
                                        break;
                                    // The Gistogram alone fills the whole rectangle, as in the
                                    // Align 0 layout.
                                    case 2:
                                        MainForm.MForm.GistF.Show(this, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1, Align);
                                        break;
                                    // Graph and Gistogram: a Gistogram column of width l at the
                                    // right and the graph to its left. The discrete row covers
                                    // only the graph's width, and because Y2 moves up first the
                                    // Gistogram column also ends above that row.
                                    case 3:
                                        l = Gistogram.MinPixForOneStand * Pen.Count;
                                        if(l < Gistogram.MinGistWidth)
                                            l = Gistogram.MinGistWidth;
                                        if(Graphic.DiskrEnable == 1)
                                        {
                                            h = Graphic.MinPixForOneDiskr * DPen.Count;
                                            Y2 -= h;
                                            MainForm.MForm.DiskretF.Show(this, X1, Y2 + 1, X2 - X1 - l + 1, h, Align);
                                        }

                                        MainForm.MForm.GistF.Show(this, X2 - l + 1, Y1, l, Y2 - Y1 + 1, 0);
                                        MainForm.MForm.GraphikF.Show(this, X1, Y1, X2 - X1 - l + 1, Y2 - Y1 + 1, Align);
                                        break;
                                    // Same as the Align 0 table-only case: one pen gets a
                                    // Gistogram column at the right, more pens give the table the
                                    // whole area.
                                    case 4:
                                        //для одного канала таблица под гистогу
                                        if(Pen.Count == 1)
                                        {
                                            l = Gistogram.MinPixForOneStand * Pen.Count;
                                            if(l < Gistogram.MinGistWidth)
                                                l = Gistogram.MinGistWidth;
                                            MainForm.MForm.GistF.Show(this, X2 - l + 1, Y1, l, Y2 - Y1 + 1, 0);
                                            MainForm.MForm.TableF.Show(this, X1, Y1, X2 - X1 - l + 1, Y2 - Y1 + 1, 2);
                                        }
                                        else
                                            MainForm.MForm.TableF.Show(this, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1, 2);
                                        break;
                                    // Graph and table: a table column of 50 + 98 - 4 * Pen.Count
                                    // at the right, then a bottom discrete row and the graph in
                                    // what remains; 3 pens give a 136 pixel column.
                                    case 5:
                                        l = 50 + ScreenClass.TableClass.MaxCellHeight - ScreenClass.TableClass.CellHeightStep * Pen.Count;
                                        MainForm.MForm.TableF.Show(this, X2 - l + 1, Y1, l, Y2 - Y1 + 1, 0);
                                        X2 -= l;
                                        if(Graphic.DiskrEnable == 1)
                                        {
                                            h = Graphic.MinPixForOneDiskr * DPen.Count;
                                            Y2 -= h;
                                            MainForm.MForm.DiskretF.Show(this, X1, Y2 + 1, X2 - X1 + 1, h, Align);
                                        }
                                        MainForm.MForm.GraphikF.Show(this, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1, Align);
                                        break;
                                    // Gistogram and table: a table column of 148 - 4 * Pen.Count
                                    // at the right and the Gistogram in the remaining width.
                                    case 6:
                                        l = 50 + ScreenClass.TableClass.MaxCellHeight - ScreenClass.TableClass.CellHeightStep * Pen.Count;
                                        MainForm.MForm.TableF.Show(this, X2 - l, Y1, l, Y2 - Y1 + 1, 0);
                                        MainForm.MForm.GistF.Show(this, X1, Y1, X2 - X1 - l + 1, Y2 - Y1 + 1, Align);
                                        break;
                                    // All three panels: a table band of 98 - 4 * Pen.Count across
                                    // the top, then a Gistogram column at the right below it, a
                                    // bottom discrete row under the graph, and the graph in the
                                    // rest.
                                    case 7:
                                        h = ScreenClass.TableClass.MaxCellHeight - ScreenClass.TableClass.CellHeightStep * Pen.Count;
                                        MainForm.MForm.TableF.Show(this, X1, Y1, X2 - X1 + 1, h, 1);
                                        Y1 += h;
                                        l = Gistogram.MinPixForOneStand * Pen.Count;
                                        if(l < Gistogram.MinGistWidth)
                                            l = Gistogram.MinGistWidth;
                                        if(Graphic.DiskrEnable == 1)
                                        {
                                            h = Graphic.MinPixForOneDiskr * DPen.Count;
                                            Y2 -= h;
                                            MainForm.MForm.DiskretF.Show(this, X1, Y2 + 1, X2 - X1 - l + 1, h, Align);
                                        }
                                        MainForm.MForm.GistF.Show(this, X2 - l + 1, Y1, l, Y2 - Y1 + 1, 0);
                                        MainForm.MForm.GraphikF.Show(this, X1, Y1, X2 - X1 - l + 1, Y2 - Y1 + 1, Align);
                                        break;
                                    case 0:
                                        break;
                                    default:
                                        break;

                                }
                                break;
                        }
                        // Only panels that ended up visible are refreshed, so panels not used by
                        // this layout are left alone.
                        if(MainForm.MForm.TableF.Visible) MainForm.MForm.TableF.Refresh();
                        if(MainForm.MForm.GistF.Visible) MainForm.MForm.GistF.Refresh();
                        if(MainForm.MForm.DiskretF.Visible) MainForm.MForm.DiskretF.Refresh(); 
                        if(MainForm.MForm.GraphikF.Visible) MainForm.MForm.GraphikF.Refresh(); 
                        break;
                    // TablePerfF receives the whole rectangle, whatever the Graphic, Gistogram and
                    // Table Visible flags are.
                    case (byte)1:
                        //Только таблица
                        MainForm.MForm.TablePerfF.Show(this, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1);
                        break;
                    // MnemoF receives the whole rectangle, with false as its flag argument.
                    case (byte)2:
                        //Только мнемо-схема
                        MainForm.MForm.MnemoF.Show(this, false, X1, Y1, X2 - X1 + 1, Y2 - Y1 + 1);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Ends every panel that ShowScreen may have opened. Each End() returning false raises its
        /// own error event naming this screen, and all six panels are attempted even if earlier
        /// ones fail.
        /// </summary>
        public void HideScreen()
        {
            //закрытие экрана сбрасывает ранд.продвижения данных
            ParentDevice.ArhDT = DateTime.MinValue;
            // An exception from any End call skips the remaining panels and is reported as one
            // error event.
            try
            {
                // Holding the screen lock means panels cannot be ended while ShowScreen is in the
                // middle of a layout.
                lock(this)
                {
                    //Скрываем экраны, для обеспечения копирования
                    if(!MainForm.MForm.GraphikF.End())
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(this.Name +
                            "->" + "Невозможно закрыть поток Графика аналог. сигн.", 0));
                    if(!MainForm.MForm.GistF.End())
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(this.Name +
                            "->" + "Невозможно закрыть поток Гистограммы", 0));
                    if(!MainForm.MForm.TableF.End())
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(this.Name +
                            "->" + "Невозможно закрыть поток Таблицы", 0));
                    if(!MainForm.MForm.TablePerfF.End())
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(this.Name +
                            "->" + "Невозможно закрыть поток Расшир. таблицы", 0));
                    if(!MainForm.MForm.MnemoF.End())
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(this.Name +
                            "->" + "Невозможно закрыть поток Мнемоэкрана", 0));
                    if(!MainForm.MForm.DiskretF.End())
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(this.Name +
                            "->" + "Невозможно закрыть поток Графика дискр. сигн.", 0));

                }
            }
            catch(Exception ex)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка закрытия экранов: " + ex.Message, 0));
            }
        }
        //procedure RedrawGraph - перерисовывает график
        public void ReDrawScreen()
        {
            // Only acts when the graph is visible. After GraphikF.ReDraw it sets tValue_new on
            // every pen of this screen, including pens shared with the device list.
            if(Graphic.Visible == 1)
            {
                MainForm.MForm.GraphikF.ReDraw();
                //при перерисовке - делаем новые значения 
                foreach(PenClass ob in Pen)
                    ob.tValue_new = true;
            }
        }
        #endregion
        #region Загрузка сохранение конфигурации

        /// <summary>
        /// Loads Screen.rmt (Name, Align, Type, RowCount, ColCount), then the Pen list from
        /// PenData\PenArray.rmt, then the DPen entries from the numbered DPenData subfolders, then
        /// the four sub-objects, and finally copies the Mnemo image into storage. Returns false
        /// when the folder or a required file is missing, or when an exception occurs.
        /// </summary>
        public bool LoadSettings()
        {
            StreamReader f = null;
            string FName = "";
            byte err = 0;
            byte j = 0;
            byte k = 0;
            byte val = 0;
            byte i = 0;
            int val0 = 0;
            string source;
            string[] dirs;
            // The screen folder comes from the current Index, so Index must be set before loading.
            string path = Constants_Enums.PrjDir + 
                ParentDevice.PrjName + "\\Screens\\" +
                this.Index.ToString();
            bool retval = true;
            try
            {
                // A missing screen folder returns false without an error event, unlike a missing
                // Screen.rmt.
                if(!Directory.Exists(path)) return false;
                if(!File.Exists(path + "\\Screen.rmt"))
                {
                    Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл экрана не найден. Загрузка настроек невозможна.", 0));
                    return false;
                }
                //открываем поток на чтение
                f = new StreamReader(path + "\\Screen.rmt");
                // Name is taken from the first line as it stands, through Set_Name.
                this.Set_Name(f.ReadLine());
                FName = f.ReadLine();
                //меняем Align только если все верно -чтобы не получить исключительной ситуации
                //использует Set_, т.к. возможно старый конфиг-не будет соответ с констаной
                val = StrToByte(FName, out err);
                if(err == 0) Set_Align(val);
                FName = f.ReadLine();
                //меняем Type только если все верно -чтобы не получить исключительной ситуации
                //использует Set_, т.к. возможно старый конфиг-не будет соответ с констаной
                val = StrToByte(FName, out err);
                if(err == 0) Set_Type(val);
                // RowCount and ColCount go through the string setters, so out-of-range stored
                // values keep the defaults.
                this.Set_RowCount(f.ReadLine());
                this.Set_ColCount(f.ReadLine());
                // The Pen list is cleared before it is rebuilt, so a screen without a PenData
                // folder loads with no pens.
                Pen.Clear();
                // A PenData folder without PenArray.rmt makes the whole load return false, before
                // the discrete channels and sub-objects are read.
                if(Directory.Exists(path + "\\PenData"))
                {
                    if(!File.Exists(path + "\\PenData\\PenArray.rmt"))
                    {
                        Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Файл массива перьев экрана не найден.", 0));
                        return false;
                    }
                    // Each line of PenArray.rmt is one device pen Index, in display order as
                    // written by SaveSettings; lines that do not parse are skipped.
                    StreamReader f1 = new StreamReader(path + "\\PenData\\PenArray.rmt");
                    FName = f1.ReadLine();
                    // ReadLine returns null at the end of the file, which ends the loop.
                    while(FName != null)
                    {
                        val0 = StrToInt(FName, out err);
                        if(err == 0)
                        {
                            // The device list is locked while it is searched so it cannot change
                            // during the lookup.
                            lock(ParentDevice.Pen.SyncRoot)
                            {
                                foreach(PenClass ob in ParentDevice.Pen)
                                {
                                    // An Index matches at most one device pen because the loop
                                    // breaks on the first hit. Once Pen holds MaxPenCount (12)
                                    // entries on a screen whose Type is not 1, further matches are
                                    // skipped but the file is still read to its end.
                                    if(val0 == ob.Index)
                                    {
                                        //для типа с плавающей - проверяем не превышено ли макс число графиков
                                        if(this.Pen.Count >= MaxPenCount && this.Type != 1)
                                            break;
                                        // The device's own object is added, so the screen shows
                                        // the device's live values; an Index with no matching
                                        // device pen is dropped without notice.
                                        this.Pen.Add(ob);
                                        break;
                                    }
                                }
                            }
                        }
                        FName = f1.ReadLine();
                    }
                    f1.Close();
                }
                Pen.TrimToSize();
                // Discrete channels are rebuilt from subfolders named 0, 1, 2 and so on, as
                // SaveSettings writes them.
                DPen.Clear();
                if(Directory.Exists(path + "\\DPenData"))
                {
                    // GetDirectories returns full paths; the count of subfolders also sets how
                    // many numbers are tried below.
                    dirs = Directory.GetDirectories(path + "\\DPenData");
                    k = (byte)dirs.Length;
                    lock(this.DPen.SyncRoot)
                    {
                        if(k > 0)
                        {
                            for(j = 0; j < k; j++)
                            {
                                // Keeps only the last path segment, so each entry becomes the bare
                                // folder name such as "0".
                                val0 = dirs[j].LastIndexOf(Path.DirectorySeparatorChar);
                                if(dirs[j].Length > val0 + 1)
                                    dirs[j] = dirs[j].Substring(val0 + 1);
                            }
                            //определяем сколько каталогов всего в папке DPenData
                            //если они есть-загружаем в объект
                            for(; i < k; i++)
                            {
                                // Folders are loaded in numeric order by trying every number from
                                // 0 to the folder count minus 1. For example, folders 0, 1 and 3
                                // give a count of 3, so 0 and 1 load but 3 is never tried; folders
                                // with other names are skipped.
                                for(j = 0; j < k; j++)
                                {
                                    if(i.ToString() == dirs[j])
                                    {
                                        // A new DPenClass is appended first and then loads from
                                        // its folder, so the list order follows the folder
                                        // numbers.
                                        DPen.Add(new DPenClass(ParentDevice));
                                        ((DPenClass)this.DPen[this.DPen.Count - 1]).LoadSettings
                                            (Constants_Enums.PrjDir +
                                            ParentDevice.PrjName + "\\Screens\\" +
                                            Index.ToString() + "\\DPenData\\" + dirs[j]);
                                        break;
                                    }
                                }

                            }
                        }
                    }
                }
                DPen.TrimToSize();
                //для объектов осуществляющих работу с настройками
                Graphic.LoadSettings();
                // Each sub-object reports its own errors and returns normally, so a failure in one
                // does not stop the others or change this method's result.
                Gistogram.LoadSettings();
                Table.LoadSettings();
                Mnemo.LoadSettings();
                //После загрузки объекта положить bmp файл в общую папку
                source = path + "\\" + Mnemo.ImageFileName;
                // The image stored with the screen is copied back into the shared storage image
                // folder, overwriting any file of that name, so the Mnemo view can find it there.
                FName = Constants_Enums.StorageDir + "\\" +
                Constants_Enums.ImgMnemoDir + "\\" + Mnemo.ImageFileName;
                if(File.Exists(source))
                {
                    // CreateDirectory does nothing if the folder already exists, so calling it on
                    // every load is harmless.
                    Directory.CreateDirectory(Constants_Enums.StorageDir + "\\" + Constants_Enums.ImgMnemoDir);
                    File.Copy(source, FName, true);
                }
            }
            catch(Exception ex)
            {
                // Any exception, including one while building the pen list or copying the image,
                // is reported with the screen Name and gives false.
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка загр. параметров экрана " + Name + "." + ex.Message, 0));
                retval = false;
            }
            finally
            {
                if(f != null) f.Close();
            }
            return retval;
        }
        /// <summary>
        /// Always writes Screen.rmt, PenData\PenArray.rmt and the DPenData subfolders; the Graphic,
        /// Gistogram, Table and Mnemo files are written only when Allsettings is true. Returns
        /// false, after an error event, if any step throws.
        /// </summary>
        public bool SaveSettings(bool Allsettings)
        {
            int i = 0;
            StreamWriter f = null;
            string path = Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Screens\\" +
                this.Index.ToString();
            bool retval = true;
            try
            {
                //создаем каталог
                if(!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                //создаем файл если его нет или переписываем, если есть
                FileStream file = File.Create(path + "\\Screen.rmt");
                //открываем поток на запись
                f = new StreamWriter(file);
                //если все удачно -сохраняем
                f.WriteLine(Name);
                // The five lines are in the order LoadSettings reads them: Name, Align, Type,
                // RowCount, ColCount.
                f.WriteLine(Align.ToString());
                f.WriteLine(Type.ToString());
                f.WriteLine(RowCount.ToString());
                f.WriteLine(ColCount.ToString());
                // path now points at PenData, and it is rebuilt from scratch for DPenData below.
                path += "\\PenData";
                if(!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);

                }
                // PenArray.rmt is overwritten on every save, so removed pens vanish from it.
                file = File.Create(path + "\\PenArray.rmt");
                StreamWriter f1 = new StreamWriter(file);
                lock(this.Pen.SyncRoot)
                {
                    //записываем в том порядке, в котором он отображается на экране
                    foreach(PenClass ob in Pen)
                        f1.WriteLine(ob.Index.ToString());
                }
                f1.Flush();
                f1.Close();
                // DPenData is deleted and recreated so the numbered folders always run 0 to n-1
                // with no leftovers from removed channels, which is what the loader's numeric loop
                // depends on.
                path = Constants_Enums.PrjDir + ParentDevice.PrjName + "\\Screens\\" +
                    this.Index.ToString() + "\\DPenData";
                //удаляем старые данные
                if(Directory.Exists(path))
                    Directory.Delete(path, true);
                Directory.CreateDirectory(path);
                lock(this.DPen.SyncRoot)
                {
                    foreach(DPenClass ob in DPen)
                    {
                        // Each channel is saved to a folder named by its position, starting at 0.
                        ob.SaveSettings(path + "\\" + i.ToString());
                        i++;
                    }
                }
                //Если раздел полной конфигурации откройте настроек
                if(Allsettings)
                {
                    // The sub-objects' return values are not checked, so retval reflects only the
                    // screen's own files.
                    Graphic.SaveSettings();
                    Gistogram.SaveSettings();
                    Table.SaveSettings();
                    Mnemo.SaveSettings();
                }
            }
            catch(Exception ex)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка сохр. параметров экрана " + Name + "." + ex.Message, 0));
                retval = false;
            }
            finally
            {
                // Only the Screen.rmt writer is flushed and closed here; it stays open while the
                // pen and discrete data are written.
                if(f != null)
                {
                    f.Flush();
                    f.Close();
                }
            }
            return retval;
        }
        /// <summary>
        /// Removes the whole screen folder recursively, including the Graph, Gist, Table and Mnemo
        /// subfolders and the copied image. A missing folder is not an error; a failed delete
        /// raises an error event.
        /// </summary>
        public void DeleteSettings()
        {
            string path = Constants_Enums.PrjDir +
                ParentDevice.PrjName + "\\Screens\\" +
                this.Index.ToString();
            try
            {
                if(Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch(Exception ex)
            {
                Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибка удал. файла параметров экрана " + Name + "." + ex.Message, 0));
            }
        }
        #endregion

    }
    #endregion
}
