// The network (EthernetClass): the recorder's Modbus/TCP server answers a client on this machine
// through DeviceVariables.ModbusTcpAnswer: pens' values (function 4), a write after the login
// register (function 16), blocks written back as they were read, the exception for an unknown
// function, and the move to a new TCP port.
// Run with tests/env.sh (MONO_IOMAP) under Xvfb like the recorder.
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using SELVETIX;
using SELVETIX.Variables;
using Xunit;

public class EthernetTests : IDisposable
{
    readonly DeviceVariables Dev = RecorderRig.NewDevice();

    public EthernetTests()
    {
        Dev.Set_TCPort(RecorderRig.FreePort().ToString());
        Dev.NetAdapter.StartNewTcpListener();
    }

    public void Dispose()
    {
        Dev.NetAdapter.StopTcpListener();
    }

    // One request (unit 1) to the recorder's port, the whole answer back.
    byte[] Ask(byte func, params byte[] data)
    {
        using (TcpClient c = new TcpClient("127.0.0.1", Dev.NetAdapter.Port))
        {
            NetworkStream s = c.GetStream();
            s.ReadTimeout = 5000;
            byte[] req = new byte[8 + data.Length];
            req[1] = 7; req[5] = (byte)(2 + data.Length); req[6] = 1; req[7] = func;
            data.CopyTo(req, 8);
            s.Write(req, 0, req.Length);
            byte[] head = new byte[6];
            for (int n = 0; n < 6; ) n += s.Read(head, n, 6 - n);
            byte[] ans = new byte[6 + head[5]];
            head.CopyTo(ans, 0);
            for (int n = 6; n < ans.Length; ) n += s.Read(ans, n, ans.Length - n);
            Assert.Equal(7, ans[1]); // transaction id comes back
            return ans;
        }
    }

    [Fact]
    public void ReadsPenValuesAsFloats()
    {
        Dev.AddPen("").pValue = 12.5;
        Dev.AddPen("").pValue = -3;
        byte[] a = Ask(4, 0, 0, 0, 4);
        Assert.Equal(new byte[] { 4, 8 }, new[] { a[7], a[8] });
        Assert.Equal(12.5f, BitConverter.ToSingle(new[] { a[12], a[11], a[10], a[9] }, 0));
        Assert.Equal(-3f, BitConverter.ToSingle(new[] { a[16], a[15], a[14], a[13] }, 0));
    }

    void LogIn()
    {
        Dev.COM = new COM_port(); // the login decodes the password with the internal port's table
        byte[] login = new byte[27];
        login[1] = 0xE0; login[3] = 11; login[4] = 22; login[7] = (byte)'0'; // user 0, password "0"
        Assert.Equal(0x10, Ask(0x10, login)[7]);
    }

    // A function 16 request that writes back the registers of a read answer from reg on.
    static byte[] WriteBack(int reg, byte[] read)
    {
        byte[] d = new byte[5 + read[8]];
        d[0] = (byte)(reg >> 8); d[1] = (byte)reg; d[3] = (byte)(read[8] / 2); d[4] = read[8];
        Array.Copy(read, 9, d, 5, read[8]);
        return d;
    }

    [Fact]
    public void WritesOnlyAfterLogin()
    {
        byte[] setAddr = { 0, 0x0B, 0, 1, 2, 0, 17 };
        byte[] a = Ask(0x10, setAddr);
        Assert.Equal(new byte[] { 0x90, 7 }, new[] { a[7], a[8] });
        LogIn();
        a = Ask(0x10, setAddr);
        Assert.Equal(new byte[] { 0x10, 0, 0x0B, 0, 1 }, new[] { a[7], a[8], a[9], a[10], a[11] });
        Assert.Equal(17, Dev.DevAddress);
    }

    // A block written back as it was read keeps its fields: the write skips the read-only registers
    // in it (a setpoint's event flag, the version after the serial number), and the pen pointer
    // reaches the pen's last setpoint.
    [Fact]
    public void BlocksWrittenBackAsReadKeepTheirFields()
    {
        LogIn();
        PenClass pen = Dev.AddPen("");
        pen.AddUst(""); pen.AddUst("");
        Ask(0x10, 0, 0, 0, 1, 2, 0, 2);                 // the pens
        Ask(0x10, 1, 0, 0, 1, 2, 0, 2);                 // pen 1, its second setpoint
        byte[] a = Ask(3, 1, 1, 0, 19);                 // name, event, value, hysteresis, type, ...
        Assert.Equal(3, a[7]);
        byte[] v = BitConverter.GetBytes(42.5f);
        Array.Reverse(v);
        v.CopyTo(a, 9 + 22);
        Assert.Equal(0x10, Ask(0x10, WriteBack(0x0101, a))[7]);
        Assert.Equal(42.5, ((PenClass.UstClass)pen.Ust[1]).Value);

        Ask(0x10, 0, 0, 0, 1, 2, 0, 0);                 // the device
        a = Ask(3, 4, 1, 0, 8);                         // serial number, version, device address
        a[9 + 15] = 17;
        Assert.Equal(0x10, Ask(0x10, WriteBack(0x0401, a))[7]);
        Assert.Equal(17, Dev.DevAddress);
    }

    [Fact]
    public void UnknownFunctionGetsException1()
    {
        byte[] a = Ask(0x2B, 0, 0, 0, 1);
        Assert.Equal(new byte[] { 0xAB, 1 }, new[] { a[7], a[8] });
    }

    [Fact]
    public void ListenerMovesToNewPort()
    {
        int old = Dev.NetAdapter.Port, port = RecorderRig.FreePort();
        Dev.Set_TCPort(port.ToString());
        Assert.Equal(port.ToString(), Dev.Getstr_TCPort());
        Assert.Equal(0x81, Ask(1, 0, 0, 0, 1)[7]); // no relays: exception, but from the new port
        Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", old));
    }
}

// A recorder device as MainForm builds it; the main form itself is not shown.
static class RecorderRig
{
    public static DeviceVariables NewDevice()
    {
        lock (typeof(RecorderRig))
        {
            if (MainForm.MForm == null)
            {
                MainForm f = (MainForm)FormatterServices.GetUninitializedObject(typeof(MainForm));
                f.StartForm = new StartDemoForm();
                f.AccessC = new Identify_User_class();
                MainForm.MForm = f;
            }
            return MainForm.MForm.Device = new DeviceVariables(true);
        }
    }

    public static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }
}
