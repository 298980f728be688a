/*
 * Checks the licence gate against a stub licence server started as a separate process on port
 * 18731, with the registry pointed at it: without a key, validation and permissions are refused,
 * even after a registration attempt the server rejects. Also checks that a new window still opens
 * its test event.
 */
using System.Diagnostics;
using Microsoft.Win32;
using Timing;
using TimingShared;
using Xunit;

public class LicenceTests
{
    [Fact]
    public void RefusesWithoutAKeyAndTheServerRefusesRegistering()
    {
        using (Process server = Database.Stub("licence_server.py", 18731))
        {
            try
            {
                // The URL's port must match the one the stub was started on.
                Registry.SetValue(Database.kKey, "licenceServer", "http://127.0.0.1:18731/");
                Validate validate = new Validate(null);
                Assert.False(validate.IsValid(true));
                Assert.False(validate.HasPermission(1));

                // Sends the stored registry id, or an empty string when none is stored.
                dynamic reply = Validate.Transact("{\"Request\": \"Register\", \"Code\":\"c\", \"Machine\":\"m\", \"Organization\": \"o\"}",
                    (string)Registry.GetValue(Database.kKey, "id", ""), true);
                Assert.Equal("Error", (string)reply.Result);
                Assert.False(validate.IsValid(true));
            }
            finally
            {
                // Killing a process that has already exited throws, so check first.
                if (!server.HasExited)
                {
                    server.Kill();
                }
            }
        }
    }

    [Fact]
    public void AnUnlicensedStartOpensTheTestEvent()
    {
        EventWindow window = new EventWindow();
        Options options = new Options(0);
        options.mName = "Test";
        window.SetEvent(options);

        // Reads the window's private mEvent field through reflection.
        Event ev = Station.Event(window);
        Assert.Equal("Heat 1", ev.GetRunGroup().GetName());
        Assert.Single(ev.GetCourses());
    }
}
