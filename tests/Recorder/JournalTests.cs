// The journals: an error and an event reported through Constants_Enums reach the journal's
// subscribers (the main form's error and event logs) and are appended to StorageDir\Logs, the
// folder that "copy logs to USB" copies. Run with tests/env.sh (MONO_IOMAP) like the recorder.
using System;
using SELVETIX;
using SELVETIX.Variables;
using Xunit;

public class JournalTests
{
    [Fact]
    public void ErrorAndEventReachJournalsAndLogFiles()
    {
        string err = "ошибка " + Guid.NewGuid().ToString("N"), evt = "событие " + Guid.NewGuid().ToString("N");
        ErrorEventArgs gotErr = null;
        EVENTEventArgs gotEvt = null;
        VarERROREventHandler onErr = (s, e) => { if (e.ErrorParcel == err) gotErr = e; };
        VarEVENTEventHandler onEvt = (s, e) => { if (e.EVENTParcel == evt) gotEvt = e; };
        Constants_Enums.ErrorEvent += onErr;
        Constants_Enums.EVENTEvent += onEvt;
        try
        {
            Constants_Enums.SetErrorEvent(this, new ErrorEventArgs(err, 1));
            Constants_Enums.SetEVENTEvent(this, new EVENTEventArgs(evt, (int)Constants_Enums.e_MSGTypes.Norm));
        }
        finally
        {
            Constants_Enums.ErrorEvent -= onErr;
            Constants_Enums.EVENTEvent -= onEvt;
        }
        Assert.Equal(System.Drawing.Color.Red, gotErr.color);
        Assert.Equal(System.Drawing.Color.Green, gotEvt.color);
        Assert.Contains(err, System.IO.File.ReadAllText(Constants_Enums.StorageDir + "\\Logs\\Errors.log"));
        Assert.Contains(evt, System.IO.File.ReadAllText(Constants_Enums.StorageDir + "\\Logs\\Events.log"));
    }
}
