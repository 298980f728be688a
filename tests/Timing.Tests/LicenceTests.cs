using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Timing;
using TimingShared;
using Xunit;

public class LicenceTests
{
    [Fact]
    public void RefusesWithoutAKeyAndTheServerRefusesRegistering()
    {
        string script = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(LicenceTests).Assembly.Location),
            "../../../../../stubs/licence_server.py"));
        using (Process server = Process.Start(new ProcessStartInfo("python3", script + " 18731") { UseShellExecute = false }))
        {
            try
            {
                Registry.SetValue(Database.kKey, "licenceServer", "http://127.0.0.1:18731/");
                Registry.SetValue(Database.kKey, "key", new byte[32], RegistryValueKind.Binary);
                Validate validate = new Validate(null);
                Assert.False(validate.IsValid(true));
                Assert.False(validate.HasPermission(1));

                dynamic reply = null;
                for (int i = 0; i < 50 && null == reply; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    reply = Validate.Transact("{\"Request\": \"Register\", \"Code\":\"c\", \"Machine\":\"m\", \"Organization\": \"o\"}",
                        (string)Registry.GetValue(Database.kKey, "id", ""), true);
                }
                Assert.Equal("Error", (string)reply.Result);
                Assert.False(validate.IsValid(true));
            }
            finally
            {
                server.Kill();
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

        Event ev = Station.Event(window);
        Assert.Equal("Heat 1", ev.GetRunGroup().GetName());
        Assert.Single(ev.GetCourses());
    }
}
