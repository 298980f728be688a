namespace Timing
{
	partial class EditEvent
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.mEventName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.mRuns1 = new System.Windows.Forms.TextBox();
			this.mOKButton = new System.Windows.Forms.Button();
			this.mCancelButton = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.mConePenalty = new System.Windows.Forms.TextBox();
			this.mUseGatePenalty = new System.Windows.Forms.CheckBox();
			this.mGatePenalty = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.mCourseCount = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.mCourse1Name = new System.Windows.Forms.TextBox();
			this.mCourse2Name = new System.Windows.Forms.TextBox();
			this.mCourse2NameLabel = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.mUseRuns = new System.Windows.Forms.ComboBox();
			this.mRuns2 = new System.Windows.Forms.TextBox();
			this.mRuns2Label = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.mDoubleDriverOffset = new System.Windows.Forms.NumericUpDown();
			this.mPractice1 = new System.Windows.Forms.CheckBox();
			this.mPractice2 = new System.Windows.Forms.CheckBox();
			this.mSplit1 = new System.Windows.Forms.CheckBox();
			this.mSplit1Name = new System.Windows.Forms.TextBox();
			this.mSplit2 = new System.Windows.Forms.CheckBox();
			this.mSplit2Name = new System.Windows.Forms.TextBox();
			((System.ComponentModel.ISupportInitialize)(this.mDoubleDriverOffset)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(81, 15);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(42, 15);
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			// 
			// mEventName
			// 
			this.mEventName.Location = new System.Drawing.Point(131, 12);
			this.mEventName.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.mEventName.Name = "mEventName";
			this.mEventName.Size = new System.Drawing.Size(233, 23);
			this.mEventName.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(292, 215);
			this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(36, 15);
			this.label2.TabIndex = 15;
			this.label2.Text = "Runs:";
			// 
			// mRuns1
			// 
			this.mRuns1.Location = new System.Drawing.Point(329, 212);
			this.mRuns1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.mRuns1.Name = "mRuns1";
			this.mRuns1.Size = new System.Drawing.Size(33, 23);
			this.mRuns1.TabIndex = 16;
			// 
			// mOKButton
			// 
			this.mOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.mOKButton.Location = new System.Drawing.Point(181, 308);
			this.mOKButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.mOKButton.Name = "mOKButton";
			this.mOKButton.Size = new System.Drawing.Size(88, 27);
			this.mOKButton.TabIndex = 26;
			this.mOKButton.Text = "OK";
			this.mOKButton.UseVisualStyleBackColor = true;
			this.mOKButton.Click += new System.EventHandler(this.mOKButton_Click);
			// 
			// mCancelButton
			// 
			this.mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mCancelButton.Location = new System.Drawing.Point(276, 308);
			this.mCancelButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.mCancelButton.Name = "mCancelButton";
			this.mCancelButton.Size = new System.Drawing.Size(88, 27);
			this.mCancelButton.TabIndex = 27;
			this.mCancelButton.Text = "Cancel";
			this.mCancelButton.UseVisualStyleBackColor = true;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(45, 44);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 15);
			this.label3.TabIndex = 2;
			this.label3.Text = "Cone Penalty:";
			// 
			// mConePenalty
			// 
			this.mConePenalty.Location = new System.Drawing.Point(131, 41);
			this.mConePenalty.Name = "mConePenalty";
			this.mConePenalty.Size = new System.Drawing.Size(59, 23);
			this.mConePenalty.TabIndex = 3;
			// 
			// mUseGatePenalty
			// 
			this.mUseGatePenalty.AutoSize = true;
			this.mUseGatePenalty.Location = new System.Drawing.Point(36, 73);
			this.mUseGatePenalty.Name = "mUseGatePenalty";
			this.mUseGatePenalty.Size = new System.Drawing.Size(95, 19);
			this.mUseGatePenalty.TabIndex = 4;
			this.mUseGatePenalty.Text = "Gate Penalty:";
			this.mUseGatePenalty.UseVisualStyleBackColor = true;
			this.mUseGatePenalty.CheckedChanged += new System.EventHandler(this.OnGatePenaltyChanged);
			// 
			// mGatePenalty
			// 
			this.mGatePenalty.Location = new System.Drawing.Point(131, 71);
			this.mGatePenalty.Name = "mGatePenalty";
			this.mGatePenalty.Size = new System.Drawing.Size(59, 23);
			this.mGatePenalty.TabIndex = 5;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(12, 161);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(113, 15);
			this.label4.TabIndex = 10;
			this.label4.Text = "Number of Courses:";
			// 
			// mCourseCount
			// 
			this.mCourseCount.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mCourseCount.FormattingEnabled = true;
			this.mCourseCount.Items.AddRange(new object[] {
			"1",
			"2"});
			this.mCourseCount.Location = new System.Drawing.Point(131, 158);
			this.mCourseCount.Name = "mCourseCount";
			this.mCourseCount.Size = new System.Drawing.Size(59, 23);
			this.mCourseCount.TabIndex = 11;
			this.mCourseCount.SelectedIndexChanged += new System.EventHandler(this.OnCourseCountChanged);
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(34, 215);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(91, 15);
			this.label5.TabIndex = 13;
			this.label5.Text = "Course 1 Name:";
			// 
			// mCourse1Name
			// 
			this.mCourse1Name.Location = new System.Drawing.Point(131, 212);
			this.mCourse1Name.Name = "mCourse1Name";
			this.mCourse1Name.Size = new System.Drawing.Size(154, 23);
			this.mCourse1Name.TabIndex = 14;
			// 
			// mCourse2Name
			// 
			this.mCourse2Name.Location = new System.Drawing.Point(131, 266);
			this.mCourse2Name.Name = "mCourse2Name";
			this.mCourse2Name.Size = new System.Drawing.Size(154, 23);
			this.mCourse2Name.TabIndex = 19;
			// 
			// mCourse2NameLabel
			// 
			this.mCourse2NameLabel.AutoSize = true;
			this.mCourse2NameLabel.Location = new System.Drawing.Point(34, 269);
			this.mCourse2NameLabel.Name = "mCourse2NameLabel";
			this.mCourse2NameLabel.Size = new System.Drawing.Size(91, 15);
			this.mCourse2NameLabel.TabIndex = 18;
			this.mCourse2NameLabel.Text = "Course 2 Name:";
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(53, 132);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(72, 15);
			this.label6.TabIndex = 8;
			this.label6.Text = "Runs to Use:";
			// 
			// mUseRuns
			// 
			this.mUseRuns.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mUseRuns.FormattingEnabled = true;
			this.mUseRuns.Items.AddRange(new object[] {
			"Best Run Only",
			"All Runs"});
			this.mUseRuns.Location = new System.Drawing.Point(131, 129);
			this.mUseRuns.Name = "mUseRuns";
			this.mUseRuns.Size = new System.Drawing.Size(231, 23);
			this.mUseRuns.TabIndex = 9;
			// 
			// mRuns2
			// 
			this.mRuns2.Location = new System.Drawing.Point(329, 266);
			this.mRuns2.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.mRuns2.Name = "mRuns2";
			this.mRuns2.Size = new System.Drawing.Size(33, 23);
			this.mRuns2.TabIndex = 21;
			// 
			// mRuns2Label
			// 
			this.mRuns2Label.AutoSize = true;
			this.mRuns2Label.Location = new System.Drawing.Point(292, 269);
			this.mRuns2Label.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.mRuns2Label.Name = "mRuns2Label";
			this.mRuns2Label.Size = new System.Drawing.Size(36, 15);
			this.mRuns2Label.TabIndex = 20;
			this.mRuns2Label.Text = "Runs:";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(31, 102);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(94, 15);
			this.label7.TabIndex = 6;
			this.label7.Text = "Second Driver +:";
			// 
			// mDoubleDriverOffset
			// 
			this.mDoubleDriverOffset.Location = new System.Drawing.Point(131, 100);
			this.mDoubleDriverOffset.Maximum = new decimal(new int[] {
			1000,
			0,
			0,
			0});
			this.mDoubleDriverOffset.Name = "mDoubleDriverOffset";
			this.mDoubleDriverOffset.Size = new System.Drawing.Size(113, 23);
			this.mDoubleDriverOffset.TabIndex = 7;
			this.mDoubleDriverOffset.Value = new decimal(new int[] {
			100,
			0,
			0,
			0});
			// 
			// mPractice1
			// 
			this.mPractice1.AutoSize = true;
			this.mPractice1.Location = new System.Drawing.Point(131, 187);
			this.mPractice1.Name = "mPractice1";
			this.mPractice1.Size = new System.Drawing.Size(68, 19);
			this.mPractice1.TabIndex = 12;
			this.mPractice1.Text = "Practice";
			this.mPractice1.UseVisualStyleBackColor = true;
			// 
			// mPractice2
			// 
			this.mPractice2.AutoSize = true;
			this.mPractice2.Location = new System.Drawing.Point(131, 241);
			this.mPractice2.Name = "mPractice2";
			this.mPractice2.Size = new System.Drawing.Size(68, 19);
			this.mPractice2.TabIndex = 17;
			this.mPractice2.Text = "Practice";
			this.mPractice2.UseVisualStyleBackColor = true;
			// 
			// mSplit1
			// 
			this.mSplit1.AutoSize = true;
			this.mSplit1.Location = new System.Drawing.Point(205, 44);
			this.mSplit1.Name = "mSplit1";
			this.mSplit1.Size = new System.Drawing.Size(58, 19);
			this.mSplit1.TabIndex = 22;
			this.mSplit1.Text = "Split 1";
			this.mSplit1.UseVisualStyleBackColor = true;
			this.mSplit1.CheckedChanged += new System.EventHandler(this.mSplit1_CheckedChanged);
			// 
			// mSplit1Name
			// 
			this.mSplit1Name.Location = new System.Drawing.Point(265, 42);
			this.mSplit1Name.Name = "mSplit1Name";
			this.mSplit1Name.Size = new System.Drawing.Size(100, 23);
			this.mSplit1Name.TabIndex = 23;
			// 
			// mSplit2
			// 
			this.mSplit2.AutoSize = true;
			this.mSplit2.Location = new System.Drawing.Point(205, 73);
			this.mSplit2.Name = "mSplit2";
			this.mSplit2.Size = new System.Drawing.Size(58, 19);
			this.mSplit2.TabIndex = 24;
			this.mSplit2.Text = "Split 2";
			this.mSplit2.UseVisualStyleBackColor = true;
			this.mSplit2.CheckedChanged += new System.EventHandler(this.mSplit2_CheckedChanged);
			// 
			// mSplit2Name
			// 
			this.mSplit2Name.Location = new System.Drawing.Point(265, 71);
			this.mSplit2Name.Name = "mSplit2Name";
			this.mSplit2Name.Size = new System.Drawing.Size(100, 23);
			this.mSplit2Name.TabIndex = 25;
			// 
			// EditEvent
			// 
			this.AcceptButton = this.mOKButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.mCancelButton;
			this.ClientSize = new System.Drawing.Size(377, 347);
			this.Controls.Add(this.mSplit2Name);
			this.Controls.Add(this.mSplit2);
			this.Controls.Add(this.mSplit1Name);
			this.Controls.Add(this.mSplit1);
			this.Controls.Add(this.mPractice2);
			this.Controls.Add(this.mPractice1);
			this.Controls.Add(this.mDoubleDriverOffset);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.mRuns2);
			this.Controls.Add(this.mRuns2Label);
			this.Controls.Add(this.mUseRuns);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.mCourse2Name);
			this.Controls.Add(this.mCourse2NameLabel);
			this.Controls.Add(this.mCourse1Name);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.mCourseCount);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.mGatePenalty);
			this.Controls.Add(this.mUseGatePenalty);
			this.Controls.Add(this.mConePenalty);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.mCancelButton);
			this.Controls.Add(this.mOKButton);
			this.Controls.Add(this.mRuns1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.mEventName);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Name = "EditEvent";
			this.Text = "Edit Event";
			((System.ComponentModel.ISupportInitialize)(this.mDoubleDriverOffset)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox mEventName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox mRuns1;
		private System.Windows.Forms.Button mOKButton;
		private System.Windows.Forms.Button mCancelButton;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox mConePenalty;
		private System.Windows.Forms.CheckBox mUseGatePenalty;
		private System.Windows.Forms.TextBox mGatePenalty;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox mCourseCount;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox mCourse1Name;
		private System.Windows.Forms.TextBox mCourse2Name;
		private System.Windows.Forms.Label mCourse2NameLabel;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox mUseRuns;
		private System.Windows.Forms.TextBox mRuns2;
		private System.Windows.Forms.Label mRuns2Label;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.NumericUpDown mDoubleDriverOffset;
		private System.Windows.Forms.CheckBox mPractice1;
		private System.Windows.Forms.CheckBox mPractice2;
		private System.Windows.Forms.CheckBox mSplit1;
		private System.Windows.Forms.TextBox mSplit1Name;
		private System.Windows.Forms.CheckBox mSplit2;
		private System.Windows.Forms.TextBox mSplit2Name;
	}
}
