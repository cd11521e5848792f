// Stand-in for AutoCAD's ribbon API (AdWindows; a plain replacement, not AutoCAD): the ribbon holds
// its tabs, panels and buttons; a button runs its CommandHandler.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        static RibbonControl? _ribbon;

        /// <summary>null until the host creates the ribbon.</summary>
        public static RibbonControl? Ribbon => _ribbon;

        /// <summary>Raised for every item the host initialises, the ribbon among them.</summary>
        public static event EventHandler<RibbonItemEventArgs>? ItemInitialized;

        /// <summary>The host's part: creates the ribbon and announces it.</summary>
        public static void CreateRibbon()
        {
            _ribbon ??= new RibbonControl();
            ItemInitialized?.Invoke(null, new RibbonItemEventArgs());
        }
    }

    public class RibbonItemEventArgs : EventArgs { }

    public sealed class RibbonControl
    {
        public ObservableCollection<RibbonTab> Tabs { get; } = new();
        public RibbonTab? FindTab(string id) => Tabs.FirstOrDefault(t => t.Id == id);
    }

    public sealed class RibbonTab
    {
        public string? Id { get; set; }
        public string? Title { get; set; }
        public ObservableCollection<RibbonPanel> Panels { get; } = new();
    }

    public sealed class RibbonPanel
    {
        public RibbonPanelSource? Source { get; set; }
    }

    public sealed class RibbonPanelSource
    {
        public string? Id { get; set; }
        public string? Title { get; set; }
        public ObservableCollection<RibbonItem> Items { get; } = new();
    }

    public enum RibbonItemSize { Standard, Large }

    public class RibbonItem
    {
        public string? Id { get; set; }
        public string? Text { get; set; }
        public bool ShowText { get; set; }
        public bool ShowImage { get; set; }
        public ImageSource? Image { get; set; }
        public ImageSource? LargeImage { get; set; }
        public RibbonItemSize Size { get; set; }
        public object? ToolTip { get; set; }
    }

    public sealed class RibbonButton : RibbonItem
    {
        public System.Windows.Controls.Orientation Orientation { get; set; }
        public ICommand? CommandHandler { get; set; }
    }

    public sealed class RibbonToolTip
    {
        public string? Title { get; set; }
        public object? Content { get; set; }
        public object? ExpandedContent { get; set; }
        public string? Command { get; set; }
    }
}
