/*
 * Keeps the announcer's picture of an event in step with change notifications from the database,
 * and mirrors each change into the window. From Setup until the next SetRunGroup call, mLoading is
 * set: event, run, driver and car-class notifications are queued as Notify records instead, and
 * are replayed in arrival order once SetRunGroup runs. Most handlers wrap their work in
 * WaitForDisplay and FinishDisplay, which hold a named system mutex around the display update.
 * Runs, drivers and classes are looked up by ID, and IDs not loaded here are ignored.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Mail;

using TimingShared;

namespace Announcer
{
public class Event : EventBase
{
public Event( EventWindow window ) : base( window, 51414 )
{
	// A named mutex is shared with any process that opens the same name, so display updates here
	// are serialized with those as well as across threads.
	mDisplayMutex = new Mutex( false, "TimingDataMutex" );
}

~Event()
{
	mDisplayMutex.Close();
}

protected override string GetLogName()
{
	return "Announce";
}

public override void Close()
{
	base.Close();
	mSQL.Close();
}

public override void SetRunGroup( int groupID )
{
	base.SetRunGroup( groupID );

	string title = mOptions.mName;

	if( mCurrentRunGroup != null )
	{
		title = title + " run group " + mCurrentRunGroup.GetName();
	}

	mWindow.Setup( mOptions.mName, title );

	// The first SetRunGroup after Setup ends loading. The flag is cleared before the replay so the
	// replayed Notify calls apply their changes instead of queuing themselves again.
	if( mLoading )
	{
		mLoading = false;

		while( mNotifyEvents.Count > 0 )
		{
			Notify n = mNotifyEvents.Dequeue();

			// The kind recorded by the Notify constructor picks which handler receives the record,
			// and any other kind is dropped.
			switch( n.mKind )
			{
			case 1:
				NotifyEvent( n.mAction, n.mName, n.mRunID, n.mRunGroup, n.mCourse, n.mTime );
				break;
			case 2:
				NotifyRun( n.mAction, n.mRunID, n.mDriverID, n.mRunGroup, n.mCreated, n.mTime, n.mCones, n.mGates, n.mDNF, n.mCourse, n.mSplit1, n.mSplit2 );
				break;
			case 3:
				NotifyDriver( n.mAction, n.mDriverID, n.mCarClassID, n.mIndexClassID, n.mNumber, n.mRunGroup, n.mState, n.mCommand, n.mCommandIndex, n.mCodriver, n.mDriverInfo );
				break;
			case 4:
				NotifyCarClass( n.mAction, n.mCarClassID, n.mName, n.mIndex, n.mDescription, n.mCategory, n.mRunGroup, n.mNovice );
				break;
			}
		}
	}
}

public override void GotData( string[] parts )
{
	// Sends the received fields together with a count of zero, while RequestConnection sends the
	// attempt count with no fields.
	mWindow.SetCount( 0, parts );
}

//////////////////////////////////////////////////////////////////////

protected override void RequestConnection()
{
	// The counter only ever grows, so the window shows the total number of connection attempts.
	mAttempt++;

	mWindow.SetCount( mAttempt, null );

	base.RequestConnection();
}

//////////////////////////////////////////////////////////////////////

protected override void Setup( string path )
{
	base.Setup( path );

	// The flag is raised before notifications are switched on, so any notification that arrives
	// during the load is queued.
	mLoading = true;

	mSQL.SetNotification();
}

//////////////////////////////////////////////////////////////////////

public override void DeleteDriver( Driver driver )
{
	// The driver is taken out of its class and both lists, and the window drops it, before the
	// base class finishes the deletion.
	driver.GetClass().RemoveDriver( driver );

	mDrivers.Remove( driver );
	mDriversByClass.Remove( driver );
	mWindow.DeleteDriver( driver );

	base.DeleteDriver( driver );
}

//////////////////////////////////////////////////////////////////////

public override void NotifyEvent( string action, string name, int id,
			int currentRunGroup, int currentCourse, double lastTime )
{
	// Queued calls return before the mutex is taken, and the replay takes it later.
	if( mLoading )
	{
		mNotifyEvents.Enqueue( new Notify( action, name, id, currentRunGroup, currentCourse, lastTime ) );

		return;
	}

	// Only UPDATE changes anything, and other actions are ignored.
	if( action == "UPDATE" )
	{
		mOptions.mName = name;
		
		WaitForDisplay();

		bool   bDoSetup = false;

		RunGroup group = FindRunGroup( currentRunGroup );
			
		// If the group is not found, SetRunGroup receives null.
		if( group != mCurrentRunGroup )
		{
			SetRunGroup( group );

			bDoSetup = true;
		}

		// A zero or negative time never replaces the shown one, and the window only gets a new
		// value when it changes: 45.1234 is shown as "45.123".
		if( (mTime != lastTime) && (lastTime > 0.0) )
		{
			mTime = lastTime;
			mWindow.SetTime( lastTime.ToString("F3") );
		}

		if( mOptions.mCurrentCourse != currentCourse )
		{
			SetCourse( currentCourse );
			bDoSetup = true;
		}

		// The window is set up through SetRunGroup, which titles it with the event and run group.
		if( bDoSetup )
		{
			SetRunGroup( currentRunGroup );
		}
		
		FinishDisplay();
	}
}

//////////////////////////////////////////////////////////////////////

/// <summary>
/// A course edit can change the run count and a run group can be renamed, so after either the
/// window is set up again, as after loading (which sets it up itself).
/// </summary>
public override void NotifyCourse( string action, int id, string name, int runs, bool practice )
{
	WaitForDisplay();

	base.NotifyCourse( action, id, name, runs, practice );

	if( ! mLoading )
	{
		SetRunGroup( ( mCurrentRunGroup != null ) ? mCurrentRunGroup.GetID() : 0 );
	}

	FinishDisplay();
}

public override void NotifyRunGroups( string action, int id, string name, int index )
{
	WaitForDisplay();

	base.NotifyRunGroups( action, id, name, index );

	if( ! mLoading )
	{
		SetRunGroup( ( mCurrentRunGroup != null ) ? mCurrentRunGroup.GetID() : 0 );
	}

	FinishDisplay();
}

//////////////////////////////////////////////////////////////////////

Driver FindDriverByRun( int runID )
{
	// Returns the first loaded driver that holds a run with this ID, or null if none does.
	foreach( Driver d in mDrivers )
	{
		Run run = d.FindRunByID( runID );
		
		if( run != null )
		{
			return d;
		}
	}

	return null;
}

//////////////////////////////////////////////////////////////////////

public override void NotifyRun( string action, int runID, int driverID,
			int runGroup, DateTime created, double rawTime,
			int cones, int gates, bool dnf, int course, double split1, double split2 )
{
	if( mLoading )
	{
		mNotifyEvents.Enqueue( new Notify( action, runID, driverID, runGroup, created, rawTime, cones, gates, dnf, course, split1, split2 ) );

		return;
	}
	
	WaitForDisplay();

	Driver driver = FindDriver( driverID );

	// A run of a driver not loaded here, such as one of another event, changes nothing shown.
	if( driver == null )
	{
		FinishDisplay();

		return;
	}

	if( action == "INSERT" )
	{
		// A repeated INSERT for a run the driver already holds is ignored.
		if( driver.FindRunByID( runID ) == null )
		{
			Run newRun = new Run( this, driver, runID, created, rawTime, cones, gates, dnf, runGroup, course, split1, split2 );

			driver.AddRun( newRun, true, false );
		}
	}
	else if( action == "UPDATE" )
	{
		Run run = driver.UpdateRunByID( runID, rawTime, cones, gates, dnf, split1, split2 );
	
		// A run the notified driver doesn't hold has been moved from another driver. If no loaded
		// driver holds it, the update is dropped.
		if( run == null )
		{
			Driver oldDriver = FindDriverByRun( runID );

			if( oldDriver != null )
			{
				run = oldDriver.FindRunByID( runID );

				// Both drivers leave their classes while the run moves and are added back
				// afterwards, so the position sent to the window is taken with the run in its new
				// place.
				CarClass oldClass = oldDriver.GetClass();			
				oldClass.RemoveDriver( oldDriver );

				CarClass newClass = driver.GetClass();			
				newClass.RemoveDriver( driver );
				
				driver.AddRun( run, true, false );
				
				oldDriver.RemoveRun( run, false, false );

				oldClass.AddDriver( oldDriver );
				newClass.AddDriver( driver );

				// The moved run still carries its old values, so the new ones are applied once it
				// belongs to the new driver.
				run = driver.UpdateRunByID( runID, rawTime, cones, gates, dnf, split1, split2 );

				// The window gets the old and new owners in a single call instead of an
				// UpdateFinish.
				mWindow.ChangeDriver( oldDriver, driver, run, newClass.GetPosition( driver ) );
			}
		}
		else
		{
			mWindow.UpdateFinish( driver, run );
		}
	}
	else if( action == "DELETE" )
	{
		Run run = driver.FindRunByID( runID );
		
		if( run != null )
		{	
			// A DELETE for a run the driver doesn't hold does nothing.
			driver.RemoveRun( run, true, false );
		}
	}

	Console.WriteLine( "------ Run" +
			" run: " + runID.ToString() +
			" driver: " + driverID.ToString() +
			" rawTime: " + rawTime.ToString("F3") +
			" cones: " + cones.ToString() +
			" dnf: " + (dnf ? "yes" : "no") );

	FinishDisplay();
}

//////////////////////////////////////////////////////////////////////

public override void NotifyCarClass( string action, int carClassID, string name, double index, string description, string category, int rungroup, bool novice )
{
	if( mLoading )
	{
		mNotifyEvents.Enqueue( new Notify( action, carClassID, name, index, description, category, rungroup, novice ) );

		return;
	}
	
	// Car-class changes are applied without taking the display mutex.
	switch( action )
	{
	case "INSERT":
		{
			CarClass carClass = FindCarClass( carClassID );

			if( carClass == null )
			{
				new CarClass( this, carClassID, name, index, description, rungroup, novice );
			}
		}
		break;
	case "UPDATE":
		{
			CarClass carClass = FindCarClass( carClassID );

			if( carClass != null )
			{
				RunGroup group = FindRunGroup( rungroup );
			
				carClass.SetName( name );
				carClass.SetIndex( index );
				carClass.SetDescription( description );
				// A run group ID that isn't loaded passes null here.
				carClass.SetRunGroup( group );
			}
		}
		break;
	case "DELETE":
		{
			CarClass carClass = FindCarClass( carClassID );

			if( carClass != null )
			{
				DeleteCarClass( carClass );
			}
		}
		break;
	}
}

//////////////////////////////////////////////////////////////////////

public override void NotifyDriver( string action, int driverID, int carClassID, int indexClassID,
						string number, int runGroupID, int state, int command, int commandIndex, int codriver, DriverInfo info )
{
	if( mLoading )
	{
		mNotifyEvents.Enqueue( new Notify( action, driverID, carClassID, indexClassID, number,
										runGroupID, state, command, commandIndex, codriver, info ) );

		return;
	}

	WaitForDisplay();

	// A class, index class or run group ID that isn't loaded yields null, and the INSERT check
	// below relies on this for the car class.
	CarClass carClass = FindCarClass( carClassID );
	CarClass indexClass = FindCarClass( indexClassID );
	RunGroup  group = FindRunGroup( runGroupID );

	switch( action )
	{
	case "INSERT":
		{
			Driver driver = FindDriver( driverID );

			// A repeated INSERT leaves the existing driver and its info untouched, and a driver of a
			// class not loaded here, such as one of another event, is not added.
			if( ( driver == null ) && ( carClass != null ) )
			{
				driver = new Driver( this, carClass, indexClass, driverID, number, group, state, command, commandIndex, codriver );
				driver.SetDriverInfo( info );
			}
		}
		break;
	case "UPDATE":
		{
			Driver driver = FindDriver( driverID );

			if( driver != null )
			{
				// A state change takes precedence. A new command is acted on only when the state
				// is unchanged, but the driver info is refreshed either way.
				if( ! driver.IsInState( state ) )
				{
					driver.SetState( state, true );
					mWindow.ChangeDriverState( driver, state );
				}
				else if( driver.IsNewCommand( command, commandIndex ) )
				{
					mWindow.DoCommand( driver );
				}

				driver.SetDriverInfo( info );
			}
		}
		break;
	case "DELETE":
		{
			Driver driver = FindDriver( driverID );

			if( driver != null )
			{
				DeleteDriver( driver );
			}
		}
		break;
	}

	Console.WriteLine( "------ Driver" +
			" driver: " + driverID.ToString() +
			" class: " + carClassID.ToString() +
			" number: " + number +
			" runGroup: " + runGroupID.ToString() +
			" state: " + state.ToString() );

	FinishDisplay();
}

//////////////////////////////////////////////////////////////////////

public void WaitForDisplay()
{
	// Blocks until the mutex is free. Every call must be matched by exactly one FinishDisplay on
	// the same thread, because a Mutex can only be released by the thread that owns it.
	mDisplayMutex.WaitOne();

	mWindow.Waiting();
}

//////////////////////////////////////////////////////////////////////

public void FinishDisplay()
{
	// The mutex is released before the window is told that waiting is over.
	mDisplayMutex.ReleaseMutex();

	mWindow.DoneWaiting();
}

//////////////////////////////////////////////////////////////////////

private double				mTime;

/// <summary>
/// True from Setup until the next SetRunGroup, and while it is set the Notify handlers queue their
/// calls.
/// </summary>
private bool    mLoading = false;

private int	mAttempt  = 0;

/// <summary>
/// Calls received during loading, replayed first in, first out by SetRunGroup.
/// </summary>
private Queue<Notify>   mNotifyEvents = new Queue<Notify>();

protected Mutex		mDisplayMutex;

}
}
