/*
 * Wraps an activation request in a text block that can be copied by hand. Create writes key=value
 * lines under a header, Base64-encodes them and frames the result with BEGIN/END markers. Parse
 * finds the markers anywhere in the text, decodes the payload and reads the fields back. It
 * returns null for empty text, missing or misordered markers, invalid Base64 or a wrong header.
 */
using System; using System.Collections.Generic; using System.Text;
namespace PrilaRel.Shared.Licensing;
internal static class OfflineRequest
{
    const string Begin = "-----BEGIN PRILAREL ACTIVATION REQUEST-----", End = "-----END PRILAREL ACTIVATION REQUEST-----", Header = "PRILAREL-REQUEST 1";

    public static string Create(ActivationRequest r)
    {
        var body = $"{Header}\nproduct={r.Product}\nkey={r.Key}\nmachine={r.Machine}\nversion={r.ClientVersion}\n";
        var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(body));
        var sb = new StringBuilder(Begin).Append('\n');
        // Breaks the Base64 into 64-character lines; e.g. 150 characters give lines of 64, 64 and
        // 22.
        for (int i = 0; i < b64.Length; i += 64) sb.Append(b64, i, Math.Min(64, b64.Length - i)).Append('\n');
        return sb.Append(End).Append('\n').ToString();
    }

    public static ActivationRequest Parse(string text)
    {
        if (string.IsNullOrEmpty(text)) return null;
        var a = text.IndexOf(Begin, StringComparison.Ordinal); var b = text.IndexOf(End, StringComparison.Ordinal);
        if (a < 0 || b < a) return null;
        // Line breaks and whitespace around the payload are removed, so wrapped or CRLF-pasted
        // blocks still decode.
        var payload = text.Substring(a + Begin.Length, b - a - Begin.Length).Replace("\r", "").Replace("\n", "").Trim();
        string body;
        try { body = Encoding.UTF8.GetString(Convert.FromBase64String(payload)); } catch (FormatException) { return null; }
        var lines = body.Split('\n');
        if (lines.Length < 2 || lines[0] != Header) return null;
        var kv = new Dictionary<string, string>();
        // Splits at the first '=' so values may contain '='; lines with no key are skipped, a
        // repeated key keeps its last value, and missing keys leave their fields null.
        for (int i = 1; i < lines.Length; i++) { int e = lines[i].IndexOf('='); if (e > 0) kv[lines[i].Substring(0, e)] = lines[i].Substring(e + 1); }
        kv.TryGetValue("product", out var prod); kv.TryGetValue("key", out var key); kv.TryGetValue("machine", out var mac); kv.TryGetValue("version", out var ver);
        return new ActivationRequest { Product = prod, Key = key, Machine = mac, ClientVersion = ver };
    }
}
