using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;

namespace PrilaRel.Shared.Licensing;

/// <summary>Состояние файла лицензии/пробного периода.</summary>
internal enum LicenseState
{
    /// <summary>
    /// NotActivated is value 0, so it is the default of an unassigned LicenseState.
    /// </summary>
    NotActivated,
    Trial,
    TrialExpired,
    Licensed,
    Invalid
}

/// <summary>Тип лицензии продукта.</summary>
internal enum LicenseKind
{
    /// <summary>Полная лицензия.</summary>
    Full,

    /// <summary>Пробная лицензия.</summary>
    Trial
}

/// <summary>Контракт транспорта лицензий: запрос по пути api/v1/*.</summary>
internal interface ILicenseTransport
{
    Task<LicenseResponse> PostAsync(string path, object request);
}

/// <summary>Пути и настройки лицензионного API.</summary>
internal static class LicenseApi
{
    /// <summary>
    /// Both paths are relative and are passed unchanged to ILicenseTransport.PostAsync.
    /// </summary>
    public const string ActivatePath = "api/v1/activate";
    public const string TrialPath = "api/v1/trial";

    /// <summary>Срок пробного периода, дней.</summary>
    public const int TrialDays = 3;
}
