// Stand-in for the PrilaRel licence server (not the real one): a loopback HTTP server that answers
// every POST to api/v1/* with a refusal. It never grants a trial or a licence.
// Run: dotnet run --project stubs/LicenseServer -- 5087, then PRILAREL_LICENSE_SERVER=http://127.0.0.1:5087/
using System.Net;
using System.Text;

namespace LicenseServer;

public static class RefusingLicenseServer
{
    /// <summary>Starts listening on a loopback prefix such as http://127.0.0.1:5087/.</summary>
    public static HttpListener Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                try { c = await listener.GetContextAsync(); } catch (Exception) { return; }
                Answer(c);
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext c)
    {
        bool api = c.Request.HttpMethod == "POST" && c.Request.Url!.AbsolutePath.StartsWith("/api/v1/", StringComparison.Ordinal);
        c.Response.StatusCode = api ? 403 : 404;
        c.Response.ContentType = "application/json; charset=utf-8";
        var body = Encoding.UTF8.GetBytes(api
            ? "{\"granted\":false,\"message\":\"Сервер-заглушка: в лицензии отказано\"}"
            : "{\"granted\":false,\"message\":\"Нет такого адреса\"}");
        c.Response.OutputStream.Write(body);
        c.Response.Close();
    }

    public static void Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 5087;
        using var l = Start($"http://127.0.0.1:{port}/");
        Console.WriteLine($"Licence server stand-in on http://127.0.0.1:{port}/ — refuses every request. Enter to stop.");
        Console.ReadLine();
    }
}
