using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SELVETIX.Variables;

namespace SELVETIX
{
	/// <summary>
	/// Экран мнемосхемы: картинка фона (StorageDir\ImgMnemoDir\Mnemo.ImageFileName) и элементы
	/// мнемосхемы экрана с живыми значениями их перьев. В режиме правки (из меню) клавиши
	/// выбирают, сдвигают, добавляют и удаляют элементы, Esc сохраняет мнемосхему и возвращает
	/// клавиши меню.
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
		ArrayList TypeList = new ArrayList();
		ScreenClass.MnemoClass.PlotElementClass NewElement;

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
			foreach (string s in Constants_Enums.MnemoElementType)
			{
				NamesClass n = new NamesClass();
				n.Name = s;
				TypeList.Add(n);
			}
		}

		public void Show(ScreenClass Screen, bool Edit, int X, int Y, int Width, int Height)
		{
			// End() clears the previous screen's controls and image first, so Show can be called
			// again without closing the form.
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
			// In edit mode the first element is selected if none is, so the arrow keys have a
			// target.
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
			// Controls.Clear only detaches the element components. They stay with the mnemo and
			// are added again on the next Show.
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
					// The selection mark is cleared before saving. After that the screen is
					// hidden, the menu key handler is detached, and pending window messages run
					// before the menu is redrawn.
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
					// The element is clamped so that it stays inside the client area. Example:
					// with client width 800, an element 100 wide at Left 698 moved right gives
					// 702, which is clamped to 700. An element wider than the client area is
					// clamped to 0.
					el.SetNewLocation(Math.Max(0, Math.Min(x, ClientSize.Width - el.Component.Width)), Math.Max(0, Math.Min(y, ClientSize.Height - el.Component.Height)));
					break;
				case Keys.Insert:
					// Новый элемент: тип, затем перо из общего списка выбора.
					MainForm.MForm.UniSelForm.ShowDialog(this, TypeList, 0, "Тип элемента", null, null, null, SetNewType);
					break;
				case Keys.Delete:
					if (el == null) break;
					// The control is removed while el still refers to the selected element, before
					// the element is deleted from the mnemo.
					Controls.Remove(el.Component);
					mnemo.DeleteSelectedElement();
					Refresh();
					break;
				case Keys.Snapshot:
					MainForm.MForm.BitmapSave(true);
					break;
			}
		}

		void SetNewType(byte val)
		{
			// val is the position in TypeList, so the order of MnemoElementType must match the
			// order of ComponentType.
			NewElement = Screen.Mnemo.AddElement((Registrator_RMT59_V2.Visual_components.ComponentType)val);
			Controls.Add(NewElement.Component);
			// Список прячется после Set_Val, поэтому перья он покажет, когда спрячется. Лампа
			// показывает событие, остальные элементы - перо.
			bool lamp = NewElement.Component.Type == Registrator_RMT59_V2.Visual_components.ComponentType.DiskrField;
			BeginInvoke(new MethodInvoker(delegate { MainForm.MForm.UniSelForm.ShowDialog(this, lamp ? Screen.ParentDevice.Event : Screen.ParentDevice.Pen, 0, lamp ? "Выбор события" : "Выбор пера", null, null, null, SetNewPen); }));
		}

		void SetNewPen(byte val)
		{
			// For a lamp, val indexes the event list. For any other element type, val indexes the
			// pen list.
			if (NewElement.Component.Type != Registrator_RMT59_V2.Visual_components.ComponentType.DiskrField)
				NewElement.AssociatedPen = (PenClass)Screen.ParentDevice.Pen[val];
			else
			{
				NewElement.AssociatedDPen = (EventClass)Screen.ParentDevice.Event[val];
				NewElement.UpdateValue();
			}
		}
	}
}
