using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The PMT59 starter (002) through ProjectStarter.Main. Needs the run's setup (tests/env.sh):
// MONO_IOMAP=all, MONO_REGISTRY_PATH and HKLM\Ident.
public class StarterPMT59Tests
{
	const string Prj = "/Storage Card2/Projects/LastProjName.rmt";
	const string Exe = "/Storage Card/PMT59.exe";
	const string Ran = "/Storage Card/PMT59.ran";

	static void RunStarter()
	{
		// A stand-in for the recorder that leaves a mark when started.
		Directory.CreateDirectory("/Storage Card");
		// Deleting the mark first means a mark found afterwards can only come from this run
		// starting the exe.
		File.Delete(Ran);
		CompilerResults r = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
			new CompilerParameters { GenerateExecutable = true, OutputAssembly = Exe },
			"class P{static void Main(){System.IO.File.WriteAllText(\"" + Ran + "\",\"\");}}");
		Assert.False(r.Errors.HasErrors);
		// Main is static and non-public, so it is reached by reflection; the type sits in
		// namespace StarterPMT69M inside assembly StarterPMT59.
		Type t = Assembly.Load("StarterPMT59").GetType("StarterPMT69M.ProjectStarter");
		t.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });
		for (int i = 0; i < 300 && !File.Exists(Ran); i++) Thread.Sleep(100);
		Assert.True(File.Exists(Ran));
		using (RegistryKey clock = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Clock"))
		{
			Assert.Equal(1, clock.GetValue("AutoDST"));
			Assert.Equal(1, clock.GetValue("HomeDST"));
		}
	}

	static string IdentName()
	{
		using (RegistryKey k = Registry.LocalMachine.OpenSubKey("Ident"))
			return (string)k.GetValue("Name");
	}

	[Fact]
	public void MissingFileGetsDefaultsAndDefaultSerial()
	{
		File.Delete(Prj);
		RunStarter();
		// With no file, the starter writes nine default lines, and serial 0000001 gives the name
		// PMT59ID0000001.
		Assert.Equal(new[] { "Default project", "46", "[46]PMT59", "0000001", "2", "7", "120", "0.00001", "1" }, File.ReadAllLines(Prj));
		Assert.Equal("PMT59ID0000001", IdentName());
	}

	[Fact]
	public void ExistingFileIsKeptAndGivesItsSerial()
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Prj));
		// The fourth line is the serial: 0004242 becomes PMT59ID0004242, and the file must come
		// back unchanged.
		string[] lines = { "Line", "46", "[46]PMT59", "0004242", "2", "7", "120", "0.00001", "1" };
		File.WriteAllLines(Prj, lines);
		RunStarter();
		Assert.Equal(lines, File.ReadAllLines(Prj));
		Assert.Equal("PMT59ID0004242", IdentName());
	}
}
