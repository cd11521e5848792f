using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Pavement.Acad.UI;

/// <summary>
///  Окно «Нежёсткая дорожная одежда» (команда DO). Закрытие прячет окно после подтверждения
///  и сброса данных.
/// </summary>
public partial class PavementWindow : Window
{
    static PavementWindow()
    {
        _ = System.IO.Packaging.PackUriHelper.UriSchemePack;
    }

    internal PavementWindow(PavementViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        // Enter commits the text to the source right away. handledEventsToo lets this run even
        // after a child has handled the key. Multi-line boxes are skipped so Enter still inserts a
        // line break there.
        AddHandler(KeyDownEvent, new KeyEventHandler((s, e) =>
        {
            if (e.Key == Key.Enter && e.OriginalSource is TextBox tb && !tb.AcceptsReturn)
                tb.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
        }), handledEventsToo: true);
        // A field left blank shows the source value again rather than staying empty. The call is
        // deferred to Background so it runs after the binding has tried to write the empty text.
        AddHandler(LostFocusEvent, new RoutedEventHandler((s, e) =>
        {
            if (e.OriginalSource is TextBox tb && string.IsNullOrWhiteSpace(tb.Text)
                && tb.GetBindingExpression(TextBox.TextProperty) is { } be)
                Dispatcher.BeginInvoke(new Action(be.UpdateTarget), DispatcherPriority.Background);
        }), handledEventsToo: true);
    }

    internal PavementViewModel ViewModel => (PavementViewModel)DataContext;

    void Combo_Loaded(object sender, RoutedEventArgs e)
    {
        var cb = (ComboBox)sender;
        // при смене списка SelectedValue требует явного UpdateTarget. The static descriptor would
        // hold the combo for the session, so this handler is attached on every Loaded and
        // removed on Unloaded.
        ItemsSourceDescriptor.AddValueChanged(cb, ItemsSource_Changed);
        // The Tag marks that the other handlers are already attached, so a repeated Loaded only
        // resyncs and never adds duplicate handlers.
        if (cb.Tag as string == "synced") { Resync(cb); return; }   // повторная загрузка
        cb.Tag = "synced";
        cb.Unloaded += (s, a) => ItemsSourceDescriptor.RemoveValueChanged(cb, ItemsSource_Changed);
        cb.DataContextChanged += (s, a) => Resync(cb);   // другие слои в ItemsControl
        Resync(cb);
    }

    void ItemsSource_Changed(object? sender, EventArgs e) => Resync((ComboBox)sender!);

    void Resync(ComboBox cb)
    {
        // Background priority lets the new items be generated first, so SelectedValue can find its
        // match.
        Dispatcher.BeginInvoke(new Action(() =>
            cb.GetBindingExpression(Selector.SelectedValueProperty)?.UpdateTarget()),
            DispatcherPriority.Background);
    }

    static readonly DependencyPropertyDescriptor ItemsSourceDescriptor =
        DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ComboBox));

    // закрытие отменяется: после подтверждения и сброса окно прячется
    protected override void OnClosing(CancelEventArgs e)
    {
        // The close is always cancelled, even when the user declines. The window is only hidden so
        // the same instance can be shown again.
        e.Cancel = true;
        if (ConfirmCloseAndReset()) Hide();
    }

    // несохранённые правки — подтверждение перед сбросом
    bool ConfirmCloseAndReset()
    {
        if (ViewModel.IsDirty && MessageBox.Show(this, "Исходные данные изменены и не сохранены. Закрыть окно? " +
            "Несохранённые данные будут потеряны.", "Нежёсткая дорожная одежда",
            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;
        // Resetting before Hide makes the next showing start from fresh data.
        ViewModel.Reset();
        return true;
    }

    // тема подменяет первый объединённый словарь ресурсов
    public void ApplyTheme(bool dark)
    {
        var uri = new Uri($"/Pavement.Acad;component/UI/Themes/{(dark ? "Dark" : "Light")}.xaml", UriKind.Relative);
        // Index 0 is the theme dictionary declared first in the XAML. Replacing it leaves any
        // later merged dictionaries in place.
        Resources.MergedDictionaries[0] = (ResourceDictionary)Application.LoadComponent(uri);
    }
}
