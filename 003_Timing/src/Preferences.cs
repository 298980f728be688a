/*
 * Loads the current defaults from a new Options and from the scannerBaud registry value into the
 * controls. On OK, it validates the baud rate, writes every value under one registry key, then
 * copies the station fields into the open event's options. Cancel closes the dialog without
 * writing anything. Stored numbers are clamped into each control's range when they are shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using TimingShared;

namespace Timing
{
    /// <summary>
    /// Edits the defaults kept in the registry. OK stores them and applies the station settings to
    /// the open event at once; the penalties, runs and scoring are the defaults for new events.
    /// </summary>
    public class Preferences : Form
    {
        /// <summary>
        /// All values are read and written under this key. It is in HKEY_CURRENT_USER, so each
        /// Windows user has their own set.
        /// </summary>
        private const string kKey = @"HKEY_CURRENT_USER\SOFTWARE\SelbeBex";
        protected Event mEvent = null;

        private IContainer components = null;
        private Label label1;
        private ComboBox mTimer;
        private Label label2;
        private ComboBox mScannerBaud;
        private Label label3;
        private TextBox mSite;
        private Label label4;
        private TextBox mBarCode;
        private Label label5;
        private NumericUpDown mPoints;
        private Label label6;
        private NumericUpDown mDoubleDriverOffset;
        private Label label7;
        private NumericUpDown mRuns;
        private Label label8;
        private NumericUpDown mConePenalty;
        private Label label9;
        private NumericUpDown mGatePenalty;
        private Label label10;
        private ComboBox mUseRuns;
        private CheckBox mUseGate;
        private CheckBox mPlaySound;
        private CheckBox mSwapHeads;
        private Button mOK;
        private Button mCancel;

        public Preferences(Event ev)
        {
            mEvent = ev;
            InitializeComponent();

            // A new Options reads every stored default, and stores the ones still missing.
            Options options = new Options();
            // The stored format is 1-based and the list index is 0-based, clamped to the three
            // items. Format 3 shows index 2, and a stored 0 or 5 shows index 0 or 2.
            mTimer.SelectedIndex = Math.Max(0, Math.Min(2, options.mTimerFormat - 1));
            mSite.Text = options.mSite;
            mBarCode.Text = options.mBarCodeText;
            SetValue(mPoints, options.mPoints);
            SetValue(mDoubleDriverOffset, options.mDoubleDriverOffset);
            SetValue(mRuns, options.mRuns);
            SetValue(mConePenalty, options.mConePenalty);
            SetValue(mGatePenalty, options.mGatePenalty);
            // Any stored value other than kUseAllRuns shows "Best run".
            mUseRuns.SelectedIndex = options.mUseRuns == Options.kUseAllRuns ? 1 : 0;
            mUseGate.Checked = options.mUseGate;
            mPlaySound.Checked = options.mPlaySound;
            mSwapHeads.Checked = options.mSwapHeads;
            // The baud rate is read directly rather than through Options. If the value is missing
            // or not stored as an int, 9600 is shown.
            object baud = Registry.GetValue(kKey, "scannerBaud", null);
            mScannerBaud.Text = (baud is int ? (int)baud : 9600).ToString();
        }

        private static void SetValue(NumericUpDown control, int value)
        {
            // NumericUpDown.Value throws outside Minimum..Maximum, so the value is clamped first.
            // A stored run count of 0 becomes 1.
            control.Value = Math.Max(control.Minimum, Math.Min(control.Maximum, value));
        }

        private void mOK_Click(object sender, EventArgs e)
        {
            int baud;
            // The baud box can be edited freely, so typed text such as "abc" or "0" is refused and
            // the dialog stays open.
            if (!int.TryParse(mScannerBaud.Text, out baud) || baud <= 0)
            {
                MessageBox.Show("Please enter a baud rate for the scanner.", "Preferences");
                return;
            }
            // Page names are added straight after the site, so it must end in a slash.
            string site = mSite.Text.Trim();
            // A site of "results" is stored as "results/"; an empty site stays empty.
            if (site.Length > 0 && !site.EndsWith("/"))
            {
                site += "/";
            }

            // Numbers and flags are stored as ints (REG_DWORD), text as strings (REG_SZ), as
            // Options reads them.
            Registry.SetValue(kKey, "timer", mTimer.SelectedIndex + 1);
            Registry.SetValue(kKey, "scannerBaud", baud);
            Registry.SetValue(kKey, "site", site);
            Registry.SetValue(kKey, "barcode", mBarCode.Text);
            Registry.SetValue(kKey, "points", (int)mPoints.Value);
            Registry.SetValue(kKey, "doubleDriverOffset", (int)mDoubleDriverOffset.Value);
            Registry.SetValue(kKey, "runs", (int)mRuns.Value);
            Registry.SetValue(kKey, "conePenalty", (int)mConePenalty.Value);
            Registry.SetValue(kKey, "gatePenalty", (int)mGatePenalty.Value);
            // This is the reverse of the mapping used when loading: index 1 stores kUseAllRuns and
            // anything else stores kUseBestRunOnly.
            Registry.SetValue(kKey, "useRuns", mUseRuns.SelectedIndex == 1 ? Options.kUseAllRuns : Options.kUseBestRunOnly);
            Registry.SetValue(kKey, "useGate", mUseGate.Checked ? 1 : 0);
            Registry.SetValue(kKey, "playSound", mPlaySound.Checked ? 1 : 0);
            Registry.SetValue(kKey, "swapHeads", mSwapHeads.Checked ? 1 : 0);

            // The station settings take effect in the open event; a new timer format applies the
            // next time the timer is opened.
            Options options = mEvent.mOptions;
            // Runs, penalties, scoring and the gate flag are not copied here; they are only
            // written to the registry.
            options.mTimerFormat = mTimer.SelectedIndex + 1;
            options.mSite = site;
            options.mBarCodeText = mBarCode.Text;
            options.mPoints = (int)mPoints.Value;
            options.mDoubleDriverOffset = (int)mDoubleDriverOffset.Value;
            options.mPlaySound = mPlaySound.Checked;
            options.mSwapHeads = mSwapHeads.Checked;

            // mOK has no DialogResult of its own, so OK is reported only after the checks above
            // pass.
            DialogResult = DialogResult.OK;
            Close();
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
        /// The ranges set here bound what SetValue shows. Runs is 1 to 100 and the penalties are 0
        /// to 100, both with the default maximum; points is 0 to 100000 and the offset is 0 to
        /// 10000.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new Label();
            mTimer = new ComboBox();
            label2 = new Label();
            mScannerBaud = new ComboBox();
            label3 = new Label();
            mSite = new TextBox();
            label4 = new Label();
            mBarCode = new TextBox();
            label5 = new Label();
            mPoints = new NumericUpDown();
            label6 = new Label();
            mDoubleDriverOffset = new NumericUpDown();
            label7 = new Label();
            mRuns = new NumericUpDown();
            label8 = new Label();
            mConePenalty = new NumericUpDown();
            label9 = new Label();
            mGatePenalty = new NumericUpDown();
            label10 = new Label();
            mUseRuns = new ComboBox();
            mUseGate = new CheckBox();
            mPlaySound = new CheckBox();
            mSwapHeads = new CheckBox();
            mOK = new Button();
            mCancel = new Button();
            ((ISupportInitialize)mPoints).BeginInit();
            ((ISupportInitialize)mDoubleDriverOffset).BeginInit();
            ((ISupportInitialize)mRuns).BeginInit();
            ((ISupportInitialize)mConePenalty).BeginInit();
            ((ISupportInitialize)mGatePenalty).BeginInit();
            SuspendLayout();
            // 
            // labels
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 15);
            label1.Text = "Timer";
            label2.AutoSize = true;
            label2.Location = new Point(12, 44);
            label2.Text = "Scanner baud rate";
            label3.AutoSize = true;
            label3.Location = new Point(12, 73);
            label3.Text = "Live results site";
            label4.AutoSize = true;
            label4.Location = new Point(12, 102);
            label4.Text = "Label caption";
            label5.AutoSize = true;
            label5.Location = new Point(12, 131);
            label5.Text = "Points for fastest";
            label6.AutoSize = true;
            label6.Location = new Point(12, 160);
            label6.Text = "Co-driver number offset";
            label7.AutoSize = true;
            label7.Location = new Point(12, 189);
            label7.Text = "Runs";
            label8.AutoSize = true;
            label8.Location = new Point(12, 218);
            label8.Text = "Cone penalty (s)";
            label9.AutoSize = true;
            label9.Location = new Point(12, 247);
            label9.Text = "Gate penalty (s)";
            label10.AutoSize = true;
            label10.Location = new Point(12, 276);
            label10.Text = "Scoring";
            // 
            // mTimer
            // 
            mTimer.DropDownStyle = ComboBoxStyle.DropDownList;
            mTimer.Items.AddRange(new object[] { "Standard (9600 baud)", "SelbeBex (115200 baud)", "FarmTek (1200 baud)" });
            mTimer.Location = new Point(170, 12);
            mTimer.Size = new Size(220, 23);
            mTimer.TabIndex = 0;
            // 
            // mScannerBaud
            // 
            mScannerBaud.Items.AddRange(new object[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
            mScannerBaud.Location = new Point(170, 41);
            mScannerBaud.Size = new Size(100, 23);
            mScannerBaud.TabIndex = 1;
            // 
            // mSite
            // 
            mSite.Location = new Point(170, 70);
            mSite.Size = new Size(220, 23);
            mSite.TabIndex = 2;
            // 
            // mBarCode
            // 
            mBarCode.Location = new Point(170, 99);
            mBarCode.Size = new Size(220, 23);
            mBarCode.TabIndex = 3;
            // 
            // mPoints
            // 
            mPoints.Location = new Point(170, 128);
            mPoints.Maximum = new decimal(100000);
            mPoints.Size = new Size(100, 23);
            mPoints.TabIndex = 4;
            // 
            // mDoubleDriverOffset
            // 
            mDoubleDriverOffset.Location = new Point(170, 157);
            mDoubleDriverOffset.Maximum = new decimal(10000);
            mDoubleDriverOffset.Size = new Size(100, 23);
            mDoubleDriverOffset.TabIndex = 5;
            // 
            // mRuns
            // 
            mRuns.Location = new Point(170, 186);
            mRuns.Minimum = new decimal(1);
            mRuns.Size = new Size(100, 23);
            mRuns.TabIndex = 6;
            // 
            // mConePenalty
            // 
            mConePenalty.Location = new Point(170, 215);
            mConePenalty.Size = new Size(100, 23);
            mConePenalty.TabIndex = 7;
            // 
            // mGatePenalty
            // 
            mGatePenalty.Location = new Point(170, 244);
            mGatePenalty.Size = new Size(100, 23);
            mGatePenalty.TabIndex = 8;
            // 
            // mUseRuns
            // 
            mUseRuns.DropDownStyle = ComboBoxStyle.DropDownList;
            mUseRuns.Items.AddRange(new object[] { "Best run", "All runs" });
            mUseRuns.Location = new Point(170, 273);
            mUseRuns.Size = new Size(100, 23);
            mUseRuns.TabIndex = 9;
            // 
            // check boxes
            // 
            mUseGate.AutoSize = true;
            mUseGate.Location = new Point(12, 305);
            mUseGate.TabIndex = 10;
            mUseGate.Text = "Use gates";
            mUseGate.UseVisualStyleBackColor = true;
            mPlaySound.AutoSize = true;
            mPlaySound.Location = new Point(130, 305);
            mPlaySound.TabIndex = 11;
            mPlaySound.Text = "Play sounds";
            mPlaySound.UseVisualStyleBackColor = true;
            mSwapHeads.AutoSize = true;
            mSwapHeads.Location = new Point(260, 305);
            mSwapHeads.TabIndex = 12;
            mSwapHeads.Text = "Swap heads";
            mSwapHeads.UseVisualStyleBackColor = true;
            // 
            // mOK
            // 
            mOK.Location = new Point(208, 340);
            mOK.Name = "mOK";
            mOK.Size = new Size(88, 27);
            mOK.TabIndex = 13;
            mOK.Text = "OK";
            mOK.UseVisualStyleBackColor = true;
            mOK.Click += mOK_Click;
            // 
            // mCancel
            // 
            mCancel.DialogResult = DialogResult.Cancel;
            mCancel.Location = new Point(302, 340);
            mCancel.Name = "mCancel";
            mCancel.Size = new Size(88, 27);
            mCancel.TabIndex = 14;
            mCancel.Text = "Cancel";
            mCancel.UseVisualStyleBackColor = true;
            // 
            // Preferences
            // 
            AcceptButton = mOK;
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = mCancel;
            ClientSize = new Size(402, 379);
            Controls.AddRange(new Control[] { label1, mTimer, label2, mScannerBaud, label3, mSite, label4, mBarCode, label5, mPoints,
              label6, mDoubleDriverOffset, label7, mRuns, label8, mConePenalty, label9, mGatePenalty, label10, mUseRuns,
              mUseGate, mPlaySound, mSwapHeads, mOK, mCancel });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Preferences";
            Text = "Preferences";
            ((ISupportInitialize)mPoints).EndInit();
            ((ISupportInitialize)mDoubleDriverOffset).EndInit();
            ((ISupportInitialize)mRuns).EndInit();
            ((ISupportInitialize)mConePenalty).EndInit();
            ((ISupportInitialize)mGatePenalty).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
