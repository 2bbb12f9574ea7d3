/*
 * Each test drives SELVETIX.COM_port over a socat pty pair. The port opens end A, and end B is
 * either left silent, written by the test itself, or served by a Python device script. Peers owns
 * the pair: Start links A and B, and can also launch a script on B and wait for its "ready" line.
 * Dispose kills every process it started and deletes its folder.
 */
extern alias PMT69M;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using PMT69M::SELVETIX;
using Xunit;

// SELVETIX.COM_port through the PMT69M starter's assembly, which links the same source file.
// The far ends of the port are the device stand-ins of stubs/peers on a socat pty pair.
public unsafe class ComPortTests : IDisposable
{
	readonly Peers peers = new Peers();

	public void Dispose()
	{
		peers.Dispose();
	}

	[Fact]
	public void AsciiParcelRoundTripWithIoModule()
	{
		peers.Start("io_module.py", "3", "37", "1.5");
		COM_port port = new COM_port();
		// The parcel is read back in steps. ParcelAnalize must return 1 with address 3. The data
		// past its first two characters is then hex-decoded by StrToHex into the four bytes of
		// value, which must come out as the 1.5 the script was given.
		Assert.True(port.Open(peers.A, 115200, 3000));
		Assert.Equal(0, port.Transmit(":3;37;010001;"));
		string answer = port.Receive();
		byte addr = 0;
		string data = "";
		float value = 0;
		Assert.Equal(1, port.ParcelAnalize(answer, ref addr, ref data));
		Assert.Equal(3, addr);
		Assert.True(port.StrToHex((byte*)&value, data.Substring(2), 8, 1));
		Assert.Equal(1.5f, value);
	}

	[Fact]
	public void CorruptedParcelIsRefused()
	{
		peers.Start(null);
		COM_port port = new COM_port();
		string refused = null;
		port.ErrorEvent += (s, e) => refused = e.ErrorParcel;
		Assert.True(port.Open(peers.A, 115200, 1000));
		// A one-byte buffer makes each write reach the pty at once, so Receive sees the whole
		// parcel.
		using (FileStream far = new FileStream(peers.B, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
		{
			byte[] bad = Encoding.ASCII.GetBytes("!3;0A;00\r");
			far.Write(bad, 0, bad.Length);
			far.Flush();
			// The port refuses this parcel: Receive gives an empty string, and ErrorEvent carries
			// the parcel without its trailing CR.
			Assert.Equal("", port.Receive());
		}
		Assert.Equal("!3;0A;00", refused);
	}

	[Fact]
	public void Crc16OfKnownModbusFrame()
	{
		// This read-holding-registers request (slave 1, address 0, ten registers) is sent as 01 03
		// 00 00 00 0A C5 CD, so its CRC read low byte first is 0xCDC5.
		byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A };
		fixed (byte* p = frame)
			Assert.Equal((ushort)0xCDC5, new COM_port().CRC16Table(6, p));
	}

	[Fact]
	public void ModbusRegistersReadFromSlave()
	{
		peers.Start("modbus_slave.py", "7", "h:1283=4660", "h:1284=22136");
		COM_port port = new COM_port();
		port.PortType = true;
		Assert.True(port.Open(peers.A, 9600, 3000));
		Assert.True(port.SetPortActiveProtocol(ProtocolType.MODBUS));
		// err starts at 0xFF so the 0 checked below proves the read set it.
		byte err = 0xFF;
		// The slave was given 4660 (0x1234) at 1283 and 22136 (0x5678) at 1284, so two registers
		// from 1283 return both.
		Assert.Equal(new ushort[] { 0x1234, 0x5678 }, port.ReadRegisters03(7, 1283, 2, ref err));
		Assert.Equal(0, err);
	}

	[Fact]
	public void ModbusReadWithNoAnswerTimesOut()
	{
		// No script is started, so nothing answers on B, and the read ends after the 300 ms
		// timeout with null and ERR_TIMEOUT.
		peers.Start(null);
		COM_port port = new COM_port();
		Assert.True(port.Open(peers.A, 9600, 300));
		port.SetPortActiveProtocol(ProtocolType.MODBUS);
		byte err = 0;
		Assert.Null(port.ReadRegisters04(7, 1024, 1, ref err));
		Assert.Equal(COM_port.ERR_TIMEOUT, err);
	}
}

// A socat pty pair A-B in a folder of its own, and a device stand-in of stubs/peers on B.
sealed class Peers : IDisposable
{
	public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
	/// <summary>
	/// Each Peers has its own folder, so links A and B of tests run side by side do not collide.
	/// </summary>
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "peers" + Guid.NewGuid().ToString("N"));
	public string A { get { return Path.Combine(Dir, "A"); } }
	public string B { get { return Path.Combine(Dir, "B"); } }
	readonly List<Process> started = new List<Process>();

	public Peers()
	{
		Directory.CreateDirectory(Dir);
	}

	static string FindRoot(string dir)
	{
		// Trimming '/' makes GetDirectoryName drop the last folder, not just the slash; past the
		// root the name becomes null and Path.Combine throws.
		return Directory.Exists(Path.Combine(dir, "stubs", "peers")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
	}

	Process Run(string file, string args)
	{
		ProcessStartInfo psi = new ProcessStartInfo(file, args);
		psi.UseShellExecute = false;
		// Standard output is redirected so Start can read the script's "ready" line.
		psi.RedirectStandardOutput = true;
		Process p = Process.Start(psi);
		started.Add(p);
		return p;
	}

	public void Start(string script, params string[] args)
	{
		Run("socat", "pty,raw,echo=0,link=" + A + " pty,raw,echo=0,link=" + B);
		// Waits up to 100 × 50 ms = 5 s for socat to create both links, then goes on either way.
		for (int i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++) Thread.Sleep(50);
		if (script != null)
			Assert.Equal("ready", Run("python3", "\"" + Path.Combine(Root, "stubs", "peers", script) + "\" " + B + " \"" + string.Join("\" \"", args) + "\"").StandardOutput.ReadLine());
	}

	public void Dispose()
	{
		// Processes are killed newest first, the script before socat; one that has already exited
		// throws InvalidOperationException, which is ignored.
		for (int i = started.Count - 1; i >= 0; i--)
		{
			try { started[i].Kill(); started[i].WaitForExit(); }
			catch (InvalidOperationException) { }
		}
		Directory.Delete(Dir, true);
	}
}
