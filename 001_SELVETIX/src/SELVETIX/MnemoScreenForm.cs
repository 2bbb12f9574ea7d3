using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SELVETIX.Variables;

namespace SELVETIX
{
	/// <summary>
	/// Экран мнемосхемы: картинка фона (StorageDir\ImgMnemoDir\Mnemo.ImageFileName) и элементы
	/// мнемосхемы экрана с живыми значениями их перьев. В режиме правки (из меню) клавиши
	/// выбирают и сдвигают элементы, Esc сохраняет мнемосхему и возвращает клавиши меню.
	/// </summary>
	public class MnemoScreenForm : Form
	{
		/// <summary>
		/// Экран показан, но ещё не обновлён ни разу (его нельзя закрыть).
		/// </summary>
		public bool FirstDraw = false;
		ScreenClass Screen;
		bool EditMode;
		Timer RefreshTimer = new Timer();
		const int MoveStep = 4;

		public MnemoScreenForm()
		{
			FormBorderStyle = FormBorderStyle.None;
			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			BackColor = Color.White;
			BackgroundImageLayout = ImageLayout.Stretch;
			Text = "MnemoScreenForm";
			RefreshTimer.Interval = 500;
			RefreshTimer.Tick += new EventHandler(RefreshValues);
		}

		public void Show(ScreenClass Screen, bool Edit, int X, int Y, int Width, int Height)
		{
			End();
			this.Screen = Screen;
			EditMode = Edit;
			Location = new Point(X, Y);
			ClientSize = new Size(Width, Height);
			string img = Constants_Enums.StorageDir + "\\" + Constants_Enums.ImgMnemoDir + "\\" + Screen.Mnemo.ImageFileName;
			if (File.Exists(img))
			{
				// Копия картинки, чтобы файл не оставался открытым.
				using (FileStream fs = File.OpenRead(img))
				using (Bitmap bmp = new Bitmap(fs))
					BackgroundImage = new Bitmap(bmp);
			}
			if (Edit && Screen.Mnemo.SelectedElement == null && Screen.Mnemo.ElementsArray.Count > 0)
				Screen.Mnemo.SelectedElementIndex = 0;
			foreach (ScreenClass.MnemoClass.PlotElementClass el in Screen.Mnemo.ElementsArray)
			{
				el.Component.Selected = Edit && el == Screen.Mnemo.SelectedElement;
				Controls.Add(el.Component);
				el.UpdateValue();
			}
			FirstDraw = true;
			RefreshTimer.Enabled = true;
			BringToFront();
			base.Show();
		}

		void RefreshValues(object sender, EventArgs e)
		{
			FirstDraw = false;
			foreach (ScreenClass.MnemoClass.PlotElementClass el in Screen.Mnemo.ElementsArray)
				el.UpdateValue();
		}

		/// <summary>
		/// Убирает экран; элементы остаются у мнемосхемы.
		/// </summary>
		public bool End()
		{
			RefreshTimer.Enabled = false;
			FirstDraw = false;
			Controls.Clear();
			if (BackgroundImage != null)
			{
				BackgroundImage.Dispose();
				BackgroundImage = null;
			}
			Visible = false;
			return true;
		}

		public void MnemoScreenForm_KeyDown(KeyEventArgs e)
		{
			if (!EditMode || Screen == null) return;
			ScreenClass.MnemoClass mnemo = Screen.Mnemo;
			ScreenClass.MnemoClass.PlotElementClass el = mnemo.SelectedElement;
			switch (e.KeyCode)
			{
				case Keys.Escape:
				case Keys.F8:
					if (el != null) el.Component.Selected = false;
					mnemo.SaveSettings();
					End();
					MainForm.MForm.MnemoToolPanel.Visible = false;
					MainForm.MForm.OnValmetraMenuKeyPressed = null;
					Application.DoEvents();
					MainForm.MForm.NewMenu.menu.ReDraw();
					break;
				case Keys.Return:
					if (el != null) mnemo.SelectNext();
					break;
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					if (el == null) break;
					int x = el.Component.Left + (e.KeyCode == Keys.Left ? -MoveStep : e.KeyCode == Keys.Right ? MoveStep : 0);
					int y = el.Component.Top + (e.KeyCode == Keys.Up ? -MoveStep : e.KeyCode == Keys.Down ? MoveStep : 0);
					el.SetNewLocation(Math.Max(0, Math.Min(x, ClientSize.Width - el.Component.Width)), Math.Max(0, Math.Min(y, ClientSize.Height - el.Component.Height)));
					break;
				case Keys.Snapshot:
					MainForm.MForm.BitmapSave(true);
					break;
			}
		}
	}
}
