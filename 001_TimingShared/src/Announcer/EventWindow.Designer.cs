using System.ComponentModel;

namespace Announcer
{
    partial class EventWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private System.Windows.Forms.ListView mRuns;
        private System.Windows.Forms.DataGridView mClassResults;
        private System.Windows.Forms.Label mRunsLabel;
        private System.Windows.Forms.Label mClassResultsLabel;
        private System.Windows.Forms.DataGridView mNextFinish;
        private System.Windows.Forms.DataGridView mMostRecent;
        private System.Windows.Forms.Label mMostRecentLabel;
        private System.Windows.Forms.Label mNextFinishLabel;
        private System.Windows.Forms.SplitContainer mSplit;
        private System.Windows.Forms.ColumnHeader RunsClass;
        private System.Windows.Forms.ColumnHeader RunsNumber;
        private System.Windows.Forms.Label mTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn NextClass;
        private System.Windows.Forms.DataGridViewTextBoxColumn NextNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastPosition;
        private System.Windows.Forms.DataGridViewTextBoxColumn NextDriver;
        private System.Windows.Forms.DataGridViewTextBoxColumn Best;
        private System.Windows.Forms.DataGridViewTextBoxColumn NextNeededNext;
        private System.Windows.Forms.DataGridViewTextBoxColumn NextNeeded1st;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastClass;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastDriver;
        private System.Windows.Forms.DataGridViewTextBoxColumn BestLast;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastImproved;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastWas;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastNow;
        private System.Windows.Forms.DataGridViewTextBoxColumn ResultsPosition;
        private System.Windows.Forms.DataGridViewTextBoxColumn ResultsNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn ResultsDriver;
        private System.Windows.Forms.DataGridViewTextBoxColumn ResultsRun1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ResultsBest;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventWindow));
            this.mRuns = new System.Windows.Forms.ListView();
            this.RunsClass = new System.Windows.Forms.ColumnHeader();
            this.RunsNumber = new System.Windows.Forms.ColumnHeader();
            this.mClassResults = new System.Windows.Forms.DataGridView();
            this.ResultsPosition = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ResultsNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ResultsDriver = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ResultsRun1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ResultsBest = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.mRunsLabel = new System.Windows.Forms.Label();
            this.mClassResultsLabel = new System.Windows.Forms.Label();
            this.mNextFinish = new System.Windows.Forms.DataGridView();
            this.mMostRecent = new System.Windows.Forms.DataGridView();
            this.LastClass = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastDriver = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BestLast = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastImproved = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastWas = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastNow = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.mMostRecentLabel = new System.Windows.Forms.Label();
            this.mNextFinishLabel = new System.Windows.Forms.Label();
            this.mSplit = new System.Windows.Forms.SplitContainer();
            this.mTime = new System.Windows.Forms.Label();
            this.NextClass = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NextNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LastPosition = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NextDriver = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Best = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NextNeededNext = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NextNeeded1st = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.mClassResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mNextFinish)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mMostRecent)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSplit)).BeginInit();
            this.mSplit.Panel1.SuspendLayout();
            this.mSplit.Panel2.SuspendLayout();
            this.mSplit.SuspendLayout();
            this.SuspendLayout();
            //
            // mRuns
            //
            this.mRuns.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.mRuns.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.RunsClass,
            this.RunsNumber});
            this.mRuns.FullRowSelect = true;
            this.mRuns.Location = new System.Drawing.Point(14, 239);
            this.mRuns.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mRuns.MultiSelect = false;
            this.mRuns.Name = "mRuns";
            this.mRuns.Size = new System.Drawing.Size(140, 504);
            this.mRuns.TabIndex = 6;
            this.mRuns.UseCompatibleStateImageBehavior = false;
            this.mRuns.View = System.Windows.Forms.View.Details;
            this.mRuns.SelectedIndexChanged += new System.EventHandler(this.mRuns_SelectedIndexChanged);
            // 
            // RunsClass
            // 
            this.RunsClass.DisplayIndex = 1;
            this.RunsClass.Text = "Class";
            this.RunsClass.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.RunsClass.Width = 58;
            // 
            // RunsNumber
            // 
            this.RunsNumber.DisplayIndex = 0;
            this.RunsNumber.Text = "Num";
            this.RunsNumber.Width = 58;
            // 
            // mClassResults
            // 
            this.mClassResults.AllowUserToAddRows = false;
            this.mClassResults.AllowUserToDeleteRows = false;
            this.mClassResults.AllowUserToResizeRows = false;
            this.mClassResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mClassResults.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.mClassResults.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.mClassResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mClassResults.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ResultsPosition,
            this.ResultsNumber,
            this.ResultsDriver,
            this.ResultsRun1,
            this.ResultsBest});
            this.mClassResults.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.mClassResults.Location = new System.Drawing.Point(162, 239);
            this.mClassResults.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mClassResults.MultiSelect = false;
            this.mClassResults.Name = "mClassResults";
            this.mClassResults.ReadOnly = true;
            this.mClassResults.RowHeadersVisible = false;
            this.mClassResults.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.mClassResults.Size = new System.Drawing.Size(969, 504);
            this.mClassResults.TabIndex = 8;
            // 
            // ResultsPosition
            // 
            this.ResultsPosition.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.ResultsPosition.DefaultCellStyle = dataGridViewCellStyle1;
            this.ResultsPosition.FillWeight = 50F;
            this.ResultsPosition.HeaderText = "Pos";
            this.ResultsPosition.Name = "ResultsPosition";
            this.ResultsPosition.ReadOnly = true;
            // 
            // ResultsNumber
            // 
            this.ResultsNumber.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ResultsNumber.DefaultCellStyle = dataGridViewCellStyle2;
            this.ResultsNumber.FillWeight = 50F;
            this.ResultsNumber.HeaderText = "Num";
            this.ResultsNumber.Name = "ResultsNumber";
            this.ResultsNumber.ReadOnly = true;
            // 
            // ResultsDriver
            // 
            this.ResultsDriver.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ResultsDriver.DefaultCellStyle = dataGridViewCellStyle3;
            this.ResultsDriver.FillWeight = 200F;
            this.ResultsDriver.HeaderText = "Driver";
            this.ResultsDriver.Name = "ResultsDriver";
            this.ResultsDriver.ReadOnly = true;
            // 
            // ResultsRun1
            // 
            this.ResultsRun1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ResultsRun1.DefaultCellStyle = dataGridViewCellStyle4;
            this.ResultsRun1.FillWeight = 75F;
            this.ResultsRun1.HeaderText = "Run 1";
            this.ResultsRun1.Name = "ResultsRun1";
            this.ResultsRun1.ReadOnly = true;
            // 
            // ResultsBest
            // 
            this.ResultsBest.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ResultsBest.DefaultCellStyle = dataGridViewCellStyle5;
            this.ResultsBest.FillWeight = 75F;
            this.ResultsBest.HeaderText = "Best";
            this.ResultsBest.Name = "ResultsBest";
            this.ResultsBest.ReadOnly = true;
            //
            // mRunsLabel
            //
            this.mRunsLabel.AutoSize = true;
            this.mRunsLabel.Location = new System.Drawing.Point(14, 220);
            this.mRunsLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.mRunsLabel.Name = "mRunsLabel";
            this.mRunsLabel.Size = new System.Drawing.Size(72, 15);
            this.mRunsLabel.TabIndex = 5;
            this.mRunsLabel.Text = "Recent Runs";
            //
            // mClassResultsLabel
            //
            this.mClassResultsLabel.AutoSize = true;
            this.mClassResultsLabel.Location = new System.Drawing.Point(159, 220);
            this.mClassResultsLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.mClassResultsLabel.Name = "mClassResultsLabel";
            this.mClassResultsLabel.Size = new System.Drawing.Size(74, 15);
            this.mClassResultsLabel.TabIndex = 7;
            this.mClassResultsLabel.Text = "Class Results";
            //
            // mNextFinish
            //
            this.mNextFinish.AllowUserToAddRows = false;
            this.mNextFinish.AllowUserToDeleteRows = false;
            this.mNextFinish.AllowUserToResizeRows = false;
            this.mNextFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mNextFinish.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.mNextFinish.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.mNextFinish.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mNextFinish.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.NextClass,
            this.NextNumber,
            this.LastPosition,
            this.NextDriver,
            this.Best,
            this.NextNeededNext,
            this.NextNeeded1st});
            this.mNextFinish.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.mNextFinish.Location = new System.Drawing.Point(4, 27);
            this.mNextFinish.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mNextFinish.MultiSelect = false;
            this.mNextFinish.Name = "mNextFinish";
            this.mNextFinish.ReadOnly = true;
            this.mNextFinish.RowHeadersVisible = false;
            this.mNextFinish.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.mNextFinish.Size = new System.Drawing.Size(584, 172);
            this.mNextFinish.TabIndex = 4;
            this.mNextFinish.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.mNextFinish_RowEnter);
            // 
            // mMostRecent
            // 
            this.mMostRecent.AllowUserToAddRows = false;
            this.mMostRecent.AllowUserToDeleteRows = false;
            this.mMostRecent.AllowUserToResizeRows = false;
            this.mMostRecent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mMostRecent.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.mMostRecent.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders;
            this.mMostRecent.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mMostRecent.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.LastClass,
            this.LastNumber,
            this.LastDriver,
            this.BestLast,
            this.LastImproved,
            this.LastWas,
            this.LastNow});
            this.mMostRecent.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.mMostRecent.Location = new System.Drawing.Point(1, 96);
            this.mMostRecent.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mMostRecent.MultiSelect = false;
            this.mMostRecent.Name = "mMostRecent";
            this.mMostRecent.ReadOnly = true;
            this.mMostRecent.RowHeadersVisible = false;
            this.mMostRecent.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.mMostRecent.Size = new System.Drawing.Size(552, 99);
            this.mMostRecent.TabIndex = 2;
            this.mMostRecent.RowEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.mMostRecent_RowEnter);
            // 
            // LastClass
            // 
            this.LastClass.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.LastClass.DefaultCellStyle = dataGridViewCellStyle6;
            this.LastClass.FillWeight = 50F;
            this.LastClass.HeaderText = "Class";
            this.LastClass.Name = "LastClass";
            this.LastClass.ReadOnly = true;
            this.LastClass.Width = 50;
            // 
            // LastNumber
            // 
            this.LastNumber.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.LastNumber.FillWeight = 50F;
            this.LastNumber.HeaderText = "Num";
            this.LastNumber.Name = "LastNumber";
            this.LastNumber.ReadOnly = true;
            this.LastNumber.Width = 50;
            // 
            // LastDriver
            // 
            this.LastDriver.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle7.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.LastDriver.DefaultCellStyle = dataGridViewCellStyle7;
            this.LastDriver.FillWeight = 150F;
            this.LastDriver.HeaderText = "Driver";
            this.LastDriver.Name = "LastDriver";
            this.LastDriver.ReadOnly = true;
            this.LastDriver.Width = 150;
            // 
            // BestLast
            // 
            this.BestLast.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.BestLast.HeaderText = "Best";
            this.BestLast.Name = "BestLast";
            this.BestLast.ReadOnly = true;
            this.BestLast.Width = 90;
            // 
            // LastImproved
            // 
            this.LastImproved.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.LastImproved.FillWeight = 75F;
            this.LastImproved.HeaderText = "Improved";
            this.LastImproved.Name = "LastImproved";
            this.LastImproved.ReadOnly = true;
            this.LastImproved.Width = 90;
            // 
            // LastWas
            // 
            this.LastWas.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.LastWas.FillWeight = 50F;
            this.LastWas.HeaderText = "Was";
            this.LastWas.Name = "LastWas";
            this.LastWas.ReadOnly = true;
            this.LastWas.Width = 45;
            // 
            // LastNow
            // 
            this.LastNow.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.LastNow.FillWeight = 50F;
            this.LastNow.HeaderText = "Now";
            this.LastNow.Name = "LastNow";
            this.LastNow.ReadOnly = true;
            this.LastNow.Width = 45;
            //
            // mMostRecentLabel
            //
            this.mMostRecentLabel.AutoSize = true;
            this.mMostRecentLabel.Location = new System.Drawing.Point(1, 77);
            this.mMostRecentLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.mMostRecentLabel.Name = "mMostRecentLabel";
            this.mMostRecentLabel.Size = new System.Drawing.Size(107, 15);
            this.mMostRecentLabel.TabIndex = 1;
            this.mMostRecentLabel.Text = "Most Recent Finish";
            //
            // mNextFinishLabel
            //
            this.mNextFinishLabel.AutoSize = true;
            this.mNextFinishLabel.Location = new System.Drawing.Point(4, 5);
            this.mNextFinishLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.mNextFinishLabel.Name = "mNextFinishLabel";
            this.mNextFinishLabel.Size = new System.Drawing.Size(80, 15);
            this.mNextFinishLabel.TabIndex = 3;
            this.mNextFinishLabel.Text = "Next to Finish";
            //
            // mSplit
            //
            this.mSplit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mSplit.IsSplitterFixed = true;
            this.mSplit.Location = new System.Drawing.Point(21, 12);
            this.mSplit.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mSplit.Name = "mSplit";
            // 
            // mSplit.Panel1
            // 
            this.mSplit.Panel1.Controls.Add(this.mTime);
            this.mSplit.Panel1.Controls.Add(this.mMostRecent);
            this.mSplit.Panel1.Controls.Add(this.mMostRecentLabel);
            // 
            // mSplit.Panel2
            // 
            this.mSplit.Panel2.Controls.Add(this.mNextFinish);
            this.mSplit.Panel2.Controls.Add(this.mNextFinishLabel);
            this.mSplit.Size = new System.Drawing.Size(1114, 198);
            this.mSplit.SplitterDistance = 555;
            this.mSplit.SplitterWidth = 1;
            this.mSplit.TabIndex = 9;
            //
            //  mTime
            //
            this.mTime.AutoSize = true;
            this.mTime.Font = new System.Drawing.Font("Microsoft Sans Serif", 36F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.mTime.Location = new System.Drawing.Point(4, 5);
            this.mTime.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.mTime.Name = "mTime";
            this.mTime.Size = new System.Drawing.Size(199, 55);
            this.mTime.TabIndex = 3;
            this.mTime.Text = "199.999";
            //
            // NextClass
            //
            this.NextClass.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle8.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.NextClass.DefaultCellStyle = dataGridViewCellStyle8;
            this.NextClass.FillWeight = 50F;
            this.NextClass.HeaderText = "Class";
            this.NextClass.Name = "NextClass";
            this.NextClass.ReadOnly = true;
            this.NextClass.Width = 45;
            // 
            // NextNumber
            // 
            this.NextNumber.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.NextNumber.FillWeight = 50F;
            this.NextNumber.HeaderText = "Num";
            this.NextNumber.Name = "NextNumber";
            this.NextNumber.ReadOnly = true;
            this.NextNumber.Width = 45;
            // 
            // LastPosition
            // 
            this.LastPosition.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.LastPosition.FillWeight = 50F;
            this.LastPosition.HeaderText = "Pos";
            this.LastPosition.Name = "LastPosition";
            this.LastPosition.ReadOnly = true;
            this.LastPosition.Width = 40;
            // 
            // NextDriver
            // 
            this.NextDriver.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle9.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.NextDriver.DefaultCellStyle = dataGridViewCellStyle9;
            this.NextDriver.FillWeight = 150F;
            this.NextDriver.HeaderText = "Driver";
            this.NextDriver.Name = "NextDriver";
            this.NextDriver.ReadOnly = true;
            this.NextDriver.Width = 150;
            // 
            // Best
            // 
            this.Best.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle10.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.Best.DefaultCellStyle = dataGridViewCellStyle10;
            this.Best.HeaderText = "Best";
            this.Best.Name = "Best";
            this.Best.ReadOnly = true;
            this.Best.Width = 90;
            // 
            // NextNeededNext
            // 
            this.NextNeededNext.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle11.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle11.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.NextNeededNext.DefaultCellStyle = dataGridViewCellStyle11;
            this.NextNeededNext.FillWeight = 75F;
            this.NextNeededNext.HeaderText = "Needs";
            this.NextNeededNext.Name = "NextNeededNext";
            this.NextNeededNext.ReadOnly = true;
            this.NextNeededNext.Width = 90;
            // 
            // NextNeeded1st
            // 
            this.NextNeeded1st.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle12.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle12.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.NextNeeded1st.DefaultCellStyle = dataGridViewCellStyle12;
            this.NextNeeded1st.FillWeight = 75F;
            this.NextNeeded1st.HeaderText = "Needs 1st";
            this.NextNeeded1st.Name = "NextNeeded1st";
            this.NextNeeded1st.ReadOnly = true;
            this.NextNeeded1st.Width = 90;
            //
            // EventWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1146, 757);
            this.Controls.Add(this.mSplit);
            this.Controls.Add(this.mClassResultsLabel);
            this.Controls.Add(this.mRunsLabel);
            this.Controls.Add(this.mClassResults);
            this.Controls.Add(this.mRuns);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "EventWindow";
            this.Text = "Timing Announcer";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EventWindow_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.mClassResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mNextFinish)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mMostRecent)).EndInit();
            this.mSplit.Panel1.ResumeLayout(false);
            this.mSplit.Panel1.PerformLayout();
            this.mSplit.Panel2.ResumeLayout(false);
            this.mSplit.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mSplit)).EndInit();
            this.mSplit.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
