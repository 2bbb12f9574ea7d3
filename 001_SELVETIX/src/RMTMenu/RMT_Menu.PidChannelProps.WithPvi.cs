/*
 * Binds the menu's PVI, PID regulator, channel and Md channel panels to the peripheral and channel
 * objects they edit. Execute handlers run when an item is chosen. They wire the next panel's items
 * with a getter delegate in GetValStr, a setter delegate in ItemObject and, for lists, the choices
 * in ItemObjectCollection. BeforeRedraw handlers refresh names, visibility and active state from
 * the current object each time a panel is drawn, and OnExit handlers write settings back. State
 * passes between panels through ParentItem, SelectedItem and ItemObject, so a PID list item must
 * be chosen before its properties panel is drawn. The relay flags unpacked by ExecutePID11 and
 * ExecutePID12 are packed back only by the matching OnExit handler.
 */
using System;
using System.Windows.Forms;
using MenuVALMETRA;
using SELVETIX.Variables;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        /// <summary>
        /// Wires the PVI properties panel to the channel held by the chosen item. item.ItemObject
        /// must be a Channal_class, because the result of the cast is used with no null check.
        /// Always returns true.
        /// </summary>
        private bool ExecutePVI(MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.Channal_class Chan =
                item.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            // Items 2 to 4 are shown only when the channel's parent peripheral has a Type other
            // than 0. The chained assignment gives all three the same result.
            PVIPropertiesPanel.GetItem(2).Visible = PVIPropertiesPanel.GetItem(3).Visible =
                PVIPropertiesPanel.GetItem(4).Visible = (Chan.ParentPeriferal.Type != 0);

            // Item 1 shows the value from Get_Calc but edits through SetPVICalcFunc on the virtual
            // keyboard, not through a setter on the channel.
            PVIPropertiesPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(Chan.Get_Calc);
            PVIPropertiesPanel.GetItem(1).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(SetPVICalcFunc);

            PVIPropertiesPanel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(Chan.Get_SPVIType);
            // For list items, ItemObject holds the setter and ItemObjectCollection the choices it
            // picks from. Keyboard items store only the setter.
            PVIPropertiesPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(Chan.Set_PVIType);
            PVIPropertiesPanel.GetItem(2).ItemObjectCollection = Constants_Enums.ChanPVIType;
            PVIPropertiesPanel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(Chan.Get_SdPH);
            PVIPropertiesPanel.GetItem(3).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Chan.Set_dPH);
            PVIPropertiesPanel.GetItem(4).GetValStr = new Menu_GetStrVal_Handler(Chan.Get_SdPL);
            PVIPropertiesPanel.GetItem(4).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Chan.Set_dPL);

            // Item 5 only displays a value: Val on PMT49 devices, Get_ValueRounded on all others.
            if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
            {
                PVIPropertiesPanel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler(Chan.Val);
            }
            else
            {
                PVIPropertiesPanel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler(Chan.Get_ValueRounded);
            }

            return true;
        }
        /// <summary>
        /// Rebuilds the data list panel from the channel selected in PVIListPanel, one item per
        /// DPenClass entry in its Data collection.
        /// </summary>
        private void BeforeRedrawPVIDataListPanel(SubMenuPanel panel)
        {
            // Any exception inside is swallowed, so the panel draws with whatever items had been
            // set up by that point.
            try
            {
                SELVETIX.Variables.PeriferalsClass.Channal_class Probe =
                    PVIListPanel.SelectedItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
                // Every item but the last is cleared first, so entries left from a previously
                // selected channel with more data do not stay visible. The last item keeps its
                // state.
                for (int i = 0; i < panel.ItemsCount - 1; i++ ) // ряд1, ряд2, ... , последняя клавиша
                {
                    panel.GetItem(i).Visible = false; // не видимые
                    panel.GetItem(i).ItemObject = null;
                }
                MenuItemClass Item;
                int j = 0;
                // Holding SyncRoot for the whole enumeration keeps other code that locks the same
                // object from changing Data mid-loop.
                lock (Probe.Data.SyncRoot)
                {
                    foreach (SELVETIX.Variables.DPenClass Chanal in Probe.Data)
                    {
                        Item = panel.GetItem(j);
                        // A null item ends the loop, so data entries beyond the panel's items are
                        // not shown.
                        if (Item == null)
                            break;
                        
                        Item.Name = Chanal.Name;
                        Item.ItemObject = Chanal as object;
                        if (Chanal != null)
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
        /// Binds the PID properties panel to the item selected in PIDListPanel and titles it with
        /// that item's name. OnExitPIDPropertiesPanel and the PIDCurr panels read the device from
        /// this ParentItem, so this must run before them.
        /// </summary>
        private void BeforeRedrawPIDPropertiesPanel(SubMenuPanel panel)
        {
            panel.ParentItem = PIDListPanel.SelectedItem;
            panel.Name = "Модуль: " + panel.ParentItem.Name;
        }
        /// <summary>
        /// Titles the panel after its parent item, which must already be set.
        /// </summary>
        private void BeforeRedrawPID1DataPanel(SubMenuPanel panel)
        {
            panel.Name = panel.ParentItem.Name;
        }
        private void BeforeRedrawPID2DataPanel(SubMenuPanel panel)
        {
            panel.Name = panel.ParentItem.Name;
        }
        /// <summary>
        /// Binds items 0 to 3 to the first channel of Type 3 on the device chosen in the PID list.
        /// If the device has no such channel, the items keep whatever bindings they had before.
        /// </summary>
        private void BeforeRedrawPIDCurr1(SubMenuPanel panel)
        {
            panel.Name = panel.ParentItem.Name;

            SELVETIX.Variables.PeriferalsClass Device1 = PIDPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass;
            SELVETIX.Variables.PeriferalsClass.Channal_class ProbPVI = null;

            // break stops at the first match. BeforeRedrawPIDCurr2 keeps scanning instead.
            foreach (SELVETIX.Variables.PeriferalsClass.Channal_class cc in Device1.Channal)
            {
                if (cc.Type == 3)
                {
                    ProbPVI = cc; break;
                }
            }

            if (ProbPVI != null)
            {
                panel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(ProbPVI.Get_SPVISrc);
                panel.GetItem(0).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(ProbPVI.Set_PVISrc);
                panel.GetItem(0).ItemObjectCollection = Constants_Enums.ChanPVISrc;

                panel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(ProbPVI.Get_SPVIType);
                panel.GetItem(1).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(ProbPVI.Set_PVIType);
                panel.GetItem(1).ItemObjectCollection = Constants_Enums.ChanPVIType;

                panel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(ProbPVI.Get_SdPH);
                panel.GetItem(2).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(ProbPVI.Set_dPH);
                panel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(ProbPVI.Get_SdPL);
                panel.GetItem(3).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(ProbPVI.Set_dPL);
            }
        }
        /// <summary>
        /// Binds the same four items as BeforeRedrawPIDCurr1, but to the last channel of Type 3,
        /// because this loop does not break. With only one such channel, both panels edit that same
        /// channel.
        /// </summary>
        private void BeforeRedrawPIDCurr2(SubMenuPanel panel)
        {
            panel.Name = panel.ParentItem.Name;

            SELVETIX.Variables.PeriferalsClass Device1 = PIDPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass;
            SELVETIX.Variables.PeriferalsClass.Channal_class ProbPVI = null;

            foreach (SELVETIX.Variables.PeriferalsClass.Channal_class cc in Device1.Channal)
            {
                if (cc.Type == 3)
                {
                    ProbPVI = cc;
                }
            }

            if (ProbPVI != null)
            {
                panel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(ProbPVI.Get_SPVISrc);
                panel.GetItem(0).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(ProbPVI.Set_PVISrc);
                panel.GetItem(0).ItemObjectCollection = Constants_Enums.ChanPVISrc;

                panel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(ProbPVI.Get_SPVIType);
                panel.GetItem(1).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(ProbPVI.Set_PVIType);
                panel.GetItem(1).ItemObjectCollection = Constants_Enums.ChanPVIType;

                panel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(ProbPVI.Get_SdPH);
                panel.GetItem(2).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(ProbPVI.Set_dPH);
                panel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(ProbPVI.Get_SdPL);
                panel.GetItem(3).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(ProbPVI.Set_dPL);
            }
        }
        /// <summary>
        /// Saves the device only if something on the properties panel changed. If
        /// SaveSettings(true) returns false, a warning is shown and the parent panel is redrawn
        /// where the dialog's rectangle overlaps it.
        /// </summary>
        private void OnExitPIDPropertiesPanel()
        {
            if (PIDPropertiesPanel.Changed == true)
            {
                SELVETIX.Variables.PeriferalsClass Device1 = PIDPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass;
                if (Device1.SaveSettings(true) == false)
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, 1);
                    PIDPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }
        /// <summary>
        /// Lists only peripherals whose Type is 79, packed into consecutive items from 0, each
        /// leading to PIDPropertiesPanel with the peripheral as its object. Example: with
        /// peripherals of types 0, 79, 5, 79, items 0 and 1 show the two Type 79 ones and the rest
        /// stay hidden.
        /// </summary>
        private void BeforeRedrawPIDListPanel(SubMenuPanel panel)
        {
            // Same clearing as in BeforeRedrawPVIDataListPanel: every item but the last is hidden
            // and unbound before refilling.
            for (int i = 0; i < panel.ItemsCount - 1; i++) // ряд1, ряд2, ... , последняя клавиша
            {
                panel.GetItem(i).Visible = false; // не видимые
                panel.GetItem(i).ItemObject = null;
            }
            MenuItemClass Item;
            int j = 0;
            lock (Device.Periferals.SyncRoot)
            {
                foreach (SELVETIX.Variables.PeriferalsClass Port in this.Device.Periferals)
                {
                    if (Port.Type != 79)
                        continue;
                    Item = panel.GetItem(j);
                    // Stops once the panel runs out of items. Any further Type 79 peripherals are
                    // not listed.
                    if (Item == null)
                        break;

                    Item.Name = Port.Name;
                    Item.NextPanel = PIDPropertiesPanel;
                    Item.ItemObject = Port as object;
                    Item.Visible = true;
                    j++;
                }
            }
        }
        /// <summary>
        /// Runs when a PID list item is chosen. Items 0 and 1 of the next panel get the device's
        /// first two regulators, which ExecutePIDreg later casts back from ItemObject. Items 4 and
        /// 5 get list bindings for the d1 and d2 destinations.
        /// </summary>
        private bool ExecutePID(MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass Bpi =
                item.ItemObject as SELVETIX.Variables.PeriferalsClass;
            // Bpi.PIDs must hold at least two entries.
            item.NextPanel.GetItem(0).ItemObject = Bpi.PIDs[0];
            item.NextPanel.GetItem(1).ItemObject = Bpi.PIDs[1];

            item.NextPanel.GetItem(4).GetValStr = new Menu_GetStrVal_Handler(Bpi.Get_SPIDd1dest);
            item.NextPanel.GetItem(4).ItemObject = new Menu_SetListVal_Handler(Bpi.Set_PIDd1dest);
            item.NextPanel.GetItem(4).ItemObjectCollection = Constants_Enums.ChanPIDdiskrdest;

            item.NextPanel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler(Bpi.Get_SPIDd2dest);
            item.NextPanel.GetItem(5).ItemObject = new Menu_SetListVal_Handler(Bpi.Set_PIDd2dest);
            item.NextPanel.GetItem(5).ItemObjectCollection = Constants_Enums.ChanPIDdiskrdest;
            
            return true;
        }

        /// <summary>
        /// Binds items 0 to 16 of the regulator panel to the chosen regulator. List items take a
        /// setter plus a choice collection; numeric items take a virtual-keyboard setter.
        /// </summary>
        private bool ExecutePIDreg(MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.PIDreg_class PIDreg =
                item.ItemObject as SELVETIX.Variables.PeriferalsClass.PIDreg_class;

            item.NextPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SSrrG);
            item.NextPanel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_SrrG);
            item.NextPanel.GetItem(0).ItemObjectCollection = Constants_Enums.ChanPIDSrc;

            item.NextPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SSrSt);
            item.NextPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_SrSt);
            item.NextPanel.GetItem(1).ItemObjectCollection = Constants_Enums.ChanPIDSrSt;

            item.NextPanel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGSt);
            item.NextPanel.GetItem(2).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(PIDreg.Set_rGSt);
            item.NextPanel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrHYS);
            item.NextPanel.GetItem(3).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(PIDreg.Set_rHYS);

            item.NextPanel.GetItem(4).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGHC);
            item.NextPanel.GetItem(4).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGHC);
            item.NextPanel.GetItem(4).ItemObjectCollection = Constants_Enums.ChanPIDrGHC;

            item.NextPanel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGtP);
            item.NextPanel.GetItem(5).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGtP);
            item.NextPanel.GetItem(5).ItemObjectCollection = Constants_Enums.ChanPIDrGtP;

            item.NextPanel.GetItem(6).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGPr);
            item.NextPanel.GetItem(6).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(PIDreg.Set_rGPr);

            item.NextPanel.GetItem(7).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGPE);
            item.NextPanel.GetItem(7).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGPE);
            item.NextPanel.GetItem(7).ItemObjectCollection = Constants_Enums.YesNo;

            item.NextPanel.GetItem(8).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGti);
            item.NextPanel.GetItem(8).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(PIDreg.Set_rGti);
            item.NextPanel.GetItem(9).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGtd);
            item.NextPanel.GetItem(9).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(PIDreg.Set_rGtd);

            item.NextPanel.GetItem(10).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrPOH);
            item.NextPanel.GetItem(10).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(PIDreg.Set_rPOH);

            item.NextPanel.GetItem(11).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGtL);
            item.NextPanel.GetItem(11).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(PIDreg.Set_rGtL);
            item.NextPanel.GetItem(12).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGPd);
            item.NextPanel.GetItem(12).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(PIDreg.Set_rGPd);

            // Items 13 and 14 get the regulator itself rather than a delegate. A handler run from
            // either can cast ItemObject back to PIDreg_class, as ExecutePID11 and ExecutePID12 do
            // with their item.
            item.NextPanel.GetItem(13).ItemObject = PIDreg;
            item.NextPanel.GetItem(14).ItemObject = PIDreg;

            item.NextPanel.GetItem(15).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGA);
            item.NextPanel.GetItem(15).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGA);
            item.NextPanel.GetItem(15).ItemObjectCollection = Constants_Enums.OnOff;
            item.NextPanel.GetItem(16).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGSS);
            item.NextPanel.GetItem(16).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGSS);
            item.NextPanel.GetItem(16).ItemObjectCollection = Constants_Enums.OnOff;

            return true;
        }
        /// <summary>
        /// Unpacks the low four bits of rGi into the flags rGi1 to rGi4 that the four on/off items
        /// edit, so the items show the current mask. Example: rGi = 0x0B gives rGi1 = 1, rGi2 = 1,
        /// rGi3 = 0, rGi4 = 1.
        /// </summary>
        private bool ExecutePID11(MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.PIDreg_class PIDreg =
                item.ItemObject as SELVETIX.Variables.PeriferalsClass.PIDreg_class;

            PIDreg.rGi1 = (byte)((PIDreg.rGi & 0x01) == 0x01 ? 1 : 0);
            PIDreg.rGi2 = (byte)((PIDreg.rGi & 0x02) == 0x02 ? 1 : 0);
            PIDreg.rGi3 = (byte)((PIDreg.rGi & 0x04) == 0x04 ? 1 : 0);
            PIDreg.rGi4 = (byte)((PIDreg.rGi & 0x08) == 0x08 ? 1 : 0);

            item.NextPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGi1);
            item.NextPanel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGi1);
            item.NextPanel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;

            item.NextPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGi2);
            item.NextPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGi2);
            item.NextPanel.GetItem(1).ItemObjectCollection = Constants_Enums.OnOff;

            item.NextPanel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGi3);
            item.NextPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGi3);
            item.NextPanel.GetItem(2).ItemObjectCollection = Constants_Enums.OnOff;

            item.NextPanel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGi4);
            item.NextPanel.GetItem(3).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGi4);
            item.NextPanel.GetItem(3).ItemObjectCollection = Constants_Enums.OnOff;

            return true;
        }
        /// <summary>
        /// Same unpacking as ExecutePID11, applied to the rGd mask and its flags rGd1 to rGd4. For
        /// example, rGd = 0x04 sets only rGd3.
        /// </summary>
        private bool ExecutePID12(MenuItemClass item)
        {
            SELVETIX.Variables.PeriferalsClass.PIDreg_class PIDreg =
                item.ItemObject as SELVETIX.Variables.PeriferalsClass.PIDreg_class;

            PIDreg.rGd1 = (byte)((PIDreg.rGd & 0x01) == 0x01 ? 1 : 0);
            PIDreg.rGd2 = (byte)((PIDreg.rGd & 0x02) == 0x02 ? 1 : 0);
            PIDreg.rGd3 = (byte)((PIDreg.rGd & 0x04) == 0x04 ? 1 : 0);
            PIDreg.rGd4 = (byte)((PIDreg.rGd & 0x08) == 0x08 ? 1 : 0);

            item.NextPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGd1);
            item.NextPanel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGd1);
            item.NextPanel.GetItem(0).ItemObjectCollection = Constants_Enums.OnOff;

            item.NextPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGd2);
            item.NextPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGd2);
            item.NextPanel.GetItem(1).ItemObjectCollection = Constants_Enums.OnOff;

            item.NextPanel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGd3);
            item.NextPanel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGd3);
            item.NextPanel.GetItem(2).ItemObjectCollection = Constants_Enums.OnOff;

            item.NextPanel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(PIDreg.Get_SrGd4);
            item.NextPanel.GetItem(3).ItemObject = new Menu_SetListVal_Handler(PIDreg.Set_rGd4);
            item.NextPanel.GetItem(3).ItemObjectCollection = Constants_Enums.OnOff;

            return true;
        }

        /// <summary>
        /// Packs the four rGi flags back into a mask and stores it through Set_rGi. The regulator
        /// is read from the item selected on PIDPropertiesPanel. Any nonzero flag counts as set.
        /// Example: flags 1, 1, 0, 1 give 1|2|8 = 0x0B. Bits above 0x08 that rGi held are not
        /// carried over.
        /// </summary>
        private void OnExitPID1relPanel()
        {
            SELVETIX.Variables.PeriferalsClass.PIDreg_class PIDreg =
                PIDPropertiesPanel.SelectedItem.ItemObject as SELVETIX.Variables.PeriferalsClass.PIDreg_class;
            byte i = (byte)(PIDreg.rGi1 == 0 ? 0 : 1);
            i |= (byte)(PIDreg.rGi2 == 0 ? 0 : 2);
            i |= (byte)(PIDreg.rGi3 == 0 ? 0 : 4);
            i |= (byte)(PIDreg.rGi4 == 0 ? 0 : 8);
            PIDreg.Set_rGi(i);
        }
        /// <summary>
        /// Mirror of OnExitPID1relPanel for rGd. It has no Changed check, so Set_rGd is called
        /// every time it runs.
        /// </summary>
        private void OnExitPID2relPanel()
        {
            SELVETIX.Variables.PeriferalsClass.PIDreg_class PIDreg =
                PIDPropertiesPanel.SelectedItem.ItemObject as SELVETIX.Variables.PeriferalsClass.PIDreg_class;
            byte i = (byte)(PIDreg.rGd1 == 0 ? 0 : 1);
            i |= (byte)(PIDreg.rGd2 == 0 ? 0 : 2);
            i |= (byte)(PIDreg.rGd3 == 0 ? 0 : 4);
            i |= (byte)(PIDreg.rGd4 == 0 ? 0 : 8);
            PIDreg.Set_rGd(i);
        }
        /// <summary>
        /// Sets which items of the channel properties panel are shown and active for the channel
        /// selected in ChanListPanel.
        /// </summary>
        private void BeforeRedrawChanPropertiesPanel(SubMenuPanel panel)
        {
            byte Conn = 0;
            panel.ParentItem = ChanListPanel.SelectedItem;
            panel.Name = "" + panel.ParentItem.Name;
            byte TypeData = ((panel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class).Type);
            bool ExtDev = (panel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class).ParentPeriferal.ExternalDevice;
            SELVETIX.Variables.PeriferalsClass Dev = (panel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class).ParentPeriferal;
            // Channels of nonzero Type and channels of external devices get none of items 6 to 28.
            // Only an external device whose peripheral Type is 0 gets items 27 and 28 back, and
            // the method then returns before the table logic.
            if ((TypeData != 0) || (ExtDev == true))
            {
                for (int i = 6; i <= 28; i++)
                {
                    panel.GetItem(i).Visible = false;
                }
                if ((ExtDev == true) && (Dev.Type == 0))
                {
                    panel.GetItem(27).Visible = true;
                    panel.GetItem(28).Visible = true;
                }
                return;
            }
            SELVETIX.Variables.PeriferalsClass.Channal_class Chanal = panel.ParentItem.ItemObject as
                SELVETIX.Variables.PeriferalsClass.Channal_class;
            panel.GetItem(27).Visible = false;
            panel.GetItem(28).Visible = false;
            // Items 6 to 26 start out visible. The table pass below may then hide or disable items
            // 8 to 26.
            for (int i = 6; i < 27; i++)
            {
                panel.GetItem(i).Visible = true;
            }
            // Each item i from 8 to 26 reads column i - 8 of the row for the channel's typedat, so
            // the tables need at least 19 columns. For example, item 8 reads column 0 and item 26
            // reads column 18.
            for (int i = 8; i < 27; i++)
            {
                if (Dev.Type == 79)
                {
                    // On Type 79 devices, channels with Index 0 to 2 use ChanDatPIDConn and later
                    // channels use ChanDatPIDConnCalc. Code 1 means visible and active, 2 means
                    // visible but inactive, and 3 means hidden. Any other code leaves the item as
                    // set above.
                    if (Chanal.Index < 3)
                    {
                        Conn = Constants_Enums.ChanDatPIDConn[Chanal.typedat, i - 8];
                    }
                    else
                    {
                        Conn = Constants_Enums.ChanDatPIDConnCalc[Chanal.typedat, i - 8];
                    }
                    if (Conn == 1)
                    {
                        panel.GetItem(i).Visible = true;
                        panel.GetItem(i).Active = true;
                    }
                    else if (Conn == 2)
                    {
                        panel.GetItem(i).Visible = true;
                        panel.GetItem(i).Active = false;
                    }
                    else if (Conn == 3)
                    {
                        panel.GetItem(i).Visible = false;
                        panel.GetItem(i).Active = false;
                    }
                }
                else
                {
                    // Other devices never hide items from the table: code 1 makes the item active,
                    // and any other code makes it inactive.
                    Conn = Constants_Enums.ChanDatConn[Chanal.typedat, i - 8];
                    if (Conn == 1)
                    {
                        panel.GetItem(i).Active = true;
                    }
                    else
                    {
                        panel.GetItem(i).Active = false;
                    }
                }
            }
            // Item 11's active state is set after the table pass and overrides it. On Type 79
            // devices it is active when Sxema is 1; elsewhere it is active when Sxema is 0. Its
            // visibility still comes from the table.
            if (Dev.Type == 79)
            {
                if (Chanal.Sxema == 1)
                {
                    panel.GetItem(11).Active = true;
                }
                else
                {
                    panel.GetItem(11).Active = false;
                }
            }
            else
            {
                if (Chanal.Sxema == 0)
                {
                    panel.GetItem(11).Active = true;
                }
                else
                {
                    panel.GetItem(11).Active = false;
                }
            }

            // Sets the allowed range for item 22: 0.8 to 1.2 on Type 79 devices, 0.9 to 1.1
            // otherwise.
            if (Dev.Type == 79)
            {
                panel.GetItem(22).MaxVal = 1.2;
                panel.GetItem(22).MinVal = 0.8;
            }
            else
            {
                panel.GetItem(22).MaxVal = 1.1;
                panel.GetItem(22).MinVal = 0.9;
            }

            // This runs last, so on PMT49 devices items 25 and 26 stay hidden whatever the table
            // said.
            if (Constants_Enums.DevType == Constants_Enums.DeviceType.PMT49)
            {
                panel.GetItem(25).Visible = false;
                panel.GetItem(26).Visible = false;
            }
        }
        /// <summary>
        /// Shows only the items that apply to the channel's MdCmd, MdAdrTyp and MdParTyp.
        /// </summary>
        private void BeforeRedrawMdChPropertiesPanel(SubMenuPanel panel)
        {
            // FillHide runs first. Each visibility below is assigned afterwards and so takes
            // precedence.
            panel.FillHide();
            SELVETIX.Variables.PeriferalsClass.Channal_class Chanal = panel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
            panel.GetItem(4).NextPanel = null;
            // MdParTyp 1 to 3 gives item 4 the ChanMdBytePos32 list. MdParTyp 0 and values above 3
            // give it ChanMdBytePos16.
            if (Chanal.MdParTyp == 0 || Chanal.MdParTyp > 3)
            {
                panel.GetItem(4).ItemObjectCollection = Constants_Enums.ChanMdBytePos16;
            }
            else
            {
                panel.GetItem(4).ItemObjectCollection = Constants_Enums.ChanMdBytePos32;
            }

            // Item 1 needs a nonzero MdCmd, item 2 needs MdAdrTyp 0, and items 3 and 4 appear only
            // for MdCmd 2 or 3.
            panel.GetItem(1).Visible = (Chanal.MdCmd != 0);
            panel.GetItem(2).Visible = Chanal.MdAdrTyp == 0;
            panel.GetItem(3).Visible = Chanal.MdCmd == 2 || Chanal.MdCmd == 3;
            panel.GetItem(4).Visible = panel.GetItem(3).Visible;
            panel.GetItem(5).Visible = panel.GetItem(4).Visible;

            // Item 5 follows two rules. With MdCmd 2 or 3 it shows only when MdParTyp is 4;
            // otherwise it shows only when MdCmd is 1. Example: MdCmd 3 with MdParTyp 2 shows
            // items 3 and 4 with the 32 list and hides item 5. MdCmd 1 hides items 3 and 4 and
            // shows item 5.
            if (panel.GetItem(5).Visible)
            {
                panel.GetItem(5).Visible = (Chanal.MdParTyp == 4);
            }
            else
            {
                panel.GetItem(5).Visible = Chanal.MdCmd == 1;
            }
        }

        /// <summary>
        /// Saves the channel only when the panel reports a change. A failed save shows a warning
        /// and redraws the part of the parent panel under the dialog.
        /// </summary>
        private void OnExitChanPropertiesPanel()
        {
            if (ChanPropertiesPanel.Changed == true)
            {
                SELVETIX.Variables.PeriferalsClass.Channal_class Chanal = ChanPropertiesPanel.ParentItem.ItemObject as
                    SELVETIX.Variables.PeriferalsClass.Channal_class;
                if (Chanal.SaveSettings() == false)
                {
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, 1);
                    ChanPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }

        /// <summary>
        /// Renames the channel whose properties panel is open, after checking the new name against
        /// every other channel of the same peripheral.
        /// </summary>
        private void SetChName(string Name)
        {
            MenuItemClass Item = ChanPropertiesPanel.SelectedItem;
            SELVETIX.Variables.PeriferalsClass.Channal_class Parent = Item.ParentPanel.ParentItem.ItemObject as
                SELVETIX.Variables.PeriferalsClass.Channal_class;
            foreach (SELVETIX.Variables.PeriferalsClass.Channal_class Probe in Parent.ParentPeriferal.Channal)
            {
                // Comparing references through object skips the channel itself, so keeping its
                // current name passes the check. Names are compared with string ==, so names that
                // differ only in case count as distinct. A match on any sibling shows a warning,
                // redraws under the dialog and returns without renaming.
                if (((object)Probe != (object)Parent) && (Probe.Name == Name))
                {
                    Message.ShowDialog(Constants_Enums.UnicNameText, Constants_Enums.WarningCaption, 1);
                    ChanPropertiesPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                    return;
                }
            }
            string OldName = Parent.DBName;
            Parent.Set_Name(Name);
        }
    }
}
