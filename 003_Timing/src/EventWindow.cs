/*
 * Runs the main timing station window: it joins or prepares a shared database, stages cars into a
 * grid of runs, turns serial timer records into starts, finishes and splits, and imports entry
 * lists from CSV and fixed-width files. Setup must finish first, since SetVisibleCore keeps the
 * form hidden until mReady is set and FillRuns does nothing while mInSetup is set. Serial data
 * arrives on port threads and is posted through mSyncContext to the UI thread. Started runs wait
 * in mRunningTimes, oldest first, until finishes move them to mFinishedTimes, and the mChanging
 * counter keeps OnCellChanged from treating code-made grid writes as user edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

using Microsoft.Win32;

using NetFwTypeLib;

using WMPLib;

using ScannerInputDLL;

using TimingShared;

namespace Timing
{
    public class EventWindow : Form, IScanner
    {
        /// <summary>
        /// Starts true and turns false in FindExisting once another station answers Connect;
        /// IsInitialConnection hands the flag to callers.
        /// </summary>
        private bool mInitialConnection = true;

        /// <summary>
        /// True while Setup runs; FillRuns returns at once while it is set, so the grid is filled
        /// at the end of Setup rather than on each list rebinding during it.
        /// </summary>
        protected bool mInSetup = true;
        /// <summary>
        /// Timer port, or null while no timer is open; SetReadOnly tests it to choose between the
        /// time labels and the no-timer label.
        /// </summary>
        protected SerialPort mPort;
        /// <summary>
        /// Serial scanner port, or null while closed; the scanner COM menu items are enabled and
        /// disabled around it.
        /// </summary>
        protected SerialPort mScanner;
        protected Event mEvent;
        /// <summary>
        /// Characters of the current timer record gathered so far. DataReceived can deliver a
        /// record in pieces, so the text is kept across calls until a CR or LF completes it.
        /// </summary>
        protected string mSerialData;
        /// <summary>
        /// Captured on the UI thread in the constructor; the serial handlers post parsed records
        /// through it so Start, Finish and the split handlers touch the grid on that thread.
        /// </summary>
        private readonly SynchronizationContext mSyncContext;

        /// <summary>
        /// Runs from construction on; Ctrl+G and Ctrl+H feed its elapsed milliseconds to Start and
        /// Finish as if they came from a timer.
        /// </summary>
        protected Stopwatch mWatch = new Stopwatch();

        private readonly ScannerInput mScannerInput;

        /// <summary>
        /// Open editor windows, or null. Each menu handler opens one only while its field is null,
        /// and the matching Close method clears the field when the window goes, so a second click
        /// does not open a second editor.
        /// </summary>
        protected EditClasses mEditClasses;
        protected EditDrivers mEditDrivers;
        protected EditRunGroups mEditRunGroups;

        protected Validate mValidate;

        /// <summary>
        /// Scanner setup dialog while it is open; the menu handler clears it after the modal call
        /// returns, and SetupDone can close it first.
        /// </summary>
        protected Form mSetup;

        /// <summary>
        /// Count of code-made grid writes in progress. Every such write is wrapped in ++ and --,
        /// and OnCellChanged acts only when it is 0, so values set by code are not handled as user
        /// edits.
        /// </summary>
        protected int mChanging;

        /// <summary>
        /// Chooses which timer channel starts a run: while false, A records start and B records
        /// finish; while true, the reverse.
        /// </summary>
        protected bool mSwapped;

        protected FinishTimes mFinishTimes;
        protected Shortcuts mShortcuts;

        /// <summary>
        /// Start times of runs on course, oldest first. Finish takes index 0 and UndoFinish puts a
        /// time back at index 0, so finishes pair with starts in the order the cars left.
        /// </summary>
        private List<RunTime> mRunningTimes = new List<RunTime>();
        /// <summary>
        /// Completed start and finish pairs, newest last; UndoFinish takes its time from the end,
        /// and the FinishTimes window is kept in step with the list.
        /// </summary>
        private List<RunTime> mFinishedTimes = new List<RunTime>();

        /// <summary>
        /// UI-thread timer that FillRuns starts at 100 ms; each tick runs TimerEvent to refresh the
        /// elapsed time of cars on course.
        /// </summary>
        private System.Windows.Forms.Timer mTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Sound players loaded in the constructor; the start and finish sounds play only when the
        /// event options turn sound on, and the scan sounds mark accepted and refused scans.
        /// </summary>
        WMPLib.WindowsMediaPlayer mStartSound;
        WMPLib.WindowsMediaPlayer mFinishSound;

        WMPLib.WindowsMediaPlayer mScanSuccess;
        WMPLib.WindowsMediaPlayer mScanFail;

        /// <summary>
        /// Local time of day minus the timer's time of day, in milliseconds, as measured at the
        /// last timer start. Manual starts and finishes subtract it from local time, so they fall
        /// on the timer's clock.
        /// </summary>
        int mTimeOffset = 0;

        private Splash mSplash;

        /// <summary>
        /// False until Setup ends; SetVisibleCore passes false to the base while it is false, so
        /// the form cannot show before setup is done.
        /// </summary>
        bool mReady = false;

        /// <summary>
        /// Static copy of mEvent, set in the constructor, so the static exception handlers have a
        /// log to write to.
        /// </summary>
        private static Event sEvent;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label mRunGroupLabel;
        private System.Windows.Forms.ComboBox mRunGroup;
        private System.Windows.Forms.Label mTime;
        private System.Windows.Forms.Label mNoTimer;
        private System.Windows.Forms.TextBox mNextCar;
        private System.Windows.Forms.Button mStage;
        private System.Windows.Forms.MenuStrip EventMenu;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem timerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem OpenTimerMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CloseTimerItem;
        private System.Windows.Forms.ToolStripMenuItem importToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem MSREventMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditEventMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditClassesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditDriversMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditRunGroupsMenuItem;
        private System.Windows.Forms.ToolStripMenuItem EditAuditGridMenuItem;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ComboBox mCourse;
        private System.Windows.Forms.Label mCourseLabel;
        private System.Windows.Forms.DataGridView mRuns;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem currentCourseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem allCoursesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resultsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem swapStartFinishToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetEventToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem preferencesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scannerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem prontoEventToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gridToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importEventToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportEventToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setupScannerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetScannerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem seasonToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem seasonEditToolStripMenuItem;
        private System.Windows.Forms.Label mRunningTime;
        private System.Windows.Forms.ToolStripMenuItem showFinishTimesToolStripMenuItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn Num;
        private System.Windows.Forms.DataGridViewTextBoxColumn Class;
        private System.Windows.Forms.DataGridViewTextBoxColumn RunStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn Split1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Split2;
        private System.Windows.Forms.DataGridViewTextBoxColumn RunPenalty;
        private System.Windows.Forms.DataGridViewTextBoxColumn RunCount;
        private System.Windows.Forms.DataGridViewTextBoxColumn DriverName;
        private System.Windows.Forms.DataGridViewTextBoxColumn CarDesc;
        private System.Windows.Forms.ToolStripMenuItem cOMToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.Label mTimeCar;
        private System.Windows.Forms.ToolStripMenuItem shortcutsToolStripMenuItem;

        /// <summary>
        /// Builds the controls and sound players, ties scanner input to this window's handle,
        /// creates the event and starts the stopwatch. The form stays hidden afterwards: Setup must
        /// run to connect a database and choose an event before mReady lets it show.
        /// </summary>
        public EventWindow()
        {
            InitializeComponent();

            mValidate = new Validate(this);

            // Setting URL on a Windows Media Player object starts playback by default, so each
            // player is stopped right after loading and played later through controls.play.
            mStartSound = new WMPLib.WindowsMediaPlayer();
            mStartSound.URL = "start.mp3";
            mStartSound.controls.stop();
            mFinishSound = new WMPLib.WindowsMediaPlayer();
            mFinishSound.URL = "finish.mp3";
            mFinishSound.controls.stop();

            mScanSuccess = new WMPLib.WindowsMediaPlayer();
            mScanSuccess.URL = "bell.mp3";
            mScanSuccess.controls.stop();
            mScanFail = new WMPLib.WindowsMediaPlayer();
            mScanFail.URL = "buzz.mp3";
            mScanFail.controls.stop();

            // Read here because the constructor runs on the UI thread; the serial handlers,
            // running on port threads, need this context to post work back.
            mSyncContext = AsyncOperationManager.SynchronizationContext;

            mTime.Visible = false;
            mTimeCar.Visible = false;

            // Reading Handle creates the window handle now, before the form is shown, so the
            // scanner input can be bound to it.
            mScannerInput = new ScannerInput(Handle, this, false);
            mScannerInput.AddMessageFilter();

            // sEvent lets ThreadException and UnhandledException reach this event's log.
            mEvent = new Event(this);
            sEvent = mEvent;

            mWatch.Start();

            // Called with nulls to put the scanner COM menu into its closed state: Open enabled,
            // Close disabled.
            closeToolStripMenuItem_Click(null, null);

            mSplash = new Splash(this);
            mSplash.Show();
        }

        /// <summary>
        /// Matches by substring, so any existing rule whose name contains the text counts as
        /// present.
        /// </summary>
        private bool FindFirewallRule(INetFwPolicy2 fwPolicy2, string name)
        {
            foreach (INetFwRule rule in fwPolicy2.Rules)
            {
                if (rule.Name.Contains(name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds inbound allow rules for TCP port 5432 and for the UDP port in EventBase.kPort, on
        /// the domain, private and public profiles, for whichever of the two named rules is
        /// missing. Returns true when both exist or the adds succeed. Any exception while adding,
        /// such as lacking rights, shows the run-as-administrator message and returns false, which
        /// makes Setup close the window.
        /// </summary>
        private bool AddFirewallRules()
        {
            INetFwPolicy2 fwPolicy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

            bool dbRule = FindFirewallRule(fwPolicy2, "SelbeBex PostgreSQL");
            bool udpRule = FindFirewallRule(fwPolicy2, "SelbeBex UDP");

            if (!dbRule || !udpRule)
            {
                try
                {
                    INetFwRule2 inboundRule;

                    INetFwPolicy2 fwPolicy22 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                    if (!dbRule)
                    {
                        inboundRule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                        inboundRule.Enabled = true;
                        inboundRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                        inboundRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_TCP;
                        inboundRule.LocalPorts = "5432";
                        inboundRule.Name = "SelbeBex PostgreSQL";
                        inboundRule.Profiles = (int)(NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_DOMAIN |
                                                     NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_PRIVATE |
                                                     NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_PUBLIC);
                        fwPolicy22.Rules.Add(inboundRule);
                    }

                    if (!udpRule)
                    {
                        inboundRule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                        inboundRule.Enabled = true;
                        inboundRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                        inboundRule.Protocol = (int)NET_FW_IP_PROTOCOL_.NET_FW_IP_PROTOCOL_UDP;
                        inboundRule.LocalPorts = EventBase.kPort.ToString();
                        inboundRule.Name = "SelbeBex UDP";
                        inboundRule.Profiles = (int)(NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_DOMAIN |
                                                     NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_PRIVATE |
                                                     NET_FW_PROFILE_TYPE_.NET_FW_PROFILE_PUBLIC);
                        fwPolicy22.Rules.Add(inboundRule);
                    }
                }
                catch
                {
                    MessageBox.Show("Please run again as an administrator to get things ready.");

                    return false;
                }
            }

            return true;
        }

        private bool AddDBRules()
        {
            int count = 0;
            string path = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\PostgreSQL";

            try
            {
                string[] versions = Directory.GetDirectories(path);
                foreach (string version in versions)
                {
                    string filename = version + "\\data\\pg_hba.conf";

                    try
                    {
                        StreamReader reader = new StreamReader(filename);
                        char[] split = new char[] { ' ', '\t' };
                        bool found10 = false;
                        bool found172 = false;
                        bool found192 = false;
                        while (reader.Peek() >= 0)
                        {
                            string line = reader.ReadLine()!.Trim();

                            // Blank lines and lines starting with # are skipped.
                            if (line.Length > 0 && line[0] != '#')
                            {
                                // Spaces become tabs, then the loop below replaces double tabs
                                // until the text stops changing, so any run of blanks becomes one
                                // tab; a line with several spaces between host, all, all, the
                                // address and md5 ends with single tabs between those five fields.
                                line = line.Replace(' ', '\t');
                                string current = line.Replace("\t\t", "\t");

                                for (; current != line; line = current, current = line.Replace("\t\t", "\t"))
                                {
                                }

                                string[] parts = line.Split(split);

                                // Field 0 is the connection type, 1 the database and 3 the
                                // address; a line with fewer than four fields throws here, and the
                                // per-version catch then leaves this file uncounted.
                                if ("host" == parts[0] && "all" == parts[1])
                                {
                                    string[] ips = parts[3].Split(new char[] { '.', '/' });

                                    if (ips.Length == 5)
                                    {
                                        if ("10" == ips[0])
                                        {
                                            if ("8" == ips[4])
                                            {
                                                found10 = true;
                                            }
                                        }
                                        else if ("172" == ips[0])
                                        {
                                            // A 172 line counts only with a /12 prefix and a
                                            // second octet from 16 to 31.
                                            if ("12" == ips[4])
                                            {
                                                int secondIP = Convert.ToInt32(ips[1]);
                                                if (secondIP >= 16 && secondIP < 32)
                                                {
                                                    found172 = true;
                                                }
                                            }
                                        }
                                        else if ("192" == ips[0] && "168" == ips[1] && "16" == ips[4])
                                        {
                                            found192 = true;
                                        }
                                    }
                                }
                            }
                        }
                        reader.Close();

                        // All three ranges are present, so the file is counted and left unchanged.
                        if (found10 && found172 && found192)
                        {
                            count++;
                            continue;
                        }

                        // Add the entries we need
                        try
                        {
                            // Appends only the missing ranges, each as a host line for all
                            // databases and users with md5 password checking, then counts the
                            // file.
                            StreamWriter writer = System.IO.File.AppendText(filename);
                            if (!found10)
                            {
                                writer.WriteLine("host\tall\tall\t10.0.0.0/8\tmd5");
                            }

                            if (!found172)
                            {
                                writer.WriteLine("host\tall\tall\t172.16.0.0/12\tmd5");
                            }

                            if (!found192)
                            {
                                writer.WriteLine("host\tall\tall\t192.168.0.0/16\tmd5");
                            }
                            writer.Close();

                            count++;
                            continue;
                        }
                        catch
                        {
                        }

                        // Reached only when the append threw; Setup then closes the window.
                        return false;

                    }
                    catch
                    {
                    }
                }

                // A version whose file could not be read or parsed was never counted, so the user
                // is warned that stations on other computers may fail to connect.
                if (count != versions.Length)
                {
                    MessageBox.Show("We couldn't tell if the database can handle connections from other computers. Running SelbeBex applications on other computers might not work.");
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Asks for the database administrator password, connects to template1 as postgres and has
        /// the event create its database; nothing happens when the dialog is cancelled or the
        /// connection fails. Setup calls it after the first open of the timing database fails and
        /// then tries that open again.
        /// </summary>
        private void CreateDatabase()
        {
            GetPassword getpassword = new GetPassword();
            if (DialogResult.OK == getpassword.ShowDialog())
            {
                string password = getpassword.Password();
                string connectstring = "User Id=postgres;password=" + password + ";Database=template1";
                bool opened = mEvent.OpenDatabase(connectstring, "", false);
                if (opened)
                {
                    mEvent.CreateDatabase();
                }
            }
        }

        public void Reset()
        {
            mCourse.DataSource = null;
            mRunGroup.DataSource = null;
        }

        public void WriteLog(string message)
        {
            mEvent.WriteLog(message);
        }

        /// <summary>
        /// Handles the text of one scan. A scan that finds no driver, or a driver already staged or
        /// on course, gets the fail sound; otherwise the driver is marked as not auto-created, gets
        /// the success sound and is staged as a new bottom row.
        /// </summary>
        public void HandleScanner(string message)
        {
            Driver driver = mEvent.FindDriver(message, true, false);
            if (driver == null)
            {
                mScanFail.controls.play();
            }
            else
            {
                driver.SetAutoCreated(false);
                if (driver.IsStaged() || driver.IsOnCourse())
                {
                    mScanFail.controls.play();
                }
                else
                {
                    mScanSuccess.controls.play();
                    StageDriver(driver);
                }
            }
        }

        public bool IsInitialConnection()
        {
            return mInitialConnection;
        }

        /// <summary>
        /// Asks other stations whether one already serves an event. It sends one encrypted Name
        /// request to the discovery address and waits up to two seconds; a reply whose first field
        /// is Connect carries three more fields that ConnectExisting uses to join, and SetEvent
        /// then applies the returned options. A timeout, send failure or malformed reply lands in
        /// the empty catch and returns false, and Setup then prepares its own database.
        /// </summary>
        public bool FindExisting()
        {
            bool connected = false;
            UdpClient client = null;
            
            try
            { 
                client = new UdpClient();
                client.Client.SendTimeout = 2000;
                client.Client.ReceiveTimeout = 2000;

                // The request is the text Name~ plus this application's name, encrypted with the
                // shared key and sent as ASCII bytes; the reply is decrypted the same way.
                byte[] ask = Encoding.ASCII.GetBytes(Crypto.EncryptStringAES("Name~"+ mEvent.GetAppName(), Crypto.kSharedKey));

                IPEndPoint ep = new IPEndPoint(IPAddress.Any, 0);

                client.EnableBroadcast = true;

                // Send to the discovery address
                client.Send(ask, ask.Length, new IPEndPoint(TimingShared.EventBase.GetDiscoveryAddress(), TimingShared.EventBase.kPort));

                // Wait for Reply
                byte[] result = client.Receive(ref ep);

                // Replies are ~-separated fields, e.g. Connect~a~b~c gives answer[0] Connect and
                // three values for ConnectExisting; a Connect reply with fewer fields throws and
                // counts as no answer.
                string[] answer = Crypto.DecryptStringAES(Encoding.ASCII.GetString(result), Crypto.kSharedKey).Split('~');

                if ("Connect" == answer[0])
                {
                    mInitialConnection = false;

                    Options options = mEvent.ConnectExisting(answer[1], answer[2], answer[3]);

                    SetEvent(options);

                    connected = true;
                }
            }
            catch
            {
            }
            finally
            {
                // Closed also when no station answers in time or the answer is no Connect.
                client?.Close();
            }

            return connected;
        }

        /// <summary>
        /// Before Setup sets mReady the base receives false whatever Show or Visible asked for, so
        /// the window cannot appear early.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(mReady ? value : mReady);
        }

        /// <summary>
        /// Shows the licence agreement; on OK the accepted version is stored in the user's registry
        /// key and true is returned, otherwise the window closes and false is returned.
        /// </summary>
        public bool EULA(string version)
        {
            EULA eula = new EULA();
            if (DialogResult.OK == eula.ShowDialog())
            {
                Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", "EULA", version);
                return true;
            }
            Close();

            return false;
        }

        /// <summary>
        /// Runs when validation fails: on OK the entered code goes to Validate.EnteredCode and true
        /// is returned; on cancel the Disabled dialog shows and false is returned. True only means
        /// a code was entered, so Setup checks IsValid again later.
        /// </summary>
        bool NotValid()
        {
            bool enter = false;
            NotValid notValid = new NotValid();
            if (notValid.ShowDialog() == DialogResult.OK)
            {
                enter = true;

                mValidate.EnteredCode();
            }
            else
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
            }

            return enter;
        }
        /// <summary>
        /// Brings the station up before the window shows. After validation it first tries to join
        /// another station through FindExisting; failing that, it opens firewall and database
        /// access, connects to a database, automatically with the fixed station login or through
        /// the OpenDatabase dialog until one works or is cancelled, and asks which event to open.
        /// Any cancel or failed preparation closes the window and returns false. A copy that stays
        /// unvalidated runs a Test event instead.
        /// </summary>
        public bool Setup()
        {
            mInSetup = true;

            bool valid = false;

            if (mValidate.IsValid(true))
            {
                valid = true;
            }
            else
            {
                valid = NotValid();
            }

            if (valid)
            {
                // When a station on the network supplies the event, the whole block below, from
                // firewall rules to event choice, is skipped.
                bool connected = FindExisting();

                if (!connected)
                {
                    // The firewall objects are COM, so there is nothing to set up off Windows.
                    bool firewallres = Environment.OSVersion.Platform != PlatformID.Win32NT || AddFirewallRules();
                    // Runs on every platform; it only looks at folders that exist under Program
                    // Files.
                    bool dbres = AddDBRules();

                    if (!firewallres || !dbres)
                    {
                        Close();
                        return false;
                    }

                    // Local addresses, used for choosing a network and as choices in the
                    // OpenDatabase dialog; index 0 is used when there is one address or no choice
                    // is asked for.
                    List<IPAddress> list = IPHelper.GetAddressList();
                    int index = 0;

                    // Without permission 1 the station tries its own database on a chosen local
                    // address; with it, the automatic attempt is skipped and the OpenDatabase
                    // dialog below is used.
                    if (!mValidate.HasPermission(1))
                    {
                        // With several addresses the user picks the network; the dialog result is
                        // ignored and GetIndex decides.
                        if (list.Count > 1)
                        {
                            ChooseNetwork netSelect = new ChooseNetwork(list);
                            _ = netSelect.ShowDialog();
                            index = netSelect.GetIndex();
                        }
                        string ip = list[index].ToString();

                        // The fixed station login is tried first; if it fails, CreateDatabase asks
                        // for administrator access to build the database and the same login is
                        // tried once more.
                        connected = mEvent.OpenDatabase("User Id=timing;Password=CHANGE_ME;Database=timing;", ip, true);
                        if (!connected)
                        {
                            CreateDatabase();
                            connected = mEvent.OpenDatabase("User Id=timing;Password=CHANGE_ME;Database=timing;", ip, true);
                        }
                    }

                    // Repeats the dialog until a connection opens; each failure also offers
                    // CreateDatabase before retrying with the same settings, and cancelling closes
                    // the window.
                    if (!connected)
                    {
                        OpenDatabase database = new OpenDatabase(list);
                        do
                        {
                            if (database.ShowDialog() == DialogResult.OK)
                            {
                                connected = mEvent.OpenDatabase(database.GetDBConnectString(), database.GetHost(), true);
                                if (!connected)
                                {
                                    database.GetPartialDBConnectString();
                                    CreateDatabase();
                                    connected = mEvent.OpenDatabase(database.GetDBConnectString(), database.GetHost(), true);
                                }
                            }
                            else
                            {
                                Close();
                                return false;
                            }
                        } while (!connected);

                        // IPHelper.sIP records the address this station works on; SetReadOnly
                        // shows it in the title bar.
                        IPHelper.sIP = database.GetIP();
                    }
                    else
                    {
                        IPHelper.sIP = list[index].ToString();
                    }

                    // The user must pick or create an event; closing this dialog without OK closes
                    // the main window too.
                    SelectEvent selectEvent = new SelectEvent(this, mEvent);
                    if (DialogResult.OK != selectEvent.ShowDialog())
                    {
                        Close();
                        return false;
                    }

                    // Validation is checked again after the event is chosen; if it still fails and
                    // no code is entered, the station switches to a Test event built by
                    // Options(0).
                    if (!mValidate.IsValid(true))
                    {
                        bool enter = NotValid();
                        if (!enter)
                        {
                            Options options = new Options(0);
                            options.mName = "Test";
                            SetEvent(options);
                        }
                    }
                }
            }
            else
            {
                // Validation failed and no code was entered at the start, so the network and
                // database steps are skipped and a Test event is loaded.
                Options options = new Options(0);
                options.mName = "Test";
                SetEvent(options);
            }

            // Order matters: mReady must be true before Visible for SetVisibleCore to let the form
            // show, and mInSetup must be false before FillRuns or it returns without filling the
            // grid.
            mReady = true;
            Visible = true;

            // Toggles the Shortcuts window, which opens it when none is open yet.
            shortcutsToolStripMenuItem_Click(null, null);
            
            mInSetup = false;

            FillRuns();

            return true;
        }

        public void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Shows or hides the staging and timing controls for a read-only event and sets the title
        /// to event name, working address and program file version. When called off the UI thread
        /// it re-runs itself through Invoke before touching controls.
        /// </summary>
        public void SetReadOnly(Options options)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    SetReadOnly(options);
                }));

                return;
            }

            var assembly = System.Reflection.Assembly.GetEntryAssembly();
            FileVersionInfo thisVersion = FileVersionInfo.GetVersionInfo(assembly!.Location);

            bool readOnly = mEvent.IsReadOnly();

            Text = options.mName + " " + TimingShared.IPHelper.sIP + " " + thisVersion.FileVersion;
            mNextCar.Visible = !readOnly;
            mStage.Visible = !readOnly;

            // With no timer port open the no-timer label replaces the time labels; a read-only
            // station shows neither.
            mNoTimer.Visible = !readOnly && null == mPort;
            mTime.Visible = !readOnly && null != mPort;
            mTimeCar.Visible = !readOnly && null != mPort;

            if (mShortcuts != null)
            {
                mShortcuts.Visible = !readOnly;
            }
        }

        /// <summary>
        /// Callers pair this with StartAutoComplete around bulk driver changes such as imports and
        /// SetEvent, so the Stage Car box gets a fresh driver list from the event afterwards.
        /// </summary>
        public void StopAutoComplete()
        {
            mNextCar.AutoCompleteCustomSource = null;
        }

        public void StartAutoComplete()
        {
            mNextCar.AutoCompleteCustomSource = mEvent.GetDriverList();
        }

        /// <summary>
        /// Loads an event into the window: opens its log, initialises the event, makes sure it has
        /// a run group, rebinds the run group and course lists, then selects the stored run group
        /// and course. Nothing happens when validation fails, except for options whose mEventID is
        /// 0.
        /// </summary>
        public void SetEvent(Options options)
        {
            if (mValidate.IsValid(true) || 0 == options.mEventID)
            {
                StopAutoComplete();
                
                mEvent.OpenLog(options.mName);

                mEvent.Init(options);
                
                // An event with no run groups gets Heat 1, so the run group list has an entry to
                // select.
                if (mEvent.GetRunGroupSize() < 1)
                {
                    mEvent.AddRunGroup("Heat 1");
                }
                StartAutoComplete();

                // InNotify is raised while the lists rebind; OnCellChanged ignores grid changes
                // while it is set, and rebinding a list can raise its SelectedIndexChanged
                // handler, which calls FillRuns.
                mEvent.SetInNotify(true);
                RunGroupsUpdated();
                CoursesUpdated();
                mEvent.SetInNotify(false);

                mEvent.InitBuffer(options);

                // A stored run group ID above 0 is looked up among the groups and selected in both
                // the event and the list; an ID not found leaves the selection that binding made.
                if (0 < options.mCurrentRunGroup)
                {
                    RunGroup[] groups = mEvent.GetRunGroups();
                    for (int i = 0; i < groups.Length; i++)
                    {
                        if (groups[i].GetID() == options.mCurrentRunGroup)
                        {
                            mEvent.SetRunGroup(groups[i]);
                            mRunGroup.SelectedIndex = i;
                            break;
                        }
                    }
                }
                else
                {
                    // A run group never stored is stored as chosen, for the other stations.
                    mEvent.SetRunGroup((RunGroup)mRunGroup.SelectedItem);
                }
                // Course 1 is chosen unless the event has two courses and the stored current
                // course is course 2; list items 0 and 1 stand for courses 1 and 2.
                if (options.mCourseCount < 2 || options.mCurrentCourse != options.mCourse2ID)
                {
                    mEvent.SetCourse(options.mCourse1Name);
                    mCourse.SelectedItem = mCourse.Items[0];
                }
                else
                {
                    mEvent.SetCourse(options.mCourse2Name);
                    mCourse.SelectedItem = mCourse.Items[1];
                }
            }
        }

        /// <summary>
        /// Runs on a serial port thread. Each CR or LF ends a record and hands the gathered text to
        /// ParseTime; a CR LF pair therefore also hands over an empty string, which ParseTime
        /// ignores.
        /// </summary>
        private void DataReceivedHandler(
                    object sender,
                    System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            string indata = sp.ReadExisting();

            for (int i = 0; i < indata.Length; i++)
            {
                if ('\n' == indata[i] || '\r' == indata[i])
                {
                    ParseTime(mSerialData);
                    mSerialData = "";
                }
                else
                {
                    mSerialData += indata[i];
                }
            }
        }

        /// <summary>
        /// Decodes one timer record and posts the matching action to the UI thread. T records carry
        /// a type and time of day, A and B records a channel and a millisecond time, records
        /// starting with ? a reversed whole-run time, and records starting with character code 14 a
        /// whole-run time in their third field. Other records are dropped.
        /// </summary>
        private void ParseTime(string time)
        {
            if (time != null && time.Length > 0)
            {
                if ('T' == time[0])
                {
                    // Shorter T records are dropped before the fixed-position reads below could
                    // run past the end.
                    if (time.Length < 27)
                    {
                        return;
                    }
                    // Fixed positions: type at 12-13, then hours, minutes and seconds at 15, 18
                    // and 21, and milliseconds at 24-26.
                    int type = Convert.ToInt32(time.Substring(12, 2));
                    int hour = Convert.ToInt32(time.Substring(15, 2));
                    int min = Convert.ToInt32(time.Substring(18, 2));
                    int sec = Convert.ToInt32(time.Substring(21, 2));
                    int ms = Convert.ToInt32(time.Substring(24, 3));

                    // Milliseconds since midnight, e.g. 13:05:42.123 gives
                    // ((13*60+5)*60+42)*1000+123 = 47,142,123.
                    int timeofday = ((((hour * 60) + min) * 60 + sec) * 1000 + ms);

                    switch (type)
                    {
                        case 1: // Start
                            // A minus sign as second character turns a start or finish record into
                            // an undo of the last start or finish.
                            if ('-' == time[1])
                            {
                                mSyncContext.Post(new SendOrPostCallback(UndoStart), null);
                            }
                            else
                            {
                                mSyncContext.Post(new SendOrPostCallback(Start), timeofday);
                            }
                            break;

                        case 2: // Finish
                            if ('-' == time[1])
                            {
                                mSyncContext.Post(new SendOrPostCallback(UndoFinish), null);
                            }
                            else
                            {
                                FinishTime args = new FinishTime(timeofday, true);
                                mSyncContext.Post(new SendOrPostCallback(Finish), args);
                            }
                            break;

                        case 3: // Split 1
                            mSyncContext.Post(new SendOrPostCallback(AddSplit1), timeofday);
                            break;

                        case 4: // Split 2
                            mSyncContext.Post(new SendOrPostCallback(AddSplit2), timeofday);
                            break;

                        // Other types are only logged.
                        default:
                            mEvent.WriteLog("Unknown timer event " + type.ToString());
                            break;
                    }
                }
                else if ('A' == time[0] || 'B' == time[0])
                {
                    // Everything after the channel letter is the time in milliseconds.
                    int timeofday = Convert.ToInt32(time.Substring(1));
                    // Channel A starts and B finishes unless Swap Start/Finish has flipped
                    // mSwapped.
                    if ((mSwapped && 'B' == time[0]) ||
                        (!mSwapped && 'A' == time[0]))
                    {
                        mSyncContext.Post(new SendOrPostCallback(Start), timeofday);
                    }
                    else
                    {
                        FinishTime args = new FinishTime(timeofday, true);
                        mSyncContext.Post(new SendOrPostCallback(Finish), args);
                    }
                }
                else if ('?' == time[0])
                {
                    // Characters after the ? are read from the end back, so the digits are
                    // reversed before parsing; e.g. ?0051 gives 1500, which becomes 1.5 seconds.
                    string value = "";
                    for (int i = time.Length-1; i > 0; i--)
                    {
                        value += time[i];
                    }
                    double time1 = Convert.ToDouble(value) / 1000.0;
                    mSyncContext.Post(new SendOrPostCallback(FullRun), time1);
                }
                else if (14 == time[0])
                {
                   // A record opening with character code 14 is split on spaces and its third
                   // field is taken as the whole-run time in seconds, e.g. 45.123 posts FullRun
                   // with 45.123.
                   string[] parts = time.Split(' ');
                    double time1 = Convert.ToDouble(parts[2]);
                    mSyncContext.Post(new SendOrPostCallback(FullRun), time1);
                }
            }
        }

        /// <summary>
        /// Puts the last finish time and car in the large labels, going through Invoke when called
        /// off the UI thread.
        /// </summary>
        private void SetTime(string when, string car)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    mTime.Text = when;
                    mTimeCar.Text = car;
                }));

                return;
            }

            mTime.Text = when;
            mTimeCar.Text = car;
        }

        /// <summary>
        /// Adds the driver's new run to the current run group, marks the driver staged and appends
        /// a matching grid row. Cells are added in kCol order, and the Tag pairs the driver with
        /// the run read by GetLastRun after AddRun, which later row actions use.
        /// </summary>
        private void StageDriver(Driver driver)
        {
            int courseid = mEvent.GetCurrentCourse();

            mEvent.GetRunGroup().AddRun(driver);
            driver.SetState(Driver.STATE_STAGED, true);

            DriverInfo info = driver.GetDriverInfo();

            DataGridViewRow row = new DataGridViewRow();
            DataGridViewTextBoxCell cell = new DataGridViewTextBoxCell();

            ++mChanging;

            cell.Value = driver.GetNumber();
            row.Cells.Add(cell);
            cell = new DataGridViewTextBoxCell();
            cell.Value = driver.GetClass().GetName();
            row.Cells.Add(cell);
            cell = new DataGridViewTextBoxCell();
            cell.Value = "staged";
            row.Cells.Add(cell);
            cell = new DataGridViewTextBoxCell();
            cell.Value = "";
            row.Cells.Add(cell);
            cell = new DataGridViewTextBoxCell();
            cell.Value = "";
            row.Cells.Add(cell);
            cell = new DataGridViewTextBoxCell();
            cell.Value = driver.GetLastRun(courseid).GetPenalty();
            row.Cells.Add(cell);
            cell = new DataGridViewTextBoxCell();
            cell.Value = driver.GetRunCount(courseid).ToString();
            row.Cells.Add(cell);
            cell = new DataGridViewTextBoxCell();
            cell.Value = info.mFirstName + " " + info.mLastName;
            row.Cells.Add(cell);
            cell = new DataGridViewTextBoxCell();
            cell.Value = info.mCar;
            row.Cells.Add(cell);
            row.Tag = new DriverItem(driver, driver.GetLastRun(courseid));

            mRuns.Rows.Add(row);
            // Scrolls so the newly staged bottom row is in view.
            mRuns.FirstDisplayedScrollingRowIndex = (mRuns.RowCount - 1);

            --mChanging;

        }

        /// <summary>
        /// Stages the car typed in the Stage Car box, which the Enter key also reaches as the
        /// form's AcceptButton. An entry that finds no driver leaves the text for correcting; a car
        /// already staged or on course is refused and the box cleared.
        /// </summary>
        private void mStage_Click(object sender, EventArgs e)
        {
            Driver driver = mEvent.FindDriver(mNextCar.Text, true, true);
            if (driver == null)
            {
                return;
            }

            if (driver.IsStaged() || driver.IsOnCourse())
            {
                mNextCar.Text = "";
                return;
            }

            StageDriver(driver);

            mNextCar.Text = "";
        }

        /// <summary>
        /// Sets the no-timer label from the number of serial ports: none, more than one, or one
        /// that is closed, and hides the time labels.
        /// </summary>
        private void GetTimerStatus()
        {
            string[] ports = SerialPort.GetPortNames();
            if (0 == ports.Length)
            {
                mNoTimer.Text = "No Timers";
            }
            else if (ports.Length > 1)
            {
                mNoTimer.Text = "Multiple Timers";
            }
            else
            {
                mNoTimer.Text = "Timer Closed";
            }
            mTime.Visible = false;
            mTimeCar.Visible = false;
            mNoTimer.Visible = true;
        }

        /// <summary>
        /// Opens the timer port when none is open. With one serial port it is used directly; with
        /// several the user picks one, and cancelling leaves the port closed. The baud rate follows
        /// the event's timer format: 115200 and 1200 for the two named formats, 9600 for the rest.
        /// A port that fails to open is dropped, and the time labels show only when opening worked.
        /// </summary>
        private void OpenTimerMenuItem_Click(object sender, EventArgs e)
        {
            string[] ports = SerialPort.GetPortNames();

            string portname = "";
            bool success = false;

            if (null == mPort)
            {
                if (0 != ports.Length)
                {
                    if (ports.Length > 1)
                    {
                        SelectCOMPort select = new SelectCOMPort(ports);
                        if (select.ShowDialog() == DialogResult.OK)
                        {
                            portname = select.GetName();
                        }
                        mNoTimer.Text = "Multiple Timers";
                    }
                    else
                    {
                        portname = ports[0];
                        mNoTimer.Text = "Timer Closed";
                    }

                    if (portname.Length > 0)
                    {
                        int baud;
                        switch (mEvent.mOptions.mTimerFormat)
                        {
                            case Options.kTimerSelbeBex:
                                baud = 115200;
                                break;
                            case Options.kTimerFarmTek:
                                baud = 1200;
                                break;
                            default:
                                baud = 9600;
                                break;
                        }
                        mPort = new SerialPort(portname, baud, Parity.None, 8, StopBits.One);
                        mPort.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
                        mPort.RtsEnable = true;
                        mPort.DtrEnable = true;
                        try
                        {
                            mPort.Open();
                            SerialEvents.Watch(mPort, DataReceivedHandler);
                        }
                        catch
                        {
                            mPort = null;
                        }
                        success = (null != mPort);
                    }
                }
                else
                {
                    mNoTimer.Text = "No Timers";
                }
                mTime.Visible = success;
                mTimeCar.Visible = success;
                mNoTimer.Visible = !success;
            }
        }

        /// <summary>
        /// Closes the timer port and switches back to the no-timer label; the next Open builds a
        /// new port.
        /// </summary>
        private void CloseTimerMenuItem_Click(object sender, EventArgs e)
        {
            if (null != mPort)
            {
                mPort.Close();
                mTime.Visible = false;
                mTimeCar.Visible = false;
                mNoTimer.Visible = true;

                mPort = null;
            }
        }

        /// <summary>
        /// Turns one CSV row into a driver. Name, car and details come from the mapped columns and
        /// the class from FindCarClass in the given run group. Returns false when any step throws,
        /// e.g. a row with fewer fields than a mapped column index, and the callers go on with the
        /// next row.
        /// </summary>
        private bool ProcessLine(List<string> parts, MSREvent columns, RunGroup group)
        {
            Driver driver;
            DriverInfo info;
            CarClass theClass;
            CarClass idxClass;
            bool success = false;

            try
            {
                info = new DriverInfo();

                GetName(parts, info, columns);
                GetCar(parts, info, columns);
                GetInfo(parts, info, columns);

                theClass = mEvent.FindCarClass(parts[columns.carClass], true, group);

                string num = parts[columns.number];

                Driver theDriver = mEvent.FindDriver(theClass.GetName(), num);

                // If the number matches a different driver, increment number
                Driver checkDriver = theDriver;
                string checkNum = num;
                // Adds 100 to the number while it belongs to someone else in the class, stopping
                // at a free number or at a driver with the same first and last name; e.g. with 12
                // and 112 taken by others, the row's new driver gets 212.
                while (checkDriver != null)
                {
                    DriverInfo di = checkDriver.GetDriverInfo();
                    if (di.mFirstName == info.mFirstName && di.mLastName == info.mLastName)
                    {
                        break;
                    }

                    checkNum = (Convert.ToInt32(checkNum) + 100).ToString();
                    checkDriver = mEvent.FindDriver(theClass.GetName(), checkNum);
                }

                // Either the same driver under a higher number, or none and a free number
                theDriver = checkDriver;
                num = checkNum;

                // If the driver matches a number change it to what the driver has
                if (theDriver == null)
                {
                    // No match by number: a driver already known by the same name is reused,
                    // keeping that driver's own number.
                    theDriver = mEvent.FindDriverByName(info.mFirstName, info.mLastName);
                }

                if (theDriver == null)
                {
                    // A new driver is created as indexed when the class is indexed and the file
                    // has a Modifier/PAX column; that column's text is looked up as the second
                    // class.
                    if (theClass.IsIndexed() && columns.index != -1)
                    {
                        idxClass = mEvent.FindCarClass(parts[columns.index], true, group);
                        driver = new Driver(mEvent, theClass, idxClass, num, group);
                    }
                    else
                    {
                        driver = new Driver(mEvent, theClass, num, group);
                    }
                    driver.SetDriverInfo(info);
                }
                else
                {
                    DriverInfo theInfo = theDriver.GetDriverInfo();
                    // An existing driver gets the new details only when the names match or the
                    // stored names are both empty, so a row does not overwrite a different person.
                    if (theInfo.mFirstName == info.mFirstName && theInfo.mLastName == info.mLastName)
                    {
                        theDriver.SetDriverInfo(info);
                    }
                    else if (theInfo.mFirstName.Length == 0 && theInfo.mLastName.Length == 0)
                    {
                        theDriver.SetDriverInfo(info);
                    }
                }
                success = true;
            }
            catch
            {
            }

            return success;
        }

        /// <summary>
        /// Handles exports that keep the class in a Group column. When such a column exists and
        /// there is no Modifier/PAX column or it is empty in this row, the Class column is read as
        /// the index and the Group column as the class. The change is made on the shared column map
        /// and only for the first data row, from GetColumns, so that row decides for the whole
        /// file.
        /// </summary>
        private void GetCarClassIndex(List<string> parts, MSREvent columns)
        {
            if (columns.group != -1)
            {
                if (columns.index != -1)
                {
                    if (parts[columns.index].Length == 0)
                    {
                        columns.index = columns.carClass;
                        columns.carClass = columns.group;
                    }
                }
                else
                {
                    columns.index = columns.carClass;
                    columns.carClass = columns.group;
                }
            }
        }

        /// <summary>
        /// Reads one CSV record, which can span lines when a quoted field holds a line break. Quote
        /// characters toggle quoting and are dropped, commas inside quotes stay in the field, and
        /// backslashes pass through unchanged. E.g. a,"b,c",d gives a, then b,c, then d. Callers
        /// check Peek first, since ReadLine returns null at the end of the stream.
        /// </summary>
        private List<string> ReadCSVLine(StreamReader reader)
        {
            bool inQuote = false;
            bool hasSlash = false;
            List<string> parts = new List<string>() { };
            StringBuilder part = new StringBuilder();

            do
            {
                string line = reader.ReadLine()!;

                for (int i = 0; i < line.Length; i++)
                {
                    char c = line[i];
                    switch (c)
                    {
                        // A doubled quote inside a quoted field toggles off and on again, so it
                        // adds nothing to the field.
                        case '\"':
                            if (!inQuote)
                            {
                                if (hasSlash)
                                {
                                    hasSlash = false;
                                    part.Append('\\');
                                }
                                inQuote = true;
                            }
                            else
                            {
                                inQuote = false;
                            }
                            break;
                        case ',':
                            if (hasSlash)
                            {
                                hasSlash = false;
                                part.Append('\\');
                            }
                            if (inQuote)
                            {
                                part.Append(c);
                            }
                            else
                            {
                                parts.Add(part.ToString());
                                part.Length = 0;
                            }
                            break;
                        // A backslash is held until the next character is seen and then written
                        // back, so single and paired backslashes both come out as they went in.
                        case '\\':
                            if (hasSlash)
                            {
                                hasSlash = false;
                                part.Append('\\');
                                part.Append('\\');
                            }
                            else
                            {
                                hasSlash = true;
                            }
                            break;
                        default:
                            if (hasSlash)
                            {
                                hasSlash = false;
                                part.Append('\\');
                            }
                            part.Append(c);
                            break;
                    }
                }

                // An empty last field is still a field.
                if (part.Length > 0 || !inQuote)
                {
                    if (!inQuote)
                    {
                        parts.Add(part.ToString());
                    }
                    else
                    {
                        // A quote still open at the end of the line turns the line break into a
                        // space, and the next line continues the same field.
                        part.Append(' ');
                    }
                }
            } while (inQuote && reader.Peek() != -1);

            return parts;
        }

        /// <summary>
        /// Reads the header row, maps each known column name to its index, and checks that number
        /// and class columns exist, plus Modifier/PAX when some header mentions it. Returns null
        /// after showing which columns are missing. On success it also reads and processes the
        /// first data row, running GetCarClassIndex on it first, so the caller's loop starts at the
        /// second data row.
        /// </summary>
        private MSREvent GetColumns(StreamReader reader, RunGroup group)
        {
            List<string> parts = ReadCSVLine(reader);
            MSREvent columns = new MSREvent();

            columns.count = parts.Count;

            char[] tosplit = new char[] { '\"', ' ', '\t' };
            for (int i = 0; i < parts.Count; i++)
            {
                // Headers are trimmed of quotes, spaces and tabs before matching, so the names
                // below must match exactly, such as No. or Class.
                parts[i] = parts[i].Trim(tosplit);
            }

            for (int i = 0; i < parts.Count; i++)
            {
                switch (parts[i])
                {
                    case "First Name":
                        columns.firstName = i;
                        break;
                    case "Last Name":
                        columns.lastName = i;
                        break;
                    case "Full Name (First/Last)":
                        columns.fullName = i;
                        columns.splitName = true;
                        break;
                    case "Address 1":
                        columns.address1 = i;
                        break;
                    case "Address 2":
                        columns.address2 = i;
                        break;
                    case "City":
                        columns.city = i;
                        break;
                    case "State":
                        columns.state = i;
                        break;
                    case "City/State":
                        columns.cityState = i;
                        columns.splitCityState = true;
                        break;
                    case "Zip Code":
                        columns.zip = i;
                        break;
                    case "Vehicle Year/Make/Model":
                        columns.yearMakeModel = i;
                        break;
                    case "Vehicle Year/Make/Model/Color":
                        columns.yearMakeModelColor = i;
                        break;
                    case "Vehicle Make/Model":
                        columns.makeModel = i;
                        break;
                    case "Color":
                        columns.color = i;
                        break;
                    case "Make":
                        columns.make = i;
                        break;
                    case "Model":
                        columns.model = i;
                        break;
                    case "Year":
                        columns.year = i;
                        break;
                    case "No.":
                        columns.number = i;
                        break;
                    case "Class":
                        columns.carClass = i;
                        break;
                    case "Member #":
                        columns.member = i;
                        break;
                    case "Unique ID":
                        columns.uniqueID = i;
                        break;
                    case "Modifier/PAX":
                        columns.index = i;
                        break;
                    case "New":
                    case "Novice":
                        columns.novice = i;
                        break;
                    case "Group":
                        columns.group = i;
                        break;
                    default:
                        // A header that contains Modifier/PAX without being exactly that name
                        // means the file expects an index column; if the exact column is missing
                        // too, the import is refused below.
                        if (parts[i].Contains("Modifier/PAX"))
                        {
                            columns.mustHaveIndex = true;
                        }

                        break;
                }
            }

            // Builds a comma list of the missing required headers; needed counts them to choose
            // column or columns in the message.
            string missing = "";
            int needed = 0;

            if (columns.number == -1)
            {
                if (missing.Length > 0)
                {
                    missing += ", ";
                }
                missing += "\"No.\"";
                needed++;
            }

            if (columns.carClass == -1)
            {
                if (missing.Length > 0)
                {
                    missing += ", ";
                }
                missing += "\"Class\"";
                needed++;
            }

            if (columns.mustHaveIndex && columns.index == -1)
            {
                if (missing.Length > 0)
                {
                    missing += ", ";
                }
                missing += "\"Modifiers/PAX\"";
                needed++;
            }

            if (missing.Length > 0)
            {
                string error = "You must use the following column";
                if (needed > 1)
                {
                    error += "s";
                }
                error += " in your MSR report: \n\n" + missing;
                MessageBox.Show(error, "Error");

                columns = null;
            }
            else
            {
                // Full name and combined city/state are split only when separate columns are
                // absent.
                if (columns.splitName && columns.firstName != -1 && columns.lastName != -1)
                {
                    columns.splitName = false;
                }
                if (columns.splitCityState && columns.city != -1 && columns.state != -1)
                {
                    columns.splitCityState = false;
                }

                // Car text comes from one combined column when there is one, preferring
                // year/make/model/color, then year/make/model, then make/model; otherwise from the
                // separate year, make, model and color columns in that order.
                if (columns.yearMakeModelColor != -1)
                {
                    columns.car = new int[1];
                    columns.car[0] = columns.yearMakeModelColor;
                }
                else if (columns.yearMakeModel != -1)
                {
                    columns.car = new int[1];
                    columns.car[0] = columns.yearMakeModel;
                }
                else if (columns.makeModel != -1)
                {
                    columns.car = new int[1];
                    columns.car[0] = columns.makeModel;
                }
                else if (-4 != columns.year + columns.make + columns.model + columns.color)
                {
                    // The four indexes sum to -4 only when all are -1, so this branch runs when at
                    // least one separate car column exists; a first pass counts them to size the
                    // array and a second fills it, e.g. Make at 5 and Model at 6 give car = {5,
                    // 6}.
                    needed = 0;
                    if (columns.year != -1)
                    {
                        needed++;
                    }
                    if (columns.make != -1)
                    {
                        needed++;
                    }
                    if (columns.model != -1)
                    {
                        needed++;
                    }
                    if (columns.color != -1)
                    {
                        needed++;
                    }
                    columns.car = new int[needed];
                    needed = 0;
                    if (columns.year != -1)
                    {
                        columns.car[needed++] = columns.year;
                    }
                    if (columns.make != -1)
                    {
                        columns.car[needed++] = columns.make;
                    }
                    if (columns.model != -1)
                    {
                        columns.car[needed++] = columns.model;
                    }
                    if (columns.color != -1)
                    {
                        columns.car[needed++] = columns.color;
                    }
                }
            }

            // A file with only a header has no data row here, and the caller's loop then has
            // nothing left to read.
            if (columns != null)
            {
                if (reader.Peek() != -1)
                {
                    parts = SplitLine(reader, columns);
                    GetCarClassIndex(parts, columns);
                    ProcessLine(parts, columns, group);
                }

            }

            return columns;
        }

        /// <summary>
        /// A full name is split at spaces: the last word is the last name and the rest, joined by
        /// spaces, the first name, e.g. Mary Ann Smith gives Mary Ann and Smith. Otherwise first
        /// and last name come from their own columns when mapped.
        /// </summary>
        private void GetName(List<string> parts, DriverInfo info, MSREvent columns)
        {
            if (columns.splitName)
            {
                string[] name = parts[columns.fullName].Split(' ');
                info.mLastName = name[name.Length - 1];

                for (int i = 0; i < name.Length - 1; i++)
                {
                    if (i > 0)
                    {
                        info.mFirstName += " ";
                    }
                    info.mFirstName += name[i];
                }
            }
            else
            {
                if (-1 != columns.firstName)
                {
                    info.mFirstName = parts[columns.firstName];
                }
                if (-1 != columns.lastName)
                {
                    info.mLastName = parts[columns.lastName];
                }
            }
        }

        /// <summary>
        /// Joins the mapped car columns in order with single spaces, e.g. year 2010, make X and
        /// model Y give 2010 X Y.
        /// </summary>
        private void GetCar(List<string> parts, DriverInfo info, MSREvent columns)
        {
            if (columns.car != null)
            {
                for (int i = 0; i < columns.car.Length; ++i)
                {
                    if (i > 0)
                    {
                        info.mCar += " ";
                    }
                    info.mCar += parts[columns.car[i]];
                }
            }
        }

        /// <summary>
        /// Copies address, city, state, zip, novice flag and member ID from the mapped columns. A
        /// combined City/State is split like a name, with the last word as the state, e.g. Salt
        /// Lake City UT gives Salt Lake City and UT. Novice is set only by the exact text 1, member
        /// IDs are upper-cased, and Unique ID fills the member ID only when Member # left it empty.
        /// </summary>
        private void GetInfo(List<string> parts, DriverInfo info, MSREvent columns)
        {
            if (-1 != columns.address1)
            {
                info.mStreet = parts[columns.address1];
            }
            if (-1 != columns.address2)
            {
                info.mStreet2 = parts[columns.address2];
            }
            if (columns.splitCityState)
            {
                string[] cityState = parts[columns.cityState].Split(' ');
                info.mState = cityState[ cityState.Length-1];

                for (int i = 0; i < cityState.Length - 1; i++)
                {
                    if (i > 0)
                    {
                        info.mCity += " ";
                    }
                    info.mCity += cityState[i];
                }
            }
            else
            {
                if (-1 != columns.city)
                {
                    info.mCity = parts[columns.city];
                }
                if (-1 != columns.state)
                {
                    info.mState = parts[columns.state];
                }
            }
            if (-1 != columns.zip)
            {
                info.mZip = parts[columns.zip];
            }
            if (-1 != columns.novice)
            {
                info.mNovice = ("1" == parts[columns.novice]);
            }
            if (-1 != columns.member)
            {
                info.mMember = parts[columns.member].ToUpper();
            }
            if (-1 != columns.uniqueID && info.mMember.Length == 0)
            {
                info.mMember = parts[columns.uniqueID].ToUpper();
            }
        }

        /// <summary>
        /// Reads one data record and trims quotes, spaces, tabs and line-break characters from each
        /// field.
        /// </summary>
        private List<string> SplitLine(StreamReader reader, MSREvent columns)
        {
            List<string> parts;
            char[] tosplit = new char[] { '\"', ' ', '\t', '\n', '\r' };

            parts = ReadCSVLine(reader);

            for (int i=0; i < parts.Count; i++)
            {
                parts[i] = parts[i].Trim(tosplit);
            }

            return parts;
        }

        /// <summary>
        /// Imports a CSV entry list into the current run group, creating Heat 1 first when the
        /// event has none. The header and first row go through GetColumns and the rest through
        /// SplitLine and ProcessLine; a missing required header stops the import after its message.
        /// Event notifications and autocomplete are off during the import, and the lists are
        /// rebound afterwards.
        /// </summary>
        private void OpenEventMenuItem_Click(object sender, EventArgs e)
        {
            if (!mValidate.IsValid())
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
                return;
            }


            OpenFileDialog thisDialog = new OpenFileDialog();
            thisDialog.Filter = "Text files (*.txt)|*.txt|CSV files|*.csv|All files (*.*)|*.*";
            // FilterIndex is 1-based, so 2 preselects CSV files.
            thisDialog.FilterIndex = 2;
            thisDialog.RestoreDirectory = true;

            RunGroup active;
            if (0 == mEvent.GetRunGroupSize())
            {
                active = mEvent.AddRunGroup("Heat 1");
            }
            else
            {
                active = mEvent.GetRunGroup();
            }
            if (DialogResult.OK == thisDialog.ShowDialog())
            {
                StreamReader reader;

                try
                {
                    reader = new StreamReader(thisDialog.FileName);
                }
                catch
                {
                    reader = null;
                    MessageBox.Show("Cannot open file.");
                }
                if (reader == null)
                {
                    return;
                }
                mEvent.SetNotify(false);
                StopAutoComplete();

                MSREvent columns = GetColumns(reader, active);
                if (columns != null)
                {
                    while (reader.Peek() != -1)
                    {
                        List<string> parts = SplitLine(reader, columns);
                        ProcessLine(parts, columns, active);
                    }
                }

                reader.Close();

                RunGroupsUpdated();
                CoursesUpdated();

                StartAutoComplete();
                mEvent.SetNotify(true);
            }

        }

        /// <summary>
        /// Edits a copy of the options, so the live options object is replaced only when
        /// UpdateEvent accepts. A changed run count for a course goes through SetRunCount and
        /// resets that course's best times; course 2 is checked only when the event has more than
        /// one course. The name and run counts are pushed before UpdateEvent runs.
        /// </summary>
        private void EditEventMenuItem_Click(object sender, EventArgs e)
        {
            Options options = new Options(mEvent.mOptions);

            EditEvent editEvent = new EditEvent(options);
            if (DialogResult.OK == editEvent.ShowDialog())
            {
                editEvent.GetOptions(options);

                mEvent.SetName(options.mName);

                if (mEvent.mOptions.mRuns1 != options.mRuns1)
                {
                    mEvent.SetRunCount(options.mCourse1ID, options.mRuns1);
                    mEvent.ResetBest(options.mCourse1ID);
                }
                if ((options.mCourseCount > 1) && (mEvent.mOptions.mRuns2 != options.mRuns2))
                {
                    mEvent.SetRunCount(options.mCourse2ID, options.mRuns2);
                    mEvent.ResetBest(options.mCourse2ID);
                }

                // UpdateEvent gets the old and new options together; on false the old options
                // object stays in place.
                if (mEvent.UpdateEvent(mEvent.mOptions, options))
                {
                    mEvent.mOptions = options;
                }

                CoursesUpdated();
            }
        }

        public void CloseEditClasses()
        {
            mEditClasses = null;
        }

        private void EditClassesMenuItem_Click(object sender, EventArgs e)
        {
            if (mEditClasses == null)
            {
                mEditClasses = new EditClasses(mEvent, this);
                mEditClasses.Show();
            }
        }

        public void CloseEditDrivers()
        {
            mEditDrivers = null;
        }

        private void EditDriversMenuItem_Click(object sender, EventArgs e)
        {
            if (mEditDrivers == null)
            {
                mEditDrivers = new EditDrivers(mEvent, this);
                mEditDrivers.Show();
            }
        }

        public void CloseEditRunGroups()
        {
            mEditRunGroups = null;
        }

        /// <summary>
        /// The run group editor is modal, so the field is set only while it is shown;
        /// ClassesChanged can still reach the editor through it during the dialog.
        /// </summary>
        private void EditRunGroupsMenuItem_Click(object sender, EventArgs e)
        {
            if (mEditRunGroups == null)
            {
                mEditRunGroups = new EditRunGroups(mEvent, this);
                mEditRunGroups.ShowDialog();
                mEditRunGroups = null;
            }
        }

        /// <summary>
        /// Called when the audit view finishes, so the grid reloads from the event's runs.
        /// </summary>
        public void AuditDone()
        {
            FillRuns();
        }

        private void EditAuditMenuItem_Click(object sender, EventArgs e)
        {
            AuditWindowGrid auditWindow = new AuditWindowGrid(this, mEvent);
            auditWindow.ShowDialog();
        }

        /// <summary>
        /// Creates the event through the event object and, if that worked, loads it into the
        /// window.
        /// </summary>
        public bool AddEvent(Options options)
        {
            bool success = mEvent.AddEvent(options);
            if (success)
            {
                SetEvent(options);
            }
            return success;
        }

        /// <summary>
        /// Index of the selected row, or else the row of the first selected cell, or -1 when
        /// nothing is selected; the row actions below start from it.
        /// </summary>
        private int GetCurrentRow()
        {
            int row = -1;

            if (mRuns.SelectedRows.Count > 0)
            {
                row = mRuns.SelectedRows[0].Index;
            }
            else if (mRuns.SelectedCells.Count > 0)
            {
                row = mRuns.SelectedCells[0].RowIndex;
            }

            return row;
        }

        /// <summary>
        /// Moves the selected pending car one place earlier. It works only on a row below the top
        /// of the staged and on-course block, so finished rows and the head of the queue stay put.
        /// The two rows swap places while run times, created times and states stay with the
        /// positions, so the car moved up takes over the earlier start time and state.
        /// </summary>
        private void MoveUp()
        {
            int index = GetCurrentRow();
            if (index > 0)
            {
                DataGridViewRow temp = mRuns.Rows[index];

                DataGridViewRow first = this.FindFirstNotFinished();
                if (first != null)
                {
                    int firstIndex = first.Index;

                    if (index > firstIndex)
                    {
                        DriverItem one = (DriverItem)temp.Tag;

                        int state = one.mDriver.GetState();
                        mEvent.SetDriverCommand(one.mDriver, DriverCommands.kMoveUp);

                        mRuns.Rows.RemoveAt(index);
                        // After the removal and insert, the row that was above now sits at index
                        // and gives the second item.
                        mRuns.Rows.Insert(index - 1, temp);

                        DriverItem two = (DriverItem)mRuns.Rows[index].Tag;

                        RunTime tempTime = one.mRunTime;
                        one.mRunTime = two.mRunTime;
                        two.mRunTime = tempTime;

                        DateTime tempCreate = one.mRun.GetCreated();
                        one.mRun.SetCreated(two.mRun.GetCreated());
                        two.mRun.SetCreated(tempCreate);

                        one.mRun.Swap(two.mRun);

                        mEvent.UpdateRun(one.mDriver, one.mRun);
                        mEvent.UpdateRun(two.mDriver, two.mRun);

                        mRuns.Rows[index].Selected = false;
                        mRuns.Rows[index-1].Selected = true;

                        // States swap too, so the row now at index - 1 keeps the staged or
                        // on-course state of that place in the queue.
                        one.mDriver.SetState(two.mDriver.GetState(), false);
                        two.mDriver.SetState(state, false);

                        ++mChanging;
                        mRuns.Rows[index - 1].Cells[kColStatus].Value = one.mDriver.GetStateDescription();
                        mRuns.Rows[index].Cells[kColStatus].Value = two.mDriver.GetStateDescription();
                        --mChanging;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected pending car one place later, mirroring MoveUp; the top pending row
        /// may move down, the last row cannot, and rows above the pending block are left alone.
        /// </summary>
        private void MoveDown()
        {
            int index = GetCurrentRow();
            if (index >= 0)
            {
                DataGridViewRow temp = mRuns.Rows[index];

                DataGridViewRow first = this.FindFirstNotFinished();
                if (first != null)
                {
                    if (index >= first.Index)
                    {
                        int uindex = mRuns.RowCount - 1;
                        if (index < uindex)
                        {
                            DriverItem one = (DriverItem)temp.Tag;

                            int state = one.mDriver.GetState();
                            mEvent.SetDriverCommand(one.mDriver, DriverCommands.kMoveDown);

                            mRuns.Rows.RemoveAt(index);
                            // With the selected row removed, the row that was below now sits at
                            // index and becomes the second item.
                            first = mRuns.Rows[index];

                            DriverItem two = (DriverItem)first.Tag;

                            DateTime date = one.mRun.GetCreated();

                            RunTime tempTime = one.mRunTime;
                            one.mRunTime = two.mRunTime;
                            two.mRunTime = tempTime;

                            one.mRun.SetCreated(two.mRun.GetCreated());
                            two.mRun.SetCreated(date);

                            one.mRun.Swap(two.mRun);

                            mEvent.UpdateRun(one.mDriver, one.mRun);
                            mEvent.UpdateRun(two.mDriver, two.mRun);

                            mRuns.Rows.Insert(index+1, temp);

                            mRuns.Rows[index].Selected = false;
                            mRuns.Rows[index + 1].Selected = true;

                            one.mDriver.SetState(two.mDriver.GetState(), false);
                            two.mDriver.SetState(state, false);

                            ++mChanging;
                            mRuns.Rows[index+1].Cells[kColStatus].Value = one.mDriver.GetStateDescription();
                            mRuns.Rows[index].Cells[kColStatus].Value = two.mDriver.GetStateDescription();
                            --mChanging;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles DNF on the selected row's run and redraws its penalty cell.
        /// </summary>
        private void DNF()
        {
            int index = GetCurrentRow();
            if (index >= 0)
            {
                DataGridViewRow row = mRuns.Rows[index];
                DriverItem item = (DriverItem)row.Tag;
                if (item != null)
                {
                    item.mDriver.ToggleDNF(item.mRun);

                    ++mChanging;
                    row.Cells[kColPenalty].Value = item.mRun.GetPenalty();
                    --mChanging;
                }
            }
        }

        /// <summary>
        /// Deletes a run from the grid and from its driver; a driver left with no runs and no
        /// stored details is removed from the event.
        /// </summary>
        private void DoRemove(DataGridViewRow row, DriverItem item)
        {
            DataGridViewRow first = FindFirstNotFinished();
            // Only rows in the pending block at the bottom reset the driver's state to none;
            // removing a finished run leaves a staged or on-course driver as it is.
            if ((first != null) && (first.Index <= row.Index))
            {
                item.mDriver.SetState(Driver.STATE_NONE, true);
            }

            // The row goes first: the grid moves its current cell while removing it, and its
            // handlers look up the driver's last run.
            mRuns.Rows.Remove(row);
            item.mDriver.RemoveRun(item.mRun, false, false);
            if (!item.mDriver.MadeAnyRuns() && !item.mDriver.HasInfo())
            {
                mEvent.RemoveDriver(item.mDriver);
            }
        }

        /// <summary>
        /// Removes the selected run after checks: a run with a time needs force, given by
        /// Ctrl+Shift+Alt+X, which clears the time without asking and then removes it; a car on
        /// course cannot be removed; any other run is removed after a yes in the confirm box.
        /// </summary>
        private void Remove(bool force = false)
        {
            int index = GetCurrentRow();
            if (index >= 0)
            {
                DataGridViewRow row = mRuns.Rows[index];
                DriverItem item = (DriverItem)row.Tag;
                if (item != null)
                {
                    DialogResult dialogResult;
                    if (item.mRun.GetRawTime() > 0.0)
                    {
                        if (force)
                        {
                            FinishClearTime(force);
                            DoRemove(row, item);
                        }
                        else
                        {
                            dialogResult = System.Windows.Forms.MessageBox.Show("You cannot remove a run with a time set.", "Cannot Remove", System.Windows.Forms.MessageBoxButtons.OK);
                        }
                    }
                    else if (item.mDriver.GetState() != Driver.STATE_ONCOURSE)
                    {
                        dialogResult = System.Windows.Forms.MessageBox.Show("Are you sure you want to remove this entry?", "Please Confirm Remove", System.Windows.Forms.MessageBoxButtons.YesNo);
                        if (DialogResult.Yes == dialogResult)
                        {
                            DoRemove(row, item);
                        }
                    }
                    else
                    {
                        dialogResult = System.Windows.Forms.MessageBox.Show("You cannot remove a run that is on course.", "Cannot Remove", MessageBoxButtons.OK);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a penalty to the selected run; severe counts only when the event uses gate
        /// penalties, so Ctrl with + adds a normal penalty otherwise. The driver's class is
        /// reordered after the change and the penalty cell redrawn.
        /// </summary>
        private void AddPenalty(bool severe)
        {
            severe &= mEvent.mOptions.mUseGate;

            int index = GetCurrentRow();
            if (index >= 0)
            {
                DataGridViewRow row = mRuns.Rows[index];
                DriverItem item = (DriverItem)row.Tag;
                if (item != null)
                {
                    item.mDriver.AddPenalty(item.mRun, severe);
                    item.mDriver.GetClass().Reorder();

                    ++mChanging;
                    row.Cells[kColPenalty].Value = item.mRun.GetPenalty();
                    --mChanging;
                }
            }
        }

        /// <summary>
        /// Mirror of AddPenalty that takes a penalty off.
        /// </summary>
        private void RemovePenalty(bool severe)
        {
            severe &= mEvent.mOptions.mUseGate;

            int index = GetCurrentRow();
            if (index >= 0)
            {
                DataGridViewRow row = mRuns.Rows[index];
                DriverItem item = (DriverItem)row.Tag;
                if (item != null)
                {
                    item.mDriver.RemovePenalty(item.mRun, severe);
                    item.mDriver.GetClass().Reorder();

                    ++mChanging;
                    row.Cells[kColPenalty].Value = item.mRun.GetPenalty();
                    --mChanging;
                }
            }
        }

        /// <summary>
        /// Local time of day in milliseconds, the same scale as timer T records; e.g. 13:05:42.123
        /// gives 47,142,123.
        /// </summary>
        private int GetCurrentTime()
        {
            DateTime now = DateTime.Now;
            return ((((now.Hour * 60) + now.Minute) * 60 + now.Second) * 1000 + now.Millisecond);
        }

        /// <summary>
        /// Starts with no timer value, so Start uses local time minus mTimeOffset and keeps the
        /// offset.
        /// </summary>
        private void ManualStart()
        {
            mEvent.WriteLog("Manual start");
            Start(null);
        }

        /// <summary>
        /// Finishes at local time shifted onto the timer clock, marked as not from the timer, so
        /// the event's last time is not updated.
        /// </summary>
        private void ManualFinish()
        {
            mEvent.WriteLog("Manual finish");

            int time = GetCurrentTime() - mTimeOffset;

            FinishTime arg = new FinishTime(time, false);
            Finish(arg);
        }

        /// <summary>
        /// Scans up from the bottom through the block of staged and on-course rows and returns the
        /// top row of that block, or null when the bottom row is neither. E.g. rows finished,
        /// finished, on course, staged, staged give the third row. Each row needs a DriverItem in
        /// Tag, as StageDriver and FillRuns set.
        /// </summary>
        private DataGridViewRow FindFirstNotFinished()
        {
            DataGridViewRow rowfirst = null;
            for (int i = mRuns.Rows.Count - 1; i >= 0; i--)
            {
                DataGridViewRow row = mRuns.Rows[i];
                DriverItem item = (DriverItem)row.Tag;
                if (item.mDriver.IsRunOnCourse(item.mRun))
                {
                    rowfirst = row;
                }
                else if (!item.mDriver.IsRunStaged(item.mRun))
                {
                    break;
                }
                else
                {
                    rowfirst = row;
                }
            }
            return rowfirst;
        }

        /// <summary>
        /// Returns the top row of the staged rows at the bottom, or null; for finished, finished,
        /// on course, staged, staged it is the fourth row.
        /// </summary>
        private DataGridViewRow FindFirstStaged()
        {
            DataGridViewRow rowfirst = null;
            for (int i = mRuns.Rows.Count - 1; i >= 0; i--)
            {
                DataGridViewRow row = mRuns.Rows[i];
                DriverItem item = (DriverItem)row.Tag;
                if (!item.mDriver.IsRunStaged(item.mRun))
                {
                    break;
                }
                rowfirst = row;
            }
            return rowfirst;
        }

        /// <summary>
        /// Returns the topmost on-course row of the pending block, the car that started first; the
        /// scan stops at a row whose driver is not staged. For finished, finished, on course,
        /// staged, staged it returns the third row.
        /// </summary>
        private DataGridViewRow FindFirstOnCourse()
        {
            DataGridViewRow rowfirst = null;
            for (int i = mRuns.Rows.Count - 1; i >= 0; i--)
            {
                DataGridViewRow row = mRuns.Rows[i];
                DriverItem item = (DriverItem)row.Tag;
                if (item.mDriver.IsRunOnCourse(item.mRun))
                {
                    rowfirst = row;
                }
                else if (!item.mDriver.IsStaged())
                {
                    break;
                }
            }
            return rowfirst;
        }

        /// <summary>
        /// Returns the index of the lowest on-course row, the latest start, or -1; TimerEvent
        /// counts upward from it.
        /// </summary>
        private int FindOnCourse()
        {
            for (int i = (mRuns.Rows.Count - 1); i >= 0; i--)
            {
                DataGridViewRow row = mRuns.Rows[i];
                DriverItem item = (DriverItem)row.Tag;
                if (item.mDriver.IsRunOnCourse(item.mRun))
                {
                    return i;
                }
                if (!item.mDriver.IsStaged())
                {
                    break;
                }
            }

            return -1;
        }

        /// <summary>
        /// Replaces both time lists with ones handed in from outside, and resets an open
        /// finish-times window to the new finished list.
        /// </summary>
        public void SetTimes(List<RunTime> running, List<RunTime> finished)
        {
            mRunningTimes = running;
            mFinishedTimes = finished;

            if (null != mFinishTimes)
            {
                mFinishTimes.Reset(finished);
            }
        }

        /// <summary>
        /// Undoes the last start: the target is the row just above the staged block, or the last
        /// row when nothing is staged, and it goes back to staged only if its driver is on course.
        /// The newest running time is dropped either way, so the list shrinks even when no row
        /// changed.
        /// </summary>
        private void UndoStart(object args)
        {
            mEvent.WriteLog("Undo start");

            int index = -1;
            // The row right above the staged block is the most recently started car.
            DataGridViewRow row = FindFirstStaged();
            if (row == null)
            {
                index = mRuns.RowCount - 1;
            }
            else
            {
                if (row.Index > 0)
                {
                    index = row.Index - 1;
                }
            }

            if (index >= 0)
            {
                row = mRuns.Rows[index];
                DriverItem item = (DriverItem)row.Tag;
                if (Driver.STATE_ONCOURSE == item.mDriver.GetState())
                {
                    item.mRunTime = null;

                    int courseid = mEvent.GetCurrentCourse();
                    item.mDriver.SetState(Driver.STATE_STAGED, false);
                    ++mChanging;
                    row.Cells[kColStatus].Value = "staged";
                    --mChanging;
                }
            }

            mEvent.WriteTimeLog("UndoStart");
            if (mRunningTimes.Count > 0)
            {
                mRunningTimes.RemoveAt(mRunningTimes.Count - 1);
            }
        }

        /// <summary>
        /// Undoes the last finish. The newest finished time has its finish cleared and goes back to
        /// the front of the running list, and the row just above the on-course block (or above the
        /// staged block, or the last row) is set back on course with that time.
        /// </summary>
        private void UndoFinish(object args)
        {
            mEvent.WriteTimeLog("UndoFinish");
            mEvent.WriteLog("Undo finish");

            int index = -1;
            DataGridViewRow row = FindFirstOnCourse();

            RunTime time = null;
            if (mFinishedTimes.Count > 0)
            {
                time = mFinishedTimes[mFinishedTimes.Count - 1];
                time.finish = 0;
                // Index 0 is where Finish reads, so the reopened run is the next to be finished.
                mRunningTimes.Insert(0, time);
                mFinishedTimes.RemoveAt(mFinishedTimes.Count - 1);

                if (null != mFinishTimes)
                {
                    mFinishTimes.RemoveFinish();
                }
            }

            if (row == null)
            {
                row = FindFirstStaged();
            }

            if (row == null)
            {
                index = mRuns.RowCount - 1;
            }
            else
            {
                if (row.Index > 0)
                {
                    index = row.Index - 1;
                }
            }

            if (index >= 0)
            {
                row = mRuns.Rows[index];
                DriverItem item = (DriverItem)row.Tag;
                // The row gets the reopened time back so TimerEvent shows its clock again; time is
                // null when there was no finished time to take.
                item.mRunTime = time;

                item.mDriver.ResetFinish(true);
                mEvent.UpdateRun(item.mDriver, item.mRun);

                item.mDriver.SetState(Driver.STATE_ONCOURSE, true);

                ++mChanging;
                row.Cells[kColStatus].Value = "on course";
                --mChanging;
            }
        }

        /// <summary>
        /// Records split 1 for the first car on course, from the earliest start down, that has no
        /// split 1 yet. The split is seconds since that car's start minus one second, e.g. start
        /// 47,142,123 and split 47,160,623 give 18.5 - 1 = 17.5. A result under 0.5 marks the run
        /// DNF. With no car on course the split is ignored.
        /// </summary>
        private void AddSplit1(object args)
        {
            int time = (int)args;

            int index = FindFirstOnCourse()?.Index ?? -1;
            while ((index >= 0) && (index < mRuns.RowCount))
            {
                DataGridViewRow row = mRuns.Rows[index];
                DriverItem item = (DriverItem)row.Tag;
                if (!item.mDriver.IsRunOnCourse(item.mRun))
                {
                    break;
                }
                if (0.0 == item.mRun.GetSplit1())
                {
                    double runTime = ((double)time - item.mRunTime.start) / 1000.0 - 1.0;

                    item.mRun.SetSplit1(runTime);
                    if (runTime < 0.5)
                    {
                        item.mRun.SetDNF(true);
                    }

                    mEvent.UpdateRun(item.mDriver, item.mRun);

                    ++mChanging;
                    row.Cells[kColSplit1].Value = item.mRun.GetSplit1().ToString("F3");
                    --mChanging;
                    break;
                }
                index++;
            }
        }

        /// <summary>
        /// Same as AddSplit1 for split 2, without the one-second deduction or the DNF check; e.g.
        /// 47,142,123 to 47,172,123 gives 30.000.
        /// </summary>
        private void AddSplit2(object args)
        {
            int time = (int)args;

            int index = FindFirstOnCourse()?.Index ?? -1;
            while (index >= 0 && index < mRuns.RowCount)
            {
                DataGridViewRow row = mRuns.Rows[index];
                DriverItem item = (DriverItem)row.Tag;
                if (!item.mDriver.IsRunOnCourse(item.mRun))
                {
                    break;
                }
                if (0.0 == item.mRun.GetSplit2())
                {
                    item.mRun.SetSplit2((double)(time - item.mRunTime.start) / 1000.0);

                    mEvent.UpdateRun(item.mDriver, item.mRun);

                    ++mChanging;
                    row.Cells[kColSplit2].Value = item.mRun.GetSplit2().ToString("F3");
                    --mChanging;
                    break;
                }
                index++;
            }
        }

        /// <summary>
        /// Starts the first staged car. A null argument is a manual start at local time minus
        /// mTimeOffset; an int is a timer time, and mTimeOffset becomes local now minus it. E.g.
        /// local 47,150,000 and timer 47,142,123 give 7,877, so a manual finish at local 47,200,000
        /// lands at 47,192,123 on the timer clock. The start joins the end of mRunningTimes and the
        /// row shows on course.
        /// </summary>
        private void Start(object args)
        {
            int time;

            if (args == null)
            {
                time = GetCurrentTime() - mTimeOffset;
            }
            else
            {
                time = (int)args;
                int current = GetCurrentTime();
                mTimeOffset = current - time;
            }
            
            DataGridViewRow theRow = null;
            if (mRuns.RowCount > 0)
            {
                theRow = FindFirstStaged();
            }
            // No staged row: FindDriver is tried with 999 z, 998 z and so on until it gives a
            // driver that is neither staged nor on course, and that driver is staged so the start
            // still has a row.
            if (theRow == null)
            {
                Driver driver;
                int state;
                int i = 999;
                do
                {
                    driver = mEvent.FindDriver(i.ToString() + " z", true, false);
                    state = driver.GetState();
                    --i;
                } while (Driver.STATE_STAGED == state || Driver.STATE_ONCOURSE == state);

                StageDriver(driver);

                theRow = FindFirstStaged();
            }
            DriverItem item = (DriverItem)theRow!.Tag;
            mEvent.WriteLog("Start " + item.mDriver.GetStr(false));

            int courseid = mEvent.GetCurrentCourse();

            item.mDriver.SetState(Driver.STATE_ONCOURSE, true);

            // The offset is stored with the run so TimerEvent can bring local time onto the same
            // clock for its elapsed display.
            RunTime runTime = new RunTime(time);
            runTime.offset = mTimeOffset;

            mEvent.WriteTimeLog("Start " + time.ToString());
            mEvent.WriteTimeLog("Offset " + mTimeOffset.ToString());

            mRunningTimes.Add(runTime);
            ++mChanging;
            theRow.Cells[kColStatus].Value = "on course";
            item.mRunTime = runTime;
            --mChanging;

            if (mEvent.mOptions.mPlaySound)
            {
                mStartSound.controls.play();
            }
        }

        /// <summary>
        /// Handles a timer that reports a whole run time in seconds. The time is kept in the
        /// finished list as rounded milliseconds, e.g. 45.6789 gives 45,679. If a car is on course
        /// nothing more happens; otherwise the first staged car, or a staged 999 z driver, gets the
        /// time and is marked finished.
        /// </summary>
        private void FullRun(object args)
        {
            double time = (double)args;

            RunTime runTime = new RunTime(0);
            runTime.finish = (int)((time * 1000.0) + 0.5);
            mFinishedTimes.Add(runTime);

            if (null != mFinishTimes)
            {
                mFinishTimes.AddFinish(runTime);
            }

            mEvent.WriteTimeLog("FullRun " + runTime.finish.ToString());

            DataGridViewRow theRow = FindFirstOnCourse();
            if (theRow == null)
            {
                if (mRuns.RowCount > 0)
                {
                    theRow = FindFirstStaged();
                }
                if (theRow == null)
                {
                    Driver driver = mEvent.FindDriver("999 z", true, false);
                    StageDriver(driver);

                    theRow = FindFirstStaged();
                }

                DriverItem item = (DriverItem)theRow!.Tag;
                mEvent.WriteLog("Full Run " + item.mDriver.GetStr(false));

                int courseid = mEvent.GetCurrentCourse();

                item.mDriver.SetState(Driver.STATE_FINISHED, true);
                item.mDriver.SetTime(time, courseid);
                mEvent.UpdateRun(item.mDriver, item.mRun);

                ++mChanging;
                theRow.Cells[kColStatus].Value = item.mDriver.GetLastRun(courseid).GetRawTimeStr();
                --mChanging;

                if (mEvent.mOptions.mPlaySound)
                {
                    mStartSound.controls.play();
                }
            }
        }

        /// <summary>
        /// Finishes the earliest started car. The oldest running time takes the finish time and
        /// moves to the finished list; the topmost on-course row gets that run time, shows its raw
        /// time, and the large labels show it too. With no running time, the finish time of day
        /// goes to SetFinishTime instead. The driver's class is reordered at the end.
        /// </summary>
        private void Finish(object args)
        {
            FinishTime finishTime = (FinishTime)args;

            DataGridViewRow theRow = FindFirstOnCourse();

            mEvent.WriteTimeLog("Finish " + finishTime.GetWhen().ToString());

            RunTime runTime = null;
            if (mRunningTimes.Count > 0)
            {
                runTime = mRunningTimes[0];
                runTime.finish = finishTime.GetWhen();
                // A finish below its start has 1,000,000 added first; e.g. start 999,000 and
                // finish 500 give 1,000,500, a 1,500 ms run.
                if (runTime.finish < runTime.start)
                {
                    runTime.finish += 1000000;
                }

                mFinishedTimes.Add(runTime);
                if (null != mFinishTimes)
                {
                    mFinishTimes.AddFinish(runTime);
                }
                mRunningTimes.RemoveAt(0);

                mEvent.WriteTimeLog("Total " + (runTime.finish - runTime.start).ToString());
            }

            if (theRow != null)
            {
                DriverItem item = (DriverItem)theRow.Tag;
                item.mRunTime = null;

                mEvent.WriteLog("Finish " + item.mDriver.GetStr(false) + " " + finishTime.GetWhen().ToString());

                int courseid = mEvent.GetCurrentCourse();

                if (runTime != null)
                {
                    item.mDriver.SetTime(runTime.GetTime(), courseid);
                    mEvent.UpdateRun(item.mDriver, item.mRun);
                }
                else
                {
                    item.mDriver.SetFinishTime(finishTime.GetWhen(), courseid);
                }

                item.mDriver.SetState(Driver.STATE_FINISHED, true);
                ++mChanging;
                theRow.Cells[kColStatus].Value = item.mDriver.GetLastRun(courseid).GetRawTimeStr();
                --mChanging;

                double time = item.mDriver.GetLastRun(courseid).GetRawTime();
                SetTime(time.ToString("F3"), item.mDriver.ToString());
                // Finishes from a timer, Ctrl+H included, update the event's last time;
                // ManualFinish does not.
                if (finishTime.IsFromTimer())
                {
                    mEvent.SetLastTime(time);
                }

                item.mDriver.GetClass().Reorder();
            }

            if (mEvent.mOptions.mPlaySound)
            {
                mFinishSound.controls.play();
            }
        }

        /// <summary>
        /// Clears the selected run's time after a confirm, or at once when Remove forces it.
        /// </summary>
        private void FinishClearTime(bool force = false)
        {
            int index = GetCurrentRow();
            if (index >= 0)
            {
                DataGridViewRow row = mRuns.Rows[index];
                DriverItem item = (DriverItem)row.Tag;
                if (item != null)
                {
                    DialogResult dialogResult;
                    if (force)
                    {
                        dialogResult = DialogResult.Yes;
                    }
                    else
                    {
                        dialogResult = System.Windows.Forms.MessageBox.Show("Are you sure you want to remove this time?", "Please Confirm Remove", MessageBoxButtons.YesNo);
                    }
                    if (DialogResult.Yes == dialogResult)
                    {
                        mEvent.WriteLog("Clearing time for driver " + item.mDriver.GetStr(false));

                        item.mRun.SetTime(0.0);
                        mEvent.UpdateRun(item.mDriver, item.mRun);

                        ++mChanging;
                        row.Cells[kColStatus].Value = item.mRun.GetRawTimeStr();
                        --mChanging;
                    }
                }
            }
        }

        /// <summary>
        /// Shortcut table used by ProcessDialogKey; returns true when a key was used. Ctrl+R clears
        /// a time, Ctrl+X removes, Ctrl+Shift+Alt+X force-removes, Ctrl+D toggles DNF, and + or -
        /// change penalties, severe with Ctrl. These work on read-only stations too; the start,
        /// finish, undo, move and test keys further down need a station that is not read-only.
        /// </summary>
        public bool HandleKey(System.Windows.Forms.Keys keyData)
        {
            bool handled = false;

            Console.WriteLine(keyData);
            if (keyData == (Keys.Control | Keys.R))
            {
                FinishClearTime();
                handled = true;
            }
            else if (keyData == (Keys.Control | Keys.X))
            {
                Remove();
                handled = true;
            }
            else if (keyData == (Keys.Control | Keys.Shift | Keys.Alt | Keys.X))
            {
                Remove(true);
                handled = true;
            }
            else if (keyData == (Keys.Control | Keys.D))
            {
                DNF();
                handled = true;
            }
            else
            {
                // Masking with KeyCode drops the modifiers, so + or - match with any modifier, and
                // the Control bit then decides severity.
                if ((keyData & Keys.KeyCode) == Keys.Add ||
                    (keyData & Keys.KeyCode) == Keys.Oemplus)
                {
                    AddPenalty(0 != (keyData & Keys.Control));
                    handled = true;
                }
                else if ((keyData & Keys.KeyCode) == Keys.Subtract ||
                         (keyData & Keys.KeyCode) == Keys.OemMinus)
                {
                    RemovePenalty(0 != (keyData & Keys.Control));
                    handled = true;
                }
                else
                {
                    if (!mEvent.IsReadOnly())
                    {
                        if (keyData == (Keys.Alt | Keys.F))
                        {
                            ManualFinish();
                            handled = true;
                        }
                        else if (keyData == (Keys.Alt | Keys.Shift | Keys.F))
                        {
                            UndoFinish(null);
                            handled = true;
                        }
                        else if (keyData == (Keys.Control | Keys.H))
                        {
                            // Ctrl+H and Ctrl+G act as a test timer: the stopwatch's elapsed
                            // milliseconds go in as a timer finish and a timer start, so Start
                            // resets mTimeOffset against them.
                            TimeSpan span = mWatch.Elapsed;

                            FinishTime finish = new FinishTime((int)span.TotalMilliseconds, true);
                            Finish(finish);

                            handled = true;
                        }
                        else if (keyData == (Keys.Control | Keys.G))
                        {
                            TimeSpan span = mWatch.Elapsed;

                            Start((int)span.TotalMilliseconds);
                            handled = true;
                        }
                        else if (keyData == (Keys.Alt | Keys.S))
                        {
                            ManualStart();
                            handled = true;
                        }
                        else if (keyData == (Keys.Alt | Keys.Shift | Keys.S))
                        {
                            UndoStart(null);
                            handled = true;
                        }
                        else if (keyData == (Keys.Control | Keys.Alt | Keys.T))
                        {
                            // Shows the time labels without a timer open.
                            mTime.Visible = true;
                            mTimeCar.Visible = true;
                            mNoTimer.Visible = false;
                            handled = true;
                        }
                        else if (keyData == (Keys.Alt | Keys.Up))
                        {
                            MoveUp();
                            handled = true;
                        }
                        else if (keyData == (Keys.Alt | Keys.Down))
                        {
                            MoveDown();
                            handled = true;
                        }
                        else if (keyData == (Keys.Control | Keys.Up))
                        {
                            MoveUp();
                            handled = true;
                        }
                        else if (keyData == (Keys.Control | Keys.Down))
                        {
                            MoveDown();
                            handled = true;
                        }
                    }
                }
            }

            return handled;
        }

        /// <summary>
        /// Keys that HandleKey uses stop here; others go on to normal dialog-key handling.
        /// </summary>
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
        {
            if (HandleKey(keyData))
            {
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Switching run group makes it the event's current group and reloads the grid.
        /// </summary>
        private void OnRunGroupChange(object sender, EventArgs e)
        {
            RunGroup group = (RunGroup)mRunGroup.SelectedItem;

            mEvent.SetRunGroup(group);

            FillRuns();
        }

        /// <summary>
        /// Every 100 ms while runs are timing, refreshes elapsed seconds on on-course rows and
        /// shows the oldest run's elapsed time in mRunningTime. Elapsed is local now minus the
        /// run's offset minus its start, e.g. now 47,160,000, offset 7,877 and start 47,142,123
        /// give 10.000. It walks up from the lowest on-course row for as many rows as there are
        /// running times, skipping rows not on course or without a run time.
        /// </summary>
        private void TimerEvent(object myObject, EventArgs myEventArgs)
        {
            if (mRunningTimes.Count > 0)
            {
                double time = GetCurrentTime();
                int index = FindOnCourse();
                int show = 0;

                ++mChanging;

                while ((index >= 0) && (show < mRunningTimes.Count))
                {
                    DataGridViewRow row = mRuns.Rows[index];
                    DriverItem item = (DriverItem)row.Tag;
                    if (Driver.STATE_ONCOURSE == item.mDriver.GetState())
                    {
                        if (null != item.mRunTime)
                        {
                            double temp = (time - item.mRunTime.offset - item.mRunTime.start) / 1000.0;
                            row.Cells[kColStatus].Value = temp.ToString("F3");
                        }
                    }

                    --index;
                    ++show;
                }

                --mChanging;

                // mRunningTimes[0] is the earliest start, so this label shows the car that has
                // been out longest.
                double current = (time - mRunningTimes[0].offset - mRunningTimes[0].start) / 1000.0;
                mRunningTime.Text = current.ToString("F3");
            }
            else
            {
                mRunningTime.Text = "";
            }
        }

        /// <summary>
        /// Rebuilds the grid from the current run group's runs on the current course, in the
        /// group's sorted order, and shows or names the split columns from the options. Does
        /// nothing during Setup. Status cells show each run's raw time string and zero splits show
        /// blank. The display timer starts the first time rows are built, and read-only settings
        /// are applied last.
        /// </summary>
        public void FillRuns()
        {
            if (!mInSetup)
            {
                mRuns.Columns[kColSplit1].Visible = mEvent.mOptions.mSplit1;
                mRuns.Columns[kColSplit1].HeaderText = mEvent.mOptions.mSplit1Name;
                mRuns.Columns[kColSplit2].Visible = mEvent.mOptions.mSplit2;
                mRuns.Columns[kColSplit2].HeaderText = mEvent.mOptions.mSplit2Name;

                mRuns.Rows.Clear();

                RunGroup group = mEvent.GetRunGroup();
                if (group != null)
                {
                    SortedSet<Run> runs = group.GetRuns();

                    DataGridViewRow row;
                    DataGridViewTextBoxCell cell;
                    double temp;
                    Driver driver;
                    int theCourse = mEvent.GetCurrentCourse();
                    foreach (Run run in runs)
                    {
                        if (run.GetCourse() == theCourse)
                        {
                            driver = run.GetDriver();

                            DriverInfo info = driver.GetDriverInfo();
                            row = new DataGridViewRow();
                            cell = new DataGridViewTextBoxCell();

                            mChanging++;

                            cell.Value = driver.GetNumber();
                            row.Cells.Add(cell);
                            cell = new DataGridViewTextBoxCell();
                            cell.Value = driver.GetClass().GetName();
                            row.Cells.Add(cell);
                            cell = new DataGridViewTextBoxCell();
                            cell.Value = run.GetRawTimeStr();
                            row.Cells.Add(cell);
                            cell = new DataGridViewTextBoxCell();
                            temp = run.GetSplit1();
                            if (0.0 != temp)
                            {
                                cell.Value = temp.ToString("F3");
                            }
                            else
                            {
                                cell.Value = "";
                            }
                            row.Cells.Add(cell);
                            cell = new DataGridViewTextBoxCell();
                            temp = run.GetSplit2();
                            if (0.0 != temp)
                            {
                                cell.Value = temp.ToString("F3");
                            }
                            else
                            {
                                cell.Value = "";
                            }
                            row.Cells.Add(cell);
                            cell = new DataGridViewTextBoxCell();
                            cell.Value = run.GetPenalty();
                            row.Cells.Add(cell);
                            cell = new DataGridViewTextBoxCell();
                            cell.Value = driver.GetRunNumber(theCourse, run).ToString();
                            row.Cells.Add(cell);
                            cell = new DataGridViewTextBoxCell();
                            cell.Value = info.mFirstName + " " + info.mLastName;
                            row.Cells.Add(cell);
                            cell = new DataGridViewTextBoxCell();
                            cell.Value = info.mCar;
                            row.Cells.Add(cell);
                            row.Tag = new DriverItem(driver, run);

                            mRuns.Rows.Add(row);

                            mChanging--;
                        }
                    }

                    // Guarded by Enabled so the Tick handler is attached once; the timer is not
                    // stopped anywhere here, so later calls skip this.
                    if (!mTimer.Enabled)
                    {
                        mTimer.Tick += new EventHandler(TimerEvent);
                        mTimer.Interval = 100;
                        mTimer.Start();
                    }
                }
                SetReadOnly(mEvent.mOptions);
            }

        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        private void classesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (!mValidate.IsValid())
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
            }
        }

        /// <summary>
        /// Letters and digits pressed without Ctrl or Alt on the controls wired to this handler go
        /// to the Stage Car box: focus moves there, the caret goes to the end and the key is
        /// replayed through SendKeys, so a car number can be typed from anywhere on the form.
        /// Ctrl+Up and Ctrl+Down are marked as input keys.
        /// </summary>
        private void OnPreviewKey(object sender, PreviewKeyDownEventArgs e)
        {
            if (!e.Control && !e.Alt)
            {
                bool valid = false;
                if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
                {
                    valid = true;
                }
                else if (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
                {
                    valid = true;
                }
                else if (e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z)
                {
                    valid = true;
                }

                if (valid)
                {
                    e.IsInputKey = true;
                    mNextCar.Focus();
                    mNextCar.Select(mNextCar.Text.Length, 0);
                    SendKeys.Send(((char)e.KeyValue).ToString());
                    return;
                }
            }
            else if (e.Control)
            {
                if (Keys.Up == e.KeyCode)
                {
                    e.IsInputKey = true;
                    Console.WriteLine("Up");
                }
                else if (Keys.Down == e.KeyCode)
                {
                    e.IsInputKey = true;
                    Console.WriteLine("Down");
                }
            }
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
        }

        /// <summary>
        /// Tells the open driver and run group editors that car classes changed so they refresh
        /// their class lists.
        /// </summary>
        public void ClassesChanged()
        {
            if (null != mEditDrivers)
            {
                mEditDrivers.UpdateCarClasses();
            }
            if (null != mEditRunGroups)
            {
                mEditRunGroups.UpdateCarClasses();
            }
        }

        public void RunGroupsUpdated()
        {
            mRunGroup.DataSource = mEvent.GetRunGroups();
        }

        public void CoursesUpdated()
        {
            mCourse.DataSource = mEvent.GetCourses();
        }

        /// <summary>
        /// Opens the USB scanner setup as a modal dialog after calling SetupScanner on the scanner
        /// input, and clears the field when it returns.
        /// </summary>
        private void ScannerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (null == mSetup)
            {
                mSetup = new SetupScanner(true);
                mScannerInput.SetupScanner();
                mSetup.ShowDialog();
                mSetup = null;
            }
        }

        private void resetScannerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mScannerInput.ResetScanner();
        }

        /// <summary>
        /// Precondition: the scanner setup dialog is open, since mSetup is used without a null
        /// check.
        /// </summary>
        public void SetupDone()
        {
            mSetup.Close();
            mSetup = null;
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Register register = new Register();
            register.ShowDialog();
        }

        /// <summary>
        /// Environment.Exit ends the whole process with exit code 1, including other open windows
        /// and port threads.
        /// </summary>
        private void OnClosed(object sender, FormClosedEventArgs e)
        {
            Application.Exit();
            Environment.Exit(1);
        }

        /// <summary>
        /// Makes the chosen course the event's current one by its text and reloads the grid.
        /// </summary>
        private void OnCourseChanged(object sender, EventArgs e)
        {
            mEvent.SetCourse(mCourse.Text);
            FillRuns();
        }

        /// <summary>
        /// Decides per cell whether editing is allowed. The run count column is never editable.
        /// Rows above the first staged row, or the first on-course row when none is staged, are
        /// fully editable; rows from there down can change everything but the status column. With
        /// no such row every other column is editable. E.g. with staged rows from 5 on, row 3's
        /// status can be typed but row 6's cannot.
        /// </summary>
        private void OnCellEnter(object sender, DataGridViewCellEventArgs e)
        {
            bool noChange = true;
            if (kColRuns != e.ColumnIndex)
            {
                DataGridViewRow row = FindFirstStaged();
                if (row == null)
                {
                    row = FindFirstOnCourse();
                }
                if (row != null)
                {
                    if (e.RowIndex < row.Index)
                    {
                        noChange = false;
                    }
                    else
                    {
                        noChange = (kColStatus == e.ColumnIndex);
                    }
                }
                else
                {
                    noChange = false;
                }
            }

            mRuns.Rows[e.RowIndex].Cells[e.ColumnIndex].ReadOnly = noChange;
        }

        /// <summary>
        /// Moves the row's run to the driver named by number and class as FindDriver returns it.
        /// The new driver takes over a staged or on-course state, the old one is set finished, both
        /// classes are reordered, and an old driver left with no runs or details is deleted. The
        /// row then shows the new driver's run number, name and car.
        /// </summary>
        private void UpdateDriver(string number, string carClassName, DriverItem item, DataGridViewRow row)
        {
            Driver newDriver = mEvent.FindDriver(number + " " + carClassName, true, false);
            int courseid = item.mRun.GetCourse();

            mEvent.WriteLog("Change driver " + item.mDriver.GetStr(false) + " to " + newDriver.GetStr(false));

            if (item.mDriver.IsRunStaged(item.mRun))
            {
                newDriver.SetState(Driver.STATE_STAGED, false);
            }
            else if (item.mDriver.IsRunOnCourse(item.mRun))
            {
                newDriver.SetState(Driver.STATE_ONCOURSE, false);
            }

            item.mDriver.SetState(Driver.STATE_FINISHED, false);
            item.mDriver.RemoveRun(item.mRun, true, true);
            newDriver.AddRun(item.mRun, true, true);
            item.mRun.SetDriver(newDriver);

            CarClass oldClass = item.mDriver.GetClass();
            oldClass.Reorder();

            CarClass newClass = newDriver.GetClass();
            if (newClass != oldClass)
            {
                newClass.Reorder();
            }

            if (!item.mDriver.MadeAnyRuns() && !item.mDriver.HasInfo())
            {
                mEvent.DeleteDriver(item.mDriver);
            }

            item.mDriver = newDriver;

            ++mChanging;
            row.Cells[kColRuns].Value = newDriver.GetRunNumber(item.mRun.GetCourse(), item.mRun).ToString();
            DriverInfo info = newDriver.GetDriverInfo();
            row.Cells[kColDriver].Value = info.mFirstName + " " + info.mLastName;
            row.Cells[kColCar].Value = info.mCar;
            row.Tag = item;
            --mChanging;
        }

        /// <summary>
        /// Rewrites name and car on every row of this driver, since one driver can have several
        /// rows.
        /// </summary>
        private void UpdateDriverInfo(Driver driver, DriverInfo info)
        {
            foreach (DataGridViewRow row in mRuns.Rows)
            {
                DriverItem item = (DriverItem)row.Tag;
                if (item.mDriver == driver)
                {
                    ++mChanging;
                    row.Cells[kColDriver].Value = info.mFirstName + " " + info.mLastName;
                    row.Cells[kColCar].Value = info.mCar;
                    --mChanging;
                }
            }
        }

        /// <summary>
        /// Writes a user edit of one cell back to the event. It runs only when mChanging is 0 and
        /// the event is not notifying, and raises mChanging while it works, so values it writes
        /// back into cells do not re-enter it. A negative count is reset to 0 first.
        /// </summary>
        private void OnCellChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (mChanging < 0)
            {
                mChanging = 0;
            }
            if (0 == mChanging && e.RowIndex >= 0 && !mEvent.InNotify())
            {
                mChanging++;
                DataGridViewRow row = mRuns.Rows[e.RowIndex];
                DataGridViewCell cell = row.Cells[e.ColumnIndex];
                DriverItem item = (DriverItem)row.Tag;

                switch (e.ColumnIndex)
                {
                    // Number and class together name the driver; a change to either moves the run
                    // through UpdateDriver, and a cleared cell gets the current value back.
                    case kColCarNum: // Number
                        if (cell.Value != null)
                        {
                            string number = cell.Value.ToString()!;
                            string carClassName = row.Cells[kColCarClass].Value.ToString()!;
                            if (item.mDriver.GetNumber() != number ||
                                item.mDriver.GetClass().GetName() != carClassName)
                            {
                                UpdateDriver(number, carClassName, item, row);
                            }
                        }
                        else
                        {
                            cell.Value = item.mDriver.GetNumber();
                        }
                        break;
                    case kColCarClass: // ClassName
                        if (cell.Value != null)
                        {
                            string number = row.Cells[kColCarNum].Value.ToString()!;
                            string carClassName = cell.Value.ToString()!;
                            if (item.mDriver.GetNumber() != number ||
                                item.mDriver.GetClass().GetName() != carClassName)
                            {
                                UpdateDriver(number, carClassName, item, row);
                            }
                        }
                        else
                        {
                            cell.Value = item.mDriver.GetClass().GetName();
                        }
                        break;
                    // A time can be typed only for a finished or idle driver; text that is not a
                    // number sets 0, and the cell is rewritten from the run.
                    case kColStatus: // Run time
                        int state = item.mDriver.GetState();
                        if (Driver.STATE_FINISHED == state || Driver.STATE_NONE == state)
                        {
                            mEvent.WriteLog("Manually setting finish time for driver " + item.mDriver.GetStr(false));

                            double time;
                            if ((cell.Value == null) || !double.TryParse(cell.Value.ToString(), out time))
                            {
                                time = 0;
                            }
                            item.mDriver.SetTime(item.mRun, time, mEvent.GetCurrentCourse());
                            mEvent.UpdateRun(item.mDriver, item.mRun);
                            cell.Value = item.mRun.GetRawTimeStr();
                            item.mDriver.GetClass().Reorder();
                        }
                        break;
                    case kColSplit1:
                        state = item.mDriver.GetState();
                        // Splits can be typed in any state but staged; text that is not a number
                        // sets 0.
                        if (Driver.STATE_STAGED != state)
                        {
                            mEvent.WriteLog("Manually setting split1 time for driver " + item.mDriver.GetStr(false));

                            double time;
                            if (cell.Value == null || !double.TryParse(cell.Value.ToString(), out time))
                            {
                                time = 0;
                            }
                            item.mRun.SetSplit1(time);
                            mEvent.UpdateRun(item.mDriver, item.mRun);
                            cell.Value = item.mRun.GetSplit1Str();
                            item.mDriver.GetClass().Reorder();
                        }
                        break;
                    case kColSplit2:
                        state = item.mDriver.GetState();
                        if (Driver.STATE_STAGED != state)
                        {
                            mEvent.WriteLog("Manually setting split2 time for driver " + item.mDriver.GetStr(false));

                            double time;
                            if (cell.Value == null || !double.TryParse(cell.Value.ToString(), out time))
                            {
                                time = 0;
                            }
                            item.mRun.SetSplit2(time);
                            mEvent.UpdateRun(item.mDriver, item.mRun);
                            cell.Value = item.mRun.GetSplit2Str();
                            item.mDriver.GetClass().Reorder();
                        }
                        break;
                    // Penalty text: DNF keeps the cones and gates and sets DNF; otherwise cones,
                    // then gates in brackets. E.g. 3(1) gives 3 cones and 1 gate, 2 gives 2 cones,
                    // and an empty or cleared cell gives no penalty. Other text puts the stored
                    // penalty back. The run is updated by ID with its raw time and splits
                    // unchanged.
                    case kColPenalty: // Penalty
                        int cones;
                        int gates;
                        bool bDNF;
                        if (cell.Value == null)
                        {
                            cones = 0;
                            gates = 0;
                            bDNF = false;
                        }
                        else
                        {
                            string penalty = cell.Value.ToString()!.ToUpper();
                            if ("DNF" == penalty)
                            {
                                cones = item.mRun.GetCones();
                                gates = item.mRun.GetGates();
                                bDNF = true;
                            }
                            else
                            {
                                int idx = penalty.IndexOf('(');
                                string conesText = (idx >= 0) ? penalty.Substring(0, idx).Trim() : penalty.Trim();
                                gates = 0;

                                // Text that is no penalty puts the stored penalty back.
                                if (!int.TryParse((conesText.Length > 0) ? conesText : "0", out cones) ||
                                    ((idx >= 0) && !int.TryParse(penalty.Substring(idx + 1).TrimEnd(')', ' '), out gates)))
                                {
                                    cell.Value = item.mRun.GetPenalty();
                                    break;
                                }

                                bDNF = false;
                            }
                        }
                        item.mDriver.UpdateRunByID(item.mRun, item.mRun.GetRawTime(false), cones, gates, bDNF, item.mRun.GetSplit1(), item.mRun.GetSplit2());
                        break;
                    case kColDriver: // Driver Name
                        {
                            mEvent.WriteLog("Manually changing driver name " + item.mDriver.GetStr(false));

                            DriverInfo info = item.mDriver.GetDriverInfo();
                            string[] parts;
                            if (cell.Value == null)
                            {
                                parts = new string[1] { "" };
                            }
                            else
                            {
                                parts = cell.Value.ToString()!.Split(' ');
                            }
                            // The first word becomes the first name and the rest the last name,
                            // e.g. Jo Ann Lee gives Jo and Ann Lee, unlike the CSV import, where
                            // only the last word is the last name.
                            info.mFirstName = parts[0];
                            if (parts.Length > 1)
                            {
                                info.mLastName = parts[1];
                                for (int i = 2; i < parts.Length; i++)
                                {
                                    info.mLastName += " " + parts[i];
                                }
                            }
                            else
                            {
                                info.mLastName = "";
                            }
                            item.mDriver.SetDriverInfo(info);
                            UpdateDriverInfo(item.mDriver, info);
                        }
                        break;
                    case kColCar: // Car Desc.
                        {
                            mEvent.WriteLog("Manually changing car description for driver " + item.mDriver.GetStr(false));

                            DriverInfo info = item.mDriver.GetDriverInfo();
                            // A cleared car cell stores an empty car description.
                            if (cell.Value == null)
                            {
                                info.mCar = "";
                            }
                            else
                            {
                                info.mCar = cell.Value.ToString()!;
                            }
                            item.mDriver.SetDriverInfo(info);
                            UpdateDriverInfo(item.mDriver, info);
                        }
                        break;
                }
                --mChanging;
            }
        }

        /// <summary>
        /// After a confirm, resets the event and reloads the grid, then finishes each remaining
        /// running time by hand with sound off. Each ManualFinish removes one entry from
        /// mRunningTimes, so the loop ends when the list is empty, and the sound setting is put
        /// back afterwards.
        /// </summary>
        private void resetEventToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("This will remove all cars from being staged or on course. Are you sure you want to reset this event?", "Please Confirm Reset", MessageBoxButtons.YesNo);
            if (DialogResult.Yes == result)
            {
                mEvent.Reset();
                FillRuns();

                bool playSound = mEvent.mOptions.mPlaySound;
                mEvent.mOptions.mPlaySound = false;
                while (mRunningTimes.Count > 0)
                {
                    ManualFinish();
                }
                mEvent.mOptions.mPlaySound = playSound;
            }
        }

        private void swapStartFinishToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mSwapped = !mSwapped;
        }

        private void preferencesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Preferences preferences = new Preferences(mEvent);
            preferences.ShowDialog();
        }

        /// <summary>
        /// Adds one imported run from a run field: empty text adds nothing, DNF adds a DNF run, and
        /// a time with cones in brackets has two seconds per cone taken off, e.g. 45.123(2) stores
        /// 41.123 with 2 cones.
        /// </summary>
        private void ProntoRun(Driver driver, RunGroup group, string part)
        {
            if (part.Length > 0)
            {
                Run run = new Run(mEvent, driver, group, mEvent.GetCurrentCourse());

                if ("DNF" == part)
                {
                    run.SetDNF(true);
                    driver.AddRun(run, true, false);
                }
                else
                {
                    int idx = part.IndexOf('(');
                    int cones = 0;
                    double time;
                    if (idx > 0)
                    {
                        int end = part.IndexOf(')');
                        cones = int.Parse(part.Substring(idx + 1, end - idx - 1));
                        part = part.Substring(0, idx);
                    }
                    time = Convert.ToDouble(part) - (cones * 2);
                    run.SetCones(cones);
                    run.SetTime(time);
                    driver.AddRun(run, true, false);
                }
            }
        }

        /// <summary>
        /// Maps a full class name from the fixed-width file to its short class code; a name not in
        /// the table is used as given.
        /// </summary>
        private string ConvertClassName(string fullName)
        {
            string className;

            switch (fullName)
            {
                case "Super Street":
                    className = "SS";
                    break;
                case "A Street":
                    className = "AS";
                    break;
                case "B Street":
                    className = "BS";
                    break;
                case "C Street":
                    className = "CS";
                    break;
                case "D Street":
                    className = "DS";
                    break;
                case "E Street":
                    className = "ES";
                    break;
                case "F Street":
                    className = "FS";
                    break;
                case "G Street":
                    className = "GS";
                    break;
                case "H Street":
                    className = "HS";
                    break;
                case "Solo Spec Coupe":
                    className = "SSC";
                    break;
                case "Super Street R":
                    className = "SSR";
                    break;
                case "Heritage Class Street":
                    className = "HCS";
                    break;
                case "Heritage Class Race":
                    className = "HCR";
                    break;
                case "Street Touring Hatch":
                    className = "STH";
                    break;
                case "Street Touring Sport":
                    className = "STS";
                    break;
                case "Street Touring Xtreme":
                    className = "STX";
                    break;
                case "Street Touring Roadster":
                    className = "STR";
                    break;
                case "Street Touring Ultra":
                    className = "STU";
                    break;
                case "Super Street Touring":
                    className = "SST";
                    break;
                case "Open Street Tire":
                    className = "OST";
                    break;
                case "X Class":
                    className = "X";
                    break;
                case "Indexed Ladies":
                    className = "W";
                    break;
                case "Street Prep/Street Mod":
                    className = "S";
                    break;
                case "Prep/Mod":
                    className = "PM";
                    break;
                case "Classic American Muscle C":
                    className = "CAMC";
                    break;
                case "Classic American Muscle T":
                    className = "CAMT";
                    break;
                case "Classic American Muscle S":
                    className = "CAMS";
                    break;
                case "Xtreme Street A":
                    className = "XA";
                    break;
                case "Xtreme Street B":
                    className = "XB";
                    break;
                case "Electric Vehicle":
                    className = "EV";
                    break;
                case "Formula SAE":
                    className = "FSAE";
                    break;
                case "Super Street Prepared":
                    className = "SSP";
                    break;
                case "Open Street Prepared":
                    className = "OSP";
                    break;
                case "Street Modified":
                    className = "SM";
                    break;
                case "Street Modified FWD":
                    className = "SMF";
                    break;
                case "Super Street Modified":
                    className = "SSM";
                    break;
                default:
                    className = fullName;
                    break;
            }

            return className;
        }

        /// <summary>
        /// Rebinds run groups and courses and reloads the grid together after the event changes.
        /// </summary>
        public void EventChanged()
        {
            RunGroupsUpdated();
            CoursesUpdated();
            FillRuns();

        }

        /// <summary>
        /// Imports a fixed-width entry file, only into an event without drivers. Each line gives a
        /// driver by fixed character positions and up to six runs; a driver already in the class
        /// under that number is reused and gets the line's details. Runs are added only while the
        /// driver has none, and the driver then joins the run group. The lists and grid are
        /// refreshed at the end even when no file was read.
        /// </summary>
        private void prontoEventToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!mValidate.IsValid())
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
                return;
            }

            if (0 != mEvent.GetDriverCount())
            {
                MessageBox.Show("This event already has drivers, you cannot import an event.", "Error");
                return;
            }

            OpenFileDialog thisDialog = new OpenFileDialog();
            thisDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            thisDialog.FilterIndex = 2;
            thisDialog.RestoreDirectory = true;

            RunGroup active;
            if (0 == mEvent.GetRunGroupSize())
            {
                active = mEvent.AddRunGroup("Heat 1");
            }
            else
            {
                active = mEvent.GetRunGroup();
            }
            if (DialogResult.OK == thisDialog.ShowDialog())
            {
                StreamReader reader;

                try
                {
                    reader = new StreamReader(thisDialog.FileName);
                }
                catch
                {
                    reader = null;
                    MessageBox.Show("Cannot open file.");
                }
                if (reader != null)
                {
                    StopAutoComplete();

                    while (reader.Peek() != -1)
                    {
                        string line = reader.ReadLine()!;
                        // A line too short for the fixed fields, up to the last run at 568, is no
                        // driver's.
                        if (line.Length < 581)
                        {
                            continue;
                        }

                        Driver driver;
                        DriverInfo info;
                        CarClass theClass;
                        CarClass idxClass;

                        // Index class: the first word of the 11 characters at 504; a blank field
                        // means the driver is not indexed.
                        string idxClassName = line.Substring(504, 11);
                        string[] idxParts = idxClassName.Split(' ');
                        if (idxParts[0].Length > 0)
                        {
                            idxClass = mEvent.FindCarClass(idxParts[0], true, active);
                        }
                        else
                        {
                            idxClass = null;
                        }

                        // Class code at 150 (6 characters); when blank, the full class name at 157
                        // (39 characters) is mapped through ConvertClassName.
                        string className = line.Substring(150, 6).Trim();
                        if (className.Length == 0)
                        {
                            className = line.Substring(157, 39).Trim();
                            className = ConvertClassName(className);
                        }

                        theClass = mEvent.FindCarClass(className, true, active);

                        info = new DriverInfo();
                        // Name at 273 and city/state at 431 are split like the CSV fields, with
                        // the last word as last name or state.
                        string name = line.Substring(273, 30).Trim();
                        string[] parts = name.Split(' ');
                        info.mLastName = parts[parts.Length - 1];
                        for (int i = 0; i < parts.Length - 1; i++)
                        {
                            if (i > 0)
                            {
                                info.mFirstName += " ";
                            }
                            info.mFirstName += parts[i];
                        }

                        string cityState = line.Substring(431, 35).Trim();
                        parts = cityState.Split(' ');
                        info.mState = parts[parts.Length-1];

                        for (int i = 0; i < parts.Length - 1; i++)
                        {
                            if (i > 0)
                            {
                                info.mCity += " ";
                            }
                            info.mCity += parts[i];
                        }

                        info.mCar = line.Substring(303, 30).Trim();
                        // An R at 256 marks a novice; the car number is the 4 characters at 268.
                        info.mNovice = ("R" == line.Substring(256, 1));
                        string theirDriverNumber = line.Substring(268, 4).Trim();

                        driver = mEvent.FindDriver(theClass.GetName(), theirDriverNumber);
                        if (driver == null)
                        {
                            if (idxClass != null)
                            {
                                driver = new Driver(mEvent, theClass, idxClass, theirDriverNumber, active);
                            }
                            else
                            {
                                driver = new Driver(mEvent, theClass, theirDriverNumber, active);
                            }
                        }
                        driver.SetDriverInfo(info);

                        // Runs come in two groups of three 13-character fields, at 363, 377 and
                        // 391 and at 540, 554 and 568; a driver that already has runs gets no new
                        // ones.
                        if (!driver.MadeAnyRuns())
                        {
                            string runPart = line.Substring(363, 13).Trim();
                            ProntoRun(driver, active, runPart);
                            runPart = line.Substring(377, 13).Trim();
                            ProntoRun(driver, active, runPart);
                            runPart = line.Substring(391, 13).Trim();
                            ProntoRun(driver, active, runPart);

                            runPart = line.Substring(540, 13).Trim();
                            ProntoRun(driver, active, runPart);
                            runPart = line.Substring(554, 13).Trim();
                            ProntoRun(driver, active, runPart);
                            runPart = line.Substring(568, 13).Trim();
                            ProntoRun(driver, active, runPart);

                            active.AddRun(driver);
                        }
                    }

                    StartAutoComplete();

                    reader.Close();
                }
            }
            EventChanged();
        }

        /// <summary>
        /// Like the other export, import, results and season items, this opens only for a validated
        /// copy; otherwise the Disabled dialog shows.
        /// </summary>
        private void gridToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!mValidate.IsValid())
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
                return;
            }

            ExportGrid export = new ExportGrid(mEvent);
            export.Show();
        }

        private void exportEventToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!mValidate.IsValid())
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
                return;
            }
            mEvent.ExportEvent();
        }

        private void importEventToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!mValidate.IsValid())
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
                return;
            }
            // A whole event can be imported only into an event without drivers.
            if (0 != mEvent.GetDriverCount())
            {
                MessageBox.Show("This event already has drivers, you cannot import an event.", "Error");
                return;
            }
            mEvent.ImportEvent();
        }

        private void openToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SelectEvent selectEvent = new SelectEvent(this, mEvent);
            selectEvent.ShowDialog();
        }

        private void resultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!mValidate.IsValid())
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
                return;
            }

            Results showResults = new Results(mEvent);
            showResults.Show();
        }

        private void seasonEditToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!mValidate.IsValid())
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
                return;
            }

            Seasons setup = new Seasons(mEvent);
            setup.ShowDialog();
        }

        private void seasonResultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!mValidate.IsValid())
            {
                Disabled disabled = new Disabled();
                disabled.ShowDialog();
                return;
            }
        }

        public void CloseFinishTimes()
        {
            mFinishTimes = null;
        }

        /// <summary>
        /// The finish-times window is handed mFinishedTimes; Finish, FullRun, UndoFinish and
        /// SetTimes push their changes to it while it is open.
        /// </summary>
        private void showFinishTimesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (mFinishTimes == null)
            {
                mFinishTimes = new FinishTimes(this, mFinishedTimes);
                mFinishTimes.Show();
            }
        }

        /// <summary>
        /// Leaving the penalty cell redraws it from the run, so typed text that was not taken is
        /// replaced by the stored penalty.
        /// </summary>
        private void OnCellLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (kColPenalty == e.ColumnIndex)
            {
                DataGridViewRow row = mRuns.Rows[e.RowIndex];
                DataGridViewCell cell = row.Cells[e.ColumnIndex];
                DriverItem item = (DriverItem)row.Tag;

                ++mChanging;
                cell.Value = item.mRun.GetPenalty();
                --mChanging;
            }
        }

        private void ScannerReceivedHandler(
            object sender,
            System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            SerialPort sp = (SerialPort)sender;
            string indata = sp.ReadExisting();
            // The scan stages the car on the window's thread, as the timer's records do.
            mSyncContext.Post(new SendOrPostCallback(o => HandleScanner((string)o)), indata);
        }

        /// <summary>
        /// Opens the scanner serial port, using the only port or asking when there are several. The
        /// baud rate comes from the user's scannerBaud registry value, 9600 when the value or key
        /// is missing. Each scan's text goes through ScannerReceivedHandler to HandleScanner, and
        /// the Open and Close items are set from whether this call opened a port.
        /// </summary>
        private void openToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            string[] ports = SerialPort.GetPortNames();

            string portname = "";
            bool success = false;

            if (null == mScanner)
            {
                if (0 != ports.Length)
                {
                    if (ports.Length > 1)
                    {
                        SelectCOMPort select = new SelectCOMPort(ports);
                        if (select.ShowDialog() == DialogResult.OK)
                        {
                            portname = select.GetName();
                        }
                    }
                    else
                    {
                        portname = ports[0];
                    }

                    if (portname.Length > 0)
                    {
                        int baud = (int)(Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex", "scannerBaud", 9600) ?? 9600);
                        mScanner = new SerialPort(portname, baud, Parity.None, 8, StopBits.One);
                        mScanner.DataReceived += new SerialDataReceivedEventHandler(ScannerReceivedHandler);
                        mScanner.RtsEnable = true;
                        mScanner.DtrEnable = true;
                        try
                        {
                            mScanner.Open();
                            SerialEvents.Watch(mScanner, ScannerReceivedHandler);
                        }
                        catch
                        {
                            mScanner = null;
                        }
                        success = (null != mScanner);
                    }
                }
            }
            openToolStripMenuItem1.Enabled = !success;
            closeToolStripMenuItem.Enabled = success;
        }

        /// <summary>
        /// Closes the scanner port if open and sets the menu to its closed state; the constructor
        /// calls it to set that state at start.
        /// </summary>
        private void closeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (null != mScanner)
            {
                mScanner.Close();
                mScanner = null;
            }
            openToolStripMenuItem1.Enabled = true;
            closeToolStripMenuItem.Enabled = false;
        }

        public string GetLatestVersion()
        {
            return mValidate.GetVersion();
        }

        /// <summary>
        /// Refreshes the lowest grid row of this driver with number, class, state, name and car;
        /// the loop stops after that row, so earlier rows of the driver keep their text.
        /// </summary>
        public void UpdateDriver(Driver driver)
        {
            ++mChanging;

            int id = driver.GetID();
            CarClass theClass = driver.GetClass();
            DriverInfo info = driver.GetDriverInfo();

            for (int i = (mRuns.RowCount - 1); i >= 0; i--)
            {
                DataGridViewRow row = mRuns.Rows[i];
                DriverItem item = row.Tag as DriverItem;
                if ((item != null) && (item.mDriver.GetID() == id))
                {
                    row.Cells[kColCarNum].Value = driver.GetNumber();
                    row.Cells[kColCarClass].Value = theClass.GetName();
                    row.Cells[kColStatus].Value = driver.GetStateDescription();
                    row.Cells[kColDriver].Value = info.mFirstName + " " + info.mLastName;
                    row.Cells[kColCar].Value = info.mCar;
                    break;
                }
            }

            --mChanging;
        }

        /// <summary>
        /// Refreshes status, splits and penalty on every row showing this run ID.
        /// </summary>
        public void UpdateRun(int runID, Run run)
        {
            ++mChanging;

            for (int i = (mRuns.RowCount - 1); i >= 0; i--)
            {
                DataGridViewRow row = mRuns.Rows[i];
                DriverItem item = row.Tag as DriverItem;
                if ((item != null) && (item.mRun.GetID() == runID))
                {
                    Driver driver = item.mDriver;
                    row.Cells[kColStatus].Value = driver.GetStateDescription();
                    row.Cells[kColSplit1].Value = run.GetSplit1Str();
                    row.Cells[kColSplit2].Value = run.GetSplit2Str();
                    row.Cells[kColPenalty].Value = run.GetPenalty();
                }
            }

            --mChanging;
        }

        /// <summary>
        /// Removes rows with this run ID; walking from the end keeps the indexes of rows not yet
        /// visited valid while rows are removed.
        /// </summary>
        public void RemoveRun(int runID)
        {
            for (int i = (mRuns.RowCount - 1); i >= 0; i--)
            {
                DataGridViewRow row = mRuns.Rows[i];
                DriverItem item = row.Tag as DriverItem;
                if ((item != null) && (item.mRun.GetID() == runID))
                {
                    mRuns.Rows.Remove(row);
                }
            }
        }

        /// <summary>
        /// Static handlers that write exception text to the log of the event created by the last
        /// constructed window.
        /// </summary>
        public static void ThreadException(object sender, ThreadExceptionEventArgs t)
        {
            sEvent.WriteLog(t.Exception.ToString());
        }

        public static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            sEvent.WriteLog(e.ExceptionObject.ToString());
        }

        /// <summary>
        /// Toggles the Shortcuts window; ShortcutsClosed clears the field when the window closes by
        /// itself.
        /// </summary>
        private void shortcutsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (null != mShortcuts)
            {
                mShortcuts.Close();
                mShortcuts = null;
            }
            else
            {
                mShortcuts = new Shortcuts(this);
                mShortcuts.Show();
            }
        }

        public void ShortcutsClosed()
        {
            mShortcuts = null;
        }

        private void ShowNotValid(string message)
        {
            MessageBox.Show(message, "Error");
        }

        /// <summary>
        /// Shows the message on the UI thread through Invoke, which blocks the calling thread until
        /// the box is dismissed.
        /// </summary>
        public void NoLongerValid(string message)
        {
            Invoke(new MethodInvoker(() =>
            {
                ShowNotValid(message);
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. The grid's columns are added in the order the kCol constants use,
        /// its CellEnter, CellLeave and CellValueChanged events drive editing, and mStage is the
        /// form's AcceptButton, so Enter stages the typed car.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventWindow));
            this.mRunGroupLabel = new System.Windows.Forms.Label();
            this.mRunGroup = new System.Windows.Forms.ComboBox();
            this.mTime = new System.Windows.Forms.Label();
            this.mNoTimer = new System.Windows.Forms.Label();
            this.mStage = new System.Windows.Forms.Button();
            this.EventMenu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importEventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.MSREventMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.prontoEventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportEventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resultsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.seasonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.seasonEditToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditEventMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditClassesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditDriversMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditRunGroupsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditAuditGridMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setupScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cOMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetScannerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetEventToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.OpenTimerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CloseTimerItem = new System.Windows.Forms.ToolStripMenuItem();
            this.swapStartFinishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showFinishTimesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.shortcutsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.mNextCar = new System.Windows.Forms.TextBox();
            this.mCourse = new System.Windows.Forms.ComboBox();
            this.mCourseLabel = new System.Windows.Forms.Label();
            this.mRuns = new System.Windows.Forms.DataGridView();
            this.Num = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Class = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RunStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Split1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Split2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RunPenalty = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RunCount = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DriverName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.CarDesc = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.currentCourseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.allCoursesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mRunningTime = new System.Windows.Forms.Label();
            this.mTimeCar = new System.Windows.Forms.Label();
            this.EventMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mRuns)).BeginInit();
            this.SuspendLayout();
            // 
            // mRunGroupLabel
            // 
            this.mRunGroupLabel.AutoSize = true;
            this.mRunGroupLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.mRunGroupLabel.Location = new System.Drawing.Point(13, 91);
            this.mRunGroupLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.mRunGroupLabel.Name = "mRunGroupLabel";
            this.mRunGroupLabel.Size = new System.Drawing.Size(92, 20);
            this.mRunGroupLabel.TabIndex = 4;
            this.mRunGroupLabel.Text = "Run &Group:";
            this.mRunGroupLabel.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKey);
            // 
            // mRunGroup
            // 
            this.mRunGroup.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.mRunGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mRunGroup.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.mRunGroup.FormattingEnabled = true;
            this.mRunGroup.Location = new System.Drawing.Point(103, 88);
            this.mRunGroup.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mRunGroup.Name = "mRunGroup";
            this.mRunGroup.Size = new System.Drawing.Size(140, 28);
            this.mRunGroup.TabIndex = 5;
            this.mRunGroup.SelectedIndexChanged += new System.EventHandler(this.OnRunGroupChange);
            this.mRunGroup.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKey);
            // 
            // mTime
            // 
            this.mTime.AutoSize = true;
            this.mTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Bold);
            this.mTime.Location = new System.Drawing.Point(251, 42);
            this.mTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.mTime.Name = "mTime";
            this.mTime.Size = new System.Drawing.Size(150, 55);
            this.mTime.TabIndex = 10;
            this.mTime.Text = "0.000";
            this.mTime.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKey);
            // 
            // mNoTimer
            // 
            this.mNoTimer.AutoSize = true;
            this.mNoTimer.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.mNoTimer.Location = new System.Drawing.Point(247, 76);
            this.mNoTimer.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.mNoTimer.Name = "mNoTimer";
            this.mNoTimer.Size = new System.Drawing.Size(72, 20);
            this.mNoTimer.TabIndex = 11;
            this.mNoTimer.Text = "No Timer";
            this.mNoTimer.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKey);
            // 
            // mStage
            // 
            this.mStage.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.mStage.Location = new System.Drawing.Point(217, 152);
            this.mStage.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mStage.Name = "mStage";
            this.mStage.Size = new System.Drawing.Size(99, 36);
            this.mStage.TabIndex = 8;
            this.mStage.Text = "S&tage";
            this.mStage.UseVisualStyleBackColor = true;
            this.mStage.Click += new System.EventHandler(this.mStage_Click);
            this.mStage.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKey);
            // 
            // EventMenu
            // 
            this.EventMenu.Font = new System.Drawing.Font("Segoe UI", 15.75F);
            this.EventMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.EditToolStripMenuItem,
            this.timerToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.EventMenu.Location = new System.Drawing.Point(0, 0);
            this.EventMenu.Name = "EventMenu";
            this.EventMenu.Padding = new System.Windows.Forms.Padding(7, 2, 0, 2);
            this.EventMenu.Size = new System.Drawing.Size(759, 38);
            this.EventMenu.TabIndex = 1;
            this.EventMenu.Text = "EventMenu";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem,
            this.importToolStripMenuItem,
            this.exportToolStripMenuItem,
            this.resultsToolStripMenuItem,
            this.seasonToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(56, 34);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            this.openToolStripMenuItem.Size = new System.Drawing.Size(180, 34);
            this.openToolStripMenuItem.Text = "Open...";
            this.openToolStripMenuItem.Click += new System.EventHandler(this.openToolStripMenuItem_Click);
            // 
            // importToolStripMenuItem
            // 
            this.importToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.importEventToolStripMenuItem,
            this.MSREventMenuItem,
            this.prontoEventToolStripMenuItem});
            this.importToolStripMenuItem.Name = "importToolStripMenuItem";
            this.importToolStripMenuItem.Size = new System.Drawing.Size(180, 34);
            this.importToolStripMenuItem.Text = "Import";
            // 
            // importEventToolStripMenuItem
            // 
            this.importEventToolStripMenuItem.Name = "importEventToolStripMenuItem";
            this.importEventToolStripMenuItem.Size = new System.Drawing.Size(205, 34);
            this.importEventToolStripMenuItem.Text = "Event";
            this.importEventToolStripMenuItem.Click += new System.EventHandler(this.importEventToolStripMenuItem_Click);
            // 
            // MSREventMenuItem
            // 
            this.MSREventMenuItem.Name = "MSREventMenuItem";
            this.MSREventMenuItem.Size = new System.Drawing.Size(205, 34);
            this.MSREventMenuItem.Text = "MSR Event";
            this.MSREventMenuItem.Click += new System.EventHandler(this.OpenEventMenuItem_Click);
            // 
            // prontoEventToolStripMenuItem
            // 
            this.prontoEventToolStripMenuItem.Name = "prontoEventToolStripMenuItem";
            this.prontoEventToolStripMenuItem.Size = new System.Drawing.Size(205, 34);
            this.prontoEventToolStripMenuItem.Text = "Pronto Event";
            this.prontoEventToolStripMenuItem.Click += new System.EventHandler(this.prontoEventToolStripMenuItem_Click);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.gridToolStripMenuItem,
            this.exportEventToolStripMenuItem});
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(180, 34);
            this.exportToolStripMenuItem.Text = "Export";
            // 
            // gridToolStripMenuItem
            // 
            this.gridToolStripMenuItem.Name = "gridToolStripMenuItem";
            this.gridToolStripMenuItem.Size = new System.Drawing.Size(137, 34);
            this.gridToolStripMenuItem.Text = "Grid";
            this.gridToolStripMenuItem.Click += new System.EventHandler(this.gridToolStripMenuItem_Click);
            // 
            // exportEventToolStripMenuItem
            // 
            this.exportEventToolStripMenuItem.Name = "exportEventToolStripMenuItem";
            this.exportEventToolStripMenuItem.Size = new System.Drawing.Size(137, 34);
            this.exportEventToolStripMenuItem.Text = "Event";
            this.exportEventToolStripMenuItem.Click += new System.EventHandler(this.exportEventToolStripMenuItem_Click);
            // 
            // resultsToolStripMenuItem
            // 
            this.resultsToolStripMenuItem.Name = "resultsToolStripMenuItem";
            this.resultsToolStripMenuItem.Size = new System.Drawing.Size(180, 34);
            this.resultsToolStripMenuItem.Text = "Results";
            this.resultsToolStripMenuItem.Click += new System.EventHandler(this.resultsToolStripMenuItem_Click);
            // 
            // seasonToolStripMenuItem
            // 
            this.seasonToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.seasonEditToolStripMenuItem});
            this.seasonToolStripMenuItem.Name = "seasonToolStripMenuItem";
            this.seasonToolStripMenuItem.Size = new System.Drawing.Size(180, 34);
            this.seasonToolStripMenuItem.Text = "Season";
            // 
            // seasonEditToolStripMenuItem
            // 
            this.seasonEditToolStripMenuItem.Name = "seasonEditToolStripMenuItem";
            this.seasonEditToolStripMenuItem.Size = new System.Drawing.Size(180, 34);
            this.seasonEditToolStripMenuItem.Text = "Edit";
            this.seasonEditToolStripMenuItem.Click += new System.EventHandler(this.seasonEditToolStripMenuItem_Click);
            // 
            // EditToolStripMenuItem
            // 
            this.EditToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.EditEventMenuItem,
            this.EditClassesMenuItem,
            this.EditDriversMenuItem,
            this.EditRunGroupsMenuItem,
            this.EditAuditGridMenuItem,
            this.scannerToolStripMenuItem,
            this.resetEventToolStripMenuItem,
            this.preferencesToolStripMenuItem});
            this.EditToolStripMenuItem.Name = "EditToolStripMenuItem";
            this.EditToolStripMenuItem.Size = new System.Drawing.Size(60, 34);
            this.EditToolStripMenuItem.Text = "Edit";
            // 
            // EditEventMenuItem
            // 
            this.EditEventMenuItem.Name = "EditEventMenuItem";
            this.EditEventMenuItem.Size = new System.Drawing.Size(230, 34);
            this.EditEventMenuItem.Text = "Event";
            this.EditEventMenuItem.Click += new System.EventHandler(this.EditEventMenuItem_Click);
            // 
            // EditClassesMenuItem
            // 
            this.EditClassesMenuItem.Name = "EditClassesMenuItem";
            this.EditClassesMenuItem.Size = new System.Drawing.Size(230, 34);
            this.EditClassesMenuItem.Text = "Classes";
            this.EditClassesMenuItem.Click += new System.EventHandler(this.EditClassesMenuItem_Click);
            // 
            // EditDriversMenuItem
            // 
            this.EditDriversMenuItem.Name = "EditDriversMenuItem";
            this.EditDriversMenuItem.Size = new System.Drawing.Size(230, 34);
            this.EditDriversMenuItem.Text = "Drivers";
            this.EditDriversMenuItem.Click += new System.EventHandler(this.EditDriversMenuItem_Click);
            // 
            // EditRunGroupsMenuItem
            // 
            this.EditRunGroupsMenuItem.Name = "EditRunGroupsMenuItem";
            this.EditRunGroupsMenuItem.Size = new System.Drawing.Size(230, 34);
            this.EditRunGroupsMenuItem.Text = "Run Groups";
            this.EditRunGroupsMenuItem.Click += new System.EventHandler(this.EditRunGroupsMenuItem_Click);
            // 
            // EditAuditGridMenuItem
            // 
            this.EditAuditGridMenuItem.Name = "EditAuditGridMenuItem";
            this.EditAuditGridMenuItem.Size = new System.Drawing.Size(230, 34);
            this.EditAuditGridMenuItem.Text = "Audit Grid View";
            this.EditAuditGridMenuItem.Click += new System.EventHandler(this.EditAuditMenuItem_Click);
            // 
            // scannerToolStripMenuItem
            // 
            this.scannerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setupScannerToolStripMenuItem,
            this.cOMToolStripMenuItem,
            this.resetScannerToolStripMenuItem});
            this.scannerToolStripMenuItem.Name = "scannerToolStripMenuItem";
            this.scannerToolStripMenuItem.Size = new System.Drawing.Size(230, 34);
            this.scannerToolStripMenuItem.Text = "Scanner";
            // 
            // setupScannerToolStripMenuItem
            // 
            this.setupScannerToolStripMenuItem.Name = "setupScannerToolStripMenuItem";
            this.setupScannerToolStripMenuItem.Size = new System.Drawing.Size(192, 34);
            this.setupScannerToolStripMenuItem.Text = "Setup USB";
            this.setupScannerToolStripMenuItem.Click += new System.EventHandler(this.ScannerToolStripMenuItem_Click);
            // 
            // cOMToolStripMenuItem
            // 
            this.cOMToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openToolStripMenuItem1,
            this.closeToolStripMenuItem});
            this.cOMToolStripMenuItem.Name = "cOMToolStripMenuItem";
            this.cOMToolStripMenuItem.Size = new System.Drawing.Size(192, 34);
            this.cOMToolStripMenuItem.Text = "Setup COM";
            // 
            // openToolStripMenuItem1
            // 
            this.openToolStripMenuItem1.Name = "openToolStripMenuItem1";
            this.openToolStripMenuItem1.Size = new System.Drawing.Size(137, 34);
            this.openToolStripMenuItem1.Text = "Open";
            this.openToolStripMenuItem1.Click += new System.EventHandler(this.openToolStripMenuItem1_Click);
            // 
            // closeToolStripMenuItem
            // 
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(137, 34);
            this.closeToolStripMenuItem.Text = "Close";
            this.closeToolStripMenuItem.Click += new System.EventHandler(this.closeToolStripMenuItem_Click);
            // 
            // resetScannerToolStripMenuItem
            // 
            this.resetScannerToolStripMenuItem.Name = "resetScannerToolStripMenuItem";
            this.resetScannerToolStripMenuItem.Size = new System.Drawing.Size(192, 34);
            this.resetScannerToolStripMenuItem.Text = "Reset";
            this.resetScannerToolStripMenuItem.Click += new System.EventHandler(this.resetScannerToolStripMenuItem_Click);
            // 
            // resetEventToolStripMenuItem
            // 
            this.resetEventToolStripMenuItem.Name = "resetEventToolStripMenuItem";
            this.resetEventToolStripMenuItem.Size = new System.Drawing.Size(230, 34);
            this.resetEventToolStripMenuItem.Text = "Reset Event";
            this.resetEventToolStripMenuItem.Click += new System.EventHandler(this.resetEventToolStripMenuItem_Click);
            // 
            // preferencesToolStripMenuItem
            // 
            this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
            this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(230, 34);
            this.preferencesToolStripMenuItem.Text = "Preferences";
            this.preferencesToolStripMenuItem.Click += new System.EventHandler(this.preferencesToolStripMenuItem_Click);
            // 
            // timerToolStripMenuItem
            // 
            this.timerToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.OpenTimerMenuItem,
            this.CloseTimerItem,
            this.swapStartFinishToolStripMenuItem,
            this.showFinishTimesToolStripMenuItem});
            this.timerToolStripMenuItem.Name = "timerToolStripMenuItem";
            this.timerToolStripMenuItem.Size = new System.Drawing.Size(77, 34);
            this.timerToolStripMenuItem.Text = "Timer";
            // 
            // OpenTimerMenuItem
            // 
            this.OpenTimerMenuItem.Name = "OpenTimerMenuItem";
            this.OpenTimerMenuItem.Size = new System.Drawing.Size(255, 34);
            this.OpenTimerMenuItem.Text = "Open";
            this.OpenTimerMenuItem.Click += new System.EventHandler(this.OpenTimerMenuItem_Click);
            // 
            // CloseTimerItem
            // 
            this.CloseTimerItem.Name = "CloseTimerItem";
            this.CloseTimerItem.Size = new System.Drawing.Size(255, 34);
            this.CloseTimerItem.Text = "Close";
            this.CloseTimerItem.Click += new System.EventHandler(this.CloseTimerMenuItem_Click);
            // 
            // swapStartFinishToolStripMenuItem
            // 
            this.swapStartFinishToolStripMenuItem.Name = "swapStartFinishToolStripMenuItem";
            this.swapStartFinishToolStripMenuItem.Size = new System.Drawing.Size(255, 34);
            this.swapStartFinishToolStripMenuItem.Text = "Swap Start/Finish";
            this.swapStartFinishToolStripMenuItem.Click += new System.EventHandler(this.swapStartFinishToolStripMenuItem_Click);
            // 
            // showFinishTimesToolStripMenuItem
            // 
            this.showFinishTimesToolStripMenuItem.Name = "showFinishTimesToolStripMenuItem";
            this.showFinishTimesToolStripMenuItem.Size = new System.Drawing.Size(255, 34);
            this.showFinishTimesToolStripMenuItem.Text = "Show Finish Times";
            this.showFinishTimesToolStripMenuItem.Click += new System.EventHandler(this.showFinishTimesToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.aboutToolStripMenuItem,
            this.shortcutsToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(68, 34);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(175, 34);
            this.toolStripMenuItem1.Text = "Register...";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(175, 34);
            this.aboutToolStripMenuItem.Text = "About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // shortcutsToolStripMenuItem
            // 
            this.shortcutsToolStripMenuItem.Name = "shortcutsToolStripMenuItem";
            this.shortcutsToolStripMenuItem.Size = new System.Drawing.Size(175, 34);
            this.shortcutsToolStripMenuItem.Text = "Shortcuts";
            this.shortcutsToolStripMenuItem.Click += new System.EventHandler(this.shortcutsToolStripMenuItem_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.label1.Location = new System.Drawing.Point(13, 132);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(85, 20);
            this.label1.TabIndex = 6;
            this.label1.Text = "Stage &Car:";
            this.label1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKey);
            // 
            // mNextCar
            // 
            this.mNextCar.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.mNextCar.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.mNextCar.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.mNextCar.Location = new System.Drawing.Point(15, 155);
            this.mNextCar.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mNextCar.Name = "mNextCar";
            this.mNextCar.Size = new System.Drawing.Size(195, 26);
            this.mNextCar.TabIndex = 7;
            // 
            // mCourse
            // 
            this.mCourse.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
            this.mCourse.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mCourse.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.mCourse.FormattingEnabled = true;
            this.mCourse.Location = new System.Drawing.Point(103, 54);
            this.mCourse.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mCourse.Name = "mCourse";
            this.mCourse.Size = new System.Drawing.Size(140, 28);
            this.mCourse.TabIndex = 3;
            this.mCourse.SelectedIndexChanged += new System.EventHandler(this.OnCourseChanged);
            this.mCourse.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKey);
            // 
            // mCourseLabel
            // 
            this.mCourseLabel.AutoSize = true;
            this.mCourseLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F);
            this.mCourseLabel.Location = new System.Drawing.Point(41, 57);
            this.mCourseLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.mCourseLabel.Name = "mCourseLabel";
            this.mCourseLabel.Size = new System.Drawing.Size(64, 20);
            this.mCourseLabel.TabIndex = 2;
            this.mCourseLabel.Text = "&Course:";
            // 
            // mRuns
            // 
            this.mRuns.AllowUserToAddRows = false;
            this.mRuns.AllowUserToDeleteRows = false;
            this.mRuns.AllowUserToResizeRows = false;
            this.mRuns.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mRuns.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mRuns.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Num,
            this.Class,
            this.RunStatus,
            this.Split1,
            this.Split2,
            this.RunPenalty,
            this.RunCount,
            this.DriverName,
            this.CarDesc});
            this.mRuns.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
            this.mRuns.Location = new System.Drawing.Point(0, 194);
            this.mRuns.MultiSelect = false;
            this.mRuns.Name = "mRuns";
            this.mRuns.Size = new System.Drawing.Size(736, 687);
            this.mRuns.TabIndex = 36;
            this.mRuns.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnCellEnter);
            this.mRuns.CellLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnCellLeave);
            this.mRuns.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnCellChanged);
            // 
            // Num
            // 
            this.Num.HeaderText = "Num";
            this.Num.MaxInputLength = 4;
            this.Num.Name = "Num";
            this.Num.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Num.Width = 50;
            // 
            // Class
            // 
            this.Class.HeaderText = "Class";
            this.Class.MaxInputLength = 256;
            this.Class.Name = "Class";
            this.Class.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Class.Width = 50;
            // 
            // RunStatus
            // 
            this.RunStatus.HeaderText = "Status";
            this.RunStatus.MaxInputLength = 16;
            this.RunStatus.Name = "RunStatus";
            this.RunStatus.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.RunStatus.Width = 75;
            // 
            // Split1
            // 
            this.Split1.HeaderText = "Split1";
            this.Split1.Name = "Split1";
            this.Split1.Width = 75;
            // 
            // Split2
            // 
            this.Split2.HeaderText = "Split2";
            this.Split2.Name = "Split2";
            this.Split2.Width = 75;
            // 
            // RunPenalty
            // 
            this.RunPenalty.HeaderText = "Penalty";
            this.RunPenalty.Name = "RunPenalty";
            this.RunPenalty.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.RunPenalty.Width = 75;
            // 
            // RunCount
            // 
            this.RunCount.HeaderText = "# Runs";
            this.RunCount.Name = "RunCount";
            this.RunCount.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.RunCount.Width = 50;
            // 
            // DriverName
            // 
            this.DriverName.HeaderText = "Driver Name";
            this.DriverName.Name = "DriverName";
            this.DriverName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // CarDesc
            // 
            this.CarDesc.HeaderText = "Car Desc.";
            this.CarDesc.Name = "CarDesc";
            this.CarDesc.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            this.printToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            // 
            // currentCourseToolStripMenuItem
            // 
            this.currentCourseToolStripMenuItem.Name = "currentCourseToolStripMenuItem";
            this.currentCourseToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            // 
            // allCoursesToolStripMenuItem
            // 
            this.allCoursesToolStripMenuItem.Name = "allCoursesToolStripMenuItem";
            this.allCoursesToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            // 
            // mRunningTime
            // 
            this.mRunningTime.AutoSize = true;
            this.mRunningTime.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.mRunningTime.Location = new System.Drawing.Point(251, 127);
            this.mRunningTime.Name = "mRunningTime";
            this.mRunningTime.Size = new System.Drawing.Size(0, 21);
            this.mRunningTime.TabIndex = 37;
            // 
            // mTimeCar
            // 
            this.mTimeCar.AutoSize = true;
            this.mTimeCar.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F);
            this.mTimeCar.Location = new System.Drawing.Point(251, 97);
            this.mTimeCar.Name = "mTimeCar";
            this.mTimeCar.Size = new System.Drawing.Size(0, 29);
            this.mTimeCar.TabIndex = 38;
            // 
            // EventWindow
            // 
            this.AcceptButton = this.mStage;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(759, 893);
            this.Controls.Add(this.mTimeCar);
            this.Controls.Add(this.mRunningTime);
            this.Controls.Add(this.mRuns);
            this.Controls.Add(this.mCourse);
            this.Controls.Add(this.mCourseLabel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mStage);
            this.Controls.Add(this.mNextCar);
            this.Controls.Add(this.mNoTimer);
            this.Controls.Add(this.mTime);
            this.Controls.Add(this.mRunGroup);
            this.Controls.Add(this.mRunGroupLabel);
            this.Controls.Add(this.EventMenu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.EventMenu;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "EventWindow";
            this.Text = "SelbeBex Timing";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnClosed);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.OnPreviewKey);
            this.EventMenu.ResumeLayout(false);
            this.EventMenu.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mRuns)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Grid column indexes; they must match the column order in InitializeComponent and the
        /// cell order in StageDriver and FillRuns.
        /// </summary>
        private const int kColCarNum = 0;
        private const int kColCarClass = 1;
        private const int kColStatus = 2;
        private const int kColSplit1 = 3;
        private const int kColSplit2 = 4;
        private const int kColPenalty = 5;
        private const int kColRuns = 6;
        private const int kColDriver = 7;
        private const int kColCar = 8;
    }
}
