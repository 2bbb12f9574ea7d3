using System;
using MenuVALMETRA;
using System.Windows.Forms;
using System.Drawing;
using SELVETIX;
using SELVETIX.Variables;
using Menu;
using Menu.VirtualKeyboard;

namespace RMTMenu
{
    /// <summary>
    /// Основное меню, основные для него события.
    /// </summary>
    public partial class RMT_Menu
    {
        #region Закрытый интерфейс
        #region Описание панелей
        /// <summary>
        /// Панель для списков.
        /// </summary>
        private SubMenuPanel ListPanel;

        /// <summary>
        /// Панель выбора пользователя.
        /// </summary>
        private SubMenuPanel AccessPanel;

        /// <summary>
        /// Панель для выбора схемы мнемосхем.
        /// </summary>
        private SubMenuPanel ScreensPanel;

        /// <summary>
        /// Панель для выбора типа сохраняемой в архив информации.
        /// </summary>
        private SubMenuPanel DataTypePanel;

        /// <summary>
        /// Панель для просмотра реле.
        /// </summary>
        private SubMenuPanel RelayPropertiesPanel;

        /// <summary>
        /// Панель для выбора списка реле.
        /// </summary>
        private SubMenuPanel RelayListPanel;

        /// <summary>
        /// Панель для просмотра перифериального выхода.
        /// </summary>
        private SubMenuPanel PVIPropertiesPanel;

        /// <summary>
        /// Панель для выбора списка перифериальных выходов.
        /// </summary>
        private SubMenuPanel PVIListPanel;

        /// <summary>
        /// Панель для выбора списка устройств вывода.
        /// </summary>
        private SubMenuPanel PIDListPanel;

        /// <summary>
        /// Панель для просмотра устройств вывода.
        /// </summary>
        private SubMenuPanel PIDPropertiesPanel;

        /// <summary>
        /// Панель для просмотра канала.
        /// </summary>
        private SubMenuPanel ChanPropertiesPanel;

        /// <summary>
        /// Панель для выбора списка каналов.
        /// </summary>
        private SubMenuPanel ChanListPanel;

        /// <summary>
        /// Панель для просмотра периферийных интерфейсов.
        /// </summary>
        private SubMenuPanel PerifPropertiesPanel;

        //------------------
        // Выбор интерфейса
        //------------------
        /// <summary>
        /// Панель выбора интерфейса.
        /// </summary>
        private SubMenuPanel PerifListPanel;

        /// <summary>
        /// Панель настроек RS-232/485
        /// </summary>
        private SubMenuPanel SettingsPanel;

        /// <summary>
        /// Панель настроек Ethernet.
        /// </summary>
        private SubMenuPanel EthernetPanel;

        /// <summary>
        /// Панель для отображения пользователя.
        /// </summary>
        private SubMenuPanel UserPropertiesPanel;

        /// <summary>
        /// Панель для выбора пользователя.
        /// </summary>
        private SubMenuPanel UserListPanel;

        /// <summary>
        /// Панель для просмотра пера.
        /// </summary>
        private SubMenuPanel PenPropertiesPanel;

        /// <summary>
        /// Панель для выбора справочника.
        /// </summary>
        private SubMenuPanel RazmSelectPanel;

        /// <summary>
        /// Панель выбора списка уставок.
        /// </summary>
        private SubMenuPanel UstListPanel;

        /// <summary>
        /// Панель для выбора списка терминалов.
        /// </summary>
        private SubMenuPanel TrdListPanel;

        /// <summary>
        /// Панель для просмотра уставок.
        /// </summary>
        private SubMenuPanel UstPropertiesPanel;

        /// <summary>
        /// Панель для просмотра терминалов.
        /// </summary>
        private SubMenuPanel TrdPropertiesPanel;

        /// <summary>
        /// Панель выбора списка перифериальных входов.
        /// </summary>
        private SubMenuPanel PenListPanel;

        /// <summary>
        /// Панель для просмотра событий.
        /// </summary>
        private SubMenuPanel EventPropertiesPanel;

        /// <summary>
        /// Панель выбора списка событий.
        /// </summary>
        private SubMenuPanel EventListPanel;

        /// <summary>
        /// Панель для просмотра отчетов.
        /// </summary>
        private SubMenuPanel ReportPropertiesPanel;

        /// <summary>
        /// Панель выбора списка отчетов.
        /// </summary>
        private SubMenuPanel ReportListPanel;

        /// <summary>
        /// Панель для просмотра мнемосхемы.
        /// </summary>
        private SubMenuPanel ScreenPropertiesPanel;

        /// <summary>
        /// Панель для просмотра графика.
        /// </summary>
        private SubMenuPanel GraphikPropertiesPanel;

        /// <summary>
        /// Панель для просмотра гистограммы.
        /// </summary>
        private SubMenuPanel GistPropertiesPanel;

        /// <summary>
        /// Панель для просмотра таблицы.
        /// </summary>
        private SubMenuPanel TablePropertiesPanel;

        /// <summary>
        /// Панель выбора списка мнемосхем.
        /// </summary>
        private SubMenuPanel ScreenListPanel;

        #endregion

        /// <summary>
        /// Флаг правильного сохранения текущих настроек.
        /// </summary>
        private bool ReSaveOk;

        /// <summary>
        /// Флаг необходимости обновить и перезагрузить мнемосхемы.
        /// </summary>
        private bool NeedUpdateFlag;

        #region События доступа к разделам меню
        /// <summary>
        /// Если пользователь имеет соответствующие права доступа,
        /// то пункты меню соответствующего уровня доступны, иначе - не доступны.
        /// </summary>
        /// <param name="panel">Панель, вход в пункты которой переопределяется.</param>
        private void BeforeRedrawMainPanel(SubMenuPanel panel)
        {
            // Item 3 is active for any logged-in user. Items 2, 4 and 5 need levels 2, 3 and 4.
            // Item 6 is hidden, not just disabled, unless the user has AllowedAll.
            if (AccessC.CurrentUser != null)
            {
                if (AccessC.CurrentUser.AccessGrantedFor(UserLevelType.Level2)) panel.GetItem(2).Active = true;
                    else panel.GetItem(2).Active = false;

                panel.GetItem(3).Active = true;

                if (AccessC.CurrentUser.AccessGrantedFor(UserLevelType.Level3)) panel.GetItem(4).Active = true;
                    else panel.GetItem(4).Active = false;

                if (AccessC.CurrentUser.AccessGrantedFor(UserLevelType.Level4)) panel.GetItem(5).Active = true;
                    else panel.GetItem(5).Active = false;

                // Item 3 of the submenu under item 4 is shown only to a supervisor. Its NextPanel
                // must exist, or this line throws.
                if (AccessC.CurrentUser.Supervizored) panel.GetItem(4).NextPanel.GetItem(3).Visible = true;
                    else panel.GetItem(4).NextPanel.GetItem(3).Visible = false;

                if (AccessC.CurrentUser.AccessGrantedFor(UserLevelType.AllowedAll)) panel.GetItem(6).Visible = true;
                    else panel.GetItem(6).Visible = false;
            }
            else
            {
                // With nobody logged in, items 2 to 6 are locked. The submenu item shown for
                // supervisors keeps whatever visibility it had before.
                panel.GetItem(2).Active = false;
                panel.GetItem(3).Active = false;
                panel.GetItem(4).Active = false;
                panel.GetItem(5).Active = false;
                panel.GetItem(6).Visible = false;
            }
        }

        /// <summary>
        /// Если пользователь в данный момент находится в меню и при этом мнемосхема не выбрана,
        /// то выводим сообщение об этом, иначе - переходим в режим показа мнемосхем.
        /// </summary>
        private void BeforeEscapeFrom()
        {
            if (Device.SelectedScreen() == null)
            {
                Message.Location = new Point(228, 240);
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.WarningCaption,
                                   SELVETIX.Variables.Constants_Enums.NoOneScreenText,
                                   (byte)MessageForm.MessageForm_Type.Warning);
            }
            else
            {
                menu.BaseNode.FillHide();
                // If a list of archived data is to be shown (TypeOfScreenData not 0, the screen's
                // graphic is visible, and Type is 0), the archive search window opens and takes
                // the menu keys. Otherwise the screen is shown right away, the user is logged out
                // (CurrentUserID = -1), and menu mode ends.
                if ((Device.TypeOfScreenData == 0) || (Device.SelectedScreen().Graphic.Visible == 0) || (Device.SelectedScreen().Type > 0))
                {
                    Device.KeyWasPressed();
                    Device.ShowScreen();
                    // Leaving the menu for the screens resets the logged-in user, so the next menu
                    // entry asks for a password again.
                    AccessC.CurrentUserID = -1;
                    SELVETIX.MainForm.MForm.MenuMode = false;
                }
                else
                {
                    ArhivFindWindow.Show(true);
                    // Key presses are handed to the archive search window until it gives them
                    // back. Without this line the menu would keep handling keys behind that
                    // window.
                    SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed =
                        new SELVETIX.OnKeyPressed(ArhivFindWindow.OnMenuKeyDown);
                }
            }
        }
        #endregion

        #region Обработчики событий устройства
        /// <summary>
        /// Выполняет действия при выборе пункта меню, который позволяет задать пользователю параметры 
        /// для устройства ввода. При этом выводится виртуальная клавиатура.
        /// </summary>
        /// <param name="item">Искомый пункт меню.</param>
        private bool ExecuteDevicePar(MenuItemClass item)
        {
            // Проверяем, создали ли мы необходимый обработчик
            if ((item.ItemObject != null) && (item.GetValStr != null))
            {
                // Whatever happens while entering a value, the finally block repaints the panel
                // under the keyboard's area, so no remains of the keyboard are left on screen.
                try
                {
                    // Позиционируем окно
                    Keyboard.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                    // Выводим виртуальную клавиатуру
                    Keyboard.ShowDialog(item.Name,
                                        item.GetValStr(),
                                        item.ItemType,
                                        item.MinVal,
                                        item.MaxVal,
                                        item.ItemObject as VirtualKeyboardFullForm.Set_Val_Handler);
                }
                catch (Exception ex)
                {
                    Message.ShowDialog(ex.Message, SELVETIX.Variables.Constants_Enums.ErrorCaption,
                                       (byte)MessageForm.MessageForm_Type.Warning);
                    return false;
                }
                finally
                {
                    item.ParentPanel.RedrawIfIntersect(
                        new Rectangle(Keyboard.Location.X, Keyboard.Location.Y, Keyboard.Size.Width, Keyboard.Size.Height));
                }
            }
            // Items without an ItemObject or a GetValStr do nothing and still report success.
            return true;
        }
        #endregion

        #region Список
        /// <summary>
        /// Выполняет действия при выборе пункта меню, который содержит список. 
        /// При этом создается новая панель, в которой отображаеся содержимое этого списка.
        /// </summary>
        /// <param name="item">Искомый пункт меню.</param>
        private bool ExecuteListPar(MenuItemClass item)
        {
            MenuItemClass nextItem;
            try
            {
                if (item.ItemObject != null)
                {
                    // Проверяем, создали ли мы необходимый обработчик
                    if (item.GetValStr != null)
                    {
                        // Если следующая панель еще не была создана, то ...
                        if (item.NextPanel == null)
                        {
                            // ... создаем ее
                            ListPanel = item.CreateNextPanel(item.Name);
                            // Paging lets lists that are longer than the screen be scrolled page
                            // by page.
                            ListPanel.Position = SubMenuPositionEnum.Paging;
                            // Проверяем, есть ли элементы в списке
                            if (item.ItemObjectCollection != null)
                            {
                                // Для каждого элемента списка ...
                                foreach (string str in item.ItemObjectCollection)
                                {
                                    //... создаем пункт меню, который будет его отображать
                                    nextItem = ListPanel.AddItem(str);
                                    // Устанавливаем события, характерные для списка
                                    nextItem.ExecuteItem = new Menu_ExecuteItem_Handler(ExecuteListPunkt);
                                }
                            }
                            else return false;
                        }
                        // Устанавливаем выбранным текущий пункт
                        item.NextPanel.SelectItemByName(item.GetValStr());
                    }
                    else return false;
                }
            }
            catch(Exception ex)
            {
                Message.ShowDialog(ex.Message, SELVETIX.Variables.Constants_Enums.ErrorCaption,
                                   (byte)MessageForm.MessageForm_Type.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Выполняет действия при выборе пункта списка.
        /// </summary>
        /// <param name="item">Искомый пункт меню.</param>
        private bool ExecuteListPunkt(MenuItemClass item)
        {
            Menu_SetListVal_Handler par;
            try
            {
                // Если задан обработчик события, то передаем ему индекс текущего пункта
                par = item.ParentPanel.ParentItem.ItemObject as Menu_SetListVal_Handler;
                // The list handler gets the chosen item's index cut to a byte, so lists must stay
                // under 256 entries. The finally block hides the list even when the handler
                // throws.
                if (par != null) par((byte)item.ParentPanel.SelectedIndex);
            }
            catch (Exception ex)
            {
                Message.ShowDialog(ex.Message, SELVETIX.Variables.Constants_Enums.ErrorCaption,
                                   (byte)MessageForm.MessageForm_Type.Warning);
            }
            finally
            {
                // Прячем панель, в которой отображались пункты списка
                item.ParentPanel.Hide();
            }
            return true;
        }

        #region Диалог ввода времени
        /// <summary>
        /// Выполняет действия при выборе пункта меню, который содержит даты начала либо конца временного интервала.
        /// </summary>
        /// <param name="item">Искомый пункт меню.</param>
        private bool ExecuteTimePar(MenuItemClass item)
        {
            try
            {
                // Проверяем, создали ли мы необходимый обработчик
                if ((item.ItemObject != null) && (item.ItemObject1 != null))
                {
                    TimeSelForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                    TimeSelForm.ShowDialog(item.Name,
                                           item.ItemObject1 as TimeSForm.Get_Val_Handler,
                                           item.ItemObject as TimeSForm.Set_Val_Handler,
                                           (int)item.MinVal, (int)item.MaxVal);
                    item.ParentPanel.Redraw();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Диалог ввода даты и времени
        /// <summary>
        /// Выполняет действия при выборе пункта меню, в котором происходит задание даты и времени.
        /// </summary>
        /// <param name="item">Искомый пункт меню.</param>
        private bool ExecuteDateTimePar(MenuItemClass item)
        {
            try
            {
                DateTimeSelForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                DateTimeSelForm.ShowDialog();
                // Pending messages are handled before the redraw, so the closed dialog's area is
                // repainted first.
                Application.DoEvents();
                item.ParentPanel.Redraw();
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Выбор пользователя

        /// <summary>
        /// Событие вызывается при выборе пункта меню, отвечающего за выбор пользователя.
        /// </summary>
        /// <param name="item">Пункт меню.</param>
        /// <returns>Признак выполнения операции.</returns>
        private bool ExecuteAccess(MenuItemClass item)
        {
            try
            {
                Keyboard.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                Keyboard.ShowDialog("Введите пароль:",
                                    "", (byte)Menu.VirtualKeyboard.
                                    VirtualKeyboardFullForm.Virtual_KeyboardFullForm_Type.
                                        Only_Letters_And_Kays, 0, 0, SetPassword);
                // The user panel is closed and the whole menu redrawn after the password dialog,
                // so BeforeRedrawMainPanel applies the new rights right away.
                item.ParentPanel.Hide();
                menu.ReDraw();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Сравнивает введеный пароль с требуемым. Если полученные пароли совпадают, то устанавливает
        /// пользователя в качестве текущего, иначе - выдает сообщение об ошибке.
        /// </summary>
        /// <param name="Pass">Пароль.</param>
        private void SetPassword(string Pass)
        {
            // AccessPanel.SelectedIndex is taken as the index into AccessC.User. This works
            // because BeforeRedrawAccessPanel fills the panel items in the same order as that
            // list.
            Identify_User_class.UserClass user = (Identify_User_class.UserClass)AccessC.User[AccessPanel.SelectedIndex];
            // Проверяем, пароль
            if (user.IsCorrectPassword(Pass))
            {
                // The index is stored only after the password matches, so a wrong password leaves
                // the previous user, if any, logged in.
                AccessC.CurrentUserID = AccessPanel.SelectedIndex;
                Message.Location = new Point(228, 240);
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.PasswordCorrectCaption,
                                   SELVETIX.Variables.Constants_Enums.PasswordCorrectText,
                                   (byte)MessageForm.MessageForm_Type.Warning);
                SELVETIX.MainForm.MForm.ModeNameLbl.Text = "Главное меню ( " + 
                                                        AccessC.CurrentUser.Name + " )";
            }
            else
            {
                Message.Location = new Point(228, 240);
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.PasswordInCorrectCaption,
                                   SELVETIX.Variables.Constants_Enums.PasswordInCorrectText,
                                   (byte)MessageForm.MessageForm_Type.Warning);
            }
        }

        #endregion

        /// <summary>
        /// Событие вызывается при перерисовке панели, на которой выбирается пользователь.
        /// </summary>
        /// <param name="panel">Ссылка на объект - панель.</param>
        private void BeforeRedrawAccessPanel(SubMenuPanel panel)
        {
            int i;
            // Прячем все пункты меню и трем указатели
            for(i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }
            MenuItemClass item;
            // Заполняем последние данными о пользователях
            lock (AccessC.User.SyncRoot)
            {
                if (AccessC.User.Count > 0)
                {
                    i = 0;
                    foreach (Identify_User_class.UserClass user in AccessC.User)
                    {
                        item = panel.GetItem(i);
                        if (item == null) break;
                        item.Name = user.Name;
                        item.Visible = true;
                        i++;
                    }
                }
            }
        }
        #endregion

        #region Отчеты
        /// <summary>
        /// Событие вызывается при выборе пункта меню, вызывающего окно состояния памяти архива.
        /// </summary>
        /// <param name="item">Пункт меню.</param>
        /// <returns>Признак выполнения операции.</returns>
        private bool ExecuteArhWorkSel(MenuItemClass item)
        {
            try
            {
                MSF.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                MSF.Show(true);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Событие вызывается при выборе пункта меню, вызывающего окно копирования.
        /// </summary>
        /// <param name="item">Пункт меню.</param>
        /// <returns>Признак выполнения операции.</returns>
        private bool ExecuteCopyReports(MenuItemClass item)
        {
            try
            {
                MSF.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                MSF.Show(false);
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Просмотреть...мнемосхемы, данные
        /// <summary>
        /// Событие вызывается при выборе пункта меню, вызывающего окно выбора типа мнемосхем.
        /// </summary>
        /// <param name="item">Ссылка на объект - пункт меню.</param>
        /// <returns>Возвращает признак того, перешли мы в следующую панель или нет.</returns>
        private bool ExecuteWatch(MenuItemClass item)
        {
            if (item.NextPanel != null)
            {
                // The getters for the next panel's first two items are attached each time before
                // the panel opens, so the screen name and data type are always current.
                item.NextPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(Get_ScreensStrVal);
                item.NextPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(Get_DataTypeStrVal);
                return true;
            }
            return false;
        }

        #region Мнемосхемы
        /// <summary>
        /// Событие вызывается при выборе пункта меню, вызывающего окно схем мнемосхем.
        /// </summary>
        /// <param name="item">Ссылка на объект - пункт меню.</param>
        /// <returns>Возвращает признак того, перешли мы в следующую панель или нет.</returns>
        private bool ExecuteScreensSel(MenuItemClass item)
        {
            // The screens submenu opens only when there is at least one screen. Returning false
            // keeps the user on the current panel.
            if (Device.Screen.Count > 0) return true;
            return false;
        }        

        /// <summary>
        /// Событие вызывается при необходимости изменить строку схем мнемосхем.
        /// </summary>
        /// <returns>Возвращает строку, соответствующую текущему типу мнемосхемы.</returns>
        private string Get_ScreensStrVal()
        {
            // Shown as the menu item's value text. With no selected screen the item reads "нет
            // экранов" instead of throwing.
            if (Device.SelectedScreen() != null) return Device.SelectedScreen().Name;
            else return "нет экранов";
        }

        /// <summary>
        /// Событие вызывается при перерисовке панели, где отображаются мнемосхемы.
        /// </summary>
        /// <param name="panel">Ссылка на объект - панель.</param>
        private void BeforeRedrawScreensPanel(SubMenuPanel panel)
        {
            int i;
            // Прячем все пункты меню и трем указатели
            for (i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }
            MenuItemClass item;
            // Заполняем последние данными о мнемосхемах
            lock (Device.Screen.SyncRoot)
            {
                if (Device.Screen.Count > 0)
                {
                    i = 0;
                    foreach (ScreenClass Periferal in Device.Screen)
                    {
                        item = panel.GetItem(i);
                        if (item == null) break;
                        item.Name = Periferal.Name;
                        item.Visible = true;
                        i++;
                    }
                    // The highlighted item is set to the active screen. This assumes ActiveScreen
                    // is a valid index into the items filled above.
                    panel.SelectedIndex = Device.ActiveScreen;
                }
            }
        }
        
        /// <summary>
        /// Событие вызывается при выборе пункта меню с мнемосхемой, делает ее активной.
        /// </summary>
        /// <param name="item">Ссылка на объект - пункт меню.</param>
        /// <returns>Признак выполнения операции.</returns>
        private bool ExecuteScreens(MenuItemClass item)
        {
            try
            {
                // The item's position in the panel is used as the screen index. This matches
                // because the panel was filled in Device.Screen order. The cast to byte wraps any
                // index above 255.
                int ind = item.ParentPanel.IndexOf(item);
                Device.Set_ActiveScreen((byte)ind);
                item.ParentPanel.Hide();
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Сохраняемые данные

        /// <summary>
        /// Событие вызывается при необходимости изменить строку сохраняемых данных.
        /// </summary>
        /// <returns>Возвращает строку, соответствующую текущему типу сохраняемых данных.</returns>
        private string Get_DataTypeStrVal()
        {
            // TypeOfScreenData is used directly as an index into TypeOfScreenDataList, so it must
            // stay within that list's range or this throws.
            return Constants_Enums.TypeOfScreenDataList[Device.TypeOfScreenData];
        }

        /// <summary>
        /// Событие вызывается при перерисовке панели, где отображается тип сохраняемых данных.
        /// </summary>
        /// <param name="panel">Ссылка на объект - панель.</param>
        private void BeforeRedrawDataTypePanel(SubMenuPanel panel)
        {
            panel.SelectedIndex = Device.TypeOfScreenData;
        }

        /// <summary>
        /// Событие вызывается при выборе пункта меню, вызывающего окно выбора типа сохраняемых данных.
        /// </summary>
        /// <param name="item">Ссылка на объект - пункт меню.</param>
        /// <returns>Возвращает признак того, перешли мы в следующую панель или нет.</returns>
        private bool ExecuteDataType(MenuItemClass item)
        {
            try
            {
                // The item's position in the panel is used as the data-type index, in the same
                // order as TypeOfScreenDataList.
                int ind = item.ParentPanel.IndexOf(item);
                Device.Set_TypeOfScreenData((byte)ind);
                item.ParentPanel.Hide();
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Отчеты
        /// <summary>
        /// Событие вызывается при выборе пункта меню, вызывающего окно со списком отчетов.
        /// </summary>
        /// <param name="item">Ссылка на объект - пункт меню.</param>
        /// <returns>Признак выполнения операции.</returns>
        private bool ExecuteWatchReports(MenuItemClass item)
        {
            try
            {
                // With no reports, a warning is shown and the base panel redrawn. Otherwise
                // ReportViewPanel takes over the menu keys, in the same way as the archive window
                // does.
                if (Device.Report.Count > 0)
                {
                    ReportViewPanel.Location = new Point(200, 170);
                    ReportViewPanel.BringToFront();
                    ReportViewPanel.ShowWnd();
                    SELVETIX.MainForm.MForm.OnValmetraMenuKeyPressed =
                        new SELVETIX.OnKeyPressed(ReportViewPanel.OnMenuKeyDown);
                }
                else
                {
                    Message.Location = new Point(228, 240);
                    Message.ShowDialog(SELVETIX.Variables.Constants_Enums.WarningCaption,
                                        SELVETIX.Variables.Constants_Enums.NoOneReportText,
                                        (byte)MessageForm.MessageForm_Type.Warning);
                    menu.BaseNode.Redraw();
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion
        #endregion

        #region Когда...перифериалы
        #region Реле
        #region Реле - свойства
        /// <summary>
        /// Событие вызывается при необходимости переопределить поведение панели, на которой выбираются Реле.
        /// </summary>
        /// <param name="panel">Ссылка на объект - панель.</param>
        private void BeforeRedrawRelayPropertiesPanel(SubMenuPanel panel)
        {
            // The properties panel is linked to whichever relay is selected in the list at redraw
            // time, so its header and saved channel always match that selection.
            panel.ParentItem = RelayListPanel.SelectedItem;
            panel.Name = "Реле: " + panel.ParentItem.Name;
        }

        /// <summary>
        /// Событие вызывается при уходе с панели параметров для Реле.
        /// </summary>
        private void OnExitRelayPropertiesPanel()
        {
            // Settings are saved only when something on the panel changed. If saving fails, a
            // warning appears but the exit still goes ahead.
            if (RelayPropertiesPanel.Changed == true)
            {
                SELVETIX.Variables.PeriferalsClass.Channal_class chan = RelayPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
                if (!chan.SaveSettings())
                {
                    Message.ShowDialog(SELVETIX.Variables.Constants_Enums.SaveSettingsErrText,
                                       SELVETIX.Variables.Constants_Enums.WarningCaption,
                                       (byte)MessageForm.MessageForm_Type.Warning);
                    RelayPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }   
        }
        #endregion

        #region Реле - Данные
        /// <summary>
        /// Выполняет действия при попытке добавления дискретных данных к Реле.
        /// </summary>
        /// <remarks>
        /// В процессе добавления данных отображается панель выбора добавляемых данных.
        /// </remarks>
        /// <param name="item">Пункт меню.</param>
        /// <returns>
        /// Признак того, нажата или не нажата кнопка добавления данных на панели выбора
        /// добавляемых данных.
        /// </returns>
        private bool AddRelData(MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.Channal_class chan = RelayPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            // MaxDataCount caps how many data items a channel can link to. At the cap a warning is
            // shown and false is returned, so the add form never opens.
            if (chan.Data.Count < chan.MaxDataCount)
            {
                AddDiskrForm.Location = new Point(item.Rect.Right - 5 , item.Rect.Y);
                // chan.AddData is passed to the add form as a callback, so the form itself adds
                // the data to the channel.
                AddDiskrForm.ShowDialog(chan.AddData, true, true);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(AddDiskrForm.Location.X, AddDiskrForm.Location.Y, AddDiskrForm.Size.Width, AddDiskrForm.Size.Height));
                return true;
            }
            else
            {   
                // выводим сообщение о том, что это невозможно
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ExtLimitStrText, 
                                   SELVETIX.Variables.Constants_Enums.WarningCaption, 
                                   (byte)MessageForm.MessageForm_Type.Warning);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
            return false;
        }

        /// <summary>
        /// Выполняет действия при попытке удаления дискретных данных.
        /// </summary>
        /// <remarks>
        /// Перед удалением данных всплывает панель подтверждения действия пользователя,
        /// обязательное условие работы - перед вызовом данной функции должен быть установлен
        /// активное Реле с помощью обработчика <see cref="RMT_Menu.ExecuteListPunkt"/>.
        /// </remarks>
        /// <param name="item">Пункт меню.</param>
        /// <returns>Признак выполнения операции, признаки нажатой кнопки
        /// добавления или отмены не анализируются, при успешном добавлении
        /// панель выбора добавляемых данных исчезает с экранов.</returns>
        private bool DelRelData(MenuItemClass item)
        {
            try
            {
                if (Message.ShowDialog(SELVETIX.Variables.Constants_Enums.DelDataStrText,
                                       SELVETIX.Variables.Constants_Enums.DelDataStrCaption,
                                       (byte)MessageForm.MessageForm_Type.QueryYesNo) == DialogResult.Yes)
                {
                    // Удаляем данные
                    SELVETIX.Variables.PeriferalsClass.Channal_class chan = RelayPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
                    // The selected index in the data panel is used as the position in chan.Data.
                    // This matches only while the panel shows the data in list order, which
                    // BeforeRedrawRelayDataListPanel provides. The panel is then cleared and
                    // hidden so it gets filled again.
                    chan.RemoveDataAt((int)item.ParentPanel.SelectedIndex);
                    // Прячем панель, в которой отображались пункты списка
                    item.ParentPanel.FillHide();
                }
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Реле - Список
        /// <summary>
        /// Событие вызывается при необходимости переопределить поведение панели, на которой выбираются
        /// Реле.
        /// </summary>
        /// <remarks>
        /// Обновляет выбор Реле.
        /// </remarks>
        /// <param name="panel">Ссылка на объект - панель.</param>
        private void BeforeRedrawRelayListPanel(SubMenuPanel panel)
        {
            int i;
            // Прячем все пункты меню и трем указатели
            for (i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }
            MenuItemClass item;
            i = 0;
            // Заполняем последние данными из Реле
            lock (Device.Periferals.SyncRoot)
            {
                foreach (SELVETIX.Variables.PeriferalsClass periferal in Device.Periferals)
                {
                    foreach (SELVETIX.Variables.PeriferalsClass.Channal_class chan in periferal.Channal)
                    {
                        // Only DIChan1 channels of any peripheral appear in the relay list. The
                        // break on a null item leaves only the inner loop, so later peripherals
                        // still try to fill items.
                        if (chan.Type == (byte)SELVETIX.Variables.Constants_Enums.ChanTypes.DIChan1)
                        {
                            item = panel.GetItem(i);
                            if (item == null) break;
                            item.Name = chan.Name;
                            item.NextPanel = RelayPropertiesPanel;
                            item.ItemObject = chan;
                            item.Visible = true;
                            i++;
                        }
                    }
                }
            }
        }
        #endregion

        #region Реле - Верхн. строка
        /// <summary>
        /// Установка значения поля Calc.
        /// </summary>
        /// <param name="Func">Строка, содержащая формулу для Calc.</param>
        private void SetRelayCalcFunc(string Func)
        {
            bool MathErr;
            MenuItemClass item = RelayPropertiesPanel.SelectedItem;
            SELVETIX.Variables.PeriferalsClass.Channal_class chan =
                item.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            // Commas are turned into dots, so a decimal typed with a comma still parses in the
            // formula. Set_Calc stores the formula before checking it, so a wrong formula stays
            // set and only the error is shown.
            Func = Func.Replace(',', '.');
            chan.Set_Calc(Func);
            // The formula is run once here only to check it for errors; the result itself is not
            // used.
            chan.Func.GetFuncResult(out MathErr);
            if (MathErr == true)
            {
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ErrFuncText + chan.Func.LastError,
                                   SELVETIX.Variables.Constants_Enums.WarningCaption,
                                   (byte)MessageForm.MessageForm_Type.Warning);
                RelayPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
        }
        #endregion

        #region Реле - Выбор
        /// <summary>
        /// Событие вызывается при выборе Реле, привязывает пункты панели свойств к выбранному каналу.
        /// </summary>
        /// <param name="item">Ссылка на объект - пункт меню.</param>
        /// <returns>Признак выполнения операции.</returns>
        private bool ExecuteRelay(MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.Channal_class chan = item.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            // The property items are bound to the chosen channel's own getters and setters, so
            // edits go straight to that channel. Item 1 uses the keyboard for the formula, item 2
            // picks from the MajorType list, and item 3 only shows the value.
            RelayPropertiesPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(chan.Get_Calc);
            RelayPropertiesPanel.GetItem(1).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetRelayCalcFunc);
            RelayPropertiesPanel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(chan.Get_sMajor);
            RelayPropertiesPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(chan.Set_Major);
            RelayPropertiesPanel.GetItem(2).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.MajorType;
            RelayPropertiesPanel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(chan.Get_Value);
            return true;
        }

        /// <summary>
        /// Событие вызывается при перерисовке панели, на которой отображаются данные выбранного Реле.
        /// </summary>
        /// <param name="panel">Ссылка на объект - панель.</param>
        private void BeforeRedrawRelayDataListPanel(SubMenuPanel panel)
        {
            try
            {
                // Any error here, such as no selected relay, is silently ignored and leaves the
                // panel as it was.
                SELVETIX.Variables.PeriferalsClass.Channal_class chan = (SELVETIX.Variables.PeriferalsClass.Channal_class)RelayListPanel.SelectedItem.ItemObject;
                int i;
                // Прячем все пункты меню и трем указатели
                for (i = 0; i < panel.ItemsCount - 1; i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }
                MenuItemClass item;
                i = 0;
                // Заполняем последние данными канала
                lock (chan.Data.SyncRoot)
                {
                    foreach (DPenClass data in chan.Data)
                    {
                        item = panel.GetItem(i);
                        if (item == null) break;
                        item.ItemObject = data;
                        // A null entry keeps its row hidden, and the rest are still filled.
                        if (data != null)
                        {
                            item.Name = data.Name;
                            item.Visible = true;
                        }
                        i++;
                    }
                }
            }
            catch
            {
            }
        }
        #endregion
        #endregion

        #region Перифериальный выход
        #region Перифериальный выход - свойства
        /// <summary>
        /// Событие вызывается при необходимости переопределить поведение панели, на которой выбираются перифериальные выходы.
        /// </summary>
        /// <param name="panel">Ссылка на объект - панель.</param>
        private void BeforeRedrawPVIPropertiesPanel(SubMenuPanel panel)
        {
            // Перепривязываем панель 
            panel.ParentItem = PVIListPanel.SelectedItem;
            // Устанавливаем им такие ж имена
            panel.Name = "Аналог. выход: " + panel.ParentItem.Name;
        }

        /// <summary>
        /// Событие вызывается при уходе с панели параметров для перифериального выхода.
        /// </summary>
        private void OnExitPVIPropertiesPanel()
        {
            // Saving works as it does for relays: only when something changed, and a failure shows
            // a warning without stopping the exit.
            if (PVIPropertiesPanel.Changed == true)
            {
                SELVETIX.Variables.PeriferalsClass.Channal_class chan = PVIPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
                if (!chan.SaveSettings())
                {
                    Message.ShowDialog(SELVETIX.Variables.Constants_Enums.SaveSettingsErrText,
                                       SELVETIX.Variables.Constants_Enums.WarningCaption,
                                       (byte)MessageForm.MessageForm_Type.Warning);
                    PVIPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }
        #endregion

        #region Перифериальный ВЫХОД - Данные
        /// <summary>
        /// Выполняет действия при попытке добавления дискретных данных к перифериальному выходу.
        /// </summary>
        /// <remarks>
        /// В процессе добавления данных отображается панель выбора добавляемых данных.
        /// </remarks>
        /// <param name="item">Пункт меню.</param>
        /// <returns>
        /// Признак того, нажата или не нажата кнопка добавления данных на панели выбора
        /// добавляемых данных.
        /// </returns>
        private bool AddPVIData(MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.Channal_class chan = PVIPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            if (chan.Data.Count < chan.MaxDataCount)
            {
                AddDiskrForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                AddDiskrForm.ShowDialog(chan.AddData, true, true);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(AddDiskrForm.Location.X, AddDiskrForm.Location.Y, AddDiskrForm.Size.Width, AddDiskrForm.Size.Height));
                return true;
            }
            else
            {
                // выводим сообщение о том, что это невозможно
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ExtLimitStrText,
                                   SELVETIX.Variables.Constants_Enums.WarningCaption,
                                   (byte)MessageForm.MessageForm_Type.Warning);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
            return false;
        }

        /// <summary>
        /// Выполняет действия при попытке удаления дискретных данных для перифериального выхода.
        /// </summary>
        /// <remarks>
        /// Перед удалением данных всплывает панель подтверждения действия пользователя,
        /// обязательное условие работы - перед вызовом данной функции должен быть установлен
        /// активный перифериальный выход с помощью обработчика <see cref="RMT_Menu.ExecuteListPunkt"/>.
        /// </remarks>
        /// <param name="item">Пункт меню.</param>
        /// <returns>Признак выполнения операции, признаки нажатой кнопки
        /// добавления или отмены не анализируются, при успешном добавлении
        /// панель выбора добавляемых данных исчезает с экранов.</returns>
        private bool DelPVIData(MenuItemClass item)
        {
            try
            {
                if (Message.ShowDialog(SELVETIX.Variables.Constants_Enums.DelDataStrText,
                                       SELVETIX.Variables.Constants_Enums.DelDataStrCaption,
                                       (byte)MessageForm.MessageForm_Type.QueryYesNo) == DialogResult.Yes)
                {
                    // Удаляем данные
                    SELVETIX.Variables.PeriferalsClass.Channal_class chan = PVIPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
                    // Same rule as for relays: the selected index must match the position in the
                    // channel's data list.
                    chan.RemoveDataAt((int)item.ParentPanel.SelectedIndex);
                    // Прячем панель, в которой отображались пункты списка
                    item.ParentPanel.FillHide();
                }
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
            catch
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Перифериальный ВЫХОД - Список
        /// <summary>
        /// Событие вызывается при необходимости переопределить поведение панели, на которой выбираются перифериальные выходы.
        /// </summary>
        /// <param name="panel">Ссылка на объект - панель.</param>
        private void BeforeRedrawPVIListPanel(SubMenuPanel panel)
        {
            int i;
            // Прячем все пункты меню и трем указатели
            for (i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }
            MenuItemClass item;
            i = 0;
            // Заполняем последние данными из перифериалов
            lock (Device.Periferals.SyncRoot)
            {
                foreach (SELVETIX.Variables.PeriferalsClass periferal in Device.Periferals)
                {
                    foreach (SELVETIX.Variables.PeriferalsClass.Channal_class chan in periferal.Channal)
                    {
                        // Only AIChan1 channels are listed, and channels whose peripheral has type
                        // 0x4F are left out.
                        if ((chan.Type == (byte)SELVETIX.Variables.Constants_Enums.ChanTypes.AIChan1) && (periferal.Type != 0x4F))
                        {
                            item = panel.GetItem(i);
                            if (item == null) break;
                            // On PMT49 devices only as many analog outputs are listed as there are
                            // pens (Device.Pen.Count); i only advances when an item is filled, so
                            // once the limit is reached every further channel is skipped. Example:
                            // 3 pens and 5 matching channels gives 3 visible items.
                            if ((SELVETIX.Variables.Constants_Enums.DevType != SELVETIX.Variables.Constants_Enums.DeviceType.PMT49) || (i < Device.Pen.Count))
                            {
                                item.Name = chan.Name;
                                item.NextPanel = PVIPropertiesPanel;
                                item.ItemObject = chan;
                                item.Visible = true;
                                i++;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Перифериальный ВЫХОД - Верхн. строка
        /// <summary>
        /// Установка значения поля Calc.
        /// </summary>
        /// <param name="Func">Строка, содержащая формулу для Calc.</param>
        private void SetPVICalcFunc(string Func)
        {
            bool MathErr;
            MenuItemClass item = PVIPropertiesPanel.SelectedItem;
            SELVETIX.Variables.PeriferalsClass.Channal_class chan =
                item.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            // Same formula handling as for relays: the formula is stored first, then run once to
            // report any error.
            Func = Func.Replace(',', '.');
            chan.Set_Calc(Func);
            chan.Func.GetFuncResult(out MathErr);
            if (MathErr == true)
            {
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ErrFuncText + chan.Func.LastError,
                                   SELVETIX.Variables.Constants_Enums.WarningCaption,
                                   (byte)MessageForm.MessageForm_Type.Warning);
                PVIPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y,
                                                                   Message.Size.Width, Message.Size.Height));
            }
        }
        #endregion

        #region Перифериальный ВЫХОД - Выбор
        /// <summary>
        /// Событие вызывается при выборе перифериального выхода, привязывает пункты панели свойств
        /// к выбранному каналу.
        /// </summary>
        /// <param name="item">Ссылка на объект - пункт меню.</param>
        /// <returns>Признак выполнения операции.</returns>
        private bool ExecutePVI(MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.Channal_class chan = item.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            // Тип выхода и границы доступны только для внешних перифериалов
            PVIPropertiesPanel.GetItem(2).Visible = PVIPropertiesPanel.GetItem(3).Visible = PVIPropertiesPanel.GetItem(4).Visible = (chan.ParentPeriferal.Type != 0);
            PVIPropertiesPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(chan.Get_Calc);
            PVIPropertiesPanel.GetItem(1).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetPVICalcFunc);
            PVIPropertiesPanel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(chan.Get_SPVIType);
            PVIPropertiesPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(chan.Set_PVIType);
            PVIPropertiesPanel.GetItem(2).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.ChanPVIType;
            PVIPropertiesPanel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(chan.Get_SdPH);
            PVIPropertiesPanel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(chan.Set_dPH);
            PVIPropertiesPanel.GetItem(4).GetValStr = new Menu_GetStrVal_Handler(chan.Get_SdPL);
            PVIPropertiesPanel.GetItem(4).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(chan.Set_dPL);
            // On PMT49 devices item 5 shows chan.Val. On other devices it shows the rounded value.
            if (SELVETIX.Variables.Constants_Enums.DevType == SELVETIX.Variables.Constants_Enums.DeviceType.PMT49)
                PVIPropertiesPanel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler(chan.Val);
            else
                PVIPropertiesPanel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler(chan.Get_ValueRounded);
            return true;
        }
        #endregion
        #endregion
        #endregion
        #endregion

        #region Открытый интерфейс
        /// <summary>
        /// Основное меню.
        /// </summary>
        public MenuVALMETRA.MainMenu menu;
        #endregion
    }
}
