/*
 * Persists the timing program's model to PostgreSQL through Npgsql: events, settings, courses, run
 * groups, car classes, drivers, runs, categories and seasons. It also builds and upgrades the
 * database schema. Each writer puts named SQLParam values, matching the :name placeholders in its
 * SQL, into a LinkedList and passes it to the base class's DoNonQuery, DoScalar or DoQuery; most
 * bool writers report success only when exactly one row changed. New rows take their ids from
 * GetNextID, which keeps one counter per name in the sequence table. AddEvent, UpdateEvent and
 * UpdateSeason wrap several statements in BeginTransaction and EndTransaction so that one failed
 * step undoes the rest. CheckSchema reads dataversion and either builds the full schema or enters
 * the UpdateVersion chain; the triggers it installs publish row changes as JSON on the events
 * notify channel.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Npgsql;
using TimingShared;

namespace Timing
{
	class SQLUpdate : SQLInterface
	{
		public SQLUpdate(EventWindow parent, EventBase ev)
			: base(parent, ev)
		{
		}

		public bool BeginTransaction()
		{
			// always use a transaction
			return 1 == DoNonQuery("begin work", null, false, true);
		}

		/// <summary>
		/// Commits when commit is true and rolls back otherwise. The transactional callers pass in
		/// the success flag they built up, so any failed step also undoes every statement before
		/// it.
		/// </summary>
		public bool EndTransaction(bool commit)
		{
			bool ret;

			if (commit)
				ret = 1 == DoNonQuery("commit work", null, false, true);
			else
				ret = 1 == DoNonQuery("rollback work", null, false, true);

			return ret;
		}
		/// <summary>
		/// Hands out the next id for a named counter and advances the stored value. With
		/// transaction false, the caller must already have a transaction open, as AddEvent and
		/// UpdateEvent do. The row lock and both writes then belong to that outer transaction and
		/// roll back with it.
		/// </summary>
		public int GetNextID(String name, bool transaction = true)
		{
			object value;
			int next = -1;

			if (transaction)
				BeginTransaction();

			// Hate all the extra code, but C# forces you to know too much
			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("name", name));
			// "for update" locks the counter row until the transaction ends, so a second caller
			// reading the same name waits instead of getting the same value.
			value = DoScalar("select value from sequence where name=:name for update",
							 sqlFields, false, true);

			// No row means this name has never been used. The caller gets 1 and the stored value
			// becomes 2. On the next call, 2 is read, returned and raised to 3.
			if (null == value)
			{
				next = 1;
				DoNonQuery("insert into sequence (name,value) values (:name,2)",
						   sqlFields, false, true);
			}
			else
			{
				// sequence.value is an integer column, so the scalar unboxes directly to int.
				next = (int)value;
				DoNonQuery("update sequence set value=value+1 where name=:name",
						   sqlFields, false, true);
			}

			if (transaction)
				EndTransaction(true);

			return next;
		}

		/// <summary>
		/// Inserts one carclass row under a freshly allocated id and returns that id, or 0 when the
		/// insert does not affect exactly one row. A null group is stored as a null rungroup.
		/// </summary>
		private int CreateClass(int eventID, string className, string description, double index,
								RunGroup group, bool novice)
		{
			// GetNextID runs in its own transaction here, so the id is used up even if the insert
			// below fails.
			var id = GetNextID("carclass");
			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("id", id));
			sqlFields.AddLast(new SQLParam("event", eventID));
			sqlFields.AddLast(new SQLParam("name", className));
			sqlFields.AddLast(new SQLParam("desc", description));
			sqlFields.AddLast(new SQLParam("index", index));
			sqlFields.AddLast(new SQLParam("novice", novice));
			if (null != group)
				sqlFields.AddLast(new SQLParam("group", group.GetID()));
			else
				sqlFields.AddLast(new SQLParam("group", null));
			sqlFields.AddLast(new SQLParam("desc", description));
			string sql =
				"insert into carclass (id,event,name,description,index,rungroup,novice) values (:id,:event,:name,:desc,:index,:group,:novice)";

			if (1 != DoNonQuery(sql, sqlFields, false, true))
				id = 0;

			return id;
		}

		/// <summary>
		/// Does nothing while loading or in notify. Otherwise it writes the new row's id back into
		/// carClass; an id of 0 marks a failed insert.
		/// </summary>
		public void CreateClass(int eventID, CarClass carClass)
		{
			if (mLoading || mEvent.InNotify())
				return;

			int classID = CreateClass(eventID, carClass.GetName(), carClass.GetDescription(),
									   carClass.GetIndex(), carClass.GetRunGroup(),
									   carClass.IsNovice());
			carClass.SetID(classID);
		}

		/// <summary>
		/// The where clause matches both event and id, so a class that belongs to a different event
		/// changes nothing and false is returned.
		/// </summary>
		public bool UpdateCarClass(int eventId, CarClass carClass)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("name", carClass.GetName()));
			sqlFields.AddLast(new SQLParam("desc", carClass.GetDescription()));
			sqlFields.AddLast(new SQLParam("index", carClass.GetIndex()));
			RunGroup group = carClass.GetRunGroup();
			if (null != group)
				sqlFields.AddLast(new SQLParam("group", group.GetID()));
			else
				sqlFields.AddLast(new SQLParam("group", null));
			sqlFields.AddLast(new SQLParam("event", eventId));
			sqlFields.AddLast(new SQLParam("id", carClass.GetID()));
			sqlFields.AddLast(new SQLParam("novice", carClass.IsNovice()));

			string sql =
				"update carclass set name=:name,description=:desc,index=:index,rungroup=:group,novice=:novice where event=:event and id=:id";

			return 1 == DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// Returns false when no row matched the event and id. carclass is also referenced by
		/// driver.carclass with ON DELETE RESTRICT, so a class that still has drivers cannot be
		/// deleted.
		/// </summary>
		public bool DeleteCarClass(int eventId, CarClass carClass)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("event", eventId));
			sqlFields.AddLast(new SQLParam("id", carClass.GetID()));

			string sql = "delete from carclass where event=:event and id=:id";

			return 1 == DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// Renames only; the index and the event stay as they are. The row count is not checked.
		/// </summary>
		public void UpdateRunGroup(int eventID, RunGroup group)
		{
			if (mEvent.InNotify())
				return;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("name", group.GetName()));
			sqlFields.AddLast(new SQLParam("event", eventID));
			sqlFields.AddLast(new SQLParam("id", group.GetID()));

			string sql = "update rungroups set name=:name where id=:id and event=:event";

			DoNonQuery(sql, sqlFields, false, true);
		}
		/// <summary>
		/// rungroups rows are referenced by carclass, driver and run with restrict constraints, so
		/// a group still in use stays in place. The result is ignored.
		/// </summary>
		public void DeleteRunGroup(int eventID, RunGroup group)
		{
			if (mEvent.InNotify())
				return;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("event", eventID));
			sqlFields.AddLast(new SQLParam("id", group.GetID()));

			string sql = "delete from rungroups where event=:event and id=:id";

			DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// Allocates and assigns the group id before the insert. When hasPriority is true, the
		/// group's own priority is used as the index. Otherwise the index is one more than the
		/// highest index already in the event.
		/// </summary>
		public void CreateRunGroup(int eventID, RunGroup group, bool hasPriority)
		{
			if (mLoading || mEvent.InNotify())
				return;

			// look for highest index - mysql doesn't have the concept
			// of an aggregate query within a query
			int index = 1;

			int id = GetNextID("rungroups");
			group.SetID(id);

			string sql;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("event", eventID));

			// Example: an event whose groups have indexes 1 and 3 yields max 3, so the new group
			// gets index 4. If the query returns no reader or no row, index keeps its starting
			// value of 1.
			if (hasPriority)
			{
				index = group.GetPriority();
			}
			else
			{
				sql = "select max(index) from rungroups where event=:event";
				NpgsqlDataReader reader;
				reader = DoQuery(sql, sqlFields, false, true);

				if (null != reader)
				{
					while (reader.Read())
					{
						index = GetInt(reader, 0);
						index++;
					}

					reader.Close();
				}
			}

			sqlFields.AddLast(new SQLParam("index", index));
			sqlFields.AddLast(new SQLParam("name", group.GetName()));
			sqlFields.AddLast(new SQLParam("id", group.GetID()));

			sql = "insert into rungroups (event,index,name,id) values (:event,:index,:name,:id)";

			DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// Sets or clears the driver's codriver column. When coDriver is null, the SQL writes a
		/// literal null, so no codriver parameter is added.
		/// </summary>
		public void SetCodriver(Driver driver, Driver coDriver)
		{
			if (mLoading || mEvent.InNotify())
				return;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("id", driver.GetID()));

			string sql;
			if (null == coDriver)
				sql = "update driver set codriver=null where id=:id";
			else
			{
				sqlFields.AddLast(new SQLParam("codriver", coDriver.GetID()));
				sql = "update driver set codriver=:codriver where id=:id";
			}

			DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// Same pattern as SetCodriver, for the indexclass column. It is not skipped while loading.
		/// </summary>
		public void SetIndexClass(Driver driver, CarClass indexClass)
		{
			if (mEvent.InNotify())
				return;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("id", driver.GetID()));

			string sql;
			if (null == indexClass)
				sql = "update driver set indexclass=null where id=:id";
			else
			{
				sqlFields.AddLast(new SQLParam("indexclass", indexClass.GetID()));
				sql = "update driver set indexclass=:indexclass where id=:id";
			}

			DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// Allocates an id, stores it in driver, then builds the column list and the values list
		/// side by side so that only known fields are inserted. Columns left out take their
		/// defaults, such as eventstate 0.
		/// </summary>
		public void CreateDriver(Driver driver)
		{
			if (mLoading || mEvent.InNotify())
				return;

			DriverInfo info = driver.GetDriverInfo();
			CarClass cc = driver.GetClass();
			CarClass ic = driver.GetIndexClass();
			RunGroup group = driver.GetRunGroup();
			Driver associated = driver.GetCodriver();
			string sql;

			// A driver without its own run group takes its class's group. This means the driver
			// must have a class, since cc is dereferenced here and below.
			if (null == group)
				group = cc.GetRunGroup();

			int id = GetNextID("driver");
			driver.SetID(id);

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("id", id));
			sqlFields.AddLast(new SQLParam("num", driver.GetNumber()));
			sqlFields.AddLast(new SQLParam("class", cc.GetID()));

			// Example: a driver with a run group but no index class, codriver or info ends up as
			// "insert into driver (id,number,carclass,rungroup) values (:id,:num,:class,:group)".
			string list = "insert into driver (id,number,carclass";
			string values = ") values (:id,:num,:class";

			if (null != group)
			{
				list += ",rungroup";
				values = values + ",:group";
				sqlFields.AddLast(new SQLParam("group", group.GetID()));
			}

			if (null != ic)
			{
				list += ",indexclass";
				values = values + ",:indexclass";
				sqlFields.AddLast(new SQLParam("indexclass", ic.GetID()));
			}

			//  must add these only after the class above as this may trigger an event
			//  that walks a list that isn't initialized yet if we do this first
			if (null != associated)
			{
				list += ",codriver";
				values = values + ",:codriver";
				sqlFields.AddLast(new SQLParam("codriver", associated.GetID()));
			}

			// Each Add call receives the column name along with list, values and sqlFields by ref,
			// so it can extend all three together. novice is appended unconditionally whenever
			// info is present.
			if (null != info)
			{
				Add(info.mFirstName, "firstname", ref list, ref values, ref sqlFields);
				Add(info.mLastName, "lastname", ref list, ref values, ref sqlFields);
				Add(info.mStreet, "street", ref list, ref values, ref sqlFields);
				Add(info.mStreet2, "street2", ref list, ref values, ref sqlFields);
				Add(info.mCity, "city", ref list, ref values, ref sqlFields);
				Add(info.mState, "state", ref list, ref values, ref sqlFields);
				Add(info.mZip, "zip", ref list, ref values, ref sqlFields);
				Add(info.mPhone, "phone", ref list, ref values, ref sqlFields);
				Add(info.mEMail, "email", ref list, ref values, ref sqlFields);
				Add(info.mCar, "car", ref list, ref values, ref sqlFields);
				Add(info.mMember, "member", ref list, ref values, ref sqlFields);
				list += ",novice";
				values += ",:novice";
				sqlFields.AddLast(new SQLParam("novice", info.mNovice));
			}

			sql = list + values + ")";

			DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// Detaches the driver from any partner, then deletes it. Neither result is checked.
		/// </summary>
		public void DeleteDriver(Driver driver)
		{
			if (mEvent.InNotify())
				return;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("id", driver.GetID()));

			// constraints make us cut these first
			string sql = "update driver set codriver=null where codriver=:id";
			DoNonQuery(sql, sqlFields, false, true);

			// run_driver_key restricts this delete, so a driver who still has runs stays in the
			// table.
			sql = "delete from driver where id=:id";
			DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// Moves one driver to a group, or to no group when group is null. Like the other driver
		/// setters, it resets command to 0.
		/// </summary>
		public bool SetRunGroup(Driver driver, RunGroup group)
		{
			if (mLoading || mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			if (null != group)
				sqlFields.AddLast(new SQLParam("group", group.GetID()));
			else
				sqlFields.AddLast(new SQLParam("group", null));
			sqlFields.AddLast(new SQLParam("id", driver.GetID()));

			string sql = "update driver set rungroup=:group,command=0 where id=:id";

			return 1 == DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// A run id of 0 means the run has not been stored yet. It gets a new id and an insert; any
		/// other id updates the existing row.
		/// </summary>
		public void UpdateRun(Driver driver, Run run)
		{
			if (mLoading || mEvent.InNotify())
				return;

			int id = run.GetID();
			string sql;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			// Converted to UTC and sent as timestamptz, matching the run.created column type.
			sqlFields.AddLast(new SQLParam("created", run.GetCreated().ToUniversalTime(), NpgsqlTypes.NpgsqlDbType.TimestampTz));
			sqlFields.AddLast(new SQLParam("raw", run.GetRawTime(false)));
			sqlFields.AddLast(new SQLParam("cones", run.GetCones()));
			sqlFields.AddLast(new SQLParam("gates", run.GetGates()));
			sqlFields.AddLast(new SQLParam("dnf", run.GetDNF()));
			sqlFields.AddLast(new SQLParam("driver", driver.GetID()));
			sqlFields.AddLast(new SQLParam("course", run.GetCourse()));
			sqlFields.AddLast(new SQLParam("split1", run.GetSplit1()));
			sqlFields.AddLast(new SQLParam("split2", run.GetSplit2()));

			if (0 == id)
			{
				id = GetNextID("run");
				run.SetID(id);
				RunGroup group = run.GetRunGroup();
				// A run without its own group is filed under the event's current group. One of the
				// two must be non-null, because GetID is called on the result.
				if (null == group)
					group = mEvent.GetRunGroup();

				sqlFields.AddLast(new SQLParam("id", id));
				sqlFields.AddLast(new SQLParam("group", group.GetID()));
				sql =
					"insert into run (id,created,rawtime,cones,gates,dnf,driver,rungroup,course,split1,split2) values (:id,:created,:raw,:cones,:gates,:dnf,:driver,:group,:course,:split1,:split2)";
			}
			else
			{
				// The update branch never rewrites rungroup or course, so those keep the values
				// set at insert time.
				sqlFields.AddLast(new SQLParam("run", run.GetID()));
				sql =
					"update run set created=:created,rawtime=:raw,cones=:cones,gates=:gates,dnf=:dnf,driver=:driver,split1=:split1,split2=:split2 where id=:run";
			}

			DoNonQuery(sql, sqlFields, false, true);
		}

		/// <summary>
		/// Deletes only when the run id belongs to this driver. No rows are removed otherwise.
		/// </summary>
		public void RemoveRun(Driver driver, Run run)
		{
			if (mEvent.InNotify())
				return;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("driver", driver.GetID()));
			sqlFields.AddLast(new SQLParam("run", run.GetID()));

			string sql = "delete from run where driver=:driver and id=:run";

			DoNonQuery(sql, sqlFields, false, true);
		}

		// a hook for users to execute SQL - has no validation!
		public void RunSQL(string sql, LinkedList<SQLParam> fields)
		{
			DoNonQuery(sql, fields, false, true);
		}

		/// <summary>
		/// Creates the timing database and its owning role and grants it privileges. It then closes
		/// mConn and reopens it through Open before granting the public schema. It returns true
		/// whatever the individual statements report.
		/// </summary>
		public bool CreateDatabase()
		{
			DoNonQuery("create database timing", null, true, false);
			DoNonQuery("create user timing with encrypted password 'CHANGE_ME'", null, true, false);
			DoNonQuery("grant all privileges on database timing to timing", null, true, false);
			DoNonQuery("alter database timing owner to timing", null, true, false);
			mConn.Close();
			Open(mOpen, "", false, false);
			DoNonQuery("grant all on schema public to timing", null, true, false);
			return true;
		}

		/// <summary>
		/// Builds a fresh schema in foreign-key order: event, then sequence, rungroups, category
		/// and carclass, then driver, course and run. The standalone tables follow, then the notify
		/// function and triggers. It finishes by handing off to the upgrade chain.
		/// </summary>
		protected void CreateSchema()
		{
			// A negative DoNonQuery result counts as failure, as in RemoveCategories. If the first
			// table cannot be created, nothing else is attempted.
			if (0 > DoNonQuery("CREATE TABLE event (id integer NOT NULL,\"name\" text NOT NULL,active boolean NOT NULL DEFAULT true,created timestamp with time zone NOT NULL DEFAULT now(),currentrungroup integer,currentcourse integer,lasttime numeric(10,4),CONSTRAINT event_pkey PRIMARY KEY (id)) WITH (OIDS=FALSE)", null, false, false))
				return;
			DoNonQuery("grant all on table event to public", null, false, true);

			DoNonQuery("CREATE TABLE \"sequence\" (\"name\" text NOT NULL,\"value\" integer NOT NULL,CONSTRAINT sequence_pkey PRIMARY KEY (name)) WITH (OIDS=FALSE)", null, false, true);
			DoNonQuery("grant all on table \"sequence\" to public", null, false, true);

			DoNonQuery("CREATE TABLE rungroups (id integer NOT NULL,event integer NOT NULL,\"name\" text NOT NULL,\"index\" integer NOT NULL,CONSTRAINT rungroups_pkey PRIMARY KEY (id),CONSTRAINT rungroups_event_key FOREIGN KEY (event) REFERENCES event (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT) WITH (OIDS=FALSE)", null, false, true);
			DoNonQuery("GRANT ALL ON TABLE rungroups TO public", null, false, true);

			DoNonQuery("CREATE TABLE category (id integer NOT NULL,event integer NOT NULL,\"name\" text NOT NULL,CONSTRAINT category_pkey PRIMARY KEY (id),CONSTRAINT category_event_key FOREIGN KEY (event) REFERENCES event (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT) WITH (OIDS=FALSE)", null, false, true);
			DoNonQuery("GRANT ALL ON TABLE category TO public", null, false, true);

			DoNonQuery("CREATE TABLE carclass (id integer NOT NULL,event integer NOT NULL,\"name\" text NOT NULL,\"index\" numeric(10,4) not null,description text,category text,rungroup integer,CONSTRAINT carclass_pkey PRIMARY KEY (id), CONSTRAINT carclass_event_key FOREIGN KEY (event) REFERENCES event (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT,CONSTRAINT driver_rungroups_key FOREIGN KEY (rungroup) REFERENCES rungroups (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT) WITH (OIDS=FALSE)", null, false, true);
			DoNonQuery("grant all ON carclass to public", null, false, true);

			DoNonQuery("CREATE TABLE driver (id integer NOT NULL,carclass integer NOT NULL,indexclass integer,rungroup integer,eventstate integer NOT NULL default 0,command integer default 0,commandindex integer not null default 0,\"number\" text,member text,novice bool,firstname text,lastname text,street text,street2 text,city text,state text,zip text,phone text,email text,car text,CONSTRAINT driver_pkey PRIMARY KEY (id),CONSTRAINT driver_carclass_key FOREIGN KEY (carclass) REFERENCES carclass (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT,CONSTRAINT driver_rungroups_key FOREIGN KEY (rungroup) REFERENCES rungroups (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT) WITH (OIDS=FALSE)", null, false, true);
			DoNonQuery("GRANT ALL ON TABLE driver TO public", null, false, true);

			DoNonQuery("CREATE TABLE course (id integer NOT NULL,\"name\" text not null,event int not null,runs int not null,CONSTRAINT course_pkey PRIMARY KEY (id),CONSTRAINT course_event_key FOREIGN KEY (event) REFERENCES event (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT) WITH (OIDS=FALSE)", null, false, true);
			DoNonQuery("grant all on course to public", null, false, true);

			DoNonQuery("CREATE TABLE run (id integer NOT NULL,driver integer NOT NULL,course integer not null,rawtime numeric(10,4),cones integer,gates integer,dnf boolean,created timestamp with time zone NOT NULL default now(),rungroup INTEGER not null,CONSTRAINT run_pkey PRIMARY KEY (id),CONSTRAINT run_driver_key FOREIGN KEY (driver) REFERENCES driver (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT,CONSTRAINT run_rungroups_key FOREIGN KEY (rungroup) REFERENCES rungroups (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT, CONSTRAINT run_course_key FOREIGN KEY (course) REFERENCES course (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT) WITH (OIDS=FALSE)", null, false, true);
			DoNonQuery("GRANT ALL ON TABLE run TO public", null, false, true);

			DoNonQuery("CREATE TABLE defaultcarclass (\"name\" text NOT NULL,\"index\" numeric(10,4),indexed int default 0 not null,description text,category text)", null, false, true);
			DoNonQuery("grant all ON defaultcarclass to public", null, false, true);

			DoNonQuery("CREATE TABLE settings (id int not null,event int not null,cone int not null,gate int,options int not null default 0,CONSTRAINT settings_pkey PRIMARY KEY (id),CONSTRAINT settings_event_key FOREIGN KEY (event) REFERENCES event (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT) WITH (OIDS=FALSE)", null, false, true);
			DoNonQuery("grant all on settings to public", null, false, true);

			DoNonQuery("CREATE TABLE dataversion (current int NOT NULL)", null, false, true);
			DoNonQuery("GRANT ALL ON TABLE dataversion TO public", null, false, true);

			// event is created before rungroups exists, so its currentrungroup key can only be
			// added at this point. Deleting a group then nulls the event's current group instead
			// of blocking.
			DoNonQuery("alter table event add constraint event_rungroup_key foreign key (currentrungroup) references rungroups (id) match simple on delete set null", null, false, true);

			// A fresh schema is marked version 1 and then runs through every upgrade below, ending
			// at 7.
			DoNonQuery("insert into dataversion (current) values (1)", null, false, true);

			// The trigger function serializes the affected row, OLD for deletes and NEW otherwise.
			// It wraps that row with the table name and operation and sends it with pg_notify on
			// the events channel. Returning NULL is allowed because the triggers fire AFTER the
			// change.
			DoNonQuery("CREATE OR REPLACE FUNCTION notify_event() RETURNS TRIGGER AS $$\tDECLARE\t\tdata json;\t\tnotification json;\tBEGIN\t\tIF (TG_OP = 'DELETE') THEN\t\t\tdata = row_to_json(OLD);\t\tELSE\t\t\tdata = row_to_json(NEW);\t\tEND IF;\t\tnotification = json_build_object(\t\t\t\t\t\t\t'table',TG_TABLE_NAME,\t\t\t\t\t\t\t'action', TG_OP,\t\t\t\t\t\t\t'data', data);\t\tPERFORM pg_notify('events',notification::text);\t\tRETURN NULL; \tEND;$$ LANGUAGE plpgsql", null, false, true);
			// Event, run, carclass and driver raise notifications here; settings, course and
			// rungroups follow in version 7, and season never does.
			DoNonQuery("CREATE TRIGGER event_notify_event AFTER INSERT OR UPDATE OR DELETE ON event FOR EACH ROW EXECUTE PROCEDURE notify_event()", null, false, true);
			DoNonQuery("CREATE TRIGGER run_notify_event AFTER INSERT OR UPDATE OR DELETE ON run FOR EACH ROW EXECUTE PROCEDURE notify_event()", null, false, true);
			DoNonQuery("CREATE TRIGGER carclass_notify_event AFTER INSERT OR UPDATE OR DELETE ON carclass FOR EACH ROW EXECUTE PROCEDURE notify_event()", null, false, true);
			DoNonQuery("CREATE TRIGGER driver_notify_event AFTER INSERT OR UPDATE OR DELETE ON driver FOR EACH ROW EXECUTE PROCEDURE notify_event()", null, false, true);

			UpdateVersion1();
		}

		/// <summary>
		/// Each UpdateVersionN ends by calling the next one, so entering the chain at any step
		/// applies every later step in turn.
		/// </summary>
		protected void UpdateVersion1()
		{
			// The codriver column points back into driver. DeleteDriver depends on this key when
			// it clears codriver references before a delete.
			DoNonQuery("alter table driver add codriver int", null, false, true);
			DoNonQuery("alter table driver add constraint driver_driver_key foreign key (codriver) references driver(id)", null, false, true);

			UpdateVersion2();
		}

		/// <summary>
		/// Adds seasons and their points table, links events to a season with an order, and marks
		/// courses as practice or not.
		/// </summary>
		protected void UpdateVersion2()
		{
			DoNonQuery("create table season (id int not null,name text not null,useindex bool not null,count int not null,constraint season_pkey primary key(id))with (oids=false)", null, false, true);
			DoNonQuery("grant all on season to public", null, false, true);

			DoNonQuery("create table seasonpoints (season int not null,pos int not null,points int not null,CONSTRAINT seasonpoints_season_key FOREIGN KEY (season) REFERENCES season (id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT) WITH (OIDS=FALSE)", null, false, true);
			DoNonQuery("grant all on seasonpoints to public", null, false, true);

			DoNonQuery("alter table event add season int", null, false, true);
			DoNonQuery("alter table event add seasonorder int", null, false, true);
			DoNonQuery("alter table event add constraint event_season_key foreign key (season) references season(id) MATCH SIMPLE ON UPDATE RESTRICT ON DELETE RESTRICT", null, false, true);

			DoNonQuery("alter table course add practice bool", null, false, true);

			UpdateVersion3();
		}

		protected void UpdateVersion3()
		{
			DoNonQuery("alter table season add events int", null, false, true);
			// Backfills each season's event count from its highest seasonorder. For example,
			// events at orders 1, 2 and 4 set events to 4; a season with no events gets null.
			DoNonQuery("update season s set events=(select max(e.seasonorder) from event e where e.season=s.id)", null, false, true);

			UpdateVersion4();
		}

		protected void UpdateVersion4()
		{
			// Adds two split-time columns to runs, plus per-event flags and names for the splits.
			DoNonQuery("alter table run add split1 numeric(10,4)", null, false, true);
			DoNonQuery("alter table run add split2 numeric(10,4)", null, false, true);
			DoNonQuery("alter table settings add split1 bool", null, false, true);
			DoNonQuery("alter table settings add split2 bool", null, false, true);
			DoNonQuery("alter table settings add split1name text", null, false, true);
			DoNonQuery("alter table settings add split2name text", null, false, true);

			UpdateVersion5();
		}

		protected void UpdateVersion5()
		{
			DoNonQuery("alter table carclass add novice bool", null, false, true);
			DoNonQuery("alter table season add multiple bool", null, false, true);
			DoNonQuery("update dataversion set current=6", null, false, true);

			UpdateVersion6();
		}

		protected void UpdateVersion6()
		{
			// These three triggers use the same notify_event function as the ones CreateSchema
			// installs.
			DoNonQuery("CREATE TRIGGER settings_notify_event AFTER INSERT OR UPDATE OR DELETE ON settings FOR EACH ROW EXECUTE PROCEDURE notify_event()", null, false, true);
			DoNonQuery("CREATE TRIGGER course_notify_event AFTER INSERT OR UPDATE OR DELETE ON course FOR EACH ROW EXECUTE PROCEDURE notify_event()", null, false, true);
			DoNonQuery("CREATE TRIGGER rungroups_notify_event AFTER INSERT OR UPDATE OR DELETE ON rungroups FOR EACH ROW EXECUTE PROCEDURE notify_event()", null, false, true);
			DoNonQuery("update dataversion set current=7", null, false, true);

			UpdateVersion7();
		}

		/// <summary>
		/// End of the chain. CheckSchema calls it for a database already at version 7, and it
		/// changes nothing.
		/// </summary>
		protected void UpdateVersion7()
		{
		}

		/// <summary>
		/// Reads the stored schema version and dispatches on it. If the query yields no reader or
		/// no row, version stays -1 and the whole schema is built from scratch.
		/// </summary>
		protected override void CheckSchema()
		{
			NpgsqlDataReader reader = DoQuery("select current from dataversion", null, false, false);
			int version = -1;

			if (null != reader)
			{
				while (reader.Read())
				{
					// When several rows exist, the last one read decides the version.
					version = GetInt(reader, 0);
				}

				reader.Close();
			}

			switch (version)
			{
				case -1:
					CreateSchema();
					break;
				case 1:
					UpdateVersion1();
					break;
				case 2:
					UpdateVersion2();
					break;
				case 3:
					UpdateVersion3();
					break;
				case 4:
					UpdateVersion4();
					break;
				case 5:
					UpdateVersion5();
					break;
				case 6:
					UpdateVersion6();
					break;
				case 7:
					UpdateVersion7();
					break;
				// A version of 0 or above 7 only shows a message box; the schema is left as it is.
				default:
					MessageBox.Show("We got an unexpected database version " + version);
					break;
			}
		}

		/// <summary>
		/// Marks the event inactive rather than deleting it, so its courses, classes, drivers and
		/// runs keep their references.
		/// </summary>
		public void DeleteEvent(int id)
		{
			if (mEvent.InNotify())
				return;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("event", id));

			DoNonQuery("update event set active=false where id=:event", sqlFields, false, true);
		}

		public void ResetEvent(int id)
		{
			//	Would be very expensive to trigger on anything but the driver table, we
			//	save a few records by not sending ourselves on each below event items
			if (mEvent.InNotify())
				return;

            LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
            sqlFields.AddLast(new SQLParam("finished", Driver.STATE_FINISHED));
            sqlFields.AddLast(new SQLParam("staged", Driver.STATE_STAGED));
            sqlFields.AddLast(new SQLParam("oncourse", Driver.STATE_ONCOURSE));
			sqlFields.AddLast(new SQLParam("event", id));

            // Every driver of this event who is staged or on course becomes finished. Drivers are
            // tied to the event only through their class, hence the subquery on carclass.
            DoNonQuery("update driver set eventstate=:finished where (eventstate=:staged or eventstate=:oncourse) and carclass in (select id from carclass where event=:event)",
					   sqlFields, false, true);
		}

		/// <summary>
		/// The insert lists no columns, so the values follow the course table's column order: id,
		/// name, event and runs from CreateSchema, then practice from version 2.
		/// </summary>
		bool AddCourse(int id, string name, int runs, int eventID, bool practice)
		{
			if (mEvent.InNotify())
				return true;

			var sqlFields = new LinkedList<SQLParam>();

			sqlFields.AddLast(new SQLParam("id", id));
			sqlFields.AddLast(new SQLParam("name", name));
			sqlFields.AddLast(new SQLParam("event", eventID));
			sqlFields.AddLast(new SQLParam("runs", runs));
			sqlFields.AddLast(new SQLParam("practice", practice));

			return 1 == DoNonQuery("insert into course values(:id, :name, :event, :runs, :practice)",
								   sqlFields, false, true);
		}

		/// <summary>
		/// Matches the course by id alone; the event is not checked.
		/// </summary>
		bool UpdateCourse(int id, string name, int runs, bool practice)
		{
			if (mEvent.InNotify())
				return true;

			var sqlFields = new LinkedList<SQLParam>();

			sqlFields.AddLast(new SQLParam("id", id));
			sqlFields.AddLast(new SQLParam("name", name));
			sqlFields.AddLast(new SQLParam("runs", runs));
			sqlFields.AddLast(new SQLParam("practice", practice));

			return 1 == DoNonQuery("update course set name=:name,runs=:runs,practice=:practice where id=:id",
								   sqlFields, false, true);
		}

		/// <summary>
		/// Creates an event together with its settings row and one or two courses, all inside one
		/// transaction. The event, settings and course counters are advanced inside that same
		/// transaction. success becomes true only when every step succeeds. With mCourseCount at 0,
		/// no course branch sets it, so the whole event rolls back.
		/// </summary>
		public bool AddEvent(Options options)
		{
			if (mEvent.InNotify())
				return true;

			BeginTransaction();

			bool success = false;

			// An event id of 0 means a new event, and the allocated id is written back into
			// options.
			if (0 == options.mEventID)
				options.mEventID = GetNextID("event", false);

			string sql;
			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("name", options.mName));
			fields.AddLast(new SQLParam("id", options.mEventID));

			// Only a positive season id attaches the event to a season; otherwise season and
			// seasonorder stay null.
			if (0 < options.mSeasonID)
			{
				fields.AddLast(new SQLParam("season", options.mSeasonID));
				fields.AddLast(new SQLParam("seasonorder", options.mSeasonEvent));
				sql = "insert into event (name,created,id,season,seasonorder) values (:name,now(),:id,:season,:seasonorder)";
			}
			else
				sql = "insert into event (name,created,id) values (:name,now(),:id)";

			if (1 == DoNonQuery(sql, fields, false, true))
			{
				fields = new LinkedList<SQLParam>();
				fields.AddLast(new SQLParam("id", GetNextID("settings", false)));
				fields.AddLast(new SQLParam("event", options.mEventID));
				fields.AddLast(new SQLParam("cone", options.mConePenalty));
				fields.AddLast(new SQLParam("gate", options.mGatePenalty));
				fields.AddLast(new SQLParam("options", options.GetOptions()));
				fields.AddLast(new SQLParam("split1", options.mSplit1));
				fields.AddLast(new SQLParam("split1name", options.mSplit1Name));
				fields.AddLast(new SQLParam("split2", options.mSplit2));
				fields.AddLast(new SQLParam("split2name", options.mSplit2Name));

				if (1 == DoNonQuery("insert into settings (id, event, cone, gate, options, split1, split2, split1name, split2name) values (:id, :event, :cone, :gate, :options, :split1, :split2, :split1name, :split2name)",
									fields, false, true))
				{
					// add course(s)
					if (options.mCourseCount > 0)
					{
						// A negative course id asks for a new one; the allocated id is stored back
						// in options.
						if (options.mCourse1ID < 0)
							options.mCourse1ID = GetNextID("course", false);
						if (AddCourse(options.mCourse1ID, options.mCourse1Name, options.mRuns1, options.mEventID, options.mPractice1))
						{
							if (options.mCourseCount > 1)
							{
								if (options.mCourse2ID < 0)
									options.mCourse2ID = GetNextID("course", false);
								if (AddCourse(options.mCourse2ID, options.mCourse2Name, options.mRuns2, options.mEventID, options.mPractice2))
									success = true;
							}
							else
								success = true;
						}
					}
				}
			}

			// The result is committed only if every insert succeeded; otherwise all of them,
			// including the counter increments, roll back.
			EndTransaction(success);

			return success;
		}

		public bool RemoveCategories(int eventID)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("event", eventID));

			// An event may have no categories or several; only a failed delete is a failure.
			return 0 <= DoNonQuery("delete from category where event=:event", sqlFields, false, true);
		}

		/// <summary>
		/// The category id is allocated in a separate transaction that commits before the insert
		/// runs.
		/// </summary>
		public bool AddCategory(int eventID, string name)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("id", GetNextID("category")));
			sqlFields.AddLast(new SQLParam("event", eventID));
			sqlFields.AddLast(new SQLParam("name", name));

			return 1 == DoNonQuery("insert into category (id,event,name) values (:id,:event,:name)", sqlFields, false, true);
		}

		/// <summary>
		/// Changes the driver's number and resets command to 0. SetDriverClass,
		/// SetDriverNumberAndClass, SetDriverState and SetDriverInfo follow the same pattern.
		/// </summary>
		public bool SetDriverNumber(int id, string value)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("num", value));
			sqlFields.AddLast(new SQLParam("id", id));

			return 1 == DoNonQuery("update driver set number=:num,command=0 where id=:id", sqlFields, false, true);
		}

		public bool SetDriverClass(int id, CarClass carClass)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("class", carClass.GetID()));
			sqlFields.AddLast(new SQLParam("id", id));

			return 1 == DoNonQuery("update driver set carclass=:class,command=0 where id=:id", sqlFields, false, true);
		}

		public bool SetDriverNumberAndClass(int id, String number, CarClass carClass)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();

			sqlFields.AddLast(new SQLParam("num", number));
			sqlFields.AddLast(new SQLParam("class", carClass.GetID()));
			sqlFields.AddLast(new SQLParam("id", id));

			return 1 == DoNonQuery("update driver set number=:num,carclass=:class,command=0 where id=:id", sqlFields, false, true);
		}

        /// <summary>
        /// Stores an eventstate value, such as the Driver.STATE_ values that ResetEvent uses.
        /// </summary>
        public bool SetDriverState(int id, int state) {
            if (mEvent.InNotify())
                return true;

            LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();

            sqlFields.AddLast(new SQLParam("state", state));
            sqlFields.AddLast(new SQLParam("id", id));

			return 1 == DoNonQuery("update driver set eventstate=:state,command=0 where id=:id", sqlFields, false, true);
        }

		public bool SetDriverCommand(int id, int command)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("command", command));
			sqlFields.AddLast(new SQLParam("id", id));

			// bump the command index each set also, this causes Timer to toggle the run button appropriately
			return 1 == DoNonQuery("update driver set command=:command,commandindex=commandindex+1 where id=:id", sqlFields, false, true);
		}

		/// <summary>
		/// Rewrites every personal field at once, so null members of info become null columns.
		/// Number, class and groups are left alone. It is skipped while loading.
		/// </summary>
		public bool SetDriverInfo(int id, DriverInfo info)
		{
			if (mLoading || mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();

			sqlFields.AddLast(new SQLParam("car", info.mCar));
			sqlFields.AddLast(new SQLParam("first", info.mFirstName));
			sqlFields.AddLast(new SQLParam("last", info.mLastName));
			sqlFields.AddLast(new SQLParam("street", info.mStreet));
			sqlFields.AddLast(new SQLParam("street2", info.mStreet2));
			sqlFields.AddLast(new SQLParam("city", info.mCity));
			sqlFields.AddLast(new SQLParam("state", info.mState));
			sqlFields.AddLast(new SQLParam("zip", info.mZip));
			sqlFields.AddLast(new SQLParam("phone", info.mPhone));
			sqlFields.AddLast(new SQLParam("email", info.mEMail));
			sqlFields.AddLast(new SQLParam("id", id));
			sqlFields.AddLast(new SQLParam("novice", info.mNovice));
			sqlFields.AddLast(new SQLParam("member", info.mMember));

			return 1 == DoNonQuery("update driver set car=:car,firstname=:first,lastname=:last,street=:street,street2=:street2,city=:city,state=:state,zip=:zip,phone=:phone,email=:email,command=0,novice=:novice,member=:member where id=:id", sqlFields, false, true);
		}

		/// <summary>
		/// Updates the event name, its settings and its courses in one transaction. Course 1 must
		/// already exist because it is only updated. Course 2 is added, updated or removed
		/// depending on the new and old course counts. As in AddEvent, a course count of 0 leaves
		/// success false and rolls everything back.
		/// </summary>
		public bool UpdateEvent(Options oldOptions, Options newOptions)
		{
			if (mEvent.InNotify())
				return true;

			BeginTransaction();

			bool success = false;

			// event
			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("name", newOptions.mName));
			fields.AddLast(new SQLParam("id", newOptions.mEventID));

			// Only the name changes; the season and seasonorder are handled by SetEventSeason.
			if (1 == DoNonQuery("update event set name=:name where id=:id", fields, false, true))
			{
				fields = new LinkedList<SQLParam>();
				fields.AddLast(new SQLParam("event", newOptions.mEventID));
				fields.AddLast(new SQLParam("cone", newOptions.mConePenalty));
				fields.AddLast(new SQLParam("gate", newOptions.mGatePenalty));
				fields.AddLast(new SQLParam("options", newOptions.GetOptions()));
				fields.AddLast(new SQLParam("split1", newOptions.mSplit1));
				fields.AddLast(new SQLParam("split1Name", newOptions.mSplit1Name));
				fields.AddLast(new SQLParam("split2", newOptions.mSplit2));
				fields.AddLast(new SQLParam("split2Name", newOptions.mSplit2Name));

				if (1 == DoNonQuery("update settings set cone=:cone, gate=:gate, options=:options,split1=:split1,split2=:split2,split1name=:split1name,split2name=:split2name where event=:event",
									fields, false, true))
				{
					// course
					if (newOptions.mCourseCount > 0
						&& UpdateCourse(newOptions.mCourse1ID, newOptions.mCourse1Name, newOptions.mRuns1, newOptions.mPractice1))
					{
						if (newOptions.mCourseCount > 1)
						{
							// A negative second-course id means the event had no second course
							// yet, so one is allocated and inserted.
							if (newOptions.mCourse2ID < 0)
							{
								newOptions.mCourse2ID = GetNextID("course", false);
								if (AddCourse(newOptions.mCourse2ID, newOptions.mCourse2Name, newOptions.mRuns2, newOptions.mEventID, newOptions.mPractice2))
									success = true;
							}
							else if (UpdateCourse(newOptions.mCourse2ID, newOptions.mCourse2Name, newOptions.mRuns2, newOptions.mPractice2))
								success = true;
						}
						else if (oldOptions.mCourseCount > 1)
						{
							fields = new LinkedList<SQLParam>();
							fields.AddLast(new SQLParam("course", newOptions.mCourse1ID));
							fields.AddLast(new SQLParam("event", newOptions.mEventID));
							// Dropping from two courses to one removes every other course of the
							// event. This only counts as success when exactly one row goes.
							// run_course_key restricts the delete, so a course that has runs makes
							// the whole update roll back. The removed course's id is dropped, so
							// a second course added later is inserted anew.
							if (1 == DoNonQuery("delete from course where event=:event and id!=:course",
												fields, false, true))
							{
								newOptions.mCourse2ID = -1;
								success = true;
							}
						}
						else
							success = true;
					}
				}
			}

			// Commits only when the event, the settings and every course step succeeded.
			EndTransaction(success);

			return success;
		}

		/// <summary>
		/// Sets the event's current run group, unlike the driver overload above, which moves a
		/// single driver. group must not be null.
		/// </summary>
		public bool SetRunGroup(int eventID, RunGroup group)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("group", group.GetID()));
			sqlFields.AddLast(new SQLParam("id", eventID));

			return 1 == DoNonQuery("update event set currentrungroup=:group where id=:id", sqlFields, false, true);
		}

		public bool SetCurrentCourse(int eventID, int currentCourse)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("course", currentCourse));
			sqlFields.AddLast(new SQLParam("id", eventID));

			return 1 == DoNonQuery("update event set currentcourse=:course where id=:id", sqlFields, false, true);
		}

		/// <summary>
		/// Stores the last time into the numeric(10,4) lasttime column.
		/// </summary>
		public bool SetLastTime(int eventID, double last)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> sqlFields = new LinkedList<SQLParam>();
			sqlFields.AddLast(new SQLParam("last", last));
			sqlFields.AddLast(new SQLParam("id", eventID));

			return 1 == DoNonQuery("update event set lasttime=:last where id=:id",
								   sqlFields, false, true);
		}

		/// <summary>
		/// Rewrites a season and replaces all of its points rows inside one transaction. The delete
		/// reuses the update's parameter list and may remove zero rows. Points rows are only
		/// inserted after both statements succeed.
		/// </summary>
		public bool UpdateSeason(Season season)
		{
			if (mEvent.InNotify())
				return true;

			BeginTransaction();

			bool success = false;

			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("id", season.GetID()));
			fields.AddLast(new SQLParam("name", season.GetName()));
			fields.AddLast(new SQLParam("useIndex", season.GetUseIndex()));
			fields.AddLast(new SQLParam("count", season.GetCount()));
			fields.AddLast(new SQLParam("events", season.GetEventCount()));
			fields.AddLast(new SQLParam("multiple", season.GetMultiple()));

			if (1 == DoNonQuery("update season set name=:name,useindex=:useIndex,count=:count,events=:events,multiple=:multiple where id=:id", fields, false, true) &&
			 0 <= DoNonQuery("delete from seasonpoints where season=:id", fields, false, true))
			{
				var points = season.GetPoints();
				int i;

				// Only positive points are stored, keyed by list position. For example, points
				// [10, 0, 6] become rows (pos 0, 10) and (pos 2, 6).
				for (i = 0; i < points.Count; i++)
				{
					if (points[i] > 0)
					{
						fields = new LinkedList<SQLParam>();
						fields.AddLast(new SQLParam("id", season.GetID()));
						fields.AddLast(new SQLParam("pos", i));
						fields.AddLast(new SQLParam("points", points[i]));
						if (1 != DoNonQuery("insert into seasonpoints (season,pos,points) values (:id, :pos, :points)", fields, false, true))
							break;
					}
				}

				// A failed insert breaks out early, leaving i below Count, so the whole change
				// rolls back.
				success = i == points.Count;
			}

			EndTransaction(success);

			return success;
		}

		/// <summary>
		/// seasonpoints and event.season both restrict deletion, so a season that still has points
		/// rows or events cannot be deleted and false is returned.
		/// </summary>
		public bool DeleteSeason(Season season)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("id", season.GetID()));

			return 1 == DoNonQuery("delete from season where id=:id", fields, false, true);
		}

		/// <summary>
		/// Positional insert following the season column order: id, name, useindex and count from
		/// version 2, events from version 3, multiple from version 5.
		/// </summary>
		public bool AddSeason(Season season)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("id", season.GetID()));
			fields.AddLast(new SQLParam("name", season.GetName()));
			fields.AddLast(new SQLParam("useIndex", season.GetUseIndex()));
			fields.AddLast(new SQLParam("count", season.GetCount()));
			fields.AddLast(new SQLParam("events", season.GetEventCount()));
			fields.AddLast(new SQLParam("multiple", season.GetMultiple()));

			return 1 == DoNonQuery("insert into season values (:id, :name, :useIndex, :count, :events, :multiple)", fields, false, true);
		}

		/// <summary>
		/// A season id of 0 detaches the event by writing a literal null and leaves seasonorder as
		/// it was. Any other id first writes the order, then the season.
		/// </summary>
		public bool SetEventSeason(int eventID, int seasonID, int order = 0)
		{
			if (mEvent.InNotify())
				return true;

			LinkedList<SQLParam> fields = new LinkedList<SQLParam>();
			fields.AddLast(new SQLParam("id", eventID));

			string season;

			if (0 != seasonID)
			{
				season = ":season";
				fields.AddLast(new SQLParam("season", seasonID));
				// The event's slot in the season, which the season's results and File->Open go by.
				fields.AddLast(new SQLParam("order", order));
				DoNonQuery("update event set seasonorder=:order where id=:id", fields, false, true);
			}
			else
				season = "null";

			// Only the literal null or the :season placeholder is ever concatenated here; the id
			// itself always goes through a parameter.
			return 1 == DoNonQuery("update event set season=" + season + " where id=:id", fields, false, true);
		}
	}
}
