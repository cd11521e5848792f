using System.Net;
using System.Net.Sockets;
using System.Text;
using LicenseServer;
using PrilaRel.Shared.Licensing;
using Xunit;

namespace Pavement.Tests;

public class LicensingTests
{
    /// <summary>
    /// Binding port 0 makes the OS pick a free port. The port is read and released so that
    /// HttpListener can take it.
    /// </summary>
    static string FreePrefix()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return $"http://127.0.0.1:{port}/";
    }

    [Fact]
    public async Task TrialAndActivationAreRefusedByTheServerAndWriteNoLicence()
    {
        var prefix = FreePrefix();
        using var server = RefusingLicenseServer.Start(prefix);
        // A fresh GUID name (32 hex digits with no dashes) gives a folder that cannot exist yet,
        // so the final assertion shows that nothing was written.
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var license = new ProductLicense("pavement", "1.0.0", "тест", new HttpLicenseTransport(prefix), folder);

        var trial = await license.StartTrialAsync();
        var key = await license.ActivateAsync("AAAA-BBBB-CCCC-DDDD");

        Assert.False(trial.Granted);
        Assert.False(key.Granted);
        Assert.Contains("отказано", key.Message);
        Assert.False(license.CanUse);
        Assert.Equal(LicenseState.NotActivated, license.State);
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public async Task WithNoServerSetTheTransportRefusesWithoutSending()
    {
        // With a null server address, the transport must answer with a refusal whose message names
        // the setting to configure.
        var r = await new HttpLicenseTransport(null).PostAsync(LicenseApi.TrialPath, new ActivationRequest());
        Assert.False(r.Granted);
        Assert.Contains(HttpLicenseTransport.ServerSetting, r.Message);
    }

    [Fact]
    public void OfflineRequestRoundTripsAndRejectsAlteredText()
    {
        var req = new ActivationRequest { Product = "pavement", Key = "K-1=2", Machine = "ABC", ClientVersion = "1.2.3" };
        var text = OfflineRequest.Create(req);
        var back = OfflineRequest.Parse(text);
        Assert.Equal((req.Product, req.Key, req.Machine, req.ClientVersion), (back.Product, back.Key, back.Machine, back.ClientVersion));

        var lines = text.Split('\n');
        // The text is a BEGIN line, a base64 body and an END line; inserting '!' into the body
        // must make Parse return null.
        lines[1] = lines[1].Insert(5, "!");
        Assert.Null(OfflineRequest.Parse(string.Join("\n", lines)));

        // A correctly framed body whose first line reads version 2 must still be rejected.
        var wrongHeader = Convert.ToBase64String(Encoding.UTF8.GetBytes("PRILAREL-REQUEST 2\nproduct=pavement\n"));
        Assert.Null(OfflineRequest.Parse("-----BEGIN PRILAREL ACTIVATION REQUEST-----\n" + wrongHeader + "\n-----END PRILAREL ACTIVATION REQUEST-----\n"));
    }
}
