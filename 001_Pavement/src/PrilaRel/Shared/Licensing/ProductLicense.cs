/*
 * Keeps a license file for one product on this computer and turns it into a LicenseState. Trial
 * and activation send an ActivationRequest through an ILicenseTransport, HTTP by default. Only a
 * granted response writes the file. State re-reads and checks the file on every access, so a
 * change to the file shows at the next read.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace PrilaRel.Shared.Licensing;

/// <summary>Запрос активации или пробного периода.</summary>
internal sealed class ActivationRequest
{
    public string? Product { get; set; }
    public string? Key { get; set; }
    public string? Machine { get; set; }
    public string? ClientVersion { get; set; }
}

/// <summary>Ответ сервера лицензий.</summary>
internal sealed class LicenseResponse
{
    /// <summary>
    /// Stays false unless the server's JSON sets it, so responses the transport builds itself are
    /// refusals.
    /// </summary>
    public bool Granted { get; set; }
    public string? Message { get; set; }
}

/// <summary>
/// Лицензия продукта на этом компьютере: файл в папке данных пользователя, который пишется только
/// по ответу сервера, выдавшего пробный период или лицензию.
/// </summary>
internal sealed class ProductLicense
{
    private readonly ILicenseTransport _transport;
    private readonly string _file;

    public ProductLicense(string product, string version, string usageHint, ILicenseTransport? transport = null, string? folder = null)
    {
        Product = product;
        Version = version;
        UsageHint = usageHint;
        _transport = transport ?? new HttpLicenseTransport(HttpLicenseTransport.ConfiguredServer);
        // By default the file lives in the user's roaming AppData under "PrilaRel", one file per
        // product, as "<AppData>\PrilaRel\<product>.lic".
        _file = Path.Combine(folder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrilaRel"), product + ".lic");
    }

    public string Product { get; }
    public string Version { get; }
    /// <summary>Где действует лицензия — для текста панели.</summary>
    public string UsageHint { get; }

    /// <summary>Хэш имени компьютера и пользователя: лицензия привязана к рабочему месту.</summary>
    public static string Machine { get; } = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
        Environment.MachineName + "|" + Environment.UserName)))[..32];

    private sealed class LicenseFile
    {
        public string? Product { get; set; }
        public string? Machine { get; set; }
        public LicenseKind Kind { get; set; }
        public DateTime? ExpiresUtc { get; set; }
    }

    public LicenseState State
    {
        get
        {
            // A missing file means NotActivated; an unreadable or non-JSON file means Invalid. A
            // file for another product, or with a different Machine hash (another computer or user
            // name), is also Invalid. Kind Full means Licensed whatever ExpiresUtc holds.
            if (!File.Exists(_file)) return LicenseState.NotActivated;
            LicenseFile? f;
            try { f = JsonSerializer.Deserialize<LicenseFile>(File.ReadAllText(_file)); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { return LicenseState.Invalid; }
            if (f == null || f.Product != Product || f.Machine != Machine) return LicenseState.Invalid;
            if (f.Kind == LicenseKind.Full) return LicenseState.Licensed;
            // A null ExpiresUtc compares false, so a trial file without a date counts as expired.
            return f.ExpiresUtc > DateTime.UtcNow ? LicenseState.Trial : LicenseState.TrialExpired;
        }
    }

    /// <summary>Пробный период идёт или есть полная лицензия.</summary>
    public bool CanUse => State is LicenseState.Trial or LicenseState.Licensed;

    /// <summary>
    /// Also builds the offline request; a trial request carries a null key.
    /// </summary>
    public ActivationRequest Request(string? key) => new() { Product = Product, Key = key, Machine = Machine, ClientVersion = Version };

    /// <summary>Пробный период на LicenseApi.TrialDays дней — если сервер его выдал.</summary>
    public Task<LicenseResponse> StartTrialAsync() => Post(LicenseApi.TrialPath, null, LicenseKind.Trial);

    /// <summary>Активация ключом — если сервер его принял.</summary>
    public Task<LicenseResponse> ActivateAsync(string key) => Post(LicenseApi.ActivatePath, key, LicenseKind.Full);

    private async Task<LicenseResponse> Post(string path, string? key, LicenseKind kind)
    {
        var r = await _transport.PostAsync(path, Request(key)).ConfigureAwait(false);
        // A refused or failed request leaves any existing file as it was, so a lost connection
        // does not remove a license already granted.
        if (r.Granted)
        {
            // Creates the folder, which may not exist on first use.
            Directory.CreateDirectory(Path.GetDirectoryName(_file)!);
            // A trial expires TrialDays after the grant, counted in UTC from now; a full license
            // stores no date.
            File.WriteAllText(_file, JsonSerializer.Serialize(new LicenseFile
            {
                Product = Product, Machine = Machine, Kind = kind,
                ExpiresUtc = kind == LicenseKind.Trial ? DateTime.UtcNow.AddDays(LicenseApi.TrialDays) : null,
            }));
        }
        return r;
    }
}
