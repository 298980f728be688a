/*
 * Loads timing data for events from PostgreSQL through Npgsql, and wraps its queries with logging,
 * error reporting and an optional single reconnect. Open makes the one command connection,
 * DoQuery, DoNonQuery and DoScalar run parameterized SQL on it, and the Get helpers turn nullable
 * columns into plain defaults. The loaders chain together: GetEventList or GetEventOptions fill
 * Options and its courses, GetEvent hands them to mEvent, and GetRunGroups then pulls run groups,
 * classes, drivers and each driver's runs, in that order. Each reader is read into memory and
 * closed before the next query starts, since the connection serves one reader at a time.
 * SetNotification opens a second connection that listens for notices on a background thread until
 * Close clears mRunning.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;

namespace TimingShared
{
	public partial class SQLInterface
	{
		/// <summary>
		/// The one connection used for all commands. It stays null until Open runs, and while it is
		/// null each Do method returns its failure value, null or -1.
		/// </summary>
		protected NpgsqlConnection mConn;
		protected EventWindow mParent;
		protected EventBase mEvent;
		protected bool mLoading;
		/// <summary>
		/// The connection string as recorded by Open, with the given ip in place of the loopback
		/// address. Reconnect retries and SetNotification both connect with it.
		/// </summary>
		protected string mOpen;
		/// <summary>
		/// Server process id of mConn, read by Open from pg_backend_pid().
		/// </summary>
		protected int mPID;

		/// <summary>
		/// Records this object in mInstance, whose OnNotification handler SetNotification later
		/// attaches. No connection is made until Open.
		/// </summary>
		public SQLInterface( EventWindow parent, EventBase ev )
		{
			mParent = parent;
			mEvent = ev;
			mConn = null;
			mInstance = this;
		}

		/// <summary>
		/// Only clears mRunning. That stops NotifyThread within about a second and closes the
		/// listener connection, but mConn itself stays open.
		/// </summary>
		public void Close()
		{
			mRunning = false;
		}

		public string GetConnect()
		{
			return mOpen;
		}

		/// <summary>
		/// Returns true only when the connection opens and the backend pid row is read. Errors are
		/// caught: show decides whether a message box appears, and the text always goes to the
		/// console.
		/// </summary>
		public bool Open( string connect, string ip, bool show = true, bool check = true )
		{
			bool open = false;

			try
			{
				// A connection opened before, as on a reconnect, is released first.
				mConn?.Close();
				if (connect.Contains("Server="))
				{
					mConn = new NpgsqlConnection(connect);
					mOpen = connect;
				}
				else
				{
					mConn = new NpgsqlConnection("Server=127.0.0.1;" + connect);
					mOpen = "Server=" + ip + ";" + connect;
				}
				mConn.Open();

				// The pid query runs with warn set, so if it throws, the not-responding message
				// appears even when show is false.
				NpgsqlDataReader dr = DoQuery("select pg_backend_pid()",null, false, true);
				if (null != dr)
				{
					while (dr.Read())
					{
						/* it should be possible to kill a query by using postgres process id */
						mPID = this.GetInt(dr, 0);
						open = true;
					}
					dr.Close();
				}
			}
			catch (Exception e)
			{
				// If the open throws, mConn still refers to the connection that failed. Later
				// commands are still attempted and end in their own catch.
				if (show)
				{
					mParent.ShowMessage(e.Message);
				}
				Console.Write(e.Message);
			}

			// CheckSchema runs only after a successful open and only when check is set.
			// DoNonQuery's reconnect passes check as false.
			if ((open) && (check))
			{
				CheckSchema();
			}

			return open;
		}

		/// <summary>
		/// Builds the log text: the SQL, then a tab-indented line of name=value pairs, each
		/// followed by a space. For example, fields event=5 and course=2 add the line event=5
		/// course=2 below the SQL.
		/// </summary>
		protected string GetSQLLog( string sql, LinkedList<SQLParam> fields )
		{
			string log = sql;

			if (null != fields)
			{
				log += "\r\n\t";
				foreach (SQLParam f in fields)
				{
					log += f.mName + "=" + f.mValue + " ";
				}
			}
			return log;
		}

		/// <summary>
		/// Returns an open reader, or null when there is no connection or the command fails. The
		/// caller must Close the reader before any other command runs on mConn. With retry set, a
		/// failure reconnects once and reruns the query with retry off, so there is at most one
		/// extra attempt. The rerun always warns, while warn governs the message when the reconnect
		/// fails or no retry is asked.
		/// </summary>
		protected NpgsqlDataReader DoQuery( string sql, LinkedList<SQLParam> fields = null, bool retry = false, bool warn = true )
		{
			NpgsqlDataReader dr = null;

			if (null != mConn)
			{
				// The statement is logged before it runs, to the event log when mEvent is set and
				// otherwise to the console.
				string log = GetSQLLog(sql, fields);

				if (null != mEvent)
				{
					mEvent.WriteLog(log);
				}
				else
				{
					Console.WriteLine(log);
				}

				try
				{
					NpgsqlCommand command = new NpgsqlCommand(sql, mConn);
					if (null != fields)
					{
						foreach (SQLParam f in fields)
						{
							/* if its null we will just let Postgres interpret */
							if (f.mType != 0)
							{
								command.Parameters.AddWithValue(f.mName, f.mType, f.mValue);
							}
							else
							{
								// AddWithValue needs DBNull.Value rather than a null reference to
								// send SQL NULL.
								command.Parameters.AddWithValue(f.mName, f.mValue ?? DBNull.Value);
							}
						}
					}
					dr = command.ExecuteReader(CommandBehavior.Default);
				}
				catch (Exception e)
				{
					// Failures are logged with an SQL ERROR prefix before any reconnect is tried.
					if (null != mEvent)
					{
						mEvent.WriteLog("SQL ERROR " + e.Message);
					}
					else
					{
						Console.WriteLine("SQL ERROR " + e.Message);
					}
					if (retry)
					{
						// Reconnect reuses mOpen, so any server address saved at first open is
						// kept. The retried reader is returned, null if the retry failed too.
						if (Open(mOpen, "", false, true))
						{
							dr = DoQuery(sql, fields, false, true);
						}
						else if (warn)
						{
							mParent.ShowMessage("The database isn't responding, " +
												"please restart the application. Changes will NOT be saved.");
						}
					}
					else
					{
						if (warn)
						{
							mParent.ShowMessage("The database isn't responding, " +
												"please restart the application. Changes will NOT be saved.");
						}
					}
				}
			}

			return dr;
		}

		/// <summary>
		/// Returns the affected row count, with negative driver results clamped to 0. So -1 only
		/// ever means no connection or a failed command, including a failed retry.
		/// </summary>
		protected int DoNonQuery( string sql, LinkedList<SQLParam> fields = null, bool retry = false, bool warn = true )
		{
			int count = -1;

			if (null != mConn)
			{
				string log = GetSQLLog(sql, fields);

				if (null != mEvent)
				{
					mEvent.WriteLog(log);
				}
				else
				{
					Console.WriteLine(log);
				}

				try
				{
					NpgsqlCommand command = new NpgsqlCommand(sql, mConn);
					if (null != fields)
					{
						foreach (SQLParam f in fields)
						{
							/* if its null we will just let Postgres interpret */
							if (f.mType != 0)
							{
								command.Parameters.AddWithValue(f.mName, f.mType, f.mValue);
							}
							else
							{
								command.Parameters.AddWithValue(f.mName, f.mValue ?? DBNull.Value);
							}
						}
					}
					count = command.ExecuteNonQuery();
					if (count < 0)
					{
						/* for our purposes -1 (update/insert) should be zero */
						count = 0;
					}
				}
				catch (Exception e)
				{
					if (null != mEvent)
					{
						mEvent.WriteLog("SQL ERROR " + e.Message);
					}
					else
					{
						Console.WriteLine("SQL ERROR " + e.Message);
					}

					if (retry)
					{
						// This path passes check=false, unlike the query and scalar retries, so
						// reconnecting from a non-query skips CheckSchema. The retried count is
						// returned, -1 if the retry failed too.
						if (Open(mOpen, "", false, false))
						{
							count = DoNonQuery(sql, fields, false, true);
						}
						else if (warn)
						{
							mParent.ShowMessage("The database isn't responding, " +
												"please restart the application. Changes will NOT be saved.");
						}
					}
					else
					{
						if (warn)
						{
							mParent.ShowMessage("The database isn't responding, " +
												"please restart the application. Changes will NOT be saved.");
						}
					}
				}
			}

			return count;
		}

		/// <summary>
		/// Returns the first column of the first row, or null when there is no connection or the
		/// command fails. A query with no rows also gives null from ExecuteScalar, and a SQL NULL
		/// comes back as DBNull.Value, so null alone doesn't tell an empty result from a failure.
		/// </summary>
		protected object DoScalar( string sql, LinkedList<SQLParam> fields = null, bool retry = false, bool warn = true )
		{
			object o = null;

			if (null != mConn)
			{
				string log = GetSQLLog(sql, fields);

				if (null != mEvent)
				{
					mEvent.WriteLog(log);
				}
				else
				{
					Console.WriteLine(log);
				}

				try
				{
					NpgsqlCommand command = new NpgsqlCommand(sql, mConn);
					if (null != fields)
					{
						foreach (SQLParam f in fields)
						{
							/* if its null we will just let Postgres interpret */
							if (f.mType != 0)
							{
								command.Parameters.AddWithValue(f.mName, f.mType, f.mValue);
							}
							else
							{
								command.Parameters.AddWithValue(f.mName, f.mValue ?? DBNull.Value);
							}
						}
					}
					o = command.ExecuteScalar();
				}
				catch (Exception e)
				{
					if (null != mEvent)
					{
						mEvent.WriteLog("SQL ERROR " + e.Message);
					}
					else
					{
						Console.WriteLine("SQL ERROR " + e.Message);
					}
					if (retry)
					{
						if (Open(mOpen, "", false, true))
						{
							// The retried value is returned, null if the retry failed too.
							o = DoScalar(sql, fields, false, true);
						}
						else if (warn)
						{
							mParent.ShowMessage("The database isn't responding, " +
												"please restart the application. Changes will NOT be saved.");
						}
					}
					else
					{
						if (warn)
						{
							mParent.ShowMessage("The database isn't responding, " +
												"please restart the application. Changes will NOT be saved.");
						}
					}
				}
			}

			return o;
		}

		/// <summary>
		/// Unboxes the column straight to int, so only an int4 column gives its value. Any other
		/// type, such as bigint or numeric, throws inside and yields 0, the same as NULL.
		/// </summary>
		protected int GetInt( NpgsqlDataReader dr, int i )
		{
			if (dr.IsDBNull(i))
			{
				return 0;
			}
			try
			{
				return (int)dr[i];
			}
            catch
            {
				return 0;
            }
		}

		protected double GetDouble( NpgsqlDataReader dr, int i )
		{
			if (dr.IsDBNull(i))
			{
				return 0;
			}
			try
			{
				return Convert.ToDouble(dr[i]);
			}
            catch
            {
				return 0;
            }
		}

		/// <summary>
		/// Any non-NULL column becomes text through ToString. NULL gives an empty string, so
		/// callers can't tell NULL from an empty value.
		/// </summary>
		protected string GetString( NpgsqlDataReader dr, int i )
		{
			if (dr.IsDBNull(i))
			{
				return "";
			}
			try
			{
				return dr[i].ToString();
			}
            catch
            {
				return "";
			}
		}

		/// <summary>
		/// The stored timestamp's ticks are taken as UTC whatever its Kind, then shifted to local
		/// time. For example, a stored 12:00 read on a machine at UTC-5 becomes 07:00. NULL or a
		/// non-timestamp value gives DateTime.MinValue.
		/// </summary>
		protected DateTime GetDate( NpgsqlDataReader dr, int i )
		{
			if (dr.IsDBNull(i))
			{
				return DateTime.MinValue;
			}
			try
			{
				DateTime d = (DateTime)dr[i];
				DateTime utc = new DateTime(d.Ticks, DateTimeKind.Utc);
				d = utc.ToLocalTime();
				return d;
			}
            catch
            {
				return DateTime.MinValue;
            }
		}

		/// <summary>
		/// NULL or a non-boolean column reads as false.
		/// </summary>
		protected bool GetBool( NpgsqlDataReader dr, int i )
		{
			if (dr.IsDBNull(i))
			{
				return false;
			}
			try
			{
				return (bool)dr[i];
			}
            catch
            {
				return false;
            }
		}

		/// <summary>
		/// Appends one optional column to the column and value lists being built. For field "red"
		/// and name "color", sql gains ",color", values gains ",:color", and a parameter color=red
		/// is queued. An empty field adds nothing. Both strings need a leading entry already, since
		/// each addition starts with a comma.
		/// </summary>
		protected void Add( string field, string name, ref string sql, ref string values, ref LinkedList<SQLParam> fields )
		{
			if (field.Length > 0)
			{
				sql += "," + name;
				values += ",:" + name;
				fields.AddLast(new SQLParam(name, field));
			}
		}

		/// <summary>
		/// Fills at most two courses, lowest id first, into the course 1 and course 2 slots of
		/// options, and ignores any later rows. mCourseCount is reset only when the query runs, so
		/// a failed query leaves the earlier count.
		/// </summary>
		void GetCourses( Options options )
		{
			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("event", options.mEventID));
			NpgsqlDataReader dr = DoQuery("select id,name,runs,practice from course where event=:event order by id",
										  fields);
			if (null != dr)
			{
				options.mCourseCount = 0;
				while (dr.Read())
				{
					if (2 == options.mCourseCount)
					{
						/* already have two */
						break;
					}
					options.mCourseCount++;
					if (1 == options.mCourseCount)
					{
						options.mCourse1ID = GetInt(dr, 0);
						options.mCourse1Name = GetString(dr, 1);
						options.mRuns1 = GetInt(dr, 2);
						options.mPractice1 = GetBool(dr, 3);
					}
					else
					{
						options.mCourse2ID = GetInt(dr, 0);
						options.mCourse2Name = GetString(dr, 1);
						options.mRuns2 = GetInt(dr, 2);
						options.mPractice2 = GetBool(dr, 3);
					}
				}
				dr.Close();
			}
		}

		/// <summary>
		/// Seasons come newest id first. Each season's events, and the points table for seasons not
		/// using an index, are loaded only after the season reader is closed, since those calls
		/// issue queries of their own. The No Season entry with id 0 is always created last, even
		/// if the season query failed.
		/// </summary>
		public void GetSeasonList( GetSeasonListInterface season )
		{
			NpgsqlDataReader dr = DoQuery("select id,name,useindex,count,events,multiple " +
										  "from season " +
										  "order by id desc", null, false, true);
			if (null != dr)
			{
				List<Season> seasonList = new List<Season>();
				while (dr.Read())
				{
					int id = GetInt(dr, 0);
					string name = GetString(dr, 1);
					bool useIndex = GetBool(dr, 2);
					int count = GetInt(dr, 3);
					int events = GetInt(dr, 4);
					bool multiple = GetBool(dr, 5);

					// NewSeason takes events before count, the reverse of their column order in
					// the select.
					seasonList.Add(season.NewSeason(id, name, useIndex, events, count, multiple));
				}
				dr.Close();
				foreach (Season s in seasonList)
				{
					GetEventList(s, s.GetID());
				}
				foreach (Season s in seasonList)
				{
					if (!s.GetUseIndex())
                    {
						GetPoints(s, s.GetID());
					}
				}
			}
			/* add in our dummy season for events that aren't part of a season */
			Season noSeason = season.NewSeason(0, "No Season", false, 0, 0, false);
			GetEventList(noSeason, noSeason.GetID());
		}

		/// <summary>
		/// Passes each points value to season.Count in pos order, one call per row.
		/// </summary>
		void GetPoints( GetSeasonPointsListInterface season, int id )
  		{
			NpgsqlDataReader dr = DoQuery("select points from seasonpoints where season=" + id.ToString() +
										" order by pos", null);

			if (null != dr)
			{
				while (dr.Read())
				{
					season.Count(GetInt(dr, 0));
				}
				dr.Close();
			}
		}

		/// <summary>
		/// Reloads one season by id: Setup runs once per matching row, then the points load if the
		/// season doesn't use an index, then its events. useIndex starts true, so when no row
		/// matches the points query is skipped. The event list is read even if the season query
		/// failed.
		/// </summary>
		public void GetSeason( Season season )
		{
			NpgsqlDataReader dr = DoQuery("select name,useindex,count,events,multiple " +
											"from season where id=" + season.GetID().ToString());

			if (null != dr)
			{
				bool useIndex = true;
				while (dr.Read())
				{
					string name = GetString(dr, 0);
					useIndex = GetBool(dr, 1);
					int count = GetInt(dr, 2);
					int events = GetInt(dr, 3);
					bool multiple = GetBool(dr, 4);

					season.Setup(name, useIndex, count, events, multiple);
				}
				dr.Close();
				// The points are read after the reader closes, since the connection holds one
				// reader at a time.
				if (!useIndex)
				{
					GetPoints(season, season.GetID());
				}
			}

			GetEventList(season, season.GetID());
		}

		/// <summary>
		/// season picks the filter. The default -1 takes every active event, 0 takes those with a
		/// NULL or 0 season, and a positive id takes that season's events sorted by seasonorder
		/// first. Within that, the newest created comes first. Returns true whenever the query ran,
		/// even with no rows.
		/// </summary>
		public bool GetEventList( GetEventListInterface dest, int season = -1 )
		{
			bool ret = false;
			string s = "";
			string order = "";

			if (season == 0)
			{
				s = "(e.season is null or e.season=0) and ";
			}
			else if (season > 0)
			{
				s = "e.season=" + season.ToString() + " and ";
				order = "e.seasonorder,";
			}
			NpgsqlDataReader dr = DoQuery("select e.id,e.name,e.created,e.currentrungroup,e.currentcourse," +
											"s.cone,s.gate,s.options,e.seasonorder,n.name,n.id,s.split1,s.split2,s.split1name,s.split2name " +
											"from event e join settings s on e.id=s.event " +
											"left outer join season n on e.season=n.id " +
											"where " + s + "e.active=true " +
											"order by " + order + "created desc");
			if (null != dr)
			{
				List<Options> list = new List<Options>();

				while (dr.Read())
				{
					// n walks the columns in select order, so any column added to or moved in the
					// select must be matched here.
					int n = 0;

					Options options = new Options(this.GetInt(dr, n++));

					options.mName = this.GetString(dr, n++);
					options.mCreated = this.GetDate(dr, n++);
					options.mCurrentRunGroup = this.GetInt(dr, n++);
					options.mCurrentCourse = this.GetInt(dr, n++);
					options.mConePenalty = this.GetInt(dr, n++);
					options.mGatePenalty = this.GetInt(dr, n++);
					options.SetOptions(this.GetInt(dr, n++));
					options.mSeasonEvent = this.GetInt(dr, n++);
					options.mSeasonName = this.GetString(dr, n++);
					options.mSeasonID = this.GetInt(dr, n++);
					options.mSplit1 = this.GetBool(dr, n++);
					options.mSplit2 = this.GetBool(dr, n++);
					options.mSplit1Name = this.GetString(dr, n++);
					options.mSplit2Name = this.GetString(dr, n++);
					list.Add(options);
				}
				dr.Close();
				// Courses are loaded only after the event reader is closed, since GetCourses runs
				// its own query. Each event has its courses before dest.Event sees it.
				foreach (Options options in list)
				{
					GetCourses(options);
					dest.Event(options);
				}
				ret = true;
			}
			return ret;
		}

		/// <summary>
		/// currentRunGroup is set to 0 first and then takes the last matching row's value. A
		/// non-null result only means the query ran: with no matching event and course, options
		/// holds just the id and its courses.
		/// </summary>
		public Options GetEventOptions( int eventID, int course, ref int currentRunGroup )
		{
			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			currentRunGroup = 0;
			fields.AddLast(new SQLParam("event", eventID));
			fields.AddLast(new SQLParam("course", course));

			NpgsqlDataReader dr = DoQuery("select e.name,c.runs,e.currentrungroup,s.cone,s.gate,s.options,e.seasonorder,n.name,n.id,s.split1,s.split2,s.split1name,s.split2name " +
											"from event e join course c on e.id=c.event join settings s on e.id=s.event " +
											"left outer join season n on e.season=n.id " +
											"where e.id=:event and c.id=:course", fields);
			Options options = null;

			if (null != dr)
			{
				options = new Options(eventID);

				while (dr.Read())
				{
					options.mName = GetString(dr, 0);
					currentRunGroup = GetInt(dr, 2);
					options.mConePenalty = GetInt(dr, 3);
					options.mGatePenalty = GetInt(dr, 4);
					options.SetOptions(GetInt(dr, 5));
					options.mSeasonEvent = GetInt(dr, 6);
					options.mSeasonName = GetString(dr, 7);
					options.mSeasonID = GetInt(dr, 8);
					options.mSplit1 = GetBool(dr, 9);
					options.mSplit2 = GetBool(dr, 10);
					options.mSplit1Name = GetString(dr, 11);
					options.mSplit2Name = GetString(dr, 12);
				}
				dr.Close();
				GetCourses(options);
			}
			return options;
		}

		public bool GetEvent( int eventID, int course )
		{
			int currentRunGroup = 0;
			Options options = GetEventOptions(eventID, course, ref currentRunGroup);

			// Init is called before GetRunGroups fills mEvent, and the course and run group are
			// chosen only after loading. Init receives null when the options query failed.
			mEvent.Init(options);

			GetRunGroups(eventID);
			mEvent.SetCourse(course);
			mEvent.SetRunGroup(currentRunGroup);
			return options != null;
		}

		/// <summary>
		/// Loads run groups, then classes with their drivers and runs, then each group's run list.
		/// Drivers must exist before that last step, because each run row is matched through
		/// FindDriver. mLoading is true and the wait cursor shows for the length of the load.
		/// </summary>
		public void GetRunGroups( int eventID )
		{
			Cursor.Current = Cursors.WaitCursor;

			mLoading = true;
			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("event", eventID));

			NpgsqlDataReader dr = DoQuery("select id,index,name from rungroups where event=:event order by index", fields);

			if (null != dr)
			{
				while (dr.Read())
				{
					mEvent.AddRunGroup(new RunGroup(mEvent, GetInt(dr, 0), GetInt(dr, 1), GetString(dr, 2)));
				}
				dr.Close();
			}

			GetClasses(eventID);

			foreach (RunGroup g in mEvent.GetRunGroups())
			{
				fields = new LinkedList<SQLParam>();
				fields.AddLast(new SQLParam("group", g.GetID()));
				// select * is read by position, so column 1 of the run table must stay the driver
				// id.
				dr = DoQuery("select * from run where rungroup=:group order by created", fields);
				if (null != dr)
				{
					while (dr.Read())
					{
						g.AddRun(mEvent.FindDriver(GetInt(dr, 1)));
					}
					dr.Close();
				}
			}
			mLoading = false;

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// The new CarClass objects aren't kept here; the drivers loop below reads them back
		/// through mEvent.GetClasses(). Drivers are loaded only once the class reader is closed.
		/// </summary>
		public void GetClasses( int eventID )
		{
			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("event", eventID));
			NpgsqlDataReader dr = DoQuery("select id,name,index,description,category,rungroup,novice " +
										"from carclass where event=:event", fields);

			if (null != dr)
			{
				while (dr.Read())
				{
					new CarClass(mEvent,
						GetInt(dr, 0),
						GetString(dr, 1),
						GetDouble(dr, 2),
						GetString(dr, 3),
						GetInt(dr, 5),
						GetBool(dr, 6));
				}
				dr.Close();

				foreach (CarClass c in mEvent.GetClasses())
				{
					GetDrivers(c);
				}
			}
		}

		/// <summary>
		/// Builds each driver of one class from its row, then loads that class's runs, codrivers
		/// and totals.
		/// </summary>
		public void GetDrivers( CarClass carClass )
		{
			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("class", carClass.GetID()));
			NpgsqlDataReader dr = DoQuery("select id,number,rungroup,eventstate,command,commandindex,member,firstname,lastname,street,street2,city,state,zip,phone,email,car,novice,indexclass,codriver " +
										"from driver where carclass=:class", fields);

			if (null != dr)
			{
				while (dr.Read())
				{
					DriverInfo info = new DriverInfo();

					info.mFirstName = this.GetString(dr, 7);
					info.mLastName = GetString(dr, 8);
					info.mStreet = GetString(dr, 9);
					info.mStreet2 = GetString(dr, 10);
					info.mCity = GetString(dr, 11);
					info.mState = GetString(dr, 12);
					info.mZip = GetString(dr, 13);
					info.mPhone = GetString(dr, 14);
					info.mEMail = GetString(dr, 15);
					info.mCar = GetString(dr, 16);
					info.mNovice = GetBool(dr, 17);
					info.mMember = GetString(dr, 6);
					int indexClassID = GetInt(dr, 18);
					int codriver = GetInt(dr, 19);
					CarClass indexClass = null;
					// A zero index class id, which is also what a NULL column reads as, means no
					// index class.
					if (indexClassID != 0)
					{
						indexClass = mEvent.FindCarClass(indexClassID);
					}
					// The trailing arguments are columns 0 to 5 (id, number, rungroup, eventstate,
					// command and commandindex), followed by the codriver id.
					mEvent.InitDriver(carClass, indexClass, info,
										GetInt(dr, 0),
										GetString(dr, 1),
										GetInt(dr, 2),
										GetInt(dr, 3),
										GetInt(dr, 4),
										GetInt(dr, 5),
										codriver);
				}
				dr.Close();

				// Runs must all be loaded before SetupTotals and the per-course totals, and
				// Reorder comes last so the order uses complete totals. Codrivers, kept within a
				// class, are paired by their stored ids once the whole class is loaded.
				SortedSet<Driver> drivers = carClass.GetDrivers();
				foreach (Driver d in drivers)
				{
					GetRuns(d);
					d.FindCodriver();
				}

				carClass.SetupTotals();
				foreach (Driver d in drivers)
				{
					// Totals are built for course 1, and for course 2 only when the event has a
					// second course.
					d.GetTotals(mEvent.mOptions.mCourse1ID);
					if (mEvent.mOptions.mCourseCount > 1)
					{
						d.GetTotals(mEvent.mOptions.mCourse2ID);
					}
				}

				carClass.Reorder(false);
			}
		}

		/// <summary>
		/// Adds each of the driver's runs in creation order. The column order matches the Run
		/// constructor's arguments from id through split2.
		/// </summary>
		public void GetRuns( Driver driver )
		{
			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("driver", driver.GetID()));
			NpgsqlDataReader dr = DoQuery("select id,created,rawtime,cones,gates,dnf,rungroup,course,split1,split2 " +
											"from run where driver=:driver order by created", fields);
			if (null != dr)
			{
				while (dr.Read())
				{
					Run run = new Run(mEvent, driver,
										GetInt(dr, 0),
										GetDate(dr, 1),
										GetDouble(dr, 2),
										GetInt(dr, 3),
										GetInt(dr, 4),
										GetBool(dr, 5),
										GetInt(dr, 6),
										GetInt(dr, 7),
										GetDouble(dr, 8),
										GetDouble(dr, 9));
					driver.AddRun(run, false, false);
				}
				dr.Close();
			}
		}

		/// <summary>
		/// Called by Open after a successful connect when check is set. The base version does
		/// nothing, so any schema check comes from an override.
		/// </summary>
		virtual protected void CheckSchema()
		{
		}

		/// <summary>
		/// Runs on its own thread with the listener connection. Wait with a one-second timeout
		/// blocks for a notice and raises the connection's Notification event on this thread. It
		/// returns at least once a second, so a cleared mRunning ends the loop and the connection
		/// is closed.
		/// </summary>
		static public void NotifyThread(object data)
		{
			NpgsqlConnection conn = (NpgsqlConnection)data;

			while (mRunning)
			{
				conn.Wait(new TimeSpan(0,0,1));
			}
			conn.Close();
		}
		public int mDataVersion = 2;

		protected Thread mThread;

		/// <summary>
		/// Does nothing before Open has set mOpen or once a listener thread exists, so only one
		/// listener runs. A separate connection is used because mConn carries commands and their
		/// readers, while this one sits in Wait. Notices on the events channel reach
		/// mInstance.OnNotification on the listener thread, not the UI thread.
		/// </summary>
		public void SetNotification()
		{
			if ((mThread == null) && (mOpen != null))
			{
				// The LISTEN is in place before this returns, so no notice after it is missed.
				NpgsqlConnection conn = new NpgsqlConnection(mOpen);
				conn.Open();

				conn.Notification += new NotificationEventHandler(mInstance.OnNotification);

				NpgsqlCommand cmd = new NpgsqlCommand("listen events", conn);
				cmd.ExecuteNonQuery();

				mThread = new Thread(new ParameterizedThreadStart(NotifyThread));
				mThread.Start(conn);
			}
		}

		/// <summary>
		/// Returns the token's text, or an empty string for a null reference or a JSON null token.
		/// Type and ToString are resolved at run time through dynamic.
		/// </summary>
		private string GetJsonString(dynamic json)
		{
			return ((json != null) && ((json.Type != Newtonsoft.Json.Linq.JTokenType.Null)))
						? json.ToString() : "";
		}
	}
}
