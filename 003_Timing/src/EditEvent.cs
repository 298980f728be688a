/*
 * Copies a TimingShared.Options into the dialog's controls in the constructor, and GetOptions
 * writes the edited values back into a caller-supplied Options object. The change handlers keep
 * dependent controls enabled or disabled to match their checkbox or combo box: the gate penalty
 * field, the second-course controls, and the split 1 → split 2 chain. The OK handler validates
 * course names and keeps the dialog open on failure.
 */
using System;
using System.Windows.Forms;

namespace Timing
{
    public partial class EditEvent : Form
	{
		public EditEvent( TimingShared.Options options )
		{
			InitializeComponent();

			AcceptButton	= mOKButton;
			CancelButton	= mCancelButton;

			mEventName.Text					= options.mName;
			mRuns1.Text						= options.mRuns1.ToString();

			mRuns2.Text						= options.mRuns2.ToString();
			mUseGatePenalty.Checked			= options.mUseGate;
			mConePenalty.Text				= options.mConePenalty.ToString();
			mGatePenalty.Text				= options.mGatePenalty.ToString();
			mGatePenalty.Enabled			= options.mUseGate;
			// Both combo boxes store the option value minus one: a run mode of 1 selects "Best Run
			// Only" and 2 selects "All Runs". The course count maps the same way, so only the
			// values 1 and 2 map to an existing item.
			mUseRuns.SelectedIndex			= options.mUseRuns - 1;
			mCourseCount.SelectedIndex		= options.mCourseCount - 1;
			mCourse1Name.Text				= options.mCourse1Name;
			mCourse2Name.Text				= options.mCourse2Name;
			// The designer limits this control to 0–1000, and NumericUpDown throws if it is given
			// a value outside that range.
			mDoubleDriverOffset.Value		= options.mDoubleDriverOffset;
			mPractice1.Checked				= options.mPractice1;
			mPractice2.Checked				= options.mPractice2;

			mSplit1.Enabled					= true;
			mSplit1.Checked					= options.mSplit1;
			mSplit2.Enabled					= options.mSplit1;
			mSplit2.Checked					= options.mSplit2;
			mSplit1Name.Text				= options.mSplit1Name;
			mSplit2Name.Text				= options.mSplit2Name;
			// These handlers are called directly so the enabled states are correct even when
			// assigning Checked raised no event. Split 1 runs last, so a stored split 2 without
			// split 1 ends up unchecked.
			mSplit2_CheckedChanged( null, null );
			mSplit1_CheckedChanged( null, null );

			// This relies on SelectedIndex having been set above, so that the combo's Text is "1"
			// or "2".
			OnCourseCountChanged( null, null );
		}

		public void GetOptions( TimingShared.Options options )
		{
			options.mName					= mEventName.Text;
			// Convert.ToInt32 throws FormatException when the text is not an integer.
			options.mRuns1					= Convert.ToInt32( mRuns1.Text );

			options.mRuns2					= Convert.ToInt32( mRuns2.Text );
			options.mConePenalty			= Convert.ToInt32( mConePenalty.Text );
			options.mGatePenalty			= Convert.ToInt32( mGatePenalty.Text );
			options.mUseGate				= mUseGatePenalty.Checked;
			options.mUseRuns				= mUseRuns.SelectedIndex + 1;
			// The count is read from the item text rather than the index, so the item "2" yields
			// 2.
			options.mCourseCount			= Convert.ToInt32( mCourseCount.Text );
			options.mCourse1Name			= mCourse1Name.Text;
			options.mCourse2Name			= mCourse2Name.Text;
			options.mDoubleDriverOffset		= Convert.ToInt32( mDoubleDriverOffset.Value );

			options.mPractice1				= mPractice1.Checked;
			options.mPractice2				= mPractice2.Checked;
			options.mSplit1					= mSplit1.Checked;
			options.mSplit2					= mSplit2.Checked;
			options.mSplit1Name				= mSplit1Name.Text;
			options.mSplit2Name				= mSplit2Name.Text;
		}

        private void OnCourseCountChanged( object sender, EventArgs e )
        {
			int		count		= Convert.ToInt32( mCourseCount.Text );

			mCourse2Name.Enabled	= count > 1;
			mCourse2NameLabel.Enabled = count > 1;
			mRuns2.Enabled			= count > 1;
			mRuns2Label.Enabled		= count > 1;
			mPractice2.Enabled		= count > 1;
		}

        private void OnGatePenaltyChanged( object sender, EventArgs e )
        {
			mGatePenalty.Enabled = mUseGatePenalty.Checked;
		}

        private void mOKButton_Click( object sender, EventArgs e )
        {
			bool	ok			= false;
			int		numCourses	= Convert.ToInt32( mCourseCount.Text );

			// Names are checked only when there are two courses: both must be non-empty and
			// different. A single course always passes.
			if( numCourses > 1 )
			{
				if( mCourse1Name.Text.Length > 0 )
				{
					if( mCourse2Name.Text.Length > 0 )
					{
						ok			= mCourse1Name.Text != mCourse2Name.Text;

						if( !ok )
						{
							MessageBox.Show( "The course names must be different" );
						}
					}
					else
					{
						MessageBox.Show( "You must provide a name for course 2" );
					}
				}
				else
				{
					MessageBox.Show( "You must provide a name for course 1" );
				}
			}
			else
			{
				ok = true;
			}

			if( !ok )
			{
				// The OK button's DialogResult would close the form, so resetting it to None keeps
				// the dialog open.
				DialogResult = DialogResult.None;
			}
		}

        private void mSplit1_CheckedChanged( object sender, EventArgs e )
        {
			mSplit1Name.Enabled = mSplit1.Checked;
			mSplit2.Enabled		= mSplit1.Checked;

			// Split 2 can only be set while split 1 is checked. The explicit call then disables
			// the split 2 name even if split 2 was already unchecked.
			if( !mSplit1.Checked )
			{
				mSplit2.Checked		= false;
				mSplit2_CheckedChanged( null, null );
			}
		}

        private void mSplit2_CheckedChanged( object sender, EventArgs e )
        {
			mSplit2Name.Enabled		= mSplit2.Checked;
		}
	}
}
