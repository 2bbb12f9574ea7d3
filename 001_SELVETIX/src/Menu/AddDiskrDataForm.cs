/*
 * Shows a modal two-column picker. The left list holds the device's pens, then its events if
 * requested, then the entries of Device.Periferals that have at least one channel of type 1 or 2.
 * The right list holds the data that can be chosen for the highlighted source. Both lists are
 * rebuilt on every repaint and whenever Up or Down moves the source selection, and all navigation
 * is done in the form's KeyDown handler, with hCurrPos recording which column is active.
 * Confirming a channel with Right or Return passes the source index and channel index to the
 * callback given to ShowDialog, then closes the form.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using SELVETIX;
using SELVETIX.Variables;

namespace Menu
{
    /// <summary>
    /// Добавить дискретны данные
    /// </summary>
    public class AddDiskrDataForm : Form
    {
        /// <summary>
        /// Source column. Its items are, in order, the names of Device.Pen entries, then
        /// Device.Event entries when ShowEvent is set, then the peripherals held in tmpPeriferals.
        /// Every handler maps a selected index back through that order.
        /// </summary>
        private ListBox DevList;
        private Label label1;
        private Label label2;
        /// <summary>
        /// Data column for the source highlighted in DevList, and its index is the callback's
        /// second argument. A pen lists "Значение", followed by "Ошибка", its Ust names and its
        /// Trend names when ShowPenAttr is set. An event lists only "Состояние". A peripheral lists
        /// its channels of type 1 or 2.
        /// </summary>
        private ListBox ChanList;
        /// <summary>
        /// ShowEvent, ShowDin and ShowPenAttr start as true and are overwritten by the ShowDialog
        /// overloads before the form appears. Only ShowPenAttr is reset on closing, so the other
        /// two keep the values from the latest call.
        /// </summary>
        private bool ShowEvent = true;
        private bool ShowDin = true;
        private bool ShowPenAttr = true;
        /// <summary>
        /// Active column: 0 while Up and Down move through DevList, 1 while they move through
        /// ChanList. Every repaint sets it back to 0.
        /// </summary>
        private byte hCurrPos;
        /// <summary>
        /// Callback stored by ShowDialog and invoked once, with the source index and channel index,
        /// when a channel is confirmed.
        /// </summary>
        private AddData_Handler AddData;
        /// <summary>
        /// Scratch fields reused by the paint and key handlers; they hold the last peripheral and
        /// channel examined and carry nothing from one call to the next.
        /// </summary>
        private PeriferalsClass tmpPeriferal;
        private PeriferalsClass.Channal_class tmpChannal;
        /// <summary>
        /// Peripherals shown in DevList, kept in the same order, so position k here matches DevList
        /// item Pen.Count plus the number of events shown plus k.
        /// </summary>
        ArrayList tmpPeriferals = new ArrayList();
        /// <summary>
        /// DevList index of the last confirmed choice. It survives closing, so a reopened form
        /// preselects the same source, falling back to 0 if the list has since become shorter.
        /// </summary>
        private int LastDevId;
        public AddDiskrDataForm()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.DevList = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.ChanList = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // DevList
            // 
            this.DevList.Location = new System.Drawing.Point(3, 24);
            this.DevList.Name = "DevList";
            this.DevList.Size = new System.Drawing.Size(176, 258);
            this.DevList.TabIndex = 3;
            this.DevList.TabStop = false;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(179, 20);
            this.label1.Text = "Источник";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(184, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(176, 20);
            this.label2.Text = "Данные";
            this.label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // ChanList
            // 
            this.ChanList.Location = new System.Drawing.Point(184, 24);
            this.ChanList.Name = "ChanList";
            this.ChanList.Size = new System.Drawing.Size(176, 258);
            this.ChanList.TabIndex = 1;
            this.ChanList.TabStop = false;
            // 
            // AddDiskrDataForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(363, 301);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ChanList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DevList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddDiskrDataForm";
            this.Text = "Выбор данных";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.AddDiskrDataForm_Paint);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AddDiskrDataForm_Closing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AddDiskrDataForm_KeyDown);
            this.ResumeLayout(false);
        }
        #endregion
        #region Input Events Handlers
        /// <summary>
        /// <b>Событие</b>: отрисовка формы, заполняем списки источников и данных
        /// </summary>
        private void AddDiskrDataForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // Rebuilds both lists from MainForm.MForm.Device on every repaint, so changes to pens,
            // events or peripherals appear the next time the form is drawn; a repaint also puts
            // the user back in the source column.
            int tmpID = 0;
            DevList.Items.Clear();
            ChanList.Items.Clear();
            hCurrPos = 0;
            for (byte i = 0; i < MainForm.MForm.Device.Pen.Count; i++)
            {
                DevList.Items.Add(((PenClass)(MainForm.MForm.Device.Pen[i])).Name);
            }
            if (ShowEvent)
            {
                for (byte i = 0; i < MainForm.MForm.Device.Event.Count; i++)
                {
                    DevList.Items.Add(((EventClass)(MainForm.MForm.Device.Event[i])).Name);
                }
            }
            // Cleared together with the rebuild of DevList so that the two stay aligned.
            tmpPeriferals.Clear();
            if (ShowDin)
            {
                for (byte i = 0; i < MainForm.MForm.Device.Periferals.Count; i++)
                {
                    tmpPeriferal = (PeriferalsClass)(MainForm.MForm.Device.Periferals[i]);
                    // A peripheral is listed once, at its first channel of type 1 or 2; the break
                    // keeps later matching channels from adding it again, and peripherals with no
                    // such channel are left out of both lists.
                    for (byte j = 0; j < tmpPeriferal.Channal.Count; j++)
                    {
                        tmpChannal = (PeriferalsClass.Channal_class)(tmpPeriferal.Channal[j]);
                        if (tmpChannal.Type == 1 || tmpChannal.Type == 2)
                        {
                            tmpPeriferals.Add(tmpPeriferal);
                            DevList.Items.Add(tmpPeriferal.Name);
                            break;
                        }
                    }
                }
            }
            tmpPeriferals.TrimToSize();
            // With an empty DevList nothing is selected and ChanList stays empty.
            if (DevList.Items.Count > 0)
            {
                // LastDevId is reused only while it still points inside the rebuilt list; for
                // example, LastDevId 5 with four items selects item 0.
                if (LastDevId < DevList.Items.Count)
                {
                    DevList.SelectedIndex = LastDevId;
                }
                else
                {
                    DevList.SelectedIndex = 0;
                }
                // The same pen, event and peripheral decoding is repeated in the Up and Down
                // branches of the key handler, so a change to what the lists contain has to be
                // made in all three places.
                if (DevList.SelectedIndex < MainForm.MForm.Device.Pen.Count)
                {
                    ChanList.Items.Add("Значение");
                    // Without ShowPenAttr a pen offers only its value at channel index 0. With it,
                    // the indexes run 0 for value, 1 for error, then each Ust, then each Trend;
                    // for example, two Ust entries put the first Trend at index 4.
                    if (ShowPenAttr)
                    {
                        ChanList.Items.Add("Ошибка");
                        for (byte i = 0; i < ((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Ust.Count; i++)
                        {
                            ChanList.Items.Add(((PenClass.UstClass)(((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Ust[i])).Name);
                        }
                        for (byte i = 0; i < ((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Trend.Count; i++)
                        {
                            ChanList.Items.Add(((PenClass.TrendClass)(((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Trend[i])).Name);
                        }
                    }
                }
                else
                {
                    // Example: with 3 pens, 2 events and ShowEvent set, index 4 gives 4 - 3 = 1,
                    // which is Event[1]. Index 6 gives 3, which is not below 2, so 3 - 2 = 1
                    // selects tmpPeriferals[1].
                    tmpID = DevList.SelectedIndex - MainForm.MForm.Device.Pen.Count;
                    if (ShowEvent && MainForm.MForm.Device.Event.Count > 0 && tmpID < MainForm.MForm.Device.Event.Count)
                    {
                        ChanList.Items.Add("Состояние");
                        return;
                    }
                    else
                    {
                        if (ShowEvent)
                        {
                            // Hidden events take no positions in DevList, so only Pen.Count has
                            // been subtracted in that case.
                            tmpID -= MainForm.MForm.Device.Event.Count;
                        }
                        if (ShowDin && tmpPeriferals.Count > 0 && tmpID < tmpPeriferals.Count)
                        {
                            // Lists only the type 1 or 2 channels, so ChanList index k is the k-th
                            // qualifying channel, not the k-th entry of Channal.
                            for (byte j = 0; j < ((PeriferalsClass)tmpPeriferals[tmpID]).Channal.Count; j++)
                            {
                                tmpChannal = (PeriferalsClass.Channal_class)(((PeriferalsClass)tmpPeriferals[tmpID]).Channal[j]);
                                if (tmpChannal.Type == 1 || tmpChannal.Type == 2)
                                {
                                    ChanList.Items.Add(tmpChannal.Name);
                                }
                            }
                        }
                    }
                }
            }
            // No data item is highlighted until Right or Return moves into the data column.
            ChanList.SelectedIndex = -1;
            DevList.Focus();
        }
        /// <summary>
        /// <b>Событие</b>: обрабатываем клавишу нажатую на форме
        /// </summary>
        private void AddDiskrDataForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            int tmpID = 0;
            // F12 and F2 toggle Device.NeedToButtonSave and end the handler at once, whichever
            // column is active.
            if (e.KeyCode == Keys.F12 || e.KeyCode == Keys.F2)
            {
                MainForm.MForm.Device.NeedToButtonSave = !MainForm.MForm.Device.NeedToButtonSave;
                return;
            }
            // Navigation requires at least one source; Escape and Snapshot below are still handled
            // when the list is empty.
            if (DevList.Items.Count > 0)
            {
                if (e.KeyCode == Keys.Up)
                {
                    // In the source column, Up wraps from the first item to the last and refills
                    // ChanList by the same rules as the paint handler.
                    if (hCurrPos == 0)
                    {
                        {
                            if (DevList.SelectedIndex > 0)
                            {
                                DevList.SelectedIndex -= 1;
                            }
                            else
                            {
                                DevList.SelectedIndex = DevList.Items.Count - 1;
                            }
                            ChanList.Items.Clear();
                            if (DevList.SelectedIndex < MainForm.MForm.Device.Pen.Count)
                            {
                                ChanList.Items.Add("Значение");
                                if (ShowPenAttr)
                                {
                                    ChanList.Items.Add("Ошибка");
                                    for (byte i = 0; i < ((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Ust.Count; i++)
                                    {
                                        ChanList.Items.Add(((PenClass.UstClass)(((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Ust[i])).Name);
                                    }
                                    for (byte i = 0; i < ((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Trend.Count; i++)
                                    {
                                        ChanList.Items.Add(((PenClass.TrendClass)(((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Trend[i])).Name);
                                    }
                                }
                            }
                            else
                            {
                                tmpID = DevList.SelectedIndex - MainForm.MForm.Device.Pen.Count;
                                if (ShowEvent && MainForm.MForm.Device.Event.Count > 0 && tmpID < MainForm.MForm.Device.Event.Count)
                                {
                                    ChanList.Items.Add("Состояние");
                                }
                                else
                                {
                                    if (ShowEvent)
                                    {
                                        tmpID -= MainForm.MForm.Device.Event.Count;
                                    }
                                    if (ShowDin && tmpPeriferals.Count > 0 && tmpID < tmpPeriferals.Count)
                                    {
                                        for (byte i = 0; i < ((PeriferalsClass)tmpPeriferals[tmpID]).Channal.Count; i++)
                                        {
                                            tmpChannal = (PeriferalsClass.Channal_class)(((PeriferalsClass)tmpPeriferals[tmpID]).Channal[i]);
                                            if (tmpChannal.Type == 1 || tmpChannal.Type == 2)
                                            {
                                                ChanList.Items.Add(tmpChannal.Name);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // In the data column, Up stops at the first item instead of wrapping.
                        if (ChanList.SelectedIndex > 0)
                        {
                            ChanList.SelectedIndex -= 1;
                        }
                    }
                }
                else if (e.KeyCode == Keys.Down)
                {
                    if (hCurrPos == 0)
                    {
                        {
                            // Down wraps from the last source back to the first.
                            if (DevList.SelectedIndex < DevList.Items.Count - 1)
                            {
                                DevList.SelectedIndex += 1;
                            }
                            else
                            {
                                DevList.SelectedIndex = 0;
                            }
                            ChanList.Items.Clear();
                            if (DevList.SelectedIndex < MainForm.MForm.Device.Pen.Count)
                            {
                                ChanList.Items.Add("Значение");
                                if (ShowPenAttr)
                                {
                                    ChanList.Items.Add("Ошибка");
                                    for (byte i = 0; i < ((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Ust.Count; i++)
                                    {
                                        ChanList.Items.Add(((PenClass.UstClass)(((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Ust[i])).Name);
                                    }
                                    for (byte i = 0; i < ((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Trend.Count; i++)
                                    {
                                        ChanList.Items.Add(((PenClass.TrendClass)(((PenClass)(MainForm.MForm.Device.Pen[DevList.SelectedIndex])).Trend[i])).Name);
                                    }
                                }
                            }
                            else
                            {
                                tmpID = DevList.SelectedIndex - MainForm.MForm.Device.Pen.Count;
                                if (ShowEvent && MainForm.MForm.Device.Event.Count > 0 && tmpID < MainForm.MForm.Device.Event.Count)
                                {
                                    ChanList.Items.Add("Состояние");
                                }
                                else
                                {
                                    if (ShowEvent)
                                    {
                                        tmpID -= MainForm.MForm.Device.Event.Count;
                                    }
                                    if (ShowDin && tmpPeriferals.Count > 0 && tmpID < tmpPeriferals.Count)
                                    {
                                        for (byte i = 0; i < ((PeriferalsClass)tmpPeriferals[tmpID]).Channal.Count; i++)
                                        {
                                            tmpChannal = (PeriferalsClass.Channal_class)(((PeriferalsClass)tmpPeriferals[tmpID]).Channal[i]);
                                            if (tmpChannal.Type == 1 || tmpChannal.Type == 2)
                                            {
                                                ChanList.Items.Add(tmpChannal.Name);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Down stops at the last data item.
                        if (ChanList.SelectedIndex < ChanList.Items.Count - 1)
                        {
                            ChanList.SelectedIndex += 1;
                        }
                    }
                }
                else if (e.KeyCode == Keys.Left)
                {
                    // Left in the data column clears its highlight and returns to the source
                    // column; in the source column it closes the form without calling the
                    // callback.
                    if (hCurrPos == 1)
                    {
                        ChanList.SelectedIndex = -1;
                        hCurrPos = 0;
                    }
                    else
                    {
                        Close();
                    }
                }
                else if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Return)
                {
                    // Both indexes must be set, so an empty ChanList can be entered but never
                    // confirmed.
                    if (hCurrPos == 1)
                    {
                        if (DevList.SelectedIndex > -1 && ChanList.SelectedIndex > -1)
                        {
                            tmpID = DevList.SelectedIndex;
                            LastDevId = tmpID;
                            // The callback always receives an index in
                            // pens-then-events-then-peripherals numbering, so when events are
                            // hidden, Event.Count is added back for anything past the pens. For
                            // example, with 3 pens, 2 events and ShowEvent off, DevList index 4 is
                            // tmpPeriferals[1] and is passed as 4 + 2 = 6. LastDevId keeps the
                            // unadjusted value because it indexes DevList.
                            if (!ShowEvent && tmpID >= MainForm.MForm.Device.Pen.Count)
                            {
                                tmpID += MainForm.MForm.Device.Event.Count;
                            }
                            AddData.Invoke(tmpID, ChanList.SelectedIndex);
                            Close();
                        }
                    }
                    else
                    {
                        // Entering the data column highlights its first item if there is one;
                        // hCurrPos becomes 1 even when ChanList is empty.
                        if (ChanList.Items.Count > 0)
                        {
                            ChanList.SelectedIndex = 0;
                        }
                        hCurrPos = 1;
                    }
                }
            }
            // Escape closes without calling the callback, from either column.
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
            if (e.KeyCode == Keys.Snapshot)
            {
                MainForm.MForm.BitmapSave(true);
            }
            // Выбор в списках ведёт форма; список с фокусом клавишу не повторяет.
            e.Handled = true;
        }
        #endregion
        /// <summary>
        /// Показаь форму выбора
        /// </summary>
        /// <param name="AddData">ссылка на метод добавления данных</param>
        /// <param name="ShowEvent">показывать события</param>
        /// <param name="ShowDin">показывать дискретные периферийные устройства</param>
        public void ShowDialog(AddData_Handler AddData, bool ShowEvent, bool ShowDin)
        {
            // Stored before the modal loop starts, because the paint handler reads them on the
            // first repaint.
            this.AddData = AddData;
            this.ShowEvent = ShowEvent;
            this.ShowDin = ShowDin;
            // Keeps the form within the screen size given by Constants_Enums.ScrXres and ScrYres.
            // If the form would run past the bottom or right edge, it is moved so that edge sits
            // 10 pixels inside, and the other coordinate is kept.
            if (Location.Y + Height > Constants_Enums.ScrYres)
            {
                Location = new Point(Location.X, Constants_Enums.ScrYres - 10 - Height);
            }
            if (Location.X + Width > Constants_Enums.ScrXres)
            {
                Location = new Point(Constants_Enums.ScrXres - 10 - Width, Location.Y);
            }
            // Blocks until the key handler calls Close; Application.DoEvents then processes
            // pending window messages before control returns to the caller.
            ShowDialog();
            Application.DoEvents();
        }

        private void AddDiskrDataForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Resets the pen-attribute option, so a later call to the three-argument ShowDialog,
            // which does not set it, again lists the error, Ust and Trend entries.
            ShowPenAttr = true;
        }

        public void ShowDialog(AddData_Handler AddData, bool ShowEvent, bool ShowDin, bool ShowPenAttr)
        {
            // Set before delegating, because the three-argument overload leaves ShowPenAttr
            // untouched; the value stays in force until the form closes.
            this.ShowPenAttr = ShowPenAttr;
            ShowDialog(AddData, ShowEvent, ShowDin);
        }
    }
}
