/*
 * Modal on-screen keyboard that edits one string, Val, and hands it to a callback. ShowDialog
 * stores the type, range and start text. BuildKeys then lays out rows of KeyClass labels in Rows,
 * and ReLabel paints them with the key at CurrRow/CurrCol highlighted. In Keyboard_KeyDown, arrow
 * keys move that selection and Enter runs PressKey; printable characters from a physical keyboard
 * pass through IsAllowed into AddChar. Accept closes the window only after CheckValue passes,
 * setting Accepted, which ShowDialog reads once the modal loop ends to decide whether SetVal runs.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Menu.VirtualKeyboard
{
	/// <summary>
	/// Экранная клавиатура для ввода текста и чисел. Клавиши прибора: стрелки - выбор клавиши,
	/// Enter - нажать выбранную, F (F9/F1) - ввод, Esc/F8 - отмена.
	/// Тип ввода (MenuItemClass.ItemType, ItemTypeEnum.Edit*): 0 - текст (русская раскладка,
	/// как Device.Language), 1 - текст (латиница), 2 - целое без знака, 4 - дробное,
	/// 7 - дата и время "дд.мм.гггг чч:мм:сс", Only_Letters_And_Kays - пароль (буквы и цифры).
	/// Число вне диапазона MinVal..MaxVal (при MinVal &lt; MaxVal), неверное число или дата
	/// не принимаются: окно остаётся открытым с подсказкой. Пустая строка передаётся
	/// получателю как есть (ArhivFindForm читает её как "без ограничения").
	/// </summary>
	public class VirtualKeyboardFullForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Получатель введённого значения; вызывается после закрытия окна клавишей ввода
		/// </summary>
		public delegate void Set_Val_Handler(string val);

		/// <summary>
		/// Value 8 travels in the same Type byte as the private codes 0, 1, 2, 4 and 7 and selects
		/// password input; it is not a numeric or date code, so IsText treats it as text.
		/// </summary>
		public enum Virtual_KeyboardFullForm_Type : byte
		{
			Only_Letters_And_Kays = 8
		}

		/// <summary>
		/// Латинская раскладка (строчные); NamesClass.Set_Name принимает только эти символы
		/// </summary>
		public static char[,] Alphabet_eng = new char[4, 14]
		{
			{'1','2','3','4','5','6','7','8','9','0','-','+','=','.'},
			{'q','w','e','r','t','y','u','i','o','p','[',']','(',')'},
			{'a','s','d','f','g','h','j','k','l','*','/','^','<','>'},
			{'z','x','c','v','b','n','m',',','_','&','|','%',':',' '}
		};

		/// <summary>
		/// Русская раскладка (строчные)
		/// </summary>
		public static char[,] Alphabet_rus = new char[5, 14]
		{
			{'1','2','3','4','5','6','7','8','9','0','-','+','=','.'},
			{'й','ц','у','к','е','н','г','ш','щ','з','х','ъ','(',')'},
			{'ф','ы','в','а','п','р','о','л','д','ж','э','*','/','^'},
			{'я','ч','с','м','и','т','ь','б','ю','ё',',','_','<','>'},
			{'%','°','№',':',';','!','?','&','|','[',']','"','#',' '}
		};

		/// <summary>
		/// Only codes 2, 4 and 7 are non-text. Every other value, including unknown ones, gets the
		/// alphabet rows plus the Lang and Shift keys.
		/// </summary>
		private const byte TypeRus = 0;
		private const byte TypeEng = 1;
		private const byte TypeUInt = 2;
		private const byte TypeFloat = 4;
		private const byte TypeDateTime = 7;
		/// <summary>
		/// Parsed with DateTimeFormatInfo.InvariantInfo, so the separators must be exactly '.' and
		/// ':' and each field needs its full digit count; a single-digit day or hour without a
		/// leading zero is rejected.
		/// </summary>
		private const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss";
		/// <summary>
		/// CheckValue skips parsing when Val equals this exact string, so it is accepted even
		/// though ParseExact would reject it.
		/// </summary>
		private const string NoDateTime = "00.00.0000 00:00:00";

		// Команды служебных клавиш
		private const byte CmdChar = 0;
		private const byte CmdBack = 1;
		private const byte CmdEnter = 2;
		private const byte CmdCancel = 3;
		private const byte CmdLang = 4;
		private const byte CmdShift = 5;

		/// <summary>
		/// A key of N cells is N * KeyStep - (KeyStep - KeySize) wide, and keys are placed 2 px
		/// apart, so wide keys stay on the 26 px grid: a 3-cell key is 76 px, the span of three
		/// 1-cell keys with their two gaps.
		/// </summary>
		private const int KeySize = 24;
		private const int KeyStep = 26;

		/// <summary>
		/// Клавиша экранной клавиатуры
		/// </summary>
		private class KeyClass
		{
			/// <summary>
			/// The label is also the source of the key's position, which MoveRow reads to find the
			/// nearest key in another row.
			/// </summary>
			public Label Lbl;
			/// <summary>
			/// Stored lower-case for alphabet keys, with Shift applied only when drawn or pressed;
			/// command keys hold a space.
			/// </summary>
			public char Ch;
			public byte Cmd;
		}

		private System.Windows.Forms.Panel InfoPanel;
		private System.Windows.Forms.Label CaptionLbl;
		private System.Windows.Forms.Label ValueLbl;
		private System.Windows.Forms.Label HintLbl;
		private System.Windows.Forms.Panel KeysPnl;

		/// <summary>
		/// Строки клавиш, каждая - ArrayList из KeyClass
		/// </summary>
		private ArrayList Rows = new ArrayList();
		private int CurrRow = 0;
		private int CurrCol = 0;

		private byte InputType = TypeRus;
		/// <summary>
		/// Chooses Alphabet_rus or Alphabet_eng in BuildKeys and is flipped by the Lang key;
		/// numeric and date layouts ignore it.
		/// </summary>
		private bool Rus = true;
		/// <summary>
		/// Upper-cases keys through char.ToUpper when drawn and when pressed; characters from a
		/// physical keyboard are added as typed, ignoring Shift.
		/// </summary>
		private bool Shift = false;
		/// <summary>
		/// The range check and range hint apply only when MinVal &lt; MaxVal, so equal bounds such
		/// as 0 and 0 disable them.
		/// </summary>
		private double MinVal = 0;
		private double MaxVal = 0;
		private string Val = "";
		private string Hint = "";
		/// <summary>
		/// Set only by Accept after CheckValue passes; Escape, F8 or the Cancel key close the
		/// window with it still false, so SetVal is skipped.
		/// </summary>
		private bool Accepted = false;

		public VirtualKeyboardFullForm()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Код, автоматически созданный конструктором форм Windows
		/// <summary>
		/// KeyPreview makes the form receive KeyDown and KeyPress before its child controls; the
		/// fixed sizes here are replaced by BuildKeys.
		/// </summary>
		private void InitializeComponent()
		{
			this.InfoPanel = new System.Windows.Forms.Panel();
			this.CaptionLbl = new System.Windows.Forms.Label();
			this.ValueLbl = new System.Windows.Forms.Label();
			this.HintLbl = new System.Windows.Forms.Label();
			this.KeysPnl = new System.Windows.Forms.Panel();
			this.InfoPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// InfoPanel
			// 
			this.InfoPanel.BackColor = System.Drawing.Color.White;
			this.InfoPanel.Controls.Add(this.CaptionLbl);
			this.InfoPanel.Controls.Add(this.ValueLbl);
			this.InfoPanel.Controls.Add(this.HintLbl);
			this.InfoPanel.Controls.Add(this.KeysPnl);
			this.InfoPanel.Location = new System.Drawing.Point(4, 4);
			this.InfoPanel.Name = "InfoPanel";
			this.InfoPanel.Size = new System.Drawing.Size(376, 220);
			// 
			// CaptionLbl
			// 
			this.CaptionLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.CaptionLbl.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(0)), ((System.Byte)(0)));
			this.CaptionLbl.Location = new System.Drawing.Point(4, 2);
			this.CaptionLbl.Name = "CaptionLbl";
			this.CaptionLbl.Size = new System.Drawing.Size(368, 16);
			// 
			// ValueLbl
			// 
			this.ValueLbl.BackColor = System.Drawing.Color.White;
			this.ValueLbl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.ValueLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold);
			this.ValueLbl.ForeColor = System.Drawing.Color.MediumBlue;
			this.ValueLbl.Location = new System.Drawing.Point(4, 20);
			this.ValueLbl.Name = "ValueLbl";
			this.ValueLbl.Size = new System.Drawing.Size(368, 22);
			// 
			// HintLbl
			// 
			this.HintLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.HintLbl.ForeColor = System.Drawing.Color.Green;
			this.HintLbl.Location = new System.Drawing.Point(4, 44);
			this.HintLbl.Name = "HintLbl";
			this.HintLbl.Size = new System.Drawing.Size(368, 14);
			// 
			// KeysPnl
			// 
			this.KeysPnl.BackColor = System.Drawing.Color.White;
			this.KeysPnl.Location = new System.Drawing.Point(4, 60);
			this.KeysPnl.Name = "KeysPnl";
			this.KeysPnl.Size = new System.Drawing.Size(368, 156);
			// 
			// VirtualKeyboardFullForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.CornflowerBlue;
			this.ClientSize = new System.Drawing.Size(384, 228);
			this.ControlBox = false;
			this.Controls.Add(this.InfoPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Location = new System.Drawing.Point(200, 100);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VirtualKeyboardFullForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Keyboard_KeyDown);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Keyboard_KeyPress);
			this.InfoPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Показывает клавиатуру с начальным значением Text и ждёт ввода. Принятое значение
		/// передаётся SetVal после закрытия окна; при отмене SetVal не вызывается.
		/// </summary>
		public void ShowDialog(string Caption, string Text, byte Type, double MinVal, double MaxVal, Set_Val_Handler SetVal)
		{
			this.InputType = Type;
			this.MinVal = MinVal;
			this.MaxVal = MaxVal;
			// Password input always starts empty whatever Text holds, and null Text becomes an
			// empty string so later Length checks and concatenation work.
			this.Val = Type == (byte)Virtual_KeyboardFullForm_Type.Only_Letters_And_Kays || Text == null ? "" : Text;
			// True for every type except TypeEng, so text input starts in the Russian layout
			// unless type 1 is asked for.
			this.Rus = Type != TypeEng;
			this.Shift = false;
			this.Accepted = false;
			CaptionLbl.Text = Caption;
			// Must follow the assignments above, because GetHint reads InputType, MinVal and
			// MaxVal.
			Hint = GetHint();
			HintLbl.Text = Hint;
			HintLbl.ForeColor = Color.Green;
			// BuildKeys only clamps the selection, so without this reset the position from a
			// previous call would carry over.
			CurrRow = 0;
			CurrCol = 0;
			BuildKeys();
			ShowValue();

			// Проверки местоположения окна
			if (this.Location.Y + this.Height > SELVETIX.Variables.Constants_Enums.ScrYres)
				this.Location = new Point(this.Location.X, SELVETIX.Variables.Constants_Enums.ScrYres - 10 - this.Height);
			// Runs after BuildKeys, so Width and Height reflect the new layout. The Russian text
			// layout gives a 380 x 228 window: 14 keys of 26 px make 364, plus 8 for the info
			// panel and 8 for the form; six rows of 26 px make 156, plus 60 above and 4 + 8 below.
			if (this.Location.X + this.Width > SELVETIX.Variables.Constants_Enums.ScrXres)
				this.Location = new Point(SELVETIX.Variables.Constants_Enums.ScrXres - 10 - this.Width, this.Location.Y);

			// Blocks until Accept or a cancel action sets DialogResult; SetVal runs only after the
			// window has closed.
			base.ShowDialog();
			if (Accepted && SetVal != null)
				SetVal(Val);
		}

		private bool IsText()
		{
			return InputType != TypeUInt && InputType != TypeFloat && InputType != TypeDateTime;
		}

		private bool IsPassword()
		{
			return InputType == (byte)Virtual_KeyboardFullForm_Type.Only_Letters_And_Kays;
		}

		private string GetHint()
		{
			// E.g. MinVal 1 and MaxVal 240 give "Диапазон: 1 ... 240"; numeric types without a
			// real range fall through to the keys hint.
			if ((InputType == TypeUInt || InputType == TypeFloat) && MinVal < MaxVal)
				return "Диапазон: " + MinVal.ToString() + " ... " + MaxVal.ToString();
			if (InputType == TypeDateTime)
				return "Формат: дд.мм.гггг чч:мм:сс";
			return "<F> - ввод, <ESC> - отмена";
		}

		/// <summary>
		/// Символы, которые даёт клавиатура для текущего типа ввода
		/// </summary>
		private char[] GetChars()
		{
			string sep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			// Numeric and date types get one row of keys from these strings; null tells BuildKeys
			// and IsAllowed to use the alphabets.
			switch (InputType)
			{
				case TypeUInt:
					return "1234567890".ToCharArray();
				case TypeFloat:
					return ("1234567890-" + sep).ToCharArray();
				case TypeDateTime:
					return "1234567890.: ".ToCharArray();
			}
			return null;
		}

		/// <summary>
		/// Создаёт клавиши текущей раскладки; в последней строке - служебные клавиши
		/// </summary>
		private void BuildKeys()
		{
			KeysPnl.Controls.Clear();
			Rows.Clear();
			ArrayList row;
			char[] chars = GetChars();
			if (chars != null)
			{
				row = new ArrayList();
				foreach (char c in chars)
					row.Add(NewKey(c, CmdChar, 1));
				Rows.Add(row);
			}
			else
			{
				char[,] alph = Rus ? Alphabet_rus : Alphabet_eng;
				for (int i = 0; i < alph.GetLength(0); i++)
				{
					row = new ArrayList();
					for (int j = 0; j < alph.GetLength(1); j++)
					{
						// Пароль - только буквы и цифры
						if (IsPassword() && !char.IsLetterOrDigit(alph[i, j]))
							continue;
						// Keys that fail the password filter are skipped before positions are
						// computed, so the remaining keys close up to the left.
						row.Add(NewKey(alph[i, j], CmdChar, 1));
					}
					// Строка без клавиш (у пароля) не выбирается
					if (row.Count > 0) Rows.Add(row);
				}
			}
			// The command row is always last. Text types get Lang (3 cells) and Shift (2) before
			// Back, Enter and Cancel (3 each), 14 cells in all, matching an alphabet row; numeric
			// and date types get only the last three.
			row = new ArrayList();
			if (IsText())
			{
				row.Add(NewKey(' ', CmdLang, 3));
				row.Add(NewKey(' ', CmdShift, 2));
			}
			row.Add(NewKey(' ', CmdBack, 3));
			row.Add(NewKey(' ', CmdEnter, 3));
			row.Add(NewKey(' ', CmdCancel, 3));
			Rows.Add(row);

			int w = 0;
			for (int i = 0; i < Rows.Count; i++)
			{
				int x = 0;
				foreach (KeyClass key in (ArrayList)Rows[i])
				{
					// Row i sits at y = i * 26, and x advances by each key's width plus the 2 px
					// gap, so after the last key x is the row width including one trailing gap.
					key.Lbl.Location = new Point(x, i * KeyStep);
					x += key.Lbl.Width + KeyStep - KeySize;
					KeysPnl.Controls.Add(key.Lbl);
				}
				if (x > w) w = x;
			}
			// Needed after Lang changes the row count. Pressing Lang on row 5 of the six-row
			// Russian layout leaves CurrRow 5, which becomes 4, the bottom row of the five-row
			// Latin layout, so the selection stays on Lang.
			if (CurrRow >= Rows.Count) CurrRow = Rows.Count - 1;
			if (CurrCol >= ((ArrayList)Rows[CurrRow]).Count) CurrCol = ((ArrayList)Rows[CurrRow]).Count - 1;
			KeysPnl.Size = new Size(w, Rows.Count * KeyStep);
			// Narrow layouts are widened: unsigned integers give a 260 px digit row and a 234 px
			// command row, so the panel becomes 300 px.
			if (KeysPnl.Width < 300) KeysPnl.Width = 300;
			CaptionLbl.Width = KeysPnl.Width;
			ValueLbl.Width = KeysPnl.Width;
			HintLbl.Width = KeysPnl.Width;
			InfoPanel.Size = new Size(KeysPnl.Width + 8, KeysPnl.Bottom + 4);
			this.ClientSize = new Size(InfoPanel.Width + 8, InfoPanel.Height + 8);
			ReLabel();
		}

		private KeyClass NewKey(char c, byte Cmd, int Cells)
		{
			KeyClass key = new KeyClass();
			key.Ch = c;
			key.Cmd = Cmd;
			key.Lbl = new Label();
			// 1 cell gives 24 px, 2 give 50 and 3 give 76.
			key.Lbl.Size = new Size(Cells * KeyStep - (KeyStep - KeySize), KeySize);
			key.Lbl.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
			key.Lbl.TextAlign = ContentAlignment.MiddleCenter;
			return key;
		}

		/// <summary>
		/// Надписи и цвета клавиш; выбранная - синяя
		/// </summary>
		private void ReLabel()
		{
			// Labels hold no state of their own, so every key is repainted after each selection
			// move, Shift toggle and rebuild.
			for (int i = 0; i < Rows.Count; i++)
			{
				ArrayList row = (ArrayList)Rows[i];
				for (int j = 0; j < row.Count; j++)
				{
					KeyClass key = (KeyClass)row[j];
					switch (key.Cmd)
					{
						case CmdBack: key.Lbl.Text = "<-"; break;
						case CmdEnter: key.Lbl.Text = "Ввод"; break;
						case CmdCancel: key.Lbl.Text = "Отмена"; break;
						case CmdLang: key.Lbl.Text = Rus ? "Lat" : "Рус"; break;
						case CmdShift: key.Lbl.Text = Shift ? "абв" : "АБВ"; break;
						default:
							// The space key is labelled "__" because a blank label would look
							// empty; command keys also hold a space but are caught by the cases
							// above.
							if (key.Ch == ' ')
								key.Lbl.Text = "__";
							else
								key.Lbl.Text = (Shift ? char.ToUpper(key.Ch) : key.Ch).ToString();
							break;
					}
					bool sel = (i == CurrRow && j == CurrCol);
					key.Lbl.BackColor = sel ? Color.MediumBlue : Color.Silver;
					key.Lbl.ForeColor = sel ? Color.White : Color.Black;
				}
			}
		}

		private void ShowValue()
		{
			string s = IsPassword() ? new string('*', Val.Length) : Val;
			// Длинное значение показывается с конца
			if (s.Length > 40) s = "..." + s.Substring(s.Length - 40);
			ValueLbl.Text = s + "_";
		}

		/// <summary>
		/// Проверка значения перед передачей получателю. Возвращает текст ошибки или null.
		/// </summary>
		private string CheckValue()
		{
			// An empty value passes for every type, even a numeric one with a range.
			if (Val.Length == 0)
				return null;
			if (InputType == TypeUInt || InputType == TypeFloat)
			{
				double d;
				try
				{
					// Input such as a lone "-" or a doubled separator throws here and is reported
					// as an invalid number.
					d = Convert.ToDouble(Val);
				}
				catch
				{
					return "Неверное число";
				}
				// With MinVal 1 and MaxVal 240, "250" is rejected, while "240" passes because both
				// bounds are inclusive.
				if (MinVal < MaxVal && (d < MinVal || d > MaxVal))
					return "Вне диапазона: " + MinVal.ToString() + " ... " + MaxVal.ToString();
			}
			if (InputType == TypeDateTime && Val != NoDateTime)
			{
				try
				{
					DateTime.ParseExact(Val, DateTimeFormat, DateTimeFormatInfo.InvariantInfo);
				}
				catch
				{
					return "Неверная дата, формат: дд.мм.гггг чч:мм:сс";
				}
			}
			return null;
		}

		/// <summary>
		/// On failure the window stays open with the message in red; on success, setting
		/// DialogResult ends the modal ShowDialog.
		/// </summary>
		private void Accept()
		{
			string err = CheckValue();
			if (err != null)
			{
				HintLbl.Text = err;
				HintLbl.ForeColor = Color.Red;
				return;
			}
			Accepted = true;
			this.DialogResult = DialogResult.OK;
		}

		private void AddChar(char c)
		{
			// No length limit is applied; ShowValue trims only what is displayed.
			Val += c;
			if (HintLbl.ForeColor == Color.Red)
			{
				HintLbl.Text = Hint;
				HintLbl.ForeColor = Color.Green;
			}
			ShowValue();
		}

		private void Back()
		{
			// Does nothing on an empty value and leaves a red error hint in place.
			if (Val.Length > 0)
				Val = Val.Substring(0, Val.Length - 1);
			ShowValue();
		}

		/// <summary>
		/// Нажатие выбранной экранной клавиши
		/// </summary>
		private void PressKey()
		{
			// Kept in range by BuildKeys' clamping, the Left/Right limits and MoveRow's bounds
			// check.
			KeyClass key = (KeyClass)((ArrayList)Rows[CurrRow])[CurrCol];
			switch (key.Cmd)
			{
				case CmdChar: AddChar(Shift ? char.ToUpper(key.Ch) : key.Ch); break;
				case CmdBack: Back(); break;
				case CmdEnter: Accept(); break;
				case CmdCancel: this.DialogResult = DialogResult.Cancel; break;
				case CmdLang:
					// Shift survives the layout switch, and BuildKeys ends with a relabel.
					Rus = !Rus;
					BuildKeys();
					break;
				case CmdShift:
					Shift = !Shift;
					ReLabel();
					break;
			}
		}

		/// <summary>
		/// Переход на соседнюю строку: выбирается клавиша, ближайшая по горизонтали
		/// </summary>
		private void MoveRow(int NewRow)
		{
			// Up on the top row and Down on the command row are ignored.
			if (NewRow < 0 || NewRow >= Rows.Count)
				return;
			Label cur = ((KeyClass)((ArrayList)Rows[CurrRow])[CurrCol]).Lbl;
			int x = cur.Left + cur.Width / 2;
			ArrayList row = (ArrayList)Rows[NewRow];
			int best = 0;
			for (int j = 0; j < row.Count; j++)
			{
				Label l = ((KeyClass)row[j]).Lbl;
				Label b = ((KeyClass)row[best]).Lbl;
				// Compares key centres, and the strict < keeps the leftmost of equally near keys.
				// E.g. in the numeric layout, from Back (x 0..76, centre 38) Up selects '2' (x
				// 26..50, centre 38).
				if (Math.Abs(l.Left + l.Width / 2 - x) < Math.Abs(b.Left + b.Width / 2 - x))
					best = j;
			}
			CurrRow = NewRow;
			CurrCol = best;
		}

		/// <summary>
		/// Символ допустим, если он есть на клавишах этого типа ввода (в любой раскладке для текста)
		/// </summary>
		private bool IsAllowed(char c)
		{
			char[] chars = GetChars();
			if (chars != null)
				return Array.IndexOf(chars, c) >= 0;
			// Both alphabets are searched whatever layout is shown, after lower-casing, so 'Q'
			// passes via 'q'.
			char lc = char.ToLower(c);
			if (IsPassword() && !char.IsLetterOrDigit(lc))
				return false;
			foreach (char a in Alphabet_rus)
				if (a == lc) return true;
			foreach (char a in Alphabet_eng)
				if (a == lc) return true;
			return false;
		}

		private void Keyboard_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// F12 or F2 only toggles Device.NeedToButtonSave and returns, so no other handling
			// runs for that key.
			if (e.KeyCode == Keys.F12 || e.KeyCode == Keys.F2)
			{
				SELVETIX.MainForm.MForm.Device.NeedToButtonSave = !SELVETIX.MainForm.MForm.Device.NeedToButtonSave;
				return;
			}
			int Row = CurrRow;
			int Col = CurrCol;
			// Left and Right stop at the row ends without wrapping.
			if (e.KeyCode == Keys.Left && CurrCol > 0)
				CurrCol--;
			if (e.KeyCode == Keys.Right && CurrCol < ((ArrayList)Rows[CurrRow]).Count - 1)
				CurrCol++;
			if (e.KeyCode == Keys.Up)
				MoveRow(CurrRow - 1);
			if (e.KeyCode == Keys.Down)
				MoveRow(CurrRow + 1);
			if (Row != CurrRow || Col != CurrCol)
				ReLabel();

			if (e.KeyCode == Keys.Return)
				PressKey();
			// F9 or F1 accept the value from any selection, while Return presses the highlighted
			// key.
			if (e.KeyCode == Keys.F9 || e.KeyCode == Keys.F1)
				Accept();
			if (e.KeyCode == Keys.Back)
				Back();
			if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F8)
				this.DialogResult = DialogResult.Cancel;

			//printScreen
			if (e.KeyCode == Keys.Snapshot)
				SELVETIX.MainForm.MForm.BitmapSave(true);
		}

		/// <summary>
		/// Ввод с подключённой клавиатуры: принимаются символы экранных клавиш
		/// </summary>
		private void Keyboard_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Control characters such as Backspace and Return are left to KeyDown; rejected
			// characters are not marked handled.
			if (char.IsControl(e.KeyChar) || !IsAllowed(e.KeyChar))
				return;
			AddChar(e.KeyChar);
			e.Handled = true;
		}
	}
}
