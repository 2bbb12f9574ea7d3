/*
 * Declares the fields of the partial RMT_Menu class: the shared device and access objects taken
 * from MForm, and one instance of each menu form, created when RMT_Menu is constructed. Message
 * and ArhivFindWindow are public, and the other forms are private.
 */
using System.Drawing;
using System.Windows.Forms;
using SELVETIX.Variables;
using RMT.MainForm;
using RMT.Buttons;
using RMT.Serial;
using Point=System.Drawing.Point;
namespace RMTMenu
{
	/// <summary>
	/// Описание базового класса работы с меню RMT
	/// </summary>
	public partial class RMT_Menu
	{
		///Переменные работы с меню
		private DeviceVariables Device=MForm.Device;
		/// <summary>
		/// Field initializers read MForm once at construction, so MForm.Device and MForm.AccessC
		/// must already be set; later reassignment in MForm is not seen here.
		/// </summary>
		private Identify_User_class AccessC=MForm.AccessC;

		///Формы меню
		private Menu.VirtualKeyboard.VirtualKeyboardFullForm Keyboard=new Menu.VirtualKeyboard.VirtualKeyboardFullForm();
		public  SELVETIX.MessageForm Message=new SELVETIX.MessageForm();
		private Menu.AddDiskrDataForm AddDiskrForm=new Menu.AddDiskrDataForm();
		private Menu.AddDataForPenForm AddDataForm=new Menu.AddDataForPenForm();
		private Menu.TimeSForm TimeSelForm=new Menu.TimeSForm();
		private Menu.TimeForm DateTimeSelForm=new Menu.TimeForm();
		public Menu.ArhivFindForm ArhivFindWindow=new Menu.ArhivFindForm();
		private Menu.MemoryStateForm MSF=new Menu.MemoryStateForm();
		/// <summary>
		/// A single report viewer is kept and reused; it adds itself to MForm the first time
		/// ShowWnd is called.
		/// </summary>
		private Menu.ReportViewForm ReportViewPanel=new Menu.ReportViewForm();
		private Menu.FindMenuForm FindForm=new Menu.FindMenuForm();
		private string NewPrjName="";
		private string NewUSBName="default";
		private Menu.VIPProperties VIP=new Menu.VIPProperties();
		private Menu.KeyboardTestForm KeyboardTest=new Menu.KeyboardTestForm(null);
		private Menu.DVVTestForm DVVTest=new Menu.DVVTestForm();
	}
}
