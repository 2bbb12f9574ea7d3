/*
 * Menu callbacks for the peripheral list, a peripheral's channel list, the copy-target list, the
 * settings panel and the Ethernet panel. The BeforeRedraw handlers rebuild panel items from
 * Device.Periferals or from one peripheral's Channal collection, hiding and unbinding items first
 * and then binding Name, ItemObject, NextPanel and value getters and setters. Handlers that return
 * bool change the model, may show a Message dialog, and then redraw the area that dialog covered
 * through RedrawIfIntersect. Panels find their data through ParentItem and ParentPanel chains, so
 * the channel list reaches its peripheral two levels up and deletions use the selected index of a
 * list panel. The OnExit handlers persist changes: settings through SaveProject, and network
 * settings through a rebind or static addressing with an optional reboot.
 */
using System;
using System.Windows.Forms;
using wCE_Apis = SysCore.wCE_Api;
using MenuVALMETRA;


namespace RMTMenu
{
	public partial class RMT_Menu
	{
		#region Панель списка каналов выбранного периферийного устройства
		
		/// <summary>
		/// The peripheral is the ItemObject of the item two levels up
		/// (panel.ParentItem.ParentPanel.ParentItem), which is the peripheral-list item that opened
		/// the properties panel leading here. Adding channels is allowed only for Type 0
		/// peripherals, the type AddPeriferal gives to new devices.
		/// </summary>
		void BeforeRedrawChanListPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			if((panel.ParentItem.ParentPanel.ParentItem.ItemObject as  SELVETIX.Variables.PeriferalsClass).Type == 0){

				panel.CanAdded = true;
				
			}else{
				
				panel.CanAdded = false;
			}
			
			// Hides and unbinds every item except the final one, because the loop stops one short
			// of ItemsCount. Items are reused between redraws, so without this pass a channel
			// removed since the last redraw would still be shown and still referenced.
			for(int i=0; i<panel.ItemsCount-1; i++){
				
				(panel.GetItem(i) as MenuVALMETRA.MenuItemClass).Visible = false;
				(panel.GetItem(i) as MenuVALMETRA.MenuItemClass).ItemObject = null;

			}
			
			MenuVALMETRA.MenuItemClass mitem; // текущий элемент в панели
			int n;
			
			// Enumeration takes the same SyncRoot that DelChan locks for RemoveAt, so a removal
			// cannot change the collection while the foreach is running over it.
			lock((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass).Channal.SyncRoot){ // синхронизация доступа к каналам
				
				if((panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass).Channal.Count > 0)
				{
					// Channel n fills item n: three channels fill items 0, 1 and 2, and the rest
					// stay hidden from the clearing pass above.
					n=0;
					foreach(SELVETIX.Variables.PeriferalsClass.Channal_class chan in (panel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass).Channal){
						
						mitem = panel.GetItem(n);
						if(mitem == null){
							break; // поскольку далее могут быть только невидимые элементы в панели, то дальнейшее перечисление излишне
						}
						
						mitem.Name = chan.Name;
						// Binding the channel as ItemObject lets ChanPropertiesPanel and DelChan
						// read the channel from the selected item.
						mitem.NextPanel = ChanPropertiesPanel;
						mitem.ItemObject = chan;
						mitem.Visible = true;
						
						n++;
					}
				}
			}

		}
		#endregion
		#region свойства периферийного устройства выбранного в списке
		/// <summary>
		/// Binds the shared properties panel to the chosen peripheral before it opens. Item 0 shows
		/// the name but routes edits through SetPerifName, so the uniqueness check runs. Item 1
		/// shows the type with DeviceTypeArray as its choices. Item 2 gets and sets the address
		/// directly on the peripheral. Item 4 carries the peripheral itself, and DelPeriferal later
		/// reads it from there. Item 3 is left as it was. The method returns true on every path.
		/// </summary>
		private bool ExecutePerif(MenuVALMETRA.MenuItemClass item)
		{
			PerifPropertiesPanel.GetItem(0).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.PeriferalsClass).Get_Name);
            PerifPropertiesPanel.GetItem(0).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(this.SetPerifName);

            PerifPropertiesPanel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.PeriferalsClass).Get_TypeS);
            PerifPropertiesPanel.GetItem(1).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.DeviceTypeArray;

            PerifPropertiesPanel.GetItem(2).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler((item.ItemObject as SELVETIX.Variables.PeriferalsClass).Get_Address);
            PerifPropertiesPanel.GetItem(2).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as SELVETIX.Variables.PeriferalsClass).Set_Address);

			PerifPropertiesPanel.GetItem(4).ItemObject = item.ItemObject;

			return true;
		}

        /// <summary>
        /// Called with the text entered on the virtual keyboard. The peripheral is taken from the
        /// item that opened PerifPropertiesPanel, not from an argument.
        /// </summary>
        private void SetPerifName(string Name)
        {
            MenuVALMETRA.MenuItemClass item = PerifPropertiesPanel.SelectedItem as MenuVALMETRA.MenuItemClass;
            SELVETIX.Variables.PeriferalsClass periferal = item.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass;

            // The name must differ, by exact string comparison, from every other peripheral's
            // name. The D != periferal test skips the peripheral itself, so re-entering its
            // current name is accepted.
            foreach (SELVETIX.Variables.PeriferalsClass D in Device.Periferals)
            {
                if ((D != periferal) && (D.Name == Name))
                {
                    // On a clash the name is left unchanged, and only the area covered by the
                    // warning is redrawn.
                    Message.ShowDialog(SELVETIX.Variables.Constants_Enums.UnicNameText, SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
                    PerifPropertiesPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
                    return;
                }
            }

            periferal.Set_Name(Name);
        }
		#endregion
		#region свойства каналов выбранного периферийного устройства
		
		/// <summary>
		/// Below MaxPeriferalsCount, creates a peripheral and resets it to an empty external MODBUS
		/// device: no channels, all input and output counts zero, Type 0. Type 0 is what lets
		/// channels be added to it and puts it in the copy-target list. At the limit it shows a
		/// warning and returns false.
		/// </summary>
		private bool AddPeriferal(MenuVALMETRA.MenuItemClass item)
		{
			SELVETIX.Variables.PeriferalsClass D;
			
			if(Device.Periferals.Count < Device.MaxPeriferalsCount){
				
				D = Device.AddPeriferal("MODBUS устройство ");
				D.Channal.Clear();
				D.DInCount = 0;
				D.RelayCount = 0;
				D.ADCCount = 0;
				D.PVICount = 0;
				D.Types = "MODBUS external";
				D.Type = 0;
				D.ExternalDevice = true;
				D.OutCOM_Protocol = SELVETIX.ProtocolType.MODBUS;
				
				// The redraw runs BeforeRedrawPerifListPanel again, which places the new
				// peripheral into a list item.
				item.ParentPanel.Redraw();
				return true;
				
			}else{
				
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ExtLimitStrText,SELVETIX.Variables.Constants_Enums.WarningCaption,1);
				
				item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
				return false;
			}
		}
		
		/// <summary>
		/// The item sits in the channel list, so the peripheral is found two levels up, the same
		/// way as in BeforeRedrawChanListPanel. AddChannal appends the channel, so the new channel
		/// is the last element, and its settings are saved immediately. At MaxChannalCount a
		/// warning is shown and false is returned.
		/// </summary>
		private bool AddChannal(MenuVALMETRA.MenuItemClass item)
		{
			SELVETIX.Variables.PeriferalsClass D = item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as SELVETIX.Variables.PeriferalsClass;
			
			if(D.Channal.Count < D.MaxChannalCount)
			{
				D.AddChannal("4");
				(D.Channal[D.Channal.Count-1] as SELVETIX.Variables.PeriferalsClass.Channal_class).SaveSettings();

				item.ParentPanel.Redraw();
				return true;

			}else{
				
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ExtLimitStrText,SELVETIX.Variables.Constants_Enums.WarningCaption,1);
				
				item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
				return false;
				
			}
				
		}
		
		/// <summary>
		/// The item belongs to the channel properties panel and carries the channel. Removal needs
		/// a Yes answer and a non-empty channel collection.
		/// </summary>
		private bool DelChan(MenuVALMETRA.MenuItemClass item)
		{
			SELVETIX.Variables.PeriferalsClass.Channal_class chan = item.ItemObject as SELVETIX.Variables.PeriferalsClass.Channal_class;
			
			if((Message.ShowDialog(SELVETIX.Variables.Constants_Enums.DelChStrText,SELVETIX.Variables.Constants_Enums.DelChStrCaption,0) == DialogResult.Yes) && (chan.ParentPeriferal.Channal.Count > 0))
			{
				// The properties panel is hidden before removal so it no longer shows the channel
				// being deleted.
				item.ParentPanel.Hide();

				lock(chan.ParentPeriferal.Channal.SyncRoot){ // синхронизация доступа к каналам
					// Removes by the selected index of the channel list panel, not by searching
					// for chan, so that selection must still point at this channel. Within one
					// redraw, list item n matches channel n.
					chan.ParentPeriferal.Channal.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
				}
				// Marks the channel deleted and removes its stored settings after it has left the
				// collection. The list panel is then redrawn where the dialog was.
				chan.Deleted = true;
				chan.DeleteSettings();
				
				item.ParentPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
				return true;
			}
			
			// On No only the dialog area of the properties panel is redrawn, and nothing is
			// removed.
			item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			return false;

		}
		
		#endregion

		#region Панель списка периферийных устройств
		
		/// <summary>
		/// The item is item 4 of PerifPropertiesPanel, whose ItemObject ExecutePerif set to the
		/// peripheral. After a Yes answer with a non-empty list, the properties panel and the list
		/// panel are hidden, and the panel above the list loses focus. The peripheral is then
		/// marked deleted, its settings are removed, and it is taken out of Device.Periferals at
		/// the list's selected index before the list is shown again.
		/// </summary>
		private bool DelPeriferal(MenuVALMETRA.MenuItemClass item)
		{
			if((Message.ShowDialog(SELVETIX.Variables.Constants_Enums.DelStrText,SELVETIX.Variables.Constants_Enums.DelStrCaption,0) == DialogResult.Yes)&&(Device.Periferals.Count > 0))
			{
				item.ParentPanel.Hide();
				item.ParentPanel.ParentItem.ParentPanel.Hide();
				
				item.ParentPanel.ParentItem.ParentPanel.ParentItem.ParentPanel.Focused = false;
				
				(item.ItemObject as SELVETIX.Variables.PeriferalsClass).SetDeleted();
				(item.ItemObject as SELVETIX.Variables.PeriferalsClass).DeleteSettings();
				Device.Periferals.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
				
				item.ParentPanel.ParentItem.ParentPanel.Show();
				return true;
			}
			item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			return false;
			
		}

		/// <summary>
		/// Same fill pattern as the channel list, over Device.Periferals under its SyncRoot. Each
		/// item leads to PerifPropertiesPanel, which ExecutePerif binds to the chosen peripheral.
		/// </summary>
		void BeforeRedrawPerifListPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			for(int i=0; i<panel.ItemsCount-1; i++){
				
				(panel.GetItem(i) as MenuVALMETRA.MenuItemClass).Visible = false;
				(panel.GetItem(i) as MenuVALMETRA.MenuItemClass).ItemObject = null;
			}
			
			MenuVALMETRA.MenuItemClass mitem; // текущий элемент в панели
			int n;

			lock(Device.Periferals.SyncRoot){ // закрываем изменение списка периферийных устройств
				
				if(Device.Periferals.Count > 0)
				{
					n=0;
					foreach(SELVETIX.Variables.PeriferalsClass per in Device.Periferals){
						
						mitem = panel.GetItem(n);
						if(mitem == null){
							break; // поскольку далее могут быть только невидимые элементы в панели, то дальнейшее перечисление излишне
						}
						
						mitem.Name = per.Name;
						mitem.NextPanel = PerifPropertiesPanel;
						mitem.ItemObject = per;
						mitem.Visible = true;
						// Only peripherals with a non-zero Type are flagged. A LineState 1 device
						// of Type 2 gets the prefix and becomes inactive, while a LineState 1
						// device of Type 0 stays active with its plain name. Active is set in both
						// branches because items are reused and would otherwise keep an earlier
						// inactive state.
						if ((per.LineState == 1) && (per.Type != 0))
						{
							mitem.Name = "[нет связи]" + mitem.Name;
							mitem.Active = false;
						}
                        else
                        {
                            mitem.Active = true;
                        }
                        n++;
					}
				}
				
			}
			
		}
		
		/// <summary>
		/// Starts the peripheral search only after a Yes answer. The dialog area is redrawn in both
		/// cases. An exception returns false, and success returns true.
		/// </summary>
		bool ExecuteRefreshPerif(MenuVALMETRA.MenuItemClass item)
		{
			try
			{
				if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.FindPerifCaption,SELVETIX.Variables.Constants_Enums.WarningCaption,0) == DialogResult.Yes)
				{
					FindPeriferals();
				}

				item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
				
			}catch{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Starts the search thread first and then shows FindForm.
		/// </summary>
		void FindPeriferals()
		{
			SELVETIX.Threads.StartFindThread();
			FindForm.Show();
		}

		/// <summary>
		/// FromD is the peripheral selected in PerifListPanel, and ToD is the target chosen in this
		/// copy list. On Yes, every existing channel of ToD is marked deleted and its settings
		/// removed, then the collection is cleared. One new channel is added per source channel,
		/// copying only the six Md fields and saving each. For example, a source with 3 channels
		/// and a target with 5 leaves the target with 3.
		/// </summary>
		bool CopyPerifData(MenuVALMETRA.MenuItemClass item)
		{
			try
			{
				if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.CopyChDataStrText,SELVETIX.Variables.Constants_Enums.CopyChDataStrCaption,0) == DialogResult.Yes)
				{
					SELVETIX.Variables.PeriferalsClass FromD = (SELVETIX.Variables.PeriferalsClass)PerifListPanel.SelectedItem.ItemObject;
					SELVETIX.Variables.PeriferalsClass ToD = (SELVETIX.Variables.PeriferalsClass)item.ItemObject;

					foreach(SELVETIX.Variables.PeriferalsClass.Channal_class old in ToD.Channal)
					{
						old.Deleted = true;
						old.DeleteSettings();
					}
					ToD.Channal.Clear();

					foreach(SELVETIX.Variables.PeriferalsClass.Channal_class chan in FromD.Channal)
					{
					    SELVETIX.Variables.PeriferalsClass.Channal_class ch = ToD.AddChannal("4");
						ch.MdCmd = chan.MdCmd;
						ch.MdAdrTyp = chan.MdAdrTyp;
						ch.MdAddr = chan.MdAddr;
						ch.MdParTyp = chan.MdParTyp;
						ch.MdBytePos = chan.MdBytePos;
						ch.MdBitPos = chan.MdBitPos;
						ch.SaveSettings();
					}
					
					// Modbus groups are recalculated once, after all channels are in place.
					ToD.RecalcModbusGroups();
				}

				item.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
				
			}catch{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Lists only Type 0 peripherals other than the one selected in PerifListPanel, packed from
		/// item 0. For example, with [A selected Type 0, B Type 1, C Type 0], item 0 becomes C and
		/// B is skipped. NextPanel is not set here, and any exception is swallowed, leaving
		/// whatever was filled so far.
		/// </summary>
		void BeforeRedrawCopyPerifListPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			try
			{
				SELVETIX.Variables.PeriferalsClass same = (SELVETIX.Variables.PeriferalsClass)PerifListPanel.SelectedItem.ItemObject;
				
				for(int i=0; i<panel.ItemsCount-1; i++){
					
					(panel.GetItem(i) as MenuVALMETRA.MenuItemClass).Visible = false;
					(panel.GetItem(i) as MenuVALMETRA.MenuItemClass).ItemObject = null;
				}
				
				int n=0;
				MenuVALMETRA.MenuItemClass mitem;
				lock(Device.Periferals.SyncRoot){ // закрываем изменение списка периферийных устройств
					
					foreach(SELVETIX.Variables.PeriferalsClass per in Device.Periferals)
					{
						if((per != same)&&(per.Type == 0))
						{
							mitem = panel.GetItem(n);
							if(mitem == null){
								break; // поскольку далее могут быть только невидимые элементы в панели, то дальнейшее перечисление излишне
							}
							
							mitem.Name = per.Name;
							mitem.ItemObject = per;
							
							if(per!=null){
								mitem.Visible = true;
							}
							
							n++;
						}
					}
				}
				
			}catch{}
		}
		#endregion
		#region Панель настроек
		/// <summary>
		/// Item visibility is decided first by the current user's rights and then by device
		/// configuration. The later checks run after the rights checks and set Visible both ways,
		/// so for items 7 to 10, 12, 13, 14, 19 and 21 they have the last word. Value getters and
		/// setters are rebound on every redraw.
		/// </summary>
		void BeforeRedrawSettingsPanel(MenuVALMETRA.SubMenuPanel panel)
        {            
			if(panel.Visible)
			{
				panel.FillHide();
			}
			
			
			// Разрешения
			if(AccessC.CurrentUser!=null)
			{
                //---login/password
                if (AccessC.CurrentUser.AccessGrantedFor(AccessType.AccessLoginPass))
                {
                    panel.GetItem(0).Active = true;

                    panel.GetItem(3).Visible = true; //организация                    
                    panel.GetItem(4).Visible = true; //логирование
                    panel.GetItem(5).Visible = true; //скорость
                    panel.GetItem(6).Visible = true; //протокол
                    panel.GetItem(7).Visible = true; //четность
                    panel.GetItem(8).Visible = true; //стоп-биты
                    panel.GetItem(9).Visible = true; //пинг мин
                    panel.GetItem(10).Visible = true; //пинг макс
                    panel.GetItem(12).Visible = true; //внешнее устройство

                    panel.GetItem(16).Visible = true;

                    panel.GetItem(17).Visible = true; //стартовый экран
                    panel.GetItem(18).Visible = true; //листание меню
                    // Item 19 is shown to users with login rights on every device type except this
                    // one.
                    panel.GetItem(19).Visible = !(SELVETIX.Variables.Constants_Enums.DevType == SELVETIX.Variables.Constants_Enums.DeviceType.PMT69M);
                    panel.GetItem(20).Visible = true; //schema lock
                    panel.GetItem(21).Visible = true;
                    panel.GetItem(22).Visible = true; //smooth
				}
                else
                {
                    panel.GetItem(0).Active = false;
                    panel.GetItem(3).Visible = false;
                    panel.GetItem(4).Visible = false;
                    panel.GetItem(5).Visible = false;
                    panel.GetItem(6).Visible = false;
                    panel.GetItem(7).Visible = false;
                    panel.GetItem(8).Visible = false;
                    panel.GetItem(9).Visible = false;
                    panel.GetItem(10).Visible = false;
                    panel.GetItem(12).Visible = false;
                    
                    panel.GetItem(16).Visible = false;

                    panel.GetItem(17).Visible = false;
                    panel.GetItem(18).Visible = false;
                    panel.GetItem(19).Visible = false;
                    panel.GetItem(20).Visible = false;
                    panel.GetItem(21).Visible = false;
                    panel.GetItem(22).Visible = false;
                }
                //---

                if (AccessC.CurrentUser.AccessGrantedFor(AccessType.AccessBlockingPass))
                {
                    panel.GetItem(11).Visible = true; //блокировка
                    panel.GetItem(13).Visible = true; //пинг нулевого слейва
                    panel.GetItem(14).Visible = true; //сброс устройств
                }
                else
                {
                    panel.GetItem(11).Visible = false; //блокировка
                    panel.GetItem(13).Visible = false; //пинг нулевого слейва
                    panel.GetItem(14).Visible = false; //сброс устройств
                }


                if (AccessC.CurrentUser.AccessGrantedFor(AccessType.AccessBackup))
                {
                    panel.GetItem(15).Visible = true; //резервное копирование
                }
                else
                {
                    panel.GetItem(15).Visible = false; //резервное копирование
                }
            }
			
			// Items 9 and 10 are shown whenever external devices are enabled and hidden otherwise,
			// overriding the rights block. With login rights and ExtDevEn disabled, both end up
			// hidden.
			if(Device.ExtDevEn == (byte)ExtDevEn.Enabled)
			{
				panel.GetItem(9).Visible = true;
				panel.GetItem(10).Visible = true;
			}else{
				panel.GetItem(9).Visible = false;
				panel.GetItem(10).Visible = false;
			}
			
			// Protocol value 0 hides parity and stop bits (items 7 and 8). Any other value shows
			// them.
			if(Device.OutCOM_Protocol == 0)
			{
				panel.GetItem(7).Visible = false;
				panel.GetItem(8).Visible = false;
			}else{
				panel.GetItem(7).Visible = true;
				panel.GetItem(8).Visible = true;
			}

            // These device-type checks come last, so they hide items even when the rights and
            // configuration checks showed them.
            if (SELVETIX.Variables.Constants_Enums.DevType == SELVETIX.Variables.Constants_Enums.DeviceType.PMT69M)
            {
                panel.GetItem(12).Visible = false;
            }

            if (SELVETIX.Variables.Constants_Enums.DevType == SELVETIX.Variables.Constants_Enums.DeviceType.PMT49)
            {
                panel.GetItem(12).Visible = false;
                panel.GetItem(13).Visible = false;
                panel.GetItem(14).Visible = false;
                panel.GetItem(19).Visible = false;
                panel.GetItem(21).Visible = false;
            }
            

			// For text items, ItemObject holds a virtual-keyboard setter. For list items,
			// ItemObject holds a Menu_SetListVal_Handler, and ItemObjectCollection holds the
			// choices.
			panel.GetItem(0).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_Name);
            panel.GetItem(0).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_DeviceName);
			
            panel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_DeviceType);
            panel.GetItem(2).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_ZavNumber);
            
			panel.GetItem(4).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_DevAddr);

			panel.GetItem(5).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_OutCOM_BaudRate);
			panel.GetItem(5).ItemObject = new Menu_SetListVal_Handler(Device.SetM_OutCOM_BaudRate);
			panel.GetItem(5).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.ComSpeedArray;
			
			panel.GetItem(6).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_OutCOM_Protocol);
			panel.GetItem(6).ItemObject = new Menu_SetListVal_Handler(Device.Set_OutCOM_Protocol);
            panel.GetItem(6).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.ComProtocolArray;
			
			panel.GetItem(7).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_OutCOM_Parity);
			panel.GetItem(7).ItemObject = new Menu_SetListVal_Handler(Device.Set_OutCOM_Parity);
            panel.GetItem(7).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.ComParityArray;
			
			panel.GetItem(8).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_OutCOM_StopBits);
			panel.GetItem(8).ItemObject = new Menu_SetListVal_Handler(Device.Set_OutCOM_StopBits);
            panel.GetItem(8).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.ComStopBitArray;
            
			panel.GetItem(9).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_MinAddrSearch);
			
            
			panel.GetItem(10).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_MaxAddrSearch);
			
			panel.GetItem(12).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_ExtDevEn);
			panel.GetItem(12).ItemObject = new Menu_SetListVal_Handler(Device.Set_ExtDevEn);
            panel.GetItem(12).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;
			
			
			// NextPanel and ItemObject are reset on each redraw. The setter and its choices are
			// bound only when screens exist. With no screens ItemObject stays null, and
			// ItemObjectCollection keeps whatever it held before.
			panel.GetItem(17).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_StartScreen);
			panel.GetItem(17).NextPanel = null;
			panel.GetItem(17).ItemObject = null;
			
			if(Device.Screen.Count > 0)
			{
				panel.GetItem(17).ItemObject = new Menu_SetListVal_Handler(Device.Set_StartScreen);
                // The choice array is rebuilt from screen names in Device.Screen order, so 2
                // screens give a 2-element array of their names.
                panel.GetItem(17).ItemObjectCollection = new string[Device.Screen.Count];
				for(int i=0; i<Device.Screen.Count;i++)
				{
					(panel.GetItem(17).ItemObjectCollection as string[])[i] = (Device.Screen[i] as SELVETIX.Variables.ScreenClass).Name;
				}
			}
			
			panel.GetItem(18).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_ScreenScroll);
			panel.GetItem(18).ItemObject = new Menu_SetListVal_Handler(Device.Set_ScreenScroll);
			panel.GetItem(18).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.ScreenScroll;
			
			panel.GetItem(21).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_SWtime);
			panel.GetItem(21).ItemObject = new Menu_SetListVal_Handler(Device.Set_SWtime);
			panel.GetItem(21).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;

        }
		
		/// <summary>
		/// Binds the six Ethernet items. Item 0 picks the address mode from EthernetIpArray, and
		/// items 1 to 5 are edited through the virtual keyboard with setters on Device.
		/// </summary>
		void BeforeRedrawEthernetPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			panel.GetItem(0).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_DHCPenable);
			panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(Device.Set_DHCPenable);
			panel.GetItem(0).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.EthernetIpArray;
			
			panel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_MACaddress);
            panel.GetItem(1).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_MACaddress);
            
			panel.GetItem(2).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_IPaddress);
            panel.GetItem(2).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_IPaddress);
			
			panel.GetItem(3).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_SubnetMask);
            panel.GetItem(3).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_SubnetMask);
			
			panel.GetItem(4).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_Gateway);
            panel.GetItem(4).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_Gateway);
            
			panel.GetItem(5).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_TCPort);
            panel.GetItem(5).ItemObject = new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(Device.Set_TCPort);
        }
		
		/// <summary>
		/// Reads the adapter settings again before the panel is used, and returns whether the
		/// adapter was found. When the adapter is not alive, the warning says the cable is missing
		/// if it was found and the adapter is missing if not. So a found but unplugged adapter
		/// still returns true after the warning.
		/// </summary>
		bool ExecuteEthernetPanel(MenuVALMETRA.MenuItemClass item)
		{
			bool Found;
			Found = Device.NetAdapter.RefreshAdapterSettings();
			
			if(!Device.NetAdapter.Alive)
			{
				if(Found)
                {
                    Message.ShowDialog("Сетевой кабель не подключен. Для работы с заданными настройками сети подключите Ethernet кабель и перезагрузите прибор.",SELVETIX.Variables.Constants_Enums.WarningCaption,1);
				}else{
                    Message.ShowDialog("Сетевой адаптер не обнаружен. Отсутствует или неисправен.",SELVETIX.Variables.Constants_Enums.WarningCaption,1);
				}
				
				EthernetPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			}
			
			return Found;
		}
		
		
		/// <summary>
		/// Acts only if a value in EthernetPanel changed. The info box is shown and refreshed so it
		/// is painted before the blocking adapter calls.
		/// </summary>
		void OnExitEthernetPanel()
		{
			if(EthernetPanel.Changed)
			{
                try
                {
                    SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WaitLANrebindCaption, SELVETIX.Variables.Constants_Enums.WaitLANrebindText);
                    SELVETIX.MainForm.MForm.InfoBox.Refresh();

                    // With DHCP on, the adapter is rebound. Otherwise the static IP, mask and
                    // gateway held on NetAdapter are applied.
                    if (Device.NetAdapter.DHCPenable == (byte)DHCPenable.ON)
                    {
                        Device.NetAdapter.RebindAdapter();

                        Message.ShowDialog("Параметры сетевого адаптера обновлены.", SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
                    }
                    else
                    {
                        Device.NetAdapter.setAdapterSettings(Device.NetAdapter.IP_adress, Device.NetAdapter.Subnet_mask, Device.NetAdapter.Gateway);

                        Message.ShowDialog("Параметры сетевого адаптера обновлены.", SELVETIX.Variables.Constants_Enums.WarningCaption, 1);

                        if (Device.NewIpAddr)
                        {
                            // NewIpAddr is cleared as soon as it is read, so the DHCP reminder and
                            // reboot offer appear once per manual address change.
                            Device.NewIpAddr = false;

                            Message.ShowDialog("При задании IP-адреса вручную рекомендуется отключить DHCP сервер в настройках роутера сети.", SELVETIX.Variables.Constants_Enums.WarningCaption, 1);

                            if (Message.ShowDialog("Необходимо выйти из меню и перезагрузить прибор. Выполнить перезагрузку сейчас?", SELVETIX.Variables.Constants_Enums.WarningCaption, 0) == DialogResult.Yes)
                            {
                                if (Message.ShowDialog("Сейчас прибор выключится, сбросит состояния всех входов и выходов и включится вновь. Продолжить?", SELVETIX.Variables.Constants_Enums.WarningCaption, 0) == DialogResult.Yes)
                                {
                                    // The reboot needs two Yes answers and a successful
                                    // StopThreads. The project is saved and there is a 2-second
                                    // pause before the cold reboot request. If StopThreads fails,
                                    // the user is told to try later.
                                    if (SELVETIX.Threads.StopThreads())
                                    {
                                        SELVETIX.MainForm.MForm.InfoBox.SetText("Прибор перезагрузится через несколько секунд", "перезагрузка...");
                                        SELVETIX.MainForm.MForm.InfoBox.Refresh();
                                        Device.SaveProject(Device.PrjName, false, false);
                                        System.Threading.Thread.Sleep(2000);
                                        wCE_Apis.SetSystemPowerState("coldreboot", 0, 0);
                                    }
                                    else
                                    {
                                        Message.ShowDialog("Перезагрузка в данный момент невозможна. Попробуйте позже.", SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the adapter calls is shown as a warning instead of being
                    // passed on.
                    Message.ShowDialog(e.Message, SELVETIX.Variables.Constants_Enums.WarningCaption, 1);
                }
                finally{
                    // Runs on every path out of the try. DoEvents lets the hidden info box be
                    // cleared from the screen before the redraw of the parent panel.
                    SELVETIX.MainForm.MForm.InfoBox.Hide();
                    Application.DoEvents();

                    EthernetPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				}
            }
		}
		
		/// <summary>
		/// Saves the project only if a setting in SettingsPanel changed, using the same SaveProject
		/// arguments as the reboot path. On failure it warns and redraws the area under the dialog.
		/// </summary>
		void OnExitSettingsPanel()
		{
			if(SettingsPanel.Changed)
			{
				if(!Device.SaveProject(Device.PrjName, false, false))
				{
                    Message.ShowDialog(SELVETIX.Variables.Constants_Enums.SaveSettingsErrText,SELVETIX.Variables.Constants_Enums.WarningCaption,1);

					SettingsPanel.ParentItem.ParentPanel.RedrawIfIntersect(new System.Drawing.Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
                }
            }
		}
		
		
		#endregion
	}
}
