using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Npgsql;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// A fresh database on the local PostgreSQL for each test class, and the settings a run here needs.
/// </summary>
static class Database
{
    public const string kKey = "HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex";

    static string Server(string database)
    {
        string password = Environment.GetEnvironmentVariable("PGPASSWORD") ?? "postgres";
        return "Server=127.0.0.1;User Id=postgres;Password=" + password + ";Database=" + database + ";";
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
        "insert into run (id, driver, course, rawtime, cones, gates, dnf, rungroup) values (1, 1, 1, 45.123, 1, 0, false, 1);";

    public static void Execute(string connect, string sql)
    {
        using (var conn = new NpgsqlConnection(connect))
        {
            conn.Open();
            new NpgsqlCommand(sql, conn).ExecuteNonQuery();
        }
    }

    /// <summary>
    /// Answers one discovery request on this machine as a timing station does, with the event
    /// and course ids 1; returns the request.
    /// </summary>
    public static Task<string> Station(string connect, Func<string, string> decrypt, Func<string, string> encrypt)
    {
        UdpClient station = new UdpClient(new IPEndPoint(IPAddress.Loopback, 51413));
        return Task.Run(() =>
        {
            IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
            string request = decrypt(Encoding.ASCII.GetString(station.Receive(ref client)));
            byte[] reply = Encoding.UTF8.GetBytes(encrypt("Connect~" + connect + "~1~1"));
            station.Send(reply, reply.Length, client);
            station.Close();
            return request;
        });
    }

    /// <summary>
    /// Waits up to five seconds for a notice to be applied.
    /// </summary>
    public static bool WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 50 && !done(); i++)
        {
            System.Threading.Thread.Sleep(100);
        }
        return done();
    }
}
