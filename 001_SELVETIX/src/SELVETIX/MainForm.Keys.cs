using System.Collections.Generic;
using System.Windows.Forms;
using SELVETIX.Variables;

namespace SELVETIX
{
	/// <summary>
	/// Клавиши прибора: окну, открытому из меню (OnValmetraMenuKeyPressed), иначе меню
	/// (MenuMode), иначе экрану. На экране: Ввод и Esc/F8 - меню (Esc сначала закрывает тест
	/// уставок), влево/вправо - экраны, вверх/вниз - прокрутка архива, пока клавиша нажата (в
	/// тесте - выбор уставки), F/F1/F9 - скорость ленты, F12/F2 - запись по кнопке, PrintScreen -
	/// снимок экрана.
	/// </summary>
	public partial class MainForm
	{
		protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
		{
			// Все нажатия окна разбираются здесь, раньше перехода фокуса по стрелкам.
			if (msg.Msg == 0x100 || msg.Msg == 0x104)
			{
				KeyPressed(new KeyEventArgs(keyData));
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		void ScreenForm_KeyDown(object sender, KeyEventArgs e)
		{
			KeyPressed(e);
			e.Handled = true;
		}

		void ScreenForm_KeyUp(object sender, KeyEventArgs e)
		{
			ScreenClass scr = Device.SelectedScreen();
			if (scr == null) return;
			if (e.KeyCode == Keys.Up) scr.UpBtn = false;
			if (e.KeyCode == Keys.Down) scr.DownBtn = false;
		}

		public void KeyPressed(KeyEventArgs e)
		{
			if (Device == null) return;
			Device.KeyWasPressed();
			if (OnValmetraMenuKeyPressed != null)
			{
				OnValmetraMenuKeyPressed(e);
				return;
			}
			if (MenuMode)
			{
				// Esc/F8 выходят из панели, как в диалогах прибора; меню возвращается по Left
				if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.F8) e = new KeyEventArgs(Keys.Left);
				string err = NewMenu.menu.OnMenuKeyDown(e);
				if (err != "") Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(err, 0));
				return;
			}
			ScreenClass scr = Device.SelectedScreen();
			switch (e.KeyCode)
			{
				case Keys.Return:
					EnterMenu(true);
					break;
				case Keys.Escape:
				case Keys.F8:
					bool fromTest = Device.PenUstValEmul;
					if (fromTest)
					{
						if (!Device.HideScreen()) break;
						ClearUstTest();
						Device.CloseTestMode();
					}
					EnterMenu(!fromTest);
					break;
				case Keys.Left:
					SwitchScreen(-1);
					break;
				case Keys.Right:
					SwitchScreen(1);
					break;
				case Keys.Up:
				case Keys.Down:
					if (scr == null) break;
					if (Device.PenUstValEmul) StepUst(e.KeyCode == Keys.Down ? 1 : -1);
					else if (e.KeyCode == Keys.Up) scr.UpBtn = true;
					else scr.DownBtn = true;
					break;
				case Keys.F1:
				case Keys.F9:
					if (!PSpeedEnabled || scr == null) break;
					scr.Graphic.Set_PaperSpeed((byte)((scr.Graphic.PaperSpeed + 1) % Constants_Enums.PaperSpeed.Length));
					PSpeedTxt.Text = scr.Graphic.Getstr_PaperSpeed();
					break;
				case Keys.F12:
				case Keys.F2:
					Device.NeedToButtonSave = !Device.NeedToButtonSave;
					break;
				case Keys.Snapshot:
					BitmapSave(true);
					break;
			}
		}

		/// <summary>
		/// Экран закрывается, только когда его формы дорисовались; иначе нажатие пропадает.
		/// </summary>
		void EnterMenu(bool afresh)
		{
			if (!Device.HideScreen()) return;
			ControlPnl.Visible = false;
			MenuMode = true;
			ModeNameLbl.Text = "Главное меню";
			// С экранов главная панель рисуется заново, с правами того, кто вошёл сейчас;
			// из теста уставок меню возвращается в открытую панель.
			if (afresh) NewMenu.menu.BaseNode.Visible = false;
			NewMenu.menu.Show();
		}

		void SwitchScreen(int step)
		{
			int n = Device.Screen.Count;
			if (n < 2 || !Device.HideScreen()) return;
			Device.Set_ActiveScreen((byte)((Device.ActiveScreen + step + n) % n));
			if (Device.PenUstValEmul) StepUst(0);
			Device.ShowScreen();
		}

		void ClearUstTest()
		{
			foreach (PenClass pen in Device.Pen)
				foreach (PenClass.UstClass ust in pen.Ust) ust.SelectedByTest = false;
		}

		/// <summary>
		/// Тест уставок: следующая (step 1), предыдущая (-1) или первая (0) уставка перьев
		/// выбранного тестового экрана.
		/// </summary>
		void StepUst(int step)
		{
			ScreenClass scr = Device.SelectedScreen();
			List<int> pens = new List<int>();
			List<int> usts = new List<int>();
			int cur = -1;
			for (int p = 0; p < scr.Pen.Count; p++)
				for (int u = 0; u < ((PenClass)scr.Pen[p]).Ust.Count; u++)
				{
					if (p == Device.PenEmulIndex && u == Device.UstEmulIndex) cur = pens.Count;
					pens.Add(p);
					usts.Add(u);
				}
			if (pens.Count == 0) return;
			int i = (cur < 0 || step == 0) ? 0 : (cur + step + pens.Count) % pens.Count;
			ClearUstTest();
			Device.PenEmulIndex = pens[i];
			Device.UstEmulIndex = usts[i];
			((PenClass.UstClass)((PenClass)scr.Pen[pens[i]]).Ust[usts[i]]).SelectedByTest = true;
		}
	}
}
