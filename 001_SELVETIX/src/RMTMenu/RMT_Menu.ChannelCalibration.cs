/*
 * Handlers for the channel and peripheral settings menus. ExecuteChannal binds getter and setter
 * delegates of the chosen channel object to fixed item positions of ChanPropertiesPanel. The
 * subpanel handlers below find the same channel by walking up ParentPanel and ParentItem links.
 * The auto-calibration handlers first write a one-byte command to the device with SetParamToADC,
 * then poll ReadParameters once a second up to ten times, and store the result back into the
 * channel. The remaining handlers fill the copy-target list with compatible channels, adjust the
 * peripheral panel by device type, and save peripheral settings on exit when the panel reports
 * changes.
 */
using System;

namespace RMTMenu
{
	public partial class RMT_Menu
	{
		#region Обработчик нажатия "Параметры канала"

		/// <summary>
		/// Rebinds the shared ChanPropertiesPanel to the channel held in item.ItemObject each time
		/// a channel is opened. Each item gets a GetValStr delegate for display and, where the
		/// value is editable, an ItemObject delegate that the keyboard or list editor calls with
		/// the new value. The delegates capture this channel instance, so edits made later go to
		/// it. Item positions are fixed: items not assigned here (3, 6, 20, 23, 25, 26) keep their
		/// existing state, and items 1, 2, 4, 5 and 16 get only a getter, so they display without a
		/// setter bound here.
		/// </summary>
		private bool ExecuteChannal(MenuVALMETRA.MenuItemClass item)
		{
			ChanPropertiesPanel.GetItem(0).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_Name);
			// The name setter is SetChName on this menu class, not a method of the channel, unlike
			// every other setter bound here.
			ChanPropertiesPanel.GetItem(0).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(SetChName);

			ChanPropertiesPanel.GetItem(1).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_Number);

			ChanPropertiesPanel.GetItem(2).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_sType);

			ChanPropertiesPanel.GetItem(4).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Val);
			ChanPropertiesPanel.GetItem(5).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SLineState);

			// Item 7 is cleared of any next panel before the list setter and choice collection are
			// attached, and item 8 is treated the same way.
			ChanPropertiesPanel.GetItem(7).NextPanel=null;
			ChanPropertiesPanel.GetItem(7).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_Stypedat);
			ChanPropertiesPanel.GetItem(7).ItemObject=new MenuVALMETRA.Menu_SetListVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_typedat);

			// The data-type choices depend on the parent peripheral. For Type 79, channels with
			// Index 0 to 2 get ChanDatTypePID and the rest get ChanDatTypePIDcalc. Otherwise bit 0
			// of CnfgByte selects the list, so a CnfgByte of 0x05 gives 5 & 1 = 1 and picks
			// ChanDatType10B, while 0x04 picks ChanDatType.
			if(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).ParentPeriferal.Type==79)

			{	if( ((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Index <3)
					ChanPropertiesPanel.GetItem(7).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.ChanDatTypePID;
				else
					ChanPropertiesPanel.GetItem(7).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.ChanDatTypePIDcalc;
			}
			else
			{
				if((((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).ParentPeriferal.CnfgByte &
					1)==1)
					ChanPropertiesPanel.GetItem(7).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.ChanDatType10B;
				else
					ChanPropertiesPanel.GetItem(7).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.ChanDatType;

			}



			ChanPropertiesPanel.GetItem(8).NextPanel=null;
			ChanPropertiesPanel.GetItem(8).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SSxema);
			ChanPropertiesPanel.GetItem(8).ItemObject=new MenuVALMETRA.Menu_SetListVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_Sxema);
			// The wiring-scheme choices for item 8 also depend on the peripheral: ChanPIDSxema for
			// Type 79, ChanSxema for any other type.
			if(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).ParentPeriferal.Type==79)

			{
				ChanPropertiesPanel.GetItem(8).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.ChanPIDSxema;
			}
			else
			{
				ChanPropertiesPanel.GetItem(8).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.ChanSxema;
			}
			ChanPropertiesPanel.GetItem(9).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SUsr);
			ChanPropertiesPanel.GetItem(9).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_Usr);

			ChanPropertiesPanel.GetItem(10).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SR0);
			ChanPropertiesPanel.GetItem(10).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_R0);

			ChanPropertiesPanel.GetItem(11).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SRprov);
			ChanPropertiesPanel.GetItem(11).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_Rprov);

			ChanPropertiesPanel.GetItem(12).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SDiapMax);
			ChanPropertiesPanel.GetItem(12).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_DiapMax);

			ChanPropertiesPanel.GetItem(13).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SDiapMin);
			ChanPropertiesPanel.GetItem(13).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_DiapMin);

			ChanPropertiesPanel.GetItem(14).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SCutHi);
			ChanPropertiesPanel.GetItem(14).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_CutHi);

			ChanPropertiesPanel.GetItem(15).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SCutLo);
			ChanPropertiesPanel.GetItem(15).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_CutLow);

			ChanPropertiesPanel.GetItem(16).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_Stypecomp);

			ChanPropertiesPanel.GetItem(17).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SPcomp0);
			ChanPropertiesPanel.GetItem(17).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_Pcomp0);

			ChanPropertiesPanel.GetItem(18).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SKvKor);
			// Items 18, 19 and 24 are list editors, so a setter of the list-handler type is paired
			// with the collection of choices it picks from.
			ChanPropertiesPanel.GetItem(18).ItemObject=new MenuVALMETRA.Menu_SetListVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_KvKor);
			((MenuVALMETRA.MenuItemClass)ChanPropertiesPanel.GetItem(18)).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.YesNo;

			ChanPropertiesPanel.GetItem(19).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SLinKvKor);
			ChanPropertiesPanel.GetItem(19).ItemObject=new MenuVALMETRA.Menu_SetListVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_LinKvKor);
			((MenuVALMETRA.MenuItemClass)ChanPropertiesPanel.GetItem(19)).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.LnKvKor;

			ChanPropertiesPanel.GetItem(21).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SCorr0);
			ChanPropertiesPanel.GetItem(21).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_Corr0);
			ChanPropertiesPanel.GetItem(22).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SCorrDiap);
			ChanPropertiesPanel.GetItem(22).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_CorrDiap);

			ChanPropertiesPanel.GetItem(24).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SCorrEnable);
			ChanPropertiesPanel.GetItem(24).ItemObject=new MenuVALMETRA.Menu_SetListVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_CorrEnable);
			((MenuVALMETRA.MenuItemClass)ChanPropertiesPanel.GetItem(24)).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.YesNo;

			// Items 27 and 28 receive the channel object itself rather than a delegate. A handler
			// attached to them that casts item.ItemObject to a channel, as ExecuteChModbus does,
			// gets this same channel.
			ChanPropertiesPanel.GetItem(27).ItemObject=item.ItemObject;
			ChanPropertiesPanel.GetItem(28).ItemObject=item.ItemObject;

			return true; 

		}
		#endregion		
		#region Обработчик нажатия на подпанель "Aутокалибровка Rпров"
		/// <summary>
		/// Runs when the wire-resistance subpanel is opened. The channel is the ItemObject of the
		/// item that owns this item's panel. Item 0 of the next panel is rebound on every entry, so
		/// it always refers to the channel now open.
		/// </summary>
		private bool ExecuteRprovPanel(MenuVALMETRA.MenuItemClass item)
		{
			SELVETIX.Variables.PeriferalsClass Periferal=((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).ParentPeriferal;
			item.NextPanel.GetItem(0).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Get_SRprov);
			item.NextPanel.GetItem(0).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Set_Rprov);
			// The upper limit of the entered value depends on the peripheral: 30 for Type 79 and
			// 200 for any other type.
			if(Periferal.Type==79)
				((MenuVALMETRA.MenuItemClass)item.NextPanel.GetItem(0)).MaxVal=30;
			else
				((MenuVALMETRA.MenuItemClass)item.NextPanel.GetItem(0)).MaxVal=200;

			return true;
		}

		#endregion
		#region Обработчик нажатия на подпанель "Паспортизация датчика"
		/// <summary>
		/// Binds item 0 of the next panel to the channel's Pcomp0 value, using the same parent-item
		/// lookup as ExecuteRprovPanel.
		/// </summary>
		private bool ExecutePcomp0Panel(MenuVALMETRA.MenuItemClass item)
		{
			item.NextPanel.GetItem(0).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Get_SPcomp0);
			item.NextPanel.GetItem(0).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Set_Pcomp0);

			return true;
		}

		#endregion
		#region Обработчик кнопки "Autocalibr" подпанели "Autocalibr Rpov"
		/// <summary>
		/// Does nothing unless the user answers Yes. The channel is found two panel levels up: this
		/// item's panel belongs to the Rprov subpanel item, and that item's panel belongs to the
		/// channel item. The handler therefore only works when opened below a channel item.
		/// </summary>
		private bool ExecuteAutoRprov(MenuVALMETRA.MenuItemClass item)
		{
			if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.AutoRprovText, SELVETIX.Variables.Constants_Enums.AutoRprovCaption, 0)==System.Windows.Forms.DialogResult.Yes)
			{
				SELVETIX.Variables.PeriferalsClass.Channal_class Channal=(SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject;
				// Cmd is a local byte, so its address can be passed without fixed, but taking it
				// still needs an unsafe block. The channel string is "0" followed by the number,
				// so channel 3 gives "03".
				unsafe
				{
					byte Cmd=1;
					// If the command is not accepted, the handler skips polling and shows only the
					// error dialog.
					if(Channal.ParentPeriferal.SetParamToADC("0"+Channal.Number.ToString(),"010A",&Cmd,1)==true)
					{
						SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.AutoRprovInfoText+"0");
						SELVETIX.MainForm.MForm.InfoBox.Refresh();
						byte Err=0;

						// Count is the number of polls that did not end the loop. It is shown in
						// the info box as progress, and after the loop it tells whether all ten
						// polls ran out.
						byte Count=0;
						double Val=0;
						// Polls at most ten times with a one-second pause before each read, so the
						// wait lasts about ten seconds at most. Status is read from the same
						// parameter code that was written.
						for(int i=0;i<10;i++)
						{
							System.Threading.Thread.Sleep(1000);
							// The request string joins the address, 37, the channel string and the
							// code. Address 5 and channel 3 give ":5;37;03010A;". Err and Val are
							// filled by reference.
							if(SELVETIX.Threads.General_thread.ReadParameters(":"+Channal.ParentPeriferal.Address+";37;0"+
								Channal.Number.ToString()+"010A;",
								ref Err, 
								ref Val
								)==true)
							{
								// An Err of 255 ends the wait at once with the error dialog. An
								// Err of 0 makes the handler read the result from a second
								// parameter code. Any other Err value, or a failed read, falls
								// through to the next poll.
								if(Err==255)
								{
									SELVETIX.MainForm.MForm.InfoBox.SetText(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.AutoRprovInfoText+"--X--");
									SELVETIX.MainForm.MForm.InfoBox.Refresh();
									Message.ShowDialog(SELVETIX.Variables.Constants_Enums.AutoRprovErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
									break;
								}
								else if(Err==0)
								{
									// Err and Val are reused for the result read. If this read
									// fails, the loop does not break and polling continues.
									if(SELVETIX.Threads.General_thread.ReadParameters(":"+Channal.ParentPeriferal.Address+";37;0"+
										Channal.Number.ToString()+"011F;",
										ref Err, 
										ref Val
										)==true)
									{
										SELVETIX.MainForm.MForm.InfoBox.SetText(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.AutoRprovInfoText+Val.ToString());
										SELVETIX.MainForm.MForm.InfoBox.Refresh();
										// The measured value is stored through the same string
										// setter the on-screen keyboard uses, so it passes through
										// whatever handling Set_Rprov applies to typed input.
										Channal.Set_Rprov(Val.ToString());
										Message.ShowDialog(SELVETIX.Variables.Constants_Enums.AutoRprovOkText+Val.ToString(), SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
										break;
									}

								}
							}
							// Count is not incremented on either break, so a success on the third
							// poll leaves Count at 2.
							Count++;

							SELVETIX.MainForm.MForm.InfoBox.SetText(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.AutoRprovInfoText+Count.ToString());
							SELVETIX.MainForm.MForm.InfoBox.Refresh();
						}
						// Count reaches 10 only when every poll ran without a break, so this error
						// dialog covers a timeout and is not shown a second time after an Err of
						// 255.
						if(Count>9)
						{
							Message.ShowDialog(SELVETIX.Variables.Constants_Enums.AutoRprovErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
						}

						SELVETIX.MainForm.MForm.InfoBox.Hide();
						// DoEvents lets pending paint messages run after the info box hides and
						// before the subpanel is hidden.
						System.Windows.Forms.Application.DoEvents();
						item.ParentPanel.Hide();
					}
					else
					{
						Message.ShowDialog(SELVETIX.Variables.Constants_Enums.AutoRprovErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
					}

				}
			}
			// Repaints the part of the channel panel that the message box covered. This runs on
			// every path, including when the user answers No.
			item.ParentPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			return true;
		}


		#endregion
		#region Обработчик кнопки "Autocalibr" подпанели "Autocalibr Pcomp0"
		/// <summary>
		/// Follows the same confirm, command, poll and read sequence as ExecuteAutoRprov, but uses
		/// codes 010B for the command and status and 0120 for the result. The progress box reuses
		/// the AutoRprovInfoText prefix.
		/// </summary>
		private bool ExecuteAutoPcomp0(MenuVALMETRA.MenuItemClass item)
		{
			if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.AutoPcomp0Text, SELVETIX.Variables.Constants_Enums.AutoPcomp0Caption, 0)==System.Windows.Forms.DialogResult.Yes)
			{
				SELVETIX.Variables.PeriferalsClass.Channal_class Channal=(SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject;
				unsafe
				{
					byte Cmd=1;
					if(Channal.ParentPeriferal.SetParamToADC("0"+Channal.Number.ToString(),"010B",&Cmd,1)==true)
					{
						SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.AutoRprovInfoText+"0");
						SELVETIX.MainForm.MForm.InfoBox.Refresh();
						byte Err=0;

						byte Count=0;
						double Val=0;
						for(int i=0;i<10;i++)
						{
							System.Threading.Thread.Sleep(1000);
							if(SELVETIX.Threads.General_thread.ReadParameters(":"+Channal.ParentPeriferal.Address+";37;0"+
								Channal.Number.ToString()+"010B;",
								ref Err, 
								ref Val
								)==true)
							{
								if(Err==255)
								{
									SELVETIX.MainForm.MForm.InfoBox.SetText(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.AutoRprovInfoText+"--X--");
									SELVETIX.MainForm.MForm.InfoBox.Refresh();
									Message.ShowDialog(SELVETIX.Variables.Constants_Enums.PCompCalErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
									break;
								}
								else if(Err==0)
								{
									if(SELVETIX.Threads.General_thread.ReadParameters(":"+Channal.ParentPeriferal.Address+";37;0"+
										Channal.Number.ToString()+"0120;",
										ref Err, 
										ref Val
										)==true)
									{
										SELVETIX.MainForm.MForm.InfoBox.SetText(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.AutoRprovInfoText+Val.ToString());
										SELVETIX.MainForm.MForm.InfoBox.Refresh();
										// Unlike the Rprov handler, the result is assigned
										// straight to the Pcomp0 property instead of going through
										// a string setter.
										Channal.Pcomp0=Val;
										Message.ShowDialog(SELVETIX.Variables.Constants_Enums.PCompCalOkText+Val.ToString(), SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
										break;
									}
								}
							}
							Count++;

							SELVETIX.MainForm.MForm.InfoBox.SetText(SELVETIX.Variables.Constants_Enums.WarningCaption, SELVETIX.Variables.Constants_Enums.AutoRprovInfoText+Count.ToString());
							SELVETIX.MainForm.MForm.InfoBox.Refresh();
						}
						if(Count>9)
						{
							Message.ShowDialog(SELVETIX.Variables.Constants_Enums.PCompCalErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
						}

						SELVETIX.MainForm.MForm.InfoBox.Hide();
						System.Windows.Forms.Application.DoEvents();
						item.ParentPanel.Hide();
					}
					else
					{
						// A rejected start command shows PCompSetErrText, which differs from the
						// timeout and Err 255 message, PCompCalErrText.
						Message.ShowDialog(SELVETIX.Variables.Constants_Enums.PCompSetErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
					}

				}
			}
			item.ParentPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			return true;
		}


		#endregion 
		#region Обработчик ккода параметров коррекции
		/// <summary>
		/// Обработчик нажатия на подпанель "Corr"
		/// </summary>
		/// <param name="item">Пункт меню</param>
		/// <returns></returns>
		private bool ExecuteCorrPanel(MenuVALMETRA.MenuItemClass item)
		{
			// Binds the two correction points of the channel that owns this item's panel to items
			// 0 and 1 of the next panel.
			item.NextPanel.GetItem(0).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Get_SCorrPointMax);
			item.NextPanel.GetItem(0).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Set_CorrPointMax);

			item.NextPanel.GetItem(1).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Get_SCorrPointMin);
			item.NextPanel.GetItem(1).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ItemObject).Set_CorrPointMin);
			return true;
		}
		/// <summary>
		/// Asks two questions. The first only chooses the correction type, 0 on Yes and 1 by
		/// default. The second decides whether anything is sent at all. The channel is looked up
		/// two panel levels up, as in the other auto-calibration handlers.
		/// </summary>
		private bool ExecuteAutoCorr(MenuVALMETRA.MenuItemClass item)
		{
			byte CorrType=1;
			bool OK_flag=false;

			SELVETIX.Variables.PeriferalsClass.Channal_class Channal=(SELVETIX.Variables.PeriferalsClass.Channal_class)item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject;
			if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.AutoCorrText1, SELVETIX.Variables.Constants_Enums.AutoCorrCaption ,0)==System.Windows.Forms.DialogResult.Yes)
			{
				CorrType=0;
			}

			if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.AutoCorrText, SELVETIX.Variables.Constants_Enums.AutoCorrCaption ,0)==System.Windows.Forms.DialogResult.Yes)
			{
				OK_flag=false;
				unsafe
				{
					// CorrType is passed by address as the one-byte value for code 011D, so its
					// value after the first dialog is what the device receives.
					if(Channal.ParentPeriferal.SetParamToADC("0"+Channal.Number.ToString(),"011D",&CorrType,1)==true)
					{
						OK_flag=true;
					}
				}
				if (OK_flag==false)
				{
					Message.ShowDialog(SELVETIX.Variables.Constants_Enums.CorrSetErrText, SELVETIX.Variables.Constants_Enums.WarningCaption ,1);
				}
				else
				{
					byte Err=0;
					double Val=0;
					double Val1=0;
					// The offset is read from 0114. After a one-second pause the range is read
					// from 011A. The channel is updated only when both reads return true, and Err
					// is not examined here.
					if(SELVETIX.Threads.General_thread.ReadParameters(":"+Channal.ParentPeriferal.Address+";37;0"+
						Channal.Number.ToString()+"0114;",
						ref Err, 
						ref Val
						)==true)
					{
						System.Threading.Thread.Sleep(1000);
						if(SELVETIX.Threads.General_thread.ReadParameters(":"+Channal.ParentPeriferal.Address+";37;0"+
							Channal.Number.ToString()+"011A;",
							ref Err, 
							ref Val1
							)==true)
						{
							Channal.Corr0=Val;
							Channal.CorrDiap=Val1;
							Message.ShowDialog(SELVETIX.Variables.Constants_Enums.CorrSetText, SELVETIX.Variables.Constants_Enums.WarningCaption ,1);
						}
					}
				}
			}
			// This handler repaints its own panel. The auto-calibration handlers above repaint the
			// panel two levels up.
			item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			return true;
		}
		#endregion
		
		#region Обработчик копирования параметров одного канала в другой
		/// <summary>
		/// Copies settings from the channel selected in ChanListPanel into the channel held by the
		/// pressed item. BeforeRedrawCopyChListPanel puts that destination channel there. Any
		/// exception, including a failed cast when the item holds no channel, makes the handler
		/// return false. Otherwise it returns true, also when the user answers No.
		/// </summary>
		private bool CopyChData(MenuVALMETRA.MenuItemClass item)
		{
			SELVETIX.Variables.PeriferalsClass.Channal_class SrcCh;
			SELVETIX.Variables.PeriferalsClass.Channal_class DstCh;
			try
			{
				if (Message.ShowDialog(SELVETIX.Variables.Constants_Enums.CopyChDataStrText, SELVETIX.Variables.Constants_Enums.CopyChDataStrCaption, 0)==System.Windows.Forms.DialogResult.Yes)
				{
					SrcCh=(SELVETIX.Variables.PeriferalsClass.Channal_class)ChanListPanel.SelectedItem.ItemObject;
					DstCh=(SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject;
					// Direction matters: the source is the list selection and the destination is
					// this item, so the pressed target's settings are overwritten.
					SrcCh.CopyTo(DstCh);

				}
				item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			}
			catch
			{
				return false;
			}
			return true;
		}

		#endregion

		#region Обработчик нажатия на подпанель "Modbus"
		private bool ExecuteChModbus(MenuVALMETRA.MenuItemClass item)
		{
			item.NextPanel.GetItem(0).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_sMdCmd);
			item.NextPanel.GetItem(0).ItemObject=new MenuVALMETRA.Menu_SetListVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_MdCmd);
			((MenuVALMETRA.MenuItemClass)item.NextPanel.GetItem(0)).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.ChanMdCmd;

			item.NextPanel.GetItem(1).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_sMdAdrTyp);
			item.NextPanel.GetItem(1).ItemObject=new MenuVALMETRA.Menu_SetListVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_MdAdrTyp);
			((MenuVALMETRA.MenuItemClass)item.NextPanel.GetItem(1)).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.ChanMdAddrType;

			item.NextPanel.GetItem(2).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SMdAddr);
			item.NextPanel.GetItem(2).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_MdAddr);

			item.NextPanel.GetItem(3).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_sMdParTyp);
			item.NextPanel.GetItem(3).ItemObject=new MenuVALMETRA.Menu_SetListVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_MdParTyp);
			((MenuVALMETRA.MenuItemClass)item.NextPanel.GetItem(3)).ItemObjectCollection=SELVETIX.Variables.Constants_Enums.ChanMdParType;

			item.NextPanel.GetItem(4).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_sMdBytePos);
			item.NextPanel.GetItem(4).ItemObject=new MenuVALMETRA.Menu_SetListVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_MdBytePos);

			item.NextPanel.GetItem(5).GetValStr=new MenuVALMETRA.Menu_GetStrVal_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Get_SMdBitPos);
			item.NextPanel.GetItem(5).ItemObject=new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(((SELVETIX.Variables.PeriferalsClass.Channal_class)item.ItemObject).Set_MdBitPos);

			return true; 

		}
		#endregion		

		#region Обработчик переключения панели не существующих каналов 
		/// <summary>
		/// Rebuilds the copy-target list before it is drawn. Any exception, such as no channel
		/// being selected in ChanListPanel, is swallowed and leaves the list partly built.
		/// </summary>
		void BeforeRedrawCopyChListPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			int i=0;
			try
			{
				SELVETIX.Variables.PeriferalsClass.Channal_class SrcChannal=(SELVETIX.Variables.PeriferalsClass.Channal_class)ChanListPanel.SelectedItem.ItemObject;

				// Hides and clears every item except the one at index ItemsCount-1, which this
				// loop leaves as it is.
				for(i=0;i<panel.ItemsCount-1;i++)
				{
					panel.GetItem(i).Visible=false;
					panel.GetItem(i).ItemObject=null;
				}
				MenuVALMETRA.MenuItemClass mi;
				i=0;
				// Both the peripheral collection and each channel collection are locked while they
				// are enumerated, so other code that locks the same SyncRoot objects cannot change
				// them during the scan.
				lock(Device.Periferals.SyncRoot)
				{
					foreach(SELVETIX.Variables.PeriferalsClass Periferal in Device.Periferals)
					{
						lock(Periferal.Channal.SyncRoot)
						{
							foreach(SELVETIX.Variables.PeriferalsClass.Channal_class Channal in Periferal.Channal)
							{
								// A channel qualifies when it is not the source instance (compared
								// by reference), has the same channel Type, and belongs to a
								// peripheral of the same Type as the source's peripheral.
								if((object)Channal!=(object)SrcChannal && Channal.Type==SrcChannal.Type && Periferal.Type==SrcChannal.ParentPeriferal.Type)
								{
									mi=panel.GetItem(i);
									// A null item means the panel has no more slots. The break
									// leaves only this peripheral's channel loop. Later
									// peripherals hit the same null slot and stop too.
									if(mi==null)
									{
										break;
									}
									else
									{
										// The label has the form "peripheral / channel" so that
										// channels with the same name on different devices can be
										// told apart.
										mi.Name=Periferal.Name+" / "+Channal.Name;
										mi.ItemObject=Channal;
										if(Channal!=null)
											mi.Visible=true;
									}
									i++;
								}
							}
						}
					}
				}
			}
			catch
			{
			}
		}
		#endregion

		#region Обработчие переключения панели парамктров устройств
		/// <summary>
		/// Sets the panel's parent to the selected peripheral item before drawing.
		/// OnExitPerifPropertiesPanel later reads the peripheral from that parent.
		/// </summary>
		void BeforeRedrawPerifPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			panel.ParentItem=PerifListPanel.SelectedItem;
			panel.Name="Устройство: "+((MenuVALMETRA.MenuItemClass)panel.ParentItem).Name;
			// Only peripherals of Type 0 get item 2 active and items 4 to 6 shown. Every other
			// type disables item 2 and hides items 4 to 6, so switching devices always resets
			// these four items.
			if(((SELVETIX.Variables.PeriferalsClass)((MenuVALMETRA.MenuItemClass)panel.ParentItem).ItemObject).Type==0)
			{
				panel.GetItem(2).Active=true;
				panel.GetItem(4).Visible=true;
				panel.GetItem(5).Visible=true;
				panel.GetItem(6).Visible=true;
			}
			else
			{
				panel.GetItem(2).Active=false;
				panel.GetItem(4).Visible=false;
				panel.GetItem(5).Visible=false;
				panel.GetItem(6).Visible=false;
			}
		}

		#endregion
		#region Обработчик выхода из подпанеили свойств устройства
		/// <summary>
		/// Saves only when the panel reports a change. SaveSettings is called with false, and a
		/// false result shows an error dialog and then repaints the area the dialog covered in the
		/// parent panel. Nothing is retried.
		/// </summary>
		void OnExitPerifPropertiesPanel()
		{
			if(PerifPropertiesPanel.Changed)
			{
				SELVETIX.Variables.PeriferalsClass Perif=((SELVETIX.Variables.PeriferalsClass)PerifPropertiesPanel.ParentItem.ItemObject);
				if(Perif.SaveSettings(false)==false)
				{
					Message.ShowDialog(SELVETIX.Variables.Constants_Enums.SaveSettingsErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
					PerifPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				}
			}
		}
		
		#endregion
	}
}
