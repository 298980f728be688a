using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using TimingShared;

namespace Timing
{
    public class Event : TimingShared.EventBase
    {
        /// <summary>
        /// Info that is sent out when other applications scan the network looking for timers
        /// </summary>
        protected byte[] mBuffer;
        /// <summary>
        /// Thread for listening for UDP broadcasts from other apps looking for this timer
        /// </summary>
        protected Thread mNetworkThread;
        private TcpListener mListener = null;
        private bool mSaving;
        private TimingShared.Print mPrint;
        protected bool mRunning = true;
        private int mMainCourse = -1;
        private int mMainRunGroup = -1;

        public Event(EventWindow window) : base(window, kPort)
        {
            // These are named system mutexes, so every process with the same log name shares them.
            // With "Timing" the names are "TimingTimingFileMutex" and "TimingTimingDataMutex".
            mTimeFileMutex = new Mutex(false, GetLogName() + "TimingFileMutex");
            mTimeDataMutex = new Mutex(false, GetLogName() + "TimingDataMutex");
        }

        ~Event()
        {
            // The network loop only checks this flag after Receive returns, so it stops after the
            // next datagram arrives.
            mRunning = false;
            while (mListener != null)
            {
            }
            mTimeFileMutex.Close();
            mTimeDataMutex.Close();
        }

        // **********************************************************************
        // Methods to set up the server
        // **********************************************************************

        protected override string GetLogName()
        {
            return "Timing";
        }

        /// <summary>
        /// Runs on its own thread and answers discovery requests on kPort with the buffer built by
        /// InitBuffer.
        /// </summary>
        protected void NetworkThread()
        {
            UdpClient listener = null;
            try
            {
                listener = new UdpClient(kPort);
                while (mRunning)
                {
                    IPEndPoint target = new IPEndPoint(IPAddress.Any, 0);
                    Byte[] encData = listener.Receive(ref target);
                    // Requests arrive as ASCII text, AES-encrypted with the shared key, with
                    // fields split by '~'. Only the first field is checked.
                    string[] request = Crypto.DecryptStringAES(Encoding.ASCII.GetString(encData), Crypto.kSharedKey).Split('~');
                    if ("Name" == request[0])
                    {
                        // The reply goes back to the sender address and port that Receive filled
                        // in.
                        listener.Send(mBuffer, mBuffer.Length, target);
                    }
                }
                listener.Close();
            }
            catch
            {
                // This is also reached when the port cannot be bound, in which case listener is
                // still null.
                listener?.Close();
                System.Windows.Forms.MessageBox.Show("Unable to listen for connections from other applications.");
                // Clearing the field lets a later SetupNetwork call start a new listener thread.
                mNetworkThread = null;
            }
        }

        public override string GetLogID()
        {
            // Called before server started, so check to see if there is another instance
            // using the read only server mode
            if (!mWindow.IsInitialConnection())
            {
                // A second instance that is not the initial connection gets this suffix, so the
                // two processes write different time log files.
                return ".1";
            }
            return ""; // Normal case
        }

        // **********************************************************************
        // Methods to save the time log file
        // **********************************************************************

        protected FileStream mTimeLog;
        protected string mTimeLogData = "";
        protected Mutex mTimeFileMutex;
        protected Mutex mTimeDataMutex;

        /// <summary>
        /// Keeps a log entry in memory when the file mutex timed out (error false) or the write
        /// failed (error true). WriteTimeLog puts the cached text ahead of its next line.
        /// </summary>
        protected void SaveTimeLog(string message, bool error)
        {
            // We aren't able to save to the time log because either the file or the cached
            // memory log are locked. Keep it in memory and print it to the console
            mTimeDataMutex.WaitOne();
            // Entries are separated by a newline, and each starts with its own banner line before
            // the message.
            if (mTimeLogData.Length > 0)
            {
                mTimeLogData += "\n";
            }
            if (error)
            {
                Console.WriteLine("****** Saving log due to file access error!\n");
                mTimeLogData += "****** Saving log due to file access error!\n";
            }
            else
            {
                Console.WriteLine("****** Saving log due ot Mutex timeout!\n");
                mTimeLogData += "****** Saving log due ot Mutex timeout!\n";
            }
            mTimeLogData += message;
            mTimeDataMutex.ReleaseMutex();
        }

        public void WriteTimeLog(string message)
        {
            string outputLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " "
                                + message + "\r\n";
            // Lock order is the file mutex first, then the data mutex; SaveTimeLog takes only the
            // data mutex. Code needing both must keep this order, or two threads can each hold one
            // and wait forever. The wait is capped at one second; on timeout the line is cached
            // and written by the next call that gets the file.
            if (mTimeFileMutex.WaitOne(1000))
            {
                Console.WriteLine(message);
                // fullLog starts as just this line, so if taking the cache throws, the catch still
                // keeps this line.
                string fullLog = outputLine;
                try
                {
                    // Try not to keep anyone waiting to log, even for a short time
                    // get the log data and clear it out while we have the memory mutex, then
                    // if necessary, release it so others can log while we wait on the disk
                    mTimeDataMutex.WaitOne();
                    // Cached text goes in front of the new line, so lines reach the file in the
                    // order they were logged.
                    fullLog = mTimeLogData;
                    mTimeLogData = "";
                    mTimeDataMutex.ReleaseMutex();

                    // An empty message only flushes the cache; FlushTimeLog relies on this.
                    if (message.Length > 0)
                    {
                        fullLog += outputLine;
                    }

                    if (fullLog.Length > 0)
                    {
                        byte[] contents = Encoding.UTF8.GetBytes(fullLog);
                        mTimeLog.Write(contents, 0, contents.Length);
                        // Flushed while the file mutex is still held, so another process taking
                        // the mutex next sees these lines in the file.
                        mTimeLog.Flush();
                    }
                }
                catch
                {
                    // The cached lines were taken out above, so they are kept again with this one
                    SaveTimeLog(fullLog, true);
                }
                // The file mutex is released whether the write succeeded or was cached.
                mTimeFileMutex.ReleaseMutex();
            }
            else
            {
                SaveTimeLog(outputLine, false);
            }
        }

        protected void FlushTimeLog()
        {
            // Writing an empty message pushes out whatever is cached.
            WriteTimeLog("");
            // If, for some reason, something wasn't logged before, print it out for debugging
            if (mTimeLogData.Length > 0)
            {
                Console.WriteLine("****** Unable to save log data!");
                Console.WriteLine(mTimeLogData);
            }
            if (mTimeLog != null)
            {
                mTimeLog.Close();
                // With mTimeLog null, a later WriteTimeLog fails its write and caches the line
                // instead.
                mTimeLog = null;
            }
        }

        public override void OpenLog(string name)
        {
            name = Sanitize(name);
            // The time log is only switched when the sanitized name changes; the base log is
            // opened either way.
            if (mAppName != name)
            {
                // Text still cached in memory goes into the old file before it is closed.
                FlushTimeLog();

                // Setup the log files
                var path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                path = Path.Combine(path, "SelbeBex");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // For example, an event named Spring logs to "Spring.Timing.times.log.txt", or to
                // "Spring.Timing.1.times.log.txt" from a second instance (see GetLogID).
                path = Path.Combine(path, name + "." + GetLogName() + GetLogID());

                var timefilename = path + ".times.log.txt";

                try
                {
                    List<TimingShared.RunTime> running = new List<TimingShared.RunTime>();
                    List<TimingShared.RunTime> finished = new List<TimingShared.RunTime>();
                    bool good = true;
                    System.IO.StreamReader file = null;

                    try
                    {
                        file = new System.IO.StreamReader(timefilename);
                        string line;
                        while ((line = file.ReadLine()) != null)
                        {
                            string[] tokens = line.Trim().Split(' ');
                            switch (tokens[2])
                            {
                                case "Start":
                                    {
                                        // Starts queue up in order. A Finish always completes the
                                        // oldest running car (running[0]), while Offset and
                                        // UndoStart act on the newest one.
                                        TimingShared.RunTime run = new TimingShared.RunTime(Convert.ToInt32(tokens[3]));
                                        running.Add(run);
                                        break;
                                    }
                                case "Offset":
                                    // An Offset, UndoStart or Finish with nothing running is
                                    // ignored, as are UndoFinish and Total when nothing has
                                    // finished.
                                    if (running.Count != 0)
                                    {
                                        running[running.Count - 1].offset = Convert.ToInt32(tokens[3]);
                                    }
                                    break;
                                case "UndoStart":
                                    if (running.Count != 0)
                                    {
                                        running.RemoveAt(running.Count - 1);
                                    }
                                    break;
                                case "Finish":
                                    if (running.Count != 0)
                                    {
                                        // Finish pairs with the oldest start, so the replay only
                                        // matches when cars finished in the order they started.
                                        TimingShared.RunTime run = running[0]; // Assume order is preserved
                                        run.finish = Convert.ToInt32(tokens[3]);
                                        // The finish added 1,000,000 ms where the timer's counter wrapped; so does the replay
                                        if (run.finish < run.start)
                                        {
                                            run.finish += 1000000;
                                        }
                                        finished.Add(run);
                                        running.RemoveAt(0);
                                    }
                                    break;
                                case "UndoFinish":
                                    if (finished.Count != 0)
                                    {
                                        // Undoing a finish clears that run's finish and puts it
                                        // back at the head of the queue, so the next Finish line
                                        // completes it again.
                                        TimingShared.RunTime run = finished[finished.Count - 1];
                                        run.finish = 0;
                                        running.Insert(0, run);
                                        finished.RemoveAt(finished.Count - 1);
                                    }
                                    break;
                                case "Total":
                                    // Check the recorded total against the last finished run
                                    if (finished.Count != 0)
                                    {
                                        TimingShared.RunTime run = finished[finished.Count - 1];
                                        // The recorded total must equal finish minus start of the
                                        // newest finished run, after the wrap correction above. A
                                        // mismatch marks the whole log bad but does not stop the
                                        // replay.
                                        if (run.finish - run.start != Convert.ToInt32(tokens[3]))
                                        {
                                            good = false;
                                        }
                                    }
                                    break;
                                case "FullRun":
                                    {
                                        // A full run has no Start line. It is kept with start 0
                                        // and the value as its finish, so its elapsed time is the
                                        // value itself.
                                        TimingShared.RunTime run = new TimingShared.RunTime(0);
                                        run.finish = Convert.ToInt32(tokens[3]);
                                        finished.Add(run);
                                        break;
                                    }
                                default:
                                    {
                                        // Any action word not listed here marks the log as bad, so
                                        // a new action written to the time log needs a case here
                                        // too.
                                        good = false;
                                        break;
                                    }
                            }
                        }
                        file.Close();
                    }
                    catch
                    {
                        // A line that cannot be read is a problem with the log; a missing file is none
                        if (file != null)
                        {
                            file.Close();
                            good = false;
                        }
                    }

                    // A bad log still gets opened for appending below; only the replayed times are
                    // held back from the window.
                    if (!good)
                    {
                        MessageBox.Show("The time log for this is event seems to have a problem.");
                    }
                    else
                    {
                        // The running and finished runs reach the window only when every line
                        // replayed cleanly.
                        mWindow.SetTimes(running, finished);
                    }

                    // The file is opened for appending only after it has been read. Earlier lines
                    // stay, so the next replay covers the whole event. FileShare.Read lets other
                    // processes read it while this one writes.
                    mTimeLog = new FileStream(timefilename, FileMode.Append, FileAccess.Write, FileShare.Read);
                    Console.WriteLine("Time logging started. " + timefilename);
                }
                catch
                {
                    Console.WriteLine("Time Logging unavailable.");
                    MessageBox.Show("Time logging is not available.");
                }
            }
            base.OpenLog(name);
        }

        // **********************************************************************
        // SQL functions
        // **********************************************************************

        protected override void Setup(string path)
        {
            base.Setup(path);

            mSQL.SetNotification();
        }

        protected override void SetupNetwork()
        {
            // Only the initial connection answers discovery requests, and only one listener thread
            // runs at a time.
            if (mWindow.IsInitialConnection() && mNetworkThread == null)
            {
                mNetworkThread = new Thread(NetworkThread);
                mNetworkThread.Start();
            }
        }

        private SQLUpdate mSQLUpdate;
        protected override TimingShared.SQLInterface CreateSQL(EventWindow window)
        {
            // Kept with its own type because the update and delete calls below exist only on
            // SQLUpdate.
            mSQLUpdate = new SQLUpdate(window, this);
            return mSQLUpdate;
        }

        // **********************************************************************
        // Output functions
        // **********************************************************************

        private void Output(StreamWriter stream, string text)
        {
            // Every exported line also goes to the event log.
            WriteLog(text);
            stream.WriteLine(text);
        }

        public bool OpenDatabase(string connect, string ip, bool check = true)
        {
            return mSQL.Open(connect, ip, true, check);
        }

        public bool CreateDatabase()
        {
            return mSQLUpdate.CreateDatabase();
        }

        public void ResetBest(int course)
        {
            foreach (TimingShared.Driver driver in mDrivers)
            {
                driver.GetTotals(course);
            }
        }

        public void Reset()
        {
            // Never call this is admin is not logged in
            if (mWindow.IsInitialConnection())
            {
                WriteLog("Reset Event");
                // The database is reset first; the window is cleared and the event reloaded from
                // it afterwards.
                mSQLUpdate.ResetEvent(mOptions.mEventID);

                // Clear driver info
                mWindow.Reset();
                Init(mOptions);
                mWindow.SetEvent(mOptions);
            }
        }

        public void DeleteEvent(int id)
        {
            // Never call this is admin is not logged in
            if (mWindow.IsInitialConnection())
            {
                mSQLUpdate.DeleteEvent(id);
            }
        }
        public bool AddEvent(TimingShared.Options options)
        {
            return mSQLUpdate.AddEvent(options);
        }

        public bool GetEventList(TimingShared.GetEventListInterface dest)
        {
            return mSQL.GetEventList(dest, -1);
        }

        public void GetSeasonList(TimingShared.GetSeasonListInterface dest)
        {
            mSQL.GetSeasonList(dest);
        }

        public int GetNextID(string name)
        {
            return mSQLUpdate.GetNextID(name, true);
        }

        #region EventBase overrides

        // **********************************************************************
        // Methods to setup the saved event
        // **********************************************************************

        public override void Init(TimingShared.Options options)
        {
            // The previous event is closed and the category and autocomplete lists emptied before
            // base.Init loads the new one.
            Close();
            mCategories.Clear();
            mDriverList.Clear();

            base.Init(options);

            mSQL.GetRunGroups(options.mEventID);

            // These record the course and run group the event opened on; IsReadOnly compares the
            // current ones against them.
            mMainRunGroup = mOptions.mCurrentRunGroup;
            mMainCourse = mOptions.mCurrentCourse;
        }

        public override void InitBuffer(TimingShared.Options options)
        {
            // To be used to respond to UDP broadcasts from clients looking for servers
            string message = "Connect~"
                + mSQL.GetConnect() + "~"
                + options.mEventID.ToString() + "~"
                + mOptions.mCurrentCourse.ToString() + "~"
                + mWindow.GetLatestVersion();
            // The reply reads "Connect~connect string~event ID~current course~latest version" and
            // is encrypted with the same shared key as the requests. It is sent as UTF-8 bytes,
            // while requests are read as ASCII.
            message = Crypto.EncryptStringAES(message, Crypto.kSharedKey);
            mBuffer = Encoding.UTF8.GetBytes(message);
        }
        #endregion

        #region Course Results & Check-in

        /// <summary>
        /// Export results for one course, to a file that can be imported into excel
        /// </summary>
        private void SaveCourse(int course, StreamWriter stream)
        {
            // The chosen course is made current for the ranking; it and the class order are
            // restored at the end.
            int save = mOptions.mCurrentCourse;
            if (save != course)
            {
                mOptions.mCurrentCourse = course;
            }
            DriverInfo info;

            foreach (CarClass carClass in mClasses)
            {
                carClass.Reorder(false);
                int trophys = 0;

                // Determine how many drivers have runs
                foreach (Driver driver in carClass.GetDrivers())
                {
                    if (driver.MadeAnyRuns())
                    {
                        ++trophys;
                    }
                }

                // Ignore classes that have not had drivers
                if (0 == trophys)
                {
                    continue;
                }

                // Trophies go to the top third, rounded up: 7 drivers with runs give 3, and 3 give
                // 1.
                trophys = (int)Math.Ceiling(trophys / 3.0);

                Output(stream, carClass.GetName());
                string line = "Pos\tCar\tNovice\t";
                if (carClass.IsIndexed())
                {
                    line += "Index";
                }
                line += "\tName\t";
                // Six empty cells cover three run columns of time and cones; with gates, each run
                // gets a third cell.
                line += "\t\t\t\t\t\t";

                if (mOptions.mUseGate)
                {
                    line += "\t\t\t";
                }

                if (Options.kUseAllRuns == mOptions.mUseRuns)
                {
                    line += "\tTotal\tCones";
                    if (mOptions.mUseGate)
                    {
                        line += "\tGates";
                    }
                }
                else
                {
                    line += "\tBest";
                }
                if (carClass.IsIndexed())
                {
                    line += "\tIndexed";
                }
                line += "\tBehind";

                Output(stream, line);
                int pos = 1;
                int p = 1;

                int runs = mOptions.GetRuns(course);
                Run previous = null;
                double total = 0;

                foreach (Driver driver in carClass.GetDrivers())
                {
                    info = driver.GetDriverInfo();

                    line = pos.ToString();
                    if (p <= trophys)
                    {
                        line += "T";
                    }
                    line += "\t" + driver.GetNumber() + "\t";
                    if (driver.IsNovice())
                    {
                        line += "Y\t";
                    }
                    else
                    {
                        line += "\t";
                    }

                    // Should we include index on per-class results if there isn't
                    // going to be any combined for this index class?
                    if (carClass.IsIndexed())
                    {
                        CarClass indexClass = driver.GetIndexClass();
                        if (indexClass != null)
                        {
                            line += indexClass.GetName() + " " + indexClass.GetIndex().ToString("F3");
                        }
                    }

                    line += "\t" + info.GetFullName() + "\t";

                    int cones = 0;
                    int gates = 0;

                    int lineCount = 0;
                    for (int i = 0; i < runs; ++i)
                    {
                        // Three runs fit on a row, and the fourth starts a new row indented to the
                        // run columns. So 5 runs give 3 on the first row and 2 on the second.
                        ++lineCount;
                        if (4 == lineCount)
                        {
                            line += "\n\t\t\t\t\t";
                            lineCount = 1;
                        }

                        Run run = driver.FindRun(course, i);
                        if (run != null)
                        {
                            line += run.GetRawTime(false).ToString("F3") + "\t";
                            if (run.GetDNF())
                            {
                                line += "DNF\t";
                                if (mOptions.mUseGate)
                                {
                                    line += "\t";
                                }
                            }
                            else
                            {
                                int conesRun = run.GetCones();
                                int gatesRun = run.GetGates();
                                cones += conesRun;
                                gates += gatesRun;
                                if (conesRun > 0)
                                {
                                    line += conesRun.ToString();
                                }
                                if (mOptions.mUseGate)
                                {
                                    line += "\t";
                                    if (gatesRun > 0)
                                    {
                                        line += gatesRun.ToString();
                                    }
                                }
                                line += "\t";
                            }
                        }
                        else
                        {
                            line += "DNS\t\t";
                            if (mOptions.mUseGate)
                            {
                                line += "\t";
                            }
                        }
                    }
                    // Short rows are padded with two cells per missing run, so the total column
                    // lines up.
                    while (lineCount < 3)
                    {
                        ++lineCount;
                        line += "\t\t";
                    }

                    // We could actually just do this in both cases, since it
                    // is just the best and this will match....
                    if (Options.kUseAllRuns == mOptions.mUseRuns)
                    {
                        double all = driver.GetAll(course, false);
                        line += "\t" + all.ToString("F3") + "\t";
                        if (cones > 0)
                        {
                            line += cones.ToString();
                        }
                        if (mOptions.mUseGate)
                        {
                            line += "\t";
                            if (gates > 0)
                            {
                                line += gates.ToString();
                            }
                        }
                        line += "\t";
                        // In all-runs mode Behind is this total minus the previous driver's total;
                        // the first driver has none.
                        if (1 != pos)
                        {
                            line += (all - total).ToString("F3");
                        }
                        total = all;
                    }
                    else
                    {
                        bool OK = false;
                        Run best = driver.GetBest(course);
                        if (best != null)
                        {
                            if (best.GetDNF())
                            {
                                line += "\tDNF";
                            }
                            else
                            {
                                line += "\t" + best.GetTime(true, false).ToString("F3");
                                OK = true;
                            }
                        }
                        else
                        {
                            line += "\tDNS";
                        }
                        if (carClass.IsIndexed())
                        {
                            if (best != null)
                            {
                                if (best.GetDNF())
                                {
                                    line += "\tDNF";
                                }
                                else
                                {
                                    line += "\t" + best.GetTime(true, true).ToString("F3");
                                    OK = true;
                                }
                            }
                            else
                            {
                                line += "\tDNS";
                            }
                        }
                        line += "\t";
                        if (OK && 1 != pos)
                        {
                            // In best mode Behind compares indexed best times with the previous
                            // driver in the list.
                            line += (best.GetTime(true, true) - previous.GetTime(true, true)).ToString("F3");
                        }
                        // previous is updated even when this driver has no best run.
                        previous = best;
                    }
                    Output(stream, line);
                    ++pos;
                    ++p;
                }
                Output(stream, ""); // End a class with a blank line
            }
            mOptions.mCurrentCourse = save;

            // Restore driver rankings
            foreach (CarClass carClass in mClasses)
            {
                carClass.Reorder(false);
            }
        }

        /// <summary>
        /// Export results for both courses, to a file that can be imported into excel
        /// This adds all of the drivers's scores, in total.
        /// </summary>
        private void GetCourseResults(Dictionary<string, CarClass> newCarClasses)
        {
            // Called once per course with the same dictionary. The first call creates a combined
            // class and driver per class name and car number; the second finds them and adds that
            // course's result as another run.
            DriverInfo info;
            Run run;

            // Put 1st pass total for both courses into the stub drivers
            // so we can print out current results while there are extra's runs
            foreach (CarClass carClass in mClasses)
            {
                // Re-order drivers for current total
                carClass.Reorder(false);

                // Get the combined results built on currently ranked order from the
                // requested carClass. We will later re-order the cars based on current
                // time, this is a hack to avoid building current full results while in the
                // middle of an ongoing event.
                CarClass combinedClass;
                // Combined classes are matched by name only.
                if (newCarClasses.ContainsKey(carClass.GetName()))
                {
                    combinedClass = newCarClasses[carClass.GetName()];
                }
                else
                {
                    combinedClass = new CarClass(this,
                        carClass.GetName(), carClass.GetIndex(), carClass.GetDescription(),
                        carClass.GetRunGroup(),
                        carClass.IsNovice());
                    newCarClasses.Add(carClass.GetName(), combinedClass);
                }

                // Runs are counted for the current course, which the caller sets before each call.
                int runs = mOptions.GetRuns(mOptions.mCurrentCourse);
                double all;
                double best1 = 0;
                double best2 = 0;

                foreach (Driver driver in carClass.GetDrivers())
                {
                    info = driver.GetDriverInfo();

                    driver.GetTotals(mOptions.mCurrentCourse);

                    int cones = 0;
                    int gates = 0;
                    bool combinedOK = false;
                    // If useRuns is 2, this means add best run on all courses, so we have to look everywhere
                    // to add up the totals, taking penaties from here
                    if (mOptions.mUseRuns == Options.kUseAllRuns)
                    {
                        for (int i = 0; i < runs; ++i)
                        {
                            run = driver.FindRun(mOptions.mCurrentCourse, i);
                            if (run != null)
                            {
                                combinedOK = true;
                                cones += run.GetCones();
                                gates += run.GetGates();
                            }
                        }
                        all = driver.GetAll(mOptions.mCurrentCourse, false);
                        // The penalty seconds come off the total, while the cone and gate counts
                        // go to the combined run separately. A total of 150.000 with 3 cones at 2
                        // seconds each gives 144.000 with cones 3.
                        all -= mOptions.mConePenalty * cones + mOptions.mGatePenalty * gates;
                    }
                    else
                    {
                        // Otherwise, this is Best of 2, so we can skip translating the penalties
                        // since the drivers is used directly
                        run = driver.GetBest(mOptions.mCurrentCourse);
                        if (run != null)
                        {
                            combinedOK = true;
                            all = run.GetTime(true, carClass.IsIndexed());
                            best1 = run.GetSplit1();
                            best2 = run.GetSplit2();
                        }
                        else
                        {
                            // A driver without a best run gets a combined run of 0 with combinedOK
                            // false.
                            all = 0;
                        }
                    }

                    // Now find the combined class that is maybe already there, or the new one we
                    // just added, and look for this driver, making sure to carry over the runs
                    Driver combinedDriver = combinedClass.FindDriver(driver.GetNumber());
                    if (combinedDriver == null)
                    {
                        // The combined driver starts with no event or class; its class is set once
                        // the run is attached.
                        combinedDriver = new Driver(null, null, driver.GetNumber());
                        combinedDriver.SetDriverInfo(info);
                    }
                    else
                    {
                        // An existing combined driver is taken out of its class here and added
                        // back after its new run is attached.
                        combinedClass.RemoveDriver(combinedDriver);
                    }

                    // Now attach this run to the new combined driver
                    Run combined = new CombinedRun(this, combinedDriver, 0, DateTime.Now, all,
                        cones, gates, false, 0, 0, combinedOK, best1, best2);
                    combinedDriver.AddRun(combined, true, false);
                    combinedDriver.SetClass(combinedClass);
                    if (combinedClass.FindDriver(driver.GetNumber()) == null)
                    {
                        combinedClass.AddDriver(combinedDriver);
                    }
                }
            }
        }

        /// <summary>
        /// Go through all the driver results and print them out to file
        /// </summary>
        private void DoSaveAll(StreamWriter stream, Dictionary<string, CarClass> carClasses)
        {
            DriverInfo info;
            Run run;

            foreach (var classPair in carClasses)
            {
                int trophys = 0;

                // Determine how many drivers have runs
                foreach (Driver driver in classPair.Value.GetDrivers())
                {
                    if (driver.MadeAnyRuns())
                    {
                        ++trophys;
                    }
                }

                // Ignore classes that have not had drivers
                if (0 == trophys)
                {
                    continue;
                }

                trophys = (int)Math.Ceiling(trophys / 3.0);
                classPair.Value.Reorder(true);
                Output(stream, classPair.Key);
                string line = "Position\tCar\tNovice\tName\t";

                for (int i = 1; i <= mOptions.mCourseCount; ++i)
                {
                    line += mOptions.CourseName(i);
                    if (Options.kUseAllRuns == mOptions.mUseRuns)
                    {
                        line += "\tCones";
                        if (mOptions.mUseGate)
                        {
                            line += "\tGates";
                        }
                    }
                    line += "\t";
                }

                if (Options.kUseAllRuns == mOptions.mUseRuns)
                {
                    line += "\tTotal\tCones";
                    if (mOptions.mUseGate)
                    {
                        line += "\tGates";
                    }
                }
                else
                {
                    line += "\tTotal";
                }
                if (classPair.Value.IsIndexed())
                {
                    line += "\tIndexed";
                }
                line += "\tBehind";

                Output(stream, line);
                int pos = 1;
                int p = 1;
                // Each course adds one combined run, so the course count is the run count here.
                int runs = mOptions.mCourseCount;
                double prevTotal = 0;
                foreach (Driver driver in classPair.Value.GetDrivers())
                {
                    bool DNF = false;
                    info = driver.GetDriverInfo();

                    line = pos.ToString();
                    if (p <= trophys)
                    {
                        line += "T";
                    }
                    line += "\t" + driver.GetNumber() + "\t";
                    if (driver.IsNovice())
                    {
                        line += "Y\t";
                    }
                    else
                    {
                        line += "\t";
                    }

                    line += info.GetFullName() + "\t";

                    int cones = 0;
                    int gates = 0;
                    for (int i = 0; i < runs; ++i)
                    {
                        run = driver.FindRun(0, i);
                        if (run != null)
                        {
                            line += run.GetRawTime(false).ToString("F3") + "\t";
                            if (run.GetDNF())
                            {
                                line += "DNF\t";
                                if (mOptions.mUseGate)
                                {
                                    line += "\t";
                                }
                            }
                            else if (mOptions.mUseRuns == Options.kUseAllRuns)
                            {
                                int conesRun = run.GetCones();
                                int gatesRun = run.GetGates();
                                cones += conesRun;
                                gates += gatesRun;
                                if (conesRun > 0)
                                {
                                    line += conesRun.ToString();
                                }
                                if (mOptions.mUseGate)
                                {
                                    line += "\t";
                                    if (gatesRun > 0)
                                    {
                                        line += gatesRun.ToString();
                                    }
                                }
                                line += "\t";
                            }
                        }
                        else
                        {
                            DNF = true;
                            line += "DNS\t\t";
                            if (mOptions.mUseGate)
                            {
                                line += "\t";
                            }
                        }
                    }
                    // In best-run mode a driver missing a result on any course gets DNF instead of
                    // a total.
                    if (mOptions.mUseRuns == Options.kUseBestRunOnly && DNF)
                    {
                        line += "\tDNF\t";
                        if (mOptions.mUseGate)
                        {
                            line += "\t";
                        }
                        line += "\t";
                    }
                    else
                    {
                        double all = driver.GetAll(0, false);
                        line += "\t" + all.ToString("F3") + "\t";
                        if (cones > 0)
                        {
                            line += cones.ToString();
                        }
                        if (mOptions.mUseGate)
                        {
                            line += "\t";
                            if (gates > 0)
                            {
                                line += gates.ToString();
                            }
                        }
                        line += "\t";

                        // Behind is this total minus the previous written total; rows marked DNF
                        // above do not update it.
                        if (1 != pos)
                        {
                            line += (all - prevTotal).ToString("F3");
                        }

                        prevTotal = all;
                    }
                    Output(stream, line);
                    ++pos;
                    ++p;
                }
                Output(stream, ""); // End a class with a blank line
            }
        }

        /// <summary>
        /// Output the results for both courses, to a file that can be imported into excel
        /// </summary>
        public void SaveAll(StreamWriter stream)
        {
            // While mSaving is set, the overrides below skip database writes, so the combined runs
            // built here stay in memory.
            mSaving = true;

            // Save the current course so we can switch back to recalculate current class order for
            // non-combined use later after we are done messing it all up
            int save = mOptions.mCurrentCourse;

            // Allocate new classes for the combined results
            Dictionary<string, CarClass> carClasses = new Dictionary<string, CarClass>();

            // Each course is made current in turn, because GetCourseResults reads the current
            // course.
            mOptions.mCurrentCourse = mOptions.mCourse1ID;
            GetCourseResults(carClasses);

            mOptions.mCurrentCourse = mOptions.mCourse2ID;
            GetCourseResults(carClasses);

            // Now re-order both of them based on new results.
            // We don't actually need to set the classes back because this is sticky, but
            // we use virtual course 0 to combine, so we need to get off of it
            mOptions.mCurrentCourse = 0;

            // Order all the drivers
            foreach (var newClassPair in carClasses)
            {
                newClassPair.Value.Reorder(true);
            }

            // DoSaveAll reads the combined runs from course 0, one per course, so it runs while
            // course 0 is current.
            DoSaveAll(stream, carClasses);

            // Restore driver rankings
            mOptions.mCurrentCourse = save;
            foreach (CarClass carClass in mClasses)
            {
                carClass.Reorder(false);
            }

            // mSaving is cleared only after the original course and rankings are back.
            mSaving = false;
        }

        /// <summary>
        /// Print results for both courses, it is assumed they uses best of two
        /// </summary>
        private void PrintAll(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
        {
            // For better readability, maybe this could be a return value instead?
            float y = 50;

            // Regular text size, with a bounding box that includes descender, but no padding for multiple lines
            SizeF temp = ev.Graphics.MeasureString("Qwerty", mPrint.mReg);
            // mMainHeight and mSplitHeight are read by OutputSplit to place split lines under the
            // time.
            mPrint.mMainHeight = temp.Height;
            // One run cell is the main line plus one small line per enabled split.
            float thisTimeHeight = temp.Height;
            if (mOptions.mSplit1)
            {
                // Split text
                temp = ev.Graphics.MeasureString("Qwerty", mPrint.mSmallBold);
                mPrint.mSplitHeight = temp.Height;
                thisTimeHeight += temp.Height;
                if (mOptions.mSplit2)
                {
                    thisTimeHeight += temp.Height;
                }
            }

            string line;
            int runs = GetRunCount(mOptions.mCurrentCourse);

            // Column widths are measured on the first page only and reused for later pages.
            if (mPrint.mWidths == null)
            {
                mPrint.mWidths = new float[TimingShared.Print.kWidthCount];

                // First position width
                float width = 0;
                temp = ev.Graphics.MeasureString("T", mPrint.mReg);
                mPrint.mWidths[TimingShared.Print.kWidthTrophy] = temp.Width;
                width += mPrint.mWidths[TimingShared.Print.kWidthTrophy];

                temp = ev.Graphics.MeasureString("99 ", mPrint.mReg);
                mPrint.mWidths[TimingShared.Print.kWidthPos] = temp.Width;
                width += mPrint.mWidths[TimingShared.Print.kWidthPos];

                // Number width
                temp = ev.Graphics.MeasureString("999 ", mPrint.mReg);
                mPrint.mWidths[TimingShared.Print.kWidthNum] = temp.Width;
                width += mPrint.mWidths[TimingShared.Print.kWidthNum];

                // Time width (use bold so it has more even space on all sides)
                line = "199.999+9";
                if (mOptions.mUseGate)
                {
                    line += "(9)";
                }
                temp = ev.Graphics.MeasureString(line, mPrint.mBold);
                float mainTime = temp.Width;
                mPrint.mWidths[TimingShared.Print.kWidthSplitName] = 0;
                mPrint.mWidths[TimingShared.Print.kWidthSplitTime] = 0;
                if (mOptions.mSplit1)
                {
                    temp = ev.Graphics.MeasureString(mOptions.mSplit1Name, mPrint.mSmallBold);
                    mPrint.mWidths[TimingShared.Print.kWidthSplitName] = temp.Width;
                    temp = ev.Graphics.MeasureString(line, mPrint.mSmallBold);
                    mPrint.mWidths[TimingShared.Print.kWidthSplitTime] = temp.Width;
                    if (mOptions.mSplit2)
                    {
                        temp = ev.Graphics.MeasureString(mOptions.mSplit2Name, mPrint.mSmallBold);
                        if (temp.Width > mPrint.mWidths[TimingShared.Print.kWidthSplitName])
                        {
                            mPrint.mWidths[TimingShared.Print.kWidthSplitName] = temp.Width;
                        }
                    }
                    float splitWidth = mPrint.mWidths[TimingShared.Print.kWidthSplitName]
                        + mPrint.mWidths[TimingShared.Print.kWidthSplitTime];
                    // The time column must also fit a split name beside its split time.
                    if (mainTime < splitWidth)
                    {
                        mainTime = splitWidth;
                    }
                }
                mPrint.mWidths[TimingShared.Print.kWidthTime] = mainTime;
                // Three time-width columns: the two run columns set in PrintAll(string), plus the
                // total.
                width += mPrint.mWidths[TimingShared.Print.kWidthTime] * 3;

                // Calculate whats left over for the Name and Car fields
                // Actually, this 100 is the total left+right margin
                float left = ev.PageBounds.Width - 100 - width;
                // Assume most names are longer, so give 1/2 to name, and the rest to car
                mPrint.mWidths[TimingShared.Print.kWidthName] = left / 2;
                width += mPrint.mWidths[TimingShared.Print.kWidthName];
                // Again, that 100 is the horizontal margin
                mPrint.mWidths[TimingShared.Print.kWidthCar] = ev.PageBounds.Width - 100 - width;

                int ascent = mPrint.mFamily.GetCellAscent(FontStyle.Bold);
                int height = mPrint.mFamily.GetLineSpacing(FontStyle.Bold);
                // The large font height is scaled by ascent over line spacing. This gives the
                // height above the baseline without the descent and line gap, used to step past
                // the class name.
                mPrint.mClassHeight = mPrint.mLarge.GetHeight(ev.Graphics) * ascent / height;

                mPrint.mPen = new Pen(Brushes.Black, 1);
            }


            temp = ev.Graphics.MeasureString("Results", mPrint.mLarge);
            PointF point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString("Results", mPrint.mLarge, Brushes.Black, point);
            y += temp.Height;
            line = GetName();
            temp = ev.Graphics.MeasureString(line, mPrint.mFont);
            point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString(line, mPrint.mFont, Brushes.Black, point);
            y += temp.Height;
            ev.Graphics.DrawLine(mPrint.mPen, 50, y, ev.PageBounds.Right - 50, y);
            y += 25;

            bool again;
            do
            {
                CarClass carClass = mPrint.mClasses[mPrint.mClassIndex];
                var drivers = carClass.GetDrivers();
                if (drivers.Count > 0)
                {
                    // mDriverIndex at the end of mDrivers means the previous class is finished.
                    // The next class is then loaded, and its behind and trophy counts reset.
                    if (mPrint.mDriverIndex == mPrint.mDrivers.Length)
                    {
                        mPrint.mDrivers = drivers.ToArray();
                        mPrint.mLastTime = 0;
                        mPrint.mDriverIndex = 0;
                        GetPrintTrophyCount(mPrint.mClasses[mPrint.mClassIndex], mOptions.mCurrentCourse);
                    }

                    ev.Graphics.DrawString(carClass.GetName(), mPrint.mFont, Brushes.Black, 50, y);
                    y += mPrint.mClassHeight;

                    OutputLabels(ev, y, runs);
                    y += thisTimeHeight;
                    ev.Graphics.DrawLine(mPrint.mPen, 50, y, ev.PageBounds.Right - 50, y);

                    // A driver is drawn only if a full row fits above the bottom 100. The rest of
                    // the class continues on the next page under a repeated class name and labels.
                    while (mPrint.mDriverIndex < mPrint.mDrivers.Length
                        && y + thisTimeHeight < ev.PageBounds.Height - 100)
                    {
                        // Every other line, print the background gray
                        if (1 == (mPrint.mDriverIndex % 2))
                        {
                            // The gray band covers all mLineCount rows of the driver.
                            ev.Graphics.FillRectangle(Brushes.LightGray,
                                50, y, ev.PageBounds.Width - 100, thisTimeHeight * mPrint.mLineCount);
                        }
                        OutputDriver(ev, y, runs, thisTimeHeight);

                        y += thisTimeHeight * mPrint.mLineCount;
                        ++mPrint.mDriverIndex;
                    }

                    again = mPrint.mDriverIndex == mPrint.mDrivers.Length;
                    if (again)
                    {
                        // A one-driver gap separates classes.
                        y += thisTimeHeight * mPrint.mLineCount;
                        ++mPrint.mClassIndex;
                        again = mPrint.mClassIndex < mPrint.mClasses.Length;
                    }
                }
                else
                {
                    ++mPrint.mClassIndex;
                    again = mPrint.mClassIndex < mPrint.mClasses.Length;
                }
            }
            while (again);

            ev.HasMorePages = mPrint.mClassIndex < mPrint.mClasses.Length;
            if (!ev.HasMorePages)
            {
                // Reset so a later pass over the document, such as printing from the preview,
                // starts at the first class.
                mPrint.mClassIndex = 0;
            }
        }

        /// <summary>
        /// Print results for both courses, it is assumed they uses best of two
        /// </summary>
        public void PrintAll(string printer)
        {
            // The Print object carries the position between PrintPage calls and is dropped when
            // the preview closes.
            mPrint = new TimingShared.Print();
            mPrint.mUseAll = true; // Special mode, for two combined results
            // Two run columns: one combined run per course.
            mPrint.mColumns = 2;
            mSaving = true;

            // Save the current course so we can switch back to recalculate current class order for
            // non-combined use later after we are done messing it all up
            int save = mOptions.mCurrentCourse;

            // Allocate new classes for the combined results
            Dictionary<string, CarClass> carClasses = new Dictionary<string, CarClass>();

            mOptions.mCurrentCourse = mOptions.mCourse1ID;
            GetCourseResults(carClasses);

            mOptions.mCurrentCourse = mOptions.mCourse2ID;
            GetCourseResults(carClasses);

            // Now re-order both of them based on new results.
            // We don't actually need to set the classes back because this is sticky, but
            // we use virtual course 0 to combine, so we need to get off of it
            mOptions.mCurrentCourse = 0;

            mPrint.mClasses = new CarClass[carClasses.Count];
            int index = 0;
            PrintDocument pd;
            PrintPreviewDialog preview;

            // Order all the drivers
            foreach (var newClassPair in carClasses)
            {
                newClassPair.Value.Reorder(true);
                mPrint.mClasses[index++] = newClassPair.Value;
            }

            mPrint.mClassIndex = 0;
            // The first class is loaded here so the first page does not treat it as finished.
            mPrint.mDrivers = mPrint.mClasses[0].GetDrivers().ToArray();
            // Trophies here count drivers with runs on any course.
            GetPrintTrophyCount(mPrint.mClasses[0]);
            mPrint.mDriverIndex = 0;
            mPrint.mLastTime = 0;
            // (runs + 2) / 3 rounds up: 4 runs give 2 rows, 7 give 3.
            mPrint.mLineCount = (mOptions.GetRuns(mOptions.mCurrentCourse) + 2) / 3;
            // At least two rows are needed, because OutputDriver draws the novice mark, codriver,
            // city and behind on the second row.
            if (1 == mPrint.mLineCount)
            {
                mPrint.mLineCount = 2; // Results get cut off otherwise
            }

            pd = new PrintDocument();
            // The handler runs once per page.
            pd.PrintPage += new PrintPageEventHandler(PrintAll);

            // This doesn't throw and error if printer is null or bad
            pd.PrinterSettings.PrinterName = printer;

            preview = new PrintPreviewDialog();
            preview.Document = pd;
            try
            {
                // Exceptions from the preview are ignored so the course and rankings are always
                // restored below.
                preview.ShowDialog();
            }
            catch
            {
            }

            // Restore driver rankings
            mOptions.mCurrentCourse = save;
            foreach (CarClass newCarClass in mClasses)
            {
                newCarClass.Reorder(false);
            }
            mSaving = false;
            mPrint = null;
        }
        #endregion

        #region Index Results

        /// <summary>
        /// Output indexed results to a file for importing into excel
        /// </summary>
        public void Save(StreamWriter stream, int course)
        {
            if (course == mOptions.mCourse1ID)
            {
                Output(stream, mOptions.mCourse1Name);
                // Any course other than course 1 is written as course 2.
                SaveCourse(mOptions.mCourse1ID, stream);
            }
            else
            {
                Output(stream, mOptions.mCourse2Name);
                SaveCourse(mOptions.mCourse2ID, stream);
            }
        }

        /// <summary>
        /// Output indexed results to a file for importing into excel
        /// </summary>
        public void SaveIndex(StreamWriter stream, int course, bool novice)
        {
            int save = mOptions.mCurrentCourse;
            // Both the event's current course and each driver's course are switched for the sort,
            // and both are restored at the end.
            mOptions.mCurrentCourse = course;

            if (novice)
            {
                stream.WriteLine("Novice Results");
            }
            else
            {
                stream.WriteLine("Indexed Results");
            }
            if (mOptions.mCourseCount > 1)
            {
                string courseName;
                if (course == mOptions.mCourse1ID)
                {
                    courseName = mOptions.mCourse1Name;
                }
                else
                {
                    courseName = mOptions.mCourse2Name;
                }
                stream.WriteLine(mOptions.mName + " Course: " + courseName);
            }
            else
            {
                stream.WriteLine(mOptions.mName);
            }
            stream.WriteLine("Pos\tName\tClass\tNumber\tTime\tIndex\tIndex Time\tBehind\tFrom First\tPoints\n");

            // A SortedSet keeps only one of any drivers its comparator calls equal, so a driver
            // comparing equal to another is left out of the file.
            SortedSet<Driver> sortIndex = new SortedSet<Driver>(new TimeComparator());
            foreach (Driver driver in GetDrivers())
            {
                driver.SetCurrentCourse(course);
                sortIndex.Add(driver);
            }

            // outputIndex advances for every driver, including those skipped in novice mode, so
            // novice rows keep their overall place.
            int outputIndex = 1;
            // -1 marks "not set yet" for both the first and the previous time.
            double firstIndex = -1;
            double lastIndex = -1;
            foreach (Driver driver in sortIndex)
            {
                Run best = driver.GetBest(course);
                DriverInfo info = driver.GetDriverInfo();
                string carClass = driver.GetClass().GetName();
                CarClass indexClass = driver.GetIndexClass();
                double index = driver.GetIndex();
                if (indexClass != null)
                {
                    carClass += "/" + indexClass.GetName();
                }

                if (best != null && !best.GetDNF())
                {
                    // Sorted list should already have removed these, but you never know.....
                    double time = best.GetTime(true, true);
                    if (!novice || driver.IsNovice())
                    {
                        stream.Write(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                            + "\t" + best.GetTimeStr(false) + "\t" + index.ToString("F3")
                            + "\t" + time.ToString("F3") + "\t");
                        if (-1 != lastIndex)
                        {
                            // Both gaps are written as the earlier time minus this one.
                            double behind = lastIndex - time;
                            stream.Write(behind.ToString("F3") + "\t");
                        }
                        else
                        {
                            stream.Write("-\t");
                        }
                        if (-1 != firstIndex)
                        {
                            double behindFirst = firstIndex - time;
                            stream.Write(behindFirst.ToString("F3") + "\t");
                        }
                        else
                        {
                            stream.Write("-\t");
                            firstIndex = time;
                        }
                        // Points scale against the first time. With mPoints 1000, a first of
                        // 50.000 and this time of 52.500 give round(952.38) = 952; the first
                        // driver gets mPoints.
                        int points = (int)Math.Round((firstIndex / time * mOptions.mPoints));
                        stream.WriteLine(points.ToString());
                        lastIndex = time;
                    }
                    else if (-1 == firstIndex) // If there are no previous novice runs
                    {
                        // In novice mode the first time still comes from the first driver with a
                        // time, novice or not, so novice points are scored against the overall
                        // leader.
                        firstIndex = time;
                    }
                }
                else if (!novice || driver.IsNovice())
                {
                    // Rows without a time score 0 points.
                    stream.WriteLine(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                        + "\tNo Time\t" + index.ToString("F3") + "\tNo Time\t-\t-\t0");
                }
                ++outputIndex;
            }

            // Restore the previous course
            mOptions.mCurrentCourse = save;
            foreach (Driver driver in GetDrivers())
            {
                driver.SetCurrentCourse(save);
            }
        }

        /// <summary>
        /// Determine the column size of the longest class name
        /// </summary>
        private float GetClassSize(Graphics graphics, Font font)
        {
            float classSize = 0;
            SizeF temp;
            // Widest "class/index" label over all drivers, so the column fits on every page.
            foreach (Driver driver in mDrivers)
            {
                CarClass carClass = driver.GetClass();
                CarClass indexClass = driver.GetIndexClass();
                string name = carClass.GetName();
                if (indexClass != null)
                {
                    name += "/" + indexClass.GetName();
                }
                temp = graphics.MeasureString(name, font);
                if (temp.Width > classSize)
                {
                    classSize = temp.Width;
                }
            }
            return classSize;
        }

        /// <summary>
        /// Build the layout data for the custom Index print output
        /// </summary>
        private void SetupIndex(PrintPageEventArgs ev)
        {
            // For index and raw results, we put everything on one line of the report.
            mPrint.mWidths = new float[TimingShared.Print.kWidthCount];

            // First position width
            float width = 0;
            SizeF temp;
            temp = ev.Graphics.MeasureString("999 ", mPrint.mReg);
            mPrint.mWidths[TimingShared.Print.kWidthPos] = temp.Width;
            width += mPrint.mWidths[TimingShared.Print.kWidthPos];

            // Class width
            mPrint.mWidths[TimingShared.Print.kWidthClass] = GetClassSize(ev.Graphics, mPrint.mReg);
            width += mPrint.mWidths[TimingShared.Print.kWidthClass];

            // Number width
            temp = ev.Graphics.MeasureString("Number", mPrint.mReg);
            mPrint.mWidths[TimingShared.Print.kWidthNum] = temp.Width;
            width += mPrint.mWidths[TimingShared.Print.kWidthNum];

            // Time width,
            temp = ev.Graphics.MeasureString("Index Time", mPrint.mBold);
            mPrint.mWidths[TimingShared.Print.kWidthTime] = temp.Width;
            // Two time columns: raw time and index time.
            width += mPrint.mWidths[TimingShared.Print.kWidthTime] * 2;

            // Index
            temp = ev.Graphics.MeasureString("0.999", mPrint.mBold);
            // The extra 20 covers the 10 offset used when the index is drawn.
            mPrint.mWidths[TimingShared.Print.kWidthIndex] = temp.Width + 20;
            width += mPrint.mWidths[TimingShared.Print.kWidthIndex];

            // Behinds
            temp = ev.Graphics.MeasureString("From First", mPrint.mBold);
            mPrint.mWidths[TimingShared.Print.kWidthBehind] = temp.Width;
            // Two gap columns: Behind and From First.
            width += mPrint.mWidths[TimingShared.Print.kWidthBehind] * 2;

            // Points
            temp = ev.Graphics.MeasureString("10000", mPrint.mBold);
            mPrint.mWidths[TimingShared.Print.kWidthPoints] = temp.Width;
            temp = ev.Graphics.MeasureString("10000", mPrint.mBold);
            if (temp.Width > mPrint.mWidths[TimingShared.Print.kWidthPoints])
            {
                mPrint.mWidths[TimingShared.Print.kWidthPoints] = temp.Width;
            }
            width += mPrint.mWidths[TimingShared.Print.kWidthPoints];

            // Calculate whats left over for the Name
            // Actually, this 100 is the total left+right margin
            float name = ev.PageBounds.Width - 100 - width;
            // The name gets what is left of the width after the 50 margin on each side.
            mPrint.mWidths[TimingShared.Print.kWidthName] = name;

            mPrint.mPen = new Pen(Brushes.Black, 1);
        }

        /// <summary>
        /// Return the height of the line we printed out the header with
        /// </summary>
        private float PrintIndexHeader(PrintPageEventArgs ev, string text, PointF point, float y, float lineHeight)
        {
            SizeF temp = ev.Graphics.MeasureString(text, mPrint.mFont);
            // The point passed in is replaced; only y carries back to the caller.
            point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString(text, mPrint.mFont, Brushes.Black, point);
            y += temp.Height;
            ev.Graphics.DrawLine(mPrint.mPen, 50, y, ev.PageBounds.Right - 50, y);
            y += 25; // Unsure of the correct padding for this output

            // Print header line
            float x = 50;
            ev.Graphics.DrawString("Pos", mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthPos];
            ev.Graphics.DrawString("Name", mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthName];

            ev.Graphics.DrawString("Class", mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthClass];

            temp = ev.Graphics.MeasureString("Num", mPrint.mReg);
            // Number, time and gap headings are right-aligned like the values under them; name and
            // class are left-aligned.
            ev.Graphics.DrawString("Num", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthNum] - temp.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthNum];

            temp = ev.Graphics.MeasureString("Time", mPrint.mReg);
            ev.Graphics.DrawString("Time", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - temp.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime];

            ev.Graphics.DrawString("Index", mPrint.mReg, Brushes.Black,
                x + 10, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthIndex];

            temp = ev.Graphics.MeasureString("Index Time", mPrint.mReg);
            ev.Graphics.DrawString("Index Time", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - temp.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime];

            temp = ev.Graphics.MeasureString("Behind", mPrint.mReg);
            ev.Graphics.DrawString("Behind", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - temp.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthBehind];

            temp = ev.Graphics.MeasureString("From First", mPrint.mReg);
            ev.Graphics.DrawString("From First", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - temp.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthBehind];

            temp = ev.Graphics.MeasureString("Points", mPrint.mReg);
            ev.Graphics.DrawString("Points", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthPoints] - temp.Width, y);

            y += lineHeight;// Unsure of the correct padding for this output

            return y;
        }

        /// <summary>
        /// Print out a single line of index time output
        /// </summary>
        private void PrintIndexLine(Graphics graphics, Driver driver, DriverInfo info, string carClass, double index,
            string time, double indexTime, float y)
        {
            // In the index and raw prints, mColumns holds the printed position, starting at 1; the
            // page handlers advance it for each printed line.
            string temp = mPrint.mColumns.ToString();
            SizeF width = graphics.MeasureString(temp, mPrint.mReg);
            float x = 50;

            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthPos] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthPos];

            temp = Truncate(graphics, mPrint.mReg, info.GetFullName(), mPrint.mWidths[TimingShared.Print.kWidthName]);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthName];

            graphics.DrawString(carClass, mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthClass];

            temp = driver.GetNumber();
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthNum] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthNum];

            width = graphics.MeasureString(time, mPrint.mReg);
            graphics.DrawString(time, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime];

            graphics.DrawString(index.ToString("F3"), mPrint.mReg, Brushes.Black,
                x + 10, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthIndex];

            temp = indexTime.ToString("F3");
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime];

            // mLastTime of -1 means this is the first line, so Behind shows a dash.
            if (-1 != mPrint.mLastTime)
            {
                double behind;
                if (indexTime >= mPrint.mLastTime)
                {
                    behind = indexTime - mPrint.mLastTime;
                }
                else
                {
                    // This happens when someone gets corrected time after one with the same
                    // uncorrected time, since the one below in the list is 0 and 0 is less
                    behind = mPrint.mLastTime;
                }
                temp = behind.ToString("F3");
            }
            else
            {
                temp = "-";
            }
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthBehind];

            // A line equal to the best time shows a dash instead of a zero gap.
            if (indexTime != mPrint.mBestTime)
            {
                double behindFirst;
                if (indexTime > mPrint.mBestTime)
                {
                    behindFirst = indexTime - mPrint.mBestTime;
                }
                else
                {
                    behindFirst = mPrint.mBestTime;
                }
                temp = behindFirst.ToString("F3");
            }
            else
            {
                temp = "-";
                mPrint.mBestTime = indexTime;
            }
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthBehind];

            int points;
            // A time below the best scores 0; otherwise points scale as in SaveIndex.
            if (indexTime >= mPrint.mBestTime)
            {
                points = (int)Math.Round((mPrint.mBestTime / indexTime * mOptions.mPoints));
            }
            else
            {
                points = 0;
            }
            temp = points.ToString();
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthPoints] - width.Width, y);

            // Kept for the next line's Behind.
            mPrint.mLastTime = indexTime;
        }

        /// <summary>
        /// Print out a single line of index output for a driver without a time
        /// </summary>
        private void PrintIndexNoTime(Graphics graphics, Driver driver, DriverInfo info, string carClass, double index, float y)
        {
            string temp = mPrint.mColumns.ToString();
            SizeF width = graphics.MeasureString(temp, mPrint.mReg);
            float x = 50;

            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthPos] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthPos];

            temp = Truncate(graphics, mPrint.mReg, info.GetFullName(), mPrint.mWidths[TimingShared.Print.kWidthName]);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthName];

            graphics.DrawString(carClass, mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthClass];

            temp = driver.GetNumber();
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthNum] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthNum];

            temp = "No Time";
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime];

            graphics.DrawString(index.ToString("F3"), mPrint.mReg, Brushes.Black,
                x + 10, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthIndex];

            temp = "No Time";
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime];

            temp = "-";
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthBehind];

            temp = "-";
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthBehind];

            temp = "-";
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthPoints] - width.Width, y);
        }

        /// <summary>
        /// Build a page of indexed results, avoiding writing partial lines
        /// </summary>
        private void PrintIndex(object sender, System.Drawing.Printing.PrintPageEventArgs ev)
        {
            // For better readability, maybe this could be a return value instead?
            float y = 50;

            SizeF temp = ev.Graphics.MeasureString("Qwerty", mPrint.mReg);
            // Index and raw prints use one text line per driver.
            float lineHeight = temp.Height;

            // Widths are measured on the first page only and kept for the rest of the document.
            if (mPrint.mWidths == null)
            {
                SetupIndex(ev);
            }

            string text;
            if (mPrint.mNovice)
            {
                text = "Novice Results";
            }
            else
            {
                text = "Indexed Results";
            }

            temp = ev.Graphics.MeasureString(text, mPrint.mLarge);
            PointF point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString(text, mPrint.mLarge, Brushes.Black, point);
            y += temp.Height;

            text = mOptions.mName;
            if (mOptions.mCourseCount > 1)
            {
                string courseName;
                if (mOptions.mCurrentCourse == mOptions.mCourse1ID)
                {
                    courseName = mOptions.mCourse1Name;
                }
                else
                {
                    courseName = mOptions.mCourse2Name;
                }
                text += " - " + courseName;
            }
            y = PrintIndexHeader(ev, text, point, y, lineHeight);

            Run best;
            int rows = 0;
            double total = 0;
            string totalStr = "";
            bool OK;
            while (mPrint.mDriverIndex < mPrint.mDrivers.Length)
            {
                Driver driver = mPrint.mDrivers[mPrint.mDriverIndex++];

                // Get data from driver
                if (mOptions.mUseRuns == Options.kUseAllRuns)
                {
                    // In all-runs mode the time column shows the unindexed total, while the gaps
                    // and points use the indexed total.
                    total = driver.GetAll(false);
                    totalStr = total.ToString("F3");
                    total = driver.GetAll(true);
                    OK = true;
                }
                else
                {
                    best = driver.GetBest(mOptions.mCurrentCourse);
                    if (best != null && !best.GetDNF())
                    {
                        total = best.GetTime(true, true);
                        totalStr = best.GetTimeStr(false);
                        OK = true;
                    }
                    else
                    {
                        OK = false;
                    }
                }
                DriverInfo info = driver.GetDriverInfo();
                string carClass = driver.GetClass().GetName();
                CarClass indexClass = driver.GetIndexClass();
                double index = driver.GetIndex();
                if (indexClass != null && indexClass.GetName().Length > 0)
                {
                    carClass += "/" + indexClass.GetName();
                }

                // Some things only should happen on printable class, not if it is Novice and
                // not printed on this page.
                if (OK && -1 == mPrint.mBestTime)
                {
                    // First item sets the initial best time for the best-to calculation below
                    mPrint.mBestTime = total;
                }

                // Rows, positions and the page break count printed lines only; skipped drivers
                // take no space.
                if (!mPrint.mNovice || driver.IsNovice())
                {
                    // Every other line, print the background gray
                    if (1 == (rows++ % 2))
                    {
                        ev.Graphics.FillRectangle(Brushes.LightGray,
                            50, y, ev.PageBounds.Width - 100, lineHeight);
                    }
                    if (OK)
                    {
                        if (!mPrint.mNovice || driver.IsNovice())
                        {
                            PrintIndexLine(ev.Graphics, driver, info, carClass, index, totalStr, total, y);
                        }
                        else if (-1 == mPrint.mBestTime) // If there are no previous novice runs
                        {
                            mPrint.mBestTime = total;
                        }
                    }
                    else if (!mPrint.mNovice || driver.IsNovice())
                    {
                        PrintIndexNoTime(ev.Graphics, driver, info, carClass, index, y);
                    }

                    y += lineHeight;

                    // After each line, less than 50 left below it ends the page and the rest
                    // continues on the next.
                    ++mPrint.mColumns;
                    // Stop printing if we will go over this page with the line we just printed
                    if (ev.PageBounds.Height - y < 50)
                    {
                        break;
                    }
                }
            }

            // Once done, the state is reset so a later pass over the document, such as printing
            // from the preview, starts again; the widths are kept.
            ev.HasMorePages = mPrint.mDriverIndex < mPrint.mDrivers.Length;
            if (!ev.HasMorePages)
            {
                mPrint.mLastTime = -1;
                mPrint.mBestTime = -1;
                mPrint.mColumns = 1;
                mPrint.mDriverIndex = 0;
            }
        }

        /// <summary>
        /// Print out index results to a printer for a single course
        /// </summary>
        public void PrintCourseIndex(int course, bool novice, string printer)
        {
            mPrint = new TimingShared.Print();
            mPrint.mUseAll = false;
            // The previous course is kept in mPrint.mCourse and restored after the preview closes.
            mPrint.mCourse = mOptions.mCurrentCourse;
            mOptions.mCurrentCourse = course;
            mPrint.mNovice = novice;
            mPrint.mColumns = 1;
            mPrint.mLastTime = -1;

            SortedSet<Driver> srtBase;// Do this to preserve the non-index class ordering so we can presereve it
            if (mOptions.mUseRuns == Options.kUseBestRunOnly)
            {
                srtBase = new SortedSet<Driver>(new TimeComparator()); // Sort drivers by best run
            }
            else
            {
                srtBase = new SortedSet<Driver>(new AllTimeIndexedComparator()); // Sort drivers by best run
            }
            Driver[] drivers = GetDrivers();
            foreach (Driver driver in drivers)
            {
                // Each driver is switched to the course before it is added, because a SortedSet
                // fixes an item's place when it is inserted.
                driver.SetCurrentCourse(mOptions.mCurrentCourse);
                srtBase.Add(driver);
            }
            // Copied to an array so the page handler can resume at mDriverIndex on the next page.
            mPrint.mDrivers = srtBase.ToArray();
            mPrint.mDriverIndex = 0;

            PrintDocument pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler(PrintIndex);

            // This doesn't throw and error if printer is null or bad
            pd.PrinterSettings.PrinterName = printer;

            PrintPreviewDialog preview = new PrintPreviewDialog();
            preview.Document = pd;
            try
            {
                // Exceptions from the preview are ignored so the course restore below always runs.
                preview.ShowDialog();
            }
            catch
            {
            }

            // Restore previous driver runs that might have them deleted
            mOptions.mCurrentCourse = mPrint.mCourse;
            foreach (Driver driver in drivers)
            {
                driver.SetCurrentCourse(mOptions.mCurrentCourse);
            }

            mPrint = null;
        }

        /// <summary>
        /// Build a page of the combined indexed results
        /// </summary>
        public void PrintCombinedIndex(object sender, PrintPageEventArgs ev)
        {
            // For better readability, maybe this could be a return value instead?
            float y = 50;

            SizeF temp = ev.Graphics.MeasureString("Qwerty", mPrint.mReg);
            float lineHeight = temp.Height;

            if (mPrint.mWidths == null)
            {
                SetupIndex(ev);
            }

            string text;
            if (mPrint.mNovice)
            {
                text = "Combined Novice Results";
            }
            else
            {
                text = "Combined Indexed Results";
            }

            temp = ev.Graphics.MeasureString(text, mPrint.mLarge);
            PointF point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString(text, mPrint.mLarge, Brushes.Black, point);
            y += temp.Height;

            text = mOptions.mName;
            y = PrintIndexHeader(ev, text, point, y, lineHeight);

            int rows = 0;
            double total;
            while (mPrint.mDriverIndex < mPrint.mDrivers.Length)
            {
                Driver driver = mPrint.mDrivers[mPrint.mDriverIndex++];

                // Get data from driver
                if (mOptions.mUseRuns == Options.kUseBestRunOnly)
                {
                    total = driver.GetBestTotal(false);
                }
                else
                {
                    total = driver.GetAllTotal(false);
                }
                DriverInfo info = driver.GetDriverInfo();
                string carClass = driver.GetClass().GetName();
                CarClass indexClass = driver.GetIndexClass();
                double index = driver.GetIndex();
                if (indexClass != null)
                {
                    carClass += "/" + indexClass.GetName();
                }

                // Every other line, print the background gray
                if (1 == (rows++ % 2))
                {
                    ev.Graphics.FillRectangle(Brushes.LightGray,
                        50, y, ev.PageBounds.Width - 100, lineHeight);
                }
                if (total < 10000) // All DNF's are 10000, show them at the end
                {
                    double raw;
                    if (mOptions.mUseRuns == Options.kUseBestRunOnly)
                    {
                        // The true variant is the indexed total, the value SaveCombinedIndex
                        // writes as Index Time. The gaps and points use it while the time column
                        // shows the unindexed total.
                        raw = driver.GetBestTotal(true);
                    }
                    else
                    {
                        raw = driver.GetAllTotal(true);
                    }

                    // Some things only should happen on printable class, not if it is Novice and
                    // not printed on this page.
                    if (-1 == mPrint.mBestTime)
                    {
                        // First item sets the initial best time for the best-to calculation below
                        mPrint.mBestTime = raw;
                    }

                    if (!mPrint.mNovice || driver.IsNovice())
                    {
                        PrintIndexLine(ev.Graphics, driver, info, carClass, index, total.ToString("F3"), raw, y);
                    }
                    else if (-1 == mPrint.mBestTime) // If there are no previous novice runs
                    {
                        mPrint.mBestTime = raw;
                    }
                }
                else if (!mPrint.mNovice || driver.IsNovice())
                {
                    PrintIndexNoTime(ev.Graphics, driver, info, carClass, index, y);
                }

                y += lineHeight;
                // Here every driver in the list takes a line and a position.
                ++mPrint.mColumns;
                // Stop printing if we will go over this page with the line we just printed
                if (ev.PageBounds.Height - y < 50)
                {
                    break;
                }
            }

            ev.HasMorePages = mPrint.mDriverIndex < mPrint.mDrivers.Length;
            if (!ev.HasMorePages)
            {
                mPrint.mLastTime = -1;
                mPrint.mBestTime = -1;
                mPrint.mColumns = 1;
                mPrint.mDriverIndex = 0;
            }
        }

        /// <summary>
        /// Print out indexed results to a printer for combined courses
        /// </summary>
        public void PrintCombinedIndex(bool novice, string printer)
        {
            mPrint = new TimingShared.Print();
            mPrint.mCourse = mOptions.mCurrentCourse;
            mPrint.mNovice = novice;
            mPrint.mLastTime = -1;
            mPrint.mBestTime = -1;
            mPrint.mColumns = 1;

            SortedSet<Driver> srtBase;// Do this to preserve the non-index class ordering so we can presereve it
            if (mOptions.mUseRuns == Options.kUseBestRunOnly)
            {
                srtBase = new SortedSet<Driver>(new TotalBestTimeComparator()); // Sort drivers by best run
            }
            else
            {
                srtBase = new SortedSet<Driver>(new TotalAllTimeIndexedComparator()); // Sort drivers by best run
            }
            Driver[] drivers = GetDrivers();
            foreach (Driver driver in drivers)
            {
                // Novice filtering happens before sorting here, so in novice mode the best time
                // and points come from novices only, unlike the single-course index print.
                if (!novice || (novice && driver.IsNovice()))
                {
                    srtBase.Add(driver);
                }
            }
            mPrint.mDrivers = srtBase.ToArray();
            mPrint.mDriverIndex = 0;

            PrintDocument pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler(PrintCombinedIndex);

            // This doesn't throw and error if printer is null or bad
            pd.PrinterSettings.PrinterName = printer;

            PrintPreviewDialog preview = new PrintPreviewDialog();
            preview.Document = pd;
            try
            {
                preview.ShowDialog();
            }
            catch
            {
            }

            // Restore previous driver runs that might have them deleted
            mOptions.mCurrentCourse = mPrint.mCourse;
            foreach (Driver driver in drivers)
            {
                driver.SetCurrentCourse(mOptions.mCurrentCourse);
            }

            mPrint = null;
        }
        #endregion

        #region Season Support
        private void WriteSeasonHeader(StreamWriter file, int eventsTotal, bool ironman, bool novice)
        {
            file.Write("Pos\tName\t");
            if (novice)
            {
                file.Write("Novice\t");
            }
            file.Write("Class\tEvents Completed\t");
            for (int i = 1; i <= eventsTotal; ++i)
            {
                file.Write("Event " + i.ToString() + "\t");
            }
            file.Write("Points Total\tAverage");

            if (ironman)
            {
                file.WriteLine("\tIronman");
            }
            else
            {
                file.WriteLine();
            }
        }

        public class SeasonOrder
        {
            public SeasonOrder(string name, string carClass, SeasonResults result, int count)
            {
                this.name = name;
                this.carClass = carClass;
                this.result = result;
                this.count = count;
            }
            public string name;
            public string carClass;
            public SeasonResults result;
            public int count;
        }

        public class SeasonOrderComparator : IComparer<SeasonOrder>
        {
            public int Compare(SeasonOrder s1, SeasonOrder s2)
            {
                // Entrants with the higher points total come first (s2 minus s1).
                int diff = s2.result.total - s1.result.total;
                // Ties go to the better results that were not counted. best is sorted ascending
                // and its top count entries are the counted ones. So, when size is the length of
                // best, this starts at the highest uncounted score and walks down. With 8 events
                // and 6 counted it compares best[1], then best[0].
                for (int i = s2.result.size - s2.count - 1; 0 == diff && i >= 0; --i)
                {
                    diff = s2.result.best[i] - s1.result.best[i];
                }
                if (0 == diff)
                {
                    // The last tie-break is the name in reverse order. Entries the comparator
                    // calls equal collapse to one in a SortedSet.
                    diff = s2.name.CompareTo(s1.name);
                }

                return diff;
            }
        }

        private void SeasonOverall(StreamWriter file, int eventsNeeded, int eventsTotal, Dictionary<string, Dictionary<string, SeasonResults>> results,
            Dictionary<string, Dictionary<int, List<string>>> sorted, int min, Dictionary<string, int> ironman)
        {
            SortedSet<string> sortClass = new SortedSet<string>();
            foreach (var classIt in sorted) // Order the classes in the output file by alphabetical order
            {
                sortClass.Add(classIt.Key);
            }

            foreach (var className in sortClass)
            {
                CarClass carClass = FindCarClass(className, false, null);
                file.WriteLine(className);
                WriteSeasonHeader(file, eventsTotal, true, true);

                string car;
                int pos = 1;
                // Entrants with more counted events always rank above those with fewer, whatever
                // their points. Entrants with no counted event are not written.
                for (int dropped = eventsNeeded; dropped >= 1; --dropped)
                {
                    // Order the drivers with this many counted events by their points
                    SortedSet<SeasonOrder> ordered = new SortedSet<SeasonOrder>(new SeasonOrderComparator());
                    foreach (string name in sorted[className][dropped])
                    {
                        SeasonOrder s = new SeasonOrder(name, className, results[className][name], eventsNeeded);
                        ordered.Add(s);
                    }

                    foreach (var it in ordered)
                    {
                        string place = pos.ToString();
                        // T marks entrants who reached the number of counted events.
                        if (results[className][it.name].count >= eventsNeeded)
                        {
                            place += "T";
                        }
                        file.Write(place + "\t" + it.name + "\t");

                        if (results[className][it.name].novice)
                        {
                            file.Write("N");
                        }

                        // For indexed classes, or a class name not found in this event, the class
                        // recorded in the results is shown, which may read "multiple".
                        if (carClass == null || carClass.IsIndexed())
                        {
                            car = results[className][it.name].className;
                        }
                        else
                        {
                            car = className;
                        }

                        file.Write("\t" + car + "\t" + results[className][it.name].count.ToString() + "\t");
                        for (int i = 0; i < eventsTotal; ++i)
                        {
                            // Points at or below min are left blank. That means zero scores in
                            // index mode and none in position mode, where min is -1.
                            if (min < results[className][it.name].points[i])
                            {
                                file.Write(results[className][it.name].points[i]);
                            }
                            file.Write("\t");
                        }
                        file.Write(results[className][it.name].total.ToString() + "\t");
                        file.Write(results[className][it.name].average.ToString() + "\t");

                        if (ironman.ContainsKey(it.name))
                        {
                            // Ironman needs an entry in every event of the season, summed over all
                            // the entrant's classes. The key is removed so it is shown only once.
                            if (eventsTotal == ironman[it.name])
                            {
                                file.Write("yes");
                            }
                            ironman.Remove(it.name);
                        }

                        file.WriteLine();
                        ++pos;
                    }
                }
                file.WriteLine();
            }
        }

        private void SeasonIndex(StreamWriter file, int eventsNeeded, int eventsTotal, Dictionary<string, Dictionary<string, SeasonResults>> results,
            Dictionary<string, Dictionary<int, List<string>>> sorted, bool novice, int min)
        {
            // The rows have no novice column, the novice list included.
            WriteSeasonHeader(file, eventsTotal, false, false);

            // This assumes indexed drivers also already have classes
            Dictionary<int, SortedSet<SeasonOrder>> ordered = new Dictionary<int, SortedSet<SeasonOrder>>();
            int pos;
            // One ordered set per number of counted events. Entrants with no counted event have no
            // set and are left out below.
            for (int dropped = eventsNeeded; dropped >= 1; --dropped)
            {
                ordered[dropped] = new SortedSet<SeasonOrder>(new SeasonOrderComparator());
            }

            foreach (var classIt in sorted)
            {
                pos = 1;
                for (int dropped = eventsNeeded; dropped >= 1; --dropped)
                {
                    // We are intentionally throwing away class below to present
                    // a 'class-neutral' index overall result
                    foreach (var pointIt in classIt.Value)
                    {
                        foreach (string car in pointIt.Value)
                        {
                            string[] parts = car.Split('~'); // Name, Class
                            // The class key is kept only to find the entry in results again; all
                            // classes rank together.
                            SeasonOrder s = new SeasonOrder(parts[0], classIt.Key, results[classIt.Key][car], eventsNeeded);
                            if (ordered.ContainsKey(pointIt.Key))
                            {
                                ordered[pointIt.Key].Add(s);
                            }
                        }
                    }
                }
            }

            pos = 1;
            for (int dropped = eventsNeeded; dropped >= 1; --dropped)
            {
                foreach (var it in ordered[dropped])
                {
                    string name = it.name;
                    string carClass = it.carClass;

                    // In novice mode only novices are written, and positions are numbered over the
                    // written rows.
                    if (!novice || results[carClass][name].novice)
                    {
                        file.Write(pos.ToString() + "\t" + name + "\t" + results[carClass][name].className + "\t" + results[carClass][name].count.ToString() + "\t");
                        for (int i = 0; i < eventsTotal; ++i)
                        {
                            if (min < results[carClass][name].points[i])
                            {
                                file.Write(results[carClass][name].points[i].ToString());
                            }
                            file.Write("\t");
                        }
                        file.Write(results[carClass][name].total.ToString() + "\t");
                        file.WriteLine(results[carClass][name].average.ToString());
                        ++pos;
                    }
                }
            }
        }

        private void DriverResult(Dictionary<string, Dictionary<string, SeasonResults>> results,
            string carClass, Driver driver, DriverInfo info, int points, string className, int num, int eventCount)
        {
            // Results are keyed by class, then by full name, or by the car number when the name is
            // empty.
            if (!results.ContainsKey(carClass))
            {
                results.Add(carClass, new Dictionary<string, SeasonResults>());
            }
            Dictionary<string, SeasonResults> classResults = results[carClass];
            string name = info.GetFullName();
            if (0 == name.Length)
            {
                name = driver.GetNumber(); // Unique id for car
            }
            if (!classResults.ContainsKey(name))
            {
                classResults.Add(name, new SeasonResults(eventCount));
            }
            SeasonResults value = classResults[name];
            // num is the 1-based season event number, so event 1 fills slot 0. best starts as a
            // copy of the points and is sorted later.
            value.points[num - 1] = points;
            value.best[num - 1] = points;
            ++value.count;
            // The novice flag follows the most recently processed event.
            value.novice = driver.IsNovice();
            if (value.className.Length > 0)
            {
                if (value.className != className)
                {
                    // Different class labels across the season collapse. "A/X" followed by "A/Y"
                    // gives "A/multiple" when the old label starts with this class; otherwise the
                    // label becomes "multiple".
                    if (value.className.StartsWith(carClass))
                    {
                        value.className = carClass + "/multiple";
                    }
                    else
                    {
                        value.className = "multiple";
                    }
                }
            }
            else
            {
                value.className = className;
            }
        }

        // Move final results to the indexed class that applies to them,
        // due to mid-event mid-season changes, this may not be div+index
        private void MergeResults(Dictionary<string, Dictionary<string, SeasonResults>> results,
            string oldName, string className, string fullName)
        {
            if (!results.ContainsKey(className))
            {
                results.Add(className, new Dictionary<string, SeasonResults>());
            }
            Dictionary<string, SeasonResults> original = results[oldName];
            // Dictionary.Add throws if the name is already under the target class, so each entrant
            // may be moved only once. The caller records the move in names.
            results[className].Add(fullName, original[fullName]);
            original.Remove(fullName);
        }

        private void GetSeasonResultUseIndex(Dictionary<string, Dictionary<string, SeasonResults>> results,
            Dictionary<string, Dictionary<string, SeasonResults>> resultsMultiple,
            Dictionary<string, string> names,
            List<TimingShared.Options> events, int eventCount, TimingShared.Season season)
        {
            // Loop through all the events of the season and add the points from each event
            // with the appropriate base, after sorting for points to resolve ties
            foreach (var eventOptions in events)
            {
                // SetEvent loads each event in turn, replacing mOptions and the drivers;
                // SeasonPoints restores the original event afterwards.
                mWindow.SetEvent(eventOptions);

                // Ugly, we have to load both courses, effectively, so we can get combined results
                if (mOptions.mCourseCount > 1)
                {
                    if (mOptions.mCurrentCourse == mOptions.mCourse1ID)
                    {
                        SetCourse(mOptions.mCourse2ID);
                    }
                    else
                    {
                        SetCourse(mOptions.mCourse1ID);
                    }
                }

                IComparer<Driver> comparator;
                if (eventOptions.mUseRuns == Options.kUseAllRuns)
                {
                    comparator = new TotalAllTimeComparator();
                }
                else
                {
                    comparator = new TotalBestTimeComparator();
                }

                int num = eventOptions.mSeasonEvent;
                SortedSet<Driver> srtBase = new SortedSet<Driver>(comparator);
                foreach (Driver driver in GetDrivers())
                {
                    srtBase.Add(driver);
                }

                // Latched on the first finisher: points are this winner's indexed total over the
                // driver's own, times mPoints, rounded. A winner at 60.000, this driver at 75.000
                // and mPoints 1000 give 800; the winner always gets mPoints.
                double scale = -1;
                foreach (Driver driver in srtBase)
                {
                    // Entries that finished, don't count DNF's either
                    if (driver.GetBestTotal(false) < 10000)
                    {
                        DriverInfo info = driver.GetDriverInfo();
                        string fullName = info.GetFullName();
                        string rawclass = driver.GetClass().GetName();
                        string carClass = rawclass;
                        string carClassFull = rawclass;
                        CarClass indexClass = driver.GetIndexClass();
                        if (indexClass != null)
                        {
                            carClassFull += "/" + indexClass.GetName();
                        }

                        // Get the base index value
                        double orig = driver.GetBestTotal(true);

                        // Latch it on the very first entry so we can show a thing for the winner
                        if (scale == -1)
                        {
                            scale = orig;
                        }

                        // Points are based on the first place index time
                        int points = (int)Math.Round((scale / orig * mOptions.mPoints));

                        // Fill in results for indexed and non-indexed entries
                        if (resultsMultiple != null)
                        {
                            string className = carClassFull; // Track Div+Index

                            // names maps a person to the raw class they were first seen in. When a
                            // later event has them in another raw class, their entry moves to
                            // "Multiple" once and stays there.
                            if (names.ContainsKey(fullName))
                            {
                                string name = names[fullName];

                                // Look up to see if this driver already has results filed for a different class
                                if (name != rawclass)
                                {
                                    // If we aren't on Multiple yet, bump entry over
                                    className = "Multiple";
                                    if ("Multiple" != name)
                                    {
                                        MergeResults(resultsMultiple, name, className, fullName);
                                        names[fullName] = className;

                                        // Adjust new result for new class
                                        name = className;
                                    }
                                }
                                carClass = name;
                            }
                            else if (fullName.Length > 0)
                            {
                                // Entrants with an empty name are not tracked across classes.
                                names.Add(fullName, rawclass);
                            }

                            DriverResult(resultsMultiple, carClass, driver, info, points, className, num, eventCount);
                        }

                        // The raw results are always filled, keyed by raw class and labelled with
                        // the full class.
                        DriverResult(results, rawclass, driver, info, points, carClassFull, num, eventCount);
                    }
                }
            }
        }

        public override bool SetCourse(int course)
        {
            bool changed = base.SetCourse(course);

            // Overide it was read-only if this ends up to be the main index course
            mWindow.SetReadOnly(mOptions);

            return changed;
        }

        private void GetSeasonResultUsePoints(Dictionary<string, Dictionary<string, SeasonResults>> results,
            Dictionary<string, Dictionary<string, SeasonResults>> resultsMultiple,
            Dictionary<string, string> names,
            List<TimingShared.Options> events, int eventCount, TimingShared.Season season)
        {
            // Loop through all the events of the season and award points by class position
            List<int> scale = season.GetPoints();
            // Points come from the season's table by place within the driver's class. Place 1 gets
            // scale[0]; places past the end of the table get 0.
            foreach (var eventOptions in events)
            {
                mWindow.SetEvent(eventOptions);

                // Ugly, we have to load both courses, effectively, so we can get combined results
                if (mOptions.mCourseCount > 1)
                {
                    if (mOptions.mCurrentCourse == mOptions.mCourse1ID)
                    {
                        SetCourse(mOptions.mCourse2ID);
                    }
                    else
                    {
                        SetCourse(mOptions.mCourse1ID);
                    }
                }

                IComparer<Driver> comparator;
                if (eventOptions.mUseRuns == Options.kUseAllRuns)
                {
                    comparator = new TotalAllTimeComparator();
                }
                else
                {
                    comparator = new TotalBestTimeComparator();
                }

                int num = eventOptions.mSeasonEvent;
                Dictionary<string, SortedSet<Driver>> srtCarClass = new Dictionary<string, SortedSet<Driver>>();// sorted drivers and cars
                foreach (Driver driver in GetDrivers())
                {
                    // Only drivers with at least one run are placed.
                    if (driver.MadeAnyRuns())
                    {
                        CarClass carClass = driver.GetClass();
                        if (!srtCarClass.ContainsKey(carClass.GetName()))
                        {
                            srtCarClass[carClass.GetName()] = new SortedSet<Driver>(comparator);
                        }
                        srtCarClass[carClass.GetName()].Add(driver);
                    }
                }

                // Go through each class independently and award points based on the class
                foreach (var carClass in srtCarClass)
                {
                    int pos = 0;

                    foreach (Driver driver in carClass.Value)
                    {
                        int points = 0;
                        if (pos < scale.Count)
                        {
                            points = scale[pos];
                        }

                        DriverInfo info = driver.GetDriverInfo();
                        string rawclass = driver.GetClass().GetName();
                        string carClassFull = rawclass;
                        CarClass indexClass = driver.GetIndexClass();
                        if (indexClass != null)
                        {
                            carClassFull += "/" + indexClass.GetName();
                        }

                        DriverResult(results, rawclass, driver, info, points, carClassFull, num, eventCount);

                        ++pos;
                    }
                } // For each class
            } // For each event
        }

        private void DoSeasonSort(Dictionary<string, Dictionary<string, SeasonResults>> results, Dictionary<string,
            Dictionary<int, List<string>>> sorted, TimingShared.Season season, int eventCount, int min, Dictionary<string, int> ironman)
        {
            foreach (var classIt in results)
            {
                // Sort by event points for valid dropped finishes
                Dictionary<int, List<string>> map = new Dictionary<int, List<string>>();
                // Buckets run from 0 up to the season's counted events. num never exceeds that,
                // since at most eventCount - offset results are summed.
                for (int i = 0; i <= season.GetCount(); ++i)
                {
                    map.Add(i, new List<string>());
                }
                sorted.Add(classIt.Key, map);
                foreach (var it in classIt.Value)
                {
                    // Sorted in place, so points keeps the per-event order while best is ranked
                    // ascending.
                    Array.Sort(it.Value.best);
                    it.Value.total = 0;

                    // This clever bit allows us to have more events than counted.
                    // It works for complete seasons (where
                    // count==size) and for ongoing seasons (where count<size).
                    int offset = eventCount - season.GetCount();
                    if (offset < 0)
                    {
                        offset = 0;
                    }

                    int num = 0;
                    // Sums the best results from the top down. With 8 events and 6 counted, offset
                    // is 2 and best[7] down to best[2] are summed. While fewer events than that
                    // have run, offset is 0 and all are summed.
                    for (int i = eventCount - 1; i >= offset; --i)
                    {
                        // Sorted ascending, so once one score is at or below min, all lower ones
                        // are left out too.
                        if (min >= it.Value.best[i])
                        {
                            break; // Any points under the threshhold don't count
                        }
                        it.Value.total += it.Value.best[i];
                        ++num;
                    }
                    // Average over the counted events, rounded half up: 191 over 2 counted gives
                    // 96.
                    it.Value.average = (int)(it.Value.total / (0.0 + num) + 0.5);
                    map[num].Add(it.Key);

                    if (ironman != null)
                    {
                        // Track how many events each entrant competed in
                        if (!ironman.ContainsKey(it.Key))
                        {
                            ironman[it.Key] = 0;
                        }
                        // Keyed by name only, so an entrant's events add up across all their
                        // classes.
                        ironman[it.Key] += it.Value.count;
                    }
                }
            }
        }

        public void SeasonPoints(StreamWriter overall, StreamWriter index, StreamWriter novice, TimingShared.Season season)
        {
            // For each driver+car in this event, build up the result set
            List<TimingShared.Options> events = season.GetEvents();
            int eventCount = season.GetEventCount();
            TimingShared.Options saved = mOptions;

            Dictionary<string, Dictionary<string, SeasonResults>> rawResults = new Dictionary<string, Dictionary<string, SeasonResults>>();
            Dictionary<string, Dictionary<string, SeasonResults>> indexedResults = null;

            // We will need to already know the sort order so we can discard extra results
            Dictionary<string, Dictionary<int, List<string>>> rawSorted = new Dictionary<string, Dictionary<int, List<string>>>();
            Dictionary<string, Dictionary<int, List<string>>> indexSorted = null;

            // We put a data block here to store how many events a person has competed in
            Dictionary<string, int> ironman = new Dictionary<string, int>();

            // The window is hidden while each season event is loaded into it, and shown again at
            // the end.
            mWindow.Visible = false;

            int min;
            Dictionary<string, string> names = new Dictionary<string, string>(); // Name => Class
            if (season.GetMultiple())
            {
                indexedResults = new Dictionary<string, Dictionary<string, SeasonResults>>();
                indexSorted = new Dictionary<string, Dictionary<int, List<string>>>();
            }

            if (season.GetUseIndex())
            {
                GetSeasonResultUseIndex(rawResults, indexedResults, names, events, eventCount, season);
                // In index mode any finisher scores above 0, so min 0 leaves out missing events.
                // Position mode uses -1, so a 0-point placing still counts as an event.
                min = 0;
            }
            else
            {
                GetSeasonResultUsePoints(rawResults, indexedResults, names, events, eventCount, season);
                min = -1;
            }

            DoSeasonSort(rawResults, rawSorted, season, eventCount, min, ironman);
            if (indexedResults != null)
            {
                DoSeasonSort(indexedResults, indexSorted, season, eventCount, min, null);
            }

            if (overall != null)
            {
                SeasonOverall(overall, season.GetCount(), eventCount, rawResults, rawSorted, min, ironman);
                // Each writer passed in is closed here.
                overall.Close();
            }

            if (index != null)
            {
                if (indexedResults != null)
                {
                    // The index and novice files use the multiple-class results when the season
                    // tracks them.
                    SeasonIndex(index, season.GetCount(), eventCount, indexedResults, indexSorted, false, min);
                }
                else
                {
                    SeasonIndex(index, season.GetCount(), eventCount, rawResults, rawSorted, false, min);
                }
                index.Close();
            }

            if (novice != null)
            {
                if (indexedResults != null)
                {
                    SeasonIndex(novice, season.GetCount(), eventCount, indexedResults, indexSorted, true, min);
                }
                else
                {
                    SeasonIndex(novice, season.GetCount(), eventCount, rawResults, rawSorted, true, min);
                }
                novice.Close();
            }

            // Puts back the event that was open before the season run.
            mWindow.SetEvent(saved);
            mWindow.Visible = true;
        }

        public bool SetEventSeason(int eventID, int seasonID, int order = 0)
        {
            return mSQLUpdate.SetEventSeason(eventID, seasonID, order);
        }

        public bool UpdateSeason(TimingShared.Season season)
        {
            return mSQLUpdate.UpdateSeason(season);
        }

        public bool DeleteSeason(TimingShared.Season season)
        {
            return mSQLUpdate.DeleteSeason(season);
        }

        public bool AddSeason(TimingShared.Season season)
        {
            // The insert writes the season row only; its points go in through UpdateSeason.
            return mSQLUpdate.AddSeason(season) && mSQLUpdate.UpdateSeason(season);
        }

        /// <summary>
        /// Print 'Combined Indexed'/'Combined Novice' results for this event to file
        /// </summary>
        public void SaveCombinedIndex(StreamWriter stream, bool novice)
        {
            if (novice)
            {
                stream.WriteLine("Combined Novice Results");
            }
            else
            {
                stream.WriteLine("Combined Indexed Results");
            }
            stream.WriteLine(mOptions.mName);
            stream.WriteLine("Pos\tName\tClass\tNumber\tTime\tIndex\tIndex Time\tBehind\tFrom First\tPoints\n");

            SortedSet<Driver> sortIndex = new SortedSet<Driver>(new TotalBestTimeComparator()); // Order using raw results
            foreach (Driver driver in GetDrivers())
            {
                sortIndex.Add(driver);
            }

            int outputIndex = 1;
            double firstIndex = -1;
            double lastIndex = -1;
            foreach (Driver driver in sortIndex)
            {
                double rawTime = driver.GetBestTotal(false);
                DriverInfo info = driver.GetDriverInfo();
                string carClass = driver.GetClass().GetName();
                CarClass indexClass = driver.GetIndexClass();
                double index = driver.GetIndex();
                if (indexClass != null)
                {
                    carClass += "/" + indexClass.GetName();
                }

                if (rawTime < 10000)
                {
                    double time = driver.GetBestTotal(true);
                    if (!novice || driver.IsNovice())
                    {
                        stream.Write(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                            + "\t" + rawTime.ToString("F3") + "\t" + index.ToString("F3")
                            + "\t" + time.ToString("F3") + "\t");
                        if (-1 != lastIndex)
                        {
                            double behind = lastIndex - time;
                            stream.Write(behind.ToString("F3") + "\t");
                        }
                        else
                        {
                            stream.Write("-\t");
                        }
                        if (-1 != firstIndex)
                        {
                            double behindFirst = firstIndex - time;
                            stream.Write(behindFirst.ToString("F3") + "\t");
                        }
                        else
                        {
                            stream.Write("-\t");
                            firstIndex = time;
                        }
                        int points = (int)Math.Round((firstIndex / time * mOptions.mPoints));
                        stream.WriteLine(points.ToString());
                        lastIndex = time;
                    }
                    else if (-1 == firstIndex) // If there are no previous novice runs
                    {
                        firstIndex = time;
                    }
                }
                else if (!novice || driver.IsNovice())
                {
                    stream.WriteLine(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                        + "\tNo Time\t" + index.ToString("F3") + "\tNo Time\t-\t-\t0");
                }

                ++outputIndex;
            }
        }
        #endregion

        #region Raw Results
        /// <summary>
        /// Build the layout data for the custom raw print output
        /// </summary>
        private void SetupRaw(PrintPageEventArgs ev)
        {
            // For index and raw results, we put everything on one line of the report.
            mPrint.mWidths = new float[TimingShared.Print.kWidthCount];

            // First position width
            float width = 0;
            SizeF temp;
            temp = ev.Graphics.MeasureString("999 ", mPrint.mReg);
            mPrint.mWidths[TimingShared.Print.kWidthPos] = temp.Width;
            width += mPrint.mWidths[TimingShared.Print.kWidthPos];

            // Class width
            mPrint.mWidths[TimingShared.Print.kWidthClass] = GetClassSize(ev.Graphics, mPrint.mReg);
            width += mPrint.mWidths[TimingShared.Print.kWidthClass];

            // Number width
            temp = ev.Graphics.MeasureString("Number", mPrint.mReg);
            mPrint.mWidths[TimingShared.Print.kWidthNum] = temp.Width;
            width += mPrint.mWidths[TimingShared.Print.kWidthNum];

            // Time width,
            temp = ev.Graphics.MeasureString("Index Time", mPrint.mBold);
            mPrint.mWidths[TimingShared.Print.kWidthTime] = temp.Width;
            // Raw prints have a single time column.
            width += mPrint.mWidths[TimingShared.Print.kWidthTime];

            // Behinds
            temp = ev.Graphics.MeasureString("From First", mPrint.mBold);
            mPrint.mWidths[TimingShared.Print.kWidthBehind] = temp.Width;
            width += mPrint.mWidths[TimingShared.Print.kWidthBehind] * 2;

            // Calculate whats left over for the Name
            // Actually, this 100 is the total left+right margin
            float name = ev.PageBounds.Width - 100 - width;
            mPrint.mWidths[TimingShared.Print.kWidthName] = name;

            mPrint.mPen = new Pen(Brushes.Black, 1);
        }

        /// <summary>
        /// Return the height of the line we printed out the header with
        /// </summary>
        private float PrintRawHeader(PrintPageEventArgs ev, string text, PointF point, float y, float lineHeight)
        {
            SizeF temp = ev.Graphics.MeasureString(text, mPrint.mFont);
            point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString(text, mPrint.mFont, Brushes.Black, point);
            y += temp.Height;
            ev.Graphics.DrawLine(mPrint.mPen, 50, y, ev.PageBounds.Right - 50, y);
            y += 25; // Unsure of the correct padding for this output

            // Print header line
            float x = 50;
            ev.Graphics.DrawString("Pos", mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthPos];
            ev.Graphics.DrawString("Name", mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthName];

            ev.Graphics.DrawString("Class", mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthClass];

            temp = ev.Graphics.MeasureString("Num", mPrint.mReg);
            ev.Graphics.DrawString("Num", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthNum] - temp.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthNum];

            temp = ev.Graphics.MeasureString("Time", mPrint.mReg);
            ev.Graphics.DrawString("Time", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - temp.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime];

            temp = ev.Graphics.MeasureString("Behind", mPrint.mReg);
            ev.Graphics.DrawString("Behind", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - temp.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthBehind];

            temp = ev.Graphics.MeasureString("From First", mPrint.mReg);
            ev.Graphics.DrawString("From First", mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - temp.Width, y);

            y += lineHeight;// Unsure of the correct padding for this output

            return y;
        }

        /// <summary>
        /// Print out a single line of raw time output
        /// </summary>
        private void PrintRawLine(Graphics graphics, Driver driver, DriverInfo info, string carClass,
            double time, float y)
        {
            string temp = mPrint.mColumns.ToString();
            SizeF width = graphics.MeasureString(temp, mPrint.mReg);
            float x = 50;

            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthPos] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthPos];

            temp = Truncate(graphics, mPrint.mReg, info.GetFullName(), mPrint.mWidths[TimingShared.Print.kWidthName]);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthName];

            graphics.DrawString(carClass, mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthClass];

            temp = driver.GetNumber();
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthNum] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthNum];

            temp = time.ToString("F3");
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime];

            if (-1 != mPrint.mLastTime)
            {
                // Here Behind is this time minus the previous one, positive down the list, unlike
                // the file outputs.
                double behind = time - mPrint.mLastTime;
                temp = behind.ToString("F3");
            }
            else
            {
                temp = "-";
            }
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthBehind];

            if (-1 != mPrint.mBestTime)
            {
                temp = (time - mPrint.mBestTime).ToString("F3");
            }
            else
            {
                temp = "-";
                // The first timed line sets the best time and shows a dash.
                mPrint.mBestTime = time;
            }
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - width.Width, y);

            mPrint.mLastTime = time;
        }

        /// <summary>
        /// Print out a single line of raw output for a driver without a time
        /// </summary>
        private void PrintRawNoTime(Graphics graphics, Driver driver, DriverInfo info, string carClass, float y)
        {
            string temp = mPrint.mColumns.ToString();
            SizeF width = graphics.MeasureString(temp, mPrint.mReg);
            float x = 50;

            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthPos] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthPos];

            temp = Truncate(graphics, mPrint.mReg, info.GetFullName(), mPrint.mWidths[TimingShared.Print.kWidthName]);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthName];

            graphics.DrawString(carClass, mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthClass];

            temp = driver.GetNumber();
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthNum] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthNum];

            temp = "No Time";
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime];

            temp = "-";
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - width.Width, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthBehind];

            temp = "-";
            width = graphics.MeasureString(temp, mPrint.mReg);
            graphics.DrawString(temp, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthBehind] - width.Width, y);
        }

        /// <summary>
        /// Build a page of raw results for a single course
        /// </summary>
        public void PrintCourseRaw(object sender, PrintPageEventArgs ev)
        {
            // For better readability, maybe this could be a return value instead?
            float y = 50;

            SizeF temp = ev.Graphics.MeasureString("Qwerty", mPrint.mReg);
            float lineHeight = temp.Height;

            if (mPrint.mWidths == null)
            {
                SetupRaw(ev);
            }

            string text = "Raw Times";

            temp = ev.Graphics.MeasureString(text, mPrint.mLarge);
            PointF point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString(text, mPrint.mLarge, Brushes.Black, point);
            y += temp.Height;

            text = mOptions.mName;
            if (mOptions.mCourseCount > 1)
            {
                string courseName;
                if (mOptions.mCurrentCourse == mOptions.mCourse1ID)
                {
                    courseName = mOptions.mCourse1Name;
                }
                else
                {
                    courseName = mOptions.mCourse2Name;
                }
                text += " - " + courseName;
            }
            y = PrintRawHeader(ev, text, point, y, lineHeight);

            Run best;
            int rows = 0;
            while (mPrint.mDriverIndex < mPrint.mDrivers.Length)
            {
                Driver driver = mPrint.mDrivers[mPrint.mDriverIndex++];

                // Get data from driver
                best = driver.GetBest(mOptions.mCurrentCourse);
                DriverInfo info = driver.GetDriverInfo();
                string carClass = driver.GetClass().GetName();
                CarClass indexClass = driver.GetIndexClass();
                if (indexClass != null && indexClass.GetName().Length > 0)
                {
                    carClass += "/" + indexClass.GetName();
                }

                // Every other line, print the background gray
                if (1 == (rows++ % 2))
                {
                    ev.Graphics.FillRectangle(Brushes.LightGray,
                        50, y, ev.PageBounds.Width - 100, lineHeight);
                }
                // A DNF best is printed as no time.
                if (null != best && !best.GetDNF())
                {
                    PrintRawLine(ev.Graphics, driver, info, carClass, best.GetTime(true, false), y);
                }
                else
                {
                    PrintRawNoTime(ev.Graphics, driver, info, carClass, y);
                }

                y += lineHeight;
                ++mPrint.mColumns;
                // Stop printing if we will go over this page with the line we just printed
                if (ev.PageBounds.Height - y < 50)
                {
                    break;
                }
            }

            ev.HasMorePages = mPrint.mDriverIndex < mPrint.mDrivers.Length;
            if (!ev.HasMorePages)
            {
                mPrint.mLastTime = -1;
                mPrint.mBestTime = -1;
                mPrint.mColumns = 1;
                mPrint.mDriverIndex = 0;
            }
        }

        /// <summary>
        /// Print out raw results to a printer for a single course
        /// </summary>
        public void PrintCourseRaw(int course, string printer)
        {
            mPrint = new TimingShared.Print();
            mPrint.mCourse = mOptions.mCurrentCourse;
            mOptions.mCurrentCourse = course;
            mPrint.mLastTime = -1;
            mPrint.mBestTime = -1;
            mPrint.mColumns = 1;

            // Do this to preserve the non-index class ordering so we can presereve it
            SortedSet<Driver> srtBase = new SortedSet<Driver>(new RawComparator());

            // Sort drivers by best run
            Driver[] drivers = GetDrivers();
            foreach (Driver driver in drivers)
            {
                // Each driver is switched to the course before insertion, since the sort place is
                // fixed then.
                driver.SetCurrentCourse(mOptions.mCurrentCourse);
                srtBase.Add(driver);
            }
            mPrint.mDrivers = srtBase.ToArray();
            mPrint.mDriverIndex = 0;

            PrintDocument pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler(PrintCourseRaw);

            // This doesn't throw and error if printer is null or bad
            pd.PrinterSettings.PrinterName = printer;

            PrintPreviewDialog preview = new PrintPreviewDialog();
            preview.Document = pd;
            try
            {
                preview.ShowDialog();
            }
            catch
            {
            }

            // Restore previous driver runs that might have them deleted
            mOptions.mCurrentCourse = mPrint.mCourse;
            foreach (Driver driver in drivers)
            {
                driver.SetCurrentCourse(mOptions.mCurrentCourse);
            }

            mPrint = null;
        }

        /// <summary>
        /// Build a page of combined raw results
        /// </summary>
        public void PrintCombinedRaw(object sender, PrintPageEventArgs ev)
        {
            // For better readability, maybe this could be a return value instead?
            float y = 50;

            SizeF temp = ev.Graphics.MeasureString("Qwerty", mPrint.mReg);
            float lineHeight = temp.Height;

            if (mPrint.mWidths == null)
            {
                SetupRaw(ev);
            }

            string text = "Combined Raw Times";

            temp = ev.Graphics.MeasureString(text, mPrint.mLarge);
            PointF point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString(text, mPrint.mLarge, Brushes.Black, point);
            y += temp.Height;

            text = mOptions.mName;
            y = PrintRawHeader(ev, text, point, y, lineHeight);

            int rows = 0;
            double time;
            while (mPrint.mDriverIndex < mPrint.mDrivers.Length)
            {
                Driver driver = mPrint.mDrivers[mPrint.mDriverIndex++];

                // Get data from driver
                if (mOptions.mUseRuns == Options.kUseAllRuns)
                {
                    time = driver.GetAllTotal(false);
                }
                else
                {
                    time = driver.GetBestTotal(false);
                }
                DriverInfo info = driver.GetDriverInfo();
                string carClass = driver.GetClass().GetName();
                CarClass indexClass = driver.GetIndexClass();
                if (indexClass != null && indexClass.GetName().Length > 0)
                {
                    carClass += "/" + indexClass.GetName();
                }

                // Every other line, print the background gray
                if (1 == (rows++ % 2))
                {
                    ev.Graphics.FillRectangle(Brushes.LightGray,
                        50, y, ev.PageBounds.Width - 100, lineHeight);
                }
                if (time < 10000)
                {
                    PrintRawLine(ev.Graphics, driver, info, carClass, time, y);
                }
                else
                {
                    PrintRawNoTime(ev.Graphics, driver, info, carClass, y);
                }

                y += lineHeight;
                ++mPrint.mColumns;
                // Stop printing if we will go over this page with the line we just printed
                if (ev.PageBounds.Height - y < 50)
                {
                    break;
                }
            }

            ev.HasMorePages = mPrint.mDriverIndex < mPrint.mDrivers.Length;
            if (!ev.HasMorePages)
            {
                mPrint.mLastTime = -1;
                mPrint.mBestTime = -1;
                mPrint.mColumns = 1;
                mPrint.mDriverIndex = 0;
            }
        }

        /// <summary>
        /// Print out raw results to a printer for combined courses
        /// </summary>
        public void PrintCombinedRaw(string printer)
        {
            mPrint = new TimingShared.Print();
            mPrint.mLastTime = -1;
            mPrint.mBestTime = -1;
            mPrint.mColumns = 1;

            // Do this to preserve the non-index class ordering so we can presereve it
            IComparer<Driver> comparator;
            // The current course is not changed here, so nothing needs restoring afterwards.
            if (mOptions.mUseRuns == Options.kUseAllRuns)
            {
                comparator = new TotalAllTimeComparator();
            }
            else
            {
                comparator = new TotalRawTimeComparator();
            }
            SortedSet<Driver> srtBase = new SortedSet<Driver>(comparator);

            // Sort drivers by best run
            foreach (Driver driver in GetDrivers())
            {
                srtBase.Add(driver);
            }
            mPrint.mDrivers = srtBase.ToArray();
            mPrint.mDriverIndex = 0;

            PrintDocument pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler(PrintCombinedRaw);

            // This doesn't throw and error if printer is null or bad
            pd.PrinterSettings.PrinterName = printer;

            PrintPreviewDialog preview = new PrintPreviewDialog();
            preview.Document = pd;
            try
            {
                preview.ShowDialog();
            }
            catch
            {
            }

            mPrint = null;
        }

        /// <summary>
        /// Print 'Combined Raw Times' for this event to file
        /// </summary>
        public void SaveCombinedRaw(StreamWriter stream)
        {
            stream.WriteLine("Combined Raw Time Results");
            stream.WriteLine(mOptions.mName);
            stream.WriteLine("Pos\tName\tClass\tNumber\tTime\tBehind\tFrom First\n");

            SortedSet<Driver> sortIndex = new SortedSet<Driver>(new TotalRawTimeComparator()); // Order by raw time
            foreach (Driver driver in GetDrivers())
            {
                sortIndex.Add(driver);
            }

            int outputIndex = 1;
            double firstRaw = -1;
            double lastRaw = -1;
            foreach (Driver driver in sortIndex)
            {
                double rawTime = driver.GetBestTotal(false);
                DriverInfo info = driver.GetDriverInfo();
                string carClass = driver.GetClass().GetName();
                CarClass indexClass = driver.GetIndexClass();
                double index = driver.GetIndex();
                if (indexClass != null)
                {
                    carClass += "/" + indexClass.GetName();
                }

                if (rawTime < 10000)
                {
                    stream.Write(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                        + "\t" + rawTime.ToString("F3") + "\t");
                    if (-1 != lastRaw)
                    {
                        double behind = lastRaw - rawTime;
                        stream.Write(behind.ToString("F3") + "\t");
                    }
                    else
                    {
                        stream.Write("-\t");
                    }
                    if (-1 != firstRaw)
                    {
                        double behindFirst = firstRaw - rawTime;
                        stream.WriteLine(behindFirst.ToString("F3"));
                    }
                    else
                    {
                        stream.WriteLine("-");
                        firstRaw = rawTime;
                    }
                    lastRaw = rawTime;
                }
                else
                {
                    stream.WriteLine(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                        + "\tNo Time\t-\t-");
                }

                ++outputIndex;
            }
        }

        /// <summary>
        /// Output raw results to a file for importing into excel
        /// </summary>
        public void SaveRaw(StreamWriter stream, int course)
        {
            int save = mOptions.mCurrentCourse;
            mOptions.mCurrentCourse = course;

            stream.WriteLine("Raw Times");
            if (mOptions.mCourseCount > 1)
            {
                string courseName;
                if (course == mOptions.mCourse1ID)
                {
                    courseName = mOptions.mCourse1Name;
                }
                else
                {
                    courseName = mOptions.mCourse2Name;
                }
                stream.WriteLine(mOptions.mName + " - " + courseName);
            }
            else
            {
                stream.WriteLine(mOptions.mName);
            }
            stream.WriteLine("Pos\tName\tClass\tNumber\tTime\tBehind\tFrom First\n");

            SortedSet<Driver> sortIndex = new SortedSet<Driver>(new RawComparator());
            foreach (Driver driver in GetDrivers())
            {
                driver.SetCurrentCourse(course);
                sortIndex.Add(driver);
            }

            int outputIndex = 1;
            double firstRaw = -1;
            double lastRaw = -1;
            foreach (Driver driver in sortIndex)
            {
                Run best = driver.GetBest(course);
                DriverInfo info = driver.GetDriverInfo();
                string carClass = driver.GetClass().GetName();
                CarClass indexClass = driver.GetIndexClass();
                if (indexClass != null)
                {
                    carClass += "/" + indexClass.GetName();
                }

                if (best != null && !best.GetDNF())
                {
                    double time = best.GetTime(true, false);
                    stream.Write(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                        + "\t" + best.GetTimeStr(false) + "\t");
                    if (-1 != lastRaw)
                    {
                        double behind = lastRaw - time;
                        stream.Write(behind.ToString("F3") + "\t");
                    }
                    else
                    {
                        stream.Write("-\t");
                    }
                    if (-1 != firstRaw)
                    {
                        double behindFirst = firstRaw - time;
                        stream.WriteLine(behindFirst.ToString("F3"));
                    }
                    else
                    {
                        stream.WriteLine("-");
                        firstRaw = time;
                    }
                    lastRaw = time;
                }
                else
                {
                    stream.WriteLine(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                        + "\tNo Time\t-\t-");
                }

                ++outputIndex;
            }

            // Restore the previous course
            mOptions.mCurrentCourse = save;
            foreach (Driver driver in GetDrivers())
            {
                driver.SetCurrentCourse(save);
            }
        }
        #endregion

        #region Penalties

        /// <summary>
        /// Print penalty information to a file
        /// </summary>
        public void SavePenalties(StreamWriter stream, int course)
        {
            // Penalties are stored on the run, so we only need to order, not change
            // the time data for driver x courses, so this is much easier than SaveCourse

            stream.WriteLine("Penalty Results");
            stream.Write(mOptions.mName);
            if (mOptions.mCourseCount > 1)
            {
                // A negative course gets the combined label and is passed as is to the comparators
                // and GetRuns.
                if (course < 0)
                {
                    stream.Write(" - Combined");
                }
                else if (course == mOptions.mCourse1ID)
                {
                    stream.Write(" - " + mOptions.mCourse1Name);
                }
                else
                {
                    stream.Write(" - " + mOptions.mCourse2Name);
                }
            }
            stream.WriteLine();
            stream.WriteLine();

            // Output drivers sorted by cones
            if (mOptions.mUseGate)
            {
                stream.WriteLine("Cones");
                stream.WriteLine();
            }
            stream.WriteLine("Pos\tName\tClass\tNumber\tCones");

            SortedSet<Driver> sortPenalties = new SortedSet<Driver>(new ConeComparator(course));
            foreach (Driver driver in GetDrivers())
            {
                sortPenalties.Add(driver);
            }

            int outputIndex = 1;
            foreach (Driver driver in sortPenalties)
            {
                LinkedList<Run> runs = driver.GetRuns(course);
                int cones = 0;
                foreach (Run run in runs)
                {
                    cones += run.GetCones();
                }
                DriverInfo info = driver.GetDriverInfo();
                string carClass = driver.GetClass().GetName();
                CarClass indexClass = driver.GetIndexClass();
                double index = driver.GetIndex();
                if (indexClass != null)
                {
                    carClass += "/" + indexClass.GetName();
                }
                stream.WriteLine(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                    + "\t" + cones.ToString());

                ++outputIndex;
            }

            if (mOptions.mUseGate)
            {
                stream.WriteLine();
                stream.WriteLine("Gates");
                stream.WriteLine("Pos\tName\tClass\tNumber\tGates\n");

                sortPenalties = new SortedSet<Driver>(new GateComparator(course));
                foreach (Driver driver in GetDrivers())
                {
                    sortPenalties.Add(driver);
                }

                outputIndex = 1;
                foreach (Driver driver in sortPenalties)
                {
                    LinkedList<Run> runs = driver.GetRuns(course);
                    int gates = 0;
                    foreach (Run run in runs)
                    {
                        gates += run.GetGates();
                    }
                    DriverInfo info = driver.GetDriverInfo();
                    string carClass = driver.GetClass().GetName();
                    CarClass indexClass = driver.GetIndexClass();
                    double index = driver.GetIndex();
                    if (indexClass != null)
                    {
                        carClass += "/" + indexClass.GetName();
                    }
                    stream.WriteLine(outputIndex.ToString() + "\t" + info.GetFullName() + "\t" + carClass + "\t" + driver.GetNumber()
                        + "\t" + gates.ToString());

                    ++outputIndex;
                }
            }
        }
        #endregion

        #region All Other output

        /// <summary>
        /// Scale the printed text to fit, since we are trying to pack a lot of stuff on a single line
        /// and sometimes we have really long names
        /// </summary>
        private string Truncate(Graphics graphics, Font font, string text, float width)
        {
            // Drops one character at a time until the text fits, measuring once per dropped
            // character. The result is empty when not even one character fits.
            SizeF temp = graphics.MeasureString(text, font);
            while (temp.Width > width && text.Length > 0)
            {
                text = text.Substring(0, text.Length - 1);
                temp = graphics.MeasureString(text, font);
            }
            return text;
        }

        private void OutputSplit(PrintPageEventArgs ev, string name, double split, double best, float x, float y)
        {
            string text;
            // A split of zero or less is left blank.
            if (0 < split)
            {
                text = split.ToString("F3");
            }
            else
            {
                text = "";
            }

            Font font;
            // A split equal to the driver's best split is shown in bold.
            if (split == best)
            {
                font = mPrint.mSmallBold;
            }
            else
            {
                font = mPrint.mSmall;
            }

            SizeF temp = ev.Graphics.MeasureString(text, font);
            ev.Graphics.DrawString(name, mPrint.mSmall, Brushes.Black,
                x, y + mPrint.mMainHeight);
            // The split is drawn under the main line and right-aligned in the time column.
            ev.Graphics.DrawString(text, font, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - temp.Width, y + mPrint.mMainHeight);
        }

        /// <summary>
        /// Report a driver results
        /// </summary>
        private void OutputDriver(PrintPageEventArgs ev, float y, int runs, float lineHeight)
        {
            string text;
            // Draws the driver at mDriverIndex; the caller advances the index.
            Driver driver = mPrint.mDrivers[mPrint.mDriverIndex];

            float x = 50;

            // Print position
            if (mPrint.mDriverIndex < mPrint.mTrophies)
            {
                // T marks the first mTrophies drivers of the class.
                ev.Graphics.DrawString("T", mPrint.mReg, Brushes.Black,
                x, y);
            }
            x += mPrint.mWidths[TimingShared.Print.kWidthTrophy];

            // The position is the index plus one, so numbering carries across page breaks.
            ev.Graphics.DrawString((mPrint.mDriverIndex + 1).ToString(), mPrint.mReg, Brushes.Black,
                x, y);

            DriverInfo info = driver.GetDriverInfo();
            if (driver.IsNovice())
            {
                ev.Graphics.DrawString("N", mPrint.mReg, Brushes.Black,
                    x, y + lineHeight);
            }
            x += mPrint.mWidths[TimingShared.Print.kWidthPos];

            // Right-justify the number
            SizeF width = ev.Graphics.MeasureString(driver.GetNumber(), mPrint.mReg);
            float numberX = x + mPrint.mWidths[TimingShared.Print.kWidthNum] - width.Width;

            ev.Graphics.DrawString(driver.GetNumber(), mPrint.mReg, Brushes.Black,
                numberX, y);
            Driver codriver = driver.GetCodriver();
            if (codriver != null)
            {
                // The codriver's number goes in parentheses under this driver's number.
                text = "(" + codriver.GetNumber() + ")";
                width = ev.Graphics.MeasureString(text, mPrint.mReg);
                ev.Graphics.DrawString(text, mPrint.mReg, Brushes.Black,
                    x + mPrint.mWidths[TimingShared.Print.kWidthNum] - width.Width, y + lineHeight);
            }
            x += mPrint.mWidths[TimingShared.Print.kWidthNum];

            // Print row 1 (name/car)
            text = Truncate(ev.Graphics, mPrint.mReg, info.GetFullName(), mPrint.mWidths[TimingShared.Print.kWidthName]);
            ev.Graphics.DrawString(text, mPrint.mReg, Brushes.Black,
                x, y);

            // Print row 2 (city/state)
            text = info.mCity;
            // The comma is added only when both city and state are present.
            if (text.Length > 0 && info.mState.Length > 0)
            {
                text += ", ";
            }
            text += info.mState;
            text = Truncate(ev.Graphics, mPrint.mReg, text, mPrint.mWidths[TimingShared.Print.kWidthName]);

            ev.Graphics.DrawString(text, mPrint.mReg, Brushes.Black,
                x, y + lineHeight);
            x += mPrint.mWidths[TimingShared.Print.kWidthName];

            // Print row 1 (car)
            text = Truncate(ev.Graphics, mPrint.mReg, info.mCar, mPrint.mWidths[TimingShared.Print.kWidthCar]);
            ev.Graphics.DrawString(text, mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthCar];

            Run best = driver.GetBest(mOptions.mCurrentCourse);
            if (null != best)
            {
                // If the total is 0, the run was entered with corrected margins, not raw times
                if (best.GetDNF() || 0 == best.GetRawTime(false))
                {
                    best = null;
                }
            }

            // -1 when a split is off, so no split matches it for bold.
            double mainBest1 = -1;
            double mainBest2 = -1;
            if (mOptions.mSplit1)
            {
                mainBest1 = driver.GetBestSplit1(mOptions.mCurrentCourse);
            }
            if (mOptions.mSplit2)
            {
                mainBest2 = driver.GetBestSplit2(mOptions.mCurrentCourse);
            }

            // Print individual runs
            float x1 = x;
            float y1 = y;
            int i;
            double total;
            for (i = 0; i < runs; ++i)
            {
                // Wrap at this driver's last line, if needed
                if (0 != i && 0 == i % mPrint.mColumns)
                {
                    // Runs wrap every mColumns runs: with 3 columns, runs 4 to 6 go on the second
                    // row, starting at the first run column.
                    x = x1;
                    y += lineHeight;
                }

                Run run = driver.FindRun(mOptions.mCurrentCourse, i);
                // Runs that do not count are shown as DNS, the same as missing ones.
                if (null != run && run.CountRun())
                {
                    if (run.GetDNF())
                    {
                        total = run.GetRawTime(false);
                        text = total.ToString("F3") + " DNF";
                    }
                    else
                    {
                        total = run.GetRawTime(false);
                        text = total.ToString("F3");
                        int cones = run.GetCones();
                        int gates = run.GetGates();
                        if (cones > 0)
                        {
                            text += "+" + cones.ToString();
                            if (gates > 0)
                            {
                                text += " (" + gates.ToString() + ")";
                            }
                        }
                        else if (gates > 0)
                        {
                            // Cones and gates read "45.123+2 (1)"; gates alone read "45.123+(1)".
                            text += "+(" + gates.ToString() + ")";
                        }
                    }
                }
                else
                {
                    text = "DNS";
                }

                // Print this driver best in bold
                if (!mPrint.mUseAll && Options.kUseBestRunOnly == mOptions.mUseRuns && null != best && run == best)
                {
                    // The comparison is by reference, so only the run object GetBest returned is
                    // bold.
                    ev.Graphics.DrawString(text, mPrint.mBold, Brushes.Black,
                        x, y);
                }
                else
                {
                    ev.Graphics.DrawString(text, mPrint.mReg, Brushes.Black,
                        x, y);
                }

                if (mOptions.mSplit1)
                {
                    double split;
                    if (null != run)
                    {
                        split = run.GetSplit1();
                    }
                    else
                    {
                        split = 0;
                    }
                    OutputSplit(ev, mOptions.mSplit1Name, split, mainBest1, x , y);

                    if (mOptions.mSplit2)
                    {
                        if (null != run)
                        {
                            split = run.GetSplit2();
                        }
                        else
                        {
                            split = 0;
                        }
                        OutputSplit(ev, mOptions.mSplit2Name, split, mainBest2, x, y + mPrint.mSplitHeight);
                    }
                }
                x += mPrint.mWidths[TimingShared.Print.kWidthTime];
            }

            // Back-fill any blanks for a complete table effect
            while (0 != i % mPrint.mColumns)
            {
                // Moves to the end of the row, so the total column lines up.
                x += mPrint.mWidths[TimingShared.Print.kWidthTime];
                ++i;
            }
            // A total of 0 stands for no time, and behind is skipped for it.
            total = 0;
            // Print driver totals
            if (!mPrint.mUseAll && Options.kUseBestRunOnly == mOptions.mUseRuns)
            {
                best = driver.GetBest(mOptions.mCurrentCourse);
                if (best != null)
                {
                    if (best.GetDNF())
                    {
                        text = "DNF";
                    }
                    else
                    {
                        total = best.GetTime(true, driver.GetClass().IsIndexed());
                        text = total.ToString("F3");
                    }
                }
                else
                {
                    text = "DNS";
                }
                // Print splits
                if (mOptions.mSplit1)
                {
                    double split;
                    if (best != null)
                    {
                        split = best.GetSplit1();
                    }
                    else
                    {
                        split = 0;
                    }
                    OutputSplit(ev, mOptions.mSplit1Name, split, mainBest1, x, y);

                    if (mOptions.mSplit2)
                    {
                        if (best != null)
                        {
                            split = best.GetSplit2();
                        }
                        else
                        {
                            split = 0;
                        }
                        OutputSplit(ev, mOptions.mSplit2Name, split, mainBest2, x, y + mPrint.mSplitHeight);
                    }
                }
            }
            else
            {
                total = driver.GetAll(mOptions.mCurrentCourse, false);
                text = total.ToString("F3");
            }

            width = ev.Graphics.MeasureString(text, mPrint.mReg);
            ev.Graphics.DrawString(text, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - width.Width, y1);

            // Behind needs a time on both this and the previous driver. mLastTime starts at 0 for
            // each class, so the first driver has none. A driver without a time resets it, so the
            // next one has none either.
            if (mPrint.mLastTime > 0 && total > 0)
            {
                text = (total - mPrint.mLastTime).ToString("F3");
                width = ev.Graphics.MeasureString(text, mPrint.mReg);
                ev.Graphics.DrawString(text, mPrint.mReg, Brushes.Black,
                    x + mPrint.mWidths[TimingShared.Print.kWidthTime] - width.Width, y1 + lineHeight);
            }

            mPrint.mLastTime = total;

        }

        /// <summary>
        /// Outer the common headers
        /// </summary>
        private void OutputLabels(PrintPageEventArgs ev, float y, int runs)
        {
            float x = 50;
            ev.Graphics.DrawString("Pos", mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthPos] + mPrint.mWidths[TimingShared.Print.kWidthTrophy];

            SizeF width = ev.Graphics.MeasureString("#", mPrint.mReg);
            float numberX = x + mPrint.mWidths[TimingShared.Print.kWidthNum] - width.Width;
            ev.Graphics.DrawString("#", mPrint.mReg, Brushes.Black,
                numberX, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthNum];

            ev.Graphics.DrawString(" Name", mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthName];

            // The car column has no heading.
            x += mPrint.mWidths[TimingShared.Print.kWidthCar];
            ev.Graphics.DrawString("Runs", mPrint.mReg, Brushes.Black,
                x, y);
            x += mPrint.mWidths[TimingShared.Print.kWidthTime] * mPrint.mColumns;

            string heading;
            if (!mPrint.mUseAll && Options.kUseBestRunOnly == mOptions.mUseRuns)
            {
                heading = "Best";
            }
            else
            {
                heading = "Total";
            }
            width = ev.Graphics.MeasureString(heading, mPrint.mReg);
            ev.Graphics.DrawString(heading, mPrint.mReg, Brushes.Black,
                x + mPrint.mWidths[TimingShared.Print.kWidthTime] - width.Width, y);
        }

        /// <summary>
        /// Print the standard event results on a per-page basis. This might break the results
        /// since multiple lines per driver could bleed over the page width
        /// </summary>
        private void PrintResults(object sender, PrintPageEventArgs ev)
        {
            // For better readability, maybe this could be a return value instead?
            float y = 50;

            // One one driver, to measure if they all fit in the alloted number of pages
            SizeF temp = ev.Graphics.MeasureString("Qwerty", mPrint.mReg);
            mPrint.mMainHeight = temp.Height;
            float thisTimeHeight = temp.Height;
            if (mOptions.mSplit1)
            {
                // Split text
                temp = ev.Graphics.MeasureString("Qwerty", mPrint.mSmallBold);
                mPrint.mSplitHeight = temp.Height;
                thisTimeHeight += temp.Height;
                if (mOptions.mSplit2)
                {
                    thisTimeHeight += temp.Height;
                }
            }

            string text;
            int runs = GetRunCount(mOptions.mCurrentCourse);

            if (mPrint.mWidths == null)
            {
                mPrint.mWidths = new float[TimingShared.Print.kWidthCount];

                // First position width
                float width = 0;
                temp = ev.Graphics.MeasureString("T", mPrint.mReg);
                mPrint.mWidths[TimingShared.Print.kWidthTrophy] = temp.Width;
                width += mPrint.mWidths[TimingShared.Print.kWidthTrophy];

                temp = ev.Graphics.MeasureString("99 ", mPrint.mReg);
                mPrint.mWidths[TimingShared.Print.kWidthPos] = temp.Width;
                width += mPrint.mWidths[TimingShared.Print.kWidthPos];

                // Number width
                temp = ev.Graphics.MeasureString("999 ", mPrint.mReg);
                mPrint.mWidths[TimingShared.Print.kWidthNum] = temp.Width;
                width += mPrint.mWidths[TimingShared.Print.kWidthNum];

                // Time width
                text = "199.999+9";
                if (mOptions.mUseGate)
                {
                    text += "(9)";
                }
                temp = ev.Graphics.MeasureString(text, mPrint.mBold);
                mPrint.mWidths[TimingShared.Print.kWidthTime] = temp.Width;
                // Four time columns: three runs plus Best or Total.
                width += mPrint.mWidths[TimingShared.Print.kWidthTime] * 4;

                // Calculate whats left over for the Name and Car fields
                // Actually, this 100 is the total left+right margin
                float left = ev.PageBounds.Width - 100 - width;
                // Assume most names are longer, so give 1/2 to name, and the rest to car
                mPrint.mWidths[TimingShared.Print.kWidthName] = left / 2;
                width += mPrint.mWidths[TimingShared.Print.kWidthName];
                // Again, that 100 is the horizontal margin
                mPrint.mWidths[TimingShared.Print.kWidthCar] = ev.PageBounds.Width - 100 - width;

                int ascent = mPrint.mFamily.GetCellAscent(FontStyle.Bold);
                int height = mPrint.mFamily.GetLineSpacing(FontStyle.Bold);
                mPrint.mClassHeight = mPrint.mLarge.GetHeight(ev.Graphics) * ascent / height;

                mPrint.mPen = new Pen(Brushes.Black, 1);
            }


            temp = ev.Graphics.MeasureString("Results", mPrint.mLarge);
            PointF point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString("Results", mPrint.mLarge, Brushes.Black, point);
            y += temp.Height;
            text = GetName();

            if (mOptions.mCourseCount > 1)
            {
                text += " - ";
                if (mOptions.mCurrentCourse == mOptions.mCourse1ID)
                {
                    text += mOptions.mCourse1Name;
                }
                else
                {
                    text += mOptions.mCourse2Name;
                }
            }
            temp = ev.Graphics.MeasureString(text, mPrint.mFont);
            point = new PointF(50 + ((ev.PageBounds.Width - temp.Width) - 100) / 2,
                ev.PageBounds.Top + y);
            ev.Graphics.DrawString(text, mPrint.mFont, Brushes.Black, point);
            y += temp.Height;
            ev.Graphics.DrawLine(mPrint.mPen, 50, y, ev.PageBounds.Right - 50, y);
            y += 25;

            bool again;
            do
            {
                CarClass carClass = mPrint.mClasses[mPrint.mClassIndex];
                // Classes are re-ranked on each page before their drivers are read.
                carClass.Reorder(false);
                var drivers = carClass.GetDrivers();
                if (drivers.Count > 0)
                {
                    if (mPrint.mDriverIndex == mPrint.mDrivers.Length)
                    {
                        mPrint.mDrivers = drivers.ToArray();
                        mPrint.mLastTime = 0;
                        mPrint.mDriverIndex = 0;
                        GetPrintTrophyCount(mPrint.mClasses[mPrint.mClassIndex], mOptions.mCurrentCourse);
                    }

                    ev.Graphics.DrawString(carClass.GetName(), mPrint.mFont, Brushes.Black, 50, y);
                    y += mPrint.mClassHeight;

                    OutputLabels(ev, y, runs);
                    y += thisTimeHeight;
                    ev.Graphics.DrawLine(mPrint.mPen, 50, y, ev.PageBounds.Right - 50, y);

                    while (mPrint.mDriverIndex < mPrint.mDrivers.Length
                        && y + thisTimeHeight < ev.PageBounds.Height - 100)
                    {
                        // Every other line, print the background gray
                        if (1 == (mPrint.mDriverIndex % 2))
                        {
                            ev.Graphics.FillRectangle(Brushes.LightGray,
                                50, y, ev.PageBounds.Width - 100, thisTimeHeight * mPrint.mLineCount);
                        }
                        OutputDriver(ev, y, runs, thisTimeHeight);

                        y += thisTimeHeight * mPrint.mLineCount;
                        ++mPrint.mDriverIndex;

                        again = mPrint.mClassIndex < mPrint.mClasses.Length;
                    }

                    again = mPrint.mDriverIndex == mPrint.mDrivers.Length;
                    if (again)
                    {
                        y += thisTimeHeight * mPrint.mLineCount;
                        ++mPrint.mClassIndex;
                        again = mPrint.mClassIndex < mPrint.mClasses.Length;
                    }
                }
                else
                {
                    ++mPrint.mClassIndex;
                    again = mPrint.mClassIndex < mPrint.mClasses.Length;
                }
            }
            while (again);

            ev.HasMorePages = mPrint.mClassIndex < mPrint.mClasses.Length;
            if (!ev.HasMorePages)
            {
                mPrint.mClassIndex = 0;
            }
        }

        /// <summary>
        /// Determin the number of columns, so we can print which trophies should be highlighted
        /// </summary>
        private void GetPrintTrophyCount(CarClass carClass, int course)
        {
            int trophys = 0;
            foreach (Driver driver in carClass.GetDrivers())
            {
                if (driver.MadeAnyRuns(course))
                {
                    ++trophys;
                }
            }

            // The top third, rounded up, of drivers with runs on this course: 10 gives 4.
            mPrint.mTrophies = (int)Math.Ceiling(trophys / 3.0);
        }

        /// <summary>
        /// Determin the number of columns, so we can print which trophies should be highlighted
        /// </summary>
        private void GetPrintTrophyCount(CarClass carClass)
        {
            int trophys = 0;
            foreach (Driver driver in carClass.GetDrivers())
            {
                if (driver.MadeAnyRuns())
                {
                    ++trophys;
                }
            }

            // The same rule, counting runs on any course.
            mPrint.mTrophies = (int)Math.Ceiling(trophys / 3.0);
        }

        /// <summary>
        /// Print the standard results
        /// </summary>
        public void PrintCourseByClass(int course, string printer)
        {
            mPrint = new TimingShared.Print();
            mPrint.mUseAll = false;
            // Three runs per row.
            mPrint.mColumns = 3;
            mPrint.mCourse = mOptions.mCurrentCourse;
            mOptions.mCurrentCourse = course;

            mPrint.mClasses = mClasses.ToArray();
            mPrint.mClassIndex = 0;
            for (int i = 0; i < mPrint.mClasses.Length; i++)
            {
                mPrint.mClasses[i].Reorder(false);
            }
            // The first class is loaded up front, so the first page does not treat it as finished.
            mPrint.mDrivers = mPrint.mClasses[0].GetDrivers().ToArray();
            GetPrintTrophyCount(mPrint.mClasses[0], mOptions.mCurrentCourse);
            mPrint.mDriverIndex = 0;
            mPrint.mLastTime = 0; // Reset the behind counter for each class
            mPrint.mLineCount = (mOptions.GetRuns(mOptions.mCurrentCourse) + 2) / 3;
            if (1 == mPrint.mLineCount)
            {
                mPrint.mLineCount = 2; // Results get cut off otherwise
            }

            PrintDocument pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler(PrintResults);

            // This doesn't throw and error if printer is null or bad
            pd.PrinterSettings.PrinterName = printer;

            PrintPreviewDialog preview = new PrintPreviewDialog();
            preview.Document = pd;
            try
            {
                preview.ShowDialog();
            }
            catch
            {
            }

            // Restore the previous course
            mOptions.mCurrentCourse = mPrint.mCourse;
            // Re-ranked after the course is restored.
            for (int i = 0; i < mPrint.mClasses.Length; i++)
            {
                mPrint.mClasses[i].Reorder(false);
            }
            mPrint = null;
        }
        #endregion

        #region Event Functions
        public int GetID()
        {
            return mOptions.mEventID;
        }

        public String toString()
        {
            return mOptions.mName;
        }

        public void SetName(string name)
        {
            mOptions.mName = name;
        }

        public string GetName()
        {
            return mOptions.mName;
        }

        public void RemoveDriver(Driver driver)
        {
            // Both autocomplete forms added in AddDriver are removed.
            mDriverList.Remove(driver.GetStr(false, false));
            mDriverList.Remove(driver.GetStr(true, false));
            mDrivers.Remove(driver);
            mDriversByClass.Remove(driver);
            driver.GetClass().RemoveDriver(driver);

            // Remove from both, just in case
            RunGroup group = driver.GetRunGroup();
            // A driver without its own run group is removed from the current one.
            if (null == group)
            {
                group = mCurrentRunGroup;
            }
            if (null != group)
            {
                group.RemoveDriver(driver);
            }
        }

        public override void AddDriver(Driver driver)
        {
            // Autocomplete is paused while an auto-created driver is added, and resumed after.
            if (driver.GetAutoCreated())
            {
                mWindow.StopAutoComplete();
            }
            mDriverList.Add(driver.GetStr(false, false));
            mDriverList.Add(driver.GetStr(true, false));
            base.AddDriver(driver);
            if (driver.GetAutoCreated())
            {
                mWindow.StartAutoComplete();
            }
        }

        public AutoCompleteStringCollection GetDriverList()
        {
            return mDriverList;
        }

        public void AddCategory(string name)
        {
            if (name != null && !mCategories.Contains(name))
            {
                mCategories.AddLast(name);
            }
        }

        protected LinkedList<string> mCategories = new LinkedList<string>();
        protected AutoCompleteStringCollection mDriverList = new AutoCompleteStringCollection();

        public RunGroup AddRunGroup(string name)
        {
            if (name != null && name.Length > 0)
            {
                RunGroup newGroup = new RunGroup(this, name);
                AddRunGroup(newGroup);
                return newGroup;
            }
            return null;
        }

        public bool RemoveLastRunGroup(bool force = false)
        {
            // Don't remove the last one unless forced, or we aren't read only
            if (!IsReadOnly() && (force || GetRunGroupSize() > 1))
            {
                // The removed group's drivers move to the first group before the group is deleted
                // in the database.
                RunGroup removeGroup = mRunGroups.Last();
                mRunGroups.RemoveLast();

                RunGroup group = GetRunGroup(0);
                Driver driver;
                for (int i = 0; i < removeGroup.Size(); i++)
                {
                    driver = removeGroup.Get(i);
                    // Move the drivers of the removed group to the first group
                    group.AddDriver(driver);
                }

                mSQLUpdate.DeleteRunGroup(mOptions.mEventID, removeGroup);

                return true;
            }
            return false;
        }

        public int GetClassCountInGroup(CarClass carClass, int index)
        {
            int count = 0;
            RunGroup group = GetRunGroup(index);
            var drivers = carClass.GetDrivers().ToArray();

            // Can't have a part of a class in a group, the whle class has to move
            for (int i = 0; i < drivers.Count(); ++i)
            {
                if (group.HasDriver(drivers[i]))
                {
                    ++count;
                }
            }

            return count;
        }

        public override void SetDriverState(Driver driver, int state)
        {
            // Skipped while saving combined results and in a read-only view.
            if (!mSaving && !IsReadOnly())
            {
                mSQLUpdate.SetDriverState(driver.GetID(), state);
            }
        }

        public void SetDriverCommand(Driver driver, int command)
        {
            if (!mSaving && !IsReadOnly())
            {
                mSQLUpdate.SetDriverCommand(driver.GetID(), command);
            }
        }

        public override bool UpdateEvent(TimingShared.Options oldOptions, TimingShared.Options newOptions)
        {
            return mSQLUpdate.UpdateEvent(oldOptions, newOptions);
        }

        public override bool SetRunGroup(RunGroup runGroup)
        {
            if (base.SetRunGroup(runGroup))
            {
                if (mWindow.IsInitialConnection())
                {
                    mSQLUpdate.SetRunGroup(mOptions.mEventID, runGroup);
                }
                return true;
            }
            return false;
        }

        public override bool SetRunGroup(Driver driver, RunGroup group)
        {
            if (!mSaving)
            {
                if (null != group)
                {
                    WriteLog("Driver " + driver.GetStr(false, true) + " RunGroup set to " + group.GetName());
                }
                else
                {
                    WriteLog("Driver " + driver.GetStr(false, true) + " RunGroup set to none");
                }
                return mSQLUpdate.SetRunGroup(driver, group);
            }
            // While saving, success is reported without writing.
            return true;
        }

        public override void DoSetCourse(int eventID, int course)
        {
            if (mWindow.IsInitialConnection())
            {
                mSQLUpdate.SetCurrentCourse(mOptions.mEventID, mOptions.mCurrentCourse);
            }
        }

        public override void CreateRunGroup(RunGroup group, bool hasPriority)
        {
            if (!mSaving)
            {
                // The database write comes first, then the in-memory group.
                mSQLUpdate.CreateRunGroup(mOptions.mEventID, group, hasPriority);
                base.CreateRunGroup(group, hasPriority);
            }
        }

        public override void SetCodriver(Driver driver, Driver coDriver)
        {
            if (!mSaving)
            {
                mSQLUpdate.SetCodriver(driver, coDriver);
                base.SetCodriver(driver, coDriver);
            }
        }

        public override void SetIndexClass(Driver driver, CarClass indexClass)
        {
            if (!mSaving)
            {
                mSQLUpdate.SetIndexClass(driver, indexClass);
                base.SetIndexClass(driver, indexClass);
            }
        }

        public override void CreateDriver(Driver driver)
        {
            if (!mSaving)
            {
                mSQLUpdate.CreateDriver(driver);
                base.CreateDriver(driver);
            }
        }

        public override void DeleteDriver(Driver driver)
        {
            // The partner is unlinked, as the database unlinks it on delete.
            driver.SetCoDriver(null);
            // Removed locally before the database delete.
            RemoveDriver(driver);
            mSQLUpdate.DeleteDriver(driver);
            base.DeleteDriver(driver);
        }

        public override void DeleteCarClass(CarClass carClass)
        {
            mSQLUpdate.DeleteCarClass(mOptions.mEventID, carClass);
            base.DeleteCarClass(carClass);
        }

        public override void CreateClass(CarClass carClass)
        {
            if (!mSaving)
            {
                mSQLUpdate.CreateClass(mOptions.mEventID, carClass);
                base.CreateClass(carClass);
            }
        }

        public override void UpdateCarClass(CarClass carClass)
        {
            if (!mSaving)
            {
                mSQLUpdate.UpdateCarClass(mOptions.mEventID, carClass);
            }
        }

        public override void UpdateRun(Driver driver, Run run)
        {
            if (!mSaving)
            {
                mSQLUpdate.UpdateRun(driver, run);
                WriteLog("Setting run for driver " + driver.GetStr(false, true) + " to " + run.GetRawTimeStr(false)
                            + " " + run.GetPenalty());
            }
        }

        public override void RemoveRun(Driver driver, Run run)
        {
            if (!mSaving)
            {
                mSQLUpdate.RemoveRun(driver, run);
                WriteLog("Removing run for driver " + driver.GetStr(false, true) + " to " + run.GetRawTimeStr(false)
                            + " " + run.GetPenalty());
            }
        }

        public override bool ChangeNumber(Driver driver, string value)
        {
            return mSQLUpdate.SetDriverNumber(driver.GetID(), value);
        }

        public override bool ChangeClass(Driver driver, string value)
        {
            bool changed = false;
            CarClass newCarClass = FindCarClass(value, true, null);
            if (newCarClass != null)
            {
                // The database change comes first; the driver only moves in memory if it
                // succeeded.
                changed = mSQLUpdate.SetDriverClass(driver.GetID(), newCarClass);
                if (changed)
                {
                    // RemoveDriver and AddDriver refresh the lists and autocomplete strings with
                    // the new class.
                    RemoveDriver(driver);
                    driver.GetClass().RemoveDriver(driver);
                    newCarClass.AddDriver(driver);
                    driver.SetClass(newCarClass);
                    AddDriver(driver);
                }
            }

            return changed;
        }

        public override bool ChangeNumberAndClass(Driver driver, string number, string carClassName)
        {
            bool changed = false;
            CarClass newCarClass = FindCarClass(carClassName, false, null);
            if (newCarClass != null)
            {
                changed = mSQLUpdate.SetDriverNumberAndClass(driver.GetID(), number, newCarClass);
                if (changed)
                {
                    RemoveDriver(driver);
                    driver.GetClass().RemoveDriver(driver);
                    newCarClass.AddDriver(driver);
                    driver.SetClass(newCarClass);
                    AddDriver(driver);
                    changed = true;
                }
            }

            return changed;
        }

        public override bool ChangeInfo(Driver driver, DriverInfo info)
        {
            return mSQLUpdate.SetDriverInfo(driver.GetID(), info);
        }

        public override bool ChangeRunGroup(Driver driver, string value)
        {
            RunGroup group = FindRunGroup(value, false);
            // An unknown run group name gives null, which is logged as none.
            if (SetRunGroup(driver, group))
            {
                driver.SetRunGroup(group);
                return true;
            }
            return false;
        }

        public override void RunGroupChanged(RunGroup group)
        {
            mSQLUpdate.UpdateRunGroup(mOptions.mEventID, group);
        }

        public override RunGroup FindRunGroup(string name, bool create = false)
        {
            RunGroup group = base.FindRunGroup(name, create);
            if (null == group && create)
            {
                // Creation goes through AddRunGroup(string), which returns null for an empty name.
                return AddRunGroup(name);
            }
            return group;
        }

        public override void CourseChanged()
        {
            // The discovery reply carries the current course, so it is rebuilt whenever the course
            // changes.
            InitBuffer(mOptions);
            base.CourseChanged();
        }

        public void RunGroupsChangesDone()
        {
            mWindow.RunGroupsUpdated();
        }

        public void SetLastTime(double last)
        {
            mSQLUpdate.SetLastTime(mOptions.mEventID, last);
        }

        private void ExportGrid(StreamWriter stream, RunGroup group, bool group2Drivers)
        {
            List<Driver> normal = new List<Driver>();
            List<Driver> twoDriver = new List<Driver>();

            // Collect drivers from the grid group. If driver has a codriver, put
            // both into the 2 driver array, and ignore them in the main,
            // otherwise put that single driver into the main array.
            foreach (Driver driver in group.GetDrivers())
            {
                // In two-driver mode a pair is listed together once, in the order the first of the
                // two appears in the group.
                if (group2Drivers)
                {
                    Driver codriver = driver.GetCodriver();
                    if (codriver != null)
                    {
                        // When the codriver comes up later it is already listed through its
                        // partner, so it is skipped.
                        if (!twoDriver.Contains(driver))
                        {
                            twoDriver.Add(driver);
                            twoDriver.Add(codriver);
                        }
                    }
                    else if (!normal.Contains(driver))
                    {
                        normal.Add(driver);
                    }
                }
                else if (!normal.Contains(driver))
                {
                    // Otherwise a codriver follows its partner directly, so their lines stay
                    // together.
                    normal.Add(driver);
                    Driver codriver = driver.GetCodriver();
                    if (codriver != null)
                    {
                        if (!normal.Contains(codriver))
                        {
                            normal.Add(codriver);
                        }
                    }
                }
            }

            stream.WriteLine("Grid for " + group.GetName());
            stream.WriteLine();
            stream.WriteLine("Grid Position\tNumber\tIndex\tName\t\tCar");

            string carClass = "";
            int gridPosition = 1;
            Driver prevDriver = null;

            if (group2Drivers)
            {
                stream.WriteLine();
                stream.WriteLine("2-driver cars");

                foreach (Driver driver in twoDriver)
                {
                    DriverInfo info = driver.GetDriverInfo();

                    // Since we may have multiple entries per driver on this series of lines
                    // add in the grid position on the first of those and leave it blank on the codriver.
                    if (driver.GetCodriver() != prevDriver)
                    {
                        // The second of a pair gets no grid position, because its codriver is the
                        // line above.
                        stream.WriteLine(gridPosition.ToString() + "\t" + driver.GetStr(false, true) + "\t" + driver.GetIndex().ToString("F3")
                             + "\t" + info.GetFullName() + "\t\t" + info.mCar);
                        ++gridPosition;
                    }
                    else
                    {
                        stream.WriteLine("\t" + driver.GetStr(false, true) + "\t" + driver.GetIndex().ToString("F3")
                            + "\t" + info.GetFullName() + "\t\t" + info.mCar);
                    }
                    prevDriver = driver;
                }
                prevDriver = null;
            }

            foreach (Driver driver in normal)
            {
                DriverInfo info = driver.GetDriverInfo();
                CarClass driverClass = driver.GetClass();
                // A class heading is written whenever the class changes between consecutive
                // drivers.
                if (driverClass.GetName() != carClass)
                {
                    carClass = driverClass.GetName();
                    stream.WriteLine();
                    stream.WriteLine(carClass);
                }

                Driver codriver = driver.GetCodriver();
                if (null != prevDriver && codriver == prevDriver)
                {
                    // Since we may have multiple entries per driver on this series of lines
                    // add in the grid position on the first of those and leave it blank on the codriver.
                    stream.WriteLine("\t" + driver.GetStr(false, true) + "\t" + driver.GetIndex().ToString("F3")
                        + "\t" + info.GetFullName() + "\t\t" + info.mCar);
                }
                else
                {
                    stream.WriteLine(gridPosition.ToString() + "\t" + driver.GetStr(false, true) + "\t" + driver.GetIndex().ToString("F3")
                        + "\t" + info.GetFullName() + "\t\t" + info.mCar);
                    ++gridPosition;
                }
                prevDriver = driver;
            }
        }

        public void ExportGrid(string runGroupName, bool group2Drivers)
        {
            RunGroup selectGroup = null;
            foreach (RunGroup runGroup in mRunGroups)
            {
                // The first group with that name is exported.
                if (runGroup.GetName() == runGroupName)
                {
                    selectGroup = runGroup;
                    break;
                }
            }
            if (selectGroup != null)
            {
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.Filter = "TXT files (*.txt)|*.txt|All files (*.*)|*.*";
                saveFileDialog1.FilterIndex = 1;
                saveFileDialog1.RestoreDirectory = true;

                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    System.IO.StreamWriter saveFile;
                    try
                    {
                        saveFile = new System.IO.StreamWriter(saveFileDialog1.FileName);
                    }
                    catch
                    {
                        saveFile = null;
                        MessageBox.Show("Cannot open file.");
                    }

                    if (saveFile != null)
                    {
                        ExportGrid(saveFile, selectGroup, group2Drivers);

                        saveFile.Close();
                    }
                }
            }
        }

        private void BuildJSONCourses(JSONEvent ev)
        {
            JSONCourse course = new JSONCourse();
            course.name = mOptions.mCourse1Name;
            course.runs = mOptions.mRuns1;
            course.practice = mOptions.mPractice1;
            ev.courses.Add(course);

            if (mOptions.mCourseCount > 1)
            {
                course = new JSONCourse();
                course.name = mOptions.mCourse2Name;
                course.runs = mOptions.mRuns2;
                course.practice = mOptions.mPractice2;
                ev.courses.Add(course);
            }
        }

        private void BuildJSONRunGroups(JSONEvent ev)
        {
            ev.groups = new List<JSONRunGroup>();

            foreach (RunGroup group in mRunGroups)
            {
                JSONRunGroup jsonGroup = new JSONRunGroup();
                jsonGroup.name = group.GetName();
                jsonGroup.index = group.GetPriority();
                ev.groups.Add(jsonGroup);
            }
        }

        private void BuildJSONRunsCourse(JSONDriver d, Driver driver, int course, string courseName)
        {
            foreach (Run run in driver.GetRuns(course))
            {
                JSONRun r = new JSONRun();
                r.rawtime = run.GetRawTime(false);
                // Splits are written only when enabled; split 2 also needs split 1.
                if (mOptions.mSplit1)
                {
                    r.split1 = run.GetSplit1();
                    if (mOptions.mSplit2)
                    {
                        r.split2 = run.GetSplit2();
                    }
                }

                r.cones = run.GetCones();
                r.gates = run.GetGates();
                r.dnf = run.GetDNF();
                r.course = courseName;
                r.rungroup = run.GetRunGroup()?.GetName();
                r.created = run.GetCreated();

                d.runs.Add(r);
            }
        }

        private void BuildJSONRuns(JSONDriver d, Driver driver)
        {
            d.runs = new List<JSONRun>();

            BuildJSONRunsCourse(d, driver, mOptions.mCourse1ID, mOptions.mCourse1Name);
            if (mOptions.mCourseCount > 1)
            {
                BuildJSONRunsCourse(d, driver, mOptions.mCourse2ID, mOptions.mCourse2Name);
            }
        }

        private void BuildJSONDrivers(JSONCarClass c, CarClass carClass)
        {
            c.drivers = new List<JSONDriver>();

            foreach (Driver driver in carClass.GetDrivers())
            {
                JSONDriver d = new JSONDriver();

                DriverInfo info = driver.GetDriverInfo();
                CarClass indexClass = driver.GetIndexClass();
                if (indexClass != null)
                {
                    d.index = indexClass.GetName();
                }
                else
                {
                    d.index = "";
                }

                Driver codriver = driver.GetCodriver();
                if (codriver != null)
                {
                    d.codriver = codriver.GetNumber();
                }
                else
                {
                    d.codriver = "";
                }

                d.runGroup = driver.GetRunGroup()?.GetName();
                d.number = driver.GetNumber();
                d.firstName = info.mFirstName;
                d.lastName = info.mLastName;
                d.street = info.mStreet;
                d.street2 = info.mStreet2;
                d.city = info.mCity;
                d.state = info.mState;
                d.zip = info.mZip;
                d.phone = info.mPhone;
                d.email = info.mEMail;
                d.car = info.mCar;
                d.member = info.mMember;
                d.novice = info.mNovice;

                BuildJSONRuns(d, driver);
                c.drivers.Add(d);
            }
        }

        private void BuildJSONCarClasses(JSONEvent ev)
        {
            ev.carClasses = new List<JSONCarClass>();

            foreach (CarClass carClass in mClasses)
            {
                JSONCarClass c = new JSONCarClass();
                c.name = carClass.GetName();
                c.index = carClass.GetIndex();
                c.description = carClass.GetDescription();
                c.category = "";
                c.rungroup = carClass.GetRunGroup()?.GetName();
                c.novice = carClass.IsNovice();
                BuildJSONDrivers(c, carClass);
                ev.carClasses.Add(c);
            }
        }

        private JSONEvent BuildJSONEvent()
        {
            JSONEvent ev = new JSONEvent();

            ev.version = mSQL.mDataVersion;
            ev.name = mOptions.mName;
            ev.created = mOptions.mCreated;
            ev.courses = new List<JSONCourse>();
            ev.conePenalty = mOptions.mConePenalty;
            ev.gatePenalty = mOptions.mGatePenalty;
            ev.useRuns = mOptions.mUseRuns;
            ev.useGate = mOptions.mUseGate;
            ev.split1 = mOptions.mSplit1;
            ev.split2 = mOptions.mSplit2;
            ev.split1Name = mOptions.mSplit1Name;
            ev.split2Name = mOptions.mSplit2Name;

            BuildJSONCourses(ev);
            BuildJSONRunGroups(ev);
            BuildJSONCarClasses(ev);

            return ev;
        }

        public void ExportEvent()
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
            saveFileDialog1.FilterIndex = 1;
            saveFileDialog1.RestoreDirectory = true;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                System.IO.StreamWriter saveFile;
                try
                {
                    saveFile = new System.IO.StreamWriter(saveFileDialog1.FileName);
                }
                catch
                {
                    saveFile = null;
                    MessageBox.Show("Cannot open file.");
                }

                if (saveFile != null)
                {
                    var ev = BuildJSONEvent();

                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(ev);
                    saveFile.Write(json);

                    saveFile.Close();
                }
            }
        }

        private void ImportJSONEvent(JSONEvent json)
        {
            // Do the equivalent of events.Reset();
            // so we can trigger import of all of the new event data

            // Create Event
            TimingShared.Options options = new TimingShared.Options();

            options.mName = json.name;
            // Event ID, course IDs and season are kept from the current event; everything else
            // comes from the file.
            options.mEventID = mOptions.mEventID;
            options.mCreated = json.created;
            options.mConePenalty = json.conePenalty;
            options.mGatePenalty = json.gatePenalty;
            options.mUseRuns = json.useRuns;
            options.mUseGate = json.useGate;
            options.mSplit1 = json.split1;
            options.mSplit2 = json.split2;
            options.mSplit1Name = json.split1Name;
            options.mSplit2Name = json.split2Name;
            // The event stays in its season.
            options.mSeasonID = mOptions.mSeasonID;
            options.mSeasonName = mOptions.mSeasonName;
            options.mSeasonEvent = mOptions.mSeasonEvent;
            options.mCourseCount = json.courses.Count;

            // The IDs we use to lookup courses 1 and 2 are the IDs in our existing event
            options.mCourse1Name = json.courses[0].name;
            options.mCourse1ID = mOptions.mCourse1ID;
            options.mCourse2ID = mOptions.mCourse2ID;
            options.mRuns = json.courses[0].runs;
            options.mRuns1 = json.courses[0].runs;
            options.mPractice1 = json.courses[0].practice;
            if (1 < json.courses.Count)
            {
                options.mCourse2Name = json.courses[1].name;
                options.mRuns2 = json.courses[1].runs;
                options.mPractice2 = json.courses[1].practice;
            }

            // The options replace mOptions only if the database update succeeded; the rest of the
            // import runs either way.
            if (mSQLUpdate.UpdateEvent(mOptions, options))
            {
                mOptions = options;
            }

            foreach (var carClass in mClasses.ToArray()) // Copy to a new memory block so there is no re-enter mutation
            {
                DeleteCarClass(carClass);
            }
            // Run groups are deleted in the database, then cleared in memory.
            foreach (var group in mRunGroups)
            {
                mSQLUpdate.DeleteRunGroup(mOptions.mEventID, group);
            }

            mRunGroups.Clear();

            // Record run groups first, since others depend on them
            for (int i = 0; i < json.groups.Count; ++i)
            {
                // Run groups come first, because classes, drivers and runs look them up by name.
                RunGroup group = new RunGroup(this, json.groups[i].name, json.groups[i].index);
                mRunGroups.AddLast(group);
            }

            // Record classes next, since drivers depends on them
            for (int i = 0; i < json.carClasses.Count; ++i)
            {
                JSONCarClass car = json.carClasses[i];
                // Every class is created before any driver, since the next loop finds classes by
                // name.
                RunGroup group = FindRunGroup(car.rungroup, false);

                CarClass carClass = new CarClass(this,
                    car.name, car.index, car.description, group, car.novice);
            }

            for (int i = 0; i < json.carClasses.Count; ++i)
            {
                JSONCarClass car = json.carClasses[i];
                CarClass carClass = FindCarClass(car.name, false, null);

                for (int j = 0; j < car.drivers.Count; ++j)
                {
                    JSONDriver driver = car.drivers[j];
                    CarClass indexClass = FindCarClass(driver.index, false, null);
                    RunGroup runGroup = FindRunGroup(driver.runGroup, false);

                    // The database assigns a number for us
                    Driver newDriver = new Driver(this, carClass, indexClass, driver.number, runGroup);
                    newDriver.SetCoDriverNumber(driver.codriver);

                    DriverInfo info = new DriverInfo();
                    info.mFirstName = driver.firstName;
                    info.mLastName = driver.lastName;
                    info.mStreet = driver.street;
                    info.mStreet2 = driver.street2;
                    info.mCity = driver.city;
                    info.mState = driver.state;
                    info.mZip = driver.zip;
                    info.mPhone = driver.phone;
                    info.mEMail = driver.email;
                    info.mCar = driver.car;
                    info.mMember = driver.member;
                    info.mNovice = driver.novice;
                    newDriver.SetDriverInfo(info);

                    for (int k = 0; k < driver.runs.Count; ++k)
                    {
                        JSONRun run = driver.runs[k];
                        runGroup = FindRunGroup(run.rungroup, false);
                        int course;
                        // The IDs we use here depend on the assigned IDs which could have changed with
                        // the new database.
                        if (run.course == mOptions.mCourse1Name)
                        {
                            // Runs are matched to a course by name: course 1's name maps to course
                            // 1, and any other name to course 2.
                            course = mOptions.mCourse1ID;
                        }
                        else
                        {
                            course = mOptions.mCourse2ID;
                        }

                        // The json deserializer makes the time local, so reset the kind
                        // to get time formatting right
                        DateTime created = new DateTime(run.created.Ticks, System.DateTimeKind.Local);
                        Run newRun = new Run(this, newDriver, 0, created, run.rawtime,
                            run.cones, run.gates, run.dnf,
                            runGroup.GetID(), course,
                            run.split1, run.split2);
                        newDriver.AddRun(newRun, true, false);
                        runGroup.AddRun(newDriver);
                    }
                }
            }
            // Codrivers are resolved only after all drivers exist, since a codriver may sit in a
            // later class.
            foreach (var carClass in mClasses) // Let drivers compute and store their codrivers
            {
                foreach (Driver driver in carClass.GetDrivers())
                {
                    driver.FindCodriver();
                    driver.SetCoDriver(driver.GetCodriver());
                }
            }

            // base.Init runs with the new options once all data is rebuilt.
            base.Init(options);

            mWindow.EventChanged();
        }

        public void ImportEvent()
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                System.IO.StreamReader openFile;
                try
                {
                    openFile = new System.IO.StreamReader(openFileDialog1.FileName);
                }
                catch
                {
                    openFile = null;
                    MessageBox.Show("Cannot open file.");
                }

                if (openFile != null)
                {
                    try
                    {
                        string json = openFile.ReadToEnd();
                        JSONEvent ev = Newtonsoft.Json.JsonConvert.DeserializeObject<JSONEvent>(json);
                        // Notifications and autocomplete are off during the import. The finally
                        // block turns them back on and closes the file whether or not parsing or
                        // the import threw; the exception still reaches the caller.
                        SetNotify(false);
                        mWindow.StopAutoComplete();
                        ImportJSONEvent(ev);
                    }
                    finally
                    {
                        mWindow.StartAutoComplete();
                        SetNotify(true);

                        openFile.Close();
                    }
                }
            }
        }

        public bool IsReadOnly()
        {
            // Read-only applies only to a connection that is not the initial one, and only while
            // it views the course and run group recorded as main.
            return !mWindow.IsInitialConnection() && mMainCourse == mOptions.mCurrentCourse && mCurrentRunGroup != null && mCurrentRunGroup.GetID() == mMainRunGroup;
        }

        private void NotifyUpdateEvent(int currentRunGroup, int currentCourse)
        {
            // Records the server's main course and run group; the initial connection never becomes
            // read-only from this.
            mMainCourse = currentCourse;
            mMainRunGroup = currentRunGroup;
            if (!mWindow.IsInitialConnection())
            {
                mWindow.SetReadOnly(mOptions);
            }
        }

        /// <summary>
        /// Applies a notice on the window thread, marked as in notify there, so that what the window
        /// writes meanwhile is not skipped.
        /// </summary>
        private void Apply(MethodInvoker notice)
        {
            // Control.Invoke runs the notice on the window thread and waits for it, so notices are
            // applied one at a time in the order they arrive.
            mWindow.Invoke(new MethodInvoker(() =>
            {
                SetInNotify(true);
                notice();
                SetInNotify(false);
            }));
        }

        public override void NotifyEvent(string action, string name, int id, int currentRunGroup, int currentCourse, double lastTime)
        {
            if ("UPDATE" == action)
            {
                Apply(() => NotifyUpdateEvent(currentRunGroup, currentCourse));
            }
        }

        private void NotifyInsertRun(int runID, Driver driver, int runGroup, DateTime created, double rawTime,
            int cones, int gates, bool dnf, int course, double split1, double split2)
        {
            Run run = driver.FindRunByID(runID);

            if (run == null)
            {
                // The notification could return before the receiver finishes writing the state to disk
                run = new Run(this, driver, runID, created, rawTime, cones, gates, dnf, runGroup, course, split1, split2);
                // Totals are recomputed only when AddRun reports a change.
                if (driver.AddRun(run, true, false))
                {
                    driver.GetTotals(course);
                }
                // A run group that is not known here is skipped.
                FindRunGroup(runGroup)?.AddRun(driver);
                mWindow.FillRuns();
            }
        }

        private void NotifyUpdateRun(int runID, Driver driver, double rawTime,
            int cones, int gates, bool dnf, double split1, double split2)
        {
            Run run = driver.UpdateRunByID(runID, rawTime, cones, gates, dnf, split1, split2);
            mWindow.UpdateRun(runID, run);
        }

        private void NotifyDeleteRun(int runID, Driver driver)
        {
            Run run = driver.FindRunByID(runID);
            if (run != null)
            {
                driver.RemoveRun(run, true, true);
                mWindow.RemoveRun(runID);
            }
        }

        public override void NotifyRun(string action,
            int runID, int driverID, int runGroup, DateTime created, double rawTime, int cones, int gates, bool dnf, int course,
            double split1, double split2)
        {
            // Notices for drivers not yet known here are ignored, including a run that arrives
            // before its driver's insert.
            Driver driver = FindDriver(driverID);
            if (driver != null)
            {
                switch (action)
                {
                    case "INSERT":
                        Apply(() => NotifyInsertRun(runID, driver, runGroup, created, rawTime, cones, gates, dnf, course, split1, split2));
                        break;
                    case "UPDATE":
                        Apply(() => NotifyUpdateRun(runID, driver, rawTime, cones, gates, dnf, split1, split2));
                        break;
                    case "DELETE":
                        Apply(() => NotifyDeleteRun(runID, driver));
                        break;
                }
                Console.WriteLine("------ Run run: " + runID + " driver: " + driverID + " rawTime: " + rawTime.ToString("F3")
                    + " cones: " + cones + " dnf: " + (dnf ? "yes" : "no"));
            }
        }

        private void NotifyInsertDriver(CarClass carClass, CarClass indexClass, int driverID,
           string number, TimingShared.RunGroup runGroup, int state, int command, int commandIndex, int codriver,
           DriverInfo info)
        {
            Driver driver = FindDriver(driverID);
            // An insert for a driver that already exists here is skipped.
            if (driver == null)
            {
                driver = new Driver(this, carClass, indexClass, driverID, number, runGroup, state, command, commandIndex, codriver);
                driver.SetDriverInfo(info);
                mWindow.StopAutoComplete();
                AddDriver(driver);
                runGroup.AddRun(driver);
                mWindow.StartAutoComplete();
            }
        }

        private void NotifyUpdateDriver(int driverID, string number, 
            CarClass carClass, CarClass indexClass, TimingShared.RunGroup runGroup, int state,
            DriverInfo info)
        {
            Driver driver = FindDriver(driverID);
            if (driver != null)
            {
                driver.SetNumber(number);
                driver.SetClass(carClass);
                driver.SetRunGroup(runGroup);
                driver.SetIndexClass(indexClass);
                driver.SetDriverInfo(info);
                driver.SetState(state, false);
                mWindow.UpdateDriver(driver);
            }
        }

        private void NotifyDeleteDriver(int driverID)
        {
            Driver driver = FindDriver(driverID);
            if (driver != null)
            {
                DeleteDriver(driver);
            }
        }

        public override void NotifyDriver(string action,
            int driverID, int carClassID, int indexClassID, string number, int runGroupID, int state, int command, int commandIndex, int codriver, DriverInfo info)
        {
            CarClass carClass = FindCarClass(carClassID);
            CarClass indexClass = FindCarClass(indexClassID);
            TimingShared.RunGroup runGroup = FindRunGroup(runGroupID);
            // All three actions need both the class and the run group to be known; otherwise the
            // notice, a delete included, is ignored.
            if (carClass != null && runGroup != null)
            {
                switch (action)
                {
                    case "INSERT":
                        Apply(() => NotifyInsertDriver(carClass, indexClass, driverID, number, runGroup, state, command, commandIndex, codriver, info));
                        break;
                    case "UPDATE":
                        Apply(() => NotifyUpdateDriver(driverID, number, carClass, indexClass, runGroup, state, info));
                        break;
                    case "DELETE":
                        Apply(() => NotifyDeleteDriver(driverID));
                        break;
                }
                Console.WriteLine("------ Driver driver: " + driverID + " class: " + carClassID + " number: " + number
                    + " runGroup: " + runGroupID + " state: " + state);
            }
        }

        private void NotifyInsertCarClass(int carClassID, string name, double index, string description, int rungroup, bool novice)
        {
            CarClass carClass = FindCarClass(carClassID);
            if (carClass == null)
            {
                carClass = new CarClass(this, carClassID, name, index, description, rungroup, novice);
                AddCarClass(carClass);
            }
        }

        private void NotifyUpdateCarClass(int carClassID, string name, double index, string description, int rungroup, bool novice)
        {
            CarClass carClass = FindCarClass(carClassID);
            if (carClass != null)
            {
                TimingShared.RunGroup runGroup = FindRunGroup(rungroup);
                carClass.SetName(name);
                carClass.SetIndex(index);
                carClass.SetDescription(description);
                carClass.SetRunGroup(runGroup);
                carClass.SetNovice(novice);
            }
        }

        private void NotifyDeleteCarClass(int carClassID)
        {
            CarClass carClass = FindCarClass(carClassID);
            if (carClass != null)
            {
                DeleteCarClass(carClass);
            }
        }

        public override void NotifyCarClass(string action, int carClassID, string name, double index, string description, string category, int rungroup, bool novice)
        {
            switch (action)
            {
                case "INSERT":
                    Apply(() => NotifyInsertCarClass(carClassID, name,
                        index, description, rungroup, novice));
                    break;
                case "UPDATE":
                    Apply(() => NotifyUpdateCarClass(carClassID,
                        name, index, description, rungroup, novice));
                    break;
                case "DELETE":
                    Apply(() => NotifyDeleteCarClass(carClassID));
                    break;
            }
        }

        private void NotifyUpdateCourse(int id, string name, int runs, bool practice)
        {
            bool reset = false;
            if (mOptions.mCourse1ID == id)
            {
                mOptions.mCourse1Name = name;
                // The best runs are recomputed only when the course's run count changes.
                reset = mOptions.mRuns1 != runs;
                mOptions.mRuns1 = runs;
                mOptions.mPractice1 = practice;
            }
            else if (mOptions.mCourse2ID == id)
            {
                mOptions.mCourse2Name = name;
                reset = mOptions.mRuns2 != runs;
                mOptions.mRuns2 = runs;
                mOptions.mPractice2 = practice;
            }
            if (reset)
            {
                ResetBest(id);
            }
        }

        public override void NotifyCourse(string action, int id, string name, int runs, bool practice)
        {
            switch (action)
            {
                case "INSERT":
                    // Only two courses supported for now, adding and already exising uses INSERT like the DB does
                    Apply(() =>
                    {
                        // An inserted course always becomes course 2.
                        mOptions.mCourse2ID = id;
                        mOptions.mCourse2Name = name;
                        mOptions.mCourseCount = 2;
                        mOptions.mRuns2 = runs;
                        mOptions.mPractice2 = practice;
                    });
                    break;
                case "UPDATE":
                    Apply(() => NotifyUpdateCourse(id, name,
                        runs, practice));
                    break;
                case "DELETE":
                    Apply(() =>
                    {
                        // A deleted course is always taken to be course 2.
                        mOptions.mCourse2ID = -1;
                        mOptions.mCourse2Name = "";
                        mOptions.mCourseCount = 1;
                    });
                    break;
            }
        }

        private void NotifyInsertRunGroup(int id, int index, string name)
        {
            TimingShared.RunGroup runGroup = FindRunGroup(id);
            if (runGroup == null)
            {
                runGroup = new TimingShared.RunGroup(this, id, index, name);
                AddRunGroup(runGroup);
            }
        }

        private void NotifyUpdateRunGroup(int id, string name)
        {
            TimingShared.RunGroup runGroup = FindRunGroup(id);
            if (runGroup != null)
            {
                runGroup.SetName(name);
            }
        }

        private void NotifyDeleteRunGroup(int id)
        {
            TimingShared.RunGroup runGroup = FindRunGroup(id);
            if (runGroup != null)
            {
                DeleteRunGroup(runGroup);
            }
        }

        public override void NotifyRunGroups(string action, int id, string name, int index)
        {
            switch (action)
            {
                case "INSERT":
                    Apply(() => NotifyInsertRunGroup(id, index,
                        name));
                    break;
                case "UPDATE":
                    Apply(() => NotifyUpdateRunGroup(id, name));
                    break;
                case "DELETE":
                    Apply(() => NotifyDeleteRunGroup(id));
                    break;
            }
        }

        public override bool ShowIndexErrors()
        {
            // Only for admin clients
            return true;
        }
        #endregion
    }
}
