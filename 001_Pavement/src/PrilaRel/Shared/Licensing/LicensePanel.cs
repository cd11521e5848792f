/*
 * Builds in code a license strip for a product window. It shows the license state and offers a
 * trial, activation by key and an offline request. Trial and activation go through ProductLicense
 * and disable the panel while the server is asked. They report the outcome through the status
 * callback and then re-read the state. LicenseOk mirrors ProductLicense.CanUse and raises
 * PropertyChanged only when it flips, so a host can react to the license becoming usable or
 * unusable.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PrilaRel.Shared.Licensing;

/// <summary>
/// Панель лицензии в окне продукта: состояние, пояснение, ключ и кнопки «Пробный период»,
/// «Активировать», «Запрос для офлайн-активации». Сообщения идут в строку состояния окна.
/// </summary>
internal sealed class LicensePanel : UserControl, INotifyPropertyChanged
{
    private readonly ProductLicense _license;
    private readonly Action<string> _status;
    private readonly TextBlock _state = new() { FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
    private readonly TextBox _key = new() { Width = 220, Margin = new Thickness(8, 0, 4, 0), VerticalContentAlignment = VerticalAlignment.Center };
    private readonly StackPanel _actions = new() { Orientation = Orientation.Horizontal };
    private bool _ok;

    /// <summary>
    /// The note is shown wrapped under the controls. The Refresh at the end fills the state text
    /// and LicenseOk before any handler can be attached, so the initial state raises no event
    /// anyone sees.
    /// </summary>
    public LicensePanel(ProductLicense license, string title, Action<string> status, string note)
    {
        _license = license;
        _status = status;
        var trial = new Button { Content = "Пробный период", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(8, 0, 0, 0) };
        var activate = new Button { Content = "Активировать", Padding = new Thickness(8, 2, 8, 2) };
        var offline = new Button { Content = "Запрос для офлайн-активации", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(4, 0, 0, 0) };
        trial.Click += async (_, _) => await Run(_license.StartTrialAsync(), "Пробный период начат.");
        activate.Click += async (_, _) =>
        {
            // An empty or blank key is refused here and never reaches the server.
            if (string.IsNullOrWhiteSpace(_key.Text)) { _status("Введите ключ лицензии."); return; }
            await Run(_license.ActivateAsync(_key.Text.Trim()), "Лицензия активирована.");
        };
        offline.Click += (_, _) =>
        {
            // A blank key yields a request with a null key; the request text only goes to the
            // clipboard, and nothing is sent to the server.
            Clipboard.SetText(OfflineRequest.Create(_license.Request(string.IsNullOrWhiteSpace(_key.Text) ? null : _key.Text.Trim())));
            _status("Запрос активации скопирован в буфер обмена — отправьте его продавцу.");
        };
        _actions.Children.Add(trial);
        _actions.Children.Add(new TextBlock { Text = "Ключ:", Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
        _actions.Children.Add(_key);
        _actions.Children.Add(activate);
        _actions.Children.Add(offline);
        var top = new StackPanel { Orientation = Orientation.Horizontal };
        top.Children.Add(new TextBlock { Text = title + ": ", VerticalAlignment = VerticalAlignment.Center });
        top.Children.Add(_state);
        top.Children.Add(_actions);
        var root = new StackPanel { Margin = new Thickness(6) };
        root.Children.Add(top);
        root.Children.Add(new TextBlock { Text = note, TextWrapping = TextWrapping.Wrap, Opacity = 0.75, Margin = new Thickness(0, 4, 0, 0) });
        Content = root;
        Refresh();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Лицензия позволяет сохранение, загрузку и отчёт (ProductLicense.CanUse).</summary>
    public bool LicenseOk
    {
        get => _ok;
        // The event is raised only on a real change, so repeated Refresh calls with the same
        // answer stay silent.
        private set { if (_ok == value) return; _ok = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LicenseOk))); }
    }

    private async Task Run(Task<LicenseResponse> request, string granted)
    {
        // Disabling the whole control blocks repeated clicks while the request runs. The finally
        // re-enables it and refreshes even if the awaited task throws, so the state text and
        // LicenseOk follow whatever the file now says.
        IsEnabled = false;
        try
        {
            var r = await request;
            _status(r.Granted ? granted : "Отказ сервера лицензий: " + (r.Message ?? "без пояснения") + ".");
        }
        finally { IsEnabled = true; Refresh(); }
    }

    private void Refresh()
    {
        var state = _license.State;
        _state.Text = state switch
        {
            LicenseState.Trial => "пробный период",
            LicenseState.TrialExpired => "пробный период закончился",
            LicenseState.Licensed => "лицензия активирована",
            LicenseState.Invalid => "файл лицензии недействителен",
            _ => "не активирована",
        } + " (" + _license.UsageHint + ")";
        // Once licensed, the trial, key and activation controls are hidden; every other state,
        // including Invalid and TrialExpired, shows them.
        _actions.Visibility = state == LicenseState.Licensed ? Visibility.Collapsed : Visibility.Visible;
        LicenseOk = _license.CanUse;
    }
}
