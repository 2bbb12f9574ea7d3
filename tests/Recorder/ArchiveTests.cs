// The archive (DB.BD) with the recorder's own pen: records written in two blocks, the second one past
// midnight into the next day's file, come back in order both ways; a search finds the first record
// at or after a time; a day is copied and deleted. Run with tests/env.sh (MONO_IOMAP) like the recorder.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using DB;
using SELVETIX.Variables;
using Xunit;

public class ArchiveTests : IDisposable
{
    readonly string Prj = "ArchiveTest" + Guid.NewGuid().ToString("N");
    readonly BD Db = new BD();
    readonly PenClass Pen;
    readonly DateTime T0 = new DateTime(2026, 12, 13, 23, 59, 0);

    public ArchiveTests()
    {
        DeviceVariables dev = (DeviceVariables)FormatterServices.GetUninitializedObject(typeof(DeviceVariables));
        dev.SilentBoot = true;
        Pen = new PenClass(dev, "T");
        Assert.True(Db.Initiate(Prj, T0));
        // values 0..5 every 20 s from 23:59:00; the last one is a sensor break (error 3)
        for (int i = 0; i < 6; i++)
        {
            Pen.arDB.Add(new PenData(T0.AddSeconds(i * 20), i, (byte)(i == 5 ? 3 : 0)));
            if (i == 2 || i == 5)
                Assert.True(Db.AddBlock(Pen), Db.LastErrorMsg);
        }
    }

    public void Dispose()
    {
        Db.Del(Prj);
    }

    static string Values(ArrayList data)
    {
        string s = "";
        foreach (PenData p in data)
            s += p.Value + ";";
        return s;
    }

    [Fact]
    public void BlocksReadBackInOrder()
    {
        ArrayList data;
        Assert.Empty(Pen.arDB);
        Db.SetIndex(Pen, DateTime.MinValue, 1);
        Assert.True(Db.GetBlock(Pen, 100, out data));
        Assert.Equal("0;1;2;3;4;5;", Values(data));
        Assert.Equal(T0.AddSeconds(100), ((PenData)data[5]).DT);
        Assert.Equal(3, ((PenData)data[5]).Error);

        Db.SetIndex(Pen, DateTime.MaxValue, -1);
        Db.GetBlock(Pen, -4, out data);
        Assert.Equal("2;3;4;5;", Values(data));
        Db.GetBlock(Pen, -4, out data);
        Assert.Equal("0;1;", Values(data));
    }

    [Theory]
    [InlineData(40, "2")]
    [InlineData(41, "3")]
    [InlineData(101, null)]
    public void SearchFindsFirstRecordAtOrAfter(int seconds, string value)
    {
        PenData found;
        bool ok = Db.Search(Pen, T0.AddSeconds(seconds), DateTime.MinValue, double.MinValue, double.MinValue, 0, false, out found);
        Assert.Equal(value != null, ok);
        if (ok)
            Assert.Equal(value, found.Value.ToString());
    }

    [Fact]
    public void DayCopiedAndDeleted()
    {
        string usb = Path.Combine(Path.GetTempPath(), Prj);
        Assert.Equal(2, Db.GetDays(Prj).Count);
        Assert.True(Db.CopyDays(Prj, T0.Date, usb), Db.LastErrorMsg);
        Assert.True(File.Exists(Path.Combine(usb, Pen.DBName, "20261213.dat")));
        Assert.False(File.Exists(Path.Combine(usb, Pen.DBName, "20261214.dat")));
        Directory.Delete(usb, true);

        Assert.True(Db.DelDays(Prj, T0.Date));
        Assert.Equal(T0.Date.AddDays(1), (DateTime)Db.GetDays(Prj)[0]);
        Assert.Equal(1, Db.GetDays(Prj).Count);
    }
}
