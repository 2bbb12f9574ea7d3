/*
 * Menu handlers of the partial RMT_Menu class. They edit per-screen settings (Gistogram, Table,
 * screen properties, analog and discrete signal lists), add and delete screens, open the error and
 * event logs, copy logs to a USB drive and start test modes. BeforeRedraw* methods bind panel
 * items to getter and setter delegates of the ScreenClass that the menu path leads to, so
 * displayed and edited values belong to that screen. Execute*, Add* and Del* methods run when an
 * item is chosen and return a bool; most return false on refusal or on a caught exception. OnExit*
 * methods save Gistogram or Table settings only when the panel reports a change. Several handlers
 * hand keyboard input to another view by replacing MainForm.MForm.OnValmetraMenuKeyPressed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using MenuVALMETRA;
using SELVETIX;
using SELVETIX.Variables;
using System.IO;
using Menu.VirtualKeyboard;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        #region Настроки гистограмм
        /// <summary>
        /// Binds the Gistogram settings panel to the selected screen before drawing. The chain
        /// ParentItem.ParentPanel.ParentItem leads from this panel back to the screen list entry,
        /// whose ItemObject was set to a ScreenClass in BeforeRedrawScreenListPanel. Items 1 and 4
        /// are not bound here.
        /// </summary>
        private void BeforeRedrawGistogrammPanel(SubMenuPanel panel)
        {
            // List-type items take three parts: a string getter for display, a
            // Menu_SetListVal_Handler setter stored in ItemObject, and the list of choices in
            // ItemObjectCollection.
            panel.GetItem(0).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass)
                                                                                .Gistogram).Getstr_Visible;
            panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass)
                                                                                .Gistogram).Set_Visible);
            panel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;

            // The color item gets only a reader; the Gistogram's paper color is written by index
            // in ExecuteBackColor.
            panel.GetItem(2).GetValColor = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass)
                                                                                .Gistogram).Getcol_PaperColor;

            panel.GetItem(3).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass)
                                                                                .Gistogram).Getstr_ShkalaNumElements;
            // This value is entered through the virtual keyboard, so the setter is a
            // VirtualKeyboardFullForm.Set_Val_Handler rather than a list handler.
            panel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass)
                                                                                .Gistogram).Set_ShkalaNumElements);
            
            panel.GetItem(5).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass)
                                                                                .Gistogram).Getstr_Scale;
            panel.GetItem(5).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass)
                                                                                .Gistogram).Set_Scale);
            panel.GetItem(5).ItemObjectCollection = Constants_Enums.GraphicScale;

            panel.GetItem(6).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass)
                                                                                .Gistogram).Getstr_ShowTableRamka;
            panel.GetItem(6).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass)
                                                                                .Gistogram).Set_ShowTableRamka);
            panel.GetItem(6).ItemObjectCollection = Constants_Enums.YesNo;
        }

        /// <summary>
        /// Called when the Gistogram panel closes. Nothing is saved unless the panel's Changed flag
        /// is set.
        /// </summary>
        private void OnExitGistPanel()
        {
            if (GistPropertiesPanel.Changed)
            {
                // ScreenPropertiesPanel.ParentItem.ItemObject is the same screen that
                // BeforeRedrawGistogrammPanel reached through the parent chain.
                ScreenClass.GistogramClass gist = ((ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass).Gistogram);
                if (!gist.SaveSettings())
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, 1);
                    // Repaints only the part of the properties panel that the warning dialog
                    // covered, using the dialog's own location and size.
                    ScreenPropertiesPanel.RedrawIfIntersect(new Rectangle(((Control)Message).Location.X,
                                 ((Control)Message).Location.Y, ((Control)Message).Size.Width, ((Control)Message).Size.Height));
                }
            }
        }

        /// <summary>
        /// Applies the chosen entry of a color list as the Gistogram paper color, then closes the
        /// list. The chain climbs three panel levels: color list, Gistogram panel, screen
        /// properties panel, and then the screen list entry.
        /// </summary>
        private bool ExecuteBackColor(MenuItemClass item)
        {
            // In an unchecked context a SelectedIndex of -1 becomes 255 after the cast. Any index
            // not below ColorList.Length leaves the color unchanged.
            byte i = (byte)item.ParentPanel.SelectedIndex;

            if (i < Constants_Enums.ColorList.Length)
            {
                ((item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as
                               ScreenClass).Gistogram.Set_PaperColor(i));
            }
            // The list is hidden and true is returned even when no color was applied.
            item.ParentPanel.Hide();
            return true;
        }
        #endregion

        #region Настроки таблиц
        /// <summary>
        /// Same binding scheme as BeforeRedrawGistogrammPanel, applied to the screen's Table
        /// object. Item 1 is not bound.
        /// </summary>
        private void BeforeRedrawTablePanel(SubMenuPanel panel)
        {
            panel.GetItem(0).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Getstr_Visible);
            panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Set_Visible);
            panel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;

            panel.GetItem(2).GetValColor = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Getcol_PaperColor);

            panel.GetItem(3).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Getstr_MaxMinEnable);
            panel.GetItem(3).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Set_MaxMinEnable);
            panel.GetItem(3).ItemObjectCollection = Constants_Enums.YesNo;

            panel.GetItem(4).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Getstr_HiLoEnable);
            panel.GetItem(4).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Set_HiLoEnable);
            panel.GetItem(4).ItemObjectCollection = Constants_Enums.YesNo;

            panel.GetItem(5).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Getstr_OneLine);
            panel.GetItem(5).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Set_OneLine);
            panel.GetItem(5).ItemObjectCollection = Constants_Enums.YesNo;

            panel.GetItem(6).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Getstr_Center);
            panel.GetItem(6).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as
                                                                        ScreenClass).Table.Set_Center);
            panel.GetItem(6).ItemObjectCollection = Constants_Enums.YesNo;
        }

        /// <summary>
        /// Saves Table settings on exit, but only if TablePropertiesPanel reports a change. A
        /// failed save shows a warning and repaints the area the dialog covered.
        /// </summary>
        private void OnExitTablePanel()
        {
            if (TablePropertiesPanel.Changed)
            {
                ScreenClass.TableClass table = ((ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass).Table);
                if (!table.SaveSettings())
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, 1);
                    ScreenPropertiesPanel.RedrawIfIntersect(new Rectangle(((Control)Message).Location.X,
                                 ((Control)Message).Location.Y, ((Control)Message).Size.Width, ((Control)Message).Size.Height));
                }
            }
        }

        /// <summary>
        /// Table counterpart of ExecuteBackColor, with the same parent chain and the same index
        /// check.
        /// </summary>
        private bool ExecuteBackTColor(MenuItemClass item)
        {
            byte i = (byte)item.ParentPanel.SelectedIndex;

            if (i < Constants_Enums.ColorList.Length)
            {
                ((item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as
                               ScreenClass).Table.Set_PaperColor(i));
            }
            item.ParentPanel.Hide();
            return true;
        }
        #endregion

        /// <summary>
        /// Opens the mnemonic editor for the selected screen in the area between the status bar and
        /// the control panel, then routes menu keys to it. Returns false if any step throws.
        /// </summary>
        private bool ExecuteMnemoProp(MenuItemClass item)
        {
            int top, bottom, left, right;
            try
            {
                left = 0;
                top = MainForm.MForm.StatusBar.Height;
                right = Constants_Enums.ScrXres - 1;
                // Bottom edge is inclusive. Example: with ScrYres 600, a status bar 30 high and a
                // control panel 50 high, bottom = 549 and the passed height = 549 - 30 + 1 = 520.
                // If ScrXres were 800, the width would be 799 - 0 + 1 = 800.
                bottom = Constants_Enums.ScrYres - 1 - MainForm.MForm.ControlPnl.Height;
                MainForm.MForm.MnemoToolPanel.Visible = true;
                MainForm.MForm.MnemoF.Show(item.ParentPanel.ParentItem.ItemObject as ScreenClass,
                                                    true, left, top, right - left + 1, bottom - top + 1);
                // From here, menu key presses go to MnemoScreenForm_KeyDown instead of the menu.
                MainForm.MForm.OnValmetraMenuKeyPressed = new OnKeyPressed(MainForm.MForm.MnemoF.MnemoScreenForm_KeyDown);
            }
            catch { return false; }
            return true;
        }

        #region функции выделения/добавления/удаления экрана
        /// <summary>
        /// Adds an unnamed screen while Device.Screen is below MaxScreenCount, saves it, and
        /// redraws the list so the new entry appears. At the limit it shows a warning and returns
        /// false.
        /// </summary>
        private bool AddScreen(MenuItemClass item)
        {
            if (Device.Screen.Count < Device.MaxScreenCount)
            {
            ScreenClass scr = Device.AddScreen("");
            // Persists the new screen's settings right away.
            scr.SaveSettings(false);

            item.ParentPanel.Redraw();

            return true;
            }
            // Limit reached: warn, then repaint only the region the dialog covered.
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, 1);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(((Control)Message).Location.X,
                         ((Control)Message).Location.Y, ((Control)Message).Size.Width, ((Control)Message).Size.Height));
            return false;
        }

        /// <summary>
        /// Deletes the screen after the user confirms, provided the list is not empty. The screen
        /// object comes from item.ItemObject, which ExecuteScreen sets on item 13 of
        /// ScreenPropertiesPanel. The removed entry is the one selected in the screen list two
        /// panel levels up, so both must refer to the same screen.
        /// </summary>
        private bool DelScreen(MenuItemClass item)
        {
            // Mode 0 is the confirmation form of ShowDialog, compared against DialogResult.Yes.
            // The dialog is shown even when the list is empty.
            if ((Message.ShowDialog(Constants_Enums.DelScreenStrText, Constants_Enums.DelScreenStrCaption, 0)
                                      == DialogResult.Yes) && Device.Screen.Count > 0)
            {
                (item.ItemObject as ScreenClass).DeleteSettings();
                // Settings are deleted before the screen leaves Device.Screen, while the object is
                // still reachable through the menu item.
                Device.Screen.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
                // Logs an event that starts with the screen list entry's name.
                Device.SendEvent(item.ParentPanel.ParentItem.Name + "->Экран удалён.");
                // The screen list is refilled and hidden, and the properties panel is hidden, so
                // no panel keeps showing the deleted screen.
                item.ParentPanel.ParentItem.ParentPanel.FillHide();
                item.ParentPanel.Hide();
                return true;
            }
            // On refusal, only the area the dialog covered is repainted and false is returned.
            item.ParentPanel.RedrawIfIntersect(new Rectangle(((Control)Message).Location.X,
                         ((Control)Message).Location.Y, ((Control)Message).Size.Width, ((Control)Message).Size.Height));
            return false;
        }

        /// <summary>
        /// Runs when a screen is chosen in the list and binds ScreenPropertiesPanel items to that
        /// screen's getters and setters. Items 7 to 9 get readers only. Item 13 receives the
        /// ScreenClass itself, which DelScreen later reads.
        /// </summary>
        private bool ExecuteScreen(MenuItemClass item)
        {
            ScreenPropertiesPanel.GetItem(0).GetValStr = (item.ItemObject as
                                                                        ScreenClass).Get_Name;
            ScreenPropertiesPanel.GetItem(0).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as
                                                                        ScreenClass).Set_Name);

            ScreenPropertiesPanel.GetItem(1).GetValStr = (item.ItemObject as
                                                                        ScreenClass).Getstr_Type;
            ScreenPropertiesPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as
                                                                        ScreenClass).Set_Type);
            ScreenPropertiesPanel.GetItem(1).ItemObjectCollection = Constants_Enums.ScreenType;

            ScreenPropertiesPanel.GetItem(2).GetValStr = (item.ItemObject as
                                                                        ScreenClass).Getstr_Align;
            ScreenPropertiesPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as
                                                                        ScreenClass).Set_Align);
            ScreenPropertiesPanel.GetItem(2).ItemObjectCollection = Constants_Enums.ScreenAlign;

            ScreenPropertiesPanel.GetItem(7).GetValStr = (item.ItemObject as
                                                                        ScreenClass).Getstr_Graphic;
            ScreenPropertiesPanel.GetItem(8).GetValStr = (item.ItemObject as
                                                                        ScreenClass).Getstr_Gistogram;
            ScreenPropertiesPanel.GetItem(9).GetValStr = (item.ItemObject as
                                                                        ScreenClass).Getstr_Table;

            // Row and column counts are typed on the virtual keyboard, so they use Set_Val_Handler
            // setters.
            ScreenPropertiesPanel.GetItem(10).GetValStr = (item.ItemObject as
                                                                        ScreenClass).Getstr_RowCount;
            ScreenPropertiesPanel.GetItem(10).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as
                                                                        ScreenClass).Set_RowCount);
            ScreenPropertiesPanel.GetItem(11).GetValStr = (item.ItemObject as
                                                                        ScreenClass).Getstr_ColCount;
            ScreenPropertiesPanel.GetItem(11).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as
                                                                        ScreenClass).Set_ColCount);

            ScreenPropertiesPanel.GetItem(13).ItemObject = item.ItemObject;
            return true;
        }
        #endregion

        #region функции выделения/добавления/удаления аналоговых сигналов
        /// <summary>
        /// Opens the add-signal dialog next to the chosen item, using scr.AddPen as the callback.
        /// The dialog is allowed while the pen count is below MaxPenCount. A screen of Type 1 is
        /// also allowed while it has fewer than 240 pens. Example: with MaxPenCount 16, a Type 1
        /// screen with 100 pens still passes because 100 &lt; 240.
        /// </summary>
        private bool AddAnalData(MenuItemClass item)
        {
            ScreenClass scr = ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass;
            if ((scr.Pen.Count < scr.MaxPenCount) || ((scr.Type == 1) && (scr.Pen.Count < 240)))
            {
                (AddDiskrForm as Control).Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                // The same AddDiskrForm serves both analog and discrete adds; the handler and
                // flags passed decide which.
                AddDiskrForm.ShowDialog(new Menu.AddData_Handler(scr.AddPen), false, false, false);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(((Control)AddDiskrForm).Location.X,
                             ((Control)AddDiskrForm).Location.Y, ((Control)AddDiskrForm).Size.Width,
                                                                      ((Control)AddDiskrForm).Size.Height));
                return true;
            }
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, 1);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(((Control)Message).Location.X,
                         ((Control)Message).Location.Y, ((Control)Message).Size.Width, ((Control)Message).Size.Height));
            return false;
        }

        /// <summary>
        /// Removes the pen at the selected list index after confirmation, then refills and hides
        /// the list. The covered area is repainted whether or not the user confirmed. Any exception
        /// yields false.
        /// </summary>
        private bool DelAnalData(MenuItemClass item)
        {
            try
            {
                if ((Message.ShowDialog(Constants_Enums.DelDataStrText, Constants_Enums.DelDataStrCaption, 0)
                                                                                          == DialogResult.Yes))
                {
                    ScreenClass scr = ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass;
                    scr.RemovePenAt(item.ParentPanel.SelectedIndex);
                    item.ParentPanel.FillHide();
                }
                item.ParentPanel.RedrawIfIntersect(new Rectangle(((Control)Message).Location.X,
                             ((Control)Message).Location.Y, ((Control)Message).Size.Width, ((Control)Message).Size.Height));
            }
            catch { return false; }
            return true;
        }
        #endregion

        #region функции выделения/добавления/удаления дискретных сигналов
        /// <summary>
        /// Discrete counterpart of AddAnalData: the only limit is MaxDPenCount, and scr.AddDPen is
        /// the callback.
        /// </summary>
        private bool AddDiskrData(MenuItemClass item)
        {
            ScreenClass scr = ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass;
            if (scr.DPen.Count < scr.MaxDPenCount)
            {
                (AddDiskrForm as Control).Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                AddDiskrForm.ShowDialog(new Menu.AddData_Handler(scr.AddDPen), true, true);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(((Control)AddDiskrForm).Location.X,
                             ((Control)AddDiskrForm).Location.Y, ((Control)AddDiskrForm).Size.Width,
                                                                       ((Control)AddDiskrForm).Size.Height));
                return true;
            }
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, 1);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(((Control)Message).Location.X,
                         ((Control)Message).Location.Y, ((Control)Message).Size.Width, ((Control)Message).Size.Height));
            return false;
        }

        /// <summary>
        /// Discrete counterpart of DelAnalData, removing through RemoveDPenAt.
        /// </summary>
        private bool DelDiskrData(MenuItemClass item)
        {
            try
            {
                if ((Message.ShowDialog(Constants_Enums.DelDataStrText, Constants_Enums.DelDataStrCaption, 0)
                                                                                          == DialogResult.Yes))
                {
                    ScreenClass scr = ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass;
                    scr.RemoveDPenAt(item.ParentPanel.SelectedIndex);
                    item.ParentPanel.FillHide();
                }
                item.ParentPanel.RedrawIfIntersect(new Rectangle(((Control)Message).Location.X,
                             ((Control)Message).Location.Y, ((Control)Message).Size.Width, ((Control)Message).Size.Height));
            }
            catch { return false; }
            return true;
        }
        #endregion

        #region списки экранов, сигналов и данных
        /// <summary>
        /// Rebuilds the screen list before drawing. The loop hides and clears every item except the
        /// last one. Screens are then written in order into the first slots, each pointing to
        /// ScreenPropertiesPanel and carrying its ScreenClass as ItemObject.
        /// </summary>
        private void BeforeRedrawScreenListPanel(SubMenuPanel panel)
        {
            // Adding screens is disabled when the device type is PMT49.
            panel.CanAdded = !(Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49);

            for (int i = (panel.ItemsCount - 1), j = 0; j < i; j++)
            {
                panel.GetItem(j).Visible = false;
                panel.GetItem(j).ItemObject = null;
            }

            MenuItemClass item;
            // Device.Screen is locked through SyncRoot while it is enumerated.
            lock (Device.Screen.SyncRoot)
            {
                if (Device.Screen.Count > 0)
                {
                    int i = 0;
                    foreach (ScreenClass scr in Device.Screen)
                    {
                        item = panel.GetItem(i);
                        // If there are more screens than panel items, filling stops at the first
                        // missing item.
                        if (item == null) break;
                        item.Name = scr.Name;
                        item.NextPanel = ScreenPropertiesPanel;
                        item.ItemObject = scr;
                        item.Visible = true;
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the analog signal list from the screen selected in ScreenListPanel. All items
        /// except the last are cleared first, then one item per pen under the pen collection's
        /// lock. Any exception, such as no selected item, is swallowed and can leave the list
        /// partly filled.
        /// </summary>
        private void BeforeRedrawAnalDataListPanel(SubMenuPanel panel)
        {
            try
            {
            ScreenClass scr = (ScreenClass)ScreenListPanel.SelectedItem.ItemObject;
            for (int i = 0; i < (panel.ItemsCount - 1); i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }

            MenuItemClass item;
            int j = 0;
            lock (scr.Pen.SyncRoot)
            {
                foreach (PenClass pen in scr.Pen)
                {
                    item = panel.GetItem(j);
                    if (item == null) break;
                    item.Name = pen.Name;
                    item.ItemObject = pen;
                    if (pen != null) item.Visible = true;
                    j++;
                }
            }
        }
      catch
      {}
        }

        /// <summary>
        /// Same as BeforeRedrawAnalDataListPanel, but reads the screen's DPen collection.
        /// </summary>
        private void BeforeRedrawDiskrDataListPanel(SubMenuPanel panel)
        {
            try
            {
            ScreenClass scr = (ScreenClass)ScreenListPanel.SelectedItem.ItemObject;
            for (int i = 0; i < (panel.ItemsCount - 1); i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }

            MenuItemClass item;
            int j = 0;
            lock (scr.DPen.SyncRoot)
            {
                foreach (DPenClass dpen in scr.DPen)
                {
                    item = panel.GetItem(j);
                    if (item == null) break;
                    item.Name = dpen.Name;
                    item.ItemObject = dpen;
                    if (dpen != null) item.Visible = true;
                    j++;
                }
            }
        }
      catch { }
        }
        #endregion

        #region стили отображения и работы с журналами просмотра
        /// <summary>
        /// Hides the ErrList view and its label that ExecuteVIPLogs shows.
        /// </summary>
        private void OnCloseLogMenu()
        {
            MainForm.MForm.ErrList.Visible = false;
            MainForm.MForm.ErrListLabel.Visible = false;
        }

        /// <summary>
        /// Shows the error log one pixel below the status bar, 2 pixels narrower than the screen,
        /// and sets the mode title. It then routes menu keys to OnErrorLogKeyDown. Returns false if
        /// any step throws.
        /// </summary>
        private bool ExecuteErrLog(MenuItemClass item)
        {
            try
            {
                MainForm.MForm.ErrorLog.Location = new Point(1, MainForm.MForm.StatusBar.Height + 1);
                MainForm.MForm.ErrorLog.Size = new
                          Size(Constants_Enums.ScrXres - 2, Constants_Enums.ScrYres - MainForm.MForm.StatusBar.Height);
                MainForm.MForm.ErrorLog.BringToFront();
                MainForm.MForm.ModeNameLbl.Text = "Журнал ошибок";
                MainForm.MForm.ErrorLog.Visible = true;
                MainForm.MForm.OnValmetraMenuKeyPressed = new OnKeyPressed(MainForm.MForm.OnErrorLogKeyDown);
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Event log counterpart of ExecuteErrLog, with OnEventLogKeyDown as the key handler.
        /// </summary>
        private bool ExecuteEvntLog(MenuItemClass item)
        {
            try
            {
                MainForm.MForm.EventLog.Location = new Point(1, MainForm.MForm.StatusBar.Height + 1);
                MainForm.MForm.EventLog.Size = new
                          Size(Constants_Enums.ScrXres - 2, Constants_Enums.ScrYres - MainForm.MForm.StatusBar.Height);
                MainForm.MForm.EventLog.BringToFront();
                MainForm.MForm.ModeNameLbl.Text = "Журнал событий";
                MainForm.MForm.EventLog.Visible = true;
                MainForm.MForm.OnValmetraMenuKeyPressed = new OnKeyPressed(MainForm.MForm.OnEventLogKeyDown);
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Confirmation callback for ExecuteCopyLogs; it sets ReSaveOk so that copying may
        /// continue.
        /// </summary>
        private void ReSave() { ReSaveOk = true; }

        /// <summary>
        /// Copies StorageDir\Logs to a per-device folder on the USB drive after the user confirms.
        /// The finally block redraws the panel on every exit, including the early returns for a
        /// missing drive or a declined confirmation.
        /// </summary>
        private bool ExecuteCopyLogs(MenuItemClass item)
        {
            try
            {
                if (!Directory.Exists(Constants_Enums.USBStorageDir))
                {
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashDiskText, 1, null);
                    return false;
                }
                // ReSaveOk is cleared before the dialog, so only the ReSave callback from this
                // dialog can let copying go on.
                ReSaveOk = false;
                Message.ShowDialog(Constants_Enums.USBflashLogsCopyCaption,
                                                     Constants_Enums.USBflashLogsCopyText, 0, new MessageForm.sfHandler(ReSave));

                if (ReSaveOk == false) return false;

                DirectoryInfo di = new DirectoryInfo(Constants_Enums.StorageDir + "\\Logs");
                long LogsSize = Device.DataBase.GetDirSize(di);
                long FreeSizeInUSBDisk = OpenNETCF.IO.StorageCard.GetDiskFreeSpace(Constants_Enums.USBStorageDir).TotalFreeBytes;
                // Requires 100000 bytes of margin. Example: logs of 2500000 bytes need more than
                // 2600000 bytes free on the drive.
                if ((LogsSize + 100000) < FreeSizeInUSBDisk)
                {
                    try
                    {
                        MainForm.MForm.InfoBox.Show(Constants_Enums.WaitLogsCopyCaption, Constants_Enums.WaitDBCopyText);
                        MainForm.MForm.InfoBox.Refresh();
                        // Target is USBStorageDir\PMT<ZavNumber>_Logs; it is created if it does
                        // not exist.
                        string StorageDirPath = Constants_Enums.USBStorageDir + "\\PMT" + Device.ZavNumber + "_Logs";
                        if (!System.IO.Directory.Exists(StorageDirPath))
                        {
                            System.IO.Directory.CreateDirectory(StorageDirPath);
                        }

                        string s = "";
                        // A false result from CopyDir still logs an event, marked as a partial
                        // copy with DataBase.LastErrorMsg.
                        if (Device.DataBase.CopyDir(di, StorageDirPath))
                        {
                            s = "Журналы скопированы ";
                        }
                        else
                        {
                            s = "Журналы частично скопированы(" + Device.DataBase.LastErrorMsg + ") ";
                        }

                        // The user's name is appended only when someone is logged in.
                        if (MainForm.MForm.AccessC.CurrentUser != null)
                        {
                            s = s + "пользователем " + MainForm.MForm.AccessC.CurrentUser.Name;

                        }

                        Device.SendEvent(s);
                    }
                    catch (Exception e2)
                    {
                        Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.ErrCopyText + " " + e2.Message, 1, null);
                    }
                }
                else
                {
                    // Builds the size text by dropping the last three decimal digits. Example:
                    // 2500123 becomes "2500 Kb", and 999 stays "999 Byte".
                    string s = LogsSize.ToString();
                    if (s.Length > 3)
                    {
                        s = s.Substring(0, s.Length - 3);
                        s += " Kb";
                    }
                    else
                    {
                        s += " Byte";
                    }
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashSpaceText
                                 + s, 1, null);
                }
                // Runs after both branches, hiding the wait box if it was shown. DoEvents then
                // lets pending repaints happen.
                MainForm.MForm.InfoBox.Hide();
                Application.DoEvents();
            }
            catch (Exception e)
            {
                Message.ShowDialog(Constants_Enums.WarningCaption, "Ошибка! " + e.Message, 1, null);
                return false;
            }

            finally
            {
                item.ParentPanel.Redraw();
            }
            return true;
        }

        /// <summary>
        /// Shows the ErrList view and its label, then opens the VIP form beside the chosen item.
        /// OnCloseLogMenu hides the list and label again.
        /// </summary>
        private bool ExecuteVIPLogs(MenuItemClass item)
        {
            try
            {
                MainForm.MForm.ErrList.Visible = true;
                MainForm.MForm.ErrList.Refresh();
                MainForm.MForm.ErrListLabel.Visible = true;
                MainForm.MForm.ErrListLabel.Refresh();
                (VIP as Control).Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                VIP.Show();
            }
            catch { return false; }
            return true;
        }
        #endregion

        #region тесты
        /// <summary>
        /// Display getter for channel emulation: OnOff[1] when ChanValEmul is set, OnOff[0]
        /// otherwise.
        /// </summary>
        private string Get_ChEmulStrVal()
        {
            if (Device.ChanValEmul) return Constants_Enums.OnOff[1];
            else return Constants_Enums.OnOff[0];
        }

        /// <summary>
        /// Binds item 0 of the tests panel to Get_ChEmulStrVal before the panel opens. Returns
        /// false when the item has no next panel.
        /// </summary>
        private bool ExecuteTests(MenuItemClass item)
        {
            if (item.NextPanel != null)
            {
                item.NextPanel.GetItem(0).GetValStr = Get_ChEmulStrVal;
                return true;
            }
            return false;
        }

        private bool ExecuteChEmul(MenuItemClass item)
        {
            try
            {
                // The new value is the negation of MainForm.MForm.Device.ChanValEmul. EmulPnl
                // visibility follows it, and the redraw refreshes the On/Off text.
                Device.ChanValEmul = !MainForm.MForm.Device.ChanValEmul;
                MainForm.MForm.EmulPnl.Visible = MainForm.MForm.Device.ChanValEmul;
                item.ParentPanel.Redraw();
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Tries to enter test mode and shows a warning at a fixed position if SetTestMode returns
        /// false. It returns true in that case too; only an exception yields false.
        /// </summary>
        private bool ExecuteRelUstTest(MenuItemClass item)
        {
            try
            {
                if (!MainForm.MForm.Device.SetTestMode())
                {
                    (Message as Control).Location = new Point(228, 240);
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoOnePenText, 1, null);
                    // Lets the dialog's closing repaint happen before the whole menu is redrawn.
                    Application.DoEvents();
                    menu.ReDraw();
                }
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Opens the I/O test tree below the status bar with a fixed 798-pixel width and a height
        /// of 600 minus the status bar. The tree is loaded before it is made visible, and menu keys
        /// then go to OnPeriferalTestTreeKeyDown.
        /// </summary>
        private bool ExecuteIOTest(MenuItemClass item)
        {
            try
            {
                MainForm.MForm.PeriferalTestTree.Location = new Point(1, MainForm.MForm.StatusBar.Height + 1);
                MainForm.MForm.PeriferalTestTree.Size = new Size(798, 600 - MainForm.MForm.StatusBar.Height);
                MainForm.MForm.PeriferalTestTree.BringToFront();
                MainForm.MForm.ModeNameLbl.Text = "Тест устройств ввода/вывода";
                MainForm.MForm.PeriferalTestTreeLoad();
                MainForm.MForm.PeriferalTestTree.Visible = true;
                MainForm.MForm.OnValmetraMenuKeyPressed = new OnKeyPressed(MainForm.MForm.OnPeriferalTestTreeKeyDown);
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Places the keyboard test beside the chosen item, brings it to front, starts it, and
        /// routes menu keys to it.
        /// </summary>
        private bool ExecuteKeybTest(MenuItemClass item)
        {
            try
            {
                (KeyboardTest as Control).Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                (KeyboardTest as Control).BringToFront();
                KeyboardTest.ShowTest();
                MainForm.MForm.OnValmetraMenuKeyPressed = new OnKeyPressed(KeyboardTest.OnMenuKeyDown);
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Key routing to DVVTest is set before the test is placed at a fixed position and started.
        /// </summary>
        private bool ExecuteDIOTest(MenuItemClass item)
        {
            try
            {
                MainForm.MForm.OnValmetraMenuKeyPressed = new OnKeyPressed(DVVTest.OnMenuKeyDown);
                (DVVTest as Control).Location = new Point(115, 40);
                (DVVTest as Control).BringToFront();
                DVVTest.ShowTest();
            }
            catch { return false; }
            return true;
        }
        #endregion
    }
}
