/*
 * Keeps an archive of fixed-size binary records per object and day, and serves reads, searches,
 * copies and deletes over it. Initiate must run first: it sets the project that every path is
 * built from, and writing, seeking, reading, searching and renaming do nothing useful until then.
 * Buffered records go through Flush and Write, which group them by day, and WriteDay merges each
 * group into its day file at the place a binary search (Bound) finds. SetIndex stores a position
 * per object in Cursors, and GetBlock reads on from it and moves it. File work is serialized on
 * the BD instance itself, which is the lock object for writes, seeks, reads, copies and deletes.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;

using SELVETIX.Variables;

namespace DB
{
    /// <summary>
    /// The recorder's archive (Device.DataBase). Every archived object (pen, setpoint, trend,
    /// event, relay channel) has a folder StorageDir\DB\&lt;project&gt;\&lt;DBName&gt; with one file a day,
    /// yyyyMMdd.dat. The archive worker appends the buffered records (arDB) to it in blocks. A file
    /// is a run of fixed-size records in time order, so the file is its own index by time: a time
    /// is found by halving it.
    /// A record is the 7-byte time stamp that FrameData reads (day, month, year-2000, hour, minute,
    /// second, hundredths), then for a pen FrameData's 7-byte pen part (float value in machine order,
    /// error, setpoint, trend), for the other objects one state byte.
    /// </summary>
    public class BD
    {
        /// <summary>Stops a running read or search.</summary>
        public bool BreakFlag;
        /// <summary>Stops writing (set when the device restarts).</summary>
        public bool AbortFlag;
        /// <summary>Stops a running copy.</summary>
        public bool StopCopy;
        /// <summary>Length of the time stamp and of a pen's part of a record.</summary>
        public int L_pen = 7;
        /// <summary>Progress of a search or copy, 0..100.</summary>
        public int CopyValue;
        /// <summary>
        /// Each failing method writes its exception text or its own message here; no method in this
        /// class clears it on success.
        /// </summary>
        public string LastErrorMsg = "";

        /// <summary>
        /// Pen record layout: bytes 0..6 time stamp, 7..10 float value, 11 error, 12 setpoint, 13
        /// trend.
        /// </summary>
        private const int PenSize = 14;
        /// <summary>
        /// State record layout: bytes 0..6 time stamp, byte 7 the state (0 or 1). ReadRecs also
        /// tells the record kinds apart by this size.
        /// </summary>
        private const int StateSize = 8;

        /// <summary>
        /// Null until Initiate; Write, Seek, Read, Search and Rename check it and do nothing (or
        /// fail) while it is null.
        /// </summary>
        private string Prj;
        /// <summary>
        /// MinValue before the first Initiate, so a day change is never reported against it.
        /// </summary>
        private DateTime Day = DateTime.MinValue;
        // Read position of each archived object (SetIndex/GetBlock), and of each pen after its last
        // search hit.
        private Hashtable Cursors = new Hashtable();
        /// <summary>
        /// Per pen, the Cursor just past its last Search hit; Search with Next resumes from it.
        /// </summary>
        private Hashtable Found = new Hashtable();

        /// <summary>
        /// A mutable position: Read moves it in place, so the stored Cursor object itself is
        /// advanced.
        /// </summary>
        private class Cursor
        {
            public DateTime Day;
            // Record in the day file; it may stand one past either end.
            public int Idx;

            public Cursor(DateTime Day, int Idx)
            {
                this.Day = Day;
                this.Idx = Idx;
            }
        }

        #region Подключение и смена суток
        /// <summary>
        /// Switches to a project: stores its name and the current date, drops every read and search
        /// position of the previous project, and makes sure the project folder exists.
        /// </summary>
        public bool Initiate(string PrjName, DateTime Now)
        {
            lock (this)
            {
                Prj = PrjName;
                Day = Now.Date;
                Cursors.Clear();
                Found.Clear();
                try
                {
                    // CreateDirectory does nothing when the folder is already there; a failure
                    // leaves the new project set but returns false.
                    Directory.CreateDirectory(PrjDir(PrjName));
                }
                catch (Exception e)
                {
                    LastErrorMsg = e.Message;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// On a new day every archived pen gets a record of its value at 23:59:59 of the past day
        /// and at 00:00:00 of the new one, so each day file holds its day from end to end.
        /// </summary>
        public void CheckForDayDivide(DateTime Now, DeviceVariables Device)
        {
            // Same date as last time: nothing to do.
            if (Now.Date == Day)
            {
                return;
            }
            // Boundary records go in only on a move forward in time, not on the first call (Day
            // still MinValue), and only while recording is online. A move back in time only resets
            // Day below.
            if (Now.Date > Day && Day != DateTime.MinValue && (Device.RegOnLine || Device.RegOnLineF))
            {
                // Last second of the stored day. Example: Day = 5th, Now = 6th 00:00:03 gives end
                // = 5th 23:59:59, with the second record at 6th 00:00:00. Skipped days in between
                // get no records.
                DateTime end = Day.AddDays(1).AddSeconds(-1);
                // The pen list is walked while Device.SyncDelPenArhObj is held.
                lock (Device.SyncDelPenArhObj)
                {
                    foreach (PenClass Pen in Device.Pen)
                    {
                        if (Pen.ArchivationEnable != 1)
                        {
                            continue;
                        }
                        // Same lock that Flush holds while it writes the buffer and empties it, so
                        // these two records are not lost between its copy and its Clear.
                        lock (Pen.arDB.SyncRoot)
                        {
                            // Both records carry the pen's current value and error, not a value
                            // measured at the boundary.
                            Pen.arDB.Add(new PenData(end, Pen.cValue, Pen.cError));
                            Pen.arDB.Add(new PenData(Now.Date, Pen.cValue, Pen.cError));
                        }
                    }
                }
            }
            // Reached on every date change, forward or back, with or without boundary records.
            Day = Now.Date;
        }
        #endregion

        #region Запись
        /// <summary>
        /// Each AddBlock overload writes the object's buffer into the folder named by its DBName,
        /// through Flush.
        /// </summary>
        public bool AddBlock(PenClass Pen)
        {
            return Flush(Pen.arDB, Pen.DBName);
        }

        public bool AddBlock(PenClass.UstClass Ust)
        {
            return Flush(Ust.arDB, Ust.DBName);
        }

        public bool AddBlock(PenClass.TrendClass Trend)
        {
            return Flush(Trend.arDB, Trend.DBName);
        }

        public bool AddBlock(EventClass Event)
        {
            return Flush(Event.arDB, Event.DBName);
        }

        public bool AddBlock(PeriferalsClass.Channal_class Channal)
        {
            return Flush(Channal.arDB, Channal.DBName);
        }

        /// <summary>
        /// When alarm-driven fast saving starts (RegState 2), the pen's pre-alarm records of the
        /// last PredTimeF go into its archive. RegState 1 (fast saving on) and 0 (off) write nothing.
        /// </summary>
        public bool AddBlockF(PenClass Pen, byte RegState)
        {
            // Only the start of fast saving writes; the buffer is left untouched for other states.
            if (RegState != 2)
            {
                return true;
            }
            lock (Pen.arDBF.SyncRoot)
            {
                // Start of the pre-alarm window. Example: Now_Time 12:00:00 and PredTimeF 30 s
                // give 11:59:30; older records are left out.
                DateTime from = Pen.ParentDevice.Now_Time.Subtract(Pen.ParentDevice.PredTimeF);
                ArrayList recs = new ArrayList();
                foreach (PenData rec in Pen.arDBF)
                {
                    if (rec.DT >= from)
                    {
                        recs.Add(rec);
                    }
                }
                // On a failed write the buffer keeps all its records and false is returned.
                if (recs.Count > 0 && !Write(Pen.DBName, recs))
                {
                    return false;
                }
                // Emptied after a successful write or when nothing fell in the window, so records
                // older than the window are dropped too.
                Pen.arDBF.Clear();
            }
            return true;
        }

        // Writes a buffer out and empties it; on a failure the records stay for the next block.
        private bool Flush(ArrayList Buf, string DBName)
        {
            // The buffer's own lock is held through the write and the Clear, so records added by
            // other threads wait and none fall between the copy and the Clear.
            lock (Buf.SyncRoot)
            {
                if (Buf.Count == 0)
                {
                    return true;
                }
                // Write sorts the list it gets, so it receives a copy and the buffer keeps its
                // order.
                if (!Write(DBName, new ArrayList(Buf)))
                {
                    return false;
                }
                // Emptied only after everything was written.
                Buf.Clear();
            }
            return true;
        }

        /// <summary>
        /// Sorts the records and writes each run of one day into that day's file of the object's
        /// folder. False with LastErrorMsg on abort, without a project, or on any I/O error.
        /// </summary>
        private bool Write(string DBName, ArrayList Recs)
        {
            if (AbortFlag)
            {
                LastErrorMsg = "Запись в архив прервана.";
                return false;
            }
            // The day grouping below and WriteDay's merge need the records in time order. The sort
            // uses the records' own comparison.
            Recs.Sort();
            // Held for the whole write, so Seek, Read, copies and deletes never see a day file
            // half rewritten.
            lock (this)
            {
                if (Prj == null)
                {
                    LastErrorMsg = "Архив не подключен.";
                    return false;
                }
                try
                {
                    string dir = ObjDir(DBName);
                    // Created on every write, so a new object or a renamed one gets its folder.
                    Directory.CreateDirectory(dir);
                    int i = 0;
                    while (i < Recs.Count)
                    {
                        // The day is taken from the encoded stamp, as it will stand in the file.
                        // Example: records at 5th 23:59:59, 6th 00:00:00 and 6th 00:00:01 give
                        // WriteDay(5th, 0, 1), then WriteDay(6th, 1, 3).
                        DateTime day = Time(Encode(Recs[i]), 0).Date;
                        int j = i;
                        while (j < Recs.Count && Time(Encode(Recs[j]), 0).Date == day)
                        {
                            j++;
                        }
                        WriteDay(DayFile(dir, day), Recs, i, j);
                        i = j;
                    }
                }
                catch (Exception e)
                {
                    LastErrorMsg = e.Message;
                    return false;
                }
            }
            return true;
        }

        // A block that starts after the end of the file is appended. One that reaches back into it
        // (the clock set back, pre-alarm records) is merged in, so the file stays in time order.
        private static void WriteDay(string Path, ArrayList Recs, int From, int To)
        {
            // FileShare.Read lets readers, which open with FileShare.ReadWrite, keep reading while
            // the file is changed.
            using (FileStream fs = new FileStream(Path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
            {
                byte[] rec = Encode(Recs[From]);
                // The record size comes from the first record's encoding. All records of one
                // object have one kind, so one size fits the file.
                int size = rec.Length;
                // Whole records only. Since the file is cut to the merged length at the end, a
                // trailing partial record is dropped.
                int n = (int)(fs.Length / size);
                // First stored record later than the first new record; records with the same time
                // stay in front. When the block starts after the last record, p equals n and the
                // tail is empty, which makes this a plain append.
                int p = Bound(fs, n, size, Time(rec, 0), false);
                // Example: 5 stored records and a new block starting after record 2 give p = 3.
                // The tail holds records 3 and 4, and writing resumes at byte 3 × size.
                byte[] tail = new byte[(n - p) * size];
                fs.Position = (long)p * size;
                ReadFull(fs, tail);
                fs.Position = (long)p * size;
                int t = 0;
                for (int k = From; k < To; k++)
                {
                    rec = Encode(Recs[k]);
                    // Stored records at or before the new one go first, so at equal times the old
                    // records stay ahead of the new ones.
                    while (t < tail.Length && Time(tail, t) <= Time(rec, 0))
                    {
                        fs.Write(tail, t, size);
                        t += size;
                    }
                    fs.Write(rec, 0, size);
                }
                // Whatever is left of the tail follows the last new record.
                fs.Write(tail, t, tail.Length - t);
                // The file length becomes exactly the records written.
                fs.SetLength(fs.Position);
            }
        }
        #endregion

        #region Чтение
        /// <summary>
        /// Places the read position of an object by time: Dir -1 at the last record at or before
        /// DT, Dir 1 at the first record at or after it.
        /// </summary>
        public void SetIndex(PenClass Pen, DateTime DT, int Dir)
        {
            // Each SetIndex overload seeks in the object's folder with its record size, keyed in
            // Cursors by the object itself.
            Seek(Pen, Pen.DBName, PenSize, DT, Dir);
        }

        public void SetIndex(PenClass.UstClass Ust, DateTime DT, int Dir)
        {
            Seek(Ust, Ust.DBName, StateSize, DT, Dir);
        }

        public void SetIndex(PenClass.TrendClass Trend, DateTime DT, int Dir)
        {
            Seek(Trend, Trend.DBName, StateSize, DT, Dir);
        }

        public void SetIndex(EventClass Event, DateTime DT, int Dir)
        {
            Seek(Event, Event.DBName, StateSize, DT, Dir);
        }

        public void SetIndex(PeriferalsClass.Channal_class Channal, DateTime DT, int Dir)
        {
            Seek(Channal, Channal.DBName, StateSize, DT, Dir);
        }

        /// <summary>
        /// Reads up to Count records from the read position: forwards for a positive Count,
        /// backwards for a negative one, and moves the position past them. The records come in time
        /// order either way (PenData for a pen, SetData for the others).
        /// </summary>
        public bool GetBlock(PenClass Pen, int Count, out ArrayList Data)
        {
            // Each GetBlock overload reads from the position that SetIndex stored for the same
            // object.
            return Read(Pen, Pen.DBName, PenSize, Count, out Data);
        }

        public bool GetBlock(PenClass.UstClass Ust, int Count, out ArrayList Data)
        {
            return Read(Ust, Ust.DBName, StateSize, Count, out Data);
        }

        public bool GetBlock(PenClass.TrendClass Trend, int Count, out ArrayList Data)
        {
            return Read(Trend, Trend.DBName, StateSize, Count, out Data);
        }

        public bool GetBlock(EventClass Event, int Count, out ArrayList Data)
        {
            return Read(Event, Event.DBName, StateSize, Count, out Data);
        }

        public bool GetBlock(PeriferalsClass.Channal_class Channal, int Count, out ArrayList Data)
        {
            return Read(Channal, Channal.DBName, StateSize, Count, out Data);
        }

        /// <summary>
        /// Finds the first record of a pen from TimeMin up to TimeMax (DateTime.MinValue: no limit)
        /// that is an error (OnError 1) or a value within ValMin..ValMax (double.MinValue: no
        /// limit). Next continues after the previous hit.
        /// </summary>
        public bool Search(PenClass Pen, DateTime TimeMin, DateTime TimeMax, double ValMin, double ValMax, byte OnError, bool Next, out PenData Data)
        {
            // Data stays null unless a record matches; CopyValue runs from 0 to 100 whatever the
            // outcome.
            Data = null;
            CopyValue = 0;
            try
            {
                string dir;
                ArrayList days;
                lock (this)
                {
                    if (Prj == null)
                    {
                        return false;
                    }
                    dir = ObjDir(Pen.DBName);
                    days = Days(dir);
                }
                // Next without an earlier hit starts as a new search from TimeMin's date. A
                // TimeMin of MinValue starts at the first day.
                Cursor from = Next ? (Cursor)Found[Pen] : null;
                if (from == null)
                {
                    from = new Cursor(TimeMin.Date, 0);
                }
                for (int k = 0; k < days.Count; k++)
                {
                    if (BreakFlag)
                    {
                        return false;
                    }
                    // Progress by the day's index among all of the object's days, skipped ones
                    // included.
                    CopyValue = k * 100 / days.Count;
                    DateTime day = (DateTime)days[k];
                    // Days before the start position hold nothing to search.
                    if (day < from.Day)
                    {
                        continue;
                    }
                    // The days are sorted, so the first day after TimeMax's date ends the search.
                    if (TimeMax != DateTime.MinValue && day > TimeMax.Date)
                    {
                        break;
                    }
                    ArrayList recs;
                    lock (this)
                    {
                        // The whole day file is read under the lock, which is released between
                        // days so writing can go on during a long search.
                        recs = ReadRecs(dir, day, PenSize, 0, Count(dir, day, PenSize));
                    }
                    // On the day of the previous hit, the scan resumes at the record after it.
                    // TimeMin and TimeMax still apply.
                    for (int i = (day == from.Day) ? from.Idx : 0; i < recs.Count; i++)
                    {
                        PenData rec = (PenData)recs[i];
                        if (rec.DT < TimeMin)
                        {
                            continue;
                        }
                        if (TimeMax != DateTime.MinValue && rec.DT > TimeMax)
                        {
                            break;
                        }
                        // OnError non-zero matches any record with an error, whatever its value.
                        // OnError 0 matches only records without an error and inside the limits.
                        // Example: ValMin 10 with ValMax double.MinValue matches values of 10 and
                        // up.
                        if (OnError != 0 ? rec.Error != 0 : rec.Error == 0 && (ValMin == double.MinValue || rec.Value >= ValMin) && (ValMax == double.MinValue || rec.Value <= ValMax))
                        {
                            // The next Search with Next starts one record after this hit.
                            Found[Pen] = new Cursor(day, i + 1);
                            Data = rec;
                            CopyValue = 100;
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On an error the result is false, as when nothing is found.
                LastErrorMsg = e.Message;
            }
            CopyValue = 100;
            return false;
        }

        /// <summary>
        /// Stores in Cursors a position for Obj, or null when there is no project, no day file, or
        /// an error.
        /// </summary>
        private void Seek(object Obj, string DBName, int Size, DateTime DT, int Dir)
        {
            lock (this)
            {
                Cursor c = null;
                try
                {
                    if (Prj != null)
                    {
                        string dir = ObjDir(DBName);
                        ArrayList days = Days(dir);
                        // Days are visited from the newest for Dir < 0, from the oldest otherwise,
                        // until one yields a record.
                        for (int k = 0; k < days.Count && c == null; k++)
                        {
                            DateTime day = (DateTime)days[Dir < 0 ? days.Count - 1 - k : k];
                            // Days on the wrong side of DT's date cannot hold the record. The
                            // first day left is DT's own or the closest one to it.
                            if ((Dir < 0) ? day > DT.Date : day < DT.Date)
                            {
                                continue;
                            }
                            using (FileStream fs = new FileStream(DayFile(dir, day), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                int n = (int)(fs.Length / Size);
                                // Example: records at 10:00, 10:05 and 10:10. For DT 10:05, Dir -1
                                // gives 2 - 1 = 1 and Dir 1 gives 1, both 10:05. For DT 10:07, Dir
                                // -1 gives 1 (10:05) and Dir 1 gives 2 (10:10).
                                int i = (Dir < 0) ? Bound(fs, n, Size, DT, false) - 1 : Bound(fs, n, Size, DT, true);
                                // Out of range means that day has nothing on that side of DT, so
                                // the next day in the direction is tried.
                                if (i >= 0 && i < n)
                                {
                                    c = new Cursor(day, i);
                                }
                            }
                        }
                        // Nothing on that side of DT: the position stands before the first or
                        // after the last record.
                        if (c == null && days.Count > 0)
                        {
                            // Reading backwards from such a position returns nothing, and reading
                            // forwards starts at the first record (the other way round for Dir 1).
                            c = (Dir < 0) ? new Cursor((DateTime)days[0], -1) : new Cursor((DateTime)days[days.Count - 1], int.MaxValue);
                        }
                    }
                }
                catch (Exception e)
                {
                    LastErrorMsg = e.Message;
                }
                // Stored even when null, so a failed Seek removes the old position and GetBlock
                // then returns an empty list.
                Cursors[Obj] = c;
            }
        }

        /// <summary>
        /// Walks day by day from the stored Cursor until |Count| records are read, the archive
        /// ends, or BreakFlag is set.
        /// </summary>
        private bool Read(object Obj, string DBName, int Size, int Count, out ArrayList Data)
        {
            Data = new ArrayList();
            lock (this)
            {
                Cursor c = (Cursor)Cursors[Obj];
                // No position or no project is not an error: the result is true with an empty
                // list.
                if (c == null || Prj == null)
                {
                    return true;
                }
                try
                {
                    string dir = ObjDir(DBName);
                    ArrayList days = Days(dir);
                    // A Count of 0 reads nothing.
                    int need = Math.Abs(Count);
                    while (Data.Count < need && !BreakFlag)
                    {
                        // The record count comes from the current file length on each pass, so
                        // records written since Seek are seen.
                        int n = this.Count(dir, c.Day, Size);
                        if (Count > 0)
                        {
                            // A position before the first record, as Seek leaves it, starts at
                            // record 0.
                            if (c.Idx < 0)
                            {
                                c.Idx = 0;
                            }
                            // Past the end of the day: move to the first day after c.Day. The
                            // search works even if c.Day's own file is gone.
                            if (c.Idx >= n)
                            {
                                int k = days.Count - 1;
                                while (k >= 0 && (DateTime)days[k] > c.Day)
                                {
                                    k--;
                                }
                                // No later day: the read ends with fewer records than asked.
                                if (k + 1 >= days.Count)
                                {
                                    break;
                                }
                                c.Day = (DateTime)days[k + 1];
                                c.Idx = 0;
                                continue;
                            }
                            // Takes what is needed or what the day has left. Example: need 100,
                            // nothing read yet, n 60, Idx 50 gives m 10 and Idx 60, so the next
                            // pass moves to the next day.
                            int m = Math.Min(need - Data.Count, n - c.Idx);
                            Data.AddRange(ReadRecs(dir, c.Day, Size, c.Idx, m));
                            c.Idx += m;
                        }
                        else
                        {
                            // Clamps to the day's last record, including the int.MaxValue set on a
                            // day change. An empty file gives -1 and falls through to the previous
                            // day.
                            if (c.Idx >= n)
                            {
                                c.Idx = n - 1;
                            }
                            // Before the first record of the day: move to the closest earlier day.
                            if (c.Idx < 0)
                            {
                                int k = 0;
                                while (k < days.Count && (DateTime)days[k] < c.Day)
                                {
                                    k++;
                                }
                                if (k == 0)
                                {
                                    break;
                                }
                                c.Day = (DateTime)days[k - 1];
                                // Clamped to that day's last record on the next pass.
                                c.Idx = int.MaxValue;
                                continue;
                            }
                            // Reads records Idx-m+1..Idx. Example: Idx 9 and 4 needed read records
                            // 6..9 and leave Idx 5. Inserting at the front keeps the list in time
                            // order.
                            int m = Math.Min(need - Data.Count, c.Idx + 1);
                            Data.InsertRange(0, ReadRecs(dir, c.Day, Size, c.Idx - m + 1, m));
                            c.Idx -= m;
                        }
                    }
                }
                catch (Exception e)
                {
                    LastErrorMsg = e.Message;
                    return false;
                }
                // An interrupted read returns false with the records read so far.
                return !BreakFlag;
            }
        }

        /// <summary>
        /// Number of whole records in a day file; 0 when the file is missing. A trailing partial
        /// record is not counted.
        /// </summary>
        private int Count(string Dir, DateTime Day, int Size)
        {
            FileInfo f = new FileInfo(DayFile(Dir, Day));
            return f.Exists ? (int)(f.Length / Size) : 0;
        }

        /// <summary>
        /// Builds N records starting at index From. N &lt;= 0 returns an empty list without opening
        /// the file.
        /// </summary>
        private static ArrayList ReadRecs(string Dir, DateTime Day, int Size, int From, int N)
        {
            ArrayList recs = new ArrayList(N);
            if (N <= 0)
            {
                return recs;
            }
            byte[] b = new byte[N * Size];
            using (FileStream fs = new FileStream(DayFile(Dir, Day), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Position = (long)From * Size;
                // Throws EndOfStreamException if the file holds fewer bytes than asked; the
                // callers catch it.
                ReadFull(fs, b);
            }
            for (int o = 0; o < b.Length; o += Size)
            {
                if (Size == PenSize)
                {
                    // Decodes the layout that Encode writes: time, float value, error, setpoint
                    // and trend bytes.
                    recs.Add(new PenData(Time(b, o), BitConverter.ToSingle(b, o + 7), b[o + 11], b[o + 12], b[o + 13]));
                }
                else
                {
                    // Any non-zero state byte reads as true.
                    recs.Add(new SetData(Time(b, o), b[o + 7] != 0));
                }
            }
            return recs;
        }
        #endregion

        #region Переименование, размер, копирование, удаление
        /// <summary>
        /// Each Update overload moves the object's folder from OldName to its current DBName.
        /// </summary>
        public void Update(PenClass Pen, string OldName)
        {
            Rename(OldName, Pen.DBName);
        }

        public void Update(PenClass.UstClass Ust, string OldName)
        {
            Rename(OldName, Ust.DBName);
        }

        public void Update(PenClass.TrendClass Trend, string OldName)
        {
            Rename(OldName, Trend.DBName);
        }

        public void Update(EventClass Event, string OldName)
        {
            Rename(OldName, Event.DBName);
        }

        public void Update(PeriferalsClass.Channal_class Channal, string OldName)
        {
            Rename(OldName, Channal.DBName);
        }

        // A renamed object keeps its archive: the folder follows the new name.
        private void Rename(string OldName, string NewName)
        {
            // The folder moves only when the old one exists and the new name is free; otherwise
            // nothing changes and no message is set.
            lock (this)
            {
                if (Prj == null || OldName == NewName)
                {
                    return;
                }
                try
                {
                    if (Directory.Exists(ObjDir(OldName)) && !Directory.Exists(ObjDir(NewName)))
                    {
                        Directory.Move(ObjDir(OldName), ObjDir(NewName));
                    }
                }
                catch (Exception e)
                {
                    LastErrorMsg = e.Message;
                }
            }
        }

        /// <summary>
        /// Works for any project name, not only the one passed to Initiate. A missing folder gives
        /// size 0 and true.
        /// </summary>
        public bool GetSize(string PrjName, out long Size)
        {
            Size = 0;
            try
            {
                Size = GetDirSize(new DirectoryInfo(PrjDir(PrjName)));
            }
            catch (Exception e)
            {
                LastErrorMsg = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sums the file lengths of Dir and, recursively, of its subfolders; a missing folder
        /// counts 0.
        /// </summary>
        public long GetDirSize(DirectoryInfo Dir)
        {
            long size = 0;
            if (!Dir.Exists)
            {
                return 0;
            }
            foreach (FileInfo f in Dir.GetFiles())
            {
                size += f.Length;
            }
            foreach (DirectoryInfo d in Dir.GetDirectories())
            {
                size += GetDirSize(d);
            }
            return size;
        }

        /// <summary>
        /// Copies a folder with its subfolders. False when a file failed or StopCopy was set; what
        /// was copied stays.
        /// </summary>
        public bool CopyDir(DirectoryInfo Source, string Dest)
        {
            // A failed file sets ok to false but the copy goes on with the rest.
            bool ok = true;
            try
            {
                Directory.CreateDirectory(Dest);
                foreach (FileInfo f in Source.GetFiles())
                {
                    // Checked before each file, in this folder and in every subfolder.
                    if (StopCopy)
                    {
                        LastErrorMsg = "Копирование прервано.";
                        return false;
                    }
                    try
                    {
                        // Shares the archive lock, so a day file is not copied while Write
                        // rewrites it.
                        lock (this)
                        {
                            f.CopyTo(Dest + "\\" + f.Name, true);
                        }
                    }
                    catch (Exception e)
                    {
                        LastErrorMsg = e.Message;
                        ok = false;
                    }
                }
                foreach (DirectoryInfo d in Source.GetDirectories())
                {
                    // CopyDir runs first, so every subfolder is copied even after a failure.
                    ok = CopyDir(d, Dest + "\\" + d.Name) && ok;
                }
            }
            catch (Exception e)
            {
                LastErrorMsg = e.Message;
                return false;
            }
            return ok;
        }

        /// <summary>Deletes the whole archive of a project.</summary>
        public bool Del(string PrjName)
        {
            // Removes the project folder with all its object folders and files. A missing folder
            // counts as done.
            lock (this)
            {
                try
                {
                    if (Directory.Exists(PrjDir(PrjName)))
                    {
                        Directory.Delete(PrjDir(PrjName), true);
                    }
                }
                catch (Exception e)
                {
                    LastErrorMsg = e.Message;
                    return false;
                }
                return true;
            }
        }

        /// <summary>The days that a project's archive holds, in order (ArhivDataSelect).</summary>
        public ArrayList GetDays(string PrjName)
        {
            // Collects the day names of every object folder; each day appears once, and names that
            // do not parse as yyyyMMdd are skipped.
            ArrayList days = new ArrayList();
            try
            {
                foreach (FileInfo f in Files(PrjName, DateTime.MinValue))
                {
                    DateTime day;
                    if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(f.Name), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day) && !days.Contains(day))
                    {
                        days.Add(day);
                    }
                }
            }
            catch (Exception e)
            {
                // On an error the days gathered so far are still returned, sorted.
                LastErrorMsg = e.Message;
            }
            days.Sort();
            return days;
        }

        /// <summary>Size of one day of a project's archive, or of all of it for DateTime.MinValue.</summary>
        public long GetSize(string PrjName, DateTime Day)
        {
            // Adds the lengths of the matching day files of every object folder; no project folder
            // gives 0.
            long size = 0;
            foreach (FileInfo f in Files(PrjName, Day))
            {
                size += f.Length;
            }
            return size;
        }

        /// <summary>
        /// Copies one day of a project's archive (all of it for DateTime.MinValue) to Dest, keeping
        /// the object folders. CopyValue follows the progress; StopCopy stops it.
        /// </summary>
        public bool CopyDays(string PrjName, DateTime Day, string Dest)
        {
            // Stops at the first failing file with false; files already copied stay.
            CopyValue = 0;
            try
            {
                ArrayList files = Files(PrjName, Day);
                for (int i = 0; i < files.Count; i++)
                {
                    if (StopCopy)
                    {
                        LastErrorMsg = "Копирование прервано.";
                        return false;
                    }
                    FileInfo f = (FileInfo)files[i];
                    // The copy keeps the object folder name under Dest, so files from different
                    // objects with the same day name do not collide.
                    string dir = Dest + "\\" + f.Directory.Name;
                    Directory.CreateDirectory(dir);
                    lock (this)
                    {
                        f.CopyTo(dir + "\\" + f.Name, true);
                    }
                    // Example: 4 files give 25, 50, 75 and 100. With no files the loop is skipped
                    // and the result is 100 and true.
                    CopyValue = (i + 1) * 100 / files.Count;
                }
            }
            catch (Exception e)
            {
                LastErrorMsg = e.Message;
                return false;
            }
            CopyValue = 100;
            return true;
        }

        /// <summary>Deletes one day of a project's archive, or all of it for DateTime.MinValue.</summary>
        public bool DelDays(string PrjName, DateTime Day)
        {
            // All days means the whole project folder, via Del.
            if (Day == DateTime.MinValue)
            {
                return Del(PrjName);
            }
            // For one day only the files are deleted; the object folders stay, even when emptied.
            lock (this)
            {
                try
                {
                    foreach (FileInfo f in Files(PrjName, Day))
                    {
                        f.Delete();
                    }
                }
                catch (Exception e)
                {
                    LastErrorMsg = e.Message;
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Day files sitting directly in each object folder of a project; files in the project
        /// folder itself are not included.
        /// </summary>
        private static ArrayList Files(string PrjName, DateTime Day)
        {
            ArrayList files = new ArrayList();
            DirectoryInfo root = new DirectoryInfo(PrjDir(PrjName));
            if (!root.Exists)
            {
                return files;
            }
            // MinValue selects every day file, any other date only that day's file.
            string mask = (Day == DateTime.MinValue) ? "*.dat" : Day.ToString("yyyyMMdd") + ".dat";
            foreach (DirectoryInfo obj in root.GetDirectories())
            {
                files.AddRange(obj.GetFiles(mask));
            }
            return files;
        }
        #endregion

        #region Файлы и записи
        /// <summary>
        /// Root of a project's archive.
        /// </summary>
        private static string PrjDir(string PrjName)
        {
            return Constants_Enums.StorageDir + "\\DB\\" + PrjName;
        }

        /// <summary>
        /// Built from the project set by Initiate, so it is only meaningful after it.
        /// </summary>
        private string ObjDir(string DBName)
        {
            return PrjDir(Prj) + "\\" + DBName;
        }

        /// <summary>
        /// One file per day: yyyyMMdd.dat in the object's folder.
        /// </summary>
        private static string DayFile(string Dir, DateTime Day)
        {
            return Dir + "\\" + Day.ToString("yyyyMMdd") + ".dat";
        }

        /// <summary>
        /// Sorted dates of an object's day files; empty when the folder is missing. Names that do
        /// not parse are skipped.
        /// </summary>
        private static ArrayList Days(string Dir)
        {
            ArrayList days = new ArrayList();
            DirectoryInfo d = new DirectoryInfo(Dir);
            if (d.Exists)
            {
                foreach (FileInfo f in d.GetFiles("*.dat"))
                {
                    DateTime day;
                    if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(f.Name), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
                    {
                        days.Add(day);
                    }
                }
            }
            days.Sort();
            return days;
        }

        /// <summary>
        /// Turns a record into its file bytes. PenData gives 14 bytes; any other record is read as
        /// SetData, or else cast to ReleData, and gives 8 bytes.
        /// </summary>
        private static byte[] Encode(object Rec)
        {
            byte[] b;
            DateTime dt;
            if (Rec is PenData)
            {
                PenData p = (PenData)Rec;
                dt = p.DT;
                b = new byte[PenSize];
                // The value is stored as a float in the machine's byte order (BitConverter).
                BitConverter.GetBytes((float)p.Value).CopyTo(b, 7);
                b[11] = p.Error;
                b[12] = p.Ust;
                b[13] = p.Trend;
            }
            else
            {
                bool state = (Rec is SetData) ? ((SetData)Rec).State : ((ReleData)Rec).State;
                dt = (Rec is SetData) ? ((SetData)Rec).DT : ((ReleData)Rec).DT;
                b = new byte[StateSize];
                b[7] = (byte)(state ? 1 : 0);
            }
            b[0] = (byte)dt.Day;
            b[1] = (byte)dt.Month;
            // The year is kept as an offset from 2000 in one byte, so years 2000 through 2255 fit.
            b[2] = (byte)(dt.Year - 2000);
            b[3] = (byte)dt.Hour;
            b[4] = (byte)dt.Minute;
            b[5] = (byte)dt.Second;
            // Hundredths only. Example: 123 ms is stored as 12 and read back as 120 ms, so times
            // are compared at this precision.
            b[6] = (byte)(dt.Millisecond / 10);
            return b;
        }

        /// <summary>
        /// Reads the 7-byte stamp at offset O back into a DateTime. Bytes that form no valid date
        /// make the DateTime constructor throw.
        /// </summary>
        private static DateTime Time(byte[] B, int O)
        {
            return new DateTime(2000 + B[O + 2], B[O + 1], B[O], B[O + 3], B[O + 4], B[O + 5], B[O + 6] * 10);
        }

        // First record whose time is after DT (OrEqual: at or after it); N when there is none.
        private static int Bound(FileStream Fs, int N, int Size, DateTime DT, bool OrEqual)
        {
            // Only the 7-byte stamp of each probed record is read. The stream position is left
            // wherever the last probe put it, so callers set it again.
            byte[] b = new byte[7];
            int lo = 0;
            int hi = N;
            while (lo < hi)
            {
                // Example: times 1, 2, 2, 3 and DT 2 give 3 with OrEqual false and 1 with OrEqual
                // true.
                int m = (lo + hi) / 2;
                Fs.Position = (long)m * Size;
                ReadFull(Fs, b);
                DateTime t = Time(b, 0);
                if (t > DT || (OrEqual && t == DT))
                {
                    hi = m;
                }
                else
                {
                    lo = m + 1;
                }
            }
            return lo;
        }

        /// <summary>
        /// Fills all of B, as Read may return fewer bytes than asked. The end of the stream before
        /// that throws EndOfStreamException.
        /// </summary>
        private static void ReadFull(FileStream Fs, byte[] B)
        {
            int done = 0;
            while (done < B.Length)
            {
                int r = Fs.Read(B, done, B.Length - done);
                if (r <= 0)
                {
                    throw new EndOfStreamException();
                }
                done += r;
            }
        }
        #endregion
    }
}
