/*
 * Wires the channel and peripheral settings menus to the selected channel and peripheral objects,
 * and runs the device calibration routines started from those menus. The Execute handlers rebind
 * panel rows to the getter and setter delegates of one channel each time a panel opens, so each
 * row reads and writes that channel until the next rebind. The automatic calibration handlers
 * confirm with the user, start a routine on the peripheral through SetParamToADC, then poll
 * General_thread.ReadParameters about once a second and store the result on the channel. Sub-panel
 * handlers find their channel by walking ParentPanel/ParentItem links up to a row whose ItemObject
 * is the channel, so the depth of those walks must match how the panels are nested.
 */
using System;
using System.Collections.Generic;
using OpenNETCF.Drawing;
using System.Drawing;
using SELVETIX;
using SELVETIX.Variables;
using System.Windows.Forms;
using SELVETIX.Variables.PeriferalsClass;
using MenuVALMETRA;
using RMT.Threads;
using System.Threading;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        /// <summary>
        /// Binds each row of ChanPropertiesPanel to the channel held in item.ItemObject, using
        /// fixed row indices, so reordering the panel's rows means changing every index here. Rows
        /// 3, 6, 20, 23, 25 and 26 are not touched, and keep whatever binding they already had.
        /// Rows given a Set_Val_Handler are edited as typed values, and rows given a
        /// Menu_SetListVal_Handler pick from the ItemObjectCollection set beside them. Always
        /// returns true.
        /// </summary>
        private bool ExecuteChannal(MenuItemClass item)
        {
            // Row 0 writes through SetChName on this class instead of through a channel setter, so
            // the rename can also act on menu state and not only on the channel.
            ChanPropertiesPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_Name);
            ChanPropertiesPanel.GetItem(0).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(SetChName);
            ChanPropertiesPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_Number);

            ChanPropertiesPanel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_sType);

            ChanPropertiesPanel.GetItem(4).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Val);
            ChanPropertiesPanel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SLineState);
            
            // Row 7 is cleared of any sub-panel here, so it is edited only through its list setter
            // below.
            ChanPropertiesPanel.GetItem(7).NextPanel = null;
            ChanPropertiesPanel.GetItem(7).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_Stypedat);
            ChanPropertiesPanel.GetItem(7).ItemObject = new Menu_SetListVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_typedat);
            // The list of data types offered depends on the parent peripheral. The type flagged as
            // a PID controller gets its own lists, split by channel index; any other peripheral
            // with bit 0 of CnfgByte set gets the 10B list, e.g. CnfgByte 0x03 & 1 = 1 picks
            // ChanDatType10B and 0x02 & 1 = 0 picks ChanDatType.
            if (((PeriferalsClass.Channal_class)item.ItemObject).ParentPeriferal.Type == 79)//ПИД-регулятор
            {
                // On the PID peripheral, channels with Index 0, 1 and 2 get ChanDatTypePID, and
                // every later index gets ChanDatTypePIDcalc.
                if (((PeriferalsClass.Channal_class)item.ItemObject).Index < 3)
                {
                    ChanPropertiesPanel.GetItem(7).ItemObjectCollection = Constants_Enums.ChanDatTypePID;
                }
                else
                {
                    ChanPropertiesPanel.GetItem(7).ItemObjectCollection = Constants_Enums.ChanDatTypePIDcalc;
                }
            }
            else if ((((PeriferalsClass.Channal_class)item.ItemObject).ParentPeriferal.CnfgByte & 1) == 1)
            {
                ChanPropertiesPanel.GetItem(7).ItemObjectCollection = Constants_Enums.ChanDatType10B;
            }
            else
            {
                ChanPropertiesPanel.GetItem(7).ItemObjectCollection = Constants_Enums.ChanDatType;
            }
            
            // Row 8 (the scheme) follows the same pattern as row 7: its sub-panel is cleared, and
            // the PID peripheral type gets its own list of choices.
            ChanPropertiesPanel.GetItem(8).NextPanel = null;
            ChanPropertiesPanel.GetItem(8).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SSxema);
            ChanPropertiesPanel.GetItem(8).ItemObject = new Menu_SetListVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_Sxema);
            if (((PeriferalsClass.Channal_class)item.ItemObject).ParentPeriferal.Type == 79)//ПИД-регулятор
            {
                ChanPropertiesPanel.GetItem(8).ItemObjectCollection = Constants_Enums.ChanPIDSxema;
            }
            else
            {
                ChanPropertiesPanel.GetItem(8).ItemObjectCollection = Constants_Enums.ChanSxema;
            }
            ChanPropertiesPanel.GetItem(9).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SUsr);
            ChanPropertiesPanel.GetItem(9).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_Usr);
            ChanPropertiesPanel.GetItem(10).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SR0);
            ChanPropertiesPanel.GetItem(10).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_R0);
            ChanPropertiesPanel.GetItem(11).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SRprov);
            ChanPropertiesPanel.GetItem(11).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_Rprov);
            ChanPropertiesPanel.GetItem(12).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SDiapMax);
            ChanPropertiesPanel.GetItem(12).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_DiapMax);
            ChanPropertiesPanel.GetItem(13).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SDiapMin);
            ChanPropertiesPanel.GetItem(13).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_DiapMin);
            ChanPropertiesPanel.GetItem(14).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SCutHi);
            ChanPropertiesPanel.GetItem(14).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_CutHi);
            ChanPropertiesPanel.GetItem(15).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SCutLo);
            ChanPropertiesPanel.GetItem(15).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_CutLow);
            ChanPropertiesPanel.GetItem(16).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_Stypecomp);
            ChanPropertiesPanel.GetItem(17).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SPcomp0);
            ChanPropertiesPanel.GetItem(17).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_Pcomp0);
            
            ChanPropertiesPanel.GetItem(18).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SKvKor);
            ChanPropertiesPanel.GetItem(18).ItemObject = new Menu_SetListVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_KvKor);
            ChanPropertiesPanel.GetItem(18).ItemObjectCollection = Constants_Enums.YesNo;

            ChanPropertiesPanel.GetItem(19).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SLinKvKor);
            ChanPropertiesPanel.GetItem(19).ItemObject = new Menu_SetListVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_LinKvKor);
            ChanPropertiesPanel.GetItem(19).ItemObjectCollection = Constants_Enums.LnKvKor;

            ChanPropertiesPanel.GetItem(21).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SCorr0);
            ChanPropertiesPanel.GetItem(21).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_Corr0);
            ChanPropertiesPanel.GetItem(22).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SCorrDiap);
            ChanPropertiesPanel.GetItem(22).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_CorrDiap);

            ChanPropertiesPanel.GetItem(24).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SCorrEnable);
            ChanPropertiesPanel.GetItem(24).ItemObject = new Menu_SetListVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_CorrEnable);
            ChanPropertiesPanel.GetItem(24).ItemObjectCollection = Constants_Enums.YesNo;
            
            // Rows 27 and 28 hold the channel object itself rather than delegates, so that
            // handlers in panels opened below them can reach the channel through
            // ParentItem.ItemObject.
            ChanPropertiesPanel.GetItem(27).ItemObject = item.ItemObject;
            ChanPropertiesPanel.GetItem(28).ItemObject = item.ItemObject;

            return true;
        }
        /// <summary>
        /// Prepares the sub-panel for editing one value of the channel that
        /// item.ParentPanel.ParentItem holds. Row 0 of item.NextPanel is bound to that channel's
        /// getter and setter, and its upper limit is set by peripheral type. The cast assumes that
        /// parent item holds a Channal_class.
        /// </summary>
        private bool ExecuteRprovPanel(MenuItemClass item)
        {
            PeriferalsClass periferal = ((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).ParentPeriferal;

            item.NextPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Get_SRprov);
            item.NextPanel.GetItem(0).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Set_Rprov);
            // The upper limit for this value is 30 on the PID peripheral type and 200 on every
            // other type. The limit is set again on each open, because the same panel object
            // serves channels of both kinds.
            if (periferal.Type == 79)//ПИД-регулятор
            {
                item.NextPanel.GetItem(0).MaxVal = 30;
            }
            else
            {
                item.NextPanel.GetItem(0).MaxVal = 200;
            }
            return true;
        }

        /// <summary>
        /// Binds row 0 of the sub-panel to the Pcomp0 getter and setter of the channel one level
        /// up, the same way ExecuteRprovPanel does but with no limit.
        /// </summary>
        private bool ExecutePcomp0Panel(MenuItemClass item)
        {
            item.NextPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Get_SPcomp0);
            item.NextPanel.GetItem(0).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Set_Pcomp0);
            return true;
        }

        /// <summary>
        /// After the user confirms, starts the device's automatic routine for this channel and
        /// polls for up to ten seconds for the result, showing progress in InfoBox. The channel is
        /// taken two parent levels up, so this row must sit in a panel nested one level below the
        /// one ExecuteRprovPanel prepares. Marked unsafe because the one-byte command value is
        /// passed to SetParamToADC by pointer with length 1.
        /// </summary>
        private unsafe bool ExecuteAutoRprov(MenuItemClass item)
        {
            if (Message.ShowDialog(
                Constants_Enums.AutoRprovText, Constants_Enums.AutoRprovCaption, 0) == DialogResult.Yes)
            {
                // A cast failure here, or a null link in the parent chain, throws out of the
                // handler, since there is no try/catch.
                PeriferalsClass.Channal_class ch = (PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject;
                byte b = 1;
                // The channel address is "0" followed by the channel number, e.g. Number 3 gives
                // "03". A false return means the routine never started, which goes to the else
                // branch below.
                if (ch.ParentPeriferal.SetParamToADC("0" +ch.Number.ToString(), "010A", &b, 1))
                {
                    MainForm.MForm.InfoBox.Show(Constants_Enums.WarningCaption,
                        Constants_Enums.AutoRprovInfoText + "0");
                    MainForm.MForm.InfoBox.Refresh();
                    // res receives the status of each read and par its numeric value. errcounter
                    // counts polls that did not end the loop.
                    byte res = 0;
                    int errcounter = 0;
                    double par = 0;
                    // Up to ten polls, each after a one-second Thread.Sleep on the calling thread,
                    // so the UI is blocked apart from the explicit InfoBox refreshes.
                    for (int i = 0; i < 10; i++)
                    {
                        Thread.Sleep(1000);

                        // Builds a request such as ":5;37;03010A;" for peripheral address 5 and
                        // channel 3, then asks for the routine's status under the same parameter
                        // code that started it.
                        if (General_thread.ReadParameters(":" + ch.ParentPeriferal.Address.ToString()
                            + ";37;0" + ch.Number.ToString()+"010A;", ref res, ref par))
                        {
                            // Status 0xFF means the device reported failure. The loop stops at
                            // once, and errcounter stays below 10, so the error dialog after the
                            // loop is not shown again.
                            if (res == 0xFF)
                            {
                                MainForm.MForm.InfoBox.SetText(Constants_Enums.WarningCaption,
                                   Constants_Enums.AutoRprovInfoText + "--X--");
                                MainForm.MForm.InfoBox.Refresh();
                                Message.ShowDialog(Constants_Enums.AutoRprovErrText,
                                    Constants_Enums.WarningCaption, 1);
                                break;
                            }
                            else if (res == 0)
                            {
                                if (General_thread.ReadParameters(":" + ch.ParentPeriferal.Address.ToString()
                                + ";37;0" + ch.Number.ToString()+ "011F;", ref res, ref par))
                                {
                                    MainForm.MForm.InfoBox.SetText(Constants_Enums.WarningCaption,
                                        Constants_Enums.AutoRprovInfoText + par.ToString());
                                    MainForm.MForm.InfoBox.Refresh();
                                    ch.Set_Rprov(par.ToString());
                                    Message.ShowDialog(Constants_Enums.AutoRprovOkText + par.ToString(),
                                        Constants_Enums.WarningCaption, 1);
                                    break;
                                }
                            }
                        }
                        // Reached when a read fails, when the status is neither 0 nor 0xFF, or
                        // when the result read fails after status 0. The count is shown as
                        // progress in InfoBox.
                        errcounter++;
                        MainForm.MForm.InfoBox.SetText(Constants_Enums.WarningCaption,
                                        Constants_Enums.AutoRprovInfoText + errcounter.ToString());
                        MainForm.MForm.InfoBox.Refresh();
                    }
                    // errcounter reaches 10 only when all ten polls ran without a break, which
                    // means the routine timed out.
                    if (errcounter > 9)
                    {
                        Message.ShowDialog(Constants_Enums.AutoRprovErrText,
                                    Constants_Enums.WarningCaption, 1);                        
                    }
                    // The InfoBox is hidden and pending window messages are handled before the
                    // parent panel closes, so the screen is repainted in a consistent order.
                    MainForm.MForm.InfoBox.Hide();
                    Application.DoEvents();
                    item.ParentPanel.Hide();
                }
                else
                {
                    Message.ShowDialog(Constants_Enums.AutoRprovErrText, Constants_Enums.WarningCaption, 1);
                }             
                
            }
            // Runs whether or not the user confirmed, and repaints the part of the grandparent
            // panel that the Message dialog covered.
            item.ParentPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return true;
        }

        /// <summary>
        /// Same flow as ExecuteAutoRprov, with different parameter codes and messages. On success
        /// the result is assigned straight to ch.Pcomp0 as a double rather than passed through a
        /// string setter. The progress text in InfoBox reuses AutoRprovInfoText.
        /// </summary>
        private unsafe bool ExecuteAutoPcomp0(MenuItemClass item)
        {
            if (Message.ShowDialog(
                Constants_Enums.AutoPcomp0Text, Constants_Enums.AutoPcomp0Caption, 0) == DialogResult.Yes)
            {
                PeriferalsClass.Channal_class ch = (PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject;
                byte b = 1;
                if (ch.ParentPeriferal.SetParamToADC("0" + ch.Number.ToString(), "010B", &b, 1))
                {
                    MainForm.MForm.InfoBox.Show(Constants_Enums.WarningCaption,
                        Constants_Enums.AutoRprovInfoText + "0");
                    MainForm.MForm.InfoBox.Refresh();
                    byte res = 0;
                    int errcounter = 0;
                    double par = 0;
                    for (int i = 0; i < 10; i++)
                    {
                        Thread.Sleep(1000);

                        if (General_thread.ReadParameters(":" + ch.ParentPeriferal.Address.ToString()
                            + ";37;0" + ch.Number.ToString() + "010B;", ref res, ref par))
                        {
                            // Status 0xFF stops polling with PCompCalErrText. Status 0 leads to a
                            // read of the result parameter, and any other outcome counts toward
                            // the ten tries.
                            if (res == 0xFF)
                            {
                                MainForm.MForm.InfoBox.SetText(Constants_Enums.WarningCaption,
                                   Constants_Enums.AutoRprovInfoText + "--X--");
                                MainForm.MForm.InfoBox.Refresh();
                                Message.ShowDialog(Constants_Enums.PCompCalErrText,
                                    Constants_Enums.WarningCaption, 1);
                                break;
                            }
                            else if (res == 0)
                            {
                                if (General_thread.ReadParameters(":" + ch.ParentPeriferal.Address.ToString()
                                + ";37;0" + ch.Number.ToString() + "0120;", ref res, ref par))
                                {
                                    MainForm.MForm.InfoBox.SetText(Constants_Enums.WarningCaption,
                                        Constants_Enums.AutoRprovInfoText + par.ToString());
                                    MainForm.MForm.InfoBox.Refresh();
                                    ch.Pcomp0 = par;
                                    Message.ShowDialog(Constants_Enums.PCompCalOkText + par.ToString(),
                                        Constants_Enums.WarningCaption, 1);
                                    break;
                                }
                            }
                        }
                        errcounter++;
                        MainForm.MForm.InfoBox.SetText(Constants_Enums.WarningCaption,
                                        Constants_Enums.AutoRprovInfoText + errcounter.ToString());
                        MainForm.MForm.InfoBox.Refresh();
                    }
                    if (errcounter > 9)
                    {
                        Message.ShowDialog(Constants_Enums.PCompCalErrText,
                                    Constants_Enums.WarningCaption, 1);
                    }
                    MainForm.MForm.InfoBox.Hide();
                    Application.DoEvents();
                    item.ParentPanel.Hide();
                }
                else
                {
                    // Shown only when SetParamToADC reports that the routine could not be started.
                    Message.ShowDialog(Constants_Enums.PCompSetErrText, Constants_Enums.WarningCaption, 1);
                }
                
            }
            item.ParentPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return true;
        }

        /// <summary>
        /// Binds rows 0 and 1 of the sub-panel to the upper and lower correction points of the
        /// channel one level up.
        /// </summary>
        private bool ExecuteCorrPanel(MenuItemClass item)
        {

            item.NextPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Get_SCorrPointMax);
            item.NextPanel.GetItem(0).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Set_CorrPointMax);
            item.NextPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Get_SCorrPointMin);
            item.NextPanel.GetItem(1).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Set_CorrPointMin);
            return true;
        }

        /// <summary>
        /// Asks two questions, sends the chosen category to the device, and on success reads two
        /// values back into Corr0 and CorrDiap. Unlike the other automatic routines there is no
        /// polling loop, only a single one-second pause between the two reads.
        /// </summary>
        private unsafe bool ExecuteAutoCorr(MenuItemClass item)
        {
            // The category defaults to 1, and answering Yes to the first question changes it to 0.
            // The first question is asked even if the user then declines the second.
            byte corrcategory = 1;
            bool setresult = false;
            PeriferalsClass.Channal_class ch = (PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject;

            if (Message.ShowDialog(Constants_Enums.AutoCorrText1, Constants_Enums.AutoCorrCaption, 0) == DialogResult.Yes)
            {
                corrcategory = 0;
            }

            if (Message.ShowDialog(
                Constants_Enums.AutoCorrText, Constants_Enums.AutoCorrCaption, 0) == DialogResult.Yes)
            {
                setresult = false;
                // The category byte is passed by pointer with length 1. setresult records only
                // whether this call succeeded.
                if (ch.ParentPeriferal.SetParamToADC("0"+ch.Number.ToString(), "011D", &corrcategory, 1))
                {
                    setresult = true;
                }
                if (!setresult)
                {
                    Message.ShowDialog(Constants_Enums.CorrSetErrText,
                        Constants_Enums.WarningCaption, 1);
                }
                else
                {
                    byte res = 0;
                    double par = 0;
                    double par1 = 0;
                    // If either read returns false, neither Corr0 nor CorrDiap is changed and no
                    // message is shown.
                    if (General_thread.ReadParameters(":" + ch.ParentPeriferal.Address.ToString()
                        + ";37;0" + ch.Number.ToString()+ "0114;", ref res, ref par))
                    {
                        // The second read is made only after a one-second pause that follows a
                        // successful first read.
                        System.Threading.Thread.Sleep(1000);
                        if (General_thread.ReadParameters(":" + ch.ParentPeriferal.Address.ToString()
                            + ";37;0" + ch.Number.ToString()+ "011A;", ref res,
                            ref par1))
                        {

                            ((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject).Corr0 = par;
                            ((PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject).CorrDiap = par1;
                            Message.ShowDialog(Constants_Enums.CorrSetText,
                                        Constants_Enums.WarningCaption, 1);
                        }

                    }
                }
            }
            // Repaints the area of the immediate parent panel that the dialogs covered. This runs
            // on every path, including when the user declined.
            item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
            return true;
        }

        /// <summary>
        /// Copies settings from the channel selected in ChanListPanel onto the channel held by the
        /// chosen row, after the user confirms. Any exception, such as a null selection or a failed
        /// cast, makes the method return false, and no message is shown. Declining still returns
        /// true after the repaint.
        /// </summary>
        private bool CopyChData(MenuItemClass item)
        {
            try
            {
                if (Message.ShowDialog(
                    Constants_Enums.CopyChDataStrText, Constants_Enums.CopyChDataStrCaption, 0) == DialogResult.Yes)
                {
                    PeriferalsClass.Channal_class chl = (PeriferalsClass.Channal_class)ChanListPanel.SelectedItem.ItemObject;
                    PeriferalsClass.Channal_class chr = (PeriferalsClass.Channal_class)item.ItemObject;
                    chl.CopyTo(chr);
                }
                item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Binds rows 0 to 5 of item.NextPanel to the Modbus settings of the channel in
        /// item.ItemObject. Rows 0, 1 and 3 choose from fixed lists, and rows 2 and 5 are typed
        /// values.
        /// </summary>
        private bool ExecuteChModbus(MenuItemClass item)
        {
            item.NextPanel.GetItem(0).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_sMdCmd);
            item.NextPanel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_MdCmd);
            item.NextPanel.GetItem(0).ItemObjectCollection = Constants_Enums.ChanMdCmd;

            item.NextPanel.GetItem(1).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_sMdAdrTyp);
            item.NextPanel.GetItem(1).ItemObject = new Menu_SetListVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_MdAdrTyp);
            item.NextPanel.GetItem(1).ItemObjectCollection = Constants_Enums.ChanMdAddrType;

            item.NextPanel.GetItem(2).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SMdAddr);
            item.NextPanel.GetItem(2).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_MdAddr);

            item.NextPanel.GetItem(3).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_sMdParTyp);
            item.NextPanel.GetItem(3).ItemObject = new Menu_SetListVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_MdParTyp);
            item.NextPanel.GetItem(3).ItemObjectCollection = Constants_Enums.ChanMdParType;

            // Row 4 gets a list setter but no ItemObjectCollection here, so it keeps whatever
            // collection the panel already had.
            item.NextPanel.GetItem(4).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_sMdBytePos);
            item.NextPanel.GetItem(4).ItemObject = new Menu_SetListVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_MdBytePos);
            item.NextPanel.GetItem(5).GetValStr = new Menu_GetStrVal_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Get_SMdBitPos);
            item.NextPanel.GetItem(5).ItemObject = new SELVETIX.Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((PeriferalsClass.Channal_class)item.ItemObject).Set_MdBitPos);
            return true;
        }

        /// <summary>
        /// Refills the copy-target list before it is drawn, with every other channel that has the
        /// same Type as the channel selected in ChanListPanel and whose peripheral has the same
        /// Type as its peripheral. Any exception is swallowed, which leaves the list partly filled.
        /// </summary>
        private void BeforeRedrawCopyChListPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            int i;
            MenuItemClass _menuitem;
            int ind=0;
            try
            {
                PeriferalsClass.Channal_class ch = (PeriferalsClass.Channal_class)ChanListPanel.SelectedItem.ItemObject;

                // Clears and hides every row except the last one, e.g. with 6 rows only indices 0
                // to 4 are reset, so the final row keeps its own meaning. This matters because the
                // loop below can fill rows up to the last index.
                for (i = 0; i < (panel.ItemsCount - 1); i++)
                {
                    panel.GetItem(i).Visible = false;
                    panel.GetItem(i).ItemObject = null;
                }


                // The peripheral list and then each channel list are locked through their SyncRoot
                // while enumerating, so other threads that lock the same roots cannot change them
                // mid-walk.
                lock (Device.Periferals.SyncRoot)
                {
                    foreach (PeriferalsClass p in Device.Periferals)
                    {
                        lock (p.Channal.SyncRoot)
                        {
                            foreach (PeriferalsClass.Channal_class c in p.Channal)
                            {
                                // The reference check leaves out the source channel, so a channel
                                // is never offered as a copy target for itself.
                                if ((c != ch) && (c.Type == ch.Type)
                                    && (p.Type == ch.ParentPeriferal.Type))
                                {
                                    _menuitem = panel.GetItem(ind);
                                    // GetItem returns null once ind passes the last row. The break
                                    // leaves only the channel loop, so each later peripheral stops
                                    // at its first match as well.
                                    if (_menuitem == null)
                                    {
                                        break;
                                    }
                                    // The row label is shown as "peripheral name / channel name",
                                    // and ind moves to the next row only when a match is placed.
                                    _menuitem.Name = p.Name + " / " + c.Name;
                                    _menuitem.ItemObject = c;
                                    if (c != null)
                                    {
                                        _menuitem.Visible = true;
                                    }
                                    ind++;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return;
        }

        /// <summary>
        /// Before drawing, points the properties panel at the peripheral selected in PerifListPanel
        /// and titles it with that peripheral's name.
        /// </summary>
        private void BeforeRedrawPerifPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
        {
            panel.ParentItem = PerifListPanel.SelectedItem;
            panel.Name = "Устройство: " + panel.ParentItem.Name;
            // Peripheral Type 0x00 activates row 2 and shows rows 4 to 6, and every other type
            // disables row 2 and hides those rows. The as cast yields null, and so a
            // NullReferenceException, if the selected row does not hold a PeriferalsClass.
            if ((panel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass).Type == 0x00)
            {
                panel.GetItem(2).Active = true;
                panel.GetItem(4).Visible = true;
                panel.GetItem(5).Visible = true;
                panel.GetItem(6).Visible = true;
            }
            else
            {
                panel.GetItem(2).Active = false;
                panel.GetItem(4).Visible = false;
                panel.GetItem(5).Visible = false;
                panel.GetItem(6).Visible = false;
            }
        }

        /// <summary>
        /// When the properties panel closes with changes, saves the peripheral's settings by
        /// calling SaveSettings(false). It does nothing when Changed is false.
        /// </summary>
        private void OnExitPerifPropertiesPanel()
        {
            if (this.PerifPropertiesPanel.Changed)
            {
                SELVETIX.Variables.PeriferalsClass itemObject = this.PerifPropertiesPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass;

                if (!itemObject.SaveSettings(false))
                {
                    // On a failed save the user is warned, and the list panel under the dialog is
                    // repainted. The edited values stay on the object, because nothing here
                    // reverts them.
                    Message.ShowDialog(Constants_Enums.SaveSettingsErrText, Constants_Enums.WarningCaption, 1);

                    PerifPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                }
            }
        }
    }
}
