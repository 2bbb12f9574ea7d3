/*
 * Holds a device's configuration defaults, capacity limits and object collections, and its
 * constructor brings the device up. The constructor sets up the activity hook, watchdog and
 * Event[0] as the alarm event, and names the device. It then opens three serial ports in turn:
 * COM3, the internal device port and the external program port. Each port gets its error and input
 * handlers before Open; a port that fails to open is set to null, and each outcome goes to the
 * start form's load log. Field initializers run before the constructor body, so the clock-based
 * fields hold the construction time.
 */
namespace SELVETIX.Variables {
    using System;
    using System.Xml.Serialization;
    using static SELVETIX.MainForm;
    using HookKbdDLL;
    using DB;

    // Specific Class Variables
    //============================================================================================
    public partial class DeviceVariables:NamesClass{
        //*************************************************************************************************************************
        //*************************************************************************************************************************
        //переменные для синхронизации
        public class SyncObjClass{};
        /// <summary>
        /// Instance of an empty nested class, carrying no data, only an object identity.
        /// </summary>
        public SyncObjClass SyncDelPenArhObj=new SyncObjClass();
        //*************************************************************************************************************************

		public BD DataBase = new BD();

		//*************************************************************************************************************************
        //*************************************************************************************************************************
        //Параметры
        //*************************************************************************************************************************
        public NamesClass CheckName=new NamesClass();
        //---------------------
        public DateTime ArhDT=DateTime.MinValue;
        //---------------------
        public TimeSpan dTime=new TimeSpan(0);
		/// <summary>
		/// Like NextScreenSwitchTime and TimeToOff, taken from Menu.Time.GetDateTime when the
		/// object is built.
		/// </summary>
		public DateTime rNow_Time=Menu.Time.GetDateTime();
        //---------------------
        public byte Type=0x2E;
        /// <summary>
        /// Initial identity, which the constructor overwrites with 0x46 and "[70]PMT59L". The
        /// bracketed number equals Type in decimal: 0x2E is 46 and 0x46 is 70.
        /// </summary>
        public string DeviceType="[46]PMT 5901";
        public string ZavNumber="123456";
        //---------------------
        private byte DevAddr=1;
        //---------------------
        private string pPrjName=Constants_Enums.DefaultPrjName;
        //---------------------
        //Разме критически карты памяти (ГБ) в следствии чего создается архив.
        public byte uCriticalSize=80;
        //в процентах
        public byte HDDCriticalSize=90;
        public byte HDDVeryCriticalSize=97;
        /// <summary>
        /// Both start at the same value, so until they are updated free space equals total space.
        /// </summary>
        public long TotalBytes=1000000000;
        public long FreeBytes=1000000000;
        //---------------------
        public DateTime NextScreenSwitchTime=Menu.Time.GetDateTime();
        public byte SWtime=1;
        public byte WaitTime=10;
        public bool ScreenSaverState=true;
        public byte ScreenBrightLevel=9;

        DateTime TimeToOff = Menu.Time.GetDateTime();
        public string TEXT = "";
        //---------------------
        public byte BlockLength=120;
        public double Precision=0.00001;
        //---------------------
        public TimeSpan onTime=new TimeSpan(0, 0, 0);
        public TimeSpan offTime=new TimeSpan(0, 0, 0);
        //---------------------
        public byte DataAlarmSaveMode=1;
        public TimeSpan onTimeF=new TimeSpan(0, 0, 0);
        public TimeSpan offTimeF=new TimeSpan(0, 0, 0);
        //---------------------
        //-----------Event---------------------------------
        public TimeSpan PredTimeF=new TimeSpan(0, 0, 0);
        public TimeSpan PostTimeF=new TimeSpan(0, 0, 0);
        //---------------------
        //-------------------------
        public byte OutCOM_BaudRate=5;
        public byte SlotCount=7;
        public byte MinAddrSearch=1;
        public byte MaxAddrSearch=10;
        public byte ErrMissingCount=4;
        [NonSerialized] public byte InCOM_BaudRate=9;
        //-------------------------
        public Int32 GPIO_exchange_pin=149;
        //*************************************************************************************************************************

        //*************************************************************************************************************************
        //*************************************************************************************************************************
        //КОНСТАНТЫ
        public int MaxPeriferalsCount=60;
        /// <summary>
        /// Instance fields rather than const despite the heading, so each instance holds its own
        /// copy and can change it.
        /// </summary>
        public int MaxUsersCount=20;
        public int MaxDataCount=60;
        public int MaxPenCount=36;
        public int MaxEventCount=25;
        public int MaxReportCount=24;
        public int MaxScreenCount=10;
        //*************************************************************************************************************************
        //*************************************************************************************************************************
        //КОЛЛЕКЦИИ
        //*************************************************************************************************************************
        public System.Collections.ArrayList Periferals=new System.Collections.ArrayList();
        /// <summary>
        /// Untyped lists: items come back as object and are cast where used, as the constructor
        /// does with Event[0].
        /// </summary>
        public System.Collections.ArrayList Pen=new System.Collections.ArrayList();
        public System.Collections.ArrayList Event=new System.Collections.ArrayList();
        public System.Collections.ArrayList Report=new System.Collections.ArrayList();
        public System.Collections.ArrayList Screen=new System.Collections.ArrayList();
        System.Collections.ArrayList TestScreen=new System.Collections.ArrayList();
        public bool MODBUS_AccessDenied = true;
        //*************************************************************************************************************************
        //*************************************************************************************************************************


        public DeviceVariables(bool SilentBoot){
            this.SilentBoot=SilentBoot;
            Hook=new UserActivityHook();
            //------
            WatchDog=new WatchDogClass(this);
            //------
            ITsLoadPrjNow=true;
            //*************************************************************************************************************************
            Periferals.TrimToSize();
            Pen.TrimToSize();
            Screen.TrimToSize();
            //*************************************************************************************************************************
            Event.TrimToSize();
            // Expects AddEvent to put the new event at index 0 of the still-empty list; that entry
            // is then renamed to the alarm string and given colour 20.
            AddEvent("");
            ((EventClass)Event[0]).Set_Name(Constants_Enums.AlarmStr);
            ((EventClass)Event[0]).Set_color(20);
            //*************************************************************************************************************************
            this.Set_DeviceName("Регистратор");
            MForm.StartForm.LoadLogAdd("Захват портов...");
			//---------
			NetAdapter = new EthernetClass(this);
			//---------
			COM3=new COM_port();
			COM3.PortType=true;
			COM3.ErrorEvent+=new ERROREventHandler(MForm.OnCOMPortExchangeError);
			COM3.InputEvent+=new InputEventHandler(MForm.COM_InputEvent);
			COM3.ReceiveEvent+=new InputEventHandler(MForm.COM_InputEvent);
			// COM3 opens at the ComSpeed entry for InCOM_BaudRate with a last argument of 0, where
			// the internal port passes 1000; its InputEvent and ReceiveEvent both go to
			// MForm.COM_InputEvent. On failure the reference becomes null so that the check below
			// and later code see no port.
			if(COM3.Open("COM3:",Constants_Enums.ComSpeed[InCOM_BaudRate],0))
			{
			} else
			{
				COM3=null;
			}
			//-----
			if(COM3==null){
				MForm.StartForm.LoadLogAdd("Порт СОМ3 не открылся. Ошибка СОМ-порта!");
			}else{
				MForm.StartForm.LoadLogAdd("Rx3 порт открыт. Ок.");
			}
			//*************************************************************************************************************************
			//*************************************************************************************************************************
			this.Type= 0x46;   //Если планируется расширение устройства то задать необходимое значение
			this.DeviceType="[70]PMT59L";
			//*************************************************************************************************************************
			COM=new COM_port();
			COM.PortType=false;
			COM.ErrorEvent+=new ERROREventHandler(MForm.OnCOMPortExchangeError);
			COM.InputEvent+=new InputEventHandler(MForm.COM_InputEvent);
			// Internal device port, with PortType false. Only when it opens is it handed to
			// Threads.General_thread.Port and DTR cleared via Clr_DTR; otherwise the general
			// thread gets no port from here.
			if(COM.Open(Constants_Enums.COMin,Constants_Enums.ComSpeed[InCOM_BaudRate],1000)) {
			}else{
				COM=null;
			}

			if(COM==null){
				MForm.StartForm.LoadLogAdd("Связь с устройствами невозможна. Ошибка порта!");
			}else{
                Threads.General_thread.Port=COM;
				COM.Clr_DTR();
				MForm.StartForm.LoadLogAdd("Внутренний порт открыт. Ок.");
			}
            //-------------
            oCOM = new COM_port();
            oCOM.PortType = true;
			oCOM.ErrorEvent+=new ERROREventHandler(MForm.OnCOMPortExchangeError);
			oCOM.InputEvent+=new InputEventHandler(MForm.COM_InputEvent);
            // Unlike the other two ports, received parcels on the external port go to
            // Threads.ReceivedParcelAnalize rather than MForm.COM_InputEvent.
            oCOM.ReceiveEvent+=new InputEventHandler(Threads.ReceivedParcelAnalize);
			if(oCOM.Open(Constants_Enums.COMout,Constants_Enums.ComSpeed[OutCOM_BaudRate],0))				
			{
			} else
			{
				oCOM=null;
			}
            // The screen is switched only when the external port opened: FireScreen on a normal
            // boot, OffScreen on a silent one; with no external port, neither is called.
            if (oCOM != null)
            {
                if (!SilentBoot) FireScreen();
                else OffScreen();
			}
			
			if(oCOM==null)
			{
				MForm.StartForm.LoadLogAdd("Связь с внешней программой невозможна. Ошибка СОМ-порта!");
			}else{
				MForm.StartForm.LoadLogAdd("СОМ-порт открыт. Ок.");
            }
			// Logged last, after all three port attempts, whatever their outcome.
			MForm.StartForm.LoadLogAdd("Загрузка интерфейса...");
            //*************************************************************************************************************************
		}
        //*************************************************************************************************************************
        //*************************************************************************************************************************
    }
}
