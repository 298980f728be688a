using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Win32;
using Npgsql;
using System.Text;
using System.Threading.Tasks;
using Xunit;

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
    /// Drops and creates the database, lays the schema and returns its connect string.
    /// </summary>
    public static string Create(string name)
    {
        Registry.SetValue(kKey, "discovery", "127.0.0.1");
        Registry.SetValue(kKey, "site", "");
        NpgsqlConnection.ClearAllPools();
        Execute(Server("postgres"), "drop database if exists " + name + " with (force)");
        Execute(Server("postgres"), "create database " + name);
        string connect = Server(name);
        Execute(connect, File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Database).Assembly.Location), "schema.sql")));
        return connect;
    }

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

/// <summary>
/// Ends the notice threads after the tests, as closing a program does.
/// </summary>
public class NoticeThreads : IDisposable
{
    public void Dispose()
    {
        typeof(TimingShared.SQLInterface).GetField("mRunning", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }
}

[CollectionDefinition("Database")]
public class DatabaseCollection : ICollectionFixture<NoticeThreads>
{
}
