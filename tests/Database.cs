using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Npgsql;

/// <summary>
/// A fresh database on the local PostgreSQL for each test class, and the settings a run here needs.
/// </summary>
static class Database
{
    public const string kKey = "HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex";

    public static readonly string kPassword = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres";

    /// <summary>
    /// The connect string of a database as the postgres user.
    /// </summary>
    public static string Server(string database)
    {
        return "Server=127.0.0.1;User Id=postgres;Password=" + kPassword + ";Database=" + database + ";";
    }

    /// <summary>
    /// Drops and creates an empty database and returns its connect string.
    /// </summary>
    public static string Create(string name)
    {
        Registry.SetValue(kKey, "discovery", "127.0.0.1");
        Registry.SetValue(kKey, "site", "");
        NpgsqlConnection.ClearAllPools();
        Execute(Server("postgres"), "drop database if exists " + name + " with (force)");
        Execute(Server("postgres"), "create database " + name);
        return Server(name);
    }

    /// <summary>
    /// One event on Timing's schema: course "Course A" with run group "Heat 1", class STR, driver
    /// 42 and one run of 45.123 s with a cone.
    /// </summary>
    public const string kSampleEvent =
        "insert into event (id, name) values (1, 'Test Event');" +
        "insert into settings (id, event, cone, gate, options) values (1, 1, 2, 10, 1);" +
        "insert into course (id, name, event, runs, practice) values (1, 'Course A', 1, 4, false);" +
        "insert into rungroups (id, event, name, \"index\") values (1, 1, 'Heat 1', 0);" +
        "update event set currentrungroup = 1, currentcourse = 1 where id = 1;" +
        "insert into carclass (id, event, name, \"index\", description, rungroup, novice) values (1, 1, 'STR', 1.0, 'Street', 1, false);" +
        "insert into driver (id, carclass, rungroup, number, firstname, lastname) values (1, 1, 1, '42', 'Ann', 'Driver');" +
        "insert into run (id, driver, course, rawtime, cones, gates, dnf, rungroup) values (1, 1, 1, 45.123, 1, 0, false, 1);" +
        "insert into sequence (name, value) select unnest(array['event', 'settings', 'course', 'rungroups', 'carclass', 'driver', 'run']), 2;";

    public static void Execute(string connect, string sql)
    {
        using (var conn = new NpgsqlConnection(connect))
        {
            conn.Open();
            new NpgsqlCommand(sql, conn).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Starts a stand-in from stubs/ on a port of this machine.
    /// </summary>
    public static Process Stub(string script, int port)
    {
        string path = Path.Combine(Path.GetDirectoryName(typeof(Database).Assembly.Location), "../../../../../stubs", script);
        Process stub = Process.Start(new ProcessStartInfo("python3", Path.GetFullPath(path) + " " + port) { UseShellExecute = false });
        Thread.Sleep(1000);
        return stub;
    }

    /// <summary>
    /// Waits up to five seconds for a notice to be applied, running what the notice posted to
    /// the window as its message loop would.
    /// </summary>
    public static bool WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 50 && !done(); i++)
        {
            Thread.Sleep(100);
            System.Windows.Forms.Application.DoEvents();
        }
        return done();
    }
}
