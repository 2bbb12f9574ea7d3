/*
 * Drives the device's on-screen menu. Before-redraw handlers fill panels from shared collections
 * (users, screens, peripheral channels, data pens) and set which items are enabled for the current
 * user. Execute handlers open modal forms (virtual keyboard, time and date pickers, message boxes)
 * next to the chosen item. The chosen value goes back through a delegate stored in the item's
 * ItemObject. The relay and analog-output property panels take their ParentItem from the list
 * panel's selected item in their before-redraw handler, and their add, delete, formula and on-exit
 * handlers all read the channel from that ParentItem. So those handlers expect the panel to have
 * been redrawn for the current selection first. Leaving the menu can save an edited project, then
 * either returns to the live screen or opens the archive search window.
 */
using System;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        /// <summary>
        /// Root of the menu tree; its BaseNode is hidden when the menu is left and redrawn after
        /// the no-reports warning.
        /// </summary>
        public MenuVALMETRA.MainMenu menu;
        /// <summary>
        /// Reassigned each time ExecuteListPar builds a choice list, so it only refers to the most
        /// recently created list panel.
        /// </summary>
        private MenuVALMETRA.SubMenuPanel ListPanel;

         /// <summary>
         /// Its SelectedIndex is used directly as an index into AccessC.User by SetPassword, so its
         /// items must stay in the same order as the user collection, as BeforeRedrawAccessPanel
         /// fills them.
         /// </summary>
         MenuVALMETRA.SubMenuPanel AccessPanel;
         MenuVALMETRA.SubMenuPanel ScreensPanel;
         MenuVALMETRA.SubMenuPanel DataTypePanel;

         /// <summary>
         /// Shared by every relay channel: ExecuteRelay rebinds items 1 to 3 to whichever channel
         /// was picked in RelayListPanel.
         /// </summary>
         MenuVALMETRA.SubMenuPanel RelayPropertiesPanel;
         MenuVALMETRA.SubMenuPanel RelayListPanel;

         /// <summary>
         /// Shared by every analog-output channel listed in PVIListPanel, bound through ParentItem
         /// on each redraw.
         /// </summary>
         MenuVALMETRA.SubMenuPanel PVIPropertiesPanel;
         MenuVALMETRA.SubMenuPanel PVIListPanel;

         MenuVALMETRA.SubMenuPanel PIDListPanel;
         MenuVALMETRA.SubMenuPanel PIDPropertiesPanel;

         MenuVALMETRA.SubMenuPanel ChanPropertiesPanel;
         MenuVALMETRA.SubMenuPanel ChanListPanel;

         MenuVALMETRA.SubMenuPanel PerifPropertiesPanel;
         MenuVALMETRA.SubMenuPanel PerifListPanel;

         MenuVALMETRA.SubMenuPanel SettingsPanel;
         MenuVALMETRA.SubMenuPanel EthernetPanel;

         MenuVALMETRA.SubMenuPanel UserPropertiesPanel;
         MenuVALMETRA.SubMenuPanel UserListPanel;

         public MenuVALMETRA.SubMenuPanel PenPropertiesPanel;
         MenuVALMETRA.SubMenuPanel RazmSelectPanel;
         MenuVALMETRA.SubMenuPanel UstListPanel;
         MenuVALMETRA.SubMenuPanel TrdListPanel;
         MenuVALMETRA.SubMenuPanel UstPropertiesPanel;
         MenuVALMETRA.SubMenuPanel TrdPropertiesPanel;

         MenuVALMETRA.SubMenuPanel PenListPanel;

         MenuVALMETRA.SubMenuPanel EventPropertiesPanel;
         MenuVALMETRA.SubMenuPanel EventListPanel;

         MenuVALMETRA.SubMenuPanel ReportPropertiesPanel;
         MenuVALMETRA.SubMenuPanel ReportListPanel;

         MenuVALMETRA.SubMenuPanel ScreenPropertiesPanel;
         MenuVALMETRA.SubMenuPanel GraphikPropertiesPanel;
         MenuVALMETRA.SubMenuPanel GistPropertiesPanel;
         MenuVALMETRA.SubMenuPanel TablePropertiesPanel;
         MenuVALMETRA.SubMenuPanel ScreenListPanel;

        bool ReSaveOk;
        bool NeedUpdateFlag;
        
        #region BeforeRedraw & BeforeEscape handlers
        /// <summary>
        /// Enables main-menu nodes from the current user's access rights. With nobody logged in,
        /// every controlled node is disabled and CopyReports is hidden. ViewData is enabled for any
        /// logged-in user regardless of rights.
        /// </summary>
        void BeforeRedrawMainPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            if(AccessC.CurrentUser != null)
            {
                if(AccessC.CurrentUser.AccessGrantedFor(SELVETIX.Variables.UserAccessType.ModifyDevSettigns))
                     panel.GetItem((int)SELVETIX.Variables.MainMenuNode.Setup).Active = true;
                else panel.GetItem((int)SELVETIX.Variables.MainMenuNode.Setup).Active = false;

                panel.GetItem((int)SELVETIX.Variables.MainMenuNode.ViewData).Active = true;
                if (AccessC.CurrentUser.AccessGrantedFor(SELVETIX.Variables.UserAccessType.ModifyArchiveSettings))
                    panel.GetItem((int)SELVETIX.Variables.MainMenuNode.ArchiveSettings).Active = true;
                else panel.GetItem((int)SELVETIX.Variables.MainMenuNode.ArchiveSettings).Active = false;

                if (AccessC.CurrentUser.AccessGrantedFor(SELVETIX.Variables.UserAccessType.ModifyTimeSettigns))
                    panel.GetItem((int)SELVETIX.Variables.MainMenuNode.TimeSettings).Active = true;
                else panel.GetItem((int)SELVETIX.Variables.MainMenuNode.TimeSettings).Active = false;

                // Toggles the fourth entry (index 3) of the ArchiveSettings submenu, so the
                // ArchiveSettings item must already have its NextPanel built when this runs.
                if(AccessC.CurrentUser.Supervizored)
                    panel.GetItem((int)SELVETIX.Variables.MainMenuNode.ArchiveSettings).NextPanel.GetItem(3).Visible = true;
                else panel.GetItem((int)SELVETIX.Variables.MainMenuNode.ArchiveSettings).NextPanel.GetItem(3).Visible = false;

                if(AccessC.CurrentUser.AccessGrantedFor(SELVETIX.Variables.UserAccessType.CopyReportsOnDrive))
                    panel.GetItem((int)SELVETIX.Variables.MainMenuNode.CopyReports).Visible = true;
                else panel.GetItem((int)SELVETIX.Variables.MainMenuNode.CopyReports).Visible = false;
            }
            else{
                // No current user: leave only nodes not listed here usable, so the menu offers
                // nothing that needs rights until a password is accepted.
                panel.GetItem((int)SELVETIX.Variables.MainMenuNode.Setup).Active = false;
                panel.GetItem((int)SELVETIX.Variables.MainMenuNode.ViewData).Active = false;
                panel.GetItem((int)SELVETIX.Variables.MainMenuNode.ArchiveSettings).Active = false;
                panel.GetItem((int)SELVETIX.Variables.MainMenuNode.TimeSettings).Active = false;
                panel.GetItem((int)SELVETIX.Variables.MainMenuNode.CopyReports).Visible = false;
            }
        }

        /// <summary>
        /// Runs when the user escapes from the main menu. Escape is refused with a warning while no
        /// screen exists. In edit mode, answering No cancels the escape and keeps the menu open.
        /// </summary>
        void BeforeEscapeFrom()
        {
            if (Device.SelectedScreen() == null)
            {
                // Fixed screen position used for every informational message box in this class.
                Message.Location = new System.Drawing.Point(228, 240);
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.NoOneScreenText, SELVETIX.MessageForm.MessageButtons.OK, null);
                return;
            }
           
            if(Device.EditMode)
            {
                if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.EditEndKonfText, SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.MessageForm.MessageButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WaitKonfigSaveCaption, SELVETIX.Variables.Constants_Enums.WaitKonfigSaveText);
                    // Refresh forces the wait box to paint before the blocking save starts;
                    // without it the box could stay blank until the save ends.
                    SELVETIX.MainForm.MForm.InfoBox.Refresh();
                    // Saves under NewPrjName, then the database is re-initialised for
                    // Device.PrjName at the current device time, and only after both steps is edit
                    // mode cleared.
                    Device.SaveProject(NewPrjName, true, false);
                    Device.DataBase.Initiate(Device.PrjName, Device.Now_Time, Device);
                    Device.EditMode = false;
                    SELVETIX.MainForm.MForm.InfoBox.Hide();
                    SELVETIX.MainForm.MForm.InfoBox.Refresh();
                    // Lets queued paint messages run so the areas under the hidden info box are
                    // repainted before the menu is hidden.
                    System.Windows.Forms.Application.DoEvents();
                }
                else return;
            }
            menu.BaseNode.FillHide();

            // Goes straight back to the live screen when data comes from the source, when the
            // selected screen has no graph, or when its type ranks after Diskret. Otherwise the
            // archive search window takes over.
            if(Device.TypeOfScreenData == SELVETIX.Variables.TypeOfScreenData.Source || Device.SelectedScreen().Graphic.Visible == (Int16)SELVETIX.GraphType.NoGraph || Device.SelectedScreen().Type > SELVETIX.Variables.ScreenClass.VarType.Diskret)
            {
                Device.KeyWasPressed();
                Device.ShowScreen();
                // Leaving to the live screen logs the user out by setting the ID to -1; the
                // archive branch keeps the user and menu mode.
                AccessC.CurrentUserID = -1;
                SELVETIX.MainForm.MForm.MenuMode = false;
            }
            else
            {
                ArhivFindWindow.Show(true);
                // Menu keys are rerouted to the archive window, which from here on receives
                // keyboard input instead of the menu.
                SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = new SELVETIX.OnKeyPressed(ArhivFindWindow.OnMenuKeyDown);
            }
        }

        
        #endregion

       
        #region Execute handlers
        /// <summary>
        /// Edits a value with the virtual keyboard, prefilled with the item's current text and
        /// limited by its type and MinVal/MaxVal. The entered string goes to the Set_Val_Handler
        /// stored in ItemObject. Items without ItemObject or GetValStr do nothing and still return
        /// true.
        /// </summary>
        bool ExecuteDevicePar(MenuVALMETRA.MenuItemClass item)
        {
            if(item.ItemObject != null && item.GetValStr != null)
            {
                try
                {
                    Keyboard.Location = new System.Drawing.Point(item.Rect.Right - 5, item.Rect.Y);
                    // The "as" cast passes null if ItemObject holds some other delegate type.
                    Keyboard.ShowDialog(item.Name, item.GetValStr(), item.ItemType, item.MinVal, item.MaxVal, item.ItemObject as Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler);
                }
                catch(Exception e)
                {
                      Message.ShowDialog(e.Message, SELVETIX.Variables.Constants_Enums.ErrorCaption, SELVETIX.MessageForm.MessageButtons.OK);
                      return false;
                }
                finally
                {
                    // Runs on success and on error, repainting only the panel area the keyboard
                    // covered.
                    item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Keyboard.Location.X,Keyboard.Location.Y, Keyboard.Size.Width, Keyboard.Size.Height));
                }

            }
            return true;
        }

        /// <summary>
        /// Opens a choice list for an item. The first call builds a paging submenu from
        /// ItemObjectCollection; later calls reuse the existing NextPanel. In every case the entry
        /// whose name equals the current value string is then highlighted. Returns false when the
        /// item has no GetValStr, or has no collection to build from.
        /// </summary>
        bool ExecuteListPar(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                if(item.ItemObject != null)
                {
                     if(item.GetValStr != null)//устанавливаем  текущую позицию выбора
                    {
                        if(item.NextPanel == null)//создаем SubMenuPanel для листа и заполняем его
                        {
                            // CreateNextPanel must attach the new panel to the item as NextPanel,
                            // because the selection step below reads item.NextPanel rather than
                            // ListPanel.
                            ListPanel =  item.CreateNextPanel(item.Name);
                            ListPanel.Position = MenuVALMETRA.SubMenuPositionEnum.Paging;
                        
                            if(item.ItemObjectCollection != null)
                            {
                                foreach(string str in item.ItemObjectCollection)
                                {
                                    MenuVALMETRA.MenuItemClass newItem = ListPanel.AddItem(str);
                                    // Every choice executes ExecuteListPunkt, which writes the
                                    // picked index back through the owning item's handler.
                                    newItem.ExecuteItem = ExecuteListPunkt;
                                }
                            }
                            else return false;
                        }
                        // The value string must match an entry name exactly for the current choice
                        // to be highlighted.
                        item.NextPanel.SelectItemByName(item.GetValStr());
                    }
                    else return false;
                }
            }
            catch(Exception e)
            {
                Message.ShowDialog(e.Message, SELVETIX.Variables.Constants_Enums.ErrorCaption, SELVETIX.MessageForm.MessageButtons.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies a choice from a list built by ExecuteListPar. The owning item is reached through
        /// ParentPanel.ParentItem, and its Menu_SetListVal_Handler gets the chosen position. The
        /// list closes in finally, even after an error. Always returns true.
        /// </summary>
        bool ExecuteListPunkt(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                Menu_SetListVal_Handler handler = item.ParentPanel.ParentItem.ItemObject as Menu_SetListVal_Handler;
                if(handler != null) {
                  // The position is passed as a byte, so only the low eight bits arrive; index 257
                  // would reach the handler as 1.
                  handler((byte)item.ParentPanel.SelectedIndex); 
                }
            }
            catch(Exception e)
            {
                Message.ShowDialog(e.Message, SELVETIX.Variables.Constants_Enums.ErrorCaption, SELVETIX.MessageForm.MessageButtons.OK);
            }
            finally
            {
                item.ParentPanel.Hide();
            }
            return true;
        }

        /// <summary>
        /// Needs both delegates: ItemObject1 supplies the current time and ItemObject receives the
        /// new one. MinVal and MaxVal are truncated to int as limits. Any exception is swallowed
        /// and reported only as false.
        /// </summary>
        bool ExecuteTimePar(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                if(item.ItemObject != null && item.ItemObject1 != null)
                {
                    TimeSelForm.Location = new System.Drawing.Point(item.Rect.Right - 5, item.Rect.Y);
                    TimeSelForm.ShowDialog(item.Name, item.ItemObject1 as Menu.TimeSForm.Get_Val_Handler, item.ItemObject as Menu.TimeSForm.Set_Val_Handler, (int)item.MinVal, (int)item.MaxVal);
                    item.ParentPanel.Redraw();
                }
            }
            catch { return false; }
            return true;
        }

        bool ExecuteDateTimePar(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                // The date-time form takes no delegates here and does its own reading and writing;
                // this handler only positions it and repaints afterwards.
                DateTimeSelForm.Location = new System.Drawing.Point(item.Rect.Right - 5, item.Rect.Y);
                DateTimeSelForm.ShowDialog();
                // Processes pending messages so the area under the closed form is repainted before
                // the panel redraw.
                System.Windows.Forms.Application.DoEvents();
                item.ParentPanel.Redraw();
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Asks for the password of the user highlighted in AccessPanel; the masked keyboard result
        /// is checked in SetPassword before the panel closes and the whole menu repaints.
        /// </summary>
        bool ExecuteAccess(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                Keyboard.Location = new System.Drawing.Point(item.Rect.Right - 5, item.Rect.Y);
                Keyboard.ShowDialog("Введите пароль:", "", (Byte)SELVETIX.MenuItemType.PasswordString, 0f, 0f, new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(this.SetPassword));
                item.ParentPanel.Hide();
                this.menu.ReDraw();
            }
            catch { return false; }
            return true;
        }
        #endregion
        
        /// <summary>
        /// Checks the typed password against the user at AccessPanel's selected index. On success
        /// that same index becomes CurrentUserID and the mode label shows the user's name. A wrong
        /// password only shows a message and leaves the current user unchanged.
        /// </summary>
        void SetPassword(string Pass)
        {
            // AccessC.User is a non-generic collection, hence the explicit cast to UserClass.
            SELVETIX.Variables.Identify_User_class.UserClass user = (SELVETIX.Variables.Identify_User_class.UserClass)AccessC.User[AccessPanel.SelectedIndex];
            if(user.IsCorrectPassword(Pass))
            {
                AccessC.CurrentUserID = AccessPanel.SelectedIndex;
                Message.Location = new System.Drawing.Point(228, 240);
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.PasswordCorrectCaption, SELVETIX.Variables.Constants_Enums.PasswordCorrectText, SELVETIX.MessageForm.MessageButtons.OK, null);
                SELVETIX.MainForm.MForm.ModeNameLbl.Text = "Главное меню ( " + AccessC.CurrentUser.Name + " )";
            }
            else
            {
                Message.Location = new System.Drawing.Point(228, 240);
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.PasswordInCorrectCaption, SELVETIX.Variables.Constants_Enums.PasswordInCorrectText, SELVETIX.MessageForm.MessageButtons.OK, null);

            }
        }

        /// <summary>
        /// Rebuilds the user list. Every item except the last is hidden and cleared, then one item
        /// per user is named and shown, in collection order. With 5 items and 2 users, items 0–1
        /// show users, 2–3 stay hidden and item 4 is left untouched. Users beyond the available
        /// items are dropped once GetItem returns null.
        /// </summary>
        void BeforeRedrawAccessPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            for(int i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }
            MenuVALMETRA.MenuItemClass item;

            // Locks the shared user collection so it cannot change while being enumerated.
            lock(AccessC.User.SyncRoot){
                if(AccessC.User.Count > 0)
                {
                    int i = 0;
                    foreach( SELVETIX.Variables.Identify_User_class.UserClass user in AccessC.User )
                    {
                        item = panel.GetItem(i);
                        if(item == null) break;
                        item.Name = user.Name;
                        item.Visible = true;
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// MSF is shown with true here and with false for copying reports; the same form serves
        /// both entries, and the flag selects its mode.
        /// </summary>
        bool ExecuteArhWorkSel(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
               MSF.Location = new System.Drawing.Point(item.Rect.Right - 5, item.Rect.Y);
               MSF.Show(true);
            }
            catch { return false; }
            return true;
        }

        bool ExecuteCopyReports(MenuVALMETRA.MenuItemClass item)
        {
            try
            { 
                MSF.Location = new System.Drawing.Point(item.Rect.Right - 5, item.Rect.Y);
                MSF.Show(false);
            }
            catch { return false; }
            return true;
        }

        
        /// <summary>
        /// Before its submenu opens, binds the first two entries to live getters so they display
        /// the selected screen's name and the current data type. Returns false, blocking entry,
        /// when the item has no submenu.
        /// </summary>
        bool ExecuteWatch(MenuVALMETRA.MenuItemClass item)
        {
            if(item.NextPanel != null) {
                item.NextPanel.GetItem(0).GetValStr = Get_ScreensStrVal;
                item.NextPanel.GetItem(1).GetValStr = Get_DataTypeStrVal;
                return true;
            }
            return false;
        }
        
        bool ExecuteScreensSel(MenuVALMETRA.MenuItemClass item)
        {
            // Blocks opening the screen list when the device has no screens.
            if(Device.Screen.Count == 0) return false;
            return true;
        }

        string Get_ScreensStrVal()
        {
            // SelectedScreen is evaluated twice; the fallback text is shown when it is null.
            if(Device.SelectedScreen() != null) return Device.SelectedScreen().Name;
            else return "нет экранов";
        }

        /// <summary>
        /// Same fill pattern as the user list, using screen names. The highlighted entry is set to
        /// Device.ActiveScreen, which assumes item positions equal screen positions in
        /// Device.Screen.
        /// </summary>
        void BeforeRedrawScreensPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            for(int i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }
            MenuVALMETRA.MenuItemClass item;
            lock(Device.Screen.SyncRoot){
                if(Device.Screen.Count > 0)
                {
                    int i = 0;
                    foreach( SELVETIX.Variables.ScreenClass screen in Device.Screen )
                    {
                        item = panel.GetItem(i);
                        if(item == null) break;
                        item.Name = screen.Name;
                        item.Visible = true;
                        i++;
                    }
                    panel.SelectedIndex = Device.ActiveScreen;
                }
            }
        }

        bool ExecuteScreens(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                // Position in the panel is taken as the screen number, narrowed to a byte, so
                // panel order must match Device.Screen order.
                int i = item.ParentPanel.IndexOf(item);
                Device.Set_ActiveScreen((byte)i);
                item.ParentPanel.Hide();
            }
            catch { return false; }
            return true;
        }

        string Get_DataTypeStrVal()
        {
             // The enum's numeric value indexes TypeOfScreenDataList, so that list must follow the
             // enum's order.
             return SELVETIX.Variables.Constants_Enums.TypeOfScreenDataList[(int)Device.TypeOfScreenData];
        }

        void BeforeRedrawDataTypePanel(MenuVALMETRA.SubMenuPanel panel)
        {
            // Highlights the entry whose position equals the current data type's numeric value;
            // ExecuteDataType relies on the same mapping in reverse.
            panel.SelectedIndex = (int)Device.TypeOfScreenData;
        }
        bool ExecuteDataType(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                int i = item.ParentPanel.IndexOf(item);
                // Item position 0, 1, 2… is converted straight to the enum value with that number.
                Device.Set_TypeOfScreenData((SELVETIX.Variables.TypeOfScreenData)i);
                item.ParentPanel.Hide();
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Opens the report viewer at a fixed position and routes menu keys to it when any report
        /// exists. Otherwise it warns, repaints the menu from the base node and returns false.
        /// </summary>
        bool ExecuteWatchReports(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                if(Device.Report.Count > 0)
                {
                    ReportViewPanel.Location = new System.Drawing.Point(200, 170);
                    ReportViewPanel.BringToFront();
                    ReportViewPanel.ShowWnd();
                    SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed = new SELVETIX.OnKeyPressed(ReportViewPanel.OnMenuKeyDown);
                }
                else
                {
                    Message.Location = new System.Drawing.Point(228, 240);
                    Message.ShowDialog(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.NoOneReportText, SELVETIX.MessageForm.MessageButtons.OK, null);
                    menu.BaseNode.Redraw();
                    return false;
                }
            }
            catch { return false; }
            return true;
        }

        void BeforeRedrawRelayPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            // Rebinds the property panel to the relay chosen in the list on every redraw; OnExit,
            // AddRelData, DelRelData and SetRelayCalcFunc all read the channel through this
            // ParentItem.
            panel.ParentItem = RelayListPanel.SelectedItem;
            panel.Name = "Реле: " + panel.ParentItem.Name;
        }

         
        /// <summary>
        /// Writes the relay's settings only if something on the panel changed. On a failed save a
        /// warning is shown and the list area under the message box is repainted.
        /// </summary>
        void OnExitRelayPropertiesPanel()
        {
            if(RelayPropertiesPanel.Changed)
            {
                SELVETIX.Variables.PeriferalsClass.Channal_class chan = RelayPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
                if(!chan.SaveSettings())
                {
                    Message.ShowDialog(SELVETIX.Variables.Constants_Enums.SaveSettingsErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.MessageForm.MessageButtons.OK);
                    RelayPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Adds a data entry to the current relay channel through AddDiskrForm, which calls
        /// chan.AddData. Refused with a warning once the channel is full: with MaxDataCount 8 and 8
        /// entries, 8 &lt; 8 is false and nothing is added.
        /// </summary>
        bool AddRelData(MenuVALMETRA.MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.Channal_class chan = RelayPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            if(chan.Data.Count < chan.MaxDataCount)
            {
                AddDiskrForm.Location = new System.Drawing.Point(item.Rect.Right - 5, item.Rect.Y);
                AddDiskrForm.ShowDialog(chan.AddData, true, true);
                item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(AddDiskrForm.Location.X, AddDiskrForm.Location.Y, AddDiskrForm.Size.Width, AddDiskrForm.Size.Height));
                return true;
            }
            Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ExtLimitStrText, SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.MessageForm.MessageButtons.OK);
            item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Removes the entry at the data panel's selected index after a Yes. That index equals the
        /// position in chan.Data because BeforeRedrawRelayDataListPanel assigns items in collection
        /// order. The message area is repainted whatever the answer.
        /// </summary>
        bool DelRelData(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.DelDataStrText, SELVETIX.Variables.Constants_Enums.DelDataStrCaption, SELVETIX.MessageForm.MessageButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    SELVETIX.Variables.PeriferalsClass.Channal_class chan = RelayPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
                    chan.RemoveDataAt(item.ParentPanel.SelectedIndex);
                    item.ParentPanel.FillHide();
                }
                item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }catch{return false;}
            return true;
        }


        // Реле
        void BeforeRedrawRelayListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            //освобождаем все итемы меню
            for(int i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }
            
            MenuVALMETRA.MenuItemClass item;
            int ind = 0;

            lock(Device.Periferals.SyncRoot){
   
                // Lists every OD-type channel of every peripheral in one continuous numbering.
                // Each shown item opens RelayPropertiesPanel and carries its channel in
                // ItemObject. break leaves only the inner loop, so once items run out, OD channels
                // of later peripherals also find no item and are skipped.
                foreach(SELVETIX.Variables.PeriferalsClass periferal in Device.Periferals)
                {
                    foreach( SELVETIX.Variables.PeriferalsClass.Channal_class calss in periferal.Channal )
                    {
                        if(calss.Type ==(byte)SELVETIX.Variables.ChanelType.OD )
                        {
                            item = panel.GetItem(ind);
                            if(item == null) break;
                            item.Name = calss.Name;
                            item.NextPanel = RelayPropertiesPanel;
                            item.ItemObject = calss;
                            item.Visible = true;
                            ind++;
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Stores a new formula for the relay bound to the property panel, then evaluates it once
        /// to check it. An error is reported with the parser's LastError, but the formula stays
        /// stored.
        /// </summary>
        void SetRelayCalcFunc(string Func)
        {
            bool Err;

            MenuVALMETRA.MenuItemClass item = RelayPropertiesPanel.SelectedItem;

            SELVETIX.Variables.PeriferalsClass.Channal_class chan = item.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;

            // Commas become dots, so "1,5*x" is stored as "1.5*x" whatever separator was typed.
            Func = Func.Replace(',','.');
            chan.Set_Calc(Func);
            chan.Func.GetFuncResult(out Err);
            if(Err)
            {
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ErrFuncText + chan.Func.LastError, SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.MessageForm.MessageButtons.OK);
                RelayPropertiesPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
        }

        /// <summary>
        /// Binds the shared property panel to the chosen relay. Item 1 shows the formula and edits
        /// it through SetRelayCalcFunc. Item 2 is a MajorType choice list written through
        /// Set_Major. Item 3 shows the current value. Item 0 is not rebound here.
        /// </summary>
        bool ExecuteRelay(MenuVALMETRA.MenuItemClass item)
        {

            RelayPropertiesPanel.GetItem(1).GetValStr = (item.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class).Get_Calc;
            RelayPropertiesPanel.GetItem(1).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(SetRelayCalcFunc);


            RelayPropertiesPanel.GetItem(2).GetValStr = (item.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class).Get_sMajor;
            RelayPropertiesPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class).Set_Major);
            RelayPropertiesPanel.GetItem(2).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.MajorType;

         RelayPropertiesPanel.GetItem(3).GetValStr = (item.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class).Get_Value;

            return true;
        }

        /// <summary>
        /// Lists the data entries of the relay selected in RelayListPanel, one item per entry in
        /// collection order, with the entry object in ItemObject. The position counter advances for
        /// every entry, so item positions stay equal to chan.Data indices. Any exception is
        /// swallowed, leaving the panel as far as it got.
        /// </summary>
        void BeforeRedrawRelayDataListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            try
            {
                SELVETIX.Variables.PeriferalsClass.Channal_class chan = (SELVETIX.Variables.PeriferalsClass.Channal_class)RelayListPanel.SelectedItem.ItemObject;
                for(int i = 0; i < panel.ItemsCount - 1; i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }
                MenuVALMETRA.MenuItemClass item;

                int ind = 0;
                // Held while enumerating so the channel's data list cannot change mid-loop.
                lock(chan.Data.SyncRoot){
                  
                    foreach(SELVETIX.Variables.DPenClass pen in chan.Data)
                    {
                        item = panel.GetItem(ind);
                        if(item == null) break;
                        item.Name = pen.Name;
                        item.ItemObject = pen;
                        if(pen != null) item.Visible = true;
                        ind++;
                    }
                }
            }
            catch{}
        }

        #region выходы аналоговой информации
        /// <summary>
        /// Same binding as the relay panel, for the analog output selected in PVIListPanel, with
        /// its own title prefix.
        /// </summary>
        void BeforeRedrawPVIPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            panel.ParentItem = PVIListPanel.SelectedItem;
            panel.Name = "Аналог. выход: " + panel.ParentItem.Name;
        }

        /// <summary>
        /// Saves the analog output's settings only if the panel changed, warning and repainting
        /// under the message on failure.
        /// </summary>
        void OnExitPVIPropertiesPanel()
        {
            if(PVIPropertiesPanel.Changed)
            {
                SELVETIX.Variables.PeriferalsClass.Channal_class chan = PVIPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
                if(!chan.SaveSettings())
                {
                    Message.ShowDialog(SELVETIX.Variables.Constants_Enums.SaveSettingsErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.MessageForm.MessageButtons.OK);
                    PVIPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Same capacity check and add dialog as AddRelData, applied to the analog output bound to
        /// PVIPropertiesPanel.
        /// </summary>
        bool AddPVIData(MenuVALMETRA.MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.Channal_class chan = PVIPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            if(chan.Data.Count < chan.MaxDataCount)
            {
                AddDiskrForm.Location = new System.Drawing.Point(item.Rect.Right - 5, item.Rect.Y);
                AddDiskrForm.ShowDialog(chan.AddData, true, true);
                item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(AddDiskrForm.Location.X, AddDiskrForm.Location.Y, AddDiskrForm.Size.Width, AddDiskrForm.Size.Height));
                return true;
            }
            Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ExtLimitStrText, SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.MessageForm.MessageButtons.OK);
            item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Deletes the analog output's data entry at the panel's selected index after confirmation,
        /// then repaints under the message box.
        /// </summary>
        bool DelPVIData(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.DelDataStrText, SELVETIX.Variables.Constants_Enums.DelDataStrCaption, SELVETIX.MessageForm.MessageButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                {
                    SELVETIX.Variables.PeriferalsClass.Channal_class chan = PVIPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
                    chan.RemoveDataAt(item.ParentPanel.SelectedIndex);
                    item.ParentPanel.FillHide();
                }
                item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }catch{return false;}
            return true;
        }


        // Выходы аналоговой информации
        void BeforeRedrawPVIListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            //освобождаем все итемы меню
            for(int i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }

            MenuVALMETRA.MenuItemClass item;
            int ind = 0;
            lock(Device.Periferals.SyncRoot){
                
                // Lists PVI channels except those on Principal peripherals. On a PMT49 device only
                // as many outputs as there are pens are shown. With Device.Pen.Count 2, the third
                // qualifying channel fails ind < 2, and since ind no longer grows every later one
                // is skipped too.
                foreach(SELVETIX.Variables.PeriferalsClass periferal in Device.Periferals)
                {
                    foreach( SELVETIX.Variables.PeriferalsClass.Channal_class calss in periferal.Channal )
                    {
                        if(calss.Type == (Byte)SELVETIX.Variables.ChanelType.PVI && periferal.Type != (byte)SELVETIX.Variables.PeriferalsClass.PeriferalType.Principal)
                        {
                            item = panel.GetItem(ind);
                            if(item == null) break;
                            if(SELVETIX.Variables.Constants_Enums.DevType != SELVETIX.Variables.Constants_Enums.DeviceType.PMT49 || ind < Device.Pen.Count)
                            {
                                item.Name = calss.Name;
                                item.NextPanel = PVIPropertiesPanel;
                                item.ItemObject = calss;
                                item.Visible = true;
                                ind++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as SetRelayCalcFunc but for the analog output bound to PVIPropertiesPanel: commas
        /// become dots, the formula is stored, then test-evaluated and any LastError reported.
        /// </summary>
        void SetPVICalcFunc(string Func)
        {
            bool Err;

            MenuVALMETRA.MenuItemClass item = PVIPropertiesPanel.SelectedItem;

            SELVETIX.Variables.PeriferalsClass.Channal_class chan = item.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;

            Func = Func.Replace(',','.');
            chan.Set_Calc(Func);
            chan.Func.GetFuncResult(out Err);

            if(Err)
            {
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ErrFuncText + chan.Func.LastError, SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.MessageForm.MessageButtons.OK);
                PVIPropertiesPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
        }
        #endregion
    }
}
