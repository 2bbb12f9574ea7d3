/*
 * Handles the menu actions for pens, events and reports: adding, deleting, copying and editing the
 * entries held in Device.Pen and Device.Event, and filling list panels before they redraw. The
 * BeforeRedraw handlers fill panel slots from the device collections and attach each object to its
 * slot. The Execute handlers then bind property rows to getter and setter delegates of the chosen
 * object. The setter callbacks read that object back through the panel's selected item and its
 * ParentItem chain. Confirmations and warnings go through Message.ShowDialog, after which the
 * panel repaints only the area the dialog covered.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using SELVETIX.Variables;
using SELVETIX;
using MenuVALMETRA;
using System.Drawing.Drawing2D;

using Menu;
using Menu.VirtualKeyboard;


namespace RMTMenu
{
    public partial class RMT_Menu
    {

        #region  その  Menu Item Actions  その

        #region  Pen Actions

        /// <summary>
        /// Deletes the data entry selected in the current panel from the pen that owns the
        /// properties panel, after a Yes answer. The pen is taken from
        /// PenPropertiesPanel.ParentItem, not from the clicked item, so that ParentItem must point
        /// at the pen's list item. Any exception, including one from a null pen, makes it return
        /// false; a No answer still returns true.
        /// </summary>
        bool DelPenData(MenuVALMETRA.MenuItemClass item)
        {
            PenClass Pen;
            try
            {
                if (Message.ShowDialog(Constants_Enums.DelDataStrText, Constants_Enums.DelDataStrCaption, WarningType.QUESTION) == System.Windows.Forms.DialogResult.Yes)
                {
                    Pen = PenPropertiesPanel.ParentItem.ItemObject as PenClass;
                    Pen.RemoveDataAt(item.ParentPanel.SelectedIndex);
                    // FillHide runs only after a removal, so the list is rebuilt without the
                    // deleted entry.
                    item.ParentPanel.FillHide();
                }
                // Repaints only the part of the panel that the dialog covered, whichever answer
                // was given.
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the pen selected in PenListPanel onto the pen attached to the clicked item, after
        /// confirmation. The clicked item comes from the list built by
        /// BeforeRedrawCopyPenListPanel, which leaves out the selected pen, so source and target
        /// differ. A failed cast or a missing selection is caught and reported as false.
        /// </summary>
        bool CopyPenData(MenuVALMETRA.MenuItemClass item)
        {
            PenClass FromPen;
            PenClass ToPen;
            try
            {
                if (Message.ShowDialog(Constants_Enums.CopyChDataStrText, Constants_Enums.CopyChDataStrCaption, WarningType.QUESTION) == System.Windows.Forms.DialogResult.Yes)
                {
                    FromPen = (PenClass)PenListPanel.SelectedItem.ItemObject;
                    ToPen = (PenClass)item.ItemObject;
                    FromPen.CopyTo(ToPen);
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
        /// Fills the copy target list with every pen except the one selected in PenListPanel. The
        /// slot index j advances only for pens that are shown, so the slots stay packed: with pens
        /// A, B, C and B selected, slot 0 gets A and slot 1 gets C.
        /// </summary>
        void BeforeRedrawCopyPenListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            try
            {
                PenClass ExcludedPen = (PenClass)PenListPanel.SelectedItem.ItemObject;
                // Resets every slot except the last one, which the loop bound skips, so that slot
                // keeps its state.
                for (int i = 0; i < panel.ItemsCount - 1; i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }
                MenuItemClass Item;
                int j = 0;
                // Holds the pen collection's lock so the collection cannot change while the slots
                // are filled.
                lock (Device.Pen.SyncRoot)
                {
                    foreach (PenClass Pen in Device.Pen)
                    {
                        if (Pen != ExcludedPen)
                        {
                            Item = panel.GetItem(j);
                            // When GetItem returns null the loop stops, and the remaining pens are
                            // not listed.
                            if (Item == null)
                            {
                                break;
                            }
                            Item.Name = Pen.Name;
                            Item.ItemObject = Pen;
                            // ItemObject is assigned first, so a null entry leaves its slot hidden
                            // but still uses up index j.
                            if (Pen != null)
                            {
                                Item.Visible = true;
                            }
                            j++;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates a new pen only when memory is not low and the pen count is below
        /// Device.MaxPenCount; otherwise it shows a warning and returns false. When Count equals
        /// MaxPenCount, the add branch is skipped and the limit warning is shown instead.
        /// </summary>
        bool AddPen(MenuVALMETRA.MenuItemClass item)
        {
            Thread.Sleep(10);

            // The low-memory check comes first, so the limit check is never reached while memory
            // is low.
            if (Device.LowMemory == true)
            {
                Message.ShowDialog(SELVETIX.Variables.Constants_Enums.MemWarningText, Constants_Enums.WarningCaption, WarningType.WARNING);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));

                return false;
            }

            PenClass Pen;
            if (Device.Pen.Count < Device.MaxPenCount)
            {
                // The new pen gets an empty name and its settings are saved at once with the
                // argument false; the panel then redraws fully so the new entry appears.
                Pen = Device.AddPen(String.Empty);
                Pen.SaveSettings(false);
                item.ParentPanel.Redraw();
                return true;
            }
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, WarningType.WARNING);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Deletes the pen attached to the clicked item after confirmation. The collection index
        /// comes from the pen list panel two levels up, so that panel's SelectedIndex must point at
        /// the same pen as item.ItemObject. On success the pen list and the current panel are both
        /// hidden and no repaint is done; otherwise the dialog area is repainted and false is
        /// returned.
        /// </summary>
        bool DelPen(MenuVALMETRA.MenuItemClass item)
        {

            if (Message.ShowDialog(Constants_Enums.DelPenStrText, Constants_Enums.DelPenStrCaption, WarningType.QUESTION) == System.Windows.Forms.DialogResult.Yes)
            {
                lock (Device.Pen.SyncRoot)
                {
                    // With an empty list nothing is removed, and the method falls through to the
                    // repaint and returns false.
                    if (Device.Pen.Count > 0)
                    {
                        // The archive-delete lock is taken while the pen list lock is held, and it
                        // covers the mark, the settings delete and RemoveAt together.
                        lock (Device.SyncDelPenArhObj)
                        {
                            (item.ItemObject as PenClass).SetDeleted();
                            (item.ItemObject as PenClass).DeleteSettings();
                            Device.Pen.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
                        }

                        // The device event text begins with the pen's list item name, read before
                        // the panels are hidden.
                        Device.SendEvent(item.ParentPanel.ParentItem.Name + "->Перо удалено.");

                        item.ParentPanel.ParentItem.ParentPanel.FillHide();
                        item.ParentPanel.Hide();
                        return true;
                    }
                }
            }
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Handler for the name row: renames the pen that owns the properties panel unless another
        /// pen already has that name. The comparison is exact string equality; on a duplicate a
        /// warning is shown and the pen keeps its name.
        /// </summary>
        void SetPenName(string Name)
        {
            MenuItemClass MIC = PenPropertiesPanel.SelectedItem;
            PenClass CurPen = MIC.ParentPanel.ParentItem.ItemObject as PenClass;

            // The pen being renamed is skipped, so entering its current name again is accepted.
            foreach (PenClass Pen in Device.Pen)
                if (Pen != CurPen)
                {
                    if (Pen.Name == Name)
                    {
                        Message.ShowDialog(Constants_Enums.UnicNameText, Constants_Enums.WarningCaption, WarningType.WARNING);
                        PenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                        return;
                    }
                }

            // The database name is read before Set_Name, so DataBase.Update receives the old key
            // together with the renamed pen.
            string old_name = CurPen.DBName;

            CurPen.Set_Name(Name);

            Device.DataBase.Update(CurPen, old_name);
        }

        /// <summary>
        /// Handler for the calculation row: stores the expression on the pen and evaluates it once.
        /// On success it clears cError and stores the result in cValue.
        /// </summary>
        void SetPenCalcFunc(string Func)
        {
            bool ErrorExist;
            double result;

            MenuItemClass MIC = PenPropertiesPanel.SelectedItem;
            PenClass Pen = MIC.ParentPanel.ParentItem.ItemObject as PenClass;

            // Commas become dots, so an entry typed as 1,5 is stored and evaluated as 1.5.
            Func = Func.Replace(',', '.');

            // Set_Calc runs before the evaluation, so an expression that fails still stays on the
            // pen; on failure only cError and cValue are left untouched.
            Pen.Set_Calc(Func);

            result = Pen.Func.GetFuncResult(out ErrorExist);
            if (ErrorExist == true)
            {
                // The warning text is ErrFuncText followed by the function's LastError.
                Message.ShowDialog(Constants_Enums.ErrFuncText + Pen.Func.LastError, Constants_Enums.WarningCaption, WarningType.WARNING);
                PenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                return;
            }

            Pen.cError = 0;
            Pen.cValue = result;
        }

        /// <summary>
        /// Binds the rows of PenPropertiesPanel to the pen attached to the clicked list item. Each
        /// row gets a getter delegate for its shown text or color. Editable rows also get a setter
        /// or list handler in ItemObject, and list rows get their choices in ItemObjectCollection.
        /// Row numbers are fixed positions in the panel, rows 4, 13 and 14 are not touched here,
        /// and the method always returns true.
        /// </summary>
        bool ExecutePen(MenuVALMETRA.MenuItemClass item)
        {
            // Name edits go through SetPenName instead of the pen's own setter, so the uniqueness
            // check and the database update both run.
            PenPropertiesPanel.GetItem(0).GetValStr = (item.ItemObject as PenClass).Get_Name;
            PenPropertiesPanel.GetItem(0).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetPenName);

            PenPropertiesPanel.GetItem(1).GetValStr = (item.ItemObject as PenClass).Get_RazmStr;

            // RazmSelectPanel offers two rows for the same value, one by list choice and one by
            // typed text, and both show the same getter.
            RazmSelectPanel.GetItem(0).GetValStr = (item.ItemObject as PenClass).Get_RazmStr;
            RazmSelectPanel.GetItem(0).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as PenClass).Set_Razm);
            RazmSelectPanel.GetItem(0).ItemObjectCollection = Constants_Enums.RazmRus;

            RazmSelectPanel.GetItem(1).GetValStr = (item.ItemObject as PenClass).Get_RazmStr;
            RazmSelectPanel.GetItem(1).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as PenClass).Set_RazmStr);

            PenPropertiesPanel.GetItem(2).GetValColor = (item.ItemObject as PenClass).Get_Color;

            PenPropertiesPanel.GetItem(3).GetValStr = (item.ItemObject as PenClass).Getstr_width;
            PenPropertiesPanel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as PenClass).Set_width);

            // Calculation edits go through SetPenCalcFunc, so the expression is evaluated right
            // after it is stored.
            PenPropertiesPanel.GetItem(5).GetValStr = (item.ItemObject as PenClass).Get_Calc;
            PenPropertiesPanel.GetItem(5).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetPenCalcFunc);

            PenPropertiesPanel.GetItem(6).GetValStr = (item.ItemObject as PenClass).Get_ValueRounded;

            PenPropertiesPanel.GetItem(7).GetValStr = (item.ItemObject as PenClass).Getstr_DType;
            PenPropertiesPanel.GetItem(7).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as PenClass).Set_DType);
            PenPropertiesPanel.GetItem(7).ItemObjectCollection = Constants_Enums.DTypeList;

            PenPropertiesPanel.GetItem(8).GetValStr = (item.ItemObject as PenClass).Getstr_MaxVar;
            PenPropertiesPanel.GetItem(8).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as PenClass).Set_MaxVar);

            PenPropertiesPanel.GetItem(9).GetValStr = (item.ItemObject as PenClass).Getstr_MaxSkip;
            PenPropertiesPanel.GetItem(9).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as PenClass).Set_MaxSkip);

            PenPropertiesPanel.GetItem(10).GetValStr = (item.ItemObject as PenClass).Getstr_zn;
            PenPropertiesPanel.GetItem(10).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as PenClass).Set_zn);

            PenPropertiesPanel.GetItem(11).GetValStr = (item.ItemObject as PenClass).Getstr_MaxVal;
            PenPropertiesPanel.GetItem(11).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as PenClass).Set_MaxVal);

            PenPropertiesPanel.GetItem(12).GetValStr = (item.ItemObject as PenClass).Getstr_MinVal;
            PenPropertiesPanel.GetItem(12).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as PenClass).Set_MinVal);

            PenPropertiesPanel.GetItem(15).GetValStr = (item.ItemObject as PenClass).Getstr_ArchivationEnable;
            PenPropertiesPanel.GetItem(15).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as PenClass).Set_ArchivationEnable);
            PenPropertiesPanel.GetItem(15).ItemObjectCollection = Constants_Enums.OnOff;

            PenPropertiesPanel.GetItem(16).GetValStr = (item.ItemObject as PenClass).Getstr_DataToDB;
            PenPropertiesPanel.GetItem(16).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as PenClass).Set_DataToDB);
            PenPropertiesPanel.GetItem(16).ItemObjectCollection = Constants_Enums.DataToDB;

            PenPropertiesPanel.GetItem(17).GetValStr = (item.ItemObject as PenClass).Getstr_Period;
            // Time rows take a getter in ItemObject1 and a setter in ItemObject, unlike the other
            // rows.
            PenPropertiesPanel.GetItem(17).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler((item.ItemObject as PenClass).Get_Period);
            PenPropertiesPanel.GetItem(17).ItemObject = new Menu.TimeSForm.Set_Val_Handler((item.ItemObject as PenClass).Set_Period);

            PenPropertiesPanel.GetItem(18).GetValStr = (item.ItemObject as PenClass).Getstr_PeriodF;
            PenPropertiesPanel.GetItem(18).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler((item.ItemObject as PenClass).Get_PeriodF);
            PenPropertiesPanel.GetItem(18).ItemObject = new Menu.TimeSForm.Set_Val_Handler((item.ItemObject as PenClass).Set_PeriodF);

            PenPropertiesPanel.GetItem(19).GetValStr = (item.ItemObject as PenClass).Getstr_GMode;
            PenPropertiesPanel.GetItem(19).ItemObject = new Menu_SetListVal_Handler((item.ItemObject as PenClass).Set_GMode);
            PenPropertiesPanel.GetItem(19).ItemObjectCollection = Constants_Enums.OnOff;

            // Row 20 carries the pen itself rather than a handler, so an action on that row can
            // reach the pen through ItemObject.
            PenPropertiesPanel.GetItem(20).ItemObject = item.ItemObject;

            return true;
        }

        /// <summary>
        /// Applies the color chosen in the color list to the pen two panels up, then hides the
        /// color list. The index is checked against the length of ColorList, so a selection outside
        /// the list only closes the panel. Returns true in both cases.
        /// </summary>
        bool ExecutePenColor(MenuItemClass item)
        {
            byte selIndex = (byte)item.ParentPanel.SelectedIndex;
            if (selIndex < Constants_Enums.ColorList.Length)
                ((item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject) as PenClass).Set_color(selIndex);

            item.ParentPanel.Hide();
            return true;
        }

        /// <summary>
        /// Rebuilds the pen list from Device.Pen in collection order and links every shown slot to
        /// PenPropertiesPanel. Adding is turned off only for the PMT49 device type.
        /// </summary>
        void BeforeRedrawPenListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            panel.CanAdded = true;
            if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
                panel.CanAdded = false;

            // The same reset as in the copy list: every slot but the last is hidden and cleared
            // before the refill.
            for (int i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }

            MenuItemClass Item;
            lock (Device.Pen.SyncRoot)
            {
                if (Device.Pen.Count > 0)
                {
                    int i = 0;
                    foreach (PenClass Pen in Device.Pen)
                    {
                        // Filling stops at the first slot GetItem cannot supply, so pens beyond
                        // the panel's capacity stay unlisted.
                        Item = panel.GetItem(i);
                        if (Item == null)
                        {
                            break;
                        }
                        Item.Name = Pen.Name;
                        Item.NextPanel = PenPropertiesPanel;
                        Item.ItemObject = Pen;
                        Item.Visible = true;
                        i++;
                    }   // foreach
                }
            }

        }

        /// <summary>
        /// Lists the data entries of the pen selected in PenListPanel. Exceptions are swallowed; if
        /// one is thrown on the first line, for example when nothing is selected, the old slot
        /// contents stay on screen.
        /// </summary>
        void BeforeRedrawPenDataListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            try
            {
                PenClass Pen = (PenListPanel.SelectedItem.ItemObject as PenClass);
                for (int i = 0; i < panel.ItemsCount - 1; i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }
                MenuItemClass Item;
                int j = 0;
                // Locks the pen's own data collection, not the device pen list, while iterating
                // it.
                lock (Pen.Data.SyncRoot)
                {
                    foreach (PenClass.DataClass Data in Pen.Data)
                    {
                        Item = panel.GetItem(j);
                        if (Item == null)
                        {
                            break;
                        }
                        Item.Name = Data.Name;
                        Item.ItemObject = Data;
                        if (Data != null)
                        {
                            Item.Visible = true;
                        }
                        j++;
                    }
                }
            }
            catch
            {
            }
        }

        #endregion // Pen

        #region  Event

        /// <summary>
        /// Points the event properties panel at the selected event item and titles it with a fixed
        /// prefix and the event name. For the first event in the list, rows 0 and 1 are made
        /// inactive and row 5 is hidden; any other event gets them back.
        /// </summary>
        void BeforeRedrawEventPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            panel.ParentItem = EventListPanel.SelectedItem;
            panel.Name = "Событие: " + panel.ParentItem.Name;
            if (panel.ParentItem.ParentPanel.SelectedIndex == 0)
            {
                panel.GetItem(0).Active = false;
                panel.GetItem(1).Active = false;
                panel.GetItem(5).Visible = false;
            }
            else
            {
                panel.GetItem(0).Active = true;
                panel.GetItem(1).Active = true;
                panel.GetItem(5).Visible = true;
            }
        }
        /// <summary>
        /// When the event properties panel is left, saves the event's settings only if the panel is
        /// marked changed. A failed save shows a warning and repaints the part of the parent panel
        /// that the dialog covered.
        /// </summary>
        void OnExitEventPropertiesPanel()
        {
            if (EventPropertiesPanel.Changed)
            {
                EventClass Event = EventPropertiesPanel.ParentItem.ItemObject as EventClass;
                if (Event.SaveSettings() == false)
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, WarningType.WARNING);
                    EventPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }



        /// <summary>
        /// While the event has fewer than MaxDataCount entries, opens AddDiskrForm next to the
        /// clicked item with Event.AddData as the callback. It returns true once the form has been
        /// shown, whatever was chosen in it; at the limit it warns and returns false.
        /// </summary>
        bool AddEventData(MenuVALMETRA.MenuItemClass item)
        {
            EventClass Event = EventPropertiesPanel.ParentItem.ItemObject as EventClass;
            if (Event.Data.Count < Event.MaxDataCount)
            {
                // The form's left edge sits 5 pixels inside the item's right edge, level with the
                // item's top.
                AddDiskrForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
                AddDiskrForm.ShowDialog(Event.AddData, true, true);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(AddDiskrForm.Location.X, AddDiskrForm.Location.Y, AddDiskrForm.Size.Width, AddDiskrForm.Size.Height));
                return true;
            }
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, WarningType.WARNING);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Follows the same flow as DelPenData, but the owner is the event behind
        /// EventPropertiesPanel.ParentItem.
        /// </summary>
        bool DelEventData(MenuVALMETRA.MenuItemClass item)
        {
            EventClass Event;
            try
            {
                if (Message.ShowDialog(Constants_Enums.DelDataStrText, Constants_Enums.DelDataStrCaption, WarningType.QUESTION) == System.Windows.Forms.DialogResult.Yes)
                {
                    Event = EventPropertiesPanel.ParentItem.ItemObject as EventClass;
                    Event.RemoveDataAt(item.ParentPanel.SelectedIndex);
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

        /// <summary>
        /// Mirrors AddPen for events: low memory is checked first, then the MaxEventCount limit. A
        /// new event gets an empty name and is saved before the panel redraws.
        /// </summary>
        bool AddEvent(MenuVALMETRA.MenuItemClass item)
        {
            if (Device.LowMemory == true)
            {
                Message.ShowDialog(Constants_Enums.MemWarningText, SELVETIX.Variables.Constants_Enums.WarningCaption, WarningType.WARNING);
                item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));

                return false;
            }

            EventClass Event;
            if (Device.Event.Count < Device.MaxEventCount)
            {
                Event = Device.AddEvent(string.Empty);
                Event.SaveSettings();

                item.ParentPanel.Redraw();
                return true;
            }
            Message.ShowDialog(Constants_Enums.ExtLimitStrText, Constants_Enums.WarningCaption, WarningType.WARNING);
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Deletes the event attached to the clicked item, using the selected index of the event
        /// list two panels up, so that selection and item.ItemObject must refer to the same event.
        /// On success both panels are hidden; otherwise the dialog area is repainted and false is
        /// returned.
        /// </summary>
        bool DelEvnt(MenuVALMETRA.MenuItemClass item)
        {

            if (Message.ShowDialog(Constants_Enums.DelEventStrText, Constants_Enums.DelEventStrCaption, WarningType.QUESTION) == System.Windows.Forms.DialogResult.Yes)
            {
                if (Device.Event.Count > 0)
                {
                    (item.ItemObject as EventClass).Deleted = true;
                    (item.ItemObject as EventClass).DeleteSettings();
                    Device.Event.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
                    Device.SendEvent(item.ParentPanel.ParentItem.Name + "->Событие удалено.");

                    item.ParentPanel.ParentItem.ParentPanel.FillHide();
                    item.ParentPanel.Hide();
                    return true;
                }
            }
            item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return false;
        }

        /// <summary>
        /// Applies the same duplicate-name check and database rename as SetPenName to the event
        /// behind EventPropertiesPanel.
        /// </summary>
        void SetEventName(string Name)
        {
            MenuItemClass MIC = EventPropertiesPanel.SelectedItem;
            EventClass CurEvent = MIC.ParentPanel.ParentItem.ItemObject as EventClass;

            foreach (EventClass Event in Device.Event)
                if (Event != CurEvent)
                {
                    if (Event.Name == Name)
                    {
                        Message.ShowDialog(Constants_Enums.UnicNameText, Constants_Enums.WarningCaption, WarningType.WARNING);
                        EventPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                        return;
                    }
                }

            string old_name = CurEvent.DBName;

            CurEvent.Set_Name(Name);

            Device.DataBase.Update(CurEvent, old_name);
        }


        /// <summary>
        /// Stores the event expression and evaluates it once as a test. The result is discarded and
        /// only the error flag is used, so on success nothing changes beyond the stored expression.
        /// </summary>
        void SetEventCalcFunc(string Func)
        {
            bool ErrorExist;

            MenuItemClass MIC = EventPropertiesPanel.SelectedItem;
            EventClass Event = MIC.ParentPanel.ParentItem.ItemObject as EventClass;

            Func = Func.Replace(',', '.');

            Event.Set_Calc(Func);

            Event.Func.GetFuncResult(out ErrorExist);
            if (ErrorExist == true)
            {
                Message.ShowDialog(Constants_Enums.ErrFuncText + Event.Func.LastError, Constants_Enums.WarningCaption, WarningType.WARNING);
                EventPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                return;
            }
        }

        /// <summary>
        /// Binds the event properties rows to the event on the clicked item. The first event in the
        /// list gets rows 0 and 1 set inactive, matching BeforeRedrawEventPropertiesPanel. Row 5
        /// receives the event object itself.
        /// </summary>
        bool ExecuteEvent(MenuVALMETRA.MenuItemClass item)
        {
            if (item.ParentPanel.ParentItem.ParentPanel.SelectedIndex == 0)
            {
                EventPropertiesPanel.GetItem(0).Active = false;
                EventPropertiesPanel.GetItem(1).Active = false;
            }
            else
            {
                EventPropertiesPanel.GetItem(0).Active = true;
                EventPropertiesPanel.GetItem(1).Active = true;
            }

            EventPropertiesPanel.GetItem(0).GetValStr = (item.ItemObject as EventClass).Get_Name;
            EventPropertiesPanel.GetItem(0).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetEventName);

            EventPropertiesPanel.GetItem(1).GetValColor = (item.ItemObject as EventClass).Get_Color;

            EventPropertiesPanel.GetItem(3).GetValStr = (item.ItemObject as EventClass).Get_Calc;
            EventPropertiesPanel.GetItem(3).ItemObject = new VirtualKeyboardFullForm.Set_Val_Handler(SetEventCalcFunc);

            EventPropertiesPanel.GetItem(4).GetValStr = (item.ItemObject as EventClass).Get_diskrValue;


            EventPropertiesPanel.GetItem(5).ItemObject = item.ItemObject;

            return true;
        }

        /// <summary>
        /// Lists the data entries of the selected event, typed as DPenClass. A slot with a null
        /// entry stays hidden but still takes its index, and an exception leaves the panel filled
        /// only as far as it got.
        /// </summary>
        void BeforeRedrawEventDataListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            try
            {
                EventClass Event = (EventListPanel.SelectedItem.ItemObject as EventClass);
                for (int i = 0; i < panel.ItemsCount - 1; i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }
                MenuItemClass Item;
                int j = 0;
                lock (Event.Data.SyncRoot)
                {
                    foreach (DPenClass Data in Event.Data)
                    {
                        Item = panel.GetItem(j);
                        if (Item == null)
                        {
                            break;
                        }
                        Item.Name = Data.Name;
                        Item.ItemObject = Data;
                        if (Data != null)
                        {
                            Item.Visible = true;
                        }
                        j++;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like ExecutePenColor for events: the index is checked against ColorList, and the
        /// color list is hidden either way.
        /// </summary>
        bool ExecuteEventColor(MenuItemClass item)
        {
            byte selIndex = (byte)item.ParentPanel.SelectedIndex;
            if (selIndex < Constants_Enums.ColorList.Length)
                ((item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject) as EventClass).Set_color(selIndex);

            item.ParentPanel.Hide();
            return true;
        }

        /// <summary>
        /// Rebuilds the event list the same way as the pen list and links each slot to
        /// EventPropertiesPanel; adding stays enabled for every device type.
        /// </summary>
        void BeforeRedrawEventListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            panel.CanAdded = true;
            for (int i = 0; i < panel.ItemsCount - 1; i++)
            {
                panel.GetItem(i).Visible = false;
                panel.GetItem(i).ItemObject = null;
            }

            MenuItemClass Item;
            lock (Device.Event.SyncRoot)
            {
                if (Device.Event.Count > 0)
                {
                    int i = 0;
                    foreach (EventClass Event in Device.Event)
                    {
                        Item = panel.GetItem(i);
                        if (Item == null)
                        {
                            break;
                        }
                        Item.Name = Event.Name;
                        Item.NextPanel = EventPropertiesPanel;
                        Item.ItemObject = Event;
                        Item.Visible = true;
                        i++;
                    }   // foreach
                }
            }

        }

        #endregion // Event

        #region  Report

        /// <summary>
        /// Points the report properties panel at the report selected in ReportListPanel and titles
        /// it with a fixed prefix and the report's name.
        /// </summary>
        void BeforeRedrawReportPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            panel.ParentItem = ReportListPanel.SelectedItem;
            panel.Name = "Отчёт: " + panel.ParentItem.Name;
        }

        /// <summary>
        /// Saves the report's settings on exit only when the panel is marked changed; a failed save
        /// shows a warning and repaints the part of the parent panel under the dialog.
        /// </summary>
        void OnExitReportPropertiesPanel()
        {
            if (ReportPropertiesPanel.Changed)
            {
                ReportClass Report = ReportPropertiesPanel.ParentItem.ItemObject as ReportClass;
                if (Report.SaveSettings() == false)
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, WarningType.WARNING);
                    ReportPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        #endregion // Report

        #endregion
    }
}
