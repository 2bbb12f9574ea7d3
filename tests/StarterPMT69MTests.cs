using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

// The PMT69M starter (003) run as the README runs it: mono on the built exe, MONO_IOMAP=all, a registry
// folder of its own, a working folder whose "COM3:" links to the board controller stand-in's pty.
public class StarterPMT69MTests : IDisposable
{
	const string Prj = "/Hard Disk/Projects/LastProjName.rmt";
	const string Exe = "/Mounted Volume/PMT69M.exe";
	readonly Peers peers = new Peers();

	public void Dispose()
	{
		peers.Dispose();
	}

	static bool WaitFor(Func<bool> done)
	{
		for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
		return done();
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void StarterStartsTheRecorder(bool boardOnCom3)
	{
		string log = Path.Combine(peers.Dir, "com3.log"), ran = Path.Combine(peers.Dir, "PMT69M.ran");
		string registry = Path.Combine(peers.Dir, "registry", "LocalMachine");
		Directory.CreateDirectory(Path.Combine(registry, "ident"));
		File.WriteAllText(Path.Combine(registry, "ident", "values.xml"), "<values/>");
		// A stand-in for the recorder that leaves a mark with the time zone it got.
		Directory.CreateDirectory("/Hard Disk");
		Directory.CreateDirectory(Path.GetDirectoryName(Exe));
		File.Delete(Prj);
		CompilerResults r = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
			new CompilerParameters { GenerateExecutable = true, OutputAssembly = Exe },
			"class P{static void Main(){System.IO.File.WriteAllText(\"" + ran + "\",System.Environment.GetEnvironmentVariable(\"TZ\"));}}");
		Assert.False(r.Errors.HasErrors);
		if (boardOnCom3)
		{
			peers.Start("board_controller.py", log);
			Process.Start("ln", "-s " + peers.A + " " + Path.Combine(peers.Dir, "COM3:")).WaitForExit();
		}

		ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Peers.Root, "003_COMport/bin/Debug/net48/StarterPMT69M.exe") + "\"");
		psi.UseShellExecute = false;
		psi.WorkingDirectory = peers.Dir;
		psi.EnvironmentVariables["MONO_IOMAP"] = "all";
		psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.GetDirectoryName(registry);
		using (Process starter = Process.Start(psi))
			Assert.True(starter.WaitForExit(30000));

		// the recorder got the time zone the starter set
		Assert.True(WaitFor(() => File.Exists(ran) && File.ReadAllText(ran) != ""));
		Assert.Equal(new[] { "Default project", "70", "[70]PMT69M", "00001", "2", "7", "10", "0.00001", "1" }, File.ReadAllLines(Prj));
		Assert.Contains(">PMT69MID00001<", File.ReadAllText(Path.Combine(registry, "ident", "values.xml")));
		if (boardOnCom3)
		{
			Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllLines(log).Length == 3));
			Assert.Equal(new[] { "KITL device", "PMT69M", "start" }, File.ReadAllLines(log));
		}
	}
}
