/*
 * Posts a license request as JSON to the server named by an environment setting and hands back a
 * LicenseResponse. A missing server, an error status, and the caught network, timeout and parsing
 * failures all become a refusal that carries a message, instead of an exception.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace PrilaRel.Shared.Licensing;

/// <summary>
/// Транспорт лицензий по HTTP (JSON). The server's base address is the setting
/// PRILAREL_LICENSE_SERVER (an environment variable); with none, every request is refused
/// without being sent.
/// </summary>
internal sealed class HttpLicenseTransport : ILicenseTransport
{
    public const string ServerSetting = "PRILAREL_LICENSE_SERVER";
    public static string? ConfiguredServer => Environment.GetEnvironmentVariable(ServerSetting);

    /// <summary>
    /// One client is shared by every instance; a reply slower than 20 s surfaces as the
    /// TaskCanceledException caught below.
    /// </summary>
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(20) };
    private readonly Uri? _base;

    public HttpLicenseTransport(string? baseAddress)
    {
        // Trailing slashes are cut and exactly one is added, so a relative path resolves under the
        // last segment instead of replacing it: base "…/api" with path "trial" gives
        // "…/api/trial". A blank address leaves _base null.
        if (!string.IsNullOrWhiteSpace(baseAddress)) _base = new Uri(baseAddress.TrimEnd('/') + "/");
    }

    public async Task<LicenseResponse> PostAsync(string path, object request)
    {
        if (_base == null) return new LicenseResponse { Message = "Сервер лицензий не задан (настройка " + ServerSetting + ")." };
        try
        {
            using var resp = await Client.PostAsync(new Uri(_base, path), JsonContent.Create(request, request.GetType())).ConfigureAwait(false);
            var r = await resp.Content.ReadFromJsonAsync<LicenseResponse>().ConfigureAwait(false);
            // A response is granted only with a 2xx status and a parsed body; otherwise a new
            // response, whose Granted stays false, carries the server's message or the status
            // code.
            return r is { } ok && resp.IsSuccessStatusCode ? ok
                : new LicenseResponse { Message = r?.Message ?? $"Сервер лицензий ответил {(int)resp.StatusCode}." };
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException or NotSupportedException)
        {
            return new LicenseResponse { Message = "Сервер лицензий недоступен: " + e.Message };
        }
    }
}
