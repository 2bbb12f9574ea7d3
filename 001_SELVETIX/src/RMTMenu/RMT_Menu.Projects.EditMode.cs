/*
 * Menu handlers for the configuration panels. They bind panel items to Device getters and setters,
 * list the saved configurations found in ProjectsStorage or on the USB disk, and load, save,
 * create, delete and copy configurations. Loads and creation first call Threads.StopThreads, then
 * change the project through Device.LoadProject and SaveProject, set Device.EditMode and call
 * StartThreads. The virtual keyboard passes the typed name to SetPrjName, SetNewPrjName or
 * SetUSBPrjName, which share NewPrjName and NewUSBName with the Execute methods. USB transfers
 * point Constants_Enums.PrjDir at the USB folder and set it back to ProjectsStorage afterwards.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SELVETIX;
using SELVETIX.Variables;
using MenuVALMETRA;

namespace RMTMenu 
{
	public partial class RMT_Menu
	{
		//----- настройка ------
		private void  BeforeRedrawRegistrPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			// Item 1 is a time value. GetValStr gives the text shown in the menu, ItemObject1 is
			// the TimeSForm getter and ItemObject the setter; items 4, 5, 9, 11, 12, 16 and 17
			// repeat this triple.
			panel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_Period);
			panel.GetItem(1).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_Period);
			panel.GetItem(1).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_Period);

			// Item 2 is an on/off choice. ItemObject holds a list setter, and ItemObjectCollection
			// holds the OnOff list offered to it; items 3, 6, 7, 10 and 14 use the same pattern.
			panel.GetItem(2).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strDataConstSave);
			panel.GetItem(2).ItemObject = new Menu_SetListVal_Handler(Device.Set_DataConstSave);
			panel.GetItem(2).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;

			panel.GetItem(3).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strDataTimeSave);
			panel.GetItem(3).ItemObject = new Menu_SetListVal_Handler(Device.Set_DataTimeSave);
			panel.GetItem(3).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;

			panel.GetItem(4).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_stronTime);
			panel.GetItem(4).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_onTime);
			panel.GetItem(4).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_onTime);

			panel.GetItem(5).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_stroffTime);
			panel.GetItem(5).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_offTime);
			panel.GetItem(5).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_offTime);

			panel.GetItem(6).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strDataAlarmSave);
			panel.GetItem(6).ItemObject = new Menu_SetListVal_Handler(Device.Set_DataAlarmSave);
			panel.GetItem(6).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;

			panel.GetItem(7).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strDataButtonSave);
			panel.GetItem(7).ItemObject = new Menu_SetListVal_Handler(Device.Set_DataButtonSave);
			panel.GetItem(7).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;

			// Items 9 to 14 bind the F-suffixed Device members, which parallel the period,
			// time-save, on/off time and alarm-save members bound to items 1 to 6.
			panel.GetItem(9).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Getstr_PeriodF);
			panel.GetItem(9).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_PeriodF);
			panel.GetItem(9).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_PeriodF);

			panel.GetItem(10).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strDataTimeSaveF);
			panel.GetItem(10).ItemObject = new Menu_SetListVal_Handler(Device.Set_DataTimeSaveF);
			panel.GetItem(10).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;

			panel.GetItem(11).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_stronTimeF);
			panel.GetItem(11).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_onTimeF);
			panel.GetItem(11).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_onTimeF);

			panel.GetItem(12).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_stroffTimeF);
			panel.GetItem(12).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_offTimeF);
			panel.GetItem(12).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_offTimeF);

			panel.GetItem(14).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strDataAlarmSaveF);
			panel.GetItem(14).ItemObject = new Menu_SetListVal_Handler(Device.Set_DataAlarmSaveF);
			panel.GetItem(14).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;

			// Item 15 is a list choice like the on/off items, but its choices come from
			// DataAlarmSaveMode instead of OnOff.
			panel.GetItem(15).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strDataAlarmSaveMode);
			panel.GetItem(15).ItemObject = new Menu_SetListVal_Handler(Device.Set_DataAlarmSaveMode);
			panel.GetItem(15).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.DataAlarmSaveMode;

            panel.GetItem(16).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strPredTimeF);
            panel.GetItem(16).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_PredTimeF);
            panel.GetItem(16).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_PredTimeF);

            panel.GetItem(17).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strPostTimeF);
            panel.GetItem(17).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_PostTimeF);
            panel.GetItem(17).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_PostTimeF);
		}

		//----- настройка заставки ------
		private void  BeforeRedrawScrSavePanel(MenuVALMETRA.SubMenuPanel panel)
		{
			// Items 0 and 3 of the screen-saver panel are on/off choices with setters bound here.
			panel.GetItem(0).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strScrSaveOnEvent);
			panel.GetItem(0).ItemObject = new Menu_SetListVal_Handler(Device.Set_ScrSaveOnEvent);
			panel.GetItem(0).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;

			// Item 1 gets only a display string; no setter or choice list is bound to it here, and
			// the same holds for item 4.
			panel.GetItem(1).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strEventObject);

			panel.GetItem(3).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strScrSaveOnTime);
			panel.GetItem(3).ItemObject = new Menu_SetListVal_Handler(Device.Set_ScrSaveOnTime);
			panel.GetItem(3).ItemObjectCollection = SELVETIX.Variables.Constants_Enums.OnOff;

			panel.GetItem(4).GetValStr = new MenuVALMETRA.Menu_GetStrVal_Handler(Device.Get_strWaitTime);
		}

		/// <summary>
		/// Decides whether the load panel can be used. It returns true as soon as ProjectsStorage
		/// holds any folder other than the default project, the current project and "Users";
		/// otherwise it shows a warning and returns false.
		/// </summary>
		private bool ExecuteKonfLoad(MenuItemClass item)
		{
			int    j = 0;

			if(System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsStorage))
			{
				string[] projName = System.IO.Directory.GetDirectories(SELVETIX.Variables.Constants_Enums.ProjectsStorage + "\\");				
				for(int i = 0; i < projName.Length; i++)
				{
					// Reduces the full path to the folder name. For example, "S\\Proj1" has its
					// last backslash at index 1, its length 7 is greater than 2, and Substring(2)
					// gives "Proj1".
					j = projName[i].LastIndexOf("\\");
					if(projName[i].Length > j+1)
						projName[i] = projName[i].Substring(j+1);

					// "Users" is always excluded here. SetPrjName and SetNewPrjName rename a typed
					// "Users" to "U s e r s", so a saved project can never get this folder name.
					if(projName[i] != SELVETIX.Variables.Constants_Enums.DefaultPrjName && 
						projName[i] != Device.PrjName && 
						projName[i] != "Users")
						return true;
				}
			}
			// Reached when the storage folder is missing or when every folder was excluded.
			Message.ShowDialog(SELVETIX.Variables.Constants_Enums.NoProjectsText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
				(byte)MessageForm.ButtonsDefinition.OkButton);
			// Repaints only the panel area that the message box covered, so the menu under the
			// dialog is restored.
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			return false;
		}

		/// <summary>
		/// Loads the configuration named by item.Name, which BeforeRedrawKonfLoadPanel filled with
		/// a folder name, after a Yes/No confirmation.
		/// </summary>
		private bool ExecuteLoad(MenuItemClass item)
		{
			if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.LoadText, SELVETIX.Variables.Constants_Enums.LoadCaption, 
				(byte)(MessageForm.ButtonsDefinition.YesButton | MessageForm.ButtonsDefinition.NoButton)) == DialogResult.No)
			{
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, 
					Message.Size.Width, Message.Size.Height));
				return false;
			}
			// The Yes path repaints the covered area too, before the InfoBox appears.
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, 
				Message.Size.Width, Message.Size.Height));
			bool error = false;
			SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WaitKonfigLoadCaption, SELVETIX.Variables.Constants_Enums.WaitKonfigLoadText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			// Worker threads must be stopped before the project is replaced. If StopThreads fails,
			// nothing is loaded, the threads are not restarted, and the error message is shown.
			if(SELVETIX.Threads.StopThreads())
			{
				if(!Device.LoadProject(item.Name, false))
					error = true;

				// EditMode is cleared and the threads are restarted whether LoadProject succeeded
				// or not.
				Device.EditMode = false;

				SELVETIX.Threads.StartThreads();
			}
			else 
				error = true;

			if(error)
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ProjectLoadErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
			}
			else
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.LoadOkText, SELVETIX.Variables.Constants_Enums.LoadCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
			}

			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			Application.DoEvents();

			// Closes both the load panel and the contents of its grandparent panel. The method
			// returns true after a failed load as well.
			item.ParentPanel.ParentItem.ParentPanel.FillHide();
			item.ParentPanel.Hide();

			return true;
		}

		/// <summary>
		/// Fills the load panel with the names of the saved configurations and keeps new items from
		/// being added.
		/// </summary>
		private void  BeforeRedrawKonfLoadPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			ArrayList prjName = new ArrayList();
			string name = "";

			panel.CanAdded = false;

			// The loop stops before the last item, so every item except the last one is hidden
			// until a project name is assigned to it.
			for(int i = 0; i < panel.ItemsCount - 1; i++)
				panel.GetItem(i).Visible = false;
				
			int	j = 0;
				
			if(System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsStorage))
			{
				string[] projName1 = System.IO.Directory.GetDirectories(SELVETIX.Variables.Constants_Enums.ProjectsStorage + "\\");				
				for(int i = 0; i < projName1.Length; i++)
				{
					j = projName1[i].LastIndexOf("\\");
					if(projName1[i].Length > j+1)
						name = projName1[i].Substring(j+1);

					// Uses the same exclusions as ExecuteKonfLoad, so this panel lists exactly the
					// folders that made ExecuteKonfLoad return true.
					if(name != SELVETIX.Variables.Constants_Enums.DefaultPrjName && 
						name != Device.PrjName && 
						name != "Users")
						prjName.Add(name);
				}

				// Names are put into items in directory order. When GetItem returns null the panel
				// has run out of items, and the remaining names are not shown.
				for(int i = 0; i < prjName.Count; i++)
				{
					MenuItemClass it = panel.GetItem(i);
					if(it == null)
						break;

					it.Name = (string)prjName[i];
					it.Visible = true;
				}
			}
		}

		/// <summary>
		/// Saves the current configuration under a new name. It refuses when Device.LowMemory is
		/// set; otherwise the save itself happens in SetPrjName, which the keyboard calls.
		/// </summary>
		private bool ExecuteSave(MenuVALMETRA.MenuItemClass item)
		{
			if(this.Device.LowMemory)
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.MemWarningText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}

			// Places the keyboard beside the item, overlapping its right edge by 5 pixels.
			Keyboard.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
			Keyboard.ShowDialog("Имя конфигурации:", "", Device.Language, 0, 0, new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(this.SetPrjName));
			item.ParentPanel.Redraw();

			return true;
		}

		/// <summary>
		/// Keyboard callback for ExecuteSave. An empty entry does nothing, and "Users" is changed
		/// so it cannot clash with the folder of that name, which the listings exclude.
		/// </summary>
		private void SetPrjName(string Name)
		{
			if(Name == "")
				return;
			if(Name == "Users")
				Name = "U s e r s";

			// CheckName.Name is cleared first, so an empty value after Set_Name means the name was
			// rejected, not that an earlier name was left over.
			Device.CheckName.Name = "";
			Device.CheckName.Set_Name(Name);
			if(Device.CheckName.Name == "")
				return;

			// From here on the name checked by CheckName is used for both NewPrjName and the save.
			NewPrjName = Name = Device.CheckName.Name;
			// An existing folder with this name triggers an overwrite prompt. Answering No returns
			// before anything is written.
			if(System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsStorage + "\\" + Name))
				if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ProjectAlreadyExistsText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)(MessageForm.ButtonsDefinition.YesButton | MessageForm.ButtonsDefinition.NoButton)) == DialogResult.No)
					return;
				
			SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WaitKonfigSaveCaption, SELVETIX.Variables.Constants_Enums.WaitKonfigSaveText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();

			// EditMode is set before saving. Unlike a load, this path does not stop the worker
			// threads.
			Device.EditMode = true;

			Device.SaveProject(Name, true, false);

			Message.ShowDialog(SELVETIX.Variables.Constants_Enums.SaveOkText, SELVETIX.Variables.Constants_Enums.SaveCaption, 
				(byte)MessageForm.ButtonsDefinition.OkButton);
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
		}

		/// <summary>
		/// Creates a new configuration: it loads the default project and saves it under a name the
		/// user types. It refuses when memory is low and asks for confirmation with the load text,
		/// because the current configuration will be replaced.
		/// </summary>
		private bool ExecuteNew(MenuItemClass item)
		{
			if(this.Device.LowMemory)
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.MemWarningText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.LoadText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
				(byte)(MessageForm.ButtonsDefinition.YesButton | MessageForm.ButtonsDefinition.NoButton)) == DialogResult.No)
			{
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, 
					Message.Size.Width, Message.Size.Height));
				return false;
			}
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, 
				Message.Size.Width, Message.Size.Height));

			// NewPrjName is reset so that a name from an earlier call cannot be reused if the
			// keyboard supplies none.
			NewPrjName = "";
			Keyboard.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
			Keyboard.ShowDialog("Имя новой конфигурации:", "", Device.Language, 0, 0, new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(this.SetNewPrjName));
			item.ParentPanel.Redraw();

			// Checks the name that SetNewPrjName stored while the keyboard dialog was open. This
			// relies on the callback having run before ShowDialog returns. An empty result from
			// CheckName ends the method before the threads are stopped.
			Device.CheckName.Name = "";
			Device.CheckName.Set_Name(NewPrjName);
			if(Device.CheckName.Name == "")
				return false;
			NewPrjName = Device.CheckName.Name;

			SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WaitKonfigLoadCaption, SELVETIX.Variables.Constants_Enums.WaitKonfigLoadText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();

			// If the threads cannot be stopped, the InfoBox is hidden and the method returns
			// without loading anything.
			if(!SELVETIX.Threads.StopThreads())
			{
				SELVETIX.MainForm.MForm.InfoBox.Hide();
				return false;
			}

			// Only this call passes true as the second LoadProject argument; the other loads pass
			// false.
			if(!Device.LoadProject(SELVETIX.Variables.Constants_Enums.DefaultPrjName, true))
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ProjectLoadErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
			}
			else
			{
				// The copy is saved under the new name only when the default project loaded.
				Device.SaveProject(NewPrjName, true, false);
			}

			// EditMode is set and the threads are restarted after both outcomes of the load.
			Device.EditMode = true;
			SELVETIX.Threads.StartThreads();
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();

			System.Windows.Forms.Application.DoEvents();

			// Unlike ExecuteLoad, this keeps the current panel open and repaints it.
			item.ParentPanel.FillHide();
			item.ParentPanel.Redraw();

			return true;
		}

		/// <summary>
		/// Only records the name typed for ExecuteNew; the saving is done by ExecuteNew. If the
		/// user refuses to overwrite an existing folder, NewPrjName stays empty.
		/// </summary>
		private void SetNewPrjName(string Name)
		{
			NewPrjName = "";
			if(Name == "Users")
				Name = "U s e r s";

			if(System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsStorage + "\\" + Name))
				if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ProjectAlreadyExistsText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)(MessageForm.ButtonsDefinition.YesButton | MessageForm.ButtonsDefinition.NoButton)) == DialogResult.No)
					return;

			NewPrjName = Name;
		}

		/// <summary>
		/// Deletes the selected configuration after confirmation. It removes the database entry
		/// first, then the project folder, then the reports folder if one exists. The watchdog
		/// timer is stopped for the whole operation.
		/// </summary>
		private bool ExecuteKonfDel(MenuItemClass item)
		{
			if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.DelKonfText, SELVETIX.Variables.Constants_Enums.DelKonfCaption, 
				(byte)(MessageForm.ButtonsDefinition.YesButton | MessageForm.ButtonsDefinition.NoButton)) == DialogResult.No)
			{
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}

			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));

			Device.WatchDog.StopTimer();
			SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WaitKonfigDelCaption, SELVETIX.Variables.Constants_Enums.WaitKonfigDelText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			if(System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsStorage + "\\" + item.Name))
			{
				// The folders are deleted only after DataBase.Del succeeds. If it fails, the
				// folders stay and an error event with LastErrorMsg is raised.
				if(Device.DataBase.Del(item.Name))
				{
					// One try covers both recursive deletes. Any exception raises an error event
					// naming the project and shows the error message.
					try
					{
						System.IO.Directory.Delete(SELVETIX.Variables.Constants_Enums.ProjectsStorage + "\\" + item.Name, true);
						if(System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ReportsStorage + "\\" + item.Name))
							System.IO.Directory.Delete(SELVETIX.Variables.Constants_Enums.ReportsStorage + "\\" + item.Name, true);
						// The success event is raised only after both folders are gone.
						SELVETIX.Variables.Constants_Enums.SetEVENTEvent(this, new SELVETIX.EVENTEventArgs("Конфигурация '"+item.Name+"' удалена.", 0));
						Message.ShowDialog(SELVETIX.Variables.Constants_Enums.DelKonfOkText, SELVETIX.Variables.Constants_Enums.DelKonfCaption, 
							(byte)MessageForm.ButtonsDefinition.OkButton);
					}
					catch(System.Exception err)
					{
						SELVETIX.Variables.Constants_Enums.SetErrorEvent(this, new SELVETIX.ErrorEventArgs("Ошибка удаления проекта <"+item.Name+">. "+err.Message, 0));
						Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ErrorCaption, SELVETIX.Variables.Constants_Enums.DelKonfCaption, 
							(byte)MessageForm.ButtonsDefinition.OkButton);
					}
				}
				else
				{
					SELVETIX.Variables.Constants_Enums.SetErrorEvent(null, new SELVETIX.ErrorEventArgs("Ошибка удаления базы данных удаляемого архива."+Device.DataBase.LastErrorMsg, 0));
					Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ErrorCaption, SELVETIX.Variables.Constants_Enums.DelKonfCaption, 
						(byte)MessageForm.ButtonsDefinition.OkButton);
				}
			}
			// All paths reach this point, including the case where the project folder did not
			// exist; that case shows no message.
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			Application.DoEvents();
			item.ParentPanel.Hide();

			// Re-arms the watchdog that was stopped at the start, on every path that gets past the
			// confirmation.
			Device.WatchDog.PinTimer();
			Device.WatchDog.SetTimer();

			return true;
		}

		//----- копия конфигурации с/на usb-flash 
		private bool ExecuteUSBKonfLoad(MenuItemClass item)
		{
			// Checks that the USB disk and its projects folder exist, and that the folder holds at
			// least one importable project, before the USB load panel is used.
			if(!System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.USBStorageDir))
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.NoUSBflashDiskText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			if(!System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsUSB))
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.NoUSBflashDirText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}

			int    j = 0;

			// The current project is not excluded here, because these folders are on the USB disk,
			// not in local storage.
			string[] projName = System.IO.Directory.GetDirectories(SELVETIX.Variables.Constants_Enums.ProjectsUSB + "\\");				
			for(int i = 0; i < projName.Length; i++)
			{
				j = projName[i].LastIndexOf("\\");
				if(projName[i].Length > j+1)
					projName[i] = projName[i].Substring(j+1);

				if(projName[i] != SELVETIX.Variables.Constants_Enums.DefaultPrjName && 
					projName[i] != "Users")
					return true;
			}

			Message.ShowDialog(SELVETIX.Variables.Constants_Enums.NoUSBflashDirText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
				(byte)MessageForm.ButtonsDefinition.OkButton);

			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			return false;
		}

		/// <summary>
		/// Imports the configuration named by item.Name from the USB disk. It loads the
		/// configuration from the USB folder and then saves it into local storage.
		/// </summary>
		private bool ExecuteUSBLoad(MenuItemClass item)
		{
			if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.LoadText, SELVETIX.Variables.Constants_Enums.LoadCaption, 
				(byte)(MessageForm.ButtonsDefinition.YesButton | MessageForm.ButtonsDefinition.NoButton)) == DialogResult.No)
			{
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, 
					Message.Size.Width, Message.Size.Height));
				return false;
			}
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, 
				Message.Size.Width, Message.Size.Height));

			// Asks before overwriting a local project with the same name; No returns false.
			if(System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsStorage + "\\" + item.Name))
				if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ProjectAlreadyExistsText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)(MessageForm.ButtonsDefinition.YesButton | MessageForm.ButtonsDefinition.NoButton)) == DialogResult.No)
				{
					item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, 
						Message.Size.Width, Message.Size.Height));
					return false;
				}
			bool error = false;
			SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WaitKonfigLoadCaption, SELVETIX.Variables.Constants_Enums.WaitKonfigLoadText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			if(SELVETIX.Threads.StopThreads())
			{
				// PrjDir points at the USB folder only while LoadProject runs. It is reset before
				// SaveProject, so the save goes to ProjectsStorage and not back to the USB disk.
				SELVETIX.Variables.Constants_Enums.PrjDir = SELVETIX.Variables.Constants_Enums.ProjectsUSB + "\\";
				if(!Device.LoadProject(item.Name, false))
					error = true;
				SELVETIX.Variables.Constants_Enums.PrjDir = SELVETIX.Variables.Constants_Enums.ProjectsStorage + "\\";
				// Saves only after a successful load. The third argument is true here, while local
				// saves pass false.
				if(!error)
					Device.SaveProject(item.Name, true, true);

				Device.EditMode = false;

				SELVETIX.Threads.StartThreads();
			}
			else 
				error = true;

			if(error)
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ProjectLoadErrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
			}
			else
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.LoadOkText, SELVETIX.Variables.Constants_Enums.LoadCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
			}
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			Application.DoEvents();

			item.ParentPanel.ParentItem.ParentPanel.FillHide();
			item.ParentPanel.Hide();

			return true;
		}

		/// <summary>
		/// Lists the projects on the USB disk for the import panel, with the same hiding and
		/// filling rules as BeforeRedrawKonfLoadPanel but without excluding the current project.
		/// </summary>
		private void  BeforeRedrawUSBKonfLoadPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			ArrayList prjName = new ArrayList();
			string name = "";

			panel.CanAdded = false;

			for(int i = 0; i < panel.ItemsCount - 1; i++)
				panel.GetItem(i).Visible = false;
				
			int	j = 0;
				
			if(System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsUSB))
			{
				string[] projName1 = System.IO.Directory.GetDirectories(SELVETIX.Variables.Constants_Enums.ProjectsUSB + "\\");				
				for(int i = 0; i < projName1.Length; i++)
				{
					j = projName1[i].LastIndexOf("\\");
					if(projName1[i].Length > j+1)
						name = projName1[i].Substring(j+1);

					if(name != SELVETIX.Variables.Constants_Enums.DefaultPrjName && 
						name != "Users")
						prjName.Add(name);
				}

				for(int i = 0; i < prjName.Count; i++)
				{
					MenuItemClass it = panel.GetItem(i);
					if(it == null)
						break;

					it.Name = (string)prjName[i];
					it.Visible = true;
				}
			}
		}

		/// <summary>
		/// Copies the current configuration to the USB disk. It creates the USB projects folder if
		/// it is missing and opens the keyboard with the current project name already filled in.
		/// </summary>
		private bool ExecuteUSBSave(MenuVALMETRA.MenuItemClass item)
		{
			if(!System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.USBStorageDir))
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.NoUSBflashDiskText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}

			if(!System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsUSB))
				System.IO.Directory.CreateDirectory(SELVETIX.Variables.Constants_Enums.ProjectsUSB);

			Keyboard.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
			Keyboard.ShowDialog("Задайте имя конфигурации:", Device.PrjName, Device.Language, 0, 0, new Menu.VirtualKeyboard.VirtualKeyboardFullForm.Set_Val_Handler(this.SetUSBPrjName));
			item.ParentPanel.Redraw();

			return true;
		}

		/// <summary>
		/// Keyboard callback for ExecuteUSBSave. Device.PrjName is saved at the start and restored
		/// at the end, so whatever name SaveProject sets there, the device keeps its current
		/// project name.
		/// </summary>
		private void SetUSBPrjName(string Name)
		{
			string curPrjName = Device.PrjName;
			Device.CheckName.Name = "";
			Device.CheckName.Set_Name(Name);
			if(Device.CheckName.Name == "")
				return;
			NewUSBName = Device.CheckName.Name;

			if(System.IO.Directory.Exists(SELVETIX.Variables.Constants_Enums.ProjectsUSB + "\\" + Name))
				if(Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ProjectAlreadyExistsText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
					(byte)(MessageForm.ButtonsDefinition.YesButton | MessageForm.ButtonsDefinition.NoButton)) == DialogResult.No)
					return;
				
			SELVETIX.MainForm.MForm.InfoBox.Show(SELVETIX.Variables.Constants_Enums.WaitKonfigSaveCaption, SELVETIX.Variables.Constants_Enums.WaitKonfigSaveText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();

			// PrjDir is switched to the USB folder for the save and reset to ProjectsStorage
			// afterwards, on both the success and the failure path.
			SELVETIX.Variables.Constants_Enums.PrjDir = SELVETIX.Variables.Constants_Enums.ProjectsUSB + "\\";

			// The thread priority is lowered during the copy and then set to Normal, not to the
			// value it had before.
			System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
			if(!Device.SaveProject(NewUSBName, true, true))
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.SaveSettingsErrText, SELVETIX.Variables.Constants_Enums.USBflashCopyCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
			}
			else
			{
				Message.ShowDialog(SELVETIX.Variables.Constants_Enums.USBflashCopyText, SELVETIX.Variables.Constants_Enums.USBflashCopyCaption, 
					(byte)MessageForm.ButtonsDefinition.OkButton);
			}
			System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;

			Device.PrjName = curPrjName;
			SELVETIX.Variables.Constants_Enums.PrjDir = SELVETIX.Variables.Constants_Enums.ProjectsStorage + "\\";

			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
		}

		/// <summary>
		/// Opens AddDiskrForm next to the item with Device.AddEventObject as its handler, then
		/// repaints the panel.
		/// </summary>
		private bool AddScreenSygnalData(MenuVALMETRA.MenuItemClass item)
		{
			AddDiskrForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
			AddDiskrForm.ShowDialog(new Menu.AddData_Handler(Device.AddEventObject), true, true);
			item.ParentPanel.Redraw();

			return true;
		}

		/// <summary>
		/// Adds a user with an empty name, up to Device.MaxUsersCount, and saves the new user's
		/// settings at once. It reads the last list element because AddUser appends. For example,
		/// with a limit of 8, a seventh user can be added while six exist, but with eight existing
		/// users the warning is shown and false is returned.
		/// </summary>
		private bool AddUser(MenuVALMETRA.MenuItemClass item)
		{
			if(AccessC.User.Count < Device.MaxUsersCount)
			{
				AccessC.AddUser("");
				((SELVETIX.Variables.Identify_User_class.UserClass)AccessC.User[AccessC.User.Count - 1]).SaveSettings();
				item.ParentPanel.Redraw();
				return true;
			}

			Message.ShowDialog(SELVETIX.Variables.Constants_Enums.ExtLimitStrText, SELVETIX.Variables.Constants_Enums.WarningCaption, 
				(byte)MessageForm.ButtonsDefinition.OkButton);
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			return false;

		}
	}
}
