/*
 * Menu callbacks of a partial RMT_Menu class that fill, edit and clean up the panels for users and
 * their access lists, a main parameter panel, and pens with their setpoints (Ust), trends and
 * data. List panels are refilled in BeforeRedraw handlers: every slot except the last is cleared,
 * then one collection element is written per slot while the collection's SyncRoot is locked.
 * Property panels get getter and setter delegates bound to the selected object, and OnExit
 * handlers save that object only when the panel's Changed flag is set. Add and Del handlers change
 * the collection, save or delete the settings file, and then redraw or hide the affected panels.
 * Objects are reached by walking ParentItem/ParentPanel chains, so each handler depends on how
 * deep in the menu its panel is nested.
 */
using System;
using MenuVALMETRA;
using SELVETIX;
using SELVETIX.Variables;
using System.Xml.Serialization;
using System.Drawing;
using OpenNETCF.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Menu;
using Menu.VirtualKeyboard;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        #region ПОЛЬЗОВАТЕЛИ

        /// <summary>
        /// Saves the user edited in UserPropertiesPanel only if the panel reports Changed. The user
        /// comes from the panel's ParentItem.ItemObject, which BeforeRedrawUserListPanel filled
        /// with a UserClass.
        /// </summary>
        private void OnExitUserPropertiesPanel()//выход из панели параметров пользователя
        {
            if (UserPropertiesPanel.Changed)
            {
                Identify_User_class.UserClass UserTemp = UserPropertiesPanel.ParentItem.ItemObject as Identify_User_class.UserClass;//интерпретация переменной элемента меню ItemObject как объекта пользователя
                if (!UserTemp.SaveSettings())//запись настроек пользователя в файловую систему
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
                    // The warning dialog was drawn over the user list panel, so that parent panel
                    // repaints the area the dialog covered.
                    UserPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Runs from a row of UserPropertiesPanel. item.ParentPanel.ParentItem is the user entry,
        /// and its ParentPanel is the user list. That list's SelectedIndex is also the user's
        /// position in AccessC.User, because BeforeRedrawUserListPanel fills slots in collection
        /// order from 0. Returns true only when a user was removed.
        /// </summary>
        private bool DelUser(MenuItemClass item)//удаление пользователя
        {
            if (Message.ShowDialog(Constants_Enums.DelUserStrText, Constants_Enums.DelUserStrCaption, (byte)MessageForm.Buttons.Yes_No) == DialogResult.Yes)
            {
                // Guards RemoveAt against an empty list. When the answer is "No" or the list is
                // empty, control falls through to the repaint and false.
                if (AccessC.User.Count > 0)//если пользователей хотя бы 1
                {
                    (item.ItemObject as Identify_User_class.UserClass).DeleteSettings();//удаление файла настроек пользователя
                    AccessC.User.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);                   
                    Device.SendEvent(item.ParentPanel.ParentItem.Name + "->Пользователь удалён.");
                    // FillHide is applied to the user list, and the properties panel is hidden
                    // because the user it showed no longer exists.
                    item.ParentPanel.ParentItem.ParentPanel.FillHide();
                    //перерисовываем панель конкретных пользователей
                    item.ParentPanel.Hide();//выкидываем из панели параметров для конкретного пользователя
                    return true;//выходим
                }
            }
            // Reached only when nothing was deleted. Only the area under the dialog is repainted.
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Fills the access-list panel of the user shown in UserPropertiesPanel. The user is three
        /// links up: panel.ParentItem is a row of the properties panel, its ParentPanel is that
        /// panel, and that panel's ParentItem is the user entry whose ItemObject holds the
        /// UserClass.
        /// </summary>
        private void BeforeRedrawUserAccessListPanel(SubMenuPanel panel)//обновление меню перед отписовкой
        {
            int j;
            #region Убиваем все элементы панели
            // The bound ItemsCount - 1 leaves the last slot untouched. For example, with 10 slots,
            // indexes 0..8 are hidden and cleared, and slot 9 keeps its state unless the fill loop
            // below reaches it.
            for (j = 0; j < panel.ItemsCount - 1; j++)
            {
                panel.GetItem(j).Visible = false;
                panel.GetItem(j).ItemObject = null;
            }
            #endregion
            MenuItemClass Menu_temp;
            int i;
            // Holding SyncRoot keeps other code that locks the same object from changing
            // AccessList while it is enumerated. A change during the enumeration would make the
            // foreach fail.
            lock ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as Identify_User_class.UserClass).AccessList.SyncRoot)//на время цикла захватываем элемент синхронизации для безопасности потоков
            {
                if ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as Identify_User_class.UserClass).AccessList.Count > 0)
                {
                    i = 0;
                    foreach (NamesClass Name in (panel.ParentItem.ParentPanel.ParentItem.ItemObject as Identify_User_class.UserClass).AccessList)
                    {
                        // GetItem returns null past the last slot. The loop then stops, so entries
                        // beyond the panel's capacity are not shown.
                        Menu_temp = panel.GetItem(i);
                        if (Menu_temp == null)
                            break;
                        Menu_temp.Name = Name.Name;
                        // ItemObject keeps the NamesClass record so later handlers on this row can
                        // reach it.
                        Menu_temp.ItemObject = Name;
                        Menu_temp.Visible = true;
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the access entry at this panel's selected index from the user bound to
        /// UserPropertiesPanel. Slot order matches AccessList order because of how
        /// BeforeRedrawUserAccessListPanel fills the panel. Returns false only if an exception is
        /// thrown; it returns true even when the user answers "No".
        /// </summary>
        private bool DelUserAccessRecord(MenuItemClass item)//удаление записи в разрешенных элементах для конкретного пользователя
        {
            Identify_User_class.UserClass userTemp;
            try
            {
                if (Message.ShowDialog(Constants_Enums.DelUserAccessText, Constants_Enums.DelUserAccessCaption, (byte)MessageForm.Buttons.Yes_No) == DialogResult.Yes)
                {
                    userTemp = (UserPropertiesPanel.ParentItem.ItemObject as Identify_User_class.UserClass);
                    userTemp.RemoveAccessedElement(item.ParentPanel.SelectedIndex);
                    item.ParentPanel.FillHide();
                }
                // Runs after both answers, because the dialog was drawn over this panel in either
                // case.
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Runs from a chooser panel whose selected index is the element to grant. If the user
        /// already has that element, the chooser is closed with a warning and nothing is added.
        /// Otherwise the element is added, the chooser is closed and the panel beneath is redrawn
        /// to show the new entry.
        /// </summary>
        private bool AddUserAccessRecord(MenuItemClass item)//добавление записи в разрешенных элементах для конкретного пользователя
        {
            Identify_User_class.UserClass u = (UserPropertiesPanel.ParentItem.ItemObject as Identify_User_class.UserClass);
            if (u.AccessGrantedFor(item.ParentPanel.SelectedIndex))//проверяем - есть ли запись уже в базе для данного пользователя
            {
                // Setting the location before ShowDialog makes the rectangle repainted below match
                // where the dialog appeared. The location stays set on the shared Message object
                // for later dialogs that do not set it.
                Message.Location = new Point(228, 240);
                Message.ShowDialog(Constants_Enums.AccessWarningText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK, null);
                item.ParentPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                item.ParentPanel.Hide();
                return false;
            }
            u.AddAccessedElement(item.ParentPanel.SelectedIndex);
            // FillHide closes the chooser, and the parent panel is redrawn in full so the added
            // entry appears.
            item.ParentPanel.FillHide();
            item.ParentPanel.ParentItem.ParentPanel.Redraw();
            return true;
        }      

        /// <summary>
        /// Fills the user list. Only a current user granted AccessGrantedFor(int.MaxValue) may add
        /// users and open every entry; any other user can open only their own entry.
        /// </summary>
        private void BeforeRedrawUserListPanel(SubMenuPanel panel)//обновление списка пользователей перед отрисовкой
        {
            bool isAdmin = AccessC.CurrentUser.AccessGrantedFor(int.MaxValue);
            panel.CanAdded = isAdmin;
            int j;
            // Same clearing pattern as the access list: every slot except the last is hidden and
            // loses its object.
            for (j = 0; j < panel.ItemsCount - 1; j++)
            {
                panel.GetItem(j).Visible = false;
                panel.GetItem(j).ItemObject = null;
            }
            MenuItemClass Menu_temp;
            int i;
            lock (AccessC.User.SyncRoot)
            {
                if (AccessC.User.Count > 0)
                {
                    i = 0;
                    foreach (Identify_User_class.UserClass user in AccessC.User)
                    {
                        Menu_temp = panel.GetItem(i);
                        if (Menu_temp == null)
                            break;
                        Menu_temp.Name = user.Name;
                        Menu_temp.ItemObject = user;
                        // Choosing a row opens UserPropertiesPanel, and ExecuteUser then binds
                        // that panel's rows to the user stored in ItemObject.
                        Menu_temp.NextPanel = UserPropertiesPanel;
                        Menu_temp.Visible = true;
                        // AccessC.CurrentUser == user compares references, so a non-admin's own
                        // entry is the only active row.
                        Menu_temp.Active = AccessC.CurrentUser.AccessGrantedFor(int.MaxValue) || AccessC.CurrentUser == user;
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Binds rows of UserPropertiesPanel to the selected user. Row 0 shows the name and uses
        /// SetUserName as its setter. Row 1 shows the password and writes it straight through
        /// user.Set_Password. Row 3 gets the user object that DelUser reads back from
        /// item.ItemObject. Row 2 is not changed here.
        /// </summary>
        private bool ExecuteUser(MenuItemClass item)//заполнение панели параметров выбранного пользователя
        {
            Identify_User_class.UserClass user = item.ItemObject as Identify_User_class.UserClass;
            UserPropertiesPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(user.Get_Name);
            // The name goes through SetUserName instead of user.Set_Name so that duplicate names
            // are rejected before they are stored.
            UserPropertiesPanel.GetItem(0).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetUserName);
            UserPropertiesPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(user.Getstr_Pass);
            UserPropertiesPanel.GetItem(1).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(user.Set_Password);
            UserPropertiesPanel.GetItem(3).ItemObject = item.ItemObject;
            return true;
        }

        /// <summary>
        /// Renames the user bound to UserPropertiesPanel unless another user already has the new
        /// name. On a clash, a warning is shown and the name stays unchanged.
        /// </summary>
        private void SetUserName(string Name)//смена имени пользователя с проверкой уникальности
        {
            MenuItemClass selected = UserPropertiesPanel.SelectedItem;
            Identify_User_class.UserClass user = selected.ParentPanel.ParentItem.ItemObject as Identify_User_class.UserClass;
            foreach (Identify_User_class.UserClass other in AccessC.User)
            {
                // other != user skips the edited user, so re-entering the current name is
                // accepted. With users "A" and "B", renaming B to "A" is refused, while renaming B
                // to "B" goes through. Names are compared with string ==, which is case-sensitive.
                if (other != user && other.Name == Name)
                {
                    Message.ShowDialog(Constants_Enums.UnicNameText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
                    UserPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                    return;
                }
            }
            user.Set_Name(Name);
        }

        #endregion

        /// <summary>
        /// Sets which rows of this parameter panel are active and visible. Activity comes from the
        /// current user's access codes: rows 0–2 need 3; row 3 needs 8, 9 or 10; row 4 needs 4;
        /// rows 5–6 need 5; row 7 needs 6. Row 8 is always shown, and rows 9–16 are shown only with
        /// 7. Visibility of rows 0–2 is then set from the connected peripherals, whoever is logged
        /// in. With no current user, the Active flags keep their previous values.
        /// </summary>
        private void BeforeRedrawGMPanel(SubMenuPanel panel)
        {
            if (AccessC.CurrentUser != null)
            {
                panel.GetItem(0).Active = AccessC.CurrentUser.AccessGrantedFor(3);
                panel.GetItem(1).Active = AccessC.CurrentUser.AccessGrantedFor(3);
                panel.GetItem(2).Active = AccessC.CurrentUser.AccessGrantedFor(3);
                panel.GetItem(3).Active = AccessC.CurrentUser.AccessGrantedFor(8) || AccessC.CurrentUser.AccessGrantedFor(9) || AccessC.CurrentUser.AccessGrantedFor(10);
                panel.GetItem(4).Active = AccessC.CurrentUser.AccessGrantedFor(4);
                panel.GetItem(5).Active = AccessC.CurrentUser.AccessGrantedFor(5);
                panel.GetItem(6).Active = AccessC.CurrentUser.AccessGrantedFor(5);
                panel.GetItem(7).Active = AccessC.CurrentUser.AccessGrantedFor(6);
                panel.GetItem(8).Visible = true;
                bool extraVisible = AccessC.CurrentUser.AccessGrantedFor(7);
                // j runs from 9 to 16 inclusive, which covers eight rows that share one visibility
                // flag.
                for (int j = 9; j < 17; j++)
                    panel.GetItem(j).Visible = extraVisible;
            }

            // Row 0 is shown if any channel of any peripheral has Type 2. The break leaves only
            // the inner loop; later peripherals are still scanned, but the result cannot change.
            panel.GetItem(0).Visible = false;
            foreach (PeriferalsClass periferal in Device.Periferals)
            {
                foreach (PeriferalsClass.Channal_class channal in periferal.Channal)
                {
                    if (channal.Type == 2)
                    {
                        panel.GetItem(0).Visible = true;
                        break;
                    }
                }
            }

            panel.GetItem(1).Visible = false;
            foreach (PeriferalsClass periferal in Device.Periferals)
            {
                foreach (PeriferalsClass.Channal_class channal in periferal.Channal)
                {
                    // Row 1 counts a Type 3 channel only on a peripheral whose Type is not 79. A
                    // Type 3 channel on a type 79 peripheral therefore shows row 2 but not row 1.
                    if (channal.Type == 3 && periferal.Type != 79)
                    {
                        panel.GetItem(1).Visible = true;
                        break;
                    }
                }
            }

            panel.GetItem(2).Visible = false;
            foreach (PeriferalsClass periferal in Device.Periferals)
            {
                if (periferal.Type == 79)
                {
                    panel.GetItem(2).Visible = true;
                    break;
                }
            }
        }

        #region ПЕРЬЯ

        /// <summary>
        /// Binds the properties panel to whichever pen is selected in PenListPanel and titles it
        /// with that pen's name. OnExitPenPropertiesPanel later saves the object of this
        /// ParentItem.
        /// </summary>
        private void BeforeRedrawPenPropertiesPanel(SubMenuPanel panel)
        {
            panel.ParentItem = PenListPanel.SelectedItem;
            panel.Name = "Перо: " + panel.ParentItem.Name;
        }

        /// <summary>
        /// Saves the pen through SaveSettings(false) only when the panel reports Changed. On
        /// failure, the pen list beneath is repainted over the warning.
        /// </summary>
        private void OnExitPenPropertiesPanel()//выход из панели параметров пера
        {
            if (PenPropertiesPanel.Changed)
            {
                PenClass pen = PenPropertiesPanel.ParentItem.ItemObject as PenClass;
                if (!pen.SaveSettings(false))
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
                    PenPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Renames the setpoint bound to UstPropertiesPanel unless another setpoint of the same pen
        /// already uses the name. The check covers only ust.ParentPen.Ust, so two pens may have
        /// setpoints with equal names.
        /// </summary>
        private void SetUstName(string Name)//смена имени уставки с проверкой уникальности
        {
            MenuItemClass selected = UstPropertiesPanel.SelectedItem;
            PenClass.UstClass ust = selected.ParentPanel.ParentItem.ItemObject as PenClass.UstClass;
            foreach (PenClass.UstClass other in ust.ParentPen.Ust)
            {
                if (other != ust && other.Name == Name)
                {
                    Message.ShowDialog(Constants_Enums.UnicNameText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
                    PenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                    return;
                }
            }
            // DBName is read before Set_Name, so DataBase.Update receives the value from before
            // the rename together with the renamed setpoint.
            string oldDBName = ust.DBName;
            ust.Set_Name(Name);
            Device.DataBase.Update(ust, oldDBName);
        }

        /// <summary>
        /// Binds UstPropertiesPanel to the setpoint selected in UstListPanel. Rows 0, 1, 2 and 6
        /// take values typed on the virtual keyboard. Rows 3–5 pick from lists whose choices come
        /// from the paired ItemObjectCollection. Row 7 carries the setpoint itself for DelUst.
        /// </summary>
        private void BeforeRedrawUstPropertiesPanel(SubMenuPanel panel)
        {
            panel.ParentItem = UstListPanel.SelectedItem;
            panel.Name = "Уставка: " + panel.ParentItem.Name;
            PenClass.UstClass ust = panel.ParentItem.ItemObject as PenClass.UstClass;
            panel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(ust.Get_Name);
            // The name row goes through SetUstName so that uniqueness and the database update
            // happen together.
            panel.GetItem(0).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetUstName);
            panel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(ust.Getstr_Value);
            panel.GetItem(1).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(ust.Set_Value);
            panel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(ust.Getstr_Gister);
            panel.GetItem(2).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(ust.Set_Gister);
            panel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(ust.Getstr_Type);
            panel.GetItem(3).ItemObject = new Menu_SetListVal_Handler(ust.Set_Type);
            panel.GetItem(3).ItemObjectCollection = Constants_Enums.UstType;
            panel.GetItem(4).GetValStr = new Menu_GetStrVal_Handler(ust.Getstr_Cost);
            panel.GetItem(4).ItemObject = new Menu_SetListVal_Handler(ust.Set_Cost);
            panel.GetItem(4).ItemObjectCollection = Constants_Enums.UstCostType;
            panel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler(ust.Getstr_Major);
            panel.GetItem(5).ItemObject = new Menu_SetListVal_Handler(ust.Set_Major);
            panel.GetItem(5).ItemObjectCollection = Constants_Enums.MajorType;
            panel.GetItem(6).GetValStr = new Menu_GetStrVal_Handler(ust.Getstr_TimeOut);
            panel.GetItem(6).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(ust.Set_TimeOut);
            panel.GetItem(7).ItemObject = panel.ParentItem.ItemObject;
        }

        /// <summary>
        /// Saves the setpoint only if a row of its panel changed. On failure, the list panel
        /// beneath is repainted over the warning.
        /// </summary>
        private void OnExitUstPropertiesPanel()//выход из панели параметров уставки
        {
            if (UstPropertiesPanel.Changed)
            {
                PenClass.UstClass ust = UstPropertiesPanel.ParentItem.ItemObject as PenClass.UstClass;
                if (!ust.SaveSettings())
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
                    UstPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Same rename flow as SetUstName, applied to trends: uniqueness is checked within the
        /// parent pen, and DataBase.Update gets the old DBName.
        /// </summary>
        private void SetTrdName(string Name)//смена имени тренда с проверкой уникальности
        {
            MenuItemClass selected = TrdPropertiesPanel.SelectedItem;
            PenClass.TrendClass trend = selected.ParentPanel.ParentItem.ItemObject as PenClass.TrendClass;
            foreach (PenClass.TrendClass other in trend.ParentPen.Trend)
            {
                if (other != trend && other.Name == Name)
                {
                    Message.ShowDialog(Constants_Enums.UnicNameText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
                    PenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                    return;
                }
            }
            string oldDBName = trend.DBName;
            trend.Set_Name(Name);
            Device.DataBase.Update(trend, oldDBName);
        }

        /// <summary>
        /// Binds TrdPropertiesPanel to the trend selected in TrdListPanel. Rows 0, 1 and 3 take
        /// keyboard input, row 2 picks from Constants_Enums.TrendType, and row 4 carries the trend
        /// for DelTrd.
        /// </summary>
        private void BeforeRedrawTrdPropertiesPanel(SubMenuPanel panel)
        {
            panel.ParentItem = TrdListPanel.SelectedItem;
            panel.Name = "Тренд: " + panel.ParentItem.Name;
            PenClass.TrendClass trend = panel.ParentItem.ItemObject as PenClass.TrendClass;
            panel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(trend.Get_Name);
            panel.GetItem(0).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetTrdName);
            panel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(trend.Getstr_Value);
            panel.GetItem(1).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(trend.Set_Value);
            panel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(trend.Getstr_Type);
            panel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(trend.Set_Type);
            panel.GetItem(2).ItemObjectCollection = Constants_Enums.TrendType;
            panel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(trend.Getstr_TimeTrend);
            panel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(trend.Set_TimeTrend);
            panel.GetItem(4).ItemObject = panel.ParentItem.ItemObject;
        }

        /// <summary>
        /// Saves the trend only when TrdPropertiesPanel reports Changed, and warns if the save
        /// fails.
        /// </summary>
        private void OnExitTrdPropertiesPanel()//выход из панели параметров тренда
        {
            if (TrdPropertiesPanel.Changed)
            {
                PenClass.TrendClass trend = TrdPropertiesPanel.ParentItem.ItemObject as PenClass.TrendClass;
                if (!trend.SaveSettings())
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
                    TrdPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// The pen is four links up: the setpoint list panel, its parent row in the pen properties
        /// panel, that panel, and its ParentItem, the pen entry. A new setpoint with an empty name
        /// is added only while the count is below MaxUstCount. With a limit of 8, a pen holding 7
        /// setpoints gets an eighth, and one holding 8 gets the limit warning instead.
        /// </summary>
        private bool AddUst(MenuItemClass item)//добавление уставки
        {
            PenClass pen = item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass;
            if (pen.Ust.Count < pen.MaxUstCount)
            {
                pen.AddUst("");
                ((PenClass.UstClass)pen.Ust[pen.Ust.Count - 1]).SaveSettings();
                // After the add, the list panel redraws and its BeforeRedraw handler adds a row
                // for the new entry.
                item.ParentPanel.Redraw();
                return true;
            }
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Adding setpoints is disabled when the device type is PMT49. Apart from that, this
        /// follows the same clear-and-fill pattern as the user list, with rows leading to
        /// UstPropertiesPanel.
        /// </summary>
        private void BeforeRedrawUstListPanel(SubMenuPanel panel)
        {
            panel.CanAdded = true;
            if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                panel.CanAdded = false;
            int j;
            for (j = 0; j < panel.ItemsCount - 1; j++)
            {
                panel.GetItem(j).Visible = false;
                panel.GetItem(j).ItemObject = null;
            }
            MenuItemClass Menu_temp;
            int i;
            PenClass pen = panel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass;
            // Locks the pen's Ust collection for the whole fill so that rows and list entries stay
            // in the same order. DelUst relies on that order.
            lock (pen.Ust.SyncRoot)
            {
                if (pen.Ust.Count > 0)
                {
                    i = 0;
                    foreach (PenClass.UstClass ust in pen.Ust)
                    {
                        Menu_temp = panel.GetItem(i);
                        if (Menu_temp == null)
                            break;
                        Menu_temp.Name = ust.Name;
                        Menu_temp.NextPanel = UstPropertiesPanel;
                        Menu_temp.ItemObject = ust;
                        Menu_temp.Visible = true;
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as AddUst, applied to trends and limited by MaxTrendCount.
        /// </summary>
        private bool AddTrd(MenuItemClass item)//добавление тренда
        {
            PenClass pen = item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass;
            if (pen.Trend.Count < pen.MaxTrendCount)
            {
                pen.AddTrend("");
                ((PenClass.TrendClass)pen.Trend[pen.Trend.Count - 1]).SaveSettings();
                item.ParentPanel.Redraw();
                return true;
            }
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Unlike the setpoint list, adding is always allowed here. Rows lead to
        /// TrdPropertiesPanel.
        /// </summary>
        private void BeforeRedrawTrdListPanel(SubMenuPanel panel)
        {
            panel.CanAdded = true;
            int j;
            for (j = 0; j < panel.ItemsCount - 1; j++)
            {
                panel.GetItem(j).Visible = false;
                panel.GetItem(j).ItemObject = null;
            }
            MenuItemClass Menu_temp;
            int i;
            PenClass pen = panel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass;
            lock (pen.Trend.SyncRoot)
            {
                if (pen.Trend.Count > 0)
                {
                    i = 0;
                    foreach (PenClass.TrendClass trend in pen.Trend)
                    {
                        Menu_temp = panel.GetItem(i);
                        if (Menu_temp == null)
                            break;
                        Menu_temp.Name = trend.Name;
                        Menu_temp.NextPanel = TrdPropertiesPanel;
                        Menu_temp.ItemObject = trend;
                        Menu_temp.Visible = true;
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Runs from a row of UstPropertiesPanel. The &amp;&amp; only reads the pen's count after a
        /// "Yes", and the pen is reached five links up through the list and pen properties panels.
        /// The setpoint is marked Deleted, its settings file is removed, and it is taken out of the
        /// list at the list panel's selected index, which matches its position in Ust because of
        /// the fill order.
        /// </summary>
        private bool DelUst(MenuItemClass item)//удаление уставки
        {
            if (Message.ShowDialog(Constants_Enums.DelUstStrText, Constants_Enums.DelUstStrCaption, (byte)MessageForm.Buttons.Yes_No) == DialogResult.Yes
                && (item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass).Ust.Count > 0)
            {
                PenClass.UstClass ust = item.ItemObject as PenClass.UstClass;
                ust.Deleted = true;
                ust.DeleteSettings();
                ust.ParentPen.Ust.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
                Device.SendEvent(ust.ParentPen.Name + "." + ust.Name + "->Уставка удалена.");
                // FillHide is applied to the setpoint list and the properties panel is closed.
                // Then the pen properties panel, two levels up, is redrawn.
                item.ParentPanel.ParentItem.ParentPanel.FillHide();
                item.ParentPanel.Hide();
                item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.Redraw();
                return true;
            }
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Same sequence as DelUst for a trend. The index comes from the trend list panel's
        /// selection, matching the order used by BeforeRedrawTrdListPanel.
        /// </summary>
        private bool DelTrd(MenuItemClass item)//удаление тренда
        {
            if (Message.ShowDialog(Constants_Enums.DelTrendStrText, Constants_Enums.DelTrendStrCaption, (byte)MessageForm.Buttons.Yes_No) == DialogResult.Yes
                && (item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass).Trend.Count > 0)
            {
                PenClass.TrendClass trend = item.ItemObject as PenClass.TrendClass;
                trend.Deleted = true;
                trend.DeleteSettings();
                trend.ParentPen.Trend.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
                Device.SendEvent(trend.ParentPen.Name + "." + trend.Name + "->Тренд удален.");
                item.ParentPanel.ParentItem.ParentPanel.FillHide();
                item.ParentPanel.Hide();
                item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.Redraw();
                return true;
            }
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Opens the add-data dialog for the pen shown in PenPropertiesPanel, but only while the
        /// pen's data count is below MaxDataCount. Returns true once the dialog has been shown,
        /// without regard to what the user chose in it.
        /// </summary>
        private bool AddPenData(MenuItemClass item)//добавление данных пера
        {
            PenClass pen = PenPropertiesPanel.ParentItem.ItemObject as PenClass;
            if (pen.Data.Count < pen.MaxDataCount)
            {
                // The form is placed 5 px left of the row's right edge, level with the row's top.
                // For a row whose Right is 300 and Y is 80, it appears at (295, 80).
                AddDataForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                AddDataForm.ShowDialog(pen);
                // Repaints the panel only where the form covered it, using the form's final
                // location and size.
                item.ParentPanel.RedrawIfIntersect(new Rectangle(AddDataForm.Location.X, AddDataForm.Location.Y, AddDataForm.Size.Width, AddDataForm.Size.Height));
                return true;
            }
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, (byte)MessageForm.Buttons.OK);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        #endregion
    }
}
