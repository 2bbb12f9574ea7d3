/*
 * Holds the per-instance state of RMT_Menu: field initializers build each helper form once when
 * the menu is constructed and take the device and user objects from SELVETIX.MainForm.MForm, so
 * that static must be assigned before any RMT_Menu is created.
 */
using System.Windows.Forms;
using System.Security;

using SELVETIX.Variables;

namespace RMTMenu
{
	public partial class RMT_Menu
	{

        public SELVETIX.MessageForm Message = new SELVETIX.MessageForm();

        #region Variables

        /// <summary>
        /// Read while the menu is being constructed; if MainForm.MForm is still null here,
        /// construction fails with a NullReferenceException.
        /// </summary>
        private DeviceVariables Device = SELVETIX.MainForm.MForm.Device;
        private Identify_User_class AccessC = SELVETIX.MainForm.MForm.AccessC;

        #region Clasess
        
        // windows

        private Menu.VirtualKeyboard.VirtualKeyboardFullForm Keyboard = new Menu.VirtualKeyboard.VirtualKeyboardFullForm();

        /// <summary>
        /// Each dialog below is created once per menu object and then reused, not created on
        /// demand.
        /// </summary>
        private Menu.AddDiskrDataForm AddDiskrForm = new Menu.AddDiskrDataForm();
        private Menu.AddDataForPenForm AddDataForm = new Menu.AddDataForPenForm();
        private Menu.TimeSForm TimeSelForm = new Menu.TimeSForm();
        private Menu.TimeForm DateTimeSelForm = new Menu.TimeForm();
        /// <summary>
        /// Public, unlike its neighbours, so code outside this class can reach the archive search
        /// window.
        /// </summary>
        public Menu.ArhivFindForm ArhivFindWindow = new Menu.ArhivFindForm();
        private Menu.MemoryStateForm MSF = new Menu.MemoryStateForm();
        private Menu.ReportViewForm ReportViewPanel = new Menu.ReportViewForm();
        private Menu.FindMenuForm FindForm = new Menu.FindMenuForm();

        #endregion

        // проект
        private string NewPrjName = "";

        // имя хоста
        private string NewUSBName = "default";

        // informations about device
        private Menu.VIPProperties VIP = new Menu.VIPProperties();

        // тест кнопок клавиатуры
        private Menu.KeyboardTestForm KeyboardTest = new Menu.KeyboardTestForm(null);

        // окно теста ДВВ

        private Menu.DVVTestForm DVVTest = new Menu.DVVTestForm();

        #endregion
	}
}
