/*
 * Runs the announcer window. It first finds a timing server by UDP broadcast, then mirrors the
 * event's state into several views: a large time label, a one-row most-recent-finish grid, a
 * next-to-finish grid of staged and on-course drivers, a recent-runs list and a per-class results
 * grid. The public methods may be called off the UI thread. State changes and driver commands are
 * posted through the captured synchronization context, while Setup, SetTime, UpdateFinish,
 * ChangeDriver and DeleteDriver use Invoke, so all control work runs on the UI thread. Row and
 * item Tags carry model objects (DriverPosition, FinalRun, DriverItem, Driver) that later lookups
 * and selection handlers read back, and mCurrentCarClass records which class the results grid
 * shows so that updates redraw it only for that class.
 */
namespace Announcer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;
    using TimingShared;

    public partial class EventWindow : Form
    {
        /// <summary>
        /// Passed to both EncryptStringAES and DecryptStringAES for the discovery exchange, so both
        /// ends of it must use Crypto.kSharedKey.
        /// </summary>
        private const string kSecurityKey = Crypto.kSharedKey;

        /// <summary>
        /// Built with this window as its target; it supplies the run group, current course, run
        /// counts, logging and the WaitForDisplay/FinishDisplay pair used around selection redraws.
        /// </summary>
        protected Event mEvent;
        /// <summary>
        /// Used by ChangeDriverState and DoCommand to Post work onto the UI thread without blocking
        /// the caller.
        /// </summary>
        private readonly SynchronizationContext mSyncContext;

        /// <summary>
        /// The class whose drivers currently fill mClassResults; updates compare against it to
        /// decide whether to redraw that grid, and DeleteDriverInternal relies on the grid holding
        /// only this class.
        /// </summary>
        protected CarClass mCurrentCarClass;
        /// <summary>
        /// Set by Waiting and cleared by DoneWaiting; while true, the selection handlers skip the
        /// WaitForDisplay/FinishDisplay pair.
        /// </summary>
        private bool mWaiting;
        /// <summary>
        /// ID of the run last passed to AddFinish; UpdateFinishInternal ignores time changes on
        /// runs with a lower ID. Starting at -1 lets any run with ID 0 or more through.
        /// </summary>
        private int mLastRunID = -1;

        public EventWindow()
        {
            this.InitializeComponent();
            // Captured after InitializeComponent, because creating controls on the UI thread
            // installs the Windows Forms synchronization context, so posts made through it run on
            // this form's thread.
            this.mSyncContext = AsyncOperationManager.SynchronizationContext;
            this.mEvent = new Event(this);
            // Replaces the designer's sample text so the label starts blank.
            this.SetTime("");
        }

        /// <summary>
        /// Retries discovery until it succeeds or the user presses Cancel. On Cancel the form is
        /// closed and false is returned, so a caller should not go on to use the window.
        /// </summary>
        public bool Setup()
        {
            bool connected;

            do
            {
                connected = this.SetupNetwork();
                if (connected == false)
                {
                    // The local addresses only go into the message, to help the user see why no
                    // timing server answered: none, one, or a comma-separated list.
                    List<IPAddress> ipAddresses = TimingShared.IPHelper.GetAddressList();
                    FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                    string msg = "Version: " + verInfo.FileVersion + "\n\n";

                    if (ipAddresses.Count == 0)
                    {
                        msg += "This computer doesn't seem to have a network connection.";
                    }
                    else if (1 == ipAddresses.Count)
                    {
                        msg += "This computer's IP address is " + ipAddresses[0].ToString();
                    }
                    else
                    {
                        msg += "This computer has multiple IP addresses:\n" + ipAddresses[0].ToString();
                        for (int i = 1; i < ipAddresses.Count; ++i)
                        {
                            msg += ", " + ipAddresses[i].ToString();
                        }
                    }

                    DialogResult result = MessageBox.Show(msg + "\n\nUnable to find a running Timing application. Press OK to try again, Cancel to close.", "Is Timing running?", MessageBoxButtons.OKCancel);
                    // Cancel leaves connected false, so the break also ends the do-while.
                    if (DialogResult.Cancel == result)
                    {
                        this.Close();
                        break;
                    }
                }
            }
            while (connected == false);

            return connected;
        }

        /// <summary>
        /// Makes one discovery attempt: it broadcasts an encrypted "Name~&lt;app name&gt;" request
        /// and reads one reply of the form Connect~a~b~c, with an optional fifth field holding the
        /// server's version. The result comes from mEvent.IsConnected, so a reply that is not
        /// Connect, a timeout or any exception all return whatever state the event already had.
        /// </summary>
        protected bool SetupNetwork()
        {
            UdpClient udpClient = null;
            try
            {
                udpClient = new UdpClient();
                // The 2-second timeouts bound how long each retry in Setup blocks before the
                // dialog appears.
                udpClient.Client.SendTimeout = 2000;
                udpClient.Client.ReceiveTimeout = 2000;
                byte[] sendBytes = Encoding.ASCII.GetBytes(Crypto.EncryptStringAES("Name~" + this.mEvent.GetAppName(), kSecurityKey));

                // Receive overwrites this with the replying sender's endpoint.
                IPEndPoint ip = new IPEndPoint(IPAddress.Any, 0);
                udpClient.EnableBroadcast = true;
                // The request goes to the discovery address on EventBase.kPort, and only the first reply within the
                // 2 second timeout is read.
                udpClient.Send(sendBytes, sendBytes.Length, new IPEndPoint(EventBase.GetDiscoveryAddress(), EventBase.kPort));
                byte[] retBytes = udpClient.Receive(ref ip);

                string str = Encoding.ASCII.GetString(retBytes);
                str = Crypto.DecryptStringAES(str, kSecurityKey);
                string[] words = str.Split(new char[] { '~' });
                // Any other first word leaves the event's connection state untouched.
                if ("Connect" == words[0])
                {
                    // The version check only runs when the reply carries a fifth field, and it
                    // runs before Connect.
                    if (words.Length > 4)
                    {
                        FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                        EventBase.CheckVersion(words[4], "", verInfo.FileVersion);
                    }

                    this.mEvent.Connect(words[1], words[2], words[3]);
                }

                udpClient.Close();
            }
            catch
            {
                // Not much to do if this fails, but the socket is closed.
                udpClient?.Close();
            }

            return this.mEvent.IsConnected();
        }

        public void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        protected void GotData(string[] parts)
        {
            this.SetTime("");
        }

        /// <summary>
        /// A count of zero goes to GotData, which clears the time label. Any other count is shown
        /// as its plain number, so 3 shows "3".
        /// </summary>
        public void SetCount(int count, string[] parts)
        {
            if (0 == count)
            {
                this.GotData(parts);
            }
            else
            {
                this.SetTime(count.ToString());
            }
        }

        /// <summary>
        /// Invoke blocks the calling thread until SetupInternal has finished on the UI thread.
        /// </summary>
        public void Setup(string name, string title)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(() => { this.SetupInternal(name, title); });
            }
            else
            {
                this.SetupInternal(name, title);
            }
        }

        /// <summary>
        /// Callable from any thread; off the UI thread, the label update is marshalled with a
        /// blocking Invoke.
        /// </summary>
        public void SetTime(string when)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(() => { this.mTime.Text = when; });
            }
            else
            {
                this.mTime.Text = when;
            }
        }

        protected void SetupInternal(string name, string title)
        {
            FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            if (null != title)
            {
                this.Text = title + " " + verInfo.FileVersion;
            }
            else
            {
                this.Text = verInfo.FileVersion;
            }

            // The log is opened before the views are cleared and refilled.
            this.mEvent.OpenLog(name);
            this.mRuns.Items.Clear();
            this.mMostRecent.Rows.Clear();
            this.mNextFinish.Rows.Clear();
            this.mClassResults.Rows.Clear();

            RunGroup runGroup = this.mEvent.GetRunGroup();
            Run mostRecent = null;
            if (null != runGroup)
            {
                // Runs are visited in run-group order. Staged or on-course runs are appended to
                // Next to Finish in that order. Every other run is inserted at the top of Recent
                // Runs, so the last finished run visited ends up first and is the one left in
                // mostRecent.
                foreach (Run run in runGroup.GetRuns())
                {
                    Driver driver = run.GetDriver();
                    driver.GetDriverInfo();
                    if (driver.IsRunStaged(run) || driver.IsRunOnCourse(run))
                    {
                        this.StageDriver(new StagedRun(driver, run));
                    }
                    else
                    {
                        mostRecent = run;
                        ListViewItem item = new ListViewItem(new string[] { driver.GetClass().GetName(), driver.GetNumber() });
                        item.Tag = new DriverItem(driver, run);
                        try
                        {
                            this.mRuns.Items.Insert(0, item);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                    }
                }
            }

            // Positions are taken with and without the latest run: was holds the position
            // without it and now the position with it, so the Was/Now columns read old then
            // new.
            if (null != mostRecent)
            {
                Driver driver = mostRecent.GetDriver();
                CarClass carClass = driver.GetClass();
                int courseIndex = this.mEvent.GetCurrentCourse();
                Run best = driver.GetBest(courseIndex);
                DriverPosition was;
                DriverPosition now = carClass.GetPosition(driver);
                // Only a run that is the driver's best can change the position. It is taken out to
                // read the old position and then put back; the driver leaves the class before its
                // runs change and rejoins after, so the class places it by its changed runs.
                if (best == mostRecent)
                {
                    carClass.RemoveDriver(driver);
                    driver.RemoveRun(mostRecent, true, true);
                    carClass.AddDriver(driver);
                    was = carClass.GetPosition(driver);

                    carClass.RemoveDriver(driver);
                    driver.AddRun(mostRecent, true, false);
                    carClass.AddDriver(driver);
                }
                else
                {
                    // A run that is not the best leaves the position unchanged, so Was and Now
                    // show the same value.
                    was = now;
                }

                // recent is false because the run is already in Recent Runs from the loop above,
                // so AddFinish only fills the most-recent row.
                this.AddFinish(was, now, false, mostRecent.GetID());
            }

            // The column layout is Pos, Num, Driver, one column per run, then Best: count + 4 in
            // all. Extra run columns are removed from just before Best.
            int count = this.mEvent.GetRunCount(this.mEvent.GetCurrentCourse());
            while (this.mClassResults.Columns.Count > (count + 4))
            {
                this.mClassResults.Columns.RemoveAt(this.mClassResults.Columns.Count - 2);
            }

            int width = this.mClassResults.Columns[this.mClassResults.Columns.Count - 1].Width;
            // Missing run columns are inserted just before Best and numbered from the current
            // count. With the designer's 5 columns and count 3, the first pass gets num 2 and
            // inserts "Run 2" at index 4, and the second gets num 3 at index 5, leaving 7 columns.
            // New columns take Best's current width.
            while (this.mClassResults.Columns.Count < (count + 4))
            {
                int num = (this.mClassResults.Columns.Count - 3);

                DataGridViewColumn column = new DataGridViewTextBoxColumn();
                column.Name = "ClassResultsRun" + num.ToString();
                column.HeaderText = "Run " + num.ToString();
                column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                column.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
                column.FillWeight = 75.0F;
                column.Width = width;
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

                this.mClassResults.Columns.Insert(2 + num, column);
            }

            this.mClassResults.Width *= 2;
            this.mClassResults.Width /= 2;
        }

        /// <summary>
        /// Fills the results grid with the class's drivers in GetDrivers order, one row each,
        /// numbering positions from 1, and selects driverhighlight's row when it is given. The
        /// class is recorded in mCurrentCarClass.
        /// </summary>
        protected void SetupCarClass(CarClass carClass, Driver driverhighlight = null)
        {
            this.mCurrentCarClass = carClass;

            this.mClassResults.Rows.Clear();
            SortedSet<Driver> results = carClass.GetDrivers();
            int count = this.mEvent.GetRunCount(this.mEvent.GetCurrentCourse());
            bool indexed = false;

            this.mClassResultsLabel.Text = "Class results for " + carClass.GetName();
            if (carClass.IsIndexed())
            {
                this.mClassResultsLabel.Text += " (Indexed)";
                indexed = true;
            }

            int position = 1;
            Run previousBestRun = null;
            int courseIndex = this.mEvent.GetCurrentCourse();
            foreach (Driver driver in results)
            {
                CarClass indexClass = null;
                DriverInfo driverInfo = driver.GetDriverInfo();
                // Cell layout: 0 position, 1 number, 2 name and car, 3 to count+2 runs, count+3
                // best. This matches the columns SetupInternal keeps.
                object[] row = new object[count + 4];
                row[0] = position++;
                row[1] = driver.GetNumber();
                // For indexed classes the number cell gets a second line with the class name,
                // followed by "/<index class>" when the driver has an index class.
                if (indexed)
                {
                    indexClass = driver.GetIndexClass();
                    row[1] += "\n" + carClass.GetName();
                    if (null != indexClass)
                    {
                        row[1] += "/" + indexClass.GetName();
                    }
                }

                row[2] = driverInfo.mFirstName + " " + driverInfo.mLastName + "\n" + driverInfo.mCar;
                for (int num = 0; num < count; ++num)
                {
                    Run run = driver.FindRun(this.mEvent.GetCurrentCourse(), num);
                    if (run != null)
                    {
                        // Cells start null, and concatenating onto null yields just the added
                        // text. With an index class the cell starts with the index factor to three
                        // places, then the raw time; an indexed class adds a second line with the
                        // indexed time.
                        if (null != indexClass)
                        {
                            row[3 + num] += "(" + indexClass.GetIndex().ToString("F3") + ")  ";
                        }
                        else
                        {
                            row[3 + num] = "";
                        }

                        row[3 + num] += run.GetRawTimeStr(false);
                        if (indexed)
                        {
                            row[3 + num] += "\n";
                            row[3 + num] += run.GetRawTimeStr(indexed);
                        }

                        // DNF is appended on its own. Otherwise cones are shown as "+n" with gates
                        // in parentheses: 2 cones and 1 gate give "+2(1)", gates alone give
                        // "+(1)", and no penalties add nothing.
                        if (run.GetDNF())
                        {
                            row[3 + num] += " DNF";
                        }
                        else
                        {
                            int cones = run.GetCones();
                            int gates = run.GetGates();
                            if (cones > 0)
                            {
                                row[3 + num] += "+" + cones.ToString();
                                if (gates > 0)
                                {
                                    row[3 + num] += "(" + gates.ToString() + ")";
                                }
                            }
                            else if (gates > 0)
                            {
                                row[3 + num] += "+(" + gates.ToString() + ")";
                            }
                        }
                    }
                    else
                    {
                        row[3 + num] = "";
                    }
                }

                // The best cell adds, on a second line, the gap to the previous row's best, not
                // the leader's: 45.123 followed by 45.600 shows "(0.477)" under the second. The
                // first driver with a best gets no gap, and drivers without a best are skipped in
                // the chain.
                Run bestRun = driver.GetBest(courseIndex);
                if (null != bestRun)
                {
                    row[3 + count] = bestRun.GetTimeStr(indexed);

                    if (null == previousBestRun)
                    {
                        previousBestRun = bestRun;
                    }
                    else
                    {
                        double delta = bestRun.GetTime(true, indexed) - previousBestRun.GetTime(true, indexed);
                        row[3 + count] += "\n(" + delta.ToString("F3") + ")";
                        previousBestRun = bestRun;
                    }
                }
                else
                {
                    row[3 + count] = "";
                }

                int rowIndex = this.mClassResults.Rows.Add(row);
                // The Driver Tag is what DeleteDriverInternal reads to find this row.
                this.mClassResults.Rows[rowIndex].Tag = driver;
                if (driver == driverhighlight)
                {
                    this.mClassResults.Rows[rowIndex].Selected = true;
                }
            }
        }

        /// <summary>
        /// Redraws the results grid for the selected item's class; MultiSelect is off, so at most
        /// one item is selected. Unless mWaiting is set, the redraw is wrapped in
        /// WaitForDisplay/FinishDisplay, and lockHeld ensures FinishDisplay runs only when this
        /// handler called WaitForDisplay.
        /// </summary>
        private void mRuns_SelectedIndexChanged(object sender, EventArgs e)
        {
            bool lockHeld = false;

            if (!this.mWaiting)
            {
                this.mEvent.WaitForDisplay();
                lockHeld = true;
            }

            foreach (ListViewItem item in this.mRuns.SelectedItems)
            {
                DriverItem driverItem = (DriverItem)item.Tag;
                this.SetupCarClass(driverItem.mDriver.GetClass(), driverItem.mDriver);
            }

            if (lockHeld)
            {
                this.mEvent.FinishDisplay();
            }
        }

        private void EventWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.mEvent.Close();
        }

        /// <summary>
        /// Searches Next to Finish by the driver held in each row's DriverPosition Tag, and returns
        /// null when the driver has no row there.
        /// </summary>
        private DataGridViewRow FindNext(Driver driver)
        {
            foreach (DataGridViewRow row in this.mNextFinish.Rows)
            {
                DriverPosition pos = (DriverPosition)row.Tag;
                if (pos.mDriver == driver)
                {
                    return row;
                }
            }

            return null;
        }

        /// <summary>
        /// Only the first cell's second line changes; the position and gaps in the row keep the
        /// values taken when it was staged.
        /// </summary>
        private void SetDriverStaged(object args)
        {
            Driver driver = (Driver)args;
            DataGridViewRow row = this.FindNext(driver);
            if (row != null)
            {
                row.Cells[0].Value = driver.GetClass().GetName() + "\nstaged";
            }
        }

        private void SetDriverOnCourse(object args)
        {
            Driver driver = (Driver)args;
            DataGridViewRow row = this.FindNext(driver);
            if (row != null)
            {
                row.Cells[0].Value = driver.GetClass().GetName() + "\ncourse";
            }
        }

        /// <summary>
        /// Turns a staged or on-course driver into a finish. The row's Tag supplies the position
        /// held before the run, the class supplies the current one, and the row is removed. A
        /// driver with no row uses the current position for both.
        /// </summary>
        private void FinishDriver(object args)
        {
            Driver driver = (Driver)args;
            Run run = driver.GetLastRun(this.mEvent.GetCurrentCourse());
            DataGridViewRow row = this.FindNext(driver);
            DriverPosition was;
            DriverPosition now = driver.GetClass().GetPosition(driver);
            if (row != null)
            {
                was = (DriverPosition)row.Tag;
                this.mNextFinish.Rows.Remove(row);
            }
            else
            {
                was = now;
            }

            this.AddFinish(was, now, true, run.GetID());
        }

        private void RemoveDriver(object args)
        {
            Driver driver = (Driver)args;
            DataGridViewRow row = this.FindNext(driver);
            if (row != null)
            {
                this.mNextFinish.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Clears the grid first, so it never holds more than this one row. The FinalRun Tag keeps
        /// was, now and the run ID so that UpdateFinishInternal and ChangeDriverInternal can
        /// rebuild the row.
        /// </summary>
        private void SetMostRecent(DriverPosition was, DriverPosition now, int id)
        {
            this.mMostRecent.Rows.Clear();

            FinalRun finalRun = new FinalRun(was, now, id);
            object[] row = new object[7];
            row[0] = was.mDriver.GetClass().GetName();
            row[1] = was.mDriver.GetNumber();
            DriverInfo info = was.mDriver.GetDriverInfo();
            row[2] = info.mFirstName + " " + info.mLastName + "\n" + info.mCar;
            Run best = was.mDriver.GetBest();
            if (null != best)
            {
                row[3] = best.GetTimeStr(false);
            }
            else
            {
                row[3] = "-";
            }

            // Improved shows how far the best dropped: was 46.210 and now 45.980 gives 0.230. A
            // drop of 0.0005 or less, which would print as 0.000 at three places, shows "-".
            double delta = was.mBest - now.mBest;
            if (delta > 0.0005)
            {
                row[4] = delta.ToString("F3");
            }
            else
            {
                row[4] = "-";
            }

            row[5] = was.mPosition;
            row[6] = now.mPosition;

            this.mMostRecent.Rows.Insert(0, row);
            this.mMostRecent.Rows[0].Tag = finalRun;
        }

        /// <summary>
        /// Removes the driver from every view: its most-recent rows, its Next row, its results row
        /// and all its Recent Runs items. If its class is shown, the results grid is then redrawn.
        /// </summary>
        private void DeleteDriverInternal(Driver driver)
        {
            // Remove from most recent
            for (int i = this.mMostRecent.Rows.Count - 1; i >= 0; --i)
            {
                FinalRun run = (FinalRun)this.mMostRecent.Rows[i].Tag;
                if (null != run)
                {
                    if (run.mNow.mDriver == driver)
                    {
                        this.mMostRecent.Rows.RemoveAt(i);
                    }
                }
            }

            // Remove from next
            DataGridViewRow row = this.FindNext(driver);
            if (row != null)
            {
                this.mNextFinish.Rows.Remove(row);
            }

            // Remove from class
            for (int i = this.mClassResults.Rows.Count - 1; i >= 0; --i)
            {
                // The results grid holds a single class, so a row of another class means the
                // driver's class is not shown and the scan stops; at most one row can match.
                Driver rowDriver = (Driver)this.mClassResults.Rows[i].Tag;
                if (null != rowDriver)
                {
                    if (rowDriver.GetClass() != driver.GetClass())
                    {
                        break;
                    }

                    if (rowDriver == driver)
                    {
                        this.mClassResults.Rows.RemoveAt(i);
                        break;
                    }
                }
            }

            // Remove from recents
            for (int i = this.mRuns.Items.Count - 1; i >= 0; --i)
            {
                // Scanning backwards keeps the remaining indices valid while items are removed.
                if (((DriverItem)this.mRuns.Items[i].Tag).mDriver == driver)
                {
                    this.mRuns.Items.RemoveAt(i);
                }
            }

            CarClass carClass = driver.GetClass();
            if (carClass == this.mCurrentCarClass)
            {
                this.mCurrentCarClass = null;
                this.SetupCarClass(carClass);
            }
        }

        public void DeleteDriver(Driver driver)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(() => { this.DeleteDriverInternal(driver); });
            }
            else
            {
                this.DeleteDriverInternal(driver);
            }
        }

        /// <summary>
        /// Records a finish. When recent is true it also puts the run at the top of Recent Runs,
        /// may re-stage Next rows, and shows the driver's class with the driver selected.
        /// </summary>
        private void AddFinish(DriverPosition was, DriverPosition now, bool recent, int id)
        {
            this.mLastRunID = id;
            this.SetMostRecent(was, now, id);

            if (recent)
            {
                CarClass carClass = now.mDriver.GetClass();

                ListViewItem item = new ListViewItem(new string[] { carClass.GetName(), now.mDriver.GetNumber() });
                int courseIndex = this.mEvent.GetCurrentCourse();
                item.Tag = new DriverItem(now.mDriver, now.mDriver.GetLastRun(courseIndex));

                try
                {
                    this.mRuns.Items.Insert(0, item);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                // Applies when the driver was under 0.001 from first, or its position number fell.
                // Rows of the same class now placed behind the new position hold stale figures, so
                // each is removed and re-staged at the same index through UpdateRun, which
                // recomputes its DriverPosition. Scanning backwards keeps the indices valid. For
                // example, if a driver moves from 4 to 2, a staged classmate tagged at 3 is
                // rebuilt in place.
                if ((0.001 > was.mFirst) || (was.mPosition > now.mPosition))
                {
                    // See if finished cars need to be moved down
                    for (int index = this.mNextFinish.Rows.Count - 1; index >= 0; --index)
                    {
                        DriverPosition possibleFinish = (DriverPosition)this.mNextFinish.Rows[index].Tag;
                        if ((possibleFinish.mDriver.GetClass() == carClass) && (possibleFinish.mPosition > now.mPosition))
                        {
                            this.mNextFinish.Rows.RemoveAt(index);
                            this.StageDriver(new UpdateRun(possibleFinish.mDriver, index));
                        }
                    }
                }

                this.mCurrentCarClass = null;
                this.SetupCarClass(carClass, now.mDriver);
            }
        }

        /// <summary>
        /// Applies only to runs whose time changed and whose ID is at least the last finish shown,
        /// so edits to older runs do not replace the big time. The time label takes only positive
        /// raw times. The most-recent row is rebuilt when it belongs to the same class, keeping its
        /// was and reading now fresh from the class.
        /// </summary>
        private void UpdateFinishInternal(Driver driver, Run run)
        {
            CarClass carClass = driver.GetClass();
            if (run.WasTimeChanged() && (run.GetID() >= this.mLastRunID))
            {
                if (run.GetRawTime(false) > 0.0)
                    this.mTime.Text = run.GetRawTimeStr(false);

                if (this.mMostRecent.Rows.Count > 0)
                {
                    FinalRun finalRun = (FinalRun)this.mMostRecent.Rows[0].Tag;
                    if (null != finalRun)
                    {
                        if (finalRun.mNow.mDriver.GetClass() == driver.GetClass())
                        {
                            finalRun.mNow = carClass.GetPosition(finalRun.mNow.mDriver);
                            this.SetMostRecent(finalRun.mWas, finalRun.mNow, run.GetID());
                        }
                    }
                }
            }

            if (carClass == this.mCurrentCarClass)
            {
                this.mCurrentCarClass = null;
                this.SetupCarClass(carClass);
            }
        }

        /// <summary>
        /// Handles a run moving from oldDriver to driver. The most-recent row is rewritten only if
        /// it shows this run for oldDriver, taking was from the caller. The Recent Runs item
        /// matching both oldDriver and the run ID is replaced at the same index with the new class
        /// and number, reusing its DriverItem with the driver swapped; only the first match from
        /// the bottom changes.
        /// </summary>
        private void ChangeDriverInternal(Driver oldDriver, Driver driver, Run run, DriverPosition was)
        {
            CarClass carClass = driver.GetClass();
            if (this.mMostRecent.Rows.Count > 0)
            {
                FinalRun finalRun = (FinalRun)this.mMostRecent.Rows[0].Tag;
                if (null != finalRun)
                {
                    if ((finalRun.mNow.mDriver == oldDriver) && (finalRun.mID == run.GetID()))
                    {
                        finalRun.mWas = was;
                        finalRun.mNow = carClass.GetPosition(driver);
                        this.SetMostRecent(finalRun.mWas, finalRun.mNow, run.GetID());
                    }
                }
            }

            for (int i = this.mRuns.Items.Count - 1; i >= 0; --i)
            {
                DriverItem ditem = (DriverItem)this.mRuns.Items[i].Tag;
                if ((ditem.mDriver == oldDriver) && (ditem.mRun.GetID() == run.GetID()))
                {
                    ditem.mDriver = driver;
                    this.mRuns.Items.RemoveAt(i);

                    ListViewItem item = new ListViewItem(new string[] { carClass.GetName(), driver.GetNumber() });
                    item.Tag = ditem;

                    try
                    {
                        this.mRuns.Items.Insert(i, item);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }

                    break;
                }
            }

            if (carClass == this.mCurrentCarClass)
            {
                this.mCurrentCarClass = null;
                this.SetupCarClass(carClass);
            }
        }

        /// <summary>
        /// Accepts three argument forms. A Driver is appended at the bottom with its state from
        /// IsStaged; an UpdateRun is reinserted at its stored index; a StagedRun is appended with
        /// its state judged for that run. Any other type throws at the StagedRun cast.
        /// </summary>
        private void StageDriver(object args)
        {
            Driver driver;
            Run toFinishRun;
            int index = this.mNextFinish.Rows.Count;
            if (args is Driver)
            {
                driver = (Driver)args;
                toFinishRun = null;
            }
            else if (args is UpdateRun)
            {
                driver = ((UpdateRun)args).mDriver;
                index = ((UpdateRun)args).mIndex;
                toFinishRun = null;
            }
            else
            {
                StagedRun stagedRun = (StagedRun)args;
                driver = stagedRun.mDriver;
                toFinishRun = stagedRun.mRun;
            }

            CarClass carClass = driver.GetClass();
            CarClass indexClass = driver.GetIndexClass();
            DriverPosition position = carClass.GetPosition(driver);
            DriverInfo driverInfo = driver.GetDriverInfo();
            object[] row = new object[7];
            row[0] = carClass.GetName();
            if (null != indexClass)
            {
                row[0] += "/" + indexClass.GetName();
            }

            bool staged;
            if (null != toFinishRun)
            {
                staged = driver.IsRunStaged(toFinishRun);
            }
            else
            {
                staged = driver.IsStaged();
            }

            // The "staged" or "course" second line is the same text that SetDriverStaged and
            // SetDriverOnCourse later rewrite.
            if (staged)
            {
                row[0] += "\nstaged";
            }
            else
            {
                row[0] += "\ncourse";
            }

            row[1] = driver.GetNumber();
            row[2] = position.mPosition;
            row[3] = driverInfo.mFirstName + " " + driverInfo.mLastName + "\n" + driverInfo.mCar;
            Run best = driver.GetBest();
            if (null != best)
            {
                row[4] = best.GetTimeStr(false);
            }
            else
            {
                row[4] = "-";
            }

            // The two Needs columns show the gap to the next position and to first at three
            // places, each with mMoveUp or mMoveFirst added in parentheses on a second line when
            // above 0.0005. Gaps of 0.0005 or less show "-".
            if (position.mUp > 0.0005)
            {
                row[5] = position.mUp.ToString("F3");
                if (0.0005 < position.mMoveUp)
                {
                    row[5] += "\n(" + position.mMoveUp.ToString("F3") + ")";
                }
            }
            else
            {
                row[5] = "-";
            }

            if (position.mFirst > 0.0005)
            {
                row[6] = position.mFirst.ToString("F3");
                if (0.0005 < position.mMoveFirst)
                {
                    row[6] += "\n(" + position.mMoveFirst.ToString("F3") + ")";
                }
            }
            else
            {
                row[6] = "-";
            }

            this.mNextFinish.Rows.Insert(index, row);
            // The DriverPosition Tag is read by FindNext, by AddFinish, and by FinishDriver as the
            // position held before the finish.
            this.mNextFinish.Rows[index].Tag = position;
        }

        /// <summary>
        /// Swaps the driver's row with the row above it, matching by GetID. The loop stops before
        /// index 0, so the top row never moves up.
        /// </summary>
        private void MoveUp(object args)
        {
            Driver driver = (Driver)args;
            for (int index = this.mNextFinish.Rows.Count - 1; index > 0; --index)
            {
                DriverPosition position = (DriverPosition)this.mNextFinish.Rows[index].Tag;
                if (position.mDriver.GetID() == driver.GetID())
                {
                    DataGridViewRow row = this.mNextFinish.Rows[index];
                    this.mNextFinish.Rows.RemoveAt(index);
                    this.mNextFinish.Rows.Insert(index - 1, row);
                    break;
                }
            }
        }

        /// <summary>
        /// Swaps the driver's row with the row below it; a driver already in the last row stays
        /// where it is.
        /// </summary>
        private void MoveDown(object args)
        {
            Driver driver = (Driver)args;
            for (int index = this.mNextFinish.Rows.Count - 1; index >= 0; --index)
            {
                DriverPosition position = (DriverPosition)this.mNextFinish.Rows[index].Tag;
                if (position.mDriver.GetID() == driver.GetID())
                {
                    if (index >= (this.mNextFinish.Rows.Count - 1))
                    {
                        break;
                    }

                    DataGridViewRow row = this.mNextFinish.Rows[index];
                    this.mNextFinish.Rows.RemoveAt(index);
                    this.mNextFinish.Rows.Insert(index + 1, row);
                    break;
                }
            }
        }

        public void UpdateFinish(Driver driver, Run run)
        {
            if (this.InvokeRequired)
                this.Invoke(() => { this.UpdateFinishInternal(driver, run); });
            else
                this.UpdateFinishInternal(driver, run);
        }

        public void ChangeDriver(Driver oldDriver, Driver driver, Run run, DriverPosition was)
        {
            if (this.InvokeRequired)
                this.Invoke(() => { this.ChangeDriverInternal(oldDriver, driver, run, was); });
            else
                this.ChangeDriverInternal(oldDriver, driver, run, was);
        }

        /// <summary>
        /// Chooses the UI action from the driver's previous state (staged, on course, or neither)
        /// and the new state, then posts it to run later on the UI thread. For example, staged then
        /// finished posts FinishDriver, and neither then staged or on course posts StageDriver.
        /// Pairs not listed, such as staged then staged, do nothing.
        /// </summary>
        public void ChangeDriverState(Driver driver, int state)
        {
            if (driver.WasStaged())
            {
                switch (state)
                {
                case Driver.STATE_ONCOURSE:
                    this.mSyncContext.Post(this.SetDriverOnCourse, driver);
                    break;

                case Driver.STATE_FINISHED:
                    this.mSyncContext.Post(this.FinishDriver, driver);
                    break;

                case Driver.STATE_NONE:
                    this.mSyncContext.Post(this.RemoveDriver, driver);
                    break;
                }
            }
            else if (driver.WasOnCourse())
            {
                switch (state)
                {
                case Driver.STATE_STAGED:
                    this.mSyncContext.Post(this.SetDriverStaged, driver);
                    break;

                case Driver.STATE_FINISHED:
                    this.mSyncContext.Post(this.FinishDriver, driver);
                    break;

                case Driver.STATE_NONE:
                    this.mSyncContext.Post(this.RemoveDriver, driver);
                    break;
                }
            }
            else
            {
                switch (state)
                {
                case Driver.STATE_STAGED:
                    this.mSyncContext.Post(this.StageDriver, driver);
                    break;

                case Driver.STATE_ONCOURSE:
                    this.mSyncContext.Post(this.StageDriver, driver);
                    break;
                }
            }
        }

        /// <summary>
        /// Only the move-up and move-down commands act; any other command value is ignored.
        /// </summary>
        public void DoCommand(Driver driver)
        {
            int command = driver.GetCommand();
            switch (command)
            {
                case DriverCommands.kMoveUp:
                    this.mSyncContext.Post(this.MoveUp, driver);
                    break;
                case DriverCommands.kMoveDown:
                    this.mSyncContext.Post(this.MoveDown, driver);
                    break;
            }
        }

        public void Waiting()
        {
            this.mWaiting = true;
        }

        public void DoneWaiting()
        {
            this.mWaiting = false;
        }

        /// <summary>
        /// Entering a row shows that driver's class with the driver selected; a RowIndex below 0 is
        /// ignored. WaitForDisplay and FinishDisplay are paired as in mRuns_SelectedIndexChanged.
        /// </summary>
        private void mNextFinish_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                bool lockHeld = false;

                if (!this.mWaiting)
                {
                    this.mEvent.WaitForDisplay();
                    lockHeld = true;
                }

                DriverPosition position = (DriverPosition)this.mNextFinish.Rows[e.RowIndex].Tag;
                if (null != position)
                {
                    this.SetupCarClass(position.mDriver.GetClass(), position.mDriver);
                }

                if (lockHeld)
                {
                    this.mEvent.FinishDisplay();
                }
            }
        }

        /// <summary>
        /// Shows the class of the most-recent row's now driver with that driver selected, using the
        /// same WaitForDisplay/FinishDisplay pairing; a row without a FinalRun Tag changes nothing.
        /// </summary>
        private void mMostRecent_RowEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                bool lockHeld = false;

                if (!this.mWaiting)
                {
                    this.mEvent.WaitForDisplay();
                    lockHeld = true;
                }

                FinalRun run = (FinalRun)this.mMostRecent.Rows[e.RowIndex].Tag;
                if (null != run)
                {
                    this.SetupCarClass(run.mNow.mDriver.GetClass(), run.mNow.mDriver);
                }

                if (lockHeld)
                {
                    this.mEvent.FinishDisplay();
                }
            }
        }
    }
}
