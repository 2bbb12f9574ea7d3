/*
 * Menu callbacks for the event, report and screen setting panels of the device menu. BeforeRedraw
 * handlers refill a panel's item slots just before it is drawn, either from a device collection
 * read under its SyncRoot lock or by binding the selected object's getters and setter delegates to
 * fixed slot indices. Execute, Add and Del handlers react to item presses, guard limits and ask
 * for confirmation through Message dialogs. OnExit handlers persist settings only when the panel
 * reports Changed. BeforeRedrawReportPropertiesPanel sets ReportPropertiesPanel.ParentItem, which
 * the report handlers after it read to find the report being edited. After each modal dialog only
 * the screen area the dialog covered is repainted.
 */
using System;
using OpenNETCF.Drawing;
using MenuVALMETRA;
using System.Windows.Forms;
using System.Drawing;
using SELVETIX.Variables;
using OpenNETCF;
using Menu;
using Menu.VirtualKeyboard;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        /// <summary>
        /// Fills the panel with the DPenClass entries of the event selected in EventListPanel. Any
        /// exception, for example when nothing is selected, is swallowed, and the panel keeps
        /// whatever slots were set before it.
        /// </summary>
        void BeforeRedrawEventDataListPanel(SubMenuPanel panel)
        {
            try
            {
                EventClass ev = (EventListPanel.SelectedItem.ItemObject as EventClass);
                // Hides and unbinds every slot except the last one, which this loop leaves as it
                // is; with 10 slots, slots 0 to 8 are cleared and slot 9 is untouched.
                for (int i = 0; i < panel.ItemsCount - 1; i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }
                int j = 0;
                // Holding the collection's SyncRoot while enumerating keeps other code that locks
                // the same root from changing the list during the foreach.
                lock (ev.Data.SyncRoot)
                {
                    foreach (DPenClass a in ev.Data)
                    {
                        MenuItemClass m = panel.GetItem(j);
                        // A null slot ends the fill, so entries beyond the panel's capacity are
                        // not shown.
                        if (m == null)
                            break;
                        m.Name = a.Name;
                        m.ItemObject = a;
                        if (a != null)
                            m.Visible = true;
                        j++;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The selected row index of the colour list panel is used as the colour code. The event is
        /// found two levels up: colour panel, then the item that opened it, then that item's
        /// panel's parent item. The panel is hidden and true returned even when the index is out of
        /// range.
        /// </summary>
        bool ExecuteEventColor(MenuVALMETRA.MenuItemClass item)
        {
            // The byte cast keeps only the low eight bits, so an index of 300 would become 44
            // before the range check.
            Byte color = (Byte)(item.ParentPanel.SelectedIndex);
            // Only codes inside ColorList are applied; with 16 colours, index 3 sets colour 3 and
            // index 20 changes nothing.
            if (color < Constants_Enums.ColorList.Length)
                ((item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject) as EventClass).Set_color(color);
            item.ParentPanel.Hide();
            return true;
        }

        /// <summary>
        /// Rebuilds the event list from Device.Event, with each visible slot bound to one event and
        /// leading to EventPropertiesPanel with that event as its ItemObject.
        /// </summary>
        void BeforeRedrawEventListPanel(SubMenuPanel panel)
        {
            // Setting CanAdded before the refill allows the panel to offer adding items.
            panel.CanAdded = true;
            for (int i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }

            lock (Device.Event.SyncRoot)
            {
                if (Device.Event.Count > 0)
                {
                    int j = 0;
                    foreach (EventClass r in Device.Event)
                    {
                        MenuItemClass m = panel.GetItem(j);
                        if (m == null)
                            break;
                        m.Name = r.Name;
                        // NextPanel makes pressing this slot open the event properties panel,
                        // which reads the event back from ItemObject.
                        m.NextPanel = EventPropertiesPanel;
                        m.ItemObject = r;
                        m.Visible = true;
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Ties the properties panel to the report item currently selected in ReportListPanel and
        /// titles it with that report's name. OnExitReportPropertiesPanel, AddReportData,
        /// DelReportData, AddSygnalData and SetReportCalcFunc read the report through this
        /// ParentItem, so it has to be set before they run.
        /// </summary>
        void BeforeRedrawReportPropertiesPanel(SubMenuPanel panel)
        { 
            panel.ParentItem = ReportListPanel.SelectedItem;
            panel.Name = "Отчёт: " + panel.ParentItem.Name;
        }

        /// <summary>
        /// Writes the report's settings only when something on the panel changed; a failed save
        /// shows a warning.
        /// </summary>
        void OnExitReportPropertiesPanel()
        {
            if (ReportPropertiesPanel.Changed)
            {
                ReportClass r = (ReportPropertiesPanel.ParentItem.ItemObject as ReportClass);
                if (!r.SaveSettings())
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, Constants_Enums.mbOk);
                    // The message box covers part of the parent panel, so only the rectangle it
                    // occupied is repainted.
                    ReportPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y
                        , Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Opens the add-data dialog for the current report while it holds fewer than MaxDataCount
        /// entries; with MaxDataCount 8 and 8 entries it warns and returns false instead.
        /// </summary>
        bool AddReportData(MenuVALMETRA.MenuItemClass item)
        {
            ReportClass r = (ReportPropertiesPanel.ParentItem.ItemObject as ReportClass);
            if (r.Data.Count < r.MaxDataCount)
            {
                // The dialog is placed 5 pixels left of the pressed item's right edge, level with
                // its top.
                AddDiskrForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                // r.AddData is handed to the dialog as the callback that receives the chosen data.
                AddDiskrForm.ShowDialog(r.AddData, false, false, false);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(AddDiskrForm.Location.X, AddDiskrForm.Location.Y
                    , AddDiskrForm.Size.Width, AddDiskrForm.Size.Height));
                return true;
            }
            else
            {
                Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, Constants_Enums.mbOk);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y
                    , Message.Size.Width, Message.Size.Height));
                return false;
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the report data entry at the selected row of this
        /// list panel. The dialog area is repainted whichever answer is given, and any exception
        /// makes the handler return false.
        /// </summary>
        bool DelReportData(MenuVALMETRA.MenuItemClass item)
        {
            try
            {
                if (Message.ShowDialog(Constants_Enums.DelDataStrText, Constants_Enums.DelDataStrCaption, Constants_Enums.mbYesNo) == DialogResult.Yes)
                {
                    ReportClass r = (ReportPropertiesPanel.ParentItem.ItemObject as ReportClass);
                    // The row index is used directly as the index into the report's Data list;
                    // BeforeRedrawReportDataListPanel fills rows in Data order, so the two line up
                    // while every entry fits in the panel.
                    r.RemoveDataAt(item.ParentPanel.SelectedIndex);
                    // FillHide is called after removal so the list panel no longer shows the
                    // removed row.
                    item.ParentPanel.FillHide();
                }
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y
                    , Message.Size.Width, Message.Size.Height));
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Opens the same dialog as AddReportData but with AddSyncObject as the callback. No
        /// capacity check is made here, and the whole panel is redrawn rather than just the
        /// dialog's area.
        /// </summary>
        bool AddSygnalData(MenuVALMETRA.MenuItemClass item)
        {
            ReportClass r = (ReportPropertiesPanel.ParentItem.ItemObject as ReportClass);
            AddDiskrForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
            AddDiskrForm.ShowDialog(r.AddSyncObject, true, true);
            item.ParentPanel.Redraw();
            return true;
        }

        /// <summary>
        /// Adds a new, unnamed report unless the device reports low memory or Device.MaxReportCount
        /// is reached; each refusal shows a warning and returns false.
        /// </summary>
        bool AddReport(MenuVALMETRA.MenuItemClass item)
        {
            if (Device.LowMemory)
            {
                Message.ShowDialog(Constants_Enums.MemWarningText, Constants_Enums.WarningCaption, Constants_Enums.mbOk);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y
                    , Message.Size.Width, Message.Size.Height));
                return false;
            }
            else
            {
                if (Device.Report.Count < Device.MaxReportCount)
                {
                    ReportClass r = Device.AddReport("");
                    // The new report's settings are written at once, before any property is
                    // edited.
                    r.SaveSettings();
                    // A full redraw runs BeforeRedrawReportListPanel again, so the new report
                    // appears as a list slot.
                    item.ParentPanel.Redraw();
                    return true;
                }
                else
                {
                    Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, Constants_Enums.mbOk);
                    item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y
                        , Message.Size.Width, Message.Size.Height));
                    return false;
                }
            }
        }

        /// <summary>
        /// Handler of the delete slot in the report properties panel; its ItemObject is the report
        /// bound by ExecuteReport. On confirmation it deletes the stored settings, removes the
        /// report from Device.Report, logs an event and closes the properties panel. A No answer or
        /// an empty report list repaints the dialog area and returns false.
        /// </summary>
        bool DelReport(MenuVALMETRA.MenuItemClass item)
        {
            if (Message.ShowDialog(Constants_Enums.DelReportStrText, Constants_Enums.DelReportStrCaption, Constants_Enums.mbYesNo) == DialogResult.Yes)
            {
                if (Device.Report.Count > 0)
                {
                    ReportClass r = (item.ItemObject as ReportClass);
                    r.DeleteSettings();
                    // Removal goes by the row selected in the report list panel two levels up, not
                    // by the object; BeforeRedrawReportListPanel fills that list in Device.Report
                    // order, so the indices match.
                    Device.Report.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
                    // The event text starts with the name of the properties panel's parent item.
                    Device.SendEvent(item.ParentPanel.ParentItem.Name + "->Отчёт удалён.");
                    // Refreshes the report list so the removed report's slot is hidden, then hides
                    // this properties panel.
                    item.ParentPanel.ParentItem.ParentPanel.FillHide();
                    item.ParentPanel.Hide();
                    return true;
                }
            }
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y
                    , Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Keyboard input handler for the report formula. It stores the text with commas turned
        /// into dots, so "1,5*x" becomes "1.5*x", then evaluates it once to check it. On an
        /// evaluation error the formula stays stored and a warning with the evaluator's LastError
        /// is shown.
        /// </summary>
        void SetReportCalcFunc(String Func)
        {
            Boolean ferr;
            MenuItemClass m = ReportPropertiesPanel.SelectedItem;
            // The report is reached through the selected item's panel, which is
            // ReportPropertiesPanel, and its ParentItem.
            ReportClass r = (m.ParentPanel.ParentItem.ItemObject as ReportClass);
            Func = Func.Replace(',', '.');
            r.Set_Calc(Func);
            // The result is discarded; the call is made only to read the error flag.
            r.Func.GetFuncResult(out ferr);
            if (ferr)
            {
                Message.ShowDialog(Constants_Enums.ErrFuncText + r.Func.LastError, Constants_Enums.WarningCaption, Constants_Enums.mbOk);
                ReportPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y
                    , Message.Size.Width, Message.Size.Height));
            }
        }

        /// <summary>
        /// Binds the fixed slots of ReportPropertiesPanel to the pressed report. Slots that get
        /// only GetValStr are display-only. A VirtualKeyboardFullForm.Set_Val_Handler makes a slot
        /// edited through the on-screen keyboard, while a Menu_SetListVal_Handler together with
        /// ItemObjectCollection makes it a choice from that list. Slots 2, 15 and 20 are not bound
        /// here. The indices must match the panel's item layout.
        /// </summary>
        bool ExecuteReport(MenuVALMETRA.MenuItemClass item)
        {
            //аннотация
            ReportPropertiesPanel.GetItem(0).GetValStr = (item.ItemObject as ReportClass).Get_Name;
            ReportPropertiesPanel.GetItem(0).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as ReportClass).Set_Name);
            //тип
            ReportPropertiesPanel.GetItem(1).GetValStr = (item.ItemObject as ReportClass).Getstr_ReportType;
            ReportPropertiesPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_ReportType);
            ReportPropertiesPanel.GetItem(1).ItemObjectCollection = Constants_Enums.ReportType;
            //формула
            ReportPropertiesPanel.GetItem(3).GetValStr = (item.ItemObject as ReportClass).Get_Calc;
            // The formula goes through SetReportCalcFunc rather than straight to Set_Calc, so it
            // is normalised and test-evaluated.
            ReportPropertiesPanel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetReportCalcFunc);
            //единица размерности
            ReportPropertiesPanel.GetItem(4).GetValStr = (item.ItemObject as ReportClass).Get_Razm;
            ReportPropertiesPanel.GetItem(4).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as ReportClass).Set_Razm);
            //значение
            ReportPropertiesPanel.GetItem(5).GetValStr = (item.ItemObject as ReportClass).Getstr_Value;
            //начало
            ReportPropertiesPanel.GetItem(6).GetValStr = (item.ItemObject as ReportClass).Getstr_onEvent;
            //конец
            ReportPropertiesPanel.GetItem(7).GetValStr = (item.ItemObject as ReportClass).Getstr_offEvent;
            //среднее
            ReportPropertiesPanel.GetItem(8).GetValStr = (item.ItemObject as ReportClass).Getstr_Average;
            //максимальное значение
            ReportPropertiesPanel.GetItem(9).GetValStr = (item.ItemObject as ReportClass).Getstr_MaxVal;
            //минимальное значение
            ReportPropertiesPanel.GetItem(10).GetValStr = (item.ItemObject as ReportClass).Getstr_MinVal;
            //интегралное значение
            ReportPropertiesPanel.GetItem(11).GetValStr = (item.ItemObject as ReportClass).Getstr_SummIntegr;
            //период сохранения значения
            ReportPropertiesPanel.GetItem(12).GetValStr = (item.ItemObject as ReportClass).Getstr_RepPeriod;
            ReportPropertiesPanel.GetItem(12).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_RepPeriod);
            ReportPropertiesPanel.GetItem(12).ItemObjectCollection = Constants_Enums.RepPeriod;
            //период обновления значения
            ReportPropertiesPanel.GetItem(13).GetValStr = (item.ItemObject as ReportClass).Get_SyncTime;
            ReportPropertiesPanel.GetItem(13).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as ReportClass).Set_SyncTime);
            //доп. параметры
            // объект периода обновления 
            ReportPropertiesPanel.GetItem(14).GetValStr = (item.ItemObject as ReportClass).Get_strSyncObject;
            // интегрирование включено
            ReportPropertiesPanel.GetItem(16).GetValStr = (item.ItemObject as ReportClass).Getstr_IntegrOn;
            ReportPropertiesPanel.GetItem(16).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_IntegrOn);
            ReportPropertiesPanel.GetItem(16).ItemObjectCollection = Constants_Enums.OnOff;
            // интегрирование отрицательного сигнала
            ReportPropertiesPanel.GetItem(17).GetValStr = (item.ItemObject as ReportClass).Getstr_IntegrNegFlow;
            ReportPropertiesPanel.GetItem(17).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_IntegrNegFlow);
            ReportPropertiesPanel.GetItem(17).ItemObjectCollection = Constants_Enums.OnOff;
            // единицы времени интегрирования
            ReportPropertiesPanel.GetItem(18).GetValStr = (item.ItemObject as ReportClass).Getstr_TimeScale;
            ReportPropertiesPanel.GetItem(18).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_TimeScale);
            ReportPropertiesPanel.GetItem(18).ItemObjectCollection = Constants_Enums.TimeScale;
            // единица размерности
            ReportPropertiesPanel.GetItem(19).GetValStr = (item.ItemObject as ReportClass).Get_RazmInt;
            ReportPropertiesPanel.GetItem(19).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as ReportClass).Set_RazmInt);
            //состояние
            ReportPropertiesPanel.GetItem(21).GetValStr = (item.ItemObject as ReportClass).Getstr_ReportState;
            ReportPropertiesPanel.GetItem(21).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_ReportState);
            ReportPropertiesPanel.GetItem(21).ItemObjectCollection = Constants_Enums.OnOff;
            //удалить
            ReportPropertiesPanel.GetItem(22).ItemObject = item.ItemObject;
            return true;
        }

        /// <summary>
        /// Rebuilds the report list from Device.Report the same way the event list is rebuilt, with
        /// each slot leading to ReportPropertiesPanel with its report as ItemObject.
        /// </summary>
        void BeforeRedrawReportListPanel(SubMenuPanel panel)
        {
            panel.CanAdded = true;
            for (int i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }

            lock (Device.Report.SyncRoot)
            {
                if (Device.Report.Count > 0)
                {
                    int j = 0;
                    foreach (ReportClass r in Device.Report)
                    {
                        MenuItemClass m = panel.GetItem(j);
                        if (m == null)
                            break;
                        m.Name = r.Name;
                        m.NextPanel = ReportPropertiesPanel;
                        m.ItemObject = r;
                        m.Visible = true;
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the panel with the PenClass entries of the report selected in ReportListPanel. Any
        /// exception is swallowed, leaving the slots as they were set up to that point.
        /// </summary>
        void BeforeRedrawReportDataListPanel(SubMenuPanel panel)
        {
            try
            {
                ReportClass r = (ReportListPanel.SelectedItem.ItemObject as ReportClass);
                for (int i = 0; i < panel.ItemsCount - 1; i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }
                int j = 0;
                lock (r.Data.SyncRoot)
                {
                    foreach (PenClass a in r.Data)
                    {
                        MenuItemClass m = panel.GetItem(j);
                        if (m == null)
                            break;
                        m.Name = a.Name;
                        m.ItemObject = a;
                        if (a != null)
                            m.Visible = true;
                        j++;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Ties the panel to the selected screen and shows only the slots that fit the screen's
        /// Type. When the panel is visible with row 1 selected, a type 0 screen holding more pens
        /// than MaxPenCount must be resolved first: a Yes answer trims the pens to the limit, and a
        /// No answer switches the screen to type 1.
        /// </summary>
        void BeforeRedrawScreenPropertiesPanel(SubMenuPanel panel)
        {
            panel.ParentItem = ScreenListPanel.SelectedItem;
            panel.Name = "Экран: " + panel.ParentItem.Name;
            ScreenClass sc = (panel.ParentItem.ItemObject as ScreenClass);
            if (panel.Visible && panel.SelectedIndex == 1)
            {
                if ((sc.Type == 0) && (sc.Pen.Count > sc.MaxPenCount))
                {
                    if (Message.ShowDialog(Constants_Enums.DelPensToMaxText, Constants_Enums.DelPensToMaxCaption, Constants_Enums.mbYesNo) == DialogResult.Yes)
                    {
                        // Removes at index MaxPenCount over and over, so later pens shift down.
                        // With 10 pens and a limit of 8, the loop runs for j = 8 and 9 and leaves
                        // pens 0 to 7.
                        for (int i = sc.Pen.Count, j = sc.MaxPenCount; j < i; j++)
                            sc.RemovePenAt(sc.MaxPenCount);
                    }
                    else
                        sc.Type = 1;
                }
                panel.FillHide();

                // ScreenListPanel is marked focused only while its parent panel is redrawn, then
                // the flag is cleared again.
                ScreenListPanel.Focused = true;
                ScreenListPanel.ParentItem.ParentPanel.Redraw();
                ScreenListPanel.Focused = false;
            }
            // Type 0 shows slots 2 to 5 and 7 to 9 and hides 10 to 12. Type 1 shows 3, 4, 10 and
            // 11. Type 2 shows only 12 among these slots. Slots 0, 1 and 6 are never touched, and
            // any other Type value leaves visibility as it was.
            switch (sc.Type)
            {
                case 0: //гистограмм
                    panel.GetItem(2).Visible = true;
                    panel.GetItem(3).Visible = true;
                    panel.GetItem(4).Visible = true;
                    panel.GetItem(5).Visible = true;
                    panel.GetItem(7).Visible = true;
                    panel.GetItem(8).Visible = true;
                    panel.GetItem(9).Visible = true;
                    panel.GetItem(10).Visible = false;
                    panel.GetItem(11).Visible = false;
                    panel.GetItem(12).Visible = false;
                    break;
                case 1:
                    panel.GetItem(2).Visible = false;
                    panel.GetItem(3).Visible = true;
                    panel.GetItem(4).Visible = true;
                    panel.GetItem(5).Visible = false;
                    panel.GetItem(7).Visible = false;
                    panel.GetItem(8).Visible = false;
                    panel.GetItem(9).Visible = false;
                    panel.GetItem(10).Visible = true;
                    panel.GetItem(11).Visible = true;
                    panel.GetItem(12).Visible = false;
                    break;
                case 2: panel.GetItem(2).Visible = false;
                    panel.GetItem(3).Visible = false;
                    panel.GetItem(4).Visible = false;
                    panel.GetItem(5).Visible = false;
                    panel.GetItem(7).Visible = false;
                    panel.GetItem(8).Visible = false;
                    panel.GetItem(9).Visible = false;
                    panel.GetItem(10).Visible = false;
                    panel.GetItem(11).Visible = false;
                    panel.GetItem(12).Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Saves the screen's settings only if the panel changed; a failed save shows a warning
        /// over the screen list.
        /// </summary>
        void OnExitScreenPropertiesPanel()
        {
            if (ScreenPropertiesPanel.Changed)
            {
                ScreenClass sc = (ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass);
                if (!sc.SaveSettings(false))
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, Constants_Enums.mbOk);
                    ScreenPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y
                        , Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Binds the graphic settings of the screen two panel levels up to the slots of this panel.
        /// The colour slots 3, 8 and 16 only get a colour getter; their values are set by
        /// ExecutePaperColor, ExecuteGridColor and ExecuteGrFontColor. Slots 1, 4 and 9 are not
        /// bound.
        /// </summary>
        void BeforeRedrawGraphikPanel(SubMenuPanel panel)
        {
            panel.GetItem(0).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_Visible;
            panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_Visible);
            panel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;
            panel.GetItem(2).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_PaperSpeed;
            panel.GetItem(2).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_PaperSpeed);
            panel.GetItem(2).ItemObjectCollection = Constants_Enums.PaperSpeed;
            panel.GetItem(3).GetValColor = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getcol_PaperColor;
            panel.GetItem(5).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_GridEnable;
            panel.GetItem(5).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_GridEnable);
            panel.GetItem(5).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(6).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_GridStep;
            panel.GetItem(6).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_GridStep);
            panel.GetItem(7).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_ShkalaNumElements;
            panel.GetItem(7).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_ShkalaNumElements);
            panel.GetItem(8).GetValColor = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getcol_GridColor;
            panel.GetItem(10).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_Scale;
            panel.GetItem(10).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_Scale);
            panel.GetItem(10).ItemObjectCollection = Constants_Enums.GraphicScale;
            panel.GetItem(11).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_UstEnable;
            panel.GetItem(11).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_UstEnable);
            panel.GetItem(11).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(12).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_PerfEnable;
            panel.GetItem(12).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_PerfEnable);
            panel.GetItem(12).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(13).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_PenEnable;
            panel.GetItem(13).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_PenEnable);
            panel.GetItem(13).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(14).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_TimeEnable;
            panel.GetItem(14).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_TimeEnable);
            panel.GetItem(14).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(15).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_DateEnable;
            panel.GetItem(15).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_DateEnable);
            panel.GetItem(15).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(16).GetValColor = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getcol_FontColor;
            panel.GetItem(17).GetValStr = (panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Getstr_DiskrEnable;
            panel.GetItem(17).ItemObject = new Menu_SetListVal_Handler((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_DiskrEnable);
            panel.GetItem(17).ItemObjectCollection = Constants_Enums.YesNo;
        }

        /// <summary>
        /// Saves the graphic settings of the screen held by ScreenPropertiesPanel.ParentItem, but
        /// only when the graphic panel reports Changed.
        /// </summary>
        void OnExitGraphikPanel()
        {
            if (GraphikPropertiesPanel.Changed)
            {
                ScreenClass.GraphicClass gc = (ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass).Graphic;
                if (!gc.SaveSettings())
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, Constants_Enums.mbOk);
                    ScreenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y
                        , Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Same pattern as ExecuteEventColor, but the screen is reached one panel level further up:
        /// colour panel, paper colour slot, graphic panel, and then the screen properties panel's
        /// parent item.
        /// </summary>
        bool ExecutePaperColor(MenuVALMETRA.MenuItemClass item)
        {
            Byte color = (Byte)(item.ParentPanel.SelectedIndex);
            if (color < Constants_Enums.ColorList.Length)
                ((item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject) as ScreenClass).Graphic.Set_PaperColor(color);
            item.ParentPanel.Hide();
            return true;
        }

        /// <summary>
        /// Applies the selected colour index as the grid colour of the screen, reached through the
        /// same chain as ExecutePaperColor.
        /// </summary>
        bool ExecuteGridColor(MenuVALMETRA.MenuItemClass item)
        {
            Byte color = (Byte)(item.ParentPanel.SelectedIndex);
            if (color < Constants_Enums.ColorList.Length)
                ((item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject) as ScreenClass).Graphic.Set_GridColor(color);
            item.ParentPanel.Hide();
            return true;
        }

        /// <summary>
        /// Applies the selected colour index as the graphic font colour, with the same range check
        /// and chain as the other two colour handlers.
        /// </summary>
        bool ExecuteGrFontColor(MenuVALMETRA.MenuItemClass item)
        {
            Byte color = (Byte)(item.ParentPanel.SelectedIndex);
            if (color < Constants_Enums.ColorList.Length)
                ((item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject) as ScreenClass).Graphic.Set_FontColor(color);
            item.ParentPanel.Hide();
            return true;
        }

    }
}
