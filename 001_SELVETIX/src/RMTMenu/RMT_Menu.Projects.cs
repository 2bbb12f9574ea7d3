/*
 * Wires the device's menu panels to the Device settings and manages stored configurations, both
 * internal and on a USB drive, plus the user list. BeforeRedraw methods fill a panel before it is
 * drawn: they bind items to Device getters and setters, or list project folders as item names.
 * Execute methods run when an item is chosen: each confirms through Message, repaints the area the
 * dialog covered, and for a load stops the worker threads, calls Device.LoadProject, then restarts
 * them. Name entry goes through Keyboard dialogs, which call SetPrjName, SetNewPrjName or
 * SetUSBPrjName. Those share NewPrjName, NewUSBName, Device.CheckName and the global PrjDir, which
 * a USB load or USB save switches to the USB folder and sets back to internal storage afterwards.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SELVETIX;
using SELVETIX.Variables;
using Variables = SELVETIX.Variables;
using MenuVALMETRA;

namespace RMTMenu
{
	public partial class RMT_Menu
	{
		/// <summary>
		/// Binds each item of the recording panel to its Device accessors. On/off and mode items
		/// get a string getter, a Menu_SetListVal_Handler setter and the list of choices in
		/// ItemObjectCollection. Time items instead get a TimeSForm getter in ItemObject1 and a
		/// setter in ItemObject. Items 0, 7 and 11 get no binding here.
		/// </summary>
		private void BeforeRedrawRegistrPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			panel.GetItem(1).GetValStr = Device.Get_strDataConstSave;
			panel.GetItem(1).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(Device.Set_DataConstSave);
			panel.GetItem(1).ItemObjectCollection = Variables.Constants_Enums.OnOff;
			panel.GetItem(2).GetValStr = Device.Get_strDataTimeSave;
			panel.GetItem(2).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(Device.Set_DataTimeSave);
			panel.GetItem(2).ItemObjectCollection = Variables.Constants_Enums.OnOff;
			panel.GetItem(3).GetValStr = Device.Get_stronTime;
			panel.GetItem(3).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_onTime);
			panel.GetItem(3).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_onTime);
			panel.GetItem(4).GetValStr = Device.Get_stroffTime;
			panel.GetItem(4).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_offTime);
			panel.GetItem(4).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_offTime);
			panel.GetItem(5).GetValStr = Device.Get_strDataAlarmSave;
			panel.GetItem(5).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(Device.Set_DataAlarmSave);
			panel.GetItem(5).ItemObjectCollection = Variables.Constants_Enums.OnOff;
			panel.GetItem(6).GetValStr = Device.Get_strDataButtonSave;
			panel.GetItem(6).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(Device.Set_DataButtonSave);
			panel.GetItem(6).ItemObjectCollection = Variables.Constants_Enums.OnOff;
			panel.GetItem(8).GetValStr = Device.Get_strDataTimeSaveF;
			panel.GetItem(8).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(Device.Set_DataTimeSaveF);
			panel.GetItem(8).ItemObjectCollection = Variables.Constants_Enums.OnOff;
			panel.GetItem(9).GetValStr = Device.Get_stronTimeF;
			panel.GetItem(9).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_onTimeF);
			panel.GetItem(9).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_onTimeF);
			panel.GetItem(10).GetValStr = Device.Get_stroffTimeF;
			panel.GetItem(10).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_offTimeF);
			panel.GetItem(10).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_offTimeF);
			panel.GetItem(12).GetValStr = Device.Get_strDataAlarmSaveF;
			panel.GetItem(12).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(Device.Set_DataAlarmSaveF);
			panel.GetItem(12).ItemObjectCollection = Variables.Constants_Enums.OnOff;
			// Unlike the other list items, this one offers the DataAlarmSaveMode choices rather
			// than OnOff.
			panel.GetItem(13).GetValStr = Device.Get_strDataAlarmSaveMode;
			panel.GetItem(13).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(Device.Set_DataAlarmSaveMode);
			panel.GetItem(13).ItemObjectCollection = Variables.Constants_Enums.DataAlarmSaveMode;
			panel.GetItem(14).GetValStr = Device.Get_strPredTimeF;
			panel.GetItem(14).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_PredTimeF);
			panel.GetItem(14).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_PredTimeF);
			panel.GetItem(15).GetValStr = Device.Get_strPostTimeF;
			panel.GetItem(15).ItemObject1 = new Menu.TimeSForm.Get_Val_Handler(Device.Get_PostTimeF);
			panel.GetItem(15).ItemObject = new Menu.TimeSForm.Set_Val_Handler(Device.Set_PostTimeF);
		}

		/// <summary>
		/// Only items 0 and 3 get setters here; items 1 and 4 get just a display string.
		/// </summary>
		private void BeforeRedrawScrSavePanel(MenuVALMETRA.SubMenuPanel panel)
		{
			panel.GetItem(0).GetValStr = Device.Get_strScrSaveOnEvent;
			panel.GetItem(0).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(Device.Set_ScrSaveOnEvent);
			panel.GetItem(0).ItemObjectCollection = Variables.Constants_Enums.OnOff;
			panel.GetItem(1).GetValStr = Device.Get_strEventObject;
			panel.GetItem(3).GetValStr = Device.Get_strScrSaveOnTime;
			panel.GetItem(3).ItemObject = new MenuVALMETRA.Menu_SetListVal_Handler(Device.Set_ScrSaveOnTime);
			panel.GetItem(3).ItemObjectCollection = Variables.Constants_Enums.OnOff;
			panel.GetItem(4).GetValStr = Device.Get_strWaitTime;
		}

		/// <summary>
		/// Returns true as soon as one loadable project folder is found in internal storage. It
		/// returns false, after a warning, when the storage folder is missing or no folder
		/// qualifies.
		/// </summary>
		private bool ExecuteKonfLoad(MenuVALMETRA.MenuItemClass item)
		{
			int num = 0;
			if (Directory.Exists(Variables.Constants_Enums.ProjectsStorage))
			{
				string[] directories = Directory.GetDirectories(Variables.Constants_Enums.ProjectsStorage + "\\");
				for (int i = 0; i < directories.Length; i++)
				{
					// Reduces the full path to its last segment, e.g. "...\Projects\Line1" has its
					// last separator just before "Line1", so Substring keeps "Line1". A path
					// ending in a separator is left whole.
					num = directories[i].LastIndexOf(Path.DirectorySeparatorChar);
					if (directories[i].Length > num + 1)
					{
						directories[i] = directories[i].Substring(num + 1);
					}
					// The default project, the project now loaded and the "Users" folder are not
					// offered for loading, so they don't count.
					if (directories[i] != Variables.Constants_Enums.DefaultPrjName && directories[i] != Device.PrjName && directories[i] != "Users")
					{
						return true;
					}
				}
			}
			// Reached when the storage folder is missing or none of its folders qualifies.
			Message.ShowDialog(Variables.Constants_Enums.NoProjectsText, Variables.Constants_Enums.WarningCaption, 1);
			// Repaints the part of the panel that lay under the dialog's bounds.
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			return false;
		}

		/// <summary>
		/// Loads the internal project whose folder name is item.Name, as set by
		/// BeforeRedrawKonfLoadPanel. Answering No to the confirmation aborts with false. Otherwise
		/// the method returns true and closes the menus, whether or not the load succeeded.
		/// </summary>
		private bool ExecuteLoad(MenuVALMETRA.MenuItemClass item)
		{
			if (Message.ShowDialog(Variables.Constants_Enums.LoadText, Variables.Constants_Enums.LoadCaption, 0) == DialogResult.No)
			{
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			bool flag = false;
			SELVETIX.MainForm.MForm.InfoBox.Show(Variables.Constants_Enums.WaitKonfigLoadCaption, Variables.Constants_Enums.WaitKonfigLoadText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			// The project is loaded only while the worker threads are stopped, and the threads are
			// restarted only if StopThreads succeeded. A failure of either step sets flag and
			// shows the load error.
			if (SELVETIX.Threads.StopThreads())
			{
				if (!Device.LoadProject(item.Name, false))
				{
					flag = true;
				}
				SELVETIX.Threads.StartThreads();
			}
			else
			{
				flag = true;
			}
			if (flag)
			{
				Message.ShowDialog(Variables.Constants_Enums.ProjectLoadErrText, Variables.Constants_Enums.WarningCaption, 1);
			}
			else
			{
				Message.ShowDialog(Variables.Constants_Enums.LoadOkText, Variables.Constants_Enums.LoadCaption, 1);
			}
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			Application.DoEvents();
			// Hides both the panel above the list and the list panel itself.
			item.ParentPanel.ParentItem.ParentPanel.FillHide();
			item.ParentPanel.Hide();
			return true;
		}

		/// <summary>
		/// Rebuilds the list of loadable internal projects. Every item except the last is hidden
		/// first, then one item per qualifying folder is named and shown. For example, with folders
		/// for the default project, the current project and "Line1", only item 0 becomes visible,
		/// named "Line1". If there are more names than items, filling stops at the first index for
		/// which GetItem returns null. If the storage folder is missing, all items but the last
		/// stay hidden.
		/// </summary>
		private void BeforeRedrawKonfLoadPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			ArrayList arrayList = new ArrayList();
			string text = "";
			panel.CanAdded = false;
			int i;
			for (i = 0; i < panel.ItemsCount - 1; i++)
			{
				panel.GetItem(i).Visible = false;
			}
			int num = 0;
			if (Directory.Exists(Variables.Constants_Enums.ProjectsStorage))
			{
				string[] directories = Directory.GetDirectories(Variables.Constants_Enums.ProjectsStorage + "\\");
				for (int j = 0; j < directories.Length; j++)
				{
					num = directories[j].LastIndexOf(Path.DirectorySeparatorChar);
					if (directories[j].Length > num + 1)
					{
						text = directories[j].Substring(num + 1);
					}
					// text keeps its previous value when a path ends in a separator, so that entry
					// repeats the last accepted name or is the empty string.
					if (text != Variables.Constants_Enums.DefaultPrjName && text != Device.PrjName && text != "Users")
					{
						arrayList.Add(text);
					}
				}
				for (i = 0; i < arrayList.Count; i++)
				{
					MenuVALMETRA.MenuItemClass item = panel.GetItem(i);
					if (item == null)
					{
						break;
					}
					item.Name = (string)arrayList[i];
					item.Visible = true;
				}
			}
		}

		/// <summary>
		/// Refuses to save when Device.LowMemory is set. Otherwise it opens an empty keyboard next
		/// to the item, and SetPrjName does the save with the entered text. It returns true even
		/// when nothing ends up saved.
		/// </summary>
		private bool ExecuteSave(MenuVALMETRA.MenuItemClass item)
		{
			if (Device.LowMemory)
			{
				Message.ShowDialog(Variables.Constants_Enums.MemWarningText, Variables.Constants_Enums.WarningCaption, 1);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			// Places the keyboard just left of the item's right edge, at the item's top.
			Keyboard.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
			Keyboard.ShowDialog("Имя конфигурации:", "", Device.Language, 0.0, 0.0, SetPrjName);
			item.ParentPanel.Redraw();
			return true;
		}

		/// <summary>
		/// Saves the current configuration to internal storage under the entered name. An empty
		/// entry does nothing.
		/// </summary>
		private void SetPrjName(string Name)
		{
			if (Name == "")
			{
				return;
			}
			// "Users" is the folder that the list panels exclude, so that name is swapped for a
			// spaced form.
			if (Name == "Users")
			{
				Name = "U s e r s";
			}
			// Clearing Name first means an empty Name after Set_Name shows that CheckName rejected
			// the input, not that an earlier value was left behind.
			Device.CheckName.Name = "";
			Device.CheckName.Set_Name(Name);
			if (Device.CheckName.Name == "")
			{
				return;
			}
			Name = Device.CheckName.Name;
			// Overwriting an existing folder needs a Yes; No abandons the save.
			if (Directory.Exists(Variables.Constants_Enums.ProjectsStorage + "\\" + Name) && Message.ShowDialog(Variables.Constants_Enums.ProjectAlreadyExistsText, Variables.Constants_Enums.WarningCaption, 0) == DialogResult.No)
			{
				return;
			}
			SELVETIX.MainForm.MForm.InfoBox.Show(Variables.Constants_Enums.WaitKonfigSaveCaption, Variables.Constants_Enums.WaitKonfigSaveText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			if (!Device.SaveProject(Name, true, false))
			{
				Message.ShowDialog(Variables.Constants_Enums.SaveSettingsErrText, Variables.Constants_Enums.SaveCaption, 1);
			}
			else
			{
				Message.ShowDialog(Variables.Constants_Enums.SaveOkText, Variables.Constants_Enums.SaveCaption, 1);
			}
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
		}

		/// <summary>
		/// Creates a new configuration by loading the default project and saving it under a new
		/// name. It refuses when memory is low and when the user declines the confirmation.
		/// </summary>
		private bool ExecuteNew(MenuVALMETRA.MenuItemClass item)
		{
			if (Device.LowMemory)
			{
				Message.ShowDialog(Variables.Constants_Enums.MemWarningText, Variables.Constants_Enums.WarningCaption, 1);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			if (Message.ShowDialog(Variables.Constants_Enums.LoadText, Variables.Constants_Enums.WarningCaption, 0) == DialogResult.No)
			{
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			// Reset so that a name from an earlier run is not reused when the keyboard callback
			// doesn't set one.
			NewPrjName = "";
			Keyboard.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
			Keyboard.ShowDialog("Имя новой конфигурации:", "", Device.Language, 0.0, 0.0, SetNewPrjName);
			item.ParentPanel.Redraw();
			// The raw name kept by SetNewPrjName is passed through CheckName here. An empty
			// result, as when the user declined an overwrite, ends the method with false before
			// any threads are touched.
			Device.CheckName.Name = "";
			Device.CheckName.Set_Name(NewPrjName);
			if (Device.CheckName.Name == "")
			{
				return false;
			}
			NewPrjName = Device.CheckName.Name;
			SELVETIX.MainForm.MForm.InfoBox.Show(Variables.Constants_Enums.WaitKonfigLoadCaption, Variables.Constants_Enums.WaitKonfigLoadText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			// If the threads can't be stopped, only the info box is hidden; threads are not
			// restarted and nothing is loaded.
			if (!SELVETIX.Threads.StopThreads())
			{
				SELVETIX.MainForm.MForm.InfoBox.Hide();
				return false;
			}
			// The true argument is passed only for this default load. The result of saving under
			// the new name is not checked, so the success path shows no message.
			if (!Device.LoadProject(Variables.Constants_Enums.DefaultPrjName, true))
			{
				Message.ShowDialog(Variables.Constants_Enums.ProjectLoadErrText, Variables.Constants_Enums.WarningCaption, 1);
			}
			else
			{
				Device.SaveProject(NewPrjName, true, false);
			}
			SELVETIX.Threads.StartThreads();
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			Application.DoEvents();
			item.ParentPanel.FillHide();
			item.ParentPanel.Redraw();
			return true;
		}

		/// <summary>
		/// Keyboard callback for ExecuteNew. It leaves NewPrjName empty when the user declines to
		/// overwrite an existing folder, and otherwise stores the name.
		/// </summary>
		private void SetNewPrjName(string Name)
		{
			NewPrjName = "";
			if (Name == "Users")
			{
				Name = "U s e r s";
			}
			// The folder is looked up under the name as ExecuteNew will check it.
			Device.CheckName.Name = "";
			Device.CheckName.Set_Name(Name);
			if (Device.CheckName.Name != "" && Directory.Exists(Variables.Constants_Enums.ProjectsStorage + "\\" + Device.CheckName.Name) && Message.ShowDialog(Variables.Constants_Enums.ProjectAlreadyExistsText, Variables.Constants_Enums.WarningCaption, 0) == DialogResult.No)
			{
				return;
			}
			// Stores the name as it was before CheckName (only "Users" has been substituted);
			// ExecuteNew runs it through CheckName again.
			NewPrjName = Name;
		}

		/// <summary>
		/// Deletes the chosen project after confirmation. The database entries go first, through
		/// DataBase.Del, and the project folder is removed only if that succeeds, followed by its
		/// report folder if one exists. Both failure paths raise an error event and show a dialog.
		/// If the project folder is already gone, nothing is deleted and no message appears. The
		/// watchdog timer is stopped for the whole operation and restarted on every path after
		/// confirmation, and the method then returns true.
		/// </summary>
		private bool ExecuteKonfDel(MenuVALMETRA.MenuItemClass item)
		{
			if (Message.ShowDialog(Variables.Constants_Enums.DelKonfText, Variables.Constants_Enums.DelKonfCaption, 0) == DialogResult.No)
			{
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			Device.WatchDog.StopTimer();
			SELVETIX.MainForm.MForm.InfoBox.Show(Variables.Constants_Enums.WaitKonfigDelCaption, Variables.Constants_Enums.WaitKonfigDelText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			if (Directory.Exists(Variables.Constants_Enums.ProjectsStorage + "\\" + item.Name))
			{
				if (Device.DataBase.Del(item.Name))
				{
					try
					{
						// Recursive delete. An exception here or in the report-folder delete is
						// caught below, so the watchdog is still restarted.
						Directory.Delete(Variables.Constants_Enums.ProjectsStorage + "\\" + item.Name, true);
						if (Directory.Exists(Variables.Constants_Enums.ReportsStorage + "\\" + item.Name))
						{
							Directory.Delete(Variables.Constants_Enums.ReportsStorage + "\\" + item.Name, true);
						}
						Variables.Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Конфигурация '" + item.Name + "' удалена.", 0));
						Message.ShowDialog(Variables.Constants_Enums.DelKonfOkText, Variables.Constants_Enums.DelKonfCaption, 1);
					}
					catch (Exception ex)
					{
						Variables.Constants_Enums.SetErrorEvent(this, new SELVETIX.ErrorEventArgs("Ошибка удаления проекта <" + item.Name + ">. " + ex.Message, 0));
						Message.ShowDialog(Variables.Constants_Enums.ErrorCaption, Variables.Constants_Enums.DelKonfCaption, 1);
					}
				}
				else
				{
					Variables.Constants_Enums.SetErrorEvent(null, new SELVETIX.ErrorEventArgs("Ошибка удаления базы данных удаляемого архива." + Device.DataBase.LastErrorMsg, 0));
					Message.ShowDialog(Variables.Constants_Enums.ErrorCaption, Variables.Constants_Enums.DelKonfCaption, 1);
				}
			}
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			Application.DoEvents();
			item.ParentPanel.Hide();
			Device.WatchDog.PinTimer();
			Device.WatchDog.SetTimer();
			return true;
		}

		/// <summary>
		/// Same check as ExecuteKonfLoad, for the USB drive. It first checks the drive root, then
		/// the projects folder, each with its own warning. The currently loaded project name is not
		/// excluded here, so it can be brought in from USB.
		/// </summary>
		private bool ExecuteUSBKonfLoad(MenuVALMETRA.MenuItemClass item)
		{
			if (!Directory.Exists(Variables.Constants_Enums.USBStorageDir))
			{
				Message.ShowDialog(Variables.Constants_Enums.NoUSBflashDiskText, Variables.Constants_Enums.WarningCaption, 1);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			if (!Directory.Exists(Variables.Constants_Enums.ProjectsUSB))
			{
				Message.ShowDialog(Variables.Constants_Enums.NoUSBflashDirText, Variables.Constants_Enums.WarningCaption, 1);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			int num = 0;
			string[] directories = Directory.GetDirectories(Variables.Constants_Enums.ProjectsUSB + "\\");
			for (int i = 0; i < directories.Length; i++)
			{
				num = directories[i].LastIndexOf(Path.DirectorySeparatorChar);
				if (directories[i].Length > num + 1)
				{
					directories[i] = directories[i].Substring(num + 1);
				}
				if (directories[i] != Variables.Constants_Enums.DefaultPrjName && directories[i] != "Users")
				{
					return true;
				}
			}
			Message.ShowDialog(Variables.Constants_Enums.NoUSBflashDirText, Variables.Constants_Enums.WarningCaption, 1);
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			return false;
		}

		/// <summary>
		/// Imports a project from the USB drive into internal storage. It asks for a second
		/// confirmation when a local folder of the same name already exists. As in ExecuteLoad, it
		/// returns true and closes the menus once the user has accepted, whether or not the load
		/// worked.
		/// </summary>
		private bool ExecuteUSBLoad(MenuVALMETRA.MenuItemClass item)
		{
			if (Message.ShowDialog(Variables.Constants_Enums.LoadText, Variables.Constants_Enums.LoadCaption, 0) == DialogResult.No)
			{
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			if (Directory.Exists(Variables.Constants_Enums.ProjectsStorage + "\\" + item.Name) && Message.ShowDialog(Variables.Constants_Enums.ProjectAlreadyExistsText, Variables.Constants_Enums.WarningCaption, 0) == DialogResult.No)
			{
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			bool flag = false;
			SELVETIX.MainForm.MForm.InfoBox.Show(Variables.Constants_Enums.WaitKonfigLoadCaption, Variables.Constants_Enums.WaitKonfigLoadText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			if (SELVETIX.Threads.StopThreads())
			{
				// PrjDir points at the USB folder only while LoadProject runs, so the
				// configuration is read from the flash drive. It is set back to internal storage
				// before SaveProject, so the loaded configuration is then written locally under
				// the same name. The save is skipped when the load failed.
				Variables.Constants_Enums.PrjDir = Variables.Constants_Enums.ProjectsUSB + "\\";
				if (!Device.LoadProject(item.Name, false))
				{
					flag = true;
				}
				Variables.Constants_Enums.PrjDir = Variables.Constants_Enums.ProjectsStorage + "\\";
				if (!flag)
				{
					Device.SaveProject(item.Name, true, true);
				}
				// Threads are restarted only on the branch where StopThreads succeeded.
				SELVETIX.Threads.StartThreads();
			}
			else
			{
				flag = true;
			}
			if (flag)
			{
				Message.ShowDialog(Variables.Constants_Enums.ProjectLoadErrText, Variables.Constants_Enums.WarningCaption, 1);
			}
			else
			{
				Message.ShowDialog(Variables.Constants_Enums.LoadOkText, Variables.Constants_Enums.LoadCaption, 1);
			}
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			Application.DoEvents();
			item.ParentPanel.ParentItem.ParentPanel.FillHide();
			item.ParentPanel.Hide();
			return true;
		}

		/// <summary>
		/// Same rebuild as BeforeRedrawKonfLoadPanel, reading the USB projects folder and excluding
		/// only the default project and "Users".
		/// </summary>
		private void BeforeRedrawUSBKonfLoadPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			ArrayList arrayList = new ArrayList();
			string text = "";
			panel.CanAdded = false;
			int i;
			for (i = 0; i < panel.ItemsCount - 1; i++)
			{
				panel.GetItem(i).Visible = false;
			}
			int num = 0;
			if (Directory.Exists(Variables.Constants_Enums.ProjectsUSB))
			{
				string[] directories = Directory.GetDirectories(Variables.Constants_Enums.ProjectsUSB + "\\");
				for (int j = 0; j < directories.Length; j++)
				{
					num = directories[j].LastIndexOf(Path.DirectorySeparatorChar);
					if (directories[j].Length > num + 1)
					{
						text = directories[j].Substring(num + 1);
					}
					if (text != Variables.Constants_Enums.DefaultPrjName && text != "Users")
					{
						arrayList.Add(text);
					}
				}
				for (i = 0; i < arrayList.Count; i++)
				{
					MenuVALMETRA.MenuItemClass item = panel.GetItem(i);
					if (item == null)
					{
						break;
					}
					item.Name = (string)arrayList[i];
					item.Visible = true;
				}
			}
		}

		/// <summary>
		/// Prepares a copy of the current configuration to the USB drive. It creates the projects
		/// folder on the drive if it is missing, then opens a keyboard prefilled with the current
		/// project name, and SetUSBPrjName does the copy.
		/// </summary>
		private bool ExecuteUSBSave(MenuVALMETRA.MenuItemClass item)
		{
			if (!Directory.Exists(Variables.Constants_Enums.USBStorageDir))
			{
				Message.ShowDialog(Variables.Constants_Enums.NoUSBflashDiskText, Variables.Constants_Enums.WarningCaption, 1);
				item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
				return false;
			}
			if (!Directory.Exists(Variables.Constants_Enums.ProjectsUSB))
			{
				Directory.CreateDirectory(Variables.Constants_Enums.ProjectsUSB);
			}
			Keyboard.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
			Keyboard.ShowDialog("Задайте имя конфигурации:", Device.PrjName, Device.Language, 0.0, 0.0, SetUSBPrjName);
			item.ParentPanel.Redraw();
			return true;
		}

		/// <summary>
		/// Saves the current configuration to the USB drive under the checked name. Both early
		/// returns happen before PrjDir or the thread priority change, so nothing has to be undone
		/// on those paths.
		/// </summary>
		private void SetUSBPrjName(string Name)
		{
			// Device.PrjName is saved here and put back after SaveProject, so the device keeps its
			// current project name after the copy.
			string prjName = Device.PrjName;
			Device.CheckName.Name = "";
			Device.CheckName.Set_Name(Name);
			if (Device.CheckName.Name == "")
			{
				return;
			}
			NewUSBName = Device.CheckName.Name;
			if (Directory.Exists(Variables.Constants_Enums.ProjectsUSB + "\\" + NewUSBName) && Message.ShowDialog(Variables.Constants_Enums.ProjectAlreadyExistsText, Variables.Constants_Enums.WarningCaption, 0) == DialogResult.No)
			{
				return;
			}
			SELVETIX.MainForm.MForm.InfoBox.Show(Variables.Constants_Enums.WaitKonfigSaveCaption, Variables.Constants_Enums.WaitKonfigSaveText);
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
			Variables.Constants_Enums.PrjDir = Variables.Constants_Enums.ProjectsUSB + "\\";
			// The save runs at BelowNormal priority, and afterwards the priority is set to Normal
			// rather than to whatever it was before.
			System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.BelowNormal;
			if (!Device.SaveProject(NewUSBName, true, true))
			{
				Message.ShowDialog(Variables.Constants_Enums.SaveSettingsErrText, Variables.Constants_Enums.USBflashCopyCaption, 1);
			}
			else
			{
				Message.ShowDialog(Variables.Constants_Enums.USBflashCopyText, Variables.Constants_Enums.USBflashCopyCaption, 1);
			}
			System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Normal;
			Device.PrjName = prjName;
			// Points PrjDir back at internal storage, as ExecuteUSBLoad does, so later saves and
			// loads use local folders.
			Variables.Constants_Enums.PrjDir = Variables.Constants_Enums.ProjectsStorage + "\\";
			SELVETIX.MainForm.MForm.InfoBox.Hide();
			SELVETIX.MainForm.MForm.InfoBox.Refresh();
		}

		/// <summary>
		/// Opens AddDiskrForm next to the item with Device.AddEventObject, then repaints the panel;
		/// it always returns true.
		/// </summary>
		private bool AddScreenSygnalData(MenuVALMETRA.MenuItemClass item)
		{
			AddDiskrForm.Location = new Point(item.Rect.Right - 5, item.Rect.Y);
			AddDiskrForm.ShowDialog(Device.AddEventObject, true, true);
			item.ParentPanel.Redraw();
			return true;
		}

		/// <summary>
		/// Adds a user with an empty name and saves the settings of the last entry in AccessC.User,
		/// as long as the count is below Device.MaxUsersCount. At the limit it shows a warning and
		/// returns false.
		/// </summary>
		private bool AddUser(MenuVALMETRA.MenuItemClass item)
		{
			if (AccessC.User.Count < Device.MaxUsersCount)
			{
				AccessC.AddUser("");
				((Identify_User_class.UserClass)AccessC.User[AccessC.User.Count - 1]).SaveSettings();
				item.ParentPanel.Redraw();
				return true;
			}
			Message.ShowDialog(Variables.Constants_Enums.ExtLimitStrText, Variables.Constants_Enums.WarningCaption, 1);
			item.ParentPanel.RedrawIfIntersect(new Rectangle(Message.Location.X, Message.Location.Y, Message.Size.Width, Message.Size.Height));
			return false;
		}

		/// <summary>
		/// Sets which items of the user-properties panel can be used. 2147483647 is int.MaxValue.
		/// When the current user is granted that access, item 0 is active, and items 2 and 3 are
		/// hidden only when the list's selected index is 0. Otherwise item 0 is inactive and items
		/// 2 and 3 are hidden.
		/// </summary>
		private void BeforeRedrawUserPropertiesPanel(MenuVALMETRA.SubMenuPanel panel)
		{
			if (AccessC.CurrentUser.AccessGrantedFor(2147483647))
			{
				panel.GetItem(0).Active = true;
				// This test reads SelectedIndex through the old ParentItem, before ParentItem is
				// replaced below; moving the reassignment above it would change which panel is
				// tested.
				if (panel.ParentItem.ParentPanel.SelectedIndex == 0)
				{
					panel.GetItem(3).Visible = false;
					panel.GetItem(2).Visible = false;
				}
				else
				{
					panel.GetItem(3).Visible = true;
					panel.GetItem(2).Visible = true;
				}
			}
			else
			{
				panel.GetItem(0).Active = false;
				panel.GetItem(2).Visible = false;
				panel.GetItem(3).Visible = false;
			}
			// The panel is then tied to the user selected in UserListPanel, and its title is built
			// from that user's name.
			panel.ParentItem = UserListPanel.SelectedItem;
			panel.Name = "Пользователь: " + panel.ParentItem.Name;
		}
	}
}
