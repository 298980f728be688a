/*
 * Shows every driver of an event in a read-only grid, one row per driver, and keeps the Driver
 * object in the row's Tag so that buttons, the right-click menu and double-clicks can act on the
 * selected row. AddDriver fills the rows and UpdateRow refreshes them, both writing cells in the
 * column order set in InitializeComponent. After an add, edit or delete, the rows of the affected
 * codriver are refreshed too. Adding and editing go through the EditDriver dialog, and copy and
 * paste move driver information between drivers through mCopySource. A label printer and a 2D
 * flag, both kept under the current user's registry key, feed bar code printing, and closing the
 * form tells the owning window through CloseEditDrivers.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using Microsoft.Win32;
using TimingShared;

namespace Timing
{
    /// <summary>
    /// Edit and print driver information
    /// </summary>
    public class EditDrivers : Form
    {
        /// <summary>
        /// Event whose drivers are listed; it also supplies the run groups, the log and the bar
        /// code text.
        /// </summary>
        protected Event mEvent = null;
        /// <summary>
        /// Owning window, told about finished edits and about this form closing.
        /// </summary>
        protected EventWindow mWindow = null;
        private Rectangle mBounds;
        protected bool mChanging = false;
        /// <summary>
        /// Driver chosen by Copy Driver Info. Paste reads its information at paste time, so changes
        /// made to it after copying are what get pasted. It stays null until the first copy, which
        /// keeps Paste disabled.
        /// </summary>
        protected Driver mCopySource = null;

        /// <summary>required designer variable.</summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView mDrivers;
    private System.Windows.Forms.Button mCancelButton;
        private System.Windows.Forms.ContextMenuStrip mModifyRows;
        private System.Windows.Forms.ToolStripMenuItem addRowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editRowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteRowToolStripMenuItem;
        private System.Windows.Forms.Button mAddDriver;
        private System.Windows.Forms.Button mEditDriver;
        private System.Windows.Forms.Button mDeleteDriver;
        /// <summary>
        /// AddRange in InitializeComponent fixes the column order as ID, Number, Class, Index,
        /// Codriver, the contact fields and RunGroup, and the cell indexes 0 to 16 used by
        /// AddDriver, UpdateRow and UpdateCarClasses rely on that order.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn ID;
        private System.Windows.Forms.DataGridViewTextBoxColumn Number;
        private System.Windows.Forms.DataGridViewTextBoxColumn Codriver;
        private System.Windows.Forms.DataGridViewTextBoxColumn FirstName;
        private System.Windows.Forms.DataGridViewTextBoxColumn LastName;
        private System.Windows.Forms.DataGridViewTextBoxColumn Member;
        private System.Windows.Forms.DataGridViewTextBoxColumn Car;
        private System.Windows.Forms.DataGridViewTextBoxColumn Street;
        private System.Windows.Forms.DataGridViewTextBoxColumn Street2;
        private System.Windows.Forms.DataGridViewTextBoxColumn City;
        private System.Windows.Forms.DataGridViewTextBoxColumn State;
        private System.Windows.Forms.DataGridViewTextBoxColumn Zip;
        private System.Windows.Forms.DataGridViewTextBoxColumn Phone;
        private System.Windows.Forms.DataGridViewTextBoxColumn EMail;
        private System.Windows.Forms.ToolStripMenuItem copyDriverToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteDriverInfoToolStripMenuItem;
    private System.Windows.Forms.DataGridViewTextBoxColumn Class;
    private System.Windows.Forms.DataGridViewTextBoxColumn Index;
    private System.Windows.Forms.DataGridViewTextBoxColumn RunGroup;
    private Button mBarCode;
    private ComboBox mPrinters;
    private CheckBox m2D;

        /// <summary>
        /// The fields are set before Setup because Setup reads the event's drivers and run groups.
        /// </summary>
        public EditDrivers(Event ev, EventWindow window)
        {
            mEvent = ev;
            mWindow = window;
            InitializeComponent();
            Setup();
        }

        /// <summary>
        /// Rewrites only the Class cell (index 2) of each row that carries a driver, from the
        /// driver's current class; other cells keep their values.
        /// </summary>
        public void UpdateCarClasses()
        {
            foreach (DataGridViewRow row in mDrivers.Rows)
            {
                if (row.Tag != null)
                {
                    Driver driver = (Driver)row.Tag;
                    row.Cells[2].Value = driver.GetClass().GetName();
                }
            }
        }

        /// <summary>
        /// Appends one row for driver. The run group shown is the driver's own, else its class's,
        /// else defaultGroup; for example, a driver with no group whose class has none shows
        /// defaultGroup. A driver with no index class shows an empty Index cell, which is made
        /// read-only.
        /// </summary>
        private void AddDriver(Driver driver, DriverInfo info, string defaultGroup)
        {
            //
            // add the driver to the list
            //
            string theGroup;
            RunGroup group = driver.GetRunGroup();
            if (group != null)
            {
                theGroup = group.GetName();
            }
            else
            {
                group = driver.GetClass().GetRunGroup();
                if (group != null)
                {
                    theGroup = group.GetName();
                }
                else
                {
                    theGroup = defaultGroup;
                }
            }
            CarClass index = driver.GetIndexClass();
            string indexClass = "";
            if (index != null)
            {
                indexClass = index.GetName();
            }
            Driver codriver = driver.GetCodriver();
            string strCodriver;
            if (codriver != null)
            {
                strCodriver = codriver.GetStr(false, true);
            }
            else
            {
                strCodriver = "";
            }
            // Seventeen values, one per column and in column order; the returned row index is
            // needed to attach the driver as the Tag.
            int theRow = mDrivers.Rows.Add(driver.GetID(), driver.GetNumber(), driver.GetClass().GetName(), indexClass, strCodriver,
              info.mFirstName, info.mLastName, info.mMember, info.mCar,
              info.mStreet, info.mStreet2, info.mCity, info.mState, info.mZip,
              info.mPhone, info.mEMail, theGroup);
            mDrivers.Rows[theRow].Tag = driver;
            mDrivers.Rows[theRow].Cells[3].ReadOnly = index == null;
        }

        /// <summary>
        /// Fills the grid and restores the printer settings. The first run group's name is the
        /// fallback for drivers without a group, so the event needs at least one run group or the
        /// indexing throws.
        /// </summary>
        private void Setup()
        {
            mBounds = Bounds;
            // get all drivers
            RunGroup oneGroup = mEvent.GetRunGroups()[0];
            foreach (Driver driver in mEvent.GetDrivers())
            {
                DriverInfo info = driver.GetDriverInfo();
                // A driver without information gets an empty DriverInfo for display only; it is
                // not stored on the driver.
                if (info == null)
                {
                    info = new DriverInfo();
                }
                AddDriver(driver, info, oneGroup.GetName());
            }
            //
            // get the configuration for the default printer
            //
            string prnt = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\SelbeBex", "labelPrinter", "");
            int defi = 0;
            for (int i = 0; i < PrinterSettings.InstalledPrinters.Count; ++i)
            {
                // If the saved name matches more than one entry, the last match wins; with no
                // match defi stays 0, the first printer.
                if (prnt == PrinterSettings.InstalledPrinters[i])
                {
                    defi = i;
                }
                mPrinters.Items.Add(PrinterSettings.InstalledPrinters[i]);
            }
            // This selection raises SelectedIndexChanged, so DoSetPrinter writes it straight back
            // to the registry. A saved name that is no longer installed is replaced by the first
            // printer's name. With no printer installed nothing is selected.
            mPrinters.SelectedIndex = mPrinters.Items.Count > 0 ? defi : -1;
            // BarCode_Click stores label2D as 0 or 1; any nonzero value checks the box.
            m2D.Checked = (int)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\SelbeBex", "label2D", 0) != 0;
        }

        private void SetSort(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
        {
        }

        /// <summary>
        /// Handling DataError keeps the grid from showing its own error dialog; the failure goes to
        /// the event log instead.
        /// </summary>
        private void DataError(object sender, System.Windows.Forms.DataGridViewDataErrorEventArgs e)
        {
            mEvent.WriteLog("Row " + e.RowIndex + ", column " + e.ColumnIndex + ": " + e.Exception);
        }

        private void CellValueChanged(object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
        {
        }

        private void OnDriversCellMouseUp(object sender, System.Windows.Forms.DataGridViewCellMouseEventArgs e)
        {
            // Only right-clicks on data rows count; the header row has index -1.
            if (e.Button == System.Windows.Forms.MouseButtons.Right && e.RowIndex >= 0)
            {
                //
                // show the desired context menu
                //
                DataGridViewRow row = mDrivers.Rows[e.RowIndex];
                // Selecting the row matters because every menu command acts on SelectedRows[0],
                // and with MultiSelect off that is this row.
                row.Selected = true;
                Driver driver = (Driver)row.Tag;
                // Items 3 and 4 are Copy Driver Info and Paste Driver Info, by their order in
                // AddRange. Copy needs a driver with information, and paste needs an earlier copy.
                mModifyRows.Items[3].Enabled = driver.HasInfo();
                mModifyRows.Items[4].Enabled = mCopySource != null;
                mModifyRows.Show(System.Windows.Forms.Cursor.Position);
            }
        }

        private void DoCopyRow(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection rows = mDrivers.SelectedRows;
            if (rows.Count > 0)
            {
                DataGridViewRow selected = rows[0];
                // Only the reference is kept; nothing is copied until Paste.
                mCopySource = (Driver)selected.Tag;
            }
        }

        private void DoPasteRow(object sender, EventArgs e)
        {
            if (mCopySource != null)
            {
                DataGridViewSelectedRowCollection rows = mDrivers.SelectedRows;
                if (rows.Count > 0)
                {
                    DataGridViewRow selected = rows[0];
                    Driver driver = (Driver)selected.Tag;
                    //
                    // confirm that the user wants to overwrite existing information
                    //
                    if (driver.HasInfo())
                    {
                        DialogResult res = MessageBox.Show("This driver already has driver information, are you sure you want to replace the existing information?",
                          "Please Confirm", MessageBoxButtons.YesNo);
                        if (res != DialogResult.Yes)
                        {
                            return;
                        }
                    }
                    //
                    // copy the info and reflect it in the display
                    //
                    DriverInfo copiedInfo = mCopySource.GetDriverInfo();
                    driver.SetDriverInfo(copiedInfo);
                    // Only the target's row is refreshed, its other cells included.
                    UpdateRow(selected, driver);
                }
            }
        }

        private void DoAddRow(object sender, EventArgs e)
        {
            // The dialog is disposed whether or not it returned OK.
            EditDriver driverDlg = new EditDriver(mEvent);
            if (driverDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Driver driver = driverDlg.GetDriver();
                DriverInfo info = driver.GetDriverInfo();
                // The first run group's name is the fallback, as in Setup.
                RunGroup group = mEvent.GetRunGroups()[0];
                AddDriver(driver, info, group.GetName());
                // The codriver's row shows the new pairing too.
                UpdateCodriverRow(driver.GetCodriver());
            }
            driverDlg.Dispose();
        }

        /// <summary>
        /// Refreshes every row whose Tag is the same Driver object. A null codriver matches nothing
        /// because rows without a Tag are skipped, so callers may pass a driver's codriver without
        /// checking it.
        /// </summary>
        private void UpdateCodriverRow(Driver codriver)
        {
            foreach (DataGridViewRow codriverRow in mDrivers.Rows)
            {
                if (codriverRow.Tag != null && codriverRow.Tag == codriver)
                {
                    UpdateRow(codriverRow, codriver);
                }
            }
        }

        /// <summary>
        /// Rewrites cells 1 to 16 of row from driver, using the same group, index and codriver
        /// rules as AddDriver with the first run group as fallback. The ID cell at index 0 is left
        /// as it is, and the indexes must stay in step with AddDriver's value order.
        /// </summary>
        private void UpdateRow(DataGridViewRow row, Driver driver)
        {
            DriverInfo info = driver.GetDriverInfo();
            CarClass index = driver.GetIndexClass();
            RunGroup oneGroup = mEvent.GetRunGroups()[0];
            string indexClass = "";
            if (index != null)
            {
                indexClass = index.GetName();
            }
            string theGroup;
            RunGroup group = driver.GetRunGroup();
            if (group != null)
            {
                theGroup = group.GetName();
            }
            else
            {
                group = driver.GetClass().GetRunGroup();
                if (group != null)
                {
                    theGroup = group.GetName();
                }
                else
                {
                    theGroup = oneGroup.GetName();
                }
            }
            Driver codriver = driver.GetCodriver();
            string strCodriver;
            if (codriver != null)
            {
                strCodriver = codriver.GetStr(false, true);
            }
            else
            {
                strCodriver = "";
            }
            row.Cells[1].Value = driver.GetNumber();
            row.Cells[2].Value = driver.GetClass().GetName();
            row.Cells[3].Value = indexClass;
            row.Cells[4].Value = strCodriver;
            row.Cells[5].Value = info.mFirstName;
            row.Cells[6].Value = info.mLastName;
            row.Cells[7].Value = info.mMember;
            row.Cells[8].Value = info.mCar;
            row.Cells[9].Value = info.mStreet;
            row.Cells[10].Value = info.mStreet2;
            row.Cells[11].Value = info.mCity;
            row.Cells[12].Value = info.mState;
            row.Cells[13].Value = info.mZip;
            row.Cells[14].Value = info.mPhone;
            row.Cells[15].Value = info.mEMail;
            row.Cells[16].Value = theGroup;
        }

        /// <summary>
        /// Edits the selected driver in EditDriver and, on OK, refreshes its row and the rows of
        /// both its old and its new codriver.
        /// </summary>
        private void DoEditRow(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection rows = mDrivers.SelectedRows;
            if (rows.Count > 0)
            {
                DataGridViewRow selected = rows[0];
                Driver driver = (Driver)selected.Tag;
                // The codriver is read before the dialog so that a partner removed during the edit
                // still gets its row refreshed.
                Driver origCodriver = driver.GetCodriver();
                if (driver != null)
                {
                    EditDriver driverDlg = new EditDriver(mEvent);
                    driverDlg.SetDriver(driver);
                    if (driverDlg.ShowDialog() == DialogResult.OK)
                    {
                        UpdateRow(selected, driver);
                        // The main window's rows show the driver's new number, class and name.
                        mWindow.AuditDone();
                        if (origCodriver != null)
                        {
                            foreach (DataGridViewRow codriverRow in mDrivers.Rows)
                            {
                                Driver codriver = (Driver)codriverRow.Tag;
                                if (codriver == origCodriver)
                                {
                                    UpdateRow(codriverRow, codriver);
                                    // The search stops at the first row for that driver.
                                    break;
                                }
                            }
                        }
                        Driver newCodriver = driver.GetCodriver();
                        // This is skipped when the partner is unchanged, since the loop above
                        // already refreshed that row.
                        if (newCodriver != null && newCodriver != origCodriver)
                        {
                            foreach (DataGridViewRow codriverRow in mDrivers.Rows)
                            {
                                Driver codriver = (Driver)codriverRow.Tag;
                                if (codriver == newCodriver)
                                {
                                    UpdateRow(codriverRow, codriver);
                                    break;
                                }
                            }
                        }
                    }
                    driverDlg.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the selected driver from the event and from the grid, unless it has made runs.
        /// </summary>
        private void DoDeleteRow(object sender, EventArgs e)
        {
            DataGridViewSelectedRowCollection rows = mDrivers.SelectedRows;
            if (rows.Count > 0)
            {
                DataGridViewRow selected = rows[0];
                Driver driver = (Driver)selected.Tag;
                if (driver != null)
                {
                    //
                    // confirm that the driver has made no runs
                    //
                    if (driver.MadeAnyRuns())
                    {
                        MessageBox.Show("This driver has made runs.", "Cannot delete driver");
                        return;
                    }
                    //
                    // delete the driver
                    //
                    Driver codriver = driver.GetCodriver();
                    // The codriver was read before DeleteDriver so the former partner's row can
                    // still be found and refreshed afterwards. The event is changed before the row
                    // is removed.
                    mEvent.DeleteDriver(driver);
                    mDrivers.Rows.Remove(selected);
                    // The former partner's row shows it unpaired.
                    UpdateCodriverRow(codriver);
                }
            }
        }

        /// <summary>
        /// Also reached by Esc, because the form's CancelButton is this button; closing raises
        /// FormClosed.
        /// </summary>
        private void mCancelButton_Click(object? sender, EventArgs e)
        {
            Close();
        }

        private void EditDrivers_FormClosed(object? sender, FormClosedEventArgs e)
        {
            // Lets the owning window know this form is gone.
            mWindow.CloseEditDrivers();
        }

        /// <summary>
        /// The buttons run the same handlers as the context menu, so both act on the selected row.
        /// </summary>
        private void mAddDriver_Click(object? sender, EventArgs e)
        {
            DoAddRow(sender, e);
        }

        private void mEditDriver_Click(object? sender, EventArgs e)
        {
            DoEditRow(sender, e);
        }

        private void mDeleteDriver_Click(object? sender, EventArgs e)
        {
            DoDeleteRow(sender, e);
        }

        private void OnDriversCellMouseDoubleClick(object? sender, DataGridViewCellMouseEventArgs e)
        {
            // -1 is the column header row. The selection is reset to the clicked row because
            // DoEditRow edits SelectedRows[0].
            if (e.RowIndex != -1)
            {
                mDrivers.ClearSelection();
                mDrivers.Rows[e.RowIndex].Selected = true;
                DoEditRow(sender, e);
            }
        }

        private void BarCode_Click(object? sender, EventArgs e)
        {
            // The 2D choice is saved before printing, whether or not a row is selected, so Setup
            // restores it next time.
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\SelbeBex", "label2D", m2D.Checked ? 1 : 0);
            DataGridViewSelectedRowCollection rows = mDrivers.SelectedRows;
            if (rows.Count > 0)
            {
                Driver driver = (Driver)rows[0].Tag;
                // SelectedItem is null when no printer is installed and nothing is selected.
                new BarCode(mEvent.mOptions.mBarCodeText, driver, (string)mPrinters.SelectedItem, m2D.Checked);
            }
        }

        private void DoSetPrinter(object? sender, EventArgs e)
        {
            // Runs on every selection change, including the one made in Setup.
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\SelbeBex", "labelPrinter", mPrinters.SelectedItem);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not when called with disposing
            // false.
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
      components = new System.ComponentModel.Container();
      mDrivers = new System.Windows.Forms.DataGridView();
      ID = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Number = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Class = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Index = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Codriver = new System.Windows.Forms.DataGridViewTextBoxColumn();
      FirstName = new System.Windows.Forms.DataGridViewTextBoxColumn();
      LastName = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Member = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Car = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Street = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Street2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      City = new System.Windows.Forms.DataGridViewTextBoxColumn();
      State = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Zip = new System.Windows.Forms.DataGridViewTextBoxColumn();
      Phone = new System.Windows.Forms.DataGridViewTextBoxColumn();
      EMail = new System.Windows.Forms.DataGridViewTextBoxColumn();
      RunGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
      mCancelButton = new System.Windows.Forms.Button();
      mModifyRows = new System.Windows.Forms.ContextMenuStrip(components);
      addRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      editRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      deleteRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      copyDriverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      pasteDriverInfoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
      mAddDriver = new System.Windows.Forms.Button();
      mEditDriver = new System.Windows.Forms.Button();
      mDeleteDriver = new System.Windows.Forms.Button();
      mBarCode = new System.Windows.Forms.Button();
      mPrinters = new System.Windows.Forms.ComboBox();
      m2D = new System.Windows.Forms.CheckBox();
      ((System.ComponentModel.ISupportInitialize)mDrivers).BeginInit();
      mModifyRows.SuspendLayout();
      SuspendLayout();
      // 
      // mDrivers
      // 
      mDrivers.AllowUserToAddRows = false;
      mDrivers.AllowUserToDeleteRows = false;
      mDrivers.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
      mDrivers.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
      mDrivers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
      mDrivers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { ID, Number, Class, Index, Codriver, FirstName, LastName, Member, Car, Street, Street2, City, State, Zip, Phone, EMail, RunGroup });
      mDrivers.Location = new System.Drawing.Point(12, 12);
      mDrivers.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      mDrivers.MultiSelect = false;
      mDrivers.Name = "mDrivers";
      mDrivers.ReadOnly = true;
      mDrivers.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
      mDrivers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      mDrivers.Size = new System.Drawing.Size(1194, 595);
      mDrivers.TabIndex = 0;
      mDrivers.CellMouseDoubleClick += OnDriversCellMouseDoubleClick;
      mDrivers.CellMouseUp += OnDriversCellMouseUp;
      mDrivers.ColumnHeaderMouseClick += SetSort;
      mDrivers.DataError += DataError;
      // 
      // ID
      // 
      ID.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      ID.HeaderText = "ID";
      ID.Name = "ID";
      ID.ReadOnly = true;
      ID.Visible = false;
      ID.Width = 25;
      // 
      // Number
      // 
      Number.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Number.HeaderText = "Num";
      Number.Name = "Number";
      Number.ReadOnly = true;
      Number.Width = 40;
      // 
      // Class
      // 
      Class.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Class.HeaderText = "Class";
      Class.Name = "Class";
      Class.ReadOnly = true;
      Class.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      Class.Width = 60;
      // 
      // Index
      // 
      Index.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Index.HeaderText = "Index";
      Index.Name = "Index";
      Index.ReadOnly = true;
      Index.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      Index.Width = 60;
      // 
      // Codriver
      // 
      Codriver.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Codriver.HeaderText = "Codriver";
      Codriver.Name = "Codriver";
      Codriver.ReadOnly = true;
      Codriver.Width = 80;
      // 
      // FirstName
      // 
      FirstName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      FirstName.HeaderText = "First Name";
      FirstName.Name = "FirstName";
      FirstName.ReadOnly = true;
      // 
      // LastName
      // 
      LastName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      LastName.HeaderText = "Last Name";
      LastName.Name = "LastName";
      LastName.ReadOnly = true;
      // 
      // Member
      // 
      Member.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Member.HeaderText = "Member #";
      Member.Name = "Member";
      Member.ReadOnly = true;
      Member.Width = 80;
      // 
      // Car
      // 
      Car.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Car.HeaderText = "Car";
      Car.Name = "Car";
      Car.ReadOnly = true;
      Car.Width = 120;
      // 
      // Street
      // 
      Street.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Street.HeaderText = "Street";
      Street.Name = "Street";
      Street.ReadOnly = true;
      Street.Width = 60;
      // 
      // Street2
      // 
      Street2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Street2.HeaderText = "Street 2";
      Street2.Name = "Street2";
      Street2.ReadOnly = true;
      Street2.Width = 60;
      // 
      // City
      // 
      City.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      City.HeaderText = "City";
      City.Name = "City";
      City.ReadOnly = true;
      City.Width = 60;
      // 
      // State
      // 
      State.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      State.HeaderText = "State";
      State.Name = "State";
      State.ReadOnly = true;
      State.Width = 60;
      // 
      // Zip
      // 
      Zip.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Zip.HeaderText = "Zip";
      Zip.Name = "Zip";
      Zip.ReadOnly = true;
      Zip.Width = 60;
      // 
      // Phone
      // 
      Phone.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      Phone.HeaderText = "Phone";
      Phone.Name = "Phone";
      Phone.ReadOnly = true;
      Phone.Width = 60;
      // 
      // EMail
      // 
      EMail.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      EMail.HeaderText = "EMail";
      EMail.Name = "EMail";
      EMail.ReadOnly = true;
      EMail.Width = 60;
      // 
      // RunGroup
      // 
      RunGroup.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      RunGroup.HeaderText = "Run Group";
      RunGroup.Name = "RunGroup";
      RunGroup.ReadOnly = true;
      RunGroup.Resizable = System.Windows.Forms.DataGridViewTriState.True;
      RunGroup.Width = 72;
      // 
      // mCancelButton
      // 
      mCancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
      mCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      mCancelButton.Location = new System.Drawing.Point(1120, 616);
      mCancelButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      mCancelButton.Name = "mCancelButton";
      mCancelButton.Size = new System.Drawing.Size(88, 27);
      mCancelButton.TabIndex = 2;
      mCancelButton.Text = "Close";
      mCancelButton.UseVisualStyleBackColor = true;
      mCancelButton.Click += mCancelButton_Click;
      // 
      // mModifyRows
      // 
      mModifyRows.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { addRowToolStripMenuItem, editRowToolStripMenuItem, deleteRowToolStripMenuItem, copyDriverToolStripMenuItem, pasteDriverInfoToolStripMenuItem });
      mModifyRows.Name = "mModifyRows";
      mModifyRows.Size = new System.Drawing.Size(161, 114);
      // 
      // addRowToolStripMenuItem
      // 
      addRowToolStripMenuItem.Name = "addRowToolStripMenuItem";
      addRowToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
      addRowToolStripMenuItem.Text = "Add Driver";
      addRowToolStripMenuItem.Click += DoAddRow;
      // 
      // editRowToolStripMenuItem
      // 
      editRowToolStripMenuItem.Name = "editRowToolStripMenuItem";
      editRowToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
      editRowToolStripMenuItem.Text = "Edit Driver";
      editRowToolStripMenuItem.Click += DoEditRow;
      // 
      // deleteRowToolStripMenuItem
      // 
      deleteRowToolStripMenuItem.Name = "deleteRowToolStripMenuItem";
      deleteRowToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
      deleteRowToolStripMenuItem.Text = "Delete Driver";
      deleteRowToolStripMenuItem.Click += DoDeleteRow;
      // 
      // copyDriverToolStripMenuItem
      // 
      copyDriverToolStripMenuItem.Name = "copyDriverToolStripMenuItem";
      copyDriverToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
      copyDriverToolStripMenuItem.Text = "Copy Driver Info";
      copyDriverToolStripMenuItem.Click += DoCopyRow;
      // 
      // pasteDriverInfoToolStripMenuItem
      // 
      pasteDriverInfoToolStripMenuItem.Name = "pasteDriverInfoToolStripMenuItem";
      pasteDriverInfoToolStripMenuItem.Size = new System.Drawing.Size(160, 22);
      pasteDriverInfoToolStripMenuItem.Text = "Paste Driver Info";
      pasteDriverInfoToolStripMenuItem.Click += DoPasteRow;
      // 
      // mAddDriver
      // 
      mAddDriver.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      mAddDriver.Location = new System.Drawing.Point(12, 615);
      mAddDriver.Name = "mAddDriver";
      mAddDriver.Size = new System.Drawing.Size(93, 27);
      mAddDriver.TabIndex = 3;
      mAddDriver.Text = "Add Driver...";
      mAddDriver.UseVisualStyleBackColor = true;
      mAddDriver.Click += mAddDriver_Click;
      // 
      // mEditDriver
      // 
      mEditDriver.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      mEditDriver.Location = new System.Drawing.Point(111, 616);
      mEditDriver.Name = "mEditDriver";
      mEditDriver.Size = new System.Drawing.Size(93, 27);
      mEditDriver.TabIndex = 4;
      mEditDriver.Text = "Edit Driver...";
      mEditDriver.UseVisualStyleBackColor = true;
      mEditDriver.Click += mEditDriver_Click;
      // 
      // mDeleteDriver
      // 
      mDeleteDriver.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      mDeleteDriver.Location = new System.Drawing.Point(210, 615);
      mDeleteDriver.Name = "mDeleteDriver";
      mDeleteDriver.Size = new System.Drawing.Size(93, 27);
      mDeleteDriver.TabIndex = 5;
      mDeleteDriver.Text = "Delete Driver...";
      mDeleteDriver.UseVisualStyleBackColor = true;
      mDeleteDriver.Click += mDeleteDriver_Click;
      // 
      // mBarCode
      // 
      mBarCode.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      mBarCode.Location = new System.Drawing.Point(726, 615);
      mBarCode.Name = "mBarCode";
      mBarCode.Size = new System.Drawing.Size(100, 27);
      mBarCode.TabIndex = 6;
      mBarCode.Text = "Print Bar Code";
      mBarCode.UseVisualStyleBackColor = true;
      mBarCode.Click += BarCode_Click;
      // 
      // mPrinters
      // 
      mPrinters.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      mPrinters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      mPrinters.FormattingEnabled = true;
      mPrinters.Location = new System.Drawing.Point(543, 618);
      mPrinters.Name = "mPrinters";
      mPrinters.Size = new System.Drawing.Size(177, 23);
      mPrinters.TabIndex = 7;
      mPrinters.SelectedIndexChanged += DoSetPrinter;
      // 
      // m2D
      // 
      m2D.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
      m2D.AutoSize = true;
      m2D.Location = new System.Drawing.Point(832, 620);
      m2D.Name = "m2D";
      m2D.Size = new System.Drawing.Size(40, 19);
      m2D.TabIndex = 8;
      m2D.Text = "2D";
      m2D.UseVisualStyleBackColor = true;
      // 
      // EditDrivers
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      CancelButton = mCancelButton;
      ClientSize = new System.Drawing.Size(1222, 657);
      Controls.Add(m2D);
      Controls.Add(mPrinters);
      Controls.Add(mBarCode);
      Controls.Add(mDeleteDriver);
      Controls.Add(mEditDriver);
      Controls.Add(mAddDriver);
      Controls.Add(mCancelButton);
      Controls.Add(mDrivers);
      Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
      Name = "EditDrivers";
      Text = "Edit Drivers";
      FormClosed += EditDrivers_FormClosed;
      ((System.ComponentModel.ISupportInitialize)mDrivers).EndInit();
      mModifyRows.ResumeLayout(false);
      ResumeLayout(false);
      PerformLayout();
    }
        #endregion
    }
}
