// Exchange with the measuring modules and with a SCADA master: a recorder device whose ports
// COM (internal bus), oCOM (external port) and COM3 (board controller) are pseudo-terminals with the
// stand-ins of stubs/peers (or the test as a master) on their far ends, worked by SELVETIX.Threads.
// Run with tests/env.sh (MONO_IOMAP) under Xvfb like the recorder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SELVETIX;
using SELVETIX.Variables;
using Xunit;

[Collection("Recorder")]
public unsafe class ExchangeTests : IDisposable
{
	readonly List<Peers> peers = new List<Peers>();
	readonly string[] dirs = { Constants_Enums.PrjDir, Constants_Enums.StorageDir, Constants_Enums.ProjectsStorage };
	DeviceVariables Dev;

	Peers Peer(string script, params string[] args)
	{
		Peers p = new Peers();
		peers.Add(p);
		p.Start(script, args);
		return p;
	}

	// The device as MainForm starts it, with the internal bus and the external port on ptys.
	DeviceVariables Start(Peers bus, Peers ext)
	{
		// The same lock is held by RecorderRig.NewDevice, so no other device is built while the
		// port names and project paths are switched. The port names are switched only around the
		// constructor and then restored. The paths stay switched until Dispose, because saving and
		// loading the project still need them. peers[0], the first Peer created in a test, gives
		// the project folder.
		lock (typeof(RecorderRig))
		{
			string[] names = { Constants_Enums.COMin, Constants_Enums.COMout };
			Constants_Enums.COMin = bus.A;
			Constants_Enums.COMout = ext.A;
			Constants_Enums.PrjDir = peers[0].Dir + "/";
			Constants_Enums.StorageDir = Constants_Enums.ProjectsStorage = peers[0].Dir;
			Dev = RecorderRig.NewDevice();
			Constants_Enums.COMin = names[0];
			Constants_Enums.COMout = names[1];
		}
		// Threads works on this device from now on; Dispose stops the threads only while
		// Threads.Device is still this one.
		Threads.Device = Dev;
		return Dev;
	}

	// The settings are saved and loaded as the recorder's start loads its project: the external port
	// takes the protocol, and requests are handled once the load is over.
	void Load()
	{
		// Both calls must succeed; after the load the device's collections hold new objects, so
		// references taken before it can be stale.
		Assert.True(Dev.SaveProject("Обмен", true, true));
		Assert.True(Dev.LoadProject("Обмен", false));
	}

	static void Until(Func<bool> done)
	{
		// Polls up to 150 times at 100 ms, about 15 s; the final check evaluates done once more so
		// a timeout fails here instead of passing silently.
		for (int i = 0; i < 150 && !done(); i++) Thread.Sleep(100);
		Assert.True(done());
	}

	public void Dispose()
	{
		// The watchdog is stopped first, then the workers, then every port the test opened; COM3
		// is set only by the backlight test.
		Threads.StopWatchDog();
		if (Threads.Device == Dev) Threads.StopThreads();
		foreach (COM_port p in new[] { Dev.COM, Dev.oCOM, Dev.COM3 }) if (p != null) p.Close();
		foreach (Peers p in peers) p.Dispose();
		// Restores the paths captured when the test object was built, which Start overwrote.
		Constants_Enums.PrjDir = dirs[0];
		Constants_Enums.StorageDir = dirs[1];
		Constants_Enums.ProjectsStorage = dirs[2];
	}

	PeriferalsClass Module(byte addr, ushort type, params string[] channels)
	{
		// Each string passed in becomes one channel via AddChannal, in order.
		PeriferalsClass p = Dev.AddPeriferal("М" + addr);
		p.Address = addr;
		p.Type = type;
		foreach (string c in channels) p.AddChannal(c);
		return p;
	}

	[Fact]
	public void PollsModulesComputesPenAndWritesRelay()
	{
		// The bus script serves module 1 (type 37, values 1.5 and 2.5) and, after "--", module 2
		// (type 38); the external port gets no script.
		Start(Peer("io_module.py", "1", "37", "1.5", "2.5", "--", "2", "38"), Peer(null));
		PeriferalsClass adc = Module(1, 37, "0", "0"), din = Module(2, 38, "1", "2");
		PenClass pen = Dev.AddPen("");
		pen.AddData(0, 0);
		// D1 comes from AddData(0, 0); with the first channel at 1.5 the pen's value is 1.5 * 2 =
		// 3, as asserted below.
		pen.Set_Calc("D1*2");
		PeriferalsClass.Channal_class relay = (PeriferalsClass.Channal_class)din.Channal[1];
		relay.AddData(0, 0);
		// The relay only reaches 1 if its D1 is the pen's 3 (3 > 2), which the wait below expects.
		relay.Set_Calc("D1>2");
		Threads.StartThreads();
		Until(() => relay.Value == 1);
		Assert.Equal(new[] { 1.5, 2.5 }, adc.Channal.Cast<PeriferalsClass.Channal_class>().Select(c => c.Value));
		Assert.Equal(3, pen.cValue);
		byte mask = 0;
		double d = 0;
		// Asking module 2 over the bus must give mask 1, so the relay's state reached the module
		// itself, not only the channel object.
		Assert.True(Threads.General_thread.ReadParameters(":2;37;000020;", ref mask, ref d));
		Assert.Equal(1, mask);
	}

	// An event over two pens feeds a relay; after the project is saved and loaded back, as at a
	// restart, the event still has its data and the relay follows it.
	[Fact]
	public void EventOverTwoPensDrivesRelayAfterRestart()
	{
		Start(Peer("io_module.py", "1", "37", "1.5", "2.5", "--", "2", "38"), Peer(null));
		Module(1, 37, "0", "0");
		PeriferalsClass din = Module(2, 38, "1", "2");
		din.RelayCount = 8; // as the module reports, so the load finds it
		PeriferalsClass.Channal_class relay = (PeriferalsClass.Channal_class)din.Channal[1];
		// Pen i takes sub-index i, so pen 0 reads 1.5 and pen 1 reads 2.5; the event D1<D2 is then
		// 1.5 < 2.5, true.
		for (int i = 0; i < 2; i++) { PenClass pen = Dev.AddPen(""); pen.AddData(0, i); pen.Set_Calc("D1"); }
		EventClass ev = Dev.AddEvent("");
		ev.AddData(0, 0);
		ev.AddData(1, 0);
		ev.Set_Calc("D1<D2");
		// Sources past the two pens index events, so 2 + event index binds the relay to this
		// event.
		relay.AddData(2 + Dev.Event.IndexOf(ev), 0);
		relay.Set_Calc("D1");
		Load();
		// The load replaced the objects, so the relay is fetched again from the second module.
		relay = (PeriferalsClass.Channal_class)((PeriferalsClass)Dev.Periferals[1]).Channal[1];
		Threads.StartThreads();
		Until(() => relay.Value == 1);
		// The run fails if the error log under the project folder names the event followed by
		// "->".
		string errors = Path.Combine(peers[0].Dir, "Logs", "Errors.log");
		Assert.False(File.Exists(errors) && File.ReadAllText(errors).Contains(ev.Name + "->"));
	}

	[Fact]
	public void ModuleGoesOffLineAndBackOnLine()
	{
		Peers bus = Peer(null);
		// The module runs directly on the bus's far end, so the test can kill it and start it
		// again.
		Func<Process> module = () => Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Peers.Root, "stubs/peers/io_module.py") + "\" " + bus.B + " 1 37 4") { UseShellExecute = false });
		Process m = module();
		Start(bus, Peer(null));
		Dev.ErrMissingCount = 2;
		Dev.COM.MaxRecieveRepeated = 0;
		PeriferalsClass adc = Module(1, 37, "0");
		adc.MisCheckPeriod = TimeSpan.FromSeconds(1);
		PeriferalsClass.Channal_class ch = (PeriferalsClass.Channal_class)adc.Channal[0];
		Threads.StartThreads();
		Until(() => ch.Value == 4);
		m.Kill();
		m.WaitForExit();
		// Off line shows as LineState 1, value -11111 and state 99; on line again as 0, the read
		// value 4 and 0.
		Until(() => adc.LineState == 1 && ch.Value == -11111 && ch.State == 99);
		m = module();
		try { Until(() => adc.LineState == 0 && ch.Value == 4 && ch.State == 0); }
		finally { m.Kill(); }
	}

	[Fact]
	public void ModbusMasterPollsExternalModuleAndSetsRelay()
	{
		Start(Peer(null), Peer("modbus_slave.py", "3", "i:1283=5", "h:7=32768"));
		Dev.ExtDevEn = 1;
		Dev.Set_OutCOM_Protocol((byte)ProtocolType.MODBUS);
		// Both modules sit at slave address 3: pm reads its inputs and relay, own reads one
		// register bit.
		PeriferalsClass pm = Module(3, (ushort)DevicesType.MODBUS_PM_32_20, "1", "1", "1", "2"), own = Module(3, 0, "4");
		foreach (PeriferalsClass p in new[] { pm, own })
		{
			p.ExternalDevice = true;
			p.OutCOM_Protocol = ProtocolType.MODBUS;
		}
		PeriferalsClass.Channal_class relay = (PeriferalsClass.Channal_class)pm.Channal[3], bit = (PeriferalsClass.Channal_class)own.Channal[0];
		relay.AddData(Dev.Pen.Count + Dev.Event.Count, 2); // the third input
		relay.Set_Calc("D1");
		bit.Set_MdCmd(2); // function 03; bit 16 is the top bit of the register
		bit.Set_MdAddr("7");
		bit.Set_MdParTyp(4);
		bit.Set_MdBitPos("16");
		Threads.StartThreads();
		Until(() => relay.Value == 1 && bit.Value == 1);
		// The slave's input register 1283 holds 5, binary 101, so the first three inputs read 1,
		// 0, 1 and the third (1) sets the relay.
		Assert.Equal(new double[] { 1, 0, 1 }, pm.Channal.Cast<PeriferalsClass.Channal_class>().Take(3).Select(c => c.Value));
		// The workers are stopped before the test uses oCOM as a master itself, so no poll shares
		// the port.
		Assert.True(Threads.StopThreads());
		byte err = 0;
		Assert.Equal(new ushort[] { 1 }, Dev.oCOM.ReadRegisters03(3, 1292, 1, ref err)); // relay 1 is bit 0
	}

	[Fact]
	public void FindDevicesReportsModulesAndTheirTypes()
	{
		Start(Peer("io_module.py", "1", "37", "1", "2", "3", "--", "2", "38"), Peer(null));
		Dev.MinAddrSearch = 1;
		Dev.MaxAddrSearch = 3;
		Dev.COM.MaxRecieveRepeated = 0;
		// Searches addresses 1 to 3; the find thread clears its interface when done, and FindState
		// 100 marks a finished search.
		Threads.StartFindThread();
		Until(() => Threads.FindPeriferals_interface == null);
		Assert.Equal(100, Dev.FindState);
		PeriferalsClass[] found = Dev.Periferals.Cast<PeriferalsClass>().ToArray();
		// Module 1 reports three channels because the script gave it three values.
		Assert.Equal(new[] { "1:37:3", "2:38:16" }, found.Select(p => p.Address + ":" + p.Type + ":" + p.Channal.Count));
		Assert.Equal(8, found[1].RelayCount);
	}

	// A request to the recorder from a master on the far end of oCOM; the answer without its CRC.
	static byte[] Ask(COM_port master, params byte[] req)
	{
		master.TRANSMIT(req);
		List<byte> a = new List<byte>();
		// Bytes are gathered for up to 50 polls of 100 ms. Once more than four are in, the CRC of
		// all but the last two must equal those two, low byte first. A partial frame fails that
		// check and waiting goes on; null means no whole frame came.
		for (int i = 0; i < 50; i++)
		{
			Thread.Sleep(100);
			a.AddRange(master.RECIEVE() ?? new byte[0]);
			byte[] f = a.ToArray();
			if (f.Length > 4)
				fixed (byte* p = f)
					if (master.CRC16Table((ushort)(f.Length - 2), p) == (f[f.Length - 2] | f[f.Length - 1] << 8)) return f.Take(f.Length - 2).ToArray();
		}
		return null;
	}

	[Fact]
	public void ModbusSlaveAnswersWithCrcAfterLogin()
	{
		Peers ext = Peer(null);
		Start(Peer("io_module.py", "1", "38"), ext);
		Dev.Set_OutCOM_Protocol((byte)ProtocolType.MODBUS);
		Dev.Set_DevAddr("5");
		Load();
		Dev.AddPen("").pValue = 12.5;
		PeriferalsClass m = Module(1, 38, "1", "1", "2");
		((PeriferalsClass.Channal_class)m.Channal[1]).Value = 1;
		((PeriferalsClass.Channal_class)m.Channal[2]).Value = 1;
		COM_port master = new COM_port();
		Assert.True(master.Open(ext.B, 9600, 0)); // left in ASCII mode: it keeps every byte that comes
		// 12.5 as an IEEE float is 0x41480000, sent high byte first.
		Assert.Equal(new byte[] { 5, 4, 4, 0x41, 0x48, 0, 0 }, Ask(master, 5, 4, 0, 0, 0, 2));
		Assert.Equal(new byte[] { 5, 3, 4, 0, 5, 0, 0x46 }, Ask(master, 5, 3, 0, 0x0B, 0, 2));
		Assert.Equal(new byte[] { 5, 1, 1, 1 }, Ask(master, 5, 1, 0, 0, 0, 1));
		Assert.Equal(new byte[] { 5, 2, 1, 2 }, Ask(master, 5, 2, 0, 0, 0, 2));
		byte[] setAddr = { 5, 0x10, 0, 0x0B, 0, 1, 2, 0, 17 };
		// A write before the login gets function 0x10 with the top bit set, 0x90.
		Assert.Equal(0x90, Ask(master, setAddr)[1]);
		byte[] login = new byte[29];
		login[0] = 5; login[1] = 0x10; login[3] = 0xE0; login[5] = 11; login[6] = 22; login[9] = (byte)'0'; // user 0, password "0"
		Assert.Equal(new byte[] { 5, 0x10, 0, 0xE0, 0, 11 }, Ask(master, login));
		// Written straight to the far end, so the master's CRC is not added and the two last bytes
		// are wrong on purpose.
		using (FileStream far = new FileStream(ext.B, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
		{
			far.Write(new byte[] { 5, 0x10, 0, 0x0B, 0, 1, 2, 0, 17, 0x12, 0x34 }, 0, 11); // bad CRC
			far.Flush();
		}
		Thread.Sleep(300);
		master.TRANSMIT(new byte[] { 9, 4, 0, 0, 0, 2 }); // another address
		Thread.Sleep(300);
		// Neither the bad-CRC frame nor the request for address 9 may be answered. A stray answer
		// would sit first in Ask's buffer and change this frame.
		Assert.Equal(new byte[] { 5, 3, 4, 0, 5, 0, 0x46 }, Ask(master, 5, 3, 0, 0x0B, 0, 2)); // no answer came before this one
		// The address is still 5, so the frame with the bad CRC was not applied.
		Assert.Equal(5, Dev.DevAddress);
		Assert.Equal(new byte[] { 5, 0x10, 0, 0x0B, 0, 1 }, Ask(master, setAddr));
		Assert.Equal(17, Dev.DevAddress);
	}

	// After the login, the events are chosen (register 0 = 3) and an event's formula (its register 0x0D) is written.
	[Fact]
	public void ModbusMasterWritesEventFormula()
	{
		Peers ext = Peer(null);
		Start(Peer(null), ext);
		Dev.Set_OutCOM_Protocol((byte)ProtocolType.MODBUS);
		Dev.Set_DevAddr("5");
		Load();
		EventClass ev = Dev.AddEvent("");
		COM_port master = new COM_port();
		Assert.True(master.Open(ext.B, 9600, 0));
		byte[] login = new byte[29];
		login[0] = 5; login[1] = 0x10; login[3] = 0xE0; login[5] = 11; login[6] = 22; login[9] = (byte)'0';
		Assert.Equal(new byte[] { 5, 0x10, 0, 0xE0, 0, 11 }, Ask(master, login));
		Assert.Equal(new byte[] { 5, 0x10, 0, 0, 0, 1 }, Ask(master, 5, 0x10, 0, 0, 0, 1, 2, 0, 3));
		// The formula "1" goes as one register, high byte 0; RefreshEvent then evaluates it,
		// giving true.
		Assert.Equal(new byte[] { 5, 0x10, (byte)Dev.Event.Count, 0x0D, 0, 1 }, Ask(master, 5, 0x10, (byte)Dev.Event.Count, 0x0D, 0, 1, 2, 0, (byte)'1'));
		ev.RefreshEvent();
		Assert.True(ev.Event);
	}

	[Fact]
	public void AsciiSlaveReadsAndWritesConfiguration()
	{
		Peers ext = Peer(null);
		Start(Peer("io_module.py", "1", "37", "1.5"), ext);
		Dev.Set_DevAddr("5");
		Load();
		Dev.AddPen("").Set_Calc("7");
		Module(1, 37, "0");
		Threads.StartThreads();
		COM_port master = new COM_port();
		Assert.True(master.Open(ext.B, 9600, 3000));
		// One request, one reply line.
		Func<string, string> ask = q => { master.Transmit(q); return master.Receive(); };
		Assert.Equal("!5;70;", ask(":5;0;"));
		Assert.Equal("!5;" + ((PenClass)Dev.Pen[0]).tValue + ";", ask(":5;1;0;"));
		Assert.Equal("!5;1;", ask(":5;32;"));
		Assert.Equal("!5;$0;", ask(":5;38;000001;Линия 2;"));
		Assert.Equal("!5;Линия 2;", ask(":5;37;000001;"));
		// A request for another address gets an empty reply.
		Assert.Equal("", ask(":6;32;"));
		Assert.Equal("!5;003FC00000;", ask(":5;38;0100FF;(37;010001);")); // handed on to module 1
		Assert.Equal("!5;$0;", ask(":5;38;000000;04;")); // the users' section
		Assert.Equal("!5;" + ((Identify_User_class.UserClass)MainForm.MForm.AccessC.User[0]).Name + ";", ask(":5;37;010001;"));
		Assert.Equal("!5;$3;", ask(":5;37;010002;")); // no password goes out
		Assert.Equal("!5;$0;", ask(":5;33;7;"));
		// After command 33 the device answers as address 7, so the next request uses it.
		Assert.Equal(7, Dev.DevAddress);
		Assert.Equal("!7;$0;", ask(":7;34;3;"));
		// The new rate code is applied by a worker, not at once, hence the wait.
		Until(() => Dev.OutCOM_BaudRate == 3);
	}

	[Fact]
	public void BacklightAndWatchdogCommandsReachBoard()
	{
		// The board is created first so that peers[0], and with it the project folder, is the
		// board's folder; the log path is its argument.
		Peers board = new Peers();
		peers.Add(board);
		string log = Path.Combine(board.Dir, "board.log");
		board.Start("board_controller.py", log);
		Start(Peer(null), Peer(null));
		Dev.COM3 = new COM_port();
		Dev.COM3.PortType = true;
		Assert.True(Dev.COM3.Open(board.A, 115200, 0));
		Func<string[]> lines = () => File.Exists(log) ? File.ReadAllLines(log) : new string[0];
		// With no wait time the screen goes dark, expected as LIGHT_0 in the board's log.
		Dev.Set_ScrSaveOnTime(1);
		Dev.WaitTime = 0;
		Dev.KeyWasPressed();
		Threads.StartThreads();
		Threads.StartWatchDog();
		Until(() => lines().Contains("LIGHT_0"));
		Dev.WaitTime = 10;
		Dev.KeyWasPressed(); // a key lights the screen again
		Until(() => lines().Contains("LIGHT_9"));
		Threads.StopWatchDog();
		Until(() => lines().Contains("stop"));
		// Apart from light commands, the board must first see start, then pin.
		Assert.Equal(new[] { "start", "pin" }, lines().Where(s => !s.StartsWith("LIGHT")).Take(2));
	}

	[Fact]
	public void SupervisorRestartsStoppedWorker()
	{
		Start(Peer(null), Peer(null));
		Threads.StartThreads();
		Threads.StartWatchDog();
		// Clearing the flag and waiting for it to be set again proves the worker is running.
		Threads.PenEmulThread.ItsAlive = false;
		Until(() => Threads.PenEmulThread.ItsAlive); // the worker runs
		// The stopped worker must clear its interface; one pass of the supervisor below must
		// create it again.
		Threads.PenEmulThread.tRunning = false;
		Until(() => Threads.PenEmul_interface == null);
		Threads.ThreadControlThread.Work(null);
		Assert.NotNull(Threads.PenEmul_interface);
		Threads.PenEmulThread.ItsAlive = false;
		Until(() => Threads.PenEmulThread.ItsAlive);
	}

	[Fact]
	public void UptimeCountsSeconds()
	{
		Start(Peer(null), Peer(null));
		Threads.StartThreads();
		long s = Threads.ThreadControlThread.SecsFromStart;
		Thread.Sleep(3100);
		// 3.1 s asleep allows 2 to 4 counted seconds, since the count may tick just before or
		// after the sleep.
		Assert.InRange(Threads.ThreadControlThread.SecsFromStart - s, 2, 4);
	}
}
