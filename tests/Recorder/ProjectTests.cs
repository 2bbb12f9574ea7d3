// A configuration saved with SaveProject loads back with LoadProject: its pens, their settings and
// the network settings; the project is remembered in LastProjName.rmt (the starter's other lines
// stay). Run with tests/env.sh (MONO_IOMAP) under Xvfb like the recorder.
using System;
using System.IO;
using SELVETIX.Variables;
using Xunit;

public class ProjectTests
{
    [Fact]
    public void SavedProjectLoadsBackWithItsPens()
    {
        string prj = "ProjectTest" + Guid.NewGuid().ToString("N"), last = Constants_Enums.ProjectsStorage + "\\LastProjName.rmt";
        Directory.CreateDirectory(Constants_Enums.ProjectsStorage);
        string[] saved = File.Exists(last) ? File.ReadAllLines(last) : null, starter = { "x", "46", "[46]PMT59" };
        File.WriteAllLines(last, starter);
        try
        {
            DeviceVariables dev = RecorderRig.NewDevice();
            dev.AddPen("").Set_Calc("D1*2");
            dev.AddPen("").Set_MaxVal("150");
            dev.Set_TCPort("5020");
            dev.AddScreen("").Gistogram.Set_ShowTableRamka(1);
            Assert.True(dev.SaveProject(prj, true, false));

            dev = RecorderRig.NewDevice();
            Assert.True(dev.LoadProject(prj, false));
            Assert.Equal(2, dev.Pen.Count);
            Assert.Equal("Перо 2", ((PenClass)dev.Pen[1]).Name);
            Assert.Equal("D1*2", ((PenClass)dev.Pen[0]).Calc);
            Assert.Equal(150, ((PenClass)dev.Pen[1]).MaxVal);
            Assert.Equal(5020, dev.NetAdapter.Port);
            Assert.Equal(1, ((ScreenClass)dev.Screen[0]).Gistogram.ShowTableRamka);
            string[] lines = File.ReadAllLines(last);
            Assert.Equal(prj, lines[0]);
            Assert.Equal(starter[2], lines[2]);
        }
        finally
        {
            if (saved != null) File.WriteAllLines(last, saved); else File.Delete(last);
            if (Directory.Exists(Constants_Enums.PrjDir + prj)) Directory.Delete(Constants_Enums.PrjDir + prj, true);
        }
    }
}
