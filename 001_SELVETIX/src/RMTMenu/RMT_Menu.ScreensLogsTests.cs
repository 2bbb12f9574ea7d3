/*
 * Menu callbacks that connect the device's screen list, each screen's table settings, its analog
 * and discrete data entries, the logs and the test functions to the multi-level menu panels.
 * BeforeRedraw handlers fill or re-bind panel items just before a panel is drawn. Execute, Add and
 * Del handlers run when an item is chosen, and a false return reports that the action did not run.
 * Item slots are filled in list order, so a panel's SelectedIndex doubles as the index into
 * Device.Screen, screen.Pen or screen.DPen when deleting. Several handlers redirect
 * MainForm.OnValmetraMenuKeyPressed so that key presses reach the view they just opened.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Threading;
using SELVETIX.Variables;
using Menu;
using MenuVALMETRA;
using OpenNETCF.Drawing;
using OpenNETCF.IO;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        /// <summary>
        /// Re-binds the table settings panel to the table of the screen two menu levels up, found
        /// through panel.ParentItem.ParentPanel.ParentItem. Because this runs before every redraw,
        /// edits always go to the screen selected at that moment rather than to one captured
        /// earlier. Items 0 and 3 to 6 each get a text getter, a setter and the list of allowed
        /// choices. Item 2 only gets a colour getter, since its colour is set through
        /// ExecuteBackTColor. Item 1 is left untouched here.
        /// </summary>
        void BeforeRedrawTablePanel(MenuVALMETRA.SubMenuPanel panel)
        {
            panel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Getstr_Visible);
            panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Set_Visible);
            panel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;

            panel.GetItem(2).GetValColor = new Menu_GetColorVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Getcol_PaperColor);

            panel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Getstr_MaxMinEnable);
            panel.GetItem(3).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Set_MaxMinEnable);
            panel.GetItem(3).ItemObjectCollection = Constants_Enums.YesNo;

            panel.GetItem(4).GetValStr = new Menu_GetStrVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Getstr_HiLoEnable);
            panel.GetItem(4).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Set_HiLoEnable);
            panel.GetItem(4).ItemObjectCollection = Constants_Enums.YesNo;

            panel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Getstr_OneLine);
            panel.GetItem(5).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Set_OneLine);
            panel.GetItem(5).ItemObjectCollection = Constants_Enums.YesNo;

            panel.GetItem(6).GetValStr = new Menu_GetStrVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Getstr_Center);
            panel.GetItem(6).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Set_Center);
            panel.GetItem(6).ItemObjectCollection = Constants_Enums.YesNo;
        }

        /// <summary>
        /// Writes the table settings only when the panel reports a change, so leaving the panel
        /// without edits does no storage work.
        /// </summary>
        void OnExitTablePanel()
        {
            SELVETIX.Variables.ScreenClass screen;
            if (TablePropertiesPanel.Changed)
            {
                // The screen is taken from ScreenPropertiesPanel's parent item, the same screen
                // that ExecuteScreen bound that panel to.
                screen = ScreenPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass;
                if (screen.Table.SaveSettings() == false)
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, 1);
                    // The warning dialog painted over part of the panel, so only the area under
                    // the dialog's rectangle is redrawn; the same pattern follows every dialog in
                    // this file.
                    ScreenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Applies the colour chosen in the colour list panel as the table's paper colour, using
        /// the selected index as the colour number. The screen sits three menu levels above this
        /// item.
        /// </summary>
        bool ExecuteBackTColor(MenuVALMETRA.MenuItemClass item)
        {
            //Цвет фона
            byte ind = (byte)item.ParentPanel.SelectedIndex;
            // Guards against indexes past the colour list. A negative index such as -1 becomes 255
            // under the byte cast in an unchecked context, and it is then rejected here unless the
            // list is longer than 255.
            if (ind < Constants_Enums.ColorList.Length)
                (item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass).Table.Set_PaperColor(ind);

            // The list panel is hidden whether or not a colour was applied, and the method still
            // reports success.
            item.ParentPanel.Hide();
            return true;
        }

        /// <summary>
        /// Opens the mnemonic diagram view for the selected screen in the area between the status
        /// bar and the control panel.
        /// </summary>
        bool ExecuteMnemoProp(MenuVALMETRA.MenuItemClass item)
        {
            //Свойства мнемосхемы
            int x, y, W, H;
            try
            {
                x = 0;
                y = SELVETIX.MainForm.MForm.StatusBar.Height;
                W = Constants_Enums.ScrXres - 1;
                H = Constants_Enums.ScrYres - 1 - SELVETIX.MainForm.MForm.ControlPnl.Height;

                SELVETIX.MainForm.MForm.MnemoToolPanel.Visible = true;
                // Width and height are converted from the inclusive corner coordinates. With
                // ScrXres 800, ScrYres 600, a status bar 30 high and a control panel 40 high: W is
                // 799 and H is 559, giving a width of 799 - 0 + 1 = 800 and a height of 559 - 30 +
                // 1 = 530.
                SELVETIX.MainForm.MForm.MnemoF.Show(item.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass, true, x, y, W - x + 1, H - y + 1);

                // From now on menu key presses go to the diagram view's key handler instead of the
                // menu.
                SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = SELVETIX.MainForm.MForm.MnemoF.MnemoScreenForm_KeyDown;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a screen only while the count is below Device.MaxScreenCount. The new screen's
        /// settings are saved right away, and the list panel is redrawn so the new entry appears
        /// through BeforeRedrawScreenListPanel.
        /// </summary>
        bool AddScreen(MenuVALMETRA.MenuItemClass item)
        {
            SELVETIX.Variables.ScreenClass newScreen;
            if (Device.Screen.Count < Device.MaxScreenCount)
            {
                newScreen = Device.AddScreen("");
                newScreen.SaveSettings(false);
                item.ParentPanel.Redraw();
                return true;
            }
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, 1);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));

            return false;
        }

        bool DelScreen(MenuVALMETRA.MenuItemClass item)
        {
            // The confirmation dialog is shown first, and the count check is only reached after a
            // Yes answer. Both must hold before anything is deleted.
            if (Message.ShowDialog(Constants_Enums.DelScreenStrText, Constants_Enums.DelScreenStrCaption, 0) == DialogResult.Yes && Device.Screen.Count > 0)
            {
                (item.ItemObject as SELVETIX.Variables.ScreenClass).DeleteSettings();
                // The position is taken from the screen list panel's selection. This works because
                // BeforeRedrawScreenListPanel puts the screen at list position j into item slot j.
                Device.Screen.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);

                Device.SendEvent(item.ParentPanel.ParentItem.Name + "->Экран удалён.");

                // Refills and hides the screen list panel two levels up, so the removed screen
                // disappears from it, and then closes the current panel.
                item.ParentPanel.ParentItem.ParentPanel.FillHide();             //Ссылка на предыдущий уровень
                item.ParentPanel.Hide();

                return true;
            }
            else
            {
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                return false;
            }
        }

        /// <summary>
        /// Binds ScreenPropertiesPanel to the chosen screen before that panel opens. Name, row
        /// count and column count are edited through the virtual keyboard handler type. Type and
        /// alignment are edited through list setters with their choice lists. Items 7 to 9 only get
        /// text getters. Item 13 receives the screen object itself.
        /// </summary>
        bool ExecuteScreen(MenuVALMETRA.MenuItemClass item)
        {
            //Настройка экрана
            ScreenPropertiesPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Get_Name);
            ScreenPropertiesPanel.GetItem(0).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Set_Name);

            ScreenPropertiesPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Getstr_Type);
            ScreenPropertiesPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Set_Type);
            ScreenPropertiesPanel.GetItem(1).ItemObjectCollection = Constants_Enums.ScreenType;

            ScreenPropertiesPanel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Getstr_Align);
            ScreenPropertiesPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Set_Align);
            ScreenPropertiesPanel.GetItem(2).ItemObjectCollection = Constants_Enums.ScreenAlign;

            ScreenPropertiesPanel.GetItem(7).GetValStr = new Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Getstr_Graphic);
            ScreenPropertiesPanel.GetItem(8).GetValStr = new Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Getstr_Gistogram);
            ScreenPropertiesPanel.GetItem(9).GetValStr = new Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Getstr_Table);

            ScreenPropertiesPanel.GetItem(10).GetValStr = new Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Getstr_RowCount);
            ScreenPropertiesPanel.GetItem(10).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Set_RowCount);

            ScreenPropertiesPanel.GetItem(11).GetValStr = new Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Getstr_ColCount);
            ScreenPropertiesPanel.GetItem(11).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as SELVETIX.Variables.ScreenClass).Set_ColCount);

            ScreenPropertiesPanel.GetItem(13).ItemObject = item.ItemObject;

            return true;
        }

        /// <summary>
        /// Opens the add-data form for analog entries, with screen.AddPen as the callback that
        /// receives the result.
        /// </summary>
        bool AddAnalData(MenuVALMETRA.MenuItemClass item)
        {
            // Аналоговые данные
            SELVETIX.Variables.ScreenClass screen;
            screen = ScreenPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass;
            // A screen of Type 1 may go beyond MaxPenCount up to 239 entries. For example, with
            // MaxPenCount 8, a Type 1 screen holding 20 entries still passes because 20 < 240,
            // while any other type stops at 8.
            if ((screen.Pen.Count < screen.MaxPenCount) || ((screen.Type == 1) && (screen.Pen.Count < 240)))
            {
                // The form is placed 5 pixels left of the chosen item's right edge, level with its
                // top, so it overlaps the menu slightly.
                AddDiskrForm.Location = new Point((item.Rect.Right - 5), item.Rect.Y);
                AddDiskrForm.ShowDialog(new Menu.AddData_Handler(screen.AddPen), false, false, false);

                item.ParentPanel.RedrawIfIntersect(new Rectangle(AddDiskrForm.Location.X, AddDiskrForm.Location.Y, AddDiskrForm.Size.Width, AddDiskrForm.Size.Height));
                return true;
            }
            else
            {
                Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, 1);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }

            return false;
        }

        /// <summary>
        /// Deletes the selected analog entry after confirmation. The confirmation dialog's area is
        /// repainted whether the answer was Yes or No. Any exception makes the method return false.
        /// </summary>
        bool DelAnalData(MenuVALMETRA.MenuItemClass item)
        {
            SELVETIX.Variables.ScreenClass screen;
            // Аналоговые данные
            try
            {
                if (Message.ShowDialog(Constants_Enums.DelDataStrText, Constants_Enums.DelDataStrCaption, 0) == DialogResult.Yes)
                {
                    screen = ScreenPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass;
                    // SelectedIndex is used directly as the position in screen.Pen. This relies on
                    // BeforeRedrawAnalDataListPanel keeping slot j equal to list position j,
                    // including slots held by null entries.
                    screen.RemovePenAt(item.ParentPanel.SelectedIndex);

                    item.ParentPanel.FillHide();             //Ссылка на предыдущий уровень
                }
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as AddAnalData, but for discrete entries. Here the limit is MaxDPenCount, with
        /// no exception for the screen type, and screen.AddDPen is the callback.
        /// </summary>
        bool AddDiskrData(MenuVALMETRA.MenuItemClass item)
        {
            // Дискретные данные
            SELVETIX.Variables.ScreenClass screen;

            screen = ScreenPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass;
            if (screen.DPen.Count < screen.MaxDPenCount)
            {
                AddDiskrForm.Location = new Point((item.Rect.Right - 5), item.Rect.Y);
                AddDiskrForm.ShowDialog(new Menu.AddData_Handler(screen.AddDPen), true, true);

                item.ParentPanel.RedrawIfIntersect(new Rectangle(AddDiskrForm.Location.X, AddDiskrForm.Location.Y, AddDiskrForm.Size.Width, AddDiskrForm.Size.Height));
                return true;
            }
            else
            {
                Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, 1);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
            return false;
        }

        /// <summary>
        /// Discrete counterpart of DelAnalData. SelectedIndex indexes screen.DPen under the same
        /// slot-equals-position rule.
        /// </summary>
        bool DelDiskrData(MenuVALMETRA.MenuItemClass item)
        {
            // Дискретные данные
            SELVETIX.Variables.ScreenClass screen;
            try
            {
                if (Message.ShowDialog(Constants_Enums.DelDataStrText, Constants_Enums.DelDataStrCaption, 0) == DialogResult.Yes)
                {
                    screen = ScreenPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.ScreenClass;
                    screen.RemoveDPenAt(item.ParentPanel.SelectedIndex);

                    item.ParentPanel.FillHide();             //Ссылка на предыдущий уровень
                }
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the screen list panel from Device.Screen before it is drawn. The panel only
        /// allows adding when the device type is not PMT49.
        /// </summary>
        void BeforeRedrawScreenListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            int i;
            MenuVALMETRA.MenuItemClass item;

            // Запретить добавлять экраны в конфигуратор для ПМТ49
            panel.CanAdded = Constants_Enums.DevType != Constants_Enums.DeviceType.PMT49;

            // Hides and unbinds every slot except the last one, which this reset leaves as it is.
            // This way slots left over from a longer earlier list don't stay visible.
            for (i = 0; i < (panel.ItemsCount - 1); i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }

            // Holding SyncRoot keeps any code that locks the same root from changing the list
            // during enumeration. The finally block releases the lock even on the early return
            // below.
            Monitor.Enter(Device.Screen.SyncRoot);
            try
            {
                if (Device.Screen.Count > 0)
                {
                    int j = 0;
                    foreach (SELVETIX.Variables.ScreenClass scr in Device.Screen)
                    {
                        item = panel.GetItem(j);
                        if (item == null)
                        {
                            // When there are more screens than slots, the remaining screens are
                            // simply not listed.
                            return;
                        }
                        item.Name = scr.Name;
                        // Each visible screen opens ScreenPropertiesPanel, and its ItemObject is
                        // what ExecuteScreen, DelScreen and the data handlers read back.
                        item.NextPanel = ScreenPropertiesPanel;
                        item.ItemObject = scr;
                        item.Visible = true;
                        j++;
                    }
                }
            }
            finally
            {
                Monitor.Exit(Device.Screen.SyncRoot);
            }
        }

        /// <summary>
        /// Rebuilds the analog entry list for the screen selected in ScreenListPanel. Any
        /// exception, such as a missing selection or an ItemObject that is not a ScreenClass, is
        /// swallowed, and the panel stays as far as it was reset.
        /// </summary>
        void BeforeRedrawAnalDataListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            // Аналоговые данные
            MenuVALMETRA.MenuItemClass item;
            int i;
            int j;

            try
            {
                SELVETIX.Variables.ScreenClass screen = (SELVETIX.Variables.ScreenClass)ScreenListPanel.SelectedItem.ItemObject;

                for (i = 0; i < (panel.ItemsCount - 1); i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }

                j = 0;

                Monitor.Enter(screen.Pen.SyncRoot);
                try
                {
                    foreach (SELVETIX.Variables.PenClass pen in screen.Pen)
                    {
                        item = panel.GetItem(j);
                        if (item == null)
                        {
                            return;
                        }
                        item.ItemObject = pen;
                        // A null entry still uses up a slot (j grows) but stays hidden. This keeps
                        // slot numbers equal to positions in screen.Pen, which is what DelAnalData
                        // depends on.
                        if (pen != null)
                        {
                            item.Name = pen.Name;
                            item.Visible = true;
                        }
                        j++;
                    }
                }
                finally
                {
                    Monitor.Exit(screen.Pen.SyncRoot);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Discrete counterpart of BeforeRedrawAnalDataListPanel. It works over screen.DPen under
        /// its own SyncRoot, with the same slot rules and the same silent handling of failures.
        /// </summary>
        void BeforeRedrawDiskrDataListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            // Дискретные данные
            MenuVALMETRA.MenuItemClass item;
            int i;
            int j;
            try
            {
                SELVETIX.Variables.ScreenClass screen = (SELVETIX.Variables.ScreenClass)ScreenListPanel.SelectedItem.ItemObject;

                for (i = 0; i < (panel.ItemsCount - 1); i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }

                j = 0;
                Monitor.Enter(screen.DPen.SyncRoot);
                try
                {
                    foreach (SELVETIX.Variables.DPenClass pen in screen.DPen)
                    {
                        item = panel.GetItem(j);
                        if (item == null)
                        {
                            return;
                        }
                        item.ItemObject = pen;
                        if (pen != null)
                        {
                            item.Name = pen.Name;
                            item.Visible = true;
                        }
                        j++;
                    }
                }
                finally
                {
                    Monitor.Exit(screen.DPen.SyncRoot);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides the error list and its label that ExecuteVIPLogs makes visible.
        /// </summary>
        void OnCloseLogMenu()
        {
            SELVETIX.MainForm.MForm.ErrList.Visible = false;
            SELVETIX.MainForm.MForm.ErrListLabel.Visible = false;
        }

        /// <summary>
        /// Opens the error log full width below the status bar and sends menu keys to it. With
        /// ScrXres 800, ScrYres 600 and a 30-pixel status bar, it sits at (1, 31) with size 798 by
        /// 570.
        /// </summary>
        bool ExecuteErrLog(MenuVALMETRA.MenuItemClass item)
        {
            //Журнал ошибок
            try
            {
                SELVETIX.MainForm.MForm.ErrorLog.Location = new Point(1, SELVETIX.MainForm.MForm.StatusBar.Height + 1);
                SELVETIX.MainForm.MForm.ErrorLog.Size = new Size(Constants_Enums.ScrXres - 2, Constants_Enums.ScrYres - SELVETIX.MainForm.MForm.StatusBar.Height);
                SELVETIX.MainForm.MForm.ErrorLog.BringToFront();
                SELVETIX.MainForm.MForm.ModeNameLbl.Text = "Журнал ошибок";
                SELVETIX.MainForm.MForm.ErrorLog.Visible = true;
                SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = SELVETIX.MainForm.MForm.OnErrorLogKeyDown;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same layout and key redirection as ExecuteErrLog, applied to the event log.
        /// </summary>
        bool ExecuteEvntLog(MenuVALMETRA.MenuItemClass item)
        {
            //Журнал событий
            try
            {
                SELVETIX.MainForm.MForm.EventLog.Location = new Point(1, SELVETIX.MainForm.MForm.StatusBar.Height + 1);
                SELVETIX.MainForm.MForm.EventLog.Size = new Size(Constants_Enums.ScrXres - 2, Constants_Enums.ScrYres - SELVETIX.MainForm.MForm.StatusBar.Height);
                SELVETIX.MainForm.MForm.EventLog.BringToFront();
                SELVETIX.MainForm.MForm.ModeNameLbl.Text = "Журнал событий";
                SELVETIX.MainForm.MForm.EventLog.Visible = true;
                SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = SELVETIX.MainForm.MForm.OnEventLogKeyDown;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Callback passed to the copy confirmation dialog in ExecuteCopyLogs. Its only effect is
        /// to raise ReSaveOk.
        /// </summary>
        void ReSave()
        {
            ReSaveOk = true;
        }

        /// <summary>
        /// Copies the Logs folder under StorageDir into a PMT&lt;ZavNumber&gt;_Logs folder on the
        /// USB drive. The copy runs only if the drive exists, the user goes through the
        /// confirmation, and there is room. The finally block redraws the panel on every exit, the
        /// early returns included.
        /// </summary>
        bool ExecuteCopyLogs(MenuVALMETRA.MenuItemClass item)
        {
            //Выгрузка журналов
            try
            {
                if (Directory.Exists(Constants_Enums.USBStorageDir) == false)
                {
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashDiskText, 1, null);
                    return false;
                }
                // ReSaveOk is cleared before the dialog so that only a ReSave call made during
                // this ShowDialog can let the copy continue. The check right after it assumes the
                // callback has run by the time ShowDialog returns.
                ReSaveOk = false;
                Message.ShowDialog(Constants_Enums.USBflashLogsCopyCaption, Constants_Enums.USBflashLogsCopyText, 0, new SELVETIX.MessageForm.sfHandler(ReSave));
                if (ReSaveOk == false)
                    return false;


                DirectoryInfo Source = new DirectoryInfo(Constants_Enums.StorageDir + "\\Logs");
                long sourceSize = Device.DataBase.GetDirSize(Source);
                long freeSpace = StorageCard.GetDiskFreeSpace(Constants_Enums.USBStorageDir).TotalFreeBytes;

                // The source size plus 100000 must be strictly below the free space. For example,
                // a 2,500,000 source against 2,550,000 free gives 2,600,000, which is not below
                // the free space, so the copy is refused.
                if ((sourceSize + 100000) < freeSpace)
                {
                    try
                    {
                        SELVETIX.MainForm.MForm.InfoBox.Show(Constants_Enums.WaitLogsCopyCaption, Constants_Enums.WaitDBCopyText);
                        // Refresh paints the info box at once, because the copy that follows
                        // blocks the UI thread.
                        SELVETIX.MainForm.MForm.InfoBox.Refresh();

                        string destPath = Constants_Enums.USBStorageDir + "\\PMT" + Device.ZavNumber + "_Logs";
                        if (!Directory.Exists(destPath))
                        {
                            Directory.CreateDirectory(destPath);
                        }
                        string SendMsg = "";
                        // A false result from CopyDir still leads to an event being logged, worded
                        // as a partial copy that includes DataBase.LastErrorMsg.
                        if (Device.DataBase.CopyDir(Source, destPath))
                        {
                            SendMsg = "Журналы скопированы ";
                        }
                        else
                        {
                            SendMsg = "Журналы частично скопированы(" + Device.DataBase.LastErrorMsg + ") ";
                        }

                        // The user name is appended only when someone is logged in, so the event
                        // text may end with a trailing space.
                        if (SELVETIX.MainForm.MForm.AccessC.CurrentUser != null)
                        {
                            SendMsg += "пользователем " + SELVETIX.MainForm.MForm.AccessC.CurrentUser.Name;
                        }
                        Device.SendEvent(SendMsg);
                    }
                    catch (Exception e)
                    {
                        // Copy errors are reported here and do not leave the method. Execution
                        // goes on to hide the info box, and the method still returns true.
                        Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.ErrCopyText + " " + e.Message, 1, null);
                    }
                }
                else
                {
                    string sourceSizeStr = sourceSize.ToString();
                    // Shortens the size by dropping its last three digits instead of rounding.
                    // 2500000 becomes "2500 Kb", and 512 stays "512 Byte".
                    if (sourceSizeStr.Length > 3)
                    {
                        sourceSizeStr = sourceSizeStr.Substring(0, sourceSizeStr.Length - 3);
                        sourceSizeStr += " Kb";
                    }
                    else
                    {
                        sourceSizeStr += " Byte";
                    }
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashSpaceText + sourceSizeStr, 1, null);
                }

                SELVETIX.MainForm.MForm.InfoBox.Hide();
                // Lets pending paint messages run so the area behind the hidden info box is
                // repainted.
                Application.DoEvents();
            }
            catch (Exception exc)
            {
                Message.ShowDialog(Constants_Enums.WarningCaption, "Ошибка! " + exc.Message, 1, null);
                return false;
            }
            finally
            {
                item.ParentPanel.Redraw();
            }
            return true;
        }

        /// <summary>
        /// Shows the error list and its label, repainting them at once, then opens the VIP form
        /// next to the chosen item. OnCloseLogMenu hides the list and label again.
        /// </summary>
        bool ExecuteVIPLogs(MenuVALMETRA.MenuItemClass item)
        {
            //Проверка соответствия версий оборудования и ПО
            try
            {
                SELVETIX.MainForm.MForm.ErrList.Visible = true;
                SELVETIX.MainForm.MForm.ErrList.Refresh();
                SELVETIX.MainForm.MForm.ErrListLabel.Visible = true;
                SELVETIX.MainForm.MForm.ErrListLabel.Refresh();

                VIP.Location = new Point((item.Rect.Right - 5), item.Rect.Y);
                VIP.Show();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns OnOff[1] while channel value emulation is on and OnOff[0] while it is off.
        /// </summary>
        string Get_ChEmulStrVal()
        {
            if (Device.ChanValEmul)
                return Constants_Enums.OnOff[1];
            else
                return Constants_Enums.OnOff[0];
        }

        /// <summary>
        /// Binds the first item of the tests panel to Get_ChEmulStrVal, so the emulation state is
        /// read again on each draw. It returns false when the item has no next panel, and then
        /// nothing is bound.
        /// </summary>
        bool ExecuteTests(MenuVALMETRA.MenuItemClass item)
        {
            if (item.NextPanel != null)
            {
                item.NextPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(Get_ChEmulStrVal);
                return true;
            }
            else
                return false;
        }

        bool ExecuteChEmul(MenuVALMETRA.MenuItemClass item)
        {
            //Эмуляция входных значений
            try
            {
                // Sets Device.ChanValEmul to the inverse of MainForm's Device flag. The emulation
                // panel then follows MainForm's Device flag, and the redraw updates the On/Off
                // text.
                Device.ChanValEmul = !(SELVETIX.MainForm.MForm.Device.ChanValEmul);
                SELVETIX.MainForm.MForm.EmulPnl.Visible = SELVETIX.MainForm.MForm.Device.ChanValEmul;
                item.ParentPanel.Redraw();
            }
            catch
            {
                return false;
            }

            return true;
        }

        bool ExecuteRelUstTest(MenuVALMETRA.MenuItemClass item)
        {
            //Реле уставок
            try
            {
                // A failed switch into test mode only shows a warning and redraws the menu. The
                // method still returns true; it returns false only when an exception is thrown.
                if (SELVETIX.MainForm.MForm.Device.SetTestMode() == false)
                {
                    Message.Location = new Point(228, 240);
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoOnePenText, 1, null);
                    Application.DoEvents();

                    menu.ReDraw();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the I/O test tree below the status bar at a fixed 798-pixel width, with a height
        /// of 600 minus the status bar height. The tree is loaded before it is made visible, and
        /// menu keys are then routed to it.
        /// </summary>
        bool ExecuteIOTest(MenuVALMETRA.MenuItemClass item)
        {
            //Тест устройств ввода/вывода
            try
            {
                SELVETIX.MainForm.MForm.PeriferalTestTree.Location = new Point(1, SELVETIX.MainForm.MForm.StatusBar.Height + 1);
                SELVETIX.MainForm.MForm.PeriferalTestTree.Size = new Size(798, (600 - SELVETIX.MainForm.MForm.StatusBar.Height));
                SELVETIX.MainForm.MForm.PeriferalTestTree.BringToFront();
                SELVETIX.MainForm.MForm.ModeNameLbl.Text = "Тест устройств ввода/вывода";
                SELVETIX.MainForm.MForm.PeriferalTestTreeLoad();
                SELVETIX.MainForm.MForm.PeriferalTestTree.Visible = true;
                SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = SELVETIX.MainForm.MForm.OnPeriferalTestTreeKeyDown;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the keyboard test beside the chosen item, then routes menu keys to the test so
        /// they reach it instead of navigating the menu.
        /// </summary>
        bool ExecuteKeybTest(MenuVALMETRA.MenuItemClass item)
        {
            //Тест клавиатуры
            try
            {
                KeyboardTest.Location = new Point((item.Rect.Right - 5), item.Rect.Y);
                KeyboardTest.BringToFront();
                KeyboardTest.ShowTest();

                SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = KeyboardTest.OnMenuKeyDown;

            }
            catch
            {
                return false;
            }

            return true;
        }

        bool ExecuteDIOTest(MenuVALMETRA.MenuItemClass item)
        {
            //Тест дискретных входов/выходов
            try
            {
                // Keys are routed to the discrete I/O test before it is shown, and it is placed at
                // a fixed position.
                SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = DVVTest.OnMenuKeyDown;

                DVVTest.Location = new Point(115, 40);
                DVVTest.BringToFront();
                DVVTest.ShowTest();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the USB drive by writing four known lines to a file in the drive's root, reading
        /// them back and comparing them one by one. The missing-drive, write and read stages each
        /// show their own warning and return false. A mismatch shows an error, yet the method
        /// returns true.
        /// </summary>
        bool ExecuteUSBTest(MenuVALMETRA.MenuItemClass item)
        {
            //Тест USB
            try
            {
                if (!Directory.Exists(Constants_Enums.USBStorageDir))
                {
                    Message.Location = new Point(228, 240);
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashDiskText, 1, null);
                    Application.DoEvents();

                    menu.ReDraw();
                    return false;
                }

                string writeLine0, writeLine1, writeLine2, writeLine3;

                writeLine0 = "Zalvorio MultiScreen";
                writeLine1 = "Это тестовый файл.";
                writeLine2 = "Тестирование USB.";
                writeLine3 = "1234567890";

                StreamWriter usb_u = null;
                FileStream fs;
                try
                {
                    fs = File.Create(Constants_Enums.USBStorageDir + "\\USBtest.rmt");
                    usb_u = new StreamWriter(fs);

                    usb_u.WriteLine(writeLine0);
                    usb_u.WriteLine(writeLine1);
                    usb_u.WriteLine(writeLine2);
                    usb_u.WriteLine(writeLine3);
                }
                catch
                {
                    Message.Location = new Point(228, 240);
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashWriteText, 1, null);
                    Application.DoEvents();

                    menu.ReDraw();
                    return false;
                }
                finally
                {
                    // Flush and Close run on both success and failure, so the lines are on the
                    // drive before the read-back opens the file.
                    if (usb_u != null)
                    {
                        usb_u.Flush();
                        usb_u.Close();
                    }
                }

                string readLine0 = "", readLine1 = "", readLine2 = "", readLine3 = "";

                StreamReader usb_l = null;
                try
                {
                    usb_l = new StreamReader(Constants_Enums.USBStorageDir + "\\USBtest.rmt");
                    readLine0 = usb_l.ReadLine();
                    readLine1 = usb_l.ReadLine();
                    readLine2 = usb_l.ReadLine();
                    // ReadLine returns null past the end of the file, so a file shorter than four
                    // lines shows up below as a mismatch rather than an exception.
                    readLine3 = usb_l.ReadLine();
                }
                catch
                {
                    Message.Location = new Point(228, 240);
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashReadText, 1, null);
                    Application.DoEvents();

                    menu.ReDraw();
                    return false;
                }
                finally
                {
                    if (usb_l != null)
                    {
                        usb_l.Close();
                    }
                }

                if ((writeLine0 == readLine0) && (writeLine1 == readLine1) && (writeLine2 == readLine2) && (writeLine3 == readLine3))
                {
                    Message.Location = new Point(228, 240);
                    Message.ShowDialog(Constants_Enums.OkCaption, Constants_Enums.USBflashTestOkText, 1, null);
                    Application.DoEvents();

                    menu.ReDraw();
                }
                else
                {
                    Message.Location = new Point(228, 240);
                    Message.ShowDialog(Constants_Enums.ErrorCaption, Constants_Enums.NoUSBflashVerifyText, 1, null);
                    Application.DoEvents();

                    menu.ReDraw();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Raises NeedUpdateFlag and does nothing else. It has the same void, no-argument shape as
        /// ReSave.
        /// </summary>
        void NeedUpdate()
        {
            NeedUpdateFlag = true;
        }
        
    }
}
