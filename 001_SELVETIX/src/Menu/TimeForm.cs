/*
 * Dialog that edits the date and time in six text boxes, which CurrPunkt numbers 1 to 6 from day
 * to second. Paint fills the boxes from Device.Now_Time and keeps the window on screen. Left and
 * Right move the highlight, and Up and Down step the highlighted value through IncDec with range
 * clamping. Enter builds a DateTime from the boxes, warns when it is earlier than the device time,
 * sets the system clock, passes the clock read back to Device.Set_Time and closes the form. Escape
 * closes without setting anything.
 */
namespace Menu
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Форма для установки даты и времени
	/// </summary>
	public class TimeForm : Form{ 
		#region Динамический массив
		/// <summary>
		/// Upper bound for CurrPunkt, so Right stops at 6, the seconds box.
		/// </summary>
		private const byte CountPunkts=6;
		/// <summary>
		/// Массив с количеством дней в месяцах 
		/// </summary>
		private byte[] bYear=new byte[]{31,28,31,30,31,30,31,31,30,31,30,31};
		#endregion
		public TimeForm(){
			InitializeComponent();}
		#region Объявление переменных
		/// <summary>
		/// Текущий пункт
		/// </summary>
		private byte CurrPunkt=1;
		private Label DateLabel;
		private Label TimeLabel;
		private TextBox Day;
		private Label DayLabel;
		private Label MonthLabel;
		private Label YearLabel;
		private TextBox Month;
		private TextBox Year;
		private Label InfoLabel;
		private TextBox Sec;
		private TextBox Minute;
		private Label SecLabel;
		private Label MinLabel;
		private Label HourLabel;
		private Label label1;
		private TextBox Hour;
		#endregion
		protected override void Dispose( bool disposing ){base.Dispose( disposing );}
		#region Код, автоматически созданный конструктором форм Windows
		private void InitializeComponent(){
			
			this.DateLabel = new System.Windows.Forms.Label();
			this.TimeLabel = new System.Windows.Forms.Label();
			this.Day = new System.Windows.Forms.TextBox();
			this.DayLabel = new System.Windows.Forms.Label();
			this.MonthLabel = new System.Windows.Forms.Label();
			this.YearLabel = new System.Windows.Forms.Label();
			this.Month = new System.Windows.Forms.TextBox();
			this.Year = new System.Windows.Forms.TextBox();
			this.InfoLabel = new System.Windows.Forms.Label();
			this.Sec = new System.Windows.Forms.TextBox();
			this.Minute = new System.Windows.Forms.TextBox();
			this.SecLabel = new System.Windows.Forms.Label();
			this.MinLabel = new System.Windows.Forms.Label();
			this.HourLabel = new System.Windows.Forms.Label();
			this.Hour = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// DateLabel
			// 
			this.DateLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.DateLabel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.DateLabel.Location = new System.Drawing.Point(52, 4);
			this.DateLabel.Name = "DateLabel";
			this.DateLabel.Size = new System.Drawing.Size(60, 14);
			this.DateLabel.Text = "Дата";
			this.DateLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// TimeLabel
			// 
			this.TimeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.TimeLabel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.TimeLabel.Location = new System.Drawing.Point(240, 4);
			this.TimeLabel.Name = "TimeLabel";
			this.TimeLabel.Size = new System.Drawing.Size(62, 16);
			this.TimeLabel.Text = "Время";
			this.TimeLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// Day
			// 
			this.Day.BackColor = System.Drawing.Color.MediumBlue;
			this.Day.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Day.ForeColor = System.Drawing.Color.Yellow;
			this.Day.Location = new System.Drawing.Point(2, 40);
			this.Day.Name = "Day";
			this.Day.Size = new System.Drawing.Size(50, 22);
			this.Day.TabIndex = 13;
			this.Day.TabStop = false;
			this.Day.Text = "   1";
			this.Day.WordWrap = false;
			// 
			// DayLabel
			// 
			this.DayLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.DayLabel.Location = new System.Drawing.Point(4, 22);
			this.DayLabel.Name = "DayLabel";
			this.DayLabel.Size = new System.Drawing.Size(48, 14);
			this.DayLabel.Text = "День";
			this.DayLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// MonthLabel
			// 
			this.MonthLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.MonthLabel.Location = new System.Drawing.Point(56, 22);
			this.MonthLabel.Name = "MonthLabel";
			this.MonthLabel.Size = new System.Drawing.Size(50, 14);
			this.MonthLabel.Text = "Месяц";
			this.MonthLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// YearLabel
			// 
			this.YearLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.YearLabel.Location = new System.Drawing.Point(110, 22);
			this.YearLabel.Name = "YearLabel";
			this.YearLabel.Size = new System.Drawing.Size(50, 14);
			this.YearLabel.Text = "Год";
			this.YearLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// Month
			// 
			this.Month.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Month.Location = new System.Drawing.Point(56, 40);
			this.Month.Name = "Month";
			this.Month.Size = new System.Drawing.Size(50, 22);
			this.Month.TabIndex = 9;
			this.Month.TabStop = false;
			this.Month.Text = "   1";
			this.Month.WordWrap = false;
			// 
			// Year
			// 
			this.Year.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Year.Location = new System.Drawing.Point(110, 40);
			this.Year.Name = "Year";
			this.Year.Size = new System.Drawing.Size(50, 22);
			this.Year.TabIndex = 8;
			this.Year.TabStop = false;
			this.Year.Text = " 2005";
			this.Year.WordWrap = false;
			// 
			// InfoLabel
			// 
			this.InfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.InfoLabel.ForeColor = System.Drawing.Color.Green;
			this.InfoLabel.Location = new System.Drawing.Point(2, 68);
			this.InfoLabel.Name = "InfoLabel";
			this.InfoLabel.Size = new System.Drawing.Size(158, 20);
			this.InfoLabel.Text = "  <ENTER> - принять ";
			// 
			// Sec
			// 
			this.Sec.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Sec.Location = new System.Drawing.Point(300, 40);
			this.Sec.Name = "Sec";
			this.Sec.Size = new System.Drawing.Size(50, 22);
			this.Sec.TabIndex = 1;
			this.Sec.TabStop = false;
			this.Sec.Text = "   0";
			this.Sec.WordWrap = false;
			// 
			// Minute
			// 
			this.Minute.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Minute.Location = new System.Drawing.Point(246, 40);
			this.Minute.Name = "Minute";
			this.Minute.Size = new System.Drawing.Size(50, 22);
			this.Minute.TabIndex = 2;
			this.Minute.TabStop = false;
			this.Minute.Text = "   0";
			this.Minute.WordWrap = false;
			// 
			// SecLabel
			// 
			this.SecLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.SecLabel.Location = new System.Drawing.Point(300, 22);
			this.SecLabel.Name = "SecLabel";
			this.SecLabel.Size = new System.Drawing.Size(50, 14);
			this.SecLabel.Text = "Секунда";
			this.SecLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// MinLabel
			// 
			this.MinLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.MinLabel.Location = new System.Drawing.Point(246, 22);
			this.MinLabel.Name = "MinLabel";
			this.MinLabel.Size = new System.Drawing.Size(50, 14);
			this.MinLabel.Text = "Минута";
			this.MinLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// HourLabel
			// 
			this.HourLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.HourLabel.Location = new System.Drawing.Point(194, 22);
			this.HourLabel.Name = "HourLabel";
			this.HourLabel.Size = new System.Drawing.Size(48, 14);
			this.HourLabel.Text = "Час";
			this.HourLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// Hour
			// 
			this.Hour.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.Hour.Location = new System.Drawing.Point(192, 40);
			this.Hour.Name = "Hour";
			this.Hour.Size = new System.Drawing.Size(50, 22);
			this.Hour.TabIndex = 6;
			this.Hour.TabStop = false;
			this.Hour.Text = "   0";
			this.Hour.WordWrap = false;
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.label1.ForeColor = System.Drawing.Color.Green;
			this.label1.Location = new System.Drawing.Point(192, 68);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(158, 20);
			this.label1.Text = "<ESC> - отмена";
			// 
			// TimeForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(354, 91);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.Sec);
			this.Controls.Add(this.Minute);
			this.Controls.Add(this.SecLabel);
			this.Controls.Add(this.MinLabel);
			this.Controls.Add(this.HourLabel);
			this.Controls.Add(this.Hour);
			this.Controls.Add(this.InfoLabel);
			this.Controls.Add(this.Year);
			this.Controls.Add(this.Month);
			this.Controls.Add(this.YearLabel);
			this.Controls.Add(this.MonthLabel);
			this.Controls.Add(this.DayLabel);
			this.Controls.Add(this.Day);
			this.Controls.Add(this.TimeLabel);
			this.Controls.Add(this.DateLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.ActiveControl = this.Day;
			this.KeyPreview = true;
			this.Location = new System.Drawing.Point(40, 40);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TimeForm";
			this.Text = "Установка даты и времени";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.TimeForm_Paint);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TimeForm_KeyDown);
			this.ResumeLayout(false);

		}
		#endregion
		#region Перерисовка пункта меню по нажатиям клавиш
		/// <summary>
		/// Прорисовка доп панелей при изменении значения времени и даты
		/// </summary>
		/// <param name="N">Номер TextBox</param>
		/// <param name="CPanel">Цвет панели</param>
		/// <param name="CLabel">Цвет надписи</param>
		private void MenuKeyUpDown(int N,Color CPanel,Color CLabel){
			// Numbers outside 1..6 do nothing, so the key handler can pass CurrPunkt-1 and
			// CurrPunkt+1 at either end without checks.
			switch(N){
				case 0:break;
				case 1:Day.BackColor=CPanel;Day.ForeColor=CLabel;break;
				case 2:Month.BackColor=CPanel;Month.ForeColor=CLabel;break;
				case 3:Year.BackColor=CPanel;Year.ForeColor=CLabel;break;
				case 4:Hour.BackColor=CPanel;Hour.ForeColor=CLabel;break;
				case 5:Minute.BackColor=CPanel;Minute.ForeColor=CLabel;break;
				case 6:Sec.BackColor=CPanel;Sec.ForeColor=CLabel;break;
			}
		}
		#endregion
		#region Изменение значения элемента по кнопкам вверх-вниз
		/// <param name="N">Номер элемента</param>
		/// <param name="ID">Действие: 0 - уменьшение , 1 - увеличение</param>
		void IncDec(int N,byte ID){
			ushort F=0;ushort F1=0;ushort F2=0;
			// A failed parse of the selected box, the month or the year, or a month of 0 indexing
			// bYear at -1, falls into the empty catch and leaves the box unchanged.
			try{
				switch(N){
					case 0:break;
					case 1:F=Convert.ToUInt16(Day.Text);break;
					case 2:F=Convert.ToUInt16(Month.Text);break;
					case 3:F=Convert.ToUInt16(Year.Text);break;
					case 4:F=Convert.ToUInt16(Hour.Text);break;
					case 5:F=Convert.ToUInt16(Minute.Text);break;
					case 6:F=Convert.ToUInt16(Sec.Text);break;
				}
				F1=Convert.ToUInt16(Month.Text);
				F2=Convert.ToUInt16(Year.Text);
				switch(ID){
					// Steps stop at 0 and 65535 instead of wrapping, and each field is then
					// clamped below, so Up on hour 23 stays at 23.
					case 0:if(F>0){F--;}break;
					case 1:if(F<65535){F++;}break;
				}
				//------------Проверка на переход дня месяца на високосный год----
				switch(N){
					case 1:
						if(F<1){F=1;}
						if(F1==2){
							// Gregorian leap rule: 2024 and 2000 give February 29 days, while 1900
							// and 2023 give 28.
							if((F2%4==0&&F2%100!=0)||F2%400==0){
								if(F>29){F =29;}
							}
							else{
								if(F>28){F =28;}
							}
						}
						else{
							if(F>bYear[F1-1]){F=bYear[F1-1];}
						}
						// The leading spaces match the padding Paint uses, and Convert.ToUInt16
						// accepts them when the text is read back.
						Day.Text ="   "+F.ToString();break;
					// Changing the month does not recheck the day, so 31 can remain in April until
					// the DateTime built on Enter fails.
					case 2:if(F<1){F=1;}if(F>12){F=12;}Month.Text="   "+F.ToString();break;
					case 3:if(F<2004){F=2004;}Year.Text=" "+F.ToString();break;
					case 4:if(F>23){F=23;}Hour.Text="   "+F.ToString();break;
					case 5:if(F>59){F=59;}Minute.Text="   "+F.ToString();break;
					case 6:if(F>59){F=59;}Sec.Text="   "+F.ToString();break;
				}
			}catch{
			}
		}
		#endregion
		#region Обработка нажатий клавиш
		private void TimeForm_KeyDown(object sender, KeyEventArgs e){
			// The save-button flag toggles, and the key is not processed any further.
			if(e.KeyCode==Keys.F12||e.KeyCode==Keys.F2){  //Переключение кнопки сохранения
				SELVETIX.MainForm.MForm.Device.NeedToButtonSave=!SELVETIX.MainForm.MForm.Device.NeedToButtonSave;
				return;}
			// The boxes are redrawn only when the selection actually moved.
			byte PrevPunkt=CurrPunkt;
			if(e.KeyCode==Keys.Right){if(CurrPunkt<CountPunkts){CurrPunkt++;}}
			if(e.KeyCode==Keys.Left){if(CurrPunkt>1){CurrPunkt--;}}
			if(PrevPunkt!=CurrPunkt){
				// Both neighbours are reset because a move is always by one box, so the box
				// highlighted before is one of them.
				MenuKeyUpDown(CurrPunkt-1,Color.White,Color.Black);//Перерисовка пункта меню
				MenuKeyUpDown(CurrPunkt,Color.MediumBlue,Color.Yellow);
				MenuKeyUpDown(CurrPunkt+1,Color.White,Color.Black);}
			if(e.KeyCode==Keys.Up){IncDec(CurrPunkt,1);}
			if(e.KeyCode==Keys.Down){IncDec(CurrPunkt,0);}
			#region Нажата клавиша - Принять
			if(e.KeyCode==Keys.Enter){
				try{
					// An invalid combination, such as a day outside the month range, throws here;
					// the outer catch skips the update and leaves the form open.
					DateTime iTime=new DateTime(Convert.ToInt32(Year.Text),Convert.ToInt32(Month.Text),
						Convert.ToInt32(Day.Text),Convert.ToInt32(Hour.Text),Convert.ToInt32(Minute.Text),Convert.ToInt32(Sec.Text));
					// The warning does not stop the change, and the clock is still set after the
					// dialog.
					if(SELVETIX.MainForm.MForm.Device.Now_Time>iTime){
						SELVETIX.MainForm.MForm.Message.ShowDialog(
							SELVETIX.Variables.Constants_Enums.WarningCaption,
							SELVETIX.Variables.Constants_Enums.TimeBackText,
							1,null);
					}
					// An exception here returns before Device.Set_Time and leaves the form open.
					try{
						Time.SetDateTime(iTime);
					}
					catch{
						return;
					}
					// The clock is read back from the system, so the device receives the time as
					// it was actually set.
					SELVETIX.MainForm.MForm.Device.Set_Time(Time.GetDateTime());}
				catch{return;}
				MenuKeyUpDown(CurrPunkt,Color.White,Color.Black);//Перерисовка пункта меню
				// The highlight and CurrPunkt go back to the day box before the form closes.
				CurrPunkt=1;//Возвращение к первому пункту
				MenuKeyUpDown(CurrPunkt,Color.MediumBlue,Color.Yellow);
				this.Close();}//Закрытие формы
			#endregion
			#region Нажата клавиша - Отменить
			if(e.KeyCode==Keys.Escape){
				MenuKeyUpDown(CurrPunkt,Color.White,Color.Black);//Перерисовка пункта меню
				CurrPunkt=1;//Возвращение к первому пункту
				MenuKeyUpDown(CurrPunkt,Color.MediumBlue,Color.Yellow);
				this.Close();}
			#endregion
			#region Создание скриншота
			// Snapshot saves a screenshot through the main form.
			if(e.KeyCode==Keys.Snapshot){   
				SELVETIX.MainForm.MForm.BitmapSave(true);}
			#endregion
		}
		#endregion
		#region Заполнение полей времени и даты

		private void TimeForm_Paint(object sender, PaintEventArgs e)
		{
			// Every repaint reloads all six boxes from Device.Now_Time, and any exception is
			// ignored.
			try{
				System.DateTime iTime=SELVETIX.MainForm.MForm.Device.Now_Time;
				Day.Text="   "+iTime.Day.ToString();
				Month.Text="   "+iTime.Month.ToString();
				Year.Text=" "+iTime.Year.ToString();
				Hour.Text="   "+iTime.Hour.ToString();
				Minute.Text="   "+iTime.Minute.ToString();
				Sec.Text="   "+iTime.Second.ToString();
				//-----------------Проверки местоположения окна-------------------
				if(this.Location.Y+this.Height>SELVETIX.Variables.Constants_Enums.ScrYres){this.Location=new Point(this.Location.X,SELVETIX.Variables.Constants_Enums.ScrYres-10-this.Height);}
				if(this.Location.X+this.Width>SELVETIX.Variables.Constants_Enums.ScrXres){this.Location=new Point(SELVETIX.Variables.Constants_Enums.ScrXres-10-this.Width,this.Location.Y);}
			}
			catch{
			}
		}

		#endregion
	}
}
