/*
 * Puts AutoCAD ribbon buttons on one shared tab, with one panel per section; each button sends its
 * AutoCAD command to the active drawing. Register adds the buttons at once if the ribbon exists,
 * otherwise it waits for ComponentManager.ItemInitialized. Add finds or creates the tab and panel
 * by Id and skips buttons whose Id is already present, so repeated registration adds nothing
 * twice.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Windows;

namespace PrilaRel.Shared.Ribbon;

/// <summary>
/// Кнопки продуктов PrilaRel на вкладке ленты «PrilaRel»: одна панель на раздел. Tab and panel are
/// made once; when the ribbon does not exist yet, the buttons wait for it.
/// </summary>
public static class PrilaRelRibbon
{
    public const string TabId = "PRILAREL_TAB";

    /// <summary>Раздел — панель на вкладке.</summary>
    public enum Sections { Roads }

    public sealed class ButtonSpec
    {
        public string Id { get; set; } = "";
        public string Text { get; set; } = "";
        /// <summary>Команда AutoCAD, которую запускает кнопка.</summary>
        public string Command { get; set; } = "";
        public string? ToolTipTitle { get; set; }
        public string? ToolTip { get; set; }
        public string? ToolTipExpanded { get; set; }
        public ImageSource? Image16 { get; set; }
        public ImageSource? Image32 { get; set; }
        public bool Large { get; set; }
    }

    public static void Register(Sections section, ButtonSpec[] buttons)
    {
        if (ComponentManager.Ribbon != null) { Add(section, buttons); return; }
        // The handler variable is declared null first so the lambda can unsubscribe itself. It
        // keeps listening until an ItemInitialized event finds the ribbon created, then adds the
        // buttons once.
        EventHandler<RibbonItemEventArgs>? wait = null;
        wait = (_, _) =>
        {
            if (ComponentManager.Ribbon == null) return;
            ComponentManager.ItemInitialized -= wait;
            Add(section, buttons);
        };
        ComponentManager.ItemInitialized += wait;
    }

    static string Title(Sections s) => s == Sections.Roads ? "Дороги" : s.ToString();

    static void Add(Sections section, ButtonSpec[] buttons)
    {
        var ribbon = ComponentManager.Ribbon!;
        var tab = ribbon.FindTab(TabId);
        if (tab == null) ribbon.Tabs.Add(tab = new RibbonTab { Id = TabId, Title = "PrilaRel" });
        // A panel's Id is the tab Id plus the section name, e.g. "PRILAREL_TAB_Roads", so each
        // section maps to a single panel.
        var panelId = TabId + "_" + section;
        var source = tab.Panels.Select(p => p.Source).FirstOrDefault(s => s?.Id == panelId);
        if (source == null) tab.Panels.Add(new RibbonPanel { Source = source = new RibbonPanelSource { Id = panelId, Title = Title(section) } });
        foreach (var b in buttons)
        {
            if (source.Items.Any(i => i.Id == b.Id)) continue;
            // Image32 becomes the large image and Large gives a vertical large button; the tooltip
            // title falls back to the button text, and the tooltip also shows the command.
            source.Items.Add(new RibbonButton
            {
                Id = b.Id, Text = b.Text, ShowText = true, ShowImage = true,
                Image = b.Image16, LargeImage = b.Image32,
                Size = b.Large ? RibbonItemSize.Large : RibbonItemSize.Standard,
                Orientation = b.Large ? System.Windows.Controls.Orientation.Vertical : System.Windows.Controls.Orientation.Horizontal,
                ToolTip = new RibbonToolTip { Title = b.ToolTipTitle ?? b.Text, Content = b.ToolTip, ExpandedContent = b.ToolTipExpanded, Command = b.Command },
                CommandHandler = new RunCommand(b.Command),
            });
        }
    }

    /// <summary>Запуск команды кнопки в активном документе.</summary>
    sealed class RunCommand : ICommand
    {
        private readonly string _command;
        public RunCommand(string command) { _command = command; }
        /// <summary>
        /// CanExecute is constant, so there is no change to announce.
        /// </summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object? parameter) => true;
        /// <summary>
        /// The leading underscore asks AutoCAD for the global command name, and the trailing space
        /// ends the entry like Enter; with no active document nothing is sent.
        /// </summary>
        public void Execute(object? parameter) =>
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument?
                .SendStringToExecute("_" + _command + " ", true, false, true);
    }
}
