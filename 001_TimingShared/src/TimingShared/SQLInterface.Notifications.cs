/*
 * Turns PostgreSQL notifications raised by other sessions into calls on the event object mEvent.
 * The handler drops notices from its own backend, then lets mEvent.Notify() decide whether to go
 * on. It parses the JSON payload into a table name, an action and a data object, and reads the
 * data fields through the GetJson helpers, each given a fallback value. It then passes them to the
 * matching mEvent Notify method, filtering course and run group rows by the current event id, and
 * finally writes the notice to the console.
 */
using System;
using System.Linq;
using Npgsql;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TimingShared
{
    public partial class SQLInterface
    {
        // handle a notification from the SQL server
        private void OnNotification(object sender, NpgsqlNotificationEventArgs e)
        {
            // A notice whose sending backend PID equals mPID is skipped entirely, neither
            // dispatched nor logged.
            if (e.PID != mPID)
            {
                // When Notify() returns false the notice is dropped before parsing, and nothing is
                // written to the console.
                if (mEvent.Notify())
                {
                    // The payload is read dynamically, so a missing member yields no compile-time
                    // error; each field below is read by name at run time.
                    dynamic din = JsonConvert.DeserializeObject(e.Payload);

                    string tab = GetJsonString(din.table);
                    // The action string is not interpreted here; it is handed unchanged to
                    // whichever Notify method the table selects.
                    string ac = GetJsonString(din.action);
                    dynamic dat = din.data;

                    // A table name matching no case is ignored, but the notice is still logged.
                    switch(tab)
                    {
                      case "event":
                        {
                            string name = GetJsonString(dat.name);
                            int id = GetJsonInt(dat.id, 0);
                            int currentRunGroup = GetJsonInt(dat.currentrungroup, -1);
                            int currentCourse = GetJsonInt(dat.currentcourse, -1);
                            double last = GetJsonDouble(dat.lasttime, 0.0);

                            mEvent.NotifyEvent(ac,name,id,currentRunGroup,currentCourse,last);
                        }
                        break;
                       case "settings":
                        {
                            Options o = new Options();
                            // Indexer syntax is used for "event" because event is a C# keyword and
                            // cannot be written as a plain member name.
                            o.mEventID = GetJsonInt(dat["event"], -1);
                            o.mConePenalty = GetJsonInt(dat.cone, -1);
                            o.mGatePenalty = GetJsonInt(dat.gate, -1);
                            // Options arrive as one integer, and SetOptions is left to unpack it
                            // into the individual settings.
                            o.SetOptions(GetJsonInt(dat.options, 0));
                            o.mSplit1 = GetJsonBool(dat.split1, false);
                            o.mSplit2 = GetJsonBool(dat.split2, false);
                            o.mSplit1Name = GetJsonString(dat.split1name);
                            o.mSplit2Name = GetJsonString(dat.split2name);

                            mEvent.NotifySettings(ac, o);
                        }
                        break;
                      case "run":
                        {
                            int id = GetJsonInt(dat.id, 0);
                            int driv = GetJsonInt(dat.driver, 0);
                            int cour = GetJsonInt(dat.course, 0);
                            int rund = GetJsonInt(dat.rungroup, 0);
                            double time = GetJsonDouble(dat.rawtime, 0.0);
                            double split1 = GetJsonDouble(dat.split1, 0.0);
                            double split2 = GetJsonDouble(dat.split2, 0.0);
                            int cones = GetJsonInt(dat.cones, 0);
                            int gates = GetJsonInt(dat.gates, 0);
                            bool dnf = GetJsonBool(dat.dnf, false);
                            // Unlike the other fields, created is cast straight from the JSON
                            // value rather than read through a GetJson helper, so no fallback
                            // value applies to it.
                            DateTime cre = (DateTime)(dat.created);

                            // The argument order differs from the read order: run group comes
                            // before created, and course and both splits come last.
                            mEvent.NotifyRun(ac, id, driv, rund, cre, time, cones, gates, dnf, cour, split1, split2);
                        }
                        break;

                      case "driver":
                         {
                            DriverInfo d = new DriverInfo();
                            d.mCar = GetJsonString(dat.car);
                            d.mFirstName = GetJsonString(dat.firstname);
                            d.mLastName = GetJsonString(dat.lastname);
                            d.mStreet = GetJsonString(dat.street);
                            d.mStreet2 = GetJsonString(dat.street2);
                            d.mZip = GetJsonString(dat.zip);
                            d.mState = GetJsonString(dat.state);
                            d.mCity = GetJsonString(dat.city);
                            d.mPhone = GetJsonString(dat.phone);
                            d.mEMail = GetJsonString(dat.email);
                            d.mNovice = GetJsonBool(dat.novice, false);
                            d.mMember = GetJsonString(dat.member);

                            // Position data for the driver is kept apart from the DriverInfo
                            // personal details and passed as separate arguments.
                            int id = GetJsonInt(dat.id, 0);
                            int indexclass = GetJsonInt(dat.indexclass, -1);
                            int codriver = GetJsonInt(dat.codriver, 0);
                            string number = GetJsonString(dat.number);
                            int rund = GetJsonInt(dat.rungroup, 0);

                            int command = GetJsonInt(dat.command, 0);
                            int eventstate = GetJsonInt(dat.eventstate, 0);
                            int cind = GetJsonInt(dat.commandindex, 0);
                            // carclass is cast directly like created above, so it too has no
                            // fallback value.
                            int cclass = (int)(dat.carclass);

                            mEvent.NotifyDriver(ac, id, cclass, indexclass, number, rund, eventstate, command, cind, codriver, d);
                         }
                        break;
                        case "carclass":
                        {
                            int id = GetJsonInt(dat.id, 0);
                            string name = GetJsonString(dat.name);
                            // The class index is read as a double, whereas the run group index
                            // below is an int.
                            double index = GetJsonDouble(dat.index, 0);
                            string description = GetJsonString(dat.description);
                            string category = GetJsonString(dat.category);
                            int rund = GetJsonInt(dat.rungroup, 0);
                            bool nov = GetJsonBool(dat.novice, false);

                            mEvent.NotifyCarClass(ac, id, name, index, description,category, rund, nov);
                        }
                        break;
                       case "course":
                        // Course and run group rows of other events are not this event's.
                        if (GetJsonInt(dat["event"], -1) == mEvent.mOptions.mEventID)
                        {
                            int id = GetJsonInt(dat.id, 0);
                            string name = GetJsonString(dat.name);
                            int runs = GetJsonInt(dat.runs, 0);
                            bool prac = GetJsonBool(dat.practice, false);

                            mEvent.NotifyCourse(ac, id, name, runs, prac);
                        }
                        break;
                       case "rungroups":
                        // This is the same event filter as for courses. With the -1 fallback, a
                        // row lacking an event field is dropped unless mEventID is itself -1.
                        if (GetJsonInt(dat["event"], -1) == mEvent.mOptions.mEventID)
                        {
                            int id = GetJsonInt(dat.id, 0);
                            string name = GetJsonString(dat.name);
                            int index = GetJsonInt(dat.index, -1);

                            mEvent.NotifyRunGroups(ac, id, name, index);
                        }
                        break;
                    }

                    // Logging follows the switch, so an exception thrown while reading or
                    // dispatching fields means this line is never reached.
                    Console.WriteLine(e);
                }
            }
        }

    }
}
