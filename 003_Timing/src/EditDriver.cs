/*
 * A Windows Forms dialog that adds a driver to an event or edits an existing one. The constructor
 * fills the class, index and run-group lists from registry values and from the event's classes and
 * groups. SetDriver switches the dialog to edit mode by loading a driver into the fields. Edits to
 * member, number, class or index rerun ValidateDriver, which marks bad fields pink and enables OK
 * only when every check passes. OK copies the fields into a DriverInfo and then either builds and
 * adds a new Driver or updates the loaded one's number, class, index class, run group and codriver
 * links; Cancel puts back the codriver saved at load.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using TimingShared;


namespace Timing
{
  /// <summary>
  /// Summary description for EditDriver.
  /// </summary>
  public class EditDriver : System.Windows.Forms.Form
	{
    /// <summary>
    /// The driver being edited. It is null in add mode until OK builds one, and ValidateDriver uses
    /// it so that a driver does not clash with itself.
    /// </summary>
    private Driver mDriver;
    /// <summary>
    /// The codriver the driver had when SetDriver ran. OK uses it to unlink a replaced codriver,
    /// and Cancel uses it to restore the link.
    /// </summary>
    private Driver mCodriver;
    private Event mEvent;
		private System.ComponentModel.IContainer components;
    private Label label1;
    private TextBox mFirstName;
    private Label label2;
    private TextBox mLastName;
    private Label label3;
    private TextBox mMember;
    private Label label4;
    private TextBox mNumber;
    private Label label5;
    private ComboBox mClass;
    private Label mLabelIndex;
    private ComboBox mIndex;
    private Label label7;
    private TextBox mStreet;
    private Label label8;
    private TextBox mStreet2;
    private TextBox mCity;
    private Label label9;
    private TextBox mState;
    private Label label10;
    private TextBox mZIP;
    private Label label11;
    private TextBox mPhone;
    private Label label12;
    private TextBox mEMail;
    private Label label14;
    private ComboBox mGroup;
    private Button mOK;
    private Button mCancel;
    private Label label6;
    private TextBox mCar;
    private CheckBox mNovice;
    private Label label13;
    private ComboBox mCodriverList;

    public EditDriver( Event ev )
    {
      mEvent = ev;
      InitializeComponent();
 
      // Only value names of the form "index" followed by a class name count. "indexXY" = 0.9 adds
      // XY to both lists, while "indexXY" = 0 adds it to the class list only. A bare "index" is
      // skipped, and a value that does not convert to double is dropped by the empty catch.
      RegistryKey key = Registry.CurrentUser.OpenSubKey( @"SOFTWARE\SelbeBex\Classes" );
      SortedList<String, String> classes = new SortedList<string, string>();
      SortedList<String, String> indexed = new SortedList<string, string>();
      if ( key != null )
      {
        foreach ( String s in key.GetValueNames() )
        {
          try
          {
            double val = Convert.ToDouble( key.GetValue( s ) );
            if ( s.StartsWith( "index" ) && s.Length > 5 )
            {
              String cname = s.Substring( 5 );
              classes.Add( cname, cname );
              if ( 0.0 != val )
                indexed.Add( cname, cname );
            }
          }
          catch
          {
          }
        }
        foreach ( var cname in classes )
        {
          mClass.Items.Add( cname.Value );
        }
        foreach ( var iname in indexed )
        {
          mIndex.Items.Add( iname.Value );
        }
        key.Close();
      }
      // mIndex doubles as the lookup ValidateDriver uses. A class named in it hides the index box,
      // and any other class shows the box and requires a pick from it.
      foreach ( CarClass ci in mEvent.GetClasses() )
      {
        if ( !mIndex.Items.Contains( ci.GetName() ) && !ci.IsIndexed() )
          mIndex.Items.Add( ci.GetName() );
        if ( !mClass.Items.Contains( ci.GetName() ) )
          mClass.Items.Add( ci.GetName() );
      }
      foreach ( RunGroup g in mEvent.GetRunGroups() )
      {
        mGroup.Items.Add( g.GetName() );
      }
      // Both stay hidden until a class is chosen. The ValidateDriver call on the empty form turns
      // number and class pink and disables OK.
      mIndex.Visible = false;
      mLabelIndex.Visible = false;
      ValidateDriver();
    }

    /// <summary>
    /// Call after construction and before showing the dialog. mDriver is set before the text boxes
    /// are filled, so the change handlers those assignments fire already compare against this
    /// driver.
    /// </summary>
    public void SetDriver( Driver driver )
    {
      Text = "Edit Driver";
      mDriver = driver;
      mCodriver = driver.GetCodriver();
      var driverInfo = driver.GetDriverInfo();
      mFirstName.Text = driverInfo.mFirstName;
      mLastName.Text = driverInfo.mLastName;
      mMember.Text = driverInfo.mMember;
      mNumber.Text = driver.GetNumber();
      CarClass carClass = driver.GetClass();
      mClass.Text = carClass.GetName();
      // The index box is shown only for an indexed class. ValidateDriver at the end then reapplies
      // the mIndex.Items rule, which can hide it again.
      if ( carClass.IsIndexed() )
      {
        mLabelIndex.Visible = true;
        mIndex.Visible = true;
        CarClass iclass = driver.GetIndexClass();
        if (iclass != null)
          mIndex.Text = driver.GetIndexClass().GetName();
      }
      else
      {
        mIndex.Visible = false;
        mLabelIndex.Visible = false;
      }
      // A driver added without a group (its class has none) leaves the box empty.
      mGroup.Text = driver.GetRunGroup()?.GetName();
      mStreet.Text = driverInfo.mStreet;
      mStreet2.Text = driverInfo.mStreet2;
      mCity.Text = driverInfo.mCity;
      mState.Text = driverInfo.mState;
      mZIP.Text = driverInfo.mZip;
      mPhone.Text = driverInfo.mPhone;
      mEMail.Text = driverInfo.mEMail;
      mCar.Text = driverInfo.mCar;
      mNovice.Checked = driverInfo.mNovice;
      ChangeClass( carClass );
      ValidateDriver();
    }

    /// <summary>
    /// Rebuilds the codriver list from the drivers of carClass, leaving out the driver being
    /// edited, with a leading empty entry that means no codriver. A null class keeps the old list,
    /// but the current codriver's number is still selected.
    /// </summary>
    void ChangeClass( CarClass carClass )
    {
      if ( carClass != null )
      {
        var drivers = carClass.GetDrivers();
        mCodriverList.Items.Clear();
        mCodriverList.Items.Add( "" );
        foreach ( var driver in drivers )
        {
          if ( driver != mDriver )
            mCodriverList.Items.Add( driver.GetNumber() );
        }
      }
      String num;
      var codriver = mDriver?.GetCodriver();
      if ( codriver != null )
        num = codriver.GetNumber();
      else
        num = "";
      mCodriverList.SelectedItem = num;
    }

    public Driver GetDriver()
    {
      return mDriver;
    }

    /**
     * Return true if driver information is valid
     */
    bool ValidateDriver()
    {
      Driver driver;
      bool valid = true;
      mMember.BackColor = Color.White;
      if ( mMember.Text.Length > 0 )
      {
        if (mMember.Text.Length > 3)
        {
          driver = mEvent.FindDriver(mMember.Text, false, false);
          if (driver != null && driver != mDriver)
          {
            mMember.BackColor = Color.Pink;
            valid = false;
          }
        }
        else
        {
          mMember.BackColor = Color.Pink;
          valid = false;
        }
      }

      mNumber.BackColor = Color.White;
      if ( mNumber.Text.Length > 0 )
      {
        for (int i = 0; i < mNumber.Text.Length; i++)
        {
          if ( mNumber.Text[ i ] < '0' || mNumber.Text[ i ] > '9' )
          {
            mNumber.BackColor = Color.Pink;
            valid = false;
          }
        }
      }
      else
      {
        mNumber.BackColor = Color.Pink;
        valid = false;
      }

      /*
       * Enable/Disable index based upon entry in class (autocalculate index)
       */
      mClass.BackColor = Color.LightGray;
      
      if ( mClass.Text.Length == 0 )
      {
        mClass.BackColor = Color.Pink;
        mIndex.Visible = false;
        mLabelIndex.Visible = false;
        valid = false;
      }
      else
      {
        if ( !mIndex.Items.Contains( mClass.Text ) )
        {
          /* no fixed index, site for one */
          mLabelIndex.Visible = true;
          mIndex.Visible = true;
          mIndex.BackColor = Color.LightGray;
          if ( mIndex.Text.Length == 0 )
          {
            mIndex.BackColor = Color.Pink;
            valid = false;
          }
        }
        else
        {
          mIndex.Visible = false;
          mLabelIndex.Visible = false;
        }

        if ( mNumber.Text.Length > 0)
        {
          // The key is number, a space, then class; number 42 in class XY searches "42 XY". Any
          // match other than mDriver marks the number as taken.
          driver = mEvent.FindDriver( mNumber.Text + " " + mClass.Text, false, true );
          if ( driver != null && driver != mDriver )
          {
            mNumber.BackColor = Color.Pink;
            valid = false;
          }
        }
      }
      // OK is enabled only when all checks pass, so OK cannot be clicked with invalid fields.
      mOK.Enabled = valid;
      return valid;
    }

    private void mMember_TextChanged( object sender, EventArgs e )
    {
      ValidateDriver();
    }


    /// <summary>
    /// Validation has just passed, so the driver found here is either null or mDriver itself.
    /// FindCodriver can therefore change mDriver's codriver link before OK, and Cancel restores
    /// that link.
    /// </summary>
    private void mNumber_TextChanged( object sender, EventArgs e )
    {
      if ( ValidateDriver() )
      {
        var driver = mEvent.FindDriver( mNumber.Text + " " + mClass.Text, false, true );
        String codriverNum;
        if ( driver != null )
        {
          driver.FindCodriver();
          var codriver = driver.GetCodriver();
          if ( codriver != null )
            codriverNum = codriver.GetNumber();
          else
            codriverNum = "";
        }
        else
          codriverNum = "";
        mCodriverList.Text = codriverNum;
      }      
    }

    /// <summary>
    /// ChangeClass is skipped when no class matches, which leaves the previous codriver list in
    /// place.
    /// </summary>
    private void mClass_SelectedIndexChanged( object sender, EventArgs e )
    {
      ValidateDriver();
      var carClass = mEvent.FindCarClass( mClass.Text, false, null );
      ChangeClass( carClass );
    }


    private void mOK_Click( object sender, EventArgs e )
    {
      if ( ValidateDriver() )
      {
        DriverInfo driverInfo = new DriverInfo();
        driverInfo.mCar = mCar.Text;
        driverInfo.mCity = mCity.Text;
        driverInfo.mEMail = mEMail.Text;
        driverInfo.mFirstName = mFirstName.Text;
        driverInfo.mLastName = mLastName.Text;
        // The member is stored upper-cased, while validation ran on the text exactly as typed.
        driverInfo.mMember = mMember.Text.ToUpper();
        driverInfo.mNovice = mNovice.Checked;
        driverInfo.mPhone = mPhone.Text;
        driverInfo.mState = mState.Text;
        driverInfo.mStreet = mStreet.Text;
        driverInfo.mStreet2 = mStreet2.Text;
        driverInfo.mZip = mZIP.Text;

        // Add mode: no driver was loaded with SetDriver.
        if ( mDriver == null )
        {
          CarClass carClass = mEvent.FindCarClass( mClass.Text, true, null );
          CarClass iclass = null;
          if ( carClass.IsIndexed() )
            iclass = mEvent.FindCarClass( mIndex.Text, true, null );

          Driver driver;

          // If a group name was picked but no group matches it, the driver is built without a
          // group, just as if none were picked.
          if ( mGroup.Text.Length > 0 )
          {
            RunGroup rg = mEvent.FindRunGroup( mGroup.Text, false );
            if ( rg != null )
              driver = new Driver( mEvent, carClass, iclass, mNumber.Text, rg );
            else
              driver = new Driver( mEvent, carClass, iclass, mNumber.Text );
          }
          else
          {
            driver = new Driver( mEvent, carClass, iclass, mNumber.Text );
          }
          // A picked codriver is linked both ways. With none picked, the one the constructor
          // found by the number offset is stored on this side too.
          if ( mCodriverList.Text.Length > 0 )
          {
            // The codriver is looked up by its number within the chosen class. If there is no
            // match, any codriver the constructor linked is cleared.
            var codriver = carClass.FindDriver( mCodriverList.Text );
            if ( codriver != null )
            {
              driver.SetCoDriver( codriver );
              codriver.SetCoDriver( driver );
            }
            else
            {
              if ( driver.GetCodriver() != null )
                driver.SetCoDriver( null );
            }
          }
          else
            driver.SetCoDriver( driver.GetCodriver() );

          driver.SetDriverInfo( driverInfo );
          mEvent.AddDriver( driver );
          // mDriver is set so that GetDriver hands the new driver to the caller.
          mDriver = driver;
        }
        else
        {
          // Edit mode: DriverInfo is replaced first, then number and class.
          mDriver.SetDriverInfo( driverInfo );
          String errStr;
          var oldIndex = mDriver.GetIndexClass();
          // When both number and class change, they go through a single two-argument Change call.
          // When only one changes, it goes through Change with selector 1 for the number or 2 for
          // the class.
          if ( mDriver.GetNumber() != mNumber.Text )
          {
            if ( mDriver.GetClass().GetName() != mClass.Text )
              mDriver.Change( mNumber.Text, mClass.Text );
            else
              mDriver.Change( 1, mNumber.Text, out errStr );
          }
          else if ( mDriver.GetClass().GetName() != mClass.Text )
            mDriver.Change( 2, mClass.Text, out errStr );

          // Recomputed after Change because the class may have just changed. A class that is not
          // indexed gives null, which clears an old index class.
          CarClass iclass =  null;
          if ( mDriver.GetClass().IsIndexed() )
            iclass = mEvent.FindCarClass( mIndex.Text, true, null );

          if ( iclass != oldIndex )
            mDriver.SetIndexClass( iclass );

          RunGroup rg;
          if ( mGroup.Text.Length > 0 )
            rg = mEvent.FindRunGroup( mGroup.Text, false );
          else
            rg = null;

          // An empty group box keeps the driver's group; SetRunGroup needs a group.
          if ( rg != null )
            mDriver.SetRunGroup( rg );
          // A picked codriver is linked in both directions. An empty pick unlinks both sides only
          // if there was a codriver at load time.
          if ( mCodriverList.Text.Length > 0 )
          {
            var codriver = mDriver.GetClass().FindDriver(mCodriverList.Text );
            if ( codriver != null )
            {
              // The codriver loaded in SetDriver lets go of this driver when another is picked.
              if ( mCodriver != null && mCodriver != codriver )
                mCodriver.SetCoDriver( null );
              mDriver.SetCoDriver( codriver );
              codriver.SetCoDriver( mDriver );
            }
            else
            { 
              // The picked number matches no driver in the class, so any existing link is cleared.
              if ( mDriver.GetCodriver() != null )
                mDriver.SetCoDriver( null );
            }
          }
          else
          {
            if ( mCodriver != null )
            {
              mCodriver.SetCoDriver( null );
              mDriver.SetCoDriver( null );
            }
          }
        }
        // An OK result tells the caller the event was changed and GetDriver holds the result.
        DialogResult = DialogResult.OK;
        Close();
      }
    }

    /// <summary>
    /// In add mode mDriver is null and nothing is touched. In edit mode, any codriver change made
    /// by mNumber_TextChanged is undone.
    /// </summary>
    private void mCancel_Click( object sender, EventArgs e )
    {
      mDriver?.SetCoDriver( mCodriver );
      DialogResult = DialogResult.Cancel;
      Close();
    }

    private void mIndex_SelectedIndexChanged( object sender, EventArgs e )
    {
      ValidateDriver();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Disposes the designer's component container only on an explicit dispose, and not when
      // called from a finalizer.
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            this.label1 = new System.Windows.Forms.Label();
            this.mFirstName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.mLastName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.mMember = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.mNumber = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.mClass = new System.Windows.Forms.ComboBox();
            this.mLabelIndex = new System.Windows.Forms.Label();
            this.mIndex = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.mStreet = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.mStreet2 = new System.Windows.Forms.TextBox();
            this.mCity = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.mState = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.mZIP = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.mPhone = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.mEMail = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.mGroup = new System.Windows.Forms.ComboBox();
            this.mOK = new System.Windows.Forms.Button();
            this.mCancel = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.mCar = new System.Windows.Forms.TextBox();
            this.mNovice = new System.Windows.Forms.CheckBox();
            this.label13 = new System.Windows.Forms.Label();
            this.mCodriverList = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "First Name:";
            // 
            // mFirstName
            // 
            this.mFirstName.Location = new System.Drawing.Point(85, 12);
            this.mFirstName.Name = "mFirstName";
            this.mFirstName.Size = new System.Drawing.Size(160, 23);
            this.mFirstName.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(250, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(66, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "Last Name:";
            // 
            // mLastName
            // 
            this.mLastName.Location = new System.Drawing.Point(322, 12);
            this.mLastName.Name = "mLastName";
            this.mLastName.Size = new System.Drawing.Size(160, 23);
            this.mLastName.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(488, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 15);
            this.label3.TabIndex = 4;
            this.label3.Text = "Member #:";
            // 
            // mMember
            // 
            this.mMember.Location = new System.Drawing.Point(559, 12);
            this.mMember.Name = "mMember";
            this.mMember.Size = new System.Drawing.Size(100, 23);
            this.mMember.TabIndex = 5;
            this.mMember.TextChanged += new System.EventHandler(this.mMember_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(25, 44);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(54, 15);
            this.label4.TabIndex = 6;
            this.label4.Text = "Number:";
            // 
            // mNumber
            // 
            this.mNumber.Location = new System.Drawing.Point(85, 41);
            this.mNumber.Name = "mNumber";
            this.mNumber.Size = new System.Drawing.Size(100, 23);
            this.mNumber.TabIndex = 7;
            this.mNumber.TextChanged += new System.EventHandler(this.mNumber_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(191, 44);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(37, 15);
            this.label5.TabIndex = 8;
            this.label5.Text = "Class:";
            // 
            // mClass
            // 
            this.mClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mClass.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.mClass.FormattingEnabled = true;
            this.mClass.Location = new System.Drawing.Point(234, 41);
            this.mClass.Name = "mClass";
            this.mClass.Size = new System.Drawing.Size(84, 23);
            this.mClass.TabIndex = 9;
            this.mClass.SelectedIndexChanged += new System.EventHandler(this.mClass_SelectedIndexChanged);
            // 
            // mLabelIndex
            // 
            this.mLabelIndex.AutoSize = true;
            this.mLabelIndex.Location = new System.Drawing.Point(332, 44);
            this.mLabelIndex.Name = "mLabelIndex";
            this.mLabelIndex.Size = new System.Drawing.Size(38, 15);
            this.mLabelIndex.TabIndex = 10;
            this.mLabelIndex.Text = "Index:";
            // 
            // mIndex
            // 
            this.mIndex.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mIndex.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.mIndex.FormattingEnabled = true;
            this.mIndex.Location = new System.Drawing.Point(377, 41);
            this.mIndex.Name = "mIndex";
            this.mIndex.Size = new System.Drawing.Size(84, 23);
            this.mIndex.TabIndex = 11;
            this.mIndex.SelectedIndexChanged += new System.EventHandler(this.mIndex_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(26, 102);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(52, 15);
            this.label7.TabIndex = 16;
            this.label7.Text = "Address:";
            // 
            // mStreet
            // 
            this.mStreet.Location = new System.Drawing.Point(84, 99);
            this.mStreet.Name = "mStreet";
            this.mStreet.Size = new System.Drawing.Size(234, 23);
            this.mStreet.TabIndex = 17;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(47, 160);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(31, 15);
            this.label8.TabIndex = 19;
            this.label8.Text = "City:";
            // 
            // mStreet2
            // 
            this.mStreet2.Location = new System.Drawing.Point(84, 128);
            this.mStreet2.Name = "mStreet2";
            this.mStreet2.Size = new System.Drawing.Size(234, 23);
            this.mStreet2.TabIndex = 18;
            // 
            // mCity
            // 
            this.mCity.Location = new System.Drawing.Point(84, 157);
            this.mCity.Name = "mCity";
            this.mCity.Size = new System.Drawing.Size(234, 23);
            this.mCity.TabIndex = 20;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(42, 189);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(36, 15);
            this.label9.TabIndex = 21;
            this.label9.Text = "State:";
            // 
            // mState
            // 
            this.mState.Location = new System.Drawing.Point(84, 186);
            this.mState.Name = "mState";
            this.mState.Size = new System.Drawing.Size(234, 23);
            this.mState.TabIndex = 22;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(51, 218);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(27, 15);
            this.label10.TabIndex = 23;
            this.label10.Text = "ZIP:";
            // 
            // mZIP
            // 
            this.mZIP.Location = new System.Drawing.Point(84, 215);
            this.mZIP.Name = "mZIP";
            this.mZIP.Size = new System.Drawing.Size(100, 23);
            this.mZIP.TabIndex = 24;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(332, 131);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(44, 15);
            this.label11.TabIndex = 27;
            this.label11.Text = "Phone:";
            // 
            // mPhone
            // 
            this.mPhone.Location = new System.Drawing.Point(377, 128);
            this.mPhone.Name = "mPhone";
            this.mPhone.Size = new System.Drawing.Size(282, 23);
            this.mPhone.TabIndex = 28;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(332, 160);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(39, 15);
            this.label12.TabIndex = 29;
            this.label12.Text = "EMail:";
            // 
            // mEMail
            // 
            this.mEMail.Location = new System.Drawing.Point(377, 157);
            this.mEMail.Name = "mEMail";
            this.mEMail.Size = new System.Drawing.Size(282, 23);
            this.mEMail.TabIndex = 30;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(467, 44);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(67, 15);
            this.label14.TabIndex = 12;
            this.label14.Text = "Run Group:";
            // 
            // mGroup
            // 
            this.mGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mGroup.FormattingEnabled = true;
            this.mGroup.Location = new System.Drawing.Point(540, 41);
            this.mGroup.Name = "mGroup";
            this.mGroup.Size = new System.Drawing.Size(119, 23);
            this.mGroup.TabIndex = 13;
            // 
            // mOK
            // 
            this.mOK.Location = new System.Drawing.Point(503, 218);
            this.mOK.Name = "mOK";
            this.mOK.Size = new System.Drawing.Size(75, 23);
            this.mOK.TabIndex = 32;
            this.mOK.Text = "OK";
            this.mOK.UseVisualStyleBackColor = true;
            this.mOK.Click += new System.EventHandler(this.mOK_Click);
            // 
            // mCancel
            // 
            this.mCancel.Location = new System.Drawing.Point(584, 218);
            this.mCancel.Name = "mCancel";
            this.mCancel.Size = new System.Drawing.Size(75, 23);
            this.mCancel.TabIndex = 33;
            this.mCancel.Text = "Cancel";
            this.mCancel.UseVisualStyleBackColor = true;
            this.mCancel.Click += new System.EventHandler(this.mCancel_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(332, 102);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(28, 15);
            this.label6.TabIndex = 25;
            this.label6.Text = "Car:";
            // 
            // mCar
            // 
            this.mCar.Location = new System.Drawing.Point(377, 99);
            this.mCar.Name = "mCar";
            this.mCar.Size = new System.Drawing.Size(282, 23);
            this.mCar.TabIndex = 26;
            // 
            // mNovice
            // 
            this.mNovice.AutoSize = true;
            this.mNovice.Location = new System.Drawing.Point(377, 214);
            this.mNovice.Name = "mNovice";
            this.mNovice.Size = new System.Drawing.Size(63, 19);
            this.mNovice.TabIndex = 31;
            this.mNovice.Text = "Novice";
            this.mNovice.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(24, 73);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(55, 15);
            this.label13.TabIndex = 14;
            this.label13.Text = "Codriver:";
            // 
            // mCodriverList
            // 
            this.mCodriverList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mCodriverList.FormattingEnabled = true;
            this.mCodriverList.Location = new System.Drawing.Point(84, 70);
            this.mCodriverList.Name = "mCodriverList";
            this.mCodriverList.Size = new System.Drawing.Size(121, 23);
            this.mCodriverList.TabIndex = 15;
            // 
            // EditDriver
            // 
            this.AcceptButton = this.mOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.mCancel;
            this.ClientSize = new System.Drawing.Size(671, 249);
            this.Controls.Add(this.mCodriverList);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.mNovice);
            this.Controls.Add(this.mCar);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.mCancel);
            this.Controls.Add(this.mOK);
            this.Controls.Add(this.mGroup);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.mEMail);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.mPhone);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.mZIP);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.mState);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.mCity);
            this.Controls.Add(this.mStreet2);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.mStreet);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.mIndex);
            this.Controls.Add(this.mLabelIndex);
            this.Controls.Add(this.mClass);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.mNumber);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.mMember);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.mLastName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.mFirstName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "EditDriver";
            this.Text = "Add Driver";
            this.ResumeLayout(false);
            this.PerformLayout();
    }

        #endregion
    }
}
