/*
 * Menu callbacks for the user, general-settings, pen, setpoint (Ust), trend, pen-data and pen-copy
 * sub-menus. BeforeRedraw handlers run before a panel is drawn. They clear the panel's items, then
 * fill them from a locked collection, setting Name, ItemObject, NextPanel and Visible, or they
 * bind editor delegates to items. Add, Del and Copy handlers ask for confirmation through the
 * shared Message dialog and then repaint only the area the dialog covered. OnExit handlers save
 * the edited object only when the panel reports Changed. Properties panels take their ParentItem
 * from the matching list panel's SelectedItem, so the list selection must be made before the
 * properties panel is redrawn.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using SELVETIX.Variables;
using RMT.Function;
using RMT.InterFace;
using RMT.Parser;
using MenuVALMETRA;
using Menu;
using Menu.VirtualKeyboard;
using Menu.Events;
using Device;

namespace RMTMenu
{
	public partial class RMT_Menu
	{
		#region Пользователи
		/// <summary>
		/// Item 0 is active, and items 2 and 3 are shown, only when the current user passes the
		/// Int32.MaxValue access check. Items 2 and 3 also stay hidden when the selected row of the
		/// grandparent list is row 0.
		/// </summary>
		private void BeforeRedrawUserPropertiesPanel(SubMenuPanel panel)
		{
			if(AccessC.CurrentUser.AccessGrantedFor(Int32.MaxValue))
			{
				panel.GetItem(0).Active=true;
				// This reads ParentItem as it stands before the reassignment at the end of the
				// method.
				if(panel.ParentItem.ParentPanel.SelectedIndex==0)
				{
					panel.GetItem(3).Visible=false;
					panel.GetItem(2).Visible=false;
				}
				else
				{
					panel.GetItem(3).Visible=true;
					panel.GetItem(2).Visible=true;
				}
			}
			else
			{
				panel.GetItem(0).Active=false;
				panel.GetItem(2).Visible=false;
				panel.GetItem(3).Visible=false;
			}

			// The panel is re-pointed at the user selected in UserListPanel on every redraw, so
			// the title, OnExitUserPropertiesPanel and SetUserName all act on that user.
			panel.ParentItem=UserListPanel.SelectedItem;
			panel.Name="Пользователь: "+panel.ParentItem.Name;
		}

		/// <summary>
		/// Settings are written only when the panel is marked Changed. A failed save shows a
		/// warning, and the parent list is repainted where the dialog overlapped it.
		/// </summary>
		private void OnExitUserPropertiesPanel()
		{
			if(UserPropertiesPanel.Changed)
			{
				Identify_User_class.UserClass user=UserPropertiesPanel.ParentItem.ItemObject as Identify_User_class.UserClass;
				if(!user.SaveSettings())
				{
					Message.ShowDialog(Constants_Enums.SaveSettingsErrText,Constants_Enums.WarningCaption,1);
					// RedrawIfIntersect gets the dialog's own bounds, so only panel areas that the
					// message box covered are repainted; every handler below repeats this step.
					UserPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
				}
			}
		}

		/// <summary>
		/// Returns true only when the deletion is confirmed and the list is non-empty. In every
		/// other case it repaints under the dialog and returns false.
		/// </summary>
		private bool DelUser(MenuItemClass item)
		{
			if(Message.ShowDialog(Constants_Enums.DelUserStrText,Constants_Enums.DelUserStrCaption,0)==DialogResult.Yes)
			{
				// The Count guard only prevents RemoveAt on an empty list. The removed index comes
				// from the list panel's selection, which matches list order because
				// BeforeRedrawUserListPanel fills rows in enumeration order.
				if(AccessC.User.Count>0)
				{
					(item.ItemObject as Identify_User_class.UserClass).DeleteSettings();
					AccessC.User.RemoveAt(item.ParentPanel.ParentItem.ParentPanel.SelectedIndex);
					Device.SendEvent(item.ParentPanel.ParentItem.Name+"->Пользователь удалён.");
					// FillHide on the list and Hide on the properties panel close both levels,
					// because the properties panel now refers to a removed user.
					item.ParentPanel.ParentItem.ParentPanel.FillHide();
					item.ParentPanel.Hide();
					return true;
				}
			}
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			return false;
		}

		/// <summary>
		/// Every item except the last is hidden and unbound, and then rows are refilled from the
		/// user's AccessList. For example, with 5 items and 2 entries, items 0–3 are cleared, items
		/// 0 and 1 are refilled, items 2 and 3 stay hidden, and item 4 is untouched.
		/// </summary>
		private void BeforeRedrawUserAccessListPanel(SubMenuPanel panel)
		{
			int i;
			for(i=0;i<panel.ItemsCount-1;i++)
			{
				panel.GetItem(i).Visible=false;
				panel.GetItem(i).ItemObject=null;
			}

			// The user is the properties panel's ParentItem, two levels up. Locking SyncRoot keeps
			// the list from changing while it is enumerated.
			lock((panel.ParentItem.ParentPanel.ParentItem.ItemObject as Identify_User_class.UserClass).AccessList.SyncRoot)
			{
				if((panel.ParentItem.ParentPanel.ParentItem.ItemObject as Identify_User_class.UserClass).AccessList.Count>0)
				{
					MenuItemClass mi;int j=0;
					foreach(NamesClass el in (panel.ParentItem.ParentPanel.ParentItem.ItemObject as Identify_User_class.UserClass).AccessList)
					{
						mi=panel.GetItem(j);
						// GetItem returns null once there are more entries than panel items, and
						// the extra entries are then not shown.
						if(mi==null)
							break;
						mi.Name=el.Name;
						mi.ItemObject=el;
						mi.Visible=true;
						j++;
					}
				}
			}
		}
		/// <summary>
		/// The entry is removed by this panel's SelectedIndex, which lines up with AccessList order
		/// as filled above. Any exception yields false; declining the dialog still returns true.
		/// </summary>
		private bool DelUserAccessRecord(MenuItemClass item)
		{
			try
			{
				if(Message.ShowDialog(Constants_Enums.DelUserAccessText,Constants_Enums.DelUserAccessCaption,0)==DialogResult.Yes)
				{
					Identify_User_class.UserClass user=UserPropertiesPanel.ParentItem.ItemObject as Identify_User_class.UserClass;
					user.RemoveAccessedElement(item.ParentPanel.SelectedIndex);
					item.ParentPanel.FillHide();
				}
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			}
			catch
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// The selected row index of the choice panel is used directly as the access element number
		/// passed to the user.
		/// </summary>
		private bool AddUserAccessRecord(MenuItemClass item)
		{
			Identify_User_class.UserClass user=UserPropertiesPanel.ParentItem.ItemObject as Identify_User_class.UserClass;
			// An element the user already has is refused. A warning is shown at a fixed screen
			// position, the grandparent panel is repainted under it, and the choice panel is
			// closed.
			if(user.AccessGrantedFor(item.ParentPanel.SelectedIndex))
			{
				Message.Location=new Point(228,240);
				Message.ShowDialog(Constants_Enums.AccessWarningText,Constants_Enums.WarningCaption,1,null);
				item.ParentPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));										   
				item.ParentPanel.Hide();
				return false;
			}
			// On success the choice panel closes, and the grandparent is fully redrawn so the new
			// entry appears.
			user.AddAccessedElement(item.ParentPanel.SelectedIndex);
			item.ParentPanel.FillHide();
			item.ParentPanel.ParentItem.ParentPanel.Redraw();
			return true;
		}

		/// <summary>
		/// Adding users is allowed only for a current user who passes the Int32.MaxValue check.
		/// Rows are then rebuilt from AccessC.User under its lock, each one leading to
		/// UserPropertiesPanel.
		/// </summary>
		private void BeforeRedrawUserListPanel(SubMenuPanel panel)
		{
			if(AccessC.CurrentUser.AccessGrantedFor(Int32.MaxValue))
			{
				panel.CanAdded=true;
			}
			else
			{
				panel.CanAdded=false;
			}

			int i;
			for(i=0;i<panel.ItemsCount-1;i++)
			{
				panel.GetItem(i).Visible=false;
				panel.GetItem(i).ItemObject=null;
			}
			
			lock(AccessC.User.SyncRoot)
			{
				if(AccessC.User.Count>0)
				{
					// The counter i is reused as the row index after the clearing loop.
					MenuItemClass mi;i=0;
					foreach(Identify_User_class.UserClass el in AccessC.User)
					{
						mi=panel.GetItem(i);
						if(mi==null)
							break;
						mi.Name=el.Name;
						mi.ItemObject=el;
						mi.NextPanel=UserPropertiesPanel;
						mi.Visible=true;
						//если доступ к управлению пользователями то всем кроме себя можно менять пароль и имя
						if(AccessC.CurrentUser.AccessGrantedFor(Int32.MaxValue))
							mi.Active=true;
						//если просто пользователю, то только себе
						else if(AccessC.CurrentUser==el)
							mi.Active=true;
						else
							mi.Active=false;
						i++;
					}
				}
			}
	    }
		/// <summary>
		/// Binds the properties panel to the chosen user before it opens. A name edit goes through
		/// SetUserName so uniqueness is checked, while a password edit calls the user's setter
		/// directly. Item 3 keeps the user for DelUser.
		/// </summary>
		private bool ExecuteUser(MenuItemClass item)
		{
			UserPropertiesPanel.GetItem(0).GetValStr=(item.ItemObject as Identify_User_class.UserClass).Get_Name;
			UserPropertiesPanel.GetItem(0).ItemObject=new VirtualKeyboardFullForm.Set_Val_Handler(SetUserName);
			UserPropertiesPanel.GetItem(1).GetValStr=(item.ItemObject as Identify_User_class.UserClass).Getstr_Pass;
			UserPropertiesPanel.GetItem(1).ItemObject=new VirtualKeyboardFullForm.Set_Val_Handler((item.ItemObject as Identify_User_class.UserClass).Set_Password);
			UserPropertiesPanel.GetItem(3).ItemObject=item.ItemObject;
			return true;
		}

		
		/// <summary>
		/// The target user is the properties panel's ParentItem object. The rename is rejected if
		/// any other user already has exactly the same name. For example, with users "A" and "B",
		/// renaming B to "A" warns and changes nothing, while renaming B to "B" passes because B
		/// itself is skipped.
		/// </summary>
		private void SetUserName(string Name)
		{
			MenuItemClass mi=UserPropertiesPanel.SelectedItem;			
			Identify_User_class.UserClass user=mi.ParentPanel.ParentItem.ItemObject as Identify_User_class.UserClass;				
			foreach(Identify_User_class.UserClass tmpuser in AccessC.User)
			{
				if(tmpuser!=user && tmpuser.Name==Name)
				{
					Message.ShowDialog(Constants_Enums.UnicNameText,Constants_Enums.WarningCaption,1);
					UserPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
					return;
				}
			}	
			user.Set_Name(Name);
		}

		#endregion
		#region Общие настройки система
		/// <summary>
		/// Works in two phases. When a current user exists, the Active flags of items 0–7 follow
		/// access checks: items 0–2 on 3, item 3 on any of 8, 9 or 10, item 4 on 4, items 5 and 6
		/// on 5, and item 7 on 6. Visibility of items 0–2 is then set from the connected
		/// peripherals, whether or not there is a user. With no current user, the Active flags keep
		/// whatever values they had before.
		/// </summary>
		private void BeforeRedrawGMPanel(SubMenuPanel panel)
		{		
			int i;
			if(AccessC.CurrentUser!=null)
			{
				if(AccessC.CurrentUser.AccessGrantedFor(3))
				{
					panel.GetItem(0).Active=true;
				}
				else
				{
					panel.GetItem(0).Active=false;
				}
					
				
				if(AccessC.CurrentUser.AccessGrantedFor(3))
				{
					panel.GetItem(1).Active=true;
				}
				else
				{
					panel.GetItem(1).Active=false;
				}

				if(AccessC.CurrentUser.AccessGrantedFor(3))
				{
					panel.GetItem(2).Active=true;
				}
				else
				{
					panel.GetItem(2).Active=false;
				}

				if(AccessC.CurrentUser.AccessGrantedFor(8) ||
					AccessC.CurrentUser.AccessGrantedFor(9) ||
					AccessC.CurrentUser.AccessGrantedFor(10))
				{
					panel.GetItem(3).Active=true;
				}
				else
				{
					panel.GetItem(3).Active=false;
				}

				if(AccessC.CurrentUser.AccessGrantedFor(4))
				{
					panel.GetItem(4).Active=true;
				}
				else
				{
					panel.GetItem(4).Active=false;
				}
				
				if(AccessC.CurrentUser.AccessGrantedFor(5))
				{
					panel.GetItem(5).Active=true;
				}
				else
				{
					panel.GetItem(5).Active=false;
				}

				if(AccessC.CurrentUser.AccessGrantedFor(5))
				{
					panel.GetItem(6).Active=true;
				}
				else
				{
					panel.GetItem(6).Active=false;
				}				

				if(AccessC.CurrentUser.AccessGrantedFor(6))
				{
					panel.GetItem(7).Active=true;
				}
				else
				{
					panel.GetItem(7).Active=false;
				}

				//один первый номер устройства идет всегда, трафарет так трафарет
				panel.GetItem(8).Visible=true;
				if(AccessC.CurrentUser.AccessGrantedFor(7))
				{
					// Indexes 9 through 16 cover eight items, shown or hidden together by check 7.
					for(i=9;i<17;i++)
						panel.GetItem(i).Visible=true;
				}
				else
				{
					for(i=9;i<17;i++)
						panel.GetItem(i).Visible=false;
				}
			}
			
			//color graphic display
			panel.GetItem(0).Visible=false;
			// The break leaves only the channel loop; the outer loop keeps running, but the item
			// stays visible once one type-2 channel is found.
			foreach(PeriferalsClass per in Device.Periferals)
			{
				foreach(PeriferalsClass.Channal_class channal in per.Channal)
				{											
					if(channal.Type==2)
					{
						panel.GetItem(0).Visible=true;
						break;
					}
				}
			}
			//gsm module
			panel.GetItem(1).Visible=false;
			{								
				foreach(PeriferalsClass per in Device.Periferals)
				{					
					foreach(PeriferalsClass.Channal_class channal in per.Channal)
					{						
						// A type-3 channel counts only on a peripheral whose Type is not 79.
						if(channal.Type==3 && per.Type!=79)//не ретранслятор а уже ретранслятор 2
						{												
							panel.GetItem(1).Visible=true;
							break;
						}
					}
				}
			}
			//dip meter
			panel.GetItem(2).Visible=false;
			// One peripheral of type 79 is enough, and the break ends the search.
			foreach(PeriferalsClass per in Device.Periferals)
			{					
				if(per.Type==79)//есть модуль ввода вывода dip переключателей
				{												
					panel.GetItem(2).Visible=true;
					break;
				}
			}
		}		
		#endregion
		#region Операции с пером и пунктом выбора
		/// <summary>
		/// Follows the pen selected in PenListPanel and titles the panel with its name.
		/// </summary>
		private void BeforeRedrawPenPropertiesPanel(SubMenuPanel panel)
		{
			panel.ParentItem=PenListPanel.SelectedItem;
			panel.Name="Перо: "+panel.ParentItem.Name;
		}

		/// <summary>
		/// The pen is saved only when its properties were edited. A failed save warns and repaints
		/// the pen list under the dialog.
		/// </summary>
		private void OnExitPenPropertiesPanel()
		{
			if(PenPropertiesPanel.Changed)
			{
				PenClass pen=PenPropertiesPanel.ParentItem.ItemObject as PenClass;
				if(!pen.SaveSettings(false))
				{
					Message.ShowDialog(Constants_Enums.SaveSettingsErrText,Constants_Enums.WarningCaption,1);
					PenPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
				}
			}
		}		
		

		/// <summary>
		/// The new name must differ from every other setpoint of the same pen. On success the
		/// database is updated after renaming.
		/// </summary>
		private void SetUstName(string Name)
		{
			MenuItemClass mi=UstPropertiesPanel.SelectedItem;			
			PenClass.UstClass ust=mi.ParentPanel.ParentItem.ItemObject as PenClass.UstClass;				
			foreach(PenClass.UstClass tmpust in ust.ParentPen.Ust)
			{
				if(tmpust!=ust && tmpust.Name==Name)
				{
					Message.ShowDialog(Constants_Enums.UnicNameText,Constants_Enums.WarningCaption,1);
					PenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
					return;
				}
			}
			string dbfullname=ust.DBName;
			ust.Set_Name(Name);
			Device.DataBase.Update();
		}

		/// <summary>
		/// Re-binds all seven items to the setpoint selected in UstListPanel on each redraw.
		/// Free-text items take a keyboard handler. List items take a Menu_SetListVal_Handler plus
		/// an ItemObjectCollection that supplies the choices.
		/// </summary>
		private void BeforeRedrawUstPropertiesPanel(SubMenuPanel panel)
		{
			panel.ParentItem=UstListPanel.SelectedItem;
			panel.Name="Уставка: "+panel.ParentItem.Name;

			panel.GetItem(0).GetValStr=(panel.ParentItem.ItemObject as PenClass.UstClass).Get_Name;
			panel.GetItem(0).ItemObject=new VirtualKeyboardFullForm.Set_Val_Handler(SetUstName);
			panel.GetItem(1).GetValStr=(panel.ParentItem.ItemObject as PenClass.UstClass).Getstr_Value;
			panel.GetItem(1).ItemObject=new VirtualKeyboardFullForm.Set_Val_Handler((panel.ParentItem.ItemObject as PenClass.UstClass).Set_Value);
			panel.GetItem(2).GetValStr=(panel.ParentItem.ItemObject as PenClass.UstClass).Getstr_Gister;
			panel.GetItem(2).ItemObject=new VirtualKeyboardFullForm.Set_Val_Handler((panel.ParentItem.ItemObject as PenClass.UstClass).Set_Gister);
			panel.GetItem(3).GetValStr=(panel.ParentItem.ItemObject as PenClass.UstClass).Getstr_Type;
			panel.GetItem(3).ItemObject=new Menu_SetListVal_Handler((panel.ParentItem.ItemObject as PenClass.UstClass).Set_Type);
			panel.GetItem(3).ItemObjectCollection=Constants_Enums.UstType;
			panel.GetItem(4).GetValStr=(panel.ParentItem.ItemObject as PenClass.UstClass).Getstr_Cost;
			panel.GetItem(4).ItemObject=new Menu_SetListVal_Handler((panel.ParentItem.ItemObject as PenClass.UstClass).Set_Cost);
			panel.GetItem(4).ItemObjectCollection=Constants_Enums.UstCostType;
			panel.GetItem(5).GetValStr=(panel.ParentItem.ItemObject as PenClass.UstClass).Getstr_Major;
			panel.GetItem(5).ItemObject=new Menu_SetListVal_Handler((panel.ParentItem.ItemObject as PenClass.UstClass).Set_Major);
			panel.GetItem(5).ItemObjectCollection=Constants_Enums.MajorType;
			panel.GetItem(6).GetValStr=(panel.ParentItem.ItemObject as PenClass.UstClass).Getstr_TimeOut;
			panel.GetItem(6).ItemObject=new VirtualKeyboardFullForm.Set_Val_Handler((panel.ParentItem.ItemObject as PenClass.UstClass).Set_TimeOut);
		}
		/// <summary>
		/// Saves the setpoint only when edited, and warns and repaints the list on failure.
		/// </summary>
		private void OnExitUstPropertiesPanel()
		{
			if(UstPropertiesPanel.Changed)
			{
				PenClass.UstClass ust=UstPropertiesPanel.ParentItem.ItemObject as PenClass.UstClass;
				if(!ust.SaveSettings())
				{
					Message.ShowDialog(Constants_Enums.SaveSettingsErrText,Constants_Enums.WarningCaption,1);
					UstPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
				}
			}
		}
		
		
		/// <summary>
		/// Uniqueness is checked among the trends of the same pen. On success the database is
		/// updated after renaming.
		/// </summary>
		private void SetTrdName(string Name)
		{
			MenuItemClass mi=TrdPropertiesPanel.SelectedItem;			
			PenClass.TrendClass trd=mi.ParentPanel.ParentItem.ItemObject as PenClass.TrendClass;				
			foreach(PenClass.TrendClass tmptrd in trd.ParentPen.Trend)
			{
				if(tmptrd!=trd && tmptrd.Name==Name)
				{
					Message.ShowDialog(Constants_Enums.UnicNameText,Constants_Enums.WarningCaption,1);
					PenPropertiesPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
					return;
				}
			}
			string dbfullname=trd.DBName;
			trd.Set_Name(Name);
			Device.DataBase.Update();
		}
		/// <summary>
		/// Binds the four trend items to the trend selected in TrdListPanel, with the type item
		/// chosen from a list and the others typed in.
		/// </summary>
		private void BeforeRedrawTrdPropertiesPanel(SubMenuPanel panel)
		{
			panel.ParentItem=TrdListPanel.SelectedItem;
			panel.Name="Тренд: "+panel.ParentItem.Name;

			panel.GetItem(0).GetValStr=(panel.ParentItem.ItemObject as PenClass.TrendClass).Get_Name;
			panel.GetItem(0).ItemObject=new VirtualKeyboardFullForm.Set_Val_Handler(SetTrdName);
			panel.GetItem(1).GetValStr=(panel.ParentItem.ItemObject as PenClass.TrendClass).Getstr_Value;
			panel.GetItem(1).ItemObject=new VirtualKeyboardFullForm.Set_Val_Handler((panel.ParentItem.ItemObject as PenClass.TrendClass).Set_Value);
			panel.GetItem(2).GetValStr=(panel.ParentItem.ItemObject as PenClass.TrendClass).Getstr_Type;
			panel.GetItem(2).ItemObject=new Menu_SetListVal_Handler((panel.ParentItem.ItemObject as PenClass.TrendClass).Set_Type);
			panel.GetItem(2).ItemObjectCollection=Constants_Enums.TrendType;
			panel.GetItem(3).GetValStr=(panel.ParentItem.ItemObject as PenClass.TrendClass).Getstr_TimeTrend;
			panel.GetItem(3).ItemObject=new VirtualKeyboardFullForm.Set_Val_Handler((panel.ParentItem.ItemObject as PenClass.TrendClass).Set_TimeTrend);
		}
		/// <summary>
		/// Saves the trend only when edited, and warns and repaints the list on failure.
		/// </summary>
		private void OnExitTrdPropertiesPanel()
		{
			if(TrdPropertiesPanel.Changed)
			{
				PenClass.TrendClass trd=TrdPropertiesPanel.ParentItem.ItemObject as PenClass.TrendClass;
				if(!trd.SaveSettings())
				{
					Message.ShowDialog(Constants_Enums.SaveSettingsErrText,Constants_Enums.WarningCaption,1);
					TrdPropertiesPanel.ParentItem.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
				}
			}
		}
		#endregion
		/// <summary>
		/// The pen sits three levels up. A setpoint is added only while Count is below MaxUstCount.
		/// For example, with a maximum of 4, a count of 3 adds the fourth and a count of 4 warns.
		/// </summary>
		private bool AddUst(MenuItemClass item)
		{
			PenClass pen=item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass;
			if(pen.Ust.Count<pen.MaxUstCount)
			{
				pen.AddUst("");
				(pen.Ust[pen.Ust.Count-1] as PenClass.UstClass).SaveSettings();
				item.ParentPanel.Redraw();
				return true;
			}
			else
			{
				Message.ShowDialog(Constants_Enums.ExtLimitStrText,Constants_Enums.WarningCaption,1);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			}
			return false;
		}

		/// <summary>
		/// CanAdded ends false whatever the device type. Rows are rebuilt from the pen's Ust under
		/// its lock, and each row leads to UstPropertiesPanel.
		/// </summary>
		private void BeforeRedrawUstListPanel(SubMenuPanel panel)
		{	
			panel.CanAdded=false;
			if(Constants_Enums.DevType==Constants_Enums.DeviceType.PMT49)
			{
				panel.CanAdded=false;
			}

			int i;
			for(i=0;i<panel.ItemsCount-1;i++)
			{
				panel.GetItem(i).Visible=false;
				panel.GetItem(i).ItemObject=null;
			}
			lock((panel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass).Ust.SyncRoot)
			{
				if((panel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass).Ust.Count>0)
				{
					MenuItemClass mi;int j=0;
					foreach(PenClass.UstClass el in (panel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass).Ust)
					{
						mi=panel.GetItem(j);
						if(mi==null)
							break;
						mi.Name=el.Name;
						mi.NextPanel=UstPropertiesPanel;
						mi.ItemObject=el;
						mi.Visible=true;
						j++;
					}
				}
			}
		}

		/// <summary>
		/// Same limit rule as AddUst, applied to trends with MaxTrendCount.
		/// </summary>
		private bool AddTrd(MenuItemClass item)
		{
			PenClass pen=item.ParentPanel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass;
			if(pen.Trend.Count<pen.MaxTrendCount)
			{
				pen.AddTrend("");
				(pen.Trend[pen.Trend.Count-1] as PenClass.TrendClass).SaveSettings();
				item.ParentPanel.Redraw();
				return true;
			}
			else
			{
				Message.ShowDialog(Constants_Enums.ExtLimitStrText,Constants_Enums.WarningCaption,1);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			}
			return false;
		}

		/// <summary>
		/// Adding from this panel stays off. Rows are rebuilt from the pen's Trend list under its
		/// lock, and each row leads to TrdPropertiesPanel.
		/// </summary>
		private void BeforeRedrawTrdListPanel(SubMenuPanel panel)
		{		
			panel.CanAdded=false;
			
			int i;
			for(i=0;i<panel.ItemsCount-1;i++)
			{
				panel.GetItem(i).Visible=false;
				panel.GetItem(i).ItemObject=null;
			}
			lock((panel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass).Trend.SyncRoot)
			{
				if((panel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass).Trend.Count>0)
				{
					MenuItemClass mi;int j=0;
					foreach(PenClass.TrendClass el in (panel.ParentItem.ParentPanel.ParentItem.ItemObject as PenClass).Trend)
					{
						mi=panel.GetItem(j);
						if(mi==null)
							break;
						mi.Name=el.Name;
						mi.NextPanel=TrdPropertiesPanel;
						mi.ItemObject=el;
						mi.Visible=true;
						j++;
					}
				}
			}
		}
		#region Данные для пера
		/// <summary>
		/// The pen comes from PenPropertiesPanel. The data form opens only while Data.Count is
		/// below MaxDataCount. Afterwards only the area under the form is repainted, and true is
		/// returned however the form was closed.
		/// </summary>
		private bool AddPenData(MenuItemClass item)
		{
			PenClass pen=PenPropertiesPanel.ParentItem.ItemObject as PenClass;
			if(pen.Data.Count<pen.MaxDataCount)
			{
				AddDataForm.Location=new Point(item.Rect.Right-5,item.Rect.Y);//5 - чтоб окно дочернее перекрывалось
				AddDataForm.ShowDialog(pen);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(AddDataForm.Location.X,AddDataForm.Location.Y,AddDataForm.Size.Width,AddDataForm.Size.Height));
				return true;
			}
			else
			{
				Message.ShowDialog(Constants_Enums.ExtLimitStrText,Constants_Enums.WarningCaption,1);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			}

			return false;
		}

		/// <summary>
		/// Removes the data entry at this panel's selected row after confirmation. Any exception
		/// yields false.
		/// </summary>
		private bool DelPenData(MenuItemClass item)
		{
			try
			{
				if(Message.ShowDialog(Constants_Enums.DelDataStrText,Constants_Enums.DelDataStrCaption,0)==DialogResult.Yes)
				{
					PenClass pen=PenPropertiesPanel.ParentItem.ItemObject as PenClass;
					pen.RemoveDataAt(item.ParentPanel.SelectedIndex);
					item.ParentPanel.FillHide();					
				}
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			}
			catch
			{
				return false;
			}

			return true;
		}
		#endregion

		#region Копирование настроек пера на другое перо
		/// <summary>
		/// Copies settings from the pen selected in PenListPanel to the pen stored on the clicked
		/// row by BeforeRedrawCopyPenListPanel. A failed cast or copy error returns false.
		/// </summary>
		private bool CopyPenData(MenuItemClass item)
		{
			try
			{
				if(Message.ShowDialog(Constants_Enums.CopyChDataStrText,Constants_Enums.CopyChDataStrCaption,0)==DialogResult.Yes)
				{
					PenClass sourse=(PenClass)PenListPanel.SelectedItem.ItemObject;
					PenClass target=(PenClass)item.ItemObject;
					sourse.CopyTo(target);
				}
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X,Message.Location.Y,Message.Size.Width,Message.Size.Height));
			}
			catch
			{
				return false;
			}

			return true;
		}
		/// <summary>
		/// Lists every pen except the one selected in PenListPanel. Because j counts only listed
		/// pens, the rows have no gaps: with pens P1, P2 and P3 and P2 selected, row 0 is P1 and
		/// row 1 is P3. Any exception is swallowed, which can leave the panel partly filled.
		/// </summary>
		private void BeforeRedrawCopyPenListPanel(SubMenuPanel panel)
		{
			try
			{
				PenClass currentpen=(PenClass)PenListPanel.SelectedItem.ItemObject;
				int i;
				for(i=0;i<panel.ItemsCount-1;i++)
				{
					panel.GetItem(i).Visible=false;
					panel.GetItem(i).ItemObject=null;
				}
				MenuItemClass mi;int j=0;
				lock(Device.Pen.SyncRoot)
				{
					foreach(PenClass pen in Device.Pen)
					{
						if(pen!=currentpen)
						{
							mi=panel.GetItem(j);
							if(mi==null)
								break;
							mi.Name=pen.Name;
							mi.ItemObject=pen;
							//след. строка для того чтоб можно было скрывать пустые пункты 
							//если например есть только одно перо, то кроме него ничего показывать не нужно
							if(pen!=null)
								mi.Visible=true;

							j++;
						}
					}
				}
			}catch
			 {}
		}
		#endregion
	}
}
