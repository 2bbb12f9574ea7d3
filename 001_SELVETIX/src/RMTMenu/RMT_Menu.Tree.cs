/*
 * Builds the whole menu tree once, in the RMT_Menu constructor. It starts from the root panel of
 * MenuVALMETRA.MainMenu, and nested panels come from items through CreateNextPanel, most with
 * paging, a BeforeRedraw handler and an EscProcedure. The order of AddItem calls fixes each item's
 * index, so separators hold places and adding or removing an item shifts every later index. List
 * panels get a fixed number of hidden slots, and a properties panel hangs only on slot 0. Panels
 * that other handlers reach are stored in fields.
 */
using System;
using System.Drawing;
using MenuVALMETRA;
using SELVETIX.Variables;
using Menu.VirtualKeyboard;

namespace RMTMenu
{
    /// <summary>
    /// Дерево меню: панели и пункты, к которым привязаны обработчики остальных частей класса.
    /// Номера пунктов заданы кодом BeforeRedraw*/Execute*, который обращается к ним по индексу.
    /// Пункты-разделители стоят там, где код ждёт пункт, но никакой обработчик его не задаёт.
    /// </summary>
    public partial class RMT_Menu
    {
        /// <summary>
        /// Строит меню на главном окне, под строкой состояния.
        /// </summary>
        public RMT_Menu()
        {
            SELVETIX.MainForm form = SELVETIX.MainForm.MForm;
            // The menu starts just below the status bar and takes the rest of the screen: a 30 px
            // bar on a 480 px tall screen gives a 450 px tall menu at y 30.
            menu = new MenuVALMETRA.MainMenu("Главное меню", form,
                new Rectangle(0, form.StatusBar.Height, Constants_Enums.ScrXres, Constants_Enums.ScrYres - form.StatusBar.Height));
            // Root panel; its items 0..6 are numbered in the comments below.
            SubMenuPanel MainPanel = menu.BaseNode;
            MainPanel.BeforeRedraw = BeforeRedrawMainPanel;
            MainPanel.EscProcedure = BeforeEscapeFrom;
            MenuItemClass item;

            // 0 - выбор пользователя
            item = MainPanel.AddItem("Пользователь");
            AccessPanel = item.CreateNextPanel("Пользователь");
            AccessPanel.Position = SubMenuPositionEnum.Paging;
            AccessPanel.BeforeRedraw = BeforeRedrawAccessPanel;
            // One hidden slot per possible user, all running ExecuteAccess; AccessPanel is kept as
            // a field so BeforeRedrawAccessPanel and other parts can reach it.
            AddSlots(AccessPanel, Device.MaxUsersCount, ExecuteAccess);
            // 1
            AddSeparator(MainPanel);
            // 2 - настройка прибора
            item = MainPanel.AddItem("Настройка прибора");
            CreateSetupPanel(item);
            // 3 - просмотр данных
            item = MainPanel.AddItem("Просмотр данных"); item.ExecuteItem = ExecuteWatch;
            // Item 3 has both an ExecuteItem handler and a next panel.
            CreateWatchPanel(item);
            // 4 - архив (пункт 3 панели виден только супервизору)
            item = MainPanel.AddItem("Архив");
            CreateArchivePanel(item);
            // 5 - время
            item = MainPanel.AddItem("Дата и время"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteDateTimePar;
            // 6 - копирование отчётов
            item = MainPanel.AddItem("Копирование отчётов"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteCopyReports;
            // Attaches form.DialogHidden to VisibleChanged of eight dialog objects; the event
            // fires both when a dialog is shown and when it is hidden. Each field must already
            // hold a form here, since attaching to null throws; C# field initializers run before
            // this constructor body.
            foreach (System.Windows.Forms.Form f in new System.Windows.Forms.Form[] { Message, Keyboard, AddDiskrForm, AddDataForm, TimeSelForm, DateTimeSelForm, MSF, FindForm })
                f.VisibleChanged += form.DialogHidden;
        }

        #region Общие части панелей
        /// <summary>
        /// Скрытые пункты списка: BeforeRedraw панели заполняет их объектами.
        /// </summary>
        private void AddSlots(SubMenuPanel panel, int count, Menu_ExecuteItem_Handler execute)
        {
            MenuItemClass item;
            // Every call in this tree passes a freshly created panel, so the slots take indexes
            // 0..count-1; count 0 adds nothing.
            for (int i = 0; i < count; i++)
            {
                // All slots share the text "need" and one handler, so only their index tells them
                // apart; e.g. count 3 gives hidden items 0, 1 and 2.
                item = panel.AddItem("need"); item.Visible = false; item.ExecuteItem = execute;
            }
        }

        private void AddSeparator(SubMenuPanel panel)
        {
            // An inactive item whose text is a line of underscores; it still takes an index, which
            // is why the numbered comments count it.
            MenuItemClass item = panel.AddItem("_________________________________________"); item.Active = false;
        }

        /// <summary>
        /// Панель выбора цвета из Constants_Enums.ColorList (индекс пункта - номер цвета).
        /// </summary>
        private void CreateColorPanel(MenuItemClass parent, Menu_ExecuteItem_Handler execute)
        {
            // The parent's value area is widened to 100 for the chosen colour; each colour item
            // has blank text and carries the colour in ValColor, shown in a value area 50 wide.
            parent.ValueLength = 100;
            SubMenuPanel ColorListPanel = parent.CreateNextPanel("Цвет ");
            ColorListPanel.Position = SubMenuPositionEnum.Paging;
            ColorListPanel.Numerical = true;
            MenuItemClass item;
            for (int i = 0; i < Constants_Enums.ColorList.Length; i++)
            {
                // Every colour item runs the same handler, e.g. ExecuteEventColor for events, so
                // the handler tells colours apart by item index.
                item = ColorListPanel.AddItem("    "); item.ValueLength = 50; item.ValColor = Constants_Enums.ColorList[i]; item.ExecuteItem = execute;
            }
        }

        /// <summary>
        /// Список данных для вычислений D1..Dn с пунктом "Добавить".
        /// </summary>
        private SubMenuPanel CreateDataListPanel(MenuItemClass parent, int count, Menu_BeforeRedraw_Handler beforeRedraw,
                                                 Menu_ExecuteItem_Handler add, Menu_ExecuteItem_Handler del)
        {
            // Marks the parent as ItemTypeEnum.Next and builds a numbered list with the prefix
            // "D". CanAdded is set together with CanAddedFunc = add, and the slots use del as
            // ExecuteItem, so executing a listed entry runs the delete handler. Relays and analog
            // outputs pass 20 slots; events and reports pass 60.
            parent.Type = ItemTypeEnum.Next;
            SubMenuPanel DataListPanel = parent.CreateNextPanel("Исходные данные");
            DataListPanel.Position = SubMenuPositionEnum.Paging;
            DataListPanel.Numerical = true;
            DataListPanel.PrefixNumerical = "D";
            DataListPanel.CanAddedFunc = add;
            DataListPanel.CanAdded = true;
            DataListPanel.BeforeRedraw = beforeRedraw;
            AddSlots(DataListPanel, count, del);
            return DataListPanel;
        }
        #endregion

        #region Настройка прибора
        private void CreateSetupPanel(MenuItemClass parent)
        {
            // GMPanel items are numbered 0..16 in the comments beside each AddItem.
            SubMenuPanel GMPanel = parent.CreateNextPanel("Настройка прибора");
            GMPanel.Position = SubMenuPositionEnum.Paging;
            GMPanel.BeforeRedraw = BeforeRedrawGMPanel;
            MenuItemClass item;
            item = GMPanel.AddItem("Реле");                     // 0
            CreateRelayPanel(item);
            item = GMPanel.AddItem("Аналоговые выходы");        // 1
            CreatePVIPanel(item);
            item = GMPanel.AddItem("ПИД-регуляторы");           // 2
            CreatePIDPanel(item);
            item = GMPanel.AddItem("Настройки прибора");        // 3
            CreateSettingsPanel(item);
            item = GMPanel.AddItem("Периферийные устройства");  // 4
            CreatePerifPanel(item);
            item = GMPanel.AddItem("Перья");                    // 5
            // The pen list is built inline: AddPen adds, Device.MaxPenCount slots run ExecutePen,
            // and CreatePenPanel is called only after PenListPanel has been assigned.
            PenListPanel = item.CreateNextPanel("Перья");
            PenListPanel.Position = SubMenuPositionEnum.Paging;
            PenListPanel.CanAddedFunc = AddPen;
            PenListPanel.BeforeRedraw = BeforeRedrawPenListPanel;
            AddSlots(PenListPanel, Device.MaxPenCount, ExecutePen);
            CreatePenPanel();
            item = GMPanel.AddItem("События");                  // 6
            CreateEventPanel(item);
            item = GMPanel.AddItem("Экраны");                   // 7
            CreateScreenPanel(item);
            AddSeparator(GMPanel);                              // 8
            item = GMPanel.AddItem("Пользователи");             // 9
            CreateUserPanel(item);
            item = GMPanel.AddItem("Настройки Ethernet");       // 10
            // Items 10 and 11 each run their own handler (ExecuteEthernetPanel, ExecuteTests) and
            // also own a next panel.
            item.ExecuteItem = ExecuteEthernetPanel;
            CreateEthernetPanel(item);
            item = GMPanel.AddItem("Тесты");                    // 11
            item.ExecuteItem = ExecuteTests;
            CreateTestsPanel(item);
            // 12..16 открываются тем же правом, что и 9..11
            for (int i = 12; i < 17; i++)
            {
                // i only counts: i = 12..16 adds five separators, bringing GMPanel to 17 items,
                // indexes 0..16.
                AddSeparator(GMPanel);
            }
        }

        private void CreateRelayPanel(MenuItemClass parent)
        {
            // 100 fixed slots running ExecuteRelay; this count is a literal, not a Device
            // constant.
            RelayListPanel = parent.CreateNextPanel("Реле");
            RelayListPanel.Position = SubMenuPositionEnum.Paging;
            RelayListPanel.BeforeRedraw = BeforeRedrawRelayListPanel;
            AddSlots(RelayListPanel, 100, ExecuteRelay);

            // The properties panel hangs on slot 0 through GetItem(0) and is held in
            // RelayPropertiesPanel. Its items are 0 data list, 1 formula, 2 majority logic and 3
            // current value.
            RelayPropertiesPanel = RelayListPanel.GetItem(0).CreateNextPanel("Реле: ");
            RelayPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            RelayPropertiesPanel.BeforeRedraw = BeforeRedrawRelayPropertiesPanel;
            RelayPropertiesPanel.EscProcedure = OnExitRelayPropertiesPanel;
            MenuItemClass item;
            item = RelayPropertiesPanel.AddItem("Данные для вычислений");
            CreateDataListPanel(item, 20, BeforeRedrawRelayDataListPanel, AddRelData, DelRelData);
            // The formula uses ItemTypeEnum.EditFormula with bounds 0 and 0, so no numeric range
            // applies.
            item = RelayPropertiesPanel.AddItem("Расчёт: "); item.ValueLength = 180; item.ItemType = (byte)ItemTypeEnum.EditFormula; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = RelayPropertiesPanel.AddItem("Мажоритарная логика: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            // Active = false with AutoUpdate = true; every live-value item in this tree uses this
            // pair.
            item = RelayPropertiesPanel.AddItem("Текущее значение : "); item.ValueLength = 90; item.Active = false; item.AutoUpdate = true;
        }

        private void CreatePVIPanel(MenuItemClass parent)
        {
            PVIListPanel = parent.CreateNextPanel("Аналоговые выходы");
            PVIListPanel.Position = SubMenuPositionEnum.Paging;
            PVIListPanel.BeforeRedraw = BeforeRedrawPVIListPanel;
            AddSlots(PVIListPanel, 100, ExecutePVI);

            // Same shape as the relay properties: 0 data list, 1 formula, 2 output type, 3 upper
            // and 4 lower bound (both -9999.99..9999.99), 5 current value.
            PVIPropertiesPanel = PVIListPanel.GetItem(0).CreateNextPanel("Аналог. выход: ");
            PVIPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            PVIPropertiesPanel.BeforeRedraw = BeforeRedrawPVIPropertiesPanel;
            PVIPropertiesPanel.EscProcedure = OnExitPVIPropertiesPanel;
            MenuItemClass item;
            item = PVIPropertiesPanel.AddItem("Данные для вычислений");
            CreateDataListPanel(item, 20, BeforeRedrawPVIDataListPanel, AddPVIData, DelPVIData);
            item = PVIPropertiesPanel.AddItem("Расчёт: "); item.ValueLength = 180; item.ItemType = (byte)ItemTypeEnum.EditFormula; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = PVIPropertiesPanel.AddItem("Тип выхода: "); item.ValueLength = 120; item.ExecuteItem = ExecuteListPar;
            item = PVIPropertiesPanel.AddItem("Верхняя граница: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = -9999.99; item.MaxVal = 9999.99; item.ExecuteItem = ExecuteDevicePar;
            item = PVIPropertiesPanel.AddItem("Нижняя граница: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = -9999.99; item.MaxVal = 9999.99; item.ExecuteItem = ExecuteDevicePar;
            item = PVIPropertiesPanel.AddItem("Текущее значение : "); item.ValueLength = 90; item.Active = false; item.AutoUpdate = true;
        }

        private void CreatePIDPanel(MenuItemClass parent)
        {
            PIDListPanel = parent.CreateNextPanel("ПИД-регуляторы");
            PIDListPanel.Position = SubMenuPositionEnum.Paging;
            PIDListPanel.BeforeRedraw = BeforeRedrawPIDListPanel;
            // Slots are counted by Device.MaxPeriferalsCount, one per module, rather than by a PID
            // count.
            AddSlots(PIDListPanel, Device.MaxPeriferalsCount, ExecutePID);

            // Items 0 and 1 are the two regulators, 2 and 3 the current outputs, 4 and 5 the
            // discrete inputs.
            PIDPropertiesPanel = PIDListPanel.GetItem(0).CreateNextPanel("Модуль: ");
            PIDPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            PIDPropertiesPanel.BeforeRedraw = BeforeRedrawPIDPropertiesPanel;
            PIDPropertiesPanel.EscProcedure = OnExitPIDPropertiesPanel;
            MenuItemClass item;
            item = PIDPropertiesPanel.AddItem("ПИД 1"); item.ExecuteItem = ExecutePIDreg;
            // Both regulators use the same builder and differ only in the BeforeRedraw handler;
            // each call creates a separate panel with identical items.
            CreatePIDregPanel(item, BeforeRedrawPID1DataPanel);
            item = PIDPropertiesPanel.AddItem("ПИД 2"); item.ExecuteItem = ExecutePIDreg;
            CreatePIDregPanel(item, BeforeRedrawPID2DataPanel);
            item = PIDPropertiesPanel.AddItem("Токовый выход 1");
            CreatePIDCurrPanel(item, BeforeRedrawPIDCurr1);
            item = PIDPropertiesPanel.AddItem("Токовый выход 2");
            CreatePIDCurrPanel(item, BeforeRedrawPIDCurr2);
            item = PIDPropertiesPanel.AddItem("Дискр. вход 1: "); item.ValueLength = 130; item.ExecuteItem = ExecuteListPar;
            item = PIDPropertiesPanel.AddItem("Дискр. вход 2: "); item.ValueLength = 130; item.ExecuteItem = ExecuteListPar;
        }

        /// <summary>
        /// Параметры регулятора в порядке ExecutePIDreg (пункты 0..16).
        /// </summary>
        private void CreatePIDregPanel(MenuItemClass parent, Menu_BeforeRedraw_Handler beforeRedraw)
        {
            // Each call creates a new local panel, so the two regulators share no items.
            SubMenuPanel PIDregPanel = parent.CreateNextPanel("ПИД");
            PIDregPanel.Position = SubMenuPositionEnum.Paging;
            PIDregPanel.BeforeRedraw = beforeRedraw;
            MenuItemClass item;
            item = PIDregPanel.AddItem("Источник данных: "); item.ValueLength = 100; item.ExecuteItem = ExecuteListPar;
            item = PIDregPanel.AddItem("Источник уставки: "); item.ValueLength = 100; item.ExecuteItem = ExecuteListPar;
            // Setpoint -9999.99..9999.99, dead band 0..9999.
            item = PIDregPanel.AddItem("Уставка: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = -9999.99; item.MaxVal = 9999.99; item.ExecuteItem = ExecuteDevicePar;
            item = PIDregPanel.AddItem("Зона нечувствительности: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = 0; item.MaxVal = 9999; item.ExecuteItem = ExecuteDevicePar;
            item = PIDregPanel.AddItem("Направление работы: "); item.ValueLength = 100; item.ExecuteItem = ExecuteListPar;
            item = PIDregPanel.AddItem("Тип регулирования: "); item.ValueLength = 100; item.ExecuteItem = ExecuteListPar;
            // Kp 0..999.99; Ti and Td below allow 0..9999, maximum power 0..100, minimum switching
            // time 0..500 and PWM period 0..100.
            item = PIDregPanel.AddItem("Кп: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = 0; item.MaxVal = 999.99; item.ExecuteItem = ExecuteDevicePar;
            item = PIDregPanel.AddItem("Учитывать Кп: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = PIDregPanel.AddItem("Ти: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = 0; item.MaxVal = 9999; item.ExecuteItem = ExecuteDevicePar;
            item = PIDregPanel.AddItem("Тд: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = 0; item.MaxVal = 9999; item.ExecuteItem = ExecuteDevicePar;
            item = PIDregPanel.AddItem("Макс. мощность, %: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = 0; item.MaxVal = 100; item.ExecuteItem = ExecuteDevicePar;
            item = PIDregPanel.AddItem("Мин. время перекл.: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = 0; item.MaxVal = 500; item.ExecuteItem = ExecuteDevicePar;
            item = PIDregPanel.AddItem("Период ШИМ: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = 0; item.MaxVal = 100; item.ExecuteItem = ExecuteDevicePar;
            // Items 13 and 14 each have their own Execute handler, and their relay panels differ
            // only in EscProcedure.
            item = PIDregPanel.AddItem("Управляющие реле 1"); item.ExecuteItem = ExecutePID11;
            CreatePIDrelPanel(item, OnExitPID1relPanel);
            item = PIDregPanel.AddItem("Управляющие реле 2"); item.ExecuteItem = ExecutePID12;
            CreatePIDrelPanel(item, OnExitPID2relPanel);
            item = PIDregPanel.AddItem("Автонастройка: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = PIDregPanel.AddItem("Пуск: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
        }

        private void CreatePIDrelPanel(MenuItemClass parent, Menu_SetVal_Handler onExit)
        {
            // The caption is taken from parent.Name, so the panel is titled after the item, e.g.
            // "Управляющие реле 1".
            SubMenuPanel PIDrelPanel = parent.CreateNextPanel(parent.Name);
            PIDrelPanel.Position = SubMenuPositionEnum.Paging;
            PIDrelPanel.EscProcedure = onExit;
            MenuItemClass item;
            for (int i = 1; i <= 4; i++)
            {
                // i runs 1..4, giving items "Реле 1: " to "Реле 4: " at indexes 0..3.
                item = PIDrelPanel.AddItem("Реле " + i.ToString() + ": "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            }
        }

        private void CreatePIDCurrPanel(MenuItemClass parent, Menu_BeforeRedraw_Handler beforeRedraw)
        {
            // Titled after its parent item like the relay panel, but with a BeforeRedraw handler
            // and no EscProcedure.
            SubMenuPanel PIDCurrPanel = parent.CreateNextPanel(parent.Name);
            PIDCurrPanel.Position = SubMenuPositionEnum.Paging;
            PIDCurrPanel.BeforeRedraw = beforeRedraw;
            MenuItemClass item;
            item = PIDCurrPanel.AddItem("Источник: "); item.ValueLength = 100; item.ExecuteItem = ExecuteListPar;
            item = PIDCurrPanel.AddItem("Тип выхода: "); item.ValueLength = 120; item.ExecuteItem = ExecuteListPar;
            item = PIDCurrPanel.AddItem("Верхняя граница: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = -9999.99; item.MaxVal = 9999.99; item.ExecuteItem = ExecuteDevicePar;
            item = PIDCurrPanel.AddItem("Нижняя граница: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditFloat; item.MinVal = -9999.99; item.MaxVal = 9999.99; item.ExecuteItem = ExecuteDevicePar;
        }

        /// <summary>
        /// Пункты 0..22 в порядке BeforeRedrawSettingsPanel. Сетевой адрес, адреса поиска и время
        /// ожидания заставки BeforeRedraw только показывает, их установщики прибора задаются здесь.
        /// </summary>
        private void CreateSettingsPanel(MenuItemClass parent)
        {
            SettingsPanel = parent.CreateNextPanel("Настройки прибора");
            SettingsPanel.Position = SubMenuPositionEnum.Paging;
            SettingsPanel.BeforeRedraw = BeforeRedrawSettingsPanel;
            SettingsPanel.EscProcedure = OnExitSettingsPanel;
            MenuItemClass item;
            item = SettingsPanel.AddItem("Имя прибора: "); item.ValueLength = 140; item.ItemType = (byte)ItemTypeEnum.EditString; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            // Items 1 and 2 are inactive and only show values.
            item = SettingsPanel.AddItem("Тип прибора: "); item.ValueLength = 140; item.Active = false;
            item = SettingsPanel.AddItem("Заводской номер: "); item.ValueLength = 90; item.Active = false;
            AddSeparator(SettingsPanel);                                                      // 3
            // Network address 1..240. ItemObject holds a VirtualKeyboardFullForm.Set_Val_Handler
            // bound to Device.Set_DevAddr, a receiver with the keyboard callback's string
            // signature.
            item = SettingsPanel.AddItem("Сетевой адрес: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 240;
            item.ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_DevAddr); item.ExecuteItem = ExecuteDevicePar;
            item = SettingsPanel.AddItem("Скорость обмена: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = SettingsPanel.AddItem("Протокол: "); item.ValueLength = 110; item.ExecuteItem = ExecuteListPar;
            item = SettingsPanel.AddItem("Чётность: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = SettingsPanel.AddItem("Стоп-биты: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            // Minimum search address 1..246, with Device.Set_MinAddrSearch as receiver.
            item = SettingsPanel.AddItem("Мин. адрес поиска: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 246;
            item.ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_MinAddrSearch); item.ExecuteItem = ExecuteDevicePar;
            // Maximum search address 1..247, with Device.Set_MaxAddrSearch as receiver.
            item = SettingsPanel.AddItem("Макс. адрес поиска: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 247;
            item.ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_MaxAddrSearch); item.ExecuteItem = ExecuteDevicePar;
            AddSeparator(SettingsPanel);                                                      // 11
            item = SettingsPanel.AddItem("Внешние устройства: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            AddSeparator(SettingsPanel);                                                      // 13
            AddSeparator(SettingsPanel);                                                      // 14
            item = SettingsPanel.AddItem("Конфигурации");                                     // 15 - резервное копирование
            CreateKonfPanel(item);
            item = SettingsPanel.AddItem("Заставка");                                         // 16
            CreateScrSavePanel(item);
            item = SettingsPanel.AddItem("Стартовый экран: "); item.ValueLength = 120; item.ExecuteItem = ExecuteListPar;
            item = SettingsPanel.AddItem("Листание экранов: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            // Item 19 is an Exec item with no panel.
            item = SettingsPanel.AddItem("Обновление ПО"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteProgramming;   // 19
            AddSeparator(SettingsPanel);                                                      // 20
            item = SettingsPanel.AddItem("Летнее время: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            AddSeparator(SettingsPanel);                                                      // 22
        }

        private void CreateScrSavePanel(MenuItemClass parent)
        {
            SubMenuPanel ScrSavePanel = parent.CreateNextPanel("Заставка");
            ScrSavePanel.Position = SubMenuPositionEnum.Paging;
            ScrSavePanel.BeforeRedraw = BeforeRedrawScrSavePanel;
            MenuItemClass item;
            item = ScrSavePanel.AddItem("Включение по событию: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            // The event item runs AddScreenSygnalData rather than a list or edit handler.
            item = ScrSavePanel.AddItem("Событие: "); item.ValueLength = 120; item.ExecuteItem = AddScreenSygnalData;
            AddSeparator(ScrSavePanel);
            item = ScrSavePanel.AddItem("Отключение по времени: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            // Wait time 1..60 minutes, received by Device.Set_WaitTime; panel items are 0, 1,
            // separator 2, 3 and 4.
            item = ScrSavePanel.AddItem("Время ожидания, мин.: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 60;
            item.ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_WaitTime); item.ExecuteItem = ExecuteDevicePar;
        }

        private void CreateKonfPanel(MenuItemClass parent)
        {
            SubMenuPanel KonfPanel = parent.CreateNextPanel("Конфигурации");
            KonfPanel.Position = SubMenuPositionEnum.Paging;
            MenuItemClass item;
            SubMenuPanel KonfListPanel;
            // Items: 0 load, 1 save as, 2 new, 3 delete, 4 load from USB, 5 save to USB.
            item = KonfPanel.AddItem("Загрузить"); item.ExecuteItem = ExecuteKonfLoad;
            KonfListPanel = item.CreateNextPanel("Загрузить");
            KonfListPanel.Position = SubMenuPositionEnum.Paging;
            KonfListPanel.BeforeRedraw = BeforeRedrawKonfLoadPanel;
            AddSlots(KonfListPanel, 50, ExecuteLoad);
            item = KonfPanel.AddItem("Сохранить как..."); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteSave;
            item = KonfPanel.AddItem("Новая"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteNew;
            // Delete shares ExecuteKonfLoad and BeforeRedrawKonfLoadPanel with Load; only the slot
            // handler differs, ExecuteKonfDel instead of ExecuteLoad.
            item = KonfPanel.AddItem("Удалить"); item.ExecuteItem = ExecuteKonfLoad;
            KonfListPanel = item.CreateNextPanel("Удалить");
            KonfListPanel.Position = SubMenuPositionEnum.Paging;
            KonfListPanel.BeforeRedraw = BeforeRedrawKonfLoadPanel;
            AddSlots(KonfListPanel, 50, ExecuteKonfDel);
            item = KonfPanel.AddItem("Загрузить с USB"); item.ExecuteItem = ExecuteUSBKonfLoad;
            // KonfListPanel is reused, and each assignment is a new panel; the USB list has its
            // own BeforeRedraw and ExecuteUSBLoad slots.
            KonfListPanel = item.CreateNextPanel("Загрузить с USB");
            KonfListPanel.Position = SubMenuPositionEnum.Paging;
            KonfListPanel.BeforeRedraw = BeforeRedrawUSBKonfLoadPanel;
            AddSlots(KonfListPanel, 50, ExecuteUSBLoad);
            item = KonfPanel.AddItem("Сохранить на USB"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteUSBSave;
        }

        /// <summary>
        /// Периферия: список устройств (свойства, каналы, копирование) и поиск устройств.
        /// </summary>
        private void CreatePerifPanel(MenuItemClass parent)
        {
            SubMenuPanel PerifPanel = parent.CreateNextPanel("Периферийные устройства");
            PerifPanel.Position = SubMenuPositionEnum.Paging;
            MenuItemClass item;
            item = PerifPanel.AddItem("Список устройств");
            PerifListPanel = item.CreateNextPanel("Устройства");
            PerifListPanel.Position = SubMenuPositionEnum.Paging;
            // The device list sets both CanAddedFunc and CanAdded, and has one slot per possible
            // peripheral.
            PerifListPanel.CanAddedFunc = AddPeriferal;
            PerifListPanel.CanAdded = true;
            PerifListPanel.BeforeRedraw = BeforeRedrawPerifListPanel;
            AddSlots(PerifListPanel, Device.MaxPeriferalsCount, ExecutePerif);
            item = PerifPanel.AddItem("Поиск устройств"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteRefreshPerif;

            // The properties hang on slot 0. Items: 0 name, 1 type, 2 address (1..247), 3
            // channels, 4 delete, 5 separator, 6 copy.
            PerifPropertiesPanel = PerifListPanel.GetItem(0).CreateNextPanel("Устройство: ");
            PerifPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            PerifPropertiesPanel.BeforeRedraw = BeforeRedrawPerifPropertiesPanel;
            PerifPropertiesPanel.EscProcedure = OnExitPerifPropertiesPanel;
            item = PerifPropertiesPanel.AddItem("Имя : "); item.ValueLength = 140; item.ItemType = (byte)ItemTypeEnum.EditString; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = PerifPropertiesPanel.AddItem("Тип : "); item.ValueLength = 140; item.ExecuteItem = ExecuteListPar;
            item = PerifPropertiesPanel.AddItem("Адрес : "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 247; item.ExecuteItem = ExecuteDevicePar;
            item = PerifPropertiesPanel.AddItem("Каналы");
            // 100 channel slots running ExecuteChannal, with AddChannal as the add handler.
            ChanListPanel = item.CreateNextPanel("Каналы");
            ChanListPanel.Position = SubMenuPositionEnum.Paging;
            ChanListPanel.CanAddedFunc = AddChannal;
            ChanListPanel.BeforeRedraw = BeforeRedrawChanListPanel;
            AddSlots(ChanListPanel, 100, ExecuteChannal);
            // CreateChanPanel takes no arguments and is called after ChanListPanel has been
            // assigned.
            CreateChanPanel();
            item = PerifPropertiesPanel.AddItem("Удалить устройство "); item.ExecuteItem = DelPeriferal;
            AddSeparator(PerifPropertiesPanel);
            item = PerifPropertiesPanel.AddItem("Копировать ");
            // A numbered list of peripherals to copy from, one slot per possible device, each
            // running CopyPerifData.
            SubMenuPanel CopyPerifPanel = item.CreateNextPanel("Доступные устройства");
            CopyPerifPanel.Position = SubMenuPositionEnum.Paging;
            CopyPerifPanel.Numerical = true;
            CopyPerifPanel.BeforeRedraw = BeforeRedrawCopyPerifListPanel;
            AddSlots(CopyPerifPanel, Device.MaxPeriferalsCount, CopyPerifData);
        }

        private void CreateEventPanel(MenuItemClass parent)
        {
            EventListPanel = parent.CreateNextPanel("События");
            EventListPanel.Position = SubMenuPositionEnum.Paging;
            EventListPanel.CanAddedFunc = AddEvent;
            EventListPanel.BeforeRedraw = BeforeRedrawEventListPanel;
            AddSlots(EventListPanel, Device.MaxEventCount, ExecuteEvent);

            // Items: 0 name, 1 colour, 2 data list, 3 formula, 4 current value, 5 delete.
            EventPropertiesPanel = EventListPanel.GetItem(0).CreateNextPanel("Событие: ");
            EventPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            EventPropertiesPanel.BeforeRedraw = BeforeRedrawEventPropertiesPanel;
            EventPropertiesPanel.EscProcedure = OnExitEventPropertiesPanel;
            MenuItemClass item;
            item = EventPropertiesPanel.AddItem("Имя: "); item.ValueLength = 120; item.ItemType = (byte)ItemTypeEnum.EditString; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = EventPropertiesPanel.AddItem("Цвет: ");
            CreateColorPanel(item, ExecuteEventColor);
            item = EventPropertiesPanel.AddItem("Данные для вычислений");
            // Events get 60 data slots, three times the relay count.
            CreateDataListPanel(item, 60, BeforeRedrawEventDataListPanel, AddEventData, DelEventData);
            item = EventPropertiesPanel.AddItem("Расчёт: "); item.ValueLength = 180; item.ItemType = (byte)ItemTypeEnum.EditFormula; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = EventPropertiesPanel.AddItem("Текущее значение : "); item.ValueLength = 90; item.Active = false; item.AutoUpdate = true;
            item = EventPropertiesPanel.AddItem("Удалить событие "); item.ExecuteItem = DelEvnt;
        }

        /// <summary>
        /// Экраны: пункты 0..13 в порядке ExecuteScreen и BeforeRedrawScreenPropertiesPanel.
        /// </summary>
        private void CreateScreenPanel(MenuItemClass parent)
        {
            ScreenListPanel = parent.CreateNextPanel("Экраны");
            ScreenListPanel.Position = SubMenuPositionEnum.Paging;
            ScreenListPanel.CanAddedFunc = AddScreen;
            ScreenListPanel.BeforeRedraw = BeforeRedrawScreenListPanel;
            AddSlots(ScreenListPanel, Device.MaxScreenCount, ExecuteScreen);

            // Items 0..13: name, type, layout, analog data, discrete data, two separators, chart,
            // histogram, table, rows, columns, mnemonic diagram, delete.
            ScreenPropertiesPanel = ScreenListPanel.GetItem(0).CreateNextPanel("Экран: ");
            ScreenPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            ScreenPropertiesPanel.BeforeRedraw = BeforeRedrawScreenPropertiesPanel;
            ScreenPropertiesPanel.EscProcedure = OnExitScreenPropertiesPanel;
            MenuItemClass item;
            SubMenuPanel DataListPanel;
            item = ScreenPropertiesPanel.AddItem("Имя: "); item.ValueLength = 120; item.ItemType = (byte)ItemTypeEnum.EditString; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = ScreenPropertiesPanel.AddItem("Тип экрана: "); item.ValueLength = 100; item.ExecuteItem = ExecuteListPar;
            item = ScreenPropertiesPanel.AddItem("Расположение: "); item.ValueLength = 100; item.ExecuteItem = ExecuteListPar;
            item = ScreenPropertiesPanel.AddItem("Аналоговые данные");
            // DataListPanel is reused: first the analog list, then a new discrete list.
            DataListPanel = item.CreateNextPanel("Аналоговые данные");
            DataListPanel.Position = SubMenuPositionEnum.Paging;
            DataListPanel.Numerical = true;
            DataListPanel.CanAddedFunc = AddAnalData;
            DataListPanel.CanAdded = true;
            DataListPanel.BeforeRedraw = BeforeRedrawAnalDataListPanel;
            // экран-таблица (тип 1) держит до 240 перьев
            AddSlots(DataListPanel, 240, DelAnalData);
            item = ScreenPropertiesPanel.AddItem("Дискретные данные");
            DataListPanel = item.CreateNextPanel("Дискретные данные");
            DataListPanel.Position = SubMenuPositionEnum.Paging;
            DataListPanel.Numerical = true;
            DataListPanel.CanAddedFunc = AddDiskrData;
            DataListPanel.CanAdded = true;
            DataListPanel.BeforeRedraw = BeforeRedrawDiskrDataListPanel;
            // Discrete data is capped at 16 slots.
            AddSlots(DataListPanel, 16, DelDiskrData);
            AddSeparator(ScreenPropertiesPanel);                                              // 5
            AddSeparator(ScreenPropertiesPanel);                                              // 6
            item = ScreenPropertiesPanel.AddItem("График: "); item.ValueLength = 60;
            // The field is assigned before CreateGraphikPanel, which reads GraphikPropertiesPanel
            // directly; the same order holds for the histogram and table panels below.
            GraphikPropertiesPanel = item.CreateNextPanel("График");
            CreateGraphikPanel();
            item = ScreenPropertiesPanel.AddItem("Гистограмма: "); item.ValueLength = 60;
            GistPropertiesPanel = item.CreateNextPanel("Гистограмма");
            CreateGistPanel();
            item = ScreenPropertiesPanel.AddItem("Таблица: "); item.ValueLength = 60;
            TablePropertiesPanel = item.CreateNextPanel("Таблица");
            CreateTablePanel();
            // Rows 1..20, columns 1..12.
            item = ScreenPropertiesPanel.AddItem("Количество строк: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 20; item.ExecuteItem = ExecuteDevicePar;
            item = ScreenPropertiesPanel.AddItem("Количество столбцов: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 12; item.ExecuteItem = ExecuteDevicePar;
            item = ScreenPropertiesPanel.AddItem("Мнемосхема"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteMnemoProp;
            item = ScreenPropertiesPanel.AddItem("Удалить экран "); item.ExecuteItem = DelScreen;
        }

        private void CreateGraphikPanel()
        {
            GraphikPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            GraphikPropertiesPanel.BeforeRedraw = BeforeRedrawGraphikPanel;
            GraphikPropertiesPanel.EscProcedure = OnExitGraphikPanel;
            MenuItemClass item;
            // Items: 0 show, 1 separator, 2 chart speed, 3 paper colour, 4 separator, 5 grid, 6
            // grid step, 7 scale divisions, 8 grid colour, 9 separator, 10..15 scale through date,
            // 16 font colour, 17 discrete.
            item = GraphikPropertiesPanel.AddItem("Отображать: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            AddSeparator(GraphikPropertiesPanel);
            item = GraphikPropertiesPanel.AddItem("Скорость диаграммы: "); item.ValueLength = 100; item.ExecuteItem = ExecuteListPar;
            item = GraphikPropertiesPanel.AddItem("Цвет бумаги: ");
            CreateColorPanel(item, ExecutePaperColor);
            AddSeparator(GraphikPropertiesPanel);
            item = GraphikPropertiesPanel.AddItem("Сетка: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            // Grid step 5..60; scale divisions 1..100.
            item = GraphikPropertiesPanel.AddItem("Шаг сетки: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 5; item.MaxVal = 60; item.ExecuteItem = ExecuteDevicePar;
            item = GraphikPropertiesPanel.AddItem("Делений шкалы: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 100; item.ExecuteItem = ExecuteDevicePar;
            item = GraphikPropertiesPanel.AddItem("Цвет сетки: ");
            CreateColorPanel(item, ExecuteGridColor);
            AddSeparator(GraphikPropertiesPanel);
            item = GraphikPropertiesPanel.AddItem("Шкала: "); item.ValueLength = 110; item.ExecuteItem = ExecuteListPar;
            item = GraphikPropertiesPanel.AddItem("Уставки: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = GraphikPropertiesPanel.AddItem("Перфорация: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = GraphikPropertiesPanel.AddItem("Перья: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = GraphikPropertiesPanel.AddItem("Время: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = GraphikPropertiesPanel.AddItem("Дата: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = GraphikPropertiesPanel.AddItem("Цвет шрифта: ");
            CreateColorPanel(item, ExecuteGrFontColor);
            item = GraphikPropertiesPanel.AddItem("Дискретные: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
        }

        private void CreateGistPanel()
        {
            GistPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            GistPropertiesPanel.BeforeRedraw = BeforeRedrawGistogrammPanel;
            GistPropertiesPanel.EscProcedure = OnExitGistPanel;
            MenuItemClass item;
            // Items: 0 show, 1 separator, 2 background colour, 3 divisions (1..100), 4 separator,
            // 5 scale, 6 table frame.
            item = GistPropertiesPanel.AddItem("Отображать: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            AddSeparator(GistPropertiesPanel);
            item = GistPropertiesPanel.AddItem("Цвет фона: ");
            CreateColorPanel(item, ExecuteBackColor);
            item = GistPropertiesPanel.AddItem("Делений шкалы: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 100; item.ExecuteItem = ExecuteDevicePar;
            AddSeparator(GistPropertiesPanel);
            item = GistPropertiesPanel.AddItem("Шкала: "); item.ValueLength = 110; item.ExecuteItem = ExecuteListPar;
            item = GistPropertiesPanel.AddItem("Рамка таблицы: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
        }

        private void CreateTablePanel()
        {
            TablePropertiesPanel.Position = SubMenuPositionEnum.Paging;
            TablePropertiesPanel.BeforeRedraw = BeforeRedrawTablePanel;
            TablePropertiesPanel.EscProcedure = OnExitTablePanel;
            MenuItemClass item;
            // Items: 0 show, 1 separator, 2 background colour, 3 max/min, 4 borders, 5 single
            // line, 6 centred.
            item = TablePropertiesPanel.AddItem("Отображать: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            AddSeparator(TablePropertiesPanel);
            item = TablePropertiesPanel.AddItem("Цвет фона: ");
            CreateColorPanel(item, ExecuteBackTColor);
            item = TablePropertiesPanel.AddItem("Макс./мин.: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = TablePropertiesPanel.AddItem("Границы: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = TablePropertiesPanel.AddItem("В одну строку: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = TablePropertiesPanel.AddItem("По центру: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
        }

        private void CreateUserPanel(MenuItemClass parent)
        {
            UserListPanel = parent.CreateNextPanel("Пользователи");
            UserListPanel.Position = SubMenuPositionEnum.Paging;
            UserListPanel.CanAddedFunc = AddUser;
            UserListPanel.BeforeRedraw = BeforeRedrawUserListPanel;
            // As many slots as the user-selection panel at the root, Device.MaxUsersCount.
            AddSlots(UserListPanel, Device.MaxUsersCount, ExecuteUser);

            // Items: 0 name, 1 password, 2 access rights, 3 delete.
            UserPropertiesPanel = UserListPanel.GetItem(0).CreateNextPanel("Пользователь: ");
            UserPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            UserPropertiesPanel.BeforeRedraw = BeforeRedrawUserPropertiesPanel;
            UserPropertiesPanel.EscProcedure = OnExitUserPropertiesPanel;
            MenuItemClass item;
            item = UserPropertiesPanel.AddItem("Имя: "); item.ValueLength = 120; item.ItemType = (byte)ItemTypeEnum.EditString; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = UserPropertiesPanel.AddItem("Пароль: "); item.ValueLength = 100;
            // The item type is the keyboard's password code 8; in VirtualKeyboardFullForm that
            // mode starts empty, takes only letters and digits and masks the value.
            item.ItemType = (byte)VirtualKeyboardFullForm.Virtual_KeyboardFullForm_Type.Only_Letters_And_Kays; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = UserPropertiesPanel.AddItem("Права доступа");
            SubMenuPanel UserAccessListPanel = item.CreateNextPanel("Права доступа");
            UserAccessListPanel.Position = SubMenuPositionEnum.Paging;
            // CanAdded is set without a CanAddedFunc here.
            UserAccessListPanel.CanAdded = true;
            UserAccessListPanel.BeforeRedraw = BeforeRedrawUserAccessListPanel;
            // полный доступ и каждое право из AccessArray
            AddSlots(UserAccessListPanel, Constants_Enums.AccessArray.Length + 1, DelUserAccessRecord);
            // "Добавить" открывает список прав: индекс пункта - номер права
            SubMenuPanel AccessAddPanel = UserAccessListPanel.GetItem(UserAccessListPanel.ItemsCount - 1).CreateNextPanel("Права");
            // ItemsCount - 1 is the last of the AccessArray.Length + 1 slots: with n rights the
            // slots are 0..n, and the panel hangs on slot n.
            AccessAddPanel.Position = SubMenuPositionEnum.Paging;
            for (int i = 0; i < Constants_Enums.AccessArray.Length; i++)
            {
                // Each item's text comes from AccessArray[i], so index i is the right's index, the
                // numbering also used by RMTMenu.AccessType (8, 9, 10).
                item = AccessAddPanel.AddItem(Constants_Enums.AccessArray[i]); item.ExecuteItem = AddUserAccessRecord;
            }
            item = UserPropertiesPanel.AddItem("Удалить пользователя "); item.ExecuteItem = DelUser;
        }

        private void CreateEthernetPanel(MenuItemClass parent)
        {
            EthernetPanel = parent.CreateNextPanel("Настройки Ethernet");
            EthernetPanel.Position = SubMenuPositionEnum.Paging;
            EthernetPanel.BeforeRedraw = BeforeRedrawEthernetPanel;
            EthernetPanel.EscProcedure = OnExitEthernetPanel;
            MenuItemClass item;
            // Items: 0 address mode, 1 MAC, 2 IP, 3 mask, 4 gateway, 5 TCP port.
            item = EthernetPanel.AddItem("Получение адреса: "); item.ValueLength = 110; item.ExecuteItem = ExecuteListPar;
            // Address fields use EditFormula with bounds 0 and 0, so no numeric range applies.
            item = EthernetPanel.AddItem("MAC-адрес: "); item.ValueLength = 140; item.ItemType = (byte)ItemTypeEnum.EditFormula; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = EthernetPanel.AddItem("IP-адрес: "); item.ValueLength = 140; item.ItemType = (byte)ItemTypeEnum.EditFormula; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = EthernetPanel.AddItem("Маска подсети: "); item.ValueLength = 140; item.ItemType = (byte)ItemTypeEnum.EditFormula; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = EthernetPanel.AddItem("Шлюз: "); item.ValueLength = 140; item.ItemType = (byte)ItemTypeEnum.EditFormula; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            // Port 1..65535, every nonzero 16-bit port number.
            item = EthernetPanel.AddItem("Порт TCP: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 1; item.MaxVal = 65535; item.ExecuteItem = ExecuteDevicePar;
        }

        private void CreateTestsPanel(MenuItemClass parent)
        {
            SubMenuPanel TestsPanel = parent.CreateNextPanel("Тесты");
            TestsPanel.Position = SubMenuPositionEnum.Paging;
            MenuItemClass item;
            // Six Exec items; only item 0 shows a value (width 60).
            item = TestsPanel.AddItem("Эмуляция входных значений: "); item.ValueLength = 60; item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteChEmul;
            item = TestsPanel.AddItem("Реле уставок"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteRelUstTest;
            item = TestsPanel.AddItem("Тест устройств ввода/вывода"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteIOTest;
            item = TestsPanel.AddItem("Тест клавиатуры"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteKeybTest;
            item = TestsPanel.AddItem("Тест дискретных входов/выходов"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteDIOTest;
            item = TestsPanel.AddItem("Тест USB"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteUSBTest;
        }
        #endregion

        #region Просмотр данных
        /// <summary>
        /// Пункты 0 и 1 получают значения в ExecuteWatch.
        /// </summary>
        private void CreateWatchPanel(MenuItemClass parent)
        {
            SubMenuPanel WatchPanel = parent.CreateNextPanel("Просмотр данных");
            WatchPanel.Position = SubMenuPositionEnum.Paging;
            MenuItemClass item;
            // Item 0 runs ExecuteScreensSel and opens a list with one slot per possible screen.
            item = WatchPanel.AddItem("Экран: "); item.ValueLength = 120; item.ExecuteItem = ExecuteScreensSel;
            ScreensPanel = item.CreateNextPanel("Экраны");
            ScreensPanel.Position = SubMenuPositionEnum.Paging;
            ScreensPanel.BeforeRedraw = BeforeRedrawScreensPanel;
            AddSlots(ScreensPanel, Device.MaxScreenCount, ExecuteScreens);
            item = WatchPanel.AddItem("Данные: "); item.ValueLength = 90;
            DataTypePanel = item.CreateNextPanel("Данные");
            DataTypePanel.Position = SubMenuPositionEnum.Paging;
            DataTypePanel.BeforeRedraw = BeforeRedrawDataTypePanel;
            // One item per TypeOfScreenDataList entry, in list order, all running ExecuteDataType.
            foreach (string str in Constants_Enums.TypeOfScreenDataList)
            {
                item = DataTypePanel.AddItem(str); item.ExecuteItem = ExecuteDataType;
            }
            item = WatchPanel.AddItem("Отчёты"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteWatchReports;
        }
        #endregion

        #region Архив
        private void CreateArchivePanel(MenuItemClass parent)
        {
            SubMenuPanel ArchivePanel = parent.CreateNextPanel("Архив");
            ArchivePanel.Position = SubMenuPositionEnum.Paging;
            MenuItemClass item;
            // Items: 0 archiving parameters, 1 reports, 2 logs, 3 archive work.
            item = ArchivePanel.AddItem("Параметры архивации");
            CreateRegistrPanel(item);
            item = ArchivePanel.AddItem("Отчёты");
            CreateReportPanel(item);
            item = ArchivePanel.AddItem("Журналы");
            SubMenuPanel LogPanel = item.CreateNextPanel("Журналы");
            LogPanel.Position = SubMenuPositionEnum.Paging;
            // The log panel runs OnCloseLogMenu on Escape; its four items are Exec items.
            LogPanel.EscProcedure = OnCloseLogMenu;
            item = LogPanel.AddItem("Журнал ошибок"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteErrLog;
            item = LogPanel.AddItem("Журнал событий"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteEvntLog;
            item = LogPanel.AddItem("Выгрузка журналов"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteCopyLogs;
            item = LogPanel.AddItem("Версии оборудования и ПО"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteVIPLogs;
            // 3 - только супервизору (BeforeRedrawMainPanel)
            item = ArchivePanel.AddItem("Работа с архивами"); item.Type = ItemTypeEnum.Exec; item.ExecuteItem = ExecuteArhWorkSel;
        }

        /// <summary>
        /// Пункты 0..15 в порядке BeforeRedrawRegistrPanel; 0 и 7 - заголовки разделов.
        /// Время задаётся в пределах суток (MaxVal = 0 у TimeSForm).
        /// </summary>
        private void CreateRegistrPanel(MenuItemClass parent)
        {
            SubMenuPanel RegistrPanel = parent.CreateNextPanel("Параметры архивации");
            RegistrPanel.Position = SubMenuPositionEnum.Paging;
            RegistrPanel.BeforeRedraw = BeforeRedrawRegistrPanel;
            MenuItemClass item;
            // Items 0 and 7 are inactive headers.
            item = RegistrPanel.AddItem("Типовая архивация:"); item.Active = false;
            item = RegistrPanel.AddItem("Постоянно: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = RegistrPanel.AddItem("По времени: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            // Time items set no ItemType and use ExecuteTimePar with bounds 0 and 0.
            item = RegistrPanel.AddItem("Время начала: "); item.ValueLength = 90; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteTimePar;
            item = RegistrPanel.AddItem("Время окончания: "); item.ValueLength = 90; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteTimePar;
            item = RegistrPanel.AddItem("По событию: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = RegistrPanel.AddItem("По кнопке: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = RegistrPanel.AddItem("Ускоренная архивация:"); item.Active = false;
            item = RegistrPanel.AddItem("По времени: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = RegistrPanel.AddItem("Время начала: "); item.ValueLength = 90; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteTimePar;
            item = RegistrPanel.AddItem("Время окончания: "); item.ValueLength = 90; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteTimePar;
            // Index 11; pre-history and post-history at 14 and 15 also use ExecuteTimePar.
            AddSeparator(RegistrPanel);
            item = RegistrPanel.AddItem("По событию: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = RegistrPanel.AddItem("Режим: "); item.ValueLength = 130; item.ExecuteItem = ExecuteListPar;
            item = RegistrPanel.AddItem("Предыстория: "); item.ValueLength = 90; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteTimePar;
            item = RegistrPanel.AddItem("Послеистория: "); item.ValueLength = 90; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteTimePar;
        }

        /// <summary>
        /// Отчёты: пункты 0..22 в порядке ExecuteReport.
        /// </summary>
        private void CreateReportPanel(MenuItemClass parent)
        {
            ReportListPanel = parent.CreateNextPanel("Отчёты");
            ReportListPanel.Position = SubMenuPositionEnum.Paging;
            ReportListPanel.CanAddedFunc = AddReport;
            ReportListPanel.BeforeRedraw = BeforeRedrawReportListPanel;
            // One slot per possible report, Device.MaxReportCount, each running ExecuteReport.
            AddSlots(ReportListPanel, Device.MaxReportCount, ExecuteReport);

            ReportPropertiesPanel = ReportListPanel.GetItem(0).CreateNextPanel("Отчёт: ");
            ReportPropertiesPanel.Position = SubMenuPositionEnum.Paging;
            ReportPropertiesPanel.BeforeRedraw = BeforeRedrawReportPropertiesPanel;
            ReportPropertiesPanel.EscProcedure = OnExitReportPropertiesPanel;
            MenuItemClass item;
            // Items 0 and 3 are edited as text and formula with bounds 0 and 0.
            item = ReportPropertiesPanel.AddItem("Имя: "); item.ValueLength = 120; item.ItemType = (byte)ItemTypeEnum.EditString; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            item = ReportPropertiesPanel.AddItem("Тип отчёта: "); item.ValueLength = 110; item.ExecuteItem = ExecuteListPar;
            item = ReportPropertiesPanel.AddItem("Данные для вычислений");
            CreateDataListPanel(item, 60, BeforeRedrawReportDataListPanel, AddReportData, DelReportData);
            item = ReportPropertiesPanel.AddItem("Расчёт: "); item.ValueLength = 180; item.ItemType = (byte)ItemTypeEnum.EditFormula; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            // Units use ItemTypeEnum.EditRazm, like the integral units at index 19.
            item = ReportPropertiesPanel.AddItem("Единицы измерения: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditRazm; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            // Items 5..11 are live values: current, start, end, average, maximum, minimum,
            // integral.
            item = ReportPropertiesPanel.AddItem("Текущее значение: "); item.ValueLength = 140; item.Active = false; item.AutoUpdate = true;
            item = ReportPropertiesPanel.AddItem("Начало: "); item.ValueLength = 140; item.Active = false; item.AutoUpdate = true;
            item = ReportPropertiesPanel.AddItem("Окончание: "); item.ValueLength = 140; item.Active = false; item.AutoUpdate = true;
            item = ReportPropertiesPanel.AddItem("Среднее: "); item.ValueLength = 140; item.Active = false; item.AutoUpdate = true;
            item = ReportPropertiesPanel.AddItem("Максимум: "); item.ValueLength = 140; item.Active = false; item.AutoUpdate = true;
            item = ReportPropertiesPanel.AddItem("Минимум: "); item.ValueLength = 140; item.Active = false; item.AutoUpdate = true;
            item = ReportPropertiesPanel.AddItem("Интеграл: "); item.ValueLength = 140; item.Active = false; item.AutoUpdate = true;
            item = ReportPropertiesPanel.AddItem("Период: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            // Sync hour 0..23, one value per hour of a day.
            item = ReportPropertiesPanel.AddItem("Час синхронизации: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditUInt; item.MinVal = 0; item.MaxVal = 23; item.ExecuteItem = ExecuteDevicePar;
            // Item 14 runs AddSygnalData rather than an edit or list handler.
            item = ReportPropertiesPanel.AddItem("Объект синхронизации: "); item.ValueLength = 120; item.ExecuteItem = AddSygnalData;
            AddSeparator(ReportPropertiesPanel);                                              // 15
            item = ReportPropertiesPanel.AddItem("Интегрирование: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = ReportPropertiesPanel.AddItem("Отрицательный расход: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = ReportPropertiesPanel.AddItem("Шкала времени: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = ReportPropertiesPanel.AddItem("Ед. изм. интеграла: "); item.ValueLength = 90; item.ItemType = (byte)ItemTypeEnum.EditRazm; item.MinVal = 0; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
            AddSeparator(ReportPropertiesPanel);                                              // 20
            // Items 21 and 22 follow the separator at 20.
            item = ReportPropertiesPanel.AddItem("Состояние: "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
            item = ReportPropertiesPanel.AddItem("Удалить отчёт "); item.ExecuteItem = DelReport;
        }
        #endregion
    }
}
