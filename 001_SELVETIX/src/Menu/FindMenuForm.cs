/*
 * Shows the progress of a device search that runs outside this form, by polling fields of
 * MainForm.MForm.Device on a one-second timer. Each paint resets the labels and bar and starts the
 * timer. Each tick copies FindState into the bar and percent label, and shows the found-device
 * count once the bar is full. Each tick also turns a nonzero ShowMessageFlag into a message
 * dialog. Escape asks the search to stop by setting StopFind, then waits for it to be cleared
 * before hiding the form and redrawing the menu panel underneath.
 */
namespace Menu
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using SELVETIX;

    public class FindMenuForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// Ticks every 1000 ms. Its Enabled state also tells the Escape handler whether a search is
        /// still being watched.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label PercentLabel;
        private System.Windows.Forms.Label label2;

        public FindMenuForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nettoyage des ressources utilisées.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne pas modifier
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer();
            this.PercentLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(8, 24);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(376, 20);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 6);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(152, 20);
            this.label1.Text = "Идёт поиск устройств:";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.label2.ForeColor = System.Drawing.Color.Maroon;
            this.label2.Location = new System.Drawing.Point(8, 48);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(376, 20);
            this.label2.Text = "ESC - прервать поиск";
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // PercentLabel
            // 
            this.PercentLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.PercentLabel.ForeColor = System.Drawing.Color.Blue;
            this.PercentLabel.Location = new System.Drawing.Point(168, 6);
            this.PercentLabel.Name = "PercentLabel";
            this.PercentLabel.Size = new System.Drawing.Size(72, 20);
            this.PercentLabel.Text = "0 %";
            this.PercentLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // FindMenuForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(394, 73);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.PercentLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.KeyPreview = true;
            this.Location = new System.Drawing.Point(200, 250);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindMenuForm";
            this.Text = "Поиск устройств ввода / вывода";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.FindMenuForm_Paint);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FindMenuForm_KeyDown);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Runs on every repaint, not just the first, so any repaint zeroes the bar and restarts
        /// the timer. For example, if FindState is 40, a repaint shows 0 % until the next tick
        /// restores 40. After completion, a repaint restores the search text, and the next tick
        /// puts the completion text back while FindState stays at the maximum.
        /// </summary>
        private void FindMenuForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            progressBar1.Value = 0;
            PercentLabel.Text = "0 %";
            label1.Text = "Идёт поиск устройств:";
            label2.Text = "ESC - прервать поиск";
            timer1.Enabled = true;
        }

        private void FindMenuForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            int index = 0;
            
            // KeyPreview is on, so these keys reach the form before its controls. F2 and F12 only
            // toggle NeedToButtonSave and return early, skipping the Escape and Snapshot checks.
            if((e.KeyCode == Keys.F12) || (e.KeyCode == Keys.F2))
            {
                MainForm.MForm.Device.NeedToButtonSave = !MainForm.MForm.Device.NeedToButtonSave;
                return;
            }
           
            if(e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                // When the timer is already off, the search has finished and there is nothing to
                // interrupt, so the form is simply hidden.
                if(timer1.Enabled)
                {
                    label2.Text = "Ждите. Идёт процесс прерывания поиска...";
                    // Refresh paints the new text now, because the wait loop below blocks the UI
                    // thread and no paint messages are handled until it ends.
                    label2.Refresh();
                    timer1.Enabled = false;
                    // Clearing ShowMessageFlag drops any dialog request still pending, because the
                    // timer that would show it is now stopped.
                    MainForm.MForm.Device.StopFind = true;
                    MainForm.MForm.Device.ShowMessageFlag = 0;
                    index = 0;
                    // Waits for the search side to reset StopFind, checking every 100 ms. The loop
                    // breaks once index passes 100, which is after 101 sleeps, or about 10
                    // seconds, even if StopFind is still true.
                    while(MainForm.MForm.Device.StopFind)
                    {
                        System.Threading.Thread.Sleep(100);
                        index++;
                        if(index > 100)
                        {
                            break;
                        }
                    }
                }
                // Hiding the form and pumping messages lets the area it covered repaint before the
                // panel two levels below the base node's selected item is redrawn.
                this.Visible = false;
                Application.DoEvents();
                MainForm.MForm.NewMenu.menu.BaseNode.SelectedItem.NextPanel.SelectedItem.NextPanel.Redraw();
            }
            if(e.KeyCode == Keys.Snapshot)
            {
                MainForm.MForm.BitmapSave(true);
            }
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            int cnt = 0;
            
            // Value only changes when FindState differs from it. FindState must stay within the
            // bar's range, whose Maximum is left at the default of 100. The percent label shows
            // FindState unscaled, so it matches the bar only for that range.
            if(progressBar1.Value != MainForm.MForm.Device.FindState)
            {
                progressBar1.Value = (int)MainForm.MForm.Device.FindState;
                progressBar1.Refresh();
                PercentLabel.Text = MainForm.MForm.Device.FindState.ToString() + " %";
            }
            // When the bar reaches its Maximum, the timer stops and the number of entries in
            // Periferals is reported. A count of 0 gets its own text.
            if(progressBar1.Value >= progressBar1.Maximum)
            {
                timer1.Enabled = false;
                label1.Text = "Поиск завершен:";
                cnt = MainForm.MForm.Device.Periferals.Count;
                if(cnt == 0)
                {
                    label2.Text = "Устройства не найдены. ESC-выход.";
                }
                else
                {
                    label2.Text = "Найдено устройств: " + cnt.ToString() + "        ESC-выход";
                }
            }
            // The five flag checks below all follow the same pattern. Each stops the timer around
            // the dialog call and resets the flag to 0 so the same message is not shown again on
            // the next tick. Each then redraws the panel only where it overlaps the dialog's
            // bounds and restarts the timer. Flags 1, 2, 3 and 5 pass Device.Okfunc as the
            // handler, with 0 as the third argument. These checks still run in the tick that hits
            // completion, and if one fires it turns the timer back on.
            if(MainForm.MForm.Device.ShowMessageFlag == 1)
            {
                timer1.Enabled = false;
                MainForm.MForm.NewMenu.Message.ShowDialog("Подключено другое устройство...", 
                    "Типы установленного и подключённого устройств не совпадают (слот " + MainForm.MForm.Device.Addr.ToString() +
                    " ). Возможно устройство было заменено. Исправить запись о устройстве?" , 0 ,
                    new MessageForm.sfHandler(MainForm.MForm.Device.Okfunc));
                MainForm.MForm.Device.ShowMessageFlag = 0;
                MainForm.MForm.NewMenu.menu.BaseNode.SelectedItem.NextPanel.SelectedItem.NextPanel.RedrawIfIntersect(new Rectangle(MainForm.MForm.NewMenu.Message.Location.X, MainForm.MForm.NewMenu.Message.Location.Y, MainForm.MForm.NewMenu.Message.Size.Width, MainForm.MForm.NewMenu.Message.Size.Height ));
                timer1.Enabled = true;
            }
            if(MainForm.MForm.Device.ShowMessageFlag == 2)
            {
                timer1.Enabled = false;
                MainForm.MForm.NewMenu.Message.ShowDialog("Устройство не обнаружено...", 
                    "Установленное устройство в слоте " + MainForm.MForm.Device.Addr.ToString() +
                    " не обнаружено. Устройство удалено или неисправно. Удалить запись о устройстве?" , 0 ,
                    new MessageForm.sfHandler(MainForm.MForm.Device.Okfunc));
                MainForm.MForm.Device.ShowMessageFlag = 0;
                MainForm.MForm.NewMenu.menu.BaseNode.SelectedItem.NextPanel.SelectedItem.NextPanel.RedrawIfIntersect(new Rectangle(MainForm.MForm.NewMenu.Message.Location.X, MainForm.MForm.NewMenu.Message.Location.Y, MainForm.MForm.NewMenu.Message.Size.Width, MainForm.MForm.NewMenu.Message.Size.Height ));
                timer1.Enabled = true;
            }
            if(MainForm.MForm.Device.ShowMessageFlag == 3)
            {
                timer1.Enabled = false;
                MainForm.MForm.NewMenu.Message.ShowDialog("Устройство не обнаружено...", 
                    "Устройство с адресом " + MainForm.MForm.Device.Addr.ToString() +
                    " на внешнем СОМ-порте не обнаружено. Устройство отключено или неисправно. Удалить запись о устройстве?" , 0 ,
                    new MessageForm.sfHandler(MainForm.MForm.Device.Okfunc));
                MainForm.MForm.Device.ShowMessageFlag = 0;
                MainForm.MForm.NewMenu.menu.BaseNode.SelectedItem.NextPanel.SelectedItem.NextPanel.RedrawIfIntersect(new Rectangle(MainForm.MForm.NewMenu.Message.Location.X, MainForm.MForm.NewMenu.Message.Location.Y, MainForm.MForm.NewMenu.Message.Size.Width, MainForm.MForm.NewMenu.Message.Size.Height ));
                timer1.Enabled = true;
            }
            // Unlike the other flags, this one passes 1 as the third argument and gives no
            // handler.
            if(MainForm.MForm.Device.ShowMessageFlag == 4)
            {
                timer1.Enabled = false;
                MainForm.MForm.NewMenu.Message.ShowDialog("Устройство не обнаружено...", 
                    "Устройство с адресом " + MainForm.MForm.Device.Addr.ToString() +
                    " не может быть проверено по выбранному протоколу обмена. Измените протокол обмена в настройках СОМ-порта и повторите попытку." , 1);
                MainForm.MForm.Device.ShowMessageFlag = 0;
                MainForm.MForm.NewMenu.menu.BaseNode.SelectedItem.NextPanel.SelectedItem.NextPanel.RedrawIfIntersect(new Rectangle(MainForm.MForm.NewMenu.Message.Location.X, MainForm.MForm.NewMenu.Message.Location.Y, MainForm.MForm.NewMenu.Message.Size.Width, MainForm.MForm.NewMenu.Message.Size.Height ));
                timer1.Enabled = true;
            }
            if(MainForm.MForm.Device.ShowMessageFlag == 5)
            {
                timer1.Enabled = false;
                MainForm.MForm.NewMenu.Message.ShowDialog("Подключено другое устройство...", 
                    "Типы установленного и подключённого к порту прибора устройств не совпадают (адрес" + MainForm.MForm.Device.Addr.ToString() +
                    " ). Возможно устройство было заменено. Исправить запись о устройстве?" , 0 ,
                    new MessageForm.sfHandler(MainForm.MForm.Device.Okfunc));
                MainForm.MForm.Device.ShowMessageFlag = 0;
                MainForm.MForm.NewMenu.menu.BaseNode.SelectedItem.NextPanel.SelectedItem.NextPanel.RedrawIfIntersect(new Rectangle(MainForm.MForm.NewMenu.Message.Location.X, MainForm.MForm.NewMenu.Message.Location.Y, MainForm.MForm.NewMenu.Message.Size.Width, MainForm.MForm.NewMenu.Message.Size.Height ));
                timer1.Enabled = true;
            }
        }
    }
}
