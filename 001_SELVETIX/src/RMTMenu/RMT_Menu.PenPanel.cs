/*
 * Builds the menu tree for editing one pen: a properties panel hung off the first item of
 * PenListPanel, with child panels for units, color, calculation data, setpoints, trends and
 * copying. Each child panel comes from CreateNextPanel on the item that leads to it, and its setup
 * is skipped when that call returns null, so a partial tree never leads to a null dereference
 * here. Edits go to shared handlers such as ExecuteDevicePar, ExecuteListPar and ExecuteTimePar.
 * List panels get BeforeRedraw callbacks and pools of hidden placeholder items. The panels stored
 * in fields (PenPropertiesPanel, RazmSelectPanel, UstListPanel, UstPropertiesPanel, TrdListPanel,
 * TrdPropertiesPanel) are reachable from the rest of the class.
 */
using System;
using System.Windows.Forms;
using SELVETIX.Variables;
using MenuVALMETRA;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        /// <summary>
        /// Создает панель свойств перья
        /// </summary>
        private void CreatePenPanel()
        {
            // PenListPanel must already exist and hold an item at index 0, because the result of
            // GetItem(0) is used directly; the single properties panel is attached to that first
            // item.
            PenPropertiesPanel = PenListPanel.GetItem(0).CreateNextPanel("Перо: ");
            // If CreateNextPanel gives null, no pen items are built at all and PenPropertiesPanel
            // stays null for other methods.
            if (PenPropertiesPanel != null)
            {
                PenPropertiesPanel.BeforeRedraw = BeforeRedrawPenPropertiesPanel;
                PenPropertiesPanel.EscProcedure = OnExitPenPropertiesPanel;
                // One variable is reused for every item, so each property assignment applies to
                // the most recent AddItem result; after a nested sub-panel block it points at that
                // sub-panel's last item, not at the item that opened it.
                MenuVALMETRA.MenuItemClass item;
                // Pen name, edited as a string; MinVal and MaxVal are both set to 0 here.
                item = PenPropertiesPanel.AddItem("Имя: ");
                item.ValueLength = 120;
                item.ItemType = (byte)MenuVALMETRA.ItemTypeEnum.EditString;
                item.MinVal = 0;
                item.MaxVal = 0;
                item.ExecuteItem = ExecuteDevicePar;
                // Opens a sub-panel instead of editing in place, offering a choice of units from a
                // list or as free input.
                item = PenPropertiesPanel.AddItem("Единицы измерения");
                item.ValueLength = 100;
                item.Type = ItemTypeEnum.Next;

                // Редактирование размерности из списка
                RazmSelectPanel = item.CreateNextPanel("Ед. измерения");
                if (RazmSelectPanel != null)
                {
                    RazmSelectPanel.Position = SubMenuPositionEnum.Paging;
                    item = RazmSelectPanel.AddItem("Из списка   ");
                    item.ValueLength = 90;
                    item.ExecuteItem = ExecuteListPar;
                    item = RazmSelectPanel.AddItem("Произвольно   ");
                    item.ValueLength = 90;
                    // Free-form units input uses the EditRazm item type and shares the
                    // ExecuteDevicePar handler with the plain numeric fields.
                    item.ItemType = (byte)ItemTypeEnum.EditRazm;
                    item.MinVal = 0;
                    item.MaxVal = 0;
                    item.ExecuteItem = ExecuteDevicePar;
                }
                item = PenPropertiesPanel.AddItem("Цвет: ");
                item.ValueLength = 100;
                // The color panel is local, not stored in a field, so only this method configures
                // it.
                SubMenuPanel ColorListPanel = item.CreateNextPanel("Цвет ");
                if (ColorListPanel != null)
                {
                    ColorListPanel.Position = SubMenuPositionEnum.Paging;
                    ColorListPanel.Numerical = true;

                    // One item per entry of Constants_Enums.ColorList, each showing its color via
                    // ValColor; with 16 entries there would be 16 items, all routed to
                    // ExecutePenColor.
                    for (int i = 0; i < Constants_Enums.ColorList.Length; i++)
                    {
                        item = ColorListPanel.AddItem("    ");
                        item.ValueLength = 50;
                        item.ValColor = Constants_Enums.ColorList[i];
                        item.ExecuteItem = ExecutePenColor;
                    }
                }
                // Pen thickness is an unsigned integer limited to the range 1 through 5.
                item = PenPropertiesPanel.AddItem("Толщина: ");
                item.ValueLength = 100;
                item.ItemType = (byte)ItemTypeEnum.EditUInt;
                item.MinVal = 1;
                item.MaxVal = 5;
                item.ExecuteItem = ExecuteDevicePar;
                item = PenPropertiesPanel.AddItem("Данные для вычислений");
                item.Type = ItemTypeEnum.Next;
                // On a PMT49 device the calculation-data entry is hidden, but its sub-panel below
                // is still built.
                if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                    item.Visible = false;
                SubMenuPanel PenDataListPanel = item.CreateNextPanel("Исходные данные");
                if (PenDataListPanel != null)
                {
                    PenDataListPanel.Position = SubMenuPositionEnum.Paging;
                    PenDataListPanel.Numerical = true;
                    // Items in this list are numbered with a "D" prefix, and new entries go
                    // through AddPenData because CanAdded is on.
                    PenDataListPanel.PrefixNumerical = "D";
                    PenDataListPanel.CanAddedFunc = AddPenData;
                    PenDataListPanel.CanAdded = true;
                    PenDataListPanel.BeforeRedraw = BeforeRedrawPenDataListPanel;
                    // Exactly 70 placeholder slots are made, all hidden and all bound to
                    // DelPenData; none is visible when this method returns.
                    for (int i = 0; i < 70; i++)
                    {
                        item = PenDataListPanel.AddItem("need");
                        item.Visible = false;
                        item.ExecuteItem = DelPenData;
                    }
                }
                // The formula field is hidden on PMT49, matching the calculation-data entry above
                // it.
                item = PenPropertiesPanel.AddItem("Расчёт: ");
                if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                    item.Visible = false;
                item.ValueLength = 180;
                item.ItemType = (byte)ItemTypeEnum.EditFormula;
                item.MinVal = 0;
                item.MaxVal = 0;
                item.ExecuteItem = ExecuteDevicePar;
                // The current value has no ExecuteItem handler and is marked AutoUpdate.
                item = PenPropertiesPanel.AddItem("Текущее значение : ");
                item.AutoUpdate = true;
                item.ValueLength = 100;
                // Created with ExecuteListPar but hidden from the start, whatever the device type.
                item = PenPropertiesPanel.AddItem("Тип дискр. представления: ");
                item.ValueLength = 100;
                item.ExecuteItem = ExecuteListPar;
                item.Visible = false;

                // The maximum value change accepts floats from 0 to 9999.99, while the
                // missed-count and decimal-place fields below take unsigned integers from 0 to 5.
                item = PenPropertiesPanel.AddItem("Макс. изменение значения: ");
                item.ValueLength = 100;
                item.ItemType = (byte)ItemTypeEnum.EditFloat;
                item.MinVal = 0;
                item.MaxVal = 9999.99;
                item.ExecuteItem = ExecuteDevicePar;

                item = PenPropertiesPanel.AddItem("Макс. число пропущенных: ");
                item.ValueLength = 100;
                item.ItemType = (byte)ItemTypeEnum.EditUInt;
                item.MinVal = 0;
                item.MaxVal = 5;
                item.ExecuteItem = ExecuteDevicePar;

                item = PenPropertiesPanel.AddItem("Количество знаков после зап.: ");
                item.ValueLength = 100;
                item.ItemType = (byte)ItemTypeEnum.EditUInt;
                item.MinVal = 0;
                item.MaxVal = 5;
                item.ExecuteItem = ExecuteDevicePar;

                // The scale maximum and minimum share the range -9999 to 9999.
                item = PenPropertiesPanel.AddItem("Шкала макс.: ");
                item.ValueLength = 100;
                item.ItemType = (byte)ItemTypeEnum.EditFloat;
                item.MinVal = -9999;
                item.MaxVal = 9999;
                item.ExecuteItem = ExecuteDevicePar;

                item = PenPropertiesPanel.AddItem("Шкала мин.: ");
                item.ValueLength = 100;
                item.ItemType = (byte)ItemTypeEnum.EditFloat;
                item.MinVal = -9999;
                item.MaxVal = 9999;
                item.ExecuteItem = ExecuteDevicePar;

                // Уставки
                item = PenPropertiesPanel.AddItem("Уставки ");
                item.Type = ItemTypeEnum.Next;
                UstListPanel = item.CreateNextPanel("Уставки");
                if (UstListPanel != null)
                {

                    // The setpoint list uses Intersect positioning, unlike the Paging used by most
                    // other lists here.
                    UstListPanel.Position = SubMenuPositionEnum.Intersect;
                    UstListPanel.Numerical = true;
                    UstListPanel.CanAddedFunc = AddUst;
                    UstListPanel.CanAdded = true;
                    // This runs after CanAdded was set to true, so on PMT49 the later false wins
                    // and new setpoints cannot be added.
                    if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                        UstListPanel.CanAdded = false;
                    UstListPanel.BeforeRedraw = BeforeRedrawUstListPanel;
                    // Twenty hidden placeholder slots are made; unlike the data list, they get no
                    // ExecuteItem handler here.
                    for (int i = 0; i < 20; i++)
                    {
                        item = UstListPanel.AddItem("need");
                        item.Visible = false;
                    }

                    // создание панели уставок
                    UstPropertiesPanel = UstListPanel.GetItem(0).CreateNextPanel("Уставка: ");
                    if (UstPropertiesPanel != null)
                    {
                        UstPropertiesPanel.BeforeRedraw = BeforeRedrawUstPropertiesPanel;
                        UstPropertiesPanel.EscProcedure = OnExitUstPropertiesPanel;
                        // The setpoint name sets no ItemType, while the pen name above uses
                        // EditString.
                        item = UstPropertiesPanel.AddItem("Имя: ");
                        item.ValueLength = 90;
                        item.MinVal = 0;
                        item.MaxVal = 0;
                        item.ExecuteItem = ExecuteDevicePar;
                        item = UstPropertiesPanel.AddItem("Значение: ");
                        item.ValueLength = 90;
                        item.ItemType = (byte)ItemTypeEnum.EditFloat;
                        // Setpoint value spans -9999.99 to 9999.99, whereas hysteresis below is
                        // limited to 0 through 9999.99.
                        item.MinVal = -9999.99;
                        item.MaxVal = 9999.99;
                        item.ExecuteItem = ExecuteDevicePar;
                        item = UstPropertiesPanel.AddItem("Гистерезис: ");
                        item.ValueLength = 90;
                        item.ItemType = (byte)ItemTypeEnum.EditFloat;
                        item.MinVal = 0;
                        item.MaxVal = 9999.99;
                        item.ExecuteItem = ExecuteDevicePar;
                        // Type, significance and majority logic are all list choices handled by
                        // ExecuteListPar; significance is hidden on PMT49.
                        item = UstPropertiesPanel.AddItem("Тип: ");
                        item.ValueLength = 90;
                        item.ExecuteItem = ExecuteListPar;
                        item = UstPropertiesPanel.AddItem("Значимость: ");
                        item.ValueLength = 90;
                        if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                            item.Visible = false;
                        item.ExecuteItem = ExecuteListPar;
                        item = UstPropertiesPanel.AddItem("Мажоритарная логика:  ");
                        item.ValueLength = 90;
                        item.ExecuteItem = ExecuteListPar;
                        // The trigger delay is an unsigned integer from 0 to 3600 seconds.
                        item = UstPropertiesPanel.AddItem("Задержка срабатывания,сек.:    ");
                        item.ValueLength = 90;
                        item.ItemType = (byte)ItemTypeEnum.EditUInt;
                        item.MinVal = 0;
                        item.MaxVal = 3600;
                        item.ExecuteItem = ExecuteDevicePar;
                        // On PMT49 the delete action is hidden, which goes with setpoint adding
                        // being disabled above.
                        item = UstPropertiesPanel.AddItem("Удалить уставку");
                        if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                            item.Visible = false;
                        item.ExecuteItem = DelUst;
                    }
                }
                // Тренды
                item = PenPropertiesPanel.AddItem("Тренды ");
                item.Type = ItemTypeEnum.Next;
                // The trends entry is hidden on PMT49, yet its list and properties panels are
                // still built.
                if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                    item.Visible = false;
                TrdListPanel = item.CreateNextPanel("Тренды");
                if (TrdListPanel != null)
                {
                    // No Position is set for the trend list, unlike the setpoint list, so it keeps
                    // whatever default the panel has.
                    TrdListPanel.Numerical = true;
                    TrdListPanel.CanAddedFunc = AddTrd;
                    TrdListPanel.CanAdded = true;
                    TrdListPanel.BeforeRedraw = BeforeRedrawTrdListPanel;
                    // Twenty hidden trend slots are made, and the trend properties panel is then
                    // attached to slot 0.
                    for (int i = 0; i < 20; i++)
                    {
                        item = TrdListPanel.AddItem("need");
                        item.Visible = false;
                    }

                    // создание панели тренда
                    TrdPropertiesPanel = TrdListPanel.GetItem(0).CreateNextPanel("Тренд: ");
                    if (TrdPropertiesPanel != null)
                    {
                        TrdPropertiesPanel.BeforeRedraw = BeforeRedrawTrdPropertiesPanel;
                        TrdPropertiesPanel.EscProcedure = OnExitTrdPropertiesPanel;
                        item = TrdPropertiesPanel.AddItem("Имя: ");
                        item.ValueLength = 90;
                        item.MinVal = 0;
                        item.MaxVal = 0;
                        item.ExecuteItem = ExecuteDevicePar;
                        item = TrdPropertiesPanel.AddItem("Значение, ед/час: ");
                        item.ValueLength = 90;
                        item.ItemType = (byte)ItemTypeEnum.EditFloat;
                        item.MinVal = 0;
                        item.MaxVal = 9999.99;
                        item.ExecuteItem = ExecuteDevicePar;
                        item = TrdPropertiesPanel.AddItem("Тип: ");
                        item.ValueLength = 90;
                        item.ExecuteItem = ExecuteListPar;
                        // The calculation time is an unsigned integer from 5 to 10000 seconds.
                        item = TrdPropertiesPanel.AddItem("Время вычисления,сек.:    ");
                        item.ValueLength = 90;
                        item.ItemType = (byte)ItemTypeEnum.EditUInt;
                        item.MinVal = 5;
                        item.MaxVal = 10000;
                        item.ExecuteItem = ExecuteDevicePar;
                        item = TrdPropertiesPanel.AddItem("Удалить тренд");
                        item.ExecuteItem = DelTrd;
                    }
                }
                // Archiving and the saved value are list choices routed to ExecuteListPar.
                item = PenPropertiesPanel.AddItem("Архивация пера: ");
                item.ValueLength = 100;
                item.ExecuteItem = ExecuteListPar;

                item = PenPropertiesPanel.AddItem("Сохраняемое значение: ");
                item.ValueLength = 100;
                item.ExecuteItem = ExecuteListPar;

                // Both archiving periods use ExecuteTimePar rather than ExecuteDevicePar and set
                // no ItemType; the normal period is capped at 180 and the accelerated one at 120.
                item = PenPropertiesPanel.AddItem("Период тип. архивации: ");
                item.ValueLength = 100;
                item.MinVal = 0F;
                item.MaxVal = 180;
                item.ExecuteItem = ExecuteTimePar;

                item = PenPropertiesPanel.AddItem("Период ускор. архивации: ");
                item.ValueLength = 100;
                item.MinVal = 0F;
                item.MaxVal = 120;
                item.ExecuteItem = ExecuteTimePar;

                item = PenPropertiesPanel.AddItem("Индикация пера: ");
                item.ValueLength = 100;
                if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                    item.Visible = false;
                item.ExecuteItem = ExecuteListPar;
                // Deleting the pen is hidden on PMT49, like the other delete and add actions.
                item = PenPropertiesPanel.AddItem("Удалить перо ");
                item.ExecuteItem = DelPen;
                if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                    item.Visible = false;
                // The underscore line is marked inactive and has no handler.
                item = PenPropertiesPanel.AddItem("_________________________________________");
                item.Active = false;
                item = PenPropertiesPanel.AddItem("Копировать");
                item.Type = ItemTypeEnum.Next;
                SubMenuPanel CopyPenPanel = item.CreateNextPanel("Доступные перья");
                if (CopyPenPanel != null)
                {
                    CopyPenPanel.Position = SubMenuPositionEnum.Paging;
                    CopyPenPanel.Numerical = true;
                    CopyPenPanel.BeforeRedraw = BeforeRedrawCopyPenListPanel;
                    // One hidden slot is made per possible pen, up to Device.MaxPenCount, each
                    // bound to CopyPenData; BeforeRedrawCopyPenListPanel is the callback set to
                    // run before this list is drawn.
                    for (int i = 0; i < Device.MaxPenCount; i++)
                    {
                        item = CopyPenPanel.AddItem("need");
                        item.Visible = false;
                        item.ExecuteItem = CopyPenData;
                    }
                }
            }
        }
    }
}
