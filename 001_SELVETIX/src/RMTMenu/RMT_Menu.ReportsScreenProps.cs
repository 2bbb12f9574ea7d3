/*
 * Menu handlers for editing a device's reports and display screens. Before a panel is redrawn, its
 * items are filled from Device.Report, a report's Data, or the selected ScreenClass. Each item is
 * bound to getter and setter delegates, so the panel reads live values and writes edits straight
 * back to the object. The report handlers keep the report and its data within their count limits.
 * Each asks for confirmation before deleting and then repaints only the area a modal dialog
 * covered. Exit handlers save screen, graphic or histogram settings only when the panel reports a
 * change, and warn if saving fails.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MenuVALMETRA;
using Menu;
using Menu.VirtualKeyboard;
using SELVETIX;
using SELVETIX.Variables;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        #region Обработчики объектов
        /// <summary>
        /// Returns true after opening the add form, or false when the report's data list is full.
        /// For example, with MaxDataCount 8 and Data.Count 8, the warning is shown instead of the
        /// form. The report is read from ReportPropertiesPanel.ParentItem, so that item must hold a
        /// ReportClass or the next line fails.
        /// </summary>
        private bool AddReportData(MenuItemClass item)
        {
            var report = (ReportPropertiesPanel.ParentItem.ItemObject as ReportClass);
            if (report.Data.Count < report.MaxDataCount)
            {
                // Puts the form just inside the item's right edge, 5 pixels to the left of it, and
                // level with the item's top, so it opens beside the item that launched it.
                AddDiskrForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                // Passes report.AddData to the form as a method group; the form decides whether
                // and when to call it.
                AddDiskrForm.ShowDialog(report.AddData, false, false, false);
                // Repaints only the rectangle the closed dialog occupied, using its last location
                // and size, rather than the whole panel.
                item.ParentPanel.RedrawIfIntersect(new Rectangle(AddDiskrForm.Location.X, AddDiskrForm.Location.Y, AddDiskrForm.Size.Width, AddDiskrForm.Size.Height));
                return true;
            }
            else
            {
                Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption,
                                   (byte) MessageForm.DialogTypeEnum.Warning);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                return false;
            }

        }

        /// <summary>
        /// Any exception, from the dialog, the cast or the removal, makes this return false.
        /// Answering No still returns true after the repaint.
        /// </summary>
        private bool DelReportData(MenuItemClass item)
        {
            try
            {
                if (Message.ShowDialog(Constants_Enums.DelDataStrText, Constants_Enums.DelDataStrCaption,
                                       (byte) MessageForm.DialogTypeEnum.Question) == DialogResult.Yes)
                {
                    var report = (ReportPropertiesPanel.ParentItem.ItemObject as ReportClass);
                    // The panel's SelectedIndex matches the position in report.Data because
                    // BeforeRedrawReportDataListPanel fills items in the same order. That method
                    // also advances the index past null entries. FillHide then refreshes the list.
                    report.RemoveDataAt(item.ParentPanel.SelectedIndex);
                    item.ParentPanel.FillHide();
                }
                // Runs after either answer, because the question dialog covered part of the panel
                // in both cases.
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike AddReportData, this checks no count limit and always returns true. It opens the
        /// form with report.AddSyncObject and repaints the whole panel rather than only the
        /// dialog's area.
        /// </summary>
        private bool AddSygnalData(MenuItemClass item)
        {
            var report = (ReportPropertiesPanel.ParentItem.ItemObject as ReportClass);
            AddDiskrForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
            AddDiskrForm.ShowDialog(report.AddSyncObject, true, true);
            item.ParentPanel.Redraw();
            return true;
        }

        /// <summary>
        /// Checks low memory first and the report count second, so the memory warning wins when
        /// both apply. For example, with MaxReportCount 10 and 10 reports, the limit warning is
        /// shown and false is returned.
        /// </summary>
        private bool AddReport(MenuItemClass item)
        {
            if (Device.LowMemory)
            {
                Message.ShowDialog(Constants_Enums.MemWarningText, Constants_Enums.WarningCaption,
                                   (byte)MessageForm.DialogTypeEnum.Warning);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                return false;
            }
            else
            {
                if (Device.Report.Count < Device.MaxReportCount)
                {
                    // The new report starts with an empty name and is saved at once, so it is
                    // persisted before the user edits any of its properties.
                    var report = Device.AddReport("");
                    report.SaveSettings();
                    item.ParentPanel.Redraw();
                    return true;
                }
                else
                {
                    Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption,
                                       (byte)MessageForm.DialogTypeEnum.Warning);
                    item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true only when a report was actually removed. On No, or when there are no
        /// reports, it repaints under the question dialog and returns false. The report whose
        /// settings are deleted comes from this item's ItemObject. The list position comes from the
        /// report list panel two levels up.
        /// </summary>
        private bool DelReport(MenuItemClass item)
        {
            if (Message.ShowDialog(Constants_Enums.DelReportStrText, Constants_Enums.DelReportStrCaption,
                                   (byte) MessageForm.DialogTypeEnum.Question) == DialogResult.Yes)
            {
                if (Device.Report.Count > 0)
                {
                    ((item.ItemObject as ReportClass)).DeleteSettings();
                    // The path is item.ParentPanel, then its ParentItem (the list entry), then
                    // that entry's ParentPanel (the report list). The list's SelectedIndex matches
                    // Device.Report because BeforeRedrawReportListPanel fills entries in
                    // collection order.
                    Device.Report.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
                    // The event text is the list entry's name followed by the Russian phrase
                    // "report deleted".
                    Device.SendEvent(item.ParentPanel.ParentItem.Name + "->Отчёт удалён.");
                    // Refills the report list and hides the properties panel of the removed
                    // report. No dialog repaint is needed on this path.
                    item.ParentPanel.ParentItem.ParentPanel.FillHide();
                    item.ParentPanel.Hide();
                    return true;
                }
            }
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Used as the keyboard setter for the formula item bound in ExecuteReport. Every comma
        /// becomes a dot, so typing 2,5*x stores 2.5*x. The formula is stored before it is
        /// evaluated once. When the evaluation's out flag is set, the warning shows
        /// report.Func.LastError, but the stored formula stays in place.
        /// </summary>
        private void SetReportCalcFunc(string Func)
        {
            bool AnSend;
            // The report is reached through the selected item of ReportPropertiesPanel and its
            // panel's ParentItem, not through a parameter, because the keyboard handler only
            // receives the string.
            MenuItemClass item = ReportPropertiesPanel.SelectedItem;
            ReportClass report = item.ParentPanel.ParentItem.ItemObject as ReportClass;
            Func = Func.Replace(',', '.');
            report.Set_Calc(Func);
            report.Func.GetFuncResult(out AnSend);
            if (AnSend)
            {
                Message.ShowDialog(Constants_Enums.ErrFuncText + report.Func.LastError, Constants_Enums.WarningCaption, (byte)MessageForm.DialogTypeEnum.Warning);
                ReportPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
        }

        /// <summary>
        /// Binds the shared properties panel to the chosen report by fixed item positions, so these
        /// indexes must match the panel's item layout. GetValStr receives method groups, which
        /// means the panel reads current values each time it draws. Items 5 to 11 and 14 get only a
        /// getter and are display-only. Items 2, 15 and 20 are left untouched. Always returns true.
        /// </summary>
        private bool ExecuteReport(MenuItemClass item)
        {

            ReportPropertiesPanel.GetItem(0).GetValStr = (item.ItemObject as ReportClass).Get_Name;
            ReportPropertiesPanel.GetItem(0).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as ReportClass).Set_Name);
            ReportPropertiesPanel.GetItem(1).GetValStr = (item.ItemObject as ReportClass).Getstr_ReportType;
            ReportPropertiesPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_ReportType);
            // The list items pair a setter delegate with ItemObjectCollection, which supplies the
            // choices the user picks from.
            ReportPropertiesPanel.GetItem(1).ItemObjectCollection = Constants_Enums.ReportType;
            ReportPropertiesPanel.GetItem(3).GetValStr = (item.ItemObject as ReportClass).Get_Calc;
            // The formula item goes through SetReportCalcFunc instead of a report setter, so each
            // entered formula is normalised and evaluated.
            ReportPropertiesPanel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetReportCalcFunc);
            ReportPropertiesPanel.GetItem(4).GetValStr = (item.ItemObject as ReportClass).Get_Razm;
            ReportPropertiesPanel.GetItem(4).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as ReportClass).Set_Razm);
            ReportPropertiesPanel.GetItem(5).GetValStr = (item.ItemObject as ReportClass).Getstr_Value;
            ReportPropertiesPanel.GetItem(6).GetValStr = (item.ItemObject as ReportClass).Getstr_onEvent;
            ReportPropertiesPanel.GetItem(7).GetValStr = (item.ItemObject as ReportClass).Getstr_offEvent;
            ReportPropertiesPanel.GetItem(8).GetValStr = (item.ItemObject as ReportClass).Getstr_Average;
            ReportPropertiesPanel.GetItem(9).GetValStr = (item.ItemObject as ReportClass).Getstr_MaxVal;
            ReportPropertiesPanel.GetItem(10).GetValStr = (item.ItemObject as ReportClass).Getstr_MinVal;
            ReportPropertiesPanel.GetItem(11).GetValStr = (item.ItemObject as ReportClass).Getstr_SummIntegr;
            ReportPropertiesPanel.GetItem(12).GetValStr = (item.ItemObject as ReportClass).Getstr_RepPeriod;
            ReportPropertiesPanel.GetItem(12).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_RepPeriod);
            ReportPropertiesPanel.GetItem(12).ItemObjectCollection = Constants_Enums.RepPeriod;
            ReportPropertiesPanel.GetItem(13).GetValStr = (item.ItemObject as ReportClass).Get_SyncTime;
            ReportPropertiesPanel.GetItem(13).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as ReportClass).Set_SyncTime);
            ReportPropertiesPanel.GetItem(14).GetValStr = (item.ItemObject as ReportClass).Get_strSyncObject;
            ReportPropertiesPanel.GetItem(16).GetValStr = (item.ItemObject as ReportClass).Getstr_IntegrOn;
            ReportPropertiesPanel.GetItem(16).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_IntegrOn);
            ReportPropertiesPanel.GetItem(16).ItemObjectCollection = Constants_Enums.OnOff;
            ReportPropertiesPanel.GetItem(17).GetValStr = (item.ItemObject as ReportClass).Getstr_IntegrNegFlow;
            ReportPropertiesPanel.GetItem(17).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_IntegrNegFlow);
            ReportPropertiesPanel.GetItem(17).ItemObjectCollection = Constants_Enums.OnOff;
            ReportPropertiesPanel.GetItem(18).GetValStr = (item.ItemObject as ReportClass).Getstr_TimeScale;
            ReportPropertiesPanel.GetItem(18).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_TimeScale);
            ReportPropertiesPanel.GetItem(18).ItemObjectCollection = Constants_Enums.TimeScale;
            ReportPropertiesPanel.GetItem(19).GetValStr = (item.ItemObject as ReportClass).Get_RazmInt;
            ReportPropertiesPanel.GetItem(19).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as ReportClass).Set_RazmInt);
            ReportPropertiesPanel.GetItem(21).GetValStr = (item.ItemObject as ReportClass).Getstr_ReportState;
            ReportPropertiesPanel.GetItem(21).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as ReportClass).Set_ReportState);
            ReportPropertiesPanel.GetItem(21).ItemObjectCollection = Constants_Enums.OnOff;
            // Item 22 holds the report object itself rather than a delegate; DelReport reads a
            // report from its item's ItemObject in the same way.
            ReportPropertiesPanel.GetItem(22).ItemObject = item.ItemObject;
            return true;
        }

        /// <summary>
        /// The loop below hides and clears every item except the last (indexes 0 to ItemsCount -
        /// 2), leaving the final item as it is. For example, with ItemsCount 5 and 2 reports, items
        /// 0 to 3 are cleared and items 0 and 1 are then shown again.
        /// </summary>
        private void BeforeRedrawReportListPanel(SubMenuPanel panel)
        {
            panel.CanAdded = true;
            var i = 0;
            for (i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }
            MenuItemClass item;
            // Locks Device.Report.SyncRoot so that code locking the same root cannot change the
            // collection while foreach enumerates it.
            lock (Device.Report.SyncRoot)
            {
                if (Device.Report.Count > 0)
                {
                    i = 0;
                    foreach (ReportClass report in Device.Report)
                    {
                        // GetItem returning null ends the fill, so reports beyond the panel's
                        // items get no entry.
                        item = panel.GetItem(i);
                        if (item == null)
                        {
                            break;
                        }
                        item.Name = report.Name;
                        // Each filled entry leads to ReportPropertiesPanel and carries its report,
                        // which DelReport and ExecuteReport later read back.
                        item.NextPanel = ReportPropertiesPanel;
                        item.ItemObject = report;
                        item.Visible = true;
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// The report comes from ReportListPanel.SelectedItem through a direct cast. The whole body
        /// sits in an empty catch, so a missing selection or wrong type leaves the panel partly
        /// updated without any message.
        /// </summary>
        private void BeforeRedrawReportDataListPanel(SubMenuPanel panel)
        {
            try
            {
                ReportClass report = (ReportClass)ReportListPanel.SelectedItem.ItemObject;
                var i = 0;
                for (i = 0; i < panel.ItemsCount - 1; i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }
                MenuItemClass item;
                // Holds the data collection's SyncRoot for the enumeration, as
                // BeforeRedrawReportListPanel does for the report list.
                lock (report.Data.SyncRoot)
                {
                    i = 0;
                    foreach (PenClass sigdata in report.Data)
                    {
                        item = panel.GetItem(i);
                        if (item == null)
                        {
                            break;
                        }

                        // A null entry still takes a slot and advances i, but it stays hidden with
                        // a null ItemObject. This keeps item positions equal to indexes in
                        // report.Data for DelReportData.
                        item.ItemObject = sigdata;
                        if (sigdata != null)
                        {
                            item.Name = sigdata.Name;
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

        /// <summary>
        /// ParentItem and the title, "Screen: " plus the entry's name, are reset from
        /// ScreenListPanel on every redraw. The graphic, histogram and colour handlers reach the
        /// ScreenClass through this ParentItem.
        /// </summary>
        private void BeforeRedrawScreenPropertiesPanel(SubMenuPanel panel)
        {
            panel.ParentItem = ScreenListPanel.SelectedItem;
            panel.Name = "Экран: " + panel.ParentItem.Name;
            ScreenClass screen = panel.ParentItem.ItemObject as ScreenClass;
            // Runs only while the panel is visible with item 1 selected. A type 0 screen with more
            // pens than MaxPenCount must either lose the extra pens or switch to type 1.
            if (panel.Visible && panel.SelectedIndex == 1)
            {
                if (screen.Type == 0 && screen.Pen.Count > screen.MaxPenCount)
                {
                    if (Message.ShowDialog(Constants_Enums.DelPensToMaxText, Constants_Enums.DelPensToMaxCaption,
                                           (byte) MessageForm.DialogTypeEnum.Question) == DialogResult.Yes)
                    {
                        // The count is captured first because removals shrink it. With MaxPenCount
                        // 4 and 6 pens, i takes 4 and 5, so two removals at index 4 each drop the
                        // pen now at that index, leaving 4 pens.
                        var n = screen.Pen.Count;
                        for (var i = screen.MaxPenCount; i < n; i++)
                        {
                            screen.RemovePenAt(screen.MaxPenCount);
                        }
                    }
                    else
                    {
                        screen.Type = 1;
                    }
                }
                panel.FillHide();
                // The list panel is marked focused only while its parent panel redraws, then
                // unfocused again.
                ScreenListPanel.Focused = true;
                ScreenListPanel.ParentItem.ParentPanel.Redraw();
                ScreenListPanel.Focused = false;
            }
            // Items 0, 1 and 6 are never changed here. An unknown type falls to default and keeps
            // whatever visibility the items already had.
            switch (screen.Type)
            {
                case 0:
                    //--графический экран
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
                    //--цифровой экран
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
                case 2:
                    //--гистограммный экран
                    panel.GetItem(2).Visible = false;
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
                default:
                    break;
            }
        }

        private void OnExitScreenPropertiesPanel()
        {
            // Saves only when the panel reports a change. On failure, it repaints the screen list
            // panel under the warning dialog.
            if (ScreenPropertiesPanel.Changed)
            {
                ScreenClass screen = ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass;
                if (!screen.SaveSettings(false))
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption,
                                       (byte)MessageForm.DialogTypeEnum.Warning);
                    ScreenPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Reaches the ScreenClass through panel.ParentItem.ParentPanel.ParentItem, which is the
        /// entry set by BeforeRedrawScreenPropertiesPanel, so that panel must have been prepared
        /// first. Colour items 3, 8 and 16 get only GetValColor; their values are changed by the
        /// colour Execute handlers below. Items 1, 4 and 9 are not bound.
        /// </summary>
        private void BeforeRedrawGraphikPanel(SubMenuPanel panel)
        {
            panel.GetItem(0).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_Visible;
            panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_Visible);
            panel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;
            panel.GetItem(2).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_PaperSpeed;
            panel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_PaperSpeed);
            panel.GetItem(2).ItemObjectCollection = Constants_Enums.PaperSpeed;
            panel.GetItem(3).GetValColor = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getcol_PaperColor;
            panel.GetItem(5).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_GridEnable;
            panel.GetItem(5).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_GridEnable);
            panel.GetItem(5).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(6).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_GridStep;
            // Numeric values use the keyboard setter type, while fixed choices use the list
            // handler with a collection.
            panel.GetItem(6).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_GridStep);
            panel.GetItem(7).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_ShkalaNumElements;
            panel.GetItem(7).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_ShkalaNumElements);
            panel.GetItem(8).GetValColor = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getcol_GridColor;
            panel.GetItem(10).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_Scale;
            panel.GetItem(10).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_Scale);
            panel.GetItem(10).ItemObjectCollection = Constants_Enums.GraphicScale;
            panel.GetItem(11).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_UstEnable;
            panel.GetItem(11).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_UstEnable);
            panel.GetItem(11).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(12).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_PerfEnable;
            panel.GetItem(12).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_PerfEnable);
            panel.GetItem(12).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(13).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_PenEnable;
            panel.GetItem(13).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_PenEnable);
            panel.GetItem(13).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(14).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_TimeEnable;
            panel.GetItem(14).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_TimeEnable);
            panel.GetItem(14).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(15).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_DateEnable;
            panel.GetItem(15).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_DateEnable);
            panel.GetItem(15).ItemObjectCollection = Constants_Enums.YesNo;
            panel.GetItem(16).GetValColor = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getcol_FontColor;
            panel.GetItem(17).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Getstr_DiskrEnable;
            panel.GetItem(17).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic).Set_DiskrEnable);
            panel.GetItem(17).ItemObjectCollection = Constants_Enums.YesNo;
        }

        private void OnExitGraphikPanel()
        {
            // Takes the screen from ScreenPropertiesPanel.ParentItem rather than from this panel.
            // It saves only Graphic, and only when this panel changed.
            if (GraphikPropertiesPanel.Changed)
            {
                ScreenClass.GraphicClass graphic = (ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass).Graphic;
                if (!graphic.SaveSettings())
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption,
                                       (byte)MessageForm.DialogTypeEnum.Warning);
                    ScreenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// The selected index of the colour list is cast to byte. In C#'s default unchecked
        /// context, -1 becomes 255, so the length check normally rejects it and no colour is set.
        /// The screen is reached three panel levels up. The colour panel is hidden and true is
        /// returned in every case.
        /// </summary>
        private bool ExecutePaperColor(MenuItemClass item)
        {
            var i = (byte)item.ParentPanel.SelectedIndex;
            if (i < Constants_Enums.ColorList.Length)
            {
                (item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_PaperColor(i);
            }
            item.ParentPanel.Hide();
            return true;
        }

        private bool ExecuteGridColor(MenuItemClass item)
        {
            // Same index handling as ExecutePaperColor, but sets the grid colour.
            var i = (byte)item.ParentPanel.SelectedIndex;
            if (i < Constants_Enums.ColorList.Length)
            {
                (item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_GridColor(i);
            }
            item.ParentPanel.Hide();
            return true;
        }

        private bool ExecuteGrFontColor(MenuItemClass item)
        {
            // Same index handling, but sets the font colour of the graphic.
            var i = (byte)item.ParentPanel.SelectedIndex;
            if (i < Constants_Enums.ColorList.Length)
            {
                (item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Graphic.Set_FontColor(i);
            }
            item.ParentPanel.Hide();
            return true;
        }

        /// <summary>
        /// Binds the histogram items through the same parent path as BeforeRedrawGraphikPanel, but
        /// to ScreenClass.Gistogram. Item 2 is colour-only and is set by ExecuteBackColor; items 1
        /// and 4 are not bound.
        /// </summary>
        private void BeforeRedrawGistogrammPanel(SubMenuPanel panel)
        {
            panel.GetItem(0).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram).Getstr_Visible;
            panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram).Set_Visible);
            panel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;
            panel.GetItem(2).GetValColor = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram).Getcol_PaperColor;
            panel.GetItem(3).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram).Getstr_ShkalaNumElements;
            panel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram).Set_ShkalaNumElements);
            panel.GetItem(5).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram).Getstr_Scale;
            panel.GetItem(5).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram).Set_Scale);
            panel.GetItem(5).ItemObjectCollection = Constants_Enums.GraphicScale;
            panel.GetItem(6).GetValStr = ((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram).Getstr_ShowTableRamka;
            panel.GetItem(6).ItemObject = new Menu_SetListVal_Handler(((panel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram).Set_ShowTableRamka);
            panel.GetItem(6).ItemObjectCollection = Constants_Enums.YesNo;
        }

        private void OnExitGistPanel()
        {
            // Saves only the Gistogram part, and only when GistPropertiesPanel changed. On
            // failure, it repaints ScreenPropertiesPanel under the warning dialog.
            if (GistPropertiesPanel.Changed)
            {
                ScreenClass.GistogramClass graphic = (ScreenPropertiesPanel.ParentItem.ItemObject as ScreenClass).Gistogram;
                if (!graphic.SaveSettings())
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption,
                                       (byte)MessageForm.DialogTypeEnum.Warning);
                    ScreenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Sets the histogram's paper colour rather than the graphic's, using the same byte-cast
        /// index check and panel path as ExecutePaperColor.
        /// </summary>
        private bool ExecuteBackColor(MenuItemClass item)
        {
            var i = (byte)item.ParentPanel.SelectedIndex;
            if (i < Constants_Enums.ColorList.Length)
            {
                (item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as ScreenClass).Gistogram.Set_PaperColor(i);
            }
            item.ParentPanel.Hide();
            return true;
        }
        #endregion
    }
}
