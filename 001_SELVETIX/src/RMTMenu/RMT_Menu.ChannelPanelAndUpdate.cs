/*
 * Adds to the RMT_Menu partial class a guarded software-update action and the build of the channel
 * properties menu. ExecuteProgramming checks the current user's access, then looks for USB storage
 * and an update descriptor, and compares its version and date with the running release. When the
 * user confirms, it stops the worker threads, the watchdog, the serial and GPIO ports and the
 * hook, then exits the application. CreateChanPanel builds a paged panel under the first
 * channel-list item. It wires each item to handlers such as ExecuteDevicePar or ExecuteListPar,
 * with value widths and min/max limits, and adds nested panels for wire resistance, compensator
 * resistance, automatic correction, channel copy and MODBUS settings. NeedUpdateFlag is shared
 * state that is cleared before each confirmation dialog and read after it returns.
 */
using System;
using System.Windows.Forms;
using System.Timers;
using System.IO;
using System.Drawing;
using System.Globalization;
using OpenNETCF.Drawing;
using MenuVALMETRA;
using SELVETIX;
using SELVETIX.Variables;

namespace RMTMenu
{
    public partial class RMT_Menu
    {
        /// <summary>
        /// Returns true when no user is logged in, since the whole check is then skipped. It also
        /// returns true when a newer update is found on the flash disk, whether or not shutdown
        /// followed. It returns false on denied access, absent USB storage, no newer update, or any
        /// exception.
        /// </summary>
        private Boolean ExecuteProgramming(MenuItemClass item)
        {
            if (SELVETIX.MainForm.MForm.AccessC.CurrentUser != null)
            {
                try
                {
                    // A false answer from AccessGrantedFor with Int32.MaxValue shows the access
                    // error text and returns false without touching storage.
                    if (SELVETIX.MainForm.MForm.AccessC.CurrentUser.AccessGrantedFor(Int32.MaxValue))
                    {
                        // Sets the dialog position once, at 228,240, for every message shown
                        // below.
                        Message.Location = new Point(228, 240);
                        // Without the USB storage directory, the outcome depends on an executable
                        // in StartDir. If it exists, the user is offered an update. Otherwise the
                        // no-flash-disk warning is shown. This branch always ends by returning
                        // false.
                        if (!Directory.Exists(Constants_Enums.USBStorageDir))
                        {
                            if (File.Exists(Constants_Enums.StartDir + "\\{Registrator_RMT59_V2.exe"))
                            {
                                // The flag is cleared before the dialog so that a true value left
                                // from an earlier call cannot start shutdown. Only a true value
                                // after the dialog returns does.
                                NeedUpdateFlag = false;
                                Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.UpdateText2, 0, NeedUpdate);
                                if (NeedUpdateFlag)
                                {
                                    // Shutdown runs only if StopThreads reports success; otherwise
                                    // nothing is closed. Threads and the watchdog are stopped
                                    // before the ports are closed, so the closes happen after the
                                    // threads have stopped.
                                    if (SELVETIX.Threads.StopThreads())
                                    {
                                        SELVETIX.Threads.StopWatchDog();
                                        // Each port is closed only if it was created, so a device
                                        // without one of them still shuts down; Device.Hook is
                                        // stopped without a null check.
                                        if (Device.COM3 != null) Device.COM3.Close();
                                        if (Device.COM != null) Device.COM.Close();
                                        if (Device.oCOM != null) Device.oCOM.Close();
                                        if (Device.DevGPIO != null) Device.DevGPIO.Close_GPIO_port();
                                        Device.Hook.Stop();
                                        // Application.Exit does not end this method at once, so
                                        // execution still reaches the return that follows.
                                        Application.Exit();
                                    }
                                }
                            }
                            else
                            {
                                Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashDiskText, 1);
                            }
                            return (false);
                        }

                        // Reaching here means USB storage exists. An update needs both UpdateDir
                        // and UpdateFile. Otherwise control falls to the warning below.
                        if (Directory.Exists(Constants_Enums.UpdateDir) && File.Exists(Constants_Enums.UpdateFile)) //флэшка есть
                        {
                            // The update file's first line is read as the version and the second
                            // as a date in dd.MM.yyyy form. A missing or malformed line makes
                            // Replace or ParseExact throw, which the catch below handles.
                            StreamReader sr = new StreamReader(Constants_Enums.UpdateFile);
                            String pathUpdate = sr.ReadLine();
                            String pathrel = SELVETIX.MainForm.ReleaseVersion;
                            String updatedate = sr.ReadLine();
                            DateTime UpdateDate = DateTime.ParseExact(updatedate, "dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo);
                            DateTime ReleaseDate = DateTime.ParseExact(SELVETIX.MainForm.ReleaseDate, "dd.MM.yyyy", DateTimeFormatInfo.InvariantInfo);
                            // Versions become integers by dropping the dots, for example "2.1.0"
                            // gives 210 against a current "2.0.5" giving 205, so the update counts
                            // as newer; any non-digit left over throws FormatException.
                            UInt32 updateVersion = Convert.ToUInt32(pathUpdate.Replace(".", ""));
                            UInt32 curVersion = Convert.ToUInt32(pathrel.Replace(".", ""));
                            // When both versions are equal, the dates decide. With 205 on both
                            // sides, an update date later than ReleaseDate still counts as an
                            // update, while an equal or earlier date does not.
                            if (updateVersion > curVersion || (updateVersion == curVersion && UpdateDate > ReleaseDate)) //есть обновление
                            {
                                // This first dialog only informs the user, showing the current and
                                // new version and date side by side.
                                Message.ShowDialog(Constants_Enums.UpdateCaption, "Version: " + pathrel + " -> " + pathUpdate + " \nDate: " + SELVETIX.MainForm.ReleaseDate + " -> " + updatedate, 1);
                                // Whether UpdateDir holds subdirectories selects the confirmation
                                // text, UpdateText0 or UpdateText1. Both dialogs pass the same
                                // NeedUpdate argument and feed the same flag.
                                String[] tmp = System.IO.Directory.GetDirectories(Constants_Enums.UpdateDir);
                                NeedUpdateFlag = false;
                                if (tmp.Length == 0)
                                {
                                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.UpdateText0, 0, NeedUpdate);
                                }
                                else
                                {
                                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.UpdateText1, 0, NeedUpdate);
                                }
                                if (NeedUpdateFlag) //переход в режим программирования только после этой проверки
                                {
                                    if (SELVETIX.Threads.StopThreads())
                                    {
                                        SELVETIX.Threads.StopWatchDog();
                                        if (Device.COM3 != null) Device.COM3.Close();
                                        if (Device.COM != null) Device.COM.Close();
                                        if (Device.oCOM != null) Device.oCOM.Close();
                                        if (Device.DevGPIO != null) Device.DevGPIO.Close_GPIO_port();
                                        Device.Hook.Stop();
                                        Application.Exit();
                                    }
                                }
                                // Returns true once a newer update was found, even if the user
                                // declined or StopThreads failed.
                                return (true);
                            }
                        }
                        // Reached when the update directory or file is absent, or when the update
                        // is not newer than the running release.
                        Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashUpdateText, 1);
                        return (false);
                    }
                    else
                    {
                        Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.AccessErrorText, 1);
                        return (false);
                    }

                }
                catch
                {
                    // Any exception, such as an unreadable file, a bad version or date format, or
                    // a failing access check, is reported with the same no-update warning and
                    // returns false.
                    Message.ShowDialog(Constants_Enums.WarningCaption, Constants_Enums.NoUSBflashUpdateText, 1);
                    return (false);
                }
            }
            else return (true);
        }


        #region описание менюшки
		/// <summary>
		/// If CreateNextPanel on the first channel-list item returns null, no part of the channel
		/// menu is built. Items are added in display order, and separator lines are made inactive.
		/// </summary>
		private void CreateChanPanel()
		{
			ChanPropertiesPanel = ChanListPanel.GetItem(0).CreateNextPanel("Канал: ");
            if (ChanPropertiesPanel != null)
            {
                ChanPropertiesPanel.Position = SubMenuPositionEnum.Paging;
				// Redraws of the panel go through BeforeRedrawChanPropertiesPanel and leaving it
				// with Esc goes through OnExitChanPropertiesPanel.
				ChanPropertiesPanel.BeforeRedraw = new Menu_BeforeRedraw_Handler(BeforeRedrawChanPropertiesPanel);
				ChanPropertiesPanel.EscProcedure = OnExitChanPropertiesPanel;
                MenuItemClass item;
                // Only the name is editable in this header group; the number and type rows are
                // inactive display lines.
                item = ChanPropertiesPanel.AddItem("Имя : "); item.ValueLength = 140; item.MaxVal = 0; item.ExecuteItem = ExecuteDevicePar;
                item = ChanPropertiesPanel.AddItem("Номер : "); item.ValueLength = 90; item.Active = false;
                item = ChanPropertiesPanel.AddItem("Тип : "); item.ValueLength = 140; item.Active = false;
                item = ChanPropertiesPanel.AddItem("_________________________________________"); item.Active = false;
                // Only the current value and state rows set AutoUpdate, marking them as the
                // panel's live readings; both are inactive so they cannot be edited.
                item=ChanPropertiesPanel.AddItem("Текущее значение: ");item.ValueLength = 90;item.Active=false;item.AutoUpdate=true;
                item=ChanPropertiesPanel.AddItem("Состояние: ");item.ValueLength = 90;item.Active=false;item.AutoUpdate=true;
                 item = ChanPropertiesPanel.AddItem("_________________________________________"); item.Active = false;
                item=ChanPropertiesPanel.AddItem("Тип датчика : ");item.ValueLength = 90;item.ExecuteItem = ExecuteListPar;
                item=ChanPropertiesPanel.AddItem("Схема включения : ");item.ValueLength = 90;item.ExecuteItem = ExecuteListPar;
                // ItemType 2 is used where the limits are whole numbers (1 to 100 averages, 0 to
                // 65535 address, bit 1 to 16), ItemType 4 where the limits allow fractions.
                item=ChanPropertiesPanel.AddItem("Количество усреднений : ");item.ValueLength = 90;item.ItemType = 2; item.MinVal = 1; item.MaxVal = 100; item.ExecuteItem = ExecuteDevicePar;
                item=ChanPropertiesPanel.AddItem("Сопротивление датчика в 0,Ом : ");item.ValueLength = 90;item.ItemType=4; item.MinVal=0;item.MaxVal=300; item.ExecuteItem=ExecuteDevicePar;
                // This Next-type row opens a sub-panel instead of editing in place. It offers
                // manual entry limited to 0 to 200 through ExecuteDevicePar, or automatic
                // measurement through ExecuteAutoRprov.
                item=ChanPropertiesPanel.AddItem("Сопротивление провода,Ом : ");item.ValueLength=90;item.Type=ItemTypeEnum.Next;item.ExecuteItem = ExecuteRprovPanel;
                SubMenuPanel bp_rprovpanel=item.CreateNextPanel("Задать сопротивление...");
                if(bp_rprovpanel!=null)
                {
                    bp_rprovpanel.Position=SubMenuPositionEnum.Paging;
                    item = bp_rprovpanel.AddItem("Вручную");item.Type = ItemTypeEnum.Exec;item.ValueLength = 90; item.ItemType = 4; item.MinVal = 0; item.MaxVal = 200; item.ExecuteItem = ExecuteDevicePar;
                    item=bp_rprovpanel.AddItem("Автоматически");item.Type=ItemTypeEnum.Exec; item.ExecuteItem=ExecuteAutoRprov;                 
                }
                // Range and sensor-break limits all share the bounds -9999.99 to 9999.99 and are
                // edited through ExecuteDevicePar.
                item=ChanPropertiesPanel.AddItem("Диапазон макс. : ");item.ValueLength=90;item.ItemType = 4; item.MinVal = -9999.99; item.MaxVal = 9999.99; item.ExecuteItem = ExecuteDevicePar;
                item=ChanPropertiesPanel.AddItem("Диапазон мин. : ");item.ValueLength=90;item.ItemType = 4; item.MinVal = -9999.99; item.MaxVal = 9999.99; item.ExecuteItem = ExecuteDevicePar;
                item=ChanPropertiesPanel.AddItem("Обрыв датчика (верх) : ");item.ValueLength=90;item.ItemType=4;item.MinVal=-9999.99;item.MaxVal=9999.99;item.ExecuteItem=ExecuteDevicePar;
                item=ChanPropertiesPanel.AddItem("Обрыв датчика (низ) : ");item.ValueLength=90;item.ItemType = 4; item.MinVal = -9999.99; item.MaxVal = 9999.99; item.ExecuteItem = ExecuteDevicePar;
                item=ChanPropertiesPanel.AddItem("Тип компенсатора ");item.ValueLength=90;item.Active=false;
                // Compensator resistance at zero follows the same pattern as wire resistance, with
                // manual entry from 0 to 200 or ExecuteAutoPcomp0.
                item=ChanPropertiesPanel.AddItem("Сопротивл. комп. в 0, Ом : ");item.ValueLength=90;item.Type=ItemTypeEnum.Next;item.ExecuteItem=ExecutePcomp0Panel;
                SubMenuPanel bp_pcomp0panel=item.CreateNextPanel("Задать сопротивление...");
                if(bp_pcomp0panel!=null)
                {
                    bp_pcomp0panel.Position=SubMenuPositionEnum.Paging;
                    item = bp_pcomp0panel.AddItem("Вручную");item.Type = ItemTypeEnum.Exec;item.ValueLength = 90; item.ItemType = 4; item.MinVal = 0; item.MaxVal = 200; item.ExecuteItem = ExecuteDevicePar;
                    item=bp_pcomp0panel.AddItem("Автоматически");item.Type=ItemTypeEnum.Exec; item.ExecuteItem=ExecuteAutoPcomp0;                 
                }

                item = ChanPropertiesPanel.AddItem("Квадратный корень : "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
                item = ChanPropertiesPanel.AddItem("Линеаризация квадр. корня : "); item.ValueLength = 90; item.ExecuteItem = ExecuteListPar;
                item = ChanPropertiesPanel.AddItem("_________________________________________"); item.Active = false;               
                // Zero correction is limited to -999 to 999 and the range correction factor to 0.9
                // to 1.1.
                item=ChanPropertiesPanel.AddItem("Корректировка нуля : ");item.ValueLength=90;item.ItemType=4;item.MinVal=-999;item.MaxVal=999;item.ExecuteItem = ExecuteDevicePar;
                item = ChanPropertiesPanel.AddItem("Корректир. диапазона : "); item.ValueLength = 90; item.ItemType = 4; item.MinVal = 0.9; item.MaxVal = 1.1; item.ExecuteItem = ExecuteDevicePar;
                // The correction sub-panel takes a maximum and a minimum correction point, each
                // from -9999.99 to 9999.99, and its last row runs ExecuteAutoCorr.
                item=ChanPropertiesPanel.AddItem("Скорректировать автоматически ");item.Type=ItemTypeEnum.Next;item.ExecuteItem = ExecuteCorrPanel;
                SubMenuPanel bp_corrpanel=item.CreateNextPanel("Скорректировать...");
                if(bp_corrpanel!=null)
                {
                    bp_corrpanel.Position=SubMenuPositionEnum.Paging;
                    item=bp_corrpanel.AddItem("Точка корр-ки макс.");item.Type=ItemTypeEnum.Exec;item.ValueLength=90;
                    item.ItemType=4;item.MinVal=-9999.99;item.MaxVal=9999.99;item.ExecuteItem=ExecuteDevicePar;
                    item=bp_corrpanel.AddItem("Точка корр-ки мин.");item.Type=ItemTypeEnum.Exec;item.ValueLength=90;
                    item.ItemType=4;item.MinVal=-9999.99;item.MaxVal=9999.99;item.ExecuteItem=ExecuteDevicePar;
                    item=bp_corrpanel.AddItem("Скорректировать");item.Type=ItemTypeEnum.Exec;item.ExecuteItem=ExecuteAutoCorr;                  
                }
                item=ChanPropertiesPanel.AddItem("Учитывать корректировки : ");item.ValueLength=90;item.ExecuteItem=ExecuteListPar;
                item=ChanPropertiesPanel.AddItem("_________________________________________");item.Active=false;
                item = ChanPropertiesPanel.AddItem("Копировать "); item.Type = ItemTypeEnum.Next;
                SubMenuPanel copy_chpanel=item.CreateNextPanel("Доступные каналы");
                    if(copy_chpanel!=null)
                    {
                        copy_chpanel.Position=SubMenuPositionEnum.Paging;
                        // The copy list is numbered, with ZeroBased set to false and CanAdded set
                        // to false.
                        copy_chpanel.Numerical=true;
						copy_chpanel.ZeroBased = false;
                        copy_chpanel.CanAdded = false;
						copy_chpanel.BeforeRedraw = new Menu_BeforeRedraw_Handler(BeforeRedrawCopyChListPanel);
                        // Fifty hidden placeholder rows are created here, and
                        // BeforeRedrawCopyChListPanel is registered for this panel's redraws.
                        // Selecting any of these rows runs CopyChData.
                        for(Int32 i=0;i<50;i++)
                        {
                            item=copy_chpanel.AddItem("need");item.Visible=false;item.ExecuteItem=CopyChData;

                        }
                    }
                // The MODBUS sub-panel has its own BeforeRedraw handler. Its address limit of 0 to
                // 65535 spans a 16-bit register address, and its bit number limit of 1 to 16 spans
                // the bits of one 16-bit register.
                item=ChanPropertiesPanel.AddItem("MODBUS настройки канала");item.ValueLength=90;item.Type=ItemTypeEnum.Next;item.ExecuteItem=ExecuteChModbus;
                SubMenuPanel md_ch_panel=item.CreateNextPanel("MODBUS настройки канала");
                if(md_ch_panel!=null)
                {
                    md_ch_panel.Position=SubMenuPositionEnum.Paging;
                    md_ch_panel.BeforeRedraw=new Menu_BeforeRedraw_Handler(BeforeRedrawMdChPropertiesPanel);
                    item=md_ch_panel.AddItem("Команда");item.ValueLength=150;item.ExecuteItem=ExecuteListPar;
                    item=md_ch_panel.AddItem("Тип адресации");item.ValueLength=150;item.ExecuteItem=ExecuteListPar;
                    item=md_ch_panel.AddItem("Адрес");item.ValueLength=150;item.ItemType=2;item.MinVal=0;item.MaxVal=65535;item.ExecuteItem=ExecuteDevicePar;
                    item=md_ch_panel.AddItem("Тип параметра");item.ValueLength=150;item.ExecuteItem=ExecuteListPar;
                    item=md_ch_panel.AddItem("Порядок байт");item.ValueLength=150;item.ExecuteItem=ExecuteListPar;
                    item=md_ch_panel.AddItem("Номер бита");item.ValueLength=150;item.ItemType=2;item.MinVal=1;item.MaxVal=16;item.ExecuteItem=ExecuteDevicePar;
                }
                // Deleting the channel is the last row of the panel and runs DelChan.
                item = ChanPropertiesPanel.AddItem("Удалить канал "); item.ExecuteItem = DelChan;
            }
		}
		#endregion
    }
}
