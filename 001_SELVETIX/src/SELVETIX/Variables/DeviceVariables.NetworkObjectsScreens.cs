/*
 * Checks operator-entered network settings (address mode, MAC, IP, subnet mask, gateway, TCP port)
 * and writes only changed values to NetAdapter; bad address text raises an error event through
 * Constants_Enums.SetErrorEvent instead of throwing. It also appends pens, events, reports,
 * screens and peripherals to their shared lists while holding each list's SyncRoot, giving each
 * new item the next Index. Pens, events and reports also get a numbered name not yet in use. Test
 * mode swaps Screen for generated screens of at most 12 pens each, keeping the real list in
 * TmpScreen and the active number in OldActiveScreen until CloseTestMode puts them back.
 * ShowScreen lays out the MainForm control panel for the screen returned by SelectedScreen, which
 * clamps ActiveScreen, and then hands drawing to that ScreenClass.
 */
using System;
using Microsoft.Win32;

namespace SELVETIX.Variables
{ 	
/// <summary>
/// Переменные устройства
/// </summary>
public partial class DeviceVariables: NamesClass
{
	/// <summary>
	/// Устанавливает режим получения адреса
	/// </summary>
	public void Set_DHCPenable(byte val)
	{
		// Out-of-range modes are clamped to the last entry of EthernetIpArray rather than
		// rejected, so with a 3-entry array a value of 7 becomes 2. The adapter is written only
		// when the clamped value differs from its current mode.
		if (val > Constants_Enums.EthernetIpArray.Length - 1)
		{
			val = (byte)(Constants_Enums.EthernetIpArray.Length - 1);
		}
		if (this.NetAdapter != null && this.NetAdapter.DHCPenable != val)
		{
			this.NetAdapter.setEnableDHCP(val, false);
		}
	}
	
	/// <summary>
	/// Режим получения адреса
	/// </summary>
	public string Getstr_DHCPenable()
	{
		// The stored mode is used directly as an index into EthernetIpArray, the same array
		// Set_DHCPenable clamps against.
		return Constants_Enums.EthernetIpArray[(int)this.NetAdapter.DHCPenable];
	}
	
	/// <summary>
	/// Устанавливает MAC-адрес
	/// </summary>
	public void Set_MACaddress(string val)
	{
		// Six dot-separated fields are expected, but only the last three are read: the first three
		// are located and their text discarded, and bytes 0..2 are always set to 0, 30 and 218.
		// Example: "1.2.3.10.20.30" yields bytes {0,30,218,10,20,30} and the string
		// "00.30.218.10.20.30".
		string addr = val.Trim();
    	byte[] mac = new byte[6];
    	int pos;
		string Oct3, Oct4, Oct5;
	    try
	    {
	    	pos = addr.IndexOf('.');
	    	addr.Substring(0, pos);
	    	mac[0] = 0;
	    	int pos1 = addr.IndexOf('.', pos + 1);
	    	addr.Substring(pos + 1, pos1 - pos - 1);
	    	mac[1] = 30;
	    	int pos2 = addr.IndexOf('.', pos1 + 1);
	    	addr.Substring(pos1 + 1, pos2 - pos1 - 1);
	    	mac[2] = 218;
	    	int pos3 = addr.IndexOf('.', pos2 + 1);
	    	Oct3 = addr.Substring(pos2 + 1, pos3 - pos2 - 1);
	    	// Convert.ToByte accepts decimal 0..255 and throws on anything else. A missing dot
	    	// also throws, because IndexOf returns -1 and Substring gets a negative length; both
	    	// cases land in the catch below.
	    	mac[3] = System.Convert.ToByte(Oct3);
	    	int pos4 = addr.IndexOf('.', pos3 + 1);
	    	Oct4 = addr.Substring(pos3 + 1, pos4 - pos3 - 1);
	    	mac[4] = System.Convert.ToByte(Oct4);
	    	Oct5 = addr.Substring(pos4 + 1);
	    	mac[5] = System.Convert.ToByte(Oct5);
	    	// The comparison string keeps the last three fields as typed, so "010" stays "010"
	    	// here while the byte is 10. Text that differs from MACaddress only in such zeros
	    	// still counts as a change.
	    	addr = "00.30.218." + Oct3 + "." + Oct4 + "." + Oct5;
	    }
	    catch
	    {
            // Bad input only raises an error event quoting the original text; the adapter is left
            // as it was.
            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибочно введён MAC-адрес: " + val, 0));
	    	return;
	    }
	    // Unlike the other setters, setMACaddress receives the six parsed bytes rather than text,
	    // with true as its second argument.
	    if (this.NetAdapter != null && this.NetAdapter.MACaddress != addr)
	    {
	    	this.NetAdapter.setMACaddress(mac, true);
	    }
	}
	
	/// <summary>
	/// MAC-адрес
	/// </summary>
	public string Get_MACaddress()
	{
		return this.NetAdapter.MACaddress;
	}
	
	/// <summary>
	/// Устанавливает IP-адрес
	/// </summary>
	public void Set_IPaddress(string val)
	{
		// Each octet is parsed as a 16-bit value. Text like "300" parses and is then rejected by
		// the range check below, while "70000" or letters fail inside Convert; both paths end in
		// the same error event.
		string addr = val.Trim();
		ushort Octet1, Octet2, Octet3, Octet4;
		int pos;
		string s1, s2, s3, s4;
	    try
	    {
	    	pos = addr.IndexOf('.');
	    	s1 = addr.Substring(0, pos);
	    	Octet1 = System.Convert.ToUInt16(s1);
	    	
	    	int pos1 = addr.IndexOf('.', pos + 1);
	    	s2 = addr.Substring(pos + 1, pos1 - pos - 1);
	    	Octet2 = System.Convert.ToUInt16(s2);
	    	
	    	int pos2 = addr.IndexOf('.', pos1 + 1);
	    	s3 = addr.Substring(pos1 + 1, pos2 - pos1 - 1);
	    	Octet3 = System.Convert.ToUInt16(s3);
	    	
	    	// The fourth field is everything after the third dot, so "1.2.3.4.5" leaves "4.5",
	    	// which fails to convert and is reported as an error.
	    	s4 = addr.Substring(pos2 + 1);
	    	Octet4 = System.Convert.ToUInt16(s4);
	    	
	    	if (Octet1 > 255
	    	 || Octet2 > 255
	    	 || Octet3 > 255
	    	 || Octet4 > 255)
	    	{
                // Throwing here routes out-of-range octets into the catch below, so they get the
                // same error message as unparsable text.
                throw new ArgumentException("Диапазон значения 0 .. 255");
            }
	    	
	    	// The stored text is rebuilt from the original substrings, so leading zeros such as
	    	// "010" survive into the comparison with IP_adress and into setIPaddress.
	    	addr = s1 + "." + s2 + "." + s3 + "." + s4;
	    }
	    catch
	    {
            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибочно введён IP-адрес: " + val, 0));
	    	return;
	    }
	    if (this.NetAdapter != null
	     && this.NetAdapter.IP_adress != addr)
	    {
	    	this.NetAdapter.setIPaddress(addr, false);
	    	// NewIpAddr is raised only when a different address was actually passed to the
	    	// adapter; an unchanged address leaves the flag as it was.
	    	this.NewIpAddr = true;
	    }
	}
	
	/// <summary>
	/// IP-адрес
	/// </summary>
	public string Get_IPaddress()
	{
		return this.NetAdapter.IP_adress;
	}
	
	/// <summary>
	/// Устанавливает маску подсети
	/// </summary>
	public void Set_SubnetMask(string val)
	{
		string addr = val.Trim();
		ushort Octet1, Octet2, Octet3, Octet4;
		int pos;
		string s;
	    try
	    {
	    	pos = addr.IndexOf('.');
	    	s = addr.Substring(0, pos);
	    	Octet1 = System.Convert.ToUInt16(s);
	    	int pos1 = addr.IndexOf('.', pos + 1);
	    	s = addr.Substring(pos + 1, pos1 - pos - 1);
	    	Octet2 = System.Convert.ToUInt16(s);
	    	int pos2 = addr.IndexOf('.', pos1 + 1);
	    	s = addr.Substring(pos1 + 1, pos2 - pos1 - 1);
	    	Octet3 = System.Convert.ToUInt16(s);
	    	s = addr.Substring(pos2 + 1);
	    	Octet4 = System.Convert.ToUInt16(s);
	    	addr = Octet1 + "." + Octet2 + "." + Octet3 + "." + Octet4;
	    }
	    catch
	    {
            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибочно введёна маска подсети: " + val, 0));
	    	return;
	    }
	    if (this.NetAdapter != null
	     && this.NetAdapter.Subnet_mask != addr)
	    {
	    	this.NetAdapter.setSubnetMask(addr, false);
	    }
	}
	
	/// <summary>
	/// Маска подсети
	/// </summary>
	public string Get_SubnetMask()
	{
		return this.NetAdapter.Subnet_mask;
	}
	
	/// <summary>
	/// Устанавливает шлюз
	/// </summary>
	public void Set_Gateway(string val)
	{
		string addr = val.Trim();
		ushort Octet1, Octet2, Octet3, Octet4;
		int pos;
		string s;
	    try
	    {
	    	pos = addr.IndexOf('.');
	    	s = addr.Substring(0, pos);
	    	Octet1 = System.Convert.ToUInt16(s);
	    	int pos1 = addr.IndexOf('.', pos + 1);
	    	s = addr.Substring(pos + 1, pos1 - pos - 1);
	    	Octet2 = System.Convert.ToUInt16(s);
	    	int pos2 = addr.IndexOf('.', pos1 + 1);
	    	s = addr.Substring(pos1 + 1, pos2 - pos1 - 1);
	    	Octet3 = System.Convert.ToUInt16(s);
	    	s = addr.Substring(pos2 + 1);
	    	Octet4 = System.Convert.ToUInt16(s);
	    	addr = Octet1 + "." + Octet2 + "." + Octet3 + "." + Octet4;
	    }
	    catch
	    {
            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs("Ошибочно введён Шлюз: " + val, 0));
	    	return;
	    }
		if (this.NetAdapter != null
		 && this.NetAdapter.Gateway != addr)
		{
			this.NetAdapter.setGateway(addr, false);
		}
	}
	
	/// <summary>
	/// Шлюз
	/// </summary>
	public string Get_Gateway()
	{
		return this.NetAdapter.Gateway;
	}
	
	/// <summary>
	/// Устанавливает номер порта
	/// </summary>
	public void Set_TCPort(string val)
	{
		byte done;
		int port = 0;
		// StrToInt reports failure through done, and the port is accepted only when done is 0 and
		// the result lies in 0..65535. Invalid text is dropped without an error event, unlike the
		// address setters.
		port = StrToInt(val, out done);
		if (port >= 0 && port <= 65535 && done == 0
		 && this.NetAdapter != null
		 && this.NetAdapter.Port != port)
		{
			this.NetAdapter.Port = port;
		}
	}
	
	/// <summary>
	/// Номер порта
	/// </summary>
	public string Getstr_TCPort()
	{
		return this.NetAdapter.Port.ToString();
	}
	
	/// <summary>
	/// Генерирует ошибку
	/// </summary>
	/// <param name="Msg">Текст ошибки</param>
	public void SendError(string Msg)
	{
		// Locking this makes error raising wait for SendEvent and for any other code that locks
		// this same DeviceVariables instance.
		lock(this)
		{
			Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(Msg, 0));
		}
	}
	
	/// <summary>
	/// Генерирует событие
	/// </summary>
	/// <param name="Msg">Текст события</param>
	public void SendEvent(string Msg)
	{
		// Uses the same lock as SendError, so events and errors from this instance are raised one
		// at a time.
		lock(this)
		{
			Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(Msg, 0));
		}
	}
	
	/// <summary>
	/// Добавляет периферию
	/// </summary>
	/// <param name="name">Имя</param>
	/// <returns>Указатель на новый объект</returns>
    public PeriferalsClass AddPeriferal(string name)
    {
    	// The new Index is the largest existing Index plus one; since the scan starts from 0, the
    	// first peripheral gets 1. Address starts from 1, so the first peripheral gets address 2
    	// and later ones the largest address plus one, e.g. addresses {2,5} give 6. Gaps are never
    	// filled.
    	int Index = 0;
    	byte Address = 1;
    	PeriferalsClass res;
    	lock (this.Periferals.SyncRoot)
    	{
	        foreach (PeriferalsClass list in this.Periferals)
	        {
	        	if (list.Index > Index)
	        	{
	        		Index = list.Index;
	        	}
	        	if (list.Address > Address)
	        	{
	        		Address = list.Address;
	        	}
	        }
	        Index ++;
	        Address ++;
	        // The given name is not checked against existing peripherals, and unlike the other Add
	        // methods no event is raised.
	        PeriferalsClass toAdd = new PeriferalsClass(this, name);
	        toAdd.Index = Index;
	        toAdd.Address = Address;
	        this.Periferals.Add(toAdd);
	        // TrimToSize after every add keeps the list's capacity equal to its count.
	        this.Periferals.TrimToSize();
	        res = toAdd;
    	}
        return res;
    }
    
	/// <summary>
	/// Добавляет перо
	/// </summary>
	/// <param name="need">Какой экран или NULL для первого</param>
	/// <returns>Указатель на новый объект</returns>
    public PenClass AddPen(string need)
    {
    	int Index = 0;
    	byte Number;
   		byte FoundIt = 1;
   		string NeedName;
   		// The first candidate is numbered Count+1. The loop below bumps the number and rescans
   		// from the start whenever any pen already has that name. Example: pens "Перо 1" and "Перо
   		// 3" give candidate "Перо 3", which collides, so the new pen becomes "Перо 4".
   		Number = (byte)(this.Pen.Count + 1);
   		NeedName = "Перо " + Number;
        int addToEnd;
        lock (this.Pen.SyncRoot)
        {
	        while (FoundIt == 1)
	        {
	        	FoundIt = 0;
		        foreach (PenClass list in this.Pen)
		        {
		        	if (list.Name == NeedName)
		        	{
		        		Number ++;
		        		NeedName = "Перо " + Number;
		        		FoundIt = 1;
		        		break;
		        	}
		        }
   			}
	        // Index is separate from the name number: it is the largest existing Index plus one,
	        // or 1 for the first pen.
	        foreach (PenClass list in this.Pen)
	        {
	        	if (list.Index > Index)
	        	{
	        		Index = list.Index;
	        	}
	        }
	        Index ++;
	        addToEnd = this.Pen.Add(new PenClass(this, NeedName));
	        ((PenClass)this.Pen[addToEnd]).Index = Index;
	        ((PenClass)this.Pen[addToEnd]).Set_color((byte)(Number << 1));
	        this.Pen.TrimToSize();
        }
        // The event is raised after the lock is released, and the new pen is read back at the
        // position Add reported.
        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Добавлено перо: " + NeedName + ".", 0));
        return ((PenClass)this.Pen[addToEnd]);
    }
    
	/// <summary>
	/// Добавляет событие
	/// </summary>
	/// <param name="need">Какой экран или NULL для первого</param>
	/// <returns>Указатель на новый объект</returns>
    public EventClass AddEvent(string need)
    {
    	int Index = 0;
    	byte Number;
   		byte FoundIt = 1;
   		string NeedName;
   		// Same naming scheme as AddPen with the "Событие" prefix: the candidate Count+1 is bumped
   		// until unique, and Index is the largest existing Index plus one. No colour is assigned.
   		Number = (byte)(this.Event.Count + 1);
   		NeedName = "Событие " + Number;
        int addToEnd;
        lock (this.Event.SyncRoot)
        {
	        while (FoundIt == 1)
	        {
	        	FoundIt = 0;
		        foreach (EventClass list in this.Event)
		        {
		        	if (list.Name == NeedName)
		        	{
		        		Number ++;
		        		NeedName = "Событие " + Number;
		        		FoundIt = 1;
		        		break;
		        	}
		        }
   			}
	        foreach (EventClass list in this.Event)
	        {
	        	if (list.Index > Index)
	        	{
	        		Index = list.Index;
	        	}
	        }
	        Index ++;
	        addToEnd = this.Event.Add(new EventClass(this, NeedName));
	        ((EventClass)this.Event[addToEnd]).Index = Index;
	        this.Event.TrimToSize();
        }
        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Добавлено событие: " + NeedName + ".", 0));
        return ((EventClass)this.Event[addToEnd]);
    }
    
	/// <summary>
	/// Добавляет архив
	/// </summary>
	/// <param name="need">Какой экран или NULL для первого</param>
	/// <returns>Указатель на новый объект</returns>
    public ReportClass AddReport(string need)
    {
    	int Index = 0;
    	byte Number;
   		byte FoundIt = 1;
   		string NeedName;
   		// Same scheme again with the "Отчёт" prefix: a unique name from Count+1 upward and Index
   		// from the largest existing Index.
   		Number = (byte)(this.Report.Count + 1);
   		NeedName = "Отчёт " + Number;
        int addToEnd;
        lock (this.Report.SyncRoot)
        {
	        while (FoundIt == 1)
	        {
	        	FoundIt = 0;
		        foreach (ReportClass list in this.Report)
		        {
		        	if (list.Name == NeedName)
		        	{
		        		Number ++;
		        		NeedName = "Отчёт " + Number;
		        		FoundIt = 1;
		        		break;
		        	}
		        }
   			}
	        foreach (ReportClass list in this.Report)
	        {
	        	if (list.Index > Index)
	        	{
	        		Index = list.Index;
	        	}
	        }
	        Index ++;
	        addToEnd = this.Report.Add(new ReportClass(this, NeedName));
	        ((ReportClass)this.Report[addToEnd]).Index = Index;
	        this.Report.TrimToSize();
        }
        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Добавлен отчёт: " + NeedName + ".", 0));
        return ((ReportClass)this.Report[addToEnd]);
    }
    
	/// <summary>
	/// Добавляет экран
	/// </summary>
	/// <param name="need">Какой экран или NULL для первого</param>
	/// <returns>Указатель на новый объект</returns>
    public ScreenClass AddScreen(string need)
    {
    	int Index = 0;
    	byte Number;
   		string NeedName;
   		// Screens are named from Count+1 without the uniqueness scan the other Add methods use, so
   		// an existing name can repeat. Only Index is derived from the largest existing Index.
   		Number = (byte)(this.Screen.Count + 1);
   		NeedName = "Экран " + Number;
        int addToEnd;
        lock (this.Screen.SyncRoot)
        {
	        foreach (ScreenClass list in this.Screen)
	        {
	        	if (list.Index > Index)
	        	{
	        		Index = list.Index;
	        	}
	        }
	        Index ++;
	        addToEnd = this.Screen.Add(new ScreenClass(this, NeedName));
	        ((ScreenClass)this.Screen[addToEnd]).Index = Index;
	        this.Screen.TrimToSize();
        }
        Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs("Добавлен экран: " + NeedName + ".", 0));
        return ((ScreenClass)this.Screen[addToEnd]);
    }
    
	/// <summary>
	/// Устанавливает Test-режим
	/// </summary>
    public bool SetTestMode()
    {
    	int TestScreenIndex = 0;
    	int PenIndex = 0;
    	int wndIndex = 0;
    	bool Last = false;
    	
    	// Проверка есть ли перья!
    	if (this.Pen.Count == 0)
    	{
    		// With no pens no test screen can be built, so test mode is refused before any list or
    		// control is touched.
    		return false;
    	}
    	
    	// The real screen list is kept by reference in TmpScreen before Screen is pointed at
    	// TestScreen; CloseTestMode swaps it back.
    	this.TmpScreen = this.Screen;
    	this.TestScreen.Clear();
    	
    	while (!Last)
    	{
    		// Each pass builds one screen holding up to 12 consecutive pens. Its name starts with
    		// the first pen number, and the last one is appended after the inner loop. With 15
    		// pens this gives "Тестовый экран 1-12" and "Тестовый экран 13-15". With exactly 12
    		// pens the break ends the run after one screen, so no empty screen is made.
    		this.TestScreen.Add(new ScreenClass(this, "Тестовый экран " + (PenIndex + 1) + "-"));
    		this.TestScreen.TrimToSize();
	    	wndIndex = 0;
	    	while (wndIndex < 12)
	    	{
				((ScreenClass)this.TestScreen[TestScreenIndex]).Pen.Add(this.Pen[PenIndex]);
	    		PenIndex ++;
	    		if (PenIndex >= this.Pen.Count)
	    		{
	    			Last = true;
	    			break;
	    		}
	    		wndIndex ++;
	    	}
    		((ScreenClass)this.TestScreen[TestScreenIndex]).Name += PenIndex;
			((ScreenClass)this.TestScreen[TestScreenIndex]).Graphic.Set_Visible(0);
			((ScreenClass)this.TestScreen[TestScreenIndex]).Gistogram.Set_Visible(1);
			((ScreenClass)this.TestScreen[TestScreenIndex]).Gistogram.Set_ShowTableRamka(0);
    		// Each finished screen is set to show its histogram without the table frame and with
    		// the graph hidden. TestScreenIndex always points at the newest item, because
    		// TestScreen was cleared before the first add.
    		TestScreenIndex ++;
    	}
    	this.Screen = this.TestScreen;
    	// ActiveScreen is saved and reset to 0 so SelectedScreen returns the first test screen
    	// during the search below.
    	this.OldActiveScreen = this.ActiveScreen;
    	
	   	this.ActiveScreen = 0;
	   	
	    MainForm.MForm.ArhiveBtn.Visible = false;
	    MainForm.MForm.PrevUstBtn.Visible = true;
	    MainForm.MForm.NextUstBtn.Visible = true;
    	
    	// Searches the first test screen for the first pen whose Ust list is non-empty and marks
    	// that pen's first Ust as SelectedByTest. Reading index 0 is in range because every test
    	// screen receives at least one pen, and each increment is bounds-checked before the next
    	// pass reads it.
    	this.PenEmulIndex = 0;
    	this.UstEmulIndex = -1;
    	while (this.UstEmulIndex == -1)
    	{
	    	if (((PenClass)this.SelectedScreen().Pen[this.PenEmulIndex]).Ust.Count == 0)
	    	{
	    		this.PenEmulIndex ++;
	    	}
	    	else
	    	{
		    	this.UstEmulIndex = 0;
		    	((PenClass.UstClass)((PenClass)this.SelectedScreen().Pen[this.PenEmulIndex]).Ust[this.UstEmulIndex]).SelectedByTest = true;
	    	}
	    	// If no pen on the screen has any Ust, PenEmulIndex steps back to the last pen and
	    	// UstEmulIndex stays -1. Example: with 3 pens it runs 1, 2, 3 and ends at 2.
	    	if (this.PenEmulIndex >= this.SelectedScreen().Pen.Count)
	    	{
	    		this.PenEmulIndex --;
	    		break;
	    	}
    	}

	    this.PenUstValEmul = true;
	    MainForm.MForm.TestUstPnl.Visible = true;
	    // ShowScreen() also recomputes NextScreenSwitchTime when ScreenScroll is non-zero, then
	    // lays out the first test screen.
	    this.ShowScreen();
	    MainForm.MForm.MenuMode = false;

    	return true;
    }
    
	/// <summary>
	/// Закрывает Test-режим
	/// </summary>
    public void CloseTestMode()
    {
	    // The swap is done under the lock of the list current at entry, which is the test list
	    // after SetTestMode. TestScreen keeps its screens until the next SetTestMode clears it.
	    this.PenUstValEmul = false;
	    MainForm.MForm.TestUstPnl.Visible = false;
		lock (this.Screen.SyncRoot)
		{
    		this.Screen = this.TmpScreen;
		   	this.ActiveScreen = this.OldActiveScreen;
		}
	    // The button states are reset directly; the restored screen is not redrawn here.
	    MainForm.MForm.ArhiveBtn.Visible = true;
	    MainForm.MForm.PrevUstBtn.Visible = false;
	    MainForm.MForm.NextUstBtn.Visible = false;
    }
    
/// <summary>
/// Высчитывает время следующего обновления экрана
/// </summary>
	public void ShowScreen()
	{
	    // ScreenScroll picks the period added to Now_Time: codes 1 to 5 give 1, 2, 5, 10 and 30
	    // minutes, and any other non-zero code gives 15 minutes. Code 0 leaves
	    // NextScreenSwitchTime unchanged. Example: code 3 at 12:00 gives 12:05.
	    if (this.ScreenScroll != 0)
	    {
	    	TimeSpan ts;
	    	switch (this.ScreenScroll)
	    	{
	    		case 1: 
	    			ts = new TimeSpan(0, 1, 0);
	                break;
	    		case 2: 
	    			ts = new TimeSpan(0, 2, 0);
	                break;
	    		case 3: 
	    			ts = new TimeSpan(0, 5, 0);
	                break;
	    		case 4: 
	    			ts = new TimeSpan(0, 10, 0);
	                break;
	    		case 5: 
	    			ts = new TimeSpan(0, 30, 0);
	                break;
	    		default:
	    			ts = new TimeSpan(0, 15, 0);
	    			break;
	    	}
	        this.NextScreenSwitchTime = this.Now_Time.Add(ts);
	    }
	    // Drawing uses Now_Time whether or not a switch time was computed.
	    this.ShowScreen(this.Now_Time);
	}
    
/// <summary>
/// Показывает активный экран
/// </summary>
	public void ShowScreen(DateTime TimeToShow)
    {
		int x, y, w, h;
		
		// With no screens the form is left untouched.
		if (this.SelectedScreen() == null)
		{
			return;
		}
	    
	    MainForm.MForm.ModeNameLbl.Text = this.SelectedScreen().Name;
	    // CountPunkts starts at 4, becomes 6 when a waveform screen shows its graph, and then has
	    // ChCount added at the end. Example: graph visible and 3 pens give 6+3=9; Ch1..Ch3 are
	    // shown, Ch4..Ch12 hidden, and CurrPunkt is set to 9.
	    MainForm.MForm.CountPunkts = 4;
	    // The archive button is hidden first and shown again only for a waveform screen with a
	    // visible graph, overriding what SetTestMode or CloseTestMode set.
	    MainForm.MForm.ArhiveBtn.Visible = false;
	    if (this.SelectedScreen().Type == Constants_Enums.s_ScreenTypes.Waveform)
	    {
		    if (this.SelectedScreen().Graphic.Visible == 1)
		    {
		        MainForm.MForm.ArhiveBtn.Visible = true;

		        MainForm.MForm.PSpeedPnl.Visible = true;
		        MainForm.MForm.PSpeedPnl.BackColor = System.Drawing.Color.SteelBlue;
		        MainForm.MForm.CountPunkts = 6;
		        MainForm.MForm.PSpeedEnabled = true;
		        // PaperSpeed is used directly as an index into Constants_Enums.PaperSpeed.
		        MainForm.MForm.PSpeedTxt.Text = Constants_Enums.PaperSpeed[(int)this.SelectedScreen().Graphic.PaperSpeed];
		    }
		    else
		    {
		        MainForm.MForm.PSpeedPnl.Visible = false;
		        MainForm.MForm.PSpeedEnabled = false;
		    }

        	// ChCount is zeroed first so a waveform screen with neither table nor graph visible
        	// adds nothing to CountPunkts.
        	MainForm.MForm.ChCount = 0;
        	if (this.SelectedScreen().Table.Visible == 1
        	 || this.SelectedScreen().Graphic.Visible == 1)
        	{
    	        MainForm.MForm.ChPnl.Visible = true;
    	        MainForm.MForm.ChPnl.BackColor = System.Drawing.Color.Black;
    	        // ChCount is the screen's full pen count, but only buttons 1..12 exist. With more
    	        // than 12 pens all twelve buttons show, and CountPunkts still counts every pen.
    	        MainForm.MForm.ChCount = this.SelectedScreen().Pen.Count;
		        for (int i = 1; i < 13; i++)
		        {
		            switch (i)
		            {
		                case 1 :
		                    if (MainForm.MForm.ChCount > 0)
		                    {
		                        MainForm.MForm.Ch1btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch1btn.Visible = false;
		                    }
		                    break;
		                 case 2 :
		                    if (MainForm.MForm.ChCount > 1)
		                    {
		                        MainForm.MForm.Ch2btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch2btn.Visible = false;
		                    }
		                    break;
		                 case 3 :
		                    if (MainForm.MForm.ChCount > 2)
		                    {
		                        MainForm.MForm.Ch3btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch3btn.Visible = false;
		                    }
		                    break;
		                 case 4 :
		                    if (MainForm.MForm.ChCount > 3)
		                    {
		                        MainForm.MForm.Ch4btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch4btn.Visible = false;
		                    }
		                    break;
		                 case 5 :
		                    if (MainForm.MForm.ChCount > 4)
		                    {
		                        MainForm.MForm.Ch5btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch5btn.Visible = false;
		                    }
		                    break;
		                 case 6 :
		                    if (MainForm.MForm.ChCount > 5)
		                    {
		                        MainForm.MForm.Ch6btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch6btn.Visible = false;
		                    }
		                    break;
		                 case 7 :
		                    if (MainForm.MForm.ChCount > 6)
		                    {
		                        MainForm.MForm.Ch7btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch7btn.Visible = false;
		                    }
		                    break;
		                 case 8 :
		                    if (MainForm.MForm.ChCount > 7)
		                    {
		                        MainForm.MForm.Ch8btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch8btn.Visible = false;
		                    }
		                    break;
		                 case 9 :
		                    if (MainForm.MForm.ChCount > 8)
		                    {
		                        MainForm.MForm.Ch9btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch9btn.Visible = false;
		                    }
		                    break;
		                 case 10 :
		                    if (MainForm.MForm.ChCount > 9)
		                    {
		                        MainForm.MForm.Ch10btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch10btn.Visible = false;
		                    }
		                    break;
		                 case 11 :
		                    if (MainForm.MForm.ChCount > 10)
		                    {
		                        MainForm.MForm.Ch11btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch11btn.Visible = false;
		                    }
		                    break;
		                 case 12 :
		                    if (MainForm.MForm.ChCount > 11)
		                    {
		                        MainForm.MForm.Ch12btn.Visible = true;
		                    }
		                    else
		                    {
		                        MainForm.MForm.Ch12btn.Visible = false;
		                    }
		                    break;
		            }
		        }
		    }
		    else
		    {
		        MainForm.MForm.ChPnl.Visible = false;
		    }
	    }
	    else
	    {
	        MainForm.MForm.PSpeedPnl.Visible = false;
	        MainForm.MForm.PSpeedEnabled = false;
	        MainForm.MForm.ChCount = 0;
	        MainForm.MForm.ChPnl.Visible = false;
	    }
	    MainForm.MForm.CountPunkts += MainForm.MForm.ChCount;
	    MainForm.MForm.CurrPunkt = MainForm.MForm.CountPunkts;
	    // The number shown is ActiveScreen plus one, read after SelectedScreen may have clamped
	    // it.
	    MainForm.MForm.ScrNumTxt.Text = (this.ActiveScreen + 1).ToString();
	    MainForm.MForm.ControlPnl.Visible = true;
	    MainForm.MForm.ControlPnl.Refresh();
	    
	    // The drawing rectangle starts below the status bar. Width is the X resolution minus one;
	    // height is the Y resolution minus one minus the control panel height. Example: 800x480
	    // with a 60-pixel panel gives w 799 and h 419.
	    x = 0;
	    y = MainForm.MForm.StatusBar.Height;
	    w = Constants_Enums.ScrXres - 1;
	    h = Constants_Enums.ScrYres - 1 - MainForm.MForm.ControlPnl.Height;
	    this.SelectedScreen().TimeToShow = TimeToShow;
	
	    this.SelectedScreen().ShowScreen(x, y, w, h);
    }
    
/// <summary>
/// Убирает экран
/// </summary>
    public bool HideScreen()
    {
    	if (this.SelectedScreen() == null)
    	{
    		// Having no screen is reported as a successful hide.
    		return true;
    	}
	    // While any of the six forms still has FirstDraw set, nothing is hidden and false is
	    // returned.
	    if (MainForm.MForm.GraphikF.FirstDraw == true
	     || MainForm.MForm.GistF.FirstDraw == true
	     || MainForm.MForm.TableF.FirstDraw == true
	     || MainForm.MForm.TablePerfF.FirstDraw == true
	     || MainForm.MForm.DiskretF.FirstDraw == true
	     || MainForm.MForm.MnemoF.FirstDraw == true)
	    {
	        return false;
	    }
	    this.SelectedScreen().HideScreen();
    	return true;
    }
    
/// <summary>
/// Перерисовывает экран
/// </summary>
    public void ReDrawScreen()
    {
		if (this.SelectedScreen() == null)
		{
			return;
		}
		// Like ShowScreen, this does nothing when there are no screens.
		this.SelectedScreen().ReDrawScreen();
    }
    
/// <summary>
/// Выбранный экран
/// </summary>
/// <returns>Указатель на объект ScreenClass</returns>
    public ScreenClass SelectedScreen()
    {
    	// Returns null for an empty list. Otherwise it clamps ActiveScreen down to the last index,
    	// changing the field itself: with 3 screens and ActiveScreen 5, ActiveScreen becomes 2.
    	if (this.Screen.Count == 0)
    	{
    		return null;
    	}
    	if (this.ActiveScreen >= this.Screen.Count)
    	{
    		this.ActiveScreen = this.Screen.Count - 1;
    	}
    	return ((ScreenClass)this.Screen[this.ActiveScreen]);
    }
    
/// <summary>
/// Функция события кнопки Ок
/// </summary>
    public void Okfunc()
    {
        // Only sets bOk; nothing here clears it.
        this.bOk = true;
    }
}
}
