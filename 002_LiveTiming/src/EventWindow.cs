/*
 * Connects this program to a running Timing application over UDP and then relays each run change
 * to a web site as JSON posts. Setup repeats SetupNetwork until a station answers "Connect" or the
 * user cancels. The Event object then calls back into AddRun, UpdateRun, DeleteRun and Setup(name,
 * needReset). Each change is serialized and either posted at once or queued while another post is
 * in flight, and PostURI starts the next queued update when the in-flight count returns to zero.
 * Static fields let the static post methods reach the current event, window and cancel token, and
 * Reset replaces that token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TimingShared;

namespace LiveTiming
{
    public class EventWindow : Form
    {
        #region Member Data

        /// <summary>
        /// Key used both to encrypt the discovery request and to decrypt the station's reply.
        /// </summary>
        private const string kPassword = Crypto.kSharedKey;

        protected Event mEvent;
        readonly SynchronizationContext mSyncContext;
        /// <summary>
        /// Static copies set by the constructor, so that the static post methods can reach the
        /// event and log to the window. The most recently constructed window replaces earlier ones.
        /// </summary>
        static Event sEvent;
        static EventWindow sInstance;
        /// <summary>
        /// Reset cancels this source and replaces it. sCancelToken always holds the token of the
        /// current source, and each post captures it when it starts.
        /// </summary>
        private CancellationTokenSource mCancelTokenSource = new CancellationTokenSource();
        private static CancellationToken sCancelToken;
        /// <summary>
        /// Number of posts started and not yet counted down. It is compared with zero to decide
        /// whether an update is posted now or queued.
        /// </summary>
        static int sWebUpdatesRunning = 0;
        /// <summary>
        /// One client shared by every post in the process.
        /// </summary>
        private static readonly HttpClient gClient = new HttpClient();

        /// <summary>
        /// FIFO queue of JSON bodies and their page names. PostURI removes one entry each time a
        /// post finishes with the count at zero.
        /// </summary>
        static List<SendUpdate> sPendingUpdate = new List<SendUpdate>();
        /// <summary>
        /// Guards the in-flight count and the queue, which the notice thread, the UI thread and
        /// post continuations all change.
        /// </summary>
        static readonly object sUpdateLock = new object();

        private IContainer components;
        private TextBox mRuns;
        private Button mReset;

        #endregion

        #region Setup

        public EventWindow()
        {
            InitializeComponent();

            mSyncContext = AsyncOperationManager.SynchronizationContext;

            // The Event receives this form so that it can call the run and setup methods below.
            // The static fields are then pointed at this instance and at the first token.
            mEvent = new Event(this);
            sEvent = mEvent;
            sInstance = this;
            sCancelToken = mCancelTokenSource.Token;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EventWindow));
            mRuns = new TextBox();
            mReset = new Button();
            SuspendLayout();
            // 
            // mRuns
            // 
            mRuns.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            mRuns.Location = new Point(12, 12);
            mRuns.Multiline = true;
            mRuns.Name = "mRuns";
            mRuns.ReadOnly = true;
            mRuns.ScrollBars = ScrollBars.Both;
            mRuns.Size = new Size(646, 438);
            mRuns.TabIndex = 0;
            // 
            // mReset
            // 
            mReset.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            mReset.Location = new Point(12, 456);
            mReset.Name = "mReset";
            mReset.Size = new Size(75, 23);
            mReset.TabIndex = 1;
            mReset.Text = "Reset";
            mReset.UseVisualStyleBackColor = true;
            mReset.Click += new EventHandler(mReset_Click);
            // 
            // EventWindow
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(670, 491);
            Controls.Add(mReset);
            Controls.Add(mRuns);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "EventWindow";
            Text = "Form1";
            FormClosed += new FormClosedEventHandler(OnClosed);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false and closes the form when another process with the same executable name is
        /// running. Otherwise it retries discovery until it connects or the user presses Cancel, in
        /// which case it closes and returns false.
        /// </summary>
        public bool Setup()
        {
            Process[] processes =
                Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));
            // The process list includes this process, so a count above one means another copy is
            // running.
            if (processes.Count() > 1)
            {
                Close();

                return (false);
            }

            bool connected;
            do
            {
                connected = SetupNetwork();
                if (!connected)
                {
                    // The failure dialog lists local addresses for diagnosis. For example, three
                    // addresses give "multiple IP addresses:" followed by the first address, then
                    // ", " and each of the other two.
                    var     addrsList = IPHelper.GetAddressList();
                    var		version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                    string  errorMsg = "Version: " + version.FileVersion + "\n\n";
                    if (0 == addrsList.Count)
                    {
                        errorMsg += "This computer doesn't seem to have a network connection.";
                    }
                    else if (1 == addrsList.Count)
                    {
                        errorMsg += "This computer's IP address is " + addrsList[0].ToString();
                    }
                    else
                    {
                        errorMsg += "This computer has multiple IP addresses:\n" + addrsList[0].ToString();

                        for (int i = 1; i < addrsList.Count; i++)
                        {
                            errorMsg += ", " + addrsList[i].ToString();
                        }
                    }

                    if (DialogResult.Cancel == MessageBox.Show(
										errorMsg + "\n\nUnable to find a running Timing application. " +
										"Press OK to try again, Cancel to close.",
										"Is Timing running?", MessageBoxButtons.OKCancel))
                    {
                        Close();
                        break;
                    }
                }
            }
            while (!connected);

            return (connected);
        }

        /// <summary>
        /// Broadcasts an encrypted "Name~&lt;app name&gt;" request to the discovery address and
        /// port, and waits for a single reply. The result comes from mEvent.IsConnected rather than
        /// from the reply, so an existing connection still reports success when no station answers.
        /// </summary>
        public bool SetupNetwork()
        {
            UdpClient senderUDP = null;
            try
            {
                // With the 2-second timeouts, Receive throws when no station replies. The catch
                // below absorbs that and closes the socket.
                senderUDP = new UdpClient
                {
                    Client = { SendTimeout = 2000, ReceiveTimeout = 2000 }
                };
                byte[] sendBytes = Encoding.ASCII.GetBytes(Crypto.EncryptStringAES("Name~" + mEvent.GetAppName(), kPassword));
                // Any:0 is only a placeholder, because Receive overwrites ep with the replying
                // station's address.
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                senderUDP.EnableBroadcast = true;
                senderUDP.Send(sendBytes, sendBytes.Length, new IPEndPoint(EventBase.GetDiscoveryAddress(), EventBase.kPort));
                byte[] responseBytes = senderUDP.Receive(ref ep);
                // Decryption or parsing failures throw, and the catch below swallows them like a
                // timeout.
                string[] response = Crypto.DecryptStringAES(Encoding.ASCII.GetString(responseBytes), kPassword).Split('~');
                if ("Connect" == response[0])
                {
                    // A reply such as "Connect~a~b~c~v" has five parts, so its fifth part is
                    // version-checked. A four-part reply skips the check, and one with fewer parts
                    // throws at response[3] and is swallowed.
                    if (4 < response.Length)
                    {
                        var version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                        EventBase.CheckVersion(response[4], "", version.FileVersion);
                    }
                    mEvent.Connect(response[1], response[2], response[3]);
                }
                senderUDP.Close();
            }
            catch
            {
                // Squash
                senderUDP?.Close();
            }

            if (mEvent.IsConnected())
            {
                AddMessage("Connected.");
                return (true);
            }

            AddMessage("Failed to connect.");
            return (false);
        }

        /// <summary>
        /// Posts one body and returns the response text, or an empty string on failure or
        /// cancellation. After logging the outcome, it starts the next queued update if nothing
        /// else is in flight, which chains queued posts one after another.
        /// </summary>
        static async Task<string> PostURI(Uri u, HttpContent c, CancellationToken cancelToken)
        {
            string  response = string.Empty;
            HttpResponseMessage result = null;
            try
            {
                result = await gClient.PostAsync(u, c, cancelToken);
            }
            catch (Exception) when (!cancelToken.IsCancellationRequested)
            {
                // A site that cannot be reached fails the post like an error status. Posts that
                // Reset cancelled are not counted down, because Reset has cleared the count.
            }
            // The in-flight count drops as soon as the response status arrives, before the body is
            // read, so the next queued post can start while this one is still reading. A post that
            // Reset cancelled, even one whose response had arrived, is not counted down either.
            lock (sUpdateLock)
            {
                if (!cancelToken.IsCancellationRequested)
                {
                    Interlocked.Decrement(ref sWebUpdatesRunning);
                }
            }
            // result stays null when PostAsync threw, so this branch also covers unreachable
            // sites.
            if (null != result && result.IsSuccessStatusCode)
            {
                response = await result.Content.ReadAsStringAsync();
                sInstance.AddMessage("Finished '" + u.AbsolutePath + "' " + result.StatusCode);
            }
            else
            {
                // With no response, the status part of the message is empty.
                sInstance.AddMessage("Failed to access web '" + u.AbsolutePath + "' " + result?.StatusCode);
            }

            lock (sUpdateLock)
            {
                // Only one queued update is started per finished post, and only when the count is
                // back to zero. If two posts are in flight, the first to finish leaves the queue
                // alone.
                if ((0 == sWebUpdatesRunning) && (0 < sPendingUpdate.Count()))
                {
                    SendUpdate nextUpdate = sPendingUpdate[0];
                    sPendingUpdate.RemoveAt(0);
                    DoSendResult(nextUpdate.data, nextUpdate.page);
                }
            }

            return response;
        }

        /// <summary>
        /// Posts data to the site string with the page name appended, with no separator added
        /// between them. Callers in this class hold sUpdateLock, so the increment here and their
        /// zero check cannot interleave with PostURI's dequeue.
        /// </summary>
        static void DoSendResult(string data, string page)
        {
            string path = sEvent.mOptions.mSite + page;
            try
            {
                var                dataUrl = new Uri(path);
                HttpContent        dataContent = new StringContent(data, Encoding.UTF8, "text/plain");
                // The count goes up only after the Uri and the content are built. If the site path
                // is not a valid Uri, the update is dropped and the count is unchanged. The post
                // keeps the token of the count it was counted in.
                CancellationToken cancelToken = sCancelToken;
                Interlocked.Increment(ref sWebUpdatesRunning);
                // The task is not awaited, so PostURI's result and any later exception are not
                // observed here.
                Task.Run(() => { return PostURI(dataUrl, dataContent, cancelToken); });
            }
            catch
            {
                // Squash
            }
        }

        /// <summary>
        /// Sends the index snapshot to pax.php, or queues it behind the posts in flight.
        /// </summary>
        private void UpdateIndex()
        {
            string data = Newtonsoft.Json.JsonConvert.SerializeObject(mEvent.GetIndex());
            lock (sUpdateLock)
            {
                if (0 == sWebUpdatesRunning)
                {
                    DoSendResult(data, "pax.php");
                }
                else
                {
                    sPendingUpdate.Add(new SendUpdate(data, "pax.php"));
                }
            }
        }

        /// <summary>
        /// Builds a LiveEvent holding only the single changed run and sends it to update.php, or
        /// queues it. A null run sends nothing. When the event needs an index update, the index is
        /// sent or queued after the run, so it follows the run in queue order.
        /// </summary>
        private void SendResult(Driver driver, Run run, bool remove = false)
        {
            if (null != run)
            {
                LiveEvent liveEvent = new LiveEvent()
                {
                    eventName = mEvent.mOptions.mName,
                    season = mEvent.mOptions.mSeasonName
                };

                // Any course ID other than the first course's ID is labelled with the second
                // course's name.
                if (mEvent.mOptions.mCourse1ID == run.GetCourse())
                {
                    liveEvent.course = mEvent.mOptions.mCourse1Name;
                }
                else
                {
                    liveEvent.course = mEvent.mOptions.mCourse2Name;
                }

                List<string> otherCourses = new List<string>();
                // With more than one course, otherCourses names the course that the run is not on.
                // Otherwise it is empty.
                if (mEvent.mOptions.mCourseCount > 1)
                {
                    if (run.GetCourse() == mEvent.mOptions.mCourse1ID)
                    {
                        otherCourses.Add(mEvent.mOptions.mCourse2Name);
                    }
                    else
                    {
                        otherCourses.Add(mEvent.mOptions.mCourse1Name);
                    }
                }
                liveEvent.otherCourses = otherCourses.ToArray();

                liveEvent.split1 = mEvent.mOptions.mSplit1;
                liveEvent.split1Name = mEvent.mOptions.mSplit1Name;
                liveEvent.split2 = mEvent.mOptions.mSplit2;
                liveEvent.split2Name = mEvent.mOptions.mSplit2Name;

                List<LiveTimingRun> runs = new List<LiveTimingRun>();
                LiveTimingRun entry = new LiveTimingRun();

                DriverInfo info = driver.GetDriverInfo();
                DateTime whenTime = run.GetCreated();
                // Seconds since midnight of the run's creation time. For example, 13:05:30 gives
                // (13*60+5)*60+30 = 47130.
                entry.when = ((whenTime.Hour * 60) + whenTime.Minute) * 60 + whenTime.Second;
                entry.carClass = driver.GetClass().GetName();
                // An index class, when present, supplies both the class name and the factor.
                // Without one, indexClass is empty and the factor comes from the car class,
                // formatted with three decimals, so 0.8 becomes "0.800".
                CarClass klass = driver.GetIndexClass();
                if (null != klass)
                {
                    entry.indexClass = klass.GetName();
                    entry.index = klass.GetIndex().ToString("F3");
                }
                else
                {
                    entry.indexClass = "";
                    entry.index = driver.GetClass().GetIndex().ToString("F3");
                }
                entry.car = driver.GetNumber();
                entry.driver = info.mFirstName + " " + info.mLastName;
                entry.runNumber = driver.GetRunNumber(run.GetCourse(), run);
                entry.runID = run.GetID();
                // The heat is taken from the event's current run group. GetLiveEvent instead uses
                // each run's own group.
                entry.heat = mEvent.GetRunGroup().GetName();
                entry.time = run.GetRawTimeStr(false);
                entry.cones = run.GetCones();
                entry.gates = run.GetGates();
                // True only when the call comes from DeleteRun.
                entry.remove = remove;
                entry.dnf = run.GetDNF();
                // Only all-runs scoring (kUseAllRuns) turns best-run scoring off.
                entry.useBest = mEvent.mOptions.mUseRuns != Options.kUseAllRuns;
                entry.split1 = run.GetSplit1Str();
                entry.split2 = run.GetSplit2Str();
                runs.Add(entry);
                liveEvent.useGates = mEvent.mOptions.mUseGate;
                liveEvent.runs = runs.ToArray();
                string data = Newtonsoft.Json.JsonConvert.SerializeObject(liveEvent);
                lock (sUpdateLock)
                {
                    if (0 == sWebUpdatesRunning)
                    {
                        DoSendResult(data, "update.php");
                    }
                    else
                    {
                        sPendingUpdate.Add(new SendUpdate(data, "update.php"));
                    }
                }
                if (mEvent.NeedIndexUpdate())
                {
                    UpdateIndex();
                }
            }
        }

        public void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Builds a full snapshot of every driver's runs on one course. Each entry has remove false
        /// and the heat of its own run group. Its run fields match those built by SendResult.
        /// </summary>
        private LiveEvent GetLiveEvent(int course, string courseName)
        {
            List<LiveTimingRun> runs = new List<LiveTimingRun>();
            foreach (Driver driver in mEvent.GetDrivers())
            {
                foreach (Run run in driver.GetRuns(course))
                {
                    RunGroup rungroup = run.GetRunGroup();
                    DriverInfo info = driver.GetDriverInfo();
                    LiveTimingRun entry = new LiveTimingRun();
                    DateTime whenTime = run.GetCreated();
                    entry.when = ((whenTime.Hour * 60) + whenTime.Minute) * 60 + whenTime.Second;
                    entry.carClass = driver.GetClass().GetName();
                    CarClass klass = driver.GetIndexClass();
                    if (null != klass)
                    {
                        entry.indexClass = klass.GetName();
                        entry.index = klass.GetIndex().ToString("F3");
                    }
                    else
                    {
                        entry.indexClass = "";
                        entry.index = driver.GetClass().GetIndex().ToString("F3");
                    }
                    entry.car = driver.GetNumber();
                    entry.driver = info.mFirstName + " " + info.mLastName;
                    entry.runNumber = driver.GetRunNumber(run.GetCourse(), run);
                    entry.runID = run.GetID();
                    entry.heat = rungroup.GetName();
                    entry.time = run.GetRawTimeStr(false);
                    entry.split1 = run.GetSplit1Str();
                    entry.split2 = run.GetSplit2Str();
                    entry.cones = run.GetCones();
                    entry.gates = run.GetGates();
                    entry.remove = false;
                    entry.dnf = run.GetDNF();
                    entry.useBest = mEvent.mOptions.mUseRuns != Options.kUseAllRuns;
                    runs.Add(entry);
                }
            }
            
            LiveEvent liveEvent = new LiveEvent()
                {
                    eventName = mEvent.mOptions.mName,
                    season = mEvent.mOptions.mSeasonName,
                    useGates = mEvent.mOptions.mUseGate,
                    course = courseName,
                    split1 = mEvent.mOptions.mSplit1,
                    split2 = mEvent.mOptions.mSplit2,
                    split1Name = mEvent.mOptions.mSplit1Name,
                    split2Name = mEvent.mOptions.mSplit2Name
                };
            List<string> otherCourses = new List<string>();
            if (mEvent.mOptions.mCourseCount > 1)
            {
                // This lists the course that the course passed in is not.
                if (course == mEvent.mOptions.mCourse1ID)
                {
                    otherCourses.Add(mEvent.mOptions.mCourse2Name);
                }
                else
                {
                    otherCourses.Add(mEvent.mOptions.mCourse1Name);
                }
            }
            liveEvent.otherCourses = otherCourses.ToArray();

            liveEvent.runs = runs.ToArray();

            return (liveEvent);
        }

        /// <summary>
        /// Posts a full snapshot of the first course to reset.php, then one of the second course
        /// when there is more than one course. It then sends the index when the event uses one.
        /// </summary>
        private void ResetWeb()
        {
            AddMessage("Reset");
            string data = Newtonsoft.Json.JsonConvert.SerializeObject 
									(GetLiveEvent(mEvent.mOptions.mCourse1ID, mEvent.mOptions.mCourse1Name));
            string path = mEvent.mOptions.mSite + "reset.php";
            try
            {
                var                dataUrl = new Uri(path);
                HttpContent        dataContent = new StringContent(data, Encoding.UTF8, "text/plain");
                CancellationToken cancelToken = sCancelToken;
                // Unlike queued updates, these reset posts start immediately without checking the
                // in-flight count or taking sUpdateLock. Each post still adds to the count.
                Interlocked.Increment(ref sWebUpdatesRunning);
                Task.Run(() => { return PostURI(dataUrl, dataContent, cancelToken); });
            }
            catch
            {
                // Squash
            }
           
            if (mEvent.mOptions.mCourseCount > 1)
            {
                data = Newtonsoft.Json.JsonConvert.SerializeObject
									(GetLiveEvent(mEvent.mOptions.mCourse2ID, mEvent.mOptions.mCourse2Name));
                path = mEvent.mOptions.mSite + "reset.php";
                try
                {
                    var                dataUrl = new Uri(path);
                    HttpContent        dataContent = new StringContent(data, Encoding.UTF8, "text/plain");
                    CancellationToken cancelToken = sCancelToken;
                    Interlocked.Increment(ref sWebUpdatesRunning);
                    Task.Run(() => { return PostURI(dataUrl, dataContent, cancelToken); });
                }
                catch
                {
                    // Squash
                }
            }

            if (mEvent.UseIndex())
            {
                UpdateIndex();
            }
        }

        /// <summary>
        /// Post continuations call this off the UI thread, so the append is marshalled with Invoke,
        /// which blocks the caller until the text is added.
        /// </summary>
        public void AddMessage(string message)
        {
            if (InvokeRequired)
            {
                Invoke(new System.Windows.Forms.MethodInvoker(() => { mRuns.AppendText(message + "\r\n"); }));
            }
            else
            {
                mRuns.AppendText(message + "\r\n");
            }
        }

        public void AddRun(Driver driver, Run run)
        {
            AddMessage("Adding run for driver " + driver.GetStr(false, true));

            SendResult(driver, run, false);
        }

        public void UpdateRun(Driver driver, Run run)
        {
            AddMessage("Updating run for driver " + driver.GetStr(false, true));

            SendResult(driver, run, false);
        }

        /// <summary>
        /// Deletion goes through the same single-run post as adds and updates, with remove set so
        /// the receiving page can drop the run.
        /// </summary>
        public void DeleteRun(Driver driver, Run run)
        {
            AddMessage("Deleting run for driver " + driver.GetStr(false, true));

            SendResult(driver, run, true);
        }

        /// <summary>
        /// Sets the window title to the name, when one is given, followed by the file version. The
        /// web reset happens only when a run group exists and needReset is set. The index is then
        /// updated when the event asks for it.
        /// </summary>
        protected void SetupInternal(string name, bool needReset)
        {
            var		version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            if (null == name)
            {
                Text = version.FileVersion;
            }
            else
            {
                Text = name + " " + version.FileVersion;
            }
            RunGroup group = mEvent.GetRunGroup();
            if (null != group)
            {
                group.GetRuns();
                if (needReset)
                {
                    ResetWeb();
                }
            }

            if (mEvent.NeedIndexUpdate())
            {
                UpdateIndex();
            }
        }

        /// <summary>
        /// Runs the setup on the UI thread, because it sets the title and is called from the Event.
        /// </summary>
        public void Setup(string name, bool needReset)
        {
            if (InvokeRequired)
            {
                Invoke(new System.Windows.Forms.MethodInvoker(() => { SetupInternal(name, needReset); }));
            }
            else
            {
                SetupInternal(name, needReset);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Ends the whole process with exit code 1 as soon as the window closes.
        /// </summary>
        private void OnClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
            Environment.Exit(1);
        }

        #endregion

        /// <summary>
        /// The count, queue and token are changed together under the lock, so a finishing post sees
        /// either the old state or the cleared one. The event reset runs after the lock is
        /// released.
        /// </summary>
        private void mReset_Click(object sender, EventArgs e)
        {
            // Cancelling ends the posts that are in flight. The count and queue are cleared
            // directly, because cancelled posts are not counted down.
            lock (sUpdateLock)
            {
                mCancelTokenSource.Cancel();
                sWebUpdatesRunning = 0;
                sPendingUpdate.Clear();
                // A fresh source is needed, because posts started after the reset would otherwise
                // capture an already-cancelled token and never be counted down.
                mCancelTokenSource = new CancellationTokenSource();
                sCancelToken = mCancelTokenSource.Token;
            }
            mEvent.Reset();
        }
    }
}
